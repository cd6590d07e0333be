/*
 * Performs a thru update for a calibration with up to four ports, and selects assurance data.
 * PerformThruUpdate loads the current correction terms, gathers thru data, and shifts the
 * frequency points when the channel's reference plane is microstrip or waveguide. It reads the
 * thru length from the "T12" standard and runs the update routine chosen by the base error model,
 * then always finishes with copyOCXtoMTQuad. The helpers pick assurance models and measured arrays
 * by response and calibration type. They also build the table of standard models and test whether
 * a phase lies within 90 degrees of zero.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;


namespace Rendalor.Calibration
{
    /// <summary>
    /// 4- port calibration environment
    /// </summary>
    partial class CalSOLT4 : BaseCal
    {

        #region Private Methods
        /// <summary>
        /// Returns the modelled assurance standard for a response by looking up a model name in
        /// GetCalStandardModel. The first three branches have no default case, so a response they
        /// don't list returns null. Only the last branch always picks a model.
        /// </summary>
        private CenterSpace.NMath.Core.DoubleComplexVector getAssuranceStandard(MTEnum.ResponseEnum mySP, MTEnum.CalType calType, MTEnum.CalMethod calMethod, MTEnum.CalPort thisPort)
        {
            DoubleComplexVector assurance = null;
            // SOLR or FullTwoPort is tested first, so it wins over any calType check below. Each
            // Gamma response shares its S-parameter's model, so GammaS2A_1P2P gives "ASSUR21",
            // just as S21 does.
            if (calMethod == MTEnum.CalMethod.SOLR || calType == MTEnum.CalType.FullTwoPort)
            {
                switch (mySP)
                {
                    case MTEnum.ResponseEnum.S11:
                    case MTEnum.ResponseEnum.GammaS1A_1P2P:
                        assurance = (DoubleComplexVector)GetCalStandardModel("ASSUR11");
                        break;
                    case MTEnum.ResponseEnum.S12:
                    case MTEnum.ResponseEnum.GammaS1B_1P2P:
                        assurance = (DoubleComplexVector)GetCalStandardModel("ASSUR12");
                        break;
                    case MTEnum.ResponseEnum.S21:
                    case MTEnum.ResponseEnum.GammaS2A_1P2P:
                        assurance = (DoubleComplexVector)GetCalStandardModel("ASSUR21");
                        break;
                    case MTEnum.ResponseEnum.S22:
                    case MTEnum.ResponseEnum.GammaS2B_1P2P:
                        assurance = (DoubleComplexVector)GetCalStandardModel("ASSUR22");
                        break;
                }
            }
            else if (calType == MTEnum.CalType.TransFreqTrip || calType == MTEnum.CalType.TransFreqQuad)
            {
                // For these types the port decides the name. Port12 gets the numbered model, and
                // any other port gets the lettered one. For example, S12 on Port12 gives
                // "ASSUR12", and S12 on any other port gives "ASSURxy".
                switch (mySP)
                {
                    case MTEnum.ResponseEnum.S11:
                        if (thisPort == MTEnum.CalPort.Port12)
                        {
                            assurance = (DoubleComplexVector)GetCalStandardModel("ASSUR11");
                        }
                        else
                        {
                            assurance = (DoubleComplexVector)GetCalStandardModel("ASSURxx");
                        }
                        break;
                    case MTEnum.ResponseEnum.S12:
                        if (thisPort == MTEnum.CalPort.Port12)
                        {
                            assurance = (DoubleComplexVector)GetCalStandardModel("ASSUR12");
                        }
                        else
                        {
                            assurance = (DoubleComplexVector)GetCalStandardModel("ASSURxy");
                        }
                        break;
                    case MTEnum.ResponseEnum.S21:
                        if (thisPort == MTEnum.CalPort.Port12)
                        {
                            assurance = (DoubleComplexVector)GetCalStandardModel("ASSUR21");
                        }
                        else
                        {
                            assurance = (DoubleComplexVector)GetCalStandardModel("ASSURyx");
                        }
                        break;
                    case MTEnum.ResponseEnum.S22:
                        if (thisPort == MTEnum.CalPort.Port12)
                        {
                            assurance = (DoubleComplexVector)GetCalStandardModel("ASSUR22");
                        }
                        else
                        {
                            assurance = (DoubleComplexVector)GetCalStandardModel("ASSURyy");
                        }
                        break;
                }
            }
            else if (calType == MTEnum.CalType.TransFreqDual)
            {
                // The dual case ignores thisPort and always uses the numbered models.
                switch (mySP)
                {
                    case MTEnum.ResponseEnum.S11:
                        assurance = (DoubleComplexVector)GetCalStandardModel("ASSUR11");
                        break;
                    case MTEnum.ResponseEnum.S12:
                        assurance = (DoubleComplexVector)GetCalStandardModel("ASSUR12");
                        break;
                    case MTEnum.ResponseEnum.S21:
                        assurance = (DoubleComplexVector)GetCalStandardModel("ASSUR21");
                        break;
                    case MTEnum.ResponseEnum.S22:
                        assurance = (DoubleComplexVector)GetCalStandardModel("ASSUR22");
                        break;
                }
            }
            else
            {
                // In the fallback, S11 to S44 map to LLL1 to LLL4 by port number. Any other
                // response, such as S12, falls back to "LLL1".
                switch (mySP)
                {
                    case MTEnum.ResponseEnum.S11:
                        assurance = (DoubleComplexVector)GetCalStandardModel("LLL1");
                        break;
                    case MTEnum.ResponseEnum.S22:
                        assurance = (DoubleComplexVector)GetCalStandardModel("LLL2");
                        break;
                    case MTEnum.ResponseEnum.S33:
                        assurance = (DoubleComplexVector)GetCalStandardModel("LLL3");
                        break;
                    case MTEnum.ResponseEnum.S44:
                        assurance = (DoubleComplexVector)GetCalStandardModel("LLL4");
                        break;
                    default:
                        assurance = (DoubleComplexVector)GetCalStandardModel("LLL1");
                        break;
                }
            }

            return assurance;
            
        }

        /// <summary>
        /// This is the measured counterpart of getAssuranceStandard. It returns an entry of sData
        /// chosen by an index constant, not a model. It takes no port, so all three TransFreq types
        /// share one TLLL mapping. As above, the first two branches return null for responses they
        /// don't list.
        /// </summary>
        private FloatComplexVector getAssuranceMeasured(MTEnum.ResponseEnum mySP, MTEnum.CalType calType, MTEnum.CalMethod calMethod)
        {
            FloatComplexVector assurance = null;
            if (calMethod == MTEnum.CalMethod.SOLR || calType == MTEnum.CalType.FullTwoPort)
            {
                
                // This uses the same response grouping as the SOLR/FullTwoPort branch of
                // getAssuranceStandard, so a GammaS1B_1P2P measurement pairs with the ASSUR12
                // slot.
                switch (mySP)
                {
                    case MTEnum.ResponseEnum.S11:
                    case MTEnum.ResponseEnum.GammaS1A_1P2P:
                        assurance = sData[ASSUR11];
                        break;
                     case MTEnum.ResponseEnum.S12:
                     case MTEnum.ResponseEnum.GammaS1B_1P2P:
                        assurance = sData[ASSUR12];
                        break;
                    case MTEnum.ResponseEnum.S21:
                    case MTEnum.ResponseEnum.GammaS2A_1P2P:
                        assurance = sData[ASSUR21];
                        break;
                    case MTEnum.ResponseEnum.S22:
                    case MTEnum.ResponseEnum.GammaS2B_1P2P:
                        assurance = sData[ASSUR22];
                        break;
                }
             }
            else if (calType == MTEnum.CalType.TransFreqDual ||
                     calType == MTEnum.CalType.TransFreqTrip ||
                     calType == MTEnum.CalType.TransFreqQuad)
            {
                // Dual, Trip and Quad are merged here. In getAssuranceStandard, Dual differs from
                // Trip and Quad, but on the measured side all three read the TLLL slots.
                switch (mySP)
                {
                    case MTEnum.ResponseEnum.S11:
                        assurance = sData[TLLLxx];
                        break;
                    case MTEnum.ResponseEnum.S12:
                        assurance = sData[TLLLxy];
                        break;
                    case MTEnum.ResponseEnum.S21:
                        assurance = sData[TLLLyx];
                        break;
                    case MTEnum.ResponseEnum.S22:
                        assurance = sData[TLLLyy];
                        break;
                }
            }
            else
            {
                // Diagonal responses read LLL1 to LLL4. Anything else reads LLL1, so this branch
                // never leaves the result null.
                switch (mySP)
                {
                    case MTEnum.ResponseEnum.S11:
                        assurance = sData[LLL1];
                        break;
                    case MTEnum.ResponseEnum.S22:
                        assurance = sData[LLL2];
                        break;
                    case MTEnum.ResponseEnum.S33:
                        assurance = sData[LLL3];
                        break;
                    case MTEnum.ResponseEnum.S44:
                        assurance = sData[LLL4];
                        break;
                    default:
                         assurance = sData[LLL1];
                        break;
                }
             }
            return assurance;
           
        }
        /// <summary>
        /// Writes nothing unless DJ_DEBUG is set. When it is set, it writes NPoints lines of
        /// frequency, a tab, then value to a file named after param with ".txt" added. Both Freq
        /// and data must have at least NPoints entries, or the loop throws an index exception.
        /// </summary>
        private void writeDouble(string param, List<double> data)
        {
            if (DJ_DEBUG)
            {
                String drive = "C:\\";
                if (!Directory.Exists(drive + "DJData"))
                    Directory.CreateDirectory(drive + "DJData");

                String path = drive + "\\DJData\\";

                // The StreamWriter path constructor replaces any existing file with the same name,
                // so each call keeps only the latest dump for that param.
                StreamWriter outfile = new StreamWriter(path + param + ".txt");

                for (Int32 i = 0; i < NPoints; i++)
                {
                    outfile.WriteLine("{0}\t{1}", Freq[i], data[i]);
                }
                outfile.Close();
            }

        }


        #endregion
                #region Public Methods
        /// <summary>
        /// Thru update
        /// </summary>
        public override void PerformThruUpdate()
        {
            
            // The correction terms are copied in before the thru data is gathered and before any
            // update routine below runs.
            copyAllTermsIn();

            getThrus();
           

            // Frequencies are adjusted only when a channel access point exists. Without one,
            // m_FreqAdjusted keeps whatever it held.
            if (ChannelAccessPoint != null)
            {
               
                // Each of the NPoints entries is looked up through FrequencyIndexes. With
                // FrequencyIndexes {2, 5}, the list becomes FrequencyList[2] and FrequencyList[5].
                List<double> freqList = new List<double>(NPoints);
                for (int i = 0; i < NPoints; i++)
                {
                    freqList.Add(ChannelAccessPoint.FrequencyList[ChannelAccessPoint.FrequencyIndexes[i]]);
                }

                // The cast needs CalLists to be a Dictionary keyed by port, or it throws
                // InvalidCastException. The PowerMeter branch below reads this dictionary once per
                // port.
                myCalTypes = (Dictionary<MTEnum.CalPort, MTEnum.CalType>)ChannelAccessPoint.TrCalibrator.CalLists;

                AC_MiddleTierPublic.PostProcessing.IReferencePlane refPlane = ChannelAccessPoint.ReferencePlane;
            
                // Only Microstrip and Waveguide are handled. Any other line type leaves
                // m_FreqAdjusted untouched.
                switch (refPlane.LineType)
                 {
                    case MTEnum.LineType.Microstrip:
                         
                       // All five microstrip parameters are passed in before adjustMSFreq is
                       // called on the list.
                       MicroStripDataIn(MTEnum.LineTypeParameters.MSEfDiel, refPlane.MicroStripParams.EffectiveDielectric);
                        MicroStripDataIn(MTEnum.LineTypeParameters.MSWidth, refPlane.MicroStripParams.StripWidth);
                        MicroStripDataIn(MTEnum.LineTypeParameters.MSSubstrDiel, refPlane.MicroStripParams.SubstrateDielectric);
                        MicroStripDataIn(MTEnum.LineTypeParameters.MSSubstrThickness, refPlane.MicroStripParams.SubstrateThickness);
                        MicroStripDataIn(MTEnum.LineTypeParameters.MSImpedance, refPlane.MicroStripParams.Impedance);
                         
                         adjustMSFreq(freqList);
                        // The list is read back after the adjust call, so m_FreqAdjusted must hold
                        // at least NPoints entries.
                        for (int i = 0; i < NPoints; i++)
                        {
                            this.m_FreqAdjusted[i] = freqList[i];
                        }
                        break;
                    case MTEnum.LineType.Waveguide:
                        {
                            // The dielectric constant and cutoff frequency are passed in before
                            // adjustWGFreq runs. The same copy-back loop as in the microstrip case
                            // follows.
                            WaveGuideDataIn(MTEnum.LineTypeParameters.WGDielectConst, refPlane.WaveGuideParams.Dielectric);
                            WaveGuideDataIn(MTEnum.LineTypeParameters.WGCutoffFreq, refPlane.WaveGuideParams.CutOffFrequency);
                            adjustWGFreq(freqList);
                            for (int i = 0; i < NPoints; i++)
                                
                            {
                                this.m_FreqAdjusted[i] = freqList[i];

                        }
                        }
                        break;
                }
            }
            // The thru length always comes from the "T12" model, whatever the error model or port
            // pair.
            ThruLength = GetCalStandardModelParam("T12", "LENGTH");
            // Dispatch on the base error model. A model not named in this chain does no update,
            // but it still reaches copyOCXtoMTQuad.
            if (base.ErrorModel == MTEnum.CalType.TransFreqQuad || base.ErrorModel == MTEnum.CalType.TransFreqOnePortQuad ) {
                Perform_12T_Quad_ThruUpdate();
            }
            else if (base.ErrorModel == MTEnum.CalType.TransFreqTrip)
            {
                // The thru ports are copied into myCalPorts, and the CalPort field is set before
                // each call. Perform_12T_Quad_ThruUpdate_2port passes that field, not its
                // argument, to Load_Calc_Derive_Terms, so the two must match.
                myCalPorts = new List<MTEnum.CalPort>(myThruPorts);
                for (int i = 0; i < myCalPorts.Count; i++)
                {
                    CalPort = myCalPorts[i];
                    Perform_12T_Quad_ThruUpdate_2port(CalPort);
                }
            }
            else if (base.ErrorModel == MTEnum.CalType.PowerMeter)
            {
                myCalPorts = new List<MTEnum.CalPort>(myThruPorts);
                for (int i = 0; i < myCalPorts.Count; i++)
                {
                    CalPort = myCalPorts[i];
                    // The port's calibration type comes from the dictionary loaded above. A port
                    // missing from it throws KeyNotFoundException. Both runs the PowerLeveling
                    // update and then the Measurement update. Any other type is skipped. The
                    // update calls take only the type, and CalPort is set just before.
                    MTEnum.CalType ct = myCalTypes[myCalPorts[i]];
                    switch (ct)
                    {
                        case MTEnum.CalType.PowerLeveling:
                            PerformTransFreqQuadThruUpdate(MTEnum.CalType.PowerLeveling);
                            break;
                        case MTEnum.CalType.Measurement:
                           
                            PerformTransFreqQuadThruUpdate(MTEnum.CalType.Measurement);
                            break;
                        case MTEnum.CalType.Both:
                            PerformTransFreqQuadThruUpdate(MTEnum.CalType.PowerLeveling);
                            PerformTransFreqQuadThruUpdate(MTEnum.CalType.Measurement);
                            break;
                    }
                }

            }
            else if (base.ErrorModel == MTEnum.CalType.OnePort)
            {
                Perform1P2PThruUpdate(MTEnum.CalType.OnePort);
            }
            else if (base.ErrorModel == MTEnum.CalType.TwoPort)
            {
                Perform1P2PThruUpdate(MTEnum.CalType.TwoPort);
            }

           

            // Runs for every error model, including those that ran no update above.
            copyOCXtoMTQuad();
        }
        /// <summary>
        /// Runs the thru update for one port pair by choosing among three thru solvers. A defined
        /// complex thru model is used unless the port's method is CNR. CNR always goes to
        /// doSOLRThru, even when a model is defined, and every other case goes to doSOLTThru.
        /// solveTerms starts empty and is handed to whichever solver runs.
        /// </summary>
        private void Perform_12T_Quad_ThruUpdate_2port(MTEnum.CalPort thisPort)
        {
            List<MTEnum.ErrorTerms> loadCalcDerivedTerms = Load_Calc_Derive_Terms(CalPort);
            List<MTEnum.ErrorTerms> solveTerms = new List<MTEnum.ErrorTerms>();

            MTEnum.CalMethod thisCalMethod = MTEnum.CalMethod.Legacy;
            // init_Quad runs for the port before the strPort field is read by
            // GetCalStandardModelComplexThru.
            init_Quad(thisPort);

            bool theCalStdIsDefined = GetCalStandardModelComplexThru(strPort);

            // The Legacy value set above is always replaced here. myCalMethods must hold thisPort,
            // or the dictionary throws KeyNotFoundException.
            thisCalMethod = myCalMethods[thisPort];
            if (theCalStdIsDefined && thisCalMethod != MTEnum.CalMethod.CNR)
            {
                doComplexModelThru( loadCalcDerivedTerms, solveTerms);
            }
            else
            {
                if (thisCalMethod == MTEnum.CalMethod.CNR)
                {
                    doSOLRThru(loadCalcDerivedTerms, solveTerms, thisPort);
                }
                else
                {
                    doSOLTThru(loadCalcDerivedTerms, solveTerms, thisPort);
                }
            }
        }



           



        #endregion
        #region Initialization
       /// <summary>
       /// Gets measured data for each standard
       /// </summary>
        private void copyAllTermsIn()
        {
            // Each call pairs a named source with an error term, so the "OC" numbers need not
            // follow the term order. The first twelve pairs are always copied. The extra 28 pairs
            // are copied only when NPorts is exactly 4, so any other port count gets only the
            // first twelve.
            copyTermIn("OC1", MTEnum.ErrorTerms.ERR_CORR_EDIR11);
            copyTermIn("OC2", MTEnum.ErrorTerms.ERR_CORR_ESRC11);
            copyTermIn("OC3", MTEnum.ErrorTerms.ERR_CORR_ERF11);
            copyTermIn("OC4", MTEnum.ErrorTerms.ERR_CORR_EXTLK11);
            copyTermIn("OC5", MTEnum.ErrorTerms.ERR_CORR_ELOAD11);
            copyTermIn("OC6", MTEnum.ErrorTerms.ERR_CORR_EDIR21);
            copyTermIn("OC7", MTEnum.ErrorTerms.ERR_CORR_EXTLK21);
            copyTermIn("OC8", MTEnum.ErrorTerms.ERR_CORR_ERFL21);
            copyTermIn("OC9", MTEnum.ErrorTerms.ERR_CORR_EDIR12);
            copyTermIn("OC10", MTEnum.ErrorTerms.ERR_CORR_ESRC22);
            copyTermIn("OC11", MTEnum.ErrorTerms.ERR_CORR_EXTLK12);
            copyTermIn("OC12", MTEnum.ErrorTerms.ERR_CORR_ELOAD22);
            
            if (NPorts == 4)
            {
                copyTermIn("OC13", MTEnum.ErrorTerms.ERR_CORR_ERF22);
                copyTermIn("OC20", MTEnum.ErrorTerms.ERR_CORR_EDIR33);
                copyTermIn("OC18", MTEnum.ErrorTerms.ERR_CORR_ERF33);
                copyTermIn("OC25", MTEnum.ErrorTerms.ERR_CORR_EDIR43);
                copyTermIn("OC34", MTEnum.ErrorTerms.ERR_CORR_ERFL43);
                copyTermIn("OC32", MTEnum.ErrorTerms.ERR_CORR_ERFL34);
                copyTermIn("OC19", MTEnum.ErrorTerms.ERR_CORR_ESRC33);
                copyTermIn("OC33", MTEnum.ErrorTerms.ERR_CORR_EDIR34);
                copyTermIn("OC16", MTEnum.ErrorTerms.ERR_CORR_EXTLK13);
                copyTermIn("OC23", MTEnum.ErrorTerms.ERR_CORR_EXTLK23);
                copyTermIn("OC26", MTEnum.ErrorTerms.ERR_CORR_EXTLK31);
                copyTermIn("OC35", MTEnum.ErrorTerms.ERR_CORR_EXTLK42);
                copyTermIn("OC17", MTEnum.ErrorTerms.ERR_CORR_EXTLK14);
                copyTermIn("OC24", MTEnum.ErrorTerms.ERR_CORR_EXTLK24);
                copyTermIn("OC28", MTEnum.ErrorTerms.ERR_CORR_EXTLK32);
                copyTermIn("OC36", MTEnum.ErrorTerms.ERR_CORR_EXTLK41);
                copyTermIn("OC14", MTEnum.ErrorTerms.ERR_CORR_EXTLK22);
                copyTermIn("OC21", MTEnum.ErrorTerms.ERR_CORR_ELOAD33);
                copyTermIn("OC15", MTEnum.ErrorTerms.ERR_CORR_ERFL12);
                copyTermIn("OC22", MTEnum.ErrorTerms.ERR_CORR_ELOAD44);
                copyTermIn("OC30", MTEnum.ErrorTerms.ERR_CORR_ERFL31);
                copyTermIn("OC37", MTEnum.ErrorTerms.ERR_CORR_ELOAD34);
                copyTermIn("OC27", MTEnum.ErrorTerms.ERR_CORR_ERF44);
                copyTermIn("OC38", MTEnum.ErrorTerms.ERR_CORR_ELOAD43);
                copyTermIn("OC29", MTEnum.ErrorTerms.ERR_CORR_ERFL13);
                copyTermIn("OC39", MTEnum.ErrorTerms.ERR_CORR_ELOAD31);
                copyTermIn("OC31", MTEnum.ErrorTerms.ERR_CORR_ERFL41);
                copyTermIn("OC40", MTEnum.ErrorTerms.ERR_CORR_ELOAD41);
            }
        }

        /// <summary>
        /// Loads the Standards Libraries
        /// </summary>
        protected virtual void setupStandardsModels()
        {
            // The array holds three standards per port (load, short, open), then 24 thru and 4
            // assurance models. Those 28 fixed slots give 28 + 3 × NPorts entries, which the code
            // below fills exactly. With NPorts = 4 that is 40 slots, indexes 0 to 39.
            int singlePortThru = 28;
            m_calStandardModel = new CalStandardModel[singlePortThru + (NPorts * 3)];

	        CalDeviceFactory cal = new CalDeviceFactory();
	        
	        int m = 0;
	        // Per-port keys are the letter plus the port number. For example, port 2 gets "L2",
	        // "S2" and "O2" in slots 3, 4 and 5.
	        for (int i = 1; i <= NPorts; i++)
	        {
                m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Load_Fixed, NPoints);
                ModelHashTable.Add("L" + i.ToString(), m_calStandardModel[m]);
                m++;
                m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Short, NPoints);
                ModelHashTable.Add("S" + i.ToString(), m_calStandardModel[m]);
                m++;
                m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Open, NPoints);
                ModelHashTable.Add("O" + i.ToString(), m_calStandardModel[m]);
                m++;
	        }
	        
	        // Each thru name gets its own Thru instance, so models registered under different keys
	        // are separate objects.
	        m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T11", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T12", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T21", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T22", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1311", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T13", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T31", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1333", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1411", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T14", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T41", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1444", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2322", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T23", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T32", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2333", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2422", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T24", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T42", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2444", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T3433", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T34", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T43", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T3444", m_calStandardModel[m]);
	        m++;
	        
	        
	        // The four assurance models come last. The final one takes index 27 + 3 × NPorts, the
	        // last slot, so no trailing increment is needed.
	        m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Assurance, NPoints);
            ModelHashTable.Add("ASSUR11", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Assurance, NPoints);
            ModelHashTable.Add("ASSUR12", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Assurance, NPoints);
            ModelHashTable.Add("ASSUR21", m_calStandardModel[m]);
	        m++;
            m_calStandardModel[m] = cal.orderCalDevice(CalStandard.Assurance, NPoints);
            ModelHashTable.Add("ASSUR22", m_calStandardModel[m]);
        }
        /// <summary>
        /// Checks whether the phase lies within 90 degrees of zero (first or fourth quadrant).
        /// </summary>
        private bool checkPosQuad(double del_ph)
        {

            // C# % keeps the sign of the dividend, so a negative angle is shifted up by 360 before
            // the test. The bounds 90 and 270 are both inclusive. For example, -30 becomes 330,
            // which is at least 270, so it is true. -100 becomes 260, so it is false. 450 reduces
            // to 90, so it is true.
            bool pos = false;
            if (del_ph < 0)
            {
                if (((del_ph % 360) + 360.0) <= 90)
                    pos = true;
                if (((del_ph % 360) + 360.0) >= 270)
                    pos = true;
            }
            else
            {
                if ((del_ph % 360) <= 90)
                    pos = true;
                if ((del_ph % 360) >= 270)
                    pos = true;
            }
            return pos;
        }
        #endregion
    }
}
