/*
 * Adds to a ModelAxis a linear map between a magnitude range and a pixel range, used in both
 * directions by MagToPix and PixToMag. The magnitude range starts as 0 to 1 and changes only
 * through ChangeMagnitudeScale. The pixel range is a single pixel until MaxMagnitudePix is set.
 */
using System;

namespace Qualara.Common.Axis
{
    /// <summary>
    /// A model axis with a linear magnitude scale: MinMagnitude lands at MinMagnitudePix and
    /// MaxMagnitude at MaxMagnitudePix.
    /// </summary>
    public class PlotImpl : ModelAxis, IPlot
    {
        private double minMagnitude;
        private double maxMagnitude = 1;

        public PlotImpl(IntervalD modelSpan, double pixPerUnit, long minMagnitudePix) : base(modelSpan, pixPerUnit)
        {
            MinMagnitudePix = minMagnitudePix;
            // Both ends start at the same pixel, so every magnitude maps to MinMagnitudePix until
            // MaxMagnitudePix is set.
            MaxMagnitudePix = minMagnitudePix;
        }

        public PlotImpl(Interval modelSpan, double pixPerUnit, long minMagnitudePix) : base(modelSpan, pixPerUnit)
        {
            MinMagnitudePix = minMagnitudePix;
            MaxMagnitudePix = minMagnitudePix;
        }

        public double MinMagnitude => minMagnitude;
        public double MaxMagnitude => maxMagnitude;
        public long MaxMagnitudePix { get; set; }
        public long MinMagnitudePix { get; }
        public bool DisplayMinMagnitude { get; set; }

        public long MagToPix(double mag)
        {
            var range = maxMagnitude - minMagnitude;
            if (range <= 0)
                return MinMagnitudePix;
            // With magnitudes 0 to 10 over pixels 100 to 300, 5 maps to 100 + round(0.5 × 200) =
            // 200. Values outside the range extrapolate, and Math.Round rounds halves to even.
            return MinMagnitudePix + (long)Math.Round((mag - minMagnitude) / range * (MaxMagnitudePix - MinMagnitudePix));
        }

        public double PixToMag(long pix)
        {
            var pixRange = MaxMagnitudePix - MinMagnitudePix;
            if (pixRange == 0)
                return minMagnitude;
            // Inverts MagToPix without rounding: in that example, pixel 250 gives 7.5.
            return minMagnitude + (double)(pix - MinMagnitudePix) / pixRange * (maxMagnitude - minMagnitude);
        }

        public void ChangeMagnitudeScale(double newMinMagnitude, double newMaxMagnitude)
        {
            // Neither bound is checked; a max that is not above the min makes MagToPix return
            // MinMagnitudePix.
            minMagnitude = newMinMagnitude;
            maxMagnitude = newMaxMagnitude;
        }
    }
}
