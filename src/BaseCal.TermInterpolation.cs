/*
 * Moves calibration error-term arrays from one frequency grid onto another, and merges two
 * coefficient collections into a third. Each interp_ method picks the error terms that one cal
 * type uses. For each term it passes both frequency lists, the term's DataValue list from
 * A_original and the one from B_new to interpSplineBuckets or to interpSplineBuckets_rev1; the
 * interp_rev0 field decides which. Terms the type does not carry are set to zero with interpFill.
 * MergeFreqs builds a frequency list tagged by source from A and B, resizes C, then copies each
 * point's terms through copyTermsfrom_to and copyTermfrom_to. The interp_ methods and MergeFreqs
 * turn any exception into a CalException naming the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AC_MiddleTierPublic;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        #region Interpolation

        // intersection selects the freq range that the two columns have in common
        // union includes wider range with sometimes bad values at the edges
        private void interp_1P(IRFCalCoefficientCollection A_original, IRFCalCoefficientCollection B_new, double tolerance, MTEnum.CalPort calPort) // this is 1 port, 2x5(7 for U2042 or 8 for P5008) coefficients, I took it from P5008 MT code
        {
            // Any exception thrown by the calls below is replaced by the CalException in the
            // catch, which is built from a message only, so the original exception and its stack
            // are not passed to the caller.
            try
            {
                // interp_rev0 decides which spline routine runs. Both branches pass the same
                // arguments in the same order, so switching the flag changes only the routine, not
                // the terms or the collections involved.
                if (interp_rev0) // this is the original code
                {
                    // Only Port1 and Port2 are tested. Any other CalPort value matches neither
                    // branch and returns without error, leaving B_new unchanged.
                    if (calPort == MTEnum.CalPort.Port1)
                    {
                        // The argument order is source grid, target grid, source term list, target
                        // term list, tolerance. Each call repeats it with one error term, and the
                        // same term is taken from A_original and from B_new so the two lists
                        // match.
                        interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EDF1].DataValue, B_new[MTEnum.ErrorTerms.EDF1].DataValue, tolerance);
                        interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ESF1].DataValue, B_new[MTEnum.ErrorTerms.ESF1].DataValue, tolerance);
                        interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ERF1].DataValue, B_new[MTEnum.ErrorTerms.ERF1].DataValue, tolerance);
                    }
                    else if (calPort == MTEnum.CalPort.Port2)
                    {
                        // For Port2 the three ...R2 terms are used in place of the three ...F1
                        // terms. The grids and the tolerance are the same as for Port1.
                        interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EDR2].DataValue, B_new[MTEnum.ErrorTerms.EDR2].DataValue, tolerance);
                        interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ESR2].DataValue, B_new[MTEnum.ErrorTerms.ESR2].DataValue, tolerance);
                        interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ERR2].DataValue, B_new[MTEnum.ErrorTerms.ERR2].DataValue, tolerance);
                    }
                }
                else // using this new code with interpSplineBuckets_rev1
                {
                    // Same three-term dispatch per port as the branch above, with
                    // interpSplineBuckets_rev1 as the routine.
                    if (calPort == MTEnum.CalPort.Port1)
                    {
                        interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EDF1].DataValue, B_new[MTEnum.ErrorTerms.EDF1].DataValue, tolerance);
                        interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ESF1].DataValue, B_new[MTEnum.ErrorTerms.ESF1].DataValue, tolerance);
                        interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ERF1].DataValue, B_new[MTEnum.ErrorTerms.ERF1].DataValue, tolerance);
                    }
                    else if (calPort == MTEnum.CalPort.Port2)
                    {
                        interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EDR2].DataValue, B_new[MTEnum.ErrorTerms.EDR2].DataValue, tolerance);
                        interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ESR2].DataValue, B_new[MTEnum.ErrorTerms.ESR2].DataValue, tolerance);
                        interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ERR2].DataValue, B_new[MTEnum.ErrorTerms.ERR2].DataValue, tolerance);
                    }
                }
            }
            catch
            {
                // The message names only the method; which term or which call failed is not
                // recorded.
                throw new CalException("BaseCal.interp_1P: Problem");
            }
        }

        /// <summary>
        /// Handles the full two-port set of twelve terms. Ten are interpolated from A_original onto
        /// B_new's grid and two, EXF21 and EXF12, are set to zero.
        /// </summary>
        private void interp_12T(IRFCalCoefficientCollection A_original, IRFCalCoefficientCollection B_new, double tolerance) // this is the essential from the old interp_xx_ code from P5008 MT code and is what we use for U2042 12x5 term
        {
            try
            {
                // Whatever A_original holds for EXF21 and EXF12 is never read here; both lists in
                // B_new are overwritten with zero.
                if (interp_rev0)
                {
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EDF1].DataValue, B_new[MTEnum.ErrorTerms.EDF1].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ESF1].DataValue, B_new[MTEnum.ErrorTerms.ESF1].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ERF1].DataValue, B_new[MTEnum.ErrorTerms.ERF1].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ETF21].DataValue, B_new[MTEnum.ErrorTerms.ETF21].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EPF2L].DataValue, B_new[MTEnum.ErrorTerms.EPF2L].DataValue, tolerance);
                    // interpFill only assigns to slots that already exist, so EXF21 becomes zero
                    // only over the length its list already has; nothing is added.
                    interpFill(B_new[MTEnum.ErrorTerms.EXF21].DataValue, new FloatComplex(0.0f));
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EDR2].DataValue, B_new[MTEnum.ErrorTerms.EDR2].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ESR2].DataValue, B_new[MTEnum.ErrorTerms.ESR2].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ERR2].DataValue, B_new[MTEnum.ErrorTerms.ERR2].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ETR2].DataValue, B_new[MTEnum.ErrorTerms.ETR2].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EPF1L].DataValue, B_new[MTEnum.ErrorTerms.EPF1L].DataValue, tolerance);
                    // Same zeroing as for EXF21, applied to EXF12 after the reverse terms are
                    // done.
                    interpFill(B_new[MTEnum.ErrorTerms.EXF12].DataValue, new FloatComplex(0.0f));
                }
                else
                {
                    // Same ten interpolated terms and two zeroed terms as the branch above, in the
                    // same order, with the rev1 routine.
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EDF1].DataValue, B_new[MTEnum.ErrorTerms.EDF1].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ESF1].DataValue, B_new[MTEnum.ErrorTerms.ESF1].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ERF1].DataValue, B_new[MTEnum.ErrorTerms.ERF1].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ETF21].DataValue, B_new[MTEnum.ErrorTerms.ETF21].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EPF2L].DataValue, B_new[MTEnum.ErrorTerms.EPF2L].DataValue, tolerance);
                    interpFill(B_new[MTEnum.ErrorTerms.EXF21].DataValue, new FloatComplex(0.0f));
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EDR2].DataValue, B_new[MTEnum.ErrorTerms.EDR2].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ESR2].DataValue, B_new[MTEnum.ErrorTerms.ESR2].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ERR2].DataValue, B_new[MTEnum.ErrorTerms.ERR2].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ETR2].DataValue, B_new[MTEnum.ErrorTerms.ETR2].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EPF1L].DataValue, B_new[MTEnum.ErrorTerms.EPF1L].DataValue, tolerance);
                    interpFill(B_new[MTEnum.ErrorTerms.EXF12].DataValue, new FloatComplex(0.0f));
                }
            }
            catch
            {
                // Any failure among the twelve terms surfaces only as this one message.
                throw new CalException("BaseCal.interp_12T: Problem");
            }
        }

        /// <summary>
        /// Interpolates the four forward terms EDF1, ESF1, ERF1 and ETF21, and zeroes EPF2L and
        /// EXF21. No ...R2 term or EPF1L/EXF12 in B_new is touched.
        /// </summary>
        private void interp_1P2PFwd(IRFCalCoefficientCollection A_original, IRFCalCoefficientCollection B_new, double tolerance) // this is for 2 port
        {
            try
            {
                // The branch picks the spline routine exactly as in interp_1P.
                if (interp_rev0) 
                {
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EDF1].DataValue, B_new[MTEnum.ErrorTerms.EDF1].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ESF1].DataValue, B_new[MTEnum.ErrorTerms.ESF1].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ERF1].DataValue, B_new[MTEnum.ErrorTerms.ERF1].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ETF21].DataValue, B_new[MTEnum.ErrorTerms.ETF21].DataValue, tolerance);
                    // EPF2L is zeroed here, whereas interp_12T interpolates it from A_original.
                    // That is the only term handled differently between the two forward sets.
                    interpFill(B_new[MTEnum.ErrorTerms.EPF2L].DataValue, new FloatComplex(0.0f));
                    interpFill(B_new[MTEnum.ErrorTerms.EXF21].DataValue, new FloatComplex(0.0f));
                }
                else
                {
                    // Same four interpolations and two fills as the branch above, with the rev1
                    // routine.
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EDF1].DataValue, B_new[MTEnum.ErrorTerms.EDF1].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ESF1].DataValue, B_new[MTEnum.ErrorTerms.ESF1].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ERF1].DataValue, B_new[MTEnum.ErrorTerms.ERF1].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ETF21].DataValue, B_new[MTEnum.ErrorTerms.ETF21].DataValue, tolerance);
                    interpFill(B_new[MTEnum.ErrorTerms.EPF2L].DataValue, new FloatComplex(0.0f));
                    interpFill(B_new[MTEnum.ErrorTerms.EXF21].DataValue, new FloatComplex(0.0f));
                }
            }
            catch
            {
                throw new CalException("BaseCal.interp_1P2PFwd: Problem");
            }
        }

        /// <summary>
        /// Reverse counterpart of interp_1P2PFwd. It interpolates EDR2, ESR2, ERR2 and ETR2 and
        /// zeroes EPF1L and EXF12, leaving every forward term in B_new as it was.
        /// </summary>
        private void interp_1P2PRev(IRFCalCoefficientCollection A_original, IRFCalCoefficientCollection B_new, double tolerance)
        {
            try
            {
                if (interp_rev0)
                {
                    // All four calls share the same two frequency lists; only the term changes.
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EDR2].DataValue, B_new[MTEnum.ErrorTerms.EDR2].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ESR2].DataValue, B_new[MTEnum.ErrorTerms.ESR2].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ERR2].DataValue, B_new[MTEnum.ErrorTerms.ERR2].DataValue, tolerance);
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ETR2].DataValue, B_new[MTEnum.ErrorTerms.ETR2].DataValue, tolerance);
                    // EPF1L is set to zero here rather than interpolated as in interp_12T.
                    interpFill(B_new[MTEnum.ErrorTerms.EPF1L].DataValue, new FloatComplex(0.0f));
                    interpFill(B_new[MTEnum.ErrorTerms.EXF12].DataValue, new FloatComplex(0.0f));
                }
                else
                {
                    // Same work as the branch above, with interpSplineBuckets_rev1.
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.EDR2].DataValue, B_new[MTEnum.ErrorTerms.EDR2].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ESR2].DataValue, B_new[MTEnum.ErrorTerms.ESR2].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ERR2].DataValue, B_new[MTEnum.ErrorTerms.ERR2].DataValue, tolerance);
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ETR2].DataValue, B_new[MTEnum.ErrorTerms.ETR2].DataValue, tolerance);
                    interpFill(B_new[MTEnum.ErrorTerms.EPF1L].DataValue, new FloatComplex(0.0f));
                    interpFill(B_new[MTEnum.ErrorTerms.EXF12].DataValue, new FloatComplex(0.0f));
                }
            }
            catch
            {
                throw new CalException("BaseCal.interp_1P2PRev: Problem");
            }
        }

        /// <summary>
        /// Handles a single transmission term: ETF21 is interpolated and EXF21 is zeroed. All other
        /// terms in B_new are left untouched.
        /// </summary>
        private void interp_TFRFwd(IRFCalCoefficientCollection A_original, IRFCalCoefficientCollection B_new, double tolerance) // Transmission tracking
        {
            try
            {
                if (interp_rev0)
                {
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ETF21].DataValue, B_new[MTEnum.ErrorTerms.ETF21].DataValue, tolerance);
                    // EXF21 is cleared so that no earlier contents of that list remain next to the
                    // newly interpolated ETF21.
                    interpFill(B_new[MTEnum.ErrorTerms.EXF21].DataValue, new FloatComplex(0.0f));
                }
                else
                {
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ETF21].DataValue, B_new[MTEnum.ErrorTerms.ETF21].DataValue, tolerance);
                    interpFill(B_new[MTEnum.ErrorTerms.EXF21].DataValue, new FloatComplex(0.0f));
                }
            }
            catch
            {
                throw new CalException("BaseCal.interp_TFRFwd: Problem");
            }
        }

        /// <summary>
        /// Reverse counterpart of interp_TFRFwd: ETR2 is interpolated and EXF12 is zeroed.
        /// </summary>
        private void interp_TFRRev(IRFCalCoefficientCollection A_original, IRFCalCoefficientCollection B_new, double tolerance)
        {
            try
            {
                if (interp_rev0)
                {
                    interpSplineBuckets(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ETR2].DataValue, B_new[MTEnum.ErrorTerms.ETR2].DataValue, tolerance);
                    // EXF12 is cleared in the same way EXF21 is in the forward method.
                    interpFill(B_new[MTEnum.ErrorTerms.EXF12].DataValue, new FloatComplex(0.0f));
                }
                else
                {
                    interpSplineBuckets_rev1(A_original.FrequencyList, B_new.FrequencyList, A_original[MTEnum.ErrorTerms.ETR2].DataValue, B_new[MTEnum.ErrorTerms.ETR2].DataValue, tolerance);
                    interpFill(B_new[MTEnum.ErrorTerms.EXF12].DataValue, new FloatComplex(0.0f));
                }
            }
            catch
            {
                throw new CalException("BaseCal.interp_TFRRev: Problem");
            }
        }


        #region Utilities
        /// <summary>
        /// Overwrites every element of toList with fcvFill in place. The length never changes, so
        /// an empty list stays empty and nothing is added. A null list throws on the Count read,
        /// before the loop starts.
        /// </summary>
        public void interpFill(List<FloatComplex> toList, FloatComplex fcvFill)
        {
            // Count is read once before the loop; the loop only assigns by index, so the list's
            // size stays fixed during it.
            int Count = toList.Count;
            for (int ii = 0; ii < Count; ii++)
                toList[ii] = fcvFill;
        }
        #endregion

        #endregion

        #region Other Stuff

        /// <summary>
        /// Builds C from A and B on one frequency list. ClMerge holds the frequencies, Eq tags each
        /// point's source and Id holds the point's index within that source. C is then resized and
        /// filled point by point from the tagged source.
        /// </summary>
        private void MergeFreqs(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IRFCalCoefficientCollection C, double xfreq) // Used for aborting merge cals on collision of frequencies; May not be used but tested with test_calxxx_type_xxx
        {
            try
            {
                // iB (0) and iC (1) are the two values stored in Eq: 0 means the point is taken
                // from A, 1 means from B. iA is a cursor into ClMerge that only moves forward.
                int iA = 0;
                int iB = 0;
                int iC = 1;
                // ClMerge starts as a copy of A's frequencies, so the inserts and appends below
                // change the copy and not A.FrequencyList.
                List<double> ClMerge = new List<double>(A.FrequencyList);
                // Eq and Id must stay the same length as ClMerge and in step with it, which is why
                // every insert or add below is done on all three lists together. The constructor
                // argument only sets their capacity.
                List<int>Eq = new List<int>(A.FrequencyList.Count);
                List<int> Id = new List<int>(A.FrequencyList.Count);
                // An xfreq below 1.0 selects a full sorted merge of both lists. Any other value is
                // used as a split frequency.
                if (xfreq < 1.0)
                {
                    // Every A point is first tagged as from A, with its own index.
                    for (int ii = 0; ii < A.FrequencyList.Count; ii++)
                    {
                        Eq.Add(iB);
                        Id.Add(ii);
                    }
                    // Example: A={1,3,5}, B={2,3,6}. 2 is inserted before 3, giving {1,2,3,5} with
                    // tags {0,1,0,0}. 3 matches and stays tagged A. 6 is past the end and is
                    // appended, giving {1,2,3,5,6} with tags {0,1,0,0,1} and Ids {0,0,1,2,2}.
                    for (int iii = 0; iii < B.FrequencyList.Count; iii++)
                    {
                        // The cursor never moves back, so B must be in ascending order; A must be
                        // ascending too, or inserts land in the wrong place. The loop stops at the
                        // last element so ClMerge[iA] stays in range. If A is empty, ClMerge[0]
                        // throws, and the catch turns this into a CalException.
                        while ((B.FrequencyList[iii] > ClMerge[iA]) && iA < (ClMerge.Count - 1))
                            iA++;
                        // Exact double comparison. On a match the entry is tagged as from A with
                        // its Id unchanged, so the A point is kept and the B point at that
                        // frequency is dropped.
                        if (B.FrequencyList[iii] == ClMerge[iA])
                        {
                            Eq[iA] = iB;
                        }
                        else if (B.FrequencyList[iii] > ClMerge[iA])
                        {
                            // This case is reached only when the cursor stopped at the last
                            // element, so B frequencies above A's maximum are appended in order.
                            ClMerge.Add(B.FrequencyList[iii]);
                            Eq.Add(iC);
                            Id.Add(iii);
                        }
                        else if (B.FrequencyList[iii] < ClMerge[iA])
                        {
                            // The B point goes in front of the cursor, so the cursor now points at
                            // the inserted frequency. The next, larger B frequency advances past
                            // it.
                            ClMerge.Insert(iA, B.FrequencyList[iii]);
                            Eq.Insert(iA, iC);
                            Id.Insert(iA, iii);
                        }
                    }
                }
                else
                {
                    // Split mode: A points at or below xfreq, followed by B points above xfreq,
                    // each taken in its list's own order. Example: xfreq=4, A={1,3,5}, B={2,4,6}
                    // gives {1,3,6}.
                    ClMerge = new List<double>();
                    for (int iii = 0; iii < A.FrequencyList.Count; iii++)
                    {
                        // A frequency equal to xfreq comes only from A; B's test is strictly
                        // greater, so it is never taken twice.
                        if (A.FrequencyList[iii] <= xfreq)
                        {
                            Eq.Add(iB);
                            Id.Add(iii);
                            ClMerge.Add(A.FrequencyList[iii]);
                        }
                    }
                    for (int iii = 0; iii < B.FrequencyList.Count; iii++)
                    {
                        // B points at or below xfreq are dropped entirely, even where A has no
                        // point near them.
                        if (B.FrequencyList[iii] > xfreq)
                        {
                            Eq.Add(iC);
                            Id.Add(iii);
                            ClMerge.Add(B.FrequencyList[iii]);
                        }
                    }
                }
                // C is resized before its frequency list and term lists are written by index
                // below.
                int Count = ClMerge.Count;
                C.Resize(Count);
                for (int ii = 0; ii < Count; ii++)
                {
                    C.FrequencyList[ii] = ClMerge[ii];
                    // The tag decides which collection the terms are read from, and Id[ii] gives
                    // the index within that collection.
                    if (Eq[ii] == iB)
                    {
                        copyTermsfrom_to(Id[ii], ii, A, C);
                    }
                    else
                    {
                        copyTermsfrom_to(Id[ii], ii, B, C);
                    }
                }
            }
            catch
            {
                // Index errors caused by unsorted input or an empty A end up here as this single
                // message.
                throw new CalException("BaseCal.MergeFreqs: Problem");
            }
        }

        /// <summary>
        /// Copies one frequency point, every term at fromindex in fromCol, to index in toCol.
        /// Twelve two-port terms are always copied; when NPorts is 4, twenty-eight more are added.
        /// </summary>
        private void copyTermsfrom_to(int fromindex, int index, IRFCalCoefficientCollection fromCol, IRFCalCoefficientCollection toCol) // used for P5008 or more term sets
        {
            // Only terms listed here reach toCol. A term missing from this list would keep
            // whatever toCol already held at that index.
            copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EDF1, fromCol, toCol);
            copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ESF1, fromCol, toCol);
            copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ERF1, fromCol, toCol);
            copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETF21, fromCol, toCol);
            copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EPF2L, fromCol, toCol);
            copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EXF21, fromCol, toCol);
            copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EDR2, fromCol, toCol);
            copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ESR2, fromCol, toCol);
            copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ERR2, fromCol, toCol);
            copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETR2, fromCol, toCol);
            copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EPF1L, fromCol, toCol);
            copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EXF12, fromCol, toCol);
            // For any NPorts other than 4, only the twelve terms above are copied.
            if (NPorts == 4)
            {
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EDF3, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EDF4, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EPF3S, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EPF4S, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETF33, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETF44, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EPF3L, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EPF4L, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETF31, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EXF31, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETR3, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EXR13, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETF41, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EXF41, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETR4, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EXR14, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETF32, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EXF32, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETR23, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EXR23, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETF42, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EXF42, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETR24, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EXR24, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETF43, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EXF43, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.ETR34, fromCol, toCol);
                copyTermfrom_to(fromindex, index, MTEnum.ErrorTerms.EXF34, fromCol, toCol);
            }
        }

        /// <summary>
        /// Copies one complex value of one error term between collections. The two indices may
        /// differ, because the source's point order is not the target's.
        /// </summary>
        private void copyTermfrom_to(int fromindex, int index, MTEnum.ErrorTerms errorTerm, IRFCalCoefficientCollection fromCol, IRFCalCoefficientCollection toCol)
        {
            // Both indices must lie within their term lists; otherwise the list indexer throws,
            // which MergeFreqs turns into its CalException.
            toCol[errorTerm].DataValue[index] = fromCol[errorTerm].DataValue[fromindex];
        }

        #endregion
    }
}
