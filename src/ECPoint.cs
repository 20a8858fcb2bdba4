/*
 * Models an elliptic curve point by its affine x and y field elements, with both left null for the
 * point at infinity. Subclasses supply Add, Negate and Twice, and Multiply builds scalar
 * multiplication from them. GetEncoded writes the point as a prefix byte followed by coordinate
 * bytes.
 */
using System;

namespace Com.DalleVel.Security
{
    public abstract class ECPoint
    {
        internal readonly ECCurve curve;
        internal readonly ECFieldElement x;
        internal readonly ECFieldElement y;
        /// <summary>
        /// IsInfinity and IsCompressed report this stored flag, but GetEncoded takes its format
        /// from its flag argument instead.
        /// </summary>
        internal readonly bool withCompression;

        public abstract ECPoint Add(ECPoint b);
        public abstract ECPoint Subtract(ECPoint b);
        public abstract ECPoint Negate();
        public abstract ECPoint Twice();
        protected internal abstract bool YTilde { get; }

        protected internal ECPoint(ECCurve curve, ECFieldElement x, ECFieldElement y, bool withCompression)
        {
            if (curve == null)
            {
                throw new ArgumentNullException("curve");
            }

            this.curve = curve;
            this.x = x;
            this.y = y;
            this.withCompression = withCompression;
        }

        public ECCurve mCurve
        {
            get
            {
                return curve;
            }
        }

        public ECFieldElement mX
        {
            get
            {
                return x;
            }
        }

        public ECFieldElement mY
        {
            get
            {
                return y;
            }
        }

        public bool IsInfinity
        {
            get
            {
                return x == null && y == null;
            }
        }

        public bool IsCompressed
        {
            get
            {
                return withCompression;
            }
        }

        public virtual byte[] GetEncoded(ECPointCompressionFlag flag = ECPointCompressionFlag.None)
        {
            if (IsInfinity)
            {
                return new byte[1]; // Infinity point encoded is simply '00'
            }

            byte[] X = x.GetEncoded();
            byte[] encoded;
            // This is the offset where Y starts and also the full length of a compressed encoding.
            // With a 32-byte X that gives 33 bytes compressed, and 65 bytes once a 32-byte Y is
            // appended.
            int pos = X.Length + 1;

            if (flag.Equals(ECPointCompressionFlag.Compression))
            {
                encoded = new byte[pos];
                // The prefix carries the parity of y, so a reader can recover y from x alone.
                encoded[0] = (byte)(y.ToBigInteger().TestBit(0) ? 0x03 : 0x02);
            }
            else
            {
                byte[] yEnc = y.GetEncoded();
                encoded = new byte[pos + yEnc.Length];
                if (flag.Equals(ECPointCompressionFlag.None))
                {
                    encoded[0] = 0x04;
                }
                else
                {
                    // Any flag other than None or Compression keeps the full Y and also puts the y
                    // parity into the prefix.
                    encoded[0] = (byte)(y.ToBigInteger().TestBit(0) ? 0x07 : 0x06);
                }

                yEnc.CopyTo(encoded, pos);
            }

            X.CopyTo(encoded, 1);

            return encoded;
        }

        public virtual ECPoint Multiply(BigInteger k)
        {
            if (k.SignValue < 0)
            {
                throw new ArgumentException("The multiplicator cannot be negative", "k");
            }
            if (IsInfinity)
            {
                return this;
            }
            if (k.SignValue == 0)
            {
                return curve.Infinity;
            }

            // Scalar multiplication walks the bits of k and h = 3k: wherever they differ, R gains
            // +P if the bit of h is set and −P otherwise. For k = 5, h = 15 (1111) and k = 101. At
            // index 2, R becomes 2P and the bits are equal. At index 1, R becomes 4P, the bits
            // differ with h set, and R becomes 5P.
            BigInteger h = k.Multiply(BigInteger.Three);

            ECPoint neg = Negate();
            ECPoint R = this;

            // R starts as P for the top bit of h. Bit 0 is skipped because 3k is odd exactly when
            // k is, so those two bits never differ.
            for (int index = h.BitLength - 2; index > 0; --index)
            {
                R = R.Twice();

                bool hBit = h.TestBit(index);
                bool kBit = k.TestBit(index);

                if (hBit != kBit)
                {
                    R = R.Add(hBit ? this : neg);
                }
            }

            return R;
        }


        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            ECPoint o = obj as ECPoint;

            if (o == null)
            {
                return false;
            }

            // An infinity point equals only another infinity point.
            if (IsInfinity)
            {
                return o.IsInfinity;
            }
            
            return x.Equals(o.x) && y.Equals(o.y);
        }

        public override int GetHashCode()
        {
            if (IsInfinity)
            {
                // This matches Equals, so all infinity points share one hash.
                return 0;
            }

            return x.GetHashCode() ^ y.GetHashCode();
        }
    }
}
