/*
 * Moves calibration error terms between IRFCalCoefficientCollection objects and the state BaseCal
 * keeps for them. LoadHybridCal chooses which named terms copyTermIn pulls into a collection,
 * based on calibration type and port. For port pairs it also records the two transmission terms it
 * loaded in doneTermsTS. PerformInterpCal first runs InterpFreqs, which builds frequency buckets
 * from the original collection and then dispatches on ErrorModel (and CalPort for single-port
 * types) to a per-model interpolation routine. Only after that does it write ten terms of each
 * collection through writeNEStandard. MergeCal forwards three collections to MergeFreqs with a
 * zero offset.
 */
using System;
using CenterSpace.NMath.Core;

using AC_MiddleTierPublic;
using CalType = AC_MiddleTierPublic.MTEnum.CalType;
using CalPort = AC_MiddleTierPublic.MTEnum.CalPort;
using ErrorTerms = AC_MiddleTierPublic.MTEnum.ErrorTerms;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        /// <summary>
        /// Fills A with terms chosen by calibration type and port. Each copyTermIn call pairs a
        /// name with the ErrorTerms slot in A that receives it. A type/port pair not matched below
        /// changes nothing and raises no error; SOLT_1P with PORT_3_RE and FRF_2P_2T with PORT_1
        /// are two such pairs.
        /// </summary>
        public void LoadHybridCal(IRFCalCoefficientCollection A, CalType myType, CalPort myPort)
        {
            // SOLT_1P and FRF_3P_3T load only the three one-port terms of a single port. For ports
            // 1 and 2 the names carry an OC prefix, but the slots are Term0–Term2 and Term6–Term8.
            // PerformInterpCal writes those same slots out as ED1/EP1S/ET11 and ED2/EP2S/ET22.
            if (myType == CalType.SOLT_1P || myType == CalType.FRF_3P_3T)
            {
                if (myPort == CalPort.PORT_1)
                {
                    copyTermIn("OC1", ErrorTerms.Term0, A);
                    copyTermIn("OC2", ErrorTerms.Term1, A);
                    copyTermIn("OC3", ErrorTerms.Term2, A);
                }
                else if (myPort == CalPort.PORT_2)
                {
                    copyTermIn("OC7", ErrorTerms.Term6, A);
                    copyTermIn("OC8", ErrorTerms.Term7, A);
                    copyTermIn("OC9", ErrorTerms.Term8, A);
                }
                else if (myPort == CalPort.PORT_3)
                {
                    copyTermIn("ED3", (ErrorTerms)ED3, A);
                    copyTermIn("EP3S", (ErrorTerms)EP3S, A);
                    // In every branch that loads ET33, it goes to the enum member Term17. The
                    // other port-3 and port-4 terms go through casts of members such as ED3 and
                    // EP3S.
                    copyTermIn("ET33", ErrorTerms.Term17, A);
                }
                else if (myPort == CalPort.PORT_4)
                {
                    copyTermIn("ED4", (ErrorTerms)ED4, A);
                    copyTermIn("EP4S", (ErrorTerms)EP4S, A);
                    copyTermIn("ET44", (ErrorTerms)ET44, A);
                }
            }
            else if (myType == CalType.FRF_2P_2T || myType == CalType.FRF_3P_3T_2R)
            {
                // The two-path types load a set of twelve terms for one port pair per call: both
                // ports' one-port terms plus load match, transmission and EX terms in each
                // direction. PORT_3_RE is the port 1/port 2 pair, and it reuses the OC1–OC3 and
                // OC7–OC9 names for the one-port slots.
                if (myPort == CalPort.PORT_3_RE)
                {
                    copyTermIn("OC1", ErrorTerms.Term0, A);
                    copyTermIn("OC2", ErrorTerms.Term1, A);
                    copyTermIn("OC3", ErrorTerms.Term2, A);

                    copyTermIn("EP2L", ErrorTerms.Term4, A);
                    copyTermIn("ET21", ErrorTerms.Term3, A);
                    copyTermIn("EX21", ErrorTerms.Term5, A);

                    copyTermIn("OC7", ErrorTerms.Term6, A);
                    copyTermIn("OC8", ErrorTerms.Term7, A);
                    copyTermIn("OC9", ErrorTerms.Term8, A);

                    copyTermIn("EP1L", (ErrorTerms)EP1L, A);
                    copyTermIn("ET12", ErrorTerms.Term9, A);
                    copyTermIn("EX12", (ErrorTerms)EX12, A);

                    // Both transmission directions just loaded are added to doneTermsTS. Each pair
                    // branch below ends the same way with its own two ET terms, and the set is not
                    // cleared here, so entries build up across calls for different pairs.
                    doneTermsTS.Add(ErrorTerms.Term9);
                    doneTermsTS.Add(ErrorTerms.Term3);
                }
                else if (myPort == CalPort.PORT_T3)
                {
                    // Port 1/port 3 pair: port 1's one-port and load terms, then ET31/EX31, port
                    // 3's one-port terms, and last port 3's load match with ET13/EX13.
                    copyTermIn("ED1", (ErrorTerms)ED1, A);
                    copyTermIn("EP1S", (ErrorTerms)EP1S, A);
                    copyTermIn("ET11", ErrorTerms.Term2, A);
                    copyTermIn("EP1L", (ErrorTerms)EP1L, A);

                    copyTermIn("ET31", (ErrorTerms)ET31, A);
                    copyTermIn("EX31", (ErrorTerms)EX31, A);
                    copyTermIn("ED3", (ErrorTerms)ED3, A);
                    copyTermIn("EP3S", (ErrorTerms)EP3S, A);
                    copyTermIn("ET33", ErrorTerms.Term17, A);

                    copyTermIn("EP3L", (ErrorTerms)EP3L, A);
                    copyTermIn("ET13", ErrorTerms.Term15, A);
                    copyTermIn("EX13", (ErrorTerms)EX13, A);

                    doneTermsTS.Add(ErrorTerms.Term15);
                    doneTermsTS.Add((ErrorTerms)ET31);
                }
                else if (myPort == CalPort.PORT_T4)
                {
                    // Same layout as PORT_T3 with port 4 in place of port 3. Here ED1 goes to the
                    // enum member Term0 rather than through a cast of ED1.
                    copyTermIn("ED1", ErrorTerms.Term0, A);
                    copyTermIn("EP1S", (ErrorTerms)EP1S, A);
                    copyTermIn("ET11", ErrorTerms.Term2, A);
                    copyTermIn("EP1L", (ErrorTerms)EP1L, A);

                    copyTermIn("ET41", (ErrorTerms)ET41, A);
                    copyTermIn("EX41", (ErrorTerms)EX41, A);
                    copyTermIn("ED4", (ErrorTerms)ED4, A);
                    copyTermIn("EP4S", (ErrorTerms)EP4S, A);
                    copyTermIn("ET44", (ErrorTerms)ET44, A);

                    copyTermIn("EP4L", (ErrorTerms)EP4L, A);
                    copyTermIn("ET14", (ErrorTerms)ET14, A);
                    copyTermIn("EX14", (ErrorTerms)EX14, A);

                    doneTermsTS.Add((ErrorTerms)ET14);
                    doneTermsTS.Add((ErrorTerms)ET41);
                }
                else if (myPort == CalPort.PORT_T23)
                {
                    // Port 2/port 3 pair. Port 2's directivity-named and transmission-named
                    // one-port terms go to Term6 and Term8, as in the PORT_3_RE branch.
                    copyTermIn("ED2", ErrorTerms.Term6, A);
                    copyTermIn("EP2S", (ErrorTerms)EP2S, A);
                    copyTermIn("ET22", ErrorTerms.Term8, A);
                    copyTermIn("EP2L", (ErrorTerms)EP2L, A);

                    copyTermIn("ET32", (ErrorTerms)ET32, A);
                    copyTermIn("EX32", (ErrorTerms)EX32, A);
                    copyTermIn("ED3", (ErrorTerms)ED3, A);
                    copyTermIn("EP3S", (ErrorTerms)EP3S, A);
                    copyTermIn("ET33", ErrorTerms.Term17, A);

                    copyTermIn("EP3L", (ErrorTerms)EP3L, A);
                    copyTermIn("ET23", (ErrorTerms)ET23, A);
                    copyTermIn("EX23", (ErrorTerms)EX23, A);

                    doneTermsTS.Add((ErrorTerms)ET23);
                    doneTermsTS.Add((ErrorTerms)ET32);
                }
                else if (myPort == CalPort.PORT_T24)
                {
                    // Port 2/port 4 pair, laid out like PORT_T23 with port 4 in place of port 3.
                    copyTermIn("ED2", ErrorTerms.Term6, A);
                    copyTermIn("EP2S", (ErrorTerms)EP2S, A);
                    copyTermIn("ET22", ErrorTerms.Term8, A);
                    copyTermIn("EP2L", (ErrorTerms)EP2L, A);

                    copyTermIn("ET42", (ErrorTerms)ET42, A);
                    copyTermIn("EX42", (ErrorTerms)EX42, A);
                    copyTermIn("ED4", (ErrorTerms)ED4, A);
                    copyTermIn("EP4S", (ErrorTerms)EP4S, A);
                    copyTermIn("ET44", (ErrorTerms)ET44, A);

                    copyTermIn("EP4L", (ErrorTerms)EP4L, A);
                    copyTermIn("ET24", (ErrorTerms)ET24, A);
                    copyTermIn("EX24", (ErrorTerms)EX24, A);

                    doneTermsTS.Add((ErrorTerms)ET24);
                    doneTermsTS.Add((ErrorTerms)ET42);
                }
                else if (myPort == CalPort.PORT_T14)
                {
                    // Loads the port 3/port 4 pair: both ports' one-port and load terms, plus
                    // ET34/ET43 and EX34/EX43.
                    copyTermIn("ED3", (ErrorTerms)ED3, A);
                    copyTermIn("EP3S", (ErrorTerms)EP3S, A);
                    copyTermIn("ET33", ErrorTerms.Term17, A);
                    copyTermIn("EP3L", (ErrorTerms)EP3L, A);

                    copyTermIn("ET43", (ErrorTerms)ET43, A);
                    copyTermIn("EX43", (ErrorTerms)EX43, A);
                    copyTermIn("ED4", (ErrorTerms)ED4, A);
                    copyTermIn("EP4S", (ErrorTerms)EP4S, A);
                    copyTermIn("ET44", (ErrorTerms)ET44, A);

                    copyTermIn("EP4L", (ErrorTerms)EP4L, A);
                    copyTermIn("ET34", (ErrorTerms)ET34, A);
                    copyTermIn("EX34", (ErrorTerms)EX34, A);

                    doneTermsTS.Add((ErrorTerms)ET34);
                    doneTermsTS.Add((ErrorTerms)ET43);
                }
            }
        }

        /// <summary>
        /// Hands the three collections to MergeFreqs with a merge offset of 0.0. How A, B and C are
        /// combined is decided entirely inside MergeFreqs.
        /// </summary>
        public void MergeCal(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IRFCalCoefficientCollection C)
        {
            double mrg_offset = 0.0;

            MergeFreqs(A, B, C, mrg_offset);
        }

        public void PerformInterpCal(IRFCalCoefficientCollection A_original, IRFCalCoefficientCollection B_new)
        {
            // Must run before the writes below. B_new's arrays are handed to the interpolation
            // routines, so writing them afterwards records their state after InterpFreqs.
            InterpFreqs(A_original, B_new); //make sure both freq lists are aligned

            // Ten terms of each collection are written, each under its term name prefixed with A
            // or B and paired with that collection's own frequency list. Only Term0–Term4 and
            // Term6–Term10 are covered. Term5 (loaded as EX21 elsewhere) and every port-3 or
            // port-4 term are not written, even after a four-port interpolation.
            writeNEStandard("AED1", A_original[ErrorTerms.Term0].DataValue, A_original.FrequencyList);
            writeNEStandard("AED2", A_original[ErrorTerms.Term6].DataValue, A_original.FrequencyList);

            writeNEStandard("AEP1S", A_original[ErrorTerms.Term1].DataValue, A_original.FrequencyList);
            writeNEStandard("AEP2S", A_original[ErrorTerms.Term7].DataValue, A_original.FrequencyList);

            writeNEStandard("AET11", A_original[ErrorTerms.Term2].DataValue, A_original.FrequencyList);
            writeNEStandard("AET22", A_original[ErrorTerms.Term8].DataValue, A_original.FrequencyList);

            writeNEStandard("AET21", A_original[ErrorTerms.Term3].DataValue, A_original.FrequencyList);
            writeNEStandard("AET12", A_original[ErrorTerms.Term9].DataValue, A_original.FrequencyList);

            writeNEStandard("AEP2L", A_original[ErrorTerms.Term4].DataValue, A_original.FrequencyList);
            writeNEStandard("AEP1L", A_original[ErrorTerms.Term10].DataValue, A_original.FrequencyList);

            // B_new is written with B_new.FrequencyList, not A_original's. If the two lists
            // differ, the A and B outputs carry different frequency grids.
            writeNEStandard("BED1", B_new[ErrorTerms.Term0].DataValue, B_new.FrequencyList);
            writeNEStandard("BED2", B_new[ErrorTerms.Term6].DataValue, B_new.FrequencyList);

            writeNEStandard("BEP1S", B_new[ErrorTerms.Term1].DataValue, B_new.FrequencyList);
            writeNEStandard("BEP2S", B_new[ErrorTerms.Term7].DataValue, B_new.FrequencyList);

            writeNEStandard("BET11", B_new[ErrorTerms.Term2].DataValue, B_new.FrequencyList);
            writeNEStandard("BET22", B_new[ErrorTerms.Term8].DataValue, B_new.FrequencyList);

            writeNEStandard("BET21", B_new[ErrorTerms.Term3].DataValue, B_new.FrequencyList);
            writeNEStandard("BET12", B_new[ErrorTerms.Term9].DataValue, B_new.FrequencyList);

            writeNEStandard("BEP2L", B_new[ErrorTerms.Term4].DataValue, B_new.FrequencyList);
            writeNEStandard("BEP1L", B_new[ErrorTerms.Term10].DataValue, B_new.FrequencyList);
        }

        /// <summary>
        /// Runs the interpolation routine that matches ErrorModel, pairing A_original's term arrays
        /// with B_new's. Any exception from the bucket setup or from a per-model routine is
        /// replaced by a CalException with a fixed message, and the original exception is not
        /// attached as its inner exception.
        /// </summary>
        private void InterpFreqs(IRFCalCoefficientCollection A_original, IRFCalCoefficientCollection B_new)
        {
            try
            {
                DateTime startTime = DateTime.Now;

                // One tolerance, shared by every routine in the switch below.
                double tolerance = 0.05;

                // Bucket setup reads only A_original's frequency list. It runs once per call,
                // before any per-term interpolation, whatever the model.
                interpSplineFreqBuckets(A_original.FrequencyList);

                // All multi-port and three-port models share interp_40T, while FRF_2P_2T and both
                // NRC variants use interp_12T. A model with no case here passes through the switch
                // with nothing interpolated and no error.
                switch (ErrorModel)
                {
                    case CalType.FRF_3P_3T_2R:
                    case CalType.FRF_4P_3T_3R:
                    case CalType.FOUR_PORT:
                    case CalType.THREE_PORT:
                    case CalType.FRF_3P_3T:
                    case CalType.FRF_3P_3T_1R:
                        interp_40T(A_original, B_new, tolerance);
                        break;

                    case CalType.FRF_2P_2T:
                        interp_12T(A_original, B_new, tolerance);
                        break;

                    case CalType.SOLT_1P:
                        // For SOLT_1P only the port held in the CalPort member is interpolated.
                        // Any port other than PORT_1 or PORT_2 leaves the data untouched without
                        // an error.
                        if (CalPort == CalPort.PORT_1)
                        {
                            interp_1P(A_original, B_new, tolerance, CalPort.PORT_1);
                        }
                        else if (CalPort == CalPort.PORT_2)
                        {
                            interp_1P(A_original, B_new, tolerance, CalPort.PORT_2);
                        }
                        break;

                    // Two-port SOLT interpolates both ports' one-port terms, port 1 first, with
                    // the same tolerance.
                    case CalType.SOLT_2P:
                        interp_1P(A_original, B_new, tolerance, CalPort.PORT_1);
                        interp_1P(A_original, B_new, tolerance, CalPort.PORT_2);
                        break;

                    case CalType.TRL_FWD:
                        interp_TFRFwd(A_original, B_new, tolerance);
                        break;

                    case CalType.TRL_REV:
                        interp_TFRRev(A_original, B_new, tolerance);
                        break;

                    case CalType.NRC_2P_2T:
                        interp_12T(A_original, B_new, tolerance);
                        break;

                    case CalType.NRC_2P_2T_FWD:
                        interp_12T(A_original, B_new, tolerance);
                        break;

                    // SOLT_2P_4T runs both interp_TFRFwd and interp_TFRRev, forward first.
                    case CalType.SOLT_2P_4T:
                        interp_TFRFwd(A_original, B_new, tolerance);
                        interp_TFRRev(A_original, B_new, tolerance);
                        break;

                    // Handled the same way as SOLT_1P: only the port held in CalPort is
                    // interpolated.
                    case CalType.ENHANCED_RESPONSE:
                        if (CalPort == CalPort.PORT_1)
                        {
                            interp_1P(A_original, B_new, tolerance, CalPort.PORT_1);
                        }
                        else if (CalPort == CalPort.PORT_2)
                        {
                            interp_1P(A_original, B_new, tolerance, CalPort.PORT_2);
                        }
                        break;

                    // Handled like SOLT_2P: both ports, port 1 first.
                    case CalType.ENHANCED_RESPONSE_35:
                        interp_1P(A_original, B_new, tolerance, CalPort.PORT_1);
                        interp_1P(A_original, B_new, tolerance, CalPort.PORT_2);
                        break;
                }

                DateTime endTime = DateTime.Now;

                TimeSpan ts = endTime.Subtract(startTime);

                double totalTime = ts.Seconds + ts.Milliseconds / 1000.0;
            }
            catch
            {
                throw new CalException("BaseCal.InterpFreqs: Problem");
            }
        }

        /// <summary>
        /// Covers every multi-port model in InterpFreqs. Each of the 28 calls below passes
        /// interpSplineBuckets_rev1 both frequency lists, the same term's data array from
        /// A_original and from B_new, and the tolerance, one term at a time. The terms are the ED,
        /// EP…S and EP…L terms of ports 1–4 and all sixteen ET terms. The EX terms are not part of
        /// this pass.
        /// </summary>
        private void interp_40T(IRFCalCoefficientCollection A_original, IRFCalCoefficientCollection B_new, double tolerance)
        {
            try
            {
                // The calls run in a fixed order, term by term. If one throws, the terms after it
                // are not processed and the catch below reports the failure.
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[ErrorTerms.Term0].DataValue, B_new[ErrorTerms.Term0].DataValue, tolerance); //ED1		- rpa3 - z0x
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[ErrorTerms.Term6].DataValue, B_new[ErrorTerms.Term6].DataValue, tolerance);  //ED2		- rpa4 - z0x
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)ED3].DataValue, B_new[(ErrorTerms)ED3].DataValue, tolerance); //ED3
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)ED4].DataValue, B_new[(ErrorTerms)ED4].DataValue, tolerance); //ED4
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[ErrorTerms.Term1].DataValue, B_new[ErrorTerms.Term1].DataValue, tolerance);  //EP1S   	- rpa1 - sx11	
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[ErrorTerms.Term7].DataValue, B_new[ErrorTerms.Term7].DataValue, tolerance);  //EP2S	- rpa2 - sx11	
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)EP3S].DataValue, B_new[(ErrorTerms)EP3S].DataValue, tolerance); //EP3S	
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)EP4S].DataValue, B_new[(ErrorTerms)EP4S].DataValue, tolerance); //EP4S	
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[ErrorTerms.Term2].DataValue, B_new[ErrorTerms.Term2].DataValue, tolerance);  //ET11	- ax1 - 1/s11
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[ErrorTerms.Term8].DataValue, B_new[ErrorTerms.Term8].DataValue, tolerance);  //ET22	- ax2 - 1/s22		
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[ErrorTerms.Term17].DataValue, B_new[ErrorTerms.Term17].DataValue, tolerance); //ET33
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)ET44].DataValue, B_new[(ErrorTerms)ET44].DataValue, tolerance); //ET44
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)EP1L].DataValue, B_new[(ErrorTerms)EP1L].DataValue, tolerance); //EP1L
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[ErrorTerms.Term4].DataValue, B_new[ErrorTerms.Term4].DataValue, tolerance);  //EP2L
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)EP3L].DataValue, B_new[(ErrorTerms)EP3L].DataValue, tolerance); //EP3L
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)EP4L].DataValue, B_new[(ErrorTerms)EP4L].DataValue, tolerance); //EP4L
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[ErrorTerms.Term9].DataValue, B_new[ErrorTerms.Term9].DataValue, tolerance);  //ET12	- bx1 - rs11*s22-s12*s21 
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[ErrorTerms.Term15].DataValue, B_new[ErrorTerms.Term15].DataValue, tolerance); //ET13
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)ET14].DataValue, B_new[(ErrorTerms)ET14].DataValue, tolerance); //ET14
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[ErrorTerms.Term3].DataValue, B_new[ErrorTerms.Term3].DataValue, tolerance);  //ET21	- cx21 	

                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)ET23].DataValue, B_new[(ErrorTerms)ET23].DataValue, tolerance); //ET23
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)ET24].DataValue, B_new[(ErrorTerms)ET24].DataValue, tolerance); //ET24

                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)ET31].DataValue, B_new[(ErrorTerms)ET31].DataValue, tolerance); //ET31
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)ET32].DataValue, B_new[(ErrorTerms)ET32].DataValue, tolerance); //ET32
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)ET34].DataValue, B_new[(ErrorTerms)ET34].DataValue, tolerance); //ET34
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)ET41].DataValue, B_new[(ErrorTerms)ET41].DataValue, tolerance); //ET41
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)ET42].DataValue, B_new[(ErrorTerms)ET42].DataValue, tolerance); //ET42
                interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[(ErrorTerms)ET43].DataValue, B_new[(ErrorTerms)ET43].DataValue, tolerance); //ET43

                // The twelve EX arrays of B_new go to interpFill with a value of 0f instead of
                // through the spline routine. A_original's EX arrays are not read anywhere in this
                // method.
                interpFill(B_new[(ErrorTerms)EX12].DataValue, 0f); //EX12 - S21
                interpFill(B_new[(ErrorTerms)EX13].DataValue, 0f); //EX13 - S31
                interpFill(B_new[(ErrorTerms)EX14].DataValue, 0f); //EX14 - S41
                interpFill(B_new[ErrorTerms.Term5].DataValue, 0f); //EX21 - S12
                interpFill(B_new[(ErrorTerms)EX23].DataValue, 0f); //EX23 - S32
                interpFill(B_new[(ErrorTerms)EX24].DataValue, 0f); //EX24 - S42
                interpFill(B_new[(ErrorTerms)EX31].DataValue, 0f); //EX31 - S13
                interpFill(B_new[(ErrorTerms)EX32].DataValue, 0f); //EX32 - S23
                interpFill(B_new[(ErrorTerms)EX34].DataValue, 0f); //EX34 - S43
                interpFill(B_new[(ErrorTerms)EX41].DataValue, 0f); //EX41 - S14
                interpFill(B_new[(ErrorTerms)EX42].DataValue, 0f); //EX42 - S24
                interpFill(B_new[(ErrorTerms)EX43].DataValue, 0f); //EX43 - S34
            }
            catch
            {
                // Any failure in the calls above is rethrown as a CalException with this fixed
                // text, and the original exception is not kept.
                throw new CalException("BaseCal.interp_12T: Problem");
            }
        }
    }
}
