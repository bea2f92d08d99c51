using System;
using System.Text;
using Qualara.Common;

namespace Qualara.Blast
{
    /// <summary>
    /// A pairwise alignment: the top (query) and bottom (subject) rows with gaps as '-', the mid
    /// line between them, the spans they cover (zero-based, Start to End in their direction) and
    /// the identity in percent.
    /// </summary>
    public class Alignment
    {
        public string TopAlign { get; set; }
        public string BottomAlign { get; set; }
        public string AlignmentLine { get; set; }
        public Interval TopSpan { get; set; }
        public Interval BottomSpan { get; set; }
        public double IdentityPct { get; set; }

        /// <summary>
        /// The alignment in rows of <paramref name="width"/> columns, as a report shows it: each
        /// row's query line with its first and last one-based positions, the mid line, and the
        /// subject line. A residue covers <paramref name="topStep"/> positions of the top span
        /// (3 for a translated nucleotide row) and <paramref name="bottomStep"/> of the bottom.
        /// </summary>
        public string ToString(int topStep, int bottomStep, int width)
        {
            if (string.IsNullOrEmpty(TopAlign) || string.IsNullOrEmpty(BottomAlign))
                return "";
            var mid = AlignmentLine ?? "";
            int topPos = TopSpan.Start + 1, bottomPos = BottomSpan.Start + 1;
            int numWidth = Math.Max(Math.Max(TopSpan.Start, TopSpan.End), Math.Max(BottomSpan.Start, BottomSpan.End)).ToString().Length + 1;
            var sb = new StringBuilder();
            for (int i = 0; i < TopAlign.Length; i += width)
            {
                int len = Math.Min(width, TopAlign.Length - i);
                AppendRow(sb, "Query", TopAlign.Substring(i, len), ref topPos, topStep, TopSpan.Delta, numWidth);
                sb.Append(' ', 7 + numWidth).AppendLine(mid.PadRight(i + len).Substring(i, len).TrimEnd());
                AppendRow(sb, "Sbjct", BottomAlign.Substring(i, Math.Min(len, BottomAlign.Length - i)), ref bottomPos, bottomStep, BottomSpan.Delta, numWidth);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        private static void AppendRow(StringBuilder sb, string label, string row, ref int pos, int step, int delta, int numWidth)
        {
            int residues = 0;
            foreach (char c in row)
                if (c != '-')
                    residues++;
            if (delta == 0)
                delta = 1;
            int end = pos + (residues * step - 1) * delta;
            sb.Append(label).Append("  ").Append(pos.ToString().PadRight(numWidth)).Append(row).Append("  ").Append(end).AppendLine();
            pos = end + delta;
        }
    }
}
