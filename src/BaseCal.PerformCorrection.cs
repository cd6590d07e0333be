/*
 * Applies the active calibration error model to the channel's measured S-parameter buffers over a
 * range of points. PerformCorrection first works out a start index and a point count from the
 * channel's post-processing settings, and that choice depends on the sweep mode. It then switches
 * on ErrorModel. For each port or port pair, it points shared working fields (Snn, Smn, the
 * Sxx/Sxy pair aliases and the a/b/c quad aliases) at particular raw buffers, then calls the
 * matching correction routine. The routines read those shared fields rather than taking them as
 * arguments, so each assignment has to come right before its call. init_24Quad and init_Quad_SP
 * fill those aliases for three-port and two-port subsets.
 */
using System;
using System.Collections.Generic;
using AC_MiddleTierPublic;
using Rendalor.Calibration;
using AC_MiddleTierPublic.PostProcessing.Calibration;

namespace Rendalor.Calibration
{
	public partial class BaseCal
	{

        #region IBaseCalibration Members
        /// <summary>
        /// Works over myPts points beginning at myStart. If ErrorModel matches none of the cases
        /// below, the method returns without changing any data and without raising an error.
        /// </summary>
        public void PerformCorrection()
		{
			try
			{
				// These defaults are used unchanged when channelAccessPoint is null: start at 0
				// and process NAppPoints points.
				int myStart = 0;
				int myStop = NAppPoints;
				int myPts = NAppPoints;
				MTEnum.CalType myCalType;
				int i;

				if (this.channelAccessPoint != null)
				{
					// Runs before the indices are read, and only when a channel access point
					// exists.
					PerformCorrectionInit();
					myStart = channelAccessPoint.PostProcessingParam.StartIndex;
					myStop = channelAccessPoint.PostProcessingParam.StopIndex;

					// In a power sweep, the first m_AppNumberPoints entries of m_freqMap are all
					// set to the one index PwrSwpFreqIndex. Every power point therefore maps to
					// the same frequency slot.
					if (channelAccessPoint.ActiveSweepType == MTEnum.SweepTypeEnum.Power_SWEEP)
					{	// Power Sweep Mode
						myPts = channelAccessPoint.PostProcessingParam.TotalNumPoints;
						for (i = 0; i < m_AppNumberPoints; i++)
						{
							m_freqMap[i] = channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex;
						}

					}
					else if (channelAccessPoint.CwMode.IsCwOn == true)
					{	// CW Mode
						// CW mode takes its own point count and forces the start back to 0,
						// overriding the StartIndex read above.
						myPts = channelAccessPoint.CwMode.NumPoints;
						myStart = 0;
					}
					else if (channelAccessPoint.PostProcessingParam.ApplicationNumPoints <= NPoints)
					{	// Frequency Sweep Case || CW Frequency Case
						myPts = channelAccessPoint.PostProcessingParam.TotalNumPoints;
					}
					else if (channelAccessPoint.LinearPowerSweep.AnyPortInSinglePower == true)
					{	// LPS Single Power Case
						myPts = channelAccessPoint.PostProcessingParam.TotalNumPoints;
					}
					else
					{
						// This final fallback is the only branch that calls AppFreqChanged, and it
						// does so before reading TotalNumPoints.
						AppFreqChanged();
						myPts = channelAccessPoint.PostProcessingParam.TotalNumPoints;
					}

				}

				switch (ErrorModel)
				{

					// Runs the 40-term correction first. Embedding/de-embedding is applied
					// afterward, and only when it is switched on and inEDESetup is false.
					case MTEnum.CalType.E12TL_FULL:
						rf_40_term_correction(myStart, myPts);


						if ((channelAccessPoint != null) && 
                            (channelAccessPoint.EmbeddingDeembedding.IsOn == true))
						{
							// The dictionary keys are copied into a list so the loop can index
							// them by j. Each key selects one four-port DUT matrix.
							List<MTEnum.TransmissionPort> pairList = new List<MTEnum.TransmissionPort>(channelAccessPoint.EmbeddingDeembedding.FourPortDUTMatrix.Keys);
							IS4PData fmatrix;
							for (var j = 0; j < pairList.Count; j++)
							{
								fmatrix = channelAccessPoint.EmbeddingDeembedding.FourPortDUTMatrix[pairList[j]];
								if (inEDESetup == false)
								{
									init_EDE_Quad(fmatrix, pairList[j]);
									// star4 receives true for every type other than Embed, and
									// false only for Embed.
									if (myEDE4[pairList[j]] != MTEnum.EmbedType.Embed)
									{
										star4(true, myStart, myPts);
									}
									else
									{
										star4(false, myStart, myPts);
									}
								}
							}
						}

						break;

					case MTEnum.CalType.TRL:
						if (channelAccessPoint != null)
						{
							// With a channel present, the port choice comes from the existing TR
							// calibration. Without one, whatever CalPort already holds is used.
							CalPort = channelAccessPoint.TrCalibrator.ExistingCal.PortSelection;
						}
						// The a/b/c aliases must be mapped onto the selected three ports before
						// the 24-term routine reads them.
						init_24Quad(CalPort);
						rf_24_term_correction_q(myStart, myPts);
				
						break;

					case MTEnum.CalType.E12T_FULL:
						// myCalTypes can hold a different calibration type for each port pair.
						// Each pair is handled on its own: first the error-term and buffer aliases
						// are set, then the routine for that pair's type is chosen. Pair types not
						// listed below are skipped silently.
						List<MTEnum.CalPort> ports = new List<MTEnum.CalPort>(myCalTypes.Keys);


						for (var j = 0; j < ports.Count; j++)
						{
							CalPort = ports[j];
							myCalType = myCalTypes[ports[j]];
							// Both init calls come before any Snn/Smn assignment, because those
							// assignments copy from the Sxx/Sxy/Syx/Syy aliases that init_Quad_SP
							// has just set.
							init_Quad(CalPort);
							init_Quad_SP(CalPort);
							if (myCalType == MTEnum.CalType.E12T)
							{
								// E12T and E12T_FULL take the same 12-term routine.
								rf_12_term_correction_q(myStart, myPts);
							}
							else if (myCalType == MTEnum.CalType.E12T_FULL)
							{
								rf_12_term_correction_q(myStart, myPts);
							}
							else if (myCalType == MTEnum.CalType.E12TL)
							{
								// Snn gets the pair's x-side reflection and Smn gets the y-from-x
								// transmission. The et21 branch uses the opposite side: Syy and
								// Sxy.
								Snnr = Sxxr; Snnc = Sxxc; Smnr = Syxr; Smnc = Syxc;
								rf_1P2P_correction_q(MTEnum.CalType.E12TL, myStart, myPts);
							}
							else if (myCalType == MTEnum.CalType.et21)
							{
								Snnr = Syyr; Snnc = Syyc; Smnr = Sxyr; Smnc = Sxyc;
								rf_1P2P_correction_q(MTEnum.CalType.et21, myStart, myPts);
							}
							else if (myCalType == MTEnum.CalType.FrequencyResponse21)
							{
								Smnr = Syxr; Smnc = Syxc;
								rf_TransFreq_correction_q(MTEnum.CalType.FrequencyResponse21, myStart, myPts);
							}
							else if (myCalType == MTEnum.CalType.FrequencyResponse12)
							{
								Smnr = Sxyr; Smnc = Sxyc;
								rf_TransFreq_correction_q(MTEnum.CalType.FrequencyResponse12, myStart, myPts);
							}
							else if (myCalType == MTEnum.CalType.E10T_FULL)
							{
								// Smn is reassigned between the two calls because each pass reads
								// it. The Sxy direction (FrequencyResponse12) runs first, then
								// Syx.
								Smnr = Sxyr; Smnc = Sxyc;
								rf_TransFreq_correction_q(MTEnum.CalType.FrequencyResponse12, myStart, myPts);
								Smnr = Syxr; Smnc = Syxc;
								rf_TransFreq_correction_q(MTEnum.CalType.FrequencyResponse21, myStart, myPts);
							}
						}
						break;

					case MTEnum.CalType.E20T_FULL:
						// Uses the same per-pair loop as E12T_FULL but acts only on
						// transmission-response types. Each call goes through
						// rf_TransFreq_correction_q, which does nothing in this class unless
						// overridden.
						List<MTEnum.CalPort> ports2 = new List<MTEnum.CalPort>(myCalTypes.Keys);
						for (var j = 0; j < ports2.Count; j++)
						{
							CalPort = ports2[j];
							myCalType = myCalTypes[ports2[j]];
							init_Quad(CalPort);
							init_Quad_SP(CalPort);
							if (myCalType == MTEnum.CalType.FrequencyResponse21)
							{
								Smnr = Syxr; Smnc = Syxc;
								rf_TransFreq_correction_q(MTEnum.CalType.FrequencyResponse21, myStart, myPts);
							}
							else if (myCalType == MTEnum.CalType.FrequencyResponse12)
							{
								Smnr = Sxyr; Smnc = Sxyc;
								rf_TransFreq_correction_q(MTEnum.CalType.FrequencyResponse12, myStart, myPts);
							}
							else if (myCalType == MTEnum.CalType.E10T_FULL)
							{
								Smnr = Sxyr; Smnc = Sxyc;
								rf_TransFreq_correction_q(MTEnum.CalType.FrequencyResponse12, myStart, myPts);
								Smnr = Syxr; Smnc = Syxc;
								rf_TransFreq_correction_q(MTEnum.CalType.FrequencyResponse21, myStart, myPts);
							}
						}

						break;

					case MTEnum.CalType.E04L_FULL:
						// One full one-port correction per port key. The port number passed (1 to
						// 4) must match the S-parameter buffer placed in Snn. Keys other than
						// PORT1 to PORT4 are ignored.
						List<MTEnum.CalPort> ports3 = new List<MTEnum.CalPort>(myCalTypes.Keys);


						for (var j = 0; j < ports3.Count; j++)
						{
							if (ports3[j] == MTEnum.CalPort.PORT1)
							{
								Snnr = S11r; Snnc = S11c;
								rf_1P_correction(1, myStart, myPts);
							}
							else if (ports3[j] == MTEnum.CalPort.PORT2)
							{
								Snnr = S22r; Snnc = S22c;
								rf_1P_correction(2, myStart, myPts);
							}
							else if (ports3[j] == MTEnum.CalPort.PORT3)
							{
								Snnr = S33r; Snnc = S33c;
								rf_1P_correction(3, myStart, myPts);
							}
							else if (ports3[j] == MTEnum.CalPort.PORT4)
							{
								Snnr = S44r; Snnc = S44c;
								rf_1P_correction(4, myStart, myPts);
							}
						}

						break;

					case MTEnum.CalType.E04S_FULL:
						// Follows the same port loop as E04L_FULL, but uses the response-only
						// one-port routine.
						List<MTEnum.CalPort> ports4 = new List<MTEnum.CalPort>(myCalTypes.Keys);

						for (var j = 0; j < ports4.Count; j++)
						{
							if (ports4[j] == MTEnum.CalPort.PORT1)
							{
								Snnr = S11r; Snnc = S11c;
								rf_1P_ResponseCorrection(1, myStart, myPts);
							}
							else if (ports4[j] == MTEnum.CalPort.PORT2)
							{
								Snnr = S22r; Snnc = S22c;
								rf_1P_ResponseCorrection(2, myStart, myPts);
							}
							else if (ports4[j] == MTEnum.CalPort.PORT3)
							{
								Snnr = S33r; Snnc = S33c;
								rf_1P_ResponseCorrection(3, myStart, myPts);
							}
							else if (ports4[j] == MTEnum.CalPort.PORT4)
							{
								Snnr = S44r;
                                Snnc = S44c;
								rf_1P_ResponseCorrection(4, myStart, myPts);
							}
						}

						break;



					case MTEnum.CalType.E12T:
						// The characterize flags limit the correction to a one-port correction on
						// port 1 or port 2. NoCharacterize and any other value run the full
						// 12-term correction.
						switch (CharacterizeFlag)
						{
							case CharacterizeEnum.CharacterizeP1:
								Snnr = S11r; Snnc = S11c;
								rf_1P_correction(1, myStart, myPts);
								break;
							case CharacterizeEnum.CharacterizeP2:
								Snnr = S22r; Snnc = S22c;
								rf_1P_correction(2, myStart, myPts);
								break;
							case CharacterizeEnum.NoCharacterize:
								rf_12_term_correction(myStart, myPts);
								break;
							default:
								rf_12_term_correction(myStart, myPts);
								break;
						}

						break;

					case MTEnum.CalType.E04L:
						// Only PORT1 and PORT2 are handled. Any other CalPort leaves the data
						// uncorrected.
						if (CalPort == MTEnum.CalPort.PORT1)
						{
							Snnr = S11r; Snnc = S11c;
							rf_1P_correction(1, myStart, myPts);
						}
						else if (CalPort == MTEnum.CalPort.PORT2)
						{
							Snnr = S22r; Snnc = S22c;
							rf_1P_correction(2, myStart, myPts);
						}
						break;

					case MTEnum.CalType.E10T:
						// Runs two independent one-port corrections, port 1 then port 2. Snn is
						// reloaded before each call.
						Snnr = S11r; Snnc = S11c;
						rf_1P_correction(1, myStart, myPts);
						Snnr = S22r; Snnc = S22c;
						rf_1P_correction(2, myStart, myPts);
						break;

					case MTEnum.CalType.FrequencyResponse21:
						// These non-pair cases work on the fixed S21/S12 buffers and call the
						// routines without the _q suffix. The pair-based cases above use the
						// routines with the suffix.
						Smnr = S21r; Smnc = S21c;
						rf_TransFreq_correction(MTEnum.CalType.FrequencyResponse21, myStart, myPts);
						break;

					case MTEnum.CalType.FrequencyResponse12:
						Smnr = S12r; Smnc = S12c;
						rf_TransFreq_correction(MTEnum.CalType.FrequencyResponse12, myStart, myPts);
						break;

					case MTEnum.CalType.E12TL:
						// Uses port 1 reflection (S11) together with forward transmission (S21).
						// The et21 case below mirrors this with S22 and S12.
						Snnr = S11r; Snnc = S11c;
						Smnr = S21r; Smnc = S21c;
						rf_1P2P_correction(MTEnum.CalType.E12TL, myStart, myPts);
						break;

					case MTEnum.CalType.et21:
						Snnr = S22r; Snnc = S22c;
						Smnr = S12r; Smnc = S12c;
						rf_1P2P_correction(MTEnum.CalType.et21, myStart, myPts);
						break;

					case MTEnum.CalType.E10T_FULL:
						// Corrects S21 first, then S12. Smn is swapped between the two calls so
						// that each call sees its own buffer.
						Smnr = S21r; Smnc = S21c;
						rf_TransFreq_correction(MTEnum.CalType.FrequencyResponse21, myStart, myPts);
						Smnr = S12r; Smnc = S12c;
						rf_TransFreq_correction(MTEnum.CalType.FrequencyResponse12, myStart, myPts);
						break;

					case MTEnum.CalType.E04S:
						if (CalPort == MTEnum.CalPort.PORT1)
						{
							Snnr = S11r; Snnc = S11c;
							rf_1P_ResponseCorrection(1, myStart, myPts);
						}
						else if (CalPort == MTEnum.CalPort.PORT2)
						{
							Snnr = S22r; Snnc = S22c;
							rf_1P_ResponseCorrection(2, myStart, myPts);
						}
						break;

                    case MTEnum.CalType.E02S:
						// Response-only correction on port 1, then on port 2. Snn is reloaded for
						// each port.
						Snnr = S11r; Snnc = S11c;
						rf_1P_ResponseCorrection(1, myStart, myPts);
						Snnr = S22r; Snnc = S22c;
						rf_1P_ResponseCorrection(2, myStart, myPts);
						break;
				}

			}
			catch
			{
				// Any exception raised anywhere above, including by PerformCorrectionInit or by a
				// null channelAccessPoint reached through init_Quad_SP, surfaces as this
				// CalException with a fixed message. The original exception is not passed along as
				// an inner exception.
				throw (new CalException("BaseCal.PerformCorrection: Problem in cal class"));
			}
		}

        /// <summary>
        /// Maps the generic three-port labels a, b, c onto the three ports named by thisPort, in
        /// ascending order. This sets the error-term slots and the real (r) and c-suffixed S
        /// buffers. For example, REF_P234 gives a=2, b=3, c=4, so Sabr becomes S23r and Scar
        /// becomes S42r. For any other port value nothing is assigned, and the aliases keep their
        /// values from the last call.
        /// </summary>
        protected void init_24Quad(MTEnum.CalPort thisPort)
        {
            if (thisPort == MTEnum.CalPort.TRL_P123)
            {
                // Some slots get integer literals and others get fields. The same literal is used
                // for a given term in every branch where that port appears. For example, the ED
                // slot for port 2 is 6 in TRL_P123, TRL_P124 and REF_P234, and port 3's own ET
                // slot is 17 in every branch that includes port 3. Editing one branch means
                // editing the others to match.
                EDa = 0; EDb = 6; EDc = ED3;
                EPaS = 1; EPbS = 7; EPcS = EP3S;
                EPaL = EP1L; EPbL = 4; EPcL = EP3L;
                ETaa = 2; ETab = 9; ETac = 15;
                ETba = 3; ETbb = 8; ETbc = ET23;
                ETca = ET31; ETcb = ET32; ETcc = 17;
                EXab = EX12; EXba = 5; EXac = EX13;
                EXca = EX31; EXbc = EX23; EXcb = EX32;
                Saar = S11r; Sabr = S12r; Sacr = S13r;
                Sbar = S21r; Sbbr = S22r; Sbcr = S23r;
                Scar = S31r; Scbr = S32r; Sccr = S33r;
                Saac = S11c; Sabc = S12c; Sacc = S13c;
                Sbac = S21c; Sbbc = S22c; Sbcc = S23c;
                Scac = S31c; Scbc = S32c; Sccc = S33c;
            }
            else if (thisPort == MTEnum.CalPort.TRL_P124)
            {
                EDa = 0; EDb = 6; EDc = ED4;
                EPaS = 1; EPbS = 7; EPcS = EP4S;
                EPaL = EP1L; EPbL = 4; EPcL = EP4L;
                ETaa = 2; ETab = 9; ETac = ET14;
                ETba = 3; ETbb = 8; ETbc = ET24;
                ETca = ET41; ETcb = ET42; ETcc = ET44;
                EXab = EX12; EXba = 5; EXac = EX14;
                EXca = EX41; EXbc = EX24; EXcb = EX42;
                Saar = S11r; Sabr = S12r; Sacr = S14r;
                Sbar = S21r; Sbbr = S22r; Sbcr = S24r;
                Scar = S41r; Scbr = S42r; Sccr = S44r;
                Saac = S11c; Sabc = S12c; Sacc = S14c;
                Sbac = S21c; Sbbc = S22c; Sbcc = S24c;
                Scac = S41c; Scbc = S42c; Sccc = S44c;
            }
            else if (thisPort == MTEnum.CalPort.REF_P134)
            {
                EDa = 0; EDb = ED3; EDc = ED4;
                EPaS = 1; EPbS = EP3S; EPcS = EP4S;
                EPaL = EP1L; EPbL = EP3L; EPcL = EP4L;
                ETaa = 2; ETab = 15; ETac = ET14;
                ETba = ET31; ETbb = 17; ETbc = ET34;
                ETca = ET41; ETcb = ET43; ETcc = ET44;
                EXab = EX13; EXba = EX31; EXac = EX14;
                EXca = EX41; EXbc = EX34; EXcb = EX43;
                Saar = S11r; Sabr = S13r; Sacr = S14r;
                Sbar = S31r; Sbbr = S33r; Sbcr = S34r;
                Scar = S41r; Scbr = S43r; Sccr = S44r;
                Saac = S11c; Sabc = S13c; Sacc = S14c;
                Sbac = S31c; Sbbc = S33c; Sbcc = S34c;
                Scac = S41c; Scbc = S43c; Sccc = S44c;
            }
            else if (thisPort == MTEnum.CalPort.REF_P234)
            {
                EDa = 6; EDb = ED3; EDc = ED4;
                EPaS = 7; EPbS = EP3S; EPcS = EP4S;
                EPaL = 4; EPbL = EP3L; EPcL = EP4L;
                ETaa = 8; ETab = ET23; ETac = ET24;
                ETba = ET32; ETbb = 17; ETbc = ET34;
                ETca = ET42; ETcb = ET43; ETcc = ET44;
                EXab = EX23; EXba = EX32; EXac = EX24;
                EXca = EX42; EXbc = EX34; EXcb = EX43;
                Saar = S22r; Sabr = S23r; Sacr = S24r;
                Sbar = S32r; Sbbr = S33r; Sbcr = S34r;
                Scar = S42r; Scbr = S43r; Sccr = S44r;
                Saac = S22c; Sabc = S23c; Sacc = S24c;
                Sbac = S32c; Sbbc = S33c; Sbcc = S34c;
                Scac = S42c; Scbc = S43c; Sccc = S44c;
            }
             
        }

        /// <summary>
        /// An empty virtual hook. In this class, the transmission-response passes of E12T_FULL and
        /// E20T_FULL therefore change nothing, although their Smn assignments still run. A derived
        /// class has to override this method to correct those pairs.
        /// </summary>
        protected virtual void rf_TransFreq_correction_q(MTEnum.CalType calType, int myStart, int myPts)
        {

        }

        #endregion

        /// <summary>
        /// For pair Pxy, with x the lower port and y the higher, sets Sxx/Sxy/Syx/Syy to the
        /// matching E tables' DataBuffer. The r fields take the plain tables and the c fields take
        /// the i-suffixed tables. For example, P23 sets Sxyr to E23 and Syxc to E32i.
        /// channelAccessPoint must be non-null. For ports that are not pairs, nothing is assigned.
        /// </summary>
        private void init_Quad_SP(MTEnum.CalPort thisPort)
        {
            if (thisPort == MTEnum.CalPort.P12)
            {
                Sxxr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E11].DataBuffer;
                Sxyr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E12].DataBuffer;
                Syxr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E21].DataBuffer;
                Syyr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E22].DataBuffer;
                Sxxc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E11i].DataBuffer;
                Sxyc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E12i].DataBuffer;
                Syxc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E21i].DataBuffer;
                Syyc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E22i].DataBuffer;
            }
            else if (thisPort == MTEnum.CalPort.P13)
            {
                Sxxr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E11].DataBuffer;
                Sxyr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E13].DataBuffer;
                Syxr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E31].DataBuffer;
                Syyr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E33].DataBuffer;
                Sxxc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E11i].DataBuffer;
                Sxyc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E13i].DataBuffer;
                Syxc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E31i].DataBuffer;
                Syyc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E33i].DataBuffer;
            }
            else if (thisPort == MTEnum.CalPort.P14)
            {
                Sxxr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E11].DataBuffer;
                Sxyr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E14].DataBuffer;
                Syxr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E41].DataBuffer;
                Syyr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E44].DataBuffer;
                Sxxc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E11i].DataBuffer;
                Sxyc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E14i].DataBuffer;
                Syxc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E41i].DataBuffer;
                Syyc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E44i].DataBuffer;
            }
            else if (thisPort == MTEnum.CalPort.P23)
            {
                Sxxr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E22].DataBuffer;
                Sxyr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E23].DataBuffer;
                Syxr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E32].DataBuffer;
                Syyr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E33].DataBuffer;
                Sxxc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E22i].DataBuffer;
                Sxyc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E23i].DataBuffer;
                Syxc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E32i].DataBuffer;
                Syyc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E33i].DataBuffer;
            }
            else if (thisPort == MTEnum.CalPort.P24)
            {
                Sxxr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E22].DataBuffer;
                Sxyr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E24].DataBuffer;
                Syxr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E42].DataBuffer;
                Syyr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E44].DataBuffer;
                Sxxc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E22i].DataBuffer;
                Sxyc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E24i].DataBuffer;
                Syxc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E42i].DataBuffer;
                Syyc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E44i].DataBuffer;
            }
            else if (thisPort == MTEnum.CalPort.P34)
            {
                Sxxr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E33].DataBuffer;
                Sxyr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E34].DataBuffer;
                Syxr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E43].DataBuffer;
                Syyr = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E44].DataBuffer;
                Sxxc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E33i].DataBuffer;
                Sxyc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E34i].DataBuffer;
                Syxc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E43i].DataBuffer;
                Syyc = channelAccessPoint.SparamData[MTEnum.SparamTableEnum.E44i].DataBuffer;
            }
        }


    }
}
