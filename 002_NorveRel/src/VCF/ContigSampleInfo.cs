/*
 * Holds a contig name together with the samples that have SNPs on that contig, stored as given and
 * not copied.
 */
using System.Collections.Generic;

namespace NorveRel.VCF
{
    public struct ContigSampleInfo
    {
        public readonly string ContigName;
        public readonly ICollection<SampleInfo> SamplesWithSnps;

        public ContigSampleInfo(string contigName, IList<SampleInfo> samplesWithSnps)
        {
            ContigName = contigName;
            SamplesWithSnps = samplesWithSnps;
        }
    }
}
