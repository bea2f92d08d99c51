/*
 * Request keyed by a genome DNA id that returns the sequence length in Length; it is separate from
 * GetGenomeDnaLength, which returns an end position under /mapset/length in a property named
 * Results.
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
    /// Return the length of the sequence with given genomeDnaId.
    /// </summary>
    [Api("Return the length of the sequence with given genomeDnaId.")]
    [Route("/genome-dna/length")]
    [Route("/genome-dna/length/{GenomeDnaId}")]
    [DataContract]
    public class GetGenomeDnaSeqLength
    {
        [DataMember(Order = 1)]
        public NumId GenomeDnaId { get; set; }
    }

    [DataContract]
    public class GetGenomeDnaSeqLengthResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Defaults to 0 if a response is built without setting it.
        /// </summary>
        [DataMember(Order = 2)]
        public int Length { get; set; }
    }
}
