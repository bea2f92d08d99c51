/*
 * Request for track metadata of one map set, reachable as /mapset/tracks with MapSetId in the
 * query or body, or with MapSetId as a path segment; the response returns a list of TrackInfo
 * entries beside the ResponseStatus.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Tree;
using EvtaTo.Rest;

using ServiceStack;

namespace EvtaTo.Tree
{
    /// <summary>
    /// Returns distinct track names and types for the given map set
    /// </summary>
    [Api("Returns distinct track names and types for the given map set")]
    [Route("/mapset/tracks")]
    [Route("/mapset/tracks/{MapSetId}")]
    [DataContract]
    public class GetDistinctTrackInfos
    {
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }
    }

    [DataContract]
    public class GetDistinctTrackInfosResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<TrackInfo> Results { get; set; }
    }
}
