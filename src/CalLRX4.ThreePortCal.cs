/*
 * Runs staged calibrations over several port pairs. Each entry method points the shared CalPort at
 * one pair at a time, runs a two-port LRX solve on it, and tracks two lists of error-term enums:
 * those still to find and those found. The singleton path then sets index fields through
 * initSingleton, so that performTRXCals can solve one single-ended port's terms from the sData
 * sweeps into the shared OCX arrays. PerformThruCals runs the configured thrus and derives what it
 * can of the remaining transmission terms from terms already found. Each step reads index fields
 * and OCX entries that earlier steps wrote, so the call order matters.
 */
using AC_MiddleTierPublic;
using CenterSpace.NMath.Core;
using System;
using System.Collections.Generic;

namespace Rendalor.Calibration
{
    /// <summary>
    /// This class deals with one or more LRX modules.
    /// 
    /// This class should contain methods and members only for calibrating an LRX module, and finally generating the calibration standards. 
    /// 
    /// When a subordinate class specific to an LRX module is loaded, the calibration standards built by this class should be copied into subordinate class objects.
    /// 
    /// In other words, this class should not contain code for calculating calibrations for standards for one-port and two-port, and port 3 and 4 calibrations.
    /// If the suborindate classes like CalSwitchPorts, CalReceivers and CalThru are written correctly, this class should not contain any code or methods about error terms
    /// or error adapters or flowgraph calcs.
    /// 
    /// </summary>
    internal partial class CalLRX4 : BaseCal
    {

        /// <summary>
        /// Solves two port pairs in turn with the two-port solver. Without a ChannelAccessPoint the
        /// pairs are 1-4 and then 2-3. The caller's CalPort is restored at the end. The term lists
        /// built here are not passed on to any thru step.
        /// </summary>
        private void Perform_Quad_Cal_1()
        {
            // Saved because CalPort is reassigned below and read by the two-port solver; it is
            // written back once both pairs are done.
            MTEnum.CalPort portCal = CalPort;
            // Built from the caller's CalPort before it is overwritten, so it lists the terms for
            // the whole calibration and not just one pair.
            List<AC_MiddleTierPublic.MTEnum.ErrorTerms> notDoneTerms = Load_Calc_Derive_Terms(CalPort);
            List<AC_MiddleTierPublic.MTEnum.ErrorTerms> doneTerms = new List<AC_MiddleTierPublic.MTEnum.ErrorTerms>();

            if (this.ChannelAccessPoint != null)
            {
                this.CalPort = ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections[MTEnum.CalNum.First].PortSelection;
            }
            else
            {
                this.CalPort = MTEnum.CalPort._14;
            }
            // The enum fields removed below are read after this call returns, so whatever values
            // they hold at that point decide which terms are marked.
            Perform_Quad_Cal_2port(CalPort);
            // List.Remove drops only the first match and does nothing if the term is absent. The
            // LM terms are struck from the to-do list but not added to the done list.
            notDoneTerms.Remove(enumLMx);
            notDoneTerms.Remove(enumLMy);
            notDoneTerms.Remove(enumyx);
            doneTerms.Add(enumyx);
            notDoneTerms.Remove(enumxy);
            doneTerms.Add(enumxy);

            if (this.ChannelAccessPoint != null)
            {
                // For the two-port LRL model the second pair comes from the second subset; every
                // other model takes the three-port B port instead.
                if (this.ErrorModel == MTEnum.CalType.CalLRLTwoPort)
                {
                    this.CalPort = ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections[MTEnum.CalNum.Second].PortSelection;
                }
                else
                {
                    this.CalPort = ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections.CalBPortForThreePortTwoLRL;
                }
            }
            else
            {
                this.CalPort = MTEnum.CalPort._23;
            }
            Perform_Quad_Cal_2port(CalPort);
            notDoneTerms.Remove(enumLMx);
            notDoneTerms.Remove(enumLMy);
            notDoneTerms.Remove(enumyx);
            doneTerms.Add(enumyx);
            notDoneTerms.Remove(enumxy);
            doneTerms.Add(enumxy);
            // Puts back the port saved at entry.
            this.CalPort = portCal;

        }
        /// <summary>
        /// Same two-pair sequence as Perform_Quad_Cal_1, but it uses the ALRM2 variant of the
        /// two-port solve and hands both lists to PerformThruCals. CalPort is not restored here, so
        /// it is left at the second pair.
        /// </summary>
        private void Perform_Quad_Cal_2()
        {
            List<AC_MiddleTierPublic.MTEnum.ErrorTerms> notDoneTerms = Load_Calc_Derive_Terms(CalPort);
            List<AC_MiddleTierPublic.MTEnum.ErrorTerms> doneTerms = new List<AC_MiddleTierPublic.MTEnum.ErrorTerms>();

            if (this.ChannelAccessPoint != null)
            {
                this.CalPort = ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections[MTEnum.CalNum.First].PortSelection;
            }
            else
            {
                this.CalPort = MTEnum.CalPort._14;
            }
            Perform_Quad_Cal_2port_ALRM2(CalPort);
            notDoneTerms.Remove(enumLMx);
            notDoneTerms.Remove(enumLMy);
            notDoneTerms.Remove(enumyx);
            doneTerms.Add(enumyx);
            notDoneTerms.Remove(enumxy);
            doneTerms.Add(enumxy);

            if (this.ChannelAccessPoint != null)
            {
                if (this.ErrorModel == MTEnum.CalType.CalLRLTwoPort)
                {
                    this.CalPort = ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections[MTEnum.CalNum.Second].PortSelection;
                }
                else
                {
                    this.CalPort = ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections.CalBPortForThreePortTwoLRL;
                }
            }
            else
            {
                this.CalPort = MTEnum.CalPort._23;
            }
            Perform_Quad_Cal_2port_ALRM2(CalPort);
            notDoneTerms.Remove(enumLMx);
            notDoneTerms.Remove(enumLMy);
            notDoneTerms.Remove(enumyx);
            doneTerms.Add(enumyx);
            notDoneTerms.Remove(enumxy);
            doneTerms.Add(enumxy);
            // By this point the transmission terms of both solved pairs are in doneTerms, and the
            // thru step can combine them.
            PerformThruCals(notDoneTerms, doneTerms);
        }
        /// <summary>
        /// One two-port solve on the first pair, then a TRX solve for a single-ended port joined by
        /// a thru to a port already calibrated, then the thru derivations.
        /// </summary>
        private void Perform_Plus_Singleton_TRX()
        {
            MTEnum.CalPort portThru = CalPort;
            MTEnum.CalPort portSingleton = CalPort;
            // Only the ChannelAccessPoint branch changes this, so the fallback setup always uses
            // the short standard.
            bool shortTrx = true;
            List<AC_MiddleTierPublic.MTEnum.ErrorTerms> notDoneTerms = Load_Calc_Derive_Terms(CalPort);
            List<AC_MiddleTierPublic.MTEnum.ErrorTerms> doneTerms = new List<AC_MiddleTierPublic.MTEnum.ErrorTerms>();

            if (this.ChannelAccessPoint != null)
            {
                this.CalPort = ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections[MTEnum.CalNum.First].PortSelection;
                // The singleton port is the one being added. The thru port names the pair whose
                // thru length and partner terms the TRX solve uses.
                portSingleton = ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections.ThreePortSingleEndedPort;
                portThru = ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections.ThreePortSingletonThruPort;
                if (ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections.SingletonSetup.ReflectType == MTEnum.LRXSingletonReflectType.Short)
                {
                    shortTrx = true;
                }
                else
                {
                    shortTrx = false;
                }
            }
            else
            {
                // Fallback: pair 1-3 is solved, port 2 is the singleton, and it reaches port 1
                // through the 1-2 thru.
                this.CalPort = MTEnum.CalPort._13;
                portSingleton = MTEnum.CalPort._2;
                portThru = MTEnum.CalPort._12;
            }
            Perform_Quad_Cal_2port(CalPort);
            notDoneTerms.Remove(enumLMx);
            notDoneTerms.Remove(enumLMy);
            notDoneTerms.Remove(enumyx);
            doneTerms.Add(enumyx);
            notDoneTerms.Remove(enumxy);
            doneTerms.Add(enumxy);

            // Must run before performTRXCals, which reads every index field this sets.
            initSingleton(portSingleton, portThru);
            performTRXCals(portSingleton, portThru, shortTrx);
            // enumLMZ, enumiZ and enumZi come from initSingleton, so these removals follow the
            // singleton port and thru chosen above.
            notDoneTerms.Remove(enumLMZ);
            notDoneTerms.Remove(enumiZ);
            doneTerms.Add(enumiZ);
            notDoneTerms.Remove(enumZi);
            doneTerms.Add(enumZi);
            PerformThruCals(notDoneTerms, doneTerms);
        }
        /// <summary>
        /// Solves the singleton port's load match, transmission, directivity and source match, then
        /// its reflection tracking, writing each one into OCX in turn. Each term feeds the next, so
        /// the order of the blocks matters.
        /// </summary>
        private void performTRXCals(MTEnum.CalPort portSingleton, MTEnum.CalPort portThru, bool shortTRX)
        {
            // All zeros and used as the real part, so the four exponentials below are pure phase
            // terms: exp(±j·g) and exp(±2j·g).
            DoubleVector freqVector = new DoubleVector(NPoints, 0);
            DoubleComplexVector tmp = new DoubleComplexVector(NPoints);
            DoubleComplexVector x = new DoubleComplexVector(NPoints);
            DoubleComplexVector y = new DoubleComplexVector(NPoints);
            DoubleVector g = new DoubleVector(NPoints);
            DoubleVector h = new DoubleVector(NPoints);
            FloatComplexVector z = new FloatComplexVector(NPoints);
            DoubleComplexVector ii = new DoubleComplexVector(NPoints);
            DoubleComplexVector jj = new DoubleComplexVector(NPoints);

            // Electrical length of the thru as a per-point phase vector.
            g = (TwoPidC) * (myThruLength[portThru]) * FreqAdj;
            DoubleComplexVector expgForward = new DoubleComplexVector(freqVector, g);
            expgForward = NMathFunctions.Exp(expgForward);
            h = -(g);
            DoubleComplexVector expMinusgForward = new DoubleComplexVector(freqVector, h);
            expMinusgForward = NMathFunctions.Exp(expMinusgForward);
            // g is reused: first doubled for exp(2jg), then negated, so it ends as -2 times the
            // original phase.
            g = 2 * (g);
            DoubleComplexVector exp2gForward = new DoubleComplexVector(freqVector, g);
            exp2gForward = NMathFunctions.Exp(exp2gForward);
            g = -(g);
            DoubleComplexVector expMinus2gForward = new DoubleComplexVector(freqVector, g);
            expMinus2gForward = NMathFunctions.Exp(expMinus2gForward);


            // eventually P2024_L = (P$_S2131_L - ES2131_DF)/(ES2134_TF + ES2131_PS*(P$_S2131_L - ES2131_DF));
            //  solve for P2024_L
            tmp = (DoubleComplexVector)(sData[Tii] - OCX[EDx]);
            // Removes the partner port's directivity, reflection tracking and source match from
            // the partner-side thru reflection. If the measurement equals EDx at a point, tmp is 0
            // and the result is 0.
            x = tmp/((DoubleComplexVector)OCX[ETxx] + (DoubleComplexVector)OCX[EPxS]*tmp); // P2024_L denominated in x's, not in Z's. See Package Matrix Special Analysis.docx
            // Moves the load match through the thru's phase twice. For example, if g is π/2 at a
            // point, exp2gForward is -1, so EPZL is -x there.
            y = (exp2gForward * x);
            // Stored per point as FloatComplex, so the double results are narrowed to single
            // precision in OCX.
            for (int i=0; i < NPoints; i++) 
                OCX[EPZL][i] = new FloatComplex(y[i].Real, y[i].Imag);

            // ESP1213_DR
            tmp = (DoubleComplexVector)(OCX[EPxS] * OCX[EPZL]);
            // Reads the EPZL just written, so it must follow the previous block.
            y = (expgForward * (DoubleComplexVector)sData[TZi] * (1.0 - tmp * expMinus2gForward));
            for (int i=0; i < NPoints; i++) 
                OCX[ETZi][i] = new FloatComplex(y[i].Real, y[i].Imag);

            // ER = ESP1213_DR/ES2134_TR;
            DoubleComplexVector Er = (DoubleComplexVector)(OCX[ETZi] / OCX[ETxx]);

            // R$_{S1}$ is designated as sList.get(getOrder(eThru_T11)); // eThru_T11 = EnumTerms.TZZ
            // P1_R = (R$_{S1}$ + ES1213_ER*ES1213_IT*R$_{S1}$*P2043_R - OS_ERR*ES1213_ER*ES1213_IT)/(OS_ERR + ES1213_ER*ES1213_IT*P2043_R);
            // sData[eThru_T11] = EnumSweeps.SZ
            // expgBackward      = exp(TwoPidC * Lb * x)  Where Lb == myThruLength[eThru_Tij];
            // expMinusgBackward = exp(-(TwoPidC * Lb * x)));
            // P2043_R is actually denominated in x, rather than the Z term "EPZS".
            // We are undoing ESP1213_DR here.
            tmp = Er * (DoubleComplexVector)sData[TiZ];
            // Uses Er, which divides the new ETZi by the partner tracking ETxx. The thru's
            // transmission, scaled by the partner load match and one backward phase, is taken off
            // the singleton's thru reflection; what remains is stored as directivity.
            tmp = tmp * (DoubleComplexVector)OCX[EPxL]* expMinusgForward;
            // TZZ is the sweep index of the singleton's own reflection measured with the thru in
            // place.
            y = ((DoubleComplexVector)sData[TZZ] - tmp);
            for(int i=0; i < NPoints; i++)
                OCX[EDZ][i] = new FloatComplex(y[i].Real, y[i].Imag);

            // TRL98 model
            // P1_R = (SZ + ES1213_ER*ES1213_IT*SZ*P2043_R - OS_ERR*ES1213_ER*ES1213_IT)/(OS_ERR + ES1213_ER*ES1213_IT*P2043_R);
            if (shortTRX)
            {
                // The standard model is looked up by letter plus port number, so for port 2 the
                // key is "S2".
                z = GetCalStandardModel("S" + ZPort);
                // Measured reflect with directivity removed. It is paired with the model value z
                // for the same standard.
                x = (DoubleComplexVector)(OCX[EDZ] - sData[SZ]);
            }
            else
            {
                // With an open standard the open model and open sweep are used instead.
                z = GetCalStandardModel("O" + ZPort);
                x = (DoubleComplexVector)(OCX[EDZ] - sData[OZ]);
            }
            // Combines the thru path, through the forward phase, with the reflect residual divided
            // by the standard's modelled reflection.
            y = Er * (DoubleComplexVector)sData[TiZ] * expgForward + x / (DoubleComplexVector)z;
            ii = (x + Er * (DoubleComplexVector)sData[TiZ] * (DoubleComplexVector)OCX[EPxL] * expMinusgForward);
            // Dividing y by ii gives the source match for each frequency point.
            tmp = y / ii;
            for (int i=0; i < NPoints; i++)
                OCX[EPZS][i] = new FloatComplex(tmp[i].Real, tmp[i].Imag);

            // ESP1213_IR
            tmp = (DoubleComplexVector)(OCX[EPxL] * OCX[EPZS]);
            // Mirrors the ETZi formula in the other direction, using the source match just found
            // and the partner's load match.
            y = expgForward * (DoubleComplexVector)sData[TiZ] * (1.0 - tmp *expMinus2gForward);
            for (int i=0; i < NPoints; i++)
                OCX[ETiZ][i] = new FloatComplex(y[i].Real, y[i].Imag);

            // ETZZ  Undo the effect of the User Thru. Note that this is in the Z domain
            tmp = (DoubleComplexVector)(OCX[ETZi] * OCX[ETiZ]);
            // The singleton's reflection tracking is the product of the two transmission terms
            // divided by the partner's reflection tracking.
            y = tmp / (DoubleComplexVector)OCX[ETxx];
            for (int i=0; i < NPoints; i++)
                OCX[ETZZ][i] = new FloatComplex(y[i].Real, y[i].Imag);

        }
        /// <summary>
        /// Sets the index fields read by performTRXCals. The Z-side fields point at the singleton
        /// port's own terms and sweeps. EDx, EPxS, ETxx and EPxL point at the thru partner's terms,
        /// in the same order that partner uses when it is the singleton itself. For example,
        /// partner port 2 is 6, 7, 8, 4.
        /// </summary>
        private void initSingleton(MTEnum.CalPort portSingleton, MTEnum.CalPort portThru)
        {
            // Each port has a fixed block of directivity, source match, tracking and load match
            // indices: port 1 is 0, 1, 2, 10; port 2 is 6, 7, 8, 4; port 3 is 12, 19, 17, 18; port
            // 4 is 24, 33, 31, 32.
            if (portSingleton == MTEnum.CalPort._1)
            {
                EDZ = 0;
                EPZS = 1;
                ETZZ = 2;
                EPZL = 10;
                ZPort = 1;
                SZ = S1;
                OZ = O1;
                enumLMZ = MTEnum.ErrorTerms.LM1;
                // If the thru does not include the singleton port, no inner branch matches and the
                // partner-side fields keep their earlier values. A singleton port other than 1 to
                // 4 leaves every field unchanged.
                if (portThru == MTEnum.CalPort._12)
                {
                    ETiZ = 3;
                    ETZi = 9;
                    enumiZ = MTEnum.ErrorTerms.ET21;
                    enumZi = MTEnum.ErrorTerms.ET12;
                    EDx = 6;
                    EPxS = 7;
                    ETxx = 8;
                    EPxL = 4;
                    // Tii and TZZ are the two reflections measured on the thru, and TiZ and TZi
                    // its two transmissions. When the roles of the same two ports are swapped,
                    // these pairs swap as well, as the port 2 with thru 1-2 case shows.
                    Tii = T22;
                    TiZ = T21;
                    TZi = T12;
                    TZZ = T11;
                }
                else if (portThru == MTEnum.CalPort._13)
                {
                    ETiZ = 13;
                    ETZi = 15;
                    enumiZ = MTEnum.ErrorTerms.ET31;
                    enumZi = MTEnum.ErrorTerms.ET13;
                    EDx = 12;
                    EPxS = 19;
                    ETxx = 17;
                    EPxL = 18;
                    Tii = T1333;
                    TiZ = T31;
                    TZi = T13;
                    TZZ = T1311;
                }
                else if (portThru == MTEnum.CalPort._14)
                {
                    ETiZ = 26;
                    ETZi = 25;
                    enumiZ = MTEnum.ErrorTerms.ET41;
                    enumZi = MTEnum.ErrorTerms.ET14;
                    EDx = 24;
                    EPxS = 33;
                    ETxx = 31;
                    EPxL = 32;
                    Tii = T1444;
                    TiZ = T41;
                    TZi = T14;
                    TZZ = T1411;
                }

            }
            else if (portSingleton == MTEnum.CalPort._2)
            {
                // Same layout as port 1, with port 2's block and the pairs 1-2, 2-3 and 2-4.
                EDZ = 6;
                EPZS = 7;
                ETZZ = 8;
                EPZL = 4;
                ZPort = 2;
                SZ = S2;
                OZ = O2;
                enumLMZ = MTEnum.ErrorTerms.LM2;
                if (portThru == MTEnum.CalPort._12)
                {
                    ETiZ = 9;
                    ETZi = 3;
                    enumiZ = MTEnum.ErrorTerms.ET12;
                    enumZi = MTEnum.ErrorTerms.ET21;
                    EDx = 0;
                    EPxS = 1;
                    ETxx = 2;
                    EPxL = 10;
                    Tii = T11;
                    TiZ = T12;
                    TZi = T21;
                    TZZ = T22;
                }
                else if (portThru == MTEnum.CalPort._23)
                {
                    ETiZ = 14;
                    ETZi = 16;
                    enumiZ = MTEnum.ErrorTerms.ET32;
                    enumZi = MTEnum.ErrorTerms.ET23;
                    EDx = 12;
                    EPxS = 19;
                    ETxx = 17;
                    EPxL = 18;
                    Tii = T2333;
                    TiZ = T32;
                    TZi = T23;
                    TZZ = T2322;

                }
                else if (portThru == MTEnum.CalPort._24)
                {
                    ETiZ = 28;
                    ETZi = 27;
                    enumiZ = MTEnum.ErrorTerms.ET42;
                    enumZi = MTEnum.ErrorTerms.ET24;
                    EDx = 24;
                    EPxS = 33;
                    ETxx = 31;
                    EPxL = 32;
                    Tii = T2444;
                    TiZ = T42;
                    TZi = T24;
                    TZZ = T2422;
                }

            }
            else if (portSingleton == MTEnum.CalPort._3)
            {
                // Port 3's block. With thru 1-3, ETiZ and ETZi are 15 and 13, the reverse of
                // singleton port 1 on the same thru.
                EDZ = 12;
                EPZS = 19;
                ETZZ = 17;
                EPZL = 18;
                ZPort = 3;
                SZ = S3;
                OZ = O3;
                enumLMZ = MTEnum.ErrorTerms.LM3;
                if (portThru == MTEnum.CalPort._13)
                {
                    ETiZ = 15;
                    ETZi = 13;
                    enumiZ = MTEnum.ErrorTerms.ET13;
                    enumZi = MTEnum.ErrorTerms.ET31;
                    EDx = 0;
                    EPxS = 1;
                    ETxx = 2;
                    EPxL = 10;
                    Tii = T1311;
                    TiZ = T13;
                    TZi = T31;
                    TZZ = T1333;
                }
                else if (portThru == MTEnum.CalPort._23)
                {
                    ETiZ = 16;
                    ETZi = 14;
                    enumiZ = MTEnum.ErrorTerms.ET23;
                    enumZi = MTEnum.ErrorTerms.ET32;
                    EDx = 6;
                    EPxS = 7;
                    ETxx = 8;
                    EPxL = 4;
                    Tii = T2322;
                    TiZ = T23;
                    TZi = T32;
                    TZZ = T2333;

                }
                else if (portThru == MTEnum.CalPort._34)
                {
                    ETiZ = 30;
                    ETZi = 29;
                    enumiZ = MTEnum.ErrorTerms.ET43;
                    enumZi = MTEnum.ErrorTerms.ET34;
                    EDx = 24;
                    EPxS = 33;
                    ETxx = 31;
                    EPxL = 32;
                    Tii = T3444;
                    TiZ = T43;
                    TZi = T34;
                    TZZ = T3433;
                }
            }
            else if (portSingleton == MTEnum.CalPort._4)
            {
                // Port 4's block with the pairs 1-4, 2-4 and 3-4.
                EDZ = 24;
                EPZS = 33;
                ETZZ = 31;
                EPZL = 32;
                ZPort = 4;
                SZ = S4;
                OZ = O4;
                enumLMZ = MTEnum.ErrorTerms.LM4;
                if (portThru == MTEnum.CalPort._14)
                {
                    ETiZ = 25;
                    ETZi = 26;
                    enumiZ = MTEnum.ErrorTerms.ET14;
                    enumZi = MTEnum.ErrorTerms.ET41;
                    EDx = 0;
                    EPxS = 1;
                    ETxx = 2;
                    EPxL = 10;
                    Tii = T1411;
                    TiZ = T14;
                    TZi = T41;
                    TZZ = T1444;
                }
                else if (portThru == MTEnum.CalPort._24)
                {
                    ETiZ = 27;
                    ETZi = 28;
                    enumiZ = MTEnum.ErrorTerms.ET24;
                    enumZi = MTEnum.ErrorTerms.ET42;
                    EDx = 6;
                    EPxS = 7;
                    ETxx = 8;
                    EPxL = 4;
                    Tii = T2422;
                    TiZ = T24;
                    TZi = T42;
                    TZZ = T2444;
                }
                else if (portThru == MTEnum.CalPort._34)
                {
                    ETiZ = 29;
                    ETZi = 30;
                    enumiZ = MTEnum.ErrorTerms.ET34;
                    enumZi = MTEnum.ErrorTerms.ET43;
                    EDx = 12;
                    EPxS = 19;
                    ETxx = 17;
                    EPxL = 18;
                    Tii = T3433;
                    TiZ = T34;
                    TZi = T43;
                    TZZ = T3444;

                }

            }
        }


        #region Through Cal Methods

        /// <summary>
        /// First runs every configured thru through either the complex-model or the SOLT thru
        /// routine. It then fills remaining transmission terms with the rule ETxy = ETxc·ETcy/ETcc,
        /// which goes through a common port c. With ETxc = 0.5, ETcy = 0.4 and ETcc = 0.8 at a
        /// point, ETxy is 0.25.
        /// </summary>
        protected virtual void PerformThruCals(List<AC_MiddleTierPublic.MTEnum.ErrorTerms> notDoneTerms, List<AC_MiddleTierPublic.MTEnum.ErrorTerms> doneTerms)
        {
            AC_MiddleTierPublic.MTEnum.ErrorTerms thru_T_Term;
            // Called with no argument it gives the thru count; called with an index it gives that
            // thru's port pair.
            int thrus = getThrus();
            for (int i = 0; i < thrus; i++)
            {
                MTEnum.CalPort key = getThrus(i);
                // Sets the R and port fields for this pair; the copies below and the strPort
                // lookup read them afterwards.
                init_Quad(key);
                // Copies the sweep indices into the T fields that the thru routines read.
                Txx = Rxx;
                Txy = Rxy;
                Tyx = Ryx;
                Tyy = Ryy;
                bool complex = GetCalStandardModelComplexThru(strPort);
                MTEnum.CalMethod calMethod = myCalMethods[key];
                // The standard's model for this port decides between the complex thru solve and
                // the SOLT thru solve. Only the SOLT path is given the pair key.
                if (complex == true)
                {
                    doComplexModelThru(notDoneTerms, doneTerms);
                }
                else
                {
                    doSOLTThru(notDoneTerms, doneTerms, key);
                }
            }
            // The loops walk copies so that terms can be removed from notDoneTerms mid-loop
            // without shifting the indices being read.
            List<AC_MiddleTierPublic.MTEnum.ErrorTerms> tempNot1 = new List<AC_MiddleTierPublic.MTEnum.ErrorTerms>(notDoneTerms);
            List<AC_MiddleTierPublic.MTEnum.ErrorTerms> tempDone1 = new List<AC_MiddleTierPublic.MTEnum.ErrorTerms>(doneTerms);
            // First pass: inputs are checked against the done list as it stood before the pass, so
            // a term derived here cannot feed another term in the same pass.
            for (int i = 0; i < tempNot1.Count; i++)
            {
                DoubleComplexVector outt = new DoubleComplexVector(NPoints);
                thru_T_Term = tempNot1[i];
                init_Quad_T1(thru_T_Term);
                // init_Quad_T1 picks one common port for this term. If its two partner terms are
                // not both done, init_Quad_T2 tries a second one.
                if (tempDone1.Contains(get_T_Term(ETxc)) && tempDone1.Contains(get_T_Term(ETcy)))
                {
                    outt = (DoubleComplexVector)(OCX[ETxc] * OCX[ETcy] / OCX[ETcc]);
                    for (int j = 0; j < NPoints; j++)
                        OCX[ETxy][j] = new FloatComplex(outt[j].Real, outt[j].Imag);
                    notDoneTerms.Remove(thru_T_Term);
                    doneTerms.Add(thru_T_Term);
                }
                else
                {
                    // Second choice of common port for the same term; if neither choice works, the
                    // term stays in notDoneTerms.
                    init_Quad_T2(thru_T_Term);
                    if (tempDone1.Contains(get_T_Term(ETxc)) && tempDone1.Contains(get_T_Term(ETcy)))
                    {
                        outt = (DoubleComplexVector)(OCX[ETxc] * OCX[ETcy] / OCX[ETcc]);
                        for (int j = 0; j < NPoints; j++)
                            OCX[ETxy][j] = new FloatComplex(outt[j].Real, outt[j].Imag);
                        notDoneTerms.Remove(thru_T_Term);
                        doneTerms.Add(thru_T_Term);
                    }
                }
            }
            // Second pass checks the live doneTerms, so terms found in the first pass, or earlier
            // in this pass, can now feed later terms. Anything still unresolved after this pass
            // stays in notDoneTerms.
            tempNot1 = new List<AC_MiddleTierPublic.MTEnum.ErrorTerms>(notDoneTerms);
            for (int i = 0; i < tempNot1.Count; i++)
            {
                DoubleComplexVector outt = new DoubleComplexVector(NPoints);
                thru_T_Term = tempNot1[i];
                init_Quad_T1(thru_T_Term);
                if (doneTerms.Contains(get_T_Term(ETxc)) && doneTerms.Contains(get_T_Term(ETcy)))
                {
                    outt = (DoubleComplexVector)(OCX[ETxc] * OCX[ETcy] / OCX[ETcc]);
                    for (int j = 0; j < NPoints; j++)
                        OCX[ETxy][j] = new FloatComplex(outt[j].Real, outt[j].Imag);
                    notDoneTerms.Remove(thru_T_Term);
                    doneTerms.Add(thru_T_Term);
                }
                else
                {
                    init_Quad_T2(thru_T_Term);
                    if (doneTerms.Contains(get_T_Term(ETxc)) && doneTerms.Contains(get_T_Term(ETcy)))
                    {
                        outt = (DoubleComplexVector)(OCX[ETxc] * OCX[ETcy] / OCX[ETcc]);
                        for (int j = 0; j < NPoints; j++)
                            OCX[ETxy][j] = new FloatComplex(outt[j].Real, outt[j].Imag);
                        notDoneTerms.Remove(thru_T_Term);
                        doneTerms.Add(thru_T_Term);
                    }
                }
            }
        }

        /// <summary>
        /// Shortens one thru length by half of each subset thru whose reference plane is at the
        /// center. The shifts are in the same units as myThruLength. For example, 20 minus half of
        /// a centered 10, with an uncentered second thru, gives 15. Each call subtracts again.
        /// </summary>
        private void modifyThruLength(MTEnum.CalPort thisPort)
        {
            double shiftinMillimeters1 = 0.0;
            double shiftinMillimeters2 = 0.0;
            MTEnum.CalPort tPort1 = MTEnum.CalPort._13;
            MTEnum.CalPort tPort2 = MTEnum.CalPort._24;
            // Without a ChannelAccessPoint the two subset pairs default to 1-3 and 2-4.
            if (this.ChannelAccessPoint != null)
            {
                tPort1 = this.ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections[AC_MiddleTierPublic.MTEnum.CalNum.First].PortSelection;
            }
            if (this.ChannelAccessPoint != null)
            {
                tPort2 = this.ChannelAccessPoint.TrCalibrator.LRXParams.LRXSubSetCollections[AC_MiddleTierPublic.MTEnum.CalNum.Second].PortSelection;
            }
            // Both shifts are computed before the write, so they use the original lengths even
            // when thisPort is one of the two subset pairs.
            if (myRefPlane[tPort1] == AC_MiddleTierPublic.MTEnum.LRXRefPlaneLocation.Center)
            {
                shiftinMillimeters1 = myThruLength[tPort1] / 2;
            }
            if (myRefPlane[tPort2] == AC_MiddleTierPublic.MTEnum.LRXRefPlaneLocation.Center)
            {
                shiftinMillimeters2 = myThruLength[tPort2] / 2;
            }
            myThruLength[thisPort] = (myThruLength[thisPort] - shiftinMillimeters1 - shiftinMillimeters2);
        }
        #endregion
    }
}
