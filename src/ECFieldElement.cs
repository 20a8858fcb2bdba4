using Org.BouncyCastle.Utilities;

namespace Com.DalleVel.Security
{
    /// <summary>
    /// An element of the prime field of order q, always reduced into [0, q).
    /// </summary>
    public class ECFieldElement
    {
        private readonly BigInteger q;
        private readonly BigInteger x;

        public ECFieldElement(BigInteger q, BigInteger x)
        {
            this.q = q;
            this.x = x.Mod(q);
        }

        public BigInteger ToBigInteger()
        {
            return x;
        }

        public ECFieldElement Add(ECFieldElement b)
        {
            return new ECFieldElement(q, x.Add(b.x));
        }

        public ECFieldElement Subtract(ECFieldElement b)
        {
            return new ECFieldElement(q, x.Subtract(b.x));
        }

        public ECFieldElement Multiply(ECFieldElement b)
        {
            return new ECFieldElement(q, x.Multiply(b.x));
        }

        // Multiplies by the inverse of b modulo q.
        public ECFieldElement Divide(ECFieldElement b)
        {
            return new ECFieldElement(q, x.Multiply(b.x.ModInverse(q)));
        }

        public ECFieldElement Negate()
        {
            return new ECFieldElement(q, x.Negate());
        }

        public ECFieldElement Square()
        {
            return new ECFieldElement(q, x.Multiply(x));
        }

        /// <summary>
        /// Unsigned big-endian bytes, padded with leading zeros to the byte length of q.
        /// </summary>
        public byte[] GetEncoded()
        {
            return BigIntegers.AsUnsignedByteArray((q.BitLength + 7) / 8, x);
        }

        public override bool Equals(object obj)
        {
            ECFieldElement o = obj as ECFieldElement;

            return o != null && q.Equals(o.q) && x.Equals(o.x);
        }

        public override int GetHashCode()
        {
            return q.GetHashCode() ^ x.GetHashCode();
        }
    }
}
