/*
 * Holds the shared constants, state and accessors of the BaseCal calibration class. Its integer
 * constants give fixed zero-based positions in flat arrays of error terms and S-parameters, and
 * one-based port numbers. A large set of protected fields holds per-frequency complex lists,
 * scalar matrix entries, integer term slots, reference-plane settings and thru lengths. The
 * properties read and write those fields directly, with no checks. CharacterizeFlag is the one
 * exception: it narrows any value it does not recognise to NoCharacterize. List and vector fields
 * start null, so reading one before it is assigned throws.
 */
using System;
using System.Collections.Generic;
using AC_MiddleTierPublic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    [Serializable]
    public partial class BaseCal
    {
        #region Publics

        /// <summary>
        /// Multiplying a natural-log (neper) magnitude by this gives decibels; for example a loss
        /// of 0.1 Np becomes 0.1 × 8.68589 ≈ 0.869 dB.
        /// </summary>
        public const double Nepers = 8.68589;   // 20 * log10 (e)
        public const int BigNumber = 100000;
        public const double AC_Fudge_Low = 2.4E6;
        public const double AC_Fudge_Hi = 4.0E6;
        /// <summary>
        /// A short with value -1, which lies outside the non-negative range of every index constant
        /// in this class.
        /// </summary>
        public const short TERMINATOR = -1;
        #endregion

        #region Bins

        /// <summary>
        /// Private bin counts. CajaBins and myBins are separate constants that both equal 17, so
        /// editing one leaves the other unchanged.
        /// </summary>
        private const int CajaLowBins_rev1 = 15;
        private const int CajaBins = 17;
        private const int CajaBinsOriginal = 7;
        private const int myBins = 17;

        #endregion

        #region OCX Constants

        /// <summary>
        /// An eight-slot layout that differs from the error-term layout below. For example, ET11 is
        /// 1 here but 2 in the error-term block, so constants from the two groups must not be mixed
        /// when indexing the same vector.
        /// </summary>
        private const int FC_ED1 = 0;
        private const int FC_ET11 = 1;
        private const int FC_ET21 = 2;
        private const int FC_ED2 = 3;
        private const int FC_ET22 = 4;
        private const int FC_ET12 = 5;
        private const int FC_EP1S = 6;
        private const int FC_EP2S = 7;

        #endregion

        #region Publics


        /// <summary>
        /// The exact SI speed of light in metres per second; TwoPidC is derived from it at compile
        /// time.
        /// </summary>
        protected const double Light_Speed = 299792458.0;
        /// <summary>
        /// Multiplying by a frequency in hertz and a length in metres gives a free-space phase in
        /// radians. At 1 GHz this is 2π·1e9 / 299792458 ≈ 20.96 rad per metre, so a 0.01 m line
        /// adds about 0.21 rad.
        /// </summary>
        protected const double TwoPidC = (2.0 * Math.PI) / Light_Speed;

        #endregion

        #region Error Terms

        /// <summary>
        /// Each port pair takes a block of six slots. Slots 0–5 are ED1, EP1S, ET11, ET21, EP2L and
        /// EX21. Slots 6–11 repeat the same pattern with the port roles swapped: ED2, EP2S, ET22,
        /// ET12, EP1L and EX12.
        /// </summary>
        protected const int ED1 = 0;
        protected const int ED2 = 6;
        protected const int EP1S = 1;
        protected const int EP2S = 7;
        protected const int ET11 = 2;
        protected const int ET22 = 8;
        protected const int ET21 = 3;
        protected const int ET12 = 9;
        protected const int EP2L = 4;
        protected const int EP1L = 10;
        protected const int EX21 = 5;
        protected const int EX12 = 11;

        /// <summary>
        /// The third-port block takes the twelve slots 12–23, continuing directly from the two-port
        /// block with no gap.
        /// </summary>
        protected const int ED3 = 12;
        protected const int ET31 = 13;
        protected const int ET32 = 14;
        protected const int ET13 = 15;
        protected const int ET23 = 16;
        protected const int ET33 = 17;
        protected const int EP3L = 18;
        protected const int EP3S = 19;
        protected const int EX31 = 20;
        protected const int EX32 = 21;
        protected const int EX13 = 22;
        protected const int EX23 = 23;

        /// <summary>
        /// The fourth-port block takes the sixteen slots 24–39. Together the three blocks cover
        /// 0–39 with each index used once, so a flat vector needs 40 entries to hold every term.
        /// </summary>
        protected const int ED4 = 24;
        protected const int ET14 = 25;
        protected const int ET41 = 26;
        protected const int ET24 = 27;
        protected const int ET42 = 28;
        protected const int ET34 = 29;
        protected const int ET43 = 30;
        protected const int ET44 = 31;
        protected const int EP4L = 32;
        protected const int EP4S = 33;
        protected const int EX14 = 34;
        protected const int EX24 = 35;
        protected const int EX34 = 36;
        protected const int EX41 = 37;
        protected const int EX42 = 38;
        protected const int EX43 = 39;

        #endregion

        #region S Params

        /// <summary>
        /// Row-major order of a two-by-two matrix: the index of Sij is 2·(i−1) + (j−1). For
        /// example, S21 gives 2·1 + 0 = 2.
        /// </summary>
        protected const int S11 = 0;
        protected const int S12 = 1;
        protected const int S21 = 2;
        protected const int S22 = 3;

        #endregion

        #region Misc
        /// <summary>
        /// Port numbers are one-based, unlike the zero-based index constants above.
        /// </summary>
        protected const int PORT1 = 1;
        protected const int PORT2 = 2;
        protected const int PORT3 = 3;
        protected const int PORT4 = 4;
        #endregion
        #region Data members

        protected bool DJ_DEBUG;
        protected bool interp_rev0;
        protected List<double> m_Freq;                       // original frequency array
        protected List<double> m_AppFreq;                    // frequency array that may differ from Sweep Freq
        protected FloatComplexVector m_AllData;
        protected FloatComplexVector m_RawS;
        protected FloatComplexVector m_CorrS;
        protected FloatComplexVector m_RawCalStand;
        protected FloatComplexVector m_Ocx;
        protected FloatComplexVector m_SlidingLoadData;
        /// <summary>
        /// Arrays of vectors, one vector per element, as opposed to the single-vector fields above.
        /// </summary>
        protected FloatComplexVector[] OCX;
        protected FloatComplexVector[] sData;
        protected FloatComplexVector[] SPr;
        protected FloatComplexVector[] SPc;
        protected FloatComplexVector[] L1S;
        protected FloatComplexVector[] L2S;
        protected FloatComplexVector[] L3S;
        protected FloatComplexVector[] L4S;
        /// <summary>
        /// Sixteen lists, one for each element of a four-by-four grid, named by row then column.
        /// </summary>
        protected List<FloatComplex> S11r;
        protected List<FloatComplex> S12r;
        protected List<FloatComplex> S13r;
        protected List<FloatComplex> S14r;
        protected List<FloatComplex> S21r;
        protected List<FloatComplex> S22r;
        protected List<FloatComplex> S23r;
        protected List<FloatComplex> S24r;
        protected List<FloatComplex> S31r;
        protected List<FloatComplex> S32r;
        protected List<FloatComplex> S33r;
        protected List<FloatComplex> S34r;
        protected List<FloatComplex> S41r;
        protected List<FloatComplex> S42r;
        protected List<FloatComplex> S43r;
        protected List<FloatComplex> S44r;
        protected int ede_points;
        /// <summary>
        /// Three groups (A, B, C) of sixteen lists each. The two lowercase letters a–d give the row
        /// and column of a four-by-four grid, so there are 48 lists in all.
        /// </summary>
        protected List<FloatComplex> Aaa;
        protected List<FloatComplex> Aab;
        protected List<FloatComplex> Aac;
        protected List<FloatComplex> Aad;
        protected List<FloatComplex> Aba;
        protected List<FloatComplex> Abb;
        protected List<FloatComplex> Abc;
        protected List<FloatComplex> Abd;
        protected List<FloatComplex> Aca;
        protected List<FloatComplex> Acb;
        protected List<FloatComplex> Acc;
        protected List<FloatComplex> Acd;
        protected List<FloatComplex> Ada;
        protected List<FloatComplex> Adb;
        protected List<FloatComplex> Adc;
        protected List<FloatComplex> Add;
        protected List<FloatComplex> Baa;
        protected List<FloatComplex> Bab;
        protected List<FloatComplex> Bac;
        protected List<FloatComplex> Bad;
        protected List<FloatComplex> Bba;
        protected List<FloatComplex> Bbb;
        protected List<FloatComplex> Bbc;
        protected List<FloatComplex> Bbd;
        protected List<FloatComplex> Bca;
        protected List<FloatComplex> Bcb;
        protected List<FloatComplex> Bcc;
        protected List<FloatComplex> Bcd;
        protected List<FloatComplex> Bda;
        protected List<FloatComplex> Bdb;
        protected List<FloatComplex> Bdc;
        protected List<FloatComplex> Bdd;
        protected List<FloatComplex> Caa;
        protected List<FloatComplex> Cab;
        protected List<FloatComplex> Cac;
        protected List<FloatComplex> Cad;
        protected List<FloatComplex> Cba;
        protected List<FloatComplex> Cbb;
        protected List<FloatComplex> Cbc;
        protected List<FloatComplex> Cbd;
        protected List<FloatComplex> Cca;
        protected List<FloatComplex> Ccb;
        protected List<FloatComplex> Ccc;
        protected List<FloatComplex> Ccd;
        protected List<FloatComplex> Cda;
        protected List<FloatComplex> Cdb;
        protected List<FloatComplex> Cdc;
        protected List<FloatComplex> Cdd;
        protected bool inEDESetup;
        /// <summary>
        /// The same sixteen element names as the r-suffixed lists above, with a c suffix.
        /// </summary>
        protected List<FloatComplex> S11c;
        protected List<FloatComplex> S12c;
        protected List<FloatComplex> S13c;
        protected List<FloatComplex> S14c;
        protected List<FloatComplex> S21c;
        protected List<FloatComplex> S22c;
        protected List<FloatComplex> S23c;
        protected List<FloatComplex> S24c;
        protected List<FloatComplex> S31c;
        protected List<FloatComplex> S32c;
        protected List<FloatComplex> S33c;
        protected List<FloatComplex> S34c;
        protected List<FloatComplex> S41c;
        protected List<FloatComplex> S42c;
        protected List<FloatComplex> S43c;
        protected List<FloatComplex> S44c;
        /// <summary>
        /// Two-by-two lists that use x and y in place of fixed port numbers, in r and c variants.
        /// </summary>
        protected List<FloatComplex> Sxxr;
        protected List<FloatComplex> Sxyr;
        protected List<FloatComplex> Syxr;
        protected List<FloatComplex> Syyr;
        protected List<FloatComplex> Sxxc;
        protected List<FloatComplex> Sxyc;
        protected List<FloatComplex> Syxc;
        protected List<FloatComplex> Syyc;
        /// <summary>
        /// A three-by-three set using x, y and z in place of port numbers.
        /// </summary>
        protected List<FloatComplex> Sxxp;
        protected List<FloatComplex> Sxyp;
        protected List<FloatComplex> Sxzp;
        protected List<FloatComplex> Syxp;
        protected List<FloatComplex> Syyp;
        protected List<FloatComplex> Syzp;
        protected List<FloatComplex> Szxp;
        protected List<FloatComplex> Szyp;
        protected List<FloatComplex> Szzp;
        /// <summary>
        /// Integer slots named like the error-term constants, with letters in place of port
        /// numbers. Their type lets them hold any of the index constants above.
        /// </summary>
        protected int arb1;
        protected int EDx;
        protected int EDy;
        protected int Tyy;
        protected int Txx;
        protected int Txy;
        protected int Tyx;
        protected int EPxS;
        protected int EPyS;
        protected int ETxy;
        protected int ETyx;
        protected int ETxx;
        protected int ETyy;
        protected int EPxL;
        protected int EPyL;
        protected int EXxy;
        protected int EXyx;
        protected int AxBx;
        protected int AyBy;
        protected int EDp;
        protected int EPpS;
        protected int ETpp;
        protected int EPpL;
        protected int ETpx;
        protected int ETxp;
        protected int ETpy;
        protected int ETyp;
        protected int ETpz;
        protected int ETzp;
        protected int EPzL;
        protected int EPzS;
        protected int ETxc;
        protected int ETcy;
        protected int ETcc;
        protected int Ryy;
        protected int Rxx;
        protected int Rxy;
        protected int Ryx;
        protected int RRyy;
        protected int RRxx;
        protected int RRxy;
        protected int RRyx;
        protected int xxport;
        protected int yyport;
        protected int LAxBx;
        protected int LAyBy;
        protected int LLAxBx;
        protected int LLAyBy;
        protected int LLLAxBx;
        protected int LLLAyBy;
        protected int Lx;
        protected int Ly;
        protected int LLx;
        protected int LLy;
        protected int LLxx;
        protected int LLxy;
        protected int LLyx;
        protected int LLyy;
        protected int Ox;
        protected int Oy;
        protected int Sx;
        protected int Sy;
        protected int Lxx;
        protected int Lxy;
        protected int Lyx;
        protected int Lyy;
        protected int LLLxx;
        protected int LLLxy;
        protected int LLLyx;
        protected int LLLyy;
        /// <summary>
        /// Three-by-three lists over ports a, b and c, in r and c variants.
        /// </summary>
        protected List<FloatComplex> Saar;
        protected List<FloatComplex> Sabr;
        protected List<FloatComplex> Sacr;
        protected List<FloatComplex> Sbar;
        protected List<FloatComplex> Sbbr;
        protected List<FloatComplex> Sbcr;
        protected List<FloatComplex> Scar;
        protected List<FloatComplex> Scbr;
        protected List<FloatComplex> Sccr;
        protected List<FloatComplex> Saac;
        protected List<FloatComplex> Sabc;
        protected List<FloatComplex> Sacc;
        protected List<FloatComplex> Sbac;
        protected List<FloatComplex> Sbbc;
        protected List<FloatComplex> Sbcc;
        protected List<FloatComplex> Scac;
        protected List<FloatComplex> Scbc;
        protected List<FloatComplex> Sccc;
        /// <summary>
        /// Integer term slots for a three-port case that uses the letters a, b and c.
        /// </summary>
        protected int EDa;
        protected int EDb;
        protected int EDc;
        protected int EPaS;
        protected int EPbS;
        protected int EPcS;
        protected int ETaa;
        protected int ETab;
        protected int ETac;
        protected int ETba;
        protected int ETbb;
        protected int ETbc;
        protected int ETca;
        protected int ETcb;
        protected int EPaL;
        protected int EPbL;
        protected int EPcL;
        protected int EXab;
        protected int EXac;
        protected int EXba;
        protected int EXbc;
        protected int EXca;
        protected int EXcb;
        /// <summary>
        /// Integer slots named with Z, alongside matching ErrorTerms enum fields below.
        /// </summary>
        protected int EDZ;
        protected int Tii;
        protected int TiZ;
        protected int TZi;
        protected int TZZ;
        protected int EPZS;
        protected int ETiZ;
        protected int ETZi;
        protected int ETZZ;
        protected int EPZL;
        protected int ZPort;
        protected int SZ;
        protected int OZ;
        /// <summary>
        /// Error terms held as MTEnum.ErrorTerms values rather than as integer indices.
        /// </summary>
        protected AC_MiddleTierPublic.MTEnum.ErrorTerms enumiZ;
        protected AC_MiddleTierPublic.MTEnum.ErrorTerms enumZi;
        protected AC_MiddleTierPublic.MTEnum.ErrorTerms enumLMZ;
        protected AC_MiddleTierPublic.MTEnum.ErrorTerms enumxy;
        protected AC_MiddleTierPublic.MTEnum.ErrorTerms enumyx;
        protected AC_MiddleTierPublic.MTEnum.ErrorTerms enumLMx;
        protected AC_MiddleTierPublic.MTEnum.ErrorTerms enumLMy;
        protected string strPort;
        protected string strPort11;     // 2-port SOL
        protected string strPort12;
        protected string strPort21;
        protected string strPort22;
        protected string strDevice1;    // thru end port 3
        protected string strDevice2;    // thru end port 4
        protected string strDevice3;    // thru end port 3
        protected string strDevice4;    // thru end port 4
        protected string strX12;        // xmission 1-port
        protected string strX21;
        protected string strR11;        // reflection 1-port
        protected string strR12;
        protected string strR21;
        protected string strR22;
        protected string strC11;        // SOL 2-port
        protected string strC12;
        protected string strC21;
        protected string strC22;
        /// <summary>
        /// Sixteen lists named by row and column letters a–d, without a suffix.
        /// </summary>
        protected List<FloatComplex> Saa;
        protected List<FloatComplex> Sab;
        protected List<FloatComplex> Sac;
        protected List<FloatComplex> Sad;
        protected List<FloatComplex> Sba;
        protected List<FloatComplex> Sbb;
        protected List<FloatComplex> Sbc;
        protected List<FloatComplex> Sbd;
        protected List<FloatComplex> Sca;
        protected List<FloatComplex> Scb;
        protected List<FloatComplex> Scc;
        protected List<FloatComplex> Scd;
        protected List<FloatComplex> Sda;
        protected List<FloatComplex> Sdb;
        protected List<FloatComplex> Sdc;
        protected List<FloatComplex> Sdd;
        protected List<FloatComplex> Snnr;
        protected List<FloatComplex> Snnc;
        protected List<FloatComplex> Smnr;
        protected List<FloatComplex> Smnc;
        protected List<FloatComplex> ppData;

        /// <summary>
        /// Scalar complex entries for three four-by-four grids a, b and d, indexed row then column.
        /// A separate scalar d and two complex matrices follow.
        /// </summary>
        protected FloatComplex a11;
        protected FloatComplex a12;
        protected FloatComplex a13;
        protected FloatComplex a14;
        protected FloatComplex a21;
        protected FloatComplex a22;
        protected FloatComplex a23;
        protected FloatComplex a24;
        protected FloatComplex a31;
        protected FloatComplex a32;
        protected FloatComplex a33;
        protected FloatComplex a34;
        protected FloatComplex a41;
        protected FloatComplex a42;
        protected FloatComplex a43;
        protected FloatComplex a44;
        protected FloatComplex b11;
        protected FloatComplex b12;
        protected FloatComplex b13;
        protected FloatComplex b14;
        protected FloatComplex b21;
        protected FloatComplex b22;
        protected FloatComplex b23;
        protected FloatComplex b24;
        protected FloatComplex b31;
        protected FloatComplex b32;
        protected FloatComplex b33;
        protected FloatComplex b34;
        protected FloatComplex b41;
        protected FloatComplex b42;
        protected FloatComplex b43;
        protected FloatComplex b44;
        protected FloatComplex d11;
        protected FloatComplex d12;
        protected FloatComplex d13;
        protected FloatComplex d14;
        protected FloatComplex d21;
        protected FloatComplex d22;
        protected FloatComplex d23;
        protected FloatComplex d24;
        protected FloatComplex d31;
        protected FloatComplex d32;
        protected FloatComplex d33;
        protected FloatComplex d34;
        protected FloatComplex d41;
        protected FloatComplex d42;
        protected FloatComplex d43;
        protected FloatComplex d44;
        protected FloatComplex d;
        /// <summary>
        /// Complex matrices, kept apart from the scalar entries above.
        /// </summary>
        protected FloatComplexMatrix ADET;
        protected FloatComplexMatrix ADET1;

        #endregion

        #region Public Members

        protected int m_NumberPoints;        // Use SWEEP frequencies
        protected int m_AppNumberPoints;
        /// <summary>
        /// Starts null, so any read must handle the case where no map has been assigned.
        /// </summary>
        protected int[] m_freqMap = null;
        protected int m_NumberPorts;
        protected int m_NumberStandards;
        protected int m_MaxTerms;
        protected bool m_IncludeIsolation;
        protected int m_acCounter;           // always a four-port #
        /// <summary>
        /// Two break-point values. Only m_breakPoint is exposed through the BreakPoint property.
        /// </summary>
        protected double m_breakPoint;
        protected double m_breakPointB;
        private AC_MiddleTierPublic.MTEnum.LRXRefPlaneLocation m_RefPlane;
        protected bool m_UseTrueThru;
        protected bool m_myCheck;
        protected bool m_isUniform;
        /// <summary>
        /// Declared with no access modifier, so it is private to this class even though it sits
        /// among protected fields.
        /// </summary>
        double m_rpDistance1;
        /// <summary>
        /// Ten lists: rot1 to rot4 cover single ports, and rot12, rot13, rot14, rot23, rot24 and
        /// rot34 cover each of the six unordered pairs of four ports.
        /// </summary>
        private List<FloatComplex> rot1;
        private List<FloatComplex> rot12;
        private List<FloatComplex> rot2;
        private List<FloatComplex> rot3;
        private List<FloatComplex> rot4;
        private List<FloatComplex> rot13;
        private List<FloatComplex> rot14;
        private List<FloatComplex> rot23;
        private List<FloatComplex> rot24;
        private List<FloatComplex> rot34;
        /// <summary>
        /// Twelve error terms named with i and j in place of port numbers, matching the twelve
        /// entries of one two-port block.
        /// </summary>
        private AC_MiddleTierPublic.MTEnum.ErrorTerms EDi;
        private AC_MiddleTierPublic.MTEnum.ErrorTerms EPiS;
        private AC_MiddleTierPublic.MTEnum.ErrorTerms ETii;
        private AC_MiddleTierPublic.MTEnum.ErrorTerms ETji;
        private AC_MiddleTierPublic.MTEnum.ErrorTerms EPjL;
        private AC_MiddleTierPublic.MTEnum.ErrorTerms EDj;
        private AC_MiddleTierPublic.MTEnum.ErrorTerms EPjS;
        private AC_MiddleTierPublic.MTEnum.ErrorTerms ETjj;
        private AC_MiddleTierPublic.MTEnum.ErrorTerms ETij;
        private AC_MiddleTierPublic.MTEnum.ErrorTerms EPiL;
        private AC_MiddleTierPublic.MTEnum.ErrorTerms EXji;
        private AC_MiddleTierPublic.MTEnum.ErrorTerms EXij;
        /// <summary>
        /// Integer lists named after frequency bins.
        /// </summary>
        protected List<int> ifreqbin;
        protected List<int> ifreqbin2;
        protected List<int> ifreqbinTS;
        /// <summary>
        /// Per-element boolean arrays; they stay null until assigned.
        /// </summary>
        private bool[] smoothStartFlag;
        private bool[] GDStartFlag;
        /// <summary>
        /// Explicitly set to NoCharacterize, so a new instance reports that value before any setter
        /// runs.
        /// </summary>
        private CharacterizeEnum characterizeflag = CharacterizeEnum.NoCharacterize;

        #region Refplane Members
        /// <summary>
        /// Loss and phase offset for each of ports 1–4. The matching distance for port 1 is
        /// declared separately above, and the RpDistance properties expose all four distances.
        /// </summary>
        private double m_rpLoss1;
        private double m_rpPhaseoffset1;
        private double m_rpDistance2;
        private double m_rpLoss2;
        private double m_rpPhaseoffset2;
        private double m_rpDistance3;
        private double m_rpLoss3;
        private double m_rpPhaseoffset3;
        private double m_rpDistance4;
        private double m_rpLoss4;
        private double m_rpPhaseoffset4;
        /// <summary>
        /// A DoubleVector, unlike the List&lt;double&gt; frequency fields above.
        /// </summary>
        protected DoubleVector m_FreqAdjusted;
        /// <summary>
        /// Scalar settings named after waveguide and microstrip lines, plus a reference reactance.
        /// No accessor in this part exposes them.
        /// </summary>
        private double m_WaveguideCutoff;
        private double m_WaveguideDielectric;
        private double m_MStripStripWidth;
        private double m_MStripSubThickness;
        private double m_MStripSubDielectric;
        private double m_MStripEffDielectric;
        private double m_ReferenceReactance;
        #endregion

        /// <summary>
        /// One general thru length and six pairwise lengths, one for each unordered pair of four
        /// ports.
        /// </summary>
        protected double m_ThruLength;
        protected double m_ThruLength12;
        protected double m_ThruLength13;
        protected double m_ThruLength14;
        protected double m_ThruLength23;
        protected double m_ThruLength24;
        protected double m_ThruLength34;
        protected CalStandardModel[] m_calStandardModel;
        private IChannelAccessPoint channelAccessPoint;
        #endregion

        #region Interfaces
        /// <summary>
        /// Passes the value straight to and from its backing field with no validation.
        /// </summary>
        public AC_MiddleTierPublic.MTEnum.NIVNAModel NIVNAModel
        {
            get { return m_NIVNAModel; }
            set { m_NIVNAModel = value; }
        }

        /// <summary>
        /// The getter returns the stored field. The setter accepts only three values and stores
        /// NoCharacterize for anything else.
        /// </summary>
        public CharacterizeEnum CharacterizeFlag
        {
            get
            {
                return this.characterizeflag;
            }
            set
            {
                // CharacterizeP1 and CharacterizeP2 are stored as given. Any other value,
                // including an out-of-range integer cast to the enum, falls to the default case
                // and becomes NoCharacterize.
                switch (value)
                {
                    case CharacterizeEnum.NoCharacterize:
                    case CharacterizeEnum.CharacterizeP1:
                    case CharacterizeEnum.CharacterizeP2:
                        this.characterizeflag = value;
                        break;
                    default:
                        this.characterizeflag = CharacterizeEnum.NoCharacterize;
                        break;
                }
            }
        }

        #region  RefPlanes
        /// <summary>
        /// Reference-plane properties for ports 1–4 store values as given, so zero, negative or NaN
        /// values pass through unchanged.
        /// </summary>
        public double RpDistance1
        {
            get { return m_rpDistance1; }
            set { m_rpDistance1 = value; }
        }
        public double RpDiel1
        {
            get { return m_rpDiel1; }
            set { m_rpDiel1 = value; }
        }
        public double RpLoss1
        {
            get { return m_rpLoss1; }
            set { m_rpLoss1 = value; }
        }
        public double RpPhaseoffset1
        {
            get { return m_rpPhaseoffset1; }
            set { m_rpPhaseoffset1 = value; }
        }
        public double RpDistance2
        {
            get { return m_rpDistance2; }
            set { m_rpDistance2 = value; }
        }
        public double RpDiel2
        {
            get { return m_rpDiel2; }
            set { m_rpDiel2 = value; }
        }
        public double RpLoss2
        {
            get { return m_rpLoss2; }
            set { m_rpLoss2 = value; }
        }
        public double RpPhaseoffset2
        {
            get { return m_rpPhaseoffset2; }
            set { m_rpPhaseoffset2 = value; }
        }
        public double RpDistance3
        {
            get { return m_rpDistance3; }
            set { m_rpDistance3 = value; }
        }
        public double RpDiel3
        {
            get { return m_rpDiel3; }
            set { m_rpDiel3 = value; }
        }
        public double RpLoss3
        {
            get { return m_rpLoss3; }
            set { m_rpLoss3 = value; }
        }
        public double RpPhaseoffset3
        {
            get { return m_rpPhaseoffset3; }
            set { m_rpPhaseoffset3 = value; }
        }
        public double RpDistance4
        {
            get { return m_rpDistance4; }
            set { m_rpDistance4 = value; }
        }
        public double RpDiel4
        {
            get { return m_rpDiel4; }
            set { m_rpDiel4 = value; }
        }
        public double RpLoss4
        {
            get { return m_rpLoss4; }
            set { m_rpLoss4 = value; }
        }
        public double RpPhaseoffset4
        {
            get { return m_rpPhaseoffset4; }
            set { m_rpPhaseoffset4 = value; }
        }
        #endregion

        /// <summary>
        /// Plain pass-through flags with no side effects when set.
        /// </summary>
        public bool UseShort
        {
            get { return m_UseShort; }
            set { m_UseShort = value; }
        }
        public bool UseShort2
        {
            get { return m_UseShort2; }
            set { m_UseShort2 = value; }
        }
        public bool UseTrueThru
        {
            get { return m_UseTrueThru; }
            set { m_UseTrueThru = value; }
        }

        /// <summary>
        /// Protected, so only this class and its subclasses can read or change the uniform flag.
        /// </summary>
        protected bool isUniform
        {
            get { return m_isUniform; }
            set { m_isUniform = value; }
        }

        /// <summary>
        /// Stores into m_myCheck; the property name and the field name differ, so search by field
        /// when tracing uses.
        /// </summary>
        public bool AC_Interp_Check
        {
            get { return m_myCheck; }
            set { m_myCheck = value; }
        }

        /// <summary>
        /// Exposes only m_breakPoint; m_breakPointB is not reachable through this property.
        /// </summary>
        public double BreakPoint
        {
            get { return m_breakPoint; }
            set { m_breakPoint = value; }
        }
        #endregion
    }
}
