/*
 * Serializes annotation labels (id, gene name, gene function) to a stream and reads them back.
 * Every output starts with the ALBL tag and a version number. Sets of 20 labels or fewer are
 * written in input order as plain records. Larger sets get a table of distinct gene functions and
 * a block of label records, each LZ4-compressed and length-prefixed. Decompress checks the tag and
 * version at once, then hands off to a lazy reader, so the input stream must stay open and
 * positioned until the result is enumerated. CompressBytes and DecompressBytes run the same path
 * over in-memory streams.
 */
using Qualara.IO.Compression.LZ4;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Exceptions;
using Qualara.IO;
using NorveRel.Annot;

namespace NorveRel.Plate
{
   public class AnnotLabelCompressor
   {
      #region " Fields, Enums, Structs, and Constants "

      /// <summary>
      /// Four ASCII bytes written first by Compress and compared byte for byte by Decompress; any
      /// mismatch raises FormatException.
      /// </summary>
      private static readonly byte[] TAG = Encoding.ASCII.GetBytes("ALBL");

      /// <summary>
      /// Version numbers written after the tag select the reader: VERSION_FULL for the
      /// function-table and LZ4 layout, VERSION_FLAT for plain records.
      /// </summary>
      private const int VERSION_FULL = 1;
      private const int VERSION_FLAT = 2;

      /// <summary>
      /// Label counts at or below this value use the flat layout, so 20 labels are written flat and
      /// 21 use the full layout.
      /// </summary>
      public const int SMALL_ANNOT_COUNT = 20;

      /// <summary>
      /// Written as one byte in the full layout; a set bit tells the reader to decode that group of
      /// strings as ASCII instead of UTF-8.
      /// </summary>
      [Flags]
      private enum EncodingFlags : byte
      {
         NONE = 0,

         ALL_NAMES_ASCII = 1,

         ALL_FUNCTIONS_ASCII = 2,

         ALL = 255
      }

      #endregion

      public static void Compress( Stream outputStream, IEnumerable<AnnotLabelDetails> labels )
      {
         // A null sequence is treated as empty. Copying it once lets Count be checked and the list
         // be sorted in place later without enumerating the caller's sequence again or reordering
         // it.
         var labelsList = labels?.ToList() ?? new List<AnnotLabelDetails>();

         var uniqueGeneFunctions = new List<String>();
         var uniqueGeneFunctionIndices = new Dictionary<String, Int32>();

         // All ASCII encodings are always smaller (or equal) than UTF8 encodings
         var useAsciiNames = true;
         var useAsciiFunctions = true;

         // Index 0 is reserved for the empty string, so every label whose function is null or
         // empty maps to it, and the reader turns index 0 back into null or empty.
         uniqueGeneFunctions.Add( String.Empty );
         uniqueGeneFunctionIndices[String.Empty] = 0;
         outputStream.WriteBuffer( TAG );

         if ( labelsList.Count <= SMALL_ANNOT_COUNT )
         {
            // For a small number of labels, we use a flat encoding
            outputStream.WriteInt32( VERSION_FLAT );
            WriteLabelsFlat( outputStream, labelsList );
            return;
         }

         // Full compression scheme for large sets of labels
         // Each component of a label is stored separately, so that similar data cn be compressed more efficiently
         // using LZ4 compression
         outputStream.WriteInt32( VERSION_FULL );

         // One pass decides whether every non-null name and function is ASCII and gives each
         // distinct function the next index in first-seen order; e.g. functions A, B, A get
         // indices 1, 2, 1.
         foreach ( var label in labelsList )
         {
            if ( label.GeneName != null )
               useAsciiNames &= label.GeneName.IsAscii();
            if ( label.GeneFunction != null )
            {
               useAsciiFunctions &= label.GeneFunction.IsAscii();
               if ( !uniqueGeneFunctionIndices.TryGetValue( label.GeneFunction, out var index ) )
               {
                  index = uniqueGeneFunctions.Count;
                  uniqueGeneFunctions.Add( label.GeneFunction );
                  uniqueGeneFunctionIndices[label.GeneFunction] = index;
               }
            }
         }

         // Header of the full layout, in order: label count, flag byte, function count;
         // ReadLabelsFull reads the fields in this same order.
         outputStream.WriteInt32( labelsList.Count );
         var encodingFlags = EncodingFlags.NONE;
         if ( useAsciiNames )
            encodingFlags |= EncodingFlags.ALL_NAMES_ASCII;
         if ( useAsciiFunctions )
            encodingFlags |= EncodingFlags.ALL_FUNCTIONS_ASCII;
         outputStream.WriteByte( (Byte) encodingFlags );
         outputStream.WriteInt32( uniqueGeneFunctions.Count );

         // One encoding covers the whole table, so a single non-ASCII function switches every
         // entry to UTF-8.
         var encode = useAsciiFunctions ? (Func<String, Byte[]>) Encoding.ASCII.GetBytes : Encoding.UTF8.GetBytes;
         using ( var funcStream = new MemoryStream() )
         {
            foreach ( var func in uniqueGeneFunctions )
            {
               var bytes = encode( func );
               // An entry must encode to fewer than 65535 bytes to get its UInt16 length prefix; a
               // longer one throws QualaraException.
               if ( bytes.Length >= UInt16.MaxValue )
                  throw new QualaraException( "Gene function string is too long" );
               // The reserved empty entry at index 0 is written as length 0 with no bytes after
               // it.
               funcStream.WriteUInt16( (UInt16) bytes.Length );
               funcStream.WriteBuffer( bytes );
            }
            funcStream.Flush();
            var allFuncs = funcStream.ToArray();
            // The whole table is compressed as one block and then written with a length prefix.
            allFuncs = LZ4Utils.CompressLZ4( allFuncs );
            outputStream.WriteBytesWithLengthPrefix( allFuncs );
         }

         encode = useAsciiNames ? Encoding.ASCII.GetBytes : Encoding.UTF8.GetBytes;
         Action<Stream, Int32> writeIndex;
         // Index width follows the table size: up to 255 entries take one byte, up to 65535 take
         // two, and more take four. For example, 300 distinct functions including the empty one
         // use two-byte indices. ReadLabelsFull derives the same width from the function count it
         // reads.
         if ( uniqueGeneFunctionIndices.Count <= 0xFF )
            writeIndex = ( s, i ) => { SerializationUtils.WriteByte( s, (Byte) i ); };
         else if ( uniqueGeneFunctionIndices.Count <= 0xFFFF )
            writeIndex = ( s, i ) => s.WriteUInt16( (UInt16) i );
         else
            writeIndex = ( s, i ) => s.WriteUInt32( (UInt32) i );

         // Sorts the local copy with null names first and the rest in invariant-culture order, so
         // the full layout gives labels back in this order rather than in input order.
         labelsList.Sort( ( la, lb ) =>
            {
               var nameA = la.GeneName;
               var nameB = lb.GeneName;
               if ( nameA == null )
                  return nameB == null ? 0 : -1;
               if ( nameB == null )
                  return 1;
               return CultureInfo.InvariantCulture.CompareInfo.Compare( nameA, nameB );
            } );

         using ( var nameStream = new MemoryStream() )
         {
            foreach ( var label in labelsList )
            {
               // Each label record is its id, then a UInt16 name length and the name bytes, then
               // its function index; null and empty names both write length 0.
               nameStream.WriteNumId( label.AnnotId );
               if ( String.IsNullOrEmpty( label.GeneName ) )
                  nameStream.WriteUInt16( 0 );
               else
               {
                  var bytes = encode( label.GeneName );
                  if ( bytes.Length >= UInt16.MaxValue )
                     throw new QualaraException( "Gene name string is too long" );
                  nameStream.WriteUInt16( (UInt16) bytes.Length );
                  nameStream.WriteBuffer( bytes );
               }

               // A null function looks up the empty string and gets index 0; a lookup miss is
               // logged and also falls back to 0.
               if ( !uniqueGeneFunctionIndices.TryGetValue( label.GeneFunction ?? String.Empty, out var index ) )
               {
                  Trace.TraceError( $"Unexpected gene function: \"{label.GeneFunction}\"" );
                  index = 0;
               }
               writeIndex( nameStream, index );
            }
            nameStream.Flush();
            var allNames = nameStream.ToArray();
            allNames = LZ4Utils.CompressLZ4( allNames );
            outputStream.WriteBytesWithLengthPrefix( allNames );
         }
      }

      /// <summary>
      /// Flat layout: the count, then each label in input order as its id and two strings written
      /// by the stream helpers, with no ASCII check and no compression.
      /// </summary>
      private static void WriteLabelsFlat(Stream outputStream, IList<AnnotLabelDetails> labelsList)
      {
         outputStream.WriteInt32(labelsList.Count);
         foreach (var label in labelsList)
         {
            outputStream.WriteNumId(label.AnnotId);
            outputStream.WriteString(label.GeneName);
            outputStream.WriteString(label.GeneFunction);
         }
      }

      /// <summary>
      /// This method is not an iterator, so the tag and version are checked as soon as it is
      /// called, while the labels are read only as the returned sequence is enumerated.
      /// </summary>
      public static IEnumerable<AnnotLabelDetails> Decompress( Stream inputStream, Boolean replaceNullWithEmptyString = false )
      {
         var tag = new Byte[TAG.Length];
         inputStream.ReadBuffer( tag );
         if ( !TAG.SequenceEqual( tag ) )
         {
            var msg = "Unexpected tag found in input stream";
            try
            {
               // Adds the bad tag bytes to the message when they can be turned into a ByteString;
               // a failure there is ignored, so the FormatException still carries the base
               // message.
               msg += ": \"" + new ByteString( tag ) + "\"";
            }
            catch
            {
            }
            throw new FormatException( msg );
         }

         var version = inputStream.ReadInt32();
         switch ( version )
         {
            case VERSION_FULL:
               return ReadLabelsFull( inputStream, replaceNullWithEmptyString );
            case VERSION_FLAT:
               return ReadLabelsFlat(inputStream, replaceNullWithEmptyString);
            default:
               throw new FormatException( "Unknown compression version: " + version );
         }
      }

      /// <summary>
      /// A lazy reader: each label reads its id, name and function from the stream in the order
      /// WriteLabelsFlat wrote them, and the flag only turns null strings into empty ones.
      /// </summary>
      private static IEnumerable<AnnotLabelDetails> ReadLabelsFlat(Stream inputStream, Boolean replaceNullWithEmptyString)
      {
         int count = inputStream.ReadInt32();
         if (replaceNullWithEmptyString)
         {
            for (int i = 0; i < count; i++)
            {
               yield return new AnnotLabelDetails
               {
                  AnnotId = inputStream.ReadNumId(),
                  GeneName = inputStream.ReadString() ?? String.Empty,
                  GeneFunction = inputStream.ReadString() ?? String.Empty
               };
            }
         }
         else
         {
            for (int i = 0; i < count; i++)
            {
               yield return new AnnotLabelDetails
               {
                  AnnotId = inputStream.ReadNumId(),
                  GeneName = inputStream.ReadString(),
                  GeneFunction = inputStream.ReadString()
               };
            }
         }
      }

      private static IEnumerable<AnnotLabelDetails> ReadLabelsFull( Stream inputStream, Boolean replaceNullWithEmptyString )
      {
         var labelCount = inputStream.ReadInt32();
         var encodingFlags = (EncodingFlags) inputStream.ReadByte();
         // Each flag picks ASCII or UTF-8 for its own group of strings; Compress sets the two
         // flags independently.
         var usedAscii = encodingFlags.HasFlag( EncodingFlags.ALL_FUNCTIONS_ASCII );
         var namesAscii = encodingFlags.HasFlag( EncodingFlags.ALL_NAMES_ASCII );
         var funcCount = inputStream.ReadInt32();

         // Decompresses the function table and decodes funcCount entries in index order, so a
         // position in the list equals the index Compress wrote for that function.
         using (var funcStream = new MemoryStream(LZ4Utils.DecompressLZ4(inputStream.ReadBytesWithLengthPrefix())))
         {
            var uniqueGeneFunctions = new List<String>( funcCount );
            // A scratch buffer shared by the function loop and the name loop. It grows only when a
            // longer string appears, which is why the decoders are given an explicit length.
            Byte[] bytes = Array.Empty<Byte>();
            var decoder = usedAscii ? (Func<Byte[], Int32, Int32, String>) Encoding.ASCII.GetString : Encoding.UTF8.GetString;
            var nameDecoder = namesAscii ? (Func<Byte[], Int32, Int32, String>) Encoding.ASCII.GetString : Encoding.UTF8.GetString;
            for ( var i = 0; i < funcCount; i++ )
            {
               var len = funcStream.ReadUInt16();
               String value;
               // Length 0 is the reserved empty entry at index 0; it becomes null, or empty when
               // replaceNullWithEmptyString is set.
               if ( len == 0 )
                  value = replaceNullWithEmptyString ? String.Empty : null;
               else
               {
                  if ( bytes.Length < len )
                     bytes = new Byte[len];
                  funcStream.ReadBuffer( bytes, 0, len );
                  value = decoder( bytes, 0, len );
               }

               uniqueGeneFunctions.Add( value );
            }

            Func<Stream, UInt32> indexReader;
            // Must match the width rule in Compress; both sides base it on the same count of table
            // entries.
            if (funcCount <= byte.MaxValue)
               indexReader = s => SerializationUtils.ReadByte( s );
            else if (funcCount <= UInt16.MaxValue)
               indexReader = s => s.ReadUInt16();
            else
               indexReader = s => s.ReadUInt32();

            // The label block is read from the input stream only when enumeration reaches this
            // point, after the whole function table.
            using (var nameStream = new MemoryStream(LZ4Utils.DecompressLZ4(inputStream.ReadBytesWithLengthPrefix())))
            {
               for ( var i = 0; i < labelCount; i++ )
               {
                  var annotId = nameStream.ReadNumId();

                  var len = nameStream.ReadUInt16();
                  String geneName;
                  // A zero length stands for both null and empty names, since Compress writes 0
                  // for either; both come back as null unless replaceNullWithEmptyString is set.
                  if ( len == 0 )
                     geneName = replaceNullWithEmptyString ? String.Empty : null;
                  else
                  {
                     if ( bytes.Length < len )
                        bytes = new Byte[len];
                     nameStream.ReadBuffer( bytes, 0, len );
                     geneName = nameDecoder( bytes, 0, len );
                  }

                  String geneFunc;
                  var index = indexReader( nameStream );
                  // Index 0 means no function. An index past the end of the table is logged and
                  // treated the same way instead of throwing.
                  if ( index == 0 )
                     geneFunc = replaceNullWithEmptyString ? String.Empty : null;
                  else if ( index < uniqueGeneFunctions.Count )
                     geneFunc = uniqueGeneFunctions[(Int32) index];
                  else
                  {
                     Trace.TraceError( "Unexpected function index {0}; expected a value between 0 and {1}", index, uniqueGeneFunctions.Count - 1 );
                     geneFunc = replaceNullWithEmptyString ? String.Empty : null;
                  }

                  // Yielded inside both using blocks, so the decompressed buffers stay alive until
                  // enumeration finishes or the enumerator is disposed.
                  yield return new AnnotLabelDetails
                  {
                     AnnotId = annotId,
                     GeneName = geneName,
                     GeneFunction = geneFunc
                  };
               }
            }
         }
      }

      /// <summary>
      /// Runs Compress into a memory stream and returns its contents, which begin with the tag and
      /// version.
      /// </summary>
      public static Byte[] CompressBytes( IEnumerable<AnnotLabelDetails> labels )
      {
         using ( var ms = new MemoryStream() )
         {
            Compress( ms, labels );
            ms.Flush();
            return ms.ToArray();
         }
      }

      public static IEnumerable<AnnotLabelDetails> DecompressBytes( Byte[] bytes, Boolean replaceNullWithEmptyString = false )
      {
         // The memory stream wraps the array without copying it and is held by the lazy reader, so
         // the array must not change before enumeration ends.
         return Decompress( new MemoryStream( bytes ), replaceNullWithEmptyString );
      }
   }
}
