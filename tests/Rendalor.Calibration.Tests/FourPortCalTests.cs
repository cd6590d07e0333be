using System.Collections.Generic;
using System.Linq;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;
using CenterSpace.NMath.Core;
using MathNet.Numerics.LinearAlgebra;
using Xunit;
using C = System.Numerics.Complex;

namespace Rendalor.Calibration.Tests
{
    public class FourPortCalTests
    {
        internal const int N = 3;
        internal static readonly double[] Freqs = { 1e9, 4e9, 7e9 };

        // OCX indices of the 4-port terms (BaseCal's constants): directivity, source match, load match per port; tracking [receiver, source]
        static readonly int[] ED = { 0, 6, 12, 24 }, ES = { 1, 7, 19, 33 }, EL = { 10, 4, 18, 32 };
        static readonly int[,] ET = { { 2, 9, 15, 25 }, { 3, 8, 16, 27 }, { 13, 14, 17, 29 }, { 26, 28, 30, 31 } };

        // synthetic error box at point i: tracking ET[k,j] = receive(k) * source(j), so ET11 .. ET44 are the reflection trackings
        static C Ed(int p, int i) => new C(0.02 * (p + 1), -0.01 * i);
        static C Es(int p, int i) => new C(0.05 + 0.01 * i, 0.02 * p);
        static C El(int p, int i) => new C(-0.03 * p, 0.04 + 0.01 * i);
        static C Tr(int p, int i) => C.FromPolarCoordinates(0.9 - 0.05 * p, -0.4 * i - 0.1 * p);
        static C Ts(int p, int i) => C.FromPolarCoordinates(1.0 - 0.03 * p, 0.2 * p - 0.3 * i);

        // lrm: an 8-term box (load match = source match, no switch terms), the model LRM/LRX solves
        static C[] Terms(int i, bool lrm = false)
        {
            var e = new C[40];
            for (int p = 0; p < 4; p++)
            {
                e[ED[p]] = Ed(p, i); e[ES[p]] = Es(p, i); e[EL[p]] = lrm ? Es(p, i) : El(p, i);
                for (int j = 0; j < 4; j++)
                    e[ET[p, j]] = Tr(p, i) * Ts(j, i);
            }
            return e;
        }

        // raw 4x4 S-parameters of device s seen through the box: with port j driving, the others end in their load match
        static C[,] Raw(int i, C[,] s, bool lrm)
        {
            C[] e = Terms(i, lrm);
            var S = Matrix<C>.Build.DenseOfArray(s);
            var raw = new C[4, 4];
            for (int j = 0; j < 4; j++)
            {
                var g = Matrix<C>.Build.DenseDiagonal(4, 4, k => k == j ? e[ES[k]] : e[EL[k]]);
                var x = (Matrix<C>.Build.DenseIdentity(4) - S * g).Solve(S.Column(j));
                for (int k = 0; k < 4; k++)
                    raw[k, j] = k == j ? e[ED[j]] + e[ET[j, j]] * x[k] : e[ET[k, j]] * x[k];
            }
            return raw;
        }

        static readonly SparamTableEnum[,] RawTable =
        {
            { SparamTableEnum.S11, SparamTableEnum.S12, SparamTableEnum.S13, SparamTableEnum.S14 },
            { SparamTableEnum.S21, SparamTableEnum.S22, SparamTableEnum.S23, SparamTableEnum.S24 },
            { SparamTableEnum.S31, SparamTableEnum.S32, SparamTableEnum.S33, SparamTableEnum.S34 },
            { SparamTableEnum.S41, SparamTableEnum.S42, SparamTableEnum.S43, SparamTableEnum.S44 },
        };

        // where PerformCorrection leaves the corrected S-parameters
        internal static readonly SparamTableEnum[,] CorrectedTable =
        {
            { SparamTableEnum.P1A1_ED1X, SparamTableEnum.X12_ED1X, SparamTableEnum.P1R3_ED4X, SparamTableEnum.X14_ED4X },
            { SparamTableEnum.X21_ED2X, SparamTableEnum.P2A2_ED2X, SparamTableEnum.P3R2_ED4X, SparamTableEnum.X24_EX12 },
            { SparamTableEnum.P3R1_ED4X, SparamTableEnum.X32_ED4X, SparamTableEnum.P3A3_ED4X, SparamTableEnum.X34_EX12 },
            { SparamTableEnum.X41_EX43, SparamTableEnum.X42_EX43, SparamTableEnum.X43_EX43, SparamTableEnum.P4A2_EX43 },
        };

        internal static InMemoryChannel Channel() => HostChannel.Create(Freqs);

        internal static void Measure(InMemoryChannel ch, System.Func<int, C[,]> s, bool lrm = false)
        {
            for (int i = 0; i < ch.FrequencyList.Count; i++)
            {
                C[,] r = Raw(i, s(i), lrm);
                for (int k = 0; k < 4; k++)
                    for (int j = 0; j < 4; j++)
                        ch.SparamData[RawTable[k, j]].DataBuffer[i] = new FloatComplex((float)r[k, j].Real, (float)r[k, j].Imaginary);
            }
        }

        static C[,] Reflect(System.Func<int, C> g) => new C[,] { { g(0), 0, 0, 0 }, { 0, g(1), 0, 0 }, { 0, 0, g(2), 0 }, { 0, 0, 0, g(3) } };

        static C[,] Thru(int a, int b, C? line = null)
        {
            var s = new C[4, 4];
            s[a, b] = line ?? 1;
            s[b, a] = line ?? 1;
            return s;
        }

        static readonly CalPort[] Pairs = { CalPort.Port12, CalPort.Port13, CalPort.Port14, CalPort.Port23, CalPort.Port24, CalPort.Port34 };
        static readonly int[][] PairPorts = { new[] { 0, 1 }, new[] { 0, 2 }, new[] { 0, 3 }, new[] { 1, 2 }, new[] { 1, 3 }, new[] { 2, 3 } };

        // a reflect standard on all four ports at once; its value from the cal's own model of it ("S", "SS", ...), or given (per port and point)
        static void Reflect(BaseCal cal, InMemoryChannel ch, CalMeasurementType type, string model, C ideal, bool lrm = false, System.Func<int, int, C> at = null)
        {
            FloatComplexVector[] m = Enumerable.Range(1, 4).Select(p => model == null ? null : cal.GetCalStandardModel(model + p)).ToArray();
            Measure(ch, i => Reflect(p => m[p] != null ? new C(m[p][i].Real, m[p][i].Imag) : at?.Invoke(p, i) ?? ideal), lrm);
            for (int p = 0; p < 4; p++)
                cal.CalDataIn(type, (CalPort)p);
        }

        // a flush thru (or a matched line of the given transmission) on each of the given port pairs; the host marks each pair's
        // transmission measurement complete
        static void Thrus(BaseCal cal, InMemoryChannel ch, IEnumerable<int> thrus, CalMeasurementType type = CalMeasurementType.ThruTrue, bool lrm = false, System.Func<int, C> line = null)
        {
            foreach (int t in thrus)
            {
                Measure(ch, i => Thru(PairPorts[t][0], PairPorts[t][1], line?.Invoke(i)), lrm);
                // the thru's second copy, in the recip-ortho buffers (xx, xy, yx, yy); no switch terms (Forward, Reverse stay zero)
                int x = PairPorts[t][0], y = PairPorts[t][1];
                ch.RecipOrthoData[RecipOrthoTableEnum.Fwds21].DataBuffer = new List<FloatComplex>(ch.SparamData[RawTable[x, x]].DataBuffer);
                ch.RecipOrthoData[RecipOrthoTableEnum.Refl23].DataBuffer = new List<FloatComplex>(ch.SparamData[RawTable[x, y]].DataBuffer);
                ch.RecipOrthoData[RecipOrthoTableEnum.Fwds32].DataBuffer = new List<FloatComplex>(ch.SparamData[RawTable[y, x]].DataBuffer);
                ch.RecipOrthoData[RecipOrthoTableEnum.Fwds33].DataBuffer = new List<FloatComplex>(ch.SparamData[RawTable[y, y]].DataBuffer);
                cal.CalDataIn(type, Pairs[t]);
                ch.TrCalibrator.CompletedTransmissions.Add(Pairs[t]);
            }
        }

        // SOLT: load, short and open on every port
        static void SoltStandards(BaseCal cal, InMemoryChannel ch)
        {
            Reflect(cal, ch, CalMeasurementType.Load, null, C.Zero);
            Reflect(cal, ch, CalMeasurementType.Short, null, -C.One);
            Reflect(cal, ch, CalMeasurementType.Open, null, C.One);
        }

        static void Close(C expected, FloatComplex actual, string what, double tol = 2e-3)
        {
            Assert.True(C.Abs(expected - new C(actual.Real, actual.Imag)) < tol, $"{what}: expected {expected}, got ({actual.Real}, {actual.Imag})");
        }

        // the terms of the first ports (all four: the 40)
        static void AssertTerms(InMemoryChannel ch, bool lrm = false, int ports = 4)
        {
            var terms = Enumerable.Range(0, ports).SelectMany(p => new[] { ED[p], ES[p], EL[p] }.Concat(Enumerable.Range(0, ports).Select(j => ET[p, j])));
            for (int i = 0; i < ch.FrequencyList.Count; i++)
            {
                C[] e = Terms(i, lrm);
                foreach (int t in ports == 4 ? Enumerable.Range(0, 40) : terms)
                    Close(e[t], ch.RFCalCoefficientsTable[(ErrorTerms)t].DataValue[i], $"term {t} at point {i}");
            }
        }

        // a mismatched, lossy, non-reciprocal 4-port
        internal static readonly C[,] Dut =
        {
            { new C(0.2, -0.1), new C(0.05, 0.02), new C(0.3, 0.1), new C(-0.02, 0.04) },
            { new C(0.6, -0.4), new C(-0.15, 0.25), new C(0.01, -0.03), new C(0.2, 0.2) },
            { new C(0.1, 0.3), new C(-0.04, 0.01), new C(0.12, 0.05), new C(0.45, -0.1) },
            { new C(0.03, 0.0), new C(0.25, -0.15), new C(0.5, 0.3), new C(-0.3, -0.05) },
        };

        // each class ordered from the factory, calibrated from its standards and its terms checked; lrm: the class solves the 8-term box
        internal static BaseCal Calibrated(InMemoryChannel ch, CalMethod method)
        {
            bool lrm = method == CalMethod.LRM1;
            // LRX4: an LRM on each of the two port pairs the host names (1-4 and 2-3), the rest from one connecting thru (1-3)
            BaseCal cal = lrm ? Lrx4(ch, CalType.LRX4PCal, CalPort.Port14) : new CalFactory(ch).orderCal(method, CalType.FULL_2_PORT_2_RECEIVER_SIX_TERM, default(NIVNAModel));
            if (!lrm)
                cal.ErrorModel = CalType.FullTwoPort;
            switch (method)
            {
                case CalMethod.SOLT1:
                    SoltStandards(cal, ch);
                    Thrus(cal, ch, Enumerable.Range(0, 6));
                    break;
                case CalMethod.SSLT1:
                    for (int p = 0; p < 4; p++)
                        cal.CalKitDataIn(StdType.Short2, StdParam.Delay, (CalPort)p, 0.01 * (p + 1));
                    Reflect(cal, ch, CalMeasurementType.Load, null, C.Zero);
                    Reflect(cal, ch, CalMeasurementType.Short, "S", 0);
                    Reflect(cal, ch, CalMeasurementType.SlidingShort, "SS", 0);
                    Thrus(cal, ch, Enumerable.Range(0, 6));
                    break;
                case CalMethod.TopShelf:
                    // a least-squares fit over load, open, short and two more loads
                    foreach (CalPort pair in Pairs)
                        cal.CalKitDataIn(StdType.ThruRecip, StdParam.Delay, pair, 0.0);   // the kit's flush thrus
                    SoltStandards(cal, ch);
                    for (int p = 1; p <= 4; p++)
                    {
                        // the two extra loads are characterized mismatched loads
                        cal.SetCalStandardModelData("LL" + p, new DoubleComplexVector(new DoubleVector(N, 0.3), new DoubleVector(N, 0.2)));
                        cal.SetCalStandardModelData("LLL" + p, new DoubleComplexVector(new DoubleVector(N, -0.2), new DoubleVector(N, 0.1 * p)));
                    }
                    Reflect(cal, ch, CalMeasurementType.Matched, "LL", 0);
                    Reflect(cal, ch, CalMeasurementType.Matched2, "LLL", 0);
                    Thrus(cal, ch, Enumerable.Range(0, 6));
                    break;
                case CalMethod.LRM1:
                    foreach (CalPort pair in new[] { CalPort.Port14, CalPort.Port23, CalPort.Port13 })
                        cal.addPortMethod(pair, CalMethod.Normal_LRM);
                    Reflect(cal, ch, CalMeasurementType.Load, null, C.Zero, true);
                    Reflect(cal, ch, CalMeasurementType.Short, null, -C.One, true);
                    Thrus(cal, ch, new[] { 2, 3 }, CalMeasurementType.THRU1, true);
                    Thrus(cal, ch, new[] { 1 }, CalMeasurementType.TRUETHRU, true);
                    break;
            }
            cal.PerformCal();
            AssertTerms(ch, lrm);
            return cal;
        }

        static void AssertCorrected(InMemoryChannel ch, int[] ports)
        {
            for (int i = 0; i < N; i++)
                foreach (int k in ports)
                    foreach (int j in ports)
                        Close(Dut[k, j], ch.SparamData[CorrectedTable[k, j]].DataBuffer[i], $"S{k + 1}{j + 1} at point {i}");
        }

        // the 40-term correction of a four-port, then the 24-term (three-port) one of the ports the host names: 1, 2, 4 (port 3 not connected)
        [Theory]
        [InlineData(CalMethod.SOLT1, typeof(CalSOLT4))]
        [InlineData(CalMethod.SSLT1, typeof(CalSSLT4))]
        [InlineData(CalMethod.TopShelf, typeof(CalTopShelf4))]
        [InlineData(CalMethod.LRM1, typeof(CalLRX4))]
        public void FourPortCalCorrectsWithFortyAndTwentyFourTerms(CalMethod method, System.Type type)
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = Calibrated(ch, method);
            Assert.IsType(type, cal);
            bool lrm = method == CalMethod.LRM1;
            if (lrm)
                Assert.Throws<CalException>(() => cal.ErrorModel = CalType.SOLT);   // a model LRX does not solve is refused

            cal.ErrorModel = CalType.E12TL_FULL;
            Measure(ch, i => Dut, lrm);
            cal.PerformCorrection();
            AssertCorrected(ch, new[] { 0, 1, 2, 3 });

            int[] ports = { 0, 1, 3 };
            var dut3 = new C[4, 4];
            foreach (int k in ports)
                foreach (int j in ports)
                    dut3[k, j] = Dut[k, j];
            cal.ErrorModel = CalType.TRL;
            ch.TrCalibrator.ExistingCal.PortSelection = CalPort.TRL_P124;
            Measure(ch, i => dut3, lrm);
            cal.PerformCorrection();
            AssertCorrected(ch, ports);
        }

        // the flex correction with only the single-parameter keys: each transmission entry is its raw value over its own path's tracking
        [Theory]
        [InlineData(CalMethod.SOLT1)]
        [InlineData(CalMethod.LRM1)]
        public void SingleParameterTransmissionsTakeTheirOwnPathsTracking(CalMethod method)
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = Calibrated(ch, method);
            bool lrm = method == CalMethod.LRM1;
            Measure(ch, i => Dut, lrm);
            var selection = new Dictionary<ResponseEnum, bool>();
            for (var r = ResponseEnum.S11; r <= ResponseEnum.S44; r++)
                selection[r] = false;
            for (var r = ResponseEnum.Trans_Freq_Response_2_1; r <= ResponseEnum.P1_Port; r++)
                if (r != ResponseEnum.P3_One_Port && r != ResponseEnum.P4_One_Port)
                    selection[r] = true;
            cal.PerformFlexCorrection(selection);

            for (int i = 0; i < N; i++)
                for (int k = 0; k < 4; k++)
                    for (int j = 0; j < 4; j++)
                        if (k != j)
                            Close(Raw(i, Dut, lrm)[k, j] / Terms(i, lrm)[ET[k, j]], ch.SparamData[CorrectedTable[k, j]].DataBuffer[i], $"S{k + 1}{j + 1} at point {i}");
        }

        // a host's direct calls, pair by pair: the pair's 12-term correction of a two-port on it, then each of its ports' one-port correction of a reflect
        [Fact]
        public void Solt4DirectPairAndPortCorrectionsTakeTheNamedPair()
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = Calibrated(ch, CalMethod.SOLT1);
            C gamma = new C(0.3, -0.2);
            System.Action<int, int, C[,]> raw = (k, j, s) => cal.DataIn($"S{k + 1}{j + 1}R", Enumerable.Range(0, N).Select(i => Raw(i, s, false)[k, j]).Select(c => new FloatComplex((float)c.Real, (float)c.Imaginary)).ToList());
            for (int t = 0; t < 6; t++)
            {
                int[] xy = PairPorts[t];
                var device = new C[4, 4];
                foreach (int k in xy)
                    foreach (int j in xy)
                        device[k, j] = Dut[k, j];
                foreach (int k in xy)
                    foreach (int j in xy)
                        raw(k, j, device);
                cal.DJCorrection(Pairs[t]);
                for (int i = 0; i < N; i++)
                    foreach (int k in xy)
                        foreach (int j in xy)
                            Close(device[k, j], cal.DataListOut($"S{k + 1}{j + 1}C")[i], $"pair {t}: S{k + 1}{j + 1} at point {i}");

                foreach (int p in xy)
                {
                    raw(p, p, Reflect(q => gamma));
                    cal.DJ1PCorrection(p + 1, Pairs[t]);
                    for (int i = 0; i < N; i++)
                        Close(gamma, cal.DataListOut($"S{p + 1}{p + 1}C")[i], $"pair {t}: port {p + 1} at point {i}");
                }
            }
        }

        // a thru update on a 50 mm line on 1-4 (the host naming every pair, PORT_1234) through cables that moved, so that the line now
        // reads g times its model: the 1-4 trackings follow it (times g), and the load matches of ports 1 and 4 (times g^2); 36 terms stay
        [Fact]
        public void Lrx4ThruUpdateFollowsTheNewThruOnAllFortyTerms()
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = Calibrated(ch, CalMethod.LRM1);
            C g = C.FromPolarCoordinates(0.95, -0.6);
            cal.CalKitDataIn(StdType.ThruRecip, StdParam.Delay, CalPort.Port14, 0.05);
            ch.TrCalibrator.CompletedTransmissions.Clear();
            Thrus(cal, ch, new[] { 2 }, CalMeasurementType.THRU1, true, i => g * C.Exp(-C.ImaginaryOne * 2 * System.Math.PI * Freqs[i] * 0.05 / 299792458.0));
            cal.ErrorModel = CalType.LRXQUAD;
            cal.CalPort = CalPort.PORT_1234;
            cal.PerformThruUpdate();

            for (int i = 0; i < N; i++)
            {
                C[] e = Terms(i, true);
                e[ET[0, 3]] *= g;
                e[ET[3, 0]] *= g;
                e[EL[0]] *= g * g;
                e[EL[3]] *= g * g;
                for (int t = 0; t < 40; t++)
                    Close(e[t], ch.RFCalCoefficientsTable[(ErrorTerms)t].DataValue[i], $"term {t} at point {i}", 1e-5);
            }
        }

        // the assurance two-port on ports 1-2, corrected with the pair's terms, against its model
        [Theory]
        [InlineData(1.0, CalStatus.OK)]
        [InlineData(0.8, CalStatus.Err_InvalidDevice12TAssurance)]   // its transmission well below its model's
        public void Solt4AssurancePassesOnlyWhenTheDeviceAgreesWithItsModel(double s21Scale, CalStatus expected)
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = Calibrated(ch, CalMethod.SOLT1);
            ch.TrCalibrator.TwoPortCalSubSet[CalNum.Second] = new CalSubSet { PortSelection = CalPort.Port12 };

            var device = new C[4, 4];
            for (int k = 0; k < 2; k++)
                for (int j = 0; j < 2; j++)
                    device[k, j] = Dut[k, j] * (k == 1 && j == 0 ? s21Scale : 1);
            Measure(ch, i => device);
            cal.CalDataIn(CalMeasurementType.ASSURREFLECT, CalPort.Port12);
            for (int k = 0; k < 2; k++)
                for (int j = 0; j < 2; j++)
                {
                    var model = new DoubleComplexVector(N);
                    for (int i = 0; i < N; i++)
                        model[i] = new DoubleComplex(Dut[k, j].Real, Dut[k, j].Imaginary);
                    cal.SetCalStandardModelData($"ASSUR{k + 1}{j + 1}", model);
                }

            Assert.Equal(expected, cal.PerformAssurance());
        }

        // the reflection assurance on ports 1 and 2 together (Refl_2P2), against the assurance models (SOLR): loads on both ports,
        // port 1's model a mismatch, port 2's a load; port 1's failure is reported though port 2 passes
        [Fact]
        public void Solt4ReflectionAssuranceOnBothPortsReportsAPortOneFailure()
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = Calibrated(ch, CalMethod.SOLT1);
            cal.ErrorModel = CalType.Refl_2P2;
            cal.calMethod = CalMethod.SOLR;
            Measure(ch, i => Reflect(p => C.Zero));
            cal.CalDataIn(CalMeasurementType.ASSURREFLECT, CalPort.Port12);
            cal.SetCalStandardModelData("ASSUR11", new DoubleComplexVector(new DoubleVector(N, 0.5), new DoubleVector(N, 0)));
            cal.SetCalStandardModelData("ASSUR22", new DoubleComplexVector(N));
            Assert.Equal(CalStatus.Err_InvalidDevice1PortAssuranceS11, cal.PerformAssurance());
        }

        // the factory cal of ports 1-2 (translated frequency): each tracking is the flush thru's transmission as measured
        [Fact]
        public void Solt4FactoryCalTakesTheForwardAndReverseTrackingFromTheThru()
        {
            InMemoryChannel ch = Channel();
            ch.FactoryRFCalCoefficientsTable.FrequencyList = Freqs.ToList();
            BaseCal cal = new CalFactory(ch).orderCal(CalMethod.SOLT1, CalType.FULL_2_PORT_2_RECEIVER_SIX_TERM, default(NIVNAModel));
            cal.ErrorModel = CalType.FullTwoPort;
            SoltStandards(cal, ch);
            Thrus(cal, ch, new[] { 0 });
            cal.CalPort = CalPort.Port12;
            cal.PerformFactoryCal();

            for (int i = 0; i < N; i++)
            {
                C[,] thru = Raw(i, Thru(0, 1), false);
                Close(thru[1, 0], ch.FactoryRFCalCoefficientsTable[(ErrorTerms)ET[1, 0]].DataValue[i], $"forward tracking at point {i}");
                Close(thru[0, 1], ch.FactoryRFCalCoefficientsTable[(ErrorTerms)ET[0, 1]].DataValue[i], $"reverse tracking at point {i}");
            }
        }

        // LRX4 ordered from the factory computing the given model, the host's two LRX sub-sets keyed on pairs a and b
        static BaseCal Lrx4(InMemoryChannel ch, CalType model, CalPort a, CalPort b = CalPort.Port23)
        {
            ch.TrCalibrator.LRXParams.LRXSubSetCollections.SubSets[CalNum.CalA] = new CalSubSet { PortSelection = a };
            ch.TrCalibrator.LRXParams.LRXSubSetCollections.SubSets[CalNum.CalB] = new CalSubSet { PortSelection = b };
            BaseCal cal = new CalFactory(ch).orderCal(CalMethod.LRM1, CalType.FULL_2_PORT_2_RECEIVER_SIX_TERM, default(NIVNAModel));
            cal.ErrorModel = model;
            return cal;
        }

        // the two-step ALRM (PerformCal_Part_1, then _2) on pairs 1-3 and 2-4, joined by a thru on 1-4: loads of 50 ohm + jwL (6 pH on
        // ports 1 and 3, 3 pH on 2 and 4), the kit's opens lossless offsets (0.1 and 0.06 mm), ideal shorts, 12 points over 20-60 GHz
        [Fact]
        public void Lrx4TwoStepAlrmFindsEachLoadInductanceAndAllFortyTerms()
        {
            double[] f = Enumerable.Range(0, 12).Select(k => 20e9 + k * 40e9 / 11).ToArray();
            InMemoryChannel ch = HostChannel.Create(f);
            BaseCal cal = Lrx4(ch, CalType.LRX4PCal, CalPort.Port13, CalPort.Port24);
            System.Func<int, double> l = p => p % 2 == 0 ? 6e-12 : 3e-12;
            for (int p = 0; p < 4; p++)
                cal.CalKitDataIn(StdType.Open, StdParam.Delay, (CalPort)p, p % 2 == 0 ? 1e-4 : 6e-5);
            Reflect(cal, ch, CalMeasurementType.Load, null, 0, true, (p, i) => new C(0, 2 * System.Math.PI * f[i] * l(p)) / new C(100, 2 * System.Math.PI * f[i] * l(p)));
            Reflect(cal, ch, CalMeasurementType.Open, "O", 0, true);
            Reflect(cal, ch, CalMeasurementType.Short, null, -C.One, true);
            Thrus(cal, ch, new[] { 1, 4 }, CalMeasurementType.THRU1, true);
            Thrus(cal, ch, new[] { 2 }, CalMeasurementType.TRUETHRU, true);
            foreach (CalPort pair in new[] { CalPort.Port13, CalPort.Port24, CalPort.Port14 })
                cal.addPortMethod(pair, CalMethod.ThreePort_LRM);
            cal.PerformCal_Part_1();
            cal.PerformCal_Part_2();

            AssertTerms(ch, true);
            for (int p = 0; p < 4; p++)
                Assert.Equal(l(p), cal.ALRM_LoadInductance((CalPort)p), 15);
        }

        // the three-port cals of ports 1-3, each from its LRMs: the singleton (an LRM on 2-3; port 1 from its short and a 20 ps line thru on
        // 1-2), and two LRLs (1-3, then 2-3, the second pair the host names for it); the 18 three-port terms
        [Theory]
        [InlineData(LRXThreePortCalType.Singleton)]
        [InlineData(LRXThreePortCalType.TwoLRL)]
        public void Lrx3PortCalsGiveTheThreePortTerms(LRXThreePortCalType type)
        {
            InMemoryChannel ch = Channel();
            bool single = type == LRXThreePortCalType.Singleton;
            var sets = ch.TrCalibrator.LRXParams.LRXSubSetCollections;
            sets.ThreePortCalType = type;
            sets.ThreePortSingleEndedPort = CalPort.Port1;
            sets.ThreePortSingletonThruPort = CalPort.Port12;
            sets.CalBPortForThreePortTwoLRL = CalPort.Port23;
            BaseCal cal = Lrx4(ch, CalType.LRX3PCal, single ? CalPort.Port23 : CalPort.Port13);
            cal.CalKitDataIn(StdType.ThruRecip, StdParam.Delay, CalPort.Port12, 20e-12 * 299792458.0);
            Reflect(cal, ch, CalMeasurementType.Load, null, C.Zero, true);
            Reflect(cal, ch, CalMeasurementType.Short, null, -C.One, true);
            Thrus(cal, ch, single ? new[] { 3 } : new[] { 1, 3 }, CalMeasurementType.THRU1, true);
            if (single)
                Thrus(cal, ch, new[] { 0 }, CalMeasurementType.ThruTrue, true, i => C.Exp(-C.ImaginaryOne * 2 * System.Math.PI * Freqs[i] * 20e-12));
            foreach (CalPort pair in new[] { CalPort.Port13, CalPort.Port23 })
                cal.addPortMethod(pair, CalMethod.Normal_LRM);
            cal.PerformCal();

            AssertTerms(ch, true, 3);
        }

        // fewer thrus than pairs: the unmeasured trackings come from ET_xy = ET_xc * ET_cy / ET_cc, in one pass (star) or two (chain)
        [Theory]
        [InlineData(new[] { 0, 1, 2 })]
        [InlineData(new[] { 0, 3, 5 })]
        public void Solt4DerivesTheUnmeasuredPairs(int[] thrus)
        {
            InMemoryChannel ch = Channel();
            BaseCal cal = new CalFactory(ch).orderCal(CalMethod.SOLT1, CalType.FULL_2_PORT_2_RECEIVER_SIX_TERM, default(NIVNAModel));
            cal.ErrorModel = CalType.FullTwoPort;
            SoltStandards(cal, ch);
            Thrus(cal, ch, thrus);
            cal.PerformCal();
            AssertTerms(ch);
        }
    }
}
