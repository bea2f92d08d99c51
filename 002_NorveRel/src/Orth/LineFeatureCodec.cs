/*
 * Serializes a list of line features into a sectioned binary format tagged "FTR!" through the
 * SectionedCodec base. The header stores the concrete feature type and the count. On read,
 * CreateEmptyItem builds that many instances of the type, each marked Point, and every registered
 * section then fills one property of each feature by index. Ids and positions go through the list
 * compressors, display names are LZ4-packed strings, and flags are packed four to a byte. The End
 * and flags sections are written only when some feature is not a Point; without them, features
 * keep the values set by the Start section and CreateEmptyItem.
 */
using Qualara.IO.Compression.LZ4;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Qualara.Db;
using Qualara.IO;
using NorveRel.Common;
using NorveRel.MultiMap;

namespace NorveRel.Orth {

  public class LineFeatureCodec : SectionedCodec<LineFeaturesCollection, LineFeatureHeader> {
    public const string TAG = "FTR!";
    public const short VERSION = 1;

    /// <summary>
    /// Shared instance used by the static WriteFeatures and ReadFeatures helpers.
    /// </summary>
    private static readonly LineFeatureCodec INSTANCE = new LineFeatureCodec();

    private static readonly object[] EMPTY_ARGS = new object[0];

    public static void WriteFeatures(Stream outputStream, IList<ILineFeature> features) {
      // The header records the first feature's runtime type, or LineFeature for an empty list; on
      // read, every feature is created as that type.
      Type type = features.FirstOrDefault()?.GetType() ?? typeof(LineFeature);
      var col = new LineFeaturesCollection(new LineFeatureHeader(type, features.Count), features);
      INSTANCE.Write(outputStream, col);
    }

    public static IList<ILineFeature> ReadFeatures(Stream inputStream) {
      var col = INSTANCE.Read(inputStream);
      return col.Features.Cast<ILineFeature>().ToList();
    }

    public LineFeatureCodec() : base(TAG, VERSION) { }

    /// <summary>
    /// Each id links a section's writer and reader in RegisterSection with its entry in
    /// GetSectionIdsToWrite.
    /// </summary>
    public enum Section : byte {
      FeatureId = 1,
      GlobalId = 2,
      Start = 3,
      NameLz4 = 4,
      End = 5,
      Flags2Bits = 6
    }

    protected override void BuildSections() {
      this.RegisterSection((byte)Section.FeatureId,
                           (stream, features) => ListInt64Compressor.Compress(
                               stream, features.Features.Select(f => f.Id)),
                           (stream, features) => {
                             // Readers cast each feature to LineFeature to set its properties,
                             // which relies on CreateEmptyItem having created LineFeature
                             // instances.
                             IList<NumId> featureIds =
                                 ListInt64Compressor.Decompress<NumId>(
                                     stream, features.Header.Count);
                             for (int i = 0; i < featureIds.Count; i++) {
                               ((LineFeature)features.Features[i]).Id = featureIds[i];
                             }
                           });

      this.RegisterSection((byte)Section.GlobalId,
                           (stream, features) => ListInt64Compressor.Compress(
                               stream, features.Features.Select(f => f.GlobalId)),
                           (stream, features) => {
                             IList<NumId> featureIds =
                                 ListInt64Compressor.Decompress<NumId>(
                                     stream, features.Header.Count);
                             for (int i = 0; i < featureIds.Count; i++) {
                               ((LineFeature)features.Features[i]).GlobalId = featureIds[i];
                             }
                           });

      this.RegisterSection(
          (byte)Section.Start,
          (stream, features) => ListFloatCompressor.Compress(
              stream, features.Features.Select(f => f.Left), 4, true), (stream, features) => {
                IList<double> lefts =
                    ListFloatCompressor.Decompress<double>(stream, features.Header.Count);
                // Right is also set to Left so point features need no End section; if the End
                // section is present, it overwrites Right afterwards.
                for (int i = 0; i < lefts.Count; i++) {
                  double f = lefts[i];
                  LineFeature lf = (LineFeature)features.Features[i];
                  lf.Left = f;
                  lf.Right = f;
                }
              });

      this.RegisterSection((byte)Section.NameLz4,
                           (stream, features) => {
                             using (MemoryStream ms = new MemoryStream())
                             using (BinaryWriter writer = new BinaryWriter(ms)) {
                               foreach (ILineFeature lineFeature in features.Features) {
                                 // A null name is written as an empty string, so it reads back as
                                 // empty rather than null.
                                 writer.Write(lineFeature.DisplayName ?? string.Empty);
                               }
                               ms.Flush();
                               stream.WriteBytesWithLengthPrefix(LZ4Utils.CompressLZ4(ms.ToArray()));
                             }
                           },
                           (stream, features) => {
                             using (BinaryReader reader =
                                 new BinaryReader(
                                     new MemoryStream(
                                         LZ4Utils.DecompressLZ4(stream.ReadBytesWithLengthPrefix())))) {
                               // Names are read back in feature order, exactly Header.Count
                               // strings, matching the writer's single pass over Features.
                               for (int i = 0; i < features.Header.Count; i++) {
                                 ((LineFeature)features.Features[i]).DisplayName =
                                     reader.ReadString();
                               }
                             }
                           });


      this.RegisterSection((byte)Section.End,
                           (stream, features) => ListFloatCompressor.Compress(
                               stream, features.Features.Select(f => f.Right), 4, true),
                           (stream, features) => {
                             IList<double> rights =
                                 ListFloatCompressor.Decompress<double>(
                                     stream, features.Header.Count);
                             for (int i = 0; i < rights.Count; i++) {
                               ((LineFeature)features.Features[i]).Right = rights[i];
                             }
                           });

      this.RegisterSection(
          (byte)Section.Flags2Bits, (stream, features) => {
            byte b = 0;
            // The first feature goes into the top two bits. For example, flags 1, 2 and 3 give
            // binary 01 10 11 00, which is 0x6C; only the lowest two bits of each flag are kept.
            int shift = 6; // write from left to right
            foreach (ILineFeature lineFeature in features.Features) {
              b |= (byte)(((int)lineFeature.Flags & 0x3) << shift);
              shift -= 2;
              if (shift < 0) {
                stream.WriteByte(b);
                shift = 6;
                b = 0;
              }
            }
            // Writes a partly filled last byte; when the count is a multiple of four, shift is
            // back at 6 and nothing extra is written.
            if (shift != 6) {
              stream.WriteByte(b);
            }
          }, (stream, features) => {
            LineFeatureHeader header = features.Header;
            // Four flags fit in each byte, so the size is the count divided by four, rounded up;
            // for example, 5 features need 2 bytes.
            int arraySize = (int)Math.Ceiling(header.Count * 2.0 / 8.0);
            byte[] array = new byte[arraySize];
            stream.ReadBuffer(array);
            byte current = 0;
            int j = 0;
            int index = 0;
            // Starting below zero forces the first byte to be loaded on the first pass of the
            // loop.
            int shift = -1;
            while (j < header.Count) {
              if (shift < 0) {
                current = array[index];
                index++;
                shift = 6;
              }
              ((LineFeature)features.Features[j]).Flags = (FeatureFlags)((current >> shift) & 0x3);
              shift -= 2;
              j++;
            }
          });
    }

    protected override void WriteHeader(Stream stream, LineFeaturesCollection item) {
      // ReadHeader must read in the same order: type, then count.
      stream.WriteType(item.Header.FeatureType);
      stream.WriteInt32(item.Header.Count);
    }

    protected override LineFeatureHeader ReadHeader(Stream stream) {
      Type t = stream.ReadType();
      int count = stream.ReadInt32();
      return new LineFeatureHeader(t, count);
    }

    protected override LineFeaturesCollection CreateEmptyItem(LineFeatureHeader customHeader) {
      LineFeaturesCollection col = new LineFeaturesCollection(customHeader);

      // Only a public parameterless constructor is found here; a type without one fails before any
      // feature is created.
      ConstructorInfo ctor = customHeader.FeatureType.GetConstructor(Type.EmptyTypes);
      if (ctor == null) {
        throw new ArgumentException("The class " + customHeader.FeatureType +
                                    " has no default constructor.");
      }
      for (int i = 0; i < customHeader.Count; i++) {
        // The cast throws if the recorded type does not derive from LineFeature.
        var feature = (LineFeature)ctor.Invoke(EMPTY_ARGS);
        // Point is the default because the flags section is omitted when every feature is a Point.
        feature.Flags = FeatureFlags.Point;
        col.Features[i] = feature;
      }
      return col;
    }

    protected override IEnumerable<byte> GetSectionIdsToWrite(
        LineFeaturesCollection features) {
      var sections = new List<byte> {
        (byte)Section.FeatureId,
        (byte)Section.GlobalId,
        (byte)Section.Start,
        (byte)Section.NameLz4
      };
      // Ids, start and names are always written; End and Flags2Bits are added only if at least one
      // feature has a flag other than Point.
      if (features.Features.Any(f => f.Flags != FeatureFlags.Point)) {
        sections.Add((byte)Section.End);
        sections.Add((byte)Section.Flags2Bits);
      }
      return sections;
    }
  }

  public struct LineFeatureHeader {
    public int Count { get; set; }
    public Type FeatureType { get; set; }

    public LineFeatureHeader(Type featureType, int count) {
      this.Count = count;
      this.FeatureType = featureType;
    }
  }

  public struct LineFeaturesCollection {
    public LineFeatureHeader Header { get; set; }
    public IList<ILineFeature> Features { get; set; }

    public LineFeaturesCollection(LineFeatureHeader header) {
      this.Header = header;
      // Allocates Count empty slots, which CreateEmptyItem then fills.
      this.Features = new ILineFeature[header.Count];
    }

    public LineFeaturesCollection(LineFeatureHeader header, IList<ILineFeature> features) {
      this.Header = header;
      // Wraps the caller's list as given; WriteFeatures relies on this to write the features
      // without building a new list.
      this.Features = features;
    }
  }
}
