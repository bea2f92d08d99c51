using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;

namespace NorveRel.Plate
{
   /// <summary>
   /// Contains the details about a SplitBlastRun, which is use to store both the mapping information and the Hit 
   /// and HSP results produced by a split-BLAST run.
   /// </summary>
   public class BlastHitDetails : ICloneable
   {
      #region " Enums and Structures "

      /// <summary>Specifies what properties of a <see cref="BlastHitDetails">SplitBlastHitDetails</see> instance to populate</summary>
      [Flags]
      public enum Items : byte
      {
         /// <summary>Populate no properties of a <see cref="BlastHitDetails">SplitBlastHitDetails</see></summary>
         None = 0x00,

         /// <summary>Populate the BlastRun property of a <see cref="BlastHitDetails">SplitBlastHitDetails</see></summary>
         BlastRun = 0x01,

         /// <summary>Populate the AlignedSequence property of a <see cref="BlastHitDetails">SplitBlastHitDetails</see></summary>
         AlignedSequence = 0x02,

         /// <summary>Populate the AlignedSequenceText property of a <see cref="BlastHitDetails">SplitBlastHitDetails</see></summary>
         AlignedSequenceText = 0x04,

         /// <summary>Populate the AlignedSequenceQualifiers property of a <see cref="BlastHitDetails">SplitBlastHitDetails</see></summary>
         Qualifiers = 0x08,

         /// <summary>Populate the Hits property of a <see cref="BlastHitDetails">SplitBlastHitDetails</see></summary>
         Hits = 0x10,

         /// <summary>Populate the Maps property of a <see cref="BlastHitDetails">SplitBlastHitDetails</see></summary>
         Maps = 0x20,

         /// <summary>Populate all of the properties of a <see cref="BlastHitDetails">SplitBlastHitDetails</see></summary>
         All = 0xFF
      }

      #endregion

      /// <summary>
      /// Gets/sets the value describing the <see cref="BlastRun">SplitBlastRun</see> linked to this instance of the class
      /// </summary>
      public BlastRun BlastRun { get; set; }

      public NumId MapSetId { get; set; }

      /// <summary>
      /// Gets/sets the value describing the <see cref="BlastAlignedSequence">BlastAlignedSequence</see> linked to this instance of the class
      /// </summary>
      public BlastAlignedSequence AlignedSequence { get; set; }

      /// <summary>
      /// Gets/sets the aligned sequence from the blast results
      /// </summary>
      public string AlignedSequenceText { get; set; }

      public IDictionary<string, string> AlignedSequenceQualifiers { get; set; }

      /// <summary>
      /// Gets/sets the list of <see cref="BlastHitInfo">BlastHitInfo</see> instances linked to this instance
      /// </summary>
      public IList<BlastHitInfo> Hits { get; set; }

      public IDictionary<NumId, byte[]> CompressedHspAlignments { get; set; }

      #region " ICloneable implementation "

      public object Clone()
      {
         // The Hits list is copied so that the clone can add or remove entries without affecting
         // this instance. Other members, and the hit entries themselves, are shared.
         var clone = (BlastHitDetails) MemberwiseClone();
         if ( clone.Hits != null )
            clone.Hits = clone.Hits.ToList();
         return clone;
      }

      #endregion
   }

   /// <summary>
   /// Groups the BLAST hits that belong to one map item.
   /// </summary>
   public class BlastHitInfo
   {
      /// <summary> Gets/sets the IMapItem describing the in-house map linked to this instance of the class </summary>
      public CommonModels.IMapItem MapItem { get; set; }

      /// <summary>
      /// Gets/sets the value describing the <see cref="Tree.MapGridViewItem">MapGridViewItem</see> linked to this instance of the class
      /// </summary>
      public Tree.MapGridViewItem MapGridViewItem
      {
         // Returns null when MapItem is some other IMapItem type.
         get { return MapItem as Tree.MapGridViewItem; }
         set { MapItem = value; }
      }

      /// <summary>
      /// Gets/sets the list of BlastHit instances linked to this instance
      /// </summary>
      public IList<BlastHit> Hits { get; set; }
   }
}
