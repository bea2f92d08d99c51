/*
 * Top-level draggable element of the stage. It paints the backdrop over its whole size and counts
 * every point as inside itself. It forwards mouse-over to the children under the pointer and does
 * not bring itself to the top on mouse down. Wheel zoom is refused when any child's combined scale
 * would pass the total limits. It also owns a BalloonElement whose balloon is replaced through
 * UpdateBalloon.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using LandaNor.Balloon;
using LandaNor.Balloon.BalloonContainer;

namespace LandaNor.EngineLib
{
  public class RootElement : DraggableElement
  {
    public const float MAX_TOTAL_ZOOM = 50000f;
    public const float MIN_TOTAL_ZOOM = 0.01f;

    public readonly BalloonElement BalloonElement;

    public RootElement()
    {
      MouseDown -= BringToTop;
      MouseOvers += Root_MouseOver;
      BalloonElement = new BalloonElement { Parent = this };
    }

    public override void CollectAlwaysOnTop(ICollection<AbstractBaseElement> elements)
    {
      // Does nothing as root element never is AlwaysOnTop
    }

    public override void Render(PaintEventArgs args)
    {
      // Fills from (0,0) in graphics coordinates rather than at the screen rect, then draws the
      // children over it.
      args.Graphics.FillRectangle(BackBrush, 0, 0, Width, Height);
      base.Render(args);
    }

    public override void Move(object sender, MouseEventArgs e)
    {
      // Invalidates the whole control before moving so the area being left is repainted too.
      DrawingControl.Invalidate();
      base.Move(sender, e);
    }

    public override bool ContainsPoint(Point p)
    {
      // Counts every point as inside the root, so the root never rejects a point in the
      // all-children-inside hit tests.
      return true;
    }

    public override void ChangeScaleY(object sender, MouseEventArgs e)
    {
      if (zList.Count == 0)
      {
        // With no children, a wheel turn just resets the root to scale 1 at (0,0).
        ResetScale();
        return;
      }

      double potentialScaleFactor = PredictScaleFactor(e.Delta, WheelZoomIncrement); // ScaleY may not be used if any tweaking is made.

      foreach (AbstractBaseElement element in zList)
      {
        // Compares each child's combined scale (child ScaleY × root ScaleY × predicted factor)
        // with the limits. Example: 100 × 400 × 1.25 = 50000 is not above MAX_TOTAL_ZOOM, so
        // zooming in is still allowed.
        if (potentialScaleFactor > 1 && element.ScaleY * ScaleY * potentialScaleFactor > MAX_TOTAL_ZOOM)
        {
          // Max zoom is already reached, so return, do nothing.
          return;
        }

        if (e.Delta < 0)
        {
          // Only children with CanLimitZoom can block zooming out, and the first such child below
          // MIN_TOTAL_ZOOM shows the message and stops the zoom.
          if (element.CanLimitZoom && element.ScaleY * ScaleY * potentialScaleFactor < MIN_TOTAL_ZOOM)
          {
            MessageBox.Show("One of the plates reached its minimum size. No more zooming out, sorry");
            return;
          }
        }
      }

      base.ChangeScaleY(sender, e);
      DrawingControl.Invalidate();
    }



    public void ResetScale()
    {
      ScaleY = 1;
      X = Y = 0;
    }

    public void UpdateBalloon(IBalloonEnabled host, Point mouseLocation)
    {
      // A null host clears the balloon. Otherwise the host builds the new balloon from the mouse
      // location and the current one.
      BalloonElement.Balloon = host?.CreateBalloon(mouseLocation, BalloonElement.Balloon);
    }
  }
}
