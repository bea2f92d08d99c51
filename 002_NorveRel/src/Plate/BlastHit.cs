using System.Collections.Generic;
using Qualara.Blast;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Plate
{
    /// <summary>
    /// The part of a BLAST HSP that a hit's row holds: its id, the span on the aligned sequence
    /// and the span on the genome, and the percent identity. As an exon HSP its cDNA span is the
    /// aligned-sequence span and its genomic span is the genome span.
    /// </summary>
    public class BlastHspBase : IExonHsp
    {
        public NumId Id { get; set; }
        public Interval AlignedSequenceSpan { get; set; }
        public Interval GenomeSpan { get; set; }
        public double PercentIdentity { get; set; }

        public Interval CdnaSpan => AlignedSequenceSpan;
        public Interval GdnaSpan => GenomeSpan;

        /// <summary>A base HSP row carries no score; subclasses that read one override this.</summary>
        public virtual double HspScore => 0.0;
        public virtual double HspComplexity => 0.0;
        public double HspIdentityPct => PercentIdentity;
        public int HspConsensusLength => GenomeSpan.Length;
    }

    /// <summary>
    /// A BLAST hit: one aligned sequence placed on the genome by one or more HSPs of a run.
    /// </summary>
    public class BlastHit
    {
        public NumId Id { get; set; }
        public string Name { get; set; }
        public NumId AlignedSequenceId { get; set; }
        public NumId RunId { get; set; }
        public IList<BlastHspBase> Hsps { get; set; }
    }

    /// <summary>
    /// A sequence that a BLAST run aligned to the genome.
    /// </summary>
    public class BlastAlignedSequence
    {
        public NumId Id { get; set; }
        public string Name { get; set; }
        public string Accession { get; set; }
        public string Description { get; set; }
        public int? Length { get; set; }
        /// <summary>Name/value qualifiers stored with the sequence; none unless a caller adds them.</summary>
        public IList<KeyValuePair<string, string>> Qualifiers { get; set; } = new List<KeyValuePair<string, string>>();
    }
}
