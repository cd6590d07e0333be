using System;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic.PostProcessing.Calibration;
using AC_MiddleTierPublic;




namespace Rendalor.Calibration
{ 
	/// <summary>
	/// Abstract class of all RF application types
	/// </summary>
	[Serializable()]
	public abstract class RFApplication
	{ 

		/// <summary>
		/// Exact SI value in m/s. Lengths used with it are in metres and frequencies in Hz.
		/// </summary>
		public const double Light_Speed = 299792458.0;  //unit: m/s
        /// <summary>
        /// 20·log10(e) ≈ 8.6859 dB per neper. Dividing a dB loss by it gives nepers, e.g. 1 dB →
        /// 0.1151 Np.
        /// </summary>
        protected const double log10_e_x20 = 8.6859;


		/// <summary>
		/// No. of points
		/// </summary>
		protected int m_NumberPoints =0;
		/// <summary>
		/// Frequency points
		/// </summary>
		protected DoubleVector m_Freq;
		/// <summary>
		/// Frequency points adjusted for application calculatons
		/// </summary>
		protected DoubleVector m_FreqAdj;
		/// <summary>
		/// Way in
		/// </summary>
		protected FloatComplexVector m_S11;
		/// <summary>
		/// Way in
		/// </summary>
		protected FloatComplexVector m_S12;
		/// <summary>
		/// Way in
		/// </summary>
		protected FloatComplexVector m_S21;
		/// <summary>
		/// Way in
		/// </summary>
		protected FloatComplexVector m_S22;

		/// <summary>
		/// S2P reference
		/// </summary>
		protected IMTS2PData m_myS2P;

		/// <summary>
		/// Hashtable with information
		/// </summary>
		protected System.Collections.Hashtable m_HashTable = new System.Collections.Hashtable();

        /// <summary>
        /// Constructor
        /// </summary>
        public RFApplication()
        {
        }


        /// <summary>
        /// Map Output to S2P
        /// </summary>
        /// <param name="myS2P">Reference to S2P - Object</param>
        protected void SetOutput(IMTS2PData myS2P)
        {
            m_myS2P = myS2P;
        }

        /// <summary>
        /// Writes Data to S2P
        /// </summary>
        protected void setS2P()
        {
            // A null target is skipped without error. The S2P arrays and all four m_S vectors must
            // hold at least m_NumberPoints entries.
            if (m_myS2P != null)
            {
                for (int ik = 0; ik < m_NumberPoints; ik++)
                {
                    m_myS2P.S11[ik] = m_S11[ik];
                    m_myS2P.S12[ik] = m_S12[ik];
                    m_myS2P.S21[ik] = m_S21[ik];
                    m_myS2P.S22[ik] = m_S22[ik];
                }

            }
        }

		/// <summary>
		/// Sets an application parameter of a device to an S2P data set
		/// </summary>
		/// <param name="myParam">Application parameter</param>
		/// <param name="myDev">Device</param>
		/// <param name="myS2P">S2P data set</param>
		public abstract void SetParameter(MTEnum.ApplicationParam myParam, MTEnum.AppDevice myDev, IMTS2PData myS2P);

		/// <summary>
		/// Sets an application parameter of a device to a value
		/// </summary>
		/// <param name="myParam">Application parameter</param>
		/// <param name="myDev">Device</param>
		/// <param name="param">Value</param>
		public abstract void SetParameter(MTEnum.ApplicationParam myParam, MTEnum.AppDevice myDev, double param);

		/// <summary>
		/// Sets an application parameter to a direction
		/// </summary>
		/// <param name="myParam">Application parameter</param>
		/// <param name="myDir">Direction</param>
		public abstract void SetParameter(MTEnum.ApplicationParam myParam, MTEnum.ApplicationDirection myDir);

		/// <summary>
		/// Abstract function setting all algorithms and formulas to model the behavior of the calibrated RF element
		/// </summary>
		public abstract void DoIt();


		/// <summary>
		/// Number of points of the modeled RF element
		/// </summary>
		public int NPoints
		{
			get {return m_NumberPoints;}
			// Setting this does not reallocate m_Freq, m_FreqAdj or the model vectors, so a larger
			// value makes the index loops run past them.
			set {m_NumberPoints = value;}
		}


		/// <summary>
		/// Data in - Double complex data
		/// </summary>
		/// <param name="dataReference">Hashtable reference</param>
		/// <param name="xdata">Value</param>
		public void DataIn(string dataReference, DoubleComplex xdata)
		{
			// Only keys that already exist can be replaced, so the constructor's Add calls fix the
			// accepted names. Remove followed by Add has the same effect as assigning through the
			// indexer.
			if (m_HashTable.ContainsKey(dataReference))
			{
				m_HashTable.Remove(dataReference);
				m_HashTable.Add(dataReference,xdata);	
			}
			else
			{
				throw new CalException("DataIn function does not know " + dataReference);
			}
		}

		/// <summary>
		/// Data in - Double complex vector
		/// </summary>
		/// <param name="dataReference">Hashtable reference</param>
		/// <param name="dataSet">Vector</param>
		public void DataIn(string dataReference, DoubleComplexVector dataSet)
		{
			if (m_HashTable.ContainsKey(dataReference))
			{
				// The key must exist, but its hashtable entry is left unchanged. The data go into
				// the m_S vectors, narrowed from double to float. Keys that exist but are not one
				// of the four S-parameters are accepted and ignored.
				if (dataReference=="S11")
				{
					for (int ik=0;ik<m_NumberPoints;ik++)
					{
						// dataSet and m_S11 (likewise the other three) need at least
						// m_NumberPoints elements.
						m_S11[ik] = new FloatComplex(dataSet[ik].Real, dataSet[ik].Imag);
					}
				}
				else if (dataReference=="S12")
				{
					for (int ik=0;ik<m_NumberPoints;ik++)
					{
						m_S12[ik] = new FloatComplex(dataSet[ik].Real, dataSet[ik].Imag);
					}
				}
				else if (dataReference=="S21")
				{
					for (int ik=0;ik<m_NumberPoints;ik++)
					{
						m_S21[ik] = new FloatComplex(dataSet[ik].Real, dataSet[ik].Imag);
					}
				}
				else if (dataReference=="S22")
				{
					for (int ik=0;ik<m_NumberPoints;ik++)
					{
						m_S22[ik] = new FloatComplex(dataSet[ik].Real, dataSet[ik].Imag);
					}
				}

			}
			else
			{
				throw new CalException("DataIn function does not know " + dataReference);
			}
		}
		/// <summary>
		/// Data in - Double vector
		/// </summary>
		/// <param name="dataReference">Hashtable reference</param>
		/// <param name="realData">Vector</param>
		public void DataIn(string dataReference, double[] realData)
		{
			// Unlike the other overloads, this one has no unknown-key check, so any name is added.
			// After FREQ, the entry holds this array, not the m_Freq vector.
			if (m_HashTable.ContainsKey(dataReference))
				m_HashTable.Remove(dataReference);
			m_HashTable.Add(dataReference,realData);
			// Copy Frequency data
			if (dataReference=="FREQ")
			{
				// FREQ also overwrites m_FreqAdj, so FREQADJ only takes effect when it is sent
				// after FREQ.
				for (int ik=0;ik<m_NumberPoints;ik++)
				{
					m_Freq[ik]=realData[ik];
					m_FreqAdj[ik]=realData[ik];
				}
			}
			// Copy modified Frequency Data
			if (dataReference=="FREQADJ")
			{
				// realData must have at least m_NumberPoints elements.
				for (int ik=0;ik<m_NumberPoints;ik++)
				{
					m_FreqAdj[ik]=realData[ik];
				}
			}
		}
		/// <summary>
		/// Data in - Double value
		/// </summary>
		/// <param name="dataReference">Hashtable reference</param>
		/// <param name="realData">Value</param>
		public void DataIn(string dataReference, double realData)
		{
			if (m_HashTable.ContainsKey(dataReference))
			{
				m_HashTable.Remove(dataReference);
				m_HashTable.Add(dataReference,realData);	
			}
			else
			{
				throw new CalException("DataIn function does not know " + dataReference);
			}
		}
		/// <summary>
		/// Data in - LineType
		/// </summary>
		/// <param name="dataReference">Hashtable reference</param>
		public void DataIn(string dataReference, MTEnum.LineType linedata)
		{
			if (m_HashTable.ContainsKey(dataReference))
			{
				m_HashTable.Remove(dataReference);
				m_HashTable.Add(dataReference,linedata);	
			}
			else
			{
				throw new CalException("DataIn function does not know " + dataReference);
			}
		}


		/// <summary>
		/// Data out - FloatComplex Vector
		/// </summary>
		/// <param name="dataReference">Hashtable</param>
		/// <returns>Vector</returns>
		public FloatComplexVector DataOut(string dataReference)
		{
			if (m_HashTable.ContainsKey(dataReference))
			{
				// The cast throws InvalidCastException for entries of other types, such as the
				// boxed doubles or an array stored under FREQ.
				return (CenterSpace.NMath.Core.FloatComplexVector)m_HashTable[dataReference];
			}
			else
			{
				throw new CalException("DataOut function does not know " + dataReference);
			}
		}

        /// <summary>
        /// Data out - FloatComplex List
        /// </summary>
        /// <param name="dataReference">Hashtable</param>
        /// <returns>List</returns>
        public System.Collections.Generic.List<FloatComplex> DataListOut(string dataReference)
        {
            if (m_HashTable.ContainsKey(dataReference))
            {
                // The list is a copy, so later changes to the stored vector do not reach it.
                FloatComplexVector dv = (CenterSpace.NMath.Core.FloatComplexVector)m_HashTable[dataReference];
                System.Collections.Generic.List<FloatComplex> ll = new System.Collections.Generic.List<FloatComplex>(dv.Length);
                foreach (FloatComplex fc in dv)
                {
                    ll.Add(fc);
                }
                return ll;
            }
            else
            {
                throw new CalException("DataOut function does not know " + dataReference);
            }
        }

		/// <summary>
		/// Data out - Double
		/// </summary>
		/// <param name="dataReference">Hashtable</param>
		/// <returns>Double</returns>
		public double DataOutDBL(string dataReference)
		{
			if (m_HashTable.ContainsKey(dataReference))
			{
				// Unboxing needs an exactly boxed double. A boxed int, or an array under this key,
				// throws InvalidCastException.
				return (double)m_HashTable[dataReference];
			}
			else
			{
				throw new CalException("DataOut function does not know " + dataReference);
			}
		}

	}
}
// End namespace Rendalor.Calibration
