using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// Safe screen rectangles, triangles, centred vertical text and colour arithmetic on HSV.
    /// </summary>
    public static partial class GraphicsExtension
    {
        /// <summary>
        /// GDI+ fails on coordinates far outside the screen, as a deeply zoomed element has;
        /// safe rectangles are cut to this range.
        /// </summary>
        public const int SAFE_COORD = 32000;

        /// <summary>
        /// The rectangle with its top and bottom cut to the range GDI+ can draw.
        /// </summary>
        public static Rectangle SafeRectV(this Rectangle r)
        {
            int top = Math.Max(r.Top, -SAFE_COORD);
            int bottom = Math.Min(r.Bottom, SAFE_COORD);
            return new Rectangle(r.X, top, r.Width, Math.Max(0, bottom - top));
        }

        /// <summary>
        /// The rectangle with its left and right cut to the range GDI+ can draw.
        /// </summary>
        public static Rectangle SafeRectH(this Rectangle r)
        {
            int left = Math.Max(r.Left, -SAFE_COORD);
            int right = Math.Min(r.Right, SAFE_COORD);
            return new Rectangle(left, r.Y, Math.Max(0, right - left), r.Height);
        }

        /// <summary>
        /// The rectangle with its left and right cut to <paramref name="extent"/> pixels either
        /// side of <paramref name="center"/>, so that a shape drawn zoomed in still reaches past
        /// the edges of a view centred there.
        /// </summary>
        public static Rectangle SafeRectH(this Rectangle r, int center, int extent)
        {
            int left = Math.Max(r.Left, center - extent);
            int right = Math.Min(r.Right, center + extent);
            return new Rectangle(left, r.Y, Math.Max(0, right - left), r.Height);
        }

        /// <summary>
        /// The smallest rectangle holding both; an empty one adds nothing.
        /// </summary>
        public static RectangleF SafeUnion(this RectangleF a, RectangleF b)
        {
            if (a.IsEmpty)
                return b;
            if (b.IsEmpty)
                return a;
            return RectangleF.Union(a, b);
        }

        /// <summary>
        /// The rectangle grown by a pixel on every side, so that a hairline element can still be
        /// hit with the mouse.
        /// </summary>
        public static Rectangle PixelWiderRectangle(this Rectangle r)
        {
            return new Rectangle(r.X - 1, r.Y - 1, r.Width + 2, r.Height + 2);
        }

        /// <summary>
        /// The rectangle grown by the given pixels on the left and on the right.
        /// </summary>
        public static Rectangle WiderRectangle(this Rectangle r, int pixels)
        {
            return new Rectangle(r.X - pixels, r.Y, r.Width + 2 * pixels, r.Height);
        }

        /// <summary>
        /// A triangle with its tip at <paramref name="apex"/> and its base, 2 * size long, size
        /// pixels away on the <paramref name="baseSide"/> of the tip.
        /// </summary>
        public static void FillTriangle(this Graphics g, Brush brush, Point apex, int size, DockStyle baseSide, Pen pen = null, Region clip = null)
        {
            Point a, b;
            switch (baseSide)
            {
                case DockStyle.Top:
                    a = new Point(apex.X - size, apex.Y - size);
                    b = new Point(apex.X + size, apex.Y - size);
                    break;
                case DockStyle.Left:
                    a = new Point(apex.X - size, apex.Y - size);
                    b = new Point(apex.X - size, apex.Y + size);
                    break;
                case DockStyle.Right:
                    a = new Point(apex.X + size, apex.Y - size);
                    b = new Point(apex.X + size, apex.Y + size);
                    break;
                default:
                    a = new Point(apex.X - size, apex.Y + size);
                    b = new Point(apex.X + size, apex.Y + size);
                    break;
            }
            Point[] points = { apex, a, b };
            Region oldClip = clip == null ? null : g.Clip;
            if (clip != null)
                g.Clip = clip;
            try
            {
                if (brush != null)
                    g.FillPolygon(brush, points);
                if (pen != null)
                    g.DrawPolygon(pen, points);
            }
            finally
            {
                if (oldClip != null)
                    g.Clip = oldClip;
            }
        }

        /// <summary>
        /// Vertical text cut to <paramref name="maxLength"/> pixels, ending in the ellipsis when
        /// it had to be cut.
        /// </summary>
        public static void DrawVerticalString(this Graphics g, string text, Font font, Brush brush, int x, int y, bool anchorTop, float maxLength, string ellipsis)
        {
            if (string.IsNullOrEmpty(text) || maxLength <= 0)
                return;
            if (g.MeasureString(text, font).Width > maxLength)
            {
                string cut = text;
                while (cut.Length > 0 && g.MeasureString(cut + ellipsis, font).Width > maxLength)
                    cut = cut.Substring(0, cut.Length - 1);
                text = cut.Length == 0 ? "" : cut + ellipsis;
            }
            if (text.Length > 0)
                g.DrawVerticalString(text, font, brush, x, y, anchorTop);
        }

        /// <summary>
        /// Vertical text, read downwards, whose middle is at (x, y).
        /// </summary>
        public static void DrawVerticalStringCentered(this Graphics g, string text, Font font, Brush brush, int x, int y)
        {
            if (string.IsNullOrEmpty(text))
                return;
            int length = (int)Math.Ceiling(g.MeasureString(text, font).Width);
            g.DrawVerticalString(text, font, brush, x, y - length / 2, true);
        }

        #region Colours

        public static Color BrushColor(this Brush brush)
        {
            switch (brush)
            {
                case SolidBrush solid:
                    return solid.Color;
                case LinearGradientBrush gradient:
                    return gradient.LinearColors[0];
                case HatchBrush hatch:
                    return hatch.ForegroundColor;
                default:
                    return Color.Empty;
            }
        }

        /// <summary>
        /// The colour with its HSL brightness (0-1) set, hue and saturation kept.
        /// </summary>
        public static Color SetBrightness(this Color color, float brightness)
        {
            double h = color.GetHue() / 360d;
            double s = color.GetSaturation();
            double l = Math.Max(0, Math.Min(1, brightness));
            double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
            double p = 2 * l - q;
            return Color.FromArgb(color.A, HueToRgb(p, q, h + 1d / 3), HueToRgb(p, q, h), HueToRgb(p, q, h - 1d / 3));
        }

        private static int HueToRgb(double p, double q, double t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            double c;
            if (t < 1d / 6) c = p + (q - p) * 6 * t;
            else if (t < 1d / 2) c = q;
            else if (t < 2d / 3) c = p + (q - p) * (2d / 3 - t) * 6;
            else c = p;
            return (int)Math.Round(Math.Max(0, Math.Min(1, c)) * 255);
        }

        /// <summary>
        /// The colour <paramref name="fraction"/> of the way from this one to the other (0 gives
        /// this colour, 1 the other), alpha included.
        /// </summary>
        public static Color BlendedWith(this Color color, Color other, double fraction)
        {
            double f = Math.Max(0, Math.Min(1, fraction));
            int Mix(int a, int b) => (int)Math.Round(a + (b - a) * f);
            return Color.FromArgb(Mix(color.A, other.A), Mix(color.R, other.R), Mix(color.G, other.G), Mix(color.B, other.B));
        }

        /// <summary>
        /// The colour for a density of <paramref name="fraction"/> (0-1): an empty bin gets the
        /// colour faded to <paramref name="minAlpha"/> and lightened by
        /// <paramref name="lightenPercent"/>, a full one the colour itself.
        /// </summary>
        public static Color AdjustColorCurve(Color color, float fraction, int minAlpha, int lightenPercent)
        {
            double f = Math.Max(0, Math.Min(1, fraction));
            Color light = color.BlendedWith(Color.FromArgb(color.A, Color.White), (1 - f) * lightenPercent / 100d);
            int alpha = (int)Math.Round(minAlpha + (color.A - minAlpha) * f);
            return Color.FromArgb(Math.Max(0, Math.Min(255, alpha)), light);
        }

        /// <summary>
        /// The colour, darkened or lightened until its brightness stands apart from the
        /// background's, so that text in it can be read there.
        /// </summary>
        public static Color AdjustContrast(Color color, Color background)
        {
            const float MIN_DIFFERENCE = 0.4f;
            float bg = background.GetBrightness();
            float fg = color.GetBrightness();
            if (Math.Abs(fg - bg) >= MIN_DIFFERENCE)
                return color;
            float target = bg > 0.5f ? Math.Max(0, bg - MIN_DIFFERENCE) : Math.Min(1, bg + MIN_DIFFERENCE);
            return color.SetBrightness(target);
        }

        #endregion

        public static void DrawFilledEllipse(this Graphics g, Pen pen, Brush brush, Rectangle rect)
        {
            if (brush != null)
                g.FillEllipse(brush, rect);
            if (pen != null)
                g.DrawEllipse(pen, rect);
        }

        /// <summary>
        /// A round LED lit to <paramref name="intensity"/> (0-1): green while on, grey while
        /// off, indeterminate half lit; with <paramref name="shaded"/> a highlight gives it depth.
        /// </summary>
        public static void RenderLed(this Graphics g, Rectangle rect, float intensity, CheckState state, bool shaded)
        {
            float lit = Math.Max(0, Math.Min(1, intensity));
            Color on = Color.FromArgb(40, 200, 40);
            Color off = Color.FromArgb(90, 90, 90);
            Color fill = state == CheckState.Checked ? off.BlendedWith(on, lit)
                : state == CheckState.Indeterminate ? off.BlendedWith(on, lit / 2) : off;
            using (new SmoothingPreserver(g, SmoothingMode.AntiAlias))
            {
                using (var brush = new SolidBrush(fill))
                    g.FillEllipse(brush, rect);
                if (shaded && rect.Width > 2 && rect.Height > 2)
                {
                    var spot = new Rectangle(rect.X + rect.Width / 5, rect.Y + rect.Height / 6, rect.Width / 2, rect.Height / 3);
                    using (var shine = new SolidBrush(Color.FromArgb((int)(60 + 100 * lit), Color.White)))
                        g.FillEllipse(shine, spot);
                }
                using (var pen = new Pen(fill.DarkerColor()))
                    g.DrawEllipse(pen, rect);
            }
        }

        /// <summary>
        /// A rounded button face in the colour, lighter at the top, with the text in its middle.
        /// </summary>
        public static void DrawShinyButton(this Graphics g, Rectangle rect, Color color, int radius, string text)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
                return;
            using (var brush = new LinearGradientBrush(rect, color.LighterColor(), color, LinearGradientMode.Vertical))
            using (var pen = new Pen(color.DarkerColor()))
            using (new SmoothingPreserver(g, SmoothingMode.AntiAlias))
            {
                g.FillRoundRectangle(brush, pen, rect, radius);
            }
            if (!string.IsNullOrEmpty(text))
            {
                using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                using (var textBrush = new SolidBrush(color.CalculateRelativeLuminance() < 0.4 ? Color.White : Color.Black))
                    g.DrawString(text, SystemFonts.DefaultFont, textBrush, rect, format);
            }
        }

        /// <summary>
        /// The colour opposite on the colour wheel (each channel taken from 255), alpha kept.
        /// </summary>
        public static Color GetComplementaryColor(this Color color)
        {
            return Color.FromArgb(color.A, 255 - color.R, 255 - color.G, 255 - color.B);
        }

        /// <summary>
        /// A shiny button in the colour as the filter renders it (faded, say).
        /// </summary>
        public static void DrawShinyButton(this Graphics g, Rectangle rect, Color color, int radius, string text, GdiFilter filter)
        {
            g.DrawShinyButton(rect, filter == null ? color : filter.GetColor(color), radius, text);
        }

        /// <summary>
        /// The colour's relative luminance (0 for black, 1 for white), as contrast rules weigh it.
        /// </summary>
        public static double CalculateRelativeLuminance(this Color color)
        {
            double Channel(int c)
            {
                double v = c / 255d;
                return v <= 0.03928 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
            }
            return 0.2126 * Channel(color.R) + 0.7152 * Channel(color.G) + 0.0722 * Channel(color.B);
        }

        /// <summary>
        /// Cuts the line from a to b to the rectangle (Liang-Barsky); false when no part of the
        /// line lies in it.
        /// </summary>
        public static bool ClipLine(this Rectangle rect, Point a, Point b, ref Point clipA, ref Point clipB)
        {
            double t0 = 0, t1 = 1;
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double[] p = { -dx, dx, -dy, dy };
            double[] q = { a.X - rect.Left, rect.Right - a.X, a.Y - rect.Top, rect.Bottom - a.Y };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0)
                {
                    if (q[i] < 0)
                        return false;
                    continue;
                }
                double t = q[i] / p[i];
                if (p[i] < 0)
                {
                    if (t > t1) return false;
                    if (t > t0) t0 = t;
                }
                else
                {
                    if (t < t0) return false;
                    if (t < t1) t1 = t;
                }
            }
            clipA = new Point((int)Math.Round(a.X + t0 * dx), (int)Math.Round(a.Y + t0 * dy));
            clipB = new Point((int)Math.Round(a.X + t1 * dx), (int)Math.Round(a.Y + t1 * dy));
            return true;
        }

        public static float Clamp(this float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static double Clamp(this double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }
}
