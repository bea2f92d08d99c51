using System.Collections.Generic;

namespace EvvoLia
{
    /// <summary>
    /// Small helpers over sequence text.
    /// </summary>
    public static class BioUtilities
    {
        /// <summary>
        /// The zero-based indexes of the stop codons ('*') in a translated protein, in order; none
        /// for a null or empty protein.
        /// </summary>
        public static IList<int> FindStopCodonIndexes(string protein)
        {
            var indexes = new List<int>();
            for (int i = 0; i < (protein?.Length ?? 0); i++)
            {
                if (protein[i] == '*')
                {
                    indexes.Add(i);
                }
            }
            return indexes;
        }
    }
}
