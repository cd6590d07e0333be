/*
 * Tests the calibration library by acting as its host and checking it against a known answer. Box
 * gives a 12-term error box at each of N frequency points, and Raw gives the raw S-parameters a
 * two-port shows through that box. Measure writes those raw values into the channel's tables and
 * then hands them to a cal made by CalFactory. After PerformCal, the coefficient table must match
 * Box, and correcting the raw data of a known device (Dut) must give that device back. Each test
 * builds its own channel, so the order of calls is what matters: standards are measured first,
 * then PerformCal, then correction.
 */
using System.Collections.Generic;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;
using CenterSpace.NMath.Core;
using Rendalor.Calibration;
using Xunit;
using C = System.Numerics.Complex;

// CalSOLT and its kin keep their standards' indices in static fields, set by each new cal: no other cal may be made meanwhile
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rendalor.Calibration.Tests
{
    public class TwoPortCalTests
    {
        /// <summary>
        /// Five frequency points, 1 GHz to 5 GHz in Channel. Every loop, the direct buffer indexing
        /// and the 26*N stored vector below all use this count.
        /// </summary>
        const int N = 5;

        // 12-term error box at point i: EDF ESF ERF ETF ELF EXF EDR ESR ERR ETR ELR EXR (the OCX / ErrorTerms order)
        static C[] Box(int i)
        {
            // The phase scale f changes with the point index, so each frequency has its own terms:
            // at i=0 f is 1, and at i=4 it is 2.2. Only the phases change; the magnitudes stay
            // fixed. The isolation terms EXF and EXR (indices 5 and 11) are zero, so the box has
            // no leakage path.
            double f = 1 + 0.3 * i;
            return new[]
            {
                C.FromPolarCoordinates(0.05, f), C.FromPolarCoordinates(0.1, 1.1 * f), C.FromPolarCoordinates(0.9, -0.5 * f),
                C.FromPolarCoordinates(0.8, -0.7 * f), C.FromPolarCoordinates(0.07, 0.4 * f), C.Zero,
                C.FromPolarCoordinates(0.04, -f), C.FromPolarCoordinates(0.12, 0.6 * f), C.FromPolarCoordinates(0.85, 0.3 * f),
                C.FromPolarCoordinates(0.75, -0.9 * f), C.FromPolarCoordinates(0.06, 0.8 * f), C.Zero
            };
        }

        // raw S11, S12, S21, S22 of a two-port s (s11, s12, s21, s22) seen through the 12-term box e
        static C[] Raw(C[] e, C[] s)
        {
            // ds is the determinant of the device's S-matrix. df is the forward denominator 1 -
            // ESF*S11 - ELF*S22 + ESF*ELF*ds, and dr is the reverse one built from ESR and ELR.
            // For a flush thru {0,1,1,0}, ds = -1 and df = 1 - ESF*ELF, so raw S11 = EDF +
            // ERF*ELF/(1 - ESF*ELF).
            C ds = s[0] * s[3] - s[1] * s[2];
            C df = 1 - e[1] * s[0] - e[4] * s[3] + e[1] * e[4] * ds;
            C dr = 1 - e[7] * s[3] - e[10] * s[0] + e[7] * e[10] * ds;
            // The outputs are in S11, S12, S21, S22 order. Raw S12 uses EXR, ETR and the reverse
            // denominator dr; raw S21 uses EXF, ETF and the forward denominator df.
            return new[]
            {
                e[0] + e[2] * (s[0] - e[4] * ds) / df, e[11] + e[9] * s[1] / dr,
                e[5] + e[3] * s[2] / df, e[6] + e[8] * (s[3] - e[10] * ds) / dr
            };
        }

        /// <summary>
        /// Narrows a double-precision complex to the library's single-precision FloatComplex. The
        /// 1e-4 tolerances in the checks leave room for that rounding.
        /// </summary>
        static FloatComplex F(C c) => new FloatComplex(c.Real, c.Imaginary);

        static InMemoryChannel Channel()
        {
            // The frequencies are 1e9*(i+1), so index 3 is 4 GHz. The power-sweep tests rely on
            // this.
            var freqs = new List<double>();
            for (int i = 0; i < N; i++)
                freqs.Add(1e9 * (i + 1));
            return HostChannel.Create(freqs);
        }

        // the host puts the raw measurement of the two-port s (per point) on the channel and hands it in
        static void Measure(InMemoryChannel ch, BaseCal cal, CalMeasurementType std, CalPort port, System.Func<int, C[]> s, System.Func<int, C[]> box = null)
        {
            // This order matches the order of Raw's outputs, so r[k] lands in the table for the
            // same parameter.
            SparamTableEnum[] t = { SparamTableEnum.S11, SparamTableEnum.S12, SparamTableEnum.S21, SparamTableEnum.S22 };
            for (int i = 0; i < N; i++)
            {
                // box defaults to Box; the SOLR test passes SwitchBox instead. All four raw
                // parameters are written at every point, even for a standard on one port, so the
                // channel holds a full two-port set before CalDataIn is called.
                C[] r = Raw((box ?? Box)(i), s(i));
                for (int k = 0; k < 4; k++)
                    ch.SparamData[t[k]].DataBuffer[i] = F(r[k]);
            }
            // CalDataIn is called only after all N points are filled. The next Measure overwrites
            // the same buffers, so each standard must be handed in before the next one is written.
            cal.CalDataIn(std, port);
        }

        /// <summary>
        /// A pair of one-port reflections with no transmission between the ports. Here ds = g1*g2,
        /// and df factors as (1 - ESF*g1)(1 - ELF*g2). Raw S11 therefore reduces to EDF + ERF*g1/(1
        /// - ESF*g1): port 1 sees only g1, whatever g2 is.
        /// </summary>
        static C[] Refl(C g1, C g2) => new[] { g1, C.Zero, C.Zero, g2 };

        /// <summary>
        /// Compares the first count ErrorTerms entries at each point with Box(i) at the same index.
        /// The cast from k assumes the enum follows the Box order given above it. The check passes
        /// when the magnitude of the difference is under 1e-4.
        /// </summary>
        static void AssertTerms(InMemoryChannel ch, int count)
        {
            for (int k = 0; k < count; k++)
                for (int i = 0; i < N; i++)
                {
                    FloatComplex got = ch.RFCalCoefficientsTable[(ErrorTerms)k].DataValue[i];
                    C want = Box(i)[k];
                    Assert.True(C.Abs(new C(got.Real, got.Imag) - want) < 1e-4, $"term {k} point {i}: {got} vs {want}");
                }
        }

        /// <summary>
        /// RawT names the channel's raw tables. CorrT names the tables where the channel puts the
        /// corrected results, in the same S11, S12, S21, S22 order.
        /// </summary>
        static readonly SparamTableEnum[] RawT = { SparamTableEnum.S11, SparamTableEnum.S12, SparamTableEnum.S21, SparamTableEnum.S22 };
        static readonly SparamTableEnum[] CorrT = { SparamTableEnum.P1A1_ED1X, SparamTableEnum.X12_ED1X, SparamTableEnum.X21_ED2X, SparamTableEnum.P2A2_ED2X };
        /// <summary>
        /// The device is non-reciprocal (S12 differs from S21) and all four terms are nonzero. A
        /// correction that swapped directions or ports would therefore miss it.
        /// </summary>
        static readonly C[] Dut = { new C(0.2, -0.1), new C(0.5, 0.3), new C(0.6, -0.4), new C(-0.15, 0.25) };

        static void Near(FloatComplex got, C want, string what) =>
            Assert.True(C.Abs(new C(got.Real, got.Imag) - want) < 1e-4, $"{what}: {got} vs {want}");

        /// <summary>
        /// Orders a 12-term SOLT1 cal and measures open, short and load on each port, then a flush
        /// thru, then performs the cal. The correction tests use it, so their coefficient table
        /// should equal Box. While one port gets its standard, the other port's reflection in Refl
        /// is zero.
        /// </summary>
        static BaseCal SoltCal(InMemoryChannel ch, CalMeasurementType thru = CalMeasurementType.ASSURTHRU)
        {
            BaseCal cal = new CalFactory(ch).orderCal(CalMethod.SOLT1, CalType.NORMAL_12T, default(NIVNAModel));
            foreach (CalPort p in new[] { CalPort.Port1, CalPort.Port2 })
            {
                Measure(ch, cal, CalMeasurementType.Open, p, i => p == CalPort.Port1 ? Refl(1, 0) : Refl(0, 1));
                Measure(ch, cal, CalMeasurementType.Short, p, i => p == CalPort.Port1 ? Refl(-1, 0) : Refl(0, -1));
                Measure(ch, cal, CalMeasurementType.Load, p, i => Refl(0, 0));
            }
            // a flush thru of the kit
            Measure(ch, cal, thru, CalPort.ET12, i => new C[] { 0, 1, 1, 0 });
            cal.PerformCal();
            return cal;
        }

        [Theory]
        [InlineData(CalMethod.SOLT1, CalType.NONE, "CalSOLT")]
        [InlineData(CalMethod.SSLT1, CalType.NONE, "CalSSLT")]
        [InlineData(CalMethod.SOLR1, CalType.NONE, "CalSOLR")]
        [InlineData(CalMethod.TopShelf, CalType.NONE, "CalTopShelf")]
        [InlineData(CalMethod.LRX1, CalType.NONE, "CalLRX")]
        [InlineData(CalMethod.LRM1, CalType.NONE, "CalLRX")]
        [InlineData(CalMethod.SOLT1, CalType.NORMAL_12T, "CalSOLT")]
        [InlineData(CalMethod.SOLR1, CalType.NORMAL_12T, "CalSOLT")]
        [InlineData(CalMethod.SSLT2, CalType.NORMAL_12T, "CalSSLT")]
        [InlineData(CalMethod.TopShelf, CalType.NORMAL_12T, "CalTopShelf")]
        [InlineData(CalMethod.LRM1, CalType.NORMAL_12T, "CalLRX")]
        public void OrderCal_GivesTheMethodsClassInitialisedFromTheChannel(CalMethod method, CalType type, string cls)
        {
            // Checks which class the factory chooses and that the cal takes its point count and
            // frequencies from the channel.
            InMemoryChannel ch = Channel();
            CalFactory factory = new CalFactory(ch);
            // the method-only order leaves the error model NONE: the host sets it before PerformCal
            BaseCal cal = type == CalType.NONE ? factory.orderCal(method, default(NIVNAModel)) : factory.orderCal(method, type, default(NIVNAModel));
            // The class depends on both the method and the error model. SOLR1 gives CalSOLR when
            // ordered by method only, but CalSOLT with NORMAL_12T. LRX1 and LRM1 both give CalLRX.
            Assert.Equal(cls, cal.GetType().Name);
            Assert.Equal(method, cal.calMethod);
            Assert.Equal(type, cal.ErrorModel);
            Assert.Same(ch, cal.ChannelAccessPoint);
            Assert.Equal(N, cal.NPoints);
            // DataFreqOut("FREQ") must return exactly the channel's frequency list.
            Assert.Equal(ch.FrequencyList.ToArray(), cal.DataFreqOut("FREQ"));
        }

        // ThruTrue marks the method TrueThru (the ALG_ABSTAT_STD algorithm); ASSURTHRU marks the thru ideal (UseTrueThru)
        [Theory]
        [InlineData(CalMeasurementType.ThruTrue)]
        [InlineData(CalMeasurementType.ASSURTHRU)]
        public void Solt_TwoPortTermsEqualTheErrorBox(CalMeasurementType thru)
        {
            InMemoryChannel ch = Channel();
            SoltCal(ch, thru);
            // All 12 terms are compared, including the zero isolation terms.
            AssertTerms(ch, 12);
        }

        // a stored data vector (the 18 standards, then raw and corrected S11, S12, S21, S22, each N points) handed back to a new cal
        [Fact]
        public void InitFromAStoredDataVectorKeepsRawAndCorrectedApart()
        {
            // Five frequencies, matching N.
            double[] freqs = { 1e9, 2e9, 3e9, 4e9, 5e9 };
            // 26 blocks of N values each: 18 standards, 4 raw blocks and 4 corrected blocks.
            var all = new FloatComplexVector(26 * N);
            for (int k = 0; k < all.Length; k++)
                all[k] = new FloatComplex(k, -k);
            BaseCal cal = new CalSOLT(default(NIVNAModel));
            cal.init(freqs, N, 50, 0, all);
            string[] names = { "S11", "S12", "S21", "S22" };
            for (int k = 0; k < 4; k++)
                for (int i = 0; i < N; i++)
                {
                    // Raw block k starts at (18+k)*N and corrected block k at (22+k)*N. For
                    // example, S21 (k=2) at point 1 is entry 101 in raw and entry 121 in
                    // corrected.
                    Assert.Equal(all[(18 + k) * N + i], cal.DataOut(names[k] + "R")[i]);
                    Assert.Equal(all[(22 + k) * N + i], cal.DataOut(names[k] + "C")[i]);
                }
        }

        // SSLT has no open standard: handing one in is the host's error, reported as a CalException
        [Fact]
        public void CalDataIn_StandardTheMethodDoesNotUse_IsACalException()
        {
            InMemoryChannel ch = Channel();
            // Ordered like a real SSLT1 two-port cal, so only the standard type differs from a
            // valid call.
            BaseCal cal = new CalFactory(ch).orderCal(CalMethod.SSLT1, CalType.NORMAL_12T, default(NIVNAModel));
            // Measure fills the channel first; the exception comes from the CalDataIn call at its
            // end.
            Assert.Throws<CalException>(() => Measure(ch, cal, CalMeasurementType.Open, CalPort.Port1, i => Refl(1, 0)));
        }

        // the same 12-term correction through the channel (PerformCorrection) and through the cal's own buffers (DJCorrection)
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TwelveTermCorrection_GivesTheDeviceBack(bool throughChannel)
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = SoltCal(ch);
            for (int k = 0; k < 4; k++)
            {
                var raw = new List<FloatComplex>();
                for (int i = 0; i < N; i++)
                    raw.Add(F(Raw(Box(i), Dut)[k]));
                // The same raw list goes into the channel's table and into the cal's own buffer.
                // Both correction paths therefore see identical input.
                ch.SparamData[RawT[k]].DataBuffer = raw;
                // The buffer name is built from k: k=2 gives "S" + 2 + 1 + "R", which is S21R.
                cal.DataIn("S" + (k / 2 + 1) + (k % 2 + 1) + "R", raw);
            }
            if (throughChannel)
                cal.PerformCorrection();
            else
                cal.DJCorrection();
            for (int k = 0; k < 4; k++)
            {
                // The result is read from the channel's corrected tables or from the cal's "C"
                // buffers, matching the path that was used.
                List<FloatComplex> got = throughChannel ? ch.SparamData[CorrT[k]].DataBuffer : cal.DataListOut("S" + (k / 2 + 1) + (k % 2 + 1) + "C");
                for (int i = 0; i < N; i++)
                    Near(got[i], Dut[k], $"S-parameter {k} point {i}");
            }
        }

        // the host sweeps power at one frequency of the cal (PwrSwpFreqIndex): every point takes that frequency's terms, and a cal ordered then that frequency
        [Fact]
        public void PowerSweep_EveryPointTakesTheSweptFrequency()
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = SoltCal(ch);
            ch.ActiveSweepType = SweepTypeEnum.PowerSweep;
            // Every raw point below goes through Box(3), the 4 GHz terms. The correction must
            // therefore apply index 3's terms at all five points, not each point's own terms.
            ch.PostProcessingParam.PwrSwpFreqIndex = 3;
            // an amplifier whose gain falls with each power step
            System.Func<int, C[]> amp = i => new[] { Dut[0], Dut[1], Dut[2] * (4 - 0.5 * i), Dut[3] };
            for (int k = 0; k < 4; k++)
                for (int i = 0; i < N; i++)
                    ch.SparamData[RawT[k]].DataBuffer[i] = F(Raw(Box(3), amp(i))[k]);
            cal.PerformCorrection();
            for (int k = 0; k < 4; k++)
                for (int i = 0; i < N; i++)
                    Near(ch.SparamData[CorrT[k]].DataBuffer[i], amp(i)[k], $"S-parameter {k} point {i}");
            // A cal ordered after the channel switches to power sweep reports FrequencyList[3],
            // which is 4 GHz, for every point.
            Assert.All(new CalFactory(ch).orderCal(CalMethod.SOLT1, CalType.NORMAL_12T, default(NIVNAModel)).DataFreqOut("FREQ"), f => Assert.Equal(ch.FrequencyList[3], f));
        }

        // a power sweep at one frequency of the cal, corrected point by point through the cal's own buffers (DJCorrection(index)) by a
        // one-port, transmission-response or one-path model: each point's raw value, that frequency's terms, the result at the same point
        [Theory]
        [InlineData(CalType.One_Port_S11)]
        [InlineData(CalType.Trans_Freq_Response_1_2)]
        [InlineData(CalType.Medium_1_2)]
        public void PowerSweep_PointByPointCorrectionKeepsEachPoint(CalType model)
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = SoltCal(ch);
            ch.ActiveSweepType = SweepTypeEnum.PowerSweep;
            ch.PostProcessingParam.PwrSwpFreqIndex = 3;
            // an amplifier, matched at its output and isolated backward, whose gain and input match change with each power step
            System.Func<int, C[]> amp = i => new[] { Dut[0] * (1 - 0.1 * i), C.Zero, Dut[2] * (4 - 0.5 * i), C.Zero };
            for (int k = 0; k < 4; k++)
                for (int i = 0; i < N; i++)
                    ch.SparamData[RawT[k]].DataBuffer[i] = F(Raw(Box(3), amp(i))[k]);
            // This fills the channel's corrected tables. The point-by-point pass below works only
            // on the cal's own buffers.
            cal.PerformCorrection();   // the host's power sweep: every point on the swept frequency's terms
            for (int k = 0; k < 4; k++)
                cal.DataIn("S" + (k / 2 + 1) + (k % 2 + 1) + "R", new List<FloatComplex>(ch.SparamData[RawT[k]].DataBuffer));
            // The error model is switched after PerformCal, so the three models below all draw on
            // the same 12-term table.
            cal.ErrorModel = model;
            for (int i = 0; i < N; i++)
                cal.DJCorrection(i);
            for (int i = 0; i < N; i++)
            {
                if (model != CalType.Trans_Freq_Response_1_2)
                    Near(cal.DataListOut("S11C")[i], amp(i)[0], $"S11 point {i}");
                // A transmission response only divides by ETF, so its expected value keeps the
                // mismatch factor: raw S21/ETF = S21/(1 - ESF*S11). The one-path model
                // (Medium_1_2) must return the true S21.
                C s21 = model == CalType.Medium_1_2 ? amp(i)[2] : Raw(Box(3), amp(i))[2] / Box(3)[3];
                // One-port S11 has no S21 result to check, and the transmission response has no
                // S11 result.
                if (model != CalType.One_Port_S11)
                    Near(cal.DataListOut("S21C")[i], s21, $"S21 point {i}");
            }
        }

        // flex correction of one direction only (enhanced response): exact for a device matched and isolated the other way
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FlexCorrection_OneDirection_GivesTheDeviceBack(bool forward)
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = SoltCal(ch);
            // The forward device has S12 = S22 = 0 and the reverse device has S11 = S21 = 0. The
            // unused direction is then matched and isolated.
            C[] dut = forward ? new[] { Dut[0], C.Zero, Dut[2], C.Zero } : new[] { C.Zero, Dut[1], C.Zero, Dut[3] };
            for (int k = 0; k < 4; k++)
                for (int i = 0; i < N; i++)
                    ch.SparamData[RawT[k]].DataBuffer[i] = F(Raw(Box(i), dut)[k]);
            // Turns on only the responses of the chosen direction: S11 and forward transmission,
            // or S22 and reverse transmission.
            cal.PerformFlexCorrection(new Dictionary<ResponseEnum, bool>
            {
                [ResponseEnum.One_Port_S11] = forward, [ResponseEnum.Trans_Freq_Response_1_2] = forward,
                [ResponseEnum.Trans_Freq_Response_2_1] = !forward, [ResponseEnum.One_Port_S22] = !forward
            });
            // Checks only that direction's parameters: indices 0 and 2 (S11, S21) or 1 and 3 (S12,
            // S22).
            foreach (int k in forward ? new[] { 0, 2 } : new[] { 1, 3 })
                for (int i = 0; i < N; i++)
                    Near(ch.SparamData[CorrT[k]].DataBuffer[i], dut[k], $"S-parameter {k} point {i}");
        }

        // the factory correction's stages on a recalled factory cal: the response stage is exact through a box without mismatch,
        // the port-1 (S11, S21) and port-2 (S22, S12) stages through a box with source match but no load match (the factory cal computes none)
        [Theory]
        [InlineData("Pre", new[] { 0, 1, 2, 3 })]
        [InlineData("1", new[] { 0, 2 })]
        [InlineData("2", new[] { 3, 1 })]
        public void FactoryCorrectionStages_GiveTheDeviceBack(string stage, int[] corrected)
        {
            InMemoryChannel ch = Channel();
            // ELF and ELR (indices 4 and 10) are zeroed, and for "Pre" so are ESF and ESR. With
            // ELF = 0, df = 1 - ESF*S11 no matter what S22 is. Raw S11 = EDF + ERF*S11/(1 -
            // ESF*S11) is then exactly invertible from port 1's terms alone.
            System.Func<int, C[]> box = i => { C[] e = Box(i); e[4] = e[10] = 0; if (stage == "Pre") e[1] = e[7] = 0; return e; };
            // Gives the factory table the channel's frequencies before its terms are written.
            ch.FactoryRFCalCoefficientsTable.FrequencyList = ch.FrequencyList;
            for (int i = 0; i < N; i++)
                for (int t = 0; t < 12; t++)
                    ch.FactoryRFCalCoefficientsTable[(ErrorTerms)t].DataValue[i] = F(box(i)[t]);
            BaseCal cal = new CalFactory(ch).RecallFactoryCal(default(NIVNAModel));
            // Without this, DataIn below would have no raw buffers to fill.
            cal.setupData_2();   // the cal's own raw and corrected buffers
            for (int k = 0; k < 4; k++)
            {
                var raw = new List<FloatComplex>();
                for (int i = 0; i < N; i++)
                    raw.Add(F(Raw(box(i), Dut)[k]));
                cal.DataIn("S" + (k / 2 + 1) + (k % 2 + 1) + "R", raw);
            }
            // Each case runs one stage alone, on the same frequency list.
            if (stage == "Pre")
                cal.DJFactoryCorrection_Pre(ch.FrequencyList);
            else if (stage == "1")
                cal.DJFactoryCorrection_1(ch.FrequencyList);
            else
                cal.DJFactoryCorrection_2(ch.FrequencyList);
            foreach (int k in corrected)
                for (int i = 0; i < N; i++)
                    Near(cal.DataListOut("S" + (k / 2 + 1) + (k % 2 + 1) + "C")[i], Dut[k], $"S-parameter {k} point {i}");
        }

        // one-port cal and correction on either port; an ideal load takes the closed form, a characterized load the 3x3 solve
        [Theory]
        [InlineData(CalPort.Port1, false)]
        [InlineData(CalPort.Port2, false)]
        [InlineData(CalPort.Port1, true)]
        [InlineData(CalPort.Port2, true)]
        public void OnePort_TermsAndCorrection(CalPort port, bool characterizedLoad)
        {
            InMemoryChannel ch = Channel();
            // A one-port model. The port is set before any standard is handed in.
            BaseCal cal = new CalFactory(ch).orderCal(CalMethod.SOLT1, CalType.ONE_PORT, default(NIVNAModel));
            cal.CalPort = port;
            bool p1 = port == CalPort.Port1;
            string p = p1 ? "1" : "2";
            // Puts g on the chosen port, with the other port's reflection zero.
            System.Func<C, C[]> at = g => p1 ? Refl(g, 0) : Refl(0, g);
            Measure(ch, cal, CalMeasurementType.Open, port, i => at(1));
            Measure(ch, cal, CalMeasurementType.Short, port, i => at(-1));
            // The characterized load has magnitude 0.2. Its model, "L1" or "L2", is set before the
            // load is measured and before PerformCal.
            C load = characterizedLoad ? C.FromPolarCoordinates(0.2, 0.7) : C.Zero;
            if (characterizedLoad)
            {
                var model = new DoubleComplexVector(N);
                for (int i = 0; i < N; i++)
                    model[i] = new DoubleComplex(load.Real, load.Imaginary);
                cal.SetCalStandardModelData("L" + p, model);
            }
            Measure(ch, cal, CalMeasurementType.Load, port, i => at(load));
            cal.PerformCal();

            // Port 1's terms are indices 0 to 2 (EDF, ESF, ERF); port 2's are 6 to 8 (EDR, ESR,
            // ERR).
            int first = p1 ? 0 : 6;
            for (int k = first; k < first + 3; k++)
                for (int i = 0; i < N; i++)
                    Near(ch.RFCalCoefficientsTable[(ErrorTerms)k].DataValue[i], Box(i)[k], $"term {k} point {i}");

            // A test reflection that differs from every standard. Only that port's raw table is
            // written before correcting.
            C g = new C(0.3, -0.4);
            for (int i = 0; i < N; i++)
                ch.SparamData[p1 ? SparamTableEnum.S11 : SparamTableEnum.S22].DataBuffer[i] = F(Raw(Box(i), at(g))[p1 ? 0 : 3]);
            cal.PerformCorrection();
            for (int i = 0; i < N; i++)
                Near(ch.SparamData[p1 ? SparamTableEnum.P1A1_ED1X : SparamTableEnum.P2A2_ED2X].DataBuffer[i], g, $"corrected point {i}");
        }

        [Fact]
        public void Sslt_TwoPortTermsEqualTheErrorBox()
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = new CalFactory(ch).orderCal(CalMethod.SSLT1, CalType.NORMAL_12T, default(NIVNAModel));
            var offset = new Dictionary<CalPort, FloatComplexVector>();
            foreach (CalPort p in new[] { CalPort.Port1, CalPort.Port2 })
            {
                // the second short of the kit is an offset short: 1 cm
                cal.CalKitDataIn(StdType.Short2, StdParam.Delay, p, 0.01);
                // Reads the cal's own model of the offset short after its delay is set. The
                // SlidingShort raw data below then matches the reflection the cal expects at each
                // point.
                offset[p] = cal.GetCalStandardModel(p == CalPort.Port1 ? "SS1" : "SS2");
            }
            foreach (CalPort p in new[] { CalPort.Port1, CalPort.Port2 })
            {
                bool p1 = p == CalPort.Port1;
                Measure(ch, cal, CalMeasurementType.Short, p, i => p1 ? Refl(-1, 0) : Refl(0, -1));
                Measure(ch, cal, CalMeasurementType.SlidingShort, p, i =>
                {
                    // Model point i, converted to the test's complex type.
                    C g = new C(offset[p][i].Real, offset[p][i].Imag);
                    return p1 ? Refl(g, 0) : Refl(0, g);
                });
                Measure(ch, cal, CalMeasurementType.Load, p, i => Refl(0, 0));
            }
            // A flush thru, as in SoltCal.
            Measure(ch, cal, CalMeasurementType.ASSURTHRU, CalPort.ET12, i => new C[] { 0, 1, 1, 0 });
            cal.PerformCal();
            AssertTerms(ch, 12);
        }

        // an 8-term box with switch terms gf (forward, a2/b2) and gr (reverse, a1/b1), in its 12-term form
        static C[] SwitchBox(int i)
        {
            // Starts from Box and rewrites ETF, ELF, ETR and ELR (indices 3, 4, 9 and 10) as the
            // switch terms fold into the 12-term form.
            C[] b = Box(i);
            // At i=0, gf is 0.1 and gr is 0.08, both with zero phase. The same expressions fill
            // the reciprocity buffers in the SOLR test.
            C gf = C.FromPolarCoordinates(0.1, 0.5 * i), gr = C.FromPolarCoordinates(0.08, -0.4 * i);
            // t and tr are taken before b[3] is overwritten. tr uses the original ETF: tr =
            // ERF*ERR/ETF.
            C t = b[3], tr = b[2] * b[8] / b[3];
            // ELF = ESR + ERR*gf/(1 - EDR*gf), using only terms that are not rewritten here. ELR
            // is built the same way from ESF, ERF and EDF with gr.
            b[4] = b[7] + b[8] * gf / (1 - b[6] * gf);
            b[3] = t / (1 - b[6] * gf);
            b[10] = b[1] + b[2] * gr / (1 - b[0] * gr);
            b[9] = tr / (1 - b[0] * gr);
            return b;
        }

        [Fact]
        public void Solr_UnknownReciprocalThru_TermsEqualTheErrorBox()
        {
            InMemoryChannel ch = Channel();
            // Ordered by method only, which leaves the model NONE. The 12-term model is set before
            // any standard is handed in.
            BaseCal cal = new CalFactory(ch).orderCal(CalMethod.SOLR1, default(NIVNAModel));
            cal.ErrorModel = CalType.NORMAL_12T;
            foreach (CalPort p in new[] { CalPort.Port1, CalPort.Port2 })
            {
                bool p1 = p == CalPort.Port1;
                // All SOLR standards are measured through SwitchBox, so the reference terms are
                // its terms.
                Measure(ch, cal, CalMeasurementType.Open, p, i => p1 ? Refl(1, 0) : Refl(0, 1), SwitchBox);
                Measure(ch, cal, CalMeasurementType.Short, p, i => p1 ? Refl(-1, 0) : Refl(0, -1), SwitchBox);
                Measure(ch, cal, CalMeasurementType.Load, p, i => Refl(0, 0), SwitchBox);
            }
            // the thru is not known, only reciprocal; the switch terms ride along in the reciprocity buffers
            for (int i = 0; i < N; i++)
            {
                // The Forward buffer receives the same values as gr in SwitchBox, and Reverse
                // receives gf.
                ch.RecipOrthoData[RecipOrthoTableEnum.Forward].DataBuffer[i] = F(C.FromPolarCoordinates(0.08, -0.4 * i));
                ch.RecipOrthoData[RecipOrthoTableEnum.Reverse].DataBuffer[i] = F(C.FromPolarCoordinates(0.1, 0.5 * i));
            }
            Measure(ch, cal, CalMeasurementType.TRUETHRU, CalPort.ET12, i =>
            {
                // A reciprocal thru (S12 = S21) with mismatched ends and a phase that changes by
                // point. Only its raw measurement reaches the cal.
                C t = C.FromPolarCoordinates(0.9, -0.3 * i);
                return new[] { new C(0.1, 0.05), t, t, new C(-0.05, 0.1) };
            }, SwitchBox);
            cal.PerformCal();
            for (int k = 0; k < 12; k++)
                for (int i = 0; i < N; i++)
                    Near(ch.RFCalCoefficientsTable[(ErrorTerms)k].DataValue[i], SwitchBox(i)[k], $"term {k} point {i}");
        }

        [Fact]
        public void TopShelf_LeastSquaresOverEightStandards_TermsEqualTheErrorBox()
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = new CalFactory(ch).orderCal(CalMethod.TopShelf, CalType.NORMAL_12T, default(NIVNAModel));
            foreach (CalPort p in new[] { CalPort.Port1, CalPort.Port2 })
            {
                bool p1 = p == CalPort.Port1;
                Measure(ch, cal, CalMeasurementType.Open, p, i => p1 ? Refl(1, 0) : Refl(0, 1));
                Measure(ch, cal, CalMeasurementType.Short, p, i => p1 ? Refl(-1, 0) : Refl(0, -1));
                Measure(ch, cal, CalMeasurementType.Load, p, i => Refl(0, 0));
                // Both matched standards are ideal loads like Load.
                Measure(ch, cal, CalMeasurementType.Matched, p, i => Refl(0, 0));
                Measure(ch, cal, CalMeasurementType.Matched2, p, i => Refl(0, 0));
            }
            // three more two-port states of the module, characterized: reflect pairs with no transmission
            var states = new (CalMeasurementType type, string key, C g1, C g2)[]
            {
                (CalMeasurementType.Line1, "TL", C.FromPolarCoordinates(0.5, 0.5), C.FromPolarCoordinates(0.4, -1.0)),
                (CalMeasurementType.Line2, "TLL", C.FromPolarCoordinates(0.7, 2.1), C.FromPolarCoordinates(0.6, 3.5)),
                (CalMeasurementType.Line3, "TLLL", C.FromPolarCoordinates(0.3, -1.7), C.FromPolarCoordinates(0.8, 0.8)),
            };
            foreach (var st in states)
            {
                C[] s = Refl(st.g1, st.g2);
                string[] sp = { "11", "12", "21", "22" };
                for (int k = 0; k < 4; k++)
                {
                    var model = new DoubleComplexVector(N);
                    for (int i = 0; i < N; i++)
                        model[i] = new DoubleComplex(s[k].Real, s[k].Imaginary);
                    // Each state's model is set under its key plus "11", "12", "21" or "22" before
                    // that state is measured.
                    cal.SetCalStandardModelData(st.key + sp[k], model);
                }
                // Each state is handed in on ET12 as a two-port measurement.
                Measure(ch, cal, st.type, CalPort.ET12, i => s);
            }
            // A flush thru completes the set.
            Measure(ch, cal, CalMeasurementType.ASSURTHRU, CalPort.ET12, i => new C[] { 0, 1, 1, 0 });
            cal.PerformCal();
            AssertTerms(ch, 12);
        }
    
        // the example program plays the host on Touchstone files of the standards: the corrected device is the true one
        [Fact]
        public void Example_CorrectsTheDeviceFromTouchstoneFiles()
        {
            // A fresh folder under the temp path, so files from other runs are not read.
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            var freqs = new List<double>();
            for (int i = 0; i < N; i++)
                freqs.Add(1e9 * (i + 1));
            // Writes the raw view, through Box, of a two-port as an .s2p file named after its
            // standard.
            void Write(string name, C[] s)
            {
                var data = new MTS2PData(freqs);
                List<FloatComplex>[] lists = { data.S11, data.S12, data.S21, data.S22 };
                for (int i = 0; i < N; i++)
                {
                    C[] r = Raw(Box(i), s);
                    for (int k = 0; k < 4; k++)
                        lists[k][i] = F(r[k]);
                }
                data.writes2pfile(2, System.IO.Path.Combine(folder, name + ".s2p"));
            }
            // Each file holds one standard on both ports at once. Refl(1,1) is an open on port 1
            // and port 2.
            Write("Open", Refl(1, 1));
            Write("Short", Refl(-1, -1));
            Write("Load", Refl(0, 0));
            Write("ThruTrue", new C[] { 0, 1, 1, 0 });
            Write("dut", Dut);

            // The program must return 0 and write dut_corrected.s2p into the same folder, which is
            // read back below.
            Assert.Equal(0, global::Program.Main(new[] { "SOLT1", folder }));
            var corrected = new MTS2PData(System.IO.Path.Combine(folder, "dut_corrected.s2p"));
            List<FloatComplex>[] got = { corrected.S11, corrected.S12, corrected.S21, corrected.S22 };
            for (int k = 0; k < 4; k++)
                for (int i = 0; i < N; i++)
                    Near(got[k][i], Dut[k], $"S-parameter {k} point {i}");
        }
    }
}
