/*
 * Removes a calibration adapter for manual calibration. The public overloads store the error terms
 * of collections A and B as named standards, then run the adapter-removal routine with port 2
 * selected, copy collection C into named OC terms, and finish with a transfer step. The private
 * network-extraction routines compute per-frequency S-parameters of one adapter (Type B) or two
 * networks (Type C) from A and B, writing them into the supplied IMTS2PData objects. Each takes
 * square roots of transmission products and chooses each root's sign by comparing its phase
 * against a linear phase model built from the mean unwrapped phase slope.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Timers;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.PostProcessing.Calibration;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        #region Methods
        /// <summary>
        /// Network Extraction for ADAPTER Case-Type B
        /// </summary>
        private void NetworkExtractionP_TypeB(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, 
                    IMTS2PData myS2P1, double adapterLength, MTEnum.CalPort PortA)
        {
            // Any exception in the body, including an index error from too few points, is replaced
            // by a CalException carrying only this message.
            try
            {
                List<double> freq = A.FrequencyList;
                // Point count and frequencies come from A alone, and B is indexed by the same f,
                // so both collections must share one frequency grid. At least two points are
                // needed, because freq[1] is read below.
                int NPoints = A.NumPoints;              // get the number of points in the cal collection.     
                int tagen = A.Count;
                List<FloatComplex> myS11 = new List<FloatComplex>(NPoints);
                List<FloatComplex> myS22 = new List<FloatComplex>(NPoints);
                List<FloatComplex> myS21 = new List<FloatComplex>(NPoints);      //Trans S21=S12
                List<FloatComplex> myS21Root = new List<FloatComplex>(NPoints);

                DoubleVector S21argUnwrap = new DoubleVector(NPoints);
                DoubleVector S21arg = new DoubleVector(NPoints);
                //	Phase wrap calculations
                FloatComplexVector S21RootComplex = new FloatComplexVector(NPoints);
                FloatVector S21RootUnwrap = new FloatVector(NPoints);
                // Holds NPoints-1 steps between adjacent root phases, whose mean gives the phase
                // slope.
                FloatVector phsDiff = new FloatVector(NPoints - 1);
                double DX = 0;

                //Iterative PART-steps2 and 3
                for (int f = 0; f < NPoints; f++)
                {
                    // S11 must be computed first, because S21 depends on S11 and S22 depends on
                    // both S11 and S21.
                    myS11.Add(getS11TypeB_quad(A, B, f));
                    myS21.Add(getS21_12TypeB_quad(A, B, myS11[f], f));
                    myS22.Add(getS22TypeB_quad(A, B, myS11[f], myS21[f], f));
                    // Arg gives phase in radians wrapped to ±π, so halving it directly would jump
                    // at each wrap.
                    S21arg[f] = NMathFunctions.Arg(myS21[f]);// in radians
                }
                // Unwrapping removes 2π jumps before halving. For example, wrapped phases 3.1 then
                // -3.1 become 3.1 then about 3.18, so the halved root phases run 1.55, 1.59
                // instead of 1.55, -1.55.
                unwrap(S21arg, out S21argUnwrap);
                for (int f = 0; f < NPoints; f++)
                {
                    float temp = NMathFunctions.Abs(myS21[f]);

                    // The root's magnitude is the square root of |S21|, and its phase is half the
                    // unwrapped phase.
                    float magS21 = Convert.ToSingle(Math.Sqrt(temp));
                    float ang;
                    ang = Convert.ToSingle(S21argUnwrap[f] / 2.0);       
                    S21RootUnwrap[f] = ang;
                    if (f > 0) phsDiff[f - 1] = (S21RootUnwrap[f] - S21RootUnwrap[f - 1]);
                    S21RootComplex[f] = FloatComplex.FromPolar(magS21, S21RootUnwrap[f]);
                }               //	****End wrap
                
                // Mean phase step per frequency step, in radians.
                double AvDiff = NMathFunctions.DoubleMeanFunction.Invoke((DoubleVector)phsDiff);
                
	            // Converts the mean step to an electrical length. |AvDiff| in degrees divided by
	            // 360·Δf gives a delay, which is scaled by Light_Speed. For example, 3.6° per 1
	            // MHz step gives a delay of 1e-8, times Light_Speed.
	            double DPhase = (Light_Speed * (Math.Abs(AvDiff) * 180.0/ Math.PI));
                DPhase /= (360.0 * (freq[1]-freq[0]));
                DPhase=Math.Abs(DPhase);
                // A positive user-supplied adapterLength overrides the estimate from measured
                // phase.
                if(adapterLength>0.0)
                    DPhase = (Light_Speed * adapterLength);
                // adapterLength now acts as a delay, because it later multiplies 2π·freq to give
                // phase. A user value passes through unchanged, and an estimate becomes
                // |AvDiff|/(2πΔf).
                adapterLength = DPhase / Light_Speed;
                    
		        double twopi=2.0 * Math.PI;
                for (int f = 0; f < NPoints; f++)
                {
                    double pq = twopi * freq[f];
                    // Model phase of the adapter's transmission root for a pure delay at this
                    // frequency.
                    double A1 = -pq * adapterLength;
                    // The square root leaves a ± sign ambiguity that the next steps resolve
                    // against the model phase A1.
                    myS21Root.Add(NMathFunctions.Sqrt(myS21[f]));
                    DX = NMathFunctions.Arg(myS21Root[f]);

			        /* Truncate phase ambiguity of the adapter */
                    DX = (DX - A1) % twopi;
                    // Together with the two negations below, this keeps or flips the root. If the
                    // root phase equals A1, DX becomes -π, the root is flipped twice and kept. If
                    // it is A1+π, DX becomes 0, there is no first flip, and the final negation
                    // flips it once.
                    DX = DX - Math.PI;
                    if (DX > Math.PI / 2 || DX < -Math.PI / 2)
                        myS21Root[f] = -myS21Root[f];

                    myS21Root[f] = -myS21Root[f];
                    // S12 is given the same value as S21, treating the adapter as reciprocal.
                    myS2P1.S11[f] = myS11[f];
               		myS2P1.S22[f] = myS22[f];
		            myS2P1.S21[f] = myS21Root[f];
		            myS2P1.S12[f] = myS21Root[f];
                }
            }
            catch
            {
                throw new CalException("BaseCal.NE Type B Exception");
            }
        }

        /// <summary>
        /// Network Extraction for ADAPTER Case-Type C  
        /// </summary>
        private void NetworkExtractionP_TypeC(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IMTS2PData myS2P1, IMTS2PData myS2P2, MTEnum.CalPort PortA, MTEnum.CalPort PortB)
        {
            try
            {
                // Frequencies come from myS2P1, and each point is located in A and B through
                // myFindIndex, so A and B are addressed by matching frequency rather than by
                // position.
                List<double> freq = myS2P1.FreqList;
                int NPoints = myS2P1.NumPoints;              // get the number of points in the cal collection.     
                int tagen = A.Count;
                double frequency;
                FloatComplex S11A, S11D, S21_12D;
                List<FloatComplex> myS21_12A = new List<FloatComplex>(NPoints);
                List<FloatComplex> myS21_12D = new List<FloatComplex>(NPoints);
                FloatComplex diff1, diff2;
                DoubleVector S21_12A_arg = new DoubleVector(NPoints);
                DoubleVector S21_12D_arg = new DoubleVector(NPoints);                
                //	Phase wrap calculations
                FloatComplexVector S21RootComplex = new FloatComplexVector(NPoints);
                FloatVector S21RootUnwrap = new FloatVector(NPoints);
                FloatVector phsDiff = new FloatVector(NPoints - 1);
                //  Determination of 2nd sign of the transmission term                
                double pha1 = 0, pha2 = 0, pha3 = 0;
                // Sign memory for tie-breaking: 0 means undecided, 1 means the last point used the
                // positive root, and 2 means it used the negative root.
                int signvstg = 0;
                for (int f = 0; f < NPoints; f++)
                {
                    frequency = myS2P1.FreqList[f];
                    int findIndexA = myFindIndex(A.FrequencyList, frequency);
                    int findIndexB = myFindIndex(B.FrequencyList, frequency);
                    // S11 of the first network goes into myS2P1 and S11 of the second into myS2P2.
                    // The transmission and S22 terms for each depend on these values.
                    S11A = getS11_1NE_quad(A, B, findIndexA, findIndexB);
                    myS2P1.S11[f] = S11A;
                    S11D = getS11_2NE_quad(A, B, findIndexA, findIndexB);
                    myS2P2.S11[f] = S11D;
                    myS21_12A.Add( getS21_12_1NE_quad(A,B,S11A, findIndexA, findIndexB));
                    S21_12A_arg[f] = NMathFunctions.Arg(myS21_12A[f]);  // in radians
                    myS21_12D.Add( getS21_12_2NE_quad(A,B,S11D, findIndexA, findIndexB));
                    S21_12D_arg[f] = NMathFunctions.Arg(myS21_12D[f]);  // in radians
                    myS2P1.S21[f] = myS21_12A[f];
                    // S21 temporarily holds the full transmission product and S12 holds 1. Both
                    // are overwritten by the signed square root in the sign-selection loops below.
                    myS2P1.S12[f] = new FloatComplex(1f, 0f);
                    myS2P2.S21[f] = myS21_12D[f];
                    myS2P2.S12[f] = new FloatComplex(1f, 0f);
                    FloatComplex myS22A = getS22_1NE_quad(A, B, S11A, myS21_12A[f], findIndexA,findIndexB);
                    myS2P1.S22[f] = myS22A;
                    FloatComplex myS22D = getS22_2NE_quad(A, B, S11D, myS21_12D[f], findIndexA,findIndexB);
                    myS2P2.S22[f] = myS22D;
                    S21_12A_arg[f] = NMathFunctions.Arg(myS21_12A[f]);// in radians
                    S21_12D_arg[f] = NMathFunctions.Arg(myS21_12D[f]);// in radians
                }
                DoubleVector unwrappedVectorA;
                DoubleVector unwrappedVectorD;
                // Both phase sequences are unwrapped so each network's root phase can be halved
                // without jumps.
                unwrap(S21_12A_arg, out unwrappedVectorA);
                unwrap(S21_12D_arg, out unwrappedVectorD);
                for (int f = 0; f < NPoints; f++)
                {
                    float temp = NMathFunctions.Abs(myS21_12A[f]);
                    float magS21 = Convert.ToSingle(Math.Sqrt(temp));
                    // Only the first network's phases are used here; the second network repeats
                    // this on the same buffers further down.
                    S21RootUnwrap[f] = Convert.ToSingle(unwrappedVectorA[f]/ 2.0);
                    if (f > 0) phsDiff[f - 1] = (S21RootUnwrap[f] - S21RootUnwrap[f - 1]);
                }                   // end wrap	
                double AvDiff = NMathFunctions.DoubleMeanFunction.Invoke((DoubleVector)phsDiff);
                // Unlike Type B, the sign of AvDiff is kept here, so DPhase may be negative. It is
                // the electrical length Light_Speed·AvDiff/(2πΔf).
                double DPhase = (Light_Speed * (AvDiff * 180.0 / Math.PI));
                DPhase /= (360.0 * ((freq[1] - freq[0])));
                // solution without approximation
                for (int f = 0; f < NPoints; f++)
                {
                    FloatComplex myS21_12 = NMathFunctions.Sqrt(myS21_12A[f]);
                    // PhaseOut supplies the reference phasor for this frequency from the estimated
                    // length, and the root's sign is judged against it.
                    FloatComplex alfaB = PhaseOut(DPhase, freq[f]);
                    // diff1 and diff2 pair the reference's real part with the negated and the
                    // original imaginary part of the root, giving two candidate phases to compare.
                    diff1 = new FloatComplex(alfaB.Real, -myS21_12.Imag);
                    diff2 = new FloatComplex(alfaB.Real, myS21_12.Imag);
                    pha1 = NMathFunctions.Arg(alfaB);
                    // All three phases are mapped into [0, 2π) so that the absolute differences
                    // below compare like with like.
                    if(pha1 < 0)
                        pha1 += 2.0 * Math.PI;
                    pha2 = NMathFunctions.Arg(diff1);
                    if(pha2 < 0)
                        pha2 += 2.0 * Math.PI;
                    pha3 = NMathFunctions.Arg(diff2);
                    if(pha3 < 0)
                        pha3 += 2.0 * Math.PI;
                    // a is the reference's phase distance from diff1 and b from diff2; the smaller
                    // one selects the sign.
                    double a = Math.Abs(pha1 - pha2);
                    double b = Math.Abs(pha1 - pha3);                    
                    // When a and b are within 0.25 rad, the earlier choice breaks the tie by
                    // adding 0.25 against the other option. For example, a=1.0 and b=1.1 after a
                    // negative choice become a=1.25, b=1.1, so the negative root is kept.
                    if((Math.Abs(a-b) < 0.25) )
                    {
                        // At the start, with a near-zero length below 1e9, the positive root is
                        // favoured.
                        if (signvstg == 0 && (Math.Abs(DPhase) < 0.05) && (freq[f] < 1.0e9))
                            signvstg = 1;   // port 2 is likely to be an adapter
                        if (signvstg == 1)
                            b += 0.25;
                        else if (signvstg == 2)
                            a += 0.25;
                    }
                    if (a < b)
                    {
                        // Recording the choice lets the next point's tie-break follow it, keeping
                        // the sign consistent across frequency.
                        signvstg = 1;
                        myS2P1.S21[f] = myS21_12;
                        myS2P1.S12[f] = myS21_12;
                    }
                    else
                    {
                        signvstg = 2;
                        myS2P1.S21[f] = -myS21_12;
                        myS2P1.S12[f] = -myS21_12;
                    }
                }
                // Repeats the slope estimate for the second network, overwriting the shared
                // S21RootUnwrap and phsDiff buffers.
                for (int f = 0; f < NPoints; f++)
                {
                    float temp = NMathFunctions.Abs(myS21_12D[f]);
                    float magS21 = Convert.ToSingle(Math.Sqrt(temp));
                    S21RootUnwrap[f] = Convert.ToSingle(unwrappedVectorD[f] / 2.0);
                    if (f > 0) phsDiff[f - 1] = (S21RootUnwrap[f] - S21RootUnwrap[f - 1]);
                }                   // end wrap
                // Resets the sign memory so the second network's tie-breaking does not inherit the
                // first network's last choice.
                signvstg = 0;
                AvDiff = NMathFunctions.DoubleMeanFunction.Invoke((DoubleVector)phsDiff);
                DPhase = (Light_Speed * (AvDiff * 180.0 / Math.PI));
                DPhase /= (360.0 * ((freq[1] - freq[0])));
                for (int f = 0; f < NPoints; f++)
                {
                    S21_12D = NMathFunctions.Sqrt(myS21_12D[f]);
                    FloatComplex alfaD = PhaseOut(DPhase, freq[f]);
                    diff1 = new FloatComplex(alfaD.Real, -S21_12D.Imag);
                    diff2 = new FloatComplex(alfaD.Real, S21_12D.Imag);

                    pha1 = NMathFunctions.Arg(alfaD);
                    if (pha1 < 0)
                        pha1 += 2.0 * Math.PI;
                    pha2 = NMathFunctions.Arg(diff1);
                    if (pha2 < 0)
                        pha2 += 2.0 * Math.PI;
                    pha3 = NMathFunctions.Arg(diff2);
                    if (pha3 < 0)
                        pha3 += 2.0 * Math.PI;
                    double a = Math.Abs(pha1 - pha2);
                    double b = Math.Abs(pha1 - pha3);
                    if ((Math.Abs(a - b) < 0.25))
                    {
                        if (signvstg == 0 && (Math.Abs(DPhase) < 0.05) && (freq[f] < 1.0e9))
                            signvstg = 1;   // port 2 is likely to be an adapter
                        if (signvstg == 1)
                            b += 0.25;
                        else if (signvstg == 2)
                            a += 0.25;
                    }
                    if (a < b)
                    {
                        signvstg = 1;
                        myS2P2.S21[f] = S21_12D;
                        myS2P2.S12[f] = S21_12D;
                    }
                    else
                    {
                        signvstg = 2;
                        myS2P2.S21[f] = -S21_12D;
                        myS2P2.S12[f] = -S21_12D;
                    }
                }
            }
            catch
            {
                // As in Type B, the original exception is discarded and this message is thrown.
                throw new CalException("BaseCal.NE Type C Exception");
            }
        }
        /// <summary>
        /// Manual Method to initiate Adapter Removal operation procedure
        /// will contain the IRFCoefficient Collections
        /// for MainCal collections, standard data and other neccessary data and users input like
        /// Adapter Length and adapter type based on that "A", "B", "C functions be called for 
        /// AdapterRemoval operation procedure
        /// Calibration type, Frequency list
        /// </summary>
        public void AdapterRemoval_Manual(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IRFCalCoefficientCollection C,
            double adapterLength)
        {
            // Stores ten error terms of A and then of B through writeStandard, each under a name
            // made of the collection letter, "M" and the term.
            writeStandard("AMED1", A[MTEnum.ErrorTerms.ED1].DataValue);
            writeStandard("AMED2", A[MTEnum.ErrorTerms.ED2].DataValue);
            writeStandard("AMEP1S", A[MTEnum.ErrorTerms.EP1S].DataValue);
            writeStandard("AMEP2S", A[MTEnum.ErrorTerms.EP2S].DataValue);
            writeStandard("AMET11", A[MTEnum.ErrorTerms.ET11].DataValue);
            writeStandard("AMET22", A[MTEnum.ErrorTerms.ET22].DataValue);
            writeStandard("AMET21", A[MTEnum.ErrorTerms.ET21].DataValue);
            writeStandard("AMET12", A[MTEnum.ErrorTerms.ET12].DataValue);
            writeStandard("AMEP2L", A[MTEnum.ErrorTerms.EP2L].DataValue);
            writeStandard("AMEP1L", A[MTEnum.ErrorTerms.EP1L].DataValue);
            writeStandard("BMED1", B[MTEnum.ErrorTerms.ED1].DataValue);
            writeStandard("BMED2", B[MTEnum.ErrorTerms.ED2].DataValue);
            writeStandard("BMEP1S", B[MTEnum.ErrorTerms.EP1S].DataValue);
            writeStandard("BMEP2S", B[MTEnum.ErrorTerms.EP2S].DataValue);
            writeStandard("BMET11", B[MTEnum.ErrorTerms.ET11].DataValue);
            writeStandard("BMET22", B[MTEnum.ErrorTerms.ET22].DataValue);
            writeStandard("BMET21", B[MTEnum.ErrorTerms.ET21].DataValue);
            writeStandard("BMET12", B[MTEnum.ErrorTerms.ET12].DataValue);
            writeStandard("BMEP2L", B[MTEnum.ErrorTerms.EP2L].DataValue);
            writeStandard("BMEP1L", B[MTEnum.ErrorTerms.EP1L].DataValue);
            // This overload has no port argument and always selects port 2 for the adapter.
            MTEnum.AdaptorPortSelEnum portSel = MTEnum.AdaptorPortSelEnum.Port2;
            // C is read back by copyTermsIn only after AdapterRemoval has run, so the call order
            // must not change.
            AdapterRemoval(A, B, C, adapterLength, portSel);
            copyTermsIn(C);
			// Runs after C has been copied into the OC terms, so it sees the new values.
			copyOCXtoMT();

        }
        /// <summary>
        /// Manual Method for Quad cal to initiate Adapter Removal operation procedure
        /// will contain the IRFCoefficient Collections
        /// for MainCal collections, standard data and other neccessary data and users input like
        /// Adapter Length and adapter type based on that "A", "B", "C functions be called for 
        /// AdapterRemoval operation procedure
        /// Calibration type, Frequency list
        /// </summary>
        public void AdapterRemoval_Manual(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IRFCalCoefficientCollection C,
            double adapterLength, MTEnum.CalPort myPortPair)
        {
           
            // Stores the same twenty A and B terms as the two-argument overload before the quad
            // removal runs.
            writeStandard("AMED1", A[MTEnum.ErrorTerms.ED1].DataValue);
            writeStandard("AMED2", A[MTEnum.ErrorTerms.ED2].DataValue);
            writeStandard("AMEP1S", A[MTEnum.ErrorTerms.EP1S].DataValue);
            writeStandard("AMEP2S", A[MTEnum.ErrorTerms.EP2S].DataValue);
            writeStandard("AMET11", A[MTEnum.ErrorTerms.ET11].DataValue);
            writeStandard("AMET22", A[MTEnum.ErrorTerms.ET22].DataValue);
            writeStandard("AMET21", A[MTEnum.ErrorTerms.ET21].DataValue);
            writeStandard("AMET12", A[MTEnum.ErrorTerms.ET12].DataValue);
            writeStandard("AMEP2L", A[MTEnum.ErrorTerms.EP2L].DataValue);
            writeStandard("AMEP1L", A[MTEnum.ErrorTerms.EP1L].DataValue);
            writeStandard("BMED1", B[MTEnum.ErrorTerms.ED1].DataValue);
            writeStandard("BMED2", B[MTEnum.ErrorTerms.ED2].DataValue);
            writeStandard("BMEP1S", B[MTEnum.ErrorTerms.EP1S].DataValue);
            writeStandard("BMEP2S", B[MTEnum.ErrorTerms.EP2S].DataValue);
            writeStandard("BMET11", B[MTEnum.ErrorTerms.ET11].DataValue);
            writeStandard("BMET22", B[MTEnum.ErrorTerms.ET22].DataValue);
            writeStandard("BMET21", B[MTEnum.ErrorTerms.ET21].DataValue);
            writeStandard("BMET12", B[MTEnum.ErrorTerms.ET12].DataValue);
            writeStandard("BMEP2L", B[MTEnum.ErrorTerms.EP2L].DataValue);
            writeStandard("BMEP1L", B[MTEnum.ErrorTerms.EP1L].DataValue);		
            MTEnum.AdaptorPortSelEnum portSel = MTEnum.AdaptorPortSelEnum.Port2;
            // The caller's port pair is passed through, while the adapter port is still fixed to
            // port 2.
            AdapterRemoval_quad(A, B, C, adapterLength, portSel, myPortPair);
            copyTermsIn_quad(C);
            // Transfer step for the quad variant, run after copyTermsIn_quad has filled the OC
            // terms from C.
            copyOCXtoMTQuad();  
		}
        /// <summary>
        /// Copy C collection to MTs cal collections OC terms for QUAD Cal
        /// </summary>
        private void copyTermsIn_quad(IRFCalCoefficientCollection C)
        {
            // Copies forty terms from C into slots OC1 to OC40. The slot numbers follow this fixed
            // listing rather than the term names, for example OC2 takes EP1S, so the order must
            // match whatever reads these slots.
            copyTermIn("OC1", MTEnum.ErrorTerms.ED1, C);
            copyTermIn("OC2", MTEnum.ErrorTerms.EP1S, C);
            copyTermIn("OC3", MTEnum.ErrorTerms.ET11, C);
            copyTermIn("OC4", MTEnum.ErrorTerms.ET21, C);
            copyTermIn("OC5", MTEnum.ErrorTerms.EP2L, C);
            copyTermIn("OC6", MTEnum.ErrorTerms.EX21, C);
            copyTermIn("OC7", MTEnum.ErrorTerms.ED2, C);
            copyTermIn("OC8", MTEnum.ErrorTerms.EP2S, C);
            copyTermIn("OC9", MTEnum.ErrorTerms.ET22, C);
            copyTermIn("OC10", MTEnum.ErrorTerms.ET12, C);
            copyTermIn("OC11", MTEnum.ErrorTerms.EP1L, C);
            copyTermIn("OC12", MTEnum.ErrorTerms.EX12, C);
            // From OC13 on, the slots take the terms whose names carry ports 3 and 4, which the
            // two-argument path through copyTermsIn does not use.
            copyTermIn("OC13", MTEnum.ErrorTerms.ED3, C);
            copyTermIn("OC14", MTEnum.ErrorTerms.ET31, C);
            copyTermIn("OC15", MTEnum.ErrorTerms.ET32, C);
            copyTermIn("OC16", MTEnum.ErrorTerms.ET33, C);
            copyTermIn("OC17", MTEnum.ErrorTerms.ET23, C);
            copyTermIn("OC18", MTEnum.ErrorTerms.ET13, C);
            copyTermIn("OC19", MTEnum.ErrorTerms.EP3L, C);
            copyTermIn("OC20", MTEnum.ErrorTerms.EP3S, C);
            copyTermIn("OC21", MTEnum.ErrorTerms.EX31, C);
            copyTermIn("OC22", MTEnum.ErrorTerms.EX32, C);
            copyTermIn("OC23", MTEnum.ErrorTerms.EX13, C);
            copyTermIn("OC24", MTEnum.ErrorTerms.EX23, C);
            copyTermIn("OC25", MTEnum.ErrorTerms.ED4, C);
            copyTermIn("OC26", MTEnum.ErrorTerms.ET14, C);
            copyTermIn("OC27", MTEnum.ErrorTerms.ET41, C);
            copyTermIn("OC28", MTEnum.ErrorTerms.ET24, C);
            copyTermIn("OC29", MTEnum.ErrorTerms.ET42, C);
            copyTermIn("OC30", MTEnum.ErrorTerms.ET34, C);
            copyTermIn("OC31", MTEnum.ErrorTerms.ET43, C);
            copyTermIn("OC32", MTEnum.ErrorTerms.ET44, C);
            copyTermIn("OC33", MTEnum.ErrorTerms.EP4L, C);
            copyTermIn("OC34", MTEnum.ErrorTerms.EP4S, C);
            copyTermIn("OC35", MTEnum.ErrorTerms.EX14, C);
            copyTermIn("OC36", MTEnum.ErrorTerms.EX24, C);
            copyTermIn("OC37", MTEnum.ErrorTerms.EX34, C);
            copyTermIn("OC38", MTEnum.ErrorTerms.EX41, C);
            copyTermIn("OC39", MTEnum.ErrorTerms.EX42, C);
            copyTermIn("OC40", MTEnum.ErrorTerms.EX43, C);
        }
        #endregion Methods
    }
}
