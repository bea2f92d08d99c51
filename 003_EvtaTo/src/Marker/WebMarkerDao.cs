/*
 * A marker DAO that runs every query remotely. Each method copies its arguments into a request
 * object, sends it with the inherited Send, and unwraps the response. Most methods replace a null
 * result with an empty object or collection, so callers can iterate without null checks.
 * LoadDenseBpMarkerTile, GetMarkerId and GetGiemsaStainFromMarkerId return the response value as
 * is. No state is kept between calls beyond the base class.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel;
using NorveRel.CommonModels;
using NorveRel.Marker;
using NorveRel.Qtl;

namespace EvtaTo.Marker {
	public class WebMarkerDao: QualaraWebDao, NorveRel.Marker.IMarkerDao {
		/// <summary>
		/// When the server sends no result, this returns a new, empty MarkerDetails, not the
		/// markerDetails passed in.
		/// </summary>
		public MarkerDetails PopulateMarkerDetails(MarkerDetails markerDetails, MarkerLoadInfo infoToLoad = MarkerLoadInfo.All) {
			PopulateMarkerDetails req = new PopulateMarkerDetails();
			req.MarkerDetails = markerDetails;
			req.InfoToLoad = infoToLoad;
			var resp = Send<PopulateMarkerDetailsResponse, PopulateMarkerDetails>(req);
			return resp.Results ?? new MarkerDetails();
		}

		/// <summary>
		/// A null result becomes a default-constructed MarkerLocationInfo.
		/// </summary>
		public MarkerLocationInfo GetMarkerLocationInfo(NumId markerId) {
			FetchMarkerLocationInfo req = new FetchMarkerLocationInfo();
			req.MarkerId = markerId;
			var resp = Send<FetchMarkerLocationInfoResponse, FetchMarkerLocationInfo>(req);
			return resp.Results ?? new MarkerLocationInfo();
		}

		public IList<RelatedAnnotation> GetRelatedAnnotations(NumId markerId) {
			FetchRelatedAnnotations req = new FetchRelatedAnnotations();
			req.MarkerId = markerId;
			var resp = Send<FetchRelatedAnnotationsResponse, FetchRelatedAnnotations>(req);
			return resp.Results ?? new List<RelatedAnnotation>();
		}

		public IList<MarkerSequence> GetMarkerSequences(NumId markerId) {
			FetchMarkerSequences req = new FetchMarkerSequences();
			req.MarkerId = markerId;
			var resp = Send<FetchMarkerSequencesResponse, FetchMarkerSequences>(req);
			return resp.Results ?? new List<MarkerSequence>();
		}

		/// <summary>
		/// Only names is put into the request, and an empty list comes back when the server returns
		/// none.
		/// </summary>
		public IList<MarkerDetailsRow> GetMarkerDetailsRow(IList<string> names,
		                                                   ICancellableTask status = null) {
			FetchMarkerDetailsRow req = new FetchMarkerDetailsRow();
			req.Names   = names;
			var resp = Send<FetchMarkerDetailsRowResponse, FetchMarkerDetailsRow>(req);
			return resp.Results ?? new List<MarkerDetailsRow>();
		}

		/// <summary>
		/// The result is keyed by marker id. An empty dictionary comes back when the server returns
		/// none.
		/// </summary>
		public IDictionary<NumId, MarkerCoordinatesInfo> GetMarkerCoordinates(NumId mapId, ICollection<NumId> markerIds) {
			FetchMarkerCoordinates req = new FetchMarkerCoordinates();
			req.MapId = mapId;
			req.MarkerIds = markerIds;
			var resp = Send<FetchMarkerCoordinatesResponse, FetchMarkerCoordinates>(req);
			return resp.Results ?? new Dictionary<NumId, MarkerCoordinatesInfo>();
		}

		/// <summary>
		/// Sends the ids as given and returns an empty dictionary when the server's result is null.
		/// </summary>
		public IDictionary<NumId, ICollection<NumId>> GetMapIdsWithMarkers(ICollection<NumId> markerIds) {
			FetchMapIdsWithMarkers req = new FetchMapIdsWithMarkers();
			req.MarkerIds = markerIds;
			var resp = Send<FetchMapIdsWithMarkersResponse, FetchMapIdsWithMarkers>(req);
			return resp.Results ?? new Dictionary<NumId, ICollection<NumId>>();
		}

		/// <summary>
		/// The fallback TrackMarkerInfo goes through Init(), unlike the plain new objects used as
		/// fallbacks elsewhere.
		/// </summary>
		public TrackMarkerInfo GetTrackMarkerInfo(NumId trackId, TrackMarkerInfoOptions options) {
			GetTrackMarkerInfo req = new GetTrackMarkerInfo();
			req.TrackId = trackId;
			req.Options = options;
			var resp = Send<GetTrackMarkerInfoResponse, GetTrackMarkerInfo>(req);
			return resp.Results ?? new TrackMarkerInfo().Init();
		}

		/// <summary>
		/// Only mapRange.Left is sent, as StartPos. The tile comes back with no null fallback, so
		/// callers must handle null.
		/// </summary>
		public DenseBpMarkerTile LoadDenseBpMarkerTile(NumId trackId, Interval mapRange) {
			LoadDenseBpMarkerTile req = new LoadDenseBpMarkerTile();
			req.TrackId = trackId;
			req.StartPos = mapRange.Left;
			var resp = Send<LoadDenseBpMarkerTileResponse, LoadDenseBpMarkerTile>(req);
			return resp.Result;
		}

		/// <summary>
		/// Returns the response's MarkerId as is, with no fallback value.
		/// </summary>
		public NumId GetMarkerId(NumId mappingId) {
			GetMarkerIdForMapping req = new GetMarkerIdForMapping();
			req.MappingId = mappingId;
			var resp = Send<GetMarkerIdForMappingResponse, GetMarkerIdForMapping>(req);
			return resp.MarkerId;
		}

		/// <summary>
		/// Sends the ids with the type name and returns an empty list when the server returns none.
		/// </summary>
		public IList<NumId> GetMarkersOfType(List<NumId> markerIds, string markerType) {
			GetMarkersOfType req = new GetMarkersOfType();
			req.MarkerIds = markerIds;
			req.MarkerType = markerType;
			var resp = Send<GetMarkersOfTypeResponse, GetMarkersOfType>(req);
			return resp.Results ?? new List<NumId>();
		}

		public IList<NumId> GetMarkersWithQualifiers(List<NumId> markerIds, string qualName) {
			GetMarkersWithQualifiers req = new GetMarkersWithQualifiers();
			req.MarkerIds = markerIds;
			req.QualName = qualName;
			var resp = Send<GetMarkersWithQualifiersResponse, GetMarkersWithQualifiers>(req);
			return resp.Results ?? new List<NumId>();
		}

		/// <summary>
		/// Falls back to Enumerable.Empty rather than a list, which fits the IEnumerable return
		/// type.
		/// </summary>
		public IEnumerable<MapMapping> GetMainTracksForMapSet(NumId mapSetId) {
			GetMainTracksForMapSet req = new GetMainTracksForMapSet();
			req.MapSetId = mapSetId;
			var resp = Send<GetMainTracksForMapSetResponse, GetMainTracksForMapSet>(req);
			return resp.Results ?? Enumerable.Empty<MapMapping>();
		}

		public IList<string> GetMarkerQualifierNamesForMapSet(NumId mapSetId) {
			GetMarkerQualifierNamesForMapSet req = new GetMarkerQualifierNamesForMapSet();
			req.MapSetId = mapSetId;
			var resp = Send<GetMarkerQualifierNamesForMapSetResponse, GetMarkerQualifierNamesForMapSet>(req);
			return resp.Results ?? new List<string>();
		}

		public IList<string> GetMapSetMarkerTypes(NumId mapSetId) {
			GetMapSetMarkerTypes req = new GetMapSetMarkerTypes();
			req.MapSetId = mapSetId;
			var resp = Send<GetMapSetMarkerTypesResponse, GetMapSetMarkerTypes>(req);
			return resp.Results ?? new List<string>();
		}

		/// <summary>
		/// No fallback here, so a missing stain comes back as null.
		/// </summary>
		public string GetGiemsaStainFromMarkerId(NumId markerId) {
			GetGiemsaStainFromMarkerId req = new GetGiemsaStainFromMarkerId();
			req.MarkerId = markerId;
			var resp = Send<GetGiemsaStainFromMarkerIdResponse, GetGiemsaStainFromMarkerId>(req);
			return resp.Results;
		}

		/// <summary>
		/// Reads MarkerDetails rather than Results from the response, returning an empty dictionary
		/// when it is null. The nullable mapId and sourceOrganismId are passed through unchanged.
		/// </summary>
		public IDictionary<string, MarkerDetails> FindMarkersByName(IList<string> names, bool searchAliases, 
		                                                     NumId? mapId, NumId? sourceOrganismId, bool lookThroughAllmarkers,
		                                                     MarkerLoadInfo infoToLoad = MarkerLoadInfo.All) {
			FindMarkersByNames req = new FindMarkersByNames();
			req.Names = names;
			req.SearchAliases = searchAliases;
			req.MapId = mapId;
			req.SourceOrganismId = sourceOrganismId;
			req.LookThroughAllmarkers = lookThroughAllmarkers;
			req.InfoToLoad = infoToLoad;
			var resp = Send<FindMarkersByNamesResponse, FindMarkersByNames>(req);
			return resp.MarkerDetails ?? new Dictionary<string, MarkerDetails>();
		}
	}
}
