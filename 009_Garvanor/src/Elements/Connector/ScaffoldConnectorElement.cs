/*
 * Draws a scaffold line for a marker: a diagonal from the top-left of its screen rectangle to 5
 * pixels short of the bottom-right, then a 5-pixel horizontal segment to that corner.
 */
using System.Drawing;
using System.Windows.Forms;
using LandaNor.EngineLib;

namespace Garvanor.Elements.Connector;

public class ScaffoldConnectorElement : BaseElement
{
    private static readonly Pen pen = new Pen(Color.FromArgb(180, 180, 100, 180));

    public MarkerElement MarkerMain;

    public ScaffoldConnectorElement(RectangleF rectInParent, MarkerElement markerMain) :
        base(rectInParent)
    {
        MarkerMain = markerMain;
    }

    public override void Render(PaintEventArgs args)
    {
        Graphics graphics = args.Graphics;
        Rectangle rect = ScreenRect;
        graphics.DrawLine(pen, rect.Left, rect.Top, rect.Right - 5, rect.Bottom); // |=
        graphics.DrawLine(pen, rect.Right - 5, rect.Bottom, rect.Right, rect.Bottom);
    }

    /// <summary>
    /// Moves Y to the marker's Y plus its parent's Y and negates Height, so the rectangle extends
    /// upward from there.
    /// </summary>
    public void Invert(float height)
    {
        Y = MarkerMain.Y + MarkerMain.Parent.Y;
        Height = -Height;
    }
}
