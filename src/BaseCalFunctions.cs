/*
 * Scans freq from the start and returns the index of the first entry not below xfreq, or
 * freq.Length if every entry is smaller.
 */
using AC_MiddleTierPublic.PostProcessing.Calibration;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;

namespace Rendalor.Calibration
{
    public static class BaseCalFunctions
    {
        public static int FreqWrap(double[] freq, double xfreq)
        {
            int psize = freq.Length;
            int idx = 0;
            for (; idx < psize && freq[idx] < xfreq; idx++) ;
            return idx;
        }
    }
}
