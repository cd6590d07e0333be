/*
 * Moves calibration error-term vectors between this calibration's OCX array, the channel's
 * RFCalCoefficientsTable, named standards passed to writeStandard, and the A and B field sets used
 * for a four-port step. Data goes outward through copyOCXtoMTQuad and the writeCal methods. It
 * comes back in through the copyTermIn overloads, which fill vectors held in m_HashTable, and
 * through copyMTTermtoOCX, which fills both the channel table and OCX. init_EDE_Quad reorders a
 * four-port dataset and the S..c fields into A and B for one chosen port. Every per-point loop
 * runs from 0 to NPoints, so each vector it touches must hold at least NPoints entries.
 */
#pragma warning disable 108

namespace Rendalor.Calibration
{
    using CenterSpace.NMath.Core;

    using AC_MiddleTierPublic;
    using AC_MiddleTierPublic.MTEnum;
    using AC_MiddleTierPublic.PostProcessing.Calibration;

    public partial class BaseCal
    {
        /// <summary>
        /// copying s_44 and the S..c terms to A and B, ordered for the given port
        /// </summary>
        /// <param name="s_44"></param>
        /// <param name="myEDEPort"></param>
        private void init_EDE_Quad(IS4PData s_44, CalPort myEDEPort)
        {
            // The casts to IMTSXPData, IS2PData and IS3PData require s_44 to implement all of
            // them; any missing one throws InvalidCastException at its cast.
            ede_points = ((IMTSXPData)s_44).NumPoints;

            // Each branch applies one port ordering to both A and B. A letter pair such as "bc"
            // picks the row and column of the reordered four-port matrix. If myEDEPort matches
            // none of the six ports, only ede_points changes, and A and B keep whatever they held
            // before.
            if (myEDEPort == (CalPort)ED3)
            {
                // For ED3 the order is ports 1,2,3,4, so letters a to d map straight to ports 1 to
                // 4; for example Abc = S23 and Adb = S42.
                Aaa = ((IS2PData)s_44).S11;
                Aab = ((IS2PData)s_44).S12;
                Aac = ((IS3PData)s_44).S13;
                Aad = s_44.S14;
                Aba = ((IS2PData)s_44).S21;
                Abb = ((IS2PData)s_44).S22;
                Abc = ((IS3PData)s_44).S23;
                Abd = s_44.S24;
                Aca = ((IS3PData)s_44).S31;
                Acb = ((IS3PData)s_44).S32;
                Acc = ((IS3PData)s_44).S33;
                Acd = s_44.S34;
                Ada = s_44.S41;
                Adb = s_44.S42;
                Adc = s_44.S43;
                Add = s_44.S44;

                // B uses the same ordering as A but draws from the S..c fields. If the ordering of
                // one set is changed, the other must change in the same way or the two matrices no
                // longer line up.
                Baa = S11c;
                Bab = S12c;
                Bac = S13c;
                Bad = S14c;
                Bba = S21c;
                Bbb = S22c;
                Bbc = S23c;
                Bbd = S24c;
                Bca = S31c;
                Bcb = S32c;
                Bcc = S33c;
                Bcd = S34c;
                Bda = S41c;
                Bdb = S42c;
                Bdc = S43c;
                Bdd = S44c;
            }
            else if (myEDEPort == (CalPort)ET31)
            {
                // For ET31 the order is ports 1,3,2,4 (a=1, b=3, c=2, d=4), which swaps ports 2
                // and 3; for example Aab = S13 and Abc = S32.
                Aaa = ((IS2PData)s_44).S11;
                Aab = ((IS3PData)s_44).S13;
                Aac = ((IS2PData)s_44).S12;
                Aad = s_44.S14;
                Aba = ((IS3PData)s_44).S31;
                Abb = ((IS3PData)s_44).S33;
                Abc = ((IS3PData)s_44).S32;
                Abd = s_44.S34;
                Aca = ((IS2PData)s_44).S21;
                Acb = ((IS3PData)s_44).S23;
                Acc = ((IS2PData)s_44).S22;
                Acd = s_44.S24;
                Ada = s_44.S41;
                Adb = s_44.S43;
                Adc = s_44.S42;
                Add = s_44.S44;


                // The same 1,3,2,4 order as A, applied to the S..c fields.
                Baa = S11c;
                Bab = S13c;
                Bac = S12c;
                Bad = S14c;
                Bba = S31c;
                Bbb = S33c;
                Bbc = S32c;
                Bbd = S34c;
                Bca = S21c;
                Bcb = S23c;
                Bcc = S22c;
                Bcd = S24c;
                Bda = S41c;
                Bdb = S43c;
                Bdc = S42c;
                Bdd = S44c;
            }
            else if (myEDEPort == (CalPort)ET32)
            {
                // For ET32 the order is ports 1,4,2,3 (a=1, b=4, c=2, d=3); for example Abc = S42
                // because b is port 4 and c is port 2, and Aad = S13.
                Aaa = ((IS2PData)s_44).S11;
                Aab = s_44.S14;
                Aac = ((IS2PData)s_44).S12;
                Aad = ((IS3PData)s_44).S13;

                Aba = s_44.S41;
                Abb = s_44.S44;
                Abc = s_44.S42;
                Abd = s_44.S43;

                Aca = ((IS2PData)s_44).S21;
                Acb = s_44.S24;
                Acc = ((IS2PData)s_44).S22;
                Acd = ((IS3PData)s_44).S23;

                Ada = ((IS3PData)s_44).S31;
                Adb = s_44.S34;
                Adc = ((IS3PData)s_44).S32;
                Add = ((IS3PData)s_44).S33;

                // The same 1,4,2,3 order as A, applied to the S..c fields.
                Baa = S11c;
                Bab = S14c;
                Bac = S12c;
                Bad = S13c;
                Bba = S41c;
                Bbb = S44c;
                Bbc = S42c;
                Bbd = S43c;
                Bca = S21c;
                Bcb = S24c;
                Bcc = S22c;
                Bcd = S23c;
                Bda = S31c;
                Bdb = S34c;
                Bdc = S32c;
                Bdd = S33c;
            }
            else if (myEDEPort == (CalPort)EX23)
            {
                // For EX23 the order is ports 2,3,1,4 (a=2, b=3, c=1, d=4); for example Acc = S11
                // and Ada = S42.
                Aaa = ((IS2PData)s_44).S22;
                Aab = ((IS3PData)s_44).S23;
                Aac = ((IS2PData)s_44).S21;
                Aad = s_44.S24;
                Aba = ((IS3PData)s_44).S32;
                Abb = ((IS3PData)s_44).S33;
                Abc = ((IS3PData)s_44).S31;
                Abd = s_44.S34;
                Aca = ((IS2PData)s_44).S12;
                Acb = ((IS3PData)s_44).S13;
                Acc = ((IS2PData)s_44).S11;
                Acd = s_44.S14;
                Ada = s_44.S42;
                Adb = s_44.S43;
                Adc = s_44.S41;
                Add = s_44.S44;

                // The same 2,3,1,4 order as A, applied to the S..c fields.
                Baa = S22c;
                Bab = S23c;
                Bac = S21c;
                Bad = S24c;
                Bba = S32c;
                Bbb = S33c;
                Bbc = S31c;
                Bbd = S34c;
                Bca = S12c;
                Bcb = S13c;
                Bcc = S11c;
                Bcd = S14c;
                Bda = S42c;
                Bdb = S43c;
                Bdc = S41c;
                Bdd = S44c;
            }
            else if (myEDEPort == (CalPort)ED4)
            {
                // For ED4 the order is ports 2,4,1,3 (a=2, b=4, c=1, d=3); for example Aab = S24
                // and Abc = S41.
                Aaa = ((IS2PData)s_44).S22;
                Aab = s_44.S24;
                Aac = ((IS2PData)s_44).S21;
                Aad = ((IS3PData)s_44).S23;
                Aba = s_44.S42;
                Abb = s_44.S44;
                Abc = s_44.S41;
                Abd = s_44.S43;
                Aca = ((IS2PData)s_44).S12;
                Acb = s_44.S14;
                Acc = ((IS2PData)s_44).S11;
                Acd = ((IS3PData)s_44).S13;
                Ada = ((IS3PData)s_44).S32;
                Adb = s_44.S34;
                Adc = ((IS3PData)s_44).S31;
                Add = ((IS3PData)s_44).S33;

                // The same 2,4,1,3 order as A, applied to the S..c fields.
                Baa = S22c;
                Bab = S24c;
                Bac = S21c;
                Bad = S23c;
                Bba = S42c;
                Bbb = S44c;
                Bbc = S41c;
                Bbd = S43c;
                Bca = S12c;
                Bcb = S14c;
                Bcc = S11c;
                Bcd = S13c;
                Bda = S32c;
                Bdb = S34c;
                Bdc = S31c;
                Bdd = S33c;
            }
            else if (myEDEPort == (CalPort)EX14)
            {
                // For EX14 the order is ports 3,4,1,2 (a=3, b=4, c=1, d=2); for example Aab = S34
                // and Acd = S12.
                Aaa = ((IS3PData)s_44).S33;
                Aab = s_44.S34;
                Aac = ((IS3PData)s_44).S31;
                Aad = ((IS3PData)s_44).S32;
                Aba = s_44.S43;
                Abb = s_44.S44;
                Abc = s_44.S41;
                Abd = s_44.S42;
                Aca = ((IS3PData)s_44).S13;
                Acb = s_44.S14;
                Acc = ((IS2PData)s_44).S11;
                Acd = ((IS2PData)s_44).S12;
                Ada = ((IS3PData)s_44).S23;
                Adb = s_44.S24;
                Adc = ((IS2PData)s_44).S21;
                Add = ((IS2PData)s_44).S22;

                // The same 3,4,1,2 order as A, applied to the S..c fields.
                Baa = S33c;
                Bab = S34c;
                Bac = S31c;
                Bad = S32c;
                Bba = S43c;
                Bbb = S44c;
                Bbc = S41c;
                Bbd = S42c;
                Bca = S13c;
                Bcb = S14c;
                Bcc = S11c;
                Bcd = S12c;
                Bda = S23c;
                Bdb = S24c;
                Bdc = S21c;
                Bdd = S22c;
            }
        }

        // THIS FUNCTION COPIES THIS CAL TO THE MT CAL
        public void copyOCXtoMTQuad()
        {
            // The channel table is written only when a channel exists. The writeStandard calls
            // below run either way, so the standards are written even with no channel.
            if (ChannelAccessPoint != null)
            {
                // Two kinds of OCX index are used. Literal indices go with named enum members (0
                // EDF, 1 ESF, 2 ERF, 3 ETF, 4 ELF, 5 EXF, 6 EDR, 7 ESR, 8 ERR, 9 ETR, 15 ET13, 17
                // ET33). copyMTTermtoOCX uses the same literal mapping, so both methods must
                // change together.
                copyTerm(OCX[0], ErrorTerms.EDF);
                copyTerm(OCX[1], ErrorTerms.ESF);
                copyTerm(OCX[2], ErrorTerms.ERF);
                copyTerm(OCX[6], ErrorTerms.EDR);
                copyTerm(OCX[7], ErrorTerms.ESR);
                copyTerm(OCX[8], ErrorTerms.ERR);
                // Here one integer serves as both the OCX index and the ErrorTerms value after the
                // cast, so for these terms the OCX slot equals the enum's numeric value.
                copyTerm(OCX[ED3], (ErrorTerms)ED3);
                copyTerm(OCX[EP3S], (ErrorTerms)EP3S);
                // The ET33 term is stored at OCX[17] and ET13 at OCX[15]; writeStandard reads them
                // back from the same slots under the names "ET33" and "ET13".
                copyTerm(OCX[17], ErrorTerms.ET33);
                copyTerm(OCX[ED4], (ErrorTerms)ED4);
                copyTerm(OCX[EP4S], (ErrorTerms)EP4S);
                copyTerm(OCX[ET44], (ErrorTerms)ET44);
                copyTerm(OCX[EP1L], (ErrorTerms)EP1L);
                copyTerm(OCX[4], ErrorTerms.ELF);
                copyTerm(OCX[EP3L], (ErrorTerms)EP3L);
                copyTerm(OCX[EP4L], (ErrorTerms)EP4L);
                copyTerm(OCX[9], ErrorTerms.ETR);
                copyTerm(OCX[EX12], (ErrorTerms)EX12);
                copyTerm(OCX[15], ErrorTerms.ET13);
                copyTerm(OCX[EX13], (ErrorTerms)EX13);
                copyTerm(OCX[ET14], (ErrorTerms)ET14);
                copyTerm(OCX[EX14], (ErrorTerms)EX14);
                copyTerm(OCX[3], ErrorTerms.ETF);
                copyTerm(OCX[5], ErrorTerms.EXF);
                copyTerm(OCX[ET23], (ErrorTerms)ET23);
                copyTerm(OCX[EX23], (ErrorTerms)EX23);
                copyTerm(OCX[ET24], (ErrorTerms)ET24);
                copyTerm(OCX[EX24], (ErrorTerms)EX24);
                copyTerm(OCX[ET31], (ErrorTerms)ET31);
                copyTerm(OCX[EX31], (ErrorTerms)EX31);
                copyTerm(OCX[ET32], (ErrorTerms)ET32);
                copyTerm(OCX[EX32], (ErrorTerms)EX32);
                copyTerm(OCX[ET34], (ErrorTerms)ET34);
                copyTerm(OCX[EX34], (ErrorTerms)EX34);
                copyTerm(OCX[ET41], (ErrorTerms)ET41);
                copyTerm(OCX[EX41], (ErrorTerms)EX41);
                copyTerm(OCX[ET42], (ErrorTerms)ET42);
                copyTerm(OCX[EX42], (ErrorTerms)EX42);
                copyTerm(OCX[ET43], (ErrorTerms)ET43);
                copyTerm(OCX[EX43], (ErrorTerms)EX43);
                release_calSetup();
            }


            // This standard list is identical to writeCal4's and writes 28 terms; it has no EX
            // entries. The name and index pairs follow the enum mapping above, for example "ED1"
            // from OCX[0] (EDF) and "ET21" from OCX[3] (ETF).
            writeStandard("ED1", OCX[0]);
            writeStandard("ED2", OCX[6]);
            writeStandard("ED3", OCX[ED3]);
            writeStandard("ED4", OCX[ED4]);
            writeStandard("EP1S", OCX[1]);
            writeStandard("EP2S", OCX[7]);
            writeStandard("EP3S", OCX[EP3S]);
            writeStandard("EP4S", OCX[EP4S]);
            writeStandard("ET11", OCX[2]);
            writeStandard("ET22", OCX[8]);
            writeStandard("ET33", OCX[17]);
            writeStandard("ET44", OCX[ET44]);
            writeStandard("EP1L", OCX[EP1L]);
            writeStandard("EP2L", OCX[4]);
            writeStandard("EP3L", OCX[EP3L]);
            writeStandard("EP4L", OCX[EP4L]);
            writeStandard("ET12", OCX[9]);
            writeStandard("ET13", OCX[15]);
            writeStandard("ET14", OCX[ET14]);
            writeStandard("ET21", OCX[3]);
            writeStandard("ET23", OCX[ET23]);
            writeStandard("ET24", OCX[ET24]);
            writeStandard("ET31", OCX[ET31]);
            writeStandard("ET32", OCX[ET32]);
            writeStandard("ET34", OCX[ET34]);
            writeStandard("ET41", OCX[ET41]);
            writeStandard("ET42", OCX[ET42]);
            writeStandard("ET43", OCX[ET43]);
        }

        /// <summary>
        /// Writes the same 28 four-port standards as the end of copyOCXtoMTQuad, without touching
        /// the channel table.
        /// </summary>
        public void writeCal4()
        {
            writeStandard("ED1", OCX[0]);
            writeStandard("ED2", OCX[6]);
            writeStandard("ED3", OCX[ED3]);
            writeStandard("ED4", OCX[ED4]);
            writeStandard("EP1S", OCX[1]);
            writeStandard("EP2S", OCX[7]);
            writeStandard("EP3S", OCX[EP3S]);
            writeStandard("EP4S", OCX[EP4S]);
            writeStandard("ET11", OCX[2]);
            writeStandard("ET22", OCX[8]);
            writeStandard("ET33", OCX[17]);
            writeStandard("ET44", OCX[ET44]);
            writeStandard("EP1L", OCX[EP1L]);
            writeStandard("EP2L", OCX[4]);
            writeStandard("EP3L", OCX[EP3L]);
            writeStandard("EP4L", OCX[EP4L]);
            writeStandard("ET12", OCX[9]);
            writeStandard("ET13", OCX[15]);
            writeStandard("ET14", OCX[ET14]);
            writeStandard("ET21", OCX[3]);
            writeStandard("ET23", OCX[ET23]);
            writeStandard("ET24", OCX[ET24]);
            writeStandard("ET31", OCX[ET31]);
            writeStandard("ET32", OCX[ET32]);
            writeStandard("ET34", OCX[ET34]);
            writeStandard("ET41", OCX[ET41]);
            writeStandard("ET42", OCX[ET42]);
            writeStandard("ET43", OCX[ET43]);
        }

        /// <summary>
        /// Writes the two-port subset of 12 standards: directivity, source match, reflection
        /// tracking, load match and transmission tracking for ports 1 and 2, plus the two isolation
        /// terms.
        /// </summary>
        public void writeCal2()
        {
            writeStandard("ED1", OCX[0]);
            writeStandard("ED2", OCX[6]);
            writeStandard("EP1S", OCX[1]);
            writeStandard("EP2S", OCX[7]);
            writeStandard("ET11", OCX[2]);
            writeStandard("ET22", OCX[8]);
            writeStandard("EP1L", OCX[EP1L]);
            writeStandard("EP2L", OCX[4]);
            writeStandard("ET12", OCX[9]);
            writeStandard("ET21", OCX[3]);
            // "EX12" reads the slot named by EX12, while "EX21" reads literal slot 5, which
            // copyTerm pairs with ErrorTerms.EXF.
            writeStandard("EX12", OCX[EX12]);
            writeStandard("EX21", OCX[5]);
        }

        private void release_calSetup()
        {

        }

        /// <summary>
        /// Copies the first NPoints values of fcv into the channel's coefficient entry for calterm,
        /// one point at a time. ChannelAccessPoint is used without a null check, so the caller must
        /// make sure a channel exists, as copyOCXtoMTQuad does.
        /// </summary>
        private void copyTerm(FloatComplexVector fcv, ErrorTerms calterm)
        {
            int p;
            for (p = 0; p < NPoints; p++)
            {
                ChannelAccessPoint.RFCalCoefficientsTable[calterm].DataValue[p] = fcv[p];
            }
        }

        /// <summary>
        /// Works like copyTerm but writes into the factory coefficient table, leaving the normal
        /// RFCalCoefficientsTable unchanged.
        /// </summary>
        private void copyTermFactory(FloatComplexVector fcv, ErrorTerms calterm)
        {
            int p;
            for (p = 0; p < NPoints; p++)
            {
                ChannelAccessPoint.FactoryRFCalCoefficientsTable[calterm].DataValue[p] = fcv[p];
            }
        }

        // THIS FUNCTION COPIES THIS MTTERM TO THIS CAL'S TERM
        public void copyTermIn(string dataReference, ErrorTerms errorTerms)
        {
            // Works in the reverse direction of copyTerm: the channel's values are copied into the
            // vector stored under dataReference. Unlike the three-argument overload, this one does
            // not try m_aliasTable.
            if (this.m_HashTable.ContainsKey(dataReference))
            {
                // The vector taken from m_HashTable is filled element by element rather than
                // replaced, so the object stored under dataReference receives the new values. It
                // must hold at least NPoints entries.
                FloatComplexVector myCalTerm = (FloatComplexVector)this.m_HashTable[dataReference];
                for (int p = 0; p < NPoints; p++)
                {
                    myCalTerm[p] = ChannelAccessPoint.RFCalCoefficientsTable[errorTerms].DataValue[p];
                }
            }
            else
            {
                // An unknown name is reported as a CalException rather than being skipped.
                throw new CalException("CopyTermIn function does not know " + dataReference);
            }
        }

        /// <summary>
        /// Fills OC1 to OC12 from collection C. OC1 to OC10 follow the term order EDF, ESF, ERF,
        /// ETF, ELF, EXF, EDR, ESR, ERR, ETR, the same order as the literal OCX indices 0 to 9.
        /// OC11 and OC12 take EP1L and EX12.
        /// </summary>
        private void copyTermsIn(IRFCalCoefficientCollection C)
        {
            // Each call resolves its name directly or through m_aliasTable. The first unknown name
            // throws, and terms copied before it stay copied.
            copyTermIn("OC1", ErrorTerms.EDF, C);
            copyTermIn("OC2", ErrorTerms.ESF, C);
            copyTermIn("OC3", ErrorTerms.ERF, C);
            copyTermIn("OC4", ErrorTerms.ETF, C);
            copyTermIn("OC5", ErrorTerms.ELF, C);
            copyTermIn("OC6", ErrorTerms.EXF, C);
            copyTermIn("OC7", ErrorTerms.EDR, C);
            copyTermIn("OC8", ErrorTerms.ESR, C);
            copyTermIn("OC9", ErrorTerms.ERR, C);
            copyTermIn("OC10", ErrorTerms.ETR, C);
            copyTermIn("OC11", (ErrorTerms)EP1L, C);
            copyTermIn("OC12", (ErrorTerms)EX12, C);
        }

        /// <summary>
        /// Works like the two-argument overload but reads from the given collection C instead of
        /// the channel. If dataReference is not itself a key, its alias from m_aliasTable is tried.
        /// </summary>
        public void copyTermIn(string dataReference, ErrorTerms errorTerms, IRFCalCoefficientCollection C)
        {
            // The direct name is checked first, so an entry stored under the exact name wins over
            // any alias; m_aliasTable is consulted only when the direct lookup fails.
            if ((this.m_HashTable.ContainsKey(dataReference)))
            {
                FloatComplexVector myCalTerm = (FloatComplexVector)this.m_HashTable[dataReference];
                for (int p = 0; p < NPoints; p++)
                {
                    myCalTerm[p] = C[errorTerms].DataValue[p];
                }
            }
            else if ((this.m_HashTable.ContainsKey(m_aliasTable[dataReference])))
            {
                // The vector is found through the alias. For example, if "OC11" is not a key but
                // m_aliasTable maps it to a name that is, the vector under that name receives C's
                // EP1L values.
                FloatComplexVector myCalTerm = (FloatComplexVector)this.m_HashTable[m_aliasTable[dataReference]];
                for (int p = 0; p < NPoints; p++)
                {
                    myCalTerm[p] = C[errorTerms].DataValue[p];
                }
            }
            else
            {
                throw new CalException("CopyTermIn function does not know " + dataReference);
            }
        }

        /// <summary>
        /// Takes one term as interleaved floats (real, imaginary, real, imaginary and so on) and
        /// stores each point both in the channel table and, for the terms listed in the switch, in
        /// the matching OCX vector. It returns false without writing anything if the size does not
        /// match.
        /// </summary>
        public bool copyMTTermtoOCX(float[] fcv, ErrorTerms errorTerms)
        {
            bool result = true;
            // The check uses integer division. With NPoints = 201, an array of 402 floats passes,
            // and so does 403, whose last float is never read; 400 fails and returns false.
            if (NPoints == (fcv.Length / 2))
            {
                int i = 0;
                float re = 0;
                float im = 0;
                // i moves two steps per point. For p = 0 it reads fcv[0] and fcv[1], for p = 1 it
                // reads fcv[2] and fcv[3], so point p uses fcv[2p] and fcv[2p+1].
                for (int p = 0; p < NPoints; p++)
                {
                    re = fcv[i++];
                    im = fcv[i++];
                    FloatComplex cx = new FloatComplex(re, im);
                    // ChannelAccessPoint is dereferenced with no null check, so this method needs
                    // a channel to exist.
                    ChannelAccessPoint.RFCalCoefficientsTable[errorTerms].DataValue[p] = cx;
                    // The switch sits inside the point loop and picks the same OCX slot every
                    // time. Its index mapping must match the one in copyOCXtoMTQuad, or a round
                    // trip would send a term to the wrong slot. Terms with no case here are
                    // written only to the channel table.
                    switch (errorTerms)
                    {
                        case (ErrorTerms.EDF):
                            OCX[0][p] = cx;
                            break;
                        case (ErrorTerms.EDR):
                            OCX[6][p] = cx;
                            break;
                        case ((ErrorTerms)ED3):
                            OCX[ED3][p] = cx;
                            break;
                        case ((ErrorTerms)ED4):
                            OCX[ED4][p] = cx;
                            break;
                        case (ErrorTerms.ESF):
                            OCX[1][p] = cx;
                            break;
                        case (ErrorTerms.ESR):
                            OCX[7][p] = cx;
                            break;
                        case ((ErrorTerms)EP3S):
                            OCX[EP3S][p] = cx;
                            break;
                        case ((ErrorTerms)EP4S):
                            OCX[EP4S][p] = cx;
                            break;
                        case (ErrorTerms.ERF):
                            OCX[2][p] = cx;
                            break;
                        case (ErrorTerms.ERR):
                            OCX[8][p] = cx;
                            break;
                        case (ErrorTerms.ET33):
                            OCX[17][p] = cx;
                            break;
                        case ((ErrorTerms)ET44):
                            OCX[ET44][p] = cx;
                            break;
                        case ((ErrorTerms)EP1L):
                            OCX[EP1L][p] = cx;
                            break;
                        case (ErrorTerms.ELF):
                            OCX[4][p] = cx;
                            break;
                        case ((ErrorTerms)EP3L):
                            OCX[EP3L][p] = cx;
                            break;
                        case ((ErrorTerms)EP4L):
                            OCX[EP4L][p] = cx;
                            break;
                        case (ErrorTerms.ETR):
                            OCX[9][p] = cx;
                            break;
                        case ((ErrorTerms)EX12):
                            OCX[EX12][p] = cx;
                            break;
                        case (ErrorTerms.ET13):
                            OCX[15][p] = cx;
                            break;
                        case ((ErrorTerms)EX13):
                            OCX[EX13][p] = cx;
                            break;
                        case ((ErrorTerms)ET14):
                            OCX[ET14][p] = cx;
                            break;
                        case ((ErrorTerms)EX14):
                            OCX[EX14][p] = cx;
                            break;
                        case (ErrorTerms.ETF):
                            OCX[3][p] = cx;
                            break;
                        case (ErrorTerms.EXF):
                            OCX[5][p] = cx;
                            break;
                        case ((ErrorTerms)ET23):
                            OCX[ET23][p] = cx;
                            break;
                        case ((ErrorTerms)EX23):
                            OCX[EX23][p] = cx;
                            break;
                        case ((ErrorTerms)ET24):
                            OCX[ET24][p] = cx;
                            break;
                        case ((ErrorTerms)EX24):
                            OCX[EX24][p] = cx;
                            break;
                        case ((ErrorTerms)ET31):
                            OCX[ET31][p] = cx;
                            break;
                        case ((ErrorTerms)EX31):
                            OCX[EX31][p] = cx;
                            break;
                        case ((ErrorTerms)ET32):
                            OCX[ET32][p] = cx;
                            break;
                        case ((ErrorTerms)EX32):
                            OCX[EX32][p] = cx;
                            break;
                        case ((ErrorTerms)ET34):
                            OCX[ET34][p] = cx;
                            break;
                        case ((ErrorTerms)EX34):
                            OCX[EX34][p] = cx;
                            break;
                        case ((ErrorTerms)ET41):
                            OCX[ET41][p] = cx;
                            break;
                        case ((ErrorTerms)EX41):
                            OCX[EX41][p] = cx;
                            break;
                        case ((ErrorTerms)ET42):
                            OCX[ET42][p] = cx;
                            break;
                        case ((ErrorTerms)EX42):
                            OCX[EX42][p] = cx;
                            break;
                        case ((ErrorTerms)ET43):
                            OCX[ET43][p] = cx;
                            break;
                        case ((ErrorTerms)EX43):
                            OCX[EX43][p] = cx;
                            break;
                    }
                }
            }
            else
            {
                // On a size mismatch neither the channel table nor OCX is changed.
                result = false;
            }
            return result;
        }

        #region Calibration methods

        /// <summary>
        /// Combines calibrations A and B to make C.
        /// </summary>
        public void MergeCal(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IRFCalCoefficientCollection C, double xfreq)
        {
            // All the work is done by MergeFreqs, which gets A, B, C and xfreq in the same order.
            MergeFreqs(A, B, C, xfreq);
        }

        #endregion
    }
}
