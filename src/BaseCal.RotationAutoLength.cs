/*
 * Looks up stored calibration data, sets up unity rotation and S-parameter tables, and estimates
 * an electrical length from trace phase. DataListOut and DataFreqOut read entries from
 * m_HashTable; DataListOut also tries m_aliasTable. Rotate_init sizes every rotation list to the
 * channel's point count and fills it with ones. The swept estimators turn complex samples into
 * phase, unwrap it and fit a straight line against frequency, then scale the negative slope by
 * Light_Speed, the dielectric and 2π. The CW path uses the mean phase at one frequency instead.
 * Each estimator stores its trace in ppData and overwrites RpDiel1.
 */
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing;
using CenterSpace.NMath.Core;
using System;
using System.Collections.Generic;
namespace Rendalor.Calibration
{
  public partial class BaseCal
  {
    /// <summary>
    /// Returns the freq of the Component. The power sweep does not have a
    /// constant frequency list.
    /// </summary>
    public List<FloatComplex> DataListOut(string dataReference)
    {
      // Direct keys are checked before aliases. The stored value must be a FloatComplexVector, or
      // the cast throws InvalidCastException instead of a CalException.
      if (this.m_HashTable.ContainsKey(dataReference))
      {
        FloatComplexVector floatComplexVector = (FloatComplexVector)this.m_HashTable[dataReference];
        // The result is a new list filled element by element, so adding, removing or replacing
        // items in it leaves the stored vector unchanged.
        List<FloatComplex> list = new List<FloatComplex>(floatComplexVector.Length);
        foreach (FloatComplex current in floatComplexVector)
          list.Add(current);
        return list;
      }
      else
      {
        FloatComplexVector floatComplexVector;
        string alias;
        // The alias must exist and must also name a stored key; if either check fails, the
        // CalException below is thrown.
        if (this.m_aliasTable.TryGetValue(dataReference, out alias) && this.m_HashTable.ContainsKey(alias))
        {
          floatComplexVector = (FloatComplexVector)this.m_HashTable[alias];
          List<FloatComplex> list = new List<FloatComplex>(floatComplexVector.Length);
          foreach (FloatComplex current in floatComplexVector)
            list.Add(current);
          return list;
        }
        else
          throw new CalException("DataOut function does not know " + dataReference);
      }
    }

    /// <summary>
    /// Returns the freq of the Component. The power sweep does not have a
    /// constant frequency list.
    /// </summary>
    public double[] DataFreqOut(string dataReference)
    {
      // There is no alias fallback here, and the stored entry must be a double array or the cast
      // throws.
      if (this.m_HashTable.ContainsKey(dataReference))
        return (double[])this.m_HashTable[dataReference];
      else
        throw new CalException("DataFreqOut function does not know " + dataReference);
    }

    protected void Rotate_init()
    {
      // Point count rule: NPoints when there is no channel, otherwise ApplicationNumPoints. A
      // power sweep uses FrequencyList.Count - 1 instead, so a list of 201 frequencies gives 200
      // points.
      int num1 = this.NPoints;
      if (this.channelAccessPoint != null)
      {
        num1 = this.channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
        if (this.channelAccessPoint.ActiveSweepType == SweepTypeEnum.PowerSweep)
          num1 = this.channelAccessPoint.FrequencyList.Count - 1;
      }
      this.rot1 = new List<FloatComplex>(num1);
      this.rot12 = new List<FloatComplex>(num1);
      this.rot2 = new List<FloatComplex>(num1);
      this.rot3 = new List<FloatComplex>(num1);
      this.rot4 = new List<FloatComplex>(num1);
      this.rot13 = new List<FloatComplex>(num1);
      this.rot14 = new List<FloatComplex>(num1);
      this.rot23 = new List<FloatComplex>(num1);
      this.rot24 = new List<FloatComplex>(num1);
      this.rot34 = new List<FloatComplex>(num1);
      // Every element starts at 1 + 0j, the complex multiplicative identity.
      FloatComplex floatComplex = new FloatComplex(1.0, 0.0);
      for (int index = 0; index < num1; ++index)
      {
        this.rot1.Add(floatComplex);
        this.rot12.Add(floatComplex);
        this.rot2.Add(floatComplex);
        this.rot3.Add(floatComplex);
        this.rot4.Add(floatComplex);
        this.rot13.Add(floatComplex);
        this.rot14.Add(floatComplex);
        this.rot23.Add(floatComplex);
        this.rot24.Add(floatComplex);
        this.rot34.Add(floatComplex);
      }
      // Several keys share one list instance. R12 and RP1L both hold rot12, R13 and RD4 hold
      // rot13, R14 and R44 hold rot14, RX23 and RT14 hold rot23, R42 and R45 hold rot24, and R43
      // and R46 hold rot34. An in-place change through one key shows up under its partner. R1,
      // RX12, RT41 and R47 each have a list of their own.
      this.myMMRot[SparamTableEnum.R1] = this.rot1;
      this.myMMRot[SparamTableEnum.R12] = this.rot12;
      this.myMMRot[SparamTableEnum.R13] = this.rot13;
      this.myMMRot[SparamTableEnum.R14] = this.rot14;
      this.myMMRot[SparamTableEnum.RP1L] = this.rot12;
      this.myMMRot[SparamTableEnum.RX12] = this.rot2;
      this.myMMRot[SparamTableEnum.RX23] = this.rot23;
      this.myMMRot[SparamTableEnum.R42] = this.rot24;
      this.myMMRot[SparamTableEnum.RD4] = this.rot13;
      this.myMMRot[SparamTableEnum.RT14] = this.rot23;
      this.myMMRot[SparamTableEnum.RT41] = this.rot3;
      this.myMMRot[SparamTableEnum.R43] = this.rot34;
      this.myMMRot[SparamTableEnum.R44] = this.rot14;
      this.myMMRot[SparamTableEnum.R45] = this.rot24;
      this.myMMRot[SparamTableEnum.R46] = this.rot34;
      this.myMMRot[SparamTableEnum.R47] = this.rot4;
      // Each S-matrix list is a separate copy of rot1's contents, so it shares no storage with
      // rot1 or the other lists. This must run after rot1 is filled, or the copies would be empty.
      this.Saa = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Sab = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Sac = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Sad = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Sba = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Sbb = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Sbc = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Sbd = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Sca = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Scb = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Scc = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Scd = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Sda = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Sdb = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Sdc = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
      this.Sdd = new List<FloatComplex>((IEnumerable<FloatComplex>)this.rot1);
    }

    /// <summary>
    /// Parses two-port data from SA_str, fits a line to the unwrapped S21 phase over every point,
    /// and returns a length with the dielectric fixed at 1.
    /// </summary>
    public double RotatationAutoLength_TestFunction_Old(string SA_str)
    {
      try
      {
        MTS2PData mTS2PData = new MTS2PData(SA_str);
        List<double> freqList = mTS2PData.FreqList;
        List<FloatComplex> s21 = mTS2PData.S21;
        int index1 = 0;
        // The point count is S21's length. freqList needs at least that many entries, or the
        // indexing throws and the catch turns it into a CalException.
        int num1 = s21.Count;
        int num2 = s21.Count;
        if (num1 > num2)
          num1 = num2;
        this.ppData = s21;
        List<double> list = new List<double>(num1);
        for (int index2 = 0; index2 < num1; ++index2)
          list.Add(freqList[index2]);
        DoubleMatrix doubleMatrix = new DoubleMatrix(num1, 1);
        DoubleVector doubleVector1 = new DoubleVector(num1);
        DoubleVector doubleVector2 = new DoubleVector(num1);
        // The first row is filled outside the loop and index3 tracks the next row. Arg gives
        // wrapped phase in (-π, π].
        doubleVector1[0] = (double)NMathFunctions.Arg(this.ppData[index1]);
        doubleMatrix[0, 0] = list[index1];
        int index3 = 1;
        for (int index2 = index1 + 1; index2 < index1 + num1; ++index2)
        {
          doubleVector1[index3] = (double)NMathFunctions.Arg(this.ppData[index2]);
          doubleMatrix[index3, 0] = list[index2];
          ++index3;
        }
        // Unwrapping before the fit keeps 2π jumps from distorting the slope.
        unwrap_dj(doubleVector1, out doubleVector2, Math.PI);
        // With the intercept flag set, X[0] is the intercept and X[1] is the slope in radians per
        // frequency unit.
        double x = new DoubleLeastSquares(doubleMatrix, doubleVector2, true).X[1];
        this.RpDiel1 = 1.0;
        // Worked example: if the phase falls by 2π over 1e9 frequency units, the slope is -2π·1e-9
        // and the result is 1e-9 × Light_Speed. With RpDiel1 at 1 there is no dielectric scaling.
        return -x * Light_Speed / Math.Sqrt(this.RpDiel1) / (2.0 * Math.PI);
      }
      catch
      {
        // Any failure, including empty data, surfaces as this single CalException.
        throw new CalException("BaseCal.RotationAutoLength: Processing Error");
      }
    }

    public double RotatationAutoLength_TestFunction_New(string SA_str)
    {
      try
      {
        MTS2PData mtS2Pdata = new MTS2PData(SA_str);
        List<double> freqList = mtS2Pdata.FreqList;
        List<FloatComplex> s21 = mtS2Pdata.S21;
        int index1 = 0;
        int totalPoints = s21.Count;
        int num1 = s21.Count;
        // Caps the fit at roughly 500 samples by taking every step-th point.
        int num2 = 500;
        // Step size example: with 1601 points, 1601 / 500 is 3 in integer division, so the step is
        // 4. The expected count is 1 + floor(1601 / 4) = 401, which matches indices 0, 4, …, 1600.
        int index2 = 1 + (int)Math.Floor((double)(totalPoints / num2));
        int numSamples = 1 + (int)Math.Floor((double)num1 / (double)index2);
        this.ppData = s21;
        List<double> list1 = new List<double>(numSamples);
        for (int index3 = 0; index3 < num1; index3 += index2)
          list1.Add(freqList[index3]);
        // The estimate can overshoot. With 1500 points the step is 4 and the estimate is 376, but
        // indices 0 to 1496 give only 375 samples. The actual count therefore sizes the fit.
        if (list1.Count != numSamples)
          numSamples = list1.Count;
        DoubleMatrix doubleMatrix = new DoubleMatrix(numSamples, 1);
        DoubleVector phaseVector = new DoubleVector(numSamples);
        List<double> list2 = new List<double>(num1);
        // Unwrapping runs at full resolution before decimation. Adjacent points differ by little,
        // while samples four apart could differ by more than π and be unwrapped the wrong way.
        BaseCal.unwrap_dj_fast_rad(this.ppData, list2);
        phaseVector[0] = list2[index1];
        doubleMatrix[0, 0] = list1[index1];
        int index4 = 1;
        for (int index3 = index1 + index2; index3 < num1; index3 += index2)
        {
          phaseVector[index4] = list2[index3];
          // list1 is already decimated, so it is indexed by row (index4). list2 holds every point,
          // so it is indexed by index3.
          doubleMatrix[index4, 0] = list1[index4];
          ++index4;
        }
        double num4 = new DoubleLeastSquares(doubleMatrix, phaseVector, true).X[1];
        this.RpDiel1 = 1.0;
        return -num4 * Light_Speed / Math.Sqrt(this.RpDiel1) / (2.0 * Math.PI);
      }
      catch
      {
        throw new CalException("BaseCal.RotationAutoLength: Processing Error");
      }
    }

    /// <summary>
    /// This assumes the input data is not in rad this is a faster unwrap routine.
    /// This method is faster than the NMath unwrap in 3.5.6 . NMath unwrap does not convert to PI. However a test was implemented at test
    /// gave reasonable matchs to toher methods. Supposedly NMath has improved their unwrap algorithm after 3.5.6
    /// </summary>
    public static void unwrap_dj_fast_rad(List<FloatComplex> phasein, List<double> myPhaseU)
    {
      int count = phasein.Count;
      double num1 = 0.0;
      double num2 = 0.0;
      // Clearing first keeps the output aligned index for index with phasein. Empty input throws
      // at phasein[0].
      myPhaseU.Clear();
      myPhaseU.Add((double)NMathFunctions.Arg(phasein[0]));
      for (int index = 1; index < count; ++index)
      {
        // Both angles lie in (-π, π], so the raw difference lies in (-2π, 2π), and one 2π
        // correction brings it into [-π, π].
        num1 = NMathFunctions.Arg(phasein[index]) - NMathFunctions.Arg(phasein[index - 1]);
        num2 = myPhaseU[index - 1] + num1;
        // Example: wrapped phases 3.0 then -3.0 give a difference of -6.0. That is below -π, so 2π
        // is added to give 0.283, and the unwrapped value becomes 3.283. A difference of exactly
        // ±π is kept as it is.
        if (num1 > Math.PI)
          num2 = myPhaseU[index - 1] - 2.0 * Math.PI + num1;
        else if (num1 < -Math.PI)
          num2 = myPhaseU[index - 1] + 2.0 * Math.PI + num1;
        myPhaseU.Add(num2);
      }
    }

    public double RotatationAutoLength(IReferencePlane myRefPlane, int myTrace, List<FloatComplex> myTraceData)
    {
      try
      {
        // CW sweeps and CW mode take the mean-phase path. Exceptions from that call are also
        // converted by the catch below.
        if (this.channelAccessPoint.ActiveSweepType == SweepTypeEnum.PowerSweepCW || this.channelAccessPoint.CwMode.IsCwOn)
          return this.RotatationAutoLengthCW(myRefPlane, myTrace, myTraceData);
        int index1 = 0;
        // Only the first points are fitted, with no decimation. With 1601 points, indices 0 to 499
        // are used.
        int num1 = this.channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
        int num2 = 500;
        if (num1 > num2)
          num1 = num2;
        this.ppData = myTraceData;
        ResponseEnum traceResponseName = this.channelAccessPoint.TraceCollection[myTrace].TraceResponseName;
        ParamDefEnum numerator = this.channelAccessPoint.TraceCollection[myTrace].Response.Numerator;
        ParamDefEnum denominator = this.channelAccessPoint.TraceCollection[myTrace].Response.Denominator;
        // The reference plane's dielectric value is only kept for line types other than microstrip
        // and waveguide.
        this.RpDiel1 = myRefPlane.DielectricVal;
        DoubleMatrix doubleMatrix = new DoubleMatrix(num1, 1);
        DoubleVector doubleVector1 = new DoubleVector(num1);
        DoubleVector doubleVector2 = new DoubleVector(num1);
        List<double> list = new List<double>(num1);
        // In a power sweep every row gets the same frequency, taken from PwrSwpFreqIndex.
        if (this.channelAccessPoint.ActiveSweepType == SweepTypeEnum.PowerSweep)
        {
          for (int index2 = 0; index2 < num1; ++index2)
            list.Add(this.channelAccessPoint.FrequencyList[this.channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex]);
        }
        else
        {
          // FrequencyIndexes maps each trace point to its position in FrequencyList.
          for (int index2 = 0; index2 < num1; ++index2)
            list.Add(this.channelAccessPoint.FrequencyList[this.channelAccessPoint.FrequencyIndexes[index2]]);
        }
        LineType lineType = myRefPlane.LineType;
        // Line parameters are loaded before adjustMSFreq or adjustWGFreq receives the same list
        // object that is later copied into the fit matrix.
        if (lineType == LineType.MicroStrip50)
        {
          this.MicroStripDataIn(LineTypeParameters.EffectiveDielectric, myRefPlane.MicroStripParams.EffectiveDielectric);
          this.MicroStripDataIn(LineTypeParameters.StripWidth, myRefPlane.MicroStripParams.StripWidth);
          this.MicroStripDataIn(LineTypeParameters.SubstrateDielectric, myRefPlane.MicroStripParams.SubstrateDielectric);
          this.MicroStripDataIn(LineTypeParameters.SubstrateThickness, myRefPlane.MicroStripParams.SubstrateThickness);
          this.MicroStripDataIn(LineTypeParameters.Impedance, myRefPlane.MicroStripParams.Impedance);
          this.adjustMSFreq(list);
        }
        else if (lineType == LineType.WG)
        {
          this.WaveGuideDataIn(LineTypeParameters.Dielectric, myRefPlane.WaveGuideParams.Dielectric);
          this.WaveGuideDataIn(LineTypeParameters.CutoffFrequency, myRefPlane.WaveGuideParams.CutOffFrequency);
          this.adjustWGFreq(list);
        }
        doubleVector1[0] = (double)NMathFunctions.Arg(this.ppData[index1]);
        doubleMatrix[0, 0] = list[index1];
        int index3 = 1;
        for (int index2 = index1 + 1; index2 < index1 + num1; ++index2)
        {
          doubleVector1[index3] = (double)NMathFunctions.Arg(this.ppData[index2]);
          doubleMatrix[index3, 0] = list[index2];
          ++index3;
        }
        unwrap_dj(doubleVector1, out doubleVector2, Math.PI);
        // writeRotation receives the trace together with the full FrequencyList and the fitted
        // point count.
        this.writeRotation("auto", this.ppData, this.channelAccessPoint.FrequencyList, num1);
        double x = new DoubleLeastSquares(doubleMatrix, doubleVector2, true).X[1];
        // For microstrip and waveguide the dielectric is removed from the formula. For other line
        // types a DielectricVal of 4 halves the result, because of the square root.
        if (lineType == LineType.MicroStrip50 || lineType == LineType.WG)
          this.RpDiel1 = 1.0;
        double num4 = -x * Light_Speed / Math.Sqrt(this.RpDiel1) / (2.0 * Math.PI);
        // Reflection responses are halved because the measured phase covers the path twice.
        switch (traceResponseName)
        {
          case ResponseEnum.r_S11:
          case ResponseEnum.r_S22:
          case ResponseEnum.r_Gamma11:
          case ResponseEnum.r_Gamma22:
            num4 = num4 / 2.0;
            break;
          case ResponseEnum.r_S21:
            // Only these four S21 numerator/denominator pairs are halved. Any other S21 pairing,
            // and any response not listed, is returned unchanged.
            if (numerator == ParamDefEnum.P4S && denominator == ParamDefEnum.P3L)
            {
              num4 = num4 / 2.0;
              break;
            }
            if (numerator == ParamDefEnum.P3L && denominator == ParamDefEnum.P4S)
            {
              num4 = num4 / 2.0;
              break;
            }
            if (numerator == ParamDefEnum.P4L && denominator == ParamDefEnum.P3S)
            {
              num4 = num4 / 2.0;
              break;
            }
            if (numerator == ParamDefEnum.P3S && denominator == ParamDefEnum.P4L)
            {
              num4 = num4 / 2.0;
              break;
            }
            break;
        }
        return num4;
      }
      catch
      {
        throw new CalException("BaseCal.RotationAutoLength: Processing Error");
      }
    }

    private double RotatationAutoLengthCW(IReferencePlane myRefPlane, int myTrace, List<FloatComplex> myTraceData)
    {
      int index1 = 0;
      int num = this.channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
      // At most three points are averaged.
      int maxPoints = 3;
      if (num > maxPoints)
        num = maxPoints;
      this.ppData = myTraceData;
      ResponseEnum traceResponseName = this.channelAccessPoint.TraceCollection[myTrace].TraceResponseName;
      ParamDefEnum numerator = this.channelAccessPoint.TraceCollection[myTrace].Response.Numerator;
      ParamDefEnum denominator = this.channelAccessPoint.TraceCollection[myTrace].Response.Denominator;
      this.RpDiel1 = myRefPlane.DielectricVal;
      DoubleVector phaseVector = new DoubleVector(num);
      List<double> list = new List<double>(num);
      for (int index2 = 0; index2 < num; ++index2)
        list.Add(this.channelAccessPoint.FrequencyList[this.channelAccessPoint.FrequencyIndexes[index2]]);
      LineType lineType = myRefPlane.LineType;
      if (lineType == LineType.MicroStrip50)
      {
        this.MicroStripDataIn(LineTypeParameters.EffectiveDielectric, myRefPlane.MicroStripParams.EffectiveDielectric);
        this.MicroStripDataIn(LineTypeParameters.StripWidth, myRefPlane.MicroStripParams.StripWidth);
        this.MicroStripDataIn(LineTypeParameters.SubstrateDielectric, myRefPlane.MicroStripParams.SubstrateDielectric);
        this.MicroStripDataIn(LineTypeParameters.SubstrateThickness, myRefPlane.MicroStripParams.SubstrateThickness);
        this.MicroStripDataIn(LineTypeParameters.Impedance, myRefPlane.MicroStripParams.Impedance);
        this.adjustMSFreq(list);
      }
      else if (lineType == LineType.WG)
      {
        this.WaveGuideDataIn(LineTypeParameters.Dielectric, myRefPlane.WaveGuideParams.Dielectric);
        this.WaveGuideDataIn(LineTypeParameters.CutoffFrequency, myRefPlane.WaveGuideParams.CutOffFrequency);
        this.adjustWGFreq(list);
      }
      // These are wrapped phases; there is no unwrapping on this path.
      phaseVector[0] = (double)NMathFunctions.Arg(this.ppData[index1]);
      int index3 = 1;
      for (int index2 = index1 + 1; index2 < index1 + num; ++index2)
      {
        phaseVector[index3] = (double)NMathFunctions.Arg(this.ppData[index2]);
        ++index3;
      }
      // The mean phase replaces the fitted slope, so the result is only known within one
      // wavelength at the first frequency.
      double num1 = NMathFunctions.Mean(phaseVector);
      if (lineType == LineType.MicroStrip50 || lineType == LineType.WG)
        this.RpDiel1 = 1.0;
      // Worked example: a mean phase of -π/2 at list[0] = 1e9 with RpDiel1 = 1 gives Light_Speed /
      // 4e9, which is a quarter wavelength. list[0] is read after any microstrip or waveguide
      // adjustment.
      double d = -num1 * Light_Speed / Math.Sqrt(this.RpDiel1) / (2.0 * Math.PI * list[0]);
      // The halving rules here are the same as in the swept path above.
      switch (traceResponseName)
      {
        case ResponseEnum.r_S11:
        case ResponseEnum.r_S22:
        case ResponseEnum.r_Gamma11:
        case ResponseEnum.r_Gamma22:
          d = d / 2.0;
          break;
        case ResponseEnum.r_S21:
          if (numerator == ParamDefEnum.P4S && denominator == ParamDefEnum.P3L)
          {
            d = d / 2.0;
            break;
          }
          if (numerator == ParamDefEnum.P3L && denominator == ParamDefEnum.P4S)
          {
            d = d / 2.0;
            break;
          }
          if (numerator == ParamDefEnum.P4L && denominator == ParamDefEnum.P3S)
          {
            d = d / 2.0;
            break;
          }
          if (numerator == ParamDefEnum.P3S && denominator == ParamDefEnum.P4L)
          {
            d = d / 2.0;
            break;
          }
          break;
      }
      return d;
    }
  }
}
