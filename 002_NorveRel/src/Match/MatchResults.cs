/*
 * Holds the results and requests used for map matching. MatchResults wraps a list of MapMatch
 * items for one criterion, raises PropertyChanged when that list is replaced with different
 * contents, and derives matched and total counts from it. MapMatchRequest bundles external
 * contigs, a map set id and accession, and optional overrides, with cloning and value equality
 * based on list contents. MapMatchOverride pairs an original map name with a chosen map id and
 * accession.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NorveRel.CommonModels;
using JetBrains.Annotations;

namespace NorveRel.Match
{
    /// <summary>
    /// Enumerates and indexes straight over Matches; IsSelected plays no part in equality or
    /// hashing.
    /// </summary>
    public class MatchResults : IEnumerable<MapMatch>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private IList<MapMatch> matches;

        [UsedImplicitly]
        public MatchCriteria Criterion { get; private set; }
        [UsedImplicitly]
        public string ExampleValue { get; set; }
        [UsedImplicitly]
        public IList<MapMatch> Matches
        {
            get { return matches; }
            set
            {
                // A list with the same elements in the same order counts as unchanged, so
                // listeners are not notified. On first assignment the field is still null, so the
                // value is stored without comparison.
                if (matches != null && matches.SequenceEqual(value))
                    return;
                matches = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(Matches)));
            }
        }

        public MatchResults(MatchCriteria criterion, string exampleValue, IList<MapMatch> matches, bool isSelected)
        {
            // The constructor assigns through the property setter rather than the field, so the
            // same comparison logic runs.
            Matches = matches;
            Criterion = criterion;
            ExampleValue = exampleValue;
            IsSelected = isSelected;
        }

        protected bool Equals(MatchResults other)
        {
            // Two results are equal when criterion, example value and the ordered match elements
            // agree.
            return Criterion == other.Criterion && string.Equals(ExampleValue, other.ExampleValue)
                                                && Matches.SequenceEqual(other.Matches);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((MatchResults)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash leaves out Matches, which keeps it consistent with Equals because equal
                // results always share criterion and example value. For example, a criterion whose
                // numeric value is 2 with a null ExampleValue hashes to 2 * 397 = 794.
                var hashCode = ((int)Criterion * 397) ^ (ExampleValue != null ? ExampleValue.GetHashCode() : 0);
                return hashCode;
            }
        }

        public bool IsSelected { get; set; }

        public int MatchCount
        {
            // A match counts only if it has a MapItem, that item has a Map, and its Reason is
            // NONE. For example, three matches where one has another reason give 2.
            get { return Matches.Count(m => m.MapItem != null && m.MapItem.Map != null && m.MapItem.Reason == MisMatchReason.NONE); }
        }

        [UsedImplicitly]
        public string TotalMatches
        {
            get
            {
                // Invariant culture keeps the digits fixed regardless of locale, producing text
                // such as "2/3".
                return MatchCount.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/"
                       + Matches.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public bool IsAllMatched
        {
            // An empty list gives 0 >= 0, so it reports all matched.
            get { return MatchCount>= Matches.Count; }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<MapMatch> GetEnumerator()
        {
            return Matches.GetEnumerator();
        }

        public MapMatch this[int i]
        {
            get { return Matches[i]; }
        }

        public int Count
        {
            // Returns 0 when Matches is null.
            get { return Matches == null ? 0 : Matches.Count; }
        }
    }
    /// <summary>
    /// Describes one matching request: the external contigs to match, the target map set, and any
    /// manual overrides.
    /// </summary>
    public class MapMatchRequest : IMapMatchRequest, ICloneable, IEquatable<MapMatchRequest>
    {
        public IList<ExternalMapInfo> ExternalContigs { get; set; }

        public Qualara.Db.NumId MapSetId { get; set; }

        public string MapSetAccession { get; set; }
        public System.Collections.Generic.ICollection<MapMatchOverride> Overrides { get; set; }
        /// <summary>
        /// Contigs are required and rejected when null; overrides may be null.
        /// </summary>
        public MapMatchRequest([NotNull] IList<ExternalMapInfo> externalContigs, Qualara.Db.NumId mapSetId, string mapSetAccession, IList<MapMatchOverride> overrides)
        {
            if (externalContigs == null) throw new ArgumentNullException(nameof(externalContigs));
            ExternalContigs = externalContigs;
            MapSetId = mapSetId;
            MapSetAccession = mapSetAccession;
            Overrides = overrides;
        }

        public MapMatchRequest()
        {

        }

        protected virtual void CopyTo(MapMatchRequest target)
        {
            // ToList gives the target its own lists, so adding or removing entries on the copy
            // leaves the source lists as they were. Null overrides stay null. This method is
            // virtual, so subclasses can copy further fields.
            target.ExternalContigs = ExternalContigs.ToList();
            target.MapSetId = MapSetId;
            target.MapSetAccession = MapSetAccession;
            target.Overrides = Overrides == null ? null : Overrides.ToList();
        }

        public virtual object Clone()
        {
            // Builds a new MapMatchRequest and fills it through CopyTo.
            var clone = new MapMatchRequest();
            CopyTo(clone);
            return clone;
        }

        public bool Equals(MapMatchRequest other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Both lists are compared element by element in order. Null overrides equal only null
            // overrides, and an empty list is not equal to null.
            return ExternalContigs.SequenceEqual(other.ExternalContigs) && MapSetId.Equals(other.MapSetId) && string.Equals(MapSetAccession, other.MapSetAccession)
                   && (Overrides == null ? other.Overrides == null : other.Overrides != null && Overrides.SequenceEqual(other.Overrides));
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((MapMatchRequest)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Only list counts enter the hash, not their contents. Requests equal by sequence
                // therefore always hash the same.
                int hashCode = ExternalContigs.Count;
                hashCode = (hashCode * 397) ^ MapSetId.GetHashCode();
                hashCode = (hashCode * 397) ^ (MapSetAccession != null ? MapSetAccession.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Overrides != null ? Overrides.Count : 0);
                return hashCode;
            }
        }
    }

    /// <summary>
    /// Records a user-chosen mapping from an original map name to a specific map id and accession.
    /// </summary>
    public class MapMatchOverride : IEquatable<MapMatchOverride>
    {
        public string OriginalMapName { get; set; }
        public Qualara.Db.NumId MapId { get; set; }
        public string MapAccessionNo { get; set; }
        public MapMatchOverride(string originalMapName, Qualara.Db.NumId mapId, string accessionNo)
        {
            OriginalMapName = originalMapName;
            MapId = mapId;
            MapAccessionNo = accessionNo;
        }


        /// <summary>
        /// This constructor leaves MapAccessionNo null, and that null still takes part in equality
        /// and hashing.
        /// </summary>
        public MapMatchOverride(string originalMapName, Qualara.Db.NumId mapId)
        {            
            OriginalMapName = originalMapName;
            MapId = mapId;
        }

        public bool Equals(MapMatchOverride other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return string.Equals(OriginalMapName, other.OriginalMapName) && MapId.Equals(other.MapId) &&
                   string.Equals(MapAccessionNo, other.MapAccessionNo);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((MapMatchOverride)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the three fields by multiplying by 397 and XOR-ing, with null strings
                // contributing 0.
                int hashCode = (OriginalMapName != null ? OriginalMapName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ MapId.GetHashCode();
                hashCode = (hashCode * 397) ^ (MapAccessionNo != null ? MapAccessionNo.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
