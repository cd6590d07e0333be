/*
 * Builds a per-frequency two-port error model from the raw sData measurements and writes the error
 * terms into OCX for indices start through stop-1. A first pass corrects the thru terms and
 * converts the reflection measurements to normalized impedances. It then solves a quadratic for
 * two candidate terms, picks between them by the phase of the predicted Ox response, and derives a
 * per-point value zRef0. A frequency-weighted mean of zRef0 seeds a 101-step sweep that picks one
 * value B0. A final pass uses B0 and the thru model to fill the x-port, y-port and transmission
 * terms.
 */
using System;

using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    partial class CalLRX4 : BaseCal
    {
        /// <summary>
        /// start is inclusive and stop exclusive; OCX entries outside that range are not written,
        /// and the per-point vectors stay zero there.
        /// </summary>
        protected virtual void Perform_12TCal_ALRM(int start, int stop, int band)
        {
            string xPort = xxport.ToString();
            string yPort = yyport.ToString();
            // These default sData slot indices apply to any band other than 2; band 2 replaces
            // every one of them, and the thru standard, with the LL-prefixed slots and strDevice3.
            int _Lx = Lx;
            int _Ly = Ly;
            int _Txx = Txx;
            int _Txy = Txy;
            int _Tyx = Tyx;
            int _Tyy = Tyy;
            int _AxBx = AxBx;
            int _AyBy = AyBy;

            double thruLength = GetCalStandardModelParam(strDevice1, "LENGTH");
            FloatComplexVector thruModel = GetCalStandardModel(strDevice1);

            if (band == 2)
            {
                _Lx = LLx;
                _Ly = LLy;
                _Txx = LLxx;
                _Txy = LLxy;
                _Tyx = LLyx;
                _Tyy = LLyy;
                _AxBx = LLAxBx;
                _AyBy = LLAyBy;
                thruLength = GetCalStandardModelParam(strDevice3, "LENGTH");
                thruModel = GetCalStandardModel(strDevice3);
            }

            // ifGain is 1 only for the AUX reference plane; the last loop reads it to force every
            // thru-model exponential to 1.
            double ifGain = 1;
            if (this.RefPlane == AC_MiddleTierPublic.MTEnum.LRXRefPlaneLocation.AUX)
            {
                ifGain = 1;
            }
            else
            {
                ifGain = 0;
            }

            ThruLength = thruLength;
            double z0 = this.RefImpedance;
            DoubleVector vZero = (DoubleVector)new FloatVector(NPoints, 0);
            DoubleVector vOne = new DoubleVector(NPoints, 1);
            DoubleComplexVector vZeroC = new DoubleComplexVector(vZero, vZero);
            // Each corrected thru term is the raw term minus the opposite term times a cross
            // product, divided by TRmag = 1 − Tyx·Txy·AyBy·AxBx; e.g. with AxBx and AyBy both zero
            // the corrected terms equal the raw Txx, Txy, Tyx and Tyy.
            DoubleComplexVector AxByxy = (DoubleComplexVector)(sData[_Tyx] * sData[_AyBy]);
            DoubleComplexVector AxByxyy = (DoubleComplexVector)(sData[_Txy] * sData[_AxBx]);
            DoubleComplexVector TRmag0 = new DoubleComplexVector(vOne, vZero);
            DoubleComplexVector TRmag = TRmag0 - (DoubleComplexVector)(sData[_Tyx] * sData[_Txy] * sData[_AyBy] * sData[_AxBx]);
            DoubleComplexVector EDPxLMag = ((DoubleComplexVector)sData[_Txx] - (DoubleComplexVector)sData[_Txy] * AxByxy) / TRmag;
            DoubleComplexVector EPLxyMag = ((DoubleComplexVector)sData[_Txy] - (DoubleComplexVector)sData[_Txx] * AxByxyy) / TRmag;
            DoubleComplexVector ETxxMag = ((DoubleComplexVector)sData[_Tyx] - (DoubleComplexVector)sData[_Tyy] * AxByxy) / TRmag;
            DoubleComplexVector EDPyLMag = ((DoubleComplexVector)sData[_Tyy] - (DoubleComplexVector)sData[_Tyx] * AxByxyy) / TRmag;
            DoubleComplexVector O0Phase = (DoubleComplexVector)GetCalPhaseModel("O" + xPort);
            DoubleComplexVector OyPhase = (DoubleComplexVector)GetCalPhaseModel("O" + yPort);
            // OBeta is paired below with a fixed real part of 0.01, giving the propagation factor
            // exp(±(0.01 + jβ)·thruLength).
            DoubleVector OBeta = GetCalBetaModel("O" + xPort);
            DoubleComplexVector OxMeas = (DoubleComplexVector)sData[Ox];
            DoubleComplexVector OyMeas = (DoubleComplexVector)sData[Oy];
            // These 2x2 matrices are scratch space, overwritten on every point of the final loop.
            DoubleComplexMatrix T2 = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix Tsl = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix TslT2 = new DoubleComplexMatrix(2, 2);
            DoubleComplexMatrix T2Inv = new DoubleComplexMatrix(2, 2);
            DoubleComplex T460a, T460b, T460c, T460d;
            DoubleComplex T460g, T460h, T460i, T460j, T460k, T460l, T460m, T460n;
            // b400..b421 hold the per-point entries of the thru matrix later loaded into Tsl; f400
            // and f420 hold the two chosen roots, f460 the Ox impedance and c12DTLoad the Lx
            // impedance.
            DoubleComplexVector b400 = new DoubleComplexVector(NPoints);
            DoubleComplexVector b401 = new DoubleComplexVector(NPoints);
            DoubleComplexVector b420 = new DoubleComplexVector(NPoints);
            DoubleComplexVector b421 = new DoubleComplexVector(NPoints);
            DoubleComplexVector zRef = new DoubleComplexVector(NPoints);
            DoubleVector zRef0 = new DoubleVector(NPoints);
            DoubleComplexVector f400 = new DoubleComplexVector(NPoints);
            DoubleComplexVector f420 = new DoubleComplexVector(NPoints);
            DoubleComplexVector f460 = new DoubleComplexVector(NPoints);
            DoubleComplexVector c12DTLoad = new DoubleComplexVector(NPoints);
            DoubleComplex one = new DoubleComplex(1, 0);

            int j;
            for (j = start; j < stop; j++)
            {
                // T460a..T460d are the thru matrix entries built from the corrected terms, each
                // scaled by 1/(2·ETxxMag).
                T460a = ((1 + EDPxLMag[j]) * (1 - EDPyLMag[j]) + ETxxMag[j] * EPLxyMag[j]) / (2 * ETxxMag[j]);
                T460b = ((1 + EDPxLMag[j]) * (1 + EDPyLMag[j]) - ETxxMag[j] * EPLxyMag[j]) / (2 * ETxxMag[j]);
                T460c = ((1 - EDPxLMag[j]) * (1 - EDPyLMag[j]) - ETxxMag[j] * EPLxyMag[j]) / (2 * ETxxMag[j]);
                T460d = ((1 - EDPxLMag[j]) * (1 + EDPyLMag[j]) + ETxxMag[j] * EPLxyMag[j]) / (2 * ETxxMag[j]);
                b400[j] = T460a;
                b401[j] = T460b;
                b420[j] = T460c;
                b421[j] = T460d;
                // (1+s)/(1−s) turns a reflection into an impedance normalized to the reference,
                // e.g. s = 0 gives 1 and s = 0.5 gives 3.
                T460g = (DoubleComplex)((sData[Sx][j] + 1) / (-sData[Sx][j] + 1)); //port 1 refl meas
                T460h = (DoubleComplex)((sData[Sy][j] + 1) / (-sData[Sy][j] + 1)); // port2 refl meas
                f460[j] = (DoubleComplex)((sData[Ox][j] + 1) / (-sData[Ox][j] + 1));
                T460i = (DoubleComplex)((sData[Oy][j] + 1) / (-sData[Oy][j] + 1));
                c12DTLoad[j] = (DoubleComplex)((sData[_Lx][j] + 1) / (-sData[_Lx][j] + 1));
                DoubleComplex ignore = (DoubleComplex)((sData[_Ly][j] + 1) / (-sData[_Ly][j] + 1));
                // T460j..T460o are coefficients of two linear equations, one from the Sx/Sy pair
                // and one from the Ox/Oy pair. T460p and T460q solve them by Cramer's rule and are
                // the sum and product of the two unknown terms.
                T460j = T460a * T460h - T460b + T460c * T460g * T460h - T460d * T460g;
                T460k = 2.0 * T460d - 2.0 * T460c * T460h;
                T460l = 2.0 * T460a * T460g * T460h - 2.0 * T460b * T460g;
                T460m =  T460a * T460i - T460b + T460c * f460[j] * T460i  - T460d * f460[j];
                T460n = 2.0 * T460d - 2.0 * T460c * T460i;
                DoubleComplex T460o = 2.0 * T460a * f460[j] * T460i - 2.0 * T460b * f460[j];
                DoubleComplex T460p = (T460l * T460n - T460o * T460k) / (T460j * T460n - T460k * T460m);
                DoubleComplex T460q = (T460o * T460j - T460l * T460m) / (T460j * T460n - T460k * T460m);
                // r and s are the roots of x² − p·x + q = 0, e.g. p = 5 and q = 6 give r = 3 and s
                // = 2; which one becomes f400 is decided below.
                DoubleComplex T460r = 0.5 * (T460p + NMathFunctions.Sqrt(T460p * T460p - 4 * T460q));
                DoubleComplex T460s = 0.5 * (T460p - NMathFunctions.Sqrt(T460p * T460p - 4 * T460q));
                f400[j] = T460r;
                f420[j] = T460s;
                // With r as f400, the Lx impedance yields gamma, which maps Ox to F460u; that
                // value is rotated by O0Phase and by exp(−(0.01 + jβ)·thruLength).
                DoubleComplex gamma = (f400[j] - c12DTLoad[j]) / (c12DTLoad[j] - f420[j]);
                DoubleComplex T460t = gamma * (f460[j] - f420[j]) / (f400[j] - f460[j]);
                DoubleComplex F460u = (1 - T460t) / (1 + T460t);
                f400[j] = T460s;
                f420[j] = T460r;
                DoubleComplex gamma1 = (f400[j] - c12DTLoad[j]) / (c12DTLoad[j] - f420[j]);
                DoubleComplex T460v = gamma1 * (f460[j] - f420[j]) / (f400[j] - f460[j]);
                DoubleComplex T460w = (1 - T460v) / (1 + T460v);
                DoubleComplex T460imag = new DoubleComplex(.01, OBeta[j]); 
                DoubleComplex T460x = F460u * O0Phase[j] * NMathFunctions.Exp(-T460imag * thruLength);
                // Only the phase of the rotated value is kept. If its magnitude exceeds π/2 the
                // roots swap so s becomes f400; otherwise r stays f400. A phase of 2.0 rad, for
                // example, picks s.
                T460x = (DoubleComplex)NMathFunctions.Arg(T460x);
                double realT460x = NMathFunctions.Abs(T460x);
                if (realT460x > Math.PI / 2)
                {
                    f400[j] = T460s;
                    f420[j] = T460r;
                }
                else
                {
                    f400[j] = T460r;
                    f420[j] = T460s;
                }
                // With the chosen roots, zRef is Ox mapped through them. zRef0 = −Re(zRef)·z0 /
                // (2π·FreqAdj·Im(zRef)), so zRef = 0.1 − 0.5j at z0 = 50 and 10 GHz gives about
                // 1.6e-10.
                DoubleComplex gamma2 = (f400[j] - c12DTLoad[j]) / (c12DTLoad[j] - f420[j]);
                zRef[j] = gamma2 * (f460[j] - f420[j]) / (f400[j] - f460[j]);
                DoubleComplex T460y = (1 - zRef[j]) / (1 + zRef[j]);
                zRef0[j] = -NMathFunctions.Real(zRef[j]) * z0 / (2.0 * Math.PI * FreqAdj[j] * NMathFunctions.Imag(zRef[j]));
            }

            // This is a frequency-weighted mean of zRef0 over points strictly between 20 and 60
            // GHz whose |zRef0| is below 1e-11. For example, 4e-12 at 30 GHz and 6e-12 at 50 GHz
            // give 420e-12/80 = 5.25e-12; with no qualifying point, beta_new falls back to 5e-12.
            double sumrslt = 0;
            double sumden = 0;
            int i;
            for (i = start; i < stop; i++)
            {
                if (Freq[i] > 20000000000.0 && Freq[i] < 60000000000.0 && NMathFunctions.Abs(zRef0[i]) < 1.0E-11)
                {
                    sumden += (Freq[i] / 1.0E9);
                    sumrslt += (zRef0[i] * Freq[i] / 1.0E9);
                }
            }
            double beta_new;
            if (sumden != 0.0)
                beta_new = sumrslt / sumden;
            else
                beta_new = 5.0E-12;
          

            DoubleVector zRefReal = new DoubleVector(NPoints);
            DoubleVector zRefRatio = NMathFunctions.Real(zRef) / NMathFunctions.Imag(zRef);
            double minAve = 100;
            int iB = 0;
            double aveResult = 0;
            // The sweep tries 101 candidates from beta_new − 5e-12 to beta_new + 5e-12 in 1e-13
            // steps, with candidate 50 equal to beta_new. Each candidate's score sums over indices
            // from max(start, 9) and uses Freq rather than FreqAdj.
            int arrsize = 101;
            DoubleVector arrrslt = new DoubleVector(arrsize);
            int k;
            for (k = 0; k < arrsize; k++)
            {
                arrrslt[k] = -5.0E-12 + beta_new + k * 1E-13;
                aveResult = 0;
                for (j = Math.Max(start, 9); j < stop; j++)
                {
                    // Each candidate forms the normalized impedance 1 + j·2πf·B/z0 and converts it
                    // to a reflection. It shifts that reflection by exp((0.01 + jβ)·thruLength),
                    // converts back, and divides the Lx-derived gamma by the result. It then
                    // scores the Ox mapping by the absolute real part of F0460g.
                    DoubleComplex F0460a = new DoubleComplex(z0, 2.0 * Math.PI * Freq[j] * arrrslt[k]);
                    F0460a = F0460a / z0;
                    DoubleComplex T0460imag = new DoubleComplex(.01, OBeta[j]);
                    DoubleComplex F0460b = NMathFunctions.Exp(T0460imag * thruLength) * (F0460a - 1) / (F0460a + 1);
                    DoubleComplex F0460c = (1 + F0460b) / (1 - F0460b);
                    DoubleComplex F0460d = 1.0 / F0460c * (f400[j] - c12DTLoad[j]) / (c12DTLoad[j] - f420[j]);
                    DoubleComplex F0460e = F0460d * (f460[j] - f420[j]) / (f400[j] - f460[j]);
                    DoubleComplex F0460f = O0Phase[j] * (1 - F0460e) / (1 + F0460e);
                    DoubleComplex F0460g = (1 - F0460f) / (1 + F0460f);
                    aveResult += NMathFunctions.Abs(NMathFunctions.Real(F0460g));
                }
                // The strict comparison keeps the first candidate on ties. Because minAve starts
                // at 100, iB stays 0 if every score is 100 or more.
                if (aveResult < minAve)
                {
                    minAve = aveResult;
                    iB = k;
                }
            }

            // B0 becomes the reactance term 2π·FreqAdj·B0 used for every point of the final loop.
            double B0 = arrrslt[iB];
            DoubleVector correctFac = new DoubleVector(NPoints);
            correctFac = B0 * 2 * Math.PI * FreqAdj;
            int p;
            for (p = start; p < stop; p++)
            {
                DoubleComplex F0460a = new DoubleComplex(z0, correctFac[p]);
                F0460a = F0460a / z0;
                // thruModel[p] is used directly as the exponent, without scaling by thruLength.
                DoubleComplex T0460imag = (DoubleComplex)thruModel[p];
                DoubleComplex expT0460imag = NMathFunctions.Exp(T0460imag);
                DoubleComplex exp2T0460imag = NMathFunctions.Exp(2 * T0460imag);
                DoubleComplex expNeg2T0460imag = NMathFunctions.Exp(-2 * T0460imag);
                DoubleComplex F0460b = expT0460imag * (F0460a - 1) / (F0460a + 1);
                DoubleComplex F0460c = (1 + F0460b) / (1 - F0460b);
                DoubleComplex gamma2 = 1.0 / F0460c * (f400[p] - c12DTLoad[p]) / (c12DTLoad[p] - f420[p]);
                // T2 = [[f420·g, f400], [g, 1]]. With A the sum of its entries, EDx =
                // (t00+t01−t10−t11)/A, EPxS = (−t00+t01−t10+t11)/A and ETxx = (2/A)·(2·det/A). The
                // identity matrix, for example, gives A = 2, EDx = 0, EPxS = 0 and ETxx = 1.
                T2[0, 0] = f420[p] * gamma2;
                T2[0, 1] = f400[p];
                T2[1, 0] = gamma2;
                T2[1, 1] = (DoubleComplex)1;
                
                T460a = T2[0, 0] + T2[0, 1] + T2[1, 0] + T2[1, 1];
                T460d = (T2[0, 0] + T2[0, 1] - T2[1, 0] - T2[1, 1]) / T460a;
                T460k = 2.0 * (T2[0, 0] * T2[1, 1] - T2[1, 0] * T2[0, 1]) / T460a;
                T460n = 2.0 / T460a;
                T460a = (-T2[0, 0] + T2[0, 1] - T2[1, 0] + T2[1, 1]) / T460a;
                // This reset comes after gamma2 has already used expT0460imag, so on the AUX plane
                // the thru model still shapes T2 but no longer scales the stored terms.
                if (ifGain == 1)
                {
                    expT0460imag = new DoubleComplex(1, 0);
                    exp2T0460imag = new DoubleComplex(1, 0);
                    expNeg2T0460imag = new DoubleComplex(1, 0);
                }
               
                OCX[EDx][p] = new FloatComplex(T460d.Real, T460d.Imag);
                T460b = T460a * expT0460imag;
                OCX[EPxS][p] = new FloatComplex(T460b.Real, T460b.Imag);
                T460b = T460n * T460k * expT0460imag;
                OCX[ETxx][p] = new FloatComplex(T460b.Real, T460b.Imag);
                // This is the adjugate times 1/det, an exact inverse because T2[1,1] is 1, so det
                // = t00 − t01·t10. TslT2 = T2⁻¹·Tsl then carries the thru matrix to the y side.
                T2Inv[0, 0] = (DoubleComplex)1;
                T2Inv[0, 1] = -T2[0, 1];
                T2Inv[1, 0] = -T2[1, 0];
                T2Inv[1, 1] = T2[0, 0];
                DoubleComplex T2det = 1.0 / (T2[0, 0] - T2[0, 1] * T2[1, 0]);
                Tsl[0, 0] = b400[p];
                Tsl[0, 1] = b401[p];
                Tsl[1, 0] = b420[p];
                Tsl[1, 1] = b421[p];
                T2Inv = T2det * T2Inv;
                TslT2 = NMathFunctions.Product(T2Inv, Tsl);
                // This repeats the x-side conversion with the roles swapped: the
                // (−t00+t01−t10+t11)/A term goes to EDy and the (t00+t01−t10−t11)/A term to EPyS.
                T460a = TslT2[0, 0] + TslT2[0, 1] + TslT2[1, 0] + TslT2[1, 1];
                T460d = (TslT2[0, 0] + TslT2[0, 1] - TslT2[1, 0] - TslT2[1, 1]) / T460a;
                T460k = 2.0 * (TslT2[0, 0] * TslT2[1, 1] - TslT2[1, 0] * TslT2[0, 1]) / T460a;
                T460n = 2.0 / T460a;
                T460a = (-TslT2[0, 0] + TslT2[0, 1] - TslT2[1, 0] + TslT2[1, 1]) / T460a;
                OCX[EDy][p] = new FloatComplex(T460a.Real, T460a.Imag);
                T460b = T460d * expT0460imag;
                OCX[EPyS][p] = new FloatComplex(T460b.Real, T460b.Imag);
                T460b = T460n * T460k * expT0460imag;
                OCX[ETyy][p] = new FloatComplex(T460b.Real, T460b.Imag);
                
                // The load-match terms come from the raw thru reflections: EPyL from Txx with the
                // x terms and EPxL from Tyy with the y terms, each multiplied by exp(2·thruModel).
                DoubleComplex term = exp2T0460imag * (DoubleComplex)(sData[_Txx][p] - OCX[EDx][p]) / (DoubleComplex)(OCX[ETxx][p] + (sData[_Txx][p] - OCX[EDx][p]) * OCX[EPxS][p]);
                OCX[EPyL][p] = new FloatComplex(term.Real, term.Imag);
                term = exp2T0460imag * (DoubleComplex)(sData[_Tyy][p] - OCX[EDy][p]) / (DoubleComplex)(OCX[ETyy][p] + (sData[_Tyy][p] - OCX[EDy][p]) * OCX[EPyS][p]);
                OCX[EPxL][p] = new FloatComplex(term.Real, term.Imag);
                // The transmission terms scale the raw Tyx and Txy by exp(thruModel)·(1 − source
                // match·load match·exp(−2·thruModel)). They read the match terms back from OCX
                // after those were narrowed to FloatComplex.
                term = expT0460imag * (DoubleComplex)sData[_Tyx][p] * (TRmag0[p] - (DoubleComplex)(OCX[EPxS][p] * OCX[EPyL][p]) * expNeg2T0460imag);
                OCX[ETyx][p] = new FloatComplex(term.Real, term.Imag);
                term = expT0460imag * (DoubleComplex)sData[_Txy][p] * (TRmag0[p] - (DoubleComplex)(OCX[EPxL][p] * OCX[EPyS][p]) * expNeg2T0460imag);
                OCX[ETxy][p] = new FloatComplex(term.Real, term.Imag);
            }

        }
    }
}
