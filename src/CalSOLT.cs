/*
 * Computes the per-frequency error terms of a two-port network analyser calibration from measured
 * standards and writes them into the twelve OCX vectors at the indices defined below. Readings sit
 * in sData rows named by static indices that initCommon assigns, and the standard models are
 * looked up under the same names. An init overload must run first. Load match and transmission
 * tracking are derived from reflection terms that must already be in OCX, so PerformCal solves the
 * one-port terms first, while the update paths reuse or reload stored ones. Each calibration entry
 * point ends with copyOCXtoMT, and PerformAssurance checks corrected assurance readings against
 * tolerance bands.
 */
using System;
using System.Collections.Generic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    /// <summary>
    /// The class adds only exx as instance data of its own. Measured data, models, frequencies and
    /// the OCX term vectors are all inherited from BaseCal. The standard indices are static, so
    /// every instance and every subclass shares one set of them.
    /// </summary>
    [Serializable]
    class CalSOLT : BaseCal
    {
        // Class variables
        #region Private Fields

        // Indices of the error terms in OCX
        private const int EDF = 0;  // forward directivity
        private const int ESF = 1;  // forward source match
        private const int ERF = 2;  // forward reflection tracking
        private const int ETF = 3;  // forward transmission tracking
        private const int ELF = 4;  // forward load match
        private const int EXF = 5;  // forward isolation
        /// <summary>
        /// Reverse terms repeat the forward order starting at index 6, so each reverse index equals
        /// its forward counterpart plus 6 (EDF 0 becomes EDR 6, EXF 5 becomes EXR 11).
        /// </summary>
        private const int EDR = 6;  // reverse directivity
        private const int ESR = 7;  // reverse source match
        private const int ERR = 8;  // reverse reflection tracking
        private const int ETR = 9;  // reverse transmission tracking
        private const int ELR = 10; // reverse load match
        private const int EXR = 11; // reverse isolation

        // Error Matrix Constants
        Exception exx;
        /// <summary>
        /// Each of these indices names one row of sData. initCommon gives L1 through ASSUR22 the
        /// values 0 to 17 and makes the TLLL indices equal to the ASSUR ones. Because they are
        /// static, whichever instance last runs initCommon sets them for all instances.
        /// </summary>
        protected static int L1;
        protected static int L2;
        protected static int O1;
        protected static int O2;
        protected static int S1;
        protected static int S2;
        protected static int T11;
        protected static int T12;
        protected static int T21;
        protected static int T22;
        protected static int X21;
        protected static int X12;
        protected static int LL1;
        protected static int LL2;
        protected static int LLL1;
        protected static int LLL2;
        protected static int TL11;
        protected static int TL12;
        protected static int TL21;
        protected static int TL22;
        protected static int TLL11;
        protected static int TLL12;
        protected static int TLL21;
        protected static int TLL22;
        protected static int TLLL11;
        protected static int TLLL12;
        protected static int TLLL21;
        protected static int TLLL22;
        protected static int A1B1;
        protected static int A2B2;
        protected static int ASSUR11;
        protected static int ASSUR12;
        protected static int ASSUR21;
        protected static int ASSUR22;
        protected static int TXXP1;
        protected static int TXXP2;
        protected static int BX_1;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Passes the analyser model straight to BaseCal. No data is set up until one of the init
        /// overloads runs.
        /// </summary>
        public CalSOLT(AC_MiddleTierPublic.MTEnum.NIVNAModel niVNAModel)
            : base(niVNAModel)
        {

        }
        #endregion

        #region Properties
        /// <summary>
        /// Every calibration entry point reloads this value from the T12 model's LENGTH parameter,
        /// so a value set here lasts only until the next cal. It scales the thru phase θ =
        /// TwoPidC·ThruLength·FreqAdj and the expected thru delay used to pick a root in the SOLR
        /// thru solve.
        /// </summary>
        public double ThruLength		// length of the T12 thru (m)
        {
            get { return this.m_ThruLength; }
            set { this.m_ThruLength = value; }
        }

        /// <summary>
        /// In this class IncludeIsolation is read only by PerformThruCal_SOLR, where it decides
        /// whether the isolation terms EXF and EXR are filled in.
        /// </summary>
        public override bool IncludeIsolation
        {
            get { return m_IncludeIsolation; }
            set
            {
                m_IncludeIsolation = value;
                ErrorModel = m_errorModel;
            }
        }

        /// <summary>
        /// ErrorModel selects the branch taken by PerformCal, PerformHybridCal, PerformThruUpdate
        /// and PerformAssurance. It is also passed to the assurance lookups, where it decides which
        /// standard and reading rows they return.
        /// </summary>
        public override AC_MiddleTierPublic.MTEnum.CalType ErrorModel
        {
            get { return m_errorModel; }
            set { m_errorModel = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Assigns the standard indices, sets up base data, and resets the per-pair true-thru and
        /// per-port sliding-load flags. Every init overload calls it after setting NPoints and
        /// NPorts, so npts here always equals NPoints.
        /// </summary>
        protected override void initCommon(int npts)
        {
            // Eighteen standards match the indices 0 to 17 assigned below. initCommon2 multiplies
            // this count by the point count to size the slice of m_AllData that it keeps.
            NStandards = 18;
            L1 = 0;
            L2 = 1;
            O1 = 2;
            O2 = 3;
            S1 = 4;
            S2 = 5;
            T11 = 6;
            T12 = 7;
            T21 = 8;
            T22 = 9;
            X21 = 10;
            X12 = 11;
            A1B1 = 12;
            A2B2 = 13;
            ASSUR11 = 14;
            ASSUR12 = 15;
            ASSUR21 = 16;
            ASSUR22 = 17;
            // With these aliases, the NORMAL_12T branch of getAssuranceMeasured reads the same
            // sData rows that the ASSUR indices name.
            TLLL11 = ASSUR11; TLLL12 = ASSUR12; TLLL21 = ASSUR21; TLLL22 = ASSUR22;   // the assurance device's measurement

            this.setupData();

            // set up the rotate constants
            Rotate_init();

            // initialize true thru list
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.ONE_TWO, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.ONE_THREE, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.ONE_FOUR, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.TWO_THREE, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.TWO_FOUR, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.THREE_FOUR, false);

            // do sliding loads
            setSlidingLoad(AC_MiddleTierPublic.MTEnum.CalPort.ONE, false);
            // Both ports start with the sliding load off. Perform1PCal takes the circle-fit
            // directivity path only once getSlidingLoad reports true for the port being solved.
            setSlidingLoad(AC_MiddleTierPublic.MTEnum.CalPort.TWO, false);

            ifreqbinTS = new List<int>(npts);
            this.initListLoad(ifreqbinTS, npts);
        }

        /// <summary>
        /// Keeps the standards part of m_AllData and registers each sData row under a name.
        /// m_AllData must hold at least NStandards·npts samples, stored one standard after another.
        /// </summary>
        protected override void initCommon2(int npts)
        {
            // NMath's Range end is inclusive, so this selects exactly NStandards·npts samples.
            // With npts = 201 the range is 0 to 3617, which is 18 blocks of 201; any sensor data
            // stored after those blocks is not part of m_RawCalStand.
            m_RawCalStand = m_AllData[new CenterSpace.NMath.Core.Range(0, NStandards * npts - 1)];

            // The models are registered under the same names that m_HashTable uses below, so one
            // name identifies both a reading and its model.
            setupStandardsModels();

            // Maps each standard name to its measured sData row. These keys match the model names
            // that setupStandardsModels registers.
            m_HashTable.Add("L1", sData[L1]);
            m_HashTable.Add("L2", sData[L2]);
            m_HashTable.Add("O1", sData[O1]);
            m_HashTable.Add("O2", sData[O2]);
            m_HashTable.Add("S1", sData[S1]);
            m_HashTable.Add("S2", sData[S2]);
            m_HashTable.Add("T11", sData[T11]);
            m_HashTable.Add("T12", sData[T12]);
            m_HashTable.Add("T21", sData[T21]);
            m_HashTable.Add("T22", sData[T22]);
            m_HashTable.Add("X21", sData[X21]);
            m_HashTable.Add("X12", sData[X12]);
            m_HashTable.Add("A1B1", sData[A1B1]);
            m_HashTable.Add("A2B2", sData[A2B2]);
            m_HashTable.Add("ASSUR11", sData[ASSUR11]);
            m_HashTable.Add("ASSUR12", sData[ASSUR12]);
            m_HashTable.Add("ASSUR21", sData[ASSUR21]);
            m_HashTable.Add("ASSUR22", sData[ASSUR22]);
        }

        /// <summary>
        /// The nPorts argument is ignored, because this calibration is always two-port. m_AllData
        /// and m_Freq are cleared before initCommon, so the earlier data references are dropped
        /// before set-up.
        /// </summary>
        public override void init(int npts, int nPorts)
        {
            this.NPoints = npts;
            this.NAppPoints = npts;
            this.NPorts = 2;
            this.m_AllData = null;
            this.m_Freq = null;
            this.initCommon(npts);
        }

        /// <summary>
        /// Same set-up as the two-argument overload. m_Freq is left null here, so frequencies have
        /// to be supplied later through DataIn or another init overload.
        /// </summary>
        public override void init(int npts)
        {
            this.NPoints = npts;
            this.NAppPoints = npts;
            this.NPorts = 2;
            this.m_AllData = null;
            this.m_Freq = null;
            this.initCommon(npts);
        }

        /// <summary>
        /// Builds the frequency list from the channel before set-up. CW mode gives a single point
        /// at the CW frequency. A power sweep repeats its one frequency at every point. A frequency
        /// sweep picks each point's frequency through FrequencyIndexes. The list goes to DataIn
        /// only after initCommon has run.
        /// </summary>
        public override void init(AC_MiddleTierPublic.IChannelAccessPoint channelAccessPoint)
        {
            double[] tmpFreqLst = null;

            // Starts from the application point count; CW mode then overrides it.
            this.NPoints = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;

            // CW frequency cal
            if (channelAccessPoint.CwMode.IsCwOn)
            {
                // A CW cal always has exactly one point, so the loop below runs once and stores
                // the CW frequency.
                this.NPoints = 1;
                tmpFreqLst = new double[this.NPoints];
                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    tmpFreqLst[ii] = channelAccessPoint.CwMode.CwFrequency;
                }
            }
            // swept cal
            else
            {
                tmpFreqLst = new double[this.NPoints];
                // In a power sweep the frequency is fixed, so every point gets the single
                // FrequencyList entry at PwrSwpFreqIndex. For example, with 3 points and index 5,
                // all three entries equal FrequencyList[5].
                if (channelAccessPoint.ActiveSweepType == AC_MiddleTierPublic.MTEnum.SweepTypeEnum.POWER_SWEEP)
                {
                    for (int ti = 0; ti < this.NPoints; ti++)
                    {
                        tmpFreqLst[ti] = channelAccessPoint.FrequencyList[channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex];
                    }
                }
                else
                {
                    for (int ti = 0; ti < this.NPoints; ti++)
                    {
                        // FrequencyIndexes maps application point ti to its entry in
                        // FrequencyList, so it must hold at least NPoints entries.
                        tmpFreqLst[ti] = channelAccessPoint.FrequencyList[channelAccessPoint.FrequencyIndexes[ti]];
                    }
                }
            }

            // NAppPoints takes the possibly reduced NPoints, so a CW cal also reports a single
            // application point.
            this.NAppPoints = this.NPoints;
            this.NPorts = 2;
            this.m_AllData = null;
            // The channel is stored here and read again later by getMyFactor, PerformHybridCal and
            // PerformThruUpdate for averaging settings and frequencies.
            this.ChannelAccessPoint = channelAccessPoint;
            this.m_Freq = null;

            this.initCommon(this.NPoints);

            // The frequency list is stored after initCommon, which ran with m_Freq cleared.
            this.DataIn("FREQ", tmpFreqLst);
        }
        /// <summary>
        /// Loads a complete prepared data set: frequencies, then standard readings, raw and
        /// corrected sensor data, thru length and reference impedance. allData is column-major with
        /// nPts rows, so column j at point i sits at index i + j·nPts. It must hold 26 columns: 0
        /// to 17 are standards, 18 to 21 are raw S-parameters and 22 to 25 are corrected ones.
        /// </summary>
        public override void init(double[] inFreq, int nPts, double refImp, double tLength, FloatComplexVector allData)
        {
            m_Freq = new List<double>();
            // Every element of inFreq is copied, whatever its length. NPoints, by contrast, comes
            // from nPts.
            for(int i=0; i<inFreq.Length; i++)
            {
                m_Freq.Add(inFreq[i]);
            }
            this.NPoints = nPts;
            this.NAppPoints = nPts;
            this.NPorts = 2;
            // initCommon runs before setupData_2, and the copy loops below write into m_AllData,
            // m_RawS and m_CorrS, so those buffers must exist by the time the loops run.
            this.initCommon(this.NPoints);

            // Construct the all standard data vector
            setupData_2();

            // populate the standard sensor reading data structure
            int offset = 0;
            // Columns 0 to 17 are the eighteen standards, and each keeps the same flat index in
            // m_AllData as in allData.
            int upper = 18;
            for (int i = 0; i < nPts; i++)
            {
                for (int j = offset; j < upper; j++)
                {
                    // For example, with nPts = 3, standard 2 at point 1 is read from and written
                    // to index 1 + 2·3 = 7.
                    int index = i + j * nPts;
                    m_AllData[index] = allData[index];
                }
            }
            // Columns 18 to 21 move down to columns 0 to 3 of m_RawS.
            offset = 18;
            upper = 22;
            for (int i = 0; i < nPts; i++)
            {
                for (int j = offset; j < upper; j++)
                {
                    // The array indexing is column major, treated as NPts rows x n stds columns
                    // we index down each column to form the NPts vector of measured values
                    int indexStd = i + j * nPts;
                    // Subtracting offset shifts the column. With nPts = 3, column 19 at point 2
                    // (allData index 59) lands at m_RawS index 2 + 1·3 = 5.
                    int indexSens = i + (j - offset) * nPts;
                    m_RawS[indexSens] = allData[indexStd];
                }
            }

            // Columns 22 to 25 are moved the same way into columns 0 to 3 of m_CorrS.
            offset = 22;
            upper = 26;
            for (int i = 0; i < nPts; i++)
            {
                for (int j = offset; j < upper; j++)
                {
                    // The array indexing is column major, treated as NPts rows x n stds columns
                    // we index down each column to form the NPts vector of measured values
                    int indexStd = i + j * nPts;
                    int indexSens = i + (j - offset) * nPts;
                    m_CorrS[indexSens] = allData[indexStd];
                }
            }

            // Set last, after every data block is in place.
            this.ThruLength = tLength;
            this.RefImpedance = refImp;
        }
        #endregion

        #region Calibration methods

        /// <summary>
        /// Perform a 1-port SOLT calibration on port "port"
        /// </summary>
        /// <param name="port"></param>
        protected override void Perform1PCal(int port)
        {
            // Get the specific error standards
            string standName = "L" + port.ToString();
            GetCalStandardModelParam(standName, "LOADIND");
            // A characterised load sends the solve to Perform1PMatrixCal below, which uses the
            // load's model rather than treating the load as a perfect match.
            bool checkCharacterized = GetCalStandardModelCharacterized(standName);

            // Setup so we can perform a 1-port which still uses the same matrix routine
            FloatComplexVector L = new FloatComplexVector(NPoints);
            FloatComplexVector S = new FloatComplexVector(NPoints);
            FloatComplexVector O = new FloatComplexVector(NPoints);
            FloatComplexVector D = new FloatComplexVector(NPoints);
            // The aliases start on port 1: the measured load, open and short, then OCX
            // directivity, source match and reflection tracking. Results are written through these
            // aliases and are never copied back to OCX afterwards. Only port 2 switches the
            // aliases, though the model names below still use the port number.
            FloatComplexVector tmpLst_2 = sData[L1];
            FloatComplexVector tmpLst_3 = sData[O1];
            FloatComplexVector tmpLst_4 = sData[S1];
            FloatComplexVector tmpLst_5 = OCX[EDF];
            FloatComplexVector tmpLst_6 = OCX[ESF];
            FloatComplexVector tmpLst_7 = OCX[ERF];

            // Port 2 switches every alias to the L2, O2 and S2 readings and to the reverse terms
            // EDR, ESR and ERR.
            if (port == 2)
            {
                tmpLst_2 = sData[L2];
                tmpLst_3 = sData[O2];
                tmpLst_4 = sData[S2];
                tmpLst_5 = OCX[EDR];
                tmpLst_6 = OCX[ESR];
                tmpLst_7 = OCX[ERR];
            }
            // gamma holds the short's model and beta the open's, one value per frequency point.
            // Both appear in the closed-form solve and in its degenerate check.
            FloatComplexVector gamma = GetCalStandardModel("S" + port.ToString());
            FloatComplexVector beta = GetCalStandardModel("O" + port.ToString());

            // With a sliding load, directivity comes from the circle fit. Source match and
            // tracking then come from the closed-form short/open solve below, whether or not the
            // load is characterised.
            if (getSlidingLoad(port))
            {
                DoubleComplexVector Edf_sld = ComputeEDX_SL(port);
                for (int ii = 0; ii < NPoints; ii++)
                {
                    // The double-precision fit result is narrowed back to single precision for
                    // storage in OCX.
                    tmpLst_5[ii] = new FloatComplex(Edf_sld[ii].Real, Edf_sld[ii].Imag);
                }
            }
            else
            {
                // When testLoadParamsZero returns false, or the load is characterised,
                // Perform1PMatrixCal solves all three terms from load, open and short together,
                // and this method returns without the closed-form step.
                bool checkChar = testLoadParamsZero(port);
                if (!checkChar || checkCharacterized)
                {
                    Perform1PMatrixCal(port);
                    return;
                }
                else
                {
                    // Otherwise the load is taken as a perfect match, so its reading is used as
                    // the directivity itself.
                    for (int ii = 0; ii < NPoints; ii++)
                    {
                        tmpLst_5[ii] = new FloatComplex(tmpLst_2[ii].Real, tmpLst_2[ii].Imag);
                    }
                }
            }
            // Closed form, with a = short reading − directivity and b = open reading −
            // directivity: L = β·a, S = γ·b and O = β·γ·(a − b). Source match is then (β·a −
            // γ·b)/(β·γ·(a − b)). This follows from each reading equalling directivity +
            // tracking·Γ/(1 − match·Γ), with Γ = γ for the short and β for the open.
            L = beta * (tmpLst_4 - tmpLst_5);
            S = gamma * (tmpLst_3 - tmpLst_5);
            O = beta * gamma * (tmpLst_4 - tmpLst_3);

            // Worked check with ideal models γ = −1 and β = 1, and readings −1 for the short and 1
            // for the open with directivity 0: L = −1, S = −1 and O = 2, so source match is 0. L
            // then becomes 1, S becomes −1, and tracking is −1/−1 = 1.
            for (int j = 0; j < this.NPoints; j++)
            {
                // float.Epsilon is the smallest positive float, so in practice only an O of zero
                // takes the fallback. That happens when the short and open readings coincide or a
                // model value is zero.
                if (NMathFunctions.Abs(O[j]) > float.Epsilon)
                {
                    D[j] = (L[j] - S[j]) / O[j];
                    tmpLst_6[j] = D[j];
                    // L and S are reused as scratch here: L = 1 − γ·match and S = a·L, so tracking
                    // = a·(1 − γ·match)/γ.
                    L[j] = 1f - gamma[j] * tmpLst_6[j];
                    S[j] = (tmpLst_4[j] - tmpLst_5[j]) * L[j];
                    tmpLst_7[j] = S[j] / gamma[j];
                }
                else
                {
                    // At a degenerate point the terms are reset to match 0, tracking 1 and
                    // directivity 0. With those values, one-port correction returns the reading
                    // unchanged at that point.
                    tmpLst_6[j] = new FloatComplex(0f, 0f);
                    tmpLst_7[j] = new FloatComplex(1f, 0f);
                    tmpLst_5[j] = new FloatComplex(0f, 0f);
                }
            }
        }

        /// <summary>
        /// Factory one port: use the measured load directly as the directivity term
        /// </summary>
        /// <param name="port">port index</param>
        protected void FactoryCal_EDX(int port)
        {
            // Starts on port 1, and only port 2 switches to L2 and EDR. Only directivity is
            // written; source match and tracking are left as they are.
            FloatComplexVector DFctry = sData[L1];
            FloatComplexVector DFctryp = OCX[EDF];

            if (port == 2)
            {
                DFctry = sData[L2];
                DFctryp = OCX[EDR];
            }
            for (int ii = 0; ii < NPoints; ii++)
            {
                DFctryp[ii] = new FloatComplex(DFctry[ii].Real, DFctry[ii].Imag);
            }
        }

        /// <summary>
        /// Perform a 1-port cal with S11 or S22 measurement only and
        /// using only the open, short, load data for error correction.
        /// </summary>
        /// <param name="port"></param>
        protected override void Perform1PResponseCal(int port)
        {
            // Directivity is read from OCX here, not solved, so whatever EDF or EDR already holds
            // is subtracted. Source match is never touched by this method.
            FloatComplexVector O = sData[O1];
            FloatComplexVector S = sData[S1];
            FloatComplexVector ER = OCX[EDF];
            FloatComplexVector RP = OCX[ERF];

            if (port == 2)
            {
                O = sData[O2];
                S = sData[S2];
                ER = OCX[EDR];
                RP = OCX[ERR];
            }

            // The standard with the larger magnitude summed over the whole sweep is used at every
            // point. For example, sumS = 50 against sumO = 40 picks the short, and a tie picks the
            // open.
            double sumS = NMathFunctions.Sum(NMathFunctions.Abs(S));
            double sumO = NMathFunctions.Sum(NMathFunctions.Abs(O));

            FloatComplexVector gamma = GetCalStandardModel("S" + port.ToString());
            FloatComplexVector beta = GetCalStandardModel("O" + port.ToString());

            for (int j = 0; j < this.NPoints; j++)
            {
                if (sumS > sumO)
                {
                    // Tracking is (reading − directivity)/model. For a short modelled as −1 that
                    // reads −0.9 with zero directivity, this gives 0.9.
                    RP[j] = (S[j] - ER[j]) / gamma[j];
                }
                else
                {
                    RP[j] = (O[j] - ER[j]) / beta[j];
                }
            }
        }

        /// <summary>
        /// Compute edf or edr directly from the standard sensor read of a Sliding Load.
        /// Below the cutoff frequency of the load the measured load is used.
        /// </summary>
        /// <param name="port">port </param>
        /// <returns>DoubleComplexVector of directivity for SLD only</returns>
        protected DoubleComplexVector ComputeEDX_SL(int port)
        {
            // One directivity value per point. Below the cutoff it is the fixed-load reading; at
            // and above the cutoff it is the centre of a least-squares circle through the slide
            // positions.
            DoubleComplexVector ED_OUT = new DoubleComplexVector(NPoints);
            DoubleComplexVector ED_DATA = (DoubleComplexVector)sData[L1];
            // The SlidingLoadCutoff value is overwritten straight away by the L1 model's CUTOFF
            // parameter, and for port 2 it is replaced again by L2's.
            double SLF_25 = SlidingLoadCutoff;
            SLF_25 = GetCalStandardModelParam("L1", "CUTOFF");
            // One vector per slide position, each covering every frequency point; the casts give
            // double-precision versions for the fit. The real, imaginary and deviation buffers are
            // sized by SlidingLoadPositions and reused at every frequency.
            DoubleComplexVector[] L1S_source = new DoubleComplexVector[SlidingLoadPositions];
            DoubleVector L1S_real = new DoubleVector((int)SlidingLoadPositions);
            DoubleVector L1S_imag = new DoubleVector((int)SlidingLoadPositions);
            double L1S_real_mean;
            double L1S_imag_mean;
            DoubleVector L1S_real_dev = new DoubleVector((int)SlidingLoadPositions);
            DoubleVector L1S_imag_dev = new DoubleVector((int)SlidingLoadPositions);
            double L1S_real_dev_sq_sum, L1S_imag_dev_sq_sum, L1S_real_dev_imag_dev, L1S_dev_real_dev_times_imag_dev_sq_sum;
            double L1S_dev_imag_dev_times_imag_dev_sq_sum, Num, D, Edf_real, Edf_imag;

            // Port 1 reads the L1S positions; port 2 replaces every entry with L2S below, together
            // with its cutoff and fixed-load reading.
            for (int i = 0; i < SlidingLoadPositions; i++)
            {
                L1S_source[i] = (DoubleComplexVector)L1S[i];
            }
            if (port == 2)
            {
                SLF_25 = GetCalStandardModelParam("L2", "CUTOFF");
                ED_DATA = (DoubleComplexVector)sData[L2];
                for (int i = 0; i < SlidingLoadPositions; i++)
                {
                    L1S_source[i] = (DoubleComplexVector)L2S[i];
                }
            }
            for (int k = 0; k < NPoints; k++)
            {
                // A frequency exactly at the cutoff uses the fit, not the fixed load.
                if (Freq[k] < SLF_25)
                {
                    ED_OUT[k] = ED_DATA[k];
                }
                else
                {
                    // Collects every slide position at this frequency. Their means are both the
                    // centre of the point cloud and the fallback result.
                    for (int p = 0; p < SlidingLoadPositions; p++)
                    {
                        L1S_real[p] = L1S_source[p][k].Real;
                        L1S_imag[p] = L1S_source[p][k].Imag;
                    }
                    L1S_real_mean = NMathFunctions.Mean(L1S_real);
                    L1S_imag_mean = NMathFunctions.Mean(L1S_imag);

                    // Centres the positions on their means, so the fit works in offsets u, v from
                    // the mean.
                    for (int p = 0; p < SlidingLoadPositions; p++)
                    {
                        L1S_real_dev[p] = L1S_source[p][k].Real - L1S_real_mean;
                        L1S_imag_dev[p] = L1S_source[p][k].Imag - L1S_imag_mean;
                    }
                    // Sums for the algebraic circle fit: Suu, Svv, Suv, then Σ(u³ + u·v²) and
                    // Σ(u²·v + v³).
                    L1S_real_dev_sq_sum = NMathFunctions.Sum(L1S_real_dev * L1S_real_dev);
                    L1S_imag_dev_sq_sum = NMathFunctions.Sum(L1S_imag_dev * L1S_imag_dev);
                    L1S_real_dev_imag_dev = NMathFunctions.Sum(L1S_real_dev * L1S_imag_dev);
                    L1S_dev_real_dev_times_imag_dev_sq_sum = NMathFunctions.Sum(
                        L1S_real_dev * L1S_real_dev * L1S_real_dev +
                        L1S_real_dev * L1S_imag_dev * L1S_imag_dev);
                    L1S_dev_imag_dev_times_imag_dev_sq_sum = NMathFunctions.Sum(
                        L1S_real_dev * L1S_real_dev * L1S_imag_dev +
                        L1S_imag_dev * L1S_imag_dev * L1S_imag_dev);
                    try
                    {
                        // Centre offset from the mean: u0 = (Svv·Σ(u³+uv²) − Suv·Σ(u²v+v³))/D and
                        // v0 = (Suu·Σ(u²v+v³) − Suv·Σ(u³+uv²))/D, with D = 2(Suu·Svv − Suv²).
                        // Example: positions 1, j and −1 give mean j/3, Suu = 2, Svv = 2/3, Suv =
                        // 0, and sums 0 and −4/9. So D = 8/3, u0 = 0, v0 = −1/3, and the centre is
                        // 0.
                        Num = L1S_imag_dev_sq_sum * L1S_dev_real_dev_times_imag_dev_sq_sum -
                            L1S_real_dev_imag_dev * L1S_dev_imag_dev_times_imag_dev_sq_sum;
                        D = 2.0 * (L1S_real_dev_sq_sum * L1S_imag_dev_sq_sum - L1S_real_dev_imag_dev * L1S_real_dev_imag_dev);
                        // D is near zero when all positions lie on one line or at one point, so no
                        // circle is defined and the mean is used instead.
                        if (System.Math.Abs(D) < float.Epsilon)
                        {
                            ED_OUT[k] = new DoubleComplex(L1S_real_mean, L1S_imag_mean);
                        }
                        else
                        {
                            Edf_real = Num / D;
                            Num = L1S_real_dev_sq_sum * L1S_dev_imag_dev_times_imag_dev_sq_sum -
                                L1S_real_dev_imag_dev * L1S_dev_real_dev_times_imag_dev_sq_sum;
                            Edf_imag = Num / D;

                            // The offsets are relative to the mean, which is added back to give
                            // the circle centre.
                            ED_OUT[k] = new DoubleComplex(Edf_real + L1S_real_mean, Edf_imag + L1S_imag_mean);
                        }
                    }
                    catch
                    {
                        // Any exception inside the fit falls back to the mean, for this frequency
                        // point only.
                        ED_OUT[k] = new DoubleComplex(L1S_real_mean, L1S_imag_mean);
                    }
                }
            }
            return (ED_OUT);
        }

        /// <summary>
        /// At each point, solves three linear equations m = e00 + m·Γ·e11 − Γ·Δ, one each for load,
        /// open and short. Here m is the reading, Γ the model, e00 directivity, e11 source match
        /// and Δ = e00·e11 − tracking. The load's own model enters, so a non-ideal load is handled.
        /// </summary>
        public virtual void Perform1PMatrixCal(int port)
        {
            FloatComplexVector L, O, S;
            // A, B and X are allocated once and refilled at every point.
            FloatComplexMatrix A = new FloatComplexMatrix(3, 3);
            FloatComplexVector B = new FloatComplexVector(3);
            FloatComplexVector X = new FloatComplexVector(3);

            L = sData[L1];
            O = sData[O1];
            S = sData[S1];
            FloatComplexVector D = OCX[EDF];
            FloatComplexVector R = OCX[ESF];
            FloatComplexVector P = OCX[ERF];
            if (port == 2)
            {
                L = sData[L2];
                O = sData[O2];
                S = sData[S2];
                D = OCX[EDR];
                R = OCX[ESR];
                P = OCX[ERR];
            }
            FloatComplexVector gamma = GetCalStandardModel("S" + port.ToString());
            FloatComplexVector beta = GetCalStandardModel("O" + port.ToString());
            FloatComplexVector delta = GetCalStandardModel("L" + port.ToString());

            // Example with ideal models (load 0, open 1, short −1) and readings 0, 1, −1: the load
            // row gives e00 = 0, and the other two rows give e11 − Δ = 1 and e11 + Δ = −1. So e11
            // = 0, Δ = −1, and tracking is 0 − (−1) = 1.
            for (int j = 0; j < this.NPoints; j++)
            {
                // The right-hand side holds the raw readings in load, open, short order, and the
                // matrix rows below keep that order.
                B[0] = L[j];
                B[1] = O[j];
                B[2] = S[j];

                // Column 0 multiplies directivity, column 1 multiplies source match (scaled by
                // reading·model), and column 2 multiplies Δ (scaled by −model).
                A[0, 0] = new FloatComplex(1f, 0f);
                A[1, 0] = new FloatComplex(1f, 0f);
                A[2, 0] = new FloatComplex(1f, 0f);

                A[0, 1] = L[j] * delta[j];
                A[1, 1] = O[j] * beta[j];
                A[2, 1] = S[j] * gamma[j];

                A[0, 2] = -delta[j];
                A[1, 2] = -beta[j];
                A[2, 2] = -gamma[j];

                try
                {
                    // A fresh LU factorisation at each point; the solution X holds e00, e11 and Δ
                    // in that order.
                    FloatComplexLUFact LU = new FloatComplexLUFact(A);
                    X = LU.Solve(B);
                    D[j] = X[0];
                    R[j] = X[1];
                    // Tracking is recovered as e11·e00 − Δ, using the source match just stored.
                    P[j] = R[j] * D[j] - X[2];
                }
                catch (Exception x)
                {
                    // If the solve throws, this point keeps its previous source match and
                    // tracking, takes the load reading as directivity, and keeps the exception in
                    // exx.
                    D[j] = L[j];
                    exx = x;
                }
            }

        }

        /// <summary>
        /// function to calculate the phase and amplitude of the transmissive terms that are scaled by frequency
        /// </summary>
        /// <param name="myModel">calibration type 4 or 5</param>
        public void PerformTransFreqCal(AC_MiddleTierPublic.MTEnum.CalType myModel)
        {
            // ZVector supplies a zero real part, so the exponent built below is purely imaginary.
            DoubleVector ZVector = new DoubleVector(NPoints, 0.0);

            DoubleVector imagcomp = new DoubleVector(NPoints);
            DoubleComplexVector secondcomp = new DoubleComplexVector(NPoints);
            DoubleComplexVector result = new DoubleComplexVector(NPoints);

            // Phase per point is θ = TwoPidC·ThruLength·FreqAdj. DVector = exp(jθ) has magnitude
            // 1, so multiplying by it only rotates phase. For θ = π/2, a thru reading of 0.5
            // becomes 0.5j.
            imagcomp = TwoPidC * this.ThruLength * this.FreqAdj;

            DoubleComplexVector DVector = new DoubleComplexVector(ZVector, imagcomp);

            DVector = NMathFunctions.Exp(DVector);

            // When the T12 model is flagged as a complex thru, it is divided out of the reading.
            // Otherwise the thru is treated as a delay line whose phase DVector removes.
            bool checkTrueThru = GetCalStandardModelComplexThru("T12");
            // OPEN_TRL4 fills forward transmission tracking from the T21 reading; any other model
            // fills reverse tracking from the T12 reading.
            if (myModel == AC_MiddleTierPublic.MTEnum.CalType.OPEN_TRL4)
            {
                if (checkTrueThru)
                {
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel("T12");
                    // Characterised forward thru: tracking = T21 reading / T12 model. For example,
                    // a reading of 0.45 over a model of 0.9 gives 0.5.
                    result = (DoubleComplexVector)sData[T21] / tmpLst_2;
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
                else
                {
                    secondcomp = DVector * (DoubleComplexVector)sData[T21];
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETF][ii] = new FloatComplex(secondcomp[ii].Real, secondcomp[ii].Imag);
                    }
                }
            }
            else
            {
                if (checkTrueThru)
                {
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel("T12");
                    // Characterised reverse thru: the T12 reading over the same T12 model.
                    result = (DoubleComplexVector)sData[T12] / tmpLst_2;
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }

                }
                else
                {
                    secondcomp = DVector * (DoubleComplexVector)sData[T12];
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETR][ii] = new FloatComplex(secondcomp[ii].Real, secondcomp[ii].Imag);
                    }
                }
            }

            //Call methods to calculate the X21 and X12 error terms
            PerformIsolation();
        }

        /// <summary>
        /// Perform one self-calibration cycle for the Thru 
        /// </summary>
        public void PerformTransFreqThruUpdate(AC_MiddleTierPublic.MTEnum.CalType myModel)
        {
            // The same transmission-tracking update as PerformTransFreqCal, used by
            // PerformThruUpdate, but without copying the isolation terms.
            DoubleVector ZVector = new DoubleVector(NPoints, 0.0);

            DoubleVector imagcomp = new DoubleVector(NPoints);
            DoubleComplexVector secondcomp = new DoubleComplexVector(NPoints);

            imagcomp = TwoPidC * this.ThruLength * this.FreqAdj;

            DoubleComplexVector DVector = new DoubleComplexVector(ZVector, imagcomp);

            DVector = NMathFunctions.Exp(DVector);

            bool checkTrueThru = GetCalStandardModelComplexThru("T12");
            if (myModel == AC_MiddleTierPublic.MTEnum.CalType.OPEN_TRL4)

            {
                if (checkTrueThru)
                {
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector result = (DoubleComplexVector)sData[T21] / tmpLst_2;
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
                else
                {
                    secondcomp = DVector * (DoubleComplexVector)sData[T21];
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETF][ii] = new FloatComplex(secondcomp[ii].Real, secondcomp[ii].Imag);
                    }
                }
            }
            else
            {
                if (checkTrueThru)
                {
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector result = (DoubleComplexVector)sData[T12] / tmpLst_2;
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }

                }
                else
                {
                    secondcomp = DVector * (DoubleComplexVector)sData[T12];
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETR][ii] = new FloatComplex(secondcomp[ii].Real, secondcomp[ii].Imag);
                    }
                }
            }
        }

        /// <summary>
        /// Solves one port's reflection terms, then that direction's load match and transmission
        /// tracking. REFLECT_TRL2 works forward from port 1, and any other model works in reverse
        /// from port 2. The thru formula depends on whether T12 is characterised and on calMethod.
        /// If neither applies, load match and tracking keep their old values. PerformIsolation
        /// always runs last.
        /// </summary>
        protected virtual void Perform1P2PCal(AC_MiddleTierPublic.MTEnum.CalType myModel)
        {
            DoubleVector ZVector = new DoubleVector(NPoints, 0.0);

            DoubleComplexVector Denominator = new DoubleComplexVector(NPoints);
            DoubleComplexVector fullResult = new DoubleComplexVector(NPoints);
            DoubleComplexVector result = new DoubleComplexVector(NPoints);
            DoubleVector imagcomp = new DoubleVector(NPoints);

            // θ is the thru phase. DVector = e^{jθ}, D2Vector = e^{2jθ} and D2NVector = e^{−2jθ}.
            // For θ = π/4, D2Vector is j and D2NVector is −j.
            imagcomp = TwoPidC * this.ThruLength * this.FreqAdj;

            DoubleComplexVector DVector = new DoubleComplexVector(ZVector, imagcomp);
            DVector = NMathFunctions.Exp(DVector);
            // imagcomp is doubled and then negated in place, so the order of these steps decides
            // which vector gets which exponent.
            imagcomp = 2.0 * imagcomp;
            DoubleComplexVector D2Vector = new DoubleComplexVector(ZVector, imagcomp);
            D2Vector = NMathFunctions.Exp(D2Vector);
            imagcomp = -imagcomp;
            DoubleComplexVector D2NVector = new DoubleComplexVector(ZVector, imagcomp);
            D2NVector = NMathFunctions.Exp(D2NVector);
            bool checkTrueThru = GetCalStandardModelComplexThru("T12");
            if (myModel == AC_MiddleTierPublic.MTEnum.CalType.REFLECT_TRL2)
            {
                // Port 1's directivity, source match and tracking must be current before the
                // load-match formulas below read them.
                Perform1PCal(1);
                if (checkTrueThru)
                {

                    // For a characterised thru, both reflection entries come from the T12 model's
                    // S11 and both transmission entries from GetCalStandardModel("T12"). sumterms
                    // is therefore S11² − S21², the thru's determinant Δs.
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel_S11("T12");
                    DoubleComplexVector tmpLst_7 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector tmpLst_8 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector tmpLst_9 = (DoubleComplexVector)GetCalStandardModel_S11("T12");

                    DoubleComplexVector sumterms = new DoubleComplexVector(NPoints);
                    DoubleComplexVector terms13 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector terms24 = new DoubleComplexVector(NPoints);

                    sumterms = tmpLst_2 * tmpLst_9 - tmpLst_8 * tmpLst_7;

                    // With t = T11 reading − directivity, the thru's input reflection is
                    // t/(tracking + match·t). Solving the thru's S-parameters for the load gives
                    // load match = (t·(s11·match − 1) + s11·tracking)/(t·(Δs·match − s22) +
                    // Δs·tracking).
                    terms13 = (DoubleComplexVector)(sData[T11] - OCX[EDF]);
                    fullResult = terms13 * (tmpLst_2 * (DoubleComplexVector)OCX[ESF] - 1.0)
                        + tmpLst_2 * (DoubleComplexVector)OCX[ERF];
                    terms24 = terms13 * (sumterms * (DoubleComplexVector)OCX[ESF] - tmpLst_9) +
                        sumterms * (DoubleComplexVector)OCX[ERF];

                    result = fullResult / terms24;

                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ELF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }

                    // Forward transmission tracking = −s21·T21 reading·tracking over the same
                    // denominator, terms24.
                    fullResult = -tmpLst_7 * (DoubleComplexVector)sData[T21] * (DoubleComplexVector)OCX[ERF];
                    result = fullResult / terms24;

                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
                else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_ABSTAT_STD ||
                    calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_ABSTAT_RTREM ||
                    calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_ABSTAT_ONLY || UseTrueThru)
                {

                    // Delay-line thru: the thru is taken as reflectionless, so its input
                    // reflection t/(tracking + match·t) is the load match seen through the line
                    // twice. D2Vector turns it back by 2θ.
                    fullResult = (DoubleComplexVector)(sData[T11] - OCX[EDF]);
                    Denominator = fullResult / ((DoubleComplexVector)OCX[ERF]
                        + (DoubleComplexVector)OCX[ESF] * fullResult);
                    result = D2Vector * Denominator;
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ELF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                    // Transmission tracking = e^{jθ}·T21 reading·(1 − source match·load
                    // match·e^{−2jθ}), which removes the line delay and the source/load mismatch.
                    fullResult = (DoubleComplexVector)(OCX[ESF] * OCX[ELF]);
                    result = DVector * (DoubleComplexVector)sData[T21] * (1.0 - fullResult * D2NVector);
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
                else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_REFLR_TSTD)
                {
                    // Here the four T11 to T22 models supply the thru's parameters. Model T11 acts
                    // as the input reflection, model T22 as the output reflection, model T12 as
                    // the transmission in the tracking term, and model T21 enters only the
                    // determinant.
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel("T11");
                    DoubleComplexVector temp_S22 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector temp_S12 = (DoubleComplexVector)GetCalStandardModel("T21");
                    DoubleComplexVector temp_S11 = (DoubleComplexVector)GetCalStandardModel("T22");
                    DoubleComplexVector sumterms = new DoubleComplexVector(NPoints);
                    DoubleComplexVector terms13 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector terms24 = new DoubleComplexVector(NPoints);

                    sumterms = tmpLst_2 * temp_S11 - temp_S12 * temp_S22;

                    terms13 = (DoubleComplexVector)(sData[T11] - OCX[EDF]);
                    fullResult = terms13 * (tmpLst_2 * (DoubleComplexVector)OCX[ESF] - 1.0)
                        + tmpLst_2 * (DoubleComplexVector)OCX[ERF];
                    terms24 = terms13 * (sumterms * (DoubleComplexVector)OCX[ESF] - temp_S11) +
                        sumterms * (DoubleComplexVector)OCX[ERF];

                    result = fullResult / terms24;

                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ELF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }

                    fullResult = -temp_S22 * (DoubleComplexVector)sData[T21] * (DoubleComplexVector)OCX[ERF];
                    result = fullResult / terms24;

                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
            }
            else
            {
                // Reverse direction: port 2's reflection terms come first, then reverse load match
                // and tracking from the T22 and T12 readings, mirroring the forward formulas.
                Perform1PCal(2);
                if (checkTrueThru)
                {
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel_S11("T12");
                    DoubleComplexVector tmpLst_7 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector tmpLst_8 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector tmpLst_9 = (DoubleComplexVector)GetCalStandardModel_S11("T12");

                    DoubleComplexVector sumterms = new DoubleComplexVector(NPoints);
                    DoubleComplexVector terms13 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector terms24 = new DoubleComplexVector(NPoints);

                    sumterms = tmpLst_2 * tmpLst_9 - tmpLst_8 * tmpLst_7;

                    // Reverse uses t = T22 reading − EDR with ESR and ERR, and the input and
                    // output reflection roles swap relative to the forward case.
                    terms13 = (DoubleComplexVector)(sData[T22] - OCX[EDR]);
                    fullResult = terms13 * (tmpLst_9 * (DoubleComplexVector)OCX[ESR] - 1.0)
                        + tmpLst_9 * (DoubleComplexVector)OCX[ERR];
                    terms24 = terms13 * (sumterms * (DoubleComplexVector)OCX[ESR] - tmpLst_2) +
                        sumterms * (DoubleComplexVector)OCX[ERR];

                    result = fullResult / terms24;

                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ELR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }

                    fullResult = -tmpLst_8 * (DoubleComplexVector)sData[T12] * (DoubleComplexVector)OCX[ERR];
                    result = fullResult / terms24;

                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
                else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_ABSTAT_STD ||
                    calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_ABSTAT_RTREM ||
                    calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_ABSTAT_ONLY || UseTrueThru)
                {

                    // Delay-line reverse: the same formulas as forward, built from the T22 reading
                    // and the reverse terms.
                    fullResult = (DoubleComplexVector)(sData[T22] - OCX[EDR]);
                    Denominator = fullResult / ((DoubleComplexVector)OCX[ERR]
                        + (DoubleComplexVector)OCX[ESR] * fullResult);
                    result = D2Vector * Denominator;
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ELR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                    fullResult = (DoubleComplexVector)(OCX[ELR] * OCX[ESR]);
                    result = DVector * (DoubleComplexVector)sData[T12] * (1.0 - fullResult * D2NVector);
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
                else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_REFLR_TSTD)
                {
                    // Mirrored roles in the reverse direction: model T22 acts as the input
                    // reflection, model T11 as the output reflection, and model T21 as the
                    // transmission in the tracking term.
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel("T11");
                    DoubleComplexVector temp_S22 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector temp_S12 = (DoubleComplexVector)GetCalStandardModel("T21");
                    DoubleComplexVector temp_S11 = (DoubleComplexVector)GetCalStandardModel("T22");
                    DoubleComplexVector sumterms = new DoubleComplexVector(NPoints);
                    DoubleComplexVector terms13 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector terms24 = new DoubleComplexVector(NPoints);

                    sumterms = tmpLst_2 * temp_S11 - temp_S12 * temp_S22;

                    terms13 = (DoubleComplexVector)(sData[T22] - OCX[EDR]);
                    fullResult = terms13 * (temp_S11 * (DoubleComplexVector)OCX[ESR] - 1.0)
                        + temp_S11 * (DoubleComplexVector)OCX[ERR];
                    terms24 = terms13 * (sumterms * (DoubleComplexVector)OCX[ESR] - tmpLst_2) +
                        sumterms * (DoubleComplexVector)OCX[ERR];

                    result = fullResult / terms24;

                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ELR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }

                    fullResult = -temp_S12 * (DoubleComplexVector)sData[T12] * (DoubleComplexVector)OCX[ERR];
                    result = fullResult / terms24;

                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
            }
            // Update X21 and X12 error terms
            PerformIsolation();
        }

        /// <summary>
        /// Recomputes one direction's load match and tracking from the reflection terms already in
        /// OCX, without re-solving those terms and without copying isolation. Unlike
        /// Perform1P2PCal, the delay-line formula is used whenever T12 is not characterised,
        /// whatever calMethod is.
        /// </summary>
        public void Perform1P2PThruUpdate(AC_MiddleTierPublic.MTEnum.CalType myModel)
        {
            DoubleVector ZVector = new DoubleVector(NPoints, 0.0);

            DoubleComplexVector Denominator = new DoubleComplexVector(NPoints);
            DoubleComplexVector fullResult = new DoubleComplexVector(NPoints);
            DoubleComplexVector result = new DoubleComplexVector(NPoints);
            DoubleVector imagcomp = new DoubleVector(NPoints);

            imagcomp = TwoPidC * this.ThruLength * this.FreqAdj;

            DoubleComplexVector DVector = new DoubleComplexVector(ZVector, imagcomp);
            DVector = NMathFunctions.Exp(DVector);
            imagcomp = 2.0 * imagcomp;
            DoubleComplexVector D2Vector = new DoubleComplexVector(ZVector, imagcomp);
            D2Vector = NMathFunctions.Exp(D2Vector);
            imagcomp = -imagcomp;
            DoubleComplexVector D2NVector = new DoubleComplexVector(ZVector, imagcomp);
            D2NVector = NMathFunctions.Exp(D2NVector);

            bool checkTrueThru = GetCalStandardModelComplexThru("T12");
            if (myModel == AC_MiddleTierPublic.MTEnum.CalType.REFLECT_TRL2)
            {
                if (checkTrueThru)
                {
                    // The same characterised-thru formulas as in Perform1P2PCal, applied to the
                    // forward reflection terms currently in OCX.
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel_S11("T12");
                    DoubleComplexVector tmpLst_7 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector tmpLst_8 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector tmpLst_9 = (DoubleComplexVector)GetCalStandardModel_S11("T12");

                    DoubleComplexVector sumterms = new DoubleComplexVector(NPoints);
                    DoubleComplexVector terms13 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector terms24 = new DoubleComplexVector(NPoints);

                    sumterms = tmpLst_2 * tmpLst_9 - tmpLst_8 * tmpLst_7;

                    terms13 = (DoubleComplexVector)(sData[T11] - OCX[EDF]);
                    fullResult = terms13 * (tmpLst_2 * (DoubleComplexVector)OCX[ESF] - 1.0)
                        + tmpLst_2 * (DoubleComplexVector)OCX[ERF];
                    terms24 = terms13 * (sumterms * (DoubleComplexVector)OCX[ESF] - tmpLst_9) +
                        sumterms * (DoubleComplexVector)OCX[ERF];

                    result = fullResult / terms24;

                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ELF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }

                    fullResult = -tmpLst_7 * (DoubleComplexVector)sData[T21] * (DoubleComplexVector)OCX[ERF];
                    result = fullResult / terms24;

                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
                else
                {
                    // Delay-line forward update, using the current forward reflection terms.
                    fullResult = (DoubleComplexVector)(sData[T11] - OCX[EDF]);
                    Denominator = fullResult / ((DoubleComplexVector)OCX[ERF]
                        + (DoubleComplexVector)OCX[ESF] * fullResult);
                    result = D2Vector * Denominator;
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ELF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                    fullResult = (DoubleComplexVector)(OCX[ESF] * OCX[ELF]);
                    result = DVector * (DoubleComplexVector)sData[T21] * (1.0 - fullResult * D2NVector);
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
            }
            else
            {
                if (checkTrueThru)
                {

                    // Reverse characterised update, mirroring the forward block with the T22 and
                    // T12 readings.
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel_S11("T12");
                    DoubleComplexVector tmpLst_7 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector tmpLst_8 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector tmpLst_9 = (DoubleComplexVector)GetCalStandardModel_S11("T12");

                    DoubleComplexVector sumterms = new DoubleComplexVector(NPoints);
                    DoubleComplexVector terms13 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector terms24 = new DoubleComplexVector(NPoints);

                    sumterms = tmpLst_2 * tmpLst_9 - tmpLst_8 * tmpLst_7;

                    terms13 = (DoubleComplexVector)(sData[T22] - OCX[EDR]);
                    fullResult = terms13 * (tmpLst_9 * (DoubleComplexVector)OCX[ESR] - 1.0)
                        + tmpLst_9 * (DoubleComplexVector)OCX[ERR];
                    terms24 = terms13 * (sumterms * (DoubleComplexVector)OCX[ESR] - tmpLst_2) +
                        sumterms * (DoubleComplexVector)OCX[ERR];

                    result = fullResult / terms24;

                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ELR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }

                    fullResult = -tmpLst_8 * (DoubleComplexVector)sData[T12] * (DoubleComplexVector)OCX[ERR];
                    result = fullResult / terms24;

                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
                else
                {
                    fullResult = (DoubleComplexVector)(sData[T22] - OCX[EDR]);
                    Denominator = fullResult / ((DoubleComplexVector)OCX[ERR]
                        + (DoubleComplexVector)OCX[ESR] * fullResult);
                    result = D2Vector * Denominator;
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ELR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                    fullResult = (DoubleComplexVector)(OCX[ELR] * OCX[ESR]);
                    result = DVector * (DoubleComplexVector)sData[T12] * (1.0 - fullResult * D2NVector);
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
            }
        }

        //algorithm 1
        protected virtual void Perform_12TCal()
        {
            // ZVector is the zero real part for the exp(jθ) vectors, which only the delay-line
            // branch builds.
            DoubleVector ZVector = new DoubleVector(NPoints, 0.0);

            // Both ports' reflection terms are solved first, because every branch below reads EDF,
            // ESF and ERF as well as EDR, ESR and ERR.
            Perform1PCal(1);
            Perform1PCal(2);

            // Branch order matters: a characterised T12 model takes precedence over calMethod, and
            // any other calMethod without UseTrueThru leaves the thru terms unchanged.
            bool checkTrueThru = GetCalStandardModelComplexThru("T12");

            if (checkTrueThru)
            {
                DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel_S11("T12");
                DoubleComplexVector tmpLst_7 = (DoubleComplexVector)GetCalStandardModel("T12");
                DoubleComplexVector tmpLst_8 = (DoubleComplexVector)GetCalStandardModel("T12");
                DoubleComplexVector tmpLst_9 = (DoubleComplexVector)GetCalStandardModel_S11("T12");

                DoubleComplexVector sumterms = new DoubleComplexVector(NPoints);
                DoubleComplexVector terms13 = new DoubleComplexVector(NPoints);
                DoubleComplexVector terms24 = new DoubleComplexVector(NPoints);

                // The reverse terms come first, from the T22 and T12 readings; the forward terms
                // then reuse the same sumterms.
                sumterms = tmpLst_2 * tmpLst_9 - tmpLst_8 * tmpLst_7;
                terms13 = (DoubleComplexVector)(sData[T22] - OCX[EDR]);
                DoubleComplexVector fullResult = terms13 * (tmpLst_9 * (DoubleComplexVector)OCX[ESR] - 1.0)
                    + tmpLst_9 * (DoubleComplexVector)OCX[ERR];
                terms24 = terms13 * (sumterms * (DoubleComplexVector)OCX[ESR] - tmpLst_2) +
                    sumterms * (DoubleComplexVector)OCX[ERR];

                DoubleComplexVector result = fullResult / terms24;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ELR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }

                fullResult = -tmpLst_8 * (DoubleComplexVector)sData[T12] * (DoubleComplexVector)OCX[ERR];
                result = fullResult / terms24;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }
                // Forward load match and tracking, from the T11 and T21 readings.
                terms13 = (DoubleComplexVector)(sData[T11] - OCX[EDF]);
                fullResult = terms13 * (tmpLst_2 * (DoubleComplexVector)OCX[ESF] - 1.0)
                    + tmpLst_2 * (DoubleComplexVector)OCX[ERF];
                terms24 = terms13 * (sumterms * (DoubleComplexVector)OCX[ESF] - tmpLst_9) +
                    sumterms * (DoubleComplexVector)OCX[ERF];

                result = fullResult / terms24;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ELF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }

                fullResult = -tmpLst_7 * (DoubleComplexVector)sData[T21] * (DoubleComplexVector)OCX[ERF];
                result = fullResult / terms24;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }
            }
            else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_ABSTAT_STD ||
                calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_ABSTAT_RTREM ||
                calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_ABSTAT_ONLY ||
                UseTrueThru)
            {
                DoubleComplexVector fullResult_loc = new DoubleComplexVector(NPoints);
                DoubleComplexVector Denominator = new DoubleComplexVector(NPoints);

                DoubleVector imagcomp = new DoubleVector(NPoints);
                imagcomp = TwoPidC * ThruLength * FreqAdj;
                DoubleComplexVector DVector = new DoubleComplexVector(ZVector, imagcomp);
                DVector = NMathFunctions.Exp(DVector);
                imagcomp = 2.0 * imagcomp;
                DoubleComplexVector D2Vector = new DoubleComplexVector(ZVector, imagcomp);
                D2Vector = NMathFunctions.Exp(D2Vector);
                imagcomp = -imagcomp;
                DoubleComplexVector D2NVector = new DoubleComplexVector(ZVector, imagcomp);
                D2NVector = NMathFunctions.Exp(D2NVector);

                // Reverse load match from the T22 reading, then forward from T11. Each
                // transmission term below reads the load match just computed for its own
                // direction.
                fullResult_loc = (DoubleComplexVector)(sData[T22] - OCX[EDR]);
                Denominator = fullResult_loc / ((DoubleComplexVector)OCX[ERR] +
                    (DoubleComplexVector)OCX[ESR] * fullResult_loc);

                DoubleComplexVector result = D2Vector * Denominator;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ELR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }

                fullResult_loc = (DoubleComplexVector)(sData[T11] - OCX[EDF]);
                Denominator = fullResult_loc
                    / ((DoubleComplexVector)OCX[ERF] + (DoubleComplexVector)OCX[ESF] * fullResult_loc);

                result = D2Vector * Denominator;
                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ELF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }

                fullResult_loc = (DoubleComplexVector)(OCX[ESF] * OCX[ELF]);
                result = DVector * (DoubleComplexVector)sData[T21] * (1.0 - fullResult_loc * D2NVector);
                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }
                fullResult_loc = (DoubleComplexVector)(OCX[ELR] * OCX[ESR]);
                result = DVector * (DoubleComplexVector)sData[T12] * (1.0 - fullResult_loc * D2NVector);
                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }
                // In Perform_12TCal, only this delay-line branch copies the isolation terms.
                PerformIsolation();
            }
            else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_REFLR_TSTD)
            {
                // The T11 to T22 models take the same roles as in Perform1P2PCal, here for both
                // directions.
                DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel("T11");
                DoubleComplexVector temp_S22 = (DoubleComplexVector)GetCalStandardModel("T12");
                DoubleComplexVector temp_S12 = (DoubleComplexVector)GetCalStandardModel("T21");
                DoubleComplexVector temp_S11 = (DoubleComplexVector)GetCalStandardModel("T22");
                DoubleComplexVector sumterms = new DoubleComplexVector(NPoints);
                DoubleComplexVector terms13 = new DoubleComplexVector(NPoints);
                DoubleComplexVector terms24 = new DoubleComplexVector(NPoints);

                sumterms = tmpLst_2 * temp_S11 - temp_S12 * temp_S22;

                terms13 = (DoubleComplexVector)(sData[T22] - OCX[EDR]);
                DoubleComplexVector fullResult = terms13 * (temp_S11 * (DoubleComplexVector)OCX[ESR] - 1.0)
                    + temp_S11 * (DoubleComplexVector)OCX[ERR];
                terms24 = terms13 * (sumterms * (DoubleComplexVector)OCX[ESR] - tmpLst_2) +
                    sumterms * (DoubleComplexVector)OCX[ERR];

                DoubleComplexVector result = fullResult / terms24;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ELR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }

                fullResult = -temp_S12 * (DoubleComplexVector)sData[T12] * (DoubleComplexVector)OCX[ERR];
                result = fullResult / terms24;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }
                terms13 = (DoubleComplexVector)(sData[T11] - OCX[EDF]);
                fullResult = terms13 * (tmpLst_2 * (DoubleComplexVector)OCX[ESF] - 1.0)
                    + tmpLst_2 * (DoubleComplexVector)OCX[ERF];
                terms24 = terms13 * (sumterms * (DoubleComplexVector)OCX[ESF] - temp_S11) +
                    sumterms * (DoubleComplexVector)OCX[ERF];

                result = fullResult / terms24;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ELF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }

                fullResult = -temp_S22 * (DoubleComplexVector)sData[T21] * (DoubleComplexVector)OCX[ERF];
                result = fullResult / terms24;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }
            }
        }

        // algorithm 9
        protected void Perform_12T_ThruUpdate()
        {
            DoubleVector ZVector = new DoubleVector(NPoints, 0.0);

            bool checkTrueThru = GetCalStandardModelComplexThru("T12");

            // A characterised T12 uses its model unless calMethod is the SOLR method, which
            // re-solves an unknown thru. Every other case uses the delay-line formulas. Reflection
            // terms are taken from OCX as they stand, and PerformThruUpdate loads them from the
            // tracking data first.
            if (checkTrueThru == true && calMethod != AC_MiddleTierPublic.MTEnum.CalMethod.ALG_REFLR_TSTD_CW_SOLR)
            {
                // Same characterised formulas as Perform_12TCal, for both directions.
                DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel_S11("T12");
                DoubleComplexVector tmpLst_7 = (DoubleComplexVector)GetCalStandardModel("T12");
                DoubleComplexVector tmpLst_8 = (DoubleComplexVector)GetCalStandardModel("T12");
                DoubleComplexVector tmpLst_9 = (DoubleComplexVector)GetCalStandardModel_S11("T12");

                DoubleComplexVector sumterms = new DoubleComplexVector(NPoints);
                DoubleComplexVector terms13 = new DoubleComplexVector(NPoints);
                DoubleComplexVector terms24 = new DoubleComplexVector(NPoints);

                sumterms = tmpLst_2 * tmpLst_9 - tmpLst_8 * tmpLst_7;
                terms13 = (DoubleComplexVector)(sData[T22] - OCX[EDR]);
                DoubleComplexVector fullResult = terms13 * (tmpLst_9 * (DoubleComplexVector)OCX[ESR] - 1.0)
                    + tmpLst_9 * (DoubleComplexVector)OCX[ERR];
                terms24 = terms13 * (sumterms * (DoubleComplexVector)OCX[ESR] - tmpLst_2) +
                    sumterms * (DoubleComplexVector)OCX[ERR];

                DoubleComplexVector result = fullResult / terms24;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ELR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }

                fullResult = -tmpLst_8 * (DoubleComplexVector)sData[T12] * (DoubleComplexVector)OCX[ERR];
                result = fullResult / terms24;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }
                terms13 = (DoubleComplexVector)(sData[T11] - OCX[EDF]);
                fullResult = terms13 * (tmpLst_2 * (DoubleComplexVector)OCX[ESF] - 1.0)
                    + tmpLst_2 * (DoubleComplexVector)OCX[ERF];
                terms24 = terms13 * (sumterms * (DoubleComplexVector)OCX[ESF] - tmpLst_9) +
                    sumterms * (DoubleComplexVector)OCX[ERF];

                result = fullResult / terms24;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ELF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }

                fullResult = -tmpLst_7 * (DoubleComplexVector)sData[T21] * (DoubleComplexVector)OCX[ERF];
                result = fullResult / terms24;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }
            }
            else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_REFLR_TSTD_CW_SOLR)
            {
                // The SOLR solve copies isolation only when IncludeIsolation is set.
                PerformThruCal_SOLR();
            }
            else
            {
                // Delay-line update for both directions, identical to the delay-line branch of
                // Perform_12TCal except that isolation is not copied.
                DoubleComplexVector fullResult_loc = new DoubleComplexVector(NPoints);
                DoubleComplexVector Denominator = new DoubleComplexVector(NPoints);

                DoubleVector imagcomp = new DoubleVector(NPoints);
                imagcomp = TwoPidC * ThruLength * FreqAdj;
                DoubleComplexVector DVector = new DoubleComplexVector(ZVector, imagcomp);
                DVector = NMathFunctions.Exp(DVector);
                imagcomp = 2.0 * imagcomp;
                DoubleComplexVector D2Vector = new DoubleComplexVector(ZVector, imagcomp);
                D2Vector = NMathFunctions.Exp(D2Vector);
                imagcomp = -imagcomp;
                DoubleComplexVector D2NVector = new DoubleComplexVector(ZVector, imagcomp);
                D2NVector = NMathFunctions.Exp(D2NVector);

                fullResult_loc = (DoubleComplexVector)(sData[T22] - OCX[EDR]);
                Denominator = fullResult_loc / ((DoubleComplexVector)OCX[ERR] +
                    (DoubleComplexVector)OCX[ESR] * fullResult_loc);

                DoubleComplexVector result = D2Vector * Denominator;

                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ELR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }

                fullResult_loc = (DoubleComplexVector)(sData[T11] - OCX[EDF]);
                Denominator = fullResult_loc
                    / ((DoubleComplexVector)OCX[ERF] + (DoubleComplexVector)OCX[ESF] * fullResult_loc);

                result = D2Vector * Denominator;
                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ELF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }

                fullResult_loc = (DoubleComplexVector)(OCX[ESF] * OCX[ELF]);
                result = DVector * (DoubleComplexVector)sData[T21] * (1.0 - fullResult_loc * D2NVector);
                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }
                fullResult_loc = (DoubleComplexVector)(OCX[ELR] * OCX[ESR]);
                result = DVector * (DoubleComplexVector)sData[T12] * (1.0 - fullResult_loc * D2NVector);
                for (int ii = 0; ii < this.NPoints; ii++)
                {
                    OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                }
            }
        }

        /// <summary>
        /// X21 x12 calc
        /// </summary>
        protected void PerformIsolation()
        {
            // EXF takes the X21 data and EXR the X12 data, each narrowed to single precision. Both
            // data sets must hold at least NPoints values.
            DoubleComplexVector ExtXback = (DoubleComplexVector)DataOut("X21");
            DoubleComplexVector ExtXPoint = (DoubleComplexVector)DataOut("X12");
            for (int ii = 0; ii < this.NPoints; ii++)
            {
                OCX[EXF][ii] = new FloatComplex(ExtXback[ii].Real, ExtXback[ii].Imag);
                OCX[EXR][ii] = new FloatComplex(ExtXPoint[ii].Real, ExtXPoint[ii].Imag);
            }
        }
        #endregion
        /// <summary>
        /// Factory sequence: transmission tracking in both directions first (each step also copies
        /// isolation), then both one-port solves, then copies to the factory and working term sets,
        /// then the spline rebuild. The transmission steps read only thru readings and models, so
        /// they do not depend on the one-port results.
        /// </summary>
        public override void PerformFactoryCal()
        {
            this.AdjustFreqNow();
            // ThruLength must be set before PerformTransFreqCal, which multiplies it into the thru
            // phase.
            this.ThruLength = GetCalStandardModelParam("T12", "LENGTH");

            this.PerformTransFreqCal(AC_MiddleTierPublic.MTEnum.CalType.OPEN_TRL4);
            this.PerformTransFreqCal(AC_MiddleTierPublic.MTEnum.CalType.THRU_TRL5);
            this.Perform1PCal(1);
            this.Perform1PCal(2);
            // Copies to the factory set first and then to the working set, from the same OCX
            // contents.
            this.copyOCXtoMTFactory();
            this.copyOCXtoMT();
            this.setupSplineFunctions();
        }

        /// <summary>
        /// Refreshes the adjusted frequencies for a microstrip or waveguide reference plane. Then,
        /// for NORMAL_12T only, it recomputes the thru terms from the reflection terms already in
        /// OCX; every other model just copies OCX on.
        /// </summary>
        public override void PerformHybridCal()
        {
            this.AdjustFreqNow();
            // Without a channel, the reference-plane step is skipped and the frequencies set by
            // AdjustFreqNow stand.
            if (this.ChannelAccessPoint != null)
            {
                List<double> myFreq = new List<double>(NPoints);

                for (int ii = 0; ii < NPoints; ii++)
                {
                    // Maps each point through FrequencyIndexes, the same mapping the swept init
                    // uses.
                    myFreq.Add(this.ChannelAccessPoint.FrequencyList[this.ChannelAccessPoint.FrequencyIndexes[ii]]);
                }

                AC_MiddleTierPublic.PostProcessing.IReferencePlane refPlane = this.ChannelAccessPoint.ReferencePlane;
                AC_MiddleTierPublic.MTEnum.LineType refPlaneType = refPlane.LineType;

                if (refPlaneType == AC_MiddleTierPublic.MTEnum.LineType.MICROSTRIP)
                {
                    this.MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.EffectiveDielectric, refPlane.MicroStripParams.EffectiveDielectric);
                    this.MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.StripWidth, refPlane.MicroStripParams.StripWidth);
                    this.MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.SubstrateDielectric, refPlane.MicroStripParams.SubstrateDielectric);
                    this.MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.SubstrateThickness, refPlane.MicroStripParams.SubstrateThickness);
                    this.MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.Impedance, refPlane.MicroStripParams.Impedance);
                    // The list is handed to adjustMSFreq, and its entries then overwrite
                    // m_FreqAdjusted point by point. Any other line type leaves m_FreqAdjusted as
                    // it was.
                    this.adjustMSFreq(myFreq); // ref plane update
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        m_FreqAdjusted[ii] = myFreq[ii];
                    }
                }
                else if (refPlaneType == AC_MiddleTierPublic.MTEnum.LineType.WAVEGUIDE)
                {
                    this.WaveGuideDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.Dielectric, refPlane.WaveGuideParams.Dielectric);
                    this.WaveGuideDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.CutOff, refPlane.WaveGuideParams.CutOffFrequency);
                    // Waveguide needs only the dielectric and cutoff frequency, followed by the
                    // same copy into m_FreqAdjusted.
                    this.adjustWGFreq(myFreq);// ref plane update
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        m_FreqAdjusted[ii] = myFreq[ii];
                    }
                }
            }
            this.ThruLength = GetCalStandardModelParam("T12", "LENGTH");
            // Only NORMAL_12T has a hybrid update; for any other ErrorModel this switch does
            // nothing.
            switch (ErrorModel)
            {
                case AC_MiddleTierPublic.MTEnum.CalType.NORMAL_12T:
                    this.Perform_12T_ThruUpdate();
                    break;
            }

            // Runs for every ErrorModel, so unchanged terms are copied on as well.
            this.copyOCXtoMT();
        }

        /// <summary>
        /// main SOLT calibration function, used to branch to the different cal methods
        /// </summary>
        public override void PerformCal()
        {
            // notify the model that we are about to cal
            this.AdjustFreqNow();
            // Reloaded from the T12 model on every cal, overwriting any value set through the
            // property.
            this.ThruLength = GetCalStandardModelParam("T12", "LENGTH");
            switch (ErrorModel)
            {
                case AC_MiddleTierPublic.MTEnum.CalType.NORMAL_12T:
                    // NORMAL_12T with the SOLR method solves an unknown thru. Any other method
                    // goes through Perform_12TCal with a characterised or delay-line thru.
                    if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_REFLR_TSTD_CW_SOLR)
                    {
                        this.Perform_12TCal_SOLR();
                    }
                    else
                    {
                        this.Perform_12TCal();
                    }
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.ONE_PORT:
                    // If CalPort is neither ONE nor TWO, nothing is solved, but OCX is still
                    // copied at the end.
                    if (this.CalPort == AC_MiddleTierPublic.MTEnum.CalPort.ONE)
                    {
                        this.Perform1PCal(1);
                    }
                    else if (this.CalPort == AC_MiddleTierPublic.MTEnum.CalPort.TWO)
                    {
                        this.Perform1PCal(2);
                    }
                    break;
                // BOTH_TWO solves both sets of reflection terms and no thru terms.
                case AC_MiddleTierPublic.MTEnum.CalType.BOTH_TWO:
                    this.Perform1PCal(1);
                    this.Perform1PCal(2);
                    break;

                // OPEN_TRL4 and THRU_TRL5 each fill a single transmission tracking term and leave
                // the reflection terms as they are.
                case AC_MiddleTierPublic.MTEnum.CalType.OPEN_TRL4:
                    this.PerformTransFreqCal(AC_MiddleTierPublic.MTEnum.CalType.OPEN_TRL4);
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.THRU_TRL5:
                    this.PerformTransFreqCal(AC_MiddleTierPublic.MTEnum.CalType.THRU_TRL5);
                    break;
                // REFLECT_TRL2 and UNKNOWERR go to Perform1P2PCal, which works forward and in
                // reverse respectively.
                case AC_MiddleTierPublic.MTEnum.CalType.REFLECT_TRL2:
                    this.Perform1P2PCal(AC_MiddleTierPublic.MTEnum.CalType.REFLECT_TRL2);
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.UNKNOWERR:
                    this.Perform1P2PCal(AC_MiddleTierPublic.MTEnum.CalType.UNKNOWERR);
                    break;

                // OPEN_SHORT_ONLY fills both transmission tracking terms, forward then reverse.
                case AC_MiddleTierPublic.MTEnum.CalType.OPEN_SHORT_ONLY:
                    this.PerformTransFreqCal(AC_MiddleTierPublic.MTEnum.CalType.OPEN_TRL4);
                    this.PerformTransFreqCal(AC_MiddleTierPublic.MTEnum.CalType.THRU_TRL5);
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.ONE_PORT_RESP_ONLY:
                    if (this.CalPort == AC_MiddleTierPublic.MTEnum.CalPort.ONE)
                    {
                        this.Perform1PResponseCal(1);
                    }
                    else if (this.CalPort == AC_MiddleTierPublic.MTEnum.CalPort.TWO)
                    {
                        this.Perform1PResponseCal(2);
                    }
                    break;
                    
                // BOTH_TWO_RESP_ONLY sets tracking on both ports from the directivity already
                // stored.
                case AC_MiddleTierPublic.MTEnum.CalType.BOTH_TWO_RESP_ONLY:
                    this.Perform1PResponseCal(1);
                    this.Perform1PResponseCal(2);
                    break;

            }
            // Runs for every ErrorModel, including those the switch does not list.
            this.copyOCXtoMT();
        }

        /// <summary>
        /// perform an assurance test that can be called at any time. The same algorithm as the calibration will be used.
        /// </summary>
        public override AC_MiddleTierPublic.MTEnum.CalStatus PerformAssurance()
        {
            // The result defaults to FAIL, so the ALG_REFLR_TSTD method, or any ErrorModel without
            // a case below, reports FAIL.
            AC_MiddleTierPublic.MTEnum.CalStatus answer = AC_MiddleTierPublic.MTEnum.CalStatus.FAIL;
            AC_MiddleTierPublic.MTEnum.CalStatus answerP1 = AC_MiddleTierPublic.MTEnum.CalStatus.FAIL;
            AC_MiddleTierPublic.MTEnum.CalStatus answerP2 = AC_MiddleTierPublic.MTEnum.CalStatus.FAIL;

            if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_REFLR_TSTD)
            {
                return answer;
            }

            switch (ErrorModel)
            {
                case AC_MiddleTierPublic.MTEnum.CalType.NORMAL_12T:
                    answer = this.Perform_12TAssurance();
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.ONE_PORT:
                    if (this.CalPort == AC_MiddleTierPublic.MTEnum.CalPort.ONE)
                    {
                        answer = this.Perform1PAssurance(1);
                    }
                    else if (this.CalPort == AC_MiddleTierPublic.MTEnum.CalPort.TWO)
                    {
                        answer = this.Perform1PAssurance(2);
                    }
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.BOTH_TWO:
                    // Both ports are checked even when the first fails, and PASS requires both.
                    answerP1 = this.Perform1PAssurance(1);
                    answerP2 = this.Perform1PAssurance(2);

                    if (answerP1 == AC_MiddleTierPublic.MTEnum.CalStatus.PASS && answerP2 == AC_MiddleTierPublic.MTEnum.CalStatus.PASS)
                    {
                        answer = AC_MiddleTierPublic.MTEnum.CalStatus.PASS;
                    }
                    else
                    {
                        answer = AC_MiddleTierPublic.MTEnum.CalStatus.FAIL;
                    }
                    break;

                case AC_MiddleTierPublic.MTEnum.CalType.REFLECT_TRL2:
                    answer = this.Perform1PAssurance(1);// S11 measure
                    break;

                case AC_MiddleTierPublic.MTEnum.CalType.UNKNOWERR:
                    answer = this.Perform1PAssurance(2);// S22 measure
                    break;
            }

            return answer;
        }

        /// <summary>
        /// Feeds the assurance readings through DJCorrection with the current terms and checks the
        /// corrected magnitudes against bands around the expected magnitudes. REFLECT_TRL2 checks
        /// S11 and S21, UNKNOWERR checks S22 and S12, and any other model passes. A value passes
        /// when |corrected| lies within expected ± factor·release.
        /// </summary>
        protected virtual AC_MiddleTierPublic.MTEnum.CalStatus Perform1P2PAssurance(AC_MiddleTierPublic.MTEnum.CalType calType)
        {
            AC_MiddleTierPublic.MTEnum.CalStatus answer = AC_MiddleTierPublic.MTEnum.CalStatus.PASS;
            List<double> eps11ReleaseList = new List<double>();
            List<double> eps12ReleaseList = new List<double>();
            List<double> eps21ReleaseList = new List<double>();
            List<double> eps22ReleaseList = new List<double>();
            // The band scale is 2.0 unless the IF bandwidth per averaged sweep exceeds 10; see
            // getMyFactor.
            double myFactor = getMyFactor();

            if (calType == AC_MiddleTierPublic.MTEnum.CalType.REFLECT_TRL2)
            {
                //match = 1 on port A
                DoubleComplexVector STrk1Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11, this.ErrorModel, this.calMethod);
                DoubleComplexVector STrk2Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S12, this.ErrorModel, this.calMethod);
                DoubleComplexVector STrk3Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S21, this.ErrorModel, this.calMethod);
                DoubleComplexVector STrk4Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22, this.ErrorModel, this.calMethod);

                //match = 1 on port A
                FloatComplexVector SM1Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11, this.ErrorModel, this.calMethod);
                FloatComplexVector SM2Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S12, this.ErrorModel, this.calMethod);
                FloatComplexVector SM3Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S21, this.ErrorModel, this.calMethod);
                FloatComplexVector SM4Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22, this.ErrorModel, this.calMethod);


                // All four raw readings go in before DJCorrection, which produces the S11C to S22C
                // values read back below.
                this.DataIn("S11R", SM1Ref);
                this.DataIn("S12R", SM2Ref);
                this.DataIn("S21R", SM3Ref);
                this.DataIn("S22R", SM4Ref);

                this.DJCorrection();

                FloatComplexVector SM1Corr = this.DataOut("S11C");
                FloatComplexVector SM2Corr = this.DataOut("S12C");
                FloatComplexVector SM3Corr = this.DataOut("S21C");
                FloatComplexVector SM4Corr = this.DataOut("S22C");


                // Fixed constants of the release formula. CG scales the |S12|·|S21| term and |S22|
                // in its denominator, DG scales the transmission bound, and BG sets denom.
                double AG = 0.015;
                double BG = 0.020;
                double CG = 0.30;
                double DG = 1.10;
                double EG = 0.99;
                double FG = 0.01;
                int numFail = 0;
                for (int ii = 0; ii < NPoints; ii++)
                {
                    double ta11_pt0 = NMathFunctions.Abs(STrk1Ref[ii]);
                    double ta12_pt0 = NMathFunctions.Abs(STrk2Ref[ii]);
                    double ta21_pt0 = NMathFunctions.Abs(STrk3Ref[ii]);
                    double ta22_pt0 = NMathFunctions.Abs(STrk4Ref[ii]);

                    double ma11_pt0 = NMathFunctions.Abs(SM1Corr[ii]);
                    double ma21_pt0 = NMathFunctions.Abs(SM3Corr[ii]);


                    // The reflection bound adds CG·|S12|·|S21|/(1 − CG·|S22|) to the expected
                    // |S11|.
                    double den_st11 = ta11_pt0 + CG * ta12_pt0 * ta21_pt0 / (1 - CG * ta22_pt0);
                    double denom11 = 1.0 - BG * den_st11;
                    // Example: expected |S11| = 0.5 with the other magnitudes 0 gives den = 0.5
                    // and denom = 0.99. The sum is 0.5/0.99·0.99 + 0.015 + 0.005 = 0.52, so
                    // release is 0.02; with factor 2 the band is 0.46 to 0.54.
                    double st11_release = -ta11_pt0 + Math.Abs(AG + den_st11 / denom11 * EG + FG * ta11_pt0);
                    // st11_min is the upper limit (expected + band) and st11_max the lower one; a
                    // reading outside either one counts as a failure.
                    double st11_min = +ta11_pt0 + myFactor * st11_release;
                    double st11_max = +ta11_pt0 - myFactor * st11_release;
                    eps11ReleaseList.Add(myFactor * st11_release);
                    if (ma11_pt0 > st11_min || ma11_pt0 < st11_max)
                    {
                        numFail++;
                    }

                    // den_st11 is reused for the transmission bound |S21|·DG/(1 − CG·|S22|), but
                    // is still divided by denom11 from the reflection step.
                    den_st11 = ta21_pt0 * (DG / (1.0 - CG * ta22_pt0));
                    double st21_release = -ta21_pt0 + Math.Abs(AG + den_st11 / denom11 * EG + FG * ta21_pt0);
                    double st21_min = +ta21_pt0 + myFactor * st21_release;
                    double st21_max = +ta21_pt0 - myFactor * st21_release;
                    eps21ReleaseList.Add(myFactor * st21_release);
                    if (ma21_pt0 > st21_min || ma21_pt0 < st21_max)
                    {
                        numFail++;
                    }
                }
                // The release bands are written out only when debug output is enabled; see
                // writeDouble.
                writeDouble("eps11", eps11ReleaseList);
                writeDouble("eps21", eps21ReleaseList);

                // Allows 3 failures per whole 10,000 points, so below 10,000 points a single
                // failure fails the check, and 25,000 points allow 6. The two checks at each point
                // count separately.
                int total =(int)( 3.0 * Math.Floor((double)NPoints / (double)10000));
                if (numFail > total)
                {
                    answer = AC_MiddleTierPublic.MTEnum.CalStatus.FAIL;
                }
            }
            else if (calType == AC_MiddleTierPublic.MTEnum.CalType.UNKNOWERR)
            {
                //match = 1 on port B
                DoubleComplexVector STrk1Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11, this.ErrorModel, this.calMethod);
                DoubleComplexVector STrk2Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S12, this.ErrorModel, this.calMethod);
                DoubleComplexVector STrk3Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S21, this.ErrorModel, this.calMethod);
                DoubleComplexVector STrk4Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22, this.ErrorModel, this.calMethod);

                //match = 1 on port B
                FloatComplexVector SM1Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11, this.ErrorModel, this.calMethod);
                FloatComplexVector SM2Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S12, this.ErrorModel, this.calMethod);
                FloatComplexVector SM3Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S21, this.ErrorModel, this.calMethod);
                FloatComplexVector SM4Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22, this.ErrorModel, this.calMethod);

                this.DataIn("S11R", SM1Ref);
                this.DataIn("S12R", SM2Ref);
                this.DataIn("S21R", SM3Ref);
                this.DataIn("S22R", SM4Ref);

                this.DJCorrection();

                FloatComplexVector SM1Corr = this.DataOut("S11C");
                FloatComplexVector SM2Corr = this.DataOut("S12C");
                FloatComplexVector SM3Corr = this.DataOut("S21C");
                FloatComplexVector SM4Corr = this.DataOut("S22C");

                double AG = 0.015;
                double BG = 0.020;
                double CG = 0.30;
                double DG = 1.10;
                double EG = 0.99;
                double FG = 0.01;

                int numFail = 0;
                for (int ii = 0; ii < NPoints; ii++)
                {
                    double ta11_pt0 = NMathFunctions.Abs(STrk1Ref[ii]);
                    double ta12_pt0 = NMathFunctions.Abs(STrk2Ref[ii]);
                    double ta21_pt0 = NMathFunctions.Abs(STrk3Ref[ii]);
                    double ta22_pt0 = NMathFunctions.Abs(STrk4Ref[ii]);

                    double ma12_pt0 = NMathFunctions.Abs(SM2Corr[ii]);
                    double ma22_pt0 = NMathFunctions.Abs(SM4Corr[ii]);

                    // Mirrors the port-1 bound, with S22 as the reflection and S11 in the coupling
                    // denominator.
                    double den_st22 = ta22_pt0 + CG * ta12_pt0
                        * ta21_pt0 / (1.0 - CG * ta11_pt0);
                    double denom22 = 1.0 - BG * den_st22;
                    double st22_release = -ta22_pt0 + Math.Abs(AG + den_st22 / denom22 * EG + FG * ta22_pt0);
                    double st22_min = +ta22_pt0 + myFactor * st22_release;
                    double st22_max = +ta22_pt0 - myFactor * st22_release;
                    eps22ReleaseList.Add(myFactor * st22_release);
                    if (ma22_pt0 > st22_min || ma22_pt0 < st22_max)
                    {
                        numFail++;
                    }

                    // The S12 bound reuses denom22 from the S22 step, just as S21 reuses denom11.
                    den_st22 = ta12_pt0 * (DG / (1.0 - CG * ta11_pt0));
                    double st12_release = -ta12_pt0 + Math.Abs(AG + den_st22 / denom22 * EG + FG * ta12_pt0);
                    double st12_min = +ta12_pt0 + myFactor * st12_release;
                    double st12_max = +ta12_pt0 - myFactor * st12_release;
                    eps12ReleaseList.Add(myFactor * st12_release);
                    if (ma12_pt0 > st12_min || ma12_pt0 < st12_max)
                    {
                        numFail++;
                    }
                }
                writeDouble("eps12", eps12ReleaseList);
                writeDouble("eps22", eps22ReleaseList);

                int total = (int)(3.0 * Math.Floor((double)NPoints / (double)10000));
                if (numFail > total)
                {
                    answer = AC_MiddleTierPublic.MTEnum.CalStatus.FAIL;
                }
            }
            return answer;
        }

        /// <summary>
        /// function to calculate the result of the assurance for the calibration.
        /// We add a new function that does not depend on the sensor readings,
        /// instead each call to the standards list module yields the standard
        /// vector and the uncert value
        /// </summary>
        /// <param name="myPort">port number (1 or 2)</param>
        /// <returns>status of pass or fail if more than 0.03% of the number of points are failing</returns>
        protected virtual AC_MiddleTierPublic.MTEnum.CalStatus Perform1PAssurance(int myPort)
        {
            // factor is forced to 2.0 for a single-point sweep, whatever getMyFactor returns.
            AC_MiddleTierPublic.MTEnum.CalStatus answer = AC_MiddleTierPublic.MTEnum.CalStatus.PASS;
            List<double> eps11ReleaseList = new List<double>();
            List<double> eps22ReleaseList = new List<double>();
            double factor = getMyFactor();
            if (NPoints == 1)
            {
                factor = 2.0;
            }

            if (myPort == 1)
            {
                DoubleComplexVector STrk1Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11, this.ErrorModel, this.calMethod);
                
                //match = 1 on port A
                FloatComplexVector SM1Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11, this.ErrorModel, this.calMethod);
                
                // Only the S11 reading is fed in here before DJCorrection, and only S11C is read
                // back.
                this.DataIn("S11R", SM1Ref);

                this.DJCorrection();

                FloatComplexVector SM1Corr = this.DataOut("S11C");

                double AG = 0.015;
                double BG = 0.020;
                double CG = 0.99;
                double FG = 0.01;
                double WG = 0.002;
                int numFail = 0;
                for (int ii = 0; ii < NPoints; ii++)
                {
                    double ta11_pt0 = NMathFunctions.Abs(STrk1Ref[ii]);
                    double ma11_pt0 = NMathFunctions.Abs(SM1Corr[ii]);
                    // Example: expected magnitude 0.5 gives 0.5·0.99/(1 − 0.02·0.5) = 0.5, plus
                    // 0.015 + 0.005 + 0.002, so release = 0.522 − 0.5 = 0.022. With factor 2, the
                    // pass band is 0.456 to 0.544.
                    double st11_release = -ta11_pt0 + Math.Abs(AG + ta11_pt0 * CG / (1.0 - BG * ta11_pt0) + FG * ta11_pt0 + WG);
                    double st11_min = +ta11_pt0 + factor * st11_release;
                    double st11_max = +ta11_pt0 - factor * st11_release;
                    eps11ReleaseList.Add(factor * st11_release);
                    if (ma11_pt0 > st11_min || ma11_pt0 < st11_max)
                    {
                        numFail++;
                    }
                }
                writeDouble("eps11", eps11ReleaseList);

                // The same allowance as in the two-port checks: no failure at all below 10,000
                // points.
                int total = (int)(3.0 * Math.Floor((double)NPoints / (double)10000));
                if (numFail > total)
                {
                    answer = AC_MiddleTierPublic.MTEnum.CalStatus.FAIL;
                }
            }
            else if (myPort == 2)
            {
                DoubleComplexVector STrk4Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22, this.ErrorModel, this.calMethod);
                
                //match = 1 on port B
                FloatComplexVector SM4Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22, this.ErrorModel, this.calMethod);
                
                // Port 2 mirrors port 1, using the S22 reading and the S22 assurance standard.
                this.DataIn("S22R", SM4Ref);
                this.DJCorrection();
                FloatComplexVector SM4Corr = this.DataOut("S22C");

                double AG = 0.015;
                double BG = 0.020;
                double CG = 0.99;
                double FG = 0.01;
                double WG = 0.002;
                int numFail = 0;
                for (int ii = 0; ii < NPoints; ii++)
                {
                    double ta22_pt0 = NMathFunctions.Abs(STrk4Ref[ii]);
                    double ma22_pt0 = NMathFunctions.Abs(SM4Corr[ii]);
                    double st22_release = -ta22_pt0 + Math.Abs(AG + ta22_pt0 * CG / (1.0 - BG * ta22_pt0) + FG * ta22_pt0 + WG);
                    double st22_min = +ta22_pt0 + factor * st22_release;
                    double st22_max = +ta22_pt0 - factor * st22_release;
                    eps22ReleaseList.Add(factor * st22_release);
                    if (ma22_pt0 > st22_min || ma22_pt0 < st22_max)
                    {
                        numFail++;
                    }
                }
                writeDouble("eps22", eps22ReleaseList);

                int total = (int)(3.0 * Math.Floor((double)NPoints / (double)10000));
                if (numFail > total)
                {
                    answer = AC_MiddleTierPublic.MTEnum.CalStatus.FAIL;
                }

            }
            return answer;
        }

        /// <summary>
        /// function to calculate the result of the assurance for the calibration.
        /// We add a new function that does not depend on the sensor readings,
        /// instead each call to the standards list module yields the standard
        /// vector and the uncert value
        /// </summary>
        /// <returns>AC_MiddleTierPublic.MTEnum.CalStatus</returns>
        protected virtual AC_MiddleTierPublic.MTEnum.CalStatus Perform_12TAssurance()
        {
            AC_MiddleTierPublic.MTEnum.CalStatus answer = AC_MiddleTierPublic.MTEnum.CalStatus.PASS;

            DoubleComplexVector STrk1Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11, this.ErrorModel, this.calMethod);
            DoubleComplexVector STrk2Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S12, this.ErrorModel, this.calMethod);
            DoubleComplexVector STrk3Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S21, this.ErrorModel, this.calMethod);
            DoubleComplexVector STrk4Ref = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22, this.ErrorModel, this.calMethod);

            FloatComplexVector SM1Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11, this.ErrorModel, this.calMethod);
            FloatComplexVector SM2Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S12, this.ErrorModel, this.calMethod);
            FloatComplexVector SM3Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S21, this.ErrorModel, this.calMethod);
            FloatComplexVector SM4Ref = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22, this.ErrorModel, this.calMethod);


            this.DataIn("S11R", SM1Ref);
            this.DataIn("S12R", SM2Ref);
            this.DataIn("S21R", SM3Ref);
            this.DataIn("S22R", SM4Ref);

            this.DJCorrection();

            FloatComplexVector SM1Corr = this.DataOut("S11C");
            FloatComplexVector SM2Corr = this.DataOut("S12C");
            FloatComplexVector SM3Corr = this.DataOut("S21C");
            FloatComplexVector SM4Corr = this.DataOut("S22C");


            // These constants differ from the single-direction check: CG = 0.01 makes the coupling
            // term small, DG = 0.99, and WG adds 0.002 to the two reflection bounds only.
            double AG = 0.015;
            double BG = 0.020;
            double CG = 0.01;
            double DG = 0.99;
            double EG = 0.99;
            double FG = 0.01;
            double WG = 0.002;
            double factor = getMyFactor();
            int numFail = 0;
            List<double> eps11ReleaseList = new List<double>();
            List<double> eps12ReleaseList = new List<double>();
            List<double> eps21ReleaseList = new List<double>();
            List<double> eps22ReleaseList = new List<double>();
            for (int ii = 0; ii < NPoints; ii++)
            {
                double ta11_pt0 = NMathFunctions.Abs(STrk1Ref[ii]);
                double ta12_pt0 = NMathFunctions.Abs(STrk2Ref[ii]);
                double ta21_pt0 = NMathFunctions.Abs(STrk3Ref[ii]);
                double ta22_pt0 = NMathFunctions.Abs(STrk4Ref[ii]);

                double ma11_pt0 = NMathFunctions.Abs(SM1Corr[ii]);
                double ma12_pt0 = NMathFunctions.Abs(SM2Corr[ii]);
                double ma21_pt0 = NMathFunctions.Abs(SM3Corr[ii]);
                double ma22_pt0 = NMathFunctions.Abs(SM4Corr[ii]);

                // The same bound as in Perform1P2PAssurance, but with these constants, applied to
                // S11, S21, S22 and S12 in turn, so each point can add up to four failures.
                double den_st11 = ta11_pt0 + CG * ta12_pt0 * ta21_pt0 / (1.0 - CG * ta22_pt0);
                double denom11 = 1.0 - BG * den_st11;
                double st11_release = -ta11_pt0 + Math.Abs(AG + den_st11 / denom11 * EG + FG * ta11_pt0 + WG);
                double st11_min = +ta11_pt0 + factor * st11_release;
                double st11_max = +ta11_pt0 - factor * st11_release;
                eps11ReleaseList.Add(factor * st11_release);
                if (ma11_pt0 > st11_min || ma11_pt0 < st11_max)
                {
                    numFail++;
                }

                // The S21 bound reuses denom11 from the S11 step, and the S12 bound below reuses
                // denom22.
                den_st11 = ta21_pt0 * (DG / (1.0 - CG * ta22_pt0));
                double st21_release = -ta21_pt0 + Math.Abs(AG + den_st11 / denom11 * EG + FG * ta21_pt0);
                double st21_min = +ta21_pt0 + factor * st21_release;
                double st21_max = +ta21_pt0 - factor * st21_release;
                eps21ReleaseList.Add(factor * st21_release);
                if (ma21_pt0 > st21_min || ma21_pt0 < st21_max)
                {
                    numFail++;
                }

                double den_st22 = ta22_pt0 + CG * ta12_pt0 * ta21_pt0 / (1.0 - CG * ta11_pt0);
                double denom22 = 1.0 - BG * den_st22;
                double st22_release = -ta22_pt0 + Math.Abs(AG + den_st22 / denom22 * EG + FG * ta22_pt0 + WG );
                double st22_min = +ta22_pt0 + factor * st22_release;
                double st22_max = +ta22_pt0 - factor * st22_release;
                eps22ReleaseList.Add(factor * st22_release);
                if (ma22_pt0 > st22_min || ma22_pt0 < st22_max)
                {
                    numFail++;
                }

                den_st22 = ta12_pt0 * (DG / (1.0 - CG * ta11_pt0));
                double st12_release = -ta12_pt0 + Math.Abs(AG + den_st22 / denom22 * EG + FG * ta12_pt0);
                double st12_min = +ta12_pt0 + factor * st12_release;
                double st12_max = +ta12_pt0 - factor * st12_release;
                eps12ReleaseList.Add(factor * st12_release);
                if (ma12_pt0 > st12_min || ma12_pt0 < st12_max)
                {
                    numFail++;
                }
            }
            // Written out only when debug output is enabled.
            writeDouble("eps11", eps11ReleaseList);
            writeDouble("eps12", eps12ReleaseList);
            writeDouble("eps21", eps21ReleaseList);
            writeDouble("eps22", eps22ReleaseList);

            // The same 3-per-10,000 failure allowance, counted over all four parameters together.
            int total = (int)(3.0 * Math.Floor((double)NPoints / (double)10000));
            if (numFail > total)
            {
                answer = AC_MiddleTierPublic.MTEnum.CalStatus.FAIL;
            }

            return answer;
        }

        /// <summary>
        /// full function that computes the assurance factor
        /// </summary>
        /// <returns>(double)</returns>
        private double getMyFactor()
        {
            // Example: with averaging on, IFBW 1000 and factor 10, the ratio 100 exceeds 10, so
            // the result is 2·√(1000/100) ≈ 6.32. With averaging off and IFBW 1000 it is 2·√100 =
            // 20. Any exception, such as one from a null ChannelAccessPoint, returns 2.0.
            try
            {
                double answer = 2.0;// default value
                double totalAve = (double)this.ChannelAccessPoint.AveragingControl.AveragingFactor;
                double totalIFBW = (double)this.ChannelAccessPoint.AveragingControl.IFBWVal;
                bool avep = this.ChannelAccessPoint.AveragingControl.AveragingIsOn;


                if (avep)// averaging on
                {
                    // A ratio of 10 or less keeps the default factor of 2.
                    if (totalIFBW / totalAve <= 10)
                    {
                        answer = 2.0;
                    }
                    else
                    {
                        answer = 2.0 * Math.Sqrt(totalIFBW / (10 * totalAve));
                    }
                }
                else// averaging off
                {
                    if (totalIFBW <= 10)
                    {
                        answer = 2.0;
                    }
                    else
                    {
                        answer = 2.0 * Math.Sqrt((totalIFBW) / (10.0));
                    }
                }
                return answer;
            }
            catch
            {
                return 2.0;
            }
        }

        /// <summary>
        /// get the vectors for the standards that we need for the assurance
        /// from standards lookup table
        /// </summary>
        /// <param name="mySP">AC_MiddleTierPublic.MTEnum.ResponseEnum</param>
        /// <param name="calType">AC_MiddleTierPublic.MTEnum.CalType</param>
        /// <param name="calMethod">AC_MiddleTierPublic.MTEnum.CalMethod</param>
        /// <returns>null or a double complex vector of the standards for the assurance</returns>
        private DoubleComplexVector getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum mySP, AC_MiddleTierPublic.MTEnum.CalType calType,
            AC_MiddleTierPublic.MTEnum.CalMethod calMethod)
        {
            // The ALG_REFLR_TSTD method and the NORMAL_12T model both read the ASSUR models. Any
            // other combination reads LLL1 or LLL2, with S12 and S21 also falling back to LLL1. A
            // ResponseEnum value outside the first two switches leaves the result null.
            DoubleComplexVector answer = null;
            if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_REFLR_TSTD)
            {
                switch (mySP)
                {
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11:
                        answer = (DoubleComplexVector)this.GetCalStandardModel("ASSUR11");
                        break;
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S12:
                        answer = (DoubleComplexVector)this.GetCalStandardModel("ASSUR12");
                        break;
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S21:
                        answer = (DoubleComplexVector)this.GetCalStandardModel("ASSUR21");
                        break;
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22:
                        answer = (DoubleComplexVector)this.GetCalStandardModel("ASSUR22");
                        break;
                }
            }
            else if (calType == AC_MiddleTierPublic.MTEnum.CalType.NORMAL_12T)
            {
                switch (mySP)
                {
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11:
                        answer = (DoubleComplexVector)this.GetCalStandardModel("ASSUR11");
                        break;
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S12:
                        answer = (DoubleComplexVector)this.GetCalStandardModel("ASSUR12");
                        break;
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S21:
                        answer = (DoubleComplexVector)this.GetCalStandardModel("ASSUR21");
                        break;
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22:
                        answer = (DoubleComplexVector)this.GetCalStandardModel("ASSUR22");
                        break;

                }
            }
            else
            {
                switch (mySP)
                {
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11:
                        answer = (DoubleComplexVector)this.GetCalStandardModel("LLL1");
                        break;

                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22:
                        answer = (DoubleComplexVector)this.GetCalStandardModel("LLL2");
                        break;
                    default:
                        answer = (DoubleComplexVector)this.GetCalStandardModel("LLL1");
                        break;

                }
            }
            return answer;
        }

        /// <summary>
        /// get the vectors for the sensor reads that we need for the assurance
        /// from the sensor reads hashtable
        /// </summary>
        /// <param name="mySP">AC_MiddleTierPublic.MTEnum.ResponseEnum</param>
        /// <param name="calType">AC_MiddleTierPublic.MTEnum.CalType</param>
        /// <param name="calMethod">AC_MiddleTierPublic.MTEnum.CalMethod</param>
        /// <returns>null or a float complex vector of the sensor reads for assurance</returns>
        private FloatComplexVector getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum mySP, AC_MiddleTierPublic.MTEnum.CalType calType,
            AC_MiddleTierPublic.MTEnum.CalMethod calMethod)
        {
            // Mirrors getAssuranceStandard for the readings. For NORMAL_12T the TLLL indices equal
            // the ASSUR ones, so both of the first two branches read the same rows.
            FloatComplexVector answer = null;

            if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALG_REFLR_TSTD)
            {
                switch (mySP)
                {
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11:
                        answer = sData[ASSUR11];
                        break;
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S12:
                        answer = sData[ASSUR12];
                        break;
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S21:
                        answer = sData[ASSUR21];
                        break;
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22:
                        answer = sData[ASSUR22];
                        break;
                }
            }
            else if (calType == AC_MiddleTierPublic.MTEnum.CalType.NORMAL_12T)
            {
                switch (mySP)
                {
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11:
                        answer = sData[TLLL11];
                        break;
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S12:
                        answer = sData[TLLL12];
                        break;
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S21:
                        answer = sData[TLLL21];
                        break;
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22:
                        answer = sData[TLLL22];
                        break;
                }
            }
            else
            {
                switch (mySP)
                {
                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S11:
                        answer = sData[LLL1];
                        break;

                    case AC_MiddleTierPublic.MTEnum.ResponseEnum.PARM_S22:
                        answer = sData[LLL2];
                        break;
                    default:
                        answer = sData[LLL1];
                        break;

                }
            }
            return answer;
        }

        /// <summary>
        /// internal write function. Writes the assurance release limits to a file when debugging is on.
        /// </summary>
        private void writeDouble(string param, List<double> data)
        {
            // Writes one line per point (frequency, a tab, then the value) to a file named after
            // param in a DJData folder under C:, creating the folder if needed. StreamWriter
            // replaces any existing file of that name. data must hold at least NPoints values, and
            // every caller here adds one value per point.
            if (DJ_DEBUG)// for debug only
            {
                string store = "C:\\";
                if (!System.IO.Directory.Exists(store + "DJData"))
                {
                    System.IO.Directory.CreateDirectory(store + "DJData");
                }
                string outputFile = store + @"\DJData\";
                System.IO.StreamWriter sw = new System.IO.StreamWriter(outputFile + param + ".txt");
                for (int ii = 0; ii < NPoints; ii++)
                {
                    sw.WriteLine("{0}\t{1}", Freq[ii], data[ii]);
                }
                sw.Close();
            }
        }
        /// <summary>
        /// update the t12 term under self-cal conditions
        /// </summary>
        public override void PerformThruUpdate()
        {
            // Stored terms are loaded first, so the updates below work from reflection terms taken
            // from the tracking data rather than from a new one-port solve.
            copyAllTermsIn(); // update OCX[] with the tracking file data
            if (this.ChannelAccessPoint != null)
            {
                // The frequencies are rebuilt through FrequencyIndexes and adjusted for the
                // reference plane exactly as in PerformHybridCal.
                List<double> myFreq = new List<double>(NPoints);

                for (int ii = 0; ii < NPoints; ii++)
                {
                    myFreq.Add(this.ChannelAccessPoint.FrequencyList[this.ChannelAccessPoint.FrequencyIndexes[ii]]);
                }

                AC_MiddleTierPublic.PostProcessing.IReferencePlane refPlane = this.ChannelAccessPoint.ReferencePlane;
                AC_MiddleTierPublic.MTEnum.LineType refPlaneType = refPlane.LineType;

                if (refPlaneType == AC_MiddleTierPublic.MTEnum.LineType.MICROSTRIP)
                {
                    this.MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.EffectiveDielectric, refPlane.MicroStripParams.EffectiveDielectric);
                    this.MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.StripWidth, refPlane.MicroStripParams.StripWidth);
                    this.MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.SubstrateDielectric, refPlane.MicroStripParams.SubstrateDielectric);
                    this.MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.SubstrateThickness, refPlane.MicroStripParams.SubstrateThickness);
                    this.MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.Impedance, refPlane.MicroStripParams.Impedance);
                    this.adjustMSFreq(myFreq);
                    for (int ii = 0; ii < NPoints; ii++)
                    {
                        m_FreqAdjusted[ii] = myFreq[ii];
                    }
                }
                else if (refPlaneType == AC_MiddleTierPublic.MTEnum.LineType.WAVEGUIDE)
                {
                    this.WaveGuideDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.Dielectric, refPlane.WaveGuideParams.Dielectric);
                    this.WaveGuideDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.CutOff, refPlane.WaveGuideParams.CutOffFrequency);
                    this.adjustWGFreq(myFreq);
                    for (int ii = 0; ii < NPoints; ii++)
                    {
                        m_FreqAdjusted[ii] = myFreq[ii];
                    }
                }

            }
            // Read after the reference-plane update and before any update method uses it.
            this.ThruLength = GetCalStandardModelParam("T12", "LENGTH");
            // ONE_PORT and the response-only models have no thru term, so for them this method
            // only reloads the terms and copies OCX on.
            if (this.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.NORMAL_12T)
            {
                this.Perform_12T_ThruUpdate();
            }
            else if (this.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.OPEN_TRL4 )
            {
                this.PerformTransFreqThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.OPEN_TRL4);
            }
            else if (this.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.THRU_TRL5)
            {
                this.PerformTransFreqThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.THRU_TRL5);
            }
            else if (this.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.REFLECT_TRL2)
            {
                this.Perform1P2PThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.REFLECT_TRL2);
            }
            else if (this.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.UNKNOWERR)
            {
                this.Perform1P2PThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.UNKNOWERR);
            }
            else if (this.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.OPEN_SHORT_ONLY)
            {
                // OPEN_SHORT_ONLY updates both transmission tracking terms, forward then reverse,
                // matching PerformCal.
                this.PerformTransFreqThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.OPEN_TRL4);
                this.PerformTransFreqThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.THRU_TRL5);
            }
            this.copyOCXtoMT();
        }
        /// <summary>
        /// copy the values at the appropriate index that are read in from the tracking file to the OCX[]
        /// </summary>
        private void copyAllTermsIn()
        {
            // Pairs the slot names OC1 to OC12 with ErrorTerms values. The pairing decides which
            // stored term lands in which OCX vector, so reordering or renaming these calls swaps
            // terms.
            copyTermIn("OC1", AC_MiddleTierPublic.MTEnum.ErrorTerms.ICIT);
            copyTermIn("OC2", AC_MiddleTierPublic.MTEnum.ErrorTerms.ICII);
            copyTermIn("OC3", AC_MiddleTierPublic.MTEnum.ErrorTerms.ECI);
            copyTermIn("OC4", AC_MiddleTierPublic.MTEnum.ErrorTerms.ET);
            copyTermIn("OC5", AC_MiddleTierPublic.MTEnum.ErrorTerms.ELS);
            copyTermIn("OC6", AC_MiddleTierPublic.MTEnum.ErrorTerms.ICOT);
            copyTermIn("OC7", AC_MiddleTierPublic.MTEnum.ErrorTerms.ICOI);
            copyTermIn("OC8", AC_MiddleTierPublic.MTEnum.ErrorTerms.ECO);
            copyTermIn("OC9", AC_MiddleTierPublic.MTEnum.ErrorTerms.EP);
            copyTermIn("OC10", AC_MiddleTierPublic.MTEnum.ErrorTerms.EOS);
            copyTermIn("OC11", AC_MiddleTierPublic.MTEnum.ErrorTerms.ELST);
            copyTermIn("OC12", AC_MiddleTierPublic.MTEnum.ErrorTerms.ELSP);
        }

        /// <summary>
        /// setup the standards for a two port solt cal.
        /// </summary>
        protected virtual void setupStandardsModels()
        {
            // The array holds 8 + 3·NPorts models. With NPorts = 2 that is 14: a load, short and
            // open per port, four thru models and four assurance models, so the last index used is
            // 13.
            CalDeviceFactory calDeviceFactory = new CalDeviceFactory();
            m_calStandardModel = new CalStandardModel[8 + NPorts * 3];
            int standardIndex = 0;
            // Registers L, S and O per port, giving the names L1, S1, O1, L2, S2, O2 that the
            // solvers pass to the model lookups.
            for (int ii = 1; ii <= NPorts; ii++)
            {
                m_calStandardModel[standardIndex] = calDeviceFactory.orderCalDevice(CalStandard.Load_Fixed, NPoints);
                this.ModelHashTable.Add("L" + ii.ToString(), m_calStandardModel[standardIndex]);
                standardIndex++;
                m_calStandardModel[standardIndex] = calDeviceFactory.orderCalDevice(CalStandard.Short, NPoints);
                this.ModelHashTable.Add("S" + ii.ToString(), m_calStandardModel[standardIndex]);
                standardIndex++;
                m_calStandardModel[standardIndex] = calDeviceFactory.orderCalDevice(CalStandard.Open, NPoints);
                this.ModelHashTable.Add("O" + ii.ToString(), m_calStandardModel[standardIndex]);
                standardIndex++;
            }
            // The four thru names share the Thru device type, but each gets its own model object.
            m_calStandardModel[standardIndex] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
            this.ModelHashTable.Add("T11", m_calStandardModel[standardIndex]);
            standardIndex++;
            m_calStandardModel[standardIndex] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
            this.ModelHashTable.Add("T12", m_calStandardModel[standardIndex]);
            standardIndex++;
            m_calStandardModel[standardIndex] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
            this.ModelHashTable.Add("T21", m_calStandardModel[standardIndex]);
            standardIndex++;
            m_calStandardModel[standardIndex] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
            this.ModelHashTable.Add("T22", m_calStandardModel[standardIndex]);
            standardIndex++;

            // now do the assurance standards
            m_calStandardModel[standardIndex] = calDeviceFactory.orderCalDevice(CalStandard.Assurance, NPoints);
            // The four assurance names each get their own Assurance model; getAssuranceStandard
            // reads them by these names.
            this.ModelHashTable.Add("ASSUR11", m_calStandardModel[standardIndex]);
            standardIndex++;
            m_calStandardModel[standardIndex] = calDeviceFactory.orderCalDevice(CalStandard.Assurance, NPoints);
            this.ModelHashTable.Add("ASSUR12", m_calStandardModel[standardIndex]);
            standardIndex++;
            m_calStandardModel[standardIndex] = calDeviceFactory.orderCalDevice(CalStandard.Assurance, NPoints);
            this.ModelHashTable.Add("ASSUR21", m_calStandardModel[standardIndex]);
            standardIndex++;
            m_calStandardModel[standardIndex] = calDeviceFactory.orderCalDevice(CalStandard.Assurance, NPoints);
            this.ModelHashTable.Add("ASSUR22", m_calStandardModel[standardIndex]);
        }

        //algorithm 3
        void Perform_12TCal_SOLR()
        {
            // The unknown-thru solve reads all six reflection terms, so both one-port solves must
            // come first.
            Perform1PCal(1);
            Perform1PCal(2);
            PerformThruCal_SOLR();
        }

        void PerformThruCal_SOLR()
        {

            // Zeros and Ones build temp3, a vector of 1 + 0j that serves as the complex constant
            // one throughout.
            DoubleVector Zeros = (DoubleVector)new FloatVector(NPoints, 0f);
            DoubleVector Ones = new DoubleVector(NPoints, 1.0);

            // Each raw thru reading is corrected with the A1B1 and A2B2 readings, for example
            // refCal1 = (T11 − T12·T21·A2B2)/denom, where denom = 1 − T21·T12·A2B2·A1B1.
            DoubleComplexVector temp1 = (DoubleComplexVector)(sData[T21] * sData[A2B2]);
            DoubleComplexVector temp2 = (DoubleComplexVector)(sData[T12] * sData[A1B1]);
            DoubleComplexVector temp3 = new DoubleComplexVector(Ones, Zeros);

            DoubleComplexVector denom = temp3 - (DoubleComplexVector)(sData[T21] * sData[T12] * sData[A2B2] * sData[A1B1]);

            DoubleComplexVector refCal1 = ((DoubleComplexVector)sData[T11] - (DoubleComplexVector)sData[T12] * temp1) / denom;
            DoubleComplexVector refCal2 = ((DoubleComplexVector)sData[T12] - (DoubleComplexVector)sData[T11] * temp2) / denom;
            DoubleComplexVector refCal3 = ((DoubleComplexVector)sData[T21] - (DoubleComplexVector)sData[T22] * temp1) / denom;
            DoubleComplexVector refCal4 = ((DoubleComplexVector)sData[T22] - (DoubleComplexVector)sData[T21] * temp2) / denom;

            // refCal5 is the determinant S11·S22 − S21·S12 of the corrected thru.
            DoubleComplexVector refCal5 = refCal1 * refCal4 - refCal3 * refCal2;

            // The thru's delay in picoseconds: length divided by Light_Speed, times 1e12.
            double delta_length = ThruLength / Light_Speed * 1e12;
            double underdetermined, del_ph;

            DoubleComplexMatrix A = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix B = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix C = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix D = new DoubleComplexMatrix(2, 2);
            DoubleComplex fwdDelta;
            DoubleComplex revDelta;
            DoubleComplex A_det;
            DoubleComplex B_det;
            DoubleComplex C_det;
            DoubleComplex transB;
            // One fitted thru transmission value per point, starting from zero.
            DoubleComplexVector S21fit = (DoubleComplexVector)new FloatComplexVector(NPoints);
            DoubleComplex term;

            for (int ii = 0; ii < NPoints; ii++)
            {
                // A is the transfer matrix of the corrected thru: [−det/S21, S11/S21; −S22/S21,
                // 1/S21].
                A[0, 0] = -refCal5[ii] / refCal3[ii];
                A[0, 1] = refCal1[ii] / refCal3[ii];
                A[1, 0] = -refCal4[ii] / refCal3[ii];
                A[1, 1] = temp3[ii] / refCal3[ii];

                // B and C are the forward and reverse error-box transfer matrices built from
                // directivity, source match and reflection tracking. fwdDelta = EDF·ESF − ERF, and
                // revDelta is the same from the reverse terms.
                fwdDelta = (DoubleComplex)(OCX[EDF][ii] * OCX[ESF][ii] - OCX[ERF][ii]);
                revDelta = (DoubleComplex)(OCX[EDR][ii] * OCX[ESR][ii] - OCX[ERR][ii]);

                B[0, 0] = -fwdDelta / (DoubleComplex)OCX[ERF][ii];
                B[0, 1] = (DoubleComplex)(OCX[EDF][ii] / OCX[ERF][ii]);
                B[1, 0] = (DoubleComplex)(-OCX[ESF][ii] / OCX[ERF][ii]);
                B[1, 1] = temp3[ii] / (DoubleComplex)OCX[ERF][ii];

                C[0, 0] = temp3[ii] / (DoubleComplex)OCX[ERR][ii];
                C[0, 1] = (DoubleComplex)(-OCX[ESR][ii] / OCX[ERR][ii]);
                C[1, 0] = (DoubleComplex)(OCX[EDR][ii] / OCX[ERR][ii]);
                C[1, 1] = -revDelta / (DoubleComplex)OCX[ERR][ii];

                A_det = NMathFunctions.Determinant(A);
                B_det = NMathFunctions.Determinant(B);
                C_det = NMathFunctions.Determinant(C);

                // The determinants give the thru transmission only up to sign: S21fit = √(det
                // A·det C/det B).
                S21fit[ii] = NMathFunctions.Sqrt(A_det * C_det / B_det);
                // transB is S21fit over the (1,1) entry of B⁻¹·A·C. Its phase is compared with the
                // delay expected from the thru length to choose the sign.
                D = myMatrixInverse(B);
                D = NMathFunctions.Product(D, A);
                D = NMathFunctions.Product(D, C);
                transB = S21fit[ii] / D[1, 1];

                // Expected phase in degrees is −f(GHz)·delay(ps)·0.36, which equals −360·f·delay
                // in hertz and seconds. For 2.5 GHz and 100 ps this is −90°.
                underdetermined = -(FreqAdj[ii] / 1e9) * delta_length * 0.36;
                // checkPosQuad accepts a difference within ±90° modulo 360. Otherwise the opposite
                // root, the negated square root, is used for this point.
                del_ph = underdetermined - DoubleComplex.Arg(transB) * 180.0 / Math.PI;
                if (!checkPosQuad(del_ph))
                {
                    // the phase is off by more than 90 degrees from the thru length estimate, use the other root
                    S21fit[ii] = -temp3[ii] * NMathFunctions.Sqrt(A_det * C_det / B_det);
                }

                // Initial tracking: reverse = S21fit·ERR and forward = ERF/S21fit. Each load match
                // starts from the opposite direction's source match.
                term = S21fit[ii] * (DoubleComplex)OCX[ERR][ii];
                OCX[ETR][ii] = new FloatComplex(term.Real, term.Imag);
                term = (DoubleComplex)OCX[ERF][ii] / S21fit[ii];
                OCX[ETF][ii] = new FloatComplex(term.Real, term.Imag);
                OCX[ELR][ii] = OCX[ESF][ii];
                OCX[ELF][ii] = OCX[ESR][ii];
            }

            // The corrected thru readings go through DJCorrection after the initial tracking and
            // load-match values are in OCX. The resulting c11 to c22 stay fixed through the
            // refinement below.
            DataIn("S11R", refCal1);
            DataIn("S12R", refCal2);
            DataIn("S21R", refCal3);
            DataIn("S22R", refCal4);

            DJCorrection();

            DoubleComplexVector c11 = (DoubleComplexVector)DataOut("S11C");
            DoubleComplexVector c12 = (DoubleComplexVector)DataOut("S12C");
            DoubleComplexVector c21 = (DoubleComplexVector)DataOut("S21C");
            DoubleComplexVector c22 = (DoubleComplexVector)DataOut("S22C");

            DoubleComplexVector ulAB = new DoubleComplexVector(NPoints);
            DoubleComplexVector dlAB = new DoubleComplexVector(NPoints);
            DoubleComplexVector ulA = new DoubleComplexVector(NPoints);
            DoubleComplexVector ulC = new DoubleComplexVector(NPoints);
            DoubleComplexVector dlC = new DoubleComplexVector(NPoints);

            DoubleComplex one;
            DoubleComplex two;
            DoubleComplex three;
            DoubleComplex four;
            DoubleComplex five;
            DoubleComplex six;
            DoubleComplex fullDet;
            // ulAB, ulC and dlC depend only on the thru reflection readings and the reflection
            // terms, which this method never changes. They are computed once here and reused in
            // every refinement pass.
            for (int ii = 0; ii < NPoints; ii++)
            {
                // one and two are the thru reflection readings minus directivity. three and four
                // are 1 + (reading − directivity)·match/tracking for each direction.
                one = (DoubleComplex)(sData[T11][ii] - OCX[EDF][ii]);
                two = (DoubleComplex)(sData[T22][ii] - OCX[EDR][ii]);
                three = temp3[ii] + one * (DoubleComplex)OCX[ESF][ii] / (DoubleComplex)OCX[ERF][ii];
                four = temp3[ii] + two * (DoubleComplex)OCX[ESR][ii] / (DoubleComplex)OCX[ERR][ii];
                ulAB[ii] = three * four;
                // dlAB is the product of the corrected transmission readings over the product of
                // the current tracking terms.
                dlAB[ii] = (DoubleComplex)(sData[T21][ii] * sData[T12][ii] / (OCX[ETR][ii] * OCX[ETF][ii]));
                ulC[ii] = one * four / (DoubleComplex)OCX[ERF][ii];
                dlC[ii] = two * three / (DoubleComplex)OCX[ERR][ii];
                // The load matches are solved in turn, ELF then ELR then ELF again, each using the
                // latest value of the other.
                one = ulC[ii] - c11[ii] * ulAB[ii];
                two = dlC[ii] - c22[ii] * ulAB[ii];
                three = dlAB[ii] * (temp3[ii] - c11[ii] * (DoubleComplex)OCX[ELR][ii]);
                term = one / three;
                OCX[ELF][ii] = new FloatComplex(term.Real, term.Imag);
                four = dlAB[ii] * (temp3[ii] - c22[ii] * (DoubleComplex)OCX[ELF][ii]);
                term = two / four;
                OCX[ELR][ii] = new FloatComplex(term.Real, term.Imag);
                three = dlAB[ii] * (temp3[ii] - c11[ii] * (DoubleComplex)OCX[ELR][ii]);
                term = one / three;
                OCX[ELF][ii] = new FloatComplex(term.Real, term.Imag);
            }

            // edly and erly are the new forward and reverse tracking: T21·six/(c21·fullDet) and
            // T12·five/(c12·fullDet), where fullDet = three·four − ulA.
            DoubleComplexVector edly = new DoubleComplexVector(NPoints);
            DoubleComplexVector erly = new DoubleComplexVector(NPoints);
            for (int ii = 0; ii < NPoints; ii++)
            {
                one = (DoubleComplex)(sData[T11][ii] - OCX[EDF][ii]);
                two = (DoubleComplex)(sData[T22][ii] - OCX[EDR][ii]);
                three = temp3[ii] + one * (DoubleComplex)OCX[ESF][ii] / (DoubleComplex)OCX[ERF][ii];
                four = temp3[ii] + two * (DoubleComplex)OCX[ESR][ii] / (DoubleComplex)OCX[ERR][ii];
                ulA[ii] = (DoubleComplex)(sData[T21][ii] * sData[T12][ii] * OCX[ELF][ii] * OCX[ELR][ii] / (OCX[ETR][ii] * OCX[ETF][ii]));
                fullDet = three * four - ulA[ii];
                five = temp3[ii] + one * (DoubleComplex)(OCX[ESF][ii] - OCX[ELR][ii]) / (DoubleComplex)OCX[ERF][ii];
                six = temp3[ii] + two * (DoubleComplex)(OCX[ESR][ii] - OCX[ELF][ii]) / (DoubleComplex)OCX[ERR][ii];
                edly[ii] = (DoubleComplex)sData[T21][ii] * six / (c21[ii] * fullDet);
                erly[ii] = (DoubleComplex)sData[T12][ii] * five / (c12[ii] * fullDet);
            }

            // refine the load match and transmission tracking terms
            for (int iteration = 0; iteration < 5; iteration++)
            {
                // Five fixed passes with no convergence test. Each pass stores the latest
                // tracking, re-solves both load matches from it, then recomputes tracking from the
                // new load matches.
                for (int ii = 0; ii < NPoints; ii++)
                {
                    OCX[ETF][ii] = new FloatComplex(edly[ii].Real, edly[ii].Imag);
                    OCX[ETR][ii] = new FloatComplex(erly[ii].Real, erly[ii].Imag);
                    dlAB[ii] = (DoubleComplex)(sData[T21][ii] * sData[T12][ii] / (OCX[ETR][ii] * OCX[ETF][ii]));
                    one = ulC[ii] - c11[ii] * ulAB[ii];
                    two = dlC[ii] - c22[ii] * ulAB[ii];
                    three = dlAB[ii] * (temp3[ii] - c11[ii] * (DoubleComplex)OCX[ELR][ii]);
                    term = one / three;
                    OCX[ELF][ii] = new FloatComplex(term.Real, term.Imag);
                    four = dlAB[ii] * (temp3[ii] - c22[ii] * (DoubleComplex)OCX[ELF][ii]);
                    term = two / four;
                    OCX[ELR][ii] = new FloatComplex(term.Real, term.Imag);
                    three = dlAB[ii] * (temp3[ii] - c11[ii] * (DoubleComplex)OCX[ELR][ii]);
                    term = one / three;
                    OCX[ELF][ii] = new FloatComplex(term.Real, term.Imag);

                    // Recomputes the determinant terms with the load matches just found, then
                    // writes the new tracking both to OCX and to edly and erly for the next pass.
                    one = (DoubleComplex)(sData[T11][ii] - OCX[EDF][ii]);
                    two = (DoubleComplex)(sData[T22][ii] - OCX[EDR][ii]);
                    three = temp3[ii] + one * (DoubleComplex)OCX[ESF][ii] / (DoubleComplex)OCX[ERF][ii];
                    four = temp3[ii] + two * (DoubleComplex)OCX[ESR][ii] / (DoubleComplex)OCX[ERR][ii];
                    ulA[ii] = (DoubleComplex)(sData[T21][ii] * sData[T12][ii] * OCX[ELF][ii] * OCX[ELR][ii] / (OCX[ETR][ii] * OCX[ETF][ii]));
                    fullDet = three * four - ulA[ii];
                    five = temp3[ii] + one * (DoubleComplex)(OCX[ESF][ii] - OCX[ELR][ii]) / (DoubleComplex)OCX[ERF][ii];
                    six = temp3[ii] + two * (DoubleComplex)(OCX[ESR][ii] - OCX[ELF][ii]) / (DoubleComplex)OCX[ERR][ii];
                    term = (DoubleComplex)sData[T21][ii] * six / (c21[ii] * fullDet);
                    OCX[ETF][ii] = new FloatComplex(term.Real, term.Imag);
                    term = (DoubleComplex)sData[T12][ii] * five / (c12[ii] * fullDet);
                    OCX[ETR][ii] = new FloatComplex(term.Real, term.Imag);
                    edly[ii] = (DoubleComplex)OCX[ETF][ii];
                    erly[ii] = (DoubleComplex)OCX[ETR][ii];
                }
            }

            // Isolation is copied only when IncludeIsolation is set.
            if (IncludeIsolation)
            {
                PerformIsolation();
            }
        }

        /// <summary>
        /// Helper function for checking the values, says if the angle lies within +/-90 degrees (modulo 360)
        /// </summary>
        /// <param name="del_ph">(double)</param>
        /// <returns>bool</returns>
        private bool checkPosQuad(double del_ph)
        {
            // C#'s % keeps the dividend's sign, so negative input is shifted by 360 into (0, 360].
            // Examples: −80 becomes 280 and is accepted, −100 becomes 260 and is rejected, 450
            // becomes 90 and is accepted, and −360 becomes 360 and is accepted.
            bool answer = false;

            if (del_ph < 0)// for negative
            {
                if (del_ph % 360 + 360 <= 90)
                {
                    answer = true;
                }
                if (del_ph % 360 + 360 >= 270)
                {
                    answer = true;
                }
            }
            else
            {
                if (del_ph % 360 <= 90)
                {
                    answer = true;
                }
                if (del_ph % 360 >= 270)
                {
                    answer = true;
                }
            }

            return answer;
        }
        /// <summary>
        /// performs model 4,5 cal
        /// </summary>
        /// <param name="myModel">calibration type 4 or 5</param>
        public void PerformMixerMatchCal(AC_MiddleTierPublic.MTEnum.CalType myModel)
        {
            // imagcomp is the zero vector, so DVector = exp(0) = 1 at every point and the
            // non-characterised branch copies the BX_1 reading unchanged. A BX_1 model flagged as
            // complex thru is divided out instead. OPEN_TRL4 writes forward tracking and any other
            // model reverse tracking, and isolation is copied last.
            DoubleVector ZVector = new DoubleVector(NPoints, 0.0);

            DoubleVector imagcomp = new DoubleVector(NPoints);
            DoubleComplexVector secondcomp = new DoubleComplexVector(NPoints);
            DoubleComplexVector result = new DoubleComplexVector(NPoints);

            imagcomp = ZVector;
            DoubleComplexVector DVector = new DoubleComplexVector(ZVector, imagcomp);

            DVector = NMathFunctions.Exp(DVector);
            bool checkTrueThru = GetCalStandardModelComplexThru("BX_1");
            if (myModel == AC_MiddleTierPublic.MTEnum.CalType.OPEN_TRL4)
            {
                if (checkTrueThru)
                {
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel("BX_1");
                    result = (DoubleComplexVector)sData[BX_1] / tmpLst_2;
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
                else
                {
                    secondcomp = DVector * (DoubleComplexVector)sData[BX_1];
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETF][ii] = new FloatComplex(secondcomp[ii].Real, secondcomp[ii].Imag);
                    }
                }
            }
            else
            {
                if (checkTrueThru)
                {
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel("BX_1");
                    result = (DoubleComplexVector)sData[BX_1] / tmpLst_2;
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }

                }
                else
                {
                    secondcomp = DVector * (DoubleComplexVector)sData[BX_1];
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETR][ii] = new FloatComplex(secondcomp[ii].Real, secondcomp[ii].Imag);
                    }
                }
            }

            //Call methods to calculate the X21 and X12 error terms
            PerformIsolation();
        }

        /// <summary>
        /// performs model 4,5 cal
        /// </summary>
        /// <param name="myModel">calibration type 4 or 5</param>
        public void PerformMixerGainCal(AC_MiddleTierPublic.MTEnum.CalType myModel)
        {
            // Runs the same steps as PerformMixerMatchCal on the same BX_1 reading and model, so
            // both methods write identical terms for the same inputs.
            DoubleVector ZVector = new DoubleVector(NPoints, 0.0);

            DoubleVector imagcomp = new DoubleVector(NPoints);
            DoubleComplexVector secondcomp = new DoubleComplexVector(NPoints);
            DoubleComplexVector result = new DoubleComplexVector(NPoints);

            imagcomp = ZVector;
            DoubleComplexVector DVector = new DoubleComplexVector(ZVector, imagcomp);

            DVector = NMathFunctions.Exp(DVector);
            bool checkTrueThru = GetCalStandardModelComplexThru("BX_1");
            if (myModel == AC_MiddleTierPublic.MTEnum.CalType.OPEN_TRL4)
            {
                if (checkTrueThru)
                {
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel("BX_1");
                    result = (DoubleComplexVector)sData[BX_1] / tmpLst_2;
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETF][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }
                }
                else
                {
                    secondcomp = DVector * (DoubleComplexVector)sData[BX_1];
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETF][ii] = new FloatComplex(secondcomp[ii].Real, secondcomp[ii].Imag);
                    }
                }
            }
            else
            {
                if (checkTrueThru)
                {
                    DoubleComplexVector tmpLst_2 = (DoubleComplexVector)GetCalStandardModel("BX_1");
                    result = (DoubleComplexVector)sData[BX_1] / tmpLst_2;
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETR][ii] = new FloatComplex(result[ii].Real, result[ii].Imag);
                    }

                }
                else
                {
                    secondcomp = DVector * (DoubleComplexVector)sData[BX_1];
                    for (int ii = 0; ii < this.NPoints; ii++)
                    {
                        OCX[ETR][ii] = new FloatComplex(secondcomp[ii].Real, secondcomp[ii].Imag);
                    }
                }
            }

            //Call methods to calculate the X21 and X12 error terms
            PerformIsolation();
        }

    }
}
