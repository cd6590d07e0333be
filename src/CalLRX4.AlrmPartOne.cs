/*
 * Fits a line-reflection model for the ALRM direct-connect calibration, one band at a time, and
 * writes the fitted values back into the calibration standard model. Both methods read
 * measurements from sData through index fields chosen per band. They remove a two-port term in
 * closed form, convert the result to ABCD parameters and, with short and open data from both
 * sides, solve a quadratic per frequency point for two impedance roots. A phase test picks the
 * root order, and the corrected line reflection is then scored against a model over a search grid.
 * Perform_12TCal_ALRM_1 searches offset, line impedance and line length for the port-named
 * standards, while Perform_12TCal_ALRM_1_original searches only an offset, around a
 * frequency-weighted estimate, on fixed standard names.
 */
using AC_MiddleTierPublic;
using CenterSpace.NMath.Core;
using System;

namespace Rendalor.Calibration
{
    internal partial class CalLRX4 : BaseCal
    {
        // use for ALRM direct connect cal
        private void Perform_12TCal_ALRM_1(int start, int stop, int band)
        {
            // Locations of Calibrated S-Parameters.
            MTEnum.LRXMatchType matchToUseLRXType  = new MTEnum.LRXMatchType();

            // The DUT port names are joined to the prefixes O, L and LL to address the per-port
            // standards; strDUTPort4 serves only for the open phase model and for writing the
            // fitted values.
            string strDUTPort2 = xxport.ToString();
            string strDUTPort4 = yyport.ToString();

            // Band 1 takes its match type from device 1 only when ChannelAccessPoint exists and
            // the band-1 reflection choice is Device_1_Match; otherwise matchToUseLRXType keeps
            // the default value from new().
            if (ChannelAccessPoint != null && ChannelAccessPoint.TrCalibrator.LRXParams.Band1ReflectionTypeToUse == MTEnum.LRXReflectionTypeUse.Device_1_Match)
            {
                matchToUseLRXType = ChannelAccessPoint.TrCalibrator.LRXParams.LRXDevice[MTEnum.LRXDevicesNum.Num1].MatchModel.MatchUseInALRM;
            }

            // These are sData index fields for band 1, and the band-2 block swaps in the
            // LL-prefixed ones. M11 is reassigned after the band selection, from L11 or L22 by
            // match type.
            int L11 = Lx;
            int L22 = Ly;
            int M11 = Lx;
            int M22 = Txx;
            int L12e = Txy;
            int L21e = Tyx;
            int M22e = Tyy;
            int M12ef = AxBx;
            int M21ef = AyBy;

            // The band-1 model values are device 1's thru length, the DUT-port open's LO value and
            // the line's LZ value. Band 2 replaces the thru length and LZ but keeps impD_Port2.
            var thruLen1 = GetCalStandardModelParam(strDevice1, "LENGTH");
            var impD_Port2 = GetCalStandardModelParam("O" + strDUTPort2, "LO");
            GetCalStandardModel(strDevice1);
            var Z0est = GetCalStandardModelParam("L" + strDUTPort2, "LZ");

            // -----------------------------
            // If using band2, change things.
            // -----------------------------
            if (band == 2)
            {
                // Band 2 uses device 3's match type under Device_1_Match and otherwise resets to
                // the default value, so a band-1 choice never carries over.
                if(ChannelAccessPoint.TrCalibrator.LRXParams.Band2ReflectionTypeToUse == MTEnum.LRXReflectionTypeUse.Device_1_Match)
                {
                    matchToUseLRXType = ChannelAccessPoint.TrCalibrator.LRXParams.LRXDevice[MTEnum.LRXDevicesNum.Num3].MatchModel.MatchUseInALRM;
                }
                else
                {
                    matchToUseLRXType = new MTEnum.LRXMatchType();
                }

                // Every index except M11 switches to its LL counterpart, so the same algebra below
                // runs on the second band's measurements.
                L11 = LLx;
                L22 = LLy;
                M22 = LLxx;
                L12e = LLxy;
                L21e = LLyx;
                M22e = LLyy;
                M12ef = LLAxBx;
                M21ef = LLAyBy;
                thruLen1 = GetCalStandardModelParam(strDevice3, "LENGTH");
                GetCalStandardModel(strDevice3);
                Z0est = GetCalStandardModelParam("LL" + strDUTPort2, "LZ");
            }

            // This is the open's LO minus half the thru length. For example, LO = 0.003 and a thru
            // of 0.002 give 0.002, which becomes the round-trip target exp(−2γ·0.002) in the grid
            // search.
            var length_to_ref_plane = impD_Port2 - (0.5 * thruLen1);
            var sum = NMathFunctions.Sum(NMathFunctions.Abs(sData[L11]));
            var sum2 = NMathFunctions.Sum(NMathFunctions.Abs(sData[L22]));
            // The match measurement comes from the L11 index when the type is Low and from L22 for
            // any other value, including the default.
            if (matchToUseLRXType == MTEnum.LRXMatchType.Low)
            {
                M11 = L11;
            }
            else
            {
                M11 = L22;
            }

            // ThruLength is class state, so the thru length chosen for this band stays set after
            // the call.
            ThruLength = thruLen1;
            // Z0 normalises the load impedance in the grid search and scales the per-point offset
            // estimates.
            var Z0 = RefImpedance;

            var zeros = (DoubleVector)new FloatVector(NPoints, 0f);
            var ones = new DoubleVector(NPoints, 1.0);
            new DoubleComplexVector(zeros, zeros);
            // Closed-form correction: with D = 1 − L21·L12·M21·M12, each corrected S-parameter is
            // (measured term − cross term) / D. Where the four-term product equals 1, D is zero
            // and that point divides by zero.
            var crossL21M21 = (DoubleComplexVector)(sData[L21e] * sData[M21ef]);
            var crossL12M12 = (DoubleComplexVector)(sData[L12e] * sData[M12ef]);
            var unity = new DoubleComplexVector(ones, zeros);
            var determinant = unity - (DoubleComplexVector)(sData[L21e] * sData[L12e] * sData[M21ef] * sData[M12ef]);
            var s11 = ((DoubleComplexVector)sData[M22] - (DoubleComplexVector)sData[L12e] * crossL21M21) / determinant;
            var s12 = ((DoubleComplexVector)sData[L12e] - (DoubleComplexVector)sData[M22] * crossL12M12) / determinant;
            var s21 = ((DoubleComplexVector)sData[L21e] - (DoubleComplexVector)sData[M22e] * crossL21M21) / determinant;
            var s22 = ((DoubleComplexVector)sData[M22e] - (DoubleComplexVector)sData[L21e] * crossL12M12) / determinant;

            // The phase model and beta come from the DUT-port open. beta[i] becomes the imaginary
            // part of the propagation constant built per point below.
            var phaseModel2 = (DoubleComplexVector)GetCalPhaseModel("O" + strDUTPort2);
            _ = (DoubleComplexVector)GetCalPhaseModel("O" + strDUTPort4);
            var beta = GetCalBetaModel("O" + strDUTPort2);
            _ = (DoubleComplexVector)sData[Ox];
            _ = (DoubleComplexVector)sData[Oy];
            new DoubleComplexMatrix(2, 2);
            new DoubleComplexMatrix(2, 2);
            new DoubleComplexMatrix(2, 2);
            new DoubleComplexMatrix(2, 2);

            DoubleComplex abcdA, abcdB, abcdC, abcdD, zShort1, zShort2, zOpen2, coefA1, coefB1, coefC1, coefA2, coefB2, coefC2, rootSum, rootProduct, root1, root2, reflect1, gamma1, reflect2, ratio1, ratio2, ratio3;
            // Per-point results are stored by frequency index, so the grid search can reuse
            // zMatch, zOpen1 and the chosen roots at the same index.
            var abcdAVec = new DoubleComplexVector(NPoints);
            var abcdBVec = new DoubleComplexVector(NPoints);
            var abcdCVec = new DoubleComplexVector(NPoints);
            var abcdDVec = new DoubleComplexVector(NPoints);
            var rootA = new DoubleComplexVector(NPoints);
            var rootB = new DoubleComplexVector(NPoints);
            var reflect = new DoubleComplexVector(NPoints);
            var zMatch = new DoubleComplexVector(NPoints);
            var zOpen1 = new DoubleComplexVector(NPoints);
            var offsetEstimate = new DoubleVector(NPoints);
            var chosenRootA = new DoubleComplexVector(NPoints);
            var chosenRootB = new DoubleComplexVector(NPoints);
            new DoubleComplex(1f, (float)0);
            DoubleComplex propagation, phase;
            double absPhase;
            // The per-point solve covers indices start to stop−1 only.
            for (var i = start; i < stop; i++)
            {
                // This is the usual S-to-ABCD conversion in normalised form. For example, a
                // perfect thru (s11 = s22 = 0, s12 = s21 = 1) gives A = D = 1 and B = C = 0, and
                // s21 = 0 divides by zero.
                abcdA = ((1.0 + s11[i]) * (1.0 - s22[i]) + s21[i] * s12[i]) / (2.0 * s21[i]);
                abcdB = ((1.0 + s11[i]) * (1.0 + s22[i]) - s21[i] * s12[i]) / (2.0 * s21[i]);
                abcdC = ((1.0 - s11[i]) * (1.0 - s22[i]) - s21[i] * s12[i]) / (2.0 * s21[i]);
                abcdD = ((1.0 - s11[i]) * (1.0 + s22[i]) + s21[i] * s12[i]) / (2.0 * s21[i]);
                abcdAVec[i] = abcdA;
                abcdBVec[i] = abcdB;
                abcdCVec[i] = abcdC;
                abcdDVec[i] = abcdD;

                // A reflection becomes a normalised impedance as z = (1 + Γ)/(1 − Γ). So Γ = 0
                // gives 1, Γ = −1 gives 0, and Γ = 1 divides by zero.
                zShort1 = (DoubleComplex)((sData[Sx][i] + 1f) / (-sData[Sx][i] + 1f));
                zShort2 = (DoubleComplex)((sData[Sy][i] + 1f) / (-sData[Sy][i] + 1f));
                zOpen1[i] = (DoubleComplex)((sData[Ox][i] + 1f) / (-sData[Ox][i] + 1f));
                zOpen2 = (DoubleComplex)((sData[Oy][i] + 1f) / (-sData[Oy][i] + 1f));
                zMatch[i] = (DoubleComplex)((sData[M11][i] + 1f) / (-sData[M11][i] + 1f));

                // The short pair and the open pair each give one linear equation coefA·sum +
                // coefB·product = coefC in the sum and product of the two unknown roots.
                coefA1 = abcdA * zShort2 - abcdB + abcdC * zShort1 * zShort2 - abcdD * zShort1;
                coefB1 = 2.0 * abcdD - 2.0 * abcdC * zShort2;
                coefC1 = 2.0 * abcdA * zShort1 * zShort2 - 2.0 * abcdB * zShort1;
                coefA2 = abcdA * zOpen2 - abcdB + abcdC * zOpen1[i] * zOpen2 - abcdD * zOpen1[i];
                coefB2 = 2.0 * abcdD - 2.0 * abcdC * zOpen2;
                coefC2 = 2.0 * abcdA * zOpen1[i] * zOpen2 - 2.0 * abcdB * zOpen1[i];
                // Cramer's rule solves the two equations for the root sum and product. If the
                // short and open equations are linearly dependent, the shared denominator is zero.
                rootSum = (coefC1 * coefB2 - coefC2 * coefB1) / (coefA1 * coefB2 - coefB1 * coefA2);
                rootProduct = (coefC2 * coefA1 - coefC1 * coefA2) / (coefA1 * coefB2 - coefB1 * coefA2);
                // The quadratic formula is applied to x² − sum·x + product = 0. For example, sum 3
                // and product 2 give root1 = 0.5·(3 + 1) = 2 and root2 = 1.
                root1 = 0.5 * (rootSum + NMathFunctions.Sqrt(rootSum * rootSum - 4.0 * rootProduct));
                root2 = 0.5 * (rootSum - NMathFunctions.Sqrt(rootSum * rootSum - 4.0 * rootProduct));
                rootA[i] = root1;
                rootB[i] = root2;

                // The trial reflection with root1 as rootA is a bilinear ratio of zMatch and
                // zOpen1 against the two roots. It is turned into gamma1 = (1 − r)/(1 + r) for the
                // phase test.
                ratio1 = (rootA[i] - zMatch[i]) / (zMatch[i] - rootB[i]);
                reflect1 = ratio1 * (zOpen1[i] - rootB[i]) / (rootA[i] - zOpen1[i]);
                gamma1 = (1.0 - reflect1) / (1.0 + reflect1);
                rootA[i] = root2;
                rootB[i] = root1;

                ratio2 = (rootA[i] - zMatch[i]) / (zMatch[i] - rootB[i]);
                reflect2 = ratio2 * (zOpen1[i] - rootB[i]) / (rootA[i] - zOpen1[i]);
                _ = (1.0 - reflect2) / (1.0 + reflect2);

                // The propagation constant has a fixed real part of 0.01 and the modelled beta.
                // gamma1 is rotated by the open phase model and by exp(−γ·thruLen1) before its
                // angle is taken.
                propagation = new DoubleComplex(0.01, beta[i]);
                phase = gamma1 * phaseModel2[i] * NMathFunctions.Exp(-propagation * thruLen1);
                phase = (DoubleComplex)NMathFunctions.Arg(phase);
                absPhase = NMathFunctions.Abs(phase);
                // An angle beyond ±π/2 puts root2 first, otherwise root1 stays first. For example,
                // an arg of −2.0 rad swaps the roots and 1.0 rad keeps them. chosenRootA and
                // chosenRootB hold the same choice for the grid search.
                if (absPhase > 1.5707963267948966)
                {
                    rootA[i] = root2;
                    rootB[i] = root1;
                    chosenRootA[i] = root2;
                    chosenRootB[i] = root1;
                }
                else
                {
                    rootA[i] = root1;
                    rootB[i] = root2;
                    chosenRootA[i] = root1;
                    chosenRootB[i] = root2;
                }
                // The reflection with the selected root order feeds offsetEstimate.
                ratio3 = (rootA[i] - zMatch[i]) / (zMatch[i] - rootB[i]);
                reflect[i] = ratio3 * (zOpen1[i] - rootB[i]) / (rootA[i] - zOpen1[i]);
                _ = (1.0 - reflect[i]) / (1.0 + reflect[i]);

                // The per-point offset is −Re·Z0/(2π·FreqAdj·Im). For example, Re = −0.1, Im =
                // 0.5, Z0 = 50 and FreqAdj = 1e10 give 5/3.1416e10 ≈ 1.59e-10. A zero Im or
                // FreqAdj divides by zero.
                offsetEstimate[i] = -NMathFunctions.Real(reflect[i]) * Z0 / (2.0 * Math.PI * FreqAdj[i] * NMathFunctions.Imag(reflect[i]));
            }

            // Here we determine Z0 (offset_z0)... 
            double numerator = 0.0;
            // This is a frequency-weighted mean over points strictly between 2e10 and 6e10 with
            // |offset| below 1e-11, weighted by Freq/1e9. For example, offsets 2e-12 at 3e10 and
            // 4e-12 at 4e10 give (30·2e-12 + 40·4e-12)/70 ≈ 3.14e-12.
            double denominator = 0.0;
            for (int ii = start; ii < stop; ++ii)
            {
                if (Freq[ii] > 2e10 && Freq[ii] < 6e10 && NMathFunctions.Abs(offsetEstimate[ii]) < 1e-11)
                {
                    numerator += Freq[ii] / 1e9;
                    denominator += offsetEstimate[ii] * Freq[ii] / 1e9;
                }
            }
            // When no point qualifies the weight sum stays zero and the division is skipped.
            if (numerator != 0)
            {
                _ = denominator / numerator;
            }

            new DoubleVector(NPoints);
            _ = NMathFunctions.Real(reflect) / NMathFunctions.Imag(reflect);

            // ===========================================================
            // Search offset, line impedance and line length for the best
            // fit of the line reflection to the reference plane.
            // ===========================================================
            double minError = 100.0;
            // The exhaustive grid has 11 impedances from 20 to 120 in steps of 10, 11 lengths from
            // 0 to 0.0004 in steps of 4e-5, and 21 offsets from −1e-11 to 1e-11 in steps of 1e-12,
            // 2541 combinations in all. If nothing scores below the starting 100, all indices stay
            // 0.
            int bestImpedanceIndex = 0;
            int bestLengthIndex = 0;
            int bestOffsetIndex = 0;
            double error = 0.0;
            double sumSquares = 0.0;
            double offsetMin = -1e-11;
            double offsetMax = 1e-11;
            int offsetSteps = 21;
            double lengthMin = 0.0;
            double lengthMax = 0.0004;
            int lengthSteps = 11;
            double impedanceMin = 20.0;
            double impedanceMax = 120.0;
            int impedanceSteps = 11;
            var offsets = new DoubleVector(offsetSteps);
            var impedances = new DoubleVector(impedanceSteps);
            var lengths = new DoubleVector(lengthSteps);
            for (int imp = 0; imp < impedanceSteps; imp++)
            {
                for (int len = 0; len < lengthSteps; len++)
                {
                    for (int off = 0; off < offsetSteps; off++)
                    {
                        // For example, off = 10 gives an offset of 0, imp = 3 gives 50 and len = 5
                        // gives 0.0002.
                        offsets[off] = offsetMin + off * (offsetMax - offsetMin) / (offsetSteps - 1);
                        impedances[imp] = impedanceMin + imp * (impedanceMax - impedanceMin) / (impedanceSteps - 1);
                        lengths[len] = lengthMin + len * (lengthMax - lengthMin) / (lengthSteps - 1);
                        sumSquares = 0.0;
                        // Only points above 5e9 within start to stop−1 are scored. If none
                        // qualify, every combination scores 0, so the first one wins and index 0
                        // is kept for all three.
                        for (int p = start; p < stop; p++)
                        {
                            if (Freq[p] > 5e9)
                            {
                                // The load is Z0 + jωτ with τ the trial offset. It is put through
                                // the lossless line formula Zl·(ZL + jZl·tanβl)/(Zl + jZL·tanβl)
                                // and divided by Z0 to give a normalised input impedance.
                                var offsetImpedance = new DoubleComplex(Z0, 2.0 * Math.PI * Freq[p] * offsets[off]);
                                double lineTan = impedances[imp] * NMathFunctions.Tan(beta[p] * lengths[len]);
                                double tanBetaL = Math.Tan(beta[p] * lengths[len]);
                                double impedanceRatio = impedances[imp] / Z0;
                                var lineNumerator = offsetImpedance + new DoubleComplex(0.0, lineTan);
                                var lineDenominator = impedances[imp] + offsetImpedance * new DoubleComplex(0.0, tanBetaL);
                                var lineInput = impedanceRatio * (lineNumerator / lineDenominator);
                                // The input reflection (z − 1)/(z + 1) is rotated by
                                // exp(+γ·thruLen1), with a near-zero real part of 1e-19. It is
                                // then converted back to an impedance that divides the match-root
                                // ratio.
                                propagation = new DoubleComplex(1e-19, beta[p]);
                                var shifted = NMathFunctions.Exp(propagation * thruLen1) * (lineInput - 1.0) / (lineInput + 1.0);
                                var shiftedImpedance = (1.0 + shifted) / (1.0 - shifted);
                                _ = 1.0 / shiftedImpedance * (rootA[p] - zMatch[p]) / (zMatch[p] - rootB[p]);
                                // The corrected line reflection uses the roots chosen by the phase
                                // test. Its deviation from exp(−2γ·length_to_ref_plane) is squared
                                // and summed per point.
                                var ratio = 1.0 / shiftedImpedance * (chosenRootA[p] - zMatch[p]) / (zMatch[p] - chosenRootB[p]);
                                var reflectLine = ratio * (zOpen1[p] - chosenRootB[p]) / (chosenRootA[p] - zOpen1[p]);
                                var gamma = (1.0 - reflectLine) / (1.0 + reflectLine);
                                double deviation = NMathFunctions.Abs(gamma - NMathFunctions.Exp(-propagation * 2.0 * length_to_ref_plane));
                                sumSquares += deviation * deviation;
                            }
                        }
                        // The score is the square root of the summed squares. The strict < keeps
                        // the earliest of equal scores, in impedance, then length, then offset
                        // order.
                        error = Math.Sqrt(sumSquares);
                        if (error < minError)
                        {
                            minError = error;
                            bestImpedanceIndex = imp;
                            bestLengthIndex = len;
                            bestOffsetIndex = off;
                        }
                    }
                }
            }

            double bestOffset = offsets[bestOffsetIndex];
            double bestImpedance = impedances[bestImpedanceIndex];
            double bestLength = lengths[bestLengthIndex];

            // Values are written only when the last frequency point exceeds 5e9: band 1 writes to
            // the L standards and band 2 to the LL standards, for both DUT ports. Any other band
            // writes nothing.
            if (Freq[NPoints - 1] > 5e9)
            {
                if (band == 1)
                {
                    SetCalStandardModelParam("L" + strDUTPort2, "SLX", bestOffset);
                    SetCalStandardModelParam("L" + strDUTPort4, "SLX", bestOffset);

                    SetCalStandardModelParam("L" + strDUTPort2, "LINEIMP", bestImpedance);
                    SetCalStandardModelParam("L" + strDUTPort4, "LINEIMP", bestImpedance);

                    SetCalStandardModelParam("L" + strDUTPort2, "LINEL", bestLength);
                    SetCalStandardModelParam("L" + strDUTPort4, "LINEL", bestLength);
                }
                else if (band == 2)
                {
                    SetCalStandardModelParam("LL" + strDUTPort2, "SLX", bestOffset);
                    SetCalStandardModelParam("LL" + strDUTPort4, "SLX", bestOffset);

                    SetCalStandardModelParam("LL" + strDUTPort2, "LINEIMP", bestImpedance);
                    SetCalStandardModelParam("LL" + strDUTPort4, "LINEIMP", bestImpedance);

                    SetCalStandardModelParam("LL" + strDUTPort2, "LINEL", bestLength);
                    SetCalStandardModelParam("LL" + strDUTPort4, "LINEL", bestLength);
                }
            }
            return;
        }

        // use for ALRM direct connect cal
        private void Perform_12TCal_ALRM_1_original(int start, int stop, int band)
        {
            // Locations of Calibrated S-Parameters.

            int L11 = L1;
            // These are band-1 sData indices, with the match reflection read from L11; band 2
            // replaces all of them with LL-prefixed indices.
            int L22 = L2;
            int M11 = T11;
            int M22 = T12;
            int L12e = T21;
            int L21e = T22;
            int M22e = AxBx;
            int M12ef = AyBy;


            // This method uses fixed standard names, Device1Line and L1 for band 1 and Device3Line
            // and LL1 for band 2. Z0est is the fallback centre for the offset search.
            var thruLen1 = GetCalStandardModelParam("Device1Line", "LENGTH");
            GetCalStandardModel("Device1Line");
            var Z0est = GetCalStandardModelParam("L1", "LZ");

            // -----------------------------
            // If using band2, change things.
            // -----------------------------
            if (band == 2)
            {
                L11 = LL1;
                L22 = LL2;
                M11 = LL11;
                M22 = LL12;
                L12e = LL21;
                L21e = LL22;
                M22e = LLAxBx;
                M12ef = LLAyBy;
                thruLen1 = GetCalStandardModelParam("Device3Line", "LENGTH");
                GetCalStandardModel("Device3Line");
                Z0est = GetCalStandardModelParam("LL1", "LZ");
            }


            ThruLength = thruLen1;
            var Z0 = RefImpedance;

            var zeros = (DoubleVector)new FloatVector(NPoints, 0f);
            var ones = new DoubleVector(NPoints, 1.0);
            new DoubleComplexVector(zeros, zeros);
            // The closed-form correction pairs the indices differently here: D = 1 −
            // L12·M22·M12·M22e, with cross terms L12·M12 and M22·M22e.
            var crossL12M12 = (DoubleComplexVector)(sData[L12e] * sData[M12ef]);
            var crossM22 = (DoubleComplexVector)(sData[M22] * sData[M22e]);
            var unity = new DoubleComplexVector(ones, zeros);
            var determinant = unity - (DoubleComplexVector)(sData[L12e] * sData[M22] * sData[M12ef] * sData[M22e]);
            var s11 = ((DoubleComplexVector)sData[M11] - (DoubleComplexVector)sData[M22] * crossL12M12) / determinant;
            var s12 = ((DoubleComplexVector)sData[M22] - (DoubleComplexVector)sData[M11] * crossM22) / determinant;
            var s21 = ((DoubleComplexVector)sData[L12e] - (DoubleComplexVector)sData[L21e] * crossL12M12) / determinant;
            var s22 = ((DoubleComplexVector)sData[L21e] - (DoubleComplexVector)sData[L12e] * crossM22) / determinant;

            // The phase model and beta come from the O1 open rather than from a DUT-port name.
            var phaseModel1 = (DoubleComplexVector)GetCalPhaseModel("O1");
            _ = (DoubleComplexVector)GetCalPhaseModel("O2");
            var beta = GetCalBetaModel("O1");
            _ = (DoubleComplexVector)sData[O1];
            _ = (DoubleComplexVector)sData[O2];
            new DoubleComplexMatrix(2, 2);
            new DoubleComplexMatrix(2, 2);
            new DoubleComplexMatrix(2, 2);
            new DoubleComplexMatrix(2, 2);
            DoubleComplex abcdA, abcdB, abcdC, abcdD, zShort1, zShort2, zOpen2, coefA1, coefB1, coefC1, coefA2, coefB2, coefC2, rootSum, rootProduct, root1, root2, reflect1, gamma1, reflect2, ratio1, ratio2, ratio3;
            var abcdAVec = new DoubleComplexVector(NPoints);
            var abcdBVec = new DoubleComplexVector(NPoints);
            var abcdCVec = new DoubleComplexVector(NPoints);
            var abcdDVec = new DoubleComplexVector(NPoints);
            var rootA = new DoubleComplexVector(NPoints);
            var rootB = new DoubleComplexVector(NPoints);
            var reflect = new DoubleComplexVector(NPoints);
            var zMatch = new DoubleComplexVector(NPoints);
            var zOpen1 = new DoubleComplexVector(NPoints);
            var offsetEstimate = new DoubleVector(NPoints);
            new DoubleComplex(1f, (float)0);
            DoubleComplex propagation, phase;
            double absPhase;
            // The per-point solve takes the same steps as the method above. The selected root
            // order is kept only in rootA and rootB, which the offset search reads.
            for (var i = start; i < stop; i++)
            {
                abcdA = ((1.0 + s11[i]) * (1.0 - s22[i]) + s21[i] * s12[i]) / (2.0 * s21[i]);
                abcdB = ((1.0 + s11[i]) * (1.0 + s22[i]) - s21[i] * s12[i]) / (2.0 * s21[i]);
                abcdC = ((1.0 - s11[i]) * (1.0 - s22[i]) - s21[i] * s12[i]) / (2.0 * s21[i]);
                abcdD = ((1.0 - s11[i]) * (1.0 + s22[i]) + s21[i] * s12[i]) / (2.0 * s21[i]);
                abcdAVec[i] = abcdA;
                abcdBVec[i] = abcdB;
                abcdCVec[i] = abcdC;
                abcdDVec[i] = abcdD;

                zShort1 = (DoubleComplex)((sData[S1][i] + 1f) / (-sData[S1][i] + 1f));
                zShort2 = (DoubleComplex)((sData[S2][i] + 1f) / (-sData[S2][i] + 1f));
                zOpen1[i] = (DoubleComplex)((sData[O1][i] + 1f) / (-sData[O1][i] + 1f));
                zOpen2 = (DoubleComplex)((sData[O2][i] + 1f) / (-sData[O2][i] + 1f));
                // The match impedance comes straight from L11, with no match-type selection.
                zMatch[i] = (DoubleComplex)((sData[L11][i] + 1f) / (-sData[L11][i] + 1f));
                _ = (DoubleComplex)((sData[L22][i] + 1f) / (-sData[L22][i] + 1f));
                coefA1 = abcdA * zShort2 - abcdB + abcdC * zShort1 * zShort2 - abcdD * zShort1;
                coefB1 = 2.0 * abcdD - 2.0 * abcdC * zShort2;
                coefC1 = 2.0 * abcdA * zShort1 * zShort2 - 2.0 * abcdB * zShort1;
                coefA2 = abcdA * zOpen2 - abcdB + abcdC * zOpen1[i] * zOpen2 - abcdD * zOpen1[i];
                coefB2 = 2.0 * abcdD - 2.0 * abcdC * zOpen2;
                coefC2 = 2.0 * abcdA * zOpen1[i] * zOpen2 - 2.0 * abcdB * zOpen1[i];
                rootSum = (coefC1 * coefB2 - coefC2 * coefB1) / (coefA1 * coefB2 - coefB1 * coefA2);
                rootProduct = (coefC2 * coefA1 - coefC1 * coefA2) / (coefA1 * coefB2 - coefB1 * coefA2);
                root1 = 0.5 * (rootSum + NMathFunctions.Sqrt(rootSum * rootSum - 4.0 * rootProduct));
                root2 = 0.5 * (rootSum - NMathFunctions.Sqrt(rootSum * rootSum - 4.0 * rootProduct));
                rootA[i] = root1;
                rootB[i] = root2;

                ratio1 = (rootA[i] - zMatch[i]) / (zMatch[i] - rootB[i]);
                reflect1 = ratio1 * (zOpen1[i] - rootB[i]) / (rootA[i] - zOpen1[i]);
                gamma1 = (1.0 - reflect1) / (1.0 + reflect1);
                rootA[i] = root2;
                rootB[i] = root1;

                ratio2 = (rootA[i] - zMatch[i]) / (zMatch[i] - rootB[i]);
                reflect2 = ratio2 * (zOpen1[i] - rootB[i]) / (rootA[i] - zOpen1[i]);
                _ = (1.0 - reflect2) / (1.0 + reflect2);
                propagation = new DoubleComplex(0.01, beta[i]);
                phase = gamma1 * phaseModel1[i] * NMathFunctions.Exp(-propagation * thruLen1);
                phase = (DoubleComplex)NMathFunctions.Arg(phase);
                absPhase = NMathFunctions.Abs(phase);
                if (absPhase > 1.5707963267948966)
                {
                    rootA[i] = root2;
                    rootB[i] = root1;
                }
                else
                {
                    rootA[i] = root1;
                    rootB[i] = root2;
                }
                ratio3 = (rootA[i] - zMatch[i]) / (zMatch[i] - rootB[i]);
                reflect[i] = ratio3 * (zOpen1[i] - rootB[i]) / (rootA[i] - zOpen1[i]);
                _ = (1.0 - reflect[i]) / (1.0 + reflect[i]);
                // The same per-point offset estimate feeds the weighted mean that centres the
                // search.
                offsetEstimate[i] = -NMathFunctions.Real(reflect[i]) * Z0 / (2.0 * Math.PI * FreqAdj[i] * NMathFunctions.Imag(reflect[i]));
            }

            // Here we determine Z0 (offset_z0)... 
            double numerator = 0.0;
            double denominator = 0.0;
            for (int ii = start; ii < stop; ++ii)
            {
                if (Freq[ii] > 2e10 && Freq[ii] < 6e10 && NMathFunctions.Abs(offsetEstimate[ii]) < 1e-11)
                {
                    numerator += Freq[ii] / 1e9;
                    denominator += offsetEstimate[ii] * Freq[ii] / 1e9;
                }
            }
            // The search centre is the frequency-weighted mean of the qualifying offsets, or the
            // line's LZ value when no point lies strictly between 2e10 and 6e10 with |offset|
            // below 1e-11.
            double offset_z0;
            if (numerator != 0)
            {
                offset_z0 = denominator / numerator;
            }
            else
            {
                offset_z0 = Z0est;
            }

            new DoubleVector(NPoints);
            _ = NMathFunctions.Real(reflect) / NMathFunctions.Imag(reflect);

            // ===========================================================
            // Search the offset giving the smallest real part of the
            // corrected line reflection.
            // ===========================================================
            double minError = 100.0;
            // The search tries 101 offsets from centre − 5e-12 to centre + 5e-12 in steps of
            // 1e-13, so step 50 is the centre itself. The strict < keeps the first step with the
            // lowest sum.
            int bestIndex = 0;
            double err = 0.0;
            int numOffsetMRefSteps = 101;
            var MRefOffset_a = new DoubleVector(numOffsetMRefSteps);
            for (int step = 0; step < numOffsetMRefSteps; step++)
            {
                MRefOffset_a[step] = -5e-12 + offset_z0 + step * 1e-13;
                err = 0;
                // Scoring runs from index 9 to the last point, independent of start and stop and
                // with no frequency threshold.
                for (int i = 9; i < NPoints; i++)
                {
                    // The normalised load 1 + jωτ/Z0 is shifted by exp(γ·thruLen1) with a real
                    // part of 0.01, and the corrected reflection is rotated by the O1 phase model.
                    // The score adds |Re| of (1 − c)/(1 + c), which is zero when that value is
                    // purely imaginary.
                    var loadImpedance = new DoubleComplex(Z0, 2.0 * Math.PI * Freq[i] * MRefOffset_a[step]);
                    loadImpedance /= Z0;
                    propagation = new DoubleComplex(0.01, beta[i]);
                    var shifted = NMathFunctions.Exp(propagation * thruLen1) * (loadImpedance - 1.0) / (loadImpedance + 1.0);
                    var shiftedImpedance = (1.0 + shifted) / (1.0 - shifted);
                    var ratio = 1.0 / shiftedImpedance * (rootA[i] - zMatch[i]) / (zMatch[i] - rootB[i]);
                    var reflectLine = ratio * (zOpen1[i] - rootB[i]) / (rootA[i] - zOpen1[i]);
                    var corrected = phaseModel1[i] * (1.0 - reflectLine) / (1.0 + reflectLine);
                    var residual = (1.0 - corrected) / (1.0 + corrected);
                    err += NMathFunctions.Abs(NMathFunctions.Real(residual));
                }
                if (err < minError)
                {
                    minError = err;
                    bestIndex = step;
                }
            }
            double mrefa = MRefOffset_a[bestIndex];

            // Only SLX is written, to L1 and L2 for band 1 or to LL1 and LL2 for band 2, with no
            // frequency check. Other band values write nothing.
            if (band == 1)
            {
                SetCalStandardModelParam("L1", "SLX", mrefa);
                SetCalStandardModelParam("L2", "SLX", mrefa);
            }
            else if (band == 2)
            {
                SetCalStandardModelParam("LL1", "SLX", mrefa);
                SetCalStandardModelParam("LL2", "SLX", mrefa);
            }
            return;
        }
    }
}
