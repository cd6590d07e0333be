/*
 * Applies a selectable correction to the sixteen four-port S-parameter responses, using the
 * largest correction block the selection allows before handling what is left one response at a
 * time. PerformFlexCorrection_4 first sets the point range from the channel's sweep state. It then
 * copies the selection's keys into a working list and strips the unselected ones with
 * initFlexTerms. If every response is selected, it runs the 40-term correction and then any
 * per-port embedding. Otherwise it tries one three-port block, or up to two two-port blocks;
 * removeTerms drops each finished block's responses from the list before RunSingleParamCorrections
 * takes the rest. Each helper catches any exception and throws a new CalException whose message
 * names that routine.
 */
using System;
using System.Collections.Generic;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        #region Public Calibration Correction Routines
        /// <summary>
        /// The selection dictionary must hold an entry for every response from S11 to S44. A
        /// missing key makes an indexer read throw, and that surfaces as the CalException from this
        /// method's catch. The corrections are run over numAppPoints points starting at index
        /// start.
        /// </summary>
        public void PerformFlexCorrection_4(IDictionary<AC_MiddleTierPublic.MTEnum.ResponseEnum, bool> myFlexCalSelection)
        {
            // These defaults stand when there is no channel access point: the range starts at 0
            // and covers NAppPoints points, and PerformCorrectionInit is not called.
            int start = 0;
            int stop = NAppPoints;
            int numAppPoints = NAppPoints;

            try
            {
                // Each branch below can override the start index and point count read from the
                // post-processing parameters. The sweep type is checked first, then CW mode, then
                // the point-count limit.
                if (channelAccessPoint != null)
                {
                    PerformCorrectionInit();
                    // StartIndex is the default first point; CW mode resets it to 0 further down.
                    start = channelAccessPoint.PostProcessingParam.StartIndex;
                    stop = channelAccessPoint.PostProcessingParam.StopIndex;

                    // For a power sweep, each of the first m_AppNumberPoints entries of m_freqMap
                    // gets the same PwrSwpFreqIndex, so every point maps to one calibration
                    // frequency index.
                    if (channelAccessPoint.ActiveSweepType == AC_MiddleTierPublic.MTEnum.SweepTypeEnum.PowerSweep)
                    {
                        numAppPoints = channelAccessPoint.PostProcessingParam.TotalNumPoints;
                        for (int i = 0; i < m_AppNumberPoints; i++)
                            m_freqMap[i] = channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex;
                    }
                    else if (channelAccessPoint.CwMode.IsCwOn)
                    {
                        // CW mode takes its point count from CwMode and starts at index 0 whatever
                        // StartIndex holds.
                        numAppPoints = channelAccessPoint.CwMode.NumPoints;
                        start = 0;
                    }
                    else if (channelAccessPoint.PostProcessingParam.ApplicationNumPoints <= NPoints)
                    {
                        // This is the normal swept case. The application uses no more points than
                        // the calibration holds in NPoints, so the total point count is used as
                        // is.
                        numAppPoints = channelAccessPoint.PostProcessingParam.TotalNumPoints;
                    }
                    else
                    {
                        /** Checks if the max number of points ie the points on which the cal was
                         * done is < App points or not**/
                        throw (new CalException("BaseCal.PerformFlexCorrection: Problem in cal class - App Points > cal points"));
                    }
                }

                // Each lookup reads one selection flag. A key absent from the dictionary throws
                // here, before any correction has run.
                bool allS11 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S11];
                bool allS21 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S21];
                bool allS31 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S31];
                bool allS41 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S41];
                bool allS12 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S12];
                bool allS22 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S22];
                bool allS32 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S32];
                bool allS42 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S42];
                bool allS13 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S13];
                bool allS23 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S23];
                bool allS33 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S33];
                bool allS43 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S43];
                bool allS14 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S14];
                bool allS24 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S24];
                bool allS34 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S34];
                bool allS44 = myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S44];

                // The working list starts with every key, selected or not. The helpers below
                // shrink it as responses are dealt with, so by the end it holds only what still
                // needs single-response correction.
                var notDoneParams = new List<AC_MiddleTierPublic.MTEnum.ResponseEnum>(myFlexCalSelection.Keys);

                // After this call, the list holds only the responses whose flag is true. Each key
                // occurs once because dictionary keys are unique.
                initFlexTerms(myFlexCalSelection, notDoneParams);
                
                /// Perform calibration if all the params are selected
                if (allTrue(myFlexCalSelection))
                {
                    // The full correction runs over the whole range first; embedding, if on, is
                    // applied after it.
                    rf_40_term_correction(start, numAppPoints);
                    if (channelAccessPoint != null)
                    {
                        // When embedding or de-embedding is on, each transmission port that has a
                        // user four-port data set gets its own setup and star4 pass.
                        if (channelAccessPoint.EmbeddingDeembedding.IsOn)
                        {
                            // The keys are copied into a list so they can be walked by position
                            // and reused as lookup keys in FourPortDUTMatrix and myEDE4.
                            var keysList = new List<AC_MiddleTierPublic.MTEnum.TransmissionPort>(channelAccessPoint.EmbeddingDeembedding.FourPortDUTMatrix.Keys);
                            for (int i = 0; i < keysList.Count; i++)
                            {
                                AC_MiddleTierPublic.PostProcessing.Calibration.IS4PData UserdefS4P = (AC_MiddleTierPublic.PostProcessing.Calibration.IS4PData)channelAccessPoint.EmbeddingDeembedding.FourPortDUTMatrix[keysList[i]];
                                /// For Flexible Quad EDE
                                if (!inEDESetup)
                                {
                                    // myEDE4 is read for the same port key directly after
                                    // init_EDE_Quad. EmbeddingA gives star4 a false flag, and
                                    // every other embed type gives it true.
                                    init_EDE_Quad(UserdefS4P, keysList[i]);
                                    if (myEDE4[keysList[i]] != AC_MiddleTierPublic.MTEnum.EmbedType.EmbeddingA)
                                        star4(true, start, numAppPoints);
                                    else
                                        star4(false, start, numAppPoints);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A three-port block is tried before two-port blocks. If one is found, no
                    // two-port block is tried and the remaining responses go to single
                    // corrections. Example: selecting the nine responses of ports 1, 2 and 3 plus
                    // S44 runs the Port123 correction, which removes those nine and leaves S44 for
                    // a single correction.
                    AC_MiddleTierPublic.MTEnum.CalPort myCalPort;
                    if (testForThreePortCase(notDoneParams, out myCalPort))
                    {
                        // The chosen port is stored in the CalPort member and then used to set up
                        // and run the 24-term correction.
                        CalPort = myCalPort;
                        init_24Quad(CalPort);
                        rf_24_term_correction_q(start, numAppPoints);
                        // The block's responses leave the list here, so RunSingleParamCorrections
                        // does not correct them again.
                        removeTerms(notDoneParams, myCalPort);
                        RunSingleParamCorrections(notDoneParams, start, numAppPoints);
                    }
                    else if (testForTwoPortCase(notDoneParams, out myCalPort))
                    {
                        // A two-port block needs both reflection and both transmission responses
                        // of a port pair. The first match, in the order tested, wins.
                        CalPort = myCalPort;
                        init_Quad(CalPort);
                        init_Quad_SP(CalPort);
                        rf_12_term_correction_q(start, numAppPoints);
                        removeTerms(notDoneParams, myCalPort);
                        // A second two-port block is tried after the first is removed. Example:
                        // with ports 1–2 and 3–4 fully selected, Port12 matches first and S11,
                        // S21, S12 and S22 are removed; this test then finds Port34. With 1–2 and
                        // 1–3 selected, removing S11 stops Port13 from matching, so its S31, S13
                        // and S33 go to single corrections.
                        if (testForTwoPortCase(notDoneParams, out myCalPort))
                        {
                            CalPort = myCalPort;
                            init_Quad(CalPort);
                            init_Quad_SP(CalPort);
                            rf_12_term_correction_q(start, numAppPoints);
                            removeTerms(notDoneParams, myCalPort);
                        }
                        // Whatever no block covered, from none to all of the selected responses,
                        // is corrected one response at a time.
                        RunSingleParamCorrections(notDoneParams, start, numAppPoints);
                    }
                    else
                    {
                        // No block matched, so every selected response is corrected singly.
                        RunSingleParamCorrections(notDoneParams, start, numAppPoints);
                    }
                }
            }
            catch
            {
                // Any exception from the steps above, including the CalException for application
                // points exceeding calibration points, is replaced by this one, whose message
                // carries only the routine name.
                throw (new CalException("BaseCal.PerformFlexCorrection4: main"));
            }

        }

        /// <summary>
        /// Goes through all sixteen responses and removes from the working list each one whose flag
        /// is false. It reads every flag, so a missing key throws and becomes this routine's
        /// CalException.
        /// </summary>
        private void initFlexTerms(IDictionary<AC_MiddleTierPublic.MTEnum.ResponseEnum, bool> myFlexCalSelection, List<AC_MiddleTierPublic.MTEnum.ResponseEnum> notDoneParams)
        {
            try
            {
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S11])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S11);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S21])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S21);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S31])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S31);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S41])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S41);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S12])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S12);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S22])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S22);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S32])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S32);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S42])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S42);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S13])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S13);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S23])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S23);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S33])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S33);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S43])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S43);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S14])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S14);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S24])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S24);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S34])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S34);
                if (!myFlexCalSelection[AC_MiddleTierPublic.MTEnum.ResponseEnum.S44])
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S44);
            }
            catch
            {
                throw (new CalException("BaseCal.PerformFlexCorrection: initFlexTerms"));
            }
        }

        /// <summary>
        /// Tests the six port pairs in a fixed order, 12, 13, 14, 23, 24 then 34, and returns true
        /// for the first pair whose four responses are all still in the list. Because of that
        /// order, a list holding both the 1–2 and 3–4 sets reports Port12 first.
        /// </summary>
        private bool testForTwoPortCase(List<AC_MiddleTierPublic.MTEnum.ResponseEnum> notDoneParams, out AC_MiddleTierPublic.MTEnum.CalPort myPort)
        {
            try
            {
                bool retVal = false;
                // The out value has to be assigned on every path. On a false return it stays
                // Port12, so callers must check the return value before using the port.
                myPort = AC_MiddleTierPublic.MTEnum.CalPort.Port12;
                // Port 1–2 needs S11, S21, S12 and S22 all present; each later branch uses the
                // same pattern for its pair.
                if (notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S11) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S21) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S12) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S22))
                {
                    retVal = true;
                    myPort = AC_MiddleTierPublic.MTEnum.CalPort.Port12;
                }
                else if (notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S11) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S31) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S13) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S33))
                {
                    retVal = true;
                    myPort = AC_MiddleTierPublic.MTEnum.CalPort.Port13;
                }
                else if (notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S11) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S41) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S14) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S44))
                {
                    retVal = true;
                    myPort = AC_MiddleTierPublic.MTEnum.CalPort.Port14;
                }
                else if (notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S22) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S32) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S23) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S33))
                {
                    retVal = true;
                    myPort = AC_MiddleTierPublic.MTEnum.CalPort.Port23;
                }
                else if (notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S22) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S42) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S24) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S44))
                {
                    retVal = true;
                    myPort = AC_MiddleTierPublic.MTEnum.CalPort.Port24;
                }
                else if (notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S33) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S43) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S34) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S44))
                {
                    retVal = true;
                    myPort = AC_MiddleTierPublic.MTEnum.CalPort.Port34;
                }

                return retVal;
            }
            catch
            {
                throw (new CalException("BaseCal.Flex Cal Correction Error: testForTwoPortCase"));
            }
        }

        /// <summary>
        /// Removes the nine responses of a three-port block or the four of a two-port block from
        /// the working list. A CalPort value not listed here leaves the list unchanged. Responses
        /// already gone are skipped by removeTerm, so calling this twice for one port does no harm.
        /// </summary>
        private void removeTerms(List<AC_MiddleTierPublic.MTEnum.ResponseEnum> notDoneParams, AC_MiddleTierPublic.MTEnum.CalPort myPort)
        {
            try
            {
                if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port123)
                {
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S11);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S21);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S31);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S12);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S22);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S32);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S13);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S23);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S33);
                }
                else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port124)
                {
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S11);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S21);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S41);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S12);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S22);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S42);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S14);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S24);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S44);
                }
                else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port134)
                {
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S11);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S31);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S41);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S13);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S33);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S43);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S14);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S34);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S44);
                }
                else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port234)
                {
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S22);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S32);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S42);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S23);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S33);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S43);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S24);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S34);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S44);
                }
                else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port12)
                {
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S11);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S21);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S12);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S22);
                }
                else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port13)
                {
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S11);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S31);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S13);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S33);
                }
                else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port14)
                {
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S11);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S41);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S14);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S44);
                }
                else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port23)
                {
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S22);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S32);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S23);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S33);
                }
                else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port24)
                {
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S22);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S42);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S24);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S44);
                }
                else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port34)
                {
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S33);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S43);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S34);
                    removeTerm(notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum.S44);
                }
            }
            catch
            {
                throw (new CalException("BaseCal.Flex Cal Correction Error: removeTerms"));
            }
        }

        /// <summary>
        /// Removes one response from the list if it is there and does nothing otherwise.
        /// List.Remove drops only the first match, which is enough because the list was built from
        /// unique dictionary keys.
        /// </summary>
        private void removeTerm(List<AC_MiddleTierPublic.MTEnum.ResponseEnum> notDoneParams, AC_MiddleTierPublic.MTEnum.ResponseEnum responseEnum)
        {
            try
            {
                if (notDoneParams.Contains(responseEnum))
                {
                    notDoneParams.Remove(responseEnum);
                }
            }
            catch
            {
                throw (new CalException("BaseCal.Flex Cal Correction Error: removeTerm"));
            }
        }

        /// <summary>
        /// Tests the four port triples in the order 123, 124, 134, 234 and returns true for the
        /// first triple whose nine responses are all still in the list. The nine are every
        /// reflection and transmission among those three ports. If fewer than nine are present, the
        /// triple does not match.
        /// </summary>
        private bool testForThreePortCase(List<AC_MiddleTierPublic.MTEnum.ResponseEnum> notDoneParams, out AC_MiddleTierPublic.MTEnum.CalPort myPort)
        {
            try
            {
                bool retVal = false;
                // On a false return the out value stays Port123. It has meaning only when the
                // method returns true.
                myPort = AC_MiddleTierPublic.MTEnum.CalPort.Port123;

                // Ports 1–2–3 need S11, S22 and S33 plus all six transmissions among the three
                // ports. The next three branches test the other triples the same way.
                if (notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S11) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S21) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S31) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S12) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S22) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S32) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S13) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S23) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S33))
                {
                    retVal = true;
                    myPort = AC_MiddleTierPublic.MTEnum.CalPort.Port123;
                }
                else if (notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S11) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S21) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S41) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S12) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S22) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S42) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S14) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S24) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S44))
                {
                    retVal = true;
                    myPort = AC_MiddleTierPublic.MTEnum.CalPort.Port124;
                }
                else if (notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S11) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S31) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S41) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S13) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S33) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S43) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S14) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S34) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S44))
                {
                    retVal = true;
                    myPort = AC_MiddleTierPublic.MTEnum.CalPort.Port134;
                }
                else if (notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S22) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S32) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S42) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S23) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S33) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S43) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S24) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S34) && notDoneParams.Contains(AC_MiddleTierPublic.MTEnum.ResponseEnum.S44))
                {
                    retVal = true;
                    myPort = AC_MiddleTierPublic.MTEnum.CalPort.Port234;
                }

                return retVal;
            }
            catch
            {
                throw (new CalException("BaseCal.Flex Cal Correction Error: testForThreePortCase"));
            }
        }
        #endregion
    }
}
