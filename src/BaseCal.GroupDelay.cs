/*
 * Computes group delay from complex sweep data by fitting a least-squares line to unwrapped phase
 * against frequency over a sliding window, and routes trace smoothing to the smoothing routines.
 * The comPerformGD variants take the sweep in chunks myStart..myStop: myBuffer carries window
 * samples between calls, displayStart and displayStop report the output range written, and
 * per-trace arrays (GDStartFlag, the saved sums, myPhaseBuffer) hold state, so results assume each
 * chunk of a trace continues where the last one ended. Near the start the window grows from half
 * size to nWindow, and the chunk ending at the last point fills the tail with shrinking windows or
 * copies. The PerformSmoothing overloads read smoothing settings from channelAccessPoint and
 * delegate to comPerformSmoothing or comPerformSmoothingGD. comPerformGDSimple works in place with
 * a fixed window and pads both ends with the nearest result.
 */
using System;
using System.Collections.Generic;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;

namespace Rendalor.Calibration   {
    public partial class BaseCal {

        /// <summary>
        /// Group delay for samples myStart..myStop inclusive, with phase taken from each buffered
        /// sample by NMathFunctions.Arg, unwrapped by unwrap_dj and scaled to degrees. Here the
        /// oldest sample leaves myBuffer as soon as the target size reaches nWindow, so no fit
        /// covers 0..nWindow-1; with nWindow 6 the fits cover 0..2, 0..3, 0..4, then 1..6, 2..7 and
        /// so on.
        /// </summary>
        public void comPerformGD_old(List<double> gdfreq, List<FloatComplex> myInBuffer, List<FloatComplex> myOutBuffer, List<FloatComplex> myBuffer, int nWindow,
            ref int displayStart, ref int displayStop, int myStart, int myStop, int nPts, int myTrace)
        {
            // Any exception in the body, such as an index past the end of a list, is replaced by a
            // CalException with a fixed message.
            try
            {

                // A single-point chunk is handed to comPerformGD_1pt, whose output and display
                // range are returned as they are.
                if (myStart == myStop)  // calling version for 1 pt, this is used in Gating
                {
                    comPerformGD_1pt(gdfreq, myInBuffer, myOutBuffer, myBuffer, nWindow, ref displayStart, ref displayStop, myStart, myStop, nPts, myTrace);
                    return;
                }

                // A chunk starting at sample 0 begins a new sweep, so any pending restart request
                // for this trace is cleared.
                if (myStart == 0)
                    GDStartFlag[myTrace] = false;

                double pi = Math.PI;
                int halfNWindow = nWindow / 2;
                double myVal;
                int count = 0;
                int nHalfWindow;

                if(nWindow == 2)
                    nHalfWindow = 1;
                else
                    nHalfWindow = (int)Math.Floor((double)nWindow / 2);        // nWindow is even thus we can simpley divide by 2


                if(myStart == 0 && myStop == myStart)
                {   
                    GDStartFlag[myTrace] = true;
                    displayStart = 0;
                    displayStop = 0;
                }
                else if (nWindow > 1)     // GD implementation
                {

                    int nBuffer;
                    // The window restarts when the chunk starts the sweep, when the caller's
                    // display start equals this chunk's start, or when a restart is flagged; a set
                    // flag also moves myStart back to 0, and the restart empties myBuffer and
                    // targets half a window, at least 2 points.
                    if (displayStart == myStart || myStart == 0 || GDStartFlag[myTrace]) 
                    {
                        if(GDStartFlag[myTrace])
                            myStart = 0;

                        GDStartFlag[myTrace] = false;

                        myBuffer.Clear();

                        displayStart = myStart;
                        displayStop = myStart;

                        nBuffer = halfNWindow;
                        if (nBuffer < 2)
                            nBuffer = 2; // Linear regression needs at least 2 pts
                    }
                    else
                    {
                        // Continuing a sweep: if myBuffer holds at least half a window, the target
                        // is one more than its count, so the next sample added triggers a fit at
                        // once. Example: nWindow 6 with 5 buffered samples gives a target of 6.
                        if (myBuffer.Count >= halfNWindow)
                            nBuffer = myBuffer.Count +1;
                        else
                        {
                            nBuffer = halfNWindow;
                            if (nBuffer < 2)
                                nBuffer = 2; // Linear regression needs at least 2 pts
                        }

                        // Output resumes just after the last written index, so this chunk's
                        // results follow the previous chunk's in myOutBuffer.
                        if (displayStart == 0 && myStart == halfNWindow + 1)
                        {
                            displayStart = displayStop + 1;
                        }
                        else if (displayStop > displayStart)
                            displayStart = displayStop + 1;

                    }

                    // Outputs are left-aligned: each fit lands at displayStart plus the number of
                    // fits made so far in this chunk.
                    int arrayIndex = displayStart;

                    for (int i1 = myStart; i1 <= myStop; i1++)
                    {
                        // The count check caps myBuffer at nWindow samples.
                        if (myBuffer.Count < nWindow)    // Add in Additional Points at the start
                            myBuffer.Add(myInBuffer[i1]);

                        // A fit runs only when the buffer count equals the current target nBuffer,
                        // which grows by one after each fit until it reaches nWindow.
                        if (myBuffer.Count == nBuffer)
                        {
                            displayStop = arrayIndex;

                            // The vectors are sized nWindow but only the first nBuffer entries are
                            // filled and summed.
                            DoubleVector phase = new DoubleVector(nWindow);
                            DoubleVector fmy = new DoubleVector(nWindow);
                            DoubleVector ldp = new DoubleVector(nWindow);

                            for (int i = 0; i < nBuffer; i++)
                                phase[i] = NMathFunctions.Arg(myBuffer[i]);

                            // tmp is the sweep index matching the oldest buffered sample, used to
                            // pick frequencies; with i1 8 and nBuffer 6 it is 3, covering 3..8.
                            int tmp = (i1) - (nBuffer) + 1;

                            for (int i = 0; i < nBuffer; i++)
                                fmy[i] = gdfreq[tmp + i];

                            // The unwrap_dj result is multiplied by 180/π, the radian-to-degree
                            // factor, before fitting.
                            unwrap_dj(phase, out ldp, pi);
                            ldp = ldp * 180d / Math.PI;

                            // Ordinary least squares with x the frequency and y the phase: slope =
                            // (n·Σxy − Σx·Σy) / (n·Σx² − (Σx)²). If every frequency in the window
                            // is equal, det is 0 and the double division gives infinity or NaN
                            // rather than an exception.
                            double sx2 = 0, sxy = 0, sx = 0, sy = 0;

                            for (int k = 0; k < nBuffer; k++)
                            {
                                sx += fmy[k];
                                sy += ldp[k];
                                sx2 += (fmy[k] * fmy[k]);
                                sxy += fmy[k] * ldp[k];
                            }

                            double det = nBuffer * sx2 - sx * sx;

                            double offset = (sx2 * sy - sx * sxy) / det;
                            double slope = (nBuffer * sxy - sx * sy) / det;

                            // Negating the slope and dividing by 360 turns degrees per frequency
                            // unit into delay; with gdfreq in hertz, a slope of −3.6e-6 degrees
                            // per Hz gives 1e-8 s.
                            myVal = -slope / 360.0;

                            // The index check keeps writes inside nPts even if arrayIndex runs
                            // past the sweep.
                            if(arrayIndex < nPts)
                                myOutBuffer[arrayIndex] = new FloatComplex(myVal, 0);

                            arrayIndex++;
                            count++;

                            // Widening the target after each fit lets the first outputs come from
                            // smaller windows that all start at sample 0.
                            if(nBuffer < nWindow)
                                nBuffer++;

                            if (nBuffer == nWindow)
                                myBuffer.RemoveAt(0);
                        }
                    }

                    // Only the chunk ending at the last sweep point fills the tail slots that
                    // left-aligned full windows cannot reach.
                    if (myStop == nPts-1)
                    {

                        int index = arrayIndex;

                        // Tail windows start at nWindow-1 samples and shrink by one per fit, down
                        // to 2 samples.
                        nBuffer = nWindow - 1;

                        // For nWindow of 2 or less no smaller window can be fitted, so each
                        // remaining slot up to myStop repeats the result before it. Example:
                        // arrayIndex 9 and myStop 9 copy index 8 into 9.
                        if (nBuffer < 2)
                        {
                            for (int i = index; i <= myStop; i++)
                            {
                                if (i > 0)
                                    myOutBuffer[i] = myOutBuffer[i - 1];
                                displayStop = i;
                                count++;
                            }
                        }
                        else
                        {

                            for (int i1 = index; i1 < myStop; i1++)
                            {

                                if (myBuffer.Count == nBuffer)
                                {
                                    displayStop = arrayIndex;

                                    DoubleVector phase = new DoubleVector(nWindow);
                                    DoubleVector fmy = new DoubleVector(nWindow);
                                    DoubleVector ldp = new DoubleVector(nWindow);

                                    for (int i = 0; i < nBuffer; i++)
                                        phase[i] = NMathFunctions.Arg(myBuffer[i]);

                                    // Tail frequencies are taken from myStop - nBuffer onward,
                                    // anchored to the sweep end, while phases come from the
                                    // buffered samples.
                                    int tmp = myStop - nBuffer;

                                    for (int i = 0; i < nBuffer; i++)
                                        fmy[i] = gdfreq[tmp + i];

                                    unwrap_dj(phase, out ldp, pi);
                                    ldp *= 180d / Math.PI;

                                    double sx2 = 0, sxy = 0, sx = 0, sy = 0;

                                    for (int k = 0; k < nBuffer; k++)
                                    {
                                        sx += fmy[k];
                                        sy += ldp[k];
                                        sx2 += (fmy[k] * fmy[k]);
                                        sxy += fmy[k] * ldp[k];
                                    }

                                    double det = nBuffer * sx2 - sx * sx;

                                    double offset = (sx2 * sy - sx * sxy) / det;
                                    double slope = (nBuffer * sxy - sx * sy) / det;


                                    myVal = -slope / 360.0;

                                    if (arrayIndex < nPts)
                                        myOutBuffer[arrayIndex] = new FloatComplex(myVal, 0);

                                    arrayIndex++;
                                    count++;

                             
                                    // The buffer never drops below 2 samples; once at 2, later
                                    // passes fit the same two.
                                    if (myBuffer.Count > 2)
                                    {
                                        myBuffer.RemoveAt(0);
                                        nBuffer = myBuffer.Count;
                                    }
                                }
                            }

                            // The slot after the last fit copies its value, and displayStop is set
                            // to the sweep end so the whole tail is reported. Example: nWindow 6
                            // and nPts 10 in one chunk write 0..6 in the main loop, fit 5 then 4
                            // points into 7 and 8, and copy 8 into 9.
                            if (arrayIndex > 0)
                                myOutBuffer[arrayIndex] = myOutBuffer[arrayIndex - 1];

                            displayStop = myStop;
                        }
                    }

                    // When this chunk made no fit, both ends of the reported range move back by
                    // one.
                    if (count == 0 && displayStart > 0)
                    {
                        displayStart--;
                        displayStop--;
                    }
                }
            }
            catch
            {
                throw new CalException("BaseCal.comPerformGD: Problem in cal class");
            }
        }

        /// <summary>
        /// Same chunked scheme, but phase is unwrapped once over the whole stored sweep, and
        /// running sums for the line fit are kept per trace in Sx_saved, Sy_saved, Sxx_saved,
        /// Sxy_saved, lastfreq and lastphase so a sliding window is updated rather than summed
        /// again.
        /// </summary>
        public void comPerformGD(List<double> gdfreq, List<FloatComplex> myInBuffer, List<FloatComplex> myOutBuffer, List<FloatComplex> myBuffer, int nWindow,
            ref int displayStart, ref int displayStop, int myStart, int myStop, int nPts, int myTrace)
        {
            // Failures are rethrown as CalException as in the methods above.
            try
            {

                if (myStart == myStop)  // calling version for 1 pt, this is used in Gating
                {
                    comPerformGD_1pt(gdfreq, myInBuffer, myOutBuffer, myBuffer, nWindow, ref displayStart, ref displayStop, myStart, myStop, nPts, myTrace);
                    return;
                }

                // A chunk at sample 0 clears any restart request for the trace.
                if (myStart == 0)
                {
                    GDStartFlag[myTrace] = false;

                    // myPhaseBuffer[myTrace] holds this trace's sweep of samples across calls and
                    // is rebuilt from myInBuffer when missing or when its length differs from
                    // nPts.
                    if (myPhaseBuffer[myTrace] == null || myPhaseBuffer[myTrace].Count != nPts)
                        myPhaseBuffer[myTrace] = new List<FloatComplex>(myInBuffer);
                }
                else
                    if (myPhaseBuffer[myTrace] == null || myPhaseBuffer[myTrace].Count != nPts)
                        myPhaseBuffer[myTrace] = new List<FloatComplex>(myInBuffer);

                int numWindow = nWindow / 2;
                double gdVal;

                // Only this chunk's samples are copied into the stored sweep; samples from earlier
                // chunks stay in place for the unwrap below.
                copyInPhase(myInBuffer, myPhaseBuffer[myTrace], myStart, myStop);

                // Unwrap phase
                List<double> clean_phase = new List<double>(myInBuffer.Count);
                // clean_phase is recomputed from all stored samples on every call and is indexed
                // by absolute sample number in the fits below.
                unwrap_dj_fast(myPhaseBuffer[myTrace], clean_phase);


                int count = 0;
                int nHalfWindow;

                if (nWindow == 2)
                    nHalfWindow = 1;
                else
                    nHalfWindow = (int)Math.Floor((double)nWindow / 2);        // nWindow is even thus we can simpley divide by 2


                if (myStart == 0 && myStop == myStart)
                {
                    GDStartFlag[myTrace] = true;
                    displayStart = 0;
                    displayStop = 0;
                }
                else if (nWindow > 1)     // GD implementation
                {
                    int windowSize;

                    // Restart conditions and target sizes match comPerformGD_old.
                    if (displayStart == myStart || myStart == 0 || GDStartFlag[myTrace])
                    {
                        if (GDStartFlag[myTrace])
                            myStart = 0;

                        GDStartFlag[myTrace] = false;

                        myBuffer.Clear();

                        displayStart = myStart;
                        displayStop = myStart;

                        windowSize = numWindow;
                        if (windowSize < 2)
                            windowSize = 2; // Linear regression needs at least 2 pts
                    }
                    else
                    {
                        if (myBuffer.Count >= numWindow)
                            windowSize = myBuffer.Count + 1;
                        else
                        {
                            windowSize = numWindow;
                            if (windowSize < 2)
                                windowSize = 2; // Linear regression needs at least 2 pts
                        }

                        // Output resumes just after the last written index.
                        if (displayStart == 0 && myStart == numWindow + 1)
                        {
                            displayStart = displayStop + 1;
                        }
                        else if (displayStop > displayStart)
                            displayStart = displayStop + 1;

                    }

                    int arrayIndex = displayStart;

                    for (int i1pt = myStart; i1pt <= myStop; i1pt++)
                    {
                        if (myBuffer.Count < nWindow)    // Add in Additional Points at the start
                            myBuffer.Add(myInBuffer[i1pt]);

                        if (myBuffer.Count == windowSize)
                        {
                            displayStop = arrayIndex;

                            // tmp is the sweep index of the window's first sample; while the
                            // window is still growing it stays 0, because windowSize rises along
                            // with i1pt.
                            int tmp = (i1pt) - (windowSize) + 1;
                            double sx2 = 0, sxy = 0, sx = 0, sy = 0;

                            // Windows starting at sample 0 or 1 are summed in full and seed the
                            // saved sums; later windows slide by one, so the saved sums lose the
                            // previous first point and gain the new last point. Example: sums over
                            // 1..6 are saved with lastfreq = gdfreq[1]; for 2..7, sx = saved sx −
                            // gdfreq[1] + gdfreq[7]. This holds only if the previous fit on this
                            // trace was the same-size window one sample earlier.
                            if (tmp <= 1)
                            {
                                for (int k = 0; k < windowSize; k++)
                                {
                                    double fmyK = gdfreq[tmp + k];
                                    sx += fmyK;
                                    sy += clean_phase[tmp + k];
                                    sx2 += (fmyK * fmyK);
                                    sxy += fmyK * clean_phase[tmp + k];
                                }
                                Sx_saved[myTrace] = sx;
                                Sy_saved[myTrace] = sy;
                                Sxx_saved[myTrace] = sx2;
                                Sxy_saved[myTrace] = sxy;
                                // lastfreq and lastphase record this window's first point, the one
                                // the next slide removes.
                                lastfreq[myTrace] = gdfreq[tmp];
                                lastphase[myTrace] = clean_phase[tmp];
                            }
                            else
                            {
                                double fmyK = gdfreq[tmp + windowSize - 1];
                                double clean_phaseK = clean_phase[tmp + windowSize - 1];
                                sx = Sx_saved[myTrace] - lastfreq[myTrace] + fmyK;
                                sy = Sy_saved[myTrace] - lastphase[myTrace] + clean_phaseK;
                                sx2 = Sxx_saved[myTrace] - lastfreq[myTrace] * lastfreq[myTrace] + fmyK * fmyK;
                                sxy = Sxy_saved[myTrace] - lastfreq[myTrace] * lastphase[myTrace] + fmyK * clean_phaseK;
                                Sx_saved[myTrace] = sx;
                                Sy_saved[myTrace] = sy;
                                Sxx_saved[myTrace] = sx2;
                                Sxy_saved[myTrace] = sxy;
                                lastfreq[myTrace] = gdfreq[tmp];
                                lastphase[myTrace] = clean_phase[tmp];
                            }

                            // Only the slope is needed here; det is 0 when all frequencies in the
                            // window are equal.
                            double det = windowSize * sx2 - sx * sx;

                            double slope = (windowSize * sxy - sx * sy) / det;

                            // Same −slope/360 conversion as comPerformGD_old.
                            gdVal = -slope / 360.0;

                            if (arrayIndex < nPts)
                                myOutBuffer[arrayIndex] = new FloatComplex(gdVal, 0);

                            arrayIndex++;
                            count++;

                            if (windowSize < nWindow)
                                windowSize++;

                            // The oldest sample is dropped only once the buffer actually holds
                            // nWindow samples, so the window 0..nWindow-1 gets its own fit.
                            // Example with nWindow 6: fits cover 0..2, 0..3, 0..4, 0..5, then
                            // 1..6, 2..7.
                            if (windowSize == nWindow && myBuffer.Count == nWindow)
                                myBuffer.RemoveAt(0);
                        }
                    }

                    if (myStop == nPts - 1)
                    {

                        // Example: nWindow 6 and nPts 10 in one chunk write 0..7 in the main loop;
                        // the tail fits 5 points into index 8, then index 9 copies index 8.
                        int index = arrayIndex;

                        windowSize = nWindow - 1;

                        if (windowSize < 2)
                        {
                            for (int i = index; i <= myStop; i++)
                            {
                                if (i > 0)
                                    myOutBuffer[i] = myOutBuffer[i - 1];
                                displayStop = i;
                                count++;
                            }
                        }
                        else
                        {
                            for (int i1 = index; i1 < myStop; i1++)
                            {
                                if (myBuffer.Count == windowSize)
                                {
                                    displayStop = arrayIndex;

                                    // Tail windows read gdfreq and clean_phase from myStop -
                                    // windowSize onward and are summed in full, since their size
                                    // changes each step and the saved sums no longer apply.
                                    int tmp = myStop - windowSize;
                                    double sx2 = 0, sxy = 0, sx = 0, sy = 0;

                                    for (int k = 0; k < windowSize; k++)
                                    {
                                        double fmyK = gdfreq[tmp + k];
                                        sx += fmyK;
                                        sy += clean_phase[tmp + k];
                                        sx2 += (fmyK * fmyK);
                                        sxy += fmyK * clean_phase[tmp + k];
                                    }

                                    double det = windowSize * sx2 - sx * sx;

                                    double slope = (windowSize * sxy - sx * sy) / det;


                                    gdVal = -slope / 360.0;

                                    if (arrayIndex < nPts)
                                        myOutBuffer[arrayIndex] = new FloatComplex(gdVal, 0);

                                    arrayIndex++;
                                    count++;

                                    // The buffer is kept at 2 or more samples so each tail fit has
                                    // at least two points.
                                    if (myBuffer.Count > 2)
                                    {
                                        myBuffer.RemoveAt(0);
                                        windowSize = myBuffer.Count;
                                    }
                                }
                            }

                            if (arrayIndex > 0)
                                myOutBuffer[arrayIndex] = myOutBuffer[arrayIndex - 1];

                            displayStop = myStop;
                        }
                    }

                    // With no fit in this chunk, both ends of the reported range move back by one.
                    if (count == 0 && displayStart > 0)
                    {
                        displayStart--;
                        displayStop--;
                    }
                }
            }
            catch
            {
                throw new CalException("BaseCal.comPerformGD: Problem in cal class");
            }
        }

        /// <summary>
        /// Copies samples myStart..myStop inclusive into the same positions of the stored sweep;
        /// both lists need at least myStop + 1 entries.
        /// </summary>
        private void copyInPhase(List<FloatComplex> myInBuffer, List<FloatComplex> myPhaseBuffer, int myStart, int myStop)
        {
            for (int i = myStart; i <= myStop; i++)
                myPhaseBuffer[i] = myInBuffer[i];
        }

        /// <summary>
        /// Same chunked scheme as comPerformGD_old, but each fit unwraps only the buffered window
        /// through unwrap_dj_fast into ldp, which is reused between fits, and every window is
        /// summed in full with no saved sums or stored sweep.
        /// </summary>
        public void comPerformGD_Base(List<double> gdfreq, List<FloatComplex> myInBuffer, List<FloatComplex> myOutBuffer, List<FloatComplex> myBuffer, int nWindow,
            ref int displayStart, ref int displayStop, int myStart, int myStop, int nPts, int myTrace)
        {
            try
            {

                if (myStart == myStop)  // calling version for 1 pt, this is used in Gating
                {
                    comPerformGD_1pt(gdfreq, myInBuffer, myOutBuffer, myBuffer, nWindow, ref displayStart, ref displayStop, myStart, myStop, nPts, myTrace);
                    return;
                }

                if (myStart == 0)
                    GDStartFlag[myTrace] = false;

                int numWindow = nWindow / 2;
                double gdVal;
                int count = 0;
                int nHalfWindow;

                if (nWindow == 2)
                    nHalfWindow = 1;
                else
                    nHalfWindow = (int)Math.Floor((double)nWindow / 2);        // nWindow is even thus we can simpley divide by 2


                if (myStart == 0 && myStop == myStart)
                {
                    GDStartFlag[myTrace] = true;
                    displayStart = 0;
                    displayStop = 0;
                }
                else if (nWindow > 1)     // GD implementation
                {
                    int windowSize;

                    // Restart conditions and target sizes match comPerformGD_old.
                    if (displayStart == myStart || myStart == 0 || GDStartFlag[myTrace])
                    {
                        if (GDStartFlag[myTrace])
                            myStart = 0;

                        GDStartFlag[myTrace] = false;

                        myBuffer.Clear();

                        displayStart = myStart;
                        displayStop = myStart;

                        windowSize = numWindow;
                        if (windowSize < 2)
                            windowSize = 2; // Linear regression needs at least 2 pts
                    }
                    else
                    {
                        if (myBuffer.Count >= numWindow)
                            windowSize = myBuffer.Count + 1;
                        else
                        {
                            windowSize = numWindow;
                            if (windowSize < 2)
                                windowSize = 2; // Linear regression needs at least 2 pts
                        }

                        if (displayStart == 0 && myStart == numWindow + 1)
                        {
                            displayStart = displayStop + 1;
                        }
                        else if (displayStop > displayStart)
                            displayStart = displayStop + 1;

                    }

                    int arrayIndex = displayStart;
                    // ldp is allocated once per call and refilled by unwrap_dj_fast for every
                    // window.
                    List<double> ldp = new List<double>(nWindow);

                    for (int i1pt = myStart; i1pt <= myStop; i1pt++)
                    {
                        if (myBuffer.Count < nWindow)    // Add in Additional Points at the start
                            myBuffer.Add(myInBuffer[i1pt]);

                        if (myBuffer.Count == windowSize)
                        {
                            displayStop = arrayIndex;

                            int tmp = (i1pt) - (windowSize) + 1;
                            // ldp[k] is paired with gdfreq[tmp + k], the frequency of the kth
                            // buffered sample.
                            unwrap_dj_fast(myBuffer, ldp);

                            double sx2 = 0, sxy = 0, sx = 0, sy = 0;
                            double fmyK;

                            for (int k = 0; k < windowSize; k++)
                            {
                                fmyK = gdfreq[tmp + k];
                                sx += fmyK;
                                sy += ldp[k];
                                sx2 += (fmyK * fmyK);
                                sxy += fmyK * ldp[k];
                            }

                            double det = windowSize * sx2 - sx * sx;

                            // −slope/360 gives the delay as in comPerformGD_old.
                            double slope = (windowSize * sxy - sx * sy) / det;

                            gdVal = -slope / 360.0;

                            if (arrayIndex < nPts)
                                myOutBuffer[arrayIndex] = new FloatComplex(gdVal, 0);

                            arrayIndex++;
                            count++;

                            if (windowSize < nWindow)
                                windowSize++;

                            // As in comPerformGD_old, the oldest sample is dropped as soon as the
                            // target reaches nWindow, so the window 0..nWindow-1 is never fitted.
                            if (windowSize == nWindow)
                                myBuffer.RemoveAt(0);
                        }
                    }

                    if (myStop == nPts - 1)
                    {

                        int index = arrayIndex;

                        // Tail windows shrink from nWindow-1 samples, down to 2.
                        windowSize = nWindow - 1;

                        if (windowSize < 2)
                        {
                            for (int i = index; i <= myStop; i++)
                            {
                                if (i > 0)
                                    myOutBuffer[i] = myOutBuffer[i - 1];
                                displayStop = i;
                                count++;
                            }
                        }
                        else
                        {

                            for (int i1 = index; i1 < myStop; i1++)
                            {

                                if (myBuffer.Count == windowSize)
                                {
                                    displayStop = arrayIndex;

                                    int tmp = myStop - windowSize;
                                    // Each tail window is unwrapped afresh from the current buffer
                                    // before summing.
                                    unwrap_dj_fast(myBuffer, ldp);

                                    double sx2 = 0, sxy = 0, sx = 0, sy = 0;
                                    double fmyK;

                                    for (int k = 0; k < windowSize; k++)
                                    {
                                        fmyK = gdfreq[tmp + k];
                                        sx += fmyK;
                                        sy += ldp[k];
                                        sx2 += (fmyK * fmyK);
                                        sxy += fmyK * ldp[k];
                                    }

                                    double det = windowSize * sx2 - sx * sx;

                                    double slope = (windowSize * sxy - sx * sy) / det;


                                    gdVal = -slope / 360.0;

                                    if (arrayIndex < nPts)
                                        myOutBuffer[arrayIndex] = new FloatComplex(gdVal, 0);

                                    arrayIndex++;
                                    count++;


                                    if (myBuffer.Count > 2)
                                    {
                                        myBuffer.RemoveAt(0);
                                        windowSize = myBuffer.Count;
                                    }
                                }
                            }

                            // The slot after the last tail fit copies its value and the range is
                            // extended to the sweep end.
                            if (arrayIndex > 0)
                                myOutBuffer[arrayIndex] = myOutBuffer[arrayIndex - 1];

                            displayStop = myStop;
                        }
                    }

                    if (count == 0 && displayStart > 0)
                    {
                        displayStart--;
                        displayStop--;
                    }
                }
            }
            catch
            {
                throw new CalException("BaseCal.comPerformGD: Problem in cal class");
            }
        }

        /// <summary>
        /// Smooths myInBuffer into myOutBuffer using this trace's smoothing point count and its
        /// persistent smoothing buffer from the trace collection, with nPts from the application
        /// point count; any failure becomes a CalException.
        /// </summary>
        public void PerformSmoothing(int myTrace, ref int displayStart, ref int displayStop, int myStart, int myStop,
            List<FloatComplex> myInBuffer, List<FloatComplex> myOutBuffer)
        {
            try
            {
                int nPts = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
                int smoothPts = channelAccessPoint.TraceCollection[myTrace].Smoothing.SmoothingPoints;
                List<FloatComplex> myBuffer = channelAccessPoint.TraceCollection[myTrace].Smoothing.SmoothingBuffer;
                List<double> myFreqList = channelAccessPoint.FrequencyList;

                comPerformSmoothing(myInBuffer, myOutBuffer, myBuffer, smoothPts, ref displayStart, ref displayStop, myStart, myStop, nPts, myTrace);
            }
            catch
            {
                throw new CalException("BaseCal.PerformGroupDelay: Problem in cal class");
            }
        }

        /// <summary>
        /// As the overload above, except that GDFlag true selects comPerformSmoothingGD instead of
        /// comPerformSmoothing.
        /// </summary>
        public void PerformSmoothing(int myTrace, ref int displayStart, ref int displayStop, int myStart, int myStop,
            List<FloatComplex> myInBuffer, List<FloatComplex> myOutBuffer, bool GDFlag)
        {
            try
            {
                int nPts = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
                int smoothPts = channelAccessPoint.TraceCollection[myTrace].Smoothing.SmoothingPoints;
                List<FloatComplex> myBuffer = channelAccessPoint.TraceCollection[myTrace].Smoothing.SmoothingBuffer;
                List<double> myFreqList = channelAccessPoint.FrequencyList;

                if(GDFlag)
                    comPerformSmoothingGD(myInBuffer, myOutBuffer, myBuffer, smoothPts, ref displayStart, ref displayStop, myStart, myStop, nPts, myTrace);
                else
                    comPerformSmoothing(myInBuffer, myOutBuffer, myBuffer, smoothPts, ref displayStart, ref displayStop, myStart, myStop, nPts, myTrace);
            }
            catch
            {
                throw new CalException("BaseCal.PerformGroupDelay: Problem in cal class");
            }
        }

        /// <summary>
        /// Smooths the trace's InOutData in place: the smoothing call reads InOutData and writes a
        /// separate copy, so input samples stay unchanged while it runs, and then only
        /// displayStart..displayStop is copied back.
        /// </summary>
        public void PerformSmoothing(int myTrace, ref int displayStart, ref int displayStop, int myStart, int myStop)
        {
            try
            {
                List<FloatComplex> myInOut = channelAccessPoint.TraceCollection[myTrace].InOutData;
                int nPts = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
                int smoothPts = channelAccessPoint.TraceCollection[myTrace].Smoothing.SmoothingPoints;
                List<FloatComplex> myBuffer = channelAccessPoint.TraceCollection[myTrace].Smoothing.SmoothingBuffer;
                List<FloatComplex> myOutBuffer = new List<FloatComplex>(myInOut);

                comPerformSmoothing(myInOut, myOutBuffer, myBuffer, smoothPts, ref displayStart, ref displayStop, myStart, myStop, nPts, myTrace);
                // displayStart and displayStop are the values updated through ref by the smoothing
                // call, so points outside that range keep their old values.
                for (int i = displayStart; i <= displayStop; i++)
                    myInOut[i] = myOutBuffer[i];
            }
            catch
            {
                throw new CalException("BaseCal.PerformSmoothing: Problem in cal class");
            }
        }

        /// <summary>
        /// Same in-place path, with GDFlag true selecting comPerformSmoothingGD.
        /// </summary>
        public void PerformSmoothing(int myTrace, ref int displayStart, ref int displayStop, int myStart, int myStop, bool GDFlag)
        {
            try
            {
                List<FloatComplex> myInOut = channelAccessPoint.TraceCollection[myTrace].InOutData;
                int nPts = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
                int smoothPts = channelAccessPoint.TraceCollection[myTrace].Smoothing.SmoothingPoints;
                List<FloatComplex> myBuffer = channelAccessPoint.TraceCollection[myTrace].Smoothing.SmoothingBuffer;
                List<FloatComplex> myOutBuffer = new List<FloatComplex>(myInOut);

                if (GDFlag)
                    comPerformSmoothingGD(myInOut, myOutBuffer, myBuffer, smoothPts, ref displayStart, ref displayStop, myStart, myStop, nPts, myTrace);
                else
                    comPerformSmoothing(myInOut, myOutBuffer, myBuffer, smoothPts, ref displayStart, ref displayStop, myStart, myStop, nPts, myTrace);

                for (int i = displayStart; i <= displayStop; i++)
                    myInOut[i] = myOutBuffer[i];
            }
            catch
            {
                throw new CalException("BaseCal.PerformSmoothing: Problem in cal class");
            }
        }

        /// <summary>
        /// Group delay computed in place over myInOut with a fixed window of nWindow samples; only
        /// full windows are fitted, using unwrap_dj, the degree scaling and the −slope/360
        /// conversion of comPerformGD_old. Each result is stored half a window past its window's
        /// first sample, and the first and last half-windows of the sweep are padded with the
        /// nearest result. No per-trace state is used beyond myBuffer.
        /// </summary>
        public void comPerformGDSimple(List<double> gdfreq, List<FloatComplex> myInOut, List<FloatComplex> myBuffer, int nWindow, ref int displayStart, ref int displayStop,
            int myStart, int myStop, int nPts)
        {
            try
            {

                double pi = Math.PI;
                int nHalfWindow = nWindow / 2;
                double myVal;

                int count;
                if(nWindow == 2)
                    count = 1;
                else
                    count = (int)Math.Floor((double)nWindow / 2);        // nWindow is even thus we can simpley divide by 2

                // remainingPts marks the first of the last count slots, which are padded after the
                // final chunk.
                int remainingPts = nPts - count;

                if (nWindow > 1)     // GD implementation
                {
                    if (displayStart == myStart || myStart == 0)
                    {
                        myBuffer.Clear();

                        displayStart = myStart;

                        // The first result goes at index count, half a window in. Example: nWindow
                        // 4 puts the fit of samples 0..3 at index 2.
                        if (myStart < count)
                            displayStart = count;

                        displayStop = myStart;
                    }
                    else if(displayStop > displayStart)
                        displayStart = displayStop + 1;

                    int arrayIndex = displayStart;

                    for(int i1=myStart; i1<=myStop; i1++)
                    {
                        // One sample is appended per step and one removed after each fit, so once
                        // the first window fills a fit runs for every new sample. Starting at
                        // sample 0, results land at i1 − nWindow + 1 + count, never past i1, so
                        // in-place writes don't touch samples not yet read.
                        myBuffer.Add(myInOut[i1]);

                        if (myBuffer.Count == nWindow)
                        {
                            displayStop = arrayIndex;

                            DoubleVector phase = new DoubleVector(nWindow);
                            DoubleVector ldp = new DoubleVector(nWindow);

                            for (int i = 0; i < nWindow; i++)
                                phase[i] = NMathFunctions.Arg(myBuffer[i]);

                            unwrap_dj(phase, out ldp, pi);
                            ldp*= 180d / Math.PI;

                            double sx2 = 0, sxy = 0, sx = 0, sy = 0;

                            // tmp is the sweep index of the window's first sample, used to pick
                            // the matching frequencies.
                            int tmp = i1 - nWindow + 1;

                            for (int k = 0; k < nWindow; k++)
                            {
                                sx += gdfreq[tmp + k];
                                sy += ldp[k];
                                sx2 += (gdfreq[tmp + k] * gdfreq[tmp + k]);
                                sxy += gdfreq[tmp + k] * ldp[k];
                            }

                            double det = nWindow * sx2 - sx * sx;

                            double offset = (sx2 * sy - sx * sxy) / det;
                            double slope = (nWindow * sxy - sx * sy) / det;

                            myVal = -slope / 360.0;

                            myInOut[arrayIndex] = new FloatComplex(myVal, 0);

                            // When the first result lands at index nHalfWindow, the slots before
                            // it get the same value and displayStart moves back to 0 so that
                            // padding is reported.
                            if (arrayIndex == nHalfWindow)
                            {
                                for (int i = 0; i < nHalfWindow; i++)
                                    myInOut[i] = new FloatComplex(myVal, 0);

                                displayStart = 0;
                            }

                            arrayIndex++;

                            myBuffer.RemoveAt(0);

                        }
                    }

                    // After the last sample, the last written result is repeated into the final
                    // count slots. Example: nWindow 4 and nPts 10 write fits at 2..8, then copy
                    // index 8 into 8 and 9.
                    if (myStop == nPts - 1)
                    {
                        myVal = myInOut[arrayIndex - 1].Real;

                        for (int i = remainingPts; i < nPts; i++)
                            myInOut[i] = new FloatComplex(myVal, 0);

                        displayStop = myStop;
                    }
                }
            }
            catch
            {
                throw new CalException("BaseCal.comPerformGDSimple: Problem in cal class");
            }
        }
    }
}
