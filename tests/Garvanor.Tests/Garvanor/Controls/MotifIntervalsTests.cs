using global::Garvanor.Controls.Collapse;
using Qualara.Common;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// The collapse ruler draws motifs as they fit the view: cut to the visible window, joined
    /// when closer than a pixel, and at least a pixel wide; nothing is drawn without a zoom.
    /// </summary>
    public class MotifIntervalsTests
    {
        [Fact]
        public void MotifsAreCutJoinedAndWidenedToThePixel()
        {
            var motifs = new[] { new IntLightInterval(12, 10), new IntLightInterval(14, 15), new IntLightInterval(40, 40), new IntLightInterval(100, 120), new IntLightInterval(200, 210) };
            var cache = new MotifsVisibleIntervals();

            var shown = cache.GetVisibleMotifsIntervals(motifs, 5, 115, 5, 0.25, true);

            Assert.Equal(new[] { new IntLightInterval(10, 15), new IntLightInterval(40, 43), new IntLightInterval(100, 110) }, shown);
            Assert.Same(shown, cache.GetVisibleMotifsIntervals(motifs, 5, 115, 5, 0.25, true));
            Assert.Null(cache.GetVisibleMotifsIntervals(motifs, 5, 115, 5, 0, false));
        }
    }
}
