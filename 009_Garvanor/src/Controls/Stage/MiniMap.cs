using System;
using System.Collections.Generic;

using Qualara.Collections.Generic;
using Qualara.Db;

namespace Garvanor.Controls.Stage
{
    public struct RectangleD : IEquatable<RectangleD>
    {
        public RectangleD(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Empty only when width and height are both under 1: a 0.5 × 100 rectangle is not empty.
        /// </summary>
        public bool IsEmpty => (Right - Left) < 1 && (Bottom - Top) < 1;

        public static RectangleD FromLTRB(double left, double top, double right, double bottom)
        {
            return new RectangleD(left, top, right, bottom);
        }

        public bool Equals(RectangleD other)
        {
            // double.Equals treats NaN as equal to NaN, unlike ==.
            return Left.Equals(other.Left) && Top.Equals(other.Top) && Right.Equals(other.Right) && Bottom.Equals(other.Bottom);
        }

        public override bool Equals(object obj)
        {
            return obj is RectangleD rect && Equals(rect);
        }

        public override int GetHashCode()
        {
            return ((((Left.GetHashCode() * 397) ^ Top.GetHashCode()) * 397) ^ Right.GetHashCode()) * 397 ^ Bottom.GetHashCode();
        }
        
        public readonly double Left;
        public readonly double Top;
        public readonly double Right;
        public readonly double Bottom;
    }

    public struct MiniPlateLink : IEquatable<MiniPlateLink>
    {
        public MiniPlateLink(NumId fromPlateId, NumId toPlateId, int selectionIndex = 0)
        {
            // Orders the ends by Value so a link built as A→B equals one built as B→A. Equal
            // values put fromPlateId into ToPlateId.
            if (fromPlateId.Value < toPlateId.Value)
            {
                FromPlateId = fromPlateId;
                ToPlateId = toPlateId;
            }
            else
            {
                ToPlateId = fromPlateId;
                FromPlateId = toPlateId;
            }
            SelectionIndex = selectionIndex;
        }

        /// <summary>
        /// SelectionIndex is ignored, so links differing only in it are equal, and a set keeps just
        /// one of them.
        /// </summary>
        public bool Equals(MiniPlateLink other)
        {
            return FromPlateId.Equals(other.FromPlateId) && ToPlateId.Equals(other.ToPlateId);
        }

        public override bool Equals(object obj)
        {
            return obj is MiniPlateLink link && Equals(link);
        }

        public override int GetHashCode()
        {
            return (FromPlateId.GetHashCode() * 397) ^ ToPlateId.GetHashCode();
        }

        public readonly NumId FromPlateId;
        public readonly NumId ToPlateId;
        public readonly int SelectionIndex;
    }

    public struct MiniMap : IEquatable<MiniMap>
    {
        public MiniMap(RectangleD bounds, IList<MiniPlate> plates, ISet<MiniPlateLink> links = null)
        {
            Bounds = bounds;
            Plates = plates;
            Links = links;
        }

        public bool Equals(MiniMap other)
        {
            return Bounds.Equals(other.Bounds)
                && Plates.SafeSequenceEqual(other.Plates)
                && (((Links?.Count ?? 0) == 0 && (other.Links?.Count ?? 0) == 0) || Links.ContainsSameElements(other.Links));
        }

        public override bool Equals(object obj)
        {
            return obj is MiniMap map && Equals(map);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Bounds.GetHashCode() * 397;
                // Order-sensitive hash, to agree with the ordered plate comparison.
                hashCode ^= (Plates != null ? Plates.GetOrderedHashCode() : 0) * 397;
                hashCode ^= Links != null ? Links.GetUnorderedHashCode() : 0;
                return hashCode;
            }
        }

        public readonly RectangleD Bounds;
        public readonly IList<MiniPlate> Plates;
        public readonly ISet<MiniPlateLink> Links;
    }
}
