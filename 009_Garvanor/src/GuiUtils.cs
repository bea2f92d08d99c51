/*
 * Drawing helpers for plates and tracks. Several methods paint small bitmaps (diagonal
 * construction stripes, orientation chevrons, direction arrows, a close button) and return them as
 * new TextureBrush or Bitmap objects that the caller then owns. AdjustAnnotationOriBrush shifts
 * such a brush so its pattern lines up with the rectangle being filled. PlatePaintRequest carries
 * the plate, its screen rectangle and the hairline row through painting, and RenderPlateHairLine
 * and RenderPlateSelectionIntervals read them back. The remaining methods forward to
 * Qualara.GUI.GuiUtils or set editor text, disabling the editor when there is nothing to show.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using JetBrains.Annotations;
using Garvanor.Elements;
using Garvanor.Elements.Tracks;

/// <summary>
/// Paint arguments that also carry plate context; the setters are internal, so only this assembly
/// fills the properties in.
/// </summary>
public class PlatePaintRequest : PaintRequest
{
    public int HairLineY { get; internal set; }
    public Plate Plate { get; internal set; }
    public Rectangle PlateScreenRect { get; internal set; }

    public PlatePaintRequest([NotNull] Graphics graphics, Rectangle clipRect) : base(graphics, clipRect)
    {
        // -1 means no hairline, because RenderPlateHairLine draws only for rows of 0 or more.
        HairLineY = -1;
    }
}

namespace Garvanor
{
    public static class GuiUtils
    {
        public const int ANNOT_BAR_HEIGHT = 11;
        /// <summary>
        /// Used as the default stripe width, the smallest chevron step and the inset of the
        /// close-button cross.
        /// </summary>
        public const int FROM_CORNER = 4;

        public static readonly Brush DEFAULT_CONSTRUCTION_BRUSH;
        public static readonly Pen HAIRLINE_PEN;

        /// <summary>
        /// Runs once before first use; HAIRLINE_PEN takes its colour from Plate.HAIRLINE_COLOR.
        /// </summary>
        static GuiUtils()
        {
            DEFAULT_CONSTRUCTION_BRUSH = CreateConstructionBrush();
            HAIRLINE_PEN = new Pen(Plate.HAIRLINE_COLOR);
        }

        /// <summary>
        /// Makes a square tile 2 × stripeWidth wide with dark diagonal bands on the light colour.
        /// Each polygon is a band stripeWidth wide that runs far past the tile edges (k = 2 × width
        /// - 1) and is clipped to the tile. With stripeWidth 4 the tile is 8 wide and k is 15. The
        /// first band covers x from y to y + 4, and the second covers y - 8 to y - 4, which is the
        /// same band one tile period away. As a result, the stripes join up across tile edges when
        /// the brush repeats.
        /// </summary>
        public static TextureBrush CreateConstructionBrush(int stripeWidth, Color darkColor, Color lightColor)
        {
            var width = stripeWidth * 2;
            var k = width * 2 - 1;

            var image = new Bitmap(width, width);
            Graphics graphics = Graphics.FromImage(image);
            var darkBrush = new SolidBrush(darkColor);

            // The finally block disposes the drawing surface and the dark brush; the bitmap is not
            // disposed because the returned brush paints from it.
            try
            {
                graphics.Clear(lightColor);

                graphics.FillPolygon(darkBrush,
                                 new[]
                                    {
                                        new Point(-k, -k),
                                        new Point(k, k),
                                        new Point(k + stripeWidth, k),
                                        new Point(-k + stripeWidth, -k)
                                    });

                graphics.FillPolygon(darkBrush,
                                 new[]
                                    {
                                        new Point(-k - stripeWidth, -k),
                                        new Point(k - stripeWidth, k),
                                        new Point(k - stripeWidth - stripeWidth, k),
                                        new Point(-k - stripeWidth - stripeWidth, -k)
                                    });

                return new TextureBrush(image);
            }
            finally
            {
                graphics.Dispose();
                darkBrush.Dispose();
            }
        }

        /// <summary>
        /// A plain pair of float bounds; every overload converts to float, so very large double
        /// coordinates lose precision.
        /// </summary>
        public struct IntervalInfo
        {
            public readonly float Left;
            public readonly float Right;

            public IntervalInfo(float left, float right)
            {
                Left = left;
                Right = right;
            }

            public IntervalInfo(int left, int right)
            {
                Left = left;
                Right = right;
            }

            public IntervalInfo(double left, double right)
            {
                Left = (float)left;
                Right = (float)right;
            }

            public IntervalInfo(Interval iv) : this(iv.Left, iv.Right)
            {
            }

            public IntervalInfo(IntervalD iv) : this(iv.Left, iv.Right)
            {
            }
        }

        /// <summary>
        /// Dim gray stripes FROM_CORNER pixels wide on yellow; DEFAULT_CONSTRUCTION_BRUSH is built
        /// from this.
        /// </summary>
        public static TextureBrush CreateConstructionBrush()
        {
            return CreateConstructionBrush(FROM_CORNER, Color.DimGray, Color.Yellow);
        }

        /// <summary>
        /// Tiles chevrons on a bitmap height - 2 wide and height tall, so height must be at least 3
        /// for the bitmap to be valid. The step between chevrons is height / 4, but a whole height
        /// is used if that is below FROM_CORNER: height 11 gives 2, so the step becomes 11, while
        /// height 20 gives a step of 5. Each pass draws two lines meeting at (i + height / 2,
        /// height / 2), forming a right-pointing chevron. The lines use lineColor, or a darker
        /// version of the fill colour, at the given alpha.
        /// </summary>
        public static TextureBrush CreateAnnotationOriBrush(Color color, int height, int alpha = 255, Color? lineColor = null)
        {
            var th = new Bitmap(height - 2, height);
            var danceSize = height / 4;
            if (danceSize < FROM_CORNER)
                danceSize = height;

            using (var myPen = new Pen(Color.FromArgb(alpha, lineColor ?? color.DarkerColor())))
            using (Graphics g = Graphics.FromImage(th))
            {
                var halfHeight = height / 2;
                g.Clear(color);

                for (var i = -height; i < height; i += danceSize)
                {
                    g.DrawLine(myPen, i, 0, i + halfHeight, halfHeight);
                    g.DrawLine(myPen, i, height, i + halfHeight, halfHeight);
                }

                var brush = new TextureBrush(th);
                return brush;
            }

        }

        /// <summary>
        /// Draws one arrow tile on methodColor. Vertical tiles are width - 1 wide and width tall,
        /// horizontal tiles the other way round, and horizontal tiles are always dense. isDir sets
        /// the starting offset to 0 or width - 1, which flips the chevron. For example, vertical
        /// with isDir and width 10 draws lines from (0,0) and (9,0) to (5,5). The dense pass then
        /// adds a second chevron, from (0,5) and (9,5) to (5,9), pointing the same way.
        /// </summary>
        public static TextureBrush CreateTexture(int width, Color methodColor, Pen pen, bool isVertical, bool isDir, bool isDense = false)
        {
            var bitmap = isVertical ? new Bitmap(width - 1, width) : new Bitmap(width, width - 1);
            // On a fill with relative luminance below 0.2 the caller's pen is replaced by gray so
            // the lines stay visible.
            if (methodColor.CalculateRelativeLuminance() < 0.2)
                pen = Pens.Gray;
            if (!isVertical)
                isDense = true;

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                var half = width / 2;
                var offset = isDir ? 0 : width - 1;
                g.Clear(methodColor);
                if (isVertical)
                {
                    g.DrawLine(pen, 0, offset, half, half);
                    g.DrawLine(pen, width - 1, offset, half, half);
                    if (isDense)
                    {
                        offset = isDir ? width - 1 : 0;
                        g.DrawLine(pen, 0, half, half, offset);
                        g.DrawLine(pen, width - 1, half, half, offset);
                    }
                }
                else
                {
                    g.DrawLine(pen, offset, 0, half, half);
                    g.DrawLine(pen, offset, width - 1, half, half);
                    if (isDense)
                    {
                        offset = isDir ? width - 1 : 0;
                        g.DrawLine(pen, half, 0, offset, half);
                        g.DrawLine(pen, half, width - 1, offset, half);
                    }
                }
                return new TextureBrush(bitmap);
            }
        }

        /// <summary>
        /// Changes the brush's transform, so a shared brush needs this call before each fill. The
        /// pattern starts at sr.X and is lifted by half the image height unless ori is OPP. With
        /// sr.Y 100, sr.Height 11 and an 11-pixel image, other orientations translate to y 101 and
        /// OPP to y 106.
        /// </summary>
        public static void AdjustAnnotationOriBrush(ORI ori, Rectangle sr, TextureBrush brush)
        {
            brush.ResetTransform();
            var y = ori == ORI.OPP ? 0 : brush.Image.Height / 2;
            brush.TranslateTransform(sr.X, sr.Y + sr.Height / 2 - y + 1);
        }

        #region Qualara.GUI.GuiUtils, which this class hides inside Garvanor

        public static bool IsDesignMode(Control control = null) => Qualara.GUI.GuiUtils.IsDesignMode(control);

        public static T FindControlInParentChain<T>(Control control) where T : Control => Qualara.GUI.GuiUtils.FindControlInParentChain<T>(control);

        public static void CopyTextToClipboard(string text) => Qualara.GUI.GuiUtils.CopyTextToClipboard(text);

        public static void ConfigureLargeSpinner(AbstractTransparentSpinnerOverlay spinner) => Qualara.GUI.GuiUtils.ConfigureLargeSpinner(spinner);

        public static TransparentSpinnerOverlay CreateSpinnerOverlay(Control control, Control owner = null) => Qualara.GUI.GuiUtils.CreateSpinnerOverlay(control, owner);

        public static void SetTextOrDisable(Control control, string text) => Qualara.GUI.GuiUtils.SetTextOrDisable(control, text);

        #endregion

        /// <summary>
        /// A spinner of the large kind centred over the control.
        /// </summary>
        public static TransparentSpinnerOverlay CreateLargeSpinnerOverlay(Control control, Control owner)
        {
            TransparentSpinnerOverlay spinner = CreateSpinnerOverlay(control, owner);
            ConfigureLargeSpinner(spinner);
            return spinner;
        }

        /// <summary>
        /// A cursor drawn from the image, its hot spot in the middle.
        /// </summary>
        public static Cursor CreateCursor(Bitmap image)
        {
            return new Cursor(image.GetHicon());
        }

        /// <summary>
        /// Null and empty text both clear and disable the box. A call whose argument is typed as
        /// TextBox binds to this overload rather than the Control wrapper above, because it is the
        /// more specific match.
        /// </summary>
        public static void SetTextOrDisable(this TextBox textBox, string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                textBox.Enabled = false;
                textBox.Text = "";
            }
            else
            {
                textBox.Enabled = true;
                textBox.Text = str;
            }
        }

        public static void SetTextOrDisable(this TorleNex.DevEx.TextBoxEx textBox, string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                textBox.Enabled = false;
                textBox.Text = "";
            }
            else
            {
                textBox.Enabled = true;
                textBox.Text = str;
            }
        }

        public static void SetTextOrDisable(this DevExpress.XtraEditors.TextEdit textBox, string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                textBox.Enabled = false;
                textBox.Text = "";
            }
            else
            {
                textBox.Enabled = true;
                textBox.Text = str;
            }
        }

        /// <summary>
        /// Formats with String.Format, so format needs a placeholder such as {0:F2}; with that,
        /// 3.14159 shows as 3.14. A null number clears and disables the editor.
        /// </summary>
        public static void SetTextOrDisable(this DevExpress.XtraEditors.TextEdit textBox, string format, double? number)
        {
            if (!number.HasValue)
            {
                textBox.Enabled = false;
                textBox.Text = "";
            }
            else
            {
                textBox.Enabled = true;
                textBox.Text = String.Format(format, number.Value);
            }
        }

        /// <summary>
        /// Draws across the full width of sr at the given row and does nothing for negative rows.
        /// </summary>
        public static void RenderPlateHairLine(Graphics g, Rectangle sr, int hairLineY)
        {
            if (hairLineY >= 0)
                g.DrawLine(HAIRLINE_PEN, sr.Left, hairLineY, sr.Right, hairLineY);
        }

        /// <summary>
        /// Only a PlatePaintRequest carries a hairline row; any other paint arguments draw nothing.
        /// </summary>
        public static void RenderPlateHairLine(PaintEventArgs e, Rectangle sr)
        {
            var req = e as PlatePaintRequest;
            if (req != null)
                RenderPlateHairLine(e.Graphics, sr, req.HairLineY);
        }

        /// <summary>
        /// Maps both ends of each interval from model to screen Y through the track and fills that
        /// band across the plate rectangle. Min and Abs handle either end landing higher on screen,
        /// and +1 keeps a zero-length interval one pixel tall: ends at 40 and 25 give top 25 and
        /// height 16. Nothing is drawn without a plate or with an empty rectangle.
        /// </summary>
        public static void RenderPlateSelectionIntervals(PlatePaintRequest e, Brush brush, Track track, IEnumerable<IntervalInfo> intervals)
        {
            var plate = e.Plate;
            var sr = e.PlateScreenRect;
            var g = e.Graphics;

            if (plate == null || sr.IsEmpty)
                return;

            foreach (var iv in intervals)
            {
                var ty = track.FromModelToScreenY(iv.Left);
                var end = track.FromModelToScreenY(iv.Right);
                g.RenderPlateSelectionRectangle(brush, sr, Math.Min(ty, end), Math.Abs(end - ty) + 1);
            }
        }

        /// <summary>
        /// Returns a new width × width bitmap showing a shiny button with a white cross inset
        /// FROM_CORNER pixels from the corners. Width 16 gives lines from (4,4) to (12,12) and from
        /// (12,4) to (4,12).
        /// </summary>
        public static Bitmap CreateCloseButton(int width, Color backColor)
        {
            var bmp = new Bitmap(width, width);
            using (Graphics graphics = Graphics.FromImage(bmp))
            {
                graphics.DrawShinyButton(new Rectangle(0, 0, width - 1, width - 1), backColor, 3, "");
                using (var myPen = new Pen(Color.White, 2))
                {
                    graphics.DrawLine(myPen, FROM_CORNER, FROM_CORNER, width - FROM_CORNER, width - FROM_CORNER);
                    graphics.DrawLine(myPen, width - FROM_CORNER, FROM_CORNER, FROM_CORNER, width - FROM_CORNER);
                }

                return bmp;
            }
        }
    }
}
