using System.Collections.Generic;
using Qualara.Common;
using Xunit;

namespace Garvanor.Tests.Garvanor
{
    /// <summary>
    /// A gene is drawn as its exons joined by introns across the given width; an intron so long
    /// that the exons would vanish is shortened to 0.7 of the exons' length, and positions map to
    /// pixels and back through the shortened chain.
    /// </summary>
    public class GeneLayoutTests
    {
        [Fact]
        public void ALongIntronIsShortenedAndPositionsMapThroughIt()
        {
            // Two exons of 100 with an intron of 10,000: shortened to 140, so the chain is 340 long.
            var exons = new List<Interval> { new Interval(1, 100), new Interval(10101, 10200) };

            IList<GeneRendering.ExonPixelInterval> layout = GeneRendering.ExonsToPixelIntervals(exons, 0, 340);

            Assert.Equal(2, layout.Count);
            Assert.Equal(0, layout[0].PixelInterval.Start, 6);
            Assert.Equal(100, layout[0].PixelInterval.End, 6);
            Assert.False(layout[0].PreviousIntronIsTrimmed);
            Assert.True(layout[1].PreviousIntronIsTrimmed);
            Assert.Equal(240, layout[1].PixelInterval.Start, 6);
            Assert.Equal(340, layout[1].PixelInterval.End, 6);

            Assert.Equal(240, GeneRendering.ConvertNucPositionToPixel(layout, 10101), 6);
            Assert.Equal(100, GeneRendering.ConvertNucPositionToPixel(layout, 100), 6);
            Assert.Equal(10151, GeneRendering.ConvertPixelToNucPosition(layout, 290));
        }

        [Fact]
        public void ShortIntronsKeepTheirLengthAndTheChainFillsTheWidth()
        {
            var exons = new List<Interval> { new Interval(1, 100), new Interval(151, 250) };

            IList<GeneRendering.ExonPixelInterval> layout = GeneRendering.ExonsToPixelIntervals(exons, 10, 500);

            // 100 + 50 + 100 nucleotides over 500 pixels: 2 pixels each, from x = 10.
            Assert.False(layout[1].PreviousIntronIsTrimmed);
            Assert.Equal(10, layout[0].PixelInterval.Start, 6);
            Assert.Equal(210, layout[0].PixelInterval.End, 6);
            Assert.Equal(310, layout[1].PixelInterval.Start, 6);
            Assert.Equal(510, layout[1].PixelInterval.End, 6);
            Assert.Empty(GeneRendering.ExonsToPixelIntervals(exons, 0, 0));
        }
    }
}
