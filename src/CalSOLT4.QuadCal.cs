/*
 * Derives error terms for a calibration across up to four ports from measured data in sData and
 * writes them into the OCX term vectors. Perform1P2PQuadCal first runs the one-port cal for the
 * port that Perform1PortForwardCals or Perform1PortReverseCals maps from CalPort. It then reads
 * the resulting OCX port terms to compute the EPyL/ETyx pair (forward) or the EPxL/ETxy pair
 * (reverse). Perform1P2PThruUpdate redoes only that thru pair for the T12 standard, using fixed
 * OCX indices and the OCX port terms as they stand. The remaining methods sequence port, thru and
 * isolation steps for the quad cal.
 */
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;

namespace Rendalor.Calibration
{
    internal partial class CalSOLT4 : BaseCal
    {
#region Quad port Methods

        /// <summary>
        /// Runs the one-port cal for one direction, then derives the two thru terms for that
        /// direction. The result depends on three inputs: threeTerm picks a model-based formula,
        /// and otherwise calMethod picks either a measured-reflection formula with thru-length
        /// phase correction or an open/short formula built from the standard's four S-parameter
        /// models.
        /// </summary>
        protected virtual void Perform1P2PQuadCal(AC_MiddleTierPublic.MTEnum.CalType myModel)
        {
            // pwr is all zeros, so each vector built from (pwr, phase) is purely imaginary, and
            // its Exp is a unit-magnitude phasor e^{j·phase}.
            DoubleVector pwr = new DoubleVector(NPoints, 0);
            DoubleVector corrNeg = new DoubleVector(NPoints, 1);
            DoubleComplexVector temp1 = new DoubleComplexVector(NPoints);
            DoubleComplexVector temp2 = new DoubleComplexVector(NPoints);
            DoubleComplexVector temp3 = new DoubleComplexVector(NPoints);
            DoubleVector phase = new DoubleVector(NPoints);

            // The first thru port selects which myThruLength entry sets the phase correction, and
            // it is also the port passed to init_Quad.
            MTEnum.CalPort thruPort = getThrus(0);
            init_Quad(thruPort);
            // Compute thru length term
            phase = TwoPidC * myThruLength[thruPort] * FreqAdj;
            // With θ = TwoPidC·length·FreqAdj per point, pCorrPlus = e^{jθ}, pCorrMult = e^{j2θ}
            // and pCorrNeg = e^{-j2θ}. At a point where θ = π/2 these are j, -1 and -1; at θ = 0
            // all three are 1 and the corrections vanish.
            DoubleComplexVector pCorrPlus = new DoubleComplexVector(pwr, phase);
            pCorrPlus = NMathFunctions.Exp(pCorrPlus);
            phase = 2 * phase;
            DoubleComplexVector pCorrMult = new DoubleComplexVector(pwr, phase);
            pCorrMult = NMathFunctions.Exp(pCorrMult);
            phase = -1 * phase;
            DoubleComplexVector pCorrNeg = new DoubleComplexVector(pwr, phase);
            pCorrNeg = NMathFunctions.Exp(pCorrNeg);

            // A three-term thru standard overrides calMethod, and its S-parameter models are used
            // instead of the measured-reflection or open/short paths.
            bool threeTerm = GetCalStandardModelComplexThru(strPort);

            // Any CalType other than FORWARD takes the reverse path.
            if (myModel == MTEnum.CalType.FORWARD)
            {
                // Perform the port cals.
                Perform1PortForwardCals(CalPort);
                // Perform the thru cals.
                if (!threeTerm)
                {
                    // Use the measured data directly for the modified short,
                    // as long as it is not a three term cal standard
                    if (calMethod == MTEnum.CalMethod.CALIBRATED_SHORT || calMethod == MTEnum.CalMethod.nullcal_C ||
                        calMethod == MTEnum.CalMethod.nullcal_LL || UseTrueThru)
                    {
                        // This de-embeds the measured reflection through the port terms: Γ = (Sxx
                        // − EDx) / (ETxx + EPxS·(Sxx − EDx)). If calMethod matches neither this
                        // group nor OPEN_SHORT, EPyL and ETyx keep whatever values they already
                        // hold.
                        temp1 = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);
                        temp2 = temp1 / ((DoubleComplexVector)OCX[ETxx] + (DoubleComplexVector)(OCX[EPxS]) * temp1);
                        // Rotates Γ by twice the thru's electrical length, e^{j2θ}, to give EPyL.
                        temp3 = pCorrMult * temp2;
                        // OCX vectors hold FloatComplex, so each double-precision point is
                        // narrowed to single precision as it is stored.
                        for (int i = 0; i < NPoints; i++) {OCX[EPyL][i] = new FloatComplex(temp3[i].Real, temp3[i].Imag);};

                        // The EPyL read back here already carries e^{j2θ}, so multiplying by
                        // pCorrNeg cancels it. ETyx is therefore e^{jθ}·Syx·(1 − EPxS·Γ), up to
                        // float rounding.
                        temp1 = (DoubleComplexVector)(OCX[EPxS] * OCX[EPyL]);
                        temp3 = pCorrPlus * (DoubleComplexVector)(sData[Tyx]) * (new DoubleComplex(1, 0) - temp1 * pCorrNeg);

                        for (int i = 0; i < NPoints; i++) {OCX[ETyx][i] = new FloatComplex(temp3[i].Real, temp3[i].Imag);};

                    }
                    else if (calMethod == MTEnum.CalMethod.OPEN_SHORT)
                    {
                        // Open/Short method.
                        DoubleComplexVector temp10 = (DoubleComplexVector)GetCalStandardModel(this.strPort11);
                        // The four models are the open/short standard's S11, S12, S21 and S22,
                        // read through strPort11, strPort12, strPort21 and strPort22.
                        DoubleComplexVector temp20 = (DoubleComplexVector)GetCalStandardModel(this.strPort12);
                        DoubleComplexVector temp30 = (DoubleComplexVector)GetCalStandardModel(this.strPort21);
                        DoubleComplexVector temp40 = (DoubleComplexVector)GetCalStandardModel(this.strPort22);
                        DoubleComplexVector temp5 = new DoubleComplexVector(NPoints);
                        DoubleComplexVector temp6 = new DoubleComplexVector(NPoints);

                        // temp5 is the standard's determinant, S11·S22 − S21·S12.
                        temp5 = (DoubleComplexVector)(temp10 * temp40 - temp30 * temp20);
                        temp1 = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);
                        // Numerator (M − EDx)(EPxS·S11 − 1) + ETxx·S11 and denominator (M −
                        // EDx)(EPxS·Δ − S22) + ETxx·Δ give EPyL directly. No thru-length phase
                        // factor is applied on this path.
                        temp2 = temp1 * (DoubleComplexVector)((DoubleComplexVector)OCX[EPxS] * temp10 - 1) + ((DoubleComplexVector)(OCX[ETxx]) * temp10);
                        temp3 = temp1 * (DoubleComplexVector)((DoubleComplexVector)OCX[EPxS] * temp5 - temp40) + ((DoubleComplexVector)(OCX[ETxx]) * temp5);
                        temp6 = temp2 / temp3;
                        for (int i = 0; i < NPoints; i++) { OCX[EPyL][i] = new FloatComplex(temp6[i].Real, temp6[i].Imag); }

                        // ETyx = −S12·Syx·ETxx divided by the same denominator, temp3, that was
                        // used for EPyL.
                        temp2 = -1 * temp20 * (DoubleComplexVector)(sData[Tyx]) * (DoubleComplexVector)(OCX[ETxx]);

                        temp6 = temp2 / temp3;
                        for (int i = 0; i < NPoints; i++) { OCX[ETyx][i] = new FloatComplex(temp6[i].Real, temp6[i].Imag); }

                    }
                }
                else
                {
                    // S11 comes from GetCalStandardModel_S11 and the transmission from
                    // GetCalStandardModel, each read twice. The formula below is the open/short
                    // one with S22 = S11 and S12 = S21, so the thru standard is treated as
                    // symmetric.
                    DoubleComplexVector temp0 = (DoubleComplexVector)GetCalStandardModel_S11(this.strPort);
                    DoubleComplexVector temp10 = (DoubleComplexVector)GetCalStandardModel(this.strPort);
                    DoubleComplexVector temp20 = (DoubleComplexVector)GetCalStandardModel(this.strPort);
                    DoubleComplexVector temp30 = (DoubleComplexVector)GetCalStandardModel_S11(this.strPort);

                    DoubleComplexVector temp4 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector temp5 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector temp6 = new DoubleComplexVector(NPoints);

                    // Δ = S11² − S21² for the symmetric standard. EPyL and ETyx then follow
                    // exactly as in the open/short branch, again without phase correction.
                    temp5 = (DoubleComplexVector)(temp0 * temp30 - temp20 * temp10);
                    temp4 = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);
                    temp2 = temp4 * (DoubleComplexVector)(temp0 * (DoubleComplexVector)OCX[EPxS] - 1) + ((DoubleComplexVector)(OCX[ETxx]) * temp0);
                    temp3 = temp4 * (DoubleComplexVector)(temp5 * (DoubleComplexVector)OCX[EPxS] - temp30) + ((DoubleComplexVector)(OCX[ETxx]) * temp5);
                    temp6 = temp2 / temp3;
                    for (int i = 0; i < NPoints; i++) { OCX[EPyL][i] = new FloatComplex(temp6[i].Real, temp6[i].Imag); }

                    temp2 = -1 * temp20 * (DoubleComplexVector)(sData[Tyx]) * (DoubleComplexVector)OCX[ETxx];

                    temp6 = temp2 / temp3;
                    for (int i = 0; i < NPoints; i++) { OCX[ETyx][i] = new FloatComplex(temp6[i].Real, temp6[i].Imag); }
                }
            }
            else
            { // REVERSE CAL
                // Perform the port cals.
                Perform1PortReverseCals(CalPort);
                // Perform the thru cals.
                if (!threeTerm)
                {
                    // Use the measured data directly for the modified short,
                    // as long as it is not a three term cal standard
                    if ((calMethod == MTEnum.CalMethod.CALIBRATED_SHORT || calMethod == MTEnum.CalMethod.nullcal_C) ||
                       calMethod == MTEnum.CalMethod.nullcal_LL || UseTrueThru)
                    {
                        // This mirrors the forward measured path using port y terms: Γ = (Syy −
                        // EDy) / (ETyy + EPyS·(Syy − EDy)), and EPxL = Γ·e^{j2θ}.
                        temp1 = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);
                        temp2 = temp1 / ((DoubleComplexVector)(OCX[ETyy]) + (DoubleComplexVector)(OCX[EPyS]) * temp1);
                        temp3 = pCorrMult * temp2;
                        for (int i = 0; i < NPoints; i++) { OCX[EPxL][i] = new FloatComplex(temp3[i].Real, temp3[i].Imag); }

                        // As in the forward path, pCorrNeg removes the e^{j2θ} already inside
                        // EPxL, so ETxy = e^{jθ}·Sxy·(1 − EPyS·Γ).
                        temp1 = (DoubleComplexVector)(OCX[EPxL] * OCX[EPyS]);
                        temp3 = pCorrPlus * (DoubleComplexVector)(sData[Txy]) * (new DoubleComplex(1, 0) - temp1 * pCorrNeg);
                        for (int i = 0; i < NPoints; i++) { OCX[ETxy][i] = new FloatComplex(temp3[i].Real, temp3[i].Imag); }
                    }
                    else if (calMethod == MTEnum.CalMethod.OPEN_SHORT)
                    {
                        // Open/Short method.
                        DoubleComplexVector temp10 = (DoubleComplexVector)GetCalStandardModel(this.strPort11);
                        DoubleComplexVector temp20 = (DoubleComplexVector)GetCalStandardModel(this.strPort12);
                        DoubleComplexVector temp30 = (DoubleComplexVector)GetCalStandardModel(this.strPort21);
                        DoubleComplexVector temp40 = (DoubleComplexVector)GetCalStandardModel(this.strPort22);
                        DoubleComplexVector temp5 = new DoubleComplexVector(NPoints);
                        DoubleComplexVector temp6 = new DoubleComplexVector(NPoints);

                        temp5 = (DoubleComplexVector)(temp10 * temp40 - temp30 * temp20);
                        temp1 = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);
                        // This is the open/short formula with the ports swapped. S22 takes S11's
                        // place in the numerator, S11 takes S22's place in the denominator, and
                        // S21 (temp30) replaces S12 in the transmission term.
                        temp2 = temp1 * (DoubleComplexVector)((DoubleComplexVector)OCX[EPyS] * temp40 - 1) + ((DoubleComplexVector)(OCX[ETyy]) * temp40);
                        temp3 = temp1 * (DoubleComplexVector)((DoubleComplexVector)OCX[EPyS] * temp5 - temp10) + ((DoubleComplexVector)(OCX[ETyy]) * temp5);
                        temp6 = temp2 / temp3;
                        for (int i = 0; i < NPoints; i++) { OCX[EPxL][i] = new FloatComplex(temp6[i].Real, temp6[i].Imag); }

                        temp2 = -1 * temp30 * (DoubleComplexVector)(sData[Txy]) * (DoubleComplexVector)(OCX[ETyy]);
                        temp6 = temp2 / temp3;
                        for (int i = 0; i < NPoints; i++) { OCX[ETxy][i] = new FloatComplex(temp6[i].Real, temp6[i].Imag); }
                    }
                }
                else
                {
                    // Because S11 and S22 come from the same model here, swapping temp30 and temp0
                    // relative to the forward branch leaves the numbers unchanged. Only the
                    // measurements and the port y terms differ.
                    DoubleComplexVector temp0 = (DoubleComplexVector)GetCalStandardModel_S11(this.strPort);
                    DoubleComplexVector temp10 = (DoubleComplexVector)GetCalStandardModel(this.strPort);
                    DoubleComplexVector temp20 = (DoubleComplexVector)GetCalStandardModel(this.strPort);
                    DoubleComplexVector temp30 = (DoubleComplexVector)GetCalStandardModel_S11(this.strPort);

                    DoubleComplexVector temp4 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector temp5 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector temp6 = new DoubleComplexVector(NPoints);

                    temp5 = (DoubleComplexVector)(temp0 * temp30 - temp20 * temp10);
                    temp4 = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);
                    temp2 = temp4 * (DoubleComplexVector)(temp30 * (DoubleComplexVector)OCX[EPyS] - 1) + ((DoubleComplexVector)(OCX[ETyy]) * temp30);
                    temp3 = temp4 * (DoubleComplexVector)(temp5 * (DoubleComplexVector)OCX[EPyS] - temp0) + ((DoubleComplexVector)(OCX[ETyy]) * temp5);
                    temp6 = temp2 / temp3;
                    for (int i = 0; i < NPoints; i++) { OCX[EPxL][i] = new FloatComplex(temp6[i].Real, temp6[i].Imag); }

                    temp2 = -1 * temp20 * (DoubleComplexVector)(sData[Txy]) * (DoubleComplexVector)OCX[ETyy];
                    temp6 = temp2 / temp3;
                    for (int i = 0; i < NPoints; i++) { OCX[ETxy][i] = new FloatComplex(temp6[i].Real, temp6[i].Imag); }

                }
            }
        }

        /// <summary>
        /// Maps CalPort to the port whose one-port cal precedes the forward thru terms, which is
        /// the lower-numbered port of a pair. For example, PORT12, PORT13 and PORT14 use port 1,
        /// and PORT34 uses port 3. A CalPort value not listed runs no cal.
        /// </summary>
        void Perform1PortForwardCals(MTEnum.CalPort calPort)
        {
            switch (calPort)
            {
                /* Forward Calibration */
                case MTEnum.CalPort.PORT1:
                case MTEnum.CalPort.PORT12:
                case MTEnum.CalPort.PORT13:
                case MTEnum.CalPort.PORT14:
                    Perform1PCal(1);
                    break;
                case MTEnum.CalPort.PORT2:
                case MTEnum.CalPort.PORT23:
                case MTEnum.CalPort.PORT24:
                    Perform1PCal(2);
                    break;
                case MTEnum.CalPort.PORT3:
                case MTEnum.CalPort.PORT34:
                    Perform1PCal(3);
                    break;
                case MTEnum.CalPort.PORT4:
                    Perform1PCal(4);
                    break;
            }
        }

        /// <summary>
        /// For reverse, a pair maps to its higher-numbered port. For example, PORT24 calibrates
        /// port 4 here, while the forward map uses port 2. A single port maps to itself, and an
        /// unlisted value runs nothing.
        /// </summary>
        void Perform1PortReverseCals(MTEnum.CalPort calPort)
        {
            switch (calPort)
            {
                case MTEnum.CalPort.PORT1:
                    Perform1PCal(1);
                    break;
                case MTEnum.CalPort.PORT2:
                case MTEnum.CalPort.PORT12:
                    Perform1PCal(2);
                    break;
                case MTEnum.CalPort.PORT3:
                case MTEnum.CalPort.PORT13:
                case MTEnum.CalPort.PORT23:
                    Perform1PCal(3);
                    break;
                case MTEnum.CalPort.PORT4:
                case MTEnum.CalPort.PORT14:
                case MTEnum.CalPort.PORT24:
                case MTEnum.CalPort.PORT34:
                    Perform1PCal(4);
                    break;
            }
        }

        /// <summary>
        /// Recomputes only the thru terms for the T12 standard using ThruLength. It runs no
        /// one-port cal and no calMethod check, so the OCX port terms must already be valid before
        /// the call.
        /// </summary>
        public void Perform1P2PThruUpdate(AC_MiddleTierPublic.MTEnum.CalType myModel)
        {
            DoubleVector pwr = new DoubleVector(NPoints, 0);
            DoubleVector corrNeg = new DoubleVector(NPoints, 1);
            DoubleComplexVector temp1 = new DoubleComplexVector(NPoints);
            DoubleComplexVector temp2 = new DoubleComplexVector(NPoints);
            DoubleComplexVector temp3 = new DoubleComplexVector(NPoints);
            DoubleVector phase = new DoubleVector(NPoints);

            // Compute thru length term
            phase = TwoPidC * ThruLength * FreqAdj;
            DoubleComplexVector pCorrPlus = new DoubleComplexVector(pwr, phase);
            pCorrPlus = NMathFunctions.Exp(pCorrPlus);
            phase = 2 * phase;
            DoubleComplexVector pCorrMult = new DoubleComplexVector(pwr, phase);
            pCorrMult = NMathFunctions.Exp(pCorrMult);
            phase = -1 * phase;
            DoubleComplexVector pCorrNeg = new DoubleComplexVector(pwr, phase);
            pCorrNeg = NMathFunctions.Exp(pCorrNeg);

            // The threeTerm branch below comes first, but its formulas match the three-term branch
            // of Perform1P2PQuadCal.
            bool threeTerm = GetCalStandardModelComplexThru("T12");

            if (myModel == MTEnum.CalType.FORWARD)
            {
                if (threeTerm)
                {
                    DoubleComplexVector temp0 = (DoubleComplexVector)GetCalStandardModel_S11("T12");
                    DoubleComplexVector temp10 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector temp20 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector temp30 = (DoubleComplexVector)GetCalStandardModel_S11("T12");

                    DoubleComplexVector temp4 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector temp5 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector temp6 = new DoubleComplexVector(NPoints);

                    temp5 = (DoubleComplexVector)(temp0 * temp30 - temp20 * temp10);
                    // OCX[0], OCX[1] and OCX[2] sit where EDx, EPxS and ETxx sit in the
                    // port-indexed formulas. OCX[4] receives the EPyL-position result and OCX[3]
                    // the ETyx-position result.
                    temp4 = (DoubleComplexVector)(sData[T11] - OCX[0]);
                    temp2 = temp4 * (DoubleComplexVector)(temp0 * (DoubleComplexVector)OCX[1] - 1) + ((DoubleComplexVector)(OCX[2]) * temp0);
                    temp3 = temp4 * (DoubleComplexVector)(temp5 * (DoubleComplexVector)OCX[1] - temp30) + ((DoubleComplexVector)(OCX[2]) * temp5);
                    temp6 = temp2 / temp3;
                    for (int i = 0; i < NPoints; i++) { OCX[4][i] = new FloatComplex(temp6[i].Real, temp6[i].Imag); }

                    temp2 = -1 * temp20 * (DoubleComplexVector)(sData[T21]) * (DoubleComplexVector)OCX[2];

                    temp6 = temp2 / temp3;
                    for (int i = 0; i < NPoints; i++) { OCX[3][i] = new FloatComplex(temp6[i].Real, temp6[i].Imag); }
                }
                else
                {
                    // Without a three-term standard, the measured-reflection formula with
                    // thru-length phase correction always applies. The open/short path is not
                    // available here.
                    temp1 = (DoubleComplexVector)(sData[T11] - OCX[0]);
                    temp2 = temp1 / ((DoubleComplexVector)(OCX[2]) + (DoubleComplexVector)(OCX[1]) * temp1);
                    temp3 = pCorrMult * temp2;
                    for (int i = 0; i < NPoints; i++) { OCX[4][i] = new FloatComplex(temp3[i].Real, temp3[i].Imag); }

                    temp1 = (DoubleComplexVector)(OCX[1] * OCX[4]);
                    temp3 = pCorrPlus * (DoubleComplexVector)(sData[T21]) * (new DoubleComplex(1, 0) - temp1 * pCorrNeg);
                    for (int i = 0; i < NPoints; i++) { OCX[3][i] = new FloatComplex(temp3[i].Real, temp3[i].Imag); }
                }
            }
            else
            { // REVERSE CAL   //
                // The reverse direction uses OCX[6], OCX[7] and OCX[8] as the EDy, EPyS and ETyy
                // positions, and writes OCX[10] and OCX[9]. Measurements come from T22 and T12.
                if (threeTerm)
                {
                    DoubleComplexVector temp0 = (DoubleComplexVector)GetCalStandardModel_S11("T12");
                    DoubleComplexVector temp10 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector temp20 = (DoubleComplexVector)GetCalStandardModel("T12");
                    DoubleComplexVector temp30 = (DoubleComplexVector)GetCalStandardModel_S11("T12");

                    DoubleComplexVector temp4 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector temp5 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector temp6 = new DoubleComplexVector(NPoints);

                    temp5 = (DoubleComplexVector)(temp0 * temp30 - temp10 * temp20);
                    temp4 = (DoubleComplexVector)(sData[T22] - OCX[6]);
                    temp2 = temp4 * (DoubleComplexVector)(temp30 * (DoubleComplexVector)OCX[7] - 1) + ((DoubleComplexVector)(OCX[8]) * temp30);
                    temp3 = temp4 * (DoubleComplexVector)(temp5 * (DoubleComplexVector)OCX[7] - temp0) + ((DoubleComplexVector)(OCX[8]) * temp5);
                    temp6 = temp2 / temp3;
                    for (int i = 0; i < NPoints; i++) { OCX[10][i] = new FloatComplex(temp6[i].Real, temp6[i].Imag); }

                    temp2 = -1 * temp20 * (DoubleComplexVector)(sData[T12]) * (DoubleComplexVector)OCX[8];
                    temp6 = temp2 / temp3;
                    for (int i = 0; i < NPoints; i++) { OCX[9][i] = new FloatComplex(temp6[i].Real, temp6[i].Imag); }
                }
                else
                {
                    // Γ = (S22 − OCX[6]) / (OCX[8] + OCX[7]·(S22 − OCX[6])) is rotated by e^{j2θ}
                    // into OCX[10]. The next step's pCorrNeg cancels that rotation, so OCX[9] =
                    // e^{jθ}·S12·(1 − OCX[7]·Γ).
                    temp1 = (DoubleComplexVector)(sData[T22] - OCX[6]);
                    temp2 = temp1 / ((DoubleComplexVector)(OCX[8]) + (DoubleComplexVector)(OCX[7]) * temp1);
                    temp3 = pCorrMult * temp2;
                    for (int i = 0; i < NPoints; i++) { OCX[10][i] = new FloatComplex(temp3[i].Real, temp3[i].Imag); }

                    temp1 = (DoubleComplexVector)(OCX[10] * OCX[7]);
                    temp3 = pCorrPlus * (DoubleComplexVector)(sData[T12]) * (new DoubleComplex(1, 0) - temp1 * pCorrNeg);
                    for (int i = 0; i < NPoints; i++) { OCX[9][i] = new FloatComplex(temp3[i].Real, temp3[i].Imag); }

                }
            }
        }

#endregion

#region 1step Quad/Dummy Methods
        /// <summary>
        /// The one-port cals run first, before the thru step, which is called here without a port
        /// argument.
        /// </summary>
        protected virtual void Perform_Quad_Cal()
        {
            Perform1PortCals(CalPort);
            PerformThruCals();
        }

        /// <summary>
        /// Same order as Perform_Quad_Cal, except that CalPort is also passed to the thru step.
        /// </summary>
        protected virtual void Perform_Quad_Cal_2port()
        {
            Perform1PortCals(CalPort);
            PerformThruCals(CalPort);
        }

        /// <summary>
        /// Runs isolation for all six port pairs among ports 1 to 4, in a fixed order from PORT12
        /// to PORT34.
        /// </summary>
        void Perform_Quad_Isolation()
        {
            PerformIsolationQuad(AC_MiddleTierPublic.MTEnum.CalPort.PORT12);
            PerformIsolationQuad(AC_MiddleTierPublic.MTEnum.CalPort.PORT13);
            PerformIsolationQuad(AC_MiddleTierPublic.MTEnum.CalPort.PORT14);
            PerformIsolationQuad(AC_MiddleTierPublic.MTEnum.CalPort.PORT23);
            PerformIsolationQuad(AC_MiddleTierPublic.MTEnum.CalPort.PORT24);
            PerformIsolationQuad(AC_MiddleTierPublic.MTEnum.CalPort.PORT34);
        }
#endregion
    }
}
