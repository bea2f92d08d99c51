/*
 * Carries the cytoband element that CytobandTrackModel.CreateBalloon describes by name and
 * position.
 */
using LandaNor.Balloon;

namespace Garvanor.Tracks
{
    public class CytoBandBalloonDto : BalloonDto
    {
        public Elements.CytobandElement CytobandElement { get; set; }
    }
}
