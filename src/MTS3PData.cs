/*
 * Holds three-port S-parameter data: a frequency list plus nine complex-value lists, one per
 * parameter from S11 through S33, keyed by enum in the shared dictionary. The data either comes
 * zero-filled from a frequency grid or is parsed from a text file by LoadFile, which reads an
 * optional '#' header and then three-line data records. writeValues writes the data back out with
 * the same three-line record layout. NumPoints, freqlist and list must be set together, because
 * the writer and the parameter properties index every list by the same point position.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.PostProcessing.Calibration;

namespace Rendalor.Calibration
{
    class MTS3PData : MTSXPData, IS3PData
    {
        /// <summary>
        /// Makes one entry per frequency, and every parameter list gets zeroval at that index so
        /// all ten lists have the same length.
        /// </summary>
        public MTS3PData(double[] Frequency)
        {
            NumPoints = Frequency.Length;
            freqlist = new List<double>(NumPoints);
            list = new Dictionary<MTEnum.SparamSXPEnum, List<FloatComplex>>();
            // Uses every enum value from S11 through S33 in order as a key, so the enum's numeric
            // order sets which parameters exist.
            for (MTEnum.SparamSXPEnum i = MTEnum.SparamSXPEnum.S11; i <= MTEnum.SparamSXPEnum.S33; i++)
            {
                list.Add(i, new List<FloatComplex>());
            }
            for (int idx = 0; idx < NumPoints; idx++)
            {
                freqlist.Add(Frequency[idx]);
                foreach (KeyValuePair<MTEnum.SparamSXPEnum, List<FloatComplex>> obj in list)
                {
                    obj.Value.Add(zeroval);
                }
            }
        }   
        public MTS3PData(List<double> freqs)
        {
            NumPoints = freqs.Count;
            // A last element of -1 acts as an end marker and is left out, so the list [1e9, 2e9,
            // -1] gives two points.
            if (freqs[numpoints - 1] == -1)
            {
                NumPoints = freqs.Count - 1;
            }
            freqlist = new List<double>(NumPoints);
            list = new Dictionary<MTEnum.SparamSXPEnum, List<FloatComplex>>();
            for (MTEnum.SparamSXPEnum i = MTEnum.SparamSXPEnum.S11; i <= MTEnum.SparamSXPEnum.S33; i++)
            {
                list.Add(i, new List<FloatComplex>(NumPoints));
            }
            for (int idx = 0; idx < NumPoints; idx++)
            {
                freqlist.Add(freqs[idx]);
                foreach (KeyValuePair<MTEnum.SparamSXPEnum, List<FloatComplex>> obj in list)
                {
                    obj.Value.Add(zeroval);
                }
            }
        }   
        /// <summary>
        /// Parses the file into empty lists; any parse failure is rethrown with the counter that
        /// LoadFile had reached.
        /// </summary>
        public MTS3PData(String filename)
        {
            int numstrings = 0;
            if (File.Exists(filename))
            {
                freqlist = new List<double>();
                list = new Dictionary<MTEnum.SparamSXPEnum, List<FloatComplex>>();
                for (MTEnum.SparamSXPEnum i = MTEnum.SparamSXPEnum.S11; i <= MTEnum.SparamSXPEnum.S33; i++)
                {
                    list.Add(i, new List<FloatComplex>());
                }
                try
                {
                    NumPoints = LoadFile(filename, ref numstrings);
                }
                catch
                {
                    // numstrings is passed by ref, so it still holds LoadFile's progress after
                    // LoadFile throws.
                    throw new Exception("S3P file " + filename + " line " + numstrings.ToString() + " is corrupted");
                }
            }
            else
            {
                throw new Exception("File " + filename + " not found");
            }
        }
        public List<FloatComplex> S13
        {
            get { return list[MTEnum.SparamSXPEnum.S13]; }
            internal set { list[MTEnum.SparamSXPEnum.S13] = value; }
        }
        public List<FloatComplex> S23
        {
            get { return list[MTEnum.SparamSXPEnum.S23]; }
            internal set { list[MTEnum.SparamSXPEnum.S23] = value; }
        }
        public List<FloatComplex> S32
        {
            get { return list[MTEnum.SparamSXPEnum.S32]; }
            internal set { list[MTEnum.SparamSXPEnum.S32] = value; }
        }
        public List<FloatComplex> S31
        {
            get { return list[MTEnum.SparamSXPEnum.S31]; }
            internal set { list[MTEnum.SparamSXPEnum.S31] = value; }
        }
        public List<FloatComplex> S33
        {
            get { return list[MTEnum.SparamSXPEnum.S33]; }
            internal set { list[MTEnum.SparamSXPEnum.S33] = value; }
        }
        /// <summary>
        /// Each point becomes three output lines that follow the matrix rows: frequency with S11
        /// S12 S13, then S21 S22 S23, then S31 S32 S33, with WriteLine closing each row.
        /// </summary>
        protected override void writeValues(StreamWriter sw, double multiplier, ConvMode cnvmode)
        {
            FloatComplex tempval;
            for (int i = 0; i < NumPoints; i++)
            {
                // multiplier scales the stored frequency to the output unit, for example 0.001
                // turns 2000 Hz into 2.
                sw.Write("{0,0:F12}", (FreqList[i] * multiplier));
                tempval = ConvertSParamOut(cnvmode, S11[i]);
                sw.Write(formfloat(tempval.Real));
                sw.Write(formfloat(tempval.Imag));
                tempval = ConvertSParamOut(cnvmode, S12[i]);
                sw.Write(formfloat(tempval.Real));
                sw.Write(formfloat(tempval.Imag));
                tempval = ConvertSParamOut(cnvmode, S13[i]);
                sw.Write(formfloat(tempval.Real));
                sw.WriteLine(formfloat(tempval.Imag));
                tempval = ConvertSParamOut(cnvmode, S21[i]);
                sw.Write(formfloat(tempval.Real));
                sw.Write(formfloat(tempval.Imag));
                tempval = ConvertSParamOut(cnvmode, S22[i]);
                sw.Write(formfloat(tempval.Real));
                sw.Write(formfloat(tempval.Imag));
                tempval = ConvertSParamOut(cnvmode, S23[i]);
                sw.Write(formfloat(tempval.Real));
                sw.WriteLine(formfloat(tempval.Imag));
                tempval = ConvertSParamOut(cnvmode, S31[i]);
                sw.Write(formfloat(tempval.Real));
                sw.Write(formfloat(tempval.Imag));
                tempval = ConvertSParamOut(cnvmode, S32[i]);
                sw.Write(formfloat(tempval.Real));
                sw.Write(formfloat(tempval.Imag));
                tempval = ConvertSParamOut(cnvmode, S33[i]);
                sw.Write(formfloat(tempval.Real));
                sw.WriteLine(formfloat(tempval.Imag));
            }
        }
        /// <summary>
        /// Reads a continuation line, normalised like the main line, with a leading space so that
        /// joining it onto the previous text keeps the tokens apart.
        /// </summary>
        private string ReadLine(StreamReader reader)
        {
            String line = reader.ReadLine();
            line = line.Trim().ToUpper();
            line = CrunchLine(line);
            return (" "+line);
        }
        /// <summary>
        /// Returns the number of data records parsed; FreqList and the nine parameter lists grow by
        /// one entry per record.
        /// </summary>
        public override int LoadFile(String filename, ref int numstrings)
        {
            int tempcount = 0;
            const string space = " ";
            char[] delimas = space.ToCharArray();
            string[] temps = null;
            string line = null;
            ConvMode cnvmode = ConvMode.MagPhase;
            StreamReader sr = new StreamReader(filename);
            using (sr)
            {
                bool finished = false;
                // Without a header, frequencies are taken as GHz and values as magnitude/angle
                // pairs.
                double freqcnv = 1e9;
                while (!finished)
                {
                    line = sr.ReadLine();
                    if (line == null)
                    {
                        finished = true;
                    }
                    else
                    {
                        line = line.Trim().ToUpper();
                        // Skips blank lines and lines that begin with '!' or ';'.
                        if (!(line == "") && (line[0] != '!') && (line[0] != ';'))
                        {
                            if (line[0] == '#')
                            {
                                line = line.Replace('#', ' ');
                                line = CrunchLine(line);
                                // For a header such as "# GHZ S MA R 50", index 1 must hold the
                                // unit and index 3 the format; other tokens are ignored.
                                temps = line.Split(delimas);
                                line = temps[1];
                                if (line == "HZ") { freqcnv = 1; }
                                else if (line == "KHZ") { freqcnv = 1000; }
                                else if (line == "MHZ") { freqcnv = 1e6; }
                                else if (line == "GHZ") { freqcnv = 1e9; }
                                else { throw new Exception(""); }
                                line = temps[3];
                                if (line == "DB") { cnvmode = ConvMode.LogMagPhase; }
                                else if (line == "MA") { cnvmode = ConvMode.MagPhase; }
                                else if (line == "RI") { cnvmode = ConvMode.RealImag; }
                                else { throw new Exception(""); }
                            }
                            else
                            {
                                // A data record spans this line and the next two, which ReadLine
                                // pulls in directly.
                                tempcount++;
                                line += ReadLine(sr);
                                line += ReadLine(sr);
                                line = CrunchLine(line);
                                temps = line.Split(delimas);
                                // A record needs 19 tokens: the frequency and then a real pair for
                                // each of the nine parameters, in row order.
                                if (temps.Length != 19) { throw new Exception(""); }
                                // Commas become dots before parsing with the invariant culture, so
                                // "1,5" reads as 1.5 and is then scaled, giving 1.5e9 for GHZ.
                                FreqList.Add(freqcnv * Convert.ToDouble(temps[0].Replace(',', '.'), CultureInfo.InvariantCulture));
                                S11.Add(ConvertSParam(cnvmode, temps[1], temps[2]));
                                S12.Add(ConvertSParam(cnvmode, temps[3], temps[4]));
                                S13.Add(ConvertSParam(cnvmode, temps[5], temps[6]));
                                S21.Add(ConvertSParam(cnvmode, temps[7], temps[8]));
                                S22.Add(ConvertSParam(cnvmode, temps[9], temps[10]));
                                S23.Add(ConvertSParam(cnvmode, temps[11], temps[12]));
                                S31.Add(ConvertSParam(cnvmode, temps[13], temps[14]));
                                S32.Add(ConvertSParam(cnvmode, temps[15], temps[16]));
                                S33.Add(ConvertSParam(cnvmode, temps[17], temps[18]));
                            }
                        }
                        // Counts each line read by the outer loop, comment and header lines
                        // included; the two continuation lines of a record are not added here.
                        numstrings += 1;
                    }
                }
            }

            return tempcount;
        }

    }
}
