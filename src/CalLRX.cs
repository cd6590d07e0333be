/*
 * Solves a two-port calibration for the LRM, LRL and ALRM methods, plus thru-only updates, on top
 * of BaseCal. Raw standard readings sit in sData at the slots named by the static index fields,
 * and every solver writes complex error terms into the twelve OCX vectors. The init overloads set
 * the point and port counts, initCommon fixes the 34-slot layout, and initCommon2 builds the
 * standard models and registers the data under string keys. PerformCal solves band 1 over all
 * points and, when BreakPoint is positive, solves band 2 from the break index onward. ALRM can
 * also run split: PerformCal_Part_1 fits the load parameters and PerformCal_Part_2 reads them back
 * to build the terms.
 */
using System;
using System.Collections.Generic;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic;

namespace Rendalor.Calibration {
	/// <summary>
	/// Calibration class whose solvers share base-class state: sData readings, the OCX term
	/// vectors, Freq/FreqAdj and the standard models looked up by key. The slot index fields are
	/// static, so every instance shares one layout, and initCommon writes the same values to it on
	/// every init.
	/// </summary>
	[Serializable]
	class CalLRX : BaseCal {
		/// <summary>
		/// Slot indices into sData and the raw data block, assigned in initCommon; until then every
		/// field reads zero. T11..A2B2 are the band-1 thru readings and L11..LA2B2 the band-1 line
		/// readings. LL11..LLA2B2 and LLL11..LLLA2B2 are the band-2 equivalents. L1/L2 and LL1/LL2
		/// are the band-1 and band-2 loads.
		/// </summary>
		public static int L1;
		public static int L2;
		public static int O1;
		public static int O2;
		public static int S1;
		public static int S2;
		public static int T11;
		public static int T12;
		public static int T21;
		public static int T22;
		/// <summary>
		/// initCommon gives X21 slot 10 and X12 slot 11, the reverse of their declaration order.
		/// PerformIsolation reads both by name, not by slot.
		/// </summary>
		public static int X12;
		public static int X21;
		public static int A1B1;
		public static int A2B2;
		public static int L11;
		public static int L12;
		public static int L21;
		public static int L22;
		public static int LA1B1;
		public static int LA2B2;
		public static int LL11;
		public static int LL12;
		public static int LL21;
		public static int LL22;
		public static int LLA1B1;
		public static int LLA2B2;
		public static int LLL11;
		public static int LLL12;
		public static int LLL21;
		public static int LLL22;
		public static int LLLA1B1;
		public static int LLLA2B2;
		/// <summary>
		/// LL1 and LL2 are declared last but take slots 20 and 21, ahead of LL11 at 22.
		/// </summary>
		public static int LL1;
		public static int LL2;

		/// <summary>
		/// Only forwards the model to BaseCal. Slot indices, data blocks and standard models exist
		/// only after one of the init overloads has run.
		/// </summary>
		public CalLRX(AC_MiddleTierPublic.MTEnum.NIVNAModel niVNAModel)
			: base(niVNAModel)
		{

		}

		/// <summary>
		/// Thru length read by the delay terms of the thru updates. The ALRM solvers overwrite it
		/// with the Device1Line or Device3Line length of the band they process, and
		/// PerformThruUpdate reloads it from the T12 model before updating.
		/// </summary>
		public double ThruLength {
			get { return m_ThruLength; }
			set { m_ThruLength = value; }
		}

		/// <summary>
		/// Sizes the calibration for npts points and nPorts ports without a channel frequency list.
		/// Both cached blocks are dropped so initCommon rebuilds them. nPorts later also sizes the
		/// standard-model array in setupStandardsModels as 8 + 4·nPorts.
		/// </summary>
		public override void init(int npts, int nPorts)
		{
			NPoints = npts;
			NAppPoints = npts;
			NPorts = nPorts;
			m_AllData = null;
			m_Freq = null;
			initCommon(npts);
		}

		/// <summary>
		/// Same as the two-argument overload, with the port count fixed at two.
		/// </summary>
		public override void init(int npts)
		{
			NPoints = npts;
			NAppPoints = npts;
			NPorts = 2;
			m_AllData = null;
			m_Freq = null;
			initCommon(npts);
		}

		/// <summary>
		/// Builds the frequency list from the channel. In CW mode the point count drops to one at
		/// the CW frequency. In a power sweep every point gets the one frequency at
		/// PwrSwpFreqIndex. Otherwise point i takes FrequencyList[FrequencyIndexes[i]], so
		/// FrequencyIndexes must hold at least NPoints entries.
		/// </summary>
		public override void init(IChannelAccessPoint channelAccessPoint) {
			NPoints = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
			// NAppPoints is copied before the CW branch. In CW mode it therefore keeps the
			// application count while NPoints becomes 1, for example 201 against 1.
			NAppPoints = NPoints;
			NPorts = 2;
			m_AllData = null;

			double[] test = null;
            // Kept for later calls: the ALRM solvers read LRXParams through it, and
            // PerformThruUpdate rebuilds its frequency list from it.
            ChannelAccessPoint = channelAccessPoint;
			if (channelAccessPoint.CwMode.IsCwOn) {
				NPoints = 1;
				test = new double[NPoints];
				for (int i = 0; i < NPoints; i++) {
					test[i] = channelAccessPoint.CwMode.CwFrequency;
				}
			}
			else {
				test = new double[NPoints];
				if (channelAccessPoint.ActiveSweepType == AC_MiddleTierPublic.MTEnum.SweepTypeEnum.PowerSweep) {
					for (int i = 0; i < NPoints; i++) {
						test[i] = channelAccessPoint.FrequencyList[channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex];
					}
				}
				else {
					for (int i = 0; i < NPoints; i++) {
						test[i] = channelAccessPoint.FrequencyList[channelAccessPoint.FrequencyIndexes[i]];
					}
				}
			}
			m_Freq = null;  // cannot within initCommon to pass data to the created m_Freq data block.

			// FREQ is written only after initCommon has run for the final NPoints, so test must
			// already hold exactly that many values, one in CW mode.
			initCommon(NPoints);
			DataIn("FREQ", test);
		}

		/// <summary>
		/// Fixes the 34-slot layout, indices 0 to 33, so NStandards must stay equal to the highest
		/// index plus one. Adding a standard means changing both, because initCommon2 slices
		/// NStandards·npts raw values. It then runs the base setup and rotation init, and adds a
		/// false myTrueThru flag for each port pair.
		/// </summary>
		protected override void initCommon(int npts) {
			NStandards = 34;
			L1 = 0;
			L2 = 1;
			O1 = 2;
			O2 = 3;
			S1 = 4;
			S2 = 5;
			T11 = 6;
			T12 = 7;
			T21 = 8;
			T22 = 9;
			X21 = 10;
			X12 = 11;
			A1B1 = 12;
			A2B2 = 13;
			L11 = 14;
			L12 = 15;
			L21 = 16;
			L22 = 17;
			LA1B1 = 18;
			LA2B2 = 19;
			LL1 = 20;
			LL2 = 21;
			LL11 = 22;
			LL12 = 23;
			LL21 = 24;
			LL22 = 25;
			LLA1B1 = 26;
			LLA2B2 = 27;
			LLL11 = 28;
			LLL12 = 29;
			LLL21 = 30;
			LLL22 = 31;
			LLLA1B1 = 32;
			LLLA2B2 = 33;
			base.setupData();
			Rotate_init();
			// One entry per unordered pair of four ports, 12 through 34, six pairs in all.
			myTrueThru.Add(CalPort.PORT12, false);
			myTrueThru.Add(CalPort.PORT13, false);
			myTrueThru.Add(CalPort.PORT14, false);
			myTrueThru.Add(CalPort.PORT23, false);
			myTrueThru.Add(CalPort.PORT24, false);
			myTrueThru.Add(CalPort.PORT34, false);
		}

		/// <summary>
		/// Takes the first NStandards·npts values of m_AllData as the raw standards block. NMath
		/// Range bounds are inclusive, so a 201-point sweep takes 34 × 201 = 6834 values at indices
		/// 0 to 6833. Each sData vector is then registered in m_HashTable under the same name as
		/// its index field.
		/// </summary>
		protected override void initCommon2(int npts) {
			m_RawCalStand = m_AllData[new Range(0, NStandards * npts - 1)];
			// Models go into ModelHashTable and are built before the data names are registered in
			// m_HashTable.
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
			m_HashTable.Add("X21", sData[X21]);
			m_HashTable.Add("X12", sData[X12]);
			m_HashTable.Add("A1B1", sData[A1B1]);
			m_HashTable.Add("A2B2", sData[A2B2]);
			m_HashTable.Add("L11", sData[L11]);
			m_HashTable.Add("L12", sData[L12]);
			m_HashTable.Add("L21", sData[L21]);
			m_HashTable.Add("L22", sData[L22]);
			m_HashTable.Add("LA1B1", sData[LA1B1]);
			m_HashTable.Add("LA2B2", sData[LA2B2]);
			m_HashTable.Add("LL1", sData[LL1]);
			m_HashTable.Add("LL2", sData[LL2]);
			m_HashTable.Add("LL11", sData[LL11]);
			m_HashTable.Add("LL12", sData[LL12]);
			m_HashTable.Add("LL21", sData[LL21]);
			m_HashTable.Add("LL22", sData[LL22]);
			m_HashTable.Add("LLA1B1", sData[LLA1B1]);
			m_HashTable.Add("LLA2B2", sData[LLA2B2]);
			m_HashTable.Add("LLL11", sData[LLL11]);
			m_HashTable.Add("LLL12", sData[LLL12]);
			m_HashTable.Add("LLL21", sData[LLL21]);
			m_HashTable.Add("LLL22", sData[LLL22]);
			m_HashTable.Add("LLLA1B1", sData[LLLA1B1]);
			m_HashTable.Add("LLLA2B2", sData[LLLA2B2]);
		}

		/// <summary>
		/// Creates one model per standard and keys it in ModelHashTable. Each port gets two fixed
		/// loads (L, LL), a short and an open, followed by four thru and four line models. With
		/// NPorts = 2 that is 8 + 8 = 16 models, and k ends at 16, filling the array exactly. Keys
		/// run L1, LL1, S1, O1, L2, LL2, S2, O2, T11…T22, Device1Line…Device4Line.
		/// </summary>
		private void setupStandardsModels() {
            CalDeviceFactory cdf = new CalDeviceFactory();
            m_calStandardModel = new CalStandardModel[8 + NPorts * 4];
			int k = 0;
			for (int i = 1; i <= NPorts; i++) {
				// k advances after each model, so slots are written once each, in order.
				m_calStandardModel[k] = cdf.orderCalDevice(CalStandard.Load_Fixed, NPoints);
				ModelHashTable.Add("L" + i.ToString(), m_calStandardModel[k]);
				k++;
				m_calStandardModel[k] = cdf.orderCalDevice(CalStandard.Load_Fixed, NPoints);
				ModelHashTable.Add("LL" + i.ToString(), m_calStandardModel[k]);
				k++;
				m_calStandardModel[k] = cdf.orderCalDevice(CalStandard.Short, NPoints);
				ModelHashTable.Add("S" + i.ToString(), m_calStandardModel[k]);
				k++;
				m_calStandardModel[k] = cdf.orderCalDevice(CalStandard.Open, NPoints);
				ModelHashTable.Add("O" + i.ToString(), m_calStandardModel[k]);
				k++;
			}
			// The solvers read Device1Line and Device3Line for the band-1 and band-2 thru length
			// and propagation model. LRL also reads Device2Line and Device4Line for its second
			// line length.
			m_calStandardModel[k] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
			ModelHashTable.Add("T11", m_calStandardModel[k]);
			k++;
			m_calStandardModel[k] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
			ModelHashTable.Add("T12", m_calStandardModel[k]);
			k++;
			m_calStandardModel[k] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
			ModelHashTable.Add("T21", m_calStandardModel[k]);
			k++;
			m_calStandardModel[k] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
			ModelHashTable.Add("T22", m_calStandardModel[k]);
			k++;
			m_calStandardModel[k] = cdf.orderCalDevice(CalStandard.Line, NPoints);
			ModelHashTable.Add("Device1Line", m_calStandardModel[k]);
			k++;
			m_calStandardModel[k] = cdf.orderCalDevice(CalStandard.Line, NPoints);
			ModelHashTable.Add("Device2Line", m_calStandardModel[k]);
			k++;
			m_calStandardModel[k] = cdf.orderCalDevice(CalStandard.Line, NPoints);
			ModelHashTable.Add("Device3Line", m_calStandardModel[k]);
			k++;
			m_calStandardModel[k] = cdf.orderCalDevice(CalStandard.Line, NPoints);
			ModelHashTable.Add("Device4Line", m_calStandardModel[k]);
			k++;
		}

		/// <summary>
		/// Solves only when ErrorModel is 12T, but copyOCXtoMT runs in every case. A calMethod
		/// other than LRM, LRL or ALRM leaves every term except isolation untouched.
		/// </summary>
		public override void PerformCal() {
			int northIndex = 0;
			// Frequencies are adjusted first because every solver reads Freq and FreqAdj per
			// point.
			AdjustFreqNow();
			double bp = BreakPoint;
			AC_MiddleTierPublic.MTEnum.CalType et_id = ErrorModel;
			if (et_id == AC_MiddleTierPublic.MTEnum.CalType._12T) {
				if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.LRM) {
					// Band 1 is solved over every point, [0, NPoints).
					Perform_12TCal_LRM(0,NPoints,1);
				}
				else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.LRL) {
					Perform_12TCal_LRL(0,NPoints,1);
				}
				else if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALRM) {
					Perform_12TCal_ALRM(0,NPoints,1);
				}
				// Isolation comes from the X21/X12 readings and has no band split, so it is
				// written once between the two band passes.
				PerformIsolation();
				// With a positive BreakPoint, the index findFreqIndex returns becomes the band-2
				// start. The band-2 solver overwrites OCX from there to the end. With a break
				// index of 120 on 201 points, points 0–119 keep band-1 terms and 120–200 are
				// replaced.
				if (bp > 0.0) {
					northIndex = findFreqIndex(bp);
					if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.LRM) {
						Perform_12TCal_LRM(northIndex,NPoints,2);
					}
					else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.LRL) {
						Perform_12TCal_LRL(northIndex,NPoints,2);
					}
					else if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.ALRM) {
						Perform_12TCal_ALRM(northIndex,NPoints,2);
					}
				}
			}
			copyOCXtoMT();
		}//end cal

		/// <summary>
		/// First half of a split ALRM calibration. It forces calMethod to ALRM, fits the load
		/// parasitics per band with Perform_12TCal_ALRM_1 and stores them as model parameters. It
		/// writes no error terms except isolation and does not call copyOCXtoMT. PerformCal_Part_2
		/// must follow to build the terms from the stored fit.
		/// </summary>
		public override void PerformCal_Part_1() {
			this.calMethod = MTEnum.CalMethod.ALRM;
			int northIndex = 0;
			AdjustFreqNow();
			double bp = BreakPoint;
			AC_MiddleTierPublic.MTEnum.CalType et_id = ErrorModel;

            // Models other than 12T return here, so the calMethod change above is then the only
            // effect.
            if (et_id != AC_MiddleTierPublic.MTEnum.CalType._12T)
            {
				return;
			}
			if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALRM) {
				Perform_12TCal_ALRM_1(0,NPoints,1);
			}
			PerformIsolation();
			if (bp > 0.0) {
				northIndex = findFreqIndex(bp);
				if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.ALRM) {
					Perform_12TCal_ALRM_1(northIndex,NPoints,2);
				}
			}
		}//end cal

		/// <summary>
		/// Second half of the split ALRM. Perform_12TCal_ALRM_2 reads the SLX stored by Part_1,
		/// copies it into LOADIND and builds all switched terms. It does this only while calMethod
		/// is ALRM, which Part_1 set.
		/// </summary>
		public override void PerformCal_Part_2() {
			int northIndex = 0;
			AdjustFreqNow();
			double bp = BreakPoint;
			AC_MiddleTierPublic.MTEnum.CalType et_id = ErrorModel;
			if (et_id == AC_MiddleTierPublic.MTEnum.CalType._12T) {
				if (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.ALRM) {
					Perform_12TCal_ALRM_2(0,NPoints,1);
				}
				PerformIsolation();
				if (bp > 0.0) {
					northIndex = findFreqIndex(bp);
					if (calMethod2 == AC_MiddleTierPublic.MTEnum.CalMethod.ALRM) {
						Perform_12TCal_ALRM_2(northIndex,NPoints,2);
					}
				}
			}
			copyOCXtoMT();
		}//end cal
		/// <summary>
		/// Copies the isolation readings, narrowing each complex double to float. X21 becomes
		/// OCX[5] and X12 becomes OCX[11], over all NPoints whatever band is being solved.
		/// </summary>
		protected void PerformIsolation() {
			DoubleComplexVector s21 = (DoubleComplexVector)this.DataOut("X21");
			DoubleComplexVector s12 = (DoubleComplexVector)this.DataOut("X12");
			for (int i = 0; i < NPoints; i++) {
				OCX[5][i] = new FloatComplex(s21[i].Real, s21[i].Imag);
				OCX[11][i] = new FloatComplex(s12[i].Real, s12[i].Imag);
			}
		}

		/// <summary>
		/// Performs a 12T cal using an LRM model
		/// </summary>
		protected virtual void Perform_12TCal_LRM(int start, int stop, int band) {
			// Band-1 slot choices. Band 2 switches to the LL slots, the Device3Line length and
			// propagation model, and UseShort2.
			int L1_idx = L1;
			int L2_idx = L2;
			int T11_idx = T11;
			int T12_idx = T12;
			int T21_idx = T21;
			int T22_idx = T22;
			int A1B1_idx = A1B1;
			int A2B2_idx = A2B2;
			double length = GetCalStandardModelParam("Device1Line", "LENGTH");
			// cond picks the reflect standard. True uses the shorts S1/S2 and the S1 phase model;
			// false uses the opens O1/O2 and the O1 model.
			bool cond = UseShort;
			FloatComplexVector gamma = GetCalStandardModel("Device1Line");
			if (band == 2) {
				L1_idx = LL1;
				L2_idx = LL2;
				T11_idx = LL11;
				T12_idx = LL12;
				T21_idx = LL21;
				T22_idx = LL22;
				A1B1_idx = LLA1B1;
				A2B2_idx = LLA2B2;
				length = GetCalStandardModelParam("Device3Line", "LENGTH");
				cond = UseShort2;
				gamma = GetCalStandardModel("Device3Line");
			}
			// one acts as a flag, not a factor. 1.0 keeps the terms at the ports. 0.0 shifts them
			// through the line model by powers of exp(gamma[i]) further down.
			double one = 1.0;
			if (RefPlane == AC_MiddleTierPublic.MTEnum.LRXRefPlaneLocation.PORTS) {
				one = 1.0;
			}
			else {
				one = 0.0;
			}
			// zero is a real zero vector, so czero is all zeros and every product with czero[i]
			// below vanishes.
			DoubleVector zero = new FloatVector(NPoints, 0.0f);
			DoubleVector ones = new DoubleVector(NPoints, 1.0);
			DoubleComplexVector czero = new DoubleComplexVector(zero, zero);
			// denom, denom2 and m apply the A2B2 and A1B1 readings to the four thru readings in
			// switch-term correction form, for example S11 = (T11 − T12·T21·A2B2)/(1 −
			// T21·T12·A2B2·A1B1). A point where that product equals one makes m zero there.
			DoubleComplexVector denom = (DoubleComplexVector)(sData[T21_idx] * sData[A2B2_idx]);
			DoubleComplexVector denom2 = (DoubleComplexVector)(sData[T12_idx] * sData[A1B1_idx]);
			DoubleComplexVector cones = new DoubleComplexVector(ones, zero);
			DoubleComplexVector m = cones - (DoubleComplexVector)(sData[T21_idx] * sData[T12_idx] * sData[A2B2_idx] * sData[A1B1_idx]);
			DoubleComplexVector S11 = ((DoubleComplexVector)sData[T11_idx] - (DoubleComplexVector)sData[T12_idx] * denom) / m;
			DoubleComplexVector S12 = ((DoubleComplexVector)sData[T12_idx] - (DoubleComplexVector)sData[T11_idx] * denom2) / m;
			DoubleComplexVector S21 = ((DoubleComplexVector)sData[T21_idx] - (DoubleComplexVector)sData[T22_idx] * denom) / m;
			DoubleComplexVector S22 = ((DoubleComplexVector)sData[T22_idx] - (DoubleComplexVector)sData[T21_idx] * denom2) / m;

			DoubleComplexVector G1R;
			DoubleVector betaR;
			DoubleComplexVector R1;
			DoubleComplexVector R2;
			if (cond) {
				G1R = (DoubleComplexVector)GetCalPhaseModel("S1");
				betaR = GetCalBetaModel("S1");
				R1 = (DoubleComplexVector)sData[S1];
				R2 = (DoubleComplexVector)sData[S2];
			}
			else {
				G1R = (DoubleComplexVector)GetCalPhaseModel("O1");
				betaR = GetCalBetaModel("O1");
				R1 = (DoubleComplexVector)sData[O1];
				R2 = (DoubleComplexVector)sData[O2];
			}

			DoubleComplexMatrix T2R = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix L2L1 = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix T2I = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix T4 = new DoubleComplexMatrix(3, 3);
			DoubleComplexMatrix T4I = new DoubleComplexMatrix(3, 3);

			DoubleComplex gr1, gr2, gr3, tmp, M21, M22, root, det, recip1, schur1, recip2, schur2;
			DoubleComplex c_one = new DoubleComplex(1.0, 0.0);
			for (int i = start; i < stop; i++) {
				// T2I is the cascade matrix of the corrected thru built from its S-parameters.
				// Each entry divides by S21[i].
				T2I[0, 1] = S12[i] - S11[i] * S22[i] / S21[i];
				T2I[0, 0] = S11[i] / S21[i];
				T2I[1, 1] = -S22[i] / S21[i];
				T2I[1, 0] = c_one / S21[i];

				// tmp/gr1 and M21/M22 are numerator–denominator pairs: the thru's bilinear
				// transform applied to the port-2 load L2 and reflect R2 readings.
				tmp = T2I[1, 1] + T2I[1, 0] * (DoubleComplex)sData[L2_idx][i];
				gr1 = T2I[0, 1] + T2I[0, 0] * (DoubleComplex)sData[L2_idx][i];
				M21 = T2I[1, 1] + T2I[1, 0] * R2[i];
				M22 = T2I[0, 1] + T2I[0, 0] * R2[i];

				// gr2/gr3 combines the port-1 load and reflect readings L1 and R1 with those
				// transformed port-2 values. Its square root gives the error-box ratio up to sign.
				gr2 = (tmp * M22 - gr1 * M21) * ((DoubleComplex)sData[L1_idx][i] - R1[i]);
				gr3 = (gr1 - tmp * R1[i]) * (M22 - M21 * (DoubleComplex)sData[L1_idx][i]);

				// Sqrt returns one branch; the sign is settled next.
				root = NMathFunctions.Sqrt(gr2 / gr3);

				DoubleComplex cgamma;
				cgamma = new DoubleComplex(.01, betaR[i]);  //cgamma holds gamma (the loss and propagation constant)
				// The sign of root is chosen so the reflect estimate lies within ±90° of the
				// modelled reflect G1R rotated by exp(−cgamma·length). The short case negates G1R.
				// For example, an angle of 2.5 rad exceeds π/2 ≈ 1.571, so root is negated.
				if (cond) { // short standard
					gr2 = -G1R[i] * NMathFunctions.Exp(-cgamma * length) * root;
					// Arg gives a real angle. It is wrapped as a DoubleComplex only so that Abs
					// returns its magnitude.
					gr2 = (DoubleComplex)NMathFunctions.Arg(gr2);
					double val;
					val = NMathFunctions.Abs(gr2);
					if (val > Math.PI / 2.0) {
						root = -root;
					}
				}
				else {      // open standard
					gr2 = G1R[i] * NMathFunctions.Exp(-cgamma * length) * root;
					gr2 = (DoubleComplex)NMathFunctions.Arg(gr2);
					double val;
					val = NMathFunctions.Abs(gr2);
					if (val > Math.PI / 2.0) {
						root = -root;
					}
				}
				// T2R is normalised with [0,0] fixed at 1. The other three entries solve a 3×3
				// linear system by Cramer's rule with right-hand side (−root, −tmp, −M21).
				T2R[0, 0] = c_one;
				T4[0, 0] = c_one;
				T4[0, 1] = -R1[i] * root;
				T4[0, 2] = -R1[i];
				// Because czero[i] is zero, T4[1,0] and T4[1,2] are zero.
				T4[1, 0] = tmp * czero[i];
				T4[1, 1] = -gr1;
				T4[1, 2] = -gr1 * czero[i];
				T4[2, 0] = M21 * root;
				T4[2, 1] = -M22;
				T4[2, 2] = -M22 * root;
				// det is the system determinant. Each remaining T2R entry is the determinant of T4
				// with one column replaced by the right-hand side, divided by det.
				det = NMathFunctions.Determinant(T4);
				// Column 0 holds the right-hand side here, giving T2R[0,1].
				T4I[0, 0] = -root;
				T4I[0, 1] = -R1[i] * root;
				T4I[0, 2] = -R1[i];
				T4I[1, 0] = -tmp;
				T4I[1, 1] = -gr1;
				T4I[1, 2] = -gr1 * czero[i];
				T4I[2, 0] = -M21;
				T4I[2, 1] = -M22;
				T4I[2, 2] = -M22 * root;
				T2R[0, 1] = NMathFunctions.Determinant(T4I) / det;
				// Column 0 is restored and column 1 replaced, giving T2R[1,0]. Column 2 still
				// holds its original values.
				T4I[0, 0] = c_one;
				T4I[1, 0] = tmp * czero[i];
				T4I[2, 0] = M21 * root;
				T4I[0, 1] = -root;
				T4I[1, 1] = -tmp;
				T4I[2, 1] = -M21;
				T2R[1, 0] = NMathFunctions.Determinant(T4I) / det;
				// Column 1 is restored and column 2 replaced, giving T2R[1,1]. The assignment
				// order matters because T4I is reused.
				T4I[0, 1] = -R1[i] * root;
				T4I[1, 1] = -gr1;
				T4I[2, 1] = -M22;
				T4I[0, 2] = -root;
				T4I[1, 2] = -tmp;
				T4I[2, 2] = -M21;
				T2R[1, 1] = NMathFunctions.Determinant(T4I) / det;
				DoubleComplex single_passive1, single_passive2, t_one;
				// At the ports every shift factor is 1. Otherwise single_passive1 = e^γ,
				// single_passive2 = e^{2γ} and t_one = e^{−2γ}, using the line model value
				// gamma[i].
				if (one == 1.0) {
					single_passive1 = (DoubleComplex)1.0;
					single_passive2 = (DoubleComplex)1.0;
					t_one = (DoubleComplex)1.0;
				}
				else {
					cgamma = (DoubleComplex)gamma[i];
					single_passive1 = NMathFunctions.Exp(cgamma);
					single_passive2 = NMathFunctions.Exp(2.0 * cgamma);
					t_one = NMathFunctions.Exp(-2.0 * cgamma);
				}
				// Port-1 terms come from T2R. OCX[0] = T2R[0,1]/T2R[1,1], OCX[1] =
				// −T2R[1,0]/T2R[1,1] and OCX[2] = schur1/T2R[1,1]. The last two are scaled by
				// single_passive1.
				recip1 = c_one / T2R[1, 1];
				schur1 = T2R[0, 0] - T2R[1, 0] * T2R[0, 1] / T2R[1, 1];
				tmp = T2R[0, 1] / T2R[1, 1];
				OCX[0][i] = new FloatComplex(tmp.Real, tmp.Imag);
				tmp = -T2R[1, 0] / T2R[1, 1];
				tmp *= single_passive1;
				OCX[1][i] = new FloatComplex(tmp.Real, tmp.Imag);
				tmp = recip1 * schur1;
				tmp *= single_passive1;
				OCX[2][i] = new FloatComplex(tmp.Real, tmp.Imag);
				// L2L1 = T2I⁻¹·T2R carries the port-1 box through the thru to the port-2 side.
				// OCX[6..8] follow the same pattern, dividing by L2L1[1,0] instead of [1,1].
				L2L1 = myMatrixInverse(T2I);
				L2L1 = NMathFunctions.Product(L2L1, T2R);
				recip2 = c_one / L2L1[1, 0];
				schur2 = L2L1[0, 1] - L2L1[0, 0] * L2L1[1, 1] / L2L1[1, 0];
				tmp = L2L1[0, 0] / L2L1[1, 0];
				OCX[6][i] = new FloatComplex(tmp.Real, tmp.Imag);
				tmp = -L2L1[1, 1] / L2L1[1, 0];
				tmp *= single_passive1;
				OCX[7][i] = new FloatComplex(tmp.Real, tmp.Imag);
				tmp = schur2 * recip2;
				tmp *= single_passive1;
				OCX[8][i] = new FloatComplex(tmp.Real, tmp.Imag);

				// Load matches OCX[4] and OCX[10] use (T11 − OCX[0]) / (OCX[2] + (T11 −
				// OCX[0])·OCX[1]) and its T22 counterpart, scaled by single_passive2. They must be
				// written before the tracking terms, which read them.
				tmp = single_passive2 * (DoubleComplex)(sData[T11_idx][i] - OCX[0][i]) / (DoubleComplex)(OCX[2][i] + (sData[T11_idx][i] - OCX[0][i]) * OCX[1][i]);
				OCX[4][i] = new FloatComplex(tmp.Real, tmp.Imag);
				tmp = single_passive2 * (DoubleComplex)(sData[T22_idx][i] - OCX[6][i]) / (DoubleComplex)(OCX[8][i] + (sData[T22_idx][i] - OCX[6][i]) * OCX[7][i]);
				OCX[10][i] = new FloatComplex(tmp.Real, tmp.Imag);
				// Transmission tracking: OCX[3] = single_passive1·T21·(1 − OCX[1]·OCX[4]·t_one),
				// and OCX[9] is built the same way from T12, OCX[10] and OCX[7].
				tmp = single_passive1 * (DoubleComplex)sData[T21_idx][i] * (cones[i] - (DoubleComplex)(OCX[1][i] * OCX[4][i]) * t_one);
				OCX[3][i] = new FloatComplex(tmp.Real, tmp.Imag);
				tmp = single_passive1 * (DoubleComplex)sData[T12_idx][i] * (cones[i] - (DoubleComplex)(OCX[10][i] * OCX[7][i]) * t_one);
				OCX[9][i] = new FloatComplex(tmp.Real, tmp.Imag);
			}
		}

		/// <summary>
		/// Performs a 12T cal using an ALRM model in two stages
		/// </summary>
		protected virtual void Perform_12TCal_ALRM_2Stage(int start, int stop, int band) {
			// Runs fit then term build for one band, the same order PerformCal_Part_1 and
			// PerformCal_Part_2 use across the sweep.
			Perform_12TCal_ALRM_1(start, stop, band);
			Perform_12TCal_ALRM_2(start, stop, band);
		}


		/// <summary>
		/// Fits a parasitic model for the selected match load and stores it, without writing error
		/// terms. It solves per-point impedance ratios from the shorts, opens and selected load. It
		/// then grid-searches a load inductance SLX, a line impedance LINEIMP and a line length
		/// LINEL that best reproduce exp(−jβ·2·off). The results go to L1/L2 or LL1/LL2.
		/// </summary>
		private void Perform_12TCal_ALRM_1(int start, int stop, int band) {
			//  determine MTTLoad to use, default to first
			AC_MiddleTierPublic.MTEnum.LRXMatchType mttLoad = LRXMatchType.MTT_LOAD1;
			string loadModel = "1";
			int L1_idx = L1;
			int L2_idx = L2;
			int L1alpha_idx = L1;
			// When ChannelAccessPoint is set and the band-1 reflection type is MTTPoint, DEVICE2's
			// MatchUseInALRM picks load 1 or load 2. Otherwise load 1 is used.
			if (ChannelAccessPoint != null && ChannelAccessPoint.TrCalibrator.LRXParams.Band1ReflectionTypeToUse == LRXReflectionTypeUse.MTTPoint) {
				mttLoad = ChannelAccessPoint.TrCalibrator.LRXParams.LRXDevice[LRXDevicesNum.DEVICE2].MatchModel.MatchUseInALRM;
				if (mttLoad == LRXMatchType.MTT_LOAD1) {
					loadModel = "1";
				}
				else {
					loadModel = "2";
				}
			}
			int T11_idx = T11;
			int T12_idx = T12;
			int T21_idx = T21;
			int T22_idx = T22;
			int A1B1_idx = A1B1;
			int A2B2_idx = A2B2;
			double length = GetCalStandardModelParam("Device1Line", "LENGTH");
			double offset = GetCalStandardModelParam("O1", "LO");
			// Band 2 repeats the choice using DEVICE4 and Band2ReflectionTypeToUse, falling back
			// to load 1 when the type is not MTTPoint. It then switches to the LL slots and the
			// Device3Line length.
			if (band == 2) {
				if (ChannelAccessPoint != null && ChannelAccessPoint.TrCalibrator.LRXParams.Band2ReflectionTypeToUse == LRXReflectionTypeUse.MTTPoint) {
					mttLoad = ChannelAccessPoint.TrCalibrator.LRXParams.LRXDevice[LRXDevicesNum.DEVICE4].MatchModel.MatchUseInALRM;
					if (mttLoad == LRXMatchType.MTT_LOAD1) {
						loadModel = "1";
					}
					else {
						loadModel = "2";
					}
				}
				else {
					mttLoad = LRXMatchType.MTT_LOAD1;
					loadModel = "1";
				}
				L1_idx = LL1;
				L2_idx = LL2;
				T11_idx = LL11;
				T12_idx = LL12;
				T21_idx = LL21;
				T22_idx = LL22;
				A1B1_idx = LLA1B1;
				A2B2_idx = LLA2B2;
				length = GetCalStandardModelParam("Device3Line", "LENGTH");
			}
			// off is the O1 LO parameter less half the line length. For example, LO = 0.002 with
			// length 0.001 gives off = 0.0015.
			double off = offset - length / 2.0;
			// L1alpha_idx points at the selected load's reading for this band.
			if (mttLoad == LRXMatchType.MTT_LOAD1) {
				L1alpha_idx = L1_idx;
			}
			else {
				L1alpha_idx = L2_idx;
			}
			// Side effect: ThruLength now holds this band's line length.
			ThruLength = length;
			double Zref = this.RefImpedance;
			DoubleVector zero = new FloatVector(NPoints, 0.0f);
			DoubleVector ones = new DoubleVector(NPoints, 1.0);
			DoubleComplexVector denom = (DoubleComplexVector)(sData[T21_idx] * sData[A2B2_idx]);
			DoubleComplexVector denom2 = (DoubleComplexVector)(sData[T12_idx] * sData[A1B1_idx]);
			DoubleComplexVector cones = new DoubleComplexVector(ones, zero);
			DoubleComplexVector m = cones - (DoubleComplexVector)(sData[T21_idx] * sData[T12_idx] * sData[A2B2_idx] * sData[A1B1_idx]);
			DoubleComplexVector S11 = ((DoubleComplexVector)sData[T11_idx] - (DoubleComplexVector)sData[T12_idx] * denom) / m;
			DoubleComplexVector S12 = ((DoubleComplexVector)sData[T12_idx] - (DoubleComplexVector)sData[T11_idx] * denom2) / m;
			DoubleComplexVector S21 = ((DoubleComplexVector)sData[T21_idx] - (DoubleComplexVector)sData[T22_idx] * denom) / m;
			DoubleComplexVector S22 = ((DoubleComplexVector)sData[T22_idx] - (DoubleComplexVector)sData[T21_idx] * denom2) / m;

			DoubleComplexVector G1R = (DoubleComplexVector)GetCalPhaseModel("O1");  // all devices have the same length
			DoubleVector betaR = GetCalBetaModel("O1");

			DoubleComplexVector o11 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o12 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o13 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o14 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o22 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o23 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o33 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o34 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o44 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o23s = new DoubleComplexVector(NPoints);
			DoubleComplexVector o22s = new DoubleComplexVector(NPoints);
			DoubleComplex one = (DoubleComplex)1;
			DoubleComplex two = (DoubleComplex)2;
			for (int i = start; i < stop; i++) {
				// aa_11…dd_22 convert the corrected thru S-parameters to normalised ABCD form, for
				// example A = ((1+S11)(1−S22)+S12S21)/(2S21). They are kept in o11..o14.
				DoubleComplex aa_11 = (one + S11[i]) * (one - S22[i]) + S12[i] * S21[i]; DoubleComplex bb_12 = (one + S11[i]) * (one + S22[i]) - S12[i] * S21[i];
				DoubleComplex cc_21 = (one - S11[i]) * (one - S22[i]) - S12[i] * S21[i]; DoubleComplex dd_22 = (one - S11[i]) * (one + S22[i]) + S12[i] * S21[i];
				aa_11 = aa_11 / (two * S21[i]);
				bb_12 = bb_12 / (two * S21[i]);
				cc_21 = cc_21 / (two * S21[i]);
				dd_22 = dd_22 / (two * S21[i]);
				o11[i] = aa_11;
				o12[i] = bb_12;
				o13[i] = cc_21;
				o14[i] = dd_22;
				// (1+Γ)/(1−Γ) maps each raw reflection to a normalised impedance. It is evaluated
				// in single precision before widening, and a reading of exactly 1 zeroes the
				// denominator. o44 holds the O1 value and o34 the selected load's.
				DoubleComplex S1alpha = (DoubleComplex)((sData[S1][i] + 1f) / (-sData[S1][i] + 1f));
				DoubleComplex S2alpha = (DoubleComplex)((sData[S2][i] + 1f) / (-sData[S2][i] + 1f));
				o44[i] = (DoubleComplex)((sData[O1][i] + 1f) / (-sData[O1][i] + 1f));
				DoubleComplex O2alpha = (DoubleComplex)((sData[O2][i] + 1f) / (-sData[O2][i] + 1f));
				o34[i] = (DoubleComplex)((sData[L1alpha_idx][i] + 1f) / (-sData[L1alpha_idx][i] + 1f));

				// bb, aa and cc are the coefficients of one equation built from the shorts. dd, ee
				// and ff are the coefficients of another built from the opens. Both are linear in
				// the unknowns x1 and x2.
				DoubleComplex bb = aa_11 * S2alpha - bb_12 + cc_21 * S1alpha * S2alpha - dd_22 * S1alpha;
				DoubleComplex aa = 2.0 * dd_22 - 2.0 * cc_21 * S2alpha;
				DoubleComplex cc = 2.0 * aa_11 * S1alpha * S2alpha - 2.0 * bb_12 * S1alpha;
				DoubleComplex dd = aa_11 * O2alpha - bb_12 + cc_21 * o44[i] * O2alpha - dd_22 * o44[i];
				DoubleComplex ee = 2.0 * dd_22 - 2.0 * cc_21 * O2alpha;
				DoubleComplex ff = 2.0 * aa_11 * o44[i] * O2alpha - 2.0 * bb_12 * o44[i];

				// Cramer's rule on that 2×2 system. The common denominator bb·ee − aa·dd is zero
				// when the two equations are dependent.
				DoubleComplex x1 = (cc * ee - ff * aa) / (bb * ee - aa * dd);
				DoubleComplex x2 = (ff * bb - cc * dd) / (bb * ee - aa * dd);

				// x1 and x2 are the sum and product of two unknowns, so tmp0 and tmp1 are the
				// roots of z² − x1·z + x2 = 0. For example, x1 = 3 and x2 = 2 give roots 2 and 1.
				DoubleComplex tmp0 = 0.5 * (x1 + NMathFunctions.Sqrt(x1 * x1 - 4.0 * x2));
				DoubleComplex tmp1 = 0.5 * (x1 - NMathFunctions.Sqrt(x1 * x1 - 4.0 * x2));
				o23[i] = tmp0;
				o22[i] = tmp1;
				// A first assignment of the roots yields a trial reflect Rho_S1 that serves only
				// to decide their order.
				DoubleComplex Exprr = (o23[i] - o34[i]) / (o34[i] - o22[i]);
				DoubleComplex G3 = Exprr * (o44[i] - o22[i]) / (o23[i] - o44[i]);
				DoubleComplex Rho_S1 = (1.0 - G3) / (1.0 + G3);

				DoubleComplex cgamma = new DoubleComplex(0.01, betaR[i]);  //cgamma holds gamma (the loss and propagation constant)
				DoubleComplex gamma_O1 = Rho_S1 * G1R[i] * NMathFunctions.Exp(-cgamma * length);
				DoubleComplex beta = NMathFunctions.Arg(gamma_O1);
				double abs_beta = NMathFunctions.Abs(beta);
				// If the trial reflect, rotated by the O1 phase model and exp(−cgamma·length),
				// lies more than π/2 from zero phase, the roots are swapped. o23s and o22s keep
				// the chosen order for the fit loop.
				if (abs_beta > Math.PI / 2.0) {
					o23[i] = tmp1;
					o22[i] = tmp0;
					o23s[i] = tmp1;
					o22s[i] = tmp0;
				}
				else {
					o23[i] = tmp0;
					o22[i] = tmp1;
					o23s[i] = tmp0;
					o22s[i] = tmp1;
				}
				Exprr = (o23[i] - o34[i]) / (o34[i] - o22[i]);
				o33[i] = Exprr * (o44[i] - o22[i]) / (o23[i] - o44[i]);
			}

			// Exhaustive grid: 11 impedances from 20 to 120 in steps of 10, 11 lengths from 0 to
			// 0.0004 in steps of 0.00004, and 21 SLX values from −1.0E-11 to 1.0E-11 in steps of
			// 1.0E-12. That is 2541 trials. bestPerf starts at 100, so a trial is kept only if it
			// scores below that.
			double bestPerf = 100.0;
			int bestZ = 0;
			int bestLen = 0;
			int bestL = 0;
			double trialPerf = 0.0;
			double sumSq = 0.0;
			double lMin = -1.0E-11;
			double lMax = 1.0E-11;
			int nL = 21;
			double lenMin = 0.0;
			double lenMax = 0.0004;
			int nLen = 11;
			double zMin = 20.0;
			double zMax = 120.0;
			int nZ = 11;
			DoubleVector LoffB = new DoubleVector(nL);
			DoubleVector lineZ = new DoubleVector(nZ);
			DoubleVector lineLen = new DoubleVector(nLen);
			for (int iz = 0; iz < nZ; iz++) {
				for (int il = 0; il < nLen; il++) {
					// The grid vectors are filled inside the innermost loop. Every entry is set by
					// the time the loops finish, and the lookups after them rely on that.
					for (int test = 0; test < nL; test++) {
						LoffB[test] = lMin + test * (lMax - lMin) / (nL - 1);
						lineZ[iz] = zMin + iz * (zMax - zMin) / (nZ - 1);
						lineLen[il] = lenMin + il * (lenMax - lenMin) / (nLen - 1);
						sumSq = 0.0;
						for (int ff = start; ff < stop; ff++) {
							// Only points above 5.0E9 contribute. If none do, every trial scores
							// 0, the first trial wins, and all three results are grid minima.
							if (Freq[ff] > 5.0E9) {
								// The load is Zref + j·2πf·SLX, seen through a lossless line of
								// impedance lineZ[iz] and electrical length betaR·lineLen via the
								// transmission-line input-impedance formula, then normalised by
								// Zref.
								DoubleComplex zLoad = new DoubleComplex(Zref, 2.0 * Math.PI * Freq[ff] * LoffB[test]);
								double zTan = lineZ[iz] * NMathFunctions.Tan(betaR[ff] * lineLen[il]);
								double tanBl = Math.Tan(betaR[ff] * lineLen[il]);
								double zRatio = lineZ[iz] / Zref;
								DoubleComplex numer = zLoad + new DoubleComplex(0.0, zTan);
								DoubleComplex denomZ = lineZ[iz] + zLoad * new DoubleComplex(0.0, tanBl);
								DoubleComplex a = zRatio * (numer / denomZ);
								DoubleComplex cgamma = new DoubleComplex(0.0, betaR[ff]);
								// x1new rotates that reflection by exp(jβ·length) and x2new maps
								// it to impedance. zz and gammaTmr then rebuild the reflect
								// implied by the solved ratios under this trial model.
								DoubleComplex x1new = NMathFunctions.Exp(cgamma * length) * (a - 1.0) / (a + 1.0);
								DoubleComplex x2new = (1.0 + x1new) / (1.0 - x1new);
								DoubleComplex denomValue = 1.0 / x2new * (o23s[ff] - o34[ff]) / (o34[ff] - o22s[ff]);
								DoubleComplex zz = denomValue * (o44[ff] - o22s[ff]) / (o23s[ff] - o44[ff]);
								DoubleComplex gammaTmr = (1.0 - zz) / (1.0 + zz);
								// The error is the distance to exp(−jβ·2·off). The trial score is
								// the square root of the summed squares, and a strict less-than
								// keeps the earliest trial on ties.
								double err = NMathFunctions.Abs(gammaTmr - NMathFunctions.Exp(-cgamma * 2.0 * off));
								sumSq += err * err;
							}
						}
						trialPerf = Math.Sqrt(sumSq);
						if (trialPerf < bestPerf) {
							bestPerf = trialPerf;
							bestZ = iz;
							bestLen = il;
							bestL = test;
						}
					}
				}
			}
			// The three winning grid values, one per parameter.
			double SLX = LoffB[bestL];
			double lineImp = lineZ[bestZ];
			double lineL = lineLen[bestLen];
			// Results are stored only when the sweep's last point is above 5.0E9. Both loads of
			// the band receive the same three values, and band numbers other than 1 or 2 store
			// nothing.
			if (Freq[NPoints - 1] > 5.0E9) {
				if (band == 1) {
					SetCalStandardModelParam("L1", "SLX", SLX);
					SetCalStandardModelParam("L2", "SLX", SLX);
					SetCalStandardModelParam("L1", "LINEIMP", lineImp);
					SetCalStandardModelParam("L2", "LINEIMP", lineImp);
					SetCalStandardModelParam("L1", "LINEL", lineL);
					SetCalStandardModelParam("L2", "LINEL", lineL);
				}
				else if (band == 2) {
					SetCalStandardModelParam("LL1", "SLX", SLX);
					SetCalStandardModelParam("LL2", "SLX", SLX);
					SetCalStandardModelParam("LL1", "LINEIMP", lineImp);
					SetCalStandardModelParam("LL2", "LINEIMP", lineImp);
					SetCalStandardModelParam("LL1", "LINEL", lineL);
					SetCalStandardModelParam("LL2", "LINEL", lineL);
				}
			}
		}


		/// <summary>
		/// Estimates a single SLX for both loads of the band without the line fit. It derives an
		/// SLX value at each point, takes a frequency-weighted mean, then scans 101 values around
		/// it and keeps the one with the smallest reflect real part.
		/// </summary>
		private void Perform_12TCal_ALRM_1_original(int start, int stop, int band) {
			int L1_idx = L1;
			int L2_idx = L2;
			int T11_idx = T11;
			int T12_idx = T12;
			int T21_idx = T21;
			int T22_idx = T22;
			int A1B1_idx = A1B1;
			int A2B2_idx = A2B2;
			double length = GetCalStandardModelParam("Device1Line", "LENGTH");
			// The band's first-load LZ parameter is the fallback scan centre when no point
			// qualifies for the mean.
			double minOff = GetCalStandardModelParam("L1", "LZ");
			if (band == 2) {
				L1_idx = LL1;
				L2_idx = LL2;
				T11_idx = LL11;
				T12_idx = LL12;
				T21_idx = LL21;
				T22_idx = LL22;
				A1B1_idx = LLA1B1;
				A2B2_idx = LLA2B2;
				length = GetCalStandardModelParam("Device3Line", "LENGTH");
				minOff = GetCalStandardModelParam("LL1", "LZ");
			}


			ThruLength = length;
			double Zref = this.RefImpedance;

			DoubleVector zero = new FloatVector(NPoints, 0.0f);
			DoubleVector ones = new DoubleVector(NPoints, 1.0);
			DoubleComplexVector denom = (DoubleComplexVector)(sData[T21_idx] * sData[A2B2_idx]);
			DoubleComplexVector denom2 = (DoubleComplexVector)(sData[T12_idx] * sData[A1B1_idx]);
			DoubleComplexVector cones = new DoubleComplexVector(ones, zero);
			DoubleComplexVector m = cones - (DoubleComplexVector)(sData[T21_idx] * sData[T12_idx] * sData[A2B2_idx] * sData[A1B1_idx]);
			DoubleComplexVector S11 = ((DoubleComplexVector)sData[T11_idx] - (DoubleComplexVector)sData[T12_idx] * denom) / m;
			DoubleComplexVector S12 = ((DoubleComplexVector)sData[T12_idx] - (DoubleComplexVector)sData[T11_idx] * denom2) / m;
			DoubleComplexVector S21 = ((DoubleComplexVector)sData[T21_idx] - (DoubleComplexVector)sData[T22_idx] * denom) / m;
			DoubleComplexVector S22 = ((DoubleComplexVector)sData[T22_idx] - (DoubleComplexVector)sData[T21_idx] * denom2) / m;

			DoubleComplexVector G1R = (DoubleComplexVector)GetCalPhaseModel("O1");  // all devices have the same length
			DoubleVector betaR = GetCalBetaModel("O1");

			DoubleComplexVector o11 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o12 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o13 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o14 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o22 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o23 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o33 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o34 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o44 = new DoubleComplexVector(NPoints);
			DoubleVector Loff_at_freq = new DoubleVector(NPoints);
			DoubleComplex a, x1new, x2new, gammaT_new;
			DoubleComplex one = (DoubleComplex)1;
			DoubleComplex two = (DoubleComplex)2;
			for (int i = start; i < stop; i++) {
				DoubleComplex aa_11 = (one + S11[i]) * (one - S22[i]) + S12[i] * S21[i]; DoubleComplex bb_12 = (one + S11[i]) * (one + S22[i]) - S12[i] * S21[i];
				DoubleComplex cc_21 = (one - S11[i]) * (one - S22[i]) - S12[i] * S21[i]; DoubleComplex dd_22 = (one - S11[i]) * (one + S22[i]) + S12[i] * S21[i];
				aa_11 = aa_11 / (two * S21[i]);
				bb_12 = bb_12 / (two * S21[i]);
				cc_21 = cc_21 / (two * S21[i]);
				dd_22 = dd_22 / (two * S21[i]);
				o11[i] = aa_11;
				o12[i] = bb_12;
				o13[i] = cc_21;
				o14[i] = dd_22;
				DoubleComplex S1alpha = (DoubleComplex)((sData[S1][i] + 1f) / (-sData[S1][i] + 1f));
				DoubleComplex S2alpha = (DoubleComplex)((sData[S2][i] + 1f) / (-sData[S2][i] + 1f));
				o44[i] = (DoubleComplex)((sData[O1][i] + 1f) / (-sData[O1][i] + 1f));
				DoubleComplex O2alpha = (DoubleComplex)((sData[O2][i] + 1f) / (-sData[O2][i] + 1f));
				// The load reading always comes from the band's first load here.
				o34[i] = (DoubleComplex)((sData[L1_idx][i] + 1f) / (-sData[L1_idx][i] + 1f));

				DoubleComplex bb = aa_11 * S2alpha - bb_12 + cc_21 * S1alpha * S2alpha - dd_22 * S1alpha;
				DoubleComplex aa = 2.0 * dd_22 - 2.0 * cc_21 * S2alpha;
				DoubleComplex cc = 2.0 * aa_11 * S1alpha * S2alpha - 2.0 * bb_12 * S1alpha;
				DoubleComplex dd = aa_11 * O2alpha - bb_12 + cc_21 * o44[i] * O2alpha - dd_22 * o44[i];
				DoubleComplex ee = 2.0 * dd_22 - 2.0 * cc_21 * O2alpha;
				DoubleComplex ff = 2.0 * aa_11 * o44[i] * O2alpha - 2.0 * bb_12 * o44[i];

				DoubleComplex x1 = (cc * ee - ff * aa) / (bb * ee - aa * dd);
				DoubleComplex x2 = (ff * bb - cc * dd) / (bb * ee - aa * dd);

				DoubleComplex tmp0 = 0.5 * (x1 + NMathFunctions.Sqrt(x1 * x1 - 4.0 * x2));
				DoubleComplex tmp1 = 0.5 * (x1 - NMathFunctions.Sqrt(x1 * x1 - 4.0 * x2));
				o23[i] = tmp0;
				o22[i] = tmp1;
				DoubleComplex Exprr = (o23[i] - o34[i]) / (o34[i] - o22[i]);
				DoubleComplex G3 = Exprr * (o44[i] - o22[i]) / (o23[i] - o44[i]);
				DoubleComplex Rho_S1 = (1.0 - G3) / (1.0 + G3);

				DoubleComplex cgamma = new DoubleComplex(0.01, betaR[i]);  //cgamma holds gamma (the loss and propagation constant)
				DoubleComplex gamma_O1 = Rho_S1 * G1R[i] * NMathFunctions.Exp(-cgamma * length);
				DoubleComplex beta = NMathFunctions.Arg(gamma_O1);
				double abs_beta = NMathFunctions.Abs(beta);
				if (abs_beta > Math.PI / 2.0) {
					o23[i] = tmp1;
					o22[i] = tmp0;
				}
				else {
					o23[i] = tmp0;
					o22[i] = tmp1;
				}
				Exprr = (o23[i] - o34[i]) / (o34[i] - o22[i]);
				o33[i] = Exprr * (o44[i] - o22[i]) / (o23[i] - o44[i]);
				// Per-point SLX estimate −Re(o33)·Zref/(2π·FreqAdj·Im(o33)). An Im(o33) of zero
				// divides by zero.
				double offAtFreq = -NMathFunctions.Real(o33[i]) * Zref / (2.0 * Math.PI * FreqAdj[i] * NMathFunctions.Imag(o33[i]));
				Loff_at_freq[i] = offAtFreq;
			}
			double loffa = 0.0, loffb = 0.0;
			for (int i = start; i < stop; i++) {
				// Frequency-weighted mean of the estimates at points strictly between 20.0E9 and
				// 60.0E9 whose magnitude is below 1.0E-11. For example, 2e-12 at 30e9 and 4e-12 at
				// 40e9 give (60 + 160)e-12 / 70 ≈ 3.14e-12.
				if (Freq[i] > 20.0E9 && Freq[i] < 60.0E9 && NMathFunctions.Abs(Loff_at_freq[i]) < 1.0E-11) {
					loffa += Freq[i] / (1.0E9);
					loffb += Loff_at_freq[i] * Freq[i] / (1.0E9);
				}
			}

			double lamda;
			if (loffa != 0.0) {
				lamda = loffb / loffa;
			}
			else {
				lamda = minOff;
			}

			double bestPerf = 100.0;
			int cond = 0;
			double trialPerf = 0.0;
			int upt = 101;
			DoubleVector LoffB = new DoubleVector(upt);
			for (int test = 0; test < upt; test++) {
				// 101 candidates from lamda − 5.0E-12 to lamda + 5.0E-12 in 1.0E-13 steps.
				LoffB[test] = -5.0E-12 + lamda + test * 1.0E-13;
				trialPerf = 0.0;
				// Scoring runs from point 9 to NPoints whatever start and stop are. With ten or
				// fewer points every score is 0 and the first candidate wins.
				for (int ff = 9; ff < NPoints; ff++) {
					a = new DoubleComplex(Zref, 2.0 * Math.PI * Freq[ff] * LoffB[test]);
					a = a / (Zref);
					DoubleComplex cgamma = new DoubleComplex(0.01, betaR[ff]);  //cgamma holds gamma (the loss and propagation constant)
					x1new = NMathFunctions.Exp(cgamma * length) * (a - 1.0) / (a + 1.0);
					x2new = (1.0 + x1new) / (1.0 - x1new);
					DoubleComplex denomValue = 1.0 / x2new * (o23[ff] - o34[ff]) / (o34[ff] - o22[ff]);
					DoubleComplex zz = denomValue * (o44[ff] - o22[ff]) / (o23[ff] - o44[ff]);
					gammaT_new = G1R[ff] * (1.0 - zz) / (1.0 + zz);
					DoubleComplex gammaTmr = (1.0 - gammaT_new) / (1.0 + gammaT_new);
					// The score is the summed magnitude of the real part of the rebuilt reflect.
					// The smallest sum wins, and the earliest candidate wins on ties.
					trialPerf += NMathFunctions.Abs(NMathFunctions.Real(gammaTmr));
				}
				if (trialPerf < bestPerf) {
					bestPerf = trialPerf;
					cond = test;
				}
			}
			double t = LoffB[cond];
			// Only SLX is stored, on both loads of the band.
			if (band == 1) {
				this.SetCalStandardModelParam("L1", "SLX", t);
				this.SetCalStandardModelParam("L2", "SLX", t);
			}
			else if (band == 2) {
				this.SetCalStandardModelParam("LL1", "SLX", t);
				this.SetCalStandardModelParam("LL2", "SLX", t);
			}
		}

		/// <summary>
		/// Builds all switched error terms for one ALRM band from the SLX already fitted for the
		/// selected load. It re-solves the same root pair as the fit and forms the port-1 box from
		/// the load model. It then derives the port-2 box through the thru and finishes with load
		/// match and tracking.
		/// </summary>
		private void Perform_12TCal_ALRM_2(int start, int stop, int band) {
			//  determine MTTLoad to use, default to first
			AC_MiddleTierPublic.MTEnum.LRXMatchType mttLoad = LRXMatchType.MTT_LOAD1;
			string loadModel = "1";
			// This band-1 selection and LOADIND copy run on every call. A band-2 call therefore
			// also refreshes the band-1 load's LOADIND before handling its LL load.
			if (ChannelAccessPoint != null && ChannelAccessPoint.TrCalibrator.LRXParams.Band1ReflectionTypeToUse == LRXReflectionTypeUse.MTTPoint) {
				mttLoad = ChannelAccessPoint.TrCalibrator.LRXParams.LRXDevice[LRXDevicesNum.DEVICE2].MatchModel.MatchUseInALRM;
				if (mttLoad == LRXMatchType.MTT_LOAD1) {
					loadModel = "1";
				}
				else {
					loadModel = "2";
				}
			}
			// The load model vector read after the per-point loop is fetched after this LOADIND
			// write.
			double Lopt1 = GetCalStandardModelParam("L" + loadModel, "SLX");
			SetCalStandardModelParam("L" + loadModel, "LOADIND", Lopt1);

			int L1_idx = L1;
			int L2_idx = L2;
			int L1alpha_idx = L1;
			int T11_idx = T11;
			int T12_idx = T12;
			int T21_idx = T21;
			int T22_idx = T22;
			int A1B1_idx = A1B1;
			int A2B2_idx = A2B2;
			double length = GetCalStandardModelParam("Device1Line", "LENGTH");
			FloatComplexVector gamma = GetCalStandardModel("Device1Line");

			if (band == 2) {
				if (ChannelAccessPoint != null && ChannelAccessPoint.TrCalibrator.LRXParams.Band2ReflectionTypeToUse == LRXReflectionTypeUse.MTTPoint) {
					mttLoad = ChannelAccessPoint.TrCalibrator.LRXParams.LRXDevice[LRXDevicesNum.DEVICE4].MatchModel.MatchUseInALRM;
					if (mttLoad == LRXMatchType.MTT_LOAD1) {
						loadModel = "1";
					}
					else {
						loadModel = "2";
					}
				}
				else {
					mttLoad = LRXMatchType.MTT_LOAD1;
					loadModel = "1";
				}
				L1_idx = LL1;
				L2_idx = LL2;
				T11_idx = LL11;
				T12_idx = LL12;
				T21_idx = LL21;
				T22_idx = LL22;
				A1B1_idx = LLA1B1;
				A2B2_idx = LLA2B2;
				length = GetCalStandardModelParam("Device3Line", "LENGTH");
				gamma = GetCalStandardModel("Device3Line");
				Lopt1 = GetCalStandardModelParam("LL" + loadModel, "SLX");
				SetCalStandardModelParam("LL" + loadModel, "LOADIND", Lopt1);
			}
			// L1alpha_idx points at the selected load of this band.
			if (mttLoad == LRXMatchType.MTT_LOAD1) {
				L1alpha_idx = L1_idx;
			}
			else {
				L1alpha_idx = L2_idx;
			}

			double one = 1.0;
			if (RefPlane == AC_MiddleTierPublic.MTEnum.LRXRefPlaneLocation.PORTS) {
				one = 1.0;
			}
			else {
				one = 0.0;
			}
			ThruLength = length;
			double Zref = this.RefImpedance;

			DoubleVector zero = new FloatVector(NPoints, 0.0f);
			DoubleVector ones = new DoubleVector(NPoints, 1.0);
			DoubleComplexVector denom = (DoubleComplexVector)(sData[T21_idx] * sData[A2B2_idx]);
			DoubleComplexVector denom2 = (DoubleComplexVector)(sData[T12_idx] * sData[A1B1_idx]);
			DoubleComplexVector cones = new DoubleComplexVector(ones, zero);
			DoubleComplexVector m = cones - (DoubleComplexVector)(sData[T21_idx] * sData[T12_idx] * sData[A2B2_idx] * sData[A1B1_idx]);
			DoubleComplexVector S11 = ((DoubleComplexVector)sData[T11_idx] - (DoubleComplexVector)sData[T12_idx] * denom) / m;
			DoubleComplexVector S12 = ((DoubleComplexVector)sData[T12_idx] - (DoubleComplexVector)sData[T11_idx] * denom2) / m;
			DoubleComplexVector S21 = ((DoubleComplexVector)sData[T21_idx] - (DoubleComplexVector)sData[T22_idx] * denom) / m;
			DoubleComplexVector S22 = ((DoubleComplexVector)sData[T22_idx] - (DoubleComplexVector)sData[T21_idx] * denom2) / m;

			DoubleComplexVector G1R = (DoubleComplexVector)GetCalPhaseModel("O1");  // all devices have the same length
			DoubleVector betaR = GetCalBetaModel("O1");

			DoubleComplexMatrix testGammaA = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix testGammaB = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix rawTerms = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix T3R = new DoubleComplexMatrix(2, 2);

			DoubleComplexVector o11 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o12 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o13 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o14 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o22 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o23 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o33 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o34 = new DoubleComplexVector(NPoints);
			DoubleComplexVector o44 = new DoubleComplexVector(NPoints);
			DoubleComplex gamOne, tGammaA, gammaT, e11, e12, e21, e22, detInv;
			DoubleComplex one2 = (DoubleComplex)1;
			DoubleComplex two = (DoubleComplex)2;
			for (int i = start; i < stop; i++) {
				DoubleComplex tmp2 = (one2 + S11[i]) * (one2 - S22[i]) + S12[i] * S21[i];
				DoubleComplex tmp3 = (one2 + S11[i]) * (one2 + S22[i]) - S12[i] * S21[i];
				DoubleComplex cc_21 = (one2 - S11[i]) * (one2 - S22[i]) - S12[i] * S21[i];
				DoubleComplex dd_22 = (one2 - S11[i]) * (one2 + S22[i]) + S12[i] * S21[i];
				tmp2 = tmp2 / (two * S21[i]);
				tmp3 = tmp3 / (two * S21[i]);
				cc_21 = cc_21 / (two * S21[i]);
				dd_22 = dd_22 / (two * S21[i]);
				o11[i] = tmp2;
				o12[i] = tmp3;
				o13[i] = cc_21;
				o14[i] = dd_22;
				DoubleComplex S1alpha = (DoubleComplex)((sData[S1][i] + 1f) / (-sData[S1][i] + 1f));
				DoubleComplex S2alpha = (DoubleComplex)((sData[S2][i] + 1f) / (-sData[S2][i] + 1f));
				o44[i] = (DoubleComplex)((sData[O1][i] + 1f) / (-sData[O1][i] + 1f));
				DoubleComplex O2alpha = (DoubleComplex)((sData[O2][i] + 1f) / (-sData[O2][i] + 1f));
				// Unlike in the fit, o33 here holds the selected load's normalised impedance and
				// o34 the derived value.
				o33[i] = (DoubleComplex)((sData[L1alpha_idx][i] + 1f) / (-sData[L1alpha_idx][i] + 1f));

				DoubleComplex bb = tmp2 * S2alpha - tmp3 + cc_21 * S1alpha * S2alpha - dd_22 * S1alpha;
				DoubleComplex aa = 2.0 * dd_22 - 2.0 * cc_21 * S2alpha;
				DoubleComplex cc = 2.0 * tmp2 * S1alpha * S2alpha - 2.0 * tmp3 * S1alpha;
				DoubleComplex dd = tmp2 * O2alpha - tmp3 + cc_21 * o44[i] * O2alpha - dd_22 * o44[i];
				DoubleComplex ee = 2.0 * dd_22 - 2.0 * cc_21 * O2alpha;
				DoubleComplex ff = 2.0 * tmp2 * o44[i] * O2alpha - 2.0 * tmp3 * o44[i];

				DoubleComplex x1 = (cc * ee - ff * aa) / (bb * ee - aa * dd);
				DoubleComplex x2 = (ff * bb - cc * dd) / (bb * ee - aa * dd);

				DoubleComplex tmp0 = 0.5 * (x1 + NMathFunctions.Sqrt(x1 * x1 - 4.0 * x2));
				DoubleComplex tmp1_2 = 0.5 * (x1 - NMathFunctions.Sqrt(x1 * x1 - 4.0 * x2));
				o23[i] = tmp0;
				o22[i] = tmp1_2;
				DoubleComplex Exprr = (o23[i] - o33[i]) / (o33[i] - o22[i]);
				DoubleComplex G3 = Exprr * (o44[i] - o22[i]) / (o23[i] - o44[i]);
				DoubleComplex Rho_S1 = (1.0 - G3) / (1.0 + G3);

				DoubleComplex cgamma = new DoubleComplex(0.01, betaR[i]);  //cgamma holds gamma (the loss and propagation constant)
				DoubleComplex gamma_O1 = Rho_S1 * G1R[i] * NMathFunctions.Exp(-cgamma * length);
				DoubleComplex beta = NMathFunctions.Arg(gamma_O1);
				double abs_beta = NMathFunctions.Abs(beta);
				if (abs_beta > Math.PI / 2.0) {
					o23[i] = tmp1_2;
					o22[i] = tmp0;
				}
				else {
					o23[i] = tmp0;
					o22[i] = tmp1_2;
				}
				Exprr = (o23[i] - o33[i]) / (o33[i] - o22[i]);
				o34[i] = Exprr * (o44[i] - o22[i]) / (o23[i] - o44[i]);
			}

			// writeStandard always receives the band-1 load model. For band 2 the vector is then
			// replaced by the LL load's model.
			FloatComplexVector loadModelData = GetCalStandardModel("L" + loadModel);
			writeStandard("LoadModel", loadModelData);
			if (band == 2) {
				loadModelData = GetCalStandardModel("LL" + loadModel);
			}
			for (int i = start; i < stop; i++) {
				// x1test uses single_passive1 before the reset below, so the load model is rotated
				// by exp(gamma[i]) whatever RefPlane is. Only the shifts applied to the terms
				// depend on RefPlane.
				DoubleComplex gamma_l = (DoubleComplex)gamma[i];
				DoubleComplex single_passive1 = NMathFunctions.Exp(gamma_l);
				DoubleComplex single_passive2 = NMathFunctions.Exp(2.0 * gamma_l);
				DoubleComplex single_passive3 = NMathFunctions.Exp(-2.0 * gamma_l);
				DoubleComplex x1test = single_passive1 * (DoubleComplex)loadModelData[i];
				DoubleComplex x2test = (1.0 + x1test) / (1.0 - x1test);
				DoubleComplex denomValue = 1.0 / x2test * (o23[i] - o33[i]) / (o33[i] - o22[i]);
				// testGammaA is the port-1 error box in normalised ABCD form with D fixed at 1.
				// The next lines convert it to S-parameters with A+B+C+D as the common
				// denominator.
				testGammaA[0, 0] = o22[i] * denomValue;
				testGammaA[0, 1] = o23[i];
				testGammaA[1, 0] = denomValue;
				testGammaA[1, 1] = (DoubleComplex)1.0;
				gamOne = testGammaA[0, 0] + testGammaA[0, 1] + testGammaA[1, 0] + testGammaA[1, 1];
				e11 = (testGammaA[0, 0] + testGammaA[0, 1] - testGammaA[1, 0] - testGammaA[1, 1]) / gamOne;
				e12 = 2.0 * (testGammaA[0, 0] * testGammaA[1, 1] - testGammaA[1, 0] * testGammaA[0, 1]) / gamOne;
				e21 = 2.0 / gamOne;
				e22 = (-testGammaA[0, 0] + testGammaA[0, 1] - testGammaA[1, 0] + testGammaA[1, 1]) / gamOne;
				if (one == 1.0) {
					single_passive1 = (DoubleComplex)1.0;
					single_passive2 = (DoubleComplex)1.0;
					single_passive3 = (DoubleComplex)1.0;
				}
				OCX[0][i] = new FloatComplex(e11.Real, e11.Imag);
				tGammaA = e22 * single_passive1;
				OCX[1][i] = new FloatComplex(tGammaA.Real, tGammaA.Imag);
				tGammaA = e21 * e12 * single_passive1;
				OCX[2][i] = new FloatComplex(tGammaA.Real, tGammaA.Imag);
				// testGammaB becomes the inverse of testGammaA, [[1, −B], [−C, A]]/(A − B·C),
				// which holds because D is 1.
				testGammaB[0, 0] = (DoubleComplex)1.0;
				testGammaB[0, 1] = -testGammaA[0, 1];
				testGammaB[1, 0] = -testGammaA[1, 0];
				testGammaB[1, 1] = testGammaA[0, 0];
				detInv = 1.0 / (testGammaA[0, 0] - testGammaA[0, 1] * testGammaA[1, 0]);
				rawTerms[0, 0] = o11[i];
				rawTerms[0, 1] = o12[i];
				rawTerms[1, 0] = o13[i];
				rawTerms[1, 1] = o14[i];
				testGammaB = detInv * testGammaB;
				// The inverse port-1 box times the thru ABCD gives the port-2 box. Its reflections
				// swap roles, so e22 goes to OCX[6] and e11 to OCX[7].
				T3R = NMathFunctions.Product(testGammaB, rawTerms);
				gamOne = T3R[0, 0] + T3R[0, 1] + T3R[1, 0] + T3R[1, 1];
				e11 = (T3R[0, 0] + T3R[0, 1] - T3R[1, 0] - T3R[1, 1]) / gamOne;
				e12 = 2.0 * (T3R[0, 0] * T3R[1, 1] - T3R[1, 0] * T3R[0, 1]) / gamOne;
				e21 = 2.0 / gamOne;
				e22 = (-T3R[0, 0] + T3R[0, 1] - T3R[1, 0] + T3R[1, 1]) / gamOne;
				OCX[6][i] = new FloatComplex(e22.Real, e22.Imag);
				tGammaA = e11 * single_passive1;
				OCX[7][i] = new FloatComplex(tGammaA.Real, tGammaA.Imag);
				tGammaA = e21 * e12 * single_passive1;
				OCX[8][i] = new FloatComplex(tGammaA.Real, tGammaA.Imag);
				// Load matches are written before the tracking terms read them. single_passive3
				// plays the part of t_one in LRM.
				gammaT = single_passive2 * (DoubleComplex)(sData[T11_idx][i] - OCX[0][i]) / (DoubleComplex)(OCX[2][i] + (sData[T11_idx][i] - OCX[0][i]) * OCX[1][i]);
				OCX[4][i] = new FloatComplex(gammaT.Real, gammaT.Imag);
				gammaT = single_passive2 * (DoubleComplex)(sData[T22_idx][i] - OCX[6][i]) / (DoubleComplex)(OCX[8][i] + (sData[T22_idx][i] - OCX[6][i]) * OCX[7][i]);
				OCX[10][i] = new FloatComplex(gammaT.Real, gammaT.Imag);
				gammaT = single_passive1 * (DoubleComplex)sData[T21_idx][i] * (cones[i] - (DoubleComplex)(OCX[1][i] * OCX[4][i]) * single_passive3);
				OCX[3][i] = new FloatComplex(gammaT.Real, gammaT.Imag);
				gammaT = single_passive1 * (DoubleComplex)sData[T12_idx][i] * (cones[i] - (DoubleComplex)(OCX[10][i] * OCX[7][i]) * single_passive3);
				OCX[9][i] = new FloatComplex(gammaT.Real, gammaT.Imag);
			}
		}

		/// <summary>
		/// Single-pass ALRM. SLX comes from a frequency-weighted mean of per-point estimates and a
		/// 101-value scan around it, with no line fit. The band's first load is always used, and
		/// the error terms are then built from that ideal series-inductance load.
		/// </summary>
		protected virtual void Perform_12TCal_ALRM(int start, int stop, int band) {
			int L1_idx = L1;
			int L2_idx = L2;
			int T11_idx = T11;
			int T12_idx = T12;
			int T21_idx = T21;
			int T22_idx = T22;
			int A1B1_idx = A1B1;
			int A2B2_idx = A2B2;
			double length = GetCalStandardModelParam("Device1Line", "LENGTH");
			FloatComplexVector gamma = GetCalStandardModel("Device1Line");
			if (band == 2) {
				L1_idx = LL1;
				L2_idx = LL2;
				T11_idx = LL11;
				T12_idx = LL12;
				T21_idx = LL21;
				T22_idx = LL22;
				A1B1_idx = LLA1B1;
				A2B2_idx = LLA2B2;
				length = GetCalStandardModelParam("Device3Line", "LENGTH");
				gamma = GetCalStandardModel("Device3Line");
			}

			double one = 1.0;
			if (RefPlane == AC_MiddleTierPublic.MTEnum.LRXRefPlaneLocation.PORTS) {
				one = 1.0;
			}
			else {
				one = 0.0;
			}
			ThruLength = length;
			double Zref = this.RefImpedance;
			DoubleVector zero = new FloatVector(NPoints, 0.0f);
			DoubleVector ones = new DoubleVector(NPoints, 1.0);
			DoubleComplexVector denom = (DoubleComplexVector)(sData[T21_idx] * sData[A2B2_idx]);
			DoubleComplexVector denom2 = (DoubleComplexVector)(sData[T12_idx] * sData[A1B1_idx]);
			DoubleComplexVector cones = new DoubleComplexVector(ones, zero);
			DoubleComplexVector m = cones - (DoubleComplexVector)(sData[T21_idx] * sData[T12_idx] * sData[A2B2_idx] * sData[A1B1_idx]);
			DoubleComplexVector S11 = ((DoubleComplexVector)sData[T11_idx] - (DoubleComplexVector)sData[T12_idx] * denom) / m;
			DoubleComplexVector S12 = ((DoubleComplexVector)sData[T12_idx] - (DoubleComplexVector)sData[T11_idx] * denom2) / m;
			DoubleComplexVector S21 = ((DoubleComplexVector)sData[T21_idx] - (DoubleComplexVector)sData[T22_idx] * denom) / m;
			DoubleComplexVector S22 = ((DoubleComplexVector)sData[T22_idx] - (DoubleComplexVector)sData[T21_idx] * denom2) / m;

			DoubleComplexVector G1R = (DoubleComplexVector)GetCalPhaseModel("O1");  // all devices have the same length
			DoubleVector betaR = GetCalBetaModel("O1");

			DoubleComplexMatrix T1R = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix T1 = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix T2R = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix T2I = new DoubleComplexMatrix(2, 2);

			DoubleComplex tmp, gamOne, tGammaA, gammaTest, e11, e12, e21, e22, detInv;
			DoubleComplex one2 = (DoubleComplex)1;
			DoubleComplex two = (DoubleComplex)2;
			DoubleComplexVector i11 = new DoubleComplexVector(NPoints);
			DoubleComplexVector i12 = new DoubleComplexVector(NPoints);
			DoubleComplexVector i13 = new DoubleComplexVector(NPoints);
			DoubleComplexVector i14 = new DoubleComplexVector(NPoints);
			DoubleComplexVector i22 = new DoubleComplexVector(NPoints);
			DoubleComplexVector i23 = new DoubleComplexVector(NPoints);
			DoubleComplexVector i33 = new DoubleComplexVector(NPoints);
			DoubleComplexVector i34 = new DoubleComplexVector(NPoints);
			DoubleComplexVector i44 = new DoubleComplexVector(NPoints);
			DoubleVector Loff_at_freq = new DoubleVector(NPoints);
			for (int i = start; i < stop; i++) {
				DoubleComplex aa_11 = (one2 + S11[i]) * (one2 - S22[i]) + S12[i] * S21[i];
				DoubleComplex bb_12 = (one2 + S11[i]) * (one2 + S22[i]) - S12[i] * S21[i];
				DoubleComplex cc_21 = (one2 - S11[i]) * (one2 - S22[i]) - S12[i] * S21[i];
				DoubleComplex dd_22 = (one2 - S11[i]) * (one2 + S22[i]) + S12[i] * S21[i];
				aa_11 = aa_11 / (two * S21[i]);
				bb_12 = bb_12 / (two * S21[i]);
				cc_21 = cc_21 / (two * S21[i]);
				dd_22 = dd_22 / (two * S21[i]);
				i11[i] = aa_11;
				i12[i] = bb_12;
				i13[i] = cc_21;
				i14[i] = dd_22;
				DoubleComplex S1alpha = (DoubleComplex)((sData[S1][i] + 1f) / (-sData[S1][i] + 1f));
				DoubleComplex S2alpha = (DoubleComplex)((sData[S2][i] + 1f) / (-sData[S2][i] + 1f));
				i44[i] = (DoubleComplex)((sData[O1][i] + 1f) / (-sData[O1][i] + 1f));
				DoubleComplex O2alpha = (DoubleComplex)((sData[O2][i] + 1f) / (-sData[O2][i] + 1f));
				i34[i] = (DoubleComplex)((sData[L1_idx][i] + 1f) / (-sData[L1_idx][i] + 1f));

				DoubleComplex bb = aa_11 * S2alpha - bb_12 + cc_21 * S1alpha * S2alpha - dd_22 * S1alpha;
				DoubleComplex aa = 2.0 * dd_22 - 2.0 * cc_21 * S2alpha;
				DoubleComplex cc = 2.0 * aa_11 * S1alpha * S2alpha - 2.0 * bb_12 * S1alpha;
				DoubleComplex dd = aa_11 * O2alpha - bb_12 + cc_21 * i44[i] * O2alpha - dd_22 * i44[i];
				DoubleComplex ee = 2.0 * dd_22 - 2.0 * cc_21 * O2alpha;
				DoubleComplex ff = 2.0 * aa_11 * i44[i] * O2alpha - 2.0 * bb_12 * i44[i];

				DoubleComplex x1 = (cc * ee - ff * aa) / (bb * ee - aa * dd);
				DoubleComplex x2 = (ff * bb - cc * dd) / (bb * ee - aa * dd);

				DoubleComplex tmp1 = 0.5 * (x1 + NMathFunctions.Sqrt(x1 * x1 - 4.0 * x2));
				DoubleComplex tmp2 = 0.5 * (x1 - NMathFunctions.Sqrt(x1 * x1 - 4.0 * x2));
				i23[i] = tmp1;
				i22[i] = tmp2;
				DoubleComplex Exprr = (i23[i] - i34[i]) / (i34[i] - i22[i]);
				DoubleComplex G3 = Exprr * (i44[i] - i22[i]) / (i23[i] - i44[i]);
				DoubleComplex Rho_S1 = (1.0 - G3) / (1.0 + G3);

				DoubleComplex cgamma = new DoubleComplex(0.01, betaR[i]);  //cgamma holds gamma (the loss and propagation constant)
				DoubleComplex gamma_O1 = Rho_S1 * G1R[i] * NMathFunctions.Exp(-cgamma * length);
				DoubleComplex beta = NMathFunctions.Arg(gamma_O1);
				double t_beta = NMathFunctions.Abs(beta);
				if (t_beta > Math.PI / 2.0) {
					i23[i] = tmp2;
					i22[i] = tmp1;
				}
				else {
					i23[i] = tmp1;
					i22[i] = tmp2;
				}
				Exprr = (i23[i] - i34[i]) / (i34[i] - i22[i]);
				i33[i] = Exprr * (i44[i] - i22[i]) / (i23[i] - i44[i]);
				// Per-point SLX estimate from i33, the same expression the scan is centred on.
				double offAtFreq = -NMathFunctions.Real(i33[i]) * Zref / (2.0 * Math.PI * FreqAdj[i] * NMathFunctions.Imag(i33[i]));
				Loff_at_freq[i] = offAtFreq;
			}
			double loffa = 0.0, loffb = 0.0;
			for (int i = start; i < stop; i++) {
				// Only points strictly between 20.0E9 and 60.0E9 with an estimate below 1.0E-11 in
				// magnitude enter the weighted mean.
				if (Freq[i] > 20.0E9 && Freq[i] < 60.0E9 && NMathFunctions.Abs(Loff_at_freq[i]) < 1.0E-11) {
					loffa += Freq[i] / (1.0E9);
					loffb += Loff_at_freq[i] * Freq[i] / (1.0E9);
				}
			}

			double lamda;
			if (loffa != 0.0) {
				lamda = loffb / loffa;
			}
			else {
				// Fallback centre when no point qualifies, so the scan then covers 0 to 1.0E-11.
				lamda = 5.0E-12;
			}

			double bestPerf = 100.0;
			int cond = 0;
			int upt = 101;
			DoubleVector LoffB = new DoubleVector(upt);

			int test;
			double trialPerf = 0.0;
			for (test = 0; test < upt; test++) {
				LoffB[test] = -5.0E-12 + lamda + test * 1.0E-13;
				trialPerf = 0.0;
				// Scoring starts at the later of point 9 and start, so a band-2 call scores only
				// its own points.
				for (int ff = Math.Max(9, start); ff < stop; ff++) {
					tmp = new DoubleComplex(Zref, 2.0 * Math.PI * Freq[ff] * LoffB[test]);
					tmp = tmp / (Zref);
					DoubleComplex cgamma = new DoubleComplex(0.01, betaR[ff]);  //cgamma holds gamma (the loss and propagation constant)
					DoubleComplex x1test = NMathFunctions.Exp(cgamma * length) * (tmp - 1.0) / (tmp + 1.0);
					DoubleComplex x2test = (1.0 + x1test) / (1.0 - x1test);
					DoubleComplex denomValue = 1.0 / x2test * (i23[ff] - i34[ff]) / (i34[ff] - i22[ff]);
					DoubleComplex zz = denomValue * (i44[ff] - i22[ff]) / (i23[ff] - i44[ff]);
					DoubleComplex gammaTNew = G1R[ff] * (1.0 - zz) / (1.0 + zz);
					DoubleComplex gammaTmRho = (1.0 - gammaTNew) / (1.0 + gammaTNew);
					trialPerf += NMathFunctions.Abs(NMathFunctions.Real(gammaTmRho));
				}
				if (trialPerf < bestPerf) {
					bestPerf = trialPerf;
					cond = test;
				}
			}
			double minOff = LoffB[cond];
			// Both loads of the band get the chosen value.
			SetCalStandardModelParam((band == 1 ? "L" : "LL") + "1", "SLX", minOff);
			SetCalStandardModelParam((band == 1 ? "L" : "LL") + "2", "SLX", minOff);
			DoubleVector logFreq = new DoubleVector(NPoints);
			// logFreq[i] = 2π·FreqAdj[i]·SLX is the load's reactance, so the load below is (Zref +
			// j·logFreq[i])/Zref.
			logFreq = minOff * 2.0 * Math.PI * FreqAdj;
			for (int i = start; i < stop; i++) {
				tmp = new DoubleComplex(Zref, logFreq[i]);
				tmp = tmp / Zref;
				DoubleComplex gamma_l = (DoubleComplex)gamma[i];
				DoubleComplex single_passive1 = NMathFunctions.Exp(gamma_l);
				DoubleComplex single_passive2 = NMathFunctions.Exp(2.0 * gamma_l);
				DoubleComplex single_passive3 = NMathFunctions.Exp(-2.0 * gamma_l);
				// As in ALRM_2, single_passive1 rotates the load before the RefPlane reset, but
				// the load here is the ideal series-L value rather than a stored model.
				DoubleComplex x1test = single_passive1 * (tmp - 1.0) / (tmp + 1.0);
				DoubleComplex x2test = (1.0 + x1test) / (1.0 - x1test);
				DoubleComplex denomValue = 1.0 / x2test * (i23[i] - i34[i]) / (i34[i] - i22[i]);
				T1R[0, 0] = i22[i] * denomValue;
				T1R[0, 1] = i23[i];
				T1R[1, 0] = denomValue;
				T1R[1, 1] = (DoubleComplex)1.0;
				gamOne = T1R[0, 0] + T1R[0, 1] + T1R[1, 0] + T1R[1, 1];
				e11 = (T1R[0, 0] + T1R[0, 1] - T1R[1, 0] - T1R[1, 1]) / gamOne;
				e12 = 2.0 * (T1R[0, 0] * T1R[1, 1] - T1R[1, 0] * T1R[0, 1]) / gamOne;
				e21 = 2.0 / gamOne;
				e22 = (-T1R[0, 0] + T1R[0, 1] - T1R[1, 0] + T1R[1, 1]) / gamOne;
				if (one == 1.0) {
					single_passive1 = (DoubleComplex)1.0;
					single_passive2 = (DoubleComplex)1.0;
					single_passive3 = (DoubleComplex)1.0;
				}
				OCX[0][i] = new FloatComplex(e11.Real, e11.Imag);
				tGammaA = e22 * single_passive1;
				OCX[1][i] = new FloatComplex(tGammaA.Real, tGammaA.Imag);
				tGammaA = e21 * e12 * single_passive1;
				OCX[2][i] = new FloatComplex(tGammaA.Real, tGammaA.Imag);
				T1[0, 0] = (DoubleComplex)1.0;
				T1[0, 1] = -T1R[0, 1];
				T1[1, 0] = -T1R[1, 0];
				T1[1, 1] = T1R[0, 0];
				detInv = 1.0 / (T1R[0, 0] - T1R[0, 1] * T1R[1, 0]);
				T2R[0, 0] = i11[i];
				T2R[0, 1] = i12[i];
				T2R[1, 0] = i13[i];
				T2R[1, 1] = i14[i];
				T1 = detInv * T1;
				T2I = NMathFunctions.Product(T1, T2R);
				gamOne = T2I[0, 0] + T2I[0, 1] + T2I[1, 0] + T2I[1, 1];
				e11 = (T2I[0, 0] + T2I[0, 1] - T2I[1, 0] - T2I[1, 1]) / gamOne;
				e12 = 2.0 * (T2I[0, 0] * T2I[1, 1] - T2I[1, 0] * T2I[0, 1]) / gamOne;
				e21 = 2.0 / gamOne;
				e22 = (-T2I[0, 0] + T2I[0, 1] - T2I[1, 0] + T2I[1, 1]) / gamOne;
				OCX[6][i] = new FloatComplex(e22.Real, e22.Imag);
				tGammaA = e11 * single_passive1;
				OCX[7][i] = new FloatComplex(tGammaA.Real, tGammaA.Imag);
				tGammaA = e21 * e12 * single_passive1;
				OCX[8][i] = new FloatComplex(tGammaA.Real, tGammaA.Imag);
				gammaTest = single_passive2 * (DoubleComplex)(sData[T11_idx][i] - OCX[0][i]) / (DoubleComplex)(OCX[2][i] + (sData[T11_idx][i] - OCX[0][i]) * OCX[1][i]);
				OCX[4][i] = new FloatComplex(gammaTest.Real, gammaTest.Imag);
				gammaTest = single_passive2 * (DoubleComplex)(sData[T22_idx][i] - OCX[6][i]) / (DoubleComplex)(OCX[8][i] + (sData[T22_idx][i] - OCX[6][i]) * OCX[7][i]);
				OCX[10][i] = new FloatComplex(gammaTest.Real, gammaTest.Imag);
				gammaTest = single_passive1 * (DoubleComplex)sData[T21_idx][i] * (cones[i] - (DoubleComplex)(OCX[1][i] * OCX[4][i]) * single_passive3);
				OCX[3][i] = new FloatComplex(gammaTest.Real, gammaTest.Imag);
				gammaTest = single_passive1 * (DoubleComplex)sData[T12_idx][i] * (cones[i] - (DoubleComplex)(OCX[10][i] * OCX[7][i]) * single_passive3);
				OCX[9][i] = new FloatComplex(gammaTest.Real, gammaTest.Imag);
			}
		}

		/// <summary>
		/// Performs a 12T cal using an LRL model
		/// </summary>
		protected virtual void Perform_12TCal_LRL(int start, int stop, int band) {
			// Band-1 slots: T* for the thru and L1* for the line. Band 2 switches to the LL and
			// LLL slots, the Device3Line/Device4Line lengths and UseShort2.
			int T11_idx = T11;
			int T12_idx = T12;
			int T21_idx = T21;
			int T22_idx = T22;
			int A1B1_idx = A1B1;
			int A2B2_idx = A2B2;
			int L11_idx = L11;
			int L12_idx = L12;
			int L21_idx = L21;
			int L22_idx = L22;
			int LA1B1_idx = LA1B1;
			int LA2B2_idx = LA2B2;
			double length = GetCalStandardModelParam("Device1Line", "LENGTH");
			double length2 = GetCalStandardModelParam("Device2Line", "LENGTH");

			FloatComplexVector gamma = GetCalStandardModel("Device1Line");
			bool cond = UseShort;
			if (band == 2) {
				T11_idx = LL11;
				T12_idx = LL12;
				T21_idx = LL21;
				T22_idx = LL22;
				A1B1_idx = LLA1B1;
				A2B2_idx = LLA2B2;
				L11_idx = LLL11;
				L12_idx = LLL12;
				L21_idx = LLL21;
				L22_idx = LLL22;
				LA1B1_idx = LLLA1B1;
				LA2B2_idx = LLLA2B2;
				length = GetCalStandardModelParam("Device3Line", "LENGTH");
				length2 = GetCalStandardModelParam("Device4Line", "LENGTH");
				cond = UseShort2;
				gamma = GetCalStandardModel("Device3Line");
			}
			// dl is the delay difference between the two line lengths. Its sign fixes the expected
			// sign of the propagation phase below.
			double dl = (length2 - length) / Light_Speed;

			double one = 1.0;
			if (RefPlane == AC_MiddleTierPublic.MTEnum.LRXRefPlaneLocation.PORTS) {
				one = 1.0;
			}
			else {
				one = 0.0;
			}
			DoubleVector zero = new FloatVector(NPoints, 0.0f);
			DoubleVector ones = new DoubleVector(NPoints, 1.0);
			DoubleComplexVector denom = (DoubleComplexVector)(sData[T21_idx] * sData[A2B2_idx]);
			DoubleComplexVector denom2 = (DoubleComplexVector)(sData[T12_idx] * sData[A1B1_idx]);
			DoubleComplexVector cones = new DoubleComplexVector(ones, zero);
			DoubleComplexVector m = cones - (DoubleComplexVector)(sData[T21_idx] * sData[T12_idx] * sData[A2B2_idx] * sData[A1B1_idx]);
			DoubleComplexVector S11 = ((DoubleComplexVector)sData[T11_idx] - (DoubleComplexVector)sData[T12_idx] * denom) / m;
			DoubleComplexVector S12 = ((DoubleComplexVector)sData[T12_idx] - (DoubleComplexVector)sData[T11_idx] * denom2) / m;
			DoubleComplexVector S21 = ((DoubleComplexVector)sData[T21_idx] - (DoubleComplexVector)sData[T22_idx] * denom) / m;
			DoubleComplexVector S22 = ((DoubleComplexVector)sData[T22_idx] - (DoubleComplexVector)sData[T21_idx] * denom2) / m;
			// The line standard gets the same switch-term correction, giving SF11..SF22.
			denom = (DoubleComplexVector)(sData[L21_idx] * sData[LA2B2_idx]);
			denom2 = (DoubleComplexVector)(sData[L12_idx] * sData[LA1B1_idx]);
			m = cones - (DoubleComplexVector)(sData[L21_idx] * sData[L12_idx] * sData[LA2B2_idx] * sData[LA1B1_idx]);
			DoubleComplexVector SF11 = ((DoubleComplexVector)sData[L11_idx] - (DoubleComplexVector)sData[L12_idx] * denom) / m;
			DoubleComplexVector SF12 = ((DoubleComplexVector)sData[L12_idx] - (DoubleComplexVector)sData[L11_idx] * denom2) / m;
			DoubleComplexVector SF21 = ((DoubleComplexVector)sData[L21_idx] - (DoubleComplexVector)sData[L22_idx] * denom) / m;
			DoubleComplexVector SF22 = ((DoubleComplexVector)sData[L22_idx] - (DoubleComplexVector)sData[L21_idx] * denom2) / m;
			DoubleComplexVector G1R;
			DoubleVector betaR;
			DoubleComplexVector R1;
			DoubleComplexVector R2;
			if (cond) {
				G1R = (DoubleComplexVector)GetCalPhaseModel("S1");
				betaR = GetCalBetaModel("S1");
				R1 = (DoubleComplexVector)sData[S1];
				R2 = (DoubleComplexVector)sData[S2];
			}
			else {
				G1R = (DoubleComplexVector)GetCalPhaseModel("O1");
				betaR = GetCalBetaModel("O1");
				R1 = (DoubleComplexVector)sData[O1];
				R2 = (DoubleComplexVector)sData[O2];
			}

			DoubleComplex qa, qb, qc, tmp, root, ratio, k1, r1, r2, r3, num, den, M11, M12, M21, M22;
			DoubleComplexVector eGamma = new DoubleComplexVector(NPoints);
			DoubleComplexVector gammaL = new DoubleComplexVector(NPoints);
			DoubleVector phaseL = new DoubleVector(NPoints);
			DoubleComplex two = new DoubleComplex(2.0, 0.0), four = new DoubleComplex(4.0, 0.0);
			DoubleComplexMatrix TA = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix TB = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix TC = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix TD = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix TE = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix TAI = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix TF = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix TG = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix TH = new DoubleComplexMatrix(2, 2);
			for (int i = start; i < stop; i++) {
				// qa, qb and qc are the coefficients of the quadratic solved for eGamma. The '+'
				// root is taken, and qa must be non-zero.
				qa = S12[i] * SF21[i];
				qb = SF22[i] * SF11[i] - SF21[i] * SF12[i] + S11[i] * S22[i] - S21[i] * S12[i];
				qb = qb - SF22[i] * S11[i] - S22[i] * SF11[i];
				qc = S21[i] * SF12[i];
				eGamma[i] = (-qb + NMathFunctions.Sqrt(qb * qb - four * qa * qc)) / (two * qa);
				// gammaL is flipped when its imaginary part disagrees in sign with the expected
				// phase dl·2π·FreqAdj. For example, an expected 1.2 rad with Im(gammaL) = −1.2
				// gives a negative product and a flip. A zero product leaves it unchanged.
				gammaL[i] = -NMathFunctions.Log(eGamma[i]);
				phaseL[i] = dl * 2.0 * Math.PI * FreqAdj[i];
				if (phaseL[i] * NMathFunctions.Imag(gammaL[i]) < 0.0) {
					gammaL[i] = -gammaL[i];
				}
				// eGamma is rebuilt from the possibly flipped gammaL so that it matches the chosen
				// branch.
				eGamma[i] = NMathFunctions.Exp(-gammaL[i]);
				// r1, r2, r3, ratio and k1 are built from thru and line values. The reflect
				// readings R1/R2 enter only through num, den and qc.
				r1 = (SF11[i] - S11[i]) / (eGamma[i] * SF21[i] - S21[i]);
				r2 = S11[i] - r1 * S21[i];
				r3 = -S12[i] + r1 * S22[i];
				num = r1 * R2[i] + S12[i] - r1 * S22[i];
				den = R2[i] - S22[i] + S12[i] * (SF22[i] - S22[i]) / (eGamma[i] * SF12[i] - S12[i]);
				ratio = num / den;
				k1 = (SF22[i] - S22[i]) / (eGamma[i] * SF12[i] - S12[i]);
				qa = ratio * (-S21[i] + (-R1[i] + S11[i]) * k1);
				qc = R1[i] - S11[i] + r1 * S21[i];
				// The sign ambiguity of root is resolved with the same ±90° reflect test as LRM.
				root = NMathFunctions.Sqrt(-qc / qa);
				DoubleComplex cgamma = new DoubleComplex(0.01, betaR[i]);  //cgamma holds gamma (the loss and propagation constant)
				if (cond) {
					tmp = -G1R[i] * NMathFunctions.Exp(-cgamma * length) * root;
					tmp = (DoubleComplex)NMathFunctions.Arg(tmp);
					double val = NMathFunctions.Abs(tmp);
					if (val > Math.PI / 2.0) {
						root = -root;
					}
				}
				else {
					tmp = G1R[i] * NMathFunctions.Exp(-cgamma * length) * root;
					tmp = (DoubleComplex)NMathFunctions.Arg(tmp);
					double val = NMathFunctions.Abs(tmp);
					if (val > Math.PI / 2.0) {
						root = -root;
					}
				}
				// M11…M22 and r1…r3 fill diagonal 2×2 matrices. Port-1 quantities sit on [0,0] and
				// port-2 quantities on [1,1], so both ports are solved together.
				M22 = root * ratio;
				M11 = k1 * M22;
				M21 = -M22 * S21[i] + M11 * S11[i];
				M12 = M22 * S22[i] - M11 * S12[i];
				TA[0, 0] = (DoubleComplex)1.0;
				TA[1, 1] = M22;
				TC[0, 0] = M21;
				TC[1, 1] = r3;
				TB[0, 0] = M11;
				TB[1, 1] = r1;
				TD[0, 0] = r2;
				TD[1, 1] = M12;
				TAI = myMatrixInverse(TA);
				TG = NMathFunctions.Product(TB, TAI);
				TE = NMathFunctions.Product(TAI, TD);
				// TH is the inverse of TAI, so TF reduces to TB·TA⁻¹·TD − TC.
				TH = myMatrixInverse(TAI);
				TF = NMathFunctions.Product(TG, TH);
				TF = NMathFunctions.Product(TF, TE);
				TF = TF - TC;
				DoubleComplex single_passive1, single_passive2, t_one;
				if (one == 1.0) {
					single_passive1 = (DoubleComplex)1.0;
					single_passive2 = (DoubleComplex)1.0;
					t_one = (DoubleComplex)1.0;
				}
				else {
					cgamma = (DoubleComplex)gamma[i];
					single_passive1 = NMathFunctions.Exp(cgamma);
					single_passive2 = NMathFunctions.Exp(2.0 * cgamma);
					t_one = NMathFunctions.Exp(-2.0 * cgamma);
				}
				// OCX[0]/OCX[6] come from TE, OCX[1]/OCX[7] from TG and OCX[2]/OCX[8] from TAI·TF.
				// Each port reads its own diagonal entry, with the shift factors applied as in
				// LRM.
				OCX[0][i] = new FloatComplex(TE[0, 0].Real, TE[0, 0].Imag);
				OCX[6][i] = new FloatComplex(TE[1, 1].Real, TE[1, 1].Imag);
				tmp = TG[0, 0] * single_passive1;
				OCX[1][i] = new FloatComplex(tmp.Real, tmp.Imag);
				tmp = TG[1, 1] * single_passive1;
				OCX[7][i] = new FloatComplex(tmp.Real, tmp.Imag);
				tmp = TAI[0, 0] * TF[0, 0] * single_passive1;
				OCX[2][i] = new FloatComplex(tmp.Real, tmp.Imag);
				tmp = TAI[1, 1] * TF[1, 1] * single_passive1;
				OCX[8][i] = new FloatComplex(tmp.Real, tmp.Imag);
				// Load matches precede tracking, which reads them.
				tmp = single_passive2 * (DoubleComplex)(sData[T11_idx][i] - OCX[0][i]) / (DoubleComplex)(OCX[2][i] + (sData[T11_idx][i] - OCX[0][i]) * OCX[1][i]);
				OCX[4][i] = new FloatComplex(tmp.Real, tmp.Imag);
				tmp = single_passive2 * (DoubleComplex)(sData[T22_idx][i] - OCX[6][i]) / (DoubleComplex)(OCX[8][i] + (sData[T22_idx][i] - OCX[6][i]) * OCX[7][i]);
				OCX[10][i] = new FloatComplex(tmp.Real, tmp.Imag);
				tmp = single_passive1 * (DoubleComplex)sData[T21_idx][i] * (cones[i] - (DoubleComplex)(OCX[1][i] * OCX[4][i]) * t_one);
				OCX[3][i] = new FloatComplex(tmp.Real, tmp.Imag);
				tmp = single_passive1 * (DoubleComplex)sData[T12_idx][i] * (cones[i] - (DoubleComplex)(OCX[10][i] * OCX[7][i]) * t_one);
				OCX[9][i] = new FloatComplex(tmp.Real, tmp.Imag);
			}
		}

		/// <summary>
		/// Accepts seven models: 12T, NONE, TOI, TOR, TOI_TOR, 1PP and 2PP. Any other value throws
		/// CalException.
		/// </summary>
		public override AC_MiddleTierPublic.MTEnum.CalType ErrorModel {
			get { return m_errorModel; }
			set {
				m_errorModel = value;
                if (value != AC_MiddleTierPublic.MTEnum.CalType._12T && value != AC_MiddleTierPublic.MTEnum.CalType.NONE
                    && value != CalType.TOI && value != CalType.TOR && value != CalType.TOI_TOR && value != CalType._1PP && value != CalType._2PP) {
					throw new CalException("LRX does not support this Calibration Model");
				}
			}
		}

		/// <summary>
		/// Pulls the twelve stored terms OC1..OC12 in by name and term type.
		/// </summary>
		private void copyAllTermsIn() {
			copyTermIn("OC1", AC_MiddleTierPublic.MTEnum.ErrorTerms.OC1);
			copyTermIn("OC2", AC_MiddleTierPublic.MTEnum.ErrorTerms.OC2);
			copyTermIn("OC3", AC_MiddleTierPublic.MTEnum.ErrorTerms.OC3);
			copyTermIn("OC4", AC_MiddleTierPublic.MTEnum.ErrorTerms.OC4);
			copyTermIn("OC5", AC_MiddleTierPublic.MTEnum.ErrorTerms.OC5);
			copyTermIn("OC6", AC_MiddleTierPublic.MTEnum.ErrorTerms.OC6);
			copyTermIn("OC7", AC_MiddleTierPublic.MTEnum.ErrorTerms.OC7);
			copyTermIn("OC8", AC_MiddleTierPublic.MTEnum.ErrorTerms.OC8);
			copyTermIn("OC9", AC_MiddleTierPublic.MTEnum.ErrorTerms.OC9);
			copyTermIn("OC10", AC_MiddleTierPublic.MTEnum.ErrorTerms.OC10);
			copyTermIn("OC11", AC_MiddleTierPublic.MTEnum.ErrorTerms.OC11);
			copyTermIn("OC12", AC_MiddleTierPublic.MTEnum.ErrorTerms.OC12);
		}

		/// <summary>
		/// Recomputes only the thru-dependent terms of an existing calibration. It refreshes
		/// adjusted frequencies for microstrip or waveguide lines, reads the thru length and
		/// dispatches on the base error model. NONE, and any model not listed, falls through to the
		/// final copy unchanged.
		/// </summary>
		public override void PerformThruUpdate() {
			copyAllTermsIn();   // need to copy in the data so other terms (if existing) don't get lost
			if (ChannelAccessPoint != null)
			{
				// adjust frequency NOW
				List<double> test = new List<double>(NPoints);
				// Requires FrequencyIndexes to hold at least NPoints entries. Unlike init, there
				// is no CW or power-sweep branch here.
				for (int i = 0; i < NPoints; i++)
				{
					test.Add(ChannelAccessPoint.FrequencyList[ChannelAccessPoint.FrequencyIndexes[i]]);
				}
				// Only microstrip and waveguide lines change m_FreqAdjusted. Other line types keep
				// the existing adjusted frequencies.
				AC_MiddleTierPublic.PostProcessing.IReferencePlane refPlane = ChannelAccessPoint.ReferencePlane;
                AC_MiddleTierPublic.MTEnum.LineType lineType = refPlane.LineType;
                if (lineType == AC_MiddleTierPublic.MTEnum.LineType.MicroStrip)
                {
					MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.EFF_DIELECTRIC, refPlane.MicroStripParams.EffectiveDielectric);
					MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.STRIP_WIDTH, refPlane.MicroStripParams.StripWidth);
					MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.SUB_DIELECTRIC, refPlane.MicroStripParams.SubstrateDielectric);
					MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.SUB_THICK, refPlane.MicroStripParams.SubstrateThickness);
					MicroStripDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.IMPEDANCE, refPlane.MicroStripParams.Impedance);
					// test is read back after adjustMSFreq, and its values replace m_FreqAdjusted
					// point by point.
					adjustMSFreq(test);
                    for (int i = 0; i < NPoints; i++)
                    {
                        m_FreqAdjusted[i] = test[i];
                    }
                }
                else if (lineType == AC_MiddleTierPublic.MTEnum.LineType.WaveGuide)
                {
					WaveGuideDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.DIELECTRIC, refPlane.WaveGuideParams.Dielectric);
					WaveGuideDataIn(AC_MiddleTierPublic.MTEnum.LineTypeParameters.CUT_OFF, refPlane.WaveGuideParams.CutOffFrequency);
					// Same pattern for waveguide, fed with the dielectric and cut-off values.
					adjustWGFreq(test);
                    for (int i = 0; i < NPoints; i++)
                    {
                        m_FreqAdjusted[i] = test[i];
                    }
                }
                
            }
            ThruLength = GetCalStandardModelParam("T12", "LENGTH");    // read in length of thru
			// Dispatch uses base.ErrorModel, not this class's override.
			if (base.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType._12T)
			{
				Perform_12T_ThruUpdate();
			}
			else if (base.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.TOI)
			{
				PerformTransFreqThruUpdate(MTEnum.CalType.TOI);
			}
			else if (base.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.TOR)
			{
				PerformTransFreqThruUpdate(MTEnum.CalType.TOR);
			}
			else if (base.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType._1PP)
			{
				Perform1P2PThruUpdate(MTEnum.CalType._1PP);
			}
			else if (base.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType._2PP)
			{
				Perform1P2PThruUpdate(MTEnum.CalType._2PP);
			}
			else if (base.ErrorModel == AC_MiddleTierPublic.MTEnum.CalType.TOI_TOR)
			{
				// TOI_TOR runs the forward update, then the reverse.
				PerformTransFreqThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.TOI);
				PerformTransFreqThruUpdate(AC_MiddleTierPublic.MTEnum.CalType.TOR);
			}

			copyOCXtoMT();
		}

		/// <summary>
		/// Sets one transmission tracking term to the measured thru times
		/// exp(j·TwoPidC·ThruLength·FreqAdj). TOI writes OCX[3] from T21; any other model writes
		/// OCX[9] from T12.
		/// </summary>
		public void PerformTransFreqThruUpdate(AC_MiddleTierPublic.MTEnum.CalType myModel)
		{
			DoubleVector zero = new DoubleVector(NPoints, 0.0f);
			DoubleVector phase = new DoubleVector(NPoints);
			DoubleComplexVector expphase = new DoubleComplexVector(NPoints);
			// Phase grows linearly with adjusted frequency and thru length, and is zero for a
			// zero-length thru.
			phase = TwoPidC * ThruLength * FreqAdj;
			DoubleComplexVector theda = new DoubleComplexVector(zero, phase);
			theda = NMathFunctions.Exp(theda);
			if (myModel == CalType.TOI)
			{
				expphase = theda * (DoubleComplexVector)(sData[T21]);
				for (int i = 0; i < NPoints; i++) {
					OCX[3][i] = new FloatComplex(expphase[i].Real, expphase[i].Imag);
				}
			}
			else
			{
				expphase = theda * (DoubleComplexVector)(sData[T12]);
				for (int i = 0; i < NPoints; i++) {
					OCX[9][i] = new FloatComplex(expphase[i].Real, expphase[i].Imag);
				}
			}

		}

		/// <summary>
		/// Thru update for one direction. 1PP sets load match OCX[4] and tracking OCX[3] from the
		/// port-1 terms and T11/T21. Any other model sets OCX[10] and OCX[9] from the port-2 terms
		/// and T22/T12. The thru phase φ enters as e^{jφ}, e^{j2φ} and e^{−j2φ}.
		/// </summary>
		public void Perform1P2PThruUpdate(AC_MiddleTierPublic.MTEnum.CalType myModel)
		{
			DoubleVector zero = new DoubleVector(NPoints, 0);
			DoubleComplexVector m = new DoubleComplexVector(NPoints);
			DoubleComplexVector m_one = new DoubleComplexVector(NPoints);
			DoubleComplexVector temp = new DoubleComplexVector(NPoints);
			DoubleVector phase = new DoubleVector(NPoints);
			phase = TwoPidC * ThruLength * FreqAdj;
			DoubleComplexVector expphase = new DoubleComplexVector(zero, phase);
			expphase = NMathFunctions.Exp(expphase);
			// phase is reused: doubled for expphase2, then negated for expphase3, so these steps
			// must stay in this order.
			phase = 2.0 * phase;
			DoubleComplexVector expphase2 = new DoubleComplexVector(zero, phase);
			expphase2 = NMathFunctions.Exp(expphase2);
			phase = -phase;
			DoubleComplexVector expphase3 = new DoubleComplexVector(zero, phase);
			expphase3 = NMathFunctions.Exp(expphase3);
			if (myModel == AC_MiddleTierPublic.MTEnum.CalType._1PP)
			{
				m = (DoubleComplexVector)(sData[T11] - OCX[0]);
				m_one = m / ((DoubleComplexVector)OCX[2] + (DoubleComplexVector)OCX[1] * m);
				temp = expphase2 * m_one;
				for (int i = 0; i < NPoints; i++) {
					OCX[4][i] = new FloatComplex(temp[i].Real, temp[i].Imag);
				}
				// Tracking is computed after OCX[4] is written, since it reads it.
				m = (DoubleComplexVector)(OCX[1] * OCX[4]);
				temp = expphase * (DoubleComplexVector)sData[T21] * ((DoubleComplex)1.0 - m * expphase3);
				for (int i = 0; i < NPoints; i++) {
					OCX[3][i] = new FloatComplex(temp[i].Real, temp[i].Imag);
				}
			}
			else
			{
				// Reverse direction with the port-2 terms OCX[6..8].
				m = (DoubleComplexVector)(sData[T22] - OCX[6]);
				m_one = m / ((DoubleComplexVector)OCX[8] + (DoubleComplexVector)OCX[7] * m);
				temp = expphase2 * m_one;
				for (int i = 0; i < NPoints; i++) {
					OCX[10][i] = new FloatComplex(temp[i].Real, temp[i].Imag);
				}
				m = (DoubleComplexVector)(OCX[10] * OCX[7]);
				temp = expphase * (DoubleComplexVector)sData[T12] * ((DoubleComplex)1.0 - m * expphase3);
				for (int i = 0; i < NPoints; i++) {
					OCX[9][i] = new FloatComplex(temp[i].Real, temp[i].Imag);
				}
			}

		}

		/// <summary>
		/// Thru calibration for SOLR. It first derives both transmission trackings from the
		/// determinants of three T matrices, choosing the square-root sign with checkPosQuad. It
		/// then refines load matches and trackings by fixed-point iteration against corrected thru
		/// data.
		/// </summary>
		private void PerformThruCal_SOLR() {
			DoubleVector zero = new FloatVector(NPoints, 0.0f);
			DoubleVector ones = new DoubleVector(NPoints, 1.0);
			DoubleComplexVector denom = (DoubleComplexVector)(sData[T21] * sData[A2B2]);
			DoubleComplexVector denom2 = (DoubleComplexVector)(sData[T12] * sData[A1B1]);
			DoubleComplexVector cones = new DoubleComplexVector(ones, zero);
			DoubleComplexVector m = cones - (DoubleComplexVector)(sData[T21] * sData[T12] * sData[A2B2] * sData[A1B1]);
			DoubleComplexVector S11 = ((DoubleComplexVector)sData[T11] - (DoubleComplexVector)sData[T12] * denom) / m;
			DoubleComplexVector S12 = ((DoubleComplexVector)sData[T12] - (DoubleComplexVector)sData[T11] * denom2) / m;
			DoubleComplexVector S21 = ((DoubleComplexVector)sData[T21] - (DoubleComplexVector)sData[T22] * denom) / m;
			DoubleComplexVector S22 = ((DoubleComplexVector)sData[T22] - (DoubleComplexVector)sData[T21] * denom2) / m;
			// temp is the determinant S11·S22 − S21·S12 of the corrected thru.
			DoubleComplexVector temp = S11 * S22 - S21 * S12;

			double k = ThruLength / Light_Speed * 1.0E12;  //k = delay of thru
			double phase, delPh;
			DoubleComplexMatrix t5 = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix t1 = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix temp1 = new DoubleComplexMatrix(2, 2);
			DoubleComplexMatrix temp2 = new DoubleComplexMatrix(2, 2);
			DoubleComplex ang1, ang2, ang3, ang4, stan1;
			DoubleComplexVector stan = new FloatComplexVector(NPoints);
			DoubleComplex tmp;
			for (int i = 0; i < NPoints; i++) {
				// t5 is the T matrix of the corrected thru. t1 and temp1 are the port-1 and port-2
				// error boxes in T form, from OCX[0..2] and OCX[6..8].
				t5[0, 0] = (-temp[i]) / S21[i];
				t5[0, 1] = S11[i] / S21[i];
				t5[1, 0] = -S22[i] / S21[i];
				t5[1, 1] = ones[i] / S21[i];
				ang1 = (DoubleComplex)(OCX[0][i] * OCX[1][i] - OCX[2][i]);
				ang2 = (DoubleComplex)(OCX[6][i] * OCX[7][i] - OCX[8][i]);
				t1[0, 0] = -ang1 / (DoubleComplex)OCX[2][i];
				t1[0, 1] = (DoubleComplex)(OCX[0][i] / OCX[2][i]);
				t1[1, 0] = (DoubleComplex)(-OCX[1][i] / OCX[2][i]);
				t1[1, 1] = ones[i] / (DoubleComplex)OCX[2][i];
				temp1[0, 0] = ones[i] / (DoubleComplex)OCX[8][i];
				temp1[0, 1] = (DoubleComplex)(-OCX[7][i] / OCX[8][i]);
				temp1[1, 0] = (DoubleComplex)(OCX[6][i] / OCX[8][i]);
				temp1[1, 1] = -ang2 / (DoubleComplex)OCX[8][i];
				ang3 = NMathFunctions.Determinant(t5);
				ang4 = NMathFunctions.Determinant(t1);
				stan1 = NMathFunctions.Determinant(temp1);
				// stan = √(det t5 · det temp1 / det t1) gives the tracking scale up to sign.
				stan[i] = NMathFunctions.Sqrt(ang3 * stan1 / ang4);
				temp2 = myMatrixInverse(t1);
				temp2 = NMathFunctions.Product(temp2, t5);
				temp2 = NMathFunctions.Product(temp2, temp1);
				tmp = stan[i] / temp2[1, 1];
				// phase is the thru's expected delay phase in degrees, matching Arg·180/π below.
				// delPh is its difference from the estimate's phase.
				phase = -(FreqAdj[i] / 1.0E9) * k * 0.36;
				delPh = phase - DoubleComplex.Arg(tmp) * 180.0 / Math.PI;
				// If delPh falls outside the quadrant around 0° that checkPosQuad accepts, stan's
				// sign is flipped.
				if (!checkPosQuad(delPh)) {
					stan[i] = -ones[i] * NMathFunctions.Sqrt(ang3 * stan1 / ang4);
					temp2 = myMatrixInverse(t1);
					temp2 = NMathFunctions.Product(temp2, t5);
					temp2 = NMathFunctions.Product(temp2, temp1);
					tmp = stan[i] / temp2[1, 1];
				}
				// OCX[9] = stan·OCX[8] and OCX[3] = OCX[2]/stan. The load matches start as the
				// opposite port's source match.
				stan1 = stan[i] * (DoubleComplex)OCX[8][i];
				OCX[9][i] = new FloatComplex(stan1.Real, stan1.Imag);
				stan1 = (DoubleComplex)OCX[2][i] / stan[i];
				OCX[3][i] = new FloatComplex(stan1.Real, stan1.Imag);
				OCX[10][i] = OCX[1][i];
				OCX[4][i] = OCX[7][i];
			}
			// The raw thru S-parameters are stored as S11R…S22R before DJCorrection. S11C…S22C,
			// read back after it, stay fixed through all later iterations.
			DataIn("S11R", S11);
			DataIn("S12R", S12);
			DataIn("S21R", S21);
			DataIn("S22R", S22);
			DJCorrection();

			DoubleComplexVector test = (DoubleComplexVector)DataOut("S11C");
			DoubleComplexVector test2 = (DoubleComplexVector)DataOut("S12C");
			DoubleComplexVector test3 = (DoubleComplexVector)DataOut("S21C");
			DoubleComplexVector test4 = (DoubleComplexVector)DataOut("S22C");
			DoubleComplexVector Y11 = new DoubleComplexVector(NPoints);
			DoubleComplexVector Y22 = new DoubleComplexVector(NPoints);
			DoubleComplexVector delta2 = new DoubleComplexVector(NPoints);
			DoubleComplexVector Y33 = new DoubleComplexVector(NPoints);
			DoubleComplexVector delta = new DoubleComplexVector(NPoints);
			DoubleComplex a, num1, num2, det;
			for (int i = 0; i < NPoints; i++) {
				a = (DoubleComplex)(sData[T11][i] - OCX[0][i]);
				ang2 = (DoubleComplex)(sData[T22][i] - OCX[6][i]);
				ang1 = ones[i] + a * (DoubleComplex)OCX[1][i] / (DoubleComplex)OCX[2][i];
				ang3 = ones[i] + ang2 * (DoubleComplex)OCX[7][i] / (DoubleComplex)OCX[8][i];
				// Y11, Y22, Y33 and delta feed the load-match equations. OCX[4] is solved first,
				// then OCX[10] from it, then OCX[4] again with the new OCX[10].
				Y11[i] = ang1 * ang3;
				Y22[i] = (DoubleComplex)(sData[T21][i] * sData[T12][i] / (OCX[9][i] * OCX[3][i]));
				Y33[i] = a * ang3 / (DoubleComplex)OCX[2][i];
				delta[i] = ang2 * ang1 / (DoubleComplex)OCX[8][i];
				a = Y33[i] - test[i] * Y11[i];
				ang2 = delta[i] - test4[i] * Y11[i];
				ang1 = Y22[i] * (ones[i] + test[i] * (DoubleComplex)OCX[10][i]);
				tmp = a / ang1;
				OCX[4][i] = new FloatComplex(tmp.Real, tmp.Imag);
				ang3 = Y22[i] * (ones[i] + test4[i] * (DoubleComplex)OCX[4][i]);
				tmp = ang2 / ang3;
				OCX[10][i] = new FloatComplex(tmp.Real, tmp.Imag);
				ang1 = Y22[i] * (ones[i] + test[i] * (DoubleComplex)OCX[10][i]);
				tmp = a / ang1;
				OCX[4][i] = new FloatComplex(tmp.Real, tmp.Imag);
			}
			DoubleComplexVector testA = new DoubleComplexVector(NPoints);
			DoubleComplexVector testB = new DoubleComplexVector(NPoints);
			for (int i = 0; i < NPoints; i++) {
				a = (DoubleComplex)(sData[T11][i] - OCX[0][i]);
				ang2 = (DoubleComplex)(sData[T22][i] - OCX[6][i]);
				ang1 = ones[i] + a * (DoubleComplex)OCX[1][i] / (DoubleComplex)OCX[2][i];
				ang3 = ones[i] + ang2 * (DoubleComplex)OCX[7][i] / (DoubleComplex)OCX[8][i];
				delta2[i] = (DoubleComplex)(sData[T21][i] * sData[T12][i] * OCX[4][i] * OCX[10][i] / (OCX[9][i] * OCX[3][i]));
				det = ang1 * ang3 - delta2[i];
				num1 = ones[i] + a * (DoubleComplex)(OCX[1][i] - OCX[10][i]) / (DoubleComplex)OCX[2][i];
				num2 = ones[i] + ang2 * (DoubleComplex)(OCX[7][i] - OCX[4][i]) / (DoubleComplex)OCX[8][i];
				// First tracking estimates testA and testB from the updated load matches.
				testA[i] = (DoubleComplex)sData[T21][i] * num2 / (test3[i] * det);
				testB[i] = (DoubleComplex)sData[T12][i] * num1 / (test2[i] * det);
			}
			// Five fixed passes alternate load-match and tracking updates, with no convergence
			// check.
			for (int iter = 0; iter < 5; iter++)
			{
				for (int i = 0; i < NPoints; i++) {
					OCX[3][i] = new FloatComplex(testA[i].Real, testA[i].Imag);
					OCX[9][i] = new FloatComplex(testB[i].Real, testB[i].Imag);
					Y22[i] = (DoubleComplex)(sData[T21][i] * sData[T12][i] / (OCX[9][i] * OCX[3][i]));
					a = Y33[i] - test[i] * Y11[i];
					ang2 = delta[i] - test4[i] * Y11[i];
					ang1 = Y22[i] * (ones[i] + test[i] * (DoubleComplex)OCX[10][i]);
					tmp = a / ang1;
					OCX[4][i] = new FloatComplex(tmp.Real, tmp.Imag);
					ang3 = Y22[i] * (ones[i] + test4[i] * (DoubleComplex)OCX[4][i]);
					tmp = ang2 / ang3;
					OCX[10][i] = new FloatComplex(tmp.Real, tmp.Imag);
					ang1 = Y22[i] * (ones[i] + test[i] * (DoubleComplex)OCX[10][i]);
					tmp = a / ang1;
					OCX[4][i] = new FloatComplex(tmp.Real, tmp.Imag);
					a = (DoubleComplex)(sData[T11][i] - OCX[0][i]);
					ang2 = (DoubleComplex)(sData[T22][i] - OCX[6][i]);
					ang1 = ones[i] + a * (DoubleComplex)OCX[1][i] / (DoubleComplex)OCX[2][i];
					ang3 = ones[i] + ang2 * (DoubleComplex)OCX[7][i] / (DoubleComplex)OCX[8][i];
					delta2[i] = (DoubleComplex)(sData[T21][i] * sData[T12][i] * OCX[4][i] * OCX[10][i] / (OCX[9][i] * OCX[3][i]));
					det = ang1 * ang3 - delta2[i];
					num1 = ones[i] + a * (DoubleComplex)(OCX[1][i] - OCX[10][i]) / (DoubleComplex)OCX[2][i];
					num2 = ones[i] + ang2 * (DoubleComplex)(OCX[7][i] - OCX[4][i]) / (DoubleComplex)OCX[8][i];
					tmp = (DoubleComplex)sData[T21][i] * num2 / (test3[i] * det);
					OCX[3][i] = new FloatComplex(tmp.Real, tmp.Imag);
					tmp = (DoubleComplex)sData[T12][i] * num1 / (test2[i] * det);
					OCX[9][i] = new FloatComplex(tmp.Real, tmp.Imag);

				}
			}
			// Isolation is refreshed only when IncludeIsolation is set.
			if (IncludeIsolation) {
				PerformIsolation();
			}
		}

		/// <summary>
		/// Returns true when del_ph modulo 360 lies in [0, 90] or [270, 360]. C#'s % keeps the
		/// dividend's sign, so negatives get 360 added. For example, −30 → 330 is true, −100 → 260
		/// is false, 45 is true and 180 is false.
		/// </summary>
		private bool checkPosQuad(double del_ph) {
			bool localThru = false;
			if (del_ph < 0.0) {
				if ((del_ph % 360.0 + 360.0) <= 90.0) localThru = true;
				if ((del_ph % 360.0 + 360.0) >= 270.0) localThru = true;
			}
			else {
				if ((del_ph % 360.0) <= 90.0) localThru = true;
				if ((del_ph % 360.0) >= 270.0) localThru = true;
			}
			return localThru;

		}

		/// <summary>
		/// Recomputes load matches and trackings for a 12T calibration in one of three ways. A
		/// complex thru model outside SOLR uses the model's S-parameters. SOLR delegates to
		/// PerformThruCal_SOLR. Otherwise an ideal delay thru of ThruLength is assumed.
		/// </summary>
		protected void Perform_12T_ThruUpdate() {
			DoubleVector zero = new DoubleVector(NPoints, 0.0);

			bool ThruComplexType = GetCalStandardModelComplexThru("T12");
            if(ThruComplexType && calMethod != CalMethod.SOLR)
			{
                // a and y both hold the model's S11, and aa and x its S21. So p = S11² − S21², the
                // determinant of a symmetric reciprocal thru.
                DoubleComplexVector a = (DoubleComplexVector)GetCalStandardModel_S11("T12");
                DoubleComplexVector aa = (DoubleComplexVector)GetCalStandardModel("T12");
                DoubleComplexVector x = (DoubleComplexVector)GetCalStandardModel("T12");
                DoubleComplexVector y = (DoubleComplexVector)GetCalStandardModel_S11("T12");
                DoubleComplexVector z = new DoubleComplexVector(NPoints);
                DoubleComplexVector w = new DoubleComplexVector(NPoints);
                DoubleComplexVector v = new DoubleComplexVector(NPoints);
                DoubleComplexVector u = new DoubleComplexVector(NPoints);
                DoubleComplexVector p = new DoubleComplexVector(NPoints);

                p = a * y - x * aa;

                // Port-2 side first: OCX[10] = w/v with z = T22 − OCX[6]. OCX[9] shares v and must
                // be computed before v is replaced by the port-1 expression.
                z = (DoubleComplexVector)(sData[T22] - OCX[6]);

                w = z * (y * (DoubleComplexVector)OCX[7] - (DoubleComplex)1.0f) + y * (DoubleComplexVector)OCX[8];

                v = z * (p * (DoubleComplexVector)OCX[7] - a) + p * (DoubleComplexVector)OCX[8];
                u = w / v;
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[10][i] = new FloatComplex(u[i].Real, u[i].Imag);
                }

                w = -x * (DoubleComplexVector)sData[T12] * (DoubleComplexVector)OCX[8];
                u = w / v;
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[9][i] = new FloatComplex(u[i].Real, u[i].Imag);
                }

                // Port-1 side: OCX[4] and OCX[3] share the new v.
                z = (DoubleComplexVector)(sData[T11] - OCX[0]);

                w = z * (a * (DoubleComplexVector)OCX[1] - (DoubleComplex)1.0) + a * (DoubleComplexVector)OCX[2];
                v = z * (p * (DoubleComplexVector)OCX[1] - y) + p * (DoubleComplexVector)OCX[2];
                u = w / v;
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[4][i] = new FloatComplex(u[i].Real, u[i].Imag);
                }

                w = -aa * (DoubleComplexVector)sData[T21] * (DoubleComplexVector)OCX[2];
                u = w / v;
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[3][i] = new FloatComplex(u[i].Real, u[i].Imag);
                }
            }
			else if(calMethod==CalMethod.SOLR){
				// SOLR ignores the thru model and solves from the measured thru.
				PerformThruCal_SOLR();
			}
			else{
			
			// Ideal thru: the same load-match and tracking formulas as Perform1P2PThruUpdate,
			// applied to both ports. OCX[10] and OCX[4] are written before the tracking terms that
			// read them.
			DoubleComplexVector expphase = new DoubleComplexVector(NPoints);
			DoubleComplexVector m = new DoubleComplexVector(NPoints);
			DoubleComplexVector m_one = new DoubleComplexVector(NPoints);
			DoubleVector phase = new DoubleVector(NPoints);
			phase = TwoPidC * ThruLength * FreqAdj;
			DoubleComplexVector theda = new DoubleComplexVector(zero, phase);
			theda = NMathFunctions.Exp(theda);
			// phase is doubled for theda2, then negated for theda3, so the order matters.
			phase = 2.0 * phase;
			DoubleComplexVector theda2 = new DoubleComplexVector(zero, phase);
			theda2 = NMathFunctions.Exp(theda2);
			phase = -phase;
			DoubleComplexVector theda3 = new DoubleComplexVector(zero, phase);
			theda3 = NMathFunctions.Exp(theda3);
			m = (DoubleComplexVector)(sData[T22] - OCX[6]);
			m_one = m / ((DoubleComplexVector)OCX[8] + (DoubleComplexVector)OCX[7] * m);
			expphase = theda2 * m_one;
			for (int i = 0; i < NPoints; i++) {
				OCX[10][i] = new FloatComplex(expphase[i].Real, expphase[i].Imag);
			}
			m = (DoubleComplexVector)(sData[T11] - OCX[0]);
			m_one = m / ((DoubleComplexVector)OCX[2] + (DoubleComplexVector)OCX[1] * m);
			expphase = theda2 * m_one;
			for (int i = 0; i < NPoints; i++) {
				OCX[4][i] = new FloatComplex(expphase[i].Real, expphase[i].Imag);
			}
			m = (DoubleComplexVector)(OCX[1] * OCX[4]);
			expphase = theda * (DoubleComplexVector)sData[T21] * ((DoubleComplex)1.0 - m * theda3);
			for (int i = 0; i < NPoints; i++) {
				OCX[3][i] = new FloatComplex(expphase[i].Real, expphase[i].Imag);
			}
			m = (DoubleComplexVector)(OCX[10] * OCX[7]);
			expphase = theda * (DoubleComplexVector)sData[T12] * ((DoubleComplex)1.0 - m * theda3);
			for (int i = 0; i < NPoints; i++) {
				OCX[9][i] = new FloatComplex(expphase[i].Real, expphase[i].Imag);
			}
			}
		}

	}
}
