/*
 * Completes a two-port error model from thru-standard measurements: starting from the directivity,
 * source match and reflection tracking already stored in OCX, it derives the load match terms
 * (EPxL, EPyL) and the transmission tracking terms (ETxy, ETyx) at each of the NPoints frequency
 * points and writes them back into OCX. doSOLRThru handles a thru whose transmission is unknown.
 * It picks the tracking split from a square root whose sign is checked against an expected delay
 * phase, refines load match over five passes using S-parameters corrected by DJCorrection, and
 * then hands those to doSOLRThru_Phase2. doSOLTThru models the thru as an ideal delay of
 * myThruLength, and doComplexModelThru reads the thru's S-parameters from GetCalStandardModel.
 * Phase2, doSOLTThru and doComplexModelThru store a term only when notDoneTerms lists it, then
 * remove it, and also add transmission terms to doneTerms. Within each method, later formulas read
 * OCX entries written earlier, so the order of the steps matters.
 */
using System;
using System.Linq;
using CenterSpace.NMath.Core;
using System.Collections.Generic;
using AC_MiddleTierPublic;


namespace Rendalor.Calibration
{
	partial class CalSOLT4 : BaseCal
	{

		# region "methods"

		#region "doSOLRThru"

		/// <summary>
		/// This model relies on a T-Reference characterized by a transmission coefficient (I.E. the R-Thru uses the cross-thru response for 'Thru' data)
		/// This function also contains the De-Embed Algorithm for calculating the L-Models once the remaining errors were accounted for by the full-port solution.
		/// </summary>
		private void doSOLRThru(List<MTEnum.ErrorTerms> notDoneTerms, List<MTEnum.ErrorTerms> doneTerms, MTEnum.CalPort thisPort)
		{

			// When a load match term is already solved, its incoming values are saved in the first
			// loop, used as scratch during the de-embedding, and put back near the end of the
			// method.
			bool bDoLMx = false;
			bool bDoLMy = false;

			// Zeros and Ones supply the real and imaginary parts of dcOne, a complex vector
			// holding 1+0j at every point.
			DoubleVector Zeros = (DoubleVector)new FloatVector(NPoints);
			DoubleVector Ones = new DoubleVector(NPoints, 1);
            // Holders for the already-solved load match values; they are filled only for a term
            // that is not in notDoneTerms.
            FloatComplexVector dcLMxHolder = new FloatComplexVector(NPoints);
			FloatComplexVector dcLMyHolder = new FloatComplexVector(NPoints);

			//We calculate up-front, the various terms in the CAL equations that are not iterative
            DoubleComplexVector dcRyxAyByRxy = (DoubleComplexVector)(sData[Ryx] * sData[AyBy]);    //Ryx*AyBy
            // These two products and dcDenom below are shared by the four R-term formulas, so each
            // is computed once per vector instead of once per term.
            DoubleComplexVector dcRxyAxBxRxx = (DoubleComplexVector)(sData[Rxy] * sData[AxBx]);    //Rxy*AxBx
            DoubleComplexVector dcOne = new DoubleComplexVector(Ones, Zeros);
			DoubleComplexVector dcDenom = dcOne - (DoubleComplexVector) (sData[Ryx] * sData[Rxy] * sData[AyBy] * sData[AxBx]); //1 - Ryx*AyBy*Rxy*AxBx;

			// Determine known error terms with transmission coefficient reference
            DoubleComplexVector dcR11 = ((DoubleComplexVector)sData[Rxx] - (DoubleComplexVector)sData[Rxy] * dcRyxAyByRxy) / dcDenom;  //(Rxx - Rxy*Ryx*AyBy)/denom;    //R11
            DoubleComplexVector dcR12 = ((DoubleComplexVector)sData[Rxy] - (DoubleComplexVector)sData[Rxx] * dcRxyAxBxRxx) / dcDenom;  //(Rxy - Rxx*Rxy*AxBx)/denom;
            DoubleComplexVector dcR21 = ((DoubleComplexVector)sData[Ryx] - (DoubleComplexVector)sData[Ryy] * dcRyxAyByRxy) / dcDenom;   //(Ryx - Ryy*Ryx*AyBy)/denom;
            DoubleComplexVector dcR22 = ((DoubleComplexVector)sData[Ryy] - (DoubleComplexVector)sData[Ryx] * dcRxyAxBxRxx) / dcDenom;   //(Ryy - Ryx*Rxy*AxBx)/denom;

            // Determinant R11*R22 - R12*R21, which is needed for the top-left entry of the first
            // 2x2 matrix in the loop.
            DoubleComplexVector dcS11c = dcR11 * dcR22 - dcR12 * dcR21;
			
			// With the 1e12 scale and the 0.36 factor below, PhiStim works out to
			// -360*f*(length/Light_Speed) degrees for f in FreqAdj. For example, if
			// length/Light_Speed is 100e-12 and f is 1e9, PhiStim is -(1)(100)(0.36) = -36
			// degrees.
			double TLengthSec=myThruLength[thisPort]/Light_Speed*1000000000000;
			double PhiStim, ComplexAngle;
			DoubleComplexMatrix mTempOCX1=new DoubleComplexMatrix(2,2);
			DoubleComplexMatrix mTempOCX2=new DoubleComplexMatrix(2,2);
			DoubleComplexMatrix mTempOCX3=new DoubleComplexMatrix(2,2);
			DoubleComplexMatrix mTempOCX4=new DoubleComplexMatrix(2,2);
			DoubleComplex TempNum1, TempNum2, TempNum3, TempNum4, TempNum5, Transmission;
            DoubleComplexVector Fary1 = (DoubleComplexVector)new FloatComplexVector(NPoints);

			bDoLMx = notDoneTerms.Contains(enumLMx);
			bDoLMy = notDoneTerms.Contains(enumLMy);

            DoubleComplex dcZ3hold;
            // Determine the L-Term reflects based on the L-Transmits
            for (var i = 0; i < NPoints; i++)
			{
				
				// The R terms are placed in the S-to-transfer layout [-det/S21, S11/S21; -S22/S21,
				// 1/S21]. Its determinant is then combined with those of the x-port and y-port
				// matrices below.
				mTempOCX1[0, 0] = -dcS11c[i] / dcR21[i];
				mTempOCX1[0, 1] = dcR11[i] / dcR21[i];
				mTempOCX1[1, 0] = -dcR22[i] / dcR21[i];
				mTempOCX1[1, 1] = dcOne[i] / dcR21[i];
				
				// mTempOCX2 is built from the x-port directivity, source match and reflection
				// tracking, and mTempOCX3 from the y-port ones. Note that mTempOCX3 has its
				// diagonal entries swapped relative to mTempOCX2.
				TempNum1 = (DoubleComplex) (OCX[EDx][i]*OCX[EPxS][i] - OCX[ETxx][i]);
				TempNum2 = (DoubleComplex) (OCX[EDy][i]*OCX[EPyS][i] - OCX[ETyy][i]);
				mTempOCX2[0, 0] = -TempNum1/(DoubleComplex) OCX[ETxx][i];
				mTempOCX2[0, 1] = (DoubleComplex) (OCX[EDx][i] / OCX[ETxx][i]);
				mTempOCX2[1, 0] = (DoubleComplex) (-OCX[EPxS][i] / OCX[ETxx][i]);
				mTempOCX2[1, 1] = dcOne[i]/(DoubleComplex) OCX[ETxx][i];

				mTempOCX3[0, 0] = dcOne[i] / (DoubleComplex)OCX[ETyy][i];
				mTempOCX3[0, 1] = (DoubleComplex)(-OCX[EPyS][i] / OCX[ETyy][i]);
				mTempOCX3[1, 0] = (DoubleComplex)(OCX[EDy][i] / OCX[ETyy][i]);
				mTempOCX3[1, 1] = -TempNum2 / (DoubleComplex)OCX[ETyy][i];

                TempNum3 = NMathFunctions.Determinant(mTempOCX1);
                TempNum4 = NMathFunctions.Determinant(mTempOCX2);
                TempNum5 = NMathFunctions.Determinant(mTempOCX3);
                // The square root fixes Fary1 only up to its sign. The phase check below decides
                // which of the two roots to keep.
                Fary1[i] = NMathFunctions.Sqrt(TempNum3 * TempNum5 / TempNum4);

				// Transmission is Fary1 divided by the [1,1] entry of
				// inv(mTempOCX2)*mTempOCX1*mTempOCX3. It is used only to test its phase against
				// PhiStim.
				mTempOCX4 = myMatrixInverse(mTempOCX2);
				mTempOCX4 = NMathFunctions.Product(mTempOCX4, mTempOCX1);
				mTempOCX4 = NMathFunctions.Product(mTempOCX4, mTempOCX3);

				Transmission = Fary1[i] / mTempOCX4[1, 1];
				
				// determine the phase shift from one port to the other.
				PhiStim = -(FreqAdj[i]/1e9)*TLengthSec*.36;
				// The difference in degrees between the expected delay phase and the phase of
				// Transmission. When checkPosQuad rejects it, the negated root is used instead.
				ComplexAngle = PhiStim - DoubleComplex.Arg(Transmission)*180/Math.PI;
				//Adjust the data if it is not in the correct phase quadrant;
				if(!checkPosQuad(ComplexAngle)) 
				{
					Fary1[i] = -dcOne[i] * NMathFunctions.Sqrt(TempNum3 * TempNum5/ TempNum4 );
					mTempOCX4=myMatrixInverse(mTempOCX2);
					mTempOCX4=NMathFunctions.Product(mTempOCX4,mTempOCX1);
					mTempOCX4=NMathFunctions.Product(mTempOCX4,mTempOCX3);
					Transmission = Fary1[i] / mTempOCX4[1, 1]; 
				}
                // Completed the determination phase

				dcZ3hold = Fary1[i] * (DoubleComplex)OCX[ETyy][i];
                OCX[ETxy][i] = new FloatComplex(dcZ3hold.Real, dcZ3hold.Imag);

                dcZ3hold = (DoubleComplex)OCX[ETxx][i] / Fary1[i];
                OCX[ETyx][i] = new FloatComplex(dcZ3hold.Real, dcZ3hold.Imag);
				
				// In both branches, the load match starts equal to the source match, which seeds
				// the de-embedding loop. The else branch first saves the existing value so it can
				// be restored later.
				if(bDoLMx)
				{
					OCX[EPxL][i]=OCX[EPxS][i];
				}
				else 
				{
					dcLMxHolder[i] = OCX[EPxL][i];
					OCX[EPxL][i] = OCX[EPxS][i];
				}

				if(bDoLMy)
				{
					OCX[EPyL][i]=OCX[EPyS][i];
				}
				else 
				{
					dcLMyHolder[i] = OCX[EPyL][i];
					OCX[EPyL][i] = OCX[EPyS][i];
				}
               
			}



			// The R terms are passed to the correction routine by name. DJCorrection then produces
			// the corrected C11..C22 read back below, and these serve as the thru's S-parameters
			// for the rest of this method and for Phase2.
			DataIn(strR11, dcR11);
			DataIn(strR12, dcR12);
			DataIn(strR21, dcR21);
			DataIn(strR22, dcR22);

			DJCorrection(thisPort);

			DoubleComplexVector dcC11 = (DoubleComplexVector)DataOut(strC11);
			DoubleComplexVector dcC12 = (DoubleComplexVector)DataOut(strC12);
			DoubleComplexVector dcC21 = (DoubleComplexVector)DataOut(strC21);
			DoubleComplexVector dcC22 = (DoubleComplexVector)DataOut(strC22);
			DoubleComplexVector dcS21c = new DoubleComplexVector(NPoints);
			DoubleComplexVector dcRxyDyDx = new DoubleComplexVector(NPoints);
			DoubleComplexVector dcLoadCoupling = new DoubleComplexVector(NPoints);
			DoubleComplexVector dcXTerm = new DoubleComplexVector(NPoints);
			DoubleComplexVector dcYTerm = new DoubleComplexVector(NPoints);
			// DE-EMBED the L-Model data...
			DoubleComplex RxyDxterm;
			DoubleComplex RxyDyterm;
			DoubleComplex TxyDxterm;
			DoubleComplex TxyDyterm;
			DoubleComplex LxDxterm;
			DoubleComplex LyDyterm;
			DoubleComplex NumerX, NumerY, DenomX, DenomY;
			
			// In this loop, dcS21c is the product of the two TxyD terms and not an S21. The
			// numerators do not change, and each load match is solved from the other: EPyL first
			// from the seeded EPxL, then EPxL from the new EPyL, then EPyL again.
			for (var i = 0; i < NPoints; i++)
			{
				RxyDxterm = (DoubleComplex)(sData[Rxx][i] - OCX[EDx][i]);
				RxyDyterm = (DoubleComplex)(sData[Ryy][i] - OCX[EDy][i]);
				TxyDxterm = dcOne[i] + RxyDxterm * (DoubleComplex)OCX[EPxS][i] / (DoubleComplex)OCX[ETxx][i];
				TxyDyterm = dcOne[i] + RxyDyterm * (DoubleComplex)OCX[EPyS][i] / (DoubleComplex)OCX[ETyy][i];
				dcS21c[i] =TxyDxterm*TxyDyterm;
				// This uses ETxy*ETyx from the first loop, which at this point equals ETxx*ETyy.
				dcRxyDyDx[i] = (DoubleComplex) (sData[Ryx][i]*sData[Rxy][i]/ (OCX[ETxy][i]*OCX[ETyx][i]));
				dcXTerm[i] = RxyDxterm * TxyDyterm / (DoubleComplex)OCX[ETxx][i];
				dcYTerm[i] = RxyDyterm * TxyDxterm / (DoubleComplex)OCX[ETyy][i];
				NumerX = dcXTerm[i] - dcC11[i] * dcS21c[i];
				NumerY = dcYTerm[i] - dcC22[i] * dcS21c[i];

				// find EPyL and EPxL
				DenomX = dcRxyDyDx[i] * (dcOne[i] + dcC11[i] * (DoubleComplex)OCX[EPxL][i]);
				dcZ3hold = NumerX / DenomX;
				OCX[EPyL][i] = new FloatComplex(dcZ3hold.Real, dcZ3hold.Imag);
				DenomY = dcRxyDyDx[i] * (dcOne[i] + dcC22[i] * (DoubleComplex)OCX[EPyL][i]);
				dcZ3hold = NumerY / DenomY;
				OCX[EPxL][i] = new FloatComplex(dcZ3hold.Real, dcZ3hold.Imag);
				DenomX = dcRxyDyDx[i] * (dcOne[i] + dcC11[i] * (DoubleComplex)OCX[EPxL][i]);
				dcZ3hold = NumerX / DenomX;
				OCX[EPyL][i] = new FloatComplex(dcZ3hold.Real, dcZ3hold.Imag);
			}

			// The two holders carry the transmission estimates from the seeding loop into the
			// refinement passes.
			DoubleComplexVector dcETyxHolder = new DoubleComplexVector(NPoints);
			DoubleComplexVector dcETxyHolder = new DoubleComplexVector(NPoints);
			DoubleComplex dcTransDenom;

			// determine the transmission terms from the de-embedded load match
			for (var i = 0; i < NPoints; i++)
			{
				RxyDxterm = (DoubleComplex)(sData[Rxx][i] - OCX[EDx][i]);
				RxyDyterm = (DoubleComplex)(sData[Ryy][i] - OCX[EDy][i]);
				TxyDxterm = dcOne[i] + RxyDxterm * (DoubleComplex)OCX[EPxS][i] / (DoubleComplex)OCX[ETxx][i];
				TxyDyterm = dcOne[i] + RxyDyterm * (DoubleComplex)OCX[EPyS][i] / (DoubleComplex)OCX[ETyy][i];
				dcLoadCoupling[i] = (DoubleComplex)(sData[Ryx][i] * sData[Rxy][i] * OCX[EPyL][i] * OCX[EPxL][i] / (OCX[ETxy][i] * OCX[ETyx][i]));
				dcTransDenom = TxyDxterm * TxyDyterm - dcLoadCoupling[i];
				// The LxD and LyD factors use the difference between source match and the current
				// load match. When the two are equal, each factor reduces to exactly 1.
				LxDxterm = dcOne[i] + RxyDxterm * (DoubleComplex)(OCX[EPxS][i] - OCX[EPxL][i]) / (DoubleComplex)OCX[ETxx][i];
				LyDyterm = dcOne[i] + RxyDyterm * (DoubleComplex)(OCX[EPyS][i] - OCX[EPyL][i]) / (DoubleComplex)OCX[ETyy][i];
				dcETyxHolder[i] = (DoubleComplex)sData[Ryx][i] * LyDyterm / (dcC21[i] * dcTransDenom);
				dcETxyHolder[i] = (DoubleComplex)sData[Rxy][i] * LxDxterm / (dcC12[i] * dcTransDenom);
			}

			// Iteratively refine the load match and transmission terms
			for (var j = 0; j < 5; j++)
			{
				for (var i = 0; i < NPoints; i++)
				{
					OCX[ETyx][i] = new FloatComplex(dcETyxHolder[i].Real, dcETyxHolder[i].Imag);
					OCX[ETxy][i] = new FloatComplex(dcETxyHolder[i].Real, dcETxyHolder[i].Imag);
					dcRxyDyDx[i] = (DoubleComplex)(sData[Ryx][i] * sData[Rxy][i] / (OCX[ETxy][i] * OCX[ETyx][i]));
					NumerX = dcXTerm[i] - dcC11[i] * dcS21c[i];
					NumerY = dcYTerm[i] - dcC22[i] * dcS21c[i];

					// find EPyL and EPxL
					DenomX = dcRxyDyDx[i] * (dcOne[i] + dcC11[i] * (DoubleComplex)OCX[EPxL][i]);
					dcZ3hold = NumerX / DenomX;
					OCX[EPyL][i] = new FloatComplex(dcZ3hold.Real, dcZ3hold.Imag);
					DenomY = dcRxyDyDx[i] * (dcOne[i] + dcC22[i] * (DoubleComplex)OCX[EPyL][i]);
					dcZ3hold = NumerY / DenomY;
					OCX[EPxL][i] = new FloatComplex(dcZ3hold.Real, dcZ3hold.Imag);
					DenomX = dcRxyDyDx[i] * (dcOne[i] + dcC11[i] * (DoubleComplex)OCX[EPxL][i]);
					dcZ3hold = NumerX / DenomX;
					OCX[EPyL][i] = new FloatComplex(dcZ3hold.Real, dcZ3hold.Imag);

					RxyDxterm = (DoubleComplex)(sData[Rxx][i] - OCX[EDx][i]);
					RxyDyterm = (DoubleComplex)(sData[Ryy][i] - OCX[EDy][i]);
					TxyDxterm = dcOne[i] + RxyDxterm * (DoubleComplex)OCX[EPxS][i] / (DoubleComplex)OCX[ETxx][i];
					TxyDyterm = dcOne[i] + RxyDyterm * (DoubleComplex)OCX[EPyS][i] / (DoubleComplex)OCX[ETyy][i];
					dcLoadCoupling[i] = (DoubleComplex)(sData[Ryx][i] * sData[Rxy][i] * OCX[EPyL][i] * OCX[EPxL][i] / (OCX[ETxy][i] * OCX[ETyx][i]));
					dcTransDenom = TxyDxterm * TxyDyterm - dcLoadCoupling[i];
					LxDxterm = dcOne[i] + RxyDxterm * (DoubleComplex)(OCX[EPxS][i] - OCX[EPxL][i]) / (DoubleComplex)OCX[ETxx][i];
					LyDyterm = dcOne[i] + RxyDyterm * (DoubleComplex)(OCX[EPyS][i] - OCX[EPyL][i]) / (DoubleComplex)OCX[ETyy][i];

					dcZ3hold = (DoubleComplex)sData[Ryx][i] * LyDyterm / (dcC21[i] * dcTransDenom);
					OCX[ETyx][i] = new FloatComplex(dcZ3hold.Real, dcZ3hold.Imag);
					dcZ3hold = (DoubleComplex)sData[Rxy][i] * LxDxterm / (dcC12[i] * dcTransDenom);
					OCX[ETxy][i] = new FloatComplex(dcZ3hold.Real, dcZ3hold.Imag);
					// The round trip through FloatComplex keeps each holder equal to the
					// single-precision value stored in OCX. This way the next pass starts from
					// exactly what was stored.
					dcETyxHolder[i] = (DoubleComplex) new FloatComplex(OCX[ETyx][i].Real, OCX[ETyx][i].Imag);
					dcETxyHolder[i] = (DoubleComplex) new FloatComplex(OCX[ETxy][i].Real, OCX[ETxy][i].Imag);
				}
			}

			// Only load matches that were already solved are put back. ETxy and ETyx keep the
			// values from the final pass.
			if (!bDoLMx)
				for (var i = 0; i < NPoints; i++)
				{
					OCX[EPxL][i] = dcLMxHolder[i];
				}
			if (!bDoLMy)
				for (var i = 0; i < NPoints; i++)
				{
					OCX[EPyL][i] = dcLMyHolder[i];
				}


			// Phase2 receives the corrected thru S-parameters computed above, and it is where the
			// term lists are updated.
			doSOLRThru_Phase2(notDoneTerms, doneTerms, thisPort, dcC11, dcC12, dcC21, dcC22);
		}

		/// <summary>
		/// Definitely relies on the T-Reference being characterized by a transmission coefficient (I.E. the R-Thru uses the cross-thru response for 'Thru' data)
		/// </summary>
		private void doSOLRThru_Phase2(List<MTEnum.ErrorTerms> notDoneTerms, List<MTEnum.ErrorTerms> doneTerms, MTEnum.CalPort thisPort, DoubleComplexVector S11c, DoubleComplexVector S12c, DoubleComplexVector S21c, DoubleComplexVector S22c)
		{
			bool isPort = false;
            DoubleComplexVector dcS22c = new DoubleComplexVector(NPoints);
            DoubleComplexVector dcNum1 = new DoubleComplexVector(NPoints);
            DoubleComplexVector dcNum2 = new DoubleComplexVector(NPoints);
            DoubleComplexVector dcFirstG = new DoubleComplexVector(NPoints);
            DoubleComplexVector dcDenom = new DoubleComplexVector(NPoints);
            DoubleComplexVector dcRyxAxBx = new DoubleComplexVector(NPoints);
            DoubleComplexVector dcLm = new DoubleComplexVector(NPoints);



			// phase 2 of 3 - characterize the LMx
			isPort = notDoneTerms.Contains(enumLMx);
			if (isPort)
			{
			
				// The thru's Tyy measurement goes into the R22 slot, replacing the value loaded
				// earlier. A one-port correction is then run on port y, and the corrected
				// reflection read back from C22 gives EPxL = (G - S22)/(S12*S21 + S11*(G - S22)).
				DataIn(strR22, sData[Tyy]);

				DJ1PCorrection(yyport, thisPort);

				dcS22c = (DoubleComplexVector)DataOut(strC22);
				dcNum1 = dcS22c - S22c;
				dcDenom = S12c * S21c + S11c * (dcS22c - S22c);
				dcNum2 = dcNum1 / dcDenom;

				for (var i = 0; i < NPoints; i++)
				{
					OCX[EPxL][i] = new FloatComplex(dcNum2[i].Real, dcNum2[i].Imag);
				}
			
				notDoneTerms.Remove(enumLMx);
			}






			// phase 2 of 3 - characterize the LMy
			isPort = notDoneTerms.Contains(enumLMy);
			if (isPort)
			{

				// This mirrors the x-port block: Txx is corrected on port x, and the result read
				// from C11 gives EPyL. The variable named dcS22c holds that C11 value here.
				DataIn(strR11, sData[Txx]);

				DJ1PCorrection(xxport, thisPort);

				dcS22c = (DoubleComplexVector)DataOut(strC11);
				dcNum1 = dcS22c - S11c;
				dcDenom = S12c * S21c + S22c * (dcS22c - S11c);
				dcNum2 = dcNum1 / dcDenom;

				for (var i = 0; i < NPoints; i++)
				{
					OCX[EPyL][i] = new FloatComplex(dcNum2[i].Real, dcNum2[i].Imag);
				}

				notDoneTerms.Remove(enumLMy);
			}





			// phase 3 of 3 - characterize the Transmit channel of the T-Reference
			
			dcRyxAxBx = S11c * S22c - S12c * S21c;

			// ETyx is formed from Tyx, the x-port terms and the corrected thru only, without any
			// load match. It is computed every time but stored only if notDoneTerms lists it.
			dcNum1 = -S21c * (DoubleComplexVector)sData[Tyx] * (DoubleComplexVector)OCX[ETxx];
			dcNum2 = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);
			dcDenom = dcRyxAxBx * (DoubleComplexVector)OCX[EPxS] - S11c;
			dcFirstG = dcRyxAxBx * (DoubleComplexVector)OCX[ETxx];
			dcLm = dcNum1 / (dcNum2 * dcDenom + dcFirstG);

			isPort = notDoneTerms.Contains(enumyx);
			if (isPort)
			{
				for (var i = 0; i < NPoints; i++)
				{
					OCX[ETyx][i] = new FloatComplex(dcLm[i].Real, dcLm[i].Imag);
				}
			
				notDoneTerms.Remove(enumyx);
				doneTerms.Add(enumyx);
			}

			// This is the y-port counterpart: ETxy comes from Txy, Tyy and the y-port directivity,
			// source match and tracking.
			dcNum1 = -S12c * (DoubleComplexVector)sData[Txy] * (DoubleComplexVector)OCX[ETyy];
			dcNum2 = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);
			dcDenom = dcRyxAxBx * (DoubleComplexVector)OCX[EPyS] - S22c;
			dcFirstG = dcRyxAxBx * (DoubleComplexVector)OCX[ETyy];
			dcLm = dcNum1 / (dcNum2 * dcDenom + dcFirstG);

			isPort = notDoneTerms.Contains(enumxy);
			if (isPort)
			{
				for (var i = 0; i < NPoints; i++)
				{
					OCX[ETxy][i] = new FloatComplex(dcLm[i].Real, dcLm[i].Imag);
				}
				
				notDoneTerms.Remove(enumxy);
				doneTerms.Add(enumxy);
			}
		}

		#endregion


		/// <summary>
		/// Determines the remainging error terms for the complete port solutions using the through standard, relying upon the through model
		/// </summary>
		protected void doSOLTThru(List<MTEnum.ErrorTerms> notDoneTerms, List<MTEnum.ErrorTerms> doneTerms, MTEnum.CalPort thisPort)
		{

			// Phase 2a of 3
			DoubleVector dvZeros = new DoubleVector(NPoints,0.0);
			DoubleComplexVector dcNumer = new DoubleComplexVector(NPoints);
			DoubleComplexVector dcDenom = new DoubleComplexVector(NPoints);
			DoubleComplexVector dcHolder = new DoubleComplexVector(NPoints);
			DoubleVector dTwoLk = new DoubleVector(NPoints);

			bool isPort = false;

			// dTwoLk is the delay phase θ in radians per point. From it, dcGammaL = exp(jθ),
			// dcGammaL_Twice = exp(j2θ), and dcGammaL_Neg = exp(-j2θ), because the vector is
			// doubled and then negated. For example, θ = π/4 gives 0.707+0.707j, j and -j.
			dTwoLk = TwoPidC * myThruLength[thisPort] * FreqAdj;
			DoubleComplexVector dcGammaL = new DoubleComplexVector(dvZeros, dTwoLk);

            dcGammaL = NMathFunctions.Exp(dcGammaL);

			dTwoLk = 2*dTwoLk;
			DoubleComplexVector dcGammaL_Twice = new DoubleComplexVector(dvZeros, dTwoLk);
			dcGammaL_Twice = NMathFunctions.Exp(dcGammaL_Twice);

			dTwoLk = -dTwoLk;
			DoubleComplexVector dcGammaL_Neg = new DoubleComplexVector(dvZeros, dTwoLk);
			dcGammaL_Neg = NMathFunctions.Exp(dcGammaL_Neg);

            // Full port S22 can be fully characterized at this point, but not S21
            dcNumer = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);
            // This is the one-port correction (M - D)/(T + S(M - D)) applied to Tyy, which gives
            // the reflection seen at port y through the thru. Rotating it back by the two-way
            // delay gives the x-port load match.
            dcDenom = dcNumer / ((DoubleComplexVector)OCX[ETyy] + (DoubleComplexVector)OCX[EPyS] * dcNumer);

            dcHolder = dcGammaL_Twice * dcDenom;

			// Phase 2b of 3: Determine the X-port Load Match
			isPort = notDoneTerms.Contains(enumLMx);
			if (isPort)
			{
				for (var i = 0; i < NPoints; i++)
				{
					OCX[EPxL][i] = new FloatComplex(dcHolder[i].Real, dcHolder[i].Imag);
				}
			
				notDoneTerms.Remove(enumLMx);
			}

			// Phase 2b of 3: Determine the Y-port Load Match
			// Full port S11 can be fully characterized at this point, but not S12
            dcNumer = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);
            // The same correction applied to Txx yields the y-port load match.
            dcDenom = dcNumer / ((DoubleComplexVector)OCX[ETxx] + (DoubleComplexVector)OCX[EPxS] * dcNumer);

            dcHolder = dcGammaL_Twice * dcDenom;

            isPort = notDoneTerms.Contains(enumLMy);
			if (isPort)
			{
				for (var i = 0; i < NPoints; i++)
				{
					OCX[EPyL][i] = new FloatComplex(dcHolder[i].Real, dcHolder[i].Imag);
				}
			
				notDoneTerms.Remove(enumLMy);
			}

			// Finish Half-Port calculations, and determine the Transmission Y-Port
			dcDenom = (DoubleComplexVector)(OCX[EPxS] * OCX[EPyL]);
			dcHolder = dcGammaL * (DoubleComplexVector)sData[Tyx] * ((DoubleComplex)1.0 - dcDenom*dcGammaL_Neg);

			isPort = notDoneTerms.Contains(enumyx);
			if (isPort)
			{
				for (var i = 0; i < NPoints; i++)
				{
					OCX[ETyx][i] = new FloatComplex(dcHolder[i].Real, dcHolder[i].Imag);
				}
			
				notDoneTerms.Remove(enumyx);
				doneTerms.Add(enumyx);
			}

			// Finish Half-Port calculations, and determine the Transmission X-Port
			dcDenom = (DoubleComplexVector)(OCX[EPxL] * OCX[EPyS]);
			dcHolder = dcGammaL * (DoubleComplexVector)sData[Txy] * ((DoubleComplex)1.0 - dcDenom * dcGammaL_Neg);

			isPort = notDoneTerms.Contains(enumxy);
			if (isPort)
			{
				for (var i = 0; i < NPoints; i++)
				{
					OCX[ETxy][i] = new FloatComplex(dcHolder[i].Real, dcHolder[i].Imag);
				}
			
				notDoneTerms.Remove(enumxy);
				doneTerms.Add(enumxy);
			}
		}


		/// <summary>
		/// Does a SOLT calibration using complex polynomial transmission line model;
		/// Designed to be a place-holder for a method by which we could model impedances slowly rotating on the smith chart with frequency
		/// </summary>
		/// <param name="notDoneTerms"></param>
		/// <param name="doneTerms"></param>
		protected void doComplexModelThru(List<MTEnum.ErrorTerms> notDoneTerms, List<MTEnum.ErrorTerms> doneTerms)
		{
			// S21x and S21y come from the same call, and so do S22x and S22y. Both ports therefore
			// use one model of the thru, taken for strPort.
			DoubleComplexVector S22x = (DoubleComplexVector)GetCalStandardModel_S11(strPort);
			DoubleComplexVector S21x = (DoubleComplexVector)GetCalStandardModel(strPort);
			DoubleComplexVector S21y = (DoubleComplexVector)GetCalStandardModel(strPort);
			DoubleComplexVector S22y = (DoubleComplexVector)GetCalStandardModel_S11(strPort);
			DoubleComplexVector Temp1 = new DoubleComplexVector(NPoints);
			DoubleComplexVector Temp2 = new DoubleComplexVector(NPoints);
			DoubleComplexVector EL = new DoubleComplexVector(NPoints);
			DoubleComplexVector Result = new DoubleComplexVector(NPoints);
			DoubleComplexVector S22 = new DoubleComplexVector(NPoints);
			bool isPort = false;
			
			// S22 here is the determinant of the modeled thru (S22x*S22y - S21y*S21x), not a
			// reflection.
			S22 = S22x * S22y - S21y * S21x;

			Temp1 = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);
			Temp2 = Temp1 * (S22y * (DoubleComplexVector)OCX[EPyS] - (DoubleComplex)1) + S22y * (DoubleComplexVector)OCX[ETyy];
			// EL is the denominator shared by the x-port load match and ETxy. The y-port block
			// replaces it, so ETxy must be computed before that happens.
			EL = Temp1 * (S22 * (DoubleComplexVector)OCX[EPyS] - S22x) + S22 * (DoubleComplexVector)OCX[ETyy];
			Result = Temp2 / EL;
			isPort = notDoneTerms.Contains(enumLMx);
			if (isPort)
			{
				for (var i = 0; i < NPoints; i++)
				{
					OCX[EPxL][i] = new FloatComplex(Result[i].Real, Result[i].Imag);
				}
			
				notDoneTerms.Remove(enumLMx);
			}

			Temp2 = -S21y * (DoubleComplexVector)sData[Txy] * (DoubleComplexVector)OCX[ETyy];
			Result = Temp2 / EL;
			isPort = notDoneTerms.Contains(enumxy);
			if (isPort)
			{
				for (var i = 0; i < NPoints; i++)
				{
					OCX[ETxy][i] = new FloatComplex(Result[i].Real, Result[i].Imag);
				}
				notDoneTerms.Remove(enumxy);
				doneTerms.Add(enumxy);
			}

			Temp1 = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);
			Temp2 = Temp1 * (S22x * (DoubleComplexVector)OCX[EPxS] - (DoubleComplex)1) + S22x * (DoubleComplexVector)OCX[ETxx];
			// This EL, built from the x-port terms, serves both the y-port load match and ETyx. In
			// this method the transmission terms do not read any load match.
			EL = Temp1 * (S22 * (DoubleComplexVector)OCX[EPxS] - S22y) + S22 * (DoubleComplexVector)OCX[ETxx];
			Result = Temp2 / EL;
			isPort = notDoneTerms.Contains(enumLMy);
			if (isPort)
			{
				for (var i = 0; i < NPoints; i++)
				{
					OCX[EPyL][i] = new FloatComplex(Result[i].Real, Result[i].Imag);
				}
			
				notDoneTerms.Remove(enumLMy);
			}

			Temp2 = -S21x * (DoubleComplexVector)sData[Tyx] * (DoubleComplexVector)OCX[ETxx];
			Result = Temp2 / EL;

			isPort = notDoneTerms.Contains(enumyx);
			if (isPort)
			{
				for (var i = 0; i < NPoints; i++)
				{
					OCX[ETyx][i] = new FloatComplex(Result[i].Real, Result[i].Imag);
				}
			
				notDoneTerms.Remove(enumyx);
				doneTerms.Add(enumyx);
			}
		}

		#endregion
	}
}
