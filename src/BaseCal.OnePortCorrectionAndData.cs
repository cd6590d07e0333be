/*
 * Applies stored error coefficients to raw measurements to produce corrected ones, and keeps a
 * keyed store of calibration and measurement vectors. The correction routines read raw vectors
 * such as Snnr and Smnr and write corrected ones such as Snnc and Smnc. Each uses m_freqMap to
 * turn a measurement point index into a column of the coefficient table OCX, and chooses the rows
 * of OCX by port or by calibration model. Most corrections come in three overloads: every point up
 * to NAppPoints, one point, or a run of npoints starting at srtindex. The data utilities copy
 * vectors into and out of m_HashTable by name, falling back to a name looked up in m_aliasTable.
 */
using System;
using System.Collections.Generic;

using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;

namespace Rendalor.Calibration
{
    /// <summary>
    /// The parent class, "BaseCal", contains all the mathematical functions and data definitions
    /// necessary to define the SOLT type of calibration.  
    /// </summary>
    public partial class BaseCal 
    {
        /*
         *  ***************************************************
         *  *** The following labeled section is all math    ***
         *  *** utility functions.                           ***
         *  ***************************************************
         */
        #region Math Utility Functions

        private FloatComplex calculate_determinant4x4(int myCase)
        {
            // Fills the shared 4x4 field ADET from the b and a fields and returns its determinant.
            // myCase 0 copies the b fields unchanged. Any other handled case is read as two digits
            // r and c: row c of the matrix (1-based) is replaced by a-row r and the rest stay
            // b-rows. For example, case 23 gives rows b1, b2, a2, b4. Because ADET is a field, it
            // keeps the last matrix built after the call returns.
            FloatComplex retVal;
            switch(myCase)
            {
                case 0:
                    ADET[0, 0] = b11;
                    ADET[0, 1] = b12;
                    ADET[0, 2] = b13;
                    ADET[0, 3] = b14;
                    ADET[1, 0] = b21;
                    ADET[1, 1] = b22;
                    ADET[1, 2] = b23;
                    ADET[1, 3] = b24;
                    ADET[2, 0] = b31;
                    ADET[2, 1] = b32;
                    ADET[2, 2] = b33;
                    ADET[2, 3] = b34;
                    ADET[3, 0] = b41;
                    ADET[3, 1] = b42;
                    ADET[3, 2] = b43;
                    ADET[3, 3] = b44;
                    break;
                case 11:
                    ADET[0, 0] = a11;
                    ADET[0, 1] = a12;
                    ADET[0, 2] = a13;
                    ADET[0, 3] = a14;
                    ADET[1, 0] = b21;
                    ADET[1, 1] = b22;
                    ADET[1, 2] = b23;
                    ADET[1, 3] = b24;
                    ADET[2, 0] = b31;
                    ADET[2, 1] = b32;
                    ADET[2, 2] = b33;
                    ADET[2, 3] = b34;
                    ADET[3, 0] = b41;
                    ADET[3, 1] = b42;
                    ADET[3, 2] = b43;
                    ADET[3, 3] = b44;
                    break;
                case 12:
                    ADET[0, 0] = b11;
                    ADET[0, 1] = b12;
                    ADET[0, 2] = b13;
                    ADET[0, 3] = b14;
                    ADET[1, 0] = a11;
                    ADET[1, 1] = a12;
                    ADET[1, 2] = a13;
                    ADET[1, 3] = a14;
                    ADET[2, 0] = b31;
                    ADET[2, 1] = b32;
                    ADET[2, 2] = b33;
                    ADET[2, 3] = b34;
                    ADET[3, 0] = b41;
                    ADET[3, 1] = b42;
                    ADET[3, 2] = b43;
                    ADET[3, 3] = b44;
                    break;
                case 13:
                    ADET[0, 0] = b11;
                    ADET[0, 1] = b12;
                    ADET[0, 2] = b13;
                    ADET[0, 3] = b14;
                    ADET[1, 0] = b21;
                    ADET[1, 1] = b22;
                    ADET[1, 2] = b23;
                    ADET[1, 3] = b24;
                    ADET[2, 0] = a11;
                    ADET[2, 1] = a12;
                    ADET[2, 2] = a13;
                    ADET[2, 3] = a14;
                    ADET[3, 0] = b41;
                    ADET[3, 1] = b42;
                    ADET[3, 2] = b43;
                    ADET[3, 3] = b44;
                    break;
                case 14:
                    ADET[0, 0] = b11;
                    ADET[0, 1] = b12;
                    ADET[0, 2] = b13;
                    ADET[0, 3] = b14;
                    ADET[1, 0] = b21;
                    ADET[1, 1] = b22;
                    ADET[1, 2] = b23;
                    ADET[1, 3] = b24;
                    ADET[2, 0] = b31;
                    ADET[2, 1] = b32;
                    ADET[2, 2] = b33;
                    ADET[2, 3] = b34;
                    ADET[3, 0] = a11;
                    ADET[3, 1] = a12;
                    ADET[3, 2] = a13;
                    ADET[3, 3] = a14;
                    break;
                case 21:
                    ADET[0, 0] = a21;
                    ADET[0, 1] = a22;
                    ADET[0, 2] = a23;
                    ADET[0, 3] = a24;
                    ADET[1, 0] = b21;
                    ADET[1, 1] = b22;
                    ADET[1, 2] = b23;
                    ADET[1, 3] = b24;
                    ADET[2, 0] = b31;
                    ADET[2, 1] = b32;
                    ADET[2, 2] = b33;
                    ADET[2, 3] = b34;
                    ADET[3, 0] = b41;
                    ADET[3, 1] = b42;
                    ADET[3, 2] = b43;
                    ADET[3, 3] = b44;
                    break;
                case 22:
                    ADET[0, 0] = b11;
                    ADET[0, 1] = b12;
                    ADET[0, 2] = b13;
                    ADET[0, 3] = b14;
                    ADET[1, 0] = a21;
                    ADET[1, 1] = a22;
                    ADET[1, 2] = a23;
                    ADET[1, 3] = a24;
                    ADET[2, 0] = b31;
                    ADET[2, 1] = b32;
                    ADET[2, 2] = b33;
                    ADET[2, 3] = b34;
                    ADET[3, 0] = b41;
                    ADET[3, 1] = b42;
                    ADET[3, 2] = b43;
                    ADET[3, 3] = b44;
                    break;
                case 23:
                    ADET[0, 0] = b11;
                    ADET[0, 1] = b12;
                    ADET[0, 2] = b13;
                    ADET[0, 3] = b14;
                    ADET[1, 0] = b21;
                    ADET[1, 1] = b22;
                    ADET[1, 2] = b23;
                    ADET[1, 3] = b24;
                    ADET[2, 0] = a21;
                    ADET[2, 1] = a22;
                    ADET[2, 2] = a23;
                    ADET[2, 3] = a24;
                    ADET[3, 0] = b41;
                    ADET[3, 1] = b42;
                    ADET[3, 2] = b43;
                    ADET[3, 3] = b44;
                    break;
                case 24:
                    ADET[0, 0] = b11;
                    ADET[0, 1] = b12;
                    ADET[0, 2] = b13;
                    ADET[0, 3] = b14;
                    ADET[1, 0] = b21;
                    ADET[1, 1] = b22;
                    ADET[1, 2] = b23;
                    ADET[1, 3] = b24;
                    ADET[2, 0] = b31;
                    ADET[2, 1] = b32;
                    ADET[2, 2] = b33;
                    ADET[2, 3] = b34;
                    ADET[3, 0] = a21;
                    ADET[3, 1] = a22;
                    ADET[3, 2] = a23;
                    ADET[3, 3] = a24;
                    break;
                case 31:
                    ADET[0, 0] = a31;
                    ADET[0, 1] = a32;
                    ADET[0, 2] = a33;
                    ADET[0, 3] = a34;
                    ADET[1, 0] = b21;
                    ADET[1, 1] = b22;
                    ADET[1, 2] = b23;
                    ADET[1, 3] = b24;
                    ADET[2, 0] = b31;
                    ADET[2, 1] = b32;
                    ADET[2, 2] = b33;
                    ADET[2, 3] = b34;
                    ADET[3, 0] = b41;
                    ADET[3, 1] = b42;
                    ADET[3, 2] = b43;
                    ADET[3, 3] = b44;
                    break;
                case 32:
                    ADET[0, 0] = b11;
                    ADET[0, 1] = b12;
                    ADET[0, 2] = b13;
                    ADET[0, 3] = b14;
                    ADET[1, 0] = a31;
                    ADET[1, 1] = a32;
                    ADET[1, 2] = a33;
                    ADET[1, 3] = a34;
                    ADET[2, 0] = b31;
                    ADET[2, 1] = b32;
                    ADET[2, 2] = b33;
                    ADET[2, 3] = b34;
                    ADET[3, 0] = b41;
                    ADET[3, 1] = b42;
                    ADET[3, 2] = b43;
                    ADET[3, 3] = b44;
                    break;
                case 33:
                    ADET[0, 0] = b11;
                    ADET[0, 1] = b12;
                    ADET[0, 2] = b13;
                    ADET[0, 3] = b14;
                    ADET[1, 0] = b21;
                    ADET[1, 1] = b22;
                    ADET[1, 2] = b23;
                    ADET[1, 3] = b24;
                    ADET[2, 0] = a31;
                    ADET[2, 1] = a32;
                    ADET[2, 2] = a33;
                    ADET[2, 3] = a34;
                    ADET[3, 0] = b41;
                    ADET[3, 1] = b42;
                    ADET[3, 2] = b43;
                    ADET[3, 3] = b44;
                    break;
                case 34:
                    ADET[0, 0] = b11;
                    ADET[0, 1] = b12;
                    ADET[0, 2] = b13;
                    ADET[0, 3] = b14;
                    ADET[1, 0] = b21;
                    ADET[1, 1] = b22;
                    ADET[1, 2] = b23;
                    ADET[1, 3] = b24;
                    ADET[2, 0] = b31;
                    ADET[2, 1] = b32;
                    ADET[2, 2] = b33;
                    ADET[2, 3] = b34;
                    ADET[3, 0] = a31;
                    ADET[3, 1] = a32;
                    ADET[3, 2] = a33;
                    ADET[3, 3] = a34;
                    break;
                case 41:
                    ADET[0, 0] = a41;
                    ADET[0, 1] = a42;
                    ADET[0, 2] = a43;
                    ADET[0, 3] = a44;
                    ADET[1, 0] = b21;
                    ADET[1, 1] = b22;
                    ADET[1, 2] = b23;
                    ADET[1, 3] = b24;
                    ADET[2, 0] = b31;
                    ADET[2, 1] = b32;
                    ADET[2, 2] = b33;
                    ADET[2, 3] = b34;
                    ADET[3, 0] = b41;
                    ADET[3, 1] = b42;
                    ADET[3, 2] = b43;
                    ADET[3, 3] = b44;
                    break;
                case 42:
                    ADET[0, 0] = b11;
                    ADET[0, 1] = b12;
                    ADET[0, 2] = b13;
                    ADET[0, 3] = b14;
                    ADET[1, 0] = a41;
                    ADET[1, 1] = a42;
                    ADET[1, 2] = a43;
                    ADET[1, 3] = a44;
                    ADET[2, 0] = b31;
                    ADET[2, 1] = b32;
                    ADET[2, 2] = b33;
                    ADET[2, 3] = b34;
                    ADET[3, 0] = b41;
                    ADET[3, 1] = b42;
                    ADET[3, 2] = b43;
                    ADET[3, 3] = b44;
                    break;
                case 43:
                    ADET[0, 0] = b11;
                    ADET[0, 1] = b12;
                    ADET[0, 2] = b13;
                    ADET[0, 3] = b14;
                    ADET[1, 0] = b21;
                    ADET[1, 1] = b22;
                    ADET[1, 2] = b23;
                    ADET[1, 3] = b24;
                    ADET[2, 0] = a41;
                    ADET[2, 1] = a42;
                    ADET[2, 2] = a43;
                    ADET[2, 3] = a44;
                    ADET[3, 0] = b41;
                    ADET[3, 1] = b42;
                    ADET[3, 2] = b43;
                    ADET[3, 3] = b44;
                    break;
                case 44:
                    ADET[0, 0] = b11;
                    ADET[0, 1] = b12;
                    ADET[0, 2] = b13;
                    ADET[0, 3] = b14;
                    ADET[1, 0] = b21;
                    ADET[1, 1] = b22;
                    ADET[1, 2] = b23;
                    ADET[1, 3] = b24;
                    ADET[2, 0] = b31;
                    ADET[2, 1] = b32;
                    ADET[2, 2] = b33;
                    ADET[2, 3] = b34;
                    ADET[3, 0] = a41;
                    ADET[3, 1] = a42;
                    ADET[3, 2] = a43;
                    ADET[3, 3] = a44;
                    break;
                // Any value not listed leaves ADET as the previous call left it, so the returned
                // determinant is that of the last matrix built.
                default:
                    break;
            }
            // NMathFunctions.Determinant works on the whole 4x4, so all sixteen entries must be
            // set on the path taken for the result to match the chosen case.
            retVal = NMathFunctions.Determinant(ADET);      
            return retVal;
        }

        /// <summary>
        /// Corrects every transmission point from 0 to NAppPoints, writing Smnc[i] from Smnr[i].
        /// With isolation the term in row TE is subtracted before dividing by row TD. Otherwise the
        /// raw value is only divided. For example, Smnr = 2, OCX[TE] = 0.5 and OCX[TD] = 0.5 give
        /// (2 - 0.5) / 0.5 = 3.
        /// </summary>
        private void rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType myModel)
        {
            // Rows 3 and 5 are the defaults. The unknown-thru transmission model switches to row 9
            // and row EX12 below.
            int TD = 3;   //here we use the coefficient index for CxC
            int TE = 5;   //here we use the coefficient index for EST

            if (AC_MiddleTierPublic.MTEnum.CalType.cwTransmissionUnknownThru == myModel) 
            {
                TD = 9;
                TE = EX12;
            }

            FloatComplex retVal;
            int index = 0;

            if (IncludeIsolation)
            {
                for (int i = 0; i < NAppPoints; i++)
                {
                    // m_freqMap[i] picks the coefficient column for this point, so Smnr, Smnc and
                    // m_freqMap must all cover NAppPoints entries. Every mapped value must also be
                    // a valid column of OCX.
                    index = m_freqMap[i];
                    // A zero in OCX[TD] for this column gives a non-finite complex result, not an
                    // exception, because FloatComplex division is done in floating point.
                    retVal = (Smnr[i] - OCX[TE][index]) / OCX[TD][index];
                    Smnc[i] = retVal;
                }
            }
            else
            {
                for (int i = 0; i < NAppPoints; i++)
                {
                    index = m_freqMap[i];
                    retVal = Smnr[i] / OCX[TD][index];
                    Smnc[i] = retVal;
                }
            }
        }

        /// <summary>
        /// Corrects one transmission point with the same formula and row choice as the full-sweep
        /// overload. index addresses Smnr and Smnc directly, and the OCX column comes from
        /// m_freqMap[index].
        /// </summary>
        private void rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType myModel, int index)
        {
            int TD = 3;   //here we use the coefficient index for CxC
            int TE = 5;   //here we use the coefficient index for EST

            if (AC_MiddleTierPublic.MTEnum.CalType.cwTransmissionUnknownThru == myModel)
            {
                TD = 9;
                TE = EX12;
            }

            FloatComplex retVal;
            int MapIndex = m_freqMap[index];

            if (IncludeIsolation)
            {
                retVal = (Smnr[index] - OCX[TE][MapIndex]) / OCX[TD][MapIndex];
            }
            else
            {
                retVal = Smnr[index] / OCX[TD][MapIndex];
            }
            Smnc[index] = retVal;
        }

        /// <summary>
        /// Corrects the run of points from srtindex up to, but not including, srtindex + npoints.
        /// For example, srtindex 10 and npoints 5 touch points 10 through 14. When npoints is zero
        /// or negative the loop does nothing.
        /// </summary>
        private void rf_TransFreq_correction(AC_MiddleTierPublic.MTEnum.CalType myModel, int srtindex, int npoints)
        {
            int TD = 3;   //here we use the coefficient index for CxC
            int TE = 5;   //here we use the coefficient index for EST

            if (AC_MiddleTierPublic.MTEnum.CalType.cwTransmissionUnknownThru == myModel)
            {
                TD = 9;
                TE = EX12;
            }

            FloatComplex retVal;
            int index = 0;
            int endindex = srtindex + npoints;

            if (IncludeIsolation)
            {
                for (int i = srtindex; i < endindex; i++)
                {
                    index = m_freqMap[i];
                    retVal = (Smnr[i] - OCX[TE][index]) / OCX[TD][index];
                    Smnc[i] = retVal;
                }
            }
            else
            {
                for (int i = srtindex; i < endindex; i++)
                {
                    index = m_freqMap[i];
                    retVal = Smnr[i] / OCX[TD][index];
                    Smnc[i] = retVal;
                }
            }
        }

        /// <summary>
        /// Corrects reflection and transmission together for every point up to NAppPoints. It first
        /// computes r = (Snnr - OCX[ED1]) / OCX[ED2] and the shared denominator d = 1 + r *
        /// OCX[EP1S]. Snnc becomes r / d. Smnc becomes (Smnr, less OCX[TE] when isolation is on) /
        /// OCX[ES11] / d. For example, Snnr 0.6, ED1 0.1, ED2 0.5 and EP1S 0.25 give r = 1, d =
        /// 1.25 and Snnc = 0.8.
        /// </summary>
        private void rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType myModel) 
        {
            int ED1 = 0;
            int ED2 = 2;
            int EP1S = 1;
            int ES11 = 3;
            int TE = 5;
            
            // The TwoPortUnknownThrus model reads rows 6 to 9 and EX12 in place of rows 0 to 3 and
            // 5.
            if (AC_MiddleTierPublic.MTEnum.CalType.TwoPortUnknownThrus == myModel)
            {   
                ED1 = 6;
                ED2 = 8;
                EP1S = 7;
                ES11 = 9;
                TE = EX12;
            }

            FloatComplex retVal1, retVal2, retVal3, retVal4;

            int index = 0;

            if (IncludeIsolation)
            {
                for (int i = 0; i < NAppPoints; i++)
                {
                    index = m_freqMap[i];
                    retVal1 = (Snnr[i] - OCX[ED1][index]) / OCX[ED2][index];
                    retVal2 = 1.0f + retVal1 * OCX[EP1S][index];
                    retVal3 = retVal1 / retVal2;

                    // Continuing the example, Smnr 0.9, TE 0.1 and ES11 0.5 give 1.6. Dividing by
                    // d = 1.25 then gives Smnc = 1.28.
                    retVal4 = (Smnr[i] - OCX[TE][index]) / OCX[ES11][index];
                    // retVal1 is reused here to hold the transmission result. This is only sound
                    // because retVal3 already holds the reflection result that was built from the
                    // earlier retVal1.
                    retVal1 = retVal4 / retVal2;

                    Snnc[i] = retVal3;
                    Smnc[i] = retVal1;
                }
            }
            else
            {
                for (int i = 0; i < NAppPoints; i++)
                {
                    index = m_freqMap[i];
                    retVal1 = (Snnr[i] - OCX[ED1][index]) / OCX[ED2][index];
                    retVal2 = 1.0f + retVal1 * OCX[EP1S][index];
                    retVal3 = retVal1 / retVal2;

                    retVal4 = Smnr[i] / OCX[ES11][index];
                    retVal1 = retVal4 / retVal2;

                    Snnc[i] = retVal3;
                    Smnc[i] = retVal1;
                }

            }
        }

        /// <summary>
        /// Corrects one point with the same formulas as the full-sweep overload. The reflection
        /// part is computed first and does not depend on isolation, because only the transmission
        /// numerator changes with isolation.
        /// </summary>
        private void rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType myModel, int index)
        {
            int ED1 = 0;
            int ED2 = 2;
            int EP1S = 1;
            int ES11 = 3;
            int TE = 5;

            if (AC_MiddleTierPublic.MTEnum.CalType.TwoPortUnknownThrus == myModel)
            {
                ED1 = 6;
                ED2 = 8;
                EP1S = 7;
                ES11 = 9;
                TE = EX12;
            }

            FloatComplex retVal1, retVal2, retVal3, retVal4;

            int MapIndex = m_freqMap[index];

            retVal1 = (Snnr[index] - OCX[ED1][MapIndex]) / OCX[ED2][MapIndex];
            retVal2 = 1.0f + retVal1 * OCX[EP1S][MapIndex];
            retVal3 = retVal1 / retVal2;

            if (IncludeIsolation)
            {
                retVal4 = (Smnr[index] - OCX[TE][MapIndex]) / OCX[ES11][MapIndex];
            }
            else
            {
                retVal4 = (Smnr[index]) / OCX[ES11][MapIndex];
            }

            // The same denominator from the reflection step scales the transmission result, so
            // retVal2 must be computed before this line.
            retVal1 = retVal4 / retVal2;

            Snnc[index] = retVal3;
            Smnc[index] = retVal1;
        }

        /// <summary>
        /// Applies the combined reflection and transmission correction to the points from srtindex
        /// to srtindex + npoints - 1, using the same rows and formulas as the other overloads.
        /// </summary>
        private void rf_1P2P_correction(AC_MiddleTierPublic.MTEnum.CalType myModel, int srtindex, int npoints)
        {
            int ED1 = 0;
            int ED2 = 2;
            int EP1S = 1;
            int ES11 = 3;
            int TE = 5;

            if (AC_MiddleTierPublic.MTEnum.CalType.TwoPortUnknownThrus == myModel)
            {
                ED1 = 6;
                ED2 = 8;
                EP1S = 7;
                ES11 = 9;
                TE = EX12;
            }


            FloatComplex retVal1, retVal2, retVal3, retVal4;

            int index = 0;
            int endindex = srtindex + npoints;

            if (IncludeIsolation)
            {
                for (int i = srtindex; i < endindex; i++)
                {
                    index = m_freqMap[i];
                    retVal1 = (Snnr[i] - OCX[ED1][index]) / OCX[ED2][index];
                    retVal2 = 1.0f + retVal1 * OCX[EP1S][index];
                    retVal3 = retVal1 / retVal2;

                    retVal4 = (Smnr[i] - OCX[TE][index]) / OCX[ES11][index];
                    retVal1 = retVal4 / retVal2;

                    Snnc[i] = retVal3;
                    Smnc[i] = retVal1;
                }
            }
            else
            {
                for (int i = srtindex; i < endindex; i++)
                {
                    index = m_freqMap[i];
                    retVal1 = (Snnr[i] - OCX[ED1][index]) / OCX[ED2][index];
                    retVal2 = 1.0f + retVal1 * OCX[EP1S][index];
                    retVal3 = retVal1 / retVal2;

                    retVal4 = Smnr[i] / OCX[ES11][index];
                    retVal1 = retVal4 / retVal2;

                    Snnc[i] = retVal3;
                    Smnc[i] = retVal1;
                }

            }
        }


        /// <summary>
        /// Corrects reflection for every point on one port: Snnc = (Snnr - OCX[ED]) / (OCX[ET] +
        /// OCX[EPS] * (Snnr - OCX[ED])). For example, Snnr 0.5, ED 0.1, ET 0.8 and EPS 0.5 give 0.4
        /// / (0.8 + 0.2) = 0.4.
        /// </summary>
        private void rf_1P_correction(int port)
        {
            // These rows are used for port 1 and for any port number other than 2, 3 or 4.
            int ED = 0;
            int ET = 2;
            int EPS = 1;

            if (port == 2)
            {
                ED = 6;
                ET = 8;
                EPS = 7;
            }
            else if (port == 3)
            {
                ED = ED3;
                ET = 17;
                EPS = EP3S;
            }

            else if (port == 4)
            {
                ED = ED4;
                ET = ET44;
                EPS = EP4S;
            }

            FloatComplex retVal1, retVal2;

            int index = 0;

            for (int i = 0; i < NAppPoints; i++)
            {
                index = m_freqMap[i];

                // The difference is kept in retVal1 because it appears in both the numerator and
                // the denominator of the next line.
                retVal1 = Snnr[i] - OCX[ED][index];
                retVal2 = retVal1 / (OCX[ET][index] + OCX[EPS][index] * retVal1);

                Snnc[i] = retVal2;
            }

        }

        /// <summary>
        /// Corrects reflection at one point for one port, with the same row choice and formula as
        /// the full-sweep overload.
        /// </summary>
        private void rf_1P_correction(int port, int index)
        {
            int ED = 0;
            int ET = 2;
            int EPS = 1;

            if (port == 2)
            {
                ED = 6;
                ET = 8;
                EPS = 7;
            }
            else if (port == 3)
            {
                ED = ED3;
                ET = 17;
                EPS = EP3S;
            }

            else if (port == 4)
            {
                ED = ED4;
                ET = ET44;
                EPS = EP4S;
            }

            FloatComplex retVal1, retVal2;

            int MapIndex = m_freqMap[index];

            retVal1 = Snnr[index] - OCX[ED][MapIndex];
            retVal2 = retVal1 / (OCX[ET][MapIndex] + OCX[EPS][MapIndex] * retVal1);

            Snnc[index] = retVal2;
        }

        /// <summary>
        /// Corrects reflection on one port for the points from srtindex to srtindex + npoints - 1.
        /// The row choice and formula match the full-sweep overload.
        /// </summary>
        private void rf_1P_correction(int port, int srtindex, int npoints)
        {
            int ED = 0;
            int ET = 2;
            int EPS = 1;

            if (port == 2)
            {
                ED = 6;
                ET = 8;
                EPS = 7;
            }
            else if (port == 3)
            {
                ED = ED3;
                ET = 17;
                EPS = EP3S;
            }

            else if (port == 4)
            {
                ED = ED4;
                ET = ET44;
                EPS = EP4S;
            }

            FloatComplex retVal1, retVal2;

            int index = 0;
            int endindex = srtindex + npoints;

            for (int i = srtindex; i < endindex; i++)
            {
                index = m_freqMap[i];

                retVal1 = Snnr[i] - OCX[ED][index];
                retVal2 = retVal1 / (OCX[ET][index] + OCX[EPS][index] * retVal1);

                Snnc[i] = retVal2;
            }

        }

        /// <summary>
        /// Gives a reflection correction with no EPS term: Snnc = (Snnr - OCX[ET]) / OCX[ED]. The
        /// rows are the ones rf_1P_correction uses for subtraction and division on the same port.
        /// Here ET names the subtracted row and ED the divisor, the reverse of the names in that
        /// method. For example, port 1 with Snnr 0.5, OCX[0] 0.1 and OCX[2] 0.8 gives 0.5.
        /// </summary>
        private void rf_1P_ResponseCorrection(int port)
        {
            // Port 1 and any unlisted port subtract row 0 and divide by row 2.
            int ED = 2;
            int ET = 0;

            if (port == 2)
            {
                ED = 8;
                ET = 6;
            }
            else if (port == 3)
            {
                ET = ED3;
                ED = 17;
            }

            else if (port == 4)
            {
                ET = ED4;
                ED = ET44;
            }

            int index = 0;

            for (int i = 0; i < NAppPoints; i++)
            {
                index = m_freqMap[i];

                Snnc[i] = (Snnr[i] - OCX[ET][index]) / OCX[ED][index];
            }

        }

        /// <summary>
        /// Gives the response correction at one point, using the rows chosen for the port and the
        /// OCX column from m_freqMap[index].
        /// </summary>
        private void rf_1P_ResponseCorrection(int port, int index)
        {
            int ED = 2;
            int ET = 0;

            if (port == 2)
            {
                ED = 8;
                ET = 6;
            }
            else if (port == 3)
            {
                ET = ED3;
                ED = 17;
            }

            else if (port == 4)
            {
                ET = ED4;
                ED = ET44;
            }

            int MapIndex = m_freqMap[index];

            Snnc[index] = (Snnr[index] - OCX[ET][MapIndex]) / OCX[ED][MapIndex];
        }

        /// <summary>
        /// Gives the response correction for the points from srtindex to srtindex + npoints - 1. It
        /// does nothing when npoints is not positive.
        /// </summary>
        private void rf_1P_ResponseCorrection(int port, int srtindex, int npoints)
        {
            int ED = 2;
            int ET = 0;

            if (port == 2)
            {
                ED = 8;
                ET = 6;
            }
            else if (port == 3)
            {
                ET = ED3;
                ED = 17;
            }

            else if (port == 4)
            {
                ET = ED4;
                ED = ET44;
            }

            int index = 0;
            int endindex = srtindex + npoints;

            for (int i = srtindex; i < endindex; i++)
            {
                index = m_freqMap[i];

                Snnc[i] = (Snnr[i] - OCX[ET][index]) / OCX[ED][index];
            }

        }

        /// <summary>
        /// Copies the raw vector of the chosen S-parameter into its corrected vector over the given
        /// run of points, with no coefficients applied. A ResponseEnum value other than the four
        /// S-parameters leaves every vector untouched.
        /// </summary>
        private void rf_FactoryCorrection(AC_MiddleTierPublic.MTEnum.ResponseEnum sptype, int srtindex, int npoints)
        {
            // The end is exclusive. srtindex + npoints must not exceed the length of either
            // vector, or the indexer will fail partway through, after earlier points were already
            // written.
            int endindex = srtindex + npoints;

            switch (sptype)
            {
                case (AC_MiddleTierPublic.MTEnum.ResponseEnum.SParameter_S11):
                    for (int i = srtindex; i < endindex; i++)
                    {
                        S11c[i] = S11r[i];
                    }
                    break;
                case (AC_MiddleTierPublic.MTEnum.ResponseEnum.SParameter_S12):
                    for (int i = srtindex; i < endindex; i++)
                    {
                        S12c[i] = S12r[i];
                    }
                    break;
                case (AC_MiddleTierPublic.MTEnum.ResponseEnum.SParameter_S21):
                    for (int i = srtindex; i < endindex; i++)
                    {
                        S21c[i] = S21r[i];
                    }
                    break;
                case (AC_MiddleTierPublic.MTEnum.ResponseEnum.SParameter_S22):
                    for (int i = srtindex; i < endindex; i++)
                    {
                        S22c[i] = S22r[i];
                    }
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Performs the same raw-to-corrected copy as rf_FactoryCorrection, with the same range
        /// rules and the same handling of unlisted values.
        /// </summary>
        private void rf_FactoryCorrection_ResponseCal(AC_MiddleTierPublic.MTEnum.ResponseEnum sptype, int srtindex, int npoints)
        {
            int endindex = srtindex + npoints;

            switch (sptype)
            {
                case (AC_MiddleTierPublic.MTEnum.ResponseEnum.SParameter_S11):
                    for (int i = srtindex; i < endindex; i++)
                    {
                        S11c[i] = S11r[i];
                    }
                    break;
                case (AC_MiddleTierPublic.MTEnum.ResponseEnum.SParameter_S12):
                    for (int i = srtindex; i < endindex; i++)
                    {
                        S12c[i] = S12r[i];
                    }
                    break;
                case (AC_MiddleTierPublic.MTEnum.ResponseEnum.SParameter_S21):
                    for (int i = srtindex; i < endindex; i++)
                    {
                        S21c[i] = S21r[i];
                    }
                    break;
                case (AC_MiddleTierPublic.MTEnum.ResponseEnum.SParameter_S22):
                    for (int i = srtindex; i < endindex; i++)
                    {
                        S22c[i] = S22r[i];
                    }
                    break;
                default:
                    break;
            }

        }



        // Various Math Utility Functions
        protected DoubleComplex calculate_determinant2x2(DoubleComplex c11, DoubleComplex c12, DoubleComplex c21, DoubleComplex c22)
        {
            // Computes c11 * c22 - c21 * c12 in double precision. For example, the matrix [[1, 2],
            // [3, 4]] gives 4 - 6 = -2.
            DoubleComplex retVal;

            DoubleComplex x = c11 * c22;
            DoubleComplex y = c21 * c12;
            retVal = x - y;

            return retVal;
        }

        protected FloatComplex calculate_determinant2x2(FloatComplex c11, FloatComplex c12, FloatComplex c21, FloatComplex c22)
        {
            // Computes the single-precision version of the same 2x2 determinant, using the same
            // product order.
            FloatComplex retVal;

            FloatComplex x = c11 * c22;
            FloatComplex y = c21 * c12;
            retVal = x - y;

            return retVal;
        }

        #endregion 

        /*
         *  ***************************************************
         *  *** The following labeled section is all         ***
         *  *** data utility functions.                      ***
         *  ***************************************************
         */
        #region Data Set Utility Functions


        public void DataIn(String dataReference, DoubleComplexVector dataSet)
        {
            // Overwrites the first NPoints entries of a stored vector in place, narrowing each
            // double-precision point to float. The name is tried first as a key, then through
            // m_aliasTable. The stored entry must be a FloatComplexVector for the cast to succeed.
            // Both it and dataSet need at least NPoints entries.
            if (m_HashTable.ContainsKey(dataReference))
            {
                FloatComplexVector fDSet = (FloatComplexVector)(m_HashTable[dataReference]);

                for (int i = 0; i < NPoints; i++)
                {
                    // Narrowing to float drops precision. Values past the float range become
                    // infinity.
                    fDSet[i] = new FloatComplex(dataSet[i].Real, dataSet[i].Imag);
                }
            }
            else if (m_HashTable.ContainsKey(m_aliasTable[dataReference]))
            {
                FloatComplexVector fDSet = (FloatComplexVector)(m_HashTable[m_aliasTable[dataReference]]);

                for (int i = 0; i < NPoints; i++)
                {
                    fDSet[i] = new FloatComplex(dataSet[i].Real, dataSet[i].Imag);
                }
            }
            else
                throw new CalException("DataIn function does not know " + dataReference);
        }

        /*
         * This particular version is used to initialize anew data set that is of a
         * different size than was initially specified.  
         */
        private void NewDataIn(String dataReference, DoubleComplexVector dataSet)
        {
            // Replaces whatever was stored under the name with a new FloatComplexVector of exactly
            // dataSet.Length points. This is the way to store a vector whose size differs from
            // NPoints. Unlike DataIn, no alias lookup is done, so the literal name becomes the
            // key.
            if (m_HashTable.ContainsKey(dataReference))
            {
                // Removing before adding is needed because Add fails on a key that is already
                // present. The old vector is dropped from the table, but any reference a caller
                // got earlier from DataOut still points to it.
                m_HashTable.Remove(dataReference);
                FloatComplexVector fDSet = new FloatComplexVector(dataSet.Length);

                for (int i = 0; i < dataSet.Length; i++)
                {
                    fDSet[i] = new FloatComplex(dataSet[i].Real, dataSet[i].Imag);
                }

                m_HashTable.Add(dataReference, fDSet);
            }
            else
            {
                FloatComplexVector fDSet = new FloatComplexVector(dataSet.Length);

                for (int i = 0; i < dataSet.Length; i++)
                {
                    fDSet[i] = new FloatComplex(dataSet[i].Real, dataSet[i].Imag);
                }

                m_HashTable.Add(dataReference, fDSet);
            }


        }


        /*
         * This particular version is used to initialize anew data set that is of a
         * different size than was initially specified.  
         */
        private void NewDataIn(String dataReference, List<double> dataSet)
        {
            // Stores a fresh DoubleVector holding a copy of the list under the given name,
            // replacing any earlier entry. DataOutDV is the reader that casts to this type.
            int size = dataSet.Count;

            if (m_HashTable.ContainsKey(dataReference))
            {
                m_HashTable.Remove(dataReference);
                DoubleVector dblSet = new DoubleVector(size);

                for (int i = 0; i < size; i++)
                {
                    dblSet[i] = dataSet[i];
                }

                m_HashTable.Add(dataReference, dblSet);
            }
            else
            {
                DoubleVector dblSet = new DoubleVector(size);

                for (int i = 0; i < size; i++)
                {
                    dblSet[i] = dataSet[i];
                }

                m_HashTable.Add(dataReference, dblSet);
            }


        }




        /*
         * This particular version is used to initialize anew data set that is of a
         * different size than was initially specified.  
         */
        private void NewDataIn(String dataReference, ref double[] dataSet)
        {
            // Stores a fresh double array copied element by element, so later changes to the
            // caller's array do not reach the stored copy. DataOutDBL is the reader that casts to
            // this type. The ref parameter is only read.
            if (m_HashTable.ContainsKey(dataReference))
            {
                m_HashTable.Remove(dataReference);
                double[] dSet = new double[dataSet.Length];

                for (int i = 0; i < dataSet.Length; i++)
                {
                    dSet[i] = dataSet[i];
                }

                m_HashTable.Add(dataReference, dSet);
            }
            else
            {
                double[] dSet = new double[dataSet.Length];

                for (int i = 0; i < dataSet.Length; i++)
                {
                    dSet[i] = dataSet[i];
                }

                m_HashTable.Add(dataReference, dSet);
            }

        }


        /*
         * This particular version is used to initialize anew data set that is of a
         * different size than was initially specified.  
         */
        private void NewDataIn(String dataReference, ref DoubleVector dataSet)
        {
            // Stores a fresh DoubleVector copied element by element from the caller's vector,
            // replacing any earlier entry. The ref parameter is not reassigned.
            if (m_HashTable.ContainsKey(dataReference))
            {
                m_HashTable.Remove(dataReference);
                DoubleVector dSet = new DoubleVector(dataSet.Length);

                for (int i = 0; i < dataSet.Length; i++)
                {
                    dSet[i] = dataSet[i];
                }

                m_HashTable.Add(dataReference, dSet);
            }
            else
            {
                DoubleVector dSet = new DoubleVector(dataSet.Length);

                for (int i = 0; i < dataSet.Length; i++)
                {
                    dSet[i] = dataSet[i];
                }

                m_HashTable.Add(dataReference, dSet);
            }

        }




        /*
        * This particular version is used to initialize a data set that is a subset
        * of the size that was specified in the initialization
        */

        public void DataIn(String dataReference, DoubleComplexVector dataSet, int startIndex)
        {
            // Works like DataIn but reads dataSet from startIndex onward, filling stored points 0
            // to NPoints - 1. For example, startIndex 100 and NPoints 201 read source points 100
            // to 300, so dataSet needs at least startIndex + NPoints entries.
            if (m_HashTable.ContainsKey(dataReference))
            {
                FloatComplexVector fDSet = (FloatComplexVector)(m_HashTable[dataReference]);

                for (int i = 0; i < NPoints; i++)
                {
                    fDSet[i] = new FloatComplex(dataSet[i + startIndex].Real, dataSet[i + startIndex].Imag);
                }
            }
            else if (m_HashTable.ContainsKey(m_aliasTable[dataReference]))
            {
                FloatComplexVector fDSet = (FloatComplexVector)(m_HashTable[m_aliasTable[dataReference]]);

                for (int i = 0; i < NPoints; i++)
                {
                    fDSet[i] = new FloatComplex(dataSet[i + startIndex].Real, dataSet[i + startIndex].Imag);
                }
            }
            else
                throw new CalException("DataIn function does not know " + dataReference);
        }

        /*
         * This function is provided to take a data in a single point as a DoubleComplex
         * and store that point of the data set as a float complex into the data set.
         */
        public void DataPointIn(string dataReference, int index, DoubleComplex xData)
        {
            // Writes a single point, narrowed to float, into the stored FloatComplexVector. Only
            // the exact key is accepted: there is no alias fallback here, unlike DataIn and
            // DataOut.
            if (m_HashTable.ContainsKey(dataReference))
            {
                FloatComplexVector fDSet = (FloatComplexVector)(m_HashTable[dataReference]);
                fDSet[index] = new FloatComplex(xData.Real, xData.Imag);
            }
            else
                throw new CalException("DataIn function does not know " + dataReference);

        }

        /*
         * This function is provided to take a single input and entering it into a data storage
         * structure.  The data is stored as a double 
         */
        public void DataParamIn(string dataReference, double xData)
        {
            // Updates a scalar in m_CustomHashTable, but only for a name that is already present.
            // Unknown names throw instead of being added, so the set of allowed parameters is
            // fixed by whatever filled that table.
            if (m_CustomHashTable.ContainsKey(dataReference))
            {
                m_CustomHashTable[dataReference] = xData;
            }
            else
                throw new CalException("DataParamIn function does not know " + dataReference);
        }

        /*
         * This function is provided to get access to the data in a FloatComlex form
         */
        public FloatComplexVector DataOut(String dataReference)
        {
            // Returns the stored FloatComplexVector itself, not a copy, so writing through it
            // changes the stored data. The exact key is tried before the alias.
            if (m_HashTable.ContainsKey(dataReference))
                return (FloatComplexVector)(m_HashTable[dataReference]);
            else if (m_HashTable.ContainsKey(m_aliasTable[dataReference]))
                return (FloatComplexVector)(m_HashTable[m_aliasTable[dataReference]]);
            else
                throw new CalException("DataOut function does not know " + dataReference);
        }

        /*
         * This function is provided to get access to the data in a DoubleComlex form
         */
        public DoubleComplexVector DataOutDCV(String dataReference)
        {
            // Returns the entry under the name or its alias cast to DoubleComplexVector. The cast
            // fails if the entry was stored as a FloatComplexVector, as DataIn and the complex
            // NewDataIn store it.
            if (m_HashTable.ContainsKey(dataReference))
                return (DoubleComplexVector)(m_HashTable[dataReference]);
            else if (m_HashTable.ContainsKey(m_aliasTable[dataReference]))
                return (DoubleComplexVector)(m_HashTable[m_aliasTable[dataReference]]);
            else
                throw new CalException("DataOut function does not know " + dataReference);
        }

        /*
         * This function is provided to get access to the data in a double form
         */
        public double[] DataOutDBL(String dataReference)
        {
            // Returns the stored double array by reference. It matches entries written by the
            // double-array NewDataIn, and the cast fails for any other stored type.
            if (m_HashTable.ContainsKey(dataReference))
                return (double[])(m_HashTable[dataReference]);
            else if (m_HashTable.ContainsKey(m_aliasTable[dataReference]))
                return (double[])(m_HashTable[m_aliasTable[dataReference]]);
            else
                throw new CalException("DataOut function does not know " + dataReference);
        }

        /*
         * This function is provided to get access to the data in a DoubleVector form
         */
        public DoubleVector DataOutDV(String dataReference)
        {
            // Returns the stored DoubleVector by reference. It matches entries written by the List
            // or DoubleVector overloads of NewDataIn.
            if (m_HashTable.ContainsKey(dataReference))
                return (DoubleVector)(m_HashTable[dataReference]);
            else if (m_HashTable.ContainsKey(m_aliasTable[dataReference]))
                return (DoubleVector)(m_HashTable[m_aliasTable[dataReference]]);
            else
                throw new CalException("DataOut function does not know " + dataReference);
        }

        #endregion

    }
}
