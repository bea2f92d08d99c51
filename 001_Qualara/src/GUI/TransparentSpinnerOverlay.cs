/*
 * Draws the spinner from inside the parent control's own Paint event, so it appears on top of
 * whatever the parent paints. Refreshes invalidate only the spinner area and, when forced, call
 * Update to paint at once. Painting waits for the activation delay, then either draws the cached
 * bitmap or paints the blades directly.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace Qualara.GUI
{
    public class TransparentSpinnerOverlay : AbstractTransparentSpinnerOverlay
    {
        public TransparentSpinnerOverlay() : base() { }
        public TransparentSpinnerOverlay(Control parentControl) : base(parentControl) {}
        protected override void DetachEvents(Control control)
        {
            control.Paint -= parentControl_paint;
            base.DetachEvents(control);
        }

        protected override void AttachEvents(Control control)
        {
            control.Paint += parentControl_paint;
            base.AttachEvents(control);
        }

        protected override void RefreshParentControl(Rectangle rect,bool refresh)
        {
            // Update handles the pending invalidation synchronously; timer ticks use this so each
            // animation step shows at once.
            ParentControl?.Invalidate(rect);
            if(refresh) 
                ParentControl?.Update();
        }

        public virtual void Paint(Graphics g)
        {            
            if (DoubleBuffered)
            {
                PaintBufferIfNeeded();
                var pm = g.CompositingQuality;
                // The previous quality is restored afterwards so the parent's later drawing is
                // unaffected.
                g.CompositingQuality= System.Drawing.Drawing2D.CompositingQuality.AssumeLinear;
                // The bitmap's top-left sits at CenterPoint minus OuterRadius, so its center pixel
                // lands on CenterPoint.
                g.DrawImage(Buffer, CenterPoint.X - OuterRadius, CenterPoint.Y - OuterRadius);
                g.CompositingQuality = pm;
            }
            else
                PaintSpinner(g,CenterPoint);
        }
        void parentControl_paint(object sender, PaintEventArgs e) 
        {
            if(ShouldPaint()) Paint(e.Graphics);
        }
    }
}
