/*
 * Request for the sizes of the maps in one map set, returned as a list of IntervalF values beside
 * the ResponseStatus.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Tree;
using EvtaTo.Rest;

using ServiceStack;

namespace EvtaTo.Tree
{
    /// <summary>
    ///     Loads a list of intervals for the given map set.
    /// </summary>
    [Api("Loads a list of intervals for the given map set.")]
    [Route("/mapsizes")]
    [Route("/mapsizes/{MapSetId}")]
    [DataContract]
    public class GetMapSizesForMapSet
    {
        /// <summary>
        /// Taken from the path on /mapsizes/{MapSetId}, and otherwise from the query string or
        /// body.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }

    }

    [DataContract]
    public class GetMapSizesForMapSetResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<IntervalF> Results { get; set; }
    }
}
