/*
 * Maps each of the six port pairs of a four-port calibration onto one shared set of working index
 * and name fields, and prepares the point count and frequency list before calibration data is
 * stored. The static index fields name positions in the calibration arrays. init_Quad copies the
 * ones for a single pair, such as ports 1 and 3, into generic x/y fields, so the same downstream
 * code can run on any pair. The init overloads set point and port counts, clear stored data and
 * frequencies, and call initCommon. The channel overload also builds a frequency array and passes
 * it to DataIn under FREQ afterwards.
 */
using System;
using AC_MiddleTierPublic;

namespace Rendalor.Calibration
{
	[Serializable]
	internal partial class CalLRX4 : BaseCal
	{
		// Indexes into the arrays

		protected static int L1, L2, L3, L4, O1, O2, O3, O4, S1, S2, S3, S4;
		/// <summary>
		/// Being static, every index here is shared by all instances of the class and is not part
		/// of an instance's serialized state; until it is assigned, each reads as 0.
		/// </summary>
		protected static int T11, T12, T21, T22, X21, X12;

		/// <summary>
		/// Each of these four pair groups holds the two same-port terms (for example T1311 and
		/// T1333), the two transmission directions, the two X terms and two A/B terms, while the
		/// 3-4 group below has no A/B terms.
		/// </summary>
		protected static int T1311, T13, T31, T1333, X31, X13, T13A1B1, T13A3B3;
		protected static int T1411, T14, T41, T1444, X41, X14, T14A1B1, T14A4B4;
		protected static int T2322, T23, T32, T2333, X32, X23, T23A2B2, T23A3B3;
		protected static int T2422, T24, T42, T2444, X42, X24, T24A2B2, T24A4B4;
		protected static int T3433, T34, T43, T3444, X43, X34;

		/// <summary>
		/// The L, LL and LLL families repeat the same per-pair layout, and init_Quad picks one
		/// member of each family for the selected pair.
		/// </summary>
		protected static int LL1, LL2, LL3, LL4;
		public static int L11, L12, L21, L22, L1311, L13, L31, L1333, L13A1B1, L13A3B3;
		public static int L1411, L14, L41, L1444, L14A1B1, L14A4B4, L2322, L23, L32, L2333, L23A2B2, L23A3B3;
		public static int L2422, L24, L42, L2444, L24A2B2, L24A4B4, L3433, L34, L43, L3444;

		public static int LL11, LL12, LL21, LL22, LL1311, LL13, LL31, LL1333, LL13A1B1, LL13A3B3;
		public static int LL1411, LL14, LL41, LL1444, LL14A1B1, LL14A4B4, LL2322, LL23, LL32, LL2333, LL23A2B2, LL23A3B3;
		public static int LL2422, LL24, LL42, LL2444, LL24A2B2, LL24A4B4, LL3433, LL34, LL43, LL3444;

		public static int LLL11, LLL12, LLL21, LLL22, LLL1311, LLL13, LLL31, LLL1333, LLL13A1B1, LLL13A3B3;
		public static int LLL1411, LLL14, LLL41, LLL1444, LLL14A1B1, LLL14A4B4, LLL2322, LLL23, LLL32, LLL2333, LLL23A2B2, LLL23A3B3;
		public static int LLL2422, LLL24, LLL42, LLL2444, LLL24A2B2, LLL24A4B4, LLL3433, LLL34, LLL43, LLL3444;

		/// <summary>
		/// The R indexes exist only for the 1-3, 1-4, 2-3 and 2-4 pairs, and init_Quad uses them
		/// for Txx..Tyy in exactly those four branches, while the 1-2 and 3-4 branches use T
		/// indexes there.
		/// </summary>
		protected static int R1311, R13, R31, R1333;

		protected static int R1411, R14, R41, R1444;

		protected static int R2322, R23, R32, R2333, R2422;
		protected static int R24, R42, R2444;

		protected static int RR1311, RR13, RR31, RR1333;

		protected static int RR1411, RR14, RR41, RR1444;

		protected static int RR2322, RR23, RR32, RR2333, RR2422;
		protected static int RR24, RR42, RR2444;

		/// <summary>
		/// Only passes the instrument model to BaseCal; counts and frequencies are prepared by the
		/// init overloads.
		/// </summary>
		public CalLRX4(MTEnum.NIVNAModel niVNAModel) : base(niVNAModel)
		{
		}

		/// <summary>
		/// Chooses the pair by comparing thisPort against six CalPort values; any other value
		/// matches no branch and leaves every working field as it was. The per-port numbers follow
		/// a fixed pattern: a port gets the same ED, EPS, ETT and EPL values whether it is x or y,
		/// e.g. port 3 gets 12, 19, 17 and 18 as y in 13 and 23 and as x in 34, so changing one
		/// port's numbers means editing every branch that port appears in. ETxy, ETyx, EXxy and
		/// EXyx differ for every pair.
		/// </summary>
		protected override void init_Quad(MTEnum.CalPort thisPort)
		{
			// In this branch and the 34 branch, Txx..Tyy and Rxx..Ryy point at the same T indexes.
			if (thisPort == MTEnum.CalPort.__12)
			{
				// 12
				EDx = 0;
				EDy = 6;
				Tyy = T22;
				Txx = T11;
				Txy = T12;
				Tyx = T21;
				EPxS = 1;
				EPyS = 7;
				ETxy = 9;
				ETyx = 3;
				ETxx = 2;
				ETyy = 8;
				EPxL = 10;
				EPyL = 4;
				strPort = "T12";
				strPort11 = "T11";
				strPort12 = "T12";
				strPort21 = "T21";
				strPort22 = "T22";
				strDevice1 = "Device1Line";
				strDevice2 = "Device2Line";
				strDevice3 = "Device3Line";
				strDevice4 = "Device4Line";
				enumxy = MTEnum.ErrorTerms.ET12;
				enumyx = MTEnum.ErrorTerms.ET21;
				enumLMx = MTEnum.ErrorTerms.EL1;
				enumLMy = MTEnum.ErrorTerms.EL2;
				EXxy = 11;
				EXyx = 5;
				strX12 = "X12";
				strX21 = "X21";
				// The 1-2 pair has no A/B indexes of its own, so it takes T14A1B1 for x and
				// T24A2B2 for y, and its L, LL and LLL A/B fields use those same two T indexes.
				AxBx = T14A1B1;
				AyBy = T24A2B2;
				Rxx = T11;
				Rxy = T12;
				Ryx = T21;
				Ryy = T22;
				strR11 = "S11R";
				strR12 = "S12R";
				strR21 = "S21R";
				strR22 = "S22R";
				strC11 = "S11C";
				strC12 = "S12C";
				strC21 = "S21C";
				strC22 = "S22C";
				// xxport and yyport are the 1-based port numbers of the pair, here 1 and 2.
				xxport = 1;
				yyport = 2;
				Lx = L1;
				Ly = L2;
				LLx = LL1;
				LLy = LL2;
				Lyy = L22;
				Lxx = L11;
				Lxy = L12;
				Lyx = L21;
				LAxBx = T14A1B1;
				LAyBy = T24A2B2;
				LLyy = LL22;
				LLxx = LL11;
				LLxy = LL12;
				LLyx = LL21;
				LLAxBx = T14A1B1;
				LLAyBy = T24A2B2;
				LLLyy = LLL22;
				LLLxx = LLL11;
				LLLxy = LLL12;
				LLLyx = LLL21;
				LLLAxBx = T14A1B1;
				LLLAyBy = T24A2B2;
				Sx = S1;
				Sy = S2;
				Ox = O1;
				Oy = O2;
			}
			else if (thisPort == MTEnum.CalPort.__13)
			{
				// 13
				EDx = 0;
				EDy = 12;
				Tyy = R1333;
				Txx = R1311;
				Txy = R13;
				Tyx = R31;
				EPxS = 1;
				EPyS = 19;
				ETxy = 15;
				ETyx = 13;
				ETxx = 2;
				ETyy = 17;
				EPxL = 10;
				EPyL = 18;
				strPort = "T13";
				strPort11 = "T1311";
				strPort12 = "T13";
				strPort21 = "T31";
				strPort22 = "T1333";
				strDevice1 = "Device1Line13";
				strDevice2 = "Device2Line13";
				strDevice3 = "Device3Line13";
				strDevice4 = "Device4Line13";
				enumxy = MTEnum.ErrorTerms.ET13;
				enumyx = MTEnum.ErrorTerms.ET31;
				enumLMx = MTEnum.ErrorTerms.EL1;
				enumLMy = MTEnum.ErrorTerms.EL3;
				EXxy = 22;
				EXyx = 20;
				strX12 = "X13";
				strX21 = "X31";
				AxBx = T13A1B1;
				AyBy = T13A3B3;
				strR11 = "S11R";
				strR12 = "S13R";
				strR21 = "S31R";
				strR22 = "S33R";
				strC11 = "S11C";
				strC12 = "S13C";
				strC21 = "S31C";
				strC22 = "S33C";
				Rxx = T1311;
				Rxy = T13;
				Ryx = T31;
				Ryy = T1333;
				RRxx = LL1311;
				RRxy = LL13;
				RRyx = LL31;
				RRyy = LL1333;
				xxport = 1;
				yyport = 3;
				Lx = L1;
				Ly = L3;
				LLx = LL1;
				LLy = LL3;
				Lyy = L1333;
				Lxx = L1311;
				Lxy = L13;
				Lyx = L31;
				LAxBx = L13A1B1;
				LAyBy = L13A3B3;
				LLyy = LL1333;
				LLxx = LL1311;
				LLxy = LL13;
				LLyx = LL31;
				LLAxBx = LL13A1B1;
				LLAyBy = LL13A3B3;
				LLLyy = LLL1333;
				LLLxx = LLL1311;
				LLLxy = LLL13;
				LLLyx = LLL31;
				LLLAxBx = LLL13A1B1;
				LLLAyBy = LLL13A3B3;
				Sx = S1;
				Sy = S3;
				Ox = O1;
				Oy = O3;
			}
			else if (thisPort == MTEnum.CalPort.__14)
			{
				// 14
				EDx = 0;
				EDy = 24;
				Tyy = R1444;
				Txx = R1411;
				Txy = R14;
				Tyx = R41;
				EPxS = 1;
				EPyS = 33;
				ETxy = 25;
				ETyx = 26;
				ETxx = 2;
				ETyy = 31;
				EPxL = 10;
				EPyL = 32;
				strPort = "T14";
				strPort11 = "T1411";
				strPort12 = "T14";
				strPort21 = "T41";
				strPort22 = "T1444";
				strDevice1 = "Device1Line14";
				strDevice2 = "Device2Line14";
				strDevice3 = "Device3Line14";
				strDevice4 = "Device4Line14";
				enumxy = MTEnum.ErrorTerms.ET14;
				enumyx = MTEnum.ErrorTerms.ET41;
				enumLMx = MTEnum.ErrorTerms.EL1;
				enumLMy = MTEnum.ErrorTerms.EL4;
				EXxy = 34;
				EXyx = 37;
				strX12 = "X14";
				strX21 = "X41";
				AxBx = T14A1B1;
				AyBy = T14A4B4;
				strR11 = "S11R";
				strR12 = "S14R";
				strR21 = "S41R";
				strR22 = "S44R";
				strC11 = "S11C";
				strC12 = "S14C";
				strC21 = "S41C";
				strC22 = "S44C";
				Rxx = T1411;
				Rxy = T14;
				Ryx = T41;
				Ryy = T1444;
				RRxx = LL1411;
				RRxy = LL14;
				RRyx = LL41;
				RRyy = LL1444;
				xxport = 1;
				yyport = 4;
				Lx = L1;
				Ly = L4;
				LLx = LL1;
				LLy = LL4;
				Lyy = L1444;
				Lxx = L1411;
				Lxy = L14;
				Lyx = L41;
				LAxBx = L14A1B1;
				LAyBy = L14A4B4;
				LLyy = LL1444;
				LLxx = LL1411;
				LLxy = LL14;
				LLyx = LL41;
				LLAxBx = LL14A1B1;
				LLAyBy = LL14A4B4;
				LLLyy = LLL1444;
				LLLxx = LLL1411;
				LLLxy = LLL14;
				LLLyx = LLL41;
				LLLAxBx = LLL14A1B1;
				LLLAyBy = LLL14A4B4;
				Sx = S1;
				Sy = S4;
				Ox = O1;
				Oy = O4;
			}
			else if (thisPort == MTEnum.CalPort.__23)
			{
				// 23
				EDx = 6;
				EDy = 12;
				Tyy = R2333;
				Txx = R2322;
				Txy = R23;
				Tyx = R32;
				EPxS = 7;
				EPyS = 19;
				ETxy = 16;
				ETyx = 14;
				ETxx = 8;
				ETyy = 17;
				EPxL = 4;
				EPyL = 18;
				strPort = "T23";
				strPort11 = "T2322";
				strPort12 = "T23";
				strPort21 = "T32";
				strPort22 = "T2333";
				strDevice1 = "Device1Line23";
				strDevice2 = "Device2Line23";
				strDevice3 = "Device3Line23";
				strDevice4 = "Device4Line23";
				enumxy = MTEnum.ErrorTerms.ET23;
				enumyx = MTEnum.ErrorTerms.ET32;
				enumLMx = MTEnum.ErrorTerms.EL2;
				enumLMy = MTEnum.ErrorTerms.EL3;
				EXxy = 23;
				EXyx = 21;
				strX12 = "X23";
				strX21 = "X32";
				AxBx = T23A2B2;
				AyBy = T23A3B3;
				strR11 = "S22R";
				strR12 = "S23R";
				strR21 = "S32R";
				strR22 = "S33R";
				strC11 = "S22C";
				strC12 = "S23C";
				strC21 = "S32C";
				strC22 = "S33C";
				Rxx = T2322;
				Rxy = T23;
				Ryx = T32;
				Ryy = T2333;
				RRxx = LL2322;
				RRxy = LL23;
				RRyx = LL32;
				RRyy = LL2333;
				xxport = 2;
				yyport = 3;
				Lx = L2;
				Ly = L3;
				LLx = LL2;
				LLy = LL3;
				Lyy = L2333;
				Lxx = L2322;
				Lxy = L23;
				Lyx = L32;
				LAxBx = L23A2B2;
				LAyBy = L23A3B3;
				LLyy = LL2333;
				LLxx = LL2322;
				LLxy = LL23;
				LLyx = LL32;
				LLAxBx = LL23A2B2;
				LLAyBy = LL23A3B3;
				LLLyy = LLL2333;
				LLLxx = LLL2322;
				LLLxy = LLL23;
				LLLyx = LLL32;
				LLLAxBx = LLL23A2B2;
				LLLAyBy = LLL23A3B3;
				Sx = S2;
				Sy = S3;
				Ox = O2;
				Oy = O3;
			}
			else if (thisPort == MTEnum.CalPort.__24)
			{
				// 24
				EDx = 6;
				EDy = 24;
				Tyy = R2444;
				Txx = R2422;
				Txy = R24;
				Tyx = R42;
				EPxS = 7;
				EPyS = 33;
				ETxy = 27;
				ETyx = 28;
				ETxx = 8;
				ETyy = 31;
				EPxL = 4;
				EPyL = 32;
				strPort = "T24";
				strPort11 = "T2422";
				strPort12 = "T24";
				strPort21 = "T42";
				strPort22 = "T2444";
				strDevice1 = "Device1Line24";
				strDevice2 = "Device2Line24";
				strDevice3 = "Device3Line24";
				strDevice4 = "Device4Line24";
				enumxy = MTEnum.ErrorTerms.ET24;
				enumyx = MTEnum.ErrorTerms.ET42;
				enumLMx = MTEnum.ErrorTerms.EL2;
				enumLMy = MTEnum.ErrorTerms.EL4;
				EXxy = 35;
				EXyx = 38;
				strX12 = "X24";
				strX21 = "X42";
				AxBx = T24A2B2;
				AyBy = T24A4B4;
				strR11 = "S22R";
				strR12 = "S24R";
				strR21 = "S42R";
				strR22 = "S44R";
				strC11 = "S22C";
				strC12 = "S24C";
				strC21 = "S42C";
				strC22 = "S44C";
				Rxx = T2422;
				Rxy = T24;
				Ryx = T42;
				Ryy = T2444;
				RRxx = LL2422;
				RRxy = LL24;
				RRyx = LL42;
				RRyy = LL2444;
				xxport = 2;
				yyport = 4;
				Lx = L2;
				Ly = L4;
				LLx = LL2;
				LLy = LL4;
				Lyy = L2444;
				Lxx = L2422;
				Lxy = L24;
				Lyx = L42;
				LAxBx = L24A2B2;
				LAyBy = L24A4B4;
				LLyy = LL2444;
				LLxx = LL2422;
				LLxy = LL24;
				LLyx = LL42;
				LLAxBx = LL24A2B2;
				LLAyBy = LL24A4B4;
				LLLyy = LLL2444;
				LLLxx = LLL2422;
				LLLxy = LLL24;
				LLLyx = LLL42;
				LLLAxBx = LLL24A2B2;
				LLLAyBy = LLL24A4B4;
				Sx = S2;
				Sy = S4;
				Ox = O2;
				Oy = O4;
			}
			else if (thisPort == MTEnum.CalPort.__34)
			{
				// 34
				EDx = 12;
				EDy = 24;
				Tyy = T3444;
				Txx = T3433;
				Txy = T34;
				Tyx = T43;
				EPxS = 19;
				EPyS = 33;
				ETxy = 29;
				ETyx = 30;
				ETxx = 17;
				ETyy = 31;
				EPxL = 18;
				EPyL = 32;
				strPort = "T34";
				strPort11 = "T3433";
				strPort12 = "T34";
				strPort21 = "T43";
				strPort22 = "T3444";
				strDevice1 = "Device1Line34";
				strDevice2 = "Device2Line34";
				strDevice3 = "Device3Line34";
				strDevice4 = "Device4Line34";
				enumxy = MTEnum.ErrorTerms.ET34;
				enumyx = MTEnum.ErrorTerms.ET43;
				enumLMx = MTEnum.ErrorTerms.EL3;
				enumLMy = MTEnum.ErrorTerms.EL4;
				EXxy = 36;
				EXyx = 39;
				strX12 = "X34";
				strX21 = "X43";
				// The 3-4 pair takes its A/B indexes from the 1-3 and 2-4 groups (T13A3B3 and
				// T24A4B4), and its line-family A/B fields below are set to 0.
				AxBx = T13A3B3;
				AyBy = T24A4B4;
				Rxx = T3433;
				Rxy = T34;
				Ryx = T43;
				Ryy = T3444;
				strR11 = "S33R";
				strR12 = "S34R";
				strR21 = "S43R";
				strR22 = "S44R";
				strC11 = "S33C";
				strC12 = "S34C";
				strC21 = "S43C";
				strC22 = "S44C";
				xxport = 3;
				yyport = 4;
				Lx = L3;
				Ly = L4;
				LLx = LL3;
				LLy = LL4;
				Lyy = L3444;
				Lxx = L3433;
				Lxy = L34;
				Lyx = L43;
				LAxBx = 0;
				LAyBy = 0;
				LLyy = LL3444;
				LLxx = LL3433;
				LLxy = LL34;
				LLyx = LL43;
				LLAxBx = 0;
				LLAyBy = 0;
				LLLyy = LLL3444;
				LLLxx = LLL3433;
				LLLxy = LLL34;
				LLLyx = LLL43;
				LLLAxBx = 0;
				LLLAyBy = 0;
				Sx = S3;
				Sy = S4;
				Ox = O3;
				Oy = O4;
			}
		}

		//properties
		public double ThruLength
		{
			// Plain accessor over m_ThruLength with no range check.
			get { return m_ThruLength; }
			set { m_ThruLength = value; }
		}

		//instance methods
		public override void init(int npts, int nPorts)
		{
			// NPorts comes from the caller here, whereas the other two overloads fix it at 4;
			// NPoints and NAppPoints start equal.
			NPoints = npts;
			NAppPoints = npts;
			NPorts = nPorts;
			// Nulling stored data and frequencies drops this object's references to arrays from
			// any earlier init before initCommon sizes things for npts.
			m_AllData = null;
			m_Freq = null;

			initCommon(npts);
		}



		/// <summary>
		/// Same as the two-argument overload, with nPorts fixed at 4.
		/// </summary>
		public override void init(int npts)
		{
			NPoints = npts;
			NAppPoints = npts;
			NPorts = 4;
			m_AllData = null;
			m_Freq = null;

			initCommon(npts);
		}

		public override void init(IChannelAccessPoint channelAccessPoint)
		{
			// NAppPoints keeps the application point count even when CW mode below cuts NPoints to
			// 1, e.g. 201 application points give NPoints 1 and NAppPoints 201.
			NPoints = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
			NAppPoints = NPoints;
			NPorts = 4;
			m_AllData = null;

			double[] freq = null;

			ChannelAccessPoint = channelAccessPoint; //Just for some pieces of the code to know.

			if (channelAccessPoint.CwMode.IsCwOn) //If in CW mode
			{
				// In CW mode the frequency array holds a single entry, the CW frequency.
				NPoints = 1;
				freq = new double[NPoints];

				for (int d = 0; d < NPoints; d++)
				{
					freq[d] = channelAccessPoint.CwMode.CwFrequency;
				}
			}
			else
			{
				freq = new double[NPoints];

				// In a power sweep every point uses the one frequency at PwrSwpFreqIndex, e.g.
				// index 5 fills every entry with FrequencyList[5].
				if (channelAccessPoint.ActiveSweepType == MTEnum.SweepTypeEnum.Power)
				{
					for (int d = 0; d < NPoints; d++)
					{
						freq[d] = channelAccessPoint.FrequencyList[channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex];
					}
				}
				else
				{
					// In any other sweep, FrequencyIndexes maps each point to an entry of
					// FrequencyList, e.g. indexes {0, 2, 4} give FrequencyList[0], [2] and [4];
					// FrequencyIndexes needs at least NPoints entries.
					for (int d = 0; d < NPoints; d++)
					{
						freq[d] = channelAccessPoint.FrequencyList[channelAccessPoint.FrequencyIndexes[d]];
					}
				}
			}

			m_Freq = null;

			// initCommon runs with the final NPoints, so in CW mode it sees one point, and only
			// then is the locally built frequency array passed to DataIn under FREQ.
			initCommon(NPoints);

			DataIn("FREQ", freq);
		}

	}

}
