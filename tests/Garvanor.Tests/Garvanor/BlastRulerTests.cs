using System.Collections.Generic;
using System.Drawing;
using global::Garvanor.Forms.BlastRun;
using Qualara.Common;
using Xunit;

namespace Garvanor.Tests.Garvanor
{
    /// <summary>
    /// The genome ruler of the blast hit panel steps by a round number of bases about 100 pixels
    /// apart, labels 1-based multiples of the step (the tick labelled 1000 stands at base 999),
    /// and adds ExtraTickCount ticks beyond each end of the visible range.
    /// </summary>
    public class BlastRulerTests
    {
        [Fact]
        public void TicksStepRoundly1BasedWithExtraTicksBeyondTheEnds()
        {
            var labels = new List<double>();
            var positions = new List<double>();
            var ruler = new RulerSpec(m => { positions.Add(m); return m * 0.1; }, v => { labels.Add(v); return v.ToString(); }, null, true, true)
            {
                Font = SystemFonts.DefaultFont, IsHorizontal = true, IsBpUnits = true, ExtraTickCount = 1, Verbose = true
            };
            using (var bitmap = new Bitmap(300, 50))
            using (var g = Graphics.FromImage(bitmap))
            {
                // 0.1 pixel per base: 100 pixels are 1000 bases.
                ruler.RenderRulerTickMarks(g, new IntervalD(2999, 500), 0.1, 25);
            }
            Assert.Equal(new double[] { -1000, 0, 1000, 2000, 3000, 4000 }, labels);
            Assert.Equal(new double[] { -1001, -1, 999, 1999, 2999, 3999 }, positions);
        }
    }
}
