using System.Collections.Generic;
using JetBrains.Annotations;
using Qualara.Collections.Generic;
using NorveRel.Highlight;

namespace NorveRel.MultiMap
{
    /// <summary>
    /// The connectors between two variety lines, with what is worked out from them: the anchors of
    /// both sides, the ribbons they cluster into and the connectors left over as noise, and the
    /// connectors of the pinned features.
    /// </summary>
    public class ConnectorSet
    {
        [NotNull] public readonly IVarietyLine FromLine;
        [NotNull] public readonly IVarietyLine ToLine;

        /// <summary>
        /// Every connector, From on FromLine and To on ToLine.
        /// </summary>
        public IList<ILineConnector> Connectors { get; } = new List<ILineConnector>();

        /// <summary>
        /// The connectors of each feature, by the highlight of the feature at either end.
        /// </summary>
        public SparseMultiDictionary<IItemHighlight, ILineConnector> ConnectorsByFeature { get; } =
            new SparseMultiDictionary<IItemHighlight, ILineConnector>();

        /// <summary>
        /// How many distinct features the connectors join; null while not counted.
        /// </summary>
        public int? DistinctConnectedFeatureCount { get; set; }

        /// <summary>
        /// The core ranges of both sides; null until worked out from the connectors.
        /// </summary>
        public BalancedAnchors? Anchors { get; set; }

        /// <summary>
        /// A thinned list of connectors that stands for all of them when drawn at RepresentativeBinCount
        /// bins or fewer; null when there is none.
        /// </summary>
        public ICollection<ILineConnector> RepresentativeConnectors { get; set; }
        public int RepresentativeBinCount { get; set; }

        /// <summary>
        /// The ribbons the connectors cluster into, and the connectors in no ribbon; null until clustered.
        /// </summary>
        public IList<ClusteredRibbon> Ribbons { get; set; }
        public IList<ILineConnector> NoiseConnectors { get; set; }

        /// <summary>
        /// The connectors of the pinned features; null when none is pinned.
        /// </summary>
        public ICollection<ILineConnector> PinnedConnectors { get; set; }

        public ConnectorSet([NotNull] IVarietyLine fromLine, [NotNull] IVarietyLine toLine)
        {
            var key = new ConnectorSetKey(fromLine, toLine);
            FromLine = key.FromLine;
            ToLine = key.ToLine;
        }

        public ConnectorSetKey GetKey()
        {
            return new ConnectorSetKey(FromLine, ToLine);
        }

        /// <summary>
        /// Whether the line is at either end.
        /// </summary>
        public bool IsConnectedTo(IVarietyLine line)
        {
            return line != null && (Equals(FromLine, line) || Equals(ToLine, line));
        }

        /// <summary>
        /// Whether the set joins these two lines, in either order.
        /// </summary>
        public bool Matches(IVarietyLine line, IVarietyLine otherLine)
        {
            return Equals(FromLine, line) && Equals(ToLine, otherLine)
                   || Equals(FromLine, otherLine) && Equals(ToLine, line);
        }

        /// <summary>
        /// The core ranges on the two given lines, each on its own side: the anchors of FromLine come
        /// first when line is FromLine, else the sides swap. Not valid while the anchors are not worked
        /// out or the lines are not this set's.
        /// </summary>
        public CorePair GetCoreIntervals(IVarietyLine line, IVarietyLine otherLine)
        {
            if (!Anchors.HasValue)
                return default(CorePair);
            var anchors = Anchors.Value;
            if (Equals(FromLine, line) && Equals(ToLine, otherLine))
                return new CorePair(anchors.From.CoreInterval, anchors.To.CoreInterval, anchors.Inverted);
            if (Equals(ToLine, line) && Equals(FromLine, otherLine))
                return new CorePair(anchors.To.CoreInterval, anchors.From.CoreInterval, anchors.Inverted);
            return default(CorePair);
        }
    }
}
