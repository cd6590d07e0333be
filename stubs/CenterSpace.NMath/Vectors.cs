// Stand-in for CenterSpace NMath's Range and its FloatVector, DoubleVector, FloatComplexVector and DoubleComplexVector.
using System;
using System.Collections.Generic;

namespace CenterSpace.NMath.Core
{
    // NMath range of indices: both ends included.
    public class Range
    {
        internal int Start;
        internal int End;

        public Range(int start, int end)
        {
            Start = start;
            End = end;
        }

        internal int Count => End - Start + 1;
    }

    // Data shared by a vector and its views: element i is data[offset + i * stride].
    public abstract class NMathVector<T>
    {
        internal T[] data;
        internal int offset;
        internal int stride;
        internal int length;

        internal NMathVector(T[] data, int offset, int length, int stride)
        {
            this.data = data;
            this.offset = offset;
            this.length = length;
            this.stride = stride;
        }

        public int Length => length;

        public T this[int i]
        {
            get { return data[offset + i * stride]; }
            set { data[offset + i * stride] = value; }
        }

        public T[] ToArray()
        {
            T[] a = new T[length];
            for (int i = 0; i < length; i++)
            {
                a[i] = data[offset + i * stride];
            }
            return a;
        }

        // Grows this vector by one element (it gets storage of its own).
        public void Append(T x)
        {
            T[] a = ToArray();
            Array.Resize(ref a, length + 1);
            a[length] = x;
            data = a;
            offset = 0;
            stride = 1;
            length++;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < length; i++)
            {
                yield return data[offset + i * stride];
            }
        }

        internal R[] Map<R>(Func<T, R> f)
        {
            R[] r = new R[length];
            for (int i = 0; i < length; i++)
            {
                r[i] = f(data[offset + i * stride]);
            }
            return r;
        }

        internal static R[] Zip<U, R>(NMathVector<T> a, NMathVector<U> b, Func<T, U, R> f)
        {
            // Unequal lengths raise ArgumentException in this stub, where NMath raises its own
            // MismatchedSizeException.
            if (a.length != b.length)
            {
                throw new ArgumentException("Vectors have different lengths.");
            }
            R[] r = new R[a.length];
            for (int i = 0; i < a.length; i++)
            {
                r[i] = f(a[i], b[i]);
            }
            return r;
        }
    }

    public class FloatVector : NMathVector<float>
    {
        internal FloatVector(float[] data) : base(data, 0, data.Length, 1) { }
        public FloatVector() : this(new float[0]) { }
        public FloatVector(int n) : this(new float[n]) { }

        public FloatVector(int n, float value) : this(new float[n])
        {
            for (int i = 0; i < n; i++)
            {
                data[i] = value;
            }
        }

        public static implicit operator DoubleVector(FloatVector v) => new DoubleVector(v.Map(x => (double)x), true);
    }

    public class DoubleVector : NMathVector<double>
    {
        internal DoubleVector(double[] data, int offset, int length, int stride) : base(data, offset, length, stride) { }
        internal DoubleVector(double[] data, bool own) : base(data, 0, data.Length, 1) { }
        public DoubleVector() : this(new double[0], true) { }
        public DoubleVector(int n) : this(new double[n], true) { }

        public DoubleVector(int n, double value) : this(new double[n], true)
        {
            for (int i = 0; i < n; i++)
            {
                data[i] = value;
            }
        }

        // n elements: init, init + step, init + 2 step, ...
        public DoubleVector(int n, double init, double step) : this(new double[n], true)
        {
            for (int i = 0; i < n; i++)
            {
                data[i] = init + i * step;
            }
        }

        public DoubleVector(params double[] values) : this((double[])values.Clone(), true) { }

        public DoubleVector this[Range r] => new DoubleVector(data, offset + r.Start * stride, r.Count, stride);

        public static implicit operator DoubleComplexVector(DoubleVector v) => new DoubleComplexVector(v.Map(x => new DoubleComplex(x)));

        public static DoubleVector operator -(DoubleVector a) => new DoubleVector(a.Map(x => -x), true);
        public static DoubleVector operator +(DoubleVector a, DoubleVector b) => new DoubleVector(Zip(a, b, (x, y) => x + y), true);
        public static DoubleVector operator -(DoubleVector a, DoubleVector b) => new DoubleVector(Zip(a, b, (x, y) => x - y), true);
        public static DoubleVector operator *(DoubleVector a, DoubleVector b) => new DoubleVector(Zip(a, b, (x, y) => x * y), true);
        public static DoubleVector operator /(DoubleVector a, DoubleVector b) => new DoubleVector(Zip(a, b, (x, y) => x / y), true);
        public static DoubleVector operator +(DoubleVector a, double s) => new DoubleVector(a.Map(x => x + s), true);
        public static DoubleVector operator *(DoubleVector a, double s) => new DoubleVector(a.Map(x => x * s), true);
        public static DoubleVector operator /(DoubleVector a, double s) => new DoubleVector(a.Map(x => x / s), true);
        public static DoubleVector operator -(double s, DoubleVector a) => new DoubleVector(a.Map(x => s - x), true);
        public static DoubleVector operator *(double s, DoubleVector a) => new DoubleVector(a.Map(x => s * x), true);
        public static DoubleVector operator /(double s, DoubleVector a) => new DoubleVector(a.Map(x => s / x), true);
    }

    public class FloatComplexVector : NMathVector<FloatComplex>
    {
        internal FloatComplexVector(FloatComplex[] data, int offset, int length, int stride) : base(data, offset, length, stride) { }
        internal FloatComplexVector(FloatComplex[] data) : base(data, 0, data.Length, 1) { }
        public FloatComplexVector(int n) : this(new FloatComplex[n]) { }

        public FloatComplexVector(FloatVector re, FloatVector im) : this(NMathVector<float>.Zip(re, im, (x, y) => new FloatComplex(x, y))) { }

        public FloatComplexVector this[Range r] => new FloatComplexVector(data, offset + r.Start * stride, r.Count, stride);

        public static implicit operator DoubleComplexVector(FloatComplexVector v) => new DoubleComplexVector(v.Map(x => (DoubleComplex)x));

        public static FloatComplexVector operator +(FloatComplexVector a, FloatComplexVector b) => new FloatComplexVector(Zip(a, b, (x, y) => x + y));
        public static FloatComplexVector operator -(FloatComplexVector a, FloatComplexVector b) => new FloatComplexVector(Zip(a, b, (x, y) => x - y));
        public static FloatComplexVector operator *(FloatComplexVector a, FloatComplexVector b) => new FloatComplexVector(Zip(a, b, (x, y) => x * y));
        public static FloatComplexVector operator /(FloatComplexVector a, FloatComplexVector b) => new FloatComplexVector(Zip(a, b, (x, y) => x / y));
        public static FloatComplexVector operator /(FloatComplexVector a, FloatComplex s) => new FloatComplexVector(a.Map(x => x / s));
    }

    public class DoubleComplexVector : NMathVector<DoubleComplex>
    {
        internal DoubleComplexVector(DoubleComplex[] data, int offset, int length, int stride) : base(data, offset, length, stride) { }
        internal DoubleComplexVector(DoubleComplex[] data) : base(data, 0, data.Length, 1) { }
        public DoubleComplexVector() : this(new DoubleComplex[0]) { }
        public DoubleComplexVector(int n) : this(new DoubleComplex[n]) { }

        public DoubleComplexVector(DoubleVector re, DoubleVector im) : this(NMathVector<double>.Zip(re, im, (x, y) => new DoubleComplex(x, y))) { }

        public DoubleComplexVector this[Range r] => new DoubleComplexVector(data, offset + r.Start * stride, r.Count, stride);

        public DoubleComplexVector Clone() => new DoubleComplexVector(ToArray());

        public static DoubleComplexVector operator -(DoubleComplexVector a) => new DoubleComplexVector(a.Map(x => -x));
        public static DoubleComplexVector operator +(DoubleComplexVector a, DoubleComplexVector b) => new DoubleComplexVector(Zip(a, b, (x, y) => x + y));
        public static DoubleComplexVector operator -(DoubleComplexVector a, DoubleComplexVector b) => new DoubleComplexVector(Zip(a, b, (x, y) => x - y));
        public static DoubleComplexVector operator *(DoubleComplexVector a, DoubleComplexVector b) => new DoubleComplexVector(Zip(a, b, (x, y) => x * y));
        public static DoubleComplexVector operator /(DoubleComplexVector a, DoubleComplexVector b) => new DoubleComplexVector(Zip(a, b, (x, y) => x / y));
        public static DoubleComplexVector operator -(DoubleComplexVector a, DoubleComplex s) => new DoubleComplexVector(a.Map(x => x - s));
        public static DoubleComplexVector operator /(DoubleComplexVector a, DoubleComplex s) => new DoubleComplexVector(a.Map(x => x / s));
        public static DoubleComplexVector operator -(DoubleComplex s, DoubleComplexVector a) => new DoubleComplexVector(a.Map(x => s - x));
        public static DoubleComplexVector operator *(DoubleComplex s, DoubleComplexVector a) => new DoubleComplexVector(a.Map(x => s * x));
    }
}
