using System;
using AC_MiddleTierPublic;

namespace Rendalor.Calibration
{
   /// <summary>
   /// Derives from SOLT but empties StandardsKeynames after the base constructor runs, so it starts
   /// with none.
   /// </summary>
   [Serializable()]
   class CalSOLR : CalSOLT
   {
      /// <summary>
      /// Constructor for the calibration algorithm for SOLR calibration
      /// </summary>
      /// <param name="niVNAModel">NI VNA model</param>
      public CalSOLR(MTEnum.NIVNAModel niVNAModel)
         : base(niVNAModel)
      {
         // initiates standards used for calibration
         StandardsKeynames.Clear();
      }
   }
}
