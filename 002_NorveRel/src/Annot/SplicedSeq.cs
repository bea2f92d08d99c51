/*
 * Adds optional spliced CDS start and end to a Dna. IsSplicedCdsValid is true only when both are
 * set, and Clone copies the object shallowly.
 */
using System;
using EvvoLia.Sequence;

namespace NorveRel.Annot
{
    public class SplicedSeq : Dna, ICloneable
    {
        public int? SplicedCdsStart { get; set; }

        public int? SplicedCdsEnd { get; set; }

        public bool IsSplicedCdsValid => SplicedCdsStart.HasValue && SplicedCdsEnd.HasValue;

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
