namespace Qualara.Common.Axis
{
    /// <summary>
    /// Maps model coordinates to screen pixels through a scale and a scroll offset, with optional
    /// inversion.
    /// </summary>
    public interface IAxis
    {
        /// <summary>
        /// When true, model units are base pairs.
        /// </summary>
        bool BpDistanceUnits { get;  }
        IntervalD ModelSpan { get; }

        double PixPerUnit { get; }
        long ScrollOffsetPix { get; }
        bool IsInverted { get; }

        /// <summary>
        /// ModelToScreen and ScreenToModel are expected to be inverses, apart from rounding to
        /// whole pixels.
        /// </summary>
        long ModelToScreen(double modelCoord);
        double ScreenToModel(long screenCoord);

        void ScrollBy(long pixDelta);
        /// <summary>
        /// Keeps the model point that lies under the given pixel fixed while the scale changes.
        /// </summary>
        void ZoomAroundPix(long pixUnderMouse, double newPixPerUnit);
        void SetInverted(long pixUnderMouse, bool inverted);     // reverses coordinate system orientation around the given point in pixels

        void ScrollIntoView(double modelUnit, long pix);        // makes the given model unit be displayed at the given screen pixel

        void ScrollAndZoomToFit(IntervalD modelRange, Interval pixRange);     // calculates scroll and zoom parameters such that all data is visible.
        /// <summary>
        /// Overload that takes an integer model range.
        /// </summary>
        void ScrollAndZoomToFit(Interval modelRange, Interval pixRange);
    }
}
