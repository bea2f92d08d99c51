using System.Collections.Generic;

namespace NorveRel
{
    /// <summary>
    /// A contig of an assembly (as an ACE file holds it): its name, length and consensus
    /// sequence, and the reads placed on it, by name.
    /// </summary>
    public class AceContig
    {
        private readonly Dictionary<string, AceRead> reads = new Dictionary<string, AceRead>();

        public string Name { get; set; }
        public int Length { get; set; }
        public string Sequence { get; set; }

        public AceContig(string name, int length, string sequence)
        {
            Name = name;
            Length = length;
            Sequence = sequence;
        }

        public IEnumerable<AceRead> AceReadCollection => reads.Values;

        /// <summary>Adds the read under its name; a later read of the same name replaces it.</summary>
        public void AddRead(string name, AceRead read)
        {
            reads[name] = read;
        }
    }

    /// <summary>
    /// A read of a contig: where it starts on the padded consensus, the clipped range that aligns,
    /// its sequence and whether it is complemented.
    /// </summary>
    public class AceRead
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int PaddedConsensusStart { get; set; }
        public int AlignClippingStart { get; set; }
        public int AlignClippingEnd { get; set; }
        public string Sequence { get; set; }
        public bool IsComplemented { get; set; }
    }
}
