/*
 * Computes per-frequency two-port error terms for one band from measured thru, reflect and load
 * data and stores them in OCX. Measured complex vectors are read from sData by index, and standard
 * models and parameters go through the GetCal and SetCal helpers. The band argument picks which
 * index set and which L or LL standard is used. The thru data first yield four corrected terms. A
 * first loop then solves a quadratic per point and orders its two roots by a phase test, keeping
 * the roots and converted values in vectors; a second loop turns these into port-x terms, combines
 * them with the thru matrix for port y, and derives load-match and transmission terms.
 */
using System;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;

namespace Rendalor.Calibration
{
    partial class CalLRX4 :
        BaseCal

    {
        /// <summary>
        /// Only indices from start up to but not including stop are computed or written. Band 2
        /// switches every measurement index and standard name to the LL set, and any other band
        /// keeps the first set. With band 2, ChannelAccessPoint is read without the null test used
        /// for band 1, so it must be set.
        /// </summary>
        private void Perform_12TCal_ALRM_2(
                    int start,
                    int stop,
                    int band
            )
        {

            LRXMatchType lMatchType;
            lMatchType = new LRXMatchType();
            string chan = xxport.ToString();
            string chan2 = yyport.ToString();
            // devnum picks which port's load standard supplies the model. It stays chan unless a
            // load reflection type is in use and the device match model says otherwise.
            string devnum = chan;


            if ((ChannelAccessPoint != null) &&
                (ChannelAccessPoint.TrCalibrator.LRXParams.Band1ReflectionTypeToUse == LRXReflectionTypeUse.LRX_RefUse_Load))
            {
                lMatchType = ChannelAccessPoint.TrCalibrator.LRXParams.LRXDevice[LRXDevicesNum.LRX_Dev_2].MatchModel.MatchUseInALRM;

                // Port1 keeps the x-port number; any other match type switches to the y-port
                // number.
                switch (lMatchType)
                {
                    case LRXMatchType.LRX_MatchType_Port1:
                        devnum = chan;
                        break;
                    default:
                        devnum = chan2;
                        break;
                }
            }

            double std = GetCalStandardModelParam("L" + devnum, "SLX");

            // The SLX value is copied into LOADIND of the same load standard, and band 2 repeats
            // this for the LL standard.
            SetCalStandardModelParam("L" + devnum, "LOADIND", std);

            int l1 = Lx;
            int l2 = Ly;

            int AxBy = Lx;

            int x = Txx;
            int y = Txy;
            int ay = Tyx;
            int by = Tyy;

            int ab = AxBx;
            int ba = AyBy;

            double L1 = GetCalStandardModelParam(strDevice1, "LENGTH");

            FloatComplexVector std1 = GetCalStandardModel(strDevice1);

            if (band == 2)
            {
                if (ChannelAccessPoint.TrCalibrator.LRXParams.Band2ReflectionTypeToUse == LRXReflectionTypeUse.LRX_RefUse_Load)
                {

                    lMatchType = ChannelAccessPoint.TrCalibrator.LRXParams.LRXDevice[LRXDevicesNum.LRX_Dev_4].MatchModel.MatchUseInALRM;

                    switch (lMatchType)
                    {
                        case LRXMatchType.LRX_MatchType_Port1:
                            devnum = chan;
                            break;
                        default:
                            devnum = chan2;
                            break;
                    }
                }
                else
                {
                    lMatchType = new LRXMatchType();
                    devnum = chan;
                }
                l1 = LLx;
                l2 = LLy;

                x = LLxx;
                y = LLxy;
                ay = LLyx;
                by = LLyy;

                ab = LLAxBx;
                ba = LLAyBy;

                L1 = GetCalStandardModelParam(strDevice3, "LENGTH");

                std1 = GetCalStandardModel(strDevice3);

                std = GetCalStandardModelParam("LL" + devnum, "SLX");

                SetCalStandardModelParam("LL" + devnum, "LOADIND", std);
            }

            NMathFunctions.Sum(NMathFunctions.Abs(sData[l1]));
            NMathFunctions.Sum(NMathFunctions.Abs(sData[l2]));

            // AxBy selects the measurement converted into G0: l1 for Port1, otherwise l2. Without
            // a load match model, lMatchType holds the enum's default value, so the choice follows
            // that member.
            if (lMatchType == LRXMatchType.LRX_MatchType_Port1)
            {
                AxBy = l1;
            }
            else
            {
                AxBy = l2;
            }
            // drefplane is 1 only for RP_Standard; in the second loop it turns the line shift
            // factors into 1.
            double drefplane = 1.0;
            if (RefPlane == LRXRefPlaneLocation.RP_Standard)
            {
                drefplane = 1.0;
            }
            else
            {
                drefplane = 0.0;
            }

            // Stores the thru length in shared state. The same L1 sets the line term in the
            // root-selection phase test.
            ThruLength = L1;

            double R0 = RefImpedance;
            DoubleVector zeros = (DoubleVector)(new FloatVector(NPoints, 0.0f));
            DoubleVector ones = new DoubleVector(NPoints, 1.0);
            DoubleComplexVector CzerosCmp = new DoubleComplexVector(zeros, zeros);
            DoubleComplexVector AyxByy = (DoubleComplexVector)(sData[ay] * sData[ba]);
            DoubleComplexVector AxyBxy = (DoubleComplexVector)(sData[y] * sData[ab]);
            DoubleComplexVector DCa = new DoubleComplexVector(ones, zeros);
            // De removes the product of four thru terms. When sData[ab] and sData[ba] are zero, De
            // is 1 and ED, ER, ET, EF equal sData[x], sData[y], sData[ay], sData[by].
            DoubleComplexVector De = DCa - (DoubleComplexVector)(sData[ay] * sData[y] * sData[ba] * sData[ab]);
            DoubleComplexVector ED = ((DoubleComplexVector)sData[x] - (DoubleComplexVector)sData[y] * AyxByy) / De;
            DoubleComplexVector ER = ((DoubleComplexVector)sData[y] - (DoubleComplexVector)sData[x] * AxyBxy) / De;
            DoubleComplexVector ET = ((DoubleComplexVector)sData[ay] - (DoubleComplexVector)sData[by] * AyxByy) / De;
            DoubleComplexVector EF = ((DoubleComplexVector)sData[by] - (DoubleComplexVector)sData[ay] * AxyBxy) / De;

            DoubleComplexVector ERA1 = (DoubleComplexVector)GetCalPhaseModel("O" + chan);
            DoubleComplexVector ERA2 = (DoubleComplexVector)GetCalPhaseModel("O" + chan2);
            DoubleVector Betares1 = GetCalBetaModel("O" + chan);
            DoubleComplexVector ERB1 = (DoubleComplexVector)sData[Ox];
            DoubleComplexVector ERB2 = (DoubleComplexVector)sData[Oy];

            DoubleComplexMatrix refl = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix s_refl0 = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix s_refl = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix rtemp = new DoubleComplexMatrix(2, 2);


            DoubleComplex k1;
            DoubleComplex k2;
            DoubleComplex k3;
            DoubleComplex k4;
            DoubleComplex k5;
            DoubleComplex k6;
            DoubleComplex k7;
            DoubleComplex k8;
            DoubleComplex k9;
            DoubleComplex k10;
            DoubleComplex k11;
            DoubleComplex k12;
            DoubleComplex k13;
            DoubleComplex k14;
            DoubleComplex k15;

            DoubleComplexVector ls = new DoubleComplexVector(NPoints);
            DoubleComplexVector lw = new DoubleComplexVector(NPoints);
            DoubleComplexVector ld = new DoubleComplexVector(NPoints);
            DoubleComplexVector lk = new DoubleComplexVector(NPoints);
            DoubleComplexVector b0p = new DoubleComplexVector(NPoints);
            DoubleComplexVector b0n = new DoubleComplexVector(NPoints);
            DoubleComplexVector G0 = new DoubleComplexVector(NPoints);
            DoubleComplexVector G1 = new DoubleComplexVector(NPoints);
            DoubleComplexVector GammaTest = new DoubleComplexVector(NPoints);
            DoubleVector ctime = new DoubleVector(NPoints);
            DoubleComplex jay = new DoubleComplex(1.0, 0.0);

            DoubleComplex mug, s0, s1, d01, bb, wt, wt1, betare1, phe;
            double imag;
            int j;

            for (j = start; j < stop; j++)
            {
                // k1 to k4 form a 2x2 matrix per point from the thru terms and are kept in ls, lw,
                // ld and lk for the second loop's rtemp. Each one divides by 2*ET[j], so ET must
                // be non-zero. With ED=EF=ER=0 and ET=1, all four equal 0.5.
                k1 = ((1.0 + ED[j]) * (1.0 - EF[j]) + ET[j] * ER[j]) / (2.0 * ET[j]);
                k2 = ((1.0 + ED[j]) * (1.0 + EF[j]) - ET[j] * ER[j]) / (2.0 * ET[j]);
                k3 = ((1.0 - ED[j]) * (1.0 - EF[j]) - ET[j] * ER[j]) / (2.0 * ET[j]);
                k4 = ((1.0 - ED[j]) * (1.0 + EF[j]) + ET[j] * ER[j]) / (2.0 * ET[j]);
                ls[j] = k1;
                lw[j] = k2;
                ld[j] = k3;
                lk[j] = k4;
                // Each reflect measurement g is mapped to (1+g)/(1-g): g = 0.5 gives 1.5/0.5 = 3,
                // g = 0 gives 1, and g = 1 divides by zero. G1 and G0 are kept for the second
                // loop, while k5, k6 and k15 live only for this point.
                k5 = (DoubleComplex)((sData[Sx][j] + 1.0f) / ((-sData[Sx][j]) + 1.0f));
                k6 = (DoubleComplex)((sData[Sy][j] + 1.0f) / ((-sData[Sy][j]) + 1.0f));
                G1[j] = (DoubleComplex)((sData[Ox][j] + 1.0f) / ((-sData[Ox][j]) + 1.0f));
                k15 = (DoubleComplex)((sData[Oy][j] + 1.0f) / ((-sData[Oy][j]) + 1.0f));
                G0[j] = (DoubleComplex)((sData[AxBy][j] + 1.0f) / ((-sData[AxBy][j]) + 1.0f));
                k7 = (k1 * k6) - k2 + ((k3 * k5) * k6) - (k4 * k5);
                k8 = (2.0 * k4) - ((2.0 * k3) * k6);
                k9 = (2.0 * k1) * k5 * k6 - ((2.0 * k2) * k5);
                k10 = (k1 * k15) - k2 + ((k3 * G1[j]) * k15) - (k4 * G1[j]);
                k11 = (2.0 * k4) - ((2.0 * k3) * k15);
                k12 = (2.0 * k1) * G1[j] * k15 - ((2.0 * k2) * G1[j]);
                // k13 and k14 solve k7*u + k8*v = k9 and k10*u + k11*v = k12 by Cramer's rule.
                // They share the determinant k7*k11 - k8*k10, which must be non-zero.
                k13 = (k9 * k11 - (k12 * k8)) / (k7 * k11 - (k8 * k10));
                k14 = (k12 * k7 - (k9 * k10)) / (k7 * k11 - (k8 * k10));
                // s0 and s1 are the roots of s^2 - k13*s + k14 = 0, so their sum is k13 and their
                // product k14. s0 takes the plus sign of the complex square root.
                s0 = 0.5 * (k13 + (NMathFunctions.Sqrt((k13 * k13) - 4.0 * k14)));
                s1 = 0.5 * (k13 - (NMathFunctions.Sqrt((k13 * k13) - 4.0 * k14)));
                b0p[j] = s0;
                b0n[j] = s1;
                // A trial with s0 in b0p and s1 in b0n gives wt, whose phase decides the final
                // root order.
                d01 = (b0p[j] - G0[j]) / (G0[j] - b0n[j]);
                bb = d01 * (G1[j] - b0n[j]) / (b0p[j] - G1[j]);
                wt = (1.0 - bb) / (1.0 + bb);
                b0p[j] = s1;
                b0n[j] = s0;
                wt1 = (b0p[j] - G0[j]) / (G0[j] - b0n[j]);
                betare1 = wt1 * (G1[j] - b0n[j]) / (b0p[j] - G1[j]);
                d01 = (1.0 - betare1) / (1.0 + betare1);
                // mug has a fixed real part of 0.01 and the port-x beta model as its imaginary
                // part. Its product with L1 is removed from wt*ERA1 before the angle is taken.
                mug = new DoubleComplex(0.01, Betares1[j]);
                phe = wt * ERA1[j] * NMathFunctions.Exp(-mug * L1);
                phe = ((DoubleComplex)NMathFunctions.Arg(phe));
                imag = NMathFunctions.Abs(phe);
                // If the angle is beyond plus or minus pi/2 (for example 2.0 rad against 1.5708),
                // the roots swap so b0p holds s1; otherwise s0 stays in b0p. This order feeds
                // GammaTest and the second loop's s_refl.
                if (imag > (Math.PI / 2.0))
                {
                    b0p[j] = s1;
                    b0n[j] = s0;
                }
                else
                {
                    b0p[j] = s0;
                    b0n[j] = s1;
                }
                wt = (b0p[j] - G0[j]) / (G0[j] - b0n[j]);
                GammaTest[j] = wt * (G1[j] - b0n[j]) / (b0p[j] - G1[j]);
                wt1 = (1.0 - GammaTest[j]) / (1.0 + GammaTest[j]);
                // ctime = -Re(G)*R0/(2*pi*f*Im(G)). For G = -1+2j, R0 = 50 and f = 1e9, this is
                // 50/1.2566e10, about 3.98e-9. A zero FreqAdj or a zero imaginary part divides by
                // zero.
                ctime[j] = -NMathFunctions.Real(GammaTest[j]) * R0 / (2.0 * Math.PI * FreqAdj[j] * NMathFunctions.Imag(GammaTest[j]));
            }
            double avg = 0.0;
            double avgFreq = 0.0;
            // These four indices pick the measurements corrected in the last loop; band 2 replaces
            // them with the RR set.
            int x1 = Rxx;
            int y1 = Rxy;
            int x2 = Ryx;
            int y2 = Ryy;
            if (band == 2)
            {
                x1 = RRxx;
                y1 = RRxy;
                x2 = RRyx;
                y2 = RRyy;
            }
            for (j = start; j < stop; j++)
            {
                if ((Freq[j] > 2e10) && (Freq[j] < 6e10) &&
                    (NMathFunctions.Abs(ctime[j]) < 1e-11))
                {
                    avg = avg + (Freq[j] / 1e9);
                    avgFreq = avgFreq + (ctime[j] * Freq[j] / 1e9);
                }
            }

            if (avg != 0.0)
            {
                avgFreq = avgFreq / avg;
            }
            DoubleVector imp = new DoubleVector(NPoints);
            DoubleVector K = NMathFunctions.Real(GammaTest) / NMathFunctions.Imag(GammaTest);
            DoubleComplex qway, chs, chc, da, de;
            int n = 101;
            DoubleVector ceven = new DoubleVector(n);
            DoubleVector freqarea = new DoubleVector(NPoints);
            freqarea = std * 2.0 * Math.PI * FreqAdj;
            DoubleComplex gg0, gamlr, z0, d22, w1;
            // tst is the load standard chosen by devnum, with the L or LL prefix matching the
            // band.
            FloatComplexVector tst = GetCalStandardModel("L" + devnum);
            if (band == 2)
            {
                tst = GetCalStandardModel("LL" + devnum);
            }
            for (int i = start; i < stop; i++)
            {
                qway = new DoubleComplex(R0, freqarea[i]);
                qway = qway / R0;
                // std1 is the thru standard's model per point. chs, chc and da are exp(m), exp(2m)
                // and exp(-2m) of it, and they shift terms along the line.
                mug = (DoubleComplex)std1[i];
                chs = NMathFunctions.Exp(mug);
                chc = NMathFunctions.Exp(2.0 * mug);
                da = NMathFunctions.Exp(-2.0 * mug);
                // The load model is shifted by chs and mapped with (1+g)/(1-g) like the
                // measurements. de is then the cross ratio of G0 with the roots divided by gamlr.
                gg0 = chs * (DoubleComplex)(tst[i]);
                gamlr = (1.0 + gg0) / (1.0 - gg0);
                de = (1.0 / gamlr) * (b0p[i] - G0[i]) / (G0[i] - b0n[i]);
                // s_refl is the port-x matrix [[b0n*de, b0p], [de, 1]]. Its fixed corner of 1 is
                // why its determinant later reduces to s00 - s01*s10.
                s_refl[0, 0] = b0n[i] * de;
                s_refl[0, 1] = b0p[i];
                s_refl[1, 0] = de;
                s_refl[1, 1] = 1.0;
                // A matrix [[a,b],[c,d]] becomes k1 = (a+b-c-d)/N, k2 = 2(ad-bc)/N, k3 = 2/N and
                // k4 = (-a+b-c+d)/N, with N = a+b+c+d. The identity gives N = 2, k1 = k4 = 0 and
                // k2 = k3 = 1, meaning zero directivity and match and unit tracking. N must be
                // non-zero.
                d01 = s_refl[0, 0] + s_refl[0, 1] + s_refl[1, 0] + s_refl[1, 1];
                k1 = (s_refl[0, 0] + s_refl[0, 1] - s_refl[1, 0] - s_refl[1, 1]) / d01;
                k2 = 2.0 * (s_refl[0, 0] * s_refl[1, 1] - s_refl[1, 0] * s_refl[0, 1]) / d01;
                k3 = 2.0 / d01;
                k4 = (-s_refl[0, 0] + s_refl[0, 1] - s_refl[1, 0] + s_refl[1, 1]) / d01;
                // For RP_Standard the shifts become 1 and the terms stay unshifted. This runs
                // after gg0, so the load model is still shifted.
                if (drefplane == 1.0)
                {
                    chs = 1.0;
                    chc = 1.0;
                    da = 1.0;
                }
                // Stored values are rounded to single precision, and later terms in this iteration
                // read these rounded values back from OCX.
                OCX[EDx][i] = new FloatComplex(k1.Real, k1.Imag);
                z0 = k4 * chs;
                OCX[EPxS][i] = new FloatComplex(z0.Real, z0.Imag);
                z0 = k3 * k2 * chs;
                OCX[ETxx][i] = new FloatComplex(z0.Real, z0.Imag);
                // refl times d22 is the inverse of s_refl. With s11 = 1, its adjugate is [[1,
                // -s01], [-s10, s00]] and its determinant is s00 - s01*s10, which must be
                // non-zero.
                refl[0, 0] = (DoubleComplex)1.0;
                refl[0, 1] = -s_refl[0, 1];
                refl[1, 0] = -s_refl[1, 0];
                refl[1, 1] = s_refl[0, 0];
                d22 = 1.0 / (s_refl[0, 0] - (s_refl[0, 1] * s_refl[1, 0]));
                rtemp[0, 0] = ls[i];
                rtemp[0, 1] = lw[i];
                rtemp[1, 0] = ld[i];
                rtemp[1, 1] = lk[i];
                refl = d22 * refl;
                // Multiplying that inverse by the thru matrix leaves the port-y matrix, which is
                // converted with the same formulas.
                s_refl0 = NMathFunctions.Product(refl, rtemp);
                d01 = s_refl0[0, 0] + s_refl0[0, 1] + s_refl0[1, 0] + s_refl0[1, 1];
                k1 = (s_refl0[0, 0] + s_refl0[0, 1] - s_refl0[1, 0] - s_refl0[1, 1]) / d01;
                k2 = 2.0 * (s_refl0[0, 0] * s_refl0[1, 1] - s_refl0[1, 0] * s_refl0[0, 1]) / d01;
                k3 = 2.0 / d01;
                k4 = (-s_refl0[0, 0] + s_refl0[0, 1] - s_refl0[1, 0] + s_refl0[1, 1]) / d01;
                // From port y the roles swap: k4 becomes the directivity and k1 the source match,
                // the reverse of port x.
                OCX[EDy][i] = new FloatComplex(k4.Real, k4.Imag);
                z0 = k1 * chs;
                OCX[EPyS][i] = new FloatComplex(z0.Real, z0.Imag);
                z0 = k3 * k2 * chs;
                OCX[ETyy][i] = new FloatComplex(z0.Real, z0.Imag);
                // Each load match is the corrected reflection (m - ED)/(ET + (m - ED)*ES) of a
                // measurement, using the other port's terms and scaled by chc. With ED = 0, ES =
                // 0, ET = 1 and chc = 1, it is the raw m. The subtraction runs in single precision
                // before the cast.
                w1 = chc * (DoubleComplex)(sData[x1][i] - OCX[EDx][i]) / (DoubleComplex)(OCX[ETxx][i] + (sData[x1][i] - OCX[EDx][i]) * OCX[EPxS][i]);
                OCX[EPyL][i] = new FloatComplex(w1.Real, w1.Imag);
                w1 = chc * (DoubleComplex)(sData[y2][i] - OCX[EDy][i]) / (DoubleComplex)(OCX[ETyy][i] + (sData[y2][i] - OCX[EDy][i]) * OCX[EPyS][i]);
                OCX[EPxL][i] = new FloatComplex(w1.Real, w1.Imag);
                // Each transmission term scales a measured value by chs and by 1 minus the product
                // of opposing source and load matches times da. Both load matches must already be
                // stored in this iteration, so this order matters.
                w1 = chs * (DoubleComplex)sData[x2][i] * (DCa[i] - (DoubleComplex)(OCX[EPxS][i] * OCX[EPyL][i]) * da);
                OCX[ETyx][i] = new FloatComplex(w1.Real, w1.Imag);
                w1 = chs * (DoubleComplex)sData[y1][i] * (DCa[i] - (DoubleComplex)(OCX[EPxL][i] * OCX[EPyS][i]) * da);
                OCX[ETxy][i] = new FloatComplex(w1.Real, w1.Imag);
            }
        }
    }
}
