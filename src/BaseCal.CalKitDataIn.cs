/*
 * Turns calibration-kit descriptions into named model parameters and re-references four-port error
 * terms to arbitrary port impedances. The CalKitDataIn overloads are the entry points: one
 * dispatches on transmission-line type to store line properties in fields, and the other
 * dispatches on standard type to helpers that build a model name from a prefix plus a port suffix
 * and pass each value to SetCalStandardModelParam under fixed keys. ALRM_LoadInductance reads one
 * of those keys back. ArbitraryImpedanceTransform_q4 works on a range of points in an S-parameter
 * collection, rewriting sixteen error tables in place.
 */
using System;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;


namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        #region FOR ARBZ

        /// <summary>
        /// Re-references a 4x4 error matrix at each point from srtindex to srtindex + npoints - 1.
        /// It builds the matrix from sixteen tables, computes E' = T^-1 (E - G) (I - G E)^-1 T, and
        /// writes E' back into the same tables. G holds reflection terms for the impedances, and T
        /// holds scale terms. With npoints zero the loop does not run and the buffer is left
        /// unchanged. Any exception, including one from an inverse, surfaces as a CalException.
        /// </summary>
        public void ArbitraryImpedanceTransform_q4(ISparamDataCollection outputBuff, int srtindex, int npoints)
        {
            try
            {
                // The matrix size is fixed at four, so every matrix below is 4x4 and the sixteen
                // table reads and writes cover it completely.
                int numports = 4;
                int endind = srtindex + npoints;
                int ii;
                int numFreqs = NPorts;
                DoubleComplexMatrix errorBoxS21Old = new DoubleComplexMatrix(numports, numports);
                DoubleComplexMatrix errorBoxS21New = new DoubleComplexMatrix(numports, numports);
                DoubleComplexMatrix errorBoxS43New = new DoubleComplexMatrix(numports, numports);
                DoubleComplexMatrix oldCplr4ATFixtMat = new DoubleComplexMatrix(numports, numports);
                DoubleComplexMatrix newCplr4ATFixtMat = new DoubleComplexMatrix(numports, numports);
                DoubleComplexMatrix newCplr4ATFixtMatInv = new DoubleComplexMatrix(numports, numports);
                DoubleComplexMatrix idMat = new DoubleComplexMatrix(numports, numports);
                // The reference impedance is complex: RefImpedance is its real part and
                // RefReactance its imaginary part. Every reflection and scale term below is taken
                // against this value.
                DoubleComplex zRef = new DoubleComplex(RefImpedance, RefReactance);

                // Only the diagonal is set, so the identity relies on the off-diagonal entries
                // staying as constructed. The same holds for the G and T matrices, which also only
                // get diagonal writes.
                idMat[0, 0] = (DoubleComplex)1;
                idMat[1, 1] = (DoubleComplex)1;
                idMat[2, 2] = (DoubleComplex)1;
                idMat[3, 3] = (DoubleComplex)1;

                // The same index ii selects the point in every DataBuffer, so all sixteen tables
                // must be at least endind long.
                for (ii = srtindex; ii < endind; ii++)
                {
                    int ival = (int)m_freqMap[ii];

                    // The sixteen tables are loaded row by row into E. The writes after the
                    // product use exactly the same table-to-cell mapping, so each table receives
                    // the transformed value of its own cell; changing one mapping without the
                    // other would scatter results into the wrong tables.
                    errorBoxS21Old[0, 0] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)8].DataBuffer[ii];
                    errorBoxS21Old[0, 1] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)9].DataBuffer[ii];
                    errorBoxS21Old[0, 2] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)EX13].DataBuffer[ii];
                    errorBoxS21Old[0, 3] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)41].DataBuffer[ii];
                    errorBoxS21Old[1, 0] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)EP1L].DataBuffer[ii];
                    errorBoxS21Old[1, 1] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)EX12].DataBuffer[ii];
                    errorBoxS21Old[1, 2] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)EX23].DataBuffer[ii];
                    errorBoxS21Old[1, 3] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)42].DataBuffer[ii];
                    errorBoxS21Old[2, 0] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)ED4].DataBuffer[ii];
                    errorBoxS21Old[2, 1] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)ET14].DataBuffer[ii];
                    errorBoxS21Old[2, 2] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)ET41].DataBuffer[ii];
                    errorBoxS21Old[2, 3] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)43].DataBuffer[ii];
                    errorBoxS21Old[3, 0] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)44].DataBuffer[ii];
                    errorBoxS21Old[3, 1] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)45].DataBuffer[ii];
                    errorBoxS21Old[3, 2] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)46].DataBuffer[ii];
                    errorBoxS21Old[3, 3] = (DoubleComplex)outputBuff[(MTEnum.SparamTableEnum)47].DataBuffer[ii];

                    // G diagonal entries are reflection coefficients (Z - zRef)/(Z + zRef), using
                    // impedance entries 0 to 3. For example, Z = 100 and zRef = 50 give 50/150 =
                    // 1/3, while Z = zRef gives 0.
                    oldCplr4ATFixtMat[0, 0] = (m_ArbitraryImpedance[0] - zRef) / (m_ArbitraryImpedance[0] + zRef);
                    oldCplr4ATFixtMat[1, 1] = (m_ArbitraryImpedance[1] - zRef) / (m_ArbitraryImpedance[1] + zRef);
                    oldCplr4ATFixtMat[2, 2] = (m_ArbitraryImpedance[2] - zRef) / (m_ArbitraryImpedance[2] + zRef);
                    oldCplr4ATFixtMat[3, 3] = (m_ArbitraryImpedance[3] - zRef) / (m_ArbitraryImpedance[3] + zRef);

                    // T diagonal entries are sqrt(Re zRef / Re Z) * |Z / zRef| * 2 zRef / (Z +
                    // zRef), using the entries at arb1 to arb4. For example, Z = 100 and zRef = 50
                    // give sqrt(0.5) * 2 * 100/150 ≈ 0.943. Z = zRef gives 1 * 1 * 100/100 = 1, so
                    // if every impedance equals zRef, then T = I, G = 0 and E' = E.
                    newCplr4ATFixtMat[0, 0] = NMathFunctions.Sqrt(zRef.Real / (double)m_ArbitraryImpedance[arb1].Real) *
                        NMathFunctions.Abs(m_ArbitraryImpedance[arb1] / zRef) * 2.0 * zRef /
                        (m_ArbitraryImpedance[arb1] + zRef);
                    newCplr4ATFixtMat[1, 1] = NMathFunctions.Sqrt(zRef.Real / (double)m_ArbitraryImpedance[arb2].Real) *
                        NMathFunctions.Abs(m_ArbitraryImpedance[arb2] / zRef) * 2.0 * zRef /
                        (m_ArbitraryImpedance[arb2] + zRef);
                    newCplr4ATFixtMat[2, 2] = NMathFunctions.Sqrt(zRef.Real / (double)m_ArbitraryImpedance[arb3].Real) *
                        NMathFunctions.Abs(m_ArbitraryImpedance[arb3] / zRef) * 2.0 * zRef /
                        (m_ArbitraryImpedance[arb3] + zRef);
                    newCplr4ATFixtMat[3, 3] = NMathFunctions.Sqrt(zRef.Real / (double)m_ArbitraryImpedance[arb4].Real) *
                        NMathFunctions.Abs(m_ArbitraryImpedance[arb4] / zRef) * 2.0 * zRef /
                        (m_ArbitraryImpedance[arb4] + zRef);

                    // T is diagonal, so its inverse is the reciprocal of each diagonal entry. A
                    // zero impedance gives |Z / zRef| = 0, a zero entry and a singular matrix.
                    newCplr4ATFixtMatInv = myMatrixInverse(newCplr4ATFixtMat);

                    // The first factor is T^-1 (E - G). It is computed before the second factor
                    // because both read the unchanged E.
                    errorBoxS21New = NMathFunctions.Product(newCplr4ATFixtMatInv, errorBoxS21Old - oldCplr4ATFixtMat);
                    // The second factor is (I - G E)^-1 T. Matrix products do not commute, so the
                    // order of the factors here and in the final product must stay as written.
                    errorBoxS43New = idMat - NMathFunctions.Product(oldCplr4ATFixtMat, errorBoxS21Old);
                    errorBoxS43New = NMathFunctions.Product(myMatrixInverse(errorBoxS43New), newCplr4ATFixtMat);

                    // E' = [T^-1 (E - G)] * [(I - G E)^-1 T]. At this point errorBoxS21New holds
                    // the complete result for point ii.
                    errorBoxS21New = NMathFunctions.Product(errorBoxS21New, errorBoxS43New);

                    // Results are computed in double precision and stored as FloatComplex, so each
                    // value is narrowed to single precision on write-back. Because the transform
                    // overwrites its own input, running it twice on the same range applies it
                    // twice.
                    outputBuff[(MTEnum.SparamTableEnum)8].DataBuffer[ii] = new FloatComplex(errorBoxS21New[0, 0].Real,
                        errorBoxS21New[0, 0].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)9].DataBuffer[ii] = new FloatComplex(errorBoxS21New[0, 1].Real,
                        errorBoxS21New[0, 1].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)EX13].DataBuffer[ii] = new FloatComplex(errorBoxS21New[0, 2].Real,
                        errorBoxS21New[0, 2].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)41].DataBuffer[ii] = new FloatComplex(errorBoxS21New[0, 3].Real,
                        errorBoxS21New[0, 3].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)EP1L].DataBuffer[ii] = new FloatComplex(errorBoxS21New[1, 0].Real,
                        errorBoxS21New[1, 0].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)EX12].DataBuffer[ii] = new FloatComplex(errorBoxS21New[1, 1].Real,
                        errorBoxS21New[1, 1].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)EX23].DataBuffer[ii] = new FloatComplex(errorBoxS21New[1, 2].Real,
                        errorBoxS21New[1, 2].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)42].DataBuffer[ii] = new FloatComplex(errorBoxS21New[1, 3].Real,
                        errorBoxS21New[1, 3].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)ED4].DataBuffer[ii] = new FloatComplex(errorBoxS21New[2, 0].Real,
                        errorBoxS21New[2, 0].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)ET14].DataBuffer[ii] = new FloatComplex(errorBoxS21New[2, 1].Real,
                        errorBoxS21New[2, 1].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)ET41].DataBuffer[ii] = new FloatComplex(errorBoxS21New[2, 2].Real,
                        errorBoxS21New[2, 2].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)43].DataBuffer[ii] = new FloatComplex(errorBoxS21New[2, 3].Real,
                        errorBoxS21New[2, 3].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)44].DataBuffer[ii] = new FloatComplex(errorBoxS21New[3, 0].Real,
                        errorBoxS21New[3, 0].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)45].DataBuffer[ii] = new FloatComplex(errorBoxS21New[3, 1].Real,
                        errorBoxS21New[3, 1].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)46].DataBuffer[ii] = new FloatComplex(errorBoxS21New[3, 2].Real,
                        errorBoxS21New[3, 2].Imag);
                    outputBuff[(MTEnum.SparamTableEnum)47].DataBuffer[ii] = new FloatComplex(errorBoxS21New[3, 3].Real,
                        errorBoxS21New[3, 3].Imag);
                }
            }
            catch (Exception e)
            {
                // The caught exception is replaced by a CalException with a fixed message, so
                // callers see the same error whatever step failed.
                throw new CalException("BaseCal.ArbitraryImpedanceTransform: Processing Error");
            }

        }
        #endregion

        /// <summary>
        /// Routes a transmission-line property to the setter for its line type. Waveguide and
        /// Microstrip store the value. Coax, Stripline and any unlisted type return without change.
        /// </summary>
        public void CalKitDataIn(MTEnum.LineType myLineType, 
                                 MTEnum.LineTypeParameters myParam, 
                                 double myVal)
        {
            MTEnum.LineType wType = (MTEnum.LineType)myLineType;
      
            try
            {
                // Each case sets at most one field, so every call changes a single property and
                // needs no particular order relative to other calls.
                switch (wType)
                {                        
                    case MTEnum.LineType.Waveguide:
                        WaveGuideDataIn(myParam, myVal);
                        break;
                    case MTEnum.LineType.Microstrip:
                        MicroStripDataIn(myParam, myVal);
                        break;
                    case MTEnum.LineType.Coax: break;
                    case MTEnum.LineType.Stripline: break;
                }
            }
            catch
            { 
                // Any failure inside the dispatch is rethrown as a CalException.
                throw new CalException("BaseCal.CalKitDataIn: Problem passing in LineType data"); 
            }
        }

        /// <summary>
        /// Stores the waveguide cutoff or dielectric value. Any other parameter is ignored without
        /// an error, so a wrong parameter for this line type is silently dropped.
        /// </summary>
        protected void WaveGuideDataIn(
                                       MTEnum.LineTypeParameters myParam,
                                       double myVal)
        {
            MTEnum.LineTypeParameters wParam = (MTEnum.LineTypeParameters)myParam;
            switch (wParam)
            {
                case MTEnum.LineTypeParameters.CutOffFreq: WaveguideCutoff = myVal; break;
                case MTEnum.LineTypeParameters.Dielectric: WaveguideDielectric = myVal; break;
            }
        }
        
        /// <summary>
        /// Stores one of five microstrip properties in its matching field. Parameters outside these
        /// five are ignored without an error.
        /// </summary>
        protected void MicroStripDataIn(
                                        MTEnum.LineTypeParameters myParam, 
                                        double myVal)
        {
            MTEnum.LineTypeParameters wParam = (MTEnum.LineTypeParameters)myParam;
            switch (wParam)
            {
                case MTEnum.LineTypeParameters.EffectiveDielectric: MStripEffDielectric = myVal; break;
                case MTEnum.LineTypeParameters.Impedance: MStripImpedance = myVal; break;
                case MTEnum.LineTypeParameters.StripWidth: MStripStripWidth = myVal; break;
                case MTEnum.LineTypeParameters.SubstrateDielectric: MStripSubDielectric = myVal; break;
                case MTEnum.LineTypeParameters.SubstrateThickness: MStripSubThickness = myVal; break;
            }
        }

        public void AssurParamIn(
                                 MTEnum.AssuranceEnum myAssurParam, 
                                 MTEnum.CalPort myPort, 
                                 double myVal)
        {
            try
            {
                MTEnum.AssuranceEnum wAssur = (MTEnum.AssuranceEnum)myAssurParam;
                switch (wAssur)
                {
                    case MTEnum.AssuranceEnum.AsSigned_Calculated: break;
                    case MTEnum.AssuranceEnum.AsSigned_Limits: break;
                    case MTEnum.AssuranceEnum.ClosedBand_Calculated: break;
                    case MTEnum.AssuranceEnum.ClosedBand_Limit: break;
                    case MTEnum.AssuranceEnum.OpenBand_Limit: break;
                }
            }
            catch
            {
                throw new CalException("BaseCal.CalKitDataIn: Problem passing in Assurance data"); 
            }   
        }



        /// <summary>
        /// Reads the SLX value of the load model for the given port, named "L" plus the port
        /// suffix. LoadDataIn writes SLX for both the LZ and the SLX parameters, so a value passed
        /// as either one reads back here.
        /// </summary>
        public double ALRM_LoadInductance(MTEnum.CalPort myPort)
        {
            return GetCalStandardModelParam("L" + strPortConvert(myPort), "SLX");
        }

        /// <summary>
        /// Routes a standard's parameter to the helper for that standard, which picks a model-name
        /// prefix and parameter keys. Several standards share storage: both Uthru kinds write into
        /// the same "L" load model as Load, and both 2-port ArbZ kinds write into the "LL" model.
        /// </summary>
        public void CalKitDataIn(
                                 MTEnum.StdType myStandard, 
                                 MTEnum.StdParam myParam, 
                                 MTEnum.CalPort myPort, 
                                 double myVal)
        {
            try
            {
                // setupData_2 runs before every store, so its work always precedes the parameter
                // write, and any exception it raises is also reported as a CalException.
                setupData_2();
                MTEnum.StdType wStdParam = (MTEnum.StdType)myStandard;

                switch (wStdParam)
                {
                    case MTEnum.StdType.Load: LoadDataIn(myParam, myPort, myVal); break;
                    case MTEnum.StdType.Open: OpenDataIn(myParam, myPort, myVal); break;
                    case MTEnum.StdType.Short1: Short1DataIn(myParam, myPort, myVal); break;
                    case MTEnum.StdType.Short2: Short2DataIn(myParam, myPort, myVal); break;
                    case MTEnum.StdType.Short3: Short3DataIn(myParam, myPort, myVal); break;
                    case MTEnum.StdType.ThruRecip: ThruRecipDataIn(myParam, myPort, myVal); break;
                    // Device and the three Line standards share one helper, which takes the
                    // standard itself so it can build the model name from it.
                    case MTEnum.StdType.Device:
                    case MTEnum.StdType.Line1:
                    case MTEnum.StdType.Line2:
                    case MTEnum.StdType.Line3: DeviceLineDataIn(myStandard, myParam, myPort, myVal); break;
                    // Both Uthru kinds use the load helper, so their values go into the "L" model
                    // for the port and overwrite any load value set there with the same key.
                    case MTEnum.StdType.UthruOffset:
                    case MTEnum.StdType.UthruFlush: LoadDataIn(myParam, myPort, myVal); break;
                    // Both ArbZ kinds write into the same "LL" model for the port, so setting a
                    // parameter for one replaces the value held for the other.
                    case MTEnum.StdType.Load2PortArbZ:
                    case MTEnum.StdType.Open2PortArbZ: LoadDataInBand2(myParam, myPort, myVal); break;
                }
            }
            catch
            { 
                throw new CalException("BaseCal.CalKitDataIn: Problem passing in data"); 
            }
        }

        /// <summary>
        /// Writes one load-model parameter under the model name "L" plus the port suffix. Most
        /// cases map one parameter to one key. Unlisted parameters are ignored.
        /// </summary>
        private void LoadDataIn(MTEnum.StdParam myParam, MTEnum.CalPort myPort, double myVal)
        {
            switch (myParam)
            {
                case MTEnum.StdParam.Resistance:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "LOADRES", myVal);
                    break;
                case MTEnum.StdParam.Impedance:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "LINEIMP", myVal);
                    break;
                case MTEnum.StdParam.CZ:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "CZ", myVal);
                    break;
                case MTEnum.StdParam.C1:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "C1", myVal);
                    break;
                case MTEnum.StdParam.C2:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "C2", myVal);
                    break;
                case MTEnum.StdParam.C3:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "C3", myVal);
                    break;
                // LZ fans out to three keys, so LOADIND, LZ and SLX all hold the same value
                // afterwards. A later SLX call changes only SLX.
                case MTEnum.StdParam.LZ:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "LOADIND", myVal);
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "LZ", myVal);
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "SLX", myVal);
                    break;
                case MTEnum.StdParam.SLX:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "SLX", myVal);
                    break;
                case MTEnum.StdParam.L1:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "L1", myVal);
                    break;
                case MTEnum.StdParam.L2:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "L2", myVal);
                    break;
                case MTEnum.StdParam.L3:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "L3", myVal);
                    break;
                // Delay is stored under both LINEL and LINELZ.
                case MTEnum.StdParam.Delay:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "LINEL", myVal);
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "LINELZ", myVal);
                    break;
                case MTEnum.StdParam.LineL1:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "LINEL1", myVal);
                    break;
                case MTEnum.StdParam.LineL2:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "LINEL2", myVal);
                    break;
                case MTEnum.StdParam.LineL3:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "LINEL3", myVal);
                    break;
                // Only this helper handles CutOffFreq. The "LL" helper has no such case, so a
                // cutoff sent for the ArbZ standards is ignored.
                case MTEnum.StdParam.CutOffFreq:
                    SetCalStandardModelParam("L" + strPortConvert(myPort), "CUTOFF", myVal);
                    break;
            }
        }

        /// <summary>
        /// Uses the same key mapping as LoadDataIn under the model name "LL" plus the port suffix,
        /// with the same LZ and Delay fan-out. CutOffFreq and unlisted parameters are ignored.
        /// </summary>
        private void LoadDataInBand2(MTEnum.StdParam myParam, MTEnum.CalPort myPort, double myVal)
        {
            switch (myParam)
            {
                case MTEnum.StdParam.Resistance:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "LOADRES", myVal);
                    break;
                case MTEnum.StdParam.Impedance:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "LINEIMP", myVal);
                    break;
                case MTEnum.StdParam.CZ:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "CZ", myVal);
                    break;
                case MTEnum.StdParam.C1:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "C1", myVal);
                    break;
                case MTEnum.StdParam.C2:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "C2", myVal);
                    break;
                case MTEnum.StdParam.C3:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "C3", myVal);
                    break;
                case MTEnum.StdParam.LZ:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "LOADIND", myVal);
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "LZ", myVal);
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "SLX", myVal);
                    break;
                case MTEnum.StdParam.SLX:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "SLX", myVal);
                    break;
                case MTEnum.StdParam.L1:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "L1", myVal);
                    break;
                case MTEnum.StdParam.L2:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "L2", myVal);
                    break;
                case MTEnum.StdParam.L3:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "L3", myVal);
                    break;
                case MTEnum.StdParam.Delay:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "LINEL", myVal);
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "LINELZ", myVal);
                    break;
                case MTEnum.StdParam.LineL1:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "LINEL1", myVal);
                    break;
                case MTEnum.StdParam.LineL2:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "LINEL2", myVal);
                    break;
                case MTEnum.StdParam.LineL3:
                    SetCalStandardModelParam("LL" + strPortConvert(myPort), "LINEL3", myVal);
                    break;
            }
        }

        /// <summary>
        /// Writes open-standard capacitance terms and delay under the model name "O" plus the port
        /// suffix. Only these five parameters are taken.
        /// </summary>
        private void OpenDataIn(MTEnum.StdParam myParam, MTEnum.CalPort myPort, double myVal)
        {
            switch (myParam)
            {
                case MTEnum.StdParam.CZ:
                    SetCalStandardModelParam("O" + strPortConvert(myPort), "CZ", myVal);
                    break;
                case MTEnum.StdParam.C1:
                    SetCalStandardModelParam("O" + strPortConvert(myPort), "C1", myVal);
                    break;
                case MTEnum.StdParam.C2:
                    SetCalStandardModelParam("O" + strPortConvert(myPort), "C2", myVal);
                    break;
                case MTEnum.StdParam.C3:
                    SetCalStandardModelParam("O" + strPortConvert(myPort), "C3", myVal);
                    break;
                // For the open standard, Delay is stored under the key LO rather than a LINE key.
                case MTEnum.StdParam.Delay:
                    SetCalStandardModelParam("O" + strPortConvert(myPort), "LO", myVal);
                    break;
            }
        }

        /// <summary>
        /// Writes short-standard inductance terms and delay under the model name "S" plus the port
        /// suffix. Other parameters are ignored.
        /// </summary>
        private void Short1DataIn(MTEnum.StdParam myParam, MTEnum.CalPort myPort, double myVal)
        {
            MTEnum.StdParam wStdParam = (MTEnum.StdParam)myParam;
            switch (wStdParam)
            {
                case MTEnum.StdParam.LZ:
                    SetCalStandardModelParam("S" + strPortConvert(myPort), "LZ", myVal);
                    break;
                case MTEnum.StdParam.L1:
                    SetCalStandardModelParam("S" + strPortConvert(myPort), "L1", myVal);
                    break;
                case MTEnum.StdParam.L2:
                    SetCalStandardModelParam("S" + strPortConvert(myPort), "L2", myVal);
                    break;
                case MTEnum.StdParam.L3:
                    SetCalStandardModelParam("S" + strPortConvert(myPort), "L3", myVal);
                    break;
                // For each short standard, Delay is stored under LS.
                case MTEnum.StdParam.Delay:
                    SetCalStandardModelParam("S" + strPortConvert(myPort), "LS", myVal);
                    break;
            }

        }

        /// <summary>
        /// Does the same as Short1DataIn under the prefix "SS", so the second short keeps its own
        /// set of values per port.
        /// </summary>
        private void Short2DataIn(MTEnum.StdParam myParam, MTEnum.CalPort myPort, double myVal)
        {
            switch (myParam)
            {
                case MTEnum.StdParam.LZ:
                    SetCalStandardModelParam("SS" + strPortConvert(myPort), "LZ", myVal);
                    break;
                case MTEnum.StdParam.L1:
                    SetCalStandardModelParam("SS" + strPortConvert(myPort), "L1", myVal);
                    break;
                case MTEnum.StdParam.L2:
                    SetCalStandardModelParam("SS" + strPortConvert(myPort), "L2", myVal);
                    break;
                case MTEnum.StdParam.L3:
                    SetCalStandardModelParam("SS" + strPortConvert(myPort), "L3", myVal);
                    break;
                case MTEnum.StdParam.Delay:
                    SetCalStandardModelParam("SS" + strPortConvert(myPort), "LS", myVal);
                    break;
            }
        }

        /// <summary>
        /// Does the same as Short1DataIn under the prefix "SSS" for the third short.
        /// </summary>
        private void Short3DataIn(MTEnum.StdParam myParam, MTEnum.CalPort myPort, double myVal)
        {
            switch (myParam)
            {
                case MTEnum.StdParam.LZ:
                    SetCalStandardModelParam("SSS" + strPortConvert(myPort), "LZ", myVal);
                    break;
                case MTEnum.StdParam.L1:
                    SetCalStandardModelParam("SSS" + strPortConvert(myPort), "L1", myVal);
                    break;
                case MTEnum.StdParam.L2:
                    SetCalStandardModelParam("SSS" + strPortConvert(myPort), "L2", myVal);
                    break;
                case MTEnum.StdParam.L3:
                    SetCalStandardModelParam("SSS" + strPortConvert(myPort), "L3", myVal);
                    break;
                case MTEnum.StdParam.Delay:
                    SetCalStandardModelParam("SSS" + strPortConvert(myPort), "LS", myVal);
                    break;
            }
        }

        /// <summary>
        /// Writes reciprocal-thru parameters under the model name "T" plus the port suffix. Delay,
        /// Offset, FixedAttenuationFreq and Impedance map to LENGTH, LINELOSS, ATFREQ and
        /// LINEIMPED.
        /// </summary>
        private void ThruRecipDataIn(MTEnum.StdParam myParam, MTEnum.CalPort myPort, double myVal)
        {
            MTEnum.StdParam wStdParam = (MTEnum.StdParam)myParam;
            switch (wStdParam)
            {
                case MTEnum.StdParam.Delay:
                    SetCalStandardModelParam("T" + strPortConvert(myPort), "LENGTH", myVal);
                    // Besides the model parameter, the thru length is kept per port in
                    // myThruLength. The key check makes a repeat call replace the earlier value,
                    // because Add would throw on an existing key.
                    if (myThruLength.ContainsKey(myPort))
                        myThruLength[myPort] = myVal;
                    else
                        myThruLength.Add(myPort, myVal); 
                    break;
                case MTEnum.StdParam.Offset:
                    SetCalStandardModelParam("T" + strPortConvert(myPort), "LINELOSS", myVal);
                    break;
                case MTEnum.StdParam.FixedAttenuationFreq:
                    SetCalStandardModelParam("T" + strPortConvert(myPort), "ATFREQ", myVal);
                    break;
                case MTEnum.StdParam.Impedance:
                    SetCalStandardModelParam("T" + strPortConvert(myPort), "LINEIMPED", myVal);
                    break;
         
            }
        }

        /// <summary>
        /// Writes line or device parameters under a model name made of the standard's enum name
        /// plus a port-pair suffix. It uses the same four keys as the thru but without the length
        /// cache.
        /// </summary>
        private void DeviceLineDataIn(
                                      MTEnum.StdType myStandard, 
                                      MTEnum.StdParam myParam, 
                                      MTEnum.CalPort myPort, 
                                      double myVal)
        {
			// strPort is a field, not a local, and is overwritten on every call. P12 and any
			// unlisted port give an empty suffix, so those ports share one model name.
			strPort = "";
			if (myPort == MTEnum.CalPort.P12) { strPort = ""; }
			if (myPort == MTEnum.CalPort.P13) { strPort = "13"; }
			if (myPort == MTEnum.CalPort.P14) { strPort = "14"; }
			if (myPort == MTEnum.CalPort.P23) { strPort = "23"; }
			if (myPort == MTEnum.CalPort.P24) { strPort = "24"; }
			if (myPort == MTEnum.CalPort.P34) { strPort = "34"; }

            MTEnum.StdParam wStdParam = (MTEnum.StdParam)myParam;
            switch (wStdParam)
            {
                case MTEnum.StdParam.Delay:
					// An enum's ToString gives its member name, so Line1 with P23 becomes
					// "Line123", Device with P14 becomes "Device14", and Line1 with P12 stays
					// "Line1".
					SetCalStandardModelParam( ( (object) myStandard ).ToString() + strPort, "LENGTH", myVal );
					break;  
                case MTEnum.StdParam.Offset:
					SetCalStandardModelParam( ( (object) myStandard ).ToString() + strPort, "LINELOSS", myVal );
					break;
                case MTEnum.StdParam.FixedAttenuationFreq:
					SetCalStandardModelParam( ( (object) myStandard ).ToString() + strPort, "ATFREQ", myVal );
					break;
                case MTEnum.StdParam.Impedance:
					SetCalStandardModelParam( ( (object) myStandard ).ToString() + strPort, "LINEIMPED", myVal );
					break;
            }

        }



    }
}
