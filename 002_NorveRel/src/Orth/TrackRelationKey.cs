/*
 * Value-type key for a directed relation from one track id to another. Equals compares the two ids
 * in order, and EqualsOrSwapped also accepts the reversed pair, which GetSwapped builds. The hash
 * is order-dependent too, so a key and its swapped form usually hash differently, and a hash
 * lookup matches only one direction.
 */
using System;
using Qualara.Db;
using Qualara.DataStore;

namespace NorveRel.Orth {

  public struct TrackRelationKey : IEquatable<TrackRelationKey>, IItemKey {
    public NumId FromTrackId, ToTrackId;

    public TrackRelationKey(NumId fromTrackId, NumId toTrackId) {
      this.FromTrackId = fromTrackId;
      this.ToTrackId = toTrackId;
    }

    public TrackRelationKey GetSwapped() {
      return new TrackRelationKey(this.ToTrackId, this.FromTrackId);
    }

    #region IEquatable implementation
    public bool Equals(TrackRelationKey other) {
      return this.FromTrackId.Equals(other.FromTrackId) && this.ToTrackId.Equals(other.ToTrackId);
    }

    public bool EqualsOrSwapped(TrackRelationKey other) {
      // For example, (1, 2) against (2, 1): Equals is false, but EqualsOrSwapped is true.
      return this.Equals(other) || this.GetSwapped().Equals(other);
    }

    #endregion IEquatable implementation

    #region Equals and HashCode

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) {
        return false;
      }
      return obj is TrackRelationKey && this.Equals((TrackRelationKey)obj);
    }

    public override int GetHashCode() {
      unchecked {
        // Multiplying only the first id makes swapping the ids change the hash in most cases.
        return (this.FromTrackId.GetHashCode() * 397) ^ this.ToTrackId.GetHashCode();
      }
    }

    #endregion Equals and HashCode

    public override string ToString() {
      return String.Format("TRKey:{0}->{1}", this.FromTrackId, this.ToTrackId);
    }

    public string ToKeyString() {
      return this.ToString();
    }
  }
}
