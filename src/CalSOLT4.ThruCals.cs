using System;
using System.Collections.Generic;
using System.Linq;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;

namespace Rendalor.Calibration
{
    /// <summary>
    /// A class that defines a SOLT, 4-port calibration
    /// </summary>
    internal partial class CalSOLT4 : BaseCal
    {
        #region Thru Calculations
        /// <summary>
        /// Perform a normal thru calibration for a 2-port system
        /// </summary>
        protected virtual void PerformThruCals()
        {
            // Make copies of the list so they are independant.
            List<MTEnum.ErrorTerms> termsNotDone = 
                Load_Calc_Derive_Terms(CalPort);
            List<MTEnum.ErrorTerms> termsDone =
                new List<MTEnum.ErrorTerms>();
            MTEnum.ErrorTerms lDone;
            MTEnum.CalMethod Cm;
            
            //initilize all the matrices.
            init_Quad();

            // Do all thrus
            int iNum = getThrus();
            for (int i = 0; i < iNum; i++)
            {
                MTEnum.CalPort thisPort =
                    getThrus(i);
                // Keep this call first in each iteration. strPort is read next, and
                // doComplexModelThru and doCharacterizedThru take no port argument of their own.
                init_Quad(thisPort);

                bool UseComplexModel = 
                    GetCalStandardModelComplexThru(strPort);
           
                // The complex thru model wins for every method except SOLR. Failing that,
                // UseTrueThru forces the SOLT thru, even for SOLR or Characterized ports.
                Cm = myCalMethods[thisPort];

                // Determine thru cal type
                if ((UseComplexModel) && (Cm != MTEnum.CalMethod.SOLR))
                {
                    doComplexModelThru(termsNotDone, termsDone);
                }
                else if (UseTrueThru)
                {
                    doSOLTThru(termsNotDone, termsDone, thisPort);
                }
                else
                {
                    // A method not listed here gets no thru work at all. Its terms stay in
                    // termsNotDone and can only be filled by the derivation passes below.
                    switch (Cm)
                    {
                        case MTEnum.CalMethod.SOLT:
                        case MTEnum.CalMethod.TSOLT:
                        case MTEnum.CalMethod.UserUpload:
                        case MTEnum.CalMethod.TrueThru:
                            doSOLTThru(termsNotDone, termsDone, thisPort);
                            break;

                        case MTEnum.CalMethod.SOLR:
                            doSOLRThru(termsNotDone, termsDone, thisPort);
                            break;

                        case MTEnum.CalMethod.Characterized:
                            doCharacterizedThru(termsNotDone, termsDone);
                            break;

                    }
                }
            }
            // Use Calculations to save time.
            List<MTEnum.ErrorTerms> lNotDone =
                new List<MTEnum.ErrorTerms>(termsNotDone);
            // Both lists are snapshots. termsNotDone and termsDone change inside the loop, and
            // removing from the list being iterated would skip entries. Because lDoneSoFar is
            // frozen, a term derived in this pass cannot serve as an input until the second pass.
            List<MTEnum.ErrorTerms> lDoneSoFar =
                new List<MTEnum.ErrorTerms>(termsDone);
            // Notice that two passes are made.  You may need two passes:
            //   the first pass to get the PyL calculation and
            //   the second pass to get the PxL calculation.
            for (int i = 0; i < lNotDone.Count; i++)
            {
                // We want to calculate PyL and PxL
                // if there is already a sXY, and there is an sXC
                // there is the opportunity to caluculate PYL
                // if there is already a s CY, and there is a SXY
                // there is the opportunity to caluculate PxL.
                //
                DoubleComplexVector cDone = new DoubleComplexVector(NPoints);
                lDone = lNotDone[i];
                // ETxc, ETcy, ETcc and ETxy are read right after this call, so it must run for
                // each term before the test.
                init_Quad_T1(lDone);

                if ((lDoneSoFar.Contains(get_T_Term(ETxc))) &&
                (lDoneSoFar.Contains(get_T_Term(ETcy))))
                {
                    // calculate PyL
                    cDone = (DoubleComplexVector)
                        ((OCX[ETxc] * OCX[ETcy]) / OCX[ETcc]);
                    // For each point, Txy = Txc * Tcy / Tcc. For example, Txc = 1+j, Tcy = 1-j and
                    // Tcc = 2 give (1+1)/2 = 1. Each result is narrowed from double to
                    // FloatComplex when stored.
                    for (int iPoint = 0; iPoint < NPoints; iPoint++)
                    {
                        OCX[ETxy][iPoint] = new FloatComplex(cDone[iPoint].Real, cDone[iPoint].Imag);
                    }
                    // push our results on the index.
                    termsNotDone.Remove(lDone);
                    // The term moves from termsNotDone to termsDone, so the second pass sees it as
                    // done.
                    termsDone.Add(lDone);
                }
                else
                {
                    // The second arrangement is tried only when the first fails, so a term is
                    // derived at most once per pass.
                    init_Quad_T2(lDone);
                    if ((lDoneSoFar.Contains(get_T_Term(ETxc))) &&
                    (lDoneSoFar.Contains(get_T_Term(ETcy))))
                    {
                        // calculate PxL
                        cDone = (DoubleComplexVector)
                            ((OCX[ETxc] * OCX[ETcy]) / OCX[ETcc]);
                        for (int iPoint = 0; iPoint < NPoints; iPoint++)
                        {
                            OCX[ETxy][iPoint] = new FloatComplex(cDone[iPoint].Real, cDone[iPoint].Imag);
                        }
                        // push our results on the index.
                        termsNotDone.Remove(lDone);
                        termsDone.Add(lDone);
                    }
                }
            }
            // The second pass - make sure all
            // available values are calculated.
            lNotDone = new List<MTEnum.ErrorTerms>(termsNotDone);
            // This pass tests the live termsDone. Terms derived in the first pass, or earlier in
            // this one, now count as inputs. Anything still underivable afterwards stays in
            // termsNotDone, and no error is raised.
            for (int i = 0; i < lNotDone.Count; i++)
            {
                // We want to calculate PyL and PxL
                // if there is already a sXY, and there is an sXC
                // there is the opportunity to caluculate PYL
                // if there is already a s CY, and there is a SXY
                // there is the opportunity to caluculate PxL.                
                DoubleComplexVector cDone = new DoubleComplexVector(NPoints);
                lDone = lNotDone[i];
                init_Quad_T1(lDone);

                if ((termsDone.Contains(get_T_Term(ETxc))) &&
                    (termsDone.Contains(get_T_Term(ETcy))))
                {
                    // calculate PyL
                    cDone = (DoubleComplexVector)
                        ((OCX[ETxc] * OCX[ETcy]) / OCX[ETcc]);
                    for (int iPoint = 0; iPoint < NPoints; iPoint++)
                    {
                        OCX[ETxy][iPoint] = new FloatComplex(cDone[iPoint].Real, cDone[iPoint].Imag);
                    }
                    // push our results on the index.
                    termsNotDone.Remove(lDone);
                    termsDone.Add(lDone);
                }
                else
                {
                    init_Quad_T2(lDone);
                    if ((termsDone.Contains(get_T_Term(ETxc))) &&
                        (termsDone.Contains(get_T_Term(ETcy))))
                    {
                        // calculate PxL
                        cDone = (DoubleComplexVector)
                            ((OCX[ETxc] * OCX[ETcy]) / OCX[ETcc]);
                        for (int iPoint = 0; iPoint < NPoints; iPoint++)
                        {
                            OCX[ETxy][iPoint] = new FloatComplex(cDone[iPoint].Real, cDone[iPoint].Imag);
                        }
                        // push our results on the index.
                        termsNotDone.Remove(lDone);
                        termsDone.Add(lDone);
                    }
                }
            }
        }
        /// <summary>
        /// Perform thru calculations for TSOLT
        /// </summary>
        /// <param name="notDoneTerms"></param>
        /// <param name="doneTerms"></param>
        protected virtual void PerformTSThruCals(List<MTEnum.ErrorTerms> notDoneTerms,
                    List<MTEnum.ErrorTerms> doneTerms)
        {
            MTEnum.ErrorTerms lDone;
            MTEnum.CalMethod Cm;
            
                    // Thru's for the TS should not be done against
            //  the 2-port PaXX-2Port PbXX ports.
            int iNum = getThrusTS();
            for (int i = 0; i < iNum; i++)
            {
                MTEnum.CalPort thisPort =
                    getThrus(i);
                // check if this thru is one of the special 
                // 1-path 2-port ports
                if ((thisPort != ChannelAccessPoint.TrCalibrator.
                    TwoPortCalSubSet[MTEnum.CalNum.Cal1].PortSelection) &&
                    (thisPort != ChannelAccessPoint.TrCalibrator.
                    TwoPortCalSubSet[MTEnum.CalNum.Cal2].PortSelection))
                {
                    // Reached only for ports that match neither the Cal1 nor the Cal2 two-port
                    // port selection.
                    init_Quad(thisPort);
                    bool UseComplexModel =
                        GetCalStandardModelComplexThru(strPort);

                    // There is no UseTrueThru override here. Every method except SOLR,
                    // Characterized included, gets the SOLT thru.
                    Cm = myCalMethods[thisPort];
                    // Determine thru cal type
                    if ((UseComplexModel) && 
                        (Cm != MTEnum.CalMethod.SOLR))
                    {
                        doComplexModelThru(notDoneTerms, doneTerms);
                    }
                    else
                    {
                        switch (Cm)
                        {
                            case MTEnum.CalMethod.SOLR:
                                doSOLRThru(notDoneTerms, doneTerms, thisPort);
                                break;

                            default:
                                doSOLTThru(notDoneTerms, doneTerms, thisPort);
                                break;
                        }
                    }
                }
            }
            //=============================================
            // Notice that two passes are made.  You may need two passes.
            // the first pass to get the PyL calculation and
            // the second pass to get the PxL calculation.
            // Use Calculations to save time.
            List<MTEnum.ErrorTerms> lNotDone =
                new List<MTEnum.ErrorTerms>(notDoneTerms);
            // notDoneTerms and doneTerms belong to the caller and are changed in place. These
            // copies only guard the iteration and freeze the inputs for the first pass.
            List<MTEnum.ErrorTerms> lDoneSoFar =
                new List<MTEnum.ErrorTerms>(doneTerms);
            for (int i = 0; i < lNotDone.Count; i++)
            {
                // We want to calculate PyL and PxL
                // if there is already a sXY, and there is an sXC
                // there is the opportunity to caluculate PYL
                // if there is already a s CY, and there is a SXY
                // there is the opportunity to caluculate PxL.
                //
                DoubleComplexVector cDone = new DoubleComplexVector(NPoints);
                lDone = lNotDone[i];
                init_Quad_T1(lDone);

                if ((lDoneSoFar.Contains(get_T_Term(ETxc))) &&
                (lDoneSoFar.Contains(get_T_Term(ETcy))))
                {
                    // calculate PyL
                    cDone = (DoubleComplexVector)
                        ((OCX[ETxc] * OCX[ETcy]) / OCX[ETcc]);
                    for (int iPoint = 0; iPoint < NPoints; iPoint++)
                    {
                        OCX[ETxy][iPoint] = new FloatComplex(cDone[iPoint].Real, cDone[iPoint].Imag);
                    }
                    // push our results on the index.
                    notDoneTerms.Remove(lDone);
                    doneTerms.Add(lDone);
                }
                else
                {
                    init_Quad_T2(lDone);
                    if ((lDoneSoFar.Contains(get_T_Term(ETxc))) &&
                    (lDoneSoFar.Contains(get_T_Term(ETcy))))
                    {
                        // calculate PxL
                        cDone = (DoubleComplexVector)
                            ((OCX[ETxc] * OCX[ETcy]) / OCX[ETcc]);
                        for (int iPoint = 0; iPoint < NPoints; iPoint++)
                        {
                            OCX[ETxy][iPoint] = new FloatComplex(cDone[iPoint].Real, cDone[iPoint].Imag);
                        }
                        // push our results on the index.
                        notDoneTerms.Remove(lDone);
                        doneTerms.Add(lDone);
                    }
                }
            }
            // The second pass - make sure all available values are calculated.
            lNotDone = new List<MTEnum.ErrorTerms>(notDoneTerms);
            // As in PerformThruCals, this pass reads the live doneTerms, so results from the first
            // pass become usable.
            for (int i = 0; i < lNotDone.Count; i++)
            {
                // We want to calculate PyL and PxL
                // if there is already a sXY, and there is an sXC
                // there is the opportunity to caluculate PYL
                // if there is already a s CY, and there is a SXY
                // there is the opportunity to caluculate PxL.                
                DoubleComplexVector cDone = new DoubleComplexVector(NPoints);
                lDone = lNotDone[i];
                init_Quad_T1(lDone);

                if ((doneTerms.Contains(get_T_Term(ETxc))) &&
                    (doneTerms.Contains(get_T_Term(ETcy))))
                {
                    // calculate PyL
                    cDone = (DoubleComplexVector)
                        ((OCX[ETxc] * OCX[ETcy]) / OCX[ETcc]);
                    for (int iPoint = 0; iPoint < NPoints; iPoint++)
                    {
                        OCX[ETxy][iPoint] = new FloatComplex(cDone[iPoint].Real, cDone[iPoint].Imag);
                    }
                    // push our results on the index.
                    notDoneTerms.Remove(lDone);
                    doneTerms.Add(lDone);
                }
                else
                {
                    init_Quad_T2(lDone);
                    if ((doneTerms.Contains(get_T_Term(ETxc))) &&
                        (doneTerms.Contains(get_T_Term(ETcy))))
                    {
                        // calculate PxL
                        cDone = (DoubleComplexVector)
                            ((OCX[ETxc] * OCX[ETcy]) / OCX[ETcc]);
                        for (int iPoint = 0; iPoint < NPoints; iPoint++)
                        {
                            OCX[ETxy][iPoint] = new FloatComplex(cDone[iPoint].Real, cDone[iPoint].Imag);
                        }
                        // push our results on the index.
                        notDoneTerms.Remove(lDone);
                        doneTerms.Add(lDone);
                    }
                }
            }
        }
        /// <summary>
        /// Perform a thru calibration for a 4-port system on any port
        /// </summary>
        /// <param name="thisPort">The port ID for the calibration</param>
        protected virtual void PerformThruCals(MTEnum.CalPort thisPort)
        {
            // Make copies of the list so they are independant.
            List<MTEnum.ErrorTerms> termsNotDone = Load_Calc_Derive_Terms(CalPort);
            // No derivation passes follow here, so terms needing Txc * Tcy / Tcc are left undone.
            // Both lists are local and are dropped on return.
            List<MTEnum.ErrorTerms> termsDone = new List<MTEnum.ErrorTerms>();
            MTEnum.CalMethod Cm;
            
            //initilize all the matrices.
            init_Quad(thisPort);

            // strPort is read only after init_Quad(thisPort) has run.
            bool UseComplexModel = GetCalStandardModelComplexThru(strPort);
            Cm = myCalMethods[thisPort];
           
            // Determine thru cal type
            if ((UseComplexModel) && (Cm != MTEnum.CalMethod.SOLR))
            {
                doComplexModelThru(termsNotDone, termsDone);
            }
            else if (UseTrueThru)
            {
                doSOLTThru(termsNotDone, termsDone, thisPort);
            }
            else
            {
                switch (Cm)
                {
                    case MTEnum.CalMethod.SOLT:
                    case MTEnum.CalMethod.TSOLT:
                    case MTEnum.CalMethod.UserUpload:
                    case MTEnum.CalMethod.TrueThru:
                        doSOLTThru(termsNotDone, termsDone, thisPort);
                        break;

                    case MTEnum.CalMethod.SOLR:
                        doSOLRThru(termsNotDone, termsDone, thisPort);
                        break;

                    case MTEnum.CalMethod.Characterized:
                        doCharacterizedThru(termsNotDone, termsDone);
                        break;

                }
            }
        }
        /// <summary>
        /// Performs a thru calibration for the characterized cal method
        /// </summary>
        /// <param name="notDoneTerms"></param>
        /// <param name="doneTerms"></param>
        private void doCharacterizedThru(List<MTEnum.ErrorTerms> notDoneTerms,
            List<MTEnum.ErrorTerms> doneTerms)
        {
            // The Rlm and Slm could have been measurement and converted
            // to Exlm and Elxm by the doSOLTXX(...) call so we need to get original 
            // reflect measurements we made so we can use them.

            // Get the true Slm and Rml (Sll and Srr or S11a and S22a)
            DoubleComplexVector S11 = 
                (DoubleComplexVector)GetCalStandardModel(strPort11);
            DoubleComplexVector S12 =
                (DoubleComplexVector)GetCalStandardModel(strPort12);
            DoubleComplexVector S21 = 
                (DoubleComplexVector)GetCalStandardModel(strPort21);
            DoubleComplexVector S22 = 
                (DoubleComplexVector)GetCalStandardModel(strPort22);
            // define temporary working vectors
            DoubleComplexVector S_Div = new DoubleComplexVector(NPoints);
            DoubleComplexVector S_Mult = new DoubleComplexVector(NPoints);
            DoubleComplexVector Denom = new DoubleComplexVector(NPoints);
            DoubleComplexVector S_Div_Result = new DoubleComplexVector(NPoints);
            DoubleComplexVector S_Mult_Sum = new DoubleComplexVector(NPoints);
            DoubleVector MyKab = new DoubleVector(NPoints);
            bool lDone = false;
            //
            S_Mult_Sum = (DoubleComplexVector) (S11 * S22 - S21 * S12); ;
            // DENOM = measured - system error.
            S_Div = (DoubleComplexVector)(sData[Tyy] - OCX[EDy]);
            // Load match: EPxL = [D*(S22*EPyS - 1) + S22*ETyy] / [D*(det*EPyS - S11) + det*ETyy].
            // Here D = Tyy - EDy, and det = S11*S22 - S21*S12 comes from the standard model. For
            // an ideal thru (S11 = S22 = 0, S21 = S12 = 1, det = -1) this reduces to D / (D*EPyS +
            // ETyy).
            S_Mult = S_Div * (S22 * (DoubleComplexVector)OCX[EPyS] - 1.0) +
                S22 * (DoubleComplexVector)OCX[ETyy];
            // S_Div_Result holds the denominator, and the ETxy step reuses it unchanged. Nothing
            // may overwrite it between the two steps.
            S_Div_Result = S_Div * (S_Mult_Sum * 
                (DoubleComplexVector)OCX[EPyS] - S11) +
                (S_Mult_Sum * (DoubleComplexVector)OCX[ETyy]);

            S_Mult = S_Mult / S_Div_Result;

            // The load-match term is written only while it is still pending. It is then removed
            // from notDoneTerms but not added to doneTerms.
            lDone = notDoneTerms.Contains(enumLMx);
            if (lDone)
            {
                for (int iPoint = 0; iPoint < NPoints; iPoint++)
                {
                    OCX[EPxL][iPoint] = new FloatComplex(S_Mult[iPoint].Real, S_Mult[iPoint].Imag);
                }
                notDoneTerms.Remove(enumLMx);
            }

            // DENOM = measured - system error.
            S_Mult = -S21 * (DoubleComplexVector)sData[Txy] * 
                (DoubleComplexVector)OCX[ETyy];
            // ETxy = -S21 * Txy * ETyy / denominator. For the ideal thru this is Txy*ETyy /
            // (D*EPyS + ETyy). The value is always computed but stored only if enumxy is pending.
            S_Div_Result = S_Mult / S_Div_Result;
            lDone = notDoneTerms.Contains(enumxy);
            if (lDone)
            {
                for (int iPoint = 0; iPoint < NPoints; iPoint++)
                {
                    OCX[ETxy][iPoint] = new FloatComplex(S_Div_Result[iPoint].Real, S_Div_Result[iPoint].Imag);
                }
                notDoneTerms.Remove(enumxy);
                doneTerms.Add(enumxy);
            }

            // calculate x,y items.. Symetric.
            S_Div = (DoubleComplexVector)(sData[Txx] - OCX[EDx]);
            S_Mult = S_Div * (S11 * (DoubleComplexVector)OCX[EPxS] - 1.0) +
                S11 * (DoubleComplexVector)OCX[ETxx];
            S_Div_Result = S_Div * (S_Mult_Sum * 
                (DoubleComplexVector)OCX[EPxS] - S22) +
                (S_Mult_Sum * (DoubleComplexVector)OCX[ETxx]);

            S_Mult = S_Mult / S_Div_Result;

            lDone = notDoneTerms.Contains(enumLMy);
            if (lDone)
            {
                for (int iPoint = 0; iPoint < NPoints; iPoint++)
                {
                    OCX[EPyL][iPoint] = new FloatComplex(S_Mult[iPoint].Real, S_Mult[iPoint].Imag);
                }
                notDoneTerms.Remove(enumLMy);
            }

            S_Mult = -S12 * (DoubleComplexVector)sData[Tyx] * 
                (DoubleComplexVector)OCX[ETxx];
            // This divides by the denominator just built for EPyL, so keep the two steps adjacent.
            S_Div_Result = S_Mult / S_Div_Result;

            lDone = notDoneTerms.Contains(enumyx);
            if (lDone)
            {
                for (int iPoint = 0; iPoint < NPoints; iPoint++)
                {
                    OCX[ETyx][iPoint] = new FloatComplex(S_Div_Result[iPoint].Real, S_Div_Result[iPoint].Imag);
                }
                notDoneTerms.Remove(enumyx);
                doneTerms.Add(enumyx);
            }

        }
        #endregion
    }
}
