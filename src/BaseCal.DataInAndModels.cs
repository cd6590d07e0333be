/*
 * Moves measurement data, frequency grids and calibration-standard models into the shared
 * calibration state, and reads models back out. Data arrives under a string key and is written
 * element by element into complex vectors held in m_HashTable, converted to double or float
 * according to the runtime type of m_AllData. Frequencies are set up in two stages. First, DataIn
 * with "FREQ" fills m_Freq and passes the grid to each standard model. Then AppFreqChanged or
 * DataInAppFreq maps every application point to a stored index, and may rebuild the raw and
 * corrected S-parameter storage whose slices are published under fixed keys. Standard-model calls
 * find a CalStandardModel in m_ModelHashTable by a type/port key, which strStandard can build from
 * enumerations, and throw CalException for unknown keys.
 */
namespace Rendalor.Calibration
{
    using System;
    using System.Collections.Generic;
    using CenterSpace.NMath.Core;

    /// <summary>
    /// Base class for different calibrations
    /// </summary>
    public partial class BaseCal
    {
        /// <summary>
        /// Input of data sets, ability to (0.0,0.0)/(-200,-200) fill memory before measurement data set
        /// </summaries>
        /// <param name="dataReference">
        /// identifier of data;  NxN, errors corrections, OSM measurements
        /// </param>
        /// <param name="realData">
        /// real data vector
        /// </param>
        /// <param name="imagData">
        /// imag data vector
        /// </param>
        public void DataIn(string dataReference, double[] realData, double[] imagData)
        {
            // The runtime type name of m_AllData decides whether the entry is cast to
            // DoubleComplexVector or FloatComplexVector; the entry's own type is not checked.
            // Every stored vector is therefore expected to share that precision, and an entry of
            // the other precision makes the cast throw.
            Type dt = m_AllData.GetType();
            // The key is tried as given first. Only if it is absent is it translated through
            // m_aliasTable and the translated key looked up, so either name reaches the same
            // vector.
            if (m_HashTable.ContainsKey(dataReference))
            {
                if (dt.Name == "DoubleComplexVector")
                {
                    DoubleComplexVector dt1 = (DoubleComplexVector)m_HashTable[dataReference];
                    // Exactly NPoints elements are written. realData, imagData and the stored
                    // vector must each hold at least NPoints values, and any extra input values
                    // are ignored.
                    for (int i = 0; i < NPoints; ++i)
                    {
                        dt1[i] = new DoubleComplex(realData[i], imagData[i]);
                    }
                }
                else
                {
                    FloatComplexVector ft = (FloatComplexVector)m_HashTable[dataReference];
                    for (int i = 0; i < NPoints; ++i)
                    {
                        // Narrowing to float keeps roughly seven significant digits; a double
                        // beyond float range becomes infinity.
                        ft[i] = new FloatComplex((float)realData[i], (float)imagData[i]);
                    }
                }
            }
            else if (m_HashTable.ContainsKey(m_aliasTable[dataReference]))
            {
                if (dt.Name == "DoubleComplexVector")
                {
                    DoubleComplexVector dt1 = (DoubleComplexVector)m_HashTable[m_aliasTable[dataReference]];
                    for (int i = 0; i < NPoints; ++i)
                    {
                        dt1[i] = new DoubleComplex(realData[i], imagData[i]);
                    }
                }
                else
                {
                    FloatComplexVector ft = (FloatComplexVector)m_HashTable[m_aliasTable[dataReference]];
                    for (int i = 0; i < NPoints; ++i)
                    {
                        ft[i] = new FloatComplex((float)realData[i], (float)imagData[i]);
                    }
                }

            }
            else { throw new CalException("DataIn function does not know " + dataReference); }
        }

        /// <summary>
        /// Input of data sets, ability to (0.0,0.0)/(-200,-200) fill memory before measurement data set
        /// </summaries>
        /// <param name="dataReference">
        /// identifier of data;  NxN, errors corrections, OSM measurements
        /// </param>
        /// <param name="realData">
        /// real data vector
        /// </param>
        /// <param name="imagData">
        /// imag data vector
        /// </param>
        public void DataIn(string dataReference, float[] realData, float[] imagData)
        {
            // This overload does the same work for float input. Widening to double is exact, and
            // the float path stores the values unchanged.
            Type dt = m_AllData.GetType();
            if (m_HashTable.ContainsKey(dataReference))
            {
                if (dt.Name == "DoubleComplexVector")
                {
                    DoubleComplexVector dt1 = (DoubleComplexVector)m_HashTable[dataReference];
                    for (int i = 0; i < NPoints; ++i)
                    {
                        dt1[i] = new DoubleComplex((double)realData[i], (double)imagData[i]);
                    }
                }
                else
                {
                    FloatComplexVector ft = (FloatComplexVector)m_HashTable[dataReference];
                    for (int i = 0; i < NPoints; ++i)
                    {
                        ft[i] = new FloatComplex(realData[i], imagData[i]);
                    }
                }
            }
            else if (m_HashTable.ContainsKey(m_aliasTable[dataReference]))
            {
                if (dt.Name == "DoubleComplexVector")
                {
                    DoubleComplexVector dt1 = (DoubleComplexVector)m_HashTable[m_aliasTable[dataReference]];
                    for (int i = 0; i < NPoints; ++i)
                    {
                        dt1[i] = new DoubleComplex((double)realData[i], (double)imagData[i]);
                    }
                }
                else
                {
                    FloatComplexVector ft = (FloatComplexVector)m_HashTable[m_aliasTable[dataReference]];
                    for (int i = 0; i < NPoints; ++i)
                    {
                        ft[i] = new FloatComplex(realData[i], imagData[i]);
                    }
                }

            }
            else { throw new CalException("DataIn function does not know " + dataReference); }
        }

        /// <summary>
        /// Input of data sets, ability to (0.0,0.0)/(-200,-200) fill memory before measurement data set
        /// </summaries>
        /// <param name="dataReference">
        /// identifier of data;  NxN, errors corrections, OSM measurements
        /// </param>
        /// <param name="dataSet">
        /// data vector
        /// </param>
        public void DataInAppCount(string dataReference, DoubleComplexVector dataSet)
        {
            // Copies NAppPoints elements rather than NPoints, for vectors sized to the application
            // point count such as the published S-parameter slices. Unlike DataIn, there is no
            // alias fallback.
            Type dt = m_AllData.GetType();
            if (m_HashTable.ContainsKey(dataReference))
            {
                if (dt.Name == "DoubleComplexVector")
                {
                    DoubleComplexVector dt1 = (DoubleComplexVector)m_HashTable[dataReference];
                    for (int i = 0; i < NAppPoints; ++i)
                    {
                        // Complex values are assigned directly, so dataSet must hold at least
                        // NAppPoints elements.
                        dt1[i] = dataSet[i];
                    }
                }
                else
                {
                    FloatComplexVector ft = (FloatComplexVector)m_HashTable[dataReference];
                    for (int i = 0; i < NAppPoints; ++i)
                    {
                        // The real and imaginary parts are narrowed to float separately.
                        ft[i] = new FloatComplex((float)dataSet[i].Real, (float)dataSet[i].Imag);
                    }
                }
            }
            else { throw new CalException("DataIn function does not know " + dataReference); }
        }

        /// <summary>
        /// Input of data sets, ability to (0.0,0.0)/(-200,-200) fill memory before measurement data set
        /// </summaries>
        /// <param name="dataReference">
        /// identifier of data;  NxN, errors corrections, OSM measurements
        /// </param>
        /// <param name="dataSet">
        /// data vector
        /// </param>
        public void DataInAppCount(string dataReference, FloatComplexVector dataSet)
        {
            Type dt = m_AllData.GetType();
            if (m_HashTable.ContainsKey(dataReference))
            {
                if (dt.Name == "DoubleComplexVector")
                {
                    DoubleComplexVector dt1 = (DoubleComplexVector)m_HashTable[dataReference];
                    for (int i = 0; i < NAppPoints; ++i)
                    {
                        // The explicit conversion widens each float complex value to double
                        // precision.
                        dt1[i] = ((DoubleComplex)dataSet[i]);
                    }
                }
                else
                {
                    FloatComplexVector ft = (FloatComplexVector)m_HashTable[dataReference];
                    for (int i = 0; i < NAppPoints; ++i)
                    {
                        // The float-to-float path passes each part through casts that leave the
                        // values unchanged.
                        ft[i] =new FloatComplex((float)dataSet[i].Real,(float)dataSet[i].Imag);
                    }
                }
            }
            else { throw new CalException("DataIn function does not know " + dataReference); }
        }
        /// <summary>
        /// Input of data sets, ability to (0.0,0.0)/(-200,-200) fill memory before measurement data set
        /// </summaries>
        /// <param name="dataReference">
        /// identifier of data;  NxN, errors corrections, OSM measurements
        /// </param>
        /// <param name="dataSet">
        /// data vector
        /// </param>
        public void DataIn(string dataReference, double[] dataSet)
        {
            // Removing an existing entry first lets the Add below replace it instead of failing on
            // a duplicate key. Repeated calls with the same key therefore overwrite.
            if (m_HashTable.ContainsKey(dataReference))
            {
                m_HashTable.Remove(dataReference);
            }
            // Unlike the other overloads, this stores the array object itself rather than copying
            // values into an existing vector. The entry is then a double[] and not a complex
            // vector.
            m_HashTable.Add(dataReference, dataSet);
            // Only the "FREQ" key has further effects: it rebuilds the stored frequency list and
            // passes it on to every standard model.
            if (dataReference == "FREQ")
            {
                
                // Clearing before refilling keeps old points from accumulating. Only the first
                // NPoints values are taken, so dataSet must hold at least that many.
                m_Freq.Clear();
                for (int i = 0; i < NPoints; ++i)
                {
                    m_Freq.Add(dataSet[i]);
                }
                // AdjustFreqNow runs only after m_Freq holds the new grid.
                this.AdjustFreqNow();
                foreach (CalStandardModel sm in this.m_ModelHashTable.Values)
                {
                    // Each model gets the same array, and its point count is set from
                    // dataSet.Length. That length can be larger than this object's NPoints when
                    // the array is longer.
                    sm.DataIn("FREQ", dataSet);
                    sm.NPoints = dataSet.Length;
                }
            }
        }

        /// <summary>
        /// Check for changes in the application frequency array from the PNA Middle Tier
        /// 
        /// Fault detection:
        /// The PNA Middle Tier will problably report NumPoints >= frequency array length; force values on the edge of the vector
        /// the PNA Middle Tier will efficienctly sample the test port frequencies (Ft), fill in between them with other frequencies, and 
        /// create more applications samples than PNA test port points : CW, Power Sweep, and Manual Frequencies
        /// </summary>
        public void AppFreqChanged()
        {
            // Any failure inside, including index errors from the frequency lists, is replaced by
            // one CalException with a fixed message. The original exception detail is not passed
            // on.
            try
            {
                //! if have calibration, should be in the middle tier
                if (channelAccessPoint.TrCalibrator.CalStatus)
                {
                    // The count from the post-processing parameters sizes the list and map first.
                    // The linear-frequency branch below may replace both.
                    m_AppNumberPoints = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
                    m_AppFreq = new List<double>(m_AppNumberPoints);
                    m_freqMap = new int[m_AppNumberPoints];
                    int freqIndex = 0;
                    // Branch order decides the mapping. A linear-frequency sweep wins over CW
                    // mode, which wins over a single-power sweep, and only then does the count
                    // comparison choose an identity map or the index list.
                    if (channelAccessPoint.ActiveSweepType == AC_MiddleTierPublic.MTEnum.SweepTypeEnum.LinearFrequency)
                    {
                        // In this sweep type the point count becomes the length of FrequencyList
                        // minus one, and the list and map are reallocated to that size. For
                        // example, 202 listed frequencies give 201 points.
                        m_AppNumberPoints = channelAccessPoint.FrequencyList.Count - 1;
                        m_AppFreq = new List<double>(m_AppNumberPoints);
                        m_freqMap = new int[m_AppNumberPoints];
                        for (int i = 0; i < m_AppNumberPoints; ++i)
                        {
                            // Every application point maps to the same stored index,
                            // PwrSwpFreqIndex, and m_AppFreq is left empty in this branch.
                            m_freqMap[i] = channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex;
                        }
                    }
                    else if (channelAccessPoint.CwMode.IsCwOn)
                    {
                        // The CW frequency is added once before the loop and again inside it, so
                        // m_AppFreq ends with m_AppNumberPoints + 1 equal entries.
                        m_AppFreq.Add(channelAccessPoint.CwMode.CwFrequency);
                        // Advances freqIndex to the first m_Freq entry not below the CW frequency,
                        // stopping at m_NumberPoints - 1. For example, with m_Freq = {1, 2, 3} GHz
                        // and three points, CW 2.5 GHz gives index 2, and CW 5 GHz also gives 2
                        // because of the cap.
                        for (; (m_Freq[freqIndex] < m_AppFreq[0]) && (freqIndex < m_NumberPoints - 1); ++freqIndex) ;
                        for (int i = 0; i < m_AppNumberPoints; ++i)
                        {
                            m_AppFreq.Add(channelAccessPoint.CwMode.CwFrequency);
                            // All application points share the one index found above, because the
                            // CW frequency does not change across the points.
                            m_freqMap[i] = freqIndex;
                        }
                    }
                    else if (channelAccessPoint.LinearPowerSweep.AnyPortInSinglePower)
                    {
                        // A single-power sweep follows the CW pattern, with FrequencyUsed as the
                        // fixed frequency.
                        m_AppFreq.Add(channelAccessPoint.LinearPowerSweep.FrequencyUsed);
                        for (; (m_Freq[freqIndex] < m_AppFreq[0]) && (freqIndex < m_NumberPoints - 1); ++freqIndex) ;
                        for (int i = 0; i < m_AppNumberPoints; ++i)
                        {
                            m_AppFreq.Add(channelAccessPoint.LinearPowerSweep.FrequencyUsed);
                            m_freqMap[i] = freqIndex;
                        }
                    }
                    else if (m_AppNumberPoints > channelAccessPoint.FrequencyIndexes.Count - 1)
                    {
                        for (int i = 0; i < m_freqMap.Length; ++i)
                        {
                            m_freqMap[i] = i;
                        }
                    }
                    else
                    {
                        // Otherwise the map copies the first m_AppNumberPoints entries of
                        // FrequencyIndexes in order.
                        for (int i = 0; i < m_AppNumberPoints; ++i)
                        {
                            m_freqMap[i] = channelAccessPoint.FrequencyIndexes[i];
                        }
                    }
                    // Raw and corrected storage are each requested as NPorts squared blocks of
                    // NAppPoints values. With 2 ports and 201 points, that is 804 complex values
                    // each.
                    this.setupSpace(out this.m_CorrS, this.NPorts * this.NPorts * this.NAppPoints);
                    this.setupSpace(out this.m_RawS, this.NPorts * this.NPorts * this.NAppPoints);
                    // numPointer is the number of blocks, one per S-parameter. sad is a block
                    // offset fixed at zero, so block i starts at i * NAppPoints.
                    int numPointer = this.NPorts * this.NPorts;
                    int sad = 0;
                    this.setupPointers(out this.SPr, numPointer);
                    this.setupPointers(out this.SPc, numPointer);
                    for (int i = 0; i < numPointer; ++i)
                    {
                        // The end of a Range is inclusive, so each slice spans exactly NAppPoints
                        // elements. With NAppPoints = 3, slice 0 covers [0..2] and slice 1 covers
                        // [3..5].
                        this.SPr[i] = this.m_RawS[new Range(((sad + i) * this.NAppPoints), (((sad + i + 1) * this.NAppPoints) - 1))];
                        this.SPc[i] = this.m_CorrS[new Range(((sad + i) * this.NAppPoints), (((sad + i + 1) * this.NAppPoints) - 1))];
                    }
                    // The first four slices are published under fixed keys in the order 11, 12,
                    // 21, 22, so at least two ports are needed to fill them. Assigning through the
                    // indexer replaces whatever was stored under these keys before.
                    this.m_HashTable["S11C"] = this.SPc[0];
                    this.m_HashTable["S12C"] = this.SPc[1];
                    this.m_HashTable["S21C"] = this.SPc[2];
                    this.m_HashTable["S22C"] = this.SPc[3];
                    this.m_HashTable["S11R"] = this.SPr[0];
                    this.m_HashTable["S12R"] = this.SPr[1];
                    this.m_HashTable["S21R"] = this.SPr[2];
                    this.m_HashTable["S22R"] = this.SPr[3];
                }
                else // if not calibrated, but necessary for measurement class
                {
                    // Without a calibration, only the application count and frequency map are
                    // rebuilt. The S-parameter storage and published slices keep their earlier
                    // contents.
                    m_AppNumberPoints = channelAccessPoint.PostProcessingParam.ApplicationNumPoints;
                    m_AppFreq = new List<double>(m_AppNumberPoints);
                    m_freqMap = new int[m_AppNumberPoints];
                    if (channelAccessPoint.ActiveSweepType == AC_MiddleTierPublic.MTEnum.SweepTypeEnum.LinearFrequency)
                    {
                        m_AppNumberPoints = channelAccessPoint.FrequencyList.Count - 1;
                        m_AppFreq = new List<double>(m_AppNumberPoints);
                        m_freqMap = new int[m_AppNumberPoints];
                        for (int i = 0; i < m_AppNumberPoints; ++i)
                        {
                            m_freqMap[i] = channelAccessPoint.PostProcessingParam.PwrSwpFreqIndex;
                        }
                    }
                    else if (m_AppNumberPoints > channelAccessPoint.FrequencyIndexes.Count - 1)// liar numPoints
                    {
                        for (int i = 0; i < m_freqMap.Length; ++i)
                        {
                            m_freqMap[i] = i;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < m_AppNumberPoints; ++i)
                        {
                            m_freqMap[i] = channelAccessPoint.FrequencyIndexes[i];
                        }
                    }
                }
            }
            catch
            {
                throw new CalException("BaseCal.AppFreqChanged: Problem mapping frequencies");
            }
        }

        /// <summary>
        /// Find an frequency index for an application.  Index of a frequency point in the data/frequency tables, a power sweep
        /// or CW measurement.
        /// </summary>
        /// <param name="myFreq"></param>
        /// <returns></returns>
        public int findFreqIndex(double myFreq)
        {
            // Starting at NPoints means a frequency above every stored point returns one past the
            // last index.
            int freqIndex = this.NPoints;
            // Linear scan for the first m_Freq entry at or above myFreq. With m_Freq = {1, 2, 3}
            // GHz and NPoints 3, 2.5 GHz gives 2, 0.5 GHz gives 0, and 4 GHz gives 3.
            for (int i = 0; i < this.NPoints; ++i)
            {
                if (this.m_Freq[i] >= myFreq)
                {
                    freqIndex = i;
                    break;
                }
            }
            return (freqIndex);
        }

        /// <summary>
        /// Input application frequency points, not used in most situations
        /// </summaries>
        /// <param name="dataSet">
        /// application frequency set
        /// </param>
        public void DataInAppFreq(double[] dataSet, int appNumPoints)
        {
            // Replaces the application count, frequency list and map with values taken from
            // dataSet, which must hold at least appNumPoints entries.
            m_AppNumberPoints = appNumPoints;
            m_AppFreq = new List<double>(appNumPoints);
            m_freqMap = new int[appNumPoints];
            // freqIndex carries over between points and only moves forward, so application
            // frequencies are expected in ascending order. A lower frequency after a higher one
            // reuses the earlier index.
            int freqIndex = 0;
            for (int i = 0; i < m_AppNumberPoints; ++i)
            {
                m_AppFreq.Add(dataSet[i]);
                // The bound is tested first here, so the scan stops at m_Freq.Count - 1. For
                // example, m_Freq = {1, 2, 3} with application frequencies {1.5, 2.5, 9} maps to
                // {1, 2, 2}.
                for (; (freqIndex < m_Freq.Count - 1) && (m_Freq[freqIndex] < m_AppFreq[i]); ++freqIndex) ;
                m_freqMap[i] = freqIndex;
            }
            // Storage and slice setup is the same as in the calibrated path of AppFreqChanged. It
            // is sized from NAppPoints after the count was replaced above.
            this.setupSpace(out this.m_CorrS, this.NPorts * this.NPorts * this.NAppPoints);
            this.setupSpace(out this.m_RawS, this.NPorts * this.NPorts * this.NAppPoints);
            int numPointer = this.NPorts * this.NPorts;
            int sad = 0;
            
            this.setupPointers(out this.SPr, numPointer);
            this.setupPointers(out this.SPc, numPointer);
            for (int i = 0; i < numPointer; ++i)
            {
                this.SPr[i] = this.m_RawS[new Range(((sad + i) * this.NAppPoints), (((sad + i + 1) * this.NAppPoints) - 1))];
                this.SPc[i] = this.m_CorrS[new Range(((sad + i) * this.NAppPoints), (((sad + i + 1) * this.NAppPoints) - 1))];
            }
            this.m_HashTable["S11C"] = this.SPc[0];
            this.m_HashTable["S12C"] = this.SPc[1];
            this.m_HashTable["S21C"] = this.SPc[2];
            this.m_HashTable["S22C"] = this.SPc[3];
            this.m_HashTable["S11R"] = this.SPr[0];
            this.m_HashTable["S12R"] = this.SPr[1];
            this.m_HashTable["S21R"] = this.SPr[2];
            this.m_HashTable["S22R"] = this.SPr[3];
        }

        /// <summary>
        /// Input of data point at an index
        /// </summary>
        /// <param name="dataReference"></param>
        /// <param name="index"></param>
        public void DataPointIn(string dataReference, int index, FloatComplex xData)
        {
            // Writes one element using the same precision test as DataIn, but with no alias
            // fallback. index must lie within the stored vector.
            Type dt = m_AllData.GetType();
            if (m_HashTable.ContainsKey(dataReference))
            {
                if (dt.Name == "DoubleComplexVector")
                {
                    DoubleComplexVector dt1 = (DoubleComplexVector)m_HashTable[dataReference];
                    // The explicit conversion widens the float complex value to double precision.
                    dt1[index] = (DoubleComplex)xData;
                }
                else
                {
                    FloatComplexVector ft = (FloatComplexVector)m_HashTable[dataReference];
                    ft[index] = xData;
                }
            }
            else
            {
                throw new CalException("DataIn function does not know " + dataReference);
            }
        }

        /// <summary>
        /// PNA calibration standard model entry
        /// </summary>
        /// <param name="type_port"></param>
        /// <param name="dataReference"></param>
        /// <param name="xData"></param>
        public void SetCalStandardModelParam(string type_port, string dataReference, double xData)
        {
            // Each model accessor finds a CalStandardModel by its type/port key and throws
            // CalException for an unknown key before touching any model.
            if (m_ModelHashTable.ContainsKey(type_port))
            {
                CalStandardModel d = (CalStandardModel)m_ModelHashTable[type_port];
                // How dataReference and xData are interpreted is left to the model.
                d.DataIn(dataReference, xData);
            }
            else
            {
                throw new CalException("StandardModelIn function does not know " + type_port);
            }
        }

        /// <summary>
        /// PNA calibration standard model parameter
        /// </summary>
        /// <param name="type_port"></param>
        /// <param name="dataReference"></param>
        /// <returns></returns>
        public double GetCalStandardModelParam(string type_port, string dataReference)
        {
            if (m_ModelHashTable.ContainsKey(type_port))
            {
                CalStandardModel d = (CalStandardModel)m_ModelHashTable[type_port];
                // Reading a parameter goes through the model's DataOut with the same reference
                // names used for entry.
                return (d.DataOut(dataReference));
            }
            else
            {
                throw new CalException("StandardModelOut function does not know " + type_port);
            }
        }

        /// <summary>
        /// Retrieve flag for using user characterized standards
        /// </summary>
        /// <param name="type_port"></param>
        /// <returns></returns>
        public bool GetCalStandardModelCharacterized(string type_port)
        {
            if (m_ModelHashTable.ContainsKey(type_port))
            {
                CalStandardModel d = (CalStandardModel)m_ModelHashTable[type_port];
                // The flag is set to true by SetCalStandardModelData and by both
                // SetCalStandardModelInterpData overloads.
                return d.CharacterizedData;
            }
            else
            {
                throw new CalException("StandardModelOut function does not know " + type_port);
            }
        }

        /// <summary>
        /// Enumerate the through type for a particular calibration standard: CN1, CNT1, CN2, CNT2, CN4, CNT4
        /// </summary>
        /// <param name="type_port"></param>
        /// <returns></returns>
        public bool GetCalStandardModelComplexThru(string type_port)
        {
            if (m_ModelHashTable.ContainsKey(type_port))
            {
                CalStandardModel d = (CalStandardModel)m_ModelHashTable[type_port];
                // Returns the model's ComplexModelData flag as it is.
                return (d.ComplexModelData); 
            }
            else
            {
                throw new CalException("StandardModelOut function does not know " + type_port);
            }
        }

        /// <summary>
        /// Retrieve the calculated reflection model of a PNA skrimish standard, SHORT, OPEN, or LOAD
        /// </summary>
        /// <param name="type_port"></param>
        /// <returns></returns>
        public FloatComplexVector GetCalStandardModel(string type_port)
        {
            if (m_ModelHashTable.ContainsKey(type_port))
            {
                // The model is evaluated on the adjusted grid FreqAdj rather than on m_Freq
                // directly.
                return ((CalStandardModel)m_ModelHashTable[type_port]).ModelOut(this.FreqAdj);
            }
            else
            {
                throw new CalException("GetStandardModel function does not know " + type_port);
            }
        }

        /// <summary>
        /// Pass the connector gender orientation of the calibration for on reflection calibration
        /// </summary>
        /// <param name="type_port"></param>
        /// <returns></returns>
        public FloatComplexVector GetCalStandardModelOR(string type_port)
        {
            if (m_ModelHashTable.ContainsKey(type_port))
            {
                // Same lookup as GetCalStandardModel, but it calls the model's ModelOutOR variant
                // on FreqAdj.
                return ((CalStandardModel)m_ModelHashTable[type_port]).ModelOutOR(this.FreqAdj);
            }
            else
            {
                throw new CalException("GetStandardModel function does not know " + type_port);
            }
        }

        /// <summary>
        /// PNA calibration standard model retrieval;   S[1,1] of an one port calibration:  fullOnePort or twoPortEnhancedResponse
        /// </summary>
        /// <param name="type_port"></param>
        /// <returns></returns>
        public FloatComplexVector GetCalStandardModel_S11(string type_port)
        {
            if (m_ModelHashTable.ContainsKey(type_port))
            {
                // Returns the model's S11 output evaluated on FreqAdj.
                return ((CalStandardModel)m_ModelHashTable[type_port]).ModelOut_S11(this.FreqAdj);
            }
            else
            {
                throw new CalException("GetStandardModel function does not know " + type_port);
            }
        }

        /// <summary>
        /// PNA calibration standard model retrieval;   S[1,1] of an one port calibration:  fullOnePort or twoPortEnhancedResponse
        /// </summary>
        /// <param name="type_port"></param>
        /// <returns></returns>
        public FloatComplexVector GetCalStandardModel_S11OR(string type_port)
        {
            if (m_ModelHashTable.ContainsKey(type_port))
            {
                // Combines the S11 output with the OR variant, again on FreqAdj.
                return ((CalStandardModel)m_ModelHashTable[type_port]).ModelOut_S11OR(this.FreqAdj);
            }
            else
            {
                throw new CalException("GetStandardModel function does not know " + type_port);
            }
        }

        /// <summary>
        /// PNA calibration standard phase model retrieval;   GetCalPhaseModel
        /// </summary>
        /// <param name="type_port"></param>
        /// <returns></returns>
        public FloatComplexVector GetCalPhaseModel(string type_port)
        {
            if (m_ModelHashTable.ContainsKey(type_port))
            {
                // Phase output comes back as a float complex vector evaluated on FreqAdj.
                return ((CalStandardModel)m_ModelHashTable[type_port]).PhaseOut(this.FreqAdj);
            }
            else
            {
                throw new CalException("GetCalPhaseModel function does not know " + type_port);
            }
        }

        /// <summary>
        /// PNA calibration standard phase model retrieval;  GetCalBetaModel
        /// </summary>
        /// <param name="type_port"></param>
        /// <returns></returns>
        public DoubleVector GetCalBetaModel(string type_port)
        {
            if (m_ModelHashTable.ContainsKey(type_port))
            {
                // The beta output is real-valued, so this returns a DoubleVector rather than a
                // complex vector.
                return ((CalStandardModel)m_ModelHashTable[type_port]).BetaOut(this.FreqAdj);
            }
            else
            {
                throw new CalException("GetCalPhaseModel function does not know " + type_port);
            }
        } 

        /// <summary>
        /// PNA calibration standard model data exception entry;  characterized standard data
        /// </summary>
        /// <param name="type_port"></param>
        /// <param name="dcv"></param>
        public void SetCalStandardModelData(string type_port, DoubleComplexVector dcv)
        {
            if (m_ModelHashTable.ContainsKey(type_port))
            {
                // flag model data user characterized
                CalStandardModel d = (CalStandardModel)m_ModelHashTable[type_port];
                // The characterized flag is set before the data is stored, so it stays set even if
                // the model's DataIn throws.
                d.CharacterizedData = true;
                // dcv is passed on under "MODEL" with no resampling, unlike the interp variants
                // below.
                d.DataIn("MODEL", dcv);
            }
            else
            {
                throw new CalException("GetStandardModel function does not know " + type_port);
            }
        }

        /// <summary>
        /// PNA calibration standard model data entry;   characterized frequencies do not correspond to characterized frequencies
        /// </summary>
        /// <param name="type_port"></param>
        /// <param name="dcv"></param>
        /// <param name="cfreq"></param>
        public void SetCalStandardModelInterpData(string type_port, DoubleComplexVector dcv, List<double> cfreq)
        {
            // The catch wraps everything, including the unknown-key CalException thrown inside.
            // Every failure therefore surfaces with the same characterization message.
            try
            {
                if (m_ModelHashTable.ContainsKey(type_port))
                {
                    // flag model data user characterized
                    CalStandardModel d = (CalStandardModel)m_ModelHashTable[type_port];
                    d.CharacterizedData = true;
                    // The target vector has NPoints entries, one per stored frequency point.
                    DoubleComplexVector ncc = new DoubleComplexVector(NPoints);
                    // writeStandard receives the input under a "_in" suffix before resampling and
                    // the result under "_interp" after it.
                    writeStandard(type_port + "_in", dcv, cfreq);
                    // interp resamples dcv from the cfreq grid into ncc, which is on the stored
                    // grid.
                    interp(cfreq, dcv, ncc);
                    writeStandard(type_port + "_interp", ncc);
                    // Only the resampled vector reaches the model.
                    d.DataIn("MODEL", ncc);
                }
                else
                {
                    throw new CalException("SetCalStandardModelInterpData function does not know " + type_port);
                }
            }
            catch
            {
                throw new CalException("SetCalStandardModelInterpData function problem with Characterization Data");
            }
        }

         /// <summary>
        /// PNA calibration standard model data exception;  application standard handing
        /// </summary>
        /// <param name="myStandard"></param>
        /// <param name="myPort"></param>
        /// <param name="dcv"></param>
        public void SetCharData(AC_MiddleTierPublic.MTEnum.CalMeasurementType myStandard, AC_MiddleTierPublic.MTEnum.CalPort myPort, 
                    AC_MiddleTierPublic.MTEnum.ResponseEnum myresp, DoubleComplexVector dcv)
        {
            try
            {
                // Builds the model key from standard, response and port. The data is then
                // resampled from the characterization frequencies held in the calibrator
                // parameters.
                string type_port = strStandard(myStandard, myresp, myPort);
                this.SetCalStandardModelInterpData(type_port, dcv) ;
            }
            catch
            {
                throw new CalException("SetCalStandardModelInterpData function problem with Characterization Data");
            }
        }
        /// <summary>
        /// PNA calibration standard model data exception;  application standard handing
        /// </summary>
        /// <param name="myStandard"></param>
        /// <param name="myPort"></param>
        /// <param name="dcv"></param>
        public void SetCharData(AC_MiddleTierPublic.MTEnum.CalMeasurementType myStandard, AC_MiddleTierPublic.MTEnum.CalPort myPort, DoubleComplexVector dcv)
        {
            try
            {
                // The response defaults to S11, which only affects the four-port-style cases in
                // strStandard.
                AC_MiddleTierPublic.MTEnum.ResponseEnum myresp = AC_MiddleTierPublic.MTEnum.ResponseEnum.S11;
                string type_port = strStandard(myStandard, myresp, myPort);
                this.SetCalStandardModelInterpData(type_port, dcv);
            }
            catch
            {
                throw new CalException("SetCalStandardModelInterpData function problem with Characterization Data");
            }
        }
        /// <summary>
        /// PNA calibration standard model data exception;  application standard handing
        /// </summary>
        /// <param name="myStandard"></param>
        /// <param name="myPort"></param>
        /// <param name="dcv"></param>
        /// <param name="freq"></param>
        public void SetCharData(AC_MiddleTierPublic.MTEnum.CalMeasurementType myStandard, AC_MiddleTierPublic.MTEnum.CalPort myPort, 
                     AC_MiddleTierPublic.MTEnum.ResponseEnum myresp, List<FloatComplex> listcv, List<double> freq)
        {
            try
            {
                string type_port = strStandard(myStandard, myresp, myPort);
                // Forwards the list of complex values together with their own frequency list,
                // instead of the calibrator's characterization frequencies.
                this.SetCalStandardModelInterpData(type_port, listcv, freq);
            }
            catch
            {
                throw new CalException("SetCalStandardModelInterpData function problem with Characterization Data");
            }
        }

        /// <summary>
        /// Middle Tier Standard Enumerations to Consume Standard on PNA
        /// </summary>
        /// <param name="myStandard"></param>
        /// <param name="myresp"></param>
        /// <param name="myPort"></param>
        /// <returns></returns>
        private string strStandard(AC_MiddleTierPublic.MTEnum.CalMeasurementType myStandard, AC_MiddleTierPublic.MTEnum.ResponseEnum myresp, AC_MiddleTierPublic.MTEnum.CalPort myPort)
        {
            // Starts empty and stays empty for an unlisted measurement type. It also stays empty
            // in the four-port-style cases when the response is not S11, S12, S21 or S22.
            string type_port = "";
            // Each case picks a prefix for the standard type, then appends a port digit or a
            // response suffix. For example, FullOnePort with Port2 gives "O2", and
            // TwoPortEnhancedResponse with Port4 gives "L4".
            switch (myStandard)
            {
                case (AC_MiddleTierPublic.MTEnum.CalMeasurementType.TwoPortEnhancedResponse):
                    {
                        if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port1)
                        {
                            type_port = "L1";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port2)
                        {
                            type_port = "L2";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port3)
                        {
                            type_port = "L3";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port4)
                        {
                            type_port = "L4";
                        }
                        else
                        {
                            // Any port other than Port1 to Port4 falls back to the port 1 key.
                            type_port = "L1";
                        }
                        break;
                    }
                // This case, selected through a cast constant, follows the same port scheme with
                // the prefix LL.
                case ((AC_MiddleTierPublic.MTEnum.CalMeasurementType)ET41):
                    {
                        if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port1)
                        {
                            type_port = "LL1";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port2)
                        {
                            type_port = "LL2";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port3)
                        {
                            type_port = "LL3";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port4)
                        {
                            type_port = "LL4";
                        }
                        else
                        {
                            type_port = "LL1";
                        }
                        break;
                    }
                // The same port scheme, with the prefix LLL.
                case ((AC_MiddleTierPublic.MTEnum.CalMeasurementType)ET24):
                    {
                        if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port1)
                        {
                            type_port = "LLL1";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port2)
                        {
                            type_port = "LLL2";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port3)
                        {
                            type_port = "LLL3";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port4)
                        {
                            type_port = "LLL4";
                        }
                        else
                        {
                            type_port = "LLL1";
                        }
                        break;
                    }
                // The same port scheme, with the prefix O.
                case (AC_MiddleTierPublic.MTEnum.CalMeasurementType.FullOnePort):
                    {
                        if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port1)
                        {
                            type_port = "O1";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port2)
                        {
                            type_port = "O2";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port3)
                        {
                            type_port = "O3";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port4)
                        {
                            type_port = "O4";
                        }
                        else
                        {
                            type_port = "O1";
                        }
                        break;
                    }
                // The same port scheme, with the prefix S.
                case (AC_MiddleTierPublic.MTEnum.CalMeasurementType.FullTwoPort):
                    {
                        if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port1)
                        {
                            type_port = "S1";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port2)
                        {
                            type_port = "S2";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port3)
                        {
                            type_port = "S3";
                        }
                        else if (myPort == AC_MiddleTierPublic.MTEnum.CalPort.Port4)
                        {
                            type_port = "S4";
                        }
                        else
                        {
                            type_port = "S1";
                        }
                        break;
                    }
                case (AC_MiddleTierPublic.MTEnum.CalMeasurementType.FourPortEnhancedResponse):
                    {
                        // A port equal to ED3 gets numbered suffixes 11, 12, 21 or 22. Any other
                        // port gets xx, xy, yx or yy, so S21 with another port gives "Tyx".
                        if (myPort == (AC_MiddleTierPublic.MTEnum.CalPort)ED3)
                        {
                            if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S11)
                            {
                                type_port = "T11";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S12)
                            {
                                type_port = "T12";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S21)
                            {
                                type_port = "T21";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S22)
                            {
                                type_port = "T22";
                            }
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S11)
                        {
                            type_port = "Txx";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S12)
                        {
                            type_port = "Txy";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S21)
                        {
                            type_port = "Tyx";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S22)
                        {
                            type_port = "Tyy";
                        }

                        break;
                    }
                // The same response-to-suffix scheme, with the prefix TL.
                case ((AC_MiddleTierPublic.MTEnum.CalMeasurementType)ET42):
                    {
                        if (myPort == (AC_MiddleTierPublic.MTEnum.CalPort)ED3)
                        {
                            if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S11)
                            {
                                type_port = "TL11";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S12)
                            {
                                type_port = "TL12";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S21)
                            {
                                type_port = "TL21";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S22)
                            {
                                type_port = "TL22";
                            }
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S11)
                        {
                            type_port = "TLxx";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S12)
                        {
                            type_port = "TLxy";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S21)
                        {
                            type_port = "TLyx";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S22)
                        {
                            type_port = "TLyy";
                        }

                        break;
                    }

                // The same response-to-suffix scheme, with the prefix TLL.
                case ((AC_MiddleTierPublic.MTEnum.CalMeasurementType)ET34):
                    {
                        if (myPort == (AC_MiddleTierPublic.MTEnum.CalPort)ED3)
                        {
                            if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S11)
                            {
                                type_port = "TLL11";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S12)
                            {
                                type_port = "TLL12";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S21)
                            {
                                type_port = "TLL21";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S22)
                            {
                                type_port = "TLL22";
                            }
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S11)
                        {
                            type_port = "TLLxx";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S12)
                        {
                            type_port = "TLLxy";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S21)
                        {
                            type_port = "TLLyx";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S22)
                        {
                            type_port = "TLLyy";
                        }

                        break;
                    }
                // The same response-to-suffix scheme, with the prefix TLLL.
                case ((AC_MiddleTierPublic.MTEnum.CalMeasurementType)ET43):
                    {
                        if (myPort == (AC_MiddleTierPublic.MTEnum.CalPort)ED3)
                        {
                            if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S11)
                            {
                                type_port = "TLLL11";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S12)
                            {
                                type_port = "TLLL12";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S21)
                            {
                                type_port = "TLLL21";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S22)
                            {
                                type_port = "TLLL22";
                            }
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S11)
                        {
                            type_port = "TLLLxx";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S12)
                        {
                            type_port = "TLLLxy";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S21)
                        {
                            type_port = "TLLLyx";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S22)
                        {
                            type_port = "TLLLyy";
                        }

                        break;
                    }
                // The same response-to-suffix scheme, with the prefix ASSUR.
                case ((AC_MiddleTierPublic.MTEnum.CalMeasurementType)EP4L):
                    {
                        if (myPort == (AC_MiddleTierPublic.MTEnum.CalPort)ED3)
                        {
                            if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S11)
                            {
                                type_port = "ASSUR11";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S12)
                            {
                                type_port = "ASSUR12";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S21)
                            {
                                type_port = "ASSUR21";
                            }
                            else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S22)
                            {
                                type_port = "ASSUR22";
                            }
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S11)
                        {
                            type_port = "ASSURxx";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S12)
                        {
                            type_port = "ASSURxy";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S21)
                        {
                            type_port = "ASSURyx";
                        }
                        else if (myresp == AC_MiddleTierPublic.MTEnum.ResponseEnum.S22)
                        {
                            type_port = "ASSURyy";
                        }

                        break;
                    }
                default: break; // no domain in this calibration
            }
            return type_port;
        }

        /// <summary>
        /// PNA calibration standard model data exception entry
        /// </summary>
        /// <param name="type_port"></param>
        /// <param name="dcv"></param>
        public void SetCalStandardModelInterpData(string type_port, DoubleComplexVector dcv)
        {
            // Same resampling as the three-argument overload, but the source grid is the
            // characterization frequency list from the calibrator parameters, so dcv must be given
            // on that grid.
            try
            {
                if (m_ModelHashTable.ContainsKey(type_port))
                {
                    // flag model data user characterized
                    CalStandardModel d = (CalStandardModel)m_ModelHashTable[type_port];
                    // As in the overload above, the flag is set before any resampling, so a failed
                    // interpolation still leaves the model marked as characterized.
                    d.CharacterizedData = true;
                    List<double> cfreq = channelAccessPoint.TrCalibrator.ACParams.Characterization.frequencies;
                    int cn = channelAccessPoint.TrCalibrator.ACParams.Characterization.numpoints;
                    DoubleComplexVector ncc = new DoubleComplexVector(NPoints);
                    writeStandard(type_port + "_in", dcv, cfreq);
                    interp(cfreq, dcv, ncc);
                    writeStandard(type_port + "_interp", ncc);
                    d.DataIn("MODEL", ncc);
                }
                else
                {
                    throw new CalException("SetCalStandardModelInterpData function does not know " + type_port);
                }
            }
            catch
            {
                throw new CalException("SetCalStandardModelInterpData function problem with Characterization Data");
            }
        }
    }
}
