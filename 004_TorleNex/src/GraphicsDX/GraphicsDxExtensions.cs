/*
 * Draws small triangle markers with GDI+ and keeps pre-rendered copies for GraphicsDX surfaces.
 * DrawInversionIcon builds a three-point triangle whose direction and color follow the horizontal
 * and inverted flags. RenderInversionIcon fills an eight-entry bitmap cache on its first call,
 * then draws the matching bitmap. Both use the same index layout: horizontal = 4, inverted = 2,
 * highlight = 1.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

using Qualara.GUI;

namespace TorleNex.GraphicsDX
{
    public static class GraphicsDxExtensions
    {
        /// <summary>
        /// Cached bitmaps are drawn with this size rather than the default of 10, so cached icons
        /// are 9x9.
        /// </summary>
        public const int INVERSION_ICON_SIZE = 9;

        private static Bitmap[] inversionBitmapCache;
        
        public static void DrawInversionIcon(this Graphics g, int left, int top, bool horizontal, bool inverted, int size = 10, bool highlight = false)
        {
            // iconSize is the last pixel offset and size/2 the midpoint; e.g. size 9 gives offsets
            // 0 to 8 with the apex at offset 4.
            int iconSize = size - 1;
            
            Point[] points;
            bool red;

            if (horizontal)
            {
                // Horizontal and not inverted points right with its apex at the middle of the
                // right edge and is green; inverted points left and is red.
                if (!inverted)
                {
                    red = false;
                    points = new[] {
                        new Point(left, top),
                        new Point(left + iconSize, top + size/2),
                        new Point(left, top + iconSize)
                    };
                }
                else
                {
                    red = true;
                    int rightmost = left + iconSize;
                    points = new[] {
                        new Point(left, top + (size/2)),
                        new Point(rightmost, top),
                        new Point(rightmost, top + iconSize)
                    };
                }
            }
            else
            {
                // Vertical and not inverted points down; inverted points up and is red.
                if (!inverted)
                {
                    red = false;
                    points = new[] {
                        new Point(left, top),
                        new Point(left + iconSize, top),
                        new Point(left + size/2, top + iconSize)
                    };
                }
                else
                {
                    red = true;
                    int lowermost = top + iconSize;
                    points = new[] {
                        new Point(left + (size/2), top),
                        new Point(left + iconSize, lowermost),
                        new Point(left, lowermost)
                    };
                }
            }
            
            // Highlighted icons use the shared opaque stock brush and pen. The others use alpha 64
            // of 255, with a brush and pen made for the call and disposed straight away.
            if (highlight) {
                g.FillPolygon(red ? Brushes.Red : Brushes.LightGreen, points);
                g.DrawPolygon(Pens.Black, points);
            }
            else
            {
                using (var brush = new SolidBrush(Color.FromArgb(64, red ? Color.Red : Color.LightGreen)))
                    g.FillPolygon(brush, points);
                using (var pen = new Pen(Color.FromArgb(64, Color.Black)))
                    g.DrawPolygon(pen, points);
            }
        }
        
        private static void PrepareInversionBitmapCache()
        {
            // The cache is built once and is assigned only after all eight bitmaps are drawn.
            if (inversionBitmapCache != null)
                return;

            var cache = new Bitmap[8];

            for (int hori = 0; hori < 2; hori++) {
                var horizontal = hori == 1;
                for (int inv = 0; inv < 2; inv++) {
                    var inverted = inv == 1;
                    for (int high = 0; high < 2; high++) {
                        var highlighted = high == 1;
                        var bitmap = new Bitmap(INVERSION_ICON_SIZE, INVERSION_ICON_SIZE);
                        using (var tempGraphics = Graphics.FromImage(bitmap))
                        using (tempGraphics.TemporarilySwitchTo(SmoothingMode.HighQuality)) {
                            DrawInversionIcon(tempGraphics, 0, 0, horizontal, inverted, INVERSION_ICON_SIZE, highlighted);
                        }
                        // E.g. horizontal, not inverted and highlighted gives (1 << 2) | (0 << 1)
                        // | 1 = 5, the same index RenderInversionIcon computes from the flags.
                        cache[(hori << 2) | (inv << 1) | high] = bitmap;
                    }
                }
            }
            
            inversionBitmapCache = cache;
        }
        
        public static void RenderInversionIcon(this TorleNex.GraphicsDX.GraphicsDX g, int left, int top, bool horizontal, bool inverted, bool highlight = false)
        {
            PrepareInversionBitmapCache();
            
            int cacheKey = 0;

            if (horizontal)
                cacheKey |= 4;
            if (inverted)
                cacheKey |= 2;
            if (highlight)
                cacheKey |= 1;
            
            // Draws the cached 9x9 bitmap at native size at (left, top), with the ints widened to
            // float.
            g.DrawImage(inversionBitmapCache[cacheKey], left, top);
        }

    }
}
