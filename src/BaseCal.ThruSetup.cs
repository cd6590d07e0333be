/*
 * Prepares calibration inputs for BaseCal. The two init_Quad methods fill the four selectors ETcc,
 * ETxc, ETcy and ETxy for a given error term. Thru ports with finished transmission measurements
 * are tracked in myThruPorts, and per-port calibration types and methods are recorded. DataIn
 * copies measured traces into existing named vectors in m_HashTable, and PerformReflResponseCal
 * then copies selected named vectors into OCX slots. checkTopShelf splits a frequency list into
 * points to replace and anchor points on either side, and interp_TopShelf overwrites the replaced
 * points of four S-parameter traces with values interpolated from those anchors.
 */
using System;
using System.Collections.Generic;
using AC_MiddleTierPublic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        /// <summary>
        /// Initialize Quadra LSB terms.
        /// </summary>
        /// <param name="termTemp"></param>
        protected void init_Quad_T1(MTEnum.ErrorTerms termTemp)
        {

            // All four selectors are zeroed first, so any error term the switch does not name
            // leaves them at 0 rather than holding values from the previous call. The switch has
            // no default branch.
            ETcc = 0;
            ETxc = 0;
            ETcy = 0;
            ETxy = 0;
            // Each case sets a fixed combination of literal indices and ET* field values. The ET*
            // fields are read at call time, so they must already hold their values before this
            // method runs.
            switch (termTemp)
            {
                case MTEnum.ErrorTerms.EL11:
                    ETcc = 17;
                    ETxc = 15;
                    ETcy = ET32;
                    ETxy = 9;
                    break;
                case MTEnum.ErrorTerms.EL22:
                    ETcc = 8;
                    ETxc = 9;
                    ETcy = ET23;
                    ETxy = 15;
                    break;
                case MTEnum.ErrorTerms.EL12:
                    ETcc = 8;
                    ETxc = 9;
                    ETcy = ET24;
                    ETxy = ET14;
                    break;
                case MTEnum.ErrorTerms.EL21:
                    ETcc = 17;
                    ETxc = ET23;
                    ETcy = ET31;
                    ETxy = 3;
                    break;
                case MTEnum.ErrorTerms.EL32:
                    ETcc = 2;
                    ETxc = 3;
                    ETcy = 15;
                    ETxy = ET23;
                    break;
                case MTEnum.ErrorTerms.EL31:
                    ETcc = 2;
                    ETxc = 3;
                    ETcy = ET14;
                    ETxy = ET24;
                    break;
                case MTEnum.ErrorTerms.EM21:
                    ETcc = 8;
                    ETxc = ET32;
                    ETcy = 3;
                    ETxy = ET31;
                    break;
                case MTEnum.ErrorTerms.ER12:
                    ETcc = 2;
                    ETxc = ET31;
                    ETcy = 9;
                    ETxy = ET32;
                    break;
                case MTEnum.ErrorTerms.ER31:
                    ETcc = 2;
                    ETxc = ET31;
                    ETcy = ET14;
                    ETxy = ET34;
                    break;
                case MTEnum.ErrorTerms.EM41:
                    ETcc = 8;
                    ETxc = ET42;
                    ETcy = 3;
                    ETxy = ET41;
                    break;
                case MTEnum.ErrorTerms.ER42:
                    ETcc = 2;
                    ETxc = ET41;
                    ETcy = 9;
                    ETxy = ET42;
                    break;
                case MTEnum.ErrorTerms.ER43:
                    ETcc = 2;
                    ETxc = ET41;
                    ETcy = 15;
                    ETxy = ET43;
                    break;
                // These three terms fall through to an empty branch and keep the zeros set above,
                // the same result as an error term with no case at all.
                case MTEnum.ErrorTerms.EL10:
                case MTEnum.ErrorTerms.EL11_2:
                case MTEnum.ErrorTerms.EL23:
                    break;
            }
        }

        /// <summary>
        /// Initialize Quadra USB terms.
        /// </summary>
        /// <param name="termTemp"></param>
        protected void init_Quad_T2(MTEnum.ErrorTerms termTemp)
        {
            // Same reset-then-select pattern as init_Quad_T1, but with different combinations per
            // error term. Callers pick T1 or T2 and must read the selectors before the other
            // method overwrites them.
            ETcc = 0;
            ETxc = 0;
            ETcy = 0;
            ETxy = 0;
            // Several cases here use ET44 where init_Quad_T1 uses a literal, so ET44 must be set
            // before this call.
            switch (termTemp)
            {
                case MTEnum.ErrorTerms.EL11:
                    ETcc = ET44;
                    ETxc = ET14;
                    ETcy = ET42;
                    ETxy = 9;
                    break;
                case MTEnum.ErrorTerms.EL22:
                    ETcc = ET44;
                    ETxc = ET14;
                    ETcy = ET43;
                    ETxy = 15;
                    break;
                case MTEnum.ErrorTerms.EL12:
                    ETcc = 17;
                    ETxc = 15;
                    ETcy = ET34;
                    ETxy = ET14;
                    break;
                case MTEnum.ErrorTerms.EL21:
                    ETcc = ET44;
                    ETxc = ET24;
                    ETcy = ET41;
                    ETxy = 3;
                    break;
                case MTEnum.ErrorTerms.EL32:
                    ETcc = ET44;
                    ETxc = ET24;
                    ETcy = ET43;
                    ETxy = ET23;
                    break;
                case MTEnum.ErrorTerms.EL31:
                    ETcc = 17;
                    ETxc = ET23;
                    ETcy = ET34;
                    ETxy = ET24;
                    break;    
                case MTEnum.ErrorTerms.EM21:
                    ETcc = ET44;
                    ETxc = ET34;
                    ETcy = ET41;
                    ETxy = ET31;
                    break;
                case MTEnum.ErrorTerms.ER12:
                    ETcc = ET44;
                    ETxc = ET34;
                    ETcy = ET42;
                    ETxy = ET32;
                    break;
                case MTEnum.ErrorTerms.ER31:
                    ETcc = 8;
                    ETxc = ET32;
                    ETcy = ET24;
                    ETxy = ET34;
                    break;
                case MTEnum.ErrorTerms.EM41:
                    ETcc = 17;
                    ETxc = ET43;
                    ETcy = ET31;
                    ETxy = ET41;
                    break;
                case MTEnum.ErrorTerms.ER42:
                    ETcc = 17;
                    ETxc = ET43;
                    ETcy = ET32;
                    ETxy = ET42;
                    break;
                case MTEnum.ErrorTerms.ER43:
                    ETcc = 8;
                    ETxc = ET42;
                    ETcy = ET23;
                    ETxy = ET43;
                    break;
                // These terms leave all four selectors at zero, as any unlisted term does.
                case MTEnum.ErrorTerms.EL10:
                case MTEnum.ErrorTerms.EL11_2:
                case MTEnum.ErrorTerms.EL23:
                    break;
            }
        }

        /// <summary>
        /// Counts the entries in myThruLength, which is separate from the myThruPorts list that the
        /// getThrus overloads without a port argument work on.
        /// </summary>
        protected int getThruLength()
        {
            return myThruLength.Count;
        }

        /// <summary>
        /// Looks up the stored length for one port by key. A port never added to myThruLength is
        /// not handled here, so the indexer's own missing-key behaviour applies.
        /// </summary>
        protected double getThrus(MTEnum.CalPort myPort)
        {
            return (myThruLength[myPort]);
        }

        /// <summary>
        /// Get thrus for TOPSHELF
        /// </summary>
        /// <returns></returns>
        protected int getThrusTS()
        {
            // Walks the six fixed port pairs and syncs myThruPorts with the calibrator's
            // completion state. A completed pair is added (addThru skips duplicates) and an
            // incomplete one is removed, so the list tracks the current state across repeated
            // calls.
            int count = 0;
            // With no ChannelAccessPoint, myThruPorts is left as it is and its current size is
            // returned.
            if (ChannelAccessPoint != null)
            {
                // The six checks run in a fixed order, and addThru appends, so a fresh list holds
                // the completed pairs in this order. That order is what getThrus(int) indexes.
                if (ChannelAccessPoint.TrCalibrator.CheckIfTransmissionMeasurementComplete(MTEnum.CalPort.AC_LSB_LCD))
                {
                    addThru(MTEnum.CalPort.AC_LSB_LCD);
                    count++;
                }
                else
                    clearThrus(MTEnum.CalPort.AC_LSB_LCD);
                if (ChannelAccessPoint.TrCalibrator.CheckIfTransmissionMeasurementComplete(MTEnum.CalPort.AC_LSB_LCU))
                {
                    addThru(MTEnum.CalPort.AC_LSB_LCU);
                    count++;
                }
                else
                    clearThrus(MTEnum.CalPort.AC_LSB_LCU);
                if (ChannelAccessPoint.TrCalibrator.CheckIfTransmissionMeasurementComplete(MTEnum.CalPort.AC_LSB_USB))
                {
                    addThru(MTEnum.CalPort.AC_LSB_USB);
                    count++;
                }
                else
                    clearThrus(MTEnum.CalPort.AC_LSB_USB);
                if (ChannelAccessPoint.TrCalibrator.CheckIfTransmissionMeasurementComplete(MTEnum.CalPort.AC_LCD_LCU))
                {
                    addThru(MTEnum.CalPort.AC_LCD_LCU);
                    count++;
                }
                else
                    clearThrus(MTEnum.CalPort.AC_LCD_LCU);
                if (ChannelAccessPoint.TrCalibrator.CheckIfTransmissionMeasurementComplete(MTEnum.CalPort.AC_LCD_USB))
                {
                    addThru(MTEnum.CalPort.AC_LCD_USB);
                    count++;
                }
                else
                    clearThrus(MTEnum.CalPort.AC_LCD_USB);
                if (ChannelAccessPoint.TrCalibrator.CheckIfTransmissionMeasurementComplete(MTEnum.CalPort.AC_LCU_USB))
                {
                    addThru(MTEnum.CalPort.AC_LCU_USB);
                    count++;
                }
                else
                    clearThrus(MTEnum.CalPort.AC_LCU_USB);
            }
            // The result is the size of myThruPorts after the sync, not the local counter. Ports
            // added by other callers of addThru are included.
            return (myThruPorts.Count);
        }

        protected int getThrus()
        {
            // Refreshes the thru list from the hardware state on every call, so calling it has
            // side effects on myThruPorts.
            return getThrusTS();
        }

        protected MTEnum.CalPort getThrus(int i)
        {
            // Index i follows insertion order in myThruPorts. Callers should run getThrus() first
            // to refresh the list, and keep i below the count it returns.
            return (myThruPorts[i]);
        }

        public void addThru(MTEnum.CalPort myPort)
        {
            // Rejects duplicates, so calling addThru repeatedly for the same port keeps a single
            // entry.
            if (myThruPorts.Contains(myPort))
                return;
            myThruPorts.Add(myPort);
        }

        public void clearThrus()
        {
            myThruPorts.Clear();
        }

        public void clearThrus(MTEnum.CalPort myPort)
        {
            // Removing a port that is absent is a no-op, not an error.
            if (myThruPorts.Contains(myPort))
                myThruPorts.Remove(myPort);
        }

        public void addPortType(MTEnum.CalPort myPort, MTEnum.CalType myType)
        {
            // Upsert: a later call for the same port replaces the earlier type instead of throwing
            // on a duplicate key.
            if (myCalTypes.ContainsKey(myPort))
                myCalTypes[myPort] = myType;
            else
                myCalTypes.Add(myPort, myType);
        }

        public void addPortMethod(MTEnum.CalPort myPort, MTEnum.CalMethod myMethod)
        {
            // calMethod follows only the AC_LSB_LCD port, and once it is REFL, ELECTRONIC or POWER
            // it is never replaced here. Example: with calMethod = POWER,
            // addPortMethod(AC_LSB_LCD, X) leaves calMethod as POWER but still stores X for that
            // port below.
            if (this.calMethod != MTEnum.CalMethod.REFL)
                if (myPort == MTEnum.CalPort.AC_LSB_LCD)
                    if (this.calMethod != MTEnum.CalMethod.ELECTRONIC)
                        if (this.calMethod != MTEnum.CalMethod.POWER)
                            this.calMethod = myMethod;
            // The per-port table is updated regardless of the calMethod guard above, with the same
            // upsert behaviour as addPortType.
            if (myCalMethods.ContainsKey(myPort))
                myCalMethods[myPort] = myMethod;
            else
                myCalMethods.Add(myPort, myMethod);
        }
        
        public void addPortMethod2(MTEnum.CalPort myPort, MTEnum.CalMethod myMethod)
        {
            // Unlike addPortMethod, calMethod2 has no guard, so each AC_LSB_LCD call overwrites
            // it.
            if (myPort == MTEnum.CalPort.AC_LSB_LCD)
                calMethod2 = myMethod;
            if (myCalMethods2.ContainsKey(myPort))
                myCalMethods2[myPort] = myMethod;
            else
                myCalMethods2.Add(myPort, myMethod);
        }
        
        private void interp_TopShelf(List<double> freqTS, List<int> fitter, List<int> fitList, List<FloatComplex> S11r, 
            List<FloatComplex> S12r, List<FloatComplex> S21r, List<FloatComplex> S22r)
        {
            // fitter holds indices of the anchor points whose values are trusted, and fitList
            // holds indices of the points to overwrite. Both come from checkTopShelf, which only
            // returns true when both lists are non-empty.
            int count = fitter.Count;
            int fitCount = fitList.Count;
            DoubleComplexVector fromDCV = new DoubleComplexVector(count);
            DoubleVector freqList = new DoubleVector(count);

            // Gathers the anchor samples and their frequencies into dense vectors in fitter order.
            // freqList must stay matched to fromDCV element by element for the interpolation to
            // pair each value with its frequency.
            for (int i = 0; i < count; i++)
            {
                int temp = fitter[i];
                fromDCV[i] = (DoubleComplex)S11r[temp];
                freqList[i] = freqTS[temp];
            }
            // Overwrites S11r in place at the fitList indices. The anchors read from S11r are at
            // fitter indices, which checkTopShelf never also places in fitList, so this write does
            // not change the anchors.
            interp_TopShelf_SP(freqTS, fitter, fitList, S11r, fromDCV, freqList);
            
            // Fresh vectors are built for each trace, since interp_TopShelf_SP only reads them.
            // Each trace is interpolated only from its own anchor samples, so the order S11, S22,
            // S12, S21 does not change the results.
            fromDCV = new DoubleComplexVector(count);
            freqList = new DoubleVector(count);
            for (int i = 0; i < count; i++)
            {
                int temp = fitter[i];
                fromDCV[i] = (DoubleComplex)S22r[temp];
                freqList[i] = freqTS[temp];
            }
            interp_TopShelf_SP(freqTS, fitter, fitList, S22r, fromDCV, freqList);
            
            fromDCV = new DoubleComplexVector(count);
            freqList = new DoubleVector(count);
            for (int i = 0; i < count; i++)
            {
                int temp = fitter[i];
                fromDCV[i] = (DoubleComplex)S12r[temp];
                freqList[i] = freqTS[temp];
            }
            interp_TopShelf_SP(freqTS, fitter, fitList, S12r, fromDCV, freqList);

            fromDCV = new DoubleComplexVector(count);
            freqList = new DoubleVector(count);
            for (int i = 0; i < count; i++)
            {
                int temp = fitter[i];
                fromDCV[i] = (DoubleComplex)S21r[temp];
                freqList[i] = freqTS[temp];
            }
            interp_TopShelf_SP(freqTS, fitter, fitList, S21r, fromDCV, freqList);
        }

        private void interp_TopShelf_SP_spline(DoubleVector freqTS, List<int> fitter, List<int> fitList, List<FloatComplex> Sxxr, DoubleComplexVector fromDCV, DoubleVector freqList)
        {
            // Alternative to interp_TopShelf_SP that fits natural cubic splines through all
            // anchors instead of a line between two neighbours. The phase argument 0.1 is passed
            // to unwrap_dj exactly as in the linear version.
            double phSlope = 1e-1;
            int fitCount = fitList.Count;
            // Frequencies are divided by 1e6 here and in curFreq below, so the spline nodes and
            // the evaluation points share the same scale.
            freqList = freqList / 1e6;

            double s11Mag, s11Phase;
            double curFreq;
            DoubleVector s11Mags;
            DoubleVector s11Phases;
            DoubleVector unS11Phases;
            
            s11Mags = NMathFunctions.Abs(fromDCV);
            s11Phases = NMathFunctions.Arg(fromDCV);
            // The phase is unwrapped before fitting so that the spline runs through a continuous
            // phase curve instead of jumps at the ±π wrap.
            unwrap_dj(s11Phases, out unS11Phases, phSlope);

            // Magnitude and unwrapped phase are fitted separately and recombined with FromPolar,
            // so the result interpolates in polar form rather than in real and imaginary parts.
            NaturalCubicSpline spline = new NaturalCubicSpline(freqList, s11Mags);
            NaturalCubicSpline splineP = new NaturalCubicSpline(freqList, unS11Phases);
            // compute
            for (int i = 0; i < fitCount; i++)
            {
                curFreq = freqTS[fitList[i]] / 1e6;
                s11Mag = spline.Evaluate(curFreq);

                s11Phase = splineP.Evaluate(curFreq);
                // The double results are narrowed to float to match the FloatComplex trace element
                // type.
                Sxxr[fitList[i]] = FloatComplex.FromPolar(Convert.ToSingle(s11Mag), Convert.ToSingle(s11Phase));
            }
        }

        private void interp_TopShelf_SP(List<double> freqTS, List<int> fitter, List<int> fitList, List<FloatComplex> Sxxr, DoubleComplexVector fromDCV, DoubleVector freqList)
        {
            try
            {
                // Replaces each target point with a straight line through the two anchors at
                // startFreq and startFreq+1, fitted to magnitude and unwrapped phase separately.
                // Frequencies stay in their original units here, unlike the spline variant.
                double phSlope = 1e-1;
                int fitCount = fitList.Count;
                double[] myFreqs = freqList.ToArray();
                double curMag, curPhase;
                double curFreq;
                int startFreq;
                DoubleVector s11Mags;
                DoubleVector s11Phases;
                DoubleVector unS11Phases;
                DoubleMatrix myFreqinfo = new DoubleMatrix(2, 1);
                DoubleVector s11Mag2 = new DoubleVector(2);
                s11Mags = NMathFunctions.Abs(fromDCV);
                s11Phases = NMathFunctions.Arg(fromDCV);
                // Phases are unwrapped across the whole anchor set once, so neighbouring anchors
                // fitted below do not differ by a 2π jump.
                unwrap_dj(s11Phases, out unS11Phases, phSlope);
            
                for (int i = 0; i < fitCount; i++)
                {
                    curFreq = freqTS[fitList[i]];
                    // findFreq selects startFreq among the anchor frequencies, and the fit then
                    // uses that entry and the next one. If startFreq+1 falls outside the anchor
                    // vectors, the indexing throws and the catch below turns it into a
                    // CalException.
                    findFreq(curFreq, myFreqs, out startFreq);
                    // Two frequencies in one column with an intercept requested give an exactly
                    // determined fit, so the least-squares solution is the line through both
                    // points. X[0] is the intercept and X[1] the slope.
                    myFreqinfo[0, 0] = freqList[startFreq];
                    myFreqinfo[1, 0] = freqList[startFreq + 1];
                    s11Mag2[0] = s11Mags[startFreq];
                    s11Mag2[1] = s11Mags[startFreq + 1];
                    // model f(x) = b(x)*m = mx+b
                    DoubleLeastSquares m = new DoubleLeastSquares(myFreqinfo, s11Mag2, true); // 1 colspace + unknown.
                    double intercept1 = m.X[0];
                    double slope1 = m.X[1];
                    // Example: anchors at 1e6 Hz with magnitude 0.5 and 3e6 Hz with magnitude 0.7
                    // give slope 0.2/2e6 = 1e-7 and intercept 0.4, so a target at 2e6 Hz gets 0.4
                    // + 0.2 = 0.6.
                    curMag = slope1 * curFreq + intercept1; // y=mx+b
                    s11Mag2[0] = unS11Phases[startFreq];
                    s11Mag2[1] = unS11Phases[startFreq + 1];
                    // model f(x) = b(x)*m = mx+b
                    m = new DoubleLeastSquares(myFreqinfo, s11Mag2, true); // 1 colspace + unknown.
                    intercept1 = m.X[0];
                    slope1 = m.X[1];
                    curPhase = slope1 * curFreq + intercept1; // y=mx+b
                    // The rebuilt point replaces the trace entry in place, so the caller's list
                    // holds the interpolated value after the call.
                    Sxxr[fitList[i]] = FloatComplex.FromPolar(Convert.ToSingle(curMag), Convert.ToSingle(curPhase));
                }
            }
            catch
            {
                // Any failure in the block, from indexing to the fit, surfaces as this
                // CalException with a fixed message. The caught exception is not attached as the
                // inner exception.
                throw new CalException("Autocal Interpolation Failed (PR214 fix)");
            }
        }

        private bool checkTopShelf(List<double> myFreqx, List<int> fitter, List<int> fitList)
        {
            // Appends to fitter and fitList without clearing them, so callers must pass empty
            // lists or earlier indices remain.
            int inTrace0 = 0;
            int inTrace1 = 0;
            int inTrace2 = 0;
            bool tryTopShelf = false;
            // Indices are added in ascending order as the loop walks the list. The three frequency
            // ranges do not overlap, so each index goes to at most one list.
            for (int i = 0; i < myFreqx.Count; i++)
            {
                // Points within [AC_Fudge_Low, AC_Fudge_Hi], both ends included, are the ones
                // interp_TopShelf overwrites.
                if (myFreqx[i] >= AC_Fudge_Low && myFreqx[i] <= AC_Fudge_Hi)
                {
                    fitList.Add(i);
                    inTrace0++;
                }
                // Lower anchors run from 1e6 up to just below AC_Fudge_Low. Points under 1e6 are
                // ignored entirely.
                if (myFreqx[i] >= 1e6 && myFreqx[i] < AC_Fudge_Low)
                {
                    inTrace1++;
                    fitter.Add(i);
                }
                // Upper anchors run from just above AC_Fudge_Hi up to 10e6 inclusive. Example:
                // with the band limits at 3e6 and 5e6, the frequencies 0.5e6, 2e6, 4e6, 6e6 and
                // 12e6 give fitter = {1, 3} and fitList = {2}, and 0.5e6 and 12e6 are skipped.
                if (myFreqx[i] > AC_Fudge_Hi && myFreqx[i] <= (10 * 1e6))
                {
                    inTrace2++;
                    fitter.Add(i);
                }
            }
            // Interpolation is only attempted when there is something to replace and at least one
            // anchor on each side of the band.
            if (inTrace0 > 0 && inTrace1 > 0 && inTrace2 > 0)
                tryTopShelf = true;
            return tryTopShelf;
        }

        protected void PerformReflResponseCal(MTEnum.CalMeasurementType myModel, MTEnum.CalPort myPort)
        {
            // Copies NPoints values from a named vector in m_HashTable into one OCX slot chosen by
            // measurement type and port. The named vectors are expected to have been filled by
            // DataIn beforehand. Ports or measurement types not listed leave OCX unchanged.
            switch (myModel)
            {
                case MTEnum.CalMeasurementType.MtOpen:
                    // Open, Short, Ideal and Thru write the same slot for a given port, so
                    // whichever of them runs last for that port determines the slot's contents.
                    if (myPort == (MTEnum.CalPort.AC_LSB))
                    {
                        FloatComplexVector O1 = (FloatComplexVector)m_HashTable["O1"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[2][i] = O1[i];
                        }
                    }
                    else if (myPort == (MTEnum.CalPort.AC_LCD))
                    {
                        FloatComplexVector O2 = (FloatComplexVector)m_HashTable["O2"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[8][i] = O2[i];
                        }
                    }
                    else if (myPort == (MTEnum.CalPort.AC_LCU))
                    {
                        FloatComplexVector O3 = (FloatComplexVector)m_HashTable["O3"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[17][i] = O3[i];
                        }
                    }
                    else if (myPort == (MTEnum.CalPort.AC_USB))
                    {
                        FloatComplexVector O4 = (FloatComplexVector)m_HashTable["O4"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[31][i] = O4[i];
                        }
                    }
                    break;
                // Load is the only type that writes a different set of OCX slots from the other
                // four.
                case MTEnum.CalMeasurementType.MtLoad:
                    if (myPort == (MTEnum.CalPort.AC_LSB))
                    {
                        FloatComplexVector L1 = (FloatComplexVector)m_HashTable["L1"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[0][i] = L1[i];
                        }
                    }
                    else if (myPort == (MTEnum.CalPort.AC_LCD))
                    {
                        FloatComplexVector L2 = (FloatComplexVector)m_HashTable["L2"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[6][i] = L2[i];
                        }
                    }

                    else if (myPort == (MTEnum.CalPort.AC_LCU))
                    {
                        FloatComplexVector L3 = (FloatComplexVector)m_HashTable["L3"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[12][i] = L3[i];
                        }
                    }

                    else if (myPort == (MTEnum.CalPort.AC_USB))
                    {
                        FloatComplexVector L4 = (FloatComplexVector)m_HashTable["L4"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[24][i] = L4[i];
                        }
                    }
                    break;
                // The explicit casts require the stored entry to be a FloatComplexVector. An entry
                // of another type fails the cast at run time.
                case MTEnum.CalMeasurementType.MtShort:
                    if (myPort == (MTEnum.CalPort.AC_LSB))
                    {
                        FloatComplexVector S1 = (FloatComplexVector)m_HashTable["S1"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[2][i] = S1[i];
                        }
                    }
                    else if (myPort == (MTEnum.CalPort.AC_LCD))
                    {
                        FloatComplexVector S2 = (FloatComplexVector)m_HashTable["S2"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[8][i] = S2[i];
                        }
                    }

                    else if (myPort == (MTEnum.CalPort.AC_LCU))
                    {
                        FloatComplexVector S3 = (FloatComplexVector)m_HashTable["S3"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[17][i] = S3[i];
                        }
                    }

                    else if (myPort == (MTEnum.CalPort.AC_USB))
                    {
                        FloatComplexVector S4 = (FloatComplexVector)m_HashTable["S4"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[31][i] = S4[i];
                        }
                    }
                    break;
                case MTEnum.CalMeasurementType.MtIdeal:
                    if (myPort == (MTEnum.CalPort.AC_LSB))
                    {
                        FloatComplexVector SS1 = (FloatComplexVector)m_HashTable["SS1"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[2][i] = SS1[i];
                        }
                    }
                    else if (myPort == (MTEnum.CalPort.AC_LCD))
                    {
                        FloatComplexVector SS2 = (FloatComplexVector)m_HashTable["SS2"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[8][i] = SS2[i];
                        }
                    }

                    else if (myPort == (MTEnum.CalPort.AC_LCU))
                    {
                        FloatComplexVector SS3 = (FloatComplexVector)m_HashTable["SS3"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[17][i] = SS3[i];
                        }
                    }

                    else if (myPort == (MTEnum.CalPort.AC_USB))
                    {
                        FloatComplexVector SS4 = (FloatComplexVector)m_HashTable["SS4"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[31][i] = SS4[i];
                        }
                    }
                    break;
                case MTEnum.CalMeasurementType.MtThru:
                    if (myPort == (MTEnum.CalPort.AC_LSB))
                    {
                        FloatComplexVector SSS1 = (FloatComplexVector)m_HashTable["SSS1"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[2][i] = SSS1[i];
                        }
                    }
                    else if (myPort == (MTEnum.CalPort.AC_LCD))
                    {
                        FloatComplexVector SSS2 = (FloatComplexVector)m_HashTable["SSS2"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[8][i] = SSS2[i];
                        }
                    }

                    else if (myPort == (MTEnum.CalPort.AC_LCU))
                    {
                        FloatComplexVector SSS3 = (FloatComplexVector)m_HashTable["SSS3"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[17][i] = SSS3[i];
                        }
                    }

                    else if (myPort == (MTEnum.CalPort.AC_USB))
                    {
                        FloatComplexVector SSS4 = (FloatComplexVector)m_HashTable["SSS4"];
                        for (int i = 0; i < NPoints; i++)
                        {
                            OCX[31][i] = SSS4[i];
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// DataIn method for FloatComplexVector entries.
        /// </summary>
        /// <param name="dataReference"></param>
        /// <param name="dataSet"></param>
        public void DataIn(string dataReference, FloatComplexVector dataSet)
        {
            // The element type of the stored vectors is decided by the runtime type name of
            // m_AllData. If the name is DoubleComplexVector the entries are cast as double
            // vectors, and otherwise as float vectors.
            System.Type dt = m_AllData.GetType();
            // A direct key takes priority. An alias is only consulted when the name is not itself
            // a key, and it must resolve to an existing key.
            if (m_HashTable.ContainsKey(dataReference))
            {
                if (dt.Name == "DoubleComplexVector")
                {
                    DoubleComplexVector tempDC = (DoubleComplexVector)m_HashTable[dataReference];
                    
                    // Writes into the existing stored vector instead of replacing it, so anything
                    // already holding that vector sees the new data. Exactly NPoints elements are
                    // copied, so dataSet must have at least NPoints of them.
                    for (int i = 0; i < NPoints; i++)
                    {
                        tempDC[i] = (DoubleComplex)dataSet[i];
                    }
                }
                else
                {
                    FloatComplexVector tempFC = (FloatComplexVector)m_HashTable[dataReference];
                    
                    for (int i=0;i<NPoints;i++)
                    {
                        tempFC[i] = dataSet[i];
                    }
                }
            }
            else if (m_aliasTable.ContainsKey(dataReference) && m_HashTable.ContainsKey(m_aliasTable[dataReference]))
            {
                // The alias path repeats the copy against the vector stored under the resolved
                // name.
                if (dt.Name == "DoubleComplexVector")
                {
                    DoubleComplexVector tempDC =
                        (DoubleComplexVector)m_HashTable[m_aliasTable[dataReference]];
                    for (int i = 0; i < NPoints; i++)
                    {
                        tempDC[i] = (DoubleComplex)dataSet[i];
                    }
                }
                else
                {
                    FloatComplexVector tempFC = 
                        (FloatComplexVector)m_HashTable[m_aliasTable[dataReference]];
                    for (int i = 0; i < NPoints; i++)
                    {
                        tempFC[i] = dataSet[i];
                    }
                }
            }
            else
                throw new CalException("DataIn function does not know " + dataReference);
        }
        
        /// <summary>
        /// DataIn method for list entries.
        /// </summary>
        /// <param name="dataReference"></param>
        /// <param name="dataSet"></param>
        public void DataIn(string dataReference, List<FloatComplex> dataSet)
        {
            // Same lookup rules as the FloatComplexVector overload. A name that is neither a key
            // nor a resolvable alias throws CalException.
            System.Type dt = m_AllData.GetType();
            if (m_HashTable.ContainsKey(dataReference))
            {
                if (dt.Name == "DoubleComplexVector")
                {
                    DoubleComplexVector tempDC;
                    tempDC = (DoubleComplexVector)m_HashTable[dataReference];
                    // On a direct key the list's own length sets the copy count. A shorter list
                    // leaves the remaining stored points unchanged, and a longer one runs past the
                    // stored vector's end.
                    for (int i = 0; i < dataSet.Count; i++)
                    {
                        tempDC[i] = (DoubleComplex)dataSet[i];
                    }
                }
                else
                {
                    FloatComplexVector tempFC = (FloatComplexVector)m_HashTable[dataReference];
                    for (int i = 0; i < dataSet.Count; i++)
                    {
                        tempFC[i] = dataSet[i];
                    }
                }
            }
            else if (m_aliasTable.ContainsKey(dataReference) && m_HashTable.ContainsKey(m_aliasTable[dataReference]))
            {
                if (dt.Name == "DoubleComplexVector")
                {
                    DoubleComplexVector tempDC =
                        (DoubleComplexVector)m_HashTable[m_aliasTable[dataReference]];
                    // On an alias the copy count is NPoints regardless of the list's length, so
                    // the list must hold at least NPoints elements on this path.
                    for (int i = 0; i < NPoints; i++)
                    {
                        tempDC[i] = (DoubleComplex)dataSet[i];
                    }
                }
                else
                {
                    FloatComplexVector tempFC =
                        (FloatComplexVector)m_HashTable[m_aliasTable[dataReference]];
                    for (int i = 0; i < NPoints; i++)
                    {
                        tempFC[i] = dataSet[i];
                    }
                }
            }
            else
                throw new CalException("DataIn function does not know " + dataReference);
        }

        
    }
}
