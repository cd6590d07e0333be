/*
 * Adapter and extrapolation arithmetic for the calibration. Each get… method reads per-point
 * complex coefficients from two IRFCalCoefficientCollection objects, keyed by error-term indexes,
 * and combines them into one FloatComplex; if any read throws, it returns zero. The _quad variants
 * key on index fields such as EDi, ETii, EPiS and EPjS instead of fixed MTEnum.ErrorTerms values,
 * and the NE variants take a separate point index for each collection. The S22 and ET functions
 * are given s11, s21 or s21s12 as inputs rather than reading them. setupData rebuilds the shared
 * m_HashTable with the OC error-term vectors and the alias table, and the sliding-load setups add
 * further named vectors to that same table.
 */
using System.Collections.Generic;
using System;

using AC_MiddleTierPublic;
using CenterSpace.NMath.Core;


namespace Rendalor.Calibration
{
    public partial class BaseCal
    {

        #region "********** GeT21, GeT12 Calc with errors EDi and EDj included     ********** "
        /// <summary>
        /// Transmission term for the ETji slot. It scales B's ETji by a source/load mismatch factor
        /// built from s11, s22 and s2112, then divides by s21. The source-side term EPiS is read
        /// from both collections, while the load-side term EPjL comes only from B. Several locals
        /// read from A are not used in the result.
        /// </summary>
        private FloatComplex getET21_quad(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s2112, FloatComplex s21, FloatComplex s11, FloatComplex s22, int i)
        {
            try
            {
                FloatComplex an_Eti = A[ETji].DataValue[i];
                FloatComplex an_oMti = B[ETji].DataValue[i];
                FloatComplex an_etji = A[EPjL].DataValue[i];
                FloatComplex an_oMTji = B[EPjL].DataValue[i];
                FloatComplex an_EPi_L = A[EPiL].DataValue[i];
                FloatComplex an_E_EDJ = A[EPiS].DataValue[i];
                FloatComplex an_EPiS = B[EPiS].DataValue[i];
                FloatComplex an_out2;
                FloatComplex an_out1;
                FloatComplex an_et21;
                // Expands to 1 - s11·a - s22·b + a·b·(s11·s22 - s2112), with a = A's EPiS and b =
                // B's EPjL. With s11 = s22 = 0 this reduces to 1 - s2112·a·b.
                an_out2 = (1 - s11 * an_E_EDJ) * (1 - s22 * an_oMTji) - s2112 * an_E_EDJ * an_oMTji;
                // Divides B's ETji by 1 - (B's EPiS)(B's EPjL), so both match terms in this
                // denominator come from B.
                an_out1 = an_oMti / (1 - an_EPiS * an_oMTji);
                // s21 is the divisor, so the caller must supply a nonzero s21 for a finite result.
                an_et21 = an_out1 * an_out2 / s21;
                return an_et21;
            }
            catch
            {
                // Any exception while reading the collections, such as a missing key or an i past
                // the end of DataValue, makes the result zero rather than propagating.
                return 0;
            }
        }

        /// <summary>
        /// Port-swapped counterpart of getET21_quad for the ETij slot. Here the source-side term
        /// EPjS is read from B, and the load-side EPiL is read from A for the mismatch factor but
        /// from B for the denominator.
        /// </summary>
        private FloatComplex getET12_quad(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s2112, FloatComplex s21, FloatComplex s11, FloatComplex s22, int i)
        {
            try
            {
                FloatComplex an_etij = A[ETij].DataValue[i];
                FloatComplex an_etji = A[EPjL].DataValue[i];
                FloatComplex an_EPiL = A[EPiL].DataValue[i];
                FloatComplex an_EPj_s = A[EPjS].DataValue[i];
                FloatComplex an_EPjs;
                FloatComplex an_oMTij = B[ETij].DataValue[i];
                FloatComplex an_oMtji = B[EPiL].DataValue[i];
                an_EPjs = B[EPjS].DataValue[i];


                FloatComplex an_out2;
                FloatComplex an_out1;
                FloatComplex an_et12;

                // Takes the same form as in getET21_quad, with s22 paired with B's EPjS and s11
                // paired with A's EPiL.
                an_out2 = (1 - s22 * an_EPjs) * (1 - s11 * an_EPiL) - s2112 * an_EPjs * an_EPiL;
                // The denominator uses only B's values: 1 - (B's EPjS)(B's EPiL).
                an_out1 = an_oMTij / (1 - an_EPjs * an_oMtji);
                an_et12 = an_out1 * an_out2 / s21;
                return an_et12;
            }
            catch { return 0; }
            
        }
        #endregion

        #region "********** S11 Adapter for OSNSx4  00, 22  GS11, S22   **********"
        /// <summary>
        /// Note the parameter order: B comes first. The result is Δ / (ET + EP·Δ), where Δ = A.ED1
        /// - B.ED1 and ET and EP are B's ET11 and EP1S, all at point i.
        /// </summary>
        private FloatComplex getS11Adapter(IRFCalCoefficientCollection B, IRFCalCoefficientCollection A, int i)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_ED = A[MTEnum.ErrorTerms.ED1].DataValue[i];
                FloatComplex an_Msm1 = B[MTEnum.ErrorTerms.ED1].DataValue[i];
                FloatComplex an_ETs = B[MTEnum.ErrorTerms.ET11].DataValue[i];
                FloatComplex an_EPS = B[MTEnum.ErrorTerms.EP1S].DataValue[i];
                // This denominator equals B.ET11 + B.EP1S·Δ. Example: A.ED1 = 0.3, B.ED1 = 0.1,
                // B.ET11 = 1, B.EP1S = 0.5 gives Δ = 0.2, denominator 1.1, and a result of about
                // 0.1818.
                an_out1 = (an_ED - an_Msm1) / (an_ETs - an_Msm1 * an_EPS + an_ED * an_EPS);
                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }
        //Resp Corr S11
        private FloatComplex getS11Adapter_quad(IRFCalCoefficientCollection B, IRFCalCoefficientCollection A, int i)
        {
            FloatComplex an_out1 = 0;
            try
            {
                // Quad form of getS11Adapter, using the EDi, ETii and EPiS slots in place of ED1,
                // ET11 and EP1S. The argument order is the same, with B first.
                FloatComplex an_ED = A[EDi].DataValue[i];
                FloatComplex an_Msm1 = B[EDi].DataValue[i];
                FloatComplex an_ETs = B[ETii].DataValue[i];
                FloatComplex an_EPS = B[EPiS].DataValue[i];
                an_out1 = (an_ED - an_Msm1) / (an_ETs - an_Msm1 * an_EPS + an_ED * an_EPS);
                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }
        /// <summary>
        /// The roles are swapped relative to getS11Adapter_quad. Δ = B.EDi - A.EDi, and ETii and
        /// EPiS come from A. The result matches getS11_1NE_quad(A, B, i, i).
        /// </summary>
        private FloatComplex getS11TypeB_quad(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, int i)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_Msm1 = A[EDi].DataValue[i];
                FloatComplex an_ED = B[EDi].DataValue[i];
                FloatComplex an_ETs = A[ETii].DataValue[i];
                FloatComplex an_EPS = A[EPiS].DataValue[i];
                // The denominator equals A.ETii + A.EPiS·Δ. A zero value here leads the
                // FloatComplex division to its own non-finite result rather than to the catch.
                an_out1 = (an_ED - an_Msm1) / (an_ETs - an_Msm1 * an_EPS + an_ED * an_EPS);
                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }
        #endregion

        #region "********** S21_S12 Adapter for OSNSx4  02, 10  GS21_S12 - Typ A, Old Node  **********"
        /// <summary>
        /// Parameters run B first. The result is (A.ET11 / B.ET11)·(1 - B.EP1S·s11)², where s11 is
        /// the adapter reflection passed in by the caller.
        /// </summary>
        private FloatComplex getS21_12Adapter(IRFCalCoefficientCollection B, IRFCalCoefficientCollection A, FloatComplex s11, int i)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_ET = A[MTEnum.ErrorTerms.ET11].DataValue[i];
                FloatComplex an_Msm = B[MTEnum.ErrorTerms.ET11].DataValue[i];
                FloatComplex an_ES11 = B[MTEnum.ErrorTerms.EP1S].DataValue[i];
                // Example: A.ET11 / B.ET11 = 0.5, B.EP1S = 0.2 and s11 = 0.5 give (1 - 0.1)² =
                // 0.81, so the result is 0.405.
                an_out1 = (an_ET / an_Msm) * ((1 - an_ES11 * s11) * (1 - an_ES11 * s11));
                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }
        // Resp Corr S21-12
        private FloatComplex getS21_12Adapter_quad(IRFCalCoefficientCollection B, IRFCalCoefficientCollection A, FloatComplex s11, int i)
        {
            FloatComplex an_out1 = 0;
            try
            {
                // Quad form of getS21_12Adapter on the ETii and EPiS slots. The tracking ratio is
                // A over B, and the squared mismatch term uses B's EPiS.
                FloatComplex an_ET = A[ETii].DataValue[i];
                FloatComplex an_Msm = B[ETii].DataValue[i];
                FloatComplex an_EPiS = B[EPiS].DataValue[i];
                an_out1 = (an_ET / an_Msm) * ((1 - an_EPiS * s11) * (1 - an_EPiS * s11));
                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }
        //  B/A
        private FloatComplex getS21_12TypeB_quad(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s11, int i)
        {
            // The tracking ratio is inverted relative to getS21_12Adapter_quad: B.ETii / A.ETii.
            // The mismatch term here uses A's EPiS, so this equals getS21_12_1NE_quad(A, B, s11,
            // i, i).
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_ET = A[ETii].DataValue[i];
                FloatComplex an_Msm = B[ETii].DataValue[i];
                FloatComplex an_EPiS = A[EPiS].DataValue[i];
                an_out1 = (an_Msm / an_ET) * ((1 - an_EPiS * s11) * (1 - an_EPiS * s11));
                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }
        #endregion

        #region "********** S22 Adapter for OSNSx4  11, 33  GS22  **********"
        /// <summary>
        /// Parameters run B first. Δ = B.ED2 - A.ED2, and ET22 and EP2S come from A. This is the
        /// same value getS11_2NE(A, B, i, i) computes, with the collection arguments reversed.
        /// </summary>
        private FloatComplex getS22Adapter(IRFCalCoefficientCollection B, IRFCalCoefficientCollection A, int i)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_ED = A[MTEnum.ErrorTerms.ED2].DataValue[i];
                FloatComplex an_Msm2 = B[MTEnum.ErrorTerms.ED2].DataValue[i];
                FloatComplex an_ETs = A[MTEnum.ErrorTerms.ET22].DataValue[i];
                FloatComplex an_EPS = A[MTEnum.ErrorTerms.EP2S].DataValue[i];
                // Rearranged, the denominator is A.ET22 + A.EP2S·Δ. This is the same Δ / (ET +
                // EP·Δ) form used by the S11 functions, with the sign of Δ taken as B minus A.
                an_out1 = (an_Msm2 - an_ED) / (an_ETs - an_ED * an_EPS + an_Msm2 * an_EPS);
                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }
        // Correct Response Cal
        private FloatComplex getS22Adapter_quad(IRFCalCoefficientCollection B, IRFCalCoefficientCollection A, int i)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_ED = A[EDj].DataValue[i];
                FloatComplex an_Msm2 = B[EDj].DataValue[i];
                FloatComplex an_ETs = A[ETjj].DataValue[i];
                FloatComplex an_EPS = A[EPjS].DataValue[i];
                // Quad form of getS22Adapter, using the EDj, ETjj and EPjS slots, with tracking
                // and match read from A.
                an_out1 = (an_Msm2 - an_ED) / (an_ETs - an_ED * an_EPS + an_Msm2 * an_EPS);
                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }

        // OSN2OS
        private FloatComplex getS22TypeB_quad(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s11, FloatComplex s21s12, int i)
        {
            // Result is B.EPiS - s21s12·e / (1 - s11·e), with e = A.EPiS. Multiplying it out gives
            // the same value as getS22_1NE_quad(A, B, s11, s21s12, i, i).
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_ED = B[EPiS].DataValue[i];
                FloatComplex an_Msm2 = A[EPiS].DataValue[i];
                // With s11 = 0 and s21s12 = 0 the result is just B's EPiS. Any nonzero s21s12
                // pulls it away from that value by e·s21s12 / (1 - s11·e).
                an_out1 = (an_ED - an_Msm2 * (s11 * an_ED + s21s12)) / (1 - s11 * an_Msm2);
                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }
        #endregion

        #region NE Adapters
        #region "********** 1-Port S11 Adapter for OSNSx4  00, 22  GS11, S22   **********"
        /// <summary>
        /// NE form with separate point indexes. The measured ED1 and the ET11 and EP1S terms are
        /// read from A at ia, and ED1 is read from B at ib. This lets the two collections use
        /// different frequency grids.
        /// </summary>
        private FloatComplex getS11_1NE(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, int ia, int ib)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_Msma = A[MTEnum.ErrorTerms.ED1].DataValue[ia];
                FloatComplex an_EDb = B[MTEnum.ErrorTerms.ED1].DataValue[ib];
                FloatComplex an_ETsa = A[MTEnum.ErrorTerms.ET11].DataValue[ia];
                FloatComplex an_EPSa = A[MTEnum.ErrorTerms.EP1S].DataValue[ia];
                FloatComplex an_deltemp = an_EDb - an_Msma;
                // Example: B.ED1[ib] - A.ED1[ia] = 0.2, A.EP1S = 0.5, A.ET11 = 1 gives 0.2 / 1.1 ≈
                // 0.1818.
                an_out1 = (an_deltemp) / (an_EPSa * an_deltemp + an_ETsa);

                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }
        //NE
        private FloatComplex getS11_2NE(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, int ia, int ib)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_Msma = A[MTEnum.ErrorTerms.ED2].DataValue[ia];
                FloatComplex an_EDb = B[MTEnum.ErrorTerms.ED2].DataValue[ib];
                FloatComplex an_EPSa = A[MTEnum.ErrorTerms.EP2S].DataValue[ia];
                FloatComplex an_ETsa = A[MTEnum.ErrorTerms.ET22].DataValue[ia];
                // Port-2 version of getS11_1NE on the ED2, EP2S and ET22 slots. ia indexes A and
                // ib indexes B.
                FloatComplex an_deltemp = an_EDb - an_Msma;
                an_out1 = an_deltemp / (an_EPSa * an_deltemp + an_ETsa);

                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }
        //STD is valid, DUT is Cal Std
        private FloatComplex getS11_1NE_quad(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, int ia, int ib)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_Msma = A[EDi].DataValue[ia];
                FloatComplex an_EDb = B[EDi].DataValue[ib];
                FloatComplex an_ETsa = A[ETii].DataValue[ia];
                FloatComplex an_EPSa = A[EPiS].DataValue[ia];
                // Same arithmetic as getS11_1NE on the EDi, ETii and EPiS slots. Only B's EDi is
                // read at ib; every other term comes from A at ia.
                FloatComplex an_deltemp = an_EDb - an_Msma;
                an_out1 = (an_deltemp) / (an_EPSa * an_deltemp + an_ETsa);

                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }
        //DUT is valid, Cal Std is STD
        private FloatComplex getS11_2NE_quad(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, int ia, int ib)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_Msma = A[EDj].DataValue[ia];
                FloatComplex an_EDb = B[EDj].DataValue[ib];
                FloatComplex an_EPSa = A[EPjS].DataValue[ia];
                FloatComplex an_ETsa = A[ETjj].DataValue[ia];
                // Quad port-j form on the EDj, EPjS and ETjj slots, again with B's term read only
                // for the directivity difference.
                FloatComplex an_deltemp = an_EDb - an_Msma;
                an_out1 = an_deltemp / (an_EPSa * an_deltemp + an_ETsa);

                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }
        #endregion

        #region "********** 1-Port S21_S12 Adapter for OSNSx4  02, 10  GS21_S12 - Typ A, Old Node  **********"
        /// <summary>
        /// Result is (B.ET11[ib] / A.ET11[ia])·(1 - A.EP1S[ia]·s11)². The ratio runs B over A, the
        /// reverse of getS21_12Adapter.
        /// </summary>
        private FloatComplex getS21_12_1NE(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s11, int ia, int ib)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_ETa = A[MTEnum.ErrorTerms.ET11].DataValue[ia];
                FloatComplex an_ETb = B[MTEnum.ErrorTerms.ET11].DataValue[ib];
                FloatComplex an_ES11a = A[MTEnum.ErrorTerms.EP1S].DataValue[ia];
                {
                    // The inner braces only scope the statement; the value is returned straight
                    // away.
                    an_out1 = (an_ETb / an_ETa) * ((1 - an_ES11a * s11) * (1 - an_ES11a * s11));
                    return an_out1;
                }
            }
            catch
            {
                return an_out1;
            }
        }
        /// <summary>
        /// Quad form of getS21_12_1NE on the ETii and EPiS slots.
        /// </summary>
        private FloatComplex getS21_12_1NE_quad(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s11, int ia, int ib)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_ETa = A[ETii].DataValue[ia];
                FloatComplex an_ETb = B[ETii].DataValue[ib];
                FloatComplex an_EPiS1a = A[EPiS].DataValue[ia];
                an_out1 = (an_ETb / an_ETa) * ((1 - an_EPiS1a * s11) * (1 - an_EPiS1a * s11));
                return an_out1;
            }
            catch
            {
                return an_out1;
            }
        }

        //NE1 
        private FloatComplex getS21_12_2NE(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s11, int ia, int ib)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_ETa = A[MTEnum.ErrorTerms.ET22].DataValue[ia];
                FloatComplex an_ETb = B[MTEnum.ErrorTerms.ET22].DataValue[ib];
                FloatComplex an_ES22a = A[MTEnum.ErrorTerms.EP2S].DataValue[ia];
                {
                    // Port-2 counterpart using ET22 and EP2S. The s11 argument here multiplies the
                    // port-2 match term.
                    an_out1 = (an_ETb / an_ETa) * ((1 - an_ES22a * s11) * (1 - an_ES22a * s11));
                    return an_out1;
                }
            }
            catch
            {
                return an_out1;
            }
        }
        /// <summary>
        /// Quad port-j form on the ETjj and EPjS slots.
        /// </summary>
        private FloatComplex getS21_12_2NE_quad(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s11, int ia, int ib)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_ETa = A[ETjj].DataValue[ia];
                FloatComplex an_ETb = B[ETjj].DataValue[ib];
                FloatComplex an_EPjSa = A[EPjS].DataValue[ia];
                {
                    an_out1 = (an_ETb / an_ETa) * ((1 - an_EPjSa * s11) * (1 - an_EPjSa * s11));
                    return an_out1;
                }
            }
            catch
            {
                return an_out1;
            }
        }
        #endregion

        #region "********** 1-Port S22 Adapter for OSNSx4  11, 33  GS22  **********"
        /// <summary>
        /// Result is B.EP1S[ib] - s21s12·e / (1 - e·s11), with e = A.EP1S[ia]. Division binds
        /// before subtraction, so only the s21s12 term is scaled.
        /// </summary>
        private FloatComplex getS22_1NE(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s11, FloatComplex s21s12, int ia, int ib)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_ETa = A[MTEnum.ErrorTerms.EP1S].DataValue[ia];
                FloatComplex an_ETb = B[MTEnum.ErrorTerms.EP1S].DataValue[ib];
                {
                    // Example: e = 0.2, s11 = 0.5, s21s12 = 0.4 and B's term 0.3 give 0.3 - 0.08 /
                    // 0.9 ≈ 0.2111.
                    an_out1 = an_ETb - s21s12 * an_ETa / (1 - an_ETa * s11);
                    return an_out1;
                }
            }
            catch
            {
                return an_out1;
            }
        }
        //Resp Correct
        private FloatComplex getS22_1NE_quad(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s11, FloatComplex s21s12, int ia, int ib)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_ETa = A[EPiS].DataValue[ia];
                FloatComplex an_ETb = B[EPiS].DataValue[ib];
                {
                    // Same expression as getS22_1NE on the EPiS slot.
                    an_out1 = an_ETb - s21s12 * an_ETa / (1 - an_ETa * s11);
                    return an_out1;
                }
            }
            catch
            {
                return an_out1;
            }
        }
        //Old node extrapolation
        private FloatComplex getS22_2NE(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s11, FloatComplex s21s12, int ia, int ib)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_EPS_DUT = A[MTEnum.ErrorTerms.EP2S].DataValue[ia];
                FloatComplex an_SP_Std = B[MTEnum.ErrorTerms.EP2S].DataValue[ib];
                {
                    // Port-2 form on EP2S. The DUT term comes from A at ia and the standard's term
                    // from B at ib.
                    an_out1 = an_SP_Std - s21s12 * an_EPS_DUT / (1 - an_EPS_DUT * s11);
                    return an_out1;
                }
            }
            catch
            {
                return an_out1;
            }
        }
        //New node extrapoltion
        private FloatComplex getS22_2NE_quad(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s11, FloatComplex s21s12, int ia, int ib)
        {
            FloatComplex an_out1 = 0;
            try
            {
                FloatComplex an_EPS_DUT = A[EPjS].DataValue[ia];
                FloatComplex an_SP_Std = B[EPjS].DataValue[ib];
                {
                    // Quad form on EPjS, otherwise identical to getS22_2NE.
                    an_out1 = an_SP_Std - s21s12 * an_EPS_DUT / (1 - an_EPS_DUT * s11);
                    return an_out1;
                }
            }
            catch
            {
                return an_out1;
            }
        }
        #endregion
        #endregion






        #region "********** Other Shared Functions for AutoCal **********"



        /// <summary>
        /// Builds a FloatComplex from the phase delay of a given length at one frequency, scaled by
        /// Light_Speed.
        /// </summary>
        private FloatComplex PhaseOut(double length, double freq)
        {
            // Despite its name, DtoR holds the angular frequency 2π·freq.
            double DtoR = 2 * System.Math.PI * freq;
            // Radians per unit length. A length equal to Light_Speed / freq gives an angle of -2π.
            double elec = DtoR / Light_Speed;
            double angle2 = -elec * length;
            FloatComplex LengthRef = new FloatComplex(0.0, angle2);
            // exp(j·angle) yields a unit-magnitude phasor. The negative sign on the angle makes it
            // a delay.
            LengthRef = NMathFunctions.Exp(LengthRef);
            LengthRef.Real = -1;
            return LengthRef;
        }

        /// <summary>
        /// Lays out the sliding-load position vectors for two ports and registers them as L1S1,
        /// L1S2, … and L2S1, L2S2, … in m_HashTable. Only setupData clears that table; this method
        /// does not remove keys it added before.
        /// </summary>
        protected void setupSlidingLoad()
        {
            // Total element count requested for the sliding-load storage: one NPoints block per
            // port per position.
            int kOwning = NPoints * NPorts * m_SlidingLoadPositions;
            setupSpace(out m_SlidingLoadData,kOwning);
            setupPointers(out L1S, m_SlidingLoadPositions);
            setupPointers(out L2S, m_SlidingLoadPositions);

            for (int n = 0; n < m_SlidingLoadPositions; n++)
            {
                // Range bounds are inclusive. Block n spans n·NPoints to (n+1)·NPoints - 1; for
                // example, NPoints = 101 and n = 2 gives 202..302.
                L1S[n] = m_SlidingLoadData[new Range(n * NPoints, (n + 1) * NPoints - 1)]; ;
                m_HashTable.Add(("L1S" + (n + 1).ToString()), L1S[n]);

                // Port-2 blocks start at a fixed offset of six blocks. With NPoints = 101 and n =
                // 2, that is 808..908.
                L2S[n] = m_SlidingLoadData[new Range((6+n) * NPoints, (7 + n) * NPoints - 1)]; 
                m_HashTable.Add(("L2S" + (n + 1).ToString()), L2S[n]);

                // Position names are added only when the base standard name is already listed. The
                // inner Contains check keeps the names unique across repeated calls.
                if (StandardsKeynames.Contains("L1"))
                {
                    if (!StandardsKeynames.Contains(("L1S" + (n + 1).ToString())))
                    {
                        StandardsKeynames.Add(("L1S" + (n + 1).ToString()));
                    }
                }
                if (StandardsKeynames.Contains("L2"))
                {
                    if (!StandardsKeynames.Contains(("L2S" + (n + 1).ToString())))
                    {
                        StandardsKeynames.Add(("L2S" + (n + 1).ToString()));
                    }
                }


            }
        }

        /// <summary>
        /// Four-port version of setupSlidingLoad. L1S through L4S use blocks n, 6+n, 12+n and 18+n
        /// of the same storage.
        /// </summary>
        protected void setupSlidingLoad4()
        {
            int kOwning = NPoints * NPorts * m_SlidingLoadPositions;
            setupSpace(out m_SlidingLoadData, kOwning);
            setupPointers(out L1S, m_SlidingLoadPositions);
            setupPointers(out L2S, m_SlidingLoadPositions);
            setupPointers(out L3S, m_SlidingLoadPositions);
            setupPointers(out L4S, m_SlidingLoadPositions);

            for (int n = 0; n < m_SlidingLoadPositions; n++)
            {
                L1S[n] = m_SlidingLoadData[new Range(n * NPoints, (n + 1) * NPoints - 1)];
                m_HashTable.Add(("L1S" + (n + 1).ToString()), L1S[n]);

                L2S[n] = m_SlidingLoadData[new Range((6 + n) * NPoints, (7 + n) * NPoints - 1)];
                m_HashTable.Add("L2S" + (n + 1).ToString(), L2S[n]);

                // Port-3 blocks start 12 blocks in. For n = 0 with NPoints = 101, that is
                // 1212..1312.
                L3S[n] = m_SlidingLoadData[new Range((12 + n) * NPoints, (13 + n) * NPoints - 1)];
                m_HashTable.Add(("L3S" + (n + 1).ToString()), L3S[n]);

                // Port-4 blocks start 18 blocks in. For n = 0 with NPoints = 101, that is
                // 1818..1918.
                L4S[n] = m_SlidingLoadData[new Range((18 + n) * NPoints, (19 + n) * NPoints - 1)];
                m_HashTable.Add(("L4S" + (n + 1).ToString()), L4S[n]);

                // Same rule as the two-port setup: an LkS name is added only when the base Lk name
                // is listed, and only once.
                if (StandardsKeynames.Contains("L1"))
                {
                    if (!StandardsKeynames.Contains(("L1S" + (n + 1).ToString())))
                    {
                        StandardsKeynames.Add(("L1S" + (n + 1).ToString()));
                    }
                }
                if (StandardsKeynames.Contains("L2"))
                {
                    if (!StandardsKeynames.Contains(("L2S" + (n + 1).ToString())))
                    {
                        StandardsKeynames.Add(("L2S" + (n + 1).ToString()));
                    }
                }
                if (StandardsKeynames.Contains("L3"))
                {
                    if (!StandardsKeynames.Contains(("L3S" + (n + 1).ToString())))
                    {
                        StandardsKeynames.Add(("L3S" + (n + 1).ToString()));
                    }
                }
                if (StandardsKeynames.Contains("L4"))
                {
                    if (!StandardsKeynames.Contains(("L4S" + (n + 1).ToString())))
                    {
                        StandardsKeynames.Add(("L4S" + (n + 1).ToString()));
                    }
                }

            }
        }

        /// <summary>
        /// Resets and rebuilds the per-calibration tables: it clears both hash tables, runs
        /// initPairAssignments, then allocates the error-term storage. After that it sets the
        /// transmission terms to one, fills the alias map and builds an identity frequency map.
        /// </summary>
        protected virtual void setupData()
        {
            // Clearing first lets the Add calls below register the OC names again without clashing
            // with a previous setup.
            m_HashTable.Clear();
            m_ModelHashTable.Clear();
            AC_Interp_Check = false;

            initPairAssignments();

            // One contiguous store of MaxTerms·NPoints values, which the loop below divides into
            // one NPoints-long vector per error term.
            setupSpace(out m_Ocx, MaxTerms * NPoints);
            setupPointers(out OCX, m_MaxTerms);

            int i;
            for (i = 0; i < m_MaxTerms; i++)
            {
                // Vector i is published as "OC" + (i + 1), so OCX[0] is OC1. The aliases below
                // rely on this one-based naming.
                OCX[i] = m_Ocx[new Range(i * NPoints, (i + 1) * NPoints - 1)];
                m_HashTable.Add(("OC" + (i + 1).ToString()), OCX[i]);
            }

            // set Error Terms to 1
            FloatComplex one = new FloatComplex(1.0);
            // Every point of each transmission term listed below starts at one. All other terms
            // keep whatever setupSpace left in them.
            for (i = 0; i < NPoints; i++)
            {
                OCX[(int)MTEnum.ErrorTerms.ET12][i] = one;
                OCX[(int)MTEnum.ErrorTerms.ET21][i] = one;
                OCX[(int)MTEnum.ErrorTerms.ET11][i] = one;
                OCX[(int)MTEnum.ErrorTerms.ET22][i] = one;
                // Three-port terms are set only when m_MaxTerms reaches ED4. The four-port terms
                // below require m_MaxTerms to be exactly 40.
                if (m_MaxTerms >= ED4)
                {
                    OCX[ET31][i] = one;
                    OCX[(int)MTEnum.ErrorTerms.ET13][i] = one;
                    OCX[ET23][i] = one;
                    OCX[ET32][i] = one;
                    OCX[(int)MTEnum.ErrorTerms.ET33][i] = one;
                }
                if (m_MaxTerms == 40)
                {
                    OCX[ET41][i] = one;
                    OCX[ET14][i] = one;
                    OCX[ET24][i] = one;
                    OCX[ET42][i] = one;
                    OCX[ET34][i] = one;
                    OCX[ET43][i] = one;
                    OCX[ET44][i] = one;
                }
            }


            // An existing frequency list is kept as it is. A new one is created, with capacity
            // NPoints, only when none exists.
            if (m_Freq == null)
                m_Freq = new List<double>(NPoints);


            // Maps error-term names to their OC slot names. For example, "ET11" maps to "OC3",
            // which is OCX[2] from the loop above.
            m_aliasTable.Clear();
            m_aliasTable.Add("ED1", "OC1");
            m_aliasTable.Add("EP1S", "OC2");
            m_aliasTable.Add("ET11", "OC3");
            m_aliasTable.Add("ET21", "OC4");
            m_aliasTable.Add("EP2L", "OC5");
            m_aliasTable.Add("EX21", "OC6");
            m_aliasTable.Add("ED2", "OC7");
            m_aliasTable.Add("EP2S", "OC8");
            m_aliasTable.Add("ET22", "OC9");
            m_aliasTable.Add("ET12", "OC10");
            m_aliasTable.Add("EP1L", "OC11");
            m_aliasTable.Add("EX12", "OC12");

            // The port-3 aliases OC13..OC24 are added under the same condition as the port-3
            // initial values above.
            if (m_MaxTerms >= ED4)
            {
                m_aliasTable.Add("ED3", "OC13");
                m_aliasTable.Add("ET31", "OC14");
                m_aliasTable.Add("ET32", "OC15");
                m_aliasTable.Add("ET13", "OC16");
                m_aliasTable.Add("ET23", "OC17");
                m_aliasTable.Add("ET33", "OC18");
                m_aliasTable.Add("EP3L", "OC19");
                m_aliasTable.Add("EP3S", "OC20");
                m_aliasTable.Add("EX31", "OC21");
                m_aliasTable.Add("EX32", "OC22");
                m_aliasTable.Add("EX13", "OC23");
                m_aliasTable.Add("EX23", "OC24");
            }

            // With 40 terms, the port-4 aliases OC25..OC40 are added, followed by the TL, TLL,
            // TLLL and ASSUR name pairs.
            if (m_MaxTerms == 40)
            {
                m_aliasTable.Add("ED4", "OC25");
                m_aliasTable.Add("ET14", "OC26");
                m_aliasTable.Add("ET41", "OC27");
                m_aliasTable.Add("ET24", "OC28");
                m_aliasTable.Add("ET42", "OC29");
                m_aliasTable.Add("ET34", "OC30");
                m_aliasTable.Add("ET43", "OC31");
                m_aliasTable.Add("ET44", "OC32");
                m_aliasTable.Add("EP4L", "OC33");
                m_aliasTable.Add("EP4S", "OC34");
                m_aliasTable.Add("EX14", "OC35");
                m_aliasTable.Add("EX24", "OC36");
                m_aliasTable.Add("EX34", "OC37");
                m_aliasTable.Add("EX41", "OC38");
                m_aliasTable.Add("EX42", "OC39");
                m_aliasTable.Add("EX43", "OC40");
                // These entries map one name to another name, not to an OC slot.
                m_aliasTable.Add("TLxx", "TL11");
                m_aliasTable.Add("TLxy", "TL12");
                m_aliasTable.Add("TLyx", "TL21");
                m_aliasTable.Add("TLyy", "TL22");

                m_aliasTable.Add("TLLxx", "TLL11");
                m_aliasTable.Add("TLLxy", "TLL12");
                m_aliasTable.Add("TLLyx", "TLL21");
                m_aliasTable.Add("TLLyy", "TLL22");

                m_aliasTable.Add("TLLLxx", "TLLL11");
                m_aliasTable.Add("TLLLxy", "TLLL12");
                m_aliasTable.Add("TLLLyx", "TLLL21");
                m_aliasTable.Add("TLLLyy", "TLLL22");

                m_aliasTable.Add("ASSURxx", "ASSUR11");
                m_aliasTable.Add("ASSURxy", "ASSUR12");
                m_aliasTable.Add("ASSURyx", "ASSUR21");
                m_aliasTable.Add("ASSURyy", "ASSUR22");

            }

            // Identity mapping: m_freqMap[k] = k for every point, so point k reads data point k
            // until something changes the map.
            m_freqMap = new int[NPoints];
            int ifreq;
            for (ifreq = 0; ifreq < NPoints; ifreq++)
                m_freqMap[ifreq] = ifreq;
        }


        #endregion

    }
}
