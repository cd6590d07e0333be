/*
 * Computes a per-frequency complex propagation term for a transmission line from parameters kept
 * in the shared hash table. The constructor seeds default entries and sizes the vectors. ModelOut
 * returns stored characterized data when it is flagged and otherwise builds the term from the
 * adjusted frequencies. The other model outputs throw.
 */
using CenterSpace.NMath.Core;
using System;
using Rendalor.Calibration;


namespace Rendalor.Calibration
{
	[Serializable]
	internal class LineModel : CalStandardModel
	{
		//*************************************************************************************
		// LineModel
		//*************************************************************************************
		public LineModel(int nPoints)
		{
			// The defaults keep every key that ModelOut casts to double present, so the casts
			// succeed before a user sets real values; a value stored later must also be a boxed
			// double or the unboxing cast throws.
			m_HashTable.Clear();
			m_HashTable.Add("FREQ", m_Freq);
			m_HashTable.Add("REFIMP", 50.0);
			m_HashTable.Add("LINELOSS", 0.0);
			m_HashTable.Add("ATFREQ", 0.0);
			m_HashTable.Add("LENGTH", 0.0);
			m_HashTable.Add("LINEIMPED", 50.0); //This value will be replaced when the user defines a UserDefinedThru, for all others it is always 50
			// To support the Coax 2.4 V connector when it started to fail
			m_HashTable.Add("CoaxTwoPointFourV", 0.0);
			
			m_NumberPoints = nPoints;

			m_Freq = new DoubleVector(nPoints);
			m_FreqAdj = new DoubleVector(nPoints);

			m_ModelData = new FloatComplexVector(nPoints);
		}

		//**********************************************************************
		public override FloatComplexVector ModelOut()
		{
			// Stored characterized data takes priority over the computed model.
			if (CharacterizedData) return m_ModelData;

			DoubleVector Fvec = new DoubleVector(NPoints);
			DoubleVector Wvec = new DoubleVector(NPoints);
			DoubleVector skindep = new DoubleVector(NPoints);
			DoubleVector ptod = new DoubleVector(NPoints);

			double length = (double) m_HashTable["LENGTH"];
			double loss = (double) m_HashTable["LINELOSS"];
			double atfrq = (double) m_HashTable["ATFREQ"];
			double refimp = (double) m_HashTable["REFIMP"];

			Fvec = 2 * Math.PI * m_FreqAdj;
			Wvec = Fvec/Light_Speed;
			ptod = Wvec * length;

			FloatComplexVector y = new FloatComplexVector(NPoints);

			// With ATFREQ at zero the loss term ignores LINELOSS: the zero vector becomes 0.00001
			// at every point. Otherwise loss grows with the square root of frequency, e.g.
			// LINELOSS 2 at ATFREQ 1e9 gives 4 at 4e9.
			if (atfrq == 0) 
			{
				skindep += 0.00001;
			} 
			else 
			{
				// length loss model uses sqrt...
				skindep = loss * NMathFunctions.Sqrt(m_FreqAdj/atfrq);
			}

			for (int i=0; i<NPoints; i++)
			{
				// The pair is returned as an exponent-like term and is not exponentiated; its
				// imaginary part is 2·π·f·LENGTH/Light_Speed.
				y[i] = new FloatComplex( (skindep[i])*length/log10_e_x20, ptod[i] );
			}

			return y;
		}


		//**********************************************************************
		public override FloatComplexVector PhaseOut()
		{
			return m_ModelData;
		}

		//**********************************************************************
		public override FloatComplexVector ModelOut_S11()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		//**********************************************************************
		public override FloatComplexVector ModelOutOR()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		//**********************************************************************
		public override FloatComplexVector ModelOut_S11OR()
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
