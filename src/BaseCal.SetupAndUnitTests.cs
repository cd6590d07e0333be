/*
 * This code applies RF error correction to S-parameter lists held in shared fields, choosing a
 * correction routine by error model. The same fields (S11r..S22c, plus the working pairs Snnr/Snnc
 * and Smnr/Smnc) are loaded first, then read by the rf_* routines, then written back. Other
 * methods build factory correction tables from per-term coefficient tables, copy OCX term vectors
 * into the channel's term tables and write them out, and run star4 once init_EDE_Quad has been
 * given three data sets. The rest are test entry points that load MTS2P or MTS4P files, and
 * init_EDE2_Quad, which maps port-relative term indices for a chosen port.
 */
using System;
using System.Collections.Generic;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        #region RF Correct
        /// <summary>
        /// Loads all eight lists by key through DataListOut, runs the routine that matches
        /// ErrorModel (refined by CharacterizeFlag or CalPort), then stores the four ...C lists
        /// back with DataIn. srtindex and npoints go unchanged to every routine, so each one works
        /// on the same point range. If ErrorModel matches no branch, no routine runs, but the four
        /// ...C lists are still written back as they were loaded.
        /// </summary>
        public void DJCorrection(int srtindex, int npoints)
        {

            // Only the ...C lists are passed to DataIn at the end, so the ...R lists serve only as
            // inputs to the routines.
            S11r = DataListOut("S11R");
            S12r = DataListOut("S12R");
            S21r = DataListOut("S21R");
            S22r = DataListOut("S22R");
            S11c = DataListOut("S11C");
            S12c = DataListOut("S12C");
            S21c = DataListOut("S21C");
            S22c = DataListOut("S22C");

            // In the full one-path 12-term model, CharacterizeFlag can narrow the work to a
            // one-port correction on port 1 or port 2 instead of the full 12-term routine.
            if (ErrorModel == MTEnum.CalType.e1PFullOnePath_12Term)
            {
                switch (CharacterizeFlag)
                {
                    case CharacterizeEnum.CharacterizeP1:
                        {
                            // rf_1P_correction takes only a port number and range, so the
                            // reflection pair it works on must be placed in Snnr/Snnc before the
                            // call.
                            Snnr = S11r;
                            Snnc = S11c;
                            rf_1P_correction(1, srtindex, npoints);
                        }
                        break;
                    case CharacterizeEnum.CharacterizeP2:
                        {
                            Snnr = S22r;
                            Snnc = S22c;
                            rf_1P_correction(2, srtindex, npoints);
                        }
                        break;
                    // NoCharacterize and any flag value not listed above both fall through to the
                    // full 12-term correction.
                    case CharacterizeEnum.NoCharacterize:
                    default:
                        {
                            rf_12_term_correction(srtindex, npoints);

                        }
                        break;
                }
            }
            else if (ErrorModel == MTEnum.CalType.e1PResponse)
            {
                // A CalPort other than Port1 or Port2 matches neither branch, so nothing is
                // corrected in this model.
                if (CalPort == MTEnum.CalPort.Port1)
                {
                    Snnr = S11r;
                    Snnc = S11c;
                    rf_1P_correction(1, srtindex, npoints);
                }
                else if (CalPort == MTEnum.CalPort.Port2)
                {
                    Snnr = S22r;
                    Snnc = S22c;
                    rf_1P_correction(2, srtindex, npoints);
                }
            }
            else if (ErrorModel == MTEnum.CalType.e1PResponseTwice)
            {
                // Both ports are corrected in turn. Snnr/Snnc are reassigned between the calls so
                // the second call sees the port 2 pair instead of the port 1 pair.
                Snnr = S11r;
                Snnc = S11c;
                rf_1P_correction(1, srtindex, npoints);

                Snnr = S22r;
                Snnc = S22c;
                rf_1P_correction(2, srtindex, npoints);

            }

            else if (ErrorModel == MTEnum.CalType.eTransmissionTracking)
            {
                // Transmission routines read the Smnr/Smnc pair, here set to the forward (S21)
                // lists.
                Smnr = S21r;
                Smnc = S21c;
                rf_TransFreq_correction(MTEnum.CalType.eTransmissionTracking, srtindex, npoints);
            }
         
            else if (ErrorModel == MTEnum.CalType.eReverseTransmissionTracking)
            {
                Smnr = S12r;
                Smnc = S12c;
                rf_TransFreq_correction(MTEnum.CalType.eReverseTransmissionTracking, srtindex, npoints);
            }

            else if (ErrorModel == MTEnum.CalType.e1P1P_NormalizedOnePath_12term)
            {
                // The normalized one-path model needs a reflection pair (Snn) and a transmission
                // pair (Smn) set together. Port 1 reflection is paired with forward transmission
                // here, and the reverse variant below pairs S22 with S12.
                Snnr = S11r;
                Snnc = S11c;
                Smnr = S21r;
                Smnc = S21c;
                rf_1P2P_correction(MTEnum.CalType.e1P1P_NormalizedOnePath_12term, srtindex, npoints);
            }
            else if (ErrorModel == MTEnum.CalType.e1P1P_ReverseNormalizedOnePath_12term)
            {
                Snnr = S22r;
                Snnc = S22c;
                Smnr = S12r;
                Smnc = S12c;
                rf_1P2P_correction(MTEnum.CalType.e1P1P_ReverseNormalizedOnePath_12term, srtindex, npoints);
            }
            else if (ErrorModel == MTEnum.CalType.e2PResponse)
            {
                // The two-port response has no routine of its own. It runs forward tracking, then
                // reverse tracking, swapping the Smn pair between the two calls.
                Smnr = S21r;
                Smnc = S21c;
                rf_TransFreq_correction(MTEnum.CalType.eTransmissionTracking, srtindex, npoints);
                Smnr = S12r;
                Smnc = S12c;
                rf_TransFreq_correction(MTEnum.CalType.eReverseTransmissionTracking, srtindex, npoints);
            }
            // Copy Data Back


            DataIn("S11C", S11c);
            // These write-backs run for every ErrorModel, including ones that took no branch.
            DataIn("S12C", S12c);
            DataIn("S21C", S21c);
            DataIn("S22C", S22c);
        }

        /// <summary>
        /// Each setupSpace overload allocates a fresh vector of length size into the out argument,
        /// replacing whatever the caller's variable held.
        /// </summary>
        protected void setupSpace(out DoubleComplexVector dcv, int size)
        {
            dcv = new DoubleComplexVector(size);
        }

        protected void setupSpace(out FloatComplexVector fcv, int size)
        {
            fcv = new FloatComplexVector(size);
        }

        /// <summary>
        /// Only the array of length size is created here. No vectors are constructed, so the caller
        /// must assign each element before using it.
        /// </summary>
        protected void setupPointers(out DoubleComplexVector[] dcv, int size)
        {
            dcv = new DoubleComplexVector[size];
        }

        protected void setupPointers(out FloatComplexVector[] fcv, int size)
        {
            fcv = new FloatComplexVector[size];
        }

        /// <summary>
        /// Copies the first NPoints values of six factory coefficient terms (both directivities,
        /// both source matches, both receiver matches) into lists, with FreqAdj as the frequency
        /// axis. It passes them to the seven-argument setupRFFactoryCorrection. The table entries
        /// and FreqAdj are expected to hold at least NPoints values each.
        /// </summary>
        public void setupSplineFunctions_originalResponse()
        {
            // using factory data to setup corrections table
            
            List<FloatComplex> ed1 = new List<FloatComplex>();
            for (int i = 0; i < NPoints; i++)
            {
                ed1.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.Directivity].DataValue[i]);
            }

            List<FloatComplex> ed2 = new List<FloatComplex>();
            List<double> freq = new List<double>();
            for (int i = 0; i < NPoints; i++)
            {
                ed2.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.DirectivityR].DataValue[i]);
                freq.Add(FreqAdj[i]);
            }

            List<FloatComplex> et11 = new List<FloatComplex>();
            for (int i = 0; i < NPoints; i++)
            {
                et11.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.SourceMatch].DataValue[i]);
            }

            List<FloatComplex> et22 = new List<FloatComplex>();
            for (int i = 0; i < NPoints; i++)
            {
                et22.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.SourceMatchR].DataValue[i]);
            }
            // ReceiverMatch fills et21 and ReceiverMatchR fills et12. The call below passes et12
            // before et21, so this order must match the parameter order of
            // setupRFFactoryCorrection.
            List<FloatComplex> et21 = new List<FloatComplex>();
            for (int i = 0; i < NPoints; i++)
            {
                et21.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.ReceiverMatch].DataValue[i]);
            }
            List<FloatComplex> et12 = new List<FloatComplex>();
            for (int i = 0; i < NPoints; i++)
            {
                et12.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.ReceiverMatchR].DataValue[i]);
            }
            setupRFFactoryCorrection(freq, et11, et12, et21, et22, ed1, ed2);
        }

        /// <summary>
        /// Same collection as setupSplineFunctions_originalResponse, plus Tracking and TrackingR
        /// lists p and pr. This selects the nine-argument setupRFFactoryCorrection overload.
        /// </summary>
        public void setupSplineFunctions()
        {
            //using factory data to setup corrections table
            List<FloatComplex> ed1 = new List<FloatComplex>();
            for (int i = 0; i < NPoints; i++)
            {
                ed1.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.Directivity].DataValue[i]);
            }

            List<FloatComplex> ed2 = new List<FloatComplex>();
            for (int i = 0; i < NPoints; i++)
            {
                ed2.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.DirectivityR].DataValue[i]);
            }

            List<FloatComplex> et11 = new List<FloatComplex>();
            for (int i = 0; i < NPoints; i++)
            {
                et11.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.SourceMatch].DataValue[i]);
            }

            List<FloatComplex> et22 = new List<FloatComplex>();
            for (int i = 0; i < NPoints; i++)
            {
                et22.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.SourceMatchR].DataValue[i]);
            }
            List<FloatComplex> et21 = new List<FloatComplex>();
            for (int i = 0; i < NPoints; i++)
            {
                et21.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.ReceiverMatch].DataValue[i]);
            }
            List<FloatComplex> et12 = new List<FloatComplex>();
            for (int i = 0; i < NPoints; i++)
            {
                et12.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.ReceiverMatchR].DataValue[i]);
            }
            List<FloatComplex> p = new List<FloatComplex>();
            List<double> freq = new List<double>();
            for (int i = 0; i < NPoints; i++)
            {
                p.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.Tracking].DataValue[i]);
                freq.Add(FreqAdj[i]);
            }
            List<FloatComplex> pr = new List<FloatComplex>();
            for (int i = 0; i < NPoints; i++)
            {
                pr.Add(ChannelAccessPoint.FactoryRFCalCoefficientsTable[MTEnum.ErrorTerms.TrackingR].DataValue[i]);
            }
            setupRFFactoryCorrection(freq, et11, et12, et21, et22, ed1, ed2, p, pr);
        }

        /// <summary>
        /// Copies twelve OCX term vectors into the factory term tables through copyTermFactory,
        /// then writes six of them with writeStandard. Both steps run only when ChannelAccessPoint
        /// is set, so with no channel the method does nothing.
        /// </summary>
        public void copyOCXtoMTFactory()
        {
            if (ChannelAccessPoint != null)
            {
                copyTermFactory(OCX[ED1], MTEnum.ErrorTerms.Directivity);
                copyTermFactory(OCX[ED2], MTEnum.ErrorTerms.DirectivityR);
                copyTermFactory(OCX[ET11], MTEnum.ErrorTerms.SourceMatch);
                copyTermFactory(OCX[ET22], MTEnum.ErrorTerms.SourceMatchR);
                copyTermFactory(OCX[ET21], MTEnum.ErrorTerms.ReceiverMatch);
                copyTermFactory(OCX[ET12], MTEnum.ErrorTerms.ReceiverMatchR);
                // The OCX-to-term mapping is not name-for-name: EP2L goes to LoadMatch, EP1L to
                // LoadMatch1, EX21 to InterconnectLoss2 and EX12 to InterconnectLoss1. copyOCXtoMT
                // uses the same mapping.
                copyTermFactory(OCX[EP2L], MTEnum.ErrorTerms.LoadMatch);
                copyTermFactory(OCX[EP1S], MTEnum.ErrorTerms.Tracking);
                copyTermFactory(OCX[EP2S], MTEnum.ErrorTerms.TrackingR);
                copyTermFactory(OCX[EP1L], MTEnum.ErrorTerms.LoadMatch1);
                copyTermFactory(OCX[EX21], MTEnum.ErrorTerms.InterconnectLoss2);
                copyTermFactory(OCX[EX12], MTEnum.ErrorTerms.InterconnectLoss1);

                writeStandard("ED1", OCX[ED1]);
                writeStandard("ED2", OCX[ED2]);
                writeStandard("ET11", OCX[ET11]);
                writeStandard("ET22", OCX[ET22]);
                writeStandard("ET21", OCX[ET21]);
                writeStandard("ET12", OCX[ET12]);

            }


        }

        /// <summary>
        /// Uses the same twelve-term mapping as copyOCXtoMTFactory, but through copyTerm instead of
        /// copyTermFactory.
        /// </summary>
        public void copyOCXtoMT()
        {
            if (ChannelAccessPoint != null)
            {
                copyTerm(OCX[ED1], MTEnum.ErrorTerms.Directivity);
                copyTerm(OCX[ED2], MTEnum.ErrorTerms.DirectivityR);
                copyTerm(OCX[ET11], MTEnum.ErrorTerms.SourceMatch);
                copyTerm(OCX[ET22], MTEnum.ErrorTerms.SourceMatchR);
                copyTerm(OCX[ET21], MTEnum.ErrorTerms.ReceiverMatch);
                copyTerm(OCX[ET12], MTEnum.ErrorTerms.ReceiverMatchR);
                copyTerm(OCX[EP2L], MTEnum.ErrorTerms.LoadMatch);
                copyTerm(OCX[EP1S], MTEnum.ErrorTerms.Tracking);
                copyTerm(OCX[EP2S], MTEnum.ErrorTerms.TrackingR);
                copyTerm(OCX[EP1L], MTEnum.ErrorTerms.LoadMatch1);
                copyTerm(OCX[EX21], MTEnum.ErrorTerms.InterconnectLoss2);
                copyTerm(OCX[EX12], MTEnum.ErrorTerms.InterconnectLoss1);
            }

            // These writes sit outside the ChannelAccessPoint check, so all twelve OCX vectors are
            // written even when no term tables were updated.
            writeStandard("ED1", OCX[ED1]);
            writeStandard("ED2", OCX[ED2]);
            writeStandard("EP1S", OCX[EP1S]);
            writeStandard("EP2S", OCX[EP2S]);
            writeStandard("ET11", OCX[ET11]);
            writeStandard("ET22", OCX[ET22]);
            writeStandard("ET21", OCX[ET21]);
            writeStandard("ET12", OCX[ET12]);
            writeStandard("EP2L", OCX[EP2L]);
            writeStandard("EP1L", OCX[EP1L]);
            writeStandard("EX21", OCX[EX21]);
            writeStandard("EX12", OCX[EX12]);

        }
        #endregion
        #region Star4
        /// <summary>
        /// init_EDE_Quad must run first, because star4 receives only the two inversion flags and
        /// works on the state that init_EDE_Quad set up from SA, SB, SC and the port.
        /// </summary>
        public void star4_files(AC_MiddleTierPublic.PostProcessing.Calibration.IS4PData SA, AC_MiddleTierPublic.PostProcessing.Calibration.IS4PData SB,
            AC_MiddleTierPublic.PostProcessing.Calibration.IS4PData SC, MTEnum.CalPort myEDEPort, bool invA, bool invB)
        {
            init_EDE_Quad(SA, SB, SC, myEDEPort);

            star4(invA, invB);
        }
        #endregion

        #region unit-codes
        /// <summary>
        /// Builds a fixed 2x2 complex matrix and runs eigSQRT on it. Since rM is an out argument,
        /// eigSQRT assigns it, replacing the matrix created just above.
        /// </summary>
        public void _nUnit_TypeG()
        {
            FloatComplexMatrix M = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix rM = new FloatComplexMatrix(2, 2);

            M[0, 0] = 5;
            M[0, 1] = new FloatComplex(0.1f, 1);
            M[1, 0] = 10;
            M[1, 1] = new FloatComplex(-0.06f, 0);

            eigSQRT(M, out rM);

        }
        /// <summary>
        /// This method performs S21 TOSM interpolation
        /// </summary>
        public void _nUnit_SplineTest(string SA_str)
        {

            // Reads the file, then spline-interpolates its S21 values from the file's frequency
            // list onto Freq and writes the result under "SplineTest".
            MTS2PData SAr = new MTS2PData(SA_str);

            // Interpolate the measured data to the factory freqs
            List<FloatComplex> data = new List<FloatComplex>(SAr.S21);
            List<double> srcFreqs = new List<double>(SAr.FreqList);

            // dataout is filled with Freq.Count zeros so it already has one slot per destination
            // frequency when interpSpline receives it.
            List<FloatComplex> dataout = new List<FloatComplex>(Freq.Count);
            for (int ii = 0; ii < Freq.Count; ii++)
            {
                dataout.Add(0);
            }

            List<double> dstFreqs = new List<double>(Freq);
            interpSpline(srcFreqs, dstFreqs, data, dataout);
            writeStandard("SplineTest", dataout);
        }
        /// <summary>
        /// This method will input an MTS2P file
        /// </summary>
        public void _nUnitLoadRawDUT_2P(string SA_str, Dictionary<string, List<FloatComplex>> spdata)
        {
            // Clearing first keeps the Add calls below from throwing on keys left from an earlier
            // load, because Dictionary.Add rejects duplicate keys.
            spdata.Clear();

            MTS2PData SAr = new MTS2PData(SA_str);

            // Each ...R entry holds the list from the file object itself, while each ...C entry is
            // a new copy. Writing corrections into a ...C list therefore leaves the matching ...R
            // list unchanged.
            spdata.Add("S11R", SAr.S11);
            List<FloatComplex> S11C = new List<FloatComplex>(SAr.S11);
            spdata.Add("S11C", S11C);

            spdata.Add("S21R", SAr.S21);
            List<FloatComplex> S21C = new List<FloatComplex>(SAr.S21);
            spdata.Add("S21C", S21C);

            spdata.Add("S12R", SAr.S12);
            List<FloatComplex> S12C = new List<FloatComplex>(SAr.S12);
            spdata.Add("S12C", S12C);

            spdata.Add("S22R", SAr.S22);
            List<FloatComplex> S22C = new List<FloatComplex>(SAr.S22);
            spdata.Add("S22C", S22C);
        }

        /// <summary>
        /// This method just applies correction to the input data
        /// </summary>
        public void DJCorrection_Full2(Dictionary<string, List<FloatComplex>> spdata)
        {
            // The indexer throws KeyNotFoundException if any of the eight keys is missing.
            // _nUnitLoadRawDUT_2P fills exactly these keys. Unlike DJCorrection, nothing is
            // written back to spdata here, so results stay in the fields after PerformCorrection.
            S11r = spdata["S11R"];
            S12r = spdata["S12R"];
            S21r = spdata["S21R"];
            S22r = spdata["S22R"];
            S11c = spdata["S11C"];
            S12c = spdata["S12C"];
            S21c = spdata["S21C"];
            S22c = spdata["S22C"];

            PerformCorrection();

        }


        /// <summary>
        /// This method just loads the frequency list of an MTS2P data file
        /// </summary>
        public void _nUnitLoadFreq_2P(string SA_str, out List<double> freqlist)
        {

            // The frequency list is copied into a new List, so later changes to freqlist do not
            // touch the loaded data object.
            MTS2PData SAr = new MTS2PData(SA_str);
            freqlist = new List<double>(SAr.FreqList);
        }
        #endregion
        #region CircuitTests
        /// <summary>
        /// Three objects are loaded from the same file and passed to NetworkExtraction_TypeG.
        /// Afterwards S41 is written with write4 and S41refout with write4A.
        /// </summary>
        public void _nUnit_TypeG_2(string SA_str)
        {
            MTS4PData S41 = new MTS4PData(SA_str);
            MTS4PData S41refout = new MTS4PData(SA_str);
            MTS4PData S41out = new MTS4PData(SA_str);

            NetworkExtraction_TypeG(S41, S41refout, S41out);

            // using the normalized response
            write4("C:\\DJData\\", S41);

            write4A("resultsA", S41refout);
        }

        /// <summary>
        /// Takes the phase of each S41 point with NMathFunctions.Arg, then calls unwrap three times
        /// over successive index ranges. Each call takes the previous output plus the original
        /// wrapped phs and writes under "unwrap1" against the file's frequencies.
        /// </summary>
        public void _test_Unwrap(string SA_str)
        {
            MTS4PData SA = new MTS4PData(SA_str);

            List<double> phs = new List<double>();
            List<double> outphase = new List<double>();
            for (int ii = 0; ii < SA.NumPoints; ii++)
            {
                phs.Add(NMathFunctions.Arg(SA.S41[ii]));
            }
            // The first pass starts from phs for both list arguments. Each later pass feeds back
            // outphase from the pass before, so the three ranges build on one result.
            outphase = unwrap(phs, phs, 0, EX31);
            outphase = unwrap(outphase, phs, EX31, 100);
            outphase = unwrap(outphase, phs, 119, 281);
            writeStandard("unwrap1", SA.FreqList, outphase);
        }


        /// <summary>
        /// Same sequence as star4_files, but the three data sets are loaded from files, and SC is
        /// written after star4 finishes.
        /// </summary>
        public void _nUnit_4_filenames(string SA_str, string SB_str, string SC_str, MTEnum.CalPort myEDEPort, bool invA, bool invB)
        {


            MTS4PData SA = new MTS4PData(SA_str);
            MTS4PData SB = new MTS4PData(SB_str);
            MTS4PData SC = new MTS4PData(SC_str);

            init_EDE_Quad(SA, SB, SC, myEDEPort);
            star4(invA, invB);
            write4("C:\\DJData\\", SC);
        }

        /// <summary>
        /// Builds a circuit model of the chosen type from SB, sets type-specific parameters and
        /// calls createCircuit, then runs init_EDE_Quad and star4 on three copies of one file.
        /// myCircuit must be one of the five types handled below, since myModel is only assigned
        /// inside those branches before createCircuit is called.
        /// </summary>
        public void _nUnit_4_circuit(String SA_str, MTEnum.CircuitType myCircuit, MTEnum.CalPort myEDEPort, bool invA, bool invB)
        {
            MTS4PData SA = new MTS4PData(SA_str);
            MTS4PData SB = new MTS4PData(SA_str);
            MTS4PData SC = new MTS4PData(SA_str);
            CalCircuitModel myModel = null;
            CalCircuitFactory myModelSelector = new CalCircuitFactory();

            if (myCircuit == MTEnum.CircuitType.eCircuito)
            {
                // eCircuito is ordered without any SetParameter calls, unlike the other four
                // types.
                myModel = myModelSelector.orderCircuit(MTEnum.CircuitType.eCircuito, SB, myEDEPort);
            }
            else if (myCircuit == MTEnum.CircuitType.eCircuitR)
            {
                myModel = myModelSelector.orderCircuit(MTEnum.CircuitType.eCircuitR, SB, myEDEPort);
                myModel.SetParameter(MTEnum.CircuitParam.Lhgh, 0.0000000001);
            }
            else if (myCircuit == MTEnum.CircuitType.eCircuit3X)
            {
                myModel = myModelSelector.orderCircuit(MTEnum.CircuitType.eCircuit3X, SB, myEDEPort);
                myModel.SetParameter(MTEnum.CircuitParam.LossLog, 50);
            }
            else if (myCircuit == MTEnum.CircuitType.eCircuit3M)
            {
                myModel = myModelSelector.orderCircuit(MTEnum.CircuitType.eCircuit3M, SB, myEDEPort);
                myModel.SetParameter(MTEnum.CircuitParam.Lmatch, 0.0000000001);
            }
            else if (myCircuit == MTEnum.CircuitType.eCircuit3Z)
            {
                myModel = myModelSelector.orderCircuit(MTEnum.CircuitType.eCircuit3Z, SB, myEDEPort);
                myModel.SetParameter(MTEnum.CircuitParam.Rsource, 100);
                myModel.SetParameter(MTEnum.CircuitParam.Lindu, 25);
                myModel.SetParameter(MTEnum.CircuitParam.Cbuff11, 0.01);
                myModel.SetParameter(MTEnum.CircuitParam.Cj11, 0.1);
                myModel.SetParameter(MTEnum.CircuitParam.Cj22, 0.01);
                myModel.SetParameter(MTEnum.CircuitParam.Tau, 2);
                myModel.SetParameter(MTEnum.CircuitParam.Error21, 1.5);
            }
            // SB, the object handed to the factory above, is the same instance passed as the
            // second data set to init_EDE_Quad.
            myModel.createCircuit();

            init_EDE_Quad(SA, SB, SC, myEDEPort);

            star4(invA, invB);
            write4("C:\\DJData\\", SC);
        }
        /// <summary>
        /// This method attempts to create an E-Cal model from a
        /// 2 port S21 measurement. It sets the Lmatch and
        /// Lhgh parameters
        /// </summary>
        public void _nUnit_2_4_circuit(MTEnum.CircuitType myCircuit)
        {

            // model as measured
            MTS2PData OP2CalMeasured = new MTS2PData(m_Freq);
            // A two-port data object built from m_Freq is used to order a circuit through the
            // factory overload that takes no port. Lmatch and Lhgh are set before createCircuit,
            // and the object is then de-embedded as an insertable two-port device on Port1.
            CalCircuitModel myModel = null;
            CalCircuitFactory myModelSelector = new CalCircuitFactory();
            myModel = myModelSelector.orderCircuit(myCircuit, OP2CalMeasured);
            myModel.SetParameter(MTEnum.CircuitParam.Lmatch, 0.000000000005);
            myModel.SetParameter(MTEnum.CircuitParam.Lhgh, 0.000000005);
            myModel.createCircuit();

            MTEnum.CalPort myEDEPort = MTEnum.CalPort.Port1;
            PerformEmbedDeembed(MTEnum.EmbedType.eDeEmbed, MTEnum.CalType.e2P_Insertable_Devices, myEDEPort, OP2CalMeasured);
        }
        #endregion
        #region quad
        /// <summary>
        /// For the chosen port p, points each port-relative index field at the matching absolute
        /// term. The other three ports become x, y and z in ascending order: Port1 gives 2,3,4;
        /// Port2 gives 1,3,4; Port3 gives 1,2,4; Port4 gives 1,2,3. A port outside Port1–Port4
        /// leaves every field holding its earlier value.
        /// </summary>
        private void init_EDE2_Quad(MTEnum.CalPort myEDEPort)
        {
            if (myEDEPort == MTEnum.CalPort.Port1)
            {
                EDp = ED1;
                EPpS = EP1S;
                ETpp = ET11;
                EPpL = EP1L;
                ETpx = ET12;
                ETxp = ET21;
                ETpy = 15;
                ETyp = ET31;
                ETpz = ET14;
                ETzp = ET41;
                EPxL = EP2L;
                EPyL = EP3L;
                EPzL = EP4L;
                EPxS = EP2S;
                EPyS = EP3S;
                EPzS = EP4S;
            }
            else if (myEDEPort == MTEnum.CalPort.Port2)
            {
                // With Port2 as p, x is port 1, so ETpx becomes ET21 and ETxp becomes ET12. y is
                // port 3, giving ETpy = ET23 and ETyp = ET32.
                EDp = ED2;
                EPpS = EP2S;
                ETpp = ET22;
                EPpL = EP2L;
                ETpx = ET21;
                ETxp = ET12;
                ETpy = ET23;
                ETyp = ET32;
                ETpz = ET24;
                ETzp = ET42;
                EPxL = EP1L;
                EPyL = EP3L;
                EPzL = EP4L;
                EPxS = EP1S;
                EPyS = EP3S;
                EPzS = EP4S;
            }
            else if (myEDEPort == MTEnum.CalPort.Port3)
            {
                // With Port3 as p, x is port 1, y is port 2 and z is port 4, so EPzL is EP4L and
                // EPzS is EP4S.
                EDp = ED3;
                EPpS = EP3S;
                ETpp = 17;
                EPpL = EP3L;
                ETpx = ET31;
                ETxp = 15;
                ETpy = ET32;
                ETyp = ET23;
                ETpz = ET34;
                ETzp = ET43;
                EPxL = EP1L;
                EPyL = EP2L;
                EPzL = EP4L;
                EPxS = EP1S;
                EPyS = EP2S;
                EPzS = EP4S;
            }
            else if (myEDEPort == MTEnum.CalPort.Port4)
            {
                // With Port4 as p, z is port 3, so ETpz becomes ET43 and ETzp becomes ET34.
                EDp = ED4;
                EPpS = EP4S;
                ETpp = ET44;
                EPpL = EP4L;
                ETpx = ET41;
                ETxp = ET14;
                ETpy = ET42;
                ETyp = ET24;
                ETpz = ET43;
                ETzp = ET34;
                EPxL = EP1L;
                EPyL = EP2L;
                EPzL = EP3L;
                EPxS = EP1S;
                EPyS = EP2S;
                EPzS = EP3S;
            }
        }
        #endregion

    }
}
