/*
 * Turns raw multiport S-parameter measurements into corrected ones using stored error
 * coefficients, and sets up the storage those corrections read and write. setupData_2 allocates
 * flat blocks for the standards, raw and corrected data, cuts them into per-parameter slices,
 * registers the slices under string keys and passes the frequency vector to each standard model.
 * Each correction, for two, three or four ports, works per point: m_freqMap turns an application
 * point index into a column of OCX coefficients. Raw terms are normalized into a values, b values
 * are built from those, and corrected terms come out as ratios of determinants. The three-port
 * paths pass a and b through instance fields that calculate_determinant3x3 reads, so those fields
 * must be set before it is called.
 */
using System;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
	public partial class BaseCal
	{

		#region Cal Methods

		/// <summary>
		/// Creates pointers to input data, space for output data, and correction terms used during calibration.
		/// </summary>
		/// <remarks>
		/// IVI requires that pointers be passed instead of copies of data. Unfortunately .NET doesn't handle the kind of 
		/// pointers we really need, so we copy anyway. However, we use pointers to the calculated data matrix in the cal correction coefficients,
		/// so the largest data sets won't need to be copied. In the future, if there is a more elegant way of achieving the 
		/// goals of the C implementation, we can change that.
		/// </remarks>
		public virtual void setupData_2()
		{
			// The whole setup runs only while m_AllData is still null, so a second call does
			// nothing; re-running it requires clearing m_AllData first.
			if( m_AllData == null )
			{
				// Seems the error terms and the standards are all 32 bits. So this probably isn't as much of a savings, space-wise, as it might appear.
				int nstandards = NStandards;
				// Standards data is one block of NStandards * NPoints values, and the raw and
				// corrected blocks each hold NPorts * NPorts blocks of NPoints, laid out one
				// parameter after another.
				setupSpace(out m_AllData, nstandards * NPoints);
				setupSpace(out m_CorrS, NPorts * NPorts * NPoints);
				setupSpace(out m_RawS, NPorts * NPorts * NPoints);

				// sData gets one slice per standard, so it must be sized before the loop below
				// fills it.
				setupPointers(out sData, nstandards);

				for (int i = 0; i < nstandards; i++)
				{
					// The Range end is inclusive, hence the -1; with NPoints = 201, standard 2
					// covers elements 402 to 602 of m_AllData.
					sData[i] = m_AllData[new Range(i * NPoints, (i + 1) * NPoints - 1)];
				}

				// Sets up Scorr, Scorr11-Scorr44 matrices
				initCommon2(NPoints);
									
				// Experimenting with pointers this way instead of copying...
				int nports2 = NPorts * NPorts, ii = 0;
				// SPr and SPc each get one slice per port pair, NPorts * NPorts in all, so four
				// for two ports and sixteen for four ports.
				setupPointers(out SPr, nports2);
				setupPointers(out SPc, nports2);
				for (int i = 0; i < nports2; i++)
				{
					// ii is zero, so slice i is simply the i-th NPoints-long block, and raw and
					// corrected slices use the same offsets for the same parameter.
					SPr[i] = m_RawS[new Range((ii+i) * NPoints, (ii+i+1) * NPoints -1)];
					SPc[i] = m_CorrS[new Range((ii+i) * NPoints, (ii+i+1) * NPoints -1)];
				}				
				
				// The first four slices, in row order 11, 12, 21, 22, are always registered under
				// C (corrected) and R (raw) keys.
				m_HashTable.Add("S11C", SPc[0]);
				m_HashTable.Add("S12C", SPc[1]);
				m_HashTable.Add("S21C", SPc[2]);
				m_HashTable.Add("S22C", SPc[3]);

				m_HashTable.Add("S11R", SPr[0]);
				m_HashTable.Add("S12R", SPr[1]);
				m_HashTable.Add("S21R", SPr[2]);
				m_HashTable.Add("S22R", SPr[3]);

				// Only when m_MaxTerms reaches ED4 are the third-port entries registered, using
				// slices 4 through 8.
				if (m_MaxTerms >= ED4)
				{
					m_HashTable.Add("S13C", SPc[4]);
					m_HashTable.Add("S23C", SPc[5]);
					m_HashTable.Add("S31C", SPc[6]);
					m_HashTable.Add("S32C", SPc[7]);
					m_HashTable.Add("S33C", SPc[8]);
					m_HashTable.Add("S13R", SPr[4]);
					m_HashTable.Add("S23R", SPr[5]);
					m_HashTable.Add("S31R", SPr[6]);
					m_HashTable.Add("S32R", SPr[7]);
					m_HashTable.Add("S33R", SPr[8]);
				}
					
				// Fourth-port keys are added only when m_MaxTerms is exactly 40; their indices mix
				// literal numbers with named constants, and each one must stay below NPorts *
				// NPorts.
				if (m_MaxTerms == 40)
				{
					m_HashTable.Add("S14C", SPc[9]);
					m_HashTable.Add("S24C", SPc[EP1L]);
					m_HashTable.Add("S34C", SPc[EX12]);
					m_HashTable.Add("S41C", SPc[ED3]); 
					m_HashTable.Add("S42C", SPc[ET31]);
					m_HashTable.Add("S43C", SPc[ET32]);
					m_HashTable.Add("S44C", SPc[15]);

					m_HashTable.Add("S14R", SPr[9]);
					m_HashTable.Add("S24R", SPr[EP1L]);
					m_HashTable.Add("S34R", SPr[EX12]);
					m_HashTable.Add("S41R", SPr[ED3]);
					m_HashTable.Add("S42R", SPr[ET31]);
					m_HashTable.Add("S43R", SPr[ET32]);
					m_HashTable.Add("S44R", SPr[15]);
				}

				// Sliding-load storage is set up only for the three calibration methods that
				// include a sliding load.
				if ((calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.SOLT_Sliding)
					|| (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.CQ_1PortWithSliding)
					|| (calMethod == AC_MiddleTierPublic.MTEnum.CalMethod.CQ_2P2PWithSliding))
				{

					// A two-port setup uses setupSlidingLoad; every other port count falls through
					// to setupSlidingLoad4.
					if (NPorts == 2)
					{
						setupSlidingLoad();  
					}
					else
					{
						setupSlidingLoad4(); 
					}
				}
				// Every standard model receives the same frequency vector under the "FREQ" key.
				foreach (CalStandardModel m in m_calStandardModel)
				{
					m.DataIn("FREQ", m_Freq);
				}

			}

		}

		/// <summary>
		/// Corrects all NAppPoints application points for two ports and writes S11c to S22c. The
		/// IncludeIsolation test sits outside the loop, so one branch serves the whole sweep.
		/// </summary>
		private void rf_12_term_correction()
		{
			FloatComplex a,b,ig,j,k,m,n,w,x,y,aa,ag,ah;
			
			int thepoint=0;
			if (IncludeIsolation)
			{
				for (int i=0; i<NAppPoints; i++)
				{
					// i indexes the raw and corrected arrays, while thepoint indexes the
					// coefficient columns in OCX, so the two may differ when the application grid
					// is a subset of the calibration grid.
					thepoint = m_freqMap[i];
					// Reflection terms subtract one coefficient and divide by another; for
					// example, S11r = 0.6 with OCX[0] = 0.1 and OCX[2] = 0.5 gives a = 1.0.
					a	= (S11r[i] - OCX[0][thepoint])/OCX[2][thepoint];
					// With isolation on, transmission terms also have an offset removed before
					// scaling.
					b	= (S12r[i] - OCX[EX12][thepoint])/OCX[9][thepoint];
					ig	= (S21r[i] - OCX[5][thepoint])/OCX[3][thepoint];
					j	= (S22r[i] - OCX[6][thepoint])/OCX[8][thepoint];
					
					// k and w are 1 plus a reflection term times a coefficient, while m and n
					// scale the transmission terms; together they form the 2x2 matrix whose
					// determinant x is the common denominator.
					k	= (a * OCX[1][thepoint] + 1);
					m	= OCX[EP1L][thepoint] * b;
					n	= OCX[4][thepoint] * ig;
					w	= (j * OCX[7][thepoint] + 1);

					// x must be non-zero at every point, because all four outputs are divided by
					// it.
					x = calculate_determinant2x2(k, m, n, w);
						
					// Each numerator is the determinant of the k, m, n, w matrix with one row
					// replaced by a normalized row (a, b) or (ig, j).
					y = calculate_determinant2x2(a, b, n, w);
					aa = calculate_determinant2x2(k, m, a, b);
					ag = calculate_determinant2x2(ig, j, n, w);
					ah = calculate_determinant2x2(k, m, ig, j);
					
					S11c[i] = y/x;
					S12c[i] = aa/x;
					S21c[i] = ag/x;
					S22c[i] = ah/x;
				}
			}
			else
			{
				for (int i=0; i<NAppPoints; i++)
				{
					thepoint = m_freqMap[i];
					a	= (S11r[i] - OCX[0][thepoint])/OCX[2][thepoint];
					// Without isolation, transmission terms are only scaled: S12r = 0.5 with
					// OCX[9] = 0.25 gives b = 2.
					b	= S12r[i]/OCX[9][thepoint];
					ig	= S21r[i]/OCX[3][thepoint];
					j	= (S22r[i] - OCX[6][thepoint])/OCX[8][thepoint];
					
					k	= a * OCX[1][thepoint] + 1;
					m	= OCX[EP1L][thepoint] * b;
					n	= OCX[4][thepoint] * ig;
					w	= (j * OCX[7][thepoint] + 1);
					
					x = calculate_determinant2x2(k, m, n, w);
						
					y = calculate_determinant2x2(a, b, n, w);
					aa = calculate_determinant2x2(k, m, a, b);
					ag = calculate_determinant2x2(ig, j, n, w);
					ah = calculate_determinant2x2(k, m, ig, j);
					
					S11c[i] = y/x;
					S12c[i] = aa/x;
					S21c[i] = ag/x;
					S22c[i] = ah/x;
				}
			}
		

		}
		
		/// <summary>
		/// Does the same work as the all-points overload, but only for the single application point
		/// index.
		/// </summary>
		private void rf_12_term_correction(int index)
		{
			FloatComplex a,b,ig,j,k,m,n,w,x,y,aa,ag,ah;
			
			// index must be a valid position in both m_freqMap and the raw arrays.
			int thepoint = m_freqMap[index];
			if (IncludeIsolation)
			{	
				a	= (S11r[index] - OCX[0][thepoint])/OCX[2][thepoint];
				b	= (S12r[index] - OCX[EX12][thepoint])/OCX[9][thepoint];
				ig	= (S21r[index] - OCX[5][thepoint])/OCX[3][thepoint];
				j	= (S22r[index] - OCX[6][thepoint])/OCX[8][thepoint];
				
				k	= (a * OCX[1][thepoint] + 1);
				m	= OCX[EP1L][thepoint] * b;
				n	= OCX[4][thepoint] * ig;
				w	= (j * OCX[7][thepoint] + 1);

				x = calculate_determinant2x2(k, m, n, w);
					
				y = calculate_determinant2x2(a, b, n, w);
				aa = calculate_determinant2x2(k, m, a, b);
				ag = calculate_determinant2x2(ig, j, n, w);
				ah = calculate_determinant2x2(k, m, ig, j);
				
				S11c[index] = y/x;
				S12c[index] = aa/x;
				S21c[index] = ag/x;
				S22c[index] = ah/x;
			}
			else
			{
				a	= (S11r[index] - OCX[0][thepoint])/OCX[2][thepoint];
				b	= S12r[index]/OCX[9][thepoint];
				ig	= S21r[index]/OCX[3][thepoint];
				j	= (S22r[index] - OCX[6][thepoint])/OCX[8][thepoint];
				
				k	= a * OCX[1][thepoint] + 1;
				m	= OCX[EP1L][thepoint] * b;
				n	= OCX[4][thepoint] * ig;
				w	= (j * OCX[7][thepoint] + 1);
				
				x = calculate_determinant2x2(k, m, n, w);
					
				y = calculate_determinant2x2(a, b, n, w);
				aa = calculate_determinant2x2(k, m, a, b);
				ag = calculate_determinant2x2(ig, j, n, w);
				ah = calculate_determinant2x2(k, m, ig, j);
				
				S11c[index] = y/x;
				S12c[index] = aa/x;
				S21c[index] = ag/x;
				S22c[index] = ah/x;
			}
		

		}
		
		/// <summary>
		/// Corrects points srtindex through srtindex + npoints - 1; npoints of zero does nothing.
		/// Unlike the other overloads, this one tests IncludeIsolation inside the loop, once per
		/// point.
		/// </summary>
		private void rf_12_term_correction(int srtindex, int npoints)
		{
			FloatComplex a,b,ig,j,k,m,n,w,x,y,aa,ag,ah;
			int thepoint=0;
			int endpoint = srtindex + npoints;
			for (int i=srtindex; i<endpoint; i++)
			{	
				thepoint = m_freqMap[i];
				if (IncludeIsolation)
				{
					a	= (S11r[i] - OCX[0][thepoint])/OCX[2][thepoint];
					b	= (S12r[i] - OCX[EX12][thepoint])/OCX[9][thepoint];
					ig	= (S21r[i] - OCX[5][thepoint])/OCX[3][thepoint];
					j	= (S22r[i] - OCX[6][thepoint])/OCX[8][thepoint];
					
					k	= a * OCX[1][thepoint] + 1;
					m	= OCX[EP1L][thepoint] * b;
					n	= OCX[4][thepoint] * ig;
					w	= j * OCX[7][thepoint] + 1;

					x = calculate_determinant2x2(k, m, n, w);
						
					y = calculate_determinant2x2(a, b, n, w);
					aa = calculate_determinant2x2(k, m, a, b);
					ag = calculate_determinant2x2(ig, j, n, w);
					ah = calculate_determinant2x2(k, m, ig, j);
					
					S11c[i] = y/x;
					S12c[i] = aa/x;
					S21c[i] = ag/x;
					S22c[i] = ah/x;
				}
				else
				{
					a	= (S11r[i] - OCX[0][thepoint])/OCX[2][thepoint];
					b	= S12r[i]/OCX[9][thepoint];
					ig	= S21r[i]/OCX[3][thepoint];
					j	= (S22r[i] - OCX[6][thepoint])/OCX[8][thepoint];
					
					k	= a * OCX[1][thepoint] + 1;
					m	= OCX[EP1L][thepoint] * b;
					n	= OCX[4][thepoint] * ig;
					w	= (j * OCX[7][thepoint] + 1);
					
					x = calculate_determinant2x2(k, m, n, w);
						
					y = calculate_determinant2x2(a, b, n, w);
					aa = calculate_determinant2x2(k, m, a, b);
					ag = calculate_determinant2x2(ig, j, n, w);
					ah = calculate_determinant2x2(k, m, ig, j);
					
					S11c[i] = y/x;
					S12c[i] = aa/x;
					S21c[i] = ag/x;
					S22c[i] = ah/x;
				}
			}
		}

		/// <summary>
		/// Runs the range overload below over all points; in this class that overload is empty, so
		/// this has an effect only through an override.
		/// </summary>
		private void rf_12_term_correction_q()
		{
			int startipoint = 0;
			int npoints     = NAppPoints;
			rf_12_term_correction_q(startipoint,npoints);
		}
		
		/// <summary>
		/// Single-point form: a range of one starting at index.
		/// </summary>
		private void rf_12_term_correction_q(int index)
		{
			int startipoint = index;
			int npoints     = 1;
			rf_12_term_correction_q(startipoint,npoints);
		}

		/// <summary>
		/// Empty here; the all-points and single-point wrappers both funnel into this override
		/// point.
		/// </summary>
		protected virtual void rf_12_term_correction_q(int srtindex, int npoints)
		{
		}

		/// <summary>
		/// Three-port correction over every application point, delegating to the range overload.
		/// </summary>
		private void rf_24_term_correction_q()
		{
			int startipoint = 0;
			int npoints     = NAppPoints;
			rf_24_term_correction_q(startipoint,npoints);
		}
		private void rf_24_term_correction_q(int index)
		{
			int startipoint = index;
			int npoints     = 1;
			rf_24_term_correction_q(startipoint,npoints);
		}
		/// <summary>
		/// Three-port correction using port-letter coefficient indices (a, b, c) in place of
		/// numbered ones. It writes Saac to Sccc and leaves the a, b and d fields holding the last
		/// point processed.
		/// </summary>
		protected void rf_24_term_correction_q(int srtindex, int npoints)
		{
			int ifar=0;
			int endpoint = srtindex + npoints;
			for (int i = srtindex; i < endpoint; i++)
			{
				ifar = m_freqMap[i];
				if (IncludeIsolation)
				{
					// Diagonal terms subtract an EDx coefficient, off-diagonal terms subtract an
					// EXxy coefficient, and each is divided by its ETxy coefficient.
					a11	= (Saar[i] - OCX[EDa][ifar])/OCX[ETaa][ifar];
					a12	= (Sabr[i] - OCX[EXab][ifar])/OCX[ETab][ifar];
					a13	= (Sacr[i] - OCX[EXac][ifar])/OCX[ETac][ifar];
					a21	= (Sbar[i] - OCX[EXba][ifar])/OCX[ETba][ifar];
					a22	= (Sbbr[i] - OCX[EDb][ifar])/OCX[ETbb][ifar];
					a23	= (Sbcr[i] - OCX[EXbc][ifar])/OCX[ETbc][ifar];
					a31	= (Scar[i] - OCX[EXca][ifar])/OCX[ETca][ifar];
					a32	= (Scbr[i] - OCX[EXcb][ifar])/OCX[ETcb][ifar];
					a33	= (Sccr[i] - OCX[EDc][ifar])/OCX[ETcc][ifar];					
				}
				else
				{
					a11	= (Saar[i] - OCX[EDa][ifar])/OCX[ETaa][ifar];
					// Without isolation, off-diagonal terms skip the subtraction and are only
					// divided.
					a12	= Sabr[i]/OCX[ETab][ifar];
					a13	= Sacr[i]/OCX[ETac][ifar];
					a21	= Sbar[i]/OCX[ETba][ifar];
					a22	= (Sbbr[i] - OCX[EDb][ifar])/OCX[ETbb][ifar];
					a23	= Sbcr[i]/OCX[ETbc][ifar];
					a31	= Scar[i]/OCX[ETca][ifar];
					a32	= Scbr[i]/OCX[ETcb][ifar];
					a33	= (Sccr[i] - OCX[EDc][ifar])/OCX[ETcc][ifar];
				}
				// Each b row is its a row scaled by that port's EPxL coefficient, except on the
				// diagonal, where EPxS is used and 1 is added. These fields are what
				// calculate_determinant3x3 reads.
				b11	= a11 * OCX[EPaS][ifar] + 1;
				b12	= OCX[EPaL][ifar] * a12;
				b13	= OCX[EPaL][ifar] * a13;
				b21	= OCX[EPbL][ifar] * a21;
				b22	= a22 * OCX[EPbS][ifar] + 1;
				b23	= OCX[EPbL][ifar] * a23;
				b31	= OCX[EPcL][ifar] * a31;
				b32	= OCX[EPcL][ifar] * a32;
				b33	= a33 * OCX[EPcS][ifar] + 1;

				// d is the determinant of the full b matrix and divides all nine results, so the b
				// fields must be set first.
				d = calculate_determinant3x3(0);
				d11 = calculate_determinant3x3(EX12);
				d12 = calculate_determinant3x3(ED3);
				d13 = calculate_determinant3x3(ET31);
				d21 = calculate_determinant3x3(EX32);
				d22 = calculate_determinant3x3(EX13);
				d23 = calculate_determinant3x3(EX23);
				d31 = calculate_determinant3x3(ET44);
				d32 = calculate_determinant3x3(EP4L);
				d33 = calculate_determinant3x3(EP4S);

				// Each corrected term is one determinant ratio, written at the same index i as its
				// raw term.
				Saac[i] = d11/d;
				Sabc[i] = d12/d;
				Sacc[i] = d13/d;
				Sbac[i] = d21/d;
				Sbbc[i] = d22/d;
				Sbcc[i] = d23/d;
				Scac[i] = d31/d;
				Scbc[i] = d32/d;
				Sccc[i] = d33/d;
				
			}

		}
		
		/// <summary>
		/// 1P2P correction over all application points for the given cal type; the range overload
		/// is empty in this class.
		/// </summary>
		private void rf_1P2P_correction_q(AC_MiddleTierPublic.MTEnum.CalType myModel)
		{
			int startipoint = 0;
			int npoints     = NAppPoints;
			rf_1P2P_correction_q(myModel,startipoint,npoints);
		}
		
		private void rf_1P2P_correction_q(AC_MiddleTierPublic.MTEnum.CalType myModel, int index)
		{
			int startipoint = index;
			int npoints     = 1;
			rf_1P2P_correction_q(myModel,startipoint,npoints);
		}

		/// <summary>
		/// Empty in this class; myModelint is passed through so an override can pick its behaviour
		/// from the cal type.
		/// </summary>
		protected virtual void rf_1P2P_correction_q(AC_MiddleTierPublic.MTEnum.CalType myModelint, int srtindex, int npoints)
		{

		}
				
		/// <summary>
		/// Three-port correction over every application point using numbered coefficient indices,
		/// delegating to the range overload.
		/// </summary>
		private void rf_24_term_correction()
		{
			int startipoint = 0;
			int npoints     = NAppPoints;
			rf_24_term_correction(startipoint,npoints);
		}

		private void rf_24_term_correction(int index)
		{
			int startipoint = index;
			int npoints     = 1;
			rf_24_term_correction(startipoint,npoints);
		}

		/// <summary>
		/// Three-port correction for S11r to S33r that writes S11c to S33c. It follows the same a,
		/// b and determinant steps as rf_24_term_correction_q, but indexes OCX with numeric and
		/// named constants.
		/// </summary>
		private void rf_24_term_correction(int srtindex, int npoints)
		{
			int ifar=0;
			int endpoint = srtindex + npoints;
			for (int i = srtindex; i < endpoint; i++)
			{
				ifar = m_freqMap[i];
				if (IncludeIsolation)
				{
					// Ports 1 and 2 reuse the two-port coefficient positions, and port 3 terms use
					// the named EX, ET and ED3 entries.
					a11	= (S11r[i] - OCX[0][ifar])/OCX[2][ifar];
					a12	= (S12r[i] - OCX[EX12][ifar])/OCX[9][ifar];
					a13	= (S13r[i] - OCX[EX13][ifar])/OCX[15][ifar];
					a21	= (S21r[i] - OCX[5][ifar])/OCX[3][ifar];
					a22	= (S22r[i] - OCX[6][ifar])/OCX[8][ifar];
					a23	= (S23r[i] - OCX[EX23][ifar])/OCX[ET23][ifar];
					a31	= (S31r[i] - OCX[EX31][ifar])/OCX[ET31][ifar];
					a32	= (S32r[i] - OCX[EX32][ifar])/OCX[ET32][ifar];
					a33	= (S33r[i] - OCX[ED3][ifar])/OCX[17][ifar];					
				}
				else
				{
					a11	= (S11r[i] - OCX[0][ifar])/OCX[2][ifar];
					a12	= S12r[i]/OCX[9][ifar];
					a13	= S13r[i]/OCX[15][ifar];
					a21	= S21r[i]/OCX[3][ifar];
					a22	= (S22r[i] - OCX[6][ifar])/OCX[8][ifar];
					a23	= S23r[i]/OCX[ET23][ifar];
					a31	= S31r[i]/OCX[ET31][ifar];
					a32	= S32r[i]/OCX[ET32][ifar];
					a33	= (S33r[i] - OCX[ED3][ifar])/OCX[17][ifar];
				}
				// Port 3 rows are scaled by EP3L, with EP3S on the diagonal; the port 1 and 2 rows
				// use the same coefficients as the 12-term path.
				b11	= a11 * (OCX[1][ifar]) + 1;
				b12	= OCX[EP1L][ifar] * a12;
				b13	= OCX[EP1L][ifar] * a13;
				b21	= OCX[4][ifar] * a21;
				b22	= a22 * OCX[7][ifar] + 1;
				b23	= OCX[4][ifar] * a23;
				b31	= OCX[EP3L][ifar] * a31;
				b32	= OCX[EP3L][ifar] * a32;
				b33	= a33 * OCX[EP3S][ifar]+ 1;
				
				// Shared fields carry a and b into calculate_determinant3x3, so those assignments
				// must come before these calls.
				d = calculate_determinant3x3(0);
				d11 = calculate_determinant3x3(EX12);
				d12 = calculate_determinant3x3(ED3);
				d13 = calculate_determinant3x3(ET31);
				d21 = calculate_determinant3x3(EX32);
				d22 = calculate_determinant3x3(EX13);
				d23 = calculate_determinant3x3(EX23);
				d31 = calculate_determinant3x3(ET44);
				d32 = calculate_determinant3x3(EP4L);
				d33 = calculate_determinant3x3(EP4S);
			
				S11c[i] = d11/d;
				S12c[i] = d12/d;
				S13c[i] = d13/d;
				S21c[i] = d21/d;
				S22c[i] = d22/d;
				S23c[i] = d23/d;
				S31c[i] = d31/d;
				S32c[i] = d32/d;
				S33c[i] = d33/d;
			}
			
		}

		/// <summary>
		/// Four-port correction over every application point, delegating to the range overload.
		/// </summary>
		private void rf_40_term_correction()
		{
			int startipoint = 0;
			int npoints     = NAppPoints;
			rf_40_term_correction(startipoint,npoints);
		}

		private void rf_40_term_correction(int index)
		{
			int startipoint = index;
			int npoints     = 1;
			rf_40_term_correction(startipoint,npoints);
		}

		/// <summary>
		/// Four-port correction for S11r to S44r that writes S11c to S44c, following the three-port
		/// pattern but with 4x4 determinants.
		/// </summary>
		private void rf_40_term_correction(int srtindex, int npoints)
		{
			int ifar =0;
			int endpoint = srtindex + npoints;
			for (int i = srtindex; i < endpoint; i++)
			{
				ifar = m_freqMap[i];
				if (IncludeIsolation)
				{
					a11	= (S11r[i] - OCX[0][ifar])/OCX[2][ifar];
					a12	= (S12r[i] - OCX[EX12][ifar])/OCX[9][ifar];
					a13	= (S13r[i] - OCX[EX13][ifar])/OCX[15][ifar];
					// Port 4 terms use the named EX, ET and ED4 entries; every divisor must be
					// non-zero at each mapped frequency column.
					a14	= (S14r[i] - OCX[EX14][ifar])/OCX[ET14][ifar];
					a21	= (S21r[i] - OCX[5][ifar])/OCX[3][ifar];
					a22	= (S22r[i] - OCX[6][ifar])/OCX[8][ifar];
					a23	= (S23r[i] - OCX[EX23][ifar])/OCX[ET23][ifar];
					a24	= (S24r[i] - OCX[EX24][ifar])/OCX[ET24][ifar];
					a31	= (S31r[i] - OCX[EX31][ifar])/OCX[ET31][ifar];
					a32	= (S32r[i] - OCX[EX32][ifar])/OCX[ET32][ifar];
					a33	= (S33r[i] - OCX[ED3][ifar])/OCX[17][ifar];
					a34	= (S34r[i] - OCX[EX34][ifar])/OCX[ET34][ifar];
					a41	= (S41r[i] - OCX[EX41][ifar])/OCX[ET41][ifar];
					a42	= (S42r[i] - OCX[EX42][ifar])/OCX[ET42][ifar];
					a43	= (S43r[i] - OCX[EX43][ifar])/OCX[ET43][ifar];
					a44	= (S44r[i] - OCX[ED4][ifar])/OCX[ET44][ifar];
				}
				else
				{
					a11	= (S11r[i] - OCX[0][ifar])/OCX[2][ifar];
					a12	= S12r[i]/OCX[9][ifar];
					a13	= S13r[i]/OCX[15][ifar];
					a14	= S14r[i]/OCX[ET14][ifar];
					a21	= S21r[i]/OCX[3][ifar];
					a22	= (S22r[i] - OCX[6][ifar])/OCX[8][ifar];
					a23	= S23r[i]/OCX[ET23][ifar];
					a24	= S24r[i]/OCX[ET24][ifar];
					a31	= S31r[i]/OCX[ET31][ifar];
					a32	= S32r[i]/OCX[ET32][ifar];
					a33	= (S33r[i] - OCX[ED3][ifar])/OCX[17][ifar];
					a34	= S34r[i]/OCX[ET34][ifar];
					a41	= S41r[i]/OCX[ET41][ifar];
					a42	= S42r[i]/OCX[ET42][ifar];
					a43	= S43r[i]/OCX[ET43][ifar];
					a44	= (S44r[i] - OCX[ED4][ifar])/OCX[ET44][ifar];
				}
				// Port 4 rows are scaled by EP4L, with EP4S on the diagonal.
				b11	= a11 * OCX[1][ifar] + 1;
				b12	= OCX[EP1L][ifar] * a12;
				b13	= OCX[EP1L][ifar] * a13;
				b14	= OCX[EP1L][ifar] * a14;
				b21	= OCX[4][ifar] * a21;
				b22	= a22 * OCX[7][ifar]+ 1;
				b23	= OCX[4][ifar] * a23;
				b24	= OCX[4][ifar] * a24;
				b31	= OCX[EP3L][ifar] * a31;
				b32	= OCX[EP3L][ifar] * a32;
				b33	= a33 * OCX[EP3S][ifar]+ 1;
				b34	= OCX[EP3L][ifar] * a34;
				b41	= OCX[EP4L][ifar] * a41;
				b42	= OCX[EP4L][ifar] * a42;
				b43	= OCX[EP4L][ifar] * a43;
				b44	= a44 * OCX[EP4S][ifar] + 1; 
				
				// d, the determinant of the full b matrix, divides all sixteen outputs; the rest
				// are computed with the same shared a and b fields.
				d = calculate_determinant4x4(0);
				d11 = calculate_determinant4x4(EX12);
				d12 = calculate_determinant4x4(ED3);
				d13 = calculate_determinant4x4(ET31);
				d14 = calculate_determinant4x4(ET32);
				d21 = calculate_determinant4x4(EX32);
				d22 = calculate_determinant4x4(EX13);
				d23 = calculate_determinant4x4(EX23);
				d24 = calculate_determinant4x4(ED4);
				d31 = calculate_determinant4x4(ET44);
				d32 = calculate_determinant4x4(EP4L);
				d33 = calculate_determinant4x4(EP4S);
				d34 = calculate_determinant4x4(EX14);
				d41 = calculate_determinant4x4(41);
				d42 = calculate_determinant4x4(42);
				d43 = calculate_determinant4x4(43);
				d44 = calculate_determinant4x4(44);

				// Results are stored row by row at point i.
				S11c[i] = d11/d;
				S12c[i] = d12/d;
				S13c[i] = d13/d;
				S14c[i] = d14/d;
				S21c[i] = d21/d;
				S22c[i] = d22/d;
				S23c[i] = d23/d;
				S24c[i] = d24/d;
				S31c[i] = d31/d;
				S32c[i] = d32/d;
				S33c[i] = d33/d;
				S34c[i] = d34/d;
				S41c[i] = d41/d;
				S42c[i] = d42/d;
				S43c[i] = d43/d;
				S44c[i] = d44/d;
			}

		}

		/// <summary>
		/// Loads ADET1 from the shared a and b fields and returns its determinant. Case 0 uses the
		/// b matrix; a two-digit case rc puts row r of a in place of row c of b. Any other value
		/// leaves ADET1 as the previous call filled it.
		/// </summary>
		protected FloatComplex calculate_determinant3x3(int myCase)
		{			
			FloatComplex det1;
			
			switch(myCase)
			{
			// Case 0 is the b matrix itself, whose determinant is the common denominator.
			case 0: 
				ADET1[0,0] = b11;
				ADET1[0,1] = b12;
				ADET1[0,2] = b13;
				ADET1[1,0] = b21;
				ADET1[1,1] = b22;
				ADET1[1,2] = b23;
				ADET1[2,0] = b31;
				ADET1[2,1] = b32;
				ADET1[2,2] = b33;
				break;
			// Case 11 puts row 1 of a into row 0. If b is the identity, case rc gives a_rc; for
			// example, case 12 gives a12, since row 1 becomes (a11, a12, a13).
			case 11: 
				ADET1[0,0] = a11;
				ADET1[0,1] = a12;
				ADET1[0,2] = a13;
				ADET1[1,0] = b21;
				ADET1[1,1] = b22;
				ADET1[1,2] = b23;
				ADET1[2,0] = b31;
				ADET1[2,1] = b32;
				ADET1[2,2] = b33;
				break;
			case 12: 
				ADET1[0,0] = b11;
				ADET1[0,1] = b12;
				ADET1[0,2] = b13;
				ADET1[1,0] = a11;
				ADET1[1,1] = a12;
				ADET1[1,2] = a13;
				ADET1[2,0] = b31;
				ADET1[2,1] = b32;
				ADET1[2,2] = b33;
				break;
			case 13: 
				ADET1[0,0] = b11;
				ADET1[0,1] = b12;
				ADET1[0,2] = b13;
				ADET1[1,0] = b21;
				ADET1[1,1] = b22;
				ADET1[1,2] = b23;
				ADET1[2,0] = a11;
				ADET1[2,1] = a12;
				ADET1[2,2] = a13;
				break;
			case 21: 
				ADET1[0,0] = a21;
				ADET1[0,1] = a22;
				ADET1[0,2] = a23;
				ADET1[1,0] = b21;
				ADET1[1,1] = b22;
				ADET1[1,2] = b23;
				ADET1[2,0] = b31;
				ADET1[2,1] = b32;
				ADET1[2,2] = b33;
				break;
			case 22: 
				ADET1[0,0] = b11;
				ADET1[0,1] = b12;
				ADET1[0,2] = b13;
				ADET1[1,0] = a21;
				ADET1[1,1] = a22;
				ADET1[1,2] = a23;
				ADET1[2,0] = b31;
				ADET1[2,1] = b32;
				ADET1[2,2] = b33;
				break;
			case 23: 
				ADET1[0,0] = b11;
				ADET1[0,1] = b12;
				ADET1[0,2] = b13;
				ADET1[1,0] = b21;
				ADET1[1,1] = b22;
				ADET1[1,2] = b23;
				ADET1[2,0] = a21;
				ADET1[2,1] = a22;
				ADET1[2,2] = a23;
				break;
			case 31: 
				ADET1[0,0] = a31;
				ADET1[0,1] = a32;
				ADET1[0,2] = a33;
				ADET1[1,0] = b21;
				ADET1[1,1] = b22;
				ADET1[1,2] = b23;
				ADET1[2,0] = b31;
				ADET1[2,1] = b32;
				ADET1[2,2] = b33;
				break;
			case 32: 
				ADET1[0,0] = b11;
				ADET1[0,1] = b12;
				ADET1[0,2] = b13;
				ADET1[1,0] = a31;
				ADET1[1,1] = a32;
				ADET1[1,2] = a33;
				ADET1[2,0] = b31;
				ADET1[2,1] = b32;
				ADET1[2,2] = b33;
				break;
			case 33: 
				ADET1[0,0] = b11;
				ADET1[0,1] = b12;
				ADET1[0,2] = b13;
				ADET1[1,0] = b21;
				ADET1[1,1] = b22;
				ADET1[1,2] = b23;
				ADET1[2,0] = a31;
				ADET1[2,1] = a32;
				ADET1[2,2] = a33;
				break;
			}
			
			// ADET1 is reused on every call, so only the rows written by the chosen case belong to
			// this call.
			det1 = NMathFunctions.Determinant(ADET1);

			return det1;
		}
#endregion
	}

}
