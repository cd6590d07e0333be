/*
 * Renormalizes calibrated S-parameter data from the single complex reference impedance
 * (RefImpedance + j·RefReactance) to the per-port impedances in m_ArbitraryImpedance, one
 * frequency point at a time, and picks mixed-mode port assignments for a trace. The parameterless
 * ArbitraryImpedanceTransform loads the S..c fields from the channel's S-parameter tables, derives
 * a start index and point count from CW mode or the post-processing parameters, then dispatches on
 * NPorts to the index-range overloads. The index-range methods read and overwrite those S..c
 * fields, so the fields must be loaded before they are called. At each point they compute S' =
 * A⁻¹(S − Γ)(I − ΓS)⁻¹A, where Γ and A are diagonal matrices built from the port impedances. Each
 * method turns any exception into a CalException with a fixed message.
 */
using System;
using CenterSpace.NMath.Core;


namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        #region Methods

        /// <summary>
        /// Applies the same per-point transform as ArbitraryImpedanceTransform(int, int), but only
        /// for a 2-port matrix, and passes the four 2-port arrays to DataIn under the names
        /// S11C..S22C.
        /// </summary>
        public void DJArbitraryImpedanceTransform(int srtindex, int npoints)
        {
            try
            {                
                // The end index is exclusive. For example, srtindex 10 and npoints 5 process
                // indices 10 through 14, so every S..c array and m_freqMap must hold at least
                // srtindex + npoints entries.
                int efftindex = srtindex + npoints;

                int portnumber = this.NPorts;
                DoubleComplexMatrix I = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix S = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix y = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix ax = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix tmpY = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix tmp1 = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix i_tmp1 = new DoubleComplexMatrix(portnumber, portnumber);

                I[0, 0] = new DoubleComplex(1.0);
                I[1, 1] = new DoubleComplex(1.0);

                DoubleComplex Ref_imp = new DoubleComplex(RefImpedance, RefReactance);

                for (int i = srtindex; i < efftindex; i++)
                {
                    int cur_freq = m_freqMap[i];

                    // For any port count other than 2, no point is transformed here, but the
                    // DataIn calls below still run on each pass of the loop.
                    if (portnumber == 2)
                    {
                        S[0, 0] = S11c[i];
                        S[0, 1] = S12c[i];
                        S[1, 0] = S21c[i];
                        S[1, 1] = S22c[i];

                        // Γ is a diagonal matrix of port reflection coefficients (Zk − Zref)/(Zk +
                        // Zref). For example, Zk = 100 and Zref = 50 give 50/150 = 0.333, and Zk =
                        // Zref gives 0. Γ does not depend on i, so it is the same at every point.
                        y[0, 0] = (m_ArbitraryImpedance[0] - Ref_imp) / (m_ArbitraryImpedance[0] + Ref_imp);
                        y[1, 1] = (m_ArbitraryImpedance[1] - Ref_imp) / (m_ArbitraryImpedance[1] + Ref_imp);

                        // A is a diagonal matrix with entries sqrt(Re Zk / Re Zref)·2·Zref/(Zk +
                        // Zref). For example, Zk = 100 and Zref = 50 give sqrt(2)·100/150 ≈ 0.943.
                        // If Zk equals Zref, then A = 1 and Γ = 0, so the transform returns S
                        // unchanged. A zero Re Zk makes that entry 0, and then A cannot be
                        // inverted.
                        tmp1[0, 0] = NMathFunctions.Sqrt((m_ArbitraryImpedance[0].Real / Ref_imp.Real))*2.0*Ref_imp/(m_ArbitraryImpedance[0] + Ref_imp);
                        tmp1[1, 1] = NMathFunctions.Sqrt((m_ArbitraryImpedance[1].Real / Ref_imp.Real))*2.0*Ref_imp/(m_ArbitraryImpedance[1] + Ref_imp);

                        // i_tmp1 first holds A⁻¹ and is then reused for A⁻¹(S − Γ). S − Γ must be
                        // formed before S is reassigned at the end of this chain.
                        i_tmp1 = myMatrixInverse(tmp1);

                        i_tmp1 = NMathFunctions.Product(i_tmp1, S - y);
                        tmpY = I - NMathFunctions.Product(y, S);
                        // Builds (I − ΓS)⁻¹A, so the final product is A⁻¹(S − Γ)(I − ΓS)⁻¹A.
                        ax = NMathFunctions.Product(myMatrixInverse(tmpY), tmp1);
                        S = NMathFunctions.Product(i_tmp1, ax);

                        // The double-precision result is narrowed back to FloatComplex and written
                        // over the input arrays at the same index.
                        S11c[i] = new FloatComplex(S[0, 0].Real, S[0, 0].Imag);
                        S12c[i] = new FloatComplex(S[0, 1].Real, S[0, 1].Imag);
                        S21c[i] = new FloatComplex(S[1, 0].Real, S[1, 0].Imag);
                        S22c[i] = new FloatComplex(S[1, 1].Real, S[1, 1].Imag);
                    }
                    // These calls sit inside the point loop, so DataIn receives the whole arrays
                    // once per processed point, after that point has been updated.
                    DataIn("S11C", this.S11c);
                    DataIn("S12C", this.S12c);
                    DataIn("S21C", this.S21c);
                    DataIn("S22C", this.S22c);
                }
            }
            catch
            {
                // Every failure inside the try, including index and inversion errors, is replaced
                // by this CalException, and the original exception is not attached.
                throw new CalException("BaseCal.ArbitraryImpedanceTransform: Processing Error");
            }
        }

        /// <summary>
        /// Entry point that fills the S..c fields from channelAccessPoint.SparamData, works out the
        /// index range, and runs the transform that matches the port count.
        /// </summary>
        public void ArbitraryImpedanceTransform()
        {
            try
            {
                // The 2-port tables are always loaded. The twelve extra fields are loaded only for
                // 4 ports.
                S11c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.S11].DataBuffer;
                S12c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.S12].DataBuffer;
                S21c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.S21].DataBuffer;
                S22c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.S22].DataBuffer;
                if (this.NPorts == 4)
                {
                    // The 4-port fields are filled from tables named P3L, E14, EP3L, E24, EP3S,
                    // EX31, EX32, E34, EX41, EX42, EX43 and S4A, in that order, for S13 through
                    // S44.
                    S13c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.P3L].DataBuffer;
                    S14c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.E14].DataBuffer;
                    S23c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.EP3L].DataBuffer;
                    S24c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.E24].DataBuffer;
                    S31c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.EP3S].DataBuffer;
                    S32c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.EX31].DataBuffer;
                    S33c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.EX32].DataBuffer;
                    S34c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.E34].DataBuffer;
                    S41c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.EX41].DataBuffer;
                    S42c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.EX42].DataBuffer;
                    S43c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.EX43].DataBuffer;
                    S44c = channelAccessPoint.SparamData[AC_MiddleTierPublic.MTEnum.SparamTableEnum.S4A].DataBuffer;
                }

                // stopindex is read but the range is set by startindex and npoints alone.
                int startindex = channelAccessPoint.PostProcessingParam.StartIndex;
                int stopindex = channelAccessPoint.PostProcessingParam.StopIndex;
                int npoints;
                // In CW mode the range always starts at index 0 and spans CwMode.NumPoints.
                if (channelAccessPoint.CwMode.IsCwOn)
                {
                    npoints = channelAccessPoint.CwMode.NumPoints;
                    startindex = 0;
                }
                else
                {
                    // This CalException is thrown inside the try, so the catch below replaces it
                    // with the generic "Processing Error" message.
                    if (channelAccessPoint.PostProcessingParam.ApplicationNumPoints > NPoints)
                    {
                        throw new CalException("BaseCal.ArbitraryImpedanceTransform: Problem in cal class - App Points > cal points");
                    }
                    else
                    {
                        // When the check passes, the count used is TotalNumPoints, not the
                        // ApplicationNumPoints value that was compared against NPoints.
                        npoints = channelAccessPoint.PostProcessingParam.TotalNumPoints;
                    }
                }

                // Only 2 and 4 ports are dispatched. Any other NPorts value returns without
                // transforming anything.
                if (NPorts == 2)
                {
                    ArbitraryImpedanceTransform(startindex, npoints);
                }

                else if (NPorts == 4)
                {
                    ArbitraryImpedanceTransform_q(startindex, npoints);
                }
            }
            catch
            {
                throw new CalException("BaseCal.ArbitraryImpedanceTransform: Processing Error");
            }
        }

        /// <summary>
        /// Uses the same range rules as the parameterless overload but does not load the S..c
        /// fields. Instead it forwards outputBuff with the range to the three-argument overloads.
        /// </summary>
        public void ArbitraryImpedanceTransform(AC_MiddleTierPublic.ISparamDataCollection outputBuff)
        {
            try
            {
                // The start index and point count are derived exactly as in
                // ArbitraryImpedanceTransform(), including the CW reset of the start to 0.
                int startindex = channelAccessPoint.PostProcessingParam.StartIndex;
                int stopindex = channelAccessPoint.PostProcessingParam.StopIndex;
                int npoints;
                if (channelAccessPoint.CwMode.IsCwOn)
                {
                    npoints = channelAccessPoint.CwMode.NumPoints;
                    startindex = 0;
                }
                else
                {
                    if (channelAccessPoint.PostProcessingParam.ApplicationNumPoints > NPoints)
                    {
                        throw new CalException("BaseCal.ArbitraryImpedanceTransform: Problem in cal class - App Points > cal points");
                    }
                    else
                    {
                        npoints = channelAccessPoint.PostProcessingParam.TotalNumPoints;
                    }
                }

                if (NPorts == 2)
                {
                    ArbitraryImpedanceTransform(outputBuff, startindex, npoints);
                }

                else if (NPorts == 4)
                {
                    ArbitraryImpedanceTransform_q(outputBuff, startindex, npoints);
                }
            }
            catch
            {
                // The App Points check above is also caught here, so callers only ever see this
                // message.
                throw new CalException("BaseCal.ArbitraryImpedanceTransform: Processing Error");
            }
        }

        /// <summary>
        /// Transforms each point in [srtindex, srtindex + npoints) for 2 or 4 ports, reading and
        /// overwriting the S..c fields in place. The caller must have loaded them, as
        /// ArbitraryImpedanceTransform() does.
        /// </summary>
        public void ArbitraryImpedanceTransform(int srtindex, int npoints)
        {
            try
            {
                int efftindex = srtindex + npoints;

                int portnumber = this.NPorts;
                DoubleComplexMatrix I = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix S = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix y = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix ax = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix tmpY = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix tmp1 = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix i_tmp1 = new DoubleComplexMatrix(portnumber, portnumber);

                I[0, 0] = new DoubleComplex(1.0);
                I[1, 1] = new DoubleComplex(1.0);

                // Re(Zref) is used as a divisor below, so a zero RefImpedance makes the scale
                // ratio non-finite.
                DoubleComplex Ref_imp = new DoubleComplex(RefImpedance, RefReactance);

                for (int i = srtindex; i < efftindex; i++)
                {
                    int cur_freq = m_freqMap[i];

                    // The 2-port branch uses only the first two entries of m_ArbitraryImpedance.
                    // Any port count other than 2 or 4 leaves the arrays untouched.
                    if (portnumber == 2)
                    {
                        S[0, 0] = S11c[i];
                        S[0, 1] = S12c[i];
                        S[1, 0] = S21c[i];
                        S[1, 1] = S22c[i];

                        y[0, 0] = (m_ArbitraryImpedance[0] - Ref_imp) / (m_ArbitraryImpedance[0] + Ref_imp);
                        y[1, 1] = (m_ArbitraryImpedance[1] - Ref_imp) / (m_ArbitraryImpedance[1] + Ref_imp);

                        tmp1[0, 0] = NMathFunctions.Sqrt((m_ArbitraryImpedance[0].Real / Ref_imp.Real)) * 2.0 * Ref_imp / (m_ArbitraryImpedance[0] + Ref_imp);
                        tmp1[1, 1] = NMathFunctions.Sqrt((m_ArbitraryImpedance[1].Real / Ref_imp.Real)) * 2.0 * Ref_imp / (m_ArbitraryImpedance[1] + Ref_imp);

                        i_tmp1 = myMatrixInverse(tmp1);

                        i_tmp1 = NMathFunctions.Product(i_tmp1, S - y);
                        tmpY = I - NMathFunctions.Product(y, S);
                        ax = NMathFunctions.Product(myMatrixInverse(tmpY), tmp1);
                        S = NMathFunctions.Product(i_tmp1, ax);

                        S11c[i] = new FloatComplex(S[0, 0].Real,S[0, 0].Imag);
                        S12c[i] = new FloatComplex(S[0, 1].Real,S[0, 1].Imag);
                        S21c[i] = new FloatComplex(S[1, 0].Real,S[1, 0].Imag);
                        S22c[i] = new FloatComplex(S[1, 1].Real, S[1, 1].Imag);
                    }
                    else if (portnumber == 4)
                    {
                        // These two entries are set again on every point. Repeating the assignment
                        // changes nothing after the first pass.
                        I[2, 2] = new DoubleComplex(1.0);
                        I[3, 3] = new DoubleComplex(1.0);

                        // The matrix is filled row by row from the sixteen arrays: row r holds
                        // Sr1..Sr4, so S[r−1, c−1] = Src[i].
                        S[0, 0] = S11c[i];
                        S[0, 1] = S12c[i];
                        S[0, 2] = S13c[i];
                        S[0, 3] = S14c[i];
                        S[1, 0] = S21c[i];
                        S[1, 1] = S22c[i];
                        S[1, 2] = S23c[i];
                        S[1, 3] = S24c[i];
                        S[2, 0] = S31c[i];
                        S[2, 1] = S32c[i];
                        S[2, 2] = S33c[i];
                        S[2, 3] = S34c[i];
                        S[3, 0] = S41c[i];
                        S[3, 1] = S42c[i];
                        S[3, 2] = S43c[i];
                        S[3, 3] = S44c[i];

                        // Each of the four ports has its own Γ entry from
                        // m_ArbitraryImpedance[0..3], so that array needs at least four entries
                        // for a 4-port transform.
                        y[0, 0] = (m_ArbitraryImpedance[0] - Ref_imp) / (m_ArbitraryImpedance[0] + Ref_imp);
                        y[1, 1] = (m_ArbitraryImpedance[1] - Ref_imp) / (m_ArbitraryImpedance[1] + Ref_imp);
                        y[2, 2] = (m_ArbitraryImpedance[2] - Ref_imp) / (m_ArbitraryImpedance[2] + Ref_imp);
                        y[3, 3] = (m_ArbitraryImpedance[3] - Ref_imp) / (m_ArbitraryImpedance[3] + Ref_imp);

                        // Each entry follows the same scale formula as in the 2-port branch. A
                        // port whose impedance equals Zref gets an entry of 1, so that port is
                        // left unscaled.
                        tmp1[0, 0] = NMathFunctions.Sqrt((m_ArbitraryImpedance[0].Real / Ref_imp.Real)) * 2.0 * Ref_imp / (m_ArbitraryImpedance[0] + Ref_imp);
                        tmp1[1, 1] = NMathFunctions.Sqrt((m_ArbitraryImpedance[1].Real / Ref_imp.Real)) * 2.0 * Ref_imp / (m_ArbitraryImpedance[1] + Ref_imp);
                        tmp1[2, 2] = NMathFunctions.Sqrt((m_ArbitraryImpedance[2].Real / Ref_imp.Real)) * 2.0 * Ref_imp / (m_ArbitraryImpedance[2] + Ref_imp);
                        tmp1[3, 3] = NMathFunctions.Sqrt((m_ArbitraryImpedance[3].Real / Ref_imp.Real)) * 2.0 * Ref_imp / (m_ArbitraryImpedance[3] + Ref_imp);

                        // The product order matches the 2-port case: A⁻¹(S − Γ), then (I − ΓS)⁻¹A,
                        // then their product.
                        i_tmp1 = myMatrixInverse(tmp1);

                        i_tmp1 = NMathFunctions.Product(i_tmp1, S - y);
                        tmpY = I - NMathFunctions.Product(y, S);
                        ax = NMathFunctions.Product(myMatrixInverse(tmpY), tmp1);
                        S = NMathFunctions.Product(i_tmp1, ax);

                        // All sixteen results are narrowed to FloatComplex and written back at
                        // index i, replacing the inputs for that point.
                        S11c[i] = new FloatComplex(S[0, 0].Real, S[0, 0].Imag);
                        S12c[i] = new FloatComplex(S[0, 1].Real, S[0, 1].Imag);
                        S13c[i] = new FloatComplex(S[0, 2].Real, S[0, 2].Imag);
                        S14c[i] = new FloatComplex(S[0, 3].Real, S[0, 3].Imag);
                        S21c[i] = new FloatComplex(S[1, 0].Real, S[1, 0].Imag);
                        S22c[i] = new FloatComplex(S[1, 1].Real, S[1, 1].Imag);
                        S23c[i] = new FloatComplex(S[1, 2].Real, S[1, 2].Imag);
                        S24c[i] = new FloatComplex(S[1, 3].Real, S[1, 3].Imag);
                        S31c[i] = new FloatComplex(S[2, 0].Real, S[2, 0].Imag);
                        S32c[i] = new FloatComplex(S[2, 1].Real, S[2, 1].Imag);
                        S33c[i] = new FloatComplex(S[2, 2].Real, S[2, 2].Imag);
                        S34c[i] = new FloatComplex(S[2, 3].Real, S[2, 3].Imag);
                        S41c[i] = new FloatComplex(S[3, 0].Real, S[3, 0].Imag);
                        S42c[i] = new FloatComplex(S[3, 1].Real, S[3, 1].Imag);
                        S43c[i] = new FloatComplex(S[3, 2].Real, S[3, 2].Imag);
                        S44c[i] = new FloatComplex(S[3, 3].Real, S[3, 3].Imag);
                    }
                }
            }

            catch
            {
                throw new CalException("BaseCal.ArbitraryImpedanceTransform: Processing Error");
            }
        }

        /// <summary>
        /// Carries out the same per-point computation as ArbitraryImpedanceTransform(int, int) for
        /// 2 and 4 ports. ArbitraryImpedanceTransform() calls this variant when NPorts is 4.
        /// </summary>
        public void ArbitraryImpedanceTransform_q(int srtindex, int npoints)
        {
            try
            {
                // The range is exclusive at the end, so srtindex 0 and npoints 201 cover indices 0
                // to 200.
                int efftindex = srtindex + npoints;

                int portnumber = this.NPorts;
                DoubleComplexMatrix I = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix S = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix y = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix ax = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix tmpY = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix tmp1 = new DoubleComplexMatrix(portnumber, portnumber);
                DoubleComplexMatrix i_tmp1 = new DoubleComplexMatrix(portnumber, portnumber);

                I[0, 0] = new DoubleComplex(1.0);
                I[1, 1] = new DoubleComplex(1.0);

                DoubleComplex Ref_imp = new DoubleComplex(RefImpedance, RefReactance);

                for (int i = srtindex; i < efftindex; i++)
                {
                    int cur_freq = m_freqMap[i];

                    if (portnumber == 2)
                    {
                        S[0, 0] = S11c[i];
                        S[0, 1] = S12c[i];
                        S[1, 0] = S21c[i];
                        S[1, 1] = S22c[i];

                        y[0, 0] = (m_ArbitraryImpedance[0] - Ref_imp) / (m_ArbitraryImpedance[0] + Ref_imp);
                        y[1, 1] = (m_ArbitraryImpedance[1] - Ref_imp) / (m_ArbitraryImpedance[1] + Ref_imp);

                        tmp1[0, 0] = NMathFunctions.Sqrt((m_ArbitraryImpedance[0].Real / Ref_imp.Real)) * 2.0 * Ref_imp / (m_ArbitraryImpedance[0] + Ref_imp);
                        tmp1[1, 1] = NMathFunctions.Sqrt((m_ArbitraryImpedance[1].Real / Ref_imp.Real)) * 2.0 * Ref_imp / (m_ArbitraryImpedance[1] + Ref_imp);

                        i_tmp1 = myMatrixInverse(tmp1);

                        i_tmp1 = NMathFunctions.Product(i_tmp1, S - y);
                        tmpY = I - NMathFunctions.Product(y, S);
                        ax = NMathFunctions.Product(myMatrixInverse(tmpY), tmp1);
                        S = NMathFunctions.Product(i_tmp1, ax);

                        S11c[i] = new FloatComplex(S[0, 0].Real, S[0, 0].Imag);
                        S12c[i] = new FloatComplex(S[0, 1].Real, S[0, 1].Imag);
                        S21c[i] = new FloatComplex(S[1, 0].Real, S[1, 0].Imag);
                        S22c[i] = new FloatComplex(S[1, 1].Real, S[1, 1].Imag);
                    }
                    else if (portnumber == 4)
                    {
                        // I[2, 2] and I[3, 3] are set before I − ΓS is formed, so the 4-port
                        // identity is complete when it is used.
                        I[2, 2] = new DoubleComplex(1.0);
                        I[3, 3] = new DoubleComplex(1.0);

                        S[0, 0] = S11c[i];
                        S[0, 1] = S12c[i];
                        S[0, 2] = S13c[i];
                        S[0, 3] = S14c[i];
                        S[1, 0] = S21c[i];
                        S[1, 1] = S22c[i];
                        S[1, 2] = S23c[i];
                        S[1, 3] = S24c[i];
                        S[2, 0] = S31c[i];
                        S[2, 1] = S32c[i];
                        S[2, 2] = S33c[i];
                        S[2, 3] = S34c[i];
                        S[3, 0] = S41c[i];
                        S[3, 1] = S42c[i];
                        S[3, 2] = S43c[i];
                        S[3, 3] = S44c[i];

                        y[0, 0] = (m_ArbitraryImpedance[0] - Ref_imp) / (m_ArbitraryImpedance[0] + Ref_imp);
                        y[1, 1] = (m_ArbitraryImpedance[1] - Ref_imp) / (m_ArbitraryImpedance[1] + Ref_imp);
                        y[2, 2] = (m_ArbitraryImpedance[2] - Ref_imp) / (m_ArbitraryImpedance[2] + Ref_imp);
                        y[3, 3] = (m_ArbitraryImpedance[3] - Ref_imp) / (m_ArbitraryImpedance[3] + Ref_imp);

                        tmp1[0, 0] = NMathFunctions.Sqrt((m_ArbitraryImpedance[0].Real / Ref_imp.Real)) * 2.0 * Ref_imp / (m_ArbitraryImpedance[0] + Ref_imp);
                        tmp1[1, 1] = NMathFunctions.Sqrt((m_ArbitraryImpedance[1].Real / Ref_imp.Real)) * 2.0 * Ref_imp / (m_ArbitraryImpedance[1] + Ref_imp);
                        tmp1[2, 2] = NMathFunctions.Sqrt((m_ArbitraryImpedance[2].Real / Ref_imp.Real)) * 2.0 * Ref_imp / (m_ArbitraryImpedance[2] + Ref_imp);
                        tmp1[3, 3] = NMathFunctions.Sqrt((m_ArbitraryImpedance[3].Real / Ref_imp.Real)) * 2.0 * Ref_imp / (m_ArbitraryImpedance[3] + Ref_imp);

                        // tmp1 is diagonal, so its inverse is the diagonal of reciprocals, and
                        // each must be nonzero.
                        i_tmp1 = myMatrixInverse(tmp1);

                        i_tmp1 = NMathFunctions.Product(i_tmp1, S - y);
                        tmpY = I - NMathFunctions.Product(y, S);
                        ax = NMathFunctions.Product(myMatrixInverse(tmpY), tmp1);
                        S = NMathFunctions.Product(i_tmp1, ax);

                        S11c[i] = new FloatComplex(S[0, 0].Real, S[0, 0].Imag);
                        S12c[i] = new FloatComplex(S[0, 1].Real, S[0, 1].Imag);
                        S13c[i] = new FloatComplex(S[0, 2].Real, S[0, 2].Imag);
                        S14c[i] = new FloatComplex(S[0, 3].Real, S[0, 3].Imag);
                        S21c[i] = new FloatComplex(S[1, 0].Real, S[1, 0].Imag);
                        S22c[i] = new FloatComplex(S[1, 1].Real, S[1, 1].Imag);
                        S23c[i] = new FloatComplex(S[1, 2].Real, S[1, 2].Imag);
                        S24c[i] = new FloatComplex(S[1, 3].Real, S[1, 3].Imag);
                        S31c[i] = new FloatComplex(S[2, 0].Real, S[2, 0].Imag);
                        S32c[i] = new FloatComplex(S[2, 1].Real, S[2, 1].Imag);
                        S33c[i] = new FloatComplex(S[2, 2].Real, S[2, 2].Imag);
                        S34c[i] = new FloatComplex(S[2, 3].Real, S[2, 3].Imag);
                        S41c[i] = new FloatComplex(S[3, 0].Real, S[3, 0].Imag);
                        S42c[i] = new FloatComplex(S[3, 1].Real, S[3, 1].Imag);
                        S43c[i] = new FloatComplex(S[3, 2].Real, S[3, 2].Imag);
                        S44c[i] = new FloatComplex(S[3, 3].Real, S[3, 3].Imag);
                    }
                }
            }

            catch
            {
                // Any failure, such as a short S..c array or m_ArbitraryImpedance, surfaces only
                // as this fixed-message CalException.
                throw new CalException("BaseCal.ArbitraryImpedanceTransform: Processing Error");
            }
        }

        /// <summary>
        /// Reads the mixed-mode settings of the given trace and chooses how ports are assigned from
        /// its mixed-mode type.
        /// </summary>
        public void PerformMixedModeInit(Int32 trace)
        {
            try
            {
                AC_MiddleTierPublic.MTEnum.MixedModeType mmType;
                AC_MiddleTierPublic.MTEnum.MixedModePortPairEnum Pair1;
                AC_MiddleTierPublic.MTEnum.MixedModePortPairEnum Pair2;
                AC_MiddleTierPublic.MTEnum.MixedModeSingleEndedPortEnum SingletonPort1;
                AC_MiddleTierPublic.MTEnum.MixedModeSingleEndedPortEnum SingletonPort2;

                // The trace index goes straight into TraceCollection, so it must be a valid trace
                // of this channel. All five settings are read whatever the type turns out to be.
                mmType = channelAccessPoint.TraceCollection[trace].MixedMode.Type;
                Pair1 = channelAccessPoint.TraceCollection[trace].MixedMode.Pair1;
                Pair2 = channelAccessPoint.TraceCollection[trace].MixedMode.Pair2;
                SingletonPort1 = channelAccessPoint.TraceCollection[trace].MixedMode.SingleEndedPort1;
                SingletonPort2 = channelAccessPoint.TraceCollection[trace].MixedMode.SingleEndedPort2;

                // A 4-port non-reduced type uses both pairs. A 2-single-ended-plus-1-pair
                // non-reduced type uses only Pair1. Every other type goes to
                // setSingletonAssignments with Pair1 and both single-ended ports.
                if (mmType == AC_MiddleTierPublic.MTEnum.MixedModeType.MMMTE_4_PORT_NON_REDUCED)
                {
                    this.setPairAssignments(trace, Pair1, Pair2);
                }
                else if (mmType == AC_MiddleTierPublic.MTEnum.MixedModeType.MMMTE_2_SINGLE_END_N_1_PAIR_NON_REDUCED)
                {
                    this.set1PairAssignments(trace, Pair1);
                }
                else
                    this.setSingletonAssignments(trace, Pair1, SingletonPort1, SingletonPort2);
            }
            catch
            {
                // Errors from reading the trace settings or from the assignment calls are all
                // reported as this one CalException.
                throw new CalException("BaseCal.PerformMixedModeInit: Processing Error");
            }
        }

        #endregion
    }
}
