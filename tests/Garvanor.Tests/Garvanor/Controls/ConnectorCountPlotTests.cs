using global::Garvanor.Controls.MultiMap;
using NorveRel.MultiMap;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// The matrix view's count cell (right of its diagonal) counts the connectors it is handed, for
    /// its text and the Venn counts beside it.
    /// </summary>
    public class ConnectorCountPlotTests
    {
        [Fact]
        public void ACountCellCountsTheConnectorsItHolds()
        {
            var plot = new ConnectorCountPlot(null, null) { Points = new ILineConnector[] { new LineConnector(1, 2), new LineConnector(3, 4) } };

            Assert.Equal(2, plot.TotalPointCount);
            Assert.Equal(2, plot.ConnectorCounts.RefConnectorCount);
            plot.Points = null;
            Assert.Equal(0, plot.TotalPointCount);
        }
    }
}
