/*
 * Plot cell that relates a reference line to a connected line. It carries settable cluster colors,
 * clusters of line connectors and connector points, plus a read-only total point count and
 * ConnectorCounts.
 */
using System.Collections.Generic;
using Qualara.Statistics.Clustering;
using NorveRel.MultiMap;
using TorleNex.GraphicsDX;
using TorleNex.MatrixChart;

namespace Garvanor.Controls.MultiMap
{
    public interface IRelatedLineCell : IPlotCell
    {
        IVarietyLine ReferenceLine { get; }
        IVarietyLine ConnectedLine { get; }

        IColorListDX ClusterColors { get; set; }
        IReadOnlyCollection<IPointCluster<ILineConnector>> Clusters { get; set; }
        IReadOnlyCollection<ILineConnector> Points { get; set; }
        int TotalPointCount { get; }
        ConnectorCounts ConnectorCounts { get; }
    }
}
