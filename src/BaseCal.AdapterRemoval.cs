/*
 * Builds a third set of two-port error coefficients, C, from two sets, A and B, at each frequency
 * point; each input set was taken with an adapter at one port. The reflection, isolation and
 * same-side tracking terms are copied straight from A or B, depending on which port holds the
 * adapter. The adapter's S11, S22 and S21·S12 product are then derived from A and B. The product's
 * unwrapped phase gives an electrical delay, either estimated from its mean slope or taken from
 * adapterLength. That delay picks the sign of √(S21·S12) at each point, and getET21/getET12 turn
 * the signed root into the ETji and ETij terms of C.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;

namespace Rendalor.Calibration
{
  public partial class BaseCal
  {
    #region Private Methods

    /// <summary>
    /// Fills C like AdapterRemoval but settles the ± root differently: it compares angles against
    /// PhaseOut(estimatedLength, f) and carries the previous point's choice forward to break
    /// near-ties. Transmission terms use A's reflection terms when the adapter is at Port1 and B's
    /// otherwise; at least two frequency points are needed because freq[1] is read.
    /// </summary>
    private void AdapterRemoval_old(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IRFCalCoefficientCollection C, double adapterLength, MTEnum.AdaptorPortSelEnum adaptorPort)
    {

      // The point count comes from A; B and C are indexed with the same i, so their DataValue
      // arrays must hold at least numFreq entries.
      List<double> freq = A.FrequencyList;
      int numFreq = A.NumPoints;
      int numCoeff = A.Count;
      List<FloatComplex> S11adp = new List<FloatComplex>(numFreq);
      List<FloatComplex> S22adp = new List<FloatComplex>(numFreq);
      List<FloatComplex> S21_12 = new List<FloatComplex>(numFreq);
      List<FloatComplex> s211212 = new List<FloatComplex>(numFreq);
      FloatComplex dd;
      DoubleVector unwrapped_Phase = new DoubleVector(numFreq);
      DoubleVector S21_12_phase = new DoubleVector(numFreq);
      double away_Ang = 0, end_Ang = 0, twp_Ang = 0;
      FloatComplex away_ET21, away_ET12;
      FloatComplex end_EP;

      // Remembers the last sign picked: 0 before point 0, 1 after the +root, 2 after the −root; it
      // tilts near-ties toward the previous choice.
      int phaseChoice = 0;

      for (int i = 0; i < numFreq; i++)
      {
        #region Copy
        // Port2 takes the i-side terms (EDi, EPiS, ETii, EPiL, EXji) from A and the j-side terms
        // from B; any other port value swaps the sources. These ten terms reach C unchanged, and
        // only ETji/ETij are computed later.
        if (adaptorPort == MTEnum.AdaptorPortSelEnum.Port2)
        {
          C[MTEnum.ErrorTerms.EDi].DataValue[i] = A[MTEnum.ErrorTerms.EDi].DataValue[i];
          C[MTEnum.ErrorTerms.EPiS].DataValue[i] = A[MTEnum.ErrorTerms.EPiS].DataValue[i];
          C[MTEnum.ErrorTerms.ETii].DataValue[i] = A[MTEnum.ErrorTerms.ETii].DataValue[i];
          C[MTEnum.ErrorTerms.EPiL].DataValue[i] = A[MTEnum.ErrorTerms.EPiL].DataValue[i];
          C[MTEnum.ErrorTerms.EXji].DataValue[i] = A[MTEnum.ErrorTerms.EXji].DataValue[i];
          C[MTEnum.ErrorTerms.EDj].DataValue[i] = B[MTEnum.ErrorTerms.EDj].DataValue[i];
          C[MTEnum.ErrorTerms.EPjS].DataValue[i] = B[MTEnum.ErrorTerms.EPjS].DataValue[i];
          C[MTEnum.ErrorTerms.ETjj].DataValue[i] = B[MTEnum.ErrorTerms.ETjj].DataValue[i];
          C[MTEnum.ErrorTerms.EPjL].DataValue[i] = B[MTEnum.ErrorTerms.EPjL].DataValue[i];
          C[MTEnum.ErrorTerms.EXij].DataValue[i] = B[MTEnum.ErrorTerms.EXij].DataValue[i];
        }
        else
        {
          C[MTEnum.ErrorTerms.EDi].DataValue[i] = B[MTEnum.ErrorTerms.EDi].DataValue[i];
          C[MTEnum.ErrorTerms.EPiS].DataValue[i] = B[MTEnum.ErrorTerms.EPiS].DataValue[i];
          C[MTEnum.ErrorTerms.ETii].DataValue[i] = B[MTEnum.ErrorTerms.ETii].DataValue[i];
          C[MTEnum.ErrorTerms.EPiL].DataValue[i] = B[MTEnum.ErrorTerms.EPiL].DataValue[i];
          C[MTEnum.ErrorTerms.EXji].DataValue[i] = B[MTEnum.ErrorTerms.EXji].DataValue[i];
          C[MTEnum.ErrorTerms.EDj].DataValue[i] = A[MTEnum.ErrorTerms.EDj].DataValue[i];
          C[MTEnum.ErrorTerms.EPjS].DataValue[i] = A[MTEnum.ErrorTerms.EPjS].DataValue[i];
          C[MTEnum.ErrorTerms.ETjj].DataValue[i] = A[MTEnum.ErrorTerms.ETjj].DataValue[i];
          C[MTEnum.ErrorTerms.EPjL].DataValue[i] = A[MTEnum.ErrorTerms.EPjL].DataValue[i];
          C[MTEnum.ErrorTerms.EXij].DataValue[i] = A[MTEnum.ErrorTerms.EXij].DataValue[i];
        }
        #endregion
        // S11adp[i] must be appended before getS21_12Adapter runs, because that call reads it; all
        // three lists grow in step with i.
        S11adp.Add(getS11Adapter(A, B, i));
        S22adp.Add(getS22Adapter(A, B, i));
        S21_12.Add(getS21_12Adapter(A, B, S11adp[i], i));
        // Arg wraps into (−π, π]; the unwrap below removes the 2π jumps so that halving the phase
        // gives a continuous half-angle.
        S21_12_phase[i] = NMathFunctions.Arg(S21_12[i]);
      }
      unwrap(S21_12_phase, out unwrapped_Phase);
      FloatComplexVector tempADP = new FloatComplexVector(numFreq);
      FloatVector phases = new FloatVector(numFreq);
      FloatVector phasesDiff = new FloatVector(numFreq - 1);
      // Turns false only at point 0, where phaseChoice is still 0, when the two candidates are
      // nearly equidistant; point 0 is then redone at i == 1 with point 1's sign.
      bool balanced = true;
      for (int i = 0; i < numFreq; i++)
      {
        float sqrtMag, magResult;
        // tempADP is the root with √|S21·S12| and half the unwrapped phase, e.g. magnitude 0.81
        // and phase −3.0 rad give 0.9∠−1.5.
        sqrtMag = NMathFunctions.Abs(S21_12[i]);
        magResult = Convert.ToSingle(Math.Sqrt(sqrtMag));
        phases[i] = Convert.ToSingle(unwrapped_Phase[i] / 2);
        if (i > 0)
        {
          phasesDiff[i - 1] = phases[i] - phases[i - 1];
        }
        tempADP[i] = FloatComplex.FromPolar(magResult, phases[i]);
      }
      // Mean half-phase step between neighbouring points, in radians; the FloatVector is cast so
      // DoubleMeanFunction can take it.
      double phaseChange = NMathFunctions.DoubleMeanFunction.Invoke((DoubleVector)phasesDiff);
      // Degrees over 360·Δf equals Δφ/(2πΔf), a delay from the phase slope, scaled by Light_Speed;
      // only the first spacing freq[1]−freq[0] is used for every step, and here the sign of the
      // slope is kept.
      double estimatedLength = Light_Speed * (phaseChange * 180 / Math.PI);
      estimatedLength /= (360.0F * (freq[1] - freq[0]));
      // A positive adapterLength replaces the estimate; zero or a negative value keeps the slope
      // estimate.
      if (adapterLength > 0)
        estimatedLength = Light_Speed * adapterLength;

      for (int i = 0; i < numFreq; i++)
      {
        away_ET21 = getET21(A, tempADP[i], S22adp[i], i);
        away_ET12 = getET12(A, tempADP[i], S22adp[i], i);

        // NMath's Sqrt gives one root; the other candidate is its negative.
        s211212.Add(NMathFunctions.Sqrt(S21_12[i]));
        dd = PhaseOut(estimatedLength, (freq[i]));
        // end_EP and TWP share dd's real part and take the root's imaginary part with opposite
        // signs, giving two reference angles to compare with dd's.
        end_EP = new FloatComplex(dd.Real, -s211212[i].Imag);
        FloatComplex TWP = new CenterSpace.NMath.Core.FloatComplex(dd.Real, s211212[i].Imag);

        // Angles are mapped into [0, 2π) so the differences below do not jump at ±π.
        away_Ang = NMathFunctions.Arg(dd);
        if (away_Ang < 0)
          away_Ang += 2 * Math.PI;

        end_Ang = NMathFunctions.Arg(end_EP);
        if (end_Ang < 0)
          end_Ang += (2 * Math.PI);

        twp_Ang = NMathFunctions.Arg(TWP);
        if (twp_Ang < 0)
          twp_Ang += (2 * Math.PI);

        double endDiff = Math.Abs(away_Ang - end_Ang);
        double twpDiff = Math.Abs(away_Ang - twp_Ang);
        double diffRatio;
        if (endDiff > twpDiff)
          diffRatio = endDiff / twpDiff;
        else
          diffRatio = twpDiff / endDiff;

        // A near-tie is a gap under 0.1 rad with a ratio under 2; e.g. endDiff 1.00, twpDiff 1.05
        // and phaseChoice 2 make endDiff 1.10, so the −root is kept.
        if (Math.Abs(endDiff - twpDiff) < 0.1 && diffRatio < 2)
        {
          if (phaseChoice == 1)
            twpDiff += 0.1;
          else if (phaseChoice == 2)
            endDiff += 0.1;
          else if (phaseChoice == 0)
            balanced = false;
        }

        // The smaller endDiff selects the +root and sets phaseChoice to 1; otherwise the −root is
        // used and phaseChoice becomes 2.
        if (endDiff < twpDiff)
        {
          if (adaptorPort == MTEnum.AdaptorPortSelEnum.Port1)
          {
            away_ET21 = getET21(A, s211212[i], S22adp[i], i);
            away_ET12 = getET12(A, s211212[i], S22adp[i], i);
          }
          else
          {
            away_ET21 = getET21(B, s211212[i], S22adp[i], i);
            away_ET12 = getET12(B, s211212[i], S22adp[i], i);
          }
          phaseChoice = 1;
          C[MTEnum.ErrorTerms.ETji].DataValue[i] = away_ET21;
          C[MTEnum.ErrorTerms.ETij].DataValue[i] = away_ET12;

          // Point 0 was a tie with no history, so once point 1 has chosen, point 0 is recomputed
          // with the same sign and overwritten in C.
          if (i == 1 && !balanced)
          {
            if (adaptorPort == MTEnum.AdaptorPortSelEnum.Port1)
            {
              away_ET21 = getET21(A, s211212[0], S22adp[0], 0);
              away_ET12 = getET12(A, s211212[0], S22adp[0], 0);
            }
            else
            {
              away_ET21 = getET21(B, s211212[0], S22adp[0], 0);
              away_ET12 = getET12(B, s211212[0], S22adp[0], 0);
            }
            C[MTEnum.ErrorTerms.ETji].DataValue[0] = away_ET21;
            C[MTEnum.ErrorTerms.ETij].DataValue[0] = away_ET12;

          }
        }
        else
        {
          if (adaptorPort == MTEnum.AdaptorPortSelEnum.Port1)
          {
            away_ET21 = getET21(A, -s211212[i], S22adp[i], i);
            away_ET12 = getET12(A, -s211212[i], S22adp[i], i);
          }
          else
          {
            away_ET21 = getET21(B, -s211212[i], S22adp[i], i);
            away_ET12 = getET12(B, -s211212[i], S22adp[i], i);
          }
          phaseChoice = 2;
          C[MTEnum.ErrorTerms.ETji].DataValue[i] = away_ET21;
          C[MTEnum.ErrorTerms.ETij].DataValue[i] = away_ET12;

          if (i == 1 && !balanced)
          {
            if (adaptorPort == MTEnum.AdaptorPortSelEnum.Port1)
            {
              away_ET21 = getET21(A, -s211212[0], S22adp[0], 0);
              away_ET12 = getET12(A, -s211212[0], S22adp[0], 0);
            }
            else
            {
              away_ET21 = getET21(B, -s211212[0], S22adp[0], 0);
              away_ET12 = getET12(B, -s211212[0], S22adp[0], 0);
            }
            C[MTEnum.ErrorTerms.ETji].DataValue[0] = away_ET21;
            C[MTEnum.ErrorTerms.ETij].DataValue[0] = away_ET12;

          }

        }

      }




    }

    /// <summary>
    /// Settles the ± root at each point by comparing it with the linear phase of the adapter delay,
    /// so no state carries from one point to the next. At least two frequency points are needed
    /// because freq[1] is read.
    /// </summary>
    private void AdapterRemoval(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IRFCalCoefficientCollection C, double adapterLength, MTEnum.AdaptorPortSelEnum adaptorPort)
    {

      List<double> freq = A.FrequencyList;
      int numFreq = A.NumPoints;
      int numCoeff = A.Count;
      List<FloatComplex> S11adp = new List<FloatComplex>(numFreq);
      List<FloatComplex> S22adp = new List<FloatComplex>(numFreq);
      List<FloatComplex> S21_12 = new List<FloatComplex>(numFreq);
      List<FloatComplex> s211212 = new List<FloatComplex>(numFreq);
      DoubleVector unwrapped_Phase = new DoubleVector(numFreq);
      DoubleVector S21_12_phase = new DoubleVector(numFreq);
      double s21Phase = 0;
      FloatComplex away_ET21, away_ET12;

      for (int i = 0; i < numFreq; i++)
      {
        #region Copy
        // Same copy rule as above: with Port2 the i-side comes from A and the j-side from B,
        // otherwise the reverse.
        if (adaptorPort == MTEnum.AdaptorPortSelEnum.Port2)
        {
          C[MTEnum.ErrorTerms.EDi].DataValue[i] = A[MTEnum.ErrorTerms.EDi].DataValue[i];
          C[MTEnum.ErrorTerms.EPiS].DataValue[i] = A[MTEnum.ErrorTerms.EPiS].DataValue[i];
          C[MTEnum.ErrorTerms.ETii].DataValue[i] = A[MTEnum.ErrorTerms.ETii].DataValue[i];
          C[MTEnum.ErrorTerms.EPiL].DataValue[i] = A[MTEnum.ErrorTerms.EPiL].DataValue[i];
          C[MTEnum.ErrorTerms.EXji].DataValue[i] = A[MTEnum.ErrorTerms.EXji].DataValue[i];
          C[MTEnum.ErrorTerms.EDj].DataValue[i] = B[MTEnum.ErrorTerms.EDj].DataValue[i];
          C[MTEnum.ErrorTerms.EPjS].DataValue[i] = B[MTEnum.ErrorTerms.EPjS].DataValue[i];
          C[MTEnum.ErrorTerms.ETjj].DataValue[i] = B[MTEnum.ErrorTerms.ETjj].DataValue[i];
          C[MTEnum.ErrorTerms.EPjL].DataValue[i] = B[MTEnum.ErrorTerms.EPjL].DataValue[i];
          C[MTEnum.ErrorTerms.EXij].DataValue[i] = B[MTEnum.ErrorTerms.EXij].DataValue[i];
        }
        else
        {
          C[MTEnum.ErrorTerms.EDi].DataValue[i] = B[MTEnum.ErrorTerms.EDi].DataValue[i];
          C[MTEnum.ErrorTerms.EPiS].DataValue[i] = B[MTEnum.ErrorTerms.EPiS].DataValue[i];
          C[MTEnum.ErrorTerms.ETii].DataValue[i] = B[MTEnum.ErrorTerms.ETii].DataValue[i];
          C[MTEnum.ErrorTerms.EPiL].DataValue[i] = B[MTEnum.ErrorTerms.EPiL].DataValue[i];
          C[MTEnum.ErrorTerms.EXji].DataValue[i] = B[MTEnum.ErrorTerms.EXji].DataValue[i];
          C[MTEnum.ErrorTerms.EDj].DataValue[i] = A[MTEnum.ErrorTerms.EDj].DataValue[i];
          C[MTEnum.ErrorTerms.EPjS].DataValue[i] = A[MTEnum.ErrorTerms.EPjS].DataValue[i];
          C[MTEnum.ErrorTerms.ETjj].DataValue[i] = A[MTEnum.ErrorTerms.ETjj].DataValue[i];
          C[MTEnum.ErrorTerms.EPjL].DataValue[i] = A[MTEnum.ErrorTerms.EPjL].DataValue[i];
          C[MTEnum.ErrorTerms.EXij].DataValue[i] = A[MTEnum.ErrorTerms.EXij].DataValue[i];
        }
        #endregion
        S11adp.Add(getS11Adapter(A, B, i));
        S22adp.Add(getS22Adapter(A, B, i));
        // getS21_12Adapter reads S11adp[i], so the order of these three appends matters.
        S21_12.Add(getS21_12Adapter(A, B, S11adp[i], i));
        S21_12_phase[i] = NMathFunctions.Arg(S21_12[i]);
      }
      unwrap(S21_12_phase, out unwrapped_Phase);
      FloatComplexVector tempADP = new FloatComplexVector(numFreq);
      FloatVector phases = new FloatVector(numFreq);
      FloatVector phasesDiff = new FloatVector(numFreq - 1);


      for (int i = 0; i < numFreq; i++)
      {
        float sqrtMag, magResult;
        sqrtMag = NMathFunctions.Abs(S21_12[i]);
        magResult = Convert.ToSingle(Math.Sqrt(sqrtMag));
        phases[i] = Convert.ToSingle(unwrapped_Phase[i] / 2);
        if (i > 0)
        {
          phasesDiff[i - 1] = phases[i] - phases[i - 1];
        }
        tempADP[i] = FloatComplex.FromPolar(magResult, phases[i]);
      }
      double phaseChange = NMathFunctions.DoubleMeanFunction.Invoke((DoubleVector)phasesDiff);
      double estimatedLength = Light_Speed * (phaseChange * 180 / Math.PI);
      // Only the first frequency spacing is used, so the mean step is read as if every step had
      // that width.
      estimatedLength /= (360.0F * (freq[1] - freq[0]));
      // Abs drops the sign of the slope, so a falling and a rising phase give the same delay.
      estimatedLength = Math.Abs(estimatedLength);
      if (adapterLength > 0)
        estimatedLength = Light_Speed * adapterLength;

      // Converts back to a delay by removing Light_Speed; with a positive adapterLength this
      // returns the given value up to rounding. E.g. a half-phase step of −0.1 rad over Δf = 1e8
      // gives about 1.59e-10.
      adapterLength = estimatedLength / Light_Speed;
      double freq2Pi = 2 * Math.PI;
      for (int i = 0; i < numFreq; i++)
      {
        double freq_i = freq2Pi * freq[i];
        // Phase a pure delay would show: with f = 1e9 and delay 1.59e-10, phaseTarget ≈ −1.0 rad.
        double phaseTarget = -freq_i * adapterLength;
        s211212.Add(NMathFunctions.Sqrt(S21_12[i]));

        s21Phase = NMathFunctions.Arg(s211212[i]);
        // C# % keeps the dividend's sign, so the remainder lies in (−2π, 2π) and phaseChange in
        // (−3π, π).
        phaseChange = (s21Phase - phaseTarget) % freq2Pi - Math.PI;
        // Net effect with the negation below: a root whose offset lies outside ±π/2 is negated
        // twice and keeps its sign, and one inside is negated once. E.g. offset 1.5 − π ≈ −1.64
        // keeps the sign, while 3.0 − π ≈ −0.14 flips it.
        if ((phaseChange > Math.PI / 2) || (phaseChange < (-1 * Math.PI / 2)))
        {
          s211212[i] = -s211212[i];
        }

        s211212[i] = -s211212[i];

        // The full product goes in as s2112 and the signed root as s21; both helpers divide by the
        // root.
        away_ET21 = getET21(A, B, S21_12[i], s211212[i], S11adp[i], S22adp[i], i);
        away_ET12 = getET12(A, B, S21_12[i], s211212[i], S11adp[i], S22adp[i], i);
        // Only the two transmission terms are written here; every other term of C came from the
        // copy step.
        C[MTEnum.ErrorTerms.ETji].DataValue[i] = away_ET21;
        C[MTEnum.ErrorTerms.ETij].DataValue[i] = away_ET12;

      }




    }
    /// <summary>
    /// Same path as AdapterRemoval but uses the _quad adapter helpers and indexes terms through the
    /// EDi…ETij members instead of MTEnum.ErrorTerms; myPortPair is only passed to init_NE_Quad.
    /// </summary>
    private void AdapterRemoval_quad(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, IRFCalCoefficientCollection C, double adapterLength, MTEnum.AdaptorPortSelEnum adaptorPort, MTEnum.CalPort myPortPair)
    {

      // Runs before any of the EDi…ETij members below are read.
      init_NE_Quad(myPortPair);
      List<double> freq = A.FrequencyList;
      int numFreq = A.NumPoints;
      int numCoeff = A.Count;
      List<FloatComplex> S11adp = new List<FloatComplex>(numFreq);
      List<FloatComplex> S22adp = new List<FloatComplex>(numFreq);
      List<FloatComplex> S21_12 = new List<FloatComplex>(numFreq);
      List<FloatComplex> s211212 = new List<FloatComplex>(numFreq);
      DoubleVector unwrapped_Phase = new DoubleVector(numFreq);
      DoubleVector S21_12_phase = new DoubleVector(numFreq);
      double s21Phase = 0;
      FloatComplex away_ET21, away_ET12;

      for (int i = 0; i < numFreq; i++)
      {
        #region Copy
        if (adaptorPort == MTEnum.AdaptorPortSelEnum.Port2)
        {
          C[EDi].DataValue[i] = A[EDi].DataValue[i];
          C[EPiS].DataValue[i] = A[EPiS].DataValue[i];
          C[ETii].DataValue[i] = A[ETii].DataValue[i];
          C[EPiL].DataValue[i] = A[EPiL].DataValue[i];
          C[EXji].DataValue[i] = A[EXji].DataValue[i];
          C[EDj].DataValue[i] = B[EDj].DataValue[i];
          C[EPjS].DataValue[i] = B[EPjS].DataValue[i];
          C[ETjj].DataValue[i] = B[ETjj].DataValue[i];
          C[EPjL].DataValue[i] = B[EPjL].DataValue[i];
          C[EXij].DataValue[i] = B[EXij].DataValue[i];
        }
        else
        {
          C[EDi].DataValue[i] = B[EDi].DataValue[i];
          C[EPiS].DataValue[i] = B[EPiS].DataValue[i];
          C[ETii].DataValue[i] = B[ETii].DataValue[i];
          C[EPiL].DataValue[i] = B[EPiL].DataValue[i];
          C[EXji].DataValue[i] = B[EXji].DataValue[i];
          C[EDj].DataValue[i] = A[EDj].DataValue[i];
          C[EPjS].DataValue[i] = A[EPjS].DataValue[i];
          C[ETjj].DataValue[i] = A[ETjj].DataValue[i];
          C[EPjL].DataValue[i] = A[EPjL].DataValue[i];
          C[EXij].DataValue[i] = A[EXij].DataValue[i];
        }
        #endregion
        // The _quad helpers keep the same order dependency: S11adp[i] is appended before
        // getS21_12Adapter_quad reads it.
        S11adp.Add(getS11Adapter_quad(A, B, i));
        S22adp.Add(getS22Adapter_quad(A, B, i));
        S21_12.Add(getS21_12Adapter_quad(A, B, S11adp[i], i));
        S21_12_phase[i] = NMathFunctions.Arg(S21_12[i]);
      }
      unwrap(S21_12_phase, out unwrapped_Phase);
      FloatComplexVector tempADP = new FloatComplexVector(numFreq);
      FloatVector phases = new FloatVector(numFreq);
      FloatVector phasesDiff = new FloatVector(numFreq - 1);


      for (int i = 0; i < numFreq; i++)
      {
        float sqrtMag, magResult;
        sqrtMag = NMathFunctions.Abs(S21_12[i]);
        magResult = Convert.ToSingle(Math.Sqrt(sqrtMag));
        phases[i] = Convert.ToSingle(unwrapped_Phase[i] / 2);
        if (i > 0)
        {
          phasesDiff[i - 1] = phases[i] - phases[i - 1];
        }
        tempADP[i] = FloatComplex.FromPolar(magResult, phases[i]);
      }
      double phaseChange = NMathFunctions.DoubleMeanFunction.Invoke((DoubleVector)phasesDiff);
      double estimatedLength = Light_Speed * (phaseChange * 180 / Math.PI);
      estimatedLength /= (360.0F * (freq[1] - freq[0]));
      estimatedLength = Math.Abs(estimatedLength);
      if (adapterLength > 0)
        estimatedLength = Light_Speed * adapterLength;

      #region NewWay
      //Take advantages that ADP are reciprocal
      adapterLength = estimatedLength / Light_Speed;
      // From here the root-sign rule matches AdapterRemoval: compare the root's angle with
      // −2πf·delay.
      double freq2Pi = 2 * Math.PI;
      for (int i = 0; i < numFreq; i++)
      {
        double freq_i = freq2Pi * freq[i];
        double phaseTarget = -freq_i * adapterLength;
        s211212.Add(NMathFunctions.Sqrt(S21_12[i]));

        s21Phase = NMathFunctions.Arg(s211212[i]);
        // Same remainder range and double-negation outcome as in AdapterRemoval: the sign is kept
        // when the offset is outside ±π/2 and flipped when it is inside.
        phaseChange = (s21Phase - phaseTarget) % freq2Pi - Math.PI;
        if ((phaseChange > Math.PI / 2) || (phaseChange < (-1 * Math.PI / 2)))
        {
          s211212[i] = -s211212[i];
        }

        s211212[i] = -s211212[i];

        // These are the _quad variants of the transmission helpers, fed the product, the signed
        // root and both reflections.
        away_ET21 = getET21_quad(A, B, S21_12[i], s211212[i], S11adp[i], S22adp[i], i);
        away_ET12 = getET12_quad(A, B, S21_12[i], s211212[i], S11adp[i], S22adp[i], i);
        C[ETji].DataValue[i] = away_ET21;
        C[ETij].DataValue[i] = away_ET12;

      }
      #endregion// NewWay

    }

    #region From De-Embed Program
    /// <summary>
    /// Returns s21·ETji/(1 − s22·EPjL) from one coefficient set; e.g. s21 0.9, ETji 0.5, s22 0.1,
    /// EPjL 0.2 give 0.45/0.98 ≈ 0.459. Any exception is written to Debug output and yields zero,
    /// so the caller stores zero instead of stopping.
    /// </summary>
    private FloatComplex getET21(IRFCalCoefficientCollection A, FloatComplex s21, FloatComplex s22, int i)
    {
      try
      {

        FloatComplex errT2 = A[MTEnum.ErrorTerms.ETji].DataValue[i];
        FloatComplex errT3 = A[MTEnum.ErrorTerms.EPjL].DataValue[i];
        return (s21 * errT2) / (1.0F - s22 * errT3);
      }
      catch(Exception exp)
      {
        Debug.WriteLine(exp.Message);
        return (FloatComplex)0.0F;
      }

    }

    /// <summary>
    /// Mirror of the ETji version, using ETij and EPiL; failures are logged and return zero.
    /// </summary>
    private FloatComplex getET12(IRFCalCoefficientCollection A, FloatComplex s21, FloatComplex s22, int i)
    {
      try
      {
        FloatComplex errT2 = A[MTEnum.ErrorTerms.ETij].DataValue[i];
        FloatComplex errT3 = A[MTEnum.ErrorTerms.EPiL].DataValue[i];
        return (s21 * errT2) / (1 - s22 * errT3);
      }
      catch(Exception exp)
      {
        Debug.WriteLine(exp.Message);
        return (FloatComplex)0.0F;
      }
    }

    /// <summary>
    /// Computes ETji from B's tracking term, corrected by the adapter's reflections against A's
    /// EPiS and B's EPjL, then divides by the signed root. With every reflection term zero, D1 = 1
    /// and the result is B's ETji / s21. Failures are logged and return zero.
    /// </summary>
    private FloatComplex getET21(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s2112, FloatComplex s21, FloatComplex s11, FloatComplex s22, int i)
    {
      try
      {
        FloatComplex errTA_Ts, errTB_Ts, errTA_Ls, errTB_Ls, errTA_Ps, errTA_Ss, errTB_Ss;
        errTA_Ts = A[MTEnum.ErrorTerms.ETji].DataValue[i];
        errTB_Ts = B[MTEnum.ErrorTerms.ETji].DataValue[i];
        errTA_Ls = A[MTEnum.ErrorTerms.EPjL].DataValue[i];
        errTB_Ls = B[MTEnum.ErrorTerms.EPjL].DataValue[i];
        errTA_Ps = A[MTEnum.ErrorTerms.EPiL].DataValue[i];
        errTA_Ss = A[MTEnum.ErrorTerms.EPiS].DataValue[i];
        errTB_Ss = B[MTEnum.ErrorTerms.EPiS].DataValue[i];

        FloatComplex N1, D1, ANS;
        // Determinant-like factor: the product of the two single-reflection terms minus the
        // S21·S12 loop through A's EPiS and B's EPjL.
        D1 = (1.0F - s11 * errTA_Ss) * (1.0F - s22 * errTB_Ls) - s2112 * errTA_Ss * errTB_Ls;
        // B's tracking term normalised by its own source/load loop.
        N1 = errTB_Ts / (1.0F - errTB_Ss * errTB_Ls);
        ANS = (N1 * D1) / s21;
      
        return ANS;
      }
      catch(Exception exp)
      {
        Debug.WriteLine(exp.Message);
        return (FloatComplex)0.0F;
      }
    }

    /// <summary>
    /// Mirror of the ETji version for ETij: it uses B's ETij, B's EPjS and A's EPiL, and with zero
    /// reflections it reduces to B's ETij / s21. Failures are logged and return zero.
    /// </summary>
    private FloatComplex getET12(IRFCalCoefficientCollection A, IRFCalCoefficientCollection B, FloatComplex s2112, FloatComplex s21, FloatComplex s11, FloatComplex s22, int i)
    {
      try
      {
        FloatComplex errTA_Ts, errTA_Ls, errTA_Ps, errTA_Ss;
        FloatComplex errTB_Ts, errTB_Ps, errTB_Ss;

        FloatComplex N1, D1, ANS, SS;
        errTA_Ts = A[MTEnum.ErrorTerms.ETij].DataValue[i];
        errTA_Ls = A[MTEnum.ErrorTerms.EPjL].DataValue[i];
        errTA_Ps = A[MTEnum.ErrorTerms.EPiL].DataValue[i];
        errTA_Ss = A[MTEnum.ErrorTerms.EPjS].DataValue[i];

        errTB_Ts = B[MTEnum.ErrorTerms.ETij].DataValue[i];
        errTB_Ps = B[MTEnum.ErrorTerms.EPiL].DataValue[i];
        errTB_Ss = B[MTEnum.ErrorTerms.EPjS].DataValue[i];

        SS = s22;

        // Same structure as in getET21, with s22 against B's EPjS and s11 against A's EPiL.
        D1 = (1 - SS * errTB_Ss) * (1 - s11 * errTA_Ps) - s2112 * errTB_Ss * errTA_Ps;
        // B's ETij normalised by the loop between its EPjS and EPiL.
        N1 = errTB_Ts / (1 - errTB_Ss * errTB_Ps);
        ANS = (N1 * D1) / s21;
        return ANS;

      }
      catch (Exception exp)
      {
        Debug.WriteLine(exp.Message);
        return (FloatComplex)0.0F;
      }
    }

    #endregion //From De-Embed Program

    #endregion //Private Methods

  }
}
