/*
 * Holds a sample's name and order number with the list of contigs on which that sample has SNPs,
 * stored as given.
 */
using System.Collections.Generic;

namespace NorveRel.VCF
{
    public struct SampleContigInfo
    {
        public readonly string SampleName;
        public readonly int SampleOrderNo;
        public readonly IList<string> ContigsWithSnps;

        public SampleContigInfo(string sampleName, int sampleOrderNo, IList<string> contigsWithSnps)
        {
            SampleName = sampleName;
            SampleOrderNo = sampleOrderNo;
            ContigsWithSnps = contigsWithSnps;
        }
    }
}
