/*
 * Horizontal scroll bar that draws a grey gradient track and a proportionally sized thumb, but
 * only while ContentWidth exceeds its own Width. The thumb child is created on first need by
 * CheckThumb, from Render or AdjustThumbPosition. SliderPosition moves the thumb relative to the
 * parent's screen X. The ScreenRect override keeps the bar from sinking below the bottom of the
 * drawing control. Listeners learn of scrolling through ScrollBarScrolled.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Qualara.GUI;

namespace LandaNor.EngineLib
{
  // Why is this not DraggableElement? Because scrollBar shouldn't be zoomable
  public class ScrollBarElement : BaseElement
  {
    public const int DEFAULT_HEIGHT = 10;
    static LinearGradientBrush underBrush;

    private int sliderPosition;
    public int SliderPosition
    {
      get
      {
        return sliderPosition;
      }
      set
      {
        if (sliderPosition != value)
        {
          // Negative positions are clamped to 0, and the thumb is placed at that offset from the
          // parent's left screen edge.
          sliderPosition = Math.Max(0, value);
          thumb.SafeMoveTo(sliderPosition + Parent.ScreenRect.X);
        }
      }
    }

    public event EventHandler ScrollBarScrolled;

    public override void Render(PaintEventArgs args)
    {
      CheckThumb();
      if (ContentWidth > Width)
      {
        Graphics g = args.Graphics;
        Rectangle screenRectRes = ScreenRect;

        // A fresh vertical gradient is made for the current rect on every render and disposed when
        // the block ends.
        using (underBrush = new LinearGradientBrush(screenRectRes, Color.FromArgb(100, 100, 100), 
          Color.FromArgb(200, 200, 200), 90))
        {
          g.DrawFilledRectangle(Pens.Black, underBrush, screenRectRes);
        }
        // Thumb width is Width²/ContentWidth − 5, with a minimum of 3. Example: Width 200 and
        // ContentWidth 800 give 50 − 5 = 45.
        thumb.Width = Math.Max(3, Width * Width / ContentWidth - 5);
        thumb.Render(args);
      }
    }

    public void RaiseScrollBarScrolled(object sender, EventArgs args)
    {
      if (ScrollBarScrolled != null)
        ScrollBarScrolled(sender, args);
    }
    public override Rectangle ScreenRect
    {
      get
      {
        Rectangle res = base.ScreenRect;
        // Caps Y at the control height minus the bar height minus 2. Example: with a 400 px
        // control and a 10 px bar, Y is at most 388.
        return new Rectangle(res.X, (int)Math.Min(DrawingControl.Height - Height - 2, res.Y), (int)Width, (int)Height);
      }
    }


    private void CheckThumb()
    {
      if (thumb == null)
      {
        thumb = new ScrollThumbElement
        {
          RectInParent = new RectangleF(0, 0, 3, (Height - 1)),
          HighlightBrush = Brushes.Orange,
          BackBrush = Brushes.Tan
        };
        AddChild(thumb, 0);
      }
    }

    public void AdjustThumbPosition()
    {
      CheckThumb();
      // A thumb running past the bar's right end is pulled back to sit flush with it before the
      // content is scrolled.
      if (thumb.RectInParent.Right > Width)
        thumb.X = Width - thumb.Width;
      thumb.ScrollContent(this, EventArgs.Empty);

    }

    /// <summary>
    /// Width of the scrolled content, compared with Width; nothing is drawn unless it is larger.
    /// </summary>
    public int ContentWidth;
    private ScrollThumbElement thumb;
  }
}
