/*
 * Builds per-point complex correction factors that move a measurement reference plane, and
 * multiplies measured data by them. RotatationSet reads each reference port's distance, loss and
 * phase offset, plus the plane's dielectric and the sweep frequencies. For microstrip or waveguide
 * lines it first rescales those frequencies with adjustMSFreq or adjustWGFreq. It then fills the
 * shared single-port buffers rot1 to rot4 and the port-pair buffers rot12 to rot34 while holding
 * m_rotationLockObject. The RotationTransform overloads read those buffers, so they depend on
 * RotatationSet having run first: they choose a point range from the channel settings and multiply
 * either one trace's data or a fixed set of error-term tables by the matching buffer.
 * ArbitraryImpedancePortSetting separately stores one complex impedance per port.
 */
using System;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    /// <summary>
    /// This class contains methods responsible for calculating the frequency slope and phase offset
    /// for all the different response types, port numbers and sweep types.
    /// The rotational paraemters for each response type and port number is then stored in different buffers.
    /// Calibration data will be rotated by this class as well when selected.
    /// </summary>
    public partial class BaseCal
    {
        /// <summary>
        /// Generate the rotational parameters which include the phase and the slope of the response
        /// across the entire frequency range. All the response which are affected by the same length
        /// or type of cable will share the same rotational parameters.
        /// Parameters to compute the rotational parameters include the length of the cable, type of cable
        /// and the cable dielectic.
        /// </summary>
        public void RotatationSet(IReferencePlane myRefPlane)
        {
            // Any exception in the body is replaced by a CalException carrying only a fixed
            // message, including a failed port lookup or an index past the end of a buffer.
            try
            {
                //Disect for Port
                IReferencePort P01 = myRefPlane.ReferencePortCollection[PortNumberEnum.ReferencePortP1];
                // Ports 1 and 2 are read for every port count, and these collection lookups run
                // before the lock is taken.
                IReferencePort P02 = myRefPlane.ReferencePortCollection[PortNumberEnum.ReferencePortP2];
                // P03 and P04 stay null unless NPorts is 4, and every later read of them sits
                // behind the same NPorts == 4 test.
                IReferencePort P03 = null;
                IReferencePort P04 = null;
                if (NPorts == 4)
                {
                    P03 = myRefPlane.ReferencePortCollection[PortNumberEnum.ReferencePortP3];
                    P04 = myRefPlane.ReferencePortCollection[PortNumberEnum.ReferencePortP4];
                }

                int NPoints;
                int ix;
                int ii;
                double fx;
                double gx;
                // zl has two roles. Before each loop it holds port one's loss per length, and
                // inside each loop it is overwritten with the frequency-dependent imaginary part.
                // zl1 keeps the loss copy for use in the loop.
                double zl;
                double zw;
                double zd;
                double len;
                System.Collections.Generic.List<double> rotFreq;
                int xres;
                int yres;

                // Lock this function to be treaded safe
                lock (m_rotationLockObject)
                {
                    // Initialize all internal buffers
                    Rotate_init();

                    // A frequency sweep uses the application point count. A power sweep uses one
                    // less than the frequency list length, so 11 listed frequencies give 10
                    // points.
                    NPoints = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
                    if (channelAccessPoint.ActiveSweepType == SweepTypeEnum.Power)
                    {
                        NPoints = channelAccessPoint.FrequencyList.Count - 1;
                    }

                    // Initalise buffers
                    rotFreq = new System.Collections.Generic.List<double>(NPoints);

                    #region Get the frequency for the rotation calculation
                    // A power sweep takes the first NPoints entries of FrequencyList in order.
                    // Otherwise point k takes FrequencyList[FrequencyIndexes[k]], so each point's
                    // frequency follows the index map rather than list order.
                    if (channelAccessPoint.ActiveSweepType == SweepTypeEnum.Power)
                    {
                        for (xres = 0; xres < NPoints; xres++)
                        {
                            rotFreq.Add(channelAccessPoint.FrequencyList[xres]);
                        }
                    }
                    else
                    {
                        // While FrequencyIndexes is read and used to copy frequencies, any other
                        // code locking m_rotationFrequencyObject is held off.
                        lock (m_rotationFrequencyObject)
                        {
                            for (yres = 0; yres < NPoints; yres++)
                            {
                                rotFreq.Add(channelAccessPoint.FrequencyList[channelAccessPoint.FrequencyIndexes[yres]]);
                            }
                        }
                    }
                    #endregion

                    //Shift to Micros/Waveguide Line Freq if Required
                    LineType lt = myRefPlane.LineType;
                    // The five microstrip parameters are handed to MicroStripDataIn before the
                    // frequencies are rescaled.
                    if (lt == LineType.Microstrip)
                    {
                        MicroStripDataIn(LineTypeParameters.EffectiveDielectric, myRefPlane.MicroStripParams.EffectiveDielectric);
                        MicroStripDataIn(LineTypeParameters.StripWidth, myRefPlane.MicroStripParams.StripWidth);
                        MicroStripDataIn(LineTypeParameters.SubstrateDielectric, myRefPlane.MicroStripParams.SubstrateDielectric);
                        MicroStripDataIn(LineTypeParameters.SubstrateThickness, myRefPlane.MicroStripParams.SubstrateThickness);
                        MicroStripDataIn(LineTypeParameters.Impedance, myRefPlane.MicroStripParams.Impedance);
                        // adjustMSFreq overwrites rotFreq in place, so every rotation loop below
                        // works with the scaled frequencies.
                        adjustMSFreq(rotFreq);
                    }
                    else if (lt == LineType.Waveguide)
                    {
                        // The waveguide dielectric and cutoff are handed over first. adjustWGFreq
                        // then scales rotFreq in place using WaveguideCutoff and
                        // WaveguideDielectric.
                        WaveGuideDataIn(LineTypeParameters.WGDielectric, myRefPlane.WaveGuideParams.Dielectric);
                        WaveGuideDataIn(LineTypeParameters.WGCutoffFrequency, myRefPlane.WaveGuideParams.CutOffFrequency);
                        adjustWGFreq(rotFreq);
                    }

                    // All four dielectric fields take the single plane-wide DielectricVal, while
                    // distance, loss and phase offset come from each port separately.
                    RpDistance1 = P01.Distance;
                    RpDiel1 = myRefPlane.DielectricVal;
                    RpLoss1 = P01.Loss;
                    // Phase offsets arrive in degrees and are stored in radians, so 90 degrees
                    // becomes π·0.5 ≈ 1.571.
                    RpPhaseoffset1 = Math.PI * (P01.PhaseOffset / 180);
                    RpDistance2 = P02.Distance;
                    RpDiel2 = myRefPlane.DielectricVal;
                    RpLoss2 = P02.Loss;
                    RpPhaseoffset2 = Math.PI * (P02.PhaseOffset / 180);
                    // The port 3 and 4 fields are written only for a four-port setup; otherwise
                    // they keep whatever values they held before.
                    if (NPorts == 4)
                    {
                        RpDistance3 = P03.Distance;
                        RpDiel3 = myRefPlane.DielectricVal;
                        RpLoss3 = P03.Loss;
                        RpPhaseoffset3 = Math.PI * (P03.PhaseOffset / 180);
                        RpDistance4 = P04.Distance;
                        RpDiel4 = myRefPlane.DielectricVal;
                        RpLoss4 = P04.Loss;
                        RpPhaseoffset4 = Math.PI * (P04.PhaseOffset / 180);
                    }
                    // zd scales every frequency in the loops. For a plain line it is the square
                    // root of the dielectric, so 2.25 gives 1.5. Microstrip and waveguide set it
                    // to 1.0 because their rotFreq values were already multiplied by the square
                    // root of an effective dielectric above.
                    zd = Math.Sqrt(RpDiel1);
                    if ((lt == LineType.Microstrip) || (lt == LineType.Waveguide))
                    {
                        zd = 1.0;
                    }

                    // PORT 1 AND 2
                    len = RpDistance1 + RpDistance2;
                    // zw spreads the combined loss of both ports over their total length. Losses 2
                    // and 4 with distances 0.1 and 0.3 give len 0.4 and zw = 6 / Nepers / 0.4.
                    // With zero total length the summed loss over Nepers is used without dividing
                    // by length, which avoids a division by zero.
                    if (len != 0)
                    {
                        zw = (RpLoss1 + RpLoss2) / Nepers / len;
                    }
                    else
                    {
                        zw = (RpLoss1 + RpLoss2) / Nepers;
                    }
                    // zl and fx are the same per-length loss for port 1 and port 2 alone, each
                    // with the same zero-distance fallback.
                    if (RpDistance1 != 0)
                    {
                        zl = RpLoss1 / Nepers / RpDistance1;
                    }
                    else
                    {
                        zl = RpLoss1 / Nepers;
                    }
                    if (RpDistance2 != 0)
                    {
                        fx = RpLoss2 / Nepers / RpDistance2;
                    }
                    else
                    {
                        fx = RpLoss2 / Nepers;
                    }

                    // The phase offsets become purely imaginary exponents, so exp adds them as a
                    // fixed phase at every point. These two, for ports 1 and 2, are reused by
                    // every later port pair.
                    FloatComplex freqDepAtteunation = new FloatComplex(0, RpPhaseoffset1);
                    FloatComplex freqDepAtteunation1 = new FloatComplex(0, RpPhaseoffset2);
                    // zp, zl1 and fl hold the real loss terms used in the zero-distance branches.
                    // zl1 and fl also carry the single-port losses into the loop after zl is
                    // overwritten.
                    FloatComplex zp = new FloatComplex(zw, 0);
                    FloatComplex zl1 = new FloatComplex(zl, 0);
                    FloatComplex fl = new FloatComplex(fx, 0);
                    // At each point the imaginary part is 2π·f·zd / Light_Speed. For example, f =
                    // 1e9 and zd = 1 give gx ≈ 6.283e9 before the division. The real part is the
                    // loss per length.
                    for (ii = 0; ii < NPoints; ii++)
                    {
                        gx = 2 * Math.PI * rotFreq[ii] * zd;
                        zl = gx / Light_Speed;
                        FloatComplex xo = new FloatComplex(zw, zl);
                        FloatComplex yo = new FloatComplex(zl1.Re, zl);
                        FloatComplex zo = new FloatComplex(fl.Re, zl);
                        if (RpDistance1 != 0)
                        {
                            // For a non-zero distance d the factor is exp(2·d·(loss + j·zl) +
                            // j·offset). Its magnitude is e^(2·d·loss) and its phase is 2·d·zl +
                            // offset. FloatComplex is single precision, which is why the distance
                            // is cast to float.
                            rot1[ii] = NMathFunctions.Exp(yo * 2 * (float)RpDistance1 + freqDepAtteunation);
                        }
                        else
                        {
                            // With zero distance only the doubled loss and the fixed offset
                            // remain, so this factor is identical at every point.
                            rot1[ii] = NMathFunctions.Exp(zl1 * 2 + freqDepAtteunation);
                        }
                        if (RpDistance2 != 0)
                        {
                            rot2[ii] = NMathFunctions.Exp(zo * 2 * (float)RpDistance2 + freqDepAtteunation1);
                        }
                        else
                        {
                            rot2[ii] = NMathFunctions.Exp(fl * 2 + freqDepAtteunation1);
                        }
                        // The pair factor is not doubled: it is exp(len·(zw + j·zl) + j·offset1 +
                        // j·offset2), so each port's offset is added once.
                        if (len != 0)
                        {
                            rot12[ii] = NMathFunctions.Exp(xo * ((float)len) + freqDepAtteunation + freqDepAtteunation1);
                        }
                        else
                        {
                            rot12[ii] = NMathFunctions.Exp(zp + freqDepAtteunation + freqDepAtteunation1);
                        }
                    }
                    // Each four-port block repeats the same steps for one remaining pair, first
                    // recomputing zw, zl and fx from that pair's own distances and losses.
                    if (NPorts == 4)
                    {
                        // PORT 1 AND 3
                        len = RpDistance1 + RpDistance3;
                        if (len != 0)
                        {
                            zw = (RpLoss1 + RpLoss3) / Nepers / len;
                        }
                        else
                        {
                            zw = (RpLoss1 + RpLoss3) / Nepers;
                        }
                        if (RpDistance1 != 0)
                        {
                            zl = RpLoss1 / Nepers / RpDistance1;
                        }
                        else
                        {
                            zl = RpLoss1 / Nepers;
                        }
                        if (RpDistance3 != 0)
                        {
                            fx = RpLoss3 / Nepers / RpDistance3;
                        }
                        else
                        {
                            fx = RpLoss3 / Nepers;
                        }
                        // freqDepAtteunation2 and freqDepAtteunation5 carry the port 3 and port 4
                        // offsets. The port 1 and port 2 offsets computed earlier are reused
                        // alongside them.
                        FloatComplex freqDepAtteunation2 = new FloatComplex(0, RpPhaseoffset3);
                        FloatComplex freqDepAtteunation5 = new FloatComplex(0, RpPhaseoffset4);
                        zp = new FloatComplex(zw, 0);
                        zl1 = new FloatComplex(zl, 0);
                        fl = new FloatComplex(fx, 0);
                        // This loop fills both rot3, from port 3's own loss and distance, and the
                        // 1–3 pair buffer rot13.
                        for (ix = 0; ix < NPoints; ix++)
                        {
                            gx = 2 * Math.PI * rotFreq[ix] * zd;
                            zl = gx / Light_Speed;
                            FloatComplex xo = new FloatComplex(zw, zl);
                            FloatComplex yo = new FloatComplex(zl1.Re, zl);
                            FloatComplex zo = new FloatComplex(fl.Re, zl);
                            if (RpDistance3 != 0)
                            {
                                rot3[ix] = NMathFunctions.Exp(zo * 2 * (float)RpDistance3 + freqDepAtteunation2);
                            }
                            else
                            {
                                rot3[ix] = NMathFunctions.Exp(fl * 2 + freqDepAtteunation2);
                            }
                            if (len != 0)
                            {
                                rot13[ix] = NMathFunctions.Exp(xo * ((float)len) + freqDepAtteunation + freqDepAtteunation2);
                            }
                            else
                            {
                                rot13[ix] = NMathFunctions.Exp(zp + freqDepAtteunation + freqDepAtteunation2);
                            }
                        }

                        // PORT 1 AND 4
                        len = RpDistance1 + RpDistance4;
                        if (len != 0)
                        {
                            zw = (RpLoss1 + RpLoss4) / Nepers / len;
                        }
                        else
                        {
                            zw = (RpLoss1 + RpLoss4) / Nepers;
                        }
                        if (RpDistance1 != 0)
                        {
                            zl = RpLoss1 / Nepers / RpDistance1;
                        }
                        else
                        {
                            zl = RpLoss1 / Nepers;
                        }
                        if (RpDistance4 != 0)
                        {
                            fx = RpLoss4 / Nepers / RpDistance4;
                        }
                        else
                        {
                            fx = RpLoss4 / Nepers;
                        }
                        zp = new FloatComplex(zw, 0);
                        zl1 = new FloatComplex(zl, 0);
                        fl = new FloatComplex(fx, 0);
                        // Likewise fills rot4 for port 4 alone and rot14 for the 1–4 pair.
                        for (ix = 0; ix < NPoints; ix++)
                        {
                            gx = 2 * Math.PI * rotFreq[ix] * zd;
                            zl = gx / Light_Speed;
                            FloatComplex xo = new FloatComplex(zw, zl);
                            FloatComplex yo = new FloatComplex(zl1.Re, zl);
                            FloatComplex zo = new FloatComplex(fl.Re, zl);
                            if (RpDistance4 != 0)
                            {
                                rot4[ix] = NMathFunctions.Exp(zo * 2 * (float)RpDistance4 + freqDepAtteunation5);
                            }
                            else
                            {
                                rot4[ix] = NMathFunctions.Exp(fl * 2 + freqDepAtteunation5);
                            }
                            if (len != 0)
                            {
                                rot14[ix] = NMathFunctions.Exp(xo * ((float)len) + freqDepAtteunation + freqDepAtteunation5);
                            }
                            else
                            {
                                rot14[ix] = NMathFunctions.Exp(zp + freqDepAtteunation + freqDepAtteunation5);
                            }
                        }

                        // PORT 2 AND 3
                        len = RpDistance2 + RpDistance3;
                        if (len != 0)
                        {
                            zw = (RpLoss2 + RpLoss3) / Nepers / len;
                        }
                        else
                        {
                            zw = (RpLoss2 + RpLoss3) / Nepers;
                        }
                        if (RpDistance2 != 0)
                        {
                            zl = RpLoss2 / Nepers / RpDistance2;
                        }
                        else
                        {
                            zl = RpLoss2 / Nepers;
                        }
                        if (RpDistance3 != 0)
                        {
                            fx = RpLoss3 / Nepers / RpDistance3;
                        }
                        else
                        {
                            fx = RpLoss3 / Nepers;
                        }
                        zp = new FloatComplex(zw, 0);
                        zl1 = new FloatComplex(zl, 0);
                        fl = new FloatComplex(fx, 0);
                        // Ports 2 and 3 fill only the pair buffer rot23, because rot2 and rot3
                        // were already written by earlier loops.
                        for (ix = 0; ix < NPoints; ix++)
                        {
                            gx = 2 * Math.PI * rotFreq[ix] * zd;
                            zl = gx / Light_Speed;
                            FloatComplex xo = new FloatComplex(zw, zl);
                            FloatComplex yo = new FloatComplex(zl1.Re, zl);
                            FloatComplex zo = new FloatComplex(fl.Re, zl);
                            if (len != 0)
                            {
                                rot23[ix] = NMathFunctions.Exp(xo * ((float)len) + freqDepAtteunation1 + freqDepAtteunation2);
                            }
                            else
                            {
                                rot23[ix] = NMathFunctions.Exp(zp + freqDepAtteunation1 + freqDepAtteunation2);
                            }
                        }

                        // PORT 2 AND 4
                        len = RpDistance2 + RpDistance4;
                        if (len != 0)
                        {
                            zw = (RpLoss2 + RpLoss4) / Nepers / len;
                        }
                        else
                        {
                            zw = (RpLoss2 + RpLoss4) / Nepers;
                        }
                        if (RpDistance2 != 0)
                        {
                            zl = RpLoss2 / Nepers / RpDistance2;
                        }
                        else
                        {
                            zl = RpLoss2 / Nepers;
                        }
                        if (RpDistance4 != 0)
                        {
                            fx = RpLoss4 / Nepers / RpDistance4;
                        }
                        else
                        {
                            fx = RpLoss4 / Nepers;
                        }
                        zp = new FloatComplex(zw, 0);
                        zl1 = new FloatComplex(zl, 0);
                        fl = new FloatComplex(fx, 0);
                        // Only rot24 is written here, using the port 2 and port 4 offsets.
                        for (ix = 0; ix < NPoints; ix++)
                        {
                            gx = 2 * Math.PI * rotFreq[ix] * zd;
                            zl = gx / Light_Speed;
                            FloatComplex xo = new FloatComplex(zw, zl);
                            FloatComplex yo = new FloatComplex(zl1.Re, zl);
                            FloatComplex zo = new FloatComplex(fl.Re, zl);
                            if (len != 0)
                            {
                                rot24[ix] = NMathFunctions.Exp(xo * ((float)len) + freqDepAtteunation1 + freqDepAtteunation5);
                            }
                            else
                            {
                                rot24[ix] = NMathFunctions.Exp(zp + freqDepAtteunation1 + freqDepAtteunation5);
                            }
                        }

                        // PORT 3 AND 4
                        len = RpDistance3 + RpDistance4;
                        if (len != 0)
                        {
                            zw = (RpLoss3 + RpLoss4) / Nepers / len;
                        }
                        else
                        {
                            zw = (RpLoss3 + RpLoss4) / Nepers;
                        }
                        if (RpDistance3 != 0)
                        {
                            zl = RpLoss3 / Nepers / RpDistance3;
                        }
                        else
                        {
                            zl = RpLoss3 / Nepers;
                        }
                        if (RpDistance4 != 0)
                        {
                            fx = RpLoss4 / Nepers / RpDistance4;
                        }
                        else
                        {
                            fx = RpLoss4 / Nepers;
                        }
                        zp = new FloatComplex(zw, 0);
                        zl1 = new FloatComplex(zl, 0);
                        fl = new FloatComplex(fx, 0);
                        // Only rot34 is written here. After this loop every buffer of a four-port
                        // setup holds values for points 0 to NPoints − 1.
                        for (ix = 0; ix < NPoints; ix++)
                        {
                            gx = 2 * Math.PI * rotFreq[ix] * zd;
                            zl = gx / Light_Speed;
                            FloatComplex xo = new FloatComplex(zw, zl);
                            FloatComplex yo = new FloatComplex(zl1.Re, zl);
                            FloatComplex zo = new FloatComplex(fl.Re, zl);
                            if (len != 0)
                            {
                                rot34[ix] = NMathFunctions.Exp(xo * ((float)len) + freqDepAtteunation2 + freqDepAtteunation5);
                            }
                            else
                            {
                                rot34[ix] = NMathFunctions.Exp(zp + freqDepAtteunation2 + freqDepAtteunation5);
                            }
                        }
                    }
                } // End of thread safe
            }
            catch
            {
                // A failure surfaces only as this CalException. The lock statement releases its
                // lock as the exception leaves it, and buffer entries written before the failure
                // keep their new values.
                throw new CalException("BaseCal.RotationSet: Processing Error");
            }
        }

        /// <summary>
        /// Rescales each frequency in place by the square root of the value MicrostripEeff returns
        /// for the squared ratio of that frequency to MicrostripCutoff(). For example, f = 2 with a
        /// cutoff of 4 gives Fratio 0.25. The cutoff is computed once per call.
        /// </summary>
        protected void adjustMSFreq(System.Collections.Generic.List<double> rotFreq)
        {
            int NPoints;
            int trace;
            double fco;
            double Fratio;
            double eeff;

            NPoints = rotFreq.Count;
            fco = MicrostripCutoff();
            for (trace = 0; trace < NPoints; trace++)
            {
                Fratio = Math.Pow((rotFreq[trace] / fco), 2);
                eeff = MicrostripEeff(Fratio);
                // The list entry is overwritten, so calling this again on the same list scales the
                // frequencies a second time.
                rotFreq[trace] = rotFreq[trace] * Math.Sqrt(eeff);
            }
        }

        /// <summary>
        /// Rescales each frequency in place by √|WaveguideDielectric − (WaveguideCutoff / f)²|.
        /// With cutoff 6, f = 10 and dielectric 1: floc is 0.6, fvac 0.36, eeff 0.64, and the
        /// frequency becomes 8.
        /// </summary>
        protected void adjustWGFreq(System.Collections.Generic.List<double> rotFreq)
        {
            int NPoints;
            int x;
            double floc;
            double fvac;
            double eeff;

            NPoints = rotFreq.Count;
            for (x = 0; x < NPoints; x++)
            {
                floc = WaveguideCutoff / rotFreq[x];
                fvac = floc * floc;
                // Math.Abs keeps the square root real when the squared ratio exceeds the
                // dielectric. For example, cutoff 6, f = 3 and dielectric 1 give fvac 4 and eeff
                // |1 − 4| = 3.
                eeff = Math.Abs(WaveguideDielectric - fvac);
                rotFreq[x] = rotFreq[x] * Math.Sqrt(eeff);
            }
        }

        /// <summary>
        /// Rotate the data stored in each trace buffer in middle tier based on
        /// the rotational parameters computed by the RotationSet method and the response type.
        /// </summary>
        public void RotationTransform(int myTrace)
        {
            try
            {
                // The range comes from the post-processing start index and total point count. In
                // CW mode it restarts at zero and spans CwMode.NumPoints. The total is passed as a
                // count, so the inner overload covers start to start + count − 1.
                int startIndex = channelAccessPoint.PostProcessingParam.StartIndex;
                int stopIndex = channelAccessPoint.PostProcessingParam.StopIndex;
                int totalnumPoints = channelAccessPoint.PostProcessingParam.TotalNumPoints;
                if (channelAccessPoint.CwMode.IsCwOn)
                {
                    totalnumPoints = channelAccessPoint.CwMode.NumPoints;
                    startIndex = 0;
                }
                RotationTransform(myTrace, startIndex, totalnumPoints);
            }
            catch
            {
                // Failures from the range lookup or the inner overload both surface as this
                // CalException.
                throw new CalException("BaseCal.RotationTransform: Processing Error");
            }
        }

        /// <summary>
        /// Rotate the data stored in the buffer based on
        /// the rotational parameters computed by the RotationSet method and the response type.
        /// </summary>
        /// <param name="outputBuff">Buffer with Corrected raw data</param>
        public void RotationTransform(ISparamDataCollection outputBuff)
        {
            try
            {
                // Uses the same range selection as the trace overload, applied here to a
                // collection of error-term tables.
                int startIndex = channelAccessPoint.PostProcessingParam.StartIndex;
                int stopIndex = channelAccessPoint.PostProcessingParam.StopIndex;
                int totalnumPoints = channelAccessPoint.PostProcessingParam.TotalNumPoints;
                if (channelAccessPoint.CwMode.IsCwOn)
                {
                    totalnumPoints = channelAccessPoint.CwMode.NumPoints;
                    startIndex = 0;
                }
                RotationTransform(outputBuff, startIndex, totalnumPoints);
            }
            catch
            {
                // Any failure is reported as this CalException with a fixed message.
                throw new CalException("BaseCal.RotationTransform: Processing Error");
            }
        }

        /// <summary>
        /// Rotate the data stored in each buffer in middle tier based on
        /// the rotational parameters computed by the RotationSet method and the response type.
        /// </summary>
        /// <param name="myTrace">Trace Number</param>
        /// <param name="srtindex">Start Index</param>
        /// <param name="npoints">Total Num points</param>
        public void RotationTransform(int myTrace, int srtindex, int npoints)
        {
            try
            {
                int i;
                // maxIndex is exclusive, so srtindex 5 with npoints 3 visits indices 5, 6 and 7.
                int maxIndex = srtindex + npoints;
                int pPtr = 0;

                // ppData is a field set to the trace's InOutData, and each product below is
                // written back through it by index.
                ppData = channelAccessPoint.TraceCollection[myTrace].InOutData;
                // The response name, numerator and denominator are read once before the loop. Only
                // the ReflecResponse case uses the numerator and denominator.
                ResponseEnum responseName = channelAccessPoint.TraceCollection[myTrace].TraceResponseName;
                ParamDefEnum numerator = ((IResponseSetting)channelAccessPoint.TraceCollection[myTrace].Response).Numerator;
                ParamDefEnum denominator = ((IResponseSetting)channelAccessPoint.TraceCollection[myTrace].Response).Denominator;

                for (i = srtindex; i < maxIndex; i++)
                {

                    // In a power sweep every point uses the same pPtr: PwrSwpFreqIndex when it is
                    // below rot1's Count, otherwise 0. So index 12 with 10 entries falls back to
                    // 0. In other sweeps the data index i is also the buffer index, so i must lie
                    // within the points RotatationSet filled.
                    if (channelAccessPoint.ActiveSweepType == SweepTypeEnum.Power)
                    {

                        //power sweep can use only the value as correction when response are A, B, C, D, S11 etc. S21, S12 etc will be
                        //cross response
                        if (channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex < rot1.Count)
                        {
                            pPtr = channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex;
                        }
                        else
                        {
                            pPtr = 0;
                        }

                    }
                    else
                    {
                        pPtr = i; //use freq index
                    }

                    // Reflection responses take a single-port factor, and transmission and
                    // cross-talk responses take the pair factor for their two ports. Any response
                    // name without a case leaves the data unchanged.
                    switch (responseName)
                    {
                        case ResponseEnum.ReflecPort1:
                            ppData[i] = ppData[i] * rot1[pPtr];
                            break;
                        case ResponseEnum.ReflecPort2:
                            ppData[i] = ppData[i] * rot2[pPtr];
                            break;
                        // Cast values let this switch match codes that have no named member; this
                        // one applies port 3's factor rot3.
                        case (ResponseEnum)EP1L: //ResponseEnum.ReflecPort3: unacceptable in ResponseEnum
                            ppData[i] = ppData[i] * rot3[pPtr];
                            break;
                        // This cast value applies port 4's factor rot4.
                        case (ResponseEnum)EP3S: //ResponseEnum.ReflecPort4: Unacceptable in ResponseEnum
                            ppData[i] = ppData[i] * rot4[pPtr];
                            break;
                        case ResponseEnum.TransmissionGain:
                        case ResponseEnum.TransmissionReverseGain:
                            ppData[i] = ppData[i] * rot12[pPtr];
                            break;
                        // Both of these responses take the factor for the port 1 and port 3 pair.
                        case ResponseEnum.XTalkRecievers:
                        case (ResponseEnum)EX12:
                            ppData[i] = ppData[i] * rot13[pPtr];
                            break;
                        // Both of these take the port 1 and port 4 pair factor.
                        case (ResponseEnum)ET31:
                        case (ResponseEnum)ET23:
                            ppData[i] = ppData[i] * rot14[pPtr];
                            break;
                        // Both of these take the port 2 and port 3 pair factor.
                        case ResponseEnum.XtalkSources:
                        case (ResponseEnum)ED3:
                            ppData[i] = ppData[i] * rot23[pPtr];
                            break;
                        // Both of these take the port 2 and port 4 pair factor.
                        case (ResponseEnum)ET32:
                        case ResponseEnum.XtalkSources2:
                            ppData[i] = ppData[i] * rot24[pPtr];
                            break;
                        // Both of these take the port 3 and port 4 pair factor.
                        case ResponseEnum.XTalkReverseGain:
                        case (ResponseEnum)EP3L: //ResponseEnum.XTalkReverseRecievers: Unacceptable in ResponseEnum
                            ppData[i] = ppData[i] * rot34[pPtr];
                            break;
                        // For a ratio response the numerator and denominator choose the factor.
                        // S11 against the ET23-cast parameter, in either order, takes rot1. S22
                        // against the EP4L-cast parameter, in either order, takes rot2. Any other
                        // pair takes rot12.
                        case ResponseEnum.ReflecResponse:
                            if ((numerator == ParamDefEnum.S11) && (denominator == (ParamDefEnum)ET23))
                            {
                                ppData[i] = ppData[i] * rot1[pPtr];
                            }
                            else if ((numerator == (ParamDefEnum)ET23) && (denominator == ParamDefEnum.S11))
                            {
                                ppData[i] = ppData[i] * rot1[pPtr];
                            }
                            else if ((numerator == (ParamDefEnum)EP4L) && (denominator == ParamDefEnum.S22))
                            {
                                ppData[i] = ppData[i] * rot2[pPtr];
                            }
                            else if ((numerator == ParamDefEnum.S22) && (denominator == (ParamDefEnum)EP4L))
                            {
                                ppData[i] = ppData[i] * rot2[pPtr];
                            }
                            else
                            {
                                ppData[i] = ppData[i] * rot12[pPtr];
                            }
                            break;
                        // Unlisted responses pass through without rotation.
                        default:
                            break;
                    }
                }
            }
            catch
            {
                throw new CalException("BaseCal.RotationTransform: Processing Error");
            }
        }

        /// <summary>
        /// Rotate the data stored in each buffer in the buffer based on
        /// the rotational parameters computed by the RotationSet method and the response type.
        /// </summary>
        /// <param name="outputBuff">Buffer to perform rotation transform on.</param>
        /// <param name="srtindex">Start Index</param>
        /// <param name="npoints">Total Num points</param>
        public void RotationTransform(ISparamDataCollection outputBuff, int srtindex, int npoints)
        {
            try
            {
                int i;
                int pPtr;
                int maxIndex = srtindex + npoints;

                // pPtr starts at 0 and is reset on every pass by the same power-sweep rule as the
                // trace overload.
                pPtr = 0;
                for (i = srtindex; i < maxIndex; i++)
                {
                    if (channelAccessPoint.ActiveSweepType == SweepTypeEnum.Power)
                    {
                        //power sweep can use only the value as correction when response are A, B, C, D, S11 etc. S21, S12 etc will be
                        //cross response
                        if (channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex < rot1.Count)
                        {
                            pPtr = channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex;
                        }
                        else
                        {
                            pPtr = 0;
                        }
                    }
                    else
                    {
                        pPtr = i; //use freq index
                    }

                    // Each named table in outputBuff is multiplied in place at index i. For two
                    // ports: EPIN takes rot1, the EX12-cast table takes rot2, and ETOtoSAMP and
                    // the EP1L-cast table both take rot12.
                    outputBuff[SparamTableEnum.EPIN].DataBuffer[i] = outputBuff[SparamTableEnum.EPIN].DataBuffer[i] * rot1[pPtr];
                    outputBuff[(SparamTableEnum)EX12].DataBuffer[i] = outputBuff[(SparamTableEnum)EX12].DataBuffer[i] * rot2[pPtr];
                    outputBuff[SparamTableEnum.ETOtoSAMP].DataBuffer[i] = outputBuff[SparamTableEnum.ETOtoSAMP].DataBuffer[i] * rot12[pPtr];
                    outputBuff[(SparamTableEnum)EP1L].DataBuffer[i] = outputBuff[(SparamTableEnum)EP1L].DataBuffer[i] * rot12[pPtr];

                    // The four-port tables reuse several buffers. For example, rot13 serves both
                    // the EX13-cast and ED4-cast tables, while rot3 and rot4 each serve one table
                    // only.
                    if (NPorts == 4)
                    {
                        outputBuff[(SparamTableEnum)EX13].DataBuffer[i] = outputBuff[(SparamTableEnum)EX13].DataBuffer[i] * rot13[pPtr];
                        outputBuff[SparamTableEnum.ET3toSAMP].DataBuffer[i] = outputBuff[SparamTableEnum.ET3toSAMP].DataBuffer[i] * rot14[pPtr];
                        outputBuff[(SparamTableEnum)EX23].DataBuffer[i] = outputBuff[(SparamTableEnum)EX23].DataBuffer[i] * rot23[pPtr];
                        outputBuff[SparamTableEnum.ET4toSAMP].DataBuffer[i] = outputBuff[SparamTableEnum.ET4toSAMP].DataBuffer[i] * rot24[pPtr];
                        outputBuff[(SparamTableEnum)ED4].DataBuffer[i] = outputBuff[(SparamTableEnum)ED4].DataBuffer[i] * rot13[pPtr];
                        outputBuff[(SparamTableEnum)ET14].DataBuffer[i] = outputBuff[(SparamTableEnum)ET14].DataBuffer[i] * rot23[pPtr];
                        outputBuff[(SparamTableEnum)ET41].DataBuffer[i] = outputBuff[(SparamTableEnum)ET41].DataBuffer[i] * rot3[pPtr];
                        outputBuff[SparamTableEnum.ET34toSAMP].DataBuffer[i] = outputBuff[SparamTableEnum.ET34toSAMP].DataBuffer[i] * rot34[pPtr];
                        outputBuff[SparamTableEnum.RatioET31toREF].DataBuffer[i] = outputBuff[SparamTableEnum.RatioET31toREF].DataBuffer[i] * rot14[pPtr];
                        outputBuff[SparamTableEnum.RatioET32toREF].DataBuffer[i] = outputBuff[SparamTableEnum.RatioET32toREF].DataBuffer[i] * rot24[pPtr];
                        outputBuff[SparamTableEnum.RatioET33toREF].DataBuffer[i] = outputBuff[SparamTableEnum.RatioET33toREF].DataBuffer[i] * rot34[pPtr];
                        outputBuff[SparamTableEnum.RatioET34toREF].DataBuffer[i] = outputBuff[SparamTableEnum.RatioET34toREF].DataBuffer[i] * rot4[pPtr];
                    }
                }
            }
            catch
            {
                // Indexing a missing table or a point outside a buffer ends here as a
                // CalException.
                throw new CalException("BaseCal.RotationTransform: Processing Error");
            }
        }

        #region Arbitrary Impedance Method


        /// <summary>
        /// Method used to allow settings of the arbitrary impedance.
        /// </summary>
        /// <param name="myPort">Port Index</param>
        /// <param name="Impedance">Real Impedance</param>
        /// <param name="Reactance">Reactance Impedance</param>
        public void ArbitraryImpedancePortSetting(PortNumberEnum myPort, double Impedance, double Reactance)
        {
            try
            {
                // Each port's complex impedance goes to the slot one below its port number, so P1
                // goes to index 0. Impedance becomes the real part and Reactance the imaginary
                // part. A port value with no case changes nothing.
                switch (myPort)
                {
                    case PortNumberEnum.ReferencePortP1:
                        m_ArbitraryImpedance[0] = new DoubleComplex(Impedance, Reactance);
                        break;
                    case PortNumberEnum.ReferencePortP2:
                        m_ArbitraryImpedance[1] = new DoubleComplex(Impedance, Reactance);
                        break;
                    case PortNumberEnum.ReferencePortP3:
                        m_ArbitraryImpedance[2] = new DoubleComplex(Impedance, Reactance);
                        break;
                    case PortNumberEnum.ReferencePortP4:
                        m_ArbitraryImpedance[3] = new DoubleComplex(Impedance, Reactance);
                        break;
                }

            }
            catch
            {
                // Any error while storing, such as a slot beyond the array, is reported as this
                // CalException.
                throw new CalException("BaseCal.ArbitraryImpedancePortSetting: Problem passing in Impedance/Reactance");
            }

        }

        #endregion
    }
}
