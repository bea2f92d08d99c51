/*
 * Base sequence type with a name, a character buffer, an alphabet and a translation table code,
 * plus FASTA input and output and static text checks. Reading goes through a StreamReader that
 * takes the whole stream as one record, through ReadFastaRecord for one record per call, or
 * through FastaReader, which yields a new T per record. Symbol checks read two static 256-slot
 * tables that start all false here and are filled by subclass static constructors such as Dna's.
 * The remaining helpers work on plain strings: poly-N search, pair complexity and a
 * protein-versus-DNA probability.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.IO;
using JetBrains.Annotations;
using Environment = System.Environment;

namespace EvvoLia.Sequence
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class Seq
    {
        public const int FASTASIZE = 60;
        public const int MAXNCHARS = 256;
        /// <summary>
        /// Indexed by char code; a character at or above MAXNCHARS throws in the lookups.
        /// </summary>
        protected static bool[] alphabetSymbols;
        protected static bool[] alphabetExtendedSymbols;
        public const int   MIN_POLY_N_LENGTH = 11;
        public const string HEADER_FORMAT = ">{0}";
        private SeqAlphabet alphabet;
        public int    TranslationTableCode;
        public string Name { get; set; }
        public string SeqBuf;
        private const double EPSILON = 1e-100;

        static Seq()
        {
            alphabetSymbols = new bool[MAXNCHARS];
            alphabetSymbols.Initialize();
            alphabetExtendedSymbols = new bool[MAXNCHARS];
            alphabetExtendedSymbols.Initialize();
        }

        public Seq() { Name = null; SeqBuf = null; Alphabet = SeqAlphabet.Unknown; }

        public Seq(string name, SeqAlphabet alphabet, string seqBuf)
        {
            Name     = name;
            SeqBuf   = seqBuf;
            Alphabet = alphabet;
        }

        public Seq(string name, string seqBuf) : this(name, SeqAlphabet.Unknown, seqBuf) { }

        public Seq(string seq) : this(null, SeqAlphabet.Unknown, seq) { }

        public SeqAlphabet Alphabet
        {
            get { return alphabet; }
            set { alphabet = value; }
        }

        /// <summary>
        /// Throws when SeqBuf is null.
        /// </summary>
        public int Length { get { return SeqBuf.Length; } }

        public void ReadFastaFile(string filename) { ReadFastaFile(filename, null); }

        /// <summary>
        /// The first line must start with '&gt;' and gives the name; every later line is appended
        /// without separators, including any further '&gt;' lines. An empty stream leaves Name as
        /// it was and sets an empty buffer; only tolow == true lowercases.
        /// </summary>
        public void ReadFastaFile(StreamReader sr, bool? tolow)
        {
            string line = sr.ReadLine();
            if (line != null) {
                if (!line.StartsWith(">")) {
                    throw new QualaraException("Format of first line in FASTA is wrong");
                }
                Name = line.Substring(1).Trim();
            }
            var buf = new StringBuilder();
            while ((line = sr.ReadLine()) != null) {
                buf.Append(line);
            }
            SeqBuf = buf.ToString();
            if (tolow == true) {
                SeqBuf = SeqBuf.ToLower();
            }
        }

        public void ReadFastaFile(string filename, bool? tolow)
        {
            // A missing tolow defaults to lowercasing for Dna, matching the lowercase-only symbol
            // tables that Dna fills.
            if (!tolow.HasValue  &&  this is Dna) {
                tolow = true;
            }
            using (var sr = new StreamReader(filename)) {
                ReadFastaFile(sr, tolow);
            }
        }

        /// <summary>
        /// Reads one record per call: lines before the first header and empty lines are skipped,
        /// and a second header is pushed back with UnReadLine so the next call starts on it.
        /// Returns false, leaving SeqBuf unchanged, when no header is left.
        /// </summary>
        public bool ReadFastaRecord(QualaraInFile inFile)
        {
            Name = null;
            var buf = new StringBuilder();
            string line;
            while (inFile.ReadLine() != null) {
                line = inFile.Line;
                if (line.StartsWith(">")) {
                    if (Name != null) {
                        inFile.UnReadLine();
                        break;
                    }
                    Name = line.Substring(1).Trim();
                    continue;
                }
                if (Name != null  &&  line.Length > 0) {
                    buf.Append(line);
                }
            }
            if (Name != null) {
                SeqBuf = buf.ToString();
                return true;
            }
            return false;
        }

        public void ShowFasta() { Console.Write(FormatFasta()); }

        public string FormatFasta(bool withHeader = true, bool showTranslation = false, int offSet = 0, int end = 0) { return FormatFasta(Name, SeqBuf, withHeader, FASTASIZE, showTranslation, offSet, end); }

        /// <summary>
        /// Writes seq in rows of lineLength, the last row taking what remains: 130 bases at 60 give
        /// rows of 60, 60 and 10. A lineLength of 0 or less puts the whole sequence on one line,
        /// and a null seq gives an empty string.
        /// </summary>
        public static string FormatFasta(string name, [NotNull]string seq, bool withHeader = true, int lineLength = FASTASIZE, bool showTranslation = false, int offSet = 0, int end = 0, int translationCode = 1)
        {
            if (seq == null) {
                return string.Empty;
            }
            var buf = new StringBuilder();
            int len = seq.Length;
            if (withHeader) {
                buf.AppendLine(string.Format(HEADER_FORMAT, name ?? string.Empty));
            }
            string translation = "";
            if (showTranslation  &&  seq.Length >= 3) {
                // readAfterStop is true, so the protein row continues past stop codons.
                translation = new Dna(seq) { TranslationTableCode = translationCode }.ToProtein(true, offSet, end);
            }
            int translationPos     = 0;
            int translationPosMod3 = 0;
            if (lineLength > 0) {
                for (int i = 0; i < seq.Length; i += lineLength) {
                    // len counts the bases not yet written, so this picks either a full row or the
                    // shorter remainder.
                    int ilen = Math.Min(lineLength, len);
                    buf.Append(seq.Substring(i, ilen));
                    buf.Append(Environment.NewLine);
                    // Each sequence row is followed by a row of equal width that places each amino
                    // acid under the first base of its codon.
                    if (showTranslation) {
                        for (int j = i, jEnd = Math.Min(i + lineLength, seq.Length); j < jEnd; j++) {
                            // Columns before offSet stay blank; after that translationPosMod3
                            // cycles 0, 1, 2, so with offSet 1 the letters fall at columns 1, 4, 7
                            // and so on, and the counter carries across rows.
                            if (j < offSet) {
                                buf.Append(" ");
                            } else  if (translationPos < translation.Length) {
                                if (translationPosMod3++ == 0) {
                                    buf.Append(translation[translationPos++]);
                                } else {
                                    buf.Append(" ");
                                }
                                if (translationPosMod3 == 3) {
                                    translationPosMod3 = 0;
                                }
                            } else {
                                buf.Append(' ');
                            }
                        }
                        buf.Append(Environment.NewLine);
                    }

                    len -= lineLength;
                }
            } else {
                buf.AppendLine(seq);
            }
            return buf.ToString();
        }

        public void WriteFasta(string fname)
        {
            using (var f = new QualaraOutFile(fname, false)) {
                f.Write(FormatFasta());
            }
        }

        /// <summary>
        /// Writes a header and 60-character lines with no translation.
        /// </summary>
        public static void WriteFasta(StreamWriter writer, string name, string sequence) { writer.Write(FormatFasta(name, sequence, true, FASTASIZE, false, 0, 0)); }

        public void MakeLower() { SeqBuf = SeqBuf.ToLower(); }

        public string CutFragment(int startIndex, int length) { return SeqBuf.Substring(startIndex, length); }

        /// <summary>
        /// Shannon entropy, in natural log, of overlapping two-character pairs: "aaaa" has one pair
        /// type and gives 0, while "acgt" has three equally frequent pairs and gives ln 3 ≈ 1.10.
        /// Strings shorter than 2 give 0, and case matters.
        /// </summary>
        public static double Complexity(string seq)
        {
            var dict = new SafeDictionary<string, int>();
            for (int i = 0; i < seq.Length - 1; i++) {
                string l = seq.Substring(i, 2);
                dict[l]++;
            }
            double sum = seq.Length - 1;
            double C   = 0;
            foreach (int n in dict.Values) {
                double p = n / sum;
                C -= p * Math.Log(p);
            }
            return C;
        }

        public static bool IsStandardSymbol(char sym) { return alphabetSymbols[sym]; }

        public static bool IsExtendedSymbol(char sym) { return alphabetExtendedSymbols[sym]; }

        /// <summary>
        /// Keeps only characters flagged in the shared tables, case-sensitively, and returns a
        /// plain Seq with no name and an Unknown alphabet.
        /// </summary>
        protected static Seq CleanSequence(string str, bool leaveOnlyStandardSymbols)
        {
            var buf = new StringBuilder();
            if (leaveOnlyStandardSymbols) {
                foreach (char c in str) {
                    if (IsStandardSymbol(c)) {
                        buf.Append(c);
                    }
                }
            } else {
                foreach (char c in str) {
                    if (IsExtendedSymbol(c)) {
                        buf.Append(c);
                    }
                }
            }
            return new Seq(buf.ToString());
        }

        /// <summary>
        /// Returns true once a run of n or N reaches minRunLength: "acnnnt" with 3 returns at the
        /// third n. The inner loop advances i itself, so each run is scanned once.
        /// </summary>
        public static bool ContainsPolyN(string seq, int minRunLength)
        {
            for (int i = 0; i < seq.Length; i++) {
                char c = seq[i];
                int  n = 0;
                while (c == 'n'  ||  c == 'N') {
                    n++;
                    if (n == minRunLength) {
                        return true;
                    }
                    i++;
                    if (i == seq.Length) {
                        return false;
                    }
                    c = seq[i];
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null, not an empty list, when no run qualifies. At the end of a run i is the
        /// first position after it, so "acnnnt" with 3 adds Interval(2, 4).
        /// </summary>
        public static List<Interval> GetPolyN(string seq, int minRunLength)
        {
            List<Interval> polyNs = null;
            for (int i = 0; i < seq.Length; i++) {
                char c = seq[i];
                int  n = 0;
                while (c == 'n'  ||  c == 'N') {
                    n++;
                    i++;
                    if (i == seq.Length) {
                        break;
                    }
                    c = seq[i];
                }
                if (n >= minRunLength) {
                    if (polyNs == null) {
                        polyNs = new List<Interval>();
                    }
                    polyNs.Add(new Interval(i - n, i - 1));
                }
            }
            return polyNs;
        }

        /// <summary>Returns probability of a being a protein.</summary>
        /// <param name="seq1">The sequence</param>
        /// <param name="proteinPrior">Prior probability of seq1 being a protein</param>
        public static double ProteinProbability(string seq1, double proteinPrior)
        {
            double       proteinIes = 0;
            var          loc        = seq1.ToLower();
            bool         ispolyN    = loc.Contains("nnnnnnnnn");
            double       dnaIes     = 0;
            // Scores the text under two per-character models: DNA adds ln 0.24 for a, c, g, t, u,
            // and for n when a run of nine n is present, and ln 0.004 for other ambiguity codes;
            // protein adds ln 0.05 per standard protein symbol.
            foreach (char c in loc) {
                if (Dna.IsStandardDnaSymbol(c)  ||  c == 'u'  || (c == 'n'  &&  ispolyN)) {
                    dnaIes += Math.Log(0.24);
                } else if (Dna.IsExtendedDnaSymbol(c)) {
                    dnaIes += Math.Log(0.004);
                } else {
                    // A character that a model cannot produce makes its score NaN and ends the
                    // loop: both NaN give NaN, only protein NaN gives 0, and only DNA NaN gives 1.
                    dnaIes = double.NaN;
                }
                if (Protein.IsStandardProteinSymbol(c)) {
                    proteinIes += Math.Log(0.05);
                } else {
                    proteinIes = double.NaN;
                }
                if (double.IsNaN(proteinIes)  &&  double.IsNaN(dnaIes)) {
                    return double.NaN;
                }
                if (double.IsNaN(proteinIes)) {
                    return 0;
                }
                if (double.IsNaN(dnaIes)) {
                    return 1;
                }
            }
            // Shifting both scores by their mean leaves the ratio of their exponentials unchanged
            // while keeping them near 0, so long inputs do not underflow. If every character
            // scores in both models, each adds ln 0.24 - ln 0.05 ≈ 1.57 for DNA; four such
            // characters give ±3.14 and, with prior 0.5, about 0.0019.
            double avIes = (dnaIes + proteinIes) / 2;
            proteinIes -= avIes;
            dnaIes -= avIes;
            if (Math.Abs(Math.Exp(proteinIes) - 0) < EPSILON  &&  Math.Abs(Math.Exp(dnaIes) - 0) < EPSILON) {
                return dnaIes < proteinIes ? 1 : 0;
            }
            // Bayes' rule with proteinPrior; an empty seq leaves both scores at 0 and returns the
            // prior.
            return Math.Exp(proteinIes) * proteinPrior / (Math.Exp(proteinIes) * proteinPrior + Math.Exp(dnaIes) * (1 - proteinPrior));
        }

        /// <summary>
        /// Reads with tolow left null, so a Dna comes back lowercased.
        /// </summary>
        public static T FromFasta<T>(string fname) where T : Seq, new()
        {
            var fasta = new T();
            fasta.ReadFastaFile(fname);
            return fasta;
        }

    }

    /// <summary>
    /// Lazily reads a FASTA source and yields one new T per record, with Name and SeqBuf set.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class FastaReader<T> : IEnumerable<T>, IDisposable where T : Seq, new()
    {
        private readonly QualaraInFile inFile;

        public FastaReader(string filename) { inFile = new QualaraInFile(filename); }
        public FastaReader(TextReader stream) { inFile = new QualaraInFile(stream); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return ((IEnumerable<T>)this).GetEnumerator(); }
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            // Lines are trimmed and blank ones skipped, and lines before the first header join a
            // record named "". A header with no sequence lines before the next header yields
            // nothing, and each record is yielded only once the next header or the end of input is
            // reached.
            string   name = "";
            var seqBuf = new StringBuilder();
            while (inFile.ReadLine() != null) {
                string line = inFile.Line.Trim();
                if (line.Length == 0) {
                    continue;
                }
                if (line[0] == '>') {
                    if (seqBuf.Length > 0) {
                        yield return new T { Name = name, SeqBuf = seqBuf.ToString() };
                        seqBuf.Clear();
                    }
                    name = line.Substring(1).Trim();
                } else {
                    seqBuf.Append(line);
                }
            }
            if (seqBuf.Length > 0) {
                yield return new T { Name = name, SeqBuf = seqBuf.ToString() };
            }
        }

        /// <summary>
        /// Releases the underlying file.
        /// </summary>
        public void Dispose() { if (inFile != null) { inFile.Dispose(); } }
    }
}
