/*
 * Identifies a plate map. A valid MapId alone decides equality and hash code; otherwise the custom
 * file id and map name decide them together. KeyFromMapItem builds a key from a map item, or a key
 * with an invalid id and null strings for a null item.
 */
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;

namespace Garvanor.Controls
{
    public class PlateKey
    {
        public NumId MapId { get; private set; }
        public string CustomFileId { get; private set; }
        public string CustomMapName { get; private set; }

        public PlateKey(NumId mapId, string customFileId, string customMapName)
        {
            MapId = mapId;
            CustomFileId = customFileId;
            CustomMapName = customMapName;
        }

        public bool Equals(PlateKey other)
        {
            // Branches on this key's MapId only, so two keys with the same valid MapId are equal
            // even if their names differ.
            if (MapId.IsValid) return MapId.Equals(other.MapId);
            // The two-argument Equals here is the static object.Equals, so two null strings count
            // as equal.
            return Equals(CustomFileId, other.CustomFileId) && Equals(CustomMapName, other.CustomMapName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return obj is PlateKey && Equals((PlateKey)obj);
        }

        public override int GetHashCode()
        {
            if (MapId.IsValid) return MapId.GetHashCode();
            unchecked
            {
                // Combines the two string hashes using the 397 multiplier; unchecked lets the
                // product wrap instead of throwing.
                return (QualaraUtil.GetHashCode(CustomFileId) * 397) ^ QualaraUtil.GetHashCode(CustomMapName);
            }
        }

        public override string ToString()
        {
            return $"{MapId}/{CustomFileId}/{CustomMapName}";
        }

        public static PlateKey KeyFromMapItem(IMapItem mapItem)
        {
            return mapItem == null
                ? new PlateKey(NumId.INVALID_ID, null, null)
                : new PlateKey(mapItem.MapId, mapItem.MapSetAccession, mapItem.MapName);
        }
    }
}
