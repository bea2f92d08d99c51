/*
 * Bundles a source map item, a destination map item and the owning TrackLinkFormEx into one
 * read-only argument object with value equality. Two instances holding equal items and the same
 * form compare equal and hash alike.
 */
using System;
using Qualara;
using NorveRel;
using NorveRel.CommonModels;
using DevExpress.XtraWaitForm;
using JetBrains.Annotations;
using log4net;
namespace Garvanor.Controls.Stage
{
    internal class LoadMapTracksArgs : IEquatable<LoadMapTracksArgs>
    {
        public readonly IMapItem MapItemFrom;
        public readonly IMapItem MapItemTo;
        public readonly TrackLinkFormEx ParentForm;

        public LoadMapTracksArgs(IMapItem mapItemFrom, IMapItem mapItemTo, TrackLinkFormEx parentForm)
        {
            MapItemFrom = mapItemFrom;
            MapItemTo = mapItemTo;
            ParentForm = parentForm;
        }

        public bool Equals(LoadMapTracksArgs other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static object.Equals overload handles nulls on either side, so two null
            // MapItemFrom fields count as equal rather than throwing.
            return Equals(MapItemFrom, other.MapItemFrom) && Equals(MapItemTo, other.MapItemTo) && Equals(ParentForm, other.ParentForm);
        }
        
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact runtime type comparison, so an instance of a derived class never equals a
            // plain LoadMapTracksArgs even when all three fields match.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((LoadMapTracksArgs)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null fields contribute 0, and unchecked lets the multiply-by-397 steps wrap on
                // overflow instead of throwing.
                var hashCode = (MapItemFrom != null ? MapItemFrom.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MapItemTo != null ? MapItemTo.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ParentForm != null ? ParentForm.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
