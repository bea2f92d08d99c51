/*
 * Value pairing one map id with marker ids; equality and hashing go through QualaraUtil.SetsEqual
 * and GetUnorderedHashCode rather than element-by-element order.
 */
using System;
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;

namespace Garvanor.Forms.Tools
{
    internal struct LoadCoordinatesRequest : IEquatable<LoadCoordinatesRequest>
    {
        public readonly NumId MapId;

        public readonly IList<NumId> MarkerIds;

        internal LoadCoordinatesRequest(NumId mapId, IList<NumId> markIds)
        {
            MapId = mapId;
            // The list is kept by reference, so later changes to it shift equality and hash.
            MarkerIds = markIds;
        }

        public bool Equals(LoadCoordinatesRequest other)
        {
            return Equals(MapId, other.MapId) && QualaraUtil.SetsEqual(MarkerIds, other.MarkerIds);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // The type check lets the unboxing cast below run only on a boxed
            // LoadCoordinatesRequest.
            return obj.GetType() == GetType() && Equals((LoadCoordinatesRequest) obj);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR: (map hash * 397) ^ marker hash.
            return MapId.GetHashCode() * 397 ^ MarkerIds.GetUnorderedHashCode();
        }
    }
}
