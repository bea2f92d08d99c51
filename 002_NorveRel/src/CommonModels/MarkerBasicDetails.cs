/*
 * Carries a marker's identifying and descriptive fields, with identity defined by MarkerId alone.
 * The constructor marks all three ids invalid, so MergeMarkerBasicDetails can treat them as unset
 * and fill the gaps from another record. ToKeyString, Equals and GetHashCode use only MarkerId, so
 * two records with the same id but different descriptions count as equal and collide in sets and
 * dictionaries. Clone makes a shallow copy.
 */
using Qualara.Db;
using Qualara.DataStore;
using System;

namespace NorveRel.CommonModels
{
    public class MarkerBasicDetails :
        IItemKey, IEquatable<MarkerBasicDetails>, ICloneable
    {
        public NumId MarkerId { set; get; }
        public NumId RunId { set; get; }
        public string MarkerType { set; get; }
        public string Description { set; get; }
        public string AssayType { set; get; }
        public string PrimaryName { set; get; }
        public string SourceOrganism { set; get; }
        public string Source { set; get; }
        public NumId SourceOrganismId { set; get; }
        public MarkerBasicDetails()
        {
            MarkerId = NumId.INVALID_ID;
            RunId = NumId.INVALID_ID;
            SourceOrganismId = NumId.INVALID_ID;
        }
        /// <summary>
        /// Copies a value from other only where this record's field is unset: an invalid id, or a
        /// null or empty string. Fields that are already set win, so merging A into B can give a
        /// different result than merging B into A. A value copied from other may itself be unset.
        /// other is read only when a field needs filling, so a null other throws only in that case.
        /// </summary>
        public void MergeMarkerBasicDetails(MarkerBasicDetails other)
        {
            if (!MarkerId.IsValid)
            {
                MarkerId = other.MarkerId;
            }
            if (!RunId.IsValid)
            {
                RunId = other.RunId;
            }
            if (string.IsNullOrEmpty(MarkerType))
            {
                MarkerType = other.MarkerType;
            }
            if (string.IsNullOrEmpty(Description))
            {
                Description = other.Description;
            }
            if (string.IsNullOrEmpty(AssayType))
            {
                AssayType = other.AssayType;
            }
            if (string.IsNullOrEmpty(PrimaryName))
            {
                PrimaryName = other.PrimaryName;
            }
            if (string.IsNullOrEmpty(SourceOrganism))
            {
                SourceOrganism = other.SourceOrganism;
            }
            if (string.IsNullOrEmpty(Source))
            {
                Source = other.Source;
            }
            if (!SourceOrganismId.IsValid)
            {
                SourceOrganismId = other.SourceOrganismId;
            }
        }
        public string ToKeyString()
        {
            return string.Format("{0}", MarkerId);
        }
        public bool Equals(MarkerBasicDetails other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            // Every field except MarkerId is ignored, which keeps Equals consistent with
            // GetHashCode.
            return MarkerId == other.MarkerId;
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
            return obj is MarkerBasicDetails && Equals((MarkerBasicDetails)obj);
        }

        public override int GetHashCode()
        {
            return MarkerId.GetHashCode();
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
