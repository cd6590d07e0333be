/*
 * Runs SOLT calibrations over up to four ports and checks existing ones. The steps are frequency
 * adjustment, per-port and per-pair error-term solving, thru-based term updates and isolation,
 * then copying the OCX terms out through the copyOCXtoMT methods. PerformCal, PerformHybridCal and
 * PerformFactoryCal dispatch on ErrorModel or on the per-port types in myCalTypes, setting the
 * shared CalPort field before each helper call. Error terms move from a not-done list to a done
 * list; the split-thru path in PerformCal fills the field lists, and Perform_12T_Quad_ThruUpdate
 * merges them and derives what is left from terms already known. Ports that PerformCal drops from
 * myThruPorts are skipped by the Mixed branch of PerformHybridCal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.PostProcessing;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    partial class CalSOLT4 : BaseCal
    {
        /// <summary>
        /// Expands a port selection into one full one-port calibration per port it contains, always
        /// in ascending port order. For example, Port124 runs Perform1PCal for ports 1, 2 and 4.
        /// </summary>
        private void Perform1PortCals(MTEnum.CalPort calPort)
        {
            // There is no default case, so any CalPort value not listed here, including a value
            // that names no port, runs no calibration and raises no error.
            switch (calPort)
            {
                case MTEnum.CalPort.Port1:
                    {
                        Perform1PCal(1);     //S11
                        break;
                    }
                case MTEnum.CalPort.Port2:
                    {
                        Perform1PCal(2);     //S22
                        break;
                    }
                case MTEnum.CalPort.Port3:
                    {
                        Perform1PCal(3);     //S33
                        break;
                    }
                case MTEnum.CalPort.Port4:
                    {
                        Perform1PCal(4);     //S44
                        break;
                    }
                case MTEnum.CalPort.Port12:
                    {
                        Perform1PCal(1);     //S11
                        Perform1PCal(2);     //S22
                        break;
                    }
                case MTEnum.CalPort.Port13:
                    {
                        Perform1PCal(1);     //S11
                        Perform1PCal(3);     //S33
                        break;
                    }
                case MTEnum.CalPort.Port14:
                    {
                        Perform1PCal(1);     //S11
                        Perform1PCal(4);     //S44
                        break;
                    }
                case MTEnum.CalPort.Port23:
                    {
                        Perform1PCal(2);     //S22
                        Perform1PCal(3);     //S33
                        break;
                    }
                case MTEnum.CalPort.Port24:
                    {
                        Perform1PCal(2);     //S22
                        Perform1PCal(4);     //S44
                        break;
                    }
                case MTEnum.CalPort.Port34:
                    {
                        Perform1PCal(3);     //S33
                        Perform1PCal(4);     //S44
                        break;
                    }
                case MTEnum.CalPort.Port123:
                    {
                        Perform1PCal(1);     //S11
                        Perform1PCal(2);     //S22
                        Perform1PCal(3);     //S33
                        break;
                    }
                case MTEnum.CalPort.Port124:
                    {
                        Perform1PCal(1);     //S11
                        Perform1PCal(2);     //S22
                        Perform1PCal(4);     //S44
                        break;
                    }
                case MTEnum.CalPort.Port134:
                    {
                        Perform1PCal(1);     //S11
                        Perform1PCal(3);     //S33
                        Perform1PCal(4);     //S44
                        break;
                    }
                // The four-port selection calibrates every port, each with its own independent
                // Perform1PCal call.
                case MTEnum.CalPort.Port1234:
                    {
                        Perform1PCal(1);     //S11
                        Perform1PCal(2);     //S22
                        Perform1PCal(3);     //S33
                        Perform1PCal(4);     //S44
                        break;
                    }
                case MTEnum.CalPort.Port234:
                    {
                        Perform1PCal(2);     //S22
                        Perform1PCal(3);     //S33
                        Perform1PCal(4);     //S44
                        break;
                    }
            }
        }

        /// <summary>
        /// Finishes the transmission error terms for the current CalPort. It first solves each thru
        /// that was not already handled, using a complex-model, SOLR or SOLT thru as each port's
        /// method requires. It then merges terms that PerformCal finished earlier into the done
        /// list. Finally it derives each still-missing term as the product of two known terms
        /// divided by a third. Results are written into OCX, and any failure surfaces as a
        /// CalException.
        /// </summary>
        protected void Perform_12T_Quad_ThruUpdate()
        {
            try
            {
                DoubleVector dvZeros = new DoubleVector(NPoints, 0);
                DoubleVector dvOnes = new DoubleVector(NPoints, 1);

                MTEnum.CalMethod thisCalMethod = MTEnum.CalMethod.NORMAL;

                // These are locals that hide the notDoneTermsTS and doneTermsTS fields of the same
                // name. The field versions are only read once, further down, to merge in earlier
                // results.
                List<MTEnum.ErrorTerms> notDoneTermsTS = Load_Calc_Derive_Terms(CalPort);
                List<MTEnum.ErrorTerms> doneTermsTS = new List<MTEnum.ErrorTerms>();

                // getThrus() with no argument gives the thru count, and getThrus(n) gives the port
                // pair for thru n, so the loop visits each thru once.
                int iThrus = getThrus();
                for (int n = 0; n < iThrus; n++)
                {
                    MTEnum.CalPort thisPort = getThrus(n);
                    // In the two split-thru methods, PerformCal has already calibrated the first
                    // and second two-port subsets, including their thrus, so solving those pairs
                    // again here is skipped.
                    if (calMethod == MTEnum.CalMethod.SOLT_P1_THRU_P1 &&
                        (thisPort == ChannelAccessPoint.TrCalibrator.TwoPortCalSubSet[MTEnum.CalNum.First].PortSelection ||
                         thisPort == ChannelAccessPoint.TrCalibrator.TwoPortCalSubSet[MTEnum.CalNum.Second].PortSelection))
                        continue;

                    if (calMethod == MTEnum.CalMethod.SOLT_P2_THRU_P1 &&
                       (thisPort == ChannelAccessPoint.TrCalibrator.TwoPortCalSubSet[MTEnum.CalNum.First].PortSelection ||
                       thisPort == ChannelAccessPoint.TrCalibrator.TwoPortCalSubSet[MTEnum.CalNum.Second].PortSelection))
                        continue;

                    // init_Quad must run first, because it prepares the per-pair state that the
                    // following calls read, including the strPort passed to
                    // GetCalStandardModelComplexThru.
                    init_Quad((MTEnum.CalPort)thisPort);
                    bool getComplexModelThru = GetCalStandardModelComplexThru(strPort);
                    thisCalMethod = myCalMethods[thisPort];

                    // The complex thru model wins whenever the standard defines one, except for a
                    // pair calibrated by SOLR. SOLR always uses its own thru routine, and every
                    // remaining pair falls back to the plain SOLT thru.
                    if (getComplexModelThru && thisCalMethod != MTEnum.CalMethod.SOLR)
                    {
                        doComplexModelThru(notDoneTermsTS, doneTermsTS);   // using a normalized Complex model
                    }
                    else if (thisCalMethod == MTEnum.CalMethod.SOLR)
                    {
                        doSOLRThru(notDoneTermsTS, doneTermsTS, thisPort);
                    }
                    else
                    {
                        doSOLTThru(notDoneTermsTS, doneTermsTS, thisPort);   
                    }
                }

                // load in all of the terms that were calculated off the thrus
                if (this.doneTermsTS.Count > 0)
                {
                    // This reads the field list, which PerformCal fills during the split-thru
                    // path. A term moves to the local done list only if the local not-done list
                    // still holds it, so terms already finished here are not added twice.
                    for (int n = 0; n < this.doneTermsTS.Count; n++)
                    {
                        MTEnum.ErrorTerms thisTerm = this.doneTermsTS[n];
                        if (notDoneTermsTS.Contains(thisTerm))
                        {
                            notDoneTermsTS.Remove(thisTerm);
                            doneTermsTS.Add(thisTerm);
                        }
                    }
                }
                // The loop removes entries from notDoneTermsTS, so it iterates over a copy to keep
                // indices stable. The done snapshot means that a term derived in this pass cannot
                // enable another term in the same pass.
                List<MTEnum.ErrorTerms> tempNotTS = new List<MTEnum.ErrorTerms>(notDoneTermsTS);
                List<MTEnum.ErrorTerms> tempDoneTS = new List<MTEnum.ErrorTerms>(doneTermsTS);

                // This is the first derivation pass. Each missing term is tried through two
                // candidate term triples, and the term is marked done as soon as one triple has
                // both of its factors.
                for (int n = 0; n < tempNotTS.Count; n++)
                {
                    MTEnum.ErrorTerms thisTerm = tempNotTS[n];
                    // check for Fet and set up
                    DoubleComplexVector tempVector = new DoubleComplexVector(NPoints);
                    // init_Quad_T1 sets the OCX indices ETxc, ETcy, ETcc and ETxy for the first
                    // way of building thisTerm. get_T_Term maps those indices back to error-term
                    // names so they can be checked against the done list.
                    init_Quad_T1(thisTerm);
                    if (tempDoneTS.Contains(get_T_Term(this.ETxc)) &&
                        tempDoneTS.Contains(get_T_Term(this.ETcy)))
                    {
                        // This works pointwise over all NPoints. For example, with xc = 0.5, cy =
                        // 0.8 and cc = 0.4 at one point, xy becomes 0.5·0.8/0.4 = 1.0.
                        tempVector = OCX[ETxc] * OCX[ETcy] / OCX[ETcc];

                        // The arithmetic runs in double precision, but OCX stores single-precision
                        // complex values, so each point is narrowed to float on write.
                        for (int j = 0; j < NPoints; j++)
                        {
                            OCX[ETxy][j] = new FloatComplex((float)(tempVector[j].Real), (float)(tempVector[j].Imag));
                        }

                        notDoneTermsTS.Remove(thisTerm);
                        doneTermsTS.Add(thisTerm);
                    }
                    else
                    {
                        // This fallback is tried only when the first triple is not complete.
                        // init_Quad_T2 reassigns the same index fields to the second way of
                        // building thisTerm.
                        init_Quad_T2(thisTerm);
                        if (tempDoneTS.Contains(get_T_Term(this.ETxc)) &&
                           tempDoneTS.Contains(get_T_Term(this.ETcy)))
                        {
                            tempVector = OCX[ETxc] * OCX[ETcy] / OCX[ETcc];

                            for (int j = 0; j < NPoints; j++)
                            {
                                OCX[ETxy][j] = new FloatComplex((float)(tempVector[j].Real), (float)(tempVector[j].Imag));
                            }

                            notDoneTermsTS.Remove(thisTerm);
                            doneTermsTS.Add(thisTerm);
                        }
                    }
                }
                
                // The second pass repeats the same two-triple derivation, but it checks the live
                // doneTermsTS. Terms derived in the first pass can therefore supply factors now: a
                // term whose factor was itself derived in pass one is completed here. Any term
                // still missing after this pass stays in notDoneTermsTS.
                tempNotTS = new List<MTEnum.ErrorTerms>(notDoneTermsTS);
                for (int n = 0; n < tempNotTS.Count; n++)
                {
                    MTEnum.ErrorTerms thisTerm = tempNotTS[n];
                    // check for Fet and set up
                    DoubleComplexVector tempVector = new DoubleComplexVector(NPoints);
                    init_Quad_T1(thisTerm);
                    // Unlike the first pass, this check uses the live list, so factors derived
                    // earlier in this same pass count as well.
                    if (doneTermsTS.Contains(get_T_Term(this.ETxc)) &&
                        doneTermsTS.Contains(get_T_Term(this.ETcy)))
                    {
                        tempVector = OCX[ETxc] * OCX[ETcy] / OCX[ETcc];

                        for (int j = 0; j < NPoints; j++)
                        {
                            OCX[ETxy][j] = new FloatComplex((float)(tempVector[j].Real), (float)(tempVector[j].Imag));
                        }

                        notDoneTermsTS.Remove(thisTerm);
                        doneTermsTS.Add(thisTerm);
                    }
                    else
                    {
                        init_Quad_T2(thisTerm);
                        if (doneTermsTS.Contains(get_T_Term(this.ETxc)) &&
                           doneTermsTS.Contains(get_T_Term(this.ETcy)))
                        {
                            tempVector = OCX[ETxc] * OCX[ETcy] / OCX[ETcc];

                            for (int j = 0; j < NPoints; j++)
                            {
                                OCX[ETxy][j] = new FloatComplex((float)(tempVector[j].Real), (float)(tempVector[j].Imag));
                            }

                            notDoneTermsTS.Remove(thisTerm);
                            doneTermsTS.Add(thisTerm);
                        }
                    }
                }

            }
            catch
            {
                // Every exception from the steps above is replaced by a CalException with this
                // fixed message. The original exception is not attached to it.
                throw new CalException("CalSOLT: Problem in 12T_Quad_ThruUpdate");
            }
        }

        /// <summary>
        /// Stores the measured isolation (crosstalk) traces of one port pair directly as its two
        /// isolation error terms, one for each direction. The traces are converted point by point
        /// to single precision.
        /// </summary>
        protected virtual void PerformIsolationQuad(MTEnum.CalPort mPort)
        {
            init_Quad_Isol(mPort);

            // DataOut fetches measured data by the names that init_Quad_Isol just set, so
            // init_Quad_Isol must run first. The cast requires the returned object to be a
            // DoubleComplexVector.
            DoubleComplexVector data1 = (DoubleComplexVector)DataOut(strX21);
            DoubleComplexVector data2 = (DoubleComplexVector)DataOut(strX12);

            // data1 is the X21-style trace and goes to the EXyx slot, while data2 is the X12-style
            // trace and goes to the EXxy slot. Both traces must hold at least NPoints values.
            for (int j = 0; j < NPoints; j++)
            {
                OCX[this.EXyx][j] = new FloatComplex((float)(data1[j].Real), (float)(data1[j].Imag));
                OCX[this.EXxy][j] = new FloatComplex((float)(data2[j].Real), (float)(data2[j].Imag));
            }

        }

        /// <summary>
        /// Selects the OCX slots and measured-data names for the isolation terms of one port pair.
        /// Only the six two-port pairs are handled. Any other CalPort leaves EXxy, EXyx, strX12 and
        /// strX21 as the previous call left them, so the caller must pass a pair.
        /// </summary>
        protected void init_Quad_Isol(MTEnum.CalPort thisPort)
        {
            // In every branch, strX12 names the trace from the lower-numbered port toward the
            // higher, and strX21 names the reverse trace for the same pair.
            if (thisPort == MTEnum.CalPort.Port12)
            {
                EXxy = 11;
                EXyx = 5;
                strX12 = "X12";
                strX21 = "X21";
            }

            else if (thisPort == MTEnum.CalPort.Port13)
            {
                EXxy = 22;
                EXyx = 20;
                strX12 = "X13";
                strX21 = "X31";
            }

            else if (thisPort == MTEnum.CalPort.Port14)
            {
                EXxy = 34;
                EXyx = 37;
                strX12 = "X14";
                strX21 = "X41";
            }

            else if (thisPort == MTEnum.CalPort.Port23)
            {
                EXxy = 23;
                EXyx = 21;
                strX12 = "X23";
                strX21 = "X32";
            }

            else if (thisPort == MTEnum.CalPort.Port24)
            {
                EXxy = 35;
                EXyx = 38;
                strX12 = "X24";
                strX21 = "X42";
            }

            else if (thisPort == MTEnum.CalPort.Port34)
            {
                EXxy = 36;
                EXyx = 39;
                strX12 = "X34";
                strX21 = "X43";
            }

        }

        /// <summary>
        /// Runs the fixed factory sequence. It adjusts frequencies, reads the thru length, solves
        /// both transmission frequency-response variants, and calibrates ports 1 and 2 as one-port
        /// calibrations. It then copies the results into the factory and working stores and
        /// rebuilds the spline functions.
        /// </summary>
        public override void PerformFactoryCal()
        {
            AdjustFreqNow();
            string strTempLength = "T12";
            // The thru length always comes from the T12 standard's LENGTH parameter, whatever
            // ports are in use.
            this.ThruLength = GetCalStandardModelParam(strTempLength, "LENGTH");

            // Both TransEQ and TransMQ are solved, which gives the same pair that the Suppress
            // type solves in PerformCal.
            PerformTransFreqQuadCal(MTEnum.CalType.TransEQ);
            PerformTransFreqQuadCal(MTEnum.CalType.TransMQ);

            Perform1PCal(1);
            Perform1PCal(2);

            // The copies and the spline setup run only after every term has been computed, because
            // they read the finished OCX contents.
            copyOCXtoMTFactory();
            copyOCXtoMT();
            setupSplineFunctions();
        }

        /// <summary>
        /// Recomputes the thru-derived terms over an existing set of calibrated terms, after
        /// applying the reference-plane line type to the frequency axis. It then copies OCX out
        /// with copyOCXtoMTQuad.
        /// </summary>
        public override void PerformHybridCal()
        {
            int iThrus = getThrus();
            AdjustFreqNow();

            if (ChannelAccessPoint != null)
            {
                // Builds the channel's actual frequencies for the NPoints calibration points by
                // mapping each point through FrequencyIndexes into FrequencyList.
                List<double> tempFreqAdj = new List<double>(NPoints);

                for (int i = 0; i < NPoints; i++)
                {
                    // FrequencyIndexes must hold at least NPoints entries, and each entry must be
                    // a valid FrequencyList index.
                    tempFreqAdj.Add(ChannelAccessPoint.FrequencyList[ChannelAccessPoint.FrequencyIndexes[i]]);
                }

                myCalTypes = (Dictionary<MTEnum.CalPort, MTEnum.CalType>)ChannelAccessPoint.TrCalibrator.CalLists;

                IReferencePlane refPlane = ChannelAccessPoint.ReferencePlane;
                MTEnum.LineType enumLineType = refPlane.LineType;
                // Only microstrip and waveguide planes change the frequencies. Any other line type
                // keeps the m_FreqAdjusted values left by AdjustFreqNow.
                if (enumLineType == MTEnum.LineType.Microstrip)
                {
                    // Set up the Microstrip Adjustment here
                    MicroStripDataIn(MTEnum.LineTypeParameters.D, refPlane.MicroStripParams.EffectiveDielectric);
                    MicroStripDataIn(MTEnum.LineTypeParameters.B1, refPlane.MicroStripParams.StripWidth);
                    MicroStripDataIn(MTEnum.LineTypeParameters.K, refPlane.MicroStripParams.SubstrateDielectric);
                    MicroStripDataIn(MTEnum.LineTypeParameters.B2, refPlane.MicroStripParams.SubstrateThickness);
                    MicroStripDataIn(MTEnum.LineTypeParameters.B4, refPlane.MicroStripParams.Impedance);
                    // adjustMSFreq rewrites tempFreqAdj in place from the parameters fed in above.
                    // The results are then copied point by point into m_FreqAdjusted.
                    adjustMSFreq(tempFreqAdj);

                    for (int i = 0; i < NPoints; i++)
                    {
                        m_FreqAdjusted[i] = tempFreqAdj[i];
                    }
                }
                else if (enumLineType == MTEnum.LineType.Waveguide)
                {
                    // Set up the Waveguide Adjustment here
                    WaveGuideDataIn(MTEnum.LineTypeParameters.B10, refPlane.WaveGuideParams.Dielectric);
                    WaveGuideDataIn(MTEnum.LineTypeParameters.B0, refPlane.WaveGuideParams.CutOffFrequency);
                    // This is the waveguide counterpart: the dielectric and the cut-off frequency
                    // are fed in first, then tempFreqAdj is adjusted and copied the same way.
                    adjustWGFreq(tempFreqAdj);
                    for (int i = 0; i < NPoints; i++)
                    {
                        m_FreqAdjusted[i] = tempFreqAdj[i];
                    }
                }
            }
            // This reads the same T12 LENGTH parameter that PerformCal uses, so thru-based terms
            // use a matching thru length.
            this.ThruLength = GetCalStandardModelParam("T12", "LENGTH");

            if (ChannelAccessPoint != null)
            {
                myCalTypes = (Dictionary<MTEnum.CalPort, MTEnum.CalType>)ChannelAccessPoint.TrCalibrator.CalLists;
            }

            // Full two-port and TransSOLT models update every thru at once for the current
            // CalPort. Mixed models update each thru pair separately, and any other model gets no
            // thru update before the copy.
            if (base.ErrorModel == MTEnum.CalType.FullTwoPort ||
                base.ErrorModel == MTEnum.CalType.TransSOLT)
            {
                Perform_12T_Quad_ThruUpdate();
            }

            else if (base.ErrorModel == MTEnum.CalType.Mixed)
            {
                // The loop works from a copy of myThruPorts. Pairs that PerformCal's Mixed or
                // transmission branches already removed from myThruPorts are not revisited here.
                // CalPort is left at the last pair processed.
                myCalPorts = new List<MTEnum.CalPort>(myThruPorts);
                for (int k = 0; k < myCalPorts.Count; k++)
                {
                    CalPort = myCalPorts[k];
                    Perform_12T_Quad_ThruUpdate_2port(CalPort);
                }
            }

            // This copy runs for every ErrorModel, even when no branch above changed OCX.
            copyOCXtoMTQuad();
        }

        /// <summary>
        /// Runs the main calibration for the current ErrorModel. Each branch walks the ports in
        /// myCalTypes, sets CalPort, and dispatches on that port's calibration type. After every
        /// branch, OCX is copied out with copyOCXtoMTQuad. Any exception is rethrown as a
        /// CalException.
        /// </summary>
        public override void PerformCal()
        {
            try
            {
                AdjustFreqNow();
                string strTempLength = "T12";
                ThruLength = GetCalStandardModelParam(strTempLength, "LENGTH");

                if (ChannelAccessPoint != null)
                {
                    myCalTypes = (Dictionary<MTEnum.CalPort, MTEnum.CalType>)ChannelAccessPoint.TrCalibrator.CalLists;
                }

                MTEnum.CalType tempCalType;

                // ErrorModel values with no case here change nothing in OCX, but the copy after
                // the switch still runs.
                switch (ErrorModel)
                {
                    case MTEnum.CalType.FullTwoPort:
                    case MTEnum.CalType.TransSOLT:
                        {

                            // In the split-thru methods, the two two-port subsets are calibrated
                            // one by one, and the thru update runs once, after the second subset.
                            // The two method branches run the same steps.
                            if (this.calMethod == MTEnum.CalMethod.SOLT_P1_THRU_P1)
                            {
                                // The code relies on the dictionary listing the first subset's
                                // port before the second's. The term lists are reset only at the
                                // first subset, and they are consumed at the second.
                                myCalPorts = new List<MTEnum.CalPort>(this.myCalTypes.Keys);
                                for (int k = 0; k < myCalPorts.Count; k++)
                                {
                                    CalPort = myCalPorts[k];
                                    tempCalType = myCalTypes[myCalPorts[k]];
                                    // This resets the field term lists, not locals.
                                    // Perform_12T_Quad_ThruUpdate later reads this.doneTermsTS to
                                    // merge in what the subset calibrations finished.
                                    if (CalPort == ChannelAccessPoint.TrCalibrator.TwoPortCalSubSet[MTEnum.CalNum.First].PortSelection)
                                    {
                                        notDoneTermsTS = Load_Calc_Derive_Terms(MTEnum.CalPort.Port1234);
                                        doneTermsTS = new List<MTEnum.ErrorTerms>();
                                    }

                                    // Ports of any type other than these three still have their
                                    // enumyx and enumxy terms marked done below.
                                    if (tempCalType == MTEnum.CalType.FullOnePort)
                                    {
                                        Perform_Quad_Cal_2port();
                                    }
                                    else if (tempCalType == MTEnum.CalType.Mixed)
                                    {
                                        Perform_Quad_Cal_2port();
                                    }
                                    else if (tempCalType == MTEnum.CalType.FullTwoPort)
                                    {
                                        Perform_Quad_Cal_2port();
                                    }
                                    //Remove S21/S12
                                    notDoneTermsTS.Remove(this.enumyx);
                                    // Add does not check for existing entries, so a term can
                                    // appear more than once in the done list. Remove on a term
                                    // that is already gone just returns false.
                                    doneTermsTS.Add(enumyx);
                                    notDoneTermsTS.Remove(this.enumxy);
                                    doneTermsTS.Add(enumxy);

                                    // Once the second subset is done, CalPort is switched to the
                                    // four-port selection, so the thru update loads the four-port
                                    // term set and then skips the two subset thrus. CalPort stays
                                    // Port1234 for the rest of the loop.
                                    if (CalPort == ChannelAccessPoint.TrCalibrator.TwoPortCalSubSet[MTEnum.CalNum.Second].PortSelection)
                                    {
                                        CalPort = MTEnum.CalPort.Port1234;
                                        Perform_12T_Quad_ThruUpdate();
                                        Perform_Quad_Isolation();
                                    }
                                }
                            }
                            else if (this.calMethod == MTEnum.CalMethod.SOLT_P2_THRU_P1)
                            {
                                myCalPorts = new List<MTEnum.CalPort>(this.myCalTypes.Keys);

                                for (int k = 0; k < myCalPorts.Count; k++)
                                {
                                    CalPort = myCalPorts[k];
                                    tempCalType = myCalTypes[myCalPorts[k]];
                                    if (CalPort == ChannelAccessPoint.TrCalibrator.TwoPortCalSubSet[MTEnum.CalNum.First].PortSelection)
                                    {
                                        notDoneTermsTS = Load_Calc_Derive_Terms(MTEnum.CalPort.Port1234);
                                        doneTermsTS = new List<MTEnum.ErrorTerms>();
                                    }

                                    if (tempCalType == MTEnum.CalType.FullOnePort)
                                    {
                                        Perform_Quad_Cal_2port();
                                    }
                                    else if (tempCalType == MTEnum.CalType.Mixed)
                                    {
                                        Perform_Quad_Cal_2port();
                                    }
                                    else if (tempCalType == MTEnum.CalType.FullTwoPort)
                                    {
                                        Perform_Quad_Cal_2port();
                                    }
                                    //Remove S21/S12
                                    notDoneTermsTS.Remove(this.enumyx);
                                    doneTermsTS.Add(enumyx);
                                    notDoneTermsTS.Remove(this.enumxy);
                                    doneTermsTS.Add(enumxy);

                                    if (CalPort == ChannelAccessPoint.TrCalibrator.TwoPortCalSubSet[MTEnum.CalNum.Second].PortSelection)
                                    {
                                        CalPort = MTEnum.CalPort.Port1234;
                                        Perform_12T_Quad_ThruUpdate();
                                        Perform_Quad_Isolation();
                                    }
                                }
                            }
                            else
                            {
                                // Methods other than the split-thru ones solve all terms in one
                                // call and then add isolation.
                                Perform_Quad_Cal();
                                Perform_Quad_Isolation();
                            }
                        }
                        break;
                    // Each port here gets its own calibration by type, then its isolation terms.
                    // Types not listed, such as FullTwoPort or Refl_1P, get isolation only.
                    case MTEnum.CalType.Mixed:
                        {
                            myCalPorts = new List<MTEnum.CalPort>(this.myCalTypes.Keys);
                            for (int k = 0; k < myCalPorts.Count; k++)
                            {
                                this.CalPort = myCalPorts[k];
                                tempCalType = myCalTypes[myCalPorts[k]];
                                if (tempCalType == MTEnum.CalType.FullOnePort)
                                {
                                    Perform_Quad_Cal_2port();
                                }
                                else if (tempCalType == MTEnum.CalType.Mixed)
                                {
                                    Perform_Quad_Cal_2port();
                                }
                                else if (tempCalType == MTEnum.CalType.Isolation)
                                {
                                    Perform1P2PQuadCal(tempCalType);
                                }
                                else if (tempCalType == MTEnum.CalType.Refl_2P)
                                {
                                    Perform1P2PQuadCal(tempCalType);
                                }
                                else if (tempCalType == MTEnum.CalType.TransEQ)
                                {
                                    PerformTransFreqQuadCal(tempCalType);
                                }
                                else if (tempCalType == MTEnum.CalType.TransMQ)
                                {
                                    PerformTransFreqQuadCal(tempCalType);
                                }

                                // CalPort comes from myCalTypes keys, but PerformIsolationQuad
                                // fills slots only for two-port pairs. For any other key, the
                                // slots and names from the previous call are reused.
                                PerformIsolationQuad(CalPort);
                                // This drops the pair from myThruPorts, so the Mixed branch of
                                // PerformHybridCal later updates only thru pairs that this loop
                                // did not calibrate.
                                myThruPorts.Remove(CalPort);
                            }

                            break;
                        }
                    // These four models share one loop, so None and Suppress still get isolation
                    // terms for every listed port.
                    case MTEnum.CalType.TransEQ:
                    case MTEnum.CalType.TransMQ:
                    case MTEnum.CalType.Suppress:
                    case MTEnum.CalType.None:
                        {
                            myCalPorts = new List<MTEnum.CalPort>(this.myCalTypes.Keys);
                            for (int k = 0; k < myCalPorts.Count; k++)
                            {
                                this.CalPort = myCalPorts[k];
                                tempCalType = myCalTypes[myCalPorts[k]];
                                if (tempCalType == MTEnum.CalType.TransEQ)
                                {
                                    PerformTransFreqQuadCal(tempCalType);
                                }
                                else if (tempCalType == MTEnum.CalType.TransMQ)
                                {
                                    PerformTransFreqQuadCal(tempCalType);
                                }
                                else if (tempCalType == MTEnum.CalType.Suppress)
                                {
                                    // Suppress solves both transmission variants in a row, EQ
                                    // first and then MQ.
                                    PerformTransFreqQuadCal(MTEnum.CalType.TransEQ);
                                    PerformTransFreqQuadCal(MTEnum.CalType.TransMQ);
                                }

                                PerformIsolationQuad(CalPort);
                                myThruPorts.Remove(CalPort);
                            }
                            break;
                        }
                    // Only single-port keys are calibrated here; pair selections are passed over
                    // without error. Refl_1P runs full one-port calibrations.
                    case MTEnum.CalType.Refl_1P:
                        {
                            myCalPorts = new List<MTEnum.CalPort>(this.myCalTypes.Keys);
                            for (int k = 0; k < myCalPorts.Count; k++)
                            {
                                CalPort = myCalPorts[k];
                                if (CalPort == MTEnum.CalPort.Port1)
                                {
                                    Perform1PCal(1);           //S1
                                }
                                else if (CalPort == MTEnum.CalPort.Port2)
                                {
                                    Perform1PCal(2);           //S2
                                }
                                else if (CalPort == MTEnum.CalPort.Port3)
                                {
                                    Perform1PCal(3);           //S3
                                }
                                else if (CalPort == MTEnum.CalPort.Port4)
                                {
                                    Perform1PCal(4);           //S4
                                }
                            }

                            break;
                        }
                    // This branch is the same as Refl_1P, except that it runs a one-port response
                    // calibration per single port.
                    case MTEnum.CalType.Refl_1P1:
                        {
                            myCalPorts = new List<MTEnum.CalPort>(this.myCalTypes.Keys);
                            for (int k = 0; k < myCalPorts.Count; k++)
                            {
                                CalPort = myCalPorts[k];
                                if (CalPort == MTEnum.CalPort.Port1)
                                {
                                    Perform1PResponseCal(1);           //1PR1
                                }
                                else if (CalPort == MTEnum.CalPort.Port2)
                                {
                                    Perform1PResponseCal(2);           //1PR2
                                }
                                else if (CalPort == MTEnum.CalPort.Port3)
                                {
                                    Perform1PResponseCal(3);           //1PR3
                                }
                                else if (CalPort == MTEnum.CalPort.Port4)
                                {
                                    Perform1PResponseCal(4);           //1PR4
                                }
                            }

                            break;
                        }
                }

                // Copies the solved terms out for every handled ErrorModel. This copy runs for no
                // error model unless no exception occurred above.
                copyOCXtoMTQuad();
            }
            catch
            {
                // The fixed message replaces whatever failed above, including a missing dictionary
                // key or a failed helper.
                throw new CalException("CalSOLT: Problem in PerformCal");
            }
        }

        /// <summary>
        /// Reports how well the stored calibration holds up for the current ErrorModel and CalPort.
        /// Models with no check, and split-thru SOLT_P2_THRU_P1, return Undefined.
        /// </summary>
        public override MTEnum.CalStatus PerformAssurance()
        {
            MTEnum.CalStatus enumAssureStatus = MTEnum.CalStatus.Undefined;

            if (ChannelAccessPoint != null)
            {
                myCalTypes = (Dictionary<MTEnum.CalPort, MTEnum.CalType>)ChannelAccessPoint.TrCalibrator.CalLists;
            }

            // myCalTypes is still refreshed before this early return.
            if (this.calMethod == MTEnum.CalMethod.SOLT_P2_THRU_P1)
            {
                return enumAssureStatus;
            }

            switch (this.ErrorModel)
            {
                case MTEnum.CalType.FullTwoPort:
                    {
                        // CalPort is overwritten with the second subset's pair, and it keeps that
                        // value after the method returns.
                        this.CalPort = ChannelAccessPoint.TrCalibrator.TwoPortCalSubSet[MTEnum.CalNum.Second].PortSelection;
                        enumAssureStatus = Perform_12TAssurance_quad(CalPort);
                        break;
                    }
                case MTEnum.CalType.Mixed:
                    {
                        // The Dictionary indexer throws KeyNotFoundException if CalPort is not a
                        // key. This method does not catch it. Types not listed leave the result
                        // Undefined.
                        MTEnum.CalType enumCalTypeAssurance = myCalTypes[CalPort];
                        if (enumCalTypeAssurance == MTEnum.CalType.FullOnePort)
                        {
                            enumAssureStatus = Perform_12TAssurance_quad(CalPort);
                        }
                        else if (enumCalTypeAssurance == MTEnum.CalType.Mixed)
                        {
                            enumAssureStatus = Perform_12TAssurance_quad(CalPort);
                        }
                        else if (enumCalTypeAssurance == MTEnum.CalType.Isolation)
                        {
                            enumAssureStatus = MTEnum.CalStatus.Undefined;
                        }
                        else if (enumCalTypeAssurance == MTEnum.CalType.Refl_2P)
                        {
                            enumAssureStatus = MTEnum.CalStatus.Undefined;
                        }
                        break;
                    }
                case MTEnum.CalType.FullOnePort:
                    {
                        //this.CalPort set first
                        enumAssureStatus = Perform_12TAssurance();
                        break;
                    }
                case MTEnum.CalType.Refl_1P:
                    {
                        // Refl_1P uses the quad assurance for ports 1 to 4. Any other CalPort,
                        // including pairs, returns Undefined.
                        if (this.CalPort == MTEnum.CalPort.Port1)
                        {
                            enumAssureStatus = Perform1PAssurance_quad(1);        //S1
                        }
                        else if (this.CalPort == MTEnum.CalPort.Port2)
                        {
                            enumAssureStatus = Perform1PAssurance_quad(2);        //S2
                        }
                        else if (this.CalPort == MTEnum.CalPort.Port3)
                        {
                            enumAssureStatus = Perform1PAssurance_quad(3);        //S3
                        }
                        else if (this.CalPort == MTEnum.CalPort.Port4)
                        {
                            enumAssureStatus = Perform1PAssurance_quad(4);        //S4
                        }

                        break;
                    }
                case MTEnum.CalType.Refl_2P1:
                    {
                        if (this.CalPort == MTEnum.CalPort.Port1)
                        {
                            enumAssureStatus = Perform1PAssurance(1);        //S11
                        }
                        else if (this.CalPort == MTEnum.CalPort.Port2)
                        {
                            enumAssureStatus = Perform1PAssurance(2);        //S22
                        }
                        break;
                    }
                case MTEnum.CalType.Refl_2P2:
                    {
                        // Both ports are always checked. The result keeps port 1's status unless
                        // that status is OK, in which case port 2's status is used. For example,
                        // Failed then OK gives Failed, and OK then Failed gives Failed.
                        enumAssureStatus = Perform1PAssurance(1);
                        MTEnum.CalStatus port2Status = Perform1PAssurance(2);
                        if (enumAssureStatus == MTEnum.CalStatus.OK)
                        {
                            enumAssureStatus = port2Status;
                        }
                        break;
                    }
                case MTEnum.CalType.Isolation:
                    {
                        // Isolation checks port 1 only, and Refl_2P below checks port 2 only.
                        // Neither looks at CalPort.
                        enumAssureStatus = Perform1PAssurance(1);
                        break;
                    }
                case MTEnum.CalType.Refl_2P:
                    {
                        enumAssureStatus = Perform1PAssurance(2);
                        break;
                    }
                case MTEnum.CalType.TransEQ:       // don't need because returned enum to default of Undefined
                    {
                        break;
                    }
                case MTEnum.CalType.TransMQ:           // don't need because returned enum to default of Undefined
                    {
                        break;
                    }
                case MTEnum.CalType.Suppress:        // don't need because returned enum to default of Undefined
                    {
                        break;
                    }
                // Response and Invalid fall through to the default Undefined status, the same way
                // the three transmission types above do.
                case MTEnum.CalType.Response:
                    {
                        break;
                    }
                case MTEnum.CalType.Invalid:
                    {
                        break;
                    }
            }

            // Any ErrorModel with no case, such as Refl_1P1, also reaches this line and returns
            // Undefined.
            return enumAssureStatus;
        }
    }
}
