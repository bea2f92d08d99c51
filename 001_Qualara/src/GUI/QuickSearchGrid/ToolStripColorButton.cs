/*
 * Tool strip button painted as a swatch of one color, drawn with DrawGlassRectangle using a cached
 * brush and a lighter shade of the color.
 */
using Qualara.Collections.Generic;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Qualara.GUI.QuickSearchGrid
{
    public class ToolStripColorButton: ToolStripButton
    {
        private Color color;
        private Brush backBrush;

        public Color Color { 
            get { return this.color; }
            // Each set creates a new brush and repaints the button.
            set {
                this.color = value;
                this.backBrush = new SolidBrush(this.color);
                this.Invalidate();
            }
        }

        public ToolStripColorButton(Color color) {
            this.Color = color;
            this.Margin = new Padding(3);
        }

        protected override void OnPaint(PaintEventArgs e) {
            // The clip size is reduced by one and floored at 1: a 20-pixel clip gives 19, and a
            // 1-pixel clip gives 1 rather than 0.
            e.Graphics.DrawGlassRectangle(
                e.ClipRectangle.Left,
                e.ClipRectangle.Top,
                Math.Max(1, e.ClipRectangle.Width - 1), // Don't allow the width to be zero.
                Math.Max(1, e.ClipRectangle.Height - 1), // Don't allow the height to be zero.
                this.color.LighterColor(), this.backBrush);
        }
    }
}
