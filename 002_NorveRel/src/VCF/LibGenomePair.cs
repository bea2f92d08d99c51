/*
 * Identifies a pairing of a DNA library with a genome DNA record through three ids. Default
 * equality and hashing compare all three ids. PAIR_EQUALITY_COMPARER ignores LibGenomePairId, so
 * two values with different pair ids but the same library and genome ids count as equal under it,
 * for example as dictionary keys.
 */
using Qualara.Common;
using Qualara.Db;
using NorveRel.Common;
using System;
using System.Collections.Generic;

namespace NorveRel.VCF
{
    public struct LibGenomePair :
        IEquatable<LibGenomePair>
    {
        public readonly NumId LibGenomePairId;
        public readonly NumId DnaLibraryId;
        public readonly NumId GenomeDnaId;

        public LibGenomePair(NumId libGenomePairId, NumId dnaLibraryId, NumId genomeDnaId)
        {
            LibGenomePairId = libGenomePairId;
            DnaLibraryId = dnaLibraryId;
            GenomeDnaId = genomeDnaId;
        }

        public static readonly IEqualityComparer<LibGenomePair> PAIR_EQUALITY_COMPARER = new PairEqualityComparer();

        public bool Equals(LibGenomePair other)
        {
            return LibGenomePairId.Equals(other.LibGenomePairId) && DnaLibraryId.Equals(other.DnaLibraryId) && GenomeDnaId.Equals(other.GenomeDnaId);
        }
       
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return obj is LibGenomePair && Equals((LibGenomePair)obj);
        }

        public override int GetHashCode()
        {
            // Mixes the three id hashes by multiplying by 397 and xoring, so swapping the library
            // and genome ids usually gives a different hash.
            return (LibGenomePairId.GetHashCode() * 397 ^ DnaLibraryId.GetHashCode()) * 397 ^ GenomeDnaId.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(
                "[{0}: Lib {1} GenomeDna {2}]",
                LibGenomePairId,
                DnaLibraryId,
                GenomeDnaId);
        }

        /// <summary>
        /// Compares and hashes only the library and genome ids, so the hash stays consistent with
        /// this comparer's Equals.
        /// </summary>
        class PairEqualityComparer : IEqualityComparer<LibGenomePair>
        {
            public bool Equals(LibGenomePair x, LibGenomePair y)
            {
                return (x.DnaLibraryId.Equals(y.DnaLibraryId) && x.GenomeDnaId.Equals(y.GenomeDnaId));
            }

            public int GetHashCode(LibGenomePair x)
            {
                return (x.DnaLibraryId.GetHashCode() * 397 ^ x.GenomeDnaId.GetHashCode());
            }
        }
    }




}
