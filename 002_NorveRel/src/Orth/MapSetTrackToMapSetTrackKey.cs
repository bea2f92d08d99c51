/*
 * Key for a relation between two map-set tracks in which the order of the two ends does not
 * matter. The main constructor stores the lower-comparing key as From, so tracks (a, b) and (b, a)
 * produce equal keys, equal hashes and the same key string. Equality tolerates null ends, and so
 * do cloning, size estimation and serialization. A leading presence byte records which ends are
 * present, so ReadBytes knows what follows.
 */
using System;
using System.IO;
using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Orth {

  public class MapSetTrackToMapSetTrackKey : IItemKey, 
                                             IStreamSerializable, ISizeAware, ICloneable, IEquatable<MapSetTrackToMapSetTrackKey> {
    public MapSetTrackKey From { get; set; }

    public MapSetTrackKey To { get; set; }

    public MapSetTrackToMapSetTrackKey() {
    }

    public MapSetTrackToMapSetTrackKey(MapSetTrackKey from, MapSetTrackKey to) {
      // from must be non-null, since CompareTo is called on it. For example, given (5, "b") and
      // (3, "a"), From becomes (3, "a"); equal keys end up swapped, which gives the same result.
      if (from.CompareTo(to) < 0) {
        this.From = from;
        this.To = to;
      } else {
        this.From = to;
        this.To = from;
      }
    }

    public MapSetTrackToMapSetTrackKey(NumId fromMapSetId, [NotNull] string fromTrackName,
                                       NumId toMapSetId, [NotNull] string toTrackName)
        : this(new MapSetTrackKey(fromMapSetId, fromTrackName), new MapSetTrackKey(toMapSetId, toTrackName)) {
    }

    public bool Equals(MapSetTrackToMapSetTrackKey other) {
      if (other == null) {
        return false;
      }
      // A null end equals only a null end; otherwise MapSetTrackKey.Equals compares the id and the
      // name.
      if (this.From == null) {
        if (other.From != null) {
          return false;
        }
      } else if (!this.From.Equals(other.From)) {
        return false;
      }
      if (this.To == null) {
        if (other.To != null) {
          return false;
        }
      } else if (!this.To.Equals(other.To)) {
        return false;
      }
      return true;
    }

    public override bool Equals(object obj) {
      if (obj == null) {
        return false;
      }
      return obj is MapSetTrackToMapSetTrackKey && Equals((MapSetTrackToMapSetTrackKey)obj);
    }

    public override int GetHashCode() {
      unchecked {
        return QualaraUtil.GetHashCode(this.From) * 397 ^ QualaraUtil.GetHashCode(this.To);
      }
    }

    public object Clone() {
      // Clones each end as well, so the copy shares no key objects with this one.
      return new MapSetTrackToMapSetTrackKey {
        From = (MapSetTrackKey)this.From?.Clone(),
        To = (MapSetTrackKey)this.To?.Clone()
      };
    }

    public override string ToString() {
      return String.Format("MT2MTKey:{0}-{1}->{2}-{3}", From?.MapSetId, From?.TrackName, To?.MapSetId,
                           To?.TrackName);
    }

    public string ToKeyString() {
      return ToString();
    }

    public int EstimatedSizeBytes {
      get {
        // One byte for the presence flags plus the serialized size of each end that is present.
        return 1 + (this.From?.EstimatedSizeBytes ?? 0) + (this.To?.EstimatedSizeBytes ?? 0);
      }
    }

    public void WriteBytes(Stream stream) {
      // Presence byte: 1 means From only, 2 means To only, 3 means both, and 0 means neither; the
      // keys follow in From, To order.
      stream.WriteByte((byte)((this.From != null ? 1 : 0) + (this.To != null ? 2 : 0)));
      this.From?.WriteBytes(stream);
      this.To?.WriteBytes(stream);
    }

    public void ReadBytes(Stream stream) {
      int separator = stream.ReadByte();
      if ((separator & 1) != 0) {
        // Reuses an existing end object when there is one and creates one only when it is missing.
        if (this.From == null) {
          this.From = new MapSetTrackKey();
        }
        this.From.ReadBytes(stream);
      } else {
        // An end missing from the stream is cleared, so leftover values from earlier contents do
        // not survive the read.
        this.From = null;
      }
      if ((separator & 2) != 0) {
        if (this.To == null) {
          this.To = new MapSetTrackKey();
        }
        this.To.ReadBytes(stream);
      } else {
        this.To = null;
      }
    }
  }
}
