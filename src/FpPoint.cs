/*
 * Implements the point group law over a prime field with the affine chord-and-tangent formulas,
 * taking the curve coefficient a from mCurve. Add and Subtract hand their special cases to Twice,
 * Negate and the curve's infinity point.
 */
using System;

namespace Com.DalleVel.Security
{
    public class FpPoint : ECPoint
    {
        public FpPoint(ECCurve curve, ECFieldElement x, ECFieldElement y)
            : this(curve, x, y, false)
        {
        }

        public FpPoint(ECCurve curve, ECFieldElement x, ECFieldElement y, bool withCompression)
            : base(curve, x, y, withCompression)
        {
            // A point must have both coordinates or neither, so IsInfinity stays a reliable test.
            if ((x != null && y == null) || (x == null && y != null))
            {
                throw new ArgumentException("Exactly one of the field elements is null");
            }
        }

        protected internal override bool YTilde
        {
            get
            {
                return this.mY.ToBigInteger().TestBit(0);
            }
        }

        // Calculate the point addition.
        public override ECPoint Add(ECPoint b)
        {
            if (IsInfinity)
            {
                return b;
            }
            if (b.IsInfinity)
            {
                return this;
            }
            // For points on the curve, equal x means b is either this point or its negation.
            if (this.x.Equals(b.x))
            {
                if (this.y.Equals(b.y))
                {
                    // this = b, so we return this doubled.
                    return Twice();
                }

                // this = -b so we return the point at infinity.
                return curve.Infinity;
            }

            // The chord slope is λ = (y2 − y1)/(x2 − x1). Then x3 = λ² − x1 − x2 and y3 = λ(x1 −
            // x3) − y1 give the third intersection reflected over the x-axis.
            ECFieldElement lambda = b.y.Subtract(this.y).Divide(b.x.Subtract(this.x));

            ECFieldElement x3 = lambda.Square().Subtract(this.x).Subtract(b.x);
            ECFieldElement y3 = lambda.Multiply(this.x.Subtract(x3)).Subtract(this.y);

            // Unlike Twice and Negate, the sum is built without the compression flag.
            return new FpPoint(curve, x3, y3);
        }

        // Calculate the point twice.
        public override ECPoint Twice()
        {
            if (this.IsInfinity)
            {
                return this;
            }
            // A zero y gives a vertical tangent, so the double is infinity. This also keeps the
            // division below from using a zero denominator.
            if (this.y.ToBigInteger().SignValue == 0)
            {
                return curve.Infinity;
            }

            ECFieldElement TWO = curve.FromBigInteger(BigInteger.Two);
            ECFieldElement THREE = curve.FromBigInteger(BigInteger.Three);

            // The tangent slope is λ = (3x² + a)/(2y), with the constants 2 and 3 first lifted
            // into the field.
            ECFieldElement lambda = this.x.Square().Multiply(THREE).Add(curve.mA).Divide(this.y.Multiply(TWO));

            ECFieldElement x3 = lambda.Square().Subtract(this.x.Multiply(TWO));
            ECFieldElement y3 = lambda.Multiply(this.x.Subtract(x3)).Subtract(this.y);

            return new FpPoint(curve, x3, y3, withCompression);
        }

        // Calculate the subtraction of two points b from this point, which is the curve point.
        public override ECPoint Subtract(ECPoint b)
        {
            // The early return keeps Negate from being reached with the infinity point's null y.
            if (b.IsInfinity)
            {
                return this;
            }

            // Subtract is just add the negate of b.
            return Add(b.Negate());
        }

        // Negate point.
        public override ECPoint Negate()
        {
            return new FpPoint(curve, x, y.Negate(), withCompression);
        }
    }
}
