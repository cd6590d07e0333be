/*
 * Splits transmission data into half networks and writes S11, S21, S12 and S22 into the IMTS2PData
 * objects passed in. Each extraction takes a full transmission term, unwraps its phase and halves
 * it. It estimates a one-way delay from the mean slope of the halved phase, then takes complex
 * square roots and picks the sign of each root by comparing it with that delay.
 * NetworkExtractionP_TypeD splits a measured two-port into two identical halves.
 * NetworkExtractionP_TypeA builds one network from coefficient collections. NetworkExtractionP
 * builds two networks and breaks near-ties using the sign chosen at the previous point; the
 * init_NE_Quad overloads only fill the shared EDi…EXij selector fields for a port pair.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing.Calibration;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        #region "Network Extraction"

        //********************************
        //* Network Extraction Functions *
        //********************************

        private void NetworkExtractionP_TypeD(IMTS2PData myS2P_in, IMTS2PData myS2P1, IMTS2PData myS2P2, double adapterLength)
        {
            // Splits myS2P_in into two identical halves written into myS2P1 and myS2P2, which must
            // already hold at least NumPoints entries. Any failure is replaced by a CalException
            // with a fixed message, and the original exception is not kept. This includes fewer
            // than two points, because freql[1] is read below. adapterLength is a by-value
            // parameter, so the delay chosen here never reaches the caller.
            try
            {
                List<double> freql = myS2P1.FreqList;
                int lenI = myS2P1.NumPoints;

                List<FloatComplex> s21in = new List<FloatComplex>(lenI);
                List<FloatComplex> s12ext = new List<FloatComplex>(lenI);
                List<FloatComplex> s21in2 = new List<FloatComplex>(lenI);
                List<FloatComplex> s12ext2 = new List<FloatComplex>(lenI);
                DoubleVector pin = new DoubleVector(lenI);
                DoubleVector pinu = new DoubleVector(lenI);
                DoubleVector pin2 = new DoubleVector(lenI);
                DoubleVector pin2u = new DoubleVector(lenI);
                // When set, both halves get a zero S11. Otherwise each half keeps the reflection
                // seen from its own outer port.
                bool bZM = channelAccessPoint.TrCalibrator.NtwkExtraction.ZeroMatchTerms;

                for (int i = 0; i < lenI; i++)
                {
                    if (bZM)
                    {
                        myS2P1.S11[i] = new FloatComplex(0.0f, 0.0f);
                        myS2P2.S11[i] = new FloatComplex(0.0f, 0.0f);
                    }
                    else
                    {
                        // Half 1 takes the input's S11 and half 2 its S22. Both inner S22 terms
                        // are zeroed below, so each half is modelled as matched on its inner side.
                        myS2P1.S11[i] = myS2P_in.S11[i];
                        myS2P2.S11[i] = myS2P_in.S22[i];
                    }
                    myS2P1.S22[i] = new FloatComplex(0.0f, 0.0f);
                    myS2P2.S22[i] = new FloatComplex(0.0f, 0.0f);
                    s21in.Add(myS2P_in.S21[i]);
                    s12ext.Add(myS2P_in.S12[i]);
                    // Full-path phases are collected first, so the whole sweep can be unwrapped
                    // before it is halved.
                    pin[i] = (double)NMathFunctions.Arg(s21in[i]);
                    pinu[i] = (double)NMathFunctions.Arg(s12ext[i]);
                }

                FloatVector temp = new FloatVector(lenI);
                FloatVector diff = new FloatVector(lenI - 1);
                // Unwrapping must come before halving. Halving a wrapped phase would turn each 2π
                // jump into a π jump, and that would corrupt the mean step computed below.
                unwrap(pin, out pin2);
                unwrap(pinu, out pin2u);

                FloatComplexVector s21true = new FloatComplexVector(lenI);

                for (int i = 0; i < lenI; i++)
                {
                    float perror1 = NMathFunctions.Abs(s21in[i]);
                    float measLossLinear1 = System.Convert.ToSingle(Math.Sqrt(perror1));

                    // Half of the unwrapped S21 phase is the one-way phase of each identical half.
                    // Its point-to-point differences give the delay slope.
                    temp[i] = System.Convert.ToSingle(pin2[i] / 2.0);

                    if (i > 0)
                    {
                        diff[i - 1] = temp[i] - temp[i - 1];
                    }
                    s21true[i] = FloatComplex.FromPolar(measLossLinear1, temp[i]);
                }

                double ph_1;

                // Assumes evenly spaced frequencies, because the mean step is later divided by the
                // first spacing only.
                double meanPhaseStep = NMathFunctions.DoubleMeanFunction((DoubleVector)diff);

                // m/s -> deg/Hz * mm
                double RES1 = Light_Speed * (meanPhaseStep * 180.0 / Math.PI);

                //Need to account for 360 deg phase rev
                RES1 = RES1 / (360.0 * (freql[1] - freql[0]));
                // The sign is dropped so the delay used below is always non-negative.
                RES1 = Math.Abs(RES1);


                if (adapterLength > 0.0)
                {
                    RES1 = Light_Speed * adapterLength;
                }
                // A positive adapterLength overrides the estimate. Light_Speed cancels, so the
                // delay in seconds is |mean step| / (2π·Δf). Example: a mean step of -0.01 rad
                // with Δf = 10 MHz gives 0.01 / (2π·1e7) ≈ 1.59e-10 s.
                adapterLength = RES1 / Light_Speed;


                double temp2;
                double TWO_PI = 2.0 * Math.PI;
                for (int nPt = 0; nPt <= lenI - 1; nPt++)
                {
                    ph_1 = TWO_PI * freql[nPt];
                    // Expected one-way phase at this frequency for the chosen delay: -2πf·τ.
                    temp2 = -ph_1 * (adapterLength);

                    // A complex square root is correct only up to sign, and the two roots differ
                    // by π. The tests below pick the root whose phase lies closer to temp2.
                    s21in2.Add(NMathFunctions.Sqrt(s21in[nPt]));

                    double s21Phase = NMathFunctions.Arg(s21in2[nPt]);
                    // Because % keeps the sign of its left operand, the offset lands between -3π
                    // and π. Example: arg 0.1 and temp2 -3.0 give 3.1, then -0.04. That is inside
                    // ±π/2, so the net result is one negation, with phase 0.1-π ≈ -3.04, close to
                    // -3.0.
                    double phaseOffset = (s21Phase - temp2) % TWO_PI;
                    phaseOffset -= Math.PI;

                    if ((phaseOffset > Math.PI / 2.0) || (phaseOffset < -Math.PI / 2.0))
                    {
                        s21in2[nPt] = -s21in2[nPt];
                    }

                    // This unconditional negation cancels the one above when the offset was
                    // outside ±π/2. Example: arg -2.9 and temp2 -3.0 give 0.1-π. That is outside
                    // the window, so the root is negated twice and kept as it was.
                    s21in2[nPt] = -s21in2[nPt];
                    // Both halves receive the same transmission value, consistent with the
                    // symmetric split.
                    myS2P1.S21[nPt] = s21in2[nPt];
                    myS2P2.S21[nPt] = s21in2[nPt];

                    // S12 is resolved on its own with the same delay. Its sign can therefore
                    // differ from S21's when its phase differs.
                    s12ext2.Add(NMathFunctions.Sqrt(s12ext[nPt]));
                    double s12Phase = NMathFunctions.Arg(s12ext2[nPt]);
                    double phaseOffset2 = (s12Phase - temp2) % TWO_PI;
                    phaseOffset2 -= Math.PI;

                    if ((phaseOffset2 > Math.PI / 2.0) || (phaseOffset2 < -Math.PI / 2.0))
                    {
                        s12ext2[nPt] = -s12ext2[nPt];
                    }

                    s12ext2[nPt] = -s12ext2[nPt];

                    myS2P1.S12[nPt] = s12ext2[nPt];
                    myS2P2.S12[nPt] = s12ext2[nPt];
                }
            }

            catch
            {
                // Any exception inside the try, whatever its type, ends here with this same
                // message.
                throw new CalException("BaseCal.NE Type D Exception");
            }
        }


        /// <summary>
        /// Assigns the i-side selectors from PortA and the j-side selectors from PortB. Only the
        /// six ascending pairs from Port1..Port4 are matched. A reversed, equal or other pair
        /// changes no field, so earlier assignments stay in force.
        /// </summary>
        private void init_NE_Quad(CalPort PortA, CalPort PortB)
        {
            if ((PortA == CalPort.Port1) && (PortB == CalPort.Port2))
            {
                EDi = ErrorTerms.ED1;
                EPiS = ErrorTerms.EP1S;
                ETii = ErrorTerms.ET11;
                ETji = ErrorTerms.ET21;
                EPjL = ErrorTerms.EP2L;
                EDj = ErrorTerms.ED2;
                EPjS = ErrorTerms.EP2S;
                ETjj = ErrorTerms.ET22;
                ETij = ErrorTerms.ET12;
                EPiL = ErrorTerms.EP1L;
            }
            else if ((PortA == CalPort.Port1) && (PortB == CalPort.Port3))
            {
                EDi = ErrorTerms.ED1;
                EPiS = ErrorTerms.EP1S;
                ETii = ErrorTerms.ET11;
                ETji = ErrorTerms.ET31;
                EPjL = ErrorTerms.EP3L;
                EDj = ErrorTerms.ED3;
                EPjS = ErrorTerms.EP3S;
                ETjj = ErrorTerms.ET33;
                ETij = ErrorTerms.ET13;
                EPiL = ErrorTerms.EP1L;
            }
            else if ((PortA == CalPort.Port1) && (PortB == CalPort.Port4))
            {
                EDi = ErrorTerms.ED1;
                EPiS = ErrorTerms.EP1S;
                ETii = ErrorTerms.ET11;
                ETji = ErrorTerms.ET41;
                EPjL = ErrorTerms.EP4L;
                EDj = ErrorTerms.ED4;
                EPjS = ErrorTerms.EP4S;
                ETjj = ErrorTerms.ET44;
                ETij = ErrorTerms.ET14;
                EPiL = ErrorTerms.EP1L;
            }
            else if ((PortA == CalPort.Port2) && (PortB == CalPort.Port3))
            {
                EDi = ErrorTerms.ED2;
                EPiS = ErrorTerms.EP2S;
                ETii = ErrorTerms.ET22;
                ETji = ErrorTerms.ET32;
                EPjL = ErrorTerms.EP3L;
                EDj = ErrorTerms.ED3;
                EPjS = ErrorTerms.EP3S;
                ETjj = ErrorTerms.ET33;
                ETij = ErrorTerms.ET23;
                EPiL = ErrorTerms.EP2L;
            }
            else if ((PortA == CalPort.Port2) && (PortB == CalPort.Port4))
            {
                EDi = ErrorTerms.ED2;
                EPiS = ErrorTerms.EP2S;
                ETii = ErrorTerms.ET22;
                ETji = ErrorTerms.ET42;
                EPjL = ErrorTerms.EP4L;
                EDj = ErrorTerms.ED4;
                EPjS = ErrorTerms.EP4S;
                ETjj = ErrorTerms.ET44;
                ETij = ErrorTerms.ET24;
                EPiL = ErrorTerms.EP2L;
            }

            else if ((PortA == CalPort.Port3) && (PortB == CalPort.Port4))
            {
                EDi = ErrorTerms.ED3;
                EPiS = ErrorTerms.EP3S;
                ETii = ErrorTerms.ET33;
                ETji = ErrorTerms.ET43;
                EPjL = ErrorTerms.EP4L;
                EDj = ErrorTerms.ED4;
                EPjS = ErrorTerms.EP4S;
                ETjj = ErrorTerms.ET44;
                ETij = ErrorTerms.ET34;
                EPiL = ErrorTerms.EP3L;
            }
        }

        /// <summary>
        /// Selects a port pair from a single CalPort value. ED3 maps to ports 1–2, ET31 to 1–3,
        /// ET32 to 1–4, EX23 to 2–3, ED4 to 2–4 and EX14 to 3–4. Unlike the two-port overload, this
        /// one also sets EXji and EXij. An unmatched value leaves every field as it was.
        /// </summary>
        private void init_NE_Quad(CalPort PortA)
        {
            if (PortA == CalPort.ED3)
            {
                EDi = ErrorTerms.ED1;
                EPiS = ErrorTerms.EP1S;
                ETii = ErrorTerms.ET11;
                ETji = ErrorTerms.ET21;
                EPjL = ErrorTerms.EP2L;
                EXji = ErrorTerms.EX21;
                EDj = ErrorTerms.ED2;
                EPjS = ErrorTerms.EP2S;
                ETjj = ErrorTerms.ET22;
                ETij = ErrorTerms.ET12;
                EPiL = ErrorTerms.EP1L;
                EXij = ErrorTerms.EX12;
            }
            else if (PortA == CalPort.ET31)
            {
                EDi = ErrorTerms.ED1;
                EPiS = ErrorTerms.EP1S;
                ETii = ErrorTerms.ET11;
                ETji = ErrorTerms.ET31;
                EPjL = ErrorTerms.EP3L;
                EXji = ErrorTerms.EX31;
                EDj = ErrorTerms.ED3;
                EPjS = ErrorTerms.EP3S;
                ETjj = ErrorTerms.ET33;
                ETij = ErrorTerms.ET13;
                EPiL = ErrorTerms.EP1L;
                EXij = ErrorTerms.EX13;
            }
            else if (PortA == CalPort.ET32)
            {
                EDi = ErrorTerms.ED1;
                EPiS = ErrorTerms.EP1S;
                ETii = ErrorTerms.ET11;
                ETji = ErrorTerms.ET41;
                EPjL = ErrorTerms.EP4L;
                EXji = ErrorTerms.EX41;
                EDj = ErrorTerms.ED4;
                EPjS = ErrorTerms.EP4S;
                ETjj = ErrorTerms.ET44;
                ETij = ErrorTerms.ET14;
                EPiL = ErrorTerms.EP1L;
                EXij = ErrorTerms.EX14;
            }
            else if (PortA == CalPort.EX23)
            {
                EDi = ErrorTerms.ED2;
                EPiS = ErrorTerms.EP2S;
                ETii = ErrorTerms.ET22;
                ETji = ErrorTerms.ET32;
                EPjL = ErrorTerms.EP3L;
                EXji = ErrorTerms.EX32;
                EDj = ErrorTerms.ED3;
                EPjS = ErrorTerms.EP3S;
                ETjj = ErrorTerms.ET33;
                ETij = ErrorTerms.ET23;
                EPiL = ErrorTerms.EP2L;
                EXij = ErrorTerms.EX23;
            }
            else if (PortA == CalPort.ED4)
            {
                EDi = ErrorTerms.ED2;
                EPiS = ErrorTerms.EP2S;
                ETii = ErrorTerms.ET22;
                ETji = ErrorTerms.ET42;
                EPjL = ErrorTerms.EP4L;
                EXji = ErrorTerms.EX42;
                EDj = ErrorTerms.ED4;
                EPjS = ErrorTerms.EP4S;
                ETjj = ErrorTerms.ET44;
                ETij = ErrorTerms.ET24;
                EPiL = ErrorTerms.EP2L;
                EXij = ErrorTerms.EX24;
            }
            else if (PortA == CalPort.EX14)
            {
                EDi = ErrorTerms.ED3;
                EPiS = ErrorTerms.EP3S;
                ETii = ErrorTerms.ET33;
                ETji = ErrorTerms.ET43;
                EPjL = ErrorTerms.EP4L;
                EXji = ErrorTerms.EX43;
                EDj = ErrorTerms.ED4;
                EPjS = ErrorTerms.EP4S;
                ETjj = ErrorTerms.ET44;
                ETij = ErrorTerms.ET34;
                EPiL = ErrorTerms.EP3L;
                EXij = ErrorTerms.EX34;
            }
        }

        /// <summary>
        /// Linear search with exact double equality, returning the first match. When nothing
        /// matches it falls back to the last index, and an empty list gives -1. Example: {1e9, 2e9,
        /// 3e9} with 2e9 gives 1, and with 2.5e9 gives 2.
        /// </summary>
        private int myFindIndex(List<double> d, double test)
        {
            int retVal = d.Count - 1;

            for (int i = 0; i < d.Count; i++)
            {
                if (d[i] == test)
                {
                    retVal = i;
                    break;
                }
            }
            return retVal;
        }

        private void NetworkExtractionP(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IMTS2PData myS2P1, IMTS2PData myS2P2)
        {
            // Builds two networks from collections A and B on the frequency grid of myS2P1,
            // filling myS2P1 and myS2P2. S11 is computed first, then raw S21 from it, then S22
            // from both. Each half's S21 and S12 are then replaced by a signed square root of the
            // raw S21. There is no try block here, so fewer than two points raises the raw
            // exception from freql[1].
            List<double> freql = myS2P1.FreqList;
            int lenI = myS2P1.NumPoints;
            int numF = A.Count;
            double freq = 0;

            List<FloatComplex> s21in1 = new List<FloatComplex>(lenI);
            List<FloatComplex> s21in2 = new List<FloatComplex>(lenI);

            DoubleVector phase1 = new DoubleVector(lenI);
            DoubleVector phase1u = new DoubleVector(lenI);
            DoubleVector phase2 = new DoubleVector(lenI);
            DoubleVector phase2u = new DoubleVector(lenI);

            for (int i = 0; i < lenI; i++)
            {
                freq = myS2P1.FreqList[i];
                // A frequency missing from A or B falls back to that collection's last entry, so a
                // mismatched grid reads the top-frequency coefficients.
                int loc_A = myFindIndex(A.FrequencyList, freq);
                int loc_B = myFindIndex(B.FrequencyList, freq);

                // S11 - No Match
                FloatComplex s111 = getS11_1NE(A, B, loc_A, loc_B);
                // S11 must be computed before the transmission term, because the S21 getter takes
                // it as an input.
                myS2P1.S11[i] = s111;
                FloatComplex s112 = getS11_2NE(A, B, loc_A, loc_B);
                myS2P2.S11[i] = s112;

                // S21/S12 Raw
                s21in1.Add(getS21_12_1NE(A, B, s111, loc_A, loc_B));
                phase1[i] = NMathFunctions.Arg(s21in1[i]);
                s21in2.Add(getS21_12_2NE(A, B, s112, loc_A, loc_B));
                phase2[i] = NMathFunctions.Arg(s21in2[i]);

                myS2P1.S21[i] = s21in1[i];
                // S12 = 1 and the raw S21 stored here are only placeholders. The sign-selection
                // loops below overwrite both.
                myS2P1.S12[i] = new FloatComplex(1.0f, 0.0f);
                myS2P2.S21[i] = s21in2[i];
                myS2P2.S12[i] = new FloatComplex(1.0f, 0.0f);

                //' S22
                FloatComplex s221 = getS22_1NE(A, B, s111, s21in1[i], loc_A, loc_B);
                // S22 depends on both the S11 and the raw transmission of the same half, so it
                // must come after them.
                myS2P1.S22[i] = s221;

                FloatComplex s222 = getS22_2NE(A, B, s112, s21in2[i], loc_A, loc_B);
                myS2P2.S22[i] = s222;

                phase1[i] = NMathFunctions.Arg(s21in1[i]);
                phase2[i] = NMathFunctions.Arg(s21in2[i]);
            }
            // Each half is unwrapped separately so that the two delay estimates are independent.
            unwrap(phase1, out phase1u);
            unwrap(phase2, out phase2u);

            FloatComplexVector S22_fwd = new FloatComplexVector(lenI);
            FloatVector temp = new FloatVector(lenI);
            FloatVector diff = new FloatVector(lenI - 1);

            int count;
            float measLossLinear;
            // Fills temp with half of the unwrapped phase of half 1 and diff with its steps. Only
            // diff is used afterwards.
            for (count = 0; count < lenI; count++)
            {
                float perror1 = NMathFunctions.Abs(s21in1[count]);
                measLossLinear = System.Convert.ToSingle(Math.Sqrt(perror1));
                temp[count] = System.Convert.ToSingle(phase1u[count] / 2.0);

                if (count > 0)
                {
                    diff[count - 1] = temp[count] - temp[count - 1];
                }
            }

            int quad = 0;

            // Unlike the Type A and Type D routines, RES keeps its sign here, and no adapter
            // length can override it.
            double my_diffd = NMathFunctions.DoubleMeanFunction((DoubleVector)diff);

            // m/s -> deg/Hz * mm
            double RES = Light_Speed * (my_diffd * 180.0 / Math.PI);

            //Need to account for 360 deg phase rev
            RES = RES / (360.0 * (freql[1] - freql[0]));

            FloatComplex Temp1;
            double ph_c1, ph_f1, ph_r1;
            double ph_c2, ph_f2, ph_r2;
            double element3, element32;
            int temp2;
            for (temp2 = 0; temp2 < lenI; temp2++)
            {
                // Principal square root of the raw transmission. Its sign is decided below.
                Temp1 = NMathFunctions.Sqrt(s21in1[temp2]);
                // PhaseOut gives the reference point for this frequency. The two candidates share
                // its real part and take +Imag or -Imag of the root.
                FloatComplex testCFR1 = PhaseOut(RES, freql[temp2]);
                FloatComplex testCRF1 = new FloatComplex(testCFR1.Real, -Temp1.Imag);
                FloatComplex testCF1 = new FloatComplex(testCFR1.Real, Temp1.Imag);

                ph_c1 = NMathFunctions.Arg(testCFR1);
                // Angles are shifted into [0, 2π) so that the absolute differences below compare
                // like ranges.
                if (ph_c1 < 0.0)
                {
                    ph_c1 += 2.0 * Math.PI;
                }

                ph_f1 = NMathFunctions.Arg(testCRF1);
                if (ph_f1 < 0.0)
                {
                    ph_f1 += 2.0 * Math.PI;
                }

                ph_r1 = NMathFunctions.Arg(testCF1);
                if (ph_r1 < 0.0)
                {
                    ph_r1 += 2.0 * Math.PI;
                }
                // These are the distances from the reference angle to the -Imag candidate
                // (element3) and the +Imag candidate (element32).
                element3 = Math.Abs(ph_c1 - ph_f1);
                element32 = Math.Abs(ph_c1 - ph_r1);

                // When the two distances are within 0.25 rad, the call is ambiguous. The previous
                // point's choice then gets a 0.25 rad head start, which keeps the sign from
                // flipping back and forth.
                if ((Math.Abs(element3 - element32)) < 0.25)
                {
                    // Seeds the preference toward the positive root only for a point that is still
                    // undecided, with |RES| below 0.05 and a frequency under 1 GHz.
                    if ((quad == 0) && (Math.Abs(RES) < 0.05) && (freql[temp2] < 1.0E09))
                    {
                        quad = 1;
                    }
                    if (quad == 1)
                    {
                        element32 = element32 + 0.25;
                    }
                    else if (quad == 2)
                    {
                        element3 = element3 + 0.25;
                    }
                }

                // The smaller distance wins, and the winner is recorded in quad for the next
                // point. An exact tie with no bias falls through to the negated root.
                if (element3 < element32)
                {
                    quad = 1;
                    myS2P1.S21[temp2] = Temp1;
                    myS2P1.S12[temp2] = Temp1;
                }
                else
                {
                    quad = 2;
                    myS2P1.S21[temp2] = -Temp1;
                    myS2P1.S12[temp2] = -Temp1;
                }
            }
            int count2;
            float measLossLinear2;
            for (count2 = 0; count2 < lenI; count2++)
            {
                float perror2 = NMathFunctions.Abs(s21in2[count2]);
                measLossLinear2 = System.Convert.ToSingle(Math.Sqrt(perror2));
                temp[count2] = System.Convert.ToSingle(phase2u[count2] / 2);

                if (count2 > 0)
                {
                    diff[count2 - 1] = temp[count2] - temp[count2 - 1];
                }
            }
            // Half 2 starts with no preference, so half 1's last choice does not bias it.
            quad = 0;
            // temp and diff are reused from half 1. Every element is overwritten above, so no
            // half-1 values leak into this mean.
            my_diffd = NMathFunctions.DoubleMeanFunction((DoubleVector)diff);

            // m/s -> deg/Hz * mm
            RES = Light_Speed * (my_diffd * 180.0 / Math.PI);

            //Need to account for 360 deg phase rev
            RES = RES / (360.0 * (freql[1] - freql[0]));

            // Same sign selection as for half 1, driven by half 2's transmission and delay, and
            // written only to myS2P2.
            for (int temp3 = 0; temp3 < lenI; temp3++)
            {
                Temp1 = NMathFunctions.Sqrt(s21in2[temp3]);
                FloatComplex testCFR2 = PhaseOut(RES, freql[temp3]);
                FloatComplex testCRF2 = new FloatComplex(testCFR2.Real, -Temp1.Imag);
                FloatComplex testCF2 = new FloatComplex(testCFR2.Real, Temp1.Imag);

                ph_c2 = NMathFunctions.Arg(testCFR2);
                if (ph_c2 < 0.0)
                {
                    ph_c2 += 2.0 * Math.PI;
                }

                ph_f2 = NMathFunctions.Arg(testCRF2);
                if (ph_f2 < 0.0)
                {
                    ph_f2 += 2.0 * Math.PI;
                }

                ph_r2 = NMathFunctions.Arg(testCF2);
                if (ph_r2 < 0.0)
                {
                    ph_r2 += 2.0 * Math.PI;
                }

                element3 = Math.Abs(ph_c2 - ph_f2);
                element32 = Math.Abs(ph_c2 - ph_r2);

                if ((Math.Abs(element3 - element32)) < 0.25)
                {
                    if ((quad == 0) && (Math.Abs(RES) < 0.05) && (freql[temp3] < 1.0E09))
                    {
                        quad = 1;
                    }
                    if (quad == 1)
                    {
                        element32 = element32 + 0.25;
                    }
                    else if (quad == 2)
                    {
                        element3 = element3 + 0.25;
                    }
                }

                if (element3 < element32)
                {
                    quad = 1;
                    myS2P2.S21[temp3] = Temp1;
                    myS2P2.S12[temp3] = Temp1;
                }

                else
                {
                    quad = 2;
                    myS2P2.S21[temp3] = -Temp1;
                    myS2P2.S12[temp3] = -Temp1;
                }
            }
        }

        private void NetworkExtractionP_TypeA(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IMTS2PData myS2P1, double adapterLength, CalPort PortA, CalPort PortB)
        {
            // Builds one network in myS2P1 from collections A and B, using A's frequency list and
            // point count. A and B are indexed by the same position i, so their point order must
            // match. The root-sign rule and the adapter-length override are the same as in
            // NetworkExtractionP_TypeD, and any failure becomes a CalException.
            try
            {
                List<double> freql = A.FrequencyList;
                int lenI = A.NumPoints;
                int numF = A.Count;

                List<FloatComplex> s21in = new List<FloatComplex>(lenI);
                List<FloatComplex> s21ext = new List<FloatComplex>(lenI);
                List<FloatComplex> s21ext2 = new List<FloatComplex>(lenI);
                List<FloatComplex> s12in = new List<FloatComplex>(lenI);
                DoubleVector p12 = new DoubleVector(lenI);
                DoubleVector p12u = new DoubleVector(lenI);

                for (int i = 0; i < lenI; i++)
                {
                    // Despite their names, s21in holds the S11 term and s12in the S22 term
                    // returned by the adapter getters.
                    s21in.Add(getS11Adapter_quad(A, B, i));
                    s12in.Add(getS22Adapter_quad(A, B, i));
                    // The transmission getter takes this point's S11 term, so that term must be
                    // computed first.
                    s21ext.Add(getS21_12Adapter_quad(A, B, s21in[i], i));
                }

                for (int i1 = 0; i1 < lenI; i1++)
                {
                    p12[i1] = (double)NMathFunctions.Arg(s21ext[i1]);
                }

                FloatVector temp = new FloatVector(lenI);
                FloatVector diff = new FloatVector(lenI - 1);
                unwrap(p12, out p12u);

                FloatComplexVector s21fwd = new FloatComplexVector(lenI);
                for (int i2 = 0; i2 < lenI; i2++)
                {
                    float perror = NMathFunctions.Abs(s21ext[i2]);
                    float measLossLinear = System.Convert.ToSingle(Math.Sqrt(perror));

                    temp[i2] = System.Convert.ToSingle(p12u[i2] / 2.0);

                    if (i2 > 0)
                    {
                        diff[i2 - 1] = temp[i2] - temp[i2 - 1];
                    }
                    s21fwd[i2] = FloatComplex.FromPolar(measLossLinear, temp[i2]);
                }

                double ph_1;

                double meanPhaseStep = NMathFunctions.DoubleMeanFunction((DoubleVector)diff);

                // m/s -> deg/Hz * mm
                double RES1 = Light_Speed * (meanPhaseStep * 180.0 / Math.PI);

                //Need to account for 360 deg phase rev
                RES1 = RES1 / (360.0 * (freql[1] - freql[0]));
                // The estimated delay is forced non-negative before any override is applied.
                RES1 = Math.Abs(RES1);


                if (adapterLength > 0.0)
                {
                    RES1 = Light_Speed * adapterLength;
                }
                adapterLength = RES1 / Light_Speed;


                double temp2;
                double TWO_PI = 2.0 * Math.PI;
                for (int nPt = 0; nPt <= lenI - 1; nPt++)
                {
                    ph_1 = TWO_PI * freql[nPt];
                    temp2 = -ph_1 * (adapterLength);

                    // This uses the same root-sign rule as NetworkExtractionP_TypeD. The net
                    // result is negated exactly when the phase offset falls within ±π/2.
                    s21ext2.Add(NMathFunctions.Sqrt(s21ext[nPt]));

                    double s21Phase = NMathFunctions.Arg(s21ext2[nPt]);
                    double phaseOffset = (s21Phase - temp2) % TWO_PI;
                    phaseOffset -= Math.PI;

                    if ((phaseOffset > Math.PI / 2.0) || (phaseOffset < -Math.PI / 2.0))
                    {
                        s21ext2[nPt] = -s21ext2[nPt];
                    }

                    s21ext2[nPt] = -s21ext2[nPt];
                    // S21 and S12 get the same root, so the resulting network is reciprocal.
                    myS2P1.S11[nPt] = s21in[nPt];
                    myS2P1.S22[nPt] = s12in[nPt];
                    myS2P1.S21[nPt] = s21ext2[nPt];
                    myS2P1.S12[nPt] = s21ext2[nPt];
                }
            }

            catch
            {
                // Every exception inside the try is replaced by a CalException with this fixed
                // message.
                throw new CalException("BaseCal.NE Type A Exception");
            }
        }
        #endregion

    }
}
