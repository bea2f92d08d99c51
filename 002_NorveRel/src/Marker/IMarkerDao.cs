using System.Collections.Generic;

using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;

using NorveRel.CommonModels;

using JetBrains.Annotations;

namespace NorveRel.Marker
{
    public interface IMarkerDao : IDao
    {
        /// <summary>
        /// Takes and returns MarkerDetails, and infoToLoad defaults to MarkerLoadInfo.All.
        /// </summary>
        MarkerDetails PopulateMarkerDetails(MarkerDetails markerDetails, MarkerLoadInfo infoToLoad = MarkerLoadInfo.All);

        MarkerLocationInfo GetMarkerLocationInfo(NumId markerId);

        IList<RelatedAnnotation> GetRelatedAnnotations(NumId markerId);

        IList<MarkerSequence> GetMarkerSequences(NumId markerId);

        IList<MarkerDetailsRow> GetMarkerDetailsRow(IList<string> names, ICancellableTask status = null);

        /// <summary>
        /// Results are keyed by marker id, limited to the given map.
        /// </summary>
        IDictionary<NumId, MarkerCoordinatesInfo> GetMarkerCoordinates(NumId mapId, ICollection<NumId> markerIds);

        /// <summary>
        /// Maps each marker id to the ids of the maps that contain it.
        /// </summary>
        IDictionary<NumId, ICollection<NumId>> GetMapIdsWithMarkers(ICollection<NumId> markerIds);

        /// <summary>
        /// options is a flags value, so MappingQualifiers and MarkerQualifiers can be combined.
        /// </summary>
        TrackMarkerInfo GetTrackMarkerInfo(NumId trackId, TrackMarkerInfoOptions options);

        DenseBpMarkerTile LoadDenseBpMarkerTile(NumId trackId, Interval mapRange);

        NumId GetMarkerId(NumId mappingId);

        /// <summary>
        /// Takes a concrete List, not an IList.
        /// </summary>
        IList<NumId> GetMarkersOfType(List<NumId> markerIds, string markerType);

        /// <summary>
        /// Return a list of all the Marker ids that have a qualifier named qualName.
        /// </summary>
        /// <param name="markerIds">The marker ids to refine our search with.  If it's null,
        /// this function do nothing.</param>
        /// <param name="qualName">The qualifier name to search for.</param>
        /// <returns>A list of marker ids with qualifiers named qualName.</returns>
        IList<NumId> GetMarkersWithQualifiers([NotNull] List<NumId> markerIds, string qualName);
        IEnumerable<MapMapping> GetMainTracksForMapSet(NumId mapSetId);

        /// <summary>
        /// Get the marker qualifier names for a map set.
        /// </summary>
        /// <returns>A list of all the marker qualifier names in the MarkerQualOptions lookup table for a map set.</returns>
        IList<string> GetMarkerQualifierNamesForMapSet(NumId mapSetId);

         /// <summary>
        /// Get all the marker types from the MarkerTypeOptions lookup table.
        /// </summary>
        /// <returns>A list of all the marker types in the MarkerTypeOptions lookup table for a map set.</returns>
        IList<string> GetMapSetMarkerTypes(NumId mapSetId);

        string GetGiemsaStainFromMarkerId(NumId markerId);

        /// <summary>
        /// Results are keyed by name, mapId and sourceOrganismId are nullable, and infoToLoad
        /// defaults to All.
        /// </summary>
        IDictionary<string, MarkerDetails> FindMarkersByName(IList<string> names, bool searchAliases, NumId? mapId, NumId? sourceOrganismId, bool lookThroughAllmarkers, MarkerLoadInfo infoToLoad = MarkerLoadInfo.All);
   }
}
