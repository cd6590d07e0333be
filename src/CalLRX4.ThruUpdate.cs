/*
 * Builds calibration thru terms point by point by rotating measured transmission data through a
 * unit phase factor e^(i·gdly), where gdly is TwoPidC times a thru length times FreqAdj, and
 * writes the results into OCX rows as FloatComplex values. The quad path takes its length from the
 * first thru port and can instead divide by a cal-standard model. The other paths use ThruLength.
 * The reflection-aware paths first solve a port's reflection from OCX[0..2] or OCX[6..8] and store
 * it in OCX[4] or OCX[10], then correct transmission using the value they just stored.
 */
using Rendalor.Calibration;

using AC_MiddleTierPublic;

using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    partial class CalLRX4 : BaseCal
    {
        /// <summary>
        /// myModel picks the direction: TRANSFREQ updates ETyx from sData[Tyx], and any other value
        /// updates ETxy from sData[Txy].
        /// </summary>
        public void PerformTransFreqQuadThruUpdate(MTEnum.CalType myModel)
        { // quad only
            DoubleVector zero = new DoubleVector(NPoints, 0);
            DoubleVector one = new DoubleVector(NPoints, 1);
            DoubleVector gdly = new DoubleVector(NPoints);
            DoubleComplexVector gdlycmplx = new DoubleComplexVector(NPoints);
            //
            // if thru known, use that thru length with quad for these guys.
            //
            AC_MiddleTierPublic.MTEnum.CalPort thruport = getThrus(0);
            // Only the port returned by getThrus(0) supplies the thru length, so any further thru
            // is ignored.
            init_Quad(thruport);
            gdly = TwoPidC * myThruLength[thruport] * FreqAdj;
            // With a zero real part and gdly as the imaginary part, Exp gives unit-magnitude
            // phasors; for example, gdly = 0.5 rad gives about 0.878 + 0.479i, which rotates phase
            // without changing magnitude.
            DoubleComplexVector scale = new DoubleComplexVector(zero, gdly);
            scale = NMathFunctions.Exp(scale);
            // When this is true, the measured thru is divided point by point by the standard model
            // and the phase factor is not applied.
            bool bDoCalStandardModel = GetCalStandardModelComplexThru(strPort);
            if (myModel == MTEnum.CalType.TRANSFREQ)
            {
                if (bDoCalStandardModel)
                {
                    DoubleComplexVector standardmodel = (DoubleComplexVector)GetCalStandardModel(strPort);
                    DoubleComplexVector temp = (DoubleComplexVector)sData[Tyx] / standardmodel;
                    // Values are copied element by element into the existing OCX row at
                    // FloatComplex precision.
                    for (int i = 0; i < NPoints; i++)
                        OCX[ETyx][i] = new FloatComplex(temp[i].Real, temp[i].Imag);
                }
                else
                {
                    gdlycmplx = scale * (DoubleComplexVector)sData[Tyx];
                    for (int i = 0; i < NPoints; i++)
                        OCX[ETyx][i] = new FloatComplex(gdlycmplx[i].Real, gdlycmplx[i].Imag);
                }
            }
            else
            {
                if (bDoCalStandardModel)
                {
                    DoubleComplexVector standardmodel = (DoubleComplexVector)GetCalStandardModel(strPort);
                    DoubleComplexVector temp = (DoubleComplexVector)sData[Txy] / standardmodel;
                    for (int i = 0; i < NPoints; i++)
                        OCX[ETxy][i] = new FloatComplex(temp[i].Real, temp[i].Imag);
                }
                else
                {
                    gdlycmplx = scale * (DoubleComplexVector)sData[Txy];
                    for (int i = 0; i < NPoints; i++)
                        OCX[ETxy][i] = new FloatComplex(gdlycmplx[i].Real, gdlycmplx[i].Imag);
                }
            }
        }
        public void PerformTransFreqThruUpdate(MTEnum.CalType myModel)
        { // lrx4 only
            DoubleVector zero = new DoubleVector(NPoints, 0);
            DoubleVector one = new DoubleVector(NPoints, 1);
            DoubleVector gdly = new DoubleVector(NPoints);
            DoubleComplexVector gdlycmplx = new DoubleComplexVector(NPoints);
            // This is the same phasor as the quad path but built from the single ThruLength; the
            // forward result goes to OCX[3] and any other model to OCX[9].
            gdly = TwoPidC * ThruLength * FreqAdj;
            DoubleComplexVector scale = new DoubleComplexVector(zero, gdly);
            scale = NMathFunctions.Exp(scale);
            if (myModel == MTEnum.CalType.TRANSFREQ)
            {
                gdlycmplx = scale * (DoubleComplexVector)sData[T21];
                for (int i = 0; i < NPoints; i++)
                    OCX[3][i] = new FloatComplex(gdlycmplx[i].Real, gdlycmplx[i].Imag);
            }
            else
            {
                gdlycmplx = scale * (DoubleComplexVector)sData[T12];
                for (int i = 0; i < NPoints; i++)
                    OCX[9][i] = new FloatComplex(gdlycmplx[i].Real, gdlycmplx[i].Imag);
            }
        }
        /// <summary>
        /// LRM updates the port-1 side (OCX[4] then OCX[3]); any other value updates the port-2
        /// side (OCX[10] then OCX[9]).
        /// </summary>
        public void Perform1P2PThruUpdate(MTEnum.CalType myModel)
        {
            // gui for 2-port cal forces thru length to be equal
            // however, unequal thru length is not supported, so could be >1 thru
            // or, simply ignore the other thru, as for quad.
            DoubleVector zero = new DoubleVector(NPoints, 0);
            DoubleVector one = new DoubleVector(NPoints, 1);
            DoubleComplexVector A = new DoubleComplexVector(NPoints);
            DoubleComplexVector Acalc = new DoubleComplexVector(NPoints);
            DoubleComplexVector Tcalc = new DoubleComplexVector(NPoints);
            DoubleVector gdly = new DoubleVector(NPoints);
            //
            gdly = TwoPidC * ThruLength * FreqAdj;
            DoubleComplexVector Sper = new DoubleComplexVector(zero, gdly);
            Sper = NMathFunctions.Exp(Sper);
            // Doubling and then negating gdly makes Sper2 = e^(2i·g) and Sperneg = e^(−2i·g), not
            // e^(−i·g); with g = 0.5 these are e^(1.0i) and e^(−1.0i), whose product is 1.
            gdly = 2.0 * gdly;
            DoubleComplexVector Sper2 = new DoubleComplexVector(zero, gdly);
            Sper2 = NMathFunctions.Exp(Sper2);
            gdly = -gdly;
            DoubleComplexVector Sperneg = new DoubleComplexVector(zero, gdly);
            Sperneg = NMathFunctions.Exp(Sperneg);
            //
            // A
            //
            if (myModel == MTEnum.CalType.LRM)
            {
                A = (DoubleComplexVector)(sData[T11] - OCX[0]);
                // This solves measured = OCX[0] + OCX[2]·x/(1 − OCX[1]·x) for x: setting A =
                // OCX[2]·x/(1 − OCX[1]·x) gives x = A/(OCX[2] + OCX[1]·A), and a zero denominator
                // yields no finite value.
                Acalc = A / ((DoubleComplexVector)OCX[2] + (DoubleComplexVector)OCX[1] * A);
                // Multiplying by Sper2 shifts the solved reflection by the thru's doubled phase
                // before it is stored in OCX[4].
                Tcalc = Sper2 * Acalc;
                for (int i = 0; i < NPoints; i++)
                    OCX[4][i] = new FloatComplex(Tcalc[i].Real, Tcalc[i].Imag);
                // This reads OCX[4] immediately after it is written, so that store must come
                // first; because Sper2·Sperneg = 1, A·Sperneg on the next line equals OCX[1]·Acalc
                // apart from float rounding.
                A = (DoubleComplexVector)(OCX[1] * OCX[4]);
                // Transmission gets the one-way phase Sper and is scaled by (1 − OCX[1]·Acalc);
                // for example, a product of 0.1 gives a factor of 0.9.
                Tcalc = Sper * (DoubleComplexVector)sData[T21] * (1.0 - A * Sperneg);
                for (int i = 0; i < NPoints; i++)
                    OCX[3][i] = new FloatComplex(Tcalc[i].Real, Tcalc[i].Imag);
            }
            else
            {
                // This mirrors the LRM branch using OCX[6], OCX[7] and OCX[8], storing the
                // reflection in OCX[10].
                A = (DoubleComplexVector)(sData[T22] - OCX[6]);
                Acalc = A / ((DoubleComplexVector)OCX[8] + (DoubleComplexVector)OCX[7] * A);
                Tcalc = Sper2 * Acalc;
                for (int i = 0; i < NPoints; i++)
                    OCX[10][i] = new FloatComplex(Tcalc[i].Real, Tcalc[i].Imag);
                // OCX[10] was written just above, so this branch depends on that order in the same
                // way as the port-1 branch.
                A = (DoubleComplexVector)(OCX[10] * OCX[7]);
                Tcalc = Sper * (DoubleComplexVector)sData[T12] * (1.0 - A * Sperneg);
                for (int i = 0; i < NPoints; i++)
                    OCX[9][i] = new FloatComplex(Tcalc[i].Real, Tcalc[i].Imag);
            }
        }

        /// <summary>
        /// Both reflection rows are computed before either transmission row, because the S21 step
        /// reads OCX[4] and the S12 step reads OCX[10].
        /// </summary>
        protected void Perform_12T_ThruUpdate()
        { // from S2P of 2-port port1,port2 for the lrx4 case.
            DoubleVector zero = new DoubleVector(NPoints, 0);
            DoubleVector one = new DoubleVector(NPoints, 1);
            DoubleComplexVector A = new DoubleComplexVector(NPoints);
            DoubleComplexVector Acalc = new DoubleComplexVector(NPoints);
            DoubleComplexVector Tcalc = new DoubleComplexVector(NPoints);
            DoubleVector gdly = new DoubleVector(NPoints);
            //
            gdly = TwoPidC * ThruLength * FreqAdj;
            DoubleComplexVector Sper = new DoubleComplexVector(zero, gdly);
            Sper = NMathFunctions.Exp(Sper);
            gdly = 2.0 * gdly;
            DoubleComplexVector Sper2 = new DoubleComplexVector(zero, gdly);
            Sper2 = NMathFunctions.Exp(Sper2);
            gdly = -gdly;
            DoubleComplexVector Sperneg = new DoubleComplexVector(zero, gdly);
            Sperneg = NMathFunctions.Exp(Sperneg);
            //
            // port 2: A
            //
            A = (DoubleComplexVector)(sData[T22] - OCX[6]);
            Acalc = A / ((DoubleComplexVector)OCX[8] + (DoubleComplexVector)OCX[7] * A);
            Tcalc = Sper2 * Acalc;
            for (int i = 0; i < NPoints; i++)
                OCX[10][i] = new FloatComplex(Tcalc[i].Real, Tcalc[i].Imag);
            //
            // port 1: A
            //
            A = (DoubleComplexVector)(sData[T11] - OCX[0]);
            Acalc = A / ((DoubleComplexVector)OCX[2] + (DoubleComplexVector)OCX[1] * A);
            Tcalc = Sper2 * Acalc;
            for (int i = 0; i < NPoints; i++)
                OCX[4][i] = new FloatComplex(Tcalc[i].Real, Tcalc[i].Imag);
            //
            // S21
            //
            A = (DoubleComplexVector)(OCX[1] * OCX[4]);
            // This uses the same correction as the LRM branch: the one-way phase times (1 −
            // OCX[1]·Acalc), stored in OCX[3].
            Tcalc = Sper * (DoubleComplexVector)sData[T21] * (1.0 - A * Sperneg);
            for (int i = 0; i < NPoints; i++)
                OCX[3][i] = new FloatComplex(Tcalc[i].Real, Tcalc[i].Imag);
            //
            // S12
            //
            A = (DoubleComplexVector)(OCX[10] * OCX[7]);
            // This is the port-2 counterpart, which uses the OCX[10] value stored earlier in this
            // method and writes OCX[9].
            Tcalc = Sper * (DoubleComplexVector)sData[T12] * (1.0 - A * Sperneg);
            for (int i = 0; i < NPoints; i++)
                OCX[9][i] = new FloatComplex(Tcalc[i].Real, Tcalc[i].Imag);
        } // subroutine
    }
}
