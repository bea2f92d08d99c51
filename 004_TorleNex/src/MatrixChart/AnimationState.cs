/*
 * Holds a plot view's X/Y offsets, full scales and zoom as one mutable snapshot, and blends two
 * snapshots by a factor for animated view changes.
 */
using System;

namespace TorleNex.MatrixChart
{
    public class AnimationState : IMultiPlotViewState, ICloneable
    {
        public long XOffset { get; set; }
        public long YOffset { get; set; }
        public long XFullScale { get; set; }
        public long YFullScale { get; set; }
        public double Zoom { get; set; }

        public AnimationState(long xOffset, long yOffset, long xFullScale, long yFullScale, double zoom)
        {
            this.XOffset = xOffset;
            this.YOffset = yOffset;
            this.XFullScale = xFullScale;
            this.YFullScale = yFullScale;
            this.Zoom = zoom;
        }

        public static AnimationState LinearInterpolate(AnimationState s0, AnimationState s1, double factor)
        {
            // The factor is clamped by returning an endpoint itself rather than a copy, so
            // changing the result also changes s0 or s1.
            if (factor <= 0)
                return s0;
            if (factor >= 1)
                return s1;
            // Each integer delta is scaled, then cast, which truncates toward zero. For example,
            // XOffset 0→10 at factor 0.25 gives 0 + (long)2.5 = 2, while Zoom stays fractional.
            return new AnimationState(
                s0.XOffset + (long)((s1.XOffset - s0.XOffset) * factor),
                s0.YOffset + (long)((s1.YOffset - s0.YOffset) * factor),
                s0.XFullScale + (long)((s1.XFullScale - s0.XFullScale) * factor),
                s0.YFullScale + (long)((s1.YFullScale - s0.YFullScale) * factor),
                s0.Zoom + (s1.Zoom - s0.Zoom) * factor);
        }

        /// <summary>
        /// All properties are long or double values, so this shallow copy is fully independent of
        /// the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    } // class AnimationState
} // namespace TorleNex.MatrixChart
