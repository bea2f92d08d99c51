/*
 * Pairs a GcHistogram with the genome DNA id and the map id it belongs to.
 */
using Qualara.Db;
using NorveRel.Sequence;

namespace NorveRel.CommonModels
{
    public class GcHistogramWithIds
    {
        public NumId GenomeDnaId { get; set; }
        public NumId MapId { get; set; }
        public GcHistogram Histogram { get; set; }
    }
}
