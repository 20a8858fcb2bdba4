/*
 * Tests HMAC-SM3 against a known tag when fed whole, in pieces or from a stream, and how it
 * handles keys longer than the block. They also test the KDF from raw bytes and from an SM3 that
 * has absorbed them, UInt32 packing in both byte orders, and uppercase hex.
 */
using System;
using System.IO;
using System.Text;

namespace Com.DalleVel.Security.Tests
{
    public class HashTests
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("key");
        private static readonly byte[] Message = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog");
        // From BouncyCastle's HMac over SM3Digest.
        private const string Tag = "BD4A34077888162B210645B8EBF74B9AF357303789357A27C7FC457244EBD398";

        [Fact]
        public void HmacGivesKnownTagWholeOrInPieces()
        {
            using (HMACSM3 hmac = new HMACSM3(Key))
            {
                // The same instance is fed again afterwards, so ComputeHash must leave it ready
                // for a new message.
                Assert.Equal(Tag, Utils.ToString(hmac.ComputeHash(Message)));

                // Byte 0, bytes 1 to 9, then byte 10 onward cover the 43-byte message exactly
                // once.
                hmac.Update(Message[0]);
                hmac.BlockUpdate(Message, 1, 9);
                hmac.BlockUpdate(Message[10..]);
                // DoFinal writes at offset 2 of a 34-byte buffer and returns the 32 bytes written.
                byte[] tag = new byte[34];
                Assert.Equal(32, hmac.DoFinal(tag, 2));
                Assert.Equal(Tag, Utils.ToString(tag, 2));

                Assert.Equal(Tag, Utils.ToString(hmac.ComputeHash(new MemoryStream(Message))));
            }
        }

        [Fact]
        public void HmacKeyLongerThanBlockIsReplacedByItsDigest()
        {
            // A 100-byte key exceeds SM3's 64-byte block, so HMAC must key with its digest
            // instead.
            byte[] longKey = new byte[100];
            longKey[99] = 1;
            byte[] digest;
            using (SM3 sm3 = new SM3())
            {
                sm3.BlockUpdate(longKey);
                digest = sm3.DoFinal();
            }

            Assert.Equal(new HMACSM3(digest).ComputeHash(Message), new HMACSM3(longKey).ComputeHash(Message));
        }

        [Fact]
        public void KdfGivesKnownOutputFromZOrFromAbsorbedState()
        {
            // From BouncyCastle's Kdf2BytesGenerator over SM3Digest.
            const string Expected = "0F15B406D841C4CF971BE8D15808D941ABA039D32DDB61D7D3E4E08CC7AACCC5"
                + "26014E25675EBC66A660FC07B7F55B241854312B04D40E2D791DF615571807AB271B117CF478";
            byte[] z = Encoding.ASCII.GetBytes("shared secret Z");

            Assert.Equal(Expected, Utils.ToString(Utils.KDF(z, 70)));

            // KDF also accepts an SM3 already fed Z and must yield the same 70 bytes.
            using (SM3 state = new SM3())
            {
                state.BlockUpdate(z, 0, z.Length);
                Assert.Equal(Expected, Utils.ToString(Utils.KDF(state, 70)));
            }
        }

        [Theory]
        [InlineData(ByteOrder.LittleEndian, "F4030201")]
        [InlineData(ByteOrder.BigEndian, "010203F4")]
        public void UInt32RoundTripsWithHighTopByte(ByteOrder order, string firstWord)
        {
            // 0x80FF7F01 has its top bit set, so the round trip shows that unsigned values survive
            // intact.
            uint[] words = { 0x010203F4, 0x80FF7F01 };
            byte[] bytes = new byte[9];
            // Eight bytes go at offset 1 of a 9-byte buffer; little-endian writes 0xF4 first,
            // big-endian 0x01.
            Utils.UInt32ToByteArray(bytes, 1, words, 0, 2, order);
            Assert.Equal(firstWord, Utils.ToString(bytes, 1, 4));

            uint[] back = new uint[2];
            Utils.UInt32FromByteArray(back, 0, bytes, 1, 8, order);
            Assert.Equal(words, back);

            Utils.UInt32ToByteArray(bytes, 0, 0x80FF7F01u, order);
            Assert.Equal(0x80FF7F01u, Utils.UInt32FromByteArray(bytes, 0, order));
        }

        [Fact]
        public void ToStringGivesUppercaseHex()
        {
            Assert.Equal("0AFF", Utils.ToString(new byte[] { 0x0A, 0xFF }));
        }
    }
}
