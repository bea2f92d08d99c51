/*
 * Base type for search hits. It holds a hit's name, map placement and coordinates, works out its
 * left and right extents and its display coordinates, and orders hits by map name and then by
 * start. Start and End are kept in storage coordinates: SearchUtils.ToZeroBased converts into them
 * and ToDisplayCoords converts back out.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Genome;
using JetBrains.Annotations;

namespace NorveRel.Search
{
    /// <summary>
    /// Search Hit for an annotation
    /// </summary>
    public class SearchHit : IComparable, IComparable<SearchHit>, IHit
    {
        [Browsable(false)] public SearchSubject Subject { get; set; }

        /// <summary>
        /// Organism writes through to OrganismName, and DisplayName does the same over Name, so
        /// setting either alias also changes the hidden property.
        /// </summary>
        public virtual string Organism
        {
            get => OrganismName;
            set => OrganismName = value;
        }

        [DisplayName("Map Set")] public string MapSetName { get; set; }

        [DisplayName("Map")] public string MapName { get; set; }

        [DisplayName("Display Name")]
        public virtual string DisplayName
        {
            get => Name;
            set => Name = value;
        }

        [Browsable(false)] public string OrganismName { get; set; }

        [Browsable(false)] public string ChromosomeName { get; set; }

        [Browsable(false)] public NumId Id { get; set; }

        [Browsable(false)] public string Name { get; set; }


        /// <summary>
        /// Gives the lower extent even when Start and End are reversed. With only one of them set,
        /// that one is used; with neither set, the result is NaN. For example, Start 900 and End
        /// 100 give Left 100 and Right 900.
        /// </summary>
        [Browsable(false), IgnoreDataMember]
        public double Left => Start == null ? End ?? double.NaN :
                              End == null ? (double) Start : Math.Min((double) Start, (double) End);

        [Browsable(false), IgnoreDataMember]
        public double Right => Start == null ? End ?? double.NaN :
                               End == null ? (double) Start : Math.Max((double) Start, (double) End);

        [Browsable(false)] public double? Start { get; set; }

        [Browsable(false), UsedImplicitly]
        public double? DisplayStart => ToDisplayCoords(Start, DistanceUnit);

        [Browsable(false)] public double? End { get; set; }

        [Browsable(false), UsedImplicitly]
        public double? DisplayEnd => ToDisplayCoords(End, DistanceUnit);

        [Browsable(false)] public string DistanceUnit { get; set; }

        [Browsable(false)] public NumId? MapSetId { get; set; }

        [Browsable(false)] public NumId? MapId { get; set; }

        [Browsable(false)] public decimal? MapLength { get; set; }

        [Browsable(false)] public double? Score { get; set; }


        public virtual int CompareTo(object obj)
        {
            var other = obj as SearchHit;
            // Comparing with null or with an object that is not a SearchHit throws instead of
            // returning an order.
            if (other == null) throw new InvalidOperationException("other == null");
            // GetStart returns -1 for a hit with no Start, so such hits sort before positioned
            // hits on the same map.
            double start = GetStart();
            double otherStart = other.GetStart();
            var chromosComparer = new ChromosomeComparer();
            // ChromosomeComparer orders the map names first; the start position only breaks ties.
            int cmp = chromosComparer.Compare(MapName, other.MapName);
            return cmp != 0 ? cmp : start.CompareTo(otherStart);
        }

        private double GetStart()
        {
            if (Start == null) return -1;
            double start = (double) Start;
            return End == null ? start : Math.Min(start, (double) End);
        }

        public virtual int CompareTo(SearchHit other)
        {
            return CompareTo((object) other);
        }

        public static double? ToDisplayCoords(double? coord, string distanceUnit)
        {
            // Only base-pair units shift: a stored 0 shows as 1. Other units pass through
            // unchanged, and null stays null.
            return coord == null ? null : "bp".Equals(distanceUnit) ? coord + 1.0 : coord;
        }
    }
}
