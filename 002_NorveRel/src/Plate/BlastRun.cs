using System;
using System.ComponentModel;

using EvvoLia.Sequence;
using Qualara.Blast;
using Qualara.Db;

namespace NorveRel.Plate
{
   /// <summary>
   /// Contains the details about the <see cref="BlastRun">Split Blast Run</see>
   /// </summary>
   public class BlastRun
   {
      #region " Public Properties "

      /// <summary>
      /// Returns/sets the Id of the Blast Run
      /// </summary>
      public NumId Id { get; set; }

      /// <summary>
      /// Gets and sets the value describing the primary, or short, name of the BLAST run
      /// </summary>
      public String Name { get; set; }

      /// <summary>
      /// Gets and sets the value describing the secondary, or long, description of the BLAST run
      /// </summary>
      public String Description { get; set; }

      /// <summary>
      /// Gets and sets the value defining the <see cref="SequenceType">Sequence type</see> for BLASTing the aligned sequence linked to this instace of the class
      /// </summary>
      public SequenceType SequenceType { get; set; }

      /// <summary>
      /// Gets/sets the value, if true, indicating that the assembly partitioning performed normally by CrsFinish for probes,
      /// and also necessary for consensus sequences, was done for this BLAST database.
      /// </summary>
      public Boolean IsPartitioned { get; set; }

      public String AlignedSeqUrl { get; set; }

      public String AlignedSeqViewName { get; set; }

      public Qualara.Blast.Blast.BlastTypes? BlastType { get; set; }

      #endregion

      /// <summary>
      /// "N" and "P" map to nucleotide and protein. Any other text, including null, gives Unknown.
      /// </summary>
      public static SequenceType ParseSequenceType( String text )
      {
         switch ( text )
         {
            case "N":
               return NorveRel.Plate.SequenceType.Nucleotide;
            case "P":
               return NorveRel.Plate.SequenceType.Protein;
            default:
               return NorveRel.Plate.SequenceType.Unknown;
         }
      }
   }
}
