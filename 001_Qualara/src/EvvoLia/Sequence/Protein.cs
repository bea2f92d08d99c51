/*
 * Protein sequence type with 'M' as its start residue, a case-sensitive set of accepted amino-acid
 * letters and a memberwise Clone.
 */
using System;
using System.Linq;

namespace EvvoLia.Sequence
{
    public class Protein : Seq, ICloneable
    {
        public static readonly char START_CHAR = 'M';
        public static string AminoAcids = "ARNDCAQEGHILKMFPSTWYVBZXUarndcaqeghilkmfpstwyvbzxu";
        public static bool IsStandardProteinSymbol(char c) => Protein.AminoAcids.Contains(c);

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
