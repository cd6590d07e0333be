/*
 * Builds calibration circuit models that fill per-frequency scattering terms: a two-port
 * pass-through, plus four-port models for a pass-through, an even/odd-mode coupled transmission
 * line and a shunt R, L or C element. Each constructor sets the point count, allocates m_Freq and
 * m_FreqAdj and clears m_HashTable before seeding it with defaults under string keys; SetParameter
 * overwrites some of those keys. createCircuit reads the keys and, in the line and R/L/C models,
 * m_FreqAdj, then writes every point. So frequencies and parameters must be set before
 * createCircuit runs, and it must run again after any change. Only NULL_Model passes its result on
 * through setS2P.
 */
using System;
using System.Collections;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.PostProcessing.Calibration;

namespace Rendalor.Calibration
{

	/// <summary>
	/// No Operation model
	/// </summary>
	[Serializable()]
	class NULL_Model : CalCircuitModel
	{
		/// <summary>
		/// Unlike the four-port models, registers the frequency vector and the four S vectors in
		/// m_HashTable by name, so DataOut returns the very vector objects that createCircuit later
		/// fills.
		/// </summary>
		public NULL_Model(int nPoints)
		{
			//Clear the Hashtable
			m_HashTable.Clear();
			// Allocate memory
			m_NumberPoints = nPoints;
			m_Freq = new DoubleVector(nPoints);
			// Adjusted Frequency Vector
			m_FreqAdj = new DoubleVector(nPoints);
			// Allocate memory S-Parameters
			m_S11 = new FloatComplexVector(nPoints);
			m_S12 = new FloatComplexVector(nPoints);
			m_S21 = new FloatComplexVector(nPoints);
			m_S22 = new FloatComplexVector(nPoints);
			m_HashTable.Add("FREQ", m_Freq);
			m_HashTable.Add("S11", m_S11);
			m_HashTable.Add("S12", m_S12);
			m_HashTable.Add("S21", m_S21);
			m_HashTable.Add("S22", m_S22);
			// Add default reference impedance
			m_HashTable.Add("REFIMP", 50.0);
		}

		/// <summary>
		/// Every parameter is accepted and ignored, since the pass-through has nothing to set.
		/// </summary>
		public override void SetParameter(MTEnum.CircuitParam myParam, double myVal)
		{
			
		}

		/// <summary>
		/// Sets each point to a matched, lossless through: S11 and S22 become 0 and S12 and S21
		/// become 1 + 0j. setS2P then copies the four vectors into the attached S2P object, and it
		/// does nothing if none is attached.
		/// </summary>
		public override void createCircuit()
		{
			DoubleComplex myCmp; 
			// Set Circuit
				for (int ik=0;ik<NPoints;ik++)
				{	
					myCmp = new DoubleComplex(0.0,0.0); // Adaptor does not reflect anything
					m_S11[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
					m_S22[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
					myCmp = new DoubleComplex(1.0,0.0);
					m_S12[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
					m_S21[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				}
			// Set calibration blocks
			setS2P();
		}

	}
	/// <summary>
	/// No Operation model
	/// </summary>
	[Serializable()]
	class NULL4_Model : CalCircuitModel
	{
		/// <summary>
		/// Only REFIMP is put into the freshly cleared table, so a DataOut call with an S key
		/// throws CalException for this model.
		/// </summary>
		public NULL4_Model(int nPoints)
		{
			//Clear the Hashtable
			m_HashTable.Clear();
			// Allocate memory
			m_NumberPoints = nPoints;
			m_Freq = new DoubleVector(nPoints);
			// Adjusted Frequency Vector
			m_FreqAdj = new DoubleVector(nPoints);
			// Add default reference impedance
			m_HashTable.Add("REFIMP", 50.0);

		}

		public override void SetParameter(MTEnum.CircuitParam myParam, double myVal)
		{
			
		}

		/// <summary>
		/// Writes a matched four-port in which a pairs with c and b pairs with d at gain 1. The
		/// other twelve terms, covering every reflection and every other path, are 0. Unlike
		/// NULL_Model, it calls no setS2P.
		/// </summary>
		public override void createCircuit()
		{
			DoubleComplex myCmp; 
			// Set Circuit
			for (int ik=0;ik<NPoints;ik++)
			{	
				myCmp = new DoubleComplex(0.0,0.0); // Adaptor does not reflect anything
				Aaa[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Aab[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Aad[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Aba[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Abb[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Abc[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Acb[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Acc[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Acd[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Ada[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Adc[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Add[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				myCmp = new DoubleComplex(1.0,0.0);
				Aac[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Abd[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Aca[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
				Adb[ik] = new FloatComplex(myCmp.Real,myCmp.Imag);
			}
		}
	}
	/// <summary>
	/// ideal T-Line
	/// </summary>
	[Serializable()]
	class TLine4_Model : CalCircuitModel
	{
		/// <summary>
		/// Defaults describe a 50-ohm line in both modes with zero length and loss and relative
		/// permittivity 1. ATFREQ 0 selects the constant-loss branch in createCircuit.
		/// </summary>
		public TLine4_Model(int nPoints)
		{
			//Clear the Hashtable
			m_HashTable.Clear();
			// Allocate memory
			m_NumberPoints = nPoints;
			m_Freq = new DoubleVector(nPoints);
			// Adjusted Frequency Vector
			m_FreqAdj = new DoubleVector(nPoints);
			// Circuit parameters
			m_HashTable.Add("REFIMP", 50.0);
			m_HashTable.Add("IMPEDANCE_EVEN", 50.0);
			m_HashTable.Add("IMPEDANCE_ODD", 50.0);

			m_HashTable.Add("LENGTH", 0.0);
			m_HashTable.Add("LOSS_EVEN", 0.0);
			m_HashTable.Add("LOSS_ODD", 0.0);
			m_HashTable.Add("DIEL_EVEN", 1.0);
			m_HashTable.Add("DIEL_ODD", 1.0);
			m_HashTable.Add("ATFREQ", 0.0);
		}
		/// <summary>
		/// FW_ parameters set even-mode keys and BW_ parameters set odd-mode keys; the shunt value
		/// parameters set the mode impedances. FW_TL_LENGTH sets the one length both modes share,
		/// and FW_LOSS_FREQ sets the loss reference frequency. Any other parameter is ignored.
		/// </summary>
		public override void SetParameter(MTEnum.CircuitParam myParam, double myVal)
		{
			switch (myParam)
			{
				case MTEnum.CircuitParam.FW_SHUNT_VALUE:
					m_HashTable["IMPEDANCE_EVEN"] = myVal;
					break;
				case MTEnum.CircuitParam.BW_SHUNT_VALUE:
					m_HashTable["IMPEDANCE_ODD"] = myVal;
					break;
				case MTEnum.CircuitParam.FW_TL_LENGTH:
					m_HashTable["LENGTH"] = myVal;
					break;
				case MTEnum.CircuitParam.FW_TL_LOSS:
					m_HashTable["LOSS_EVEN"] = myVal;
					break;
				case MTEnum.CircuitParam.BW_TL_LOSS:
					m_HashTable["LOSS_ODD"] = myVal;
					break;
				case MTEnum.CircuitParam.FW_DIEL_CONST:
					m_HashTable["DIEL_EVEN"] = myVal;
					break;
				case MTEnum.CircuitParam.BW_DIEL_CONST:
					m_HashTable["DIEL_ODD"] = myVal;
					break;
				case MTEnum.CircuitParam.FW_LOSS_FREQ:
					m_HashTable["ATFREQ"] = myVal;
					break;
			}
		}
		public override void createCircuit()
		{
			DoubleVector w = new DoubleVector(NPoints);
			double lam, lam2;
			DoubleComplex gam1,gam2;
			DoubleComplex z_ref = 0.0;
			DoubleComplex gam1_load = 0.0;
			DoubleComplex gam2_load = 0.0;
			DoubleComplex z,rho1;
			double myImpedance, myImpedanceOdd, myLength, myLoss, myLossOdd, myDielConst, myDielConstOdd; 
			double ex_freq;
			DoubleComplex zerot,D0,S0;
			DoubleComplex myTemp;
			// Get the values
			myImpedance = (double)m_HashTable["REFIMP"];
			// REFIMP is read first into z_ref, and myImpedance is then reused for the even-mode
			// impedance.
			z_ref = myImpedance;
			myImpedance = (double)m_HashTable["IMPEDANCE_EVEN"];
			myImpedanceOdd = (double)m_HashTable["IMPEDANCE_ODD"];
			myLength = (double)m_HashTable["LENGTH"];
			myLoss = (double)m_HashTable["LOSS_EVEN"];
			myLossOdd = (double)m_HashTable["LOSS_ODD"];
			myDielConst = (double)m_HashTable["DIEL_EVEN"];
			myDielConstOdd = (double)m_HashTable["DIEL_ODD"];
			ex_freq = (double)m_HashTable["ATFREQ"];
			// Convert to Omega
			w = 2.0*Math.PI*m_FreqAdj;
			// Calulate the s-parameters
			for (int pp = 0; pp < NPoints; pp++)
			{
				// Phase constant beta = ω·sqrt(εr)/c in rad/m; for example 1 GHz with εr 4 gives
				// 2π·1e9·2/299792458 ≈ 41.9.
				lam = w[pp]*Math.Sqrt(myDielConst)/Rendalor.Calibration.RFApplication.Light_Speed;
				lam2 = w[pp]*Math.Sqrt(myDielConstOdd)/Rendalor.Calibration.RFApplication.Light_Speed;
				// No extrapolation
				if (ex_freq < 10000)
				{
					// Below 10000 the loss does not depend on frequency. Dividing by log10_e_x20
					// (20·log10 e) turns dB into nepers, so 1 dB gives α ≈ 0.1151.
					gam1 = new DoubleComplex(myLoss/log10_e_x20,lam);
					gam2 = new DoubleComplex(myLossOdd/log10_e_x20,lam2);
				}
				else 
				{
					// Otherwise the loss scales with sqrt(f/ATFREQ). With 1 dB at ATFREQ 1e9, a
					// 4e9 point gets 2 dB, which is α ≈ 0.2303.
					gam1 = new DoubleComplex(myLoss*Math.Sqrt(m_FreqAdj[pp]/ex_freq)/log10_e_x20,lam);
					gam2 = new DoubleComplex(myLossOdd*Math.Sqrt(m_FreqAdj[pp]/ex_freq)/log10_e_x20,lam2);
				}
				// Holds 2·Z·Zref·coth(γl), the length-dependent part of the mode denominator. With
				// the default LENGTH 0, tanh(γl) is 0 and its reciprocal is not finite, so a
				// nonzero length is a precondition.
				gam1_load = 2.0 * myImpedance * z_ref * ( 1.0/NMathFunctions.Tanh(gam1*myLength));
				gam2_load = 2.0 * myImpedanceOdd * z_ref * ( 1.0/NMathFunctions.Tanh(gam2*myLength));

				// z is Z² + Zref² + 2·Z·Zref·coth(γl), and rho1 is the even-mode reflection (Z² −
				// Zref²)/z, which is 0 whenever the mode impedance equals REFIMP.
				z = myImpedance*myImpedance+z_ref*z_ref+gam1_load;
				rho1 = (myImpedance*myImpedance -z_ref*z_ref)/z;

				zerot = myImpedanceOdd*myImpedanceOdd+z_ref*z_ref+gam2_load;

				D0 = (myImpedanceOdd*myImpedanceOdd-z_ref*z_ref)/zerot;
		    
				// S0 and S02 are the even- and odd-mode transmissions 2·Z·Zref·csch(γl) over their
				// denominators. When Z equals Zref this reduces to e^(−γl).
				S0 = 2.0*myImpedance*z_ref*(1.0/NMathFunctions.Sinh(gam1*myLength))/z;
				DoubleComplex S02 = 2.0*myImpedanceOdd*z_ref*(1.0/NMathFunctions.Sinh(gam2*myLength))/zerot;

				// The modes combine into four-port terms. The half-sum of the reflections fills
				// the diagonal, and their half-difference fills the a-b and c-d terms. The
				// half-sum of the transmissions fills the a-c and b-d through terms, and their
				// half-difference fills a-d and b-c. Identical modes make every difference term 0.
				myTemp = 0.5*(rho1+D0);
				Aaa[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				Abb[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				Acc[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				Add[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				myTemp = 0.5*(rho1-D0);
				Aab[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				Aba[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				Acd[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				Adc[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				myTemp = 0.5*(S0-S02);
				Aad[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				Ada[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				Abc[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				Acb[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				myTemp = 0.5*(S0+S02);
				Aac[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				Abd[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				Aca[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
				Adb[pp] = new FloatComplex(myTemp.Real,myTemp.Imag);
	
			}

		}

	}



	/// <summary>
	/// Basic RLC/R/L/C Model
	/// </summary>
	[Serializable()]
	class RLC4_Model : CalCircuitModel
	{
		/// <summary>
		/// Element values default to 0 and REFIMP defaults to 50.
		/// </summary>
		public RLC4_Model(int nPoints)
		{
			//Clear the Hashtable
			m_HashTable.Clear();
			// Allocate memory
			m_NumberPoints = nPoints;
			m_Freq = new DoubleVector(nPoints);
			// Adjusted Frequency Vector
			m_FreqAdj = new DoubleVector(nPoints);
			// Circuit parameters
			m_HashTable.Add("REFIMP", 50.0);
			m_HashTable.Add("RESISTANCE", 0.0);
			m_HashTable.Add("INDUCTANCE1", 0.0);
			m_HashTable.Add("CAPACITANCE1", 0.0);

		}
		/// <summary>
		/// Only capacitance, inductance and resistance are stored, and other parameters are
		/// ignored. m_circuitType decides in createCircuit which of them is used.
		/// </summary>
		public override void SetParameter(MTEnum.CircuitParam myParam, double myVal)
		{
			switch (myParam)
			{
				case MTEnum.CircuitParam.FW_DEF_CAP:
					m_HashTable["CAPACITANCE1"] = myVal;
					break;
				case MTEnum.CircuitParam.FW_DEF_IND:
					m_HashTable["INDUCTANCE1"] = myVal;
					break;
				case MTEnum.CircuitParam.FW_DEF_RES:
					m_HashTable["RESISTANCE"] = myVal;
					break;
			}
		}
		public override void createCircuit()
		{
			DoubleVector w = new DoubleVector(NPoints);
			double myImpedance, myResistance, myInductance, myCapacitance; 
			DoubleComplex z_ref = 0.0;
			DoubleComplex z = 0.0;
			DoubleComplex rho1,rho2;
			myImpedance = (double)m_HashTable["REFIMP"];
			z_ref = myImpedance;
			myResistance = (double)m_HashTable["RESISTANCE"];
			myInductance = (double)m_HashTable["INDUCTANCE1"];
			myCapacitance = (double)m_HashTable["CAPACITANCE1"];
			// Convert to Omega
			w = 2.0*Math.PI*m_FreqAdj;
			// Calculate s-parameters for defined compensation circuit
			for (int pp=0; pp<NPoints; pp++)
			{
				// RLC Model
				if (m_circuitType == MTEnum.CircuitType.DEF_RLC_SHUNT)
				{
					// For DEF_RLC_SHUNT only RESISTANCE is used, as a real impedance, and the L
					// and C values are ignored.
					z = myResistance;
				}
				else if (m_circuitType == MTEnum.CircuitType.DEF_L_SHUNT)
				{
					z = new DoubleComplex(0.0,(w[pp]*myInductance));
				}
				else if (m_circuitType == MTEnum.CircuitType.DEF_C_SHUNT)
				{
					// DEF_C_SHUNT needs nonzero capacitance and frequency, because ωC is a
					// divisor. If m_circuitType matches none of the three types, z keeps the
					// previous point's value, or 0 at the first point.
					z = new DoubleComplex(0.0,-1.0/(w[pp]*myCapacitance));
				}
				// Calculate the reflection coefficients
				rho1 = (z_ref*(2.0*z+z_ref))/(2.0*z+3.0*z_ref);
				rho2 = (rho1-z_ref)/(rho1+z_ref);
				// Calculate the crosstalk paths
				DoubleComplex S11 = (z_ref)/(2*(z+z_ref));

				// Apply reflection coefficients and crosstalk paths
				Aaa[pp] = new FloatComplex(rho2.Real,rho2.Imag);
				Abb[pp] = new FloatComplex(rho2.Real,rho2.Imag);
				Acc[pp] = new FloatComplex(rho2.Real,rho2.Imag);
				Add[pp] = new FloatComplex(rho2.Real,rho2.Imag);
				// The coupling value Zref/(2(z+Zref)) goes to all eight cross terms. It is 0.5 at
				// z = 0 and falls toward 0 for a large z.
				Aab[pp] = new FloatComplex(S11.Real,S11.Imag);
				Aba[pp] = new FloatComplex(S11.Real,S11.Imag);
				Aad[pp] = new FloatComplex(S11.Real,S11.Imag);
				Ada[pp] = new FloatComplex(S11.Real,S11.Imag);
				Abc[pp] = new FloatComplex(S11.Real,S11.Imag);
				Acb[pp] = new FloatComplex(S11.Real,S11.Imag);
				Acd[pp] = new FloatComplex(S11.Real,S11.Imag);
				Adc[pp] = new FloatComplex(S11.Real,S11.Imag);
				// Calculate the through paths
				DoubleComplex S21 = (2.0*z+z_ref)/(2*(z+z_ref));

				// Apply the through paths
				Aac[pp] = new FloatComplex(S21.Real,S21.Imag);
				// Like Aac, the through terms take (2z+Zref)/(2(z+Zref)), which is 0.5 at z = 0
				// and tends to 1 as z grows, so a large shunt impedance leaves a plain through.
				Abd[pp] = new FloatComplex(S21.Real,S21.Imag);
				Aca[pp] = new FloatComplex(S21.Real,S21.Imag);
				Adb[pp] = new FloatComplex(S21.Real,S21.Imag);

			}
		}
	}

	/// <summary>
	/// Basic RLC/R/L/C Model for S-Parameter - Applications
	/// </summary>
	[Serializable()]
	class RLC2S_Model : CalCircuitModel
	{
		/// <summary>
		/// Same keys and defaults as RLC4_Model.
		/// </summary>
		public RLC2S_Model(int nPoints)
		{
			//Clear the Hashtable
			m_HashTable.Clear();
			// Allocate memory
			m_NumberPoints = nPoints;
			m_Freq = new DoubleVector(nPoints);
			// Adjusted Frequency Vector
			m_FreqAdj = new DoubleVector(nPoints);
			// Circuit parameters
			m_HashTable.Add("REFIMP", 50.0);
			m_HashTable.Add("RESISTANCE", 0.0);
			m_HashTable.Add("INDUCTANCE1", 0.0);
			m_HashTable.Add("CAPACITANCE1", 0.0);

		}
		/// <summary>
		/// Same mapping as RLC4_Model: only the three element values are stored, and other
		/// parameters are ignored.
		/// </summary>
		public override void SetParameter(MTEnum.CircuitParam myParam, double myVal)
		{
			switch (myParam)
			{
				case MTEnum.CircuitParam.FW_DEF_CAP:
					m_HashTable["CAPACITANCE1"] = myVal;
					break;
				case MTEnum.CircuitParam.FW_DEF_IND:
					m_HashTable["INDUCTANCE1"] = myVal;
					break;
				case MTEnum.CircuitParam.FW_DEF_RES:
					m_HashTable["RESISTANCE"] = myVal;
					break;
			}
		}
		/// <summary>
		/// Computes the same terms as RLC4_Model.createCircuit step for step, so a change to one
		/// model's formulas has to be repeated in the other.
		/// </summary>
		public override void createCircuit()
		{
			DoubleVector w = new DoubleVector(NPoints);
			double myImpedance, myResistance, myInductance, myCapacitance; 
			DoubleComplex z_ref = 0.0;
			DoubleComplex z = 0.0;
			DoubleComplex rho1,rho2;
			myImpedance = (double)m_HashTable["REFIMP"];
			z_ref = myImpedance;
			myResistance = (double)m_HashTable["RESISTANCE"];
			myInductance = (double)m_HashTable["INDUCTANCE1"];
			myCapacitance = (double)m_HashTable["CAPACITANCE1"];
			// Convert to Omega
			w = 2.0*Math.PI*m_FreqAdj;
			// Calculate s-parameters for defined compensation circuit
			for (int pp=0; pp<NPoints; pp++)
			{
				// RLC Model
				if (m_circuitType == MTEnum.CircuitType.DEF_RLC_SHUNT)
				{
					// As in RLC4_Model, only RESISTANCE counts here.
					z = myResistance;
				}
				else if (m_circuitType == MTEnum.CircuitType.DEF_L_SHUNT)
				{
					z = new DoubleComplex(0.0,(w[pp]*myInductance));
				}
				else if (m_circuitType == MTEnum.CircuitType.DEF_C_SHUNT)
				{
					// Needs nonzero capacitance and frequency. An unmatched circuit type leaves z
					// at its previous value.
					z = new DoubleComplex(0.0,-1.0/(w[pp]*myCapacitance));
				}
				// Calculate the reflection coefficients
				rho1 = (z_ref*(2.0*z+z_ref))/(2.0*z+3.0*z_ref);
				// With z = 0 and Zref 50, rho2 = −0.5; with a very large z, rho2 tends to 0.
				rho2 = (rho1-z_ref)/(rho1+z_ref);
				// Calculate the crosstalk paths
				DoubleComplex S11 = (z_ref)/(2*(z+z_ref));

				// Apply reflection coefficients and crosstalk paths
				Aaa[pp] = new FloatComplex(rho2.Real,rho2.Imag);
				Abb[pp] = new FloatComplex(rho2.Real,rho2.Imag);
				Acc[pp] = new FloatComplex(rho2.Real,rho2.Imag);
				Add[pp] = new FloatComplex(rho2.Real,rho2.Imag);
				Aab[pp] = new FloatComplex(S11.Real,S11.Imag);
				Aba[pp] = new FloatComplex(S11.Real,S11.Imag);
				Aad[pp] = new FloatComplex(S11.Real,S11.Imag);
				Ada[pp] = new FloatComplex(S11.Real,S11.Imag);
				Abc[pp] = new FloatComplex(S11.Real,S11.Imag);
				Acb[pp] = new FloatComplex(S11.Real,S11.Imag);
				Acd[pp] = new FloatComplex(S11.Real,S11.Imag);
				Adc[pp] = new FloatComplex(S11.Real,S11.Imag);
				// Calculate the through paths
				DoubleComplex S21 = (2.0*z+z_ref)/(2*(z+z_ref));

				// Apply the through paths
				Aac[pp] = new FloatComplex(S21.Real,S21.Imag);
				// Through terms: 0.5 at z = 0, tending to 1 for a large shunt impedance.
				Abd[pp] = new FloatComplex(S21.Real,S21.Imag);
				Aca[pp] = new FloatComplex(S21.Real,S21.Imag);
				Adb[pp] = new FloatComplex(S21.Real,S21.Imag);

			}
		}
	}
}
// End namespace Rendalor.Calibration
