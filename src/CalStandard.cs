namespace Rendalor.Calibration
{
    // The calibration standards CalDeviceFactory builds models for
    public enum CalStandard
    {
        Load,
        Load_Fixed,
        Open,
        Short,
        Thru,
        Line,
        Assurance
    }
}
