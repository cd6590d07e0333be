/*
 * Computes the one-port error terms EDX, EXX and ESD for ports 1 to 4 from measured short, open
 * and load data and the cal-kit models, writing them into port-specific slots of the shared OCX
 * vectors; it also computes thru transmission terms. Perform1PCal gets EDX in one of three ways:
 * from a sliding-load circle fit (ComputeEDX_SL), from the raw load measurement, or by handing off
 * to Perform1PMatrixCal when the load is not ideal. It then solves the short/open pair for EXX and
 * ESD. Perform1PResponseCal computes only ESD and reads the EDX already held in OCX, such as the
 * value FactoryCal_EDX writes. The two TransFreqQuad methods call init_Quad for a port, then fill
 * ETyx or ETxy from thru data. They divide by a complex thru model when one exists and otherwise
 * rotate the data by a length-based phase factor.
 */
using System;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;

namespace Rendalor.Calibration
{
    /// <summary>
    /// Implements member functions for 4 Port Electronic Calibration.
    /// </summary>	
    partial class CalSOLT4 : BaseCal
    {
        /// <summary>
        /// Perform one port electronic calibration.
        /// </summary>
        ///
        /// <param name="port">Port number to calibrate.</param>
        protected override void Perform1PCal(int port)
        {
            GetCalStandardModelParam("L" + port.ToString(), "LOADIND");
            // When true, the load is handled through its model in Perform1PMatrixCal rather than
            // as a perfect match, even if its parameters test as zero.
            bool fixedloadImpedance = GetCalStandardModelCharacterized("L" + port.ToString());

            //Computed data arrays
            FloatComplexVector tmp = new FloatComplexVector(NPoints),
            tmp2 = new FloatComplexVector(NPoints),
            tmp3 = new FloatComplexVector(NPoints),
            x = new FloatComplexVector(NPoints),

            //Measured data vectors. 
            fL = sData[L1],
            fO = sData[O1],
            fS = sData[S1],

            //OCX data vectors. 
            fEDXc = OCX[(int)MTEnum.E.EDXc],
            fEXXc = OCX[(int)MTEnum.E.EXXc],
            fESDc = OCX[(int)MTEnum.E.ESDc];

            // Port 1 vectors are the defaults, and any port value other than 2, 3 or 4 keeps them.
            // The OCX offsets differ per term (port 3 uses +12, +18 and +15), so the three offsets
            // for a port must not be assumed equal.
            if (port == 2)
            {
                fL = sData[L2];
                fO = sData[O2];
                fS = sData[S2];
                fEDXc = OCX[(int)MTEnum.E.EDXc + 6];
                fEXXc = OCX[(int)MTEnum.E.EXXc + 6];
                fESDc = OCX[(int)MTEnum.E.ESDc + 6];
            }
            else if (port == 3)
            {
                fL = sData[L3];
                fO = sData[O3];
                fS = sData[S3];
                fEDXc = OCX[(int)MTEnum.E.EDXc + 12];
                fEXXc = OCX[(int)MTEnum.E.EXXc + 18];
                fESDc = OCX[(int)MTEnum.E.ESDc + 15];
            }
            else if (port == 4)
            {
                fL = sData[L4];
                fO = sData[O4];
                fS = sData[S4];
                fEDXc = OCX[(int)MTEnum.E.EDXc + 24];
                fEXXc = OCX[(int)MTEnum.E.EXXc + 32];
                fESDc = OCX[(int)MTEnum.E.ESDc + 29];
            }
            // get the cal standards
            FloatComplexVector S = GetCalStandardModel("S" + port.ToString());
            FloatComplexVector O = GetCalStandardModel("O" + port.ToString());
            bool SlidingLoad = getSlidingLoad(port);
            bool fAZero;

            // Sliding load takes EDX from the circle-fit centre; otherwise an ideal load gives EDX
            // from the raw load measurement, and a non-ideal one goes to the three-standard matrix
            // solve.
            if (SlidingLoad)
            {
                DoubleComplexVector EDX_SL = ComputeEDX_SL(port);
                for (int Fctr = 0; Fctr < NPoints; Fctr++)
                {
                    // Narrows the double-precision fit result to float for storage in OCX.
                    fEDXc[Fctr] = new FloatComplex((float)EDX_SL[Fctr].Real, (float)EDX_SL[Fctr].Imag);
                }
            }
            else
            {
                fAZero = testLoadParamsZero(port);
                // A non-zero load model or a characterized load cannot be treated as a perfect
                // match, so the 3x3 solve computes all three terms and this method stops.
                if (!fAZero || fixedloadImpedance)
                {
                    Perform1PMatrixCal(port);
                    return;
                }
                else
                {
                    //Compute matched load standard
                    // EDX = ML
                    for (int Fctr = 0; Fctr < NPoints; Fctr++)
                    {
                        // With a load reflection of zero, the model gives measured load = EDX
                        // directly.
                        fEDXc[Fctr] = new FloatComplex(fL[Fctr].Real, fL[Fctr].Imag);
                    }
                }
            }

            //Compute EXX , EDX and ESD error coefficinets, OCX[0].
            tmp = O * (fS - fEDXc);
            // Applying m = EDX + ESD·G/(1 − EXX·G) to short and open and eliminating ESD gives EXX
            // = [O(fS − EDX) − S(fO − EDX)] / [O·S·(fS − fO)]. These vectors are the numerator's
            // two parts and the denominator.
            tmp2 = S * (fO - fEDXc);
            tmp3 = O * S * (fS - fO);

            for (int Fctr = 0; Fctr < NPoints; Fctr++)
            {
                // A near-zero denominator, for example when short and open measure alike, leaves
                // EXX undetermined, so fixed values are written instead of dividing.
                if (NMathFunctions.Abs(tmp3[Fctr]) > float.Epsilon)
                {
                    // Example: EDX = 0, S = −1, O = 1, fS = −0.5 and fO = 0.5 give tmp = −0.5,
                    // tmp2 = −0.5 and tmp3 = 1, so EXX = 0 and ESD = (−0.5)(1 − 0)/(−1) = 0.5.
                    x[Fctr] = (tmp[Fctr] - tmp2[Fctr]) / tmp3[Fctr];
                    fEXXc[Fctr] = x[Fctr];
                    // Reuses tmp and tmp2 element-wise once this index's vector values have been
                    // read. ESD = (fS − EDX)(1 − S·EXX)/S rearranges the model for the short.
                    tmp[Fctr] = 1.0f - S[Fctr] * fEXXc[Fctr];
                    tmp2[Fctr] = (fS[Fctr] - fEDXc[Fctr]) * tmp[Fctr];
                    fESDc[Fctr] = tmp2[Fctr] / S[Fctr];
                }
                else
                {
                    // These values reduce the model to m = G at this point, and they also
                    // overwrite the EDX chosen above.
                    fEXXc[Fctr] = 0.0f;
                    fESDc[Fctr] = 1.0f;
                    fEDXc[Fctr] = 0.0f;
                }
            }
        }
        /// <summary>
        /// Copies the measured load values into the port's EDX slot element by element and leaves
        /// EXX and ESD untouched. Ports other than 2, 3 and 4 use port 1.
        /// </summary>
        protected void FactoryCal_EDX(int port)
        {
            FloatComplexVector fL = sData[L1];
            FloatComplexVector fEDXc = OCX[(int)MTEnum.E.EDXc];

            if (port == 2)
            {
                fL = sData[L2];
                fEDXc = OCX[(int)MTEnum.E.EDXc + 6];
            }
            else if (port == 3)
            {
                fL = sData[L3];
                fEDXc = OCX[(int)MTEnum.E.EDXc + 12];
            }
            else if (port == 4)
            {
                fL = sData[L4];
                fEDXc = OCX[(int)MTEnum.E.EDXc + 24];
            }
            for (int Fctr = 0; Fctr < NPoints; Fctr++)
            {
                fEDXc[Fctr] = new FloatComplex(fL[Fctr].Real, fL[Fctr].Imag);
            }
        }

        /// <summary>
        /// Perform one port response calibration.
        /// </summary>
        ///
        /// <param name="port">Port number to calibrate.</param>
        protected override void Perform1PResponseCal(int port)
        {
            // port1
            FloatComplexVector fL = sData[L1],
            fO = sData[O1],
            fS = sData[S1],
            fEDXc = OCX[(int)MTEnum.E.EDXc],
            fESDc = OCX[(int)MTEnum.E.ESDc];

            // The EDX and ESD offsets match those used by Perform1PCal for the same port.
            if (port == 2)
            {
                fL = sData[L2];
                fO = sData[O2];
                fS = sData[S2];
                fEDXc = OCX[(int)MTEnum.E.EDXc + 6];
                fESDc = OCX[(int)MTEnum.E.ESDc + 6];
            }
            else if (port == 3)
            {
                fL = sData[L3];
                fO = sData[O3];
                fS = sData[S3];
                fEDXc = OCX[(int)MTEnum.E.EDXc + 12];
                fESDc = OCX[(int)MTEnum.E.ESDc + 15];
            }
            else if (port == 4)
            {
                fL = sData[L4];
                fO = sData[O4];
                fS = sData[S4];
                fEDXc = OCX[(int)MTEnum.E.EDXc + 24];
                fESDc = OCX[(int)MTEnum.E.ESDc + 29];
            }
            // These sums of magnitudes over the whole sweep decide which standard was connected,
            // treating the larger total as the reflective one. The choice is therefore the same at
            // every point.
            double sumS1 = NMathFunctions.Sum(NMathFunctions.Abs(fS)),
                sumO1 = NMathFunctions.Sum(NMathFunctions.Abs(fO));
            FloatComplexVector S = GetCalStandardModel("S" + port.ToString());
            FloatComplexVector O = GetCalStandardModel("O" + port.ToString());

            //If the standard used was a short (max S11 > max O11) assign ESD= S11 / S
            //Otherwise assign ESD = O11 / O

            for (int Fctr = 0; Fctr < NPoints; Fctr++)
            {
                if (sumS1 > sumO1)
                {
                    // ESD = (measured − EDX)/model, which is the model with EXX taken as zero. EDX
                    // is read here, not computed, so it must already hold the intended value.
                    fESDc[Fctr] = (fS[Fctr] - fEDXc[Fctr]) / S[Fctr];
                }
                else
                {
                    fESDc[Fctr] = (fO[Fctr] - fEDXc[Fctr]) / O[Fctr];
                }
            }
        }

        /// <summary>
        /// Perform one port electronic sliding load
        /// </summary>
        ///
        /// <param name="port">Port number to calibrate</param>
        ///
        /// <returns>Directivity values</returns> 
        protected DoubleComplexVector ComputeEDX_SL(int port)
        {
            // Holds one result per frequency point, filled either from the fixed load or from a
            // circle fit.
            DoubleComplexVector EDX = new DoubleComplexVector(NPoints);
            DoubleComplexVector Cntr = (DoubleComplexVector)sData[L1];
            double Slideload_cutoff = SlidingLoadCutoff;

            // Port 1 settings are loaded first as defaults (L1 cutoff, L1 load measurement and the
            // L1S position sweeps); the branches below replace all three for ports 2 to 4.
            Slideload_cutoff = GetCalStandardModelParam("L1", "CUTOFF");
            DoubleComplexVector[] SL = new DoubleComplexVector[SlidingLoadPositions];
            // xa/ya hold the raw real and imaginary parts of each slide position at one frequency.
            // Xa/Ya hold the same values centred on their means, so the fit solves for an offset
            // from the mean.
            DoubleVector xa = new DoubleVector((int)SlidingLoadPositions), ya = new DoubleVector((int)SlidingLoadPositions); // compute avereages to adjust for position error
            double avex, avey;
            DoubleVector Xa = new DoubleVector((int)SlidingLoadPositions), Ya = new DoubleVector((int)SlidingLoadPositions);
            double xx, yy, yx, xxx, xyy, B, C, n, detM, p, q;
            for (int Position = 0; Position < SlidingLoadPositions; Position++)
                SL[Position] = (DoubleComplexVector)L1S[Position];
            if (port == 2)
            {
                Slideload_cutoff = GetCalStandardModelParam("L2", "CUTOFF");
                Cntr = (DoubleComplexVector)sData[L2];
                for (int Position = 0; Position < SlidingLoadPositions; Position++)
                    SL[Position] = (DoubleComplexVector)L2S[Position];
            }
            else if (port == 3)
            {
                Slideload_cutoff = GetCalStandardModelParam("L3", "CUTOFF");
                Cntr = (DoubleComplexVector)sData[L3];
                for (int Position = 0; Position < SlidingLoadPositions; Position++)
                    SL[Position] = (DoubleComplexVector)L3S[Position];
            }
            else if (port == 4)
            {
                Slideload_cutoff = GetCalStandardModelParam("L4", "CUTOFF");
                Cntr = (DoubleComplexVector)sData[L4];
                for (int Position = 0; Position < SlidingLoadPositions; Position++)
                    SL[Position] = (DoubleComplexVector)L4S[Position];
            }
            for (int i = 0; i < NPoints; i++)
            {
                // Below the cutoff the slide positions are ignored, and the fixed load measurement
                // becomes EDX.
                if (Freq[i] < Slideload_cutoff) // if lower than cutoff return load
                {
                    EDX[i] = Cntr[i];
                }
                else
                {
                    for (int Position = 0; Position < SlidingLoadPositions; Position++)
                    {
                        xa[Position] = SL[Position][i].Real;
                        ya[Position] = SL[Position][i].Imag;
                    }
                    avex = NMathFunctions.Mean(xa);
                    avey = NMathFunctions.Mean(ya);

                    for (int Position = 0; Position < SlidingLoadPositions; Position++)
                    {
                        Xa[Position] = SL[Position][i].Real - avex;
                        Ya[Position] = SL[Position][i].Imag - avey;
                    }
                    //	Compute sums
                    xx = NMathFunctions.Sum(Xa * Xa);          // sum(x^2)
                    yy = NMathFunctions.Sum(Ya * Ya);          // sum(y^2)
                    yx = NMathFunctions.Sum(Xa * Ya);          // sum(x*y)
                    xxx = NMathFunctions.Sum((Xa * Xa * Xa) + (Xa * Ya * Ya));    // sum(x^3 + x*y^2)
                    xyy = NMathFunctions.Sum((Xa * Xa * Ya) + (Ya * Ya * Ya));    // sum(x^2*y + y^3)
                                                                                 //	Solve matrix equation:
                                                                                 //	[B]   [xx  yx] [a]
                                                                                 //	[C] = [yx  yy] [b]
                    try
                    {
                        // Least-squares circle fit: the centre offset (p, q) satisfies [xx yx; yx
                        // yy][p q] = ½[xxx xyy], solved by Cramer's rule with B as twice the
                        // determinant.
                        detM = (yy * xxx) - (yx * xyy);        // det([M])
                        B = 2.0 * ((xx * yy) - (yx * yx));   // beta
                        // A B near zero means the centred points are collinear or coincident, so
                        // no unique circle exists and the mean position is used.
                        if (Math.Abs(B) < float.Epsilon)              // if (beta = 0 then return average
                        {
                            EDX[i] = new DoubleComplex(avex, avey);
                        }
                        else
                        {
                            // Example: positions (1,0), (0,1) and (−1,0) give avex 0, avey 1/3, xx
                            // 2, yy 2/3, yx 0, xxx 0, xyy −4/9 and B 8/3. That yields p = 0 and q
                            // = −1/3, so EDX = (0, 0), the true circle centre.
                            p = detM / B;          // solve for x
                            detM = (xx * xyy) - (yx * xxx);
                            q = detM / B;          // solve for y
                            EDX[i] = new DoubleComplex(p + avex, q + avey);   // adjust center
                        }
                    }
                    catch
                    {
                        // Any exception in the solve also falls back to the mean position.
                        EDX[i] = new DoubleComplex(avex, avey);
                    }
                }
            }
            return EDX;
        }

        /// <summary>
        /// Performs one port calibration for pnas without vector accuracy enhancement
        /// </summary>
        ///
        /// <param name="port">Port number to calibrate.</param>
        public virtual void Perform1PMatrixCal(int port)
        {
            FloatComplexVector fL, fO, fS, fEDXc, fEXXc, fESDc;

            fL = sData[L1];
            fO = sData[O1];
            fS = sData[S1];
            fEDXc = OCX[(int)MTEnum.E.EDXc];
            fEXXc = OCX[(int)MTEnum.E.EXXc];
            fESDc = OCX[(int)MTEnum.E.ESDc];
            // Separate ifs give the same selection as else-if, because a port value matches at
            // most one of them.
            if (port == 2)
            {
                fL = sData[L2];
                fO = sData[O2];
                fS = sData[S2];
                fEDXc = OCX[(int)MTEnum.E.EDXc + 6];
                fEXXc = OCX[(int)MTEnum.E.EXXc + 6];
                fESDc = OCX[(int)MTEnum.E.ESDc + 6];
            }
            if (port == 3)
            {
                fL = sData[L3];
                fO = sData[O3];
                fS = sData[S3];
                fEDXc = OCX[(int)MTEnum.E.EDXc + 12];
                fEXXc = OCX[(int)MTEnum.E.EXXc + 18];
                fESDc = OCX[(int)MTEnum.E.ESDc + 15];
            }
            if (port == 4)
            {
                fL = sData[L4];
                fO = sData[O4];
                fS = sData[S4];
                fEDXc = OCX[(int)MTEnum.E.EDXc + 24];
                fEXXc = OCX[(int)MTEnum.E.EXXc + 32];
                fESDc = OCX[(int)MTEnum.E.ESDc + 29];
            }
            // get the cal standards
            FloatComplexVector S = GetCalStandardModel("S" + port.ToString());
            FloatComplexVector O = GetCalStandardModel("O" + port.ToString());
            FloatComplexVector L = GetCalStandardModel("L" + port.ToString());

            // Each frequency solves m = EDX + m·G·EXX − G·x2, one row each for load, open and
            // short, where G is the standard's model, m its measurement and x2 = EDX·EXX − ESD.
            FloatComplexVector y = new FloatComplexVector(3);
            FloatComplexVector x = new FloatComplexVector(3);
            FloatComplexMatrix Matrix = new FloatComplexMatrix(3, 3);

            for (int Fctr = 0; Fctr < NPoints; Fctr++)
            {
                // fill 3x1 matrix for complex inversion from measured data
                y[0] = fL[Fctr];
                y[1] = fO[Fctr];
                y[2] = fS[Fctr];

                // fill 3x3 matrix for complex inversion from data and cal kit definition
                Matrix[0, 0] = 1.0f;
                Matrix[1, 0] = 1.0f;
                Matrix[2, 0] = 1.0f;
                // This row form comes from multiplying m = EDX + ESD·G/(1 − EXX·G) through by 1 −
                // EXX·G. Column 0 multiplies EDX, column 1 multiplies EXX through m·G, and column
                // 2 multiplies x2 through −G.
                Matrix[0, 1] = fL[Fctr] * L[Fctr];
                Matrix[1, 1] = fO[Fctr] * O[Fctr];
                Matrix[2, 1] = fS[Fctr] * S[Fctr];
                Matrix[0, 2] = -(L[Fctr]);
                Matrix[1, 2] = -(O[Fctr]);
                Matrix[2, 2] = -(S[Fctr]);
                try
                {
                    // inversion of the 3x3 matrix A
                    FloatComplexLUFact F = new FloatComplexLUFact(Matrix);
                    // A fresh LU factorization is needed at every point, because the matrix is
                    // rebuilt from that point's data and models.
                    x = F.Solve(y);
                    // get the error coefficients
                    fEDXc[Fctr] = x[0];
                    fEXXc[Fctr] = x[1];
                    // Recovers ESD from x2 = EDX·EXX − ESD.
                    fESDc[Fctr] = fEXXc[Fctr] * fEDXc[Fctr] - x[2];
                }
                catch (Exception e)
                {
                    // just match the operator error coefficient to go through the bad error.
                    fEDXc[Fctr] = fL[Fctr];
                    // On a failed solve only EDX is reset to the measured load; EXX and ESD keep
                    // what OCX already held, and the exception is kept in exx.
                    exx = e;
                }
            }
        }

        /// <summary>
        /// Performs quadradic thru data calculations
        /// </summary>
        /// 
        ///<param name="myModel">An MTEnum.CalType </param>
        ///
        public void PerformTransFreqQuadCal(MTEnum.CalType myModel)
        {
            DoubleVector
                Arg = new DoubleVector(NPoints, 0.0f),
                myPidC = new DoubleVector(NPoints);   // constant for Prescale

            DoubleComplexVector
                ThruTemp = new DoubleComplexVector(NPoints),
                MyThru;

            MTEnum.CalPort Port;

            // The port comes from CalPort here, while PerformTransFreqQuadThruUpdate takes it from
            // getThrus(0).
            Port = CalPort;
            // init_Quad runs before strPort, Tyx, Txy, ETyx and ETxy are used below.
            init_Quad(Port);

            // Compute thru length
            myPidC = TwoPidC * myThruLength[Port] * FreqAdj;        // Asssumes thru length is always in meters.

            // Because the real part is zero, Exp yields e^(j·myPidC): a unit-magnitude factor
            // whose phase is TwoPidC × thru length × FreqAdj at each point. It is used only when
            // there is no complex thru model.
            DoubleComplexVector
                Thru = new DoubleComplexVector(Arg, myPidC);
            // compute the exponential
            Thru = NMathFunctions.Exp(Thru);

            // Subtract out the model from the S-parameter
            if (GetCalStandardModelComplexThru(strPort))
            {
                // With a complex thru model, the measurement divided by the model gives the term
                // directly, and the length phase is not applied.
                DoubleComplexVector stdThru = (DoubleComplexVector)GetCalStandardModel(strPort);

                // TransEQ selects the yx direction, reading sData[Tyx] into OCX[ETyx]; any other
                // cal type uses xy.
                if (myModel == MTEnum.CalType.TransEQ)
                {
                    MyThru = (DoubleComplexVector)sData[Tyx] / stdThru;

                    // move the measured data to the cal vector array. 
                    for (int Fctr = 0; Fctr < NPoints; Fctr++)
                    {
                        // Values are narrowed from double to float for storage in OCX.
                        OCX[ETyx][Fctr] = new FloatComplex((float)MyThru[Fctr].Real, (float)MyThru[Fctr].Imag);
                    }
                }
                else
                {
                    MyThru = (DoubleComplexVector)sData[Txy] / stdThru;

                    // move the measured data to the cal vector array. 
                    for (int Fctr = 0; Fctr < NPoints; Fctr++)
                    {
                        OCX[ETxy][Fctr] = new FloatComplex((float)MyThru[Fctr].Real, (float)MyThru[Fctr].Imag);
                    }
                }
            }
            else
            {
                // If we don't have a transmissive model we just adjust for lenght.
                if (myModel == MTEnum.CalType.TransEQ)
                {
                    // Rotates the measurement by the length-derived phase without changing its
                    // magnitude.
                    ThruTemp = (DoubleComplexVector)sData[Tyx] * Thru;
                    // Adjust the new model with the start phase
                    for (int Fctr = 0; Fctr < NPoints; Fctr++)
                    {
                        OCX[ETyx][Fctr] = new FloatComplex((float)ThruTemp[Fctr].Real, (float)ThruTemp[Fctr].Imag);
                    }
                }
                else
                {
                    ThruTemp = (DoubleComplexVector)sData[Txy] * Thru;
                    // Adjust the new model with the start phase
                    for (int Fctr = 0; Fctr < NPoints; Fctr++)
                    {
                        OCX[ETxy][Fctr] = new FloatComplex((float)ThruTemp[Fctr].Real, (float)ThruTemp[Fctr].Imag);
                    }
                }
            }
        }

        /// <summary>
        /// Performs thru update calculations.
        /// </summary>
        /// <param name="myModel">An MTEnum.CalType </param>
        /// 
        public void PerformTransFreqQuadThruUpdate(MTEnum.CalType myModel)
        {
            DoubleVector
                Arg = new DoubleVector(NPoints, 0.0f),
                myPidC = new DoubleVector(NPoints);   // constant for Prescale

            DoubleComplexVector
                ThruTemp = new DoubleComplexVector(NPoints),
                MyThru;

            // The first entry from getThrus chooses the thru port.
            MTEnum.CalPort Port = getThrus(0);
            init_Quad(Port);

            // Compute thru length
            myPidC = TwoPidC * myThruLength[Port] * FreqAdj;        // Asssumes thru length is always in meters.

            DoubleComplexVector
                Thru = new DoubleComplexVector(Arg, myPidC);
            // compute the exponential
            Thru = NMathFunctions.Exp(Thru);

            // Subtract out the model from the S-parameter
            if (GetCalStandardModelComplexThru(strPort))
            {
                DoubleComplexVector stdThru = (DoubleComplexVector)GetCalStandardModel(strPort);

                // Here SOLT, rather than TransEQ, selects the yx direction; any other cal type
                // writes ETxy.
                if (myModel == MTEnum.CalType.SOLT)
                {
                    MyThru = (DoubleComplexVector)sData[Tyx] / stdThru;

                    // move the measured data to the cal vector array. 
                    for (int Fctr = 0; Fctr < NPoints; Fctr++)
                    {
                        OCX[ETyx][Fctr] = new FloatComplex((float)MyThru[Fctr].Real, (float)MyThru[Fctr].Imag);
                    }
                }
                else
                {
                    MyThru = (DoubleComplexVector)sData[Txy] / stdThru;

                    // move the measured data to the cal vector array. 
                    for (int Fctr = 0; Fctr < NPoints; Fctr++)
                    {
                        OCX[ETxy][Fctr] = new FloatComplex((float)MyThru[Fctr].Real, (float)MyThru[Fctr].Imag);
                    }
                }
            }
            else
            {
                // If we don't have a transmissive model we just adjust for lenght.
                if (myModel == MTEnum.CalType.SOLT)
                {
                    ThruTemp = Thru * (DoubleComplexVector)sData[Tyx];
                    for (int Fctr = 0; Fctr < NPoints; Fctr++)
                    {
                        OCX[ETyx][Fctr] = new FloatComplex((float)ThruTemp[Fctr].Real, (float)ThruTemp[Fctr].Imag);
                    }
                }
                else
                {
                    ThruTemp = Thru * (DoubleComplexVector)sData[Txy];
                    for (int Fctr = 0; Fctr < NPoints; Fctr++)
                    {
                        OCX[ETxy][Fctr] = new FloatComplex((float)ThruTemp[Fctr].Real, (float)ThruTemp[Fctr].Imag);
                    }
                }
            }
        }
    }
}
