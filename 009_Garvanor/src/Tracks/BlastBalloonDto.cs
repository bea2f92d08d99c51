/*
 * Carries an optional BLAST hit, HSP and aligned sequence that BlastRunTrackModel.CreateBalloon
 * turns into balloon text.
 */
using NorveRel.Plate;
using LandaNor.Balloon;

namespace Garvanor.Tracks
{
    public class BlastBalloonDto : BalloonDto
    {
        public BlastHit BlastHit { get; set; }
        public BlastHspBase BlastHspBase { get; set; }
        public BlastAlignedSequence BlastAlignedSequence { get; set; }

    }
}
