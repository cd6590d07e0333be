using System;
using System.Collections;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing.Calibration;
using CenterSpace.NMath.Core;
using System.Collections.Generic;


namespace Rendalor.Calibration
{
	/// <summary>
	/// This is the base for two-port circuit models. Parameters and results are kept by label in
	/// m_HashTable, and createCircuit fills S11..S22 for NPoints frequencies.
	/// </summary>
	[Serializable]
	public abstract class CalCircuitModel
	{
		//
		// Virtual functions that are supplied by daughter classes;
		//
		//			Set a circuit parameter from labeled parameter name and a value
		public abstract void SetParameter(CircuitParam myParam, double myVal);
		//			Create a circuit when all parameters are supplied
		public abstract void createCircuit();
		//			NOTE WELL: the target for all of these calculated values is the Hashtable class, 
		//				       where any class can put data by label for general use

		//
		// Data in, out...
		//
		// Functions for 2X2 circuit model manipulation
		//
		public const double Light_Speed=2.99792458e8;
		/// <summary>
		/// This is 20·log10(e), the number of dB in one neper.
		/// </summary>
		protected const double log10_e_x20 = 8.6859;


		//			A type is passed too.  S2P, C14, A13, etc.  This will be stored in a class member
		public void setType(CircuitType mycircuitType)
		{
			m_circuitType = mycircuitType;
		}
		//			Retrieve a circuit type
		public CircuitType getType()
		{
			return m_circuitType;
		}
		//			Method to setup the file structure to get S2P data back
		public void SetCircuit(IMTS2PData myS2P)
		{
			m_myS2P = myS2P;
		}
		public void SetCircuit(IS4PData myS4P)
		{
			m_myS4P = myS4P;
		}
		//
		//			Method to support getting circuit info into an S2P file structure
		//
		// Internal method to load m_S2P from S11-S22 data...
		//
		protected void setS2P()
		{
			// Nothing is copied until SetCircuit has supplied a target, and its arrays need at
			// least NPoints entries.
			if (m_myS2P != null)
			{
				for(int i=0; i<m_NumberPoints; i++)
				{
					m_myS2P.S11[i]=m_S11[i];
					m_myS2P.S12[i]=m_S12[i];
					m_myS2P.S21[i]=m_S21[i];
					m_myS2P.S22[i]=m_S22[i];
				}
			}
		}

		//
		//			Access to get and set N points
		//
		public int NPoints
		{
			// The value must not exceed the constructor's nPoints, since the vectors are never
			// resized here.
			set 
			{
				m_NumberPoints=value;
			}
			get 
			{
				return m_NumberPoints;
			}
		}

		//Function to set px traces from x12d data
		public void setPort(IS4PData SA, CalPort myEDEPort)
		{
			// The four-port is reordered so the named pair become ports a and b and the other two
			// become c and d in ascending order; S13D, for example, gives the order 1,3,2,4. Any
			// other CalPort leaves the fields unchanged.
			if (myEDEPort == CalPort.S12D)
			{
				Aaa=SA.S11;
				Aab=SA.S12;
				Aac=SA.S13;
				Aad=SA.S14;
				Aba=SA.S21;
				Abb=SA.S22;
				Abc=SA.S23;
				Abd=SA.S24;
				Aca=SA.S31;
				Acb=SA.S32;
				Acc=SA.S33;
				Acd=SA.S34;
				Ada=SA.S41;
				Adb=SA.S42;
				Adc=SA.S43;
				Add=SA.S44;
			}

			if (myEDEPort == CalPort.S13D)
			{
				Aaa=SA.S11;
				Aab=SA.S13;
				Aac=SA.S12;
				Aad=SA.S14;
				Aba=SA.S31;
				Abb=SA.S33;
				Abc=SA.S32;
				Abd=SA.S34;
				Aca=SA.S21;
				Acb=SA.S23;
				Acc=SA.S22;
				Acd=SA.S24;
				Ada=SA.S41;
				Adb=SA.S43;
				Adc=SA.S42;
				Add=SA.S44;
			}

			if (myEDEPort == CalPort.S14D)
			{
				Aaa=SA.S11;
				Aab=SA.S14;
				Aac=SA.S12;
				Aad=SA.S13;
				Aba=SA.S41;
				Abb=SA.S44;
				Abc=SA.S42;
				Abd=SA.S43;
				Aca=SA.S21;
				Acb=SA.S24;
				Acc=SA.S22;
				Acd=SA.S23;
				Ada=SA.S31;
				Adb=SA.S34;
				Adc=SA.S32;
				Add=SA.S33;
			}


			if (myEDEPort == CalPort.S23D)
			{
				Aaa=SA.S22;
				Aab=SA.S23;
				Aac=SA.S21;
				Aad=SA.S24;
				Aba=SA.S32;
				Abb=SA.S33;
				Abc=SA.S31;
				Abd=SA.S34;
				Aca=SA.S12;
				Acb=SA.S13;
				Acc=SA.S11;
				Acd=SA.S14;
				Ada=SA.S42;
				Adb=SA.S43;
				Adc=SA.S41;
				Add=SA.S44;
			}

			if (myEDEPort == CalPort.S24D)
			{
				Aaa=SA.S22;
				Aab=SA.S24;
				Aac=SA.S21;
				Aad=SA.S23;
				Aba=SA.S42;
				Abb=SA.S44;
				Abc=SA.S41;
				Abd=SA.S43;
				Aca=SA.S12;
				Acb=SA.S14;
				Acc=SA.S11;
				Acd=SA.S13;
				Ada=SA.S32;
				Adb=SA.S34;
				Adc=SA.S31;
				Add=SA.S33;
			}

			if (myEDEPort == CalPort.S34D)
			{
				Aaa=SA.S33;
				Aab=SA.S34;
				Aac=SA.S31;
				Aad=SA.S32;
				Aba=SA.S43;
				Abb=SA.S44;
				Abc=SA.S41;
				Abd=SA.S42;
				Aca=SA.S13;
				Acb=SA.S14;
				Acc=SA.S11;
				Acd=SA.S12;
				Ada=SA.S23;
				Adb=SA.S24;
				Adc=SA.S21;
				Add=SA.S22;
			}
		}


		//
		// Method to load data input, by label (These values should be used, not those set in create)
		//
		public void DataIn(String dataReference, DoubleComplex xdata)
		{

			// Only labels added by the constructor can be replaced; unknown labels throw, so the
			// constructor defines the accepted set. The stored type must match the cast used when
			// the value is read back, or createCircuit throws InvalidCastException.
			if (m_HashTable.ContainsKey(dataReference))
			{
				m_HashTable.Remove(dataReference);
				m_HashTable.Add(dataReference, xdata);
			}
			else
			{
				throw new CalException("DataIn function does not know " + dataReference);
			}
		}
		public void DataIn(String dataReference, DoubleComplexVector dataSet)
		{
			// Error check
			if (m_HashTable.ContainsKey(dataReference))
			{
				// The data is copied into the existing vectors instead of replacing the table
				// entry, so the table keeps referring to m_S11..m_S22. Values are narrowed to
				// single precision, and dataSet needs at least NPoints entries.
				if (dataReference == "S11")
				{
					for (int i=0;i<m_NumberPoints;i++)
					{
						m_S11[i] = new FloatComplex(dataSet[i].Real, dataSet[i].Imag);
					}
				}
				else if (dataReference == "S12")
				{
					for (int i=0;i<m_NumberPoints;i++)
					{
						m_S12[i] = new FloatComplex(dataSet[i].Real, dataSet[i].Imag);
					}				
				}
				if (dataReference == "S21")
				{
					for (int i=0;i<m_NumberPoints;i++)
					{
						m_S21[i] = new FloatComplex(dataSet[i].Real, dataSet[i].Imag);
					}				
				}
				if (dataReference == "S22")
				{
					for (int i=0;i<m_NumberPoints;i++)
					{
						m_S22[i] = new FloatComplex(dataSet[i].Real, dataSet[i].Imag);
					}				
				}
			}
			else
			{
				throw new CalException("DataIn function does not know " + dataReference);
			}
		}
		//		Special cases for fp and fpAdj: fp is used for the circuit calculation and set for the actual frequencies of 
		//												the device under test; fpAdj is the frequencies on the analyzer when the data was
		//												actually taken (used in analysis of, specifically, line data)
		public void DataIn(String dataReference, double[] realData)
		{
			// Remove first if found
			if (m_HashTable.ContainsKey(dataReference))
			{
				m_HashTable.Remove(dataReference);
			}
			// Unlike the other overloads, an unknown label is added rather than rejected. For
			// FREQ, the table entry becomes the caller's array while the values are also copied
			// into m_Freq.
			m_HashTable.Add(dataReference, realData);

			// Special cases for frequency call input
			if (dataReference == "FREQ")
			{
				// Both vectors get the frequencies, so the line model runs unadjusted unless a
				// FREQADJ call follows.
				for (int i=0;i<m_NumberPoints;i++)
				{
					m_Freq[i] = realData[i];
					m_FreqAdj[i] =realData[i];
				}
			}
			// This call must come after any FREQ call, because FREQ overwrites m_FreqAdj with the
			// same values.
			if (dataReference == "FREQADJ")
			{
				for (int i=0;i<m_NumberPoints;i++)
				{
					m_FreqAdj[i] =realData[i];
				}
			}
		}
		public void DataIn(String dataReference, double realData)
		{
			if (m_HashTable.ContainsKey(dataReference))
			{
				m_HashTable.Remove(dataReference);
				m_HashTable.Add(dataReference, realData);
			}
			else
			{
				throw new CalException("DataIn function does not know " + dataReference);
			}
		}
		public void DataIn(String dataReference, LineType linedata)
		{
			if (m_HashTable.ContainsKey(dataReference))
			{
				m_HashTable.Remove(dataReference);
				m_HashTable.Add(dataReference, linedata);				
			}
			else
			{
				throw new CalException("DataIn function does not know " + dataReference);
			}
		}
		public FloatComplexVector DataOut(String dataReference)
		{
			if (m_HashTable.ContainsKey(dataReference))
			{
				// This is valid only for the S-parameter labels; scalar labels fail the cast.
				return (FloatComplexVector)m_HashTable[dataReference];
			}
			else
			{
				throw new CalException("DataOut function does not know " + dataReference);
			}
		}

		public System.Collections.Generic.List<FloatComplex> DataListOut (String dataReference)
		{ 
			if (m_HashTable.ContainsKey(dataReference))
			{
				// This returns a new list, so changing it does not alter the stored vector.
				List<FloatComplex> myLoad = new List<FloatComplex>(((FloatComplexVector)m_HashTable[dataReference]).Length);

				foreach (FloatComplex myFC in (FloatComplexVector)m_HashTable[dataReference])
				{
					myLoad.Add(myFC);
				}
				return myLoad;
			}
			else
			{
				throw new CalException("DataOut function does not know " + dataReference);
			}
		}

		public double DataOutDBL(String dataReference)
		{
			if (m_HashTable.ContainsKey(dataReference))
			{
				return (double)m_HashTable[dataReference];
			}
			else
			{
				throw new CalException("DataOut function does not know " + dataReference);
			}
		}
		// A list of sweep names currently requested...at this time: 
		//											FREQ, 	is the static frequency sweep list
		//											S11,
		//											S12,
		//											S21,
		//											S22

		//
		// Members
		//
		protected int m_NumberPoints;									// Number of actual frequency points
		protected DoubleVector m_Freq;								// The Frequency vector
		protected DoubleVector m_FreqAdj;							// The vector may actually be adjusted, for line models
																	//	where we have to take physical data and determine where
																	//  their fpAdj fits to the desired new fp for the VNA
		protected FloatComplexVector m_S11;							// Data set for S11
		protected FloatComplexVector m_S12;							// Data set for S12
		protected FloatComplexVector m_S21;							// Data set for S21
		protected FloatComplexVector m_S22;							// Data set for S22
		protected System.Collections.Hashtable m_HashTable = new System.Collections.Hashtable();

		//
		// For cases where the Circuit model is part of a larger VNA instrument
		//
		protected CircuitType m_circuitType;							// Is this circuit an S21, S12, S12, or S2P?
		protected IMTS2PData m_myS2P;									// Interface data will be stored here
		protected IS4PData m_myS4P;										// Interface data will be stored here

		//		Four-port traces reordered for the selected port pair by setPort
		protected List<FloatComplex> Aaa;
		protected List<FloatComplex> Aab;
		protected List<FloatComplex> Aac; 
		protected List<FloatComplex> Aad;
		protected List<FloatComplex> Aba;
		protected List<FloatComplex> Abb;
		protected List<FloatComplex> Abc;
		protected List<FloatComplex> Abd;
		protected List<FloatComplex> Aca;
		protected List<FloatComplex> Acb;
		protected List<FloatComplex> Acc;
		protected List<FloatComplex> Acd;
		protected List<FloatComplex> Ada;
		protected List<FloatComplex> Adb;
		protected List<FloatComplex> Adc;
		protected List<FloatComplex> Add;


		//
		//Constructor
		public CalCircuitModel()
		{
		}
	}


	/// <summary>
	/// This models a lossy transmission line. LINELOSS is in dB per length unit, and the length
	/// unit is the metre when frequencies are in Hz.
	/// </summary>
	[Serializable]
	class T_Line_Model : CalCircuitModel
	{
		//
		// One circuit model:  a transmission line with finite loss
		//
		public T_Line_Model(int nPoints)
		{
			m_HashTable.Clear();
			m_NumberPoints = nPoints;
			m_Freq = new DoubleVector(nPoints);
			m_FreqAdj = new DoubleVector(nPoints);
			m_S11 = new FloatComplexVector(nPoints);
			m_S12 = new FloatComplexVector(nPoints);
			m_S21 = new FloatComplexVector(nPoints);
			m_S22 = new FloatComplexVector(nPoints);
			m_HashTable.Add("FREQ",m_Freq);					// These will be set with correct lengths
			m_HashTable.Add("S11",m_S11);																	
			m_HashTable.Add("S12",m_S12);
			m_HashTable.Add("S21",m_S21);
			m_HashTable.Add("S22",m_S22);
			m_HashTable.Add("REFIMP", 50.0);				// Parameter list for transmission line model
			m_HashTable.Add("LINEIMPED", 50.0);
			m_HashTable.Add("LINELOSS", 0.0);
			m_HashTable.Add("ATFREQ", 0.0);
			m_HashTable.Add("LENGTH", 0.0);
			m_HashTable.Add("DIEL", 1.0);
		}


		/// <summary>
		/// Parameters not listed here are ignored without error.
		/// </summary>
		public override void SetParameter(CircuitParam myParam, double myVal)
		{
			// Set a class member, looking for a label name
			switch (myParam)
			{
				case CircuitParam.LENGTH:
					m_HashTable["LENGTH"] = myVal;
					break;
				case CircuitParam.LINE_EL:
					m_HashTable["LINEIMPED"] = myVal;
					break;
				case CircuitParam.REF:
					m_HashTable["REFIMP"] = myVal;
					break;
				case CircuitParam.LINE_LOSS:
					m_HashTable["LINELOSS"] = myVal;
					break;
				case CircuitParam.ATFREQ:
					m_HashTable["ATFREQ"] = myVal;
					break;
				case CircuitParam.DIEL:
					m_HashTable["DIEL"] = myVal;
					break;
			}
		}

		// Create the device
		public override void createCircuit()
		{
			// Temps for N2 Math
			DoubleVector B=new DoubleVector(NPoints);
			DoubleVector theta=new DoubleVector(NPoints);
			DoubleVector atten_length=new DoubleVector(NPoints);
			DoubleVector temp1=new DoubleVector(NPoints);
			
			double LENGTH=(double)m_HashTable["LENGTH"];
			double LINELOSS = (double)m_HashTable["LINELOSS"];
			double ATFREQ = (double)m_HashTable["ATFREQ"];
			double REFIMP = (double)m_HashTable["REFIMP"];
			double LINEIMPED = (double)m_HashTable["LINEIMPED"];
			double DIEL = (double)m_HashTable["DIEL"];      // dielectric constant
			// The later math needs sqrt(DIEL), the factor by which the wave is slowed.
			DIEL = Math.Sqrt( DIEL);                        //  convert to square root for later calc

			// This uses the adjusted frequencies, not m_Freq. The phase is
			// 2πf·sqrt(DIEL)/c·LENGTH; with f in Hz and LENGTH in metres, 1 GHz, DIEL 1 and 0.1 m
			// give about 2.096 rad.
			B      = 2.0*Math.PI*m_FreqAdj;                         //CalculateBeta
			temp1  = (B*DIEL)/Light_Speed;
			theta  = temp1*LENGTH;
			// An ATFREQ below 10 kHz, including its default of 0, makes the loss flat. Otherwise
			// LINELOSS is the loss at ATFREQ and scales with sqrt(f/ATFREQ), so 1 dB at 1 GHz
			// becomes 2 dB at 4 GHz.
			if(ATFREQ<10000)
			{
				atten_length = new DoubleVector(NPoints, LINELOSS);  // Frequency independent line loss
			}
			else
			{
				atten_length  = LINELOSS *( (CenterSpace.NMath.Core.NMathFunctions.Sqrt(m_FreqAdj/(ATFREQ))) ); // frequency dependent loss
			}
			   
			   
			for (int i=0; i<NPoints; i++)
			{
				// The real part is the total loss converted from dB to nepers by dividing by
				// 20·log10(e), and the imaginary part is the total phase. For example, 1 dB per
				// metre over 0.5 m gives 0.5/8.6859 ≈ 0.0576 Np.
				DoubleComplex gamma = new DoubleComplex(atten_length[i]*LENGTH/log10_e_x20,theta[i]);
				// These are the S-parameters of a line of impedance LINEIMPED between ports of
				// impedance REFIMP. When the two impedances are equal, the denominator term is
				// zero, so S11 and S22 are 0 and S21 reduces to exp(-gamma). With LENGTH 0, cosh
				// is 1 and sinh is 0, so S21 is exactly 1.
				double denominator = (LINEIMPED*LINEIMPED - REFIMP*REFIMP);
				double numerator1 = (LINEIMPED*LINEIMPED + REFIMP*REFIMP);
				double numerator2 = (2 * LINEIMPED * REFIMP);
				DoubleComplex denominator3=numerator2 * CenterSpace.NMath.Core.NMathFunctions.Cosh(gamma) + 
					numerator1 * CenterSpace.NMath.Core.NMathFunctions.Sinh(gamma);
				DoubleComplex temp4=numerator2/denominator3;
				m_S21[i]=new FloatComplex(temp4.Real, temp4.Imag);
				m_S12[i]=new FloatComplex(temp4.Real, temp4.Imag);
				temp4 = (denominator * CenterSpace.NMath.Core.NMathFunctions.Sinh(gamma))/denominator3;
				m_S11[i]=new FloatComplex(temp4.Real, temp4.Imag);
				m_S22[i]=new FloatComplex(temp4.Real, temp4.Imag);
			}	
			// This pushes the results into the attached S2P structure, if there is one.
			setS2P();
		}
	}

	/// <summary>
	/// These are lumped models; the circuit type given at construction selects the topology used in
	/// createCircuit.
	/// </summary>
	[Serializable]
	class RLC_Model : CalCircuitModel
	{
		//
		// Lumped circuit models: series and parallel R, L, C combinations, and single
		//																			series or shunt L or C elements
		//


		public RLC_Model(int nPoints, CircuitType myType)
		{
			m_circuitType = myType;
			m_HashTable.Clear();
			m_NumberPoints = nPoints;
			m_Freq = new DoubleVector(nPoints);
			m_FreqAdj = new DoubleVector(nPoints);
			m_S11 = new FloatComplexVector(nPoints);
			m_S12 = new FloatComplexVector(nPoints);
			m_S21 = new FloatComplexVector(nPoints);
			m_S22 = new FloatComplexVector(nPoints);
			m_HashTable.Add("FREQ",m_Freq);
			m_HashTable.Add("S11",m_S11);
			m_HashTable.Add("S12",m_S12);
			m_HashTable.Add("S21",m_S21);
			m_HashTable.Add("S22",m_S22);
			m_HashTable.Add("REFIMP", 50.0);				// Parameter list for RLC model
			m_HashTable.Add("RESISTANCE", 0.0);
			m_HashTable.Add("INDUCTANCE1", 50.0);
			m_HashTable.Add("CAPACITANCE1", 50.0);
		}

		/// <summary>
		/// REF is not handled here, so REFIMP can be changed only through DataIn.
		/// </summary>
		public override void SetParameter(CircuitParam myParam, double myVal)
		{
			// Set a class member, looking for a label name
			switch (myParam)
			{
				case CircuitParam.CAPACITANCE1:
					m_HashTable["CAPACITANCE1"] = myVal;
					break;
				case CircuitParam.INDUCTANCE1:
                    m_HashTable["INDUCTANCE1"] = myVal;
                    break;
				case CircuitParam.RESISTANCE:
                    m_HashTable["RESISTANCE"] = myVal;
                    break;
			}
		}

		// Create the device
		public override void createCircuit()
		{
			bool ZDelta=false;
			
			DoubleComplex Za=0;
			DoubleComplex Zb=0;
			DoubleComplex Zc=0;

			double Z0=(double)m_HashTable["REFIMP"];
			double R=(double)m_HashTable["RESISTANCE"];
			double Lc=(double)m_HashTable["INDUCTANCE1"];
			double Cc= (double)m_HashTable["CAPACITANCE1"];

			for (int i=0; i<NPoints; i++)
			{

				// Save all parameters for the circuit model

				switch(m_circuitType)
				{
					case CircuitType.SHORT:
						Za=R;
						Zb=0;
						// MaxValue makes 1/Zc nearly zero, so the shunt branch drops out and only
						// series R remains. With R = 50 and Z0 = 50, this gives S11 = 1/3 and S21
						// = 2/3.
						Zc=double.MaxValue;
						ZDelta=false;
						break;
					case CircuitType.OPEN:
						Za=0;
						Zb=0;
						Zc=R;
						ZDelta=false;
						break;
					case CircuitType.SERIESRC:
						Za=new DoubleComplex(0.0, 2.0*Math.PI*m_Freq[i]*Lc);
						Zb=0;
						Zc=new DoubleComplex(0.0, 2.0*Math.PI*m_Freq[i]*Cc);
						Zc=1.0/Zc;
						ZDelta=false;
						break;
					case CircuitType.PARALLELRC:
						Za=new DoubleComplex(0.0, 2.0*Math.PI*m_Freq[i]*Cc);
						Za=1.0/Za;
						Zb=0;
						Zc=new DoubleComplex(0.0, 2.0*Math.PI*m_Freq[i]*Lc);
						ZDelta=false;
						break;
					case CircuitType.SERIESRL:
						Za=0;
						Zb=new DoubleComplex(0.0, 2.0*Math.PI*m_Freq[i]*Lc);
						Zc=new DoubleComplex(0.0, 2.0*Math.PI*m_Freq[i]*Cc);
						Zc=1.0/Zc;
						ZDelta=false;
						break;
					case CircuitType.PARALLELRL:
						Za=0;
						Zb=new DoubleComplex(0.0, 2.0*Math.PI*m_Freq[i]*Cc);
						Zb=1.0/Zb;
						Zc=new DoubleComplex(0.0, 2.0*Math.PI*m_Freq[i]*Lc);
						ZDelta=false;
						break;
					case CircuitType.SERIESLC:
						Za=new DoubleComplex(0.0, 2.0*Math.PI*m_Freq[i]*Cc);
						Za=1.0/Za;
						ZDelta=true;
						break;
					case CircuitType.DELTAGAC:
						Za=new DoubleComplex(0.0, 2.0*Math.PI*m_Freq[i]*Lc);
						ZDelta=true;
						break;
					case CircuitType.DELTAGRL:
						Za=new DoubleComplex(0.0, 2.0*Math.PI*m_Freq[i]*Lc);
						ZDelta=true;
						break;
					case CircuitType.DELTAGCR:
						Za=new DoubleComplex(0.0, 2.0*Math.PI*m_Freq[i]*Cc);
						Za=1.0/Za;
						ZDelta=true;
						break;
				}
			
					if (ZDelta)
					{
						// Only these two types take the series formulas; SERIESLC and DELTAGRL
						// fall to the shunt formulas.
						if (m_circuitType == CircuitType.DELTAGAC || m_circuitType == CircuitType.DELTAGCR)
						{
							// Single series element
							DoubleComplex cell1=Za/(2.0*Z0+Za);
							m_S11[i]=new FloatComplex(cell1.Real, cell1.Imag);
							m_S22[i]=new FloatComplex(cell1.Real, cell1.Imag);
							cell1=2.0*Z0/(2.0*Z0+Za);
							m_S12[i]=new FloatComplex(cell1.Real, cell1.Imag);
							m_S21[i]=new FloatComplex(cell1.Real, cell1.Imag);
						}
						else
						{
							// Single shunt element
							DoubleComplex cell1=-Z0/(2.0*Za+Z0);
							m_S11[i]=new FloatComplex(cell1.Real, cell1.Imag);
							m_S22[i]=new FloatComplex(cell1.Real, cell1.Imag);
							cell1=2.0*Za/(2.0*Za+Z0);
							m_S12[i]=new FloatComplex(cell1.Real, cell1.Imag);
							m_S21[i]=new FloatComplex(cell1.Real, cell1.Imag);
						}
					}
					else
					{
						// These are the ABCD parameters of a T network with series Za, series Zb
						// and shunt Zc, converted to S-parameters for reference Z0. Zc must be
						// nonzero. With Za = Zb = 0 and a huge Zc, A = D = 1 and B = C ≈ 0, so S11
						// = 0 and S21 = 1, which is a thru.
						DoubleComplex cell22=1.0+Za/Zc;
						DoubleComplex cell22b=Za+Zb+Za*Zb/Zc;
						DoubleComplex zppp=1.0/Zc;
						DoubleComplex cell23=1.0+Zb/Zc;
						DoubleComplex cell11=cell22+cell22b/Z0+zppp*Z0+cell23;
						DoubleComplex cell1=(cell22+cell22b/Z0-zppp*Z0-cell23)/cell11;
						m_S11[i]=new FloatComplex(cell1.Real, cell1.Imag);
						cell1=2.0*(cell22*cell23-cell22b*zppp)/cell11;
						m_S12[i]=new FloatComplex(cell1.Real, cell1.Imag);
						cell1=2.0/cell11;
						m_S21[i]=new FloatComplex(cell1.Real, cell1.Imag);
						cell1=(-cell22+cell22b/Z0-zppp*Z0+cell23)/cell11;
						m_S22[i]=new FloatComplex(cell1.Real, cell1.Imag);
					}
			}
			setS2P();
		}
	}
}
