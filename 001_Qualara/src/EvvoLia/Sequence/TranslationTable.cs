using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvvoLia.Sequence
{
    /// <summary>
    /// The genetic codes, by their NCBI number, and translation of DNA with them. Codons are read
    /// case-insensitively; a codon with a letter other than a, c, g or t translates to 'X'.
    /// </summary>
    public static class TranslationTable
    {
        public const int DEFAULT_CODE = 1;

        private const string BASE_1 = "TTTTTTTTTTTTTTTTCCCCCCCCCCCCCCCCAAAAAAAAAAAAAAAAGGGGGGGGGGGGGGGG";
        private const string BASE_2 = "TTTTCCCCAAAAGGGGTTTTCCCCAAAAGGGGTTTTCCCCAAAAGGGGTTTTCCCCAAAAGGGG";
        private const string BASE_3 = "TCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAGTCAG";

        /// <summary>
        /// The amino acids of each code, one per codon in the order of the base strings, and its
        /// start codons ('M').
        /// </summary>
        private static readonly IDictionary<int, TranslationTableInfo> TABLES = new Dictionary<int, TranslationTableInfo>
        {
            { 1, Info("FFLLSSSSYY**CC*WLLLLPPPPHHQQRRRRIIIMTTTTNNKKSSRRVVVVAAAADDEEGGGG", "---M------**--*----M---------------M----------------------------") },
            { 2, Info("FFLLSSSSYY**CCWWLLLLPPPPHHQQRRRRIIMMTTTTNNKKSS**VVVVAAAADDEEGGGG", "----------**--------------------MMMM----------**---M------------") },
            { 3, Info("FFLLSSSSYY**CCWWTTTTPPPPHHQQRRRRIIMMTTTTNNKKSSRRVVVVAAAADDEEGGGG", "----------**----------------------MM----------------------------") },
            { 4, Info("FFLLSSSSYY**CCWWLLLLPPPPHHQQRRRRIIIMTTTTNNKKSSRRVVVVAAAADDEEGGGG", "--MM------**-------M------------MMMM---------------M------------") },
            { 5, Info("FFLLSSSSYY**CCWWLLLLPPPPHHQQRRRRIIMMTTTTNNKKSSSSVVVVAAAADDEEGGGG", "---M------**--------------------MMMM---------------M------------") },
            { 6, Info("FFLLSSSSYYQQCC*WLLLLPPPPHHQQRRRRIIIMTTTTNNKKSSRRVVVVAAAADDEEGGGG", "--------------*--------------------M----------------------------") },
            { 9, Info("FFLLSSSSYY**CCWWLLLLPPPPHHQQRRRRIIIMTTTTNNNKSSSSVVVVAAAADDEEGGGG", "----------**-----------------------M---------------M------------") },
            { 10, Info("FFLLSSSSYY**CCCWLLLLPPPPHHQQRRRRIIIMTTTTNNKKSSRRVVVVAAAADDEEGGGG", "----------**-----------------------M----------------------------") },
            { 11, Info("FFLLSSSSYY**CC*WLLLLPPPPHHQQRRRRIIIMTTTTNNKKSSRRVVVVAAAADDEEGGGG", "---M------**--*----M------------MMMM---------------M------------") },
            { 12, Info("FFLLSSSSYY**CC*WLLLSPPPPHHQQRRRRIIIMTTTTNNKKSSRRVVVVAAAADDEEGGGG", "----------**--*----M---------------M----------------------------") },
            { 13, Info("FFLLSSSSYY**CCWWLLLLPPPPHHQQRRRRIIMMTTTTNNKKSSGGVVVVAAAADDEEGGGG", "---M------**----------------------MM---------------M------------") },
            { 14, Info("FFLLSSSSYYY*CCWWLLLLPPPPHHQQRRRRIIIMTTTTNNNKSSSSVVVVAAAADDEEGGGG", "-----------*-----------------------M----------------------------") },
            { 16, Info("FFLLSSSSYY*LCC*WLLLLPPPPHHQQRRRRIIIMTTTTNNKKSSRRVVVVAAAADDEEGGGG", "----------*---*--------------------M----------------------------") },
            { 21, Info("FFLLSSSSYY**CCWWLLLLPPPPHHQQRRRRIIMMTTTTNNNKSSSSVVVVAAAADDEEGGGG", "----------**-----------------------M---------------M------------") },
            { 22, Info("FFLLSS*SYY*LCC*WLLLLPPPPHHQQRRRRIIIMTTTTNNKKSSRRVVVVAAAADDEEGGGG", "------*---*---*--------------------M----------------------------") },
            { 23, Info("FF*LSSSSYY**CC*WLLLLPPPPHHQQRRRRIIIMTTTTNNKKSSRRVVVVAAAADDEEGGGG", "--*-------**--*-----------------M--M---------------M------------") },
            { 33, TranslationTable33.translationTable }
        };

        private static readonly IDictionary<int, CodeMaps> MAPS = TABLES.ToDictionary(kv => kv.Key, kv => new CodeMaps(kv.Value));

        private static TranslationTableInfo Info(string aminoAcids, string starts)
        {
            return new TranslationTableInfo { AAsCod = aminoAcids, Starts = starts, Base_1 = BASE_1, Base_2 = BASE_2, Base_3 = BASE_3 };
        }

        private sealed class CodeMaps
        {
            public readonly IDictionary<string, char> AminoAcids = new Dictionary<string, char>();
            public readonly IList<string> Starts = new List<string>();
            public readonly IList<string> Stops = new List<string>();

            public CodeMaps(TranslationTableInfo info)
            {
                PopulateTranslationMap(info, AminoAcids, Starts, Stops);
            }
        }

        /// <summary>
        /// Fills the codon to amino acid map, and the start and stop codon lists, of a code; codons
        /// are kept in lower case.
        /// </summary>
        public static void PopulateTranslationMap(TranslationTableInfo table, IDictionary<string, char> aminoAcidMap, IList<string> startCodonMap, IList<string> stopCodonMap)
        {
            for (var i = 0; i < table.AAsCod.Length; i++)
            {
                var codon = new string(new[] { table.Base_1[i], table.Base_2[i], table.Base_3[i] }).ToLowerInvariant();
                aminoAcidMap[codon] = table.AAsCod[i];
                if (table.Starts[i] == 'M')
                {
                    startCodonMap.Add(codon);
                }

                if (table.AAsCod[i] == '*')
                {
                    stopCodonMap.Add(codon);
                }
            }
        }

        public static bool IsTranslationCodeSupported(int translationCode)
        {
            return TABLES.ContainsKey(translationCode);
        }

        public static bool IsTranslationCodeLoaded(int translationCode)
        {
            return MAPS.ContainsKey(translationCode);
        }

        /// <summary>
        /// A code that is not given (0) or not known becomes the standard code.
        /// </summary>
        public static int UpdateTranslationCodeIfNeeded(int translationCode)
        {
            return IsTranslationCodeSupported(translationCode) ? translationCode : DEFAULT_CODE;
        }

        private static CodeMaps Maps(int translationCode)
        {
            return MAPS[UpdateTranslationCodeIfNeeded(translationCode)];
        }

        public static char TranslateCodon(string codon, IDictionary<string, char> aminoAcidMap)
        {
            char aa;
            return aminoAcidMap.TryGetValue(codon.ToLowerInvariant(), out aa) ? aa : 'X';
        }

        public static char TranslateCodon(string codon, int translationCode)
        {
            return TranslateCodon(codon, Maps(translationCode).AminoAcids);
        }

        /// <summary>
        /// Translates a codon with missing or unknown bases when every codon it may stand for
        /// gives the same amino acid; null otherwise.
        /// </summary>
        public static char? TranslateIncompleteCodon(string codon, IDictionary<string, char> aminoAcidMap)
        {
            codon = (codon ?? "").ToLowerInvariant();
            char? result = null;
            foreach (var entry in aminoAcidMap)
            {
                var matches = true;
                for (var i = 0; i < 3 && matches; i++)
                {
                    matches = i >= codon.Length || "acgt".IndexOf(codon[i]) < 0 || codon[i] == entry.Key[i];
                }

                if (!matches)
                {
                    continue;
                }

                if (result != null && result != entry.Value)
                {
                    return null;
                }

                result = entry.Value;
            }

            return result;
        }

        public static bool IsStartCodon(string codon, IList<string> startCodonMap)
        {
            return startCodonMap.Contains(codon.ToLowerInvariant());
        }

        public static bool IsStopCodon(string codon, IList<string> stopCodonMap)
        {
            return stopCodonMap.Contains(codon.ToLowerInvariant());
        }

        /// <summary>
        /// Whether the codon at index of seq is a stop codon of the code.
        /// </summary>
        public static bool IsStop(string seq, int index, int translationCode)
        {
            return index >= 0 && index + 3 <= seq.Length && IsStopCodon(seq.Substring(index, 3), Maps(translationCode).Stops);
        }

        /// <summary>
        /// Translates the whole codons from offSet up to end (the last base, inclusive; 0 for the
        /// end of the sequence). Translation stops after the first stop codon, written as '*',
        /// unless readAfterStop.
        /// </summary>
        public static string ToProtein(string splicedSeq, bool readAfterStop = false, int offSet = 0, int end = 0, int translationTableCode = DEFAULT_CODE)
        {
            var maps = Maps(translationTableCode).AminoAcids;
            var limit = end > 0 ? System.Math.Min(end + 1, splicedSeq.Length) : splicedSeq.Length;
            var protein = new StringBuilder(limit / 3 + 1);
            for (var i = System.Math.Max(0, offSet); i + 3 <= limit; i += 3)
            {
                var aa = TranslateCodon(splicedSeq.Substring(i, 3), maps);
                protein.Append(aa);
                if (aa == '*' && !readAfterStop)
                {
                    break;
                }
            }

            return protein.ToString();
        }
    }
}
