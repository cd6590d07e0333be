/*
 * Holds one-port data: a frequency list plus one S11 list, either zero-filled over a given
 * frequency grid or parsed from a text file. Parsing runs through LoadFile, which uses the
 * inherited CrunchLine and ConvertSParam and appends to FreqList and S11 in step. Writing goes
 * through the inherited writesFile, which writes the header and then calls this class's
 * writeValues. Every constructor creates freqlist and the dictionary before anything is added,
 * because the S11 getter reads a dictionary entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing.Calibration;

namespace Rendalor.Calibration
{
	/// <summary>
	/// Summary description for MTS1PDATA
	/// </summary>
	class MTS1PData : MTSXPData, IS1PData
	{
		/// <summary>
		/// Creates one list per enum value from zero through S11 and pads each with a zero per
		/// frequency, so every list has NumPoints entries aligned with FreqList.
		/// </summary>
		public MTS1PData(double[] Frequency)
		{
			this.NumPoints = Frequency.Length;
			this.freqlist = new List<double>(this.NumPoints);
			this.list = new Dictionary<SparamSXPEnum, List<FloatComplex>>();
			for (SparamSXPEnum index = 0; index <= SparamSXPEnum.S11; ++index)
				this.list.Add(index, new List<FloatComplex>());
			for (int x = 0; x < this.NumPoints; ++x)
			{
				this.freqlist.Add(Frequency[x]);
				foreach (KeyValuePair<SparamSXPEnum, List<FloatComplex>> kvp in this.list)
				{ kvp.Value.Add(this.zeroval); }
			}
		}

		public MTS1PData(List<double> freqs)
		{
			this.NumPoints = freqs.Count;
			// A trailing -1.0 is treated as an end marker and dropped: {1e9, 2e9, -1.0} gives
			// NumPoints 2.
			if (freqs[this.numpoints - 1] == -1.0)
				this.NumPoints = freqs.Count - 1;
			this.freqlist = new List<double>(this.NumPoints);
			this.list = new Dictionary<SparamSXPEnum, List<FloatComplex>>();
			for (SparamSXPEnum index = 0; index <= SparamSXPEnum.S11; ++index)
				this.list.Add(index, new List<FloatComplex>(this.NumPoints));
			for (int x = 0; x < this.NumPoints; ++x)
			{
				this.freqlist.Add(freqs[x]);
				foreach (KeyValuePair<SparamSXPEnum, List<FloatComplex>> kvp in this.list)
				{ kvp.Value.Add(this.zeroval); }
			}		
		}

		public MTS1PData(string filename)
		{
			int numstrings = 0;
			if (File.Exists(filename))
			{
				this.freqlist = new List<double>();
				this.list = new Dictionary<SparamSXPEnum,List<FloatComplex>>();
				for (SparamSXPEnum index = 0; index <= SparamSXPEnum.S11; ++index)
					this.list.Add(index, new List<FloatComplex>());
				// Any parse exception is replaced by one naming the file and numstrings, which is
				// the count of lines fully handled before the failing one, blank and comment lines
				// included.
				try
				{
					this.NumPoints = LoadFile(filename, ref numstrings);
				}
				catch
				{
					throw new Exception("S1P file " + filename +
						" line " + numstrings.ToString() + " is corrupted");
				}
			}
			else { throw new Exception("File " + filename + " not found"); }

		}

		/// <summary>
		/// Writes one row per point: the frequency scaled by multiplier, then S11 converted to the
		/// requested format.
		/// </summary>
		protected override void writeValues(StreamWriter sw, double multiplier, ConvMode cnvmode)
		{
			FloatComplex tempfc;
			int size = this.NumPoints;
			for (int x = 0; x < size; ++x)
			{
				sw.Write("{0,0:F12}", multiplier * this.FreqList[x]);
				tempfc = ConvertSParamOut(cnvmode, this.S11[x]);
				sw.Write(formfloat(tempfc.Real));
				sw.WriteLine(formfloat(tempfc.Imag));
			}
		}

		public override int LoadFile(string filename, ref int numstrings)
		{
			// A '#' header sets the frequency unit and value format for the lines after it. Each
			// data line must have exactly three fields: the frequency, then the two parts of S11.
			// Returns the number of data lines.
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
								// Replacing '#' leaves a leading space, so after the split
								// tokens[0] is empty. "# MHZ S DB R 50" gives "", "MHZ", "S",
								// "DB", so the unit is tokens[1] and the format is tokens[3].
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
								if (tokens.Length != 3)
									throw new Exception();					// WRONG NUMBER OF VALUES, SOMETHING WRONG
								// Frequencies are stored in Hz: "2,5" under a GHZ header becomes
								// 2.5 times 1e9.
								this.FreqList.Add(multiplier * Convert.ToDouble(tokens[0].Replace(',', '.'), CultureInfo.InvariantCulture));
								this.S11.Add(ConvertSParam(cnvmode, tokens[1], tokens[2]));
							}
						}
						numstrings++;
					}
				}
			}
			return stepcount;
		}
	}
}
