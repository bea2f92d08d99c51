/*
 * Holds a named item keyed by a NumId, with an optional SNP count and a distance that raise
 * PropertyChanged only when their values actually change. Equality, hashing and the == and !=
 * operators all rest on Id alone. IdString and MaskedName build display labels from either Name or
 * Id, adding the count when one is set. Tag and Text expose Id and Name for drag-and-drop, and
 * Clone makes a shallow copy.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Qualara.Db;
using Qualara.Db.Query;
using NorveRel.CommonModels;

namespace NorveRel.SnpModels
{
    /// <summary>
    /// Represents a genotype (or any other type of item, such as a subject, category, or question) in the application.
    /// </summary>
    [Serializable]
    public class GenotypeItem : StringQualifierEnabled, IEquatable<GenotypeItem>, INotifyPropertyChanged, IDroppableItem, ICloneable
    {
        /// <summary>
        /// Creates a new instance of <see cref="GenotypeItem"/> class.
        /// </summary>
        /// <param name="name">The name associated with that item.</param>
        /// <param name="id">The id number.</param>
        /// <param name="description">The description associated with that item.</param>
        public GenotypeItem(string name, NumId id, string description = "")
        {
            Name = name;
            Id = id;
            // A null count means the labels below carry no SNP suffix.
            Count = null;
            Description = description;
        }

        private int? count;

        public string Name { get; set; }

        public NumId Id { get; set; }

        /// <summary>
        /// For example, Name "A" with Count 12 gives "A [12 SNPs]", and with Count null just "A".
        /// </summary>
        public string IdString => Count == null ? Name : string.Format(CultureInfo.CurrentCulture, "{0} [{1} SNPs]", Name, Count);

        public string MaskedName => Count == null ? Id.ToString() : string.Format(CultureInfo.CurrentCulture, "{0} [{1} SNPs]", Id, Count);

        public int? Count
        {
            get => count;
            set
            {
                if (count != value)
                {
                    count = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                }
            }
        }

        /// <summary>
        /// A null count is treated as zero, so AddCount(3) on a fresh item sets Count to 3 and
        /// raises PropertyChanged.
        /// </summary>
        protected internal void AddCount(int n) => Count = (Count ?? 0) + n;

        public string Description { get; set; }

        public const float EPSILON = 0.0000000001f;

        private float distance;

        public float Distance
        {
            get => distance;
            set
            {
                // compare close-to-zero float values
                if (Math.Abs(distance - value) > EPSILON)
                {
                    // Reached only when the difference exceeds EPSILON, so tiny float drift
                    // neither stores the value nor raises an event.
                    distance = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Distance)));
                }
            }
        }

        public Origin OriginId { get; set; }

        #region overrides

        public bool Equals(GenotypeItem other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Name, Count, Distance and OriginId play no part, so two items with the same Id are
            // equal.
            return other.Id.Equals(Id);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check means a subclass instance never equals a GenotypeItem through
            // this overload.
            return obj.GetType() == typeof(GenotypeItem) && Equals((GenotypeItem)obj);
        }

        /// <summary>
        /// Changing Id while the item sits in a hash-based collection would leave it in the wrong
        /// bucket.
        /// </summary>
        public override int GetHashCode() => Id.GetHashCode();

        #endregion

        #region event handling

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, e);

        #endregion

        #region utility operators

        /// <summary>
        /// The static object.Equals handles null operands before calling the Equals(object)
        /// override.
        /// </summary>
        public static bool operator ==(GenotypeItem left, GenotypeItem right) => Equals(left, right);

        public static bool operator !=(GenotypeItem left, GenotypeItem right) => !Equals(left, right);

        #endregion

        public override string ToString() => $"{Id}: {Name}";

        public GenotypeItem() { }

        public object Tag => Id;

        public string Text => Name;

        /// <summary>
        /// Reference fields, including the PropertyChanged subscriber list, are shared with the
        /// original.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}
