// Stand-in for CenterSpace NMath's FloatComplexLUFact, FloatComplexLeastSquares, DoubleLeastSquares and NaturalCubicSpline (on MathNet.Numerics).
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra;
using Complex32 = MathNet.Numerics.Complex32;

namespace CenterSpace.NMath.Core
{
    public class FloatComplexLUFact
    {
        private readonly MathNet.Numerics.LinearAlgebra.Factorization.LU<Complex32> lu;

        public FloatComplexLUFact(FloatComplexMatrix a)
        {
            lu = NMathFunctions.ToMathNet(a).LU();
        }

        public FloatComplexVector Solve(FloatComplexVector b) => FromMathNet(lu.Solve(ToMathNet(b)));

        internal static Vector<Complex32> ToMathNet(FloatComplexVector v) =>
            Vector<Complex32>.Build.Dense(v.Length, i => NMathFunctions.ToMathNet(v[i]));

        internal static FloatComplexVector FromMathNet(Vector<Complex32> v)
        {
            FloatComplexVector r = new FloatComplexVector(v.Count);
            for (int i = 0; i < v.Count; i++)
            {
                r[i] = NMathFunctions.FromMathNet(v[i]);
            }
            return r;
        }
    }

    // Least squares solution of A x = b (minimum norm, through the SVD).
    public class FloatComplexLeastSquares
    {
        public FloatComplexLeastSquares(FloatComplexMatrix a, FloatComplexVector b)
        {
            X = FloatComplexLUFact.FromMathNet(NMathFunctions.ToMathNet(a).Svd(true).Solve(FloatComplexLUFact.ToMathNet(b)));
        }

        public FloatComplexVector X { get; }
    }

    // Least squares solution of A x = y; with an intercept a column of ones goes first, so X[0] is the intercept.
    public class DoubleLeastSquares
    {
        public DoubleLeastSquares(DoubleMatrix a, DoubleVector y, bool intercept)
        {
            int k = intercept ? 1 : 0;
            Matrix<double> m = Matrix<double>.Build.Dense(a.Rows, a.Cols + k, (i, j) => j < k ? 1.0 : a[i, j - k]);
            Vector<double> v = Vector<double>.Build.Dense(y.ToArray());
            X = new DoubleVector(m.Svd(true).Solve(v).ToArray(), true);
        }

        public DoubleVector X { get; }
    }

    public class NaturalCubicSpline
    {
        private readonly CubicSpline spline;

        public NaturalCubicSpline(DoubleVector x, DoubleVector y)
        {
            spline = CubicSpline.InterpolateNatural(x.ToArray(), y.ToArray());
        }

        public double Evaluate(double x) => spline.Interpolate(x);
    }
}
