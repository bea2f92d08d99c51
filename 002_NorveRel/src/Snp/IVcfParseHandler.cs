using System.Collections.Generic;
using Qualara.Db;
using Qualara.IO;
using JetBrains.Annotations;
using Qualara.Common;

namespace NorveRel.Snp
{
    /// <summary>
    /// Receives parsed VCF content: first the header, then the SNP lines and tiles, and Close last.
    /// </summary>
    public interface IVcfParseHandler
    {
        long VcfId { get; set; }
        void GotHeader(string fileFormat, IList<string> genotypeNames, IList<VcfContigPairs> contigs, IList<VcfInfo> infos);
        /// <summary>
        /// warning may be null when the line parsed without problems.
        /// </summary>
        void GotSnpLine(int genotypeOrderNo, VcfSnp snpLine, [CanBeNull] FileParseMessage warning);
        // Called to save SNPs tile. Implementation should save packed SNPs data.
        void SaveSnpTile(long pairId, int snpCount, CompressedSnpBlock block);
        /// <summary>
        /// Clears lib-dna pairs that got no data.
        /// </summary>
        void DeleteEmptyPairs();
        // Called to create lib-dna pairs. This method is expected to create pairs and return them as map keyed by corresponding genotype order no.
        IDictionary<long, long> CreatePairs(string chromName, IDictionary<int, long> dnaLibIdsByGenotype);
        // Called to save coverage tile. Until this method is called, lib-dna pair is not yet created.
        void SaveCoverageTile(long pairId, string chromName, int genotypeOrderNo, CompressedCoverageBlock block);
        void Close();
    }
}
