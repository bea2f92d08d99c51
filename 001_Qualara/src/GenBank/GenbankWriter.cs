/*
 * Writes a GenBank flat file in a fixed order: first the header (the LOCUS line, the header fields
 * and the source feature), then features and qualifiers, then the ORIGIN sequence block, and last
 * the "//" terminator. A State field enforces this order. Each public write method checks the
 * state, throws InvalidOperationException when called out of turn, and then advances it. The
 * header stores the source span, which later clips feature locations and drives chunked sequence
 * loading. sequenceLength carries the count of written bases across WriteSequence calls, so
 * numbering and ten-base grouping continue across chunks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using EvvoLia.Slim;

namespace Qualara.GenBank
{
    /// <summary>
    /// Creates .gb file from provided genomic sequences and annotations.
    /// </summary>
    public class GenbankWriter
    {
        /// <summary>
        /// Optional GbFeature.Qualifiers key that allows to provide translation for CDS feature.
        /// Value must be a string with translated peptide sequence.
        /// </summary>
        public const string TranslationKey = "translation";

        /// <summary>
        /// When built from a Stream, this is a StreamWriter that buffers its output. WriteEnd
        /// flushes it, so text reaches the stream only after that call.
        /// </summary>
        private readonly TextWriter textWriter;

        /// <summary>
        /// Copied from the header. Features that do not overlap it are dropped, printed coordinates
        /// are relative to its Left, and WriteCompleteSequence walks it from Left to Right.
        /// </summary>
        private IntervalStruct sourceSpan;

        private State state;

        /// <summary>
        /// How many sequence bases were already written.
        /// </summary>
        private int sequenceLength;

        /// <summary>
        /// Declaration order matters, because the writer compares states with &lt; and &gt;=.
        /// Reordering the members would change which calls are accepted.
        /// </summary>
        enum State
        {
            /// <summary>
            /// No data was written so far.
            /// </summary>
            NothingWritten,


            /// <summary>
            /// After calling WriteHeader() method.
            /// </summary>
            HeaderWritten,


            /// <summary>
            /// After calling WriteFeature() or WriteQualifier() method.
            /// </summary>
            FeatureWritten,


            /// <summary>
            /// After calling one of WriteSequence() methods.
            /// </summary>
            SequenceWritten,


            /// <summary>
            /// After calling WriteEnd() method.
            /// </summary>
            EndWritten
        }

        /// <summary>
        /// Wraps the stream in a StreamWriter with its default encoding.
        /// </summary>
        public GenbankWriter(Stream output)
        {
            textWriter = new StreamWriter(output);
        }

        public GenbankWriter(TextWriter output)
        {
            textWriter = output;
        }

        /// <summary>
        /// Calls each step in the only order the state checks accept. WriteEnd flushes the output
        /// but does not close the stream.
        /// </summary>
        public static void WriteAll(
            Stream output,
            GenbankHeader header,
            IEnumerable<LocusSlim> features,
            Func<IntervalStruct, string> sequenceLoader)
        {
            var writer = new GenbankWriter(output);
            writer.WriteHeader(header);
            writer.WriteFeatures(features);
            writer.WriteCompleteSequence(sequenceLoader);
            writer.WriteEnd();
        }

        #region High-level API

        public void WriteHeader(GenbankHeader header)
        {
            // Any state at or past HeaderWritten means a header was already written, so a second
            // call throws.
            if (state >= State.HeaderWritten)
            {
                throw new InvalidOperationException("Header can be written only once.");
            }

            state = State.HeaderWritten;

            header.ValidateAndSetDefaults();
            sourceSpan = header.SourceSpan;

            var result = new StringBuilder();
            // The LOCUS line uses fixed-width columns: the locus tag left-aligned in 16
            // characters, the length right-aligned in 11 (5000 becomes seven spaces then 5000 bp),
            // the molecule type in 6 and the chromosome type in 8. The date uses the invariant
            // culture, so month abbreviations do not depend on the machine's locale. A null date
            // ends the line after the division code.
            result.Append("LOCUS       ");
            result.Append($"{header.LocusTag,-16} ");
            result.Append($"{header.SourceSpan.Length,11} bp ");
            result.Append("   ");
            result.Append($"{header.MoleculeType,-6}  ");
            result.Append($"{header.ChromosomeType,-8} ");
            result.Append(header.DivisionCode + " ");
            result.Append(header.ReleaseDate?.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture));
            result.Append("\n");

            result.Append(FormatHeader("DEFINITION", header.Definition));
            result.Append(FormatHeader("ACCESSION", header.Accession));
            result.Append(FormatHeader("VERSION", header.Version));
            result.Append(FormatHeader("KEYWORDS", "."));
            result.Append(FormatHeader("SOURCE", header.Source));
            result.Append(FormatHeader("  ORGANISM", header.OrganismName));
            result.Append("FEATURES             Location/Qualifiers\n");

            // Built as 0..Length-1 rather than from the span's own ends, because printed
            // coordinates count from the start of the written sequence.
            var sourceLocation = new[] { new IntervalStruct(0, header.SourceSpan.Length - 1) };
            result.Append(FormatFeature("source", sourceLocation, default(IntervalStruct)));
            result.Append(FormatQualifier("organism", header.OrganismName));
            if (header.TaxonomyNumber != null)
            {
                result.Append(FormatQualifier("db_xref", $"taxon:{header.TaxonomyNumber}"));
            }

            textWriter.Write(result);
        }

        /// <summary>
        /// Adds enumerated bunch of annotation features to the output.
        /// </summary>
        /// <remarks>
        /// We cannot store the loci in an array in memory since three are to many of them for LMO human genome annotation.
        /// </remarks>
        public void WriteFeatures(IEnumerable<LocusSlim> loci)
        {
            // Loci are pulled and written one at a time, so the enumerable is enumerated once and
            // never held in full.
            foreach (var locus in loci)
            {
                WriteFeature(locus);
            }
        }

        /// <summary>
        /// Writes a gene feature when the locus has a name, then for each of its genes:
        /// <para />
        /// - mRNA subfeature (only if gene span differs from its CDS span)
        /// <para />
        /// - CDS subfeature (only if the CDS overlaps the source span)
        /// </summary>
        public void WriteFeature(LocusSlim locus)
        {
            if (state < State.HeaderWritten)
            {
                throw new InvalidOperationException("Unable to write feature before header.");
            }

            if (state > State.FeatureWritten)
            {
                throw new InvalidOperationException("Unable to write feature after sequence.");
            }

            // The state advances before the overlap test, so even a locus that is skipped moves
            // the writer into the feature phase and blocks a later WriteHeader.
            state = State.FeatureWritten;

            var result = new StringBuilder();
            if (!sourceSpan.Overlaps(locus.Span))
            {
                return;
            }

            var geneQualifiers = string.Empty;

            // Write gene overview feature.
            if (!string.IsNullOrEmpty(locus.Name))
            {
                result.Append(FormatFeature("gene", new[] { locus.Span }, sourceSpan));
                // The gene qualifier text is kept and repeated under every mRNA and CDS feature of
                // this locus. It stays empty when the locus has no name.
                geneQualifiers = FormatQualifier("gene", locus.Name);
                result.Append(geneQualifiers);
            }

            // Each gene's shared qualifiers exclude the translation, which is written only once,
            // under the CDS.
            foreach (var gene in locus.Genes)
            {
                if (!sourceSpan.Overlaps(gene.Coords.Span))
                {
                    continue;
                }

                // Compose list of extended qualifiers for additional features: mRNA and CDS.
                var geneQual = geneQualifiers + FormatQualifiers(gene.Qualifiers.Where(q => q.Key != TranslationKey));

                // mRNA is written only when the gene span differs from the CDS span. A gene whose
                // span equals its CDS span gets just a CDS feature.
                if (!gene.Coords.Span.Equals(gene.Coords.CdsSpan))
                {
                    result.Append(FormatFeature("mRNA", gene.Coords.Exons, sourceSpan));
                    result.Append(geneQual);
                }

                if (sourceSpan.Overlaps(gene.Coords.CdsSpan))
                {
                    result.Append(FormatFeature("CDS", gene.Coords.CdsExons, sourceSpan));
                    result.Append(geneQual);

                    // Write translation pair of the last feature + qualifiers.
                    var translationPair = gene.Qualifiers.FirstOrDefault(q => q.Key == TranslationKey);
                    // FirstOrDefault on a KeyValuePair yields a pair with a null Key when nothing
                    // matches, so a null Key means no translation was supplied.
                    if (translationPair.Key != null)
                    {
                        result.Append(FormatQualifier(translationPair));
                    }
                }
            }

            textWriter.Write(result.ToString()); // note that writing data by parts is less efficient than by merging the parts into a single string
        }

        /// <summary>
        /// Writes one feature from raw intervals clipped to region. It follows the same state rules
        /// as the locus overload, and qualifiers can follow through WriteQualifier.
        /// </summary>
        public void WriteFeature(
            string featureName,
            IEnumerable<IntervalStruct> location,
            IntervalStruct region)
        {
            if (state < State.HeaderWritten)
            {
                throw new InvalidOperationException("Unable to write feature before header.");
            }

            if (state > State.FeatureWritten)
            {
                throw new InvalidOperationException("Unable to write feature after sequence.");
            }

            state = State.FeatureWritten;
            textWriter.Write(FormatFeature(featureName, location, region));
        }

        /// <summary>
        /// Sequence supplied in a small fixed-size chunks.
        /// </summary>
        public void WriteSequence(string sequence)
        {
            if (state < State.HeaderWritten)
            {
                throw new InvalidOperationException("Unable to write sequence before header.");
            }

            if (state > State.SequenceWritten)
            {
                throw new InvalidOperationException(
                    "Unable to write sequence after end of sequence marker.");
            }

            // The first chunk writes the ORIGIN line and enters SequenceWritten. Later chunks skip
            // straight to the bases.
            if (state < State.SequenceWritten)
            {
                textWriter.Write("ORIGIN\n");
                state = State.SequenceWritten;
            }

            // The running base count is the start position, so numbering continues across calls.
            // For example, after 57 bases, the next chunk first completes the group ending at base
            // 60.
            textWriter.Write(FormatSequence(sequence, sequenceLength));
            sequenceLength += sequence.Length;
        }

        public void WriteCompleteSequence(Func<IntervalStruct, string> sequenceLoader)
        {
            // 1,200,000 bases is a multiple of both 10 and 60. When the loader returns the
            // requested length, each chunk after the first starts a fresh numbered line.
            const int SequenceChunk = 12000 * 100;

            // The span is inclusive. For example, span 0..2,499,999 loads 0..1,199,999, then
            // 1,200,000..2,399,999, then 2,400,000..2,499,999.
            for (var pos = sourceSpan.Left; pos <= sourceSpan.Right; pos += SequenceChunk)
            {
                var end = Math.Min(pos + SequenceChunk - 1, sourceSpan.Right);
                var sequence = sequenceLoader(new IntervalStruct(pos, end));
                WriteSequence(sequence);
            }
        }

        /// <summary>
        /// Appends a qualifier line under the most recent feature, with the same state rules as
        /// feature writing.
        /// </summary>
        public void WriteQualifier(string qualifierName, string qualifierValue)
        {
            if (state < State.HeaderWritten)
            {
                throw new InvalidOperationException("Unable to write feature before header.");
            }

            if (state > State.FeatureWritten)
            {
                throw new InvalidOperationException("Unable to write feature after sequence.");
            }

            state = State.FeatureWritten;
            textWriter.Write(FormatQualifier(qualifierName, qualifierValue));
        }

        public void WriteEnd()
        {
            if (state >= State.EndWritten)
            {
                throw new InvalidOperationException("End of sequence marker has been written already.");
            }

            // A sequence block ends without a newline, so one is added before "//". Feature and
            // header text already end with a newline.
            if (state >= State.SequenceWritten)
            {
                textWriter.Write('\n');
            }

            state = State.EndWritten;
            textWriter.Write("//\n");
            textWriter.Flush();
        }
        #endregion

        #region Low-level API

        /// <summary>
        /// Formats feature section of GenBank output file.
        /// </summary>
        private static string FormatFeature(
            string feature,
            IEnumerable<IntervalStruct> location,
            IntervalStruct region)
        {
            // The location is wrapped at 58 characters, preferring commas. The feature key goes at
            // column 5 and the location at column 21.
            var lines = WrapSplit(LocationToText(location, region), 58, ',');
            return FormatParagraph(feature, lines, 5, 21);
        }

        private static string FormatQualifiers(IEnumerable<KeyValuePair<string, string>> qualifiers)
        {
            var result = qualifiers.ToList();
            // An ordinal sort on the key makes qualifier order independent of input order and
            // culture.
            result.Sort((x, y) => string.Compare(x.Key, y.Key, StringComparison.Ordinal));

            var buffer = new StringBuilder();
            foreach (var qualifier in result)
            {
                buffer.Append(FormatQualifier(qualifier));
            }

            return buffer.ToString();
        }

        private static string FormatQualifier(string qualifier, string value)
        {
            return FormatQualifier(new KeyValuePair<string, string>(qualifier, value));
        }

        private static string FormatQualifier(KeyValuePair<string, string> qualifier)
        {
            // Qualifier text breaks at spaces or tabs. The empty caption leaves every line
            // indented to column 21.
            var lines = WrapSplit(QualifierToText(qualifier), 58, ' ', '\t');
            return FormatParagraph(string.Empty, lines, 5, 21);
        }

        /// <summary>
        /// position is the count of bases already written. Bases go in groups of ten separated by a
        /// space, six groups per line, and each line starts with its 1-based first position
        /// right-aligned in nine characters. For example, position 0 with 25 bases gives "        1
        /// ACGTACGTAC GTACGTACGT ACGTA".
        /// </summary>
        private static string FormatSequence(string sequence, int position)
        {
            var result = new StringBuilder();
            var fromIndex = 0;

            if (position % 10 > 0)
            {
                // This finishes a group left partly filled by the previous chunk, with no leading
                // space. Taking the minimum with the length covers a chunk too short to complete
                // the group.
                var numToticks = Math.Min(10 - (position % 10), sequence.Length);
                result.Append(sequence.Substring(0, numToticks));
                position += numToticks;
                fromIndex += numToticks;
            }

            while (fromIndex < sequence.Length)
            {
                if (position % 60 == 0)
                {
                    // No newline goes before the first numbered line, because the ORIGIN line
                    // already ended with one.
                    if (position > 0)
                    {
                        result.Append('\n');
                    }

                    result.Append($"{position + 1,9}");
                }

                result.Append(' ');
                var length = Math.Min(10, sequence.Length - fromIndex);
                result.Append(sequence.Substring(fromIndex, length));
                position += length;
                fromIndex += length;
            }

            return result.ToString();
        }

        private static string QualifierToText(KeyValuePair<string, string> qualifier)
        {
            var value = qualifier.Value ?? string.Empty;

            // Values that parse as a long are written bare, for example /codon_start=1. Others are
            // quoted with inner quotes doubled, so ab"c becomes "ab""c". A null value becomes "".
            if (!long.TryParse(value, out _))
            {
                value = '\"' + value.Replace("\"", "\"\"") + '\"';
            }

            return '/' + qualifier.Key + '=' + value;
        }

        private static string LocationToText(IEnumerable<IntervalStruct> location, IntervalStruct region)
        {
            if (!region.IsValid)
            {
                // Without a valid region, one starting at 0 is used, so coordinates print as
                // interval.Left+1, unshifted.
                region = new IntervalStruct(0, 1000_000_000);
            }

            var buffer = new StringBuilder();

            var length = 0;
            var direct = true;

            foreach (var interval in location)
            {
                if (!region.Overlaps(interval))
                {
                    // Skip exons not overlapping with the reported region.
                    continue;
                }

                // Each interval is clipped to the region, and a clipped end is marked with '<' or
                // '>'. For example, region 100..199 and interval 80..150 give "<1..51".
                var exonBegin = Math.Max(region.Left, interval.Left);
                var exonEnd = Math.Min(region.Right, interval.Right);

                if (exonBegin != interval.Left)
                {
                    buffer.Append('<');
                }

                buffer.Append($"{exonBegin - region.Left + 1}..");

                if (exonEnd != interval.Right)
                {
                    buffer.Append('>');
                }

                buffer.Append($"{exonEnd - region.Left + 1}");

                buffer.Append(',');

                // The strand comes from the last overlapping interval. The whole location is
                // wrapped in complement() when that interval is not direct.
                direct = interval.IsDirect;

                length++;
            }

            if (buffer.Length > 0)
            {
                // Removes the trailing comma left by the loop.
                buffer.Length--;
            }

            // A single interval prints bare. Any other count is wrapped in join().
            var result = length == 1 ? buffer.ToString() : $"join({buffer})";

            if (!direct)
            {
                result = "complement(" + result + ")";
            }

            return result;
        }

        private static string FormatHeader(string caption, string text)
        {
            var lines = WrapSplit(text, 67, ' ', '\t');
            // Header captions start at column 0, and text starts at column 12, wrapped at 67
            // characters.
            return FormatParagraph(caption, lines, 0, 12);
        }

        private static string FormatParagraph(
            string caption,
            List<string> text,
            int captionIndent,
            int textIndent)
        {
            // The caption must leave at least one space before the text column. For example, "
            // ORGANISM" is 10 characters and fits before column 12.
            if (captionIndent + caption.Length + 1 > textIndent)
            {
                throw new ArgumentException("Caption is too long");
            }

            var result = new StringBuilder();
            result.Append(' ', captionIndent);
            result.Append(caption);
            // Pads the caption out to the text column, so the first text line aligns with the
            // continuation lines.
            result.Append(' ', textIndent - captionIndent - caption.Length);
            if (text.Count > 0)
            {
                result.Append(text[0]);
            }

            result.Append('\n');

            for (var i = 1; i < text.Count; i++)
            {
                result.Append(' ', textIndent);
                result.Append(text[i]);
                result.Append('\n');
            }

            return result.ToString();
        }

        private static List<string> WrapSplit(string text, int width, params char[] delimiters)
        {
            // Empty entries are removed, so blank lines and CR/LF pairs never produce empty output
            // lines.
            var result = new List<string>(16);

            // firstly split text per line
            var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // secondly wrap split each line per width
            foreach (var line in lines)
            {
                WrapSplitSingleLine(result, line, width, delimiters);
            }

            return result;
        }

        /// <summary>
        /// Wraps single line of a text into paragraph by using preferred delimiters.
        /// </summary>
        private static void WrapSplitSingleLine(
            List<string> result,
            string text,
            int width,
            char[] delimiters)
        {
            var leftMargin = 0;

            while (true)
            {
                // Skip leading spaces.
                while (leftMargin < text.Length && IsSpace(text[leftMargin]))
                {
                    leftMargin++;
                }

                if (leftMargin == text.Length)
                {
                    break;
                }

                // The candidate line is at most width characters, or whatever remains of the text.
                var rightMargin = leftMargin + Math.Min(width, text.Length - leftMargin);

                // A delimiter break is sought only when the rest does not fit. Otherwise the
                // remainder is emitted whole.
                if (rightMargin < text.Length)
                {
                    // Now try to split text by the preferred character to prettify results.

                    // index of delimiter that is the leftmost of all candidates.
                    var breakIndex = text.LastIndexOfAny(delimiters, rightMargin - 1, rightMargin - leftMargin);
                    // The backward search covers only the current window. When it finds a
                    // delimiter, the line ends just after it, so with a comma at index 40 the line
                    // keeps indices 0..40. With no delimiter, the text is cut hard at width.
                    if (breakIndex >= 0)
                    {
                        // Include the delimiter that we hit to result to save spaces for indent.
                        // Next line will begin right after the delimiter.
                        rightMargin = breakIndex + 1;
                    }
                }

                // The next line starts right after the break point. Trailing spaces are trimmed
                // only from the emitted piece, and leading spaces of the next piece are skipped at
                // the loop's top.
                var nextLeftMargin = rightMargin;

                // Eliminate trailing spaces.
                while (rightMargin > leftMargin && IsSpace(text[rightMargin - 1]))
                {
                    rightMargin--;
                }

                result.Add(text.Substring(leftMargin, rightMargin - leftMargin));

                // Continue the loop with the calculated left margin...
                leftMargin = nextLeftMargin;
            }
        }

        private static bool IsSpace(char c)
        {
            // Only space and tab count as blanks here. Other whitespace is kept in the output.
            return c == ' ' || c == '\t';
        }

        #endregion
    }
}
