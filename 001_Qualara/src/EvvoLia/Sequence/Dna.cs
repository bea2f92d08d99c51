/*
 * Holds DNA-specific lookup tables and static helpers on top of Seq: a 256-slot complement table,
 * a/c/g/t codes, and the ambiguity alphabet wildNucs, where each letter's string position is a
 * four-bit base set. The static constructor fills these tables and also marks Dna's letters in the
 * alphabet tables that Seq keeps, so the symbol checks here and in Seq depend on it having run.
 * Instance methods read SeqBuf, and complementing, stop scans and pattern checks are built on
 * these per-character lookups. Melting temperatures come either from base counts or from table
 * values summed over each adjacent base pair.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Qualara.Collections.Generic;
using Qualara.Common;

namespace EvvoLia.Sequence
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public partial class Dna : Seq
    {
        /// <summary>
        /// Indexed by char code; entries not set in the static constructor hold '\0', so
        /// complementing an unknown letter yields '\0'.
        /// </summary>
        private static readonly char[] complementNucs;
        /// <summary>
        /// Maps lowercase a, c, g, t to 0-3 for the 4x4 tables below; every other slot stays 0, the
        /// same as 'a'.
        /// </summary>
        private static readonly int[] codes;
        public const int NFRAMES = 3;
        /// <summary>
        /// Each letter's position is the OR of its bases with a=1, c=2, g=4, t=8: 'r' sits at 5 =
        /// a|g and 'n' at 15. Position 0 is a space so that no real letter has an empty set.
        /// </summary>
        private static readonly string wildNucs = " acmgrsvtwyhkdbn";
        private const char DELETION_SYMBOL = '-';
        public static readonly Dictionary<char, string> wildNucsMap = new Dictionary<char, string>();
        /// <summary>
        /// Row is the code of a base and column the code of the base after it; MeltTempEntropy sums
        /// one entry per adjacent pair.
        /// </summary>
        private static readonly uint[,] entropy_value = {
            {240, 173, 208, 239},
            {129, 266, 278, 208},
            {135, 267, 266, 173},
            {169, 135, 129, 240}
        };
        /// <summary>
        /// Indexed the same way as entropy_value and summed by MeltTempEnthalpy.
        /// </summary>
        private static readonly uint[,] enthalpy_value = {
            {91, 65, 78, 86},
            {58, 110, 119, 78},
            {56, 111, 110, 65},
            {60, 56, 58, 91}
        };

        static Dna()
        {
            complementNucs = new char[MAXNCHARS];
            for (int i = 0; i < complementNucs.Length; i++) {
                complementNucs[i] = '\0';
            }
            complementNucs['.'] = '.';          // gaps
            complementNucs['-'] = '-';
            complementNucs['a'] = 't';			// is t
            complementNucs['t'] = 'a';			// is a
            complementNucs['g'] = 'c';			// is c
            complementNucs['c'] = 'g';			// is g
            complementNucs['m'] = 'k';			// is ac
            complementNucs['r'] = 'y';			// is ag
            complementNucs['w'] = 'w';			// is at
            complementNucs['s'] = 's';			// is cg
            complementNucs['y'] = 'r';			// is ct
            complementNucs['k'] = 'm';			// is gt
            complementNucs['v'] = 'b';			// is acg
            complementNucs['h'] = 'd';			// is act
            complementNucs['d'] = 'h';			// is agt	
            complementNucs['b'] = 'v';			// is cgt
            complementNucs['n'] = 'n';			// can be anynuc...but not blank!
            complementNucs['x'] = 'n';			// can be anynuc
            complementNucs['A'] = 'T';
            complementNucs['T'] = 'A';
            complementNucs['G'] = 'C';	
            complementNucs['C'] = 'G';
            complementNucs['M'] = 'K';
            complementNucs['R'] = 'Y';
            complementNucs['W'] = 'W';
            complementNucs['S'] = 'S';
            complementNucs['Y'] = 'R';
            complementNucs['K'] = 'M';
            complementNucs['V'] = 'B';
            complementNucs['H'] = 'D';
            complementNucs['D'] = 'H';
            complementNucs['B'] = 'V';
            complementNucs['N'] = 'N';
            complementNucs['X'] = 'N';

            codes        = new int[MAXNCHARS];
            codes['a']   = 0;	// adenine
            codes['c']   = 1;	// cytosine
            codes['g']   = 2;	// guanine
            codes['t']   = 3;	// thymine
            // Only lowercase letters are marked in both tables, so the symbol checks are
            // case-sensitive; IsDnaSymbol lowercases before checking.
            alphabetSymbols[97] = true; //a
            alphabetSymbols[99] = true; //c
            alphabetSymbols[103] = true; //g
            alphabetSymbols[116] = true; //t
            // The extended set is every letter of wildNucs, which includes a, c, g, t and n as
            // well as the ambiguity codes.
            foreach (char c in wildNucs) {
                if (c != ' ') {
                    alphabetExtendedSymbols[c] = true;
                }
            }

            // Only the two- and three-base codes get entries; a, c, g, t and n have none.
            wildNucsMap['m'] = "ac";
            wildNucsMap['r'] = "ag";
            wildNucsMap['w'] = "at";
            wildNucsMap['s'] = "cg";
            wildNucsMap['y'] = "ct";
            wildNucsMap['k'] = "gt";
            wildNucsMap['v'] = "acg";
            wildNucsMap['h'] = "act";
            wildNucsMap['d'] = "agt";
            wildNucsMap['b'] = "cgt";
        }

        public static bool IsStandardDnaSymbol(char c) { return alphabetSymbols[c]; }

        public static bool IsExtendedDnaSymbol(char c) { return alphabetExtendedSymbols[c]; }

        /// <summary>
        /// A char code of 256 or more falls outside the table and throws IndexOutOfRangeException.
        /// </summary>
        public static char ComplementNuc(char nuc) { return complementNucs[nuc]; }

        /// <summary>
        /// Returns the reverse complement: j reads seq from its end while i fills the result from
        /// its start, so "acg" reads g, c, a and gives "cgt". Null input returns null and empty
        /// input an empty string.
        /// </summary>
        public static string Complement(string seq)
        {
            if (seq == null) {
                return null;
            }
            var chars = new char[seq.Length];
            int i = 0;
            int j = seq.Length - 1;
            while (i < seq.Length) {
                chars[i] = complementNucs[seq[j]];
                i++;
                j--;
            }
            return new string(chars);
        }

        /// <summary>
        /// Replaces SeqBuf with its reverse complement; a null SeqBuf stays null.
        /// </summary>
        public void MakeSelfComplement() { SeqBuf = Complement(SeqBuf); }

        public bool IsStop(int index) { return IsStop(SeqBuf, index); }
        /// <summary>
        /// Passes table code 1 on every call, whatever the instance's TranslationTableCode.
        /// </summary>
        public static bool IsStop(string seq, int index) { return TranslationTable.IsStop(seq, index, 1); }

        /// <summary>
        /// Checks codons at index, index+3, and so on while a full codon fits, returning the start
        /// of the first stop or -1. With Length 10 and index 1 it checks 1, 4 and 7; an index below
        /// 0 or past Length-3 returns -1 at once.
        /// </summary>
        public int FindStopInFrame(int index)
        {
            if (index < 0  ||  index > Length - 3) {
                return -1;
            }
            for (int i = index; i <= Length - 3; i += 3) {
                if (IsStop(i)) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Checks if position index contains the nucleotide defined by nuc, either directly, if nuc, is DIR, or complemented, if nuc is OPP.
        /// </summary>
        /// <param name="index">index of nucleotide to check</param>
        /// <param name="nuc">nucleotide to check</param>
        /// <param name="ori">orientation of nuc (DIR/OPP/BOTH)</param>
        /// <returns>true/false if nucleotide exists or not</returns>
        public virtual bool ContainsNucAt(int index, char nuc, ORI ori)
        {
            if (index < 0  ||  index >= Length) {
                return false;
            }
            // Case is ignored on both sides; for any ori other than DIR the stored base is
            // compared with the complement of nuc.
            return char.ToLower(SeqBuf[index]) == (ori == ORI.DIR ? char.ToLower(nuc) : char.ToLower(ComplementNuc(nuc)));
        }

        /// <summary>
        /// Checks if seq exists directly or reversely at position index.
        /// </summary>
        /// <param name="index">index to look for seq</param>
        /// <param name="seq">seq to look for</param>
        /// <param name="ori">orientation</param>
        public virtual bool ContainsSeqAt(int index, string seq, ORI ori)
        {
            int i  = index;
            int j  = 0;
            // With OPP the walk runs leftward from index while seq advances, so "ac" at index 5
            // needs 't' at 5 and 'g' at 4, its reverse complement; any other ori steps rightward.
            int di = ori == ORI.OPP ? -1 : 1;
            while (j < seq.Length) {
                // A walk that leaves the buffer in either direction means no match rather than an
                // error.
                if (i < 0  ||  i >= Length) {
                    return false;
                }
                if (!ContainsNucAt(i, seq[j], ori)) {
                    return false;
                }
                i += di;
                j++;
            }
            return true;
        }

        /// <summary>
        /// Counts only lowercase a, c, g, t, giving 4 per G or C and 2 per A or T: "acgt" gives 4*2
        /// + 2*2 = 12.
        /// </summary>
        public static double MeltingTemp(string seq)
        {
            int[] atCount = CountATGC(seq);
            int   nA      = atCount['a'];
            int   nC      = atCount['c'];
            int   nG      = atCount['g'];
            int   nT      = atCount['t'];
            return 4 * (nG + nC) + 2 * (nA + nT);
        }

        public static int[] CountATGC(string seq)
        {
            // Indexed by char code, so a caller reads counts as atCount['a']; characters at or
            // above MAXNCHARS are skipped.
            var atCount = new int[MAXNCHARS];
            atCount.Initialize();
            foreach (char c in seq) {
                if (c < MAXNCHARS) {
                    atCount[c]++;
                }
            }
            return atCount;
        }

        public int[] CountATGC() { return CountATGC(SeqBuf); }

        static double MeltTempEntropy(string dnaSeq)
        {
            // Starts from 108 and adds one table value per adjacent pair, then negates and scales
            // by 0.1: "ac" gives 108 + 173 = 281 and returns -28.1.
            const double C = 108;
            double Sum = C;
            for (int total = dnaSeq.Length, i = 0; i < total - 1; i++) {
                Sum += entropy_value[NucToCode(dnaSeq[i]), NucToCode(dnaSeq[i + 1])];
            }
            return -Sum * 0.1;
        }

        /// <summary>
        /// Lowercases first; letters other than a, c, g, t read slot 0 and so count as 'a' in the
        /// tables.
        /// </summary>
        public static int NucToCode(char nuc) { return codes[char.ToLower(nuc)]; }

        /// <summary>
        /// Returns the base-set mask from wildNucs, e.g. 'Y' gives 10 (c|t), or -1 for a character
        /// not in it.
        /// </summary>
        public static int NucToBits(char nuc) { return wildNucs.IndexOf(char.ToLower(nuc)); }

        /// <summary>
        /// Same pair walk as MeltTempEntropy without a starting constant: "ac" gives 65 and returns
        /// -6.5.
        /// </summary>
        static double MeltTempEnthalpy(string dnaSeq)
        {
            double Sum = 0;
            for (int total = dnaSeq.Length, i = 0; i < total - 1; i++) {
                Sum += enthalpy_value[NucToCode(dnaSeq[i]), NucToCode(dnaSeq[i + 1])];
            }
            return -Sum * 0.1;
        }

        public static double GetMeltTemp(double dnaConc, double saltConc, string dnaSeq)
        {
            // Both concentrations go through logarithms, so a zero value yields an infinity and a
            // negative one NaN.
            double DNA_CONC      = 1.987 * Math.Log(dnaConc / 4000000000.0);
            double CHSALT_CONC   = 16.6 * Math.Log10(saltConc / 1000.0);
            // Enthalpy scaled by 1000 is divided by entropy plus the concentration term, giving
            // kelvin; the next line moves it to Celsius and adds the salt term.
            double MELT_TEMP_K   = MeltTempEnthalpy(dnaSeq) * 1000.0 / (MeltTempEntropy(dnaSeq) + DNA_CONC);
            double MELT_TEMP_DEG = MELT_TEMP_K - 273.15 + CHSALT_CONC;
            return MELT_TEMP_DEG;
        }

        public static bool WildMatch(char c1, char c2)
        {
            int i = wildNucs.IndexOf(char.ToLower(c1));
            int j = wildNucs.IndexOf(char.ToLower(c2));
            // Two codes match when their base sets share a base: 'r' (5) and 'm' (3) share a (1)
            // and match, while 'r' and 'y' (10) do not. Index 0 (space) and -1 (unknown) are
            // excluded.
            return i > 0  &&  j > 0  &&  (i & j) > 0;
        }

        /// <summary>
        /// Strips characters outside the symbol tables and wraps the result in a new Dna with no
        /// name.
        /// </summary>
        public static Dna CleanSequence(string str, bool leaveOnlyStandardSymbols) { return new Dna(Seq.CleanSequence(str, leaveOnlyStandardSymbols)); }
    }
}
