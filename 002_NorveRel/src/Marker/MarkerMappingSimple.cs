/*
 * A mapping of one marker for the user interface, holding its ids, a start position and length, a
 * name, qualifiers and an optional score. Clone gives a copy whose qualifier dictionary is
 * separate from the source. Equals and GetHashCode both use the same stored fields, so equal
 * mappings hash alike.
 */
using System;
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Marker
{
    /// <summary>
    /// A simple version of the marker mapping for the use in the user interface.
    /// </summary>
    public class MarkerMappingSimple:ICloneable, IEquatable<MarkerMappingSimple>
    {
        public NumId MarkerId { get; set; }
        /// <summary>
        /// Mapping Id of the marker mapping
        /// </summary>
        public NumId MappingId { get; set; }
        /// <summary>
        /// Start Position of the marker mapping.
        /// </summary>
        public Double StartPos { get; set; }
        /// <summary>
        /// Lenth of the marker mapping
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// Derived rather than stored, so it is left out of equality; for example, StartPos 10 and
        /// Length 2.5 give 12.5.
        /// </summary>
        public double EndPos
        {
            get { return StartPos + Length; }

        }
        /// <summary>
        /// Alias of the marker
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        ///Mapping qualifiers
        /// </summary>
        public IDictionary<String, String> MappingQualifiers { get; set; }
        /// <summary>
        /// Score of the mapping
        /// </summary>
        public double? Score { get; set; }

        public object Clone()
        {
            // MemberwiseClone copies references, so without the next step both objects would share
            // one qualifier dictionary; a null dictionary stays null.
            var cloned = (MarkerMappingSimple) this.MemberwiseClone();
            if (MappingQualifiers != null)
            {
                cloned.MappingQualifiers = new Dictionary<string, string>(MappingQualifiers);
            }
            return cloned;
        }
        public bool Equals(MarkerMappingSimple other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Score is nullable, so two null scores count as equal; double.Equals also treats NaN
            // as equal to NaN.
            return MarkerId.Equals(other.MarkerId) && MappingId.Equals(other.MappingId) && StartPos.Equals(other.StartPos)
                   && Length.Equals(other.Length) && string.Equals(Name, other.Name) && QualaraUtil.DisctionariesEqual(MappingQualifiers, other.MappingQualifiers)
                   && Score.Equals(other.Score);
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
            // An exact type match is required, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((MarkerMappingSimple)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiplications by 397 wrap on overflow instead of throwing;
                // any field added to Equals must be added here too.
                var hashCode = MarkerId.GetHashCode();
                hashCode = (hashCode * 397) ^ MappingId.GetHashCode();
                hashCode = (hashCode * 397) ^ StartPos.GetHashCode();
                hashCode = (hashCode * 397) ^ Length.GetHashCode();
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MappingQualifiers != null ? MappingQualifiers.GetOrderedHashCode(): 0);
                hashCode = (hashCode * 397) ^ Score.GetHashCode();
                return hashCode;
            }
        }
    }
}
