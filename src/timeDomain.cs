/*
 * Turns swept-frequency S-parameter data into time-domain responses and time-gated spectra, using
 * NMath vectors and a chirp z-transform. Low-pass transforms mirror the sweep with conjugates
 * around a DC term into 2*freqPoints+1 samples. Band-pass transforms use the sweep as measured,
 * and the Disp variants replace the chirp z-transform with a direct summation. Gating takes the
 * data to time, multiplies by a gate built from a tapered pulse, returns to frequency, and divides
 * by a unit-magnitude reference put through the same steps. Each _Fast_Pre method computes that
 * reference as calData for the matching _Fast method, so both calls need the same sweep, gate,
 * window and settings.
 */
using System;
using CenterSpace.NMath.Core;
using System.IO;

namespace Rendalor.Calibration
{
    /// <summary>
    /// Instances carry only the debug flag and the four Dolph and Kaiser shape parameters. All
    /// transform data lives in locals and out parameters, except the static dcValue, which every
    /// instance shares.
    /// </summary>
    public class timeDomain
    {
        /// <summary>
        /// When true, writeStandard writes intermediate vectors to text files. It is false at
        /// construction, and nothing in this class sets it.
        /// </summary>
        protected bool DJ_DEBUG = false;
        /// <summary>
        /// Dolph parameter for gate shapes of type DOLPH in the createGate family. A value of 40
        /// becomes a level of 100 in DolphWindow_original (10^(gamma/20)) and 0.01 in
        /// DolphWindow_Fast (10^(-gamma/20)).
        /// </summary>
        double m_DolphGammaGate = 40.0; //[dB]
        /// <summary>
        /// The setters only store the value. It takes effect the next time a window or gate of that
        /// shape is built.
        /// </summary>
        public void DolphGammaGate(double dcReal)
        {
            m_DolphGammaGate = dcReal;
        }
        /// <summary>
        /// Dolph parameter for data windows of type DOLPH, read by the calc*Window methods,
        /// comWindowL and calcLowPassStep_Fast.
        /// </summary>
        double m_DolphGamma = 40.0; //[dB]
        public void DolphGamma(double dcReal)
        {
            m_DolphGamma = dcReal;
        }
        /// <summary>
        /// Kaiser beta for data windows of type KAISER. It scales the argument of besseli0 in
        /// KaiserWindow, so larger values taper the ends more.
        /// </summary>
        double m_KaiserBeta = 0.5; // usual range 0.5-1.5
        public void KaiserBeta(double dcReal)
        {
            m_KaiserBeta = dcReal;
        }
        /// <summary>
        /// Kaiser beta used only when a gate is built with gate shape KAISER.
        /// </summary>
        double m_KaiserBetaGate = 0.5; // usual range 0.5-1.5
        public void KaiserBetaGate(double dcReal)
        {
            m_KaiserBetaGate = dcReal;
        }

        /// <summary>
        /// Static, so a DCValue call on any instance changes the DC sample that doubleSidedData and
        /// doubleSidedFillData insert for USER_DC_TERM and for unlisted options. calcLPFGT and
        /// calcLPFGT_Fast(_Pre) swap it to 1+0j around their reference spectrum and then restore
        /// it.
        /// </summary>
        static DoubleComplex dcValue = new DoubleComplex(0.0, 0.0);
        /// <summary>
        /// The constructor has one side effect: initializeTD runs one band-pass gate computation.
        /// </summary>
        public timeDomain()
        {
            this.initializeTD();
        }

        /// <summary>
        /// Runs CreateBandPassGate_Fast once on a three-point sweep at 1E9, 2E9 and 3E9 with range
        /// -1E-9..4E-9 and gate 0..1E-9, then discards the outputs. With freqPoints 3 this builds a
        /// 202-coefficient pulse and evaluates it at 2 time samples.
        /// </summary>
        private void initializeTD()
        {
            //static initialization
            double[] dummy1 = new double[3] { 1E9, 2E9, 3E9 };
            int TDPoints;
            double[] dummy2;
            // antigate is false here, so the 1.0000001 inversion in CreateBandPassGate_Fast is not
            // exercised.
            this.CreateBandPassGate_Fast(3, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.TWO_PORT, dummy1, -1E-9, 4E-9, 0E-9, 1E-9, false, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.RECTANGULAR, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.MINIMUM, out TDPoints, out dummy2);
        }

        /// <summary>
        /// Replaces the shared static DC sample. The new value applies to all later low-pass
        /// transforms that use USER_DC_TERM or an unlisted dcOption, in every instance.
        /// </summary>
        public void DCValue(double dcReal, double dcImag)
        {
            dcValue = new DoubleComplex(dcReal, dcImag);
        }

        /// <summary>
        /// Chooses how the transforms scale time. Reflection1 doubles start and step, Transmission2
        /// halves the start and quarters the low-pass step, and Reflection2 and Transmission1 both
        /// take the unscaled else branches.
        /// </summary>
        public enum RT_Type
        {
            Reflection1,
            Reflection2,
            Transmission1,
            Transmission2,
        }

        /// <summary>
        /// Maps the S-parameter and trip definition to an RT_Type. S11 gives Reflection1 for
        /// TWO_PORT or ONE_PORT_REFLECTION and Reflection2 for TWO_PORT_REFLECTION. S21 gives
        /// Transmission1 for TWO_PORT or ONE_PORT_REFLECTION and Transmission2 for
        /// TWO_PORT_REFLECTION. Any other pair keeps the initial Reflection1.
        /// </summary>
        public RT_Type checkRTLogic1(AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip)
        {
            RT_Type decision = RT_Type.Reflection1;
            if (mySparamType == AC_MiddleTierPublic.MTEnum.TDSparamType.S11 && myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.TWO_PORT)
            {
                decision = RT_Type.Reflection1;  // S-11 is reflection, a bit sloppy
            }
            else if (mySparamType == AC_MiddleTierPublic.MTEnum.TDSparamType.S11 && myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.ONE_PORT_REFLECTION)
            {
                decision = RT_Type.Reflection1;  // S-11 is reflection, a bit sloppy
            }
            else if (mySparamType == AC_MiddleTierPublic.MTEnum.TDSparamType.S11 && myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.TWO_PORT_REFLECTION)
            {
                decision = RT_Type.Reflection2;  // round trip
            }
            else if (mySparamType == AC_MiddleTierPublic.MTEnum.TDSparamType.S21 && myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.TWO_PORT)
            {
                decision = RT_Type.Transmission1;  // s-21 is transmission
            }
            else if (mySparamType == AC_MiddleTierPublic.MTEnum.TDSparamType.S21 && myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.ONE_PORT_REFLECTION)
            {
                decision = RT_Type.Transmission1;  // s-21 is transmission
            }
            else if (mySparamType == AC_MiddleTierPublic.MTEnum.TDSparamType.S21 && myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.TWO_PORT_REFLECTION)
            {
                decision = RT_Type.Transmission2;  // round trip
            }

            return decision;
        }

        /// <summary>
        /// Returns a window whose samples sum to 1. The chosen UA window already sums to nPoints,
        /// and dividing by its sum rescales it; a 4-point RECTANGULAR window gives 0.25 per sample.
        /// DOLPH and KAISER have no case here and fall to the nominal shape. Any exception from
        /// building or scaling is replaced by a CalException that carries only the message text.
        /// </summary>
        public DoubleVector calcNormalizedWindow(int nPoints, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType)
        {
            try
            {
                DoubleVector mRetWindow = new DoubleVector(nPoints);

                switch (windowType)
                {
                    case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.RECTANGULAR:
                        mRetWindow = rectWindowUA(nPoints);
                        break;
                    case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.NORMAL:
                        mRetWindow = nominalWindowUA(nPoints);
                        break;
                    case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.LOW_SIDELOBE:
                        mRetWindow = lowWindowUA(nPoints);
                        break;
                    case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.MIN_SIDELOBE:
                        mRetWindow = minWindowUA(nPoints);
                        break;
                    default:
                        mRetWindow = nominalWindowUA(nPoints);
                        break;
                }
                // wsum is nPoints for every shape listed, because the UA functions scale their
                // samples to sum to nSize.
                double wsum = NMathFunctions.Sum(mRetWindow);
                mRetWindow = mRetWindow / wsum;
                return mRetWindow;
            }
            catch
            {
                throw new CalException("calcNormalizedWindow: Problem in cal class");
            }
        }

        /// <summary>
        /// The window length 2*freqPoints+1 equals the mirrored spectrum that calcLowPass
        /// multiplies element by element, e.g. 201 samples for 100 frequencies. Every shape comes
        /// back scaled so its samples sum to tdPoints, so the mean sample is 1.
        /// </summary>
        public void calcLowPassWindow(int freqPoints, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, out int tdPoints, out DoubleVector tdWindow)
        {
            // tdPoints is reported back so the caller can size the time-domain result to match.
            tdPoints = 2 * freqPoints + 1;
            switch (windowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.RECTANGULAR:
                    tdWindow = rectWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.NORMAL:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.LOW_SIDELOBE:
                    tdWindow = lowWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.MIN_SIDELOBE:
                    tdWindow = minWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.DOLPH:
                    tdWindow = DolphWindowUA(tdPoints, m_DolphGamma);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.KAISER:
                    tdWindow = KaiserWindowUA(tdPoints, m_KaiserBeta);
                    break;
                default:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
            }
        }

        /// <summary>
        /// List version for band-pass data. It fills freqPoints-1 samples, matching the tdPoints of
        /// calcBandPass; the caller's list is cleared and refilled in place.
        /// </summary>
        public void calcBandPassWindowL(int freqPoints, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, out int tdPoints, System.Collections.Generic.List<double> tdWindow)
        {
            tdPoints = freqPoints - 1;
            comWindowL(windowType, tdPoints, tdWindow);
        }

        /// <summary>
        /// List version of calcLowPassWindow, with the same 2*freqPoints+1 samples.
        /// </summary>
        public void calcLowPassWindowL(int freqPoints, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, out int tdPoints, System.Collections.Generic.List<double> tdWindow)
        {
            tdPoints = 2 * freqPoints + 1;
            comWindowL(windowType, tdPoints, tdWindow);
        }

        /// <summary>
        /// List version for the display gating path, with freqPoints samples to match nnn in
        /// calcBPFGT_Fast_Disp. Unlike calcBandPassFGTWindowDisp, it supports DOLPH and KAISER.
        /// </summary>
        public void calcBandPassFGTWindowDispL(int freqPoints, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, out int tdPoints, System.Collections.Generic.List<double> tdWindow)
        {
            tdPoints = freqPoints;
            comWindowL(windowType, tdPoints, tdWindow);
        }

        /// <summary>
        /// List version for low-pass gating. 2*freqPoints+401 is the mirrored length of the sweep
        /// extended by 200 points, 2*(freqPoints+200)+1.
        /// </summary>
        public void calcLowPassFGTWindowL(int freqPoints, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, out int tdPoints, System.Collections.Generic.List<double> tdWindow)
        {
            tdPoints = 2 * freqPoints + 401;
            comWindowL(windowType, tdPoints, tdWindow);
        }

        /// <summary>
        /// List version for band-pass gating. freqPoints+199 covers the sweep padded by 100 points
        /// below and 99 above.
        /// </summary>
        public void calcBandPassFGTWindowL(int freqPoints, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, out int tdPoints, System.Collections.Generic.List<double> tdWindow)
        {
            tdPoints = freqPoints + 199;
            comWindowL(windowType, tdPoints, tdWindow);
        }

        /// <summary>
        /// Fills tdWindow in place. Every shape except RECTANGULAR is passed UnitArea true and
        /// scaled to sum to tdPoints; RECTANGULAR is all ones and already sums to tdPoints, so
        /// every result has mean 1.
        /// </summary>
        private void comWindowL(AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, int tdPoints, System.Collections.Generic.List<double> tdWindow)
        {
            switch (windowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.RECTANGULAR:
                    rectWindowUA(tdPoints, tdWindow, false);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.NORMAL:
                    nominalWindowUA(tdPoints, tdWindow, true);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.LOW_SIDELOBE:
                    lowWindowUA(tdPoints, tdWindow, true);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.MIN_SIDELOBE:
                    minWindowUA(tdPoints, tdWindow, true);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.DOLPH:
                    DolphWindowUA(tdPoints, tdWindow, m_DolphGamma, true);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.KAISER:
                    KaiserWindowUA(tdPoints, tdWindow, m_KaiserBeta, true);
                    break;

                default:
                    nominalWindowUA(tdPoints, tdWindow, true);
                    break;
            }
        }

        /// <summary>
        /// DoubleVector form for the low-pass gating path. It returns 2*freqPoints+401 samples (601
        /// for 100 frequencies), the nnn that calcLPFGT_Fast and calcLPFGT_Fast_Pre index the
        /// window with.
        /// </summary>
        public void calcLowPassFGTWindow(int freqPoints, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, out int tdPoints, out DoubleVector tdWindow)
        {
            tdPoints = 2 * freqPoints + 401;
            switch (windowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.RECTANGULAR:
                    tdWindow = rectWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.NORMAL:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.LOW_SIDELOBE:
                    tdWindow = lowWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.MIN_SIDELOBE:
                    tdWindow = minWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.DOLPH:
                    tdWindow = DolphWindowUA(tdPoints, m_DolphGamma);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.KAISER:
                    tdWindow = KaiserWindowUA(tdPoints, m_KaiserBeta);
                    break;
                default:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
            }
        }

        /// <summary>
        /// Band-pass gating window of freqPoints+199 samples, the nnn of calcBPFGT_Fast and
        /// calcBPFGT_Fast_Pre.
        /// </summary>
        public void calcBandPassFGTWindow(int freqPoints, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, out int tdPoints, out DoubleVector tdWindow)
        {
            tdPoints = freqPoints + 199;
            switch (windowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.RECTANGULAR:
                    tdWindow = rectWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.NORMAL:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.LOW_SIDELOBE:
                    tdWindow = lowWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.MIN_SIDELOBE:
                    tdWindow = minWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.DOLPH:
                    tdWindow = DolphWindowUA(tdPoints, m_DolphGamma);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.KAISER:
                    tdWindow = KaiserWindowUA(tdPoints, m_KaiserBeta);
                    break;
                default:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
            }
        }

        /// <summary>
        /// Display gating window of freqPoints samples. DOLPH and KAISER have no case here and fall
        /// to the nominal shape.
        /// </summary>
        public void calcBandPassFGTWindowDisp(int freqPoints, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, out int tdPoints, out DoubleVector tdWindow)
        {
            tdPoints = freqPoints;
            switch (windowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.RECTANGULAR:
                    tdWindow = rectWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.NORMAL:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.LOW_SIDELOBE:
                    tdWindow = lowWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.MIN_SIDELOBE:
                    tdWindow = minWindowUA(tdPoints);
                    break;
                default:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
            }
        }

        /// <summary>
        /// Band-pass transform window of freqPoints-1 samples. calcBandPass multiplies exactly that
        /// many spectrum points, so the last sweep point gets no window value.
        /// </summary>
        public void calcBandPassWindow(int freqPoints, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, out int tdPoints, out DoubleVector tdWindow)
        {
            tdPoints = freqPoints - 1;
            switch (windowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.RECTANGULAR:
                    tdWindow = rectWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.NORMAL:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.LOW_SIDELOBE:
                    tdWindow = lowWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.MIN_SIDELOBE:
                    tdWindow = minWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.DOLPH:
                    tdWindow = DolphWindowUA(tdPoints, m_DolphGamma);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.KAISER:
                    tdWindow = KaiserWindowUA(tdPoints, m_KaiserBeta);
                    break;
                default:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
            }
        }

        /// <summary>
        /// Transforms a one-sided sweep into 2*freqPoints+1 complex time samples. The spectrum is
        /// mirrored with conjugates around a DC term chosen by dcOption and multiplied by window.
        /// It is then evaluated by the chirp z-transform on the time grid vt + i*dt, and each
        /// sample is phase-rotated and divided by tdPoints. A sweep that starts one step above DC
        /// is mirrored directly; otherwise the gap down to DC is filled using myExtrapType.
        /// </summary>
        public void calcLowPass(int freqPoints, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, ref double[] freq, DoubleComplexVector spData, double startRange, double stopRange, ref DoubleVector window, AC_MiddleTierPublic.MTEnum.TDDCTerm dcOption, AC_MiddleTierPublic.MTEnum.TDExtrapolationMethodType myExtrapType, out int tdPoints, out DoubleComplexVector tdAR)
        {
            // ranges are from GUI input and are therefore in ns - change to seconds
            startRange = startRange * 1E9;
            // After the 1E9 scaling an input of 2E-9 becomes 2.0. Frequencies are divided by 1E9
            // below, so every product of frequency and time stays the same as with the unscaled
            // values.
            stopRange = stopRange * 1E9;

            // Two-sided length: freqPoints positive samples, their freqPoints conjugates, and one
            // DC sample.
            tdPoints = 2 * freqPoints + 1;
            tdAR = new DoubleComplexVector(tdPoints);

            RT_Type RTType = RT_Type.Reflection1;
            // RTType selects the time grid below. Reflection2 and Transmission1 share the final
            // else branch.
            RTType = checkRTLogic1(mySparamType, myTrip);
            //					updated on 03/21/2006

            double delt = stopRange - startRange;
            double vt, dt;

            double freqSpan = freq[freqPoints - 1];
            double dtFreq = 1 / (2.0 * freqSpan);

            // Example with the scaled range 0..10 and freqPoints 100: Reflection1 gives vt 0 and
            // dt 0.1, so 201 samples span 20, twice the range; Transmission2 gives dt 0.025, a
            // span of 5; the else branch gives dt 0.05, a span of 10. Reflection1 also doubles vt,
            // so a start of 3 becomes 6.
            if (RTType == RT_Type.Reflection1)
            {
                vt = startRange * 2.0;
                dt = delt / (freqPoints);
            }
            else if (RTType == RT_Type.Transmission2)
            {
                vt = startRange / 2.0;
                dt = delt / (2 * freqPoints);
                dt = dt / 2;
            }
            else
            {
                vt = startRange;
                dt = delt / (2 * freqPoints);
            }

            // updated with extrapolation for missing points
            double df = (freq[1] - freq[0]) / 1e9;
            // df and fholder are the step and first frequency in units of 1E9 Hz. When they are
            // equal, the sweep lies on the grid k*df starting at k=1, so mirroring places DC
            // exactly one step below the first point. The test is an exact floating-point
            // comparison.
            double fholder = freq[0] / 1.0E9;
            DoubleComplexVector inSP;
            double[] tvec;

            if (df == fholder)
            {
                inSP = doubleSidedData(freqPoints, spData, dcOption);
                // update fvec
                tvec = doubleSidedFreq(freqPoints, freq);
            }
            else
            {
                // ifill counts the grid points missing between DC and the first measured
                // frequency: a first point of 3 with step 1 gives 3/1-1 = 2 points, at 1 and 2.
                // The vectors stay 2*freqPoints+1 long, so after the filled points only the first
                // freqPoints-ifill measured points are placed.
                int ifill = (int)(fholder / df) - 1;
                //extrapolate data
                inSP = doubleSidedFillData(freqPoints, spData, dcOption, ifill, myExtrapType);
                // update fvec
                tvec = doubleSidedFillFreq(freqPoints, freq, df, ifill);
            }

            // fsp is the windowed two-sided spectrum that is handed to the transform.
            DoubleComplexVector fsp = new DoubleComplexVector(tdPoints);
            // apply window function

            for (int ilp = 0; ilp < tdPoints; ilp++)
            {
                // window is read at indices 0..tdPoints-1, so it needs at least 2*freqPoints+1
                // entries, as calcLowPassWindow returns.
                fsp[ilp] = inSP[ilp] * window[ilp];
            }

            // inverse fft

            // czt parameters
            int M = tdPoints;
            // With Ao = 2*pi*df, fStartPhasor = exp(-j*Ao*vt) and fMultPhasor = exp(j*Ao*dt) place
            // output sample i at time vt + i*dt for a spectrum stepping by df.
            double Wo = vt;
            double Wd = dt;
            double Ao = 2 * Math.PI * df;
            // tvec[0] is the most negative frequency of the two-sided grid, in Hz (hence the
            // division by 1E9); in the plain path it is -freq[freqPoints-1]. The transform counts
            // spectrum samples from index 0, and the rotation below multiplies sample i by
            // exp(j*Ad*t) so that index 0 is treated as this frequency.
            double Ad = 2 * Math.PI * tvec[0] / 1.0E9;

            DoubleComplex fStartPhasor;
            DoubleComplex fMultPhasor;
            // fStartPhasor = exp(-1j*Ao*Wo);
            fStartPhasor = new DoubleComplex(0, -Ao * Wo);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            // fMultPhasor = exp(1j*Ao*Wd);
            fMultPhasor = new DoubleComplex(0, Ao * Wd);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            tdAR = new DoubleComplexVector(M);
            // czt

            DoubleComplexVector tdARtemp = new DoubleComplexVector(M);

            // tdAR receives M = tdPoints time samples. They are corrected in place by the loop
            // that follows.
            Transforms.czt(fsp, tdAR, M, fMultPhasor, fStartPhasor);
            // now, extrapolate to the correct starting point
            // rotAng = exp(1j*fholder*2*pi*t)
            {
                DoubleComplex rotAng;

                // Each sample gets exp(j*Ad*(vt+i*dt)) divided by tdPoints. The division turns the
                // transform sum into an average over the spectrum samples.
                for (int ilp2 = 0; ilp2 < tdPoints; ilp2++)
                {
                    rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (vt + ilp2 * dt)));
                    rotAng = rotAng / tdPoints;
                    tdAR[ilp2] = tdAR[ilp2] * rotAng;
                }
            }
            return;
        }


        /// <summary>
        /// Full low-pass gating in one call. It builds the gate on the output grid and runs
        /// calcLPFGT for the gated spectrum spDataFGT. It then repeats the calcLowPass transform
        /// with a window chosen by windowType to fill tdAR, and sets tdARGated to tdAR times the
        /// gate. DOLPH and KAISER windowType values fall to the nominal window here. timelist gives
        /// each sample's time in the caller's units.
        /// </summary>
        public void zobs_calcLowPassFGT(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, double[] freq, DoubleComplexVector spData, double startRange, double stopRange, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum gateWindowType, AC_MiddleTierPublic.MTEnum.TDDCTerm dcOption, out int tdPoints, out double[] timelist, out DoubleComplexVector tdAR, out double[] gate, out DoubleComplexVector tdARGated, out DoubleComplexVector spDataFGT)
        {
            // ranges are from GUI input and are therefore in ns - change to seconds
            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;
            startGate = startGate * 1E9;
            stopGate = stopGate * 1E9;

            tdPoints = 2 * freqPoints + 1;
            tdAR = new DoubleComplexVector(tdPoints);
            tdARGated = new DoubleComplexVector(tdPoints);
            // createGate returns 2*freqPoints+1 gate samples over the range. With antigate set,
            // each sample becomes 1 minus itself, so 0.2 becomes 0.8.
            gate = createGate(freqPoints, freq, startRange, stopRange, startGate, stopGate, antigate, gateWindowType);
            // invert gate if asserted
            if (antigate)
            {
                for (int ii = 0; ii < tdPoints; ii++)
                {
                    gate[ii] = 1.0 - gate[ii];
                }
            }// if (antigate)

            timelist = new double[tdPoints];

            RT_Type RTType = RT_Type.Reflection1;
            RTType = checkRTLogic1(mySparamType, myTrip);
            // calcLPFGT always receives a nominal window of 2*freqPoints+401 samples, whatever
            // windowType is; windowType only affects tdAR.
            DoubleVector window = nominalWindowUA((2 * freqPoints + 401));
            calcLPFGT(freqPoints, myTrip, freq, spData, startGate, stopGate, antigate, RTType, window, gateWindowType, out spDataFGT);

            double delt = stopRange - startRange;
            double vt, dt;

            double freqSpan = freq[freqPoints - 1];
            double dtFreq = 1 / (2.0 * freqSpan);

            // All three branches reduce to start + ii*delt/(2*freqPoints). Reflection1 doubles vt
            // and the step and divides by 2 afterwards, and Transmission2 halves them and
            // multiplies by 2. With start 1E-9 (scaled to 1.0), timelist[0] is 1.0*1.0E-9 = 1E-9
            // in every case. The 1.0E-9 factor undoes the earlier 1E9 scaling.
            if (RTType == RT_Type.Reflection1)
            {
                vt = startRange * 2.0;
                dt = delt / (freqPoints);
                for (int ii = 0; ii < tdPoints; ii++)
                {
                    timelist[ii] = (vt + ii * dt) / 2 * 1.0E-9;
                }
            }
            else if (RTType == RT_Type.Transmission2)
            {
                vt = startRange / 2.0;
                dt = delt / (2 * freqPoints);
                dt = dt / 2;
                for (int ii = 0; ii < tdPoints; ii++)
                {
                    timelist[ii] = (vt + ii * dt) * 2.0 * 1.0E-9;
                }
            }
            else
            {
                vt = startRange;
                dt = delt / (2 * freqPoints);
                for (int ii = 0; ii < tdPoints; ii++)
                {
                    timelist[ii] = (vt + ii * dt) * 1.0E-9;
                }
            }
            // The sweep is mirrored directly here, without the ifill branch of calcLowPass, so
            // freq[0] is placed one grid step above DC.
            DoubleComplexVector inSP = doubleSidedData(freqPoints, spData, dcOption);
            double[] tvec = doubleSidedFreq(freqPoints, freq);
            DoubleVector tdWindow;

            switch (windowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.RECTANGULAR:
                    tdWindow = rectWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.NORMAL:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.LOW_SIDELOBE:
                    tdWindow = lowWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.MIN_SIDELOBE:
                    tdWindow = minWindowUA(tdPoints);
                    break;
                default:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
            }
            // apply window function

            DoubleComplexVector fsp = new DoubleComplexVector(tdPoints);
            for (int ilp = 0; ilp < tdPoints; ilp++)
            {
                fsp[ilp] = inSP[ilp] * tdWindow[ilp];
            }

            // inverse fft

            // czt parameters
            double df2 = (freq[1] - freq[0]) / 1.0E9;
            int M = tdPoints;
            double Wo = vt;
            double Wd = dt;
            // df2 plays the role of df in calcLowPass, in units of 1E9 Hz.
            double Ao = 2 * Math.PI * df2;
            double Ad = 2 * Math.PI * tvec[0] / 1.0E9;

            DoubleComplex fStartPhasor;
            DoubleComplex fMultPhasor;

            // fStartPhasor = exp(-1j*Ao*Wo);
            fStartPhasor = new DoubleComplex(0, -Ao * Wo);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);

            // fMultPhasor = exp(1j*Ao*Wd);
            fMultPhasor = new DoubleComplex(0, Ao * Wd);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            tdAR = new DoubleComplexVector(M);
            // czt

            DoubleComplexVector tdARtemp = new DoubleComplexVector(M);
            Transforms.czt(fsp, tdAR, M, fMultPhasor, fStartPhasor);
            // now, extrapolate to the correct starting point
            // rotAng = exp(1j*fholder*2*pi*t)
            for (int i0 = 0; i0 < tdPoints; i0++)
            {
                // This is the same rotation and 1/tdPoints scaling as calcLowPass. The gated
                // sample uses the gate at the same index, so gate must have at least tdPoints
                // entries.
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (vt + i0 * dt)));
                rotAng = rotAng / tdPoints;
                tdAR[i0] = tdAR[i0] * rotAng;
                tdARGated[i0] = tdAR[i0] * gate[i0];
            }
        }


        /// <summary>
        /// Gates a low-pass spectrum using the precomputed reference. It scales the gate times,
        /// picks RTType and hands over to calcLPFGT_Fast. calData must come from
        /// calcLowPassFGT_Fast_Pre with the same freqPoints, freq, gate limits, antigate, window,
        /// gate array and S-parameter and trip settings. window and gate must each have
        /// 2*freqPoints+401 samples, as calcLowPassFGTWindow and calcLPFGT_Gate return.
        /// </summary>
        public void calcLowPassFGT_Fast(int freqPoints, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, ref double[] freq, DoubleComplexVector spData, double startRange, double stopRange, double startGate, double stopGate, bool antigate, ref DoubleVector window, ref double[] gate, AC_MiddleTierPublic.MTEnum.TDDCTerm dcOption, DoubleComplexVector calData, out int tdPoints, out DoubleComplexVector spDataFGT)
        {
            // ranges are from GUI input and are therefore in ns - change to seconds
            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;
            startGate = startGate * 1E9;
            stopGate = stopGate * 1E9;

            // tdPoints is only reported; the gated spectrum spDataFGT has the same length as
            // spData.
            tdPoints = 2 * freqPoints + 1;

            RT_Type RTType = RT_Type.Reflection1;
            RTType = checkRTLogic1(mySparamType, myTrip);

            calcLPFGT_Fast(freqPoints, myTrip, freq, spData, startGate, stopGate, antigate, RTType, window, gate, calData, out spDataFGT);
        }

        /// <summary>
        /// Builds the calData reference for calcLowPassFGT_Fast from the sweep layout, gate and
        /// window alone. It reads no measured data, so one call can serve every dataset measured
        /// with the same settings.
        /// </summary>
        public void calcLowPassFGT_Fast_Pre(int freqPoints, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, double startRange, double stopRange, double startGate, double stopGate, bool antigate, DoubleVector window, double[] gate, AC_MiddleTierPublic.MTEnum.TDDCTerm dcOption, out int tdPoints, out DoubleComplexVector calData)
        {
            // ranges are from GUI input and are therefore in ns - change to seconds
            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;
            startGate = startGate * 1E9;
            stopGate = stopGate * 1E9;

            tdPoints = 2 * freqPoints + 1;
            RT_Type RTType = RT_Type.Reflection1;
            RTType = checkRTLogic1(mySparamType, myTrip);

            // With antigate set, calcLPFGT_Fast_Pre inverts the caller's gate array in place, and
            // that array is what a later calcLowPassFGT_Fast call receives.
            calcLPFGT_Fast_Pre(freqPoints, myTrip, freq, startGate, stopGate, antigate, RTType, window, gate, out calData);
        }

        /// <summary>
        /// Gate on the 2*freqPoints+1 output grid of calcLowPass. With antigate, samples where the
        /// gate is 1 become 1E-7 rather than 0, because the inversion subtracts from 1.0000001.
        /// </summary>
        public void CreateLowPassGate_Fast(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, double startRange, double stopRange, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum gateWindowType, AC_MiddleTierPublic.MTEnum.TDDCTerm dcOption, out int tdPoints, out double[] gate)
        {
            // ranges are from GUI input and are therefore in ns - change to seconds
            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;
            startGate = startGate * 1E9;
            stopGate = stopGate * 1E9;

            tdPoints = 2 * freqPoints + 1;

            // createGate clamps the gate limits into the range before building the pulse.
            gate = createGate(freqPoints, freq, startRange, stopRange, startGate, stopGate, antigate, gateWindowType);
            // invert gate if asserted
            if (antigate)
            {
                // double precision requires a non-zero value for proper min/max determination
                double myNonZeroDenormValue = 1.0000001;
                for (int ii = 0; ii < tdPoints; ii++)
                {
                    gate[ii] = myNonZeroDenormValue - gate[ii];
                }
            }// if (antigate)
        }

        /// <summary>
        /// Step response: runs zobs_calcLowPassFGT, then replaces tdAR with the running sum of its
        /// real parts times tScaleFactor and recomputes tdARGated. The imaginary parts of the
        /// impulse response are dropped. The gate, timelist and spDataFGT come unchanged from the
        /// inner call.
        /// </summary>
        public void zobs_calcLowPassFGTStep(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, double[] freq, DoubleComplexVector spData, double startRange, double stopRange, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum gateWindowType, AC_MiddleTierPublic.MTEnum.TDDCTerm dcOption, out int tdPoints, out double[] timelist, out DoubleComplexVector tdAR, out double[] gate, out DoubleComplexVector tdARGated, out DoubleComplexVector spDataFGT)
        {
            // call calcLowPassFGT to keep everything consistent
            zobs_calcLowPassFGT(freqPoints, myTrip, mySparamType, freq, spData, startRange, stopRange, startGate, stopGate, antigate, windowType, gateWindowType, dcOption, out tdPoints, out timelist, out tdAR, out gate, out tdARGated, out spDataFGT);

            // The NORMAL and MIN_SIDELOBE factors equal the alpha0 constants of nominalWindowUA
            // and minWindowUA. calcLowPassStep_Fast uses the same table and computes DOLPH and
            // KAISER factors as the mean of the raw window.
            double windowScaleFactor = 1d;

            switch (windowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.RECTANGULAR:
                    windowScaleFactor = 1.0;
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.NORMAL:
                    windowScaleFactor = 0.54348;
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.LOW_SIDELOBE:
                    windowScaleFactor = 0.42323;
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.MIN_SIDELOBE:
                    windowScaleFactor = 0.35875;
                    break;

                default:
                    windowScaleFactor = 0.54348;
                    break;
            }


            // The inner call scaled only its own copies, so these parameters still hold the
            // caller's values and are scaled once here.
            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;
            double delt = stopRange - startRange;
            bool isRefl = false;

            // Only ONE_PORT_REFLECTION counts as reflection here. The step dt follows the trip
            // alone, while the inner call chose its grid through checkRTLogic1.
            if (myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.ONE_PORT_REFLECTION)
            {
                isRefl = true;
            }

            double dt;
            if (isRefl)
            {
                dt = delt / freqPoints;
            }
            else    // transmission or round trip reflection
            {
                dt = delt / (2 * freqPoints);
            }
            // updated with extrapolation for missing points
            double df = (freq[1] - freq[0]) / 1.0E9;
            double Ao = 2 * Math.PI * df;

            // 1 / 2.0 is 0.5, and Ao/(2*pi) is df again. With freqPoints 100, NORMAL (0.54348), df
            // 0.01 and dt 0.05, the factor is 0.54348*200.5*0.01*0.05, about 0.05448.
            double tScaleFactor = windowScaleFactor * (2.0 * freqPoints + 1 / 2.0) * (Ao / (2.0 * Math.PI)) * dt;

            // Element 0 starts the sum. Each later element adds its own scaled real part to the
            // previous, already accumulated element, so real parts 1, 2, 3 with factor 0.1 become
            // 0.1, 0.3, 0.6.
            tdAR[0] = new DoubleComplex(tdAR[0].Real * tScaleFactor, 0.0);
            tdARGated[0] = tdAR[0] * gate[0];

            // tdAR[ii-1] has already been overwritten with the running sum when element ii is
            // computed, which is what makes this a cumulative sum.
            for (int ii = 1; ii < tdPoints; ii++)
            {
                tdAR[ii] = new DoubleComplex(tdAR[ii - 1].Real + tdAR[ii].Real * tScaleFactor, 0.0);
                tdARGated[ii] = tdAR[ii] * gate[ii];
            }
        }

        /// <summary>
        /// Turns an existing impulse response tdAR into the step response tdARStep without changing
        /// tdAR. Each output is the running sum of real parts times tScaleFactor, and imaginary
        /// parts are set to 0. tdAR needs at least tdPoints entries, and the dt grid matches
        /// calcLowPass for the same RT type.
        /// </summary>
        public void calcLowPassStep_Fast(int freqPoints, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, ref double[] freq, DoubleComplexVector spData, double startRange, double stopRange, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, AC_MiddleTierPublic.MTEnum.TDDCTerm dcOption, int tdPoints, DoubleComplexVector tdAR, out DoubleComplexVector tdARStep)
        {
            tdARStep = new DoubleComplexVector(tdPoints);

            double windowScaleFactor = 1.0;

            switch (windowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.RECTANGULAR:
                    windowScaleFactor = 1.0;
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.NORMAL:
                    windowScaleFactor = 0.54348;
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.LOW_SIDELOBE:
                    windowScaleFactor = 0.42323;
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.MIN_SIDELOBE:
                    windowScaleFactor = 0.35875;
                    break;
                // For DOLPH and KAISER the factor is the mean sample of the raw window at
                // 2*freqPoints+1 points, taken before any unit-area scaling.
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.DOLPH:
                    int TempTdPts = 2 * freqPoints + 1;
                    DoubleVector tempDolph = DolphWindow(TempTdPts, m_DolphGamma);
                    windowScaleFactor = NMathFunctions.Sum(tempDolph) / TempTdPts;
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.KAISER:
                    int TempTdPts2 = 2 * freqPoints + 1;
                    DoubleVector tempKaiser = KaiserWindow(TempTdPts2, m_KaiserBeta);
                    windowScaleFactor = NMathFunctions.Sum(tempKaiser) / TempTdPts2;
                    break;
                default:
                    windowScaleFactor = 0.54348;
                    break;
            }

            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;
            double delt = stopRange - startRange;
            RT_Type myRT_Type;
            myRT_Type = checkRTLogic1(mySparamType, myTrip);

            double dt;
            // These are the same three step rules as calcLowPass, so step samples line up with the
            // impulse samples computed there.
            if (myRT_Type == RT_Type.Reflection1)
            {
                dt = delt / freqPoints;
            }
            else if (myRT_Type == RT_Type.Transmission2)
            {
                dt = delt / (2 * freqPoints);
                dt = dt / 2;
            }
            else
            {
                dt = delt / (2 * freqPoints);
            }

            // updated with extrapolation for missing points
            double df = (freq[1] - freq[0]) / 1.0E9;
            double Ao = 2 * Math.PI * df;

            // budget based assumes all frequency points are defined
            // budgetbased correction
            double tScaleFactor = windowScaleFactor * (2.0 * freqPoints + 1 / 2.0) * (Ao / (2.0 * Math.PI)) * dt;

            // The scale factor is built as in zobs_calcLowPassFGTStep; the first sample starts the
            // sum and each later sample adds onto tdARStep[ii-1].
            tdARStep[0] = new DoubleComplex(tdAR[0].Real * tScaleFactor, 0.0);

            for (int ii = 1; ii < tdPoints; ii++)
            {
                tdARStep[ii] = new DoubleComplex(tdARStep[ii - 1].Real + tdAR[ii].Real * tScaleFactor, 0.0);
            }
        }

        /// <summary>
        /// Band-pass transform. The first freqPoints-1 measured samples are windowed and evaluated
        /// by the chirp z-transform, with no mirroring and no DC term. The time grid ends exactly
        /// on the range end.
        /// </summary>
        public void calcBandPass(int freqPoints, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, ref double[] freq, DoubleComplexVector spData, double startRange, double stopRange, ref DoubleVector window, out int tdPoints, out DoubleComplexVector tdAR)
        {
            // ranges are from GUI input and are therefore in ns - change to seconds
            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;

            tdPoints = freqPoints - 1;
            tdAR = new DoubleComplexVector(tdPoints);

            RT_Type RTType = RT_Type.Reflection1;
            RTType = checkRTLogic1(mySparamType, myTrip);
            //					updated on 03/21/2006

            double delt = stopRange - startRange;
            double vt, dt;

            double freqSpan = freq[freqPoints - 1];
            double dtFreq = 1 / (2.0 * freqSpan);

            // freqPoints-1 samples stepping by delt/(freqPoints-2) put the last one on stop:
            // freqPoints 101 with range 0..10 gives dt 10/99 and a last time of 99*10/99 = 10.
            // Reflection1 doubles start and step, and Transmission2 halves both. freqPoints must
            // exceed 2.
            if (RTType == RT_Type.Reflection1)
            {
                vt = startRange * 2.0;
                dt = delt * 2.0 / (freqPoints - 2);
            }
            else if (RTType == RT_Type.Transmission2)
            {
                vt = startRange / 2.0;
                dt = delt / (freqPoints - 2);
                dt = dt / 2;
            }
            else
            {
                vt = startRange;
                dt = delt / (freqPoints - 2);
            }

            // apply window function

            DoubleComplexVector fsp = new DoubleComplexVector(tdPoints);

            for (int ilp = 0; ilp < tdPoints; ilp++)
            {
                // window and spData are read at indices 0..freqPoints-2, so the last sweep point
                // takes no part in the transform.
                fsp[ilp] = spData[ilp] * window[ilp];
            }

            // inverse fft

            // czt parameters
            double df = (freq[1] - freq[0]) / 1.0E9;
            int M = tdPoints;
            double Wo = vt;
            double Wd = dt;
            double Ao = 2 * Math.PI * df;
            // The rotation uses freq[1], the second sweep frequency, in units of 1E9 Hz. The
            // low-pass version uses the most negative mirrored frequency instead.
            double Ad = 2 * Math.PI * freq[1] / 1.0E9;

            DoubleComplex fStartPhasor;
            DoubleComplex fMultPhasor;

            // fStartPhasor = exp(-1j*Ao*Wo);
            fStartPhasor = new DoubleComplex(0, -Ao * Wo);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);

            // fMultPhasor = exp(1j*Ao*Wd);
            fMultPhasor = new DoubleComplex(0, Ao * Wd);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            tdAR = new DoubleComplexVector(M);
            // czt

            DoubleComplexVector tdARtemp = new DoubleComplexVector(M);
            Transforms.czt(fsp, tdAR, M, fMultPhasor, fStartPhasor);
            // now, extrapolate to the correct starting point
            // rotAng = exp(1j*fholder*2*pi*t)
            {
                DoubleComplex rotAng;

                for (int ilp2 = 0; ilp2 < tdPoints; ilp2++)
                {
                    rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (vt + ilp2 * dt)));
                    rotAng = rotAng / tdPoints;
                    tdAR[ilp2] = tdAR[ilp2] * rotAng;
                }
            }
            return;
        }

        /// <summary>
        /// Same time grid as calcBandPass, but evaluated by the direct summation in cztDispFwd,
        /// which takes frequencies in Hz and applies the window itself.
        /// </summary>
        public void calcBandPassDisp(int freqPoints, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, ref double[] freq, DoubleComplexVector spData, double startRange, double stopRange, ref DoubleVector window, out int tdPoints, out DoubleComplexVector tdAR)
        {
            // ranges are from GUI input and are therefore in ns - change to seconds
            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;

            tdPoints = freqPoints - 1;
            tdAR = new DoubleComplexVector(tdPoints);

            RT_Type RTType = RT_Type.Reflection1;
            RTType = checkRTLogic1(mySparamType, myTrip);

            double delt = stopRange - startRange;
            double vt, dt;

            double freqSpan = freq[freqPoints - 1];
            double dtFreq = 1 / (2.0 * freqSpan);

            if (RTType == RT_Type.Reflection1)
            {
                vt = startRange * 2.0;
                dt = delt * 2.0 / (freqPoints - 2);
            }
            else if (RTType == RT_Type.Transmission2)
            {
                vt = startRange / 2.0;
                dt = delt / (freqPoints - 2);
                dt = dt / 2;
            }
            else
            {
                vt = startRange;
                dt = delt / (freqPoints - 2);
            }

            // tdAR is filled in place by cztDispFwd. The allocation above gives it the tdPoints
            // entries the summation writes.
            cztDispFwd(freq, tdPoints, spData, window, vt, dt, tdAR);
            return;
        }

        /// <summary>
        /// Direct O(tdPoints^2) transform for any list of frequencies. tdAR[n] is the sum over the
        /// first tdPoints frequencies of windowed data times exp(j*omega*t_ow), divided by
        /// freq.Length rather than tdPoints. tdAR must be preallocated with at least tdPoints
        /// entries, and spData, window and freq with at least tdPoints.
        /// </summary>
        void cztDispFwd(double[] freq, int tdPoints, DoubleComplexVector spData, DoubleVector window, double starttime, double dt, DoubleComplexVector tdAR)
        {
            DoubleComplexVector d = new DoubleComplexVector(tdPoints);
            DoubleVector omega = new DoubleVector(tdPoints);
            DoubleVector time = new DoubleVector(tdPoints);
            DoubleVector t_rt = new DoubleVector(tdPoints);
            DoubleVector t_ow = new DoubleVector(tdPoints);
            // npts is the full length of freq, which can exceed tdPoints; in calcBandPassDisp, for
            // example, it is one larger.
            double npts = freq.Length;

            for (int n = 0; n < tdPoints; n++)
            {
                d[n] = spData[n] * window[n];

                // omega divides by 2.99792458E8 and t_ow multiplies by 0.299792458; the ratio of
                // the two is 1E-9. The phase therefore equals 2*pi*freq[f]*time[n]*1E-9, frequency
                // in Hz times the 1E9-scaled time.
                omega[n] = 2.0 * Math.PI * freq[n] / 2.99792458E8;
                time[n] = starttime + n * dt;
                t_rt[n] = time[n] / 2;
                t_ow[n] = time[n] * 0.299792458;
            }

            // The outer loop picks the output time and the inner loop sums over frequencies.
            // tdAR[n] is reset to zero first, because tdAR is a caller-owned vector.
            for (int n = 0; n < tdPoints; n++)
            {
                tdAR[n] = 0.0;
                for (int f = 0; f < tdPoints; f++)
                {
                    DoubleComplex expdat = new DoubleComplex(0, omega[f] * t_ow[n]);
                    tdAR[n] = tdAR[n] + d[f] * NMathFunctions.Exp(expdat) / npts;
                }
            }
        }

        /// <summary>
        /// Reverse of cztDispFwd. Output n is a frequency sample made by summing the time samples
        /// spData[f] weighted by exp(-j*2*pi*freq[n]*time[f]*1E-9). No window is applied, and the
        /// sum is again divided by freq.Length.
        /// </summary>
        void cztDispRev(double[] freq, int tdPoints, DoubleComplexVector spData, DoubleVector window, double starttime, double dt, DoubleComplexVector tdAR)
        {
            DoubleComplexVector d = new DoubleComplexVector(tdPoints);
            DoubleVector omega = new DoubleVector(tdPoints);
            DoubleVector time = new DoubleVector(tdPoints);
            DoubleVector t_rt = new DoubleVector(tdPoints);
            DoubleVector t_ow = new DoubleVector(tdPoints);

            double npts = freq.Length;

            for (int n = 0; n < tdPoints; n++)
            {
                d[n] = spData[n];
                omega[n] = -2.0 * Math.PI * freq[n] / 2.99792458E8;
                time[n] = starttime + n * dt;
                t_rt[n] = time[n] / 2;
                t_ow[n] = time[n] * 0.299792458;
            }

            // The index roles are swapped relative to cztDispFwd: omega comes from the output
            // index n and t_ow from the summed index f.
            for (int n = 0; n < tdPoints; n++)
            {
                tdAR[n] = 0.0;
                for (int f = 0; f < tdPoints; f++)
                {
                    DoubleComplex expdat = new DoubleComplex(0, omega[n] * t_ow[f]);
                    tdAR[n] = tdAR[n] + d[f] * NMathFunctions.Exp(expdat) / npts;
                }
            }
        }


        /// <summary>
        /// Boolean form of checkRTLogic1. It is true for S11 with TWO_PORT or ONE_PORT_REFLECTION
        /// and for S21 with TWO_PORT_REFLECTION, false for the other three listed pairs, and true
        /// for any pair not listed.
        /// </summary>
        private bool checkRTLogic(AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip)
        {
            bool decision = true;
            if (mySparamType == AC_MiddleTierPublic.MTEnum.TDSparamType.S11 && myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.TWO_PORT)
            {
                decision = true;  // S-11 is reflection, a bit sloppy
            }
            else if (mySparamType == AC_MiddleTierPublic.MTEnum.TDSparamType.S11 && myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.ONE_PORT_REFLECTION)
            {
                decision = true;  // S-11 is reflection, a bit sloppy
            }
            else if (mySparamType == AC_MiddleTierPublic.MTEnum.TDSparamType.S11 && myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.TWO_PORT_REFLECTION)
            {
                decision = false;  // round trip
            }
            else if (mySparamType == AC_MiddleTierPublic.MTEnum.TDSparamType.S21 && myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.TWO_PORT)
            {
                decision = false;  // s-21 is transmission
            }
            else if (mySparamType == AC_MiddleTierPublic.MTEnum.TDSparamType.S21 && myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.ONE_PORT_REFLECTION)
            {
                decision = false;  // s-21 is transmission
            }
            else if (mySparamType == AC_MiddleTierPublic.MTEnum.TDSparamType.S21 && myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.TWO_PORT_REFLECTION)
            {
                decision = true;  // round trip
            }

            return decision;
        }

        /// <summary>
        /// Band-pass counterpart of zobs_calcLowPassFGT. The gate comes from createGateBP on
        /// freqPoints-1 samples and the gated spectrum from calcBPFGT, then the calcBandPass
        /// transform runs with a window from windowType. Reflection is decided by the trip alone:
        /// only ONE_PORT_REFLECTION doubles times, and no RT_Type is computed.
        /// </summary>
        public void zobs_calcBandPassFGT(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, DoubleComplexVector spData, double startRange, double stopRange, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum gateWindowType, out int tdPoints, out double[] timelist, out DoubleComplexVector tdAR, out double[] gate, out DoubleComplexVector tdARGated, out DoubleComplexVector spDataFGT)
        {
            // ranges are from GUI input and are therefore in ns - change to seconds
            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;
            startGate = startGate * 1E9;
            stopGate = stopGate * 1E9;

            tdPoints = freqPoints - 1;
            tdAR = new DoubleComplexVector(tdPoints);
            tdARGated = new DoubleComplexVector(tdPoints);
            // createGateBP widens equal gate limits by 0.001 so the pulse has a nonzero width.
            gate = createGateBP(freqPoints, freq, startRange, stopRange, startGate, stopGate, antigate, gateWindowType);
            // invert gate if asserted
            if (antigate)
            {
                for (int ii = 0; ii < tdPoints; ii++)
                {
                    gate[ii] = 1.0 - gate[ii];
                }
            }// if (antigate)

            timelist = new double[tdPoints];

            bool isRefl = false;
            if (myTrip == AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum.ONE_PORT_REFLECTION)
            {
                isRefl = true;
            }
            // calcBPFGT builds its own gate of freqPoints+199 samples. The gate above, with
            // freqPoints-1 samples, is used only for tdARGated.
            calcBPFGT(freqPoints, myTrip, freq, spData, startGate, stopGate, antigate, isRefl, gateWindowType, out spDataFGT);

            double delt = stopRange - startRange;
            double vt, dt;

            double freqSpan = freq[freqPoints - 1];
            double dtFreq = 1 / (2.0 * freqSpan);

            // (vt/2 + ii*dt/2) cancels the doubling, so both branches give start +
            // ii*delt/(freqPoints-2) before the 1.0E-9 factor. freqPoints 101 with range 0..10
            // gives times 0, 10/99, ... up to 10, each times 1E-9.
            if (isRefl)
            {
                vt = startRange * 2.0;
                dt = delt * 2.0 / (freqPoints - 2);
                for (int ii = 0; ii < tdPoints; ii++)
                {
                    timelist[ii] = (vt / 2 + ii * dt / 2) * 1.0E-9;
                }
            }
            else
            {
                vt = startRange;
                dt = delt / (freqPoints - 2);
                for (int ii = 0; ii < tdPoints; ii++)
                {
                    timelist[ii] = (vt + ii * dt) * 1.0E-9;
                }
            }
            //load data to array
            DoubleVector tdWindow;

            // DOLPH and KAISER windowType values fall to the nominal window here.
            switch (windowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.RECTANGULAR:
                    tdWindow = rectWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.NORMAL:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.LOW_SIDELOBE:
                    tdWindow = lowWindowUA(tdPoints);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum.MIN_SIDELOBE:
                    tdWindow = minWindowUA(tdPoints);
                    break;
                default:
                    tdWindow = nominalWindowUA(tdPoints);
                    break;
            }
            // apply window function

            DoubleComplexVector fsp = new DoubleComplexVector(tdPoints);
            for (int ilp = 0; ilp < tdPoints; ilp++)
            {
                fsp[ilp] = spData[ilp] * tdWindow[ilp];
            }
            // inverse fft

            // czt parameters
            double df = (freq[1] - freq[0]) / 1.0E9;
            int M = tdPoints;
            double Wo = vt;
            double Wd = dt;
            double Ao = 2 * Math.PI * df;
            double Ad = 2 * Math.PI * freq[1] / 1.0E9;

            DoubleComplex fStartPhasor;
            DoubleComplex fMultPhasor;

            // fStartPhasor = exp(-1j*Ao*Wo);
            fStartPhasor = new DoubleComplex(0, -Ao * Wo);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);

            // fMultPhasor = exp(1j*Ao*Wd);
            fMultPhasor = new DoubleComplex(0, Ao * Wd);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            tdAR = new DoubleComplexVector(M);
            // czt

            DoubleComplexVector tdARtemp = new DoubleComplexVector(M);
            Transforms.czt(fsp, tdAR, M, fMultPhasor, fStartPhasor);
            // now, extrapolate to the correct starting point
            // rotAng = exp(1j*fholder*2*pi*t)
            for (int i0 = 0; i0 < tdPoints; i0++)
            {
                // This is the rotation of calcBandPass, using freq[1]. gate needs freqPoints-1
                // entries, which createGateBP provides.
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (vt + i0 * dt)));
                rotAng = rotAng / tdPoints;
                tdAR[i0] = tdAR[i0] * rotAng;
                tdARGated[i0] = tdAR[i0] * gate[i0];
            }
        }

        /// <summary>
        /// Band-pass gating with the precomputed reference. calData must come from
        /// calcBandPassFGT_Fast_Pre with the same settings. window and gate need freqPoints+199
        /// entries, as calcBandPassFGTWindow and calcBPFGT_Gate return.
        /// </summary>
        public void calcBandPassFGT_Fast(int freqPoints, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, ref double[] freq, DoubleComplexVector spData, double startRange, double stopRange, double startGate, double stopGate, bool antigate, ref DoubleVector window, ref double[] gate, DoubleComplexVector calData, out int tdPoints, out DoubleComplexVector spDataFGT)
        {
            // ranges are from GUI input and are therefore in ns - change to seconds
            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;
            startGate = startGate * 1E9;
            stopGate = stopGate * 1E9;

            tdPoints = freqPoints - 1;

            RT_Type RTType = RT_Type.Reflection1;
            RTType = checkRTLogic1(mySparamType, myTrip);

            calcBPFGT_Fast(freqPoints, myTrip, freq, spData, startGate, stopGate, antigate, RTType, window, gate, calData, out spDataFGT);
        }

        /// <summary>
        /// Display variant. window and gate need freqPoints entries, from calcBandPassFGTWindowDisp
        /// and calcBPFGT_GateDisp, and calData must come from calcBandPassFGT_Fast_Pre_Disp with
        /// the same settings.
        /// </summary>
        public void calcBandPassFGT_Fast_Disp(int freqPoints, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, ref double[] freq, DoubleComplexVector spData, double startRange, double stopRange, double startGate, double stopGate, bool antigate, ref DoubleVector window, ref double[] gate, DoubleComplexVector calData, out int tdPoints, out DoubleComplexVector spDataFGT)
        {
            // ranges are from GUI input and are therefore in ns - change to seconds
            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;
            startGate = startGate * 1E9;
            stopGate = stopGate * 1E9;

            tdPoints = freqPoints - 1;

            RT_Type RTType = RT_Type.Reflection1;
            RTType = checkRTLogic1(mySparamType, myTrip);

            calcBPFGT_Fast_Disp(freqPoints, myTrip, freq, spData, startGate, stopGate, antigate, RTType, window, gate, calData, out spDataFGT);
        }

        /// <summary>
        /// Builds the calData reference for calcBandPassFGT_Fast without measured data. With
        /// antigate, the caller's gate array is inverted in place.
        /// </summary>
        public void calcBandPassFGT_Fast_Pre(int freqPoints, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, double startRange, double stopRange, double startGate, double stopGate, bool antigate, DoubleVector window, double[] gate, out int tdPoints, out DoubleComplexVector calData)
        {
            // ranges are from GUI input and are therefore in ns - change to seconds
            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;
            startGate = startGate * 1E9;
            stopGate = stopGate * 1E9;

            tdPoints = freqPoints - 1;

            RT_Type RTType = RT_Type.Reflection1;
            RTType = checkRTLogic1(mySparamType, myTrip);
            calcBPFGT_Fast_Pre(freqPoints, myTrip, freq, startGate, stopGate, antigate, RTType, window, gate, out calData);
        }

        /// <summary>
        /// Builds the calData reference for calcBandPassFGT_Fast_Disp on the measured frequencies.
        /// With antigate, the caller's gate array is inverted in place.
        /// </summary>
        public void calcBandPassFGT_Fast_Pre_Disp(int freqPoints, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, double startRange, double stopRange, double startGate, double stopGate, bool antigate, DoubleVector window, double[] gate, out int tdPoints, out DoubleComplexVector calData)
        {
            // ranges are from GUI input and are therefore in ns - change to seconds
            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;
            startGate = startGate * 1E9;
            stopGate = stopGate * 1E9;

            tdPoints = freqPoints - 1;

            RT_Type RTType = RT_Type.Reflection1;
            RTType = checkRTLogic1(mySparamType, myTrip);
            calcBPFGT_Fast_Pre_Disp(freqPoints, myTrip, freq, startGate, stopGate, antigate, RTType, window, gate, out calData);
        }

        /// <summary>
        /// Gate on the freqPoints-1 band-pass output grid. With antigate it is inverted against
        /// 1.0000001, as in CreateLowPassGate_Fast.
        /// </summary>
        public void CreateBandPassGate_Fast(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, double startRange, double stopRange, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum gateWindowType, out int tdPoints, out double[] gate)
        {
            // ranges are from GUI input and are therefore in ns - change to seconds
            startRange = startRange * 1E9;
            stopRange = stopRange * 1E9;
            startGate = startGate * 1E9;
            stopGate = stopGate * 1E9;

            tdPoints = freqPoints - 1;

            gate = createGateBP(freqPoints, freq, startRange, stopRange, startGate, stopGate, antigate, gateWindowType);
            // invert gate if asserted
            if (antigate)
            {
                // double precision requires a non-zero value for proper min/max determination
                double myNonZeroDenormValue = 1.0000001;
                for (int ii = 0; ii < tdPoints; ii++)
                {
                    gate[ii] = myNonZeroDenormValue - gate[ii];
                }
            }// if (antigate)
        }

        /// <summary>
        /// Runs zobs_calcBandPassFGT, then flattens the phase of tdAR around its strongest sample.
        /// A straight line fitted to the unwrapped phase at the peak and two neighbours on each
        /// side is subtracted from the phase at every index. The result is then rotated by the unit
        /// phasor of the original peak sample. gate, tdARGated, timelist and spDataFGT keep the
        /// values from the inner call.
        /// </summary>
        public void zobs_calcBandPassPhasorFGT(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, DoubleComplexVector spData, double startRange, double stopRange, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDWindowShapeEnum windowType, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum gateWindowType, out int tdPoints, out double[] timelist, out DoubleComplexVector tdAR, out double[] gate, out DoubleComplexVector tdARGated, out DoubleComplexVector spDataFGT)
        {
            // call zobs_calcBandPassFGT to keep everything consistent
            zobs_calcBandPassFGT(freqPoints, myTrip, freq, spData, startRange, stopRange, startGate, stopGate, antigate, windowType, gateWindowType, out tdPoints, out timelist, out tdAR, out gate, out tdARGated, out spDataFGT);

            double wreal, wimag;
            double wrealRot, wimagRot;
            DoubleVector wmag_a;
            // Magnitudes are kept unchanged; only the phase is reworked below.
            wmag_a = NMathFunctions.Abs(tdAR);
            DoubleVector wphaseIn = NMathFunctions.Arg(tdAR);
            DoubleVector wphase_c;

            // unwrap also changes wphaseIn in place, which is not used again.
            unwrap(wphaseIn, out wphase_c);

            // find max of mag
            int maxInd = NMathFunctions.MaxIndex(wmag_a);

            // Dividing the peak sample by its magnitude gives the unit phasor (cos, sin) of the
            // peak's phase, which is multiplied back in at the end.
            double wmagMax;
            wmagMax = wmag_a[maxInd];

            //gets the real and imaginary components at the max magnitude
            double wrealMax = tdAR[maxInd].Real / wmagMax;
            double wimagMax = tdAR[maxInd].Imag / wmagMax;

            // The fit below needs indices maxInd-2..maxInd+2. A peak within two samples of either
            // end skips the block and leaves tdAR as the transform produced it.
            double wphaseMax = wphase_c[maxInd];

            // built a 5 point vector and least squares data to get the phase deviation
            // and build the complex number (real and imaginary part add up to 1)
            // without phase issues with multiple passes around the circle.
            if (maxInd > 1 && maxInd < tdPoints - 2)
            {
                DoubleMatrix tempX = new DoubleMatrix(5, 1);
                DoubleVector tempY = new DoubleVector(5);

                // create data sets for polynomial fit
                int ilp;

                // The x values are the sample indices themselves, so a peak at 10 fits indices 8
                // to 12 against their unwrapped phases.
                for (ilp = 0; ilp < 5; ilp++)
                {
                    tempX[ilp, 0] = maxInd + ilp - 2;
                    tempY[ilp] = wphase_c[maxInd + ilp - 2];
                }
                // find polynomial
                DoubleLeastSquares dls1 = new DoubleLeastSquares(tempX, tempY, true);

                // With the intercept option, X[0] is read as the offset b1 and X[1] as the slope
                // m1 of phase against index.
                double b1 = dls1.X[0];
                double m1 = dls1.X[1];

                // get deviation of phase
                for (ilp = 0; ilp < tdPoints; ilp++)
                {
                    // The fitted line is subtracted at every index, not only the five fitted ones,
                    // so the linear phase trend is removed across the record. The complex product
                    // with (wrealMax, wimagMax) then adds the peak's original phase back to every
                    // sample.
                    wphase_c[ilp] = wphase_c[ilp] - (m1 * (ilp) + b1);
                    wreal = wmag_a[ilp] * Math.Cos(wphase_c[ilp]);
                    wimag = wmag_a[ilp] * Math.Sin(wphase_c[ilp]);
                    // build the complex number again
                    wrealRot = wreal * wrealMax - wimag * wimagMax;
                    wimagRot = wreal * wimagMax + wimag * wrealMax;
                    tdAR[ilp] = new DoubleComplex(wrealRot, wimagRot);
                }
            }
            return;
        }

        /// <summary>
        /// Same phase flattening as zobs_calcBandPassPhasorFGT, applied to the calcBandPass result
        /// with the caller's window.
        /// </summary>
        public void calcBandPassPhasor(int freqPoints, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, ref double[] freq, DoubleComplexVector spData, double startRange, double stopRange, ref DoubleVector window, out int tdPoints, out DoubleComplexVector tdAR)
        {
            calcBandPass(freqPoints, mySparamType, myTrip, ref freq, spData, startRange, stopRange, ref window, out tdPoints, out tdAR);

            double wreal, wimag;
            double wrealRot, wimagRot;
            DoubleVector wmag_a;
            double wmagMax, wphaseMax;
            int maxInd;
            double wrealMax, wimagMax;
            DoubleVector wphaseIn;
            DoubleVector wphase_c;

            wmag_a = NMathFunctions.Abs(tdAR);
            wphaseIn = NMathFunctions.Arg(tdAR);
            unwrap(wphaseIn, out wphase_c);

            // find max of mag
            maxInd = NMathFunctions.MaxIndex(wmag_a);

            wmagMax = wmag_a[maxInd];

            //gets the real and imaginary components at the max magnitude
            wrealMax = tdAR[maxInd].Real / wmagMax;
            wimagMax = tdAR[maxInd].Imag / wmagMax;

            wphaseMax = wphase_c[maxInd];

            // built a 5 point vector and least squares data to get the phase deviation
            // and build the complex number (real and imaginary part add up to 1)
            // without phase issues with multiple passes around the circle.
            if (maxInd > 1 && maxInd < tdPoints - 2)
            {
                DoubleMatrix tempX = new DoubleMatrix(5, 1);
                DoubleVector tempY = new DoubleVector(5);

                // create data sets for polynomial fit
                int ilp;

                for (ilp = 0; ilp < 5; ilp++)
                {
                    tempX[ilp, 0] = maxInd + ilp - 2;
                    tempY[ilp] = wphase_c[maxInd + ilp - 2];
                }
                // find polynomial
                DoubleLeastSquares dls1 = new DoubleLeastSquares(tempX, tempY, true);

                double b1 = dls1.X[0];
                double m1 = dls1.X[1];

                // get deviation of phase
                for (ilp = 0; ilp < tdPoints; ilp++)
                {
                    wphase_c[ilp] = wphase_c[ilp] - (m1 * (ilp) + b1);

                    wreal = wmag_a[ilp] * Math.Cos(wphase_c[ilp]);
                    wimag = wmag_a[ilp] * Math.Sin(wphase_c[ilp]);
                    //build the complex number again
                    wrealRot = wreal * wrealMax - wimag * wimagMax;
                    wimagRot = wreal * wimagMax + wimag * wrealMax;
                    tdAR[ilp] = new DoubleComplex(wrealRot, wimagRot);
                }
            }

            return;
        }

        /// <summary>
        /// Same phase flattening, applied to the direct-summation result of calcBandPassDisp.
        /// </summary>
        public void calcBandPassPhasorDisp(int freqPoints, AC_MiddleTierPublic.MTEnum.TDSparamType mySparamType, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, ref double[] freq, DoubleComplexVector spData, double startRange, double stopRange, ref DoubleVector window, out int tdPoints, out DoubleComplexVector tdAR)
        {
            calcBandPassDisp(freqPoints, mySparamType, myTrip, ref freq, spData, startRange, stopRange, ref window, out tdPoints, out tdAR);

            double wreal, wimag;
            double wrealRot, wimagRot;
            DoubleVector wmag_a;
            double wmagMax, wphaseMax;
            int maxInd;
            double wrealMax, wimagMax;
            DoubleVector wphaseIn;
            DoubleVector wphase_c;

            wmag_a = NMathFunctions.Abs(tdAR);
            wphaseIn = NMathFunctions.Arg(tdAR);
            unwrap(wphaseIn, out wphase_c);

            // find max of mag
            maxInd = NMathFunctions.MaxIndex(wmag_a);

            wmagMax = wmag_a[maxInd];

            //gets the real and imaginary components at the max magnitude
            wrealMax = tdAR[maxInd].Real / wmagMax;
            wimagMax = tdAR[maxInd].Imag / wmagMax;

            wphaseMax = wphase_c[maxInd];

            // built a 5 point vector and least squares data to get the phase deviation
            // and build the complex number (real and imaginary part add up to 1)
            // without phase issues with multiple passes around the circle.
            if (maxInd > 1 && maxInd < tdPoints - 2)
            {
                DoubleMatrix tempX = new DoubleMatrix(5, 1);
                DoubleVector tempY = new DoubleVector(5);

                // create data sets for polynomial fit
                int ilp;

                for (ilp = 0; ilp < 5; ilp++)
                {
                    tempX[ilp, 0] = maxInd + ilp - 2;
                    tempY[ilp] = wphase_c[maxInd + ilp - 2];
                }
                // find polynomial
                DoubleLeastSquares dls1 = new DoubleLeastSquares(tempX, tempY, true);

                double b1 = dls1.X[0];
                double m1 = dls1.X[1];

                // get deviation of phase
                for (ilp = 0; ilp < tdPoints; ilp++)
                {
                    wphase_c[ilp] = wphase_c[ilp] - (m1 * (ilp) + b1);

                    wreal = wmag_a[ilp] * Math.Cos(wphase_c[ilp]);
                    wimag = wmag_a[ilp] * Math.Sin(wphase_c[ilp]);
                    //build the complex number again
                    wrealRot = wreal * wrealMax - wimag * wimagMax;
                    wimagRot = wreal * wimagMax + wimag * wrealMax;
                    tdAR[ilp] = new DoubleComplex(wrealRot, wimagRot);
                }
            }

            return;
        }

        /// <summary>
        /// Removes 2*pi jumps. Whenever consecutive phases differ by more than pi, the later one is
        /// shifted by whole turns until the difference is at most pi, so 3.0 followed by -3.0
        /// becomes 3.0, 3.283. phasein needs at least one element.
        /// </summary>
        static void unwrap(DoubleVector phasein, out DoubleVector phaseout)
        {
            int N = phasein.Length;
            phaseout = new DoubleVector(N);

            phaseout[0] = phasein[0];

            for (int i = 1; i < N; i++)
            {
                // phasein is changed in place, so each comparison is against the already unwrapped
                // previous value, and the caller's vector holds the unwrapped phase afterwards.
                if (Math.Abs(phasein[i - 1] - phasein[i]) > Math.PI)
                {
                    if (phasein[i - 1] > phasein[i])
                    {
                        while (Math.Abs(phasein[i - 1] - phasein[i]) > Math.PI)
                        {
                            phasein[i] += 2.0 * Math.PI;
                        }
                    }
                    else
                    {
                        while (Math.Abs(phasein[i - 1] - phasein[i]) > Math.PI)
                        {
                            phasein[i] -= 2.0 * Math.PI;
                        }
                    }
                }

                // phaseout receives the shifted value, or the original value when no shift was
                // needed.
                phaseout[i] = phasein[i];
            }
        }	// unwrap

        /// <summary>
        /// True when the two digits in inStr are equal, as in S11 or S22, and false for S21.
        /// </summary>
        static bool checkSPTypeRefl(string inStr)
        {
            bool doesExist = false;
            char[] preConv = inStr.ToCharArray();
            char[] postConv = new char[2];
            int tempInd = 0;

            for (int ii = 0; ii < preConv.Length; ii++)
            {
                // Characters greater than '/' and less than ':' are exactly '0' to '9'. A string
                // with more than two digits overruns the two-slot postConv.
                if (preConv[ii] > '/' && preConv[ii] < ':')
                {
                    postConv[tempInd] = preConv[ii];
                    tempInd++;
                }
            }

            // With fewer than two digits, the missing slots stay '\0', so a string with no digits
            // returns true.
            if (postConv[0] == postConv[1]) { doesExist = true; }

            return doesExist;
        }

        /// <summary>
        /// Computes the gated low-pass spectrum for zobs_calcLowPassFGT. The sweep is extended by
        /// 200 extrapolated points and mirrored to nnn samples. It is windowed, taken to time over
        /// the widened gate span (or, with antigate, a span of about 1/df), multiplied by the gate
        /// and taken back to frequency. A unit-magnitude reference goes through the same steps with
        /// the uninverted gate. The data are divided by the gated reference and multiplied by the
        /// ungated one.
        /// </summary>
        private void calcLPFGT(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, DoubleComplexVector spData, double startGate, double stopGate, bool antigate, RT_Type myRT_Type, DoubleVector window, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum gateWindowType, out DoubleComplexVector spDataFGT)
        {
            spDataFGT = (DoubleComplexVector)spData.Clone();
            // nnn = 2*(freqPoints+200)+1, the mirrored length of the extended sweep; freqPoints
            // 100 gives 601.
            int nnn = (2 * freqPoints + 401);
            DoubleComplexVector fgtdata = new DoubleComplexVector(nnn);
            double gt1 = startGate, gt2 = stopGate;
            double fstp = (freq[1] - freq[0]) / 1.0E9;

            // 1/df is the time after which a spectrum sampled every df repeats; a step of 0.01
            // gives 100.
            double gtmax = 1 / fstp;
            double tt1 = startGate, tt2 = stopGate, tt0 = (tt1 + tt2) / 2;
            // fmax is the floored extended bandwidth, and 3/fmax widens the gate on each side: df
            // 0.01 with nnn 601 gives fmax 6 and a margin of 0.5. A widened span longer than gtmax
            // is cut to gtmax around the gate centre tt0.
            double fmax = Math.Floor(fstp * nnn);
            tt1 = tt1 - 3 / fmax;
            tt2 = tt2 + 3 / fmax;
            double dtt = tt2 - tt1;
            if (dtt > gtmax)
            {
                dtt = gtmax;
                tt1 = tt0 - dtt / 2;
                tt2 = tt0 + dtt / 2;
            }
            // createGate_ext receives the gate limits as both range and gate and returns nnn
            // samples over the widened span tt1..tt2. gate_tmp keeps the uninverted copy for the
            // reference.
            double[] gate = createGate_ext(freqPoints, freq, gt1, gt2, startGate, stopGate, antigate, gateWindowType);
            double[] gate_tmp = (double[])gate.Clone();
            double[] gate1 = new double[nnn];
            double[] gatee_tmp = new double[nnn];
            // invert gate if asserted
            if (antigate)
            {
                // Inverting only gate leaves gate_tmp unchanged, so the data get the inverted gate
                // and the reference gets the original.
                for (int i = 0; i < nnn; i++)
                {
                    gate[i] = 1.0 - gate[i];
                }
            }// if (antigate)
            gate1 = (double[])gate.Clone();
            gatee_tmp = (double[])gate_tmp.Clone();

            // fvec_h continues the sweep 200 steps past its end, in units of 1E9 Hz.
            // span/(freqPoints+199) equals the original step, because span covers freqPoints+199
            // steps.
            double[] fvec_h = new double[(freqPoints + 200)];
            double df = freq[1] - freq[0];
            double span = freq[freqPoints - 1] - freq[0] + 200 * df;
            for (int i = 0; i < (freqPoints + 200); i++)
            {
                fvec_h[i] = (freq[0] + i * (span / (freqPoints + 199))) / 1.0E9;
            }
            // The mirrored grid has nnn entries; only its first, most negative frequency is used,
            // in Ad.
            double[] fvec_ds = doubleSidedFreq((freqPoints + 200), fvec_h);

            // dt is the delay of the reference signal: the start of the gate span plus nnn/2
            // steps, which lies near the middle of the span. It is scaled like the transform times
            // (doubled for Reflection1, halved for Transmission2).
            double vt, dt;
            double dv1 = 0.0;
            vt = tt1;
            dv1 = (tt2 - tt1) / (nnn - 1);

            if (myRT_Type == RT_Type.Reflection1)
            {
                vt *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vt /= 2;
                dv1 /= 2;
            }
            // calSignal then gives exp(-j*2*pi*f*dt) at each extended frequency, a unit-magnitude
            // phase ramp for that delay.
            dt = vt + dv1 * nnn / 2;

            // Unit S-Parameter
            DoubleComplexVector sp_cal = calSignal((freqPoints + 200), fvec_h, dt);
            // dcValue is static. Setting it to 1 makes USER_DC_TERM give the reference a DC sample
            // of 1, and restoring it keeps the caller's value for later calls.
            DoubleComplex myDcVal = dcValue;
            dcValue = new DoubleComplex((float)1.0, (float)0.0);
            DoubleComplexVector sp_calds = doubleSidedData((freqPoints + 200), sp_cal, AC_MiddleTierPublic.MTEnum.TDDCTerm.USER_DC_TERM);
            dcValue = myDcVal;

            //The original data are substituted into spdata2.
            DoubleComplexVector spdata2 = extrapolateData(freqPoints, (freqPoints + 200), spData);
            // The measured data are extended by linear magnitude and phase extrapolation, then
            // mirrored with a DC term extrapolated from the first two points.
            DoubleComplexVector spdata2ds = doubleSidedData((freqPoints + 200), spdata2, AC_MiddleTierPublic.MTEnum.TDDCTerm.EXTRAPOLATE_DC_TERM);
            // window calibrated data
            DoubleComplexVector spdata2_win = new DoubleComplexVector(nnn);
            DoubleComplexVector sp_calds_win = new DoubleComplexVector(nnn);
            int ilp;
            // window needs nnn entries. Data and reference get the same window so their ratio
            // later is not changed by it.
            for (ilp = 0; ilp < nnn; ilp++)
            {
                spdata2_win[ilp] = spdata2ds[ilp] * window[ilp];
                sp_calds_win[ilp] = sp_calds[ilp] * window[ilp];
            }

            // The antigate span starts at -10 and runs gtmax-0.1, just under one repeat period, so
            // df 0.01 gives -10..89.9. It is halved for Reflection1 and doubled for Transmission2.
            double vs, ve;
            vs = -10;
            ve = vs + gtmax - 0.1;

            if (myRT_Type == RT_Type.Reflection1)
            {
                vs /= 2;
                ve /= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vs *= 2;
                ve *= 2;
            }

            int mgt = nnn;

            // mvs and dv1 are the start and step of the first transform: the full span with
            // antigate, otherwise the widened gate span. The RT scaling that follows doubles both
            // for Reflection1, so an antigate Reflection1 span halved above returns to -10.
            double mvs;
            if (antigate)
            {
                mvs = vs;
                dv1 = (ve - vs) / (nnn - 1);
            }
            else
            {
                mvs = tt1;
                dv1 = dtt / (nnn - 1);
            }
            if (myRT_Type == RT_Type.Reflection1)
            {
                mvs *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mvs /= 2;
                dv1 /= 2;
            }

            double dvs = dv1;
            double Ao = 2 * Math.PI * fstp;
            double Ad = 2 * Math.PI * fvec_ds[0];

            DoubleComplex fStartPhasor;
            DoubleComplex fMultPhasor;

            // Forward transform to time at mvs + i*dvs, built as in calcLowPass and applied to
            // data and reference alike.
            fStartPhasor = new DoubleComplex(0, -Ao * mvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, Ao * dvs);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            fgtdata = new DoubleComplexVector(mgt);
            DoubleComplexVector fsp_cal = new DoubleComplexVector(mgt);

            Transforms.czt(spdata2_win, fgtdata, mgt, fMultPhasor, fStartPhasor);
            Transforms.czt(sp_calds_win, fsp_cal, mgt, fMultPhasor, fStartPhasor);
            // As in calcLowPass, Ad rotates from the most negative frequency, and dividing by nnn
            // averages over the samples.
            for (ilp = 0; ilp < nnn; ilp++)
            {
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (mvs + ilp * dvs)));
                rotAng = rotAng / nnn;
                fgtdata[ilp] = fgtdata[ilp] * rotAng;
                fsp_cal[ilp] = fsp_cal[ilp] * rotAng;
            }

            double left;
            int imin;
            // With antigate, the gate is resampled onto the full span. Outside tt1..tt2 the data
            // keep weight 1 and the reference gets 0. Inside, time left maps to gate index
            // floor((nnn-1)*(left-tt1)/dtt), so a time halfway through the gate span picks index
            // (nnn-1)/2. Without antigate, the gate arrays already lie on the transform's gate
            // span and are used as they are.
            if (antigate)
            {
                mvs = vs;
                dv1 = (ve - vs) / (nnn - 1);
                for (ilp = 0; ilp < nnn; ilp++)
                {
                    left = vs + ilp * (ve - vs) / (nnn - 1);
                    if (left < tt1 || left > tt2)
                    {
                        gate1[ilp] = 1.0;
                        gatee_tmp[ilp] = 0.0;
                    }
                    else
                    {
                        imin = (int)Math.Floor((nnn - 1) * (left - tt1) / dtt);
                        gate1[ilp] = gate[imin];
                        gatee_tmp[ilp] = gate_tmp[imin];
                    }
                }
            }
            else
            {
                mvs = tt1;
                dv1 = dtt / (nnn - 1);
            }

            // The data get gate1 (inverted when antigate is set) and the reference gets gatee_tmp
            // (never inverted).
            for (ilp = 0; ilp < nnn; ilp++)
            {
                fgtdata[ilp] = fgtdata[ilp] * gate1[ilp];
                fsp_cal[ilp] = fsp_cal[ilp] * gatee_tmp[ilp];
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                mvs *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mvs /= 2;
                dv1 /= 2;
            }

            // Reverse transform back to frequency. The step phasor uses -Ao*dv1, the negated
            // forward step, and the rotation below removes the time offset mvs for each frequency
            // index. No further division by nnn is made.
            fStartPhasor = new DoubleComplex(0, Ad * dvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, -Ao * dv1);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);
            DoubleComplexVector tdAR_fgt, tdAR_cal, tdAR;
            tdAR_cal = new DoubleComplexVector(mgt);
            tdAR_fgt = new DoubleComplexVector(mgt);
            tdAR = new DoubleComplexVector(mgt);
            Transforms.czt(fgtdata, tdAR_fgt, mgt, fMultPhasor, fStartPhasor);
            Transforms.czt(fsp_cal, tdAR_cal, mgt, fMultPhasor, fStartPhasor);

            // tdAR_fgt/tdAR_cal is the gated data relative to the gated reference at each
            // frequency, and multiplying by the ungated sp_calds restores the reference's own
            // value. Any roll-off that gate and window cause equally in both cancels in the ratio.
            for (int ilp0 = 0; ilp0 < nnn; ilp0++)
            {
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, -(Ad + ilp0 * Ao) * mvs));
                tdAR_fgt[ilp0] = tdAR_fgt[ilp0] * rotAng;
                tdAR_cal[ilp0] = tdAR_cal[ilp0] * rotAng;
                tdAR[ilp0] = tdAR_fgt[ilp0] * sp_calds[ilp0] / tdAR_cal[ilp0];
            }

            // Index freqPoints+201 is where doubleSidedData put the first positive frequency
            // (nSize+1 with nSize = freqPoints+200). This copies the gated values for the original
            // freqPoints frequencies and drops the 200 extrapolated ones.
            for (ilp = 0; ilp < freqPoints; ilp++)
            {
                spDataFGT[ilp] = tdAR[ilp + freqPoints + 201];
            }
        }

        /// <summary>
        /// Returns the 2*freqPoints+401-sample gate that the low-pass _Fast and _Fast_Pre paths
        /// index. It is built from the gate limits scaled by 1E9 and is not inverted here.
        /// </summary>
        public void calcLPFGT_Gate(int freqPoints, double[] freq, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum myGate, out double[] gate)
        {
            startGate = startGate * 1E9;
            stopGate = stopGate * 1E9;
            int nnn = (2 * freqPoints + 401);
            double gt1 = startGate, gt2 = stopGate;
            double fstp = (freq[1] - freq[0]) / 1.0E9;

            double gtmax = 1 / fstp;
            double tt1 = startGate, tt2 = stopGate, tt0 = (tt1 + tt2) / 2;
            double fmax = Math.Floor(fstp * nnn);
            tt1 = tt1 - 3 / fmax;
            tt2 = tt2 + 3 / fmax;
            double dtt = tt2 - tt1;
            if (dtt > gtmax)
            {
                dtt = gtmax;
                tt1 = tt0 - dtt / 2;
                tt2 = tt0 + dtt / 2;
            }
            // The widened limits computed above do not reach createGate_ext, which recomputes its
            // own margin from the raw limits.
            gate = createGate_ext(freqPoints, freq, gt1, gt2, startGate, stopGate, antigate, myGate);
        }

        /// <summary>
        /// Data half of calcLPFGT. The gate comes from the caller, and the gated reference is
        /// calData from calcLPFGT_Fast_Pre rather than being transformed here. The gate array is
        /// used as given; only calcLPFGT_Fast_Pre inverts it. The result holds only when calData
        /// was built with the same freq, gate times, antigate, window and RT type.
        /// </summary>
        private void calcLPFGT_Fast(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, DoubleComplexVector spData, double startGate, double stopGate, bool antigate, RT_Type myRT_Type, DoubleVector window, double[] gate, DoubleComplexVector calData, out DoubleComplexVector spDataFGT)
        {
            // -10 is the default start of the antigate time span, in the same 1E9-scaled units as
            // the gate times.
            double tGateWidth = -10;

            spDataFGT = (DoubleComplexVector)spData.Clone();
            int nnn = (2 * freqPoints + 401);
            DoubleComplexVector fgtdata = new DoubleComplexVector(nnn);
            double fstp = (freq[1] - freq[0]) / 1.0E9;

            // Alpha_max is 1/df, the repeat period of the sampled spectrum, as gtmax is in
            // calcLPFGT.
            double Alpha_max = 1 / fstp;
            double t1 = startGate, t2 = stopGate, tt0 = (t1 + t2) / 2;
            double fmax = Math.Floor(fstp * nnn);
            t1 = t1 - 3 / fmax;
            t2 = t2 + 3 / fmax;
            double dtt = t2 - t1;
            if (dtt > Alpha_max)
            {
                dtt = Alpha_max;
                t1 = tt0 - dtt / 2;
                t2 = tt0 + dtt / 2;
            }

            double[] gate_tmp = (double[])gate.Clone();
            double[] gate1 = new double[nnn];
            double[] gatee_tmp = new double[nnn];

            gate1 = (double[])gate.Clone();
            gatee_tmp = (double[])gate_tmp.Clone();

            // The extended grid is the same as in calcLPFGT: freqPoints+200 points at the original
            // step, in units of 1E9 Hz.
            double[] fvec_h = new double[(freqPoints + 200)];
            double df = freq[1] - freq[0];
            double dff = freq[freqPoints - 1] - freq[0] + 200 * df;
            for (int i = 0; i < (freqPoints + 200); i++)
            {
                fvec_h[i] = freq[0] + i * (dff / (freqPoints + 199));
                fvec_h[i] = fvec_h[i] / 1.0E9;
            }
            double[] fvec_ds = doubleSidedFreq((freqPoints + 200), fvec_h);

            double vt = 0.0, dv1, dt;
            dv1 = 0.0;
            vt = t1;
            dv1 = (t2 - t1) / (nnn - 1);

            if (myRT_Type == RT_Type.Reflection1)
            {
                vt *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vt /= 2;
                dv1 /= 2;
            }
            // The reference delay is computed as in calcLPFGT. It must match calcLPFGT_Fast_Pre,
            // which builds the reference the data are divided by.
            dt = vt + dv1 * nnn / 2;

            // Unit S-Parameter
            DoubleComplexVector sp_cal = calSignal((freqPoints + 200), fvec_h, dt);

            DoubleComplex myDcVal = dcValue;
            dcValue = new DoubleComplex((float)1.0, (float)0.0);
            DoubleComplexVector sp_calds = doubleSidedData((freqPoints + 200), sp_cal, AC_MiddleTierPublic.MTEnum.TDDCTerm.USER_DC_TERM);
            dcValue = myDcVal;

            // The data are replaced with the original ones.
            DoubleComplexVector spdata2 = extrapolateData(freqPoints, (freqPoints + 200), spData);
            DoubleComplexVector spdata2ds = doubleSidedData((freqPoints + 200), spdata2, AC_MiddleTierPublic.MTEnum.TDDCTerm.EXTRAPOLATE_DC_TERM);

            // window calibrated data
            DoubleComplexVector spdata2_win = new DoubleComplexVector(nnn);
            for (int ilp = 0; ilp < nnn; ilp++)
            {
                spdata2_win[ilp] = spdata2ds[ilp] * window[ilp];
            }

            // vt1..vt2 is the candidate antigate span: it starts at -10 and is just under one
            // period long.
            double vt1 = tGateWidth, vt2;
            vt2 = vt1 + Alpha_max - 0.1;

            double vs;

            // vs here is the time one step past the span's end. If the span ends before the gate
            // starts, or the gate starts before -10, the span moves to begin a quarter period
            // before the gate; otherwise it stays at -10. Alpha_max 100 with a gate near 120 gives
            // an end near 89.9, so the span becomes about 95..194.9.
            if (antigate)
            {
                if (myRT_Type == RT_Type.Reflection1)
                {
                    vt1 /= 2;
                    vt2 /= 2;
                }
                if (myRT_Type == RT_Type.Transmission2)
                {
                    vt1 *= 2;
                    vt2 *= 2;
                }
                vs = vt1 + nnn * (vt2 - vt1) / (nnn - 1);
                if (vs < t1)
                {
                    vt1 = t1 - Alpha_max / 4;
                    vt2 = vt1 + Alpha_max - 0.1;
                }
                else if (t1 < tGateWidth)
                {
                    vt1 = t1 - Alpha_max / 4;
                    vt2 = vt1 + Alpha_max - 0.1;
                }
                else
                {
                    vt1 = tGateWidth;
                    vt2 = vt1 + Alpha_max - 0.1;
                }
            }

            // This scaling runs after the choice as well, so for Reflection1 the chosen span is
            // halved here and doubled again for the transform start mt1.
            if (myRT_Type == RT_Type.Reflection1)
            {
                vt1 /= 2;
                vt2 /= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vt1 *= 2;
                vt2 *= 2;
            }

            int mgt = nnn;

            // mt1 and dv1 start and step the forward transform: the antigate span or the widened
            // gate span, then RT-scaled.
            double mt1;
            if (antigate)
            {
                mt1 = vt1;
                dv1 = (vt2 - vt1) / (nnn - 1);
            }
            else
            {
                mt1 = t1;
                dv1 = (t2 - t1) / (nnn - 1);
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                mt1 *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mt1 /= 2;
                dv1 /= 2;
            }

            double dvs = dv1;
            double Ao = 2 * Math.PI * fstp;
            double Ad = 2 * Math.PI * fvec_ds[0];

            DoubleComplex fStartPhasor;
            DoubleComplex fMultPhasor;

            fStartPhasor = new DoubleComplex(0, -Ao * mt1);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, Ao * dvs);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            // Do CZT (Chirp z-Transform)

            fgtdata = new DoubleComplexVector(mgt);
            DoubleComplexVector fsp = new DoubleComplexVector(mgt);

            // Only the data are transformed; the reference transform is held in calData.
            Transforms.czt(spdata2_win, fgtdata, mgt, fMultPhasor, fStartPhasor);

            for (int ilp = 0; ilp < nnn; ilp++)
            {
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (mt1 + ilp * dvs)));
                rotAng = rotAng / nnn;
                fgtdata[ilp] = fgtdata[ilp] * rotAng;
            }

            double left;
            int imin;
            // The gate is resampled onto the antigate span with the same index mapping as
            // calcLPFGT. gatee_tmp is filled but the data use gate1.
            if (antigate)
            {
                mt1 = vt1;
                dv1 = (vt2 - vt1) / (nnn - 1);
                for (int ilp = 0; ilp < nnn; ilp++)
                {
                    left = vt1 + ilp * (vt2 - vt1) / (nnn - 1);
                    if (left < t1 || left > t2)
                    {
                        gate1[ilp] = 1.0;
                        gatee_tmp[ilp] = 0.0;
                    }
                    else
                    {
                        imin = (int)Math.Floor((nnn - 1) * (left - t1) / dtt);
                        gate1[ilp] = gate[imin];
                        gatee_tmp[ilp] = gate_tmp[imin];
                    }
                }
            }
            else
            {
                mt1 = t1;
                dv1 = (t2 - t1) / (nnn - 1);
            }

            // Only the data are gated here; the reference was gated once in calcLPFGT_Fast_Pre.
            for (int ilp = 0; ilp < nnn; ilp++)
            {
                fgtdata[ilp] = fgtdata[ilp] * gate1[ilp];
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                mt1 *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mt1 /= 2;
                dv1 /= 2;
            }

            fStartPhasor = new DoubleComplex(0, Ad * dvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, -Ao * dv1);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);
            DoubleComplexVector tdAR_fgt = new DoubleComplexVector(mgt);
            DoubleComplexVector tdAR = new DoubleComplexVector(mgt);
            Transforms.czt(fgtdata, tdAR_fgt, mgt, fMultPhasor, fStartPhasor);

            // calData takes the place of the transformed gated reference of calcLPFGT, so it must
            // have nnn samples laid out with the same times and rotation.
            for (int ilp0 = 0; ilp0 < nnn; ilp0++)
            {
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, -(Ad + ilp0 * Ao) * mt1));
                tdAR_fgt[ilp0] = tdAR_fgt[ilp0] * rotAng;
                tdAR[ilp0] = tdAR_fgt[ilp0] * sp_calds[ilp0] / calData[ilp0];
            }

            // Index freqPoints+201 is the first positive frequency of the mirrored extended sweep,
            // so this returns the gated original frequencies.
            for (int ilp = 0; ilp < freqPoints; ilp++)
            {
                spDataFGT[ilp] = tdAR[ilp + freqPoints + 201];
            }
        }

        /// <summary>
        /// Produces the gated reference alone. It uses the same unit-magnitude signal, window,
        /// transforms and antigate span logic as calcLPFGT_Fast and returns the result as revansX
        /// for that method to divide by. It reads no measured data.
        /// </summary>
        private void calcLPFGT_Fast_Pre(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, double startGate, double stopGate, bool antigate, RT_Type myRT_Type, DoubleVector window, double[] gate, out DoubleComplexVector revansX)
        {
            double tGateWidth = -10;

            int nnn = (2 * freqPoints + 401);
            double fstp = (freq[1] - freq[0]) / 1.0E9;

            double Alpha_max = 1 / fstp;
            double t1 = startGate, t2 = stopGate, tt0 = (t1 + t2) / 2;
            double fmax = Math.Floor(fstp * nnn);
            t1 = t1 - 3 / fmax;
            t2 = t2 + 3 / fmax;
            double dtt = t2 - t1;
            if (dtt > Alpha_max)
            {
                dtt = Alpha_max;
                t1 = tt0 - dtt / 2;
                t2 = tt0 + dtt / 2;

                // With antigate and a span cut to Alpha_max, the gate span is centred on 0 rather
                // than on the gate centre.
                if (antigate)
                {
                    dtt = Alpha_max;
                    t1 = 0 - dtt / 2;
                    t2 = 0 + dtt / 2;
                }
            }

            double[] gate_tmp = (double[])gate.Clone();
            double[] gate1 = new double[nnn];
            double[] gatee_tmp = new double[nnn];

            // invert gate if asserted
            if (antigate)
            {
                // gate is the caller's array, so with antigate this inversion also changes it for
                // the caller. gate_tmp was cloned just before and keeps the original values for
                // the reference.
                for (int i = 0; i < nnn; i++)
                {
                    gate[i] = 1.0 - gate[i];
                }
            }// if (antigate)

            gate1 = (double[])gate.Clone();
            gatee_tmp = (double[])gate_tmp.Clone();

            double[] fvec_h = new double[(freqPoints + 200)];
            double df = freq[1] - freq[0];
            double dff = freq[freqPoints - 1] - freq[0] + 200 * df;
            for (int i = 0; i < (freqPoints + 200); i++)
            {
                fvec_h[i] = freq[0] + i * (dff / (freqPoints + 199));
                fvec_h[i] = fvec_h[i] / 1.0E9;
            }
            double[] fvec_ds = doubleSidedFreq((freqPoints + 200), fvec_h);

            double vt, dt;
            double dv1 = 0.0;
            vt = t1;
            dv1 = (t2 - t1) / (nnn - 1);

            if (myRT_Type == RT_Type.Reflection1)
            {
                vt *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vt /= 2;
                dv1 /= 2;
            }
            // This is the same reference delay as calcLPFGT_Fast, so the reference sits at the
            // same time in both calls.
            dt = vt + dv1 * nnn / 2;

            // Unit S-Parameter
            DoubleComplexVector sp_cal = calSignal((freqPoints + 200), fvec_h, dt);
            // dcValue is swapped to 1 and back, as in calcLPFGT. Being static, it is briefly 1 for
            // every instance.
            DoubleComplex myDcVal = dcValue;
            dcValue = new DoubleComplex((float)1.0, (float)0.0);
            DoubleComplexVector sp_calds = doubleSidedData((freqPoints + 200), sp_cal, AC_MiddleTierPublic.MTEnum.TDDCTerm.USER_DC_TERM);
            dcValue = myDcVal;

            // window calibrated data
            DoubleComplexVector sp_calds_win = new DoubleComplexVector(nnn);
            for (int ilp = 0; ilp < nnn; ilp++)
            {
                sp_calds_win[ilp] = sp_calds[ilp] * window[ilp];
            }

            double vs, ve;

            vs = tGateWidth;
            ve = vs + Alpha_max - 0.1;

            if (antigate)
            {
                if (myRT_Type == RT_Type.Reflection1)
                {
                    vs /= 2;
                    ve /= 2;
                }
                if (myRT_Type == RT_Type.Transmission2)
                {
                    vs *= 2;
                    ve *= 2;
                }

                vt = vs + (nnn) * (ve - vs) / (nnn - 1);
                if (vt < t1)
                {
                    vs = t1 - Alpha_max / 4;
                    ve = vs + Alpha_max - 0.1;
                }
                else if (t1 < tGateWidth)
                {
                    vs = t1 - Alpha_max / 4;
                    ve = vs + Alpha_max - 0.1;
                }
                else
                {
                    vs = tGateWidth;
                    ve = vs + Alpha_max - 0.1;
                }
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                vs /= 2;
                ve /= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vs *= 2;
                ve *= 2;
            }

            int mgt = (nnn);

            double mvs;
            if (antigate)
            {
                mvs = vs;
                dv1 = (ve - vs) / (nnn - 1);
            }
            else
            {
                mvs = t1;
                dv1 = (t2 - t1) / (nnn - 1);
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                mvs *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mvs /= 2;
                dv1 /= 2;
            }

            double dvs = dv1;
            double Ao = 2 * Math.PI * fstp;
            double Ad = 2 * Math.PI * fvec_ds[0];

            DoubleComplex fStartPhasor;
            DoubleComplex fMultPhasor;

            fStartPhasor = new DoubleComplex(0, -Ao * mvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, Ao * dvs);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            DoubleComplexVector revans = new DoubleComplexVector(mgt);
            Transforms.czt(sp_calds_win, revans, mgt, fMultPhasor, fStartPhasor);

            for (int ilp = 0; ilp < nnn; ilp++)
            {
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (mvs + ilp * dvs)));
                rotAng /= (nnn);
                revans[ilp] = revans[ilp] * rotAng;
            }

            //debugging
            writeStandard("outFGTCal", revans);

            // writeStandard writes the transformed reference to a file only when DJ_DEBUG is true;
            // otherwise it returns without output.
            double left;
            int imin;
            if (antigate)
            {
                mvs = vs;
                dv1 = (ve - vs) / (nnn - 1);
                for (int ilp = 0; ilp < nnn; ilp++)
                {
                    left = vs + ilp * (ve - vs) / (nnn - 1);
                    if (left < t1 || left > t2)
                    {
                        gate1[ilp] = 1.0;
                        gatee_tmp[ilp] = 0.0;
                    }
                    else
                    {
                        imin = (int)Math.Floor((nnn - 1) * (left - t1) / dtt);
                        gate1[ilp] = gate[imin];
                        gatee_tmp[ilp] = gate_tmp[imin];
                    }
                }
            }
            else
            {
                mvs = t1;
                dv1 = (t2 - t1) / (nnn - 1);
            }
            writeStandard("outFGTGate", gatee_tmp);

            // The reference is gated with gatee_tmp, the uninverted gate: 0 outside the gate span
            // with antigate, and the original gate inside.
            for (int ilp = 0; ilp < nnn; ilp++)
            {
                revans[ilp] = revans[ilp] * gatee_tmp[ilp];
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                mvs *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mvs /= 2;
                dv1 /= 2;
            }

            fStartPhasor = new DoubleComplex(0, Ad * dvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, -Ao * dv1);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);
            // revansX is the gated reference back in frequency, with rotation but no division,
            // laid out on nnn mirrored samples.
            revansX = new DoubleComplexVector(mgt);
            DoubleComplexVector tempCalDataX = new DoubleComplexVector(mgt);
            Transforms.czt(revans, revansX, mgt, fMultPhasor, fStartPhasor);
            for (int ilp = 0; ilp < nnn; ilp++)
            {
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, -(Ad + ilp * Ao) * mvs));
                revansX[ilp] = revansX[ilp] * rotAng;
            }
        }

        /// <summary>
        /// Band-pass gate of freqPoints+199 samples from createBPGate_ext, for the band-pass _Fast
        /// and _Fast_Pre paths.
        /// </summary>
        public void calcBPFGT_Gate(int freqPoints, double[] freq, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum myGate, out double[] gate)
        {
            startGate = startGate * 1E9;
            stopGate = stopGate * 1E9;
            double gt1 = startGate, gt2 = stopGate;
            double fstp = (freq[1] - freq[0]) / 1.0E9;

            double gtmax = 1 / fstp;
            double tt1 = startGate, tt2 = stopGate, tt0 = (tt1 + tt2) / 2;
            // The band-pass margin uses df*freqPoints without the floor of the low-pass version;
            // df 0.01 with freqPoints 201 gives 2.01 and a margin of about 1.49.
            double fmax = fstp * freqPoints;
            tt1 = tt1 - 3 / fmax;
            tt2 = tt2 + 3 / fmax;
            double dtt = tt2 - tt1;
            if (dtt > gtmax)
            {
                dtt = gtmax;
                tt1 = tt0 - dtt / 2;
                tt2 = tt0 + dtt / 2;
            }
            // The gate limits are passed as both range and gate, so the clamps in createBPGate_ext
            // change nothing.
            gate = createBPGate_ext(freqPoints, freq, gt1, gt2, startGate, stopGate, antigate, myGate);
        }

        /// <summary>
        /// Display gate of freqPoints samples from createBPGate_Disp, built from the gate limits
        /// without any margin.
        /// </summary>
        public void calcBPFGT_GateDisp(int freqPoints, double[] freq, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum myGate, out double[] gate)
        {
            startGate = startGate * 1E9;
            stopGate = stopGate * 1E9;
            double gt1 = startGate, gt2 = stopGate;

            // The gate limits serve as both range and gate here as well.
            gate = createBPGate_Disp(freqPoints, freq, gt1, gt2, startGate, stopGate, antigate, myGate);
        }

        /// <summary>
        /// Band-pass counterpart of calcLPFGT for zobs_calcBandPassFGT. There is no mirroring: the
        /// sweep is padded to nnn = freqPoints+199 samples by extrapolation, gated in time, and
        /// divided by a reference put through the same steps. Times are doubled only when isRefl is
        /// set. The window is always nominal and is built here.
        /// </summary>
        private void calcBPFGT(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, DoubleComplexVector spData, double startGate, double stopGate, bool antigate, bool isRefl, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum gateWindowType, out DoubleComplexVector spDataFGT)
        {
            spDataFGT = (DoubleComplexVector)spData.Clone();

            // nnn covers 100 points below the sweep, the sweep itself, and 99 points beyond.
            int nnn = (freqPoints + 199);
            DoubleComplexVector fgtdata = new DoubleComplexVector(nnn);
            double gt1 = startGate, gt2 = stopGate;
            double fstp = (freq[1] - freq[0]) / 1.0E9;

            double gtmax = 1 / fstp;
            double tt1 = startGate, tt2 = stopGate, tt0 = (tt1 + tt2) / 2;
            // The margin is 3/(df*freqPoints), as in calcBPFGT_Gate.
            double fmax = fstp * freqPoints;
            tt1 = tt1 - 3 / fmax;
            tt2 = tt2 + 3 / fmax;
            double dtt = tt2 - tt1;
            if (dtt > gtmax)
            {
                dtt = gtmax;
                tt1 = tt0 - dtt / 2;
                tt2 = tt0 + dtt / 2;
            }

            // createBPGate_ext returns freqPoints+199 gate samples over the widened span. gate_tmp
            // keeps them uninverted for the reference.
            double[] gate = createBPGate_ext(freqPoints, freq, gt1, gt2, startGate, stopGate, antigate, gateWindowType);
            double[] gate_tmp = (double[])gate.Clone();
            double[] gate1 = new double[nnn];
            double[] gate1_tmp = new double[nnn];
            // invert gate if asserted
            if (antigate)
            {
                // Only gate is inverted; the reference keeps the original shape through gate_tmp.
                for (int i = 0; i < nnn; i++)
                {
                    gate[i] = 1.0 - gate[i];
                }
            }// if (antigate)
            gate1 = (double[])gate.Clone();
            gate1_tmp = (double[])gate_tmp.Clone();

            double[] fvec_h = new double[nnn];
            double df = freq[1] - freq[0];
            double span = freq[freqPoints - 1] - freq[0] + 200 * df;
            // The grid starts 100 steps below freq[0] at the original step, so it runs from
            // freq[0]-100*df to the last frequency plus 99*df. These positions match the layout of
            // extrapolateBPData.
            double xfreq = freq[0] - 100 * df;
            for (int i = 0; i < nnn; i++)
            {
                fvec_h[i] = (xfreq + i * (span / (freqPoints + 199))) / 1.0E9;
            }

            double vt, dt;
            double dv1 = 0.0;
            vt = tt1;
            dv1 = (tt2 - tt1) / (nnn - 1);
            if (isRefl)
            {
                vt *= 2;
                dv1 *= 2;
            }

            // dt is the reference delay near the middle of the widened gate span, doubled with
            // times for reflection.
            dt = vt + dv1 * nnn / 2;

            // The reference lives on the same padded grid as the data, with no mirroring and no DC
            // term.
            DoubleComplexVector sp_cal = calSignal((freqPoints + 199), fvec_h, dt);

            //We substituted the original data into spdata2
            DoubleComplexVector spdata2 = extrapolateBPData(freqPoints, (freqPoints + 199), spData);

            // window calibrated data
            DoubleVector window = nominalWindowUA(nnn);
            // The data and the reference both get this nnn-sample nominal window.
            DoubleComplexVector spdata2_win = new DoubleComplexVector(nnn);
            DoubleComplexVector sp_cal_win = new DoubleComplexVector(nnn);
            for (int ilp = 0; ilp < nnn; ilp++)
            {
                spdata2_win[ilp] = spdata2[ilp] * window[ilp];
                sp_cal_win[ilp] = sp_cal[ilp] * window[ilp];
            }

            // The antigate span starts at -10 and is just under one period long, halved for
            // reflection.
            double vs, ve;
            vs = -10;
            ve = vs + gtmax - 0.1;
            if (isRefl)
            {
                vs /= 2;
                ve /= 2;
            }

            int mgt = nnn;

            double mvs;
            if (antigate)
            {
                mvs = vs;
                dv1 = (ve - vs) / (nnn - 1);
            }
            else
            {
                mvs = tt1;
                dv1 = dtt / (mgt - 1);
            }
            if (isRefl)
            {
                mvs *= 2;
                dv1 *= 2;
            }

            double dvs = dv1;
            double Ao = 2 * Math.PI * fstp;
            // Ad uses fvec_h[1], the second padded frequency, in units of 1E9 Hz.
            double Ad = 2 * Math.PI * fvec_h[1];

            DoubleComplex fStartPhasor;
            DoubleComplex fMultPhasor;

            fStartPhasor = new DoubleComplex(0, -Ao * mvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, Ao * dvs);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            fgtdata = new DoubleComplexVector(mgt);
            DoubleComplexVector fsp_cal = new DoubleComplexVector(mgt);
            Transforms.czt(spdata2_win, fgtdata, mgt, fMultPhasor, fStartPhasor);
            Transforms.czt(sp_cal_win, fsp_cal, mgt, fMultPhasor, fStartPhasor);
            for (int ilp = 0; ilp < nnn; ilp++)
            {
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (mvs + ilp * dvs)));
                rotAng = rotAng / nnn;
                fgtdata[ilp] = fgtdata[ilp] * rotAng;
                fsp_cal[ilp] = fsp_cal[ilp] * rotAng;
            }

            double left;
            int imin;
            if (antigate)
            {
                // With antigate, the reverse rotation below uses ve as its time offset. The gate
                // mapping matches calcLPFGT over mgt samples.
                mvs = ve;
                dv1 = (ve - vs) / (mgt - 1);
                for (int ilp = 0; ilp < mgt; ilp++)
                {
                    left = vs + ilp * (ve - vs) / (mgt - 1);
                    if (left < tt1 || left > tt2)
                    {
                        gate1[ilp] = 1.0;
                        gate1_tmp[ilp] = 0.0;
                    }
                    else
                    {
                        imin = (int)Math.Floor((mgt - 1) * (left - tt1) / dtt);
                        gate1[ilp] = gate[imin];
                        gate1_tmp[ilp] = gate_tmp[imin];
                    }
                }
            }
            else
            {
                mvs = tt1;
                dv1 = dtt / (mgt - 1);
            }

            // The data get gate1 and the reference gets gate1_tmp; without antigate both are
            // copies of the same gate.
            for (int ilp = 0; ilp < mgt; ilp++)
            {
                fgtdata[ilp] = fgtdata[ilp] * gate1[ilp];
                fsp_cal[ilp] = fsp_cal[ilp] * gate1_tmp[ilp];
            }

            if (isRefl)
            {
                mvs *= 2;
                dv1 *= 2;
            }

            fStartPhasor = new DoubleComplex(0, Ad * dvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, -Ao * dv1);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);
            DoubleComplexVector tdAR_cal = new DoubleComplexVector(mgt),
                                tdAR_fgt = new DoubleComplexVector(mgt),
                                tdAR = new DoubleComplexVector(mgt);
            Transforms.czt(fgtdata, tdAR_fgt, mgt, fMultPhasor, fStartPhasor);
            Transforms.czt(fsp_cal, tdAR_cal, mgt, fMultPhasor, fStartPhasor);

            // Dividing by the gated reference and multiplying by the ungated sp_cal cancels gating
            // roll-off common to data and reference.
            for (int ilp0 = 0; ilp0 < mgt; ilp0++)
            {
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, -(Ad + ilp0 * Ao) * mvs));
                tdAR_fgt[ilp0] = tdAR_fgt[ilp0] * rotAng;
                tdAR_cal[ilp0] = tdAR_cal[ilp0] * rotAng;
                tdAR[ilp0] = tdAR_fgt[ilp0] * sp_cal[ilp0] / tdAR_cal[ilp0];
            }

            // Measured samples sit from index 100 on. extrapolateBPData replaced the last one at
            // index freqPoints+99 with an extrapolated value, so freqPoints-1 values are copied.
            for (int ilp = 0; ilp < (freqPoints - 1); ilp++)
            {
                spDataFGT[ilp] = tdAR[ilp + 100];
            }
            // The last output repeats its neighbour, because no gated value is kept for the last
            // sweep point.
            spDataFGT[freqPoints - 1] = spDataFGT[freqPoints - 2];

        }
        /// <summary>
        /// Data half of calcBPFGT. It takes the caller's window and gate (freqPoints+199 samples
        /// each) and calData from calcBPFGT_Fast_Pre. RT type replaces isRefl, with Transmission2
        /// halving times.
        /// </summary>
        private void calcBPFGT_Fast(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, DoubleComplexVector spData, double startGate, double stopGate, bool antigate, RT_Type myRT_Type, DoubleVector window, double[] gate, DoubleComplexVector calData, out DoubleComplexVector spDataFGT)
        {
            spDataFGT = (DoubleComplexVector)spData.Clone();
            double tGateWidth = -10;

            // nnn, the padded grid and the reference delay match calcBPFGT_Fast_Pre, which builds
            // the divisor.
            int nnn = (freqPoints + 199);
            DoubleComplexVector fgtdata = new DoubleComplexVector(nnn);
            double fstp = (freq[1] - freq[0]) / 1.0E9;

            double Alpha_max = 1 / fstp;
            double t1 = startGate, t2 = stopGate, tt0 = (t1 + t2) / 2;
            double fmax = fstp * freqPoints;
            t1 = t1 - 3 / fmax;
            t2 = t2 + 3 / fmax;
            double dtt = t2 - t1;
            if (dtt > Alpha_max)
            {
                dtt = Alpha_max;
                t1 = tt0 - dtt / 2;
                t2 = tt0 + dtt / 2;
            }

            double[] gate_tmp = (double[])gate.Clone();
            double[] gate1 = new double[nnn];
            double[] gatee_tmp = new double[nnn];

            gate1 = (double[])gate.Clone();
            gatee_tmp = (double[])gate_tmp.Clone();

            double[] fvec_h = new double[nnn];
            double df = freq[1] - freq[0];
            double dff = freq[freqPoints - 1] - freq[0] + 200 * df;
            double xfreq = freq[0] - 100 * df;
            for (int i = 0; i < nnn; i++)
            {
                fvec_h[i] = (xfreq + i * (dff / (freqPoints + 199))) / 1.0E9;
            }

            double vt, dt;
            double dv1 = 0.0;
            vt = t1;
            dv1 = (t2 - t1) / (nnn - 1);

            if (myRT_Type == RT_Type.Reflection1)
            {
                vt *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vt /= 2;
                dv1 /= 2;
            }
            dt = vt + dv1 * nnn / 2;  // This relies on the ansatz stop = start + n * step.

            // Unit S-Parameter
            DoubleComplexVector sp_cal = calSignal((freqPoints + 199), fvec_h, dt);

            // The data are replaced with the original ones.
            DoubleComplexVector spdata2 = extrapolateBPData(freqPoints, (freqPoints + 199), spData);

            // window calibrated data
            DoubleComplexVector spdata2_win = new DoubleComplexVector(nnn);
            for (int ilp = 0; ilp < nnn; ilp++)
            {
                spdata2_win[ilp] = spdata2[ilp] * window[ilp];
            }

            double vs = tGateWidth, ve;
            ve = vs + Alpha_max - 0.1;

            // The antigate span is chosen as in calcLPFGT_Fast: it stays at -10 unless it misses
            // the gate, in which case it starts a quarter period before the gate.
            if (antigate)
            {
                if (myRT_Type == RT_Type.Reflection1)
                {
                    vs /= 2;
                    ve /= 2;
                }
                if (myRT_Type == RT_Type.Transmission2)
                {
                    vs *= 2;
                    ve *= 2;
                }
                double vs1 = vs + nnn * (ve - vs) / (nnn - 1);
                if (vs1 < t1)
                {
                    vs = t1 - Alpha_max / 4;
                    ve = vs + Alpha_max - 0.1;
                }
                else if (t1 < tGateWidth)
                {
                    vs = t1 - Alpha_max / 4;
                    ve = vs + Alpha_max - 0.1;
                }
                else
                {
                    vs = tGateWidth;
                    ve = vs + Alpha_max - 0.1;
                }
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                vs /= 2;
                ve /= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vs *= 2;
                ve *= 2;
            }

            int mgt = nnn;

            double mvs;
            if (antigate)
            {
                mvs = vs;
                dv1 = (ve - vs) / (nnn - 1);
            }
            else
            {
                mvs = t1;
                dv1 = (t2 - t1) / (mgt - 1);
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                mvs *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mvs /= 2;
                dv1 /= 2;
            }

            double dvs = dv1;
            double Ao = 2 * Math.PI * fstp;
            double Ad = 2 * Math.PI * fvec_h[1];

            DoubleComplex fStartPhasor;
            DoubleComplex fMultPhasor;

            fStartPhasor = new DoubleComplex(0, -Ao * mvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, Ao * dvs);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            fgtdata = new DoubleComplexVector(mgt);

            Transforms.czt(spdata2_win, fgtdata, mgt, fMultPhasor, fStartPhasor);
            // The rotation and 1/nnn scaling are the same as in calcBPFGT_Fast_Pre, so data and
            // reference share one layout.
            for (int ilp = 0; ilp < nnn; ilp++)
            {
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (mvs + ilp * dvs)));
                rotAng /= (double)nnn;
                fgtdata[ilp] = fgtdata[ilp] * rotAng;
            }

            double left;
            int imin;
            // With antigate the reverse rotation offset is ve, matching calcBPFGT_Fast_Pre.
            if (antigate)
            {
                mvs = ve;
                dv1 = (ve - vs) / (mgt - 1);
                for (int ilp = 0; ilp < mgt; ilp++)
                {
                    left = vs + ilp * (ve - vs) / (mgt - 1);
                    if (left < t1 || left > t2)
                    {
                        gate1[ilp] = 1.0;
                        gatee_tmp[ilp] = 0.0;
                    }
                    else
                    {
                        imin = (int)Math.Floor((mgt - 1) * (left - t1) / dtt);
                        gate1[ilp] = gate[imin];
                        gatee_tmp[ilp] = gate_tmp[imin];
                    }
                }
            }
            else
            {
                mvs = t1;
                dv1 = (t2 - t1) / (mgt - 1);
            }

            for (int ilp = 0; ilp < mgt; ilp++)
            {
                fgtdata[ilp] = fgtdata[ilp] * gate1[ilp];
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                mvs *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mvs /= 2;
                dv1 /= 2;
            }

            fStartPhasor = new DoubleComplex(0, Ad * dvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, -Ao * dv1);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);
            DoubleComplexVector fgtdata_fin = new DoubleComplexVector(mgt);
            DoubleComplexVector tdAR = new DoubleComplexVector(mgt);
            Transforms.czt(fgtdata, fgtdata_fin, mgt, fMultPhasor, fStartPhasor);

            // calData takes the place of the gated reference. Multiplying by sp_cal restores the
            // ungated reference value.
            for (int ilp0 = 0; ilp0 < mgt; ilp0++)
            {
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, -(Ad + ilp0 * Ao) * mvs));
                fgtdata_fin[ilp0] = fgtdata_fin[ilp0] * rotAng;
                tdAR[ilp0] = fgtdata_fin[ilp0] * sp_cal[ilp0] / calData[ilp0];
            }

            // The offset of 100 skips the points padded below the sweep, and the last output again
            // repeats its neighbour.
            for (int ilp = 0; ilp < (freqPoints - 1); ilp++)
            {
                spDataFGT[ilp] = tdAR[ilp + 100];
            }
            spDataFGT[freqPoints - 1] = spDataFGT[freqPoints - 2];
        }
        /// <summary>
        /// Display variant that works on the measured frequencies directly: nnn = freqPoints, with
        /// no extrapolation and no margin. cztDispFwd and cztDispRev replace the chirp z-transform
        /// and take the start time and step themselves. calData must come from
        /// calcBPFGT_Fast_Pre_Disp.
        /// </summary>
        private void calcBPFGT_Fast_Disp(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, DoubleComplexVector spData, double startGate, double stopGate, bool antigate, RT_Type myRT_Type, DoubleVector window, double[] gate, DoubleComplexVector calData, out DoubleComplexVector spDataFGT)
        {
            double tGateWidth = -10;

            spDataFGT = (DoubleComplexVector)spData.Clone();
            // One sample per sweep point, so window and gate need freqPoints entries.
            int nnn = (freqPoints);
            DoubleComplexVector fgtdata = new DoubleComplexVector(nnn);
            double fstp = (freq[1] - freq[0]) / 1.0E9;

            double Alpha_max = 1 / fstp;
            double t1 = startGate, t2 = stopGate, tt0 = (t1 + t2) / 2;
            // There is no 3/fmax margin here: the span is the gate itself, cut to Alpha_max if
            // longer.
            double span = t2 - t1;
            if (span > Alpha_max)
            {
                span = Alpha_max;
                t1 = tt0 - span / 2;
                t2 = tt0 + span / 2;
            }

            double[] gate_tmp = (double[])gate.Clone();
            double[] gate1 = new double[nnn];
            double[] gatee_tmp = new double[nnn];

            gate1 = (double[])gate.Clone();
            gatee_tmp = (double[])gate_tmp.Clone();

            // Signal independent steering vector.
            double[] fvec_h = new double[nnn];
            // fvec_h keeps Hz for the direct transforms, which apply the 1E-9 themselves. f holds
            // the same values divided by 1E9 for calSignal.
            double[] f = new double[nnn];
            for (int i = 0; i < nnn; i++)
            {
                fvec_h[i] = freq[i];
                f[i] = fvec_h[i] / 1.0E9;
            }

            double vt, dt;
            double dv1 = 0.0;
            vt = t1;
            dv1 = (t2 - t1) / (nnn - 1);

            if (myRT_Type == RT_Type.Reflection1)
            {
                vt *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vt /= 2;
                dv1 /= 2;
            }
            // The reference delay is computed as in calcBPFGT_Fast_Pre_Disp, so data and reference
            // sit at the same time.
            dt = vt + dv1 * nnn / 2;

            // Unit S-Parameter
            DoubleComplexVector sp_cal = calSignal((freqPoints), f, dt);

            // window calibrated data
            DoubleComplexVector spdata2_win = new DoubleComplexVector(nnn);
            for (int ilp = 0; ilp < nnn; ilp++)
            {
                spdata2_win[ilp] = spData[ilp] * window[ilp];
            }

            double vs = tGateWidth, ve;
            ve = vs + Alpha_max - 0.1;

            if (antigate)
            {
                if (myRT_Type == RT_Type.Reflection1)
                {
                    vs /= 2;
                    ve /= 2;
                }
                if (myRT_Type == RT_Type.Transmission2)
                {
                    vs *= 2;
                    ve *= 2;
                }
                double vs1 = vs + nnn * (ve - vs) / (nnn - 1);
                if (vs1 < t1)
                {
                    vs = t1 - Alpha_max / 4;
                    ve = vs + Alpha_max - 0.1;
                }
                else if (t1 < tGateWidth)
                {
                    vs = t1 - Alpha_max / 4;
                    ve = vs + Alpha_max - 0.1;
                }
                else
                {
                    vs = tGateWidth;
                    ve = vs + Alpha_max - 0.1;
                }
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                vs /= 2;
                ve /= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vs *= 2;
                ve *= 2;
            }

            int mgt = nnn;

            double mvs;
            if (antigate)
            {
                mvs = vs;
                dv1 = (ve - vs) / (nnn - 1);
            }
            else
            {
                mvs = t1;
                dv1 = (t2 - t1) / (mgt - 1);
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                mvs *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mvs /= 2;
                dv1 /= 2;
            }

            double dvs = dv1;
            double Ao = 2 * Math.PI * fstp;
            double Ad = 2 * Math.PI * f[1];

            DoubleComplex fStartPhasor;
            DoubleComplex fMultPhasor;

            fStartPhasor = new DoubleComplex(0, -Ao * mvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, Ao * dvs);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            fgtdata = new DoubleComplexVector(mgt);

            // The forward summation starts at vt with the step dv1 as last set above. cztDispFwd
            // applies window itself, so spData goes in unwindowed.
            cztDispFwd(fvec_h, nnn, spData, window, vt, dv1, fgtdata);

            double left;
            int imin;
            if (antigate)
            {
                mvs = ve;
                dv1 = (ve - vs) / (mgt - 1);
                for (int ilp = 0; ilp < mgt; ilp++)
                {
                    left = vs + ilp * (ve - vs) / (mgt - 1);
                    if (left < t1 || left > t2)
                    {
                        gate1[ilp] = 1.0;
                        gatee_tmp[ilp] = 0.0;
                    }
                    else
                    {
                        imin = (int)Math.Floor((mgt - 1) * (left - t1) / span);
                        gate1[ilp] = gate[imin];
                        gatee_tmp[ilp] = gate_tmp[imin];
                    }
                }
            }
            else
            {
                mvs = t1;
                dv1 = (t2 - t1) / (mgt - 1);
            }

            for (int ilp = 0; ilp < mgt; ilp++)
            {
                fgtdata[ilp] = fgtdata[ilp] * gate1[ilp];
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                mvs *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mvs /= 2;
                dv1 /= 2;
            }

            fStartPhasor = new DoubleComplex(0, Ad * dvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, -Ao * dv1);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            DoubleComplexVector fgtdata_fin = new DoubleComplexVector(mgt);
            DoubleComplexVector tdAR = new DoubleComplexVector(mgt);
            // The reverse summation uses vt with the dv1 left after the antigate rescaling. Its
            // output index is frequency, so no extra rotation follows.
            cztDispRev(fvec_h, nnn, fgtdata, window, vt, dv1, fgtdata_fin);

            for (int ilp0 = 0; ilp0 < mgt; ilp0++)
            {
                // The gated data are divided by the gated reference calData and multiplied by the
                // ungated reference sp_cal.
                tdAR[ilp0] = fgtdata_fin[ilp0] * sp_cal[ilp0] / calData[ilp0];
            }

            // There is no padding offset here; freqPoints-1 values are copied and the last repeats
            // its neighbour.
            for (int ilp = 0; ilp < (freqPoints - 1); ilp++)
            {
                spDataFGT[ilp] = tdAR[ilp];
            }
            spDataFGT[freqPoints - 1] = spDataFGT[freqPoints - 2];
        }

        /// <summary>
        /// Reference half of calcBPFGT_Fast_Disp. The unit-magnitude signal on the measured
        /// frequencies is windowed, summed to time, gated with the uninverted gate and summed back,
        /// and the result is returned as revansX.
        /// </summary>
        private void calcBPFGT_Fast_Pre_Disp(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, double startGate, double stopGate, bool antigate, RT_Type myRT_Type, DoubleVector window, double[] gate, out DoubleComplexVector revansX)
        {
            double tGateWidth = -10;

            int nnn = (freqPoints);
            DoubleComplexVector fgtdata = new DoubleComplexVector(nnn);
            double fstp = (freq[1] - freq[0]) / 1.0E9;

            double Alpha_max = 1 / fstp;
            double t1 = startGate, t2 = stopGate, tt0 = (t1 + t2) / 2;
            double dtt = t2 - t1;
            if (dtt > Alpha_max)
            {
                dtt = Alpha_max;
                t1 = tt0 - dtt / 2;
                t2 = tt0 + dtt / 2;
            }

            // gate_tmp is cloned before any inversion, so the reference is gated with the original
            // gate.
            double[] gate_tmp = (double[])gate.Clone();
            double[] gate1 = new double[nnn];
            double[] gatee_tmp = new double[nnn];

            // invert gate if asserted
            if (antigate)
            {
                // gate is the caller's array, so this inversion under antigate also changes it for
                // the caller.
                for (int i = 0; i < nnn; i++)
                {
                    gate[i] = 1.0 - gate[i];
                }
            }// if (antigate)

            gate1 = (double[])gate.Clone();
            gatee_tmp = (double[])gate_tmp.Clone();

            // Signal independent steering vector.
            double[] fvec_h = new double[nnn];

            double[] f = new double[nnn];
            for (int i = 0; i < nnn; i++)
            {
                fvec_h[i] = freq[i];
                f[i] = fvec_h[i] / 1.0E9;
            }

            double vt, dt;
            double dv1 = 0.0;
            vt = t1;
            dv1 = (t2 - t1) / (nnn - 1);

            if (myRT_Type == RT_Type.Reflection1)
            {
                vt *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vt /= 2;
                dv1 /= 2;
            }
            dt = vt + dv1 * nnn / 2;

            // Unit S-Parameter
            DoubleComplexVector sp_cal = calSignal((freqPoints), f, dt);
            // window calibrated data
            DoubleComplexVector sp_calds_win = new DoubleComplexVector(nnn);
            for (int ilp = 0; ilp < nnn; ilp++)
            {
                sp_calds_win[ilp] = sp_cal[ilp] * window[ilp];
            }

            double vs, ve;

            vs = tGateWidth;
            ve = vs + Alpha_max - 0.1;

            if (antigate)
            {
                if (myRT_Type == RT_Type.Reflection1)
                {
                    vs /= 2;
                    ve /= 2;
                }
                if (myRT_Type == RT_Type.Transmission2)
                {
                    vs *= 2;
                    ve *= 2;
                }

                vt = vs + nnn * (ve - vs) / (nnn - 1);
                if (vt < t1)
                {
                    vs = t1 - Alpha_max / 4;
                    ve = vs + Alpha_max - 0.1;
                }
                else if (t1 < tGateWidth)
                {
                    vs = t1 - Alpha_max / 4;
                    ve = vs + Alpha_max - 0.1;
                }
                else
                {
                    vs = tGateWidth;
                    ve = vs + Alpha_max - 0.1;
                }
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                vs /= 2;
                ve /= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vs *= 2;
                ve *= 2;
            }

            int mgt = nnn;

            double mvs;
            if (antigate)
            {
                mvs = vs;
                dv1 = (ve - vs) / (nnn - 1);
            }
            else
            {
                mvs = t1;
                dv1 = (t2 - t1) / (nnn - 1);
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                mvs *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mvs /= 2;
                dv1 /= 2;
            }

            double dvs = dv1;
            double Ao = 2 * Math.PI * fstp;
            double Ad = 2 * Math.PI * f[1];

            DoubleComplex fStartPhasor;
            DoubleComplex fMultPhasor;

            fStartPhasor = new DoubleComplex(0, -Ao * mvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, Ao * dvs);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            fgtdata = new DoubleComplexVector(mgt);

            // sp_cal is passed unwindowed; cztDispFwd multiplies by window itself.
            cztDispFwd(fvec_h, nnn, sp_cal, window, vt, dv1, fgtdata);
            writeStandard("outFGTCal", fgtdata);


            double left;
            int imin;
            if (antigate)
            {
                mvs = ve;
                dv1 = (ve - vs) / (mgt - 1);
                for (int ilp = 0; ilp < mgt; ilp++)
                {
                    left = vs + ilp * (ve - vs) / (mgt - 1);
                    if (left < t1 || left > t2)
                    {
                        gate1[ilp] = 1.0;
                        gatee_tmp[ilp] = 0.0;
                    }
                    else
                    {
                        imin = (int)Math.Floor((mgt - 1) * (left - t1) / dtt);
                        gate1[ilp] = gate[imin];
                        gatee_tmp[ilp] = gate_tmp[imin];
                    }
                }
            }
            else
            {
                mvs = t1;
                dv1 = (t2 - t1) / (mgt - 1);
            }

            for (int ilp = 0; ilp < mgt; ilp++)
            {
                // The reference is gated with gatee_tmp: 0 outside the gate span under antigate,
                // and the original gate inside.
                fgtdata[ilp] = fgtdata[ilp] * gatee_tmp[ilp];
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                mvs *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mvs /= 2;
                dv1 /= 2;
            }

            fStartPhasor = new DoubleComplex(0, Ad * dvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, -Ao * dv1);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            revansX = new DoubleComplexVector(mgt);
            DoubleComplexVector revansIN = new DoubleComplexVector(mgt);
            // revansX is the gated reference in frequency that calcBPFGT_Fast_Disp divides by.
            cztDispRev(fvec_h, nnn, fgtdata, window, vt, dv1, revansX);
        }

        /// <summary>
        /// Returns the padded band-pass frequency grid in Hz used by the band-pass gating:
        /// nPoints+199 points starting 100 steps below freqHz[0]. For 1E9, 2E9, 3E9 the step is 1E9
        /// and the grid runs from -99E9 to 102E9 over 202 points, so it can include zero and
        /// negative values.
        /// </summary>
        public void getBPExtFreq(int nPoints, double[] freqHz, out int nExtPoints, out double[] extFreqHz)
        {
            nExtPoints = nPoints + 199;
            extFreqHz = new double[nExtPoints];

            // The span covers nPoints-1 measured steps plus 200 padding steps, so dividing by
            // nPoints+199 returns the original step.
            double freqStep = freqHz[1] - freqHz[0];
            double freqSpan = freqHz[nPoints - 1] - freqHz[0] + 200 * freqStep;
            double startFreq = freqHz[0] - 100 * freqStep;
            for (int i = 0; i < nExtPoints; i++)
            {
                extFreqHz[i] = startFreq + i * (freqSpan / (nPoints + 199));
            }


        }

        /// <summary>
        /// Reference half of calcBPFGT_Fast. It runs the same padding, delay, window, antigate span
        /// choice, transforms and gating as that method, applied to the unit-magnitude signal only,
        /// and returns the result as revansX.
        /// </summary>
        private void calcBPFGT_Fast_Pre(int freqPoints, AC_MiddleTierPublic.MTEnum.TDTripDefinitionEnum myTrip, double[] freq, double startGate, double stopGate, bool antigate, RT_Type myRT_Type, DoubleVector window, double[] gate, out DoubleComplexVector revansX)
        {
            double tGateWidth = -10;

            int nnn = (freqPoints + 199);
            DoubleComplexVector fgtdata = new DoubleComplexVector(nnn);
            double fstp = (freq[1] - freq[0]) / 1.0E9;

            double Alpha_max = 1 / fstp;
            double t1 = startGate, t2 = stopGate, tt0 = (t1 + t2) / 2;
            // The margin is 3/(df*freqPoints), matching calcBPFGT_Fast.
            double fmax = fstp * freqPoints;
            t1 = t1 - 3 / fmax;
            t2 = t2 + 3 / fmax;
            double dtt = t2 - t1;
            if (dtt > Alpha_max)
            {
                dtt = Alpha_max;
                t1 = tt0 - dtt / 2;
                t2 = tt0 + dtt / 2;
            }

            double[] gate_tmp = (double[])gate.Clone();
            double[] gate1 = new double[nnn];
            double[] gatee_tmp = new double[nnn];

            // invert gate if asserted
            if (antigate)
            {
                // gate is the caller's array, so with antigate this inversion also changes it for
                // the caller.
                for (int i = 0; i < nnn; i++)
                {
                    gate[i] = 1.0 - gate[i];
                }
            }// if (antigate)

            gate1 = (double[])gate.Clone();
            gatee_tmp = (double[])gate_tmp.Clone();

            double[] fvec_h = new double[nnn];
            double df = freq[1] - freq[0];
            double dff = freq[freqPoints - 1] - freq[0] + 200 * df;
            double xfreq = freq[0] - 100 * df;
            for (int i = 0; i < nnn; i++)
            {
                fvec_h[i] = (xfreq + i * (dff / (freqPoints + 199))) / 1.0E9;
            }

            double vt, dt;
            double dv1 = 0.0;
            vt = t1;
            dv1 = (t2 - t1) / (nnn - 1);

            if (myRT_Type == RT_Type.Reflection1)
            {
                vt *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vt /= 2;
                dv1 /= 2;
            }
            dt = vt + dv1 * nnn / 2;

            DoubleComplexVector sp_cal = calSignal((freqPoints + 199), fvec_h, dt);

            // window calibrated data
            DoubleComplexVector sp_calds_win = new DoubleComplexVector(nnn);
            for (int ilp = 0; ilp < nnn; ilp++)
            {
                sp_calds_win[ilp] = sp_cal[ilp] * window[ilp];
            }

            double vs = tGateWidth, ve;
            ve = vs + Alpha_max - 0.1;

            if (antigate)
            {
                if (myRT_Type == RT_Type.Reflection1)
                {
                    vs /= 2;
                    ve /= 2;
                }
                if (myRT_Type == RT_Type.Transmission2)
                {
                    vs *= 2;
                    ve *= 2;
                }
                // dum is the time one step past the candidate span's end, the same test as
                // calcBPFGT_Fast uses to decide whether the span moves toward the gate.
                var dum = vs + nnn * (ve - vs) / (nnn - 1);
                if (dum < t1)
                {
                    vs = t1 - Alpha_max / 4;
                    ve = vs + Alpha_max - 0.1;
                }
                else if (t1 < tGateWidth)
                {
                    vs = t1 - Alpha_max / 4;
                    ve = vs + Alpha_max - 0.1;
                }
                else
                {
                    vs = tGateWidth;
                    ve = vs + Alpha_max - 0.1;
                }
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                vs /= 2;
                ve /= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                vs *= 2;
                ve *= 2;
            }

            int mgt = nnn;

            double mvs;
            if (antigate)
            {
                mvs = vs;
                dv1 = (ve - vs) / (nnn - 1);
            }
            else
            {
                mvs = t1;
                dv1 = (t2 - t1) / (nnn - 1);
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                mvs *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mvs /= 2;
                dv1 /= 2;
            }

            double dvs = dv1;
            double Ao = 2 * Math.PI * fstp;
            double Ad = 2 * Math.PI * fvec_h[1];

            DoubleComplex fStartPhasor;
            DoubleComplex fMultPhasor;

            fStartPhasor = new DoubleComplex(0, -Ao * mvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, Ao * dvs);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            DoubleComplexVector revans = new DoubleComplexVector(mgt);
            Transforms.czt(sp_calds_win, revans, mgt, fMultPhasor, fStartPhasor);

            for (int ilp = 0; ilp < nnn; ilp++)
            {
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (mvs + ilp * dvs)));
                rotAng /= (double)nnn;
                revans[ilp] = revans[ilp] * rotAng;
            }

            writeStandard("outFGTCal", revans);
            double left;
            int imin;
            if (antigate)
            {
                mvs = ve;
                dv1 = (ve - vs) / (mgt - 1);
                for (int ilp = 0; ilp < mgt; ilp++)
                {
                    left = vs + ilp * (ve - vs) / (mgt - 1);
                    // This mapping matches the data path, so data and reference are gated on the
                    // same time samples.
                    if (left < t1 || left > t2)
                    {
                        gate1[ilp] = 1.0;
                        // Outside the gate span the reference keeps a weight of 1e-6, rather than
                        // the 0 used in the low-pass and display versions.
                        gatee_tmp[ilp] = 1e-6;
                    }
                    else
                    {
                        imin = (int)Math.Floor((mgt - 1) * (left - t1) / dtt);
                        gate1[ilp] = gate[imin];
                        gatee_tmp[ilp] = gate_tmp[imin];
                    }
                }
            }
            else
            {
                mvs = t1;
                dv1 = (t2 - t1) / (mgt - 1);
            }

            for (int ilp = 0; ilp < mgt; ilp++)
            {
                // The reference is gated with gatee_tmp even under antigate, while the data path
                // uses gate1.
                revans[ilp] = revans[ilp] * gatee_tmp[ilp];
            }

            if (myRT_Type == RT_Type.Reflection1)
            {
                mvs *= 2;
                dv1 *= 2;
            }
            if (myRT_Type == RT_Type.Transmission2)
            {
                mvs /= 2;
                dv1 /= 2;
            }

            fStartPhasor = new DoubleComplex(0, Ad * dvs);
            fStartPhasor = NMathFunctions.Exp(fStartPhasor);
            fMultPhasor = new DoubleComplex(0, -Ao * dv1);
            fMultPhasor = NMathFunctions.Exp(fMultPhasor);

            revansX = new DoubleComplexVector(mgt);
            DoubleComplexVector revansIN = new DoubleComplexVector(mgt);
            // The rotation below uses the same offset and steps as calcBPFGT_Fast, so revansX
            // lines up with its data sample by sample.
            Transforms.czt(revans, revansX, mgt, fMultPhasor, fStartPhasor);
            for (int ilp0 = 0; ilp0 < nnn; ilp0++)
            {
                DoubleComplex rotAng = NMathFunctions.Exp(new DoubleComplex(0, -(Ad + ilp0 * Ao) * mvs));
                revansX[ilp0] = revansX[ilp0] * rotAng;
            }
        }


        /// <summary>
        /// Debug dump that does nothing unless DJ_DEBUG is true. It writes one tab-separated line
        /// per element (index, real part, imaginary part) to param plus ".txt" in a DJData folder
        /// at the root of drive C, creating the folder first. An existing file with that name is
        /// overwritten.
        /// </summary>
        private void writeStandard(string param, DoubleComplexVector data)
        {
            const string workingDir = @"C:\";
            const string workingDirExp = "DJData";
            const string workingEXT = "txt";
            if (DJ_DEBUG == true)
            {
                if (!Directory.Exists(workingDir + workingDirExp))
                {
                    Directory.CreateDirectory(workingDir + workingDirExp);
                }

                // The folder path ends in a separator so the file name can be appended directly.
                string dialogPath = @workingDir + @"\" + workingDirExp + @"\";
                StreamWriter towrite = new StreamWriter(dialogPath + param + "." + workingEXT);

                for (int i = 0; i < (data.Length); i++)
                {
                    towrite.WriteLine("{0}\t{1}\t{2}", i, data[i].Real, data[i].Imag);
                }

                towrite.Close();
            }
        }

        /// <summary>
        /// Overload for real arrays. Each value is written with an imaginary part of 0, so both
        /// dumps share one three-column layout.
        /// </summary>
        private void writeStandard(string param, double[] data)
        {
            const string workingDir = @"C:\";
            const string workingDirExp = "DJData";
            const string workingEXT = "txt";
            if (DJ_DEBUG == true)
            {
                if (!Directory.Exists(workingDir + workingDirExp))
                {
                    Directory.CreateDirectory(workingDir + workingDirExp);
                }

                string dialogPath = @workingDir + @"\" + workingDirExp + @"\";
                StreamWriter towrite = new StreamWriter(dialogPath + param + "." + workingEXT);

                for (int i = 0; i < (data.Length); i++)
                {
                    DoubleComplex tdAR = new DoubleComplex(data[i], 0.0);
                    towrite.WriteLine("{0}\t{1}\t{2}", i, tdAR.Real, tdAR.Imag);
                }

                towrite.Close();
            }
        }

        //returns a two sided frequency vector of a one sided input
        private static double[] doubleSidedFreq(int nSize, double[] freq)
        {
            // Layout: index nSize is 0, nSize+k holds freq[k-1] and nSize-k holds -freq[k-1].
            // nSize 3 with freq {1,2,3} gives {-3,-2,-1,0,1,2,3}.
            double[] fvec_h;
            fvec_h = new double[2 * nSize + 1];
            for (int ilp = 1; ilp <= nSize; ilp++)
            {
                fvec_h[nSize + ilp] = freq[ilp - 1];
                fvec_h[nSize - ilp] = -freq[ilp - 1];
            }
            fvec_h[nSize] = 0.0;
            return fvec_h;
        }

        //returns a two sided frequency vector of a one sided input
        private static double[] doubleSidedFillFreq(int nSize, double[] freq, double dfreq, int ifill)
        {
            // Places ifill synthetic frequencies k*dfreq*1E9 (in Hz) at k = 1..ifill, then the
            // measured ones, mirrored with negatives. nSize 3, freq {3E9,4E9,5E9}, dfreq 1 and
            // ifill 2 give a positive side of 1E9, 2E9, 3E9.
            double[] fvec_h;
            fvec_h = new double[2 * nSize + 1];
            for (int ilp = 1; ilp <= ifill; ilp++)
            {
                fvec_h[nSize + ilp] = dfreq * 1.0E9 + dfreq * 1.0E9 * (ilp - 1);
                fvec_h[nSize - ilp] = -fvec_h[nSize + ilp];
            }
            // Measured frequencies start after the filled ones. The array length stays 2*nSize+1,
            // so the last ifill measured frequencies are not placed.
            for (int ilp = 1 + ifill; ilp <= nSize; ilp++)
            {
                fvec_h[nSize + ilp] = freq[ilp - ifill - 1];
                fvec_h[nSize - ilp] = -freq[ilp - ifill - 1];
            }

            fvec_h[nSize] = 0.0;
            return fvec_h;
        }

        //returns a two sided vector
        private static DoubleComplexVector doubleSidedData(int nSize, DoubleComplexVector y, AC_MiddleTierPublic.MTEnum.TDDCTerm dcOption)
        {
            // Layout: index nSize is DC, nSize+k holds y[k-1], and nSize-k holds its conjugate.
            // Each negative frequency thus carries the conjugate of its positive partner. y needs
            // nSize entries, and EXTRAPOLATE_DC_TERM needs nSize of at least 2.
            DoubleComplexVector spData = new DoubleComplexVector(2 * nSize + 1);
            for (int ilp = 1; ilp <= nSize; ilp++)
            {
                spData[nSize + ilp] = y[ilp - 1];
                spData[nSize - ilp] = NMathFunctions.Conj(y[ilp - 1]);
            }
            double mag_ext, phase_ext, magData, phaseData, mag_new, phase_new;

            // update the dc term
            switch (dcOption)
            {
                // The DC term continues the first two points one step down in magnitude and phase:
                // magnitudes 0.9 then 0.8 give 1.0, and phases -0.1 then -0.2 give 0.0.
                case AC_MiddleTierPublic.MTEnum.TDDCTerm.EXTRAPOLATE_DC_TERM:
                    //extrapolate a mag and phase response
                    //calc differences from last two points
                    mag_ext = NMathFunctions.Abs(spData[nSize + 1]) - NMathFunctions.Abs(spData[nSize + 2]);
                    phase_ext = NMathFunctions.Arg(spData[nSize + 1]) - NMathFunctions.Arg(spData[nSize + 2]);
                    // calc magnitude and phase of last data point
                    magData = NMathFunctions.Abs(spData[nSize + 1]);
                    phaseData = NMathFunctions.Arg(spData[nSize + 1]);
                    // add difference to last data point
                    mag_new = magData + mag_ext;
                    phase_new = phaseData + phase_ext;
                    // build DC term from new magnitude and phase
                    spData[nSize] = DoubleComplex.FromPolar(mag_new, phase_new);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDDCTerm.ZERO_DC_TERM:
                    spData[nSize] = new DoubleComplex((float)0.0, (float)0.0);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDDCTerm.POS_DC_TERM:
                    spData[nSize] = new DoubleComplex((float)1.0, (float)0.0);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDDCTerm.NEG_DC_TERM:
                    spData[nSize] = new DoubleComplex((float)-1.0, (float)0.0);
                    break;
                // USER_DC_TERM and any unlisted option insert the static dcValue, which DCValue
                // sets for all instances.
                case AC_MiddleTierPublic.MTEnum.TDDCTerm.USER_DC_TERM:
                    spData[nSize] = dcValue;
                    break;
                default:
                    spData[nSize] = dcValue;
                    break;
            }

            return spData;
        }

        //returns a two sided vector
        private static DoubleComplexVector doubleSidedFillData(int nSize, DoubleComplexVector y, AC_MiddleTierPublic.MTEnum.TDDCTerm dcOption, int ifill, AC_MiddleTierPublic.MTEnum.TDExtrapolationMethodType myExtrapType)
        {
            // Like doubleSidedData, but ifill synthetic points are placed between DC and y[0].
            // Each is built from |y[0]| and arg(y[0]) minus a multiple of the step between y[0]
            // and y[1], and the remaining slots take measured points.
            DoubleComplexVector spData = new DoubleComplexVector(2 * nSize + 1);
            double mag_ext = NMathFunctions.Abs(y[1]) - NMathFunctions.Abs(y[0]);
            double phase_ext = NMathFunctions.Arg(y[1]) - NMathFunctions.Arg(y[0]);
            double magData = NMathFunctions.Abs(y[0]);
            double phaseData = NMathFunctions.Arg(y[0]);
            // The multiple starts at ifill+1 and drops by one per filled point. With ifill 2, |y0|
            // 0.5 and |y1| 0.6, FULL_EXTRAPOLATE gives magnitudes 0.2 then 0.3.
            int newExtFillIndex = ifill + 1;
            double mag_new = 0.0;
            double phase_new = 0.0;
            for (int ilp = 1; ilp <= ifill; ilp++)
            {
                // PHASE_EXTRAPOLATE holds the magnitude at |y[0]| and extrapolates only the phase.
                // Any other type leaves mag_new and phase_new at 0, so the filled points are 0.
                if (myExtrapType == AC_MiddleTierPublic.MTEnum.TDExtrapolationMethodType.FULL_EXTRAPOLATE)
                {
                    mag_new = magData - newExtFillIndex * mag_ext;
                    phase_new = phaseData - newExtFillIndex * phase_ext;
                }
                else if (myExtrapType == AC_MiddleTierPublic.MTEnum.TDExtrapolationMethodType.PHASE_EXTRAPOLATE)
                {
                    mag_new = magData;
                    phase_new = phaseData - newExtFillIndex * phase_ext;
                }

                newExtFillIndex -= 1;
                spData[nSize + ilp] = DoubleComplex.FromPolar(mag_new, phase_new);
                spData[nSize - ilp] = NMathFunctions.Conj(spData[nSize + ilp]);
            }
            // Measured points follow the fill. Only y[0]..y[nSize-ifill-1] fit in the fixed
            // length.
            for (int ilp = 1 + ifill; ilp <= nSize; ilp++)
            {
                spData[nSize + ilp] = y[ilp - ifill - 1];
                spData[nSize - ilp] = NMathFunctions.Conj(y[ilp - ifill - 1]);
            }

            double mag_ext1, phase_ext1, magData1, phaseData1, mag_new1, phase_new1;

            // update the dc term
            switch (dcOption)
            {
                // The DC term is extrapolated from spData[nSize+1] and [nSize+2], which are filled
                // points when ifill is at least 2.
                case AC_MiddleTierPublic.MTEnum.TDDCTerm.EXTRAPOLATE_DC_TERM:
                    //extrapolate a mag and phase response
                    //calc differences from last two points
                    mag_ext1 = NMathFunctions.Abs(spData[nSize + 1]) - NMathFunctions.Abs(spData[nSize + 2]);
                    phase_ext1 = NMathFunctions.Arg(spData[nSize + 1]) - NMathFunctions.Arg(spData[nSize + 2]);
                    // calc magnitude and phase of last data point
                    magData1 = NMathFunctions.Abs(spData[nSize + 1]);
                    phaseData1 = NMathFunctions.Arg(spData[nSize + 1]);
                    // add difference to last data point
                    mag_new1 = magData1 + mag_ext1;
                    phase_new1 = phaseData1 + phase_ext1;
                    // build DC term from new magnitude and phase
                    spData[nSize] = DoubleComplex.FromPolar(mag_new1, phase_new1);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDDCTerm.ZERO_DC_TERM:
                    spData[nSize] = new DoubleComplex((float)0.0, (float)0.0);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDDCTerm.POS_DC_TERM:
                    spData[nSize] = new DoubleComplex((float)1.0, (float)0.0);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDDCTerm.NEG_DC_TERM:
                    spData[nSize] = new DoubleComplex((float)-1.0, (float)0.0);
                    break;
                case AC_MiddleTierPublic.MTEnum.TDDCTerm.USER_DC_TERM:
                    spData[nSize] = dcValue;
                    break;
                default:
                    spData[nSize] = dcValue;
                    break;
            }

            return spData;
        }


        /// <summary>
        /// Unit-magnitude phase ramp over nSize frequencies given in Hz. The phase is
        /// -2*pi*(f/1E9)*2*gate_center with the fixed gate_center of this overload.
        /// </summary>
        private static DoubleComplexVector calSignal(int nSize, double[] freq)
        {
            const double gate_center = 0.854;
            DoubleComplexVector testSignal = new DoubleComplexVector(nSize);
            double testSignalCalc;
            DoubleComplex testSignalComplex;
            for (int ilp = 0; ilp < nSize; ilp++)
            {
                testSignalCalc = -2.0 * Math.PI * (freq[ilp] / 1.0E9) * 2.0 * gate_center;

                testSignalComplex = new DoubleComplex((float)0.0, testSignalCalc);
                testSignal[ilp] = NMathFunctions.Exp(testSignalComplex);
            }
            return testSignal;
        }

        /// <summary>
        /// Unit-magnitude phase ramp exp(-j*2*pi*f*gate_center). freq must already be in units of
        /// 1E9 Hz so that it pairs with the 1E9-scaled gate_center; every caller here passes such a
        /// grid.
        /// </summary>
        private static DoubleComplexVector calSignal(int nSize, double[] freq, double gate_center)
        {
            DoubleComplexVector testSignal = new DoubleComplexVector(nSize);
            double testSignalCalc;
            DoubleComplex testSignalComplex;
            for (int ilp = 0; ilp < nSize; ilp++)
            {
                testSignalCalc = -2.0 * Math.PI * freq[ilp] * gate_center;

                testSignalComplex = new DoubleComplex((float)0.0, testSignalCalc);
                testSignal[ilp] = NMathFunctions.Exp(testSignalComplex);
            }
            return testSignal;
        }

        /// <summary>
        /// Copies the nSize measured points, then continues magnitude and phase linearly from the
        /// last two up to newSize. Last magnitudes 0.8 then 0.7 give 0.6, 0.5 and onward, so a long
        /// extension can reach magnitudes below zero. nSize must be at least 2.
        /// </summary>
        private static DoubleComplexVector extrapolateData(int nSize, int newSize, DoubleComplexVector spData)
        {
            double mag_new, phase_new, magData, phaseData;
            DoubleComplexVector fsp = new DoubleComplexVector(newSize);
            for (int ilp = 0; ilp < nSize; ilp++)
            {
                fsp[ilp] = spData[ilp];
            }
            // mag_ext and phase_ext are the changes from the second-last to the last point; fill
            // point k adds k of them.
            double mag_ext = NMathFunctions.Abs(spData[nSize - 1]) - NMathFunctions.Abs(spData[nSize - 2]);
            double phase_ext = NMathFunctions.Arg(spData[nSize - 1]) - NMathFunctions.Arg(spData[nSize - 2]);
            magData = NMathFunctions.Abs(spData[nSize - 1]);
            phaseData = NMathFunctions.Arg(spData[nSize - 1]);
            int ifill = 1;
            for (int ilp = nSize; ilp < newSize; ilp++)
            {
                mag_new = magData + ifill * mag_ext;
                phase_new = phaseData + ifill * phase_ext;
                fsp[ilp] = DoubleComplex.FromPolar(mag_new, phase_new);
                ifill++;
            }
            return fsp;
        }

        /// <summary>
        /// Band-pass padding into newSize = nSize+199 samples. The measured data go to indices
        /// 100..nSize+99, with 100 phase-extrapolated points below them and 100 written from index
        /// nSize+99 upward. Magnitude is held constant in both fills. nSize must be at least 3.
        /// </summary>
        private static DoubleComplexVector extrapolateBPData(int nSize, int newSize, DoubleComplexVector spData)
        {
            double mag_new, phase_new, magData, phaseData;
            DoubleComplexVector fsp = new DoubleComplexVector(newSize);
            for (int ilp = 0; ilp < nSize; ilp++)
            {
                fsp[ilp + 100] = spData[ilp];
            }
            // The upper fill starts from spData[nSize-2], using the phase step between
            // spData[nSize-3] and spData[nSize-2].
            double mag_ext = NMathFunctions.Abs(spData[nSize - 2]) - NMathFunctions.Abs(spData[nSize - 3]);
            double phase_ext = NMathFunctions.Arg(spData[nSize - 2]) - NMathFunctions.Arg(spData[nSize - 3]);
            magData = NMathFunctions.Abs(spData[nSize - 2]);
            phaseData = NMathFunctions.Arg(spData[nSize - 2]);
            int ifill = 1;
            // The loop starts at 99+nSize, the slot of the last measured sample, so that sample is
            // overwritten by the first extrapolated value.
            for (int ilp = 99 + nSize; ilp < newSize; ilp++)
            {
                mag_new = magData;
                phase_new = phaseData + ifill * phase_ext;
                fsp[ilp] = DoubleComplex.FromPolar(mag_new, phase_new);
                ifill++;
            }
            // The lower fill steps back from spData[0] by the phase step between spData[0] and
            // spData[1]. Index 0 lies 100 steps back and index 99 one step back.
            mag_ext = NMathFunctions.Abs(spData[1]) - NMathFunctions.Abs(spData[0]);
            phase_ext = NMathFunctions.Arg(spData[1]) - NMathFunctions.Arg(spData[0]);
            magData = NMathFunctions.Abs(spData[0]);
            phaseData = NMathFunctions.Arg(spData[0]);
            ifill = 100;
            for (int ilp = 0; ilp < 100; ilp++)
            {
                mag_new = magData;
                phase_new = phaseData - ifill * phase_ext;
                fsp[ilp] = DoubleComplex.FromPolar(mag_new, phase_new);
                ifill--;
            }
            return fsp;
        }

        /// <summary>
        /// Rectangular window of all ones. It already sums to nSize, so no unit-area scaling is
        /// needed.
        /// </summary>
        private static DoubleVector rectWindowUA(int nSize)
        {
            DoubleVector window = new DoubleVector(nSize);
            for (int ilp = 0; ilp < nSize; ilp++)
            {
                window[ilp] = 1.0;
            }
            return window;
        }

        /// <summary>
        /// UnitArea is not read, because all ones already sum to nSize.
        /// </summary>
        private static void rectWindowUA(int nSize, System.Collections.Generic.List<double> window, bool UnitArea)
        {
            window.Clear();
            for (int ilp = 0; ilp < nSize; ilp++)
            {
                window.Add(1.0);
            }
        }

        /// <summary>
        /// Two-term cosine window: 0.08696 at both ends, 1 at the centre for odd nSize, then scaled
        /// so the samples sum to nSize. nSize must be at least 2, since the angle divides by
        /// nSize-1.
        /// </summary>
        private static DoubleVector nominalWindowUA(int nSize)
        {
            DoubleVector window = new DoubleVector(nSize);
            double alpha0 = 0.54348;
            double alpha1 = 0.45652;
            double wsum = 0.0;

            for (int ilp = 0; ilp < nSize; ilp++)
            {
                window[ilp] = alpha0 - alpha1 * Math.Cos((2 * Math.PI * ilp) / (nSize - 1));
                wsum = wsum + window[ilp];
            }
            // After this scaling the mean sample is 1, which the low-pass and band-pass transforms
            // rely on to keep amplitudes comparable between window shapes.
            window = window * nSize / wsum;
            return window;
        }

        /// <summary>
        /// List version of nominalWindowUA. The caller's list is cleared and refilled, and it is
        /// scaled only when UnitArea is true.
        /// </summary>
        private static void nominalWindowUA(int nSize, System.Collections.Generic.List<double> window, bool UnitArea)
        {
            window.Clear();
            double alpha0 = 0.54348;
            double alpha1 = 0.45652;
            double wsum = 0.0;
            double tempW = 0.0;

            for (int ilp = 0; ilp < nSize; ilp++)
            {
                tempW = alpha0 - alpha1 * Math.Cos((2 * Math.PI * ilp) / (nSize - 1));
                window.Add(tempW);
                wsum += tempW;
            }
            if (UnitArea)
                UnitAreaFunction(nSize, window, wsum);
        }

        /// <summary>
        /// Multiplies each of the first nSize entries by nSize/wsum in place, so a list summing to
        /// wsum ends up summing to nSize. wsum must be the sum of those same entries.
        /// </summary>
        private static void UnitAreaFunction(int nSize, System.Collections.Generic.List<double> window, double wsum)
        {
            for (int ilp = 0; ilp < nSize; ilp++)
            {
                window[ilp] = window[ilp] * nSize / wsum;
            }
        }

        /// <summary>
        /// Three-term cosine window: 0.42-0.5+0.08 = 0 at both ends and 1 at the centre for odd
        /// nSize, then scaled so the samples sum to nSize.
        /// </summary>
        private static DoubleVector lowWindowUA(int nSize)
        {
            DoubleVector window = new DoubleVector(nSize);
            double alpha0 = 0.42;
            double alpha1 = 0.5;
            double alpha2 = 0.08;
            double wsum = 0.0;
            for (int ilp = 0; ilp < nSize; ilp++)
            {
                window[ilp] = alpha0 - alpha1 * Math.Cos((2 * Math.PI * ilp) / (nSize - 1)) + alpha2 * Math.Cos((4 * Math.PI * ilp) / (nSize - 1));
                wsum = wsum + window[ilp];
            }
            window = window * nSize / wsum;
            return window;
        }

        /// <summary>
        /// List version of lowWindowUA with optional unit-area scaling.
        /// </summary>
        private static void lowWindowUA(int nSize, System.Collections.Generic.List<double> window, bool UnitArea)
        {
            window.Clear();
            double alpha0 = 0.42;
            double alpha1 = 0.5;
            double alpha2 = 0.08;
            double wsum = 0.0;
            double tempW = 0.0;
            for (int ilp = 0; ilp < nSize; ilp++)
            {
                tempW = alpha0 - alpha1 * Math.Cos((2 * Math.PI * ilp) / (nSize - 1)) + alpha2 * Math.Cos((4 * Math.PI * ilp) / (nSize - 1));
                window.Add(tempW);
                wsum += tempW;
            }
            if (UnitArea)
                UnitAreaFunction(nSize, window, wsum);
        }

        /// <summary>
        /// Four-term cosine window: 0.00006 at both ends and 1 at the centre for odd nSize, then
        /// scaled so the samples sum to nSize.
        /// </summary>
        private static DoubleVector minWindowUA(int nSize)
        {
            DoubleVector window = new DoubleVector(nSize);
            double alpha0 = 0.35875;
            double alpha1 = 0.48829;
            double alpha2 = 0.14128;
            double alpha3 = 0.01168;
            double wsum = 0.0;
            for (int ilp = 0; ilp < nSize; ilp++)
            {
                window[ilp] = alpha0 - alpha1 * Math.Cos((2 * Math.PI * ilp) / (nSize - 1)) + alpha2 * Math.Cos((4 * Math.PI * ilp) / (nSize - 1)) - alpha3 * Math.Cos((6 * Math.PI * ilp) / (nSize - 1));
                wsum = wsum + window[ilp];
            }
            window = window * nSize / wsum;
            return window;
        }

        /// <summary>
        /// List version of minWindowUA with optional unit-area scaling.
        /// </summary>
        private static void minWindowUA(int nSize, System.Collections.Generic.List<double> window, bool UnitArea)
        {
            window.Clear();
            double alpha0 = 0.35875;
            double alpha1 = 0.48829;
            double alpha2 = 0.14128;
            double alpha3 = 0.01168;
            double wsum = 0.0;
            double tempW = 0.0;
            for (int ilp = 0; ilp < nSize; ilp++)
            {
                tempW = alpha0 - alpha1 * Math.Cos((2 * Math.PI * ilp) / (nSize - 1)) + alpha2 * Math.Cos((4 * Math.PI * ilp) / (nSize - 1)) - alpha3 * Math.Cos((6 * Math.PI * ilp) / (nSize - 1));
                window.Add(tempW);
                wsum += tempW;
            }
            if (UnitArea)
                UnitAreaFunction(nSize, window, wsum);
        }

        /// <summary>
        /// Unscaled rectangular taper for the gate builders, all ones.
        /// </summary>
        private static DoubleVector rectWindow(int nSize)
        {
            DoubleVector window = new DoubleVector(nSize);
            for (int ilp = 0; ilp < nSize; ilp++)
            {
                window[ilp] = 1.0;
            }
            return window;
        }

        /// <summary>
        /// Unscaled nominal taper with peak 1 for odd nSize. The gate builders use it to shape
        /// pulse coefficients, where only the relative shape matters because the gate is normalised
        /// to peak 1 afterwards.
        /// </summary>
        private static DoubleVector nominalWindow(int nSize)
        {
            DoubleVector window = new DoubleVector(nSize);
            double alpha0 = 0.54348;
            double alpha1 = 0.45652;

            for (int ilp = 0; ilp < nSize; ilp++)
            {
                window[ilp] = alpha0 - alpha1 * Math.Cos((2 * Math.PI * ilp) / (nSize - 1));
            }

            return window;
        }

        /// <summary>
        /// Unscaled three-term taper for gate shape LOW, zero at both ends.
        /// </summary>
        private static DoubleVector lowWindow(int nSize)
        {
            DoubleVector window = new DoubleVector(nSize);
            double alpha0 = 0.42;
            double alpha1 = 0.5;
            double alpha2 = 0.08;

            for (int ilp = 0; ilp < nSize; ilp++)
            {
                window[ilp] = alpha0 - alpha1 * Math.Cos((2 * Math.PI * ilp) / (nSize - 1)) + alpha2 * Math.Cos((4 * Math.PI * ilp) / (nSize - 1));
            }

            return window;
        }

        /// <summary>
        /// Unscaled four-term taper for gate shape MINIMUM.
        /// </summary>
        private static DoubleVector minWindow(int nSize)
        {
            DoubleVector window = new DoubleVector(nSize);
            double alpha0 = 0.35875;
            double alpha1 = 0.48829;
            double alpha2 = 0.14128;
            double alpha3 = 0.01168;

            for (int ilp = 0; ilp < nSize; ilp++)
            {
                window[ilp] = alpha0 - alpha1 * Math.Cos((2 * Math.PI * ilp) / (nSize - 1)) + alpha2 * Math.Cos((4 * Math.PI * ilp) / (nSize - 1)) - alpha3 * Math.Cos((6 * Math.PI * ilp) / (nSize - 1));
            }

            return window;
        }

        /// <summary>
        /// Dolph window by direct summation over N = nSize+2 points. Each sample is alpha/N plus a
        /// cosine series weighted by Chebyshev values. The end samples are then dropped and the
        /// magnitudes normalised to a peak of 1. The cost is O(nSize^2), so DolphWindow uses this
        /// only up to 500 points.
        /// </summary>
        public static DoubleVector DolphWindow_original(int nSize, double gamma)
        {
            DoubleVector w = new DoubleVector(nSize + 2);
            DoubleVector x = new DoubleVector(nSize);
            // define filter parameters
            int N = nSize + 2;		// use N+2 points so can strip zeros
            // gamma 40 gives alpha 100, so x0 = acosh(100) and beta = cosh(x0/(N-1)) sits slightly
            // above 1.
            double alpha = Math.Pow(10, (gamma / 20.0));
            double x0 = SpecialFunction.acosh(alpha);
            double beta = Math.Cosh(x0 / (N - 1));
            double Numer = 0, chebArg = 0;
            double W0 = alpha / N;
            int L = N - 1;                      //degree of polynomial
            int M = L / 2;                      //maximum index
            double scale0 = (Math.PI) / N;	        //scaling for T((L(k))
            double scale1 = 2 / (double)N;        //scaling for summation
            double l = L;
            double S = 2 * Math.PI;
            int n;
            double k, xr, YY, tt1, z3, term;
            int m;

            for (n = 0; n < N; n++)
            {
                w[n] = W0;
                k = (n - L / 2.0) / N;

                // Computes T_L(beta*cos(m*pi/N)) through cos(L*acos(x)) inside [-1,1] and
                // cosh(L*acosh(x)) outside; both are the same polynomial of degree L. The sum runs
                // for m from 1 to M-1.
                for (m = 1; m < M; m++)
                {
                    xr = m * scale0;
                    chebArg = beta * Math.Cos(xr);

                    if (Math.Abs(chebArg) < 1)
                    {
                        YY = Math.Acos(chebArg);
                        Numer = Math.Cos(l * YY);
                    }
                    else
                    {
                        tt1 = SpecialFunction.acosh(chebArg);
                        Numer = Math.Cosh(l * tt1);
                    }

                    z3 = Math.Cos(S * m * k);
                    term = scale1 * Numer * z3;
                    w[n] = w[n] + term;
                }
            }

            //dolph window in "dwindow" - remove leading zeros
            for (int kk = 0; kk < nSize; kk++)
            {
                // x takes w[1]..w[nSize], leaving out both end samples of the N computed.
                x[kk] = w[kk + 1];
            }

            // Taking magnitudes and dividing by the largest makes the peak exactly 1.
            x = NMathFunctions.Abs(x) / NMathFunctions.MaxValue(NMathFunctions.Abs(x));
            return x;
        }


        /// <summary>
        /// Dolph window through one chirp z-transform over an odd number of points, used above 500
        /// points. Frequency samples are built from Chebyshev values, transformed, normalised to
        /// the centre value, and mirrored into a symmetric window before the inner nSize samples
        /// are copied out.
        /// </summary>
        public static DoubleVector DolphWindow_Fast(int nSize, double gamma)
        {
            DoubleVector dwindow = new DoubleVector(nSize);

            //parameters used in dolph function
            double alpha = Math.Pow(10, -gamma / 20.0);

            int xnSize = nSize + 2;

            // The working length is forced odd: nSize 600 gives 602, which becomes 603, while
            // nSize 501 gives 503, which is kept. n is then the centre index plus 1.
            int odd = xnSize % 2;
            if (odd != 1)
            {
                odd = 1;
                xnSize++;
            }

            DoubleVector w = new DoubleVector(xnSize);
            int n = (xnSize + 1) / 2;
            int N_even = xnSize / 2;
            int N_order = xnSize - 1;

            //right and left endpoint is given by this function
            double x0 = SpecialFunction.acosh((1.0 + alpha) / alpha);
            // Here alpha is 10^(-gamma/20), so gamma 40 gives x0 = acosh((1+0.01)/0.01) =
            // acosh(101).
            double beta = Math.Cosh(x0 / N_order);
            double phi = Math.Acos(1.0 / beta) / Math.PI;
            // xx1 and xx2 map cos(2*pi*k/xnSize) onto the Chebyshev argument, with the value x2 at
            // k=0.
            double x2 = (3.0 - Math.Cos(2.0 * Math.PI * phi)) / (1.0 + Math.Cos(2 * Math.PI * phi));

            double xx1;
            double xx2;
            xx1 = (1.0 + x2) / 2.0;
            xx2 = (x2 - 1.0) / 2.0;

            // beta is reused as half the order and scales the arguments of Cosh and Cos below.
            beta = N_order / 2.0;

            DoubleVector fvec = new DoubleVector(xnSize, 0.0, 1.0);
            DoubleVector zi = new DoubleVector(xnSize, 0.0);
            DoubleVector tvec = fvec / xnSize;
            fvec = xx1 * NMathFunctions.Cos(2.0 * Math.PI * tvec) + xx2;

            DoubleVector mlt1 = new DoubleVector(xnSize);
            int i;
            // mlt1 flags samples whose argument lies outside [-1,1]. These take the Cosh form
            // below, and the others take the Cos form.
            for (i = 0; i < xnSize; i++)
            {
                if (Math.Abs(fvec[i]) > 1.0)
                {
                    mlt1[i] = 1.0;
                }
                else
                {
                    mlt1[i] = 0.0;
                }
            }

            DoubleComplex j = new DoubleComplex(0.0, 1.0);
            DoubleComplex xxc = new DoubleComplex(0.0, 2.0 * Math.PI / xnSize);
            DoubleComplex tmp1 = new DoubleComplex(1.0, 0);
            DoubleComplexVector cztdata = new DoubleComplexVector(xnSize);
            DoubleComplexVector cztdata2 = new DoubleComplexVector(xnSize);

            DoubleComplexVector c1 = new DoubleComplexVector(fvec, zi);

            // Both forms are computed for every sample, and mlt1 and 1-mlt1 keep exactly one of
            // them before the scaling by alpha.
            for (i = 0; i < xnSize; i++)
            {
                DoubleComplex x = NMathFunctions.Log(c1[i] + NMathFunctions.Sqrt(c1[i] * c1[i] - 1.0));
                DoubleComplex abc = mlt1[i] * NMathFunctions.Cosh(beta * x);
                DoubleComplex lansa = new DoubleComplex(fvec[i], 0.0);

                DoubleComplex lansa2 = lansa + j * NMathFunctions.Sqrt(1 - c1[i] * c1[i]);
                DoubleComplex mm = -j * NMathFunctions.Log(lansa2);
                DoubleComplex yyy = NMathFunctions.Cos(beta * mm);

                cztdata[i] = alpha * (abc + (1.0 - mlt1[i]) * yyy);
            }

            // The step phasor is one xnSize-th of a turn and the start phasor is 1, so the
            // transform spans the full circle in xnSize steps.
            xxc = NMathFunctions.Exp(xxc);

            // do the czt
            Transforms.czt(cztdata, cztdata2, xnSize, xxc, tmp1);

            // Real parts normalised by element 0 are written from index n-1 outward in both
            // directions, giving a window symmetric about n-1 with value 1 there. For nSize 501
            // (xnSize 503, n 252), indices 1..502 are filled and index 0 keeps its earlier value.
            for (i = 0; i < n; i++)
            {
                fvec[n - 1 + i] = NMathFunctions.Real(cztdata2[i]) / NMathFunctions.Real(cztdata2[0]);
            }

            for (i = 0; i < n - 1; i++)
            {
                fvec[n - 1 - i] = NMathFunctions.Real(cztdata2[i]) / NMathFunctions.Real(cztdata2[0]);
            }

            // Copying indices 1..nSize leaves out index 0 and the samples beyond nSize: for nSize
            // 501 that is index 502, and for nSize 600 (xnSize 603) indices 601 and 602.
            for (i = 0; i < nSize; i++)
            {
                dwindow[i] = fvec[i + 1];
            }
            return dwindow;
        }

        /// <summary>
        /// List form of the Dolph window. It uses the summation method up to 500 points and the
        /// transform method above.
        /// </summary>
        public static void DolphWindowUA(int nSize, System.Collections.Generic.List<double> window, double gamma, bool UnitArea)
        {
            if (nSize > 500)
            {
                DolphWindow_Fast(nSize, window, gamma, UnitArea);
            }
            else
            {
                DolphWindow_original(nSize, window, gamma, UnitArea);
            }
        }

        /// <summary>
        /// List version of DolphWindow_original. The peak-normalised samples are copied into the
        /// cleared list and scaled to sum to nSize only when UnitArea is true.
        /// </summary>
        private static void DolphWindow_original(int nSize, System.Collections.Generic.List<double> windowL, double gamma, bool UnitArea)
        {
            DoubleVector w = new DoubleVector(nSize + 2);
            DoubleVector x = new DoubleVector(nSize);
            // define filter parameters
            int N = nSize + 2;		// use N+2 points so can strip zeros
            double alpha = Math.Pow(10, (gamma / 20.0));
            double x0 = SpecialFunction.acosh(alpha);
            double beta = Math.Cosh(x0 / (N - 1));
            double Numer = 0, chebArg = 0;
            double W0 = alpha / N;
            int L = N - 1;                      //degree of polynomial
            int M = L / 2;                      //maximum index
            double scale0 = (Math.PI) / N;	        //scaling for T((L(k))
            double scale1 = 2 / (double)N;        //scaling for summation
            double l = L;
            double S = 2 * Math.PI;
            int n;
            double k, xr, YY, tt1, z3, term;
            int m;

            for (n = 0; n < N; n++)
            {
                w[n] = W0;
                k = (n - L / 2.0) / N;

                for (m = 1; m < M; m++)
                {
                    xr = m * scale0;
                    chebArg = beta * Math.Cos(xr);

                    if (Math.Abs(chebArg) < 1)
                    {
                        YY = Math.Acos(chebArg);
                        Numer = Math.Cos(l * YY);
                    }
                    else
                    {
                        tt1 = SpecialFunction.acosh(chebArg);
                        Numer = Math.Cosh(l * tt1);
                    }

                    z3 = Math.Cos(S * m * k);
                    term = scale1 * Numer * z3;
                    w[n] = w[n] + term;
                }
            }

            //dolph window in "dwindow" - remove leading zeros
            for (int kk = 0; kk < nSize; kk++)
            {
                x[kk] = w[kk + 1];
            }

            x = NMathFunctions.Abs(x) / NMathFunctions.MaxValue(NMathFunctions.Abs(x));

            // The caller's list is emptied before refilling, so its previous contents never mix
            // with the new window.
            windowL.Clear();
            double tempW = 0.0;
            double wsum = 0.0;
            for (int kk = 0; kk < nSize; kk++)
            {
                tempW = x[kk];
                windowL.Add(tempW);
                wsum += tempW;
            }
            if (UnitArea)
                UnitAreaFunction(nSize, windowL, wsum);
        }

        /// <summary>
        /// List version of DolphWindow_Fast with the same odd-length construction. The list is
        /// cleared first and optionally scaled to unit area.
        /// </summary>
        private static void DolphWindow_Fast(int nSize, System.Collections.Generic.List<double> window, double gamma, bool UnitArea)
        {
            window.Clear();

            double alpha = Math.Pow(10, -gamma / 20.0);
            int xnSize = nSize + 2;
            int odd = xnSize % 2;
            if (odd != 1)
            {
                odd = 1;
                xnSize++;
            }
            DoubleVector w = new DoubleVector(xnSize);
            int n = (xnSize + 1) / 2;
            int N_even = xnSize / 2;
            int N_order = xnSize - 1;
            double x0 = SpecialFunction.acosh((1.0 + alpha) / alpha);
            double beta = Math.Cosh(x0 / N_order);
            double phi = Math.Acos(1.0 / beta) / Math.PI;
            double x2 = (3.0 - Math.Cos(2.0 * Math.PI * phi)) / (1.0 + Math.Cos(2 * Math.PI * phi));
            double xx1;
            double xx2;
            xx1 = (1.0 + x2) / 2.0;
            xx2 = (x2 - 1.0) / 2.0;

            beta = N_order / 2.0;
            DoubleVector fvec = new DoubleVector(xnSize, 0.0, 1.0);
            DoubleVector zi = new DoubleVector(xnSize, 0.0);
            DoubleVector tvec = fvec / xnSize;
            fvec = xx1 * NMathFunctions.Cos(2.0 * Math.PI * tvec) + xx2;
            DoubleVector mlt1 = new DoubleVector(xnSize);
            int i;
            for (i = 0; i < xnSize; i++)
            {
                if (Math.Abs(fvec[i]) > 1.0)
                {
                    mlt1[i] = 1.0;
                }
                else
                {
                    mlt1[i] = 0.0;
                }
            }

            DoubleComplex j = new DoubleComplex(0.0, 1.0);
            DoubleComplex xxc = new DoubleComplex(0.0, 2.0 * Math.PI / xnSize);
            DoubleComplex tmp1 = new DoubleComplex(1.0, 0);
            DoubleComplexVector cztdata = new DoubleComplexVector(xnSize);
            DoubleComplexVector cztdata2 = new DoubleComplexVector(xnSize);

            DoubleComplexVector c1 = new DoubleComplexVector(fvec, zi);

            for (i = 0; i < xnSize; i++)
            {
                DoubleComplex x = NMathFunctions.Log(c1[i] + NMathFunctions.Sqrt(c1[i] * c1[i] - 1.0));
                DoubleComplex abc = mlt1[i] * NMathFunctions.Cosh(beta * x);
                DoubleComplex lansa = new DoubleComplex(fvec[i], 0.0);

                DoubleComplex lansa2 = lansa + j * NMathFunctions.Sqrt(1 - c1[i] * c1[i]);
                DoubleComplex mm = -j * NMathFunctions.Log(lansa2);
                DoubleComplex yyy = NMathFunctions.Cos(beta * mm);

                cztdata[i] = alpha * (abc + (1.0 - mlt1[i]) * yyy);
            }

            xxc = NMathFunctions.Exp(xxc);
            Transforms.czt(cztdata, cztdata2, xnSize, xxc, tmp1);

            for (i = 0; i < n; i++)
            {
                fvec[n - 1 + i] = NMathFunctions.Real(cztdata2[i]) / NMathFunctions.Real(cztdata2[0]);
            }

            for (i = 0; i < n - 1; i++)
            {
                fvec[n - 1 - i] = NMathFunctions.Real(cztdata2[i]) / NMathFunctions.Real(cztdata2[0]);
            }
            double tempW = 0.0;
            double wsum = 0.0;

            for (i = 0; i < nSize; i++)
            {
                tempW = fvec[i + 1];
                window.Add(tempW);
                wsum += tempW;
            }

            if (UnitArea)
                UnitAreaFunction(nSize, window, wsum);
        }

        /// <summary>
        /// Dolph window scaled so its samples sum to nSize, giving a mean of 1 as the other UA
        /// windows have.
        /// </summary>
        public static DoubleVector DolphWindowUA(int nSize, double gamma)
        {
            DoubleVector mRetWindow = DolphWindow(nSize, gamma);
            double wsum = NMathFunctions.Sum(mRetWindow);
            mRetWindow = mRetWindow * nSize / wsum;
            return mRetWindow;
        }

        /// <summary>
        /// Chooses the Dolph method by size: more than 500 points uses the transform, otherwise the
        /// direct summation.
        /// </summary>
        public static DoubleVector DolphWindow(int nSize, double gamma)
        {
            DoubleVector dwindow = null;
            if (nSize > 500)
            {
                dwindow = DolphWindow_Fast(nSize, gamma);
            }
            else
            {
                dwindow = DolphWindow_original(nSize, gamma);
            }
            return dwindow;
        }

        /// <summary>
        /// List Kaiser window: I0(beta*sqrt(1-pf^2))/I0(beta), with pf running from -1 to 1 across
        /// the samples, optionally scaled to sum to nSize.
        /// </summary>
        public static void KaiserWindowUA(int nSize, System.Collections.Generic.List<double> window, double beta, bool UnitArea)
        {
            window.Clear();
            int n = nSize;
            // (n-1)/2 is an integer quotient, so for even n midPoint is rounded down; n 6 gives 2,
            // and the last sample has pf 1.5.
            double midPoint = (n - 1) / 2;
            double I0 = SpecialFunction.besseli0(beta);
            double wnum = 0.0;
            double wsum = 0.0;
            for (int i = 0; i < n; i++)
            {
                double pf = (i - midPoint) / midPoint;
                double val = 1 - Math.Pow(pf, 2);
                // A negative val, as with pf 1.5, is clamped to 0 so that Sqrt stays real. Such
                // samples get I0(0)/I0(beta).
                if (val < 0)
                {
                    val = 0;
                }

                double stepVal = beta * Math.Sqrt(val);
                double win3 = SpecialFunction.besseli0(stepVal);
                wnum = win3 / I0;
                window.Add(wnum);
                wsum += wnum;
            }
            if (UnitArea)
                UnitAreaFunction(nSize, window, wsum);
        }

        /// <summary>
        /// Kaiser window without scaling: the centre sample is 1, and samples fall toward
        /// I0(0)/I0(beta) at pf = ±1.
        /// </summary>
        public static DoubleVector KaiserWindow(int nSize, double beta)
        {
            DoubleVector wind = new DoubleVector(nSize);
            int n = nSize;
            double midPoint = (n - 1) / 2;
            double I0 = SpecialFunction.besseli0(beta);
            for (int i = 0; i < n; i++)
            {
                // pf is -1 at the first sample and +1 at index 2*midPoint. For even n, the integer
                // midPoint makes the last sample exceed 1 and hit the clamp.
                double pf = (i - midPoint) / midPoint;
                double val = 1 - Math.Pow(pf, 2);
                if (val < 0)
                {
                    val = 0;
                }

                double stepVal = beta * Math.Sqrt(val);
                double win3 = SpecialFunction.besseli0(stepVal);

                wind[i] = win3 / I0;
            }
            return wind;
        }

        /// <summary>
        /// Kaiser window scaled so its samples sum to nSize.
        /// </summary>
        public static DoubleVector KaiserWindowUA(int nSize, double beta)
        {
            DoubleVector mRetWindow = KaiserWindow(nSize, beta);
            double wsum = NMathFunctions.Sum(mRetWindow);
            mRetWindow = mRetWindow * nSize / wsum;
            return mRetWindow;
        }

        /// <summary>
        /// Closed form ln(alpha + sqrt(alpha^2-1)) of the inverse hyperbolic cosine; alpha below 1
        /// gives NaN through the square root.
        /// </summary>
        private static double acosh_dj(double alpha)
        {
            return Math.Log(alpha + Math.Pow(alpha * alpha - 1.0, 0.5));
        }

        // gate creation codes
        private double[] createGate(int freqPoints, double[] freq, double startRange, double stopRange, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum gateWindowType)
        {
            // Builds the gate on the calcLowPass output grid. Cosine-series coefficients of a unit
            // pulse whose width is the fraction gw/gtmax of one period are tapered by the gate
            // window, then evaluated by the chirp z-transform at 2*freqPoints+1 times. The
            // magnitudes, normalised to a peak of 1, form the gate. Gate limits outside the range
            // are clamped to it first.
            int tdPoints = 2 * freqPoints + 1;
            // 2*freqPoints+401 coefficients, the same count as the extended mirrored sweep of
            // calcLPFGT.
            int tGatePoints = Convert.ToInt32(Math.Floor(2 * freqPoints + 401 + 0.5));
            double[] gate = new double[tdPoints];

            //updated with extrapolation for missing points
            double df = (freq[1] - freq[0]) / 1.0E9;
            double fholder = freq[freqPoints - 1] / 1.0E9;

            double delt = stopRange - startRange;

            //Check if the gate is out of range
            if (startGate < startRange)
                startGate = startRange;

            if (stopGate > stopRange)
                stopGate = stopRange;

            // gm is the range start, gc the gate centre and gw the gate width, all in 1E9-scaled
            // time.
            double gm = startRange;
            double gc = (startGate + stopGate) / 2.0;
            double gw = stopGate - startGate;
            double gtmax = 1 / df;

            //For the new numerical integration of gate data.
            double tt1 = startGate, tt2 = stopGate;
            double tt0 = (tt1 + tt2) / 2;

            double freqStep = tGatePoints;
            double extFreqMax = Math.Floor(df * freqStep);

            tt1 = tt1 - 3 / extFreqMax;
            tt2 = tt2 + 3 / extFreqMax;
            double deltFreq = tt2 - tt1;

            if (deltFreq > gtmax)
            {
                deltFreq = gtmax;
                tt1 = tt0 - deltFreq / 2;
                tt2 = tt0 + deltFreq / 2;
            }
            // w and r are the pulse edges in radians around pi, with r - w = 2*pi*gw/gtmax. A gate
            // width of 1 with gtmax 100 gives 0.0628, and a centre coefficient (r-w)/pi of 0.02.
            double w = 3.14159265358979 - (gw / 2) / gtmax * 2 * 3.14159265358979;
            double r = 3.14159265358979 + (gw / 2) / gtmax * 2 * 3.14159265358979;
            int cnt;
            double temp1, temp2;
            DoubleComplexVector V1 = new DoubleComplexVector(tGatePoints);
            for (int ilp = 0; ilp < tGatePoints; ilp++)
            {
                // For cnt other than 0, the value is the integral of cos(cnt*x)/pi over [w, r];
                // the cnt=0 branch is its limit. For odd tGatePoints, cnt runs from
                // -(freqPoints+199) to freqPoints+201.
                cnt = Convert.ToInt32(ilp + 1 - Math.Floor((double)(tGatePoints - 1) / 2));
                if (cnt == 0)
                {
                    temp1 = (r - w) / Math.PI;
                }
                else
                {
                    temp1 = (Math.Sin(cnt * r) - Math.Sin(cnt * w)) / ((double)cnt * Math.PI);
                }

                temp2 = 0.0;
                V1[ilp] = new DoubleComplex(temp1, temp2);
            }
            // window gate data
            DoubleVector window;
            switch (gateWindowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.MINIMUM:
                    window = minWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.NORMAL:
                    window = nominalWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.LOW:
                    window = lowWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.RECT:
                    window = rectWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.DOLPH:
                    window = DolphWindow(tGatePoints, m_DolphGammaGate);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.KAISER:
                    window = KaiserWindow(tGatePoints, m_KaiserBetaGate);
                    break;

                default:
                    window = nominalWindow(tGatePoints);
                    break;
            }
            // Multiplying the coefficients by an unnormalised window smooths the pulse edges.
            // DOLPH and KAISER take the instance's gate parameters.
            V1 = V1 * (DoubleComplexVector)window;


            // czt parameters
            {
                int M = tdPoints;
                // Sample i is evaluated at Wo + i*Wd on the pulse's time axis, where the pulse
                // centre sits at gtmax/2. The offset gm - gc therefore puts that centre at the
                // sample where gm + i*Wd equals gc. Wd = delt/M spreads the samples over the
                // range.
                double Wo = gtmax / 2 + gm - gc;
                double Wd = delt / M;
                double Ao = 2 * Math.PI * df;
                double Ad = -2 * Math.PI * freq[freqPoints - 1] / 1.0E9;
                DoubleComplex fStartPhasor;
                DoubleComplex fMultPhasor;
                //					fStartPhasor=exp(-i*Ao*Wo);
                fStartPhasor = new DoubleComplex(0, -Ao * Wo);
                fStartPhasor = NMathFunctions.Exp(fStartPhasor);
                //					fMultPhasor=exp(i*Ao*Wd);
                fMultPhasor = new DoubleComplex(0, Ao * Wd);
                fMultPhasor = NMathFunctions.Exp(fMultPhasor);

                // czt
                DoubleComplexVector trans = new DoubleComplexVector(M);
                Transforms.czt(V1, trans, M, tGatePoints, fMultPhasor, fStartPhasor);
                // now, extrapolate to the correct starting point
                DoubleComplex rotAng;

                // Only magnitudes are kept below. This rotation and the division by tdPoints only
                // apply unit phasors and a common constant, which the peak normalisation removes.
                for (int ilp2 = 0; ilp2 < tdPoints; ilp2++)
                {
                    rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (Wo + ilp2 * Wd)));
                    rotAng = rotAng / tdPoints;
                    trans[ilp2] = trans[ilp2] * rotAng;
                }

                // Dividing by the largest magnitude makes the gate peak exactly 1, so an antigate
                // inversion by the caller reaches exactly 0 there.
                double maxVal = NMathFunctions.MaxValue(NMathFunctions.Abs(trans));
                for (int ilp = 0; ilp < (tdPoints); ilp++)
                {
                    trans[ilp] = trans[ilp] / maxVal;
                    gate[ilp] = Convert.ToDouble(NMathFunctions.Abs(trans[ilp]));
                }
            }// end of trans change

            return gate;
        }

        /// <summary>
        /// Band-pass version of createGate. It produces freqPoints-1 samples that include both
        /// range ends, because Wd = delt/(M-1), and uses no frequency rotation, since Ad is 0.
        /// </summary>
        private double[] createGateBP(int freqPoints, double[] freq, double startRange, double stopRange, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum gateWindowType)
        {
            int tdPoints = (freqPoints - 1);
            // freqPoints+199 coefficients, matching the padded band-pass grid.
            int tGatePoints = Convert.ToInt32(Math.Floor(freqPoints + 199 + 0.5));
            double[] gate = new double[tdPoints];

            //updated with extrapolation for missing points
            double df = (freq[1] - freq[0]) / 1.0E9;
            double fholder = freq[freqPoints - 1] / 1.0E9;

            double delt = stopRange - startRange;

            //Check if the gate is out of range
            if (startGate < startRange)
                startGate = startRange;

            if (stopGate > stopRange)
                stopGate = stopRange;

            // Equal limits would give a zero-width pulse. The gate is widened by 0.001 upward, or
            // downward when it already sits at the range end.
            if (startGate == stopGate)
            {
                if (stopGate < stopRange)
                    stopGate = stopGate + 0.001;
                else
                    startGate = startGate - 0.001;
            }

            double gm = startRange;
            double gc = (startGate + stopGate) / 2.0;
            double gw = stopGate - startGate;
            double gtmax = 1 / df;

            //For the new numerical integration of gate data.
            double tt1 = startGate, tt2 = stopGate;
            double tt0 = (tt1 + tt2) / 2;

            double extFreqMax = Math.Floor(df * tGatePoints);

            tt1 = tt1 - 3 / extFreqMax;
            tt2 = tt2 + 3 / extFreqMax;
            double deltFreq = tt2 - tt1;

            if (deltFreq > gtmax)
            {
                deltFreq = gtmax;
                tt1 = tt0 - deltFreq / 2;
                tt2 = tt0 + deltFreq / 2;
            }
            double w = 3.14159265358979 - (gw / 2) / gtmax * 2 * 3.14159265358979;
            double r = 3.14159265358979 + (gw / 2) / gtmax * 2 * 3.14159265358979;
            int cnt;
            double temp1, temp2;
            DoubleComplexVector V1 = new DoubleComplexVector(tGatePoints);
            for (int ilp = 0; ilp < tGatePoints; ilp++)
            {
                cnt = Convert.ToInt32(ilp + 1 - Math.Floor((double)(tGatePoints - 1) / 2));
                if (cnt == 0)
                {
                    temp1 = (r - w) / Math.PI;
                }
                else
                {
                    temp1 = (Math.Sin(cnt * r) - Math.Sin(cnt * w)) / ((double)cnt * Math.PI);
                }

                temp2 = 0.0;
                V1[ilp] = new DoubleComplex(temp1, temp2);
            }
            // window gate data
            DoubleVector window;
            switch (gateWindowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.MINIMUM:
                    window = minWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.NORMAL:
                    window = nominalWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.LOW:
                    window = lowWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.RECT:
                    window = rectWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.DOLPH:
                    window = DolphWindow(tGatePoints, m_DolphGammaGate);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.KAISER:
                    window = KaiserWindow(tGatePoints, m_KaiserBetaGate);
                    break;

                default:
                    window = nominalWindow(tGatePoints);
                    break;
            }
            V1 = V1 * (DoubleComplexVector)window;


            // czt parameters
            {
                int M = tdPoints;
                double Wo = gtmax / 2 + gm - gc;
                // Dividing by M-1 makes sample M-1 land exactly on stopRange.
                double Wd = delt / (M - 1);
                double Ao = 2 * Math.PI * df;
                // With Ad 0, the rotation reduces to the division by tdPoints.
                double Ad = -2 * Math.PI * 0;
                DoubleComplex fStartPhasor;
                DoubleComplex fMultPhasor;
                //					fStartPhasor=exp(-i*Ao*Wo);
                fStartPhasor = new DoubleComplex(0, -Ao * Wo);
                fStartPhasor = NMathFunctions.Exp(fStartPhasor);
                //					fMultPhasor=exp(i*Ao*Wd);
                fMultPhasor = new DoubleComplex(0, Ao * Wd);
                fMultPhasor = NMathFunctions.Exp(fMultPhasor);

                // czt
                DoubleComplexVector trans = new DoubleComplexVector(M);
                Transforms.czt(V1, trans, M, tGatePoints, fMultPhasor, fStartPhasor);
                // now, extrapolate to the correct starting point
                DoubleComplex rotAng;

                for (int ilp2 = 0; ilp2 < tdPoints; ilp2++)
                {
                    rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (Wo + ilp2 * Wd)));
                    rotAng = rotAng / tdPoints;
                    trans[ilp2] = trans[ilp2] * rotAng;
                }

                double maxVal = NMathFunctions.MaxValue(NMathFunctions.Abs(trans));
                for (int ilp = 0; ilp < (tdPoints); ilp++)
                {
                    trans[ilp] = trans[ilp] / maxVal;
                    gate[ilp] = Convert.ToDouble(NMathFunctions.Abs(trans[ilp]));
                }
            }// end of trans change

            return gate;
        }

        //Ver. for extra gate.
        private double[] createGate_ext(int freqPoints, double[] freq, double startRange, double stopRange, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum gateWindowType)
        {
            // Gate for the gating paths. Its 2*freqPoints+401 samples are centred on the pulse and
            // cover the widened span deltFreq rather than the range, and calcLPFGT maps times into
            // this array with floor((nnn-1)*(t-tt1)/dtt). Callers here pass the gate limits as the
            // range too, so the clamps leave them unchanged.
            int tdPoints = 2 * freqPoints + 1;
            int tGatePoints = Convert.ToInt32(Math.Floor(2 * freqPoints + 401 + 0.5));
            double[] gate = new double[tGatePoints];

            //updated with extrapolation for missing points
            double df = (freq[1] - freq[0]) / 1.0E9;
            double fholder = freq[freqPoints - 1] / 1.0E9;

            //Check if the gate is out of range
            if (startGate < startRange)
                startGate = startRange;

            if (stopGate > stopRange)
                stopGate = stopRange;

            double gt0 = (startGate + stopGate) / 2.0;
            double gw = stopGate - startGate;
            double gtmax = 1 / df;

            //For the new numerical integration of gate data.
            double tt1 = startGate, tt2 = stopGate;
            double tt0 = (tt1 + tt2) / 2;

            // The margin is 3/floor(df*tGatePoints), the same as calcLPFGT computes, so the
            // widened spans agree.
            double extFreqMax = Math.Floor(df * tGatePoints);

            tt1 = tt1 - 3 / extFreqMax;
            tt2 = tt2 + 3 / extFreqMax;
            double deltFreq = tt2 - tt1;

            if (deltFreq > gtmax)
            {
                deltFreq = gtmax;
                tt1 = tt0 - deltFreq / 2;
                tt2 = tt0 + deltFreq / 2;
            }
            double w = 3.14159265358979 - (gw / 2) / gtmax * 2 * 3.14159265358979;
            double r = 3.14159265358979 + (gw / 2) / gtmax * 2 * 3.14159265358979;
            int cnt;
            double temp1, temp2;
            DoubleComplexVector V1 = new DoubleComplexVector(tGatePoints);
            for (int ilp = 0; ilp < tGatePoints; ilp++)
            {
                cnt = Convert.ToInt32(ilp + 1 - Math.Floor((double)(tGatePoints - 1) / 2));
                if (cnt == 0)
                {
                    temp1 = (r - w) / Math.PI;
                }
                else
                {
                    temp1 = (Math.Sin(cnt * r) - Math.Sin(cnt * w)) / ((double)cnt * Math.PI);
                }

                temp2 = 0.0;
                V1[ilp] = new DoubleComplex(temp1, temp2);
            }

            // window gate data
            DoubleVector window;
            switch (gateWindowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.MINIMUM:
                    window = minWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.NORMAL:
                    window = nominalWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.LOW:
                    window = lowWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.RECT:
                    window = rectWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.DOLPH:
                    window = DolphWindow(tGatePoints, m_DolphGammaGate);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.KAISER:
                    window = KaiserWindow(tGatePoints, m_KaiserBetaGate);
                    break;

                default:
                    window = nominalWindow(tGatePoints);
                    break;
            }

            V1 = V1 * (DoubleComplexVector)window;


            // czt parameters
            {
                int M = tGatePoints;
                // Starting half the span before the pulse centre gtmax/2 puts the centre at the
                // middle sample.
                double Wo = gtmax / 2 - deltFreq / 2;
                // The step deltFreq/M spreads the M samples over the widened span.
                double Wd = deltFreq / M;
                double Ao = 2 * Math.PI * df;
                double Ad = -2 * Math.PI * freq[freqPoints - 1] / 1.0E9;
                DoubleComplex fStartPhasor;
                DoubleComplex fMultPhasor;
                //					fStartPhasor=exp(-i*Ao*Wo);
                fStartPhasor = new DoubleComplex(0, -Ao * Wo);
                fStartPhasor = NMathFunctions.Exp(fStartPhasor);
                //					fMultPhasor=exp(i*Ao*Wd);
                fMultPhasor = new DoubleComplex(0, Ao * Wd);
                fMultPhasor = NMathFunctions.Exp(fMultPhasor);

                // czt
                DoubleComplexVector trans = new DoubleComplexVector(M);
                Transforms.czt(V1, trans, M, tGatePoints, fMultPhasor, fStartPhasor);
                // now, extrapolate to the correct starting point
                DoubleComplex rotAng;

                for (int ilp2 = 0; ilp2 < tGatePoints; ilp2++)
                {
                    rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (Wo + ilp2 * Wd)));
                    rotAng = rotAng / tdPoints;
                    trans[ilp2] = trans[ilp2] * rotAng;
                }

                double maxVal = NMathFunctions.MaxValue(NMathFunctions.Abs(trans));
                for (int ilp = 0; ilp < (tGatePoints); ilp++)
                {
                    trans[ilp] = trans[ilp] / maxVal;
                    gate[ilp] = Convert.ToDouble(NMathFunctions.Abs(trans[ilp]));
                }
            }// end of trans change
            return gate;
        }

        //Ver. for Gate
        private double[] createBPGate_ext(int freqPoints, double[] freq, double startRange, double stopRange, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum gateWindowType)
        {
            // Band-pass version of createGate_ext with freqPoints+199 samples, matching nnn in
            // calcBPFGT and its _Fast variants.
            int tGatePoints = Convert.ToInt32(Math.Floor(freqPoints + 199 + 0.5));
            int M = tGatePoints;
            double[] gate = new double[tGatePoints];

            //updated with extrapolation for missing points
            double df = (freq[1] - freq[0]) / 1.0E9;
            double fholder = freq[freqPoints - 1] / 1.0E9;

            //Check if the gate is out of range
            if (startGate < startRange)
                startGate = startRange;

            if (stopGate > stopRange)
                stopGate = stopRange;

            double gt0 = (startGate + stopGate) / 2.0;
            double gw = stopGate - startGate;
            double gtmax = 1 / df;

            //For the new numerical integration of gate data.
            double tt1 = startGate, tt2 = stopGate;
            double tt0 = (tt1 + tt2) / 2;

            // The margin is 3/(df*freqPoints), with no floor, matching calcBPFGT.
            double extFreqMax = df * freqPoints;

            tt1 = tt1 - 3 / extFreqMax;
            tt2 = tt2 + 3 / extFreqMax;
            double deltFreq = tt2 - tt1;

            if (deltFreq > gtmax)
            {
                deltFreq = gtmax;
                tt1 = tt0 - deltFreq / 2;
                tt2 = tt0 + deltFreq / 2;
            }
            double w = 3.14159265358979 - (gw / 2) / gtmax * 2 * 3.14159265358979;
            double r = 3.14159265358979 + (gw / 2) / gtmax * 2 * 3.14159265358979;
            int cnt;
            double temp1, temp2;
            DoubleComplexVector V1 = new DoubleComplexVector(tGatePoints);
            for (int ilp = 0; ilp < tGatePoints; ilp++)
            {
                cnt = Convert.ToInt32(ilp + 1 - Math.Floor((double)(tGatePoints - 1) / 2));
                if (cnt == 0)
                {
                    temp1 = (r - w) / Math.PI;
                }
                else
                {
                    temp1 = (Math.Sin(cnt * r) - Math.Sin(cnt * w)) / ((double)cnt * Math.PI);
                }

                temp2 = 0.0;
                V1[ilp] = new DoubleComplex(temp1, temp2);
            }

            // window gate data
            DoubleVector window;
            switch (gateWindowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.MINIMUM:
                    window = minWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.NORMAL:
                    window = nominalWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.LOW:
                    window = lowWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.RECT:
                    window = rectWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.DOLPH:
                    window = DolphWindow(tGatePoints, m_DolphGammaGate);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.KAISER:
                    window = KaiserWindow(tGatePoints, m_KaiserBetaGate);
                    break;

                default:
                    window = nominalWindow(tGatePoints);
                    break;
            }

            V1 = V1 * (DoubleComplexVector)window;

            // czt parameters
            {
                // The start half a span before the centre, with step deltFreq/(M-1), makes the
                // samples run from tt1 to tt2 inclusive.
                double Wo = gtmax / 2 - deltFreq / 2;
                // The M-1 divisor matches the (mgt-1) divisor in the callers' mapping from time to
                // gate index.
                double Wd = deltFreq / (M - 1);
                double Ao = 2 * Math.PI * df;
                double Ad = -2 * Math.PI * 0;
                DoubleComplex fStartPhasor;
                DoubleComplex fMultPhasor;
                //					fStartPhasor=exp(-i*Ao*Wo);
                fStartPhasor = new DoubleComplex(0, -Ao * Wo);
                fStartPhasor = NMathFunctions.Exp(fStartPhasor);
                //					fMultPhasor=exp(i*Ao*Wd);
                fMultPhasor = new DoubleComplex(0, Ao * Wd);
                fMultPhasor = NMathFunctions.Exp(fMultPhasor);

                // czt
                DoubleComplexVector trans = new DoubleComplexVector(M);
                Transforms.czt(V1, trans, M, tGatePoints, fMultPhasor, fStartPhasor);
                // now, extrapolate to the correct starting point
                DoubleComplex rotAng;

                for (int ilp2 = 0; ilp2 < tGatePoints; ilp2++)
                {
                    rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (Wo + ilp2 * Wd)));
                    rotAng = rotAng / M;
                    trans[ilp2] = trans[ilp2] * rotAng;
                }

                double maxVal = NMathFunctions.MaxValue(NMathFunctions.Abs(trans));
                for (int ilp = 0; ilp < (tGatePoints); ilp++)
                {
                    trans[ilp] = trans[ilp] / maxVal;
                    gate[ilp] = Convert.ToDouble(NMathFunctions.Abs(trans[ilp]));
                }
            }// end of trans change

            return gate;
        }

        //Ver. for display x-axis gate
        private static double[] createBPGate_Disp(int freqPoints, double[] freq, double startRange, double stopRange, double startGate, double stopGate, bool antigate, AC_MiddleTierPublic.MTEnum.TDGateShapeEnum gateWindowType)
        {
            // Display gate with freqPoints samples, one per sweep point, and no widening margin.
            // Being static, it cannot read the instance's Dolph or Kaiser gate parameters, and
            // only MINIMUM, NORMAL, LOW and RECT are handled.
            int tGatePoints = Convert.ToInt32(Math.Floor(freqPoints + 0.5));
            int M = tGatePoints;
            double[] gate = new double[tGatePoints];

            //updated with extrapolation for missing points
            double df = (freq[1] - freq[0]) / 1.0E9;
            double fholder = freq[freqPoints - 1] / 1.0E9;

            //Check if the gate is out of range
            if (startGate < startRange)
                startGate = startRange;

            if (stopGate > stopRange)
                stopGate = stopRange;

            double gt0 = (startGate + stopGate) / 2.0;
            double gw = stopGate - startGate;
            double gtmax = 1 / df;

            //For the new numerical integration of gate data.
            double tt1 = startGate, tt2 = stopGate;
            double tt0 = (tt1 + tt2) / 2;

            // Without a margin, the span is the gate itself, cut to gtmax around its centre if
            // longer.
            double deltFreq = tt2 - tt1;

            if (deltFreq > gtmax)
            {
                deltFreq = gtmax;
                tt1 = tt0 - deltFreq / 2;
                tt2 = tt0 + deltFreq / 2;
            }
            double w = 3.14159265358979 - (gw / 2) / gtmax * 2 * 3.14159265358979;
            double r = 3.14159265358979 + (gw / 2) / gtmax * 2 * 3.14159265358979;
            int cnt;
            double temp1, temp2;
            DoubleComplexVector V1 = new DoubleComplexVector(tGatePoints);
            for (int ilp = 0; ilp < tGatePoints; ilp++)
            {
                cnt = Convert.ToInt32(ilp + 1 - Math.Floor((double)(tGatePoints - 1) / 2));
                if (cnt == 0)
                {
                    temp1 = (r - w) / Math.PI;
                }
                else
                {
                    temp1 = (Math.Sin(cnt * r) - Math.Sin(cnt * w)) / ((double)cnt * Math.PI);
                }

                temp2 = 0.0;
                V1[ilp] = new DoubleComplex(temp1, temp2);
            }

            // window gate data
            DoubleVector window;
            // DOLPH, KAISER and other shapes fall to the nominal taper here.
            switch (gateWindowType)
            {
                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.MINIMUM:
                    window = minWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.NORMAL:
                    window = nominalWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.LOW:
                    window = lowWindow(tGatePoints);
                    break;

                case AC_MiddleTierPublic.MTEnum.TDGateShapeEnum.RECT:
                    window = rectWindow(tGatePoints);
                    break;

                default:
                    window = nominalWindow(tGatePoints);
                    break;
            }

            V1 = V1 * (DoubleComplexVector)window;

            // czt parameters
            {
                // This spreads the samples over the gate span from tt1 to tt2 inclusive, as
                // calcBPFGT_Fast_Disp expects when mapping times with (mgt-1).
                double Wo = gtmax / 2 - deltFreq / 2;
                double Wd = deltFreq / (M - 1);
                double Ao = 2 * Math.PI * df;
                double Ad = -2 * Math.PI * 0;
                DoubleComplex fStartPhasor;
                DoubleComplex fMultPhasor;
                //					fStartPhasor=exp(-i*Ao*Wo);
                fStartPhasor = new DoubleComplex(0, -Ao * Wo);
                fStartPhasor = NMathFunctions.Exp(fStartPhasor);
                //					fMultPhasor=exp(i*Ao*Wd);
                fMultPhasor = new DoubleComplex(0, Ao * Wd);
                fMultPhasor = NMathFunctions.Exp(fMultPhasor);

                // czt
                DoubleComplexVector trans = new DoubleComplexVector(M);
                Transforms.czt(V1, trans, M, tGatePoints, fMultPhasor, fStartPhasor);
                // now, extrapolate to the correct starting point
                DoubleComplex rotAng;

                for (int ilp2 = 0; ilp2 < tGatePoints; ilp2++)
                {
                    rotAng = NMathFunctions.Exp(new DoubleComplex(0, Ad * (Wo + ilp2 * Wd)));
                    rotAng = rotAng / M;
                    trans[ilp2] = trans[ilp2] * rotAng;
                }

                double maxVal = NMathFunctions.MaxValue(NMathFunctions.Abs(trans));
                for (int ilp = 0; ilp < (tGatePoints); ilp++)
                {
                    trans[ilp] = trans[ilp] / maxVal;
                    gate[ilp] = Convert.ToDouble(NMathFunctions.Abs(trans[ilp]));
                }
            }// end of trans change

            return gate;
        }
    }
}
