/*
 * Computes per-frequency error terms for a multiport calibration and stores them as
 * single-precision vectors in the shared OCX table, indexed by integer slot fields.
 * PerformCal_Part_1_old and PerformCal_Part_2_old take each port pair from the calibrator's
 * CalLists keys and store it in CalPort. They run an ALRM routine over the full frequency range,
 * optionally repeat it from a breakpoint index as band 2, and copy isolation data into OCX through
 * PerformIsolationQuad. Perform_12TCal_LRM reads raw measurements from sData by index fields and
 * solves each frequency point's error box. init_Quad_Isol must run before its slot and name fields
 * are read.
 */
using System;
using System.Collections.Generic;


using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    partial class CalLRX4 : BaseCal {

        /// <summary>
        /// Copies the two isolation vectors for the current pair from DataOut into OCX, narrowing
        /// each complex double to FloatComplex. All NPoints entries are written whatever the band,
        /// so both DataOut vectors need at least NPoints elements.
        /// </summary>
        protected void PerformIsolationQuad(MTEnum.CalPort mPort)
        {
            // Sets EXxy, EXyx, strX12 and strX21; the reads below depend on it running first.
            init_Quad_Isol(mPort);
            DoubleComplexVector X21 = (DoubleComplexVector)DataOut(strX21);
            DoubleComplexVector X12 = (DoubleComplexVector)DataOut(strX12);

            for (int i = 0; i < NPoints; ++i)
            {
                OCX[EXyx][i] = new FloatComplex(X21[i].Real, X21[i].Imag);
                OCX[EXxy][i] = new FloatComplex(X12[i].Real, X12[i].Imag);
            }
        }

        /// <summary>
        /// Maps a port pair to two OCX slots and two DataOut names. In each shown branch the name
        /// digits follow the pair letters, with A to D as 1 to 4, so ACnB gives "X13" and "X31".
        /// Any other CalPort value leaves all four fields as the previous call set them.
        /// </summary>
        private void init_Quad_Isol(MTEnum.CalPort thisPort)
        {
            if (thisPort == MTEnum.CalPort.ABnC)
            {
                EXxy = 11;
                EXyx = 5;
                strX12 = "X12";
                strX21 = "X21";
            }
            else if (thisPort == MTEnum.CalPort.ACnB)
            {
                EXxy = 22;
                EXyx = 20;
                strX12 = "X13";
                strX21 = "X31";
            }
            else if (thisPort == MTEnum.CalPort.ADnB)
            {
                EXxy = 34;
                EXyx = 37;
                strX12 = "X14";
                strX21 = "X41";
            }
            else if (thisPort == MTEnum.CalPort.BCnA)
            {
                EXxy = 23;
                EXyx = 21;
                strX12 = "X23";
                strX21 = "X32";
            }
            else if (thisPort == MTEnum.CalPort.BDnA)
            {
                EXxy = 35;
                EXyx = 38;
                strX12 = "X24";
                strX21 = "X42";
            }
            else if (thisPort == MTEnum.CalPort.CDnA)
            {
                EXxy = 36;
                EXyx = 39;
                strX12 = "X34";
                strX21 = "X43";
            }
        }

        /// <summary>
        /// Loads the port lists, forces ALRM, prepares indices and frequencies, then for LRX or TRX
        /// error models processes every listed pair. Other error models do nothing after
        /// AdjustFreqNow.
        /// </summary>
        public void PerformCal_Part_1_old()
        {
            // With no ChannelAccessPoint, myCalTypes keeps whatever it already held.
            if (ChannelAccessPoint != null)
            {
                myCalTypes = this.ChannelAccessPoint.TrCalibrator.CalLists;
            }

            // Because calMethod is set here, the test at the start of the LRX/TRX case always
            // passes in this method.
            calMethod = MTEnum.CalMethod.ALRM;            
            int a = 0;
            init_Quad(CalPort);
            AdjustFreqNow();
            double bp = BreakPoint;
            switch (ErrorModel)
            {
                case MTEnum.CalType.LRX:
                case MTEnum.CalType.TRX:

                    if (calMethod == MTEnum.CalMethod.ALRM)
                    {
                        myCalPorts = new List<MTEnum.CalPort>(myCalTypes.Keys);
                    }
                    for (int i = 0; i < myCalPorts.Count; ++i)
                    {
                        // CalPort is shared state, and PerformIsolationQuad reads it as the pair
                        // to copy. After the loop it still holds the last pair.
                        CalPort = myCalPorts[i];

                        Perform_12TCal_ALRM_1(0, NPoints, 1);

                        PerformIsolationQuad(CalPort);
                        // Drops the pair just processed from myThruPorts.
                        myThruPorts.Remove(CalPort);

                    }
                    // Reads the fixed names X21 and X12 into slots 5 and 11, the same slots
                    // init_Quad_Isol assigns for ABnC, whatever pair was processed last.
                    PerformIsolation();
                    // A breakpoint of zero or less means a single band. Otherwise band 2 runs from
                    // findFreqIndex(bp) up to NPoints. It runs once, after the loop, and only when
                    // calMethod2 is also ALRM.
                    if (bp > 0)
                    {
                        a = findFreqIndex(bp);
                        if (calMethod2 == MTEnum.CalMethod.ALRM)
                        {
                            Perform_12TCal_ALRM_1(a, NPoints, 2);
                        }

                    }
                    break;
            }


        }
        /// <summary>
        /// Runs the stage-2 ALRM pass for each pair. calMethod is not set here, so pairs are
        /// processed only if it already holds ALRM.
        /// </summary>
        public void PerformCal_Part_2_old()
        {
            if (ChannelAccessPoint != null)
            {
                myCalTypes = this.ChannelAccessPoint.TrCalibrator.CalLists;
            }
            int a = 0;
            AdjustFreqNow();
            double bp = BreakPoint;
            switch (ErrorModel)
            {
                case MTEnum.CalType.LRX:
                case MTEnum.CalType.TRX:
                    {
                        if (calMethod == MTEnum.CalMethod.ALRM)
                        {
                            myCalPorts = new List<MTEnum.CalPort>(myCalTypes.Keys);
                            for (int i = 0; i < myCalPorts.Count; ++i)
                            {
                                CalPort = myCalPorts[i];
                                Perform_12TCal_ALRM_2(0, NPoints, 1);
                                PerformIsolationQuad(CalPort);
                                // Unlike part 1, the band-2 pass runs inside the loop, once for
                                // each pair.
                                if (bp > 0)
                                {
                                    a = findFreqIndex(bp);
                                    if (calMethod2 == MTEnum.CalMethod.ALRM)
                                    {
                                        Perform_12TCal_ALRM_2(a, NPoints, 2);
                                    }

                                }
                            }
                        }
                    }
                    break;
            }

            // Runs after every pair is done, and also when the error model matched no case.
            copyOCXtoMT();

        }

        /// <summary>
        /// Uses fixed names and slots, independent of CalPort and of init_Quad_Isol.
        /// </summary>
        protected void PerformIsolation()
        {
            DoubleComplexVector X21 = (DoubleComplexVector)DataOut("X21");
            DoubleComplexVector X12 = (DoubleComplexVector)DataOut("X12");

            for (int i = 0; i < NPoints; ++i)
            {
                OCX[5][i] = new FloatComplex(X21[i].Real, X21[i].Imag);
                OCX[11][i] = new FloatComplex(X12[i].Real, X12[i].Imag);
            }
        }


        /// <summary>
        /// Solves the error box of one port pair for indices start up to stop minus one. band 2
        /// switches every measurement index, the line standard (strDevice3 instead of strDevice1)
        /// and the short/open choice to their second-band fields.
        /// </summary>
        protected virtual void Perform_12TCal_LRM(int start, int stop, int band)
        {
            String xx = xxport.ToString();
            String yy = yyport.ToString();
            int L1 = Lx;
            int L2 = Ly;
            int T11 = Txx;
            int T12 = Txy;
            int T21 = Tyx;
            int T22 = Tyy;
            int Ax1Bx2 = AxBx;
            int Ay1By2 = AyBy;
            // LENGTH scales the propagation factor exp(-(0.01 + jβ)·length) used below to pick the
            // sign of Z.
            double normLen = GetCalStandardModelParam(strDevice1, "LENGTH");
            bool shortFlag = UseShort;
            FloatComplexVector epsComplex = GetCalStandardModel(strDevice1);
                        
            if (band == 2)
            {
                L1 = LLx;
                L2 = LLy;
                T11 = LLxx;
                T12 = LLxy;
                T21 = LLyx;
                T22 = LLyy;
                Ax1Bx2 = LLAxBx;
                Ay1By2 = LLAyBy;
                normLen = GetCalStandardModelParam(strDevice3, "LENGTH");
                shortFlag = UseShort2;
                epsComplex = GetCalStandardModel(strDevice3);
            }
            
            // A value of 1, set only for USE_BALANCED, leaves the stored terms unrotated. A value
            // of 0 rotates them by exponentials of the standard model.
            double xfrRefPlane = 1;
            if (RefPlane == MTEnum.LRXRefPlaneLocation.USE_BALANCED)
            {
                xfrRefPlane = 1;
            }
            else
            {
                xfrRefPlane = 0;
            }
            
            #region Setup

            // D is all zeros, so IsoComplex is zero at every point and the isolation entries of TE
            // and TDE vanish.
            DoubleVector D = (DoubleVector)new FloatVector(NPoints, 0.0f);
            DoubleVector One = new DoubleVector(NPoints, 1);

            DoubleComplexVector IsoComplex = new DoubleComplexVector(D, D);

            // The products and delT correct the thru terms for the AxBx and AyBy measurements. If
            // those are zero, delT is 1 and the primed terms reduce to swapped raw values: T21pp
            // is sData[T11], T12pp is sData[T12], T22pp is sData[T21] and T11pp is sData[T22].
            DoubleComplexVector S12S21 = (DoubleComplexVector)(sData[T21] * sData[Ay1By2]);
            DoubleComplexVector S11S22 = (DoubleComplexVector)(sData[T12] * sData[Ax1Bx2]);

            #endregion

            #region T - Term

            DoubleComplexVector Unity = new DoubleComplexVector(One, D);
            DoubleComplexVector delT = Unity - (DoubleComplexVector)(sData[T21] * sData[T12] * sData[Ay1By2] * sData[Ax1Bx2]);
            DoubleComplexVector T21pp = (((DoubleComplexVector)sData[T11] - ((DoubleComplexVector)sData[T12] * S12S21)) / delT);
            DoubleComplexVector T12pp = (((DoubleComplexVector)sData[T12] - ((DoubleComplexVector)sData[T11] * S11S22)) / delT);
            DoubleComplexVector T22pp = (((DoubleComplexVector)sData[T21] - ((DoubleComplexVector)sData[T22] * S12S21)) / delT);
            DoubleComplexVector T11pp = (((DoubleComplexVector)sData[T22] - ((DoubleComplexVector)sData[T21] * S11S22)) / delT);

            #endregion

            #region LRM, DC & pDC

            DoubleComplexVector GammaM;
            DoubleComplexVector GammaC;
            DoubleComplexVector GammaD;
            DoubleComplexVector GammaR;
            DoubleVector CalBeta;
            // UseShort picks the short measurements Sx/Sy with the "S" models. Otherwise the open
            // measurements Ox/Oy with the "O" models are used.
            if (shortFlag == true)
            {
                GammaD  = (DoubleComplexVector)GetCalPhaseModel("S" + xx);
                GammaR = (DoubleComplexVector)GetCalPhaseModel("S" + yy);
                CalBeta =  GetCalBetaModel("S" + xx);
                GammaM = (DoubleComplexVector)sData[Sx];
                GammaC = (DoubleComplexVector)sData[Sy];
            }
            else
            {
                GammaD  = (DoubleComplexVector)GetCalPhaseModel("O" + xx);
                GammaR = (DoubleComplexVector)GetCalPhaseModel("O" + yy);
                CalBeta = GetCalBetaModel("O" + xx);
                GammaM = (DoubleComplexVector)sData[Ox];
                GammaC = (DoubleComplexVector)sData[Oy];
            }


            #endregion

            DoubleComplex X;
            DoubleComplex Z;
            DoubleComplexMatrix Te = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix Td = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix Tde = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix TE = new DoubleComplexMatrix(3, 3);
            DoubleComplexMatrix TDE = new DoubleComplexMatrix(3, 3);
            DoubleComplex E, T, A, B, Dterm, C, det, rho, gammaProd, expTerm, gammaProd_ok;
            DoubleComplex One_dc = new DoubleComplex(1, 0);

            for (int i = start; i < stop; ++i)
            {
                // Builds this point's transfer matrix from the primed terms. Every entry divides
                // by T22pp[i], which must be nonzero.
                Tde[0, 1] = T12pp[i] - T21pp[i] * T11pp[i] / T22pp[i];
                Tde[0, 0] = T21pp[i] / T22pp[i];
                Tde[1, 1] = -T11pp[i] / T22pp[i];
                Tde[1, 0] = One_dc / T22pp[i];

                // E and T map the L2 measurement through Tde, and B and A map the reflect
                // measurement GammaC the same way. The ratio num/den combines them with L1 and
                // GammaM.
                E = Tde[1, 1] + Tde[1, 0] * (DoubleComplex)sData[L2][i];
                T = Tde[0, 1] + Tde[0, 0] * (DoubleComplex)sData[L2][i];
                B = Tde[1, 1] + Tde[1, 0] * GammaC[i];
                A = Tde[0, 1] + Tde[0, 0] * GammaC[i];

                DoubleComplex num = (E * A - T * B) * ((DoubleComplex)sData[L1][i] - GammaM[i]);
                DoubleComplex den = (T - E * GammaM[i]) * (A - B * (DoubleComplex)sData[L1][i]);
                // A complex square root has two roots, ±Z, so the sign is settled next.
                Z = NMathFunctions.Sqrt(num / den);

                // Rotates the modelled reflect by the line's propagation and by Z, with an extra
                // minus sign for a short. If the result's angle lies outside ±π/2, Z is negated.
                // For example, an angle of 2.5 rad exceeds 1.571, so Z flips and the angle becomes
                // 2.5 − π ≈ −0.64 rad.
                DoubleComplex temp2 = new DoubleComplex(0.01, CalBeta[i]);
                if (shortFlag == true)
                {
                    gammaProd = -GammaD[i] * NMathFunctions.Exp(-temp2 * normLen) * Z;
                    gammaProd = (DoubleComplex)NMathFunctions.Arg(gammaProd);
                    double dblGamAbs = NMathFunctions.Abs(gammaProd);
                    if (dblGamAbs > Math.PI / 2)
                    {
                        Z = -Z;
                    }
                }
                else
                {
                    gammaProd = GammaD[i] * NMathFunctions.Exp(-temp2 * normLen) * Z;
                    gammaProd = (DoubleComplex)NMathFunctions.Arg(gammaProd);
                    double dblGamAbs = NMathFunctions.Abs(gammaProd);
                    if (dblGamAbs > Math.PI / 2)
                    {
                        Z = -Z;
                    }                    
                }               



                #region Calculate Error Coeffs

                // Te[0,0] is fixed at 1 to normalise the box. The other three entries come from
                // Cramer's rule: det of TE divides each determinant of TE with one column replaced
                // by (−Z, −E, −B). A zero det makes all three divisions undefined.
                Te[0, 0] = One_dc;
                TE[0, 0] = One_dc;
                TE[0, 1] = -GammaM[i] * Z;
                TE[0, 2] = -GammaM[i];
                TE[1, 0] = E * IsoComplex[i];
                TE[1, 1] = -T;
                TE[1, 2] = -T * IsoComplex[i];
                TE[2, 0] = B * Z;
                TE[2, 1] = -A;
                TE[2, 2] = -A * Z;

                det = NMathFunctions.Determinant(TE);

                TDE[0, 0] = -Z;
                TDE[0, 1] = -GammaM[i] * Z;
                TDE[0, 2] = -GammaM[i];
                TDE[1, 0] = -E;
                TDE[1, 1] = -T;
                TDE[1, 2] = -T * IsoComplex[i];
                TDE[2, 0] = -B;
                TDE[2, 1] = -A;
                TDE[2, 2] = -A * Z;

                Te[0, 1] = NMathFunctions.Determinant(TDE) / det;

                // TDE is edited in place. This step restores column 0 and puts the right-hand side
                // in column 1, so the assignment order matters.
                TDE[0, 0] = One_dc;
                TDE[1, 0] = E * IsoComplex[i];
                TDE[2, 0] = B * Z;
                TDE[0, 1] = -Z;
                TDE[1, 1] = -E;
                TDE[2, 1] = -B;

                Te[1, 0] = NMathFunctions.Determinant(TDE) / det;

                // Restores column 1 and moves the right-hand side into column 2 to solve for
                // Te[1,1].
                TDE[0, 1] = -GammaM[i] * Z;
                TDE[1, 1] = -T;
                TDE[2, 1] = -A;

                TDE[0, 2] = -Z;
                TDE[1, 2] = -E;
                TDE[2, 2] = -B;

                Te[1, 1] = NMathFunctions.Determinant(TDE) / det;

                if (xfrRefPlane == 1)
                {
                    gammaProd = One_dc;
                    gammaProd_ok = One_dc;
                    expTerm = One_dc;                    
                }
                else
                {
                    // Here gammaProd is exp(ε), gammaProd_ok is exp(2ε) and expTerm is exp(−2ε)
                    // from the standard model at this point.
                    temp2 = (DoubleComplex)epsComplex[i];
                    gammaProd = NMathFunctions.Exp(temp2);
                    gammaProd_ok = NMathFunctions.Exp(2.0 * temp2);
                    expTerm = NMathFunctions.Exp(-2.0 * temp2);
                }

                // Te[1,1] must be nonzero. C and Dterm give the x-port tracking term as C·Dterm.
                C = One_dc / Te[1, 1];
                Dterm = Te[0, 0] - (Te[1, 0] * Te[0, 1] / Te[1, 1]);

                DoubleComplex dc1;

                dc1 = (Te[0, 1] / Te[1, 1]);
                // EDx, EPxS and ETxx are written before the load-match step because that step
                // reads them back from OCX, already rounded to float.
                OCX[EDx][i] = new FloatComplex(dc1.Real,dc1.Imag); // Save Ed

                dc1 = -Te[1, 0] / Te[1, 1];
                dc1 *= gammaProd;
                OCX[EPxS][i] = new FloatComplex(dc1.Real, dc1.Imag); // Save EPxS

                dc1 = C * Dterm;
                dc1 *= gammaProd;
                OCX[ETxx][i] = new FloatComplex(dc1.Real, dc1.Imag); // Save Etxx

                // Inverting Tde and multiplying by Te gives the y-side box. Its entries then give
                // EDy, EPyS and ETyy, mirroring the x side, with Td[1,0] as the divisor.
                Td = myMatrixInverse(Tde);

                Td = NMathFunctions.Product(Td, Te);

                rho = One_dc / Td[1, 0];
                X = Td[0, 1] - (Td[0, 0] * Td[1, 1]) / Td[1, 0];

                dc1 = (Td[0, 0] / Td[1, 0]);
                OCX[EDy][i] = new FloatComplex(dc1.Real, dc1.Imag); // Save Ed

                dc1 = -Td[1, 1] / Td[1, 0];
                dc1 *= gammaProd;
                OCX[EPyS][i] = new FloatComplex(dc1.Real, dc1.Imag); // Save EPyS

                dc1 = X * rho;
                dc1 *= gammaProd;
                OCX[ETyy][i] = new FloatComplex(dc1.Real, dc1.Imag); // Save Etyy

                // Band 2 takes the measurements from the RR index set instead of the R set.
                int onewaxx = Rxx;
                int onewaxy = Rxy;
                int onewayx = Ryx;
                int onewayy = Ryy;
                if (band == 2)
                {
                    onewaxx = RRxx;
                    onewaxy = RRxy;
                    onewayx = RRyx;
                    onewayy = RRyy;
                }
                // De-embeds the x-side measurement with the x-port terms: (m − Ed) / (Et + (m −
                // Ed)·Es), scaled by gammaProd_ok. The result is stored in the EPyL slot. The next
                // line does the same with the y-side terms for EPxL.
                dc1 = (gammaProd_ok * (DoubleComplex)(sData[onewaxx][i] - OCX[EDx][i]) / (DoubleComplex)((OCX[ETxx][i] + (sData[onewaxx][i] - OCX[EDx][i]) * OCX[EPxS][i])));
                OCX[EPyL][i] = new FloatComplex(dc1.Real, dc1.Imag); // Save EPyL

                dc1 = (gammaProd_ok * (DoubleComplex)(sData[onewayy][i] - OCX[EDy][i]) / (DoubleComplex)((OCX[ETyy][i] + (sData[onewayy][i] - OCX[EDy][i]) * OCX[EPyS][i])));
                OCX[EPxL][i] = new FloatComplex(dc1.Real, dc1.Imag); // Save EPxL

                // Transmission tracking is the measured transmission times (1 − source match ·
                // load match · expTerm), scaled by gammaProd. It reads EPyL and EPxL, so it must
                // follow the lines above.
                dc1 = (gammaProd * (DoubleComplex)sData[onewayx][i] * (Unity[i] - (DoubleComplex)(OCX[EPxS][i] * OCX[EPyL][i]) * expTerm));
                OCX[ETyx][i] = new FloatComplex(dc1.Real, dc1.Imag); // Save Etyx

                dc1 = (gammaProd * (DoubleComplex)sData[onewaxy][i] * (Unity[i] - (DoubleComplex)(OCX[EPxL][i] * OCX[EPyS][i]) * expTerm));
                OCX[ETxy][i] = new FloatComplex(dc1.Real, dc1.Imag); // Save Etxy  

                #endregion
            }
        }

        /// <summary>
        /// Runs both ALRM stages in order over the same index range and band.
        /// </summary>
        protected virtual void Perform_12TCal_ALRM_2Stage(int start, int stop, int band)
        {
            Perform_12TCal_ALRM_1(start, stop, band);
            Perform_12TCal_ALRM_2(start, stop, band);
        }
    }
}
