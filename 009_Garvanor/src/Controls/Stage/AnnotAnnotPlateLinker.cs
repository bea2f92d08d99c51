/*
 * Links two annotation tracks on a plate. It checks that both ends are annotation tracks, loads
 * the stored annotation pairs between them, and turns each pair into a connector between the
 * matching annotation elements. The base class holds the track checks and the element matching.
 * The derived class fetches the pairs from TrackLinkStore using both track ids. LinkPlates relies
 * on a result from DoLoadConnectors and needs both tracks to be ready and valid.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara;
using NorveRel;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate;
using NorveRel.Plate.Link;
using Garvanor.Elements;
using Garvanor.Elements.Connector;
using Garvanor.Elements.Tracks;

namespace Garvanor.Controls.Stage
{
    public abstract class BaseAnnotAnnotPlateLinker : PlateLinkerImpl<AnnotAnnotLinkResult>
    {
        public override bool CanLink(PlateLink link)
        {
            if (!CanLink(link, MapType.Physical, MapType.Physical) && !CanLink(link, MapType.Physical, MapType.Physical))
            {
                return false;
            }

            // In auto mode FindTracksAuto locates both ends as annotation tracks, and the link is
            // accepted only when both are visible. In manual mode the link's existing track models
            // must both be annotation tracks.
            if (link.AutoMode)
            {
                if (!FindTracksAuto<AnnotMapTrack, AnnotMapTrack>(link))
                {
                    return false;
                }

                return link.BothTracksVisible;
            }

            if (link.FromTrackModel == null || link.FromTrackModel.TrackType != TrackType.ANNOT_TRACK ||
                link.ToTrackModel == null || link.ToTrackModel.TrackType != TrackType.ANNOT_TRACK)
            {
                return false;
            }

            return true;
        }

        public override bool ReadyToLoadConnectors(PlateLink link)
        {
            // FillInTracks has to succeed with the annotation type at both ends. Even then, both
            // track elements must exist.
            if (!FillInTracks(link, TrackType.ANNOT_TRACK, TrackType.ANNOT_TRACK))
            {
                return false;
            }

            return link.FromTrack != null && link.ToTrack != null;
        }

        protected override bool IsEmpty(AnnotAnnotLinkResult result)
        {
            // A null result, a null list and an empty list all count as empty.
            var linkedAnnots = result?.LinkedAnnots;
            return linkedAnnots == null || linkedAnnots.Count == 0;
        }

        public override bool ReadyToLinkPlates(PlateLink link, object result)
        {
            // Any result that is not an AnnotAnnotLinkResult casts to null, which makes this
            // false.
            var loadedConnectors = result as AnnotAnnotLinkResult;
            return link.BothTracksReady
                   && loadedConnectors?.LinkedAnnots != null;
        }

        protected override IList<ConnectorElement> LinkPlates(PlateLink link, AnnotAnnotLinkResult loadedConnectors)
        {
            if (loadedConnectors == null || loadedConnectors.LinkedAnnots == null || !link.BothTracksReady || !link.BothTracksValid)
            {
                return null; // Should not happen
            }

            // The loaded result records which track id was its first side. If that id is the from
            // track's id, AnnotId1 is looked up on the from track and AnnotId2 on the to track.
            // Otherwise the ids are swapped, so a result loaded with the tracks reversed still
            // draws connectors from the from track to the to track. For example, with FromTrackId
            // 7 and a from track whose id is 7, the pair (a, b) connects a on the from track to b
            // on the to track. Pairs whose annotation is missing on either track are dropped.
            return loadedConnectors.FromTrackId == link.FromTrack.Model.TrackId
                       ? loadedConnectors.LinkedAnnots.Select(p => new { Link = p, FromElement = ((AnnotMapTrack)link.FromTrack).GetAnnotElementByAnnotId(p.AnnotId1), ToElement = ((AnnotMapTrack)link.ToTrack).GetAnnotElementByAnnotId(p.AnnotId2) })
                                                      .Where(a => a.FromElement != null && a.ToElement != null)
                                                      .Select(a => new ConnectorElement(a.FromElement, a.ToElement))
                                                      .ToList()
                       : loadedConnectors.LinkedAnnots.Select(p => new { Link = p, FromElement = ((AnnotMapTrack)link.FromTrack).GetAnnotElementByAnnotId(p.AnnotId2), ToElement = ((AnnotMapTrack)link.ToTrack).GetAnnotElementByAnnotId(p.AnnotId1) })
                                                      .Where(a => a.FromElement != null && a.ToElement != null)
                                                      .Select(a => new ConnectorElement(a.FromElement, a.ToElement))
                                                      .ToList();
        }
    }

    /// <summary>
    /// Fetches annotation pairs from TrackLinkStore by from and to track id. If either track is not
    /// valid, every member returns false, zero or null.
    /// </summary>
    public class AnnotAnnotPlateLinker : BaseAnnotAnnotPlateLinker
    {
        public override bool AnyConnectors(PlateLink link)
        {
            if (!link.BothTracksValid)
            {
                return false;
            }

            return TrackLinkStore.AnyLinkedAnnots(link.FromTrackModel.TrackId.Value, link.ToTrackModel.TrackId.Value);
        }

        public override int CountConnectors(PlateLink link)
        {
            if (!link.BothTracksValid)
            {
                return 0;
            }

            // Counts by loading the whole result rather than by a separate count query.
            return DoLoadConnectors(link)?.LinkedAnnots?.Count ?? 0;
        }

        protected override AnnotAnnotLinkResult DoLoadConnectors(PlateLink link)
        {
            if (!link.BothTracksValid)
            {
                return null;
            }

            return TrackLinkStore.GetLinkedAnnotsForTracks(link.FromTrackModel.TrackId.Value, link.ToTrackModel.TrackId.Value);
        }
    }
}
