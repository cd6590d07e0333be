/*
 * Cascades two four-port networks, A and B, point by point with the block form of the star
 * product, keeping each network's sixteen terms as four 2x2 complex blocks. Both star4 overloads
 * load these blocks from the shared A* and B* arrays and can first replace a network's blocks by
 * the results of the inversion formulas. They then write the cascaded blocks back to shared
 * arrays: the ranged overload overwrites B at indices taken from m_freqMap, and the flag-pair
 * overload fills C over the first ede_points entries. Every 2x2 inverse goes through
 * myMatrixInverse, which swaps a singular matrix for a fixed tiny one so that inversion still
 * returns a matrix. init_EDE2_12TQuad sets the index fields EDp through EPxS for a selected pair
 * of ports.
 */
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        /// <summary>
        /// Picks one of six cases by comparing myCalPorts with ED3, ET31, ET32, EX23, ED4 and EX14
        /// cast to CalPort, then picks which of that case's two accepted ports is the p side from
        /// myEDEPort, and sets the eight index fields. If myCalPorts matches none of the six, or
        /// myEDEPort is not one of the two ports its case accepts, every field keeps its earlier
        /// value.
        /// </summary>
        void init_EDE2_12TQuad(AC_MiddleTierPublic.MTEnum.CalPort myEDEPort, AC_MiddleTierPublic.MTEnum.CalPort myCalPorts)
        {
            if (myCalPorts == (AC_MiddleTierPublic.MTEnum.CalPort)ED3)
            {
                if (myEDEPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_CalPort_port1)
                {
                    // The p-side values depend on myEDEPort alone and are the same in every case:
                    // port 1 gets 0, 1, 2 and EP1L, port 2 gets 6, 7, 8 and 4, port 3 gets ED3,
                    // EP3S, 17 and EP3L, and port 4 gets ED4, EP4S, ET44 and EP4L.
                    EDp = 0;
                    EPpS = 1;
                    ETpp = 2;
                    EPpL = EP1L;
                    // ETpx and ETxp are the only values that belong to the case itself, and the
                    // other branch of the same case swaps them; EPxL and EPxS take the other
                    // port's p-side EPpL and EPpS values, so the two branches of each case mirror
                    // each other.
                    ETpx = 9;
                    ETxp = 3;
                    EPxL = 4;
                    EPxS = 7;
                }
                else if (myEDEPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_CalPort_port2)
                {
                    // Mirror of the port 1 branch above: ETpx and ETxp trade the values 9 and 3,
                    // and the x side now holds port 1's EP1L and 1.
                    EDp = 6;
                    EPpS = 7;
                    ETpp = 8;
                    EPpL = 4;
                    ETpx = 3;
                    ETxp = 9;
                    EPxL = EP1L;
                    EPxS = 1;
                }
            }
            else if (myCalPorts == (AC_MiddleTierPublic.MTEnum.CalPort)ET31)
            {
                if (myEDEPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_CalPort_port1)
                {
                    EDp = 0;
                    EPpS = 1;
                    ETpp = 2;
                    EPpL = EP1L;
                    ETpx = 15;
                    ETxp = ET31;
                    EPxL = EP3L;
                    EPxS = EP3S;
                }
                else if (myEDEPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_CalPort_port3)
                {
                    EDp = ED3;
                    EPpS = EP3S;
                    ETpp = 17;
                    EPpL = EP3L;
                    ETpx = ET31;
                    ETxp = 15;
                    EPxL = EP1L;
                    EPxS = 1;
                }
            }
            else if (myCalPorts == (AC_MiddleTierPublic.MTEnum.CalPort)ET32)
            {
                if (myEDEPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_CalPort_port1)
                {
                    EDp = 0;
                    EPpS = 1;
                    ETpp = 2;
                    EPpL = EP1L;
                    ETpx = ET14;
                    ETxp = ET41;
                    EPxL = EP4L;
                    EPxS = EP4S;
                }
                else if (myEDEPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_CalPort_port4)
                {
                    EDp = ED4;
                    EPpS = EP4S;
                    ETpp = ET44;
                    EPpL = EP4L;
                    ETpx = ET41;
                    ETxp = ET14;
                    EPxL = EP1L;
                    EPxS = 1;
                }
            }
            else if (myCalPorts == (AC_MiddleTierPublic.MTEnum.CalPort)EX23)
            {
                if (myEDEPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_CalPort_port2)
                {
                    EDp = 6;
                    EPpS = 7;
                    ETpp = 8;
                    EPpL = 4;
                    ETpx = ET23;
                    ETxp = ET32;
                    EPxL = EP3L;
                    EPxS = EP3S;
                }
                else if (myEDEPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_CalPort_port3)
                {
                    EDp = ED3;
                    EPpS = EP3S;
                    ETpp = 17;
                    EPpL = EP3L;
                    ETpx = ET32;
                    ETxp = ET23;
                    EPxL = 4;
                    EPxS = 7;
                }
            }
            else if (myCalPorts == (AC_MiddleTierPublic.MTEnum.CalPort)ED4)
            {
                if (myEDEPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_CalPort_port2)
                {
                    EDp = 6;
                    EPpS = 7;
                    ETpp = 8;
                    EPpL = 4;
                    ETpx = ET24;
                    ETxp = ET42;
                    EPxL = EP4L;
                    EPxS = EP4S;
                }
                else if (myEDEPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_CalPort_port4)
                {
                    EDp = ED4;
                    EPpS = EP4S;
                    ETpp = ET44;
                    EPpL = EP4L;
                    ETpx = ET42;
                    ETxp = ET24;
                    EPxL = 4;
                    EPxS = 7;
                }
            }
            else if (myCalPorts == (AC_MiddleTierPublic.MTEnum.CalPort)EX14)
            {
                if (myEDEPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_CalPort_port3)
                {
                    EDp = ED3;
                    EPpS = EP3S;
                    ETpp = 17;
                    EPpL = EP3L;
                    ETpx = ET34;
                    ETxp = ET43;
                    EPxL = EP4L;
                    EPxS = EP4S;
                }
                else if (myEDEPort == AC_MiddleTierPublic.MTEnum.CalPort.NA_CalPort_port4)
                {
                    EDp = ED4;
                    EPpS = EP4S;
                    ETpp = ET44;
                    EPpL = EP4L;
                    ETpx = ET43;
                    ETxp = ET34;
                    EPxL = EP3L;
                    EPxS = EP3S;
                }
            }
        }

        /// <summary>
        /// Cascade data from S and then set into SA, SB locations
        /// </summary>
        /// <param name="invA">Inverse data flag for A</param>
        public void star4_PP(AC_MiddleTierPublic.PostProcessing.Calibration.IS4PData SA,
            AC_MiddleTierPublic.MTEnum.CalPort myEDEPort,
            bool invA, int myStart, int myPts)
        {
            // init_EDE_Quad receives SA and the port before star4 runs; star4 itself reads only
            // the A* and B* arrays, m_freqMap and its own arguments.
            init_EDE_Quad(SA, myEDEPort);
            // myStart and myPts count positions in m_freqMap, not array indices, and the B arrays
            // are overwritten with the cascade at each mapped index.
            star4(invA, myStart, myPts);
        }

        /// <summary>
        /// Cascades A (or A's inverted blocks when invA is set) with B at npoints positions of
        /// m_freqMap starting at srtindex, and stores the result back into the B arrays. The A
        /// arrays are never written, even when invA is set. For srtindex 5 and npoints 3, positions
        /// 5, 6 and 7 are visited; an npoints of 0 or less changes nothing.
        /// </summary>
        private void star4(bool invA, int srtindex, int npoints)
        {
            int index = 0;
            int end = srtindex + npoints;
            // Block 11 holds the aa, ab, ba, bb terms, block 12 the terms with an a/b row and c/d
            // column, block 21 those with a c/d row and a/b column, and block 22 the cc to dd
            // terms; results are written back in the same layout.
            FloatComplexMatrix mxS11A = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix mxS12A = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix mxS21A = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix mxS22A = new FloatComplexMatrix(2, 2);

            FloatComplexMatrix mxS11B = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix mxS12B = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix mxS21B = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix mxS22B = new FloatComplexMatrix(2, 2);

            FloatComplexMatrix f00Inter = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix d00Inter = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix E = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix a = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix b = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix c = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix d = new FloatComplexMatrix(2, 2);
            FloatComplexMatrix f = new FloatComplexMatrix(2, 2);
            // Only the diagonal is set, which makes E the 2x2 identity used in every
            // identity-minus-product term below.
            E[0, 0] = new FloatComplex(1.0f, 0.0f);
            E[1, 1] = new FloatComplex(1.0f, 0.0f);
            for (int s = srtindex; s < end; s++)
            {
                // m_freqMap turns the loop position into the index used for every A and B array,
                // both for reading and for writing the result.
                index = m_freqMap[s];
                // After an inversion the block variables refer to the new matrices returned by
                // Product; they are still 2x2 and are fully refilled here, so nothing carries over
                // from the previous point.
                mxS11A[0, 0] = Aaa[index];
                mxS11A[0, 1] = Aab[index];
                mxS11A[1, 0] = Aba[index];
                mxS11A[1, 1] = Abb[index];
                mxS12A[0, 0] = Aac[index];
                mxS12A[0, 1] = Aad[index];
                mxS12A[1, 0] = Abc[index];
                mxS12A[1, 1] = Abd[index];
                mxS21A[0, 0] = Aca[index];
                mxS21A[0, 1] = Acb[index];
                mxS21A[1, 0] = Ada[index];
                mxS21A[1, 1] = Adb[index];
                mxS22A[0, 0] = Acc[index];
                mxS22A[0, 1] = Acd[index];
                mxS22A[1, 0] = Adc[index];
                mxS22A[1, 1] = Add[index];

                mxS11B[0, 0] = Baa[index];
                mxS11B[0, 1] = Bab[index];
                mxS11B[1, 0] = Bba[index];
                mxS11B[1, 1] = Bbb[index];
                mxS12B[0, 0] = Bac[index];
                mxS12B[0, 1] = Bad[index];
                mxS12B[1, 0] = Bbc[index];
                mxS12B[1, 1] = Bbd[index];
                mxS21B[0, 0] = Bca[index];
                mxS21B[0, 1] = Bcb[index];
                mxS21B[1, 0] = Bda[index];
                mxS21B[1, 1] = Bdb[index];
                mxS22B[0, 0] = Bcc[index];
                mxS22B[0, 1] = Bcd[index];
                mxS22B[1, 0] = Bdc[index];
                mxS22B[1, 1] = Bdd[index];
                // Replaces the four A blocks in place, so the order matters: f and the new S12 use
                // the new S11, and the new S22 uses the new S21 and S12. The new S12 still inverts
                // the old S12, because the right side is evaluated before that assignment.
                if (invA == true) // Do inverse
                {
                    // a and b are scratch here: a is -S12^-1·S11 and b is (S21 -
                    // S22·S12^-1·S11)^-1, both built from the original blocks, and their product
                    // becomes the new S11.
                    a = NMathFunctions.Product(-myMatrixInverse(mxS12A), mxS11A);
                    b = myMatrixInverse(mxS21A - NMathFunctions.Product(NMathFunctions.Product(mxS22A, myMatrixInverse(mxS12A)), mxS11A));
                    mxS11A = NMathFunctions.Product(a, b);
                    f = E - NMathFunctions.Product(mxS22A, mxS11A);
                    mxS12A = NMathFunctions.Product((E - NMathFunctions.Product(mxS11A, mxS22A)), myMatrixInverse(mxS12A));
                    mxS21A = NMathFunctions.Product(myMatrixInverse(mxS21A), f);
                    mxS22A = NMathFunctions.Product(NMathFunctions.Product(NMathFunctions.Product(-mxS21A, myMatrixInverse(f)), mxS22A), mxS12A);
                }

                // d00Inter is (I - S22A·S11B)^-1 and f00Inter is (I - S11B·S22A)^-1, the two loop
                // terms of the star product; if either difference is singular, myMatrixInverse
                // substitutes its fixed matrix and the terms become very large instead of the call
                // failing.
                d00Inter = myMatrixInverse(E - NMathFunctions.Product(mxS22A, mxS11B));
                f00Inter = myMatrixInverse(E - NMathFunctions.Product(mxS11B, mxS22A));
                c = mxS11A + NMathFunctions.Product(NMathFunctions.Product(NMathFunctions.Product(mxS12A, f00Inter), mxS11B), mxS21A);
                d = NMathFunctions.Product(NMathFunctions.Product(mxS12A, f00Inter), mxS12B);
                a = NMathFunctions.Product(NMathFunctions.Product(mxS21B, d00Inter), mxS21A);
                b = mxS22B + NMathFunctions.Product(NMathFunctions.Product(NMathFunctions.Product(mxS21B, d00Inter), mxS22A), mxS12B);
                // The combined blocks replace B's input at this index, so after the call B no
                // longer holds its original values for the visited points.
                Baa[index] = c[0, 0];
                Bab[index] = c[0, 1];
                Bba[index] = c[1, 0];
                Bbb[index] = c[1, 1];
                Bac[index] = d[0, 0];
                Bad[index] = d[0, 1];
                Bbc[index] = d[1, 0];
                Bbd[index] = d[1, 1];
                Bca[index] = a[0, 0];
                Bcb[index] = a[0, 1];
                Bda[index] = a[1, 0];
                Bdb[index] = a[1, 1];
                Bcc[index] = b[0, 0];
                Bcd[index] = b[0, 1];
                Bdc[index] = b[1, 0];
                Bdd[index] = b[1, 1];
            }
        }

        /// <summary>
        /// Performs a matrix inverse on the FloatComplexMatrix.  Detects if the matrix is 
        /// I-A where A=I, or very close to it (by testing the absolute value of the determinant
        /// as very close to 0).  In that case the matrix is replaced by one filled with a small
        /// delta whose last element is negated, and that matrix is inverted instead.  This avoids
        /// the condition of close to 0 when doing the matrix inverse.  The dimensions are preserved
        /// and assumes the matrix is square.
        /// </summary>
        /// <param name="mxIn"></param>
        /// <returns></returns>
        protected FloatComplexMatrix myMatrixInverse(FloatComplexMatrix mxIn)
        {
            FloatComplexMatrix result;
            // float.Epsilon is the smallest positive float, so only determinants with a magnitude
            // below about 1.4e-45, in practice zero, take this branch.
            if (NMathFunctions.Abs(NMathFunctions.Determinant(mxIn)) < float.Epsilon) // I-A
            {
                int r = mxIn.Rows;
                int c = mxIn.Cols;
                FloatComplex d = new FloatComplex( 1e-15f, 0 );
                // The input's contents are discarded, and reassigning the parameter leaves the
                // caller's matrix unchanged. For a 2x2 input the replacement is [[d, d], [d, -d]]
                // with determinant -2e-30, and its inverse has entries of magnitude 1/(2d), about
                // 5e14.
                mxIn = new FloatComplexMatrix(r, c, d );
                mxIn[r - 1, c - 1] = -mxIn[r-1, c-1];
            }
            result = NMathFunctions.Inverse(mxIn);
            return result;
        }

        /// <summary>
        /// Double-precision twin of the method above; the singular test compares against
        /// float.Epsilon here as well, and the fill value is the double 1e-15.
        /// </summary>
        protected DoubleComplexMatrix myMatrixInverse(DoubleComplexMatrix mxIn)
        {
            DoubleComplexMatrix result;
            if (NMathFunctions.Abs(NMathFunctions.Determinant(mxIn)) < float.Epsilon) // I-A
            {
                int r = mxIn.Rows;
                int c = mxIn.Cols;
                DoubleComplex d = new DoubleComplex(1e-15, 0);
                mxIn = new DoubleComplexMatrix(r, c, d);
                mxIn[r - 1, c - 1] = -mxIn[r - 1, c - 1];
            }
            result = NMathFunctions.Inverse(mxIn);
            return result;
        }

        /// <summary>
        /// Cascade data from S and then set into SA, SB locations
        /// </summary>
        /// <param name="invA">Inverse data flag for A</param>
        /// <param name="invB">Inverse data flag for B</param>
        private void star4(bool invA, bool invB)
        {
            // Cascades A with B over the first ede_points entries, indexing the arrays directly
            // without m_freqMap, with either network optionally inverted first; results go to the
            // C arrays, so A and B are left unchanged.
            try
            {
                FloatComplexMatrix mxS11A = new FloatComplexMatrix(2, 2);
                FloatComplexMatrix mxS12A = new FloatComplexMatrix(2, 2);
                FloatComplexMatrix mxS21A = new FloatComplexMatrix(2, 2);
                FloatComplexMatrix mxS22A = new FloatComplexMatrix(2, 2);

                FloatComplexMatrix mxS11B = new FloatComplexMatrix(2, 2);
                FloatComplexMatrix mxS12B = new FloatComplexMatrix(2, 2);
                FloatComplexMatrix mxS21B = new FloatComplexMatrix(2, 2);
                FloatComplexMatrix mxS22B = new FloatComplexMatrix(2, 2);

                FloatComplexMatrix f00Inter = new FloatComplexMatrix(2, 2);
                FloatComplexMatrix d00Inter = new FloatComplexMatrix(2, 2);
                FloatComplexMatrix E = new FloatComplexMatrix(2, 2);
                FloatComplexMatrix a = new FloatComplexMatrix(2, 2);
                FloatComplexMatrix b = new FloatComplexMatrix(2, 2);
                FloatComplexMatrix c = new FloatComplexMatrix(2, 2);
                FloatComplexMatrix d = new FloatComplexMatrix(2, 2);
                FloatComplexMatrix f = new FloatComplexMatrix(2, 2);
                E[0, 0] = new FloatComplex(1.0f, 0.0f);
                E[1, 1] = new FloatComplex(1.0f, 0.0f);
                // Each A, B and C array needs at least ede_points entries; otherwise the indexing
                // fails and reaches the caller as the CalException below.
                for (int s = 0; s < ede_points; s++)
                {
                    mxS11A[0, 0] = Aaa[s];
                    mxS11A[0, 1] = Aab[s];
                    mxS11A[1, 0] = Aba[s];
                    mxS11A[1, 1] = Abb[s];
                    mxS12A[0, 0] = Aac[s];
                    mxS12A[0, 1] = Aad[s];
                    mxS12A[1, 0] = Abc[s];
                    mxS12A[1, 1] = Abd[s];
                    mxS21A[0, 0] = Aca[s];
                    mxS21A[0, 1] = Acb[s];
                    mxS21A[1, 0] = Ada[s];
                    mxS21A[1, 1] = Adb[s];
                    mxS22A[0, 0] = Acc[s];
                    mxS22A[0, 1] = Acd[s];
                    mxS22A[1, 0] = Adc[s];
                    mxS22A[1, 1] = Add[s];

                    mxS11B[0, 0] = Baa[s];
                    mxS11B[0, 1] = Bab[s];
                    mxS11B[1, 0] = Bba[s];
                    mxS11B[1, 1] = Bbb[s];
                    mxS12B[0, 0] = Bac[s];
                    mxS12B[0, 1] = Bad[s];
                    mxS12B[1, 0] = Bbc[s];
                    mxS12B[1, 1] = Bbd[s];
                    mxS21B[0, 0] = Bca[s];
                    mxS21B[0, 1] = Bcb[s];
                    mxS21B[1, 0] = Bda[s];
                    mxS21B[1, 1] = Bdb[s];
                    mxS22B[0, 0] = Bcc[s];
                    mxS22B[0, 1] = Bcd[s];
                    mxS22B[1, 0] = Bdc[s];
                    mxS22B[1, 1] = Bdd[s];
                    if (invA == true) // Do inverse
                    {
                        a = NMathFunctions.Product(-myMatrixInverse(mxS12A), mxS11A);
                        b = myMatrixInverse(mxS21A - NMathFunctions.Product(NMathFunctions.Product(mxS22A, myMatrixInverse(mxS12A)), mxS11A));
                        mxS11A = NMathFunctions.Product(a, b);
                        f = E - NMathFunctions.Product(mxS22A, mxS11A);
                        mxS12A = NMathFunctions.Product((E - NMathFunctions.Product(mxS11A, mxS22A)), myMatrixInverse(mxS12A));
                        mxS21A = NMathFunctions.Product(myMatrixInverse(mxS21A), f);
                        mxS22A = NMathFunctions.Product(NMathFunctions.Product(NMathFunctions.Product(-mxS21A, myMatrixInverse(f)), mxS22A), mxS12A);
                    }
                    // Same in-place inversion as for A, applied to the B blocks, with the same
                    // ordering rules; when both flags are set, the cascade combines both inverted
                    // forms.
                    if (invB == true)     // Do inverse on B
                    {
                        a = NMathFunctions.Product(-myMatrixInverse(mxS12B), mxS11B);
                        b = myMatrixInverse(mxS21B - NMathFunctions.Product(NMathFunctions.Product(mxS22B, myMatrixInverse(mxS12B)), mxS11B));
                        mxS11B = NMathFunctions.Product(a, b);
                        f = E - NMathFunctions.Product(mxS22B, mxS11B);
                        mxS12B = NMathFunctions.Product((E - NMathFunctions.Product(mxS11B, mxS22B)), myMatrixInverse(mxS12B));
                        mxS21B = NMathFunctions.Product(myMatrixInverse(mxS21B), f);
                        mxS22B = NMathFunctions.Product(NMathFunctions.Product(NMathFunctions.Product(-mxS21B, myMatrixInverse(f)), mxS22B), mxS12B);
                    }
                    d00Inter = myMatrixInverse(E - NMathFunctions.Product(mxS22A, mxS11B));
                    f00Inter = myMatrixInverse(E - NMathFunctions.Product(mxS11B, mxS22A));
                    c = mxS11A + NMathFunctions.Product(NMathFunctions.Product(NMathFunctions.Product(mxS12A, f00Inter), mxS11B), mxS21A);
                    d = NMathFunctions.Product(NMathFunctions.Product(mxS12A, f00Inter), mxS12B);
                    a = NMathFunctions.Product(NMathFunctions.Product(mxS21B, d00Inter), mxS21A);
                    b = mxS22B + NMathFunctions.Product(NMathFunctions.Product(NMathFunctions.Product(mxS21B, d00Inter), mxS22A), mxS12B);
                    // Unlike the ranged overload, this one writes its results to the C arrays at
                    // the same position s.
                    Caa[s] = c[0, 0];
                    Cab[s] = c[0, 1];
                    Cba[s] = c[1, 0];
                    Cbb[s] = c[1, 1];
                    Cac[s] = d[0, 0];
                    Cad[s] = d[0, 1];
                    Cbc[s] = d[1, 0];
                    Cbd[s] = d[1, 1];
                    Cca[s] = a[0, 0];
                    Ccb[s] = a[0, 1];
                    Cda[s] = a[1, 0];
                    Cdb[s] = a[1, 1];
                    Ccc[s] = b[0, 0];
                    Ccd[s] = b[0, 1];
                    Cdc[s] = b[1, 0];
                    Cdd[s] = b[1, 1];
                }
            }
            catch
            {
                // Any exception raised in the loop, whether from array access or from NMath,
                // reaches the caller as a CalException that carries only this message.
                throw new CalException("BaseCal.Star4 (EDE): Problem");
            }
        }
    }
}
