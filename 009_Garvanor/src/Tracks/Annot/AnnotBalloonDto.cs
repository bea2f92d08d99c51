/*
 * Extends BalloonDto with the annotation gene coordinates and flags for hiding, vertical layout,
 * inversion and a unit string.
 */
using EvvoLia.Annotation;
using LandaNor.Balloon;

namespace Garvanor.Tracks.Annot
{
    public class AnnotBalloonDto : BalloonDto
    {
        public GeneCoords Gene { get; set; }

        public bool Hide { get; set; }

        public bool IsVertical { get; set; }

        public bool IsInverted { get; set; }

        public string Unit { get; set; }
    }
}
