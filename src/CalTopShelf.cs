/*
 * Computes a two-port calibration from 32 measured standard slots. Each port has L, O and S slots
 * and extra loads LL and LLL. There are four thru slots T, three more thru groups TL, TLL and
 * TLLL, and an ASSUR set. initCommon fixes the slot indices, default weights and thru flags.
 * initCommon2 then slices the raw data, builds the standard models and names the measured vectors.
 * Perform_12TCal fits each port's terms per frequency point by weighted least squares, derives the
 * thru terms from them, rewrites the thru-group models and repeats the fit.
 */
#undef DEBUG
#define TRACE

namespace Rendalor.Calibration
{
	using System;
	using CenterSpace.NMath.Core;

	[Serializable()]
	class CalTopShelf : CalSOLT
	{
		/// <summary>
		/// Receives the exception from the most recent failed per-point least-squares solve in any
		/// of the three solvers; each failure overwrites it, so only the last one is kept.
		/// </summary>
		private Exception exx;

		/// <summary>
		/// Runs the base constructor for the given model, then empties StandardsKeynames, so any
		/// names placed there by the base are gone.
		/// </summary>
		public CalTopShelf(AC_MiddleTierPublic.MTEnum.NIVNAModel niVNAModel) : base(niVNAModel)
		{
			StandardsKeynames.Clear();
		}

		#region "Initize"
		/// <summary>
		/// Gives each standard a fixed slot in sData, 0 to 29 for L through TLLL plus 30 and 31 for
		/// X12 and X21, which is why NStandards is 32. setupData and Rotate_init run only after the
		/// indices are set.
		/// </summary>
		protected override void initCommon(int npts)
		{
			NStandards = 32;
			L1 = 0; L2 = 1;
			O1 = 2; O2 = 3;
			S1 = 4; S2 = 5;
			T11 = 6; T12 = 7; T21 = 8; T22 = 9;
			X12 = 30; X21 = 31;
			ASSUR11 = 10; ASSUR12 = 11; ASSUR21 = 12; ASSUR22 = 13;
			LL1 = 14; LL2 = 15; LLL1 = 16; LLL2 = 17;
			TL11 = 18; TL12 = 19; TL21 = 20; TL22 = 21;
			TLL11 = 22; TLL12 = 23; TLL21 = 24; TLL22 = 25;
			TLLL11 = 26; TLLL12 = 27; TLLL21 = 28; TLLL22 = 29;

			setupData();

			Rotate_init();

			// Add weight factor
			m_CustomHashTable.Add("W1_1", 2.0);
			// Wk_1 feeds the phase-1 eight-standard solve, with k running 1..8 in row order L, O,
			// S, LL, LLL, TL, TLL, TLLL. Every row is divided by its weight, so a row weighted 8.0
			// has one eighth the pull of a row weighted 1.0.
			m_CustomHashTable.Add("W2_1", 1.0);
			m_CustomHashTable.Add("W3_1", 1.0);
			m_CustomHashTable.Add("W4_1", 1.0);
			m_CustomHashTable.Add("W5_1", 2.0);
			m_CustomHashTable.Add("W6_1", 8.0);
			m_CustomHashTable.Add("W7_1", 8.0);
			m_CustomHashTable.Add("W8_1", 8.0);
			// Wk_2 holds the same eight weights for phase 2. getWeight_Phase2 also uses W1_2 as
			// its strong value and W8_2 as its weak value.
			m_CustomHashTable.Add("W1_2", 2.0);
			m_CustomHashTable.Add("W2_2", 1.0);
			m_CustomHashTable.Add("W3_2", 1.0);
			m_CustomHashTable.Add("W4_2", 1.0);
			m_CustomHashTable.Add("W5_2", 2.0);
			m_CustomHashTable.Add("W6_2", 8.0);
			m_CustomHashTable.Add("W7_2", 8.0);
			m_CustomHashTable.Add("W8_2", 8.0);

            // Nonzero makes Perform1PCal_Phase2 choose weights per frequency point through
            // getWeight_Phase2; 0 keeps the fixed Wk_2 values with only the L/O magnitude swap.
            m_CustomHashTable.Add("AUTOWEIGHT", 1.0d);

			ifreqbinTS = new System.Collections.Generic.List<int>(npts);
			initListLoad(ifreqbinTS, npts);

			// Each port pair of a four-port set starts with its true-thru flag off.
			myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.p12, false);
			myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.p13, false);
			myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.p14, false);
			myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.p23, false);
			myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.p24, false);
			myTrueThru.Add(AC_MiddleTierPublic.MTEnum.CalPort.p34, false);

		}

		/// <summary>
		/// Depends on initCommon having run, since it reads NStandards and the slot indices set
		/// there.
		/// </summary>
		protected override void initCommon2(int npts)
		{
			// Takes the first NStandards*npts values of m_AllData, one block per standard. The
			// NMath Range end is inclusive, so npts = 201 gives indices 0..6431, which is 6432
			// values.
			m_RawCalStand = m_AllData[new Range(0, NStandards * npts - 1)];
			// Models are built before the names are mapped. Each name here must match the slot
			// index set in initCommon, so the two lists change together.
			setupStandardsModels();
			m_HashTable.Add("L1", sData[L1]);
			m_HashTable.Add("L2", sData[L2]);
			m_HashTable.Add("O1", sData[O1]);
			m_HashTable.Add("O2", sData[O2]);
			m_HashTable.Add("S1", sData[S1]);
			m_HashTable.Add("S2", sData[S2]);
			m_HashTable.Add("T11", sData[T11]);
			m_HashTable.Add("T12", sData[T12]);
			m_HashTable.Add("T21", sData[T21]);
			m_HashTable.Add("T22", sData[T22]);
			m_HashTable.Add("ASSUR11", sData[ASSUR11]);
			m_HashTable.Add("ASSUR12", sData[ASSUR12]);
			m_HashTable.Add("ASSUR21", sData[ASSUR21]);
			m_HashTable.Add("ASSUR22", sData[ASSUR22]);
			m_HashTable.Add("LL1", sData[LL1]);
			m_HashTable.Add("LL2", sData[LL2]);
			m_HashTable.Add("LLL1", sData[LLL1]);
			m_HashTable.Add("LLL2", sData[LLL2]);
			m_HashTable.Add("TL11", sData[TL11]);
			m_HashTable.Add("TL12", sData[TL12]);
			m_HashTable.Add("TL21", sData[TL21]);
			m_HashTable.Add("TL22", sData[TL22]);
			m_HashTable.Add("TLL11", sData[TLL11]);
			m_HashTable.Add("TLL12", sData[TLL12]);
			m_HashTable.Add("TLL21", sData[TLL21]);
			m_HashTable.Add("TLL22", sData[TLL22]);
			m_HashTable.Add("TLLL11", sData[TLLL11]);
			m_HashTable.Add("TLLL12", sData[TLLL12]);
			m_HashTable.Add("TLLL21", sData[TLLL21]);
			m_HashTable.Add("TLLL22", sData[TLLL22]);
			m_HashTable.Add("X12", sData[X12]);
			m_HashTable.Add("X21", sData[X21]);
			
		}

		/// <summary>
		/// Builds one model per standard name in a fixed order and registers it in ModelHashTable
		/// under that name. The array size counts exactly what is ordered: 3 per port plus 8 (four
		/// T, four ASSUR). For Method_TopShelf it adds 2 more per port plus 12 (four each of TL,
		/// TLL and TLLL). With NPorts = 2 that is 30 for TopShelf and 14 otherwise.
		/// </summary>
		protected override void setupStandardsModels()
		{
			CalDeviceFactory calDeviceFactory = new CalDeviceFactory();

			if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Method_TopShelf)
				m_calStandardModel = new CalStandardModel[20 + NPorts * 5];
			else
				m_calStandardModel = new CalStandardModel[8 + NPorts * 3];

			int m_nPos = 0;
			// Keys come from the loop counter, giving L1, S1, O1, L2 and so on. These are the
			// names the least-squares solvers build with "L" + port.
			for (int i = 1; i <= NPorts; i++)
			{
				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Load_Fixed, NPoints);
				ModelHashTable.Add("L" + i, m_calStandardModel[m_nPos]);
				m_nPos++;

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Short, NPoints);
				ModelHashTable.Add("S" + i, m_calStandardModel[m_nPos]);
				m_nPos++;

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Open, NPoints);
				ModelHashTable.Add("O" + i, m_calStandardModel[m_nPos]);
				m_nPos++;
			}
			// The four T models are ordered for every method. PerformThruCal reads them by name
			// unless the T12 model is complex.
			m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
			ModelHashTable.Add("T11", m_calStandardModel[m_nPos]);
			m_nPos++;

			m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
			ModelHashTable.Add("T12", m_calStandardModel[m_nPos]);
			m_nPos++;

			m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
			ModelHashTable.Add("T21", m_calStandardModel[m_nPos]);
			m_nPos++;

			m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
			ModelHashTable.Add("T22", m_calStandardModel[m_nPos]);
			m_nPos++;

			// UpdateLoadThrus later overwrites these four ASSUR models with the TLLL group's
			// vectors.
			m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Assurance, NPoints);
			ModelHashTable.Add("ASSUR11", m_calStandardModel[m_nPos]);
			m_nPos++;

			m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Assurance, NPoints);
			ModelHashTable.Add("ASSUR12", m_calStandardModel[m_nPos]);
			m_nPos++;

			m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Assurance, NPoints);
			ModelHashTable.Add("ASSUR21", m_calStandardModel[m_nPos]);
			m_nPos++;

			m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Assurance, NPoints);
			ModelHashTable.Add("ASSUR22", m_calStandardModel[m_nPos]);
			m_nPos++;

			// Only TopShelf adds the extra loads and the three thru groups. The eight-standard
			// solves and UpdateLoadThrus read these names, so they depend on this branch having
			// run.
			if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.Method_TopShelf)
			{
				for (int i = 1; i <= NPorts; i++)
				{
					m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Load_Fixed, NPoints);
					ModelHashTable.Add("LL" + i, m_calStandardModel[m_nPos]);
					m_nPos++;

					m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Load_Fixed, NPoints);
					ModelHashTable.Add("LLL" + i, m_calStandardModel[m_nPos]);
					m_nPos++;
				}

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
				ModelHashTable.Add("TL11", m_calStandardModel[m_nPos]);
				m_nPos++;

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
				ModelHashTable.Add("TL12", m_calStandardModel[m_nPos]);
				m_nPos++;

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
				ModelHashTable.Add("TL21", m_calStandardModel[m_nPos]);
				m_nPos++;

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
				ModelHashTable.Add("TL22", m_calStandardModel[m_nPos]);
				m_nPos++;

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
				ModelHashTable.Add("TLL11", m_calStandardModel[m_nPos]);
				m_nPos++;

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
				ModelHashTable.Add("TLL12", m_calStandardModel[m_nPos]);
				m_nPos++;

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
				ModelHashTable.Add("TLL21", m_calStandardModel[m_nPos]);
				m_nPos++;

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
				ModelHashTable.Add("TLL22", m_calStandardModel[m_nPos]);
				m_nPos++;

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
				ModelHashTable.Add("TLLL11", m_calStandardModel[m_nPos]);
				m_nPos++;

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
				ModelHashTable.Add("TLLL12", m_calStandardModel[m_nPos]);
				m_nPos++;

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
				ModelHashTable.Add("TLLL21", m_calStandardModel[m_nPos]);
				m_nPos++;

				m_calStandardModel[m_nPos] = calDeviceFactory.orderCalDevice(CalStandard.Thru, NPoints);
				ModelHashTable.Add("TLLL22", m_calStandardModel[m_nPos]);
				m_nPos++;
			}
		}

		#endregion

		#region "Properties/Methods"

        /// <summary>
        /// Reads only frequency point 1, the second point, so at least two points are needed. Uses
        /// the T, TL and TLL thru measurements at each port, turns each into a magnitude and forms
        /// T/TLL and T/TL ratios per port. Normal needs port 1's T/TLL ratio at or above
        /// 1.258925412 and port 2's at or below 1.059253725, with the T/TL ratios the other way
        /// round. Reversed is the mirror. Example: |T11| = 0.5 and |TLL11| = 0.35 give 1.43, which
        /// passes port 1's first test.
        /// </summary>
        public override AC_MiddleTierPublic.MTEnum.ACOrient TestOrientation()
		{
			AC_MiddleTierPublic.MTEnum.ACOrient myACOrientation = AC_MiddleTierPublic.MTEnum.ACOrient.InValid;

			FloatComplex fcT11, fcT22, fcTL11, fcTL22, fcTLL11, fcTLL22;
			fcT11 = sData[T11][1];
			fcT22 = sData[T22][1];
			fcTL11 = sData[TL11][1];
			fcTL22 = sData[TL22][1];
			fcTLL11 = sData[TLL11][1];
			fcTLL22 = sData[TLL22][1];

			double dT11 = NMathFunctions.Sqrt(fcT11.Real * fcT11.Real + fcT11.Imag * fcT11.Imag);
			double dT22 = NMathFunctions.Sqrt(fcT22.Real * fcT22.Real + fcT22.Imag * fcT22.Imag);
			double dTL11 = NMathFunctions.Sqrt(fcTL11.Real * fcTL11.Real + fcTL11.Imag * fcTL11.Imag);
			double dTL22 = NMathFunctions.Sqrt(fcTL22.Real * fcTL22.Real + fcTL22.Imag * fcTL22.Imag);
			double dTLL11 = NMathFunctions.Sqrt(fcTLL11.Real * fcTLL11.Real + fcTLL11.Imag * fcTLL11.Imag);
			double dTLL22 = NMathFunctions.Sqrt(fcTLL22.Real * fcTLL22.Real + fcTLL22.Imag * fcTLL22.Imag);

			// A zero magnitude in a divisor gives infinity, or NaN when both magnitudes are zero.
			// A NaN ratio fails every comparison below, so the result falls through to InValid.
			double t11_LL = dT11 / dTLL11;
			double t22_LL = dT22 / dTLL22;
			double x11_LL = dT11 / dTL11;
			double x22_LL = dT22 / dTL22;

			// limit_Lower holds the larger value and serves as the at-or-above bound; limit_Upper
			// serves as the at-or-below bound. A ratio strictly between 1.059253725 and
			// 1.258925412 meets neither bound and leads to InValid.
			double limit_Lower = 1.258925412;
			double limit_Upper = 1.059253725;


			double myPort1 = limit_Lower;
			double myPort2 = limit_Upper;
			
			if ((t11_LL >= myPort1) && (t22_LL <= myPort2) && (x11_LL <= myPort2) && (x22_LL >= myPort1))
			{
				myACOrientation = AC_MiddleTierPublic.MTEnum.ACOrient.Normal;
			}
			else if ((t11_LL <= myPort2) && (t22_LL >= myPort1) && (x11_LL >= myPort1) && (x22_LL <= myPort2))
			{
				myACOrientation = AC_MiddleTierPublic.MTEnum.ACOrient.Reversed;
			}
			else
			{
				myACOrientation = AC_MiddleTierPublic.MTEnum.ACOrient.InValid;
			}
			
			return myACOrientation;
		}


		/// <summary>
		/// Order matters. The first thru solve needs both ports' phase-1 terms, and UpdateLoadThrus
		/// runs after it, reading EP1L and EP2L and rewriting the thru-group models. Phase 2 then
		/// refits each port against those rewritten models, and the second PerformThruCal rebuilds
		/// the thru terms from the refined port terms before isolation.
		/// </summary>
		protected override void Perform_12TCal()
		{
			Perform1PCal_8(1);
			Perform1PCal_8(2);
			PerformThruCal();
			UpdateLoadThrus();
			Perform1PCal_Phase2(1);
			Perform1PCal_Phase2(2);
			PerformThruCal();
			PerformIsolation();
		}

        /// <summary>
        /// One-path form: C1_S11_S22 fits port 1 with five standards and fills only the port-1 thru
        /// terms, and C1_S22_S11 does the same for port 2. Any other model skips both steps, and
        /// only PerformIsolation runs.
        /// </summary>
        protected override void Perform1P2PCal(AC_MiddleTierPublic.MTEnum.CalType myModel)
		{
			if (myModel == AC_MiddleTierPublic.MTEnum.CalType.C1_S11_S22)
			{
				Perform1PCal(1);
				// The single-direction thru solve runs after the port's one-port terms exist,
				// because it reads them.
				PerformThruCal(myModel);
			}
            else if (myModel == AC_MiddleTierPublic.MTEnum.CalType.C1_S22_S11)
			{
				Perform1PCal(2);
				PerformThruCal(myModel);
			}

			PerformIsolation();
		}

		/// <summary>
		/// Fills the thru terms for both directions from the one-port terms. OCX[4] and OCX[3] come
		/// from port-1 terms OCX[0..2] with the T11 and T21 measurements. OCX[10] and OCX[9] come
		/// from port-2 terms OCX[6..8] with T22 and T12. Both ports must be solved first. Values
		/// are computed in double precision and rounded to float as they are stored point by point.
		/// </summary>
		protected void PerformThruCal()
		{
			DoubleVector zerov = new DoubleVector(NPoints, 0);
			DoubleVector onev = new DoubleVector(NPoints, 1);
			DoubleComplexVector T11, T12, T21, T22;
			DoubleComplexVector m_difference = new DoubleComplexVector(NPoints);
			DoubleComplexVector m_numerator = new DoubleComplexVector(NPoints);
			DoubleComplexVector m_denominator = new DoubleComplexVector(NPoints);
			DoubleComplexVector m_result = new DoubleComplexVector(NPoints);
			DoubleComplexVector deltaorient = new DoubleComplexVector(NPoints);
			DoubleVector systemphase = new DoubleVector(NPoints);
			T11 = null;
			T12 = null;
			T21 = null;
			T22 = null;

			bool myThruIsComplex = GetCalStandardModelComplexThru("T12");
			// The true-thru path runs only when UseTrueThru is set and the T12 model is not
			// complex. It treats the thru as pure phase and returns before the model-based path.
			if ((UseTrueThru) && (!myThruIsComplex))
			{
				DoubleComplexVector T22ideal = new DoubleComplexVector(NPoints);

				// With phi = TwoPidC*ThruLength*FreqAdj per point, this builds exp(j·phi), then
				// exp(j·2phi) and exp(−j·2phi). Example: phi = 0.5 rad gives e^{j0.5}, e^{j1.0}
				// and e^{−j1.0}.
				systemphase = TwoPidC * ThruLength * FreqAdj;
				deltaorient = new DoubleComplexVector(zerov, systemphase);
				deltaorient = NMathFunctions.Exp(deltaorient);
				systemphase = 2.0 * systemphase;   // phase ideal 2X1 thru states
				DoubleComplexVector deltaorient2 = new DoubleComplexVector(zerov, systemphase);
				deltaorient2 = NMathFunctions.Exp(deltaorient2);
				systemphase = -systemphase;   // phase ideal 1X2 thru states
				DoubleComplexVector deltaorient3 = new DoubleComplexVector(zerov, systemphase);
				deltaorient3 = NMathFunctions.Exp(deltaorient3);

				// Removes the port-2 terms from the T22 measurement M as (M − OCX[6]) / (OCX[8] +
				// OCX[7]·(M − OCX[6])), then rotates the result by exp(j·2phi) to give OCX[10].
				m_numerator = (DoubleComplexVector)(sData[CalSOLT.T22] - OCX[6]);
				m_denominator = ((DoubleComplexVector)OCX[8]) + ((DoubleComplexVector)OCX[7]) * m_numerator;
				m_result = m_numerator / m_denominator;
				T22ideal = deltaorient2 * m_result;

				for (int i = 0; i < NPoints; i++)
				{
                    OCX[10][i] = new FloatComplex((float)T22ideal[i].Real, (float)T22ideal[i].Imag);
				}

				m_numerator = (DoubleComplexVector)(sData[CalSOLT.T11] - OCX[0]);	// m_numerator is D1 - EDFEDR
				m_denominator = ((DoubleComplexVector)OCX[2]) + ((DoubleComplexVector)OCX[1]) * m_numerator;
				m_result = m_numerator / m_denominator;
				T22ideal = deltaorient2 * m_result;
				for (int i = 0; i < NPoints; i++)
				{
                    OCX[4][i] = new FloatComplex((float)T22ideal[i].Real, (float)T22ideal[i].Imag);
				}

				// Reads OCX[4] written just above, so the port-1 reflection step must come first.
				// The result is exp(j·phi)·T21·(1 − OCX[1]·OCX[4]·exp(−j·2phi)). OCX[9] below
				// likewise needs OCX[10].
				m_numerator = (DoubleComplexVector)(OCX[1] * OCX[4]);
				T22ideal = deltaorient * (DoubleComplexVector)(sData[CalSOLT.T21]) * ((DoubleComplex)1.0 - m_numerator * deltaorient3);	// T21*TSFsecond
				for (int i = 0; i < NPoints; i++)
				{
                    OCX[3][i] = new FloatComplex((float)T22ideal[i].Real, (float)T22ideal[i].Imag);
				}

				m_numerator = (DoubleComplexVector)(OCX[10] * OCX[7]);
				T22ideal = deltaorient * (DoubleComplexVector)(sData[CalSOLT.T12]) * ((DoubleComplex)1.0 - m_numerator * deltaorient3);	//T12*TDFfirst
				for (int i = 0; i < NPoints; i++)
				{
                    OCX[9][i] = new FloatComplex((float)T22ideal[i].Real, (float)T22ideal[i].Imag);
				}
				return;
			}

			// Model-based path. A complex thru supplies only the T12 model: its _S11OR value
			// stands for both reflections and its OR value for both transmissions, so the thru is
			// treated as symmetric.
			if (myThruIsComplex)
			{
				T11 = (DoubleComplexVector)GetCalStandardModel_S11OR("T12");
				T12 = (DoubleComplexVector)GetCalStandardModelOR("T12");
				T21 = (DoubleComplexVector)GetCalStandardModelOR("T12");
				T22 = (DoubleComplexVector)GetCalStandardModel_S11OR("T12");
			}
			else
			{
				T11 = (DoubleComplexVector)GetCalStandardModel("T11");
				T12 = (DoubleComplexVector)GetCalStandardModel("T12");
				T21 = (DoubleComplexVector)GetCalStandardModel("T21");
				T22 = (DoubleComplexVector)GetCalStandardModel("T22");
			}

			// deltaorient is reused here as the thru determinant T11·T22 − T21·T12; the phase
			// value computed earlier plays no part on this path.
			deltaorient = T11 * T22 - T21 * T12;

			// Port-2 side: OCX[10] = ((M − OCX[6])(T22·OCX[7] − 1) + T22·OCX[8]) / ((M −
			// OCX[6])(Δ·OCX[7] − T11) + Δ·OCX[8]). m_denominator is reused for OCX[9], so nothing
			// may overwrite it between the two results.
			m_difference = (DoubleComplexVector)(sData[CalSOLT.T22] - OCX[6]);
			m_numerator = m_difference * (T22 * (DoubleComplexVector)OCX[7] - 1) + T22 * (DoubleComplexVector)OCX[8];
			m_denominator = m_difference * (deltaorient * (DoubleComplexVector)OCX[7] - T11) + deltaorient * (DoubleComplexVector)OCX[8];
			m_result = m_numerator / m_denominator;
			for (int i = 0; i < NPoints; i++)
			{
                OCX[10][i] = new FloatComplex((float)m_result[i].Real, (float)m_result[i].Imag);
			}
			// OCX[9] is −T21 times the measured T12 times OCX[8], over the same port-2
			// denominator.
			m_numerator = -T21 * (DoubleComplexVector)sData[CalSOLT.T12] * (DoubleComplexVector)OCX[8];
			m_result = m_numerator / m_denominator;
			for (int i = 0; i < NPoints; i++)
			{
                OCX[9][i] = new FloatComplex((float)m_result[i].Real, (float)m_result[i].Imag);
			}

			// The port-1 side mirrors the port-2 side, using OCX[0..2] with T11 and T22 swapped.
			// Its denominator serves both OCX[4] and OCX[3].
			m_difference = (DoubleComplexVector)(sData[CalSOLT.T11] - OCX[0]);   // m_difference is D1 - EDFEDR
			m_numerator = m_difference * (T11 * (DoubleComplexVector)OCX[1] - 1) + T11 * (DoubleComplexVector)OCX[2];
			m_denominator = m_difference * (deltaorient * (DoubleComplexVector)OCX[1] - T22) + deltaorient * (DoubleComplexVector)OCX[2];
			m_result = m_numerator / m_denominator;
			for (int i = 0; i < NPoints; i++)
			{
                OCX[4][i] = new FloatComplex((float)m_result[i].Real, (float)m_result[i].Imag);
			}

			m_numerator = -T12 * (DoubleComplexVector)sData[CalSOLT.T21] * (DoubleComplexVector)OCX[2];
			m_result = m_numerator / m_denominator;
			for (int i = 0; i < NPoints; i++)
			{
                OCX[3][i] = new FloatComplex((float)m_result[i].Real, (float)m_result[i].Imag);
			}
		}

		/// <summary>
		/// Single-direction form: C1_S11_S22 writes only OCX[4] and OCX[3], and C1_S22_S11 writes
		/// only OCX[10] and OCX[9], using the same true-thru and model-based formulas as the
		/// two-direction version. Any other value builds the phase vectors and writes nothing. The
		/// model-based paths keep the determinant in their own variable, so deltaorient keeps its
		/// phase meaning here.
		/// </summary>
		protected void PerformThruCal(AC_MiddleTierPublic.MTEnum.CalType myModel)
		{
			DoubleVector zerov = new DoubleVector(NPoints, 0);
			DoubleVector onev = new DoubleVector(NPoints, 1);
			DoubleComplexVector T11, T12, T21, T22;
			DoubleComplexVector m_numerator = new DoubleComplexVector(NPoints);
			DoubleComplexVector m_denominator = new DoubleComplexVector(NPoints);
			DoubleComplexVector m_result = new DoubleComplexVector(NPoints);
			DoubleVector systemphase = new DoubleVector(NPoints);
			T11 = null;
			T12 = null;
			T21 = null;
			T22 = null;

			systemphase = TwoPidC * ThruLength * FreqAdj;
			DoubleComplexVector deltaorient = new DoubleComplexVector(zerov, systemphase);
			deltaorient = NMathFunctions.Exp(deltaorient);
			systemphase = 2.0 * systemphase;   // phase ideal 2X1 thru states
			DoubleComplexVector deltaorient2 = new DoubleComplexVector(zerov, systemphase);
			deltaorient2 = NMathFunctions.Exp(deltaorient2);
			systemphase = -systemphase;   // phase ideal 1X2 thru states
			DoubleComplexVector deltaorient3 = new DoubleComplexVector(zerov, systemphase);
			deltaorient3 = NMathFunctions.Exp(deltaorient3);

			bool myThruIsComplex = GetCalStandardModelComplexThru("T12");
			if (myModel == AC_MiddleTierPublic.MTEnum.CalType.C1_S11_S22)
			{
				if ((UseTrueThru) && (!myThruIsComplex))
				{
					m_numerator = (DoubleComplexVector)(sData[CalSOLT.T11] - OCX[0]);
					m_denominator = ((DoubleComplexVector)OCX[2]) + ((DoubleComplexVector)OCX[1]) * m_numerator;
					m_result = m_numerator / m_denominator;
					m_result = deltaorient2 * m_result;

					for (int i = 0; i < NPoints; i++)
					{
                        OCX[4][i] = new FloatComplex((float)m_result[i].Real, (float)m_result[i].Imag);
					}

					// Reads OCX[4] stored just above, so the reflection loop must finish before
					// this line.
					m_numerator = (DoubleComplexVector)(OCX[1] * OCX[4]);
					m_result = deltaorient * (DoubleComplexVector)sData[CalSOLT.T21] * ((DoubleComplex)1.0 - m_numerator * deltaorient3);	// T21*TSFsecond
					for (int i = 0; i < NPoints; i++)
					{
                        OCX[3][i] = new FloatComplex((float)m_result[i].Real, (float)m_result[i].Imag);
					}
					return;
				}

				if (myThruIsComplex)
				{
					T11 = (DoubleComplexVector)GetCalStandardModel_S11OR("T12");
					T12 = (DoubleComplexVector)GetCalStandardModelOR("T12");
					T21 = (DoubleComplexVector)GetCalStandardModelOR("T12");
					T22 = (DoubleComplexVector)GetCalStandardModel_S11OR("T12");
				}
				else
				{
					T11 = (DoubleComplexVector)GetCalStandardModel("T11");
					T12 = (DoubleComplexVector)GetCalStandardModel("T12");
					T21 = (DoubleComplexVector)GetCalStandardModel("T21");
					T22 = (DoubleComplexVector)GetCalStandardModel("T22");
				}

				DoubleComplexVector deltaorient_from_thrus = new DoubleComplexVector(NPoints);
				DoubleComplexVector D1minusEDFEDR = new DoubleComplexVector(NPoints);
				DoubleComplexVector T11minusT22ideal = new DoubleComplexVector(NPoints);
				
				// Determinant of the thru model, used in both the numerator and the denominator
				// below.
				deltaorient_from_thrus = T11 * T22 - T21 * T12;

				D1minusEDFEDR = (DoubleComplexVector)(sData[CalSOLT.T11] - OCX[0]);
				m_numerator = D1minusEDFEDR * (T11 * (DoubleComplexVector)OCX[1] - 1) + T11 * (DoubleComplexVector)OCX[2];
				m_denominator = D1minusEDFEDR * (deltaorient_from_thrus * (DoubleComplexVector)OCX[1] - T22) + deltaorient_from_thrus * (DoubleComplexVector)OCX[2];
				T11minusT22ideal = m_numerator / m_denominator;
				for (int i = 0; i < NPoints; i++)
				{
                    OCX[4][i] = new FloatComplex((float)T11minusT22ideal[i].Real, (float)T11minusT22ideal[i].Imag);
				}
				// Reuses the denominator from the OCX[4] step, so the two results share one solve.
				m_numerator = -T12 * (DoubleComplexVector)sData[CalSOLT.T21] * (DoubleComplexVector)OCX[2];
				T11minusT22ideal = m_numerator / m_denominator;
				for (int i = 0; i < NPoints; i++)
				{
                    OCX[3][i] = new FloatComplex((float)T11minusT22ideal[i].Real, (float)T11minusT22ideal[i].Imag);
				}
			}  // END IF EQ C1
			else if (myModel == AC_MiddleTierPublic.MTEnum.CalType.C1_S22_S11)
			{
				// Port-2 mirror of the branch above, filling OCX[10] before OCX[9] because OCX[9]
				// reads it.
				if ((UseTrueThru) && (!myThruIsComplex))
				{
					DoubleComplexVector T22ideal = new DoubleComplexVector(NPoints);

					m_numerator = (DoubleComplexVector)(sData[CalSOLT.T22] - OCX[6]);
					m_denominator = ((DoubleComplexVector)OCX[8]) + ((DoubleComplexVector)OCX[7]) * m_numerator;
					m_result = m_numerator / m_denominator;
					T22ideal = deltaorient2 * m_result;

					for (int i = 0; i < NPoints; i++)
					{
                        OCX[10][i] = new FloatComplex((float)T22ideal[i].Real, (float)T22ideal[i].Imag);
					}

					m_numerator = (DoubleComplexVector)(OCX[10] * OCX[7]);
					T22ideal = deltaorient * (DoubleComplexVector)sData[CalSOLT.T12] * ((DoubleComplex)1.0 - m_numerator * deltaorient3);	//T12*TDFfirst

					for (int i = 0; i < NPoints; i++)
					{
                        OCX[9][i] = new FloatComplex((float)T22ideal[i].Real, (float)T22ideal[i].Imag);
					}
					return;
				}

				if (myThruIsComplex)
				{
					T11 = (DoubleComplexVector)GetCalStandardModel_S11OR("T12");
					T12 = (DoubleComplexVector)GetCalStandardModelOR("T12");
					T21 = (DoubleComplexVector)GetCalStandardModelOR("T12");
					T22 = (DoubleComplexVector)GetCalStandardModel_S11OR("T12");
				}
				else
				{
					T11 = (DoubleComplexVector)GetCalStandardModel("T11");
					T12 = (DoubleComplexVector)GetCalStandardModel("T12");
					T21 = (DoubleComplexVector)GetCalStandardModel("T21");
					T22 = (DoubleComplexVector)GetCalStandardModel("T22");
				}

				DoubleComplexVector deltaorient_from_thrus = new DoubleComplexVector(NPoints);
				DoubleComplexVector D2minusEDFEDR = new DoubleComplexVector(NPoints);
				DoubleComplexVector T22minusT11ideal = new DoubleComplexVector(NPoints);

				deltaorient_from_thrus = T11 * T22 - T21 * T12;

				D2minusEDFEDR = (DoubleComplexVector)(sData[CalSOLT.T22] - OCX[6]);
				m_numerator = D2minusEDFEDR * (T22 * (DoubleComplexVector)OCX[7] - 1) + T22 * (DoubleComplexVector)OCX[8];
				m_denominator = D2minusEDFEDR * (deltaorient_from_thrus * (DoubleComplexVector)OCX[7] - T11) + deltaorient_from_thrus * (DoubleComplexVector)OCX[8];
				T22minusT11ideal = m_numerator / m_denominator;
				for (int i = 0; i < NPoints; i++)
				{
                    OCX[10][i] = new FloatComplex((float)T22minusT11ideal[i].Real, (float)T22minusT11ideal[i].Imag);
				}
				m_numerator = -T21 * (DoubleComplexVector)sData[CalSOLT.T12] * (DoubleComplexVector)OCX[8];
				T22minusT11ideal = m_numerator / m_denominator;
				for (int i = 0; i < NPoints; i++)
				{
					OCX[9][i] = new FloatComplex((float)T22minusT11ideal[i].Real, (float)T22minusT11ideal[i].Imag);
				}
			} // END IF EQ C2
		}

		/// <summary>
		/// Rewrites the 11 and 22 models of the TL, TLL and TLLL thru groups as seen with the far
		/// port terminated. The new 11 is S11 + S21·S12·Γ2/(1 − S22·Γ2) with Γ2 = EP2L, and the new
		/// 22 is S22 + S21·S12·Γ1/(1 − S11·Γ1) with Γ1 = EP1L. The 12 and 21 models are not
		/// changed. Phase 2 reads the rewritten models through the "TL"+port+port style names.
		/// </summary>
		protected void UpdateLoadThrus()
		{
			DoubleVector zerov = new DoubleVector(NPoints, 0.0);
			DoubleVector onev = new DoubleVector(NPoints, 1.0);
			// ztherm is 0, so each (Γ − ztherm) equals Γ. It appears in all six updates, so
			// changing it would shift every one of them.
			double ztherm = 0.0;
			DoubleComplexVector fe, se, tfe, tse, tstd;
			DoubleComplexVector update;
			fe = (DoubleComplexVector)GetCalStandardModel("TL11");
			se = (DoubleComplexVector)GetCalStandardModel("TL12");
			tfe = (DoubleComplexVector)GetCalStandardModel("TL21");
			tse = (DoubleComplexVector)GetCalStandardModel("TL22");
			update = new DoubleComplexVector(NPoints);
			DoubleComplexVector ep2w = (DoubleComplexVector)DataOut("EP2L");
			DoubleComplexVector ep1 = (DoubleComplexVector)DataOut("EP1L");

			update = fe + tfe * se * (ep2w - (DoubleComplex)ztherm) / ((DoubleComplexVector)onev - tse * (ep2w - (DoubleComplex)ztherm));
			SetCalStandardModelData("TL11", update);
			update = tse + tfe * se * (ep1 - (DoubleComplex)ztherm) / ((DoubleComplexVector)onev - fe * (ep1 - (DoubleComplex)ztherm));
			SetCalStandardModelData("TL22", update);

			fe = (DoubleComplexVector)GetCalStandardModel("TLL11");
			se = (DoubleComplexVector)GetCalStandardModel("TLL12");
			tfe = (DoubleComplexVector)GetCalStandardModel("TLL21");
			tse = (DoubleComplexVector)GetCalStandardModel("TLL22");

			update = fe + tfe * se * (ep2w - (DoubleComplex)ztherm) / ((DoubleComplexVector)onev - tse * (ep2w - (DoubleComplex)ztherm));
			SetCalStandardModelData("TLL11", update);
			update = tse + tfe * se * (ep1 - (DoubleComplex)ztherm) / ((DoubleComplexVector)onev - fe * (ep1 - (DoubleComplex)ztherm));
			SetCalStandardModelData("TLL22", update);

			fe = (DoubleComplexVector)GetCalStandardModel("TLLL11");
			se = (DoubleComplexVector)GetCalStandardModel("TLLL12");
			tfe = (DoubleComplexVector)GetCalStandardModel("TLLL21");
			tse = (DoubleComplexVector)GetCalStandardModel("TLLL22");

			// The ASSUR models receive the TLLL group's four vectors at this step, ahead of the
			// TLLL11 and TLLL22 updates below.
			SetCalStandardModelData("ASSUR11", fe);
			SetCalStandardModelData("ASSUR12", se);
			SetCalStandardModelData("ASSUR21", tfe);
			SetCalStandardModelData("ASSUR22", tse);

			update = fe + tfe * se * (ep2w - (DoubleComplex)ztherm) / ((DoubleComplexVector)onev - tse * (ep2w - (DoubleComplex)ztherm));
			SetCalStandardModelData("TLLL11", update);
			update = tse + tfe * se * (ep1 - (DoubleComplex)ztherm) / ((DoubleComplexVector)onev - fe * (ep1 - (DoubleComplex)ztherm));
			SetCalStandardModelData("TLLL22", update);
		}

		/// <summary>
		/// Used by Perform1P2PCal; the five rows are that port's L, O, S, LL and LLL.
		/// </summary>
		protected override void Perform1PCal(int port)
		{	// least squares calibration for 1 port, 5 standards
			Perform1PLeastSquaresCal_5(port);
		}

		protected void Perform1PCal_8(int port)
		{	// least squares calibration for 1 port, 8 standards
			Perform1PLeastSquaresCal_8_Phase1(port);
		}
		/// <summary>
		/// AUTOWEIGHT defaults to 1.0 from initCommon, so unless it is changed, the per-point
		/// ranking in getWeight_Phase2 is used.
		/// </summary>
		protected void Perform1PCal_Phase2(int port)
		{	// least squares calibration for 1 port, 8 standards
			if (m_CustomHashTable["AUTOWEIGHT"] != 0)
				Perform1PLeastSquaresCal_8_Phase2(port, true);
			else
				Perform1PLeastSquaresCal_8_Phase2(port, false);
		}

        /// <summary>
        /// For each frequency point, solves a 5×3 complex least-squares system whose rows read m =
        /// X0 + X1·m·g − X2·g. Here m is the measured and g the model reflection of L, O, S, LL and
        /// LLL. X0 goes to OCX[0] (OCX[6] for port 2), X1 to OCX[1] (OCX[7]), and X1·X0 − X2 to
        /// OCX[2] (OCX[8]). Any port other than 2 reads port-1 data and terms, while the model keys
        /// use the number given.
        /// </summary>
        public void Perform1PLeastSquaresCal_5(int port)
        {
            FloatComplexVector L, O, S, TL, TLL, TLLL, fcEDFEDR, fcESFESR, fcEXFETR;
            FloatComplexMatrix m_A = new FloatComplexMatrix(5, 3);
            FloatComplexVector m_B = new FloatComplexVector(5);
            FloatComplexVector m_U = new FloatComplexVector(3);
            FloatComplexVector m_R = new FloatComplexVector(5);

            L = sData[L1];
            O = sData[O1];
            S = sData[S1];
            TL = sData[LL1];
            TLL = sData[LLL1];
            // These locals refer to the OCX vectors, so the per-index writes in the loop below
            // land in the stored error terms.
            fcEDFEDR = OCX[0];
            fcESFESR = OCX[1];
            fcEXFETR = OCX[2];

            if (port == 2)
            {
                L = sData[L2];
                O = sData[O2];
                S = sData[S2];
                TL = sData[LL2];
                TLL = sData[LLL2];
                fcEDFEDR = OCX[6];
                fcESFESR = OCX[7];
                fcEXFETR = OCX[8];
            }

            FloatComplexVector fcS = GetCalStandardModel("S" + port);
            FloatComplexVector fcO = GetCalStandardModel("O" + port);
            FloatComplexVector fcL = GetCalStandardModel("L" + port);
            FloatComplexVector fcTL = GetCalStandardModel("LL" + port);
            FloatComplexVector fcTLL = GetCalStandardModel("LLL" + port);

            for (int i = 0; i < NPoints; i++)
            {
                m_B[0] = L[i];
                m_B[1] = O[i];
                m_B[2] = S[i];
                m_B[3] = TL[i];
                m_B[4] = TLL[i];

                m_A[0, 0] = (FloatComplex)1.0f;
                m_A[1, 0] = (FloatComplex)1.0f;
                m_A[2, 0] = (FloatComplex)1.0f;
                m_A[3, 0] = (FloatComplex)1.0f;
                m_A[4, 0] = (FloatComplex)1.0f;

                m_A[0, 1] = ((L[i] * fcL[i]));
                m_A[1, 1] = ((O[i] * fcO[i]));
                m_A[2, 1] = ((S[i] * fcS[i]));
                m_A[3, 1] = ((TL[i] * fcTL[i]));
                m_A[4, 1] = ((TLL[i] * fcTLL[i]));

                m_A[0, 2] = -(fcL[i]);
                m_A[1, 2] = -(fcO[i]);
                m_A[2, 2] = -(fcS[i]);
                m_A[3, 2] = -(fcTL[i]);
                m_A[4, 2] = -(fcTLL[i]);
                
                // A failed solve at one point sets OCX[0] (or OCX[6]) at that point to the
                // measured load. The other two terms keep their previous values, and the loop
                // continues with the next point.
                try
                {
                    FloatComplexLeastSquares myCal = new FloatComplexLeastSquares(m_A, m_B);
                    fcEDFEDR[i] = myCal.X[0];
                    fcESFESR[i] = myCal.X[1];
                    fcEXFETR[i] = fcESFESR[i] * fcEDFEDR[i] - myCal.X[2];
                }
                catch (Exception ex)
                {
                    fcEDFEDR[i] = L[i];
                    exx = ex; 
                }
            } // END of For PointSt
        }

        /// <summary>
        /// Eight-row version: adds the port's TL, TLL and TLLL thru reflections (the 11 set, or the
        /// 22 set for port 2) to the five one-port rows. Weighting divides both sides of every row
        /// by its weight, so a larger weight lowers that row's influence. Weights start from Wk_1,
        /// then L and LL are reordered by magnitude.
        /// </summary>
        public void Perform1PLeastSquaresCal_8_Phase1(int port)
        {
            FloatVector fvWeight;
            getWeightArray(1, out fvWeight);

            FloatComplexVector L, O, S, TL, TLL, LThru, LLThru, TLLL, fcEDFEDR, fcESFESR, fcEXFETR;
            FloatComplexMatrix m_A = new FloatComplexMatrix(8, 3);
            FloatComplexVector m_B = new FloatComplexVector(8);
            FloatComplexVector m_U = new FloatComplexVector(3);
            FloatVector m_W = new FloatVector(8);

            m_W[0] = fvWeight[0];
            m_W[1] = fvWeight[1];
            m_W[2] = fvWeight[2];
            m_W[3] = fvWeight[3];
            m_W[4] = fvWeight[4];
            m_W[5] = fvWeight[5];
            m_W[6] = fvWeight[6];
            m_W[7] = fvWeight[7];

            L = sData[L1];
            O = sData[O1];
            S = sData[S1];
            TL = sData[LL1];
            TLL = sData[LLL1];
            LThru = sData[TL11];
            LLThru = sData[TLL11];
            TLLL = sData[TLLL11];
            fcEDFEDR = OCX[0];
            fcESFESR = OCX[1];
            fcEXFETR = OCX[2];

            if (port == 2)
            {
                L = sData[L2];
                O = sData[O2];
                S = sData[S2];
                TL = sData[LL2];
                TLL = sData[LLL2];
                LThru = sData[TL22];
                LLThru = sData[TLL22];
                TLLL = sData[TLLL22];
                fcEDFEDR = OCX[6];
                fcESFESR = OCX[7];
                fcEXFETR = OCX[8];
            }

            // Sums |L| and |LL| over all points; the smaller sum gets weight 1 and the other gets
            // 2. Example: sums of 0.5 and 1.2 give L weight 1 and LL weight 2, halving the LL row.
            // Equal sums take the else branch, giving L 2 and LL 1.
            double dL = NMathFunctions.Sum(NMathFunctions.Abs(L));
            double dTL = NMathFunctions.Sum(NMathFunctions.Abs(TL));
            if (dL < dTL)
            {
                m_W[0] = 1;
                m_W[3] = 2;
            }
            else
            {
                m_W[0] = 2;
                m_W[3] = 1;
            }

            FloatComplexVector fcS = GetCalStandardModel("S" + port);
            FloatComplexVector fcO = GetCalStandardModel("O" + port);
            FloatComplexVector fcL = GetCalStandardModel("L" + port);
            FloatComplexVector fcTL = GetCalStandardModel("LL" + port);
            FloatComplexVector fcTLL = GetCalStandardModel("LLL" + port);
            // Despite the local names, fcTL21 holds this port's TLL model and fcTLL11 its TLLL
            // model; with port 2 the keys become TL22, TLL22 and TLLL22.
            FloatComplexVector fcTL11 = GetCalStandardModel("TL" + port + port);
            FloatComplexVector fcTL21 = GetCalStandardModel("TLL" + port + port);
            FloatComplexVector fcTLL11 = GetCalStandardModel("TLLL" + port + port);

            for (int i = 0; i < NPoints; i++)
            {
                m_B[0] = L[i] / m_W[0];
                m_B[1] = O[i] / m_W[1];
                m_B[2] = S[i] / m_W[2];
                m_B[3] = TL[i] / m_W[3];
                m_B[4] = TLL[i] / m_W[4];
                m_B[5] = LThru[i] / m_W[5];
                m_B[6] = LLThru[i] / m_W[6];
                m_B[7] = TLLL[i] / m_W[7];
                // Column 0 is the constant 1/w, column 1 is m·g/w and column 2 is −g/w. Every
                // weight must be nonzero, or that row's entries become infinite or NaN.
                m_A[0, 0] = (FloatComplex)((float)(1.0 / m_W[0]));
                m_A[1, 0] = (FloatComplex)((float)(1.0 / m_W[1]));
                m_A[2, 0] = (FloatComplex)((float)(1.0 / m_W[2]));
                m_A[3, 0] = (FloatComplex)((float)(1.0 / m_W[3]));
                m_A[4, 0] = (FloatComplex)((float)(1.0 / m_W[4]));
                m_A[5, 0] = (FloatComplex)((float)(1.0 / m_W[5]));
                m_A[6, 0] = (FloatComplex)((float)(1.0 / m_W[6]));
                m_A[7, 0] = (FloatComplex)((float)(1.0 / m_W[7]));
                m_A[0, 1] = (L[i] * fcL[i] / m_W[0]);
                m_A[1, 1] = (O[i] * fcO[i] / m_W[1]);
                m_A[2, 1] = (S[i] * fcS[i] / m_W[2]);
                m_A[3, 1] = (TL[i] * fcTL[i] / m_W[3]);
                m_A[4, 1] = (TLL[i] * fcTLL[i] / m_W[4]);
                m_A[5, 1] = (LThru[i] * fcTL11[i] / m_W[5]);
                m_A[6, 1] = (LLThru[i] * fcTL21[i] / m_W[6]);
                m_A[7, 1] = (TLLL[i] * fcTLL11[i] / m_W[7]);
                m_A[0, 2] = -fcL[i] / m_W[0];
                m_A[1, 2] = -fcO[i] / m_W[1];
                m_A[2, 2] = -fcS[i] / m_W[2];
                m_A[3, 2] = -fcTL[i] / m_W[3];
                m_A[4, 2] = -fcTLL[i] / m_W[4];
                m_A[5, 2] = -fcTL11[i] / m_W[5];
                m_A[6, 2] = -fcTL21[i] / m_W[6];
                m_A[7, 2] = -fcTLL11[i] / m_W[7];

                try
                {
                    FloatComplexLeastSquares myCal = new FloatComplexLeastSquares(m_A, m_B);
                    fcEDFEDR[i] = myCal.X[0];
                    fcESFESR[i] = myCal.X[1];
                    fcEXFETR[i] = fcESFESR[i] * fcEDFEDR[i] - myCal.X[2];
                }
                catch (Exception ex)
                {
                    fcEDFEDR[i] = L[i];
                    exx = ex; 
                }
            } // END of For PointSt
        }

        /// <summary>
        /// Same system as phase 1 but with Wk_2 weights, and the magnitude rule reorders L and O
        /// (slots 0 and 1) instead of L and LL. When rankWeights is true, getWeight_Phase2 returns
        /// a new weight vector at each point and replaces m_W whole. The L/O reorder therefore
        /// takes effect only when rankWeights is false.
        /// </summary>
        public void Perform1PLeastSquaresCal_8_Phase2(int port, bool rankWeights)
        {
            FloatVector fvWeight;
            getWeightArray(2, out fvWeight);

            FloatComplexVector L, O, S, TL, TLL, LThru, LLThru, TLLL, fcEDFEDR, fcESFESR, fcEXFETR;
            FloatComplexMatrix m_A = new FloatComplexMatrix(8, 3);
            FloatComplexVector m_B = new FloatComplexVector(8);
            FloatComplexVector m_U = new FloatComplexVector(3);
            FloatVector m_W = new FloatVector(8);

            m_W[0] = fvWeight[0];
            m_W[1] = fvWeight[1];
            m_W[2] = fvWeight[2];
            m_W[3] = fvWeight[3];
            m_W[4] = fvWeight[4];
            m_W[5] = fvWeight[5];
            m_W[6] = fvWeight[6];
            m_W[7] = fvWeight[7];

            L = sData[L1];
            O = sData[O1];
            S = sData[S1];
            TL = sData[LL1];
            TLL = sData[LLL1];
            LThru = sData[TL11];
            LLThru = sData[TLL11];
            TLLL = sData[TLLL11];
            fcEDFEDR = OCX[0];
            fcESFESR = OCX[1];
            fcEXFETR = OCX[2];

            if (port == 2)
            {
                L = sData[L2];
                O = sData[O2];
                S = sData[S2];
                TL = sData[LL2];
                TLL = sData[LLL2];
                LThru = sData[TL22];
                LLThru = sData[TLL22];
                TLLL = sData[TLLL22];
                fcEDFEDR = OCX[6];
                fcESFESR = OCX[7];
                fcEXFETR = OCX[8];
            }

            double dL = NMathFunctions.Sum(NMathFunctions.Abs(L));
            double dTL = NMathFunctions.Sum(NMathFunctions.Abs(TL));
            if (dL < dTL)
            {
                m_W[0] = 1;
                m_W[1] = 2;
            }
            else
            {
                m_W[0] = 2;
                m_W[1] = 1;
            }

            FloatComplexVector fcS = GetCalStandardModel("S" + port);
            FloatComplexVector fcO = GetCalStandardModel("O" + port);
            FloatComplexVector fcL = GetCalStandardModel("L" + port);
            FloatComplexVector fcTL = GetCalStandardModel("LL" + port);
            FloatComplexVector fcTLL = GetCalStandardModel("LLL" + port);
            FloatComplexVector fcTL11 = GetCalStandardModel("TL" + port + port);
            FloatComplexVector fcTL21 = GetCalStandardModel("TLL" + port + port);
            FloatComplexVector fcTLL11 = GetCalStandardModel("TLLL" + port + port);

            for (int i = 0; i < NPoints; i++)
            {
                if (rankWeights == true)
                {
                    // The ranking uses model values and Freq[i], not the measurements.
                    getWeight_Phase2(fcL[i], fcTL[i], fcTLL[i], fcTL11[i], fcTL21[i], fcTLL11[i], Freq[i], out m_W);
                }
                m_B[0] = L[i] / m_W[0];
                m_B[1] = O[i] / m_W[1];
                m_B[2] = S[i] / m_W[2];
                m_B[3] = TL[i] / m_W[3];
                m_B[4] = TLL[i] / m_W[4];
                m_B[5] = LThru[i] / m_W[5];
                m_B[6] = LLThru[i] / m_W[6];
                m_B[7] = TLLL[i] / m_W[7];
                m_A[0, 0] = (FloatComplex)((float)(1.0 / m_W[0]));
                m_A[1, 0] = (FloatComplex)((float)(1.0 / m_W[1]));
                m_A[2, 0] = (FloatComplex)((float)(1.0 / m_W[2]));
                m_A[3, 0] = (FloatComplex)((float)(1.0 / m_W[3]));
                m_A[4, 0] = (FloatComplex)((float)(1.0 / m_W[4]));
                m_A[5, 0] = (FloatComplex)((float)(1.0 / m_W[5]));
                m_A[6, 0] = (FloatComplex)((float)(1.0 / m_W[6]));
                m_A[7, 0] = (FloatComplex)((float)(1.0 / m_W[7]));
                m_A[0, 1] = (L[i] * fcL[i] / m_W[0]);
                m_A[1, 1] = (O[i] * fcO[i] / m_W[1]);
                m_A[2, 1] = (S[i] * fcS[i] / m_W[2]);
                m_A[3, 1] = (TL[i] * fcTL[i] / m_W[3]);
                m_A[4, 1] = (TLL[i] * fcTLL[i] / m_W[4]);
                m_A[5, 1] = (LThru[i] * fcTL11[i] / m_W[5]);
                m_A[6, 1] = (LLThru[i] * fcTL21[i] / m_W[6]);
                m_A[7, 1] = (TLLL[i] * fcTLL11[i] / m_W[7]);
                m_A[0, 2] = -fcL[i] / m_W[0];
                m_A[1, 2] = -fcO[i] / m_W[1];
                m_A[2, 2] = -fcS[i] / m_W[2];
                m_A[3, 2] = -fcTL[i] / m_W[3];
                m_A[4, 2] = -fcTLL[i] / m_W[4];
                m_A[5, 2] = -fcTL11[i] / m_W[5];
                m_A[6, 2] = -fcTL21[i] / m_W[6];
                m_A[7, 2] = -fcTLL11[i] / m_W[7];

                try
                {
                    FloatComplexLeastSquares myCal = new FloatComplexLeastSquares(m_A, m_B);
                    fcEDFEDR[i] = myCal.X[0];
                    fcESFESR[i] = myCal.X[1];
                    fcEXFETR[i] = fcESFESR[i] * fcEDFEDR[i] - myCal.X[2];
                }
                catch (Exception ex)
                {
                    fcEDFEDR[i] = L[i];
                    exx = ex; 
                }
            } // END of For PointSt
        }

        /// <summary>
        /// Reads W1..W8 into slots 0..7, with suffix _1 for phase 1 and _2 for any other phase
        /// value, so slot k−1 holds Wk.
        /// </summary>
        private void getWeightArray(int phase, out FloatVector myWeights)
        {
            myWeights = new FloatVector(8);
            string myKey;

            if (phase == 1)
            {
                for (int i = 1; i <= 8; i++)
                {
                    myKey = "W" + i + "_1";
                    myWeights[i - 1] = Convert.ToSingle(m_CustomHashTable[myKey]);
                }
            }
            else
            {
                for (int i = 1; i <= 8; i++)
                {
                    myKey = "W" + i + "_2";
                    myWeights[i - 1] = Convert.ToSingle(m_CustomHashTable[myKey]);
                }
            }
        }

        /// <summary>
        /// Starts every row at W8_2 (8.0 by default), which weakens it, and gives W1_2 (2.0 by
        /// default) to the rows it keeps strong. The result goes out through U, in row order L, O,
        /// S, LL, LLL, TL, TLL, TLLL.
        /// </summary>
        private void getWeight_Phase2(FloatComplex fc1, FloatComplex fc2, FloatComplex fc3, FloatComplex fc4, FloatComplex fc5, FloatComplex fc6, double freqx, out FloatVector U)
        {
            FloatComplexVector mycal = new FloatComplexVector(6);
            FloatVector myWeight;

            int i, j, k;
            int m = 0;
            int n = 0;
            int w = 0;

            float fx, fy, fz, fmult, f12, f13, f23, fval = 0;

            this.getWeightArray(2, out myWeight);
            U = new FloatVector(8, myWeight[7]);

            // Below 1e10, L, O, S, LL and LLL are made strong and the three thru-group rows stay
            // weak. Exactly 1e10 and above take the search path.
            if (freqx < 10000000000)
            {
                U[0] = myWeight[0];
                U[1] = myWeight[0];
                U[2] = myWeight[0];
                U[3] = myWeight[0];
                U[4] = myWeight[0];
                return;
            }

            mycal[0] = fc1;
            mycal[1] = fc2;
            mycal[2] = fc3;
            mycal[3] = fc4;
            mycal[4] = fc5;
            mycal[5] = fc6;

            // Above the threshold, the O and S rows are always strong, and the search chooses
            // among the other six values only.
            U[1] = myWeight[0];
            U[2] = myWeight[0];

            // Tries all 20 triples i<j<k of the six values and scores each by the product of its
            // three pairwise distances. Each of indices 3, 4 and 5 in a triple multiplies the
            // score by 0.1, and only a strictly larger score replaces the best. Example: L = 0.01,
            // LL = 0.3, LLL = −0.3 scores 0.31·0.6·0.29 ≈ 0.054, while LL, LLL and TL = 0.9 score
            // 0.6·1.2·0.6·0.1 ≈ 0.043 and lose.
            for (i = 0; i < (6 - 2); i++)
            {
                for (j = i + 1; j < (6 - 1); j++)
                {
                    for (k = j + 1; k < (6); k++)
                    {
                        fx = 1.0f;
                        fy = 1.0f;
                        fz = 1.0f;

                        if ((i == 3) || (j == 3) || (k == 3))
                        {
                            fx = 0.1f;
                        }
                        if ((i == 4) || (j == 4) || (k == 4))
                        {
                            fy = 0.1f;
                        }
                        if ((i == 5) || (j == 5) || (k == 5))
                        {
                            fz = 0.1f;
                        }

                        f12 = NMathFunctions.Abs(mycal[i] - mycal[k]);
                        f13 = NMathFunctions.Abs(mycal[j] - mycal[k]);
                        f23 = NMathFunctions.Abs(mycal[i] - mycal[j]);

                        fmult = (f12 * f13 * f23 * fx * fy * fz);
                        if (fmult > fval)
                        {
                            m = i;
                            n = j;
                            w = k;
                            fval = fmult;
                        }
                    }
                }
            }

            // Maps a value index to a row: 0 (L) stays row 0, and 1..5 move to rows 3..7, past O
            // and S. n and w are always at least 1, so they always shift. If no score exceeds 0,
            // m, n and w stay 0, and only L, O and S end up strong.
            if (m == 0)
            {
                U[m] = myWeight[0];
            }
            else
            {
                U[m + 2] = myWeight[0];
            }

            U[n + 2] = myWeight[0];
            U[w + 2] = myWeight[0];
        }


        #endregion

        #region "Properties"
        /// <summary>
        /// A plain read and write of m_errorModel, with no check on the value.
        /// </summary>
        public override AC_MiddleTierPublic.MTEnum.CalType ErrorModel
		{
			get
			{
				return m_errorModel;
			}
			set
			{
                m_errorModel = value;
			}
		}
		#endregion
	}
}
