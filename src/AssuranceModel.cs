using CenterSpace.NMath.Core;
using System;
using Rendalor.Calibration;

namespace Rendalor.Calibration
{
	[Serializable]
	internal class AssuranceModel : CalStandardModel
	{
		/// <summary>
		/// Drops any entries already in the table so only the four keys below remain.
		/// </summary>
		public AssuranceModel (int nPoints)
		{
			m_HashTable.Clear();

			// These values will be replaced when the user adds a measurement to the standard
			m_HashTable.Add("MODEL", m_ModelData);
			m_HashTable.Add("FREQ", m_Freq);
			m_HashTable.Add("REFIMP", 50.0);
			// To support the Coax 2.4 V connector when it started to fail
			m_HashTable.Add("CoaxTwoPointFourV", 0.0);

			m_NumberPoints = nPoints;

			m_Freq = new DoubleVector(nPoints);
			m_FreqAdj = new DoubleVector(nPoints);

			m_ModelData = new FloatComplexVector(nPoints);
		}

		public override FloatComplexVector ModelOut()
		{
			// No ideal model for a Send-Thru-Reciprocal
			// Characterized Data must be loaded from file.
			if (CharacterizedData) return m_ModelData;

			// Without characterized data, callers get a fresh NPoints-long vector, never
			// m_ModelData.
			return new FloatComplexVector(NPoints);
		}

		public override FloatComplexVector ModelOutOR()
		{
			// No ideal model for a Send-Thru-Reciprocal
			// Characterized Data must be loaded from file.
			if (CharacterizedData) return m_ModelData;

			return new FloatComplexVector(NPoints);
		}

		public override FloatComplexVector PhaseOut()
		{
			// Returns m_ModelData even when CharacterizedData is false, unlike ModelOut.
			return m_ModelData;
		}

		//**********************************************************************
		public override FloatComplexVector ModelOut_S11()
		{
			// Both S11 variants always throw.
			throw new Exception("The method or operation is not implemented.");
		}

		//**********************************************************************
		public override FloatComplexVector ModelOut_S11OR()
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
