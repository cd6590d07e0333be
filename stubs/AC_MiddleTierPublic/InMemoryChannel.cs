// Stand-in for the middle tier's channel object: a plain in-memory IChannelAccessPoint that a caller fills (frequencies, buffers, settings, coefficient tables).
using System.Collections.Generic;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing;
using AC_MiddleTierPublic.PostProcessing.Calibration;

namespace AC_MiddleTierPublic
{
    public class InMemoryChannel : IChannelAccessPoint
    {
        public InMemoryChannel()
        {
            SparamData = new SparamDataCollection(() => FrequencyList.Count);
            RecipOrthoData = new RecipOrthoDataCollection(() => FrequencyList.Count);
        }

        public List<double> FrequencyList { get; set; } = new List<double>();
        public List<int> FrequencyIndexes { get; set; } = new List<int>();
        public SweepTypeEnum ActiveSweepType { get; set; }
        public SparamDataCollection SparamData { get; set; }
        public RecipOrthoDataCollection RecipOrthoData { get; set; }
        public PostProcessingParamSettings PostProcessingParam { get; set; } = new PostProcessingParamSettings();
        public CwModeSettings CwMode { get; set; } = new CwModeSettings();
        public FrequencySweepSettings FrequencySweep { get; set; } = new FrequencySweepSettings();
        public LinearFrequencySweepSettings LinearFrequencySweep { get; set; } = new LinearFrequencySweepSettings();
        public LinearPowerSweepSettings LinearPowerSweep { get; set; } = new LinearPowerSweepSettings();
        public AveragingControlSettings AveragingControl { get; set; } = new AveragingControlSettings();
        public TrCalibratorSettings TrCalibrator { get; set; } = new TrCalibratorSettings();
        public ReferencePlaneSettings ReferencePlane { get; set; } = new ReferencePlaneSettings();
        public Dictionary<int, ITrace> TraceCollection { get; set; } = new Dictionary<int, ITrace>();
        public EmbeddingDeembeddingSettings EmbeddingDeembedding { get; set; } = new EmbeddingDeembeddingSettings();
        public RFCalCoefficientCollection RFCalCoefficientsTable { get; set; } = new RFCalCoefficientCollection();
        public RFCalCoefficientCollection FactoryRFCalCoefficientsTable { get; set; } = new RFCalCoefficientCollection();

        ISparamDataCollection IChannelAccessPoint.SparamData => SparamData;
        IRecipOrthoDataCollection IChannelAccessPoint.RecipOrthoData => RecipOrthoData;
        IPostProcessingParam IChannelAccessPoint.PostProcessingParam => PostProcessingParam;
        ICwMode IChannelAccessPoint.CwMode => CwMode;
        IFrequencySweep IChannelAccessPoint.FrequencySweep => FrequencySweep;
        ILinearFrequencySweep IChannelAccessPoint.LinearFrequencySweep => LinearFrequencySweep;
        ILinearPowerSweep IChannelAccessPoint.LinearPowerSweep => LinearPowerSweep;
        IAveragingControl IChannelAccessPoint.AveragingControl => AveragingControl;
        ITrCalibrator IChannelAccessPoint.TrCalibrator => TrCalibrator;
        IReferencePlane IChannelAccessPoint.ReferencePlane => ReferencePlane;
        IDictionary<int, ITrace> IChannelAccessPoint.TraceCollection => TraceCollection;
        IEmbeddingDeembedding IChannelAccessPoint.EmbeddingDeembedding => EmbeddingDeembedding;
        IRFCalCoefficientCollection IChannelAccessPoint.RFCalCoefficientsTable => RFCalCoefficientsTable;
        IRFCalCoefficientCollection IChannelAccessPoint.FactoryRFCalCoefficientsTable => FactoryRFCalCoefficientsTable;
    }

    public class SparamBuffer : ISparamData
    {
        public List<FloatComplex> DataBuffer { get; set; } = new List<FloatComplex>();
    }

    // Buffers keyed by table entry; an entry not yet filled is made on first access, one zero per frequency point.
    public class SparamBufferTable<TKey>
    {
        private readonly Dictionary<TKey, SparamBuffer> buffers = new Dictionary<TKey, SparamBuffer>();
        private readonly System.Func<int> numPoints;

        public SparamBufferTable(System.Func<int> numPoints)
        {
            this.numPoints = numPoints;
        }

        public SparamBuffer this[TKey key]
        {
            get
            {
                if (!buffers.TryGetValue(key, out SparamBuffer buffer))
                {
                    buffer = new SparamBuffer { DataBuffer = new List<FloatComplex>(new FloatComplex[numPoints()]) };
                    buffers[key] = buffer;
                }
                return buffer;
            }
            set { buffers[key] = value; }
        }
    }

    public class SparamDataCollection : SparamBufferTable<SparamTableEnum>, ISparamDataCollection
    {
        public SparamDataCollection(System.Func<int> numPoints) : base(numPoints) { }

        ISparamData ISparamDataCollection.this[SparamTableEnum key] => this[key];
    }

    public class RecipOrthoDataCollection : SparamBufferTable<RecipOrthoTableEnum>, IRecipOrthoDataCollection
    {
        public RecipOrthoDataCollection(System.Func<int> numPoints) : base(numPoints) { }

        ISparamData IRecipOrthoDataCollection.this[RecipOrthoTableEnum key] => this[key];
    }

    public class RFCoefficient : IRFCoefficient
    {
        public List<FloatComplex> DataValue { get; set; } = new List<FloatComplex>();
    }

    // Error-term table: a term not yet stored is made on first access, one zero per frequency of FrequencyList.
    public class RFCalCoefficientCollection : IRFCalCoefficientCollection
    {
        private readonly Dictionary<ErrorTerms, RFCoefficient> terms = new Dictionary<ErrorTerms, RFCoefficient>();

        public List<double> FrequencyList { get; set; } = new List<double>();
        public int NumPoints => FrequencyList.Count;
        public int Count => terms.Count;

        public RFCoefficient this[ErrorTerms term]
        {
            get
            {
                if (!terms.TryGetValue(term, out RFCoefficient coefficient))
                {
                    coefficient = new RFCoefficient { DataValue = new List<FloatComplex>(new FloatComplex[NumPoints]) };
                    terms[term] = coefficient;
                }
                return coefficient;
            }
            set { terms[term] = value; }
        }

        IRFCoefficient IRFCalCoefficientCollection.this[ErrorTerms term] => this[term];

        public void Resize(int numPoints)
        {
            Fit(FrequencyList, numPoints);
            foreach (RFCoefficient coefficient in terms.Values)
            {
                Fit(coefficient.DataValue, numPoints);
            }
        }

        private static void Fit<T>(List<T> list, int count)
        {
            if (list.Count > count)
            {
                list.RemoveRange(count, list.Count - count);
            }
            while (list.Count < count)
            {
                list.Add(default(T));
            }
        }
    }

    public class PostProcessingParamSettings : IPostProcessingParam
    {
        public int ApplicationNumPoints { get; set; }
        public int TotalNumPoints { get; set; }
        public int StartIndex { get; set; }
        public int StopIndex { get; set; }
        public int PwrSwpFreqIndex { get; set; }
    }

    public class CwModeSettings : ICwMode
    {
        public bool IsCwOn { get; set; }
        public int NumPoints { get; set; }
        public double CwFrequency { get; set; }
    }

    public class FrequencySweepSettings : IFrequencySweep
    {
        public int NumPoints { get; set; }
    }

    public class FrequencySetup : IFrequencySetup
    {
        public List<double> FreqListDisplay { get; set; } = new List<double>();
    }

    public class LinearFrequencySweepSettings : ILinearFrequencySweep
    {
        public FrequencySetup Frequency { get; set; } = new FrequencySetup();

        IFrequencySetup ILinearFrequencySweep.Frequency => Frequency;
    }

    public class LinearPowerSweepSettings : ILinearPowerSweep
    {
        public bool AnyPortInSinglePower { get; set; }
        public double FrequencyUsed { get; set; }
    }

    public class AveragingControlSettings : IAveragingControl
    {
        public int AveragingFactor { get; set; }
        public double IFBWVal { get; set; }
        public bool AveragingIsOn { get; set; }
    }

    public class TraceSettings : ITrace
    {
        public List<FloatComplex> InOutData { get; set; } = new List<FloatComplex>();
        public ResponseEnum TraceResponseName { get; set; }
        public ResponseSetting Response { get; set; } = new ResponseSetting();
        public MixedModeSetting MixedMode { get; set; } = new MixedModeSetting();
        public MixedModePortSettings MixedModePortSettings { get; set; } = new MixedModePortSettings();
        public SmoothingSettings Smoothing { get; set; } = new SmoothingSettings();
        public GroupDelaySettings GroupDelay { get; set; } = new GroupDelaySettings();

        IResponseSetting ITrace.Response => Response;
        IMixedModeSetting ITrace.MixedMode => MixedMode;
        IMixedModePortSettings ITrace.MixedModePortSettings => MixedModePortSettings;
        ISmoothing ITrace.Smoothing => Smoothing;
        IGroupDelay ITrace.GroupDelay => GroupDelay;
    }

    public class ResponseSetting : IResponseSetting
    {
        public ParamDefEnum Numerator { get; set; }
        public ParamDefEnum Denominator { get; set; }
    }

    public class MixedModeSetting : IMixedModeSetting
    {
        public MixedModeType Type { get; set; }
        public MixedModePortPairEnum Pair1 { get; set; }
        public MixedModePortPairEnum Pair2 { get; set; }
        public MixedModeSingleEndedPortEnum SingleEndedPort1 { get; set; }
        public MixedModeSingleEndedPortEnum SingleEndedPort2 { get; set; }
    }

    public class MixedModePortSetup : IMixedModePortSetup
    {
        public MixedModeEnum ResponseType { get; set; }
    }

    public class MixedModePortSettings : IMixedModePortSettings
    {
        public MixedModePortSetup TwoDifferentialSetup { get; set; } = new MixedModePortSetup();
        public MixedModePortSetup OneDiffOneSingletonSetup { get; set; } = new MixedModePortSetup();
        public MixedModePortSetup OneDiffTwoSingletonsSetup { get; set; } = new MixedModePortSetup();
        public MixedModePortSetup OneDifferentialSetup { get; set; } = new MixedModePortSetup();

        IMixedModePortSetup IMixedModePortSettings.TwoDifferentialSetup => TwoDifferentialSetup;
        IMixedModePortSetup IMixedModePortSettings.OneDiffOneSingletonSetup => OneDiffOneSingletonSetup;
        IMixedModePortSetup IMixedModePortSettings.OneDiffTwoSingletonsSetup => OneDiffTwoSingletonsSetup;
        IMixedModePortSetup IMixedModePortSettings.OneDifferentialSetup => OneDifferentialSetup;
    }

    public class SmoothingSettings : ISmoothing
    {
        public int SmoothingPoints { get; set; }
        public List<FloatComplex> SmoothingBuffer { get; set; } = new List<FloatComplex>();
    }

    public class GroupDelaySettings : IGroupDelay
    {
        public int GroupDelayPoints { get; set; }
        public List<FloatComplex> GroupDelayBuffer { get; set; } = new List<FloatComplex>();
    }

    public class EmbeddingDeembeddingSettings : IEmbeddingDeembedding
    {
        public bool IsOn { get; set; }
        public Dictionary<TransmissionPort, IS4PData> FourPortDUTMatrix { get; set; } = new Dictionary<TransmissionPort, IS4PData>();

        IDictionary<TransmissionPort, IS4PData> IEmbeddingDeembedding.FourPortDUTMatrix => FourPortDUTMatrix;
    }

    public class TrCalibratorSettings : ITrCalibrator
    {
        public CalType CalType { get; set; }
        public bool CalStatus { get; set; }
        public bool IncludeIsolation { get; set; }
        public Dictionary<CalPort, CalType> CalLists { get; set; } = new Dictionary<CalPort, CalType>();
        public ExistingCalSettings ExistingCal { get; set; } = new ExistingCalSettings();
        public NetworkExtractionSettings NtwkExtraction { get; set; } = new NetworkExtractionSettings();
        public ACParamsSettings ACParams { get; set; } = new ACParamsSettings();
        public Dictionary<CalNum, ICalSubSet> TwoPortCalSubSet { get; set; } = new Dictionary<CalNum, ICalSubSet>();
        public LRXParamsSettings LRXParams { get; set; } = new LRXParamsSettings();
        // Transmission paths whose thru measurement the host has completed.
        public HashSet<CalPort> CompletedTransmissions { get; set; } = new HashSet<CalPort>();

        IExistingCal ITrCalibrator.ExistingCal => ExistingCal;
        INetworkExtraction ITrCalibrator.NtwkExtraction => NtwkExtraction;
        IACParams ITrCalibrator.ACParams => ACParams;
        IDictionary<CalNum, ICalSubSet> ITrCalibrator.TwoPortCalSubSet => TwoPortCalSubSet;
        ILRXParams ITrCalibrator.LRXParams => LRXParams;

        public bool CheckIfTransmissionMeasurementComplete(CalPort port)
        {
            return CompletedTransmissions.Contains(port);
        }
    }

    public class ExistingCalSettings : IExistingCal
    {
        public CalPort PortSelection { get; set; }
        public Dictionary<CalPort, CalType> CalLists { get; set; } = new Dictionary<CalPort, CalType>();
    }

    public class NetworkExtractionSettings : INetworkExtraction
    {
        public CalPort SelectedPort { get; set; }
        public bool ZeroMatchTerms { get; set; }
    }

    public class ACParamsSettings : IACParams
    {
        public CharacterizationSettings Characterization { get; set; } = new CharacterizationSettings();

        ICharacterization IACParams.Characterization => Characterization;
    }

    public class CharacterizationSettings : ICharacterization
    {
        public List<double> frequencies { get; set; } = new List<double>();
        public int numpoints { get; set; }
    }

    public class CalSubSet : ICalSubSet
    {
        public CalPort PortSelection { get; set; }
    }

    public class LRXParamsSettings : ILRXParams
    {
        public LRXReflectionTypeUse Band1ReflectionTypeToUse { get; set; }
        public LRXReflectionTypeUse Band2ReflectionTypeToUse { get; set; }
        public Dictionary<LRXDevicesNum, ILRXDevice> LRXDevice { get; set; } = new Dictionary<LRXDevicesNum, ILRXDevice>();
        public LRXSubSetCollectionSettings LRXSubSetCollections { get; set; } = new LRXSubSetCollectionSettings();

        IDictionary<LRXDevicesNum, ILRXDevice> ILRXParams.LRXDevice => LRXDevice;
        ILRXSubSetCollections ILRXParams.LRXSubSetCollections => LRXSubSetCollections;
    }

    public class LRXDeviceSettings : ILRXDevice
    {
        public LRXMatchModelSettings MatchModel { get; set; } = new LRXMatchModelSettings();

        ILRXMatchModel ILRXDevice.MatchModel => MatchModel;
    }

    public class LRXMatchModelSettings : ILRXMatchModel
    {
        public LRXMatchType MatchUseInALRM { get; set; }
    }

    public class LRXSubSetCollectionSettings : ILRXSubSetCollections
    {
        public Dictionary<CalNum, ICalSubSet> SubSets { get; set; } = new Dictionary<CalNum, ICalSubSet>();
        public CalPort CalBPortForThreePortTwoLRL { get; set; }
        public LRXThreePortCalType ThreePortCalType { get; set; }
        public CalPort ThreePortSingleEndedPort { get; set; }
        public CalPort ThreePortSingletonThruPort { get; set; }
        public LRXSingletonSetupSettings SingletonSetup { get; set; } = new LRXSingletonSetupSettings();

        public ICalSubSet this[CalNum calNum] => SubSets[calNum];
        ILRXSingletonSetup ILRXSubSetCollections.SingletonSetup => SingletonSetup;
    }

    public class LRXSingletonSetupSettings : ILRXSingletonSetup
    {
        public LRXSingletonReflectType ReflectType { get; set; }
    }
}

namespace AC_MiddleTierPublic.PostProcessing
{
    public class ReferencePlaneSettings : IReferencePlane
    {
        public LineType LineType { get; set; }
        public double DielectricVal { get; set; }
        public MicroStripParamSettings MicroStripParams { get; set; } = new MicroStripParamSettings();
        public WaveGuideParamSettings WaveGuideParams { get; set; } = new WaveGuideParamSettings();
        public Dictionary<PortNumberEnum, IReferencePort> ReferencePortCollection { get; set; } = new Dictionary<PortNumberEnum, IReferencePort>();

        IMicroStripParams IReferencePlane.MicroStripParams => MicroStripParams;
        IWaveGuideParams IReferencePlane.WaveGuideParams => WaveGuideParams;
        IDictionary<PortNumberEnum, IReferencePort> IReferencePlane.ReferencePortCollection => ReferencePortCollection;
    }

    public class ReferencePortSettings : IReferencePort
    {
        public double Distance { get; set; }
        public double Loss { get; set; }
        public double PhaseOffset { get; set; }
    }

    public class MicroStripParamSettings : IMicroStripParams
    {
        public double EffectiveDielectric { get; set; }
        public double StripWidth { get; set; }
        public double SubstrateDielectric { get; set; }
        public double SubstrateThickness { get; set; }
        public double Impedance { get; set; }
    }

    public class WaveGuideParamSettings : IWaveGuideParams
    {
        public double Dielectric { get; set; }
        public double CutOffFrequency { get; set; }
    }

    public class TimeDomainSettings : ITimeDomain
    {
        public TDModeEnum DomainType { get; set; }
        public bool IsHarmonicSweep { get; set; }
        public TDRangeSettings RangeSetup { get; set; } = new TDRangeSettings();
        public TDGateSettings GateSetup { get; set; } = new TDGateSettings();

        ITDRangeSetup ITimeDomain.RangeSetup => RangeSetup;
        ITDGateSetup ITimeDomain.GateSetup => GateSetup;
    }

    public class TDRangeSettings : ITDRangeSetup
    {
        public double Start { get; set; }
        public double Stop { get; set; }
        public TDWindowShapeEnum Shape { get; set; }
        public TDResponseEnum Response { get; set; }
        public TDDCTerm DCTerm { get; set; }
        public double OtherValue { get; set; }
        public bool IsPhaseImpulse { get; set; }
        public TDExtrapolationMethodType ExtrapolationMethod { get; set; }
        public double DolphChebyShevGamma { get; set; }
        public double KaiserBesselBeta { get; set; }
    }

    public class TDGateSettings : ITDGateSetup
    {
        public double Start { get; set; }
        public double Stop { get; set; }
        public bool Notch { get; set; }
        public TDGateShapeEnum Shape { get; set; }
        public TDGateFunctionEnum Function { get; set; }
        public double DolphChebyShevGamma { get; set; }
        public double KaiserBesselBeta { get; set; }
    }
}
