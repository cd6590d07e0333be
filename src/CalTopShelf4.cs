/*
 * Builds a four-port S-parameter calibration from a large set of reflection and thru standards.
 * For each port of a chosen pair it solves one-port error terms by least squares at every
 * frequency point, then derives load match and transmission tracking from the thru measurements.
 * initCommon sets the row index of each of the 61 measured standards in sData, along with the row
 * weights. initCommon2 relies on those indices when it slices the raw data, builds one model per
 * standard and registers everything by name. Perform_Quad_Cal_2port runs two passes of one-port
 * solves around thru solves and a model rewrite, and all results go into the shared OCX error-term
 * vectors.
 */
namespace Rendalor.Calibration
{
	using System;
	using System.Linq;
	using CenterSpace.NMath.Core;
	using System.Collections.Generic;

    using AC_MiddleTierPublic;
	using AC_MiddleTierPublic.MTEnum;
    
    /// <summary>
    /// Extends CalSOLT4 with two extra loads per port and three thru-like standards (TL, TLL, TLLL)
    /// per pair. It overrides the index layout, model creation and the one-port and thru solves.
    /// sData, OCX, the E* error-term indices and the model accessors are inherited.
    /// </summary>
    [Serializable]
	class CalTopShelf4 : CalSOLT4
	{
        /// <summary>
        /// Holds the exception from the most recent failed least-squares solve in any of the three
        /// one-port routines; each failure overwrites it and the point loop carries on.
        /// </summary>
        private Exception exx;

        /// <summary>
        /// Passes the model to CalSOLT4, then empties StandardsKeynames, so any key names the base
        /// constructor put there are discarded.
        /// </summary>
        public CalTopShelf4(MTEnum.NIVNAModel niVNAModel) : base(niVNAModel)
        {
            System.Diagnostics.Trace.WriteLine("TopShelf Cal constructor");
            StandardsKeynames.Clear();
        }

        /// <summary>
        /// Fixes NStandards and the sData row index of every standard, then seeds the least-squares
        /// weight table, the frequency-bin list and the per-pair true-thru flags.
        /// </summary>
        protected override void initCommon(int npts)
        {
            // Rows run from 0 to 60; the highest index assigned below, 60 for ASSUR22/ASSURyy,
            // must stay below this count.
            NStandards = 61;
            L1 = 0;
            L2 = 1;
            L3 = 3;
            L4 = 4;

            O1 = 5;
            O2 = 6;
            O3 = 7;
            O4 = 8;
            S1 = 9;
            S2 = 10;
            S3 = 11;
            S4 = 12;

            // Thru measurements of pair 1-2 as a 2x2 block: reflection at port 1, the two
            // transmissions, then reflection at port 2.
            T11 = 13;
            T12 = 14;
            T21 = 15;
            T22 = 16;

            // Every other pair follows the same four-row order: reflection at the lower port,
            // forward, reverse, then reflection at the higher port, e.g. T1311, T13, T31, T1333.
            T1311 = 17;
            T13 = 18;
            T31 = 19;
            T1333 = 20;

            T1411 = 21;
            T14 = 22;
            T41 = 23;
            T1444 = 24;

            T2322 = 25;
            T23 = 26;
            T32 = 27;
            T2333 = 28;

            T2422 = 29;
            T24 = 30;
            T42 = 31;
            T2444 = 32;

            T3433 = 33;
            T34 = 34;
            T43 = 35;
            T3444 = 36;

            // Second and third loads per port; the eight-row solves read them alongside L1..L4.
            LL1 = 37;
            LL2 = 38;
            LL3 = 39;
            LL4 = 40;

            LLL1 = 41;
            LLL2 = 42;
            LLL3 = 43;
            LLL4 = 44;

            // Thru-like standards measured as 2x2 blocks; their diagonal rows feed the one-port
            // solves as three extra reflection equations.
            TL11 = 45;
            TL12 = 46;
            TL21 = 47;
            TL22 = 48;

            TLL11 = 49;
            TLL12 = 50;
            TLL21 = 51;
            TLL22 = 52;

            TLLL11 = 53;
            TLLL12 = 54;
            TLLL21 = 55;
            TLLL22 = 56;

            // The xx/xy/yx/yy names alias the same rows as the 11/12/21/22 names, so code written
            // for a generic x-y pair and code written for pair 1-2 read identical data.
            TLxx = 45;
            TLxy = 46;
            TLyx = 47;
            TLyy = 48;

            TLLxx = 49;
            TLLxy = 50;
            TLLyx = 51;
            TLLyy = 52;

            TLLLxx = 53;
            TLLLxy = 54;
            TLLLyx = 55;
            TLLLyy = 56;

            // Assurance rows, again with xx-style aliases on the same indices.
            ASSUR11 = 57;
            ASSUR12 = 58;
            ASSUR21 = 59;
            ASSUR22 = 60;

            ASSURxx = 57;
            ASSURxy = 58;
            ASSURyx = 59;
            ASSURyy = 60;

            // These calls come after all index assignments, so anything they read from those
            // fields sees the values above; ADET and ADET1 are then allocated as 4x4 and 3x3
            // complex matrices.
            setupData();
            Rotate_init();
            ADET = new FloatComplexMatrix(4, 4);
            ADET1 = new FloatComplexMatrix(3, 3);

            // Row divisors for the eight-row solves, phase 1 (_1) and phase 2 (_2), in row order
            // load, open, short, LL, LLL, TL, TLL, TLLL. Each row's residual is divided by its
            // value, so with 8 the three thru-like rows count one eighth as much as open and short
            // at 1. W1 and W4 are replaced at solve time by the L/LL comparison.
            m_CustomHashTable.Add("W1_1", 2.0);
            m_CustomHashTable.Add("W2_1", 1.0);
            m_CustomHashTable.Add("W3_1", 1.0);
            m_CustomHashTable.Add("W4_1", 1.0);
            m_CustomHashTable.Add("W5_1", 2.0);
            m_CustomHashTable.Add("W6_1", 8.0);
            m_CustomHashTable.Add("W7_1", 8.0);
            m_CustomHashTable.Add("W8_1", 8.0);
            m_CustomHashTable.Add("W1_2", 2.0);
            m_CustomHashTable.Add("W2_2", 1.0);
            m_CustomHashTable.Add("W3_2", 1.0);
            m_CustomHashTable.Add("W4_2", 1.0);
            m_CustomHashTable.Add("W5_2", 2.0);
            m_CustomHashTable.Add("W6_2", 8.0);
            m_CustomHashTable.Add("W7_2", 8.0);
            m_CustomHashTable.Add("W8_2", 8.0);
            // With the default 0.0 phase 2 keeps the fixed W*_2 values; any non-zero value
            // switches it to per-point weights from getWeight_Phase2.
            m_CustomHashTable.Add("AUTOWEIGHT", 0.0);
            ifreqbinTS = new System.Collections.Generic.List<int>(npts);
            initListLoad(ifreqbinTS, npts);
            ACCounter = 0;

            // Every pair starts without the true-thru flag, so PerformThruCal takes its
            // model-based branch until a caller sets the flag for that pair.
            myTrueThru.Add(CalPort.Port_12, false);
            myTrueThru.Add(CalPort.Port_13, false);
            myTrueThru.Add(CalPort.Port_14, false);
            myTrueThru.Add(CalPort.Port_23, false);
            myTrueThru.Add(CalPort.Port_24, false);
            myTrueThru.Add(CalPort.Port_34, false);
        }


        /// <summary>
        /// Takes the raw standards block out of m_AllData, builds the standard models, then
        /// registers each measured row in m_HashTable under its name; it depends on NStandards and
        /// the indices set by initCommon.
        /// </summary>
        protected override void initCommon2(int npts)
        {
            // NMath Range ends are inclusive, so this takes the first NStandards*npts values; with
            // npts = 201 that is 0 to 12260, i.e. 61 rows of 201 points.
            m_RawCalStand = m_AllData[new CenterSpace.NMath.Core.Range(0, NStandards * npts - 1)];
            // Models are created before the name registrations below; this call fills
            // m_calStandardModel and ModelHashTable.
            setupStandardsModels();
            m_HashTable.Add("L1", sData[L1]);
            m_HashTable.Add("L2", sData[L2]);
            m_HashTable.Add("L3", sData[L3]);
            m_HashTable.Add("L4", sData[L4]);
            m_HashTable.Add("O1", sData[O1]);
            m_HashTable.Add("O2", sData[O2]);
            m_HashTable.Add("O3", sData[O3]);
            m_HashTable.Add("O4", sData[O4]);
            m_HashTable.Add("S1", sData[S1]);
            m_HashTable.Add("S2", sData[S2]);
            m_HashTable.Add("S3", sData[S3]);
            m_HashTable.Add("S4", sData[S4]);
            m_HashTable.Add("LL1", sData[LL1]);
            m_HashTable.Add("LL2", sData[LL2]);
            m_HashTable.Add("LL3", sData[LL3]);
            m_HashTable.Add("LL4", sData[LL4]);
            m_HashTable.Add("LLL1", sData[LLL1]);
            m_HashTable.Add("LLL2", sData[LLL2]);
            m_HashTable.Add("LLL3", sData[LLL3]);
            m_HashTable.Add("LLL4", sData[LLL4]);
            m_HashTable.Add("T11", sData[T11]);
            m_HashTable.Add("T12", sData[T12]);
            m_HashTable.Add("T21", sData[T21]);
            m_HashTable.Add("T22", sData[T22]);
            m_HashTable.Add("T1311", sData[T1311]);
            m_HashTable.Add("T13", sData[T13]);
            m_HashTable.Add("T31", sData[T31]);
            m_HashTable.Add("T1333", sData[T1333]);
            m_HashTable.Add("T1411", sData[T1411]);
            m_HashTable.Add("T14", sData[T14]);
            m_HashTable.Add("T41", sData[T41]);
            m_HashTable.Add("T1444", sData[T1444]);
            m_HashTable.Add("T2322", sData[T2322]);
            m_HashTable.Add("T23", sData[T23]);
            m_HashTable.Add("T32", sData[T32]);
            m_HashTable.Add("T2333", sData[T2333]);
            m_HashTable.Add("T2422", sData[T2422]);
            m_HashTable.Add("T24", sData[T24]);
            m_HashTable.Add("T42", sData[T42]);
            m_HashTable.Add("T2444", sData[T2444]);
            m_HashTable.Add("T3433", sData[T3433]);
            m_HashTable.Add("T34", sData[T34]);
            m_HashTable.Add("T43", sData[T43]);
            m_HashTable.Add("T3444", sData[T3444]);
            m_HashTable.Add("ASSUR11", sData[ASSUR11]);
            m_HashTable.Add("ASSUR12", sData[ASSUR12]);
            m_HashTable.Add("ASSUR21", sData[ASSUR21]);
            m_HashTable.Add("ASSUR22", sData[ASSUR22]);
            // TL*, TLL* and TLLL* are registered through the xx-style fields, which share indices
            // with the 11-style fields, so the same rows end up under the 11-style names.
            m_HashTable.Add("TL11", sData[TLxx]);
            m_HashTable.Add("TL12", sData[TLxy]);
            m_HashTable.Add("TL21", sData[TLyx]);
            m_HashTable.Add("TL22", sData[TLyy]);
            m_HashTable.Add("TLL11", sData[TLLxx]);
            m_HashTable.Add("TLL12", sData[TLLxy]);
            m_HashTable.Add("TLL21", sData[TLLyx]);
            m_HashTable.Add("TLL22", sData[TLLyy]);
            m_HashTable.Add("TLLL11", sData[TLLLxx]);
            m_HashTable.Add("TLLL12", sData[TLLLxy]);
            m_HashTable.Add("TLLL21", sData[TLLLyx]);
            m_HashTable.Add("TLLL22", sData[TLLLyy]);
        }

        /// <summary>
        /// Orders one CalStandardModel per standard from CalDeviceFactory, keeps it in
        /// m_calStandardModel and registers it in ModelHashTable by name. The array has 60 fixed
        /// slots plus five per port, and every slot is filled, so with NPorts = 4 it holds 80
        /// models ending at index 79.
        /// </summary>
        protected override void setupStandardsModels()
        {
            CalDeviceFactory cdf = new CalDeviceFactory();

            int i = 60;
            m_calStandardModel = new CalStandardModel[i + NPorts * 5];

            int counter = 0;
            // Per port the models go L, S, O, LL, LLL; port p takes slots 5(p−1) to 5p−1, e.g.
            // port 2 uses 5 to 9. The three load variants are all ordered as Load_Fixed.
            for (int p = 1; p <= NPorts; p++)
            {
                m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Load_Fixed, NPoints);
                ModelHashTable.Add("L" + p.ToString(), m_calStandardModel[counter]);
                counter++;

                m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Short, NPoints);
                ModelHashTable.Add("S" + p.ToString(), m_calStandardModel[counter]);
                counter++;

                m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Open, NPoints);
                ModelHashTable.Add("O" + p.ToString(), m_calStandardModel[counter]);
                counter++;

                m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Load_Fixed, NPoints);
                ModelHashTable.Add("LL" + p.ToString(), m_calStandardModel[counter]);
                counter++;

                m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Load_Fixed, NPoints);
                ModelHashTable.Add("LLL" + p.ToString(), m_calStandardModel[counter]);
                counter++;
            }

            // The Thru-type group comes next: 24 pair entries, 12 TL/TLL/TLLL entries with
            // 11-style names, then Txx..Tyy and the 12 xx-style TL entries, 52 in all. Unlike
            // sData, the model table keeps separate objects for the 11-style and xx-style names.
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T11", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T12", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T21", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T22", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1311", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T13", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T31", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1333", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1411", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T14", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T41", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T1444", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2322", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T23", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T32", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2333", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2422", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T24", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T42", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T2444", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T3433", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T34", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T43", m_calStandardModel[counter]);
            counter++;
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("T3444", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TL11", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TL12", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TL21", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TL22", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLL11", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLL12", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLL21", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLL22", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLLL11", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLLL12", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLLL21", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLLL22", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            // Txx..Tyy exist only in the model table; PerformThruCal reads them by these names for
            // any pair other than 1-2.
            ModelHashTable.Add("Txx", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("Txy", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("Tyx", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("Tyy", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLxx", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLxy", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLyx", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLyy", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLLxx", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLLxy", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLLyx", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLLyy", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLLLxx", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLLLxy", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLLLyx", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Thru, NPoints);
            ModelHashTable.Add("TLLLyy", m_calStandardModel[counter]);
            counter++;

            //  ASSURANCE STANDARD
            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Assurance, NPoints);
            // Eight assurance models close the array; the last one does not advance counter, which
            // is left on the final index.
            ModelHashTable.Add("ASSUR11", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Assurance, NPoints);
            ModelHashTable.Add("ASSUR12", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Assurance, NPoints);
            ModelHashTable.Add("ASSUR21", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Assurance, NPoints);
            ModelHashTable.Add("ASSUR22", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Assurance, NPoints);
            ModelHashTable.Add("ASSURxx", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Assurance, NPoints);
            ModelHashTable.Add("ASSURxy", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Assurance, NPoints);
            ModelHashTable.Add("ASSURyx", m_calStandardModel[counter]);
            counter++;

            m_calStandardModel[counter] = cdf.orderCalDevice(CalStandard.Assurance, NPoints);
            ModelHashTable.Add("ASSURyy", m_calStandardModel[counter]);
        }

        /// <summary>
        /// Decides orientation from the second frequency point by comparing each thru reflection's
        /// magnitude with the TL and TLL reflections at the same side. Orient_0 needs |T11|/|TLLxx|
        /// and |T22|/|TLyy| at or above dblHigh, and |T22|/|TLLyy| and |T11|/|TLxx| at or below
        /// dblLow; Orient_180 is the mirror. For example |T11| = 0.5 and |TLLxx| = 0.3 give 1.67,
        /// which passes the high test. Ratios between dblLow and dblHigh fail both branches.
        /// </summary>
        public override MTEnum.ACOrient TestOrientation()
        {
            MTEnum.ACOrient initOrient = MTEnum.ACOrient.Orient_Failed;

            FloatComplex v1, v2, v3, v4, v5, v6;
            double meg_val1, meg_val2, meg_val3, meg_val4, meg_val5, meg_val6;
            double num_one, num_two, num_three, num_four;

            double dblHigh = 1.258925412;
            double dblLow = 1.059253725;

            // Index 1 means every row must hold at least two points.
            v1 = sData[T11][1];
            v2 = sData[T22][1];

            v3 = sData[TLxx][1];
            v4 = sData[TLyy][1];

            v5 = sData[TLLxx][1];
            v6 = sData[TLLyy][1];

            // Plain complex modulus, computed in double from the float parts.
            meg_val1 = Math.Sqrt(v1.Real * v1.Real + v1.Imag * v1.Imag);
            meg_val2 = Math.Sqrt(v2.Real * v2.Real + v2.Imag * v2.Imag);

            meg_val3 = Math.Sqrt(v3.Real * v3.Real + v3.Imag * v3.Imag);
            meg_val4 = Math.Sqrt(v4.Real * v4.Real + v4.Imag * v4.Imag);

            meg_val5 = Math.Sqrt(v5.Real * v5.Real + v5.Imag * v5.Imag);
            meg_val6 = Math.Sqrt(v6.Real * v6.Real + v6.Imag * v6.Imag);

            // If both magnitudes of a ratio are zero the ratio is NaN, which fails every
            // comparison in both branches and so gives Orient_Failed.
            num_one = meg_val1 / meg_val5;
            num_two = meg_val2 / meg_val6;
            num_three = meg_val1 / meg_val3;
            num_four = meg_val2 / meg_val4;

            //Vary tolarance with measurements
            var high = dblHigh;
            var low = dblLow;

            // The two branches cannot both hold, because each would need the same ratio to be at
            // least dblHigh and at most dblLow, and dblHigh is the larger.
            if (num_one >= high &&
                num_two <= low &&
                num_three <= low &&
                num_four >= high)
            {
                initOrient = MTEnum.ACOrient.Orient_0;
            }
            else if (num_two >= high &&
                num_one <= low &&
                num_four <= low &&
                num_three >= high)
            {
                initOrient = MTEnum.ACOrient.Orient_180;
            }
            else
            {
                initOrient = MTEnum.ACOrient.Orient_Failed;
            }
            
            return (initOrient);
        }

        /// <summary>
        /// Same ratio test and thresholds as the parameterless overload, but for a given pair: the
        /// thru reflections come from the Txx and Tyy rows instead of T11 and T22.
        /// </summary>
        public MTEnum.ACOrient TestOrientation(CalPort thisPort)
        {
            // Runs before any index is read, so whatever per-pair state it prepares is in place
            // when Txx, Tyy and the TL/TLL rows are indexed below.
            init_Quad(thisPort);

            MTEnum.ACOrient initOrient = MTEnum.ACOrient.Orient_Failed;

            FloatComplex v1, v2, v3, v4, v5, v6;
            double meg_val1, meg_val2, meg_val3, meg_val4, meg_val5, meg_val6;
            double num_one, num_two, num_three, num_four;

            double dblHigh = 1.258925412;
            double dblLow = 1.059253725;

            v1 = sData[Txx][1];
            v2 = sData[Tyy][1];

            v3 = sData[TLxx][1];
            v4 = sData[TLyy][1];

            v5 = sData[TLLxx][1];
            v6 = sData[TLLyy][1];

            meg_val1 = Math.Sqrt(v1.Real * v1.Real + v1.Imag * v1.Imag);
            meg_val2 = Math.Sqrt(v2.Real * v2.Real + v2.Imag * v2.Imag);

            meg_val3 = Math.Sqrt(v3.Real * v3.Real + v3.Imag * v3.Imag);
            meg_val4 = Math.Sqrt(v4.Real * v4.Real + v4.Imag * v4.Imag);

            meg_val5 = Math.Sqrt(v5.Real * v5.Real + v5.Imag * v5.Imag);
            meg_val6 = Math.Sqrt(v6.Real * v6.Real + v6.Imag * v6.Imag);

            num_one = meg_val1 / meg_val5;
            num_two = meg_val2 / meg_val6;
            num_three = meg_val1 / meg_val3;
            num_four = meg_val2 / meg_val4;

            //Vary tolarance with measurements
            var high = dblHigh;
            var low = dblLow;

            if (num_one >= high &&
                num_two <= low &&
                num_three <= low &&
                num_four >= high)
            {
                initOrient = MTEnum.ACOrient.Orient_0;
            }
            else if (num_two >= high &&
                num_one <= low &&
                num_four <= low &&
                num_three >= high)
            {
                initOrient = MTEnum.ACOrient.Orient_180;
            }
            else
            {
                initOrient = MTEnum.ACOrient.Orient_Failed;
            }

            return (initOrient);
        }
        
        /// <summary>
        /// Runs the full two-direction calibration for the current CalPort pair. Each thru solve
        /// follows the one-port solves of both ports. UpdateLoadThrus reads the load matches from
        /// the first thru solve. The phase-2 one-port solves then read the TL, TLL and TLLL models
        /// it rewrote, and the final thru solve recomputes load match and tracking from the phase-2
        /// terms.
        /// </summary>
        protected override void Perform_Quad_Cal_2port()
        {
            MTEnum.CalPort myPort = CalPort;

            // port1 is the lower port of the pair and port2 the higher, e.g. Port_24 gives 2 and
            // 4; Port_13 only serves as a value other than Port_12 in whichPort.
            int port1 = whichPort(CalPort.Port_12, myPort);
            int port2 = whichPort(CalPort.Port_13, myPort);
          
            Perform1PCal_8(port1, myPort);
            Perform1PCal_8(port2, myPort);

            PerformThruCal(myPort);
            UpdateLoadThrus(myPort);

            Perform1PCal_Phase2(port1, myPort);
            Perform1PCal_Phase2(port2, myPort);
            PerformThruCal(myPort);
        }
        
        /// <summary>
        /// Maps a pair to one of its port numbers: calPort equal to Port_12 selects the pair's
        /// first port, and any other calPort its second. Port_34 gives 3 with Port_12 and 4
        /// otherwise. A thisPort outside the six pairs returns 1.
        /// </summary>
        private int whichPort(CalPort calPort, CalPort thisPort)
        {
            int thisPort1 = 1;
            if (thisPort == CalPort.Port_12)
            {
                if (calPort == CalPort.Port_12)
                    thisPort1 = 1;
                else
                    thisPort1 = 2;
            }
            else if (thisPort == CalPort.Port_13)
            {
                if (calPort == CalPort.Port_12)
                    thisPort1 = 1;
                else
                    thisPort1 = 3;
            }
            else if (thisPort == CalPort.Port_14)
            {
                if (calPort == CalPort.Port_12)
                    thisPort1 = 1;
                else
                    thisPort1 = 4;
            }
            else if (thisPort == CalPort.Port_23)
            {
                if (calPort == CalPort.Port_12)
                    thisPort1 = 2;
                else
                    thisPort1 = 3;
            }
            else if (thisPort == CalPort.Port_24)
            {
                if (calPort == CalPort.Port_12)
                    thisPort1 = 2;
                else
                    thisPort1 = 4;
            }
            else if (thisPort == CalPort.Port_34)
            {
                if (calPort == CalPort.Port_12)
                    thisPort1 = 3;
                else
                    thisPort1 = 4;
            }
            return (thisPort1);
        }
     
        /// <summary>
        /// Calibrates one direction: for Term_1_Port_1 a five-standard one-port solve on the pair's
        /// first port followed by the one-way thru solve, for Term_1_Port_2 the same on the second
        /// port. Any other CalType value leaves every term unchanged.
        /// </summary>
        protected override void Perform1P2PQuadCal(MTEnum.CalType myModel)
        {
            MTEnum.CalPort myPort = CalPort;

            int port1 = whichPort(CalPort.Port_12, myPort);
            int port2 = whichPort(CalPort.Port_13, myPort);

            if (myModel == MTEnum.CalType.Term_1_Port_1)
            {
                Perform1PCal(port1);
                PerformThruCal(myModel);
            }
            else if (myModel == MTEnum.CalType.Term_1_Port_2)
            {
                Perform1PCal(port2);
                PerformThruCal(myModel);
            }
        }

        /// <summary>
        /// Prepares isolation indexing with init_Quad_Isol, then sets both crosstalk terms EXyx and
        /// EXxy to zero at every point, so the model carries no crosstalk in either direction.
        /// </summary>
        protected override void PerformIsolationQuad(CalPort mPort)
        {
            init_Quad_Isol(mPort);
            for (int i = 0; i < NPoints; i++)
            {
                OCX[EXyx][i] = new FloatComplex(0, 0);
                OCX[EXxy][i] = new FloatComplex(0, 0);
            }
        }

        /// <summary>
        /// Solves load match and transmission tracking in both directions from the thru
        /// measurements and the one-port terms already in OCX. With the pair's true-thru flag set
        /// and a non-complex thru model, the thru is treated as a line of phase L. The corrected
        /// reflection at one port, rotated by e^(j2L), becomes the other port's load match.
        /// Otherwise the full 2x2 thru model is solved algebraically.
        /// </summary>
        protected void PerformThruCal(CalPort thisPort)
        {
            // All-zero real parts, so each DoubleComplexVector(twopid, L) below is purely
            // imaginary and Exp of it is a unit phasor.
            DoubleVector twopid = new DoubleVector(NPoints, 0.0);
            DoubleVector ff = new DoubleVector(NPoints, 1.0);

            DoubleComplexVector dempx1 = null, dempy1 = null, dempy2 = null, dempx2 = null;
            DoubleComplexVector X = new DoubleComplexVector(NPoints);
            DoubleComplexVector Y = new DoubleComplexVector(NPoints);
            DoubleComplexVector T = new DoubleComplexVector(NPoints);
            DoubleComplexVector Z = new DoubleComplexVector(NPoints);
            DoubleComplexVector W = new DoubleComplexVector(NPoints);
            DoubleVector L = new DoubleVector(NPoints);

            init_Quad(thisPort);

            // For pair 1-2 the strPort names keep whatever values they already hold; every other
            // pair switches to the generic Txx..Tyy model names.
            if (thisPort != CalPort.Port_12)
            {
                strPort = "Txy";
                strPort11 = "Txx";
                strPort12 = "Txy";
                strPort21 = "Tyx";
                strPort22 = "Tyy";
            }

            bool isCompTrue;
            // Picks between the line branch and the model branch; inside the model branch it also
            // picks the S11OR/OR models over four separate models.
            isCompTrue = GetCalStandardModelComplexThru(strPort);

            if (myTrueThru[thisPort] && !isCompTrue)
            {
                DoubleComplexVector Y21a = new DoubleComplexVector(NPoints);
                // L holds the one-way phase per point. The doubling and negation below reuse L,
                // giving arg1 = e^(jL), arg2 = e^(j2L) and arg3 = e^(−j2L); with L = 0.3, arg2 =
                // e^(j0.6). Reordering these steps would change which phase each argument gets.
                L = TwoPidC * myThruLength[thisPort] * FreqAdj;
                DoubleComplexVector arg1 = new DoubleComplexVector(twopid, L);
                arg1 = NMathFunctions.Exp(arg1);

                L = 2.0 * L;
                DoubleComplexVector arg2 = new DoubleComplexVector(twopid, L);
                arg2 = NMathFunctions.Exp(arg2);

                L = -1.0 * L;
                DoubleComplexVector arg3 = new DoubleComplexVector(twopid, L);
                arg3 = NMathFunctions.Exp(arg3);

                // Corrects the y thru reflection with the y one-port terms, T/(ETyy + EPyS·T),
                // then rotates it by the round trip to get EPxL.
                T = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);
                Z = T / ((DoubleComplexVector)OCX[ETyy] + (DoubleComplexVector)OCX[EPyS] * T);
                Y21a = arg2 * Z;
                for (int i = 0; i < NPoints; i++)
                {
                    // The solve runs in double precision and each point is narrowed to
                    // FloatComplex on the way into OCX.
                    OCX[EPxL][i] = new FloatComplex(Y21a[i].Real, Y21a[i].Imag);
                }

                // Same step with the x data gives EPyL; both load matches must be in OCX before
                // the tracking steps below read them.
                T = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);
                Z = T / ((DoubleComplexVector)OCX[ETxx] + (DoubleComplexVector)OCX[EPxS] * T);
                Y21a = arg2 * Z;
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[EPyL][i] = new FloatComplex(Y21a[i].Real, Y21a[i].Imag);
                }

                // Tracking ETyx is measured Tyx times e^(jL) times (1 − EPxS·EPyL·e^(−j2L)); with
                // L = 0 and EPxS·EPyL = 0.1 this is 0.9·Tyx.
                T = (DoubleComplexVector)(OCX[EPxS] * OCX[EPyL]);
                Y21a = arg1 * (DoubleComplexVector)sData[Tyx] * (1.0 - T * arg3);
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[ETyx][i] = new FloatComplex(Y21a[i].Real, Y21a[i].Imag);
                }

                T = (DoubleComplexVector)(OCX[EPxL] * OCX[EPyS]);
                Y21a = arg1 * (DoubleComplexVector)sData[Txy] * (1.0 - T * arg3);
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[ETxy][i] = new FloatComplex(Y21a[i].Real, Y21a[i].Imag);
                }

            }//end if myTrueThru[thisPort] && !isCompTrue
            else
            {
                // A complex thru model supplies both reflections from the S11 model and both
                // transmissions from the OR model; otherwise the four strPort11..22 models give a
                // general 2x2.
                if (isCompTrue)
                {
                    dempx1 = (DoubleComplexVector)GetCalStandardModel_S11OR(strPort);
                    dempy1 = (DoubleComplexVector)GetCalStandardModelOR(strPort);
                    dempy2 = (DoubleComplexVector)GetCalStandardModelOR(strPort);
                    dempx2 = (DoubleComplexVector)GetCalStandardModel_S11OR(strPort);
                }
                else
                {
                    dempx1 = (DoubleComplexVector)GetCalStandardModel(strPort11);
                    dempy1 = (DoubleComplexVector)GetCalStandardModel(strPort12);
                    dempy2 = (DoubleComplexVector)GetCalStandardModel(strPort21);
                    dempx2 = (DoubleComplexVector)GetCalStandardModel(strPort22);
                }
                // W is the thru model's determinant. For a zero-length ideal thru (reflections 0,
                // transmissions 1) W = −1, and the formulas reduce to the line branch with L = 0:
                // EPxL = T/(ETyy + EPyS·T) and ETxy = Txy·ETyy/(ETyy + EPyS·T).
                W = dempx1 * dempx2 - dempy2 * dempy1;
                
                // y side: load match EPxL = X/Y, using the corrected y reflection, the model's
                // second reflection and the determinant.
                T = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);
                X = T * (dempx2 * (DoubleComplexVector)OCX[EPyS] - 1.0) + dempx2 * (DoubleComplexVector)OCX[ETyy];
                Y = T * (W * (DoubleComplexVector)OCX[EPyS] - dempx1) + W * (DoubleComplexVector)OCX[ETyy];
                Z = X / Y;
                for (int i = 0; i < NPoints; i++) OCX[EPxL][i] = new FloatComplex(Z[i].Real, Z[i].Imag);
                
                // ETxy divides by the Y of the y side, so it has to be computed before Y is
                // recomputed for the x side below.
                X = -dempy2 * (DoubleComplexVector)sData[Txy] * (DoubleComplexVector)OCX[ETyy];
                Z = X / Y;
                for (int i = 0; i < NPoints; i++) OCX[ETxy][i] = new FloatComplex(Z[i].Real, Z[i].Imag);
                
                // The x side mirrors the y side with dempx1 and dempx2 swapped, giving EPyL and
                // then ETyx, the latter with the newly computed Y.
                T = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);
                X = T * (dempx1 * (DoubleComplexVector)OCX[EPxS] - 1.0) + dempx1 * (DoubleComplexVector)OCX[ETxx];
                Y = T * (W * (DoubleComplexVector)OCX[EPxS] - dempx2) + W * (DoubleComplexVector)OCX[ETxx];
                Z = X / Y;
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[EPyL][i] = new FloatComplex(Z[i].Real, Z[i].Imag);
                }
                
                X = -dempy1 * (DoubleComplexVector)sData[Tyx] * (DoubleComplexVector)OCX[ETxx];
                Z = X / Y;
                for (int i = 0; i < NPoints; i++)
                {
                    OCX[ETyx][i] = new FloatComplex(Z[i].Real, Z[i].Imag);
                }
            }

        }

        /// <summary>
        /// One-direction version for the current CalPort pair. Term_1_Port_1 uses only Txx and Tyx
        /// to set EPyL and ETyx, and Term_1_Port_2 only Tyy and Txy to set EPxL and ETxy. The
        /// formulas are the matching halves of the two-direction overload. Any other model value
        /// writes no OCX term.
        /// </summary>
        protected void PerformThruCal(MTEnum.CalType myModel)
        {
            DoubleVector twopid = new DoubleVector(NPoints, 0.0);
            DoubleVector ff = new DoubleVector(NPoints, 1.0);

            DoubleComplexVector dempx1 = null, dempy1 = null, dempy2 = null, dempx2 = null;
            DoubleComplexVector X = new DoubleComplexVector(NPoints);
            DoubleComplexVector Y = new DoubleComplexVector(NPoints);
            DoubleComplexVector Z = new DoubleComplexVector(NPoints);
            DoubleVector L = new DoubleVector(NPoints);
            // The pair comes from the CalPort property, not from a parameter.
            CalPort thisPort = CalPort;

            init_Quad(thisPort);
            if (thisPort != CalPort.Port_12)
            {
                strPort = "Txy";
                strPort11 = "Txx";
                strPort12 = "Txy";
                strPort21 = "Tyx";
                strPort22 = "Tyy";
            }

            bool isCompTrue;
            isCompTrue = GetCalStandardModelComplexThru(strPort);

            if (myModel == MTEnum.CalType.Term_1_Port_1)
            {
                if (myTrueThru[thisPort] && !isCompTrue)
                {
                    L = TwoPidC * myThruLength[thisPort] * FreqAdj;
                    DoubleComplexVector arg1 = new DoubleComplexVector(twopid, L);
                    arg1 = NMathFunctions.Exp(arg1);

                    L = 2.0 * L;
                    DoubleComplexVector arg2 = new DoubleComplexVector(twopid, L);
                    arg2 = NMathFunctions.Exp(arg2);

                    L = -1.0 * L;
                    DoubleComplexVector arg3 = new DoubleComplexVector(twopid, L);
                    arg3 = NMathFunctions.Exp(arg3);

                    // The corrected x reflection, rotated by e^(j2L), becomes EPyL; the tracking
                    // line below reads it back from OCX.
                    X = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);
                    Y = X / ((DoubleComplexVector)OCX[ETxx] + (DoubleComplexVector)OCX[EPxS] * X);
                    Z = arg2 * Y;
                    for (int i = 0; i < NPoints; i++)
                    {
                        OCX[EPyL][i] = new FloatComplex(Z[i].Real, Z[i].Imag);
                    }

                    X = (DoubleComplexVector)(OCX[EPxS] * OCX[EPyL]);
                    Z = arg1 * (DoubleComplexVector)sData[Tyx] * (1.0 - X * arg3);
                    for (int i = 0; i < NPoints; i++)
                    {
                        OCX[ETyx][i] = new FloatComplex(Z[i].Real, Z[i].Imag);
                    }
                }
                else
                {
                    if (isCompTrue)
                    {
                        dempx1 = (DoubleComplexVector)GetCalStandardModel_S11OR(strPort);

                        dempy1 = (DoubleComplexVector)GetCalStandardModelOR(strPort);

                        dempy2 = (DoubleComplexVector)GetCalStandardModelOR(strPort);

                        dempx2 = (DoubleComplexVector)GetCalStandardModel_S11OR(strPort);
                    }
                    else
                    {
                        dempx1 = (DoubleComplexVector)GetCalStandardModel(strPort11);

                        dempy1 = (DoubleComplexVector)GetCalStandardModel(strPort12);

                        dempy2 = (DoubleComplexVector)GetCalStandardModel(strPort21);

                        dempx2 = (DoubleComplexVector)GetCalStandardModel(strPort22);
                    }
                    DoubleComplexVector dx = new DoubleComplexVector(NPoints);
                    DoubleComplexVector zy = new DoubleComplexVector(NPoints);
                    DoubleComplexVector W = new DoubleComplexVector(NPoints);

                    W = dempx1 * dempx2 - dempy2 * dempy1;

                    // dx holds first the corrected reflection and then the load match; zy is kept
                    // because the tracking step divides by the same denominator.
                    dx = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);
                    X = dx * (dempx1 * (DoubleComplexVector)OCX[EPxS] - 1.0) + dempx1 * (DoubleComplexVector)OCX[ETxx];
                    zy = (dx * (W * (DoubleComplexVector)OCX[EPxS] - dempx2) + W * (DoubleComplexVector)OCX[ETxx]);
                    dx = X / zy;

                    for (int i = 0; i < NPoints; i++)
                    {
                        OCX[EPyL][i] = new FloatComplex(dx[i].Real, dx[i].Imag);
                    }
                    X = -dempy1 * (DoubleComplexVector)sData[Tyx] * (DoubleComplexVector)OCX[ETxx];
                    dx = X / zy;
                    for (int i = 0; i < NPoints; i++)
                    {
                        OCX[ETyx][i] = new FloatComplex(dx[i].Real, dx[i].Imag);
                    }

                }

            }//end if Term_1_Port_1

            else if (myModel == MTEnum.CalType.Term_1_Port_2)
            {
                if (myTrueThru[thisPort] && !isCompTrue)
                {
                    L = TwoPidC * myThruLength[thisPort] * FreqAdj;
                    DoubleComplexVector arg1 = new DoubleComplexVector(twopid, L);
                    arg1 = NMathFunctions.Exp(arg1);

                    L = 2.0 * L;
                    DoubleComplexVector arg2 = new DoubleComplexVector(twopid, L);
                    arg2 = NMathFunctions.Exp(arg2);

                    L = -1.0 * L;
                    DoubleComplexVector arg3 = new DoubleComplexVector(twopid, L);
                    arg3 = NMathFunctions.Exp(arg3);

                    // Mirror of the port-1 line branch: the corrected y reflection gives EPxL,
                    // which then enters ETxy.
                    X = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);
                    Y = X / ((DoubleComplexVector)OCX[ETyy] + (DoubleComplexVector)OCX[EPyS] * X);
                    Z = arg2 * Y;
                    for (int i = 0; i < NPoints; i++)
                    {
                        OCX[EPxL][i] = new FloatComplex(Z[i].Real, Z[i].Imag);
                    }

                    X = (DoubleComplexVector)(OCX[EPxL] * OCX[EPyS]);
                    Z = arg1 * (DoubleComplexVector)sData[Txy] * (1.0 - X * arg3);
                    for (int i = 0; i < NPoints; i++)
                    {
                        OCX[ETxy][i] = new FloatComplex(Z[i].Real, Z[i].Imag);
                    }

                }
                else
                {
                    if (isCompTrue)
                    {
                        dempx1 = (DoubleComplexVector)GetCalStandardModel_S11OR(strPort);
                        
                        dempy1 = (DoubleComplexVector)GetCalStandardModelOR(strPort);
                        
                        dempy2 = (DoubleComplexVector)GetCalStandardModelOR(strPort);
                        
                        dempx2 = (DoubleComplexVector)GetCalStandardModel_S11OR(strPort);
                    }
                    else
                    {
                        dempx1 = (DoubleComplexVector)GetCalStandardModel(strPort11);
                        
                        dempy1 = (DoubleComplexVector)GetCalStandardModel(strPort12);
                        
                        dempy2 = (DoubleComplexVector)GetCalStandardModel(strPort21);
                        
                        dempx2 = (DoubleComplexVector)GetCalStandardModel(strPort22);
                    }
                    DoubleComplexVector W = new DoubleComplexVector(NPoints);
                    DoubleComplexVector Z1 = new DoubleComplexVector(NPoints);
                    DoubleComplexVector zy = new DoubleComplexVector(NPoints);
                    W = dempx1 * dempx2 - dempy2 * dempy1;
                    // Z1 holds first the corrected y reflection and then each result; zy is the
                    // shared denominator for EPxL and ETxy.
                    Z1 = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);
                    X = Z1 * (dempx2 * (DoubleComplexVector)OCX[EPyS] - 1.0) + dempx2 * (DoubleComplexVector)OCX[ETyy];

                    zy = Z1 * (W * (DoubleComplexVector)OCX[EPyS] - dempx1) + W * (DoubleComplexVector)OCX[ETyy];

                    Z1 = X / zy;
                    for (int i = 0; i < NPoints; i++)
                    {
                        OCX[EPxL][i] = new FloatComplex(Z1[i].Real, Z1[i].Imag);
                    }
                    X = -dempy2 * (DoubleComplexVector)sData[Txy] * (DoubleComplexVector)OCX[ETyy];

                    Z1 = X / zy;
                    for (int i = 0; i < NPoints; i++)
                    {
                        OCX[ETxy][i] = new FloatComplex(Z1[i].Real, Z1[i].Imag);
                    }
                }
            }//end Term_1_Port_2
        }
        
        /// <summary>
        /// Replaces the diagonal models of the TL, TLL and TLLL standards by the reflection seen
        /// through each two-port when its far end is terminated by the solved load match. At p1
        /// this is X = Ta + Tc·Tb·Z/(1 − Td·Z), and the mirror formula holds at p2. For Ta = Td = 0
        /// and Tb = Tc = 1, X equals Z. The off-diagonal models are left as they were.
        /// </summary>
        protected void UpdateLoadThrus(CalPort thisPort)
        {
            DoubleVector a = new DoubleVector(NPoints, 0.0);
            DoubleVector ff = new DoubleVector(NPoints, 1.0);
            // Zero, so subtracting it leaves Z and Z1 unchanged.
            double electrical_shift = 0.0;
            int pt1 = whichPort(CalPort.Port_12, thisPort);
            int pt2 = whichPort(CalPort.Port_13, thisPort);
            string p1 = "", p2 = "";
            // Model names use port numbers for pair 1-2 (TL11, TL12, ...) and x/y letters
            // otherwise (TLxx, TLxy, ...), matching the names registered in setupStandardsModels.
            if (thisPort == CalPort.Port_12)
            {
                p1 = pt1.ToString();
                p2 = pt2.ToString();
            }
            else
            {
                p1 = "x";
                p2 = "y";
            }

            // Four S-parameter models of the TL standard; the two transmissions enter only through
            // their product Tc·Tb.
            DoubleComplexVector Ta = (DoubleComplexVector)GetCalStandardModel("TL" + p1 + p1);
            DoubleComplexVector Tb = (DoubleComplexVector)GetCalStandardModel("TL" + p1 + p2);
            DoubleComplexVector Tc = (DoubleComplexVector)GetCalStandardModel("TL" + p2 + p1);
            DoubleComplexVector Td = (DoubleComplexVector)GetCalStandardModel("TL" + p2 + p2);

            DoubleComplexVector X = new DoubleComplexVector(NPoints);
            // Load matches are read back by name: Z belongs to the pair's second port and
            // terminates the two-port seen from p1, and Z1 the first port for p2. With Port_24 the
            // names are EP4L and EP2L.
            DoubleComplexVector Z = (DoubleComplexVector)DataOut("EP" + pt2.ToString() + "L");
            DoubleComplexVector Z1 = (DoubleComplexVector)DataOut("EP" + pt1.ToString() + "L");

            X = Ta + Tc * Tb * (Z - electrical_shift) / (ff - Td * (Z - electrical_shift));
            SetCalStandardModelData("TL" + p1 + p1, X);

            X = Td + Tc * Tb * (Z1 - electrical_shift) / (ff - Ta * (Z1 - electrical_shift));
            SetCalStandardModelData("TL" + p2 + p2, X);

            Ta = (DoubleComplexVector)GetCalStandardModel("TLL" + p1 + p1);
            Tb = (DoubleComplexVector)GetCalStandardModel("TLL" + p1 + p2);
            Tc = (DoubleComplexVector)GetCalStandardModel("TLL" + p2 + p1);
            Td = (DoubleComplexVector)GetCalStandardModel("TLL" + p2 + p2);

            // The TLL block repeats the same termination with its own models and the same Z and
            // Z1.
            X = Ta + Tc * Tb * (Z - electrical_shift) / (ff - Td * (Z - electrical_shift));
            SetCalStandardModelData("TLL" + p1 + p1, X);

            X = Td + Tc * Tb * (Z1 - electrical_shift) / (ff - Ta * (Z1 - electrical_shift));
            SetCalStandardModelData("TLL" + p2 + p2, X);

            Ta = (DoubleComplexVector)GetCalStandardModel("TLLL" + p1 + p1);
            Tb = (DoubleComplexVector)GetCalStandardModel("TLLL" + p1 + p2);
            Tc = (DoubleComplexVector)GetCalStandardModel("TLLL" + p2 + p1);
            Td = (DoubleComplexVector)GetCalStandardModel("TLLL" + p2 + p2);

            // The TLLL two-port is copied into the four ASSUR models before termination; only the
            // TLLL diagonal is overwritten afterwards.
            SetCalStandardModelData("ASSUR" + p1 + p1, Ta);
            SetCalStandardModelData("ASSUR" + p1 + p2, Tb);
            SetCalStandardModelData("ASSUR" + p2 + p1, Tc);
            SetCalStandardModelData("ASSUR" + p2 + p2, Td);

            X = Ta + Tc * Tb * (Z - electrical_shift) / (ff - Td * (Z - electrical_shift));
            SetCalStandardModelData("TLLL" + p1 + p1, X);

            X = Td + Tc * Tb * (Z1 - electrical_shift) / (ff - Ta * (Z1 - electrical_shift));
            SetCalStandardModelData("TLLL" + p2 + p2, X);
        }
        
        /// <summary>
        /// The plain one-port path uses the five reflection standards only.
        /// </summary>
        protected override void Perform1PCal(int port)
        {
            Perform1PLeastSquaresCal_5(port);
        }

        /// <summary>
        /// First pass of the eight-row solve, with divisors from W*_1.
        /// </summary>
        protected void Perform1PCal_8(int port, CalPort thisPort)
        {
            Perform1PLeastSquaresCal_8_Phase1(port, thisPort);
        }

        /// <summary>
        /// rankWeights is true exactly when AUTOWEIGHT is non-zero.
        /// </summary>
        protected void Perform1PCal_Phase2(int port, CalPort thisPort)
        {
            if (m_CustomHashTable["AUTOWEIGHT"] != 0.0)
            {
                Perform1PLeastSquaresCal_8_Phase2(port, true, thisPort);
            }
            else
            {
                Perform1PLeastSquaresCal_8_Phase2(port, false, thisPort);
            }
        }

        /// <summary>
        /// At each point, fits the one-port model m = e00 + e11·(m·Γ) − Δ·Γ from five standards:
        /// load, open, short and the two extra loads. Here m is the measured reflection and Γ the
        /// standard's model. Five complex equations in three unknowns are solved by least squares.
        /// X[0] (e00) goes to Sco, X[1] (e11) to Sro, and X[1]·X[0] − X[2] to Stu, since Δ =
        /// e00·e11 − e10·e01.
        /// </summary>
        public void Perform1PLeastSquaresCal_5(int port)
        {
            FloatComplexVector Sa, Sb, Sc, Sd, Se, Sco, Sro, Stu;
            FloatComplexMatrix S = new FloatComplexMatrix(5, 3);
            FloatComplexVector Z1 = new FloatComplexVector(5);
            FloatComplexVector X = new FloatComplexVector(3);
            FloatComplexVector Z2 = new FloatComplexVector(5);

            // Defaults are port 1's rows and OCX slots 0, 1, 2; ports 2 to 4 override both, and
            // any other port value keeps port 1's.
            Sa = sData[L1]; Sb = sData[O1]; Sc = sData[S1]; Sd = sData[LL1]; Se = sData[LLL1];
            Sco = OCX[0]; Sro = OCX[1]; Stu = OCX[2];

            if (port == 2)
            {
                Sa = sData[L2]; Sb = sData[O2]; Sc = sData[S2]; Sd = sData[LL2]; Se = sData[LLL2];
                Sco = OCX[6]; Sro = OCX[7]; Stu = OCX[8];
            }
            if (port == 3)
            {
                Sa = sData[L3]; Sb = sData[O3]; Sc = sData[S3]; Sd = sData[LL3]; Se = sData[LLL3];
                // Port 3 writes OCX slots 12, 19, 17 and port 4 slots 24, 33, 31, in the order
                // Sco, Sro, Stu.
                Sco = OCX[12]; Sro = OCX[19]; Stu = OCX[17];
            }
            if (port == 4)
            {
                Sa = sData[L4]; Sb = sData[O4]; Sc = sData[S4]; Sd = sData[LL4]; Se = sData[LLL4];
                Sco = OCX[24]; Sro = OCX[33]; Stu = OCX[31];
            }

            // Each measurement is paired with the model of the same name: Sa (L row) with the L
            // model held in temp_Short, and Sc (S row) with the S model held in temp_L.
            FloatComplexVector temp_L = GetCalStandardModel("S" + port.ToString());
            FloatComplexVector temp_Open = GetCalStandardModel("O" + port.ToString());
            FloatComplexVector temp_Short = GetCalStandardModel("L" + port.ToString());
            FloatComplexVector temp_LL = GetCalStandardModel("LL" + port.ToString());
            FloatComplexVector temp_LLL = GetCalStandardModel("LLL" + port.ToString());

            for (int i = 0; i < NPoints; i++)
            {
                Z1[0] = Sa[i];
                Z1[1] = Sb[i];
                Z1[2] = Sc[i];
                Z1[3] = Sd[i];
                Z1[4] = Se[i];

                S[0, 0] = 1.0f;
                S[1, 0] = 1.0f;
                S[2, 0] = 1.0f;
                S[3, 0] = 1.0f;
                S[4, 0] = 1.0f;

                // Column 1 is m·Γ and column 2 is −Γ, one row per standard, matching the unknowns
                // e00, e11 and Δ.
                S[0, 1] = Sa[i] * temp_Short[i];
                S[1, 1] = Sb[i] * temp_Open[i];
                S[2, 1] = Sc[i] * temp_L[i];
                S[3, 1] = Sd[i] * temp_LL[i];
                S[4, 1] = Se[i] * temp_LLL[i];

                S[0, 2] = -temp_Short[i];
                S[1, 2] = -temp_Open[i];
                S[2, 2] = -temp_L[i];
                S[3, 2] = -temp_LL[i];
                S[4, 2] = -temp_LLL[i];

                try
                {
                    // The solve is done afresh at each point; S and Z1 are refilled every
                    // iteration, so nothing carries over between points.
                    FloatComplexLeastSquares LS = new FloatComplexLeastSquares(S, Z1);

                    Sco[i] = (FloatComplex)LS.X[0];
                    Sro[i] = (FloatComplex)LS.X[1];
                    Stu[i] = (FloatComplex)(Sro[i] * Sco[i]) - (FloatComplex)LS.X[2];
                }
                catch (Exception ex)
                {
                    // On a failed solve only Sco is set, to the measured load; Sro and Stu keep
                    // their previous values at this point.
                    Sco[i] = Sa[i];
                    exx = ex;
                }
            }
        }

        /// <summary>
        /// Eight-row version of the same fit. It adds the diagonal reflections of the TL, TLL and
        /// TLLL standards at this port, and divides each row and its right-hand side by U. Dividing
        /// row r by U[r] scales its residual by 1/U[r], so with the default divisors the three
        /// thru-like rows count one eighth as much as open and short.
        /// </summary>
        public void Perform1PLeastSquaresCal_8_Phase1(int port, CalPort thisPort)
        {
            FloatVector argW = new FloatVector(8);
            getWeightArray(1, out argW);
            string myPortJ = "x";

            FloatComplexVector Sa, Sb, Sc, Sd, Se, S1, S2, S3, Sco, Sro, Stu;
            FloatComplexMatrix S = new FloatComplexMatrix(8, 3);
            FloatComplexVector Z1 = new FloatComplexVector(8);
            FloatComplexVector X = new FloatComplexVector(3);
            FloatVector U = new FloatVector(8);
            // Copied element by element into U, so the load-row overrides below leave argW
            // untouched.
            U[0] = argW[0]; U[1] = argW[1]; U[2] = argW[2]; U[3] = argW[3]; U[4] = argW[4]; U[5] = argW[5]; U[6] = argW[6]; U[7] = argW[7];

            // S1, S2 and S3 here are locals that hide the inherited index fields of the same
            // names; this.S1 to this.S3 reach the short-standard indices. S4 has no local, so the
            // bare name below is the field.
            Sa = sData[L1]; Sb = sData[O1]; Sc = sData[this.S1]; Sd = sData[LL1]; Se = sData[LLL1]; S1 = sData[TLxx]; S2 = sData[TLLxx]; S3 = sData[TLLLxx];
            Sco = OCX[0]; Sro = OCX[1]; Stu = OCX[2];

            if (port == 2)
            {
                Sa = sData[L2]; Sb = sData[O2]; Sc = sData[this.S2]; Sd = sData[LL2]; Se = sData[LLL2];
                // Port 1, and port 3 of pair 3-4, read the xx thru rows. Port 2 reads yy only for
                // pair 1-2 and keeps xx otherwise. Port 3 of other pairs and port 4 read yy.
                if (thisPort == CalPort.Port_12) { S1 = sData[TLyy]; S2 = sData[TLLyy]; S3 = sData[TLLLyy]; myPortJ = "y"; }
                Sco = OCX[6]; Sro = OCX[7]; Stu = OCX[8];
            }

            else if (port == 3)
            {
                Sa = sData[L3]; Sb = sData[O3]; Sc = sData[this.S3]; Sd = sData[LL3]; Se = sData[LLL3];
                myPortJ = "y";
                if (thisPort != CalPort.Port_34) { S1 = sData[TLyy]; S2 = sData[TLLyy]; S3 = sData[TLLLyy]; }
                else { myPortJ = "x"; }
                Sco = OCX[12]; Sro = OCX[19]; Stu = OCX[17];
            }
            else if (port == 4)
            {
                Sa = sData[L4]; Sb = sData[O4]; Sc = sData[S4]; Sd = sData[LL4]; Se = sData[LLL4];
                myPortJ = "y";
                S1 = sData[TLyy]; S2 = sData[TLLyy]; S3 = sData[TLLLyy];
                Sco = OCX[24]; Sro = OCX[33]; Stu = OCX[31];
            }

            // For pair 1-2 the model names use the port number, so the TL model becomes TL11 or
            // TL22 instead of TLxx or TLyy.
            if (thisPort == CalPort.Port_12)
            {
                myPortJ = port.ToString();
            }

            // The summed measured magnitudes of the L and LL rows decide which gets divisor 1 and
            // which 2, replacing W1 and W4. With sums 3.0 and 5.0, L gets 1 and LL gets 2; equal
            // sums give L 2 and LL 1.
            double t1 = NMathFunctions.Sum(NMathFunctions.Abs(Sa));
            double t2 = NMathFunctions.Sum(NMathFunctions.Abs(Sd));

            if (t1 < t2)
            {
                U[0] = 1.0F;
                U[3] = 2.0F;
            }
            else
            {
                U[0] = 2.0F;
                U[3] = 1.0F;
            }

            FloatComplexVector temp_L = GetCalStandardModel("S" + port.ToString());
            FloatComplexVector temp_Open = GetCalStandardModel("O" + port.ToString());
            FloatComplexVector temp_Short = GetCalStandardModel("L" + port.ToString());
            FloatComplexVector temp_LL = GetCalStandardModel("LL" + port.ToString());
            FloatComplexVector temp_LLL = GetCalStandardModel("LLL" + port.ToString());
            FloatComplexVector TL = GetCalStandardModel("TL" + myPortJ.ToString() + myPortJ.ToString());
            FloatComplexVector TLL = GetCalStandardModel("TLL" + myPortJ.ToString() + myPortJ.ToString());
            FloatComplexVector TLLL = GetCalStandardModel("TLLL" + myPortJ.ToString() + myPortJ.ToString());
            for (int i = 0; i < NPoints; i++)
            {
                // Each row and its right-hand side share the divisor, so the exact solution is
                // unchanged and only each row's share of the fit moves.
                Z1[0] = Sa[i] / U[0];
                Z1[1] = Sb[i] / U[1];
                Z1[2] = Sc[i] / U[2];
                Z1[3] = Sd[i] / U[3];
                Z1[4] = Se[i] / U[4];
                Z1[5] = S1[i] / U[5];
                Z1[6] = S2[i] / U[6];
                Z1[7] = S3[i] / U[7];

                S[0, 0] = (FloatComplex)(1.0F / U[0]);
                S[1, 0] = (FloatComplex)(1.0F / U[1]);
                S[2, 0] = (FloatComplex)(1.0F / U[2]);
                S[3, 0] = (FloatComplex)(1.0F / U[3]);
                S[4, 0] = (FloatComplex)(1.0F / U[4]);
                S[5, 0] = (FloatComplex)(1.0F / U[5]);
                S[6, 0] = (FloatComplex)(1.0F / U[6]);
                S[7, 0] = (FloatComplex)(1.0F / U[7]);

                S[0, 1] = Sa[i] * temp_Short[i] / U[0];
                S[1, 1] = Sb[i] * temp_Open[i] / U[1];
                S[2, 1] = Sc[i] * temp_L[i] / U[2];
                S[3, 1] = Sd[i] * temp_LL[i] / U[3];
                S[4, 1] = Se[i] * temp_LLL[i] / U[4];
                S[5, 1] = S1[i] * TL[i] / U[5];
                S[6, 1] = S2[i] * TLL[i] / U[6];
                S[7, 1] = S3[i] * TLLL[i] / U[7];

                S[0, 2] = -temp_Short[i] / U[0];
                S[1, 2] = -temp_Open[i] / U[1];
                S[2, 2] = -temp_L[i] / U[2];
                S[3, 2] = -temp_LL[i] / U[3];
                S[4, 2] = -temp_LLL[i] / U[4];
                S[5, 2] = -TL[i] / U[5];
                S[6, 2] = -TLL[i] / U[6];
                S[7, 2] = -TLLL[i] / U[7];

                try
                {
                    FloatComplexLeastSquares LS = new FloatComplexLeastSquares(S, Z1);

                    // Results land in the same OCX slots as the five-standard solve, so each pass
                    // overwrites the previous one.
                    Sco[i] = (FloatComplex)LS.X[0];
                    Sro[i] = (FloatComplex)LS.X[1];
                    Stu[i] = (FloatComplex)(Sro[i] * Sco[i]) - (FloatComplex)LS.X[2];
                }
                catch (Exception ex)
                {
                    Sco[i] = Sa[i];
                    exx = ex;
                }
            }
        }

        /// <summary>
        /// Same as phase 1 but starting from W*_2. When rankWeights is true, getWeight_Phase2
        /// replaces all eight divisors at every point.
        /// </summary>
        public void Perform1PLeastSquaresCal_8_Phase2(int port, bool rankWeights, CalPort thisPort)
        {

            FloatVector Weights;

            getWeightArray(2, out Weights);
            string myPortJ = "x";

            FloatComplexVector Sa, Sb, Sc, Sd, Se, S1, S2, S3, Sco, Sro, Stu;
            FloatComplexMatrix S = new FloatComplexMatrix(8, 3);
            FloatComplexVector Z1 = new FloatComplexVector(8);
            FloatComplexVector X = new FloatComplexVector(3);
            FloatVector U = new FloatVector(8);
            U[0] = Weights[0]; U[1] = Weights[1]; U[2] = Weights[2]; U[3] = Weights[3]; U[4] = Weights[4]; U[5] = Weights[5]; U[6] = Weights[6]; U[7] = Weights[7];

            Sa = sData[L1]; Sb = sData[O1]; Sc = sData[this.S1]; Sd = sData[LL1]; Se = sData[LLL1]; S1 = sData[TLxx]; S2 = sData[TLLxx]; S3 = sData[TLLLxx];
            Sco = OCX[0]; Sro = OCX[1]; Stu = OCX[2];

            if (port == 2)
            {
                Sa = sData[L2]; Sb = sData[O2]; Sc = sData[this.S2]; Sd = sData[LL2]; Se = sData[LLL2];
                if (thisPort == CalPort.Port_12) { myPortJ = "y"; S1 = sData[TLyy]; S2 = sData[TLLyy]; S3 = sData[TLLLyy]; }
                Sco = OCX[6]; Sro = OCX[7]; Stu = OCX[8];
            }

            else if (port == 3)
            {
                Sa = sData[L3]; Sb = sData[O3]; Sc = sData[this.S3]; Sd = sData[LL3]; Se = sData[LLL3];
                myPortJ = "y";
                if (thisPort != CalPort.Port_34) { S1 = sData[TLyy]; S2 = sData[TLLyy]; S3 = sData[TLLLyy]; }
                else { myPortJ = "x"; }
                
                Sco = OCX[12]; Sro = OCX[19]; Stu = OCX[17];
            }
            else if (port == 4)
            {
                Sa = sData[L4]; Sb = sData[O4]; Sc = sData[S4]; Sd = sData[LL4]; Se = sData[LLL4];
                myPortJ = "y";
                S1 = sData[TLyy]; S2 = sData[TLLyy]; S3 = sData[TLLLyy];
                Sco = OCX[24]; Sro = OCX[33]; Stu = OCX[31];
            }

            if (thisPort == CalPort.Port_12)
            {
                myPortJ = port.ToString();
            }

            double t1 = NMathFunctions.Sum(NMathFunctions.Abs(Sa));
            double t2 = NMathFunctions.Sum(NMathFunctions.Abs(Sd));

            // With rankWeights false these divisors hold for every point; with it true
            // getWeight_Phase2 replaces U before its first use, so this choice has no effect.
            if (t1 < t2)
            {
                U[0] = 1.0F;
                U[3] = 2.0F;
            }
            else
            {
                U[0] = 2.0F;
                U[3] = 1.0F;
            }

            FloatComplexVector temp_L = GetCalStandardModel("S" + port.ToString());
            FloatComplexVector temp_Open = GetCalStandardModel("O" + port.ToString());
            FloatComplexVector temp_Short = GetCalStandardModel("L" + port.ToString());
            FloatComplexVector temp_LL = GetCalStandardModel("LL" + port.ToString());
            FloatComplexVector temp_LLL = GetCalStandardModel("LLL" + port.ToString());
            FloatComplexVector TL = GetCalStandardModel("TL" + myPortJ.ToString() + myPortJ.ToString());
            FloatComplexVector TLL = GetCalStandardModel("TLL" + myPortJ.ToString() + myPortJ.ToString());
            FloatComplexVector TLLL = GetCalStandardModel("TLLL" + myPortJ.ToString() + myPortJ.ToString());

            for (int i = 0; i < NPoints; i++)
            {
                if (rankWeights)
                {
                    // Passes the L, LL and LLL models and the three TL-type models at this point,
                    // together with Freq[i]; the open and short models are not candidates.
                    getWeight_Phase2(temp_Short[i], temp_LL[i], temp_LLL[i], TL[i], TLL[i], TLLL[i], Freq[i], out U);
                }

                Z1[0] = Sa[i] / U[0];
                Z1[1] = Sb[i] / U[1];
                Z1[2] = Sc[i] / U[2];
                Z1[3] = Sd[i] / U[3];
                Z1[4] = Se[i] / U[4];
                Z1[5] = S1[i] / U[5];
                Z1[6] = S2[i] / U[6];
                Z1[7] = S3[i] / U[7];

                S[0, 0] = (FloatComplex)(1.0F / U[0]);
                S[1, 0] = (FloatComplex)(1.0F / U[1]);
                S[2, 0] = (FloatComplex)(1.0F / U[2]);
                S[3, 0] = (FloatComplex)(1.0F / U[3]);
                S[4, 0] = (FloatComplex)(1.0F / U[4]);
                S[5, 0] = (FloatComplex)(1.0F / U[5]);
                S[6, 0] = (FloatComplex)(1.0F / U[6]);
                S[7, 0] = (FloatComplex)(1.0F / U[7]);

                S[0, 1] = Sa[i] * temp_Short[i] / U[0];
                S[1, 1] = Sb[i] * temp_Open[i] / U[1];
                S[2, 1] = Sc[i] * temp_L[i] / U[2];
                S[3, 1] = Sd[i] * temp_LL[i] / U[3];
                S[4, 1] = Se[i] * temp_LLL[i] / U[4];
                S[5, 1] = S1[i] * TL[i] / U[5];
                S[6, 1] = S2[i] * TLL[i] / U[6];
                S[7, 1] = S3[i] * TLLL[i] / U[7];

                S[0, 2] = -temp_Short[i] / U[0];
                S[1, 2] = -temp_Open[i] / U[1];
                S[2, 2] = -temp_L[i] / U[2];
                S[3, 2] = -temp_LL[i] / U[3];
                S[4, 2] = -temp_LLL[i] / U[4];
                S[5, 2] = -TL[i] / U[5];
                S[6, 2] = -TLL[i] / U[6];
                S[7, 2] = -TLLL[i] / U[7];

                try
                {
                    FloatComplexLeastSquares LS = new FloatComplexLeastSquares(S, Z1);

                    Sco[i] = (FloatComplex)LS.X[0];
                    Sro[i] = (FloatComplex)LS.X[1];
                    Stu[i] = (FloatComplex)(Sro[i] * Sco[i]) - (FloatComplex)LS.X[2];
                }
                catch (Exception ex)
                {
                    Sco[i] = Sa[i];
                    exx = ex;
                }
            }
        }

        /// <summary>
        /// Reads W1..W8 for a phase into an eight-element vector: phase 1 reads the _1 keys and any
        /// other value the _2 keys. With the defaults both give 2, 1, 1, 1, 2, 8, 8, 8.
        /// </summary>
        private void getWeightArray(int phase, out FloatVector myWeights)
        {
            myWeights = new FloatVector(8);
            string s;
            if (phase == 1)
            {
                for (int j = 1; j <= 8; j++)
                {
                    s = "W" + j.ToString() + "_1";
                    // Convert.ToSingle narrows each stored value to float.
                    myWeights[j - 1] = Convert.ToSingle(m_CustomHashTable[s]);
                }
            }
            else
            {
                for (int j = 1; j <= 8; j++)
                {
                    s = "W" + j.ToString() + "_2";
                    myWeights[j - 1] = Convert.ToSingle(m_CustomHashTable[s]);
                }
            }
        }

        /// <summary>
        /// Chooses per-point divisors from W*_2: all rows start at argW[7] (8 by default), and
        /// favoured rows get argW[0] (2 by default). Below 10.0E9 in freqx, the five reflection
        /// rows are favoured. Otherwise open and short are always favoured, plus the three of the
        /// six load-type models (L, LL, LLL, TL, TLL, TLLL) that score highest on the product of
        /// their pairwise distances.
        /// </summary>
        private void getWeight_Phase2(FloatComplex fc1, FloatComplex fc2, FloatComplex fc3, FloatComplex fc4, FloatComplex fc5, FloatComplex fc6, double freqx, out FloatVector U)
        {
            FloatComplexVector X = new FloatComplexVector(6);
            FloatVector argW;
            getWeightArray(2, out argW);

            U = new FloatVector(8, argW[7]);

            // Returns early at low frequency; at exactly 10.0E9 the search below runs.
            if (freqx < 10.0E9)
            {
                U[0] = argW[0];
                U[1] = argW[0];
                U[2] = argW[0];
                U[3] = argW[0];
                U[4] = argW[0];
                return;
            }

            X[0] = fc1;
            X[1] = fc2;
            X[2] = fc3;
            X[3] = fc4;
            X[4] = fc5;
            X[5] = fc6;

            U[1] = argW[0];
            U[2] = argW[0];

            int j, k, l;
            int ar1 = 0, ar2 = 0, ar3 = 0;
            float Dsum = 0.0f, a;
            // Tries all 20 triples j < k < l of the six candidates. Each of TL (3), TLL (4) or
            // TLLL (5) in a triple multiplies the score by 0.1, so a triple holding TL and TLL
            // needs a raw product a hundred times larger to win.
            for (j = 0; j < 4; j++)
            {
                for (k = j + 1; k < 5; k++)
                {
                    for (l = k + 1; l < 6; l++)
                    {
                        float fac1 = 1, fac2 = 1, fac3 = 1;
                        // Each factor tests one specific index against all of j, k and l, so a
                        // triple of 3, 4 and 5 is scaled by 0.001.
                        if (j == 3 || k == 3 || l == 3) fac1 = 0.1f;
                        if (j == 4 || k == 4 || l == 4) fac2 = 0.1f;
                        if (j == 5 || k == 5 || l == 5) fac3 = 0.1f;

                        // The modulus of a complex difference is the distance between two models
                        // in the complex plane.
                        var z1 = NMathFunctions.Abs(X[j] - X[l]);
                        var z2 = NMathFunctions.Abs(X[k] - X[l]);
                        var z3 = NMathFunctions.Abs(X[j] - X[k]);

                        a = z1 * z2 * z3 * fac1 * fac2 * fac3;

                        // The strict comparison keeps the first triple on ties; if every score is
                        // zero, nothing is chosen and ar1 to ar3 stay 0.
                        if (a > Dsum)
                        {
                            ar1 = j; ar2 = k; ar3 = l; Dsum = a;
                        }
                    }
                }
            }

            // Candidate 0 maps to row 0, and candidate n ≥ 1 to row n + 2, skipping open and short
            // at rows 1 and 2. Only ar1 can be 0, since k and l start above j; triple (0, 2, 3)
            // favours rows 0, 4 and 5. If nothing was chosen, rows 0 and 2 get argW[0].
            if (ar1 == 0) U[0] = argW[0]; else U[ar1 + 2] = argW[0];
            U[ar2 + 2] = argW[0];
            U[ar3 + 2] = argW[0];
        }

        /// <summary>
        /// Plain pass-through to m_errorModel with no checks on the value set.
        /// </summary>
        public override MTEnum.CalType ErrorModel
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
    }

}//end namespace
