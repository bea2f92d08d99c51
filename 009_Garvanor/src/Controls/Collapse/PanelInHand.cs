using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse
{
  /// <summary>
  /// Represents a panel while being dragged by the user.
  /// </summary>
  public class PanelInHand
  {
    public CollapsePanel Panel;
    private Bitmap bitmap;
    private const int BITMAPH = 50;

    /// <summary>
    /// Where we are at right now in parent coordinates
    /// </summary>
    public Rectangle ScreenRect;

    /// <summary>
    /// The area we need to erase when we've moved
    /// </summary>
    public Rectangle DirtyRect => new Rectangle(ScreenRect.X, ScreenRect.Y, ScreenRect.Width + 8, ScreenRect.Height + 20);

    /// <summary>
    /// Assigns the field's Y directly; this works because ScreenRect is a field, not a property.
    /// </summary>
    public int Y { get => ScreenRect.Y; set => ScreenRect.Y = value; }

    /// <summary>
    /// Constructor
    /// </summary>
    public PanelInHand(CollapsePanel panel)
    {
      Panel = panel;
      ScreenRect = panel.ScreenRect;

      // The panel is copied from the screen, so it must be visible and on top when the drag
      // begins.
      using (var bm = new Bitmap(ScreenRect.Width, ScreenRect.Height))
      {
        bm.SetResolution(96.0f, 96.0f);
        using (var g = Graphics.FromImage(bm))
        {
          Point ptUL = Panel.ParentContainer.PointToScreen(ScreenRect.Location);
          g.CopyFromScreen(ptUL, new Point(0, 0), new Size(ScreenRect.Width, ScreenRect.Height));
          // The thumbnail is a quarter of the panel width and a fixed 50 px high, e.g. 800 px wide
          // gives 200 x 50.
          bitmap = new Bitmap(bm.Width / 4, BITMAPH);
          using (var g2 = Graphics.FromImage(bitmap))
          {
            g2.DrawImage(bm, 0, 0, bitmap.Width, bitmap.Height);
            g2.DrawRectangle(Pens.Black, 0, 0, bitmap.Width - 1, bitmap.Height - 1);
          }
        }
      }
    }

    /// <summary>
    /// Draw this panel where the mouse is, looking like it is floating above the surface
    /// </summary>
    /// <param name="gr"></param>
    public void Render(Graphics gr)
    {
      gr.DrawShadow(new Rectangle(ScreenRect.X, ScreenRect.Y + 5, bitmap.Width, bitmap.Height));

      using (var imageAttributes = new ImageAttributes())
      {
        var colorMatrix = new ColorMatrix();
        // Matrix33 scales alpha, so the thumbnail is drawn at 80% opacity over the shadow.
        colorMatrix.Matrix33 = 0.8f;
        imageAttributes.SetColorMatrix(colorMatrix,
          ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
        gr.DrawImage(bitmap, new Rectangle(ScreenRect.X, ScreenRect.Y, bitmap.Width,
          bitmap.Height), 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, imageAttributes);
      }
    }
  }
}
