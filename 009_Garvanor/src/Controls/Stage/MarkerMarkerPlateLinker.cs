/*
 * Links two marker tracks by shared markers. How markers are matched depends on the state of the
 * tracks. When the track models are not valid, common markers are found by name. When they are
 * valid and both tracks are loaded, common markers come from the loaded models by id. Otherwise
 * the connected marker ids come from TrackLinkStore. LinkPlates follows the same split: it joins
 * on names when the tracks are not valid and matches by id through a multi-dictionary when they
 * are.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate.Link;
using LandaNor.EngineLib;
using Garvanor.Elements;
using Garvanor.Elements.Connector;

namespace Garvanor.Controls.Stage
{
    public class MarkerMarkerPlateLinker : MarkerPlateLinkerImpl<ICollection<NumId>>
    {
        public override bool CanLink(PlateLink link)
        {
            if (link.AutoMode)
            {
                if (!FindTracksAuto<Garvanor.Elements.Tracks.MarkerTrack, Garvanor.Elements.Tracks.MarkerTrack>(link))
                {
                    return false;
                }

                return link.BothTracksVisible;
            }
            // In manual mode the track models must be marker types. Any track element already
            // present must also be a MarkerTrack; an absent element passes this check.
            if (!FillInTrackModels(link, MARKER_TRACK_TYPES, MARKER_TRACK_TYPES))
            {
                return false;
            }
            if ((link.FromTrack != null && !(link.FromTrack is Elements.Tracks.MarkerTrack)) || (link.ToTrack != null && !(link.ToTrack is Elements.Tracks.MarkerTrack)))
            {
                return false;
            }
            return true;
        }

        public override bool AnyConnectors(PlateLink link)
        {
            // A null here means neither the name path nor the loaded-id path applies, so the store
            // is queried instead.
            var commonMarkers = GetCommonMarkers(link);
            if (commonMarkers != null)
            {
                return commonMarkers.Any();
            }
            return TrackLinkStore.AnyConnectedMarkerIds(link.FromTrackModel.TrackId.Value, link.ToTrackModel.TrackId.Value);
        }

        public override int CountConnectors(PlateLink link)
        {
            // Counts by loading the connectors, so it uses the same three paths as
            // DoLoadConnectors.
            return DoLoadConnectors(link)?.Count ?? 0;
        }

        public override bool ReadyToLoadConnectors(PlateLink link)
        {
            return link.BothTracksLoaded;
        }

        protected override ICollection<NumId> DoLoadConnectors(PlateLink link)
        {
            var commonMarkers = GetCommonMarkers(link);
            if (commonMarkers != null)
            {
                return commonMarkers.Select(m => m.MarkerId).ToList();
            }

            // Falls back to the marker ids stored for the two track ids.
            return QualaraUtil.CastSet<NumId>(TrackLinkStore.GetConnectedMarkerIds(link.FromTrackModel.TrackId.Value, link.ToTrackModel.TrackId.Value));
        }

        protected override bool IsEmpty(ICollection<NumId> result)
        {
            return result == null || result.Count == 0;
        }

        private IEnumerable<MarkerIntervalModel> GetCommonMarkers(PlateLink link)
        {
            // The checks run in this order: invalid tracks match by name, valid and loaded tracks
            // match by id, and valid tracks that are not loaded give null.
            if (!link.BothTracksValid)
            {
                return GetCommonMarkersByName(link.FromTrackModel, link.ToTrackModel);
            }
            else if (link.BothTracksLoaded)
            {
                return GetCommonMarkersById(link.FromTrackModel, link.ToTrackModel);
            }
            return null;
        }

        public override bool ReadyToLinkPlates(PlateLink link, object loadedConnectors)
        {
            if (!FillInTracks(link, MARKER_TRACK_TYPES, MARKER_TRACK_TYPES))
            {
                return false;
            }
            return link.BothTracksVisible && link.BothTracksReady;
        }

        protected override IList<ConnectorElement> LinkPlates(PlateLink link, ICollection<NumId> connectedMarkerIds)
        {
            // A null or empty input gives null, not an empty list.
            if (connectedMarkerIds == null || connectedMarkerIds.Count == 0)
            {
                return null;
            }

            if (!link.BothTracksValid)
            {
                // Without valid tracks, markers are joined on name, and every pair of equal names
                // gives a connector. For example, two markers named X on the from track and one on
                // the to track give two connectors. If the tracks are not ready, the result is
                // null.
                return link.BothTracksReady
                           ? link.FromTrack.GetMarkerElements().Join(link.ToTrack.GetMarkerElements(), m1 => m1.Name, m2 => m2.Name, (m1, m2) => new ConnectorElement(m1, m2)).ToList()
                           : null;
            }
            connectedMarkerIds = QualaraUtil.CastSet<NumId>(connectedMarkerIds);
            var fromMarkers = ((Elements.Tracks.MarkerTrack)link.FromTrack).GetMarkersById(connectedMarkerIds);
            var toMarkers = ((Elements.Tracks.MarkerTrack)link.ToTrack).GetMarkersById(connectedMarkerIds);
            // A multi-dictionary is used because one marker id can appear on several elements of
            // the to track. Each from element connects to every to element with the same id, so 2
            // from elements and 3 to elements sharing an id give 6 connectors. From elements with
            // no match add nothing.
            var toMarkersById = new MultiDictionary<NumId, MarkerElement>();

            foreach (var m in toMarkers)
            {
                toMarkersById.Add(m.Model.MarkerId, m);
            }

            return fromMarkers.SelectMany(
                                      fromElement => (toMarkersById.TryGetValue(fromElement.Model.MarkerId, out var toElements) ? toElements : new List<MarkerElement>()), (fromElement, toElement) => new ConnectorElement(fromElement, toElement))
                              .ToList();
        }
    }
}
