/*
 * Checks the calibration library against a synthetic reciprocal 12-term error box that is known at
 * every point. Terms gives the box at frequency index i. Raw gives the four raw S-parameters a
 * device shows through that box. Measure writes those raw values into the channel's S11, S12, S21
 * and S22 buffers for all N points. A calibration is either solved from measured standards
 * (LrmCal) or recalled from terms written straight into the coefficient table (StoreBox), then
 * judged by its terms and by AssertCorrects. Measure overwrites the shared buffers, so each
 * CalDataIn must come right after the Measure of its own standard.
 */
using System.Collections.Generic;
using System.Linq;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;
using CenterSpace.NMath.Core;
using Rendalor.Calibration;
using Xunit;
using C = System.Numerics.Complex;

namespace Rendalor.Calibration.Tests
{
    public class LrxAssuranceRecallTests
    {
        /// <summary>
        /// Must equal the length of Freqs, because every loop indexes points 0 to N-1 and the
        /// channel is built from Freqs.
        /// </summary>
        const int N = 5;
        static readonly double[] Freqs = { 1e9, 3e9, 5e9, 7e9, 9e9 };

        // a synthetic two-port error box per frequency: port-1 (e00, e11, e10e01), port-2 (e33, e22, e23e32); reciprocal boxes
        static C Ed1(int i) => new C(0.05 + 0.01 * i, -0.02);
        static C Es1(int i) => new C(0.10, 0.03 * i);
        /// <summary>
        /// Each term changes with i, so a solver that mixed up points would fail. At i = 4 the
        /// port-1 tracking has magnitude 0.86 and phase -1.2 rad.
        /// </summary>
        static C Er1(int i) => C.FromPolarCoordinates(0.90 - 0.01 * i, -0.3 * i);
        static C Ed2(int i) => new C(-0.04, 0.02 + 0.01 * i);
        static C Es2(int i) => new C(0.07 - 0.01 * i, -0.05);
        static C Er2(int i) => C.FromPolarCoordinates(0.85, -0.25 * i);

        // terms in OCX order: ED1, EP1S, ET11, ET21, EP2L, EX21, ED2, EP2S, ET22, ET12, EP1L, EX12; a factory box has no load match
        static C[] Terms(int i, bool factory = false)
        {
            // For a reciprocal box, the transmission tracking is the product of the square roots
            // of the two reflection trackings. At i = 0 that is sqrt(0.90)·sqrt(0.85) ≈ 0.875, and
            // the same value fills ET21 and ET12.
            C t = C.Sqrt(Er1(i)) * C.Sqrt(Er2(i));
            // With an ideal thru, a port's load match equals the other port's source match, so
            // EP2L is Es2 and EP1L is Es1. The factory box sets both to zero.
            C l1 = factory ? C.Zero : Es1(i), l2 = factory ? C.Zero : Es2(i);
            return new[] { Ed1(i), Es1(i), Er1(i), t, l2, C.Zero, Ed2(i), Es2(i), Er2(i), t, l1, C.Zero };
        }

        // raw S-parameters [S11, S12, S21, S22] of a device seen through the box
        static C[] Raw(int i, C s11, C s12, C s21, C s22, bool factory = false)
        {
            C[] e = Terms(i, factory);
            // d is the device determinant. df is the forward denominator of the 12-term model,
            // built from port 1's source match and port 2's load match; dr is the reverse one,
            // built from the opposite pair.
            C d = s11 * s22 - s12 * s21;
            C df = 1 - e[1] * s11 - e[4] * s22 + e[1] * e[4] * d;
            C dr = 1 - e[7] * s22 - e[10] * s11 + e[7] * e[10] * d;
            // Ideal shorts on both ports (s11 = s22 = -1, s12 = s21 = 0) give d = 1 and df = (1 +
            // Es1)(1 + EL2), so raw S11 = Ed1 - Er1/(1 + Es1). A load (all zero) gives raw S11 =
            // Ed1.
            return new[] { e[0] + e[2] * (s11 - e[4] * d) / df, e[9] * s12 / dr, e[3] * s21 / df, e[6] + e[8] * (s22 - e[10] * d) / dr };
        }

        static InMemoryChannel Channel()
        {
            var ch = HostChannel.Create(Freqs);
            // The factory table needs the same frequency list, since the factory test writes its
            // terms there at the same N indexes.
            ch.FactoryRFCalCoefficientsTable.FrequencyList = Freqs.ToList();
            return ch;
        }

        // the host puts a raw measurement of a device into the channel's buffers
        static void Measure(InMemoryChannel ch, C s11, C s12, C s21, C s22, bool factory = false)
        {
            for (int i = 0; i < N; i++)
            {
                C[] r = Raw(i, s11, s12, s21, s22, factory);
                ch.SparamData[SparamTableEnum.S11].DataBuffer[i] = F(r[0]);
                ch.SparamData[SparamTableEnum.S12].DataBuffer[i] = F(r[1]);
                ch.SparamData[SparamTableEnum.S21].DataBuffer[i] = F(r[2]);
                ch.SparamData[SparamTableEnum.S22].DataBuffer[i] = F(r[3]);
            }
        }

        static FloatComplex F(C c) => new FloatComplex(c.Real, c.Imaginary);

        static void Close(C expected, FloatComplex actual, double tol = 1e-3)
        {
            // The check is on the magnitude of the complex difference, so real and imaginary
            // errors count together.
            Assert.True(C.Abs(expected - new C(actual.Real, actual.Imag)) < tol, $"expected {expected}, got ({actual.Real}, {actual.Imag})");
        }

        static BaseCal LrmCal(InMemoryChannel ch)
        {
            // The cal is ordered as a 12-term LRM cal, and the LRM method is set for the port pair
            // before any data arrives.
            BaseCal cal = new CalFactory(ch).orderCal(CalMethod.LRM1, CalType._12T, default(NIVNAModel));
            cal.addPortMethod(CalPort.AC_LSB_LCD, CalMethod.LRM);

            // Ideal loads on both ports, so the raw reflections equal Ed1 and Ed2. The same buffer
            // contents feed both CalDataIn calls.
            Measure(ch, C.Zero, C.Zero, C.Zero, C.Zero);
            cal.CalDataIn(CalMeasurementType.Load, CalPort.Port1);
            cal.CalDataIn(CalMeasurementType.Load, CalPort.Port2);
            Measure(ch, -1, C.Zero, C.Zero, -1);
            cal.CalDataIn(CalMeasurementType.Short, CalPort.Port1);
            cal.CalDataIn(CalMeasurementType.Short, CalPort.Port2);
            // A flush thru (S12 = S21 = 1, no reflection) is taken as THRU1 for the port pair.
            // PerformCal runs only after all three standards are in.
            Measure(ch, C.Zero, 1, 1, C.Zero);
            cal.CalDataIn(CalMeasurementType.THRU1, CalPort.ET12);
            cal.PerformCal();
            return cal;
        }

        [Fact]
        public void LrmCalibrationRecoversTheErrorBox()
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = LrmCal(ch);

            // The solved terms land in the channel's coefficient table. All twelve are compared at
            // every point, including the zero crosstalk terms.
            for (int i = 0; i < N; i++)
            {
                C[] e = Terms(i);
                for (int t = 0; t < 12; t++)
                    Close(e[t], ch.RFCalCoefficientsTable[(ErrorTerms)t].DataValue[i]);
            }

            AssertCorrects(cal, ch);
        }

        // ALRM fits the loads' inductance: loads of 50 ohm + 6 pH, a lossless open of 9 fF and ideal shorts, 12 points over 20-60 GHz;
        // with a break point the second band (its loads and thru measured as band-2 standards) fits the same loads from the break up
        [Theory]
        [InlineData(0.0, false)]
        [InlineData(55e9, false)]
        [InlineData(55e9, true)]
        public void AlrmCalibrationFindsTheLoadInductance(double breakPoint, bool twoStep)
        {
            // Twelve evenly spaced points at 20 GHz + k·40/11 GHz, so the step is about 3.64 GHz
            // and k = 11 lands on 60 GHz.
            double[] f = Enumerable.Range(0, 12).Select(k => 20e9 + k * 40e9 / 11).ToArray();
            InMemoryChannel ch = HostChannel.Create(f);
            BaseCal cal = new CalFactory(ch).orderCal(CalMethod.LRM1, CalType._12T, default(NIVNAModel));
            cal.addPortMethod(CalPort.AC_LSB_LCD, CalMethod.ALRM);
            // Writes one standard's raw data through the box and records it for each given port.
            // With zero s21 the standard is a reflection g = (z - 50)/(z + 50) on both ports;
            // otherwise it is a matched line. For the load at 20 GHz, ωL ≈ 0.754 Ω, so g ≈
            // j0.0075; the short gives g = -1.
            void In(CalMeasurementType type, System.Func<C, C> impedance, C s21, params CalPort[] ports)
            {
                for (int i = 0; i < f.Length; i++)
                {
                    C z = impedance(C.ImaginaryOne * 2 * System.Math.PI * f[i]), g = s21 == 0 ? (z - 50) / (z + 50) : 0;
                    C[] r = Raw(i, g, s21, s21, g);
                    ch.SparamData[SparamTableEnum.S11].DataBuffer[i] = F(r[0]);
                    ch.SparamData[SparamTableEnum.S12].DataBuffer[i] = F(r[1]);
                    ch.SparamData[SparamTableEnum.S21].DataBuffer[i] = F(r[2]);
                    ch.SparamData[SparamTableEnum.S22].DataBuffer[i] = F(r[3]);
                }
                foreach (CalPort p in ports)
                    cal.CalDataIn(type, p);
            }
            In(CalMeasurementType.Load, jw => 50 + jw * 6e-12, 0, CalPort.Port1, CalPort.Port2);
            In(CalMeasurementType.Open, jw => 1 / (jw * 9e-15), 0, CalPort.Port1, CalPort.Port2);
            In(CalMeasurementType.Short, jw => 0, 0, CalPort.Port1, CalPort.Port2);
            In(CalMeasurementType.THRU1, jw => 0, 1, CalPort.ET12);
            // The Matched load and THRU3 repeat the same load and thru, so both bands see the same
            // 6 pH.
            In(CalMeasurementType.Matched, jw => 50 + jw * 6e-12, 0, CalPort.Port1, CalPort.Port2);
            In(CalMeasurementType.THRU3, jw => 0, 1, CalPort.ET12);
            // BreakPoint is set before the second band's method is added. With 0, no second-band
            // parameter is checked below.
            cal.BreakPoint = breakPoint;
            cal.addPortMethod2(CalPort.AC_LSB_LCD, CalMethod.ALRM);
            if (twoStep)
            {
                foreach (LRXDevicesNum d in new[] { LRXDevicesNum.DEVICE2, LRXDevicesNum.DEVICE4 })
                    ch.TrCalibrator.LRXParams.LRXDevice[d] = new LRXDeviceSettings();   // each band's load: port 1's
                // Only the first part of the cal runs here, and the port-1 inductance it fits must
                // already sit in the LL1 model's SLX parameter.
                cal.PerformCal_Part_1();
                Assert.Equal(cal.ALRM_LoadInductance(CalPort.Port1), cal.GetCalStandardModelParam("LL1", "SLX"), 14);
                return;
            }
            cal.PerformCal();

            // Precision 14 rounds both values to 1e-14, so on 6e-12 each port's fit must land
            // within roughly 0.2 percent.
            Assert.Equal(6e-12, cal.ALRM_LoadInductance(CalPort.Port1), 14);
            Assert.Equal(6e-12, cal.ALRM_LoadInductance(CalPort.Port2), 14);
            if (breakPoint > 0)
                Assert.Equal(6e-12, cal.GetCalStandardModelParam("LL1", "SLX"), 14);
        }

        // the host's stored calibration: the box's twelve terms in the channel's coefficient table
        static void StoreBox(InMemoryChannel ch)
        {
            // Writes the box as the stored calibration without any measurement; the recall tests
            // then read it back.
            for (int i = 0; i < N; i++)
            {
                C[] e = Terms(i);
                for (int t = 0; t < 12; t++)
                    ch.RFCalCoefficientsTable[(ErrorTerms)t].DataValue[i] = F(e[t]);
            }
        }

        [Theory]
        [InlineData(false)]   // RecallCal(model): the channel's cal type decides
        [InlineData(true)]    // RecallCal(type, model): a two-port type
        public void RecalledCalibrationCarriesTheStoredTermsAndCorrects(bool withType)
        {
            InMemoryChannel ch = Channel();
            StoreBox(ch);
            // RecallCal builds its object from what is stored in the channel, and the cal type set
            // here is NORMAL_12T in both cases.
            ch.TrCalibrator.CalType = CalType.NORMAL_12T;
            CalFactory factory = new CalFactory(ch);
            BaseCal cal = withType ? factory.RecallCal(CalType.NORMAL_12T, default(NIVNAModel)) : factory.RecallCal(default(NIVNAModel));

            for (int i = 0; i < N; i++)
            {
                C[] e = Terms(i);
                for (int t = 0; t < 12; t++)
                    Close(e[t], cal.DataOut("OC" + (t + 1))[i]);
            }
            AssertCorrects(cal, ch);
        }

        // two stored calibrations merged into a third: A up to the split frequency, B above it; with no split (0), the union of both lists, A kept where both have a point
        [Theory]
        [InlineData(6e9, new[] { 1e9, 3e9, 5e9, 8e9 })]
        [InlineData(0.0, new[] { 1e9, 2e9, 3e9, 5e9, 7e9, 8e9, 9e9 })]
        public void MergeCalTakesEachPointFromItsCalibration(double split, double[] merged)
        {
            InMemoryChannel ch = Channel();
            StoreBox(ch);
            ch.TrCalibrator.CalType = CalType.NORMAL_12T;
            BaseCal cal = new CalFactory(ch).RecallCal(default(NIVNAModel));
            // B holds three points: 2, 5 and 8 GHz. Its terms at index i are the box of index i
            // negated, so each merged value shows which calibration it came from.
            var b = new RFCalCoefficientCollection { FrequencyList = new List<double> { 2e9, 5e9, 8e9 } };
            for (int i = 0; i < 3; i++)
                for (int t = 0; t < 12; t++)
                    b[(ErrorTerms)t].DataValue[i] = F(-Terms(i)[t]);   // B's own terms: the box negated
            var c = new RFCalCoefficientCollection();
            // A zero split selects the overload that takes no split frequency.
            if (split == 0)
                cal.MergeCal(ch.RFCalCoefficientsTable, b, c);
            else
                cal.MergeCal(ch.RFCalCoefficientsTable, b, c, split);

            // With a 6 GHz split, A gives 1, 3 and 5 GHz and B gives 8 GHz. With no split the
            // union has seven points, and 5 GHz, which both hold, comes from A.
            Assert.Equal(merged, c.FrequencyList);
            for (int k = 0; k < merged.Length; k++)
            {
                int ia = System.Array.IndexOf(Freqs, merged[k]);
                // A merged frequency found in Freqs is expected from A at its index there. Any
                // other is expected from B at B's own index, negated back.
                C[] e = ia >= 0 ? Terms(ia) : Terms(b.FrequencyList.IndexOf(merged[k])).Select(x => -x).ToArray();
                for (int t = 0; t < 12; t++)
                    Close(e[t], c[(ErrorTerms)t].DataValue[k]);
            }
        }

        // a recalled cal whose thru terms are stale (the cables moved): a new flush thru updates them (PerformHybridCal)
        [Fact]
        public void HybridCalUpdatesTheThruTermsOfARecalledCal()
        {
            InMemoryChannel ch = Channel();
            StoreBox(ch);
            // Indexes 3, 4, 9 and 10 are ET21, EP2L, ET12 and EP1L. They are halved so the stored
            // thru terms no longer match the box.
            foreach (int t in new[] { 3, 4, 9, 10 })
                for (int i = 0; i < N; i++)
                    ch.RFCalCoefficientsTable[(ErrorTerms)t].DataValue[i] = F(0.5 * Terms(i)[t]);
            ch.TrCalibrator.CalType = CalType.NORMAL_12T;
            BaseCal cal = new CalFactory(ch).RecallCal(CalType.NORMAL_12T, default(NIVNAModel));

            Measure(ch, C.Zero, 1, 1, C.Zero);
            cal.CalDataIn(CalMeasurementType.ASSURTHRU, CalPort.ET12);
            // The hybrid cal must bring every term back to the box in the channel table, not only
            // the four halved ones.
            cal.PerformHybridCal();

            for (int i = 0; i < N; i++)
                for (int t = 0; t < 12; t++)
                    Close(Terms(i)[t], ch.RFCalCoefficientsTable[(ErrorTerms)t].DataValue[i]);
            AssertCorrects(cal, ch);
        }

        [Theory]
        [InlineData(1.0, CalStatus.PASS)]   // the assurance device is the one its model describes
        [InlineData(0.3, CalStatus.FAIL)]   // a device with far less transmission than its model
        public void AssuranceStandardPassesOnlyWhenItsMeasurementAgreesWithItsModel(double s21Scale, CalStatus expected)
        {
            InMemoryChannel ch = Channel();
            StoreBox(ch);
            ch.TrCalibrator.CalType = CalType.NORMAL_12T;
            BaseCal cal = new CalFactory(ch).RecallCal(default(NIVNAModel));

            // s21Scale scales only the raw S21. At 0.3 the measured transmission falls far below
            // the ASSUR21 model while the other three still agree.
            Measure(ch, Dut[0], Dut[1], s21Scale * Dut[2], Dut[3]);
            cal.CalDataIn(CalMeasurementType.ASSURREFLECT, CalPort.ET12);
            string[] names = { "ASSUR11", "ASSUR12", "ASSUR21", "ASSUR22" };
            for (int k = 0; k < 4; k++)
            {
                // Each assurance model is flat: the same Dut value at every point, stored under
                // ASSUR11 to ASSUR22 in S11, S12, S21, S22 order.
                DoubleComplexVector model = new DoubleComplexVector(N);
                for (int i = 0; i < N; i++)
                    model[i] = new DoubleComplex(Dut[k].Real, Dut[k].Imaginary);
                cal.SetCalStandardModelData(names[k], model);
            }

            Assert.Equal(expected, cal.PerformAssurance());
        }

        [Fact]
        public void RecalledFactoryCalibrationCarriesTheStoredFactoryTermsAndCorrects()
        {
            InMemoryChannel ch = Channel();
            for (int i = 0; i < N; i++)
            {
                // The factory box has zero load match. Only the eight terms listed below are
                // compared, so load match and crosstalk go unchecked for a factory recall.
                C[] e = Terms(i, true);
                for (int t = 0; t < 12; t++)
                    ch.FactoryRFCalCoefficientsTable[(ErrorTerms)t].DataValue[i] = F(e[t]);
            }
            ch.TrCalibrator.CalType = CalType.NORMAL_12T;
            BaseCal cal = new CalFactory(ch).RecallFactoryCal(default(NIVNAModel));

            // directivity, source match and reflection tracking of both ports and both transmission trackings
            int[] factoryTerms = { 0, 1, 2, 3, 6, 7, 8, 9 };
            for (int i = 0; i < N; i++)
                foreach (int t in factoryTerms)
                    Close(Terms(i)[t], cal.DataOut("OC" + (t + 1))[i]);
            // Passing true sends the raw Dut measurement through the factory box, which has no
            // load match.
            AssertCorrects(cal, ch, true);
        }

        // the cables moved (the flush thru now reads a matched line g): the thru update of the selected model follows the new thru;
        // TOI / TOR take its raw transmission as the tracking, _1PP / _2PP the one-path load match and tracking
        [Theory]
        [InlineData(CalType.TOI, 3)]
        [InlineData(CalType.TOR, 9)]
        [InlineData(CalType._1PP, 3)]
        [InlineData(CalType._2PP, 9)]
        public void LrxThruUpdateOfTheSelectedModelFollowsTheNewThru(CalType model, int tracking)
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = LrmCal(ch);
            // The error model is switched after the LRM cal is solved, so the thru update works on
            // the solved box.
            cal.ErrorModel = model;
            // The new flush thru has magnitude 0.95, phase -0.6 rad and no reflection on either
            // side.
            C g = C.FromPolarCoordinates(0.95, -0.6);
            Measure(ch, C.Zero, g, g, C.Zero);
            cal.CalDataIn(CalMeasurementType.THRU1, CalPort.ET12);
            cal.PerformThruUpdate();

            for (int i = 0; i < N; i++)
            {
                // For TOI and TOR, the tracking is the raw transmission and the load match stays
                // the box's. Raw S21 differs from ET21·g because df = 1 - Es1·EL2·g². For one-path
                // models, the tracking is the box's times g and the load match the box's times g²,
                // with |g²| = 0.9025.
                C[] e = Terms(i), raw = Raw(i, C.Zero, g, g, C.Zero);
                // ET21 pairs with EP2L (index 4), and ET12 with EP1L (index 10).
                int load = tracking == 3 ? 4 : 10;
                bool onePath = model == CalType._1PP || model == CalType._2PP;
                Close(onePath ? e[tracking] * g : raw[tracking == 3 ? 2 : 1], ch.RFCalCoefficientsTable[(ErrorTerms)tracking].DataValue[i]);
                Close(onePath ? e[load] * g * g : e[load], ch.RFCalCoefficientsTable[(ErrorTerms)load].DataValue[i]);
            }
        }

        [Theory]
        [InlineData(CalMethod.LRX1)]
        [InlineData(CalMethod.LRM1)]
        public void LrxOrderedWithoutATypeRefusesAModelItDoesNotCompute(CalMethod method)
        {
            // Ordered without a cal type, the cal starts with ErrorModel NONE. ONE_PORT is refused
            // with CalException and _12T is accepted.
            BaseCal cal = new CalFactory(Channel()).orderCal(method, default(NIVNAModel));

            Assert.Equal(CalType.NONE, cal.ErrorModel);
            Assert.Throws<CalException>(() => cal.ErrorModel = CalType.ONE_PORT);
            cal.ErrorModel = CalType._12T;
            Assert.Equal(CalType._12T, cal.ErrorModel);
        }

        // a mismatched, lossy, non-reciprocal device measured through the box comes back as itself
        static readonly C[] Dut = { new C(0.2, -0.1), new C(0.05, 0.02), new C(0.6, -0.4), new C(-0.15, 0.25) };

        static void AssertCorrects(BaseCal cal, InMemoryChannel ch, bool factory = false)
        {
            Measure(ch, Dut[0], Dut[1], Dut[2], Dut[3], factory);
            cal.PerformCorrection();
            // Corrected S11, S12, S21 and S22 are read from these four tables in this order and
            // compared with Dut at every point.
            SparamTableEnum[] outs = { SparamTableEnum.P1A1_ED1X, SparamTableEnum.X12_ED1X, SparamTableEnum.X21_ED2X, SparamTableEnum.P2A2_ED2X };
            for (int i = 0; i < N; i++)
                for (int k = 0; k < 4; k++)
                    Close(Dut[k], ch.SparamData[outs[k]].DataBuffer[i]);
        }
    }
}
