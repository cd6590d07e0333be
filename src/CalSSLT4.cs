/*
 * Holds four-port calibration data as 60 per-frequency standard slots and turns the measured
 * reflection standards of each port into one-port error terms. Every init overload fixes NPorts at
 * 4, sets the point count and frequencies, and calls initCommon. initCommon assigns the slot
 * indices and resets the thru and sliding-load settings. initCommon2 slices the raw standards out
 * of m_AllData, so m_AllData must be filled before it runs; it then builds the standard models and
 * registers each slot's vector by name. Perform1PCal, Perform1PMatrixCal and Perform1PResponseCal
 * read measured vectors from sData and the matching models, and write their results into vectors
 * taken from OCX at positions chosen per port.
 */
using System;
using System.Collections.Generic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    /// <summary>
    /// Class derived from CalSOLT4, used to store and work with NPorts*NPoints complex frequency data.
    /// </summary>
    [Serializable]
    internal class CalSSLT4 : CalSOLT4
    {
        /// <summary>
        /// Keeps the last exception caught while solving the 3x3 system in Perform1PMatrixCal, so
        /// one failed point does not stop the loop over the remaining points.
        /// </summary>
        private Exception exx;

        /// <summary>
        /// Slot indices of the second short for ports 1 to 4. initCommon sets them to 4 through 7,
        /// and sData, the SS1..SS4 keys and Perform1PCal all reach that short through them.
        /// </summary>
        protected int SS1;
        protected int SS2;
        protected int SS3;
        protected int SS4;

        /// <summary>
        /// Slot indices of the third short for ports 1 to 4, set to 56 through 59 in initCommon.
        /// Perform1PMatrixCal uses them as the first standard for a TRL cal kit, and
        /// Perform1PResponseCal uses them as one of its candidate references.
        /// </summary>
        protected int SSS1;
        protected int SSS2;
        protected int SSS3;
        protected int SSS4;

        /// <summary>
        /// constructor - all valid data fields are instantiated here
        /// </summary>
        /// <param name="niVNAModel">MT Model enumeration</param>
        public CalSSLT4(AC_MiddleTierPublic.MTEnum.NIVNAModel niVNAModel)
            : base(niVNAModel)
        {
            System.Diagnostics.Trace.WriteLine("SSLT4 Cal constructor");
            // The base constructor runs first, so clearing StandardsKeynames here leaves this
            // class with no inherited standard names.
            StandardsKeynames.Clear();
        }

        /// <summary>
        /// Overloaded initialization method to initialize the object state so that it may be used.
        /// </summary>
        /// <param name="npts">number of frequency points</param>
        /// <param name="nPorts">number of nPorts</param>
        public override void init(int npts, int nPorts)
        {
            NPoints = npts;
            NAppPoints = npts;
            // The port count is fixed at 4 whatever nPorts is passed, because the slot layout in
            // initCommon and the per-port OCX positions only cover four ports.
            NPorts = 4;
            // Data and frequencies are dropped here. m_Freq stays null until something supplies
            // frequencies, unlike the channel overload, which calls DataIn.
            m_AllData = null;
            m_Freq = null;

            initCommon(npts);
        }

        /// <summary>
        /// overloaded initialization method to initialize the object state so that it may be used.
        /// </summary>
        /// <param name="npts">number of frequency points</param>
        public override void init(int npts)
        {
            // Same setup as the overload above, without a port argument; no frequencies are
            // stored.
            NPoints = npts;
            NAppPoints = npts;
            NPorts = 4;
            m_AllData = null;
            m_Freq = null;

            initCommon(npts);
        }

        /// <summary>
        /// overloaded initialization method to initialize the object state so that it may be used
        /// </summary>
        /// <param name="channelAccessPoint">Reference to channel where we can get the frequency list and the number of points</param>
        public override void init(AC_MiddleTierPublic.IChannelAccessPoint channelAccessPoint)
        {
            // The application point count is read first. CW mode below can shrink NPoints to 1,
            // while NAppPoints keeps the application count.
            NPoints = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
            NAppPoints = NPoints;
            NPorts = 4;
            m_AllData = null;
            double[] tfreq = null;

            ChannelAccessPoint = channelAccessPoint;

            // CW mode gives a single point at the CW frequency. A power sweep gives NPoints copies
            // of the one frequency at PwrSwpFreqIndex. Otherwise point i takes
            // FrequencyList[FrequencyIndexes[i]], so FrequencyIndexes needs at least NPoints
            // entries.
            if (channelAccessPoint.CwMode.IsCwOn == true) //CW mode on
            {
                NPoints = 1;
                tfreq = new double[NPoints];
                for (int j = 0; j < NPoints; j++)
                {
                    tfreq[j] = channelAccessPoint.CwMode.CwFrequency;
                }
            }
            else
            {
                tfreq = new double[NPoints];
                if (channelAccessPoint.ActiveSweepType == AC_MiddleTierPublic.MTEnum.SweepTypeEnum.PowerSweep)
                {
                    for (int i = 0; i < NPoints; i++)
                    {
                        tfreq[i] = channelAccessPoint.FrequencyList[channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex];
                    }
                }
                else
                {
                    for (int i = 0; i < NPoints; i++)
                    {
                        tfreq[i] = channelAccessPoint.FrequencyList[channelAccessPoint.FrequencyIndexes[i]];
                    }
                }
            }

            // DataIn receives tfreq only after initCommon has set up state for the final NPoints,
            // which is 1 in the CW case.
            m_Freq = null;
            this.initCommon(NPoints);
            DataIn("FREQ", tfreq);
        }

        /// <summary>
        /// Initialize (or reinitialize) state of the data
        /// Object uses same private array for misc data, single port  and multiple port data.
        /// It is assumed that array will always be NStandard(60)*num_frequency_pts. This will be used mostly
        /// for single port calibration processing.
        /// </summary>
        /// <param name="npts">number of points for frequency</param>
        protected override void initCommon(int npts)
        {
            // Sixty slots, numbered 0 to 59: loads 0-3, second shorts 4-7, shorts 8-11, thru
            // groups 12-35, isolations 36-47, self-thrus 48-55 and third shorts 56-59. Each index
            // must stay unique and below NStandards.
            NStandards = 60;
            L1 = 0;
            L2 = 1;
            L3 = 2;
            L4 = 3;

            SS1 = 4;
            SS2 = 5;
            SS3 = 6;
            SS4 = 7;

            S1 = 8;
            S2 = 9;
            S3 = 10;
            S4 = 11;

            // thru's
            T11 = 12;
            T12 = 13;
            T21 = 14;
            T22 = 15;

            // Thru slots come in blocks of four per port pair, in the order 1-2, 1-3, 1-4, 2-3,
            // 2-4, 3-4. setupStandardsModels creates the thru models in this same order.
            T1311 = 16;
            T13 = 17;
            T31 = 18;
            T1333 = 19;

            T1411 = 20;
            T14 = 21;
            T41 = 22;
            T1444 = 23;

            T2322 = 24;
            T23 = 25;
            T32 = 26;
            T2333 = 27;

            T2422 = 28;
            T24 = 29;
            T42 = 30;
            T2444 = 31;

            T3433 = 32;
            T34 = 33;
            T43 = 34;
            T3444 = 35;

            // isolation's
            X21 = 36;
            // Isolation slots hold one entry per direction of each pair, for example 37 for X12
            // and 36 for X21. initCommon2 registers them by name, but setupStandardsModels creates
            // no model for them.
            X12 = 37;
            X31 = 38;
            X13 = 39;

            X41 = 40;
            X14 = 41;
            X32 = 42;
            X23 = 43;

            X42 = 44;
            X24 = 45;
            X43 = 46;
            X34 = 47;

            // self-thru's
            T13A1B1 = 48;
            // Self-thru slots are likewise registered in initCommon2 without a matching model.
            T24A2B2 = 49;
            T13A3B3 = 50;
            T24A4B4 = 51;

            T14A1B1 = 52;
            T23A2B2 = 53;
            T23A3B3 = 54;
            T14A4B4 = 55;

            // The third shorts take the last four slots, so the highest index, 59, equals
            // NStandards - 1.
            SSS1 = 56;
            SSS2 = 57;
            SSS3 = 58;
            SSS4 = 59;

            // base.setupData runs only after NStandards and every slot index have been assigned.
            base.setupData();

            Rotate_init();

            // Each initCommon call creates fresh 4x4 and 3x3 complex matrices, replacing any left
            // from a previous setup.
            ADET = new FloatComplexMatrix(4, 4);
            ADET1 = new FloatComplexMatrix(3, 3);

            // set up thru length default settings
            myThruPorts.Clear();
            myThruLength.Clear();
            myThruLength.Add(AC_MiddleTierPublic.MTEnum.CalPort.P12T, 0.0);
            myThruLength.Add(AC_MiddleTierPublic.MTEnum.CalPort.P13T, 0.0);
            myThruLength.Add(AC_MiddleTierPublic.MTEnum.CalPort.P14T, 0.0);
            myThruLength.Add(AC_MiddleTierPublic.MTEnum.CalPort.P23T, 0.0);
            myThruLength.Add(AC_MiddleTierPublic.MTEnum.CalPort.P24T, 0.0);
            myThruLength.Add(AC_MiddleTierPublic.MTEnum.CalPort.P34T, 0.0);

            myCalPorts.Clear();
            myCalTypes.Clear();

            // Every port pair starts marked as not a true thru.
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.P12T, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.P13T, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.P14T, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.P23T, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.P24T, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.P34T, false);

            // Sliding load is off on all four ports, so Perform1PCal takes the fixed-load path
            // until setSlidingLoad changes a port.
            setSlidingLoad(AC_MiddleTierPublic.MTEnum.CalPort.P1, false);
            setSlidingLoad(AC_MiddleTierPublic.MTEnum.CalPort.P2, false);
            setSlidingLoad(AC_MiddleTierPublic.MTEnum.CalPort.P3, false);
            setSlidingLoad(AC_MiddleTierPublic.MTEnum.CalPort.P4, false);

        }

        /// <summary>
        /// Overloaded initialization public method
        /// </summary>
        /// <param name="npts"></param>
        protected override void initCommon2(int npts)
        {

            // The raw standards are the first NStandards*npts values of m_AllData. Range is
            // inclusive at both ends, so for npts = 201 it covers 0 to 12059, which is 12060
            // values, and m_AllData must hold at least that many.
            m_RawCalStand = m_AllData[new Range(0, (NStandards * npts) - 1)];

            // setupStandardsModels adds its own keys to ModelHashTable. m_HashTable, filled below,
            // maps the same names to the measured vectors.
            setupStandardsModels();

            // fill with actual returned standards
            m_HashTable.Add("L1", sData[L1]);
            // The names match the model keys, for example L1 here and L1 in ModelHashTable, so one
            // name addresses both a measured vector and its model.
            m_HashTable.Add("L2", sData[L2]);
            m_HashTable.Add("L3", sData[L3]);
            m_HashTable.Add("L4", sData[L4]);

            m_HashTable.Add("SSS1", sData[SSS1]);
            m_HashTable.Add("SSS2", sData[SSS2]);
            m_HashTable.Add("SSS3", sData[SSS3]);
            m_HashTable.Add("SSS4", sData[SSS4]);

            m_HashTable.Add("SS1", sData[SS1]);
            m_HashTable.Add("SS2", sData[SS2]);
            m_HashTable.Add("SS3", sData[SS3]);
            m_HashTable.Add("SS4", sData[SS4]);

            m_HashTable.Add("S1", sData[S1]);
            m_HashTable.Add("S2", sData[S2]);
            m_HashTable.Add("S3", sData[S3]);
            m_HashTable.Add("S4", sData[S4]);

            m_HashTable.Add("T11", sData[T11]);
            m_HashTable.Add("T12", sData[T12]);
            m_HashTable.Add("T21", sData[T21]);
            m_HashTable.Add("T22", sData[T22]);

            m_HashTable.Add("X21", sData[X21]);
            m_HashTable.Add("X12", sData[X12]);

            m_HashTable.Add("T1311", sData[T1311]);
            m_HashTable.Add("T13", sData[T13]);
            m_HashTable.Add("T31", sData[T31]);
            m_HashTable.Add("T1333", sData[T1333]);

            m_HashTable.Add("X31", sData[X31]);
            m_HashTable.Add("X13", sData[X13]);

            m_HashTable.Add("T1411", sData[T1411]);
            m_HashTable.Add("T14", sData[T14]);
            m_HashTable.Add("T41", sData[T41]);
            m_HashTable.Add("T1444", sData[T1444]);

            m_HashTable.Add("X41", sData[X41]);
            m_HashTable.Add("X14", sData[X14]);

            m_HashTable.Add("T2322", sData[T2322]);
            m_HashTable.Add("T23", sData[T23]);
            m_HashTable.Add("T32", sData[T32]);
            m_HashTable.Add("T2333", sData[T2333]);

            m_HashTable.Add("X32", sData[X32]);
            m_HashTable.Add("X23", sData[X23]);

            m_HashTable.Add("T2422", sData[T2422]);
            m_HashTable.Add("T24", sData[T24]);
            m_HashTable.Add("T42", sData[T42]);
            m_HashTable.Add("T2444", sData[T2444]);

            m_HashTable.Add("X42", sData[X42]);
            m_HashTable.Add("X24", sData[X24]);

            m_HashTable.Add("T3433", sData[T3433]);
            m_HashTable.Add("T34", sData[T34]);
            m_HashTable.Add("T43", sData[T43]);
            m_HashTable.Add("T3444", sData[T3444]);

            m_HashTable.Add("X43", sData[X43]);
            m_HashTable.Add("X34", sData[X34]);

            m_HashTable.Add("T13A1B1", sData[T13A1B1]);
            m_HashTable.Add("T24A2B2", sData[T24A2B2]);
            m_HashTable.Add("T13A3B3", sData[T13A3B3]);
            m_HashTable.Add("T24A4B4", sData[T24A4B4]);

            m_HashTable.Add("T14A1B1", sData[T14A1B1]);
            m_HashTable.Add("T23A2B2", sData[T23A2B2]);
            m_HashTable.Add("T23A3B3", sData[T23A3B3]);
            m_HashTable.Add("T14A4B4", sData[T14A4B4]);

            // The ASSUR entries use indices that initCommon does not assign, so they come from the
            // base class setup.
            m_HashTable.Add("ASSUR11", sData[ASSUR11]);
            m_HashTable.Add("ASSUR12", sData[ASSUR12]);
            m_HashTable.Add("ASSUR21", sData[ASSUR21]);
            m_HashTable.Add("ASSUR22", sData[ASSUR22]);
        }

        /// <summary>
        /// Overloaded public initialization method
        /// </summary>
        public override void init(double[] inFreq, int nPts, double refImp, double tLength, FloatComplexVector allData)
        {
            // allData is split into blocks of nPts values: blocks 0-11 become m_AllData, blocks
            // 12-15 m_RawS and blocks 16-19 m_CorrS. For nPts = 201 the ranges are 0-2411,
            // 2412-3215 and 3216-4019, so allData needs at least 20*nPts values.
            this.NPoints = nPts;
            NAppPoints = nPts;
            int from = 0;
            int to = 12;
            m_AllData = allData[new Range(from * this.NPoints, to * this.NPoints - 1)];
            from = 12;
            to = 16;
            m_RawS = allData[new Range(from * this.NPoints, to * this.NPoints - 1)];
            from = 16;
            to = 20;
            m_CorrS = allData[new Range(from * this.NPoints, to * this.NPoints - 1)];
            m_Freq = new List<double>();
            // copy frequencies into private list
            for (int i = 0; i < inFreq.Length; i++)
            {
                // inFreq is copied element by element into a new list; its length is not compared
                // with nPts.
                m_Freq.Add(inFreq[i]);
            }
            // ThruLength and RefImpedance are set before initCommon, which then resets the
            // per-pair lengths in myThruLength to 0.0.
            this.ThruLength = tLength;
            this.RefImpedance = refImp;
            this.NPorts = 4;

            initCommon(nPts);
            // DataIn runs after initCommon, so the frequencies reach state that has already been
            // set up for nPts points.
            DataIn("FREQ", inFreq);
            return;
        }

        //*******************************************************************************************
        //*******************************************************************************************
        /// <summary>
        /// Solves for the one port error terms using two offset shorts and a load (fixed or sliding)
        /// </summary>
        protected override void Perform1PCal(int port)
        {
            GetCalStandardModelParam("L" + port.ToString(), "LOADIND");
            // tmp is true when the port's load model is marked as characterized, which forces the
            // matrix solution below.
            bool tmp = GetCalStandardModelCharacterized("L" + port.ToString());

            //Create temporary vector for computation - 
            FloatComplexVector aa = new FloatComplexVector(NPoints);
            FloatComplexVector ba = new FloatComplexVector(NPoints);
            FloatComplexVector tem = new FloatComplexVector(NPoints);
            FloatComplexVector em = new FloatComplexVector(NPoints);

            // Port 1 vectors are the defaults, so any port number other than 2, 3 or 4 is solved
            // with port 1 data. ed_a, ed_b and ex are the OCX vectors that receive the results,
            // element by element.
            FloatComplexVector length = sData[L1];
            FloatComplexVector ss = sData[SS1];
            FloatComplexVector s = sData[S1];
            FloatComplexVector ed_a = OCX[0];
            FloatComplexVector ed_b = OCX[1];
            FloatComplexVector ex = OCX[2];

            if (port == 2)
            {
                length = sData[L2];
                ss = sData[SS2];
                s = sData[S2];
                ed_a = OCX[6];
                ed_b = OCX[7];
                ex = OCX[8];
            }
            else if (port == 3)
            {
                length = sData[L3];
                ss = sData[SS3];
                s = sData[S3];
                ed_a = OCX[12];
                ed_b = OCX[19];
                ex = OCX[17];
            }
            else if (port == 4)
            {
                length = sData[L4];
                ss = sData[SS4];
                s = sData[S4];
                ed_a = OCX[24];
                ed_b = OCX[33];
                ex = OCX[31];
            }

            // pp and qq are the modeled reflection coefficients of the two shorts S and SS.
            FloatComplexVector pp = GetCalStandardModel("S" + port.ToString());
            FloatComplexVector qq = GetCalStandardModel("SS" + port.ToString());

            // In this branch the directivity term ed_a comes from the sliding-load result,
            // converted element by element from double to float precision.
            if (getSlidingLoad(port) == true)
            {
                DoubleComplexVector tem4 = ComputeEDX_SL(port);
                for (int i = 0; i < NPoints; i++)
                {
                    ed_a[i] = new FloatComplex(tem4[i].Real, tem4[i].Imag);
                }
            }
            else
            {
                //Check if M contains 0 for ND
                bool mterms = testLoadParamsZero(port);

                // The matrix solution replaces the closed form when testLoadParamsZero returns
                // false, when the load model is characterized, or when the cal method is a TRL cal
                // kit; it solves all three terms, and this method then returns. Otherwise the
                // measured load is copied into ed_a as the directivity, which treats the load as
                // reflectionless.
                if ((mterms == false) || (tmp == true) || (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Calkit_TRL))
                {
                    //perform 1p2t tosm cal
                    Perform1PMatrixCal(port);
                    return;
                }
                else
                {
                    for (int i = 0; i < NPoints; i++)
                    {
                        ed_a[i] = new FloatComplex(length[i].Real, length[i].Imag);
                    }
                }
            }

            // With ed known, each short obeys (m - ed)(1 - es*G) = er*G for measured m and model
            // G. Writing this for S (pp) and SS (qq) and eliminating er gives es = (pp*(ss - ed) -
            // qq*(s - ed)) / (pp*qq*(ss - s)); aa and ba are the two numerator parts and tem is
            // the denominator.
            ba = qq * (s - ed_a);
            aa = pp * (ss - ed_a);
            tem = qq * pp * (ss - s);

            for (int i = 0; i < NPoints; i++)
            {
                // The denominator is zero when the two shorts measure the same at a point or a
                // model is zero. That point then falls back to ed = 0, es = 0 and er = 1, the
                // terms of an ideal one-port.
                if (NMathFunctions.Abs(tem[i]) > Single.Epsilon)
                {
                    em[i] = (aa[i] - ba[i]) / (tem[i]);
                    ed_b[i] = em[i];

                    //aa temporarily stores Ep
                    aa[i] = 1 - qq[i] * ed_b[i];

                    //ba temporarily stores Ec cplx
                    ba[i] = (ss[i] - ed_a[i]) * aa[i];

                    // er = (ss - ed)(1 - es*qq)/qq follows from the SS equation; ed_b holds es and
                    // ex holds er. For example, ed = 0, es = 0, ss = -0.9 and qq = -1 give er =
                    // 0.9.
                    ex[i] = ba[i] / qq[i];
                }
                else
                {
                    ed_b[i] = (FloatComplex)0.0;
                    ex[i] = (FloatComplex)1.0;
                    ed_a[i] = (FloatComplex)0.0;
                }
            }
            return;
        }

        /// <summary>
        /// Solves for the response error term using the reflection standard with the largest measured magnitude
        /// </summary>
        protected override void Perform1PResponseCal(int port)
        {
            int index;

            // Port 1 is the default for any port other than 2, 3 or 4. ex reads the same OCX
            // vector that Perform1PCal writes as ed_a, and ey the one it writes as ex.
            FloatComplexVector bb = sData[SS1];
            FloatComplexVector resCal = sData[SSS1];
            FloatComplexVector pp = sData[S1];
            FloatComplexVector ex = OCX[0];
            FloatComplexVector ey = OCX[2];

            if (port == 2)
            {
                bb = sData[SS2];
                pp = sData[S2];
                resCal = sData[SSS2];
                ex = OCX[6];
                ey = OCX[8];
            }
            else if (port == 3)
            {
                bb = sData[SS3];
                pp = sData[S3];
                resCal = sData[SSS3];
                ex = OCX[12];
                ey = OCX[17];
            }
            else if (port == 4)
            {
                bb = sData[SS4];
                pp = sData[S4];
                resCal = sData[SSS4];
                ex = OCX[24];
                ey = OCX[31];
            }

            // Each candidate's magnitude is summed over all points, and the largest sum picks the
            // standard. For example, sums of 150, 190 and 120 give index 1, which selects the SS
            // short and its model.
            DoubleVector temp = new DoubleVector(3);
            temp[0] = (double)CenterSpace.NMath.Core.NMathFunctions.Sum(CenterSpace.NMath.Core.NMathFunctions.Abs(pp));
            temp[1] = (double)CenterSpace.NMath.Core.NMathFunctions.Sum(CenterSpace.NMath.Core.NMathFunctions.Abs(bb));
            temp[2] = (double)CenterSpace.NMath.Core.NMathFunctions.Sum(CenterSpace.NMath.Core.NMathFunctions.Abs(resCal));

            index = CenterSpace.NMath.Core.NMathFunctions.MaxIndex(temp);
            FloatComplexVector sscmodel = GetCalStandardModel("S" + port.ToString());
            if (index == 1)
            {
                sscmodel = GetCalStandardModel("SS" + port.ToString());
            }
            else if (index == 2)
            {
                sscmodel = GetCalStandardModel("SSS" + port.ToString());
            }

            // Tracking at each point is (measured - directivity) / model, the one-term response
            // form. ex must already hold directivity from an earlier solve.
            for (int i = 0; i < NPoints; i++)
            {
                if (index == 0)
                {
                    ey[i] = (pp[i] - ex[i]) / sscmodel[i];
                }
                else if (index == 1)
                {
                    ey[i] = (bb[i] - ex[i]) / sscmodel[i];
                }
                else if (index == 2)
                {
                    ey[i] = (resCal[i] - ex[i]) / sscmodel[i];
                }
            }
            return;
        }

        /// <summary>
        ///  Calculates a one port vector cal from three reflection standards by solving a 3x3 linear system
        ///  at each frequency point. The first standard is the Load, or the third short for a TRL cal kit.
        /// </summary>
        public override void Perform1PMatrixCal(int port)
        {
            FloatComplexVector aa, bb, pp, ed, ex, ey;

            FloatComplexMatrix a = new FloatComplexMatrix(3, 3);
            FloatComplexVector b = new FloatComplexVector(3);
            FloatComplexVector x = new FloatComplexVector(3);

            // The first standard is the load, or the third short SSS when the cal method is a TRL
            // cal kit; its model rsc is chosen the same way below.
            aa = sData[SSS1];
            if (calMethod != AC_MiddleTierPublic.MTEnum.CalMethod.Calkit_TRL)
            {
                aa = sData[L1];
            }

            bb = sData[SS1];
            pp = sData[S1];
            ed = OCX[0];
            ex = OCX[1];
            ey = OCX[2];

            // As in the other one-port methods, port 1 vectors serve for any port other than 2, 3
            // or 4.
            if (port == 2)
            {
                aa = sData[SSS2];
                if (calMethod != AC_MiddleTierPublic.MTEnum.CalMethod.Calkit_TRL)
                {
                    aa = sData[L2];
                }

                bb = sData[SS2];
                pp = sData[S2];
                ed = OCX[6];
                ex = OCX[7];
                ey = OCX[8];
            }
            else if (port == 3)
            {
                aa = sData[SSS3];
                if (calMethod != AC_MiddleTierPublic.MTEnum.CalMethod.Calkit_TRL)
                {
                    aa = sData[L3];
                }
                bb = sData[SS3];
                pp = sData[S3];
                ed = OCX[12];
                ex = OCX[19];
                ey = OCX[17];
            }
            else if (port == 4)
            {
                aa = sData[SSS4];
                if (calMethod != AC_MiddleTierPublic.MTEnum.CalMethod.Calkit_TRL)
                {
                    aa = sData[L4];
                }
                bb = sData[SS4];
                pp = sData[S4];
                ed = OCX[24];
                ex = OCX[33];
                ey = OCX[31];
            }

            FloatComplexVector psc = GetCalStandardModel("S" + port.ToString());
            FloatComplexVector qsc = GetCalStandardModel("SS" + port.ToString());
            FloatComplexVector rsc;

            if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Calkit_TRL)
            {
                rsc = GetCalStandardModel("SSS" + port.ToString());
            }
            else
            {
                rsc = GetCalStandardModel("L" + port.ToString());
            }

            // Each standard gives one row of m = x0 + (m*G)*x1 - G*x2. This is the one-port model
            // m = e00 + er*G/(1 - es*G) rearranged to be linear in x0 = e00, x1 = es and x2 =
            // e00*es - er. The rows are the load (or SSS), then SS, then S.
            for (int i = 0; i < NPoints; i++)
            {
                b[0] = aa[i];
                b[1] = bb[i];
                b[2] = pp[i];

                a[0, 0] = (FloatComplex)1.0;
                a[1, 0] = (FloatComplex)1.0;
                a[2, 0] = (FloatComplex)1.0;

                a[0, 1] = aa[i] * rsc[i];
                a[1, 1] = bb[i] * qsc[i];
                a[2, 1] = pp[i] * psc[i];

                a[0, 2] = -((FloatComplex)1.0) * rsc[i];
                a[1, 2] = -((FloatComplex)1.0) * qsc[i];
                a[2, 2] = -((FloatComplex)1.0) * psc[i];

                try
                {
                    FloatComplexLUFact alu = new FloatComplexLUFact(a);
                    x = alu.Solve(b);
                    // ed takes e00 and ex takes es. Tracking is recovered as er = x1*x0 - x2 and
                    // stored in ey.
                    ed[i] = x[0];
                    ex[i] = x[1];
                    ey[i] = ex[i] * ed[i] - x[2];
                }
                catch (Exception e)
                {
                    // If factoring or solving throws, for instance on a singular matrix, ed takes
                    // the measured first standard, ex and ey keep their previous values at that
                    // point, and the exception is kept in exx.
                    ed[i] = aa[i];
                    exx = e;
                }
            }
        }

        /// <summary>
        /// Creates the standards models (load and three shorts per port, plus the thru's)
        /// and registers them by key.
        /// </summary>
        protected override void setupStandardsModels()
        {
            CalDeviceFactory model = new CalDeviceFactory();
            // create array of objects
            int num = 6 * 4;

            int num2 = 0;
            // The array holds 24 thru models plus four reflection models per port, which is 40 for
            // NPorts = 4. The loop fills 16 entries and the thru list 24, so every entry is used.
            m_calStandardModel = new CalStandardModel[num + (NPorts * 4)];

            // For each port this creates a fixed load L, then shorts S, SS and SSS, under keys
            // that match the sData names registered in initCommon2.
            for (int i = 1; i <= NPorts; i++)
            {
                m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Load_Fixed, NPoints);
                ModelHashTable.Add("L" + i.ToString(), m_calStandardModel[num2]);
                num2++;
                m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Short, NPoints);
                ModelHashTable.Add("S" + i.ToString(), m_calStandardModel[num2]);
                num2++;
                m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Short, NPoints);
                ModelHashTable.Add("SS" + i.ToString(), m_calStandardModel[num2]);
                num2++;
                m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Short, NPoints);
                ModelHashTable.Add("SSS" + i.ToString(), m_calStandardModel[num2]);
                num2++;
            }

            // Thru models follow in blocks of four per port pair, in the same order as the thru
            // slots in initCommon.
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T11", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T12", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T21", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T22", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1311", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T13", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T31", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1333", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1411", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T14", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T41", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1444", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2322", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T23", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T32", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2333", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2422", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T24", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T42", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2444", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T3433", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T34", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T43", m_calStandardModel[num2]);
            num2++;
            m_calStandardModel[num2] = model.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T3444", m_calStandardModel[num2]);
            num2++;
        }

      /// <summary>
      /// Gets or sets the stored error model type directly, with no checks.
      /// </summary>
      public override AC_MiddleTierPublic.MTEnum.CalType ErrorModel
            {
                set { m_errorModel = value; }
                get { return m_errorModel; }
            }
    }
}
