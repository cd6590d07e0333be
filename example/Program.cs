// Plays the analyzer middle tier's part in the main flow: fills the in-memory channel from Touchstone files,
// orders a calibration, hands in each standard, computes the error terms and corrects the device.
using System;
using System.Collections.Generic;
using System.IO;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing.Calibration;
using Rendalor.Calibration;

/// <summary>
/// Drives one calibration end to end from a folder of two-port Touchstone files, with a single
/// InMemoryChannel as the state that every step shares. The frequency points of dut.s2p are set on
/// the channel before CalFactory.orderCal is given the channel. Each standard listed for the method
/// is then read from a file named after its measurement type and copied into the raw S-parameter
/// buffers just before its CalDataIn calls. After PerformCal, the twelve error terms at the first
/// frequency are printed and the device data goes into the same raw buffers. PerformCorrection then
/// runs, and the corrected buffers are written to dut_corrected.s2p. Main returns 0 on success, 2
/// on too few arguments and 1 on any exception.
/// </summary>
public static class Program
{
    static readonly SparamTableEnum[] Raw = { SparamTableEnum.S11, SparamTableEnum.S12, SparamTableEnum.S21, SparamTableEnum.S22 };
    static readonly SparamTableEnum[] Corrected = { SparamTableEnum.P1A1_ED1X, SparamTableEnum.X12_ED1X, SparamTableEnum.X21_ED2X, SparamTableEnum.P2A2_ED2X };
    static readonly Dictionary<CalMethod, CalMeasurementType[]> Standards = new Dictionary<CalMethod, CalMeasurementType[]>
    {
        { CalMethod.SOLT1, new[] { CalMeasurementType.Open, CalMeasurementType.Short, CalMeasurementType.Load, CalMeasurementType.ThruTrue } },
        { CalMethod.SOLT1Verify, new[] { CalMeasurementType.Open, CalMeasurementType.Short, CalMeasurementType.Load, CalMeasurementType.ThruTrue } },
    };
    static readonly string[] Terms = { "ED1", "EP1S", "ET11", "ET21", "EP2L", "EX21", "ED2", "EP2S", "ET22", "ET12", "EP1L", "EX12" };

    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Rendalor.Calibration.Example <CalMethod> [CalType] <folder>");
            return 2;
        }
        // The folder is always the last argument, so "SOLT1 data" gives folder "data" with CalType
        // NORMAL_12T, while "SOLT1 NORMAL_12T data" reads the CalType from the middle argument.
        string folder = args[args.Length - 1];
        try
        {
            // An unknown method or CalType name makes Enum.Parse throw; the catch below turns that
            // into exit code 1.
            CalMethod method = Enum.Parse<CalMethod>(args[0]);
            CalType type = args.Length > 2 ? Enum.Parse<CalType>(args[1]) : CalType.NORMAL_12T;

            MTS2PData dut = new MTS2PData(Path.Combine(folder, "dut.s2p"));
            InMemoryChannel channel = new InMemoryChannel();
            // Point i of the device file becomes channel index i, so the channel holds exactly
            // dut.NumPoints frequencies.
            for (int i = 0; i < dut.NumPoints; i++)
            {
                channel.FrequencyList.Add(dut.FreqList[i]);
                channel.FrequencyIndexes.Add(i);
            }
            channel.PostProcessingParam.ApplicationNumPoints = dut.NumPoints;
            channel.PostProcessingParam.TotalNumPoints = dut.NumPoints;
            channel.PostProcessingParam.StopIndex = dut.NumPoints;
            channel.ActiveSweepType = SweepTypeEnum.LinearFrequency;
            // The coefficient table gets the same frequencies, so DataValue[0] below is the term
            // at FrequencyList[0]; an empty device file makes that index throw and the run ends
            // with exit code 1.
            channel.RFCalCoefficientsTable.FrequencyList.AddRange(channel.FrequencyList);

            BaseCal cal = new CalFactory(channel).orderCal(method, type, default(NIVNAModel));

            // one file per standard the method takes, named after its measurement type: reflect standards on both ports, the thru between them
            if (!Standards.TryGetValue(method, out CalMeasurementType[] standards))
                throw new ArgumentException("no standard list for " + method + " in this example");
            foreach (CalMeasurementType standard in standards)
            {
                // The file name is the enum name, e.g. Open.s2p or ThruTrue.s2p; each one replaces
                // all four raw buffers before its CalDataIn calls.
                Put(channel, Raw, new MTS2PData(Path.Combine(folder, standard + ".s2p")));
                if (standard == CalMeasurementType.ThruTrue)
                    cal.CalDataIn(standard, CalPort.ET12);
                else
                {
                    cal.CalDataIn(standard, CalPort.Port1);
                    cal.CalDataIn(standard, CalPort.Port2);
                }
            }
            cal.PerformCal();

            Console.WriteLine("error terms at {0} Hz:", channel.FrequencyList[0]);
            foreach (string term in Terms)
            {
                var v = channel.RFCalCoefficientsTable[Enum.Parse<ErrorTerms>(term)].DataValue[0];
                Console.WriteLine("  {0,-5} {1,12:F6} {2,12:F6}", term, v.Real, v.Imag);
            }

            // The device data is put in only after PerformCal, so the standards' data is no longer
            // in the raw buffers when PerformCorrection reads the channel.
            Put(channel, Raw, dut);
            cal.PerformCorrection();
            MTS2PData result = new MTS2PData(dut.FreqList);
            List<CenterSpace.NMath.Core.FloatComplex>[] outLists = { result.S11, result.S12, result.S21, result.S22 };
            // Corrected[k] pairs with result.S11, S12, S21 and S22 in that order, the same order
            // Raw and Put use.
            for (int k = 0; k < 4; k++)
                for (int i = 0; i < dut.NumPoints; i++)
                    outLists[k][i] = channel.SparamData[Corrected[k]].DataBuffer[i];
            string output = Path.Combine(folder, "dut_corrected.s2p");
            result.writes2pfile((int)ConvMode.RealImag, output);
            Console.WriteLine("corrected device written to {0}", output);
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    /// <summary>
    /// Copies the four lists into the buffers named by buffers[0..3] in S11, S12, S21, S22 order;
    /// new List makes each buffer a copy, so later changes to the channel do not touch data.
    /// </summary>
    static void Put(InMemoryChannel channel, SparamTableEnum[] buffers, MTS2PData data)
    {
        List<CenterSpace.NMath.Core.FloatComplex>[] lists = { data.S11, data.S12, data.S21, data.S22 };
        for (int k = 0; k < 4; k++)
            channel.SparamData[buffers[k]].DataBuffer = new List<CenterSpace.NMath.Core.FloatComplex>(lists[k]);
    }
}
