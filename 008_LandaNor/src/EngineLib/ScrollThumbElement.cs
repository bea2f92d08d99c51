/*
 * Thumb of a scroll bar that is dragged horizontally within the bar's screen bounds. Each move
 * writes the thumb's X into the bar's SliderPosition and raises the bar's scrolled event when that
 * value changed. On mouse up it turns dragging back on for the nearest draggable ancestor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Qualara.GUI;

namespace LandaNor.EngineLib
{
    public class ScrollThumbElement : DraggableElement, IHighlightable
    {
        public const int MIN_WIDTH = 3;

        internal ScrollThumbElement()
        {
            IsHighlightAllowed = true;
            // ElementMoved drives ScrollContent, so the slider position follows every drag step.
            ElementMoved += ScrollContent;
            this.MouseUp += AllowParentDrag;
        }

        private void AllowParentDrag(object sender,MouseEventArgs args)
        {
            for (var p = Parent; p != null; p = p.Parent)
                if (p is DraggableElement)
                {
                    (p as DraggableElement).IsDragAllowed = true;
                    return;
                }
        }

        public void ScrollContent(object sender, EventArgs e)
        {
            var sb = Parent as ScrollBarElement;
            if (sb != null)
            {
                var oldpos = sb.SliderPosition;
                // X is truncated to an int; for example, X 123.7 gives SliderPosition 123, and the
                // event fires only if that differs from the old value.
                sb.SliderPosition = (int) X;
                if (oldpos != sb.SliderPosition)
                    sb.RaiseScrollBarScrolled(sender,
                        new ScrollEventArgs(ScrollEventType.ThumbPosition, oldpos, sb.SliderPosition));
            }
        }

        protected internal void SafeMoveTo(float targetX)
        {
                var sb = Parent as ScrollBarElement;
                if (sb != null)
                {
                    var pscreenrect = sb.ScreenRect;
                    // Example: with the bar's left at 100, its right at 300 and a thumb width of
                    // 20, a target of 290 becomes 280 and a target of 40 becomes 100.
                    targetX = Math.Min(pscreenrect.Right - Width, Math.Max(pscreenrect.X, targetX));
                    if (Math.Abs(targetX - Location.X) > EPSILON)
                        MoveTo(new PointF(targetX, ScreenRect.Y));
                }
        }

        public override void Move(object sender, MouseEventArgs args)
        {
            if (Parent is ScrollBarElement && IsDragAllowed)
            {
                // clickOffset keeps the grab point under the cursor, so the thumb does not jump to
                // the mouse X.
                SafeMoveTo(args.Location.X - clickOffset.X);
                RaiseElementMoved(this, args);
            }
        }

        public override Rectangle ScreenRect
        {
            get
            {
                var r = base.ScreenRect;
                // Keeps the thumb's bottom edge at least 2 pixels above the control's bottom; for
                // example, a control height of 100 and a thumb height of 10 cap Y at 88.
                return new Rectangle(r.X, (int) Math.Min(DrawingControl.Height - Height - 2, r.Y), (int) Width,(int) Height);
            }
        }

        public override void Render(PaintEventArgs args)
        {
            var g = args.Graphics;
            var r = ScreenRect;
            g.DrawFilledRectangle(Pens.Black,CurrentBrush,r);
        }
    }
}
