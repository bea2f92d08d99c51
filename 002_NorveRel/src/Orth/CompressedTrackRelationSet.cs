/*
 * Holds a track relation set in compressed form, with its two track ids, relation count and two
 * hashes, so it can be kept in an object cache. Compress builds one from a set through OrthCodec
 * and first computes the hashes when the set is a TrackRelationSet. Decompress turns the block
 * back into a set. WriteBytes writes an ASCII tag and a version, then the header and body through
 * CompressedTrackRelationSetCodec. ReadBytes accepts that layout, and when the tag does not match
 * it reads an untagged layout field by field.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using NorveRel.Version;

namespace NorveRel.Orth {

  public class CompressedTrackRelationSet : ITrackRelationInfo, ISizeAware, IStreamSerializable, IHasCacheCategory {
    public static readonly DataVersion DATA_VERSION = new DataVersion {
      MapSetId = NumId.INVALID_ID,
      Category = DataVersionCategory.ORTHOLOG_BLOCK,
      Key = string.Empty
    };

    /// <summary>
    /// Cache category string derived once from DATA_VERSION; the parameterless constructor assigns
    /// it to CacheCategory.
    /// </summary>
    public static readonly string DATA_CATEGORY = DATA_VERSION.ToCacheCategoryString();

    private const short VERSION_ANALYSIS = 1;
    /// <summary>
    /// The tag is eight ASCII bytes, the same width as an Int64, so when ReadBytes finds no match
    /// it can reread those bytes as FromTrackId.
    /// </summary>
    private static readonly byte[] TAG = Encoding.ASCII.GetBytes("CmpTrSet");

    public NumId FromTrackId { get; set; }
    public NumId ToTrackId { get; set; }
    public int Count { get; set; }

    public byte[] CompressedBlock { get; set; }

    public long HashFrom { get; set; }
    public long HashTo { get; set; }
    public string Analysis { get; set; }

    public int EstimatedSizeBytes {
      get {
        // Fixed base of 44 plus the compressed block length; for example, a 1000-byte block gives
        // 1044, and a null block gives 44.
        int res = 44;
        if (this.CompressedBlock != null) {
          res += this.CompressedBlock.Length;
        }

        return res;
      }
    }

    public CompressedTrackRelationSet() {
      this.CacheCategory = DATA_CATEGORY;
    }

    /// <summary>
    /// Copies the ids and count from the set; HashFrom and HashTo stay 0 unless the caller sets
    /// them, as Compress does in its initializer.
    /// </summary>
    public CompressedTrackRelationSet(ITrackRelationSet set, byte[] compressedBlock) {
      this.FromTrackId = set.FromTrackId;
      this.ToTrackId = set.ToTrackId;
      this.Count = set.Count;
      this.CompressedBlock = compressedBlock;
    }

    public void WriteBytes(Stream outputStream) {
      outputStream.WriteBuffer(TAG);
      outputStream.WriteInt16(VERSION_ANALYSIS);

      // HEADER ------------------------------------
      CompressedTrackRelationSetCodec.WriteSetHeader(outputStream, this);

      // DATA --------------------------------------
      CompressedTrackRelationSetCodec.WriteSetBody(outputStream, this, true);
    }

    public void ReadBytes(Stream inputStream) {
      byte[] tag = new byte[TAG.Length];
      inputStream.ReadBuffer(tag);
      // The tagged layout is version, header, then body; any version other than VERSION_ANALYSIS
      // is rejected before the header is touched.
      if (TAG.SequenceEqual(tag)) {
        short version = inputStream.ReadInt16();
        if (VERSION_ANALYSIS != version) {
          throw new FormatException("Unknown compressed ortholog set version: " + version);
        }
        CompressedTrackRelationSetCodec.ReadSetHeader(inputStream, this);
        CompressedTrackRelationSetCodec.ReadSetBody(inputStream, this, true);
      } else {
        // Untagged layout: the eight bytes already consumed as the tag are really FromTrackId, so
        // they are decoded from memory instead of reread from the stream.
        using (MemoryStream memoryStream = new MemoryStream(tag))
        using (BinaryReader reader = new BinaryReader(memoryStream)) {
          this.FromTrackId = new NumId(reader.ReadInt64());
        }
        // leaveOpen is true so disposing this reader does not close inputStream, which ReadSetBody
        // still needs.
        using (BinaryReader reader = new BinaryReader(inputStream, Encoding.ASCII, true)) {
          this.ToTrackId = new NumId(reader.ReadInt64());
          this.Count = reader.ReadInt32();
          this.HashFrom = reader.ReadInt64();
          this.HashTo = reader.ReadInt64();
        }
        // The body is read with the flag false, unlike the tagged path, matching the field layout
        // read just above.
        CompressedTrackRelationSetCodec.ReadSetBody(inputStream, this, false);
      }
    }

    public string CacheCategory { get; set; }

    /// <summary>
    /// Makes a copy of this compressed ortholog set, with a copy of the compressed block.
    /// </summary>
    public CompressedTrackRelationSet Clone() {
      CompressedTrackRelationSet copy = (CompressedTrackRelationSet)this.MemberwiseClone();
      // MemberwiseClone shares the array, so it is replaced with a copy to let the clone's block
      // change independently; a null block stays null.
      copy.CompressedBlock = this.CompressedBlock?.ToArray();
      return copy;
    }

    public static CompressedTrackRelationSet Compress(ITrackRelationSet set) {
      // Only a TrackRelationSet gets its hashes computed; for any other ITrackRelationSet both
      // hashes are set to -1 below.
      if (set is TrackRelationSet mapSet) {
        // calculate hash while the map set is loaded in the memory. We can do it later
        // too, but then it might mean a reload from the databank
        mapSet.ComputeHash();
      }

      return new CompressedTrackRelationSet(set, OrthCodec.Compress(set)) {
        HashFrom = (set as TrackRelationSet)?.HashFrom ?? -1,
        HashTo = (set as TrackRelationSet)?.HashTo ?? -1
      };
    }

    public ITrackRelationSet Decompress() {
      // A set whose block was never filled decompresses to null instead of throwing.
      if (this.CompressedBlock == null) {
        return null;
      }

      return OrthCodec.Decompress(this.CompressedBlock);
    }
  }

}
