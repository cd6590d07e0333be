/*
 * Holds two-port data as a frequency list and four parallel S-parameter lists, and converts it to
 * and from a text format whose header sets the frequency unit and value format. Loading goes from
 * the file constructor to LoadS2PFile, which uses CrunchLine to normalize spacing and
 * ConvertSParam to turn each value pair into a real/imaginary complex. Writing goes from
 * writes2pfile through ConvertSParamOut and formfloat. Readers and writers index all five lists by
 * the same position up to NumPoints, so each list must keep that many entries. SwapS2PData
 * exchanges the lists to reverse the port order.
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
	/// <summary>
	/// Summary description for MTS2PData
	/// </summary>
	public class MTS2PData : IMTS2PData
	{
		/// <summary>
		/// Loops use this count when writing and copying; the public setter doesn't resize the
		/// lists.
		/// </summary>
		private int numpoints;
		private List<double> freqlist;
		private List<FloatComplex> s11;
		private List<FloatComplex> s12;
		private List<FloatComplex> s21;
		private List<FloatComplex> s22;

		/// <summary>
		/// Degree/radian factors and the 1/20 exponent used to move between dB and linear
		/// magnitude.
		/// </summary>
		double KPID180 = System.Math.PI / 180.0;
		double K180DPI = 180.0 / System.Math.PI;
		double dzero = 0.0;
		double fzero = 0.0;
		double valten = 10.0;
		double onedtwenty = 1.0 / 20.0;
		FloatComplex zeroval = new FloatComplex(0.0,0.0);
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
			get { return this.s11; }
		}

		public List<FloatComplex> S12
		{
			get { return this.s12; }
		}

		public List<FloatComplex> S21
		{
			get { return this.s21; }
		}

		public List<FloatComplex> S22
		{
			get { return this.s22; }
		}
		//
		// Constructor(s)
		//
		public MTS2PData(List<double> Oflist,
						 List<FloatComplex> OS11,
						 List<FloatComplex> OS12,
						 List<FloatComplex> OS21,
						 List<FloatComplex> OS22)
		{
			int size;
			// Rejects lists of different lengths, then copies entries into new lists, so adding to
			// or removing from the caller's lists later doesn't change this object.
			size = Oflist.Count;
			if ((size == OS11.Count) && (size == OS12.Count) &&
				(size == OS21.Count) && (size == OS22.Count))
			{
				this.freqlist = new List<double>();
				this.s11 = new List<FloatComplex>();
				this.s12 = new List<FloatComplex>();
				this.s21 = new List<FloatComplex>();
				this.s22 = new List<FloatComplex>();
				this.NumPoints = size;
				for ( int x = 0; x < this.NumPoints; x++)
				{
					this.FreqList.Add(Oflist[x]);
					this.S11.Add(OS11[x]);
					this.S12.Add(OS12[x]);
					this.S21.Add(OS21[x]);
					this.S22.Add(OS22[x]);
				}
			} else {
				throw new Exception("Element count mismatch in components to copy");
			}
		}

		public MTS2PData(MTS2PData other)
		{
			// Reads NumPoints entries from each of other's lists, so those lists must have at
			// least that many.
			this.freqlist = new List<double>();
			this.s11 = new List<FloatComplex>();
			this.s12 = new List<FloatComplex>();
			this.s21 = new List<FloatComplex>();
			this.s22 = new List<FloatComplex>();
			this.NumPoints = other.NumPoints;
			for (int x = 0; x < this.NumPoints; x++)
			{
				this.FreqList.Add(other.FreqList[x]);
				this.S11.Add(other.S11[x]);
				this.S12.Add(other.S12[x]);
				this.S21.Add(other.S21[x]);
				this.S22.Add(other.S22[x]);
			}
		}

		public MTS2PData(double[] Frequency)
		{
			// Zero-filled data on the given frequency grid, with list capacity preset to the point
			// count.
			this.NumPoints = Frequency.Length;
			this.freqlist = new List<double>(this.NumPoints);
			this.s11 = new List<FloatComplex>(this.NumPoints);
			this.s12 = new List<FloatComplex>(this.NumPoints);
			this.s21 = new List<FloatComplex>(this.NumPoints);
			this.s22 = new List<FloatComplex>(this.NumPoints);
			for (int x = 0; x < this.NumPoints; x++)
			{
				this.freqlist.Add(Frequency[x]);
				this.s11.Add(this.zeroval);
				this.s12.Add(this.zeroval);
				this.s21.Add(this.zeroval);
				this.s22.Add(this.zeroval);
			}
		}

		public MTS2PData(string filename)
		{
			int numstrings = 0;
			if (File.Exists(filename))
			{
				this.freqlist = new List<double>();
				this.s11 = new List<FloatComplex>();
				this.s12 = new List<FloatComplex>();
				this.s21 = new List<FloatComplex>();
				this.s22 = new List<FloatComplex>();
				// Any exception from loading, including an unknown unit or format, surfaces as one
				// naming the file and numstrings. numstrings then holds the number of lines
				// processed before the failing one, which is the zero-based index of that line.
				try
				{
					this.NumPoints = LoadS2PFile(filename, ref numstrings);
				} catch {
					throw new Exception("S2P file " + filename +
						" line " + numstrings.ToString() + " is corrupted");
				}
			} else {
				throw new Exception("File " + filename + " not found");
			}
		}

		public MTS2PData(List<double> freqs)
		{
			this.NumPoints = freqs.Count;
			// A final -1.0 marks the end of the list and is left out of the data.
			if (freqs[this.numpoints - 1] == -1.0)
				this.NumPoints = freqs.Count - 1;
			this.freqlist = new List<double>(this.NumPoints);
			this.s11 = new List<FloatComplex>(this.NumPoints);
			this.s12 = new List<FloatComplex>(this.NumPoints);
			this.s21 = new List<FloatComplex>(this.NumPoints);
			this.s22 = new List<FloatComplex>(this.NumPoints);
			for (int x = 0; x < this.NumPoints; x++)
			{
				this.freqlist.Add(freqs[x]);
				this.s11.Add(this.zeroval);
				this.s12.Add(this.zeroval);
				this.s21.Add(this.zeroval);
				this.s22.Add(this.zeroval);
			}
		}

		//
		// all support functions here
		//	
		public int LoadS2PFile(string filename, ref int numstrings)
		{
			// Data lines must hold nine fields. Values are stored as real/imaginary whatever the
			// file's format, and frequencies in Hz. Blank lines and lines starting with '!' or ';'
			// are skipped but still counted in numstrings.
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
						if ((line != "") && (line[0] != '!') && (line[0] != ';'))
						{
							if (line[0] == '#')				// HOLY SMOKES, USER HEADER
							{
								// '#' becomes a space, so tokens[0] is empty and the unit and
								// format sit at tokens[1] and tokens[3].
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
								this.FreqList.Add(multiplier * Convert.ToDouble(tokens[0].Replace(',', '.'), CultureInfo.InvariantCulture));
								// Columns come in the order S11, S21, S12, S22, which writes2pfile
								// repeats on output.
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
			// Tabs become spaces, then each pass halves runs of spaces until the length stops
			// changing. Four spaces become two, then one, and a third pass leaves the string
			// unchanged. A single leading or trailing space survives.
			inputline = inputline.Replace('\t', ' ');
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

		/// <summary>
		/// For DB the magnitude is 10^(dB/20): "-6.0206" with "90" degrees gives magnitude 0.5 at
		/// pi/2, about (0, 0.5). MA keeps the magnitude and only converts the angle to radians, and
		/// RI passes the numbers through. Commas are read as decimal points.
		/// </summary>
		public FloatComplex ConvertSParam(ConvMode convmode, string sx, string sy)
		{
			double r, i;
			r = this.dzero;
			i = this.dzero;
			double x = Convert.ToDouble(sx.Replace(',', '.'), CultureInfo.InvariantCulture);
			double y = Convert.ToDouble(sy.Replace(',', '.'), CultureInfo.InvariantCulture);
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

		public void writes2pfile(int convmode, string filename)
		{
			// convmode = 0 = dB/Phase
			//			  1 = Mag/Phase
			//			  2 = Real/Imaginary
			//
            String datastring = "";
			FloatComplex tempfc;
			// Stored frequencies are in Hz, so scaling by 1e-9 matches the GHZ header: 2.4e9 is
			// written as 2.400000000000.
			double multiplier = 1e-9;
			ConvMode cnvmode = (ConvMode)convmode;
			using (StreamWriter fp = new StreamWriter(filename))
			{
				fp.NewLine = System.Environment.NewLine;
				// The timestamp line starts with '!', so the loader skips it on reload.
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
				for(int x = 0; x < this.NumPoints; x++)
				{
					fp.Write("{0,0:F12}", multiplier * this.FreqList[x]);
					tempfc = ConvertSParamOut(cnvmode, this.S11[x]);
					fp.Write(formfloat(tempfc.Real));
					fp.Write(formfloat(tempfc.Imag));
					tempfc = ConvertSParamOut(cnvmode, this.S21[x]);
					fp.Write(formfloat(tempfc.Real));
					fp.Write(formfloat(tempfc.Imag));
					tempfc = ConvertSParamOut(cnvmode, this.S12[x]);
					fp.Write(formfloat(tempfc.Real));
					fp.Write(formfloat(tempfc.Imag));
					tempfc = ConvertSParamOut(cnvmode, this.S22[x]);
					fp.Write(formfloat(tempfc.Real));
					fp.WriteLine(formfloat(tempfc.Imag));
				}
			}
		}
		/// <summary>
		/// Negative numbers get one leading space and others two, so the minus sign fills the extra
		/// slot and columns line up. E8 gives eight digits after the point, in the current
		/// culture's format; the loader's comma-to-point replacement reads comma-formatted output
		/// back.
		/// </summary>
		public string formfloat(float n)
		{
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

		/// <summary>
		/// Turns a real/imaginary value into the pair for the chosen format. For DB,
		/// 10*log10(x^2+y^2) equals 20*log10 of the magnitude: (0.5, 0) gives about -6.0206 dB at 0
		/// degrees. Angles come from Atan2, so they lie between -180 and 180 degrees.
		/// </summary>
		public FloatComplex ConvertSParamOut(ConvMode convmode, FloatComplex rei)
		{
			double r, i;
			r = this.dzero;
			i = this.dzero;
			double x = rei.Real;
			double y = rei.Imag;
			// An exact zero skips Log10 and Atan2. In MA its magnitude and angle are written as 0,
			// and in DB the magnitude becomes float.MinValue.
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
			// Exchanges S11 with S22 and S12 with S21, reversing port order. S11's entries go into
			// a new list, so a list obtained earlier from S11 is no longer held by this object.
			List<FloatComplex> temp = new List<FloatComplex>(this.s11);
			this.s11 = this.s22;
			this.s22 = temp;
			temp = this.s12;
			this.s12 = this.s21;
			this.s21 = temp;
		}
	}
}
