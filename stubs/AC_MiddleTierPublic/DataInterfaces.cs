// Stand-in for the middle tier's Touchstone data interfaces (AC_MiddleTierPublic.PostProcessing.Calibration):
// the members Rendalor.Calibration's MTS1PData..MTS4PData implement and its callers read.
using System.Collections.Generic;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic.MTEnum;

namespace AC_MiddleTierPublic.PostProcessing.Calibration
{
    // Touchstone number formats: 0 = dB/phase, 1 = magnitude/phase, 2 = real/imaginary
    public enum ConvMode
    {
        LogMagPhase = 0,
        MagPhase = 1,
        RealImag = 2
    }

    public interface IMTSXPData
    {
        int NumPoints { get; }
        List<double> FreqList { get; }
        IDictionary<SparamSXPEnum, List<FloatComplex>> SparamData { get; }
    }

    public interface IS1PData : IMTSXPData
    {
        List<FloatComplex> S11 { get; }
    }

    public interface IS2PData : IS1PData
    {
        List<FloatComplex> S12 { get; }
        List<FloatComplex> S21 { get; }
        List<FloatComplex> S22 { get; }
    }

    public interface IS3PData : IS2PData
    {
        List<FloatComplex> S13 { get; }
        List<FloatComplex> S23 { get; }
        List<FloatComplex> S31 { get; }
        List<FloatComplex> S32 { get; }
        List<FloatComplex> S33 { get; }
    }

    public interface IS4PData : IS3PData
    {
        List<FloatComplex> S14 { get; }
        List<FloatComplex> S41 { get; }
        List<FloatComplex> S24 { get; }
        List<FloatComplex> S42 { get; }
        List<FloatComplex> S34 { get; }
        List<FloatComplex> S43 { get; }
        List<FloatComplex> S44 { get; }
    }

    public interface IMTS2PData
    {
        int NumPoints { get; }
        List<double> FreqList { get; }
        List<FloatComplex> S11 { get; }
        List<FloatComplex> S12 { get; }
        List<FloatComplex> S21 { get; }
        List<FloatComplex> S22 { get; }
    }
}
