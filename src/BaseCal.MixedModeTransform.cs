/*
 * Converts a trace's stored S-parameter buffers into one mixed-mode response and writes it into
 * the trace's output list. PerformMixedModeTransform first works out the start index and point
 * count for the active sweep (power, CW or normal), rebuilding m_freqMap when needed. Unless the
 * calibrator reports CalStatus as set, it then multiplies the buffers in place by per-point
 * rotation factors. Finally it hands off to one of two helpers chosen by the mixed-mode topology.
 * Both helpers load the source buffers into the shared Saa..Sdd fields and write a weighted sum of
 * them at each mapped frequency index.
 */
using System;
using System.Collections.Generic;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;
using Rendalor.Calibration;
using CenterSpace.NMath.Core;
namespace Rendalor.Calibration
{
    /// <summary>
    /// This class is the base CAL, all other CAL are inherited from this one
    /// </summary>
    public partial class BaseCal
    {
        #region 2-port methods

        #region Mixed Mode
        #region Mixed Mode

        /// <summary>
        /// Performs mixed mode on data.
        /// </summary>
        /// <param name="trace">The number of the trace.</param>
        public void PerformMixedModeTransform(int trace)
        {
            try
            {
                // The topology picks the helper below; respType starts as ET34 and is replaced in
                // each branch by the response type of that topology's port setup.
                MixedModeType mmtype = channelAccessPoint.TraceCollection[trace].MixedMode.Type;
                MixedModeEnum respType = MixedModeEnum.ET34;

                // The helpers write into this list in place at m_freqMap positions, so it must
                // already hold an element at every mapped index or the write throws.
                List<FloatComplex> myOutBuffer = channelAccessPoint.TraceCollection[trace].InOutData;

                // The start index can be replaced by 0 in CW mode, and the point count stays 0
                // unless one of the branches below sets it.
                int startIndex = channelAccessPoint.PostProcessingParam.StartIndex;
                int numberPoints = 0;
                int stopIndex = channelAccessPoint.PostProcessingParam.StopIndex;

                // Power sweep is tested first, so it wins over CW mode when both settings are on.
                if (channelAccessPoint.ActiveSweepType == SweepTypeEnum.Power)
                {
                    numberPoints = channelAccessPoint.PostProcessingParam.TotalNumPoints;
                    // Every map entry up to m_AppNumberPoints is set to the same frequency index,
                    // so each loop in the helpers reads and writes that one slot. For example,
                    // with PwrSwpFreqIndex 7 all points compute from element 7 and overwrite
                    // output element 7.
                    for (int i = 0; i < m_AppNumberPoints; i++)
                        m_freqMap[i] = channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex;
                }
                else if (channelAccessPoint.CwMode.IsCwOn)
                {
                    // CW mode takes its own point count and always starts from index 0, ignoring
                    // the post-processing start index.
                    numberPoints = channelAccessPoint.CwMode.NumPoints;
                    startIndex = 0;
                }
                else
                    if (channelAccessPoint.PostProcessingParam.ApplicationNumPoints <= NPoints)
                        numberPoints = channelAccessPoint.PostProcessingParam.TotalNumPoints;
                    else 
                        if (channelAccessPoint.LinearPowerSweep.AnyPortInSinglePower)
                            numberPoints = channelAccessPoint.PostProcessingParam.TotalNumPoints;
                        else
                        {
                            // TotalNumPoints is read only after AppFreqChanged returns, so
                            // anything that call changes in the post-processing parameters or the
                            // frequency map is seen by the count and by the helpers.
                            this.AppFreqChanged();
                            numberPoints = channelAccessPoint.PostProcessingParam.TotalNumPoints;
                        }
                #region Mixed Mode rotation

                // Rotation runs only while CalStatus is false, and it runs before the combination,
                // so the helpers read the already rotated buffers. The rotation changes the shared
                // buffers in place, so running this method twice on the same data rotates them
                // twice.
                if (!channelAccessPoint.TrCalibrator.CalStatus)
                {
                    this.Rotate_MixedMode(trace, startIndex, numberPoints);
                }


                #endregion



                // Two differential pairs use the four-term pair formulas. The three single-pair
                // topologies all share the singleton helper, which differs only in the response
                // types it is asked for. Any other topology matches no branch, and the output list
                // is left as it was.
                if (mmtype == MixedModeType.TwoDifferential)
                {
                    respType = ((IMixedModePortSetup)channelAccessPoint.TraceCollection[trace].MixedModePortSettings.TwoDifferentialSetup).ResponseType;
                    PerformMixedModePairsCommon(trace, myOutBuffer, startIndex, numberPoints, respType);
                }
                else if (mmtype == MixedModeType.OneDifferentialOneSingleton)
                {
                    respType = ((IMixedModePortSetup)channelAccessPoint.TraceCollection[trace].MixedModePortSettings.OneDiffOneSingletonSetup).ResponseType;
                    PerformMixedModeSingletonCommon(trace, myOutBuffer, startIndex, numberPoints, respType);
                }
                else if (mmtype == MixedModeType.OneDifferentialTwoSingletons)
                {
                    respType = ((IMixedModePortSetup)channelAccessPoint.TraceCollection[trace].MixedModePortSettings.OneDiffTwoSingletonsSetup).ResponseType;
                    PerformMixedModeSingletonCommon(trace, myOutBuffer, startIndex, numberPoints, respType);
                }
                else if (mmtype == MixedModeType.OneDifferential)
                {
                    respType = ((IMixedModePortSetup)channelAccessPoint.TraceCollection[trace].MixedModePortSettings.OneDifferentialSetup).ResponseType;
                    PerformMixedModeSingletonCommon(trace, myOutBuffer, startIndex, numberPoints, respType);
                }
            }
            catch
            {
                // Any exception from the steps above, including those rethrown by the helpers,
                // reaches the caller as a CalException with this fixed message, so the caller sees
                // one exception type whatever failed.
                throw new CalException("BaseCal.PerformMixedModeTransform: Processing Error");
            }
        }

        /// <summary>
        /// Multiplies each point in [srtindex, srtindex + npoints) of the mixed-mode source buffers
        /// by the matching factor in myMMRot, working in place. Buffers are looked up by a
        /// two-letter pair name followed by the trace number; trace 3 uses keys "cc3", "cd3" and so
        /// on. The same myMM index selects both the S-parameter buffer and its rotation table.
        /// </summary>
        private void Rotate_MixedMode(int trace, int srtindex, int npoints)
        {
           
            // The end index is exclusive; with srtindex 10 and npoints 5, points 10 to 14 are
            // rotated.
            int endIndex = srtindex + npoints;
            string strace = trace.ToString();
            try
            {
                for (int i = srtindex; i < endIndex; i++)
                {
                    // Unlike the helpers, this loop indexes the buffers with i directly rather
                    // than through m_freqMap.
                    channelAccessPoint.SparamData[myMM["cc" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["cc" + strace]].DataBuffer[i] * myMMRot[myMM["cc" + strace]][i];
                    channelAccessPoint.SparamData[myMM["cd" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["cd" + strace]].DataBuffer[i] * myMMRot[myMM["cd" + strace]][i];
                    channelAccessPoint.SparamData[myMM["dc" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["dc" + strace]].DataBuffer[i] * myMMRot[myMM["dc" + strace]][i];
                    channelAccessPoint.SparamData[myMM["dd" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["dd" + strace]].DataBuffer[i] * myMMRot[myMM["dd" + strace]][i];
                    // The four c/d buffers are rotated for every port count, but the twelve
                    // buffers that involve a or b are rotated only on 4-port setups.
                    if (NPorts == 4)
                    {
                        channelAccessPoint.SparamData[myMM["aa" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["aa" + strace]].DataBuffer[i] * myMMRot[myMM["aa" + strace]][i];
                        channelAccessPoint.SparamData[myMM["ab" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["ab" + strace]].DataBuffer[i] * myMMRot[myMM["ab" + strace]][i];
                        channelAccessPoint.SparamData[myMM["ac" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["ac" + strace]].DataBuffer[i] * myMMRot[myMM["ac" + strace]][i];
                        channelAccessPoint.SparamData[myMM["ad" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["ad" + strace]].DataBuffer[i] * myMMRot[myMM["ad" + strace]][i];
                        channelAccessPoint.SparamData[myMM["ba" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["ba" + strace]].DataBuffer[i] * myMMRot[myMM["ba" + strace]][i];
                        channelAccessPoint.SparamData[myMM["bb" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["bb" + strace]].DataBuffer[i] * myMMRot[myMM["bb" + strace]][i];
                        channelAccessPoint.SparamData[myMM["bc" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["bc" + strace]].DataBuffer[i] * myMMRot[myMM["bc" + strace]][i];
                        channelAccessPoint.SparamData[myMM["bd" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["bd" + strace]].DataBuffer[i] * myMMRot[myMM["bd" + strace]][i];
                        channelAccessPoint.SparamData[myMM["ca" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["ca" + strace]].DataBuffer[i] * myMMRot[myMM["ca" + strace]][i];
                        channelAccessPoint.SparamData[myMM["cb" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["cb" + strace]].DataBuffer[i] * myMMRot[myMM["cb" + strace]][i];
                        channelAccessPoint.SparamData[myMM["da" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["da" + strace]].DataBuffer[i] * myMMRot[myMM["da" + strace]][i];
                        channelAccessPoint.SparamData[myMM["db" + strace]].DataBuffer[i] = channelAccessPoint.SparamData[myMM["db" + strace]].DataBuffer[i] * myMMRot[myMM["db" + strace]][i];
                    }
                }
            }
            catch
            {
                // A missing key in myMM or myMMRot, or an index past the end of a buffer or factor
                // table, ends up here as a CalException.
                throw new CalException("BaseCal.Rotate_MixedMode Error");
            }
        }

        /// <summary>
        /// Computes the mixed mode response of two differential pairs.
        /// </summary>
        /// <param name="trace">The number of the trace.</param>
        /// <param name="myOutBuffer">The output buffer of the trace.</param>
        /// <param name="srtindex">The start index.</param>
        /// <param name="npoints">The number of points.</param>
        /// <param name="mmode">The response type.</param>
        private void PerformMixedModePairsCommon(int trace, List<FloatComplex> myOutBuffer, int srtindex, int npoints, MixedModeEnum mmode)
        {
            try
            {
                // Each of the 16 response cases walks the same [srtindex, endIndex) range and
                // reads and writes at m_freqMap[i], not at i.
                int endIndex = srtindex + npoints;
                int index = 0;
                int nports = NPorts;
                // Every pair formula sums four buffers with signs of ±1 and scales the result by
                // 0.5.
                FloatComplex d = new FloatComplex(0.5, 0);
                string strace = trace.ToString();

                // All 16 buffers are stored in the class's shared S-fields, so the singleton
                // helper and later calls see these same references until they are reassigned. This
                // method needs every a–d key for the trace to exist in myMM, whatever the port
                // count.
                this.Saa = channelAccessPoint.SparamData[myMM["aa" + strace]].DataBuffer;
                this.Sab = channelAccessPoint.SparamData[myMM["ab" + strace]].DataBuffer;
                this.Sac = channelAccessPoint.SparamData[myMM["ac" + strace]].DataBuffer;
                this.Sad = channelAccessPoint.SparamData[myMM["ad" + strace]].DataBuffer;

                this.Sba = channelAccessPoint.SparamData[myMM["ba" + strace]].DataBuffer;
                this.Sbb = channelAccessPoint.SparamData[myMM["bb" + strace]].DataBuffer;
                this.Sbc = channelAccessPoint.SparamData[myMM["bc" + strace]].DataBuffer;
                this.Sbd = channelAccessPoint.SparamData[myMM["bd" + strace]].DataBuffer;

                this.Sca = channelAccessPoint.SparamData[myMM["ca" + strace]].DataBuffer;
                this.Scb = channelAccessPoint.SparamData[myMM["cb" + strace]].DataBuffer;
                this.Scc = channelAccessPoint.SparamData[myMM["cc" + strace]].DataBuffer;
                this.Scd = channelAccessPoint.SparamData[myMM["cd" + strace]].DataBuffer;

                this.Sda = channelAccessPoint.SparamData[myMM["da" + strace]].DataBuffer;
                this.Sdb = channelAccessPoint.SparamData[myMM["db" + strace]].DataBuffer;
                this.Sdc = channelAccessPoint.SparamData[myMM["dc" + strace]].DataBuffer;
                this.Sdd = channelAccessPoint.SparamData[myMM["dd" + strace]].DataBuffer;

                // Response types not listed below write nothing, and the output list keeps its
                // earlier values for those points.
                switch (mmode)
                {

                    case MixedModeEnum.ET34:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            // Example: with Saa = 1, Sba = 0.2, Sab = 0.2 and Sbb = 1, the output
                            // is 0.5 × (1 − 0.2 − 0.2 + 1) = 0.8.
                            myOutBuffer[index] = d * (Saa[index] - Sba[index] - Sab[index] + Sbb[index]);

                        }
                        break;
                    case MixedModeEnum.ET43:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Sac[index] - Sbc[index] - Sad[index] + Sbd[index]);
                        }
                        break;
                    case MixedModeEnum.ET44:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Sca[index] - Sda[index] - Scb[index] + Sdb[index]);
                        }
                        break;
                    case MixedModeEnum.EP4L:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Scc[index] - Sdc[index] - Scd[index] + Sdd[index]);
                        }
                        break;
                    case MixedModeEnum.EP4S:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            // Same four buffers as ET34 but all signs positive: with the values
                            // above this gives 0.5 × (1 + 0.2 + 0.2 + 1) = 1.2.
                            myOutBuffer[index] = d * (Saa[index] + Sba[index] + Sab[index] + Sbb[index]);
                        }
                        break;
                    case MixedModeEnum.EX14:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Sac[index] + Sbc[index] + Sad[index] + Sbd[index]);
                        }
                        break;
                    case MixedModeEnum.EX24:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Sca[index] + Sda[index] + Scb[index] + Sdb[index]);
                        }
                        break;
                    case MixedModeEnum.EX34:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Scc[index] + Sdc[index] + Scd[index] + Sdd[index]);
                        }
                        break;
                    case MixedModeEnum.EX41:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            // With Saa = 1, Sba = 0.2, Sab = 0.2 and Sbb = 1, this sign pattern
                            // gives 0.5 × (1 − 0.2 + 0.2 − 1) = 0.
                            myOutBuffer[index] = d * (Saa[index] - Sba[index] + Sab[index] - Sbb[index]);
                        }
                        break;
                    case MixedModeEnum.EX42:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Sac[index] - Sbc[index] + Sad[index] - Sbd[index]);
                        }
                        break;
                    case MixedModeEnum.EX43:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Sca[index] - Sda[index] + Scb[index] - Sdb[index]);
                        }
                        break;
                    case MixedModeEnum.E14L:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Scc[index] - Sdc[index] + Scd[index] - Sdd[index]);
                        }
                        break;
                    case MixedModeEnum.E14S:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Saa[index] + Sba[index] - Sab[index] - Sbb[index]);
                        }
                        break;
                    case MixedModeEnum.E24:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Sac[index] + Sbc[index] - Sad[index] - Sbd[index]);
                        }
                        break;
                    case MixedModeEnum.E34:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Sca[index] + Sda[index] - Scb[index] - Sdb[index]);
                        }
                        break;
                    case MixedModeEnum.E41:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Scc[index] + Sdc[index] - Scd[index] - Sdd[index]);
                        }
                        break;

                }
            }
            catch
            {
                // Errors in the buffer lookups or in any loop are rethrown with this generic
                // message, which the calling method then replaces with its own.
                throw new CalException("BaseCal.PerformMixedModeCommon: Processing Error");
            }
        }

        /// <summary>
        /// Computes the mixed mode response of one differential pair with singletons.
        /// </summary>
        /// <param name="trace">The number of the trace.</param>
        /// <param name="myOutBuffer">The output buffer of the trace.</param>
        /// <param name="srtindex">The start index.</param>
        /// <param name="npoints">The number of points.</param>
        /// <param name="mmode">The response type.</param>
        private void PerformMixedModeSingletonCommon(int trace, List<FloatComplex> myOutBuffer, int srtindex, int npoints, MixedModeEnum mmode)
        {
            try
            {
                // The range is the same half-open [srtindex, srtindex + npoints) used by the other
                // methods, read and written through m_freqMap.
                int endIndex = srtindex + npoints;
                int index = 0;
                int nports = NPorts;
                // Despite its name, this variable holds 1/√2, about 0.7071, which scales the
                // two-term formulas below, while c (0.5) scales the four-term ones.
                double SquareRootOfTwo = 1 / Math.Sqrt(2);
                FloatComplex c = new FloatComplex(0.5, 0);
                FloatComplex d = new FloatComplex(SquareRootOfTwo, 0);
                string strace = trace.ToString();

                // The four c/d buffers are loaded for every port count because all the four-term
                // cases use them.
                this.Scc = channelAccessPoint.SparamData[myMM["cc" + strace]].DataBuffer;
                this.Scd = channelAccessPoint.SparamData[myMM["cd" + strace]].DataBuffer;
                this.Sdc = channelAccessPoint.SparamData[myMM["dc" + strace]].DataBuffer;
                this.Sdd = channelAccessPoint.SparamData[myMM["dd" + strace]].DataBuffer;
                // The a- and b-related fields are refreshed only on 4-port setups. With other port
                // counts they keep whatever an earlier call assigned, and the cases that read them
                // use those buffers.
                if (nports == 4)
                {
                this.Saa = channelAccessPoint.SparamData[myMM["aa" + strace]].DataBuffer;
                this.Sab = channelAccessPoint.SparamData[myMM["ab" + strace]].DataBuffer;
                this.Sac = channelAccessPoint.SparamData[myMM["ac" + strace]].DataBuffer;
                this.Sad = channelAccessPoint.SparamData[myMM["ad" + strace]].DataBuffer;

                this.Sba = channelAccessPoint.SparamData[myMM["ba" + strace]].DataBuffer;
                this.Sbb = channelAccessPoint.SparamData[myMM["bb" + strace]].DataBuffer;
                this.Sbc = channelAccessPoint.SparamData[myMM["bc" + strace]].DataBuffer;
                this.Sbd = channelAccessPoint.SparamData[myMM["bd" + strace]].DataBuffer;

                this.Sca = channelAccessPoint.SparamData[myMM["ca" + strace]].DataBuffer;
                this.Scb = channelAccessPoint.SparamData[myMM["cb" + strace]].DataBuffer;

                this.Sda = channelAccessPoint.SparamData[myMM["da" + strace]].DataBuffer;
                this.Sdb = channelAccessPoint.SparamData[myMM["db" + strace]].DataBuffer;
                }

                // The cases group response names that share one formula. The two-term cases weight
                // by d, the four-term c/d cases by c, and the last four copy one buffer unchanged.
                switch (mmode)
                {
                    case MixedModeEnum.EX21:
                    case MixedModeEnum.ED2:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            // Example: with Sac = 0.4 and Sad = 0.2, the output is 0.7071 × (0.4 −
                            // 0.2) ≈ 0.1414.
                            myOutBuffer[index] = d * (Sac[index] - Sad[index]);

                        }
                        break;
                    case MixedModeEnum.EP2S:
                    case MixedModeEnum.ET22:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            // With the same values this sum gives 0.7071 × (0.4 + 0.2) ≈ 0.4243.
                            myOutBuffer[index] = d * (Sac[index] + Sad[index]);
                        }
                        break;
                    case MixedModeEnum.EX12:
                    case MixedModeEnum.ED3:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Sca[index] - Sda[index]);
                        }
                        break;
                    case MixedModeEnum.ET32:
                    case MixedModeEnum.ET13:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Sca[index] + Sda[index]);
                        }
                        break;
                    case MixedModeEnum.ET12:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Sbc[index] - Sbd[index]);
                        }
                        break;
                    case MixedModeEnum.EP1L:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Sbc[index] + Sbd[index]);
                        }
                        break;
                    case MixedModeEnum.ET31:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Scb[index] - Sdb[index]);
                        }
                        break;
                    case MixedModeEnum.ET23:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = d * (Scb[index] + Sdb[index]);
                        }
                        break;
                    case MixedModeEnum.ET33:
                    case MixedModeEnum.EP3L:
                    case MixedModeEnum.EP3S:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            // Example: with Scc = 1, Scd = 0.1, Sdc = 0.1 and Sdd = 1, the output
                            // is 0.5 × (1 − 0.1 − 0.1 + 1) = 0.9.
                            myOutBuffer[index] = c * (Scc[index] - Scd[index] - Sdc[index] + Sdd[index]);
                        }
                        break;
                    case MixedModeEnum.ET41:
                    case MixedModeEnum.ET24:
                    case MixedModeEnum.ET42:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            // With the same values the all-plus form gives 0.5 × (1 + 0.1 + 0.1 +
                            // 1) = 1.1.
                            myOutBuffer[index] = c * (Scc[index] + Scd[index] + Sdc[index] + Sdd[index]);
                        }
                        break;
                    case MixedModeEnum.EX31:
                    case MixedModeEnum.EX32:
                    case MixedModeEnum.EX13:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = c * (Scc[index] + Scd[index] - Sdc[index] - Sdd[index]);
                        }
                        break;
                    case MixedModeEnum.EX23:
                    case MixedModeEnum.ED4:
                    case MixedModeEnum.ET14:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = c * (Scc[index] - Scd[index] + Sdc[index] - Sdd[index]);
                        }
                        break;
                    case MixedModeEnum.ED1:
                    case MixedModeEnum.EP1S:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            // These last four cases copy a buffer element as it is, with no
                            // scaling factor.
                            myOutBuffer[index] = Saa[index];

                        }
                        break;
                    case MixedModeEnum.EP2L:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = Sbb[index];
                        }
                        break;
                    case MixedModeEnum.ET11:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = Sab[index];
                        }
                        break;
                    case MixedModeEnum.ET21:
                        for (int i = srtindex; i < endIndex; i++)
                        {
                            index = m_freqMap[i];
                            myOutBuffer[index] = Sba[index];
                        }
                        break;

                }
            }
            catch
            {
                // As in the pair helper, any failure here, such as a missing myMM key or an
                // out-of-range output index, is rethrown with this message, and
                // PerformMixedModeTransform then replaces it with its own.
                throw new CalException("BaseCal.PerformMixedModeCommon: Processing Error");
            }
        }

        #endregion
        #endregion

       #endregion




    }//BaseCal
}
