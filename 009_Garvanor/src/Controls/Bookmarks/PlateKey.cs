/*
 * Identifies a plate by map id or, when that id is not valid, by custom file id, and gives
 * equality and hashing that follow the same rule. This lets instances work as dictionary or set
 * keys.
 */
using Qualara.Db;
using JetBrains.Annotations;

namespace Garvanor.Controls.Bookmarks
{
    /// <summary>
    /// Identifies a plate either by its map identifier or by a custom file id.
    /// </summary>
    public class PlateKey
    {
        public NumId MapId { get; private set; }

        public string CustomFileId { get; private set; }



        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="mapId">Map identifier.</param>
        /// <param name="customFileId">Custom file id.</param>
        public PlateKey(NumId mapId, string customFileId)
        {
            MapId = mapId;
            CustomFileId = customFileId;
        }

        public bool Equals(PlateKey other)
        {
            // When this key's MapId is valid, only map ids are compared and CustomFileId is
            // ignored. Otherwise the static Equals compares file ids, so two null ids count as
            // equal.
            return MapId.IsValid ? MapId.Equals(other.MapId) : Equals(CustomFileId, other.CustomFileId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return obj is PlateKey && Equals((PlateKey)obj);
        }

        public override int GetHashCode()
        {
            // Hashing uses the same order as Equals, so keys that are equal by map id hash the
            // same.
            if (MapId.IsValid)
            {
                return MapId.GetHashCode();
            }
            if (!string.IsNullOrEmpty(CustomFileId))
            {
                return CustomFileId.GetHashCode();
            }
            // A null or empty file id with an invalid MapId always hashes to zero.
            return 0;
        }
    }
}
