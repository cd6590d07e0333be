/*
 * Derives the load-match terms (EPxL, EPyL) and transmission terms (ETxy, ETyx) of a two-port
 * calibration from a thru measurement, in one of three ways. The first corrects the four raw thru
 * readings and takes a square root of a determinant ratio, choosing the root's sign by the thru's
 * expected delay phase, then refines the terms in repeated passes and finishes in a second phase.
 * The second uses only the thru's length as a phase rotation, and the third uses a modelled thru.
 * Each reads raw sweep data from sData and the one-port terms (EDx, EDy, EPxS, EPyS, ETxx, ETyy)
 * from OCX, which must already be solved. Each writes per-point results back into OCX, removes
 * handled terms from notDoneTerms and adds the transmission terms it solves to doneTerms.
 */
using System;
using System.Collections.Generic;
using AC_MiddleTierPublic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    partial class CalLRX4 : BaseCal 
    {
        /// <summary>
        /// Splits the thru transmission between ETxy and ETyx using transfer-style matrices of the
        /// corrected thru and of each port's one-port terms. It then runs DJCorrection, refines
        /// EPxL, EPyL, ETxy and ETyx over one sweep plus five passes, restores any saved load
        /// matches and passes the corrected thru to doSOLRThru_Phase2.
        /// </summary>
        private void doSOLRThru
            (List<MTEnum.ErrorTerms> notDoneTerms,
            List<MTEnum.ErrorTerms> doneTerms,
            MTEnum.CalPort thisPort)
        {
            DoubleVector zeros = new FloatVector(NPoints, (float)(0.0));
            DoubleVector ones = new DoubleVector(NPoints, 1.0);
            FloatComplexVector Ox1P = new FloatComplexVector(NPoints);
            FloatComplexVector Oy1P = new FloatComplexVector(NPoints);
            DoubleComplexVector GyxGxy = (DoubleComplexVector)(sData[Ryx] * sData[AyBy]);
            DoubleComplexVector GxyGyx = (DoubleComplexVector)(sData[Rxy] * sData[AxBx]);
            DoubleComplexVector unity = new DoubleComplexVector(ones, zeros);
            // szWrk1 = 1 - Ryx*Rxy*AyBy*AxBx is the denominator shared by all four corrected
            // parameters. For example, with AyBy and AxBx zero at a point, S11A through S22A equal
            // the raw Rxx, Rxy, Ryx and Ryy there.
            DoubleComplexVector szWrk1 = (unity - (DoubleComplexVector)(sData[Ryx] * sData[Rxy] * sData[AyBy] * sData[AxBx]));
            DoubleComplexVector S11A = ((DoubleComplexVector)(sData[Rxx]) - (DoubleComplexVector)(sData[Rxy] * GyxGxy)) / szWrk1;
            DoubleComplexVector S12A = ((DoubleComplexVector)(sData[Rxy]) - (DoubleComplexVector)(sData[Rxx] * GxyGyx)) / szWrk1;
            DoubleComplexVector S21A = ((DoubleComplexVector)(sData[Ryx]) - (DoubleComplexVector)(sData[Ryy] * GyxGxy)) / szWrk1;
            DoubleComplexVector S22A = ((DoubleComplexVector)(sData[Ryy]) - (DoubleComplexVector)(sData[Ryx] * GxyGyx)) / szWrk1;
            // denS is the determinant S11A*S22A - S21A*S12A, used in the thru's transfer matrix.
            DoubleComplexVector denS = (S11A * S22A) - (S21A * S12A);

            DoubleVector Denom = new DoubleVector(NPoints, 1.0f);
            bool localMatchXdone = false;
            bool localMatchYdone = false;

            DoubleVector array1 = new DoubleVector(NPoints);
            double length = myThruLength[thisPort] / Light_Speed * 1e12;   // thru length expressed as delay in ps

            double del_ph;
            double Arcsinx;

            DoubleComplexMatrix MtxS11L = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix MtxS22L = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix npm1 = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix npm2 = new DoubleComplexMatrix(2, 2);
            DoubleComplex npz1;
            DoubleComplex npz2;
            DoubleComplex detMlarge;
            DoubleComplex detMsmall;
            DoubleComplex detMLpm1;
            DoubleComplexVector MLn = new FloatComplexVector(NPoints); // temp for Transmission phase correction

            // These flags are true while the load-match term is still listed in notDoneTerms, that
            // is, not yet solved. They decide below whether the current EPxL and EPyL are saved
            // and later restored.
            localMatchXdone = notDoneTerms.Contains(enumLMx);
            localMatchYdone = notDoneTerms.Contains(enumLMy);

            DoubleComplex tempPz;

            for (int n = 0; n < NPoints; n++)
            {
                // Every entry is divided by S21A, so a point where S21A is zero has no finite
                // matrix.
                MtxS11L[0, 0] = -(denS[n]) / S21A[n];
                MtxS11L[0, 1] = (DoubleComplex)S11A[n] / S21A[n];
                MtxS11L[1, 0] = -S22A[n] / (DoubleComplex)S21A[n];
                MtxS11L[1, 1] = unity[n] / S21A[n];

                // MtxS22L holds port x's terms in the same form. npm1 holds port y's terms with
                // the diagonal entries swapped and the off-diagonal entries swapped.
                npz1 = (DoubleComplex)((OCX[EDx][n]) * OCX[EPxS][n] - OCX[ETxx][n]);
                npz2 = (DoubleComplex)((OCX[EDy][n]) * OCX[EPyS][n] - OCX[ETyy][n]);
                MtxS22L[0, 0] = -npz1 / (DoubleComplex)OCX[ETxx][n];
                MtxS22L[0, 1] = (DoubleComplex)((OCX[EDx][n]) / OCX[ETxx][n]);
                MtxS22L[1, 0] = (DoubleComplex)(-OCX[EPxS][n] / OCX[ETxx][n]);
                MtxS22L[1, 1] = unity[n] / (DoubleComplex)OCX[ETxx][n];
                npm1[0, 0] = unity[n] / (DoubleComplex)OCX[ETyy][n];
                npm1[0, 1] = (DoubleComplex)(-OCX[EPyS][n] / OCX[ETyy][n]);
                npm1[1, 0] = (DoubleComplex)(OCX[EDy][n] / OCX[ETyy][n]);
                npm1[1, 1] = -npz2 / (DoubleComplex)OCX[ETyy][n];

                detMlarge = NMathFunctions.Determinant(MtxS11L);
                detMsmall = NMathFunctions.Determinant(MtxS22L);
                detMLpm1 = NMathFunctions.Determinant(npm1);
                // Sqrt gives the principal root first; the sign test below may replace it with the
                // negative root.
                MLn[n] = NMathFunctions.Sqrt(detMlarge * detMLpm1 / detMsmall);      // Find value as the root of the determinants

                // npz1 is the root divided by the [1,1] entry of inverse(MtxS22L)*MtxS11L*npm1;
                // its phase is what the sign test checks.
                npm2 = myMatrixInverse(MtxS22L);
                npm2 = NMathFunctions.Product(npm2, MtxS11L);
                npm2 = NMathFunctions.Product(npm2, npm1);
                npz1 = MLn[n] / npm2[1, 1];

                // Arcsinx is the expected phase in degrees, growing more negative with frequency
                // and thru delay. del_ph is its difference from npz1's phase, which is converted
                // from radians.
                Arcsinx = -(FreqAdj[n] / 1e9) * length * 0.36;
                del_ph = Arcsinx - DoubleComplex.Arg(npz1) * 180 / Math.PI;

                // If del_ph is not within 90 degrees of zero, the other root is used. For example,
                // a del_ph of 180 fails the test, so MLn becomes minus the root and npz1 turns by
                // 180 degrees.
                if (!(checkPosQuad(del_ph)))
                {
                    MLn[n] = -unity[n] * NMathFunctions.Sqrt(detMlarge * detMLpm1 / detMsmall);
                    npm2 = myMatrixInverse(MtxS22L);
                    npm2 = NMathFunctions.Product(npm2, MtxS11L);
                    npm2 = NMathFunctions.Product(npm2, npm1);
                    npz1 = MLn[n] / npm2[1, 1];
                }

                // Save values of DJ1P in the Error term array

                tempPz = MLn[n] * (DoubleComplex)OCX[ETyy][n];
                OCX[ETxy][n] = new FloatComplex(tempPz.Real, tempPz.Imag);

                // ETxy = MLn*ETyy and ETyx = ETxx/MLn, so their product stays ETxx*ETyy whichever
                // sign was chosen; the sign only moves phase between the two terms.
                tempPz = (DoubleComplex)OCX[ETxx][n] / MLn[n];
                OCX[ETyx][n] = new FloatComplex(tempPz.Real, tempPz.Imag);


                // If 11LM is already available, save off the S11L values to a temp.
                // In both cases the match is made equal to the source match so the
                // coefficients can actually be calculated.   After the correction is run,
                // the saved values are restored.
                if (localMatchXdone)
                {
                    OCX[EPxL][n] = OCX[EPxS][n];
                }
                else
                {
                    // Ox1P is filled only on this path, and the restore after the refinement runs
                    // on the same condition, so a pending EPxL keeps its refined value instead.
                    Ox1P[n] = OCX[EPxL][n];
                    OCX[EPxL][n] = OCX[EPxS][n];
                }
                // If 22LM is already available, save off the S22L values to a temp.
                // In both cases the match is made equal to the source match so the
                // coefficients can actually be calculated.   After the correction is run,
                // the saved values are restored.
                if (localMatchYdone)
                {
                    OCX[EPyL][n] = OCX[EPyS][n];
                }
                else
                {
                    // Oy1P follows the same rule for EPyL as Ox1P does for EPxL.
                    Oy1P[n] = OCX[EPyL][n];
                    OCX[EPyL][n] = OCX[EPyS][n];
                }
            }

            // The four corrected thru vectors go in under the strR keys; DJCorrection then runs
            // for this port while EPxL and EPyL hold the source-match values.
            DataIn(strR11, S11A);
            DataIn(strR12, S12A);
            DataIn(strR21, S21A);
            DataIn(strR22, S22A);

            DJCorrection(thisPort);

            // S11C to S22C are the corrected thru used for the rest of this method and passed to
            // phase 2.
            DoubleComplexVector S11C = (DoubleComplexVector)DataOut(strC11);
            DoubleComplexVector S12C = (DoubleComplexVector)DataOut(strC12);
            DoubleComplexVector S21C = (DoubleComplexVector)DataOut(strC21);
            DoubleComplexVector S22C = (DoubleComplexVector)DataOut(strC22);

            // Insert CitrsJ Code to fix the problems with adapters etc.

            DoubleComplexVector delS = new DoubleComplexVector(NPoints);
            DoubleComplexVector tRatio = new DoubleComplexVector(NPoints);
            DoubleComplexVector MLprod = new DoubleComplexVector(NPoints);
            DoubleComplexVector vt = new DoubleComplexVector(NPoints);
            DoubleComplexVector T_DJ1L = new DoubleComplexVector(NPoints);
            DoubleComplex n1, n2, n3, n4;

            // This first sweep fixes delS, vt and T_DJ1L for each point; the passes below reuse
            // them unchanged. It also makes a first estimate of EPyL and EPxL.
            for (int i = 0; i < NPoints; i++)
            {
                n1 = (DoubleComplex)(sData[Rxx][i] - OCX[EDx][i]);
                n2 = (DoubleComplex)(sData[Ryy][i] - OCX[EDy][i]);

                n3 = unity[i] + n1 * (DoubleComplex)OCX[EPxS][i] / (DoubleComplex)OCX[ETxx][i];
                n4 = unity[i] + n2 * (DoubleComplex)OCX[EPyS][i] / (DoubleComplex)OCX[ETyy][i];

                delS[i] = n3 * n4;
                // tRatio is the raw transmission product Ryx*Rxy divided by the product of the
                // current transmission terms ETxy*ETyx.
                tRatio[i] = (DoubleComplex)(sData[Ryx][i] * sData[Rxy][i] / (OCX[ETxy][i] * OCX[ETyx][i]));
                vt[i] = n1 * n4 / (DoubleComplex)OCX[ETxx][i];

                T_DJ1L[i] = n2 * n3 / (DoubleComplex)OCX[ETyy][i];
                // EPyL is solved first, EPxL is solved from that new EPyL, and EPyL is solved
                // again from the new EPxL. Each line reads the value just written, so reordering
                // them changes the result.
                n1 = (vt[i] - S11C[i] * delS[i]);
                n2 = (T_DJ1L[i] - S22C[i] * delS[i]);
                n3 = tRatio[i] * (unity[i] + S11C[i] * (DoubleComplex)OCX[EPxL][i]);
                tempPz = n1 / n3;
                OCX[EPyL][i] = new FloatComplex(tempPz.Real, tempPz.Imag);
                n4 = tRatio[i] * (unity[i] + S22C[i] * (DoubleComplex)OCX[EPyL][i]);
                tempPz = n2 / n4;
                OCX[EPxL][i] = new FloatComplex(tempPz.Real, tempPz.Imag);
                n3 = tRatio[i] * (unity[i] + S11C[i] * (DoubleComplex)OCX[EPxL][i]);
                tempPz = n1 / n3;
                OCX[EPyL][i] = new FloatComplex(tempPz.Real, tempPz.Imag);
            }

            DoubleComplexVector MLyp = new DoubleComplexVector(NPoints);
            DoubleComplexVector S21Cn = new DoubleComplexVector(NPoints);
            DoubleComplexVector MLxp = new DoubleComplexVector(NPoints);
            DoubleComplexVector S12Cn = new DoubleComplexVector(NPoints);
            DoubleComplex n5;

            // Using these load matches, MLyp and MLxp are new estimates of ETyx and ETxy. Each is
            // the raw Ryx or Rxy times its port factor with the load match taken out, over S21C or
            // S12C times n5.
            for (int i = 0; i < NPoints; i++)
            {
                n1 = (DoubleComplex)(sData[Rxx][i] - OCX[EDx][i]);
                n2 = (DoubleComplex)(sData[Ryy][i] - OCX[EDy][i]);

                n3 = unity[i] + n1 * (DoubleComplex)OCX[EPxS][i] / (DoubleComplex)OCX[ETxx][i];
                n4 = unity[i] + n2 * (DoubleComplex)OCX[EPyS][i] / (DoubleComplex)OCX[ETyy][i];

                MLprod[i] = (DoubleComplex)(sData[Ryx][i] * sData[Rxy][i] * OCX[EPyL][i] * OCX[EPxL][i]
                    / (OCX[ETxy][i] * OCX[ETyx][i]));

                // n5 is the product of the two ports' source-match factors minus MLprod, the loop
                // product through both load matches.
                n5 = n3 * n4 - MLprod[i];

                n3 = unity[i] + n1 * (DoubleComplex)(OCX[EPxS][i] - OCX[EPxL][i]) / (DoubleComplex)OCX[ETxx][i];
                n4 = unity[i] + n2 * (DoubleComplex)(OCX[EPyS][i] - OCX[EPyL][i]) / (DoubleComplex)OCX[ETyy][i];

                MLyp[i] = (DoubleComplex)(sData[Ryx][i]) * n4 / (S21C[i] * n5);
                MLxp[i] = (DoubleComplex)(sData[Rxy][i]) * n3 / (S12C[i] * n5);
            }

            // Five fixed passes run with no convergence test. Each pass reloads ETyx and ETxy from
            // MLyp and MLxp, which this loop never updates, so only EPxL and EPyL carry over
            // between passes. The ETyx and ETxy written at the end of the fifth pass are the ones
            // kept.
            for (int pz = 0; pz < 5; pz++)
            {
                // Second iteration of Code in CitrsJ Code to fix the problems with adapters etc.

                for (int i = 0; i < NPoints; i++)
                {
                    OCX[ETyx][i] = new FloatComplex(MLyp[i].Real, MLyp[i].Imag);
                    OCX[ETxy][i] = new FloatComplex(MLxp[i].Real, MLxp[i].Imag);

                    tRatio[i] = (DoubleComplex)(sData[Ryx][i] * sData[Rxy][i] / (OCX[ETxy][i] * OCX[ETyx][i]));

                    n1 = (vt[i] - S11C[i] * delS[i]);
                    n2 = (T_DJ1L[i] - S22C[i] * delS[i]);
                    n3 = tRatio[i] * (unity[i] + S11C[i] * (DoubleComplex)OCX[EPxL][i]);
                    tempPz = n1 / n3;
                    OCX[EPyL][i] = new FloatComplex(tempPz.Real, tempPz.Imag);
                    n4 = tRatio[i] * (unity[i] + S22C[i] * (DoubleComplex)OCX[EPyL][i]);
                    tempPz = n2 / n4;
                    OCX[EPxL][i] = new FloatComplex(tempPz.Real, tempPz.Imag);
                    n3 = tRatio[i] * (unity[i] + S11C[i] * (DoubleComplex)OCX[EPxL][i]);
                    tempPz = n1 / n3;
                    OCX[EPyL][i] = new FloatComplex(tempPz.Real, tempPz.Imag);

                    // n1 and n2 are recomputed because the match sweep above reused those names
                    // for other values.
                    n1 = (DoubleComplex)(sData[Rxx][i] - OCX[EDx][i]);
                    n2 = (DoubleComplex)(sData[Ryy][i] - OCX[EDy][i]);

                    n3 = unity[i] + n1 * (DoubleComplex)OCX[EPxS][i] / (DoubleComplex)OCX[ETxx][i];
                    n4 = unity[i] + n2 * (DoubleComplex)OCX[EPyS][i] / (DoubleComplex)OCX[ETyy][i];

                    MLprod[i] = (DoubleComplex)(sData[Ryx][i] * sData[Rxy][i] * OCX[EPyL][i] * OCX[EPxL][i]
                        / (OCX[ETxy][i] * OCX[ETyx][i]));

                    n5 = n3 * n4 - MLprod[i];

                    n3 = unity[i] + n1 * (DoubleComplex)(OCX[EPxS][i] - OCX[EPxL][i]) / (DoubleComplex)OCX[ETxx][i];
                    n4 = unity[i] + n2 * (DoubleComplex)(OCX[EPyS][i] - OCX[EPyL][i]) / (DoubleComplex)OCX[ETyy][i];

                    tempPz = (DoubleComplex)(sData[Ryx][i]) * n4 / (S21C[i] * n5);
                    OCX[ETyx][i] = new FloatComplex(tempPz.Real, tempPz.Imag);

                    tempPz = (DoubleComplex)(sData[Rxy][i]) * n3 / (S12C[i] * n5);
                    OCX[ETxy][i] = new FloatComplex(tempPz.Real, tempPz.Imag);
                }
            }

            // End CitrsJ Code to fix the problems with adapters etc.

            if (!localMatchXdone)
            {
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[EPxL][i] = Ox1P[i];
                }
            }

            if (!localMatchYdone)
            {
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[EPyL][i] = Oy1P[i];
                }
            }

            // Phase 2 receives the corrected thru, not the raw readings.
            doSOLRThru_Phase2(notDoneTerms, doneTerms, thisPort, S11C, S12C, S21C, S22C);
   
        }

        /// <summary>
        /// Returns true when del_ph lies within 90 degrees of zero modulo 360. C# % keeps the
        /// dividend's sign, so negative inputs are shifted by 360: -30 gives 330 and passes, -100
        /// gives 260 and fails, and 450 gives 90 and passes.
        /// </summary>
        private bool checkPosQuad(double del_ph)
        {
            // This block of code checks phase between 0 to 90 and 270 to 360.
            bool Passfail = false;

            if (del_ph < 0.0)
            {
                if (((del_ph % 360.0) + 360.0) <= 90.0)
                {
                    Passfail = true;
                }

                if (((del_ph % 360.0) + 360.0) >= 270.0)
                {
                    Passfail = true;
                }
            }
            else
            {
                if ((del_ph % 360.0) <= 90.0)
                {
                    Passfail = true;
                }

                if ((del_ph % 360.0) >= 270.0)
                {
                    Passfail = true;
                }
            }
            return Passfail;
        }

        /// <summary>
        /// For each load match still in notDoneTerms, corrects a reflection reading (Tyy for EPxL,
        /// Txx for EPyL) with DJ1PCorrection and removes the corrected thru from it. It then
        /// recomputes each transmission term still pending from the corrected thru and the raw
        /// transmission readings.
        /// </summary>
        private void doSOLRThru_Phase2
            (List<MTEnum.ErrorTerms> notDoneTerms,
            List<MTEnum.ErrorTerms> doneTerms,
            MTEnum.CalPort thisPort,
            DoubleComplexVector S11C,
            DoubleComplexVector S12C,
            DoubleComplexVector S21C,
            DoubleComplexVector S22C)
        {

            bool localRun = false;
            DoubleComplexVector temp1 = new DoubleComplexVector(NPoints);
            DoubleComplexVector temp2 = new DoubleComplexVector(NPoints);
            DoubleComplexVector OY1L = new DoubleComplexVector(NPoints);
            DoubleComplexVector OX1L = new DoubleComplexVector(NPoints);
            DoubleComplexVector QX1L = new DoubleComplexVector(NPoints);
            DoubleComplexVector QY1L = new DoubleComplexVector(NPoints);
            DoubleComplexVector delS = new DoubleComplexVector(NPoints);
            DoubleComplexVector S21L = new DoubleComplexVector(NPoints);
            DoubleComplexVector S12L = new DoubleComplexVector(NPoints);

            localRun = notDoneTerms.Contains(enumLMx);

            if (localRun)
            {
                DataIn(strR22, sData[Tyy]);
                DJ1PCorrection(yyport, thisPort);

                // temp1 is the corrected Tyy reading, read back under strC22.
                temp1 = (DoubleComplexVector)DataOut(strC22);

                // This inverts Gin = S22C + S12C*S21C*G/(1 - S11C*G) for G, with Gin = temp1,
                // giving G = (Gin - S22C)/(S12C*S21C + S11C*(Gin - S22C)). Where Gin equals S22C,
                // the result is zero.
                temp2 = temp1 - S22C;
                delS = S12C * S21C + S11C * (temp1 - S22C);
                OY1L = temp2 / delS;

                for (int i = 0; i < NPoints; i++)
                {
                    OCX[EPxL][i] = new FloatComplex(OY1L[i].Real, OY1L[i].Imag);
                }

                // Only notDoneTerms changes; load-match terms are never added to doneTerms here.
                notDoneTerms.Remove(enumLMx);
            }

            localRun = notDoneTerms.Contains(enumLMy);

            if (localRun)
            {
                DataIn(strR11, sData[Txx]);
                DJ1PCorrection(xxport, thisPort);

                temp1 = (DoubleComplexVector)DataOut(strC11);
                temp2 = temp1 - S11C;
                // This is the same inversion with the ports swapped, using the corrected Txx
                // reading.
                delS = S12C * S21C + S22C * (temp1 - S11C);

                OX1L = temp2 / delS;

                for (int i = 0; i < NPoints; i++)
                {
                    OCX[EPyL][i] = new FloatComplex(OX1L[i].Real, OX1L[i].Imag);
                }

                notDoneTerms.Remove(enumLMy);
            }

            // delS is now the corrected thru's determinant, shared by both transmission formulas
            // below.
            delS = S11C * S22C - S12C * S21C;

            // QX1L = -S21C*Tyx*ETxx / ((Txx - EDx)*(delS*EPxS - S11C) + delS*ETxx). It uses EPxS,
            // not the load matches just written.
            temp2 = -S21C * (DoubleComplexVector)sData[Tyx] * (DoubleComplexVector)OCX[ETxx];
            temp1 = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);
            QY1L = delS * (DoubleComplexVector)(OCX[EPxS]) - S11C;
            S12L = delS * (DoubleComplexVector)(OCX[ETxx]);
            QX1L = (temp2) / (temp1 * (QY1L) + S12L);

            localRun = notDoneTerms.Contains(enumyx);

            // The ETyx written by doSOLRThru is replaced only while enumyx is still pending.
            if (localRun)
            {
                for (int i = 0; i < NPoints; i++)
                {
                    // Indirectly set the values for ETyx
                    OCX[ETyx][i] = new FloatComplex(QX1L[i].Real, QX1L[i].Imag);
                }
                notDoneTerms.Remove(enumyx);
                doneTerms.Add(enumyx);
            }

            // This mirrors the ETyx formula with x and y swapped, giving ETxy.
            temp2 = -S12C * (DoubleComplexVector)sData[Txy] * (DoubleComplexVector)OCX[ETyy];
            temp1 = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);
            QY1L = delS * (DoubleComplexVector)(OCX[EPyS]) - S22C;
            S21L = delS * (DoubleComplexVector)(OCX[ETyy]);
            QX1L = (temp2) / (temp1 * (QY1L) + S21L);

            localRun = notDoneTerms.Contains(enumxy);

            if (localRun)
            {
                for (int i = 0; i < NPoints; i++)
                {
                    // Indirectly set the values for ETxy
                    OCX[ETxy][i] = new FloatComplex(QX1L[i].Real, QX1L[i].Imag);
                }
                notDoneTerms.Remove(enumxy);
                doneTerms.Add(enumxy);
            }


        }

        /// <summary>
        /// Uses only the thru's length. Each load match is the other port's one-port-corrected thru
        /// reflection rotated by exp(j*2*theta). Each transmission term is the raw transmission
        /// rotated by exp(j*theta) and scaled by the match-loop factor. Theta is TwoPidC times thru
        /// length times FreqAdj at each point.
        /// </summary>
        private void doSOLTThru
            (List<MTEnum.ErrorTerms> notDoneTerms,
            List<MTEnum.ErrorTerms> doneTerms,
            MTEnum.CalPort thisPort)
        {
            DoubleVector zeros = new DoubleVector(NPoints, 0.0);

            DoubleComplexVector S21Sy = new DoubleComplexVector(NPoints);
            DoubleComplexVector psyL = new DoubleComplexVector(NPoints);
            DoubleComplexVector psxL = new DoubleComplexVector(NPoints);
            DoubleVector PbyR_1 = new DoubleVector(NPoints);

            bool localRun = false;
            // PbyR_1 is theta per point; it is doubled and then negated in place, so the three
            // exponentials are exp(j*theta), exp(j*2*theta) and exp(-j*2*theta). At a point where
            // theta is pi/2, they are j, -1 and -1, so the load match is minus psyL.
            PbyR_1 = TwoPidC * myThruLength[thisPort] * FreqAdj;

            DoubleComplexVector ej1_delg12_P1 = new DoubleComplexVector(zeros, PbyR_1);
            DoubleComplexVector ej1_delg12_P1_2 = NMathFunctions.Exp(ej1_delg12_P1);

            PbyR_1 = 2.0 * PbyR_1;

            DoubleComplexVector ej1_delg12_2P1 = new DoubleComplexVector(zeros, PbyR_1);
            DoubleComplexVector ej1_delg12_2P1_2 = NMathFunctions.Exp(ej1_delg12_2P1);

            PbyR_1 = -PbyR_1;

            DoubleComplexVector ej1_delg12_N2P1 = new DoubleComplexVector(zeros, PbyR_1);
            DoubleComplexVector ej1_delg12_N2P1_2 = NMathFunctions.Exp(ej1_delg12_N2P1);

            // This inverts the one-port model m = ED + ET*G/(1 - ES*G) with port y's EDy, ETyy and
            // EPyS: G = (m - EDy)/(ETyy + EPyS*(m - EDy)). When Tyy equals EDy, G is zero.
            S21Sy = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);
            psyL = S21Sy / ((DoubleComplexVector)OCX[ETyy] + ((DoubleComplexVector)OCX[EPyS] * S21Sy));

            psxL = ej1_delg12_2P1_2 * psyL;

            localRun = notDoneTerms.Contains(enumLMx);

            if (localRun)
            {
                // Indirectly set the values for EPxL
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[EPxL][i] = new FloatComplex(psxL[i].Real, psxL[i].Imag);
                }

                // Clear this done so we can do XY.
                notDoneTerms.Remove(enumLMx);
            }

            // The same inversion with port x's terms gives the value for EPyL.
            S21Sy = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);
            psyL = S21Sy / ((DoubleComplexVector)OCX[ETxx] + ((DoubleComplexVector)OCX[EPxS] * S21Sy));

            psxL = ej1_delg12_2P1_2 * psyL;

            localRun = notDoneTerms.Contains(enumLMy);

            if (localRun)
            {
                // Indirectly set the values for EPyL
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[EPyL][i] = new FloatComplex(psxL[i].Real, psxL[i].Imag);
                }

                // Clear this done so we can do YX.
                notDoneTerms.Remove(enumLMy);
            }

            // EPyL is read after it may have been set just above, so ETyx uses the new value when
            // enumLMy was pending and the earlier OCX value otherwise. Then ETyx =
            // exp(j*theta)*Tyx*(1 - EPxS*EPyL*exp(-j*2*theta)).
            S21Sy = (DoubleComplexVector)(OCX[EPxS] * OCX[EPyL]);
            psyL = ej1_delg12_P1_2 * (DoubleComplexVector)sData[Tyx];
            psxL = psyL * ((DoubleComplex)1.0 - (S21Sy * ej1_delg12_N2P1_2));

            localRun = notDoneTerms.Contains(enumyx);

            if (localRun)
            {
                for (int i = 0; i < NPoints; i++)
                {
                    // Indirectly set the values for ETyx
                    OCX[ETyx][i] = new FloatComplex(psxL[i].Real, psxL[i].Imag);
                }

                // Clear this done so we can do XY.
                notDoneTerms.Remove(enumyx);

                // Mark YX so we can check validity of other errors based off this
                doneTerms.Add(enumyx);
            }


            // This mirrors the ETyx step with EPxL and EPyS and the Txy reading.
            S21Sy = (DoubleComplexVector)(OCX[EPxL] * OCX[EPyS]);
            psyL = ej1_delg12_P1_2 * (DoubleComplexVector)sData[Txy];
            psxL = psyL * ((DoubleComplex)1.0 - (S21Sy * ej1_delg12_N2P1_2));

            localRun = notDoneTerms.Contains(enumxy);

            if (localRun)
            {
                for (int i = 0; i < NPoints; i++)
                {
                    // Indirectly set the values for ETxy
                    OCX[ETxy][i] = new FloatComplex(psxL[i].Real, psxL[i].Imag);
                }

                // Clear this done.
                notDoneTerms.Remove(enumxy);

                // Mark XY so we can check validity of other errors based off this
                doneTerms.Add(enumxy);
            }

        }

        /// <summary>
        /// Solves the terms from a modelled thru. temp1 and temp4 come from identical
        /// GetCalStandardModel_S11 calls and temp2 and temp3 from identical GetCalStandardModel
        /// calls, and temp9 = temp1*temp4 - temp3*temp2. Each result is written only while its term
        /// is still in notDoneTerms.
        /// </summary>
        private void doComplexModelThru
            (List<MTEnum.ErrorTerms> notDoneTerms,
            List<MTEnum.ErrorTerms> doneTerms)

        {
            DoubleComplexVector temp1 = (DoubleComplexVector)GetCalStandardModel_S11(strPort);
            DoubleComplexVector temp2 = (DoubleComplexVector)GetCalStandardModel(strPort);
            DoubleComplexVector temp3 = (DoubleComplexVector)GetCalStandardModel(strPort);
            DoubleComplexVector temp4 = (DoubleComplexVector)GetCalStandardModel_S11(strPort);
            DoubleComplexVector temp5 = new DoubleComplexVector(NPoints);
            DoubleComplexVector temp6 = new DoubleComplexVector(NPoints);
            DoubleComplexVector temp7 = new DoubleComplexVector(NPoints);
            DoubleComplexVector temp8 = new DoubleComplexVector(NPoints);
            DoubleComplexVector temp9 = new DoubleComplexVector(NPoints);

            DoubleVector denom = new DoubleVector(NPoints);
            bool localRun = false;

            temp9 = (temp1 * temp4) - (temp3 * temp2);

            temp5 = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);

            // temp5 is the Tyy reading minus EDy. EPxL = (temp5*(temp4*EPyS - 1) + temp4*ETyy) /
            // (temp5*(temp9*EPyS - temp1) + temp9*ETyy).
            temp6 = ((temp5 * ((temp4 * (DoubleComplexVector)OCX[EPyS]) - 1.0)) + (temp4 * (DoubleComplexVector)OCX[ETyy]));
            temp7 = ((temp5 * ((temp9 * (DoubleComplexVector)OCX[EPyS]) - temp1)) + (temp9 * (DoubleComplexVector)OCX[ETyy]));

            temp8 = temp6 / temp7;

            localRun = notDoneTerms.Contains(enumLMx);

            if (localRun)
            {
                // Indirectly set the values for EPxL
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[EPxL][i] = new FloatComplex(temp8[i].Real, temp8[i].Imag);
                }

                // Clear this done so we can do XY.
                notDoneTerms.Remove(enumLMx);
            }

            // ETxy shares port y's denominator temp7, so it must be computed before temp7 is
            // reassigned for port x below.
            temp6 = -temp3 * (DoubleComplexVector)sData[Txy] * ((DoubleComplexVector)OCX[ETyy]);
            temp8 = temp6 / temp7;

            localRun = notDoneTerms.Contains(enumxy);

            if (localRun)
            {
                for (int i = 0; i < NPoints; i++)
                {
                    // Indirectly set the values for ETxy
                    OCX[ETxy][i] = new FloatComplex(temp8[i].Real, temp8[i].Imag);
                }

                // Clear this done.
                notDoneTerms.Remove(enumxy);

                // Mark XY so we can check validity of other errors based off this
                doneTerms.Add(enumxy);
            }



            // Port x repeats the steps with temp1 and temp4 swapped and EDx, EPxS, ETxx in place
            // of port y's terms; ETyx below divides by this new temp7.
            temp5 = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);

            temp6 = ((temp5 * ((temp1 * ((DoubleComplexVector)OCX[EPxS])) - 1.0)) + (temp1 * ((DoubleComplexVector)OCX[ETxx])));
            temp7 = ((temp5 * ((temp9 * ((DoubleComplexVector)OCX[EPxS])) - temp4)) + (temp9 * ((DoubleComplexVector)OCX[ETxx])));

            temp8 = temp6 / temp7;

            localRun = notDoneTerms.Contains(enumLMy);

            if (localRun)
            {
                // Indirectly set the values for EPyL
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[EPyL][i] = new FloatComplex(temp8[i].Real, temp8[i].Imag);
                }

                // Clear this done so we can do YX.
                notDoneTerms.Remove(enumLMy);
            }

            temp6 = -temp2 * (DoubleComplexVector)sData[Tyx] * ((DoubleComplexVector)OCX[ETxx]);
            temp8 = temp6 / temp7;

            localRun = notDoneTerms.Contains(enumyx);

            if (localRun)
            {
                for (int i = 0; i < NPoints; i++)
                {
                    // Indirectly set the values for ETyx
                    OCX[ETyx][i] = new FloatComplex(temp8[i].Real, temp8[i].Imag);
                }

                // Clear this done so we can do YX.
                notDoneTerms.Remove(enumyx);

                // Mark YX so we can check validity of other errors based off this
                doneTerms.Add(enumyx);
            }

        }
    }
}
