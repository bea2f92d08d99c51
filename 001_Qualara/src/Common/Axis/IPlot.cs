namespace Qualara.Common.Axis
{
    /// <summary>
    /// An axis with a second magnitude dimension, which can be linear or logarithmic.
    /// </summary>
    public interface IPlot : IAxis
    {
        double MinMagnitude { get; }
        double MaxMagnitude { get; }

        /// <summary>
        /// Which magnitude lands at this pixel depends on the scale, as the comments on these two
        /// lines state.
        /// </summary>
        long MaxMagnitudePix { get; set; }            // this is mag=0 for log scales and mag=min for linear scales
        long MinMagnitudePix { get; }                 // this is mag=min for log scales and mag=0 for linear scales

        bool DisplayMinMagnitude { get; set; }

        /// <summary>
        /// MagToPix and PixToMag convert between magnitudes and pixels, so the two are expected to
        /// round-trip.
        /// </summary>
        long MagToPix(double mag);
        double PixToMag(long pix);

        void ChangeMagnitudeScale(double newMinMagnitude, double newMaxMagnitude);
    }

}
