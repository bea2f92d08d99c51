/*
 * Quantitative run track data. Its element count is always null, and high resolution counts as
 * present when either rectangle list or QuantRun is set, not QuantRunPair.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.Bed;
using NorveRel.QuantModels;

namespace NorveRel.Plate
{
    public class QuantRunTrackData : TrackData
    {
        public override int? ElementCount => null;

        public QuantRun QuantRun { get; set; }

        public QuantRunPair QuantRunPair { get; set; }

        public IList<BedRectangleInt> MinLowResRectangles { get; set; }
        public IList<BedRectangleInt> MaxLowResRectangles { get; set; }

        public override bool HasHighRes => MinLowResRectangles != null || MaxLowResRectangles != null || QuantRun != null;
    }
}
