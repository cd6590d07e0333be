/*
 * Holds the calibration class's frequency helpers: mapping a frequency to a fixed band, finding
 * indices in ascending frequency lists, unwrapping phase, and adjusting frequencies for waveguide
 * or microstrip lines. It also resamples outside data onto the calibration's own grid. Factory
 * error terms and two- or four-port S-parameter sets arrive on their own frequency lists, are
 * splined onto m_Freq (NPoints long), and then feed OCX or the embed/de-embed routines, ending in
 * copyOCXtoMT or copyOCXtoMTQuad. m_Freq and NPoints must be set before factoryTermIn,
 * AdjustFreqNow or either PerformEmbedDeembed runs. Several properties copy one value into every
 * per-port slot or into every standard model.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using CenterSpace.NMath.Core;


using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing.Calibration;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {

        /// <summary>
        /// Maps a frequency in Hz to band 0..9 using inclusive upper edges; anything above 6 GHz
        /// returns EP1L. For example, 3.1E9 fails the 3E9 test but passes the 3.2E9 test, so it
        /// lands in bin 5, and exactly 3E9 lands in bin 4.
        /// </summary>
        private int getScorpBin(double thisFreq)
        {
            int myBin = 0;
            if (thisFreq <= 250E6)
                myBin = 0;
            else if (thisFreq <= 400E6)
                myBin = 1;
            else if (thisFreq <= 800E6)
                myBin = 2;
            else if (thisFreq <= 1.6E9)
                myBin = 3;
            else if (thisFreq <= 3E9)
                myBin = 4;
            else if (thisFreq <= 3.2E9)
                myBin = 5;
            else if (thisFreq <= 4.2E9)
                myBin = 6;
            else if (thisFreq <= 4.8E9)
                myBin = 7;
            else if (thisFreq <= 5.8E9)
                myBin = 8;
            else if (thisFreq <= 6E9)
                myBin = 9;
            else
                myBin = EP1L;
            return myBin;
        }

        /// <summary>
        /// Linear scan of an ascending list for the last index whose frequency is at or below
        /// thisFreq. With {1,2,3,4} and 2.5 the result is 1. A value below the first entry gives 0,
        /// and a value above the last gives 2.
        /// </summary>
        private static void findFreq(double thisFreq, DoubleVector fromFreq, out int indx1)
        {
            int totLen = fromFreq.Length;

            indx1 = 0;
            // The loop stops at totLen-2, so indx1 and indx1+1 are both valid indices for
            // interpolation whenever the list has two or more entries. An empty or one-entry list
            // leaves indx1 at 0.
            for (int i = 0; i < totLen - 1; i++)
            {
                if (fromFreq[i] > thisFreq) break;
                indx1 = i;
            }
        }
        /// <summary>
        /// Same lower-bracket scan over a plain array; results and edge cases match the
        /// DoubleVector overload.
        /// </summary>
        private static void findFreq(double thisFreq, double[] fromFreq, out int indx1)
        {
            int totLen = fromFreq.Length;

            indx1 = 0;
            for (int i = 0; i < totLen - 1; i++)
            {
                if (fromFreq[i] > thisFreq) break;
                indx1 = i;
            }
        }
        /// <summary>
        /// Binary-search form of the lower-bracket lookup, giving the same index as findFreq on an
        /// ascending array. Tracing {1,2,3,4} with 2.5: probe 1 (2 ≤ 2.5) moves low to 1, then
        /// probe 2 (3 &gt; 2.5) sets indx1=1 and high to 2, which ends the loop.
        /// </summary>
        private static void findFreqBinarySearch(double thisFreq, double[] fromFreq, out int indx1)
        {
            int totLen = fromFreq.Length;

            indx1 = 0;
            int mylow = 0;
            int myhigh = totLen - 1;
            int thispoint = 0;

            // The search stops once low and high are adjacent, so the result never exceeds
            // totLen-2. With 10 on {1,2,3,4}, low climbs to 2 and indx1=2. With a list of fewer
            // than three entries the loop does not run and indx1 stays 0.
            while (mylow < (myhigh - 1))
            {
                thispoint = (mylow + myhigh) / 2;
                if (fromFreq[thispoint] > thisFreq)
                {
                    indx1 = thispoint - 1;
                    myhigh = thispoint;
                }
                else
                {
                    mylow = thispoint;
                    indx1 = mylow;
                }
            }
        }
        /// <summary>
        /// Returns the index of an entry exactly equal to thisFreq, or -1 when none is found.
        /// Tracing {1,2,3,4} with 4: probe 1 (2 &lt; 4) moves low to 2, then probe 2 (3 &lt; 4)
        /// moves low to 3, and the follow-up check finds 4 at index 3.
        /// </summary>
        private static void findExactFreqBinarySearch(double thisFreq, List<double> fromFreq, out int indx1)
        {
            int totLen = fromFreq.Count;

            indx1 = -1;
            int mylow = 0;
            int myhigh = totLen - 1;
            int thispoint = 0;

            // With fewer than two entries the loop never runs and the result is -1.
            while (mylow <= (myhigh - 1))
            {
                thispoint = (mylow + myhigh) / 2;
                if (fromFreq[thispoint] == thisFreq)
                {
                    mylow = thispoint;
                    indx1 = mylow;
                    break;
                }
                if (fromFreq[thispoint] < thisFreq)
                {
                    indx1 = -1;
                    mylow = thispoint + 1;
                    thispoint = mylow;
                }
                else
                {
                    indx1 = -1;
                    myhigh = thispoint;
                }
                // After low or high moves, thispoint is re-checked. On the low side it was
                // advanced to the new low, so a match sitting just above the probe is caught
                // before the next halving.
                if (fromFreq[thispoint] == thisFreq)
                {
                    mylow = thispoint;
                    indx1 = mylow;
                    break;
                }
            }
        }
        /// <summary>
        /// List form of the lower-bracket linear scan, with the same 0 and totLen-2 limits.
        /// </summary>
        private static void findFreq(double thisFreq, List<double> fromFreq, out int indx1)
        {
            int totLen = fromFreq.Count;

            indx1 = 0;
            for (int i = 0; i < totLen - 1; i++)
            {
                if (fromFreq[i] > thisFreq)
                    break;
                indx1 = i;
            }
        }
        /// <summary>
        /// Returns the lower-bracket index instead of using an out parameter; the list is passed by
        /// ref but is only read.
        /// </summary>
        private int findFreq(double thisFreq, ref List<double> fromFreq)
        {
            int indx1 = 0;
            int totLen = fromFreq.Count;
            for (int i = 0; i < totLen - 1; i++)
            {
                if (fromFreq[i] > thisFreq)
                    break;
                indx1 = i;
            }
            return indx1;
        }
        /// <summary>
        /// Same lower-bracket scan, run over the class field temp_fff instead of a parameter.
        /// </summary>
        private int findFreq(double thisFreq)
        {
            int totLen = temp_fff.Count;
            int indx1 = 0;
            for (int i = 0; i < totLen - 1; i++)
            {
                if (temp_fff[i] > thisFreq)
                    break;
                indx1 = i;
            }
            return indx1;
        }

		/// <summary>
		/// Removes 2π jumps between neighbouring phase samples. Each sample is shifted by whole
		/// turns until it lies within π of the already corrected previous sample. The corrected
		/// values are also written back into phasein, so the caller's vector changes. At least one
		/// sample is needed, because index 0 is read unconditionally.
		/// </summary>
		private static void unwrap(DoubleVector phasein, out DoubleVector phaseout)
		{
			int m = phasein.Length;
			phaseout = new DoubleVector(m);

			phaseout[0] = phasein[0];
			for(int i = 1; i < m; i++)
			{
				// Example: previous 3.0 and current -3.0 differ by 6 > π, and previous is larger,
				// so 2π is added once, giving 3.283 and a step of 0.283.
				if(Math.Abs(phasein[i-1] - phasein[i]) > Math.PI)
				{
					if(phasein[i-1] > phasein[i])
						while(Math.Abs(phasein[i-1] - phasein[i]) > Math.PI)
							phasein[i] += (2 * Math.PI);
					else
						while(Math.Abs(phasein[i-1] - phasein[i]) > Math.PI)
							phasein[i] -= (2 * Math.PI);
				}
				// Because phasein[i] was corrected in place, the next iteration compares against
				// the unwrapped value rather than the raw one.
				phaseout[i] = phasein[i];
			}
		}

        /// <summary>
        /// List form of the in-place unwrap; it returns a new list but also rewrites phasein with
        /// the corrected values.
        /// </summary>
        private List<double> unwrap(List<double> phasein)
        {
            int m = phasein.Count;
            List<double> phaseout = new List<double>(m);

            phaseout.Add(phasein[0]);
            for (int i = 1; i < m; i++)
            {
                if (Math.Abs(phasein[i - 1] - phasein[i]) > Math.PI)
                {
                    if (phasein[i - 1] > phasein[i])
                        while (Math.Abs(phasein[i - 1] - phasein[i]) > Math.PI)
                            phasein[i] += (2 * Math.PI);
                    else
                        while (Math.Abs(phasein[i - 1] - phasein[i]) > Math.PI)
                            phasein[i] -= (2 * Math.PI);
                }
                phaseout.Add(phasein[i]);
            }
            return phaseout;
        }
        /// <summary>
        /// Re-unwraps only a window of an earlier result. The first m entries of unwrapped_old are
        /// copied, then indices srtindex+1 through srtindex+npoints-1 are rebuilt from phasein.
        /// Each is chained to the previous output value, so the window joins onto the old value at
        /// srtindex. unwrapped_old must hold at least phasein.Count entries, and srtindex+npoints
        /// must not exceed that count.
        /// </summary>
        private List<double> unwrap(List<double> unwrapped_old, List<double> phasein, int srtindex, int npoints)
        {
            int m = phasein.Count;
            int endindex = srtindex + npoints;
            List<double> phaseout = new List<double>(m);
            for (int i = 0; i < m; i++) phaseout.Add(unwrapped_old[i]);
            for (int i = srtindex + 1; i < endindex; i++)
            {
                phaseout[i] = phasein[i];
                if (Math.Abs(phaseout[i - 1] - phaseout[i]) > Math.PI)
                {
                    // phaseout[i] was just set to phasein[i], so this picks the direction of the
                    // shift from the raw sample; phasein itself is left unchanged.
                    if (phaseout[i - 1] > phasein[i])
                        while (Math.Abs(phaseout[i - 1] - phaseout[i]) > Math.PI)
                            phaseout[i] += (2 * Math.PI);
                    else
                        while (Math.Abs(phaseout[i - 1] - phaseout[i]) > Math.PI)
                            phaseout[i] -= (2 * Math.PI);
                }
            }
            return phaseout;
        }

        /// <summary>
        /// Unwraps by differences: each raw step is folded by one 2π if it exceeds ±π, then the
        /// steps are accumulated from phasein[0]. Unlike unwrap, the input is not modified, and a
        /// step is corrected by a single turn only. Example: 3.0 then -3.0 gives a step of -6 &lt;
        /// -π, so the output is 3.0 + 2π - 6 = 3.283.
        /// </summary>
        public static void unwrap_dj(DoubleVector phasein, out DoubleVector myPhaseU,double delta)
        {
            int m = phasein.Length;
            myPhaseU = new DoubleVector(m);
            DoubleVector deltas = new DoubleVector(m);

            myPhaseU[0] = phasein[0];
            for (int i = 1; i < m; i++)
            {
                deltas[i] = phasein[i] - phasein[i - 1];
            }

            for (int i = 1; i < m; i++)
            {
                myPhaseU[i] = myPhaseU[i - 1] + deltas[i];
                if (deltas[i] > Math.PI)
                {
                    myPhaseU[i] = myPhaseU[i - 1] - (2 * Math.PI) + deltas[i];
                }
                else if (deltas[i] < -Math.PI)
                {
                    myPhaseU[i] = myPhaseU[i - 1] + (2 * Math.PI) + deltas[i];
                }
            }

        }

        /// <summary>
        /// Difference-based unwrap taken straight from complex samples via NMathFunctions.Arg,
        /// written into the caller's list and finished in degrees. The list is cleared first, so
        /// its old content is lost. An empty phasein throws at index 0.
        /// </summary>
        public static void unwrap_dj_fast(List<FloatComplex> phasein, List<double> myPhaseU)
        {
            int m = phasein.Count;
            double tmpDelta = 0;
            double newVal = 0;
            myPhaseU.Clear();
            myPhaseU.Add((double)NMathFunctions.Arg(phasein[0]));
            for (int i = 1; i < m; i++)
            {
                tmpDelta = NMathFunctions.Arg(phasein[i]) - NMathFunctions.Arg(phasein[i - 1]);
                newVal = myPhaseU[i - 1] + tmpDelta;
                if (tmpDelta > Math.PI)
                {
                    newVal = myPhaseU[i - 1] - (2 * Math.PI) + tmpDelta;
                }
                else if (tmpDelta < -Math.PI)
                {
                    newVal = myPhaseU[i - 1] + (2 * Math.PI) + tmpDelta;
                }
                // Appending keeps myPhaseU[i] aligned with phasein[i], so myPhaseU[i - 1] on the
                // next pass is the value just added.
                myPhaseU.Add(newVal);
            }

            // Convert to degrees:
            for (int i = 0; i < m; i++) myPhaseU[i] = myPhaseU[i] * 180 / Math.PI;

        }

        protected int NStandards
        {
            get { return m_NumberStandards; }
            set
            {
                m_NumberStandards = value;
            }
        }

        protected int MaxTerms
        {
            get { return m_MaxTerms; }
            set
            {
                m_MaxTerms = value;
            }
        }

        /// <summary>
        /// Setting the port count also resets MaxTerms: ED3 for 2 ports, ED4 for 3 and 40 for 4.
        /// Any other value changes only the port count and leaves MaxTerms as it was.
        /// </summary>
        protected int NPorts
        {
            get { return m_NumberPorts; }
            set
            {
                m_NumberPorts = value;

                if (m_NumberPorts == 2)
                {
                    MaxTerms = ED3;
                }
                else if (m_NumberPorts == 3)
                {
                    MaxTerms = ED4;
                }
                else if (m_NumberPorts == 4)
                {
                    MaxTerms = 40;
                }
            }
        }

        /// <summary>
        /// Besides storing the value, pushes it as "REFIMP" to every model in m_ModelHashTable, so
        /// all standards share one reference impedance.
        /// </summary>
        public double RefImpedance
        {
            get
            {
                return m_ReferenceImpedance;
            }
            set
            {
                m_ReferenceImpedance = value;

                foreach (CalStandardModel cc in m_ModelHashTable.Values)
                {
                    cc.DataIn("REFIMP", value);
                }
            }
        }

        public double RefReactance
        {
            get { return m_ReferenceReactance; }
            set
            {
                m_ReferenceReactance = value;
            }
        }

        public int NPoints
        {
            get { return m_NumberPoints; }
            set
            {
                m_NumberPoints = value;
            }
        }

        public int NAppPoints
        {
            get { return m_AppNumberPoints; }
            set
            {
                m_AppNumberPoints = value;
            }
        }

        protected List<double> Freq
        {
            get { return m_Freq; }
        }

        protected DoubleVector FreqAdj
        {
            get { return m_FreqAdjusted; }
        }

        protected int ACCounter
        {
            get { return m_acCounter; }
            set { m_acCounter = value; }
        }

        /// <summary>
        /// Resamples six factory error terms onto this calibration's frequencies and stores them in
        /// OCX under ET11, ET12, ET21, ET22, ED1 and ED2. All lists share fc_freq, which must be
        /// ascending and match each term's length.
        /// </summary>
        public void setupRFFactoryCorrection(List<double> fc_freq, List<FloatComplex> fc_et11, List<FloatComplex> fc_et12, List<FloatComplex> fc_et21, List<FloatComplex> fc_et22, List<FloatComplex> fc_ed1, List<FloatComplex> fc_ed2)
        {
            factoryTermIn(fc_freq, fc_et11, ET11);
            factoryTermIn(fc_freq, fc_et12, ET12);
            factoryTermIn(fc_freq, fc_et21, ET21);
            factoryTermIn(fc_freq, fc_et22, ET22);
            factoryTermIn(fc_freq, fc_ed1, ED1);
            factoryTermIn(fc_freq, fc_ed2, ED2);
        }

        /// <summary>
        /// Runs the six-term setup first, then adds EP1S and EP2S from the same factory frequency
        /// list.
        /// </summary>
        public void setupRFFactoryCorrection(List<double> fc_freq, List<FloatComplex> fc_et11, List<FloatComplex> fc_et12, List<FloatComplex> fc_et21, List<FloatComplex> fc_et22, List<FloatComplex> fc_ed1, List<FloatComplex> fc_ed2, List<FloatComplex> fc_ep1s, List<FloatComplex> fc_ep2s)
        {
            setupRFFactoryCorrection(fc_freq, fc_et11, fc_et12, fc_et21, fc_et22, fc_ed1, fc_ed2);
            factoryTermIn(fc_freq, fc_ep1s, EP1S);
            factoryTermIn(fc_freq, fc_ep2s, EP2S);
        }

        // a factory term onto this cal's frequencies: natural cubic splines of its real and imaginary parts
        private void factoryTermIn(List<double> fc_freq, List<FloatComplex> fc_term, int term)
        {
            // The factory frequencies and the real and imaginary parts become separate vectors,
            // because each spline fits one real-valued curve.
            DoubleVector f = new DoubleVector(fc_freq.ToArray());
            DoubleVector re = new DoubleVector(fc_term.Count);
            DoubleVector im = new DoubleVector(fc_term.Count);
            for (int i = 0; i < fc_term.Count; i++)
            {
                re[i] = fc_term[i].Real;
                im[i] = fc_term[i].Imag;
            }
            NaturalCubicSpline reSpline = new NaturalCubicSpline(f, re);
            NaturalCubicSpline imSpline = new NaturalCubicSpline(f, im);
            // Evaluates both splines at the first NPoints calibration frequencies, so m_Freq must
            // hold at least NPoints entries and OCX[term] at least NPoints slots.
            for (int i = 0; i < NPoints; i++)
                OCX[term][i] = new FloatComplex(reSpline.Evaluate(m_Freq[i]), imSpline.Evaluate(m_Freq[i]));
        }

		/// <summary>
		/// Builds m_FreqAdjusted, one entry per calibration point, for the selected line type.
		/// Waveguide and microstrip scale each frequency by the square root of an effective
		/// dielectric value. Measured and all other types copy the frequencies unchanged.
		/// </summary>
		protected void AdjustFreqNow()
		{
			m_FreqAdjusted = new DoubleVector(NPoints);

            if (LineType == LineType.WAVEGUIDE)
            {
                double sm;
                for (int i = 0; i < NPoints; i++)
                {
                    // Waveguide example: cutoff 6.5 GHz, f 10 GHz, dielectric 1 gives sm 0.65, dd
                    // 0.4225 and a2m 0.5775, so the adjusted frequency is about 7.6 GHz. A zero
                    // frequency divides by zero here.
                    sm = WaveguideCutoff / m_Freq[i];
                    double dd = sm * sm;
                    // Math.Abs keeps the square root real when dd exceeds the dielectric, for
                    // example at points below cutoff.
                    double a2m = Math.Abs(WaveguideDielectric - (dd));
                    m_FreqAdjusted[i] = m_Freq[i] * Math.Sqrt(a2m);
                }
            }
            else if (LineType == LineType.MICROSTRIP)
            {
                // The microstrip cutoff does not depend on frequency, so it is computed once
                // before the loop.
                double w = MicrostripCutoff();
                for (int i = 0; i < NPoints; i++)
                {
                    // x is (f/w)², which MicrostripEeff uses to move from the effective dielectric
                    // toward the substrate dielectric as frequency rises.
                    double i2 = Math.Pow((double)m_Freq[i] / w, 2.0);
                    double w2 = MicrostripEeff(i2);
                    m_FreqAdjusted[i] = m_Freq[i] * Math.Sqrt(w2);
                } 
            }
            else if (LineType == LineType.MEASURED)
            {
                for (int i = 0; i < NPoints; i++)
                {
                    m_FreqAdjusted[i] = m_Freq[i];
                }
            }
            else
            {
                for (int i = 0; i < NPoints; i++)
                {
                    m_FreqAdjusted[i] = m_Freq[i];
                }
            }
		}

        /// <summary>
        /// Returns (MStripEffDielectric + MStripSubDielectric·x)/(1+x). At x=0 this is the
        /// effective dielectric, and it approaches the substrate dielectric as x grows. With 6 and
        /// 10 at x=1 the result is (6+10)/2 = 8.
        /// </summary>
        private double MicrostripEeff(double x)
        {
            try
            {
                double e = MStripEffDielectric + (MStripSubDielectric * x);
                double ab = 1.0 + x;
                return e / ab;
            }
            catch
            {
                return 1.0;
            }
        }

        /// <summary>
        /// Returns MStripImpedance·√MStripSubDielectric divided by
        /// 2·MStripSubThickness·μ0·√MStripEffDielectric, plus a tiny offset.
        /// </summary>
        private double MicrostripCutoff()
        {
            try
            {
                // The vacuum permeability μ0 = 4π×10⁻⁷ H/m.
                double u0 = 1.256637061435917e-06;
                double TINY = 1e-10;
                double z;

                double xx = MStripImpedance * Math.Sqrt(MStripSubDielectric);

                double other = 2.0 * MStripSubThickness * u0 *
                    Math.Sqrt(MStripEffDielectric);

                z = xx / other;

                // The added 1e-10 keeps the result nonzero when the impedance is 0, so the
                // division by w in AdjustFreqNow does not divide by zero.
                return z + TINY;
            }
            catch
            {
                return 1.0;
            }
        }

		/// <summary>
		/// Index into the calibration frequency list; an index outside 0..Count-1 throws from the
		/// list indexer.
		/// </summary>
		public double FrequencyHz(int index)
		{
			return ( m_Freq[index]);
		}

		protected DoubleComplexVector RawCalStand
		{
			get { return (DoubleComplexVector)m_RawCalStand; }
		}

		protected DoubleComplexVector RawS
		{
			get { return (DoubleComplexVector)m_RawS; }
		}

		protected DoubleComplexVector CorrS
		{
			get { return (DoubleComplexVector)m_CorrS; }
        }

        protected DoubleComplexVector Ocx
        {
            get { return (DoubleComplexVector)m_Ocx; }
        }

        public virtual bool IncludeIsolation
        {
            get { return m_IncludeIsolation; }
            set { m_IncludeIsolation = value; }
        }

        /// <summary>
        /// The getter reports port 1 only, while the setter writes the same flag to all four ports.
        /// </summary>
        public bool SlidingLoad
        {
            get
            {
                return m_UseSlidingLoad[0];
            }
            set
            {
                m_UseSlidingLoad[0] = value;
                m_UseSlidingLoad[1] = value;
                m_UseSlidingLoad[2] = value;
                m_UseSlidingLoad[3] = value;
            }
        }

        /// <summary>
        /// Ports 1 to 4 map to slots 0 to 3; any other port leaves every slot unchanged.
        /// </summary>
        public void setSlidingLoad(AC_MiddleTierPublic.MTEnum.CalPort myPort, bool myVal)
        {
            if (myPort == CalPort.PORT_1)
                m_UseSlidingLoad[0] = myVal;
            else if (myPort == CalPort.PORT_2)
                m_UseSlidingLoad[1] = myVal;
            else if (myPort == CalPort.PORT_3)
                m_UseSlidingLoad[2] = myVal;
            else if (myPort == CalPort.PORT_4)
                m_UseSlidingLoad[3] = myVal;
        }

        /// <summary>
        /// Integer form of the per-port setter: 1 to 4 map to slots 0 to 3, and other numbers are
        /// ignored.
        /// </summary>
        public void setSlidingLoad(int myPort, bool myVal)
        {
            if (myPort == 1)
                m_UseSlidingLoad[0] = myVal;
            else if (myPort == 2)
                m_UseSlidingLoad[1] = myVal;
            else if (myPort == 3)
                m_UseSlidingLoad[2] = myVal;
            else if (myPort == 4)
                m_UseSlidingLoad[3] = myVal;
        }

        /// <summary>
        /// Reads the per-port sliding-load flag.
        /// </summary>
        public bool getSlidingLoad(AC_MiddleTierPublic.MTEnum.CalPort myPort)
        {
            if (myPort == CalPort.PORT_1)
                return m_UseSlidingLoad[0];
            else if (myPort == CalPort.PORT_2)
                return m_UseSlidingLoad[1];
            else if (myPort == CalPort.PORT_3)
                return m_UseSlidingLoad[2];
            else if (myPort == CalPort.PORT_4)
                return m_UseSlidingLoad[3];

            // An unrecognised port falls back to port 1's flag instead of throwing.
            return m_UseSlidingLoad[0];
        }

        public bool getSlidingLoad(int myPort)
        {
            if (myPort == 1)
                return m_UseSlidingLoad[0];
            else if (myPort == 2)
                return m_UseSlidingLoad[1];
            else if (myPort == 3)
                return m_UseSlidingLoad[2];
            else if (myPort == 4)
                return m_UseSlidingLoad[3];

            // Same port 1 fallback for port numbers outside 1 to 4.
            return m_UseSlidingLoad[0];
        }

        /// <summary>
        /// Like SlidingLoad, reads port 1's cutoff and writes one value to all four ports.
        /// </summary>
        protected double SlidingLoadCutoff
        {
            get 
            { 
                return m_SlidingLoadCutoff[0]; 
            }
            set 
            {
                m_SlidingLoadCutoff[0] = value;
                m_SlidingLoadCutoff[1] = value;
                m_SlidingLoadCutoff[2] = value;
                m_SlidingLoadCutoff[3] = value;
            }
        }

        protected double WaveguideCutoff
        {
            get { return m_WaveguideCutoff; }
            set { m_WaveguideCutoff = value; }
        }

        protected double WaveguideDielectric
        {
            get { return m_WaveguideDielectric; }
            set { m_WaveguideDielectric = value; }
        }

        protected double MStripStripWidth
        {
            get { return m_MStripStripWidth; }
            set { m_MStripStripWidth = value; }
        }
        protected double MStripImpedance
        {
            get { return m_MStripImpedance; }
            set { m_MStripImpedance = value; }
        }
        protected double MStripSubThickness
        {
            get { return m_MStripSubThickness; }
            set { m_MStripSubThickness = value; }
        }
        protected double MStripSubDielectric
        {
            get { return m_MStripSubDielectric; }
            set { m_MStripSubDielectric = value; }
        }
        protected double MStripEffDielectric
        {
            get { return m_MStripEffDielectric; }
            set { m_MStripEffDielectric = value; }
        }
        /// <summary>
        /// Besides storing the value, sends it as "DIELECTRIC" to every model in m_ModelHashTable.
        /// </summary>
        public double SystemDielectric
        {
            get { return m_SystemDielectric; }
            set 
            { 
                m_SystemDielectric = value;

                foreach (CalStandardModel cc in m_ModelHashTable.Values)
                {
                    cc.DataIn("DIELECTRIC", value);
                }
            
            }

        }

        public long SlidingLoadPositions
        {
            get
            {
                return m_SlidingLoadPositions;
            }
        }

        public System.Collections.ArrayList StandardsKeynames
        {
            get { return m_StandardsInTypes; }
        }

        /// <summary>
        /// Removes the keys L1S1 to L1Sn and L2S1 to L2Sn, where n is m_SlidingLoadPositions, from
        /// the standards list. ArrayList.Remove drops only the first match, so a key listed twice
        /// keeps one copy.
        /// </summary>
        protected void removeSLfromKeynames()
        {
            for (int i = 0; i < m_SlidingLoadPositions; i++)
            {
                if (StandardsKeynames.Contains("L1S" + (i + 1).ToString()))
                    StandardsKeynames.Remove("L1S" + (i + 1).ToString());
                if (StandardsKeynames.Contains("L2S" + (i + 1).ToString()))
                    StandardsKeynames.Remove("L2S" + (i + 1).ToString());
            }
        }

        /// <summary>
        /// Applies a four-port network to a port while inEDESetup is true. The network is first
        /// splined onto the calibration frequencies. If the port already has a four-port matrix,
        /// init_EDE_Quad and star4 combine the two and the result replaces the stored matrix.
        /// Otherwise the resampled network is stored with the requested mode.
        /// </summary>
        public void PerformEmbedDeembed(EmbedType myEMDE, CalType myType,CalPort calPort, IS4PData myS4P)
        {
            inEDESetup = true;
            MTS4PData myS4POld = new MTS4PData(Freq);
            MTS4PData myS4PNew = new MTS4PData(Freq);
            // myS4PNew starts on the same grid and is filled by init_EDE_Quad and star4, not by
            // this interpolation.
            s4PInterp(myS4P, myS4POld);

            TransmissionPort calp = calPort;
            if (channelAccessPoint.EmbeddingDeembedding.FourPortDUTMatrix.ContainsKey(calp))
            {
                init_EDE_Quad(myS4POld, channelAccessPoint.EmbeddingDeembedding.FourPortDUTMatrix[calp], myS4PNew,calPort);
                // The star4 flags depend on both the requested mode and the mode recorded in
                // myEDE4 for this port. Only an embed over a stored de-embed changes the recorded
                // mode (to EMBED). A de-embed over a stored embed keeps EMBED recorded.
                if (myEMDE == EmbedType.DEEMBED && myEDE4[calp] == EmbedType.DEEMBED)
                    star4(false, false);
                else if (myEMDE == EmbedType.EMBED && myEDE4[calp] == EmbedType.DEEMBED)
                {
                    star4(false, true);
                    myEDE4[calp] = EmbedType.EMBED;
                }
                else if (myEMDE == EmbedType.DEEMBED && myEDE4[calp] == EmbedType.EMBED)
                {
                    star4(true, false);
                }
                else if (myEMDE == EmbedType.EMBED && myEDE4[calp] == EmbedType.EMBED)
                {
                    star4(false, false);
                }
                // The combined network replaces the stored one, so later calls on this port build
                // on the result.
                channelAccessPoint.EmbeddingDeembedding.FourPortDUTMatrix[calp] = myS4PNew;
            }
            else
            {
                // First network for this port: the resampled copy is stored as is and its mode
                // recorded, with no error-term processing.
                channelAccessPoint.EmbeddingDeembedding.FourPortDUTMatrix[calp] = myS4POld;
                myEDE4[calp] = myEMDE;
            }
            inEDESetup = false;
        }

        /// <summary>
        /// Splines each of the 16 S-parameters from the source frequency list onto the target list,
        /// parameter by parameter.
        /// </summary>
        private void s4PInterp(IS4PData myS4P, MTS4PData interpS4P)
        {
            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S11, interpS4P.S11);
            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S12, interpS4P.S12);
            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S13, interpS4P.S13);
            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S14, interpS4P.S14);

            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S21, interpS4P.S21);
            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S22, interpS4P.S22);
            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S23, interpS4P.S23);
            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S24, interpS4P.S24);

            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S31, interpS4P.S31);
            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S32, interpS4P.S32);
            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S33, interpS4P.S33);
            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S34, interpS4P.S34);

            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S41, interpS4P.S41);
            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S42, interpS4P.S42);
            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S43, interpS4P.S43);
            interpSpline(myS4P.FreqList, interpS4P.FreqList, myS4P.S44, interpS4P.S44);
        }

        public void PerformInitEmbedDeembed(CalPort calPort) { }

        /// <summary>
        /// Applies a two-port network to one port. The network is splined onto a copy of the
        /// calibration frequencies and both versions are written out through writeNEStandard. The
        /// matching embed or de-embed routine for the calibration type then runs, and OCX is copied
        /// to the MT side at the end. Calibration types not listed skip the routine but still copy.
        /// </summary>
        public void PerformEmbedDeembed(EmbedType myEMDE, CalType myType, CalPort calPort, IMTS2PData myS2P)
        {
            List<double> fFreq = new List<double>(Freq.ToArray());

            MTS2PData myS2POld = new MTS2PData(fFreq);
            s2PInterp(myS2P, myS2POld);
            // The _in entries carry the network on its own frequencies and the _out entries the
            // resampled one, so the two can be compared.
            writeNEStandard("S11_in", myS2P.S11, myS2P.FreqList);
            writeNEStandard("S12_in", myS2P.S12, myS2P.FreqList);
            writeNEStandard("S21_in", myS2P.S21, myS2P.FreqList);
            writeNEStandard("S22_in", myS2P.S22, myS2P.FreqList);

            writeNEStandard("S11_out", myS2POld.S11, myS2POld.FreqList);
            writeNEStandard("S12_out", myS2POld.S12, myS2POld.FreqList);
            writeNEStandard("S21_out", myS2POld.S21, myS2POld.FreqList);
            writeNEStandard("S22_out", myS2POld.S22, myS2POld.FreqList);

            if (myEMDE == EmbedType.DEEMBED)
            {
                // For a twelve-term calibration under the SDDL error model, the port's position
                // among the myCalTypes keys picks the quad setup before the quad de-embed.
                if (myType == CalType.TWELVE_TERM && ErrorModel == CalType.SDDL)
                {
                    List<CalPort> myCalList = new List<CalPort>(myCalTypes.Keys);
                    int myport = getMyPort(myCalList, calPort);
                    init_EDE2_12TQuad(calPort, myCalList[myport]);
                    Deembed_12TQuad(calPort, myS2POld);
                }
                else if (myType == CalType.TWELVE_TERM)
                {
                    Deembed_12T(calPort, myS2POld);
                }
                else if (myType == CalType.ONE_PORT)
                {
                    Deembed_1P(calPort, myS2POld);
                }
                else if (myType == CalType.FOUR_PORT)
                {
                    // FOUR_PORT uses the same one-port routine as ONE_PORT.
                    Deembed_1P(calPort, myS2POld);
                }
                else if (myType == CalType.FOURTY_TERM)
                {
                    // The forty-term path needs init_EDE2_Quad for the port before Deembed_40T.
                    init_EDE2_Quad(calPort);
                    Deembed_40T(calPort, myS2POld);
                }
            }
            else
            {
                // Embedding follows the same type dispatch as the de-embed branch above, with each
                // Deembed routine replaced by its Embed counterpart.
                if (myType == CalType.TWELVE_TERM && ErrorModel == CalType.SDDL)
                {
                    List<CalPort> myCalList = new List<CalPort>(myCalTypes.Keys);
                    int myport = getMyPort(myCalList, calPort);
                    init_EDE2_12TQuad(calPort, myCalList[myport]);
                    Embed_12TQuad(calPort, myS2POld);
                }
                else if (myType == CalType.TWELVE_TERM)
                {
                    Embed_12T(calPort, myS2POld);
                }
                else if (myType == CalType.ONE_PORT)
                {
                    Embed_1P(calPort, myS2POld);
                }
                else if (myType == CalType.FOUR_PORT)
                {
                    Embed_1P(calPort, myS2POld);
                }
                else if (myType == CalType.FOURTY_TERM)
                {
                    init_EDE2_Quad(calPort);
                    Embed_40T(calPort, myS2POld);
                }
            }
            // With 4 ports the quad copy is used; every other port count takes the standard copy.
            if (NPorts == 4) copyOCXtoMTQuad();
            else copyOCXtoMT();
        }


    }
}
