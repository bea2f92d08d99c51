/*
 * Graphics extensions that paint a selection rectangle as a fill plus an outline. The shorter
 * overloads use a shared translucent green-yellow brush and a half-transparent green pen.
 */
using System;
using System.Drawing;

namespace LandaNor.EngineLib
{
  public static class EngineGraphicsExtensions
  {
    static readonly Brush selectBrush = new SolidBrush(Color.FromArgb(50, Color.GreenYellow));
    static readonly Pen selectPen = new Pen(Color.FromArgb(128, Color.Green));

    public static void RenderSelectionRectangle(this Graphics g, Rectangle rect, Brush brush, Pen pen)
    {
      g.FillRectangle(brush, rect);
      // DrawRectangle covers width+1 pixels, so 1 is subtracted to keep the outline over the
      // filled area. The minimum of 1 keeps a visible outline for empty or one-pixel rectangles.
      g.DrawRectangle(pen, rect.Left, rect.Top, Math.Max(1, rect.Width - 1), Math.Max(1, rect.Height - 1));

    }

    public static void RenderSelectionRectangle(this Graphics g, Rectangle rect)
    {
      RenderSelectionRectangle(g, rect, selectBrush, selectPen);
    }

    public static void RenderSelectionRectangle(this Graphics g, int left, int top, int width, int height)
    {
      RenderSelectionRectangle(g, new Rectangle(left, top, width, height));
    }
  }

}
