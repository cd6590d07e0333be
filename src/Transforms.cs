/*
 * Evaluates a chirp-z transform with Bluestein's identity. The input and the kernel are each
 * multiplied by chirps, convolved circularly through Math.NET FFTs of a power-of-two length, then
 * multiplied again; the first overload simply uses the whole input. The file also holds an inverse
 * hyperbolic cosine and a series for the order-0 modified Bessel function.
 */
using System;
using CenterSpace.NMath.Core;
using MathNet.Numerics.IntegralTransforms;
using Complex = System.Numerics.Complex;

namespace Rendalor.Calibration
{
    public static class Transforms
    {
        // chirp-z transform: output[k] = sum_n input[n] * A^(-n) * W^(n*k), k = 0..M-1, n = 0..input.Length-1
        public static void czt(DoubleComplexVector input, DoubleComplexVector output, int M, DoubleComplex W, DoubleComplex A)
        {
            czt(input, output, M, input.Length, W, A);
        }

        // same, over the first N points of input (Bluestein: n*k = (n^2 + k^2 - (k-n)^2) / 2)
        public static void czt(DoubleComplexVector input, DoubleComplexVector output, int M, int N, DoubleComplex W, DoubleComplex A)
        {
            Complex w = new Complex(W.Real, W.Imag);
            Complex a = new Complex(A.Real, A.Imag);
            double wMag = w.Magnitude, wArg = w.Phase;
            double aMag = a.Magnitude, aArg = a.Phase;

            // L becomes the least power of two that is at least N+M-1, so the convolution does not
            // wrap onto the wanted outputs; for example, N=5 and M=4 need 8, so L=8.
            int L = 1;
            while (L < N + M - 1)
            {
                L <<= 1;
            }

            // chirp(m) = W^(m^2 / 2)
            Func<int, Complex> chirp = m =>
            {
                double h = 0.5 * (double)m * m;
                return Complex.FromPolarCoordinates(Math.Pow(wMag, h), wArg * h);
            };

            Complex[] y = new Complex[L];
            for (int n = 0; n < N; n++)
            {
                Complex aPow = Complex.FromPolarCoordinates(Math.Pow(aMag, -n), -aArg * n);
                y[n] = new Complex(input[n].Real, input[n].Imag) * aPow * chirp(n);
            }

            Complex[] v = new Complex[L];
            for (int m = 0; m < M; m++)
            {
                v[m] = Complex.One / chirp(m);
            }
            // Negative lags go to index L-n, so the circular convolution sees 1/chirp(k-n) when
            // k<n; chirp depends only on m*m, so it is even in its argument.
            for (int n = 1; n < N; n++)
            {
                v[L - n] = Complex.One / chirp(n);
            }

            Fourier.Forward(y, FourierOptions.NoScaling);
            Fourier.Forward(v, FourierOptions.NoScaling);
            for (int i = 0; i < L; i++)
            {
                y[i] *= v[i];
            }
            Fourier.Inverse(y, FourierOptions.NoScaling);

            for (int k = 0; k < M; k++)
            {
                // Both FFTs skip scaling, so dividing by L undoes the forward-inverse pair, and
                // multiplying by chirp(k) completes W^(n*k).
                Complex r = y[k] * chirp(k) / L;
                output[k] = new DoubleComplex(r.Real, r.Imaginary);
            }
        }
    }

    public static class SpecialFunction
    {
        public static double acosh(double x)
        {
            // Real only for x >= 1; acosh(1) = 0, and for x below 1 Math.Sqrt gives NaN.
            return Math.Log(x + Math.Sqrt(x * x - 1.0));
        }

        // modified Bessel function of the first kind, order 0: sum_k ((x/2)^k / k!)^2
        public static double besseli0(double x)
        {
            double q = x * x / 4.0;
            double term = 1.0, sum = 1.0;
            // Stops once a term falls below 1e-17 of the sum; for x=0 the first term is 0, so the
            // result is 1.
            for (int k = 1; term > 1e-17 * sum; k++)
            {
                term *= q / ((double)k * k);
                sum += term;
            }
            return sum;
        }
    }
}
