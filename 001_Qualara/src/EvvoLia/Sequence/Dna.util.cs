/*
 * Adds Dna's constructors and helpers that build on the bit positions in wildNucs. MakeWild ORs
 * the base-set masks from NucToBits, and BitsToNuc maps a mask back to its letter. Translation is
 * handed to TranslationTable with the instance's table code, and motif search expands ambiguity
 * letters into regex character classes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Qualara.Common;

namespace EvvoLia.Sequence
{
    public partial class Dna
    {
        /// <summary>
        /// Every constructor ends in the base constructor with SeqAlphabet.DNA; the parameterless
        /// one leaves SeqBuf null, so Length throws until a buffer is set.
        /// </summary>
        public Dna() : this(null, null) { }
        public Dna(Seq seq) : this(seq.Name, seq.SeqBuf) { }
        public Dna(string name, string seq) : base(name, SeqAlphabet.DNA, seq) { }
        public Dna(string seq) : this(null, seq) { }

        public override string ToString() { return SeqBuf; }

        /// <summary>
        /// The values match the wildNucs positions: bitA|bitG = 5 is 'r'.
        /// </summary>
        enum NucBits
        {
            bitA = 1,
            bitC = 2,
            bitG = 4,
            bitT = 8,
        }

        /// <summary>
        /// ORs the base sets of the inputs to get the combined ambiguity code; e.g. 'a' and 'g'
        /// give 1|4=5, 'r'. An unknown nuc3 or nuc4 returns -1, which gives 'n'.
        /// </summary>
        public static char MakeWild(char nuc1, char nuc2, char nuc3 = '\0', char nuc4 = '\0')
        {
            int locIndex = NucToBits(char.ToLower(nuc1));
            int locI2    = NucToBits(char.ToLower(nuc2));
            if (locIndex >= 0 && locI2 >= 0) {
                int nn = locIndex | locI2;
                // nuc3 is used only when non-zero, and nuc4 only when nuc3 is also given. Inputs
                // may be ambiguity codes themselves: 'r' and 'c' give 5|2 = 7, 'v'.
                if (nuc3 > '\0') {
                    nn |= NucToBits(char.ToLower(nuc3));
                    if (nuc4 > '\0')
                        nn |= NucToBits(char.ToLower(nuc4));
                }
                // A -1 from an unknown nuc3 or nuc4 sets every bit, so nn stays negative.
                return nn < 0 ? 'n' : wildNucs[nn];
            }
            return 'n';
        }

        public static char MakeWild(IEnumerable<char> nucs)
        {
            // Duplicates are removed before combining, so "aag" gives {a, g} and 'r'. One distinct
            // character is returned unchanged, and none or more than four give 'n'.
            var nn = new HashSet<char>();
            foreach (char c in nucs) {
                nn.Add(c);
            }
            char[] w = nn.ToArray();
            switch (w.Length) {
                case 1:
                    return w[0];
                case 2:
                    return MakeWild(w[0], w[1]);
                case 3:
                    return MakeWild(w[0], w[1], w[2]);
                case 4:
                    return MakeWild(w[0], w[1], w[2], w[3]);
                default:
                    return 'n';
            }
        }

        /// <summary>
        /// Inverse of NucToBits for 0-15, where 0 gives a space; larger values are traced as errors
        /// and give 'n'.
        /// </summary>
        public static char BitsToNuc(byte bitIndex) { 
            if (bitIndex < wildNucs.Length) {
                return wildNucs[bitIndex];
            }
            Trace.TraceError("No nucleotide with this bit combination: {0:X}", bitIndex);
            return 'n';
        }

        /// <summary>
        /// Returns an empty string when the alphabet is not DNA or there is no buffer; otherwise
        /// translates with the instance's TranslationTableCode.
        /// </summary>
        public string ToProtein(bool readAfterStop = false, int offSet = 0, int end = 0)
        {
            if (Alphabet != SeqAlphabet.DNA  ||  SeqBuf == null) {
                return string.Empty;
            }
            return ToProtein(SeqBuf, readAfterStop, offSet, end, TranslationTableCode).ToString();
        }

        public static string ToProtein(string splicedSeq, bool readAfterStop = false, int offSet = 0, int end = 0, int translationTableCode = 1) { return TranslationTable.ToProtein(splicedSeq, readAfterStop, offSet, end, translationTableCode); }

        public static bool IsDnaSymbol(char nuc)
        {
            nuc = char.ToLower(nuc);
            // Lowercasing lets uppercase letters pass, unlike the two table checks it calls.
            return IsStandardDnaSymbol(nuc) || IsExtendedDnaSymbol(nuc);
        }

        /// <summary>
        /// Accepts only letters in the ambiguity alphabet; 'n' stands for any of a, c, g and t,
        /// and options is passed on to the regex.
        /// </summary>
        public static Regex BuildMotifRegex(string motif, RegexOptions options)
        {
            if (string.IsNullOrEmpty(motif)) {
                throw new ArgumentException("motif is null or empty");
            }
            motif = motif.ToLower();
            var bld = new StringBuilder();
            foreach (char c in motif) {
                // Each character is checked against wildNucs before expansion, so a letter outside
                // the ambiguity alphabet throws.
                if (wildNucs.Contains(c.ToString(CultureInfo.InvariantCulture))) {
                    bld.Append(c);
                } else {
                    throw new Exception($"motif contains invalid character '{c}'");
                }
            }
            // Each inserted class holds only a, c, g and t, none of which a later Replace targets,
            // so no expansion is rewritten: "rn" becomes "[ag][acgt]".
            bld = bld.Replace("m", "[ac]");
            bld = bld.Replace("r", "[ag]");
            bld = bld.Replace("w", "[at]");
            bld = bld.Replace("s", "[cg]");
            bld = bld.Replace("y", "[ct]");
            bld = bld.Replace("k", "[gt]");
            bld = bld.Replace("v", "[acg]");
            bld = bld.Replace("h", "[act]");
            bld = bld.Replace("d", "[agt]");
            bld = bld.Replace("b", "[cgt]");
            bld = bld.Replace("n", "[acgt]");
            motif = bld.ToString();
            // The pattern is lowercase, so uppercase sequence letters match only if options
            // includes IgnoreCase.
            return new Regex(motif, options);
        }

        /// <summary>
        /// Uses RegexOptions.None, so only lowercase sequence letters can match.
        /// </summary>
        public static MatchCollection FindMotifs(string seq, string motif) { return BuildMotifRegex(motif, RegexOptions.None).Matches(seq); }

        public static bool IsTranslationCodeSupported(int translationCode) { return TranslationTable.IsTranslationCodeSupported(translationCode); }
    }
        

    public class TranslationTableInfo
    {
        public string AAsCod;
        public string Starts;
        public string Base_1;
        public string Base_2;
        public string Base_3;
    }
}
