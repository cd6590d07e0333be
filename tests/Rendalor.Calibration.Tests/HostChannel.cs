using System.Collections.Generic;
using System.Linq;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;

// the in-memory channel filled as the host fills it for a swept cal over the given frequencies
static class HostChannel
{
    /// <summary>
    /// Every point is an application point: indexes 0..n-1, and the point counts and stop index all
    /// equal n.
    /// </summary>
    public static InMemoryChannel Create(IList<double> freqs)
    {
        var ch = new InMemoryChannel();
        ch.FrequencyList = freqs.ToList();
        ch.FrequencyIndexes = Enumerable.Range(0, freqs.Count).ToList();
        ch.PostProcessingParam.ApplicationNumPoints = freqs.Count;
        ch.PostProcessingParam.TotalNumPoints = freqs.Count;
        ch.PostProcessingParam.StopIndex = freqs.Count;
        ch.ActiveSweepType = SweepTypeEnum.LinearFrequency;
        // Only the field coefficient table gets the frequencies; tests that use the factory table
        // set it themselves.
        ch.RFCalCoefficientsTable.FrequencyList = freqs.ToList();
        return ch;
    }
}
