// Stand-in for CenterSpace NMath's NMathFunctions: element-wise functions, sums, matrix products, determinants, inverses.
using System;
using MathNet.Numerics.LinearAlgebra;
using Complex = System.Numerics.Complex;
using Complex32 = MathNet.Numerics.Complex32;

namespace CenterSpace.NMath.Core
{
    public static class NMathFunctions
    {
        public static readonly Func<DoubleVector, double> DoubleMeanFunction = Mean;

        // scalars
        public static float Abs(FloatComplex z) => (float)Abs((DoubleComplex)z);
        public static double Abs(DoubleComplex z) => Complex.Abs(z.ToSystem());
        public static float Arg(FloatComplex z) => (float)Math.Atan2(z.Imag, z.Real);
        public static double Arg(DoubleComplex z) => Math.Atan2(z.Imag, z.Real);
        public static double Real(DoubleComplex z) => z.Real;
        public static double Imag(DoubleComplex z) => z.Imag;
        public static FloatComplex Conj(FloatComplex z) => new FloatComplex(z.Real, -z.Imag);
        public static DoubleComplex Conj(DoubleComplex z) => new DoubleComplex(z.Real, -z.Imag);
        public static FloatComplex Exp(FloatComplex z) => (FloatComplex)Exp((DoubleComplex)z);
        public static DoubleComplex Exp(DoubleComplex z) => DoubleComplex.From(Complex.Exp(z.ToSystem()));
        public static float Sqrt(float x) => (float)Math.Sqrt(x);
        public static double Tan(double x) => Math.Tan(x);
        public static FloatComplex Sqrt(FloatComplex z) => (FloatComplex)Sqrt((DoubleComplex)z);
        public static DoubleComplex Sqrt(DoubleComplex z) => DoubleComplex.From(Complex.Sqrt(z.ToSystem()));
        public static DoubleComplex Log(DoubleComplex z) => DoubleComplex.From(Complex.Log(z.ToSystem()));
        public static DoubleComplex Sinh(DoubleComplex z) => DoubleComplex.From(Complex.Sinh(z.ToSystem()));
        public static DoubleComplex Cosh(DoubleComplex z) => DoubleComplex.From(Complex.Cosh(z.ToSystem()));
        public static DoubleComplex Tanh(DoubleComplex z) => DoubleComplex.From(Complex.Tanh(z.ToSystem()));
        public static DoubleComplex Cos(DoubleComplex z) => DoubleComplex.From(Complex.Cos(z.ToSystem()));

        // vectors, element by element
        public static FloatVector Abs(FloatComplexVector v) => new FloatVector(v.Map(Abs));
        public static DoubleVector Abs(DoubleComplexVector v) => new DoubleVector(v.Map(Abs), true);
        public static DoubleVector Abs(DoubleVector v) => new DoubleVector(v.Map(Math.Abs), true);
        public static DoubleVector Arg(DoubleComplexVector v) => new DoubleVector(v.Map(Arg), true);
        public static DoubleVector Real(DoubleComplexVector v) => new DoubleVector(v.Map(Real), true);
        public static DoubleVector Imag(DoubleComplexVector v) => new DoubleVector(v.Map(Imag), true);
        public static DoubleComplexVector Exp(DoubleComplexVector v) => new DoubleComplexVector(v.Map(Exp));
        public static DoubleVector Sqrt(DoubleVector v) => new DoubleVector(v.Map(Math.Sqrt), true);
        public static DoubleVector Log10(DoubleVector v) => new DoubleVector(v.Map(Math.Log10), true);
        public static DoubleVector Cos(DoubleVector v) => new DoubleVector(v.Map(Math.Cos), true);
        public static DoubleVector Tan(DoubleVector v) => new DoubleVector(v.Map(Math.Tan), true);
        public static DoubleVector Atan2(DoubleVector y, DoubleVector x) => new DoubleVector(DoubleVector.Zip(y, x, Math.Atan2), true);

        public static float Sum(FloatVector v) => Fold(v, 0f, (s, x) => s + x);
        public static double Sum(DoubleVector v) => Fold(v, 0.0, (s, x) => s + x);
        public static double Mean(DoubleVector v) => Sum(v) / v.Length;
        public static double MaxValue(DoubleVector v) => Fold(v, double.NegativeInfinity, Math.Max);

        public static int MaxIndex(DoubleVector v)
        {
            int k = 0;
            for (int i = 1; i < v.Length; i++)
            {
                if (v[i] > v[k])
                {
                    k = i;
                }
            }
            return k;
        }

        private static T Fold<T>(NMathVector<T> v, T seed, Func<T, T, T> f)
        {
            T s = seed;
            for (int i = 0; i < v.Length; i++)
            {
                s = f(s, v[i]);
            }
            return s;
        }

        // matrices
        public static FloatComplexMatrix Product(FloatComplexMatrix a, FloatComplexMatrix b) => FromMathNet(ToMathNet(a) * ToMathNet(b));
        public static DoubleComplexMatrix Product(DoubleComplexMatrix a, DoubleComplexMatrix b) => FromMathNet(ToMathNet(a) * ToMathNet(b));
        public static FloatComplex Determinant(FloatComplexMatrix a) => FromMathNet(ToMathNet(a).Determinant());
        public static DoubleComplex Determinant(DoubleComplexMatrix a) => DoubleComplex.From(ToMathNet(a).Determinant());
        public static FloatComplexMatrix Inverse(FloatComplexMatrix a) => FromMathNet(ToMathNet(a).Inverse());
        public static DoubleComplexMatrix Inverse(DoubleComplexMatrix a) => FromMathNet(ToMathNet(a).Inverse());

        internal static Complex32 ToMathNet(FloatComplex z) => new Complex32(z.Real, z.Imag);
        internal static FloatComplex FromMathNet(Complex32 z) => new FloatComplex(z.Real, z.Imaginary);

        internal static Matrix<Complex32> ToMathNet(FloatComplexMatrix a) =>
            Matrix<Complex32>.Build.Dense(a.Rows, a.Cols, (i, j) => ToMathNet(a[i, j]));

        internal static Matrix<Complex> ToMathNet(DoubleComplexMatrix a) =>
            Matrix<Complex>.Build.Dense(a.Rows, a.Cols, (i, j) => a[i, j].ToSystem());

        internal static FloatComplexMatrix FromMathNet(Matrix<Complex32> m)
        {
            FloatComplexMatrix r = new FloatComplexMatrix(m.RowCount, m.ColumnCount);
            for (int i = 0; i < m.RowCount; i++)
            {
                for (int j = 0; j < m.ColumnCount; j++)
                {
                    r[i, j] = FromMathNet(m[i, j]);
                }
            }
            return r;
        }

        internal static DoubleComplexMatrix FromMathNet(Matrix<Complex> m)
        {
            DoubleComplexMatrix r = new DoubleComplexMatrix(m.RowCount, m.ColumnCount);
            for (int i = 0; i < m.RowCount; i++)
            {
                for (int j = 0; j < m.ColumnCount; j++)
                {
                    r[i, j] = DoubleComplex.From(m[i, j]);
                }
            }
            return r;
        }
    }
}
