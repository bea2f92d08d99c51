/*
 * Declares the ServiceStack request and response types for track endpoints. Each request class
 * binds a URL route, and a matching response class carries a ResponseStatus plus a result payload.
 * For empty request classes the route alone selects the call. With protobuf serialization,
 * DataMember Order values act as field numbers, so client and server must keep them the same.
 */
using System.Collections.Generic;
using NorveRel.Common;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using Qualara.Db;
using NorveRel.Tracks;
using EvtaTo.Rest;
using ServiceStack;
using System.Runtime.Serialization;

namespace EvtaTo.Tracks
{
    /// <summary>
    /// Fetches a list of track options records.
    /// </summary>
    [Api("Fetches a list of track options records.")]
    [Route("/track/options")]
    [DataContract]
    public class FetchTrackOptions
    {
    }

    /// <summary>
    /// ResponseStatus is field 1 and the payload is field 2 in every response type here. Keep that
    /// order when adding response types.
    /// </summary>
    [DataContract]
    public class FetchTrackOptionsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// The list comes back as sent and can be null when the server sets no results.
        /// </summary>
        [DataMember(Order = 2)]
        public IList<TrackOptions> Results { get; set; }
    }

    /// <summary>
    /// Fetches a list of search options records.
    /// </summary>
    [Api("Fetches a list of search options records.")]
    [Route("/track/searchOptions")]
    [DataContract]
    public class FetchTrackSearchOptions
    {
    }

    [DataContract]
    public class FetchTrackSearchOptionsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<SearchOptions> Results { get; set; }
    }

    /// <summary>
    /// Fetches a list of strings.
    /// </summary>
    [Api("Fetches a list of strings.")]
    [Route("/api/list/{RequestType}/{TrackId}")]
    [DataContract]
    public class GenericInfo
    {
        /// <summary>
        /// The route fills RequestType and TrackId from the path. Search is not part of the route,
        /// so it has to arrive outside the path.
        /// </summary>
        [DataMember(Order = 1)]
        public GenericListType RequestType { get; set; }

        [DataMember(Order = 2)]
        public NumId TrackId { get; set; }

        /// <summary>
        /// This is optional text next to the two path values. It is serialized as field 3, so
        /// reordering the members changes the wire layout.
        /// </summary>
        [DataMember(Order = 3)]
        public string Search { get; set; }
    }

    [DataContract]
    public class GenericInfoResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<string> Results { get; set; }
    }

    /// <summary>
    /// Fetches a list of strings.
    /// </summary>
    [Api("Fetches a list of strings.")]
    [Route("/marker/{TrackId}/")]
    [DataContract]
    public class QueryMarkers
    {
        /// <summary>
        /// Only TrackId is bound by the "/marker/{TrackId}/" route. The other seven filters travel
        /// in the request body or query.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId TrackId { get; set; }

        [DataMember(Order = 2)]
        public ICollection<string> MarkerNames { get; set; }

        [DataMember(Order = 3)]
        public IEnumerable<string> MarkerTypes { get; set; }

        [DataMember(Order = 4)]
        public IEnumerable<NumId> SourceOrganism { get; set; }

        /// <summary>
        /// Each entry pairs one qualifier name with a list of accepted values, so one name can
        /// match several values.
        /// </summary>
        [DataMember(Order = 5)]
        public IEnumerable<KeyValuePair<string, List<string>>> Qualifiers { get; set; }

        [DataMember(Order = 6)]
        public IEnumerable<KeyValuePair<string, List<string>>> MappingQualifiers { get; set; }

        [DataMember(Order = 7)]
        public IList<string> MarkerSources { get; set; }

        /// <summary>
        /// This plain bool always has a value, unlike the nullable collection filters above it, and
        /// defaults to false when left unset.
        /// </summary>
        [DataMember(Order = 8)]
        public bool IsBp { get; set; }
    }

    [DataContract]
    public class QueryMarkersResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Matching markers come back as ids, not names.
        /// </summary>
        [DataMember(Order = 2)]
        public IList<NumId> Results { get; set; }
    }

    /// <summary>
    /// Fetches all track type descriptions.
    /// </summary>
    [Api("Fetches all track type descriptions.")]
    [Route("/track/typeDescriptions")]
    [DataContract]
    public class FetchTrackTypeDescriptions
    {
    }

    [DataContract]
    public class FetchTrackTypeDescriptionsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Descriptions are keyed by TrackType, so each track type has at most one description.
        /// </summary>
        [DataMember(Order = 2)]
        public IDictionary<TrackType, string> Results { get; set; }
    }

    // load track map info

    /// <summary>
    /// Loads track and map info for a track.
    /// </summary>
    [Api("Loads track and map info for a track.")]
    [Route("/track/mapInfo/{TrackId}")]
    [DataContract]
    public class LoadTrackMapInfo
    {
        [DataMember(Order = 1)]
        public NumId TrackId { get; set; }
    }

    [DataContract]
    public class LoadTrackMapInfoResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// A single TrackMapInfo, serialized with the mapping declared for it in the protobuf
        /// configuration.
        /// </summary>
        [DataMember(Order = 2)]
        public TrackMapInfo Result { get; set; }
    }
}
