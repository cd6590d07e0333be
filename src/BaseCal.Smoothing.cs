/*
 * Smooths complex sweep data with a sliding weighted window, one range of points per call, and
 * writes each smoothed point into an output list. comPerformSmoothing weights the magnitudes and
 * the unwrapped phases of the window and writes a polar value. comPerformSmoothingGD weights only
 * the real parts. Each passes single-point calls (myStart == myStop) to its _1pt sibling. The
 * caller owns myBuffer, the in/out lists and the ref bounds displayStart/displayStop, which carry
 * the window and the last written output index from one call to the next, while
 * smoothStartFlag[myTrace] holds a per-trace restart request. The front of the sweep is padded
 * with mirrored points, the tail is finished with mirrored points once myStop is the last point,
 * and the weights are cached by window length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using AC_MiddleTierPublic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        /// <summary>
        /// Smooths input points myStart..myStop of one trace. Outputs trail the input index by
        /// halfWindow, so in the steady state output k is the window centred on input k. On return
        /// displayStart and displayStop bound the indices written, so the next call can resume at
        /// displayStop + 1. The mirrored lead-in needs at least halfWindow + 1 input points, and
        /// myOutBuffer must be long enough for every index written by the main loop.
        /// </summary>
        public void comPerformSmoothing(List<FloatComplex> myInBuffer, List<FloatComplex> myOutBuffer, List<FloatComplex> myBuffer, int nWindow, ref int displayStart, ref int displayStop, int myStart, int myStop, int nPts, int myTrace)
        {
            try
            {
                // A range of one point uses the single-point variant, whose start-up and bound
                // rules differ from the ones below.
                if (myStart == myStop)
                {
                    comPerformSmoothing_1pt(myInBuffer, myOutBuffer, myBuffer, nWindow, ref displayStart, ref displayStop, myStart, myStop, nPts, myTrace);
                    return;
                }
                // Starting again at point 0 cancels any pending restart for this trace. The flag
                // is set again below if too few points exist to centre a window on point 0.
                if (myStart == 0) smoothStartFlag[myTrace] = false;
                double PI = Math.PI; // used for phase unwrapping
                // The weights have nWindow entries, the same length as the buffer copy they are
                // multiplied with.
                DoubleVector myWindow = getSmoothingWindow(nWindow);
                // halfWindow is both the number of mirrored points placed before point 0 and the
                // lag of the output index behind the input index; it is 2 for nWindow 5 and also
                // for nWindow 4.
                int halfWindow = nWindow / 2; // myBuffer.Capacity does not have the necessary info.
                int nDataPts = 0; // number of data points processed by smoothing
                int endHalfWin;
                // endHalfWin is how many outputs at the front edge keep the input's own phase. For
                // nWindow 5 it is 2, so outputs 0 and 1 get raw phase but smoothed magnitude.
                if (nWindow == 2)
                {
                    endHalfWin = 1;          // the smallest smooth region is 2. That case needs a const.
                }
                else
                {
                    endHalfWin = (int)Math.Floor((nWindow / 2.0)); // number that win must be from end
                }
                // endHalfWin2 is where the tail region starts; with nPts 10 and endHalfWin 2 it is
                // 8, and the tail loop below runs k = 8, 9, 10, three passes.
                int endHalfWin2 = nPts - endHalfWin;
                // Not enough points have arrived to fill the window around point 0. Nothing is
                // written, both bounds go to 0 and the flag makes the next call replay the trace
                // from point 0.
                if (halfWindow > myStop)
                {
                    smoothStartFlag[myTrace] = true;
                    displayStart = 0;
                    displayStop = 0;
                }
                else
                {
                    // With nWindow of 1 or less the call writes nothing and leaves the bounds as
                    // they are.
                    if (nWindow > 1)
                    {
                        // ++++++++++++++++++++++++++++ fill buffer ++++++++++++++++++++++++++++=
                        if (displayStart == myStart || myStart == 0 || smoothStartFlag[myTrace])
                        {
                            // A pending restart replays from point 0, so points skipped while the
                            // flag was set are smoothed now.
                            if (smoothStartFlag[myTrace]) myStart = 0;
                            smoothStartFlag[myTrace] = false;
                            myBuffer.Clear();
                            // The index myStart - k runs from halfWindow down to 1, so with
                            // halfWindow 2 the buffer gets in[2] then in[1]. After in[0] is
                            // appended below, a window of 5 holds in[2], in[1], in[0], in[1],
                            // in[2], centred on point 0.
                            for (int k = myStart - halfWindow; k < myStart; k++)
                            {
                                myBuffer.Add(myInBuffer[myStart - k]);
                            }
                            // Nothing has been written yet, so both bounds sit at the first index
                            // this call may write.
                            displayStart = myStart;
                            displayStop = myStart;
                        }
                            // at front end there is a case it seems.
                        else if (displayStart == 0 && myStart == (halfWindow + 1))
                        {
                            // A continuing call resumes writing one past the last index written.
                            displayStart = displayStop + 1;
                        }
                        else if (displayStop > displayStart)
                        {
                            // After a run of outputs the cursor moves just past displayStop.
                            displayStart = displayStop + 1;
                        }
                        else if (displayStop == displayStart && myStart >= (halfWindow + 1))
                        {
                            // Covers the state after exactly one output, where both bounds are
                            // equal but a later input point has arrived.
                            displayStart = displayStop + 1;
                        }

                        // k1 is the output index and moves only when a full window is smoothed, so
                        // it trails k0 by the points still needed to fill the window.
                        int k1 = displayStart;  // return ery output point
                        // smooth loop
                        for (int k0 = myStart; k0 <= myStop; k0++)
                        {
                            // In[nPts - 1] is never appended in this loop. The tail block below
                            // supplies the points that complete the last windows.
                            if ((myBuffer.Count < nWindow) && (k0 < (nPts - 1))) myBuffer.Add(myInBuffer[k0]);
                            // Each time the buffer holds nWindow entries, one output is written
                            // and the oldest entry is dropped, so between steps it holds nWindow -
                            // 1.
                            if (myBuffer.Count == nWindow)
                            {
                                displayStop = k1;
                                //**** ABS 
                                DoubleComplexVector myBuffer1 = new DoubleComplexVector(nWindow);
                                // The samples are widened to double complex for the NMath vector
                                // routines.
                                for (int k = 0; k < nWindow; k++)
                                {
                                    myBuffer1[k] = (DoubleComplex)myBuffer[k];
                                }
                                // The window's absolute values are weighted and summed, and that
                                // sum becomes the output magnitude.
                                DoubleVector temp1 = NMathFunctions.Abs(myBuffer1);

                                temp1 = temp1 * myWindow;
                                double sum1 = NMathFunctions.Sum(temp1);

                                //**** ARG
                                DoubleVector temp2 = NMathFunctions.Arg(myBuffer1);
                                DoubleVector temp22;
                                unwrap_dj(temp2, out temp22, PI);
                                double sum2 = 0;
                                // Near the front edge (k1 < endHalfWin) the output keeps the angle
                                // of in[k1]; from there on it takes the weighted sum of the
                                // unwrapped angles.
                                if (k1 < endHalfWin)
                                {
                                    sum2 = NMathFunctions.Arg(myInBuffer[k1]);
                                }
                                else
                                {
                                    temp22 = temp22 * myWindow;
                                    sum2 = NMathFunctions.Sum(temp22);
                                }
                                // FromPolar takes magnitude then angle; both sums are narrowed to
                                // float to match the output list.
                                myOutBuffer[k1] = FloatComplex.FromPolar(Convert.ToSingle(sum1), Convert.ToSingle(sum2));
                                k1++;
                                nDataPts++;
                                // Dropping the oldest sample makes room for the next k0.
                                myBuffer.RemoveAt(0);
                            }
                        }

                        // +++++++++++++++++++++++++++++++ side case +++++++++++++++++++++++++++++
                        if (myStop == (nPts - 1))
                        {
                            // The tail reflects backwards from the end. With k2 = 1, 2, ... it
                            // appends in[nPts - 2], in[nPts - 3], ..., and each pass writes one
                            // more output. With nPts 10 and window 5, the main loop leaves
                            // in[5..8] and last writes output 6; the tail then appends in[8],
                            // in[7], in[6] and writes outputs 7, 8, 9.
                            int k2 = 1;
                            for (int k = endHalfWin2; k <= nPts; k++)
                            {
                                myBuffer.Add(myInBuffer[nPts - 1 - k2]);
                                k2++;
                                displayStop = k1;
                                // The copy reads nWindow entries, so the buffer must enter each
                                // pass with nWindow - 1 items, as the sliding loop leaves it.
                                DoubleComplexVector myBuffer1 = new DoubleComplexVector(nWindow);
                                for (int j = 0; j < nWindow; j++)
                                {
                                    myBuffer1[j] = (DoubleComplex)myBuffer[j];
                                }
                                DoubleVector temp1 = NMathFunctions.Abs(myBuffer1);
                                temp1 = temp1 * myWindow;
                                double sum1 = NMathFunctions.Sum(temp1);
                                DoubleVector temp2 = NMathFunctions.Arg(myBuffer1);
                                DoubleVector temp22;
                                unwrap_dj(temp2, out temp22, PI);
                                double sum2 = 0;
                                // Inside the tail region the input's own phase is kept, as at the
                                // front edge. The Count bound keeps the lookup in range when k1
                                // runs past the input.
                                if ((k1 >= endHalfWin2) && (k1 < myInBuffer.Count))
                                {
                                    sum2 = NMathFunctions.Arg(myInBuffer[k1]);
                                }
                                else
                                {
                                    temp22 = temp22 * myWindow;
                                    sum2 = NMathFunctions.Sum(temp22);
                                }
                                // k1 can step past the last output slot in the tail; such writes
                                // are skipped, but the window still slides.
                                if (k1 < myOutBuffer.Count)
                                {
                                    myOutBuffer[k1] = FloatComplex.FromPolar(Convert.ToSingle(sum1), Convert.ToSingle(sum2));
                                }
                                k1++;
                                nDataPts++;
                                myBuffer.RemoveAt(0);
                            }
                            // After the tail the upper bound is reported as the last point,
                            // however many outputs the tail wrote.
                            displayStop = myStop;
                        }
                        // +++++++++++++++++++++++++++++++ side case +++++++++++++++++++++++++++++

                        if (nDataPts == 0 && displayStart > 0)
                        {
                            displayStart = displayStart - 1;
                            displayStop = displayStop - 1;
                        }
                    }
                }
            } // try
            catch
            {
                // Any failure, including one raised by the single-point call, becomes a
                // CalException with a fixed message; the original exception is not attached.
                throw new CalException("BaseCal.comPerformSmoothing: Problem in cal class");
            }
        }// method end

        // ==================================================================
        // This apdatation is removed the diffecences for the 1-pt and n-pt cases
        //
        // It allows for 1 call doing all stops
        public void comPerformSmoothing_1pt(List<FloatComplex> myInBuffer, List<FloatComplex> myOutBuffer, List<FloatComplex> myBuffer, int nWindow, ref int displayStart, ref int displayStop, int myStart, int myStop, int nPts, int myTrace)
        {
            // Handles one input point per call, so a sweep can be fed point by point. Trace with
            // window 5: calls 0 and 1 only fill the buffer, call 2 writes output 0, call 3 writes
            // output 1, so output = myStart - 2. With window 4: call 1 writes output 0 and call 2
            // writes output 1, so output = myStart - 1. The bound rules below keep the cursor in
            // step with these lags.
            try
            {
                if (myStart == 0) smoothStartFlag[myTrace] = false;
                double PI = Math.PI; // used for phase unwrapping
                DoubleVector myWindow = getSmoothingWindow(nWindow);
                int halfWindow = nWindow / 2; // myBuffer.Capacity does not have the necessary info.
                int nDataPts = 0; // number of data points processed by smoothing
                int endHalfWin;
                if (nWindow == 2)
                {
                    endHalfWin = 1;          // the smallest smooth region is 2. That case needs a const.
                }
                else
                {
                    endHalfWin = (int)Math.Floor((nWindow / 2.0)); // number that win must be from end
                }
                int endHalfWin2 = nPts - endHalfWin; // these are int versions.

                // ++++++++++++++++++++++++++++ first case +++++++++++++++++++++++++++
                if (myStart == 0)
                {
                    // Point 0 resets both bounds and primes the buffer with the mirrored lead-in
                    // in[halfWindow]..in[1]. The flag is set during priming and cleared before
                    // leaving the block.
                    smoothStartFlag[myTrace] = true;
                    displayStart = 0;
                    displayStop = 0;
                    myBuffer.Clear();
                    displayStart = myStart;
                    displayStop = myStart;
                    // ++++++++++++++++++++++++++++ fill buffer ++++++++++++++++++++++++++++=
                    for (int k = myStart - halfWindow; k < myStart; k++)
                    {
                        myBuffer.Add(myInBuffer[myStart - k]);
                    }
                    smoothStartFlag[myTrace] = false;
                }
                // at front end there is a case it seems.
                if (displayStop > displayStart)
                {
                    // Once a range of outputs exists, the cursor moves past its end.
                    displayStart = displayStop + 1;
                }
                else if (displayStop == displayStart && myStart >= (halfWindow + 1))
                {
                    // With equal bounds, an odd window advances only from myStart = halfWindow +
                    // 1. At myStart = halfWindow it writes output 0 in place.
                    displayStart = displayStop + 1;
                }
                else if ((displayStop == displayStart) && (2 * halfWindow == nWindow) && (myStart >= halfWindow))
                {
                    // An even window fills one call sooner, so it advances from myStart =
                    // halfWindow. With nWindow 4, call 2 moves the cursor from 0 to 1.
                    displayStart = displayStop + 1;
                }

                // smooth loop
                int k1 = displayStart;  // return eray output point
                int k0 = myStart;
                // Only the single point myStart is appended, and never the last point, which the
                // tail block covers.
                if ((myBuffer.Count < nWindow) && (k0 < (nPts - 1))) myBuffer.Add(myInBuffer[k0]);
                // hasEnough records whether a full window was smoothed in this call.
                bool hasEnough = false;
                if (myBuffer.Count == nWindow)
                {
                    hasEnough = true;
                    displayStop = k1;
                    DoubleComplexVector myBuffer1 = new DoubleComplexVector(nWindow);
                    for (int k = 0; k < nWindow; k++)
                    {
                        myBuffer1[k] = (DoubleComplex)myBuffer[k];
                    }
                    DoubleVector temp1 = NMathFunctions.Abs(myBuffer1);

                    temp1 = temp1 * myWindow;
                    double sum1 = NMathFunctions.Sum(temp1);

                    DoubleVector temp2 = NMathFunctions.Arg(myBuffer1);
                    DoubleVector temp22;
                    unwrap_dj(temp2, out temp22, PI);
                    double sum2 = 0;
                    // Same edge rule as the multi-point path: the first endHalfWin outputs keep
                    // the input's own angle.
                    if (k1 < endHalfWin)
                    {
                        sum2 = NMathFunctions.Arg(myInBuffer[k1]);
                    }
                    else
                    {
                        temp22 = temp22 * myWindow;
                        sum2 = NMathFunctions.Sum(temp22);
                    }
                    myOutBuffer[k1] = FloatComplex.FromPolar(Convert.ToSingle(sum1), Convert.ToSingle(sum2));
                    k1++;
                    nDataPts++;
                    myBuffer.RemoveAt(0);
                }

                // +++++++++++++++++++++++++++++++ side case +++++++++++++++++++++++++++++
                if (myStop == (nPts - 1))
                {
                    // When this single point is the last one, the same backward reflection as in
                    // comPerformSmoothing finishes the remaining outputs.
                    int k2 = 1;
                    for (int k = endHalfWin2; k <= nPts; k++)
                    {
                        myBuffer.Add(myInBuffer[nPts - 1 - k2]);
                        k2++;
                        displayStop = k1;
                        DoubleComplexVector myBuffer1 = new DoubleComplexVector(nWindow);
                        for (int j = 0; j < nWindow; j++)
                        {
                            myBuffer1[j] = (DoubleComplex)myBuffer[j];
                        }
                        DoubleVector temp1 = NMathFunctions.Abs(myBuffer1);
                        temp1 = temp1 * myWindow;
                        double sum1 = NMathFunctions.Sum(temp1);
                        DoubleVector temp2 = NMathFunctions.Arg(myBuffer1);
                        DoubleVector temp22;
                        unwrap_dj(temp2, out temp22, PI);
                        double sum2 = 0;
                        // The tail keeps the raw angle from endHalfWin2 on, while staying inside
                        // the input list.
                        if ((k1 >= endHalfWin2) && (k1 < myInBuffer.Count))
                        {
                            sum2 = NMathFunctions.Arg(myInBuffer[k1]);
                        }
                        else
                        {
                            temp22 = temp22 * myWindow;
                            sum2 = NMathFunctions.Sum(temp22);
                        }
                        if (k1 < myOutBuffer.Count)
                        {
                            myOutBuffer[k1] = FloatComplex.FromPolar(Convert.ToSingle(sum1), Convert.ToSingle(sum2));
                        }
                        k1++;
                        nDataPts++;
                        myBuffer.RemoveAt(0);
                    }
                    displayStop = myStop;
                }
                // +++++++++++++++++++++++++++++++ side case +++++++++++++++++++++++++++++

                if (nDataPts == 0 && displayStart > 0)
                {
                    if (hasEnough)
                    {
                        displayStart = displayStart - 1;
                        displayStop = displayStop - 1;
                    }
                }
            } // try
            catch
            {
                // Failures are reported with the same fixed CalException message as the
                // multi-point path.
                throw new CalException("BaseCal.comPerformSmoothing: Problem in cal class");
            }
        }// method end


        // ==================================================================
        // GD comPerformSmoothingGD 
        //
        //
        // ==================================================================

        public void comPerformSmoothingGD(List<FloatComplex> myInBuffer, List<FloatComplex> myOutBuffer, List<FloatComplex> myBuffer, int nWindow, ref int displayStart, ref int displayStop, int myStart, int myStop, int nPts, int myTrace)
        {
            // Same range driver as comPerformSmoothing, but each output is the weighted sum of the
            // window's real parts, stored as a real value. Its bound rules have no equal-bounds
            // branch, and the tail start is clamped to the last written index.
            try
            {
                // One-point ranges go to comPerformSmoothingGD_1pt.
                if (myStart == myStop)
                {
                    comPerformSmoothingGD_1pt(myInBuffer, myOutBuffer, myBuffer, nWindow, ref displayStart, ref displayStop, myStart, myStop, nPts, myTrace);
                    return;
                }
                if (myStart == 0) smoothStartFlag[myTrace] = false;
                DoubleVector myWindow = getSmoothingWindow(nWindow);
                int halfWindow = nWindow / 2; // myBuffer does not have the necessary info.
                int nDataPts = 0; // number of data points processed by smoothing
                int endHalfWin;
                if (nWindow == 2)
                {
                    endHalfWin = 1;          // the smallest smooth region is 2. That case needs a const.
                }
                else
                {
                    endHalfWin = (int)Math.Floor((nWindow / 2.0)); // number that win must be from end
                }
                int endHalfWin2 = nPts - endHalfWin;
                // Too few points to centre a window on point 0: nothing is written and the next
                // call replays from point 0.
                if (halfWindow > myStop)
                {
                    smoothStartFlag[myTrace] = true;
                    displayStart = 0;
                    displayStop = 0;
                }
                else
                {
                    if (nWindow > 1)
                    {
                        // ++++++++++++++++++++++++++++ fill buffer ++++++++++++++++++++++++++++=
                        if (displayStart == myStart || myStart == 0 || smoothStartFlag[myTrace])
                        {
                            // A pending restart replays the trace from point 0.
                            if (smoothStartFlag[myTrace]) myStart = 0;
                            smoothStartFlag[myTrace] = false;
                            myBuffer.Clear();
                            // Mirrored lead-in: in[halfWindow] down to in[1], exactly as in
                            // comPerformSmoothing.
                            for (int k = myStart - halfWindow; k < myStart; k++)
                            {
                                myBuffer.Add(myInBuffer[myStart - k]);
                            }
                            displayStart = myStart;
                            displayStop = myStart;
                        }
                        // at front end there is a case it seems.
                        else if (displayStart == 0 && myStart == (halfWindow + 1))
                        {
                            displayStart = displayStop + 1;
                        }
                        else if (displayStop > displayStart)
                        {
                            displayStart = displayStop + 1;
                        }

                        int k1 = displayStart;  // return eray output point
                        // smooth loop
                        for (int k0 = myStart; k0 <= myStop; k0++)
                        {
                            // As in the other loops, the last input point is left to the tail
                            // block.
                            if ((myBuffer.Count < nWindow) && (k0 < (nPts - 1))) myBuffer.Add(myInBuffer[k0]);
                            if (myBuffer.Count == nWindow)
                            {
                                displayStop = k1;
                                DoubleComplexVector myBuffer1 = new DoubleComplexVector(nWindow);
                                for (int k = 0; k < nWindow; k++)
                                {
                                    myBuffer1[k] = (DoubleComplex)myBuffer[k];
                                }

                                // Only the real parts are weighted; the imaginary parts do not
                                // affect the output.
                                DoubleVector tR1 = NMathFunctions.Real(myBuffer1);
                                tR1 = tR1 * myWindow;
                                double sumR1 = NMathFunctions.Sum(tR1);
                                double sumI1 = 0.0;
                                // FromPolar with angle 0 gives the complex value (sumR1, 0), so a
                                // negative sum stays a negative real value.
                                myOutBuffer[k1] = FloatComplex.FromPolar(Convert.ToSingle(sumR1), Convert.ToSingle(sumI1));
                                k1++;
                                nDataPts++;
                                myBuffer.RemoveAt(0);
                            }
                        }

                        // +++++++++++++++++++++++++++++++ side case +++++++++++++++++++++++++++++
                        if (myStop == (nPts - 1))
                        {
                            int k2 = 1;
                            // If the last written index lies below the usual tail start, the tail
                            // begins there instead. The loop runs nPts - endHalfWin2 + 1 passes,
                            // so the clamp adds passes.
                            if (endHalfWin2 > displayStop)
                            {
                                endHalfWin2 = displayStop;
                            }
                            for (int k = endHalfWin2; k <= nPts; k++)
                            {
                                myBuffer.Add(myInBuffer[nPts - 1 - k2]);
                                k2++;
                                displayStop = k1;
                                DoubleComplexVector myBuffer1 = new DoubleComplexVector(nWindow);
                                for (int j = 0; j < nWindow; j++)
                                {
                                    myBuffer1[j] = (DoubleComplex)myBuffer[j];
                                }
                                DoubleVector tR1 = NMathFunctions.Real(myBuffer1);
                                tR1 = tR1 * myWindow;
                                double sumR1 = NMathFunctions.Sum(tR1);
                                double sumI1 = 0.0;
                                // Tail passes can step past the output list; those writes are
                                // skipped.
                                if (k1 < myOutBuffer.Count)
                                {
                                    myOutBuffer[k1] = FloatComplex.FromPolar(Convert.ToSingle(sumR1), Convert.ToSingle(sumI1));
                                }
                                k1++;
                                nDataPts++;
                                myBuffer.RemoveAt(0);
                            }
                            displayStop = myStop;
                        }
                        // +++++++++++++++++++++++++++++++ side case +++++++++++++++++++++++++++++

                        if (nDataPts == 0 && displayStart > 0)
                        {
                            displayStart = displayStart - 1;
                            displayStop = displayStop - 1;
                        }
                    }
                }
            } // try
            catch
            {
                // Any failure becomes a CalException carrying the same text as the magnitude/phase
                // smoother.
                throw new CalException("BaseCal.comPerformSmoothing: Problem in cal class");
            }
        }// method end

        // ==================================================================
        // This apdatation is removed the diffecences for the 1-pt and n-pt cases
        //
        // It allows for 1 call doing all stops
        public void comPerformSmoothingGD_1pt(List<FloatComplex> myInBuffer, List<FloatComplex> myOutBuffer, List<FloatComplex> myBuffer, int nWindow, ref int displayStart, ref int displayStop, int myStart, int myStop, int nPts, int myTrace)
        {
            // Single-point form of the real-part smoother. While myStart <= halfWindow, each call
            // rebuilds the buffer from scratch and writes nothing. Later calls use the bound rules
            // and sliding loop of comPerformSmoothingGD, with their own start-up branches.
            try
            {
                if (myStart == 0) smoothStartFlag[myTrace] = false;
                DoubleVector myWindow = getSmoothingWindow(nWindow);
                int halfWindow = nWindow / 2; // myBuffer does not have the necessary info.
                int nDataPts = 0; // number of data points processed by smoothing
                int endHalfWin;
                if (nWindow == 2)
                {
                    endHalfWin = 1;          // the smallest smooth region is 2. That case needs a const.
                }
                else
                {
                    endHalfWin = (int)Math.Floor((nWindow / 2.0)); // number that win must be from end
                }
                int endHalfWin2 = nPts - endHalfWin;
                // ++++++++++++++++++++++++++++ first case +++++++++++++++++++++++++++
                if (myStart <= halfWindow)
                {
                    // In the start-up region both bounds return to 0 and the buffer is cleared on
                    // every call, so each call's result depends only on myStart.
                    smoothStartFlag[myTrace] = true;
                    displayStart = 0;
                    displayStop = 0;
                    myBuffer.Clear();
                    // ++++++++++++++++++++++++++++ fill buffer ++++++++++++++++++++++++++++=
                    for (int k = myStart - halfWindow; k < myStart; k++)
                    {
                        myBuffer.Add(myInBuffer[myStart - k]);
                    }
                    // After the lead-in, in[0] up to in[myStart] are appended until nWindow
                    // entries are held. With window 5 and myStart 2, the buffer becomes in[2],
                    // in[1], in[0], in[1], in[2], full but not yet smoothed.
                    for (int k = 0; k <= myStart && myBuffer.Count < nWindow; k++)
                    {
                        myBuffer.Add(myInBuffer[k]);
                    }

                    // The flag is left cleared so the next call does not replay from 0.
                    smoothStartFlag[myTrace] = false;
                    // *****************  Easy case ******************
                }
                else
                {
                    if (nWindow > 1)
                    {
                        // more complex case
                        // ++++++++++++++++++++++++++++ fill buffer ++++++++++++++++++++++++++++=
                        if (displayStart == myStart || myStart == 0 || smoothStartFlag[myTrace])
                        {
                            if (smoothStartFlag[myTrace]) myStart = 0;
                            smoothStartFlag[myTrace] = false;
                            myBuffer.Clear();
                            for (int k = myStart - halfWindow; k < myStart; k++)
                            {
                                myBuffer.Add(myInBuffer[myStart - k]);
                            }
                            displayStart = myStart;
                            displayStop = myStart;
                        }
                        // at front end there is a case it seems.
                        else if (displayStart == 0 && displayStop == 0 && myStart == (halfWindow + 1))
                        {
                            // First call after the start-up region, for example myStart 3 with
                            // window 5: the buffer is already full, so nothing is appended and
                            // output 0 is written from the window primed by the previous call.
                            displayStart = 0;
                        }
                        else if (displayStart == 0 && myStart == (halfWindow + 1))
                        {
                            displayStart = 0;
                        }
                        else if (displayStop > displayStart)
                        {
                            // After a run of outputs the cursor moves just past displayStop.
                            displayStart = displayStop + 1;
                        }
                        else if (displayStop == displayStart && myStart > (halfWindow + 1))
                        {
                            // With equal bounds, the cursor advances only once myStart is past
                            // halfWindow + 1, the call that wrote output 0.
                            displayStart = displayStop + 1;
                        }

                        int k1 = displayStart;  // return eray output point
                        // smooth loop
                        for (int k0 = myStart; k0 <= myStop; k0++)
                        {
                            // The last input point is not appended here; the tail block handles
                            // the end.
                            if ((myBuffer.Count < nWindow) && (k0 < (nPts - 1))) myBuffer.Add(myInBuffer[k0]);
                            if (myBuffer.Count == nWindow)
                            {
                                displayStop = k1;
                                DoubleComplexVector myBuffer1 = new DoubleComplexVector(nWindow);
                                for (int k = 0; k < nWindow; k++)
                                {
                                    myBuffer1[k] = (DoubleComplex)myBuffer[k];
                                }

                                DoubleVector tR1 = NMathFunctions.Real(myBuffer1);
                                tR1 = tR1 * myWindow;
                                double sumR1 = NMathFunctions.Sum(tR1);
                                double sumI1 = 0.0;
                                myOutBuffer[k1] = FloatComplex.FromPolar(Convert.ToSingle(sumR1), Convert.ToSingle(sumI1));
                                k1++;
                                nDataPts++;
                                myBuffer.RemoveAt(0);
                            }
                        }

                        // +++++++++++++++++++++++++++++++ side case +++++++++++++++++++++++++++++
                        if (myStop == (nPts - 1))
                        {
                            int k2 = 1;
                            // The backward reflection fills the tail, as in comPerformSmoothingGD
                            // but without the clamp on endHalfWin2.
                            for (int k = endHalfWin2; k <= nPts; k++)
                            {
                                myBuffer.Add(myInBuffer[nPts - 1 - k2]);
                                k2++;
                                displayStop = k1;
                                DoubleComplexVector myBuffer1 = new DoubleComplexVector(nWindow);
                                for (int j = 0; j < nWindow; j++)
                                {
                                    myBuffer1[j] = (DoubleComplex)myBuffer[j];
                                }
                                DoubleVector tR1 = NMathFunctions.Real(myBuffer1);
                                tR1 = tR1 * myWindow;
                                double sumR1 = NMathFunctions.Sum(tR1);
                                double sumI1 = 0.0;
                                if (k1 < myOutBuffer.Count)
                                {
                                    myOutBuffer[k1] = FloatComplex.FromPolar(Convert.ToSingle(sumR1), Convert.ToSingle(sumI1));
                                }
                                k1++;
                                nDataPts++;
                                myBuffer.RemoveAt(0);
                            }
                            displayStop = myStop;
                            // +++++++++++++++++++++++++++++++ side case +++++++++++++++++++++++++++++
                        }
                        // If nothing was written, both bounds step back one.
                        if (nDataPts == 0 && displayStart > 0)
                        {
                            displayStart = displayStart - 1;
                            displayStop = displayStop - 1;
                        }
                    }
                    // *****************  more complex case  end ******************
                }
            } // try
            catch
            {
                throw new CalException("BaseCal.comPerformSmoothing: Problem in cal class");
            }

        }// method end
        /// <summary>
        /// Returns a weighted mean of the back half of an unwrapped phase window, indices halfWin
        /// to the end. The weights are rescaled so that this half sums to 1; with nWindow 5,
        /// indices 2, 3 and 4 are used. myWindow must be at least as long as phase_unwrapped, and
        /// the used weights must not sum to zero.
        /// </summary>
        private double smoothHalfPhase(DoubleVector phase_unwrapped, DoubleVector myWindow)
        {
            try
            {
                int nWindow = phase_unwrapped.Length;
                int halfWin;
                if (nWindow == 2)
                {
                    halfWin = 1;          // the smallest smooth region is 2. That case needs a const.
                }
                else
                {
                    halfWin = (int)Math.Floor((nWindow / 2.0));
                }

                myWindow = myWindow * 2.0; // compsensates for the zero'ring of the front
                double sum = 0.0;
                for (int k = halfWin; k < nWindow; k++)
                {
                    sum += myWindow[k];
                }
                // After dividing by the half's own total, the weights from halfWin on sum to 1.
                myWindow = myWindow / sum;

                sum = 0.0;
                for (int k = halfWin; k < nWindow; k++)
                {
                    // Only the back-half samples contribute; front entries of phase_unwrapped are
                    // ignored.
                    sum = sum + myWindow[k] * phase_unwrapped[k];
                }
                return sum;
            }
            catch
            {
                throw new CalException("BaseCal.comPerformSmoothing-smoothHalfPhase: Problem in cal class");
            }
        }
        /// <summary>
        /// Front-half counterpart of smoothHalfPhase, using indices 0 through halfWin inclusive.
        /// With nWindow 5 it averages indices 0, 1 and 2 after rescaling those three weights to sum
        /// to 1; with nWindow 2 it uses both entries, and the weights are not doubled.
        /// </summary>
        private double smoothHalfPhaseEnd(DoubleVector phase_unwrapped, DoubleVector myWindow)
        {
            try
            {
                int nWindow = phase_unwrapped.Length;
                int halfWin;
                if (nWindow == 2)
                {
                    halfWin = 1;          // the smallest smooth region is 2. That case needs a const.
                }
                else
                {
                    halfWin = (int)Math.Floor((nWindow / 2.0));
                    myWindow = myWindow * 2.0;
                }

                double sum = 0.0;
                for (int k = 0; k <= halfWin; k++)
                {
                    sum += myWindow[k];
                }
                // Rescaling makes the weights at indices 0..halfWin sum to 1.
                myWindow = myWindow / sum;

                sum = 0.0;
                for (int k = 0; k <= halfWin; k++)
                {
                    sum = sum + myWindow[k] * phase_unwrapped[k];
                }
                return sum;
            }
            catch
            {
                throw new CalException("BaseCal.comPerformSmoothing-smoothHalfPhase: Problem in cal class");
            }
        }

        // this is the outdated code. useful mainly as a warning to me.
        public void comPerformSmoothing_good(List<FloatComplex> myInBuffer, List<FloatComplex> myOutBuffer, List<FloatComplex> myBuffer, int nWindow, ref int displayStart, ref int displayStop, int myStart, int myStop, int nPts)
        {
            // Variant of comPerformSmoothing without the per-trace restart flag or the
            // single-point path. Magnitudes are smoothed the same way, but each output takes the
            // phase of the input point at its own index. Its tail loop stops before nPts, so it
            // makes endHalfWin passes; with nPts 10 and window 5, it writes two more outputs.
            try
            {
                double PI = Math.PI; // used for phase unwrapping
                DoubleVector myWindow = getSmoothingWindow(nWindow);
                int halfWindow = nWindow / 2; // myBuffer does not have the necessary info.
                int nDataPts = 0; // number of data points processed by smoothing
                int endHalfWin;
                if (nWindow == 2)
                {
                    endHalfWin = 1;          // the smallest smooth region is 2. That case needs a const.
                }
                else
                {
                    endHalfWin = (int)Math.Floor((nWindow / 2.0)); // number that win must be from end
                }
                int endHalfWin2 = nPts - endHalfWin;
                if (nWindow > 1)
                {
                    // ++++++++++++++++++++++++++++ fill buffer ++++++++++++++++++++++++++++=
                    if (displayStart == myStart || myStart == 0)
                    {
                        myBuffer.Clear();
                        // The lead-in pads in[halfWindow] down to in[1] ahead of the first real
                        // sample.
                        for (int k = myStart - halfWindow; k < myStart; k++)
                        {
                            myBuffer.Add(myInBuffer[myStart - k]);
                        }
                        displayStart = myStart;
                        displayStop = myStart;
                    }
                    // at front end there is a case it seems.
                    else if (displayStart == 0 && myStart == (halfWindow + 1))
                    {
                        displayStart = displayStop + 1;
                    }
                    else if (displayStop > displayStart)
                    {
                        displayStart = displayStop + 1;
                    }

                    int k1 = displayStart;  // return eray output point
                    // smooth loop
                    for (int k0 = myStart; k0 <= myStop; k0++)
                    {
                        // The last input point is not appended; the tail reflection supplies the
                        // rest.
                        if ((myBuffer.Count < nWindow) && (k0 < (nPts - 1))) myBuffer.Add(myInBuffer[k0]);
                        if (myBuffer.Count == nWindow)
                        {
                            displayStop = k1;
                            //**** ABS 
                            DoubleComplexVector myBuffer1 = new DoubleComplexVector(nWindow);
                            for (int k = 0; k < nWindow; k++)
                            {
                                myBuffer1[k] = (DoubleComplex)myBuffer[k];
                            }

                            DoubleVector temp1 = NMathFunctions.Abs(myBuffer1);

                            temp1 = temp1 * myWindow;
                            double sum1 = NMathFunctions.Sum(temp1);

                            //**** ARG
                            DoubleVector temp2 = NMathFunctions.Arg(myBuffer1);
                            DoubleVector temp22;
                            unwrap_dj(temp2, out temp22, PI);
                            temp22 = temp22 * myWindow;
                            // The output angle is the angle of in[k1], so only the magnitude is
                            // smoothed.
                            double sum2 = NMathFunctions.Arg(myInBuffer[k1]);
                            myOutBuffer[k1] = FloatComplex.FromPolar(Convert.ToSingle(sum1), Convert.ToSingle(sum2));
                            k1++;
                            nDataPts++;
                            myBuffer.RemoveAt(0);
                        }
                    }
                    // +++++++++++++++++++++++++++++++ side case +++++++++++++++++++++++++++++
                    if (myStop == (nPts - 1))
                    {
                        int k2 = 1;
                        // The passes run from k = endHalfWin2 to nPts - 1, each appending the next
                        // point back from the end.
                        for (int k = endHalfWin2; k < nPts; k++)
                        {
                            myBuffer.Add(myInBuffer[nPts - 1 - k2]);
                            k2++;
                            displayStop = k1;
                            DoubleComplexVector myBuffer1 = new DoubleComplexVector(nWindow);
                            for (int j = 0; j < nWindow; j++)
                            {
                                myBuffer1[j] = (DoubleComplex)myBuffer[j];
                            }
                            DoubleVector temp1 = NMathFunctions.Abs(myBuffer1);
                            temp1 = temp1 * myWindow;
                            double sum1 = NMathFunctions.Sum(temp1);
                            DoubleVector temp2 = NMathFunctions.Arg(myBuffer1);
                            DoubleVector temp22;
                            unwrap_dj(temp2, out temp22, PI);
                            temp22 = temp22 * myWindow;
                            // In the tail too, the output angle is the angle of in[k1], so k1 must
                            // stay below the input count.
                            double sum2 = NMathFunctions.Arg(myInBuffer[k1]);
                            myOutBuffer[k1] = FloatComplex.FromPolar(Convert.ToSingle(sum1), Convert.ToSingle(sum2));
                            k1++;
                            nDataPts++;
                            myBuffer.RemoveAt(0);
                        }
                        displayStop = myStop;
                    }
                    // +++++++++++++++++++++++++++++++ side case +++++++++++++++++++++++++++++

                    if (nDataPts == 0 && displayStart > 0)
                    {
                        displayStart = displayStart - 1;
                        displayStop = displayStop - 1;
                    }
                }
            } // try
            catch
            {
                throw new CalException("BaseCal.comPerformSmoothing: Problem in cal class");
            }
        }

        /// <summary>
        /// Returns smoothing weights for a window of myPts points, looked up in m_HashTable under
        /// "SMOOTHING_" followed by the length, so each length is computed once while the cache
        /// holds it. A hit casts the stored object back to DoubleVector.
        /// </summary>
        private DoubleVector getSmoothingWindow(int myPts)
        {
            try
            {
                string s = "SMOOTHING_" + myPts.ToString();
                DoubleVector myTempWindow;
                if (m_HashTable.ContainsKey(s))
                {
                    myTempWindow = (DoubleVector)m_HashTable[s];
                }
                else
                {

                    // On a miss, the weights are computed by myTD.calcNormalizedWindow with shape
                    // MED38243 and passed to NewDataIn under the same key.
                    myTempWindow = myTD.calcNormalizedWindow(myPts, MTEnum.TDWindowShapeEnum.MED38243);
                    this.NewDataIn(s, ref myTempWindow);
                }
                return myTempWindow;
            }
            catch
            {
                // Any lookup or calculation failure becomes a CalException.
                throw new CalException("BaseCal.getSmoothingWindow: Problem in cal class");
            }
        }

        /// <summary>
        /// Sends the chosen responses to PerformFlexCorrection_2 when NPorts is 2 and to
        /// PerformFlexCorrection_4 for every other port count.
        /// </summary>
        public void PerformFlexCorrection(IDictionary<MTEnum.ResponseEnum, bool> myFlexCalSelection)
        {
            if (this.NPorts == 2)
            {
                PerformFlexCorrection_2(myFlexCalSelection);
            }
            else
            {
                PerformFlexCorrection_4(myFlexCalSelection);
            }
        }
    }
}
