/*
 * Compares the library's standard models, circuit models, embedding and de-embedding, and network
 * extraction against closed forms computed here. Line gives a uniform line's S-parameters, Cascade
 * and Flip chain and reverse two-ports, On and OnPort put fixtures on a four-port, and Through
 * moves one-port error terms through an adapter. The embedding checks store Box through Recall,
 * call PerformEmbedDeembed, and then MeasureAndCorrect writes raw data through the same Box and
 * returns the corrected buffers. The correction must therefore apply whatever the embed calls left
 * in the channel. Four-port cases borrow the channel, calibration, device, measurement and
 * corrected-table layout from FourPortCalTests.
 */
using System.Collections.Generic;
using System.Linq;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;
using CenterSpace.NMath.Core;
using MathNet.Numerics.LinearAlgebra;
using Rendalor.Calibration;
using Xunit;
using C = System.Numerics.Complex;
using Four = Rendalor.Calibration.Tests.FourPortCalTests;

namespace Rendalor.Calibration.Tests
{
    public class ModelsEmbeddingTests
    {
        /// <summary>
        /// Must equal the length of Freqs.
        /// </summary>
        const int N = 3;
        const int K = 1;                       // the point the formulas are checked at
        /// <summary>
        /// With K = 1, the formulas are compared at 2 GHz.
        /// </summary>
        static readonly double[] Freqs = { 1e9, 2e9, 3e9 };
        /// <summary>
        /// Beta is the free-space phase constant ω/c in rad/m, so every length here is in metres.
        /// At 2 GHz, ω ≈ 1.257e10 rad/s and β ≈ 41.9 rad/m.
        /// </summary>
        const double Z0 = 50.0, Light = 2.99792458e8;
        static double W(int i) => 2 * System.Math.PI * Freqs[i];
        static double Beta(int i) => W(i) / Light;
        static readonly C J = C.ImaginaryOne;

        static InMemoryChannel Channel() => HostChannel.Create(Freqs);

        /// <summary>
        /// A SOLT cal ordered as full two-port twelve-term, used wherever kit data or a bare
        /// calibration object is needed.
        /// </summary>
        static BaseCal OrderSolt(InMemoryChannel ch) =>
            new CalFactory(ch).orderCal(CalMethod.SOLT1, CalType.FULL_2_PORT_2_RECEIVER_TWELVE_TERM, default(NIVNAModel));

        static FloatComplex F(C c) => new FloatComplex(c.Real, c.Imaginary);

        static void Close(C expected, FloatComplex actual, double tol = 1e-4, string what = "")
        {
            Assert.True(C.Abs(expected - new C(actual.Real, actual.Imag)) < tol, $"{what} expected {expected}, got ({actual.Real}, {actual.Imag})");
        }

        /// <summary>
        /// A cubic in frequency in Hz, the form the kit capacitance and inductance coefficients
        /// take. cOpen at 2 GHz gives 50 + 2 + 0.4 + 0.08 = 52.48 fF.
        /// </summary>
        static double Poly(double[] c, double f) => c[0] + c[1] * f + c[2] * f * f + c[3] * f * f * f;

        // a two-port line of impedance z and propagation gamma*l, in a z0 system: [S11, S21]
        static C[] Line(double z, C gl)
        {
            // den = 2zZ0·cosh γl + (z² + Z0²)·sinh γl. For z = Z0, S11 is zero and S21 reduces to
            // e^(-γl). The line is symmetric, so S22 = S11 and S12 = S21.
            C den = 2 * z * Z0 * C.Cosh(gl) + (z * z + Z0 * Z0) * C.Sinh(gl);
            return new[] { (z * z - Z0 * Z0) * C.Sinh(gl) / den, 2 * z * Z0 / den };
        }

        // ---------- calibration-standard models and cal-kit data ----------

        [Fact]
        public void CalKitDataShapesTheStandardModelsOfAnOrderedCalibration()
        {
            BaseCal cal = OrderSolt(Channel());
            double[] cOpen = { 50e-15, 1e-24, 1e-34, 1e-44 }, lShort = { 20e-12, 1e-21, 1e-31, 1e-41 };
            StdParam[] cp = { StdParam.CZ, StdParam.C1, StdParam.C2, StdParam.C3 }, lp = { StdParam.LZ, StdParam.L1, StdParam.L2, StdParam.L3 };
            for (int k = 0; k < 4; k++)
            {
                cal.CalKitDataIn(StdType.Open, cp[k], CalPort.ONE, cOpen[k]);
                cal.CalKitDataIn(StdType.Short1, lp[k], CalPort.ONE, lShort[k]);
            }
            // The reference treats each Delay value as a one-way offset length in metres, hence
            // the round-trip factor 2 on the reflect standards.
            cal.CalKitDataIn(StdType.Open, StdParam.Delay, CalPort.ONE, 0.010);
            cal.CalKitDataIn(StdType.Short1, StdParam.Delay, CalPort.ONE, 0.005);
            cal.CalKitDataIn(StdType.Load, StdParam.Resistance, CalPort.ONE, 60.0);
            cal.CalKitDataIn(StdType.Load, StdParam.LZ, CalPort.ONE, 1e-10);
            cal.CalKitDataIn(StdType.Load, StdParam.Delay, CalPort.ONE, 0.003);
            cal.CalKitDataIn(StdType.ThruRecip, StdParam.Delay, CalPort.ONE_TWO, 0.05);
            cal.CalKitDataIn(StdType.ThruRecip, StdParam.Offset, CalPort.ONE_TWO, 2.0);

            double f = Freqs[K], w = W(K), b = Beta(K);
            // Open: normalized admittance jωC·Z0, about 0.033 at 2 GHz with C = 52.48 fF. It
            // becomes Γ = (1 - y)/(1 + y), rotated by e^(-2jβℓ).
            C yc = J * w * Poly(cOpen, f) * Z0;
            Close((1 - yc) / (1 + yc) * C.Exp(-2 * J * b * 0.010), cal.GetCalStandardModel("O1")[K], what: "open");
            C zl = J * w * Poly(lShort, f);
            Close((zl - Z0) / (zl + Z0) * C.Exp(-2 * J * b * 0.005), cal.GetCalStandardModel("S1")[K], what: "short");
            // Load: 60 Ω plus 0.1 nH, seen at the input of a lossless 3 mm line through the line
            // input-impedance formula. tan(βℓ) already covers the line, so no further rotation is
            // applied.
            C zLoad = 60.0 + J * w * 1e-10, t = System.Math.Tan(b * 0.003);
            C zin = Z0 * (zLoad + J * Z0 * t) / (Z0 + J * zLoad * t);
            Close((zin - Z0) / (zin + Z0), cal.GetCalStandardModel("L1")[K], what: "load");
            // Thru: Offset 2.0 is taken as dB per metre over the 0.05 m length and converted to
            // nepers by 8.6859 (20/ln 10), giving e^-(α + jβ)ℓ with no reflection.
            Close(C.Exp(-(2.0 * 0.05 / 8.6859 + J * b * 0.05)), cal.GetCalStandardModel("T12")[K], what: "thru");
        }

        [Theory]
        [InlineData(CalStandard.Line, 0.0)]          // loss taken as constant: only the tiny floor the model keeps
        [InlineData(CalStandard.Line, 5e9)]          // loss scaled by sqrt(f / ATFREQ)
        [InlineData(CalStandard.Thru, 0.0)]
        [InlineData(CalStandard.Thru, 5e9)]
        public void LineAndThruFromTheDeviceFactoryFollowTheirLossRule(CalStandard standard, double atFreq)
        {
            CalStandardModel m = new CalDeviceFactory().orderCalDevice(standard, N);
            m.DataIn("FREQ", Freqs);
            m.DataIn("LENGTH", 0.04);
            m.DataIn("LINELOSS", 3.0);
            m.DataIn("ATFREQ", atFreq);
            // Line rule: with ATFREQ 0 only a 1e-5 dB/m floor applies, otherwise 3·sqrt(f/ATFREQ).
            // The thru keeps 3 dB/m when ATFREQ is below 10 kHz. At 2 GHz with ATFREQ 5 GHz:
            // 3·sqrt(0.4) ≈ 1.90 dB/m, or 0.0087 Np over 4 cm.
            double lossDbPerM = standard == CalStandard.Line ? (atFreq == 0 ? 0.00001 : 3.0 * System.Math.Sqrt(Freqs[K] / atFreq))
                                                             : (atFreq < 10000 ? 3.0 : 3.0 * System.Math.Sqrt(Freqs[K] / atFreq));
            C gl = new C(lossDbPerM * 0.04 / 8.6859, Beta(K) * 0.04);
            // The Line model outputs γl itself; the Thru outputs its transmission e^(-γl).
            Close(standard == CalStandard.Line ? gl : C.Exp(-gl), m.ModelOut()[K]);
        }

        [Theory]
        [InlineData(25.0)]           // a thru line below the reference impedance reflects with a negative sign
        [InlineData(75.0)]
        public void ThruReflectionFollowsItsLineImpedance(double z)
        {
            CalStandardModel m = new CalDeviceFactory().orderCalDevice(CalStandard.Thru, N);
            m.DataIn("FREQ", Freqs);
            m.DataIn("LENGTH", 0.04);
            m.DataIn("LINEIMPED", z);
            // No loss is given, so the reference is a lossless line. Both S11 outputs must give
            // the same value.
            C s11 = Line(z, new C(0, Beta(K) * 0.04))[0];
            Close(s11, m.ModelOut_S11()[K], what: "S11");
            Close(s11, m.ModelOut_S11OR()[K], what: "S11 OR");
        }

        [Fact]
        public void LoadSeenThroughAPlainLineLengthAsCalLrxSetsIt()
        {
            // LOADRES and LINEL give a 60 Ω resistor behind a lossless 3 mm line: the kit-load
            // formula without inductance.
            CalStandardModel m = new CalDeviceFactory().orderCalDevice(CalStandard.Load, N);
            m.DataIn("FREQ", Freqs);
            m.DataIn("LOADRES", 60.0);
            m.DataIn("LINEL", 0.003);
            double t = System.Math.Tan(Beta(K) * 0.003);
            C zin = Z0 * (60.0 + J * Z0 * t) / (Z0 + J * 60.0 * t);
            Close((zin - Z0) / (zin + Z0), m.ModelOut()[K]);
        }

        [Fact]
        public void CharacterizedDataReplacesTheFormulaAndUnknownNamesAreRefused()
        {
            BaseCal cal = OrderSolt(Channel());
            // Kit data for the open goes in first. Characterized data set afterwards must win at
            // every point, not only at K.
            cal.CalKitDataIn(StdType.Open, StdParam.CZ, CalPort.ONE, 80e-15);
            var data = new DoubleComplexVector(N);
            for (int i = 0; i < N; i++)
                data[i] = new DoubleComplex(0.9 - 0.1 * i, -0.2 * i);
            cal.SetCalStandardModelData("O1", data);
            for (int i = 0; i < N; i++)
                Close(new C(0.9 - 0.1 * i, -0.2 * i), cal.GetCalStandardModel("O1")[i]);

            Assert.Throws<CalException>(() => cal.GetCalStandardModel("SS1"));              // a SOLT kit holds one short per port
            // Kit data for a second short is refused the same way.
            Assert.Throws<CalException>(() => cal.CalKitDataIn(StdType.Short2, StdParam.LZ, CalPort.ONE, 1e-12));
            // An open device takes no LENGTH input, so DataIn refuses it.
            Assert.Throws<CalException>(() => new CalDeviceFactory().orderCalDevice(CalStandard.Open, N).DataIn("LENGTH", 0.1));
        }

        // ---------- circuit models ----------

        [Fact]
        public void TwoPortCircuitsFromTheFactoryFillTheirS2P()
        {
            var factory = new CalCircuitFactory();
            var s2p = new MTS2PData(Freqs.ToList());
            // A 75 Ω line, 3 cm long, with 4 dB/m loss and dielectric constant 2.25. The phase
            // scales by sqrt(2.25) = 1.5 but the loss does not, and the result is symmetric and
            // reciprocal.
            CalCircuitModel line = factory.orderCircuit(CircuitType.TLINE, s2p);
            line.SetParameter(CircuitParam.LENGTH, 0.03);
            line.SetParameter(CircuitParam.LINE_EL, 75.0);
            line.SetParameter(CircuitParam.LINE_LOSS, 4.0);
            line.SetParameter(CircuitParam.DIEL, 2.25);
            line.createCircuit();
            C[] e = Line(75.0, new C(4.0 * 0.03 / 8.6859, Beta(K) * 1.5 * 0.03));
            Close(e[0], s2p.S11[K]); Close(e[0], s2p.S22[K]); Close(e[1], s2p.S21[K]); Close(e[1], s2p.S12[K]);

            var nul = new MTS2PData(Freqs.ToList());
            // NULLMODEL is an ideal thru: no reflection and unit transmission both ways.
            factory.orderCircuit(CircuitType.NULLMODEL, nul).createCircuit();
            Close(0, nul.S11[K]); Close(1, nul.S21[K]); Close(1, nul.S12[K]); Close(0, nul.S22[K]);
        }

        [Theory]
        [InlineData(CircuitType.RES_CAPACITOR, true, true)]              // series L, then shunt C
        [InlineData(CircuitType.TWO_CAP_PARALLEL_SERIES, true, false)]   // a single series L
        [InlineData(CircuitType.TWO_CAP_SERIES_PARALLEL, false, true)]   // a single shunt C
        public void LumpedCircuitsFromTheFactoryMatchTheirCascade(CircuitType type, bool seriesL, bool shuntC)
        {
            var s2p = new MTS2PData(Freqs.ToList());
            CalCircuitModel m = new CalCircuitFactory().orderCircuit(type, s2p);
            m.SetParameter(CircuitParam.INDUCTANCE1, 3e-9);
            m.SetParameter(CircuitParam.CAPACITANCE1, 1.5e-12);
            m.createCircuit();
            // An absent element is zero series impedance or zero shunt admittance, which turns its
            // ABCD factor into the identity.
            C zl = seriesL ? J * W(K) * 3e-9 : 0, y = shuntC ? J * W(K) * 1.5e-12 : 0;
            C a = 1 + zl * y, b = zl, c = y, d = 1;                       // ABCD of [series zl] x [shunt y]
            // ABCD to S in a Z0 system. For a series L only, zl = j37.7 Ω at 2 GHz, so S11 =
            // j0.754/(2 + j0.754) and S21 = 2/(2 + j0.754).
            C den = a + b / Z0 + c * Z0 + d;
            Close((a + b / Z0 - c * Z0 - d) / den, s2p.S11[K]);
            Close(2 / den, s2p.S21[K]);
            Close(2 / den, s2p.S12[K]);
            Close((-a + b / Z0 - c * Z0 + d) / den, s2p.S22[K]);
        }

        [Fact]
        public void FourPortCoupledLineFillsItsS4PByEvenAndOddModes()
        {
            var s4p = new MTS4PData(Freqs);
            CalCircuitModel m = new CalCircuitFactory().orderCircuit(CircuitType.TLINE_4, s4p, CalPort.S12D);
            m.SetParameter(CircuitParam.FW_SHUNT_VALUE, 60.0);     // even-mode impedance
            m.SetParameter(CircuitParam.BW_SHUNT_VALUE, 40.0);     // odd-mode impedance
            m.SetParameter(CircuitParam.FW_TL_LENGTH, 0.02);
            m.SetParameter(CircuitParam.FW_TL_LOSS, 1.0);
            m.SetParameter(CircuitParam.BW_TL_LOSS, 2.0);
            m.createCircuit();
            // Only the mode loss differs in γl: 1 and 2 dB/m over 2 cm. Neither mode has a
            // dielectric scaling, so the phase uses the free-space β.
            C[] even = Line(60.0, new C(1.0 / 8.6859 * 0.02, Beta(K) * 0.02));
            C[] odd = Line(40.0, new C(2.0 / 8.6859 * 0.02, Beta(K) * 0.02));
            // The modes superpose. Reflection and near coupling come from the half sum and half
            // difference of the mode reflections; the through (S13) and cross (S14) terms come
            // from those of the mode transmissions. S42 checks the other line's through path.
            Close((even[0] + odd[0]) / 2, s4p.S11[K]);
            Close((even[0] - odd[0]) / 2, s4p.S12[K]);
            Close((even[1] + odd[1]) / 2, s4p.S13[K]);
            Close((even[1] - odd[1]) / 2, s4p.S14[K]);
            Close((even[1] + odd[1]) / 2, s4p.S42[K]);
        }

        // the four-port lumped circuits: two through lines (1-3, 2-4) bridged by one element z, a capacitor, a resistor or an inductor
        [Theory]
        [InlineData(CircuitType.TWO_CAP_SERIES_PARALLEL_4)]
        [InlineData(CircuitType.TWO_CAP_PARALLEL_SERIES_4)]
        [InlineData(CircuitType.TWO_IND_SERIES_PARALLEL_4)]
        public void FourPortLumpedCircuitsFollowTheirElement(CircuitType type)
        {
            var s4p = new MTS4PData(Freqs);
            CalCircuitModel m = new CalCircuitFactory().orderCircuit(type, s4p, CalPort.S12D);
            m.SetParameter(CircuitParam.FW_DEF_CAP, 1.5e-12);
            m.SetParameter(CircuitParam.FW_DEF_RES, 30.0);
            m.SetParameter(CircuitParam.FW_DEF_IND, 3e-9);
            m.createCircuit();
            // The bridge element is a 1.5 pF capacitor, a 3 nH inductor, or a 30 Ω resistor for
            // the remaining type.
            C z = type == CircuitType.TWO_CAP_SERIES_PARALLEL_4 ? 1 / (J * W(K) * 1.5e-12) : type == CircuitType.TWO_IND_SERIES_PARALLEL_4 ? J * W(K) * 3e-9 : 30.0;
            // port 1 driven (2 V behind z0): node a holds ports 1 and 3, node b ports 2 and 4 at vb = va k
            C k = Z0 / 2 / (z + Z0 / 2);
            C va = 2 / (2 + (1 - k) * Z0 / z);
            // The incident wave at port 1 is 1, so S11 = va - 1. The matched ports carry their
            // node voltages as outgoing waves.
            Close(va - 1, s4p.S11[K]);
            Close(va * k, s4p.S12[K]);
            Close(va, s4p.S13[K]);
            Close(va * k, s4p.S14[K]);
        }

        // ---------- embedding / de-embedding ----------

        // a synthetic error box: terms in OCX order ED1, EP1S, ET11, ET21, EP2L, EX21, ED2, EP2S, ET22, ET12, EP1L, EX12
        static C[] Box(int i)
        {
            // Same shape as the recall tests' box: load match equals the opposite source match,
            // crosstalk is zero, and transmission tracking is the product of the square roots of
            // the reflection trackings. Directivity here does not vary with i.
            C er1 = C.FromPolarCoordinates(0.9, -0.3 * i), er2 = C.FromPolarCoordinates(0.85, -0.25 * i), t = C.Sqrt(er1) * C.Sqrt(er2);
            C es1 = new C(0.10, 0.03 * i), es2 = new C(0.07 - 0.01 * i, -0.05);
            return new[] { new C(0.05, -0.02), es1, er1, t, es2, C.Zero, new C(-0.04, 0.02), es2, er2, t, es1, C.Zero };
        }

        // S-parameters [S11, S12, S21, S22] of two two-ports in cascade (a's port 2 meets b's port 1)
        static C[] Cascade(C[] a, C[] b)
        {
            // d = 1 - a22·b11 sums the reflections bouncing between the two. a's S22 is a[3] and
            // b's S11 is b[0].
            C d = 1 - a[3] * b[0];
            return new[] { a[0] + a[1] * a[2] * b[0] / d, a[1] * b[1] / d, a[2] * b[2] / d, b[3] + b[2] * b[1] * a[3] / d };
        }

        /// <summary>
        /// Reverses port order, so a two-port's port 1 faces the analyzer when it is placed on
        /// analyzer port 2.
        /// </summary>
        static C[] Flip(C[] s) => new[] { s[3], s[2], s[1], s[0] };

        /// <summary>
        /// Dut is non-reciprocal, while FixA and FixB are reciprocal with S12 = S21.
        /// </summary>
        static readonly C[] Dut = { new C(0.2, -0.1), new C(0.05, 0.02), new C(0.6, -0.4), new C(-0.15, 0.25) };
        static readonly C[] FixA = { new C(0.08, 0.03), new C(0.7, -0.5), new C(0.7, -0.5), new C(-0.06, 0.1) };
        static readonly C[] FixB = { new C(-0.05, 0.04), new C(0.3, 0.8), new C(0.3, 0.8), new C(0.09, -0.02) };

        /// <summary>
        /// Every point of the S2P holds the same four values.
        /// </summary>
        static MTS2PData S2P(C[] s)
        {
            var p = new MTS2PData(Freqs.ToList());
            for (int i = 0; i < N; i++)
            {
                p.S11[i] = F(s[0]); p.S12[i] = F(s[1]); p.S21[i] = F(s[2]); p.S22[i] = F(s[3]);
            }
            return p;
        }

        // the host's stored calibration in the channel, recalled as a calibration object
        static BaseCal Recall(InMemoryChannel ch)
        {
            // Writes Box as the stored 12-term calibration and recalls it, so each check starts
            // from the known box.
            for (int i = 0; i < N; i++)
                for (int t = 0; t < 12; t++)
                    ch.RFCalCoefficientsTable[(ErrorTerms)t].DataValue[i] = F(Box(i)[t]);
            ch.TrCalibrator.CalType = CalType.NORMAL_12T;
            return new CalFactory(ch).RecallCal(default(NIVNAModel));
        }

        // the host measures a two-port s through the error box, and the calibration corrects it
        static List<FloatComplex>[] MeasureAndCorrect(BaseCal cal, InMemoryChannel ch, C[] s)
        {
            for (int i = 0; i < N; i++)
            {
                C[] e = Box(i);
                C d = s[0] * s[3] - s[1] * s[2];
                // The same forward and reverse 12-term model as in the recall tests, written out
                // against Box.
                C df = 1 - e[1] * s[0] - e[4] * s[3] + e[1] * e[4] * d, dr = 1 - e[7] * s[3] - e[10] * s[0] + e[7] * e[10] * d;
                ch.SparamData[SparamTableEnum.S11].DataBuffer[i] = F(e[0] + e[2] * (s[0] - e[4] * d) / df);
                ch.SparamData[SparamTableEnum.S12].DataBuffer[i] = F(e[9] * s[1] / dr);
                ch.SparamData[SparamTableEnum.S21].DataBuffer[i] = F(e[3] * s[2] / df);
                ch.SparamData[SparamTableEnum.S22].DataBuffer[i] = F(e[6] + e[8] * (s[3] - e[10] * d) / dr);
            }
            cal.PerformCorrection();
            return new[] { SparamTableEnum.P1A1_ED1X, SparamTableEnum.X12_ED1X, SparamTableEnum.X21_ED2X, SparamTableEnum.P2A2_ED2X }
                .Select(k => ch.SparamData[k].DataBuffer).ToArray();
        }

        [Fact]
        public void DeembeddingKnownFixturesFromAMeasurementLeavesTheDevice()
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = Recall(ch);
            // FixA sits on port 1. FixB sits on port 2, and the raw cascade below flips it so its
            // port 1 also faces the analyzer.
            cal.PerformEmbedDeembed(EmbedType.DEEMBED, CalType.TWELVE_TERM, CalPort.Port1, S2P(FixA));
            cal.PerformEmbedDeembed(EmbedType.DEEMBED, CalType.TWELVE_TERM, CalPort.Port2, S2P(FixB));
            List<FloatComplex>[] got = MeasureAndCorrect(cal, ch, Cascade(Cascade(FixA, Dut), Flip(FixB)));
            for (int k = 0; k < 4; k++)
                Close(Dut[k], got[k][K], 1e-3, $"S[{k}]");
        }

        [Theory]
        [InlineData(CalType.TWELVE_TERM, CalPort.Port1)]
        [InlineData(CalType.TWELVE_TERM, CalPort.Port2)]
        [InlineData(CalType.ONE_PORT, CalPort.Port1)]
        [InlineData(CalType.ONE_PORT, CalPort.Port2)]
        public void EmbeddingThenDeembeddingAFixtureLeavesTheTerms(CalType type, CalPort port)
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = Recall(ch);
            cal.PerformEmbedDeembed(EmbedType.EMBED, type, port, S2P(FixA));
            // The embed must move at least one directivity by more than 1e-3. Otherwise the round
            // trip below would pass on terms that were never touched.
            Assert.True(C.Abs(Box(K)[0] - new C(ch.RFCalCoefficientsTable[ErrorTerms.ED1].DataValue[K].Real, ch.RFCalCoefficientsTable[ErrorTerms.ED1].DataValue[K].Imag)) > 1e-3
                     || C.Abs(Box(K)[6] - new C(ch.RFCalCoefficientsTable[ErrorTerms.ED2].DataValue[K].Real, ch.RFCalCoefficientsTable[ErrorTerms.ED2].DataValue[K].Imag)) > 1e-3);
            // Removing the same fixture must return the box. For ONE_PORT, only the six reflection
            // terms are compared.
            cal.PerformEmbedDeembed(EmbedType.DEEMBED, type, port, S2P(FixA));
            int[] terms = type == CalType.ONE_PORT ? new[] { 0, 1, 2, 6, 7, 8 } : Enumerable.Range(0, 12).ToArray();   // a one-port cal's reflection terms
            foreach (int t in terms)
                Close(Box(K)[t], ch.RFCalCoefficientsTable[(ErrorTerms)t].DataValue[K], 1e-4, $"term {t}");
        }

        // a fixture on one port removed by the one-port path (ONE_PORT and FOUR_PORT reach Deembed_1P): the device comes back
        [Theory]
        [InlineData(CalType.ONE_PORT, CalPort.Port1)]
        [InlineData(CalType.ONE_PORT, CalPort.Port2)]
        [InlineData(CalType.FOUR_PORT, CalPort.Port1)]
        [InlineData(CalType.FOUR_PORT, CalPort.Port2)]
        public void DeembeddingOneFixtureByTheOnePortPathLeavesTheDevice(CalType type, CalPort port)
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = Recall(ch);
            cal.PerformEmbedDeembed(EmbedType.DEEMBED, type, port, S2P(FixA));
            // On port 1 the fixture comes before the device. On port 2 it follows, flipped so its
            // port 1 faces the analyzer.
            C[] raw = port == CalPort.Port1 ? Cascade(FixA, Dut) : Cascade(Dut, Flip(FixA));
            List<FloatComplex>[] got = MeasureAndCorrect(cal, ch, raw);
            for (int k = 0; k < 4; k++)
                Close(Dut[k], got[k][K], 1e-4, $"S[{k}]");
        }

        [Theory]
        [InlineData(CalType.P12T)]
        [InlineData(CalType.P1)]
        [InlineData(CalType.LRL)]
        public void DeembeddingBothFixturesAtOnceLeavesTheDevice(CalType type)
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = Recall(ch);
            // Both fixtures go in one call: FixA for port 1 and FixB for port 2. Only point K is
            // checked, to 1e-3.
            cal.PerformEmbedDeembed(EmbedType.Deembed, type, CalPort.Port1, S2P(FixA), S2P(FixB));
            List<FloatComplex>[] got = MeasureAndCorrect(cal, ch, Cascade(Cascade(FixA, Dut), Flip(FixB)));
            for (int k = 0; k < 4; k++)
                Close(Dut[k], got[k][K], 1e-3, $"S[{k}]");
        }

        // lossy, mismatched four-port fixtures, passing 1-3 and 2-4
        static readonly C[,] Fix4A =
        {
            { new C(0.08, 0.03), new C(0.02, -0.01), new C(0.7, -0.5), new C(0.03, 0.02) },
            { new C(0.02, -0.01), new C(-0.06, 0.1), new C(0.04, 0.01), new C(0.6, 0.55) },
            { new C(0.7, -0.5), new C(0.04, 0.01), new C(0.05, -0.07), new C(-0.01, 0.03) },
            { new C(0.03, 0.02), new C(0.6, 0.55), new C(-0.01, 0.03), new C(0.1, 0.02) },
        };
        /// <summary>
        /// Both fixture matrices are symmetric, hence reciprocal, with strong 1-3 and 2-4 paths and
        /// small leakage elsewhere.
        /// </summary>
        static readonly C[,] Fix4B =
        {
            { new C(-0.05, 0.04), new C(0.01, 0.03), new C(0.3, 0.8), new C(-0.02, 0.01) },
            { new C(0.01, 0.03), new C(0.09, -0.02), new C(0.02, 0.02), new C(0.85, -0.1) },
            { new C(0.3, 0.8), new C(0.02, 0.02), new C(-0.07, 0.03), new C(0.02, -0.01) },
            { new C(-0.02, 0.01), new C(0.85, -0.1), new C(0.02, -0.01), new C(0.04, 0.06) },
        };

        // fixture f on the pair's ports of four-port d: both taken in the pair's port order (the pair, then the other two), f's first two toward the analyzer
        static C[,] On(C[,] f, C[,] d, CalPort pair)
        {
            // The pair's ports come from the tens and units digits of its enum value, one-based. A
            // value of 34 would give x = 2, y = 3 and p = {2, 3, 0, 1}.
            int x = (int)pair / 10 - 1, y = (int)pair % 10 - 1;
            int[] p = new[] { x, y }.Concat(Enumerable.Range(0, 4).Where(k => k != x && k != y)).ToArray();
            var A = Matrix<C>.Build.Dense(4, 4, (i, j) => f[p[i], p[j]]);
            var B = Matrix<C>.Build.Dense(4, 4, (i, j) => d[p[i], p[j]]);
            // After reordering, f's ports 0 and 1 face the analyzer and ports 2 and 3 meet d's
            // pair. The 2×2 blocks join by the generalized cascade.
            Matrix<C> A11 = A.SubMatrix(0, 2, 0, 2), A12 = A.SubMatrix(0, 2, 2, 2), A21 = A.SubMatrix(2, 2, 0, 2), A22 = A.SubMatrix(2, 2, 2, 2);
            Matrix<C> B11 = B.SubMatrix(0, 2, 0, 2), B12 = B.SubMatrix(0, 2, 2, 2), B21 = B.SubMatrix(2, 2, 0, 2), B22 = B.SubMatrix(2, 2, 2, 2);
            // u and v sum the reflections bouncing between f's inner side (A22) and d's pair
            // (B11).
            Matrix<C> I = Matrix<C>.Build.DenseIdentity(2), u = (I - B11 * A22).Inverse(), v = (I - A22 * B11).Inverse();
            var r = Matrix<C>.Build.Dense(4, 4);
            r.SetSubMatrix(0, 0, A11 + A12 * u * B11 * A21); r.SetSubMatrix(0, 2, A12 * u * B12);
            r.SetSubMatrix(2, 0, B21 * v * A21); r.SetSubMatrix(2, 2, B22 + B21 * v * A22 * B12);
            var s = new C[4, 4];
            // Results are scattered back from the pair-first order to the original port numbering.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    s[p[i], p[j]] = r[i, j];
            return s;
        }

        static MTS4PData S4P(C[,] s)
        {
            var d = new MTS4PData(Four.Freqs);
            for (int k = 0; k < 4; k++)
                for (int j = 0; j < 4; j++)
                    for (int i = 0; i < Four.N; i++)
                        ((List<FloatComplex>)d.GetType().GetProperty($"S{k + 1}{j + 1}").GetValue(d))[i] = F(s[k, j]);
            return d;
        }

        // a four-port cal corrects a device measured behind four-port fixtures on a pair, by the 40-term correction or the flex one with all
        // sixteen selected: DEEMBED removes a fixture, EMBED adds one, and a second call on the pair acts on the first's result
        [Theory]
        [InlineData(false, CalPort.Port12)]
        [InlineData(true, CalPort.Port12)]
        [InlineData(false, CalPort.Port34)]
        [InlineData(true, CalPort.Port34)]
        public void FourPortFixturesAreRemovedByDeembeddingAndAddedByEmbedding(bool flex, CalPort pair)
        {
            InMemoryChannel ch = Four.Channel();
            BaseCal cal = Four.Calibrated(ch, CalMethod.SOLT1);
            cal.ErrorModel = CalType.E12TL_FULL;
            C[,] dut = Four.Dut, aDut = On(Fix4A, dut, pair);
            // the host's IsOn, the first call (with fixture A), the second and its fixture, the raw device, a fixture put back on the result, what that gives
            var cases = new (bool on, EmbedType first, EmbedType? second, C[,] fix2, C[,] raw, C[,] back, C[,] expected)[]
            {
                (false, EmbedType.DEEMBED, null, null, aDut, null, aDut),
                (true, EmbedType.DEEMBED, null, null, aDut, null, dut),
                (true, EmbedType.EMBED, null, null, dut, null, aDut),
                (true, EmbedType.DEEMBED, EmbedType.DEEMBED, Fix4A, On(Fix4A, aDut, pair), null, dut),        // A twice: both removed
                (true, EmbedType.DEEMBED, EmbedType.EMBED, Fix4B, aDut, null, On(Fix4B, dut, pair)),
                (true, EmbedType.EMBED, EmbedType.DEEMBED, Fix4B, dut, Fix4B, aDut),                         // A added, B removed
            };
            foreach (var c in cases)
            {
                // Cleared before each case so fixtures from the previous case do not stay on the
                // pair.
                ch.EmbeddingDeembedding.FourPortDUTMatrix.Clear();
                // With IsOn false the embed calls must have no effect, so the raw aDut comes back
                // unchanged.
                ch.EmbeddingDeembedding.IsOn = c.on;
                cal.PerformEmbedDeembed(c.first, CalType.E12TL_FULL, pair, S4P(Fix4A));
                if (c.second != null)
                    cal.PerformEmbedDeembed(c.second.Value, CalType.E12TL_FULL, pair, S4P(c.fix2));
                // Every point gets the same raw four-port.
                Four.Measure(ch, i => c.raw);
                if (flex)
                    cal.PerformFlexCorrection(Enumerable.Range(0, 16).ToDictionary(k => (ResponseEnum)System.Enum.Parse(typeof(ResponseEnum), $"S{k / 4 + 1}{k % 4 + 1}"), k => true));
                else
                    cal.PerformCorrection();
                for (int i = 0; i < Four.N; i++)
                {
                    var got = new C[4, 4];
                    for (int k = 0; k < 4; k++)
                        for (int j = 0; j < 4; j++)
                            got[k, j] = new C(ch.SparamData[Four.CorrectedTable[k, j]].DataBuffer[i].Real, ch.SparamData[Four.CorrectedTable[k, j]].DataBuffer[i].Imag);
                    // In the A-added, B-removed case the result lacks B, so B is put back on
                    // before comparing with aDut.
                    got = c.back == null ? got : On(c.back, got, pair);
                    for (int k = 0; k < 4; k++)
                        for (int j = 0; j < 4; j++)
                            Close(c.expected[k, j], F(got[k, j]), 2e-3, $"{c.first} {c.second} on {c.on}: S{k + 1}{j + 1} at point {i}");
                }
            }
        }

        // two-port fixture f (its port 1 toward the analyzer) on port p of four-port d
        static C[,] OnPort(C[] f, C[,] d, int p)
        {
            var s = new C[4, 4];
            // den is the loop between the fixture's inner reflection f22 and the device's
            // reflection at port p.
            C den = 1 - f[3] * d[p, p];
            for (int k = 0; k < 4; k++)
                for (int j = 0; j < 4; j++)
                    s[k, j] = k == p && j == p ? f[0] + f[1] * f[2] * d[p, p] / den
                            : k == p ? f[1] * d[p, j] / den
                            : j == p ? d[k, p] * f[2] / den
                            : d[k, j] + d[k, p] * f[3] * d[p, j] / den;
            return s;
        }

        // the 40-term (quad) path: a two-port fixture on one port of a four-port cal, removed (DEEMBED) or added (EMBED)
        [Theory]
        [InlineData(EmbedType.DEEMBED, CalPort.Port1)]
        [InlineData(EmbedType.DEEMBED, CalPort.Port3)]
        [InlineData(EmbedType.EMBED, CalPort.Port2)]
        [InlineData(EmbedType.EMBED, CalPort.Port4)]
        public void ATwoPortFixtureOnOnePortOfAFourPortCalIsRemovedOrAdded(EmbedType type, CalPort port)
        {
            InMemoryChannel ch = Four.Channel();
            BaseCal cal = Four.Calibrated(ch, CalMethod.SOLT1);
            cal.ErrorModel = CalType.E12TL_FULL;
            var fix = new MTS2PData(Four.Freqs.ToList());
            for (int i = 0; i < Four.N; i++)
            {
                fix.S11[i] = F(FixA[0]); fix.S12[i] = F(FixA[1]); fix.S21[i] = F(FixA[2]); fix.S22[i] = F(FixA[3]);
            }
            // A two-port fixture on one port of the four-port cal, passed as FOURTY_TERM.
            cal.PerformEmbedDeembed(type, CalType.FOURTY_TERM, port, fix);
            C[,] withFix = OnPort(FixA, Four.Dut, (int)port);
            // DEEMBED measures with the fixture present and expects Dut after correction. EMBED
            // measures the bare Dut and expects the fixture added.
            Four.Measure(ch, i => type == EmbedType.DEEMBED ? withFix : Four.Dut);
            cal.PerformCorrection();
            C[,] expected = type == EmbedType.DEEMBED ? Four.Dut : withFix;
            for (int i = 0; i < Four.N; i++)
                for (int k = 0; k < 4; k++)
                    for (int j = 0; j < 4; j++)
                        Close(expected[k, j], ch.SparamData[Four.CorrectedTable[k, j]].DataBuffer[i], 1e-4, $"S{k + 1}{j + 1} at point {i}");
        }

        // ---------- network extraction ----------

        // a reciprocal adapter with delay tau: [S11, S12, S21, S22], its S11 toward the analyzer
        static C[] Adapter(int i, double tau, C s11, C s22)
        {
            // Transmission has magnitude 0.95 and phase -ωτ. At 2 GHz and 50 ps the phase is
            // -0.628 rad.
            C t = C.FromPolarCoordinates(0.95, -W(i) * tau);
            return new[] { s11, t, t, s22 };
        }

        // a box's one-port terms (ED, ES, ER) at index d, s, r moved through adapter a
        static void Through(C[] e, int d, int s, int r, C[] a)
        {
            // a[0] faces the box and a[3] becomes the new source match. All three terms are
            // computed from the old ones before any is written back.
            C den = 1 - e[s] * a[0];
            C ed = e[d] + e[r] * a[0] / den, es = a[3] + a[1] * a[2] * e[s] / den, er = e[r] * a[1] * a[2] / (den * den);
            e[d] = ed; e[s] = es; e[r] = er;
        }

        // adapter removal: cal A with the adapter on port 2, cal B with it on port 1 (side a[0] toward port 1 in both); the result is the
        // bare ports' calibration, its transmission terms through the adapter's S-parameters; adaptorPort names the adapter's port in the first cal;
        // the manual removal (two-port, or on a port pair of a quad cal) takes A with the adapter on port 2
        [Theory]
        [InlineData(AdaptorPortSelEnum.Port2, 50e-12, "AC")]
        [InlineData(AdaptorPortSelEnum.Port1, 0.0, "AC")]   // no length given: estimated from the adapter's phase slope
        [InlineData(AdaptorPortSelEnum.Port2, 50e-12, "Manual")]
        [InlineData(AdaptorPortSelEnum.Port2, 50e-12, "ManualQuad")]
        public void AdapterRemovalGivesTheBarePortsCalibration(AdaptorPortSelEnum adaptorPort, double length, string call)
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = OrderSolt(ch);
            var onPort2 = new RFCalCoefficientCollection { FrequencyList = Freqs.ToList() };
            var onPort1 = new RFCalCoefficientCollection { FrequencyList = Freqs.ToList() };
            for (int i = 0; i < N; i++)
            {
                C[] a = Adapter(i, 50e-12, new C(0.05, 0.02), new C(-0.03, 0.04)), e2 = Box(i), e1 = Box(i);
                // The scale factors use each box's source match before Through moves it.
                C k2 = a[1] / (1 - e2[7] * a[3]), k1 = a[1] / (1 - e1[1] * a[0]);
                // Adapter on port 2: flipped so a[3] faces port 2's box. Port 2's load match
                // follows its new source match, and both transmission terms pick up k2.
                Through(e2, 6, 7, 8, Flip(a)); e2[4] = e2[7]; e2[3] *= k2; e2[9] *= k2;
                // Adapter on port 1: a[0] faces port 1's box. Port 1's load match follows its new
                // source match, and both transmission terms pick up k1.
                Through(e1, 0, 1, 2, a); e1[10] = e1[1]; e1[3] *= k1; e1[9] *= k1;
                for (int t = 0; t < 12; t++)
                {
                    onPort2[(ErrorTerms)t].DataValue[i] = F(e2[t]);
                    onPort1[(ErrorTerms)t].DataValue[i] = F(e1[t]);
                }
            }
            var result = new RFCalCoefficientCollection { FrequencyList = Freqs.ToList() };
            // The manual calls always take the adapter-on-port-2 set first. The AC call takes
            // first the set whose adapter is on adaptorPort.
            if (call == "Manual")
                cal.AdapterRemoval_Manual(onPort2, onPort1, result, length);
            else if (call == "ManualQuad")
                cal.AdapterRemoval_Manual(onPort2, onPort1, result, length, CalPort.Port12);
            else if (adaptorPort == AdaptorPortSelEnum.Port2)
                cal.AdapterRemoval_AC(onPort2, onPort1, result, length, adaptorPort);
            else
                cal.AdapterRemoval_AC(onPort1, onPort2, result, length, adaptorPort);
            for (int i = 0; i < N; i++)
                for (int t = 0; t < 12; t++)
                {
                    // The bare box must come back both in the result collection and in the
                    // channel's own table.
                    Close(Box(i)[t], result[(ErrorTerms)t].DataValue[i], 1e-4, $"term {t}");
                    Close(Box(i)[t], ch.RFCalCoefficientsTable[(ErrorTerms)t].DataValue[i], 1e-4, $"channel term {t}");
                }
        }

        [Fact]
        public void TwoCalibrationsDifferingByAdaptersGiveTheAdapters()
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = Recall(ch);
            C a11 = new C(0.05, 0.02), a22 = new C(-0.03, 0.04), b11 = new C(-0.02, -0.06), b22 = new C(0.04, 0.01);
            var atPorts = new RFCalCoefficientCollection { FrequencyList = Freqs.ToList() };
            var atAdapters = new RFCalCoefficientCollection { FrequencyList = Freqs.ToList() };
            for (int i = 0; i < N; i++)
            {
                C[] e = Box(i), f = Box(i);
                // Only the two ports' one-port terms move, through 50 ps and 80 ps adapters whose
                // S11 side faces the analyzer. The transmission terms stay as in the box.
                Through(f, 0, 1, 2, Adapter(i, 50e-12, a11, a22));
                Through(f, 6, 7, 8, Adapter(i, 80e-12, b11, b22));
                for (int t = 0; t < 12; t++)
                {
                    atPorts[(ErrorTerms)t].DataValue[i] = F(e[t]);
                    atAdapters[(ErrorTerms)t].DataValue[i] = F(f[t]);
                }
            }
            var p1 = new MTS2PData(Freqs.ToList());
            var p2 = new MTS2PData(Freqs.ToList());
            cal.NetworkExtraction(atPorts, atAdapters, p1, p2);
            for (int i = 0; i < N; i++)
            {
                C[] a = Adapter(i, 50e-12, a11, a22), b = Adapter(i, 80e-12, b11, b22);
                // Each extracted adapter must match its own S-parameters, with S11 on the analyzer
                // side.
                Close(a[0], p1.S11[i]); Close(a[2], p1.S21[i]); Close(a[1], p1.S12[i]); Close(a[3], p1.S22[i]);
                Close(b[0], p2.S11[i]); Close(b[2], p2.S21[i]); Close(b[1], p2.S12[i]); Close(b[3], p2.S22[i]);
            }
        }
    }
}
