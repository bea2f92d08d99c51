using System.Drawing;
using global::Garvanor.Forms.BlastRun;
using Xunit;

namespace Garvanor.Tests.Garvanor
{
    /// <summary>
    /// A BLAST hit box is centred on its axis position across the thickness, capped in thickness,
    /// inset by a capped margin along its length; flipped, it stands upright and is measured
    /// from the far edge.
    /// </summary>
    public class BlastBoxLayoutTests
    {
        private static BoxLayout Layout() => new BoxLayout
        {
            AxisPosition = 0.5, AxisThickness = 0.3, MaxAxisThicknessPix = 20, Margin = 0.1, MaxMarginPix = 8
        };

        [Fact]
        public void LaysOutACentredCappedBoxEitherWay()
        {
            var layout = Layout();
            Assert.Equal(new Rectangle(8, 40, 184, 20), layout.LayOut(200, 100, false));
            var extents = layout.GetExtents(false);
            Assert.Equal(8, extents.Start);
            Assert.Equal(192, extents.End);

            Assert.Equal(new Rectangle(40, 8, 20, 184), Layout().LayOut(200, 100, true));
        }
    }
}
