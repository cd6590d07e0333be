/*
 * Computes one-port error terms (directionality, source match, reflection tracking) for a
 * calibration that measures a load and up to three short-type standards per port, building on
 * CalSOLT. Each init overload sets the point count, fixes the data size to two ports and calls
 * initCommon. initCommon assigns the sixteen slot indices and resets the thru and sliding-load
 * flags. initCommon2 slices the raw data, binds each slot name to its sData vector and builds the
 * standard models under the same names. Perform1PCal uses a closed-form two-short solution once
 * directionality is known, or defers to the per-point 3x3 solve in Perform1PMatrixCal, while
 * Perform1PResponseCal rewrites only reflection tracking; all write into OCX slots 0-2 for port 1
 * and 6-8 for port 2.
 */
using System;
using System.Collections.Generic;
using AC_MiddleTierPublic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    [Serializable]
    class CalSSLT : CalSOLT
    {
        /// <summary>
        /// Holds the last exception caught while solving a point in Perform1PMatrixCal; the loop
        /// carries on instead of rethrowing.
        /// </summary>
        private Exception exx;

        /// <summary>
        /// Slot indices of each port's second and third short-type standards, set in initCommon;
        /// being static, every CalSSLT instance shares them.
        /// </summary>
        protected static int SS1;
        protected static int SS2;
        protected static int SSS1;
        protected static int SSS2;

        #region constructors
        /// <summary>
        /// Leaves this calibration with an empty StandardsKeynames collection, whatever the base
        /// constructor put there.
        /// </summary>
        public CalSSLT(MTEnum.NIVNAModel niVNAModel)
            : base(niVNAModel)
        {
            System.Diagnostics.Trace.WriteLine("SSLT Cal constructor");

            StandardsKeynames.Clear();

        }

        /// <summary>
        /// Stored data and frequencies are dropped before initCommon rebuilds the slot layout for
        /// npts points.
        /// </summary>
        public override void init(int npts, int nPorts)
        {
            NPoints = npts;
            NAppPoints = npts;
            NPorts = 2;// we define these for data length purposes                    
            m_AllData = null;
            m_Freq = null;
            initCommon(npts);
        }
        public override void init(int npts)
        {
            NPoints = npts;
            NAppPoints = npts;
            NPorts = 2;// we define these for data length purposes                    
            m_AllData = null;
            m_Freq = null;
            initCommon(npts);
        }
        /// <summary>
        /// Takes the point count from the channel's post-processing setup and builds the frequency
        /// array that is handed to DataIn as "FREQ".
        /// </summary>
        public override void init(IChannelAccessPoint channelAccessPoint)
        {            
            NPoints = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
            NAppPoints = NPoints;
            NPorts = 2;// we define these for data length purposes                    
            m_AllData = null;
            double[] freq = null;
            ChannelAccessPoint = channelAccessPoint;
            // In CW mode NPoints drops to one at the CW frequency, while NAppPoints keeps the
            // application count set above.
            if (channelAccessPoint.CwMode.IsCwOn)
            {
                NPoints = 1;
                freq = new double[NPoints];
                for (int i = 0; i < NPoints; i++)
                {
                    freq[i] = channelAccessPoint.CwMode.CwFrequency;
                }
            }
            else
            {
                freq = new double[NPoints];
                // A broadband power sweep repeats the frequency at PwrSwpFreqIndex for every
                // point; otherwise point i maps through FrequencyIndexes[i] into FrequencyList.
                if (channelAccessPoint.ActiveSweepType == MTEnum.SweepTypeEnum.BROADBAND_POWER_SWEEP)
                {
                    for (int i = 0; i < NPoints; i++)
                    {
                        freq[i] = channelAccessPoint.FrequencyList[channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex];
                    }
                }
                else
                {
                    for (int i = 0; i < NPoints; i++)
                    {
                        freq[i] = channelAccessPoint.FrequencyList[channelAccessPoint.FrequencyIndexes[i]];
                    }
                }
            }
            m_Freq = null;
            initCommon(NPoints);
            // FREQ goes in only after initCommon has rebuilt the layout.
            DataIn("FREQ", freq);
        }
 
        /// <summary>
        /// Fixes the sixteen slots: L, S, SS and SSS for ports 1 and 2 at 0-7, the thru terms at
        /// 8-11, then X21, X12, A1B1 and A2B2 at 12-15; initCommon2 uses the same names as keys.
        /// </summary>
        protected override void initCommon(int npts)
        {
            NStandards = 16;		// array sizes.  edit for each cal
            L1 = 0;
            L2 = 1;
            S1 = 2;
            S2 = 3;
            SS1 = 4;
            SS2 = 5;
            SSS1 = 6;
            SSS2 = 7;
            T11 = 8;
            T12 = 9;
            T21 = 10;
            T22 = 11;
            X21 = 12;
            X12 = 13;
            A1B1 = 14;			// Placeholders
            A2B2 = 15;			// intuitive keys for each standard
            base.setupData();
            Rotate_init();

            // Every port pair starts with its true-thru flag off.
            myTrueThru.Add(MTEnum.CalPort.PORTS_12, false);
            myTrueThru.Add(MTEnum.CalPort.PORTS_13, false);
            myTrueThru.Add(MTEnum.CalPort.PORTS_14, false);
            myTrueThru.Add(MTEnum.CalPort.PORTS_23, false);
            myTrueThru.Add(MTEnum.CalPort.PORTS_24, false);
            myTrueThru.Add(MTEnum.CalPort.PORTS_34, false);

            //add'l variables for SSLT cal
            setSlidingLoad(MTEnum.CalPort.PORT_1, false);
            // Both ports start without the sliding-load flag.
            setSlidingLoad(MTEnum.CalPort.PORT_2, false);
        }

        protected override void initCommon2(int npts)
        {
            // Takes the first NStandards*npts values, one npts block per slot; the Range end is
            // inclusive, so with npts = 201 this is elements 0 to 3215.
            m_RawCalStand = m_AllData[new Range(0, NStandards * npts - 1)];

            // Setup ordered constants, standards models and Hashtables
            setupStandardsModels();

            // Each key is a slot name from initCommon and maps to that slot's measured vector.
            m_HashTable.Add("L1", sData[L1]);
            m_HashTable.Add("L2", sData[L2]);
            m_HashTable.Add("S1", sData[S1]);
            m_HashTable.Add("S2", sData[S2]);
            m_HashTable.Add("SS1", sData[SS1]);
            m_HashTable.Add("SS2", sData[SS2]);
            m_HashTable.Add("SSS1", sData[SSS1]);
            m_HashTable.Add("SSS2", sData[SSS2]);
            m_HashTable.Add("T11", sData[T11]);
            m_HashTable.Add("T12", sData[T12]);
            m_HashTable.Add("T21", sData[T21]);
            m_HashTable.Add("T22", sData[T22]);
            m_HashTable.Add("X21", sData[X21]);
            m_HashTable.Add("X12", sData[X12]);
            m_HashTable.Add("A1B1", sData[A1B1]);
            m_HashTable.Add("A2B2", sData[A2B2]);
        }

        #endregion

        #region public accessors

        /// <summary>
        /// Splits one packed vector into NPoints-long blocks: blocks 0-11 become m_AllData, 12-15
        /// m_RawS and 16-19 m_CorrS.
        /// </summary>
        public override void init(double[] inFreq, int nPts, double refImp, double tLength, FloatComplexVector allData)
        {
            NPoints = nPts;
            NAppPoints = nPts;
            // this method is used only from the middle tier
            int startIndex = 0;
            int stopIndex = 12;
            // With NPoints = 201, m_AllData takes elements 0-2411, m_RawS 2412-3215 and m_CorrS
            // 3216-4019.
            m_AllData = allData[new Range(startIndex * NPoints, stopIndex * NPoints - 1)];
            startIndex = 12;
            stopIndex = 16;
            m_RawS = allData[new Range(startIndex * NPoints, stopIndex * NPoints - 1)];
            startIndex = 16;
            stopIndex = 20;
            m_CorrS = allData[new Range(startIndex * NPoints, stopIndex * NPoints - 1)];
            // Frequencies are copied into a new list and also passed to DataIn after initCommon.
            m_Freq = new List <double>();
            for (int i =0; i< inFreq.Length; i++)
            {
                m_Freq.Add(inFreq[i]);
            }
            ThruLength = tLength;
            RefImpedance = refImp;
            NPorts = 2;// we define these for data length purposes                    
            initCommon(nPts);
            DataIn("FREQ", inFreq);
        }

        #endregion

        #region cal routines

        /// <summary>
        /// Uses the measured load (LC), shorts S (OD) and SS (LU), and the S and SS models; port 2
        /// switches to its own measurements and to OCX[6..8], otherwise port 1's are used, and
        /// results go straight into those OCX vectors.
        /// </summary>
        protected override void Perform1PCal(int port)
		{
            GetCalStandardModelParam("L" + port.ToString(), "LOADIND");
            bool mCharacterizedLoad = GetCalStandardModelCharacterized("L" + port.ToString());
			FloatComplexVector xx  = new FloatComplexVector(NPoints);
			FloatComplexVector yy  = new FloatComplexVector(NPoints);
			FloatComplexVector zz  = new FloatComplexVector(NPoints);
			FloatComplexVector nn  = new FloatComplexVector(NPoints);			
			// setup the calculations for one port OSL 
			FloatComplexVector LC, LU, OD;
			
			LC = this.sData[L1]; 
			LU = this.sData[SS1]; 
			OD = this.sData[S1]; 		
			
			FloatComplexVector directionality = OCX[0];
			FloatComplexVector sourceMatch = OCX[1];
			FloatComplexVector reflectionTracking = OCX[2];

            if (port == 2)
            {
                LC = this.sData[L2];
                LU = this.sData[SS2];
                OD = this.sData[S2];

                directionality = OCX[6];
                sourceMatch = OCX[7];
                reflectionTracking = OCX[8];
            }

			FloatComplexVector UD  = GetCalStandardModel("S" + port.ToString());
			FloatComplexVector USSLT  = GetCalStandardModel("SS" + port.ToString());										

            // With a sliding load, directionality comes from ComputeEDX_SL, narrowed from double
            // to float at each point.
            if (getSlidingLoad(port))
            {
                DoubleComplexVector metaData = ComputeEDX_SL(port);
                for (int i = 0; i < NPoints; i++)
                {
                    directionality[i] = new FloatComplex(metaData[i].Real, metaData[i].Imag);
                }
            }
            else // Fixed Load
            {
                // When testLoadParamsZero reports false, the load is characterized or the method
                // is RESPONSE, the three-standard matrix solve is used instead and this method
                // returns.
                bool testIfLoadHasNoImplementedSlidingParameters = testLoadParamsZero(port);
                if (testIfLoadHasNoImplementedSlidingParameters == false || mCharacterizedLoad || calMethod == MTEnum.CalMethod.RESPONSE)
                {
                    Perform1PMatrixCal(port);
                    return;
                }
                else
                {
                    // Otherwise the measured fixed load is taken as directionality, treating the
                    // load as a perfect match.
                    for (int i = 0; i < NPoints; i++)
					{							
                        directionality[i] = new FloatComplex(LC[i].Real, LC[i].Imag);
					}         
                }
            }

            // With ED known, each short obeys M - ED = ER*G/(1 - ES*G); eliminating ER gives ES =
            // (G_S*(LU-ED) - G_SS*(OD-ED)) / (G_SS*G_S*(LU-OD)), then ER = (LU-ED)*(1 -
            // G_SS*ES)/G_SS. Example: ED=0, ES=0.1, ER=1, G_SS=-1, G_S=1 give LU=-0.909 and
            // OD=1.111, so yy=2.020, xx=0.1 and ER=1.0.
            zz = USSLT * (OD - directionality);
			nn = UD * (LU - directionality);
			yy = USSLT * UD * (LU - OD);

			for (int i = 0; i < NPoints; i++)
			{
                // float.Epsilon is the smallest positive float, so only a denominator of
                // essentially zero, such as equal readings of both shorts, takes the fallback
                // ES=0, ER=1, ED=0.
                if (NMathFunctions.Abs(yy[i]) > float.Epsilon)
				{
					xx[i] = (nn[i] - zz[i]) / yy[i];
					sourceMatch[i] = xx[i];
					nn[i] = 1f - USSLT[i] * sourceMatch[i];
					zz[i] = (LU[i] - directionality[i]) * nn[i];
					reflectionTracking[i] = zz[i] / USSLT[i];
				}
				else
				{
					sourceMatch[i] = (FloatComplex) 0f;
					reflectionTracking[i] = (FloatComplex) 1f;
                    directionality[i] = (FloatComplex) 0f;
				}
			}		
		}

		/// <summary>
		/// Rewrites only reflection tracking, reading the directionality already in OCX: of the S,
		/// SS and SSS measurements, the one whose summed magnitude over all points is largest is
		/// used with its own model, ER = (M - ED)/G. Example: sums 50, 80 and 30 give conStatus 1,
		/// so SS is used.
		/// </summary>
		protected override void Perform1PResponseCal(int port)
		{
            FloatComplexVector LC;

            FloatComplexVector LU = this.sData[SS1];
            FloatComplexVector LU3 = this.sData[SSS1];
            // LC holds the S short measurement here, not the load.
            LC = this.sData[S1];

			FloatComplexVector directionality = OCX[0];
			FloatComplexVector reflectionTracking = OCX[2];

            if (port == 2)
			{
                LU = this.sData[SS2];
                LC = this.sData[S2];
                LU3 = this.sData[SSS2];

                directionality = OCX[6];
                reflectionTracking = OCX[8];
			}
			
			DoubleVector conVals = new DoubleVector(3);
			conVals[0] = (double)NMathFunctions.Sum(NMathFunctions.Abs(LC));
			conVals[1] = (double)NMathFunctions.Sum(NMathFunctions.Abs(LU));
			conVals[2] = (double)NMathFunctions.Sum(NMathFunctions.Abs(LU3));
			int conStatus = NMathFunctions.MaxIndex(conVals);

			// ok the issue here is that we dont want to re-implement EDX, EXX, ETX for the LOAD and the SHORT cals because these 
			// were computed in the 1 port cal carefully. so we just set these once and avoid touching them at all during a response
			// port cal!
            FloatComplexVector UD = GetCalStandardModel("S" + port.ToString());
			if (conStatus ==1)
				UD = GetCalStandardModel("SS" + port.ToString());
			else if (conStatus ==2)
				UD = GetCalStandardModel("SSS"+ port.ToString());
			for (int i =0 ; i < NPoints; i++)
			{
				if (conStatus == 0)
					reflectionTracking[i] = (LC[i] - directionality[i]) / UD[i];
				else if(conStatus == 1)
					reflectionTracking[i] = (LU[i] - directionality[i]) / UD[i];
				else if(conStatus == 2)
					reflectionTracking[i] = (LU3[i] - directionality[i]) / UD[i];
            }
		}

		/// <summary>
		/// Solves all three terms per point from three standards: load, SS and S, or SSS, SS and S
		/// in RESPONSE mode. Rearranging M = ED + ER*G/(1 - ES*G) gives M = ED + ES*(M*G) -
		/// G*(ED*ES - ER), linear in ED, ES and ED*ES - ER; each matrix row is this equation for
		/// one standard.
		/// </summary>
		public override void Perform1PMatrixCal(int port)
		{ 
			FloatComplexVector LU, OD;

            FloatComplexVector LU3 = this.sData[SSS1];
            // Outside RESPONSE mode the third standard is the load, for both the measurement and
            // the model below.
            if (calMethod != MTEnum.CalMethod.RESPONSE)
				LU3 = this.sData[L1];
            LU = this.sData[SS1];
            OD = this.sData[S1];

            FloatComplexVector directionality = OCX[0];
            FloatComplexVector sourceMatch = OCX[1];
            FloatComplexVector reflectionTracking = OCX[2];

            if (port == 2)
            {
                LU3 = this.sData[SSS2];
                if (calMethod != MTEnum.CalMethod.RESPONSE)
                    LU3 = sData[L2];
                LU = this.sData[SS2];
                OD = this.sData[S2];

                directionality = OCX[6];
                sourceMatch = OCX[7];
                reflectionTracking = OCX[8];
            }
			
			FloatComplexVector UD = GetCalStandardModel("S" + port.ToString());
			FloatComplexVector USSLT = GetCalStandardModel("SS" + port.ToString());
			FloatComplexVector USSLT3;
			if (calMethod == MTEnum.CalMethod.RESPONSE)
				USSLT3 = GetCalStandardModel("SSS"+ port.ToString());
			else
				USSLT3 = GetCalStandardModel("L"+ port.ToString());

			FloatComplexVector row = new FloatComplexVector(3);
			FloatComplexVector solu = new FloatComplexVector(3);

			FloatComplexMatrix mtrx = new FloatComplexMatrix(3, 3);
			
			for (int i = 0; i < NPoints; i++)
			{
				row[0] = LU3[i];
				row[1] = LU[i];
				row[2] = OD[i];

				mtrx[0, 0] = (FloatComplex) 1.0f;
				mtrx[1, 0] = (FloatComplex) 1.0f; 
				mtrx[2, 0] = (FloatComplex) 1.0f;
				mtrx[0, 1] = LU3[i] * USSLT3[i];
				mtrx[1, 1] = LU[i] * USSLT[i];
				mtrx[2, 1] = OD[i] * UD[i];
				mtrx[0, 2] = -USSLT3[i];
				mtrx[1, 2] = -USSLT[i];
				mtrx[2, 2] = -UD[i];

                try
                {
                    FloatComplexLUFact fact = new FloatComplexLUFact(mtrx);
                    
                    solu = fact.Solve(row);

                    directionality[i] = solu[0];
                    sourceMatch[i] = solu[1];
                    // The third unknown is ED*ES - ER, so ER is recovered as ES*ED minus it.
                    reflectionTracking[i] = sourceMatch[i] * directionality[i] - solu[2];
                }
                catch (Exception ex)
                {
                    // If factoring or solving throws, directionality falls back to the third
                    // standard's raw reading, while source match and reflection tracking keep what
                    // those vectors already held at that point.
                    directionality[i] = LU3[i];
                    exx = ex;
                }
            }
		}

        /// <summary>
        /// With NPorts = 2 the array holds twelve models: per port a fixed load and three Short
        /// models under L, S, SS and SSS plus the port number, then four Thru models T11 to T22.
        /// The cal routines request these same names through GetCalStandardModel; no models are
        /// made for the X21, X12, A1B1 or A2B2 slots.
        /// </summary>
        protected override void setupStandardsModels()
        {
            CalDeviceFactory factoryCalDevice = new CalDeviceFactory();
            this.m_calStandardModel = new CalStandardModel[4 + NPorts * 4];
            int j = 0;
            for (int i = 1; i <= NPorts; i++)
            {
                m_calStandardModel[j] = factoryCalDevice.orderCalDevice(CalStandard.Load_Fixed, this.NPoints);
                this.ModelHashTable.Add("L" + i.ToString(), m_calStandardModel[j]);
                j++;// gets ready to position in the next place within calStandardModel
                m_calStandardModel[j] = factoryCalDevice.orderCalDevice(CalStandard.Short, this.NPoints);
                this.ModelHashTable.Add("S" + i.ToString(), m_calStandardModel[j]);
                j++;
                m_calStandardModel[j] = factoryCalDevice.orderCalDevice(CalStandard.Short, this.NPoints);
                this.ModelHashTable.Add("SS" + i.ToString(), m_calStandardModel[j]);
                j++;
                m_calStandardModel[j] = factoryCalDevice.orderCalDevice(CalStandard.Short, this.NPoints);
                this.ModelHashTable.Add("SSS" + i.ToString(), m_calStandardModel[j]);
                j++;
            }
            m_calStandardModel[j] = factoryCalDevice.orderCalDevice(CalStandard.Thru, this.NPoints);
            this.ModelHashTable.Add("T11", m_calStandardModel[j]);
            j++;
            m_calStandardModel[j] = factoryCalDevice.orderCalDevice(CalStandard.Thru, this.NPoints);
            this.ModelHashTable.Add("T12", m_calStandardModel[j]);
            j++;
            m_calStandardModel[j] = factoryCalDevice.orderCalDevice(CalStandard.Thru, this.NPoints);
            this.ModelHashTable.Add("T21", m_calStandardModel[j]);
            j++;
            m_calStandardModel[j] = factoryCalDevice.orderCalDevice(CalStandard.Thru, this.NPoints);
            this.ModelHashTable.Add("T22", m_calStandardModel[j]);
            j++;			// index will not be used from here on out
        }
        #endregion

        #region nonItFfunctions

        /// <summary>
        /// Reads and writes m_errorModel directly, with no checks.
        /// </summary>
        public override MTEnum.CalType ErrorModel
        {
            get { return m_errorModel; }
            set { m_errorModel = value; }
        }
        #endregion
    }
}
