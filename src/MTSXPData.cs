/*
 * Base class for the port data types: a frequency list plus a dictionary of complex lists keyed by
 * SparamSXPEnum, with the S11 to S22 accessors reading that dictionary. It loads nine-field data
 * lines through the virtual LoadFile, normalizing spacing with CrunchLine and converting each
 * value pair with ConvertSParam. It writes through writesFile, which writes the header and then
 * hands the rows to the virtual writeValues so a derived class can change the columns. The writers
 * index each list up to NumPoints, so every list must hold that many entries aligned by index with
 * FreqList.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;
using AC_MiddleTierPublic.PostProcessing.Calibration;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic.MTEnum;

#endregion

namespace Rendalor.Calibration
{
	abstract class MTSXPData : IMTSXPData
	{
		protected int numpoints;
		protected List<double> freqlist;
		/// <summary>
		/// The getters index this directly, so reading a key that was never added throws;
		/// constructors must create the keys first.
		/// </summary>
		protected IDictionary<SparamSXPEnum, List<FloatComplex>> list;

		/// <summary>
		/// Degree/radian factors and the 1/20 exponent for converting between dB and linear
		/// magnitude.
		/// </summary>
		protected double KPID180 = System.Math.PI / 180.0;
		protected double K180DPI = 180.0 / System.Math.PI;
		protected double dzero = 0.0;
		protected double fzero = 0.0;
		protected double valten = 10.0;
		protected double onedtwenty = 1.0 / 20.0;
		protected FloatComplex zeroval = new FloatComplex(0.0, 0.0);
		//
		// Public methods and pointers
		//
		public int NumPoints
		{
			get { return this.numpoints; }
			set { this.numpoints = value; }
		}

		public List<Double> FreqList
		{
			get { return this.freqlist; }
		}

		public List<FloatComplex> S11
		{
			get { return this.list[SparamSXPEnum.S11]; }
			// The internal setters let SwapS2PData replace whole lists in the dictionary.
			internal set { this.list[SparamSXPEnum.S11] = value; }
		}

		public List<FloatComplex> S12
		{
			get { return this.list[SparamSXPEnum.S12]; }
			internal set { this.list[SparamSXPEnum.S12] = value; }
		}

		public List<FloatComplex> S21
		{
			get { return this.list[SparamSXPEnum.S21]; }
			internal set { this.list[SparamSXPEnum.S21] = value; }
		}

		public List<FloatComplex> S22
		{
			get { return this.list[SparamSXPEnum.S22]; }
			internal set { this.list[SparamSXPEnum.S22] = value; }
		}
		//
		// Constructor(s)
		//
		public MTSXPData()
		{
		}

		public MTSXPData(string filename)
		{
			int numstrings = 0;
			if (File.Exists(filename))
			{
				this.freqlist = new List<double>();
				this.list = new Dictionary<SparamSXPEnum, List<FloatComplex>>();
				this.list = new Dictionary<SparamSXPEnum, List<FloatComplex>>();
				// Creates keys from zero through S22 before loading. LoadFile is virtual, so a
				// derived override runs here, before the derived constructor's body.
				for (SparamSXPEnum index = 0; index <= SparamSXPEnum.S22; ++index)
				{ this.list.Add(index, new List<FloatComplex>()); }
				// Parse failures are rethrown with the file name and numstrings, the count of
				// lines handled before the failing one.
				try
				{
					this.NumPoints = LoadFile(filename, ref numstrings);
				}
				catch
				{
					throw new Exception("S2P file " + filename +
						" line " + numstrings.ToString() + " is corrupted");
				}
			}
			else { throw new Exception("File " + filename + " not found"); }
		}

		public MTSXPData(List<double> freqs)
		{
			this.NumPoints = freqs.Count;
			if (freqs[this.numpoints - 1] == -1.0)
				this.NumPoints = freqs.Count - 1;
			this.freqlist = new List<double>(this.NumPoints);
			this.list = new Dictionary<SparamSXPEnum, List<FloatComplex>>();
			// Creates a list for every enum value below LENGTH, but only the four S-parameter
			// lists get zero entries, one per frequency.
			for (SparamSXPEnum index = 0; index <= SparamSXPEnum.LENGTH - 1; ++index)
				this.list.Add(index, new List<FloatComplex>());
			for (int x = 0; x < this.NumPoints; x++)
			{
				this.freqlist.Add(freqs[x]);
				this.S11.Add(this.zeroval);
				this.S12.Add(this.zeroval);
				this.S21.Add(this.zeroval);
				this.S22.Add(this.zeroval);
			}
		}

		//
		// all support functions here
		//
		#region Public Methods
		public virtual int LoadFile(string filename, ref int numstrings)
		{
			// Only '!' marks a comment here, so a line starting with ';' is parsed as data and
			// fails the nine-field check.
			int stepcount = 0;
			using (StreamReader fp = new StreamReader(filename))
			{
				bool eof = false;
				string spaceandtab = " ";				// assumes replacement by crunch has already taken place!
				char[] ToChars = spaceandtab.ToCharArray();
				string[] tokens = null;
				string line = null;
				double multiplier = 1000000000.0;		// GHZ by default
				ConvMode cnvmode = ConvMode.MagPhase;	// MA by default

				while (!eof)
				{
					line = fp.ReadLine();
					if (line == null)
					{
						eof = true;
					}
					else
					{
						line = line.Trim().ToUpper();
						// SKIP BLANK LINES AND COMMENT OR RETURN LINES
						if ((line != "") && (line[0] != '!'))
						{
							if (line[0] == '#')			// HOLY SMOKES, USER HEADER
							{
								// Once '#' becomes a space, tokens[0] is empty and the unit and
								// format sit at tokens[1] and tokens[3]: "# KHZ S RI R 50" sets
								// multiplier 1000 and RealImag.
								line = line.Replace('#', ' ');
								line = CrunchLine(line);
								tokens = line.Split(ToChars);
								line = tokens[1];
								switch (line)
								{
									case "HZ":
										multiplier = 1.0;
										break;
									case "KHZ":
										multiplier = 1000.0;
										break;
									case "MHZ":
										multiplier = 1000000.0;
										break;
									case "GHZ":
										multiplier = 1000000000.0;
										break;
									default:
										throw new Exception();
								}
								line = tokens[3];
								switch (line)
								{
									case "DB":
										cnvmode = ConvMode.LogMagPhase;
										break;
									case "MA":
										cnvmode = ConvMode.MagPhase;
										break;
									case "RI":
										cnvmode = ConvMode.RealImag;
										break;
									default:
										throw new Exception();
								}
							}
							else
							{
								// OK, MUST BE A DATA LINE
								stepcount++;
								line = CrunchLine(line);
								tokens = line.Split(ToChars);
								if (tokens.Length != 9)
									throw new Exception();					// WRONG NUMBER OF VALUES, SOMETHING WRONG
								// Unlike the value fields, the frequency is parsed without a
								// fallback, so an unreadable frequency throws and ends the load.
								// Stored values are in Hz.
								this.FreqList.Add(multiplier * Convert.ToDouble(tokens[0].Replace(',', '.'), CultureInfo.InvariantCulture));
								this.S11.Add(ConvertSParam(cnvmode, tokens[1], tokens[2]));
								this.S21.Add(ConvertSParam(cnvmode, tokens[3], tokens[4]));
								this.S12.Add(ConvertSParam(cnvmode, tokens[5], tokens[6]));
								this.S22.Add(ConvertSParam(cnvmode, tokens[7], tokens[8]));
							}
						}
						numstrings++;
					}
				}
			}
			return stepcount;
		}
		public string CrunchLine(string inputline)
		{
			// Also turns carriage returns into spaces, then halves runs of spaces until the length
			// stops changing: "a\t\tb" becomes "a  b", then "a b".
			inputline = inputline.Replace('\t', ' ');
			inputline = inputline.Replace('\r', ' ');
            StringBuilder sb = new StringBuilder(inputline);
			int oldlen = 0;
			int newlen;
            while ((newlen = sb.Length) != oldlen)
			{
				oldlen = newlen;
				sb.Replace("  ", " ");
			}
			return sb.ToString();
		}

		public FloatComplex ConvertSParam(ConvMode convmode, string sx, string sy)
		{
			// A value pair that fails to parse becomes zero before conversion instead of throwing,
			// so loading continues past it. DB converts with 10^(dB/20): "0" dB at "180" gives
			// about (-1, 0). MA only converts the angle, and RI passes the numbers through.
			double r, i;
			r = this.dzero;
			i = this.dzero;
			double x, y;
            try
            {
                x = Convert.ToDouble(sx.Replace(',', '.'), CultureInfo.InvariantCulture);
                y = Convert.ToDouble(sy.Replace(',', '.'), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                 x = this.dzero;
                 y = this.dzero;
            }
            switch (convmode)
			{
				case ConvMode.LogMagPhase:
					x = System.Math.Pow(this.valten, this.onedtwenty * x);	// MAGNITUDE
					y = y * this.KPID180;									// PHASE TO RAD
					r = x * System.Math.Cos(y);								// REAL
					i = x * System.Math.Sin(y);								// IMAG
					break;
				case ConvMode.MagPhase:
					y = y * this.KPID180;
					r = x * System.Math.Cos(y);
					i = x * System.Math.Sin(y);
					break;
				case ConvMode.RealImag:
					r = x;
					i = y;
					break;
			}
			return new FloatComplex(r, i);
		}

		public void writesFile(int convmode, string filename)
		{
			// convmode = 0 = dB/Phase
			//			  1 = Mag/Phase
			//			  2 = Real/Imaginary
			//
            String datastring = "";
			// Stored Hz is scaled by 1e-9 to match the GHZ header. The timestamp line starts with
			// '!', so a reload skips it. The row layout is left to writeValues.
			double multiplier = 1e-9;
			ConvMode cnvmode = (ConvMode)convmode;
			using (StreamWriter fp = new StreamWriter(filename))
			{
				fp.NewLine = System.Environment.NewLine;
				fp.WriteLine("! {0}", System.DateTime.Now.ToString());
				switch (cnvmode)
				{
					case ConvMode.LogMagPhase:
						datastring = "DB";
						break;
					case ConvMode.MagPhase:
						datastring = "MA";
						break;
					case ConvMode.RealImag:
						datastring = "RI";
						break;
				}
				fp.WriteLine("# GHZ S {0} R 50.0", datastring);
				this.writeValues(fp, multiplier, cnvmode);
			}
		}
		protected virtual void writeValues(StreamWriter sw, double multiplier, ConvMode cnvmode)
		{
			// Writes one row per point in the order S11, S21, S12, S22, the same order LoadFile
			// reads them in.
			FloatComplex tempfc;
			int size = this.NumPoints;
			for (int x = 0; x < size; x++)
			{
				sw.Write("{0,0:F12}", multiplier * this.FreqList[x]);
				tempfc = ConvertSParamOut(cnvmode, this.S11[x]);
				sw.Write(formfloat(tempfc.Real));
				sw.Write(formfloat(tempfc.Imag));
				tempfc = ConvertSParamOut(cnvmode, this.S21[x]);
				sw.Write(formfloat(tempfc.Real));
				sw.Write(formfloat(tempfc.Imag));
				tempfc = ConvertSParamOut(cnvmode, this.S12[x]);
				sw.Write(formfloat(tempfc.Real));
				sw.Write(formfloat(tempfc.Imag));
				tempfc = ConvertSParamOut(cnvmode, this.S22[x]);
				sw.Write(formfloat(tempfc.Real));
				sw.WriteLine(formfloat(tempfc.Imag));
			}

		}
		public string formfloat(float n)
		{
			// Negative values get one leading space and others two, so columns line up around the
			// minus sign; the output uses the current culture's number format.
			string s = "";
			if (n < this.fzero)
			{
				s = String.Format(" {0,0:E8}", n);
			}
			else
			{
				s = String.Format("  {0,0:E8}", n);
			}
			return s;
		}

		public FloatComplex ConvertSParamOut(ConvMode convmode, FloatComplex rei)
		{
			double r, i;
			r = this.dzero;
			i = this.dzero;
			double x = rei.Real;
			double y = rei.Imag;
			// A zero value skips Log10 and Atan2. In DB its magnitude becomes float.MinValue; in
			// other formats it stays 0 with angle 0.
			if ((rei.Real == this.fzero) && (rei.Imag == this.fzero))
			{
				r = x;
				i = y;
				if (convmode == ConvMode.LogMagPhase)
					r = float.MinValue;											// LOWEST dB, READS BACK AS ZERO
			}
			else
			{
				switch (convmode)
				{
					case ConvMode.LogMagPhase:
						// 10*log10(x^2+y^2) equals 20*log10 of the magnitude: (0.5, 0) gives about
						// -6.0206 dB. Atan2 keeps angles between -180 and 180 degrees.
						r = valten * System.Math.Log10(((x * x) + (y * y)));		// MAGNITUDE AS dB
						i = this.K180DPI * System.Math.Atan2(y, x);					// PHASE IN DEG
						break;
					case ConvMode.MagPhase:
						r = System.Math.Sqrt((x * x) + (y * y));					// ONLY IF NON-ZERO, ZERO CHECK ABOVE
						i = this.K180DPI * System.Math.Atan2(y, x);					// PHASE IN DEG
						break;
					case ConvMode.RealImag:
						r = x;
						i = y;
						break;
				}
			}
			return new FloatComplex(r, i);
		}

		public void SwapS2PData()
		{
			// Reverses port order by swapping S11 with S22 and S12 with S21 through the internal
			// setters. S11's entries are copied into a new list first, so a list taken earlier
			// from S11 is left detached.
			List<FloatComplex> temp = new List<FloatComplex>(this.S11);
			this.S11 = this.S22;
			this.S22 = temp;
			temp = this.S12;
			this.S12 = this.S21;
			this.S21 = temp;
		}
		#endregion
		public IDictionary<SparamSXPEnum, List<FloatComplex>> SparamData
		{
			// Exposes the dictionary itself, so changes made through it alter this object's data.
			get { return this.list; }
		}
	}
}
