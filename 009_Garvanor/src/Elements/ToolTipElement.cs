/*
 * Draws a short message on a semi-transparent light-yellow box with a darker border.
 */
using System.Drawing;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using LandaNor.EngineLib;

namespace Garvanor.Elements
{
  /// <summary>
  /// The font, brush and pen are static and shared by all instances, so they are never disposed per
  /// element.
  /// </summary>
  public class ToolTipElement : BaseElement
  {
    public string Message { get; set; }
    private static readonly Font font = new Font("Verdana", 8);
    private static readonly Color backColor = Color.FromArgb(220, Color.LightYellow);
    private static readonly Brush brushBack = new SolidBrush(backColor);
    private static readonly Pen penOut = new Pen(backColor.DarkerColor());

    public const int SHIFT_FROM_CURSORX = 11;
    public const int SHIFT_FROM_CURSORY = 16;

    /// <summary>
    /// A width of zero marks the size as not yet measured, which Render uses to measure lazily on
    /// the first paint.
    /// </summary>
    public ToolTipElement(string message)
    {
      Message = message;
      Width = 0;
      Height = 0;
    }
    /// <summary>
    /// Two pixels of extra width leave room for the border. The height is the measured text height.
    /// </summary>
    public void MeasureSize(Graphics gr)
    {
      var extent = gr.MeasureString(Message, font);
      Width = extent.Width + 2;
      Height = extent.Height;
    }

    public override void Render(PaintEventArgs args)
    {
      var gr = args.Graphics;
      // Measuring happens only while Width is zero, so a Message changed after the first render
      // keeps the old size.
      if (Width == 0)
      {
        MeasureSize(gr);
      }
      // The box is placed from RectInParent truncated to integers, not from ScreenRect.
      var screenRect = new Rectangle((int)RectInParent.X, (int)RectInParent.Y, (int)RectInParent.Width, (int)RectInParent.Height);
      // draw a filled rectangle with a darker border
      gr.DrawFilledRectangle(penOut, brushBack, screenRect);
      // draw the text
      gr.DrawString(Message, font, Brushes.Black, screenRect.Location);
    }
  }
}
