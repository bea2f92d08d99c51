/*
 * Holds one genetic code as five parallel 64-character rows. The static constructor hands these
 * rows to TranslationTable.PopulateTranslationMap once, filling the shared map and lists. Each
 * public method then passes its codon, together with the matching collection, to the corresponding
 * TranslationTable helper.
 */
using System.Collections.Generic;

namespace EvvoLia.Sequence
{
    /// <summary>
    /// Translation Table 33
    /// TAA -> Y; TGA -> W; AGA -> S; AGG -> K
    /// </summary>
    public static class TranslationTable33
    {
        /// <summary>
        /// Column i pairs the codon Base_1[i]Base_2[i]Base_3[i] with the amino acid AAsCod[i] and
        /// the start marker Starts[i]. For example, column 0 is TTT -&gt; F, and column 10 is TAA
        /// -&gt; Y.
        /// </summary>
        public static readonly TranslationTableInfo translationTable = new TranslationTableInfo()
        {
            AAsCod = "FFLLSSSSYYY*CCWWLLLLPPPPHHQQRRRRIIIMTTTTNNKKSSSKVVVVAAAADDEEGGGG",
            Starts = "---M-------*-------M---------------M---------------M------------",
            Base_1 = "TTTTTTTTTTTTTTTTCCCCCCCCCCCCCCCCAAAAAAAAAAAAAAAAGGGGGGGGGGGGGGGG",
            Base_2 = "TTTTCCCCAAAAGGGGTTTTCCCCAAAAGGGGTTTTCCCCAAAAGGGGTTTTCCCCAAAAGGGG",
            Base_3 = "TCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAG"
        };
        /// <summary>
        /// These collections start empty and are filled only by the static constructor. Readonly
        /// fixes the references, not their contents.
        /// </summary>
        public static readonly IDictionary<string, char> aminoAcidMap = new Dictionary<string, char>();
        public static readonly IList<string> startCodonMap = new List<string>();
        public static readonly IList<string> stopCodonMap = new List<string>();
        /// <summary>
        /// Static field initializers run in textual order before this body, so translationTable
        /// already exists when it is passed in. The runtime runs this constructor before any static
        /// member is used, so lookups never see empty maps.
        /// </summary>
        static TranslationTable33()
        {
            TranslationTable.PopulateTranslationMap(translationTable, aminoAcidMap, startCodonMap, stopCodonMap);
        }
        public static char TranslateCodon(string codon)
        {
            return TranslationTable.TranslateCodon(codon, aminoAcidMap);
        }
        public static char? TranslateIncompleteCodon(string codon)
        {
            return TranslationTable.TranslateIncompleteCodon(codon, aminoAcidMap);
        }
        public static bool IsStartCodon(string codon)
        {
            return TranslationTable.IsStartCodon(codon, startCodonMap);
        }
        public static bool IsStopCodon(string codon)
        {
            return TranslationTable.IsStopCodon(codon, stopCodonMap);
        }
    }
}
