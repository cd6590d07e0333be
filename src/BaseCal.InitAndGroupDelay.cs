/*
 * Binds this calibration's working buffer fields to the S-parameter and error-term tables of the
 * channel access point, and computes group delay from complex trace data. init_Quad_ArbImp chooses
 * the buffers and zero-based port indices (arb1 to arb3) for one combination of two or three
 * ports. PerformCorrectionInit and PerformCalDataInInit bind the raw S-parameter buffers, and the
 * former also binds the corrected ones. The PerformGroupDelay overloads gather the window size,
 * the frequency list and the trace's persistent group-delay buffer and pass them to comPerformGD.
 * comPerformGD_1pt computes group delay one sample per call, keeping state between calls in the
 * sample buffer, the ref display range and GDStartFlag for the trace.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    /// <summary>
    /// BaseCal provides the methods shared among the different calibration types.
    /// </summary>
    public partial class BaseCal
    {
        /// <summary>
        /// Sets up the 3rd and 4th port error device pointers. 
        /// </summary>
        private void init_Quad_ArbImp(CalPort thisPort)
        {
            // Each index from 0 to 3 maps to the same diagonal buffer in every branch (0
            // P1A2_ED3X, 1 X12_ET31X, 2 X31_ET12X, 3 X32_ET12X). Each ordered index pair maps to
            // the same off-diagonal buffers in the two-port and three-port branches; for example,
            // pair 0,2 uses X13_ET32X and P3L_ET12X both for ET31 and for EX123. Edits must keep
            // these matched. A port matching no branch leaves every field unchanged.
            if      (thisPort == (CalPort)ED3)
            {//12
                Sxxp = channelAccessPoint.SparamData[SparamTableEnum.P1A2_ED3X].DataBuffer;
                Sxyp = channelAccessPoint.SparamData[SparamTableEnum.X12_ED3X].DataBuffer;
                Syxp = channelAccessPoint.SparamData[SparamTableEnum.P1L_ET31X].DataBuffer;
                Syyp = channelAccessPoint.SparamData[SparamTableEnum.X12_ET31X].DataBuffer;
                // arb1 and arb2 are the zero-based indices of the two ports, here 0 and 1.
                // Two-port branches leave Sxzp through Szzp and arb3 as an earlier call set them.
                arb1 = 0;
                arb2 = 1;
            }
            else if (thisPort == (CalPort)ET31)
            {
                Sxxp = channelAccessPoint.SparamData[SparamTableEnum.P1A2_ED3X].DataBuffer;
                Sxyp = channelAccessPoint.SparamData[SparamTableEnum.X13_ET32X].DataBuffer;
                Syxp = channelAccessPoint.SparamData[SparamTableEnum.P3L_ET12X].DataBuffer;
                Syyp = channelAccessPoint.SparamData[SparamTableEnum.X31_ET12X].DataBuffer;
                arb1 = 0;
                arb2 = 2;
            }
            else if (thisPort == (CalPort)ET32)
            {
                Sxxp = channelAccessPoint.SparamData[SparamTableEnum.P1A2_ED3X].DataBuffer;
                Sxyp = channelAccessPoint.SparamData[SparamTableEnum.F13_ET32X].DataBuffer;
                Syxp = channelAccessPoint.SparamData[SparamTableEnum.P3S_ET12X].DataBuffer;
                Syyp = channelAccessPoint.SparamData[SparamTableEnum.X32_ET12X].DataBuffer;
                arb1 = 0;
                arb2 = 3;
            }
            else if (thisPort == (CalPort)EX23)
            {
                // The first index here is 1, so the diagonal buffer is X12_ET31X, the one the 0-1
                // branch uses for Syyp.
                Sxxp = channelAccessPoint.SparamData[SparamTableEnum.X12_ET31X].DataBuffer;//idx=11
                Sxyp = channelAccessPoint.SparamData[SparamTableEnum.X23_EX12].DataBuffer;
                Syxp = channelAccessPoint.SparamData[SparamTableEnum.T14_ET12X].DataBuffer;
                Syyp = channelAccessPoint.SparamData[SparamTableEnum.X31_ET12X].DataBuffer;
                arb1 = 1;
                arb2 = 2;
            }
            else if (thisPort == (CalPort)ED4)
            {
                Sxxp = channelAccessPoint.SparamData[SparamTableEnum.X12_ET31X].DataBuffer;//idx=11
                Sxyp = channelAccessPoint.SparamData[SparamTableEnum.F23_EX12].DataBuffer;
                Syxp = channelAccessPoint.SparamData[SparamTableEnum.P4S_ET12X].DataBuffer;
                Syyp = channelAccessPoint.SparamData[SparamTableEnum.X32_ET12X].DataBuffer;
                arb1 = 1;
                arb2 = 3;
            }
            else if (thisPort == (CalPort)EX14)
            {
                Sxxp = channelAccessPoint.SparamData[SparamTableEnum.X31_ET12X].DataBuffer;
                Sxyp = channelAccessPoint.SparamData[SparamTableEnum.X14_EX12].DataBuffer;
                Syxp = channelAccessPoint.SparamData[SparamTableEnum.P4L_ET12X].DataBuffer;
                Syyp = channelAccessPoint.SparamData[SparamTableEnum.X32_ET12X].DataBuffer;
                arb1 = 2;
                arb2 = 3;
            }
            else if (thisPort == CalPort.EX123)
            {
                // Three-port branches add z fields for the port at arb3, named like the two-port
                // fields. Each pair of indices reuses exactly the buffers of the matching two-port
                // branch.
                Sxxp = channelAccessPoint.SparamData[SparamTableEnum.P1A2_ED3X].DataBuffer;
                Sxyp = channelAccessPoint.SparamData[SparamTableEnum.X12_ED3X].DataBuffer;
                Sxzp = channelAccessPoint.SparamData[SparamTableEnum.X13_ET32X].DataBuffer;

                Syxp = channelAccessPoint.SparamData[SparamTableEnum.P1L_ET31X].DataBuffer;
                Syyp = channelAccessPoint.SparamData[SparamTableEnum.X12_ET31X].DataBuffer;
                Syzp = channelAccessPoint.SparamData[SparamTableEnum.X23_EX12].DataBuffer;

                Szxp = channelAccessPoint.SparamData[SparamTableEnum.P3L_ET12X].DataBuffer;
                Szyp = channelAccessPoint.SparamData[SparamTableEnum.T14_ET12X].DataBuffer;
                Szzp = channelAccessPoint.SparamData[SparamTableEnum.X31_ET12X].DataBuffer;

                // arb3 is only assigned in these three-port branches.
                arb1 = 0;
                arb2 = 1;
                arb3 = 2;
            }
            else if (thisPort == CalPort.EX124)
            {
                Sxxp = channelAccessPoint.SparamData[SparamTableEnum.P1A2_ED3X].DataBuffer;
                Sxyp = channelAccessPoint.SparamData[SparamTableEnum.X12_ED3X].DataBuffer;
                Sxzp = channelAccessPoint.SparamData[SparamTableEnum.F13_ET32X].DataBuffer;

                Syxp = channelAccessPoint.SparamData[SparamTableEnum.P1L_ET31X].DataBuffer;
                Syyp = channelAccessPoint.SparamData[SparamTableEnum.X12_ET31X].DataBuffer;
                Syzp = channelAccessPoint.SparamData[SparamTableEnum.F23_EX12].DataBuffer;

                Szxp = channelAccessPoint.SparamData[SparamTableEnum.P3S_ET12X].DataBuffer;
                Szyp = channelAccessPoint.SparamData[SparamTableEnum.P4S_ET12X].DataBuffer;
                Szzp = channelAccessPoint.SparamData[SparamTableEnum.X32_ET12X].DataBuffer;

                arb1 = 0;
                arb2 = 1;
                arb3 = 3;
            }
            else if (thisPort == CalPort.EX134)
            {
                Sxxp = channelAccessPoint.SparamData[SparamTableEnum.P1A2_ED3X].DataBuffer;
                Sxyp = channelAccessPoint.SparamData[SparamTableEnum.X13_ET32X].DataBuffer;
                Sxzp = channelAccessPoint.SparamData[SparamTableEnum.F13_ET32X].DataBuffer;

                Syxp = channelAccessPoint.SparamData[SparamTableEnum.P3L_ET12X].DataBuffer;
                Syyp = channelAccessPoint.SparamData[SparamTableEnum.X31_ET12X].DataBuffer;
                Syzp = channelAccessPoint.SparamData[SparamTableEnum.X14_EX12].DataBuffer;

                Szxp = channelAccessPoint.SparamData[SparamTableEnum.P3S_ET12X].DataBuffer;
                Szyp = channelAccessPoint.SparamData[SparamTableEnum.P4L_ET12X].DataBuffer;
                Szzp = channelAccessPoint.SparamData[SparamTableEnum.X32_ET12X].DataBuffer;

                arb1 = 0;
                arb2 = 2;
                arb3 = 3;
            }
            else if (thisPort == CalPort.EX234)
            {
                Sxxp = channelAccessPoint.SparamData[SparamTableEnum.X12_ET31X].DataBuffer;
                Sxyp = channelAccessPoint.SparamData[SparamTableEnum.X23_EX12].DataBuffer;
                Sxzp = channelAccessPoint.SparamData[SparamTableEnum.F23_EX12].DataBuffer;

                Syxp = channelAccessPoint.SparamData[SparamTableEnum.T14_ET12X].DataBuffer;
                Syyp = channelAccessPoint.SparamData[SparamTableEnum.X31_ET12X].DataBuffer;
                Syzp = channelAccessPoint.SparamData[SparamTableEnum.X14_EX12].DataBuffer;

                Szxp = channelAccessPoint.SparamData[SparamTableEnum.P4S_ET12X].DataBuffer;
                Szyp = channelAccessPoint.SparamData[SparamTableEnum.P4L_ET12X].DataBuffer;
                Szzp = channelAccessPoint.SparamData[SparamTableEnum.X32_ET12X].DataBuffer;

                arb1 = 1;
                arb2 = 2;
                arb3 = 3;
            }
        }

        /// <summary>
        /// This function will set up a second & third & fourth error\correction devices based on an arbitrary 2-port cal.
        /// </summary>
        protected virtual void init_Quad(CalPort calPort)
        {

        }

        private void PerformCorrectionInit()
        {
            // The r fields take the plain S-parameter tables, and the c fields take the error-term
            // tables for the same positions.
            S11r = channelAccessPoint.SparamData[SparamTableEnum.S11].DataBuffer;
            S12r = channelAccessPoint.SparamData[SparamTableEnum.S12].DataBuffer;
            S21r = channelAccessPoint.SparamData[SparamTableEnum.S21].DataBuffer;
            S22r = channelAccessPoint.SparamData[SparamTableEnum.S22].DataBuffer;

            S11c = channelAccessPoint.SparamData[SparamTableEnum.P1A1_ED1X].DataBuffer;
            S12c = channelAccessPoint.SparamData[SparamTableEnum.X12_ED1X].DataBuffer;
            S21c = channelAccessPoint.SparamData[SparamTableEnum.X21_ED2X].DataBuffer;
            S22c = channelAccessPoint.SparamData[SparamTableEnum.P2A2_ED2X].DataBuffer;

            // Port 3 and 4 terms are bound only for a four-port setup. For any other NPorts, those
            // fields keep their previous values.
            if (NPorts == 4)
            {
                S13r = channelAccessPoint.SparamData[SparamTableEnum.S13].DataBuffer;
                S14r = channelAccessPoint.SparamData[SparamTableEnum.S14].DataBuffer;
                S23r = channelAccessPoint.SparamData[SparamTableEnum.S23].DataBuffer;
                S24r = channelAccessPoint.SparamData[SparamTableEnum.S24].DataBuffer;
                S31r = channelAccessPoint.SparamData[SparamTableEnum.S31].DataBuffer;
                S32r = channelAccessPoint.SparamData[SparamTableEnum.S32].DataBuffer;
                S33r = channelAccessPoint.SparamData[SparamTableEnum.S33].DataBuffer;
                S34r = channelAccessPoint.SparamData[SparamTableEnum.S34].DataBuffer;
                S41r = channelAccessPoint.SparamData[SparamTableEnum.S41].DataBuffer;
                S42r = channelAccessPoint.SparamData[SparamTableEnum.S42].DataBuffer;
                S43r = channelAccessPoint.SparamData[SparamTableEnum.S43].DataBuffer;
                S44r = channelAccessPoint.SparamData[SparamTableEnum.S44].DataBuffer;

                S13c = channelAccessPoint.SparamData[SparamTableEnum.P1R3_ED4X].DataBuffer;
                S14c = channelAccessPoint.SparamData[SparamTableEnum.X14_ED4X].DataBuffer;
                S23c = channelAccessPoint.SparamData[SparamTableEnum.P3R2_ED4X].DataBuffer;
                S24c = channelAccessPoint.SparamData[SparamTableEnum.X24_EX12].DataBuffer;
                S31c = channelAccessPoint.SparamData[SparamTableEnum.P3R1_ED4X].DataBuffer;
                S32c = channelAccessPoint.SparamData[SparamTableEnum.X32_ED4X].DataBuffer;
                S33c = channelAccessPoint.SparamData[SparamTableEnum.P3A3_ED4X].DataBuffer;
                S34c = channelAccessPoint.SparamData[SparamTableEnum.X34_EX12].DataBuffer;
                S41c = channelAccessPoint.SparamData[SparamTableEnum.X41_EX43].DataBuffer;
                S42c = channelAccessPoint.SparamData[SparamTableEnum.X42_EX43].DataBuffer;
                S43c = channelAccessPoint.SparamData[SparamTableEnum.X43_EX43].DataBuffer;
                S44c = channelAccessPoint.SparamData[SparamTableEnum.P4A2_EX43].DataBuffer;
                
                // The calibration type list is taken from the calibrator only while it is empty,
                // and only on this four-port path, so a list already filled is kept.
                if (myCalTypes.Count == 0)
                {
                    myCalTypes = ChannelAccessPoint.TrCalibrator.CalLists;
                }
            }
        }

        private void PerformCalDataInInit()
        {
            // Binds the same raw S-parameter buffers as PerformCorrectionInit, but no error-term
            // buffers and no calibration list.
            S11r = channelAccessPoint.SparamData[SparamTableEnum.S11].DataBuffer;
            S12r = channelAccessPoint.SparamData[SparamTableEnum.S12].DataBuffer;
            S21r = channelAccessPoint.SparamData[SparamTableEnum.S21].DataBuffer;
            S22r = channelAccessPoint.SparamData[SparamTableEnum.S22].DataBuffer;

            if (NPorts == 4)
            {
                S13r = channelAccessPoint.SparamData[SparamTableEnum.S13].DataBuffer;
                S14r = channelAccessPoint.SparamData[SparamTableEnum.S14].DataBuffer;
                S23r = channelAccessPoint.SparamData[SparamTableEnum.S23].DataBuffer;
                S24r = channelAccessPoint.SparamData[SparamTableEnum.S24].DataBuffer;
                S31r = channelAccessPoint.SparamData[SparamTableEnum.S31].DataBuffer;
                S32r = channelAccessPoint.SparamData[SparamTableEnum.S32].DataBuffer;
                S33r = channelAccessPoint.SparamData[SparamTableEnum.S33].DataBuffer;
                S34r = channelAccessPoint.SparamData[SparamTableEnum.S34].DataBuffer;
                S41r = channelAccessPoint.SparamData[SparamTableEnum.S41].DataBuffer;
                S42r = channelAccessPoint.SparamData[SparamTableEnum.S42].DataBuffer;
                S43r = channelAccessPoint.SparamData[SparamTableEnum.S43].DataBuffer;
                S44r = channelAccessPoint.SparamData[SparamTableEnum.S44].DataBuffer;

            }
        }

        /// <summary>
        /// Perform Group-Delay Computation for the range starting at the display start and ending at the display stop. Starting with the fixed
        /// window and taking every point until reaching the group delay spec aperture.
        /// </summary>
        public void PerformGroupDelay(int myTrace, ref int displayStart, ref int displayStop, int myStart, int myStop)
        {
            try
            {
                // InOutData is both source and destination. Results are computed into a copy and
                // copied back only over the range comPerformGD reports.
                List<CenterSpace.NMath.Core.FloatComplex> myInBuffer = channelAccessPoint.TraceCollection[myTrace].InOutData;
                int myApplicationNumPoints = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;

                // The group-delay buffer belongs to the trace, so samples collected in earlier
                // calls are still there on the next call.
                int myWindow = channelAccessPoint.TraceCollection[myTrace].GroupDelay.GroupDelayPoints;
                List<CenterSpace.NMath.Core.FloatComplex> myBuffer = channelAccessPoint.TraceCollection[myTrace].GroupDelay.GroupDelayBuffer;

                List<double> gdfreq = channelAccessPoint.LinearFrequencySweep.Frequency.FreqListDisplay;

                // The new list starts with the input's elements, so it has every index the input
                // has, and indices not written by comPerformGD still hold input values.
                List<CenterSpace.NMath.Core.FloatComplex> myOutBuffer = new List<FloatComplex>(myInBuffer);

                comPerformGD(gdfreq, myInBuffer, myOutBuffer, myBuffer, myWindow, ref displayStart, ref displayStop, myStart, myStop, myApplicationNumPoints, myTrace);

                // displayStart and displayStop come back from comPerformGD by ref, and the upper
                // bound is inclusive. If displayStop is below displayStart, nothing is copied.
                for (int i = displayStart; i <= displayStop; i++)
                {
                    myInBuffer[i] = myOutBuffer[i];
                }
            }
            catch
            {
                // Any exception inside, such as a bad index, reaches the caller as this
                // CalException without the original exception.
                throw new CalException("BaseCal.PerformGroupDelay: Problem in cal class");
            }
        }

        /// <summary>
        /// Same as the first overload, except that the caller supplies the input and output lists
        /// and nothing is copied back. The caller reads results from myOutBuffer between
        /// displayStart and displayStop.
        /// </summary>
        public void PerformGroupDelay(int myTrace, ref int displayStart, ref int displayStop, int myStart, int myStop, List<CenterSpace.NMath.Core.FloatComplex> myInBuffer, List<CenterSpace.NMath.Core.FloatComplex> myOutBuffer)
        {
            try
            {
                int myApplicationNumPoints = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;

                int myWindow = channelAccessPoint.TraceCollection[myTrace].GroupDelay.GroupDelayPoints;
                List<CenterSpace.NMath.Core.FloatComplex> myBuffer = channelAccessPoint.TraceCollection[myTrace].GroupDelay.GroupDelayBuffer;

                List<double> gdfreq = channelAccessPoint.LinearFrequencySweep.Frequency.FreqListDisplay;
                comPerformGD(gdfreq, myInBuffer, myOutBuffer, myBuffer, myWindow, ref displayStart, ref displayStop, myStart, myStop, myApplicationNumPoints, myTrace);
                
            }
            catch
            {
                throw new CalException("BaseCal.PerformGroupDelay: Problem in cal class");
            }
        }

        public void comPerformGD_1pt(List<double> gdfreq, List<CenterSpace.NMath.Core.FloatComplex> myInBuffer, List<CenterSpace.NMath.Core.FloatComplex> myOutBuffer, List<CenterSpace.NMath.Core.FloatComplex> myBuffer, int nWindow, ref int displayStart, ref int displayStop, int myStart, int myStop, int nPts, int myTrace)
        {
            // Takes one new sample per call, at index myStart of myInBuffer, and writes at most
            // one value per step into myOutBuffer, except at the last sweep point where the tail
            // is flushed. The frequency indexing assumes the buffer's newest sample is at myStart,
            // so samples are expected in rising order from 0.
            try 
			{
                // A call at index 0 always ends with the flag false, since the branch below sets
                // it and clears it again.
                if(myStart == 0)
                    GDStartFlag[myTrace] = false;

                double pi = Math.PI;
                // halfWindow is the fit length when a run starts, raised to at least 2 below. For
                // example, nWindow 5 gives 2.
                int halfWindow = nWindow / 2;
                double arrGD_1pt;
                // one counts the values written in this call, and it decides the shift at the end.
                int one=0;
                DoubleVector a1;

                // Index 0 starts a run: the buffer is emptied and seeded with sample 0 and the
                // range is set to 0..0. No value is output yet, because a slope needs at least two
                // points.
                if(myStart == 0)
				{
                    GDStartFlag[myTrace] = true;
		    displayStart = 0;displayStop = 0;
                    myBuffer.Clear();
                    displayStart = myStart;
                    displayStop = myStart;
                    myBuffer.Add(myInBuffer[0]);
                    GDStartFlag[myTrace] = false;
                }
                else if(nWindow > 1)
				{
                    // Reached only when nWindow is above 1. Otherwise, calls after index 0 change
                    // nothing.
                    int rangeLen;
                    // A restart happens when the range start equals the new index or GDStartFlag
                    // is set. A set flag also moves the working index back to 0, and the fit
                    // length restarts at halfWindow, with a minimum of 2.
                    if(displayStart == myStart || myStart == 0 || GDStartFlag[myTrace] == true)
                    {
                        if(GDStartFlag[myTrace] == true) {myStart = 0;}
                        GDStartFlag[myTrace] = false;
                        myBuffer.Clear();
		                displayStart = myStart;displayStop = myStart;
                        rangeLen=halfWindow;
                        if(rangeLen<2) rangeLen=2;//2<=halfwin+1
                    }
                    else
                    {
                        // Once the buffer holds halfWindow samples, the fit covers the whole
                        // buffer plus the sample about to be added. For example, with nWindow 5
                        // and 4 samples left after a drop, rangeLen is 5.
                        if(myBuffer.Count >= halfWindow)
                            rangeLen = myBuffer.Count + 1;
                        else
                        {
                            rangeLen=halfWindow;
                            if (rangeLen<2) rangeLen=2;
                        }
                 
                        // Decides which output index this call writes: it stays 0 while the window
                        // grows and otherwise moves one past the last written index. Traced with
                        // nWindow 5, the calls at 1, 2 and 3 write index 0, the call at 4 writes 1
                        // and the call at 5 writes 2.
                        if(displayStart==0 && displayStop==0 && myStart==halfWindow+1)
                            displayStart=0;
                        else if(displayStart==0 && myStart==halfWindow+1)
                            displayStart=0;
                        else if(displayStop > displayStart)
                            displayStart = displayStop + 1;
                        else if(displayStop==displayStart && myStart > halfWindow +1)
                            displayStart=displayStop + 1;
                    }
                    int I1 = displayStart;
                    int i = myStart;
                    // The buffer never grows past nWindow. The fit below runs only when the new
                    // count equals rangeLen.
                    if(myBuffer.Count < nWindow)
                        myBuffer.Add(myInBuffer[i]);				  
                
                    if(myBuffer.Count == rangeLen)
                    {
                        displayStop = I1;
                        // Both vectors are sized to nWindow, but only the first rangeLen entries
                        // are filled and used.
                        DoubleVector xx = new DoubleVector(nWindow);
                        DoubleVector freq = new DoubleVector(nWindow);
                        int aaa;
                        for(aaa=0;aaa<rangeLen;aaa++)
                            xx[aaa] = (double)NMathFunctions.Arg(myBuffer[aaa]);
                        // indf1st lines the frequencies up with the buffered samples, which end at
                        // index i. For example, i 5 and rangeLen 5 take frequencies 1 to 5.
                        int indf1st = i - rangeLen + 1;
                        for(aaa=0;aaa<rangeLen;aaa++)
                            freq[aaa] = gdfreq[indf1st+aaa];
                        // The unwrap_dj result is scaled from radians, as Arg returns them, to
                        // degrees.
                        unwrap_dj(xx, out a1, pi);
                        a1 *= (180/pi);
                        double sssx2 = 0;double sssxy = 0;
                        double s1=0;double s2=0;
                        int aa;
                        // This is the ordinary least-squares slope of phase against frequency: b =
                        // (n·Σxy − Σx·Σy)/(n·Σx² − (Σx)²). del is zero if every frequency in the
                        // window is the same.
                        for(aa = 0;aa<rangeLen;aa++)
                        {
                            s1 += freq[aa];s2 += a1[aa];
                            sssx2 += freq[aa] * freq[aa];
                            sssxy += freq[aa] * a1[aa];
                        }
                        double del = rangeLen*sssx2 - (s1)* (s1);
                        double b = (rangeLen*sssxy-s1*s2)/del;
                        // Dividing by 360 turns degrees into cycles, and the minus sign makes
                        // falling phase a positive delay. For example, phase 0 and −36 degrees at
                        // 1.000 and 1.001 GHz gives b = −3.6e−5 and a delay of 1e−7 s.
                        arrGD_1pt = -b/360;
					
                        // Values for output indices at or above nPts are not written.
                        if(I1 < nPts)
                            myOutBuffer[I1] = new FloatComplex(arrGD_1pt, 0);
                        I1++; one++;
                        // rangeLen is local, so what lasts is the buffer count: after a full
                        // window of nWindow samples the oldest is removed, leaving nWindow−1 for
                        // the next call.
                        if(rangeLen <= nWindow)
                            rangeLen++;
                        if(rangeLen ==  nWindow+1)
                            myBuffer.RemoveAt(0);
                    }
				
                    // At the last sweep point the remaining output indices are filled now, since
                    // no later samples will arrive.
                    if(myStop == (nPts - 1))
                    {
                        int k1 = I1;
                        rangeLen = nWindow - 1;
                        // rangeLen below 2 means nWindow is 2, and then each remaining index
                        // copies the value before it.
                        if(rangeLen < 2)
                        {
                            for(i = k1;i <= myStop;i++)
                            {
                                if(i>0)
                                    myOutBuffer[i] = myOutBuffer[i-1];
                                displayStop = i;
                                one++;
                            }
                        }
                        else
                        {
                            // Each matching pass fits the current buffer, with frequencies from
                            // myStop−rangeLen onward, writes index I1 and drops the oldest sample.
                            // In steady state the buffer holds nWindow−1 samples on entry, which
                            // matches rangeLen.
                            for(i = k1;i < myStop;i++)
                            {
                                if(myBuffer.Count==rangeLen)
                                {
                                    displayStop = I1;
                                    DoubleVector xx = new DoubleVector(nWindow);
                                    DoubleVector yyy = new DoubleVector(nWindow);
                                    DoubleVector a = new DoubleVector(0.0, nWindow, 1);
                                    int j;
                                    for(j=0;j<rangeLen;j++)
                                        xx[j] = (double)NMathFunctions.Arg(myBuffer[j]);
                                    int indf1st = myStop - (rangeLen);
                                    for(j = 0;j<rangeLen;j++)
                                        yyy[j] = gdfreq[indf1st+j];
                                    unwrap_dj(xx, out a, pi);
                                    a *= (180/pi);
                                    double sssx2 = 0;double sssxy = 0;
                                    double s1=0;double s2=0;
                                    int jj;
                                    for(jj = 0;jj<rangeLen;jj++)
                                    {
                                        s1 += yyy[jj];s2 += a[jj];
                                        sssx2 += yyy[jj] * yyy[jj];
                                        sssxy += yyy[jj] * a[jj];
                                    }
                                    double del = (rangeLen*sssx2 - (s1)* (s1));
                                    double bp = (rangeLen*sssxy-s1*s2)/del;
                                    arrGD_1pt = -bp/360;						
                                    if(I1 < nPts)
                                        myOutBuffer[I1]=new FloatComplex(arrGD_1pt, 0);
                                    I1++;one++;
                                    // Once two samples remain they are no longer dropped, so later
                                    // passes repeat the same two-point fit.
                                    if(myBuffer.Count > 2)
                                    {
                                        myBuffer.RemoveAt(0);
                                        rangeLen = myBuffer.Count;
                                    }
                                }
                            }
                            // The index after the last one written gets a copy of the previous
                            // value, and the range is reported up to the last point.
                            if(I1 > 0)
                                myOutBuffer[I1] = myOutBuffer[I1-1];
                            displayStop=myStop;
                        }
                    }
                    // If nothing was written in this call and the range does not start at 0, both
                    // ends of the reported range move back by one.
                    if(one==0 && displayStart > 0)
                    {
                        displayStart = displayStart - 1;displayStop = displayStop - 1;
                    }
                }
            }
            catch
            {
                // Any failure in this method surfaces as this CalException with no inner
                // exception.
                throw new CalException("BaseCal.comPerformGD: Problem in cal class");
            }
        }
    }
}
