/*
 * Sets up and applies time-domain processing for one trace of the channel held in
 * channelAccessPoint. CreateTdInit builds the sweep frequencies, stores them and a window under
 * keys ending in the trace number, and stores a copy as "TDROTFREQ" that is adjusted for
 * microstrip or waveguide lines. For FreqWithTimeGate it then calls CreateTdGate, whose display
 * branch reads that "TDROTFREQ" entry back, so the init call must come first. The PerformTd
 * overloads and PerformTdGate use checkSPType to pick reflection or transmission, then pass
 * buffers to PerformTdCommon or PerformTdCommonGate. All computation runs on the shared myTD
 * object, and every public method turns any exception into a CalException.
 */
using System;
using System.Collections.Generic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        /// <summary>
        /// Builds the time gate for trace myTrace and, in FreqWithTimeGate mode, the frequency
        /// window, the gate and the calibrated frequency gate. Results go to the store under the
        /// base key plus the trace number, so trace 3 in Lowpass mode writes "TDGATELP3". Lowpass
        /// and Bandpass modes write only the gate. For FreqWithTimeGate, one of three branches
        /// runs: the display branch for microstrip, waveguide or a non-uniform ListFewerPoint
        /// sweep; the lowpass branch for a harmonic sweep; the bandpass branch otherwise. Any
        /// failure is rethrown as a CalException without the original exception.
        /// </summary>
        public void CreateTdGate(AC_MiddleTierPublic.PostProcessing.ITimeDomain mtTD, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, int myTrace)
        {
            try
            {
                AC_MiddleTierPublic.MTEnum.TDSparamType mySpType;

                // The parameter type is only used in the FreqWithTimeGate branches, where it is
                // passed to the calc*FGT_Fast_Pre calls.
                mySpType = checkSPType(myTrace);

                // One point per sweep point. A sweep of zero points gives empty arrays, which are
                // still passed on to myTD.
                int numOfPoints = channelAccessPoint.FrequencySweep.NumPoints;

                double[] freqList = new double[numOfPoints];
                // Each frequency is found through FrequencyIndexes, not by position. If
                // FrequencyIndexes is {4,5,6}, freqList holds FrequencyList[4], [5] and [6].
                // FrequencyIndexes needs at least NumPoints entries, or the indexer throws and a
                // CalException results.
                for (int x = 0; x < numOfPoints; x++)
                {
                    freqList[x] = (channelAccessPoint.FrequencyList[channelAccessPoint.FrequencyIndexes[x]]);
                }

                // The range settings (start, stop, window shape, DC term) and the gate settings
                // (start, stop, notch, shape) are copied to locals here. They are passed unchanged
                // to every gate builder below.
                var rSetup = mtTD.RangeSetup;
                var gSetup = mtTD.GateSetup;
                var domain = mtTD.DomainType;
                var res = rSetup.Response;
                var rStart = rSetup.Start;
                var rStop = rSetup.Stop;
                var rShape = rSetup.Shape;
                var rdcTerm = rSetup.DCTerm;
                var gStart = gSetup.Start;
                var gStop = gSetup.Stop;
                var notch = gSetup.Notch;
                var gShape = gSetup.Shape;

                DoubleComplexVector freqGate = new DoubleComplexVector();
                double[] timeGate;
                int zeroPoint = 0; ;

                // The gate builders below receive only the shape enum, so the Dolph-Chebyshev
                // gamma or the Kaiser-Bessel beta is handed to myTD first. For any other shape,
                // myTD keeps whatever gate parameter it already had.
                if (gShape == AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.Dolph_Chebyshev)
                {
                    myTD.DolphGammaGate(mtTD.GateSetup.DolphChebyShevGamma);

                }
                if (gShape == AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.Kaiser_Bessel)
                {
                    myTD.KaiserBetaGate(mtTD.GateSetup.KaiserBesselBeta);
                }

                // Only the Lowpass branch calculates a separate stop time. Bandpass passes rStop
                // directly, and in FreqWithTimeGate mode neither branch runs, so timeGate is
                // assigned later by calc*FGT_Gate.
                double tdStop;
                if (domain == AC_MiddleTierPublic.MTEnum.TDModeEnum.Lowpass)
                {
                    // The lowpass gate is built up to the stop time from calcTdStop(rStart, rStop)
                    // rather than to rStop, and it also takes the range DC term.
                    tdStop = calcTdStop(rStart, rStop);
                    myTD.CreateLowPassGate_Fast(numOfPoints, myTrip, freqList, rStart, tdStop, gStart, gStop, notch, rShape, gShape, rdcTerm, out zeroPoint, out timeGate);
                    // The gate array is stored by ref under "TDGATELP" plus the trace number. The
                    // bandpass branch uses "TDGATEBP" instead, so each trace keeps one gate key
                    // for each mode.
                    NewDataIn("TDGATELP" + myTrace, ref timeGate);
                }
                else if (domain == AC_MiddleTierPublic.MTEnum.TDModeEnum.Bandpass)
                {
                    myTD.CreateBandPassGate_Fast(numOfPoints, myTrip, freqList, rStart, rStop, gStart, gStop, notch, rShape, gShape, out zeroPoint, out timeGate);
                    NewDataIn("TDGATEBP" + myTrace, ref timeGate);
                }

                // Empty lists that the calc*FGTWindowL methods fill. ffgtsafe is used for the
                // bandpass windows and tfgtsafe for the lowpass window.
                List<double> ffgtsafe = new List<double>();
                List<double> tfgtsafe = new List<double>();

                // store calibrated frequency gate in TStore for PostProcessing plotting of Frequency Gate over a non-cal response
                DoubleComplexVector calibratedFreqGate;
                // The reference plane's line type decides which FreqWithTimeGate path is used.
                var refPlane = channelAccessPoint.ReferencePlane;
                var lineType = refPlane.LineType;

                // The display path is taken for microstrip or waveguide lines. It is also taken
                // for a ListFewerPoint sweep when the m_isUniform flag is false. In every other
                // case, the harmonic-sweep check comes next.
                if ((lineType == AC_MiddleTierPublic.MTEnum.LineType.Microstrip) || (lineType == AC_MiddleTierPublic.MTEnum.LineType.Waveguide) || (this.channelAccessPoint.ActiveSweepType == AC_MiddleTierPublic.MTEnum.SweepTypeEnum.ListFewerPoint && !m_isUniform)) //Line >= 2, Sweep >=3
                {
                    DoubleVector calibratedFreqWindow;
                    // this version works on displayed values. Good for all line types and all frequency sweep types
                    if (mtTD.DomainType == AC_MiddleTierPublic.MTEnum.TDModeEnum.FreqWithTimeGate)
                    {
                        // The window is written into ffgtsafe and stored. It is then read back
                        // with DataOutDV, so the calibrated gate is built from the stored
                        // DoubleVector form. zeroPoint is overwritten by each call, and the last
                        // value set is the one from calcBandPassFGT_Fast_Pre_Disp.
                        myTD.calcBandPassFGTWindowDispL(numOfPoints, rShape, out zeroPoint, ffgtsafe);
                        NewDataIn("FGTBPWINDOW" + myTrace, ffgtsafe);
                        myTD.calcBPFGT_GateDisp(numOfPoints, freqList, gStart, gStop, notch, gShape, out timeGate);
                        calibratedFreqWindow = DataOutDV("FGTBPWINDOW" + myTrace);
                        // The new array is immediately replaced by the stored "TDROTFREQ" entry
                        // for this trace. That entry is the line-type-adjusted list that
                        // CreateTdInit writes before it calls this method.
                        double[] rotatedFreq = new double[numOfPoints];
                        rotatedFreq = DataOutDBL("TDROTFREQ" + myTrace);
                        // The gate was built from the unadjusted freqList, but the calibrated
                        // frequency gate is built from the adjusted rotatedFreq.
                        myTD.calcBandPassFGT_Fast_Pre_Disp(numOfPoints, mySpType, myTrip, rotatedFreq, rStart, rStop, gStart, gStop, notch, calibratedFreqWindow, timeGate, out zeroPoint, out calibratedFreqGate);
                        // The same "FGTGATEBP" and "FGTCALBP" keys are used as in the plain
                        // bandpass branch, so readers find the same names whichever bandpass path
                        // ran.
                        NewDataIn("FGTGATEBP" + myTrace, ref timeGate);
                        NewDataIn("FGTCALBP" + myTrace, calibratedFreqGate);
                    }
                }
                else if (mtTD.IsHarmonicSweep == true) // Harmonic Sweep
                {
                    // A harmonic sweep uses the lowpass frequency-gate path, which also takes the
                    // DC term. Its results are stored under the LP keys.
                    if (mtTD.DomainType == AC_MiddleTierPublic.MTEnum.TDModeEnum.FreqWithTimeGate)
                    {
                        //fgt
                        myTD.calcLowPassFGTWindowL(numOfPoints, rShape, out zeroPoint, tfgtsafe);
                        NewDataIn("FGTLPWINDOW" + myTrace, tfgtsafe);
                        myTD.calcLPFGT_Gate(numOfPoints, freqList, gStart, gStop, notch, gShape, out timeGate);
                        // The window is read back from the store, as in the other branches, rather
                        // than passing tfgtsafe directly.
                        DoubleVector calibratedLPFreqWindow = DataOutDV("FGTLPWINDOW" + myTrace);
                        myTD.calcLowPassFGT_Fast_Pre(numOfPoints, mySpType, myTrip, freqList, rStart, rStop, gStart, gStop, notch, calibratedLPFreqWindow, timeGate, rdcTerm, out zeroPoint, out  calibratedFreqGate);
                        NewDataIn("FGTGATELP" + myTrace, ref timeGate);
                        NewDataIn("FGTCALLP" + myTrace, calibratedFreqGate);
                    }
                }
                else
                {
                    // This is the default path: a uniform, non-microstrip, non-waveguide,
                    // non-harmonic sweep uses bandpass frequency-gate processing on the raw
                    // frequencies.
                    if (mtTD.DomainType == AC_MiddleTierPublic.MTEnum.TDModeEnum.FreqWithTimeGate)
                    {
                        myTD.calcBandPassFGTWindowL(numOfPoints, rShape, out zeroPoint, ffgtsafe);
                        NewDataIn("FGTBPWINDOW" + myTrace, ffgtsafe);
                        myTD.calcBPFGT_Gate(numOfPoints, freqList, gStart, gStop, notch, gShape, out timeGate);
                        DoubleVector calibratedFreqWindow = DataOutDV("FGTBPWINDOW" + myTrace);
                        myTD.calcBandPassFGT_Fast_Pre(numOfPoints, mySpType, myTrip, freqList, rStart, rStop, gStart, gStop, notch, calibratedFreqWindow, timeGate, out zeroPoint, out calibratedFreqGate);
                        NewDataIn("FGTGATEBP" + myTrace, ref timeGate);
                        NewDataIn("FGTCALBP" + myTrace, calibratedFreqGate);
                    }
                }
            }
            catch
            {
                // The caller sees only this message; the type and detail of the inner exception
                // are dropped.
                throw new CalException("BaseCal.CreateTdGate: Problem in cal class");
            }
        }


        /// <summary>
        /// Follows the same mode and line-type branching as CreateTdGate and writes the same store
        /// keys. The difference is that the window methods return DoubleVector values through out
        /// parameters, which are stored by ref and then passed straight to the calc*FGT_Fast_Pre
        /// calls, with no read-back from the store.
        /// </summary>
        private void CreateTdGate_old(AC_MiddleTierPublic.PostProcessing.ITimeDomain mtTD, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, int myTrace)
        {
            try
            {
                AC_MiddleTierPublic.MTEnum.TDSparamType mySpType;

                mySpType = checkSPType(myTrace);

                int numOfPoints = channelAccessPoint.FrequencySweep.NumPoints;

                double[] freqList = new double[numOfPoints];
                for (int x = 0; x < numOfPoints; x++)
                {
                    freqList[x] = (channelAccessPoint.FrequencyList[channelAccessPoint.FrequencyIndexes[x]]);
                }

                var rSetup = mtTD.RangeSetup;
                var gSetup = mtTD.GateSetup;
                var domain = mtTD.DomainType;
                var res = rSetup.Response;
                var rStart = rSetup.Start;
                var rStop = rSetup.Stop;
                var rShape = rSetup.Shape;
                var rdcTerm = rSetup.DCTerm;
                var gStart = gSetup.Start;
                var gStop = gSetup.Stop;
                var notch = gSetup.Notch;
                var gShape = gSetup.Shape;

                DoubleComplexVector freqGate = new DoubleComplexVector();
                double[] timeGate;
                int zeroPoint = 0; ;

                if (gShape == AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.Dolph_Chebyshev)
                {
                    // Gamma or beta is set on myTD before any gate is built, because the builders
                    // take only the shape enum.
                    myTD.DolphGammaGate(mtTD.GateSetup.DolphChebyShevGamma);

                }
                if (gShape == AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.Kaiser_Bessel)
                {
                    myTD.KaiserBetaGate(mtTD.GateSetup.KaiserBesselBeta);
                }

                double tdStop;
                if (domain == AC_MiddleTierPublic.MTEnum.TDModeEnum.Lowpass)
                {
                    // In Lowpass mode the gate stops at calcTdStop(rStart, rStop); Bandpass uses
                    // rStop directly.
                    tdStop = calcTdStop(rStart, rStop);
                    myTD.CreateLowPassGate_Fast(numOfPoints, myTrip, freqList, rStart, tdStop, gStart, gStop, notch, rShape, gShape, rdcTerm, out zeroPoint, out timeGate);
                    NewDataIn("TDGATELP" + myTrace, ref timeGate);
                }
                else if (domain == AC_MiddleTierPublic.MTEnum.TDModeEnum.Bandpass)
                {
                    myTD.CreateBandPassGate_Fast(numOfPoints, myTrip, freqList, rStart, rStop, gStart, gStop, notch, rShape, gShape, out zeroPoint, out timeGate);
                    NewDataIn("TDGATEBP" + myTrace, ref timeGate);
                }

                // store calibrated frequency gate in TStore for PostProcessing plotting of Frequency Gate over a non-cal response
                DoubleVector ffgtsafe;
                DoubleVector tfgtsafe;
                DoubleComplexVector calibratedFreqGate;
                var refPlane = channelAccessPoint.ReferencePlane;
                var lineType = refPlane.LineType;

                // The branch conditions are the same as in CreateTdGate: microstrip, waveguide, or
                // a non-uniform ListFewerPoint sweep takes the display path.
                if ((lineType == AC_MiddleTierPublic.MTEnum.LineType.Microstrip) || (lineType == AC_MiddleTierPublic.MTEnum.LineType.Waveguide) || (this.channelAccessPoint.ActiveSweepType == AC_MiddleTierPublic.MTEnum.SweepTypeEnum.ListFewerPoint && !m_isUniform)) //Line >= 2, Sweep >=3
                {
                    // this version works on displayed values. Good for all line types and all frequency sweep types
                    if (mtTD.DomainType == AC_MiddleTierPublic.MTEnum.TDModeEnum.FreqWithTimeGate)
                    {
                        myTD.calcBandPassFGTWindowDisp(numOfPoints, rShape, out zeroPoint, out ffgtsafe);
                        NewDataIn("FGTBPWINDOW" + myTrace, ref ffgtsafe);
                        myTD.calcBPFGT_GateDisp(numOfPoints, freqList, gStart, gStop, notch, gShape, out timeGate);
                        double[] rotatedFreq = new double[numOfPoints];
                        // This reads the adjusted "TDROTFREQ" list for the trace, so that entry
                        // must already be stored.
                        rotatedFreq = DataOutDBL("TDROTFREQ" + myTrace);
                        myTD.calcBandPassFGT_Fast_Pre_Disp(numOfPoints, mySpType, myTrip, rotatedFreq, rStart, rStop, gStart, gStop, notch, ffgtsafe, timeGate, out zeroPoint, out calibratedFreqGate);
                        NewDataIn("FGTGATEBP" + myTrace, ref timeGate);
                        NewDataIn("FGTCALBP" + myTrace, calibratedFreqGate);
                    }
                }
                else if (mtTD.IsHarmonicSweep == true) // Harmonic Sweep
                {
                    if (mtTD.DomainType == AC_MiddleTierPublic.MTEnum.TDModeEnum.FreqWithTimeGate)
                    {
                        //fgt
                        myTD.calcLowPassFGTWindow(numOfPoints, rShape, out zeroPoint, out tfgtsafe);
                        NewDataIn("FGTLPWINDOW" + myTrace, ref tfgtsafe);
                        myTD.calcLPFGT_Gate(numOfPoints, freqList, gStart, gStop, notch, gShape, out timeGate);
                        myTD.calcLowPassFGT_Fast_Pre(numOfPoints, mySpType, myTrip, freqList, rStart, rStop, gStart, gStop, notch, tfgtsafe, timeGate, rdcTerm, out zeroPoint, out  calibratedFreqGate);
                        NewDataIn("FGTGATELP" + myTrace, ref timeGate);
                        NewDataIn("FGTCALLP" + myTrace, calibratedFreqGate);
                    }
                }
                else
                {
                    if (mtTD.DomainType == AC_MiddleTierPublic.MTEnum.TDModeEnum.FreqWithTimeGate)
                    {
                        // The default bandpass path passes the window vector ffgtsafe directly to
                        // calcBandPassFGT_Fast_Pre.
                        myTD.calcBandPassFGTWindow(numOfPoints, rShape, out zeroPoint, out ffgtsafe);
                        NewDataIn("FGTBPWINDOW" + myTrace, ref ffgtsafe);
                        myTD.calcBPFGT_Gate(numOfPoints, freqList, gStart, gStop, notch, gShape, out timeGate);
                        myTD.calcBandPassFGT_Fast_Pre(numOfPoints, mySpType, myTrip, freqList, rStart, rStop, gStart, gStop, notch, ffgtsafe, timeGate, out zeroPoint, out calibratedFreqGate);
                        NewDataIn("FGTGATEBP" + myTrace, ref timeGate);
                        NewDataIn("FGTCALBP" + myTrace, calibratedFreqGate);
                    }
                }
            }
            catch
            {
                throw new CalException("BaseCal.CreateTdGate: Problem in cal class");
            }
        }

        /// <summary>
        /// Prepares the stored data that the time-domain steps for trace myTrace depend on. It
        /// stores the raw frequencies as "TDFREQ", builds the window, sets the uniform flag for
        /// ListFewerPoint sweeps, and stores the line-type-adjusted frequencies as "TDROTFREQ".
        /// Only then does it build the gates, and only in FreqWithTimeGate mode, because
        /// CreateTdGate's display path reads "TDROTFREQ".
        /// </summary>
        public void CreateTdInit(AC_MiddleTierPublic.PostProcessing.ITimeDomain mtTD, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, int myTrace)
        {
            try
            {
                // Create and set stimulus list
                int numOfPoints = channelAccessPoint.FrequencySweep.NumPoints;

                double[] freqList = new double[numOfPoints];
                for (int x = 0; x < numOfPoints; x++)
                {
                    // The same index lookup as in CreateTdGate: entry x is
                    // FrequencyList[FrequencyIndexes[x]].
                    freqList[x] = (channelAccessPoint.FrequencyList[channelAccessPoint.FrequencyIndexes[x]]);
                }

                NewDataIn("TDFREQ" + myTrace, ref freqList);

                var rSetup = mtTD.RangeSetup;
                var domain = mtTD.DomainType;
                var res = rSetup.Response;
                var rStart = rSetup.Start;
                var rStop = rSetup.Stop;
                var shape = rSetup.Shape;
                var dcTerm = rSetup.DCTerm;

                // The window builders take only the shape enum, so the range gamma or beta is
                // given to myTD first. These are separate from the gate parameters that
                // CreateTdGate sets.
                if (shape == AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.Dolph_Chebyshev)
                {
                    myTD.DolphGamma(mtTD.RangeSetup.DolphChebyShevGamma);

                }
                if (shape == AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.Kaiser_Bessel)
                {
                    myTD.KaiserBeta(mtTD.RangeSetup.KaiserBesselBeta);
                }

                List<double> wList = new List<double>();
                List<double> wLPList = new List<double>();
                // Create window
                int zeroPoint;
                // Only Bandpass mode gets "TDBPWINDOW". Every other mode, including Lowpass and
                // FreqWithTimeGate, gets "TDLPWINDOW".
                if (domain == AC_MiddleTierPublic.MTEnum.TDModeEnum.Bandpass)
                {
                    myTD.calcBandPassWindowL(numOfPoints, shape, out zeroPoint, wList);
                    NewDataIn("TDBPWINDOW" + myTrace, wList);
                }
                else
                {
                    myTD.calcLowPassWindowL(numOfPoints, shape, out zeroPoint, wLPList);
                    NewDataIn("TDLPWINDOW" + myTrace, wLPList);
                }

                // Create and set window rotated frequency stimulus list
                List<double> rotFreq = new List<double>(numOfPoints);
                for (int x = 0; x < numOfPoints; x++)
                {
                    // A second copy of the sweep frequencies, kept as a list so the line-type
                    // adjustment below can work on it while freqList stays as stored under
                    // "TDFREQ".
                    rotFreq.Add(channelAccessPoint.FrequencyList[channelAccessPoint.FrequencyIndexes[x]]);
                }

                // The uniform test runs only for ListFewerPoint sweeps. For other sweep types the
                // uniform flag keeps its earlier value.
                if (channelAccessPoint.ActiveSweepType == AC_MiddleTierPublic.MTEnum.SweepTypeEnum.ListFewerPoint)
                {
                    isUniform = testForUniformFreqList(rotFreq);
                }

                // adjust the stimulus list based on the lineType
                var refPlane = channelAccessPoint.ReferencePlane;
                var lineType = refPlane.LineType;
                // For microstrip, the five strip parameters are given to the class before
                // adjustMSFreq is applied to rotFreq. Waveguide does the same with its dielectric
                // and cutoff frequency before adjustWGFreq. Other line types leave rotFreq equal
                // to the sweep frequencies.
                if (lineType == AC_MiddleTierPublic.MTEnum.LineType.Microstrip)
                {

                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.EffectiveDielectric, refPlane.MicroStripParams.EffectiveDielectric);
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.StripWidth, refPlane.MicroStripParams.StripWidth);
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.SubstrateDielectric, refPlane.MicroStripParams.SubstrateDielectric);
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.SubstrateThickness, refPlane.MicroStripParams.SubstrateThickness);
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.Impedance, refPlane.MicroStripParams.Impedance);

                    adjustMSFreq(rotFreq);
                }
                else if (lineType == AC_MiddleTierPublic.MTEnum.LineType.Waveguide)
                {
                    WaveGuideDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.Dielectric, refPlane.WaveGuideParams.Dielectric);
                    WaveGuideDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.CutOffFrequency, refPlane.WaveGuideParams.CutOffFrequency);
                    adjustWGFreq(rotFreq);
                }

                // This is stored last, after any adjustment, so "TDROTFREQ" holds the
                // line-type-adjusted frequencies.
                double[] freqR = rotFreq.ToArray();
                NewDataIn("TDROTFREQ" + myTrace, ref freqR);
                // The gate is built only after "TDROTFREQ" is stored, because the display path in
                // CreateTdGate reads it back.
                if (mtTD.DomainType == AC_MiddleTierPublic.MTEnum.TDModeEnum.FreqWithTimeGate)
                {
                    CreateTdGate(mtTD, myTrip, myTrace);
                }
            }
            catch
            {
                // Failures from any step, including the nested CreateTdGate call, are reported
                // under this method's message.
                throw new CalException("BaseCal.CreateTdInit: Problem in cal class");
            }
        }


        /// <summary>
        /// Same steps and store keys as CreateTdInit. The difference is that calcBandPassWindow and
        /// calcLowPassWindow return DoubleVector windows through out parameters, which are stored
        /// by ref. It also calls CreateTdGate to build the gates.
        /// </summary>
        private void CreateTdInit_old(AC_MiddleTierPublic.PostProcessing.ITimeDomain mtTD, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, int myTrace)
        {
            try
            {
                // Create and set stimulus list
                int numOfPoints = channelAccessPoint.FrequencySweep.NumPoints;

                double[] freqList = new double[numOfPoints];
                for (int x = 0; x < numOfPoints; x++)
                {
                    freqList[x] = (channelAccessPoint.FrequencyList[channelAccessPoint.FrequencyIndexes[x]]);
                }

                NewDataIn("TDFREQ" + myTrace, ref freqList);

                var rSetup = mtTD.RangeSetup;
                var domain = mtTD.DomainType;
                var res = rSetup.Response;
                var rStart = rSetup.Start;
                var rStop = rSetup.Stop;
                var shape = rSetup.Shape;
                var dcTerm = rSetup.DCTerm;

                if (shape == AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.Dolph_Chebyshev)
                {
                    myTD.DolphGamma(mtTD.RangeSetup.DolphChebyShevGamma);

                }
                if (shape == AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.Kaiser_Bessel)
                {
                    myTD.KaiserBeta(mtTD.RangeSetup.KaiserBesselBeta);
                }

                DoubleVector window;
                DoubleVector windowLp;
                int zeroPoint;
                // Bandpass stores "TDBPWINDOW"; every other mode stores "TDLPWINDOW".
                if (domain == AC_MiddleTierPublic.MTEnum.TDModeEnum.Bandpass)
                {
                    myTD.calcBandPassWindow(numOfPoints, shape, out zeroPoint, out window);
                    NewDataIn("TDBPWINDOW" + myTrace, ref window);
                }
                else
                {
                    myTD.calcLowPassWindow(numOfPoints, shape, out zeroPoint, out windowLp);
                    NewDataIn("TDLPWINDOW" + myTrace, ref windowLp);
                }


                // Create and set window rotated frequency stimulus list
                List<double> rotFreq = new List<double>(numOfPoints);
                for (int x = 0; x < numOfPoints; x++)
                {
                    rotFreq.Add(channelAccessPoint.FrequencyList[channelAccessPoint.FrequencyIndexes[x]]);
                }

                // The uniform flag is only set when the sweep type is ListFewerPoint.
                if (channelAccessPoint.ActiveSweepType == AC_MiddleTierPublic.MTEnum.SweepTypeEnum.ListFewerPoint)
                {
                    isUniform = testForUniformFreqList(rotFreq);
                }

                // adjust the stimulus list based on the lineType
                var refPlane = channelAccessPoint.ReferencePlane;
                var lineType = refPlane.LineType;
                if (lineType == AC_MiddleTierPublic.MTEnum.LineType.Microstrip)
                {
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.EffectiveDielectric, refPlane.MicroStripParams.EffectiveDielectric);
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.StripWidth, refPlane.MicroStripParams.StripWidth);
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.SubstrateDielectric, refPlane.MicroStripParams.SubstrateDielectric);
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.SubstrateThickness, refPlane.MicroStripParams.SubstrateThickness);
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.Impedance, refPlane.MicroStripParams.Impedance);

                    adjustMSFreq(rotFreq);
                }
                else if (lineType == AC_MiddleTierPublic.MTEnum.LineType.Waveguide)
                {
                    WaveGuideDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.Dielectric, refPlane.WaveGuideParams.Dielectric);
                    WaveGuideDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.CutOffFrequency, refPlane.WaveGuideParams.CutOffFrequency);
                    adjustWGFreq(rotFreq);
                }

                // The adjusted list is stored before CreateTdGate runs, which that method's
                // display branch requires.
                double[] freqR = rotFreq.ToArray();
                NewDataIn("TDROTFREQ" + myTrace, ref freqR);
                if (mtTD.DomainType == AC_MiddleTierPublic.MTEnum.TDModeEnum.FreqWithTimeGate)
                {
                    CreateTdGate(mtTD, myTrip, myTrace);
                }
            }
            catch
            {
                throw new CalException("BaseCal.CreateTdInit: Problem in cal class");
            }
        }

        /// <summary>
        /// Checks whether successive frequency steps are equal within 10 in absolute terms. Fewer
        /// than two points return false, and exactly two points return true because the comparison
        /// loop does not run. Example: {1000, 1100, 1205, 1300} gives steps 100, 105 and 95, each
        /// within 10 of 100, so the result is true. {1000, 1100, 1250} gives steps 100 and 150, so
        /// the result is false.
        /// </summary>
        private bool testForUniformFreqList(List<double> rotFreq)
        {
            try
            {
                bool audit = true;
                // This tests whether the frequency list is fine or course
                // firstDelta is used to determine the sweep type
                double firstDelta = 0;
                // A copy of the input, so the caller's list is not changed. Only its first Count-1
                // entries are overwritten with steps; the last entry keeps the final frequency and
                // is never compared.
                var differenceList = new List<double>(rotFreq);
                int rotSize = rotFreq.Count;

                for (int x = 0; x < (rotSize - 1); x++)
                {
                    differenceList[x] = (rotFreq[x + 1] - rotFreq[x]);
                }

                if (rotSize >= 2)
                {
                    firstDelta = differenceList[0];
                }
                else
                {
                    audit = false;
                }

                // Starts at index 1 because step 0 is the reference. The tolerance is a fixed 10
                // rather than a fraction of the step, so it is loose for fine steps and tight for
                // coarse ones.
                for (int x = 1; x < (rotSize - 1); x++)
                {
                    // 10 Hz used to compare difference between sweep deltas
                    if (Math.Abs(differenceList[x] - firstDelta) > 10) // Comparing doubles
                    {
                        audit = false;
                        break;
                    }
                }
                return audit;
            }
            catch
            {
                throw new CalException("BaseCal.testForUniformFreqList: Problem in cal class");
            }
        }
        /// <summary>
        /// Transforms the trace's own InOutData in place and discards the gate. The input list
        /// stays the same object; only its elements are replaced once PerformTdCommon has filled
        /// the copy.
        /// </summary>
        public void PerformTd(AC_MiddleTierPublic.PostProcessing.ITimeDomain mtTD, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, int myTrace)
        {
            try
            {
                AC_MiddleTierPublic.MTEnum.TDSparamType mySpType;
                mySpType = checkSPType(myTrace);
                var IdataList = this.channelAccessPoint.TraceCollection[myTrace].InOutData;

                // A separate output list, so PerformTdCommon reads from and writes to different
                // lists. It starts as a copy of the input with the same length.
                List<FloatComplex> OdataList = new List<FloatComplex>(IdataList);
                List<FloatComplex> myGate;
                PerformTdCommon(mtTD, mySpType, myTrip, IdataList, OdataList, myTrace, out myGate);

                // copy output data to passed InOutData property
                for (int i = 0; i < OdataList.Count; i++)
                {
                    IdataList[i] = OdataList[i];
                }
            }
            catch
            {
                throw new CalException("BaseCal.PerformTd: Problem in cal class");
            }
        }

        /// <summary>
        /// Uses caller-supplied buffers and leaves the trace's InOutData untouched. The caller owns
        /// both lists, and the gate result is discarded.
        /// </summary>
        public void PerformTd(AC_MiddleTierPublic.PostProcessing.ITimeDomain mtTD, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, int myTrace, List<FloatComplex> myInBuffer, List<FloatComplex> myOutBuffer)
        {
            try
            {
                AC_MiddleTierPublic.MTEnum.TDSparamType mySpType;
                mySpType = checkSPType(myTrace);

                List<FloatComplex> myGate;
                PerformTdCommon(mtTD, mySpType, myTrip, myInBuffer, myOutBuffer, myTrace, out myGate);
            }
            catch
            {
                throw new CalException("BaseCal.PerformTd: Problem in cal class");
            }
        }

        /// <summary>
        /// Same as the in-place PerformTd overload, but it also returns the gate list produced by
        /// PerformTdCommon.
        /// </summary>
        public void PerformTd(AC_MiddleTierPublic.PostProcessing.ITimeDomain mtTD, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, int myTrace, out List<FloatComplex> myGate)
        {
            try
            {
                List<FloatComplex> IdataList = this.channelAccessPoint.TraceCollection[myTrace].InOutData;
                List<FloatComplex> OdataList = new List<FloatComplex>(IdataList);

                AC_MiddleTierPublic.MTEnum.TDSparamType mySpType;
                mySpType = checkSPType(myTrace);
                PerformTdCommon(mtTD, mySpType, myTrip, IdataList, OdataList, myTrace, out myGate);

                // copy output data to passed InOutData property
                for (int i = 0; i < OdataList.Count; i++)
                {
                    IdataList[i] = OdataList[i];
                }
            }
            catch
            {
                throw new CalException("BaseCal.PerformTd: Problem in cal class");
            }
        }

        /// <summary>
        /// Computes only the gate, through PerformTdCommonGate. No data buffers are read or
        /// written.
        /// </summary>
        public void PerformTdGate(AC_MiddleTierPublic.PostProcessing.ITimeDomain mtTD, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, int myTrace, out List<FloatComplex> myGate)
        {
            try
            {
                AC_MiddleTierPublic.MTEnum.TDSparamType mySpType;
                mySpType = checkSPType(myTrace);

                PerformTdCommonGate(mtTD, mySpType, myTrip, myTrace, out myGate);
            }
            catch
            {
                throw new CalException("BaseCal.PerformTd: Problem in cal class");
            }
        }

        /// <summary>
        /// Caller-supplied buffers as in the buffer overload, but the gate is also returned to the
        /// caller.
        /// </summary>
        public void PerformTd(AC_MiddleTierPublic.PostProcessing.ITimeDomain mtTD, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, int myTrace, out List<FloatComplex> myGate, List<FloatComplex> myInBuffer, List<FloatComplex> myOutBuffer)
        {
            try
            {
                AC_MiddleTierPublic.MTEnum.TDSparamType mySpType;
                mySpType = checkSPType(myTrace);
                PerformTdCommon(mtTD, mySpType, myTrip, myInBuffer, myOutBuffer, myTrace, out myGate);
            }
            catch
            {
                throw new CalException("BaseCal.PerformTd: Problem in cal class");
            }
        }


        /// <summary>
        /// Classifies the trace as Reflection or Transmission for the time-domain calls. The
        /// default is Transmission, so any response not listed below, such as S42, S34 or S43,
        /// counts as transmission.
        /// </summary>
        private AC_MiddleTierPublic.MTEnum.TDSparamType checkSPType(int myTrace)
        {
            AC_MiddleTierPublic.MTEnum.TDSparamType mySpType = AC_MiddleTierPublic.MTEnum.TDSparamType.Transmission;
            AC_MiddleTierPublic.MTEnum.ResponseEnum res = this.channelAccessPoint.TraceCollection[myTrace].TraceResponseName;
            // The cast to IResponseSetting happens for every trace, not only for Arb1paramDef. If
            // Response does not implement that interface, the cast throws, and each caller turns
            // that into a CalException.
            AC_MiddleTierPublic.MTEnum.ParamDefEnum n = ((AC_MiddleTierPublic.IResponseSetting)this.channelAccessPoint.TraceCollection[myTrace].Response).Numerator;
            AC_MiddleTierPublic.MTEnum.ParamDefEnum d = ((AC_MiddleTierPublic.IResponseSetting)this.channelAccessPoint.TraceCollection[myTrace].Response).Denominator;
            switch (res)
            {
                // Single-port reflection parameters S11 to S44 count as reflection.
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.S11:
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.S22:
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.S33:
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.S44:
                    mySpType = AC_MiddleTierPublic.MTEnum.TDSparamType.Reflection;
                    break;
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.S21:
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.S12:
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.S13:
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.S31:
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.S23:
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.S32:
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.S14:
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.S41:
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.S24:
                    mySpType = AC_MiddleTierPublic.MTEnum.TDSparamType.Transmission;
                    break;
                // B1 and B2 are also treated as reflection.
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.B1:
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.B2:
                    mySpType = AC_MiddleTierPublic.MTEnum.TDSparamType.Reflection;
                    break;
                // For a ratio response, the result is Reflection when the numerator and
                // denominator form one of the listed pairs. Each pair shares its second port
                // index: S21 with S31, S32 with S12, S13 with S23, S24 with S14, in either order.
                // So n=S21, d=S31 gives Reflection, while n=S21, d=S41 gives Transmission.
                case AC_MiddleTierPublic.MTEnum.ResponseEnum.Arb1paramDef:
                    if ((n == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S21) && (d == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S31))
                    {
                        mySpType = AC_MiddleTierPublic.MTEnum.TDSparamType.Reflection;
                    }
                    else if ((n == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S31) && (d == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S21))
                    {
                        mySpType = AC_MiddleTierPublic.MTEnum.TDSparamType.Reflection;
                    }
                    else if ((n == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S32) && (d == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S12))
                    {
                        mySpType = AC_MiddleTierPublic.MTEnum.TDSparamType.Reflection;
                    }
                    else if ((n == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S12) && (d == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S32))
                    {
                        mySpType = AC_MiddleTierPublic.MTEnum.TDSparamType.Reflection;
                    }
                    else if ((n == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S13) && (d == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S23))
                    {
                        mySpType = AC_MiddleTierPublic.MTEnum.TDSparamType.Reflection;
                    }
                    else if ((n == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S23) && (d == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S13))
                    {
                        mySpType = AC_MiddleTierPublic.MTEnum.TDSparamType.Reflection;
                    }
                    else if ((n == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S24) && (d == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S14))
                    {
                        mySpType = AC_MiddleTierPublic.MTEnum.TDSparamType.Reflection;
                    }
                    else if ((n == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S14) && (d == AC_MiddleTierPublic.MTEnum.ParamDefEnum.S24))
                    {
                        mySpType = AC_MiddleTierPublic.MTEnum.TDSparamType.Reflection;
                    }
                    else
                    {
                        mySpType = AC_MiddleTierPublic.MTEnum.TDSparamType.Transmission;
                    }
                    break;
            }
            return (mySpType);
        }
    }
}
