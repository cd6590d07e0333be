/*
 * Takes one measured calibration standard for a port or port pair and hands the matching
 * S-parameter arrays, which are members of BaseCal, to DataIn and writeStandard under text keys
 * built from the standard type and the port. Two setup calls run first. Then, when the calibration
 * method is Topshelf, a frequency check can trigger interpolation of four of those arrays before
 * they are stored. Thru-style standards also record pair flags or port methods, and several of
 * them replace the arrays with reciprocal-orthogonal buffers from channelAccessPoint and store
 * those too. Certain error models then run a reflection-response step, and any exception on the
 * way comes back out as a CalException.
 */
using System.Collections.Generic;
using AC_MiddleTierPublic;
using CalPort = AC_MiddleTierPublic.MTEnum.CalPort;
using CalMeasurementType = AC_MiddleTierPublic.MTEnum.CalMeasurementType;
using MTCalMethod = AC_MiddleTierPublic.MTEnum.CalMethod;
using MTCalType = AC_MiddleTierPublic.MTEnum.CalType;
using System.Xml.Serialization;


namespace Rendalor.Calibration
{
    public partial class BaseCal
    {


		/// <summary>
		/// Entry point for one standard measurement. The standard type picks the switch case, and
		/// the port picks the arrays and the key suffix. One-port standards test myPort as an
		/// integer from 0 to 3, while two-port standards test it against the CalPort pair members.
		/// A combination that matches no branch stores nothing, but the setup calls, the top-shelf
		/// stage and the final reflection-response step still run. The method returns nothing. Its
		/// results are whatever DataIn and writeStandard keep, plus the members it assigns along
		/// the way.
		/// </summary>
		public void CalDataIn(AC_MiddleTierPublic.MTEnum.CalMeasurementType myStandard,
                              AC_MiddleTierPublic.MTEnum.CalPort myPort)
        {

            // The try wraps the whole body: both setup calls, the top-shelf stage, the switch and
            // PerformReflResponseCal. A failure in any of them therefore surfaces as the same
            // CalException raised in the catch at the end, whichever step actually threw.
            try
            {
				// Runs first, ahead of setupData_2 and before any S array, Freq or NPoints is read
				// here. Keep it at the top, because every later step reads members that these two
				// setup calls may set.
				PerformCalDataInInit();

				// Second setup step. It sits before the top-shelf block and the switch, so any
				// change it makes to the S members, Freq, NPoints or calMethod is already in place
				// when they are read below.
				setupData_2();

	
				// top shelf stuff
				if (calMethod == MTCalMethod.Topshelf)
				{
					// Both index lists start empty; the NPoints argument only reserves capacity
					// and does not add elements. A negative NPoints makes the List constructor
					// throw ArgumentOutOfRangeException, which the catch turns into CalException.
					// The lists are reference objects, so whatever checkTopShelf adds to them is
					// exactly what interp_TopShelf receives further down.
					List<int> VIndex = new List<int>(NPoints);
					// Created with the same capacity as VIndex. Note that checkTopShelf and
					// interp_TopShelf both take HIndex before VIndex, the reverse of the
					// declaration order, so keep the argument order as it is when editing these
					// calls.
					List<int> HIndex = new List<int>(NPoints);

					// The result goes into the member AC_Interp_Check rather than a local, so it
					// can still be read after this method returns. Interpolation below runs only
					// when it is true. When it is false, the arrays reach the switch untouched by
					// this stage.
					AC_Interp_Check = checkTopShelf(this.Freq, HIndex, VIndex);
					// With four ports, the pair in myPort chooses which four arrays are
					// interpolated; with any other port count, the 1-2 set is always used. Because
					// this block comes before the switch, any change interp_TopShelf makes to
					// those arrays is what DataIn and writeStandard later receive.
					if (NPorts == 4)
					{

						// Interpolation is skipped entirely when the check fails. A myPort value
						// equal to none of the six pair members tested below also leaves every
						// array alone, even when the check passed.
						if (AC_Interp_Check == true)
						{
							// CalPort is an alias for MTEnum.CalPort, so these casts convert to
							// the same type and change nothing. Each branch passes the pair's
							// arrays in the order S_ii, S_ij, S_ji, S_jj, with i the lower port.
							// For ET31 that is S11r, S13r, S31r, S33r; for ET43 it is S33r, S34r,
							// S43r, S44r.
							if (myPort == (AC_MiddleTierPublic.MTEnum.CalPort)CalPort.ET12)
								interp_TopShelf(Freq, HIndex, VIndex, S11r, S12r, S21r, S22r);
							else if (myPort == (AC_MiddleTierPublic.MTEnum.CalPort)CalPort.ET31)
								interp_TopShelf(Freq, HIndex, VIndex, S11r, S13r, S31r, S33r);
							else if (myPort == (AC_MiddleTierPublic.MTEnum.CalPort)CalPort.ET41)
								interp_TopShelf(Freq, HIndex, VIndex, S11r, S14r, S41r, S44r);
							else if (myPort == (AC_MiddleTierPublic.MTEnum.CalPort)CalPort.ET23)
								interp_TopShelf(Freq, HIndex, VIndex, S22r, S23r, S32r, S33r);
							else if (myPort == (AC_MiddleTierPublic.MTEnum.CalPort)CalPort.ET42)
								interp_TopShelf(Freq, HIndex, VIndex, S22r, S24r, S42r, S44r);
							else if (myPort == (AC_MiddleTierPublic.MTEnum.CalPort)CalPort.ET43)
								interp_TopShelf(Freq, HIndex, VIndex, S33r, S34r, S43r, S44r);
						}
					}
					else
					{
						// pass measurement to interp_TopShelf
						if (AC_Interp_Check == true)
							interp_TopShelf(Freq, HIndex, VIndex, S11r, S12r, S21r, S22r);
					}
				}
				// end top shelf stuff

				switch ((int)myStandard)
                {
                    #region Open
                    // One-port standard. The port index 0 to 3 selects the reflection array S11r
                    // to S44r, and the digit appended to the key is one above the index. For
                    // example, a myPort with value 2 takes S33r and stores it under O3.
                    case (int)CalMeasurementType.Open:
                        {
                            // Ports are compared as plain integers here, unlike the two-port cases
                            // below, which compare against CalPort pair members. A value outside 0
                            // to 3 matches no branch, so the case stores nothing and falls to its
                            // break.
                            if ((int)myPort == 0)
                            {
                                // Each one-port branch passes the same key and the same array to
                                // both DataIn and writeStandard, so the two receivers are always
                                // keyed alike for this standard.
                                DataIn("O1", S11r);
								writeStandard("O1", S11r);
							}
                            else if ((int)myPort == 1)
                            {
                                // Port index 1 pairs with S22r and key O2. The key digit always
                                // names the port, counting from one.
                                DataIn("O2", S22r);
								writeStandard("O2", S22r);
							}
                            else if ((int)myPort == 2)
                            {
                                DataIn("O3", S33r);
								writeStandard("O3", S33r);
							}
                            else if ((int)myPort == 3)
                            {
                                DataIn("O4", S44r);
								writeStandard("O4", S44r);
							}

							// The break sits inside the case block. Control leaves the switch and
							// goes on to the error-model check after it.
							break;
                        }
                    #endregion
                    #region Short
                    // Short standard, with the same port mapping as Open and an S prefix: index 0
                    // gives S1 from S11r, and index 3 gives S4 from S44r.
                    case (int)CalMeasurementType.Short:
                        {
                            if ((int)myPort == 0)
                            {
                                // Key S1 here is a text key for the short on port 1. It is
                                // unrelated to the S11r array name apart from the shared letter.
                                DataIn("S1", S11r);
								writeStandard("S1", S11r);
							}
                            else if ((int)myPort == 1)
                            {
                                DataIn("S2", S22r);
								writeStandard("S2", S22r);
							}
                            else if ((int)myPort == 2)
                            {
                                DataIn("S3", S33r);
								writeStandard("S3", S33r);
							}
                            else if ((int)myPort == 3)
                            {
                                DataIn("S4", S44r);
								writeStandard("S4", S44r);
							}

							break;
                        }
                    #endregion
                    #region Sliding Short
                    // Sliding short uses the SS prefix with the same port-to-array mapping, so
                    // port index 1 is stored as SS2 from S22r.
                    case (int)CalMeasurementType.SlidingShort:
                        {
                            if ((int)myPort == 0)
                            {
                                // Index 0 stores S11r as SS1. The shorter key S1 belongs to the
                                // Short case, so the two standards do not share keys.
                                DataIn("SS1", S11r);
								writeStandard("SS1", S11r);
							}
                            else if ((int)myPort == 1)
                            {
                                DataIn("SS2", S22r);
								writeStandard("SS2", S22r);
							}
                            else if ((int)myPort == 2)
                            {
                                DataIn("SS3", S33r);
								writeStandard("SS3", S33r);
							}
                            else if ((int)myPort == 3)
                            {
                                DataIn("SS4", S44r);
								writeStandard("SS4", S44r);
							}
                            break;
                        }
                    #endregion
                    #region Sliding Short Measured
                    // Measured sliding short uses the SSS prefix. In this case only DataIn is
                    // called; nothing is handed to writeStandard for these keys.
                    case (int)CalMeasurementType.MSlidingShort:
                        {
                            // Index 0 gives SSS1 from S11r; indices 1 to 3 follow with S22r, S33r
                            // and S44r.
                            if ((int)myPort == 0)
                                DataIn("SSS1", S11r);
                            else if ((int)myPort == 1)
                                DataIn("SSS2", S22r);
                            else if ((int)myPort == 2)
                                DataIn("SSS3", S33r);
                            else if ((int)myPort == 3)
                                DataIn("SSS4", S44r);
                            break;
                        }
                    #endregion
                    #region Load
                    // Load uses the keys L1 to L4. The SecondLoad case further down passes the
                    // very same keys with the same arrays.
                    case (int)CalMeasurementType.Load:
                        {
                            if ((int)myPort == 0)
                            {
                                // Index 0 stores S11r as L1. THRU2 uses longer keys such as L11
                                // and L1311, so those do not collide with these.
                                DataIn("L1", S11r);
								writeStandard("L1", S11r);
							}
                            else if ((int)myPort == 1)
                            {
                                DataIn("L2", S22r);
								writeStandard("L2", S22r);
							}
                            else if ((int)myPort == 2)
                            {
                                DataIn("L3", S33r);
								writeStandard("L3", S33r);
							}
                            else if ((int)myPort == 3)
                            {
                                DataIn("L4", S44r);
								writeStandard("L4", S44r);
							}

							break;
                        }
                    #endregion
                    #region Match
                    // Matched uses the keys LL1 to LL4, which SecondMatched also passes. The
                    // two-port LL11-style keys of THRU3 are different strings and do not collide
                    // with these.
                    case (int)CalMeasurementType.Matched:
                        {
                            if ((int)myPort == 0)
                            {
                                // Index 0 gives LL1 from S11r.
                                DataIn("LL1", S11r);
								writeStandard("LL1", S11r);
							}
                            else if ((int)myPort == 1)
                            {
                                DataIn("LL2", S22r);
								writeStandard("LL2", S22r);
							}
                            else if ((int)myPort == 2)
                            {
                                DataIn("LL3", S33r);
								writeStandard("LL3", S33r);
							}
                            else if ((int)myPort == 3)
                            {
                                DataIn("LL4", S44r);
								writeStandard("LL4", S44r);
							}

							break;
                        }
                    #endregion
                    #region Match 2
                    // Second matched standard, with the LLL prefix and the same one-port mapping.
                    // Index 0 yields LLL1 from S11r, and index 3 yields LLL4 from S44r.
                    case (int)CalMeasurementType.Matched2:
                        {
                            if ((int)myPort == 0)
                            {
                                // LLL1 is distinct from the two-port LLL11 keys that THRU4 writes
                                // for the 1-2 pair.
                                DataIn("LLL1", S11r);
								writeStandard("LLL1", S11r);
							}
                            else if ((int)myPort == 1)
                            {
                                DataIn("LLL2", S22r);
								writeStandard("LLL2", S22r);
							}
                            else if ((int)myPort == 2)
                            {
                                DataIn("LLL3", S33r);
								writeStandard("LLL3", S33r);
							}
                            else if ((int)myPort == 3)
                            {
                                DataIn("LLL4", S44r);
								writeStandard("LLL4", S44r);
							}

							break;
                        }
                    #endregion
                    #region True Thru
                    // True thru. This case first registers the pair through addThru and
                    // addPortMethod, then stores the pair's four arrays, and finally clears the
                    // true-thru flags. The two registration calls run for every myPort value,
                    // including one that matches no branch below.
                    case (int)CalMeasurementType.ThruTrue:
                        {
                            // addThru receives the raw pair value from myPort. It runs before any
                            // DataIn call, so a failure inside it means nothing from this case is
                            // stored.
                            addThru(myPort);
                            // The method recorded for this pair is MTCalMethod.TrueThru. The
                            // TRUETHRU case further down records AddShortAddOpenAvgThru instead,
                            // so these two similarly named cases register different methods.
                            addPortMethod(myPort, MTCalMethod.TrueThru);

							// For the 1-2 pair, the key digits are the S-parameter indices. The
							// same four keys T11 to T22 are also passed by ASSURTHRU, TRUETHRU and
							// THRU1 for this pair.
							if ((int)myPort == (int)CalPort.ET12)
                            {
                                // T11, T12, T21, and T22 are a set
                                DataIn("T11", S11r);
                                // Transmission S12r goes under T12, and S21r on the next line goes
                                // under T21, so each key's digits always match its source array.
                                DataIn("T12", S12r);
                                DataIn("T21", S21r);
                                DataIn("T22", S22r);

								writeStandard("T11", S11r);
								writeStandard("T12", S12r);
								writeStandard("T21", S21r);
								writeStandard("T22", S22r);

								// UseTrueThru is one flag for the whole object. After this line it
								// reflects only the most recent ThruTrue or ASSURTHRU call,
								// whatever the pair. The per-pair value is kept in myTrueThru on
								// the next line.
								UseTrueThru = false;
                                // myTrueThru is indexed by the CalPort pair. ThruTrue sets the
                                // entry to false and ASSURTHRU sets it to true, so whichever of
                                // the two ran last for a pair decides its stored value.
                                myTrueThru[CalPort.ET12] = false;

                            }

                            else if ((int)myPort == (int)CalPort.ET31)
                            {
                                //T1311, T13, T31, T1333,

                                DataIn("T1311", S11r);
                                // Pairs other than 1-2 put both port numbers into the reflection
                                // keys. T1311 is port 1's reflection S11r and T1333 is port 3's
                                // reflection S33r, both taken with the 1-3 thru connected. T13 and
                                // T31 carry the transmissions.
                                DataIn("T13", S13r);
                                DataIn("T31", S31r);
                                DataIn("T1333", S33r);

								writeStandard("T1311", S11r);
								writeStandard("T13", S13r);
								writeStandard("T31", S31r);
								writeStandard("T1333", S33r);
								// The flags are cleared only after all eight calls for the pair
								// return. If DataIn or writeStandard throws, both flags keep their
								// earlier values and the catch rethrows.
								UseTrueThru = false;
                                myTrueThru[CalPort.ET31] = false;
                            }
                            else if ((int)myPort == (int)CalPort.ET41)
                            {
                                // T1411, T14, T41, T1444,
                                DataIn("T1411", S11r);
                                // 1-4 pair: the keys T1411, T14, T41 and T1444 come from S11r,
                                // S14r, S41r and S44r, following the same pattern as 1-3.
                                DataIn("T14", S14r);
                                DataIn("T41", S41r);
                                DataIn("T1444", S44r);

								writeStandard("T1411", S11r);
								writeStandard("T14", S14r);
								writeStandard("T41", S41r);
								writeStandard("T1444", S44r);
								UseTrueThru = false;
                                // Only the ET41 entry changes; entries for the other pairs keep
                                // whatever earlier calls set.
                                myTrueThru[CalPort.ET41] = false;

                            }
                            else if ((int)myPort == (int)CalPort.ET23)
                            {
                                //T2322, T23, T32, T2333,

                                DataIn("T2322", S22r);
                                // 2-3 pair: port 2's reflection S22r becomes T2322, port 3's S33r
                                // becomes T2333, and T23 and T32 hold the transmissions.
                                DataIn("T23", S23r);
                                DataIn("T32", S32r);
                                DataIn("T2333", S33r);

								writeStandard("T2322", S22r);
								writeStandard("T23", S23r);
								writeStandard("T32", S32r);
								writeStandard("T2333", S33r);
								UseTrueThru = false;
                                // Cleared for ET23 only, after the pair's data has been passed on.
                                myTrueThru[CalPort.ET23] = false;

                            }
                            else if ((int)myPort == (int)CalPort.ET42)
                            {
                                //T2422, T24, T42, T2444,

                                DataIn("T2422", S22r);
                                // 2-4 pair: T24 comes from S24r and T42 from S42r; the reflections
                                // are stored as T2422 and T2444.
                                DataIn("T24", S24r);
                                DataIn("T42", S42r);
                                DataIn("T2444", S44r);
								writeStandard("T2422", S22r);
                                writeStandard("T24", S24r);
                                writeStandard("T42", S42r);
                                writeStandard("T2444", S44r);

                                UseTrueThru = false;
                                // ET42 entry cleared; UseTrueThru on the line above now reflects
                                // this pair.
                                myTrueThru[CalPort.ET42] = false;

                            }
                            else if ((int)myPort == (int)CalPort.ET43)
                            {
                                //T3433, T34, T43, T3444
                                DataIn("T3433", S33r);
                                // 3-4 pair, the last pair branch: T3433 and T3444 carry S33r and
                                // S44r, and T34 and T43 carry the transmissions.
                                DataIn("T34", S34r);
                                DataIn("T43", S43r);
                                DataIn("T3444", S44r);
								
								writeStandard("T3433", S33r);
                                writeStandard("T34", S34r);
                                writeStandard("T43", S43r);
                                writeStandard("T3444", S44r);

                                UseTrueThru = false;
                                // Cleared for ET43 once its eight calls are done.
                                myTrueThru[CalPort.ET43] = false;

                            }

							// Reached for every pair. When myPort matched none of them, addThru
							// and addPortMethod have still run, but no data was stored and no flag
							// was touched.
							break;
                        }
                    #endregion
                    #region ASSURREFLECT (Add Short)
                    // Both branches run the same four calls, so for any port value the keys are
                    // ASSUR11, ASSUR12, ASSUR21 and ASSUR22, taken from S11r, S12r, S21r and S22r.
                    // This case leaves the true-thru flags and the port methods as they are.
                    case (int)CalMeasurementType.ASSURREFLECT:
                        {
                            if ((int)myPort == (int)CalPort.ET12)
                            {
                                // The key digits mirror the S-parameter indices of the 1-2
                                // quartet. No pair-specific arrays such as S13r are read here.
                                DataIn("ASSUR11", S11r);
                                DataIn("ASSUR12", S12r);
                                DataIn("ASSUR21", S21r);
                                DataIn("ASSUR22", S22r);

								writeStandard("ASSUR11", S11r);
								writeStandard("ASSUR12", S12r);
								writeStandard("ASSUR21", S21r);
								writeStandard("ASSUR22", S22r);
							}
                            else
                            {
                                DataIn("ASSUR11", S11r);
                                DataIn("ASSUR12", S12r);
                                DataIn("ASSUR21", S21r);
                                DataIn("ASSUR22", S22r);
								writeStandard("ASSUR11", S11r);
								writeStandard("ASSUR12", S12r);
								writeStandard("ASSUR21", S21r);
								writeStandard("ASSUR22", S22r);
							}

							break;
                        }
                    #endregion
                    #region ASSURTHRU (Add Match)
                    // Stores under exactly the keys ThruTrue uses for each pair, but sets the
                    // flags to true instead of false, and calls neither addThru nor addPortMethod.
                    // Running ASSURTHRU after ThruTrue on the same pair passes new data under
                    // those keys and flips the pair's flag back to true.
                    case (int)CalMeasurementType.ASSURTHRU:
                        {
                            if ((int)myPort == (int)CalPort.ET12)
                            {
                                // The 1-2 keys are T11 to T22 from S11r, S12r, S21r and S22r,
                                // identical to ThruTrue's 1-2 branch.
                                DataIn("T11", S11r);
                                DataIn("T12", S12r);
                                DataIn("T21", S21r);
                                DataIn("T22", S22r);

								writeStandard("T11", S11r);
								writeStandard("T12", S12r);
								writeStandard("T21", S21r);
								writeStandard("T22", S22r);
								// Set only after the pair's eight calls. A pair value that matches
								// no branch leaves both flags unchanged.
								UseTrueThru = true;
                                myTrueThru[CalPort.ET12] = true;
                            }
                            else if ((int)myPort == (int)CalPort.ET31)
                            {

                                // Same 1-3 key set as in ThruTrue: T1311, T13, T31 and T1333.
                                DataIn("T1311", S11r);
                                DataIn("T13", S13r);
                                DataIn("T31", S31r);
                                DataIn("T1333", S33r);

								writeStandard("T1311", S11r);
								writeStandard("T13", S13r);
								writeStandard("T31", S31r);
								writeStandard("T1333", S33r);

								UseTrueThru = true;
                                myTrueThru[CalPort.ET31] = true;
                            }

                            else if ((int)myPort == (int)CalPort.ET41)
                            {
                                // 1-4 pair: T1411 and T1444 are the reflections S11r and S44r, and
                                // T14 and T41 are the transmissions.
                                DataIn("T1411", S11r);
                                DataIn("T14", S14r);
                                DataIn("T41", S41r);
                                DataIn("T1444", S44r);

								writeStandard("T1411", S11r);
								writeStandard("T14", S14r);
								writeStandard("T41", S41r);
								writeStandard("T1444", S44r);

								UseTrueThru = true;
                                myTrueThru[CalPort.ET41] = true;
                            }
                            else if ((int)myPort == (int)CalPort.ET23)
                            {

                                // 2-3 pair under ASSURTHRU: the reflections S22r and S33r are
                                // stored as T2322 and T2333.
                                DataIn("T2322", S22r);
                                DataIn("T23", S23r);
                                DataIn("T32", S32r);
                                DataIn("T2333", S33r);

								writeStandard("T2322", S22r);
								writeStandard("T23", S23r);
								writeStandard("T32", S32r);
								writeStandard("T2333", S33r);

								UseTrueThru = true;
                                myTrueThru[CalPort.ET23] = true;
                            }
                            else if ((int)myPort == (int)CalPort.ET42)
                            {
                                // 2-4 pair: T2422, T24, T42 and T2444 from S22r, S24r, S42r and
                                // S44r.
                                DataIn("T2422", S22r);
                                DataIn("T24", S24r);
                                DataIn("T42", S42r);
                                DataIn("T2444", S44r);

								writeStandard("T2422", S22r);
								writeStandard("T24", S24r);
								writeStandard("T42", S42r);
								writeStandard("T2444", S44r);

								UseTrueThru = true;
                                myTrueThru[CalPort.ET42] = true;
                            }
                            else if ((int)myPort == (int)CalPort.ET43)
                            {
                                // 3-4 pair: the same four keys as ThruTrue's 3-4 branch, after
                                // which the ET43 flag is set to true.
                                DataIn("T3433", S33r);
                                DataIn("T34", S34r);
                                DataIn("T43", S43r);
                                DataIn("T3444", S44r);
								writeStandard("T3433", S33r);
								writeStandard("T34", S34r);
								writeStandard("T43", S43r);
								writeStandard("T3444", S44r);

								UseTrueThru = true;
                                myTrueThru[CalPort.ET43] = true;
                            }

							break;
                        }
                    #endregion
                    #region Line 1
                    // Line standard. The 1-2 pair gets numbered keys TL11 to TL22, but the other
                    // five pairs all share the generic keys TLxx, TLxy, TLyx and TLyy. The pair
                    // measured last is therefore the one that most recently passed data under
                    // those shared keys.
                    case (int)CalMeasurementType.Line1:
                        {
                            if ((int)myPort == (int)CalPort.ET12)
                            {
                                // Numbered keys for the 1-2 pair: TL11 from S11r, TL12 from S12r,
                                // TL21 from S21r and TL22 from S22r.
                                DataIn("TL11", S11r);
                                DataIn("TL12", S12r);
                                DataIn("TL21", S21r);
                                DataIn("TL22", S22r);
                                writeStandard("TL11", S11r);
                                writeStandard("TL12", S12r);
                                writeStandard("TL21", S21r);
                                writeStandard("TL22", S22r);
                            }
                            else if ((int)myPort == (int)CalPort.ET31)
                            {
                                // x stands for the lower port of the pair and y for the higher
                                // one. For ET31, TLxx is S11r, TLxy is S13r, TLyx is S31r and TLyy
                                // is S33r.
                                DataIn("TLxx", S11r);
                                DataIn("TLxy", S13r);
                                DataIn("TLyx", S31r);
                                DataIn("TLyy", S33r);
                                writeStandard("TLxx", S11r);
                                writeStandard("TLxy", S13r);
                                writeStandard("TLyx", S31r);
                                writeStandard("TLyy", S33r);
                            }
                            else if ((int)myPort == (int)CalPort.ET41)
                            {
                                // For ET41 the higher port is 4, so TLxy takes S14r and TLyy takes
                                // S44r.
                                DataIn("TLxx", S11r);
                                DataIn("TLxy", S14r);
                                DataIn("TLyx", S41r);
                                DataIn("TLyy", S44r);
                                writeStandard("TLxx", S11r);
                                writeStandard("TLxy", S14r);
                                writeStandard("TLyx", S41r);
                                writeStandard("TLyy", S44r);
                            }
                            else if ((int)myPort == (int)CalPort.ET23)
                            {
                                // For ET23 the lower port is 2, so TLxx takes S22r and TLyy takes
                                // S33r.
                                DataIn("TLxx", S22r);
                                DataIn("TLxy", S23r);
                                DataIn("TLyx", S32r);
                                DataIn("TLyy", S33r);
                                writeStandard("TLxx", S22r);
                                writeStandard("TLxy", S23r);
                                writeStandard("TLyx", S32r);
                                writeStandard("TLyy", S33r);
                            }
                            else if ((int)myPort == (int)CalPort.ET42)
                            {
                                // ET42: TLxx from S22r, TLxy from S24r, TLyx from S42r and TLyy
                                // from S44r.
                                DataIn("TLxx", S22r);
                                DataIn("TLxy", S24r);
                                DataIn("TLyx", S42r);
                                DataIn("TLyy", S44r);
                                writeStandard("TLxx", S22r);
                                writeStandard("TLxy", S24r);
                                writeStandard("TLyx", S42r);
                                writeStandard("TLyy", S44r);
                            }
                            else if ((int)myPort == (int)CalPort.ET43)
                            {
                                // For ET43 the pair is 3-4: TLxy is S34r and TLyx is S43r.
                                DataIn("TLxx", S33r);
                                DataIn("TLxy", S34r);
                                DataIn("TLyx", S43r);
                                DataIn("TLyy", S44r);
                                writeStandard("TLxx", S33r);
                                writeStandard("TLxy", S34r);
                                writeStandard("TLyx", S43r);
                                writeStandard("TLyy", S44r);
                            }

                            break;
                        }
                    #endregion
                    #region Line 2
                    // Second line standard. It has the same structure as Line1 with TLL in place
                    // of TL: numbered keys for 1-2, and shared xx/xy/yx/yy keys for the other
                    // pairs.
                    case (int)CalMeasurementType.Line2:
                        {
                            if ((int)myPort == (int)CalPort.ET12)
                            {
                                // The 1-2 keys TLL11 to TLL22 take S11r, S12r, S21r and S22r in
                                // index order.
                                DataIn("TLL11", S11r);
                                DataIn("TLL12", S12r);
                                DataIn("TLL21", S21r);
                                DataIn("TLL22", S22r);
                                writeStandard("TLL11", S11r);
                                writeStandard("TLL12", S12r);
                                writeStandard("TLL21", S21r);
                                writeStandard("TLL22", S22r);
                            }
                            else if ((int)myPort == (int)CalPort.ET31)
                            {
                                // ET31 maps TLLxx to S11r through TLLyy to S33r, with the lower
                                // port as x.
                                DataIn("TLLxx", S11r);
                                DataIn("TLLxy", S13r);
                                DataIn("TLLyx", S31r);
                                DataIn("TLLyy", S33r);
                                writeStandard("TLLxx", S11r);
                                writeStandard("TLLxy", S13r);
                                writeStandard("TLLyx", S31r);
                                writeStandard("TLLyy", S33r);
                            }
                            else if ((int)myPort == (int)CalPort.ET41)
                            {
                                DataIn("TLLxx", S11r);
                                DataIn("TLLxy", S14r);
                                DataIn("TLLyx", S41r);
                                DataIn("TLLyy", S44r);
                                writeStandard("TLLxx", S11r);
                                writeStandard("TLLxy", S14r);
                                writeStandard("TLLyx", S41r);
                                writeStandard("TLLyy", S44r);
                            }
                            else if ((int)myPort == (int)CalPort.ET23)
                            {
                                DataIn("TLLxx", S22r);
                                DataIn("TLLxy", S23r);
                                DataIn("TLLyx", S32r);
                                DataIn("TLLyy", S33r);
                                writeStandard("TLLxx", S22r);
                                writeStandard("TLLxy", S23r);
                                writeStandard("TLLyx", S32r);
                                writeStandard("TLLyy", S33r);
                            }
                            else if ((int)myPort == (int)CalPort.ET42)
                            {
                                // ET42: TLLxx from S22r and TLLyy from S44r; the transmissions are
                                // S24r and S42r.
                                DataIn("TLLxx", S22r);
                                DataIn("TLLxy", S24r);
                                DataIn("TLLyx", S42r);
                                DataIn("TLLyy", S44r);
                                writeStandard("TLLxx", S22r);
                                writeStandard("TLLxy", S24r);
                                writeStandard("TLLyx", S42r);
                                writeStandard("TLLyy", S44r);
                            }
                            else if ((int)myPort == (int)CalPort.ET43)
                            {
                                DataIn("TLLxx", S33r);
                                DataIn("TLLxy", S34r);
                                DataIn("TLLyx", S43r);
                                DataIn("TLLyy", S44r);
                                writeStandard("TLLxx", S33r);
                                writeStandard("TLLxy", S34r);
                                writeStandard("TLLyx", S43r);
                                writeStandard("TLLyy", S44r);
                            }

                            break;
                        }
                    #endregion
                    #region Line 3
                    // Third line standard, with the TLLL prefix and the same split between
                    // numbered 1-2 keys and shared keys for the other pairs.
                    case (int)CalMeasurementType.Line3:
                        {
                            if ((int)myPort == (int)CalPort.ET12)
                            {
                                // The 1-2 keys TLLL11 to TLLL22 follow the S-parameter indices.
                                DataIn("TLLL11", S11r);
                                DataIn("TLLL12", S12r);
                                DataIn("TLLL21", S21r);
                                DataIn("TLLL22", S22r);
                                writeStandard("TLLL11", S11r);
                                writeStandard("TLLL12", S12r);
                                writeStandard("TLLL21", S21r);
                                writeStandard("TLLL22", S22r);
                            }
                            else if ((int)myPort == (int)CalPort.ET31)
                            {
                                DataIn("TLLLxx", S11r);
                                DataIn("TLLLxy", S13r);
                                DataIn("TLLLyx", S31r);
                                DataIn("TLLLyy", S33r);
                                writeStandard("TLLLxx", S11r);
                                writeStandard("TLLLxy", S13r);
                                writeStandard("TLLLyx", S31r);
                                writeStandard("TLLLyy", S33r);
                            }
                            else if ((int)myPort == (int)CalPort.ET41)
                            {
                                DataIn("TLLLxx", S11r);
                                DataIn("TLLLxy", S14r);
                                DataIn("TLLLyx", S41r);
                                DataIn("TLLLyy", S44r);
                                writeStandard("TLLLxx", S11r);
                                writeStandard("TLLLxy", S14r);
                                writeStandard("TLLLyx", S41r);
                                writeStandard("TLLLyy", S44r);
                            }
                            else if ((int)myPort == (int)CalPort.ET23)
                            {
                                // ET23: TLLLxx from S22r, TLLLxy from S23r, TLLLyx from S32r and
                                // TLLLyy from S33r.
                                DataIn("TLLLxx", S22r);
                                DataIn("TLLLxy", S23r);
                                DataIn("TLLLyx", S32r);
                                DataIn("TLLLyy", S33r);
                                writeStandard("TLLLxx", S22r);
                                writeStandard("TLLLxy", S23r);
                                writeStandard("TLLLyx", S32r);
                                writeStandard("TLLLyy", S33r);
                            }
                            else if ((int)myPort == (int)CalPort.ET42)
                            {
                                DataIn("TLLLxx", S22r);
                                DataIn("TLLLxy", S24r);
                                DataIn("TLLLyx", S42r);
                                DataIn("TLLLyy", S44r);
                                writeStandard("TLLLxx", S22r);
                                writeStandard("TLLLxy", S24r);
                                writeStandard("TLLLyx", S42r);
                                writeStandard("TLLLyy", S44r);
                            }
                            else if ((int)myPort == (int)CalPort.ET43)
                            {
                                DataIn("TLLLxx", S33r);
                                DataIn("TLLLxy", S34r);
                                DataIn("TLLLyx", S43r);
                                DataIn("TLLLyy", S44r);
                                writeStandard("TLLLxx", S33r);
                                writeStandard("TLLLxy", S34r);
                                writeStandard("TLLLyx", S43r);
                                writeStandard("TLLLyy", S44r);
                            }

                            break;
                        }
                    #endregion
                    #region TRUETHRU (Add Thru)
                    // Thru that also collects reciprocal-orthogonal data. It registers the pair
                    // and the method AddShortAddOpenAvgThru first and stores the measured four
                    // arrays. It then overwrites some S members with buffers from
                    // channelAccessPoint.RecipOrthoData and stores those under further keys.
                    case (int)CalMeasurementType.TRUETHRU:
                        { // True Thru;
                            // add a thru
                            addThru(myPort);
                            // Runs for every myPort value, before the pair is tested, so even
                            // ET43, which stores nothing below, still gets this method recorded.
                            addPortMethod(myPort, MTCalMethod.AddShortAddOpenAvgThru);

                            if ((int)myPort == (int)CalPort.ET12)
                            {
                                // The measured arrays must be passed on before the reassignments
                                // below, because after them S11r and S22r no longer refer to the
                                // thru measurement.
                                DataIn("T11", S11r);
                                DataIn("T12", S12r);
                                DataIn("T21", S21r);
                                DataIn("T22", S22r);
								writeStandard("T11", S11r);
								writeStandard("T12", S12r);
								writeStandard("T21", S21r);
								writeStandard("T22", S22r);

								// Recip ortho 1 places data into position 1
								S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                                // Assigning to S11r and S22r changes the members themselves. For
                                // the rest of this call, including PerformReflResponseCal, and
                                // afterwards until something assigns them again, these members
                                // refer to the RecipOrthoData buffers rather than to the measured
                                // data.
                                S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;

                                // For the 1-2 pair, the Forward buffer is keyed A1B1 and the
                                // Reverse buffer A2B2, with no pair prefix. Only the Forward and
                                // Reverse tables are read for this pair.
                                DataIn("A1B1", S11r);
                                DataIn("A2B2", S22r);
								writeStandard("A1B1", S11r);
								writeStandard("A2B2", S22r);

								// Upgrades the overall method: if it was AddShortAddOpenThru, it
								// becomes AddShortAddOpenAvgThru. Any other current value,
								// Topshelf included, is left as it was.
								if (calMethod == MTCalMethod.AddShortAddOpenThru)
                                    calMethod = MTCalMethod.AddShortAddOpenAvgThru;
                            }
                            else if ((int)myPort == (int)CalPort.ET31)
                            {

                                // 1-3 pair: the measured thru is stored first under the same T
                                // keys as ThruTrue, for the same ordering reason as in the 1-2
                                // branch.
                                DataIn("T1311", S11r);
                                DataIn("T13", S13r);
                                DataIn("T31", S31r);
                                DataIn("T1333", S33r);
								writeStandard("T1311", S11r);
								writeStandard("T13", S13r);
								writeStandard("T31", S31r);
								writeStandard("T1333", S33r);


								// Recip ortho 1 places data into position 1
								S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                                // Forward goes into S11r and Reverse into S33r, the pair's two
                                // reflection members.
                                S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;

                                // Other pairs prefix the key with the pair, T13 here, and use port
                                // numbers for the A and B digits: T13A1B1 for port 1 and T13A3B3
                                // for port 3.
                                DataIn("T13A1B1", S11r);
                                DataIn("T13A3B3", S33r);
								writeStandard("T13A1B1", S11r);
								writeStandard("T13A3B3", S33r);


								// recip ortho 2 places data into positions 2, 3, 4, and 5 in this order S21, S23, S32, S33
								S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                                // Four more table entries are loaded into the pair's four members
                                // in quartet order: Fwds21 in S11r, Refl23 in S13r, Fwds32 in S31r
                                // and Fwds33 in S33r. This overwrites the Forward and Reverse
                                // buffers held a moment ago, which is why those were passed on
                                // first.
                                S13r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                                S31r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                                S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                                // These R keys mirror the T keys of the thru step: R1311, R13, R31
                                // and R1333.
                                DataIn("R1311", S11r);
                                DataIn("R13", S13r);
                                DataIn("R31", S31r);
                                DataIn("R1333", S33r);

								writeStandard("R1311", S11r);
								writeStandard("R13", S13r);
								writeStandard("R31", S31r);
								writeStandard("R1333", S33r);

								// The same upgrade as for 1-2. Each branch that stores data
								// repeats it, and the ET43 branch never reaches it.
								if (calMethod == MTCalMethod.AddShortAddOpenThru)
                                    calMethod = MTCalMethod.AddShortAddOpenAvgThru;

                            }
                            else if ((int)myPort == (int)CalPort.ET41)
                            {
                                // The 1-4 pair follows the 1-3 pattern with port 4: first the T
                                // keys, then T14A1B1 and T14A4B4, then the R14 set.
                                DataIn("T1411", S11r);
                                DataIn("T14", S14r);
                                DataIn("T41", S41r);
                                DataIn("T1444", S44r);

								writeStandard("T1411", S11r);
								writeStandard("T14", S14r);
								writeStandard("T41", S41r);
								writeStandard("T1444", S44r);

								// Recip ortho 1 places data into position 1
								S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                                // The Reverse buffer goes into S44r, the second port's reflection
                                // member for this pair.
                                S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;

                                DataIn("T14A1B1", S11r);
                                DataIn("T14A4B4", S44r);

								writeStandard("T14A1B1", S11r);
								writeStandard("T14A4B4", S44r);

								// recip ortho 2 places data into positions 2, 3, 4, and 5
								S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                                // Refl23 lands in S14r, the pair's forward-transmission member,
                                // matching its position in the quartet.
                                S14r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                                S41r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                                S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                                DataIn("R1411", S11r);
                                DataIn("R14", S14r);
                                DataIn("R41", S41r);
                                DataIn("R1444", S44r);

								writeStandard("R1411", S11r);
								writeStandard("R14", S14r);
								writeStandard("R41", S41r);
								writeStandard("R1444", S44r);

								if (calMethod == MTCalMethod.AddShortAddOpenThru)
                                    calMethod = MTCalMethod.AddShortAddOpenAvgThru;

                            }
                            else if ((int)myPort == (int)CalPort.ET23)
                            {

                                // 2-3 pair: the measured S22r, S23r, S32r and S33r are stored
                                // before S22r and S33r are replaced.
                                DataIn("T2322", S22r);
                                DataIn("T23", S23r);
                                DataIn("T32", S32r);
                                DataIn("T2333", S33r);
								writeStandard("T2322", S22r);
								writeStandard("T23", S23r);
								writeStandard("T32", S32r);
								writeStandard("T2333", S33r);


								// Recip ortho 1 places data into position 1
								S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                                // Forward replaces S22r and Reverse replaces S33r; the
                                // transmission members keep the measured data until the next
                                // stage.
                                S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;

                                DataIn("T23A2B2", S22r);
                                DataIn("T23A3B3", S33r);
                                writeStandard("T23A2B2", S22r);
                                writeStandard("T23A3B3", S33r);


								// recip ortho 2 places data into positions 2, 3, 4, and 5 in this order S21, S23, S32, S33
								S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                                // Refl23 goes into S23r here. The table-to-member mapping follows
                                // position in the quartet, not the digits in the enum names.
                                S23r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                                S32r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                                S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                                DataIn("R2322", S22r);
                                DataIn("R23", S23r);
                                DataIn("R32", S32r);
                                DataIn("R2333", S33r);
								writeStandard("R2322", S22r);
								writeStandard("R23", S23r);
								writeStandard("R32", S32r);
								writeStandard("R2333", S33r);

								if (calMethod == MTCalMethod.AddShortAddOpenThru)
                                    calMethod = MTCalMethod.AddShortAddOpenAvgThru;

                            }
                            else if ((int)myPort == (int)CalPort.ET42)
                            {
                                // 2-4 pair, with the same three-stage sequence: T keys, then
                                // T24A2B2 and T24A4B4, then the R24 set.
                                DataIn("T2422", S22r);
                                DataIn("T24", S24r);
                                DataIn("T42", S42r);
                                DataIn("T2444", S44r);

								writeStandard("T2422", S22r);
								writeStandard("T24", S24r);
								writeStandard("T42", S42r);
								writeStandard("T2444", S44r);

								// Recip ortho 1 places data into position 1
								S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                                // S44r now holds the Reverse buffer, which is stored as T24A4B4
                                // just below.
                                S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;

                                DataIn("T24A2B2", S22r);
                                DataIn("T24A4B4", S44r);

								writeStandard("T24A2B2", S22r);
								writeStandard("T24A4B4", S44r);

								// recip ortho 2 places data into positions 2, 3, 4, and 5
								S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                                // Second-stage entries fill S22r, S24r, S42r and S44r in quartet
                                // order before the R24 keys are stored.
                                S24r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                                S42r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                                S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                                DataIn("R2422", S22r);
                                DataIn("R24", S24r);
                                DataIn("R42", S42r);
                                DataIn("R2444", S44r);
								writeStandard("R2422", S22r);
								writeStandard("R24", S24r);
								writeStandard("R42", S42r);
								writeStandard("R2444", S44r);

								// Same calMethod upgrade as in the other pairs.
								if (calMethod == MTCalMethod.AddShortAddOpenThru)
                                    calMethod = MTCalMethod.AddShortAddOpenAvgThru;

                            }
                            else if ((int)myPort == (int)CalPort.ET43)
                            {
                                // For ET43 the case exits with nothing stored and calMethod
                                // unchanged, although addThru and addPortMethod at the top of the
                                // case have already run for this pair.
                                break;
                            }

							break;
                        }
                    #endregion
                    #region Isolation
                    // Isolation, with no block braces, unlike most cases. Each pair stores its two
                    // transmission arrays under X keys whose digits match the S-parameter indices,
                    // with the backward one first. For ET31, that is X31 from S31r, then X13 from
                    // S13r.
                    case (int)CalMeasurementType.ISOLATION:
						// Only this pair's branch also calls writeStandard; the other five pass
						// their isolation data to DataIn alone.
						if ((int)myPort == (int)CalPort.ET12)
                        {// cal data for Isolation S12
                            DataIn("X21", S21r);
                            DataIn("X12", S12r);

							writeStandard("X21", S21r);
							writeStandard("X12", S12r);
						}
						else if ((int)myPort == (int)CalPort.ET31)
                        {// cal data for Isolation S13
                            // X31 from S31r and X13 from S13r.
                            DataIn("X31", S31r);
                            DataIn("X13", S13r);
						}
						else if ((int)myPort == (int)CalPort.ET41)
                        {// cal data for Isolation S14
                            // X41 from S41r, then X14 from S14r.
                            DataIn("X41", S41r);
                            DataIn("X14", S14r);
						}
						else if ((int)myPort == (int)CalPort.ET23)
                        {// cal data for Isolation S23
                            // 2-3 pair: X32 from S32r, then X23 from S23r.
                            DataIn("X32", S32r);
                            DataIn("X23", S23r);
						}
						else if ((int)myPort == (int)CalPort.ET42)
                        {// cal data for Isolation S24
                            DataIn("X42", S42r);
                            DataIn("X24", S24r);
						}
						else if ((int)myPort == (int)CalPort.ET43)
                        {// cal data for Isolation S34
                            DataIn("X43", S43r);
                            DataIn("X34", S34r);
						}

						// Pairs that match no branch store nothing for isolation and reach this
						// break directly.
						break;
                    #endregion
                    #region Open1 (Add Load)
                    // The port index 0 to 3 picks S11r to S44r as in the one-port cases. The key
                    // is L, the port number, S and the standard number, so ASSUROPEN1 on index 1
                    // stores L2S1.
                    case (int)CalMeasurementType.ASSUROPEN1:
                        {
                            if ((int)myPort == 0)
                            {
                                // Index 0 stores S11r as L1S1 and passes it to writeStandard as
                                // well.
                                DataIn("L1S1", S11r);
								writeStandard("L1S1", S11r);
							}
                            else if ((int)myPort == 1)
                            {
                                DataIn("L2S1", S22r);
								writeStandard("L2S1", S22r);
							}
                            else if ((int)myPort == 2)
                            {
                                // For indices 2 and 3 only DataIn is called; no writeStandard call
                                // follows.
                                DataIn("L3S1", S33r);
                            }
                            else if ((int)myPort == 3)
                            {
                                DataIn("L4S1", S44r);
                            }
                            break;
                        }
                    #endregion
                    #region Open2
                    // ASSUROPEN2 uses the keys L1S2 to L4S2, where the final digit names the
                    // standard; index 0 stores S11r as L1S2.
                    case (int)CalMeasurementType.ASSUROPEN2:
                        {
                            if ((int)myPort == 0)
                            {
                                DataIn("L1S2", S11r);
								writeStandard("L1S2", S11r);
							}
                            else if ((int)myPort == 1)
                            {
                                DataIn("L2S2", S22r);
								writeStandard("L2S2", S22r);
							}
                            else if ((int)myPort == 2)
                            {
                                DataIn("L3S2", S33r);
                            }
                            else if ((int)myPort == 3)
                            {
                                DataIn("L4S2", S44r);
                            }

                            break;
                        }
                    #endregion
                    #region Open3
                    // ASSUROPEN3: the keys end in S3, for example L3S3 from S33r at index 2.
                    case (int)CalMeasurementType.ASSUROPEN3:
                        {
                            if ((int)myPort == 0)
                            {
                                DataIn("L1S3", S11r);
								writeStandard("L1S3", S11r);
							}
                            else if ((int)myPort == 1)
                            {
                                DataIn("L2S3", S22r);
								writeStandard("L2S3", S22r);
							}
                            else if ((int)myPort == 2)
                            {
                                DataIn("L3S3", S33r);
                            }
                            else if ((int)myPort == 3)
                            {
                                DataIn("L4S3", S44r);
                            }

							break;
                        }
                    #endregion
                    #region Open4
                    // ASSUROPEN4: the keys L1S4 to L4S4, with the same port mapping and
                    // writeStandard only for indices 0 and 1.
                    case (int)CalMeasurementType.ASSUROPEN4:
                        {
                            if ((int)myPort == 0)
                            {
                                DataIn("L1S4", S11r);
								writeStandard("L1S4", S11r);
							}
                            else if ((int)myPort == 1)
                            {
                                DataIn("L2S4", S22r);
								writeStandard("L2S4", S22r);
							}
                            else if ((int)myPort == 2)
                            {
                                DataIn("L3S4", S33r);
                            }
                            else if ((int)myPort == 3)
                            {
                                DataIn("L4S4", S44r);
                            }

							break;
                        }
                    #endregion
                    #region Open5
                    // ASSUROPEN5: index 1 stores S22r as L2S5.
                    case (int)CalMeasurementType.ASSUROPEN5:
                        {
                            if ((int)myPort == 0)
                            {
                                DataIn("L1S5", S11r);
								writeStandard("L1S5", S11r);
							}
                            else if ((int)myPort == 1)
                            {
                                DataIn("L2S5", S22r);
								writeStandard("L2S5", S22r);
							}
                            else if ((int)myPort == 2)
                            {
                                DataIn("L3S5", S33r);
                            }
                            else if ((int)myPort == 3)
                            {
                                DataIn("L4S5", S44r);
                            }

							break;
                        }
                    #endregion
                    #region Open6
                    // ASSUROPEN6: the keys L1S6 to L4S6; index 3 stores S44r as L4S6.
                    case (int)CalMeasurementType.ASSUROPEN6:
                        {
                            if ((int)myPort == 0)
                            {
                                DataIn("L1S6", S11r);
								writeStandard("L1S6", S11r);
							}
                            else if ((int)myPort == 1)
                            {
                                DataIn("L2S6", S22r);
								writeStandard("L2S6", S22r);
							}
                            else if ((int)myPort == 2)
                            {
                                DataIn("L3S6", S33r);
                            }
                            else if ((int)myPort == 3)
                            {
                                DataIn("L4S6", S44r);
                            }

							break;
                        }
                    #endregion
                    #region Thru1
                    // THRU1 has no braces around its body; the trailing break ends it.
                    case (int)CalMeasurementType.THRU1:
                        // THRU1 calls addThru but not addPortMethod, so the pair's port method is
                        // left as it was.
                        addThru(myPort);
                        if ((int)myPort == (int)CalPort.ET12)
                        {
                            // For the 1-2 pair, the measured thru goes under T11 to T22, the same
                            // keys used by ThruTrue, ASSURTHRU and TRUETHRU.
                            DataIn("T11", S11r);
                            DataIn("T12", S12r);
                            DataIn("T21", S21r);
                            DataIn("T22", S22r);

                            writeStandard("T11", S11r);
                            writeStandard("T12", S12r);
                            writeStandard("T21", S21r);
                            writeStandard("T22", S22r);

                            // Recip ortho 1 places data into position 1
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            // Here the Forward and Reverse buffers go to DataIn only; unlike
                            // TRUETHRU, writeStandard is not called for A1B1 and A2B2.
                            DataIn("A1B1", S11r);
                            DataIn("A2B2", S22r);
                        }
                        else if ((int)myPort == (int)CalPort.ET31)
                        {
                            // 1-3 pair: the same three-stage sequence as TRUETHRU's 1-3 branch
                            // (measured T keys, then T13A1B1 and T13A3B3, then the R13 set), but
                            // without the calMethod upgrade.
                            DataIn("T1311", S11r);
                            DataIn("T13", S13r);
                            DataIn("T31", S31r);
                            DataIn("T1333", S33r);

                            writeStandard("T1311", S11r);
                            writeStandard("T13", S13r);
                            writeStandard("T31", S31r);
                            writeStandard("T1333", S33r);

                            // Recip ortho 1 places data into position 1
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            // The pair-prefixed keys match those TRUETHRU passes for 1-3.
                            DataIn("T13A1B1", S11r);
                            DataIn("T13A3B3", S33r);
                            writeStandard("T13A1B1", S11r);
                            writeStandard("T13A3B3", S33r);

                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            // Refl23 goes into S13r, Fwds32 into S31r and Fwds33 into S33r; S11r
                            // already took Fwds21 on the line above.
                            S13r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S31r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("R1311", S11r);
                            DataIn("R13", S13r);
                            DataIn("R31", S31r);
                            DataIn("R1333", S33r);
                            writeStandard("R1311", S11r);
                            writeStandard("R13", S13r);
                            writeStandard("R31", S31r);
                            writeStandard("R1333", S33r);
                        }
						else if ((int)myPort == (int)CalPort.ET41)
						{
                            // 1-4 pair: the measured T14 set, then T14A1B1 and T14A4B4, then the
                            // R14 set.
                            DataIn("T1411", S11r);
                            DataIn("T14", S14r);
                            DataIn("T41", S41r);
                            DataIn("T1444", S44r);

                            writeStandard("T1411", S11r);
                            writeStandard("T14", S14r);
                            writeStandard("T41", S41r);
                            writeStandard("T1444", S44r);

                            // Recip ortho 1 places data into position 1
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            DataIn("T14A1B1", S11r);
                            DataIn("T14A4B4", S44r);
                            writeStandard("T14A1B1", S11r);
                            writeStandard("T14A4B4", S44r);

                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S14r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S41r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("R1411", S11r);
                            DataIn("R14", S14r);
                            DataIn("R41", S41r);
                            DataIn("R1444", S44r);
                            writeStandard("R1411", S11r);
                            writeStandard("R14", S14r);
                            writeStandard("R41", S41r);
                            writeStandard("R1444", S44r);

                        }
						else if ((int)myPort == (int)CalPort.ET23)
                        {
                            // 2-3 pair: the measured T23 set, then T23A2B2 and T23A3B3, then the
                            // R23 set.
                            DataIn("T2322", S22r);
                            DataIn("T23", S23r);
                            DataIn("T32", S32r);
                            DataIn("T2333", S33r);

                            writeStandard("T2322", S22r);
                            writeStandard("T23", S23r);
                            writeStandard("T32", S32r);
                            writeStandard("T2333", S33r);

                            // Recip ortho 1 places data into position 1
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            DataIn("T23A2B2", S22r);
                            DataIn("T23A3B3", S33r);
                            writeStandard("T23A2B2", S22r);
                            writeStandard("T23A3B3", S33r);

                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S23r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S32r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("R2322", S22r);
                            DataIn("R23", S23r);
                            DataIn("R32", S32r);
                            DataIn("R2333", S33r);
                            writeStandard("R2322", S22r);
                            writeStandard("R23", S23r);
                            writeStandard("R32", S32r);
                            writeStandard("R2333", S33r);
                        }
                        else if ((int)myPort == (int)CalPort.ET42)
                        {
                            // 2-4 pair: the measured T24 set, then the buffer keys, then R2422 to
                            // R2444.
                            DataIn("T2422", S22r);
                            DataIn("T24", S24r);
                            DataIn("T42", S42r);
                            DataIn("T2444", S44r);

                            writeStandard("T2422", S22r);
                            writeStandard("T24", S24r);
                            writeStandard("T42", S42r);
                            writeStandard("T2444", S44r);

                            // Recip ortho 1 places data into position 1
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            // Forward buffer under T24A2B2, Reverse under T24A4B4.
                            DataIn("T24A2B2", S22r);
                            DataIn("T24A4B4", S44r);
                            writeStandard("T24A2B2", S22r);
                            writeStandard("T24A4B4", S44r);

                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S24r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S42r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("R2422", S22r);
                            DataIn("R24", S24r);
                            DataIn("R42", S42r);
                            DataIn("R2444", S44r);
                            writeStandard("R2422", S22r);
                            writeStandard("R24", S24r);
                            writeStandard("R42", S42r);
                            writeStandard("R2444", S44r);
                        }
                        else if ((int)myPort == (int)CalPort.ET43)
                        {
                            // should not happen but will test
                            break;
                        }
						// Ends THRU1 for every pair. ET43 reaches the inner break before this
						// point, with only addThru having run.
						break;
                    #endregion
                    #region Thru2
                    // THRU2 records AddLoadPlusOpen through addPortMethod before checking the
                    // pair, so the method is set even when myPort matches no branch.
                    case (int)CalMeasurementType.THRU2:
                        addPortMethod(myPort, MTCalMethod.AddLoadPlusOpen);
                        if ((int)myPort == (int)CalPort.ET12)
                        {
                            // Measured data here uses L-prefixed two-port keys (L11 to L22 for
                            // 1-2), so it does not share keys with the T-prefixed thru cases.
                            DataIn("L11", S11r);
                            DataIn("L12", S12r);
                            DataIn("L21", S21r);
                            DataIn("L22", S22r);
                            writeStandard("L11", S11r);
                            writeStandard("L12", S12r);
                            writeStandard("L21", S21r);
                            writeStandard("L22", S22r);

                            // Recip ortho 1 places data into position 1
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;

                            // The Forward and Reverse buffers go to DataIn only, as LA1B1 and
                            // LA2B2; no writeStandard call follows for them.
                            DataIn("LA1B1", S11r);
                            DataIn("LA2B2", S22r);

                        }
                        else if ((int)myPort == (int)CalPort.ET31)
                        {
                            // 1-3 pair: the measured thru is stored under L1311, L13, L31 and
                            // L1333.
                            DataIn("L1311", S11r);
                            DataIn("L13", S13r);
                            DataIn("L31", S31r);
                            DataIn("L1333", S33r);
                            writeStandard("L1311", S11r);
                            writeStandard("L13", S13r);
                            writeStandard("L31", S31r);
                            writeStandard("L1333", S33r);

                            // Recip ortho 1 places data into position 1
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;

                            // The pair-prefixed buffer keys L13A1B1 and L13A3B3 follow the same
                            // pattern as the T and LL variants.
                            DataIn("L13A1B1", S11r);
                            DataIn("L13A3B3", S33r);

                            writeStandard("L13A1B1", S11r);
                            writeStandard("L13A3B3", S33r);


                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            // in this order S21, S23, S32, S33
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            // Refl23 goes into S13r, the forward-transmission slot of the 1-3
                            // quartet.
                            S13r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S31r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("L1311", S11r);
                            DataIn("L13", S13r);
                            DataIn("L31", S31r);
                            DataIn("L1333", S33r);

                            writeStandard("L1311", S11r);
                            writeStandard("L13", S13r);
                            writeStandard("L31", S31r);
                            writeStandard("L1333", S33r);
                        }

                        else if ((int)myPort == (int)CalPort.ET41)
                        {
                            // 1-4 pair: the measured data goes under L1411, L14, L41 and L1444.
                            DataIn("L1411", S11r);
                            DataIn("L14", S14r);
                            DataIn("L41", S41r);
                            DataIn("L1444", S44r);

                            writeStandard("L1411", S11r);
                            writeStandard("L14", S14r);
                            writeStandard("L41", S41r);
                            writeStandard("L1444", S44r);

                            // Recip ortho 1 places data into position 1
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;

                            DataIn("L14A1B1", S11r);
                            DataIn("L14A4B4", S44r);

                            writeStandard("L14A1B1", S11r);
                            writeStandard("L14A4B4", S44r);



                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S14r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S41r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("L1411", S11r);
                            DataIn("L14", S14r);
                            DataIn("L41", S41r);
                            DataIn("L1444", S44r);

                            writeStandard("L1411", S11r);
                            writeStandard("L14", S14r);
                            writeStandard("L41", S41r);
                            writeStandard("L1444", S44r);

                        }
                        else if ((int)myPort == (int)CalPort.ET23)
                        {
                            // 2-3 pair: L2322 and L2333 hold the reflections S22r and S33r.
                            DataIn("L2322", S22r);
                            DataIn("L23", S23r);
                            DataIn("L32", S32r);
                            DataIn("L2333", S33r);

                            writeStandard("L2322", S22r);
                            writeStandard("L23", S23r);
                            writeStandard("L32", S32r);
                            writeStandard("L2333", S33r);


                            // Recip ortho 1 places data into position 1
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            DataIn("L23A2B2", S22r);
                            DataIn("L23A3B3", S33r);

                            writeStandard("L23A2B2", S22r);
                            writeStandard("L23A3B3", S33r);



                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            // in this order S21, S23, S32, S33
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S23r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S32r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("L2322", S22r);
                            DataIn("L23", S23r);
                            DataIn("L32", S32r);
                            DataIn("L2333", S33r);

                            writeStandard("L2322", S22r);
                            writeStandard("L23", S23r);
                            writeStandard("L32", S32r);
                            writeStandard("L2333", S33r);

                        }
                        else if ((int)myPort == (int)CalPort.ET42)
                        {
                            // 2-4 pair: L24 from S24r and L42 from S42r.
                            DataIn("L2422", S22r);
                            DataIn("L24", S24r);
                            DataIn("L42", S42r);
                            DataIn("L2444", S44r);

                            writeStandard("L2422", S22r);
                            writeStandard("L24", S24r);
                            writeStandard("L42", S42r);
                            writeStandard("L2444", S44r);

                            // Recip ortho 1 places data into position 1
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            DataIn("L24A2B2", S22r);
                            DataIn("L24A4B4", S44r);

                            writeStandard("L24A2B2", S22r);
                            writeStandard("L24A4B4", S44r);


							// recip ortho 2 places data into positions 2, 3, 4, and 5
							S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S24r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S42r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("L2422", S22r);
                            DataIn("L24", S24r);
                            DataIn("L42", S42r);
                            DataIn("L2444", S44r);

                            writeStandard("L2422", S22r);
                            writeStandard("L24", S24r);
                            writeStandard("L42", S42r);
                            writeStandard("L2444", S44r);


                        }
                        else if ((int)myPort == (int)CalPort.ET43)
                        {
                            // should not but will test, change if needed
                            break;
                        }

						// Ends THRU2. The ET43 branch leaves earlier, with only addPortMethod
						// having run.
						break;
                    #endregion
                    #region Thru3
                    // THRU3 calls neither addThru nor addPortMethod; it only stores data. The
                    // measured keys take the LL prefix and the second recip-ortho set takes RR, so
                    // ET31 produces LL1311 to LL1333, then LL13A1B1 and LL13A3B3, then RR1311 to
                    // RR1333.
                    case (int)CalMeasurementType.THRU3:
                        if ((int)myPort == (int)CalPort.ET12)
                        {
                            // The 1-2 keys LL11 to LL22 are longer than Matched's one-port LL1 to
                            // LL4 and do not collide with them.
                            DataIn("LL11", S11r);
                            DataIn("LL12", S12r);
                            DataIn("LL21", S21r);
                            DataIn("LL22", S22r);
                            writeStandard("LL11", S11r);
                            writeStandard("LL12", S12r);
                            writeStandard("LL21", S21r);
                            writeStandard("LL22", S22r);

                            // Recip ortho 1 places data into position 1
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;

                            // As in THRU1 and THRU2, the 1-2 pair's Forward and Reverse buffers
                            // are passed to DataIn only.
                            DataIn("LLA1B1", S11r);
                            DataIn("LLA2B2", S22r);
                        }
                        else if ((int)myPort == (int)CalPort.ET31)
                        {
                            // 1-3 pair: the measured thru is stored before S11r and S33r are
                            // replaced by the buffers.
                            DataIn("LL1311", S11r);
                            DataIn("LL13", S13r);
                            DataIn("LL31", S31r);
                            DataIn("LL1333", S33r);
                            writeStandard("LL1311", S11r);
                            writeStandard("LL13", S13r);
                            writeStandard("LL31", S31r);
                            writeStandard("LL1333", S33r);

                            // Recip ortho 1 places data into position 1
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            DataIn("LL13A1B1", S11r);
                            DataIn("LL13A3B3", S33r);
                            writeStandard("LL13A1B1", S11r);
                            writeStandard("LL13A3B3", S33r);

                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S13r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S31r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            // The RR keys carry the second table set and keep it apart from the LL
                            // keys above.
                            DataIn("RR1311", S11r);
                            DataIn("RR13", S13r);
                            DataIn("RR31", S31r);
                            DataIn("RR1333", S33r);
                            writeStandard("RR1311", S11r);
                            writeStandard("RR13", S13r);
                            writeStandard("RR31", S31r);
                            writeStandard("RR1333", S33r);
                        }
                        else if ((int)myPort == (int)CalPort.ET41)
                        {
                            DataIn("LL1411", S11r);
                            DataIn("LL14", S14r);
                            DataIn("LL41", S41r);
                            DataIn("LL1444", S44r);
                            writeStandard("LL1411", S11r);
                            writeStandard("LL14", S14r);
                            writeStandard("LL41", S41r);
                            writeStandard("LL1444", S44r);

                            // Recip ortho 1 places data into position 1
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            DataIn("LL14A1B1", S11r);
                            DataIn("LL14A4B4", S44r);
                            writeStandard("LL14A1B1", S11r);
                            writeStandard("LL14A4B4", S44r);

                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S14r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S41r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("RR1411", S11r);
                            DataIn("RR14", S14r);
                            DataIn("RR41", S41r);
                            DataIn("RR1444", S44r);
                            writeStandard("RR1411", S11r);
                            writeStandard("RR14", S14r);
                            writeStandard("RR41", S41r);
                            writeStandard("RR1444", S44r);
                        }
                        else if ((int)myPort == (int)CalPort.ET23)
                        {
                            DataIn("LL2322", S22r);
                            DataIn("LL23", S23r);
                            DataIn("LL32", S32r);
                            DataIn("LL2333", S33r);
                            writeStandard("LL2322", S22r);
                            writeStandard("LL23", S23r);
                            writeStandard("LL32", S32r);
                            writeStandard("LL2333", S33r);

                            // Recip ortho 1 places data into position 1
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            DataIn("LL23A2B2", S22r);
                            DataIn("LL23A3B3", S33r);
                            writeStandard("LL23A2B2", S22r);
                            writeStandard("LL23A3B3", S33r);

                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S23r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S32r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("RR2322", S22r);
                            DataIn("RR23", S23r);
                            DataIn("RR32", S32r);
                            DataIn("RR2333", S33r);
                            writeStandard("RR2322", S22r);
                            writeStandard("RR23", S23r);
                            writeStandard("RR32", S32r);
                            writeStandard("RR2333", S33r);
                        }
                        else if ((int)myPort == (int)CalPort.ET42)
                        {
                            DataIn("LL2422", S22r);
                            DataIn("LL24", S24r);
                            DataIn("LL42", S42r);
                            DataIn("LL2444", S44r);
                            writeStandard("LL2422", S22r);
                            writeStandard("LL24", S24r);
                            writeStandard("LL42", S42r);
                            writeStandard("LL2444", S44r);

                            // Recip ortho 1 places data into position 1
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            DataIn("LL24A2B2", S22r);
                            DataIn("LL24A4B4", S44r);
                            writeStandard("LL24A2B2", S22r);
                            writeStandard("LL24A4B4", S44r);

                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S24r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S42r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("RR2422", S22r);
                            DataIn("RR24", S24r);
                            DataIn("RR42", S42r);
                            DataIn("RR2444", S44r);
                            writeStandard("RR2422", S22r);
                            writeStandard("RR24", S24r);
                            writeStandard("RR42", S42r);
                            writeStandard("RR2444", S44r);
                        }
                        else if ((int)myPort == (int)CalPort.ET43)
                        {
                            break;
                        }

                        // Ends THRU3; for ET43 nothing was stored.
                        break;
                    #endregion
                    #region Thru4
                    // THRU4 uses the LLL prefix for the measured data and the same three-stage
                    // sequence for pairs other than 1-2.
                    case (int)CalMeasurementType.THRU4:
                        // Calls addPortMethod2 rather than the addPortMethod used by THRU2,
                        // passing the same AddLoadPlusOpen. It runs before the pair test, so ET43
                        // still reaches it.
                        addPortMethod2(myPort, MTCalMethod.AddLoadPlusOpen);
                        if ((int)myPort == (int)CalPort.ET12)
                        {
                            // The 1-2 keys LLL11 to LLL22 differ from Matched2's one-port LLL1 to
                            // LLL4.
                            DataIn("LLL11", S11r);
                            DataIn("LLL12", S12r);
                            DataIn("LLL21", S21r);
                            DataIn("LLL22", S22r);
                            writeStandard("LLL11", S11r);
                            writeStandard("LLL12", S12r);
                            writeStandard("LLL21", S21r);
                            writeStandard("LLL22", S22r);

                            // Recip ortho 1 places data into position 1
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;

                            DataIn("LLLA1B1", S11r);
                            DataIn("LLLA2B2", S22r);
                            // calMethod2 is set only in the 1-2 branch; the other pairs store
                            // their data but leave calMethod2 unchanged. SecondMatched sets it to
                            // AddLoadPlusLoad, so the later of the two calls decides its value.
                            calMethod2 = MTCalMethod.AddLoadPlusOpen;
                        }
                        else if ((int)myPort == (int)CalPort.ET31)
                        {
                            // 1-3 pair: the measured keys run from LLL1311 to LLL1333.
                            DataIn("LLL1311", S11r);
                            DataIn("LLL13", S13r);
                            DataIn("LLL31", S31r);
                            DataIn("LLL1333", S33r);
                            writeStandard("LLL1311", S11r);
                            writeStandard("LLL13", S13r);
                            writeStandard("LLL31", S31r);
                            writeStandard("LLL1333", S33r);

                            // Recip ortho 1 places data into position 1
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            // The pair-prefixed buffer keys are LLL13A1B1 and LLL13A3B3.
                            DataIn("LLL13A1B1", S11r);
                            DataIn("LLL13A3B3", S33r);
                            writeStandard("LLL13A1B1", S11r);
                            writeStandard("LLL13A3B3", S33r);

                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S13r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S31r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("LLL1311", S11r);
                            DataIn("LLL13", S13r);
                            DataIn("LLL31", S31r);
                            DataIn("LLL1333", S33r);
                            writeStandard("LLL1311", S11r);
                            writeStandard("LLL13", S13r);
                            writeStandard("LLL31", S31r);
                            writeStandard("LLL1333", S33r);
                        }
                        else if ((int)myPort == (int)CalPort.ET41)
                        {
                            DataIn("LLL1411", S11r);
                            DataIn("LLL14", S14r);
                            DataIn("LLL41", S41r);
                            DataIn("LLL1444", S44r);
                            writeStandard("LLL1411", S11r);
                            writeStandard("LLL14", S14r);
                            writeStandard("LLL41", S41r);
                            writeStandard("LLL1444", S44r);

                            // Recip ortho 1 places data into position 1
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            DataIn("LLL14A1B1", S11r);
                            DataIn("LLL14A4B4", S44r);
                            writeStandard("LLL14A1B1", S11r);
                            writeStandard("LLL14A4B4", S44r);

                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            S11r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S14r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S41r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("LLL1411", S11r);
                            DataIn("LLL14", S14r);
                            DataIn("LLL41", S41r);
                            DataIn("LLL1444", S44r);
                            writeStandard("LLL1411", S11r);
                            writeStandard("LLL14", S14r);
                            writeStandard("LLL41", S41r);
                            writeStandard("LLL1444", S44r);
                        }
                        else if ((int)myPort == (int)CalPort.ET23)
                        {
                            DataIn("LLL2322", S22r);
                            DataIn("LLL23", S23r);
                            DataIn("LLL32", S32r);
                            DataIn("LLL2333", S33r);
                            writeStandard("LLL2322", S22r);
                            writeStandard("LLL23", S23r);
                            writeStandard("LLL32", S32r);
                            writeStandard("LLL2333", S33r);

                            // Recip ortho 1 places data into position 1
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            DataIn("LLL23A2B2", S22r);
                            DataIn("LLL23A3B3", S33r);
                            writeStandard("LLL23A2B2", S22r);
                            writeStandard("LLL23A3B3", S33r);

                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S23r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S32r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S33r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("LLL2322", S22r);
                            DataIn("LLL23", S23r);
                            DataIn("LLL32", S32r);
                            DataIn("LLL2333", S33r);
                            writeStandard("LLL2322", S22r);
                            writeStandard("LLL23", S23r);
                            writeStandard("LLL32", S32r);
                            writeStandard("LLL2333", S33r);
                        }
                        else if ((int)myPort == (int)CalPort.ET42)
                        {
                            DataIn("LLL2422", S22r);
                            DataIn("LLL24", S24r);
                            DataIn("LLL42", S42r);
                            DataIn("LLL2444", S44r);
                            writeStandard("LLL2422", S22r);
                            writeStandard("LLL24", S24r);
                            writeStandard("LLL42", S42r);
                            writeStandard("LLL2444", S44r);

                            // Recip ortho 1 places data into position 1
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Forward].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Reverse].DataBuffer;
                            DataIn("LLL24A2B2", S22r);
                            DataIn("LLL24A4B4", S44r);
                            writeStandard("LLL24A2B2", S22r);
                            writeStandard("LLL24A4B4", S44r);

                            // recip ortho 2 places data into positions 2, 3, 4, and 5
                            S22r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds21].DataBuffer;
                            S24r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Refl23].DataBuffer;
                            S42r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds32].DataBuffer;
                            S44r = channelAccessPoint.RecipOrthoData[MTEnum.RecipOrthoTableEnum.Fwds33].DataBuffer;
                            DataIn("LLL2422", S22r);
                            DataIn("LLL24", S24r);
                            DataIn("LLL42", S42r);
                            DataIn("LLL2444", S44r);
                            writeStandard("LLL2422", S22r);
                            writeStandard("LLL24", S24r);
                            writeStandard("LLL42", S42r);
                            writeStandard("LLL2444", S44r);
                        }
                        else if ((int)myPort == (int)CalPort.ET43)
                        {
                            break;
                        }

                        // Ends THRU4. ET43 exits earlier, after only addPortMethod2 has run.
                        break;
                    #endregion
                    #region Second Load
                    // SecondLoad passes the same keys, L1 to L4, and the same arrays as the Load
                    // case, so DataIn and writeStandard cannot tell the two standard types apart
                    // by key.
                    case (int)CalMeasurementType.SecondLoad:
                        {
                            if ((int)myPort == 0)
                            {
                                DataIn("L1", S11r);
                                writeStandard("L1", S11r);
                            }
                            else if ((int)myPort == 1)
                            {
                                DataIn("L2", S22r);
                                writeStandard("L2", S22r);
                            }
                            else if ((int)myPort == 2)
                            {
                                DataIn("L3", S33r);
                                writeStandard("L3", S33r);
                            }
                            else if ((int)myPort == 3)
                            {
                                DataIn("L4", S44r);
                                writeStandard("L4", S44r);
                            }
                            break;
                        }
                    #endregion
                    #region Second Match
                    // Second matched uses the keys LL1 to LL4, the same as the Matched case.
                    case (int)CalMeasurementType.SecondMatched:
                        {
                            // Set before the port test, so even a port outside 0 to 3 changes
                            // calMethod2. This overrides the AddLoadPlusOpen that THRU4 sets for
                            // the 1-2 pair.
                            calMethod2 = MTCalMethod.AddLoadPlusLoad;
                            if ((int)myPort == 0)
                            {
                                DataIn("LL1", S11r);
                                writeStandard("LL1", S11r);
                            }
                            else if ((int)myPort == 1)
                            {
                                DataIn("LL2", S22r);
                                writeStandard("LL2", S22r);
                            }
                            else if ((int)myPort == 2)
                            {
                                DataIn("LL3", S33r);
                                writeStandard("LL3", S33r);
                            }
                            else if ((int)myPort == 3)
                            {
                                DataIn("LL4", S44r);
                                writeStandard("LL4", S44r);
                            }
                            break;
                        }
                    #endregion
					// Any other standard value stores nothing, and the error-model check after the
					// switch still runs.
					default:
						break;
                }

				// Runs after the switch for every standard type, including unmatched ones, when
				// the error model is EN2L1, Full3Port or XMatrix. It comes after the recip-ortho
				// cases have reassigned S members, so it sees those members as the switch left
				// them.
				if (ErrorModel == MTCalType.EN2L1 || ErrorModel == MTCalType.Full3Port || ErrorModel == MTCalType.XMatrix)
                    PerformReflResponseCal(myStandard, myPort);

            }
            catch
            {
                // Any exception from the steps above is replaced by this CalException. Only the
                // message string is passed, so the caller gets this fixed text whichever step
                // failed, and the original exception object is not handed to it.
                throw new CalException("BaseCal.CalDataIn: Problem passing in data from channelAccessPoint");
            }
        }
    }
}
