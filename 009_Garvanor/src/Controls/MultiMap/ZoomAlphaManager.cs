using Qualara.Common;
using Qualara.Collections.Generic;

namespace Garvanor.Controls.MultiMap
{
    /// <summary>
    /// This class is used by LineElement to remap zoom level to multipliers
    /// that increase a feature's alpha.
    /// </summary>
	public class ZoomAlphaManager
	{
        /// <summary>
        /// Width of the control in which the features are plotted,
        /// not the zoom width.
        /// </summary>
        public int ControlWidth;
		LineElement lineElement;
		public byte MinAlpha;
		public byte MaxAlpha;
		public int NumFeatures = -1;	// number of line features when compared to the visible width
		/// <summary>
		/// Alpha is visible pixels per feature × 280. For example, 100 px with 1000 features gives
		/// 28 before clamping to MinAlpha..MaxAlpha.
		/// </summary>
		const int ALPHA_FACTOR = 280;	// derived empirically by occular inspection. If the image becomes too dense, then its lower.

        public int FirstIndex;
        public int LastIndex;

        public ZoomAlphaManager(LineElement element, byte minAlpha, byte maxAlpha)
        {
            // This starts at 1 rather than 0 so the control interval is never empty before the
            // real width is set.
            ControlWidth = 1;   // default to avoid divbyzero
            lineElement = element;
            MinAlpha = minAlpha;
            MaxAlpha = maxAlpha;
        }

		/// <summary>
		/// Call to compute the final alpha. Since features are contiguous, this should be used
		/// on a sequential basis and not in arbitrary order.
		/// </summary>
		/// <param name="offsetX"></param>
		/// <returns></returns>
		public int CalculateAlpha(int offsetX)
		{
            // The element's length is for the entire concatenated ref set, but features may not be contiguous
            var vw = VisibleWidth(offsetX);
			if(NumFeatures > 0)
            {
                // The division is done in double, so fewer than one pixel per feature still gives
                // a non-zero alpha.
                return TrimAlpha((int)((double)vw / NumFeatures * ALPHA_FACTOR));
            }
			// While NumFeatures is unset (-1) or zero, a fixed mid alpha is used and the min/max
			// clamp is not applied.
			return 128;
		}

        /// Compute the visible area of the line element in pixels, considering offset and control size.
		public int VisibleWidth(int offsetX)
        {
            var screenRect = lineElement.ScreenRectPix;
			// the width of the element may exceed the width of the control and the x offset should then be used
			Interval elementInterval = new Interval(screenRect.Left, screenRect.Right);
            // The control window is expressed in element coordinates by negating the scroll
            // offset.
            Interval controlInterval = new Interval(-offsetX, ControlWidth - offsetX); // clip the element to fit the window
            return elementInterval.GetOverlap(controlInterval);
        }

        /// Clip alpha if too big or too small.
        public int TrimAlpha(int alpha)
        {
            if (alpha < MinAlpha) return MinAlpha;
            if (alpha > MaxAlpha) return MaxAlpha;
            return alpha;
        }
    }
}
