/*
 * Declares the ServiceStack request and response contracts for marker lookups. It also registers
 * protobuf-net field numbers for the marker model types and implements a web-backed DAO that
 * fetches compressed marker track data. Each request class is paired with a response class that
 * carries a ResponseStatus and a result payload. Route templates bind URL path segments to
 * same-named request properties. The DAO fills a FetchMarkerCompressedDataForTrack request either
 * by track id or by track name and sends it through Send from its base class. Where the response's
 * Results is null, the DAO returns an empty list instead. MarkerProto must be applied to the
 * runtime model so both sides agree on the field tags of the nested model types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using NorveRel;
using ProtoBuf;
using ProtoBuf.Meta;
using ServiceStack;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Marker;
using EvtaTo.Rest;
using EvtaTo.Util;
using ServiceStack.Web;

namespace EvtaTo.Marker
{
    #region REQUEST AND RESPONSE CLASSES  ------------------- 

    /// <summary>
    /// Only TrackId comes from the path segment; Options is not in the route, so ServiceStack takes
    /// it from the query string or body.
    /// </summary>
    [Api("Fetches 4 different maps/lists for GeneticTrack creation dialog. Loads qualifiers(marker and location) on demand.")]
    [Route("/marker/trackinfo/{TrackId}")]
    [DataContract]
    public class GetTrackMarkerInfo
    {
        /// <summary>
        /// protobuf-net treats DataMember Order as the field number, so renumbering a property
        /// changes its wire tag and breaks compatibility with peers using the old order.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId TrackId { get; set; }
        [DataMember(Order = 2)]
        public TrackMarkerInfoOptions Options { get; set; }
    }

    [DataContract]
    public class GetTrackMarkerInfoResponse : IApiResponse
    {
        /// <summary>
        /// Every response puts ResponseStatus at field 1 and the payload at field 2, so error
        /// details and results are read from fixed tags.
        /// </summary>
        [DataMember(Order=1)] public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order=2)] public TrackMarkerInfo Results { get; set; }
    }
    #endregion

    /// <summary>
    /// Both the id list and the type name are path placeholders, so one URL segment must carry the
    /// whole MarkerIds list.
    /// </summary>
    [Api("Loads a list of marker Ids filtered by their marker_type.")]
    [Route("/markers/type/{MarkerIds}/{MarkerType}")]
    [DataContract]
    public class GetMarkersOfType 
    {
        [DataMember(Order = 1)]
        public List<NumId> MarkerIds { get; set; }
        [DataMember(Order = 2)]
        public string MarkerType { get; set; }
    }
    [DataContract]
    public class GetMarkersOfTypeResponse : IApiResponse
    {
        [DataMember(Order=1)] public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Declared as IList, so callers should not assume a concrete list type after
        /// deserialization.
        /// </summary>
        [DataMember(Order=2)] public IList<NumId> Results { get; set; }
    }


    /// <summary>
    /// Same shape as GetMarkersOfType, but the second path segment names a qualifier instead of a
    /// marker type.
    /// </summary>
    [Api("Loads a list of marker Ids filtered by their qualifiers.")]
    [Route("/marker/quals/{MarkerIds}/{QualName}")]
    [DataContract]
    public class GetMarkersWithQualifiers
    {
        [DataMember(Order = 1)]
        public List<NumId> MarkerIds { get; set; }
        [DataMember(Order = 2)]
        public string QualName { get; set; }
    }
    [DataContract]
    public class GetMarkersWithQualifiersResponse : IApiResponse
    {
        [DataMember(Order=1)] public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order=2)] public IList<NumId> Results { get; set; }
    }


    [Api("Loads a list of main tracks for the given map set.")]
    [Route("/marker/maintracks/{MapSetId}")]
    [DataContract]
    public class GetMainTracksForMapSet
    {
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }
    }
    [DataContract]
    public class GetMainTracksForMapSetResponse : IApiResponse
    {
        [DataMember(Order=1)] public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// IEnumerable payload; MarkerProto registers MapMapping with fields Map and Markers, which
        /// fixes how each element is encoded.
        /// </summary>
        [DataMember(Order=2)] public IEnumerable<MapMapping> Results { get; set; }
    }


    [Api("Loads a list of marker qualifier names for the given map set.")]
    [Route("/marker/qualnames/{MapSetId}")]
    [DataContract]
    public class GetMarkerQualifierNamesForMapSet
    {
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }
    }
    [DataContract]
    public class GetMarkerQualifierNamesForMapSetResponse : IApiResponse
    {
        [DataMember(Order=1)] public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order=2)] public IList<string> Results { get; set; }
    }


    [Api("Loads a list of marker type names for the given map set.")]
    [Route("/marker/types/{MapSetId}")]
    [DataContract]
    public class GetMapSetMarkerTypes
    {
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }
    }
    [DataContract]
    public class GetMapSetMarkerTypesResponse : IApiResponse
    {
        [DataMember(Order=1)] public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order=2)] public IList<string> Results { get; set; }
    }

    
    /// <summary>
    /// Takes one marker id and returns a single string rather than a list.
    /// </summary>
    [Api("Loads Giemsa stain marker name for the given marker Id.")]
    [Route("/marker/giemsa/{MarkerId}")]
    [DataContract]
    public class GetGiemsaStainFromMarkerId
    {
        [DataMember(Order = 1)]
        public NumId MarkerId { get; set; }
    }

    [DataContract]
    public class GetGiemsaStainFromMarkerIdResponse : IApiResponse
    {
        [DataMember(Order=1)] public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order=2)] public string Results { get; set; }
    }


    /// <summary>
    /// Only Names is bound from the route; the remaining filters travel in the query string or
    /// body.
    /// </summary>
    [Api("Search for markers by exact names, within map, organism or all markers.")]
    [Route("/marker/find/{Names}")]
    [DataContract]
    public class FindMarkersByNames
    {
        [DataMember(Order = 1)]
        public IList<string> Names { get; set; }
        [DataMember(Order = 2)]
        public bool SearchAliases { get; set; }
        /// <summary>
        /// Nullable ids with IsRequired false let a missing map or organism filter stay distinct
        /// from a real id value.
        /// </summary>
        [DataMember(Order = 3, IsRequired = false)]
        public NumId? MapId { get; set; }
        [DataMember(Order = 4, IsRequired = false)]
        public NumId? SourceOrganismId { get; set; }
        /// <summary>
        /// A plain bool, so an omitted value deserializes as false.
        /// </summary>
        [DataMember(Order = 5, IsRequired = false)]
        public bool LookThroughAllmarkers { get; set; }
        /// <summary>
        /// MarkerLoadInfo has no registration in MarkerProto, so AutoAddMissingTypes decides how it
        /// is handled.
        /// </summary>
        [DataMember(Order = 6, IsRequired = false)]
        public MarkerLoadInfo InfoToLoad { get; set; }
    }

    [DataContract]
    public class FindMarkersByNamesResponse : IApiResponse
    {
        [DataMember(Order=1)] public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// Results are keyed by string, each mapped to a MarkerDetails whose field numbers are set
        /// in MarkerProto.
        /// </summary>
        [DataMember(Order = 2)] public IDictionary<string, MarkerDetails> MarkerDetails { get; set; }
    }

    /// <summary>
    /// Carries no properties; the fixed route alone identifies the capability check.
    /// </summary>
    [Api("Is server available to load compressed markers from it")]
    [Route("/markertrack/canload")]
    [DataContract]
    public class CanLoadCompressedMarkers
    {
    }

    [DataContract]
    public class CanLoadCompressedMarkersResponse : IApiResponse
    {
        [DataMember(Order = 1)] public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order = 2)] public bool Result { get; set; }
    }

    /// <summary>
    /// The route has no placeholders, so every property, including the exclusion list, is sent in
    /// the body or query string.
    /// </summary>
    [Api("Fetches all compressed data that might be related to specific track.")]
    [Route("/markertrack/data")]
    [DataContract]
    public class FetchMarkerCompressedDataForTrack
    {
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }
        /// <summary>
        /// Nullable so a name-based request can leave the id unset; the DAO fills either this or
        /// TrackName, never both.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false)]
        public NumId? TrackId { get; set; }
        [DataMember(Order = 3, IsRequired = false)]
        public string TrackName { get; set; }
        /// <summary>
        /// Passed through from the DAO caller unchanged, with no filtering or copying here.
        /// </summary>
        [DataMember(Order = 4, IsRequired = false)]
        public IList<NumId> ExcludePackIds { get; set; }
    }

    [DataContract]
    public class FetchMarkerCompressedDataForTrackResponse : IApiResponse
    {
        [DataMember(Order = 1)] public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order = 2)] public IList<NorveRel.CompressedDataBlock.CompressedDataBlocksPack> Results { get; set; }
    }

    /// <summary>
    /// The two routes let MappingId come either from the path or from the query string or body.
    /// </summary>
    [Api("Looks up a marker ID by mapping ID.")]
    [Route("/marker/by_mapping")]
    [Route("/marker/by_mapping/{MappingId}")]
    [DataContract]
    public class GetMarkerIdForMapping
    {
        [DataMember(Order = 1)]
        public NumId MappingId { get; set; }
    }
    [DataContract]
    public class GetMarkerIdForMappingResponse : IApiResponse
    {
        [DataMember(Order = 1)] public ResponseStatus ResponseStatus { get; set; }
        [DataMember(Order = 2)] public NumId MarkerId { get; set; }
    }

    
    /// <summary>
    /// As with GetMarkerIdForMapping, TrackId and StartPos can be supplied either as path segments
    /// or as other parameters.
    /// </summary>
    [Api("Loads a dense marker tile for the given track and start position.")]
    [Route("/marker/tile")]
    [Route("/marker/tile/{TrackId}/{StartPos}")]
    [DataContract]
    public class LoadDenseBpMarkerTile
    {
        [DataMember(Order = 1)]
        public NumId TrackId { get; set; }
        [DataMember(Order = 2)]
        public int StartPos { get; set; }
    }

    [DataContract]
    public class LoadDenseBpMarkerTileResponse : IApiResponse
    {
        [DataMember(Order = 1)] public ResponseStatus ResponseStatus { get; set; }
        /// <summary>
        /// DenseBpMarkerTile is registered in MarkerProto with StartPos required and the compressed
        /// block optional.
        /// </summary>
        [DataMember(Order = 2)] public DenseBpMarkerTile Result { get; set; }
    }

    /// <summary>
    /// Registers explicit protobuf field numbers for the marker model classes on the runtime model
    /// passed in. The numbers are wire tags: changing, reusing or reordering them breaks decoding
    /// of data written with the previous layout.
    /// </summary>
    public class MarkerProto : ProtoConfigurator
    {
        public override void Configure(RuntimeTypeModel model)
        {
            // AutoAddMissingTypes lets the model serialize referenced types that are not added
            // below. AllowParseableTypes lets protobuf-net encode types exposing Parse and
            // ToString as strings.
            model.AutoAddMissingTypes = true;
            model.AllowParseableTypes = true;

            // Add with applyDefaultBehaviour true lets the type's own attributes contribute before
            // the explicit AddField calls map member names to tags.
            MetaType metaType = model.Add(typeof (MarkerDetails), true);
            // IsRequired true makes protobuf-net write MarkerId even when it holds its default
            // value; the optional fields are skipped at their defaults.
            metaType.AddField(1, "MarkerId").IsRequired = true;
            metaType.AddField(2, "RunId").IsRequired = false;
            metaType.AddField(3, "MarkerType").IsRequired = false;
            metaType.AddField(4, "Location").IsRequired = false;
            metaType.AddField(5, "SourceOrganism").IsRequired = false;
            metaType.AddField(6, "Names").IsRequired = false;
            metaType.AddField(7, "Source").IsRequired = false;
            metaType.AddField(8, "Description").IsRequired = false;
            metaType.AddField(9, "PrimaryName").IsRequired = false;
            metaType.AddField(10, "AssayType").IsRequired = false;
            metaType.AddField(11, "MapOrganism").IsRequired = false;
            metaType.AddField(12, "MapSetName").IsRequired = false;
            metaType.AddField(13, "MapName").IsRequired = false;
            metaType.AddField(14, "Score").IsRequired = false;
            metaType.AddField(15, "MapId").IsRequired = false;
            metaType.AddField(16, "SourceOrganismId").IsRequired = false;
            // The member is named MarkerQualifierModel, while the MarkerQualifier type registered
            // next supplies the field layout for qualifier objects.
            metaType.AddField(17, "MarkerQualifierModel").IsRequired = false;
            metaType.AddField(18, "MappingId").IsRequired = false;
            metaType.AddField(19, "StartPos").IsRequired = false;
            metaType.AddField(20, "EndPos").IsRequired = false;

            // Qualifier tags start again at 1 because field numbers only need to be unique within
            // each message type.
            MetaType markerQualifierMetaType = model.Add(typeof (MarkerQualifier), true);
            markerQualifierMetaType.AddField(1, "DisplayText").IsRequired = false;
            markerQualifierMetaType.AddField(2, "Value").IsRequired = false;
            markerQualifierMetaType.AddField(3, "Name").IsRequired = false;

            // Groups marker locations with mapping qualifiers; both element types are registered
            // separately in this method.
            MetaType markerLocationInfoMetaType = model.Add(typeof (MarkerLocationInfo), true);
            markerLocationInfoMetaType.AddField(1, "MarkerLocations").IsRequired = false;
            markerLocationInfoMetaType.AddField(2, "MappingQualifiers").IsRequired = false;

            // MarkerLocation has the longest mapping, tags 1 through 32, and all of them are
            // optional, so a partially filled location encodes only its non-default members.
            MetaType markerLocationMetaType = model.Add(typeof (MarkerLocation), true);
            markerLocationMetaType.AddField(1, "MapSetName").IsRequired = false;
            markerLocationMetaType.AddField(2, "MapName").IsRequired = false;
            markerLocationMetaType.AddField(3, "Position").IsRequired = false;
            markerLocationMetaType.AddField(4, "Score").IsRequired = false;
            markerLocationMetaType.AddField(5, "MapId").IsRequired = false;
            markerLocationMetaType.AddField(6, "MapSetId").IsRequired = false;
            markerLocationMetaType.AddField(7, "DistanceUnit").IsRequired = false;
            markerLocationMetaType.AddField(8, "StartPos").IsRequired = false;
            markerLocationMetaType.AddField(9, "EndPos").IsRequired = false;
            markerLocationMetaType.AddField(10, "MapLength").IsRequired = false;
            markerLocationMetaType.AddField(11, "MappingId").IsRequired = false;
            markerLocationMetaType.AddField(12, "Organism").IsRequired = false;
            // Date members rely on protobuf-net's built-in date handling, since no surrogate is
            // registered here.
            markerLocationMetaType.AddField(13, "DateModified").IsRequired = false;
            markerLocationMetaType.AddField(14, "DateCreated").IsRequired = false;
            markerLocationMetaType.AddField(15, "LodCode").IsRequired = false;
            markerLocationMetaType.AddField(16, "LodScore").IsRequired = false;
            markerLocationMetaType.AddField(17, "Description").IsRequired = false;
            markerLocationMetaType.AddField(18, "AlignmentLength").IsRequired = false;
            markerLocationMetaType.AddField(19, "PctCoverage").IsRequired = false;
            markerLocationMetaType.AddField(20, "PctIdentity").IsRequired = false;
            markerLocationMetaType.AddField(21, "IsBest").IsRequired = false;
            markerLocationMetaType.AddField(22, "Log10Pvalue").IsRequired = false;
            markerLocationMetaType.AddField(23, "PValue").IsRequired = false;
            markerLocationMetaType.AddField(24, "Analysis").IsRequired = false;
            markerLocationMetaType.AddField(25, "MappingType").IsRequired = false;
            markerLocationMetaType.AddField(26, "AccessionNo").IsRequired = false;
            markerLocationMetaType.AddField(27, "TrackName").IsRequired = false;
            markerLocationMetaType.AddField(28, "TrackType").IsRequired = false;
            markerLocationMetaType.AddField(29, "TrackId").IsRequired = false;
            markerLocationMetaType.AddField(30, "OrganismId").IsRequired = false;
            markerLocationMetaType.AddField(31, "GenomeVersion").IsRequired = false;
            markerLocationMetaType.AddField(32, "MinCoord").IsRequired = false;

            // Related annotation records get tags 1 through 10, all optional.
            MetaType relatedAnnotationMetaType = model.Add(typeof (RelatedAnnotation), true);
            relatedAnnotationMetaType.AddField(1, "Organism").IsRequired = false;
            relatedAnnotationMetaType.AddField(2, "ChromosomeName").IsRequired = false;
            relatedAnnotationMetaType.AddField(3, "AnnotId").IsRequired = false;
            relatedAnnotationMetaType.AddField(4, "MapSetId").IsRequired = false;
            relatedAnnotationMetaType.AddField(5, "MapId").IsRequired = false;
            relatedAnnotationMetaType.AddField(6, "StartPos").IsRequired = false;
            relatedAnnotationMetaType.AddField(7, "EndPos").IsRequired = false;
            relatedAnnotationMetaType.AddField(8, "PValue").IsRequired = false;
            relatedAnnotationMetaType.AddField(9, "MapLength").IsRequired = false;
            relatedAnnotationMetaType.AddField(10, "Method").IsRequired = false;

            // Sequence entries keep Type, the Sequence text and DisplayText as separate fields.
            MetaType markerSequenceMetaType = model.Add(typeof(MarkerSequence), true);
            markerSequenceMetaType.AddField(1, "Type").IsRequired = false;
            markerSequenceMetaType.AddField(2, "Sequence").IsRequired = false;
            markerSequenceMetaType.AddField(3, "DisplayText").IsRequired = false;
            
            // MarkerId is the only required member of a details row, mirroring the rule on
            // MarkerDetails.
            MetaType markerDetailsRowMetaType = model.Add(typeof (MarkerDetailsRow), true);
            markerDetailsRowMetaType.AddField(1, "Name").IsRequired = false;
            markerDetailsRowMetaType.AddField(2, "MarkerId").IsRequired = true;
            markerDetailsRowMetaType.AddField(3, "OrganismName").IsRequired = false;
            markerDetailsRowMetaType.AddField(4, "MarkerType").IsRequired = false;
            markerDetailsRowMetaType.AddField(5, "Names").IsRequired = false;

            MetaType markerCoordinatesInfoMetaType = model.Add(typeof (MarkerCoordinatesInfo), true);
            markerCoordinatesInfoMetaType.AddField(1, "Start").IsRequired = false;
            markerCoordinatesInfoMetaType.AddField(2, "End").IsRequired = false;

            // All five TrackMarkerInfo collections are marked required, so each is written even
            // when empty or default. This is the payload of GetTrackMarkerInfoResponse.
            MetaType trackMarkerInfoMetaType = model.Add(typeof (TrackMarkerInfo), true);
            trackMarkerInfoMetaType.AddField(1, "MarkerTypes").IsRequired = true;
            trackMarkerInfoMetaType.AddField(2, "SrcOrganisms").IsRequired = true;
            trackMarkerInfoMetaType.AddField(3, "MarkerSources").IsRequired = true;
            trackMarkerInfoMetaType.AddField(4, "MappingQualifiers").IsRequired = true;
            trackMarkerInfoMetaType.AddField(5, "MarkerQualifiers").IsRequired = true;

            // Only StartPos is required; a tile without a compressed block still encodes its
            // starting position.
            MetaType denseBpMarkerTileMetaType = model.Add(typeof (DenseBpMarkerTile), true);
            denseBpMarkerTileMetaType.AddField(1, "StartPos").IsRequired = true;
            denseBpMarkerTileMetaType.AddField(2, "EndPos").IsRequired = false;
            denseBpMarkerTileMetaType.AddField(3, "CompressedBlock").IsRequired = false;

            MetaType mkMapModelMetaType = model.Add(typeof (MkMapModel), true);
            mkMapModelMetaType.AddField(1, "Name").IsRequired = false;
            mkMapModelMetaType.AddField(2, "AccessionNo").IsRequired = false;
            mkMapModelMetaType.AddField(3, "Start").IsRequired = false;
            mkMapModelMetaType.AddField(4, "End").IsRequired = false;
            mkMapModelMetaType.AddField(5, "CentroPos").IsRequired = false;

            // Each mapping pairs a map model with its markers, as returned by
            // GetMainTracksForMapSet.
            MetaType mapMappingMetaType = model.Add(typeof (MapMapping), true);
            mapMappingMetaType.AddField(1, "Map").IsRequired = false;
            mapMappingMetaType.AddField(2, "Markers").IsRequired = false;

            // MarkerId, MappingId and StartPos are always written; Length, Name, qualifiers and
            // Score are optional.
            MetaType markerMappingSimpleMetaType = model.Add(typeof (MarkerMappingSimple), true);
            markerMappingSimpleMetaType.AddField(1, "MarkerId").IsRequired = true;
            markerMappingSimpleMetaType.AddField(2, "MappingId").IsRequired = true;
            markerMappingSimpleMetaType.AddField(3, "StartPos").IsRequired = true;
            markerMappingSimpleMetaType.AddField(4, "Length").IsRequired = false;
            markerMappingSimpleMetaType.AddField(5, "Name").IsRequired = false;
            markerMappingSimpleMetaType.AddField(6, "MappingQualifiers").IsRequired = false;
            markerMappingSimpleMetaType.AddField(7, "Score").IsRequired = false;
        }
    }

    /// <summary>
    /// Implements IMarkerCompressedTrackDao over HTTP by building the request DTOs above and
    /// passing them to the base class's Send.
    /// </summary>
    class WebMarkerCompressedTrackDao : QualaraWebDao, IMarkerCompressedTrackDao
    {
        /// <summary>
        /// Returns the Result flag straight from the response, with no null check on the response
        /// object.
        /// </summary>
        public bool CanLoadCompressedMarkers()
        {
            return Send<CanLoadCompressedMarkersResponse, CanLoadCompressedMarkers>(new CanLoadCompressedMarkers()).Result;
        }

        /// <summary>
        /// Sets TrackId and leaves TrackName null, so the request selects a single track by id
        /// within the map set.
        /// </summary>
        public IList<NorveRel.CompressedDataBlock.CompressedDataBlocksPack> GetCompressedDataForTrack(NumId mapSetId, NumId trackId, IList<NumId> excludePackIds)
        {
            var request = new FetchMarkerCompressedDataForTrack()
            {
                MapSetId = mapSetId,
                TrackId = trackId,
                ExcludePackIds = excludePackIds
            };
            // The null-coalescing fallback means callers always get a list: a fresh empty one when
            // the response has no Results.
            return Send<FetchMarkerCompressedDataForTrackResponse, FetchMarkerCompressedDataForTrack>(request).Results ?? new List<NorveRel.CompressedDataBlock.CompressedDataBlocksPack>();
        }

        /// <summary>
        /// Same request type as the id variant, but TrackId stays null and TrackName selects the
        /// tracks, so one name can match several tracks.
        /// </summary>
        public IList<NorveRel.CompressedDataBlock.CompressedDataBlocksPack> GetCompressedDataForTracksWithName(NumId mapSetId, string trackName, IList<NumId> excludePackIds)
        {
            var request = new FetchMarkerCompressedDataForTrack()
            {
                MapSetId = mapSetId,
                TrackName = trackName,
                ExcludePackIds = excludePackIds
            };
            // Same empty-list fallback as the id-based overload, so both overloads return a
            // non-null list.
            return Send<FetchMarkerCompressedDataForTrackResponse, FetchMarkerCompressedDataForTrack>(request).Results ?? new List<NorveRel.CompressedDataBlock.CompressedDataBlocksPack>();
        }
    }
}
