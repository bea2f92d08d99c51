/*
 * Base for quantitative multi-lane tiles, requiring a peak scale per lane and giving a readable
 * status string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Qualara.Common;
using Qualara.Db;
using NorveRel.QuantModels;

namespace Garvanor.Tiles.Quant
{
    public abstract class QuantTrackTile : MultiLaneTrackTile
    {
        public const int EXPECTED_NUC_SPAN = 1000000;

        /// <summary>
        /// Computed once, when the type is initialized, from the primary screen width, and never
        /// below 1; e.g. a width of 1920 pixels gives 1000000 / 1920 = 520.
        /// </summary>
        public static readonly int DEFAULT_NUC_PER_PIX =
            Math.Max(1, EXPECTED_NUC_SPAN / System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width);

        public abstract NormScale GetPeakScale(NumId laneId);

        protected QuantTrackTile([NotNull] Interval nucRange, [CanBeNull] TrackTile prototype, TileStatus status)
            : base(nucRange, prototype, status)
        {
        }

        public override string ToString()
        {
            return string.Format("{3}: {0}..{1} is {2}", NucRange.Left, NucRange.Right, Status, GetType().Name);
        }
    }
}
