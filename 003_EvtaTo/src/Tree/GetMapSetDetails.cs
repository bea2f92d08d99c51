/*
 * Request for the stored properties of a map set, returned as a single MapSetPropertiesDb object
 * in Result.
 */
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Tree;
using EvtaTo.Rest;

using ServiceStack;

namespace EvtaTo.Tree
{
    /// <summary>
    ///     Loads map set details.
    /// </summary>
    [Api("Loads map set details.")]
    [Route("/mapset/details")]
    [Route("/mapset/details/{MapSetId}")]
    [DataContract]
    public class GetMapSetDetails
    {
        /// <summary>
        /// Required in the data contract, yet the bare /mapset/details route has no segment for it,
        /// so on that route it must come in the query string or body.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public NumId MapSetId { get; set; }
    }

    [DataContract]
    public class GetMapSetDetailsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public MapSetPropertiesDb Result { get; set; }
    }
}
