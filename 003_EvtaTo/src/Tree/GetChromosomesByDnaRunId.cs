/*
 * Same shape as GetChromosomes but with a second key: the
 * /organism/chromos/{OrganismId}/{GenomeDnaRunId} route binds both path segments, while bare
 * /organism/chromos leaves both to the query string or body.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Search;
using EvtaTo.Rest;

using ServiceStack;

namespace EvtaTo.Tree
{
    /// <summary>
    ///     Loads chromosomes for the latest version of this organism and genome Dna run Id.
    /// </summary>
    [Api("Loads chromosomes for the latest version of this organism and genome Dna run Id.")]
    [Route("/organism/chromos")]
    [Route("/organism/chromos/{OrganismId}/{GenomeDnaRunId}")]
    [DataContract]
    public class GetChromosomesByDnaRunId
    {
        [DataMember(Order = 1)]
        public NumId OrganismId { get; set; }

        /// <summary>
        /// Order 2 keeps it after OrganismId on the wire; both ids use the NumId type.
        /// </summary>
        [DataMember(Order = 2)]
        public NumId GenomeDnaRunId { get; set; }
    }

    [DataContract]
    public class GetChromosomesByDnaRunIdResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<ChromosomeInfo> Results { get; set; }
    }
}
