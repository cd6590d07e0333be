/*
 * Renormalizes measured S-parameters from the reference impedance (RefImpedance + j RefReactance)
 * to a chosen impedance per port, over a range of data points, overwriting the inputs. For each
 * point the S-matrix is loaded into B, the diagonal reflection matrix Γ into D and a diagonal
 * scale matrix into E. The result inv(E)·(B − Γ)·inv(I − Γ·B)·E replaces the input.
 * ArbitraryImpedanceTransform works on a 2- or 4-port outputBuff. ArbitraryImpedanceTransform_q
 * picks a quad variant by ErrorModel, and the q2 and q3 variants work on the Sxxp-style arrays
 * after init_Quad_ArbImp has run for a CalPort. Every failure surfaces as a CalException.
 */
using System.Collections.Generic;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;

namespace Rendalor.Calibration
{
    public partial class BaseCal 
    {

        /// <summary>
        /// Transforms points srtindex to srtindex + npoints − 1 in place, using
        /// m_ArbitraryImpedance[i] as the new impedance of port i. Only NPorts values of 2 or 4
        /// change anything; any other count skips both branches and leaves the buffer as it was.
        /// With npoints of zero or less the loop does not run.
        /// </summary>
        public void ArbitraryImpedanceTransform(ISparamDataCollection outputBuff, int srtindex, int npoints)
        {
            try
            {

                // Exclusive end index. m_freqMap and every DataBuffer read here must reach it, or
                // the indexing throws and is reported as a CalException.
                int outputbuffindex = srtindex + npoints;
                int myNPorts = this.NPorts;

                DoubleComplexMatrix A = new DoubleComplexMatrix(myNPorts, myNPorts);
                DoubleComplexMatrix B = new DoubleComplexMatrix(myNPorts, myNPorts);

                // D holds the per-port reflection coefficients and E the per-port scale factors.
                // F, G and H take intermediate products and are reassigned at every point.
                DoubleComplexMatrix D = new DoubleComplexMatrix(myNPorts, myNPorts);
                DoubleComplexMatrix E = new DoubleComplexMatrix(myNPorts, myNPorts);
                DoubleComplexMatrix F = new DoubleComplexMatrix(myNPorts, myNPorts);
                DoubleComplexMatrix G = new DoubleComplexMatrix(myNPorts, myNPorts);
                DoubleComplexMatrix H = new DoubleComplexMatrix(myNPorts, myNPorts);

                A[0, 0] = 1.0; A[1, 1] = 1.0;

                // Reference impedance that all ports are taken to be measured against, with
                // RefReactance as the imaginary part.
                DoubleComplex Ref1 = new DoubleComplex(RefImpedance, RefReactance);

                for (int ldxData = srtindex; ldxData < outputbuffindex; ldxData++)
                {
                    int freqIndex = m_freqMap[ldxData];
                    if (myNPorts == 2)
                    {
                        // In the 2-port layout B[r,c] holds S(r+1)(c+1), so S12 sits at [0,1].
                        B[0, 0] = (DoubleComplex)outputBuff[SparamTableEnum.S11m].DataBuffer[ldxData];
                        B[0, 1] = (DoubleComplex)outputBuff[SparamTableEnum.S12m].DataBuffer[ldxData];
                        B[1, 0] = (DoubleComplex)outputBuff[SparamTableEnum.S21m].DataBuffer[ldxData];
                        B[1, 1] = (DoubleComplex)outputBuff[SparamTableEnum.S22m].DataBuffer[ldxData];

                        // Γi = (Zi − Zref)/(Zi + Zref). Example: Zref = 50 and Z = 75 give 25/125
                        // = 0.2. If Zi equals Zref, Γi is 0.
                        D[0, 0] = (m_ArbitraryImpedance[0] - Ref1) / (m_ArbitraryImpedance[0] + Ref1);
                        D[1, 1] = (m_ArbitraryImpedance[1] - Ref1) / (m_ArbitraryImpedance[1] + Ref1);
                        // Scale factor sqrt(Re Zi / Re Zref)·2Zref/(Zi + Zref). With Zref = 50 and
                        // Zi = 75, sqrt(1.5) ≈ 1.2247 times 100/125 = 0.8 gives about 0.980. With
                        // Zi = Zref it is exactly 1, and together with Γ = 0 the point comes out
                        // equal to the input.
                        E[0, 0] = NMathFunctions.Sqrt((m_ArbitraryImpedance[0].Real) / (Ref1.Real)) * 2.0 * (Ref1) / (m_ArbitraryImpedance[0] + Ref1);
                        E[1, 1] = NMathFunctions.Sqrt((m_ArbitraryImpedance[1].Real) / (Ref1.Real)) * 2.0 * (Ref1) / (m_ArbitraryImpedance[1] + Ref1);

                        // Builds the product in steps: the left factor inv(E)·(B − D), then G = I
                        // − D·B, then H = inv(G)·E, then the final product. The order of the
                        // factors matters because matrix products do not commute.
                        F = myMatrixInverse(E);
                        F = NMathFunctions.Product(F, (B - D));
                        G = A - NMathFunctions.Product(D, B);
                        H = NMathFunctions.Product((myMatrixInverse(G)), E);
                        F = NMathFunctions.Product(F, H);

                        // Results are narrowed from double to single precision and overwrite the
                        // inputs. Calling the method again on the same range therefore
                        // renormalizes data that is already renormalized.
                        outputBuff[SparamTableEnum.S11m].DataBuffer[ldxData] = new FloatComplex(F[0, 0].Real, F[0, 0].Imag);
                        outputBuff[SparamTableEnum.S12m].DataBuffer[ldxData] = new FloatComplex(F[0, 1].Real, F[0, 1].Imag);
                        outputBuff[SparamTableEnum.S21m].DataBuffer[ldxData] = new FloatComplex(F[1, 0].Real, F[1, 0].Imag);
                        outputBuff[SparamTableEnum.S22m].DataBuffer[ldxData] = new FloatComplex(F[1, 1].Real, F[1, 1].Imag);
                    }

                    else if (myNPorts == 4)
                    {
                        // Completes the 4x4 identity. The first two diagonal entries were set
                        // before the loop.
                        A[2, 2] = 1.0; A[3, 3] = 1.0;

                        // Here B[r,c] is filled from S(c+1)(r+1), with S21 at [0,1] and S12 at
                        // [1,0], which is the reverse of the 2-port layout. The write-back below
                        // uses the same mapping, so each value returns to its own table.
                        B[0, 0] = (DoubleComplex)outputBuff[SparamTableEnum.S11m].DataBuffer[ldxData];
                        B[0, 1] = (DoubleComplex)outputBuff[SparamTableEnum.S21m].DataBuffer[ldxData];
                        B[0, 2] = (DoubleComplex)outputBuff[SparamTableEnum.S31m].DataBuffer[ldxData];
                        B[0, 3] = (DoubleComplex)outputBuff[SparamTableEnum.S41m].DataBuffer[ldxData];

                        B[1, 0] = (DoubleComplex)outputBuff[SparamTableEnum.S12m].DataBuffer[ldxData];
                        B[1, 1] = (DoubleComplex)outputBuff[SparamTableEnum.S22m].DataBuffer[ldxData];
                        B[1, 2] = (DoubleComplex)outputBuff[SparamTableEnum.S32m].DataBuffer[ldxData];
                        B[1, 3] = (DoubleComplex)outputBuff[SparamTableEnum.S42m].DataBuffer[ldxData];

                        B[2, 0] = (DoubleComplex)outputBuff[SparamTableEnum.S13m].DataBuffer[ldxData];
                        B[2, 1] = (DoubleComplex)outputBuff[SparamTableEnum.S23m].DataBuffer[ldxData];
                        B[2, 2] = (DoubleComplex)outputBuff[SparamTableEnum.S33m].DataBuffer[ldxData];
                        B[2, 3] = (DoubleComplex)outputBuff[SparamTableEnum.S43m].DataBuffer[ldxData];

                        B[3, 0] = (DoubleComplex)outputBuff[SparamTableEnum.S14m].DataBuffer[ldxData];
                        B[3, 1] = (DoubleComplex)outputBuff[SparamTableEnum.S24m].DataBuffer[ldxData];
                        B[3, 2] = (DoubleComplex)outputBuff[SparamTableEnum.S34m].DataBuffer[ldxData];
                        B[3, 3] = (DoubleComplex)outputBuff[SparamTableEnum.S44m].DataBuffer[ldxData];

                        // Same reflection coefficients as the 2-port case, for all four ports.
                        // They depend only on the impedances, not on the data point.
                        D[0, 0] = (m_ArbitraryImpedance[0] - Ref1) / (m_ArbitraryImpedance[0] + Ref1);
                        D[1, 1] = (m_ArbitraryImpedance[1] - Ref1) / (m_ArbitraryImpedance[1] + Ref1);
                        D[2, 2] = (m_ArbitraryImpedance[2] - Ref1) / (m_ArbitraryImpedance[2] + Ref1);
                        D[3, 3] = (m_ArbitraryImpedance[3] - Ref1) / (m_ArbitraryImpedance[3] + Ref1);

                        // Same scale-factor form as the 2-port case, one per port.
                        E[0, 0] = NMathFunctions.Sqrt((m_ArbitraryImpedance[0].Real) / (Ref1.Real)) * 2.0 * (Ref1) / (m_ArbitraryImpedance[0] + Ref1);
                        E[1, 1] = NMathFunctions.Sqrt((m_ArbitraryImpedance[1].Real) / (Ref1.Real)) * 2.0 * (Ref1) / (m_ArbitraryImpedance[1] + Ref1);
                        E[2, 2] = NMathFunctions.Sqrt((m_ArbitraryImpedance[2].Real) / (Ref1.Real)) * 2.0 * (Ref1) / (m_ArbitraryImpedance[2] + Ref1);
                        E[3, 3] = NMathFunctions.Sqrt((m_ArbitraryImpedance[3].Real) / (Ref1.Real)) * 2.0 * (Ref1) / (m_ArbitraryImpedance[3] + Ref1);

                        F = myMatrixInverse(E);
                        F = NMathFunctions.Product(F, (B - D));
                        G = A - NMathFunctions.Product(D, B);
                        H = NMathFunctions.Product((myMatrixInverse(G)), E);
                        F = NMathFunctions.Product(F, H);

                        // Stored back with the same swapped row/column mapping that was used to
                        // fill B.
                        outputBuff[SparamTableEnum.S11m].DataBuffer[ldxData] = new FloatComplex(F[0, 0].Real, F[0, 0].Imag);
                        outputBuff[SparamTableEnum.S21m].DataBuffer[ldxData] = new FloatComplex(F[0, 1].Real, F[0, 1].Imag);
                        outputBuff[SparamTableEnum.S31m].DataBuffer[ldxData] = new FloatComplex(F[0, 2].Real, F[0, 2].Imag);
                        outputBuff[SparamTableEnum.S41m].DataBuffer[ldxData] = new FloatComplex(F[0, 3].Real, F[0, 3].Imag);

                        outputBuff[SparamTableEnum.S12m].DataBuffer[ldxData] = new FloatComplex(F[1, 0].Real, F[1, 0].Imag);
                        outputBuff[SparamTableEnum.S22m].DataBuffer[ldxData] = new FloatComplex(F[1, 1].Real, F[1, 1].Imag);
                        outputBuff[SparamTableEnum.S32m].DataBuffer[ldxData] = new FloatComplex(F[1, 2].Real, F[1, 2].Imag);
                        outputBuff[SparamTableEnum.S42m].DataBuffer[ldxData] = new FloatComplex(F[1, 3].Real, F[1, 3].Imag);

                        outputBuff[SparamTableEnum.S13m].DataBuffer[ldxData] = new FloatComplex(F[2, 0].Real, F[2, 0].Imag);
                        outputBuff[SparamTableEnum.S23m].DataBuffer[ldxData] = new FloatComplex(F[2, 1].Real, F[2, 1].Imag);
                        outputBuff[SparamTableEnum.S33m].DataBuffer[ldxData] = new FloatComplex(F[2, 2].Real, F[2, 2].Imag);
                        outputBuff[SparamTableEnum.S43m].DataBuffer[ldxData] = new FloatComplex(F[2, 3].Real, F[2, 3].Imag);

                        outputBuff[SparamTableEnum.S14m].DataBuffer[ldxData] = new FloatComplex(F[3, 0].Real, F[3, 0].Imag);
                        outputBuff[SparamTableEnum.S24m].DataBuffer[ldxData] = new FloatComplex(F[3, 1].Real, F[3, 1].Imag);
                        outputBuff[SparamTableEnum.S34m].DataBuffer[ldxData] = new FloatComplex(F[3, 2].Real, F[3, 2].Imag);
                        outputBuff[SparamTableEnum.S44m].DataBuffer[ldxData] = new FloatComplex(F[3, 3].Real, F[3, 3].Imag);
                    }
                }//End for loop

            }
            catch
            {
                // Any exception inside the try, such as an out-of-range index, is replaced by this
                // CalException. The original exception and its details are not kept, and the
                // message text is the same in all four methods.
                throw new CalException("BaseCal.ArbitraryImpedanceTransform: Processing Error");
            }
        }//End Function ArbitraryImpedanceTransform

        /// <summary>
        /// Selects a quad variant from ErrorModel. ErrorModel values other than the three quad
        /// types fall through the switch and leave the data unchanged.
        /// </summary>
        public void ArbitraryImpedanceTransform_q(ISparamDataCollection outputBuff, int srtindex, int npoints)
        {
            try
            {
                switch (ErrorModel)
                {
                    case (CalType.QUAD4PORT):
                        // When a channel is attached, the port selection of its existing
                        // calibration becomes CalPort before the 4-port variant runs. With no
                        // channel, the current CalPort stays.
                        if (channelAccessPoint != null)
                        {
                            this.CalPort = channelAccessPoint.TrCalibrator.ExistingCal.PortSelection;
                        }
                        this.ArbitraryImpedanceTransform_q4(outputBuff, srtindex, npoints);
                        break;
                    case (CalType.QUAD3PORT):
                        // Same CalPort setup for the 3-port variant. The q3 method then assigns
                        // CalPort again from myCalTypes itself.
                        if (channelAccessPoint != null)
                        {
                            this.CalPort = channelAccessPoint.TrCalibrator.ExistingCal.PortSelection;
                        }
                        this.ArbitraryImpedanceTransform_q3(outputBuff, srtindex, npoints);
                        break;
                    // No CalPort is set here, because the 2-port variant assigns CalPort itself
                    // for each key it processes.
                    case (CalType.QUAD2PORT):
                        this.ArbitraryImpedanceTransform_q2(outputBuff, srtindex, npoints);
                        break;
                }

            }
            catch
            {
                // Exceptions from q2 and q3 already arrive as CalExceptions and are wrapped again
                // here with the same message.
                throw new CalException("BaseCal.ArbitraryImpedanceTransform: Processing Error");
            }
        }//End Function ArbitraryImpedanceTransform_q

        /// <summary>
        /// Runs the transform once per key of myCalTypes, so each listed port pair is renormalized
        /// in turn. An empty myCalTypes does nothing. The data comes from the Sxxp to Syyp arrays
        /// as 2x2 matrices, whatever NPorts is.
        /// </summary>
        public void ArbitraryImpedanceTransform_q2(ISparamDataCollection outputBuff, int srtindex, int npoints)
        {
            try
            {
                List<CalPort> calNamesList;
                int N_List_Items = 2, ListCount = 1;

                // Works on a copy of the keys, so pairs are processed in the order the keys
                // enumerate.
                calNamesList = new List<CalPort>(myCalTypes.Keys);

                ListCount = calNamesList.Count;

                for (int i = 0; i < ListCount; i++)
                {
                    // After the method returns, CalPort is left set to the last key processed.
                    this.CalPort = calNamesList[i];
                    // Sxxp to Syyp and arb1/arb2 are read only after this call. Whatever it leaves
                    // in them for this CalPort decides which data and which m_ArbitraryImpedance
                    // entries are used.
                    init_Quad_ArbImp(this.CalPort);

                    int outputbuffindex = srtindex + npoints;
                    int myNPorts = this.NPorts;

                    DoubleComplexMatrix A = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                    DoubleComplexMatrix B = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                    DoubleComplexMatrix C = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                    DoubleComplexMatrix D = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                    DoubleComplexMatrix E = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                    DoubleComplexMatrix F = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                    DoubleComplexMatrix G = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                    DoubleComplex Ref1 = new DoubleComplex(RefImpedance, RefReactance);

                    A[0, 0] = 1.0; A[1, 1] = 1.0;

                    for (int ldxData = srtindex; ldxData < outputbuffindex; ldxData++)
                    {
                        int freqIndex = m_freqMap[ldxData];

                        if (N_List_Items == 2)
                        {
                            // B holds the pair's matrix with x as its first port and y as its
                            // second.
                            B[0, 0] = (DoubleComplex)Sxxp[ldxData];
                            B[0, 1] = (DoubleComplex)Sxyp[ldxData];
                            B[1, 0] = (DoubleComplex)Syxp[ldxData];
                            B[1, 1] = (DoubleComplex)Syyp[ldxData];

                            // Reflection coefficients of the two selected ports, chosen through
                            // arb1 and arb2.
                            D[0, 0] = (m_ArbitraryImpedance[arb1] - Ref1) / (m_ArbitraryImpedance[arb1] + Ref1);
                            D[1, 1] = (m_ArbitraryImpedance[arb2] - Ref1) / (m_ArbitraryImpedance[arb2] + Ref1);
                            // Scale factor written as sqrt(Re Zref / Re Zi)·|Zi/Zref|·2Zref/(Zi +
                            // Zref). For real impedances it equals the factor used in
                            // ArbitraryImpedanceTransform: Zref = 50 and Zi = 75 give
                            // 0.8165·1.5·0.8 ≈ 0.980. For complex impedances the two differ; for
                            // example Zi = 50 + j50 gives |Zi/Zref| ≈ 1.414 where the other form's
                            // root is 1.
                            E[0, 0] = NMathFunctions.Sqrt((Ref1.Real) / (m_ArbitraryImpedance[arb1].Real)) * NMathFunctions.Abs(m_ArbitraryImpedance[arb1] / Ref1) * 2.0 * (Ref1) / (m_ArbitraryImpedance[arb1] + Ref1);
                            E[1, 1] = NMathFunctions.Sqrt((Ref1.Real) / (m_ArbitraryImpedance[arb2].Real)) * NMathFunctions.Abs(m_ArbitraryImpedance[arb2] / Ref1) * 2.0 * (Ref1) / (m_ArbitraryImpedance[arb2] + Ref1);

                            // Same step order as the full-buffer transform: left factor, then G,
                            // then the right factor, then the final product.
                            F = myMatrixInverse(E);
                            F = NMathFunctions.Product(F, (B - D));
                            G = A - NMathFunctions.Product(D, B);
                            C = NMathFunctions.Product((myMatrixInverse(G)), E);
                            F = NMathFunctions.Product(F, C);

                            // Written back in place at single precision, in the same layout that
                            // was read.
                            Sxxp[ldxData] = new FloatComplex(F[0, 0].Real, F[0, 0].Imag);
                            Sxyp[ldxData] = new FloatComplex(F[0, 1].Real, F[0, 1].Imag);
                            Syxp[ldxData] = new FloatComplex(F[1, 0].Real, F[1, 0].Imag);
                            Syyp[ldxData] = new FloatComplex(F[1, 1].Real, F[1, 1].Imag);
                        }
                    }//End for loop
                }
            }
            catch
            {
                // Every failure, including one inside init_Quad_ArbImp, ends as this CalException.
                throw new CalException("BaseCal.ArbitraryImpedanceTransform: Processing Error");
            }
        }//End Function ArbitraryImpedanceTransform_q2

        /// <summary>
        /// Transforms one 3x3 matrix built from Sxxp to Szzp, for the first key of myCalTypes only.
        /// That replaces whatever CalPort the dispatcher set.
        /// </summary>
        public void ArbitraryImpedanceTransform_q3(ISparamDataCollection outputBuff, int srtindex, int npoints)
        {
            try
            {
                int N_List_Items = 3;

                List<CalPort> calNamesList;

                calNamesList = new List<CalPort>(myCalTypes.Keys);
                // An empty myCalTypes makes this index throw, which ends as a CalException.
                this.CalPort = calNamesList[0];

                // The loop reads the x, y and z arrays and arb1 to arb3 as this call leaves them
                // for the chosen CalPort.
                init_Quad_ArbImp(this.CalPort);

                int outputbuffindex = srtindex + npoints;
                int myNPorts = this.NPorts;


                DoubleComplexMatrix A = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                DoubleComplexMatrix B = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                DoubleComplexMatrix C = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                DoubleComplexMatrix D = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                DoubleComplexMatrix E = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                DoubleComplexMatrix F = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                DoubleComplexMatrix G = new DoubleComplexMatrix(N_List_Items, N_List_Items);
                DoubleComplex Ref1 = new DoubleComplex(RefImpedance, RefReactance);

                // Full 3x3 identity, set once because nothing in the loop writes to A.
                A[0, 0] = 1.0; A[1, 1] = 1.0; A[2, 2] = 1.0;

                for (int ldxData = srtindex; ldxData < outputbuffindex; ldxData++)
                {
                    int freqIndex = m_freqMap[ldxData];
                    // The row order x, y, z is the same as the write-back order below.
                    B[0, 0] = (DoubleComplex)Sxxp[ldxData];
                    B[0, 1] = (DoubleComplex)Sxyp[ldxData];
                    B[0, 2] = (DoubleComplex)Sxzp[ldxData];
                    B[1, 0] = (DoubleComplex)Syxp[ldxData];
                    B[1, 1] = (DoubleComplex)Syyp[ldxData];
                    B[1, 2] = (DoubleComplex)Syzp[ldxData];
                    B[2, 0] = (DoubleComplex)Szxp[ldxData];
                    B[2, 1] = (DoubleComplex)Szyp[ldxData];
                    B[2, 2] = (DoubleComplex)Szzp[ldxData];

                    // One reflection coefficient per port, taken from the m_ArbitraryImpedance
                    // entries that arb1, arb2 and arb3 select.
                    D[0, 0] = (m_ArbitraryImpedance[arb1] - Ref1) / (m_ArbitraryImpedance[arb1] + Ref1);
                    D[1, 1] = (m_ArbitraryImpedance[arb2] - Ref1) / (m_ArbitraryImpedance[arb2] + Ref1);
                    D[2, 2] = (m_ArbitraryImpedance[arb3] - Ref1) / (m_ArbitraryImpedance[arb3] + Ref1);
                    // Same scale-factor form as q2 for each of the three ports. It equals 1 when a
                    // port's impedance matches Zref.
                    E[0, 0] = NMathFunctions.Sqrt((Ref1.Real) / (m_ArbitraryImpedance[arb1].Real)) * NMathFunctions.Abs(m_ArbitraryImpedance[arb1] / Ref1) * 2.0 * (Ref1) / (m_ArbitraryImpedance[arb1] + Ref1);
                    E[1, 1] = NMathFunctions.Sqrt((Ref1.Real) / (m_ArbitraryImpedance[arb2].Real)) * NMathFunctions.Abs(m_ArbitraryImpedance[arb2] / Ref1) * 2.0 * (Ref1) / (m_ArbitraryImpedance[arb2] + Ref1);
                    E[2, 2] = NMathFunctions.Sqrt((Ref1.Real) / (m_ArbitraryImpedance[arb3].Real)) * NMathFunctions.Abs(m_ArbitraryImpedance[arb3] / Ref1) * 2.0 * (Ref1) / (m_ArbitraryImpedance[arb3] + Ref1);

                    // Same four-step evaluation of inv(E)·(B − D)·inv(I − D·B)·E as the other
                    // variants.
                    F = myMatrixInverse(E);
                    F = NMathFunctions.Product(F, (B - D));
                    G = A - NMathFunctions.Product(D, B);
                    C = NMathFunctions.Product((myMatrixInverse(G)), E);
                    F = NMathFunctions.Product(F, C);

                    // All nine entries overwrite their inputs at single precision.
                    Sxxp[ldxData] = new FloatComplex(F[0, 0].Real, F[0, 0].Imag);
                    Sxyp[ldxData] = new FloatComplex(F[0, 1].Real, F[0, 1].Imag);
                    Sxzp[ldxData] = new FloatComplex(F[0, 2].Real, F[0, 2].Imag);
                    Syxp[ldxData] = new FloatComplex(F[1, 0].Real, F[1, 0].Imag);
                    Syyp[ldxData] = new FloatComplex(F[1, 1].Real, F[1, 1].Imag);
                    Syzp[ldxData] = new FloatComplex(F[1, 2].Real, F[1, 2].Imag);
                    Szxp[ldxData] = new FloatComplex(F[2, 0].Real, F[2, 0].Imag);
                    Szyp[ldxData] = new FloatComplex(F[2, 1].Real, F[2, 1].Imag);
                    Szzp[ldxData] = new FloatComplex(F[2, 2].Real, F[2, 2].Imag);
                }//End for loop

            }
            catch
            {
                // Same wrapping as the other variants.
                throw new CalException("BaseCal.ArbitraryImpedanceTransform: Processing Error");
            }
        }//End Function ArbitraryImpedanceTransform_q3

    }
}
