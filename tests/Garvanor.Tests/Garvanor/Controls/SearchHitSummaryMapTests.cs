using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using global::Garvanor.Controls.SearchHitSummary;
using NorveRel.Search;
using Qualara.Common;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// One map's column of the hit summary: a hit is drawn as a line across the map, scaled in the
    /// map set's display interval below the map's name.
    /// </summary>
    public class SearchHitSummaryMapTests
    {
        /// <summary>
        /// Hits given before the display interval wait for it: at 500 of 0..1000, in 90 pixels
        /// (110 less the name's 10, its margin 5 and the bottom 5), the line is 45 below the
        /// name's 15.
        /// </summary>
        [Fact]
        public void HitsGivenBeforeTheDisplayIntervalAreDrawnOnceItIsSet()
        {
            var map = new SearchHitSummaryMap { MapName = "chr1", Height = 110, Width = 15, MapInterval = new IntervalD(0, 1000) };
            map.SearchHits = new List<SearchHit> { new SearchHit { Start = 500 } };
            map.MapSetDisplayInterval = new IntervalD(0, 1000);

            using (var bitmap = Render(map))
            {
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(7, 60).ToArgb());
                Assert.Equal(Color.Plum.ToArgb(), bitmap.GetPixel(7, 55).ToArgb());
            }
        }

        /// <summary>
        /// A bottom margin of 25 given after the hits leaves 70 pixels, so the hit at 500 moves up
        /// with its box to 35 below the name's 15.
        /// </summary>
        [Fact]
        public void ABottomMarginGivenAfterTheHitsMovesTheirLines()
        {
            var map = new SearchHitSummaryMap { MapName = "chr1", Height = 110, Width = 15, MapInterval = new IntervalD(0, 1000), MapSetDisplayInterval = new IntervalD(0, 1000) };
            map.SearchHits = new List<SearchHit> { new SearchHit { Start = 500 } };
            map.MapMarginBottom = 25;

            using (var bitmap = Render(map))
            {
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(7, 50).ToArgb());
                Assert.Equal(Color.Plum.ToArgb(), bitmap.GetPixel(7, 60).ToArgb());
            }
        }

        /// <summary>A width given after both intervals widens the map's box too, not just its hit lines.</summary>
        [Fact]
        public void AWidthGivenLastWidensTheMapsBox()
        {
            var map = new SearchHitSummaryMap { MapName = "chr1", Height = 110, MapInterval = new IntervalD(0, 1000), MapSetDisplayInterval = new IntervalD(0, 1000) };
            map.Width = 15;

            using (var bitmap = Render(map))
            {
                Assert.Equal(Color.Plum.ToArgb(), bitmap.GetPixel(7, 55).ToArgb());
            }
        }

        private static Bitmap Render(SearchHitSummaryMap map)
        {
            var bitmap = new Bitmap(20, 120);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                map.Render(new PaintEventArgs(graphics, new Rectangle(0, 0, 20, 120)));
            }
            return bitmap;
        }
    }
}
