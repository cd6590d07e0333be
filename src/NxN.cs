using System;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.PostProcessing.Calibration;
namespace Rendalor.Calibration
{
	/// <summary>
	/// Summary description for NxN.
	/// </summary>
	[Serializable]
	class NxN : RFApplication
	{
		private MTEnum.AppDevice solveDevice;
		private MTEnum.ApplicationDirection myDirection = MTEnum.ApplicationDirection.DIR_FORWARD;

		private IMTS2PData s12, s13, s23; 
		private IMTS2PData sdeemb, sdeembOut;
		/// <summary>
		/// LENGTH1 to LENGTH3 start at 0, so the sign check expects a phase of 0 unless a length is
		/// set.
		/// </summary>
		public NxN(int nPoints)
		{
			m_HashTable.Clear();
			m_NumberPoints = nPoints;
			m_Freq = new DoubleVector(nPoints); 
			m_FreqAdj  = new DoubleVector(nPoints); 
			m_S11 = new FloatComplexVector(nPoints);
			m_S12 = new FloatComplexVector(nPoints);
			m_S21 = new FloatComplexVector(nPoints);
			m_S22 = new FloatComplexVector(nPoints);
			m_HashTable.Add("FREQ", m_Freq);
			m_HashTable.Add("S11", m_S11);
			m_HashTable.Add("S12", m_S12);
			m_HashTable.Add("S21", m_S21);
			m_HashTable.Add("S22", m_S22);
			m_HashTable.Add("REFIMP", 50.0);
			m_HashTable.Add("LENGTH1", 0.0);
			m_HashTable.Add("LENGTH2", 0.0);
			m_HashTable.Add("LENGTH3", 0.0);			
		}

		public override void DoIt()
		{
			// Order matters here. The modify path runs when there is no output object but a
			// deembedding output is set; otherwise the presence of sdeemb selects the IF solver.
			if((m_myS2P == null) && (sdeembOut != null))
				DoIt_IF_Modify();
			else if(sdeemb == null)
				DoIt_NoIF();
			else
				DoIt_IF();
		}

		private void DoIt_IF_Modify()
		{
			try
			{
				if(sdeemb.NumPoints == 1)
				{
					// If IF data is CW, then can use for all points.
					for(int k = 0; k < NPoints; k++)
					{
						// The output frequency grid always comes from s12, so s12 must be set
						// before this runs.
						sdeembOut.FreqList[k] = s12.FreqList[k];
						// Reverse stores the conjugate of the transmission terms and copies the
						// reflections unchanged.
						if(myDirection == MTEnum.ApplicationDirection.DIR_REVERSE )
						{
							sdeembOut.S11[k] = sdeemb.S11[0];
							sdeembOut.S21[k] = NMathFunctions.Conj(sdeemb.S21[0]);  // changed for new measurement formulation
							sdeembOut.S12[k] = NMathFunctions.Conj(sdeemb.S12[0]);
							sdeembOut.S22[k] = sdeemb.S22[0];
						}
						else
						{
							sdeembOut.S11[k] = sdeemb.S11[0];
							sdeembOut.S21[k] = sdeemb.S21[0];
							sdeembOut.S12[k] = sdeemb.S12[0];
							sdeembOut.S22[k] = sdeemb.S22[0];
						}
					}
				}
				else if(sdeemb.NumPoints != NPoints)
				{
					/// If numpoints != to measurement numpoints, check to see if 
					/// the freqeuncy list is effecively CW.  If it is, then we 
					/// can use the same de-emb info for all frequency points.
					if(testCW(sdeemb))
					{
						// When the point counts differ but the list is CW, point 0 is spread over
						// every measurement point. Otherwise sdeembOut is left unchanged and no
						// error is raised, unlike DoIt_IF.
						for(int k = 0; k < NPoints; k++)
						{
							sdeembOut.FreqList[k] = s12.FreqList[k];
							if(myDirection == MTEnum.ApplicationDirection.DIR_REVERSE )
							{
								sdeembOut.S11[k] = sdeemb.S11[0];
								sdeembOut.S21[k] = NMathFunctions.Conj(sdeemb.S21[0]);  // changed for new measurement formulation
								sdeembOut.S12[k] = NMathFunctions.Conj(sdeemb.S12[0]);
								sdeembOut.S22[k] = sdeemb.S22[0];
							}
							else
							{
								sdeembOut.S11[k] = sdeemb.S11[0];
								sdeembOut.S21[k] = sdeemb.S21[0];
								sdeembOut.S12[k] = sdeemb.S12[0];
								sdeembOut.S22[k] = sdeemb.S22[0];
							}
						}
					}
					/// Otherwise throw up our hands.
					return;
				}
				else
				{
					// Frequencies match, just copy the points over (on reverse)
					for(int k = 0; k < NPoints; k++)
					{
						// Reverse reads sdeemb back to front, so with 201 points output point 0
						// takes input point 200.
						sdeembOut.FreqList[k] = s12.FreqList[k];
						if(myDirection == MTEnum.ApplicationDirection.DIR_REVERSE )
						{
							// note reversal of sdeembed
							sdeembOut.S11[k] = sdeemb.S11[(NPoints - 1) - k];
							sdeembOut.S21[k] = NMathFunctions.Conj(sdeemb.S21[(NPoints - 1) - k]);  // changed for new measurement formulation
							sdeembOut.S12[k] = NMathFunctions.Conj(sdeemb.S12[(NPoints - 1) - k]);
							sdeembOut.S22[k] = sdeemb.S22[(NPoints - 1) - k];
						}
						else
						{
							sdeembOut.S11[k] = sdeemb.S11[k];
							sdeembOut.S21[k] = sdeemb.S21[k];
							sdeembOut.S12[k] = sdeemb.S12[k];
							sdeembOut.S22[k] = sdeemb.S22[k];
						}
					}
				}
			}
			catch
			{
				throw new CalException("NxN IF Modify failed");
			}
		}

		private void DoIt_NoIF()
		{
			try
			{
				int k;

				DoubleComplexVector	dS21ab = new DoubleComplexVector(NPoints);
				DoubleComplexVector	dS31ab = new DoubleComplexVector(NPoints);
				DoubleComplexVector	dS32ab = new DoubleComplexVector(NPoints);
				for(k = 0; k < NPoints; k++)
				{
					dS21ab[k] = s12.S21[k];
					dS31ab[k] = s13.S21[k];
					dS32ab[k] = s23.S21[k];
				}		
					DoubleVector	Phase21, Phase31, Phase32;
				Phase21 = NMathFunctions.Arg(dS21ab);
				Phase31 = NMathFunctions.Arg(dS31ab);
				Phase32 = NMathFunctions.Arg(dS32ab);

				DoubleVector Phase21_uw, Phase31_uw, Phase32_uw;
				// Phases must be continuous before they are summed and halved, since a leftover 2π
				// jump becomes a π error after the 0.5 factor.
				BaseCal.unwrap_dj(Phase21,out Phase21_uw,System.Math.PI/2.0);
				BaseCal.unwrap_dj(Phase31,out Phase31_uw,System.Math.PI/2.0);
				BaseCal.unwrap_dj(Phase32,out Phase32_uw,System.Math.PI/2.0);
			
				// Convert magnitude vectors back to dB

				DoubleVector dAB21 = 20.0 * NMathFunctions.Log10(NMathFunctions.Abs(dS21ab));
				DoubleVector dAB31 = 20.0 * NMathFunctions.Log10(NMathFunctions.Abs(dS31ab));
				DoubleVector dAB32 = 20.0 * NMathFunctions.Log10(NMathFunctions.Abs(dS32ab));

				/// The calculation is now done with Segment 1 == Port 2 (S11,21, S12, S22)
				/// etc.
				for (k = 0; k<NPoints; k++)
				{
					// Assume match and open
					DoubleComplex	temp = 0.0;
					// If solveDevice is none of S, THRU or L, Mag and Phase stay 0 and S21 becomes
					// 1.
					double Mag = 0.0, Phase = 0.0;
					m_S11[k]= new FloatComplex(temp.Real, temp.Imag);
					m_S22[k]= new FloatComplex(temp.Real, temp.Imag);

					// For each device, solve for match and short, and split results.
					if( solveDevice == MTEnum.AppDevice.APP_DEV_S)
					{
						// Each measured path is the cascade of two devices, so in dB and unwrapped
						// phase it is a sum: 21 = S+THRU, 31 = S+L, 32 = THRU+L. Each device is
						// half of its two paths minus the third. Example: -3, -5 and -6 dB give S
						// -1, THRU -2 and L -4 dB.
						Mag   = 0.5 *(dAB21[k] + dAB31[k] - dAB32[k]);
						Phase = 0.5 *(Phase21_uw[k] + Phase31_uw[k] - Phase32_uw[k]);
					}
					else if( solveDevice == MTEnum.AppDevice.APP_DEV_THRU)
					{
						Mag   = 0.5 *(dAB21[k] + dAB32[k] - dAB31[k]);
						Phase = 0.5 *(Phase21_uw[k] + Phase32_uw[k] - Phase31_uw[k]);
					}
					else if( solveDevice == MTEnum.AppDevice.APP_DEV_L)
					{
						Mag   = 0.5 *(dAB31[k] + dAB32[k] - dAB21[k]);
						Phase = 0.5 *(Phase31_uw[k] + Phase32_uw[k] - Phase21_uw[k]);
					}
					// This is same for all devices
					Mag = System.Math.Pow(10.0,Mag/20.0);
					// The device is taken as reciprocal, so S12 gets the same value as S21.
					temp = DoubleComplex.FromPolar(Mag,Phase);
					m_S12[k]= new FloatComplex(temp.Real, temp.Imag);
					m_S21[k]= new FloatComplex(temp.Real, temp.Imag);
				}

				// May need to adjust based upon electrical length of device.
				// Determined here by measuring phase direction at first point and comparing to
				// calculated value.
				double length = 0;
				if( solveDevice == MTEnum.AppDevice.APP_DEV_S)
					length = (double) m_HashTable["LENGTH1"];
				else if( solveDevice == MTEnum.AppDevice.APP_DEV_THRU)
					length = (double) m_HashTable["LENGTH2"];
				else if( solveDevice == MTEnum.AppDevice.APP_DEV_L)
					length = (double) m_HashTable["LENGTH3"];
				
				// Halving the summed phase fixes S21 only up to a sign, because halving φ and φ+2π
				// gives results π apart. This expected phase, for a line of the set length at the
				// first frequency, picks between the two.
				double expected_phase = -2.0 * System.Math.PI * s12.FreqList[0] * length / Light_Speed;
				double mymag = NMathFunctions.Abs(m_S21[0]);
				// Calculated phase in proper direction
				FloatComplex test = FloatComplex.FromPolar((float)mymag,(float)expected_phase);
			
				// Calculated phase in (possibly) wrong direction
				FloatComplex test1 = m_S21[0];
				// Compare phases; if the same, do nothing, otherwise use negative
				// of result.
				double phase_tes = NMathFunctions.Arg(test);
				double phase_tes1 = NMathFunctions.Arg(test1);
				// The result is negated when the solved and expected phases differ by more than
				// π/2 after reduction to ±π. Example: expected -0.20 rad and solved 2.90 rad
				// differ by -3.10, so S21 and S12 are negated at every point and the phase becomes
				// 2.90 − π ≈ -0.24 rad.
				if (System.Math.Abs(System.Math.IEEERemainder(phase_tes - phase_tes1, 2.0 * System.Math.PI)) > System.Math.PI/2)
				{
					for( int kp = 0; kp < NPoints; kp++)
					{
						m_S21[kp] = -m_S21[kp];
						m_S12[kp] = -m_S12[kp];
					}
				}
			
				setS2P();
			}
			catch
			{
				throw new CalException("NxN Solver Failed");
			}
		}

		private void DoIt_IF()
		{
			try
			{
				DoubleComplexVector	dS21ab = new DoubleComplexVector(NPoints);
				DoubleComplexVector	dS31ab = new DoubleComplexVector(NPoints);
				DoubleComplexVector	dS32ab = new DoubleComplexVector(NPoints);
				DoubleComplexVector	dSCal  = new DoubleComplexVector(NPoints);
				int k;
				// Used for no interpolation; if frequencies match, simply copy.
				if(sdeemb.NumPoints == 1)
				{
					// If IF data is CW, then can use for all points.
					for(k = 0; k < NPoints; k++)
					{
						dS21ab[k] = s12.S21[k];
						dS31ab[k] = s13.S21[k];
						dS32ab[k] = s23.S21[k];
						// We already know the sdeemb is only 1 point, so no worries
						dSCal[k] = sdeemb.S21[0];
					}		
				}
				else if(sdeemb.NumPoints != s12.NumPoints)
				{
					/// If numpoints != to measurement numpoints, check to see if 
					/// the freqeuncy list is effecively CW.  If it is, then we 
					/// can use the same de-emb info for all frequency points.
					if(testCW(sdeemb))
					{
						for(k = 0; k < NPoints; k++)
						{
							dS21ab[k] = s12.S21[k];
							dS31ab[k] = s13.S21[k];
							dS32ab[k] = s23.S21[k];
							dSCal[k] = sdeemb.S21[0];
						}		
					}
					else
						throw new CalException("NxN IF data does not match measurement points");
				}
				else
				{
					// Frexuencies match, just copy the points over.
					for(k = 0; k < NPoints; k++)
					{
						dS21ab[k] = s12.S21[k];
						dS31ab[k] = s13.S21[k];
						dS32ab[k] = s23.S21[k];
						dSCal[k] = sdeemb.S21[k];
					}		
				}

				DoubleVector Phase21, Phase31, Phase32, PhaseCal;
				Phase21 = NMathFunctions.Arg(dS21ab);
				Phase31 = NMathFunctions.Arg(dS31ab);
				Phase32 = NMathFunctions.Arg(dS32ab);
				PhaseCal = NMathFunctions.Arg(dSCal);

				// Unwrap phases
				DoubleVector Phase21_uw, Phase31_uw, Phase32_uw, PhaseCal_uw;
				// pi holds π/2, the same third argument unwrap_dj gets in DoIt_NoIF.
				double pi = System.Math.PI/2.0;
				BaseCal.unwrap_dj(Phase21,out Phase21_uw, pi);
				BaseCal.unwrap_dj(Phase31,out Phase31_uw, pi);
				BaseCal.unwrap_dj(Phase32,out Phase32_uw, pi);
				BaseCal.unwrap_dj(PhaseCal,out PhaseCal_uw, pi);
							
				// Convert magnitude vectors back to dB

				DoubleVector dAB21 = 20.0 * NMathFunctions.Log10(NMathFunctions.Abs(dS21ab));
				DoubleVector dAB31 = 20.0 * NMathFunctions.Log10(NMathFunctions.Abs(dS31ab));
				DoubleVector dAB32 = 20.0 * NMathFunctions.Log10(NMathFunctions.Abs(dS32ab));
				DoubleVector dABCal = 20.0 * NMathFunctions.Log10(NMathFunctions.Abs(dSCal));

				/// S21 = Match Network
				/// S31 = Short Network
				/// S32 = Thru Network

				for (k = 0; k<NPoints; k++)
				{
					// Assume match and open
					DoubleComplex	temp = 0.0;
					double Mag = 0.0, Phase = 0.0;
					m_S11[k]= new FloatComplex(temp.Real, temp.Imag);
					m_S22[k]= new FloatComplex(temp.Real, temp.Imag);

					// For each device, solve for match and short, and split results.
					if( solveDevice == MTEnum.AppDevice.APP_DEV_S)
					{
						if(myDirection == MTEnum.ApplicationDirection.DIR_FORWARD)
						{
							// The IF network's S21 is taken out of the pair sum once before
							// halving. Example: with -3, -5 and -6 dB and a -2 dB IF network, S is
							// 0.5·(-3 - 5 + 6 + 2) = 0 dB.
							Mag = 0.5 *(dAB21[k] + dAB31[k] - dAB32[k] - dABCal[k]);
							Phase = 0.5 *(Phase21_uw[k] + Phase31_uw[k] - Phase32_uw[k] - PhaseCal_uw[k]);
						}
						else
						{
							// In reverse the IF data is read back to front and its phase is added
							// rather than subtracted. This equals subtracting its conjugate, which
							// is what DoIt_IF_Modify stores for reverse.
							Mag = 0.5 *(dAB21[k] + dAB31[k] - dAB32[k] - dABCal[NPoints - 1 - k]);
							Phase = 0.5 *(Phase21_uw[k] + Phase31_uw[k] - Phase32_uw[k] + PhaseCal_uw[NPoints - 1- k]);
						}
					}
					else if( solveDevice == MTEnum.AppDevice.APP_DEV_THRU)
					{
						if(myDirection == MTEnum.ApplicationDirection.DIR_FORWARD)
						{
							Mag   = 0.5 *(dAB21[k] + dAB32[k] - dAB31[k] - dABCal[k]);
							Phase = 0.5 *(Phase21_uw[k] + Phase32_uw[k] - Phase31_uw[k] - PhaseCal_uw[k]);
						}
						else
						{
							Mag   = 0.5 *(dAB21[k] + dAB32[k] - dAB31[k] - dABCal[NPoints - 1 - k]);
							Phase = 0.5 *(Phase21_uw[k] + Phase32_uw[k] - Phase31_uw[k] + PhaseCal_uw[NPoints - 1 - k]);
						}
					}
					else if( solveDevice == MTEnum.AppDevice.APP_DEV_L)
					{
						if(myDirection == MTEnum.ApplicationDirection.DIR_FORWARD)
						{
							Mag   = 0.5 *(dAB32 [k] + dAB31[k] - dAB21[k] - dABCal[k]);
							Phase = 0.5 *(Phase32_uw[k] + Phase31_uw[k] - Phase21_uw[k] - PhaseCal_uw[k]);
						}
						else
						{
							Mag   = 0.5 *(dAB32 [k] + dAB31[k] - dAB21[k] - dABCal[NPoints - 1 - k]);
							Phase = 0.5 *(Phase32_uw[k] + Phase31_uw[k] - Phase21_uw[k] + PhaseCal_uw[NPoints - 1- k]);
						}
					}
					Mag = System.Math.Pow(10.0,Mag/20.0);
					temp = DoubleComplex.FromPolar(Mag,Phase);
					m_S12[k]= new FloatComplex(temp.Real, temp.Imag);
					m_S21[k]= new FloatComplex(temp.Real, temp.Imag);
				}

				// May need to adjust based upon electrical length of device.
				// Determined here by measuring phase direction at first point and comparing to
				// calculated value.
				double length = 0;
				if( solveDevice == MTEnum.AppDevice.APP_DEV_S)
					length = (double) m_HashTable["LENGTH1"];
				else if( solveDevice == MTEnum.AppDevice.APP_DEV_THRU)
					length = (double) m_HashTable["LENGTH2"];
				else if( solveDevice == MTEnum.AppDevice.APP_DEV_L)
					length = (double) m_HashTable["LENGTH3"];
				
				double expected_phase = -2.0 * System.Math.PI * s12.FreqList[0] * length / Light_Speed;
				double mymag = NMathFunctions.Abs(m_S21[0]);
				// Calculated phase in proper direction
				FloatComplex test = FloatComplex.FromPolar((float)mymag,(float)expected_phase);
			
				// Calculated phase in (possibly) wrong direction
				FloatComplex test1 = m_S21[0];
				// Compare phases; if the same, do nothing, otherwise use negative
				// of result.
				double phase_tes = NMathFunctions.Arg(test);
				double phase_tes1 = NMathFunctions.Arg(test1);
				if (System.Math.Abs(System.Math.IEEERemainder(phase_tes - phase_tes1, 2.0 * System.Math.PI)) > System.Math.PI/2)
				{
					for( int kp = 0; kp < NPoints; kp++)
					{
						m_S21[kp] = -m_S21[kp];
						m_S12[kp] = -m_S12[kp];
					}
				}
			
				setS2P();
			}
			catch
			{
				// Every failure above, including the point-count mismatch thrown inside, reaches
				// the caller as this one message.
				throw new CalException("NxN Solver with IF Network Failed");
			}
		}
		/// <summary>
		/// Test to see if frequency list is CW by comparing
		/// the first and last frequency values.
		/// </summary>
		/// <param name="sdeemb">s2p (3-Cal) set with CW.</param>
		/// <returns>true if freq list is CW, otherwise false</returns>
		private bool testCW(IMTS2PData sdeemb)
		{
			// Only the first and last frequencies are compared. A one-point list therefore counts
			// as CW, and the points in between are never checked.
			bool returnval = true;
			double freq0 = sdeemb.FreqList[0];
			int npoints = sdeemb.NumPoints;
			int npointsm1 = npoints-1;
			
			if(sdeemb.FreqList[npointsm1] != freq0)
			{
				returnval = false;
			}
			return returnval;
		}

		/// <summary>
		/// myParam is ignored; every call sets the direction.
		/// </summary>
		public override void SetParameter(MTEnum.ApplicationParam myParam, MTEnum.ApplicationDirection myDir)
		{
			myDirection = myDir;
		}

		/// <summary>
		/// Set and Get parameters via a S2P object.
		/// </summary>
		/// <param name="myParam">
		/// APP_PARAM_GET_S2P, <br/>
		/// APP_PARAM_SET_S2P,<br/> 
		/// APP_PARAM_SET_S2P_DEEMB,<br/>
		/// APP_PARAM_SET_S2P_DEEMB_OUT<br/>
		/// can all be used.</param>
		/// <param name="myDev">For de-embedding</param>
		/// <param name="myS2P">S2P object</param>
		public override void SetParameter(MTEnum.ApplicationParam myParam, MTEnum.AppDevice myDev, IMTS2PData myS2P)
		{

			try
			{
				switch(myParam)
				{
					// APP_DEV_BLANK stores the IF data here too; any other device is ignored.
					case MTEnum.ApplicationParam.APP_PARAM_SET_S2P:
						// Save the S2P in the S12, S13 or S23 object.
						if (myDev == MTEnum.AppDevice.APP_DEV_12B)
							s12 = myS2P;
						else if( myDev == MTEnum.AppDevice.APP_DEV_13B)
							s13 = myS2P;
						else if( myDev == MTEnum.AppDevice.APP_DEV_23B)
							s23 = myS2P;
						else if( myDev == MTEnum.AppDevice.APP_DEV_BLANK)
							sdeemb = myS2P;
						break;


					// This is the only place solveDevice is set, so it must be called before DoIt
					// to choose which device is solved.
					case MTEnum.ApplicationParam.APP_PARAM_GET_S2P:
						/// Set the extracted device
						SetOutput(myS2P);
						solveDevice = myDev;
						break;

					case MTEnum.ApplicationParam.APP_PARAM_SET_S2P_DEEMB_OUT:
						// Store the calibrated sdeemb data in submitted object
						sdeembOut = myS2P;
						break;

					case MTEnum.ApplicationParam.APP_PARAM_SET_S2P_DEEMB:
						/// Currently only used in modify.
						if (myDev == MTEnum.AppDevice.APP_DEV_BLANK)
							sdeemb = myS2P;
						break;
					// Parameters not listed here behave like APP_PARAM_SET_S2P.
					default:
						/// Default is to treat like a regular setting.
						if (myDev == MTEnum.AppDevice.APP_DEV_12B)
							s12 = myS2P;
						else if( myDev == MTEnum.AppDevice.APP_DEV_13B)
							s13 = myS2P;
						else if( myDev == MTEnum.AppDevice.APP_DEV_23B)
							s23 = myS2P;
						else if( myDev == MTEnum.AppDevice.APP_DEV_BLANK)
							sdeemb = myS2P;
						break;
				}
			}
			catch
			{
				throw new CalException("NxN SetParameter Failed");
			}
		}

		/// <summary>
		/// Set and Get parameters via a double.
		/// </summary>
		/// <param name="myParam">
		/// Currently only APP_PARAM_SET_LENGTH is used.
		/// </param>
		/// <param name="myDev">For de-embedding</param>
		/// <param name="myVal">Value to use; electrical length of device</param>
		public override void SetParameter(MTEnum.ApplicationParam myParam, MTEnum.AppDevice myDev, double myVal)
		{
			try
			{
				// Both branches store the same keys, so myParam does not change which length is
				// set.
				if( myParam == MTEnum.ApplicationParam.APP_PARAM_SET_LENGTH)
 				{
 					if( myDev == MTEnum.AppDevice.APP_DEV_S)
 						m_HashTable["LENGTH1"] = myVal;
 					else if( myDev == MTEnum.AppDevice.APP_DEV_THRU)
 						m_HashTable["LENGTH2"] = myVal;
 					else if( myDev == MTEnum.AppDevice.APP_DEV_L)
 						m_HashTable["LENGTH3"] = myVal;
  				}
  				// Default to length parameter
 				else 
 				{
 					if( myDev == MTEnum.AppDevice.APP_DEV_S)
						m_HashTable["LENGTH1"] = myVal;
					else if( myDev == MTEnum.AppDevice.APP_DEV_THRU)
						m_HashTable["LENGTH2"] = myVal;
					else if( myDev == MTEnum.AppDevice.APP_DEV_L)
						m_HashTable["LENGTH3"] = myVal;
 				}
			}
			
			catch
			{
				throw new CalException("NxN SetParameter Failed");
			}
		}
	}
}
