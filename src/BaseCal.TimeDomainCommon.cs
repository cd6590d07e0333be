/*
 * Converts one trace's frequency-domain data into a time-domain response and extracts the
 * time-domain gate shape that goes with it. PerformTdCommon reads the sweep and time-domain setup
 * and picks low-pass, band-pass or notch-mode processing. It fetches per-trace windows, gates and
 * frequency lines through DataOutDBL, DataOutDV and DataOut, using keys built from a fixed prefix
 * plus the trace number, passes the math to myTD, and writes the results into the caller's list.
 * PerformTdCommonGate repeats only the gate extraction, testmmRefl picks an S-parameter type of
 * the kind those methods take, calcTdStop sets the low-pass time span, and CalDataIn pushes one
 * error term's coefficients into the same data store.
 */
namespace Rendalor.Calibration
{
    using AC_MiddleTierPublic;
    using AC_MiddleTierPublic.MTEnum;
    using AC_MiddleTierPublic.PostProcessing;
    using CenterSpace.NMath.Core;
    using System.Collections.Generic;
    public partial class BaseCal
    {
        /// <summary>
        /// Maps a mixed-mode setting to the S-parameter type used for the time-domain transform:
        /// the listed modes, including the integer constants cast to MixedModeEnum, give TDS_S11
        /// and every other mode gives TDS_S21.
        /// </summary>
        private MTEnum.TDSparamType testmmRefl(AC_MiddleTierPublic.MTEnum.MixedModeEnum mmode)
        {
            AC_MiddleTierPublic.MTEnum.TDSparamType tdSparamType = AC_MiddleTierPublic.MTEnum.TDSparamType.TDS_S21;

            switch (mmode)
            {
                case MTEnum.MixedModeEnum.MME_V1:
                case MTEnum.MixedModeEnum.MME_H1:
                case MTEnum.MixedModeEnum.MME_V1C1:
                case MTEnum.MixedModeEnum.MME_H1C1:
                case (MixedModeEnum)EP3L:
                case (MixedModeEnum)EP3S:
                case (MixedModeEnum)EX31:
                case (MixedModeEnum)EX32:
                case (MixedModeEnum)EX13:
                case (MixedModeEnum)EX23:
                case (MixedModeEnum)ED4:
                case (MixedModeEnum)ET14:
                case (MixedModeEnum)ET41:
                case (MixedModeEnum)ET24:
                case (MixedModeEnum)ET42:
                case (MixedModeEnum)ET34:
                case (MixedModeEnum)EP4L:
                case (MixedModeEnum)EP4S:
                case (MixedModeEnum)EX34:
                case (MixedModeEnum)EX41:
                case MixedModeEnum.MME_V1Compose:
                case MixedModeEnum.MME_H1Compose:
                case MixedModeEnum.MMReferee_V1V2:
                    tdSparamType = MTEnum.TDSparamType.TDS_S11;
                    break;

                default:
                    tdSparamType = MTEnum.TDSparamType.TDS_S21;
                    break;
            }
            return tdSparamType;
        }

        private void PerformTdCommon(ITimeDomain mtTD, TDSparamType mySparamType, TDTripDefinitionEnum myTrip, List<FloatComplex> myDataIn, List<FloatComplex> myDataOut, int myTrace, out List<FloatComplex> myGate)
        {

            // Every loop below runs over this sweep point count, so myDataIn and myDataOut must
            // hold at least numPoints entries; myDataOut is overwritten by index, not appended to.
            int numPoints = channelAccessPoint.FrequencySweep.NumPoints;

            double Low = mtTD.RangeSetup.Start;
            double high = mtTD.RangeSetup.Stop;
            TDModeEnum domainType = mtTD.DomainType;
            IReferencePlane referencePlane = channelAccessPoint.ReferencePlane;
            MTEnum.LineType lineType = referencePlane.LineType;
            MTEnum.TDWindowShapeEnum shape = mtTD.RangeSetup.Shape;

            // myGate is only filled in low-pass and band-pass modes when the gate function is
            // bandpass or notch; otherwise the caller gets an empty list.
            myGate = new List<FloatComplex>(numPoints);

            MTEnum.TDResponseEnum response = mtTD.RangeSetup.Response;
            MTEnum.TDDCTerm DCTerm = mtTD.RangeSetup.DCTerm;
            double otherDCValue = mtTD.RangeSetup.OtherValue;
            // With a user DC value, the impedance is turned into a reflection coefficient against
            // RefImpedance before it is handed to myTD; for example, 100 against 50 gives
            // (100-50)/(100+50) = 0.333 with a zero imaginary part.
            if (DCTerm == AC_MiddleTierPublic.MTEnum.TDDCTerm.TD_OTHER)
            {
                DoubleComplex other = (DoubleComplex)((otherDCValue - RefImpedance) / (otherDCValue + RefImpedance));
                myTD.DCValue(other.Real, other.Imag);
            }

            bool isPhaseImpulse = mtTD.RangeSetup.IsPhaseImpulse;
            int numTimePoints;
            DoubleComplexVector rawResponse;
            int nPts = numPoints;
            DoubleComplexVector timeResponse = new DoubleComplexVector(nPts);
            DoubleComplexVector stepResponse;
            bool isConventional = false;
            // Added to every gate sample copied into myGate; it does not change the gate applied
            // to the response data.
            double gateOffset = 1E-07;
            DoubleComplexVector freqData = new DoubleComplexVector(nPts);

            double[] freqList = new double[nPts];
            // FrequencyIndexes maps each sweep point to its entry in FrequencyList, so freqList
            // follows the active point order rather than the raw list order.
            for (int i = 0; i < nPts; i++)
            {
                freqList[i] = channelAccessPoint.FrequencyList[(int)channelAccessPoint.FrequencyIndexes[i]];
                freqData[i] = (DoubleComplex)myDataIn[i];
            }

            switch (domainType)
            {
                case TDModeEnum.TDM_LOWPASS:
                    {
                        // In low-pass mode the stored gate and the transform output sit on a time
                        // grid with about twice as many samples as the sweep, so both are read at
                        // every second index.
                        double[] timeDomainGate2 = new double[2 * nPts + 1];
                        if (mtTD.GateSetup.Function == TDGateFunctionEnum.TDG_BANDPASS)
                        {
                            // Only a bandpass gate is multiplied into the response below; a notch
                            // gate is still copied into myGate but leaves the response ungated.
                            isConventional = true;
                            timeDomainGate2 = DataOutDBL("TDGATELP" + myTrace);
                            int gateIndex = 0;
                            // Samples 0, 2, 4 and so on are taken, so with nPts = 3 the gate list
                            // holds elements 0, 2 and 4 of the stored array.
                            for (int n = 0; n < nPts; n++)
                            {
                                myGate.Add(new FloatComplex(timeDomainGate2[gateIndex] + gateOffset, 0.0));
                                gateIndex += 2;
                            }
                        }
                        else if (mtTD.GateSetup.Function == TDGateFunctionEnum.TDG_NOTCH)
                        {
                            isConventional = false;
                            timeDomainGate2 = DataOutDBL("TDGATELP" + myTrace);
                            int gateIndex = 0;
                            for (int n = 0; n < nPts; n++)
                            {
                                myGate.Add(new FloatComplex(timeDomainGate2[gateIndex] + gateOffset, 0.0));
                                gateIndex += 2;
                            }
                        }
                        DoubleVector lpWindow = DataOutDV("TDLPWINDOW" + myTrace);
                        TDExtrapolationMethodType extrapolationMethod = mtTD.RangeSetup.ExtrapolationMethod;

                        if (response == MTEnum.TDResponseEnum.TDR_IMPULSE)
                        {
                            // The stop time is stretched past the range stop so that the 2N+1
                            // point low-pass grid covers it; see calcTdStop.
                            double tdStop = calcTdStop(Low, high);
                            myTD.calcLowPass(nPts, mySparamType, myTrip, ref freqList, freqData, Low, tdStop, ref lpWindow, DCTerm, extrapolationMethod, out numTimePoints, out rawResponse);
                            if (isConventional)
                            {
                                // The gate is applied over all numTimePoints samples, so the
                                // stored gate array must be at least that long.
                                for (int i = 0; i < numTimePoints; i++)
                                {
                                    rawResponse[i] = rawResponse[i] * timeDomainGate2[i];
                                }
                            }
                            // Every second time sample is kept, matching the decimation used for
                            // the gate above.
                            int responseIndex = 0;
                            for (int i = 0; i < nPts; i++)
                            {
                                timeResponse[i] = rawResponse[responseIndex];
                                responseIndex += 2;
                            }
                        }
                        else
                        {
                            double tdStop = calcTdStop(Low, high);
                            myTD.calcLowPass(nPts, mySparamType, myTrip, ref freqList, freqData, Low, tdStop, ref lpWindow, DCTerm, extrapolationMethod, out numTimePoints, out rawResponse);
                            if (isConventional)
                            {
                                for (int i = 0; i < numTimePoints; i++)
                                {
                                    rawResponse[i] = rawResponse[i] * timeDomainGate2[i];
                                }
                            }
                            // The step response is built from the impulse result after gating, so
                            // a bandpass gate also shapes the step.
                            myTD.calcLowPassStep_Fast(nPts, mySparamType, myTrip, ref freqList, freqData, Low, tdStop, shape, DCTerm, numTimePoints, rawResponse, out stepResponse);
                            int responseIndex = 0;
                            for (int i = 0; i < nPts; i++)
                            {
                                timeResponse[i] = stepResponse[responseIndex];
                                responseIndex += 2;
                            }
                        }

                        // Results are narrowed from double to single precision when copied out.
                        for (int i = 0; i < nPts; i++)
                        {
                            myDataOut[i] = new FloatComplex(timeResponse[i].Real, timeResponse[i].Imag);
                        }
                        break;
                    }
                case TDModeEnum.TDM_BANDPASS:
                    {
                        // Band-pass data is on the sweep's own point grid, so the gate and the
                        // response are read index by index without decimation.
                        double[] timeDomainGate2 = new double[nPts];
                        if (mtTD.GateSetup.Function == TDGateFunctionEnum.TDG_BANDPASS)
                        {
                            isConventional = true;
                            timeDomainGate2 = DataOutDBL("TDGATEBP" + myTrace);
                            for (int n = 0; n < nPts - 1; n++)
                            {
                                myGate.Add(new FloatComplex(timeDomainGate2[n] + gateOffset, 0.0));
                            }
                            // The last gate entry repeats element nPts-2 instead of reading
                            // element nPts-1; this needs nPts of at least 2.
                            myGate.Add(new FloatComplex(timeDomainGate2[nPts - 2] + gateOffset, 0.0));
                        }
                        else if (mtTD.GateSetup.Function == TDGateFunctionEnum.TDG_NOTCH)
                        {
                            isConventional = false;
                            timeDomainGate2 = DataOutDBL("TDGATEBP" + myTrace);
                            for (int i = 0; i < nPts - 1; i++)
                            {
                                myGate.Add(new FloatComplex(timeDomainGate2[i] + gateOffset, 0.0));
                            }
                            myGate.Add(new FloatComplex(timeDomainGate2[nPts - 2] + gateOffset, 0.0));
                        }
                        DoubleVector bpWindow = DataOutDV("TDBPWINDOW" + myTrace);

                        if (isPhaseImpulse)
                        {
                            // Multi-line reference planes, or a harmonic sweep that is not
                            // uniform, use the dispersive transform with its own frequency line
                            // from TDROTFREQ instead of freqList.
                            if ((lineType == MTEnum.LineType.MTL) || (lineType == MTEnum.LineType.MTLTL) ||
                                ((channelAccessPoint.ActiveSweepType == SweepTypeEnum.Harmonic) && !m_isUniform))
                            {
                                double[] frequencyLine = new double[nPts];
                                frequencyLine = DataOutDBL("TDROTFREQ" + myTrace);
                                myTD.calcBandPassPhasorDisp(nPts, mySparamType, myTrip, ref frequencyLine, freqData, Low, high, ref bpWindow, out numTimePoints, out rawResponse);
                            }
                            else
                            {
                                myTD.calcBandPassPhasor(nPts, mySparamType, myTrip, ref freqList, freqData, Low, high, ref bpWindow, out numTimePoints, out rawResponse);
                            }
                            if (isConventional)
                            {
                                for (int i = 0; i < numTimePoints; i++)
                                {
                                    rawResponse[i] = rawResponse[i] * timeDomainGate2[i];
                                }
                            }
                            // Only the first nPts-1 transform samples are copied, and the final
                            // point repeats the one before it, so the output has one sample per
                            // sweep point.
                            for (int i = 0; i < nPts - 1; i++)
                                timeResponse[i] = rawResponse[i];

                            timeResponse[nPts - 1] = timeResponse[nPts - 2];
                        }
                        else
                        {
                            // Same dispersive-versus-plain choice as the phasor branch, but
                            // calling the magnitude band-pass routines.
                            if ((lineType == MTEnum.LineType.MTL) || (lineType == MTEnum.LineType.MTLTL) ||
                                ((channelAccessPoint.ActiveSweepType == SweepTypeEnum.Harmonic) && !m_isUniform))
                            {
                                double[] frequencyLine = new double[nPts];
                                frequencyLine = DataOutDBL("TDROTFREQ" + myTrace);
                                myTD.calcBandPassDisp(nPts, mySparamType, myTrip, ref frequencyLine, freqData, Low, high, ref bpWindow, out numTimePoints, out rawResponse);
                            }
                            else
                            {
                                myTD.calcBandPass(nPts, mySparamType, myTrip, ref freqList, freqData, Low, high, ref bpWindow, out numTimePoints, out rawResponse);
                            }
                            if (isConventional)
                            {
                                for (int i = 0; i < numTimePoints; i++)
                                {
                                    rawResponse[i] = rawResponse[i] * timeDomainGate2[i];
                                }
                            }
                            for (int i = 0; i < nPts - 1; i++)
                                timeResponse[i] = rawResponse[i];

                            timeResponse[nPts - 1] = timeResponse[nPts - 2];
                        }

                        for (int i = 0; i < nPts; i++)
                        {
                            myDataOut[i] = new FloatComplex(timeResponse[i].Real, timeResponse[i].Imag);
                        }
                        break;
                    }
                case TDModeEnum.TDM_NOTCH:
                    {
                        // Notch mode reads its gate span and notch flag from GateSetup rather than
                        // from the range settings used by the other modes.
                        double fgtStart = mtTD.GateSetup.Start;
                        double fgtStop = mtTD.GateSetup.Stop;
                        bool fgtNotch = mtTD.GateSetup.Notch;

                        DoubleComplexVector FO = new DoubleComplexVector();
                        DoubleComplexVector CO = new DoubleComplexVector();
                        double[] timeDomainGate2;

                        // The dispersive test is checked before IsHarmonicSweep, so a non-uniform
                        // harmonic sweep takes the band-pass dispersive path, not the low-pass
                        // one.
                        if ((lineType == MTEnum.LineType.MTL) || (lineType == MTEnum.LineType.MTLTL) ||
                            ((channelAccessPoint.ActiveSweepType == SweepTypeEnum.Harmonic) && !m_isUniform))
                        {
                            double[] frequencyLine = new double[nPts];
                            frequencyLine = DataOutDBL("TDROTFREQ" + myTrace);

                            DoubleVector dispFgtWindow = DataOutDV("FGTBPWINDOW" + myTrace);
                            timeDomainGate2 = DataOutDBL("FGTGATEBP" + myTrace);
                            // Each notch path loads a window, a gate and a stored complex vector
                            // under keys with the same trace number and hands them to myTD, which
                            // returns the gated result in CO.
                            DoubleComplexVector FDF = (DoubleComplexVector)DataOut("FGTCALBP" + myTrace);
                            myTD.calcBandPassFGT_Fast_Disp(nPts, mySparamType, myTrip, ref frequencyLine, freqData, Low, high, fgtStart, fgtStop, fgtNotch,
                                ref dispFgtWindow, ref timeDomainGate2, FDF, out numTimePoints, out CO);
                        }
                        else if (mtTD.IsHarmonicSweep)
                        {
                            DoubleVector lpFgtWindow = DataOutDV("FGTLPWINDOW" + myTrace);
                            timeDomainGate2 = DataOutDBL("FGTGATELP" + myTrace);
                            DoubleComplexVector FDF_vector = (DoubleComplexVector)DataOut("FGTCALLP" + myTrace);

                            myTD.calcLowPassFGT_Fast(nPts, mySparamType, myTrip, ref freqList, freqData, Low, high, fgtStart, fgtStop, fgtNotch,
                                ref lpFgtWindow, ref timeDomainGate2, DCTerm, FDF_vector, out numTimePoints, out CO);
                        }
                        else
                        {
                            DoubleVector bpFgtWindow = DataOutDV("FGTBPWINDOW" + myTrace);
                            timeDomainGate2 = DataOutDBL("FGTGATEBP" + myTrace);
                            DoubleComplexVector FDF_vector = (DoubleComplexVector)DataOut("FGTCALBP" + myTrace);
                            myTD.calcBandPassFGT_Fast(nPts, mySparamType, myTrip, ref freqList, freqData, Low, high, fgtStart, fgtStop, fgtNotch,
                                ref bpFgtWindow, ref timeDomainGate2, FDF_vector, out numTimePoints, out CO);
                        }
                        // CO must hold at least nPts entries; myGate is left empty in this mode.
                        for (int i = 0; i < nPts; i++)
                        {
                            myDataOut[i] = new FloatComplex(CO[i].Real, CO[i].Imag);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Rebuilds only the gate shape for a trace, with the same sampling as PerformTdCommon but
        /// regardless of the gate function; in any mode other than band-pass or low-pass the list
        /// comes back empty.
        /// </summary>
        private void PerformTdCommonGate(ITimeDomain mtTD, TDSparamType mySparamType, TDTripDefinitionEnum myTrip, int myTrace, out List<FloatComplex> myGate)
        {

            int numPoints = channelAccessPoint.FrequencySweep.NumPoints;

            double Low = mtTD.RangeSetup.Start;
            double high = mtTD.RangeSetup.Stop;
            TDModeEnum domainType = mtTD.DomainType;
            IReferencePlane referencePlane = channelAccessPoint.ReferencePlane;
            MTEnum.LineType lineType = referencePlane.LineType;
            MTEnum.TDWindowShapeEnum shape = mtTD.RangeSetup.Shape;

            myGate = new List<FloatComplex>(numPoints);
            double gateOffset = 1E-07;
            switch (domainType)
            {
                case TDModeEnum.TDM_BANDPASS:
                    {
                        double[] timeDomainGate2 = new double[numPoints];
                        // Band-pass gate: the first numPoints-1 samples are copied and the last is
                        // repeated, matching the time response layout in PerformTdCommon.
                        timeDomainGate2 = DataOutDBL("TDGATEBP" + myTrace);
                        for (int n = 0; n < numPoints - 1; n++)
                        {
                            myGate.Add(new FloatComplex(timeDomainGate2[n] + gateOffset, 0.0));
                        }
                        myGate.Add(new FloatComplex(timeDomainGate2[numPoints - 2] + gateOffset, 0.0));
                        break;
                    }
                case TDModeEnum.TDM_LOWPASS:
                    {
                        double[] timeDomainGate2 = new double[2 * numPoints + 1];
                        // Low-pass gate: every second sample of the 2N+1 style array is taken,
                        // matching the decimated low-pass response.
                        timeDomainGate2 = DataOutDBL("TDGATELP" + myTrace);
                        int gateIndex = 0;
                        for (int i = 0; i < numPoints; i++)
                        {
                            myGate.Add(new FloatComplex(timeDomainGate2[gateIndex + 0] + gateOffset, 0.0));
                            gateIndex += 2;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Gives the time at the last point of a 2N+1 grid whose spacing is half the range step,
        /// which works out to start + N/(N-1)·(stop-start); with NAppPoints = 201, start 0 and stop
        /// 10 ns, step = 0.05 ns, 403 points, and the result is 402 × 0.025 = 10.05 ns. NAppPoints
        /// must be greater than 1.
        /// </summary>
        private double calcTdStop(double startRange, double stopRange)
        {
            double step = (stopRange - startRange) / ((double)(this.NAppPoints - 1));
            int nTimePoints = (2 * this.NAppPoints) + 1;
            return ((nTimePoints - 1) * (step / 2.0)) + startRange;
        }

        /// <summary>
        /// Copies the first NPoints coefficients of the chosen error term from the channel's RF cal
        /// table into a vector and stores it through DataIn.
        /// </summary>
        public void CalDataIn(MTEnum.ErrorTerms myTerm)
        {
            try
            {
                FloatComplexVector vector = new FloatComplexVector(NPoints);

                for (int i = 0; i < NPoints; i++)
                {
                    vector[i] = channelAccessPoint.RFCalCoefficientsTable[myTerm].DataValue[i];
                }
                // The enum name is the storage key, so each error term has one slot, and calling
                // again for the same term passes the data under the same name.
                string dataName = myTerm.ToString();
                DataIn(dataName, vector);
            }
            catch
            {
                // Any failure in the lookup or in DataIn is replaced by a CalException with a
                // fixed message, and the original exception is not kept.
                throw new CalException("BaseCal.CalDataIn: Problem passing in Cal Coefficient Data");
            }
        }
    }
}
