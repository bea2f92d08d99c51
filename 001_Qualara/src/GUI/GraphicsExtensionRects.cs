using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// Rectangle, LED and temporary-state helpers on <see cref="Graphics"/>. A null brush or pen
    /// skips the fill or the outline.
    /// </summary>
    public static partial class GraphicsExtension
    {
        /// <summary>
        /// The smallest rectangle holding both; an empty rectangle adds nothing, so the union of
        /// an empty one and r is r rather than a rectangle reaching back to the origin.
        /// </summary>
        public static Rectangle SafeUnion(this Rectangle a, Rectangle b)
        {
            if (a.IsEmpty)
                return b;
            if (b.IsEmpty)
                return a;
            return Rectangle.Union(a, b);
        }

        public static void DrawFilledRectangle(this Graphics g, Pen pen, Brush brush, Rectangle rect)
        {
            if (brush != null)
                g.FillRectangle(brush, rect);
            if (pen != null)
                g.DrawRectangle(pen, rect);
        }

        /// <summary>
        /// A round LED in the rectangle: lit in the color when checked, half lit when
        /// indeterminate, dark when unchecked, with an outline of the given width.
        /// </summary>
        public static void DrawSimpleLed(Graphics g, Rectangle rect, Color color, int outlineWidth, CheckState state)
        {
            Color fill;
            switch (state)
            {
                case CheckState.Checked:
                    fill = color;
                    break;
                case CheckState.Indeterminate:
                    fill = Color.FromArgb(color.A, (color.R + 255) / 2, (color.G + 255) / 2, (color.B + 255) / 2);
                    break;
                default:
                    fill = Color.FromArgb(color.A, color.R / 3, color.G / 3, color.B / 3);
                    break;
            }
            using (new SmoothingPreserver(g, SmoothingMode.AntiAlias))
            using (var brush = new SolidBrush(fill))
            using (var pen = new Pen(Color.FromArgb(color.A, color.R / 2, color.G / 2, color.B / 2), Math.Max(outlineWidth, 0)))
            {
                g.FillEllipse(brush, rect);
                if (outlineWidth > 0)
                    g.DrawEllipse(pen, rect);
            }
        }

        /// <summary>
        /// Writes the text turned a quarter turn clockwise, to read downwards, right of x. With
        /// anchorTop it starts at (x, y) and runs down, else it ends there.
        /// </summary>
        public static void DrawVerticalString(this Graphics g, string text, Font font, Brush brush, int x, int y, bool anchorTop)
        {
            var state = g.Save();
            try
            {
                g.TranslateTransform(x, y);
                g.RotateTransform(90);
                // The turn puts the text's top on its right: drawn one line up, it stands right of x.
                var size = g.MeasureString(text, font);
                g.DrawString(text, font, brush, anchorTop ? 0 : -size.Width, -size.Height);
            }
            finally
            {
                g.Restore(state);
            }
        }

        private static readonly Color DISABLED_VEIL_COLOR = Color.FromArgb(96, SystemColors.Control);

        /// <summary>
        /// Veils the control's client area in its disabled look when it is disabled; does nothing
        /// when it is enabled.
        /// </summary>
        public static void DrawDisabledRectangle(this Graphics g, Control control)
        {
            if (control.Enabled)
                return;
            using (var brush = new SolidBrush(DISABLED_VEIL_COLOR))
                g.FillRectangle(brush, control.ClientRectangle);
        }

        /// <summary>
        /// Moves the origin to (x, y) until the result is disposed.
        /// </summary>
        public static IDisposable TemporarirlyTranslateTo(this Graphics g, int x, int y)
        {
            return new TranslationTransformPreserver(g, x, y);
        }

        /// <summary>
        /// Uses the text rendering hint until the result is disposed.
        /// </summary>
        public static IDisposable TemporarilySwitchTo(this Graphics g, TextRenderingHint hint)
        {
            return new TextRenderingMode(g, hint);
        }
    }
}
