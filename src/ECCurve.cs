namespace Com.DalleVel.Security
{
    /// <summary>
    /// The curve y^2 = x^3 + a x + b over the prime field of order q.
    /// </summary>
    public class ECCurve
    {
        private readonly BigInteger q;
        private readonly ECPoint infinity;

        public readonly ECFieldElement mA;
        public readonly ECFieldElement mB;

        public ECCurve(BigInteger q, BigInteger a, BigInteger b)
        {
            this.q = q;
            this.mA = FromBigInteger(a);
            this.mB = FromBigInteger(b);
            this.infinity = new FpPoint(this, null, null);
        }

        public ECPoint Infinity
        {
            get
            {
                return infinity;
            }
        }

        public ECFieldElement FromBigInteger(BigInteger x)
        {
            return new ECFieldElement(q, x);
        }
    }
}
