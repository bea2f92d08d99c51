using System;
using System.Drawing;
using System.Windows.Forms;
using global::Garvanor;
using global::Garvanor.Elements;
using LandaNor.EngineLib;
using NorveRel.CommonModels;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// The map stage's wheel zoom, on a plate placed on the stage's root (itself zoomed by 2): a
    /// notch zooms the plate about the mouse, so the plate position under the mouse stays put, the
    /// opposite notch undoes it, and the stage refuses to zoom in past its limit or to shrink a
    /// plate that limits its zoom below the floor.
    /// </summary>
    public class StageZoomTests
    {
        private const int MouseY = 400;

        private static MouseEventArgs Notch(int delta) => new MouseEventArgs(MouseButtons.None, 0, 50, MouseY, delta);

        /// <summary>
        /// The plate's own Y (unzoomed, from its top) that the screen Y shows.
        /// </summary>
        private static double PlateYAt(Plate plate, double screenY) => (screenY - plate.PrecisionScreenRect.Top) / (plate.ScaleY * plate.ParentScaleY);

        [Fact]
        public void AWheelNotchZoomsAboutTheMouseAndStopsAtTheStageLimits()
        {
            using (var control = new Control())
            {
                var root = new MapRootElement { DrawingControl = control, ScaleY = 2 };
                var mapItem = new MapItem(new NumId(1L), "chr1") { Start = 0, End = 1000, MapSet = new MapSetItem { MapType = Maps.MapType.Physical } };
                var plate = new Plate(new RectangleF(30, 40, 100, 520), mapItem.MapId, Maps.MapType.Physical, mapItem);
                root.AddChild(plate, 1);
                double underMouse = PlateYAt(plate, MouseY);

                // A notch of 30 is five zoom steps of the wheel increment.
                root.ChangeScaleY(control, Notch(30));
                Assert.Equal(Math.Pow(AbstractBaseElement.WheelZoomIncrement, 5), plate.ScaleY, 3);
                Assert.Equal(2, plate.ParentScaleY);
                // Each step keeps the point to within the pixel that the screen rectangle rounds to.
                Assert.InRange(PlateYAt(plate, MouseY), underMouse - 3, underMouse + 3);

                root.ChangeScaleY(control, Notch(-30));
                Assert.Equal(1, plate.ScaleY, 3);
                Assert.InRange(PlateYAt(plate, MouseY), underMouse - 6, underMouse + 6);

                // 24000 * 2 * 1.05^5 passes the stage's 50000: the notch is refused.
                plate.ScaleY = 24000;
                root.ChangeScaleY(control, Notch(30));
                Assert.Equal(24000, plate.ScaleY);

                // 0.006 * 2 / 1.05^5 falls under 0.01: a plate that limits its zoom keeps its size.
                plate.ScaleY = 0.006f;
                plate.CanLimitZoom = true;
                root.ChangeScaleY(control, Notch(-30));
                Assert.Equal(0.006f, plate.ScaleY);
                plate.CanLimitZoom = false;
                root.ChangeScaleY(control, Notch(-30));
                Assert.True(plate.ScaleY < 0.006f);
            }
        }
    }
}
