/*
 * Holds one SNP position with its reference nucleotide and the called base for each genotype, kept
 * in a dictionary that the constructor and SetGenotypeSnps fill and ClearGenotypeSnps empties; a
 * nested comparer matches records by position alone.
 */
using System.Collections.Generic;
using Qualara.Collections.Generic;

namespace NorveRel.SnpModels
{
    public class GenotypeSnpData
    {
        /// <summary>
        /// Built with a factory that yields an empty string; the indexer below reads through this
        /// dictionary.
        /// </summary>
        private readonly IDictionary<GenotypeKey, string> genotypeSnps = new SafeDictionary<GenotypeKey, string>(()=>string.Empty);

        /// <summary>
        /// Matches records on Position only, so two records at one position with different
        /// reference or genotype calls count as equal and hash alike.
        /// </summary>
        public static IEqualityComparer<GenotypeSnpData> DefaultComparer = new GenotypeSnpDataEqualityComparer();

        public int Position { get; private set; }
        public string ReferenceNuc { get; private set; }
        public IDictionary<GenotypeKey, string> GenotypeSnps => genotypeSnps;
        public string this[GenotypeKey genotype] => GenotypeSnps[genotype];

        public GenotypeSnpData(int position, string referenceNuc, ICollection<KeyValuePair<GenotypeKey, string>> genotypeSnps = null)
        {
            Position = position;
            ReferenceNuc = referenceNuc;

            if (genotypeSnps != null && genotypeSnps.Count > 0)
                GenotypeSnps.AddRange(genotypeSnps);
        }

        /// <summary>
        /// Replaces rather than merges: existing calls are cleared first, and a null or empty input
        /// leaves the dictionary empty.
        /// </summary>
        public void SetGenotypeSnps(ICollection<KeyValuePair<GenotypeKey, string>> genotypeSnps)
        {
            GenotypeSnps.Clear();
            if (genotypeSnps != null &&  genotypeSnps.Count > 0)
                GenotypeSnps.AddRange(genotypeSnps);
        }

        public void ClearGenotypeSnps()
        {
            GenotypeSnps.Clear();
        }

        #region Nested type: GenotypeSnpDataEqualityComparer

        private class GenotypeSnpDataEqualityComparer : IEqualityComparer<GenotypeSnpData>
        {
            public bool Equals(GenotypeSnpData x, GenotypeSnpData y)
            {
                if (x is null)
                {
                    return y is null;
                }
                return y != null && x.Position == y.Position;
            }

            public int GetHashCode(GenotypeSnpData obj)
            {
                if (obj is null)
                {
                    return 0;
                }

                return obj.Position.GetHashCode();
            }
        }

        #endregion
    }
}
