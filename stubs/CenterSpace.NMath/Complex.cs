// Stand-in for CenterSpace NMath's FloatComplex and DoubleComplex scalar types.
using System;

namespace CenterSpace.NMath.Core
{
    public struct FloatComplex
    {
        public float Real;
        public float Imag;

        public FloatComplex(float real)
        {
            Real = real;
            Imag = 0;
        }

        public FloatComplex(double real)
        {
            Real = (float)real;
            Imag = 0;
        }

        public FloatComplex(float real, float imag)
        {
            Real = real;
            Imag = imag;
        }

        public FloatComplex(double real, double imag)
        {
            Real = (float)real;
            Imag = (float)imag;
        }

        public static FloatComplex FromPolar(float magnitude, float phase) =>
            new FloatComplex(magnitude * Math.Cos(phase), magnitude * Math.Sin(phase));

        public float Re => Real;

        public static implicit operator FloatComplex(float x) => new FloatComplex(x, 0f);
        public static explicit operator FloatComplex(DoubleComplex z) => new FloatComplex((float)z.Real, (float)z.Imag);

        public static FloatComplex operator -(FloatComplex a) => new FloatComplex(-a.Real, -a.Imag);
        public static FloatComplex operator +(FloatComplex a, FloatComplex b) => new FloatComplex(a.Real + b.Real, a.Imag + b.Imag);
        public static FloatComplex operator -(FloatComplex a, FloatComplex b) => new FloatComplex(a.Real - b.Real, a.Imag - b.Imag);
        public static FloatComplex operator *(FloatComplex a, FloatComplex b) =>
            new FloatComplex(a.Real * b.Real - a.Imag * b.Imag, a.Real * b.Imag + a.Imag * b.Real);
        public static FloatComplex operator /(FloatComplex a, FloatComplex b) => (FloatComplex)((DoubleComplex)a / b);
        public static bool operator ==(FloatComplex a, FloatComplex b) => a.Real == b.Real && a.Imag == b.Imag;
        public static bool operator !=(FloatComplex a, FloatComplex b) => !(a == b);

        public override bool Equals(object obj) => obj is FloatComplex z && z == this;
        public override int GetHashCode() => Real.GetHashCode() ^ (Imag.GetHashCode() * 31);
        public override string ToString() => "(" + Real + "," + Imag + ")";
    }

    public struct DoubleComplex
    {
        public double Real;
        public double Imag;

        public DoubleComplex(double real)
        {
            Real = real;
            Imag = 0;
        }

        public DoubleComplex(double real, double imag)
        {
            Real = real;
            Imag = imag;
        }

        public static DoubleComplex FromPolar(double magnitude, double phase) =>
            new DoubleComplex(magnitude * Math.Cos(phase), magnitude * Math.Sin(phase));

        public static double Arg(DoubleComplex z) => Math.Atan2(z.Imag, z.Real);

        public static implicit operator DoubleComplex(double x) => new DoubleComplex(x, 0.0);
        public static implicit operator DoubleComplex(FloatComplex z) => new DoubleComplex(z.Real, z.Imag);

        public static DoubleComplex operator -(DoubleComplex a) => new DoubleComplex(-a.Real, -a.Imag);
        public static DoubleComplex operator +(DoubleComplex a, DoubleComplex b) => new DoubleComplex(a.Real + b.Real, a.Imag + b.Imag);
        public static DoubleComplex operator -(DoubleComplex a, DoubleComplex b) => new DoubleComplex(a.Real - b.Real, a.Imag - b.Imag);
        public static DoubleComplex operator *(DoubleComplex a, DoubleComplex b) =>
            new DoubleComplex(a.Real * b.Real - a.Imag * b.Imag, a.Real * b.Imag + a.Imag * b.Real);
        public static DoubleComplex operator /(DoubleComplex a, DoubleComplex b)
        {
            System.Numerics.Complex q = new System.Numerics.Complex(a.Real, a.Imag) / new System.Numerics.Complex(b.Real, b.Imag);
            return new DoubleComplex(q.Real, q.Imaginary);
        }
        public static bool operator ==(DoubleComplex a, DoubleComplex b) => a.Real == b.Real && a.Imag == b.Imag;
        public static bool operator !=(DoubleComplex a, DoubleComplex b) => !(a == b);

        public override bool Equals(object obj) => obj is DoubleComplex z && z == this;
        public override int GetHashCode() => Real.GetHashCode() ^ (Imag.GetHashCode() * 31);
        public override string ToString() => "(" + Real + "," + Imag + ")";

        internal System.Numerics.Complex ToSystem() => new System.Numerics.Complex(Real, Imag);
        internal static DoubleComplex From(System.Numerics.Complex z) => new DoubleComplex(z.Real, z.Imaginary);
    }
}
