/*
 * Parses one stored transcript-to-genome alignment into the base Alignment's aligned strings,
 * spans and identity, and renders it back as wrapped text. Parse walks the input line by line: it
 * takes the header values, then glues the Query, mid and Sbjct rows of every block into three
 * equal-length strings, and keeps every line it read in RawAlignment. Render replays the header
 * part of RawAlignment and rewraps the glued strings. It recomputes each row's positions with
 * AppendRow from the zero-based spans that Parse set.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;

namespace Qualara.Blast
{
    /// <summary>
    /// A transcript aligned to the genome, read from its stored text: "top_id: NAME len: N",
    /// "bot_id: TRANSCRIPT len: M" and "identity: F" lines, a blank line, then blocks of a
    /// "Query:" row (genome), a mid line and a "Sbjct:" row (transcript), each row with its first
    /// and last one-based positions.
    /// </summary>
    public class OcdnaAlignment : Alignment
    {
        /// <summary>
        /// Group 1 is the label, 2 the first position, 3 the aligned text and 4 the last position.
        /// Exactly one whitespace character must separate the text from each number.
        /// </summary>
        private static readonly Regex ROW = new Regex(@"^(Query|Sbjct):\s+(\d+)\s(\S+)\s(\d+)\s*$");

        /// <summary>
        /// Holds the identity line's value as stored. ComputedIdentity is instead the fraction of
        /// '|' columns, from 0 to 1.
        /// </summary>
        public double RawIdentity { get; set; }
        public double ComputedIdentity { get; set; }
        public string Code { get; set; }
        public NumId GenomeDnaId { get; set; }
        public string TopName { get; set; }
        public NumId TranscriptId { get; set; }
        public bool IsTranscriptComplement { get; set; }
        /// <summary>
        /// Holds every line Parse read, blank ones included; Render prints its lines only up to the
        /// first blank one.
        /// </summary>
        public string RawAlignment { get; set; }
        public GeneCoords GeneCoords { get; set; }

        public void Parse(QualaraInFile inf)
        {
            StringBuilder raw = new StringBuilder(), top = new StringBuilder(), mid = new StringBuilder(), bottom = new StringBuilder();
            int topStart = 0, topEnd = 0, bottomStart = 0, bottomEnd = 0;
            while (inf.ReadLine() != null)
            {
                var line = inf.Line;
                raw.AppendLine(line);
                // A bot_id line sets TranscriptId only when its value parses as a NumId; otherwise
                // it reaches the row match and is ignored. The identity value is parsed in the
                // invariant culture and throws if malformed.
                if (line.StartsWith("top_id:"))
                    TopName = HeaderValue(line);
                else if (line.StartsWith("bot_id:") && NumId.TryParse(HeaderValue(line), out NumId transcriptId))
                    TranscriptId = transcriptId;
                else if (line.StartsWith("identity:"))
                    RawIdentity = double.Parse(line.Substring("identity:".Length).Trim(), CultureInfo.InvariantCulture);
                else
                {
                    var row = ROW.Match(line);
                    // Only a Query row starts a block; blank lines and a Sbjct row met on its own
                    // are skipped.
                    if (!row.Success || row.Groups[1].Value != "Query")
                        continue;
                    var seq = row.Groups[3];
                    // The first block gives the start and each later block overwrites the end, so
                    // each span runs from the first block's start to the last block's end.
                    if (top.Length == 0)
                        topStart = int.Parse(row.Groups[2].Value);
                    topEnd = int.Parse(row.Groups[4].Value);
                    top.Append(seq.Value);
                    // The mid line must directly follow its Query row; at the end of input it is
                    // taken as empty.
                    var midLine = inf.ReadLine() ?? "";
                    raw.AppendLine(midLine);
                    // The mid line is cut at the Query text's columns, after padding in case its
                    // trailing spaces were dropped. For "Query: 1 ACGT 4" the text starts at
                    // column 9, so mid columns 9 to 12 are taken, and an empty mid line gives four
                    // spaces.
                    mid.Append(midLine.PadRight(seq.Index + seq.Length).Substring(seq.Index, seq.Length));
                    var subjectLine = inf.ReadLine() ?? "";
                    raw.AppendLine(subjectLine);
                    var subject = ROW.Match(subjectLine);
                    // A Sbjct row must come right after the mid line, or parsing stops with that
                    // line's text and number.
                    if (!subject.Success || subject.Groups[1].Value != "Sbjct")
                        throw new Exceptions.QualaraBlastException("Expected a Sbjct line", subjectLine, inf.LineNumber);
                    if (bottom.Length == 0)
                        bottomStart = int.Parse(subject.Groups[2].Value);
                    bottomEnd = int.Parse(subject.Groups[4].Value);
                    bottom.Append(subject.Groups[3].Value);
                }
            }
            RawAlignment = raw.ToString();
            TopAlign = top.ToString();
            AlignmentLine = mid.ToString();
            BottomAlign = bottom.ToString();
            if (top.Length > 0)
            {
                // Stored positions are one-based, so first 1 and last 4 become Interval(0, 3).
                // With no Query rows at all, the spans and identities keep their earlier values.
                TopSpan = new Interval(topStart - 1, topEnd - 1);
                BottomSpan = new Interval(bottomStart - 1, bottomEnd - 1);
                // AlignmentLine is as long as the non-empty TopAlign, so the division is defined;
                // 3 '|' in 4 columns gives 0.75 and an IdentityPct of 75.
                ComputedIdentity = (double) AlignmentLine.Count(c => c == '|') / AlignmentLine.Length;
                IdentityPct = ComputedIdentity * 100;
            }
        }

        /// <summary>The name after the tag, before " len:".</summary>
        private static string HeaderValue(string line)
        {
            // For "bot_id: 123 len: 456" the text after the first colon is cut before " len:" and
            // trimmed, giving "123". Without " len:", the whole rest is trimmed.
            var value = line.Substring(line.IndexOf(':') + 1);
            var len = value.IndexOf(" len:", StringComparison.Ordinal);
            return (len >= 0 ? value.Substring(0, len) : value).Trim();
        }

        /// <summary>
        /// The stored header lines, then the rows wrapped at <paramref name="width"/> columns.
        /// </summary>
        public string Render(int width)
        {
            var sb = new StringBuilder();
            // Copies the header lines, dropping the '\r' of CRLF text, and stops at the first
            // blank line. A null RawAlignment yields no header lines.
            foreach (var line in (RawAlignment ?? "").Split('\n').Select(l => l.TrimEnd('\r')))
            {
                if (line.Length == 0)
                    break;
                sb.AppendLine(line);
            }
            sb.AppendLine();
            if (string.IsNullOrEmpty(TopAlign))
                return sb.ToString();
            // The pad is the digit count of the largest one-based position on either row, so the
            // numbers line up; a largest zero-based position of 1234 prints as 1235, which is 4
            // wide.
            int pad = (Math.Max(Math.Max(TopSpan.Start, TopSpan.End), Math.Max(BottomSpan.Start, BottomSpan.End)) + 1).ToString().Length;
            int topPos = TopSpan.Start + 1, bottomPos = BottomSpan.Start + 1;
            // width must be positive for the loop to advance. Each pass writes one block of up to
            // width columns, with a blank line between blocks.
            for (int i = 0; i < TopAlign.Length; i += width)
            {
                int len = Math.Min(width, TopAlign.Length - i);
                if (i > 0)
                    sb.AppendLine();
                AppendRow(sb, "Query: ", TopAlign.Substring(i, len), ref topPos, TopSpan.Delta, pad);
                // The indent is the label's 7 characters, the pad and one space, which places the
                // mid line under the row text.
                sb.Append(' ', pad + 7).Append(' ').AppendLine((AlignmentLine ?? "").PadRight(i + len).Substring(i, len));
                AppendRow(sb, "Sbjct: ", BottomAlign.Substring(i, Math.Min(len, BottomAlign.Length - i)), ref bottomPos, BottomSpan.Delta, pad);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gaps take a column but no position. With pos 11, row "AC-GT" and delta 1, it prints 11
        /// and 14 and moves pos to 15; with delta -1, pos 100 gives end 97 and next 96. A delta of
        /// 0 is taken as 1, and an all-gap row prints an end one step before pos and leaves pos
        /// unchanged.
        /// </summary>
        private static void AppendRow(StringBuilder sb, string label, string row, ref int pos, int delta, int pad)
        {
            int residues = row.Count(c => c != '-');
            if (delta == 0)
                delta = 1;
            int end = pos + (residues - 1) * delta;
            sb.Append(label).Append(pos.ToString().PadLeft(pad)).Append(' ').Append(row).Append(' ').Append(end).AppendLine();
            pos = end + delta;
        }
    }
}
