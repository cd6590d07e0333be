/*
 * Builds lists and lookups of calibration error terms, and writes debug text files of complex data
 * keyed by frequency. The get_T_Term overloads turn an integer code, or a row/column pair from 1
 * to 4, into an ErrorTerms value. The Load_Calc_Derive_Terms overloads return a new list of the
 * terms that apply to a port setup. Every file writer does nothing unless the DJ_DEBUG flag is
 * set. When it is set, each writer creates a DJData folder on C:\ and writes one tab-separated
 * line per point. The write4 and write4A methods send all sixteen S-parameters of a four-port data
 * set through the subfolder writer, one file each.
 */
using System.IO;
using System.Collections.Generic;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic.PostProcessing.Calibration;
using ELEMENT = AC_MiddleTierPublic.MTEnum;
namespace Rendalor.Calibration
{
    public partial class BaseCal
    {


        /// <summary>
        /// Maps a single integer code to an error term. Some codes are literals and some are
        /// ET-named constants. Any code that matches no case returns Directivity.
        /// </summary>
        protected ELEMENT.ErrorTerms get_T_Term(int x)
        {
            // Directivity is the fallback. A code that matches no case cannot be told apart from
            // one that really maps to Directivity.
            ELEMENT.ErrorTerms T = ELEMENT.ErrorTerms.Directivity;

            // C# requires every case label to be a distinct compile-time constant. So none of the
            // ET constants can share a value with the literal codes 2, 3, 8, 9, 15 or 17, or with
            // each other.
            switch (x)
            {
                case 9: T = ELEMENT.ErrorTerms.DirectivityRev; break;
                case 15: T = ELEMENT.ErrorTerms.SourceMatch12; break;
                case ET14: T = ELEMENT.ErrorTerms.ReflectionPort4; break;
                case 3: T = ELEMENT.ErrorTerms.SourceMatch21; break;
                case ET23: T = ELEMENT.ErrorTerms.Cal3LoadMatch; break;
                case ET24: T = ELEMENT.ErrorTerms.Cal4LoadMatch; break;
                case ET31: T = ELEMENT.ErrorTerms.Transmission31; break;
                case ET32: T = ELEMENT.ErrorTerms.Transmission32; break;
                case ET34: T = ELEMENT.ErrorTerms.Transmission34; break;
                case ET41: T = ELEMENT.ErrorTerms.Transmission41; break;
                case ET42: T = ELEMENT.ErrorTerms.Transmission42; break;
                case ET43: T = ELEMENT.ErrorTerms.Transmission43; break;
                // Code 2 gives the same value as the fallback. Its case only makes that mapping
                // explicit.
                case 2: T = ELEMENT.ErrorTerms.Directivity; break;
                case 8: T = ELEMENT.ErrorTerms.SourceMatchRev; break;
                case 17: T = ELEMENT.ErrorTerms.Transmission13; break;
                case ET44: T = ELEMENT.ErrorTerms.Cal4LoadMatchRev; break;
            }
            return T;
        }

        /// <summary>
        /// Maps a row x and column y, each 1 to 4, to an error term as a 4x4 grid. An x or y
        /// outside 1..4 falls through every branch and returns Directivity.
        /// </summary>
        protected ELEMENT.ErrorTerms get_T_Term(int x, int y)
        {
            // The fallback is Directivity, which is also what the grid holds at (1,1). For
            // example, (1,1) and (5,9) both return Directivity.
            ELEMENT.ErrorTerms T = ELEMENT.ErrorTerms.Directivity;

            switch (x)
            {
                // In row 1, columns 1 to 4 give Directivity, DirectivityRev, SourceMatch12 and
                // ReflectionPort4.
                case 1:
                    if (y == 1)
                    {
                        T = ELEMENT.ErrorTerms.Directivity;
                    }
                    else if (y == 2)
                    {
                        T = ELEMENT.ErrorTerms.DirectivityRev;
                    }
                    else if (y == 3)
                    {
                        T = ELEMENT.ErrorTerms.SourceMatch12;
                    }
                    else if (y == 4)
                    {
                        T = ELEMENT.ErrorTerms.ReflectionPort4;
                    }
                    break;
                case 2:
                    if (y == 1)
                    {
                        T = ELEMENT.ErrorTerms.SourceMatch21;
                    }
                    else if (y == 2)
                    {
                        T = ELEMENT.ErrorTerms.SourceMatchRev;
                    }
                    else if (y == 3)
                    {
                        T = ELEMENT.ErrorTerms.Cal3LoadMatch;
                    }
                    else if (y == 4)
                    {
                        T = ELEMENT.ErrorTerms.Cal4LoadMatch;
                    }
                    break;
                // Row 3 holds the grid cell where the name does not follow the row/column digits.
                // (3,3) returns Transmission13, while (3,1), (3,2) and (3,4) return
                // Transmission31, Transmission32 and Transmission34.
                case 3:
                    if (y == 1)
                    {
                        T = ELEMENT.ErrorTerms.Transmission31;
                    }
                    else if (y == 2)
                    {
                        T = ELEMENT.ErrorTerms.Transmission32;
                    }
                    else if (y == 3)
                    {
                        T = ELEMENT.ErrorTerms.Transmission13;
                    }
                    else if (y == 4)
                    {
                        T = ELEMENT.ErrorTerms.Transmission34;
                    }
                    break;
                // Row 4 ends with (4,4) returning Cal4LoadMatchRev. That term appears in neither
                // Load_Calc_Derive_Terms list, and neither does Directivity at (1,1).
                case 4:
                    if (y == 1)
                    {
                        T = ELEMENT.ErrorTerms.Transmission41;
                    }
                    else if (y == 2)
                    {
                        T = ELEMENT.ErrorTerms.Transmission42;
                    }
                    else if (y == 3)
                    {
                        T = ELEMENT.ErrorTerms.Transmission43;
                    }
                    else if (y == 4)
                    {
                        T = ELEMENT.ErrorTerms.Cal4LoadMatchRev;
                    }
                    break;
            }
            return T;
        }

        /// <summary>
        /// Returns the full set of sixteen derived terms. It has the same contents and order as the
        /// Eight_Term case of the overload below. A new list is built on each call, so a caller can
        /// change it without affecting later calls.
        /// </summary>
        protected List<ELEMENT.ErrorTerms> Load_Calc_Derive_Terms()
        {
            // A capacity of 16 matches the number of Add calls exactly, so the list never has to
            // grow.
            var workBuf = new List<ELEMENT.ErrorTerms>(16);
            workBuf.Add(ELEMENT.ErrorTerms.Leakage12);
            workBuf.Add(ELEMENT.ErrorTerms.Directivity2);
            workBuf.Add(ELEMENT.ErrorTerms.Leakage34);
            workBuf.Add(ELEMENT.ErrorTerms.Leakage14);
            workBuf.Add(ELEMENT.ErrorTerms.DirectivityRev);
            workBuf.Add(ELEMENT.ErrorTerms.SourceMatch12);
            workBuf.Add(ELEMENT.ErrorTerms.ReflectionPort4);
            workBuf.Add(ELEMENT.ErrorTerms.SourceMatch21);
            workBuf.Add(ELEMENT.ErrorTerms.Cal3LoadMatch);
            workBuf.Add(ELEMENT.ErrorTerms.Cal4LoadMatch);
            workBuf.Add(ELEMENT.ErrorTerms.Transmission31);
            workBuf.Add(ELEMENT.ErrorTerms.Transmission32);
            workBuf.Add(ELEMENT.ErrorTerms.Transmission34);
            workBuf.Add(ELEMENT.ErrorTerms.Transmission41);
            workBuf.Add(ELEMENT.ErrorTerms.Transmission42);
            workBuf.Add(ELEMENT.ErrorTerms.Transmission43);
            return workBuf;
        }

        /// <summary>
        /// Returns the terms to derive for a given port setup. Each two-port case lists four terms.
        /// Each three-port case is exactly the union of its three two-port lists. Eight_Term is the
        /// union of all six two-port lists.
        /// </summary>
        protected List<ELEMENT.ErrorTerms> Load_Calc_Derive_Terms(ELEMENT.CalPort myPort)
        {
            var list = new List<ELEMENT.ErrorTerms>(16);
            switch (myPort)
            {
                // Trace of the 16 terms: six pair lists of 4 give 24 entries. Leakage12,
                // Directivity2, Leakage34 and Leakage14 each appear in three pair lists, so 24 − 8
                // = 16 distinct terms.
                case ELEMENT.CalPort.Eight_Term:
                    list.Add(ELEMENT.ErrorTerms.Leakage12);
                    list.Add(ELEMENT.ErrorTerms.Directivity2);
                    list.Add(ELEMENT.ErrorTerms.Leakage34);
                    list.Add(ELEMENT.ErrorTerms.Leakage14);
                    list.Add(ELEMENT.ErrorTerms.DirectivityRev);
                    list.Add(ELEMENT.ErrorTerms.SourceMatch12);
                    list.Add(ELEMENT.ErrorTerms.ReflectionPort4);
                    list.Add(ELEMENT.ErrorTerms.SourceMatch21);
                    list.Add(ELEMENT.ErrorTerms.Cal3LoadMatch);
                    list.Add(ELEMENT.ErrorTerms.Cal4LoadMatch);
                    list.Add(ELEMENT.ErrorTerms.Transmission31);
                    list.Add(ELEMENT.ErrorTerms.Transmission32);
                    list.Add(ELEMENT.ErrorTerms.Transmission34);
                    list.Add(ELEMENT.ErrorTerms.Transmission41);
                    list.Add(ELEMENT.ErrorTerms.Transmission42);
                    list.Add(ELEMENT.ErrorTerms.Transmission43);
                    break;
                // Union of the 12, 14 and 24 pair lists. 12 gives Leakage12, Directivity2,
                // DirectivityRev and SourceMatch21. 14 adds Leakage14, ReflectionPort4 and
                // Transmission41. 24 adds Cal4LoadMatch and Transmission42. That makes 9 terms.
                case ELEMENT.CalPort.Three_Port_124:
                    list.Add(ELEMENT.ErrorTerms.Leakage12);
                    list.Add(ELEMENT.ErrorTerms.Directivity2);
                    list.Add(ELEMENT.ErrorTerms.Leakage14);
                    list.Add(ELEMENT.ErrorTerms.DirectivityRev);
                    list.Add(ELEMENT.ErrorTerms.ReflectionPort4);
                    list.Add(ELEMENT.ErrorTerms.SourceMatch21);
                    list.Add(ELEMENT.ErrorTerms.Cal4LoadMatch);
                    list.Add(ELEMENT.ErrorTerms.Transmission41);
                    list.Add(ELEMENT.ErrorTerms.Transmission42);
                    break;
                // Union of the 12, 13 and 23 pair lists: 4 + 3 + 2 new terms = 9. The order groups
                // leakage and directivity terms first, not pair by pair.
                case ELEMENT.CalPort.Three_Port_123:
                    list.Add(ELEMENT.ErrorTerms.Leakage12);
                    list.Add(ELEMENT.ErrorTerms.Directivity2);
                    list.Add(ELEMENT.ErrorTerms.Leakage34);
                    list.Add(ELEMENT.ErrorTerms.DirectivityRev);
                    list.Add(ELEMENT.ErrorTerms.SourceMatch12);
                    list.Add(ELEMENT.ErrorTerms.SourceMatch21);
                    list.Add(ELEMENT.ErrorTerms.Cal3LoadMatch);
                    list.Add(ELEMENT.ErrorTerms.Transmission31);
                    list.Add(ELEMENT.ErrorTerms.Transmission32);
                    break;
                // Union of the 13, 14 and 34 pair lists, 9 terms. It has no Directivity2 because
                // none of those three pairs includes port 2's directivity entry.
                case ELEMENT.CalPort.Three_Port_134:
                    list.Add(ELEMENT.ErrorTerms.Leakage12);
                    list.Add(ELEMENT.ErrorTerms.Leakage34);
                    list.Add(ELEMENT.ErrorTerms.Leakage14);
                    list.Add(ELEMENT.ErrorTerms.SourceMatch12);
                    list.Add(ELEMENT.ErrorTerms.ReflectionPort4);
                    list.Add(ELEMENT.ErrorTerms.Transmission31);
                    list.Add(ELEMENT.ErrorTerms.Transmission34);
                    list.Add(ELEMENT.ErrorTerms.Transmission41);
                    list.Add(ELEMENT.ErrorTerms.Transmission43);
                    break;
                // Union of the 23, 24 and 34 pair lists, 9 terms. It has no Leakage12 because none
                // of these pairs includes port 1.
                case ELEMENT.CalPort.Three_Port_234:
                    list.Add(ELEMENT.ErrorTerms.Directivity2);
                    list.Add(ELEMENT.ErrorTerms.Leakage34);
                    list.Add(ELEMENT.ErrorTerms.Leakage14);
                    list.Add(ELEMENT.ErrorTerms.Cal3LoadMatch);
                    list.Add(ELEMENT.ErrorTerms.Cal4LoadMatch);
                    list.Add(ELEMENT.ErrorTerms.Transmission32);
                    list.Add(ELEMENT.ErrorTerms.Transmission34);
                    list.Add(ELEMENT.ErrorTerms.Transmission42);
                    list.Add(ELEMENT.ErrorTerms.Transmission43);

                    break;
                // Each two-port case lists its two leakage/directivity terms first, then a match
                // term, then a transmission term.
                case ELEMENT.CalPort.Two_Forward_12:
                    list.Add(ELEMENT.ErrorTerms.Leakage12);
                    list.Add(ELEMENT.ErrorTerms.Directivity2);
                    list.Add(ELEMENT.ErrorTerms.DirectivityRev);
                    list.Add(ELEMENT.ErrorTerms.SourceMatch21);
                    break;
                case ELEMENT.CalPort.Two_Forward_13:
                    list.Add(ELEMENT.ErrorTerms.Leakage12);
                    list.Add(ELEMENT.ErrorTerms.Leakage34);
                    list.Add(ELEMENT.ErrorTerms.SourceMatch12);
                    list.Add(ELEMENT.ErrorTerms.Transmission31);
                    break;
                case ELEMENT.CalPort.Two_Forward_14:
                    list.Add(ELEMENT.ErrorTerms.Leakage12);
                    list.Add(ELEMENT.ErrorTerms.Leakage14);
                    list.Add(ELEMENT.ErrorTerms.ReflectionPort4);
                    list.Add(ELEMENT.ErrorTerms.Transmission41);
                    break;
                case ELEMENT.CalPort.Two_Forward_23:
                    list.Add(ELEMENT.ErrorTerms.Directivity2);
                    list.Add(ELEMENT.ErrorTerms.Leakage34);
                    list.Add(ELEMENT.ErrorTerms.Cal3LoadMatch);
                    list.Add(ELEMENT.ErrorTerms.Transmission32);
                    break;
                case ELEMENT.CalPort.Two_Forward_24:
                    list.Add(ELEMENT.ErrorTerms.Directivity2);
                    list.Add(ELEMENT.ErrorTerms.Leakage14);
                    list.Add(ELEMENT.ErrorTerms.Cal4LoadMatch);
                    list.Add(ELEMENT.ErrorTerms.Transmission42);
                    break;
                case ELEMENT.CalPort.Two_Forward_34:
                    list.Add(ELEMENT.ErrorTerms.Leakage34);
                    list.Add(ELEMENT.ErrorTerms.Leakage14);
                    list.Add(ELEMENT.ErrorTerms.Transmission34);
                    list.Add(ELEMENT.ErrorTerms.Transmission43);
                    break;

            }
            // Any CalPort without a case here returns an empty list rather than null. This
            // includes the single-port Forward_1 to Forward_4 values.
            return list;
        }

        #region Debug

        /// <summary>
        /// Turns a port setup into the digits of its ports, used for debug naming. For example,
        /// Two_Forward_24 gives "24". Three-port and eight-term values hit the default and come
        /// back as "1", the same as Forward_1.
        /// </summary>
        private string strPortConvert(ELEMENT.CalPort myPort)
        {
            var ss = "1";
            switch (myPort)
            {
                case ELEMENT.CalPort.Forward_1:
                    ss = "1";
                    break;
                case ELEMENT.CalPort.Forward_2:
                    ss = "2";
                    break;
                case ELEMENT.CalPort.Forward_3:
                    ss = "3";
                    break;
                case ELEMENT.CalPort.Forward_4:
                    ss = "4";
                    break;
                case ELEMENT.CalPort.Two_Forward_12:
                    ss = "12";
                    break;
                case ELEMENT.CalPort.Two_Forward_13:
                    ss = "13";
                    break;
                case ELEMENT.CalPort.Two_Forward_14:
                    ss = "14";
                    break;
                case ELEMENT.CalPort.Two_Forward_23:
                    ss = "23";
                    break;
                case ELEMENT.CalPort.Two_Forward_24:
                    ss = "24";
                    break;
                case ELEMENT.CalPort.Two_Forward_34:
                    ss = "34";
                    break;
                // Unlisted values keep the initial "1", so the result alone does not tell them
                // apart from Forward_1.
                default: break;

            }
            return ss;
        }

        /// <summary>
        /// Writes one complex list against the class's Freq values. Line ii is Freq[ii], then the
        /// real and imaginary parts, separated by tabs. It runs for NPoints lines, so both data and
        /// Freq need at least NPoints entries or indexing throws.
        /// </summary>
        private void writeStandard(string param, List<FloatComplex> data)
        {
            if (DJ_DEBUG)
            {
                string dir_name = @"C:\";
                // The existence check and the create use the same C:\DJData path. CreateDirectory
                // does not fail if the folder already exists.
                if (!Directory.Exists(dir_name + "DJData"))
                {
                    Directory.CreateDirectory(dir_name + @"DJData");
                }
                string dir = dir_name + @"\DJData\";
                // The StreamWriter(string) constructor replaces any existing file of the same
                // name. Repeated calls with one param keep only the last write.
                StreamWriter sw = new StreamWriter(dir + param + ".txt");
                for (int ii = 0; ii < NPoints; ii++)
                {
                    sw.WriteLine("{0}\t{1}\t{2}", Freq[ii], data[ii].Real, data[ii].Imag);
                }
                sw.Close();
            }
        }
        /// <summary>
        /// Writes real-valued data against a caller-supplied frequency list, two columns per line.
        /// The count comes from cfreq, so data must have at least as many entries.
        /// </summary>
        private void writeStandard(string param, List<double> cfreq, List<double> data)
        {
            if (DJ_DEBUG)
            {
                string dir_name = @"C:\";
                if (!Directory.Exists(dir_name + "DJData"))
                {
                    Directory.CreateDirectory(dir_name + @"DJData");
                }
                string dir = dir_name + @"\DJData\";
                StreamWriter sw = new StreamWriter(dir + param + ".txt");
                for (int ii = 0; ii < cfreq.Count; ii++)
                {
                    sw.WriteLine("{0}\t{1}", cfreq[ii], data[ii]);
                }
                sw.Close();
            }
        }

        /// <summary>
        /// Like the list writer, but it nests the output under a subdir of DJData. write4 and
        /// write4A use it to put sixteen S-parameter files in one folder.
        /// </summary>
        private void writeStandard(string param, string subdir, List<double> cfreq, List<FloatComplex> data)
        {
            if (DJ_DEBUG)
            {
                string dir_name = @"C:\";
                if (!Directory.Exists(dir_name + "DJData" + @"\" + subdir))
                {
                    // CreateDirectory also creates any missing parent folders. So DJData and
                    // subdir are both made in one call, and subdir itself may contain further
                    // separators.
                    Directory.CreateDirectory(dir_name + @"DJData\" + subdir);
                }
                string dir = dir_name + @"\DJData\" + subdir + @"\";
                StreamWriter sw = new StreamWriter(dir + param + ".txt");
                for (int ii = 0; ii < cfreq.Count; ii++)
                {
                    sw.WriteLine("{0}\t{1}\t{2}", cfreq[ii], data[ii].Real, data[ii].Imag);
                }
                sw.Close();
            }
        }

        /// <summary>
        /// The row count comes from data, not from the frequency list. myFreq must have at least
        /// data.Count entries.
        /// </summary>
        private void writeNEStandard(string param, List<FloatComplex> data, List<double> myFreq)
        {
            if (DJ_DEBUG)
            {
                string dir_name = @"C:\";
                if (!Directory.Exists(dir_name + "DJData"))
                {
                    Directory.CreateDirectory(dir_name + @"DJData");
                }
                string dir = dir_name + @"\DJData\";
                StreamWriter sw = new StreamWriter(dir + param + ".txt");
                for (int ii = 0; ii < data.Count; ii++)
                {
                    sw.WriteLine("{0}\t{1}\t{2}", myFreq[ii], data[ii].Real, data[ii].Imag);
                }
                sw.Close();
            }
        }
        /// <summary>
        /// Writes mycount points whose frequencies are looked up indirectly. Entry ii of data pairs
        /// with myFreq at channelAccessPoint.FrequencyIndexes[ii], so data holds a compacted subset
        /// of the frequency grid.
        /// </summary>
        private void writeRotation(string param, List<FloatComplex> data, List<double> myFreq, int mycount)
        {
            if (DJ_DEBUG)
            {
                string dir_name = @"C:\";
                if (!Directory.Exists(dir_name + "DJData"))
                {
                    Directory.CreateDirectory(dir_name + @"DJData");
                }
                string dir = dir_name + @"\DJData\";
                StreamWriter sw = new StreamWriter(dir + param + ".txt");
                for (int ii = 0; ii < mycount; ii++)
                {
                    sw.WriteLine("{0}\t{1}\t{2}",
                        myFreq[channelAccessPoint.FrequencyIndexes[ii]],
                        data[ii].Real, data[ii].Imag);
                }
                sw.Close();
            }
        }

        /// <summary>
        /// A DoubleComplexVector version of the NPoints writer. It is protected, unlike most
        /// writers here, so derived calibration classes can dump NMath vectors against Freq.
        /// </summary>
        protected void writeStandard(string param, DoubleComplexVector data)
        {
            if (DJ_DEBUG)
            {
                string dir_name = @"C:\";
                if (!Directory.Exists(dir_name + "DJData"))
                {
                    Directory.CreateDirectory(dir_name + @"DJData");
                }
                string dir = dir_name + @"\DJData\";
                StreamWriter sw = new StreamWriter(dir + param + ".txt");
                for (int ii = 0; ii < NPoints; ii++)
                {
                    sw.WriteLine("{0}\t{1}\t{2}", Freq[ii], data[ii].Real, data[ii].Imag);
                }
                sw.Close();
            }
        }

        /// <summary>
        /// The same as the double-precision version but for FloatComplexVector. Each element's Real
        /// and Imag are written as they are.
        /// </summary>
        protected void writeStandard(string param, FloatComplexVector data)
        {
            if (DJ_DEBUG)
            {
                string dir_name = @"C:\";
                if (!Directory.Exists(dir_name + "DJData"))
                {
                    Directory.CreateDirectory(dir_name + @"DJData");
                }
                string dir = dir_name + @"\DJData\";
                StreamWriter sw = new StreamWriter(dir + param + ".txt");
                for (int ii = 0; ii < NPoints; ii++)
                {
                    sw.WriteLine("{0}\t{1}\t{2}", Freq[ii], data[ii].Real, data[ii].Imag);
                }
                sw.Close();
            }
        }

        /// <summary>
        /// Takes its frequencies from an array. The row count is dfreq.Length, so data must have at
        /// least that many elements.
        /// </summary>
        private void writeStandard(string param, DoubleComplexVector data, double[] dfreq)
        {
            if (DJ_DEBUG)
            {
                string dir_name = @"C:\";
                if (!Directory.Exists(dir_name + "DJData"))
                {
                    Directory.CreateDirectory(dir_name + @"DJData");
                }
                string dir = dir_name + @"\DJData\";
                StreamWriter sw = new StreamWriter(dir + param + ".txt");
                for (int ii = 0; ii < dfreq.Length; ii++)
                {
                    sw.WriteLine("{0}\t{1}\t{2}", dfreq[ii], data[ii].Real, data[ii].Imag);
                }
                sw.Close();
            }
        }

        /// <summary>
        /// The same as the array version, but with a List of frequencies and the count taken from
        /// dfreq.Count.
        /// </summary>
        private void writeStandard(string param, DoubleComplexVector data, List<double> dfreq)
        {
            if (DJ_DEBUG)
            {
                string dir_name = @"C:\";
                if (!Directory.Exists(dir_name + "DJData"))
                {
                    Directory.CreateDirectory(dir_name + @"DJData");
                }
                string dir = dir_name + @"\DJData\";
                StreamWriter sw = new StreamWriter(dir + param + ".txt");
                for (int ii = 0; ii < dfreq.Count; ii++)
                {
                    sw.WriteLine("{0}\t{1}\t{2}", dfreq[ii], data[ii].Real, data[ii].Imag);
                }
                sw.Close();
            }
        }

        /// <summary>
        /// Writes a single labelled line instead of a table. For example, ("idx", "start", 3, 7)
        /// writes "start:\t3\t7" to idx.txt.
        /// </summary>
        private void writeDebug(string param, string param1, int data1, int data2)
        {
            if (DJ_DEBUG)
            {
                string dir_name = @"C:\";
                if (!Directory.Exists(dir_name + "DJData"))
                {
                    Directory.CreateDirectory(dir_name + @"DJData");
                }
                string dir = dir_name + @"\DJData\";
                StreamWriter sw = new StreamWriter(dir + param + ".txt");
                sw.WriteLine("{0}:\t{1}\t{2}", param1, data1, data2);
                sw.Close();
            }
        }

        public void write4(string myDir, string myS4PFile)
        {
            // myDir and myS4PFile are joined with plain concatenation, so myDir must already end
            // with a path separator. The file is loaded even when DJ_DEBUG is off and no writes
            // happen.
            MTS4PData SA = new MTS4PData(myDir + myS4PFile);
            // Cuts the last four characters. For example, "dut.s4p" gives subdir "dut". A name
            // shorter than four characters makes Substring throw.
            string subdir = myS4PFile.Substring(0, myS4PFile.Length - 4);
            writeStandard("s11", subdir, SA.FreqList, SA.S11);
            writeStandard("s12", subdir, SA.FreqList, SA.S12);
            writeStandard("s13", subdir, SA.FreqList, SA.S13);
            writeStandard("s14", subdir, SA.FreqList, SA.S14);
            writeStandard("s21", subdir, SA.FreqList, SA.S21);
            writeStandard("s22", subdir, SA.FreqList, SA.S22);
            writeStandard("s23", subdir, SA.FreqList, SA.S23);
            writeStandard("s24", subdir, SA.FreqList, SA.S24);
            writeStandard("s31", subdir, SA.FreqList, SA.S31);
            writeStandard("s32", subdir, SA.FreqList, SA.S32);
            writeStandard("s33", subdir, SA.FreqList, SA.S33);
            writeStandard("s34", subdir, SA.FreqList, SA.S34);
            writeStandard("s41", subdir, SA.FreqList, SA.S41);
            writeStandard("s42", subdir, SA.FreqList, SA.S42);
            writeStandard("s43", subdir, SA.FreqList, SA.S43);
            writeStandard("s44", subdir, SA.FreqList, SA.S44);
        }

        /// <summary>
        /// Dumps already-loaded four-port data. All sixteen files go to the fixed subfolder
        /// C:\DJData\results, so each call overwrites the previous dump there.
        /// </summary>
        public void write4(string myDir, IS4PData SA)
        {
            string subdir = "results";
            writeStandard("s11", subdir, SA.FreqList, SA.S11);
            writeStandard("s12", subdir, SA.FreqList, SA.S12);
            writeStandard("s13", subdir, SA.FreqList, SA.S13);
            writeStandard("s14", subdir, SA.FreqList, SA.S14);
            writeStandard("s21", subdir, SA.FreqList, SA.S21);
            writeStandard("s22", subdir, SA.FreqList, SA.S22);
            writeStandard("s23", subdir, SA.FreqList, SA.S23);
            writeStandard("s24", subdir, SA.FreqList, SA.S24);
            writeStandard("s31", subdir, SA.FreqList, SA.S31);
            writeStandard("s32", subdir, SA.FreqList, SA.S32);
            writeStandard("s33", subdir, SA.FreqList, SA.S33);
            writeStandard("s34", subdir, SA.FreqList, SA.S34);
            writeStandard("s41", subdir, SA.FreqList, SA.S41);
            writeStandard("s42", subdir, SA.FreqList, SA.S42);
            writeStandard("s43", subdir, SA.FreqList, SA.S43);
            writeStandard("s44", subdir, SA.FreqList, SA.S44);
        }

        /// <summary>
        /// Like the results version, but the subfolder under C:\DJData is taken from myDir.
        /// Different calls can keep separate dumps by passing different names.
        /// </summary>
        public void write4A(string myDir, IS4PData SA)
        {
            string subdir = myDir;
            writeStandard("s11", subdir, SA.FreqList, SA.S11);
            writeStandard("s12", subdir, SA.FreqList, SA.S12);
            writeStandard("s13", subdir, SA.FreqList, SA.S13);
            writeStandard("s14", subdir, SA.FreqList, SA.S14);
            writeStandard("s21", subdir, SA.FreqList, SA.S21);
            writeStandard("s22", subdir, SA.FreqList, SA.S22);
            writeStandard("s23", subdir, SA.FreqList, SA.S23);
            writeStandard("s24", subdir, SA.FreqList, SA.S24);
            writeStandard("s31", subdir, SA.FreqList, SA.S31);
            writeStandard("s32", subdir, SA.FreqList, SA.S32);
            writeStandard("s33", subdir, SA.FreqList, SA.S33);
            writeStandard("s34", subdir, SA.FreqList, SA.S34);
            writeStandard("s41", subdir, SA.FreqList, SA.S41);
            writeStandard("s42", subdir, SA.FreqList, SA.S42);
            writeStandard("s43", subdir, SA.FreqList, SA.S43);
            writeStandard("s44", subdir, SA.FreqList, SA.S44);
        }

        #endregion

    }

}
