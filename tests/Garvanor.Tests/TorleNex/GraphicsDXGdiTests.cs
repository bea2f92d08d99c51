/*
 * Draws with GraphicsDXGDI onto a 20×20 bitmap that has been cleared to white, then samples single
 * pixels. This checks the edges of point squares, that a rectangle's outline lies over its fill,
 * fills by a color, and that a temporary clip ends when its using block ends.
 */
using System.Drawing;
using TorleNex.GraphicsDX;
using Xunit;

namespace Garvanor.Tests.TorleNex
{
    /// <summary>
    /// The GDI+ back end of GraphicsDX, drawing into a bitmap.
    /// </summary>
    public class GraphicsDXGdiTests
    {
        /// <summary>
        /// The Graphics is disposed before the bitmap is returned, so every drawing step has been
        /// applied; the caller owns and disposes the bitmap.
        /// </summary>
        private static Bitmap Draw(System.Action<GraphicsDX> draw)
        {
            var bitmap = new Bitmap(20, 20);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                var g = new GraphicsDXGDI(graphics);
                g.Resize(20, 20);
                g.Clear(Color.White);
                draw(g);
            }
            return bitmap;
        }

        /// <summary>
        /// Compares ARGB values, because Color equality also compares the name, so a known color
        /// such as Color.Red never equals the unnamed color that GetPixel returns.
        /// </summary>
        private static bool IsRed(Bitmap b, int x, int y) => b.GetPixel(x, y).ToArgb() == Color.Red.ToArgb();

        [Fact]
        public void PreparedPointsFillSquaresOfTheRadiusAroundEachPoint()
        {
            using (var b = Draw(g =>
            {
                using (var brush = g.CreateBrush(Color.Red))
                using (var points = g.PreparePoints(new[] { new Point(10, 10) }, 4))
                    g.FillRectangles(brush, points);
            }))
            {
                // Red at 8 and 11 but not at 7 or 12 means that radius 4 around (10, 10) fills a
                // 4-pixel square from x − 2 to x + 1.
                Assert.True(IsRed(b, 8, 8));
                Assert.True(IsRed(b, 11, 11));
                Assert.False(IsRed(b, 7, 7));
                Assert.False(IsRed(b, 12, 12));
            }
        }

        /// <summary>A filled rectangle's outline stands whole over its fill, on every side.</summary>
        [Fact]
        public void AFilledRectanglesOutlineIsDrawnOverItsFill()
        {
            using (var b = Draw(g =>
            {
                using (var pen = g.CreatePen(Color.Red, 3))
                using (var brush = g.CreateBrush(Color.Blue))
                    g.DrawFilledRectangle(pen, brush, new Rectangle(5, 5, 10, 10));
            }))
            {
                // The outline is red on all four edges of the rectangle from 5 to 14, while the
                // centre keeps the blue fill.
                Assert.True(IsRed(b, 5, 10));
                Assert.True(IsRed(b, 10, 5));
                Assert.True(IsRed(b, 14, 10));
                Assert.True(IsRed(b, 10, 14));
                Assert.False(IsRed(b, 10, 10));
            }
        }

        /// <summary>A surface made from a Graphics fills by a color as one made for a control does.</summary>
        [Fact]
        public void AFillByAColorOnASurfaceMadeFromAGraphicsTakesThatColor()
        {
            using (var b = Draw(g => g.FillRectangle(Color.Red, new Rectangle(5, 5, 10, 10))))
            {
                Assert.True(IsRed(b, 10, 10));
                Assert.False(IsRed(b, 2, 2));
            }
        }

        [Fact]
        public void ClipHoldsOnlyUntilItsBlockEnds()
        {
            using (var b = Draw(g =>
            {
                using (var brush = g.CreateBrush(Color.Red))
                {
                    // Disposing the returned object ends the clip, so only 0–4 of this 10×10 fill
                    // is drawn.
                    using (g.TemporarilyClipTo(new Rectangle(0, 0, 5, 5)))
                        g.FillRectangle(brush, new Rectangle(0, 0, 10, 10));
                    g.FillRectangle(brush, new Rectangle(15, 15, 5, 5));
                }
            }))
            {
                Assert.True(IsRed(b, 2, 2));
                // (7, 7) lies inside the fill but outside the clip; (17, 17) being red shows that
                // later drawing is unclipped.
                Assert.False(IsRed(b, 7, 7));
                Assert.True(IsRed(b, 17, 17));
            }
        }
    }
}
