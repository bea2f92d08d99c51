using System;

namespace NorveRel.Annot {
    [Flags]
    public enum AnnotSegment : byte {
        NONE = 0,
        UTR = 1,
        CDS = 2,
        /// <summary>
        /// EXON is UTR | CDS, which is 3, so an exon mask matches both segment kinds.
        /// </summary>
        EXON = UTR | CDS,
        /// <summary>
        /// The annotation's details rather than its sequence.
        /// </summary>
        DETAILS = 4,
        ALL = byte.MaxValue,
    }
}
