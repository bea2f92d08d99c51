/*
 * Balloon data that also carries the lane whose name the balloon shows.
 */
using LandaNor.Balloon;

namespace Garvanor.Tracks.Quant {
    public class CoverageBalloonDto : BalloonDto {
        public IQuantLaneModel QuantLaneModel { get; set; }
    }
}
