/*
 * Computes transmission and reflection of a lossy line of impedance LINEIMPED placed between ports
 * of impedance REFIMP, at each adjusted frequency, from parameters held in the shared hash table.
 * Every output builds the same propagation term, with a real part from LINELOSS and an imaginary
 * part of 2·π·f·LENGTH/Light_Speed, and feeds it into hyperbolic line equations. ModelOut and
 * ModelOut_S11 return stored characterized data when it is flagged, while the OR variants always
 * compute from the parameters.
 */
using CenterSpace.NMath.Core;
using System;
using Rendalor.Calibration;

namespace Rendalor.Calibration
{
	[Serializable]
	internal class ThruModel : CalStandardModel
	{
		//**********************************************************************
		public ThruModel(int nPoints)
		{
			m_HashTable.Clear();
			m_HashTable.Add("FREQ", m_Freq);
			m_HashTable.Add("REFIMP", 50.0);
			m_HashTable.Add("MODEL", m_ModelData);
			//This value will be replaced when the user defines a UserDefinedThru
			m_HashTable.Add("LINEIMPED", 50.0); //For all others it is always 50
			m_HashTable.Add("LINELOSS", 0.0);
			m_HashTable.Add("ATFREQ", 0.0);
			m_HashTable.Add("LENGTH", 0.0);
			// To support the Coax 2.4 V connector when it started to fail
			m_HashTable.Add("CoaxTwoPointFourV", 0.0);

			m_NumberPoints = nPoints;

			m_Freq = new DoubleVector(nPoints);
			m_FreqAdj = new DoubleVector(nPoints);

			m_ModelData = new FloatComplexVector(nPoints);
			// The entries added above hold the field values from before allocation; storing them
			// again here makes FREQ and MODEL refer to the vectors just created.
			m_HashTable["FREQ"] = m_Freq;
			m_HashTable["MODEL"] = m_ModelData;
		}

		
		//**********************************************************************
		public override FloatComplexVector ModelOut()
		{
			if (CharacterizedData) return m_ModelData;
			DoubleVector Fvec = new DoubleVector(NPoints);
			DoubleVector Wvec = new DoubleVector(NPoints);
			DoubleVector skindep = new DoubleVector(NPoints);
			DoubleVector ptod = new DoubleVector(NPoints);

			// Each parameter is unboxed as a double, so any entry replaced later must also be a
			// double or the cast throws.
			double length = (double) m_HashTable["LENGTH"];
			double loss = (double) m_HashTable["LINELOSS"];
			double atfrq = (double) m_HashTable["ATFREQ"];
			double refimp = (double) m_HashTable["REFIMP"];
			double zo = (double) m_HashTable["LINEIMPED"];

			Fvec = 2 * Math.PI * m_FreqAdj;
			Wvec = Fvec/Light_Speed;
			ptod = Wvec * length;

			FloatComplexVector y = new FloatComplexVector(NPoints);

			// Below an ATFREQ of 10000 the loss is flat, equal to LINELOSS at every point; at or
			// above it the loss grows as sqrt(f/ATFREQ), e.g. LINELOSS 0.5 at ATFREQ 1e9 becomes
			// 1.0 at 4e9. This threshold differs from the zero test in LineModel.
			if (atfrq < 10000) 
			{
				skindep = new DoubleVector(NPoints, loss);
			} 
			else 
			{
				// length loss model uses sqrt...
				skindep = loss * NMathFunctions.Sqrt(m_FreqAdj/atfrq);

			}

			for (int i=0; i<NPoints; i++)
			{
				DoubleComplex i1;
				i1 = new DoubleComplex( (skindep[i])*length/log10_e_x20, ptod[i] );

				double ImpZ = zo*zo + refimp*refimp;
				double Z1Z2 = 2.0*zo*refimp;

				// With zo equal to refimp, both coefficients are 2·zo² (5000 for 50 ohms), so S21
				// reduces to 1/(cosh+sinh) = exp(−term): a matched line with only loss and delay.
				i1 = Z1Z2*NMathFunctions.Cosh(i1) + ImpZ*NMathFunctions.Sinh(i1);
				DoubleComplex Conv2S21 = Z1Z2/i1;

				y[i] = new FloatComplex(Conv2S21.Real, Conv2S21.Imag);
			}

			return y;
		}
		//**********************************************************************
		public override FloatComplexVector ModelOutOR()
		{
			// Same computation as ModelOut but without the characterized-data check, so it always
			// returns the parameter-based S21.
			DoubleVector Fvec = new DoubleVector(NPoints);
			DoubleVector Wvec = new DoubleVector(NPoints);
			DoubleVector skindep = new DoubleVector(NPoints);
			DoubleVector ptod = new DoubleVector(NPoints);

			double length = (double) m_HashTable["LENGTH"];
			double loss = (double) m_HashTable["LINELOSS"];
			double atfrq = (double) m_HashTable["ATFREQ"];
			double refimp = (double) m_HashTable["REFIMP"];
			double zo = (double) m_HashTable["LINEIMPED"];

			Fvec = 2 * Math.PI * m_FreqAdj;
			Wvec = Fvec/Light_Speed;
			ptod = Wvec * length;

			FloatComplexVector y = new FloatComplexVector(NPoints);

			if (atfrq < 10000) 
			{
				skindep = new DoubleVector(NPoints, loss);
			} 
			else 
			{
				// length loss model uses sqrt...
				skindep = loss * NMathFunctions.Sqrt(m_FreqAdj/atfrq);

			}

			for (int i=0; i<NPoints; i++)
			{
				DoubleComplex i1;
				i1 = new DoubleComplex( (skindep[i])*length/log10_e_x20, ptod[i] );

				double ImpZ = zo*zo + refimp*refimp;
				double Z1Z2 = 2.0*zo*refimp;

				i1 = Z1Z2*NMathFunctions.Cosh(i1) + ImpZ*NMathFunctions.Sinh(i1);
				DoubleComplex Conv2S21 = Z1Z2/i1;

				y[i] = new FloatComplex(Conv2S21.Real, Conv2S21.Imag);
			}

			return y;
		}


		//**********************************************************************
		public override FloatComplexVector ModelOut_S11()
		{
			// Characterized data returns the single stored MODEL vector, the same one that
			// ModelOut returns.
			if (CharacterizedData) return m_ModelData;

			DoubleVector Fvec = new DoubleVector(NPoints);
			DoubleVector Wvec = new DoubleVector(NPoints);
			DoubleVector skindep = new DoubleVector(NPoints);
			DoubleVector ptod = new DoubleVector(NPoints);

			double length = (double) m_HashTable["LENGTH"];
			double loss = (double) m_HashTable["LINELOSS"];
			double atfrq = (double) m_HashTable["ATFREQ"];
			double refimp = (double) m_HashTable["REFIMP"];
			double zo = (double) m_HashTable["LINEIMPED"];

			Fvec = 2 * Math.PI * m_FreqAdj;
			Wvec = Fvec/Light_Speed;
			ptod = Wvec * length;

			FloatComplexVector y = new FloatComplexVector(NPoints);

			if (atfrq < 10000) 
			{
				skindep = new DoubleVector(NPoints, loss);
			} 
			else 
			{
				// length loss model uses sqrt...
				skindep = loss * NMathFunctions.Sqrt(m_FreqAdj/atfrq);
			}

			for (int i=0; i<NPoints; i++)
			{
				DoubleComplex i1;
				i1 = new DoubleComplex( (skindep[i])*length/log10_e_x20, ptod[i] );

				// The numerator uses zo² − refimp², so a line matched to the reference impedance
				// reflects nothing: 50 and 50 give ImpZ 0 and S11 0 at every frequency, whatever
				// the loss.
				double ImpZ = zo*zo - refimp*refimp;

				double ImpMat = zo*zo + refimp*refimp;
				double Z1Z2 = 2.0*zo*refimp;

				// This denominator is the same one used for S21 in ModelOut, so both outputs share
				// it.
				DoubleComplex denom = Z1Z2*NMathFunctions.Cosh(i1) + ImpMat*NMathFunctions.Sinh(i1);
				DoubleComplex TransmitRho = ImpZ*NMathFunctions.Sinh(i1)/denom;

				y[i] = new FloatComplex(TransmitRho.Real, TransmitRho.Imag);

			}
			return y;
		}
		//**********************************************************************
		public override FloatComplexVector ModelOut_S11OR()
		{
			// Same S11 computation as ModelOut_S11 but without the characterized-data check.
			DoubleVector Fvec = new DoubleVector(NPoints);
			DoubleVector Wvec = new DoubleVector(NPoints);
			DoubleVector skindep = new DoubleVector(NPoints);
			DoubleVector ptod = new DoubleVector(NPoints);

			double length = (double) m_HashTable["LENGTH"];
			double loss = (double) m_HashTable["LINELOSS"];
			double atfrq = (double) m_HashTable["ATFREQ"];
			double refimp = (double) m_HashTable["REFIMP"];
			double zo = (double) m_HashTable["LINEIMPED"];

			Fvec = 2 * Math.PI * m_FreqAdj;
			Wvec = Fvec/Light_Speed;
			ptod = Wvec * length;

			FloatComplexVector y = new FloatComplexVector(NPoints);

			if (atfrq < 10000) 
			{
				skindep = new DoubleVector(NPoints, loss);
			} 
			else 
			{
				// length loss model uses sqrt...
				skindep = loss * NMathFunctions.Sqrt(m_FreqAdj/atfrq);
			}

			for (int i=0; i<NPoints; i++)
			{
				DoubleComplex i1;
				i1 = new DoubleComplex( (skindep[i])*length/log10_e_x20, ptod[i] );

				double ImpZ = zo*zo - refimp*refimp;

				double ImpMat = zo*zo + refimp*refimp;
				double Z1Z2 = 2.0*zo*refimp;

				DoubleComplex denom = Z1Z2*NMathFunctions.Cosh(i1) + ImpMat*NMathFunctions.Sinh(i1);
				DoubleComplex TransmitRho = ImpZ*NMathFunctions.Sinh(i1)/denom;

				y[i] = new FloatComplex(TransmitRho.Real, TransmitRho.Imag);

			}
			return y;
		}
		//**********************************************************************
		public override FloatComplexVector PhaseOut()
		{
			// Returns the stored model vector itself; no phase term is computed.
			return m_ModelData;
		}
	}
}
