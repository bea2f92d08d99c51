/*
 * Declares a ServiceStack request bound to /tree/maps/chromosome/{MapSetId} and its response,
 * which carries a ResponseStatus beside a MapItemList of results.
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
    ///     Downloads map metadata for chromosome maps inside a single map set.
    /// </summary>
    [PublicAPI]
    [Api("Downloads map metadata for chromosome maps inside a single map set.")]
    [Route("/tree/maps/chromosome/{MapSetId}")]
    [DataContract]
    public class ChromosomeMaps
    {
        /// <summary>
        /// Filled from the route's {MapSetId} segment; Order 1 fixes its position for
        /// order-sensitive serializers.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }
    }

    [DataContract]
    public class ChromosomeMapsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public MapItemList Results { get; set; }
    }
}
