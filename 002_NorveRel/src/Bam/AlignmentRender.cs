/*
 * Lays two sequences side by side from a list of ungapped matches and renders fixed-width windows
 * of the result as text, with '-' for gaps. The constructor turns the matches into two parallel
 * block lists whose block lengths line up column for column. Each Get*Alignment call slices the
 * same columns out of one list, pastes that sequence's letters and shifts the local positions it
 * found by the sequence's absolute offset. The reversed getters count columns from the right end
 * and pass letters through a complement.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace NorveRel.Bam
{
    public class AlignmentRender
    {
        private readonly string top;
        private readonly int topAbsolutePos;
        private readonly string bottom;
        private readonly int bottomAbsolutePos;
        /// <summary>
        /// Walked in list order; only a forward jump between consecutive matches becomes a gap
        /// block.
        /// </summary>
        private readonly IList<AlignmentMatch> matches;
        private readonly bool isReversed;
        /// <summary>
        /// Parallel to bottomAlignmentBlocks: entry i of both lists covers the same columns, and
        /// StartInSeq -1 marks a run of dashes.
        /// </summary>
        private IList<AlignmentBlock> topAlignmentBlocks;
        private IList<AlignmentBlock> bottomAlignmentBlocks;

        /// <summary>
        /// Total column count, equal to the sum of block lengths in either list.
        /// </summary>
        public int Length { get; private set; }

        private struct AlignmentBlock
        {
            public int StartInSeq;
            public int Length;

            /// <summary>
            /// Gap blocks carry StartInSeq -1, so any non-negative start means letters are copied
            /// from the sequence.
            /// </summary>
            public bool IsMatched => StartInSeq >= 0;
        }

        public AlignmentRender(string top, int topAbsolutePos, string bottom, int bottomAbsolutePos, IList<AlignmentMatch> matches)
        {
            this.top = top;
            this.topAbsolutePos = topAbsolutePos;
            this.bottom = bottom;
            this.bottomAbsolutePos = bottomAbsolutePos;
            this.matches = matches;
            BuildAlignmentBlocks();
        }

        /// <summary>
        /// Example: matches top 0..4 / bottom 0..4 (length 5), then top 8..11 / bottom 5..8 (length
        /// 4). After the first, topLast and bottomLast are 5. The second adds top {5,3} against
        /// bottom {-1,3}, then the match blocks. The result is top {0,5},{5,3},{8,4}, bottom
        /// {0,5},{-1,3},{5,4} and Length 12.
        /// </summary>
        private void BuildAlignmentBlocks()
        {
            topAlignmentBlocks = new Collection<AlignmentBlock>();
            bottomAlignmentBlocks = new Collection<AlignmentBlock>();

            // -1 means no match has been seen yet, so no gap is inserted before the first match.
            int topLast = -1, bottomLast = -1;

            Length = 0;

            foreach (AlignmentMatch match in matches)
            {
                // paste gap into upper sequence
                if (topLast > 0 && match.TopStart > topLast)
                {
                    // Top residues skipped between matches stay as letters in the top row and face
                    // dashes in the bottom row.
                    int gapLength = match.TopStart - topLast;
                    topAlignmentBlocks.Add(new AlignmentBlock {StartInSeq = topLast, Length = gapLength});
                    bottomAlignmentBlocks.Add(new AlignmentBlock {StartInSeq = -1, Length = gapLength});
                    topLast += gapLength;
                    Length += gapLength;
                }

                // paste gap into lower sequence
                if (bottomLast > 0 && match.BottomStart > bottomLast)
                {
                    // The mirror case: skipped bottom residues become letters below and dashes
                    // above. Both cases can fire for one match, and the top-only block is then
                    // placed first.
                    int gapLength = match.BottomStart - bottomLast;
                    bottomAlignmentBlocks.Add(new AlignmentBlock {StartInSeq = bottomLast, Length = gapLength});
                    topAlignmentBlocks.Add(new AlignmentBlock {StartInSeq = -1, Length = gapLength});
                    bottomLast += gapLength;
                    Length += gapLength;
                }

                topAlignmentBlocks.Add(new AlignmentBlock
                {
                    StartInSeq = match.TopStart,
                    Length = match.Length
                });

                bottomAlignmentBlocks.Add(new AlignmentBlock
                {
                    StartInSeq = match.BottomStart,
                    Length = match.Length
                });

                // Next expected positions, one past each match's end.
                bottomLast = match.BottomEnd + 1;
                topLast = match.TopEnd + 1;
                Length += match.Length;
            }
        }

        /// <summary>
        /// Selects the blocks covering alignment columns [from, to), clips the first and last to
        /// the window, then pastes letters or dashes. Start is the first matched block's sequence
        /// position and End is one past the last matched block; both are -1 if the window holds
        /// only gaps. With the top list above, start 3 and length 4 give {3,2},{5,2}, so the line
        /// is top[3..7), Start 3, End 7. The bottom list gives {3,2},{-1,2}: two letters then "--",
        /// Start 3, End 5.
        /// </summary>
        private AlignmentLine getAlignment(int start, int length, IList<AlignmentBlock> blocks, string seq, bool reversed)
        {
            // A reversed window ends at start, so the caller passes a column counted back from the
            // right end.
            int from = reversed ? start - length : start;
            int to = reversed ? start : start + length;

            List<AlignmentBlock> blocksSelected = new List<AlignmentBlock>();
            int blocksPos = 0;
            foreach (AlignmentBlock block in blocks)
            {
                // Blocks lying wholly before the window are skipped but still advance blocksPos.
                if (blocksPos + block.Length > from)
                {
                    int pos = blocksPos;
                    int blockLength = block.Length;
                    int blockStartInSeq = block.StartInSeq;
                    if (pos + blockLength > to)
                        blockLength = to - pos;
                    // Trimming the front shifts the start only for letter blocks; gap blocks keep
                    // -1.
                    if (pos < from)
                    {
                        blockLength -= from - pos;
                        if (blockStartInSeq >= 0)
                            blockStartInSeq += from - pos;
                    }

                    blocksSelected.Add(new AlignmentBlock { StartInSeq = blockStartInSeq, Length = blockLength });
                }
                blocksPos += block.Length;
                // Stops once the window's end column is reached.
                if (blocksPos >= to)
                    break;
            }


            StringBuilder line = new StringBuilder();
            int lastPastedNucPos = -1, lastUnpastedNucPos = -1;
            foreach (AlignmentBlock block in blocksSelected)
            {
                string pasted = "";
                if (block.IsMatched)
                {
                    int pastedLength = block.Length;
                    // If the block runs past the end of seq, a '#' is written and only the
                    // available letters are pasted; with none left, the block becomes a single
                    // '#'.
                    if (seq.Length < block.StartInSeq + pastedLength)
                    {
                        line.Append('#');
                        pastedLength = seq.Length - block.StartInSeq;
                    }

                    if (pastedLength > 0)
                    {
                        pasted = seq.Substring(block.StartInSeq, pastedLength);
                        if (reversed)
                            pasted = EvvoLia.Sequence.Dna.Complement(pasted);

                    }
                    else
                        pasted = "#";

                    // The first matched block fixes the start. Each later one moves the end,
                    // measured with the block's full length rather than the pasted length.
                    if (lastPastedNucPos < 0) lastPastedNucPos = block.StartInSeq;
                    lastUnpastedNucPos = block.StartInSeq + block.Length;
                }
                else
                {
                    pasted = new string('-', block.Length);
                }

                // Prepending reverses the order of blocks in reversed mode, while letters inside
                // each block keep their order.
                if (reversed)
                    line.Insert(0, pasted);
                else
                    line.Append(pasted);
            }

            return new AlignmentLine
        {
            Line = line.ToString(),
            Start = reversed ? lastUnpastedNucPos : lastPastedNucPos,
            End = reversed ? lastPastedNucPos : lastUnpastedNucPos,
        };
        }

        /// <summary>
        /// Start gains topAbsolutePos. End arrives exclusive and becomes inclusive through the
        /// extra -1, and -1 values pass through unchanged. With topAbsolutePos 100, the example
        /// above gives 103..106.
        /// </summary>
        public AlignmentLine GetTopAlignment(int start, int width)
        {
            AlignmentLine a = getAlignment(start, width, topAlignmentBlocks, top, false);
            return new AlignmentLine
            {
                Line = a.Line,
                Start = a.Start >= 0 ? a.Start + topAbsolutePos : a.Start,
                End = a.End >= 0 ? a.End + topAbsolutePos - 1 : a.End,
            };
        }

        /// <summary>
        /// start counts columns back from the right end, so start 0 with width 60 covers the last
        /// 60 columns. getAlignment returns Start and End swapped in reversed mode, so here Start
        /// is the inclusive last position and End is the first.
        /// </summary>
        public AlignmentLine GetTopAlignmentReversed(int start, int width)
        {
            int totalLength = topAlignmentBlocks.Sum(t => t.Length);
            AlignmentLine a = getAlignment(totalLength - start, width, topAlignmentBlocks, top, true);
            return new AlignmentLine
            {
                Line = a.Line,
                Start = a.Start >= 0 ? a.Start + topAbsolutePos - 1 : a.Start,
                End = a.End >= 0 ? a.End + topAbsolutePos : a.End,
            };
        }

        public AlignmentLine GetBottomAlignment(int start, int width)
        {
            AlignmentLine a = getAlignment(start, width, bottomAlignmentBlocks, bottom, false);
            return new AlignmentLine
            {
                Line = a.Line,
                Start = a.Start >= 0 ? a.Start + bottomAbsolutePos : a.Start,
                End = a.End >= 0 ? a.End + bottomAbsolutePos - 1 : a.End,
            };
        }

        public AlignmentLine GetBottomAlignmentReversed(int start, int width)
        {
            int totalLength = bottomAlignmentBlocks.Sum(t => t.Length);
            // Bottom positions are mirrored around one past the last match's bottom end, which
            // needs matches to be non-empty.
            int bottomEnd = matches[matches.Count - 1].BottomEnd + 1;
            AlignmentLine a = getAlignment(totalLength - start, width, bottomAlignmentBlocks, bottom, true);
            return new AlignmentLine
            {
                Line = a.Line,
                Start = a.Start >= 0 ? bottomEnd - a.Start + bottomAbsolutePos : a.Start,
                End = a.End >= 0 ? bottomEnd - a.End + bottomAbsolutePos - 1 : a.End,
            };
        }
    }
}
