using System;
using Qualara.Db;

namespace NorveRel.Sequence
{
    /// <summary>
    /// Thrown when the sequence storage holds no file for a genome DNA.
    /// </summary>
    public class FileSequenceNotFoundException : Exception
    {
        public NumId GenomeDnaId { get; }

        public FileSequenceNotFoundException(NumId genomeDnaId)
            : base($"No sequence file found for GENOME_DNA_ID: {genomeDnaId}")
        {
            GenomeDnaId = genomeDnaId;
        }
    }
}
