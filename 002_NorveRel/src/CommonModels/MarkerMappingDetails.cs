/*
 * Describes one placement of a marker on a map, identified by the pair MarkerId and MappingId. The
 * constructor marks both ids invalid, so MergeMarkerMappingDetails can fill them and any other
 * unset field from a second record while keeping values already present. ToKeyString, Equals and
 * GetHashCode all use that id pair, so records that differ only in names, scores or positions are
 * equal. Clone makes a shallow copy.
 */
using Qualara.Db;
using Qualara.DataStore;
using System;

namespace NorveRel.CommonModels
{
    public class MarkerMappingDetails : IItemKey, IEquatable<MarkerMappingDetails>, ICloneable
    {
        public NumId MarkerId { get; set; }
        public NumId MappingId { get; set; }
        public string MapSetName { get; set; }
        public string MapName { get; set; }
        public NumId? MapId { get; set; }
        public string MapOrganism { get; set; }
        public double? Score { get; set; }
        public double? EndPos { get; set; }
        public double? StartPos { get; set; }
        [Obsolete("Use StartPos and EndPos instead")]
        public string Location { set; get; }

        public MarkerMappingDetails()
        {
            MarkerId = NumId.INVALID_ID;
            MappingId = NumId.INVALID_ID;
        }
        /// <summary>
        /// Fills unset fields from other: invalid ids, null or empty strings, and nullable numbers
        /// without a value. MapId counts as unset both when it is null and when it holds an invalid
        /// id. StartPos and EndPos are checked separately, so a record holding only StartPos can
        /// take its EndPos from a different placement. Location is never merged. other is read only
        /// when a field needs filling, so a null other throws only in that case.
        /// </summary>
        public void MergeMarkerMappingDetails(MarkerMappingDetails other)
        {
            if (!MarkerId.IsValid)
            {
                MarkerId = other.MarkerId;
            }
            if (!MappingId.IsValid)
            {
                MappingId = other.MappingId;
            }
            if (string.IsNullOrEmpty(MapSetName))
            {
                MapSetName = other.MapSetName;
            }
            if (string.IsNullOrEmpty(MapName))
            {
                MapName = other.MapName;
            }
            if (!MapId.HasValue || !MapId.Value.IsValid)
            {
                MapId = other.MapId;
            }
            if (string.IsNullOrEmpty(MapOrganism))
            {
                MapOrganism = other.MapOrganism;
            }
            if (!Score.HasValue)
            {
                Score = other.Score;
            }
            if (!EndPos.HasValue)
            {
                EndPos = other.EndPos;
            }
            if (!StartPos.HasValue)
            {
                StartPos = other.StartPos;
            }
        }
        public string ToKeyString()
        {
            // Gives a key of the form marker:mapping, built from each NumId's string form.
            return string.Format("{0}:{1}", MarkerId, MappingId);
        }
        public bool Equals(MarkerMappingDetails other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            // Names, positions and Score play no part in equality.
            return MarkerId == other.MarkerId && MappingId == other.MappingId;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(obj, this))
            {
                return true;
            }
            return obj is MarkerMappingDetails && Equals((MarkerMappingDetails)obj);
        }

        public override int GetHashCode()
        {
            // The multiplication binds tighter than ^, so the marker id is scaled before the XOR
            // with the mapping id. Overflow wraps unless the build turns on checked arithmetic.
            return MarkerId.GetHashCode() * 661 ^ MappingId.GetHashCode();
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
