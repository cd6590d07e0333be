/*
 * Computes and stores the calibration error terms for this calibrator in the shared OCX term
 * vectors. Perform_12TCal_LRL works through a range of frequency points: it solves a quadratic
 * built from two measured two-port standards for the line propagation term, then fixes the sign
 * with a reflect model and derives the directivity, match and tracking terms. The ErrorModel
 * setter checks the chosen calibration type. PerformThruUpdate maps OC names to error terms,
 * adjusts frequencies for microstrip or waveguide planes and reads the thru length. It then
 * dispatches on the error model to a quad, two-port quad, transfer-frequency or single thru
 * routine and finally calls copyOCXtoMTQuad. The quad routine handles each thru, then makes two
 * passes that derive the remaining transmission terms as ETxc*ETcy/ETcc.
 */
using System;
using System.Collections.Generic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration{
    /// <summary>
    /// Performs ULRX Calibration
    /// 
    /// An example of logic for Quasi-TRL:
    /// 
    ///     (1) Derive Rxx, Rxy, Ryx, Ryy, RLxx, RLxy, RLyx,RLyy to Eps, Epty, Txx, Tyy, Txy, Tyx
    ///     (2) If only L is available, S/Ox, S/Oy are used to get the rest
    ///     (3) If Thru is available it along with S/Ox, S/Oy is used to get the rest
    ///         thru is normally a 2P2P
    ///
    ///</summary>
	internal partial class CalLRX4 : BaseCal{

        /// <summary>
        /// Fills OCX for points start through stop-1 (stop is exclusive, and tx, ty and kc1 are
        /// sized NPoints, so stop must not exceed NPoints). band 2 switches every sData index, both
        /// device lengths, the short/open choice and the Epty2 model to the second set. Per point
        /// it writes EDx, EDy, EPxS, EPyS, ETxx, ETyy, EPyL, EPxL, ETyx and ETxy, in an order where
        /// later terms read earlier ones.
        /// </summary>
        protected virtual void Perform_12TCal_LRL(int start, int stop, int band)
        {
            // when quad, port index must come out from thru obj.
            string sx = xxport.ToString();
            string sy = yyport.ToString();
			// Tx..Tw, Ax and Ay index the four S-parameters and the two extra traces of the first
			// standard in sData; Ux..Uw, Bx and By do the same for the second standard.
			int Tx = Txx;
			int Ty = Txy;
			int Tz = Tyx;
			int Tw = Tyy;
			int Ax = AxBx;
			int Ay = AyBy;
			int Ux = Lxx;
			int Uy = Lxy;
			int Uz = Lyx;
			int Uw = Lyy;
			int Bx = LAxBx;
			int By = LAyBy;


            // Only the difference of these two lengths is used (through kc), apart from fLength1
            // also rotating the reflect model phase in the loop.
            double fLength1 = GetCalStandardModelParam( strDevice1,  "LENGTH" );
            double fLength2 = GetCalStandardModelParam(strDevice2,  "LENGTH");

            // Epty2 is read only when the reference plane is not PORT, where it supplies the
            // per-point offset exponent.
            CenterSpace.NMath.Core.FloatComplexVector Epty2 = GetCalStandardModel(strDevice1);

			bool useShrt = UseShort;

			if (band == 2){
				Tx = LLxx;
				Ty = LLxy;
				Tz = LLyx;
				Tw = LLyy;
				Ax = LLAxBx;
				Ay = LLAyBy;
				Ux = LLLxx;
				Uy = LLLxy;
				Uz = LLLyx;
				Uw = LLLyy;
				Bx = LLLAxBx;
				By = LLLAyBy;


                fLength1 = GetCalStandardModelParam(strDevice3, "LENGTH");
                fLength2 = GetCalStandardModelParam(strDevice4, "LENGTH");
				useShrt = UseShort2;

                Epty2 = GetCalStandardModel(strDevice3);
			}


			// kc is a delay. In the loop it becomes the phase kc1 = kc*2*pi*f, and only the sign
			// of kc1 is used, to pick the root branch: with fLength2 > fLength1 and a positive
			// FreqAdj, kc1 > 0, so ty is kept with a non-negative imaginary part.
			double kc = (fLength2 - fLength1)/Light_Speed;
			// SPOff is 1 for the PORT plane and 0 otherwise; the loop compares it with 1.0 to
			// decide whether the Epty2 offset is applied.
			double SPOff = 1;
			if (RefPlane == AC_MiddleTierPublic.MTEnum.LRXRefPlaneLocation.PORT){
				SPOff = 1;        // S Parameters are normally relative to PORT Reference Plane
			}else {
				SPOff = 0;        // If they re requested to be relative to FLANGE, remove offete
			}
            // Zero and One are real NPoints-long vectors; OOO = 1+0j at every point is the
            // constant used in the denominators and transmission factors.
            DoubleVector Zero = (DoubleVector)new CenterSpace.NMath.Core.FloatVector(NPoints,0);
            DoubleVector One = new DoubleVector(NPoints, 1.0f);
            DoubleComplexVector TOne = new DoubleComplexVector(Zero,Zero);
            // XYZW = S[Tz]*S[Ay] and YX = S[Ty]*S[Ax] are shared by the four corrections below.
            // denom = 1 - S[Tz]S[Ty]S[Ay]S[Ax] is their common divisor, so a point where that
            // product equals 1 gives non-finite values.
            DoubleComplexVector XYZW =(DoubleComplexVector)( sData[Tz] * sData[Ay] );
            DoubleComplexVector YX = (DoubleComplexVector)(sData[Ty] * sData[Ax]);
            DoubleComplexVector OOO = new DoubleComplexVector(One, Zero);
            DoubleComplexVector denom = OOO - (DoubleComplexVector)(sData[Tz] * sData[Ty] * sData[Ay] * sData[Ax]);


            // Each corrected value is the raw trace minus its partner times a shared product,
            // divided by denom; all operations are element by element over the frequency points.
            DoubleComplexVector varv = ((DoubleComplexVector)sData[Tx] - (DoubleComplexVector)sData[Ty] * XYZW) / denom;
            DoubleComplexVector varu = ((DoubleComplexVector)sData[Ty] - (DoubleComplexVector)sData[Tx] * YX) / denom;
            DoubleComplexVector varz = ((DoubleComplexVector)sData[Tz] - (DoubleComplexVector)sData[Tw] * XYZW) / denom;
            DoubleComplexVector varw = ((DoubleComplexVector)sData[Tw] - (DoubleComplexVector)sData[Tz] * YX) / denom;

            // Same correction for the second standard. Note the mapping: vary comes from Ux, varx
            // from Uy, varsy from Uz and varsx from Uw.
            XYZW = (DoubleComplexVector)(sData[Uz] * sData[By]);
            YX = (DoubleComplexVector)(sData[Uy] * sData[Bx]);
            denom = OOO - (DoubleComplexVector)(sData[Uz] * sData[Uy] * sData[By] * sData[Bx]);
            DoubleComplexVector vary = ((DoubleComplexVector)sData[Ux]    - (DoubleComplexVector)sData[Uy] * XYZW) / denom;
            DoubleComplexVector varx = ((DoubleComplexVector)sData[Uy]    - (DoubleComplexVector)sData[Ux] * YX) / denom;
            DoubleComplexVector varsy = ((DoubleComplexVector)sData[Uz]    - (DoubleComplexVector)sData[Uw] * XYZW) / denom;
            DoubleComplexVector varsx = ((DoubleComplexVector)sData[Uw]    - (DoubleComplexVector)sData[Uz] * YX) / denom;

            // var_S and var_O hold the x-port and y-port reflect measurements: the shorts Sx and
            // Sy when useShrt is set, otherwise the opens Ox and Oy. Despite the names, var_O is
            // the y-port reading in both cases.
            DoubleComplexVector var_S;
            DoubleComplexVector var_O;
            DoubleComplexVector Epty;
            DoubleVector beta;
            if(useShrt)
            {
                // Epty is the x-port reflect phase model, used below to choose the sign of PP.
                Epty = (DoubleComplexVector)GetCalPhaseModel("S" + sx);
                GetCalPhaseModel("S" + sy);
                // beta supplies the imaginary part of the per-point propagation exponent eqexp1.
                beta = GetCalBetaModel("S" + sx);
                var_S = (DoubleComplexVector)sData[Sx];
                var_O = (DoubleComplexVector)sData[Sy];
            }
            else
            {
                Epty = (DoubleComplexVector)GetCalPhaseModel("O" + sx);
                GetCalPhaseModel("O" + sy);
                beta = GetCalBetaModel("O" + sx);
                var_S = (DoubleComplexVector)sData[Ox];
                var_O = (DoubleComplexVector)sData[Oy];
            }
           
            // Scalars and 2x2 matrices are allocated once and overwritten on each point. Only
            // diagonal entries are ever assigned, and only diagonal results are read back.
            DoubleComplex aa, bb, cc;
            DoubleComplex eqexp1, exp1, j1, tt2a, tt2b, QQ, RR, tt1a, tt1b, PP, varxp, varyp, varzp, varwp, varvp;
            double angle;
            DoubleComplexVector tx = new DoubleComplexVector(NPoints);
            DoubleComplexVector ty = new DoubleComplexVector(NPoints);
            DoubleVector kc1 = new DoubleVector(NPoints);
            DoubleComplex fEOne = new DoubleComplex(1, 0);
            DoubleComplex fETwo = new DoubleComplex(2, 0);
            DoubleComplex fEFour = new DoubleComplex(4, 0);

			DoubleComplexMatrix aL = new DoubleComplexMatrix(2,2);
			DoubleComplexMatrix bL = new DoubleComplexMatrix(2,2);
			DoubleComplexMatrix q1L = new DoubleComplexMatrix(2,2);
			DoubleComplexMatrix q2L = new DoubleComplexMatrix(2,2);
			DoubleComplexMatrix q1L1 = new DoubleComplexMatrix(2,2);
			DoubleComplexMatrix q1L2 = new DoubleComplexMatrix(2,2);
			DoubleComplexMatrix q3L1 = new DoubleComplexMatrix(2,2);
			DoubleComplexMatrix q3L2 = new DoubleComplexMatrix(2,2);
			DoubleComplexMatrix q3L3 = new DoubleComplexMatrix(2,2);
            
            // Each point is solved independently; no value carries over between iterations except
            // the reassigned Tx..Tw indices.
            for (int ii = start; ii < stop; ii++)
            {
                 // aa*t^2 + bb*t + cc = 0 is solved for the line term t, taking the root with
                 // +sqrt. For example, aa=1, bb=-3, cc=2 gives (3+sqrt(9-8))/2 = 2. If aa is zero
                 // at a point, the division gives non-finite values.
                 aa = varu[ii] * varsy[ii];
                 bb = varsx[ii] * vary[ii] - varsy[ii] * varx[ii] + varv[ii] * varw[ii] - varz[ii] * varu[ii];
                bb = bb - varsx[ii] * varv[ii] - varw[ii] * vary[ii];
                 cc = varz[ii] * varx[ii];
                tx[ii] = (-bb + NMathFunctions.Sqrt(bb * bb - fEFour * aa * cc)) / (fETwo  * aa);
                // ty = -ln(tx), so tx = e^-ty. The complex log keeps the imaginary part within
                // (-pi, pi].
                ty[ii] = -NMathFunctions.Log(tx[ii]);
                kc1[ii] = kc * 2 * Math.PI * FreqAdj[ii];
                // Negating ty picks the reciprocal root, because e^ty = 1/tx. For example, tx=2
                // gives ty=-ln2; after the flip tx becomes 0.5. This makes Imag(ty) agree in sign
                // with the expected phase kc1.
                if (kc1[ii] * NMathFunctions.Imag(ty[ii]) < 0)
                {
                    ty[ii] = -ty[ii];
                }
                // tx is rebuilt from the possibly flipped ty, so everything below uses the chosen
                // branch.
                tx[ii] = NMathFunctions.Exp(-ty[ii]);
               
                // QQ depends on the chosen tx and becomes the lower diagonal entry of q2L. varzp
                // and varwp feed bL and aL.
                QQ = (vary[ii] - varv[ii]) / (tx[ii] * varsy[ii] - varz[ii]);
                varzp = varv[ii] - QQ * varz[ii];
                varwp = -varu[ii] + QQ * varw[ii];
                // tt1b is the ratio (varsx-varw)/(tx*varx-varu). It also appears inside tt2b, and
                // tt1a = tt2a/tt2b brings in the y-port reflect reading.
                tt2a = QQ * var_O[ii] + varu[ii] - QQ * varw[ii];
                tt2b = var_O[ii] - varw[ii] + varu[ii] * (varsx[ii] - varw[ii]) / (tx[ii] * varx[ii] - varu[ii]);
                tt1a = tt2a / tt2b;
                tt1b = (varsx[ii] - varw[ii]) / (tx[ii] * varx[ii] - varu[ii]);
                // PP = sqrt(-bb/aa) is only known up to sign; the block below resolves the sign
                // using the reflect model.
                aa = tt1a * (-varz[ii] + (-var_S[ii] + varv[ii]) * tt1b);
                bb = var_S[ii] - varv[ii] + QQ * varz[ii];
                PP = NMathFunctions.Sqrt(-bb / aa);
                // eqexp1 is the complex propagation exponent at this point, with its imaginary
                // part from beta[ii]; it is multiplied by fLength1 to rotate the model phase.
                eqexp1 = new DoubleComplex(0.01, beta[ii]);

                // The predicted reflect is Epty rotated by exp(-eqexp1*fLength1) and multiplied by
                // PP, with the model negated for a short. If its angle is more than 90 degrees
                // from zero, PP is negated. For example, an angle of 120 degrees becomes -60
                // degrees after the flip.
                if (useShrt) 
                {
                    exp1 = -Epty[ii] * NMathFunctions.Exp(-eqexp1 * fLength1) * PP;
                    exp1 = (DoubleComplex)NMathFunctions.Arg(exp1);
                    angle = NMathFunctions.Abs(exp1);
                    if (angle > 0.5 * Math.PI) 
                    {
                        PP = -PP;
                    }
                }
                else { 
                    exp1 = Epty[ii] * NMathFunctions.Exp(-eqexp1 * fLength1) * PP;
                    exp1 = (DoubleComplex)NMathFunctions.Arg(exp1);
                    angle = NMathFunctions.Abs(exp1);
                    if (angle > 0.5 * Math.PI) 
                    {
                        PP = -PP;
                    }
                }
                // RR, the lower diagonal of q1L, inherits PP's sign choice, and so do varyp, varvp
                // and varxp below.
                RR = PP * tt1a;

                varyp = tt1b * RR;
                varvp = -RR * varz[ii] + varyp * varv[ii];
                varxp = RR * varw[ii] - varyp * varu[ii];
				//q1L is the S-Parameter of the Thru Standard
				q1L[0,0] = (DoubleComplex)1.0;
				q1L[1,1] = RR;
                //q2L is the S-Parameter of the Line Standard
				q2L[0,0] = varyp;
				q2L[1,1] = QQ;
				aL[0,0] = varvp;
				aL[1,1] = varwp;
				bL[0,0] = varzp;
				bL[1,1] = varxp;

				// Because the matrices are diagonal and myMatrixInverse undoes q1L, q3L3 works out
				// to diag(varyp*varzp - varvp, QQ*varxp/RR - varwp). q1L2 is diag(varyp, QQ/RR)
				// and q3L1 is diag(varzp, varxp/RR).
				q1L1 = myMatrixInverse(q1L);
                q1L2 = NMathFunctions.Product(q2L, q1L1);
                q3L1 = NMathFunctions.Product(q1L1, bL);


				q3L2 = myMatrixInverse(q1L1);
				q3L3 = NMathFunctions.Product(q1L2,q3L2);
                q3L3 =NMathFunctions.Product(q3L3,q3L1);

                q3L3 = q3L3-aL;
                
                // For the PORT plane the exponent is 0, so exp1, j1 and tt2b are all 1 and no
                // offset is applied. Otherwise, with E = Epty2[ii], exp1 = e^E, j1 = e^2E and tt2b
                // = e^-2E.
                if (SPOff == 1.0){
                    eqexp1 = new DoubleComplex(0,0);
				    exp1 = (DoubleComplex)1.0;

                }else{
				    eqexp1 = (DoubleComplex)Epty2[ii];
				    exp1 = NMathFunctions.Exp(eqexp1);
				    
                }
				j1 = NMathFunctions.Exp(2 * eqexp1);
				tt2b = NMathFunctions.Exp(-2 * eqexp1);


				// Results are narrowed from double to single-precision FloatComplex when stored in
				// OCX.
				OCX[EDx][ii] = new CenterSpace.NMath.Core.FloatComplex(q3L1[0,0].Real, q3L1[0,0].Imag);
                OCX[EDy][ii] = new CenterSpace.NMath.Core.FloatComplex(q3L1[1,1].Real, q3L1[1,1].Imag);
				// The source-match terms EPxS and EPyS come from q1L2's diagonal and the tracking
				// terms ETxx and ETyy from q1L1*q3L3, each scaled by exp1.
				varxp = q1L2[0,0]*exp1;
                OCX[EPxS][ii] = new CenterSpace.NMath.Core.FloatComplex(varxp.Real, varxp.Imag);
				varxp = q1L2[1,1]*exp1;
                OCX[EPyS][ii] = new CenterSpace.NMath.Core.FloatComplex(varxp.Real, varxp.Imag);
                varxp = q1L1[0,0]*q3L3[0,0]*exp1;
                OCX[ETxx][ii] = new CenterSpace.NMath.Core.FloatComplex(varxp.Real, varxp.Imag);
                varxp = q1L1[1,1]*q3L3[1,1]*exp1;
                OCX[ETyy][ii] = new CenterSpace.NMath.Core.FloatComplex(varxp.Real, varxp.Imag);

				//OCX[ETxy] = term is a Thru term.
				
				//Now calculate the "L" terms
				

				Tx = Rxx;
				// The index fields are switched to the reflect-line traces Rxx..Ryy (RRxx..RRyy
				// for band 2). The first standard's traces were already read into vectors before
				// the loop, so reusing Tx..Tw here does not affect them.
				Ty = Rxy;
				Tz = Ryx;
				Tw = Ryy;
				if (band == 2){
					Tx = RRxx;
					Ty = RRxy;
					Tz = RRyx;
					Tw = RRyy;
				}

                // This is the one-port inversion (m-ED)/(ET+(m-ED)*EP), scaled by j1, applied to
                // the x-port reflect trace. It uses the EDx, ETxx and EPxS values stored just
                // above, and its result is written to EPyL.
                varxp = j1 * (DoubleComplex)(sData[Tx][ii] - OCX[EDx][ii]) / (DoubleComplex)(OCX[ETxx][ii] + (sData[Tx][ii] - OCX[EDx][ii]) * OCX[EPxS][ii]);
				OCX[EPyL][ii] = new CenterSpace.NMath.Core.FloatComplex(varxp.Real, varxp.Imag);
                // The same inversion on the y-port trace, using EDy, ETyy and EPyS; its result
                // goes to EPxL.
                varxp = j1 * (DoubleComplex)(sData[Tw][ii] - OCX[EDy][ii]) / (DoubleComplex)(OCX[ETyy][ii] + (sData[Tw][ii] - OCX[EDy][ii]) * OCX[EPyS][ii]);
				OCX[EPxL][ii] = new CenterSpace.NMath.Core.FloatComplex(varxp.Real, varxp.Imag);

				//Now derive forward transmission
				varxp = exp1 * (DoubleComplex)sData[Tz][ii] * (OOO[ii] - (DoubleComplex)(OCX[EPxS][ii] * OCX[EPyL][ii]) * tt2b);
				OCX[ETyx][ii] = new CenterSpace.NMath.Core.FloatComplex(varxp.Real,varxp.Imag);


				// Mirror of ETyx for the other direction, using EPxL and EPyS.
				varxp = exp1 * (DoubleComplex)sData[Ty][ii] * (OOO[ii] - (DoubleComplex)(OCX[EPxL][ii] * OCX[EPyS][ii]) * tt2b);
				OCX[ETxy][ii] = new CenterSpace.NMath.Core.FloatComplex(varxp.Real, varxp.Imag);
            }
        }


        // " This initializes the Error Correction Term Enumaration with the specified cal method. "
        // " NEVER CALL this function without specifying a cal method. "
        /// <summary>
        /// Sets ErrorModel Calibration ( Defines Cal Structure)
        /// </summary>
        public override AC_MiddleTierPublic.MTEnum.CalType ErrorModel
        {
            // Returns the stored model without any check.
            get
            {
                return m_errorModel;
            }
            set
            {
                // The field is assigned before the switch, so a value outside the list is stored
                // and then CalException is thrown. Listed values fall through to break with no
                // further setup.
                m_errorModel = value;

                switch (value)
                {
                    case AC_MiddleTierPublic.MTEnum.CalType.LRX:
                    case AC_MiddleTierPublic.MTEnum.CalType.LRXQUAD_2port:
                    case AC_MiddleTierPublic.MTEnum.CalType.LRXxover:
                    case AC_MiddleTierPublic.MTEnum.CalType.LRXQUAD:
                    case AC_MiddleTierPublic.MTEnum.CalType.FULL_2_PORT_2_RECEIVER_SIX_TERM:
                    case AC_MiddleTierPublic.MTEnum.CalType.FULL_2_PORT_1_RECEIVER_EIGHT_TERM:
                    case AC_MiddleTierPublic.MTEnum.CalType.FULL_2_PORT_2_RECEIVER_TWELVE_TERM:
                    case AC_MiddleTierPublic.MTEnum.CalType.LRX3PCal:
                    case AC_MiddleTierPublic.MTEnum.CalType.LRX4PCal:
                    case AC_MiddleTierPublic.MTEnum.CalType.RefPlaneTweak:
                    case AC_MiddleTierPublic.MTEnum.CalType.SingleRX:
                    case AC_MiddleTierPublic.MTEnum.CalType.LRRM:
                    case AC_MiddleTierPublic.MTEnum.CalType.ENHANCHEDRESPONSE:
                    case AC_MiddleTierPublic.MTEnum.CalType.E12TL_FULL:
                    case AC_MiddleTierPublic.MTEnum.CalType.TRL:
                        break;
                    default:
                        throw (new CalException("LRX does not support this Calibration Model"));
                }
            }
        }
        // " This intialize the Error Correction Terms IA2, IB2, OC1...OC36 for non-quad, OC40 for quad "
        // " You need a public LUT from terms to OCX() param array "
        private void copyAllTermsIn()
        {
            // Binds the OC names to error terms through copyTermIn. The first twelve are always
            // bound; the quad block adds 28 more only when NPorts is exactly 4, giving 40, listed
            // in an order that is not numeric.
            copyTermIn("OC1", AC_MiddleTierPublic.MTEnum.ErrorTerms.ED);
            copyTermIn("OC2", AC_MiddleTierPublic.MTEnum.ErrorTerms.EL);
            copyTermIn("OC3", AC_MiddleTierPublic.MTEnum.ErrorTerms.ELx);
            copyTermIn("OC4", AC_MiddleTierPublic.MTEnum.ErrorTerms.ELxx);
            copyTermIn("OC5", AC_MiddleTierPublic.MTEnum.ErrorTerms.EP2L);
            copyTermIn("OC6", AC_MiddleTierPublic.MTEnum.ErrorTerms.EPxx);
            copyTermIn("OC7", AC_MiddleTierPublic.MTEnum.ErrorTerms.ERSx);
            copyTermIn("OC8", AC_MiddleTierPublic.MTEnum.ErrorTerms.ERx);
            copyTermIn("OC9", AC_MiddleTierPublic.MTEnum.ErrorTerms.ERxx);
            copyTermIn("OC10", AC_MiddleTierPublic.MTEnum.ErrorTerms.ET12);
            copyTermIn("OC11", AC_MiddleTierPublic.MTEnum.ErrorTerms.ETx);
            copyTermIn("OC12", AC_MiddleTierPublic.MTEnum.ErrorTerms.ETxx);
            if (NPorts == 4)
            {
                copyTermIn("OC13", AC_MiddleTierPublic.MTEnum.ErrorTerms.ED3);
                copyTermIn("OC20", AC_MiddleTierPublic.MTEnum.ErrorTerms.ET2);
                copyTermIn("OC18", AC_MiddleTierPublic.MTEnum.ErrorTerms.EP2);
                copyTermIn("OC25", AC_MiddleTierPublic.MTEnum.ErrorTerms.ER2);
                copyTermIn("OC34", AC_MiddleTierPublic.MTEnum.ErrorTerms.ER2xx);
                copyTermIn("OC32", AC_MiddleTierPublic.MTEnum.ErrorTerms.EP2xx);
                copyTermIn("OC19", AC_MiddleTierPublic.MTEnum.ErrorTerms.ET2x);
                copyTermIn("OC33", AC_MiddleTierPublic.MTEnum.ErrorTerms.ER2x);
                copyTermIn("OC16", AC_MiddleTierPublic.MTEnum.ErrorTerms.ET13);
                copyTermIn("OC23", AC_MiddleTierPublic.MTEnum.ErrorTerms.EP2x);
                copyTermIn("OC26", AC_MiddleTierPublic.MTEnum.ErrorTerms.ERS2);
                copyTermIn("OC35", AC_MiddleTierPublic.MTEnum.ErrorTerms.ERS2xx);
                copyTermIn("OC17", AC_MiddleTierPublic.MTEnum.ErrorTerms.EL2x);
                copyTermIn("OC24", AC_MiddleTierPublic.MTEnum.ErrorTerms.EP2s);
                copyTermIn("OC28", AC_MiddleTierPublic.MTEnum.ErrorTerms.ERS2x);
                copyTermIn("OC36", AC_MiddleTierPublic.MTEnum.ErrorTerms.ERS2xs);
                copyTermIn("OC14", AC_MiddleTierPublic.MTEnum.ErrorTerms.EL2xx);
                copyTermIn("OC21", AC_MiddleTierPublic.MTEnum.ErrorTerms.EP2sx);
                copyTermIn("OC15", AC_MiddleTierPublic.MTEnum.ErrorTerms.ELx2);
                copyTermIn("OC22", AC_MiddleTierPublic.MTEnum.ErrorTerms.EPx2);
                copyTermIn("OC30", AC_MiddleTierPublic.MTEnum.ErrorTerms.ERSx2);
                copyTermIn("OC37", AC_MiddleTierPublic.MTEnum.ErrorTerms.ERx2);
                copyTermIn("OC27", AC_MiddleTierPublic.MTEnum.ErrorTerms.ET2s);
                copyTermIn("OC38", AC_MiddleTierPublic.MTEnum.ErrorTerms.ERx2x);
                copyTermIn("OC29", AC_MiddleTierPublic.MTEnum.ErrorTerms.ET2sx);
                copyTermIn("OC39", AC_MiddleTierPublic.MTEnum.ErrorTerms.ERx2xx);
                copyTermIn("OC31", AC_MiddleTierPublic.MTEnum.ErrorTerms.EPx2x);
                copyTermIn("OC40", AC_MiddleTierPublic.MTEnum.ErrorTerms.ELx2x);
            }
        }

        // " Types can be TRL LRL LRRM "
        // " sometimes used for opening a quasi-TRL cal type"
        public override void PerformThruUpdate()
        {
            //first set the critical error terms to CalMethod
            
            copyAllTermsIn();
            getThrus();
            // Frequency adjustment happens only when ChannelAccessPoint is set; otherwise
            // m_FreqAdjusted keeps its existing values.
            if (ChannelAccessPoint != null)
            {
                // Point i takes FrequencyList[FrequencyIndexes[i]]. For example, indexes {0,2,4}
                // select every second listed frequency.
                List<double> adjFreqPoints = new List<double>(NPoints);
                for (int i = 0; i < NPoints; i++)
                {
                    adjFreqPoints.Add(ChannelAccessPoint.FrequencyList[ChannelAccessPoint.FrequencyIndexes[i]]);
                }

                // This is a direct cast, so if CalLists is not a Dictionary of that type an
                // InvalidCastException is thrown.
                myCalTypes = (Dictionary<AC_MiddleTierPublic.MTEnum.CalPort, AC_MiddleTierPublic.MTEnum.CalType>)ChannelAccessPoint.TrCalibrator.CalLists;
                AC_MiddleTierPublic.PostProcessing.IReferencePlane refPlane = ChannelAccessPoint.ReferencePlane;
                AC_MiddleTierPublic.MTEnum.LineType type = refPlane.LineType;
                // For microstrip, five line parameters are loaded before adjustMSFreq rewrites the
                // list in place; the list is then copied into m_FreqAdjusted. Line types other
                // than microstrip and waveguide leave the frequencies unadjusted.
                if (type == AC_MiddleTierPublic.MTEnum.LineType.MICROSTRIP) 
                {
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.ER_EFF, refPlane.MicroStripParams.EffectiveDielectric);
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.WIDTH, refPlane.MicroStripParams.StripWidth);
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.ER, refPlane.MicroStripParams.SubstrateDielectric);
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.HEIGHT, refPlane.MicroStripParams.SubstrateThickness);
                    MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.ZC, refPlane.MicroStripParams.Impedance);
                    adjustMSFreq(adjFreqPoints);
                    for (int i = 0; i < NPoints; i++)
                    {
                        this.m_FreqAdjusted[i] = adjFreqPoints[i];
                    }
                }
                else if(type == AC_MiddleTierPublic.MTEnum.LineType.WAVEGUIDE)
                {
                    // Waveguide loads the dielectric and cutoff frequency before adjustWGFreq
                    // rewrites the list, then copies it the same way.
                    WaveGuideDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.WG_ER, refPlane.WaveGuideParams.Dielectric);
                    WaveGuideDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.FC, refPlane.WaveGuideParams.CutOffFrequency);
                    adjustWGFreq(adjFreqPoints);
                    for (int i = 0; i < NPoints; i++)
                    {
                        this.m_FreqAdjusted[i] = adjFreqPoints[i];
                    }
                }
            }
            // The thru length is read from the "T12" standard model before any thru routine runs.
            ThruLength = GetCalStandardModelParam( "T12", "LENGTH");
            //first check to see if this thru is part of 4 port cal then do quad processing
            if ( (base.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.LRXQUAD) || (base.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.LRXxover))
            {
                Perform_12T_Quad_ThruUpdate();
            }
            else if (base.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.LRXQUAD_2port)
            {
                // myCalPorts is replaced by a copy of myThruPorts. CalPort is set before each call
                // because the two-port routine reads the CalPort field as well as its argument.
                myCalPorts = new List<AC_MiddleTierPublic.MTEnum.CalPort>(myThruPorts);
                for (int i = 0; i < myCalPorts.Count; i++)
                {
                    CalPort = myCalPorts[i];
                    Perform_12T_Quad_ThruUpdate_2port(CalPort);
                }
            }
            else if (base.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.LRXLRXxover)
            {
                // Same per-port iteration, but each port's type comes from myCalTypes. The
                // Dictionary indexer throws KeyNotFoundException for a port not in the map, and
                // types other than TU1, TU2 and TU3 do nothing.
                myCalPorts = new List<AC_MiddleTierPublic.MTEnum.CalPort>(myThruPorts);
                for (int i = 0; i < myCalPorts.Count; i++)
                {
                    CalPort = myCalPorts[i];
                    AC_MiddleTierPublic.MTEnum.CalType m = myCalTypes[myCalPorts[i]];
                    if (m == AC_MiddleTierPublic.MTEnum.CalType.TransFreq_TU1)
                    {
                        // this is a trans freq between ports 1&3 or (1&4) meaning its a TX TX Trans Freq process
                        PerformTransFreqQuadThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.TransFreq_TU1);
                    }
                    else if (m == AC_MiddleTierPublic.MTEnum.CalType.TransFreq_TU2)
                    {
                        // this a trans freq between port 2&3 or 2&4 meaning it is a RX TX Trans Freq process
                        PerformTransFreqQuadThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.TransFreq_TU2);
                    }
                    else if (m == AC_MiddleTierPublic.MTEnum.CalType.TransFreq_TU3)
                    {
                        // this a trans freq between port 2&3 or 2&4 meaning it is a RX TX Trans Freq process AND
                        // this a trans freq between ports 1&3 or (1&4) meaning its a TX TX Trans Freq process
                        PerformTransFreqQuadThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.TransFreq_TU1);
                        // For TU3 both transfer-frequency passes run, TU1 first and then TU2.
                        PerformTransFreqQuadThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.TransFreq_TU2);
                    }
                }
            }
            //(Fairly) normal 2 port cals
            else if (base.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.THRU) 
            {
               // THRU and XPROBE share one routine and differ only in the type passed.
               Perform1P2PThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.THRU);
            }
            else if (base.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.XPROBE)
            {
                Perform1P2PThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.XPROBE);
            }
            // Store thru S-param in OCXMAster
            copyOCXtoMTQuad();

        }

        /// <summary>
        /// Solves the thru terms for each thru, then makes two passes over the terms still
        /// unsolved, deriving each as ETxc*ETcy/ETcc when both its factors are already known. The
        /// first pass checks against a snapshot of the known terms; the second checks against the
        /// live list, so terms found earlier in that same pass count.
        /// </summary>
        protected void Perform_12T_Quad_ThruUpdate()
        {

#region SetOffsets
			int j;
			int k;
            DoubleVector TZero = new DoubleVector(NPoints,0);
            DoubleVector TOne = new DoubleVector(NPoints,1);
            // m only holds a default; it is overwritten for every thru before being tested.
            AC_MiddleTierPublic.MTEnum.CalMethod m = AC_MiddleTierPublic.MTEnum.CalMethod.POR10;
#endregion

            //first see if there are any Off Axis terms as a result THRUS
            //this initializes the error terms in this class
            AC_MiddleTierPublic.MTEnum.CalPort TP;


            // calLoadThruTerms starts as the terms still to be found and shrinks as terms move
            // into calDeriveThruTerms.
            List<AC_MiddleTierPublic.MTEnum.ErrorTerms> calLoadThruTerms = Load_Calc_Derive_Terms(CalPort);
            //declare empty list for processed terms
            List<AC_MiddleTierPublic.MTEnum.ErrorTerms> calDeriveThruTerms = new List<AC_MiddleTierPublic.MTEnum.ErrorTerms>();

           
            
            //now analysis thrus
            for (j = getThrus(), k = 0; k< j; k++)
            {
                
	            // getThrus() without an argument gives the loop bound, and getThrus(k) gives the
	            // k-th thru port. myCalMethods[TP] throws KeyNotFoundException if that port has no
	            // method.
	            TP = getThrus(k);
	            m = myCalMethods[TP];
	            // init_Quad(TP) is called before the complex-model lookup and the per-thru routine
	            // for this thru.
	            init_Quad(TP);
                bool haveComplex = GetCalStandardModelComplexThru(strPort);
                // A COMPLEX method always uses doSOLRThru. Otherwise a complex thru model selects
                // doComplexModelThru, and without one doSOLTThru runs.
                if (haveComplex == true && m != AC_MiddleTierPublic.MTEnum.CalMethod.COMPLEX)
                {
                    doComplexModelThru(calLoadThruTerms, calDeriveThruTerms);
                }
                else if (m == AC_MiddleTierPublic.MTEnum.CalMethod.COMPLEX)
                {
                    doSOLRThru(calLoadThruTerms, calDeriveThruTerms, TP);
                }
                else
                {
                    doSOLTThru(calLoadThruTerms, calDeriveThruTerms, TP);
                }

                
            }

            //!!!!!! now try and get more terms !!!!

            //first copy the remainging (Unknown) off axis terms list to another temp List
            List < AC_MiddleTierPublic.MTEnum.ErrorTerms> tmpLoadTermsLstCalc = new List<AC_MiddleTierPublic.MTEnum.ErrorTerms>(calLoadThruTerms);
            // This snapshot is not updated during the first pass, so a term derived in that pass
            // cannot serve as a factor until the second pass.
            List<AC_MiddleTierPublic.MTEnum.ErrorTerms> tmpLoadTermsLstDerive = new List<AC_MiddleTierPublic.MTEnum.ErrorTerms>(calDeriveThruTerms);

            AC_MiddleTierPublic.MTEnum.ErrorTerms ThruTrm;

            for (int i = 0; i < tmpLoadTermsLstCalc.Count; ++i)
            {
                DoubleComplexVector tmpFloatComplexValues = new DoubleComplexVector(NPoints);
                ThruTrm = tmpLoadTermsLstCalc[i];
			    // Each term is tried with the term indices in effect after init_Quad_T1, and if
			    // its factors are not both known, again after init_Quad_T2.
			    init_Quad_T1(ThruTrm);
                //To get this terms, EtCY and ETXC must have already been calculated
                if (tmpLoadTermsLstDerive.Contains(get_T_Term(ETxc)) &&
                    tmpLoadTermsLstDerive.Contains(get_T_Term(ETcy)))
                {
                    // Element-by-element: for example, ETxc=0.9, ETcy=0.8 and ETcc=0.6 give
                    // ETxy=1.2. A point where ETcc is zero gives a non-finite value.
                    tmpFloatComplexValues = (DoubleComplexVector)(OCX[ETxc] * OCX[ETcy] / OCX[ETcc]);
                    //Assign to OCX[OTXY]
                    for (int j1 = 0; j1 < NPoints;++j1 )
                    {
                        // Each point is narrowed to single precision as it is copied into
                        // OCX[ETxy].
                        OCX[ETxy][j1] = new CenterSpace.NMath.Core.FloatComplex(tmpFloatComplexValues[j1].Real, tmpFloatComplexValues[j1].Imag);
                    }
                    //now remove from the list of "left" error terms
                    calLoadThruTerms.Remove(ThruTrm);
                    // add this term to the list of "derived" error terms
                    calDeriveThruTerms.Add(ThruTrm);
                }
                else
                {
                    // Second pairing for the same term, tried only when the first pairing's
                    // factors are not both derived.
                    init_Quad_T2(ThruTrm);
                    if (tmpLoadTermsLstDerive.Contains(get_T_Term(ETxc)) &&
                    tmpLoadTermsLstDerive.Contains(get_T_Term(ETcy)))
                    {
                        tmpFloatComplexValues = (DoubleComplexVector)(OCX[ETxc] * OCX[ETcy] / OCX[ETcc]);
                        //Assign to OCX[OTXY]
                        for (int j2 = 0; j2 < NPoints; ++j2)
                        {
                            OCX[ETxy][j2] = new CenterSpace.NMath.Core.FloatComplex(tmpFloatComplexValues[j2].Real, tmpFloatComplexValues[j2].Imag);
                        }
                        //now remove from the list of "left" error terms
                        calLoadThruTerms.Remove(ThruTrm);
                        // add this term to the list of "derived" error terms
                        calDeriveThruTerms.Add(ThruTrm);
                    }
                }
            }
            //try again if other loads are present

            tmpLoadTermsLstCalc = new List<AC_MiddleTierPublic.MTEnum.ErrorTerms>(calLoadThruTerms);
 

            // Same derivation as the first pass, but checked against the live calDeriveThruTerms.
            for (int k1 = 0; k1 < tmpLoadTermsLstCalc.Count; ++k1)
            {
                DoubleComplexVector tmpFloatComplexValues = new DoubleComplexVector(NPoints);
                ThruTrm = tmpLoadTermsLstCalc[k1];
                init_Quad_T1(ThruTrm);
                //To get this terms, EtXC and ETCY must have already been Calibrated
                if (calDeriveThruTerms.Contains(get_T_Term(ETxc)) &&
                    calDeriveThruTerms.Contains(get_T_Term(ETcy)))
                {
                    tmpFloatComplexValues = (DoubleComplexVector)(OCX[ETxc] * OCX[ETcy] / OCX[ETcc]);
                    //Assign to OCX[OTXY]
                    for (int j1 = 0; j1 < NPoints; ++j1)
                    {
                        OCX[ETxy][j1] = new CenterSpace.NMath.Core.FloatComplex(tmpFloatComplexValues[j1].Real, tmpFloatComplexValues[j1].Imag);
                    }
                    //now remove from the list of "left" error terms
                    calLoadThruTerms.Remove(ThruTrm);
                    // add this term to the list of "derived" error terms
                    calDeriveThruTerms.Add(ThruTrm);
                }
                else
                {
                    // Fallback pairing for the second pass, mirroring the first pass.
                    init_Quad_T2(ThruTrm);
                    if (calDeriveThruTerms.Contains(get_T_Term(ETxc)) &&
                    calDeriveThruTerms.Contains(get_T_Term(ETcy)))
                    {
                        tmpFloatComplexValues = (DoubleComplexVector)(OCX[ETxc] * OCX[ETcy] / OCX[ETcc]);
                        //Assign to OCX[OTXY]
                        for (int j1 = 0; j1 < NPoints; ++j1)
                        {
                            OCX[ETxy][j1] = new CenterSpace.NMath.Core.FloatComplex(tmpFloatComplexValues[j1].Real, tmpFloatComplexValues[j1].Imag);
                        }
                        //now remove from the list of "left" error terms
                        calLoadThruTerms.Remove(ThruTrm);
                        // add this term to the list of "derived" error terms
                        calDeriveThruTerms.Add(ThruTrm);
                    }
                }
            }


        }

        /// <summary>
        /// Handles a single thru port. Unlike the quad routine, it has no COMPLEX method branch: a
        /// complex thru model selects doComplexModelThru, otherwise doSOLTThru runs. The term list
        /// comes from the CalPort field while the port work uses thisPort, and the caller sets the
        /// two to the same port.
        /// </summary>
        private void Perform_12T_Quad_ThruUpdate_2port(AC_MiddleTierPublic.MTEnum.CalPort thisPort)
        {

            #region SetOffsets
            DoubleVector TZero = new DoubleVector(NPoints, 0);
            DoubleVector TOne = new DoubleVector(NPoints, 1);
            #endregion
            
            List<AC_MiddleTierPublic.MTEnum.ErrorTerms> calLoadThruTerms = Load_Calc_Derive_Terms(CalPort);
            List<AC_MiddleTierPublic.MTEnum.ErrorTerms> calDeriveThruTerms = new List<AC_MiddleTierPublic.MTEnum.ErrorTerms>();
            //now do cal for this port
            init_Quad(thisPort);
            bool haveComplex = GetCalStandardModelComplexThru(strPort);
            if (haveComplex == true)
            {
                doComplexModelThru(calLoadThruTerms, calDeriveThruTerms);
            }
            else
            {
                doSOLTThru(calLoadThruTerms, calDeriveThruTerms, thisPort);
            }

        }

    }
}
