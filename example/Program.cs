/*
 * Runs one message and key from the command line through each primitive: the HMAC-SM3 tag, KDF
 * output derived from the message, the compressed point k*G on the SM2 curve, and the SM4-CBC
 * ciphertext followed by its decryption. Every step reads the same UTF-8 message bytes, and each
 * hash or cipher object lives only inside its using block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Org.BouncyCastle.Math;

namespace Com.DalleVel.Security.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A missing message or key prints usage and exits with 1; arguments past the second
            // are ignored.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Example <message> <key>");
                return 1;
            }

            byte[] message = Encoding.UTF8.GetBytes(args[0]);

            using (HMACSM3 hmac = new HMACSM3(Encoding.UTF8.GetBytes(args[1])))
            {
                Console.WriteLine("HMAC-SM3:  " + Utils.ToString(hmac.ComputeHash(message)));
            }

            // The second argument is the output length in bytes, so this prints 64 hex digits.
            Console.WriteLine("KDF:       " + Utils.ToString(Utils.KDF(message, 32)));

            // SM2 recommended curve, GM/T 0003.5; k is the message's SM3 digest.
            ECCurve curve = new ECCurve(
                new BigInteger("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF00000000FFFFFFFFFFFFFFFF", 16),
                new BigInteger("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF00000000FFFFFFFFFFFFFFFC", 16),
                new BigInteger("28E9FA9E9D9F5E344D5A9E4BCF6509A7F39789F515AB8F92DDBCBD414D940E93", 16));
            ECPoint g = new FpPoint(curve,
                curve.FromBigInteger(new BigInteger("32C4AE2C1F1981195F9904466A39C9948FE30BBFF2660BE1715A4589334C74C7", 16)),
                curve.FromBigInteger(new BigInteger("BC3736A2F4F6779C59BDCEE36B692153D0A9877CC62A474002DF32E52139F0A0", 16)));
            byte[] digest;
            using (SM3 sm3 = new SM3())
            {
                sm3.BlockUpdate(message);
                digest = sm3.DoFinal();
            }
            // Sign 1 reads the 32 digest bytes as a non-negative scalar, which Multiply requires;
            // the compressed form is tag 02 or 03 for even or odd y, then x.
            Console.WriteLine("k*G:       " + Utils.ToString(g.Multiply(new BigInteger(1, digest)).GetEncoded(ECPointCompressionFlag.Compression)));

            byte[] key = Encoding.ASCII.GetBytes("0123456789ABCDEF");
            byte[] iv = Encoding.ASCII.GetBytes("FEDCBA9876543210");
            List<byte> cipher = new List<byte>();
            List<byte> plain = new List<byte>();
            // Direction is fixed when an SM4 is built, so each direction needs its own instance
            // with the same 16-byte key and IV.
            using (SM4 encryptor = new SM4(CipherDirection.Encryption, CipherMode.CBC, PaddingMode.PKCS7))
            using (SM4 decryptor = new SM4(CipherDirection.Decryption, CipherMode.CBC, PaddingMode.PKCS7))
            {
                encryptor.Initialize(key, iv);
                encryptor.TransformFinalBlock(message, 0, message.Length, cipher);
                decryptor.Initialize(key, iv);
                decryptor.TransformFinalBlock(cipher.ToArray(), 0, cipher.Count, plain);
            }
            Console.WriteLine("SM4:       " + Utils.ToString(cipher.ToArray()));
            Console.WriteLine("Decrypted: " + Encoding.UTF8.GetString(plain.ToArray()));
            return 0;
        }
    }
}
