/*
 * Ortholog linker for a PlateLink: counts and loads connectors between its two tracks through
 * TrackLinkStore, keyed by both track ids.
 */
using NorveRel.Plate;

namespace Garvanor.Controls.Stage
{
    public class AnnotOrthologPlateLinker : BaseAnnotAnnotPlateLinker
    {
        /// <summary>
        /// Checks BothTracksValid before counting, since CountConnectors reads both track ids
        /// without checks of its own.
        /// </summary>
        public override bool AnyConnectors( PlateLink link )
        {
            if( !link.BothTracksValid )
                return false;

            return CountConnectors( link ) > 0;
        }

        public override int CountConnectors( PlateLink link )
        {
            return TrackLinkStore.CountOrthologConnectors(
                link.FromTrackModel.TrackId.Value,
                link.ToTrackModel.TrackId.Value
                );
        }

        protected override AnnotAnnotLinkResult DoLoadConnectors( PlateLink link )
        {
            return TrackLinkStore.LoadTrackConnectors(
                link.FromTrackModel.TrackId.Value,
                link.ToTrackModel.TrackId.Value );
        }
    }
}
