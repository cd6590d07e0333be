/*
 * Builds calibration, calibration-standard, circuit-model and application objects from enum
 * selectors, so callers never construct the concrete classes themselves. CalFactory either creates
 * a fresh cal for a chosen method and error model, or recalls one by copying stored error terms
 * out of the coefficient tables reached through its channel access point. The recall paths size
 * the cal first, then load the frequency list, then load the terms. The other three factories are
 * stateless switches that return a model sized to a point count, or null for selectors they don't
 * map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CenterSpace.NMath.Core;

using AC_MiddleTierPublic;
using AC_MiddleTierPublic.PostProcessing.Calibration;
using AC_MiddleTierPublic.MTEnum;

namespace Rendalor.Calibration
{
    //This class builds the cal objects

    [Serializable]
    public class CalFactory
    {
        /// <summary>
        /// Shared by every cal this factory creates or recalls. It stays null when the
        /// parameterless constructor is used.
        /// </summary>
        IChannelAccessPoint channelAccessPoint;

        /// <summary>
        /// Set only by the constructor that takes an access point. createCal tests it before
        /// calling init(channelAccessPoint). RecallCal and RecallFactoryCal do not test it, so they
        /// need a factory built with an access point.
        /// </summary>
        private bool bAccessPoint;

        //This ChannelAccessPoint goes around and fetches all the data from the ErrorTermTable tables.

        public CalFactory()
        {
            // Without an access point, createCal returns cals that skip init, and the caller must
            // set them up.
            bAccessPoint = false;
        }

        /// <summary>
        /// Every cal created afterwards is initialised against this access point, and the recall
        /// methods read their tables through it.
        /// </summary>
        public CalFactory(IChannelAccessPoint channelAccessPoint)
        {
            this.channelAccessPoint = channelAccessPoint;
            this.bAccessPoint = true;
        }

        #region CreateCal
        /// <summary>
        /// Chooses the cal class from the method alone and records no error model. SSLT1 and SSLT2
        /// both give CalSSLT. LRX1, LRM1 and LRM1Verify give CalLRX, and so does any method not
        /// listed, for example SOLR1Verify if such a value exists. SOLR1 gives CalSOLR here, while
        /// the CalType overload routes SOLR1 to the SOLT classes.
        /// </summary>
        private BaseCal createCal(CalMethod myCalMethod, NIVNAModel renroTixModel)
        {
            BaseCal retVal;

            switch (myCalMethod)
            {
                case CalMethod.SOLT1:
                case CalMethod.SOLT1Verify:

                    retVal = new CalSOLT(renroTixModel);

                    break;

                case CalMethod.SSLT1:

                    retVal = new CalSSLT(renroTixModel);

                    break;

                case CalMethod.SSLT2:
                    retVal = new CalSSLT(renroTixModel);
                    break;

                case CalMethod.LRX1:
                case CalMethod.LRM1:
                case CalMethod.LRM1Verify:

                    retVal = new CalLRX(renroTixModel);

                    break;

                case CalMethod.TopShelf:
                    retVal = new CalTopShelf(renroTixModel);
                  
                    break;

                case CalMethod.SOLR1:

                    retVal = new CalSOLR(renroTixModel);
                    break;

                default:
                    retVal = new CalLRX(renroTixModel);
                    break;

            }

            // The method is stored after construction, so SOLT1Verify and SOLT1 produce the same
            // class but can still be told apart on the result.
            retVal.calMethod = myCalMethod;
            // NONE marks a cal that was ordered without an error model, unlike the overload below,
            // which stores the requested CalType.
            retVal.ErrorModel = CalType.NONE;

            // init runs last, after calMethod and ErrorModel are assigned, so it sees the final
            // method and model.
            if (this.bAccessPoint)
            {
                retVal.init(channelAccessPoint);
            }

            return retVal;


        }

        /// <summary>
        /// Chooses between a two-port class and its four-port "4" variant from the method family
        /// and the error model. For SOLT and SSLT, six CalTypes (six, eight, twelve, fourteen,
        /// fifteen and sixteen term) select the 4 variant. For LRX only six, eight and twelve term
        /// do, and fourteen term falls back to CalLRX. Any method outside the listed families gives
        /// CalSOLT, where the other overload defaults to CalLRX.
        /// </summary>
        private BaseCal createCal(CalMethod myCalMethod, CalType myCalType, NIVNAModel renroTixModel)
        {
            BaseCal retVal;

            switch (myCalMethod)
            {
                case CalMethod.SOLT1:
                case CalMethod.SOLR1:
                case CalMethod.SOLT1Verify:

                    // The six-term model is the only branch that also sets CalPort to PORT_1234.
                    // The other multiport models keep whatever CalPort the constructor left.
                    if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_SIX_TERM)
                    {
                        retVal = new CalSOLT4(renroTixModel);
                        retVal.CalPort = CalPort.PORT_1234;
                    }
                    else if (myCalType == CalType.FULL_2_PORT_1_RECEIVER_EIGHT_TERM)
                    {
                        retVal = new CalSOLT4(renroTixModel);
                    }
                    else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_TWELVE_TERM)
                    {
                        retVal = new CalSOLT4(renroTixModel);
                    }
                    else if (myCalType == CalType.FULL_2_PORT_1_RECEIVER_FOURTEEN_TERM)
                    {
                        retVal = new CalSOLT4(renroTixModel);
                    }
                    else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_FIFTEEN_TERM)
                    {
                        retVal = new CalSOLT4(renroTixModel);
                    }
                    else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_SIXTEEN_TERM)
                    {
                        retVal = new CalSOLT4(renroTixModel);
                    }
                    else
                    {
                        retVal = new CalSOLT(renroTixModel);
                    }

                    break;

                case CalMethod.SSLT1:
                case CalMethod.SSLT2:

                    // Same split as the SOLT branch: six-term gets PORT_1234, the other five
                    // multiport models get CalSSLT4 with the default port, and everything else
                    // gets CalSSLT.
                    if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_SIX_TERM)
                    {
                        retVal = new CalSSLT4(renroTixModel);
                        retVal.CalPort = CalPort.PORT_1234;
                    }
                    else if (myCalType == CalType.FULL_2_PORT_1_RECEIVER_EIGHT_TERM)
                    {
                        retVal = new CalSSLT4(renroTixModel);
                    }
                    else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_TWELVE_TERM)
                    {
                        retVal = new CalSSLT4(renroTixModel);
                    }
                    else if (myCalType == CalType.FULL_2_PORT_1_RECEIVER_FOURTEEN_TERM)
                    {
                        retVal = new CalSSLT4(renroTixModel);
                    }
                    else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_FIFTEEN_TERM)
                    {
                        retVal = new CalSSLT4(renroTixModel);
                    }
                    else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_SIXTEEN_TERM)
                    {
                        retVal = new CalSSLT4(renroTixModel);
                    }
                    else
                    {
                        retVal = new CalSSLT(renroTixModel);
                    }

                    break;


                case CalMethod.LRX1:
                case CalMethod.LRM1:
                case CalMethod.LRM1Verify:

                    // Only three models reach CalLRX4 here. For example,
                    // FULL_2_PORT_2_RECEIVER_SIXTEEN_TERM with LRM1 takes the else branch and
                    // yields a two-port CalLRX.
                    if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_SIX_TERM)
                    {
                        retVal = new CalLRX4(renroTixModel);
                        retVal.CalPort = CalPort.PORT_1234;
                    }
                    else if (myCalType == CalType.FULL_2_PORT_1_RECEIVER_EIGHT_TERM)
                    {
                        retVal = new CalLRX4(renroTixModel);
                    }
                    else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_TWELVE_TERM)
                    {
                        retVal = new CalLRX4(renroTixModel);
                    }
                    else
                    {
                        retVal = new CalLRX(renroTixModel);
                    }

                    break;

                case CalMethod.TopShelf:

                    // TopShelf follows the SOLT and SSLT pattern, with all six multiport models
                    // mapped to CalTopShelf4.
                    if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_SIX_TERM)
                    {
                        retVal = new CalTopShelf4(renroTixModel);
                        retVal.CalPort = CalPort.PORT_1234;
                    }
                    else if (myCalType == CalType.FULL_2_PORT_1_RECEIVER_EIGHT_TERM)
                    {
                        retVal = new CalTopShelf4(renroTixModel);
                    }
                    else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_TWELVE_TERM)
                    {
                        retVal = new CalTopShelf4(renroTixModel);
                    }
                    else if (myCalType == CalType.FULL_2_PORT_1_RECEIVER_FOURTEEN_TERM)
                    {
                        retVal = new CalTopShelf4(renroTixModel);
                    }
                    else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_FIFTEEN_TERM)
                    {
                        retVal = new CalTopShelf4(renroTixModel);
                    }
                    else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_SIXTEEN_TERM)
                    {
                        retVal = new CalTopShelf4(renroTixModel);
                    }
                    else
                    {
                        retVal = new CalTopShelf(renroTixModel);
                    }

                    break;



                default:
                    retVal = new CalSOLT(renroTixModel);
                    break;

            }

            retVal.calMethod = myCalMethod;
            // Unlike the method-only overload, the requested error model is stored on the cal, so
            // later code can read which multiport layout was asked for.
            retVal.ErrorModel = myCalType;

            if (this.bAccessPoint)
            {
                retVal.init(channelAccessPoint);
            }

            return retVal;


        }
        #endregion CreateCal

        #region OrderCal

        // if you decide to ignore the cal type when you call the recall cal you get the END result based on the calibration ordered rather than the cal
        // in the disk.
        public BaseCal orderCal(CalMethod myCalMethod, NIVNAModel renroTixModel)
        {

            // The result's ErrorModel is NONE whatever calibration is stored, because only the
            // method is passed on.
            return this.createCal(myCalMethod, renroTixModel);
        }

        // order based on my cal method
        public BaseCal orderCal(CalMethod myCalMethod, CalType myCalType, NIVNAModel renroTixModel)
        {

            // Passes the CalType through, so a multiport CalType can give a 4-port class.
            return this.createCal(myCalMethod, myCalType, renroTixModel);
        }

        // create a default SOLT cal
        public BaseCal orderCal(NIVNAModel renroTixModel)
        {
            // SOLT1 through the method-only path gives a CalSOLT with ErrorModel NONE.
            return this.createCal(CalMethod.SOLT1, renroTixModel);
        }


        /// <summary>
        /// Fixes the method to SOLT1, so the CalType alone decides between CalSOLT4 and CalSOLT.
        /// </summary>
        public BaseCal orderCal(CalType myCalType, NIVNAModel renroTixModel)
        {
            return this.createCal(CalMethod.SOLT1, myCalType, renroTixModel);
        }


        #endregion OrderCal

        #region recallCals

        // wanted for middle tier -> recall the cal in the ATN_Parameters not the one based on the model value.
        public BaseCal RecallCal(NIVNAModel renroTixModel)
        {
            // Always builds a two-port CalSOLT, whatever CalType the calibrator holds. It reads
            // TrCalibrator and RFCalCoefficientsTable through channelAccessPoint, so the factory
            // must have been built with one.
            BaseCal retVal;
            retVal = new CalSOLT(renroTixModel);

            // Assigned directly instead of through init(channelAccessPoint), and before the sizing
            // init call below.
            retVal.ChannelAccessPoint = this.channelAccessPoint;
            // The error model comes from the calibrator's stored cal type, so it can name a
            // multiport model even though the object is a two-port CalSOLT.
            retVal.ErrorModel = this.channelAccessPoint.TrCalibrator.CalType;
            // Sized by the coefficient table's point count with 2 as the second argument, before
            // any data is loaded. The CalType overload passes 4 here for multiport models.
            retVal.init(this.channelAccessPoint.RFCalCoefficientsTable.NumPoints, 2);

            retVal.IncludeIsolation = this.channelAccessPoint.TrCalibrator.IncludeIsolation;

            // The frequency list is loaded ahead of the terms, with the same point count used in
            // init.
            retVal.DataIn("FREQ", this.channelAccessPoint.RFCalCoefficientsTable.FrequencyList.ToArray());

            // Twelve terms are copied in fixed pairs: OC1 to OC4 are port 1 directivity, match,
            // source tracking and load tracking; OC5 to OC8 are the same four for port 2; OC9 to
            // OC12 are the receiver terms. Renaming an OC key or reordering a pair changes which
            // stored term fills which slot.
            retVal.copyTermIn("OC1", ErrorTerms.cDir1);
            retVal.copyTermIn("OC2", ErrorTerms.cMatch1);
            retVal.copyTermIn("OC3", ErrorTerms.cSrc1Trk);
            retVal.copyTermIn("OC4", ErrorTerms.eLD1Trk);

            retVal.copyTermIn("OC5", ErrorTerms.cDir2);
            retVal.copyTermIn("OC6", ErrorTerms.cMatch2);
            retVal.copyTermIn("OC7", ErrorTerms.cSrc2Trk);
            retVal.copyTermIn("OC8", ErrorTerms.eLD2Trk);

            retVal.copyTermIn("OC9", ErrorTerms.cIframeRN1);
            retVal.copyTermIn("OC10", ErrorTerms.cIframeRN2);
            retVal.copyTermIn("OC11", ErrorTerms.cQframeRN1);
            retVal.copyTermIn("OC12", ErrorTerms.cQframeRN2);

            return retVal;
        }

        // accepting the calType to figure out correct cal
        // the other recallCal function it will simply get the model's cal.
        public BaseCal RecallCal(CalType myCalType, NIVNAModel renroTixModel)
        {
            // Recalls using a CalType supplied by the caller. That CalType picks the class, the
            // init size and the extra terms, while ErrorModel is still read from the calibrator.
            // For example, FULL_2_PORT_2_RECEIVER_FIFTEEN_TERM gives CalSOLT4, nError 4, all 40 OC
            // terms and one FULL_2_PORT_R1 entry per stored port.
            BaseCal retVal;
            // nError is both the second init argument and the switch that decides whether terms
            // OC13 to OC40 and the port list are loaded. It stays 2 for any CalType outside the
            // six multiport models.
            int nError = 2; // start with 2

            // Each of the six multiport models gets the same class and nError. Only the port-list
            // step further down treats them differently.
            if(myCalType == CalType.FULL_2_PORT_2_RECEIVER_SIX_TERM) 
            {
                retVal = new CalSOLT4(renroTixModel);
                nError = 4;
            }
            else if (myCalType == CalType.FULL_2_PORT_1_RECEIVER_EIGHT_TERM)
            {
                retVal = new CalSOLT4(renroTixModel);
                nError = 4;
            }
            else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_TWELVE_TERM) 
            {
                retVal = new CalSOLT4(renroTixModel);
                nError = 4;
            }
            else if(myCalType == CalType.FULL_2_PORT_1_RECEIVER_FOURTEEN_TERM)
            {
                retVal = new CalSOLT4(renroTixModel);
                nError = 4;
            }
            else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_FIFTEEN_TERM)
            {
                retVal = new CalSOLT4(renroTixModel);
                nError = 4;
            }
            else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_SIXTEEN_TERM)
            {
                retVal = new CalSOLT4(renroTixModel);
                nError = 4;
            }
            else 
            {
                retVal = new CalSOLT(renroTixModel);
            }
            
            // From here the steps match RecallCal(NIVNAModel) except for the nError passed to
            // init, so the two methods must be changed together.
            retVal.ChannelAccessPoint = this.channelAccessPoint;
            retVal.ErrorModel = this.channelAccessPoint.TrCalibrator.CalType;
            retVal.init(this.channelAccessPoint.RFCalCoefficientsTable.NumPoints, nError);

            retVal.IncludeIsolation = this.channelAccessPoint.TrCalibrator.IncludeIsolation;

            retVal.DataIn("FREQ", this.channelAccessPoint.RFCalCoefficientsTable.FrequencyList.ToArray());

            retVal.copyTermIn("OC1", ErrorTerms.cDir1);
            retVal.copyTermIn("OC2", ErrorTerms.cMatch1);
            retVal.copyTermIn("OC3", ErrorTerms.cSrc1Trk);
            retVal.copyTermIn("OC4", ErrorTerms.eLD1Trk);

            retVal.copyTermIn("OC5", ErrorTerms.cDir2);
            retVal.copyTermIn("OC6", ErrorTerms.cMatch2);
            retVal.copyTermIn("OC7", ErrorTerms.cSrc2Trk);
            retVal.copyTermIn("OC8", ErrorTerms.eLD2Trk);

            retVal.copyTermIn("OC9", ErrorTerms.cIframeRN1);
            retVal.copyTermIn("OC10", ErrorTerms.cIframeRN2);
            retVal.copyTermIn("OC11", ErrorTerms.cQframeRN1);
            retVal.copyTermIn("OC12", ErrorTerms.cQframeRN2);

            // For multiport recall, 28 more terms follow the base 12, giving 40 in total: OC13 to
            // OC24 repeat the port 1, port 2 and receiver pattern for the "_4" terms, then the
            // port 3 and port 4 quads, then eight receiver terms.
            if (nError == 4)
            {
                retVal.copyTermIn("OC13", ErrorTerms.cDir1_4);
                retVal.copyTermIn("OC14", ErrorTerms.cMatch1_4);
                retVal.copyTermIn("OC15", ErrorTerms.cSrc1Trk_4);
                retVal.copyTermIn("OC16", ErrorTerms.eLD1Trk_4);

                retVal.copyTermIn("OC17", ErrorTerms.cDir2_4);
                retVal.copyTermIn("OC18", ErrorTerms.cMatch2_4);
                retVal.copyTermIn("OC19", ErrorTerms.cSrc2Trk_4);
                retVal.copyTermIn("OC20", ErrorTerms.eLD2Trk_4);

                retVal.copyTermIn("OC21", ErrorTerms.cIframeRN1_4);
                retVal.copyTermIn("OC22", ErrorTerms.cIframeRN2_4);
                retVal.copyTermIn("OC23", ErrorTerms.cQframeRN1_4);
                retVal.copyTermIn("OC24", ErrorTerms.cQframeRN2_4);

                // port 3
                retVal.copyTermIn("OC25", ErrorTerms.eDir3xx);
                retVal.copyTermIn("OC26", ErrorTerms.eMatch3xx);
                retVal.copyTermIn("OC27", ErrorTerms.eSrcTrk3xx);
                retVal.copyTermIn("OC28", ErrorTerms.eLD3xxTrk);

                // port 4
                retVal.copyTermIn("OC29", ErrorTerms.eDir4xx);
                retVal.copyTermIn("OC30", ErrorTerms.eMatch4xx);
                retVal.copyTermIn("OC31", ErrorTerms.eSrcTrk4xx);
                retVal.copyTermIn("OC32", ErrorTerms.eLD4xxTrk);

                // Receiver S34 and S24 terms
                retVal.copyTermIn("OC33", ErrorTerms.eIframeRN3);
                retVal.copyTermIn("OC34", ErrorTerms.eIframeRN4);
                retVal.copyTermIn("OC35", ErrorTerms.eQframeRN3);
                retVal.copyTermIn("OC36", ErrorTerms.eQframeRN4);

                retVal.copyTermIn("OC37", ErrorTerms.eIframeRN3_4);
                retVal.copyTermIn("OC38", ErrorTerms.eIframeRN4_4);
                retVal.copyTermIn("OC39", ErrorTerms.eQframeRN3_4);
                retVal.copyTermIn("OC40", ErrorTerms.eQframeRN4_4);

                // writeCal4 runs after all 40 terms are in place and before any port type is
                // added.
                retVal.writeCal4();

                // The empty dictionary is replaced on the next line, so d refers to the
                // calibrator's own CalLists.
                Dictionary<CalPort, CalType> d = new Dictionary<CalPort, CalType>();
                d = channelAccessPoint.TrCalibrator.ExistingCal.CalLists;
                // The keys are copied to a list so they can be walked by index while CalLists is
                // indexed again inside the loop.
                List<CalPort> keysCal = new List<CalPort>(d.Keys);

                // Only four models add port types. Fourteen term labels every stored port
                // FULL_2_PORT_2_R1, fifteen term labels them FULL_2_PORT_R1, and twelve and
                // sixteen term copy each port's stored CalType. Six and eight term add none. An
                // empty CalLists adds nothing in every case.
                if (myCalType == CalType.FULL_2_PORT_1_RECEIVER_FOURTEEN_TERM)
                {
                    for (int i = 0; i < keysCal.Count; i++)
                    {
                        retVal.addPortType(keysCal[i], CalType.FULL_2_PORT_2_R1);
                    }
                }
                else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_TWELVE_TERM)
                {
                    for (int i = 0; i < keysCal.Count; i++)
                    {
                        // Reads the stored CalType for the same key, so the recalled cal keeps the
                        // per-port types exactly as saved.
                        retVal.addPortType(keysCal[i],
                            channelAccessPoint.TrCalibrator.ExistingCal.CalLists[keysCal[i]]);
                    }
                }
                else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_FIFTEEN_TERM)
                {
                    for (int i = 0; i < keysCal.Count; i++)
                    {
                        retVal.addPortType(keysCal[i], CalType.FULL_2_PORT_R1);
                    }
                }
                else if (myCalType == CalType.FULL_2_PORT_2_RECEIVER_SIXTEEN_TERM)
                {
                    for (int i = 0; i < keysCal.Count; i++)
                    {
                        retVal.addPortType(keysCal[i],
                           channelAccessPoint.TrCalibrator.ExistingCal.CalLists[keysCal[i]]);
                    }
                }

             }            

            return retVal;

          }

        /// <summary>
        /// Builds a two-port CalSOLT from the factory coefficient table instead of
        /// RFCalCoefficientsTable. The eight factory terms are not loaded with copyTermIn; they are
        /// handed to setupRFFactoryCorrection as lists. IncludeIsolation is not set on this path.
        /// </summary>
        public BaseCal RecallFactoryCal(NIVNAModel renroTixModel)
        {
            BaseCal retVal;
            retVal = new CalSOLT(renroTixModel);

            retVal.ChannelAccessPoint = this.channelAccessPoint;
            retVal.ErrorModel = this.channelAccessPoint.TrCalibrator.CalType;
            // Sized from the factory table, which can hold a different point count from the user
            // table used by RecallCal.
            retVal.init(this.channelAccessPoint.FactoryRFCalCoefficientsTable.NumPoints, 2);

            retVal.DataIn("FREQ", this.channelAccessPoint.FactoryRFCalCoefficientsTable.FrequencyList.ToArray());

            //Port1Loss
            List<FloatComplex> fctPort1Loss = new List<FloatComplex>();
            // Each loop reads entries 0 to NPoints-1 of one factory term, so every term's
            // DataValue must hold at least NPoints entries. The comment above each loop gives the
            // role that term plays in the factory correction.
            for (int i = 0; i < retVal.NPoints; i++)
            {
                fctPort1Loss.Add(retVal.ChannelAccessPoint.FactoryRFCalCoefficientsTable[ErrorTerms.eLD1Trk].DataValue[i]);
            }
            //Port2Loss
            List<FloatComplex> fctPort2Loss = new List<FloatComplex>();
            for (int i = 0; i < retVal.NPoints; i++)
            {
                fctPort2Loss.Add(retVal.ChannelAccessPoint.FactoryRFCalCoefficientsTable[ErrorTerms.eLD2Trk].DataValue[i]);
            }
            //Thru1Loss
            List<FloatComplex> fctThru1Loss = new List<FloatComplex>();
            for (int i = 0; i < retVal.NPoints; i++)
            {
                fctThru1Loss.Add(retVal.ChannelAccessPoint.FactoryRFCalCoefficientsTable[ErrorTerms.cIframeRN1].DataValue[i]);
            }
            //Thru2Loss
            List<FloatComplex> fctThru2Loss = new List<FloatComplex>();
            for (int i = 0; i < retVal.NPoints; i++)
            {
                fctThru2Loss.Add(retVal.ChannelAccessPoint.FactoryRFCalCoefficientsTable[ErrorTerms.cIframeRN2].DataValue[i]);
            }
            //Port1CableLength
            List<FloatComplex> fctCableLength1 = new List<FloatComplex>();
            for (int i = 0; i < retVal.NPoints; i++)
            {
                fctCableLength1.Add(retVal.ChannelAccessPoint.FactoryRFCalCoefficientsTable[ErrorTerms.cSrc1Trk].DataValue[i]);
            }
            //Port2CableLength
            List<FloatComplex> fctCableLength2 = new List<FloatComplex>();
            for (int i = 0; i < retVal.NPoints; i++)
            {
                fctCableLength2.Add(retVal.ChannelAccessPoint.FactoryRFCalCoefficientsTable[ErrorTerms.cSrc2Trk].DataValue[i]);
            }
            //Port1RF
            List<FloatComplex> fctPort1RF = new List<FloatComplex>();
            for (int i = 0; i < retVal.NPoints; i++)
            {
                fctPort1RF.Add(retVal.ChannelAccessPoint.FactoryRFCalCoefficientsTable[ErrorTerms.cDir1].DataValue[i]);
            }
            //Port1LO
            List<FloatComplex> fctPort1LO = new List<FloatComplex>();
            for (int i = 0; i < retVal.NPoints; i++)
            {
                fctPort1LO.Add(retVal.ChannelAccessPoint.FactoryRFCalCoefficientsTable[ErrorTerms.cMatch1].DataValue[i]);
            }

            // The lists are passed in an order that differs from the order they were built: cable
            // length 1, thru 2 loss, port 1 loss, thru 1 loss, port 1 RF, cable length 2, port 1
            // LO, port 2 loss. This argument order decides which stored term fills which role.
            retVal.setupRFFactoryCorrection(this.channelAccessPoint.FactoryRFCalCoefficientsTable.FrequencyList, fctCableLength1,
                fctThru2Loss, fctPort1Loss, fctThru1Loss, fctPort1RF, fctCableLength2, fctPort1LO, fctPort2Loss);

            return retVal;

        }

        #endregion recallCals
        
    }

    /// <summary>
    /// Maps a calibration-standard enum to a standard model sized to nPoints. The class holds no
    /// state, so one instance can serve any number of calls.
    /// </summary>
    [Serializable]
    public class CalDeviceFactory
    {

        /// <summary>
        /// Load and Load_Fixed both yield LoadModel, and any standard not listed returns null,
        /// which callers must check for.
        /// </summary>
        private CalStandardModel createCalDevice(CalStandard myCalStandard, int nPoints)
        {
            CalStandardModel retVal;

            switch (myCalStandard)
            {
                case CalStandard.Load:
                case CalStandard.Load_Fixed:
                    retVal = new LoadModel(nPoints);
                    return retVal;

                case CalStandard.Open:
                    retVal = new OpenModel(nPoints);
                    return retVal;
                
                case CalStandard.Short:
                    retVal = new ShortModel(nPoints);
                    return retVal;

                case CalStandard.Thru:
                    retVal = new ThruModel(nPoints);
                    return retVal;
                
                case CalStandard.Line:
                    retVal = new LineModel(nPoints);
                    return retVal;

                case CalStandard.Assurance:
                    retVal = new AssuranceModel(nPoints);
                    return retVal;

                default:
                    return null;
            }
        }

        #region OrderDevice
        public CalStandardModel orderCalDevice(CalStandard myCalStandard, int nPoints)
        {

            // Any CalStandard without a case comes back as null instead of raising an error.
            return this.createCalDevice(myCalStandard, nPoints);
        }

        #endregion OrderDevice

    }

    /// <summary>
    /// Builds circuit models, either empty and sized to a point count or filled from two-port or
    /// four-port S-parameter data. The two-port and four-port paths use separate mappings from
    /// CircuitType.
    /// </summary>
    public class CalCircuitFactory
    {

        /// <summary>
        /// TLINE and NULLMODEL get their own classes. Each of the ten two-element types is passed
        /// to RLC_Model with the CircuitType, so that model receives the topology. Any other value
        /// returns null, including the "_4" types meant for the four-port path.
        /// </summary>
        private CalCircuitModel createCalCircuit(CircuitType myCalCircuit, int nPoints)
        {
            CalCircuitModel cm;

            if (myCalCircuit == CircuitType.TLINE)
            {
                cm = new T_Line_Model(nPoints);
                return cm;

            }
            else if (myCalCircuit == CircuitType.NULLMODEL)
            {
                cm = new NULL_Model(nPoints);
                return cm;

            }
            else if (myCalCircuit == CircuitType.CAP_RESISTOR ||
                myCalCircuit == CircuitType.CAP_INDUCTOR ||
                myCalCircuit == CircuitType.RES_CAPACITOR ||
                myCalCircuit == CircuitType.RES_INDUCTOR ||
                myCalCircuit == CircuitType.INDUCTOR_CAPACITOR ||
                myCalCircuit == CircuitType.INDUCTOR_RESISTOR)
            {
                cm = new RLC_Model(nPoints, myCalCircuit);
                return cm;

            }
            else if (myCalCircuit == CircuitType.TWO_CAP_SERIES_PARALLEL ||
                myCalCircuit == CircuitType.TWO_CAP_PARALLEL_SERIES)
            {
                cm = new RLC_Model(nPoints, myCalCircuit);
                return cm;
            }
            else if (myCalCircuit == CircuitType.TWO_IND_SERIES_PARALLEL ||
                myCalCircuit == CircuitType.TWO_IND_PARALLEL_SERIES)
            {
                cm = new RLC_Model(nPoints, myCalCircuit);
                return cm;
            }


            else
            {
                return null;
            }

        }

        /// <summary>
        /// Only the four-port types listed map to classes: NULLMODEL, three "_4" two-element types
        /// and TLINE_4. Any other value, such as TLINE, returns null. Every returned model also
        /// gets setType with the requested CircuitType.
        /// </summary>
        private CalCircuitModel createS4PCalCircuit(CircuitType myCalCircuit, int nPoints)
        {
            CalCircuitModel cm;

            if (myCalCircuit == CircuitType.NULLMODEL)
            {
                cm = new NULL4_Model(nPoints);
                cm.setType(myCalCircuit);
                return cm;
            }
            else if (myCalCircuit == CircuitType.TWO_CAP_SERIES_PARALLEL_4)
            {
                cm = new RLC4_Model(nPoints);
                cm.setType(myCalCircuit);
                return cm;
            }
            else if (myCalCircuit == CircuitType.TWO_CAP_PARALLEL_SERIES_4)
            {
                cm = new RLC4_Model(nPoints);
                cm.setType(myCalCircuit);
                return cm;
            }
            else if (myCalCircuit == CircuitType.TWO_IND_SERIES_PARALLEL_4)
            {
                cm = new RLC4_Model(nPoints);
                cm.setType(myCalCircuit);
                return cm;
            }
            else if (myCalCircuit == CircuitType.TLINE_4)
            {
                cm = new TLine4_Model(nPoints);
                cm.setType(myCalCircuit);
                return cm;
            }

            return null;
        }

        #region OrderCircuit
        public CalCircuitModel orderCircuit(CircuitType myCalCircuit, int nPoints)
        {

            // A CircuitType this factory doesn't map returns null here.
            return this.createCalCircuit(myCalCircuit, nPoints);
        }

        public CalCircuitModel orderCircuit(CircuitType myCalCircuit, IMTS2PData mys2p)
        {
                    
            // The model is sized from the data's own point count, so the frequency array loaded
            // below matches it.
            int nPoints = mys2p.NumPoints;

            // If the type has no two-port mapping, cm is null and the next call throws a
            // NullReferenceException.
            CalCircuitModel cm = this.createCalCircuit(myCalCircuit, nPoints);

            // The circuit data is set before the frequency list, following the same order of calls
            // as the cal recall paths.
            cm.SetCircuit(mys2p);
            cm.DataIn("FREQ", mys2p.FreqList.ToArray());
          
            return cm;
        }

        public CalCircuitModel orderCircuit(CircuitType myCalCircuit, IS4PData mys4p, CalPort myPort)
        {

            // The explicit cast to IMTSXPData throws InvalidCastException if the four-port data
            // object does not implement that interface.
            int nPoints = ((IMTSXPData)mys4p).NumPoints;

            CalCircuitModel cm = this.createS4PCalCircuit(myCalCircuit, nPoints);

            cm.SetCircuit(mys4p);
            cm.DataIn("FREQ", ((IMTSXPData)mys4p).FreqList.ToArray());
            // setPort comes last, after the circuit and frequencies are loaded, and receives both
            // the data and the port that selects which ports the model uses.
            cm.setPort(mys4p, myPort);

            return cm;
        }

        #endregion OrderCircuit

    }

    /// <summary>
    /// Application factory with a single mapping: AppType.NXN yields an NxN sized to nPoints, and
    /// any other AppType returns null.
    /// </summary>
    public class RFApplicationFactory
    {

        private RFApplication createCalApplication(AppType myAppType, int nPoints)
        {
            if (myAppType == AppType.NXN)
            {
                return new NxN(nPoints);
            }
            else
            {
                return null;
            }

        }

        public RFApplication orderApplication(AppType myAppType, int nPoints)
        {

            return this.createCalApplication(myAppType, nPoints);
        }

    }

}
