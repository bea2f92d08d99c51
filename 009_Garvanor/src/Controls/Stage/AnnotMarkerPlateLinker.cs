/*
 * Links a marker track on the from side to an annotation track on the to side. Auto mode looks for
 * a genetic map track and an annotation track. Manual mode fills in a marker-type track and an
 * annotation track. The store queries take the annotation track id first and the marker track id
 * second, which reverses the link's from/to order. Loaded links are matched to marker elements by
 * marker id and to annotation elements by annotation id.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel;
using NorveRel.CommonModels;
using NorveRel.Plate;
using Garvanor.Elements;
using Garvanor.Elements.Connector;
using Garvanor.Elements.Tracks;

namespace Garvanor.Controls.Stage
{
    public class AnnotMarkerPlateLinker : PlateLinkerImpl<ICollection<MarkerAnnotLink>>
    {
        public override bool CanLink(PlateLink link)
        {
            if (link.AutoMode)
            {
                if (!FindTracksAuto<GeneticMapTrack, AnnotMapTrack>(link))
                {
                    return false;
                }

                return link.BothTracksValid && link.BothTracksVisible;
            }

            if (!FillInTracks(link, MARKER_TRACK_TYPES, Maps.TrackType.ANNOT_TRACK))
            {
                return false;
            }

            return link.BothTracksValid;
        }

        public override bool ReadyToLoadConnectors(PlateLink link)
        {
            return link.BothTracksValid;
        }

        public override bool AnyConnectors(PlateLink link)
        {
            if (!link.BothTracksValid)
            {
                return false;
            }

            // The annotation track id is passed first and the marker track id second, matching the
            // store's argument order.
            return TrackLinkStore.AnyAnnotToMarkerConnectorsForTracks(link.ToTrackModel.TrackId.Value, link.FromTrackModel.TrackId.Value);
        }

        public override int CountConnectors(PlateLink link)
        {
            if (!link.BothTracksValid)
            {
                return 0;
            }

            return DoLoadConnectors(link)?.Count ?? 0;
        }

        protected override ICollection<MarkerAnnotLink> DoLoadConnectors(PlateLink link)
        {
            // Swap them!!!
            return TrackLinkStore.GetAnnotToMarkerConnectorsForTracks(link.ToTrackModel.TrackId.Value, link.FromTrackModel.TrackId.Value);
        }

        protected override bool IsEmpty(ICollection<MarkerAnnotLink> result)
        {
            return result == null || result.Count == 0;
        }

        /// <summary>
        /// Fills in the track elements using the same track types as CanLink, then requires both
        /// tracks to be ready.
        /// </summary>
        public override bool ReadyToLinkPlates(PlateLink link, object loadedConnectors)
        {
            if (!FillInTracks(link, MARKER_TRACK_TYPES, Maps.TrackType.ANNOT_TRACK))
            {
                return false;
            }

            return link.BothTracksReady;
        }

        protected override IList<ConnectorElement> LinkPlates(PlateLink link, ICollection<MarkerAnnotLink> connectedMarkers)
        {
            var annotTrack = (AnnotMapTrack)link.ToTrack;
            // This is an inner join on marker id. A link whose marker has no element on the from
            // track gives no connector, and a marker id shared by several elements gives one
            // connector per element.
            return connectedMarkers
                       .Join(link.FromTrack.GetMarkerElements(),
                             ma => ma.MarkerId,
                             m => m.Model.MarkerId,
                             (ma, m) => new ConnectorElement(m, annotTrack.GetAnnotElementByAnnotId(ma.AnnotId)))
                       .ToList();


        }
    }
}
