using System;
using System.Collections.Generic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{

	public partial class BaseCal
	{

		#region 4-SParameter Direct Methods For Uncertainty Calculators

		/// <summary>
		/// This method performs the single parameter corrections on the input data. 
		/// These include the one port corrections on all four ports and the transmission 
		/// frequency response corrections for each port pair of the quad setup.
		/// </summary>
		/// <param name="notDoneParams">This is the list of all of the corrections 
		/// that are still left to complete.</param>
		/// <param name="myStart">This is the start index for the data set.</param>
		/// <param name="myPts">This is the length of the data set</param>
		private void RunSingleParamCorrections(System.Collections.Generic.List<AC_MiddleTierPublic.MTEnum.ResponseEnum> notDoneParams, 
											   int myStart,
										       int myPts)
		{
			try
			{
				bool s11done = false;
				bool s22done = false;
				bool xyResp = false;
				bool yxResp = false;
				bool yxCorr = false;
				bool xyCorr = false;
				bool p3Done = false;
				bool p4Done = false;
				bool p1RespDone = false;
				bool p2PortDone = false;
				bool p3PortDone = false;
				bool p4PortDone = false;
				bool p2RespDone = false;
				bool p3RespDone = false;
				bool p4RespDone = false;
				bool p1PortDone = false;

				// Each flag is true when its parameter is still in notDoneParams, so a true flag
				// means the correction below is run. The names ending in "done" are kept as they
				// stand.
				s11done = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.One_Port_S11);
				s22done = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.One_Port_S22);
				xyResp = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.Trans_Freq_Response_2_1);
				yxResp = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.Trans_Freq_Response_1_2);
				yxCorr = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.Trans_Freq_Medium_2_1);
				xyCorr = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.Trans_Freq_Medium_1_2);
				p3Done = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.P3);
				p4Done = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.P4);
				p1RespDone = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.P1_Response);
				p2PortDone = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.P2_One_Port);
				p3PortDone = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.P3_One_Port);
				p4PortDone = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.P4_One_Port);
				p2RespDone = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.P2_Response);
				p3RespDone = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.P3_Response);
				p4RespDone = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.P4_Response);
				p1PortDone = notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.P1_Port);

				/*  
					These are all of the 1 port corrections needed for 4-SParameter 
					correction.
				*/
				if (s11done)
				{
					// The correction calls take no array arguments, so Snnr/Snnc must be
					// reassigned before each call. Otherwise the call works on whichever port the
					// previous block selected.
					Snnr = S11r;
					Snnc = S11c;
					rf_1P_correction(1, myStart, myPts);
				}
				if (s22done)
				{
					Snnr = S22r;
					Snnc = S22c;
					rf_1P_correction(2, myStart, myPts);
				}
				if (p3PortDone)
				{
					Snnr = S33r;
					Snnc = S33c;
					rf_1P_correction(3, myStart, myPts);
				}
				if (p4PortDone)
				{
					Snnr = S44r;
					Snnc = S44c;
					rf_1P_correction(4, myStart, myPts);
				}


				/* 
				  These are all of the x-mission frequency response corrections 
				  for 4-SParameter correction.
				*/
				if (xyResp)
				{
					// Every transmission block sets CalPort and reruns init_Quad and init_Quad_SP
					// before it assigns Smnr/Smnc. The block before it may have left a different
					// CalPort, so a block that skipped this setup would correct against that
					// earlier port pair.
					CalPort = AC_MiddleTierPublic.MTEnum.CalPort.P3_4_FWD;
					init_Quad(CalPort);
					init_Quad_SP(CalPort);
					Smnr = Sxyr;
					Smnc = Sxyc;
					rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, myStart, myPts);
				}
				if (yxResp)
				{
					CalPort = AC_MiddleTierPublic.MTEnum.CalPort.P3_4_FWD;
					init_Quad(CalPort);
					init_Quad_SP(CalPort);
					Smnr = Syxr;
					Smnc = Syxc;
					rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, myStart, myPts);
				}
				if (xyCorr)
				{
					// xyCorr and xyResp both apply Trans_Freq_Response_2_1 to the Sxy arrays and
					// differ only in the CalPort they select. The same holds for yxCorr and yxResp
					// with Trans_Freq_Response_1_2 and Syx.
					CalPort = AC_MiddleTierPublic.MTEnum.CalPort.P2_Thru;
					init_Quad(CalPort);
					init_Quad_SP(CalPort);
					Smnr = Sxyr;
					Smnc = Sxyc;
					rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, myStart, myPts);
				}
				if (yxCorr)
				{
					CalPort = AC_MiddleTierPublic.MTEnum.CalPort.P2_Thru;
					init_Quad(CalPort);
					init_Quad_SP(CalPort);
					Smnr = Syxr;
					Smnc = Syxc;
					rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, myStart, myPts);
				}
				if (p1PortDone)
				{
					CalPort = AC_MiddleTierPublic.MTEnum.CalPort.P3_Thru;
					init_Quad(CalPort);
					init_Quad_SP(CalPort);
					Smnr = Sxyr;
					Smnc = Sxyc;
					rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, myStart, myPts);
				}
				if (p3Done)
				{
					CalPort = AC_MiddleTierPublic.MTEnum.CalPort.P3_Thru;
					init_Quad(CalPort);
					init_Quad_SP(CalPort);
					Smnr = Syxr;
					Smnc = Syxc;
					rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, myStart, myPts);
				}
				if (p2PortDone)
				{
					CalPort = AC_MiddleTierPublic.MTEnum.CalPort.P4_Thru;
					init_Quad(CalPort);
					init_Quad_SP(CalPort);
					Smnr = Sxyr;
					Smnc = Sxyc;
					rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, myStart, myPts);
				}
				if (p4Done)
				{
					CalPort = AC_MiddleTierPublic.MTEnum.CalPort.P4_Thru;
					init_Quad(CalPort);
					init_Quad_SP(CalPort);
					Smnr = Syxr;
					Smnc = Syxc;
					rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, myStart, myPts);
				}
				if (p3RespDone)
				{
					CalPort = AC_MiddleTierPublic.MTEnum.CalPort.P1_2_REV;
					init_Quad(CalPort);
					init_Quad_SP(CalPort);
					Smnr = Sxyr;
					Smnc = Sxyc;
					rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, myStart, myPts);
				}
				if (p1RespDone)
				{
					CalPort = AC_MiddleTierPublic.MTEnum.CalPort.P1_2_REV;
					init_Quad(CalPort);
					init_Quad_SP(CalPort);
					Smnr = Syxr;
					Smnc = Syxc;
					rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, myStart, myPts);
				}
				if (p2RespDone)
				{
					CalPort = AC_MiddleTierPublic.MTEnum.CalPort.P1_4_FWD;
					init_Quad(CalPort);
					init_Quad_SP(CalPort);
					Smnr = Sxyr;
					Smnc = Sxyc;
					rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, myStart, myPts);
				}
				if (p4RespDone)
				{
					CalPort = AC_MiddleTierPublic.MTEnum.CalPort.P1_4_FWD;
					init_Quad(CalPort);
					init_Quad_SP(CalPort);
					Smnr = Syxr;
					Smnc = Syxc;
					rf_TransFreq_correction_q(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, myStart, myPts);
				}
			}
			catch
			{
				// Any failure inside the try, including one raised by a correction call, surfaces
				// only as this CalException with a fixed message. The original exception is not
				// attached.
				throw new CalException("BaseCal.Flex Cal Correction Error: runSingleParamCorrections");
			}
		}

		/// <summary>
		/// This method verifies that a given dictionary containg bool parameters list 
		/// is filled with only true values
		/// </summary>
		/// <param name="myFlexCalSelection">
		/// This is the dictionary of parameters to be verified as all true.
		/// </param>
		/// <returns> This method returns true if all true and false if not all true</returns>
		private bool allTrue(System.Collections.Generic.IDictionary<AC_MiddleTierPublic.MTEnum.ResponseEnum, bool> myFlexCalSelection)
		{
			try
			{
				bool returnBool = true;
				// The keys are copied into a list so they can be read by position. The loop does
				// not stop at the first false value, and an empty dictionary returns true.
				System.Collections.Generic.List<AC_MiddleTierPublic.MTEnum.ResponseEnum> theKeys = new System.Collections.Generic.List<AC_MiddleTierPublic.MTEnum.ResponseEnum>(myFlexCalSelection.Keys);
				for (int i = 0; i < myFlexCalSelection.Count; i++)
				{
					if (!(bool)myFlexCalSelection[theKeys[i]])
					{
						returnBool = false;
					}
				}
				return returnBool;
			}
			catch
			{
				throw new CalException("BaseCal.Flex Cal Correction Error: allTrue");
			}
		}

		/// <summary>
		/// This is the public method to perform corrections with a flex cal. This is the 
		/// method called by the middle tier and uncertainty calculators.
		/// </summary>
		/// <param name="myFlexCalSelection">
		/// This is the list of flex cal parameters and bools that determine whether to 
		/// apply the correction.
		/// </param>
		public void PerformFlexCorrection_2(System.Collections.Generic.IDictionary<AC_MiddleTierPublic.MTEnum.ResponseEnum, bool> myFlexCalSelection)
		{
			try
			{
				int tempAppStart = 0;
				// Without a channel access point the whole application range is corrected,
				// starting at index 0 with NAppPoints points.
				int tempAppStop = NAppPoints;
				int tempLength = NAppPoints;
				if (channelAccessPoint != null)
				{
					// PerformCorrectionInit runs only when a channel access point exists, and it
					// runs before any of its indices are read.
					PerformCorrectionInit();
					tempAppStart = channelAccessPoint.PostProcessingParam.StartIndex;
					tempAppStop = channelAccessPoint.PostProcessingParam.StopIndex;
					// Im Post Processing, the SweepType will be SinglePoint, but the channel access point</p>
					// conatins the information on what the real sweep type was (for example the 
					// application might be using CW in an absolute power or PIN measurement.
					//
					// For Power Sweep we need to use the index of the point at the reference frequency 
					// in the calculation, as well as all of the current power points
					if (channelAccessPoint.ActiveSweepType == AC_MiddleTierPublic.MTEnum.SweepTypeEnum.PowerSweep)
					{
						// For a power sweep the length is the number of post-processed power
						// points. tempAppStart keeps the StartIndex read above.
						tempLength = channelAccessPoint.PostProcessingParam.TotalNumPoints;
						

						// Every entry of m_freqMap is pointed at the reference-frequency index.
						// All power points are then corrected with the coefficients of that one
						// frequency.
						for (int i = 0; i < m_AppNumberPoints; i++)
						{
							// This will use point zero of the POST processed data </p>
							// (postChannelAccess.PostProcessingParam.TotalNumPoints = number of current</p>
							// power points in the Power Sweep)
							m_freqMap[i] = channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex;
						}
					}
					//
					// CW Mode
					//
					else if (channelAccessPoint.CwMode.IsCwOn)
					{
						// The correction will be done on all points in the Post Processed Data
						tempLength = channelAccessPoint.CwMode.NumPoints;
						// Also the coefficient array will be set to the beginning of the coefficient array
						tempAppStart = 0;

					}
					//
					// Classic Sweep Type
					//
					else  
					{
						// The number of points in the application must not exceed the number
						// of points in the performed cal (NPoints).
						if (channelAccessPoint.PostProcessingParam.ApplicationNumPoints
							<=
							NPoints)
						{
							tempLength = channelAccessPoint.PostProcessingParam.TotalNumPoints;
							
						}
						else
						{
							// This throw is inside the try. Callers therefore see the catch's
							// message, not this one.
							throw new CalException("BaseCal.PerformFlexCorrection: Problem in cal class - App Points > cal points");
						}
						
					}
				}

				// The indexer throws if any of these four keys is absent. That exception is caught
				// below and replaced with the generic CalException.
				bool s11p1done = (bool)myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.One_Port_S11];
				// Trans_Freq_Response_2_1 drives the S12 arrays and Trans_Freq_Response_1_2 drives
				// the S21 arrays. Every method in this file uses the same pairing.
				bool s12done = (bool)myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.Trans_Freq_Response_2_1];
				bool s21done = (bool)myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.Trans_Freq_Response_1_2];
				bool s22p2done = (bool)myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.One_Port_S22];

				// The branches are tested in order from all four flags down to single flags, so
				// each combination reaches exactly one branch. Keep every added branch fully
				// qualified on all four flags, or an earlier branch may take its case.
				if (s11p1done && s12done != false && s21done != false && s22p2done != false)
				{
					// This is the call for both ports corrected - normal call for 8-term on PreCal system
					rf_12_term_correction(tempAppStart, tempLength);
					

				}
				else if ((s11p1done && s12done != false && s21done != false) == true && s22p2done == false)
				{
					Snnr = S11r;
					Snnc = S11c;
					Smnr = S21r;
					Smnc = S21c;
					// With three flags set, the present reflection and its matching transmission
					// are combined in one rf_1P2P_correction call, and the remaining parameter is
					// corrected alone. In this branch Medium_1_2 covers S11 with S21, then S12
					// gets a response correction.
					rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType.Medium_1_2, tempAppStart, tempLength);
					Smnr = S12r;
					Smnc = S12c;
					rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, tempAppStart, tempLength);

				}
				else if ((s11p1done && s12done != false && s22p2done != false) == true && s21done == false)
				{
					Snnr = S22r;
					Snnc = S22c;
					Smnr = S12r;
					Smnc = S12c;
					// Medium_3_4 always pairs S22 with S12, and Medium_1_2 always pairs S11 with
					// S21.
					rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType.Medium_3_4, tempAppStart, tempLength);
					Snnr = S11r;
					Snnc = S11c;
					rf_1P_correction(1, tempAppStart, tempLength);

				}
				else if ((s11p1done && s21done != false && s22p2done != false) == true && s12done == false)
				{
					Snnr = S11r;
					Snnc = S11c;
					Smnr = S21r;
					Smnc = S21c;
					rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType.Medium_1_2, tempAppStart, tempLength);
					Snnr = S22r;
					Snnc = S22c;
					rf_1P_correction(2, tempAppStart, tempLength);

				}
				else if ((s12done != false && s21done != false && s22p2done != false) == true && s11p1done == false)
				{
					Snnr = S22r;
					Snnc = S22c;
					Smnr = S12r;
					Smnc = S12c;
					rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType.Medium_3_4, tempAppStart, tempLength);
					Smnr = S21r;
					Smnc = S21c;
					rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, tempAppStart, tempLength);

				}
				else if ((s11p1done && s12done != false) == true && s21done == false && s22p2done == false)
				{
					// one port x-freq response on 1
					Snnr = S11r;
					Snnc = S11c;
					rf_1P_correction(1, tempAppStart, tempLength);
					Smnr = S12r;
					Smnc = S12c;
					rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, tempAppStart, tempLength);
				}
				else if ((s11p1done && s21done != false) == true && s12done == false && s22p2done == false)
				{
					Snnr = S11r;
					Snnc = S11c;
					Smnr = S21r;
					Smnc = S21c;
					rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType.Medium_1_2, tempAppStart, tempLength);
				}
				else if ((s11p1done && s22p2done != false) == true && s12done == false && s21done == false)
				{
					// one port on both ports
					Snnr = S11r;
					Snnc = S11c;
					rf_1P_correction(1, tempAppStart, tempLength);
					Snnr = S22r;
					Snnc = S22c;
					rf_1P_correction(2, tempAppStart, tempLength);
				}
				else if ((s12done != false && s21done != false) == true && s11p1done == false && s22p2done == false)
				{
					Smnr = S21r;
					Smnc = S21c;
					rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, tempAppStart, tempLength);
					Smnr = S12r;
					Smnc = S12c;
					rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, tempAppStart, tempLength);
				}
				else if ((s12done != false && s22p2done != false) == true && s11p1done == false && s21done == false)
				{
					Snnr = S22r;
					Snnc = S22c;
					Smnr = S12r;
					Smnc = S12c;
					rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType.Medium_3_4, tempAppStart, tempLength);
				}
				else if ((s21done != false && s22p2done != false) == true && s11p1done == false && s12done == false)
				{
					Smnr = S21r;
					Smnc = S21c;
					rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, tempAppStart, tempLength);
					Snnr = S22r;
					Snnc = S22c;
					rf_1P_correction(2, tempAppStart, tempLength);
				}
				else if (s11p1done && s12done == false && s21done == false && s22p2done == false)
				{
					// one port on port 1 only
					Snnr = S11r;
					Snnc = S11c;
					rf_1P_correction(1, tempAppStart, tempLength);
				}
				else if (s22p2done != false && s11p1done == false && s12done == false && s21done == false)
				{
					// one port on port 2 only
					Snnr = S22r;
					Snnc = S22c;
					rf_1P_correction(2, tempAppStart, tempLength);
				}
				else if (s21done != false && s11p1done == false && s12done == false && s22p2done == false)
				{
					Smnr = S21r;
					Smnc = S21c;
					rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, tempAppStart, tempLength);
				}
				else if (s12done != false && s11p1done == false && s21done == false && s22p2done == false)
				{
					Smnr = S12r;
					Smnc = S12c;
					rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, tempAppStart, tempLength);
				}
				else
				{
					//all of the one ports and mediums
					if (s11p1done != false)
					{
						Snnr = S11r;
						Snnc = S11c;
						rf_1P_correction(1, tempAppStart, tempLength);
					}
					if (s12done != false)
					{
						Smnr = S12r;
						Smnc = S12c;
						rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, tempAppStart, tempLength);
					}
					if (s21done != false)
					{
						Smnr = S21r;
						Smnc = S21c;
						rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, tempAppStart, tempLength);
					}
					if (s22p2done != false)
					{
						Snnr = S22r;
						Snnc = S22c;
						rf_1P_correction(2, tempAppStart, tempLength);
					}

				}
			}
			catch
			{
				throw new CalException("BaseCal.PerformFlexCorrection: Problem in cal class");
			}
		}
		#endregion

		#region DJ_AC_Cal Direct Methods For Factory Corrections

		// port 1 (forward): S11 and S21 with the factory terms ED1, EP1S, ET11, ET21
		public void DJFactoryCorrection_1(System.Collections.Generic.List<double> fc_freq)
		{
			// Only the raw S11/S21 are read, and only the corrected S11C/S21C are written back.
			// fc_freq supplies just the point count, so correction covers indices 0 to Count-1.
			Snnr = DataListOut("S11R"); Snnc = DataListOut("S11C");
			Smnr = DataListOut("S21R"); Smnc = DataListOut("S21C");
			rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType.Medium_1_2, 0, fc_freq.Count);
			DataIn("S11C", Snnc);
			DataIn("S21C", Smnc);
		}
		// response only (no source match): S11, S22 by directivity and reflection tracking, S21, S12 by transmission tracking
		public void DJFactoryCorrection_Pre(System.Collections.Generic.List<double> fc_freq)
		{
			// Unlike DJFactoryCorrection_1 and _2, this method also replaces the S11r…S22c fields
			// with the stored lists. Those fields keep those lists after the method returns.
			S11r = DataListOut("S11R"); S11c = DataListOut("S11C");
			S12r = DataListOut("S12R"); S12c = DataListOut("S12C");
			S21r = DataListOut("S21R"); S21c = DataListOut("S21C");
			S22r = DataListOut("S22R"); S22c = DataListOut("S22C");
			Snnr = S11r; Snnc = S11c;
			// The reflections get a response-only correction here, not rf_1P_correction.
			rf_1P_ResponseCorrection(1, 0, fc_freq.Count);
			Snnr = S22r; Snnc = S22c;
			rf_1P_ResponseCorrection(2, 0, fc_freq.Count);
			Smnr = S21r; Smnc = S21c;
			rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, 0, fc_freq.Count);
			Smnr = S12r; Smnc = S12c;
			rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, 0, fc_freq.Count);
			DataIn("S11C", S11c);
			DataIn("S12C", S12c);
			DataIn("S21C", S21c);
			DataIn("S22C", S22c);
		}
		// port 2 (reverse): S22 and S12 with the factory terms ED2, EP2S, ET22, ET12
		public void DJFactoryCorrection_2(System.Collections.Generic.List<double> fc_freq)
		{
			// This mirrors DJFactoryCorrection_1 for the reverse direction: raw S22/S12 go in, and
			// only S22C/S12C are written back.
			Snnr = DataListOut("S22R"); Snnc = DataListOut("S22C");
			Smnr = DataListOut("S12R"); Smnc = DataListOut("S12C");
			rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType.Medium_3_4, 0, fc_freq.Count);
			DataIn("S22C", Snnc);
			DataIn("S12C", Smnc);
		}
		#endregion

		#region DJ_AC_Cal Direct Methods For Quad Cal Only Applications

		/// <summary>
		/// This method will perform one port corrections on a quad VNA. This method is used by 
		/// DJ_AC_Cal to perform one port corrections on the non-input ports from the one port
		/// correction done on the input ports within the walk in service cal class. For this 
		/// correction the parameter port is the index of the port wanting correction including
		/// selected external ports.
		/// </summary>
		/// <param name="port">
		/// This is the port to correct, integer True Quad Index, includes external ports.
		/// </param>
		public void DJCorrection_1PQuad(int port)
		{
			// All four raw and corrected arrays are loaded even though only one port is corrected.
			// This is because all four corrected arrays are written back at the end.
			S11r = DataListOut("S11R");
			S22r = DataListOut("S22R");
			S33r = DataListOut("S33R");
			S44r = DataListOut("S44R");

			S11c = DataListOut("S11C");
			S22c = DataListOut("S22C");
			S33c = DataListOut("S33C");
			S44c = DataListOut("S44C");

			// A port outside 1 to 4 corrects nothing. The four corrected arrays are still written
			// back unchanged.
			if (port == 1)
			{
				Snnr = S11r;
				Snnc = S11c;
				rf_1P_correction(1);
			}
			else if (port == 2)
			{
				Snnr = S22r;
				Snnc = S22c;
				rf_1P_correction(2);
			}
			else if (port == 3)
			{
				Snnr = S33r;
				Snnc = S33c;
				rf_1P_correction(3);
			}
			else if (port == 4)
			{
				Snnr = S44r;
				Snnc = S44c;
				rf_1P_correction(4);
			}

			DataIn("S11C", S11c);
			DataIn("S22C", S22c);
			DataIn("S33C", S33c);
			DataIn("S44C", S44c);
		}
        #region += DJ_AC_Cal Direct Methods For 2 or 4 Port VNA's

        /// <summary>
        /// This method is the enty point into the correction procedures for non-4-SParameter
        /// cal correction.
        /// </summary>
		public void DJCorrection()
		{
			S11r = DataListOut("S11R");
			S12r = DataListOut("S12R");
			S21r = DataListOut("S21R");
			S22r = DataListOut("S22R");

			S11c = DataListOut("S11C");
			S12c = DataListOut("S12C");
			S21c = DataListOut("S21C");
			S22c = DataListOut("S22C");

			//8-Term Single-Ended Error Coefficients

			if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.Full_2_Port)
			{
				switch (CharacterizeFlag)
				{
					case CharacterizeEnum.CharacterizeP1:
						Snnr = S11r;
						Snnc = S11c;
						rf_1P_correction(1);
						break;
					case CharacterizeEnum.CharacterizeP2:
						Snnr = S22r;
						Snnc = S22c;
						rf_1P_correction(2);
						break;
					case CharacterizeEnum.NoCharacterize:
					default:
						rf_12_term_correction();
						break;
				}
			}

			//Reflection-Only Error Coefficients - Port 1
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.One_Port_S11)
			{
				// With any CalPort other than NA_Port_1 or NA_Port_2, no correction is applied,
				// but the arrays are still written back.
				if (CalPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_Port_1)
				{
					Snnr = S11r; Snnc = S11c;
					rf_1P_correction(1);
				}
				else if (CalPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_Port_2)
				{
					Snnr = S22r; Snnc = S22c;
					rf_1P_correction(2);
				}
			}
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.One1_One2_S11_S22_Together)
			{
				Snnr = S11r; Snnc = S11c;
				rf_1P_correction(1);
				Snnr = S22r; Snnc = S22c;
				rf_1P_correction(2);
			}

			//Trans Freq Response Only Error Coefficients - Forward
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2)
			{
				Smnr = S21r; Smnc = S21c;
				rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2);
			}

			//Trans Freq Response Only Error Coefficients - Reverse
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1)
			{
				Smnr = S12r; Smnc = S12c;
				rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1);
			}

			//One Port S11 Two Port S21 Error Coefficients
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.Medium_1_2)
			{
				Snnr = S11r; Snnc = S11c;
				Smnr = S21r; Smnc = S21c;
				rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType.Medium_1_2);

			}

			//One Port S22 Two Port S12 Error Coefficients
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.Medium_3_4)
			{
				Snnr = S22r; Snnc = S22c;
				Smnr = S12r; Smnc = S12c;
				rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType.Medium_3_4);

			}

			//X-Mission Frequency Response Error Coefficients
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2_2_1_Together)
			{
				Smnr = S21r; Smnc = S21c;
				rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2);
				Smnr = S12r; Smnc = S12c;
				rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1);
			}

			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.Response_Only)
			{
				if (CalPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_Port_1)
				{
					Snnr = S11r; Snnc = S11c;
					rf_1P_ResponseCorrection(1);
				}
				else if (CalPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_Port_2)
				{
					Snnr = S22r; Snnc = S22c;
					rf_1P_ResponseCorrection(2);
				}
			}
			else
			{
				if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.NA_Port_1_and_Port_2_Response_Only)
				{
					Snnr = S11r; Snnc = S11c;
					rf_1P_ResponseCorrection(1);
					Snnr = S22r; Snnc = S22c;
					rf_1P_ResponseCorrection(2);
				}
			}


			// All four corrected arrays are written back whatever the error model. Models matched
			// by no branch return their loaded values unchanged.
			DataIn("S11C", S11c);
			DataIn("S12C", S12c);
			DataIn("S21C", S21c);
			DataIn("S22C", S22c);


		}
		#endregion

		#region += DJ_AC_Cal Direct Methods For 4-Sparameter

		public void DJCorrection(AC_MiddleTierPublic.MTEnum.CalPort thisPort)
		{
			// CalPort is set and init_Quad is run before the strR/strC keys are read. The reads
			// and write-backs therefore use the keys in effect after init_Quad.
			CalPort = thisPort;
			init_Quad(CalPort);

			Sxxr = DataListOut(strR11);
			Sxyr = DataListOut(strR12);
			Syxr = DataListOut(strR21);
			Syyr = DataListOut(strR22);

			Sxxc = DataListOut(strC11);
			Sxyc = DataListOut(strC12);
			Syxc = DataListOut(strC21);
			Syyc = DataListOut(strC22);

			rf_12_term_correction_q();

			DataIn(strC11, Sxxc);
			DataIn(strC12, Sxyc);
			DataIn(strC21, Syxc);
			DataIn(strC22, Syyc);
		}

		public void DJ1PCorrection(int myPort, AC_MiddleTierPublic.MTEnum.CalPort thisPort)
		{
			// No init_Quad call is made here, so the strR/strC keys are whichever ones the last
			// init_Quad left. thisPort only chooses between the Sxx and Syy arrays.
			Sxxr = DataListOut(strR11);
			Sxyr = DataListOut(strR12);
			Syxr = DataListOut(strR21);
			Syyr = DataListOut(strR22);

			Sxxc = DataListOut(strC11);
			Sxyc = DataListOut(strC12);
			Syxc = DataListOut(strC21);
			Syyc = DataListOut(strC22);

			// Port 1 always takes Sxx and port 4 always takes Syy. Any other myPort value corrects
			// nothing but still writes all four arrays back.
			if (myPort == 1)
			{
				Snnr = Sxxr;
				Snnc = Sxxc;
				rf_1P_correction(1);
			}
			else if (myPort == 2)
			{
				// Port 2 uses the Syy arrays only for P3_4_FWD and the Sxx arrays for every other
				// CalPort. Port 3 below is the reverse: Sxx only for P1_4_FWD, otherwise Syy.
				if (thisPort == AC_MiddleTierPublic.MTEnum.CalPort.P3_4_FWD)
				{
					Snnr = Syyr;
					Snnc = Syyc;
				
				}
				else
				{
					Snnr = Sxxr;
					Snnc = Sxxc;
				}
				rf_1P_correction(2);
			}
			else if (myPort == 3)
			{
				if (thisPort == AC_MiddleTierPublic.MTEnum.CalPort.P1_4_FWD)
				{
					Snnr = Sxxr;
					Snnc = Sxxc;
				}
				else
				{
					Snnr = Syyr;
					Snnc = Syyc;
				}
				rf_1P_correction(3);
			}
			else if (myPort == 4)
			{
				Snnr = Syyr;
				Snnc = Syyc;
				rf_1P_correction(4);
			}

			DataIn(strC11, Sxxc);
			DataIn(strC12, Sxyc);
			DataIn(strC21, Syxc);
			DataIn(strC22, Syyc);
		}

		#endregion

		#region DJ_AC_Cal Direct Methods For 4-Port VNA's

		/// <summary>
		/// This method is the enty point into the correction procedures for non-4-SParameter
		/// cal correction.
		/// </summary>
		public void DJCorrection(System.Collections.Generic.Dictionary<string, 
								 System.Collections.Generic.List<FloatComplex>> spdata)
		{
			// 16 raw and 16 corrected S-parameter arrays.
			// dictionary entries
			// "S11R", "S12R", "S13R", "S14R", 
			// "S21R", "S22R", "S23R", "S24R", 
			// "S31R", "S32R", "S33R", "S34R", 
			// "S41R", "S42R", "S43R", "S44R", 
			// "S11C", "S12C", "S13C", "S14C", 
			// "S21C", "S22C", "S23C", "S24C", 
			// "S31C", "S32C", "S33C", "S34C", 
			// "S41C", "S42C", "S43C", "S44C"

			S11r = spdata["S11R"];
			// All 32 keys must be present. A missing one throws KeyNotFoundException straight to
			// the caller, because there is no catch here.
			S12r = spdata["S12R"];
			S13r = spdata["S13R"];
			S14r = spdata["S14R"];
			S21r = spdata["S21R"];
			S22r = spdata["S22R"];
			S23r = spdata["S23R"];
			S24r = spdata["S24R"];
			S31r = spdata["S31R"];
			S32r = spdata["S32R"];
			S33r = spdata["S33R"];
			S34r = spdata["S34R"];
			S41r = spdata["S41R"];
			S42r = spdata["S42R"];
			S43r = spdata["S43R"];
			S44r = spdata["S44R"];

			S11c = spdata["S11C"];
			S12c = spdata["S12C"];
			S13c = spdata["S13C"];
			S14c = spdata["S14C"];
			S21c = spdata["S21C"];
			S22c = spdata["S22C"];
			S23c = spdata["S23C"];
			S24c = spdata["S24C"];
			S31c = spdata["S31C"];
			S32c = spdata["S32C"];
			S33c = spdata["S33C"];
			S34c = spdata["S34C"];
			S41c = spdata["S41C"];
			S42c = spdata["S42C"];
			S43c = spdata["S43C"];
			S44c = spdata["S44C"];

			// The fields now refer to the lists held in spdata, and PerformCorrection runs with
			// them.
			PerformCorrection();
		}
		#endregion

		#endregion

		#region DJ_AC_Cal Factory Correction Indexing

		//This method is the entry point into the correction procedures for non-4-SParameter
		//cal correction.
		public void DJCorrection(int index)
		{
			S11r = DataListOut("S11R");
			S12r = DataListOut("S12R");
			S21r = DataListOut("S21R");
			S22r = DataListOut("S22R");

			S11c = DataListOut("S11C");
			S12c = DataListOut("S12C");
			S21c = DataListOut("S21C");
			S22c = DataListOut("S22C");

			//8-Term Single-Ended Error Coefficients

			if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.Full_2_Port)
			{
				switch (CharacterizeFlag)
				{
					case CharacterizeEnum.CharacterizeP1:
						Snnr = S11r;
						Snnc = S11c;
						// This follows the same branch structure as the parameterless
						// DJCorrection, but each call is limited to the given index.
						rf_1P_correction(1, index);
						break;
					case CharacterizeEnum.CharacterizeP2:
						Snnr = S22r;
						Snnc = S22c;
						rf_1P_correction(2, index);
						break;
					case CharacterizeEnum.NoCharacterize:
					default:
						rf_12_term_correction(index);
						break;
				}
			}

			//Reflection-Only Error Coefficients - Port 1
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.One_Port_S11)
			{
				if (CalPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_Port_1)
				{
					Snnr = S11r; Snnc = S11c;
					rf_1P_correction(1, index);
				}
				else if (CalPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_Port_2)
				{
					Snnr = S22r; Snnc = S22c;
					rf_1P_correction(2, index);
				}
			}
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.One1_One2_S11_S22_Together)
			{
				Snnr = S11r; Snnc = S11c;
				rf_1P_correction(1, index);
				Snnr = S22r; Snnc = S22c;
				rf_1P_correction(2, index);
			}

			//Trans Freq Response Only Error Coefficients - Forward
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2)
			{
				Smnr = S21r; Smnc = S21c;
				rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, index);
			}

			//Trans Freq Response Only Error Coefficients - Reverse
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1)
			{
				Smnr = S12r; Smnc = S12c;
				rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, index);
			}

			//One Port S11 Two Port S21 Error Coefficients
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.Medium_1_2)
			{
				Snnr = S11r; Snnc = S11c;
				Smnr = S21r; Smnc = S21c;
				rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType.Medium_1_2, index);

			}

			//One Port S22 Two Port S12 Error Coefficients
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.Medium_3_4)
			{
				Snnr = S22r; Snnc = S22c;
				Smnr = S12r; Smnc = S12c;
				rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType.Medium_3_4, index);

			}

			//X-Mission Frequency Response Error Coefficients
			else if (ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2_2_1_Together)
			{
				Smnr = S21r; Smnc = S21c;
				rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_1_2, index);
				Smnr = S12r; Smnc = S12c;
				rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType.Trans_Freq_Response_2_1, index);
			}

			// Models not matched above, which includes both response-only models, leave the arrays
			// unchanged. The arrays are still written back.
			DataIn("S11C", S11c);
			DataIn("S12C", S12c);
			DataIn("S21C", S21c);
			DataIn("S22C", S22c);
		}
		#endregion


		#region check that the load standard model is ideal
		protected bool testLoadParamsZero(int port)
		{
			// The result is true only when both impedances equal 50 exactly and every delay,
			// attenuation and line coefficient is zero.
			bool returnBool = true;

			// first check delay
			double lz = GetCalStandardModelParam("L" + port.ToString(), "LZ");
			// The standard group name is "L" followed by the port number; for port 2 the group is
			// "L2".
			double a1 = GetCalStandardModelParam("L" + port.ToString(), "L1");
			double a2 = GetCalStandardModelParam("L" + port.ToString(), "L2");
			double a3 = GetCalStandardModelParam("L" + port.ToString(), "L3");
			bool allzero = false;
			// A sum of absolute values can only be below double.Epsilon, the smallest positive
			// double, when every term is exactly zero. For example, one coefficient of 1e-300
			// already makes the sum larger, so this test means "all four are 0".
			if ((System.Math.Abs(lz) + System.Math.Abs(a1) +
				System.Math.Abs(a2) + System.Math.Abs(a3)) < double.Epsilon)
			{
				allzero = true;
			}
			// now check Attenuation
			double cz = GetCalStandardModelParam("L" + port.ToString(), "CZ");
			double A1 = GetCalStandardModelParam("L" + port.ToString(), "C1");
			double A2 = GetCalStandardModelParam("L" + port.ToString(), "C2");
			double A3 = GetCalStandardModelParam("L" + port.ToString(), "C3");
			bool allAzero = false;
			if ((System.Math.Abs(cz) + System.Math.Abs(A1) +
				System.Math.Abs(A2) + System.Math.Abs(A3)) < double.Epsilon)
			{
				allAzero = true;
			}
			// now the line
			// now check delay
			double linelz = GetCalStandardModelParam("L" + port.ToString(), "LINELZ");
			double lineL1 = GetCalStandardModelParam("L" + port.ToString(), "LINEL1");
			double lineL2 = GetCalStandardModelParam("L" + port.ToString(), "LINEL2");
			double lineL3 = GetCalStandardModelParam("L" + port.ToString(), "LINEL3");
			bool allzeroline = false;
			if ((System.Math.Abs(linelz) + System.Math.Abs(lineL1) +
				System.Math.Abs(lineL2) + System.Math.Abs(lineL3)) < double.Epsilon)
			{
				allzeroline = true;
			}
			// now the load impedance
			double loadres = GetCalStandardModelParam("L" + port.ToString(), "LOADRES");
			// The comparison against 50 is exact, so a value such as 50.001 ohms makes the load
			// non-ideal. This test takes precedence over the zero checks.
			if ((RefImpedance != 50) || (loadres != 50))
			{
				returnBool = false;
			}
			else if ((allzero == true) && (allAzero == true) && (allzeroline == true))
			{
				returnBool = true;
			}
			else
			{
				returnBool = false;
			}
			return returnBool;
		}
		#endregion


	}
}
