/*
 * Defines the base classes for plate linkers, which find the shared markers between two plates and
 * draw connectors between their tracks. PlateLinkerImplBase implements IPlateLinker with connector
 * results typed as object, and has static helpers that pick, fill in or reorder the tracks and
 * track models held on a PlateLink. PlateLinkerImpl casts those objects to one concrete type and
 * passes them to typed abstract methods. MarkerPlateLinkerImpl adds marker loading through
 * PlateStore and joins markers by name or by id. The value returned by LoadConnectors is handed
 * back to IsEmpty and LinkPlates, so the calls must come in that order.
 */
using System.Linq;
using System.Collections.Generic;
using NorveRel.Plate.Link;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using Garvanor.Tracks;
using Garvanor.Elements;
using Garvanor.Elements.Tracks;
using Garvanor.Elements.Connector;
using NorveRel.Plate;

namespace Garvanor.Controls.Stage
{
    public abstract class PlateLinkerImplBase : IPlateLinker
    {
        /// <summary>
        /// HEAT_TRACK is in this list, so a heat track also counts as a marker track wherever these
        /// types are matched.
        /// </summary>
        protected static readonly TrackType[] MARKER_TRACK_TYPES = new TrackType[] {
            TrackType.MARKER_TRACK, TrackType.HEAT_TRACK, TrackType.DENSE_BP_MARKER_TRACK, TrackType.GENERIC_BP_TRACK };

        /// <summary>
        /// Set from outside; PlateStore must be set before LoadMarkersIfNeeded reaches a track that
        /// is not yet loaded, or the call dereferences null.
        /// </summary>
        public TrackLinkStore TrackLinkStore { get; set; }
        public PlateStore PlateStore { get; set; }

        protected PlateLinkerImplBase()
        {
        }

        /// <summary>
        /// A null map type is a wildcard for its side. For example, with fromMapType Genetic and
        /// toMapType null, a Physical plate linked to a Genetic plate passes the second clause,
        /// because the plates are also tried in swapped order.
        /// </summary>
        protected virtual bool CanLink(PlateLink link, MapType? fromMapType, MapType? toMapType)
        {
            // With both sides wildcarded, the result is true before the plates are read, so plates
            // without map items also pass.
            if (!fromMapType.HasValue && !toMapType.HasValue)
            {
                return true;
            }
            Plate fromPlate = link.FromPlate;
            Plate toPlate = link.ToPlate;
            IMapItem fromMapItem = fromPlate.MapItem;
            IMapItem toMapItem = toPlate.MapItem;
            // When only one side is wildcarded, each plate needs a map item, because both map
            // types are compared.
            if (fromMapItem == null || toMapItem == null)
            {
                return false;
            }

            if ((fromMapItem.MapType == (fromMapType ?? fromMapItem.MapType) && toMapItem.MapType == (toMapType ?? toMapItem.MapType))
                || (toMapItem.MapType == (fromMapType ?? fromMapItem.MapType) && fromMapItem.MapType == (toMapType ?? toMapItem.MapType)))
            {   // Either order doesn't matter...
                return true;
            }
            return false;
        }

        /// <summary>
        /// The TFrom track is taken from fromPlate and the TTo track from toPlate. The out values
        /// can still be set when the result is false, because one of the two may have been found.
        /// </summary>
        protected static bool FindTracksAuto<TFrom, TTo>(Plate fromPlate, out Track fromTrack, Plate toPlate, out Track toTrack)
            // ReSharper disable once InconsistentNaming
            where TFrom : Track
            where TTo : Track
        {
            fromTrack = fromPlate.GetFirstVisibleTrackOfType<TFrom>();
            toTrack = toPlate.GetFirstVisibleTrackOfType<TTo>();
            return fromTrack != null && toTrack != null;
        }

        protected static bool FindTracksAuto<TFrom, TTo>(PlateLink link)
            where TFrom : Track
            where TTo : Track
        {
            Track fromTrack;
            Track toTrack;
            // Tries both plate orders. If the first attempt fails, the second one overwrites the
            // out values, so afterwards fromTrack always holds a TFrom track, whichever plate it
            // came from.
            if (FindTracksAuto<TFrom, TTo>(link.FromPlate, out fromTrack, link.ToPlate, out toTrack) ||
                FindTracksAuto<TFrom, TTo>(link.ToPlate, out fromTrack, link.FromPlate, out toTrack))
            {
                // Tracks already set on the link are kept; the found tracks only fill empty slots.
                link.FromTrack = link.FromTrack ?? fromTrack;
                link.ToTrack = link.ToTrack ?? toTrack;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the two track models' types against the allowed sets. After a match, FromTrack
        /// holds the track whose model type is in fromTrackTypes, even when the model types matched
        /// in swapped order. The track models themselves are never swapped here.
        /// </summary>
        protected static bool FillInTracks(PlateLink link, TrackType[] fromTrackTypes, TrackType[] toTrackTypes)
        {
            // Returns false with no tracks changed when either track model is missing.
            if (link.FromTrackModel == null || link.ToTrackModel == null)
            {
                return false;
            }
            // When the type sets overlap and both orders would match, this unswapped branch wins.
            if (fromTrackTypes.Contains(link.FromTrackModel.TrackType)
                && toTrackTypes.Contains(link.ToTrackModel.TrackType))
            {
                link.FromTrack = link.FromTrack ?? link.FromPlate.GetTrack(link.FromTrackModel);
                link.ToTrack = link.ToTrack ?? link.ToPlate.GetTrack(link.ToTrackModel);
                return true;
            }
            if (fromTrackTypes.Contains(link.ToTrackModel.TrackType)
                && toTrackTypes.Contains(link.FromTrackModel.TrackType))
            {   // Either order doesn't matter...

                // Both tracks are copied first, so the second assignment reads the old FromTrack
                // and not the one just written.
                Track fromTrack = link.ToTrack;
                Track toTrack = link.FromTrack;

                link.FromTrack = fromTrack ?? link.ToPlate.GetTrack(link.ToTrackModel);
                link.ToTrack = toTrack ?? link.FromPlate.GetTrack(link.FromTrackModel);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does the same type check as FillInTracks, but swaps the link's track models in place and
        /// leaves the tracks untouched.
        /// </summary>
        protected static bool FillInTrackModels(PlateLink link, TrackType[] fromTrackTypes, TrackType[] toTrackTypes)
        {
            if (link.FromTrackModel == null || link.ToTrackModel == null)
            {
                return false;
            }
            if (fromTrackTypes.Contains(link.FromTrackModel.TrackType)
                && toTrackTypes.Contains(link.ToTrackModel.TrackType))
            {
                // All good...
                return true;
            }
            if (fromTrackTypes.Contains(link.ToTrackModel.TrackType)
                && toTrackTypes.Contains(link.FromTrackModel.TrackType))
            {
                // Wrong order... swap...
                TrackModel toTrackModel = link.FromTrackModel;
                link.FromTrackModel = link.ToTrackModel;
                link.ToTrackModel = toTrackModel;
                return true;
            }
            return false;
        }

        /// <summary>
        /// This overload and the next two wrap each single type in a one-element array and defer to
        /// the array version.
        /// </summary>
        protected static bool FillInTracks(PlateLink link, TrackType fromTrackType, TrackType toTrackType)
        {
            return FillInTracks(link, new[] { fromTrackType }, new[] { toTrackType });
        }

        protected static bool FillInTracks(PlateLink link, TrackType fromTrackType, TrackType[] toTrackTypes)
        {
            return FillInTracks(link, new TrackType[] { fromTrackType }, toTrackTypes);
        }

        protected static bool FillInTracks(PlateLink link, TrackType[] fromTrackTypes, TrackType toTrackType)
        {
            return FillInTracks(link, fromTrackTypes, new TrackType[] { toTrackType });
        }

        // ReSharper disable once FlagArgument
        public virtual bool CanLink(PlateLink link)
        {
            // Both map types are wildcards, so by default any two plates can be linked.
            return CanLink(link, null, null);
        }

        /// <summary>
        /// The returned object is the one later passed to IsEmpty, ReadyToLinkPlates and
        /// LinkPlates.
        /// </summary>
        public abstract object LoadConnectors(PlateLink link);

        public abstract bool IsEmpty(object result);

        /// <summary>
        /// Fills each missing track model with the first track model of that plate's model, which
        /// is null when the plate has none. It then returns link.BothTracksLoaded.
        /// </summary>
        public virtual bool ReadyToLoadConnectors(PlateLink link)
        {
            if (link.FromTrackModel == null)
            {
                link.FromTrackModel = link.FromPlate.Model.GetTrackModels().FirstOrDefault();
            }
            if (link.ToTrackModel == null)
            {
                link.ToTrackModel = link.ToPlate.Model.GetTrackModels().FirstOrDefault();
            }
            return link.BothTracksLoaded;
        }

        public abstract bool ReadyToLinkPlates(PlateLink link, object loadedConnectors);

        public abstract bool AnyConnectors(PlateLink link);

        public abstract int CountConnectors(PlateLink link);

        public abstract IList<ConnectorElement> LinkPlates(PlateLink link, object loadedConnectors);
    }

    /// <summary>
    /// Turns the object-typed IPlateLinker calls into typed ones by casting to TConnectors.
    /// </summary>
    public abstract class PlateLinkerImpl<TConnectors> : PlateLinkerImplBase
    {
        protected abstract TConnectors DoLoadConnectors(PlateLink link);

        protected abstract IList<ConnectorElement> LinkPlates(PlateLink link, TConnectors loadedConnectors);

        protected abstract bool IsEmpty(TConnectors result);

        public override object LoadConnectors(PlateLink link)
        {
            return this.DoLoadConnectors(link);
        }

        public override bool IsEmpty(object result)
        {
            // The cast needs the object that DoLoadConnectors returned; an object of another type
            // makes it throw.
            return this.IsEmpty((TConnectors)result);
        }

        public override IList<ConnectorElement> LinkPlates(PlateLink link, object loadedConnectors)
        {
            return this.LinkPlates(link, (TConnectors)loadedConnectors);
        }
    }

    public abstract class MarkerPlateLinkerImpl<T> : PlateLinkerImpl<T>
    {
        public MarkerPlateLinkerImpl()
        {
        }

        /// <summary>
        /// Each failed step returns null, not an empty sequence, so callers can tell "could not
        /// load" apart from "no markers". A loaded model returns its own Intervals, with no call to
        /// the store.
        /// </summary>
        protected IEnumerable<MarkerIntervalModel> LoadMarkersIfNeeded(TrackModel trackModel)
        {
            if (trackModel == null)
            {
                return null;
            }
            if (trackModel.IsLoaded)
            {
                return trackModel.Intervals;
            }
            // Without a valid track id and map id, there is nothing to ask the store for.
            if (!trackModel.TrackId.HasValue || !trackModel.TrackId.Value.IsValid)
            {
                return null;
            }
            MapModel mapModel = trackModel.MapModel;
            if (mapModel == null || mapModel.MapItem == null || !mapModel.MapItem.MapId.IsValid)
            {
                return null;
            }
            // Requests data for this one track id only, with track metadata.
            PlateData plateData = this.PlateStore.LoadPlateData(mapModel.MapItem, new[] { trackModel.TrackId.Value }, LoadPlateOptions.TrackMetadata, LoadPlateOptions.None, null, null);
            if (plateData == null || plateData.TrackData == null)
            {
                return null;
            }
            ITrackData trackData;
            if (!plateData.TrackData.TryGetValue(trackModel.TrackId.Value, out trackData))
            {
                return null;
            }
            // Track data that is not marker data gives null.
            IMarkerTrackData markerTrackData = trackData as IMarkerTrackData;
            if (markerTrackData == null)
            {
                return null;
            }
            return markerTrackData.Markers;
        }

        // ReSharper disable once FlagArgument
        protected IEnumerable<MarkerIntervalModel> GetCommonMarkersByName(IEnumerable<MarkerIntervalModel> fromMarkers, IEnumerable<MarkerIntervalModel> toMarkers)
        {
            // An inner join that returns the from-side marker of each matching pair. Duplicate
            // names multiply: a name found 2 times in fromMarkers and 3 times in toMarkers gives 6
            // results. The join is lazy and runs each time it is enumerated.
            return fromMarkers.Join(
                toMarkers,
                m1 => m1.Name,
                m2 => m2.Name,
                (m1, m2) => m1
            );
        }

        protected IEnumerable<MarkerIntervalModel> GetCommonMarkersByName(TrackModel fromTrackModel, TrackModel toTrackModel)
        {
            if (fromTrackModel == null || toTrackModel == null)
            {
                return null;
            }
            IEnumerable<MarkerIntervalModel> markers1 = this.LoadMarkersIfNeeded(fromTrackModel);
            IEnumerable<MarkerIntervalModel> markers2 = this.LoadMarkersIfNeeded(toTrackModel);
            // If either side could not be loaded, the result is null rather than an empty join.
            if (markers1 == null || markers2 == null)
            {
                return null;
            }

            return this.GetCommonMarkersByName(markers1, markers2);
        }

        // ReSharper disable once FlagArgument
        protected IEnumerable<MarkerIntervalModel> GetCommonMarkersById(IEnumerable<MarkerIntervalModel> fromMarkers, IEnumerable<MarkerIntervalModel> toMarkers)
        {
            // The same join, keyed on MarkerId, so the same duplicate multiplication applies.
            return fromMarkers.Join(
                toMarkers,
                m1 => m1.MarkerId,
                m2 => m2.MarkerId,
                (m1, m2) => m1
            );
        }

        /// <summary>
        /// Mirrors the name-based overload: each track model's markers are loaded, and the result
        /// is null if either one is missing.
        /// </summary>
        protected IEnumerable<MarkerIntervalModel> GetCommonMarkersById(TrackModel fromTrackModel, TrackModel toTrackModel)
        {
            if (fromTrackModel == null || toTrackModel == null)
            {
                return null;
            }
            IEnumerable<MarkerIntervalModel> markers1 = this.LoadMarkersIfNeeded(fromTrackModel);
            IEnumerable<MarkerIntervalModel> markers2 = this.LoadMarkersIfNeeded(toTrackModel);
            if (markers1 == null || markers2 == null)
            {
                return null;
            }

            return this.GetCommonMarkersById(markers1, markers2);
        }
    }
}
