/*
 * Implements the multi-map data access interfaces as a web client. Each method packs its arguments
 * into a request object, passes it to Send and returns one field of the typed response. Marker and
 * annotation methods mostly share request types and differ in the TrackType they set, though both
 * feature-count methods build the same request with no TrackType. Some methods swap a null result
 * for an empty collection, while others hand back the server's value as is, null included. Three
 * methods return null without any request, and clients get a ten-minute timeout when none is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using NorveRel;
using NorveRel.Config;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using NorveRel.Orth;
using NorveRel.Plate.Link;
using NorveRel.Synteny;
using ServiceStack;

namespace EvtaTo.MultiMap
{
	public class WebMultiMapDao : QualaraWebDao, IMultiMapDao, IMultiMapConnectorDao
	{
		/// <summary>
		/// A static fallback shared by all instances. It is used only when a client reaches
		/// configuration with no Timeout of its own.
		/// </summary>
		private static readonly TimeSpan LONG_TIMEOUT = TimeSpan.FromMinutes(10);
		
		/// <summary>
		/// The base configuration runs first. Only when it succeeds is the timeout filled in, and a
		/// false from the base is passed straight back.
		/// </summary>
		protected override bool ConfigureClient(ServiceClientBase client, IResourceConfig creds)
		{
			if (base.ConfigureClient(client, creds)) {
				// A Timeout that already has a value is kept. Only an unset one becomes
				// LONG_TIMEOUT.
				if (!client.Timeout.HasValue) {
					client.Timeout = LONG_TIMEOUT;
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// ToList enumerates trackIds once before sending, so a lazy sequence is materialized here.
		/// A null trackIds throws before any request is made. A null Lines becomes an empty
		/// fixed-size array.
		/// </summary>
		public IList<IVarietyLine> LoadLineInfo(IEnumerable<NumId> trackIds)
		{
			var request = new LoadLineInfo {
				TrackIds = trackIds.ToList()
			};
			var response = Send<LoadLineInfoResponse, LoadLineInfo>(request);
			return response.Lines != null ? response.Lines.CastList<IVarietyLine>() : new IVarietyLine[0];
		}
		
		/// <summary>
		/// Returns an empty dictionary when the response has no Results, so callers can enumerate
		/// it without a null check.
		/// </summary>
		public IDictionary<NumId, NumId> LoadMarkerIdsForMappings(ICollection<NumId> mappingIds)
		{
			var request = new LoadMarkerIdsForMappings {
				MappingIds = mappingIds.CastList<NumId>()
			};
			var response = Send<LoadMarkerIdsForMappingsResponse, LoadMarkerIdsForMappings>(request);
			return response.Results ?? new Dictionary<NumId, NumId>();
		}
		
		/// <summary>
		/// Follows the same pattern as LoadMarkerIdsForMappings: group ids go in, AnnotInfo values
		/// keyed by NumId come out, and a missing result becomes an empty dictionary.
		/// </summary>
		public IDictionary<NumId, AnnotInfo> LoadAnnotsForGroups(ICollection<NumId> groupIds)
		{
			var request = new LoadAnnotsForGroups {
				GroupIds = groupIds.CastList<NumId>()
			};
			var response = Send<LoadAnnotsForGroupsResponse, LoadAnnotsForGroups>(request);
			return response.Results ?? new Dictionary<NumId, AnnotInfo>();
		}
		
		/// <summary>
		/// The reverse of LoadAnnotsForGroups: annotation ids go in and AnnotGroupInfo values come
		/// out, with the same empty-dictionary fallback.
		/// </summary>
		public IDictionary<NumId, AnnotGroupInfo> LoadGroupsForAnnots(ICollection<NumId> annotIds)
		{
			var request = new LoadGroupsForAnnots {
				AnnotIds = annotIds.CastList<NumId>()
			};
			var response = Send<LoadGroupsForAnnotsResponse, LoadGroupsForAnnots>(request);
			return response.Results ?? new Dictionary<NumId, AnnotGroupInfo>();
		}
		
		/// <summary>
		/// referenceLineId is sent as TrackId together with the items and the range. Results is
		/// returned unchanged, so a null from the service reaches the caller.
		/// </summary>
		public ICollection<NumId> LoadFilteredAnnotFeatureIdsOnTrack(NumId referenceLineId,
			ICollection<IItemHighlight> featuresInMapRange, IntervalD mapRange)
		{
			var request = new LoadFilteredAnnotFeatureIds {
				TrackId = referenceLineId,
				FeatureItems = featuresInMapRange.CastList<IItemHighlight>(),
				MapRange = mapRange
			};
			var response = Send<LoadFilteredAnnotFeatureIdsResponse, LoadFilteredAnnotFeatureIds>(request);
			return response.Results;
		}
		
		/// <summary>
		/// The null-conditional access returns null both for a null response and for a missing
		/// Config, so callers must handle an absent config.
		/// </summary>
		public IMultiMapControllerConfig LoadMultiMapConfig()
		{
			var request = new LoadMultiMapConfig();
			var response = Send<LoadMultiMapConfigResponse, LoadMultiMapConfig>(request);
			return response?.Config;
		}

		/// <summary>
		/// Fixed at false for this class.
		/// </summary>
		public bool CanLoadRawConnectors { get { return false; } }

		/// <summary>
		/// multiMapConfig is not put into the request. Only the line pairs and the legacy flag are
		/// sent, and Results may come back null.
		/// </summary>
		public ICollection<KeyValuePair<VarietyLinePair, CompressedTrackRelationSet>> LoadCompressedLineConnectors(ICollection<VarietyLinePair> linePairs,
			IMultiMapControllerConfig multiMapConfig, bool allowLegacy)
		{
			var request = new LoadCompressedLineConnectors {
				Lines = linePairs,
				AllowLegacy = allowLegacy
			};
			var response = Send<LoadCompressedLineConnectorsResponse, LoadCompressedLineConnectors>(request);
			return response.Results;
	    }
		
		/// <summary>
		/// Returns null without contacting the service.
		/// </summary>
		public TrackIdLinkMatrix GetAllowedTrackLinks(NumId fromMapId, NumId toMapId)
		{
			// NOT SUPPORTED
			return null;
		}
		
		/// <summary>
		/// Returns null without contacting the service.
		/// </summary>
		public IList<SyntenyMapItem> GetSynteny(NumId genomeDnaId, NumId targetOrganismId)
		{
			// NOT SUPPORTED
			return null;
		}
		
		/// <summary>
		/// Single-item lookup. Result is returned directly and may be null.
		/// </summary>
		public AnnotGroupItem LoadAnnotGroup(NumId annotId)
		{
			var request = new LoadAnnotGroup {
				AnnotId = annotId
			};
			var response = Send<LoadAnnotGroupResponse, LoadAnnotGroup>(request);
			return response.Result;
		}

		/// <summary>
		/// All three id collections go out in one request. A missing Results becomes a new, empty
		/// MultiConnectedTrackNameInfo.
		/// </summary>
		public MultiConnectedTrackNameInfo LoadConnectedTrackMetadata(ICollection<NumId> mapSetIds,
			ICollection<NumId> mapIds, ICollection<NumId> trackIds)
		{
			var request = new LoadConnectedTrackMetadata {
				MapSetIds = mapSetIds,
				MapIds = mapIds,
				TrackIds = trackIds
			};
			var response = Send<LoadConnectedTrackMetadataResponse, LoadConnectedTrackMetadata>(request);
			return response.Results ?? new MultiConnectedTrackNameInfo();
		}

		/// <summary>
		/// A null trackInfo does not fail here. The request carries NumId.INVALID_ID instead and
		/// the service decides the answer. A missing Results becomes an empty
		/// MultiConnectedTrackInfo.
		/// </summary>
		public MultiConnectedTrackInfo GetConnectorCountByMapSet(TrackInfo trackInfo, bool enableMultiMap)
		{
			var request = new GetConnectorCountByMapSet {
				TrackId = trackInfo?.TrackId ?? NumId.INVALID_ID,
				EnableMultiMap = enableMultiMap
			};
			var response = Send<GetConnectorCountByMapSetResponse, GetConnectorCountByMapSet>(request);
			return response.Results ?? new MultiConnectedTrackInfo();
		}

		/// <summary>
		/// The service answers with raw bytes instead of a response object, and
		/// LegacyAnnotCoordsCodec.Decompress decodes them. A null byte array or a null decode
		/// result both give null, not an empty list.
		/// </summary>
		public IList<Point> GetLegacyLinkedAnnotCoords(NumId trackIdX, NumId trackIdY)
		{
			var request = new GetLegacyLinkedAnnotCoords {
				TrackIdX = trackIdX,
				TrackIdY = trackIdY
			};
			var response = Send<byte[], GetLegacyLinkedAnnotCoords>(request);
			if (response == null) {
				return null;
			}
			return LegacyAnnotCoordsCodec.Decompress(response)?.Points;
		}

		/// <summary>
		/// distanceUnit is not sent. mapRange is split into its Left and Right bounds, so leaving
		/// mapRange out sends both as null, and isMultiMap and allowLegacy default to true.
		/// </summary>
		public LoadLineFeaturesResult LoadMarkerLineFeatures(VarietyLineKey line, DistanceUnitTypes distanceUnit,
			IntervalD mapRange = null, bool allowLegacy = true, bool isMultiMap = true)
		{
			var request = new LoadLineFeatures {
				Line = line,
				MapRangeLeft = mapRange?.Left,
				MapRangeRight = mapRange?.Right,
				AllowLegacy = allowLegacy,
				IsMultiMap = isMultiMap
			};
			var response = Send<LoadLineFeaturesResponse, LoadLineFeatures>(request);
			return response.Result;
		}

		/// <summary>
		/// Batch form of LoadMarkerLineFeatures with the same range split plus LoadFeatureNames.
		/// allowLegacy defaults to false here, unlike the single-line call. distanceUnit again
		/// stays local.
		/// </summary>
		public ICollection<LoadLineFeaturesResult> LoadMarkerLineFeaturesBatch(ICollection<VarietyLineKey> lines,
			DistanceUnitTypes distanceUnit, IntervalD mapRange, bool allowLegacy = false, bool loadFeatureNames = true,
			bool isMultiMap = true)
		{
			var request = new LoadLineFeaturesBatch {
				Lines = lines,
				MapRangeLeft = mapRange?.Left,
				MapRangeRight = mapRange?.Right,
				AllowLegacy = allowLegacy,
				LoadFeatureNames = loadFeatureNames,
				IsMultiMap = isMultiMap
			};
			var response = Send<LoadLineFeaturesBatchResponse, LoadLineFeaturesBatch>(request);
			return response.Results;
		}

		/// <summary>
		/// MARKER_TRACK is the only thing that separates this from LoadAnnotLineFeaturesByGlobalId.
		/// A null Results becomes a new List rather than an array.
		/// </summary>
		public IList<ILineFeature> LoadMarkerLineFeaturesByGlobalId(ICollection<NumId> ids)
		{
			var request = new LoadLineFeaturesByGlobalId {
				Ids = ids,
				TrackType = TrackType.MARKER_TRACK
			};
			var response = Send<LoadLineFeaturesByGlobalIdResponse, LoadLineFeaturesByGlobalId>(request);
			return response.Results != null ? response.Results.CastList<ILineFeature>() : new List<ILineFeature>();
		}

		/// <summary>
		/// allowLegacy is sent as AllowNonMultiMap. A null Lines gives an empty array.
		/// </summary>
		public ICollection<IVarietyLine> LoadAvailableMarkerLines(NumId mapSetId, ICollection<string> trackNames,
			bool allowLegacy = false)
		{
			var request = new LoadAvailableLines {
				MapSetId = mapSetId,
				TrackNames = trackNames.CastList<string>(),
				TrackType = TrackType.MARKER_TRACK,
				AllowNonMultiMap = allowLegacy
			};
			var response = Send<LoadAvailableLinesResponse, LoadAvailableLines>(request);
			return response.Lines != null ? response.Lines.CastList<IVarietyLine>() : new IVarietyLine[0];
		}

		/// <summary>
		/// No TrackType is set, so this request is identical to the one LoadAnnotLineFeatureCount
		/// builds. Missing counts become an empty dictionary.
		/// </summary>
		public IDictionary<NumId, int> LoadMarkerLineFeatureCount(ICollection<VarietyLineKey> lines)
		{
			var request = new LoadLineFeatureCount {
				Lines = lines.CastList<VarietyLineKey>()
			};
			var response = Send<LoadLineFeatureCountResponse, LoadLineFeatureCount>(request);
			return response.FeatureCounts ?? new Dictionary<NumId, int>();
		}

		/// <summary>
		/// The reference track and the sub-track ids go out in one MARKER_TRACK request. A missing
		/// ConnectorCounts becomes an empty dictionary.
		/// </summary>
		public IDictionary<NumId, int> CountDistinctMarkerConnectors(NumId referenceTrackId, ICollection<NumId> subTrackIds)
		{
			var request = new CountConnectors {
				ReferenceTrackId = referenceTrackId,
				SubTrackIds = subTrackIds.CastList<NumId>(),
				TrackType = TrackType.MARKER_TRACK
			};
			var response = Send<CountConnectorsResponse, CountConnectors>(request);
			return response.ConnectorCounts ?? new Dictionary<NumId, int>();
		}

		/// <summary>
		/// Both name filters go through CastList before sending. A null Nodes gives an empty array.
		/// </summary>
		public IList<MapSetTreeNode> GetMarkerTreeHierarchy(ICollection<string> includedOrganismNames,
			ICollection<string> includedTrackNames)
		{
			var request = new GetMultiMapTreeHierarchy {
				IncludedOrganismNames = includedOrganismNames.CastList<string>(),
				IncludedTrackNames = includedTrackNames.CastList<string>(),
				TrackType = TrackType.MARKER_TRACK
			};
			var response = Send<GetMultiMapTreeHierarchyResponse, GetMultiMapTreeHierarchy>(request);
			return response.Nodes ?? new MapSetTreeNode[0];
		}

		/// <summary>
		/// mapSetIds is sent as given, without CastList. Results is returned as is and may be null.
		/// </summary>
		public ICollection<TrackConnectorCountInfo> CountAllMarkerTrackConnectors(NumId trackId, ICollection<NumId> mapSetIds,
			bool allowLegacy=false)
		{
			var request = new CountAllTrackConnectors {
				TrackId = trackId,
				TrackType = TrackType.MARKER_TRACK,
				MapSetIds = mapSetIds,
				AllowLegacy = allowLegacy
			};
			var response = Send<CountAllTrackConnectorsResponse, CountAllTrackConnectors>(request);
			return response.Results;
		}

		/// <summary>
		/// featuresInMapRange is not put into the request, so it has no effect. The reference
		/// distance unit is sent here, while LoadRelatedAnnotLines sends UNKNOWN_DU.
		/// </summary>
		public ICollection<RelatedLineResult> LoadRelatedMarkerLines(VarietyLineKey referenceLine,
			DistanceUnitTypes referenceDistanceUnit, ICollection<string> organismNames,
			ICollection<string> trackNames, IntervalD mapRange = null, ICollection<IItemHighlight> featuresInMapRange = null)
		{
			var request = new LoadRelatedLines {
				ReferenceLine = referenceLine,
				ReferenceDistanceUnit = referenceDistanceUnit,
				OrganismNames = organismNames,
				TrackNames = trackNames,
				MapRange = mapRange
			};
			var response = Send<LoadRelatedLinesResponse, LoadRelatedLines>(request);
			return response.Results;
		}

		/// <summary>
		/// Builds the same LoadLineFeatures request as LoadMarkerLineFeatures, with nothing naming
		/// the track type. Only the Features of the result are returned, and a null Result gives
		/// null.
		/// </summary>
		public IList<ILineFeature> LoadAnnotLineFeatures(VarietyLineKey line, IntervalD mapRange = null, bool allowLegacy = true,
			bool isMultiMap = true)
		{
			var request = new LoadLineFeatures {
				Line = line,
				MapRangeLeft = mapRange?.Left,
				MapRangeRight = mapRange?.Right,
				AllowLegacy = allowLegacy,
				IsMultiMap = isMultiMap
			};
			var response = Send<LoadLineFeaturesResponse, LoadLineFeatures>(request);
			return response.Result?.Features;
		}

		/// <summary>
		/// The request matches LoadMarkerLineFeaturesBatch exactly. This overload just has no
		/// distanceUnit parameter.
		/// </summary>
		public ICollection<LoadLineFeaturesResult> LoadAnnotLineFeaturesBatch(ICollection<VarietyLineKey> lines, IntervalD mapRange,
			bool allowLegacy = false, bool loadFeatureNames = true, bool isMultiMap = true)
		{
			var request = new LoadLineFeaturesBatch {
				Lines = lines,
				MapRangeLeft = mapRange?.Left,
				MapRangeRight = mapRange?.Right,
				AllowLegacy = allowLegacy,
				LoadFeatureNames = loadFeatureNames,
				IsMultiMap = isMultiMap
			};
			var response = Send<LoadLineFeaturesBatchResponse, LoadLineFeaturesBatch>(request);
			return response.Results;
		}

		/// <summary>
		/// Annotation counterpart of LoadMarkerLineFeaturesByGlobalId, differing only in
		/// ANNOT_TRACK.
		/// </summary>
		public IList<ILineFeature> LoadAnnotLineFeaturesByGlobalId(ICollection<NumId> ids)
		{
			var request = new LoadLineFeaturesByGlobalId {
				Ids = ids,
				TrackType = TrackType.ANNOT_TRACK
			};
			var response = Send<LoadLineFeaturesByGlobalIdResponse, LoadLineFeaturesByGlobalId>(request);
			return response.Results != null ? response.Results.CastList<ILineFeature>() : new List<ILineFeature>();
		}

		/// <summary>
		/// Annotation counterpart of LoadAvailableMarkerLines. allowLegacy is again sent as
		/// AllowNonMultiMap.
		/// </summary>
		public ICollection<IVarietyLine> LoadAvailableAnnotLines(NumId mapSetId, ICollection<string> trackNames,
			bool allowLegacy = false)
		{
			var request = new LoadAvailableLines {
				MapSetId = mapSetId,
				TrackNames = trackNames.CastList<string>(),
				TrackType = TrackType.ANNOT_TRACK,
				AllowNonMultiMap = allowLegacy
			};
			var response = Send<LoadAvailableLinesResponse, LoadAvailableLines>(request);
			return response.Lines != null ? response.Lines.CastList<IVarietyLine>() : new IVarietyLine[0];
		}

		public IDictionary<NumId, int> LoadAnnotLineFeatureCount(ICollection<VarietyLineKey> lines)
		{
			var request = new LoadLineFeatureCount {
				Lines = lines.CastList<VarietyLineKey>()
			};
			var response = Send<LoadLineFeatureCountResponse, LoadLineFeatureCount>(request);
			return response.FeatureCounts ?? new Dictionary<NumId, int>();
		}

		/// <summary>
		/// Same as CountDistinctMarkerConnectors but with ANNOT_TRACK.
		/// </summary>
		public IDictionary<NumId, int> CountDistinctAnnotConnectors(NumId referenceTrackId, ICollection<NumId> subTrackIds)
		{
			var request = new CountConnectors {
				ReferenceTrackId = referenceTrackId,
				SubTrackIds = subTrackIds.CastList<NumId>(),
				TrackType = TrackType.ANNOT_TRACK
			};
			var response = Send<CountConnectorsResponse, CountConnectors>(request);
			return response.ConnectorCounts ?? new Dictionary<NumId, int>();
		}

		public IList<MapSetTreeNode> GetAnnotTreeHierarchy(ICollection<string> includedOrganismNames,
			ICollection<string> includedTrackNames)
		{
			var request = new GetMultiMapTreeHierarchy {
				IncludedOrganismNames = includedOrganismNames.CastList<string>(),
				IncludedTrackNames = includedTrackNames.CastList<string>(),
				TrackType = TrackType.ANNOT_TRACK
			};
			var response = Send<GetMultiMapTreeHierarchyResponse, GetMultiMapTreeHierarchy>(request);
			return response.Nodes ?? new MapSetTreeNode[0];
		}

		/// <summary>
		/// Same as CountAllMarkerTrackConnectors but with ANNOT_TRACK. Results may be null.
		/// </summary>
		public ICollection<TrackConnectorCountInfo> CountAllAnnotTrackConnectors(NumId trackId, ICollection<NumId> mapSetIds,
			bool allowLegacy=false)
		{
			var request = new CountAllTrackConnectors {
				TrackId = trackId,
				TrackType = TrackType.ANNOT_TRACK,
				MapSetIds = mapSetIds,
				AllowLegacy = allowLegacy
			};
			var response = Send<CountAllTrackConnectorsResponse, CountAllTrackConnectors>(request);
			return response.Results;
		}

		/// <summary>
		/// Returns null without contacting the service.
		/// </summary>
		public ITrackRelationSet LoadAnnotLineConnectors(NumId fromLineId, VarietyLineKey toLine)
		{
			// NOT SUPPORTED
			return null;
		}

		/// <summary>
		/// Sends DistanceUnitTypes.UNKNOWN_DU because this variant takes no unit.
		/// featuresInMapRange is again not sent.
		/// </summary>
		public ICollection<RelatedLineResult> LoadRelatedAnnotLines(VarietyLineKey referenceLine,
			ICollection<string> organismNames, ICollection<string> trackNames,
			IntervalD mapRange = null, ICollection<IItemHighlight> featuresInMapRange = null)
		{
			var request = new LoadRelatedLines {
				ReferenceLine = referenceLine,
				ReferenceDistanceUnit = DistanceUnitTypes.UNKNOWN_DU,
				OrganismNames = organismNames,
				TrackNames = trackNames,
				MapRange = mapRange
			};
			var response = Send<LoadRelatedLinesResponse, LoadRelatedLines>(request);
			return response.Results;
		}

		/// <summary>
		/// Sends the whole argument object. A null response or missing Results both give null.
		/// </summary>
		public ICollection<MultiMapRelationResult> LoadMapSetRelatedLines(MultiMapLoadRelationArguments args)
		{
			var request = new LoadMapSetRelatedLines { Arguments = args };
			var response = Send<LoadMapSetRelatedLinesResponse, LoadMapSetRelatedLines>(request);
			return response?.Results;
		}

		/// <summary>
		/// Overload keyed by one annotation id. It uses its own request type but the same response
		/// type as the other overload.
		/// </summary>
		public ICollection<MultiMapRelationResult> LoadMapSetRelatedLines(NumId annotId)
		{
			var request = new LoadMapSetRelatedLinesAnnot { AnnotId = annotId };
			var response = Send<LoadMapSetRelatedLinesResponse, LoadMapSetRelatedLinesAnnot>(request);
			return response?.Results;
		}
	}
}
