/*
 * Checks how a 2D plot cell maps model coordinates onto a screen rectangle and back, first with
 * plain axes and then with the Y axis inverted.
 */
using System.Drawing;
using TorleNex.MatrixChart;
using Xunit;

namespace Garvanor.Tests.TorleNex
{
    public class PlotCellScalingTests
    {
        /// <summary>
        /// Left 10, top 20, 200 wide and 100 high.
        /// </summary>
        private static readonly Rectangle SCREEN = new Rectangle(10, 20, 200, 100);

        [Fact]
        public void ModelPointsMapLinearlyOntoTheCellAndBack()
        {
            var cell = new PlotCell2D
            {
                XAxis = new PlotAxis(0, 10, false, false),
                YAxis = new PlotAxis(0, 100, false, false)
            };

            // x 5 of 0-10 is halfway across 200 pixels: 10+100=110. y 25 of 0-100 is a quarter of
            // the 100 pixels down from the top: 20+25=45.
            Assert.Equal(new Point(110, 45), cell.ModelToScreen(5, 25, SCREEN));
            var model = cell.ScreenToModel(110, 45, SCREEN);
            Assert.Equal(5d, model.X, 6);
            Assert.Equal(25d, model.Y, 6);
        }

        [Fact]
        public void InvertedAxisCountsFromTheFarEdge()
        {
            var cell = new PlotCell2D
            {
                XAxis = new PlotAxis(0, 10, false, false),
                YAxis = new PlotAxis(0, 100, false, false)
            };
            cell.SetInverted(false, true);

            Assert.True(cell.InvertY);
            // Inverted, y 25 is counted up from the bottom edge at 120: 120-25=95.
            Assert.Equal(new Point(110, 95), cell.ModelToScreen(5, 25, SCREEN));
            Assert.Equal(25d, cell.ScreenToModel(110, 95, SCREEN).Y, 6);
        }
    }
}
