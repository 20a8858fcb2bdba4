/*
 * Tests point arithmetic on the SM2 recommended curve, all sharing one static curve and base point
 * G. They cover scalar multiplication by the order and by a known multiple, agreement of doubling
 * with addition and subtraction, infinity as the identity, the tagged encodings and the argument
 * checks.
 */
using System;
using Org.BouncyCastle.Math;

namespace Com.DalleVel.Security.Tests
{
    public class ECTests
    {
        private static BigInteger Hex(string value)
        {
            return new BigInteger(value, 16);
        }

        // SM2 recommended curve, GM/T 0003.5.
        private const string GX = "32C4AE2C1F1981195F9904466A39C9948FE30BBFF2660BE1715A4589334C74C7";
        private const string GY = "BC3736A2F4F6779C59BDCEE36B692153D0A9877CC62A474002DF32E52139F0A0";
        /// <summary>
        /// N is the order of G, so G multiplied by N must reach infinity.
        /// </summary>
        private static readonly BigInteger N = Hex("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFF7203DF6B21C6052B53BBF40939D54123");
        private static readonly ECCurve Curve = new ECCurve(
            Hex("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF00000000FFFFFFFFFFFFFFFF"),
            Hex("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF00000000FFFFFFFFFFFFFFFC"),
            Hex("28E9FA9E9D9F5E344D5A9E4BCF6509A7F39789F515AB8F92DDBCBD414D940E93"));
        private static readonly ECPoint G = new FpPoint(Curve, Curve.FromBigInteger(Hex(GX)), Curve.FromBigInteger(Hex(GY)));

        [Fact]
        public void MultiplyAddSubtractAndTwiceAgree()
        {
            Assert.True(G.Multiply(N).IsInfinity);

            // From BouncyCastle's sm2p256v1.
            ECPoint kG = G.Multiply(Hex("123456789ABCDEF"));
            Assert.Equal("8723BDF5F6C2D64F3042660741BD12C8BB1C025AF7813F7C6CB1AB26D3D5370A", Utils.ToString(kG.mX.GetEncoded()));
            Assert.Equal("D781F805C5F5AAD467976352375D2A5854E44E38BEF025462CDCB819C23AF678", Utils.ToString(kG.mY.GetEncoded()));

            // 3G − G and G + G must both equal Twice, so Multiply, Subtract, Add and Twice check
            // one another.
            Assert.Equal(G.Twice(), G.Multiply(BigInteger.Three).Subtract(G));
            Assert.Equal(G.Twice(), G.Add(G));
        }

        [Fact]
        public void InfinityIsTheIdentity()
        {
            Assert.True(G.Add(G.Negate()).IsInfinity);
            Assert.Equal(G, Curve.Infinity.Add(G));
            Assert.True(G.Multiply(BigInteger.Zero).IsInfinity);
        }

        [Fact]
        public void EncodingsCarryTheirTag()
        {
            // Each coordinate is padded to 32 bytes; uncompressed is tag 04 with x and y,
            // compressed keeps only x under 02 for even y, and hybrid keeps both under 06.
            Assert.Equal("04" + GX + GY, Utils.ToString(G.GetEncoded()));
            Assert.Equal("02" + GX, Utils.ToString(G.GetEncoded(ECPointCompressionFlag.Compression)));
            Assert.Equal("06" + GX + GY, Utils.ToString(G.GetEncoded(ECPointCompressionFlag.HyBird)));

            // 2G has an odd y.
            ECPoint g2 = G.Twice();
            // An odd y moves the tags to 03 and 07.
            Assert.Equal(0x03, g2.GetEncoded(ECPointCompressionFlag.Compression)[0]);
            Assert.Equal(0x07, g2.GetEncoded(ECPointCompressionFlag.HyBird)[0]);

            // Infinity encodes as one zero byte.
            Assert.Equal(new byte[1], Curve.Infinity.GetEncoded());
        }

        [Fact]
        public void InvalidInputThrows()
        {
            Assert.Throws<ArgumentException>(() => G.Multiply(BigInteger.One.Negate()));
            // A point with one null coordinate is refused, though infinity itself is built with
            // both null.
            Assert.Throws<ArgumentException>(() => new FpPoint(Curve, G.mX, null));
        }
    }
}
