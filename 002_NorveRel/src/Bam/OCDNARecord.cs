/*
 * Renders one SamRecord against its reference sequence as a text alignment. The output is a header
 * with both ids, lengths and identity, followed by blocks of query line, match line and subject
 * line. ToOCDNAText and GetWholeLine both take their rows from an AlignmentRender. That render is
 * built on first use from the reference, the record's POS, its SEQ and its match blocks, and is
 * then reused. Reverse-strand records use the reversed row methods.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace NorveRel.Bam
{
    public class OCDNARecord
    {
        private readonly string referenceSeq;
        private readonly int referenceStart;
        private const string QUERY_HEADER = "Query: ";
        private const string SBJCT_HEADER = "Sbjct: ";
        private readonly SamRecord samRecord;
        private AlignmentRender _alignmentRender;

        public SamRecord SamRecord
        {
            get { return samRecord; }
        }
        /// <summary>
        /// Created on first access and reused by every later call on this instance.
        /// </summary>
        private AlignmentRender AlignmentRender
        {
            get
            {
                if(_alignmentRender == null)
                {
                    var alignmentMatch = samRecord.GetMatches();
                    _alignmentRender = new AlignmentRender(referenceSeq, referenceStart, samRecord.SEQ, 1, alignmentMatch);
                }
                return _alignmentRender;
            }
        }
        /// <summary>
        /// Default number of alignment columns per block, used when ToOCDNAText gets a width of
        /// zero or less.
        /// </summary>
        public int Width = 60;
        public OCDNARecord(SamRecord samEntry, string referenceSeq)
        {
            this.samRecord = samEntry;
            this.referenceSeq = referenceSeq;
            referenceStart = samRecord.POS;
        }
        public string ToOCDNAText(int width = 0)
        {
            if (width <= 0)
            {
                width = Width;
            }
            var sb = new StringBuilder();
            // Both ids are left-padded to the longer one so the header values line up. The top
            // length is the summed CIGAR length and the bottom length is SEQ's length.
            var maxIdLen = Math.Max(samRecord.MapName.Length, samRecord.TranscriptID.Length);
            sb.AppendLine(string.Format("top_id: {0} len: {1}", samRecord.MapName.PadLeft(maxIdLen), samRecord.CigarLength));
            sb.AppendLine(string.Format("bot_id: {0} len: {1}", samRecord.TranscriptID.PadLeft(maxIdLen), samRecord.SEQ.Length));
            sb.AppendLine("identity: " + samRecord.GetIdentity().ToString("F", CultureInfo.InvariantCulture) );
            sb.AppendLine("");

            var alignmentRender = AlignmentRender;
            var i = 0;
            // Width in digits of the largest printed position. For example, referenceStart 100
            // with a 5000-base reference gives 5101, so positions are padded to 4 characters.
            var maxPad = string.Format("{0}", referenceStart + 1 + referenceSeq.Length).Length;
            var maxLen = Math.Max(QUERY_HEADER.Length, SBJCT_HEADER.Length);
            var queryPad = QUERY_HEADER.PadRight(maxLen);
            var sbjctPad = SBJCT_HEADER.PadRight(maxLen);
            try
            {
                while (i < alignmentRender.Length)
                {
                    // top
                    var top = samRecord.IsReverse 
                        ? alignmentRender.GetTopAlignmentReversed(i, width) 
                        : alignmentRender.GetTopAlignment(i, width);
                    // bottom
                    var bottom = samRecord.IsReverse 
                        ? alignmentRender.GetBottomAlignmentReversed(i, width) 
                        : alignmentRender.GetBottomAlignment(i, width);
                    // The match line covers only the shorter of the two rows.
                    var maxLineLen = Math.Min(top.Line.Length, bottom.Line.Length);
                    var matchLine = "";
                    for (var j = 0; j < maxLineLen; j++)
                    {
                        var c1 = top.Line[j];
                        var c2 = bottom.Line[j];
                        // Letters are compared case-insensitively by shifting any character above
                        // 'Z' down by 32, so 'a' (97) matches 'A' (65).
                        if (c1 > 'Z')
                        {
                            // uppercase  
                            c1 = (char) (c1 - 32);
                        }
                        if (c2 > 'Z')
                        {
                            // uppercase  
                            c2 = (char) (c2 - 32);
                        }
                        matchLine += (c1 == c2 ? '|' : ' ');
                    }
                    // print results
                    sb.Append(queryPad);
                    // A negative Start marks a row with no position, which is printed as blank
                    // padding with no end number.
                    if (top.Start >= 0)
                    {
                        sb.Append(top.Start.ToString().PadLeft(maxPad) ?? "");
                    }
                    else
                    {
                        sb.Append(new string(' ', maxPad));
                    }
                    sb.Append(" " + top.Line);
                    if (top.Start >= 0)
                    {
                        sb.AppendLine($" {top.End}");
                    }
                    else
                    {
                        sb.AppendLine();
                    }
                    // Indented by the position width, the header width and one space, so each '|'
                    // sits under the pair it marks.
                    sb.AppendLine(new string(' ', maxPad + maxLen) + " " + matchLine);
                    sb.Append(sbjctPad);
                    if (bottom.Start >= 0)
                    {
                        sb.Append(bottom.Start.ToString().PadLeft(maxPad) ?? "");
                    }
                    else
                    {
                        sb.Append(new string(' ', maxPad));
                    }
                    sb.Append(" " + bottom.Line);
                    if (bottom.Start >= 0)
                    {
                        sb.AppendLine($" {bottom.End}");
                    }
                    else
                    {
                        sb.AppendLine();
                    }
                    // next section
                    i += width;
                    if (i < alignmentRender.Length)
                    {
                        sb.AppendLine();
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from the render ends the loop but keeps the text built so far, with
                // the message appended.
                sb.AppendLine(e.Message ?? "");
            }
            return sb.ToString();
        }

        public string GetHeader()
        {
            return ">" + samRecord.TranscriptID + " in " + samRecord.MapName + ", CIGAR:" + samRecord.CIGAR + " " + (samRecord.IsReverse ? "Reverse" : "");
        }

        /// <summary>
        /// Returns one row as a single line by requesting the whole render length from position 0.
        /// The top flag selects the top row; otherwise the bottom row is returned.
        /// </summary>
        public string GetWholeLine(bool top)
        {
            var alignmentRender = AlignmentRender;
            AlignmentLine first;
            if (top)
            {
                first = samRecord.IsReverse 
                    ? alignmentRender.GetTopAlignmentReversed(0, alignmentRender.Length) 
                    : alignmentRender.GetTopAlignment(0, alignmentRender.Length);
            }
            else
            {
                first = samRecord.IsReverse 
                    ? alignmentRender.GetBottomAlignmentReversed(0, alignmentRender.Length) 
                    : alignmentRender.GetBottomAlignment(0, alignmentRender.Length);
            }
            return first.Line;
        }
    }
}
