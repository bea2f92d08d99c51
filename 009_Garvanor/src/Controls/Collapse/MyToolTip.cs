/*
 * Hand-drawn tooltip that stores text and a position, paints a shadowed box when text is
 * non-empty, and estimates the area needing repaint.
 */
using System.Drawing;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse {
  internal class MyToolTip {
    public string TooltipText="";
    private Point position;

    public MyToolTip() {}

    public const int HEIGHT = 30;
    public Rectangle GetDirtyRect() {
      // Rough estimate of 10 px per character plus 6, starting 3 px above; five characters give
      // width 56.
      return new Rectangle(position.X, position.Y - 3, TooltipText.Length * 10 + 6, HEIGHT);
    }

    public void SetPosition(Point p) {
      position = p;
    }

    public void Render(Graphics gr) {
      if (TooltipText.Length > 0) {
        Font font = Globals.FontLabel;
        SizeF size = gr.MeasureString(TooltipText, font);
        // The box is the measured text plus 6 px wide and 4 px tall padding.
        Rectangle widen = new Rectangle(position.X, position.Y, (int)(size.Width + 6), (int)(size.Height + 4));
        gr.DrawFilledRectangleWithShadow(Pens.Gray, Brushes.LightGoldenrodYellow, widen, cornerRadius: 3);
        gr.DrawString(TooltipText, Globals.FontLabel, Brushes.Black, position.X + 3, position.Y + 2);
      }
    }
  }
}
