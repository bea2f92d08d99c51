/*
 * Fetches the GC content histogram for one genome DNA id; a single GcHistogram comes back in
 * Result, while GetMapSetGcContent returns a collection of GcHistogramWithIds for a whole map set.
 */
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Sequence;
using NorveRel.Tree;
using EvtaTo.Rest;

using ServiceStack;

namespace EvtaTo.Tree
{
    /// <summary>
    /// Return GC content histogram for the map with given genomeDnaId.
    /// </summary>
    [Api("Return GC content histogram for the map with given genomeDnaId.")]
    [Route("/genome-dna/gc")]
    [Route("/genome-dna/gc/{GenomeDnaId}")]
    [DataContract]
    public class GetGenomeGcContent
    {
        /// <summary>
        /// Bound from the path on the second route; on bare /genome-dna/gc it arrives via the query
        /// string or body.
        /// </summary>
        [DataMember(Order = 1)]
        public NumId GenomeDnaId { get; set; }
    }

    [DataContract]
    public class GetGenomeGcContentResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public GcHistogram Result { get; set; }
    }
}
