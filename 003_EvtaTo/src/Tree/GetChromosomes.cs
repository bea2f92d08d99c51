/*
 * Request and response for listing chromosomes of an organism; two routes map to the same request,
 * so OrganismId comes from the path on the second one and otherwise must arrive in the query
 * string or body, or stays at its default.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Search;
using NorveRel.Tree;
using EvtaTo.Rest;

using ServiceStack;

namespace EvtaTo.Tree
{
    /// <summary>
    ///     Loads chromosomes for the latest version of this organism.
    /// </summary>
    [Api("Loads chromosomes for the latest version of this organism.")]
    [Route("/organism/chromosomes")]
    [Route("/organism/chromosomes/{OrganismId}")]
    [DataContract]
    public class GetChromosomes
    {
        [DataMember(Order = 1)]
        public NumId OrganismId { get; set; }

    }

    [DataContract]
    public class GetChromosomesResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Holds ChromosomeInfo entries, the same element type GetChromosomesByDnaRunIdResponse
        /// returns.
        /// </summary>
        [DataMember(Order = 2)]
        public IList<ChromosomeInfo> Results { get; set; }
    }
}
