using System;
using JetBrains.Annotations;

namespace TorleNex.MatrixChart
{
    /// <summary>
    /// Immutable axis range with a precomputed Length used as the divisor in screen mapping, and an
    /// inversion flag.
    /// </summary>
    public struct PlotAxis
    {
        [PublicAPI]
        public readonly double MinValue;

        [PublicAPI]
        public readonly double MaxValue;

        /// <summary>The distance between min/max axis values. For linear axis with integer coordinates, this will be
        /// one pixel greater than max-min positions since each integer axis value have length 1 as well.
        /// </summary>
        [PublicAPI]
        // ReSharper disable once MemberHidesStaticFromOuterClass
        public readonly double Length;

        /// <summary>If invert is true, level 0 is 'to the right' (0:left,1:right)</summary>
        [PublicAPI]
        public readonly bool Invert;

        public PlotAxis(double minValue, double maxValue, bool isBpAxis, bool invert)
        {
            // Required so that all fields are definitely assigned before use in a struct
            // constructor.
            this = default(PlotAxis);
            MinValue = minValue;
            MaxValue = maxValue;
            Length = MaxValue - MinValue;
            Invert = invert;
            // A bp axis counts both ends. For example, min 0 and max 9 give Length 10. Sign keeps
            // the direction of a reversed range, and a zero range gives 1.
            if (isBpAxis)
            {
                // Assumes axis is in Base Pair, so Length must also match that dimension and be unit-spaced.
                Length += Length < 0 ? -1 : 1;
            }
        }

        // Allow internal code to specify different length etc.
        internal PlotAxis(double minValue, double maxValue, double length, bool invert)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            Length = length;
            Invert = invert;
        }

        /// <summary>
        /// Keeps the stored Length unchanged rather than recomputing it, so a bp axis keeps its
        /// extra unit.
        /// </summary>
        public PlotAxis Flip()
        {
            return new PlotAxis(MinValue, MaxValue, Length, !Invert);
        }
    }
}
