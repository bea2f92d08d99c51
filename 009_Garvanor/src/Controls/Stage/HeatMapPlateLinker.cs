using System.Collections.Generic;
using System.Linq;

using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;

using Garvanor.Elements;
using Garvanor.Elements.Connector;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks;

namespace Garvanor.Controls.Stage
{
    /// <summary>
    /// <para>
    ///   Only method of interest: <see cref="LinkPlates"/>, which performs the plate linking.
    /// </para>
    /// <para>
    ///   This is a <see cref="IPlateLinker"/>, or something that, given a list of connectors
    ///   (for matching markers) between 2 plates, links them together.
    /// </para>
    /// </summary>
    public class HeatMapPlateLinker : MarkerPlateLinkerImpl<bool>
    {
        public override bool CanLink(PlateLink link)
        {
            // Check that it's 'our' map...
            if (!base.CanLink(link, MapType.Genetic, MapType.Genetic)
                && !base.CanLink(link, MapType.Genetic, MapType.Physical))
            {
                return false;
            }
            // In auto mode a HeatMapTrack must be found on either plate paired with a
            // GeneticMapTrack on the other; FindTracksAuto tries both directions.
            if (link.AutoMode)
            {
                // Need to have a HeatMapTrack and a GeneticMapTrack visible
                if (!FindTracksAuto<HeatMapTrack, GeneticMapTrack>(link))
                {
                    // The MapModels do not contain a Track of the required TrackType
                    return false;
                }
                return link.BothTracksVisible;
            }

            // Manually selected TrackModels...
            TrackModel ignored0;
            TrackModel ignored1;
            // Manual mode only needs one heat-map model and one marker-type model, in either
            // order; the models themselves are not used here.
            if (!this.GetTrackModels(link, out ignored0, out ignored1))
            {
                return false;
            }
            return true;
        }

        public override bool AnyConnectors(PlateLink link)
        {
            // Loaded tracks, or tracks without valid ids, are compared by marker id in the track
            // models, which may load marker data. Otherwise the store of linked ids is asked,
            // which assumes both TrackId values are present.
            if (link.BothTracksLoaded || !link.BothTracksValid)
            {
                // Use markers from the TrackModels directly...
                IEnumerable<MarkerIntervalModel> markers = this.GetCommonMarkersById(link.FromTrackModel, link.ToTrackModel);
                // A null result (a model that could not be loaded) counts as no connectors.
                return markers != null && markers.Any();
            }
            // Use markers that are known to be linked, as these are more interesting...
            return this.TrackLinkStore.AnyConnectedMarkerIds(link.FromTrackModel.TrackId.Value, link.ToTrackModel.TrackId.Value);
        }

        public override int CountConnectors(PlateLink link)
        {
            // Uses the same branch rule as AnyConnectors, so the two methods agree on which source
            // they count.
            if (link.BothTracksLoaded || !link.BothTracksValid)
            {
                // Use markers from the TrackModels directly...
                IEnumerable<MarkerIntervalModel> markers = this.GetCommonMarkersById(link.FromTrackModel, link.ToTrackModel);
                if (markers != null)
                {
                    return markers.Count();
                }
                return 0;
            }
            // Use markers that are known to be linked, as these are more interesting...
            ICollection<Qualara.Db.NumId> markerIds
                = TrackLinkStore.GetConnectedMarkerIds(link.FromTrackModel.TrackId.Value, link.ToTrackModel.TrackId.Value);
            if (markerIds != null)
            {
                return markerIds.Count;
            }
            return 0;
        }

        public override bool ReadyToLoadConnectors(PlateLink link)
        {
            // Ensure Both tracks are TrackTypeHeatMap, and a MarkerTrackType...
            TrackModel heatTrackModel;
            TrackModel genTrackModel;
            if (!this.GetTrackModels(link, out heatTrackModel, out genTrackModel))
            {
                return false;
            }
            // The models may sit on either plate, so each lookup falls back to the other plate; a
            // shared track (heatTrack == genTrack) cannot be linked to itself.
            Track heatTrack = link.FromPlate.GetTrack(heatTrackModel) ?? link.ToPlate.GetTrack(heatTrackModel);
            Track genTrack = link.ToPlate.GetTrack(genTrackModel) ?? link.FromPlate.GetTrack(genTrackModel);
            if (heatTrack == null || genTrack == null || heatTrack == genTrack)
            {
                return false;
            }
            // The marker track becomes FromTrack and the heat map ToTrack, matching
            // ConnectorElement(m2, m1) in LinkPlates.
            link.FromTrack = genTrack;
            link.ToTrack = heatTrack;
            // Both models must be loaded in addition to the tracks being ready.
            return heatTrackModel.IsLoaded && genTrackModel.IsLoaded && link.BothTracksReady;
        }

        /// <summary>
        /// Out names follow roles, not direction: heatTrackModel is whichever side is HeatMap. Both
        /// outs are null on failure.
        /// </summary>
        private bool GetTrackModels(PlateLink link, out TrackModel heatTrackModel, out TrackModel genTrackModel)
        {
            // Ensure one track is a TrackTypeHeatMap, and the other a MarkerTrackType...
            if (link.FromTrackModel.TrackType == TrackType.HEAT_TRACK)
            {
                heatTrackModel = link.FromTrackModel;
                // HeatMap is itself a marker track type, so two heat-map tracks also pass.
                if (PlateLinkerImplBase.MARKER_TRACK_TYPES.Contains(link.ToTrackModel.TrackType))
                {
                    genTrackModel = link.ToTrackModel;
                    return true;
                }
            }
            else if (link.ToTrackModel.TrackType == TrackType.HEAT_TRACK)
            {
                heatTrackModel = link.ToTrackModel;
                if (PlateLinkerImplBase.MARKER_TRACK_TYPES.Contains(link.FromTrackModel.TrackType))
                {
                    genTrackModel = link.FromTrackModel;
                    return true;
                }
            }
            heatTrackModel = null;
            genTrackModel = null;
            return false;
        }

        /// <summary>
        /// Returns only a flag for whether common markers exist; LinkPlates rebuilds the actual
        /// pairs from the track elements.
        /// </summary>
        protected override bool DoLoadConnectors(PlateLink link)
        {
            // Ensure that the HeatMapTrack is the fromTrack...
            if (!PlateLinkerImplBase.FillInTracks(link, TrackType.HEAT_TRACK, PlateLinkerImplBase.MARKER_TRACK_TYPES))
            {
                // Have to have a TrackType.HEAT_TRACK present...
                return false;
            }
            // Check we can do what the user wants...
            if (!link.BothTracksVisible || !link.BothTracksReady)
            {
                return false;
            }
            IEnumerable<MarkerIntervalModel> markers = this.GetConnectedMarkers(link);
            return markers != null && markers.Any();
        }

        /// <summary>
        /// Since the result is a bool, false means no common markers.
        /// </summary>
        protected override bool IsEmpty(bool result)
        {
            return !result;
        }

        private IEnumerable<MarkerIntervalModel> GetConnectedMarkers(PlateLink link)
        {
            TrackModel fromTrackModel;
            TrackModel toTrackModel;
            if (!this.GetTrackModels(link, out fromTrackModel, out toTrackModel))
            {
                return null;
            }
            // Ids are not trusted when the tracks are not both valid, so markers are matched by
            // name instead.
            if (!link.BothTracksValid)
            {
                return this.GetCommonMarkersByName(fromTrackModel, toTrackModel);
            }
            return this.GetCommonMarkersById(fromTrackModel, toTrackModel);
        }

        public override bool ReadyToLinkPlates(PlateLink link, object loadedConnectors)
        {
            // The cast assumes loadedConnectors came from DoLoadConnectors and holds a boxed bool.
            return link.BothTracksReady && loadedConnectors != null && (bool)loadedConnectors;
        }

        protected override IList<ConnectorElement> LinkPlates(PlateLink link, bool anyCommonMarkers)
        {
            if (!anyCommonMarkers)
            {
                return null;
            }

            // Check we can do what the user wants...
            if (!link.BothTracksVisible || !link.BothTracksReady)
            {
                return null;
            }

            // Ensure Both tracks are TrackTypeHeatMap, and a MarkerTrackType...
            TrackModel heatTrackModel;
            TrackModel genTrackModel;
            if (!this.GetTrackModels(link, out heatTrackModel, out genTrackModel))
            {
                return null;
            }

            // either can be null...
            Track heatTrack = link.FromPlate.GetTrack(heatTrackModel) ?? link.ToPlate.GetTrack(heatTrackModel);
            Track genTrack = link.ToPlate.GetTrack(genTrackModel) ?? link.FromPlate.GetTrack(genTrackModel);

            // Repeats the ReadyToLoadConnectors check because track visibility or readiness may
            // have changed between loading and linking.
            if (heatTrack == null || genTrack == null || heatTrack == genTrack)
            {
                return null;
            }
            link.FromTrack = genTrack;
            link.ToTrack = heatTrack;

            // Join is an inner join: a key repeated n times on one track and m times on the other
            // yields n*m connectors, for example 2 and 3 give 6.
            if (link.BothTracksValid)
            {
                // Find connections by NumId...
                return heatTrack.GetMarkerElements().Join(
                    genTrack.GetMarkerElements(),
                    m1 => m1.Model.MarkerId,
                    m2 => m2.Model.MarkerId,
                    (m1, m2) => new ConnectorElement(m2, m1)
                ).ToList();
            }
            // Find connections by MarkerName...
            return heatTrack.GetMarkerElements().Join(
                genTrack.GetMarkerElements(),
                m1 => m1.Model.Name,
                m2 => m2.Model.Name,
                (m1, m2) => new ConnectorElement(m2, m1)
            ).ToList();
        }
    }
}
