using CenterSpace.NMath.Core;
using System;
using Rendalor.Calibration;
namespace Rendalor.Calibration
{
	
	/// <summary>
	/// Open standard model. Every parameter lives in m_HashTable under the keys added below, and
	/// the model methods read them with (double) unboxing, so each entry must stay a boxed double.
	/// </summary>
	[Serializable]
	internal class OpenModel : CalStandardModel
	{
		//*************************************************************************************
		// OpenModel
		//*************************************************************************************
		public OpenModel(int nPoints)
		{
			// Clearing first keeps the Add calls below from meeting a key that is already present,
			// which would throw.
			m_HashTable.Clear();
			// These values will be replaced by the user defined head set in ConnectorType
			m_HashTable.Add("LO",0.0);
			m_HashTable.Add("CZ", 0.0);
			m_HashTable.Add("C1", 0.0);
			m_HashTable.Add("C2", 0.0);
			m_HashTable.Add("C3", 0.0);
			// To support the Coax 2.4 V connector when it started to fail
			m_HashTable.Add("CoaxTwoPointFourV", 0.0);

			// This count sizes every vector below and bounds the ModelOut loops. Changing NPoints
			// later does not resize the vectors.
			m_NumberPoints = nPoints;

			// Both vectors start zero-filled, so until frequency data arrive the model is
			// evaluated at 0 Hz. There the phase is 0 and y is 1+0j, before any CoaxTwoPointFourV
			// step.
			m_Freq = new DoubleVector(nPoints);
			m_FreqAdj = new DoubleVector(nPoints);

			m_ModelData = new FloatComplexVector(nPoints);

			// These values will be replaced when the user adds a measurement to the standard
			m_HashTable.Add("FREQ", m_Freq);
			m_HashTable.Add("MODEL", m_ModelData);
			// Stored as a double literal. ModelOut unboxes it with (double), so an int stored
			// under this key would throw.
			m_HashTable.Add("REFIMP", 50.0);
		}
		

		//**********************************************************************
		public override FloatComplexVector ModelOut()
		{
			// The simulated open termination uses the capacitance polynomial model
			//  C(f) = C0 + C1*f + C2*f^2 + C3*f^3 and the offset length (LO)
			//  to account for the port extension:
			//  S11 = exp(-j*2*(2*pi*f*LO/c + atan(2*pi*f*Z0*C(f))))
			if (CharacterizedData) return m_ModelData;
			DoubleVector Fvec = new DoubleVector(NPoints);
			DoubleVector Wvec = new DoubleVector(NPoints);
			DoubleVector ptod = new DoubleVector(NPoints);
			DoubleVector Unity = new DoubleVector(NPoints, 1);
			DoubleVector Ratio = new DoubleVector(NPoints);
			DoubleVector xph = new DoubleVector(NPoints);
			DoubleVector Cfreq = new DoubleVector(NPoints);

			double  pto;
			double[] cz = new double[4];
			double  refimp;

			pto = (double) m_HashTable["LO"];
			cz[0] = (double) m_HashTable["CZ"];
			cz[1] = (double) m_HashTable["C1"];
			cz[2] = (double) m_HashTable["C2"];
			cz[3] = (double) m_HashTable["C3"];
			refimp = (double) m_HashTable["REFIMP"];

			// 0.0 = LO
			// 0.0 = C0
			// 0.0 = C1
			// 0.0 = C2
			// 0.0 = C3
			// 50  = Zo

			Fvec = 2 * Math.PI * m_FreqAdj;
			// Wvec is the free-space phase constant 2πf/c in rad/m, so LO is taken in metres.
			Wvec = Fvec / Light_Speed;
			// Example: f = 1 GHz and LO = 0.01 m give 20.96 rad/m × 0.01 = 0.2096 rad one way.
			ptod = Wvec * pto;

			// Ratio steps through f, f², f³ so that each coefficient multiplies one power. For f =
			// 1e9 this gives C0 + C1·1e9 + C2·1e18 + C3·1e27. The polynomial uses m_Freq while the
			// phase terms use m_FreqAdj; the two differ only after DataIn with FREQADJ.
			Cfreq = new DoubleVector(NPoints, cz[0]);
			Ratio = m_Freq;
			Cfreq = Cfreq + cz[1] * Ratio;
			Ratio = Ratio * m_Freq;
			Cfreq = Cfreq + cz[2] * Ratio;
			Ratio = Ratio * m_Freq;
			Cfreq = Cfreq + cz[3] * Ratio;

			// Atan2 with a unit second argument equals atan of the first, so this phase term stays
			// within (-π/2, π/2).
			xph = NMathFunctions.Atan2((Fvec*Cfreq *refimp), Unity);
			// Both phase terms are doubled for the round trip. With all coefficients zero, only
			// the offset term remains.
			xph = -2*(ptod + xph);

			FloatComplexVector y = new FloatComplexVector(NPoints);
			for (int i = 0; i < NPoints; i++)
			{
				// A real part of 0 gives every point unit magnitude, so this model has no loss.
				y[i] = new FloatComplex(0.0, xph[i]);
				y[i] = NMathFunctions.Exp(y[i]);
			}


			// Modify results for compatibility fix if coax 2.4mm connector is failed.
			double IsCoaxTwoPointFourV = (double) m_HashTable["CoaxTwoPointFourV"];
			// Exact compare: only a stored value of exactly 1.0 applies the correction. Any other
			// number, including the default 0, leaves y unchanged.
			if (IsCoaxTwoPointFourV == 1)
				modify_GCx(ref y, refimp);

			return y;
		}

		
		//**********************************************************************
		private void modify_GCx(ref FloatComplexVector LL, double refimp)
		{
			// Adds the susceptance of a fixed parallel capacitance to the load
			// admittance at each frequency and converts back to a reflection.
			float L;
			DoubleComplex Zbase1;
			DoubleComplex Zstandin;
			DoubleComplex Ytotal;
			DoubleComplex refl2;
			// Example: at 10 GHz the added susceptance ωC is 2π·1e10·7e-15 ≈ 4.4e-4 S.
			double C = 7.0E-15;

			for (int i = 0; i < m_Freq.Length; i++) 
			{
				// Angular frequency, narrowed to float before it is multiplied by C.
				L = (float)(2.0 * System.Math.PI * m_FreqAdj[i]);
				// Normalised impedance (1+Γ)/(1−Γ), scaled to ohms on the next line. The
				// denominator is zero where LL[i] is exactly 1.
				Zbase1 = (DoubleComplex) ((LL[i] + 1.0F) / (1.0F - LL[i]));
				Zbase1 = refimp * Zbase1;
				Zstandin = (DoubleComplex) new FloatComplex(0.0, (L*C));
				// Despite its name, Ytotal holds an impedance: the inverse of the load admittance
				// plus the capacitor's susceptance.
				Ytotal = 1/ ((1.0 / Zbase1) + Zstandin);
				// This converts back to a reflection against refimp. The result is written into LL
				// in place, so the caller's y changes.
				refl2 = (Ytotal - refimp) / (Ytotal + refimp);
				LL[i] = new FloatComplex(refl2.Real, refl2.Imag);
			}
		}


		//**********************************************************************
		public override FloatComplexVector PhaseOut()
		{
			// Physical Lab:
			// using dispersion relation:
			// Phase(radians) = 2*( 2*Pi*f/ c)*LO

			DoubleVector Fvec = new DoubleVector(NPoints);
			DoubleVector Wvec = new DoubleVector(NPoints);
			DoubleVector ptod = new DoubleVector(NPoints);
			DoubleVector xph = new DoubleVector(NPoints);
			double  pto;

			pto = (double) m_HashTable["LO"];

			Fvec = 2 * Math.PI * m_FreqAdj;
			Wvec = Fvec / Light_Speed;
			ptod = Wvec * pto;
			// The exponent is positive, so the phasor is e^{+j2βLO}, the conjugate of the offset
			// factor in ModelOut. The capacitance terms play no part here.
			xph = 2*ptod;

			FloatComplexVector y = new FloatComplexVector(NPoints);
			for (int i = 0; i < NPoints; i++)
			{
				y[i] = new FloatComplex(0.0, xph[i]);
				y[i] = NMathFunctions.Exp(y[i]);
			}

			return y;
		}


		//**********************************************************************
		public override FloatComplexVector ModelOut_S11()
		{
			// Throws a plain Exception, so callers that catch only CalException do not catch this.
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
