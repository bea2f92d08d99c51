namespace Qualara.GenBank
{
    /// <summary>
    /// Reads a genome file one record at a time and hands what it finds to its handler.
    /// </summary>
    public interface IGenomeParser
    {
        IGenomeParseHandler Handler { get; set; }

        /// <summary>
        /// Reads the next record; false at the end of the file.
        /// </summary>
        bool Parse();
    }

    /// <summary>
    /// Receives the parts of a genome record as a parser reads them: its header, its features and
    /// genes, and its sequence in chunks between StartSequence and EndSequence.
    /// </summary>
    public interface IGenomeParseHandler
    {
        void GotHeader(AnnotHeader header);
        void GotFeature(GbFeature feature);
        void GotGene(GbFeature feature, EvvoLia.Gene gene, bool isConsistent);
        void StartSequence(int expectedLength);
        void GotSequenceChunk(string chunk);
        void EndSequence(int totalLength);
    }
}
