/*
 * Request for GC histograms of every map in one map set, where LoadHeadersOnly chooses between
 * full histograms and headers alone; the response returns a collection of GcHistogramWithIds
 * rather than the single GcHistogram that GetGenomeGcContent gives.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Sequence;
using NorveRel.Tree;
using EvtaTo.Rest;

using ServiceStack;

namespace EvtaTo.Tree
{
    /// <summary>
    /// Loads Gc Histograms (or their headers only) for all the maps/genomes for specific mapset.
    /// </summary>
    [Api("Loads Gc Histograms (or their headers only) for all the maps/genomes for specific mapset.")]
    [Route("/genome-dna/gc/mapset")]
    [Route("/genome-dna/gc/mapset/{MapSetId}")]
    [DataContract]
    public class GetMapSetGcContent
    {
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }

        /// <summary>
        /// Not part of either route, so it comes from the query string or body and is false when
        /// omitted, which asks for full histograms.
        /// </summary>
        [DataMember(Order = 2)]
        public bool LoadHeadersOnly { get; set; }
    }

    [DataContract]
    public class GetMapSetGcContentResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ServiceStack.ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public ICollection<GcHistogramWithIds> Result { get; set; }
    }
}
