using System;
using System.Collections.Generic;
using AC_MiddleTierPublic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    [Serializable]
    partial class CalSOLT4: BaseCal  //Base Calibration kit module used by Middle Tier
    {

        #region private variables
        private Exception exx;
        #endregion

        #region definitions
        #region 4 port calibration standards
        protected int L1;       //standard index for matched load- port 1
        protected int L2;       //standard index for matched load- port 2
        protected int L3;       //standard index for matched load- port 3
        protected int L4;       //standard index for matched load- port 4
        protected int O1;       //standard index for full 1 port- port 1
        protected int O2;       //standard index for full 1 port- port 2
        protected int O3;       //standard index for full 1 port- port 3
        protected int O4;       //standard index for full 1 port- port 4
        protected int S1;       //standard index for full 1 port- port 1
        protected int S2;       //standard index for full 1 port- port 2
        protected int S3;       //standard index for full 1 port- port 3
        protected int S4;       //standard index for full 1 port- port 4
        protected int T11;      //standard index for thru- port 1 to 1
        protected int T12;      //standard index for thru- port 1 to 2
        protected int T21;      //standard index for thru- port 2 to 1
        protected int T22;      //standard index for thru- port 2 to 2
        protected int T1311;    //standard index for thru- port 1 to 1
        protected int T13;      //standard index for thru- port 1 to 3
        protected int T31;      //standard index for thru- port 3 to 1
        protected int T1333;    //standard index for thru- port 3 to 3
        protected int T1411;    //standard index for thru- port 1 to 1
        protected int T14;      //standard index for thru- port 1 to 4
        protected int T41;      //standard index for thru- port 4 to 1
        protected int T1444;    //standard index for thru- port 4 to 4
        protected int T2322;    //standard index for thru- port 2 to 2
        protected int T23;      //standard index for thru- port 2 to 3
        protected int T32;      //standard index for thru- port 3 to 2
        protected int T2333;    //standard index for thru- port 3 to 3
        protected int T2422;    //standard index for thru- port 2 to 2
        protected int T24;      //standard index for thru- port 2 to 4
        protected int T42;      //standard index for thru- port 4 to 2
        protected int T2444;    //standard index for thru- port 4 to 4
        protected int T3433;    //standard index for thru- port 3 to 3
        protected int T34;      //standard index for thru- port 3 to 4
        protected int T43;      //standard index for thru- port 4 to 3
        protected int T3444;    //standard index for thru- port 4 to 4
        protected int X21;       //standard index for crosstalk Measurement Int=0- port 2 to 1
        protected int X12;       //standard index for crosstalk Measurement Int=0- port 1 to 2
        protected int X31;       //standard index for crosstalk Measurement Int=0- port 3 to 1
        protected int X13;       //standard index for crosstalk Measurement Int=0- port 1 to 3
        protected int X41;       //standard index for crosstalk Measurement Int=0- port 4 to 1
        protected int X14;       //standard index for crosstalk Measurement Int=0- port 1 to 4
        protected int X32;       //standard index for crosstalk Measurement Int=0- port 3 to 2
        protected int X23;       //standard index for crosstalk Measurement Int=0- port 2 to 3
        protected int X42;       //standard index for crosstalk Measurement Int=0- port 4 to 2
        protected int X24;       //standard index for crosstalk Measurement Int=0- port 2 to 4
        protected int X43;       //standard index for crosstalk Measurement Int=0- port 4 to 3
        protected int X34;       //standard index for crosstalk Measurement Int=0- port 3 to 4
        protected int LL1;
        protected int LL2;
        protected int LL3;
        protected int LL4;
        protected int LLL1;
        protected int LLL2;
        protected int LLL3;
        protected int LLL4;
        protected int T13A1B1;   //standard index for crosstalk Measurement Int=1- port 1 to 1
        protected int T24A2B2;   //standard index for crosstalk Measurement Int=1- port 2 to 2
        protected int T13A3B3;   //standard index for crosstalk Measurement Int=1- port 3 to 3
        protected int T24A4B4;   //standard index for crosstalk Measurement Int=1- port 4 to 4
        protected int T14A1B1;   //standard index for crosstalk Measurement Int=1- port 1 to 1
        protected int T23A2B2;   //standard index for crosstalk Measurement Int=1- port 2 to 2
        protected int T23A3B3;   //standard index for crosstalk Measurement Int=1- port 3 to 3
        protected int T14A4B4;   //standard index for crosstalk Measurement Int=1- port 4 to 4
        protected int ASSUR11;   //standard index for ASSUR pair 1 to 1
        protected int ASSUR12;   //standard index for ASSUR pair 1 to 2
        protected int ASSUR21;   //standard index for ASSUR pair 2 to 1
        protected int ASSUR22;   //standard index for ASSUR pair 2 to 2
        protected int ASSURxx;
        protected int ASSURxy;
        protected int ASSURyx;
        protected int ASSURyy;
        protected int R1311;    //standard index for full 1 port- port 1 used only for reflection cal
        protected int R13;      //standard index for full 1 port- port 1 used only for reflection cal
        protected int R31;      //standard index for full 1 port- port 3 used only for reflection cal
        protected int R1333;    //standard index for full 1 port- port 3 used only for reflection cal
        protected int R1411;    //standard index for full 1 port- port 1 used only for reflection cal
        protected int R14;      //standard index for full 1 port- port 1 used only for reflection cal
        protected int R41;      //standard index for full 1 port- port 4 used only for reflection cal
        protected int R1444;    //standard index for full 1 port- port 4 used only for reflection cal
        protected int R2322;    //standard index for full 1 port- port 2 used only for reflection cal
        protected int R23;      //standard index for full 1 port- port 2 used only for reflection cal
        protected int R32;      //standard index for full 1 port- port 3 used only for reflection cal
        protected int R2333;    //standard index for full 1 port- port 3 used only for reflection cal
        protected int R2422;    //standard index for full 1 port- port 2 used only for reflection cal
        protected int R24;      //standard index for full 1 port- port 2 used only for reflection cal
        protected int R42;      //standard index for full 1 port- port 4 used only for reflection cal
        protected int R2444;    //standard index for full 1 port- port 4 used only for reflection cal
        protected int TLxx;       //TL formulas - for network with two coaxial apertures
        protected int TLxy;
        protected int TLyx;
        protected int TLyy;
        protected int TL11;       //TL formulas - for network with two waveguide apertures
        protected int TL12;
        protected int TL21;
        protected int TL22;
        protected int TLLxx;      //TLL formulas - for network with two coaxial apertures
        protected int TLLxy;
        protected int TLLyx;
        protected int TLLyy;
        protected int TLL11;      //TLL formulas - for network with two waveguide apertures
        protected int TLL12;
        protected int TLL21;
        protected int TLL22;
        protected int TLLLxx;      //TLLL formulas - for network with two coaxial apertures
        protected int TLLLxy;
        protected int TLLLyx;
        protected int TLLLyy;
        protected int TLLL11;      //TLLL formulas - for network with two waveguide apertures
        protected int TLLL12;
        protected int TLLL21;
        protected int TLLL22;
        #endregion 4 port
        #endregion

        #region public variables

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="niVNAModel"></param>
        public CalSOLT4(MTEnum.NIVNAModel niVNAModel)
            : base(niVNAModel)
        {
        }
        #endregion

        #region public methods

        /// <summary>
        /// Thru length property
        /// </summary>
        public double ThruLength
        {
            get
            {
                return m_ThruLength;
            }
            set
            {
                m_ThruLength = value;
            }
        }

        /// <summary>
        /// This property enables the use of the isolation standard during calibration and correction.
        /// </summary>
        public override bool IncludeIsolation
        {
            get
            {
                return m_IncludeIsolation;
            }
            set
            {
                m_IncludeIsolation = value;
                // Re-assigns the current model through the ErrorModel property, so any override of
                // its setter runs again when isolation changes. The setter shown here only stores
                // the value.
                ErrorModel = m_errorModel;

            }
        }

        /// <summary>
        /// This property indicates the type of error model defined during calibration
        /// </summary>
        public override MTEnum.CalType ErrorModel
        {

            get
            {

                return m_errorModel;
            }
            set
            {
                m_errorModel = value;
            }
        }
        #endregion
        #region private methods

        /// <summary>
        /// Variable initialization method
        /// </summary>
        /// <param name="npts"></param>
        protected override void initCommon(int npts)
        {
            // The indices below run from 0 to 75 with no gaps, one per standard. NStandards must
            // therefore equal the highest index plus one, and the slice taken in initCommon2 grows
            // with it.
            NStandards = 76;        //Number of standards for 4-port
            L1 = 0;                 //Standard index into standards database
            L2 = 1;                 //Standard index into standards database
            L3 = 2;                 //Standard index into standards database
            L4 = 3;                 //Standard index into standards database
            O1 = 4;                 //Standard index into standards database
            O2 = 5;                 //Standard index into standards database
            O3 = 6;                 //Standard index into standards database
            O4 = 7;                 //Standard index into standards database
            S1 = 8;                 //Standard index into standards database
            S2 = 9;                 //Standard index into standards database
            S3 = 10;                //Standard index into standards database
            S4 = 11;                //Standard index into standards database
            T11 = 12;               //Standard index into standards database
            T12 = 13;               //Standard index into standards database
            T21 = 14;               //Standard index into standards database
            T22 = 15;               //Standard index into standards database
            T1311 = 16;             //Standard index into standards database
            T13 = 17;               //Standard index into standards database
            T31 = 18;               //Standard index into standards database
            T1333 = 19;             //Standard index into standards database
            T1411 = 20;             //Standard index into standards database
            T14 = 21;               //Standard index into standards database
            T41 = 22;               //Standard index into standards database
            T1444 = 23;             //Standard index into standards database
            T2322 = 24;             //Standard index into standards database
            T23 = 25;               //Standard index into standards database
            T32 = 26;               //Standard index into standards database
            T2333 = 27;             //Standard index into standards database
            T2422 = 28;             //Standard index into standards database
            T24 = 29;               //Standard index into standards database
            T42 = 30;               //Standard index into standards database
            T2444 = 31;             //Standard index into standards database
            T3433 = 32;             //Standard index into standards database
            T34 = 33;               //Standard index into standards database
            T43 = 34;               //Standard index into standards database
            T3444 = 35;             //Standard index into standards database
            X21 = 36;               //Standard index into standards database
            X12 = 37;               //Standard index into standards database
            X31 = 38;               //Standard index into standards database
            X13 = 39;               //Standard index into standards database
            X41 = 40;               //Standard index into standards database
            X14 = 41;               //Standard index into standards database
            X32 = 42;               //Standard index into standards database
            X23 = 43;               //Standard index into standards database
            X42 = 44;               //Standard index into standards database
            X24 = 45;               //Standard index into standards database
            X43 = 46;               //Standard index into standards database
            X34 = 47;               //Standard index into standards database
            T13A1B1 = 48;           //Standard index into standards database
            T24A2B2 = 49;           //Standard index into standards database
            T13A3B3 = 50;           //Standard index into standards database
            T24A4B4 = 51;           //Standard index into standards database
            T14A1B1 = 52;           //Standard index into standards database
            T23A2B2 = 53;           //Standard index into standards database
            T23A3B3 = 54;           //Standard index into standards database
            T14A4B4 = 55;           //Standard index into standards database
            ASSUR11 = 56;           //Standard index into standards database
            ASSUR12 = 57;           //Standard index into standards database
            ASSUR21 = 58;           //Standard index into standards database
            ASSUR22 = 59;           //Standard index into standards database
            R1311 = 60;             //Standard index into standards database
            R13 = 61;               //Standard index into standards database
            R31 = 62;               //Standard index into standards database
            R1333 = 63;             //Standard index into standards database
            R1411 = 64;             //Standard index into standards database
            R14 = 65;               //Standard index into standards database
            R41 = 66;               //Standard index into standards database
            R1444 = 67;             //Standard index into standards database
            R2322 = 68;             //Standard index into standards database
            R23 = 69;               //Standard index into standards database
            R32 = 70;               //Standard index into standards database
            R2333 = 71;             //Standard index into standards database
            R2422 = 72;             //Standard index into standards database
            R24 = 73;               //Standard index into standards database
            R42 = 74;               //Standard index into standards database
            R2444 = 75;             //Standard index into standards database

            setupData();

            Rotate_init();

            ADET = new FloatComplexMatrix(4, 4);   //Array to make determinant calculations
            ADET1 = new FloatComplexMatrix(3, 3);   //Intermediate arrays for ADET calculations

            //For Thru-length
            myThruPorts.Clear();
            // Cleared before the six pair entries are added, so each key is added once per call.
            // Every thru length starts at 0.
            myThruLength.Clear();
            myThruLength.Add(AC_MiddleTierPublic.MTEnum.CalPort.Port12, 0);
            myThruLength.Add(AC_MiddleTierPublic.MTEnum.CalPort.Port13, 0);
            myThruLength.Add(AC_MiddleTierPublic.MTEnum.CalPort.Port14, 0);
            myThruLength.Add(AC_MiddleTierPublic.MTEnum.CalPort.Port23, 0);
            myThruLength.Add(AC_MiddleTierPublic.MTEnum.CalPort.Port24, 0);
            myThruLength.Add(AC_MiddleTierPublic.MTEnum.CalPort.Port34, 0);

            myCalPorts.Clear();
            myCalTypes.Clear();
            myCalMethods.Clear();
            myCalMethods2.Clear();
            //For true thru setting
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.Port12, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.Port13, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.Port14, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.Port23, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.Port24, false);
            myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.Port34, false);
            
            //for sliding load
            setSlidingLoad(AC_MiddleTierPublic.MTEnum.CalPort.Port1, false);
            setSlidingLoad(AC_MiddleTierPublic.MTEnum.CalPort.Port2, false);
            setSlidingLoad(AC_MiddleTierPublic.MTEnum.CalPort.Port3, false);
            setSlidingLoad(AC_MiddleTierPublic.MTEnum.CalPort.Port4, false);

            // The constructor argument only sets capacity; the list starts with Count 0 when it is
            // passed to initListLoad along with npts.
            ifreqbinTS = new List<int>(npts);
            initListLoad(ifreqbinTS, npts);
        }

        protected override void initCommon2(int npts)
        {
            // Range here is NMath's, whose end is inclusive, so the slice holds exactly NStandards
            // * npts values. For npts = 201 that is Range(0, 15275), which is 15276 values.
            // NStandards is set in initCommon, so initCommon has to run before this method.
            m_RawCalStand = m_AllData[new Range(0, (NStandards * npts) - 1)];
            setupStandardsModels();

            // Each of the 76 indices assigned in initCommon gets exactly one key here. That is 12
            // for L, O and S; six each for pairs 1-2 and 3-4; ten each, including the R set, for
            // the other four pairs; eight T..A..B.. standards and four ASSUR standards. Keys must
            // stay unique. The sData entries are read only after setupStandardsModels, so that
            // call must stay above.
            m_HashTable.Add("L1", sData[L1]);
            m_HashTable.Add("L2", sData[L2]);
            m_HashTable.Add("L3", sData[L3]);
            m_HashTable.Add("L4", sData[L4]);
            m_HashTable.Add("O1", sData[O1]);
            m_HashTable.Add("O2", sData[O2]);
            m_HashTable.Add("O3", sData[O3]);
            m_HashTable.Add("O4", sData[O4]);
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
            m_HashTable.Add("R1311", sData[R1311]);
            m_HashTable.Add("R13", sData[R13]);
            m_HashTable.Add("R31", sData[R31]);
            m_HashTable.Add("R1333", sData[R1333]);
            m_HashTable.Add("T1411", sData[T1411]);
            m_HashTable.Add("T14", sData[T14]);
            m_HashTable.Add("T41", sData[T41]);
            m_HashTable.Add("T1444", sData[T1444]);
            m_HashTable.Add("X41", sData[X41]);
            m_HashTable.Add("X14", sData[X14]);
            m_HashTable.Add("R1411", sData[R1411]);
            m_HashTable.Add("R14", sData[R14]);
            m_HashTable.Add("R41", sData[R41]);
            m_HashTable.Add("R1444", sData[R1444]);
            m_HashTable.Add("T2322", sData[T2322]);
            m_HashTable.Add("T23", sData[T23]);
            m_HashTable.Add("T32", sData[T32]);
            m_HashTable.Add("T2333", sData[T2333]);
            m_HashTable.Add("X32", sData[X32]);
            m_HashTable.Add("X23", sData[X23]);
            m_HashTable.Add("R2322", sData[R2322]);
            m_HashTable.Add("R23", sData[R23]);
            m_HashTable.Add("R32", sData[R32]);
            m_HashTable.Add("R2333", sData[R2333]);
            m_HashTable.Add("T2422", sData[T2422]);
            m_HashTable.Add("T24", sData[T24]);
            m_HashTable.Add("T42", sData[T42]);
            m_HashTable.Add("T2444", sData[T2444]);
            m_HashTable.Add("X42", sData[X42]);
            m_HashTable.Add("X24", sData[X24]);
            m_HashTable.Add("R2422", sData[R2422]);
            m_HashTable.Add("R24", sData[R24]);
            m_HashTable.Add("R42", sData[R42]);
            m_HashTable.Add("R2444", sData[R2444]);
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
            m_HashTable.Add("ASSUR11", sData[ASSUR11]);
            m_HashTable.Add("ASSUR12", sData[ASSUR12]);
            m_HashTable.Add("ASSUR21", sData[ASSUR21]);
            m_HashTable.Add("ASSUR22", sData[ASSUR22]);
        }

        /// <summary>
        /// Used to setup the error terms
        /// </summary>
        protected void init_Quad()
        {
            // Sets the same values as the Port12 branch of init_Quad(MTEnum.CalPort), except that
            // enumxy, enumyx, enumLMx, enumLMy, xxport and yyport are not set here. Keep the
            // shared values in step when either method changes.
            EDx = 0;
            EDy = 6;
            Tyy = T22;
            Txx = T11;
            Txy = T12;
            Tyx = T21;
            EPxS = 1;
            EPyS = 7;
            ETxy = 9;
            ETyx = 3;
            ETxx = 2;
            ETyy = 8;
            EPxL = 10;
            EPyL = 4;
            strPort = "T12";
            strPort11 = "T11";
            strPort12 = "T12";
            strPort21 = "T21";
            strPort22 = "T22";
            EXxy = 11;
            EXyx = 5;
            strX12 = "X12";
            strX21 = "X21";
            AxBx = T14A1B1;
            AyBy = T24A2B2;
            strR11 = "S11R";
            strR12 = "S12R";
            strR21 = "S21R";
            strR22 = "S22R";
            strC11 = "S11C";
            strC12 = "S12C";
            strC21 = "S21C";
            strC22 = "S22C";
        }

        /// <summary>
        /// Corrects only Smnr into Smnc, using one tracking slot of the pair set by init_Quad and,
        /// with isolation, one crosstalk slot.
        /// </summary>
        protected override void rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType myModel, int srtindex, int npoints)
        {
            // The defaults are the yx tracking and crosstalk slots; only TRANS_FREQ_21 switches to
            // the xy ones. Each output is (Smnr - EX) / ET. For example, Smnr = 0.5, EX = 0.1 and
            // ET = 0.8 give 0.5.
            int i4 = ETyx;
            int i5 = EXyx;

            if (myModel == AC_MiddleTierPublic.MTEnum.CalType.TRANS_FREQ_21)
            {
                i4 = ETxy;
                i5 = EXxy;
            }
            FloatComplex ctemp;
            int i1 = 0;
            int end1 = srtindex + npoints;
            if (IncludeIsolation)
            {
                for (int i = srtindex; i < end1; i++)
                {

                    // m_freqMap turns point index i into the OCX column. Smnr and Smnc are indexed
                    // by point, and OCX by the mapped bin. The loop covers points from srtindex up
                    // to srtindex + npoints, excluding the end.
                    i1 = m_freqMap[i];
                    ctemp = (Smnr[i] - OCX[i5][i1]) / OCX[i4][i1];
                    Smnc[i] = ctemp;
                }
            }
            else
            {
                for (int i = srtindex; i < end1; i++)
                {

                    i1 = m_freqMap[i];
                    // With isolation off, the result is Smnr / ET alone, with no crosstalk
                    // subtracted.
                    ctemp = Smnr[i] / OCX[i4][i1];
                    Smnc[i] = ctemp;

                }
            }
        }

        /// <summary>
        /// Corrects one driven direction of the current pair. Snnr becomes Snnc using the
        /// reflection slots, and Smnr becomes Smnc using the transmission slots. Both share the
        /// divisor Rn.
        /// </summary>
        protected override void rf_1P2P_correction_q(AC_MiddleTierPublic.MTEnum.CalType myModel, int srtindex, int npoints)
        {
            // The defaults use the x-port reflection slots and the yx transmission slots. Only
            // SOLT2_P2_21 switches to the y-port reflection slots and the xy transmission and
            // crosstalk slots.
            int i1 = EDx, i2 = ETxx, i3 = EPxS, i4 = ETyx, i5 = EXyx;
            if (myModel == AC_MiddleTierPublic.MTEnum.CalType.SOLT2_P2_21)
            {
                i1 = EDy;
                i2 = ETyy;
                i3 = EPyS;
                i5 = EXxy;
                i4 = ETxy;
            }
            FloatComplex Rt;
            FloatComplex Rn, Rd;
            FloatComplex Sm;
            int i = 0;
            int end1 = srtindex + npoints;
            if (IncludeIsolation)
            {
                for (int k = srtindex; k < end1; k++)
                {
                    i = m_freqMap[k];
                    // Worked example: Snn = 0.3, ED = 0.1, ET = 0.5 gives Rt = 0.4. With EPS =
                    // 0.25, Rn = 1.1 and Snnc ≈ 0.364.
                    Rt = (Snnr[k] - OCX[i1][i]) / OCX[i2][i];
                    Rn = 1f + Rt * OCX[i3][i];
                    Rd = Rt / Rn;
                    Sm = (Smnr[k] - OCX[i5][i]) / OCX[i4][i];
                    // Rt is reused here for the transmission result, so Rd and Rn must be computed
                    // before this overwrite.
                    Rt = Sm / Rn;
                    Snnc[k] = Rd;
                    Smnc[k] = Rt;
                }
            }
            else
            {
                for (int k = srtindex; k < end1; k++)
                {
                    i = m_freqMap[k];
                    Rt = (Snnr[k] - OCX[i1][i]) / OCX[i2][i];
                    Rn = 1f + Rt * OCX[i3][i];
                    Rd = Rt / Rn;
                    // Same as the isolation branch, except the crosstalk slot is not subtracted
                    // from Smnr.
                    Sm = Smnr[k] / OCX[i4][i];
                    Rt = Sm / Rn;
                    Snnc[k] = Rd;
                    Smnc[k] = Rt;

                }
            }
        }

        /// <summary>
        /// Used for the 4x4 forward and reverse corrections
        /// </summary>
        /// <param name="srtindex"></param>
        /// <param name="npoints"></param>
        protected override void rf_12_term_correction_q(int srtindex, int npoints)
        {
            // a11..d22 are members, not locals, so each point overwrites shared state. Calls on
            // one instance must not overlap.
            int ij = 0;
            int end1 = srtindex + npoints;
            for (int i = srtindex; i < end1; i++)
            {
                ij = m_freqMap[i];
                if (IncludeIsolation)
                {
                    // Raw data is normalised by the pair's directivity or crosstalk slot and then
                    // divided by its tracking slot. The b terms below build on these results.
                    a11 = (Sxxr[i] - OCX[EDx][ij]) / OCX[ETxx][ij];
                    a12 = (Sxyr[i] - OCX[EXxy][ij]) / OCX[ETxy][ij];
                    a21 = (Syxr[i] - OCX[EXyx][ij]) / OCX[ETyx][ij];
                    a22 = (Syyr[i] - OCX[EDy][ij]) / OCX[ETyy][ij];

                    // The diagonal b terms use the source-match slots plus 1, and the off-diagonal
                    // ones use the load-match slots. All four outputs share the one divisor d
                    // built from these b terms.
                    b11 = (a11 * OCX[EPxS][ij]) + 1f;
                    b12 = OCX[EPxL][ij] * a12;
                    b21 = OCX[EPyL][ij] * a21;
                    b22 = (a22 * OCX[EPyS][ij]) + 1f;

                    d = calculate_determinant2x2(b11, b12, b21, b22);
                    d11 = calculate_determinant2x2(a11, a12, b21, b22);
                    d12 = calculate_determinant2x2(b11, b12, a11, a12);
                    d21 = calculate_determinant2x2(a21, a22, b21, b22);
                    d22 = calculate_determinant2x2(b11, b12, a21, a22);

                    Sxxc[i] = d11 / d;
                    Sxyc[i] = d12 / d;
                    Syxc[i] = d21 / d;
                    Syyc[i] = d22 / d;
                }
                else
                {
                    // This branch differs from the isolation branch only in a12 and a21: the EXxy
                    // and EXyx slots are not subtracted.
                    a11 = (Sxxr[i] - OCX[EDx][ij]) / OCX[ETxx][ij];
                    a12 = Sxyr[i] / OCX[ETxy][ij];
                    a21 = Syxr[i] / OCX[ETyx][ij];
                    a22 = (Syyr[i] - OCX[EDy][ij]) / OCX[ETyy][ij];

                    b11 = (a11 * OCX[EPxS][ij]) + 1f;
                    b12 = OCX[EPxL][ij] * a12;
                    b21 = OCX[EPyL][ij] * a21;
                    b22 = (a22 * OCX[EPyS][ij]) + 1f;

                    d = calculate_determinant2x2(b11, b12, b21, b22);
                    d11 = calculate_determinant2x2(a11, a12, b21, b22);
                    d12 = calculate_determinant2x2(b11, b12, a11, a12);
                    d21 = calculate_determinant2x2(a21, a22, b21, b22);
                    d22 = calculate_determinant2x2(b11, b12, a21, a22);

                    Sxxc[i] = d11 / d;
                    Sxyc[i] = d12 / d;
                    Syxc[i] = d21 / d;
                    Syyc[i] = d22 / d;
                }
            }
        }

        /// <summary>
        /// Points the working slot fields at the error terms and standards of one port pair. The
        /// correction methods read EDx, ETxy and the other fields set here, so this must run for a
        /// pair before its data is corrected.
        /// </summary>
        protected override void init_Quad(MTEnum.CalPort thisPort)
        {
            // Port12 and Port34 leave Rxx, Rxy, Ryx and Ryy untouched, so those keep whatever an
            // earlier call set. Only the other four pairs have R standards. Any CalPort value not
            // listed here changes nothing.
            if (thisPort == MTEnum.CalPort.Port12)
            {
                // Each port keeps the same EDx/EDy, EPxS/EPyS, ETxx/ETyy and EPxL/EPyL slots in
                // every pair: port 1 uses 0, 1, 2, 10; port 2 uses 6, 7, 8, 4; port 3 uses 12, 19,
                // 17, 18; port 4 uses 24, 33, 31, 32. Only the ETxy/ETyx and EXxy/EXyx slots are
                // unique per pair. The highest slot used is 39, so OCX needs at least 40 rows.
                EDx = 0;
                EDy = 6;
                Tyy = T22;
                Txx = T11;
                Txy = T12;
                Tyx = T21;
                EPxS = 1;
                EPyS = 7;
                ETxy = 9;
                ETyx = 3;
                ETxx = 2;
                ETyy = 8;
                EPxL = 10;
                EPyL = 4;
                strPort = "T12";
                strPort11 = "T11";
                strPort12 = "T12";
                strPort21 = "T21";
                strPort22 = "T22";
                enumxy = MTEnum.ErrorTerms.ET12;
                enumyx = MTEnum.ErrorTerms.ET21;
                enumLMx = MTEnum.ErrorTerms.EL1;
                enumLMy = MTEnum.ErrorTerms.EL2;
                EXxy = 11;
                EXyx = 5;
                strX12 = "X12";
                strX21 = "X21";
                AxBx = T14A1B1;
                AyBy = T24A2B2;
                strR11 = "S11R";
                strR12 = "S12R";
                strR21 = "S21R";
                strR22 = "S22R";
                strC11 = "S11C";
                strC12 = "S12C";
                strC21 = "S21C";
                strC22 = "S22C";
                xxport = 1;
                yyport = 2;
            }
            else if (thisPort == MTEnum.CalPort.Port13)
            {
                EDx = 0;
                EDy = 12;
                Tyy = T1333;
                Txx = T1311;
                Txy = T13;
                Tyx = T31;
                EPxS = 1;
                EPyS = 19;
                ETxy = 15;
                ETyx = 13;
                ETxx = 2;
                ETyy = 17;
                EPxL = 10;
                EPyL = 18;
                strPort = "T13";
                strPort11 = "T1311";
                strPort12 = "T13";
                strPort21 = "T31";
                strPort22 = "T1333";
                enumxy = MTEnum.ErrorTerms.ET13;
                enumyx = MTEnum.ErrorTerms.ET31;
                enumLMx = MTEnum.ErrorTerms.EL1;
                enumLMy = MTEnum.ErrorTerms.EL3;
                EXxy = 22;
                EXyx = 20;
                strX12 = "X13";
                strX21 = "X31";
                AxBx = T13A1B1;
                AyBy = T13A3B3;
                strR11 = "S11R";
                strR12 = "S13R";
                strR21 = "S31R";
                strR22 = "S33R";
                strC11 = "S11C";
                strC12 = "S13C";
                strC21 = "S31C";
                strC22 = "S33C";
                Rxx = R1311;
                Rxy = R13;
                Ryx = R31;
                Ryy = R1333;
                xxport = 1;
                yyport = 3;

            }
            else if (thisPort == MTEnum.CalPort.Port14)
            {
                //Initialize Quadratic Error Terms 
                EDx = 0;
                EDy = 24;
                Tyy = T1444;
                Txx = T1411;
                Txy = T14;
                Tyx = T41;
                EPxS = 1;
                EPyS = 33;
                ETxy = 25;
                ETyx = 26;
                ETxx = 2;
                ETyy = 31;
                EPxL = 10;
                EPyL = 32;
                strPort = "T14";
                strPort11 = "T1411";
                strPort12 = "T14";
                strPort21 = "T41";
                strPort22 = "T1444";
                enumxy = MTEnum.ErrorTerms.ET14;
                enumyx = MTEnum.ErrorTerms.ET41;
                enumLMx = MTEnum.ErrorTerms.EL1;
                enumLMy = MTEnum.ErrorTerms.EL4;
                EXxy = 34;
                EXyx = 37;
                strX12 = "X14";
                strX21 = "X41";
                AxBx = T14A1B1;
                AyBy = T14A4B4;
                strR11 = "S11R";
                strR12 = "S14R";
                strR21 = "S41R";
                strR22 = "S44R";
                strC11 = "S11C";
                strC12 = "S14C";
                strC21 = "S41C";
                strC22 = "S44C";
                Rxx = R1411;
                Rxy = R14;
                Ryx = R41;
                Ryy = R1444;
                xxport = 1;
                yyport = 4;

            }
            else if (thisPort == MTEnum.CalPort.Port23)
            {
                EDx = 6;
                EDy = 12;
                Tyy = T2333;
                Txx = T2322;
                Txy = T23;
                Tyx = T32;
                EPxS = 7;
                EPyS = 19;
                ETxy = 16;
                ETyx = 14;
                ETxx = 8;
                ETyy = 17;
                EPxL = 4;
                EPyL = 18;
                strPort = "T23";
                strPort11 = "T2322";
                strPort12 = "T23";
                strPort21 = "T32";
                strPort22 = "T2333";
                enumxy = MTEnum.ErrorTerms.ET23;
                enumyx = MTEnum.ErrorTerms.ET32;
                enumLMx = MTEnum.ErrorTerms.EL2;
                enumLMy = MTEnum.ErrorTerms.EL3;
                EXxy = 23;
                EXyx = 21;
                strX12 = "X23";
                strX21 = "X32";
                AxBx = T23A2B2;
                AyBy = T23A3B3;
                strR11 = "S22R";
                strR12 = "S23R";
                strR21 = "S32R";
                strR22 = "S33R";
                strC11 = "S22C";
                strC12 = "S23C";
                strC21 = "S32C";
                strC22 = "S33C";
                Rxx = R2322;
                Rxy = R23;
                Ryx = R32;
                Ryy = R2333;

                xxport = 2;
                yyport = 3;
            }

            else if (thisPort == MTEnum.CalPort.Port24)
            {
                EDx = 6;
                EDy = 24;
                Tyy = T2444;
                Txx = T2422;
                Txy = T24;
                Tyx = T42;
                EPxS = 7;
                EPyS = 33;
                ETxy = 27;
                ETyx = 28;
                ETxx = 8;
                ETyy = 31;
                EPxL = 4;
                EPyL = 32;
                strPort = "T24";
                strPort11 = "T2422";
                strPort12 = "T24";
                strPort21 = "T42";
                strPort22 = "T2444";
                enumxy = MTEnum.ErrorTerms.ET24;
                enumyx = MTEnum.ErrorTerms.ET42;
                enumLMx = MTEnum.ErrorTerms.EL2;
                enumLMy = MTEnum.ErrorTerms.EL4;
                EXxy = 35;
                EXyx = 38;
                strX12 = "X24";
                strX21 = "X42";
                AxBx = T24A2B2;
                AyBy = T24A4B4;
                strR11 = "S22R";
                strR12 = "S24R";
                strR21 = "S42R";
                strR22 = "S44R";
                Rxx = R2422;
                Rxy = R24;
                Ryx = R42;
                Ryy = R2444;
                strC11 = "S22C";
                strC12 = "S24C";
                strC21 = "S42C";
                strC22 = "S44C";
                xxport = 2;
                yyport = 4;
            }
            else if (thisPort == MTEnum.CalPort.Port34)
            {
                EDx = 12;
                EDy = 24;
                Tyy = T3444;
                Txx = T3433;
                Txy = T34;
                Tyx = T43;
                EPxS = 19;
                EPyS = 33;
                ETxy = 29;
                ETyx = 30;
                ETxx = 17;
                ETyy = 31;
                EPxL = 18;
                EPyL = 32;
                strPort = "T34";
                strPort11 = "T3433";
                strPort12 = "T34";
                strPort21 = "T43";
                strPort22 = "T3444";
                enumxy = MTEnum.ErrorTerms.ET34;
                enumyx = MTEnum.ErrorTerms.ET43;
                enumLMx = MTEnum.ErrorTerms.EL3;
                enumLMy = MTEnum.ErrorTerms.EL4;
                EXxy = 36;
                EXyx = 39;
                strX12 = "X34";
                strX21 = "X43";
                AxBx = T13A3B3;
                AyBy = T24A4B4;
                strR11 = "S33R";
                strR12 = "S34R";
                strR21 = "S43R";
                strR22 = "S44R";
                strC11 = "S33C";
                strC12 = "S34C";
                strC21 = "S43C";
                strC22 = "S44C";

                xxport = 3;
                yyport = 4;
            }

        }
        #endregion

        public override void init(int npts, int nPorts)
        {
            // nPorts is not used. NPorts is always 4, and the body matches init(int npts).
            NPoints = npts;
            NAppPoints = npts;
            NPorts = 4;
            m_AllData = null;
            m_Freq = null;
            initCommon(npts);
        }

        public override void init(int npts)
        {
            NPoints = npts;
            NAppPoints = npts;
            NPorts = 4;
            m_AllData = null;
            m_Freq = null;
            initCommon(npts);
        }

        /// <summary>
        /// Initialize with a ChannelAccessPoint
        /// </summary>
        /// <param name="channelAccessPoint"></param>
        public override void init(IChannelAccessPoint channelAccessPoint)
        {
            double[] freqList = null;
            NPoints = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
            // In CW mode NPoints is forced to 1, whatever ApplicationNumPoints says, and the
            // single entry is the CW frequency.
            if (channelAccessPoint.CwMode.IsCwOn)
            {
                NPoints = 1;
                freqList = new double[NPoints];
                for (int i = 0; i < NPoints; i++)
                {
                    freqList[i] = channelAccessPoint.CwMode.CwFrequency;
                }
            }
            else
            {
                freqList = new double[NPoints];
                // A power sweep repeats one frequency, FrequencyList[PwrSwpFreqIndex], for every
                // point. For example, NPoints = 3 with PwrSwpFreqIndex = 5 gives three copies of
                // FrequencyList[5].
                if(channelAccessPoint.ActiveSweepType == MTEnum.SweepTypeEnum.POWER)
                {
                    for (int i = 0; i < NPoints; i++)
                    {
                        freqList[i] = channelAccessPoint.FrequencyList[channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex]; ;
                    }
                }
                else
                {
                    for (int i = 0; i < NPoints; i++)
                    {
                        // Point i takes FrequencyList[FrequencyIndexes[i]]. FrequencyIndexes must
                        // hold at least NPoints entries, each a valid index into FrequencyList.
                        freqList[i] = channelAccessPoint.FrequencyList[channelAccessPoint.FrequencyIndexes[i]];
                    }
                }
            }
            NAppPoints = NPoints;            //Number of application points (varies for power reduced points)
            NPorts = 4;
            m_AllData = null;
            // ChannelAccessPoint is stored, and m_AllData and m_Freq are cleared, before
            // initCommon runs. The frequency list is passed to DataIn only after initCommon.
            ChannelAccessPoint = channelAccessPoint;

            m_Freq = null;
            initCommon(NPoints);
            DataIn("FREQ", freqList);
        }
        public override void init(double[] inFreq, int nPts, double refImp, double tLength, FloatComplexVector allData)
        {
        }
    }
}
