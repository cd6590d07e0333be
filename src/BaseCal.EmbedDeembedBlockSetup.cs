using AC_MiddleTierPublic.MTEnum;
using AC_MiddleTierPublic.PostProcessing.Calibration;
using CenterSpace.NMath.Core;

namespace Rendalor.Calibration
{
    public partial class BaseCal
    {
        // If the network block port is switched,  but the cable is not switched the
        // input to this is data in this ordering with A = set1,B = set2, C = set3:
        // A11  A12  A13  A14
        // A21  A22  A23  A24
        // A31  A32  A33  A34
        // A41  A42  A43  A44
        // B11  B12  B13  B14
        // B21  B22  B23  B24
        // B31  B32  B33  B34
        // B41  B42  B43  B44
        // Regular older 4 port measurement
        // C11  C12  C13  C14
        // C21  C22  C23  C24
        // C31  C32  C33  C34
        // C41  C42  C43  C44
        //  the next block of information: NPortInfo.EDEType contains the following 
        //  network info so we know what to do
        //	The NPort model means: 3, 31, 32, 23, 4, 14
        //	1,2,3,4  means port 1,2,3,4
        //	If the Network Block port contains 3 sets of 4x4 data ("3")then
        //	A = 2 node node
        //	B = 3 port through
        //	C = connection

        private void init_EDE_Quad(IS4PData SA, IS4PData SB, IS4PData SC, CalPort myEDEPort)
        {
            // The point count comes from SA only, so SB and SC are expected to hold the same
            // number of points. If myEDEPort matches none of the six cases below, no matrix
            // element is assigned and the fields keep whatever values they held before.
            ede_points = SA.NumPoints;

            // Every branch applies one port permutation p to all three sets, taking element ij
            // from S[p(i)][p(j)]. Rows and columns always use the same p, so each set is
            // relabelled rather than transposed. Local ports a and b take one pair of physical
            // ports, and c and d take the other pair, each pair in ascending order. The six
            // branches cover all six ways of picking two of the four ports.
            if (myEDEPort == (CalPort)ED3) 	// 4x4x3  2 ports new, 1 reflect	2 Port
            {
                // Identity mapping: a=1, b=2, c=3, d=4.
                Aaa = SA.S11; Aab = SA.S12; Aac = SA.S13; Aad = SA.S14;
                Aba = SA.S21; Abb = SA.S22; Abc = SA.S23; Abd = SA.S24;
                Aca = SA.S31; Acb = SA.S32; Acc = SA.S33; Acd = SA.S34;
                Ada = SA.S41; Adb = SA.S42; Adc = SA.S43; Add = SA.S44;

                Baa = SB.S11; Bab = SB.S12; Bac = SB.S13; Bad = SB.S14;
                Bba = SB.S21; Bbb = SB.S22; Bbc = SB.S23; Bbd = SB.S24;
                Bca = SB.S31; Bcb = SB.S32; Bcc = SB.S33; Bcd = SB.S34;
                Bda = SB.S41; Bdb = SB.S42; Bdc = SB.S43; Bdd = SB.S44;

                Caa = SC.S11; Cab = SC.S12; Cac = SC.S13; Cad = SC.S14;
                Cba = SC.S21; Cbb = SC.S22; Cbc = SC.S23; Cbd = SC.S24;
                Cca = SC.S31; Ccb = SC.S32; Ccc = SC.S33; Ccd = SC.S34;
                Cda = SC.S41; Cdb = SC.S42; Cdc = SC.S43; Cdd = SC.S44;
            }
            else if (myEDEPort == (CalPort)ET31) 	// 4x4x3 2 port, 1 thru	1 Port
            {
                // a=1, b=3, c=2, d=4. For example, Aab comes from S13 and Aca from S21.
                Aaa = SA.S11; Aab = SA.S13; Aac = SA.S12; Aad = SA.S14;
                Aba = SA.S31; Abb = SA.S33; Abc = SA.S32; Abd = SA.S34;
                Aca = SA.S21; Acb = SA.S23; Acc = SA.S22; Acd = SA.S24;
                Ada = SA.S41; Adb = SA.S43; Adc = SA.S42; Add = SA.S44;

                Baa = SB.S11; Bab = SB.S13; Bac = SB.S12; Bad = SB.S14;
                Bba = SB.S31; Bbb = SB.S33; Bbc = SB.S32; Bbd = SB.S34;
                Bca = SB.S21; Bcb = SB.S23; Bcc = SB.S22; Bcd = SB.S24;
                Bda = SB.S41; Bdb = SB.S43; Bdc = SB.S42; Bdd = SB.S44;

                Caa = SC.S11; Cab = SC.S13; Cac = SC.S12; Cad = SC.S14;
                Cba = SC.S31; Cbb = SC.S33; Cbc = SC.S32; Cbd = SC.S34;
                Cca = SC.S21; Ccb = SC.S23; Ccc = SC.S22; Ccd = SC.S24;
                Cda = SC.S41; Cdb = SC.S43; Cdc = SC.S42; Cdd = SC.S44;
            }
            else if (myEDEPort == (CalPort)ET32) 	// 4x4x3 3 port, 2 thru	1 Port
            {
                // a=1, b=4, c=2, d=3. For example, Aab comes from S14 and Add from S33.
                Aaa = SA.S11; Aab = SA.S14; Aac = SA.S12; Aad = SA.S13;
                Aba = SA.S41; Abb = SA.S44; Abc = SA.S42; Abd = SA.S43;
                Aca = SA.S21; Acb = SA.S24; Acc = SA.S22; Acd = SA.S23;
                Ada = SA.S31; Adb = SA.S34; Adc = SA.S32; Add = SA.S33;

                Baa = SB.S11; Bab = SB.S14; Bac = SB.S12; Bad = SB.S13;
                Bba = SB.S41; Bbb = SB.S44; Bbc = SB.S42; Bbd = SB.S43;
                Bca = SB.S21; Bcb = SB.S24; Bcc = SB.S22; Bcd = SB.S23;
                Bda = SB.S31; Bdb = SB.S34; Bdc = SB.S32; Bdd = SB.S33;

                Caa = SC.S11; Cab = SC.S14; Cac = SC.S12; Cad = SC.S13;
                Cba = SC.S41; Cbb = SC.S44; Cbc = SC.S42; Cbd = SC.S43;
                Cca = SC.S21; Ccb = SC.S24; Ccc = SC.S22; Ccd = SC.S23;
                Cda = SC.S31; Cdb = SC.S34; Cdc = SC.S32; Cdd = SC.S33;
            }
            else if (myEDEPort == (CalPort)EX23) // 4x4x3	1 port, 2 thru
            {
                // a=2, b=3, c=1, d=4. Aaa is therefore the port 2 reflection S22.
                Aaa = SA.S22; Aab = SA.S23; Aac = SA.S21; Aad = SA.S24;
                Aba = SA.S32; Abb = SA.S33; Abc = SA.S31; Abd = SA.S34;
                Aca = SA.S12; Acb = SA.S13; Acc = SA.S11; Acd = SA.S14;
                Ada = SA.S42; Adb = SA.S43; Adc = SA.S41; Add = SA.S44;

                Baa = SB.S22; Bab = SB.S23; Bac = SB.S21; Bad = SB.S24;
                Bba = SB.S32; Bbb = SB.S33; Bbc = SB.S31; Bbd = SB.S34;
                Bca = SB.S12; Bcb = SB.S13; Bcc = SB.S11; Bcd = SB.S14;
                Bda = SB.S42; Bdb = SB.S43; Bdc = SB.S41; Bdd = SB.S44;

                Caa = SC.S22; Cab = SC.S23; Cac = SC.S21; Cad = SC.S24;
                Cba = SC.S32; Cbb = SC.S33; Cbc = SC.S31; Cbd = SC.S34;
                Cca = SC.S12; Ccb = SC.S13; Ccc = SC.S11; Ccd = SC.S14;
                Cda = SC.S42; Cdb = SC.S43; Cdc = SC.S41; Cdd = SC.S44;
            }
            else if (myEDEPort == (CalPort)ED4) // 4x4x3	 2 port, 2 thru
            {
                // a=2, b=4, c=1, d=3. For example, Abb comes from S44 and Acc from S11.
                Aaa = SA.S22; Aab = SA.S24; Aac = SA.S21; Aad = SA.S23;
                Aba = SA.S42; Abb = SA.S44; Abc = SA.S41; Abd = SA.S43;
                Aca = SA.S12; Acb = SA.S14; Acc = SA.S11; Acd = SA.S13;
                Ada = SA.S32; Adb = SA.S34; Adc = SA.S31; Add = SA.S33;

                Baa = SB.S22; Bab = SB.S24; Bac = SB.S21; Bad = SB.S23;
                Bba = SB.S42; Bbb = SB.S44; Bbc = SB.S41; Bbd = SB.S43;
                Bca = SB.S12; Bcb = SB.S14; Bcc = SB.S11; Bcd = SB.S13;
                Bda = SB.S32; Bdb = SB.S34; Bdc = SB.S31; Bdd = SB.S33;

                Caa = SC.S22; Cab = SC.S24; Cac = SC.S21; Cad = SC.S23;
                Cba = SC.S42; Cbb = SC.S44; Cbc = SC.S41; Cbd = SC.S43;
                Cca = SC.S12; Ccb = SC.S14; Ccc = SC.S11; Ccd = SC.S13;
                Cda = SC.S32; Cdb = SC.S34; Cdc = SC.S31; Cdd = SC.S33;
            }
            else if (myEDEPort == (CalPort)EX14) // 4x4x3 2 thru	  1 port
            {
                // a=3, b=4, c=1, d=2. Here ports 3 and 4 come first, and ports 1 and 2 fill c and
                // d.
                Aaa = SA.S33; Aab = SA.S34; Aac = SA.S31; Aad = SA.S32;
                Aba = SA.S43; Abb = SA.S44; Abc = SA.S41; Abd = SA.S42;
                Aca = SA.S13; Acb = SA.S14; Acc = SA.S11; Acd = SA.S12;
                Ada = SA.S23; Adb = SA.S24; Adc = SA.S21; Add = SA.S22;

                Baa = SB.S33; Bab = SB.S34; Bac = SB.S31; Bad = SB.S32;
                Bba = SB.S43; Bbb = SB.S44; Bbc = SB.S41; Bbd = SB.S42;
                Bca = SB.S13; Bcb = SB.S14; Bcc = SB.S11; Bcd = SB.S12;
                Bda = SB.S23; Bdb = SB.S24; Bdc = SB.S21; Bdd = SB.S22;

                Caa = SC.S33; Cab = SC.S34; Cac = SC.S31; Cad = SC.S32;
                Cba = SC.S43; Cbb = SC.S44; Cbc = SC.S41; Cbd = SC.S42;
                Cca = SC.S13; Ccb = SC.S14; Ccc = SC.S11; Ccd = SC.S12;
                Cda = SC.S23; Cdb = SC.S24; Cdc = SC.S21; Cdd = SC.S22;
            }
        }
    }
}
