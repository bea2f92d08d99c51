/*
 * Carries an optional label and interval that CreateMarkerBalloon lists as balloon lines.
 */
using Qualara.Common;
using LandaNor.Balloon;

namespace Garvanor.Tracks
{
    public class GenericBpBalloonDto : BalloonDto
    {
        public string Label { get; set; }
        public IntervalD Interval { get; set; }

    }
}
