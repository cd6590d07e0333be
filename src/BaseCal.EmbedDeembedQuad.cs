/*
 * Folds a two-port network, given as S11, S12, S21 and S22 lists, into (embed) or out of (deembed)
 * the per-frequency error terms held in OCX. Each wrapper pairs the supplied network with an ideal
 * thru, replaces zero-magnitude transmission values with 1, and hands both networks to a shared
 * routine that rewrites OCX point by point for NPoints frequencies. The quad routines update the
 * port terms plus the x, y and z path terms, while the 12T routines stop after the x path.
 * PerformEmbedDeembed first resamples both supplied networks onto the Freq grid with s2PInterp,
 * then dispatches on direction and CalType, and ends with copyOCXtoMT. Because OCX is overwritten
 * in place, each routine reads old terms into locals before writing any of them back.
 */
using System;
using System.Collections.Generic;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing.Calibration;

namespace Rendalor.Calibration 
{
    public partial class BaseCal
    {
        #region Embed
        /// <summary>
        /// Returns the index of the port corresponding to the cal
        /// </summary>
        private int getMyPort(List<CalPort> myPorts, CalPort calPort)
        {
            // Scans myPorts for the first thru entry whose pair includes calPort and returns its
            // index. For example, Port3 matches PortThru31, PortThru23 or PortThru34. port is
            // overwritten on every pass, so when nothing matches the result is the last index,
            // Count - 1, and an empty list yields 0. A caller therefore cannot tell a match at
            // index 0 from an empty list, or a match at the last index from no match.
            int port = 0;

            for (int i = 0; i < myPorts.Count; i++)
            {
                port = i;
                // Each thru is listed with both of its ports; plain Port1 to Port4 entries in
                // myPorts never match.
                if ((myPorts[i] == CalPort.PortThru12 && calPort == CalPort.Port1) ||
                    (myPorts[i] == CalPort.PortThru12 && calPort == CalPort.Port2) ||
                    (myPorts[i] == CalPort.PortThru31 && calPort == CalPort.Port1) ||
                    (myPorts[i] == CalPort.PortThru31 && calPort == CalPort.Port3) ||
                    (myPorts[i] == CalPort.PortThru14 && calPort == CalPort.Port1) ||
                    (myPorts[i] == CalPort.PortThru14 && calPort == CalPort.Port4) ||
                    (myPorts[i] == CalPort.PortThru23 && calPort == CalPort.Port2) ||
                    (myPorts[i] == CalPort.PortThru23 && calPort == CalPort.Port3) ||
                    (myPorts[i] == CalPort.PortThru24 && calPort == CalPort.Port2) ||
                    (myPorts[i] == CalPort.PortThru24 && calPort == CalPort.Port4) ||
                    (myPorts[i] == CalPort.PortThru34 && calPort == CalPort.Port3) ||
                    (myPorts[i] == CalPort.PortThru34 && calPort == CalPort.Port4))
                    break;
            }
            return port;
        }


        /// <summary>
        /// Embeds the network in myS2P as network a, with an ideal thru as network b, so that
        /// Emb_common_quad updates the port terms and the x, y and z paths.
        /// </summary>
        private void Embed_40T(CalPort calPort, MTS2PData myS2P)
        {

            // These are the lists returned by myS2P; the zero-transmission replacement below
            // writes into them by index.
            List<FloatComplex> s11a = myS2P.S11;
            List<FloatComplex> s12a = myS2P.S12;
            List<FloatComplex> s21a = myS2P.S21;
            List<FloatComplex> s22a = myS2P.S22;

            List<FloatComplex> s11b = new List<FloatComplex>();
            List<FloatComplex> s12b = new List<FloatComplex>();
            List<FloatComplex> s21b = new List<FloatComplex>();
            List<FloatComplex> s22b = new List<FloatComplex>();

            // Every list is indexed up to NPoints, so myS2P's lists must hold at least NPoints
            // entries, or the List indexer throws ArgumentOutOfRangeException before any catch is
            // reached.
            for (int i = 0; i < NPoints; i++)
            {
                // Network b is an ideal thru with no reflection and unit transmission both ways,
                // so its determinant f in the common routine is 0*0 - 1*1 = -1.
                s11b.Add(0);
                s12b.Add(1);
                s21b.Add(1);
                s22b.Add(0);

                // Single.Epsilon is the smallest positive float, so only an exactly zero magnitude
                // is replaced by 1+0j.
                if (NMathFunctions.Abs(s12a[i]) < System.Single.Epsilon)
                {
                    s12a[i] = new FloatComplex(1, 0);
                }
                if (NMathFunctions.Abs(s21a[i]) < System.Single.Epsilon)
                {
                    s21a[i] = new FloatComplex(1, 0);
                }
            }

            Emb_common_quad(
                s11a, s12a, s21a, s22a,
                s11b, s12b, s21b, s22b
                );
        }

        /// <summary>
        /// Prepares the same pair of networks as Embed_40T, but Emb_common_12Tquad updates only the
        /// port terms and the x path, leaving the y and z terms as they are.
        /// </summary>
        private void Embed_12TQuad(CalPort calPort, MTS2PData myS2P)
        {

            List<FloatComplex> s11a = myS2P.S11;
            List<FloatComplex> s12a = myS2P.S12;
            List<FloatComplex> s21a = myS2P.S21;
            List<FloatComplex> s22a = myS2P.S22;

            List<FloatComplex> s11b = new List<FloatComplex>();
            List<FloatComplex> s12b = new List<FloatComplex>();
            List<FloatComplex> s21b = new List<FloatComplex>();
            List<FloatComplex> s22b = new List<FloatComplex>();

            for (int i = 0; i < NPoints; i++)
            {
                s11b.Add(0);
                s12b.Add(1);
                s21b.Add(1);
                s22b.Add(0);

                if (NMathFunctions.Abs(s12a[i]) < System.Single.Epsilon)
                {
                    s12a[i] = new FloatComplex(1, 0);
                }
                if (NMathFunctions.Abs(s21a[i]) < System.Single.Epsilon)
                {
                    s21a[i] = new FloatComplex(1, 0);
                }
            }

            Emb_common_12Tquad(
                s11a, s12a, s21a, s22a,
                s11b, s12b, s21b, s22b
                );
        }


        // S Parameter multiplication for Embed
        private void Emb_common_quad(List<FloatComplex> s11a, List<FloatComplex> s12a, List<FloatComplex> s21a, List<FloatComplex> s22a,
                                     List<FloatComplex> s11b, List<FloatComplex> s12b, List<FloatComplex> s21b, List<FloatComplex> s22b)
        {
            // For each point, cascades network a onto the port side of the OCX terms and network b
            // onto the x, y and z sides, writing the results back into OCX in place. Any exception
            // in the loop is rethrown as a CalException with a fixed message. With the ideal thru
            // b from the wrappers, s11b = s22b = 0 and f = -1, so t reduces to EPxL/1 = EPxL and r
            // to s12a*ETxp/d. The far-side load terms therefore pass through unchanged, and only
            // the transmission terms are scaled by network a.
            try
            { 
                for (int j = 0; j < NPoints; j++)
                {
                    int k = j;
                    
                    // c, e and f are determinant-style products of the current port terms, network
                    // a and network b; all three are read before anything at this point is
                    // overwritten.
                    FloatComplex c = OCX[EDp][k] * OCX[EPpS][k] - OCX[ETpp][k];
                    FloatComplex e = s11a[j] * s22a[j] - s21a[j] * s12a[j];
                    FloatComplex f = s11b[j] * s22b[j] - s21b[j] * s12b[j];

                    // d is kept after EPpS is overwritten, because the forward transmission terms
                    // r below still need the denominator built from the old EPpS.
                    FloatComplex d = OCX[EPpS][k] * s11a[j] - e;
                    FloatComplex o = (c * s11a[j] - e * OCX[EDp][k]) / d;
                    FloatComplex p = (OCX[EPpS][k] - s22a[j]) / d;
                    FloatComplex q = s21a[j] * s12a[j] * OCX[ETpp][k] / (d * d);

                    // o, p and q are all computed before these writes, since each formula reads
                    // the old EDp, EPpS and ETpp.
                    OCX[EDp][k] = o;
                    OCX[EPpS][k] = p;
                    OCX[ETpp][k] = q;

                    FloatComplex r = (s21b[j] * s12a[j] * OCX[ETxp][k]) / (d * (OCX[EPxL][k] * s11b[j] - f));
                    FloatComplex t = (OCX[EPxL][k] - s22b[j]) / (s11b[j] * OCX[EPxL][k] - f);
                    FloatComplex v = s21a[j] * s12b[j] * OCX[ETpx][k] / ((OCX[EPxS][k] * s11b[j] - f) * (OCX[EPpL][k] * s11a[j] - e));
                    FloatComplex w = (OCX[EPpL][k] - s22a[j]) / (s11a[j] * OCX[EPpL][k] - e);
                    // dL takes its denominator from the old EPpL, captured before EPpL is replaced
                    // just below, so the y and z reverse terms divide by the same value the x term
                    // used.
                    FloatComplex dL = OCX[EPpL][k] * s11a[j] - e;


                    OCX[ETxp][k] = r;
                    OCX[EPxL][k] = t;
                    OCX[ETpx][k] = v;
                    OCX[EPpL][k] = w;

                    // The y path repeats the x path formulas with the y terms, reusing d, f and
                    // dL.
                    r = (s21b[j] * s12a[j] * OCX[ETyp][k]) / (d * (OCX[EPyL][k] * s11b[j] - f));
                    t = (OCX[EPyL][k] - s22b[j]) / (s11b[j] * OCX[EPyL][k] - f);
                    v = s21a[j] * s12b[j] * OCX[ETpy][k] / ((OCX[EPyS][k] * s11b[j] - f) * dL);
                    w = (OCX[EPpL][k] - s22a[j]) / (s11a[j] * OCX[EPpL][k] - e);

                    OCX[ETyp][k] = r;
                    OCX[EPyL][k] = t;
                    OCX[ETpy][k] = v;

                    // The z path follows the same pattern with the z terms.
                    r = (s21b[j] * s12a[j] * OCX[ETzp][k]) / (d * (OCX[EPzL][k] * s11b[j] - f));
                    t = (OCX[EPzL][k] - s22b[j]) / (s11b[j] * OCX[EPzL][k] - f);
                    v = s21a[j] * s12b[j] * OCX[ETpz][k] / ((OCX[EPzS][k] * s11b[j] - f) * dL);
                    w = (OCX[EPpL][k] - s22a[j]) / (s11a[j] * OCX[EPpL][k] - e);

                    OCX[ETzp][k] = r;
                    OCX[EPzL][k] = t;
                    OCX[ETpz][k] = v;
                }
            }
            catch
            {
                throw new CalException("Embedding Problem in cal class: Emb_common");
            }
        }

        /// <summary>
        /// S Parameter multiplication for Embed TestCode
        /// </summary>
        private void Emb_common_12Tquad(List<FloatComplex> s11a, List<FloatComplex> s12a, List<FloatComplex> s21a, List<FloatComplex> s22a,
                                        List<FloatComplex> s11b, List<FloatComplex> s12b, List<FloatComplex> s21b, List<FloatComplex> s22b)
        {
            // Performs the same per-point cascade as Emb_common_quad, limited to the port terms
            // and the x path; any exception is rethrown as a CalException. Because EPpL is written
            // last, v and w both read its old value.
            try
            {
                for (int j = 0; j < NPoints; j++)
                {
                    int k = j;
                    
                    FloatComplex c = OCX[EDp][k] * OCX[EPpS][k] - OCX[ETpp][k];
                    FloatComplex e = s11a[j] * s22a[j] - s21a[j] * s12a[j];
                    FloatComplex f = s11b[j] * s22b[j] - s21b[j] * s12b[j];

                    FloatComplex d = OCX[EPpS][k] * s11a[j] - e;
                    FloatComplex o = (c * s11a[j] - e * OCX[EDp][k]) / d;
                    FloatComplex p = (OCX[EPpS][k] - s22a[j]) / d;
                    FloatComplex q = s21a[j] * s12a[j] * OCX[ETpp][k] / (d * d);

                    OCX[EDp][k] = o;
                    OCX[EPpS][k] = p;
                    OCX[ETpp][k] = q;

                    FloatComplex r = (s21b[j] * s12a[j] * OCX[ETxp][k]) / (d * (OCX[EPxL][k] * s11b[j] - f));
                    FloatComplex t = (OCX[EPxL][k] - s22b[j]) / (s11b[j] * OCX[EPxL][k] - f);
                    FloatComplex v = s21a[j] * s12b[j] * OCX[ETpx][k] / ((OCX[EPxS][k] * s11b[j] - f) * (OCX[EPpL][k] * s11a[j] - e));
                    FloatComplex w = (OCX[EPpL][k] - s22a[j]) / (s11a[j] * OCX[EPpL][k] - e);


                    OCX[ETxp][k] = r;
                    OCX[EPxL][k] = t;
                    OCX[ETpx][k] = v;
                    OCX[EPpL][k] = w;
                 }
            }
            catch
            {
                throw new CalException("Embedding Problem in cal class: Emb_common");
            }
        }
        #endregion

        #region Deembed

        /// <summary>
        /// Deembeds the network in myS2P as network a, with an ideal thru as network b, so that
        /// Deemb_common_quad updates the port terms and the x, y and z paths.
        /// </summary>
        private void Deembed_40T(CalPort calPort, MTS2PData myS2P)
        {

            List<FloatComplex> s11a = myS2P.S11;
            List<FloatComplex> s12a = myS2P.S12;
            List<FloatComplex> s21a = myS2P.S21;
            List<FloatComplex> s22a = myS2P.S22;

            List<FloatComplex> s11b = new List<FloatComplex>();
            List<FloatComplex> s12b = new List<FloatComplex>();
            List<FloatComplex> s21b = new List<FloatComplex>();
            List<FloatComplex> s22b = new List<FloatComplex>();

            // As in the embed wrappers, the device lists need at least NPoints entries, and
            // zero-magnitude transmission values are replaced by 1 before the common routine runs.
            for (int i = 0; i < NPoints; i++)
            {
                s11b.Add(0);
                s12b.Add(1);
                s21b.Add(1);
                s22b.Add(0);

                if (NMathFunctions.Abs(s12a[i]) < System.Single.Epsilon)
                {
                    s12a[i] = new FloatComplex(1, 0);
                }
                if (NMathFunctions.Abs(s21a[i]) < System.Single.Epsilon)
                {
                    s21a[i] = new FloatComplex(1, 0);
                }
            }

            Deemb_common_quad(
                s11a, s12a, s21a, s22a,
                s11b, s12b, s21b, s22b
                );
        }

        /// <summary>
        /// Prepares the same pair of networks as Deembed_40T, but hands them to
        /// Deemb_common_12Tquad, which updates only the port terms and the x path.
        /// </summary>
        private void Deembed_12TQuad(CalPort calPort, MTS2PData myS2P)
        {

            List<FloatComplex> s11a = myS2P.S11;
            List<FloatComplex> s12a = myS2P.S12;
            List<FloatComplex> s21a = myS2P.S21;
            List<FloatComplex> s22a = myS2P.S22;

            List<FloatComplex> s11b = new List<FloatComplex>();
            List<FloatComplex> s12b = new List<FloatComplex>();
            List<FloatComplex> s21b = new List<FloatComplex>();
            List<FloatComplex> s22b = new List<FloatComplex>();

            for (int i = 0; i < NPoints; i++)
            {
                s11b.Add(0);
                s12b.Add(1);
                s21b.Add(1);
                s22b.Add(0);

                if (NMathFunctions.Abs(s12a[i]) < System.Single.Epsilon)
                {
                    s12a[i] = new FloatComplex(1, 0);
                }
                if (NMathFunctions.Abs(s21a[i]) < System.Single.Epsilon)
                {
                    s21a[i] = new FloatComplex(1, 0);
                }
            }

            Deemb_common_12Tquad(
                s11a, s12a, s21a, s22a,
                s11b, s12b, s21b, s22b
                );
        }

        //S Parameter multiplication for 40T (Port1)
        private void Deemb_common_quad(List<FloatComplex> s11a, List<FloatComplex> s12a, List<FloatComplex> s21a, List<FloatComplex> s22a,
                                       List<FloatComplex> s11b, List<FloatComplex> s12b, List<FloatComplex> s21b, List<FloatComplex> s22b)
        {
            // Removes network a from the port side and network b from the x, y and z sides of the
            // OCX terms, point by point and in place; any exception is rethrown as a CalException.
            // An ideal thru as network a leaves the port terms unchanged. With s11a = s22a = 0 and
            // s12a = s21a = 1, d = -1 and e = 1, so f = EDp, g = (0 + EPpS)/1 = EPpS and h = ETpp.
            try
            {
                for (int j = 0; j < NPoints; j++)
                {
                    int k = j;
                    
                    FloatComplex c = OCX[EDp][k] * OCX[EPpS][k] - OCX[ETpp][k];
                    // Here d is the determinant of network a. The e below is the denominator 1 -
                    // EPpS*s11a, shared by the three port terms and by every forward transmission
                    // term.
                    FloatComplex d = s11a[j] * s22a[j] - s21a[j] * s12a[j];

                    FloatComplex e = 1.0f - OCX[EPpS][k] * s11a[j];
                    FloatComplex f = (OCX[EDp][k] - c * s11a[j]) / e;
                    FloatComplex g = (s22a[j] - d * OCX[EPpS][k]) / e;
                    FloatComplex h = s21a[j] * s12a[j] * OCX[ETpp][k] / (e * e);

                    // These are written only after f, g and h are computed, since each of them
                    // reads the old EDp, EPpS and ETpp.
                    OCX[EDp][k] = f;
                    OCX[EPpS][k] = g;        //forward source match
                    OCX[ETpp][k] = h;         //forward tracking

                    FloatComplex i;  //forward tracking
                    FloatComplex j1; //forward load match
                    FloatComplex k1; //reverse tracking
                    FloatComplex l;

                    // With the ideal thru b from the wrappers, s11b = s22b = 0 and s12b = s21b =
                    // 1, so i reduces to s21a*ETxp/e and j1 to EPxL, which leaves the far-side
                    // load match unchanged.
                    i = s12b[j] * s21a[j] * OCX[ETxp][k] / (e * (1.0f - OCX[EPxL][k] * s11b[j]));
                    j1 = s22b[j] + s12b[j] * s21b[j] * OCX[EPxL][k] / (1.0f - s11b[j] * OCX[EPxL][k]);
                    k1 = s12a[j] * s21b[j] * OCX[ETpx][k] / ((1.0f - OCX[EPxS][k] * s11b[j]) * (1.0f - OCX[EPpL][k] * s11a[j]));
                    l = s22a[j] + s12a[j] * s21a[j] * OCX[EPpL][k] / (1.0f - s11a[j] * OCX[EPpL][k]);
                    // pL holds 1 - EPpL*s11a from the old EPpL, captured before EPpL is
                    // overwritten below, so the y and z reverse terms share the denominator that
                    // k1 used for the x path.
                    FloatComplex pL = 1.0f - OCX[EPpL][k] * s11a[j];

                    OCX[ETxp][k] = i;
                    OCX[EPxL][k] = j1;
                    OCX[ETpx][k] = k1;
                    OCX[EPpL][k] = l;

                    // The y and z blocks repeat the x formulas with their own terms, reusing e and
                    // pL.
                    i = s12b[j] * s21a[j] * OCX[ETyp][k] / (e * (1.0f - OCX[EPyL][k] * s11b[j]));
                    j1 = s22b[j] + s12b[j] * s21b[j] * OCX[EPyL][k] / (1.0f - s11b[j] * OCX[EPyL][k]);
                    k1 = s12a[j] * s21b[j] * OCX[ETpy][k] / ((1.0f - OCX[EPyS][k] * s11b[j]) * pL);
                    l = s22a[j] + s12a[j] * s21a[j] * OCX[EPpL][k] / (1.0f - s11a[j] * OCX[EPpL][k]);

                    OCX[ETyp][k] = i;
                    OCX[EPyL][k] = j1;
                    OCX[ETpy][k] = k1;

                    i = s12b[j] * s21a[j] * OCX[ETzp][k] / (e * (1.0f - OCX[EPzL][k] * s11b[j]));
                    j1 = s22b[j] + s12b[j] * s21b[j] * OCX[EPzL][k] / (1.0f - s11b[j] * OCX[EPzL][k]);
                    k1 = s12a[j] * s21b[j] * OCX[ETpz][k] / ((1.0f - OCX[EPzS][k] * s11b[j]) * pL);
                    l = s22a[j] + s12a[j] * s21a[j] * OCX[EPpL][k] / (1.0f - s11a[j] * OCX[EPpL][k]);

                    OCX[ETzp][k] = i;
                    OCX[EPzL][k] = j1;
                    OCX[ETpz][k] = k1;
                }
            }
            catch
            {
                throw new CalException("Deembedding Problem in cal class: Deemb_common");
            }
        }

        //S Parameter multiplication for 12T (Port1)
        private void Deemb_common_12Tquad(List<FloatComplex> s11a, List<FloatComplex> s12a, List<FloatComplex> s21a, List<FloatComplex> s22a,
                               List<FloatComplex> s11b, List<FloatComplex> s12b, List<FloatComplex> s21b, List<FloatComplex> s22b)
        {
            // Performs the same per-point deembedding as Deemb_common_quad, limited to the port
            // terms and the x path. EPpL is written last, so k1 and l both read its old value.
            try
            {
                for (int j = 0; j < NPoints; j++)
                {
                    int k = j;

                    FloatComplex c = OCX[EDp][k] * OCX[EPpS][k] - OCX[ETpp][k];
                    FloatComplex d = s11a[j] * s22a[j] - s21a[j] * s12a[j];

                    FloatComplex e = 1.0f - OCX[EPpS][k] * s11a[j];
                    FloatComplex f = (OCX[EDp][k] - c * s11a[j]) / e;
                    FloatComplex g = (s22a[j] - d * OCX[EPpS][k]) / e;
                    FloatComplex h = s21a[j] * s12a[j] * OCX[ETpp][k] / (e * e);

                    OCX[EDp][k] = f;
                    OCX[EPpS][k] = g;        //forward source match
                    OCX[ETpp][k] = h;         //forward tracking

                    FloatComplex i;  //forward tracking
                    FloatComplex j1; //forward load match
                    FloatComplex k1; //reverse tracking
                    FloatComplex l;

                    i = s12b[j] * s21a[j] * OCX[ETxp][k] / (e * (1.0f - OCX[EPxL][k] * s11b[j]));
                    j1 = s22b[j] + s12b[j] * s21b[j] * OCX[EPxL][k] / (1.0f - s11b[j] * OCX[EPxL][k]);
                    k1 = s12a[j] * s21b[j] * OCX[ETpx][k] / ((1.0f - OCX[EPxS][k] * s11b[j]) * (1.0f - OCX[EPpL][k] * s11a[j]));
                    l = s22a[j] + s12a[j] * s21a[j] * OCX[EPpL][k] / (1.0f - s11a[j] * OCX[EPpL][k]);

                    OCX[ETxp][k] = i;
                    OCX[EPxL][k] = j1;
                    OCX[ETpx][k] = k1;
                    OCX[EPpL][k] = l; 
                 }
            }
            catch
            {
                throw new CalException("Deembedding Problem in cal class: Deemb_common");
            }
        }
        #endregion

        /// <summary>
        /// Resamples each of the four S-parameter lists of myS2P from its own frequency list onto
        /// the frequency list of interpS2P with interpSpline, handling each parameter separately
        /// over the same two grids.
        /// </summary>
        private void s2PInterp(IMTS2PData myS2P, MTS2PData interpS2P)
        {
            interpSpline(myS2P.FreqList, interpS2P.FreqList, myS2P.S11, interpS2P.S11);
            interpSpline(myS2P.FreqList, interpS2P.FreqList, myS2P.S12, interpS2P.S12);
            interpSpline(myS2P.FreqList, interpS2P.FreqList, myS2P.S21, interpS2P.S21);
            interpSpline(myS2P.FreqList, interpS2P.FreqList, myS2P.S22, interpS2P.S22);
        }

        /// <summary>
        /// Reverses the port order of the two-port: reflections S11 and S22 trade places, and so do
        /// transmissions S12 and S21. Values are assigned by index, so each list of swappedS2P must
        /// already hold at least myS2P.NumPoints entries.
        /// </summary>
        private void s2PSwap(IMTS2PData myS2P, MTS2PData swappedS2P)
        {

            for (int i = 0; i < myS2P.NumPoints; i++)
            {
                swappedS2P.S11[i] = myS2P.S22[i];
                swappedS2P.S12[i] = myS2P.S21[i];
                swappedS2P.S21[i] = myS2P.S12[i];
                swappedS2P.S22[i] = myS2P.S11[i];
            }
        }

        #region ^^^4.1 Public Methods^^^

        /// <summary>
        /// Determines if it is an embed function, or a deembed function and chooses the deembed/embed 
        /// function as appropriate
        /// </summary>
        public void PerformEmbedDeembed(EmbedType myEMDE, CalType myType, CalPort calPort,
            IMTS2PData myS2PB, IMTS2PData myS2PC)
        {
            // Both networks are resampled onto a copy of Freq, so they share one frequency grid
            // before any embed or deembed routine indexes them point by point.
            List<double> freqList = new List<double>(Freq.ToArray());
            MTS2PData interpS2PB = new MTS2PData(freqList);
            s2PInterp(myS2PB, interpS2PB);
            MTS2PData interpS2PC = new MTS2PData(freqList);
            s2PInterp(myS2PC, interpS2PC);

            // Any EmbedType other than Deembed takes the embed branch. In both directions, P12T
            // selects the 12T routine, while P1 and LRL share the 1P routine. Any other CalType
            // dispatches nothing, yet copyOCXtoMT below still runs.
            if (myEMDE == EmbedType.Deembed)
            {
                if (myType == CalType.P12T)
                    Deembed2_12T(calPort, interpS2PB, interpS2PC);

                else if (myType == CalType.P1)
                    Deembed2_1P(calPort, interpS2PB, interpS2PC);

                else if(myType == CalType.LRL)
                    Deembed2_1P(calPort, interpS2PB, interpS2PC);

            }
            else
            {

                if (myType == CalType.P12T)
                    Embed2_12T(calPort, interpS2PB, interpS2PC);

                else if (myType == CalType.P1)
                    Embed2_1P(calPort, interpS2PB, interpS2PC);

                else if(myType == CalType.LRL)
                    Embed2_1P(calPort, interpS2PB, interpS2PC);
            }

            // Runs after either branch, once the selected routine has rewritten OCX.
            copyOCXtoMT();
        }


        /// <summary>
        /// Deembeds a device embedded on ports 1 and 2.
        /// </summary>
        public void Deembed_12T(CalPort calPort, IMTS2PData myS2P)
        {

            // Deembeds a single device from one side of the 12T setup. For Port2 the device
            // becomes network b, with an ideal thru as a; otherwise it is network a, with an ideal
            // thru as b. Any calPort other than Port2, not only Port1, takes the second
            // arrangement.
            List<FloatComplex> s11a = myS2P.S11;
            List<FloatComplex> s12a = myS2P.S12;
            List<FloatComplex> s21a = myS2P.S21;
            List<FloatComplex> s22a = myS2P.S22;

            List<FloatComplex> s11b = new List<FloatComplex>();
            List<FloatComplex> s12b = new List<FloatComplex>();
            List<FloatComplex> s21b = new List<FloatComplex>();
            List<FloatComplex> s22b = new List<FloatComplex>();

            // Builds the ideal thru and clears zero-magnitude transmission values from the device
            // lists; the device lists must hold at least NPoints entries.
            for (int i = 0; i < NPoints; i++)
            {
                s11b.Add(0);
                s12b.Add(1);
                s21b.Add(1);
                s22b.Add(0);

                if (NMathFunctions.Abs(s12a[i]) < System.Single.Epsilon)
                {
                    s12a[i] = new FloatComplex(1, 0);
                }
                if (NMathFunctions.Abs(s21a[i]) < System.Single.Epsilon)
                {
                    s21a[i] = new FloatComplex(1, 0);
                }
            }

            // For Port2 the device lists become network b, and network a is rebuilt from scratch
            // as an ideal thru of NPoints entries.
            if (calPort == CalPort.Port2)
            {
                s11b = myS2P.S11;
                s12b = myS2P.S12;
                s21b = myS2P.S21;
                s22b = myS2P.S22;

                s11a = new List<FloatComplex>();
                s12a = new List<FloatComplex>();
                s21a = new List<FloatComplex>();
                s22a = new List<FloatComplex>();


                for (int i = 0; i < NPoints; i++)
                {
                    s11a.Add(0);
                    s12a.Add(1);
                    s21a.Add(1);
                    s22a.Add(0);

                    if (NMathFunctions.Abs(s12b[i]) < System.Single.Epsilon)
                    {
                        s12b[i] = new FloatComplex(1, 0);
                    }
                    if (NMathFunctions.Abs(s21b[i]) < System.Single.Epsilon)
                    {
                        s21b[i] = new FloatComplex(1, 0);
                    }
                }
            }

            // Whichever arrangement was chosen, both networks are handed to Deemb_common in
            // a-then-b order.
            Deemb_common(
                s11a, s12a, s21a, s22a,
                s11b, s12b, s21b, s22b
                );
        }
        #endregion
    }
} //::: END NAMESPACE :::
