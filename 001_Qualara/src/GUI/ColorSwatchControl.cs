/*
 * Paints its Colors as filled rectangles from left to right, starting a new row when the next
 * swatch would pass the control's width. Setting either size property or Colors calls Invalidate
 * so the control repaints, and ClearColors goes through the Colors setter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// Shows a row of colour swatches, each ColorSwatchWidth by ColorSwatchHeight with a dark
    /// frame, wrapping to the next row when the width is used up. No colours shows nothing.
    /// </summary>
    [Description("Shows a set of colours as swatches")]
    public class ColorSwatchControl : Control
    {
        private const int GAP = 2;
        private IList<Color> colors = new List<Color>();
        private int swatchWidth = 10;
        private int swatchHeight = 10;

        public ColorSwatchControl()
        {
            // Turns on double buffering and redraw on resize, with all painting done in OnPaint.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        [DefaultValue(10)]
        public int ColorSwatchWidth
        {
            get => swatchWidth;
            set { swatchWidth = value; Invalidate(); }
        }

        [DefaultValue(10)]
        public int ColorSwatchHeight
        {
            get => swatchHeight;
            set { swatchHeight = value; Invalidate(); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<Color> Colors
        {
            get => colors;
            // Takes a copy, so later changes to the caller's list are not shown, and null becomes
            // an empty list. Changing the returned list in place does not repaint by itself.
            set { colors = value?.ToList() ?? new List<Color>(); Invalidate(); }
        }

        public void ClearColors()
        {
            Colors = null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int x = 0, y = 0;
            foreach (var color in colors)
            {
                // The x > 0 test keeps at least one swatch in each row, even one wider than the
                // control. With width 50, swatches 10 wide and a gap of 2, swatches start at 0,
                // 12, 24 and 36; the fifth, at 48, would reach 58, so it wraps.
                if (x > 0 && x + swatchWidth > Width)
                {
                    x = 0;
                    y += swatchHeight + GAP;
                }
                using (var brush = new SolidBrush(color))
                    e.Graphics.FillRectangle(brush, x, y, swatchWidth, swatchHeight);
                // The frame is drawn one pixel smaller because DrawRectangle covers width + 1
                // pixels, which keeps it inside the filled swatch.
                e.Graphics.DrawRectangle(Pens.DimGray, x, y, swatchWidth - 1, swatchHeight - 1);
                x += swatchWidth + GAP;
            }
        }
    }
}
