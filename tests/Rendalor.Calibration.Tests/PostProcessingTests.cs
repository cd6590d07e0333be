/*
 * Checks the calibration's post-processing (mixed-mode, port impedance renormalisation,
 * reference-plane rotation and auto length, time-domain transforms with windows and gates, group
 * delay, smoothing, error-term interpolation, and the NxN application) against synthetic data
 * whose answer is known in closed form. Each test builds an InMemoryChannel with Channel, fills
 * S-parameter buffers or a trace's InOutData, gets a BaseCal from CalFactory through Cal, runs the
 * transform on trace 0, and compares the result with Close or Assert.Equal. Staged transforms are
 * called in sequence: PerformMixedModeInit before PerformMixedModeTransform, and CreateTdInit,
 * CreateTdGate, then PerformTd. The NxN tests instead build an RFApplication, register inputs and
 * an output object with SetParameter, and call DoIt.
 */
using System.Collections.Generic;
using System.Linq;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing;
using CenterSpace.NMath.Core;
using Rendalor.Calibration;
using Xunit;

public class PostProcessingTests
{
    /// <summary>
    /// Speed of light in vacuum in m/s; a length d at frequency f turns into a phase of
    /// 2*pi*f*d/C0, so 1 GHz gives about 20.96 rad per metre.
    /// </summary>
    const double C0 = 299792458.0;

    // a channel of n points f0, f0+df, ... as the host fills it
    static InMemoryChannel Channel(int n, double f0 = 1e9, double df = 1e8)
    {
        // Channel(3) gives 1.0, 1.1 and 1.2 GHz; Channel(n, df, df) starts at df itself, so those
        // grids have no DC point.
        var ch = new InMemoryChannel();
        for (int i = 0; i < n; i++)
        {
            ch.FrequencyList.Add(f0 + i * df);
            ch.FrequencyIndexes.Add(i);
        }
        ch.ActiveSweepType = SweepTypeEnum.LinearFrequency;
        // Application and total point counts both equal n, which the arbitrary-impedance test
        // later raises above n to get a refusal.
        ch.PostProcessingParam = new PostProcessingParamSettings { ApplicationNumPoints = n, TotalNumPoints = n, StartIndex = 0, StopIndex = n - 1 };
        ch.FrequencySweep.NumPoints = n;
        // A separate copy, so replacing or editing FrequencyList afterwards leaves the display
        // list on the original linear grid.
        ch.LinearFrequencySweep.Frequency.FreqListDisplay = new List<double>(ch.FrequencyList);
        return ch;
    }

    /// <summary>
    /// Every calibration here is SOLT1: four ports select the twelve-term full two-port type, any
    /// other count selects SOLT_2P, always with the default model.
    /// </summary>
    static BaseCal Cal(InMemoryChannel ch, int ports) =>
        new CalFactory(ch).orderCal(CalMethod.SOLT1, ports == 4 ? CalType.FULL_2_PORT_2_RECEIVER_TWELVE_TERM : CalType.SOLT_2P, default(NIVNAModel));

    static TraceSettings Trace(InMemoryChannel ch, int n, int number = 0)
    {
        // InOutData is pre-filled with n zero values so the tests can write and read it by index;
        // storing it under number (0 by default) makes it the trace that the calibration calls
        // reach with trace index 0.
        var t = new TraceSettings { InOutData = new List<FloatComplex>(new FloatComplex[n]) };
        ch.TraceCollection[number] = t;
        return t;
    }

    /// <summary>
    /// Builds the enum member by name, e.g. S(2, 1) gives SparamTableEnum.S21; Enum.Parse throws if
    /// no such member exists.
    /// </summary>
    static SparamTableEnum S(int r, int c) => (SparamTableEnum)System.Enum.Parse(typeof(SparamTableEnum), $"S{r}{c}");

    static FloatComplex C(double re, double im) => new FloatComplex((float)re, (float)im);

    /// <summary>
    /// mag times e^(j*phase), narrowed to single precision by C.
    /// </summary>
    static FloatComplex Polar(double mag, double phase) => C(mag * System.Math.Cos(phase), mag * System.Math.Sin(phase));

    /// <summary>
    /// Real and imaginary parts are checked separately against an absolute tolerance, so a
    /// tolerance of 1e-4 is relative to values near unit size.
    /// </summary>
    static void Close(FloatComplex e, FloatComplex a, double tol = 1e-4) =>
        Assert.True(System.Math.Abs(e.Real - a.Real) < tol && System.Math.Abs(e.Imag - a.Imag) < tol, $"expected {e.Real},{e.Imag} got {a.Real},{a.Imag}");

    // Sdd11 = (S11 - S13 - S31 + S33)/2 for pairs 1-3 / 2-4, and the other pair setups; uncalibrated, each S_pq is first
    // rotated by the port extensions d_p + d_q (ext, 2 ext, 3 ext, 4 ext on ports 1 to 4)
    [Theory]
    [InlineData(MixedModeType.MMMTE_4_PORT_NON_REDUCED, MixedModePortPairEnum.AC, MixedModeEnum.ET34, 1, 3, -1, true, 0.0)]
    [InlineData(MixedModeType.TwoDifferential, MixedModePortPairEnum.AC, MixedModeEnum.EP4S, 1, 3, 1, false, 0.01)]
    [InlineData(MixedModeType.MMMTE_4_PORT_NON_REDUCED, MixedModePortPairEnum.BD, MixedModeEnum.ET34, 2, 4, -1, false, 0.01)]
    public void MixedModeOfAKnownFourPortGivesDifferentialAndCommonMode(MixedModeType type, MixedModePortPairEnum pair1, MixedModeEnum response, int p, int q, int sign, bool calibrated, double ext)
    {
        const int n = 5;
        var ch = Channel(n);
        var raw = new Dictionary<SparamTableEnum, FloatComplex[]>();
        for (int r = 1; r <= 4; r++)
            for (int c = 1; c <= 4; c++)
            {
                for (int i = 0; i < n; i++)
                    ch.SparamData[S(r, c)].DataBuffer[i] = C(System.Math.Sin(r * 7 + c * c + i), System.Math.Cos(r * r * c + 0.3 * i));
                // raw keeps each buffer as filled, so the expected values come from the inputs
                // whatever the transform later does to the channel buffers.
                raw[S(r, c)] = ch.SparamData[S(r, c)].DataBuffer.ToArray();
            }
        var trace = Trace(ch, n);
        trace.MixedMode.Type = type;
        trace.MixedMode.Pair1 = pair1;
        // Pair2 is always the pair that Pair1 is not.
        trace.MixedMode.Pair2 = pair1 == MixedModePortPairEnum.AC ? MixedModePortPairEnum.BD : MixedModePortPairEnum.AC;
        trace.MixedModePortSettings.TwoDifferentialSetup.ResponseType = response;
        ch.TrCalibrator.CalStatus = calibrated;

        BaseCal cal = Cal(ch, 4);
        // Only the uncalibrated cases set a reference plane; the calibrated case has ext 0, where
        // the expected rotation Polar(1, 0) is 1.
        if (!calibrated)
            cal.RotatationSet(ch.ReferencePlane = RefPlane(ext, 2 * ext, 3 * ext, 4 * ext));
        cal.PerformMixedModeInit(0);
        cal.PerformMixedModeTransform(0);

        // sign -1 yields the difference form (S_pp - S_pq - S_qp + S_qq)/2, and sign +1 the sum of
        // all four terms.
        var s = C(sign, 0);
        for (int i = 0; i < n; i++)
        {
            double beta = 2 * System.Math.PI * ch.FrequencyList[i] / C0;
            // Port r sits r*ext out, so S_rc turns by beta*ext*(r + c); for S13 with ext 0.01 at 1
            // GHz that is 20.96*0.04, about 0.838 rad.
            FloatComplex Rotated(int r, int c) => raw[S(r, c)][i] * Polar(1, beta * ext * (r + c));
            var expected = (Rotated(p, p) + s * Rotated(p, q) + s * Rotated(q, p) + Rotated(q, q)) * C(0.5, 0);
            Close(expected, trace.InOutData[i]);
        }
    }

    static ReferencePlaneSettings RefPlane(params double[] distances)
    {
        // A relative dielectric of 1 lets the expected phases use the vacuum beta from C0.
        var rp = new ReferencePlaneSettings { DielectricVal = 1.0 };
        for (int k = 0; k < distances.Length; k++)
            rp.ReferencePortCollection[(PortNumberEnum)k] = new ReferencePortSettings { Distance = distances[k] };
        return rp;
    }

    // a thru between 25 and 100 ohm ports; (4-port) a 100 ohm load in 100 ohm is matched, a 50 ohm load in 25 ohm gives (50-25)/(50+25)
    [Theory]
    [InlineData(2)]
    [InlineData(4)]
    public void ArbitraryImpedanceRenormalisesLoadAndThru(int ports)
    {
        const int n = 3;
        var ch = Channel(n);
        for (int i = 0; i < n; i++)
        {
            // S12 = S21 = 1 with no reflection is a lossless matched thru in the 50 ohm system.
            ch.SparamData[S(1, 2)].DataBuffer[i] = C(1, 0);             // ideal thru 1-2 in 50 ohm
            ch.SparamData[S(2, 1)].DataBuffer[i] = C(1, 0);
            // (100 - 50)/(100 + 50) = 1/3; S44 keeps its default of zero, a matched 50 ohm
            // termination.
            ch.SparamData[S(3, 3)].DataBuffer[i] = C(1.0 / 3.0, 0);     // 100 ohm load on port 3; port 4 holds a 50 ohm load
        }
        BaseCal cal = Cal(ch, ports);
        // The third argument is 0 on every port, so all four targets are real impedances.
        cal.ArbitraryImpedancePortSetting(PortNumberEnum.ReferencePortP1, 25, 0);
        cal.ArbitraryImpedancePortSetting(PortNumberEnum.ReferencePortP2, 100, 0);
        cal.ArbitraryImpedancePortSetting(PortNumberEnum.ReferencePortP3, 100, 0);
        cal.ArbitraryImpedancePortSetting(PortNumberEnum.ReferencePortP4, 25, 0);
        cal.ArbitraryImpedanceTransform();

        for (int i = 0; i < n; i++)
        {
            // Thru from 25 to 100 ohm: S11 = (100 - 25)/125 = 0.6, S22 = -0.6, and S21 =
            // 2*sqrt(25*100)/125 = 0.8.
            Close(C((100.0 - 25) / (100 + 25), 0), ch.SparamData[S(1, 1)].DataBuffer[i]);
            Close(C((25.0 - 100) / (100 + 25), 0), ch.SparamData[S(2, 2)].DataBuffer[i]);
            Close(C(2 * System.Math.Sqrt(25.0 * 100) / 125, 0), ch.SparamData[S(2, 1)].DataBuffer[i]);
            // The 2-port calibration is also given settings for ports 3 and 4, but only the 4-port
            // case has those ports checked.
            if (ports == 4)
            {
                Close(C(0, 0), ch.SparamData[S(3, 3)].DataBuffer[i]);
                Close(C((50.0 - 25) / (50 + 25), 0), ch.SparamData[S(4, 4)].DataBuffer[i]);
            }
        }
    }

    // complex port impedances on a non-reciprocal two-port: the transform of the measured buffers (S11m ...) agrees with
    // that of the corrected ones, S12 and S21 included
    [Fact]
    public void ArbitraryImpedanceOfTheMeasuredBuffersMatchesTheCorrectedOnes()
    {
        const int n = 3;
        var ch = Channel(n);
        // S12 differs from S21, so a transform that swapped or mixed the two transmission terms
        // would not match.
        FloatComplex[] s = { C(0.2, -0.1), C(0.05, 0.02), C(0.6, -0.4), C(-0.15, 0.25) };
        SparamTableEnum[] measured = { SparamTableEnum.S11m, SparamTableEnum.S12m, SparamTableEnum.S21m, SparamTableEnum.S22m };
        for (int i = 0; i < n; i++)
            for (int k = 0; k < 4; k++)
                ch.SparamData[S(k / 2 + 1, k % 2 + 1)].DataBuffer[i] = ch.SparamData[measured[k]].DataBuffer[i] = s[k];
        BaseCal cal = Cal(ch, 2);
        cal.ArbitraryImpedancePortSetting(PortNumberEnum.ReferencePortP1, 25, 10);
        cal.ArbitraryImpedancePortSetting(PortNumberEnum.ReferencePortP2, 75, -20);
        cal.ArbitraryImpedanceTransform();
        // The second call, given the SparamData collection, is the one the check below expects to
        // renormalise the measured (m) buffers the same way the first renormalised the corrected
        // ones.
        cal.ArbitraryImpedanceTransform(ch.SparamData);
        for (int i = 0; i < n; i++)
            for (int k = 0; k < 4; k++)
                Close(ch.SparamData[S(k / 2 + 1, k % 2 + 1)].DataBuffer[i], ch.SparamData[measured[k]].DataBuffer[i]);
    }

    // a sweep with more application points than the calibration has is refused
    [Fact]
    public void ArbitraryImpedanceRefusesMorePointsThanTheCalibration()
    {
        var ch = Channel(3);
        BaseCal cal = Cal(ch, 2);
        // Raised after the calibration was ordered for 3 points, so the transform is asked for 4
        // points from a 3-point calibration.
        ch.PostProcessingParam.ApplicationNumPoints = 4;
        Assert.Throws<CalException>(() => cal.ArbitraryImpedanceTransform());
    }

    // a reference plane moved by d rotates a reflection by 2*beta*d and a transmission by beta*(d1+d2); in waveguide (the line type
    // as CalSOLT and CalLRX4 spell it) beta follows the guide's frequency f sqrt(er - (fc/f)^2)
    [Theory]
    [InlineData(ResponseEnum.ReflecPort1, 0.03, 0.0, 2 * 0.03, LineType.Coax, 0.0)]
    [InlineData(ResponseEnum.ReflecPort2, 0.03, 0.05, 2 * 0.05, LineType.Coax, 0.0)]
    [InlineData(ResponseEnum.TransmissionGain, 0.03, 0.05, 0.08, LineType.Coax, 0.0)]
    [InlineData(ResponseEnum.ReflecPort1, 0.03, 0.0, 2 * 0.03, LineType.WAVEGUIDE, 0.6e9)]
    public void RotationOfAKnownLengthGivesTheKnownPhase(ResponseEnum response, double d1, double d2, double pathLength, LineType line, double cutoff)
    {
        const int n = 4;
        var ch = Channel(n);
        ch.ReferencePlane = RefPlane(d1, d2);
        ch.ReferencePlane.LineType = line;
        // The waveguide parameters only matter in the WAVEGUIDE case; coax cases pass a cutoff of
        // 0, where the square-root factor below is 1.
        ch.ReferencePlane.WaveGuideParams.Dielectric = 1.0;
        ch.ReferencePlane.WaveGuideParams.CutOffFrequency = cutoff;
        var trace = Trace(ch, n);
        trace.TraceResponseName = response;
        for (int i = 0; i < n; i++)
            trace.InOutData[i] = C(0.5, 0);

        BaseCal cal = Cal(ch, 2);
        cal.RotatationSet(ch.ReferencePlane);
        // For ReflecPort1 with d1 = 0.03 the path is 0.06 m, so at 1 GHz the expected phase is
        // 20.96*0.06, about 1.257 rad; with the 0.6 GHz cutoff the factor sqrt(1 - 0.36) = 0.8
        // brings it to about 1.006 rad.
        cal.RotationTransform(0);

        for (int i = 0; i < n; i++)
        {
            double f = ch.FrequencyList[i];
            // The phase is positive, the opposite sign to the delay phases the other tests write,
            // and the 0.5 magnitude must come through unchanged.
            Close(Polar(0.5, 2 * System.Math.PI * f * System.Math.Sqrt(1 - cutoff * cutoff / (f * f)) * pathLength / C0), trace.InOutData[i]);
        }
    }

    // auto length of a coax line in a dielectric (er 2.25), from a swept trace or in the host's CW mode: its physical length
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AutoLengthOfACoaxLineInADielectricGivesItsPhysicalLength(bool cw)
    {
        const int n = 4;
        const double er = 2.25, length = 0.05;
        var ch = Channel(n);
        // In CW mode every point uses the first frequency, so the trace has one constant phase
        // instead of a slope.
        ch.CwMode.IsCwOn = cw;
        ch.ReferencePlane = RefPlane(0.0, 0.0);
        ch.ReferencePlane.LineType = LineType.Coax;
        ch.ReferencePlane.DielectricVal = er;
        var trace = Trace(ch, n);
        trace.TraceResponseName = ResponseEnum.r_S21;
        for (int i = 0; i < n; i++)
        {
            double f = ch.FrequencyList[cw ? 0 : i];
            // sqrt(2.25) = 1.5, so the 0.05 m line is 0.075 m electrically; at 1 GHz its phase is
            // about -20.96*0.075 = -1.572 rad.
            trace.InOutData[i] = Polar(0.9, -2 * System.Math.PI * f * System.Math.Sqrt(er) * length / C0);
        }
        BaseCal cal = Cal(ch, 2);
        // The precision argument 4 compares after rounding both values to four decimals, i.e. to
        // 0.1 mm.
        Assert.Equal(length, cal.RotatationAutoLength(ch.ReferencePlane, 0, trace.InOutData), 4);
    }

    // low-pass impulse of a reflection delayed by tau peaks at tau; the gate keeps the first echo and drops the second
    [Theory]
    [InlineData(TDGateFunctionEnum.TDG_BANDPASS, 0.0)]
    [InlineData(TDGateFunctionEnum.TDG_NOTCH, 0.3)]
    public void TimeDomainThroughTheCalibrationFindsAndGatesEchoes(TDGateFunctionEnum gateFunction, double secondEcho)
    {
        const int n = 101;
        double df = 50e6, tau1 = 2e-9, tau2 = 6e-9; // round trips; a reflection is shown at its one-way time
        // Frequencies run from 50 MHz to 5.05 GHz in 50 MHz steps.
        var ch = Channel(n, df, df);
        var trace = Trace(ch, n);
        trace.TraceResponseName = ResponseEnum.S11;
        for (int i = 0; i < n; i++)
        {
            double w = 2 * System.Math.PI * ch.FrequencyList[i];
            // tau1 = 2 ns and tau2 = 6 ns round trips put the echoes at 1 ns and 3 ns one way,
            // amplitudes 0.5 and 0.3.
            trace.InOutData[i] = Polar(0.5, -w * tau1) + Polar(0.3, -w * tau2);
        }
        var td = new TimeDomainSettings { DomainType = TDModeEnum.Lowpass };
        td.RangeSetup.Start = 0;
        td.RangeSetup.Stop = 4e-9;
        td.RangeSetup.Shape = TDWindowShapeEnum.RECTANGULAR;
        td.RangeSetup.Response = TDResponseEnum.TDR_IMPULSE;
        td.RangeSetup.DCTerm = TDDCTerm.ZERO_DC_TERM;
        td.GateSetup.Start = 0.5e-9;
        // The 0.5 to 1.5 ns gate surrounds the first echo at 1 ns and excludes the second at 3 ns.
        td.GateSetup.Stop = 1.5e-9;
        td.GateSetup.Shape = TDGateShapeEnum.RECT;
        td.GateSetup.Function = gateFunction;

        BaseCal cal = Cal(ch, 2);
        cal.CreateTdInit(td, TDTripDefinitionEnum.TWO_PORT, 0);
        cal.CreateTdGate(td, TDTripDefinitionEnum.TWO_PORT, 0);
        cal.PerformTd(td, TDTripDefinitionEnum.TWO_PORT, 0);

        // 4 ns over 100 intervals gives dt = 0.04 ns, so i1 = round(1/0.04) = 25 and i2 =
        // round(3/0.04) = 75.
        double dt = 4e-9 / (n - 1);
        int i1 = (int)System.Math.Round(tau1 / 2 / dt), i2 = (int)System.Math.Round(tau2 / 2 / dt);
        double peak = 0;
        for (int i = 0; i < n; i++)
            peak = System.Math.Max(peak, trace.InOutData[i].Real);
        Assert.Equal(trace.InOutData[i1].Real, peak, 6);
        // Band-pass expects 0 at i2; notch expects 0.3/0.5 = 0.6, the ratio of the two echo
        // amplitudes, to two decimals.
        Assert.Equal(secondEcho / 0.5, trace.InOutData[i2].Real / trace.InOutData[i1].Real, 2);
    }

    // the low-pass impulse of one reflection at 1 ns (one way), with the host's range window and gate (0.5 to 1.5 ns) shapes
    static double[] Impulse(TDWindowShapeEnum window, TDGateShapeEnum gate, double beta, double gamma)
    {
        const int n = 101;
        // 101 points from 100 MHz to 10.1 GHz; the 2 ns round-trip delay puts the reflection at 1
        // ns one way.
        var ch = Channel(n, 100e6, 100e6);
        var trace = Trace(ch, n);
        trace.TraceResponseName = ResponseEnum.S11;
        for (int i = 0; i < n; i++)
            trace.InOutData[i] = Polar(1, -2 * System.Math.PI * ch.FrequencyList[i] * 2e-9);
        var td = new TimeDomainSettings { DomainType = TDModeEnum.Lowpass };
        // A 2 ns range over 101 points gives a 0.02 ns step, so the peak lies at index 50.
        td.RangeSetup.Stop = 2e-9;
        td.RangeSetup.Shape = window;
        td.RangeSetup.Response = TDResponseEnum.TDR_IMPULSE;
        td.RangeSetup.DCTerm = TDDCTerm.ZERO_DC_TERM;
        td.GateSetup.Start = 0.5e-9;
        td.GateSetup.Stop = 1.5e-9;
        td.GateSetup.Shape = gate;
        // The same beta and gamma go to both the range window and the gate, so whichever shape is
        // chosen uses them.
        td.RangeSetup.KaiserBesselBeta = td.GateSetup.KaiserBesselBeta = beta;
        td.RangeSetup.DolphChebyShevGamma = td.GateSetup.DolphChebyShevGamma = gamma;

        BaseCal cal = Cal(ch, 2);
        cal.CreateTdInit(td, TDTripDefinitionEnum.TWO_PORT, 0);
        cal.CreateTdGate(td, TDTripDefinitionEnum.TWO_PORT, 0);
        cal.PerformTd(td, TDTripDefinitionEnum.TWO_PORT, 0);
        // Magnitudes are returned so the shape comparisons ignore phase.
        return trace.InOutData.Select(v => (double)NMathFunctions.Abs(v)).ToArray();
    }

    // the Kaiser window and gate follow beta (0 is rectangular; next to the peak, the sum of the window's cosines over
    // the 100 MHz .. 10.1 GHz grid at the 0.02 ns step), and a Dolph-Chebyshev window of lower sidelobes has a wider main lobe
    [Fact]
    public void KaiserAndDolphShapesFollowBetaAndGamma()
    {
        // With beta 0 the Bessel weight I0(0) = 1 is flat, so the Kaiser window and gate must
        // match the rectangular ones point by point.
        double[] rect = Impulse(TDWindowShapeEnum.RECTANGULAR, TDGateShapeEnum.RECT, 0, 0);
        double[] kaiser0 = Impulse(TDWindowShapeEnum.Kaiser_Bessel, TDGateShapeEnum.Kaiser_Bessel, 0, 0);
        for (int i = 0; i < rect.Length; i++)
            Assert.Equal(rect[i], kaiser0[i], 1e-4);

        foreach (double beta in new[] { 2.0, 10.0 })
        {
            double[] h = Impulse(TDWindowShapeEnum.Kaiser_Bessel, TDGateShapeEnum.RECT, beta, 0);
            double sum = 0, cosSum = 0;
            // One weight per frequency point k = 1..101; the cosine is the round-trip phase
            // 2*pi*f*2*dt at the point one 0.02 ns step before the peak, so h[49]/h[50] should
            // equal the weighted cosine mean.
            for (int k = 1; k <= 101; k++)
            {
                double w = MathNet.Numerics.SpecialFunctions.BesselI0(beta * System.Math.Sqrt(1 - k * k / (101.0 * 101.0)));
                sum += w;
                // 100 MHz times 0.04 ns is 0.004 cycles per k, reaching about 0.404 cycles at k =
                // 101.
                cosSum += w * System.Math.Cos(2 * System.Math.PI * k * 100e6 * 2 * 0.02e-9);
            }
            Assert.Equal(cosSum / sum, h[49] / h[50], 0.01);
        }

        double[] dolph30 = Impulse(TDWindowShapeEnum.Dolph_Chebyshev, TDGateShapeEnum.RECT, 0, 30);
        double[] dolph80 = Impulse(TDWindowShapeEnum.Dolph_Chebyshev, TDGateShapeEnum.RECT, 0, 80);
        // Gamma 80 gives lower sidelobes than gamma 30 and hence a wider main lobe, so the
        // neighbour of the peak keeps at least 0.2 more of it.
        Assert.True(dolph80[49] / dolph80[50] > dolph30[49] / dolph30[50] + 0.2);
    }

    // two reflections at 1.2 and 2.5 ns one way over 2-10 GHz, the gate open over the range: the band-pass impulse peaks at 1.2 ns
    // on a dispersive plane (a waveguide of 1.5 GHz cutoff, a microstrip of effective dielectric 4: the time of the physical length) and
    // on a list sweep, of even steps (50 MHz) or not (100 MHz, with 25 MHz over 5-7 GHz)
    [Theory]
    [InlineData(LineType.WaveGuide, SweepTypeEnum.LinearFrequency, false)]
    [InlineData(LineType.MicroStrip, SweepTypeEnum.LinearFrequency, false)]
    [InlineData(LineType.Coax, SweepTypeEnum.ListFewerPoint, true)]
    [InlineData(LineType.Coax, SweepTypeEnum.ListFewerPoint, false)]
    public void BandPassImpulsePeaksAtTheReflectionOnDispersivePlanesAndListSweeps(LineType line, SweepTypeEnum sweep, bool denseBand)
    {
        // Dense case: 30 points at 100 MHz from 2 GHz, 80 at 25 MHz from 5 GHz, 31 at 100 MHz from
        // 7 to 10 GHz (141 in all); otherwise 161 points from 2 to 10 GHz at 50 MHz.
        double[] f = denseBand
            ? Enumerable.Range(0, 30).Select(k => 2e9 + k * 1e8).Concat(Enumerable.Range(0, 80).Select(k => 5e9 + k * 2.5e7)).Concat(Enumerable.Range(0, 31).Select(k => 7e9 + k * 1e8)).ToArray()
            : Enumerable.Range(0, 161).Select(k => 2e9 + k * 5e7).ToArray();
        var ch = Channel(f.Length);
        // FrequencyList is replaced after Channel, while the frequency indexes and display list
        // stay those Channel made for the same count.
        ch.FrequencyList = f.ToList();
        ch.ActiveSweepType = sweep;
        ch.ReferencePlane.LineType = line;
        ch.ReferencePlane.WaveGuideParams.Dielectric = 1;
        ch.ReferencePlane.WaveGuideParams.CutOffFrequency = 1.5e9;
        var ms = ch.ReferencePlane.MicroStripParams;
        // Only the microstrip case reads these; an effective dielectric of 4 scales its phase by
        // sqrt(4) = 2.
        ms.EffectiveDielectric = ms.SubstrateDielectric = 4;
        ms.Impedance = 50;
        ms.SubstrateThickness = 1e-3;
        var trace = Trace(ch, f.Length);
        trace.TraceResponseName = ResponseEnum.S11;
        for (int i = 0; i < f.Length; i++)
        {
            // fr is the frequency the line's phase follows: f*sqrt(1 - (1.5 GHz/f)^2) in
            // waveguide, 2f in the microstrip, f in coax; -4*pi*fr*tau is the round trip of a
            // reflection tau one way.
            double fr = f[i] * System.Math.Sqrt(line == LineType.WaveGuide ? 1 - 1.5e9 * 1.5e9 / (f[i] * f[i]) : line == LineType.MicroStrip ? 4 : 1);
            trace.InOutData[i] = Polar(0.6, -4 * System.Math.PI * fr * 1.2e-9) + Polar(0.3, -4 * System.Math.PI * fr * 2.5e-9);
        }
        var td = new TimeDomainSettings { DomainType = TDModeEnum.Bandpass };
        td.RangeSetup.Stop = 3e-9;
        td.RangeSetup.Shape = TDWindowShapeEnum.RECTANGULAR;
        td.GateSetup.Stop = 3e-9;
        td.GateSetup.Shape = TDGateShapeEnum.RECT;

        BaseCal cal = Cal(ch, 2);
        cal.CreateTdInit(td, TDTripDefinitionEnum.TWO_PORT, 0);
        cal.CreateTdGate(td, TDTripDefinitionEnum.TWO_PORT, 0);
        cal.PerformTd(td, TDTripDefinitionEnum.TWO_PORT, 0);

        double[] h = trace.InOutData.Select(v => (double)NMathFunctions.Abs(v)).ToArray();
        // Bins are spaced 3 ns/(N - 2): about 18.9 ps for 161 points, so the 12 ps tolerance holds
        // the peak to the bin nearest 1.2 ns.
        Assert.Equal(1.2e-9, System.Array.IndexOf(h, h.Max()) * 3e-9 / (f.Length - 2), 1.2e-11);
    }

    // the group delay of a pure delay is that delay
    [Fact]
    public void GroupDelayOfAPureDelayIsThatDelay()
    {
        const int n = 21;
        double tau = 2.5e-9;
        var ch = Channel(n);
        var trace = Trace(ch, n);
        // A 5-point aperture over 100 MHz steps; a linear phase has the same slope across every
        // aperture.
        trace.GroupDelay.GroupDelayPoints = 5;
        for (int i = 0; i < n; i++)
            trace.InOutData[i] = Polar(0.8, -2 * System.Math.PI * ch.FrequencyList[i] * tau);

        BaseCal cal = Cal(ch, 2);
        int displayStart = 0, displayStop = 0;
        // Points 0 to n - 1 go in, and the display range must come back covering all of them.
        cal.PerformGroupDelay(0, ref displayStart, ref displayStop, 0, n - 1);

        Assert.Equal(0, displayStart);
        Assert.Equal(n - 1, displayStop);
        for (int i = 0; i < n; i++)
            Assert.Equal(tau * 1e9, trace.InOutData[i].Real * 1e9, 4);
    }

    // the legacy group-delay routine also gives a pure delay at every point, the sweep's ends included
    [Fact]
    public void LegacyGroupDelayOfAPureDelayIsThatDelay()
    {
        const int n = 21;
        double tau = 2.5e-9;
        var ch = Channel(n);
        var input = new List<FloatComplex>();
        for (int i = 0; i < n; i++)
            input.Add(Polar(0.8, -2 * System.Math.PI * ch.FrequencyList[i] * tau));
        // output starts as a copy of input, and only output is checked after the call.
        var output = new List<FloatComplex>(input);

        BaseCal cal = Cal(ch, 2);
        int displayStart = 0, displayStop = 0;
        cal.comPerformGD_old(ch.FrequencyList, input, output, new List<FloatComplex>(), 5, ref displayStart, ref displayStop, 0, n - 1, n, 0);

        Assert.Equal(n - 1, displayStop);
        for (int i = 0; i < n; i++)
            Assert.Equal(tau * 1e9, output[i].Real * 1e9, 4);
    }

    // smoothing keeps a linear phase and shrinks alternating magnitude noise
    [Fact]
    public void SmoothingKeepsTheTrendAndShrinksTheNoise()
    {
        const int n = 31;
        double noise = 0.05;
        var ch = Channel(n);
        var trace = Trace(ch, n);
        trace.Smoothing.SmoothingPoints = 5;
        for (int i = 0; i < n; i++)
            trace.InOutData[i] = Polar(1 + (i % 2 == 0 ? noise : -noise), -0.2 * i);

        BaseCal cal = Cal(ch, 2);
        int displayStart = 0, displayStop = 0;
        cal.PerformSmoothing(0, ref displayStart, ref displayStop, 0, n - 1);

        for (int i = 2; i < n - 3; i++)   // the window's edge points are mirrored, not tested here
        {
            // Dividing by the noise-free value leaves only the error, whose magnitude must sit
            // within 0.025 of 1 and whose phase must be 0.
            FloatComplex rel = trace.InOutData[i] / Polar(1, -0.2 * i);
            Assert.True(System.Math.Abs(NMathFunctions.Abs(rel) - 1) < noise / 2, $"point {i}: {NMathFunctions.Abs(rel)}");
            Assert.Equal(0, System.Math.Atan2(rel.Imag, rel.Real), 4);
        }
    }
    // group-delay smoothing fed one point at a time keeps producing one output per point, for even windows too
    [Theory]
    [InlineData(4)]
    [InlineData(5)]
    public void GroupDelaySmoothingPointByPointAdvancesEveryCall(int window)
    {
        const int n = 14;
        var ch = Channel(n);
        var trace = Trace(ch, n);
        trace.Smoothing.SmoothingPoints = window;
        for (int i = 0; i < n; i++)
            trace.InOutData[i] = C(1e-9, 0);

        BaseCal cal = Cal(ch, 2);
        int displayStart = 0, displayStop = 0;
        for (int p = 0; p < n - 1; p++)
        {
            // Each call passes start = stop = p with the final flag true, handing in one point at
            // a time.
            cal.PerformSmoothing(0, ref displayStart, ref displayStop, p, p, true);
            if (p > window / 2 + 1)
            {
                // The output lags by window/2 + 1 with integer division, the same for 4 and 5;
                // with window 5, p = 4 yields index 1 and p = 12 yields 9.
                Assert.Equal(p - window / 2 - 1, displayStart);
                Assert.Equal(p - window / 2 - 1, displayStop);
            }
        }
    }

    // the NxN application on three unknown 2-ports measured in pairs (s12 = A*B, s13 = A*C, s23 = B*C), t(device, point) their transmissions
    static RFApplication NxN(double[] freq, System.Func<int, int, FloatComplex> t)
    {
        MTS2PData Pair(int a, int b)
        {
            // Only the transmissions are set; the reflections keep whatever MTS2PData starts with.
            var s2p = new MTS2PData(freq);
            for (int k = 0; k < freq.Length; k++)
                s2p.S21[k] = s2p.S12[k] = t(a, k) * t(b, k);
            return s2p;
        }

        RFApplication app = new RFApplicationFactory().orderApplication(AppType.NXN, freq.Length);
        // The three pair measurements 12B, 13B, 23B pair devices (0, 1), (0, 2) and (1, 2).
        app.SetParameter(ApplicationParam.APP_PARAM_SET_S2P, AppDevice.APP_DEV_12B, Pair(0, 1));
        app.SetParameter(ApplicationParam.APP_PARAM_SET_S2P, AppDevice.APP_DEV_13B, Pair(0, 2));
        app.SetParameter(ApplicationParam.APP_PARAM_SET_S2P, AppDevice.APP_DEV_23B, Pair(1, 2));
        return app;
    }

    // NxN solves each one's transmission
    [Theory]
    [InlineData(AppDevice.APP_DEV_S, 0)]
    [InlineData(AppDevice.APP_DEV_THRU, 1)]
    [InlineData(AppDevice.APP_DEV_L, 2)]
    public void NxNSolvesEachDeviceFromThreePairMeasurements(AppDevice device, int which)
    {
        const int n = 11;
        double[] mag = { 0.9, 0.8, 0.7 }, length = { 0.05, 0.12, 0.2 };
        var freq = new double[n];
        for (int k = 0; k < n; k++)
            freq[k] = 1e9 + k * 1e8;
        // Device dev is a line of loss mag[dev] and electrical length length[dev] in vacuum.
        FloatComplex T(int dev, int k) => Polar(mag[dev], -2 * System.Math.PI * freq[k] * length[dev] / C0);
        RFApplication app = NxN(freq, T);
        // The length passed is the device's true length, from which the sign of the square root is
        // chosen.
        app.SetParameter(ApplicationParam.APP_PARAM_SET_LENGTH, device, length[which]);
        var result = new MTS2PData(freq);
        // The result object is registered before DoIt and filled by it.
        app.SetParameter(ApplicationParam.APP_PARAM_GET_S2P, device, result);
        app.DoIt();

        for (int k = 0; k < n; k++)
        {
            Close(T(which, k), result.S21[k]);
            Close(T(which, k), result.S12[k]);
            // Only transmissions went in, so the solved device must come out matched.
            Close(C(0, 0), result.S11[k]);
        }
    }

    // error terms of a calibration interpolated to a new frequency list follow the smooth terms
    [Fact]
    public void InterpolatedCalibrationTermsFollowTheSmoothTerms()
    {
        // Magnitude grows 0.02 per GHz and phase falls 0.4*(t + 1) rad per GHz, smooth enough for
        // interpolation to hold 1e-3.
        FloatComplex Term(int t, double f) => Polar(0.1 + 0.05 * t + 0.02 * f / 1e9, -0.4 * (t + 1) * f / 1e9);
        ErrorTerms[] terms = { ErrorTerms.EDF1, ErrorTerms.ESF1, ErrorTerms.ERF1, ErrorTerms.EDR2, ErrorTerms.ESR2, ErrorTerms.ERR2 };
        var original = new RFCalCoefficientCollection();
        for (int k = 0; k < 41; k++)
            original.FrequencyList.Add(1e9 + k * 5e7);
        var interpolated = new RFCalCoefficientCollection();
        // 25 points from 1.03 to 2.878 GHz in 77 MHz steps, all inside the 1.0 to 3.0 GHz original
        // grid and off its 50 MHz points.
        for (int k = 0; k < 25; k++)
            interpolated.FrequencyList.Add(1.03e9 + k * 7.7e7);
        for (int t = 0; t < terms.Length; t++)
            foreach (double f in original.FrequencyList)
                original[terms[t]].DataValue[original.FrequencyList.IndexOf(f)] = Term(t, f);

        var ch = Channel(3);
        BaseCal cal = new CalFactory(ch).orderCal(CalMethod.SOLT1, CalType.SOLT_2P, default(NIVNAModel));
        cal.PerformInterpCal(original, interpolated);

        for (int t = 0; t < terms.Length; t++)
            for (int k = 0; k < interpolated.NumPoints; k++)
                Close(Term(t, interpolated.FrequencyList[k]), interpolated[terms[t]].DataValue[k], 1e-3);
    }

    // the length given for the sign check and the device's own phase at the first point lie either side of -pi
    [Fact]
    public void NxNKeepsTheSignWhenThePhaseSitsOnTheBranchCut()
    {
        const int n = 11;
        // toLength maps a phase at f0 to a length: a length of x*toLength gives a phase of -x rad
        // at f0.
        double f0 = 1e9, toLength = C0 / (2 * System.Math.PI * f0);
        // Device 0's phase at f0 is -(pi + 0.05), just beyond -pi, while the length given below
        // implies -(pi - 0.05), just inside it.
        double[] mag = { 0.9, 0.8, 0.7 }, length = { (System.Math.PI + 0.05) * toLength, 0.12, 0.31 };
        var freq = new double[n];
        for (int k = 0; k < n; k++)
            freq[k] = f0 + k * 1e8;
        FloatComplex T(int dev, int k) => Polar(mag[dev], -2 * System.Math.PI * freq[k] * length[dev] / C0);
        RFApplication app = NxN(freq, T);
        app.SetParameter(ApplicationParam.APP_PARAM_SET_LENGTH, AppDevice.APP_DEV_S, (System.Math.PI - 0.05) * toLength);
        var result = new MTS2PData(freq);
        app.SetParameter(ApplicationParam.APP_PARAM_GET_S2P, AppDevice.APP_DEV_S, result);
        app.DoIt();

        for (int k = 0; k < n; k++)
            Close(T(0, k), result.S21[k]);
    }

    // IF data of another point count that is not CW cannot be used: the solver says so instead of storing NaN
    [Fact]
    public void NxNRefusesIfDataItCannotMatchToTheSweep()
    {
        const int n = 11;
        var freq = new double[n];
        for (int k = 0; k < n; k++)
            freq[k] = 1e9 + k * 1e8;
        // Three IF points at 1, 1.5 and 2 GHz against an 11-point sweep, so the counts differ.
        var ifData = new MTS2PData(new[] { 1e9, 1.5e9, 2e9 });
        for (int k = 0; k < 3; k++)
            ifData.S21[k] = ifData.S12[k] = Polar(0.9, -0.2 * k);

        // All three devices share one transmission; the solve is expected to stop at the IF data
        // before any result is used.
        RFApplication app = NxN(freq, (dev, k) => Polar(0.9, -0.15 * k));
        app.SetParameter(ApplicationParam.APP_PARAM_SET_S2P_DEEMB, AppDevice.APP_DEV_BLANK, ifData);
        var result = new MTS2PData(freq);
        app.SetParameter(ApplicationParam.APP_PARAM_GET_S2P, AppDevice.APP_DEV_S, result);
        Assert.Throws<CalException>(() => app.DoIt());
    }
}
