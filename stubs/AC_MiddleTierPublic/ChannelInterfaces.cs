// Stand-in for the middle tier's channel API (AC_MiddleTierPublic): IChannelAccessPoint and what hangs off it, as Rendalor.Calibration calls it.
using System.Collections.Generic;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing;
using AC_MiddleTierPublic.PostProcessing.Calibration;

namespace AC_MiddleTierPublic
{
    public interface IChannelAccessPoint
    {
        List<double> FrequencyList { get; }
        List<int> FrequencyIndexes { get; }
        SweepTypeEnum ActiveSweepType { get; }
        ISparamDataCollection SparamData { get; }
        IRecipOrthoDataCollection RecipOrthoData { get; }
        IPostProcessingParam PostProcessingParam { get; }
        ICwMode CwMode { get; }
        IFrequencySweep FrequencySweep { get; }
        ILinearFrequencySweep LinearFrequencySweep { get; }
        ILinearPowerSweep LinearPowerSweep { get; }
        IAveragingControl AveragingControl { get; }
        ITrCalibrator TrCalibrator { get; }
        IReferencePlane ReferencePlane { get; }
        IDictionary<int, ITrace> TraceCollection { get; }
        IEmbeddingDeembedding EmbeddingDeembedding { get; }
        IRFCalCoefficientCollection RFCalCoefficientsTable { get; }
        IRFCalCoefficientCollection FactoryRFCalCoefficientsTable { get; }
    }

    // One measured or corrected S-parameter buffer, one value per frequency point.
    public interface ISparamData
    {
        List<FloatComplex> DataBuffer { get; }
    }

    public interface ISparamDataCollection
    {
        ISparamData this[SparamTableEnum key] { get; }
    }

    public interface IRecipOrthoDataCollection
    {
        ISparamData this[RecipOrthoTableEnum key] { get; }
    }

    // Error-term table of a calibration: one coefficient list per error term over FrequencyList.
    public interface IRFCoefficient
    {
        List<FloatComplex> DataValue { get; }
    }

    public interface IRFCalCoefficientCollection
    {
        IRFCoefficient this[ErrorTerms term] { get; }
        List<double> FrequencyList { get; }
        int NumPoints { get; }
        int Count { get; }
        void Resize(int numPoints);
    }

    public interface IPostProcessingParam
    {
        int ApplicationNumPoints { get; }
        int TotalNumPoints { get; }
        int StartIndex { get; }
        int StopIndex { get; }
        int PwrSwpFreqIndex { get; }
    }

    public interface ICwMode
    {
        bool IsCwOn { get; }
        int NumPoints { get; }
        double CwFrequency { get; }
    }

    public interface IFrequencySweep
    {
        int NumPoints { get; }
    }

    public interface IFrequencySetup
    {
        List<double> FreqListDisplay { get; }
    }

    public interface ILinearFrequencySweep
    {
        IFrequencySetup Frequency { get; }
    }

    public interface ILinearPowerSweep
    {
        bool AnyPortInSinglePower { get; }
        double FrequencyUsed { get; }
    }

    public interface IAveragingControl
    {
        int AveragingFactor { get; }
        double IFBWVal { get; }
        bool AveragingIsOn { get; }
    }

    public interface ITrace
    {
        List<FloatComplex> InOutData { get; }
        ResponseEnum TraceResponseName { get; }
        IResponseSetting Response { get; }
        IMixedModeSetting MixedMode { get; }
        IMixedModePortSettings MixedModePortSettings { get; }
        ISmoothing Smoothing { get; }
        IGroupDelay GroupDelay { get; }
    }

    public interface IResponseSetting
    {
        ParamDefEnum Numerator { get; }
        ParamDefEnum Denominator { get; }
    }

    public interface IMixedModeSetting
    {
        MixedModeType Type { get; }
        MixedModePortPairEnum Pair1 { get; }
        MixedModePortPairEnum Pair2 { get; }
        MixedModeSingleEndedPortEnum SingleEndedPort1 { get; }
        MixedModeSingleEndedPortEnum SingleEndedPort2 { get; }
    }

    public interface IMixedModePortSetup
    {
        MixedModeEnum ResponseType { get; }
    }

    public interface IMixedModePortSettings
    {
        IMixedModePortSetup TwoDifferentialSetup { get; }
        IMixedModePortSetup OneDiffOneSingletonSetup { get; }
        IMixedModePortSetup OneDiffTwoSingletonsSetup { get; }
        IMixedModePortSetup OneDifferentialSetup { get; }
    }

    public interface ISmoothing
    {
        int SmoothingPoints { get; }
        List<FloatComplex> SmoothingBuffer { get; }
    }

    public interface IGroupDelay
    {
        int GroupDelayPoints { get; }
        List<FloatComplex> GroupDelayBuffer { get; }
    }

    public interface IEmbeddingDeembedding
    {
        bool IsOn { get; }
        IDictionary<TransmissionPort, IS4PData> FourPortDUTMatrix { get; }
    }

    public interface ITrCalibrator
    {
        CalType CalType { get; }
        bool CalStatus { get; }
        bool IncludeIsolation { get; }
        Dictionary<CalPort, CalType> CalLists { get; }
        IExistingCal ExistingCal { get; }
        INetworkExtraction NtwkExtraction { get; }
        IACParams ACParams { get; }
        IDictionary<CalNum, ICalSubSet> TwoPortCalSubSet { get; }
        ILRXParams LRXParams { get; }
        bool CheckIfTransmissionMeasurementComplete(CalPort port);
    }

    public interface IExistingCal
    {
        CalPort PortSelection { get; }
        Dictionary<CalPort, CalType> CalLists { get; }
    }

    public interface INetworkExtraction
    {
        CalPort SelectedPort { get; }
        bool ZeroMatchTerms { get; }
    }

    public interface IACParams
    {
        ICharacterization Characterization { get; }
    }

    public interface ICharacterization
    {
        List<double> frequencies { get; }
        int numpoints { get; }
    }

    public interface ICalSubSet
    {
        CalPort PortSelection { get; }
    }

    public interface ILRXParams
    {
        LRXReflectionTypeUse Band1ReflectionTypeToUse { get; }
        LRXReflectionTypeUse Band2ReflectionTypeToUse { get; }
        IDictionary<LRXDevicesNum, ILRXDevice> LRXDevice { get; }
        ILRXSubSetCollections LRXSubSetCollections { get; }
    }

    public interface ILRXDevice
    {
        ILRXMatchModel MatchModel { get; }
    }

    public interface ILRXMatchModel
    {
        LRXMatchType MatchUseInALRM { get; }
    }

    public interface ILRXSubSetCollections
    {
        ICalSubSet this[CalNum calNum] { get; }
        CalPort CalBPortForThreePortTwoLRL { get; }
        LRXThreePortCalType ThreePortCalType { get; }
        CalPort ThreePortSingleEndedPort { get; }
        CalPort ThreePortSingletonThruPort { get; }
        ILRXSingletonSetup SingletonSetup { get; }
    }

    public interface ILRXSingletonSetup
    {
        LRXSingletonReflectType ReflectType { get; }
    }
}

namespace AC_MiddleTierPublic.PostProcessing
{
    public interface IReferencePlane
    {
        LineType LineType { get; }
        double DielectricVal { get; }
        IMicroStripParams MicroStripParams { get; }
        IWaveGuideParams WaveGuideParams { get; }
        IDictionary<PortNumberEnum, IReferencePort> ReferencePortCollection { get; }
    }

    public interface IReferencePort
    {
        double Distance { get; }
        double Loss { get; }
        double PhaseOffset { get; }
    }

    public interface IMicroStripParams
    {
        double EffectiveDielectric { get; }
        double StripWidth { get; }
        double SubstrateDielectric { get; }
        double SubstrateThickness { get; }
        double Impedance { get; }
    }

    public interface IWaveGuideParams
    {
        double Dielectric { get; }
        double CutOffFrequency { get; }
    }

    public interface ITimeDomain
    {
        TDModeEnum DomainType { get; }
        bool IsHarmonicSweep { get; }
        ITDRangeSetup RangeSetup { get; }
        ITDGateSetup GateSetup { get; }
    }

    public interface ITDRangeSetup
    {
        double Start { get; }
        double Stop { get; }
        TDWindowShapeEnum Shape { get; }
        TDResponseEnum Response { get; }
        TDDCTerm DCTerm { get; }
        double OtherValue { get; }
        bool IsPhaseImpulse { get; }
        TDExtrapolationMethodType ExtrapolationMethod { get; }
        double DolphChebyShevGamma { get; }
        double KaiserBesselBeta { get; }
    }

    public interface ITDGateSetup
    {
        double Start { get; }
        double Stop { get; }
        bool Notch { get; }
        TDGateShapeEnum Shape { get; }
        TDGateFunctionEnum Function { get; }
        double DolphChebyShevGamma { get; }
        double KaiserBesselBeta { get; }
    }
}
