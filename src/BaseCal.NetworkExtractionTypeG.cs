/*
 * Splits a four-port S-parameter data set, point by point, into two output data sets. The two 2x2
 * cross blocks are each replaced by their matrix square root and written into both outputs. The
 * two diagonal blocks are copied one to each output, or cleared. Every read and write goes through
 * GMap, which turns a parameter name into one of the data set's lists after permuting port indices
 * by the selected port, so the same loop serves three port choices. eigSQRT supplies the 2x2
 * square root, while setZero, setFCData and init_NE_TypeF are list helpers.
 */
using System;
using System.Collections.Generic;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.PostProcessing.Calibration;
using CenterSpace.NMath.Core;


namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        #region PRIVATE METHODS

        /// <summary>
        /// Fills myS4P_out1 and myS4P_out2 from myS4P_in1. The output lists must already hold at
        /// least NumPoints of myS4P_in1 entries, because the loop only assigns by index and never
        /// adds. Under the (CalPort)ET31 mapping, the first block read into XX1 is S31, S32, S41,
        /// S42 and the second is S13, S14, S23, S24. out1 receives input S11..S22, and out2
        /// receives input S33, S34, S43, S44 in its S11..S22 slots.
        /// </summary>
        private void NetworkExtractionP_TypeG(IS4PData myS4P_in1, IS4PData myS4P_out1, IS4PData myS4P_out2)
        {
            // Any exception raised in the body, including the CalException thrown by eigSQRT,
            // reaches the caller as the single CalException in the catch below.
            try
            {
                //***************************************************************************************
                //	This routine uses eigenvalue decomposition of sub-matrices of the S matrix
                //	to produced an "embedded" network.
                //
                //***************************************************************************************

                var portNum1 = (MTEnum.CalPort)ET31;
                // Without a channel access point the mapping stays at (CalPort)ET31; otherwise the
                // port selected for network extraction decides how GMap permutes indices.
                if (channelAccessPoint != null)
                {
                    portNum1 = channelAccessPoint.TrCalibrator.NtwkExtraction.SelectedPort;
                }

                // ZERO bogus data
                setZero(GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S33));
                // The loop below never writes the four names cleared here (S33, EX12, ET32, S44),
                // so the positions they map to stay zero in both outputs; under the (CalPort)ET31
                // mapping these are S33, S34, S43 and S44.
                setZero(GMap(portNum1, myS4P_out2, (MTEnum.SparamSXPEnum)EX12));
                setZero(GMap(portNum1, myS4P_out2, (MTEnum.SparamSXPEnum)ET32));
                setZero(GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S44));

                setZero(GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S33));
                setZero(GMap(portNum1, myS4P_out1, (MTEnum.SparamSXPEnum)EX12));
                setZero(GMap(portNum1, myS4P_out1, (MTEnum.SparamSXPEnum)ET32));
                setZero(GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S44));

                // The point count comes from the input alone, and the output lists are indexed
                // over the same range.
                int numPts = myS4P_in1.NumPoints;

                // XX1 is reused for both blocks of every point, but all four of its entries are
                // reassigned before each eigSQRT call, so nothing carries over between blocks or
                // points.
                var XX1 = new FloatComplexMatrix(2, 2);
                var XX2 = new FloatComplexMatrix(2, 2);

                // Loop through
                for (int i = 0; i < numPts; i++)
                {
                    XX1[0, 0] = GMap(portNum1, myS4P_in1, MTEnum.SparamSXPEnum.S31)[i];
                    XX1[0, 1] = GMap(portNum1, myS4P_in1, MTEnum.SparamSXPEnum.S32)[i];
                    XX1[1, 0] = GMap(portNum1, myS4P_in1, (MTEnum.SparamSXPEnum)ED3)[i];
                    XX1[1, 1] = GMap(portNum1, myS4P_in1, (MTEnum.SparamSXPEnum)ET31)[i];

                    // Each output block squared gives back the input block for this point, and the
                    // same root goes into both outputs.
                    eigSQRT(XX1, out XX2);

                    GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S31)[i] = XX2[0, 0];
                    // Both outputs receive identical cross blocks; only their diagonal blocks
                    // differ.
                    GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S31)[i] = XX2[0, 0];
                    GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S32)[i] = XX2[0, 1];
                    GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S32)[i] = XX2[0, 1];
                    GMap(portNum1, myS4P_out1, (MTEnum.SparamSXPEnum)ED3)[i] = XX2[1, 0];
                    GMap(portNum1, myS4P_out2, (MTEnum.SparamSXPEnum)ED3)[i] = XX2[1, 0];
                    GMap(portNum1, myS4P_out1, (MTEnum.SparamSXPEnum)ET31)[i] = XX2[1, 1];
                    GMap(portNum1, myS4P_out2, (MTEnum.SparamSXPEnum)ET31)[i] = XX2[1, 1];

                    // Compute left error boxes
                    XX1[0, 0] = GMap(portNum1, myS4P_in1, MTEnum.SparamSXPEnum.S13)[i];
                    // Under the (CalPort)ET31 mapping ERT reads S14 and EP1L reads S24, making
                    // this the block S13, S14, S23, S24, the mirror of the first block across the
                    // diagonal.
                    XX1[0, 1] = GMap(portNum1, myS4P_in1, MTEnum.SparamSXPEnum.ERT)[i];
                    XX1[1, 0] = GMap(portNum1, myS4P_in1, MTEnum.SparamSXPEnum.S23)[i];
                    XX1[1, 1] = GMap(portNum1, myS4P_in1, (MTEnum.SparamSXPEnum)EP1L)[i];

                    eigSQRT(XX1, out XX2);

                    GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S13)[i] = XX2[0, 0];
                    GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S13)[i] = XX2[0, 0];
                    GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.ERT)[i] = XX2[0, 1];
                    GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.ERT)[i] = XX2[0, 1];
                    GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S23)[i] = XX2[1, 0];
                    GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S23)[i] = XX2[1, 0];
                    GMap(portNum1, myS4P_out1, (MTEnum.SparamSXPEnum)EP1L)[i] = XX2[1, 1];
                    GMap(portNum1, myS4P_out2, (MTEnum.SparamSXPEnum)EP1L)[i] = XX2[1, 1];

                    // Fill Raw Data Out
                    GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S11)[i] = GMap(portNum1, myS4P_in1, MTEnum.SparamSXPEnum.S11)[i];
                    // Diagonal blocks are copied unchanged: the first two ports' block goes to
                    // out1 here, and below the block named S33, EX12, ET32 and S44 lands in out2's
                    // S11..S22 slots.
                    GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S12)[i] = GMap(portNum1, myS4P_in1, MTEnum.SparamSXPEnum.S12)[i];
                    GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S21)[i] = GMap(portNum1, myS4P_in1, MTEnum.SparamSXPEnum.S21)[i];
                    GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S22)[i] = GMap(portNum1, myS4P_in1, MTEnum.SparamSXPEnum.S22)[i];

                    GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S11)[i] = GMap(portNum1, myS4P_in1, MTEnum.SparamSXPEnum.S33)[i];
                    GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S12)[i] = GMap(portNum1, myS4P_in1, (MTEnum.SparamSXPEnum)EX12)[i];
                    GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S21)[i] = GMap(portNum1, myS4P_in1, (MTEnum.SparamSXPEnum)ET32)[i];
                    GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S22)[i] = GMap(portNum1, myS4P_in1, MTEnum.SparamSXPEnum.S44)[i];
                }
                if (channelAccessPoint != null)
                {
                    var ZeroMatchTerms = channelAccessPoint.TrCalibrator.NtwkExtraction.ZeroMatchTerms;
                    // When the extraction settings ask for it, the copied diagonal blocks are
                    // cleared after the loop, so each output keeps only the square-root cross
                    // blocks and zeros.
                    if (ZeroMatchTerms == true)
                    {
                        setZero(GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S11));
                        setZero(GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S12));
                        setZero(GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S21));
                        setZero(GMap(portNum1, myS4P_out1, MTEnum.SparamSXPEnum.S22));

                        setZero(GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S11));
                        setZero(GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S12));
                        setZero(GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S21));
                        setZero(GMap(portNum1, myS4P_out2, MTEnum.SparamSXPEnum.S22));
                    }
                }
            }
            catch 
            {
                throw new CalException("BaseCal.NE Type G Exception");
            }
        }

        /// <summary>
        /// Returns the list inside myS4P_out that a parameter name stands for under PortA, so
        /// results are stored by indexing into the returned list. For (CalPort)ET31 every S name
        /// reads itself, and ERT, EP1L, EX12, ED3, ET31, ET32 fill S14, S24, S34, S41, S42, S43.
        /// For (CalPort)ED3, indices 2 and 3 trade places. For (CalPort)ET32, indices 3 and 4 trade
        /// places. Each branch therefore reaches all sixteen lists once.
        /// </summary>
        private List<FloatComplex> GMap(MTEnum.CalPort PortA, IS4PData myS4P_out, MTEnum.SparamSXPEnum sparamSXPEnum)
        {
            //*********************************************************************************************
            //              This routine performs a basic mapping of the
            //              cal coefficients contained in the S4P.
            //*********************************************************************************************
            List<FloatComplex> returnData = ((IS2PData)myS4P_out).S11;

            // A name not listed in the switch, or a PortA matching none of the three compared
            // values, falls back to S11. myS4P_out must also be usable as IS2PData and IS3PData,
            // or the casts throw.
            switch (sparamSXPEnum)
            {
                case MTEnum.SparamSXPEnum.S11:
                    if (PortA == (MTEnum.CalPort)ET31) 
                    {
                        returnData = (((IS2PData)myS4P_out).S11);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (((IS2PData)myS4P_out).S11);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (((IS2PData)myS4P_out).S11);
                    }
                    break;

                case MTEnum.SparamSXPEnum.S12:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (((IS2PData)myS4P_out).S12);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        // Example of the 2↔3 swap: with PortA of (CalPort)ED3, S12 reads S13 here,
                        // and the S13 case below reads S12.
                        returnData = (((IS3PData)myS4P_out).S13);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (((IS2PData)myS4P_out).S12);
                    }

                    break;

                case MTEnum.SparamSXPEnum.S13:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (((IS3PData)myS4P_out).S13);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (((IS2PData)myS4P_out).S12);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        // Example of the 3↔4 swap: with PortA of (CalPort)ET32, S13 reads S14, and
                        // ERT in the next case reads S13.
                        returnData = (myS4P_out.S14);
                    }
                    break;

                case MTEnum.SparamSXPEnum.ERT:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (myS4P_out.S14);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (myS4P_out.S14);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (((IS3PData)myS4P_out).S13);
                    }
                    break;

                case MTEnum.SparamSXPEnum.S21:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (((IS2PData)myS4P_out).S21);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (((IS3PData)myS4P_out).S31);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (((IS2PData)myS4P_out).S21);
                    }

                    break;

                case MTEnum.SparamSXPEnum.S22:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (((IS2PData)myS4P_out).S22);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (((IS3PData)myS4P_out).S33);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (((IS2PData)myS4P_out).S22);
                    }

                    break;

                case MTEnum.SparamSXPEnum.S23:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (((IS3PData)myS4P_out).S23);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (((IS3PData)myS4P_out).S32);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (myS4P_out.S24);
                    }

                    break;

                case (MTEnum.SparamSXPEnum)EP1L:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (myS4P_out.S24);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (myS4P_out.S34);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (((IS3PData)myS4P_out).S23);
                    }
                    break;

                case MTEnum.SparamSXPEnum.S31:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (((IS3PData)myS4P_out).S31);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (((IS2PData)myS4P_out).S21);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (myS4P_out.S41);
                    }
                    break;

                case MTEnum.SparamSXPEnum.S32:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (((IS3PData)myS4P_out).S32);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (((IS3PData)myS4P_out).S23);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (myS4P_out.S42);
                    }
                    break;

                case MTEnum.SparamSXPEnum.S33:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (((IS3PData)myS4P_out).S33);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (((IS2PData)myS4P_out).S22);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (myS4P_out.S44);
                    }
                    break;

                case (MTEnum.SparamSXPEnum)EX12:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (myS4P_out.S34);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (myS4P_out.S24);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (myS4P_out.S43);
                    }
                    break;

                case (MTEnum.SparamSXPEnum)ED3:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (myS4P_out.S41);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (myS4P_out.S41);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (((IS3PData)myS4P_out).S31);
                    }
                    break;

                case (MTEnum.SparamSXPEnum)ET31:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (myS4P_out.S42);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (myS4P_out.S43);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (((IS3PData)myS4P_out).S32);
                    }
                    break;

                case (MTEnum.SparamSXPEnum)ET32:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (myS4P_out.S43);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (myS4P_out.S42);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (myS4P_out.S34);
                    }
                    break;

                case MTEnum.SparamSXPEnum.S44:
                    if (PortA == (MTEnum.CalPort)ET31)
                    {
                        returnData = (myS4P_out.S44);
                    }
                    else if (PortA == (MTEnum.CalPort)ED3)
                    {
                        returnData = (myS4P_out.S44);
                    }
                    else if (PortA == (MTEnum.CalPort)ET32)
                    {
                        returnData = (((IS3PData)myS4P_out).S33);
                    }
                    break;
            }

            return returnData;
        }


        /// <summary>
        /// Implementation of the MATLAB EigSQRT function.
        /// (Calculates the square root of a 2x2 matrix.)
        /// </summary>
        /// <param name="A">The matrix to find the sqrt of.</param>
        /// <param name="AA">The sqrt of the matrix A.</param>
        public void eigSQRT(FloatComplexMatrix A, out FloatComplexMatrix AA)
        {
            // Finds a unitary P whose first column is an eigenvector of A and forms D = P^H·A·P,
            // which is upper triangular. It takes the square root of that triangle in closed form
            // and maps the result back as P·A2·P^H. Any failure surfaces as a CalException.
            try
            {
                //***************************************************************************************
                //	This routine computes the square root of matrix.
                //	A square Matrix A = P * D^.5 (* P inveresed
                //
                //***************************************************************************************

                var fTransStagger = false;
                var c180 = new FloatComplex(0, 1);

                // make matrix unique
                if ((NMathFunctions.Arg(A[0, 0])) > 2.5 || (NMathFunctions.Arg(A[1, 1])) < -2.5)
                {
                    // A diagonal entry with angle above 2.5 rad at A[0,0], or below -2.5 rad at
                    // A[1,1], sits near the negative real axis, where the principal complex square
                    // root changes sign. Negating moves it near angle 0. Example: A[0,0] = -1 has
                    // Arg π ≈ 3.14 > 2.5, so the root of -A is taken instead.
                    fTransStagger = true;
                    A = -A;
                }

                //  Solve for eigenvals (in D) and eigenvecs (in P)

                var D = new FloatComplexMatrix(2, 2);
                var P = new FloatComplexMatrix(2, 2);
                var Q = new FloatComplexMatrix(2, 2);
                var A2 = new FloatComplexMatrix(2, 2);

                FloatComplex T;
                FloatComplex Lambda;

                // rootTerm is the discriminant (A00 - A11)^2 + 4·A01·A10 of the characteristic
                // polynomial, so lambda1 = (trace + sqrt(rootTerm)) / 2 is one eigenvalue of A.
                var rootTerm = A[0, 0] * A[0, 0] - 2 * A[0, 0] * A[1, 1] + A[1, 1] * A[1, 1] + 4 * A[0, 1] * A[1, 0];
                var lambda1 = (A[0, 0] + A[1, 1] + NMathFunctions.Sqrt(rootTerm)) / 2;

                T = 1;
                // With T = 1, row 0 of (A - lambda1·I)·v = 0 gives Lambda = -(A00 - lambda1) /
                // A01, so (T, Lambda) is an eigenvector; this requires A[0,1] to be non-zero.
                Lambda = -(A[0, 0] - lambda1) / A[0, 1];

                // normalize
                var z1 = NMathFunctions.Abs(T * T);
                // z1 and z2 are |T|^2 and |Lambda|^2, so dividing both by sum gives the
                // eigenvector unit length.
                var z2 = NMathFunctions.Abs(Lambda * Lambda);
                var sum = NMathFunctions.Sqrt(z1 + z2);
                T /= sum;
                Lambda /= sum;

                // The second column (-conj(Lambda), conj(T)) is orthogonal to the first and has
                // the same unit length. That makes P unitary, so its conjugate transpose Q, taken
                // next, is its inverse.
                P[0, 0] = T;
                P[1, 0] = Lambda;
                P[0, 1] = -NMathFunctions.Conj(Lambda); ;
                P[1, 1] = NMathFunctions.Conj(T);

                //  P inverse
                Q = P.ConjTranspose();

                // Because P's first column is an eigenvector, Q·A·P has D[1,0] equal to zero and
                // D[0,0] equal to lambda1, leaving both eigenvalues on the diagonal.
                D = NMathFunctions.Product(Q, A);
                D = NMathFunctions.Product(D, P);

                //  Take sqrt of D
                A2[0, 0] = NMathFunctions.Sqrt(D[0, 0]);
                // For an upper-triangular 2x2 D, a root R has R00 = sqrt(D00), R11 = sqrt(D11) and
                // R10 = 0. Since (R^2)01 = R01·(R00 + R11), R01 = D01 / (R00 + R11), which needs
                // R00 + R11 to be non-zero.
                A2[1, 1] = NMathFunctions.Sqrt(D[1, 1]);

                FloatComplex temp = (A2[0, 0] + A2[1, 1]);
                // Worked case: for A = [[1,1],[0,4]], rootTerm = 9, lambda1 = 4, Lambda = 3 and
                // sum = sqrt(10). This gives D = [[4,1],[0,1]] and A2 = [[2,1/3],[0,1]], and A2
                // squared returns D.
                A2[0, 1] = D[0, 1] / temp;
                A2[1, 0] = 0.0F;

                // Put diag back into P (Q temp var)
                AA = NMathFunctions.Product(P, A2);
                // AA squared is P·A2·A2·Q = P·D·Q, which equals A, or the negated A when the
                // branch above was taken.
                AA = NMathFunctions.Product(AA, Q);

                if (fTransStagger)
                {
                    // If X squared equals -A, then (i·X) squared is -X^2 = A, so scaling by c180,
                    // which holds i, undoes the earlier negation.
                    AA = c180 * AA;
                }
            }
            catch
            {
                throw new CalException("BaseCal.NE Eig SQRT");
            }
        }

        /// <summary>
        /// Overwrites every existing element with complex zero in place, leaving Count unchanged;
        /// an empty list stays as it is.
        /// </summary>
        private void setZero(List<FloatComplex> list)
        {
            FloatComplex temp = new FloatComplex(0);
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = temp;
            }
        }


        /// <summary>
        /// Copies the 2x2 block of myS4P_in1 for ports PortA and PortB into my_in, with PortA's own
        /// term in S11 and PortB's in S22. Only the six pairs where PortA is numbered below PortB
        /// are handled; any other combination, such as Port2 with Port1, leaves my_in unchanged.
        /// </summary>
        private void init_NE_TypeF(IS4PData myS4P_in1, IMTS2PData my_in, MTEnum.CalPort PortA, MTEnum.CalPort PortB)
        {
            if (PortA == MTEnum.CalPort.Port1 && PortB == MTEnum.CalPort.Port2)
            {
                setFCData(my_in.S11, myS4P_in1.S11);
                setFCData(my_in.S12, myS4P_in1.S12);
                setFCData(my_in.S21, myS4P_in1.S21);
                setFCData(my_in.S22, myS4P_in1.S22);
            }
            else if (PortA == MTEnum.CalPort.Port1 && PortB == MTEnum.CalPort.Port3)
            {
                setFCData(my_in.S11, myS4P_in1.S11);
                setFCData(my_in.S12, myS4P_in1.S13);
                setFCData(my_in.S21, myS4P_in1.S31);
                setFCData(my_in.S22, myS4P_in1.S33);
            }
            else if (PortA == MTEnum.CalPort.Port1 && PortB == MTEnum.CalPort.Port4)
            {
                setFCData(my_in.S11, myS4P_in1.S11);
                setFCData(my_in.S12, myS4P_in1.S14);
                setFCData(my_in.S21, myS4P_in1.S41);
                setFCData(my_in.S22, myS4P_in1.S44);
            }
            else if (PortA == MTEnum.CalPort.Port2 && PortB == MTEnum.CalPort.Port3)
            {
                setFCData(my_in.S11, myS4P_in1.S22);
                setFCData(my_in.S12, myS4P_in1.S23);
                setFCData(my_in.S21, myS4P_in1.S32);
                setFCData(my_in.S22, myS4P_in1.S33);
            }
            else if (PortA == MTEnum.CalPort.Port2 && PortB == MTEnum.CalPort.Port4)
            {
                // Example: Port2 with Port4 copies S22, S24, S42 and S44 into S11, S12, S21 and
                // S22.
                setFCData(my_in.S11, myS4P_in1.S22);
                setFCData(my_in.S12, myS4P_in1.S24);
                setFCData(my_in.S21, myS4P_in1.S42);
                setFCData(my_in.S22, myS4P_in1.S44);
            }
            else if (PortA == MTEnum.CalPort.Port3 && PortB == MTEnum.CalPort.Port4)
            {
                setFCData(my_in.S11, myS4P_in1.S33);
                setFCData(my_in.S12, myS4P_in1.S34);
                setFCData(my_in.S21, myS4P_in1.S43);
                setFCData(my_in.S22, myS4P_in1.S44);
            }
        }

        /// <summary>
        /// Copies list_2 into list element by element for list.Count entries. list_2 must be at
        /// least that long, any extra entries in it are ignored, and the length of list never
        /// changes.
        /// </summary>
        private void setFCData(List<FloatComplex> list, List<FloatComplex> list_2)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = list_2[i];
            }
        }

        #endregion PRIVATE METHODS
    }
}	//Namespace
