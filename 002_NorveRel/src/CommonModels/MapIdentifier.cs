using System;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// Names a map by its map set and its name, for matching outside contigs to database maps.
    /// Two identifiers are equal when both the set and the (case-sensitive) name agree.
    /// </summary>
    public class MapIdentifier : IEquatable<MapIdentifier>
    {
        public NumId MapSetId { get; set; }
        public string MapName { get; set; }

        public bool Equals(MapIdentifier other)
        {
            if (other is null) return false;
            return MapSetId.Equals(other.MapSetId) && string.Equals(MapName, other.MapName);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MapIdentifier);
        }

        public override int GetHashCode()
        {
            return MapSetId.GetHashCode() * 397 ^ (MapName?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return $"{MapSetId}:{MapName}";
        }
    }
}
