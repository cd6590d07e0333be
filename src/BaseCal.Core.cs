/*
 * Holds the shared state and default behaviour of the abstract calibration class: method and error
 * model, standards and model tables, port impedances, sliding-load settings, per-trace group-delay
 * state and frequency interpolation buffers. The constructor starts the error model at NONE, gives
 * all four arbitrary impedances the reference value and sizes every per-trace array to MaxTraces.
 * The entry points chain abstract steps in a fixed order: Part_1 then Part_2, a full PerformCal
 * ahead of the factory copy, and a thru update ahead of the hybrid copy. Operations a method does
 * not provide either throw CalException or return FAIL or InValid. Mixed-mode lookups map a
 * two-letter role pair plus a trace number to a measured S-parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    public abstract partial class BaseCal
    {
        #region Core data members

        /// <summary>
        /// Every per-trace array is this long, so trace indexes must lie in 0..255.
        /// </summary>
        private const int MaxTraces = 256;

        public MTEnum.CalMethod calMethod;
        protected MTEnum.CalMethod calMethod2;
        protected MTEnum.CalType m_errorModel;
        protected MTEnum.NIVNAModel m_NIVNAModel;

        protected Hashtable m_HashTable = new Hashtable();
        protected Hashtable m_ModelHashTable = new Hashtable();
        protected Dictionary<string, string> m_aliasTable = new Dictionary<string, string>();
        protected Dictionary<string, double> m_CustomHashTable = new Dictionary<string, double>();

        protected bool m_UseShort = true;
        protected bool m_UseShort2 = true;
        /// <summary>
        /// Four slots, indexed 0 to 3, like m_ArbitraryImpedance.
        /// </summary>
        protected bool[] m_UseSlidingLoad = new bool[4];
        protected double[] m_SlidingLoadCutoff = new double[4];
        protected int m_SlidingLoadPositions = 6;   // L2S starts 6 slots after L1S (setupSlidingLoad)
        protected ArrayList m_StandardsInTypes = new ArrayList();

        /// <summary>
        /// The constructor reads this once, after field initialisers have run, to fill
        /// m_ArbitraryImpedance; changing it later does not update those entries.
        /// </summary>
        protected double m_ReferenceImpedance = 50.0;
        protected double m_MStripImpedance = 50.0;
        protected double m_SystemDielectric = 1.0;
        private double m_rpDiel1 = 1.0;
        private double m_rpDiel2 = 1.0;
        private double m_rpDiel3 = 1.0;
        private double m_rpDiel4 = 1.0;
        protected DoubleComplex[] m_ArbitraryImpedance;
        protected int arb2 = 1;
        protected int arb3 = 2;
        protected int arb4 = 3;

        private readonly object m_rotationFrequencyObject = new object();
        private readonly object m_rotationLockObject = new object();

        protected Dictionary<MTEnum.CalPort, MTEnum.CalType> myCalTypes = new Dictionary<MTEnum.CalPort, MTEnum.CalType>();
        protected Dictionary<MTEnum.CalPort, MTEnum.CalMethod> myCalMethods = new Dictionary<MTEnum.CalPort, MTEnum.CalMethod>();
        protected Dictionary<MTEnum.CalPort, MTEnum.CalMethod> myCalMethods2 = new Dictionary<MTEnum.CalPort, MTEnum.CalMethod>();
        protected List<MTEnum.CalPort> myThruPorts = new List<MTEnum.CalPort>();
        protected List<MTEnum.CalPort> myCalPorts = new List<MTEnum.CalPort>();
        protected Dictionary<MTEnum.CalPort, double> myThruLength = new Dictionary<MTEnum.CalPort, double>();
        protected Dictionary<MTEnum.CalPort, bool> myTrueThru = new Dictionary<MTEnum.CalPort, bool>();
        protected Dictionary<MTEnum.TransmissionPort, MTEnum.EmbedType> myEDE4 = new Dictionary<MTEnum.TransmissionPort, MTEnum.EmbedType>();
        protected List<MTEnum.ErrorTerms> doneTermsTS = new List<MTEnum.ErrorTerms>();
        protected List<MTEnum.ErrorTerms> notDoneTermsTS = new List<MTEnum.ErrorTerms>();

        // mixed mode: "aa".."dd" + trace -> S-parameter of the measured 4-port, and the rotation of each S-parameter
        protected Dictionary<string, MTEnum.SparamTableEnum> myMM = new Dictionary<string, MTEnum.SparamTableEnum>();
        protected Dictionary<MTEnum.SparamTableEnum, List<FloatComplex>> myMMRot = new Dictionary<MTEnum.SparamTableEnum, List<FloatComplex>>();

        protected timeDomain myTD = new timeDomain();

        // group delay state, one entry per trace
        private List<FloatComplex>[] myPhaseBuffer;
        /// <summary>
        /// Running state kept between calls for each trace, allocated in the constructor with
        /// MaxTraces entries.
        /// </summary>
        private double[] lastfreq;
        private double[] lastphase;
        private double[] Sx_saved;
        private double[] Sy_saved;
        private double[] Sxx_saved;
        private double[] Sxy_saved;

        // frequency interpolation buckets
        protected List<double> temp_fff = new List<double>();
        protected DoubleVector[] freqbin;
        protected DoubleVector[] freqbin2;
        protected DoubleVector x_mag_rev1;
        protected DoubleVector y_mag_rev1;
        protected DoubleVector x_ph_rev1;
        protected DoubleVector y_ph_rev1;

        #endregion

        /// <summary>
        /// With the defaults, all four arbitrary impedances start at 50 + 0j.
        /// </summary>
        protected BaseCal(MTEnum.NIVNAModel niVNAModel)
        {
            m_NIVNAModel = niVNAModel;
            m_errorModel = MTEnum.CalType.NONE;

            m_ArbitraryImpedance = new DoubleComplex[4];
            for (int i = 0; i < m_ArbitraryImpedance.Length; i++)
                m_ArbitraryImpedance[i] = new DoubleComplex(m_ReferenceImpedance, 0.0);

            smoothStartFlag = new bool[MaxTraces];
            GDStartFlag = new bool[MaxTraces];
            myPhaseBuffer = new List<FloatComplex>[MaxTraces];
            lastfreq = new double[MaxTraces];
            lastphase = new double[MaxTraces];
            Sx_saved = new double[MaxTraces];
            Sy_saved = new double[MaxTraces];
            Sxx_saved = new double[MaxTraces];
            Sxy_saved = new double[MaxTraces];
        }

        #region Properties

        public AC_MiddleTierPublic.IChannelAccessPoint ChannelAccessPoint
        {
            get { return channelAccessPoint; }
            set { channelAccessPoint = value; }
        }

        public MTEnum.CalPort CalPort { get; set; }

        public MTEnum.LineType LineType { get; set; }

        public MTEnum.LRXRefPlaneLocation RefPlane
        {
            get { return m_RefPlane; }
            set { m_RefPlane = value; }
        }

        protected Hashtable ModelHashTable
        {
            get { return m_ModelHashTable; }
        }

        /// <summary>
        /// Virtual so a method can widen what setting the model does; it reads NONE until something
        /// sets it.
        /// </summary>
        public virtual MTEnum.CalType ErrorModel
        {
            get { return m_errorModel; }
            set { m_errorModel = value; }
        }

        #endregion

        #region Initialisation

        public abstract void init(int npts, int nPorts);
        public abstract void init(int npts);
        public abstract void init(AC_MiddleTierPublic.IChannelAccessPoint channelAccessPoint);
        protected abstract void initCommon(int npts);
        protected abstract void initCommon2(int npts);

        // the standards-block form of init is only written for the calibration methods that take it
        public virtual void init(double[] inFreq, int nPts, double refImp, double tLength, FloatComplexVector allData)
        {
            throw new CalException("BaseCal.init: standards data block not supported by this calibration method");
        }

        /// <summary>
        /// Removes the mappings of every trace at once, not of a single trace.
        /// </summary>
        protected void initPairAssignments()
        {
            myMM.Clear();
        }

        #endregion

        #region Calibration entry points

        public abstract void PerformCal();
        public abstract void PerformThruUpdate();

        /// <summary>
        /// Only adjusts frequencies; the calibration itself runs in Part_2, which must follow.
        /// </summary>
        public virtual void PerformCal_Part_1()
        {
            AdjustFreqNow();
        }

        public virtual void PerformCal_Part_2()
        {
            PerformCal();
        }

        /// <summary>
        /// PerformCal must finish before its results are copied and the splines are set up.
        /// </summary>
        public virtual void PerformFactoryCal()
        {
            PerformCal();
            copyOCXtoMTFactory();
            setupSplineFunctions();
        }

        /// <summary>
        /// Updates from the thru alone rather than running a full PerformCal, then copies as the
        /// factory path does but with copyOCXtoMT.
        /// </summary>
        public virtual void PerformHybridCal()
        {
            PerformThruUpdate();
            copyOCXtoMT();
        }

        // no assurance standards in this cal method: it can not be assured
        public virtual MTEnum.CalStatus PerformAssurance()
        {
            return MTEnum.CalStatus.FAIL;
        }

        // no orientation standards in this cal method: orientation can not be told
        public virtual MTEnum.ACOrient TestOrientation()
        {
            return MTEnum.ACOrient.InValid;
        }

        // 1-port cals are written by the calibration methods that measure the 1-port standards
        protected virtual void Perform1PCal(int port)
        {
            throw new CalException("BaseCal.Perform1PCal: not supported by this calibration method");
        }

        protected virtual void Perform1PResponseCal(int port)
        {
            throw new CalException("BaseCal.Perform1PResponseCal: not supported by this calibration method");
        }

        #endregion

        #region Mixed mode assignments

        // one pair (c, d) and the two remaining ports as singletons (a, b)
        protected void set1PairAssignments(int trace, MTEnum.MixedModePortPairEnum mm1)
        {
            // For example, a pair reading "CD" gives pair [3, 4] and rest [1, 2], so a=1, b=2,
            // c=3, d=4; for trace 0 the key "ac0" then maps to S13.
            int[] pair = pairPorts(mm1);
            List<int> rest = new List<int>();
            for (int i = 1; i <= 4; i++)
                if (i != pair[0] && i != pair[1])
                    rest.Add(i);
            setAssignments(trace, rest[0], rest[1], pair[0], pair[1]);
        }

        // one pair (c, d) and the two chosen singleton ports (a, b)
        protected void setSingletonAssignments(int trace, MTEnum.MixedModePortPairEnum mm1,
            MTEnum.MixedModeSingleEndedPortEnum single1, MTEnum.MixedModeSingleEndedPortEnum single2)
        {
            int[] pair = pairPorts(mm1);
            setAssignments(trace, singlePort(single1), singlePort(single2), pair[0], pair[1]);
        }

        private void setAssignments(int trace, int pa, int pb, int pc, int pd)
        {
            // Keys are two role letters followed by the trace number, e.g. "ab12" for trace 12, so
            // different traces never share a key.
            string key = trace.ToString();
            string names = "abcd";
            int[] ports = { pa, pb, pc, pd };
            // Writes all 16 role pairs and overwrites any earlier mapping for this trace; every
            // S-name from S11 to S44 that it forms must exist in SparamTableEnum, or Enum.Parse
            // throws.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    myMM[names[i].ToString() + names[j] + key] =
                        (MTEnum.SparamTableEnum)Enum.Parse(typeof(MTEnum.SparamTableEnum), "S" + ports[i] + ports[j]);
        }

        // AB, CD, ... : port letters A..D are ports 1..4
        private static int[] pairPorts(MTEnum.MixedModePortPairEnum pair)
        {
            // Reads only the first two characters: a name starting "AB" gives [1, 2] and one
            // starting "CD" gives [3, 4].
            string s = pair.ToString();
            return new int[] { s[0] - 'A' + 1, s[1] - 'A' + 1 };
        }

        private static int singlePort(MTEnum.MixedModeSingleEndedPortEnum port)
        {
            string s = port.ToString();
            // The last character decides the port: a digit counts as itself, so '3' gives 3, and a
            // letter counts from A, so 'c' is upper-cased to 'C' and gives 3.
            char c = char.ToUpperInvariant(s[s.Length - 1]);
            return char.IsDigit(c) ? c - '0' : c - 'A' + 1;
        }

        #endregion
    }
}
