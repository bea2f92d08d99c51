/*
 * Draws a small square toggle box for a collapse panel and tests mouse points against it. X and Y
 * are relative to the panel and shifted by ParentOffset for both drawing and hit tests. The box
 * shows a minus sign, plus a vertical stroke while the owning panel is collapsed.
 */
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse
{
    public class CollapseButton
    {
        public const int WIDTH = 9;

        public int X;
        public int Y;
        public int Width = WIDTH;
        public int Height = WIDTH;
        public Point ParentOffset;
        public CollapsePanel Parent;
        public bool IsHighlighted;

        public Rectangle Rect => new Rectangle(X, Y, Width, Height);

        public Rectangle ScreenRect =>
            new Rectangle(X + ParentOffset.X, Y + ParentOffset.Y, Width, Height);

        public bool IsHit(Point p)
        {
            return ScreenRect.Contains(p);
        }

        private bool isCollapsed => Parent.IsCollapsed;

        public void Render(PaintEventArgs e)
        {
            var g = e.Graphics;
            Rectangle rect = ScreenRect;

            g.DrawFilledRectangle(Pens.White, IsHighlighted ? Brushes.Orange : Brushes.Tan, new Rectangle(rect.X, rect.Y, Width - 1, Height - 1));
            g.DrawLine(Pens.Black, rect.X + 2, rect.Y + Height / 2, rect.X + Width - 3, rect.Y + Height / 2);
            if (isCollapsed)
            {
                // With WIDTH 9, Width / 2 is 4, so the vertical stroke at x+4 crosses the
                // horizontal one at y+4 and turns the minus into a plus.
                int centerX = rect.X + Width / 2;
                g.DrawLine(Pens.Black, centerX, rect.Y + 2, centerX, rect.Y + Height - 3);
            }
        }
    }
}
