/*
 * Top node of a pan-zoom tree. It accepts any point in hit tests, passes its offset directly to
 * its children, and can scale itself so that OriginalSize fills its drawing control.
 */
using System;
using System.Drawing;

namespace LandaNor.EngineLib.PanZoom
{
    public class PanZoomRootElement : PanZoomElement
    {
        public PanZoomRootElement() { }

        public Size OriginalSize;

        public override bool ContainsPoint(Point p) { return true; // a RootElement contains all points, by default
        }

        public override PointF ParentOffset
        {
            get => base.ParentOffset;
            set
            {
                if (ParentOffset == value)
                    return;
                // Children receive the value itself rather than this node's computed corner.
                _parentOffset = value;
                if (zList.Count <= 0)
                    return;
                foreach (var c in zList)
                    c.ParentOffset = value;
            }
        }

        public void NormalizeScale()
        {
            if (DrawingControl != null)
            {
                // Example: a control of 800×600 and an OriginalSize of 400×300 give ScaleX and
                // ScaleY of 2; without a control, nothing changes.
                ScaleX = (float) DrawingControl.Width / OriginalSize.Width;
                ScaleY = (float) DrawingControl.Height / OriginalSize.Height;
            }
        }

        public static Object Locker = new object();
    }
}
