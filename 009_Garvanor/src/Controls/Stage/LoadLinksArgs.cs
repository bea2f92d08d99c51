/*
 * Value-type key that pairs a from map id with a to map id. Equality and hashing use both ids, so
 * it can be compared or used as a dictionary key. Order matters, so (A, B) and (B, A) are not
 * equal.
 */
using System;
using Qualara.Db;
using Garvanor.Forms.ShowHideTracks;

namespace Garvanor.Controls.Stage
{
    internal struct LoadLinksArgs : IEquatable<LoadLinksArgs>
    {
        public readonly NumId FromMapId;
        public readonly NumId ToMapId;

        public LoadLinksArgs(NumId fromMapId, NumId toMapId)
        {
            this.FromMapId = fromMapId;
            this.ToMapId = toMapId;
        }

        public bool Equals(LoadLinksArgs other)
        {
            return this.FromMapId.Equals(other.FromMapId) && this.ToMapId.Equals(other.ToMapId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            return obj is LoadLinksArgs && Equals((LoadLinksArgs)obj);
        }

        public override int GetHashCode()
        {
            // Multiplying the first hash by 397 before the XOR usually makes swapped ids hash
            // differently. unchecked lets the product wrap instead of throwing.
            return unchecked(this.FromMapId.GetHashCode() * 397) ^ this.ToMapId.GetHashCode();
        }
    }
}
