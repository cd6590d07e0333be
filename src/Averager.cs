/*
 * Keeps a running complex-vector sum across calls and returns the mean so far. An icount of 0
 * restarts the sum at zeros, and float and double inputs keep separate sums.
 */
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    public class Averager
    {
        FloatComplexVector favg;
        DoubleComplexVector davg;
        public FloatComplexVector avg(FloatComplexVector d, int icount)
        {
            int psize = d.Length;
            if (icount == 0)
            {
                favg = new FloatComplexVector(psize);
            }
            favg = favg + d;
            // With icount 0 and then 1, inputs a and then b return a, and then (a+b)/2.
            return favg / (FloatComplex)(icount + 1);
        }
        public DoubleComplexVector avg(DoubleComplexVector d, int icount)
        {
            int psize = d.Length;
            if (icount == 0)
            {
                davg = new DoubleComplexVector(psize);
            }
            davg = davg + d;
            return davg / (DoubleComplex)(icount + 1);
        }
    }
}
