/*
 * Holds one BLAST high-scoring pair's scores, alignment text and reading frame, and exposes Score
 * through the base class's HspScore.
 */
using System;

using Qualara.Blast;

namespace NorveRel.Plate
{
   public class BlastHsp : BlastHspBase, IExonHsp, IBlastHsp
   {
      #region " Fields, Properties, Enums, and Structures "

      private Int32? frame;

      public Double? Score { get; set; }

      public Double? EValue { get; set; }

      public Double? Log10EValue { get; set; }

      public Double? PValue { get; set; }

      public Double? Log10PValue { get; set; }

      public String Alignment { get; set; }

      public Int32? Frame
      {
         get { return frame; }
         // The value -999999 is stored as null.
         set { frame = value == -999999 ? null : value; }
      }

      public override Double HspScore
      {
         // A missing score counts as 0.0.
         get { return Score ?? 0.0; }
      }

      #endregion
   }
}
