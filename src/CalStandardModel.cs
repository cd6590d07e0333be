/*
 * Turns named calibration parameters into per-frequency reflection coefficients for matched loads
 * and shorts. Each model's constructor seeds its parameter keys in the shared hashtable. Callers
 * then push values through the DataIn overloads and call ModelOut, which reads the hashtable and
 * the frequency vectors to build a FloatComplexVector of reflections referenced to REFIMP. FREQ
 * fills both the nominal and adjusted frequency vectors, while FREQADJ replaces only the adjusted
 * one, so the wrappers taking Freq_adjusted re-evaluate a model at shifted frequencies while the
 * polynomials still use FREQ. When CharacterizedData is set, ModelOut returns the stored model
 * vector instead of computing one.
 */
namespace Rendalor.Calibration
{
    //********************************************************************************
    // This code includes models for standard loads and shorts.  The general
    //   interface is the same for them:  Uses method DataIn(...) to set up each model, 
    //   and the DataOut() method to retrieve the result.  See comments in each block below for 
    //   details.  
    // The following capabilities are supported for vector systems:
    // 1) Short and Broadband Loads:  One-port model
    //********************************************************************************
    using System;
    using System.Collections;
    using CenterSpace.NMath.Core;

    /// <summary>
    /// Abstract class for all standards used, containing
    /// methods: DataIn(), DataOut(), &  ModelOut(), which
    /// sets or returns the values of the parameters
    /// </summary> 
    
    [Serializable]
    public abstract class CalStandardModel
    {
        /// <summary>
        /// Free-space speed of light in m/s; every beta in these models is 2*pi*f divided by it,
        /// with no velocity factor applied.
        /// </summary>
        public const double Light_Speed = 2.99792458e8;
        /// <summary>
        /// Decibels per neper, 20*log10(e); log10_e_x20 below carries the same factor rounded to
        /// four decimal places.
        /// </summary>
        public const double Nepers = 8.68589;
        protected const double log10_e_x20 = 8.6859;
        // used for calculations
        protected Hashtable m_HashTable = new Hashtable();
        /// <summary>
        /// Loop bound for every per-point copy and computation; arrays and lists handed to DataIn
        /// must hold at least this many values or indexing throws, and any extra values are
        /// ignored.
        /// </summary>
        protected int m_NumberPoints;
        /// <summary>
        /// Nominal frequencies in Hz, written only by FREQ; the frequency polynomials in both
        /// models are evaluated on these values, not on the adjusted ones.
        /// </summary>
        protected DoubleVector m_Freq;
        /// <summary>
        /// Adjusted frequencies that every omega and beta is computed from; FREQ overwrites them
        /// with the nominal values, and FREQADJ alone replaces them afterwards.
        /// </summary>
        protected DoubleVector m_FreqAdj;
        /// <summary>
        /// Characterized reflection data, written in single precision by the DoubleComplexVector
        /// DataIn overload and returned unchanged by ModelOut while CharacterizedData is true.
        /// </summary>
        protected FloatComplexVector m_ModelData;
        protected bool m_CharacterizedData = false;
        protected bool m_ComplexModelData = false;

        /// <summary>
        /// Each model computes its reflection vector from the current hashtable entries and
        /// frequency vectors at call time, so all DataIn calls must come first.
        /// </summary>
        abstract public FloatComplexVector ModelOut();
        abstract public FloatComplexVector ModelOut_S11();
        abstract public FloatComplexVector ModelOutOR();
        abstract public FloatComplexVector ModelOut_S11OR();
        abstract public FloatComplexVector PhaseOut();

        public CalStandardModel()
        {
        }

        /// <summary>
        /// Free-space phase constant per point, beta = 2*pi*f/c on the adjusted frequencies; at 1
        /// GHz omega is about 6.283e9 rad/s and beta about 20.96 rad/m. The vectors allocated first
        /// are replaced by the results of the vector expressions.
        /// </summary>
        public DoubleVector BetaOut()
        {
            DoubleVector Omega = new DoubleVector(this.NPoints);
            DoubleVector Beta = new DoubleVector(this.NPoints);
            Omega = 2 * Math.PI * m_FreqAdj;
            Beta = Omega / CalStandardModel.Light_Speed;
            return Beta;
        }

        /// <summary>
        /// designed to exec the ModelOut method after updating the adjusted frequency
        /// </summary>
        /// <param name="Freq_adjusted"></param>
        /// <returns></returns>
        /// 
        public FloatComplexVector ModelOut(DoubleVector Freq_adjusted)
        {
            // Goes through the double[] overload, which adds FREQADJ when absent and overwrites
            // only m_FreqAdj, so repeated calls evaluate the same model at new frequencies while
            // FREQ stays as set.
            this.DataIn("FREQADJ", Freq_adjusted.ToArray());
            return this.ModelOut();
        }

        public FloatComplexVector ModelOut(System.Collections.Generic.List<double> Freq_adjusted)
        {
            // The list is converted to an array so the double[] overload handles it; the List
            // overload would instead throw if FREQADJ had never been added.
            this.DataIn("FREQADJ", Freq_adjusted.ToArray());
            return this.ModelOut();
        }

        //Added methods to call ModelOutOR -- for open reference LZ, L1,L2,L3 modifications
        public FloatComplexVector ModelOutOR(DoubleVector Freq_adjusted)
        {
            this.DataIn("FREQADJ", Freq_adjusted.ToArray());
            return this.ModelOutOR();
        }
	
        /// <summary>
        /// designed to exec the ModelOut_S11 method after updating the adjusted frequency
        /// </summary>
        /// <param name="Freq_adjusted"></param>
        /// <returns></returns>
        public FloatComplexVector ModelOut_S11(DoubleVector Freq_adjusted)
        {
            this.DataIn("FREQADJ", Freq_adjusted.ToArray());
            return this.ModelOut_S11();
        }

        public FloatComplexVector ModelOut_S11OR(DoubleVector Freq_adjusted)
        {
            this.DataIn("FREQADJ", Freq_adjusted.ToArray());
            return this.ModelOut_S11OR();
        }

        public FloatComplexVector PhaseOut(DoubleVector Freq_adjusted)
        {
            // PhaseOut reads m_FreqAdj, so the updated frequencies take effect in the returned
            // phase factors.
            this.DataIn("FREQADJ", Freq_adjusted.ToArray());
            return this.PhaseOut();
        }

        public DoubleVector BetaOut(DoubleVector Freq_adjusted)
        {
            // BetaOut also reads m_FreqAdj, so beta follows the frequencies just stored.
            this.DataIn("FREQADJ", Freq_adjusted.ToArray());
            return this.BetaOut();
        }

        /// <summary>
        /// The number of points in this instance.
        /// </summary>
        public int NPoints
        {
            get { return this.m_NumberPoints; }
            set { this.m_NumberPoints = value; }
        }

        public bool CharacterizedData
        {
            // When true, both ModelOut implementations return m_ModelData directly and skip all
            // parameter-based calculation and corrections.
            get { return m_CharacterizedData; }
            set { m_CharacterizedData = value; }
        }

        public bool ComplexModelData
        {
            get
            {
                //check if airline has any loss or propagation 
                //that would result in a complex data set 
                double lineloss, alpha, lineimped;
                // Recomputed from the hashtable on every read: true when LINELOSS is nonzero or
                // LINEIMPED differs from 50, otherwise false, overwriting whatever the setter
                // stored. Each key is unboxed as double, so all three must be present and hold
                // doubles.
                lineloss = (double)m_HashTable["LINELOSS"];
                alpha = (double)m_HashTable["ATFREQ"];
                lineimped = (double)m_HashTable["LINEIMPED"];
                if ((lineloss != 0) || (lineimped != 50))
                    m_ComplexModelData = true;
                else m_ComplexModelData = false;
                return m_ComplexModelData;
            }
            set { m_ComplexModelData = value; }
        }

        /// <summary>
        /// Data input, single complex value
        /// </summary>
        /// <param name="dataReference"></param>
        /// <param name="xdata"></param>
        public void DataIn(string dataReference, DoubleComplex xdata)
        {
            // Only keys already seeded by a constructor are accepted; the entry is replaced with
            // the boxed complex value, after which DataOut on that key would fail its double cast.
            if (m_HashTable.ContainsKey(dataReference))
            {
                m_HashTable.Remove(dataReference);
                m_HashTable.Add(dataReference, xdata);
                return;
            }
            throw new CalException("DataIn function does not know " + dataReference);
        }

        public void DataIn(string dataReference, DoubleComplexVector dataSet)
        {
            if (m_HashTable.ContainsKey(dataReference))
            {
                // Any known key triggers this copy, and the hashtable itself is left untouched:
                // the first NPoints values are narrowed to FloatComplex into m_ModelData, the
                // vector ModelOut returns when CharacterizedData is set.
                for (int idx = 0; idx < this.m_NumberPoints; idx++)
                {
                    this.m_ModelData[idx] = new FloatComplex(dataSet[idx].Real, dataSet[idx].Imag);
                }
                return;
            }
            throw new CalException("DataIn function does not know " + dataReference);
        }

        public void DataIn(string dataReference, double[] realData)
        {
            // Unlike the other overloads, an unknown key is added rather than rejected, which is
            // how FREQADJ first enters the table; the array object itself becomes the stored
            // entry.
            if (m_HashTable.ContainsKey(dataReference))
            {
                m_HashTable.Remove(dataReference);
            }
            m_HashTable.Add(dataReference, realData);
            // FREQ resets both vectors so the adjusted frequencies start equal to the nominal
            // ones; a later FREQADJ call then shifts only the adjusted set.
            if (dataReference == "FREQ")
            {
                for (int idx = 0; idx < this.m_NumberPoints; idx++)
                {
                    // Values are copied element by element into the vectors, so later changes to
                    // the caller's array do not reach m_Freq or m_FreqAdj.
                    m_Freq[idx] = realData[idx];
                    m_FreqAdj[idx] = realData[idx];
                }
            }
            if (dataReference == "FREQADJ")
            {
                for (int idx = 0; idx < this.m_NumberPoints; idx++)
                {
                    m_FreqAdj[idx] = realData[idx];
                }
            }
        }

        /// <summary>
        /// Requires the key to exist already and, unlike the double[] form, stores nothing in the
        /// hashtable; it only copies values into the frequency vectors, and any other known key
        /// returns with no effect.
        /// </summary>
        public void DataIn(string dataReference, System.Collections.Generic.List<double> realData)
        {
            // TFS 405177   Update values when added

            if (m_HashTable.ContainsKey(dataReference))
            {
                if (dataReference == "FREQ")
                {
                    for (int idx = 0; idx < this.m_NumberPoints; idx++)
                    {
                        m_Freq[idx] = realData[idx];
                        m_FreqAdj[idx] = realData[idx];
                    }
                }
                if (dataReference == "FREQADJ")
                {
                    for (int idx = 0; idx < this.m_NumberPoints; idx++)
                    {
                        m_FreqAdj[idx] = realData[idx];
                    }
                }
                return;
            }
            throw new CalException("DataIn function does not know " + dataReference);
        }

        /// <summary>
        /// Data input, single element (IE, plain reals)
        /// </summary>
        /// <param name="dataReference"></param>
        /// <param name="realData"></param>
        public void DataIn(string dataReference, double realData)
        {
            // Scalar parameters such as REFIMP, LOADRES or the polynomial coefficients go through
            // here; a misspelled key throws CalException instead of adding an entry the models
            // would never read.
            if (m_HashTable.ContainsKey(dataReference))
            {
                m_HashTable.Remove(dataReference);
                m_HashTable.Add(dataReference, realData);
                return;
            }
            throw new CalException("DataIn function does not know " + dataReference);
        }

        public void DataIn(string dataReference, AC_MiddleTierPublic.MTEnum.LineType linedata)
        {
            //Added to support DataIn of an enumeration.
            if (m_HashTable.ContainsKey(dataReference))
            {
                // Same replace-only rule as the scalar overloads, storing the boxed enum value
                // under the key.
                m_HashTable.Remove(dataReference);
                m_HashTable.Add(dataReference, linedata);
                return;
            }
            throw new CalException("DataIn function does not know " + dataReference);
        }

        public double DataOut(string dataReference)
        {
            if (m_HashTable.ContainsKey(dataReference))
            {
                // Unboxing to double means only scalar double entries can be read back; vector,
                // array, complex or enum entries throw InvalidCastException.
                return (double)m_HashTable[dataReference];
            }
            throw new CalException("DataOut function does not know " + dataReference);
        }

    }//end of base class CalStandardModel.  Other models below

    /// <summary>
    /// Standard Load Model
    /// </summary>
    [Serializable]
    internal class LoadModel : CalStandardModel 
    {
        /// <summary>
        /// Seeds every key the scalar DataIn overloads may later replace: a 50 ohm resistive load
        /// on a 50 ohm reference, with inductance, capacitance and line-length coefficients at
        /// zero, so ModelOut on defaults takes the zero-reflection branch. FREQADJ is not seeded
        /// here.
        /// </summary>
        public LoadModel(int nPoints)
        {
            m_HashTable.Clear();
            m_NumberPoints = nPoints;
            m_Freq = new DoubleVector(nPoints);
            m_FreqAdj = new DoubleVector(nPoints);
            m_ModelData = new FloatComplexVector(nPoints);
            m_HashTable.Add("FREQ", m_Freq);
            m_HashTable.Add("MODEL", m_ModelData);
            m_HashTable.Add("REFIMP", 50.00);
            m_HashTable.Add("LOADRES", 50.0);    
            m_HashTable.Add("LOADIND", 0.0);
            m_HashTable.Add("LINEL", 0.0);
            m_HashTable.Add("LINEIMP", 50.0);
            m_HashTable.Add("LZ", 0.0);
            m_HashTable.Add("L1", 0.0);
            m_HashTable.Add("L2", 0.0);
            m_HashTable.Add("L3", 0.0);
            m_HashTable.Add("CZ", 0.0);
            m_HashTable.Add("C1", 0.0);
            m_HashTable.Add("C2", 0.0);
            m_HashTable.Add("C3", 0.0);
            m_HashTable.Add("LINELZ", 0.0);
            m_HashTable.Add("LINEL1", 0.0);
            m_HashTable.Add("LINEL2", 0.0);
            m_HashTable.Add("LINEL3", 0.0);
            // Added for TFS473144
            m_HashTable.Add("SLX", 0.0);
            m_HashTable.Add("ZQ", 0.0);
            m_HashTable.Add("CUTOFF", 0.0);
            m_HashTable.Add("CoaxTwoPointFourV", 0.0);
            m_HashTable.Add("SlidingLoad", 0.0);
        }
        /// <summary>
        /// Models the load as a resistance with series inductance and shunt capacitance,
        /// optionally behind a line section:
        /// 
        ///  z(L) = (R + jwL)/(1 + jwC(R + jwL))
        /// 
        /// </summary>
        /// <returns></returns>
        override public FloatComplexVector ModelOut() //LoadModel ModelOut
        {
            // Characterized data bypasses the model entirely, and neither shunt correction below
            // is applied to it.
            if (CharacterizedData)
            {
                return m_ModelData;
            }
            int i;
            FloatVector Omega;
            double refimp;

            double LoadInd;
            LoadInd = (double)m_HashTable["LOADIND"];
            double cz;
            cz = (double)m_HashTable["CZ"];

            // The polynomials give a per-point inductance, capacitance and line length that
            // replace the raw scalars read just above; the value at the first point alone decides
            // which branch below runs, while the full vectors feed the arithmetic.
            DoubleVector lind_temp = this.polyLoadInd();
            DoubleVector cap_temp = this.polyCap();
            DoubleVector linelen_temp = this.polyLineL();
            cz = cap_temp[0];
            LoadInd = lind_temp[0];
            double sl = (double) m_HashTable["LOADRES"];
            double linelen;
            linelen = (double)m_HashTable["LINEL"];
            linelen = linelen_temp[0];

            FloatVector zeros = new FloatVector(this.NPoints, 0.0f);
            refimp = (double)m_HashTable["REFIMP"];
            // A value of exactly 1.0 enables the modify_LL shunt correction on every computed
            // branch; the capacitor-only correction is used only when this is off.
            double dUserWantsXLCorrection = (double)m_HashTable["CoaxTwoPointFourV"];

            FloatComplexVector retVal;

            // Ideal match: no inductance, a 50 ohm load and reference, and no line, so the
            // reflection is zero at every point before any correction.
            if ((LoadInd == 0) && (refimp == 50.0) && (sl == 50.0) && (linelen == 0))
            {
                retVal = new FloatComplexVector(zeros, zeros);

                // Only in these first two branches does a nonzero CZ add the shunt capacitor
                // through modify_LL_C0; in the later branches the capacitance is part of the load
                // impedance instead.
                if (dUserWantsXLCorrection == 1.0)
                {
                    modify_LL(ref retVal, refimp);
                }
                else if (cz != 0)
                {
                    modify_LL_C0(ref retVal, cap_temp, refimp);
                }
                return retVal;
            }
            // Load R + jwL at the reference plane, gamma = (R - Z0 + jwL)/(R + Z0 + jwL). Here sl
            // is 50, so this runs when the inductance or REFIMP differs. Example: R = Z0 = 50, L =
            // 1e-10 H and f = 1 GHz give wL = 0.628 and gamma about 3.9e-5 + j6.28e-3.
            if ((linelen == 0) && (sl == 50))
            {
                Omega = new FloatVector(this.NPoints);
                FloatVector LLT2pp1 = new FloatVector(NPoints, System.Convert.ToSingle(sl - refimp));
                FloatVector LLT2pp2 = new FloatVector(NPoints, System.Convert.ToSingle(sl + refimp));
                for (i = 0; i < this.m_Freq.Length; i++)
                {
                    // Omega is computed in single precision in this branch, unlike the double
                    // vectors of the later branches.
                    Omega[i] = 2.0f * System.Convert.ToSingle(Math.PI * this.m_FreqAdj[i]);
                }

                FloatComplexVector LLT2p = new FloatComplexVector(this.NPoints);
                FloatComplexVector LLTden = new FloatComplexVector(this.NPoints);
                for (int idx = 0; idx < this.NPoints; idx++)
                {
                    LLT2p[idx] = new FloatComplex((double)LLT2pp1[idx], Omega[idx] * lind_temp[idx]);
                    LLTden[idx] = new FloatComplex((double)LLT2pp2[idx], Omega[idx] * lind_temp[idx]);
                    LLT2p[idx] = LLT2p[idx] / LLTden[idx];
                }
                if (dUserWantsXLCorrection == 1.0)
                {
                    modify_LL(ref LLT2p, refimp);
                }
                else if (cz != 0)
                {
                    modify_LL_C0(ref LLT2p, cap_temp, refimp);
                }
                return LLT2p;
            }
            double Zchar;

            //SL withOUT LINEL, test above, SL WITH, test just below:

            if (cz == 0.0)
            {
                // Reached when a line section is present or LOADRES is not 50, with no
                // capacitance. The load ZL = R + jwL is moved through a lossless line of impedance
                // LINEIMP by Zin = Z0(ZL + jZ0 tan bl)/(Z0 + jZL tan bl), with free-space beta.
                DoubleVector OmegaD = new DoubleVector(NPoints);
                DoubleVector BetaD = new DoubleVector(NPoints);
                DoubleVector tanbetl = new DoubleVector(NPoints);

                Zchar = (double) m_HashTable["LINEIMP"];
                OmegaD = 2.0 * Math.PI * m_FreqAdj;
                BetaD = OmegaD / CalStandardModel.Light_Speed;
                tanbetl = NMathFunctions.Tan(BetaD * linelen_temp);

                DoubleVector LoadRes = new DoubleVector(NPoints, sl);
                DoubleVector temp3 = new DoubleVector(NPoints);
                DoubleVector temp4 = new DoubleVector(NPoints);

                // temp3 and temp4 are the real and imaginary parts of the denominator Z0 + j(R +
                // jwL)tan bl, expanded as (Z0 - wL tan bl) + jR tan bl; firstComplex below is ZL +
                // jZ0 tan bl.
                temp3 = Zchar - OmegaD * lind_temp * tanbetl;
                temp4 = sl * tanbetl;

                //Lets build complex guys as these can now be complex due to the length guy.
                DoubleComplexVector firstComplex = new DoubleComplexVector(LoadRes, OmegaD * lind_temp + Zchar * tanbetl);
                DoubleComplexVector secondComplex = new DoubleComplexVector(temp3, temp4);
                // Example: L = 0, R = 25, Z0 = 50 and bl = pi/4 give Zin = 50(25 + j50)/(50 + j25)
                // = 40 + j30.
                DoubleComplexVector retValComplex = new DoubleComplex(Zchar, 0.0) * firstComplex / secondComplex;

                //Finally build our float complex vec.
                retVal = new FloatComplexVector(NPoints);

                for (int intResIdx = 0; intResIdx < NPoints; intResIdx++)
                {
                    // Converts to reflection against REFIMP, which may differ from LINEIMP; Zin =
                    // 40 + j30 on 50 ohms gives |gamma| = 1/3, the same magnitude as 25 ohms
                    // directly on 50.
                    DoubleComplex floatPart = (retValComplex[intResIdx] - refimp) / (retValComplex[intResIdx] + refimp);
                    retVal[intResIdx] = new FloatComplex(floatPart.Real, floatPart.Imag);
                }
                if (dUserWantsXLCorrection == 1.0)
                {
                    modify_LL(ref retVal, refimp);
                }
                return retVal;
            }
            // z(L) = (R + jwL)/(1 + jwCR - w*w*L*C), seen through the line section
            DoubleVector OmegaC = new DoubleVector(NPoints);
            DoubleVector BetaC = new DoubleVector(NPoints);
            DoubleVector tanbetl2 = new DoubleVector(NPoints);
            Zchar = (double) m_HashTable["LINEIMP"];
            OmegaC = 2.0 * Math.PI * m_FreqAdj;
            BetaC = OmegaC / CalStandardModel.Light_Speed;
            tanbetl2 = NMathFunctions.Tan(BetaC * linelen_temp);

            FloatComplexVector dOut = new FloatComplexVector(NPoints);
            DoubleComplex temp;
            DoubleComplex valComplex;

            for (i = 0; i < NPoints; i++)
            {
                DoubleComplex num1 = new DoubleComplex(sl, OmegaC[i] * lind_temp[i]);
                DoubleComplex den = new DoubleComplex(1.0, OmegaC[i] * sl * cap_temp[i]);
                // Subtracting the real w^2 LC term completes the denominator 1 - w^2 LC + jwRC.
                den -= OmegaC[i] * OmegaC[i] * lind_temp[i] * cap_temp[i];
                valComplex = num1 / den;
                // den now becomes ZL + jZ0 tan bl and num1 becomes Z0 + jZL tan bl, so their names
                // are swapped relative to their roles and Zin = Zchar * den / num1.
                den = new DoubleComplex(0, Zchar * tanbetl2[i]);
                den = valComplex + den;
                DoubleComplex im = new DoubleComplex(0, 1);
                num1 = Zchar + (im * valComplex * tanbetl2[i]);
                DoubleComplex curDen = den / num1;
                temp = Zchar * curDen;
                curDen = temp;
                // Reflection against REFIMP, then narrowed to single precision for the output
                // vector.
                temp = (curDen - refimp) / (curDen + refimp);

                dOut[i] = new FloatComplex(temp.Real, temp.Imag);
            }
            if (dUserWantsXLCorrection == 1.0)
            {
                modify_LL(ref dOut, refimp);
            }
            return dOut;
        }

        /// <summary>
        /// Adds a fixed shunt term jwk, k = 7.0e-15, at each point: gamma becomes Z = Z0(1 +
        /// gamma)/(1 - gamma), the term is added to its admittance, and the result is turned back
        /// into gamma. Example: gamma = 0 on 50 ohms at 1 GHz gives wk about 4.4e-5 S and a new
        /// gamma of about -j0.0011.
        /// </summary>
        private void modify_LL(ref FloatComplexVector LL, double refimp)
        {
            float w;
            double k = 7.0e-15;
            DoubleComplex gL, Zl, tempc, jwl;

            //TFS 473144, slx,zq,cutoff modifications
            double cutoffFreq = (double) m_HashTable["CUTOFF"];
            // When SlidingLoad is exactly 1.0, points at or above CUTOFF in adjusted Hz are first
            // reset to zero reflection, so only the shunt term remains there; with the default
            // CUTOFF of 0 every point is reset.
            double slx = (double) m_HashTable["SlidingLoad"];   //Use 1 to activate.
            for (int i = 0; i < this.m_Freq.Length; i++)
            {
                if (slx == 1.0)
                {
                    if (m_FreqAdj[i] >= cutoffFreq)
                    {
                        LL[i] = 0.0f;
                    }
                }
                w = 2.0f * System.Convert.ToSingle(Math.PI * this.m_FreqAdj[i]);
                tempc = (LL[i] + 1.0f) / (1.0f - LL[i]);
                Zl = refimp * tempc;
                jwl = new FloatComplex(0.0, w * k);
                Zl = 1.0 / ((1.0 / Zl) + jwl);
                tempc = (Zl - refimp) / (Zl + refimp);
                LL[i] = new FloatComplex(tempc.Real, tempc.Imag);
            }
        }

        //this method mods the standard on the basis of a shunt capacitor
        private void modify_LL_C0(ref FloatComplexVector LL, DoubleVector dvCf, double refimp)
        {
            // Same impedance round trip as modify_LL, but the shunt term uses the per-point
            // capacitance from polyCap instead of a fixed constant, and there is no sliding-load
            // cutoff.
            float w;
            double cfc;
            DoubleComplex gL, Zl, tempc, jwl;

            for (int i = 0; i < this.m_Freq.Length; i++)
            {
                cfc = dvCf[i];
                w = 2.0f * System.Convert.ToSingle(Math.PI * this.m_FreqAdj[i]);
                tempc = (LL[i] + 1.0f) / (1.0f - LL[i]);
                Zl = refimp * tempc;
                jwl = new FloatComplex(0.0, w * cfc);
                Zl = 1.0 / ((1.0 / Zl) + jwl);
                tempc = (Zl - refimp) / (Zl + refimp);
                LL[i] = new FloatComplex(tempc.Real, tempc.Imag);
            }
        }
        /// <summary>
        /// Line length per point: if LINELZ through LINEL3 are all exactly zero (a sum of absolute
        /// values below Double.Epsilon can only be zero), every point gets the scalar LINEL;
        /// otherwise c0 + c1 f + c2 f^2 + c3 f^3 on the nominal FREQ values, ignoring LINEL.
        /// </summary>
        private DoubleVector polyLineL()
        {
            DoubleVector Zl = new DoubleVector(NPoints);
            DoubleVector Freq = new DoubleVector(NPoints);
            double LinEl = (double)m_HashTable["LINEL"];
            double[] DoubleCoeff = new double[4];

            DoubleCoeff[0] = (double)m_HashTable["LINELZ"];
            DoubleCoeff[1] = (double)m_HashTable["LINEL1"];
            DoubleCoeff[2] = (double)m_HashTable["LINEL2"];
            DoubleCoeff[3] = (double)m_HashTable["LINEL3"];

            if (Math.Abs(DoubleCoeff[0]) + Math.Abs(DoubleCoeff[1]) + Math.Abs(DoubleCoeff[2]) +
                Math.Abs(DoubleCoeff[3]) < Double.Epsilon)
            {
                Zl = new DoubleVector(NPoints, LinEl);
            }
            else
            {
                Zl = new DoubleVector(NPoints, DoubleCoeff[0]);  //case for constant;
                Freq = m_Freq;
                Zl = Zl + (DoubleCoeff[1] * Freq);
                Freq = Freq * m_Freq;  //f^2
                Zl = Zl + (DoubleCoeff[2] * Freq);
                Freq = Freq * m_Freq; // f^3
                Zl = Zl + (DoubleCoeff[3] * Freq);
            }
            return Zl;
        }
        /// <summary>
        /// Capacitance per point from CZ, C1, C2 and C3 by the same rule; because the fallback is
        /// CZ itself, an all-zero coefficient set yields zero capacitance everywhere.
        /// </summary>
        private DoubleVector polyCap()
        {
            DoubleVector Zl = new DoubleVector(NPoints);
            DoubleVector Freq = new DoubleVector(NPoints);
            double CountZ = (double)m_HashTable["CZ"];
            double[] DoubleCoeff = new double[4];

            //load the coefs into an array to reduce coding
            DoubleCoeff[0] = (double)m_HashTable["CZ"];
            DoubleCoeff[1] = (double)m_HashTable["C1"];
            DoubleCoeff[2] = (double)m_HashTable["C2"];
            DoubleCoeff[3] = (double)m_HashTable["C3"];

            if (Math.Abs(DoubleCoeff[0]) + Math.Abs(DoubleCoeff[1]) + Math.Abs(DoubleCoeff[2]) +
                Math.Abs(DoubleCoeff[3]) < Double.Epsilon)
            {
                Zl = new DoubleVector(NPoints, CountZ);
            }
            else
            {
                Zl = new DoubleVector(NPoints, DoubleCoeff[0]);  //case for constant;
                Freq = m_Freq;
                Zl = Zl + (DoubleCoeff[1] * Freq);
                Freq = Freq * m_Freq;  //f^2
                Zl = Zl + (DoubleCoeff[2] * Freq);
                Freq = Freq * m_Freq; // f^3
                Zl = Zl + (DoubleCoeff[3] * Freq);
            }
            return Zl;
        }
        /// <summary>
        /// Inductance per point from LZ to L3, falling back to LOADIND when all four are zero.
        /// Example: LZ = 1e-10, L1 = 1e-20 and f = 2e9 give 1e-10 + 2e-11 = 1.2e-10.
        /// </summary>
        private DoubleVector polyLoadInd()
        {
            DoubleVector Zl = new DoubleVector(NPoints);
            DoubleVector Freq = new DoubleVector(NPoints);
            double LoadInd = (double)m_HashTable["LOADIND"];
            double[] DoubleCoeff = new double[4];

            DoubleCoeff[0] = (double)m_HashTable["LZ"];
            DoubleCoeff[1] = (double)m_HashTable["L1"];
            DoubleCoeff[2] = (double)m_HashTable["L2"];
            DoubleCoeff[3] = (double)m_HashTable["L3"];

            if (Math.Abs(DoubleCoeff[0]) + Math.Abs(DoubleCoeff[1]) + Math.Abs(DoubleCoeff[2]) +
                Math.Abs(DoubleCoeff[3]) < Double.Epsilon)
            {
                Zl = new DoubleVector(NPoints, LoadInd);
            }
            else
            {
                Zl = new DoubleVector(NPoints, DoubleCoeff[0]);  //case for constant;
                Freq = m_Freq;
                Zl = Zl + (DoubleCoeff[1] * Freq);
                Freq = Freq * m_Freq;  //f^2
                Zl = Zl + (DoubleCoeff[2] * Freq);
                Freq = Freq * m_Freq; // f^3
                Zl = Zl + (DoubleCoeff[3] * Freq);
            }
            return Zl;
        }
		#region Public Methods

        /// <summary>
        /// this calculates the phase shift through the load ignoring loss.
        /// </summary>
        /// <returns></returns>
        public override FloatComplexVector PhaseOut()
        {
            // Round-trip phase factor exp(j2bl) through the scalar LINEL only; the LINELZ to
            // LINEL3 coefficients are not applied here. Example: LINEL = 0.01 at 1 GHz gives 2bl
            // about 0.419 rad.
            DoubleVector Omega = new DoubleVector(NPoints);
            DoubleVector Beta = new DoubleVector(NPoints);
            DoubleVector Phase = new DoubleVector(NPoints);
            DoubleVector Zchar2 = new DoubleVector(NPoints, 1.0);
            double linelen = (double)m_HashTable["LINEL"];
            Omega = 2.0 * Math.PI * m_FreqAdj;
            Beta = Omega / CalStandardModel.Light_Speed;
            Phase = 2.0 * Beta * linelen;

            FloatComplexVector ph = new FloatComplexVector(NPoints);
            for (int i = 0; i < NPoints; i++)
            {
                ph[i] = new FloatComplex(0.0, Phase[i]);
                ph[i] = NMathFunctions.Exp(ph[i]);
            }
            return ph;
        }

        public override FloatComplexVector ModelOut_S11()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override FloatComplexVector ModelOutOR()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override FloatComplexVector ModelOut_S11OR()
        {
            throw new Exception("The method or operation is not implemented.");
        }

		#endregion Public Methods
	}//end of class LoadModel

    /// <summary>
    /// Standard Short Model
    /// </summary>
    [Serializable]
    internal class ShortModel : CalStandardModel
    {
        /// <summary>
        /// Seeds the short's keys: REFIMP 50, offset length LS and the LZ to L3 coefficients at
        /// zero, which by default gives an ideal short with reflection -1 at every point.
        /// </summary>
        public ShortModel(int nPoints)
        {
            m_HashTable.Clear();
            m_HashTable.Add("LS", 0.0);
            m_NumberPoints = nPoints;
            m_Freq = new DoubleVector(nPoints);
            m_FreqAdj = new DoubleVector(nPoints);
            m_ModelData = new FloatComplexVector(nPoints);
            m_HashTable.Add("FREQ", m_Freq);
            m_HashTable.Add("MODEL", m_ModelData);
            m_HashTable.Add("REFIMP", 50.00);
            m_HashTable.Add("LZ", 0.0);	//LoadZ
            m_HashTable.Add("L1", 0.0);	//Load1
            m_HashTable.Add("L2", 0.0);	//Load2
            m_HashTable.Add("L3", 0.0);	//Load3
            m_HashTable.Add("SHORT_ANGLE", 0.0);
            // Added for TFS473144
            m_HashTable.Add("CoaxTwoPointFourV", 0.0);
        }

        /// <summary>
        /// model uses the characterized Zlsw(f), currently LS, L1, L2, L3 are
        /// supported as parameters ; see 60-165 short tech manual for model
        /// </summary>
        /// <returns></returns>
        override public FloatComplexVector ModelOut() //ShortModel ModelOut
        {
            // As in LoadModel, stored characterized data is returned as is, without the correction
            // below.
            if (CharacterizedData)
            {
                return m_ModelData;
            }
            DoubleVector alpha = new DoubleVector(NPoints);
            DoubleVector Beta = new DoubleVector(NPoints);
            DoubleVector Angle = new DoubleVector(NPoints);
            DoubleVector Phase = new DoubleVector(NPoints);
            DoubleVector Omega = new DoubleVector(NPoints);
            DoubleVector Zchar2 = new DoubleVector(NPoints, 1.0);
            // LS is multiplied by beta, so it acts as the one-way offset length of the short.
            double linel = (double)m_HashTable["LS"];	//end capacitance / short delay are the same
            double Zchar = (double)m_HashTable["REFIMP"]; //nominal impedance
            double LS;
            double[] DoubleCoeff = new double[4];
            Omega = 2.0 * Math.PI * m_FreqAdj;
            Beta = Omega / CalStandardModel.Light_Speed;
            //load the coefs into an array to reduce coding
            DoubleCoeff[0] = (double)m_HashTable["LZ"];
            DoubleCoeff[1] = (double)m_HashTable["L1"];
            DoubleCoeff[2] = (double)m_HashTable["L2"];
            DoubleCoeff[3] = (double)m_HashTable["L3"];
            // All four coefficients exactly zero means an ideal short with angle pi/2. Otherwise
            // the polynomial gives an inductance L(f) on the nominal frequencies, and the angle
            // becomes atan(Z0/(wL)), half the reflection angle of jwL against REFIMP.
            if (Math.Abs(DoubleCoeff[0]) + Math.Abs(DoubleCoeff[1]) + Math.Abs(DoubleCoeff[2]) +
                Math.Abs(DoubleCoeff[3]) < Double.Epsilon)
            {
                Angle = new DoubleVector(NPoints, Math.PI / 2.0);
            }
            else
            {
                Angle = new DoubleVector(NPoints, DoubleCoeff[0]);  //case for constant
                LS = DoubleCoeff[1];
                Angle += LS * m_Freq;
                LS = DoubleCoeff[2];
                Angle += (LS * m_Freq * m_Freq);
                LS = DoubleCoeff[3];
                Angle += (LS * m_Freq * m_Freq * m_Freq);
                // Example: Z0 = 50, f = 1 GHz and L = 7.96e-9 give wL about 50, an angle of pi/4
                // and, with LS = 0, a reflection of j. A zero frequency or inductance makes
                // Z0/(wL) infinite, and atan2 then returns pi/2, the ideal short.
                Angle = NMathFunctions.Atan2(Zchar / (Omega * Angle), Zchar2);
            }
            // gamma = exp(j2(angle - bl)): twice the load angle less the round-trip delay of the
            // offset; the defaults give exp(j*pi) = -1.
            Phase = -2.0 * (Beta * linel - Angle);
            FloatComplexVector OutVec = new FloatComplexVector(NPoints);
            for (int i = 0; i < NPoints; i++)
            {
                OutVec[i] = new FloatComplex(0.0, Phase[i]);
                OutVec[i] = NMathFunctions.Exp(OutVec[i]);
            }

            // Following is for TFS405177
            double correct = (double)m_HashTable["CoaxTwoPointFourV"];
            // Exactly 1.0 enables the same fixed shunt correction as LoadModel's modify_LL,
            // applied after the phase computation and referenced to REFIMP.
            if (correct == 1.0)
            {
                modify_GL(ref OutVec, Zchar);
            }
            return OutVec;
        }

        /// <summary>
        /// Same impedance-admittance round trip with k = 7.0e-15 as LoadModel.modify_LL, but
        /// without the sliding-load cutoff check.
        /// </summary>
        private void modify_GL(ref FloatComplexVector LL, double refimp)
        {
            float w;
            double k = 7.0e-15;
            DoubleComplex gL, Zl, tempc, jwl;

            for (int i = 0; i < this.m_Freq.Length; i++)
            {
                w = 2.0f * System.Convert.ToSingle(Math.PI * this.m_FreqAdj[i]);
                tempc = (LL[i] + 1.0f) / (1.0f - LL[i]);
                Zl = refimp * tempc;
                jwl = new FloatComplex(0.0, w * k);
                Zl = 1.0 / ((1.0 / Zl) + jwl);
                tempc = (Zl - refimp) / (Zl + refimp);
                LL[i] = new FloatComplex(tempc.Real, tempc.Imag);
            }
        }

        /// <summary>
        /// Returns exp(j2bl) for the offset LS, the inverse of the delay factor inside ModelOut, so
        /// multiplying a computed ModelOut result by it leaves exp(j2*angle), the reflection at the
        /// short itself.
        /// </summary>
        public override FloatComplexVector PhaseOut()
        {
            DoubleVector omega = new DoubleVector(NPoints);
            DoubleVector beta = new DoubleVector(NPoints);
            DoubleVector alpha = new DoubleVector(NPoints);
            DoubleVector Phase = new DoubleVector(NPoints);
            DoubleVector Zchar2 = new DoubleVector(NPoints, 1.0);
            double linel = (double)m_HashTable["LS"];	//end capacitance / short delay are the same
            omega = 2.0 * Math.PI * m_FreqAdj;
            beta = omega / CalStandardModel.Light_Speed;
            Phase = 2.0 * beta * linel;
            FloatComplexVector ph = new FloatComplexVector(NPoints);
            for (int i = 0; i < NPoints; i++)
            {
                ph[i] = new FloatComplex(0.0, Phase[i]);
                ph[i] = NMathFunctions.Exp(ph[i]);
            }
            return ph;
        }

        public override FloatComplexVector ModelOut_S11()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override FloatComplexVector ModelOutOR()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override FloatComplexVector ModelOut_S11OR()
        {
            throw new Exception("The method or operation is not implemented.");
        }

    }//End of class ShortModel()

}//end Calion Namespace
