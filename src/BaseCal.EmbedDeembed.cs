/*
 * Adjusts the calibration terms stored in OCX, one point at a time over NPoints, so that a
 * two-port adapter given as S11, S12, S21 and S22 lists is either de-embedded from the correction
 * or embedded into it. The public methods take these lists from one or two IMTS2PData objects and
 * choose a slot for each adapter. A side with no adapter gets an identity adapter (reflections 0,
 * transmissions 1), and some methods move the adapter to the other slot when calPort is Port2. The
 * arithmetic runs in Deemb_common, Emb_common, or the inline loops of the 1P methods, and each one
 * overwrites OCX entries in place. In every loop shown, the first slot's lists act on OCX[S11],
 * OCX[S12], OCX[S21] and OCX[EP1L], the second slot's on OCX[6], OCX[7], OCX[8] and OCX[4], and
 * OCX[S22] and OCX[9] mix both. Every list must hold at least NPoints entries.
 */
using System;
using System.Collections.Generic;
using CenterSpace.NMath.Core;
using AC_MiddleTierPublic;
using AC_MiddleTierPublic.PostProcessing.Calibration;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        /// <summary>
        /// These are shared complex constants used as identity-adapter entries (1 for
        /// transmissions, 0 for reflections) and in the 1 - x denominators. Being static, they are
        /// common to every BaseCal instance.
        /// </summary>
        public static FloatComplex OneComplex = new FloatComplex(1, 0);
        public static FloatComplex ZeroComplex = new FloatComplex(0, 0);

        /// <summary>
        /// This enum defines characterization modes:  no characterization
        /// or characterization of port 1 or port 2.  Used to decide whether to characterize
        /// the VNA (not yet supported), DUT, or adapters, and avoids needing to pass a Boolean
        /// adapter flag in everywhere.
        /// </summary>
        public enum CharacterizeEnum
        {
            NoCharacterize,
            CharacterizeP1,
            CharacterizeP2
        }

        /// <summary>
        /// For a given set of 2P cal coefficients, it removes Adapter A
        /// and leaves Adapter B.
        /// 
        /// This utility function is used in a variety of cases to leave an
        /// adapter term over and above the cal terms.
        /// </summary>
        /// <param name="s11a"></param>
        /// <param name="s12a"></param>
        /// <param name="s21a"></param>
        /// <param name="s22a"></param>
        /// <param name="s11b"></param>
        /// <param name="s12b"></param>
        /// <param name="s21b"></param>
        /// <param name="s22b"></param>
        private void Deemb_common(List<FloatComplex> s11a, List<FloatComplex> s12a, List<FloatComplex> s21a, List<FloatComplex> s22a, List<FloatComplex> s11b, List<FloatComplex> s12b, List<FloatComplex> s21b, List<FloatComplex> s22b)
        {
            try
            {
                // Each point is handled on its own with index i1. A list shorter than NPoints
                // raises an index exception, which the catch below turns into a CalException.
                for (int i1 = 0; i1 < NPoints; i1++)
                {
                    int ii;

                    FloatComplex det;
                    FloatComplex a;
                    FloatComplex b;

                    ii = i1;
                    // det combines the three current first-group terms, a = s11a*s22a - s21a*s12a
                    // is the adapter's determinant, and b = 1 - OCX[S12]*s11a is the shared
                    // denominator. For the identity adapter, a = 0*0 - 1*1 = -1 and b = 1 -
                    // OCX[S12]*0 = 1.
                    det = OCX[S11][ii] * OCX[S12][ii] - OCX[S21][ii];
                    a = s11a[i1] * s22a[i1] - s21a[i1] * s12a[i1];
                    b = OneComplex - OCX[S12][ii] * s11a[i1];

                    FloatComplex det1;
                    FloatComplex a1;
                    FloatComplex b1;

                    // These are the same helpers for the second group, built from OCX[6], OCX[7],
                    // OCX[8] and adapter b.
                    det1 = OCX[6][ii] * OCX[7][ii] - OCX[8][ii];
                    a1 = s11b[i1] * s22b[i1] - s21b[i1] * s12b[i1];
                    b1 = OneComplex - OCX[7][ii] * s11b[i1];

                    FloatComplex NewS11a;
                    FloatComplex NewS12a;
                    FloatComplex NewS21a;

                    // Traced with the identity adapter: NewS11a = (OCX[S11] - det*0)/1, NewS12a =
                    // (0 + OCX[S12])/1 and NewS21a = 1*1*OCX[S21]/1, so the group comes back
                    // unchanged. If OCX[S12]*s11a equals 1, b is zero and these lines divide by
                    // zero.
                    NewS11a = (OCX[S11][ii] - det * s11a[i1]) / b;
                    NewS12a = (s22a[i1] - a * OCX[S12][ii]) / b;
                    NewS21a = s21a[i1] * s12a[i1] * OCX[S21][ii] / (b * b);

                    FloatComplex NewS11b;
                    FloatComplex NewS12b;
                    FloatComplex NewS21b;

                    // These mirror the first group's formulas, using det1, a1 and b1 with adapter
                    // b on OCX[6], OCX[7] and OCX[8].
                    NewS11b = (OCX[6][ii] - det1 * s11b[i1]) / b1;
                    NewS12b = (s22b[i1] - a1 * OCX[7][ii]) / b1;
                    NewS21b = s21b[i1] * s12b[i1] * OCX[8][ii] / (b1 * b1);

                    FloatComplex NewS21;
                    FloatComplex NewS22;
                    FloatComplex NewL10;
                    FloatComplex NewL11;

                    // The value later stored in OCX[S22] takes s21a from one adapter and s12b from
                    // the other, divided by one denominator from each side. The value for OCX[4]
                    // depends on adapter b only. With identity on both sides the product is
                    // OCX[S22]*1*1/(1*1), so nothing changes.
                    NewS21 = s12b[i1] * s21a[i1] * OCX[S22][ii] / ((OneComplex - OCX[S12][ii] * s11a[i1]) * (OneComplex - OCX[4][ii] * s11b[i1]));
                    NewS22 = s22b[i1] + s12b[i1] * s21b[i1] * OCX[4][ii] / (OneComplex - s11b[i1] * OCX[4][ii]);

                    // This is the counterpart pair. The value for OCX[9] mixes s12a with s21b,
                    // while the value for OCX[EP1L] depends on adapter a only.
                    NewL10 = s12a[i1] * s21b[i1] * OCX[9][ii] / ((OneComplex - OCX[7][ii] * s11b[i1]) * (OneComplex - OCX[EP1L][ii] * s11a[i1]));
                    NewL11 = s22a[i1] + s12a[i1] * s21a[i1] * OCX[EP1L][ii] / (OneComplex - s11a[i1] * OCX[EP1L][ii]);

                    // All ten new values are computed from the old terms before any is stored.
                    // Writing early would feed updated terms into formulas that expect the
                    // originals. Note that NewS21 goes into OCX[S22] and NewS22 into OCX[4].
                    OCX[S11][ii] = NewS11a;
                    OCX[S12][ii] = NewS12a;
                    OCX[S21][ii] = NewS21a;
                    OCX[S22][ii] = NewS21;
                    OCX[4][ii] = NewS22;
                    OCX[6][ii] = NewS11b;
                    OCX[7][ii] = NewS12b;
                    OCX[8][ii] = NewS21b;
                    OCX[9][ii] = NewL10;
                    OCX[EP1L][ii] = NewL11;
                }
            }
            catch
            {
                // Any exception from the loop, such as an index past the end of a short list, is
                // replaced by this CalException with a fixed message.
                throw new CalException("Deembedding Problem in cal class: Deemb_common");
            }
        }

        /// <summary>
        /// Removes adapter b from the first group and adapter c from the second, assigning each OCX
        /// term directly instead of through temporaries. Each statement therefore reads whatever
        /// the earlier statements for the same point have already stored.
        /// </summary>
        private void Deemb_common_orig(List<FloatComplex> s11b, List<FloatComplex> s12b, List<FloatComplex> s21b, List<FloatComplex> s22b, List<FloatComplex> s11c, List<FloatComplex> s12c, List<FloatComplex> s21c, List<FloatComplex> s22c)
        {
            try
            {
                for (int i1 = 0; i1 < NPoints; i1++)
                {
                    int ii;

                    FloatComplex det1;
                    FloatComplex a;
                    FloatComplex b;

                    ii = i1;
                    det1 = OCX[S11][ii] * OCX[S12][ii] - OCX[S21][ii];
                    a = s11b[i1] * s22b[i1] - s21b[i1] * s12b[i1];
                    b = OneComplex - OCX[S12][ii] * s11b[i1];

                    OCX[S11][ii] = (OCX[S11][ii] - det1 * s11b[i1]) / b;
                    OCX[S12][ii] = (s22b[i1] - a * OCX[S12][ii]) / b;
                    OCX[S21][ii] = s21b[i1] * s12b[i1] * OCX[S21][ii] / (b * b);
                    // OCX[S22] is computed while OCX[4] still holds its old value. The next
                    // statement replaces OCX[4] only afterwards.
                    OCX[S22][ii] = s21c[i1] * s21b[i1] * OCX[S22][ii] / ((OneComplex - s11b[i1] * OCX[S12][ii]) *
                        (OneComplex - s22c[i1] * OCX[4][ii]));
                    OCX[4][ii] = s11c[i1] + s21c[i1] * s12c[i1] * OCX[4][ii] / (OneComplex - s22c[i1] * OCX[4][ii]);

                    FloatComplex det;
                    FloatComplex a1;
                    FloatComplex b1;
                    // The second group's helpers are formed only after the first group's terms for
                    // this point have been rewritten.
                    det = OCX[6][ii] * OCX[7][ii] - OCX[8][ii];
                    a1 = s11c[i1] * s22c[i1] - s21c[i1] * s12c[i1];
                    b1 = OneComplex - OCX[7][ii] * s11c[i1];
                    OCX[6][ii] = (OCX[6][ii] - det * s11c[i1]) / b1;
                    OCX[7][ii] = (s22c[i1] - a1 * OCX[7][ii]) / b1;
                    OCX[8][ii] = s21c[i1] * s12c[i1] * OCX[8][ii] / (b1 * b1);
                    // OCX[9] reads OCX[EP1L] before the following statement overwrites it.
                    OCX[9][ii] = s21c[i1] * s21b[i1] * OCX[9][ii] / ((OneComplex - s11b[i1] * OCX[7][ii]) * (OneComplex - s22c[i1] * OCX[EP1L][ii]));
                    OCX[EP1L][ii] = s11b[i1] + s21b[i1] * s12b[i1] * OCX[EP1L][ii] / (OneComplex - s22b[i1] * OCX[EP1L][ii]);
                }
            }
            catch
            {
                // A failure here raises a CalException with the same message text as Deemb_common.
                throw new CalException("Deembedding Problem in cal class: Deemb_common");
            }
        }

        /// <summary>
        /// We are Deembedding a dut, so we want the reverse of the error terms of both adapters and
        /// we want the other adapter terms left over.  
        /// </summary>
        /// <param name="calPort"></param>
        /// <param name="myS2P"></param>
        /// <param name="myS2P2"></param>
        public void Deembed2_12T(MTEnum.CalPort calPort, IMTS2PData myS2P, IMTS2PData myS2P2)
        {
            List<FloatComplex> s11a;
            List<FloatComplex> s12a;
            List<FloatComplex> s21a;
            List<FloatComplex> s22a;
            List<FloatComplex> s11b;
            List<FloatComplex> s12b;
            List<FloatComplex> s21b;
            List<FloatComplex> s22b;

            // myS2P becomes adapter a in the first slot and myS2P2 adapter b in the second. No
            // identity padding or port swap is applied.
            s11a = myS2P.S11;
            s12a = myS2P.S12;
            s21a = myS2P.S21;
            s22a = myS2P.S22;
            s11b = myS2P2.S11;
            s12b = myS2P2.S12;
            s21b = myS2P2.S21;
            s22b = myS2P2.S22;
            // Single.Epsilon is the smallest positive float, so only transmission entries with
            // magnitude zero, or below that tiny value, are set to 1+0j. The replacements are
            // written into the lists returned by myS2P and myS2P2, and reflections are left as
            // they are.
            for (int i = 0; i < NPoints; i++)
            {
                // deal with k <= 0
                if (NMathFunctions.Abs(s12a[i]) < Single.Epsilon)
                    s12a[i] = new FloatComplex(1f, 0f);
                if (NMathFunctions.Abs(s21a[i]) < Single.Epsilon)
                    s21a[i] = new FloatComplex(1f, 0f);
                if (NMathFunctions.Abs(s12b[i]) < Single.Epsilon)
                    s12b[i] = new FloatComplex(1f, 0f);
                if (NMathFunctions.Abs(s21b[i]) < Single.Epsilon)
                    s21b[i] = new FloatComplex(1f, 0f);
            }
            // Deemb_common then rewrites all ten OCX terms for each point using both adapters.
            Deemb_common(s11a, s12a, s21a, s22a, s11b, s12b, s21b, s22b);
        }

        /// <summary>
        /// This is come code to be use for embedding an adapter where we may
        /// have more than two cal terms, which can happen, e.g., for adapters
        /// between a DUT and cal devices.
        /// 
        /// This is different than the main use of this function when we have two
        /// adapters to remove, because we have two sets of error terms to remove
        /// which requires calling a different version of the function.
        /// </summary>
        /// <param name="calPort"></param>
        /// <param name="myS2P"></param>
        public void Embed_12T(MTEnum.CalPort calPort, IMTS2PData myS2P)
        {
            List<FloatComplex> s11a;
            List<FloatComplex> s12a;
            List<FloatComplex> s21a;
            List<FloatComplex> s22a;
            List<FloatComplex> s11b;
            List<FloatComplex> s12b;
            List<FloatComplex> s21b;
            List<FloatComplex> s22b;

            // By default the single adapter sits in the first slot, where it acts on OCX[S11],
            // OCX[S12], OCX[S21] and OCX[EP1L].
            s11a = myS2P.S11;
            s12a = myS2P.S12;
            s21a = myS2P.S21;
            s22a = myS2P.S22;

            // New second-slot lists are built as an identity adapter, so Emb_common leaves the
            // second group unchanged (see the trace there).
            s11b = new List<FloatComplex>();
            s12b = new List<FloatComplex>();
            s21b = new List<FloatComplex>();
            s22b = new List<FloatComplex>();

            // this is a trick to avoid duplicating code.
            for (int i = 0; i < NPoints; i++)
            {
                // Each point gets identity entries: 0 for reflections and 1 for transmissions. In
                // the same pass, zero-magnitude transmissions of myS2P are set to 1.
                s11b.Add(ZeroComplex);
                s12b.Add(OneComplex);
                s21b.Add(OneComplex);
                s22b.Add(ZeroComplex);

                // deal with k <= 0
                if (NMathFunctions.Abs(s12a[i]) < Single.Epsilon)
                    s12a[i] = new FloatComplex(1f, 0f);
                if (NMathFunctions.Abs(s21a[i]) < Single.Epsilon)
                    s21a[i] = new FloatComplex(1f, 0f);
            }

            // According to definition of embed for mixed mode, we want to flip
            // things around for Port2
            if (calPort == MTEnum.CalPort.Port2)
            {
                // assign to temporary variables
                s11b = s11a;
                // For Port2 the adapter lists move to the second slot, acting on OCX[6], OCX[7],
                // OCX[8] and OCX[4]. The identity lists built above are dropped.
                s12b = s12a;
                s21b = s21a;
                s22b = s22a;

                // and just assign zeros and ones to s-parameter vectors
                s11a = new List<FloatComplex>();
                s12a = new List<FloatComplex>();
                s21a = new List<FloatComplex>();
                s22a = new List<FloatComplex>();

                // A fresh identity fills the first slot. The zero-transmission check is run again
                // on the adapter lists now in the second slot.
                for (int i = 0; i < NPoints; i++)
                {
                    s11a.Add(ZeroComplex);
                    s12a.Add(OneComplex);
                    s21a.Add(OneComplex);
                    s22a.Add(ZeroComplex);

                    // deal with k <= 0
                    if (NMathFunctions.Abs(s12b[i]) < Single.Epsilon)
                        s12b[i] = new FloatComplex(1f, 0f);
                    if (NMathFunctions.Abs(s21b[i]) < Single.Epsilon)
                        s21b[i] = new FloatComplex(1f, 0f);
                }
            }
            // The eight lists go to Emb_common in slot order: first slot, then second.
            Emb_common(s11a, s12a, s21a, s22a, s11b, s12b, s21b, s22b);
        }

        /// <summary>
        /// Embeds adapter a into the first group and adapter b into the second at each point. Where
        /// Deemb_common divides by 1 - x*s11, the denominators here take the form x*s11 - a, with a
        /// the adapter's determinant.
        /// </summary>
        private void Emb_common(List<FloatComplex> s11a, List<FloatComplex> s12a, List<FloatComplex> s21a, List<FloatComplex> s22a, List<FloatComplex> s11b, List<FloatComplex> s12b, List<FloatComplex> s21b, List<FloatComplex> s22b)
        {
            try
            {
                for (int i1 = 0; i1 < NPoints; i1++)
                {
                    int ii;

                    FloatComplex det;
                    FloatComplex a;
                    FloatComplex b;

                    ii = i1;
                    // Identity trace: a = 0*0 - 1*1 = -1 and b = OCX[S12]*0 - (-1) = 1. So NewS11a
                    // = (0 + OCX[S11])/1, NewS12a = (OCX[S12] - 0)/1 and NewS21a = OCX[S21], which
                    // is why an identity leaves a slot's terms unchanged.
                    det = OCX[S11][ii] * OCX[S12][ii] - OCX[S21][ii];
                    a = s11a[i1] * s22a[i1] - s21a[i1] * s12a[i1];
                    b = OCX[S12][ii] * s11a[i1] - a;

                    FloatComplex det1;
                    FloatComplex a1;
                    FloatComplex b1;

                    // These are the same helpers for the second group and adapter b. For the
                    // identity, a1 = -1 and b1 = 1.
                    det1 = OCX[6][ii] * OCX[7][ii] - OCX[8][ii];
                    a1 = s11b[i1] * s22b[i1] - s21b[i1] * s12b[i1];
                    b1 = OCX[7][ii] * s11b[i1] - a1;

                    FloatComplex NewS11a;
                    FloatComplex NewS12a;
                    FloatComplex NewS21a;

                    NewS11a = (det * s11a[i1] - a * OCX[S11][ii]) / b;
                    NewS12a = (OCX[S12][ii] - s22a[i1]) / b;
                    NewS21a = s21a[i1] * s12a[i1] * OCX[S21][ii] / (b * b);

                    FloatComplex NewS11b;
                    FloatComplex NewS12b;
                    FloatComplex NewS21b;

                    NewS11b = (det1 * s11b[i1] - a1 * OCX[6][ii]) / b1;
                    NewS12b = (OCX[7][ii] - s22b[i1]) / b1;
                    NewS21b = s21b[i1] * s12b[i1] * OCX[8][ii] / (b1 * b1);

                    FloatComplex NewS21;
                    FloatComplex NewS22;
                    FloatComplex NewL10;
                    FloatComplex NewL11;
                    // With identity on both sides each denominator factor is 0 + 1, so OCX[S22]
                    // stays the same. NewS22 = (OCX[4] - 0)/(0 + 1) is also unchanged, and the
                    // same holds for NewL10 and NewL11. A real adapter in only one slot changes
                    // only the factors that come from that slot.
                    NewS21 = s21b[i1] * s12a[i1] * OCX[S22][ii] /
                        ((OCX[S12][ii] * s11a[i1] - a) * (OCX[4][ii] * s11b[i1] - a1));
                    NewS22 = (OCX[4][ii] - s22b[i1]) / (s11b[i1] * OCX[4][ii] - a1);
                    NewL10 = s21a[i1] * s12b[i1] * OCX[9][ii] /
                        ((OCX[7][ii] * s11b[i1] - a1) * (OCX[EP1L][ii] * s11a[i1] - a));
                    NewL11 = (OCX[EP1L][ii] - s22a[i1]) / (s11a[i1] * OCX[EP1L][ii] - a);

                    // Values are stored only after all ten are computed, so no formula in this
                    // point reads an already-updated term.
                    OCX[S11][ii] = NewS11a;
                    OCX[S12][ii] = NewS12a;
                    OCX[S21][ii] = NewS21a;
                    OCX[S22][ii] = NewS21;
                    OCX[4][ii] = NewS22;

                    OCX[6][ii] = NewS11b;
                    OCX[7][ii] = NewS12b;
                    OCX[8][ii] = NewS21b;
                    OCX[9][ii] = NewL10;
                    OCX[EP1L][ii] = NewL11;
                }
            }
            catch
            {
                // Any exception from the loop is replaced by this CalException with a fixed
                // message.
                throw new CalException("Embedding Problem in cal class: Emb_common");
            }
        }

        /// <summary>
        /// For an adapter removal, if we are embedding an adapter, we can just
        /// use the first cal terms.  If we are deembedding an adapter, then we must
        /// remove the adapter that we have non-zero cal terms for, and replace it
        /// with zeros and ones.
        /// </summary>
        /// <param name="calPort"></param>
        /// <param name="myS2P"></param>
        /// <param name="myS2P2"></param>
        public void Embed2_12T(MTEnum.CalPort calPort, IMTS2PData myS2P, IMTS2PData myS2P2)
        {
            List<FloatComplex> s11a;
            List<FloatComplex> s12a;
            List<FloatComplex> s21a;
            List<FloatComplex> s22a;
            List<FloatComplex> s11b;
            List<FloatComplex> s12b;
            List<FloatComplex> s21b;
            List<FloatComplex> s22b;

            // myS2P fills the first slot and myS2P2 the second, with no identity padding or swap.
            s11a = myS2P.S11;
            s12a = myS2P.S12;
            s21a = myS2P.S21;
            s22a = myS2P.S22;
            s11b = myS2P2.S11;
            s12b = myS2P2.S12;
            s21b = myS2P2.S21;
            s22b = myS2P2.S22;
            // As in Deembed2_12T, zero-magnitude transmissions in both adapters become 1+0j,
            // written into the lists from myS2P and myS2P2.
            for (int i = 0; i < NPoints; i++)
            {
                // deal with k <= 0
                if (NMathFunctions.Abs(s12a[i]) < Single.Epsilon)
                    s12a[i] = new FloatComplex(1f, 0f);
                if (NMathFunctions.Abs(s21a[i]) < Single.Epsilon)
                    s21a[i] = new FloatComplex(1f, 0f);
                if (NMathFunctions.Abs(s12b[i]) < Single.Epsilon)
                    s12b[i] = new FloatComplex(1f, 0f);
                if (NMathFunctions.Abs(s21b[i]) < Single.Epsilon)
                    s21b[i] = new FloatComplex(1f, 0f);
            }
            // Emb_common applies both adapters to OCX in place.
            Emb_common(s11a, s12a, s21a, s22a, s11b, s12b, s21b, s22b);
        }

        /// <summary>
        /// Removes one adapter with its own inline loop instead of Deemb_common. By default the
        /// adapter is in the first slot and an identity in the second; for Port2 they swap. There
        /// is no zero-transmission guard and no try/catch, so exceptions propagate unchanged.
        /// </summary>
        public void Deembed_1P(MTEnum.CalPort calPort, IMTS2PData myS2P)
        {
            List<FloatComplex> s11;
            List<FloatComplex> s12;
            List<FloatComplex> s21;
            List<FloatComplex> s22;
            List<FloatComplex> s11a;
            List<FloatComplex> s12a;
            List<FloatComplex> s21a;
            List<FloatComplex> s22a;
            FloatComplex det;
            FloatComplex a;
            FloatComplex b;
            int i;

            // By default s11 to s22 hold the adapter, acting on the first group.
            s11 = myS2P.S11;
            s12 = myS2P.S12;
            s21 = myS2P.S21;
            s22 = myS2P.S22;

            s11a = new List<FloatComplex>();
            s12a = new List<FloatComplex>();
            s21a = new List<FloatComplex>();
            s22a = new List<FloatComplex>();

            // this is a trick to avoid duplicating code.
            for (int i2 = 0; i2 < NPoints; i2++)
            {
                // s11a to s22a start as the identity, so the second group is left unchanged unless
                // Port2 moves the adapter there.
                s11a.Add(ZeroComplex);
                s12a.Add(OneComplex);
                s21a.Add(OneComplex);
                s22a.Add(ZeroComplex);
            }

            // According to definition of embed for mixed mode, we want to flip
            // things around for Port2
            if (calPort == MTEnum.CalPort.Port2)
            {
                // assign to temporary variables
                s11a = myS2P.S11;
                // For Port2 the adapter lists go into s11a to s22a and a new identity into s11 to
                // s22. This reverses which group is changed.
                s12a = myS2P.S12;
                s21a = myS2P.S21;
                s22a = myS2P.S22;

                // and just assign zeros and ones to s-parameter vectors
                s11 = new List<FloatComplex>();
                s12 = new List<FloatComplex>();
                s21 = new List<FloatComplex>();
                s22 = new List<FloatComplex>();

                for (int j = 0; j < NPoints; j++)
                {
                    s11.Add(ZeroComplex);
                    s12.Add(OneComplex);
                    s21.Add(OneComplex);
                    s22.Add(ZeroComplex);
                }
            }

            // The loop runs over NPoints; both slot lists must hold at least that many entries.
            for (int i1 = 0; i1 < NPoints; i1++)
            {
                i = i1;
                // The first-group formulas match Deemb_common, with s11 to s22 as the adapter.
                det = OCX[S11][i] * OCX[S12][i] - OCX[S21][i];
                a = s11[i1] * s22[i1] - s21[i1] * s12[i1];
                b = OneComplex - OCX[S12][i] * s11[i1];

                OCX[S11][i] = (OCX[S11][i] - det * s11[i1]) / b;
                OCX[S12][i] = (s22[i1] - a * OCX[S12][i]) / b;
                OCX[S21][i] = s21[i1] * s12[i1] * OCX[S21][i] / (b * b);
                // OCX[S22] reuses b from the first group and divides by 1 - s11a*OCX[4] while
                // OCX[4] is still old. It must stay ahead of the next statement, which overwrites
                // OCX[4].
                OCX[S22][i] = s12a[i1] * s21[i1] * OCX[S22][i] / (b * (OneComplex - s11a[i1] * OCX[4][i]));
                // With the identity in the second slot this is 0 + 1*1*OCX[4]/(1 - 0), which
                // equals OCX[4].
                OCX[4][i] = s22a[i1] + s21a[i1] * s12a[i1] * OCX[4][i] / (OneComplex - s11a[i1] * OCX[4][i]);

                FloatComplex det1;
                FloatComplex a1;
                FloatComplex b1;
                // The second-group helpers use s11a to s22a; with the identity, a1 = -1 and b1 =
                // 1.
                det1 = OCX[6][i] * OCX[7][i] - OCX[8][i];
                a1 = s11a[i1] * s22a[i1] - s21a[i1] * s12a[i1];
                b1 = OneComplex - OCX[7][i] * s11a[i1];
                OCX[6][i] = (OCX[6][i] - det1 * s11a[i1]) / b1;
                OCX[7][i] = (s22a[i1] - a1 * OCX[7][i]) / b1;
                OCX[8][i] = s21a[i1] * s12a[i1] * OCX[8][i] / (b1 * b1);
                // OCX[9] reuses b1 and reads OCX[EP1L] before the next statement replaces it.
                OCX[9][i] = s21a[i1] * s12[i1] * OCX[9][i] / (b1 * (OneComplex - s11[i1] * OCX[EP1L][i]));
                // OCX[EP1L] depends only on the first-slot lists, matching the grouping used in
                // Deemb_common.
                OCX[EP1L][i] = s22[i1] + s21[i1] * s12[i1] * OCX[EP1L][i] / (OneComplex - s11[i1] * OCX[EP1L][i]);
            }
        }

        /// <summary>
        /// Runs the same inline loop as Deembed_1P, but with both adapters supplied. myS2P fills
        /// the first slot and myS2P2 the second, with no swap, zero guard or try/catch.
        /// </summary>
        public void Deembed2_1P(MTEnum.CalPort calPort, IMTS2PData myS2P, IMTS2PData myS2P2)
        {
            List<FloatComplex> s11;
            List<FloatComplex> s12;
            List<FloatComplex> s21;
            List<FloatComplex> s22;
            List<FloatComplex> s11a;
            List<FloatComplex> s12a;
            List<FloatComplex> s21a;
            List<FloatComplex> s22a;
            FloatComplex det;
            FloatComplex a;
            FloatComplex b;
            int i;

            s11 = myS2P.S11;
            s12 = myS2P.S12;
            s21 = myS2P.S21;
            s22 = myS2P.S22;
            s11a = myS2P2.S11;
            s12a = myS2P2.S12;
            s21a = myS2P2.S21;
            s22a = myS2P2.S22;
            // Each point reads s11 to s22 from myS2P and s11a to s22a from myS2P2.
            for (int i1 = 0; i1 < NPoints; i1++)
            {
                i = i1;
                det = OCX[S11][i] * OCX[S12][i] - OCX[S21][i];
                a = s11[i1] * s22[i1] - s21[i1] * s12[i1];
                b = OneComplex - OCX[S12][i] * s11[i1];

                OCX[S11][i] = (OCX[S11][i] - det * s11[i1]) / b;
                OCX[S12][i] = (s22[i1] - a * OCX[S12][i]) / b;
                OCX[S21][i] = s21[i1] * s12[i1] * OCX[S21][i] / (b * b);
                // OCX[S22] reads the old OCX[4] before the next statement rewrites it.
                OCX[S22][i] = s12a[i1] * s21[i1] * OCX[S22][i] / (b * (OneComplex - s11a[i1] * OCX[4][i]));
                OCX[4][i] = s22a[i1] + s21a[i1] * s12a[i1] * OCX[4][i] / (OneComplex - s11a[i1] * OCX[4][i]);

                FloatComplex det1;
                FloatComplex a1;
                FloatComplex b1;

                det1 = OCX[6][i] * OCX[7][i] - OCX[8][i];
                a1 = s11a[i1] * s22a[i1] - s21a[i1] * s12a[i1];
                b1 = OneComplex - OCX[7][i] * s11a[i1];

                // The second group is transformed by myS2P2 using det1, a1 and b1.
                OCX[6][i] = (OCX[6][i] - det1 * s11a[i1]) / b1;
                OCX[7][i] = (s22a[i1] - a1 * OCX[7][i]) / b1;
                OCX[8][i] = s21a[i1] * s12a[i1] * OCX[8][i] / (b1 * b1);
                // OCX[9] reads the old OCX[EP1L] before the next statement rewrites it.
                OCX[9][i] = s21a[i1] * s12[i1] * OCX[9][i] / (b1 * (OneComplex - s11[i1] * OCX[EP1L][i]));
                OCX[EP1L][i] = s22[i1] + s21[i1] * s12[i1] * OCX[EP1L][i] / (OneComplex - s11[i1] * OCX[EP1L][i]);
            }
        }

        /// <summary>
        /// Embedding parameters of an adapter
        /// </summary>
        /// <param name="myS2P"></param>
        public void Embed_1P(MTEnum.CalPort calPort, IMTS2PData myS2P)
        {
            List<FloatComplex> s11a;
            List<FloatComplex> s12a;
            List<FloatComplex> s21a;
            List<FloatComplex> s22a;
            List<FloatComplex> s11;
            List<FloatComplex> s12;
            List<FloatComplex> s21;
            List<FloatComplex> s22;

            // myS2P starts in the first slot, given to Emb_common as s11a to s22a. Unlike
            // Embed_12T, zero transmissions are not replaced here.
            s11a = myS2P.S11;
            s12a = myS2P.S12;
            s21a = myS2P.S21;
            s22a = myS2P.S22;

            s11 = new List<FloatComplex>();
            s12 = new List<FloatComplex>();
            s21 = new List<FloatComplex>();
            s22 = new List<FloatComplex>();

            // this is a trick to avoid duplicating code.
            for (int i = 0; i < NPoints; i++)
            {
                // The second slot starts as the identity adapter, which leaves OCX[6], OCX[7],
                // OCX[8] and OCX[4] unchanged.
                s11.Add(ZeroComplex);
                s12.Add(OneComplex);
                s21.Add(OneComplex);
                s22.Add(ZeroComplex);
            }

            // According to definition of embed for mixed mode, we want to flip
            // things around for Port2
            if (calPort == MTEnum.CalPort.Port2)
            {
                // assign to temporary variables
                s11 = myS2P.S11;
                // For Port2 the adapter moves to the second slot and a new identity fills the
                // first.
                s12 = myS2P.S12;
                s21 = myS2P.S21;
                s22 = myS2P.S22;

                // and just assign zeros and ones to s-parameter vectors
                s11a = new List<FloatComplex>();
                s12a = new List<FloatComplex>();
                s21a = new List<FloatComplex>();
                s22a = new List<FloatComplex>();

                for (int i = 0; i < NPoints; i++)
                {
                    s11a.Add(ZeroComplex);
                    s12a.Add(OneComplex);
                    s21a.Add(OneComplex);
                    s22a.Add(ZeroComplex);
                }
            }
            // The first four lists go to Emb_common's first slot and the last four to its second.
            Emb_common(s11a, s12a, s21a, s22a, s11, s12, s21, s22);
        }

        /// <summary>
        /// Try to avoid duplicating this code, a common idiom
        /// </summary>
        /// <param name="ixbin"></param>
        /// <param name="npts"></param>
        protected void initListLoad(List<int> ixbin, int npts)
        {
            // Appends npts zeros after whatever ixbin already holds; the list is not cleared
            // first, and an npts of zero or less adds nothing.
            for (int i = 0; i < npts; i++)
                ixbin.Add(0);
        }

        /// <summary>
        /// For an adapter removal, if we are embedding an adapter, we can just
        /// use the first cal terms.  If we are deembedding an adapter, then we must
        /// remove the adapter that we have non-zero cal terms for, and replace it
        /// with zeros and ones.
        /// </summary>
        /// <param name="calPort"></param>
        /// <param name="myS2P"></param>
        /// <param name="myS2P2"></param>
        public void Embed2_1P(MTEnum.CalPort calPort, IMTS2PData myS2P, IMTS2PData myS2P2)
        {
            List<FloatComplex> s11a;
            List<FloatComplex> s12a;
            List<FloatComplex> s21a;
            List<FloatComplex> s22a;
            List<FloatComplex> s11;
            List<FloatComplex> s12;
            List<FloatComplex> s21;
            List<FloatComplex> s22;

            // myS2P fills the first slot and myS2P2 the second, the same order as Embed2_12T but
            // without the zero-transmission guard.
            s11a = myS2P.S11;
            s12a = myS2P.S12;
            s21a = myS2P.S21;
            s22a = myS2P.S22;
            s11 = myS2P2.S11;
            s12 = myS2P2.S12;
            s21 = myS2P2.S21;
            s22 = myS2P2.S22;
            Emb_common(s11a, s12a, s21a, s22a, s11, s12, s21, s22);
        }
    }
}
