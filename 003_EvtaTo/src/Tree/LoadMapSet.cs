/*
 * Request to load one map set by id, accession number or map id, all optional, that returns a
 * single MapSetItem as GetMapSet does. Only MapSetId has a route segment, and the /mapset/ route
 * takes all three from the query string or body.
 */
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Tree;
using EvtaTo.Rest;
using ServiceStack;
using JetBrains.Annotations;

namespace EvtaTo.Tree
{
    /// <summary>
    /// Loads the given map set
    /// </summary>
    [PublicAPI, Api("Loads the given map set")]
    [Route("/mapset/")]
    [Route("/mapset/{MapSetId}")]
    [DataContract]
    public class LoadMapSet
    {
        [DataMember(Order = 1, IsRequired = false)]
        public NumId MapSetId { get; set; }

        [DataMember(Order = 2, IsRequired = false)]
        public string AccessionNo { get; set; }

        [DataMember(Order = 3, IsRequired = false)]
        public NumId MapId { get; set; }
    }

    [DataContract]
    public class LoadMapSetResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public MapSetItem MapSet { get; set; }
    }
}
