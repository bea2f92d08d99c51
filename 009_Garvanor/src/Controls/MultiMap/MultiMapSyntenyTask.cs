using System.Collections.Generic;
using Qualara.Db;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
    /// <summary>
    /// A task of a synteny matrix's controller; the controller cancels its own tasks by
    /// ParentController.
    /// </summary>
    public abstract class MultiMapSyntenyTask : IMultiMapTask
    {
        public readonly MultiMapSyntenyController ParentController;

        protected MultiMapSyntenyTask(MultiMapSyntenyController parentController, string name, int weight = 1)
        {
            ParentController = parentController;
            Name = name;
            Weight = weight;
        }

        public string Name { get; }

        public int Weight { get; }

        public override string ToString() => Name;
    }

    /// <summary>Clusters the connectors of one cell of the matrix into ribbons.</summary>
    public class ClusterSyntenyConnectorsTask : MultiMapSyntenyTask
    {
        public readonly ConnectorSetKey Key;

        public ClusterSyntenyConnectorsTask(MultiMapSyntenyController parentController, ConnectorSetKey key)
            : base(parentController, "Cluster connectors")
        {
            Key = key;
        }
    }

    /// <summary>Rebuilds the shadow dots from the connectors loaded so far.</summary>
    public class RebuildShadowsTask : MultiMapSyntenyTask
    {
        public RebuildShadowsTask(MultiMapSyntenyController parentController)
            : base(parentController, "Rebuild shadows")
        {
        }
    }

    /// <summary>Loads the plot of the given lines: X against Y, or column against column when XKeys is null.</summary>
    public class LoadPlotTask : MultiMapSyntenyTask
    {
        public readonly IList<NumId> XKeys;
        public readonly IList<NumId> YKeys;

        public LoadPlotTask(MultiMapSyntenyController parentController, IList<NumId> xKeys, IList<NumId> yKeys)
            : base(parentController, "Load plot")
        {
            XKeys = xKeys;
            YKeys = yKeys;
        }
    }
}
