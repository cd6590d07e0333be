/*
 * Touchstone tests write a small file to the temp folder, read it with the one-, two-, three- or
 * four-port data class, and often write it back in a chosen format and read it again, comparing
 * values within 1e-5. Time-domain tests build synthetic echo spectra on a grid without a DC point.
 * They check that each transform peaks at the echo delay, that gates and antigates remove one
 * echo, that the step response agrees across two paths, that window shapes are normalised, and
 * that the averager keeps a running mean. Each test makes its own objects and temp files, so the
 * tests share no state.
 */
using System.Collections.Generic;
using System.IO;
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing.Calibration;
using CenterSpace.NMath.Core;
using Rendalor.Calibration;
using Xunit;

public class TouchstoneTimeDomainTests
{
    /// <summary>
    /// The GUID prefix gives every call a distinct path, so tests running in parallel never share a
    /// file even when they pass the same suffix.
    /// </summary>
    static string TempFile(string name) => Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + name);

    /// <summary>
    /// Real and imaginary parts are checked separately against an absolute 1e-5, which values
    /// written as text and read back as float must meet.
    /// </summary>
    static void AssertClose(FloatComplex expected, FloatComplex actual)
    {
        Assert.True(System.Math.Abs(expected.Real - actual.Real) < 1e-5 && System.Math.Abs(expected.Imag - actual.Imag) < 1e-5,
            $"expected {expected.Real},{expected.Imag} got {actual.Real},{actual.Imag}");
    }

    [Fact]
    public void S2PAndS4PSurviveWriteAndReadInEveryFormat()
    {
        string s2p = TempFile(".s2p");
        // MHz with real/imaginary pairs; the asserts below show the two-port column order is S11,
        // S21, S12, S22, so (0.3, -0.4) is S21 and (0.5, 0.6) is S12.
        File.WriteAllLines(s2p, new[]
        {
            "! two points",
            "# MHZ S RI R 50",
            "100 0.1 0.2 0.3 -0.4 0.5 0.6 -0.7 0.05",
            "200 -0.1 0.25 0.35 0.4 -0.5 0.6 0.7 -0.05",
        });
        var two = new MTS2PData(s2p);
        // MHz values are scaled to Hz on read.
        Assert.Equal(new List<double> { 100e6, 200e6 }, two.FreqList);
        AssertClose(new FloatComplex(0.3f, -0.4f), two.S21[0]);
        AssertClose(new FloatComplex(0.5f, 0.6f), two.S12[0]);

        string s4p = TempFile(".s4p");
        // Each frequency takes four lines, one per row, and only the first carries the frequency;
        // rows are read as S(row, col), unlike the two-port column order.
        var lines = new List<string> { "# GHZ S RI R 50" };
        for (int f = 1; f <= 2; f++)
            for (int row = 0; row < 4; row++)
            {
                string line = row == 0 ? f.ToString() : "";
                // Entry (row, col) at point f is 0.01*(row*4+col+f) with imaginary part
                // -0.02*(col+1); for S34 at point 0, row 2, col 3, f 1 give 0.12 and -0.08, as
                // asserted below.
                for (int col = 0; col < 4; col++) line += $" {0.01 * (row * 4 + col + f)} {-0.02 * (col + 1)}";
                lines.Add(line);
            }
        File.WriteAllLines(s4p, lines);
        var four = new MTS4PData(s4p);
        Assert.Equal(2, four.NumPoints);
        AssertClose(new FloatComplex(0.01f * (2 * 4 + 3 + 1), -0.08f), four.S34[0]);

        // Every output format must reproduce all four two-port entries and all sixteen four-port
        // entries; frequencies are compared to three decimals.
        foreach (ConvMode mode in new[] { ConvMode.LogMagPhase, ConvMode.MagPhase, ConvMode.RealImag })
        {
            string out2 = TempFile(".s2p"), out4 = TempFile(".s4p");
            two.writes2pfile((int)mode, out2);
            four.writesFile((int)mode, out4);
            var two2 = new MTS2PData(out2);
            var four2 = new MTS4PData(out4);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(two.FreqList[i], two2.FreqList[i], 3);
                AssertClose(two.S11[i], two2.S11[i]);
                AssertClose(two.S12[i], two2.S12[i]);
                AssertClose(two.S21[i], two2.S21[i]);
                AssertClose(two.S22[i], two2.S22[i]);
                Assert.Equal(four.FreqList[i], four2.FreqList[i], 3);
                foreach (var p in four.SparamData.Keys)
                    AssertClose(four.SparamData[p][i], four2.SparamData[p][i]);
            }
        }
    }

    [Theory]
    [InlineData("# HZ S DB R 50", "1000000 -6.0206 90 0 0 0 0 0 0", 1e6, 0.0, 0.5)]
    [InlineData("# KHZ S MA R 50", "1000 0.5 180 0 0 0 0 0 0", 1e6, -0.5, 0.0)]
    public void TouchstoneHeaderSetsUnitAndFormatAndCommentsAreSkipped(string header, string data, double freq, double re, double im)
    {
        string file = TempFile(".s2p");
        // The comment lines before and after the header and the blank line must all be skipped,
        // leaving one point.
        File.WriteAllLines(file, new[] { "! comment 1 2 3", "", header, "! another", data });
        var s = new MTS2PData(file);
        Assert.Equal(1, s.NumPoints);
        Assert.Equal(freq, s.FreqList[0], 6);
        AssertClose(new FloatComplex((float)re, (float)im), s.S11[0]);
    }

    [Fact]
    public void ZeroSParametersSurviveAWriteAndReadInDb()
    {
        // Objects built from a frequency list start with zero entries, and a zero magnitude has no
        // finite dB value; the test requires no "Infinity" in either file and zeros after reading
        // back.
        var two = new MTS2PData(new List<double> { 1e9, 2e9 });
        two.S21[0] = new FloatComplex(0.5f, 0f);
        var four = new MTS4PData(new double[] { 1e9, 2e9 });
        string out2 = TempFile(".s2p"), out4 = TempFile(".s4p");
        two.writes2pfile((int)ConvMode.LogMagPhase, out2);
        four.writesFile((int)ConvMode.LogMagPhase, out4);
        Assert.DoesNotContain("Infinity", File.ReadAllText(out2) + File.ReadAllText(out4));
        var two2 = new MTS2PData(out2);
        var four2 = new MTS4PData(out4);
        AssertClose(new FloatComplex(0f, 0f), two2.S11[0]);
        AssertClose(new FloatComplex(0.5f, 0f), two2.S21[0]);
        AssertClose(new FloatComplex(0f, 0f), four2.S34[1]);
    }

    [Fact]
    public void ThreePortDataReadsBackWhatItWrote()
    {
        var three = new MTS3PData(new double[] { 1e9, 2e9 });
        three.S13[0] = new FloatComplex(0.25f, -0.5f);
        three.S32[1] = new FloatComplex(-0.125f, 0.75f);
        string out3 = TempFile(".s3p");
        three.writesFile((int)ConvMode.RealImag, out3);
        var again = new MTS3PData(out3);
        Assert.Equal(2, again.FreqList.Count);
        AssertClose(three.S13[0], again.S13[0]);
        AssertClose(three.S32[1], again.S32[1]);
    }

    [Fact]
    public void DotDecimalS1PReadsOnACommaDecimalMachine()
    {
        // de-DE uses a comma as decimal separator; reading "1.5" and round-tripping must still
        // give 1.5e9, and the finally block restores the thread's culture for later tests.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            string s1p = TempFile(".s1p");
            File.WriteAllLines(s1p, new[] { "# GHZ S RI R 50", "1.5 0.25 -0.5" });
            var one = new MTS1PData(s1p);
            Assert.Equal(1.5e9, one.FreqList[0], 3);
            AssertClose(new FloatComplex(0.25f, -0.5f), one.S11[0]);
            string own = TempFile(".s1p");
            one.writesFile((int)ConvMode.RealImag, own);
            var again = new MTS1PData(own);
            Assert.Equal(1.5e9, again.FreqList[0], 3);
            AssertClose(new FloatComplex(0.25f, -0.5f), again.S11[0]);
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void CorruptTouchstoneLineIsReported()
    {
        string file = TempFile(".s2p");
        // The data line holds three numbers instead of a frequency and eight values; the
        // constructor must throw, with "corrupted" in the message.
        File.WriteAllLines(file, new[] { "# GHZ S RI R 50", "1 0.1 0.2 0.3" });
        var ex = Assert.ThrowsAny<System.Exception>(() => new MTS2PData(file));
        Assert.Contains("corrupted", ex.Message);
    }

    // a reflection of 0.5 delayed by tau on a harmonic grid f = k*df
    static DoubleComplexVector Reflection(double[] freq, params (double amp, double tau)[] echoes)
    {
        // Each echo adds amp*exp(-j*2*pi*f*tau) at every grid point, so several echoes sum into
        // one spectrum.
        var v = new DoubleComplexVector(freq.Length);
        for (int k = 0; k < freq.Length; k++)
            foreach (var e in echoes)
                v[k] += new DoubleComplex(e.amp * System.Math.Cos(-2 * System.Math.PI * freq[k] * e.tau), e.amp * System.Math.Sin(-2 * System.Math.PI * freq[k] * e.tau));
        return v;
    }

    static double[] Grid(int n, double df)
    {
        // Points run from df to n*df, never 0; 200 points at 50 MHz span 50 MHz to 10 GHz.
        var f = new double[n];
        for (int k = 0; k < n; k++) f[k] = (k + 1) * df;
        return f;
    }

    [Fact]
    public void LowPassTransformPeaksAtTheReflectionDelay()
    {
        double[] freq = Grid(200, 50e6);
        double tau = 2e-9, start = 0, stop = 4e-9;
        var td = new timeDomain();
        td.calcLowPassWindow(freq.Length, TDWindowShapeEnum.RECTANGULAR, out int n, out DoubleVector window);
        td.calcLowPass(freq.Length, TDSparamType.S21, TDTripDefinitionEnum.TWO_PORT, ref freq, Reflection(freq, (0.5, tau)),
            start, stop, ref window, TDDCTerm.ZERO_DC_TERM, TDExtrapolationMethodType.FULL_EXTRAPOLATE, out int tdPoints, out DoubleComplexVector tdAR);
        // The peak is taken on the real part, which a positive echo makes largest at its delay.
        int peak = 0;
        for (int i = 0; i < tdPoints; i++)
            if (tdAR[i].Real > tdAR[peak].Real) peak = i;
        // The asserted step is span over twice the point count: 4e-9/400 = 1e-11 s, so a 2 ns echo
        // is expected at index 200.
        double dt = (stop - start) / (2 * freq.Length);
        Assert.Equal(tau, start + peak * dt, 11);
    }

    // a gate around the first reflection of a transmission, or an antigate (notch) around the second of a reflection, whose gate
    // times are one-way (half the delays)
    [Theory]
    [InlineData(TDSparamType.S21, TDTripDefinitionEnum.TWO_PORT, 6e-9, 1e-9, 3e-9, false)]
    [InlineData(TDSparamType.S11, TDTripDefinitionEnum.ONE_PORT_REFLECTION, 16e-9, 7e-9, 9e-9, true)]
    public void LowPassGateAroundTheFirstReflectionRemovesTheSecond(TDSparamType type, TDTripDefinitionEnum trip, double second, double start, double stop, bool antigate)
    {
        double[] freq = Grid(200, 50e6);
        // Two echoes, 0.5 at 2 ns and 0.3 later; after gating only the first should remain.
        var data = Reflection(freq, (0.5, 2e-9), (0.3, second));
        var td = new timeDomain();
        td.calcLowPassFGTWindow(freq.Length, TDWindowShapeEnum.RECTANGULAR, out int n, out DoubleVector window);
        // The gate is built once; calcLowPassFGT_Fast_Pre then computes calData, which the fast
        // call takes together with the data.
        td.calcLPFGT_Gate(freq.Length, freq, start, stop, antigate, TDGateShapeEnum.NORMAL, out double[] gate);
        td.calcLowPassFGT_Fast_Pre(freq.Length, type, trip, freq, 0, 10e-9, start, stop, antigate,
            window, gate, TDDCTerm.ZERO_DC_TERM, out int tdPoints, out DoubleComplexVector calData);
        td.calcLowPassFGT_Fast(freq.Length, type, trip, ref freq, data, 0, 10e-9, start, stop, antigate,
            ref window, ref gate, TDDCTerm.ZERO_DC_TERM, calData, out tdPoints, out DoubleComplexVector gated);
        var first = Reflection(freq, (0.5, 2e-9));
        // Points 60 to 139 of the 200 are compared; a tolerance of 0.05 is well below the 0.3
        // amplitude of the removed echo.
        for (int k = 60; k < 140; k++)
            Assert.True(NMathFunctions.Abs(gated[k] - first[k]) < 0.05, $"point {k}: {NMathFunctions.Abs(gated[k] - first[k])}");
    }

    [Fact]
    public void LowPassGateThroughTheFullPathRemovesTheSecondReflection()
    {
        double[] freq = Grid(200, 50e6);
        var data = Reflection(freq, (0.5, 2e-9), (0.3, 6e-9));
        var td = new timeDomain();
        // The single call also returns the time list, the gate and the ungated and gated time
        // data; the 1 to 3 ns gate keeps the 2 ns echo and drops the 6 ns one.
        td.zobs_calcLowPassFGT(freq.Length, TDTripDefinitionEnum.TWO_PORT, TDSparamType.S21, freq, data, 0, 10e-9, 1e-9, 3e-9, false,
            TDWindowShapeEnum.RECTANGULAR, TDGateShapeEnum.NORMAL, TDDCTerm.ZERO_DC_TERM,
            out int tdPoints, out double[] timelist, out DoubleComplexVector tdAR, out double[] gate, out DoubleComplexVector tdARGated, out DoubleComplexVector gated);
        var first = Reflection(freq, (0.5, 2e-9));
        for (int k = 60; k < 140; k++)
            Assert.True(NMathFunctions.Abs(gated[k] - first[k]) < 0.05, $"point {k}: {NMathFunctions.Abs(gated[k] - first[k])}");
    }

    [Fact]
    public void TransmissionStepResponseIsTheSameThroughTheGatedPath()
    {
        double[] freq = Grid(200, 50e6);
        var data = Reflection(freq, (0.5, 2e-9));
        var td = new timeDomain();
        // Gate from 0 to 10 ns with RECT shape spans the whole window, so the gated step must
        // match the plain step built below from the impulse.
        td.zobs_calcLowPassFGTStep(freq.Length, TDTripDefinitionEnum.TWO_PORT, TDSparamType.S21, freq, data, 0, 10e-9, 0, 10e-9, false,
            TDWindowShapeEnum.RECTANGULAR, TDGateShapeEnum.RECT, TDDCTerm.ZERO_DC_TERM,
            out int tdPoints, out double[] timelist, out DoubleComplexVector step, out double[] gate, out DoubleComplexVector gated, out DoubleComplexVector fgt);
        td.calcLowPassWindow(freq.Length, TDWindowShapeEnum.RECTANGULAR, out int n, out DoubleVector window);
        td.calcLowPass(freq.Length, TDSparamType.S21, TDTripDefinitionEnum.TWO_PORT, ref freq, data, 0, 10e-9, ref window,
            TDDCTerm.ZERO_DC_TERM, TDExtrapolationMethodType.FULL_EXTRAPOLATE, out int points, out DoubleComplexVector impulse);
        td.calcLowPassStep_Fast(freq.Length, TDSparamType.S21, TDTripDefinitionEnum.TWO_PORT, ref freq, data, 0, 10e-9,
            TDWindowShapeEnum.RECTANGULAR, TDDCTerm.ZERO_DC_TERM, points, impulse, out DoubleComplexVector expected);
        for (int i = 0; i < tdPoints; i++)
            Assert.Equal(expected[i].Real, step[i].Real, 6);
    }

    [Fact]
    public void GatedBandPassTransmissionPeaksAtItsDelay()
    {
        // The time list is read directly here; the assert allows half of its first spacing around
        // the 2 ns delay.
        double[] freq = Grid(201, 50e6);
        double tau = 2e-9;
        var td = new timeDomain();
        td.zobs_calcBandPassFGT(freq.Length, TDTripDefinitionEnum.TWO_PORT, freq, Reflection(freq, (0.5, tau)), 0, 10e-9, 0, 10e-9, false,
            TDWindowShapeEnum.RECTANGULAR, TDGateShapeEnum.RECT,
            out int tdPoints, out double[] timelist, out DoubleComplexVector tdAR, out double[] gate, out DoubleComplexVector gated, out DoubleComplexVector fgt);
        int peak = NMathFunctions.MaxIndex(NMathFunctions.Abs(tdAR));
        Assert.True(System.Math.Abs(timelist[peak] - tau) <= (timelist[1] - timelist[0]) / 2, $"peak at {timelist[peak]}");
    }

    [Fact]
    public void BandPassPhasorHandlesAPeakAtTheSecondTimePoint()
    {
        double[] freq = Grid(101, 50e6);
        // dt = 9.9e-9/99 = 1e-10 s, so an echo at start+dt must peak at index 1, the point next to
        // the first.
        double start = 0, stop = 9.9e-9, dt = (stop - start) / (freq.Length - 2);
        var td = new timeDomain();
        td.calcBandPassWindow(freq.Length, TDWindowShapeEnum.RECTANGULAR, out int n, out DoubleVector window);
        td.calcBandPassPhasor(freq.Length, TDSparamType.S21, TDTripDefinitionEnum.TWO_PORT, ref freq, Reflection(freq, (0.5, start + dt)),
            start, stop, ref window, out int tdPoints, out DoubleComplexVector tdAR);
        Assert.Equal(1, NMathFunctions.MaxIndex(NMathFunctions.Abs(tdAR)));
    }

    [Theory]
    [InlineData(TDWindowShapeEnum.RECTANGULAR)]
    [InlineData(TDWindowShapeEnum.NORMAL)]
    [InlineData(TDWindowShapeEnum.LOW_SIDELOBE)]
    [InlineData(TDWindowShapeEnum.MIN_SIDELOBE)]
    public void WindowShapesAreNormalisedSymmetricAndTaperedUnlessRectangular(TDWindowShapeEnum shape)
    {
        // For 101 samples the weights sum to 1 and w[10] equals w[90] about the centre index 50;
        // only the rectangular window is flat, others fall below half the centre value at the
        // edge.
        DoubleVector w = new timeDomain().calcNormalizedWindow(101, shape);
        Assert.Equal(1.0, NMathFunctions.Sum(w), 9);
        Assert.Equal(w[10], w[90], 12);
        if (shape == TDWindowShapeEnum.RECTANGULAR)
            Assert.Equal(w[0], w[50], 12);
        else
            Assert.True(w[0] < 0.5 * w[50]);
    }

    [Fact]
    public void AveragerKeepsTheRunningMeanAndRestartsAtCountZero()
    {
        var avg = new Averager();
        var a = new DoubleComplexVector(2);
        var b = new DoubleComplexVector(2);
        a[0] = new DoubleComplex(1, 0); a[1] = new DoubleComplex(0, 3);
        b[0] = new DoubleComplex(3, 0); b[1] = new DoubleComplex(0, 1);
        // A count of 0 restarts the mean with the given vector; count 1 averages it with the
        // stored one: (1+3)/2 = 2 and (3i+1i)/2 = 2i.
        avg.avg(a, 0);
        DoubleComplexVector mean = avg.avg(b, 1);
        Assert.Equal(2.0, mean[0].Real, 12);
        Assert.Equal(2.0, mean[1].Imag, 12);
        // Passing count 0 again discards the stored mean, so the result is b itself, 3.
        Assert.Equal(3.0, avg.avg(b, 0)[0].Real, 12);
    }
}
