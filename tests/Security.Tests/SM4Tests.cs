/*
 * Tests SM4 across every mode and padding scheme with one key and IV. They cover a known
 * single-block result, round trips with input fed in pieces of differing sizes, rejection of bad
 * lengths, padding and setup, and the state a reused instance carries from one message to the
 * next. Create builds and initializes an instance, drawing counter blocks from CounterVectors in
 * CTR mode, and Run splits input into TransformBlock calls ending in TransformFinalBlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Com.DalleVel.Security.Tests
{
    public class SM4Tests
    {
        private static readonly byte[] Key = Convert.FromHexString("0123456789ABCDEFFEDCBA9876543210");
        private static readonly byte[] IV = Convert.FromHexString("000102030405060708090A0B0C0D0E0F");

        private class CounterVectors : IVectorProvider
        {
            /// <summary>
            /// Counter block ordinal is the IV with its last four bytes replaced by ordinal in
            /// big-endian order, so ordinal 1 ends in 0B 00 00 00 01.
            /// </summary>
            public void GetVector(uint ordinal, byte[] output)
            {
                IV.CopyTo(output, 0);
                Utils.UInt32ToByteArray(output, 12, ordinal, ByteOrder.BigEndian);
            }
        }

        private static SM4 Create(CipherDirection direction, CipherMode mode, PaddingMode padding)
        {
            SM4 sm4 = new SM4(direction, mode, padding);
            // CTR takes a vector provider instead of a fixed IV; a plain IV is refused in that
            // mode.
            Assert.True(mode == CipherMode.CTR ? sm4.Initialize(Key, new CounterVectors()) : sm4.Initialize(Key, IV));
            return sm4;
        }

        // Feeds data in pieces of the given size, the last through TransformFinalBlock.
        private static byte[] Run(SM4 sm4, byte[] data, int piece, bool ok = true)
        {
            List<byte> output = new List<byte>();
            int offset = 0;
            // The loop runs while more than piece bytes remain, so the final call gets 1 to piece
            // bytes, or 0 for empty data: 75 bytes in pieces of 7 make ten TransformBlock calls
            // and a final 5.
            for (; data.Length - offset > piece; offset += piece)
            {
                sm4.TransformBlock(data, offset, piece, output);
            }
            Assert.Equal(ok, sm4.TransformFinalBlock(data, offset, data.Length - offset, output));
            return output.ToArray();
        }

        [Fact]
        public void EncryptsStandardExample()
        {
            byte[] cipher = Run(Create(CipherDirection.Encryption, CipherMode.ECB, PaddingMode.None), Key, 16);
            Assert.Equal("681EDF34D206965E86B3E94F536E4246", Utils.ToString(cipher));
        }

        [Theory]
        [InlineData(CipherMode.ECB)]
        [InlineData(CipherMode.CBC)]
        [InlineData(CipherMode.CFB)]
        [InlineData(CipherMode.OFB)]
        [InlineData(CipherMode.PCBC)]
        [InlineData(CipherMode.CTR)]
        [InlineData(CipherMode.ECBCTS)]
        [InlineData(CipherMode.CBCCTS)]
        public void EachModeRoundTripsInPieces(CipherMode mode)
        {
            byte[] plain = Enumerable.Range(0, 75).Select(i => (byte)i).ToArray();
            // Whole-input encryption is the reference: pieces of 7 must give the same bytes and
            // pieces of 5 must decrypt back to all 75, testing buffering across calls in each
            // mode.
            byte[] cipher = Run(Create(CipherDirection.Encryption, mode, PaddingMode.PKCS7), plain, 75);

            Assert.Equal(cipher, Run(Create(CipherDirection.Encryption, mode, PaddingMode.PKCS7), plain, 7));
            Assert.Equal(plain, Run(Create(CipherDirection.Decryption, mode, PaddingMode.PKCS7), cipher, 5));
        }

        [Theory]
        [InlineData(PaddingMode.PKCS7)]
        [InlineData(PaddingMode.ANSIX923)]
        [InlineData(PaddingMode.ISO10126)]
        [InlineData(PaddingMode.ISO7816)]
        [InlineData(PaddingMode.Zeros)]
        public void EachPaddingRoundTrips(PaddingMode padding)
        {
            byte[] plain = Encoding.ASCII.GetBytes("short");
            byte[] cipher = Run(Create(CipherDirection.Encryption, CipherMode.CBC, padding), plain, 16);

            // Five bytes pad to exactly one block under every scheme, and decryption must strip
            // them back to five.
            Assert.Equal(16, cipher.Length);
            Assert.Equal(plain, Run(Create(CipherDirection.Decryption, CipherMode.CBC, padding), cipher, 16));
        }

        [Fact]
        public void BadInputOrSetupFails()
        {
            // CBCCTS with no padding refuses a lone 16-byte block, and unpadded CBC refuses 17
            // bytes.
            Run(Create(CipherDirection.Encryption, CipherMode.CBCCTS, PaddingMode.None), new byte[16], 16, false);
            Run(Create(CipherDirection.Encryption, CipherMode.CBC, PaddingMode.None), new byte[17], 16, false);

            // The last block decrypts to a pad byte of 0.
            byte[] cipher = Run(Create(CipherDirection.Encryption, CipherMode.CBC, PaddingMode.None), new byte[16], 16);
            // PKCS7 rejects it, since a pad byte must be 1 to 16.
            Run(Create(CipherDirection.Decryption, CipherMode.CBC, PaddingMode.PKCS7), cipher, 16, false);

            Assert.False(new SM4().Initialize(Key, new byte[15]));
            Assert.False(new SM4().Initialize(new byte[15], IV));
            Assert.False(new SM4(mode: CipherMode.CTR).Initialize(Key, IV));
            // Transforming before Initialize throws.
            Assert.Throws<UnauthorizedAccessException>(() => new SM4().TransformBlock(Key, 0, 16, new List<byte>()));
        }

        [Fact]
        public void EmptyMessageStartsFromTheIV()
        {
            SM4 encryptor = Create(CipherDirection.Encryption, CipherMode.CBC, PaddingMode.PKCS7);
            // After finishing one message the encryptor must restart from the IV, since a fresh
            // decryptor reads its next output.
            Run(encryptor, Key, 16);
            byte[] cipher = Run(encryptor, new byte[0], 16);

            Assert.Empty(Run(Create(CipherDirection.Decryption, CipherMode.CBC, PaddingMode.PKCS7), cipher, 16));
            // An empty message becomes one full block of sixteen 0x10 bytes.
            Assert.Equal(Enumerable.Repeat((byte)16, 16), Run(Create(CipherDirection.Decryption, CipherMode.CBC, PaddingMode.None), cipher, 16));
        }

        [Fact]
        public void Iso10126PaddingIsRandom()
        {
            SM4 encryptor = Create(CipherDirection.Encryption, CipherMode.CBC, PaddingMode.ISO10126);
            byte[] secret = Enumerable.Repeat((byte)0x5A, 28).ToArray();
            Run(encryptor, secret, 28);
            // The next 3-byte message gets 13 pad bytes, the last holding the count 13 and the
            // rest random, so two encryptions of it differ.
            byte[] first = Run(encryptor, new byte[] { 1, 2, 3 }, 16);

            Assert.NotEqual(first, Run(encryptor, new byte[] { 1, 2, 3 }, 16));
            byte[] padded = Run(Create(CipherDirection.Decryption, CipherMode.CBC, PaddingMode.None), first, 16);
            // The old padding left nine bytes of the secret here.
            Assert.True(padded.Skip(3).Take(12).Count(b => b == 0x5A) < 9);
            Assert.Equal(13, padded[15]);
        }
    }
}
