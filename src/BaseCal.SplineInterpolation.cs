/*
 * Turns complex calibration data measured at characterization frequencies into values at other
 * frequencies. Each method splits the data into magnitude and phase, unwraps the phase,
 * interpolates both parts, and rebuilds complex values with FromPolar. interp fits a straight line
 * between two neighbouring points. The interpSpline family uses natural cubic splines, built
 * either over all points or per frequency bin. The bucket methods rely on shared state that must
 * be filled first: interpSplineFreqBuckets fills freqbin, freqbin2, ifreqbin and ifreqbin2, and
 * interpTSFreq fills temp_fff and ifreqbinTS for interp.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;
using System.Xml.Serialization;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        /// <summary>
        /// Interpolates one standard's characterization data onto the NPoints grid and stores the
        /// result as the standard's "MODEL" data. interp reads bracket indexes from ifreqbinTS, so
        /// interpTSFreq must run first with the same frequency list.
        /// </summary>
        public void SetCalStandardModelInterpData(string type_port, List<FloatComplex> fcv, List<double> cfreq)
        {
            try
            {
                // An unknown type_port throws below, but the bare catch at the end also catches
                // that exception. Callers therefore always get the characterization-data message,
                // never the "does not know" message.
                if (m_ModelHashTable.ContainsKey(type_port))
                {
                    CalStandardModel calStdModel = (CalStandardModel)m_ModelHashTable[type_port];
                    // The flag is set before interpolation runs, so it stays true even if interp
                    // or DataIn throws afterwards.
                    calStdModel.CharacterizedData = true;

                    // charVector holds the input points, one per entry of fcv. diVector is the
                    // NPoints output that interp fills by index.
                    DoubleComplexVector charVector = new DoubleComplexVector(fcv.Count);
                    DoubleComplexVector diVector = new DoubleComplexVector(NPoints);

                    // Convert to NMath type

                    for (int lv_ipnt = 0; lv_ipnt < fcv.Count; lv_ipnt++)
                    {
                        charVector[lv_ipnt] = fcv[lv_ipnt];
                    }
                    // Debug output
                    writeStandard(type_port + "_in", charVector, cfreq);

                    // Do the interpolation

                    interp(cfreq, charVector, diVector);
                    // Debug output of the interpolated vector is written before it is stored.
                    writeStandard(type_port + "_interp", diVector);

                    // Save into modelHashTable with KEY & Array
                    calStdModel.DataIn("MODEL", diVector);
                }
                else
                {
                    throw new CalException("SetCalStandardModelInterpData function does not know " + type_port);
                }
            }
            catch
            {
                // Any failure inside the try, including the key check above, is replaced by this
                // single exception, and the original exception is dropped.
                throw new CalException("SetCalStandardModelInterpData function problem with Characterization Data");
            }

        }

        /// <summary>
        /// Fills each toDCV[i] by a two-point straight-line fit between the filtered
        /// characterization points ind and ind+1, where ind = ifreqbinTS[i], evaluated at Freq[i].
        /// Magnitude and unwrapped phase are fitted separately. The filter must match the one in
        /// interpTSFreq so that ind refers to the same entry.
        /// </summary>
        protected void interp(List<double> fromFreq, DoubleComplexVector fromDCV, DoubleComplexVector toDCV)
        {
            try
            {
                // The output length, not Freq or ifreqbinTS, sets how many points are produced, so
                // both of those must hold at least n entries.
                int n = toDCV.Length;
                double tFreq;
                double mag;
                double phase = 0;
                List<DoubleComplex> a3DC = new List<DoubleComplex>();

                // temp_fff is shared state, rebuilt here with the same filter interpTSFreq uses.
                // Indexes stored earlier in ifreqbinTS point into this list.
                temp_fff = new List<double>(fromFreq.Count);
                temp_fff.Clear();



                List<double> amag = new List<double>();
                List<double> aphase = new List<double>();

                List<double> aphase_unwrapped = null;

                // The loop runs over fromDCV's length, so fromFreq needs at least that many
                // entries. amag, aphase, a3DC and temp_fff grow in step, so they stay
                // index-aligned.
                for (int tmpi = 0; tmpi < fromDCV.Length; tmpi++)
                {
                    // A point inside the [AC_Fudge_Low, AC_Fudge_Hi] band is kept unless the
                    // method is CK_12600 and AC_Interp_Check is set. Points outside the band are
                    // always kept.
                    if ((fromFreq[tmpi] >= AC_Fudge_Low) && (fromFreq[tmpi] <= AC_Fudge_Hi))
                    {
                        if ((calMethod != MTEnum.CalMethod.CK_12600) || (!AC_Interp_Check))
                        {
                            a3DC.Add(fromDCV[tmpi]);
                            temp_fff.Add(fromFreq[tmpi]);
                            amag.Add(NMathFunctions.Abs(fromDCV[tmpi]));
                            aphase.Add(NMathFunctions.Arg(fromDCV[tmpi]));
                        }
                        else
                        {
                            // Skip this frequency
                        }
                    }
                    else
                    {
                        a3DC.Add(fromDCV[tmpi]);
                        temp_fff.Add(fromFreq[tmpi]);
                        amag.Add(NMathFunctions.Abs(fromDCV[tmpi]));
                        aphase.Add(NMathFunctions.Arg(fromDCV[tmpi]));
                    }
                }


                // From the calibration data we look to see where the phase has wrapped
                // and unwrap it. Then put this information in the vector aphase_unwrapped

                aphase_unwrapped = unwrap(aphase);


                // H is a one-column frequency matrix. With the intercept option set, the
                // least-squares fit on two points gives the exact line through them.
                DoubleMatrix H = new DoubleMatrix(2, 1);
                DoubleVector Y = new DoubleVector(2);

                // For each output point, the same H is refilled twice: once for magnitude and once
                // for phase.
                for (int i = 0; i < n; i++)
                {
                    tFreq = Freq[i];

                    // ind+1 must also exist in temp_fff, so the stored index can be at most the
                    // filtered count minus two.
                    int ind = (int)ifreqbinTS[i];
                    H[0, 0] = (double)temp_fff[ind];
                    H[1, 0] = (double)temp_fff[ind + 1];

                    Y[0] = (double)amag[ind];
                    Y[1] = (double)amag[ind + 1];

                    // Example with points (1e9, 0.5) and (2e9, 0.7): the fit gives slope 2e-10 and
                    // intercept 0.3, so at 1.5e9 the magnitude is 0.6. Beyond the pair the line
                    // extrapolates.
                    DoubleLeastSquares dls = new DoubleLeastSquares(H, Y, true);
                    DoubleVector Beta = dls.X;
                    // Beta[0] is the intercept and Beta[1] the slope, matching the mag = b1*f + b0
                    // form below.
                    double b0 = Beta[0];
                    double b1 = Beta[1];

                    mag = b1 * (tFreq) + b0;

                    // This recomputes the same index as above. The phase fit uses the unwrapped
                    // phase, so the line does not cross a ±π jump between the two points.
                    ind = (int)ifreqbinTS[i];
                    H[0, 0] = (double)temp_fff[ind];          //   temp_fff is a list of doubles
                    H[1, 0] = (double)temp_fff[ind + 1];

                    Y[0] = (double)aphase_unwrapped[ind];
                    Y[1] = (double)aphase_unwrapped[ind + 1];

                    DoubleLeastSquares dls1 = new DoubleLeastSquares(H, Y, true);
                    DoubleVector Beta1 = dls1.X;
                    double b0_1 = Beta1[0];
                    double b1_1 = Beta1[1];

                    phase = b1_1 * tFreq + b0_1;

                    //Place this frequency into the vector toDCV
                    toDCV[i] = DoubleComplex.FromPolar(mag, phase);
                }

                // Blocks for a full garbage collection and for pending finalizers before
                // returning.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            catch
            {
                throw new CalException("Autocal Characterization Interpolation Failed");
            }
        }

        /// <summary>
        /// Evaluates natural cubic splines of magnitude and unwrapped phase, built over all
        /// fromFreq points, at each toFreq. It writes toDCV.Length values, so toFreq needs at least
        /// that many entries. Exceptions are not wrapped here.
        /// </summary>
        public void interpSpline(double[] fromFreq, double[] toFreq, DoubleComplexVector fromDCV, DoubleComplexVector toDCV)
        {
            int n = toDCV.Length;
            double tFreq;
            double mag;
            double phase;
            DoubleVector magV = NMathFunctions.Abs(fromDCV);
            DoubleVector uphaseV;


            DoubleVector unwrapTest2 = NMathFunctions.Arg(fromDCV);
            // Phase is unwrapped by unwrap_dj with a fixed tolerance of 0.2, and the result is
            // returned through uphaseV.
            unwrap_dj(unwrapTest2, out uphaseV, 0.2);


            DoubleVector fromFreqVector = new DoubleVector(fromFreq);
            // One spline for magnitude and one for phase share the same frequency abscissae, so
            // fromFreq and fromDCV must have equal lengths.
            NaturalCubicSpline ncsm = new NaturalCubicSpline(fromFreqVector, magV);

            NaturalCubicSpline ncsp = new NaturalCubicSpline(fromFreqVector, uphaseV);

            for (int i = 0; i < n; i++)
            {
                tFreq = toFreq[i];
                mag = ncsm.Evaluate(tFreq);
                phase = ncsp.Evaluate(tFreq);
                toDCV[i] = DoubleComplex.FromPolar(mag, phase);
            }
        }

        /// <summary>
        /// Same spline interpolation for FloatComplex lists. The input is widened to double for
        /// NMath, and the unwrap tolerance here is fixed at 0.1 rather than 0.2.
        /// </summary>
        public void interpSpline(List<double> fromFreqL, List<double> toFreq, List<FloatComplex> fromDCVL, List<FloatComplex> toDCV)
        {
            DoubleVector fromFreq = new DoubleVector(fromFreqL.ToArray());

            DoubleComplexVector fromDCV = new DoubleComplexVector(fromDCVL.Count);
            // Convert to NMath type
            for (int tmpi = 0; tmpi < fromDCVL.Count; tmpi++)
            {
                fromDCV[tmpi] = fromDCVL[tmpi];
            }

            int n = toDCV.Count;
            double tFreq;
            double mag;
            double phase;
            // Magnitude and the raw argument are taken per point before unwrapping.
            DoubleVector magV = NMathFunctions.Abs(fromDCV);
            DoubleVector phaseV = NMathFunctions.Arg(fromDCV);

            DoubleVector uphaseV;
            unwrap_dj(phaseV, out uphaseV, 0.1);

            NaturalCubicSpline ncsm = new NaturalCubicSpline(fromFreq, magV);
            NaturalCubicSpline ncsp = new NaturalCubicSpline(fromFreq, uphaseV);

            for (int i = 0; i < n; i++)
            {
                tFreq = toFreq[i];
                mag = ncsm.Evaluate(tFreq);
                phase = ncsp.Evaluate(tFreq);

                // The double results are narrowed to float through Convert.ToSingle before the
                // output entry is rebuilt.
                toDCV[i] = FloatComplex.FromPolar(Convert.ToSingle(mag), Convert.ToSingle(phase));
            }
        }

        /// <summary>
        /// Like the list overload above, but the caller chooses the unwrap tolerance, and any
        /// failure is rethrown as a CalException.
        /// </summary>
        public void interpSpline(List<double> fromFreqL, List<double> toFreq, List<FloatComplex> fromDCVL, List<FloatComplex> toDCV, double tolerance)
        {
            try
            {
                DoubleVector fromFreq = new DoubleVector(fromFreqL.ToArray());

                DoubleComplexVector fromDCV = new DoubleComplexVector(fromDCVL.Count);
                // Convert to NMath type
                for (int tmpi = 0; tmpi < fromDCVL.Count; tmpi++)
                {
                    fromDCV[tmpi] = fromDCVL[tmpi];
                }


                int n = toDCV.Count;
                double tFreq;
                double mag;
                double phase;
                DoubleVector magV = NMathFunctions.Abs(fromDCV);
                DoubleVector phaseV = NMathFunctions.Arg(fromDCV);

                DoubleVector uphaseV;
                unwrap_dj(phaseV, out uphaseV, tolerance);

                NaturalCubicSpline ncsm = new NaturalCubicSpline(fromFreq, magV);
                NaturalCubicSpline ncsp = new NaturalCubicSpline(fromFreq, uphaseV);

                for (int i = 0; i < n; i++)
                {
                    tFreq = toFreq[i];
                    mag = ncsm.Evaluate(tFreq);
                    phase = ncsp.Evaluate(tFreq);

                    toDCV[i] = FloatComplex.FromPolar(Convert.ToSingle(mag), Convert.ToSingle(phase));
                }
            }
            catch
            {
                // The original exception is discarded, and only this message reaches the caller.
                throw new CalException("BaseCal.interpspline: Problem");
            }
        }

        /// <summary>
        /// Builds one magnitude spline and one phase spline per fine frequency bin (17 bins from
        /// getCajaBin) and evaluates each toFreq with the spline of its own bin. It needs
        /// interpSplineFreqBuckets to have been run first on the same frequency list, so that
        /// ifreqbin, ifreqbin2, freqbin and freqbin2 line up with fromDCVL.
        /// </summary>
        public void interpSplineBuckets(List<double> fromFreqL, List<double> toFreq, List<FloatComplex> fromDCVL, List<FloatComplex> toDCV, double tolerance)
        {
            try
            {
                // The bin-filling loop runs over the frequency count, so fromDCVL, ifreqbin and
                // ifreqbin2 need at least that many entries.
                int nLen = fromFreqL.Count;

                DoubleComplexVector fromDCV = new DoubleComplexVector(fromDCVL.Count);

                // Convert to NMath type

                for (int tmpi = 0; tmpi < fromDCVL.Count; tmpi++)
                {
                    fromDCV[tmpi] = fromDCVL[tmpi];
                }



                int n = toDCV.Count;
                int firstBin = -1;
                int lastBin = 0;
                double tFreq;
                double mag;
                double phase;
                // usecaja marks which fine bins got a spline.
                bool[] usecaja = new bool[17];
                for (int j = 0; j < 17; j++)
                {
                    usecaja[j] = false;
                }

                DoubleVector magV = NMathFunctions.Abs(fromDCV);
                DoubleVector phaseV = NMathFunctions.Arg(fromDCV);

                DoubleVector uphaseV;
                unwrap_dj(phaseV, out uphaseV, tolerance);

                // agb and aup gather magnitude and unwrapped phase per fine bin, and agb2 and aup2
                // do the same for the 7 coarse bins.
                DoubleVector[] agb = new DoubleVector[17];
                DoubleVector[] aup = new DoubleVector[17];
                for (int tmpi = 0; tmpi < 17; tmpi++)
                {
                    agb[tmpi] = new DoubleVector();
                    aup[tmpi] = new DoubleVector();
                }

                DoubleVector[] agb2 = new DoubleVector[7];
                DoubleVector[] aup2 = new DoubleVector[7];
                for (int tmpi = 0; tmpi < 7; tmpi++)
                {
                    agb2[tmpi] = new DoubleVector();
                    aup2[tmpi] = new DoubleVector();
                }

                // Points are appended in input order. Each bin's values therefore stay paired with
                // the frequencies that interpSplineFreqBuckets appended to freqbin in the same
                // order.
                for (int i = 0; i < nLen; i++)
                {
                    agb[(int)ifreqbin[i]].Append(magV[i]);
                    aup[ifreqbin[i]].Append(uphaseV[i]);
                    agb2[(int)ifreqbin2[i]].Append(magV[i]);
                    aup2[(int)ifreqbin2[i]].Append(uphaseV[i]);
                }


                NaturalCubicSpline[] ncsm = new NaturalCubicSpline[17];
                NaturalCubicSpline[] ncsp = new NaturalCubicSpline[17];

                DoubleVector fromFreq = new DoubleVector(fromFreqL.ToArray());


                // Each fine bin picks the first source with more than three points: its own
                // points, then the coarse bin from getCajaBinMap, then all data. Example: fine bin
                // 2 (up to 3.175e9) with three points maps to coarse bin 1 (2.5e9 to 5e9). If that
                // coarse bin holds four points, its spline is used.
                for (int k = 0; k < 17; k++)
                {
                    usecaja[k] = false;

                    if (freqbin[k].Length > 3)
                    {
                        usecaja[k] = true;
                        if (firstBin < 0)
                        {
                            firstBin = k;
                        }
                        lastBin = k;

                        ncsm[k] = new NaturalCubicSpline(freqbin[k], agb[k]);
                        ncsp[k] = new NaturalCubicSpline(freqbin[k], aup[k]);
                    }
                    else if (freqbin2[getCajaBinMap(k)].Length > 3)
                    {
                        usecaja[k] = true;
                        if (firstBin < 0)
                        {
                            firstBin = k;
                        }
                        lastBin = k;

                        // The coarse spline covers a wider range than the fine bin, so evaluation
                        // inside the fine bin stays within its data.
                        ncsm[k] = new NaturalCubicSpline(freqbin2[getCajaBinMap(k)], agb2[getCajaBinMap(k)]);
                        ncsp[k] = new NaturalCubicSpline(freqbin2[getCajaBinMap(k)], aup2[getCajaBinMap(k)]);
                    }
                    else
                    {
                        usecaja[k] = true;
                        if (firstBin < 0)
                        {
                            firstBin = k;
                        }
                        lastBin = k;
                        // Last resort: splines over every characterization point, built anew for
                        // each such bin.
                        ncsm[k] = new NaturalCubicSpline(fromFreq, magV);
                        ncsp[k] = new NaturalCubicSpline(fromFreq, uphaseV);
                    }

                }

                // Each output frequency is binned again with getCajaBin, the same function that
                // filled freqbin, so bin boundaries agree.
                for (int i = 0; i < n; i++)
                {
                    tFreq = toFreq[i];
                    int ib = getCajaBin(tFreq);

                    if (usecaja[ib])
                    {
                        mag = ncsm[ib].Evaluate(tFreq);
                        phase = ncsp[ib].Evaluate(tFreq);
                    }
                    else
                    {
                        // Frequencies below the first set-up bin use that bin's spline, and all
                        // others use the last set-up bin.
                        if (ib < firstBin)
                        {
                            mag = ncsm[firstBin].Evaluate(tFreq);
                            phase = ncsp[firstBin].Evaluate(tFreq);
                        }
                        else
                        {
                            mag = ncsm[lastBin].Evaluate(tFreq);
                            phase = ncsp[lastBin].Evaluate(tFreq);
                        }
                    }

                    // Magnitude and phase are narrowed to float and combined into a polar value.
                    toDCV[i] = FloatComplex.FromPolar(Convert.ToSingle(mag), Convert.ToSingle(phase));
                }
            }
            catch
            {
                throw new CalException("BaseCal.interpspline: Problem");
            }
        }

        /// <summary>
        /// Uses an exact frequency lookup before interpolating.
        /// If the frequency is in the characterization data, its value is copied directly.
        /// Otherwise the lowest frequencies use the Box method when a fit is available,
        /// and all other frequencies are interpolated with the bucket splines.
        /// </summary>
        /// <param name="fromFreqL"></param>
        /// <param name="toFreq"></param>
        /// <param name="fromDCVL"></param>
        /// <param name="toDCV"></param>
        /// <param name="tolerance"></param>
        public void interpSplineBuckets_rev1(List<double> fromFreqL, List<double> toFreq, List<FloatComplex> fromDCVL, List<FloatComplex> toDCV, double tolerance)
        {
            try
            {
                // The setup matches interpSplineBuckets. In addition, the lowest fine bin gets
                // per-mini-bin splines, and exact frequency matches bypass interpolation.
                int nLen = fromFreqL.Count;

                DoubleComplexVector fromDCV = new DoubleComplexVector(fromDCVL.Count);
                // Convert to NMath type
                for (int tmpi = 0; tmpi < fromDCVL.Count; tmpi++)
                {
                    fromDCV[tmpi] = fromDCVL[tmpi];
                }


                int n = toDCV.Count;
                int firstBin = -1;
                int lastBin = 0;
                int aryIndexOfExactFrq = 0;
                double tFreq;
                double mag = 0;
                double phase = 0;
                bool[] usecaja = new bool[17];
                for (int j = 0; j < 17; j++)
                {
                    usecaja[j] = false;
                }

                DoubleVector magV = NMathFunctions.Abs(fromDCV);
                DoubleVector phaseV = NMathFunctions.Arg(fromDCV);

                DoubleVector uphaseV;
                unwrap_dj(phaseV, out uphaseV, tolerance);

                DoubleVector[] agb = new DoubleVector[17];
                DoubleVector[] aup = new DoubleVector[17];
                for (int tmpi = 0; tmpi < 17; tmpi++)
                {
                    agb[tmpi] = new DoubleVector();
                    aup[tmpi] = new DoubleVector();
                }

                DoubleVector[] agb2 = new DoubleVector[7];
                DoubleVector[] aup2 = new DoubleVector[7];
                for (int tmpi = 0; tmpi < 7; tmpi++)
                {
                    agb2[tmpi] = new DoubleVector();
                    aup2[tmpi] = new DoubleVector();
                }

                for (int i = 0; i < nLen; i++)
                {
                    agb[(int)ifreqbin[i]].Append(magV[i]);
                    aup[ifreqbin[i]].Append(uphaseV[i]);
                    agb2[(int)ifreqbin2[i]].Append(magV[i]);
                    aup2[(int)ifreqbin2[i]].Append(uphaseV[i]);
                }


                // ncsm and ncsp hold one spline per mini bin. Entries stay null for mini bins with
                // too few points.
                NaturalCubicSpline[] ncsm = new NaturalCubicSpline[15];
                NaturalCubicSpline[] ncsp = new NaturalCubicSpline[15];
                // This call also resets x_mag_rev1, y_mag_rev1, x_ph_rev1 and y_ph_rev1, which the
                // loop below reads to decide whether a mini bin has a fit.
                setupLowFreqInterp(agb, aup, ncsm, ncsp);

                // ncsm2 and ncsp2 are the per-fine-bin splines, chosen by the same three-way rule
                // as in interpSplineBuckets.
                NaturalCubicSpline[] ncsm2 = new NaturalCubicSpline[17];
                NaturalCubicSpline[] ncsp2 = new NaturalCubicSpline[17];


                DoubleVector fromFreq = new DoubleVector(fromFreqL.ToArray());


                for (int k = 0; k < 17; k++)
                {
                    usecaja[k] = false;

                    if (freqbin[k].Length > 3)
                    {
                        usecaja[k] = true;
                        if (firstBin < 0)
                        {
                            firstBin = k;
                        }
                        lastBin = k;

                        ncsm2[k] = new NaturalCubicSpline(freqbin[k], agb[k]);
                        ncsp2[k] = new NaturalCubicSpline(freqbin[k], aup[k]);
                    }
                    else if (freqbin2[getCajaBinMap(k)].Length > 3)
                    {
                        usecaja[k] = true;
                        if (firstBin < 0)
                        {
                            firstBin = k;
                        }
                        lastBin = k;

                        ncsm2[k] = new NaturalCubicSpline(freqbin2[getCajaBinMap(k)], agb2[getCajaBinMap(k)]);
                        ncsp2[k] = new NaturalCubicSpline(freqbin2[getCajaBinMap(k)], aup2[getCajaBinMap(k)]);
                    }
                    else
                    {
                        usecaja[k] = true;
                        if (firstBin < 0)
                        {
                            firstBin = k;
                        }
                        lastBin = k;
                        ncsm2[k] = new NaturalCubicSpline(fromFreq, magV);
                        ncsp2[k] = new NaturalCubicSpline(fromFreq, uphaseV);
                    }

                }

                for (int i = 0; i < n; i++)
                {
                    tFreq = toFreq[i];
                    // A non-negative index marks a frequency found in fromFreqL. The index is used
                    // directly in fromDCV.
                    findExactFreqBinarySearch(tFreq, fromFreqL, out aryIndexOfExactFrq);

                    // The matched point's value is returned unchanged apart from narrowing to
                    // float, so interpolation never alters a characterized frequency.
                    if (aryIndexOfExactFrq >= 0)
                    {
                        // Exact frequency match: copy the characterized value directly.
                        toDCV[i] = new FloatComplex(fromDCV[aryIndexOfExactFrq].Real, fromDCV[aryIndexOfExactFrq].Imag);

                    }
                    else
                    {

                        bool useBoxMethod = false;
                        int ib = getCajaBin(tFreq);

                        // Only frequencies in fine bin 0 are checked against the mini bins, and
                        // all other bins go straight to the bucket splines.
                        if (ib == 0)
                        {
                            // The mini bin index selects the fit coefficients and splines set up
                            // by setupLowFreqInterp.
                            int ib2 = getMiniBin(tFreq);
                            double x_mr_tmp = x_mag_rev1[ib2];
                            double y_mr_tmp = y_mag_rev1[ib2];
                            double x_pr_tmp = x_ph_rev1[ib2];
                            double y_pr_tmp = y_ph_rev1[ib2];

                            // Coefficients stay zero for mini bins with no fit, so a zero sum
                            // selects the bucket spline instead. A fit whose intercept and slope
                            // sum exactly to zero is treated the same way.
                            if (((x_mr_tmp + y_mr_tmp)) != 0)
                            {
                                // A fit exists for this mini bin, so use its splines.
                                mag = ncsm[ib2].Evaluate(tFreq);
                                phase = ncsp[ib2].Evaluate(tFreq);
                                useBoxMethod = true;
                            }
                        }

                        // Without a usable mini bin fit, the fine-bin spline is used.
                        if (!useBoxMethod)
                        {
                            if (usecaja[ib])
                            {
                                mag = ncsm2[ib].Evaluate(tFreq);
                                phase = ncsp2[ib].Evaluate(tFreq);
                            }
                            else
                            {
                                if (ib < firstBin)
                                {
                                    mag = ncsm2[firstBin].Evaluate(tFreq);
                                    phase = ncsp2[firstBin].Evaluate(tFreq);
                                }
                                else
                                {
                                    mag = ncsm2[lastBin].Evaluate(tFreq);
                                    phase = ncsp2[lastBin].Evaluate(tFreq);
                                }
                            }
                        }

                        // Only interpolated points reach this line, since exact matches were
                        // written above.
                        toDCV[i] = FloatComplex.FromPolar(Convert.ToSingle(mag), Convert.ToSingle(phase));
                    }
                }

            }
            catch
            {
                // All failures, including a missing exact-match helper result or a null spline,
                // surface as this one message.
                throw new CalException("BaseCal.interpspline: Problem");
            }
        }

        /// <summary>
        /// Sets up the low frequency 'box method' fits.
        /// The points of the lowest bin are split into mini bins; each mini bin with
        /// more than two points gets a least squares fit and magnitude and phase splines.
        /// </summary>
        /// <param name="magbin"></param>
        /// <param name="phase_unwrappedbin"></param>
        /// <param name="smagmini"></param>
        /// <param name="sphasemini"></param>
        private void setupLowFreqInterp(DoubleVector[] magbin, DoubleVector[] phase_unwrappedbin, NaturalCubicSpline[] smagmini, NaturalCubicSpline[] sphasemini)
        {
            try
            {
                DoubleVector[] minifreq = new DoubleVector[15];
                DoubleVector[] minimag = new DoubleVector[15];
                DoubleVector[] miniphase = new DoubleVector[15];


                // Set up the local variables
                x_mag_rev1 = new DoubleVector(15, 0);
                // All four coefficient vectors restart at zero on every call, so fits from an
                // earlier call never remain.
                y_mag_rev1 = new DoubleVector(15, 0);

                x_ph_rev1 = new DoubleVector(15, 0);
                y_ph_rev1 = new DoubleVector(15, 0);


                // Mini bins are built only when fine bin 0 has more than three points. Otherwise
                // every coefficient stays zero and every spline entry stays null.
                if (freqbin[0].Length > 3)
                {
                    for (int i = 0; i < 15; i++)
                    {
                        minifreq[i] = new DoubleVector();
                        minimag[i] = new DoubleVector();
                        miniphase[i] = new DoubleVector();
                    }

                    // magbin[0] and phase_unwrappedbin[0] are indexed in step with freqbin[0],
                    // which holds because all three were appended in the same input order.
                    for (int i = 0; i < freqbin[0].Length; i++)
                    {
                        // getMiniBin's result indexes arrays of length 15.
                        int ib = getMiniBin(freqbin[0][i]);
                        minifreq[ib].Append(freqbin[0][i]);
                        minimag[ib].Append(magbin[0][i]);
                        miniphase[ib].Append(phase_unwrappedbin[0][i]);
                    }

                    for (int i = 0; i < 15; i++)
                    {
                        // A mini bin needs at least three points to get a fit and splines.
                        if (minifreq[i].Length > 2)
                        {
                            // lsqfit stores its coefficients at index i, the same index used for
                            // the splines, so the fit-present test in interpSplineBuckets_rev1
                            // matches the splines it guards.
                            lsqfit(i, minifreq[i], minimag[i], miniphase[i]);
                            smagmini[i] = new NaturalCubicSpline(minifreq[i], minimag[i]);
                            sphasemini[i] = new NaturalCubicSpline(minifreq[i], miniphase[i]);
                        }
                    }
                }
            }
            catch
            {
                throw new CalException("BaseCal.setupLowFreqInterp: Problem");
            }
        }

        /// <summary>
        /// Least squares straight-line fits of magnitude and phase against frequency
        /// for mini bin i.
        /// </summary>
        /// <param name="i"></param>
        /// <param name="minifreq"></param>
        /// <param name="minimag"></param>
        /// <param name="miniphase"></param>
        private void lsqfit(int i, DoubleVector minifreq, DoubleVector minimag, DoubleVector miniphase)
        {
            double reNew = 0;
            double imNew = 0;
            double phRe = 0;
            double phIm = 0;

            int len = minifreq.Length;

            // xm is the single frequency column, and the intercept is added by the least-squares
            // call.
            DoubleMatrix xm = new DoubleMatrix(len, 1);
            DoubleVector ym = new DoubleVector(len);
            DoubleVector ph = new DoubleVector(len);

            for (int i1 = 0; i1 < len; ++i1)
            {
                xm[i1, 0] = minifreq[i1];
                ym[i1] = minimag[i1];
                ph[i1] = miniphase[i1];
            }

            // With the intercept option, X[0] is the intercept and X[1] the slope of magnitude
            // against frequency.
            DoubleLeastSquares dls = new DoubleLeastSquares(xm, ym, true);

            reNew = dls.X[0];
            imNew = dls.X[1];

            // The same frequency matrix is reused for the unwrapped-phase fit.
            dls = new DoubleLeastSquares(xm, ph, true);

            phRe = dls.X[0];
            phIm = dls.X[1];
            // In the shown code, these stored coefficients are read only by
            // interpSplineBuckets_rev1, as a test of whether a fit exists.
            x_mag_rev1[i] = reNew;
            y_mag_rev1[i] = imNew;

            x_ph_rev1[i] = phRe;
            y_ph_rev1[i] = phIm;
        }

        /// <summary>
        /// Maps a frequency to one of the mini bins by fixed upper limits, each limit inclusive.
        /// Example: 250000 returns 1, and 6000000 returns 7. From the eleventh band on, the named
        /// constants EP1L, EX12, ED3, ET31 and ET32 are returned, and they must index arrays of
        /// length 15.
        /// </summary>
        private int getMiniBin(double thisFreq)
        {
            int cajaBin = 0;

            if (thisFreq <= 245000)
            {
                cajaBin = 0;
            }
            else if (thisFreq <= 255000)
            {
                cajaBin = 1;
            }
            else if (thisFreq <= 370000)
            {
                cajaBin = 2;
            }
            else if (thisFreq <= 380000)
            {
                cajaBin = 3;
            }
            else if (thisFreq <= 495000)
            {
                cajaBin = 4;
            }
            else if (thisFreq <= 505000)
            {
                cajaBin = 5;
            }
            else if (thisFreq <= 5475000)
            {
                cajaBin = 6;
            }
            else if (thisFreq <= 6875000)
            {
                cajaBin = 7;
            }
            else if (thisFreq <= 7530000)
            {
                cajaBin = 8;
            }
            else if (thisFreq <= 8940000)
            {
                cajaBin = 9;
            }
            else if (thisFreq <= 11700000)
            {
                cajaBin = EP1L;
            }
            else if (thisFreq <= 13000000)
            {
                cajaBin = EX12;
            }
            else if (thisFreq <= 24000000)
            {
                cajaBin = ED3;
            }
            else if (thisFreq <= 25400000)
            {
                cajaBin = ET31;
            }
            else
            {
                // Every frequency above the last limit falls into the ET32 mini bin.
                cajaBin = ET32;
            }

            return cajaBin;

        }

        protected void interpSplineRFFactoryBuckets(List<double> fromFreqL, List<FloatComplex> fromDCVL, int param, double tolerance)
        {
        }

        /// <summary>
        /// Builds the shared bin tables used by the bucket spline methods. Each frequency is
        /// appended to its fine bin (getCajaBin, 17 bins) and its coarse bin (getCajaBin_original,
        /// 7 bins), and its bin numbers are recorded in input order. Example: 3e9 goes to fine bin
        /// 2 and coarse bin 1.
        /// </summary>
        public void interpSplineFreqBuckets(List<double> fromFreqL)
        {
            try
            {
                double fff;

                int nLen = fromFreqL.Count;

                // All tables are replaced on each call, so they always reflect the most recent
                // frequency list.
                freqbin = new DoubleVector[17];
                freqbin2 = new DoubleVector[7];

                ifreqbin = new List<int>();
                ifreqbin2 = new List<int>();

                for (int i = 0; i < 17; i++)
                {
                    freqbin[i] = new DoubleVector();
                }
                for (int i = 0; i < 7; i++)
                {
                    freqbin2[i] = new DoubleVector();
                }

                // The order of points within each bin follows the input order. The spline methods
                // rely on this to pair frequencies with values.
                for (int i = 0; i < nLen; i++)
                {
                    fff = fromFreqL[i];

                    int when2 = getCajaBin(fff);

                    freqbin[when2].Append(fff);

                    ifreqbin.Add(when2);


                    when2 = getCajaBin_original(fff);

                    freqbin2[when2].Append(fff);

                    ifreqbin2.Add(when2);
                }
            }
            catch
            {
                throw new CalException("BaseCal.interpsplineFreqBuckets: Problem");
            }
        }

        /// <summary>
        /// Rebuilds temp_fff with the same band filter that interp uses. It then stores, for each
        /// of the NPoints entries of Freq, the index findFreq returns. interp uses that index and
        /// the next one as the fitting pair, so this must run before interp.
        /// </summary>
        public void interpTSFreq(List<double> fromFreqL)
        {
            try
            {
                double fq1;
                int n = NPoints;
                int i = 0;

                temp_fff = new List<double>(fromFreqL.Count);
                temp_fff.Clear();

                // A point inside the [AC_Fudge_Low, AC_Fudge_Hi] band is dropped only for CK_12600
                // with AC_Interp_Check set, exactly as in interp.
                for (i = 0; i < fromFreqL.Count; i++)
                {
                    if ((fromFreqL[i] >= AC_Fudge_Low) && (fromFreqL[i] <= AC_Fudge_Hi))
                    {
                        if ((calMethod != MTEnum.CalMethod.CK_12600) || (!AC_Interp_Check))
                        {
                            temp_fff.Add(fromFreqL[i]);
                        }
                        else
                        {
                            // Skip, dont put in list
                        }
                    }
                    else
                    {
                        temp_fff.Add(fromFreqL[i]);
                    }
                }

                // ifreqbinTS must already hold at least NPoints entries, since it is written by
                // index.
                for (i = 0; i < n; i++)
                {
                    fq1 = (double)Freq[i];
                    ifreqbinTS[i] = findFreq(fq1);
                }
                // Forces a full collection and waits for finalizers before returning.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            catch
            {
                throw new CalException("BaseCal.interpTSFreq: Problem");
            }
        }

        /// <summary>
        /// Same as the overload above, but the frequency list comes from the channel's
        /// characterization parameters. The loop runs over that object's numpoints, not the list
        /// length.
        /// </summary>
        public void interpTSFreq()
        {
            try
            {
                double fq1;
                int n = NPoints;
                int i = 0;

                List<double> fromFreqL = channelAccessPoint.TrCalibrator.ACParams.Characterization.frequencies;
                temp_fff = new List<double>(fromFreqL.Count);
                temp_fff.Clear();

                // nLen may differ from fromFreqL.Count, and the list must hold at least nLen
                // entries.
                int nLen = channelAccessPoint.TrCalibrator.ACParams.Characterization.numpoints;

                for (i = 0; i < nLen; i++)
                {
                    if ((fromFreqL[i] >= AC_Fudge_Low) && (fromFreqL[i] <= AC_Fudge_Hi))
                    {
                        if ((calMethod != MTEnum.CalMethod.CK_12600) || (!AC_Interp_Check))
                        {
                            temp_fff.Add(fromFreqL[i]);
                        }
                        else
                        {
                            // Skip, dont put in list
                        }
                    }
                    else
                    {
                        temp_fff.Add(fromFreqL[i]);
                    }
                }

                for (i = 0; i < n; i++)
                {
                    fq1 = (double)Freq[i];
                    ifreqbinTS[i] = findFreq(fq1);
                }
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            catch
            {
                throw new CalException("BaseCal.interpTSFreq: Problem");
            }
        }

        /// <summary>
        /// Maps a frequency to one of 7 coarse bins by inclusive upper limits. Example: 2.5e9 gives
        /// 0, and 3e9 gives 1. Anything above 4e10 gives 6.
        /// </summary>
        private int getCajaBin_original(double thisFreq)
        {
            int cajaBin = 0;

            if (thisFreq <= 2.5e+009)
            {
                cajaBin = 0;
            }
            else if (thisFreq <= 5E+009)
            {
                cajaBin = 1;
            }
            else if (thisFreq <= 1E+010)
            {
                cajaBin = 2;
            }
            else if (thisFreq <= 2E+010)
            {
                cajaBin = 3;
            }
            else if (thisFreq <= 3.8E+010)
            {
                cajaBin = 4;
            }
            else if (thisFreq <= 4E+010)
            {
                cajaBin = 5;
            }
            else
            {
                cajaBin = 6;
            }

            return cajaBin;            
        }

        /// <summary>
        /// Maps a frequency to one of 17 fine bins by inclusive upper limits. Example: 1.5e9 gives
        /// 0, 2e9 gives 1, and 7e9 gives 5. From the eleventh band on, named constants are
        /// returned, and they must index the 17-entry bin arrays.
        /// </summary>
        private int getCajaBin(double thisFreq)
        {
            int cajaBin = 0;

            if (thisFreq <= 1.5e+009)
            {
                cajaBin = 0;
            }
            else if (thisFreq <= 2.5e+009)
            {
                cajaBin = 1;
            }
            else if (thisFreq <= 3.175e+009)
            {
                cajaBin = 2;
            }
            else if (thisFreq <= 5.0e+009)
            {
                cajaBin = 3;
            }
            else if (thisFreq <= 6.35e+009)
            {
                cajaBin = 4;
            }
            else if (thisFreq <= 8.0e+009)
            {
                cajaBin = 5;
            }
            else if (thisFreq <= 1.0e+010)
            {
                cajaBin = 6;
            }
            else if (thisFreq <= 1.27E+010)
            {
                cajaBin = 7;
            }
            else if (thisFreq <= 1.6E+010)
            {
                cajaBin = 8;
            }
            else if (thisFreq <= 2.0E+010)
            {
                cajaBin = 9;
            }
            else if (thisFreq <= 2.54E+010)
            {
                cajaBin = EP1L;
            }
            else if (thisFreq <= 3.2E+010)
            {
                cajaBin = EX12;
            }
            else if (thisFreq <= 3.8E+010)
            {
                cajaBin = ED3;
            }
            else if (thisFreq <= 4.0E+010)
            {
                cajaBin = ET31;
            }
            else if (thisFreq <= 5.08E+010)
            {
                cajaBin = ET32;
            }
            else if (thisFreq <= 6.4E+010)
            {
                // This band returns the literal 15, and frequencies above 6.4e10 return ET23.
                cajaBin = 15;
            }
            else
            {
                cajaBin = ET23;
            }

            return cajaBin;
        }


        /// <summary>
        /// Maps a fine bin index to the coarse bin covering its range. Example: fine bins 0 and 1
        /// (up to 2.5e9) map to coarse bin 0, and fine bins 4 to 6 (5e9 to 1e10) map to coarse bin
        /// 2. The later limits use the named constants ED3, ET31 and ET23.
        /// </summary>
        private int getCajaBinMap(int newBin)
        {
            int cajaBin = 0;

            if (newBin <= 1)
            {
                cajaBin = 0;
            }
            else if (newBin <= 3)
            {
                cajaBin = 1;
            }
            else if (newBin <= 6)
            {
                cajaBin = 2;
            }
            else if (newBin <= 9)
            {
                cajaBin = 3;
            }
            else if (newBin <= ED3)
            {
                cajaBin = 4;
            }
            else if (newBin <= ET31)
            {
                cajaBin = 5;
            }
            else if (newBin <= ET23)
            {
                // Both this branch and the final else return 6, so every fine bin above ET31 maps
                // to the last coarse bin.
                cajaBin = 6;
            }
            else
            {
                cajaBin = 6;
            }

            return cajaBin;

        }



    }
}
