/*
 * Runs adapter removal and several network-extraction variants on two-port calibration coefficient
 * collections and S-parameter data. Most entry points pass each error term of collections A and B
 * to writeStandard or writeNEStandard under a label prefixed with A or B, then hand the work to a
 * private routine. The port-mapped variants first call init_NE_Quad or init_NE_Quad_B, which set
 * shared fields (EDi, EPiS, ETii and their j counterparts) that decide which error terms are read,
 * so those calls must come before any indexing with them. Types E, F and G catch any failure and
 * throw a new CalException with a type-specific message, without the inner exception.
 */
using System;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing.Calibration;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        #region Public Methods
        //Adaptor Removal
        public void AdapterRemoval_AC(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IRFCalCoefficientCollection C, double adapterLength, AdaptorPortSelEnum adaptorPort)
        {
            // Each of the ten two-port error terms of A, then of B, is passed to writeStandard
            // under its own label before AdapterRemoval runs.
            writeStandard("AED1", A[ErrorTerms.ED1].DataValue);
            writeStandard("AED2", A[ErrorTerms.ED2].DataValue);
            writeStandard("AEP1S", A[ErrorTerms.EP1S].DataValue);
            writeStandard("AEP2S", A[ErrorTerms.EP2S].DataValue);
            writeStandard("AET11", A[ErrorTerms.ET11].DataValue);
            writeStandard("AET22", A[ErrorTerms.ET22].DataValue);
            writeStandard("AET21", A[ErrorTerms.ET21].DataValue);
            writeStandard("AET12", A[ErrorTerms.ET12].DataValue);
            writeStandard("AEP2L", A[ErrorTerms.EP2L].DataValue);
            writeStandard("AEP1L", A[ErrorTerms.EP1L].DataValue);
            writeStandard("BED1", B[ErrorTerms.ED1].DataValue);
            writeStandard("BED2", B[ErrorTerms.ED2].DataValue);
            writeStandard("BEP1S", B[ErrorTerms.EP1S].DataValue);
            writeStandard("BEP2S", B[ErrorTerms.EP2S].DataValue);
            writeStandard("BET11", B[ErrorTerms.ET11].DataValue);
            writeStandard("BET22", B[ErrorTerms.ET22].DataValue);
            writeStandard("BET21", B[ErrorTerms.ET21].DataValue);
            writeStandard("BET12", B[ErrorTerms.ET12].DataValue);
            writeStandard("BEP2L", B[ErrorTerms.EP2L].DataValue);
            writeStandard("BEP1L", B[ErrorTerms.EP1L].DataValue);
            // With the adaptor on Port1, A and B swap places and Port2 is passed instead; any
            // other port value goes through unchanged with A and B in their given order.
            if (adaptorPort == AdaptorPortSelEnum.Port1)
            {
                adaptorPort = AdaptorPortSelEnum.Port2;
                AdapterRemoval(B, A, C, adapterLength, adaptorPort);
            }
            else
            {
                AdapterRemoval(A, B, C, adapterLength, adaptorPort);
            }
            // C is handed to copyTermsIn only after AdapterRemoval has run with it, and
            // copyOCXtoMT comes last.
            copyTermsIn(C);
            copyOCXtoMT();
        }
        //NetworkExtraction

        public void NetworkExtraction(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IMTS2PData myS2P1, IMTS2PData myS2P2)
        {
            // Each term goes out with the frequency list of its own collection, so A and B are not
            // forced onto a shared frequency grid here.
            writeNEStandard("ANED1", A[ErrorTerms.ED1].DataValue, A.FrequencyList);
            writeNEStandard("ANED2", A[ErrorTerms.ED2].DataValue, A.FrequencyList);
            writeNEStandard("ANEP1S", A[ErrorTerms.EP1S].DataValue, A.FrequencyList);
            writeNEStandard("ANEP2S", A[ErrorTerms.EP2S].DataValue, A.FrequencyList);
            writeNEStandard("ANET11", A[ErrorTerms.ET11].DataValue, A.FrequencyList);
            writeNEStandard("ANET22", A[ErrorTerms.ET22].DataValue, A.FrequencyList);
            writeNEStandard("ANET21", A[ErrorTerms.ET21].DataValue, A.FrequencyList);
            writeNEStandard("ANET12", A[ErrorTerms.ET12].DataValue, A.FrequencyList);
            writeNEStandard("ANEP2L", A[ErrorTerms.EP2L].DataValue, A.FrequencyList);
            writeNEStandard("ANEP1L", A[ErrorTerms.EP1L].DataValue, A.FrequencyList);
            writeNEStandard("BNED1", B[ErrorTerms.ED1].DataValue, B.FrequencyList);
            writeNEStandard("BNED2", B[ErrorTerms.ED2].DataValue, B.FrequencyList);
            writeNEStandard("BNEP1S", B[ErrorTerms.EP1S].DataValue, B.FrequencyList);
            writeNEStandard("BNEP2S", B[ErrorTerms.EP2S].DataValue, B.FrequencyList);
            writeNEStandard("BNET11", B[ErrorTerms.ET11].DataValue, B.FrequencyList);
            writeNEStandard("BNET22", B[ErrorTerms.ET22].DataValue, B.FrequencyList);
            writeNEStandard("BNET21", B[ErrorTerms.ET21].DataValue, B.FrequencyList);
            writeNEStandard("BNET12", B[ErrorTerms.ET12].DataValue, B.FrequencyList);
            writeNEStandard("BNEP2L", B[ErrorTerms.EP2L].DataValue, B.FrequencyList);
            writeNEStandard("BNEP1L", B[ErrorTerms.EP1L].DataValue, B.FrequencyList);
            // Unlike the port-mapped variants, this path always uses the fixed port 1 and port 2
            // terms and does no port swapping.
            NetworkExtractionP(A, B, myS2P1, myS2P2);
        }


        public void NetworkExtraction_TypeA(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IMTS2PData myS2P1, double adapterLength, CalPort PortA, CalPort PortB)
        {
            // The comparison uses the enum's underlying values. init_NE_Quad always gets the
            // lesser port first. The routine always gets the greater port first, along with the
            // collection given for that port. For example, with PortA greater, A and PortA lead.
            // With PortB greater, B and PortB lead.
            if (PortA > PortB)
            {
                init_NE_Quad(PortB, PortA);
                NetworkExtractionP_TypeA(A, B, myS2P1, adapterLength, PortA, PortB);
            }
            else
            {
                init_NE_Quad(PortA, PortB);
                NetworkExtractionP_TypeA(B, A, myS2P1, adapterLength, PortB, PortA);
            }
            // Here the terms are written after the extraction routine has run, and they are
            // indexed through the quad fields that init_NE_Quad set above.
            writeNEStandard("ANED1", A[EDi].DataValue, A.FrequencyList);
            writeNEStandard("ANED2", A[EDj].DataValue, A.FrequencyList);
            writeNEStandard("ANEP1S", A[EPiS].DataValue, A.FrequencyList);
            writeNEStandard("ANEP2S", A[EPjS].DataValue, A.FrequencyList);
            writeNEStandard("ANET11", A[ETii].DataValue, A.FrequencyList);
            writeNEStandard("ANET22", A[ETjj].DataValue, A.FrequencyList);
            writeNEStandard("ANET21", A[ETji].DataValue, A.FrequencyList);
            writeNEStandard("ANET12", A[ETij].DataValue, A.FrequencyList);
            writeNEStandard("ANEP2L", A[EPjL].DataValue, A.FrequencyList);
            writeNEStandard("ANEP1L", A[EPiL].DataValue, A.FrequencyList);
            writeNEStandard("BNED1", B[EDi].DataValue, B.FrequencyList);
            writeNEStandard("BNED2", B[EDj].DataValue, B.FrequencyList);
            writeNEStandard("BNEP1S", B[EPiS].DataValue, B.FrequencyList);
            writeNEStandard("BNEP2S", B[EPjS].DataValue, B.FrequencyList);
            writeNEStandard("BNET11", B[ETii].DataValue, B.FrequencyList);
            writeNEStandard("BNET22", B[ETjj].DataValue, B.FrequencyList);
            writeNEStandard("BNET21", B[ETji].DataValue, B.FrequencyList);
            writeNEStandard("BNET12", B[ETij].DataValue, B.FrequencyList);
            writeNEStandard("BNEP2L", B[EPjL].DataValue, B.FrequencyList);
            writeNEStandard("BNEP1L", B[EPiL].DataValue, B.FrequencyList);
        }
        /// <summary>
        /// Handles a single port. It sets only the port-i fields and writes only the directivity,
        /// source match and reflection tracking terms of A and B.
        /// </summary>
        public void NetworkExtraction_TypeB(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IMTS2PData myS2P1, double adapterLength, CalPort PortA)
        {
            // The fields must be set before the indexing below, since A[EDi] and the rest read
            // whatever init_NE_Quad_B left in them.
            init_NE_Quad_B(PortA);
            writeNEStandard("ANED1", A[EDi].DataValue, A.FrequencyList);
            writeNEStandard("ANEP1S", A[EPiS].DataValue, A.FrequencyList);
            writeNEStandard("ANET11", A[ETii].DataValue, A.FrequencyList);
            writeNEStandard("BNED1", B[EDi].DataValue, B.FrequencyList);
            writeNEStandard("BNEP1S", B[EPiS].DataValue, B.FrequencyList);
            writeNEStandard("BNET11", B[ETii].DataValue, B.FrequencyList);
            NetworkExtractionP_TypeB(A, B, myS2P1, adapterLength, PortA);
        }
        /// <summary>
        /// Maps Port1, Port2 or Port3 onto that port's ED, EPS and ET terms. Any other port leaves
        /// EDi, EPiS and ETii as the previous init call set them.
        /// </summary>
        private void init_NE_Quad_B(CalPort PortA)
        {
            if (PortA == CalPort.Port1)
            {
                EDi = ErrorTerms.ED1; EPiS = ErrorTerms.EP1S; ETii = ErrorTerms.ET11;
            }
            if (PortA == CalPort.Port2)
            {
                EDi = ErrorTerms.ED2; EPiS = ErrorTerms.EP2S; ETii = ErrorTerms.ET22;
            }
            if (PortA == CalPort.Port3)
            { EDi = ErrorTerms.ED3; EPiS = ErrorTerms.EP3S; ETii = ErrorTerms.ET33; }
        }

        /// <summary>
        /// No ordering of the ports is done here. init_NE_Quad and the routine both get PortA and
        /// PortB exactly as given.
        /// </summary>
        public void NetworkExtraction_TypeC(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IMTS2PData myS2P1, IMTS2PData myS2P2, CalPort PortA, CalPort PortB)
        {
            init_NE_Quad(PortA, PortB);
            writeNEStandard("ANED1", A[EDi].DataValue, A.FrequencyList);
            writeNEStandard("ANED2", A[EDj].DataValue, A.FrequencyList);
            writeNEStandard("ANEP1S", A[EPiS].DataValue, A.FrequencyList);
            writeNEStandard("ANEP2S", A[EPjS].DataValue, A.FrequencyList);
            writeNEStandard("ANET11", A[ETii].DataValue, A.FrequencyList);
            writeNEStandard("ANET22", A[ETjj].DataValue, A.FrequencyList);
            writeNEStandard("ANET21", A[ETji].DataValue, A.FrequencyList);
            writeNEStandard("ANET12", A[ETij].DataValue, A.FrequencyList);
            writeNEStandard("ANEP2L", A[EPjL].DataValue, A.FrequencyList);
            writeNEStandard("ANEP1L", A[EPiL].DataValue, A.FrequencyList);
            writeNEStandard("BNED1", B[EDi].DataValue, B.FrequencyList);
            writeNEStandard("BNED2", B[EDj].DataValue, B.FrequencyList);
            writeNEStandard("BNEP1S", B[EPiS].DataValue, B.FrequencyList);
            writeNEStandard("BNEP2S", B[EPjS].DataValue, B.FrequencyList);
            writeNEStandard("BNET11", B[ETii].DataValue, B.FrequencyList);
            writeNEStandard("BNET22", B[ETjj].DataValue, B.FrequencyList);
            writeNEStandard("BNET21", B[ETji].DataValue, B.FrequencyList);
            writeNEStandard("BNET12", B[ETij].DataValue, B.FrequencyList);
            writeNEStandard("BNEP2L", B[EPjL].DataValue, B.FrequencyList);
            writeNEStandard("BNEP1L", B[EPiL].DataValue, B.FrequencyList);

            NetworkExtractionP_TypeC(A, B, myS2P1, myS2P2, PortA, PortB);
        }
        /// <summary>
        /// Passes its arguments straight to NetworkExtractionP_TypeD without writing any standards.
        /// </summary>
        public void NetworkExtraction_TypeD(IMTS2PData myS2P_in, IMTS2PData myS2P1, IMTS2PData myS2P2, double adapterLength)
        {
            NetworkExtractionP_TypeD(myS2P_in, myS2P1, myS2P2, adapterLength);
        }
        /// <summary>
        /// Runs two passes of the type C routine on the same A and B collections. Port1 and Port3
        /// use myS2P1 and myS2P3. Port2 and Port4 use myS2P2 and myS2P4.
        /// </summary>
        public void NetworkExtraction_TypeE(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IMTS2PData myS2P1, IMTS2PData myS2P2, IMTS2PData myS2P3, IMTS2PData myS2P4, double adapterLength1, double adapterLength2, double adapterLength3, double adapterLength4)
        {
            try
            {
                CalPort PortA = CalPort.Port1;
                CalPort PortB = CalPort.Port3;
                // init_NE_Quad is called again before each pass, because the routine relies on the
                // quad fields for the current port pair.
                init_NE_Quad(PortA, PortB);
                NetworkExtractionP_TypeC(A, B, myS2P1, myS2P3, PortA, PortB);

                PortA = CalPort.Port2;
                PortB = CalPort.Port4;
                init_NE_Quad(PortA, PortB);
                NetworkExtractionP_TypeC(A, B, myS2P2, myS2P4, PortA, PortB);
            }
            catch
            {
                throw new CalException("BaseCal.NE Type E Exception");
            }
        }
        /// <summary>
        /// Takes a four-port measurement and handles it as two port pairs. Each pair is turned into
        /// a two-port by init_NE_TypeF and then processed by the type D routine with its own
        /// adapter length.
        /// </summary>
        public void NetworkExtraction_TypeF(IS4PData myS4P_in1, IMTS2PData myS2P1, IMTS2PData myS2P2,
            IMTS2PData myS2P3, IMTS2PData myS2P4, double adapterLength1, double adapterLength2)
        {
            try
            {
                CalPort PortA = CalPort.Port1;
                CalPort PortB = CalPort.Port3;
                // One temporary two-port object, sized on the four-port's frequency list, serves
                // both passes. The second init_NE_TypeF call reuses it for the Port2/Port4 pair.
                IMTS2PData s2p_temp1 = new MTS2PData(myS4P_in1.FreqList);
                init_NE_TypeF(myS4P_in1, s2p_temp1, PortA, PortB);
                NetworkExtractionP_TypeD(s2p_temp1, myS2P1, myS2P3, adapterLength1);

                PortA = CalPort.Port2;
                PortB = CalPort.Port4;
                init_NE_TypeF(myS4P_in1, s2p_temp1, PortA, PortB);
                NetworkExtractionP_TypeD(s2p_temp1, myS2P2, myS2P4, adapterLength2);
            }
            catch
            {
                throw new CalException("BaseCal.NE Type F Exception");
            }
        }
        /// <summary>
        /// Delegates to NetworkExtractionP_TypeG, and any exception it raises becomes a
        /// CalException.
        /// </summary>
        public void NetworkExtraction_TypeG(IS4PData myS4P_in1, IS4PData myS4P_out1, IS4PData myS4P_out2)
        {
            try
            {
                NetworkExtractionP_TypeG(myS4P_in1, myS4P_out1, myS4P_out2);
            }
            catch
            {
                throw new CalException("BaseCal.NE Type G Exception");
            }
        }

        /// <summary>
        /// Splits a four-port measurement into two four-port outputs. Both outputs get the same
        /// pair of 2x2 blocks that eigSQRT returns from the input's 3-4/1-2 transmission blocks.
        /// The first output keeps the input's port 1-2 block. The second output takes the input's
        /// port 3-4 block, moved into its 1-2 positions.
        /// </summary>
        private void NetworkExtractionP_TypeG_original(IS4PData myS4P_in1, IS4PData myS4P_out1, IS4PData myS4P_out2)
        {
            try
            {
                // Port3 is the default. A channel access point, when present, overrides it with
                // the port selected in its network-extraction settings before GMap runs on the
                // second output.
                CalPort port_ni = CalPort.Port3;
                if (channelAccessPoint != null)
                {
                    port_ni = channelAccessPoint.TrCalibrator.NtwkExtraction.SelectedPort;
                }
                GMap(port_ni, myS4P_out2, SparamSXPEnum.eS21);
                // The port 3-4 block of both outputs is cleared before the loop, which never
                // writes those entries.
                setZero(myS4P_out2.S33);
                setZero(myS4P_out2.S34);
                setZero(myS4P_out2.S43);
                setZero(myS4P_out2.S44);
                setZero(myS4P_out1.S33);
                setZero(myS4P_out1.S34);
                setZero(myS4P_out1.S43);
                setZero(myS4P_out1.S44);
                // The loop count comes from the input, so both outputs need at least that many
                // points per S-parameter.
                int numpoints = myS4P_in1.NumPoints;
                // M is allocated once and refilled at each frequency. M2 is replaced by each
                // eigSQRT call.
                CenterSpace.NMath.Core.FloatComplexMatrix M = new CenterSpace.NMath.Core.FloatComplexMatrix(2, 2);
                CenterSpace.NMath.Core.FloatComplexMatrix M2;
                for (int i = 0; i < numpoints; i++)
                {
                    // The rows of M are S31/S32 and S41/S42, the paths from input ports 1 and 2
                    // into ports 3 and 4. The result goes into the same positions of both outputs.
                    M[0, 0] = myS4P_in1.S31[i];
                    M[0, 1] = myS4P_in1.S32[i];
                    M[1, 0] = myS4P_in1.S41[i];
                    M[1, 1] = myS4P_in1.S42[i];
                    eigSQRT(M, out M2);
                    myS4P_out1.S31[i] = M2[0, 0];
                    myS4P_out2.S31[i] = M2[0, 0];
                    myS4P_out1.S32[i] = M2[0, 1];
                    myS4P_out2.S32[i] = M2[0, 1];
                    myS4P_out1.S41[i] = M2[1, 0];
                    myS4P_out2.S41[i] = M2[1, 0];
                    myS4P_out1.S42[i] = M2[1, 1];
                    myS4P_out2.S42[i] = M2[1, 1];
                    // The same is done for the reverse block: rows S13/S14 and S23/S24, from ports
                    // 3 and 4 into ports 1 and 2.
                    M[0, 0] = myS4P_in1.S13[i];
                    M[0, 1] = myS4P_in1.S14[i];
                    M[1, 0] = myS4P_in1.S23[i];
                    M[1, 1] = myS4P_in1.S24[i];
                    eigSQRT(M, out M2);
                    myS4P_out1.S13[i] = M2[0, 0];
                    myS4P_out2.S13[i] = M2[0, 0];
                    myS4P_out1.S14[i] = M2[0, 1];
                    myS4P_out2.S14[i] = M2[0, 1];
                    myS4P_out1.S23[i] = M2[1, 0];
                    myS4P_out2.S23[i] = M2[1, 0];
                    myS4P_out1.S24[i] = M2[1, 1];
                    myS4P_out2.S24[i] = M2[1, 1];
                    myS4P_out1.S11[i] = myS4P_in1.S11[i];
                    myS4P_out1.S12[i] = myS4P_in1.S12[i];
                    myS4P_out1.S21[i] = myS4P_in1.S21[i];
                    myS4P_out1.S22[i] = myS4P_in1.S22[i];
                    // The second output's 1-2 positions take the input's 3-4 reflection and
                    // transmission terms, so S33 becomes S11, S34 becomes S12, S43 becomes S21,
                    // and S44 becomes S22.
                    myS4P_out2.S11[i] = myS4P_in1.S33[i];
                    myS4P_out2.S12[i] = myS4P_in1.S34[i];
                    myS4P_out2.S21[i] = myS4P_in1.S43[i];
                    myS4P_out2.S22[i] = myS4P_in1.S44[i];
                }
                // The 1-2 blocks of both outputs are cleared only when a channel access point
                // exists and its ZeroMatchTerms flag is set. Otherwise the values copied in the
                // loop remain.
                if (channelAccessPoint != null)
                {
                    bool bZeroMatchTerms = channelAccessPoint.TrCalibrator.NtwkExtraction.ZeroMatchTerms;
                    if (bZeroMatchTerms == true)
                    {
                        setZero(myS4P_out1.S11);
                        setZero(myS4P_out1.S12);
                        setZero(myS4P_out1.S21);
                        setZero(myS4P_out1.S22);
                        setZero(myS4P_out2.S11);
                        setZero(myS4P_out2.S12);
                        setZero(myS4P_out2.S21);
                        setZero(myS4P_out2.S22);
                    }
                }
            }
            catch
            {
                throw new CalException("BaseCal.NE Type G Exception");
            }
        }
        #endregion
    }
}
