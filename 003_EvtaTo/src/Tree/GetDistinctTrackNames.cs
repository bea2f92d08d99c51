/*
 * Request for the track names of one map set with an optional filter on track type; the response
 * returns plain strings, unlike GetDistinctTrackInfos, which returns TrackInfo objects. TrackType
 * comes in through the static import of Maps.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tree;
using EvtaTo.Rest;

using ServiceStack;

namespace EvtaTo.Tree
{
    /// <summary>
    /// Lists distinct track names across an entire map set.
    /// </summary>
    [Api("Lists distinct track names across an entire map set.")]
    [Route("/mapset/tracknames/{MapSetId}")]
    [DataContract]
    public class GetDistinctTrackNames
    {
        /// <summary>
        /// Marked required in the data contract, and the only route carries it as a path segment.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public NumId MapSetId { get; set; }

        /// <summary>
        /// No route segment binds this list, so it has to arrive in the query string or body.
        /// </summary>
        [ApiMember(Description = "If not null or empty, restricts the tracks only to those on the list", 
            IsRequired = false)]
        [DataMember(Order = 2, IsRequired = false)]
        public IList<TrackType> TrackTypes { get; set; }
    }

    [DataContract]
    public class GetDistinctTrackNamesResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<string> TrackNames { get; set; }
    }
}
