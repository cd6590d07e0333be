// Stand-in for CenterSpace NMath's DoubleMatrix, FloatComplexMatrix and DoubleComplexMatrix.
using System;

namespace CenterSpace.NMath.Core
{
    public abstract class NMathMatrix<T>
    {
        internal T[,] data;

        internal NMathMatrix(int rows, int cols)
        {
            data = new T[rows, cols];
        }

        internal NMathMatrix(int rows, int cols, T value) : this(rows, cols)
        {
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    data[i, j] = value;
                }
            }
        }

        public int Rows => data.GetLength(0);
        public int Cols => data.GetLength(1);

        public T this[int i, int j]
        {
            get { return data[i, j]; }
            set { data[i, j] = value; }
        }

        internal static M Zip<M>(M a, M b, Func<T, T, T> f) where M : NMathMatrix<T>
        {
            if (a.Rows != b.Rows || a.Cols != b.Cols)
            {
                throw new ArgumentException("Matrices have different sizes.");
            }
            M r = (M)a.Map(x => x);
            for (int i = 0; i < a.Rows; i++)
            {
                for (int j = 0; j < a.Cols; j++)
                {
                    r.data[i, j] = f(a.data[i, j], b.data[i, j]);
                }
            }
            return r;
        }

        internal NMathMatrix<T> Map(Func<T, T> f)
        {
            NMathMatrix<T> r = (NMathMatrix<T>)MemberwiseClone();
            r.data = new T[Rows, Cols];
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Cols; j++)
                {
                    r.data[i, j] = f(data[i, j]);
                }
            }
            return r;
        }
    }

    public class DoubleMatrix : NMathMatrix<double>
    {
        public DoubleMatrix(int rows, int cols) : base(rows, cols) { }
    }

    public class FloatComplexMatrix : NMathMatrix<FloatComplex>
    {
        public FloatComplexMatrix(int rows, int cols) : base(rows, cols) { }

        public FloatComplexMatrix(int rows, int cols, FloatComplex value) : base(rows, cols, value) { }

        public FloatComplexMatrix ConjTranspose()
        {
            FloatComplexMatrix r = new FloatComplexMatrix(Cols, Rows);
            for (int i = 0; i < Rows; i++)
            {
                for (int j = 0; j < Cols; j++)
                {
                    r.data[j, i] = new FloatComplex(data[i, j].Real, -data[i, j].Imag);
                }
            }
            return r;
        }

        public static FloatComplexMatrix operator -(FloatComplexMatrix a) => (FloatComplexMatrix)a.Map(x => -x);
        public static FloatComplexMatrix operator +(FloatComplexMatrix a, FloatComplexMatrix b) => Zip(a, b, (x, y) => x + y);
        public static FloatComplexMatrix operator -(FloatComplexMatrix a, FloatComplexMatrix b) => Zip(a, b, (x, y) => x - y);
        public static FloatComplexMatrix operator *(FloatComplex s, FloatComplexMatrix a) => (FloatComplexMatrix)a.Map(x => s * x);
    }

    public class DoubleComplexMatrix : NMathMatrix<DoubleComplex>
    {
        public DoubleComplexMatrix(int rows, int cols) : base(rows, cols) { }

        public DoubleComplexMatrix(int rows, int cols, DoubleComplex value) : base(rows, cols, value) { }

        public static DoubleComplexMatrix operator -(DoubleComplexMatrix a) => (DoubleComplexMatrix)a.Map(x => -x);
        public static DoubleComplexMatrix operator -(DoubleComplexMatrix a, DoubleComplexMatrix b) => Zip(a, b, (x, y) => x - y);
        public static DoubleComplexMatrix operator *(DoubleComplex s, DoubleComplexMatrix a) => (DoubleComplexMatrix)a.Map(x => s * x);
    }
}
