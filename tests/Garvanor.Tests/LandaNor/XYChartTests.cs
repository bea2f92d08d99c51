using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LandaNor;
using NorveRel.CommonModels;
using Qualara.Db;
using Qualara.GUI;
using Xunit;

namespace Garvanor.Tests.LandaNor
{
    public class XYChartTests
    {
        /// <summary>
        /// An MA-plot of genes whose treatment is above control (every difference 2 to 3): the
        /// detrended differences, near zero, are drawn inside the plot's frame (3 to 182 of 212).
        /// </summary>
        [Fact]
        public void AnMAPlotOfRaisedTreatmentsDrawsEveryPointInsideThePlot()
        {
            var points = new[] { (1f, 3f), (2f, 4.5f), (3f, 5f), (4f, 7f), (5f, 7.5f), (6f, 9f) }
                .Select((p, i) => new NamedPoint { X = p.Item1, Y = p.Item2, Id = new NumId(i + 1L) }).ToList();
            using (var chart = new XYChart { Size = new Size(328, 212) })
            {
                chart.Model = new XYChartModel(points);
                chart.Model.Mode = XYChartModel.Modes.MA;
                var screen = chart.ScreenPoints().Select(p => p.ScreenPoint.Y).ToList();
                Assert.Equal(6, screen.Count);
                Assert.All(screen, y => Assert.InRange(y, 3, 212 - 30));
            }
        }

        /// <summary>
        /// An MA-plot given another model draws the new model's points, not the last model's.
        /// </summary>
        [Fact]
        public void AnMAPlotGivenANewModelDrawsTheNewPoints()
        {
            List<NamedPoint> Points(long firstId) => Enumerable.Range(0, 4)
                .Select(i => new NamedPoint { X = i + 1, Y = i + 3, Id = new NumId(firstId + i) }).ToList();
            using (var chart = new XYChart { Size = new Size(328, 212) })
            {
                chart.Model = new XYChartModel(Points(1L));
                chart.Model.Mode = XYChartModel.Modes.MA;
                Assert.Equal(4, chart.ScreenPoints().Count());

                chart.Model = new XYChartModel(Points(11L)) { Mode = XYChartModel.Modes.MA };
                Assert.Equal(new[] { 11L, 12L, 13L, 14L }, chart.ScreenPoints().Select(p => p.ModelPoint.Id.Value).ToArray());
            }
        }
    }
}
