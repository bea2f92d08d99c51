/*
 * Declares a request that looks up maps by a single NumId. SearchBy names which kind of entity
 * that id refers to.
 */
using System.Runtime.Serialization;
using Qualara.Db;
using NorveRel.Search;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.Search
{
    [Api("Searches for maps by id of the the type specified by searchBy.")]
    [Route("/search/mapsById")]
    [DataContract]
    public class SearchMapsByIdRequest
    {
        [DataMember(Order = 1)]
        public NumId Id { get; set; }

        /// <summary>
        /// Decides how Id is interpreted on the server side.
        /// </summary>
        [DataMember(Order = 2)]
        public SearchTopic SearchBy { get; set; }
    }
}
