/*
 * Builds the table of calibration-standard models and runs the calibration flow that ErrorModel
 * selects. It also holds the routines that apply the resulting error terms to raw S-parameter
 * arrays. PerformCal, PerformCal_Part_1 and PerformCal_Part_2 share one shape: they call
 * AdjustFreqNow, refresh myCalTypes from the channel when there is one, dispatch on ErrorModel,
 * and always end with copyOCXtoMTQuad. Per-pair work goes through the Perform_Quad_Cal_2port
 * variants. These set shared fields (calMethod, calMethod2, UseShort, UseShort2, RefPlane) and
 * then run a first pass from index 0 and, when a split frequency is positive, a second pass from
 * the split index. The correction routines read error terms from OCX by term index and by the
 * calibration index that m_freqMap gives for each sweep point.
 */
using System.Collections.Generic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    internal partial class CalLRX4 : BaseCal
    {
        /// <summary>
        /// Creates each standard model through CalDeviceFactory. It stores the model in
        /// m_calStandardModel in creation order and registers the same object in ModelHashTable
        /// under a string key. Per-port entries come first, then the fixed thru and line entries,
        /// so an array index depends on NPorts while the keys do not.
        /// </summary>
        private void setupStandardsModels()
        {
            CalDeviceFactory calDevFact = new CalDeviceFactory();

            // The loop adds 4 models per port, then 24 thru and 24 line models follow. For NPorts
            // = 4 that is 16 + 48 = 64 slots, and j ends at 64, so the array is filled exactly.
            m_calStandardModel = new CalStandardModel[48 + NPorts*4];

            int j=0;

            // Each port gets two fixed loads, a short and an open, keyed with the port number
            // appended. Port 2, for example, yields "L2", "LL2", "S2" and "O2" at four consecutive
            // indices.
            for (int Port = 1; Port <= NPorts; Port++)
            {
                m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Load_Fixed, NPoints);
                ModelHashTable.Add("L" + Port, m_calStandardModel[j]);
                j += 1;
                m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Load_Fixed, NPoints);
                ModelHashTable.Add("LL" + Port, m_calStandardModel[j]);
                j += 1;
                m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Short, NPoints);
                ModelHashTable.Add("S" + Port, m_calStandardModel[j]);
                j += 1;
                m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Open, NPoints);
                ModelHashTable.Add("O" + Port, m_calStandardModel[j]);
                j += 1;
            }

            // The first four thru models are keyed T11, T12, T21 and T22. Each later group of four
            // covers one more port pair.
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T11", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T12", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T21", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T22", m_calStandardModel[j]);
            j += 1;

            // Pairs 1-3 and 1-4 each get four thru keys: two with a repeated port index (T1311,
            // T1333) and the two directions (T13, T31). The same pattern repeats for 2-3 and 2-4
            // in the next block and for 3-4 after that.
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1311", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T13", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T31", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1333", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1411", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T14", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T41", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1444", m_calStandardModel[j]);
            j += 1;

            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2322", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T23", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T32", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2333", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2422", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T24", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T42", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2444", m_calStandardModel[j]);
            j += 1;

            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T3433", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T34", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T43", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T3444", m_calStandardModel[j]);
            j += 1;

            // Line models come in sets of four, Device1 through Device4. The first set has no pair
            // suffix, and the sets after it carry suffixes 13, 14, 23, 24 and 34, giving 24 line
            // models in all.
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device1Line", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device2Line", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device3Line", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device4Line", m_calStandardModel[j]);
            j += 1;

            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device1Line13", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device2Line13", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device3Line13", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device4Line13", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device1Line14", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device2Line14", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device3Line14", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device4Line14", m_calStandardModel[j]);
            j += 1;

            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device1Line23", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device2Line23", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device3Line23", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device4Line23", m_calStandardModel[j]);
            j += 1;

            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device1Line24", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device2Line24", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device3Line24", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device4Line24", m_calStandardModel[j]);
            j += 1;

            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device1Line34", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device2Line34", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device3Line34", m_calStandardModel[j]);
            j += 1;
            m_calStandardModel[j] = calDevFact.orderCalDevice(CalStandard.Line, NPoints);
            ModelHashTable.Add("Device4Line34", m_calStandardModel[j]);
            j += 1;

        }
        /// <summary>
        /// Returns true only when a channel is attached, ErrorModel is LRX3PCal and the channel's
        /// LRX three-port type is Singleton. LRX4PCal therefore never takes the singleton path.
        /// </summary>
        private bool isThreePortSingletonCalType()
        {

            if (ChannelAccessPoint != null)
            {
                if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.LRX3PCal &&
                    ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections.ThreePortCalType == AC_MiddleTierPublic.MTEnum.LRXThreePortCalType.Singleton)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Runs the full calibration for the current ErrorModel in one call. Two-stage variants
        /// follow as PerformCal_Part_1 and PerformCal_Part_2.
        /// </summary>
        public override void PerformCal()
        {
            int freqIndex = 0;

            // AdjustFreqNow runs before BreakPoint, NPoints or any frequency index is read below.
            AdjustFreqNow();

            double splitFreq = BreakPoint;

            // With no channel, myCalTypes keeps whatever it held before. The RefPlaneTweak branch
            // then enumerates those earlier keys.
            if (ChannelAccessPoint != null)
                myCalTypes = ChannelAccessPoint.TrCalibrator.CalLists;

            switch (ErrorModel)
            {
                case AC_MiddleTierPublic.MTEnum.CalType.LRX3PCal:
                case AC_MiddleTierPublic.MTEnum.CalType.LRX4PCal:
                    // Only an LRX3PCal in Singleton mode uses Perform_Plus_Singleton_TRX. Every
                    // other LRX3PCal and every LRX4PCal goes through Perform_Quad_Cal.
                    if (isThreePortSingletonCalType())
                        Perform_Plus_Singleton_TRX();
                    else
                        Perform_Quad_Cal();
                    // Isolation for all six port pairs follows either path.
                    Perform_Quad_Isolation();
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.RefPlaneTweak:
                    // The keys are copied into myCalPorts, and the loop walks that list. Each step
                    // sets the shared CalPort field, calibrates that port with its own stored
                    // settings, runs isolation for the same port, and then drops it from
                    // myThruPorts.
                    myCalPorts = new List<AC_MiddleTierPublic.MTEnum.CalPort>(myCalTypes.Keys);
                    for (int port = 0; port < myCalPorts.Count; port++)
                    {
                        CalPort = myCalPorts[port];
                        Perform_Quad_Cal_2port(CalPort);
                        PerformIsolationQuad(CalPort);
                        myThruPorts.Remove(CalPort);
                    }
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.SingleRX:
                    // The first pass covers index 0 with NPoints points and passes 1 as the last
                    // argument. If calMethod matches none of the three methods, no pass runs here,
                    // but isolation for CalPort still does.
                    if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRM)
                        Perform_12TCal_LRM(0, NPoints, 1);
                    else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRL)
                        Perform_12TCal_LRL(0, NPoints, 1);
                    else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM)
                        Perform_12TCal_ALRM(0, NPoints, 1);
                    PerformIsolationQuad(CalPort);
                    // A second pass runs only when BreakPoint is positive. It starts at the index
                    // findFreqIndex returns, uses calMethod2 and passes 2. With BreakPoint = 0.0
                    // only the first pass and isolation happen.
                    if (splitFreq > 0.0)
                    {
                        freqIndex = findFreqIndex(splitFreq);

                        if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRM)
                            Perform_12TCal_LRM(freqIndex, NPoints, 2);
                        else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRL)
                            Perform_12TCal_LRL(freqIndex, NPoints, 2);
                        else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM)
                            Perform_12TCal_ALRM(freqIndex, NPoints, 2);
                    }
                    break;
                // LRRM, ENHANCHEDRESPONSE and any other model compute nothing here, but the OCX
                // copy below still runs.
                case AC_MiddleTierPublic.MTEnum.CalType.LRRM:
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.ENHANCHEDRESPONSE:
                    break;
                default:
                    break;
            }
            // Runs for every ErrorModel, including the cases that computed nothing.
            copyOCXtoMTQuad();
        }
        /// <summary>
        /// Follows the same dispatch as PerformCal, but on the ALRM first-stage routes:
        /// Perform_Quad_Cal_1, Perform_Quad_Cal_2port_ALRM1 and, for a second SingleRX pass,
        /// Perform_12TCal_ALRM_1.
        /// </summary>
        public override void PerformCal_Part_1()
        {

            int freqIndex = 0;

            AdjustFreqNow();
            // Because calMethod is forced before the switch, the SingleRX first pass always takes
            // the Perform_12TCal_ALRM branch. In RefPlaneTweak the value is replaced per port by
            // Perform_Quad_Cal_2port_ALRM1 from myCalMethods.
            calMethod = AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM;
            double splitFreq = BreakPoint;

            if (ChannelAccessPoint != null)
                myCalTypes = ChannelAccessPoint.TrCalibrator.CalLists;

            switch (ErrorModel)
            {
                case AC_MiddleTierPublic.MTEnum.CalType.LRX3PCal:
                case AC_MiddleTierPublic.MTEnum.CalType.LRX4PCal:
                    if (isThreePortSingletonCalType())
                        Perform_Plus_Singleton_TRX();
                    else
                        Perform_Quad_Cal_1();
                    Perform_Quad_Isolation();
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.RefPlaneTweak:
                    myCalPorts = new List<AC_MiddleTierPublic.MTEnum.CalPort>(myCalTypes.Keys);
                    for (int port = 0; port < myCalPorts.Count; port++)
                    {
                        CalPort = myCalPorts[port];
                        Perform_Quad_Cal_2port_ALRM1(CalPort);
                        PerformIsolationQuad(CalPort);
                        myThruPorts.Remove(CalPort);
                    }
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.SingleRX:
                    if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRM)
                        Perform_12TCal_LRM(0, NPoints, 1);
                    else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRL)
                        Perform_12TCal_LRL(0, NPoints, 1);
                    else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM)
                        Perform_12TCal_ALRM(0, NPoints, 1);
                    PerformIsolationQuad(CalPort);
                    if (splitFreq > 0.0)
                    {
                        freqIndex = findFreqIndex(splitFreq);
                        // calMethod2 is not forced, so the second pass still follows the stored
                        // value. Only its ThreePort_LRM branch differs from PerformCal.
                        if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRM)
                            Perform_12TCal_LRM(freqIndex, NPoints, 2);
                        else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRL)
                            Perform_12TCal_LRL(freqIndex, NPoints, 2);
                        else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM)
                            Perform_12TCal_ALRM_1(freqIndex, NPoints, 2);
                    }
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.LRRM:
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.ENHANCHEDRESPONSE:
                    break;
                default:
                    break;
            }
            copyOCXtoMTQuad();
        }

        /// <summary>
        /// Mirrors PerformCal_Part_1 with the second-stage routes: Perform_Quad_Cal_2,
        /// Perform_Quad_Cal_2port_ALRM2 and Perform_12TCal_ALRM_2.
        /// </summary>
        public override void PerformCal_Part_2()
        {

            int freqIndex = 0;

            AdjustFreqNow();
            // As in part 1, the SingleRX first pass always reaches Perform_12TCal_ALRM.
            // RefPlaneTweak overwrites calMethod per port.
            calMethod = AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM;
            double splitFreq = BreakPoint;

            if (ChannelAccessPoint != null)
                myCalTypes = ChannelAccessPoint.TrCalibrator.CalLists;

            switch (ErrorModel)
            {
                case AC_MiddleTierPublic.MTEnum.CalType.LRX3PCal:
                case AC_MiddleTierPublic.MTEnum.CalType.LRX4PCal:
                    if (isThreePortSingletonCalType())
                        Perform_Plus_Singleton_TRX();
                    else
                        Perform_Quad_Cal_2();
                    Perform_Quad_Isolation();
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.RefPlaneTweak:
                    myCalPorts = new List<AC_MiddleTierPublic.MTEnum.CalPort>(myCalTypes.Keys);
                    for (int port = 0; port < myCalPorts.Count; port++)
                    {
                        CalPort = myCalPorts[port];
                        Perform_Quad_Cal_2port_ALRM2(CalPort);
                        PerformIsolationQuad(CalPort);
                        myThruPorts.Remove(CalPort);
                    }
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.SingleRX:
                    if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRM)
                        Perform_12TCal_LRM(0, NPoints, 1);
                    else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRL)
                        Perform_12TCal_LRL(0, NPoints, 1);
                    else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM)
                        Perform_12TCal_ALRM(0, NPoints, 1);
                    PerformIsolationQuad(CalPort);

                    if (splitFreq > 0)
                    {
                        freqIndex = findFreqIndex(splitFreq);

                        // Here the ThreePort_LRM second pass uses Perform_12TCal_ALRM_2.
                        if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRM)
                            Perform_12TCal_LRM(freqIndex, NPoints, 2);
                        else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRL)
                            Perform_12TCal_LRL(freqIndex, NPoints, 2);
                        else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM)
                            Perform_12TCal_ALRM_2(freqIndex, NPoints, 2);
                    }
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.LRRM:
                    break;
                case AC_MiddleTierPublic.MTEnum.CalType.ENHANCHEDRESPONSE:
                    break;
                default:
                    break;
            }
            copyOCXtoMTQuad();
        }
        /// <summary>
        /// Applies the full two-port correction between ports x and y to sweep points srtindex
        /// through srtindex + npoints - 1. It reads raw values from Sxxr, Sxyr, Syxr and Syyr and
        /// writes corrected values into Sxxc, Sxyc, Syxc and Syyc at the same sweep index. The
        /// intermediates a11 through d22 are class members, not locals, so their values after the
        /// call are those of the last point processed.
        /// </summary>
        override protected void rf_12_term_correction_q(int srtindex, int npoints)
        {

            int FreqIndex = 0;

            // current holds the end bound, not a position. With npoints = 0 the loop body never
            // runs and nothing is written.
            for (int current = srtindex + npoints, i = srtindex; i < current; i++)
            {
                // Error terms are read at the mapped calibration index, while data is read and
                // written at the sweep index. If m_freqMap[5] is 3, point 5 is corrected with the
                // terms stored at index 3.
                FreqIndex = m_freqMap[i];

                // The two branches differ only in whether the leakage terms EXxy and EXyx are
                // subtracted from the raw transmission values.
                if (IncludeIsolation == true)
                {
                    // Each raw value is normalised by removing directivity (reflection) or leakage
                    // (transmission) and dividing by the matching tracking term. This forms matrix
                    // A.
                    a11 = (Sxxr[i] - OCX[EDx][FreqIndex]) / OCX[ETxx][FreqIndex];
                    a12 = (Sxyr[i] - OCX[EXxy][FreqIndex]) / OCX[ETxy][FreqIndex];
                    a21 = (Syxr[i] - OCX[EXyx][FreqIndex]) / OCX[ETyx][FreqIndex];
                    a22 = (Syyr[i] - OCX[EDy][FreqIndex]) / OCX[ETyy][FreqIndex];

                    // B is the identity plus A weighted by the match terms: source match on the
                    // diagonal and load match off it. With every EP term zero, B is the identity.
                    b11 = a11 * OCX[EPxS][FreqIndex] + 1.0F;
                    b12 = OCX[EPxL][FreqIndex] * a12;
                    b21 = OCX[EPyL][FreqIndex] * a21;
                    b22 = a22 * OCX[EPyS][FreqIndex] + 1.0F;

                    // Read as determinants of the rows (p, q) over (r, s), taken as p·s − q·r, the
                    // four quotients below are the entries of A times the inverse of B. For ideal
                    // terms (ED = 0, ET = 1, EP = 0), d = 1 and the corrected values equal the raw
                    // ones.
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
                    // This branch uses the same steps, except that the transmission values are
                    // only divided by tracking, with no leakage removed.
                    a11 = (Sxxr[i] - OCX[EDx][FreqIndex]) / OCX[ETxx][FreqIndex];
                    a12 = (Sxyr[i]) / OCX[ETxy][FreqIndex];
                    a21 = (Syxr[i]) / OCX[ETyx][FreqIndex];
                    a22 = (Syyr[i] - OCX[EDy][FreqIndex]) / OCX[ETyy][FreqIndex];

                    b11 = a11 * OCX[EPxS][FreqIndex] + 1.0F;
                    b12 = OCX[EPxL][FreqIndex] * a12;
                    b21 = OCX[EPyL][FreqIndex] * a21;
                    b22 = a22 * OCX[EPyS][FreqIndex] + 1.0F;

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
        /// Corrects one reflection and one transmission value per point using one port's terms.
        /// Snnr goes to Snnc and Smnr goes to Smnc over the range srtindex through srtindex +
        /// npoints - 1.
        /// </summary>
        override protected void rf_1P2P_correction_q(AC_MiddleTierPublic.MTEnum.CalType myModel, int srtindex, int npoints)
        {

            // By default the reflection uses the x-side terms and the transmission uses the yx
            // tracking and leakage terms.
            int NDx = EDx, NTxx = ETxx, NPS = EPxS, NTxy = ETyx, NXxy = EXyx;
            FloatComplex a1, b1, c1, e1;
            int freqindex = 0;
            int freqindex2 = srtindex + npoints;

            // LRR swaps every index to the opposite side: y-side reflection terms and xy
            // transmission terms. Any other model keeps the defaults.
            if (myModel == AC_MiddleTierPublic.MTEnum.CalType.LRR)
            {
                NDx = EDy;
                NTxx = ETyy;
                NPS = EPyS;
                NXxy = EXxy;
                NTxy = ETxy;
            }

            if (IncludeIsolation == true)
            {
                for (int current = srtindex; current < freqindex2; current++)
                {
                    freqindex = m_freqMap[current];
                    // a1 is the reflection after directivity removal and tracking division. b1
                    // then applies the source match. For example, ED = 0, ET = 1, EP = 0.1 and a
                    // raw value of 0.5 give a1 = 0.5, b1 = 1.05 and a corrected reflection of
                    // about 0.476.
                    a1 = (Snnr[current] - OCX[NDx][freqindex]) / OCX[NTxx][freqindex];

                    b1 = 1.0F + a1 * OCX[NPS][freqindex];

                    c1 = a1 / b1;

                    // The transmission is divided by the same b1 used for the reflection. For this
                    // reason c1 is saved before a1 is reused for the transmission result.
                    e1 = (Smnr[current] - OCX[NXxy][freqindex]) / OCX[NTxy][freqindex];
                    a1 = e1 / b1;
                    Snnc[current] = c1;
                    Smnc[current] = a1;
                }
            }
            else
            {
                for (int current = srtindex; current < freqindex2; current++)
                {
                    freqindex = m_freqMap[current];
                    a1 = (Snnr[current] - OCX[NDx][freqindex]) / OCX[NTxx][freqindex];
                    b1 = 1.0F + a1 * OCX[NPS][freqindex];
                    c1 = a1 / b1;
                    // Without isolation, the raw transmission is only divided by tracking, with no
                    // leakage subtracted.
                    e1 = (Smnr[current]) / OCX[NTxy][freqindex];
                    a1 = e1 / b1;
                    Snnc[current] = c1;
                    Smnc[current] = a1;
                }
            }
        }
        /// <summary>
        /// Corrects only a transmission value per point, Smnr to Smnc, over srtindex through
        /// srtindex + npoints - 1. It uses one tracking term and, when isolation is included, one
        /// leakage term.
        /// </summary>
        override protected void rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType myModel,
                                                      int srtindex, int npoints)
        {

            int NETxy = ETyx;
            int NEXxy = EXyx;
            FloatComplex a1;
            int freqindex = 0;
            int freqindex2 = srtindex + npoints;


            // LXX selects the xy terms. Every other model uses the yx terms set above.
            if (myModel == AC_MiddleTierPublic.MTEnum.CalType.LXX)
            {
                NETxy = ETxy;
                NEXxy = EXxy;
            }

            if (IncludeIsolation == true)
            {
                for (int current = srtindex; current < freqindex2; current++)
                {
                    freqindex = m_freqMap[current];
                    // For example, a raw value of 0.2 with leakage 0 and tracking 0.5 gives 0.4.
                    a1 = (Smnr[current] - OCX[NEXxy][freqindex]) / OCX[NETxy][freqindex];
                    Smnc[current] = a1;
                }
            }
            else
            {
                for (int current = srtindex; current < freqindex2; current++)
                {
                    freqindex = m_freqMap[current];
                    // Without isolation, the leakage term is not read at all.
                    a1 = Smnr[current] / OCX[NETxy][freqindex];
                    Smnc[current] = a1;
                }
            }
        }
        /// <summary>
        /// Runs isolation for the six port pairs in the fixed order 12, 13, 14, 23, 24, 34.
        /// </summary>
        private void Perform_Quad_Isolation()
        {
            PerformIsolationQuad(AC_MiddleTierPublic.MTEnum.CalPort.Port_12);
            PerformIsolationQuad(AC_MiddleTierPublic.MTEnum.CalPort.Port_13);
            PerformIsolationQuad(AC_MiddleTierPublic.MTEnum.CalPort.Port_14);
            PerformIsolationQuad(AC_MiddleTierPublic.MTEnum.CalPort.Port_23);
            PerformIsolationQuad(AC_MiddleTierPublic.MTEnum.CalPort.Port_24);
            PerformIsolationQuad(AC_MiddleTierPublic.MTEnum.CalPort.Port_34);
        }
        /// <summary>
        /// Calibrates one port pair from its stored settings. The calibration method, band split,
        /// short choices and reference plane are all looked up by myPort. init_Quad runs before any
        /// of the cal passes.
        /// </summary>
        private void Perform_Quad_Cal_2port(AC_MiddleTierPublic.MTEnum.CalPort myPort)
        {
            calMethod = myCalMethods[myPort];

            init_Quad(myPort);

            int freqIndex = 0;
            const int current = 0;

            // The split comes from the per-port myBandSplit table, not from BreakPoint as in the
            // SingleRX path.
            double splitFreq = myBandSplit[myPort];

            // The shared fields are set from the port's tables before either pass runs, so both
            // passes see the same values.
            UseShort = myShort[myPort];
            UseShort2 = myShort2[myPort];
            RefPlane = myRefPlane[myPort];

            // ThreePort_LRM dispatches here to Perform_12TCal_ALRM_1 for both passes. The SingleRX
            // case of PerformCal uses Perform_12TCal_ALRM for its first pass instead.
            if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRM)
            {
                Perform_12TCal_LRM(current, NPoints, 1);

            }
            else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRL)
                Perform_12TCal_LRL(current, NPoints, 1);
            else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM)
                Perform_12TCal_ALRM_1(current, NPoints, 1);
            // calMethod2 is loaded only when a split exists. With no split it keeps the value from
            // an earlier port or call.
            if (splitFreq > 0.0)
            {
                calMethod2 = myCalMethods2[myPort];
                freqIndex = findFreqIndex(splitFreq);
                if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRM)
                    Perform_12TCal_LRM(freqIndex, NPoints, 2);
                else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRL)
                    Perform_12TCal_LRL(freqIndex, NPoints, 2);
                else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM)
                    Perform_12TCal_ALRM_1(freqIndex, NPoints, 2);
            }
        }
        /// <summary>
        /// Follows the same steps and dispatch as Perform_Quad_Cal_2port and serves
        /// PerformCal_Part_1.
        /// </summary>
        private void Perform_Quad_Cal_2port_ALRM1(AC_MiddleTierPublic.MTEnum.CalPort myPort)
        {

            calMethod = myCalMethods[myPort];

            init_Quad(myPort);

            int freqIndex = 0;
            int current = 0;
            double splitFreq = myBandSplit[myPort];

            UseShort = myShort[myPort];
            UseShort2 = myShort2[myPort];
            RefPlane = myRefPlane[myPort];

            if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRM)
                Perform_12TCal_LRM(current, NPoints, 1);
            else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRL)
                Perform_12TCal_LRL(current, NPoints, 1);
            else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM)
                Perform_12TCal_ALRM_1(current, NPoints, 1);
            if (splitFreq > 0.0)
            {
                calMethod2 = myCalMethods2[myPort];
                freqIndex = findFreqIndex(splitFreq);
                if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRM)
                    Perform_12TCal_LRM(freqIndex, NPoints, 2);
                else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRL)
                    Perform_12TCal_LRL(freqIndex, NPoints, 2);
                else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM)
                    Perform_12TCal_ALRM_1(freqIndex, NPoints, 2);
            }
        }

        /// <summary>
        /// Uses the same steps as Perform_Quad_Cal_2port, but ThreePort_LRM routes to
        /// Perform_12TCal_ALRM_2 for both passes. PerformCal_Part_2 uses it.
        /// </summary>
        private void Perform_Quad_Cal_2port_ALRM2(AC_MiddleTierPublic.MTEnum.CalPort myPort)
        {

            calMethod = myCalMethods[myPort];

            init_Quad(myPort);

            int freqIndex = 0;
            const int current = 0;

            double splitFreq = myBandSplit[myPort];

            UseShort = myShort[myPort];
            UseShort2 = myShort2[myPort];
            RefPlane = myRefPlane[myPort];

            if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRM)
                Perform_12TCal_LRM(current, NPoints, 1);
            else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRL)
                Perform_12TCal_LRL(current, NPoints, 1);
            else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM)
                Perform_12TCal_ALRM_2(current, NPoints, 1);
            if (splitFreq > 0.0)
            {
                calMethod2 = myCalMethods2[myPort];
                freqIndex = findFreqIndex(splitFreq);
                if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRM)
                    Perform_12TCal_LRM(freqIndex, NPoints, 2);
                else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.Normal_LRL)
                    Perform_12TCal_LRL(freqIndex, NPoints, 2);
                else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.ThreePort_LRM)
                    Perform_12TCal_ALRM_2(freqIndex, NPoints, 2);
            }
        }
        /// <summary>
        /// Calibrates two port pairs and then hands the error-term lists to PerformThruCals. Each
        /// pair's terms are removed from the derived list, and its yx and xy terms join the
        /// measured list.
        /// </summary>
        private void Perform_Quad_Cal()
        {
            // This call reads whatever CalPort holds on entry, before the first pair is chosen
            // below.
            var calDerived_Terms = Load_Calc_Derive_Terms(CalPort);
            var calMeas_Terms = new List<AC_MiddleTierPublic.MTEnum.ErrorTerms>();
            // Without a channel, the first pair defaults to Port_14.
            if (ChannelAccessPoint != null)
                CalPort = ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections[AC_MiddleTierPublic.MTEnum.CalNum.CalA].PortSelection;
            else
                CalPort = AC_MiddleTierPublic.MTEnum.CalPort.Port_14;
            Perform_Quad_Cal_2port(CalPort);
            // The enum term fields are read only after the pair has been calibrated.
            calDerived_Terms.Remove(enumLMx);
            calDerived_Terms.Remove(enumLMy);
            calDerived_Terms.Remove(enumyx);
            // calMeas_Terms is a List, so Add keeps duplicates. If both pairs yield the same yx
            // and xy values, each appears twice.
            calMeas_Terms.Add(enumyx);
            calDerived_Terms.Remove(enumxy);
            calMeas_Terms.Add(enumxy);
            if (ChannelAccessPoint != null)
            {
                // From PerformCal this method is reached only for LRX3PCal or LRX4PCal, so the
                // else branch serves LRX3PCal. Without a channel, the second pair defaults to
                // Port_23.
                if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.LRX4PCal)
                    CalPort = ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections[AC_MiddleTierPublic.MTEnum.CalNum.CalB].PortSelection;
                else
                    CalPort = ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections.CalBPortForThreePortTwoLRL;
            }
            else
                CalPort = AC_MiddleTierPublic.MTEnum.CalPort.Port_23;
            Perform_Quad_Cal_2port(CalPort);
            calDerived_Terms.Remove(enumLMx);
            calDerived_Terms.Remove(enumLMy);
            calDerived_Terms.Remove(enumyx);
            calMeas_Terms.Add(enumyx);
            calDerived_Terms.Remove(enumxy);
            calMeas_Terms.Add(enumxy);

            // The thru calibrations run last, after both pairs have updated the two term lists.
            PerformThruCals(calDerived_Terms, calMeas_Terms);

        }
    }
}
