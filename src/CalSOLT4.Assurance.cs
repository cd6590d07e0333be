/*
 * Checks a finished calibration by re-measuring known assurance standards and testing the
 * corrected results against expected values. Each routine fetches the standards' expected
 * reflection values and their raw measurements. It feeds the raw data in through DataIn, runs a
 * DJCorrection variant, reads the corrected data back with DataOut, and compares magnitudes point
 * by point. The allowed deviation at each point is built from the standard's magnitude using fixed
 * coefficients, then scaled by getMyFactor, which derives a multiplier from the channel's
 * averaging and IF bandwidth settings. Out-of-band points are counted, the scaled deviations are
 * written through writeDouble, and a count above a limit tied to the number of points replaces the
 * OK status with a specific error.
 */
using System;
using System.Collections.Generic;
using NMath = CenterSpace.NMath.Core.NMathFunctions;
using AC_MiddleTierPublic;


namespace Rendalor.Calibration
{
    internal partial class CalSOLT4
    {
        #region Calibration data assurance

        /// <summary>
        /// Checks two of the four standard terms, chosen by calType. OnePortAssurance2 tests the
        /// GammaS1A and GammaS2A terms and writes eps11 and eps21. OnePortAssurance3 tests the
        /// GammaS2B and GammaS1B terms and writes eps22 and eps12. Any other calType returns OK
        /// without fetching, correcting or comparing anything.
        /// </summary>
        protected virtual AC_MiddleTierPublic.MTEnum.CalStatus Perform1P2PAssurance(AC_MiddleTierPublic.MTEnum.CalType calType)
        {
            AC_MiddleTierPublic.MTEnum.CalStatus retVal = new AC_MiddleTierPublic.MTEnum.CalStatus();
            // Starts as OK; only the final count check inside a branch can replace it.
            retVal = AC_MiddleTierPublic.MTEnum.CalStatus.OK;


            List<double> epsilon11R = new List<double>();
            List<double> epsilon21R = new List<double>();
            List<double> epsilon12R = new List<double>();
            List<double> epsilon22R = new List<double>();
            // Read once per call, so every point and every term in the run is scaled by the same
            // factor.
            double kFactor = getMyFactor();

            // Each branch fetches all four standards, because the coupling terms in the band
            // formula use the magnitudes of the other standards as well as the one under test.
            if (calType == AC_MiddleTierPublic.MTEnum.CalType.OnePortAssurance2)
            {

                // vectors storing values of standards
                CenterSpace.NMath.Core.DoubleComplexVector S1AR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1A_1P2P, ErrorModel, calMethod, CalPort);
                CenterSpace.NMath.Core.DoubleComplexVector S1BR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1B_1P2P, ErrorModel, calMethod, CalPort);
                CenterSpace.NMath.Core.DoubleComplexVector S2AR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2A_1P2P, ErrorModel, calMethod, CalPort);
                CenterSpace.NMath.Core.DoubleComplexVector S2BR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2B_1P2P, ErrorModel, calMethod, CalPort);

                // vectors storing values of measured values when measuring the standards
                CenterSpace.NMath.Core.FloatComplexVector S11aR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1A_1P2P, ErrorModel, calMethod);
                CenterSpace.NMath.Core.FloatComplexVector S12aR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1B_1P2P, ErrorModel, calMethod);
                CenterSpace.NMath.Core.FloatComplexVector S21bR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2A_1P2P, ErrorModel, calMethod);
                CenterSpace.NMath.Core.FloatComplexVector S22bR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2B_1P2P, ErrorModel, calMethod);

                // measured values corrected
                DataIn("S11R", S11aR);
                DataIn("S12R", S12aR);
                DataIn("S21R", S21bR);
                DataIn("S22R", S22bR);
                // Must run after all four DataIn calls and before any DataOut, because the
                // corrected S..C vectors read below come from this step.
                DJCorrection();

                CenterSpace.NMath.Core.FloatComplexVector S11aC = DataOut("S11C");
                CenterSpace.NMath.Core.FloatComplexVector S12aC = DataOut("S12C");
                CenterSpace.NMath.Core.FloatComplexVector S21bC = DataOut("S21C");
                CenterSpace.NMath.Core.FloatComplexVector S22bC = DataOut("S22C");

                // variables to store assurance data
                double h = 0.015;
                double g = 0.02;
                double b = 0.3;
                double s = 1.1;
                double d = 0.99;
                double n = 0.01;
                // Counts out-of-band checks across all points; each point can add at most two in
                // this branch.
                int DUTIsBad = 0;
                // Standards and corrected data are indexed from 0 to NPoints - 1, so every vector
                // must hold at least NPoints entries.
                for (int index = 0; index < NPoints; index++)
                {
                    // Only magnitudes are compared; the phase of both the standard and the
                    // corrected measurement is discarded.
                    double alphaA = NMath.Abs(S1AR[index]);
                    double alphaB = NMath.Abs(S1BR[index]);
                    double betaA = NMath.Abs(S2AR[index]);
                    double betaB = NMath.Abs(S2BR[index]);
                    double corrAlphaA = NMath.Abs(S11aC[index]);
                    double corrAlphaB = NMath.Abs(S12aC[index]);
                    double corrBetaA = NMath.Abs(S21bC[index]);
                    double corrBetaB = NMath.Abs(S22bC[index]);

                    // beta1 adds a coupling term through alphaB, betaA and betaB to alphaA.
                    // Example: alphaA = 0.5 and alphaB = 0 give beta1 = 0.5, xi = 1 - 0.02 × 0.5 =
                    // 0.99, and beta1 / xi × d = 0.5.
                    double beta1 = alphaA + b * alphaB * betaA / (1 - b * betaB);
                    double xi = 1 - g * beta1;


                    // Epsilon11R is the predicted magnitude minus the standard's magnitude.
                    // Continuing the example: 0.015 + 0.5 + 0.01 × 0.5 = 0.52, so Epsilon11R =
                    // 0.02. With kFactor 2 the accepted range for the corrected magnitude is 0.46
                    // to 0.54.
                    double Epsilon11R = (-alphaA + Math.Abs(h + beta1 / xi * d + n * alphaA));
                    double error1 = alphaA + kFactor * Epsilon11R;
                    double error2 = alphaA - kFactor * Epsilon11R;

                    // The scaled half-width, not the raw Epsilon11R, is what gets written out as
                    // eps11.
                    epsilon11R.Add(kFactor * Epsilon11R);

                    // A corrected value exactly on either edge passes; only values strictly
                    // outside the range are counted.
                    if (corrAlphaA > error1 || corrAlphaA < error2)
                    {
                        DUTIsBad += 1;
                    }

                    // beta1 is replaced for the GammaS2A term, but xi still comes from the first
                    // term's beta1, so this step has to follow the eps11 computation.
                    beta1 = betaA * (s / (1 - b * betaB));
                    double Epsilon21R = (-betaA + Math.Abs(h + beta1 / xi * d + n * betaA));
                    error1 = betaA + kFactor * Epsilon21R;
                    error2 = betaA - kFactor * Epsilon21R;
                    epsilon21R.Add(kFactor * Epsilon21R);

                    if (corrBetaA > error1 || corrBetaA < error2)
                    {
                        DUTIsBad += 1;
                    }
                }

                // Each list holds one value per point, in point order.
                writeDouble("eps11", epsilon11R);
                writeDouble("eps21", epsilon21R);

                // The division is integer division and happens before the cast. For example, 20001
                // points give 2 and a limit of 6. Any NPoints below 10000 gives a limit of 0, so a
                // single out-of-band check sets the error status.
                int maxErrorCount = (int)(3 * System.Math.Floor(((double)(NPoints / 10000))));

                if (DUTIsBad > maxErrorCount)
                {
                    // Suspect connected device or a cabling error
                    retVal = AC_MiddleTierPublic.MTEnum.CalStatus.Err_InvalidDevice1Port12AssuranceS11;
                }
            }
            else if (calType == AC_MiddleTierPublic.MTEnum.CalType.OnePortAssurance3)
            {


                // vectors storing values of standards
                CenterSpace.NMath.Core.DoubleComplexVector S1AR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1A_1P2P, ErrorModel, calMethod, CalPort);
                CenterSpace.NMath.Core.DoubleComplexVector S1BR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1B_1P2P, ErrorModel, calMethod, CalPort);
                CenterSpace.NMath.Core.DoubleComplexVector S2AR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2A_1P2P, ErrorModel, calMethod, CalPort);
                CenterSpace.NMath.Core.DoubleComplexVector S2BR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2B_1P2P, ErrorModel, calMethod, CalPort);

                // vectors storing values of measured values when measuring the standards
                CenterSpace.NMath.Core.FloatComplexVector S11aR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1A_1P2P, ErrorModel, calMethod);
                CenterSpace.NMath.Core.FloatComplexVector S12aR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1B_1P2P, ErrorModel, calMethod);
                CenterSpace.NMath.Core.FloatComplexVector S21bR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2A_1P2P, ErrorModel, calMethod);
                CenterSpace.NMath.Core.FloatComplexVector S22bR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2B_1P2P, ErrorModel, calMethod);

                // measured values corrected
                DataIn("S11R", S11aR);
                DataIn("S12R", S12aR);
                DataIn("S21R", S21bR);
                DataIn("S22R", S22bR);
                DJCorrection();

                CenterSpace.NMath.Core.FloatComplexVector S11aC = DataOut("S11C");
                CenterSpace.NMath.Core.FloatComplexVector S12aC = DataOut("S12C");
                CenterSpace.NMath.Core.FloatComplexVector S21bC = DataOut("S21C");
                CenterSpace.NMath.Core.FloatComplexVector S22bC = DataOut("S22C");


                // variables to store assurance data
                double h = 0.015;
                double g = 0.02;
                double b = 0.3;
                double s = 1.1;
                double d = 0.99;
                double n = 0.01;
                int DUTIsBad = 0;

                for (int index = 0; index < NPoints; index++)
                {
                    double alphaA = NMath.Abs(S1AR[index]);
                    double alphaB = NMath.Abs(S1BR[index]);
                    double betaA = NMath.Abs(S2AR[index]);
                    double betaB = NMath.Abs(S2BR[index]);
                    double corrAlphaA = NMath.Abs(S11aC[index]);
                    double corrAlphaB = NMath.Abs(S12aC[index]);
                    double corrBetaA = NMath.Abs(S21bC[index]);
                    double corrBetaB = NMath.Abs(S22bC[index]);
                    // Mirror of the other branch with the roles swapped. betaB is coupled through
                    // alphaB, betaA and alphaA, and the band uses the same h, g, d and n terms.
                    double beta1 = betaB + b * alphaB * betaA / (1 - b * alphaA);
                    double xi = 1 - g * beta1;

                    double Epsilon22R = (-betaB + Math.Abs(h + beta1 / xi * d + n * betaB));
                    double error1 = betaB + kFactor * Epsilon22R;
                    double error2 = betaB - kFactor * Epsilon22R;
                    epsilon22R.Add(kFactor * Epsilon22R);

                    if (corrBetaB > error1 || corrBetaB < error2)
                    {
                        DUTIsBad++;
                    }

                    // As in the first branch, the xi computed for the betaB term is reused here
                    // for the alphaB term, so the order of the two steps matters.
                    beta1 = alphaB * (s / (1 - b * alphaA));
                    double Epsilon12R = (-alphaB + Math.Abs(h + beta1 / xi * d + n * alphaB));
                    error1 = alphaB + kFactor * Epsilon12R;
                    error2 = alphaB - kFactor * Epsilon12R;
                    epsilon12R.Add(kFactor * Epsilon12R);

                    if (corrAlphaB > error1 || corrAlphaB < error2)
                    {
                        DUTIsBad++;
                    }


                }
                // These names differ from the first branch's outputs, so each calType writes its
                // own pair of bands.
                writeDouble("eps12", epsilon12R);
                writeDouble("eps22", epsilon22R);

                // Same limit rule as the OnePortAssurance2 branch: 3 failures allowed per whole
                // 10000 points.
                int maxErrorCount = (int)(3 * System.Math.Floor(((double)(NPoints / 10000))));

                if (DUTIsBad > maxErrorCount)
                {
                    // Suspect connected device or a cabling error
                    retVal = AC_MiddleTierPublic.MTEnum.CalStatus.Err_InvalidDevice1Port12AssuranceS22;
                }
            }

            return retVal;
        }


        /// <summary>
        /// Checks a single reflection term. Port 1 compares the GammaS1A standard with the
        /// corrected S11C data; port 2 compares GammaS2B with S22C. The band uses only the
        /// standard's own magnitude, with no coupling term. Any other myPort returns OK without
        /// doing anything.
        /// </summary>
        protected virtual AC_MiddleTierPublic.MTEnum.CalStatus Perform1PAssurance(int myPort)
        {
            AC_MiddleTierPublic.MTEnum.CalStatus retVal = new AC_MiddleTierPublic.MTEnum.CalStatus();
            retVal = AC_MiddleTierPublic.MTEnum.CalStatus.OK;

            // Declared once for both branches, but only one branch runs per call, so the list
            // holds a single port's bands.
            List<double> EpsilonSL = new List<double>();
            double kFactor = getMyFactor();

            if (1 == myPort) // S11 data
            {
                CenterSpace.NMath.Core.DoubleComplexVector GammaA = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1A_1P2P, ErrorModel, calMethod, CalPort);

                CenterSpace.NMath.Core.FloatComplexVector RGammaA = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1A_1P2P, ErrorModel, calMethod);
                // DataIn, DJCorrection and DataOut must run in this order; S11C is read only after
                // the correction.
                DataIn("S11R", RGammaA);
                DJCorrection();
                CenterSpace.NMath.Core.FloatComplexVector CGammaA = DataOut("S11C");
                double h = 0.015;
                double g = 0.02;
                double n = 0.01;
                double d = 0.99;
                // m is an extra constant added to the predicted magnitude, which the bands in
                // Perform1P2PAssurance do not include.
                double m = 0.002;
                int DUTIsBad = 0;
                for (int index = 0; index < NPoints; index++)
                {
                    double absGammaA = NMath.Abs(GammaA[index]);
                    double absCGammaA = NMath.Abs(CGammaA[index]);

                    // Example: absGammaA = 0.5 gives 0.5 × 0.99 / 0.99 = 0.5 and a prediction of
                    // 0.015 + 0.5 + 0.005 + 0.002 = 0.522, so Epsilon11 = 0.022. With kFactor 2
                    // the range is 0.456 to 0.544. For absGammaA = 0 the half-width is 2 × 0.017 =
                    // 0.034, so any corrected magnitude above 0.034 counts.
                    double Epsilon11 = (-absGammaA + System.Math.Abs(h + absGammaA * d / (1 - g * absGammaA) + n * absGammaA + m));
                    double error1 = absGammaA + kFactor * Epsilon11;
                    double error2 = absGammaA - kFactor * Epsilon11;
                    EpsilonSL.Add(kFactor * Epsilon11);

                    if (absCGammaA > error1 || absCGammaA < error2)
                    {
                        DUTIsBad += 1;
                    }
                }
                writeDouble("eps11", EpsilonSL);

                // Same limit rule as the two-port checks: 3 per whole 10000 points, using integer
                // division.
                int maxErrorCount = (int)(3 * System.Math.Floor(((double)(NPoints / 10000))));
                if (DUTIsBad > maxErrorCount)
                {
                    // Suspect connected device or a cabling error
                    retVal = AC_MiddleTierPublic.MTEnum.CalStatus.Err_InvalidDevice1PortAssuranceS11;
                }
            }

            else if (2 == myPort) // S22 data
            {
                // Port 2 uses the GammaS2B standard, writes eps22 and reports the S22 status;
                // otherwise the computation matches port 1.
                CenterSpace.NMath.Core.DoubleComplexVector GammaBp = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2B_1P2P, ErrorModel, calMethod, CalPort);

                CenterSpace.NMath.Core.FloatComplexVector RGammaBp = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2B_1P2P, ErrorModel, calMethod);

                DataIn("S22R", RGammaBp);

                DJCorrection();
                CenterSpace.NMath.Core.FloatComplexVector CGammaBp = DataOut("S22C");
                double h = 0.015;
                double g = 0.02;
                double n = 0.01;
                double d = 0.99;
                double m = 0.002;
                int DUTIsBad = 0;
                for (int index = 0; index < NPoints; index++)
                {
                    double absGammaBp = NMath.Abs(GammaBp[index]);
                    double absCGammaBp = NMath.Abs(CGammaBp[index]);

                    double Epsilon22 = (-absGammaBp + System.Math.Abs(h + absGammaBp * d / (1 - g * absGammaBp) + n * absGammaBp + m));
                    double error1 = absGammaBp + kFactor * Epsilon22;
                    double error2 = absGammaBp - kFactor * Epsilon22;
                    EpsilonSL.Add(kFactor * Epsilon22);

                    if (absCGammaBp > error1 || absCGammaBp < error2)
                    {
                        DUTIsBad += 1;
                    }
                }
                writeDouble("eps22", EpsilonSL);

                int maxErrorCount = (int)(3 * System.Math.Floor(((double)(NPoints / 10000))));
                if (DUTIsBad > maxErrorCount)
                {
                    // Suspect connected device or a cabling error
                    retVal = AC_MiddleTierPublic.MTEnum.CalStatus.Err_InvalidDevice1PortAssuranceS22;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Single-port check for ports 1 to 4. The first chain picks the standard and raw data and
        /// feeds the port's raw slot. DJCorrection_1PQuad corrects for that port, the second chain
        /// reads the matching corrected slot, and one shared loop applies the same band as
        /// Perform1PAssurance.
        /// </summary>
        protected virtual AC_MiddleTierPublic.MTEnum.CalStatus Perform1PAssurance_quad(int myPort)
        {
            AC_MiddleTierPublic.MTEnum.CalStatus retVal = new AC_MiddleTierPublic.MTEnum.CalStatus();
            retVal = AC_MiddleTierPublic.MTEnum.CalStatus.OK;

            List<double> EpsilonSL = new List<double>();
            List<double> EpsilonSL1 = new List<double>();
            double kFactor = getMyFactor();

            // Declared outside the branches so the shared loop can use them. myPort must be 1 to
            // 4; otherwise both vectors stay null and the loop throws on the first index whenever
            // NPoints is positive.
            CenterSpace.NMath.Core.FloatComplexVector RGammaA = null;
            CenterSpace.NMath.Core.FloatComplexVector CGammaA = null;
            CenterSpace.NMath.Core.DoubleComplexVector GammaA = null;

            if (1 == myPort) // S11 data
            {

                GammaA = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1A_1P2P, ErrorModel, calMethod, CalPort);

                RGammaA = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1A_1P2P, ErrorModel, calMethod);
                DataIn("S11R", RGammaA);
            }
            else if (2 == myPort) // S22 data
            {
                GammaA = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2B_1P2P, ErrorModel, calMethod, CalPort);
                RGammaA = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2B_1P2P, ErrorModel, calMethod);
                DataIn("S22R", RGammaA);
            }
            else if (3 == myPort) // S33 data
            {

                GammaA = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.QGammaS3A_1P2P, ErrorModel, calMethod, CalPort);
                RGammaA = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.QGammaS3A_1P2P, ErrorModel, calMethod);

                DataIn("S33R", RGammaA);
            }
            else if (4 == myPort) // S44 data
            {
                GammaA = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.QGammaS4B_1P2P, ErrorModel, calMethod, CalPort);
                RGammaA = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.QGammaS4B_1P2P, ErrorModel, calMethod);

                DataIn("S44R", RGammaA);
            }

            // Runs for every myPort, after the raw DataIn and before the DataOut that reads the
            // corrected slot.
            DJCorrection_1PQuad(myPort);

            // This chain must select the same port as the first one, so that the corrected data
            // lines up with the standard fetched above.
            if (1 == myPort) // S11 data
            {
                CGammaA = DataOut("S11C");
            }
            else if (2 == myPort) // S22 data
            {
                CGammaA = DataOut("S22C");
            }
            else if (3 == myPort) // S33 data
            {
                CGammaA = DataOut("S33C");
            }
            else if (4 == myPort) // S44 data
            {
                CGammaA = DataOut("S44C");
            }

            double h = 0.015;
            double g = 0.02;
            double n = 0.01;
            double d = 0.99;
            double m = 0.002;
            int DUTIsBad = 0;
            for (int index = 0; index < NPoints; index++)
            {
                double absGammaA = NMath.Abs(GammaA[index]);
                double absCGammaA = NMath.Abs(CGammaA[index]);

                // Same band formula and coefficients as Perform1PAssurance, so for the same
                // magnitudes and kFactor both give identical ranges.
                double Epsilon11 = (-absGammaA + System.Math.Abs(h + absGammaA * d / (1 - g * absGammaA) + n * absGammaA + m));
                double error1 = absGammaA + kFactor * Epsilon11;
                double error2 = absGammaA - kFactor * Epsilon11;
                EpsilonSL.Add(kFactor * Epsilon11);

                if (absCGammaA > error1 || absCGammaA < error2)
                {
                    DUTIsBad += 1;
                }
            }
            // Every port writes its bands as eps11, and a failure reports the S11 status,
            // whichever port was checked.
            writeDouble("eps11", EpsilonSL);
            int maxErrorCount = (int)(3 * System.Math.Floor(((double)(NPoints / 10000))));
            if (DUTIsBad > maxErrorCount)
            {
                // Suspect connected device or a cabling error
                retVal = AC_MiddleTierPublic.MTEnum.CalStatus.Err_InvalidDevice1PortAssuranceS11;
            }

            return retVal;
        }
        #endregion

        #region Calibration data assurance

        /// <summary>
        /// Checks all four terms in one pass, each against its own band: GammaS1A, GammaS2A,
        /// GammaS2B and GammaS1B. This gives up to four failed checks per point.
        /// </summary>
        protected virtual AC_MiddleTierPublic.MTEnum.CalStatus Perform_12TAssurance()
        {
            AC_MiddleTierPublic.MTEnum.CalStatus retVal = new AC_MiddleTierPublic.MTEnum.CalStatus();
            retVal = AC_MiddleTierPublic.MTEnum.CalStatus.OK;

            // vectors storing values of standards
            CenterSpace.NMath.Core.DoubleComplexVector S1AR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1A_1P2P, ErrorModel, calMethod, CalPort);
            CenterSpace.NMath.Core.DoubleComplexVector S1BR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1B_1P2P, ErrorModel, calMethod, CalPort);
            CenterSpace.NMath.Core.DoubleComplexVector S2AR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2A_1P2P, ErrorModel, calMethod, CalPort);
            CenterSpace.NMath.Core.DoubleComplexVector S2BR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2B_1P2P, ErrorModel, calMethod, CalPort);

            // vectors storing values of measured values when measuring the standards
            CenterSpace.NMath.Core.FloatComplexVector S11aR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1A_1P2P, ErrorModel, calMethod);
            CenterSpace.NMath.Core.FloatComplexVector S12aR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1B_1P2P, ErrorModel, calMethod);
            CenterSpace.NMath.Core.FloatComplexVector S21bR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2A_1P2P, ErrorModel, calMethod);
            CenterSpace.NMath.Core.FloatComplexVector S22bR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2B_1P2P, ErrorModel, calMethod);

            // measured values corrected
            DataIn("S11R", S11aR);
            DataIn("S12R", S12aR);
            DataIn("S21R", S21bR);
            DataIn("S22R", S22bR);
            DJCorrection();

            CenterSpace.NMath.Core.FloatComplexVector S11aC = DataOut("S11C");
            CenterSpace.NMath.Core.FloatComplexVector S12aC = DataOut("S12C");
            CenterSpace.NMath.Core.FloatComplexVector S21bC = DataOut("S21C");
            CenterSpace.NMath.Core.FloatComplexVector S22bC = DataOut("S22C");

            //variables to store assurance data
            double h = 0.015;
            double g = 0.02;
            double n = 0.01;
            // In this method n multiplies the coupling terms, b scales the betaA and alphaB terms,
            // and s multiplies the standard's own magnitude. The same letters carry different
            // values and roles in Perform1P2PAssurance.
            double b = 0.99;
            double d = 0.99;
            double s = 0.01;
            double m = 0.002;

            // Read once, so all four terms at every point share the same scale.
            double kFactor = getMyFactor();

            int DUTIsBad = 0;
            List<double> epsilon11R = new List<double>();
            List<double> epsilon12R = new List<double>();
            List<double> epsilon21R = new List<double>();
            List<double> epsilon22R = new List<double>();

            for (int index = 0; index < NPoints; index++)
            {
                double alphaA = NMath.Abs(S1AR[index]);
                double alphaB = NMath.Abs(S1BR[index]);
                double betaA = NMath.Abs(S2AR[index]);
                double betaB = NMath.Abs(S2BR[index]);
                double corrAlphaA = NMath.Abs(S11aC[index]);
                double corrAlphaB = NMath.Abs(S12aC[index]);
                double corrBetaA = NMath.Abs(S21bC[index]);
                double corrBetaB = NMath.Abs(S22bC[index]);

                // Example: alphaA = 0.5 and alphaB = 0 give beta1 = 0.5 and xi = 0.99. The
                // prediction is 0.015 + 0.5 + 0.005 + 0.002 = 0.522, so Epsilon11R = 0.022 and,
                // with kFactor 2, the range is 0.456 to 0.544.
                double beta1 = alphaA + n * alphaB * betaA / (1 - n * betaB);
                double xi = 1 - g * beta1;

                double Epsilon11R = (-alphaA + Math.Abs(h + beta1 / xi * d + s * alphaA + m));
                double error1 = alphaA + kFactor * Epsilon11R;
                double error2 = alphaA - kFactor * Epsilon11R;

                epsilon11R.Add(kFactor * Epsilon11R);


                if (corrAlphaA > error1 || corrAlphaA < error2)
                {
                    DUTIsBad += 1;
                }
                // This term reuses xi from the eps11 step and has no m offset, so its band is
                // narrower than eps11 by m × kFactor for similar magnitudes.
                beta1 = betaA * (b / (1 - n * betaB));
                double Epsilon21R = (-betaA + Math.Abs(h + beta1 / xi * d + s * betaA));

                error1 = betaA + kFactor * Epsilon21R;
                error2 = betaA - kFactor * Epsilon21R;
                epsilon21R.Add(kFactor * Epsilon21R);

                if (corrBetaA > error1 || corrBetaA < error2)
                {
                    DUTIsBad += 1;
                }
                beta1 = betaB + n * alphaB * betaA / (1 - n * alphaA);
                // xi is recomputed from the betaB term and then reused for the alphaB term below,
                // so the four steps must keep this order.
                xi = 1 - g * beta1;
                double Epsilon22R = (-betaB + Math.Abs(h + beta1 / xi * d + s * betaB + m));

                error1 = betaB + kFactor * Epsilon22R;
                error2 = betaB - kFactor * Epsilon22R;
                epsilon22R.Add(kFactor * Epsilon22R);

                if (corrBetaB > error1 || corrBetaB < error2)
                {
                    DUTIsBad += 1;
                }
                beta1 = alphaB * (b / (1 - n * alphaA));
                // Like eps21, this term has no m offset; it uses the xi computed for eps22.
                double Epsilon12R = (-alphaB + Math.Abs(h + beta1 / xi * d + s * alphaB));

                error1 = alphaB + kFactor * Epsilon12R;
                error2 = alphaB - kFactor * Epsilon12R;
                epsilon12R.Add(kFactor * Epsilon12R);

                if (corrAlphaB > error1 || corrAlphaB < error2)
                {
                    DUTIsBad += 1;
                }

            }

            writeDouble("eps11", epsilon11R);
            writeDouble("eps12", epsilon12R);
            writeDouble("eps21", epsilon21R);
            writeDouble("eps22", epsilon22R);


            // With four checks per point the limit adds 1 to the 3-per-10000 rule. Below 10000
            // points one failed check is tolerated, and 20001 points allow 7.
            int maxErrorCount = 1 + (int)(3 * System.Math.Floor(((double)(NPoints / 10000))));

            if (DUTIsBad > maxErrorCount)
            {
                // Suspect connected device or a cabling error
                retVal = AC_MiddleTierPublic.MTEnum.CalStatus.Err_InvalidDevice12TAssurance;
            }

            return retVal;
        }


        /// <summary>
        /// Same four-term check as Perform_12TAssurance, but for the port given by thisPort.
        /// init_Quad runs first, standards are fetched with thisPort instead of CalPort, raw and
        /// corrected data use the strR and strC key fields, and the DJCorrection overload takes
        /// thisPort.
        /// </summary>
        protected virtual AC_MiddleTierPublic.MTEnum.CalStatus Perform_12TAssurance_quad(AC_MiddleTierPublic.MTEnum.CalPort thisPort)
        {
            // Runs before any of the strR and strC keys are used in DataIn and DataOut.
            init_Quad(thisPort);
            AC_MiddleTierPublic.MTEnum.CalStatus retVal = new AC_MiddleTierPublic.MTEnum.CalStatus();
            retVal = AC_MiddleTierPublic.MTEnum.CalStatus.OK;

            // vectors storing values of standards
            CenterSpace.NMath.Core.DoubleComplexVector S1AR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1A_1P2P, ErrorModel, calMethod, thisPort);
            CenterSpace.NMath.Core.DoubleComplexVector S1BR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1B_1P2P, ErrorModel, calMethod, thisPort);
            CenterSpace.NMath.Core.DoubleComplexVector S2AR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2A_1P2P, ErrorModel, calMethod, thisPort);
            CenterSpace.NMath.Core.DoubleComplexVector S2BR = getAssuranceStandard(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2B_1P2P, ErrorModel, calMethod, thisPort);

            // vectors storing values of measured values when measuring the standards
            CenterSpace.NMath.Core.FloatComplexVector S11aR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1A_1P2P, ErrorModel, calMethod);
            CenterSpace.NMath.Core.FloatComplexVector S12aR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS1B_1P2P, ErrorModel, calMethod);
            CenterSpace.NMath.Core.FloatComplexVector S21bR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2A_1P2P, ErrorModel, calMethod);
            CenterSpace.NMath.Core.FloatComplexVector S22bR = getAssuranceMeasured(AC_MiddleTierPublic.MTEnum.ResponseEnum.GammaS2B_1P2P, ErrorModel, calMethod);

            // measured values corrected
            DataIn(strR11, S11aR);
            DataIn(strR12, S12aR);
            DataIn(strR21, S21bR);
            DataIn(strR22, S22bR);
            // Sits between the DataIn calls and the DataOut calls, as in the other checks.
            DJCorrection(thisPort);

            CenterSpace.NMath.Core.FloatComplexVector S11aC = DataOut(strC11);
            CenterSpace.NMath.Core.FloatComplexVector S12aC = DataOut(strC12);
            CenterSpace.NMath.Core.FloatComplexVector S21bC = DataOut(strC21);
            CenterSpace.NMath.Core.FloatComplexVector S22bC = DataOut(strC22);

            //variables to store assurance data
            double h = 0.015;
            double g = 0.02;
            double n = 0.01;
            double b = 0.99;
            double d = 0.99;
            double s = 0.01;
            double m = 0.002;

            double kFactor = getMyFactor();

            int DUTIsBad = 0;
            List<double> epsilon11R = new List<double>();
            List<double> epsilon12R = new List<double>();
            List<double> epsilon21R = new List<double>();
            List<double> epsilon22R = new List<double>();

            for (int index = 0; index < NPoints; index++)
            {
                double alphaA = NMath.Abs(S1AR[index]);
                double alphaB = NMath.Abs(S1BR[index]);
                double betaA = NMath.Abs(S2AR[index]);
                double betaB = NMath.Abs(S2BR[index]);
                double corrAlphaA = NMath.Abs(S11aC[index]);
                double corrAlphaB = NMath.Abs(S12aC[index]);
                double corrBetaA = NMath.Abs(S21bC[index]);
                double corrBetaB = NMath.Abs(S22bC[index]);

                // Coefficients, term order and xi reuse match Perform_12TAssurance exactly, so
                // both methods give the same ranges for the same magnitudes and kFactor.
                double beta1 = alphaA + n * alphaB * betaA / (1 - n * betaB);
                double xi = 1 - g * beta1;

                double Epsilon11R = (-alphaA + Math.Abs(h + beta1 / xi * d + s * alphaA + m));
                double error1 = alphaA + kFactor * Epsilon11R;
                double error2 = alphaA - kFactor * Epsilon11R;

                epsilon11R.Add(kFactor * Epsilon11R);


                if (corrAlphaA > error1 || corrAlphaA < error2)
                {
                    DUTIsBad += 1;
                }
                beta1 = betaA * (b / (1 - n * betaB));
                double Epsilon21R = (-betaA + Math.Abs(h + beta1 / xi * d + s * betaA));

                error1 = betaA + kFactor * Epsilon21R;
                error2 = betaA - kFactor * Epsilon21R;
                epsilon21R.Add(kFactor * Epsilon21R);

                if (corrBetaA > error1 || corrBetaA < error2)
                {
                    DUTIsBad += 1;
                }
                beta1 = betaB + n * alphaB * betaA / (1 - n * alphaA);
                xi = 1 - g * beta1;
                double Epsilon22R = (-betaB + Math.Abs(h + beta1 / xi * d + s * betaB + m));

                error1 = betaB + kFactor * Epsilon22R;
                error2 = betaB - kFactor * Epsilon22R;
                epsilon22R.Add(kFactor * Epsilon22R);

                if (corrBetaB > error1 || corrBetaB < error2)
                {
                    DUTIsBad += 1;
                }
                beta1 = alphaB * (b / (1 - n * alphaA));
                double Epsilon12R = (-alphaB + Math.Abs(h + beta1 / xi * d + s * alphaB));

                error1 = alphaB + kFactor * Epsilon12R;
                error2 = alphaB - kFactor * Epsilon12R;
                epsilon12R.Add(kFactor * Epsilon12R);

                if (corrAlphaB > error1 || corrAlphaB < error2)
                {
                    DUTIsBad += 1;
                }

            }

            // Output names are the same as in Perform_12TAssurance and do not depend on thisPort.
            writeDouble("eps11", epsilon11R);
            writeDouble("eps12", epsilon12R);
            writeDouble("eps21", epsilon21R);
            writeDouble("eps22", epsilon22R);


            // Same limit as Perform_12TAssurance: 1 plus 3 per whole 10000 points.
            int maxErrorCount = 1 + (int)(3 * System.Math.Floor(((double)(NPoints / 10000))));

            if (DUTIsBad > maxErrorCount)
            {
                // Suspect connected device or a cabling error
                retVal = AC_MiddleTierPublic.MTEnum.CalStatus.Err_InvalidDevice12TAssurance;
            }

            return retVal;
        }
        #endregion




        #region snp data save and validate

        /// <summary>
        /// Returns the multiplier applied to every deviation. It is 2 when the effective bandwidth
        /// is at most 10, otherwise 2 × sqrt(effective bandwidth / 10). The effective bandwidth is
        /// the IF bandwidth, divided by the averaging factor when averaging is on. Any exception
        /// while reading the settings falls back to 2.
        /// </summary>
        private double getMyFactor()
        {
            try
            {
                double myK = 2.0;
                double Factor = ChannelAccessPoint.AveragingControl.AveragingFactor;
                double NetIFBW = ChannelAccessPoint.AveragingControl.IFBWVal;
                bool avgflag = ChannelAccessPoint.AveragingControl.AveragingIsOn;

                // Example: IFBW 1000 with averaging factor 10 gives 1000 / 10 = 100, which is
                // above 10, so myK = 2 × sqrt(1000 / 100) ≈ 6.32. With averaging off, the same
                // IFBW gives 2 × sqrt(100) = 20.
                if (System.Convert.ToBoolean(avgflag))
                {
                    if (NetIFBW / Factor <= 10)
                        myK = 2.0;

                    else
                        myK = 2.0 * System.Math.Sqrt((NetIFBW / (10.0 * Factor)));
                }
                else
                {

                    // Without averaging, the averaging factor is ignored and only the IF bandwidth
                    // decides the result.
                    if (NetIFBW <= 10)
                        myK = 2.0;

                    else
                        myK = 2.0 * System.Math.Sqrt((NetIFBW / 10.0));
                }

                return myK;
            }
            catch
            {
                // 2 is the smallest value this method can return, so a failure to read the
                // settings gives the narrowest bands.
                return 2.0;
            }
        }

        #endregion
    }
}
