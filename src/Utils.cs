/*
 * Provides the shared helpers for the cipher code: 32-bit rotation, random byte generation, an
 * SM3-based key derivation, packing and unpacking of 32-bit words in either byte order, and hex
 * formatting. KDF(byte[], int) absorbs the seed into one SM3 instance and passes it to the other
 * overload. That overload builds a fresh SM3 from the absorbed instance for each counter value, so
 * the seed is hashed only once. The file also declares the ByteOrder, point compression and vector
 * provider types.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Com.DalleVel.Security
{
    public static class Utils
    {
        /// <summary>
        /// C# masks a uint shift count to its low five bits, so n of 0 or 32 returns x unchanged;
        /// for example, ROTL(0x80000001, 1) gives 0x00000003.
        /// </summary>
        public static UInt32 ROTL(UInt32 x, int n)
        {
            return (x << n) | (x >> (32 - n));
        }

        /// <summary>
        /// Fills a new array of the requested length from the platform's cryptographic random
        /// generator; a length of zero yields an empty array.
        /// </summary>
        public static byte[] GenerateRandom(int keySizeInBytes)
        {
            byte[] retVal = new byte[keySizeInBytes];
            using (RNGCryptoServiceProvider rand = new RNGCryptoServiceProvider())
            {
                rand.GetBytes(retVal);
            }
            return retVal;
        }

        public static byte[] KDF(byte[] Z, int KLen)
        {
            using (SM3 digest = new SM3())
            {
                digest.BlockUpdate(Z, 0, Z.Length);
                return KDF(digest, KLen);
            }
        }

        /// <summary>
        /// Each output block is SM3(seed state || counter), with a 32-bit big-endian counter
        /// starting at 1, and the blocks are concatenated until KLen bytes are produced.
        /// </summary>
        public static byte[] KDF(SM3 sm3Base, int KLen)
        {
            byte[] retVal = new byte[KLen];
            // count is KLen / 32 rounded up; for KLen 40, count is 2, and for KLen 0, no digest is
            // run and an empty array is returned.
            int DgstSize = 32, count = ((KLen + DgstSize - 1) / DgstSize);

            for (int i = 1, pos = 0; i <= count; ++i, pos += DgstSize)
            {
                using (SM3 Dgst = new SM3(sm3Base))
                {
                    Dgst.Update((byte)(i >> 24));
                    Dgst.Update((byte)(i >> 16));
                    Dgst.Update((byte)(i >> 8));
                    Dgst.Update((byte)i);

                    // Every block except the last is copied in full; for KLen 40 the second block
                    // supplies only 40 - 32 = 8 bytes at offset 32.
                    if (i < count)
                    {
                        Array.Copy(Dgst.DoFinal(), 0, retVal, pos, DgstSize);
                    }
                    else
                    {
                        Array.Copy(Dgst.DoFinal(), 0, retVal, pos, KLen - pos);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Here count is a number of words, and each word writes four bytes; for example,
        /// 0x11223344 becomes 44 33 22 11 little-endian or 11 22 33 44 big-endian.
        /// </summary>
        public static void UInt32ToByteArray(byte[] destination, int destinationIndex, UInt32[] source, int sourceIndex, int count, ByteOrder order = ByteOrder.LittleEndian)
        {
            var buffer = 0U;
            if (order == ByteOrder.LittleEndian)
            {
                for (int i = 0; i < count; ++i)
                {
                    buffer = source[sourceIndex++];
                    destination[destinationIndex++] = (byte)(buffer & 0xFF);
                    destination[destinationIndex++] = (byte)((buffer >> 8) & 0xFF);
                    destination[destinationIndex++] = (byte)((buffer >> 16) & 0xFF);
                    destination[destinationIndex++] = (byte)(buffer >> 24);
                }
            }
            else
            {
                for (int i = 0; i < count; ++i)
                {
                    buffer = source[sourceIndex++];
                    destination[destinationIndex++] = (byte)(buffer >> 24);
                    destination[destinationIndex++] = (byte)((buffer >> 16) & 0xFF);
                    destination[destinationIndex++] = (byte)((buffer >> 8) & 0xFF);
                    destination[destinationIndex++] = (byte)(buffer & 0xFF);
                }
            }
        }

        public static void UInt32ToByteArray(byte[] destination, int destinationIndex, UInt32 source, ByteOrder order = ByteOrder.LittleEndian)
        {
            if (order == ByteOrder.LittleEndian)
            {
                destination[destinationIndex++] = (byte)(source & 0xFF);
                destination[destinationIndex++] = (byte)((source >> 8) & 0xFF);
                destination[destinationIndex++] = (byte)((source >> 16) & 0xFF);
                destination[destinationIndex++] = (byte)(source >> 24);
            }
            else
            {
                destination[destinationIndex++] = (byte)(source >> 24);
                destination[destinationIndex++] = (byte)((source >> 16) & 0xFF);
                destination[destinationIndex++] = (byte)((source >> 8) & 0xFF);
                destination[destinationIndex++] = (byte)(source & 0xFF);
            }
        }

        /// <summary>
        /// Unlike the writer, count here is a number of source bytes, stepped by 4, so count 8
        /// fills two destination words.
        /// </summary>
        public static void UInt32FromByteArray(UInt32[] destination, int destinationIndex, byte[] source, int sourceIndex, int count, ByteOrder order = ByteOrder.LittleEndian)
        {
            if (order == ByteOrder.LittleEndian)
            {
                for (int i = 0; i < count; i += 4)
                {
                    destination[destinationIndex++] = (UInt32)((source[sourceIndex++]) |
                        (source[sourceIndex++] << 8) |
                        (source[sourceIndex++] << 16) |
                        ((uint)source[sourceIndex++] << 24));
                }
            }
            else
            {
                for (int i = 0; i < count; i += 4)
                {
                    destination[destinationIndex++] = (UInt32)((source[sourceIndex++] << 24) |
                        (source[sourceIndex++] << 16) |
                        (source[sourceIndex++] << 8) |
                        (source[sourceIndex++]));
                }
            }
        }

        public static UInt32 UInt32FromByteArray(byte[] source, int sourceIndex, ByteOrder order = ByteOrder.LittleEndian)
        {
            if (order == ByteOrder.LittleEndian)
            {
                return (UInt32)((source[sourceIndex]) |
                    (source[sourceIndex + 1] << 8) |
                    (source[sourceIndex + 2] << 16) |
                    ((uint)source[sourceIndex + 3] << 24));
            }
            else
            {
                return (UInt32)((source[sourceIndex] << 24) |
                    (source[sourceIndex + 1] << 16) |
                    (source[sourceIndex + 2] << 8) |
                    (source[sourceIndex + 3]));
            }
        }

        /// <summary>
        /// Emits two uppercase hex digits per byte, so the builder is sized at twice count; for
        /// example, bytes 0x0A 0xFF give "0AFF".
        /// </summary>
        public static string ToString(byte[] input, int offset, int count)
        {
            var retVal = new StringBuilder(count << 1);
            for (int i = 0; i < count; ++i)
            {
                retVal.Append(input[offset++].ToString("X2"));
            }

            return retVal.ToString();
        }

        public static string ToString(byte[] input)
        {
            return ToString(input, 0, input.Length);
        }

        /// <summary>
        /// Formats from offset to the end of the array.
        /// </summary>
        public static string ToString(byte[] input, int offset)
        {
            return ToString(input, offset, input.Length - offset);
        }
    }

    public enum ECPointCompressionFlag
    {
        None = 0,
        Compression = 1,
        HyBird = 2,
    }

    /// <summary>
    /// Selects how the word conversion helpers order bytes; BigEndian puts the most significant
    /// byte first, and LittleEndian is their default.
    /// </summary>
    public enum ByteOrder
    {
        LittleEndian = 0,
        BigEndian = 1,
    }

    public interface IVectorProvider
    {
        void GetVector(uint ordinal, byte[] output);
    }
}
