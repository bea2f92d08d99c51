/*
 * Turns a BaseElement into something the user can drag and wheel-zoom by subscribing its own mouse
 * events. Mouse down records where inside the element it was grabbed and sets the shared
 * StageControl.IsMouseDown flag. Move events reposition the element only while that flag is set,
 * and mouse up clears it. Wheel turns rescale it vertically around the pointer's height. Both
 * constructors go through DragInit, which also hooks BringToTop to mouse down and then calls Init.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LandaNor.EngineLib
{
  public class DraggableElement : BaseElement
  {
    public bool IsDragAllowed { get; set; }

    /// <summary>
    /// Pointer position relative to the element's screen top-left at mouse down. Move subtracts it
    /// so the grabbed point stays under the pointer.
    /// </summary>
    public PointF clickOffset;

    public DraggableElement()
    {
      DragInit();
    }

    public DraggableElement(RectangleF rect) : base(rect)
    {
      DragInit();
    }

    private void DragInit()
    {
      ElementMoves += Move;
      MouseDown += SetClickedOffset;
      MouseDown += BringToTop;
      MouseUp += OnMouseUp;
      MouseWheels += ChangeScaleY;

      IsDragAllowed = true;
      Init();
    }

    public virtual void Move(object sender, MouseEventArgs args)
    {
      if (IsDragAllowed && StageControl.IsMouseDown)
      {
        // Example: with the screen rect at (100,50), a click at (110,60) stores the offset
        // (10,10), so a move to (200,80) calls MoveTo(190,70).
        MoveTo(new PointF((args.Location.X - clickOffset.X), (args.Location.Y - clickOffset.Y)));
        RaiseElementMoved(this, args);
      }
    }

    public void SetClickedOffset(object sender, MouseEventArgs args)
    {
      var rect = ScreenRect;

      clickOffset = new PointF((args.X - rect.X), (args.Y - rect.Y));
      StageControl.IsMouseDown = true;
    }

    protected virtual void OnMouseUp(object sender, MouseEventArgs args)
    {
      StageControl.IsMouseDown = false;
    }

    public virtual void ChangeScaleY(object sender, MouseEventArgs e)
    {
      StageControl.InAnimation = true;
      // With speed sensitivity on, the step count is Delta/30 in integer division: a delta of 120
      // gives 4 sub-steps, and a delta below 30 gives 0, which means no zoom.
      var scaleStep = 1;
      if (IsMouseWheelSpeedSensitive)
        scaleStep = Math.Abs(e.Delta / 30);

      // Applies the zoom five times and refreshes after each, so one wheel event zooms in visible
      // stages while InAnimation is set.
      for (var step = 0; step < 5; step++)
      {
        PerformZoomStep(e.Y, scaleStep, e.Delta);
        DrawingControl.Refresh();
      }
      StageControl.InAnimation = false;
      Invalidate();
    }

    public void PerformZoomStep(int mouseYPix, double scaleStep, int wheelDelta, float? increment = null)
    {
      // The wheel's increment unless another is given (a double-click's).
      var zoomIncrement = increment ?? WheelZoomIncrement;
      // The pointer's height in the element's unscaled coordinates, measured again after scaling
      // so Y can be corrected.
      var relStartY = (mouseYPix - ScreenRect.Y) / ScaleY / ParentScaleY;
      float newScaleY;
      // A negative delta divides and zooms out, and any other delta, including 0, multiplies. The
      // modifier tests need an exact match, so Ctrl+Shift falls through to the plain increment.
      if (wheelDelta < 0)
      {
        for (var step = 0; step < scaleStep; step++)
        {
          if (Control.ModifierKeys == Keys.Control)
          {
            newScaleY = (ScaleY / (zoomIncrement + 0.2f));
          }
          else if (Control.ModifierKeys == Keys.Shift)
          {
            newScaleY = ScaleY / SHIFT_ZOOM_INCREMENT;
          }
          else
          {
            newScaleY = ScaleY / zoomIncrement;
          }

          // A rejected step leaves ScaleY as it was, and the remaining iterations retry from that
          // same value.
          if (CanZoom(newScaleY))
          {
            ScaleY = newScaleY;
          }
        }
      }
      else
      {
        for (var step = 0; step < scaleStep; step++)
        {
          if (Control.ModifierKeys == Keys.Control)
          {
            newScaleY = ScaleY * (zoomIncrement + 0.2f);
          }
          else if (Control.ModifierKeys == Keys.Shift)
          {
            newScaleY = ScaleY * SHIFT_ZOOM_INCREMENT;
          }
          else
          {
            newScaleY = ScaleY * zoomIncrement;
          }

          if (CanZoom(newScaleY))
          {
            ScaleY = newScaleY;
          }
        }
      }

      var relEndY = (mouseYPix - ScreenRect.Y) / ScaleY / ParentScaleY;
      // Example, assuming ScreenRect.Y does not move with the scale: the pointer is 100 px below
      // the top, ScaleY is 1, and an increment of 2 is used. relStartY is 100 and relEndY is 50,
      // so Y shifts by (50-100)*2 = -100. The content point that was at 100 ends up at 100*2-100 =
      // 100, still under the pointer.
      Y = Y + ((relEndY - relStartY) * ScaleY);
    }

    /// <summary>
    /// Accepts every scale, so subclasses override it to bound the zoom.
    /// </summary>
    protected virtual bool CanZoom(double newScaleY)
    {
      return true;
    }

  }
}
