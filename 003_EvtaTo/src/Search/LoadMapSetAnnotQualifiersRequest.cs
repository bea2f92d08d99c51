/*
 * Declares the endpoint that loads annotation qualifier names for one map set. MapSetId can be
 * sent as a field to /search/annot/qualifiers/mapset or as the last path segment of the second
 * route. The response returns a single QualifiersInfo.
 */
using System.Runtime.Serialization;
using Qualara.Db;
using NorveRel.Search;
using EvtaTo.Rest;
using ServiceStack;
using Qualara.Common;

namespace EvtaTo.Search
{
    [Api("Loads qualifier names for the gien map set")]
    [Route("/search/annot/qualifiers/mapset")]
    [Route("/search/annot/qualifiers/mapset/{MapSetId}")]
    [DataContract]
    public class LoadMapSetAnnotQualifiers
    {
        /// <summary>
        /// Bound from the {MapSetId} path segment when the second route is used.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }
    }

    [DataContract]
    public class LoadMapSetAnnotQualifiersResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public QualifiersInfo Qualifiers { get; set; }
    }
}
