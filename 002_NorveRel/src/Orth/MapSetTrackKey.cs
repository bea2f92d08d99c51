/*
 * Identifies one track in a cache or data store by map-set id and track name. Equality, hashing
 * and ordering all use both fields; ordering compares the map-set id first and then the name,
 * using an invariant-culture comparison. Serialization writes the id and then the name.
 * EstimatedSizeBytes serializes the key to measure it, so the estimate equals the number of bytes
 * WriteBytes produces.
 */
using System;
using System.IO;
using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.IO;
using JetBrains.Annotations;

namespace NorveRel.Orth {

  public class MapSetTrackKey : IItemKey, IComparable<MapSetTrackKey>, IStreamSerializable, 
                                ISizeAware, ICloneable, IEquatable<MapSetTrackKey> {
    public NumId MapSetId { get; set; }

    public string TrackName { get; set; }

    public MapSetTrackKey() {
    }

    public MapSetTrackKey(NumId mapSetId, [NotNull] string trackName) {
      this.MapSetId = mapSetId;
      this.TrackName = trackName;
    }

    public bool Equals(MapSetTrackKey other) {
      if (other == null) {
        return false;
      }
      return MapSetId == other.MapSetId && TrackName == other.TrackName;
    }

    public override bool Equals(object obj) {
      if (obj == null) {
        return false;
      }
      return obj is MapSetTrackKey && Equals((MapSetTrackKey)obj);
    }

    public override int GetHashCode() {
      unchecked {
        // Combines both fields with the usual multiply-by-397 mix; unchecked lets the product wrap
        // instead of throwing.
        return MapSetId.GetHashCode() * 397 ^ QualaraUtil.GetHashCode(TrackName);
      }
    }

    public object Clone() {
      return this.MemberwiseClone();
    }

    public int CompareTo(MapSetTrackKey other) {
      if (other == null) {
        // A null key sorts before any non-null one.
        return 1;
      }
      int res = MapSetId.CompareTo(other.MapSetId);
      // Ties on map-set id fall back to the name; String.Compare orders a null name before any
      // non-null name.
      return res != 0 ? res : String.Compare(TrackName, other.TrackName, StringComparison.InvariantCulture);
    }

    public override string ToString() {
      return String.Format("MTKey:{0}-{1}", MapSetId, TrackName);
    }

    public string ToKeyString() {
      return ToString();
    }

    public void WriteBytes(Stream stream) {
      // WriteBytes and EstimatedSizeBytes share one byte layout; ReadBytes must read the fields in
      // the same id-then-name order.
      byte[] bytes = this.GetSerializedBytes();
      stream.Write(bytes, 0, bytes.Length);
    }

    public void ReadBytes(Stream stream) {
      this.MapSetId = stream.ReadNumId();
      this.TrackName = stream.ReadString();
    }

    public int EstimatedSizeBytes {
      get {
        return this.GetSerializedBytes().Length;
      }
    }

    private byte[] GetSerializedBytes() {
      using (MemoryStream mem = new MemoryStream()) {
        mem.WriteNumId(this.MapSetId);
        mem.WriteString(this.TrackName);
        return mem.ToArray();
      }
    }
  }
}
