/*
 * Holds an annotation track's data in one of two forms: the decoded gene coordinates with their
 * histogram and stacked index, or a compressed byte array from AnnotCodec. Compress and Decompress
 * switch between the two forms. Stream serialization writes only the compressed bytes, producing
 * them on the spot when only decoded data exists. HasHighRes is true while either form is present.
 */
using System;
using System.IO;

using EvvoLia.Annotation;
using Qualara.Cache.Object;
using Qualara.IO;

namespace NorveRel.Plate
{

   public class AnnotTrackData : HistogramTrackData, IStreamSerializable, IHasCacheCategory
   {
      #region  Fields

      public AnnotDictionary StackedAnnotIndex = new AnnotDictionary();

      private AnnotHistogram _histogram;

      #endregion

      #region  Public Properties

      public override Boolean HasHighRes
      {
         get { return CompressedAnnots != null || Annots != null; }
      }

      public Boolean? IsCdsMethod { get; set; }

      public Boolean IncludesOrfs { get; set; }

      public AnnotHistogram Histogram
      {
         get { return _histogram; }
         // A null value is replaced by a new empty histogram, so the property does not return
         // null, even right after Compress.
         set { _histogram = value ?? new AnnotHistogram(); }
      }

      public System.Collections.Generic.IList<GeneCoords> Annots { get; set; }

      public Boolean IsWrong { get; set; }

      public override Int32? ElementCount
      {
         get { return Annots?.Count; }
      }

      public Byte[] CompressedAnnots { get; set; }

      #endregion

      #region  Methods

      public override void BuildIndex()
      {
         // The index is rebuilt only while Annots is loaded, with a flag for whether NucRange is
         // null; after Compress the index stays null.
         if ( Annots != null )
            StackedAnnotIndex = AnnotDictionary.BuildIndex( Annots, NucRange == null );
      }

      public override void Compress()
      {
         // An existing compressed form is kept rather than encoded again; the decoded fields are
         // dropped either way.
         if ( CompressedAnnots == null )
            CompressedAnnots = AnnotCodec.Compress( this );
         Annots = null;
         Histogram = null;
         StackedAnnotIndex = null;
      }

      public override void Decompress()
      {
         if ( CompressedAnnots != null )
         {
            var decompressedTrack = AnnotCodec.Decompress( CompressedAnnots );
            CopyDecompressedProperties( decompressedTrack );
         }
         // Cleared even when nothing was decoded, so a track without compressed bytes keeps its
         // current decoded fields.
         CompressedAnnots = null;
      }

      private void CopyDecompressedProperties( AnnotTrackData data )
      {
         Annots = data.Annots;
         Histogram = data.Histogram;
         IsWrong = data.IsWrong;
         IsCdsMethod = data.IsCdsMethod;
         IncludesOrfs = data.IncludesOrfs;
      }

      #endregion

      #region " IStreamSerializable implementation "

      public void WriteBytes( Stream outputStream )
      {
         var bytes = CompressedAnnots;
         if ( bytes == null && Annots != null )
            bytes = AnnotCodec.Compress( this );
         // Nothing at all is written when the track has neither form.
         if ( bytes == null )
            return;
         outputStream.WriteBytesWithLengthPrefix( bytes );
      }

      public void ReadBytes( Stream inputStream )
      {
         CompressedAnnots = inputStream.ReadBytesWithLengthPrefix();
         // A missing or empty block throws, so a successful read leaves compressed data and no
         // decoded annotations until Decompress is called.
         if ( CompressedAnnots == null || CompressedAnnots.Length == 0 )
            throw new IOException( "Could not read compressed annotations from disk" );
         Annots = null;
      }

      #endregion

      #region " IHasCacheCategory implementation "

      public String CacheCategory { get; set; }

      #endregion
   }
}
