/*
 * Request keyed by a genome DNA id that returns an end position as an int named Results; it sits
 * under /mapset/length, apart from GetGenomeDnaSeqLength at /genome-dna/length.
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
    /// Return end_pos for the map with given genomeDnaId.
    /// </summary>
    [Api("Return end_pos for the map with given genomeDnaId.")]
    [Route("/mapset/length")]
    [Route("/mapset/length/{GenomeDnaId}")]
    [DataContract]
    public class GetGenomeDnaLength
    {
        [DataMember(Order = 1)]
        public NumId GenomeDnaId { get; set; }
    }

    [DataContract]
    public class GetGenomeDnaLengthResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Held as an int, so the value cannot exceed int.MaxValue.
        /// </summary>
        [DataMember(Order = 2)]
        public int Results { get; set; }
    }
}
