using System;
using NorveRel.Highlight;
using Qualara.Db;

namespace NorveRel.MultiMap
{
    /// <summary>
    /// A feature (a marker mapping or an annotation) placed on a variety line. Left is never
    /// greater than Right: a feature given with its start after its end is on the opposite
    /// strand, and one whose ends meet is a point.
    /// </summary>
    public abstract class LineFeature : ILineFeature
    {
        public NumId Id { get; set; }
        public NumId GlobalId { get; set; }
        public string DisplayName { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
        public FeatureFlags Flags { get; set; }

        protected LineFeature()
        {
        }

        protected LineFeature(NumId mappingId, NumId globalId, string displayName, double start, double end)
            : this(mappingId, globalId, displayName, Math.Min(start, end), Math.Max(start, end),
                (start > end ? FeatureFlags.OppStrand : FeatureFlags.None) | (start == end ? FeatureFlags.Point : FeatureFlags.None))
        {
        }

        protected LineFeature(NumId mappingId, NumId globalId, string displayName, double left, double right, FeatureFlags flags)
        {
            Id = mappingId;
            GlobalId = globalId;
            DisplayName = displayName;
            Left = left;
            Right = right;
            Flags = flags;
        }

        public abstract IItemHighlight ToItemHighlight();

        public override string ToString()
        {
            return $"{DisplayName} [{Left}-{Right}]";
        }
    }
}
