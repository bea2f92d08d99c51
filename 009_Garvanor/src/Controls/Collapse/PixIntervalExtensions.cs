using System;
using Qualara.Common;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse
{
    public static class PixIntervalExtensions
    {
        /// <summary>
        /// The pixel interval cut to the range GDI+ can draw, as SafeRectH does for rectangles;
        /// null for a missing or invalid interval.
        /// </summary>
        public static Interval SafeInterval(this Interval pix)
        {
            if (pix == null || !pix.IsValid)
                return null;
            int left = Math.Max(pix.Left, -GraphicsExtension.SAFE_COORD);
            int right = Math.Min(pix.Right, GraphicsExtension.SAFE_COORD);
            return new Interval(left, Math.Max(left, right));
        }
    }
}
