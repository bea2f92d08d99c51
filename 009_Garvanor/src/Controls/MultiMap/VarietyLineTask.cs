using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
    /// <summary>
    /// A multi-map task about one line (or none): its name and weight for progress, the tracker
    /// that times it, and the text that names it to the user.
    /// </summary>
    public class VarietyLineTask : IMultiMapTask
    {
        public readonly IVarietyLine Line;

        public VarietyLineTask(IVarietyLine line, int weight, string name)
        {
            Line = line;
            Weight = weight;
            Name = name;
        }

        public string Name { get; }

        public int Weight { get; }

        /// <summary>The id of the task's line, or the invalid id when it has none.</summary>
        public NumId LineId => Line?.LineId ?? NumId.INVALID_ID;

        /// <summary>Times the task from its queueing; disposed when it completes.</summary>
        public PerformanceTracker Tracker { get; set; }

        public virtual string UserText => Line?.DisplayName ?? string.Empty;

        /// <summary>Whether removing the line makes this task pointless.</summary>
        public virtual bool AffectsLine(IVarietyLine line) => line != null && Equals(Line, line);

        public override string ToString() => string.IsNullOrEmpty(UserText) ? Name : Name + " (" + UserText + ")";
    }

    /// <summary>Clusters the connectors of one pair of lines into ribbons.</summary>
    public class ClusterConnectorsTask : VarietyLineTask
    {
        public readonly ConnectorSetKey Key;

        public ClusterConnectorsTask(ConnectorSetKey key, int weight) : base(key.FromLine, weight, "Cluster connectors")
        {
            Key = key;
        }

        public override string UserText => $"{Key.FromLine?.DisplayName} x {Key.ToLine?.DisplayName}";

        public override bool AffectsLine(IVarietyLine line) => line != null && (Equals(Key.FromLine, line) || Equals(Key.ToLine, line));
    }

    /// <summary>
    /// Finds the connectors between a displayed line and another line, from the features that
    /// both have loaded when the task runs.
    /// </summary>
    public class CalculateConnectorsTask : VarietyLineTask
    {
        public readonly ChosenVarietyLine RefLine;
        public readonly IVarietyLine NonRefLine;
        public readonly bool ToReference;
        public readonly bool ToNeighbors;

        public CalculateConnectorsTask(ChosenVarietyLine refLine, IVarietyLine nonRefLine, bool toReference, bool toNeighbors, int weight)
            : base(refLine.Line, weight, "Calculate connectors")
        {
            RefLine = refLine;
            NonRefLine = nonRefLine;
            ToReference = toReference;
            ToNeighbors = toNeighbors;
        }

        public IDictionary<NumId, IEnumerable<ILineFeature>> RefFeatures => RefLine.Line.FeaturesByGlobalId;

        public IDictionary<NumId, IEnumerable<ILineFeature>> NonRefFeaturesMap => (NonRefLine as VarietyLine)?.FeaturesByGlobalId;

        public IEnumerable<ILineFeature> NonRefFeatures => NonRefLine?.Features;

        public override string UserText => $"{Line?.DisplayName} x {NonRefLine?.DisplayName}";

        public override bool AffectsLine(IVarietyLine line) => base.AffectsLine(line) || (line != null && Equals(NonRefLine, line));
    }
}
