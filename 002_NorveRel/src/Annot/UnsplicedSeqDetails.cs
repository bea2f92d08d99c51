/*
 * Holds an unspliced sequence with its flank lengths, its CDS interval and any exception message
 * and stack trace. Clone makes a shallow copy, so the copy shares the Dna object with the
 * original.
 */
using System;
using EvvoLia.Sequence;
using Qualara.Common;

namespace NorveRel.Annot
{
    public class UnsplicedSeqDetails : ICloneable
    {
        public int Extra5 { get; set; }

        public int Extra3 { get; set; }

        public Dna UnsplicedDna { get; set; }

        public Interval UnsplicedCds { get; set; }

        public string ExceptionMessage { get; set; }

        public string ExceptionStackTrace { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
