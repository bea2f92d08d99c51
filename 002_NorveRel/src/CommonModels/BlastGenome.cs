/*
 * Describes a searchable genome for one organism and chromosome version; N and P are the two
 * sequence-type codes, and MapSetId is nullable so a genome can lack a map set.
 */
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class BlastGenome
    {
        public const string N = "N"; // nucleotide
        public const string P = "P"; // protein

        public NumId OrganismId { get; set; }

        public int ChromosomeVersion { get; set; }

        public string AnnotMethod { get; set; }

        public string SequenceType { get; set; }

        public string DisplayText { get; set; }

        public NumId GenomeDnaRunId { get; set; }

        public NumId? MapSetId { get; set; }

        public string MapSetAccession { get; set; }
    }
}
