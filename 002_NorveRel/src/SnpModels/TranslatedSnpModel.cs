namespace NorveRel.SnpModels
{
    /// <summary>
    /// Adds information about transcription position and about reference of the SNP.
    /// Snp is aligned to transcript coordinates.
    /// </summary>
    public class TranslatedSnpModel
    {
        public int TranscriptCoord { get; set; }
        public bool IsSynonymous { get; set; }
        public SnpModel Snp { get; set; }

        /// <summary>
        /// Valid for DNA and phased Proteins.
        /// </summary>
        public int AlleleIndex { get; set; }

        public int PhasedSnpPosFirst { get; set; }

        public int PhasedSnpPosLast { get; set; }

        public SnpModel.PhaseType Phase { get; set; }

        /// <summary>
        /// A first phased position of 0 counts as not phased.
        /// </summary>
        public bool IsPhased => PhasedSnpPosFirst > 0;

        //proxies SNP properties
        public int Pos => Snp.Pos;

        public bool IsIndel => Snp.IsIndel;

        /// <summary>
        /// True when the chosen allele is the dominant one, with phase used as the tie-break rule.
        /// </summary>
        public bool IsHighDossageAlleleChecked => AlleleIndex == Snp.GetHighestDosageAlleleIndex(IsPhased);

        public TranslatedSnpModel(SnpModel snp)
        {
            Snp = snp;
            IsSynonymous = true;
        }
    }
}
