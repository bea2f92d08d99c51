using System;
using Qualara.Db;

namespace NorveRel.MultiMap
{
    /// <summary>
    /// A track connected to a reference track, with the number of connectors between them. Two
    /// infos are equal when all their values agree, so counts from two sources merge in a set.
    /// </summary>
    public class TrackConnectorCountInfo : IEquatable<TrackConnectorCountInfo>
    {
        public NumId MapSetId { get; set; }
        public NumId MapId { get; set; }
        public NumId TrackId { get; set; }
        public int ConnectorCount { get; set; }

        public bool Equals(TrackConnectorCountInfo other)
        {
            if (other is null) return false;
            return MapSetId.Equals(other.MapSetId) && MapId.Equals(other.MapId)
                   && TrackId.Equals(other.TrackId) && ConnectorCount == other.ConnectorCount;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TrackConnectorCountInfo);
        }

        public override int GetHashCode()
        {
            return ((MapSetId.GetHashCode() * 397 ^ MapId.GetHashCode()) * 397 ^ TrackId.GetHashCode()) * 397 ^ ConnectorCount;
        }
    }
}
