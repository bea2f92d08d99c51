using System.Collections.Generic;

namespace EvvoLia
{
    /// <summary>
    /// Small checks on translated sequence.
    /// </summary>
    public static class BioUtilities
    {
        /// <summary>
        /// The 0-based indexes of the stop codons, written '*', in a protein sequence, in order;
        /// none for a null or empty sequence. "M*K*" gives 1 and 3.
        /// </summary>
        public static IList<int> FindStopCodonIndexes(string proteinSequence)
        {
            var indexes = new List<int>();
            if (string.IsNullOrEmpty(proteinSequence)) return indexes;
            for (int i = 0; i < proteinSequence.Length; i++)
            {
                if (proteinSequence[i] == '*') indexes.Add(i);
            }

            return indexes;
        }
    }
}
