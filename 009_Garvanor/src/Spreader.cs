/*
 * Moves item labels apart so that none overlap, working down the list in order. Each item starts
 * as its own block: a span of labelSize rows at its label position, kept no higher than row 7.
 * ArrangeItems alternates MergeBlocks, which joins neighbouring blocks whose spans touch, with
 * SpreadBlocks, which recentres each multi-item block on its old span at its combined height. This
 * repeats until a pass merges nothing or 20 passes have run. The blocks list is compacted in
 * place, and numBlocks counts its live front part for all three methods; last, each block's items
 * are stacked from its top at labelSize steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvanor.Elements;

namespace Garvanor
{
    /// <summary>
    /// Spread lists of objects that contain labels.
    /// Used in both sequence and map views.
    /// </summary>
    public class Spreader<T> where T : ILabelElement
    {
        /// <summary>
        /// A run of consecutive items, StartIndex to EndIndex, occupying the inclusive rows Top to
        /// Bottom.
        /// </summary>
        private class Block
        {
            public int StartIndex;
            public int EndIndex;
            public int Top;
            public int Bottom;
            /// <summary>
            /// The height the block asks for when SpreadBlocks recentres it; merging adds the other
            /// block's current height to it.
            /// </summary>
            public int DesiredHeight;
            public int Count;

            /// <summary>
            /// Smallest top row allowed; the constructor and SpreadBlocks raise any smaller top to
            /// this value.
            /// </summary>
            public const int TOPOFFSET = 7;

            public int Height => Bottom - Top + 1;

            public Block(int startIndex, int endIndex, int top, int height)
            {
                StartIndex = startIndex;
                EndIndex = endIndex;

                if (top < TOPOFFSET)
                {
                    top = TOPOFFSET;
                }

                Top = top;
                Bottom = top + height - 1;
                DesiredHeight = height;
                Count = endIndex - startIndex + 1;
            }

            public bool Overlaps(Block other)
            {
                // True when the two inclusive spans share a row: 10..19 and 15..24 overlap, while
                // 10..19 and 20..29 do not.
                return other.Top > Top ? other.Top <= Bottom : Top <= other.Bottom;
            }

            public void MergeWith(Block other)
            {
                // Example: a 10..19 block merged with 15..24 gets DesiredHeight 20, span 10..24
                // and Count 2.
                DesiredHeight += other.Height;
                Count += other.Count;
                Top = Math.Min(Top, other.Top);
                Bottom = Math.Max(Bottom, other.Bottom);
                StartIndex = Math.Min(StartIndex, other.StartIndex);
                EndIndex = Math.Max(EndIndex, other.EndIndex);
            }

            public override string ToString()
            {
                return string.Format("[{0}..{1} : {2} pieces]", Top, Bottom, Count);
            }

        }

        private readonly IList<T> items;
        private int numBlocks;
        private readonly int labelSize;

        private const int N_MAX_ITERATIONS = 20;

        public Spreader(IList<T> items, int labelSize)
        {
            // When no item has a label, items stays null and ArrangeItems does nothing.
            if (items.Any(i => i.HasLabel))
            {
                this.items = items;
                this.labelSize = labelSize;
            }
        }

        public void ArrangeItems()
        {
            if (items == null)
            {
                return;
            }

            List<Block> blocks = new List<Block>(items.Count);

            for (int i = 0; i < items.Count; i++)
            {
                T item = items[i];
                // The label is reset before its position is read as the block's starting top.
                item.ResetLabel();
                Block block = new Block(i, i, (int)item.LabelPosition, labelSize);
                blocks.Add(block);
            }

            numBlocks = blocks.Count;
            // The first pass only merges; later passes spread then merge, so blocks grow until
            // none touch or the pass limit is reached, after which blocks stay where they are.
            for (int rc = 0; rc < N_MAX_ITERATIONS; rc++)
            {
                if (rc > 0)
                {
                    SpreadBlocks(blocks);
                }

                int n = MergeBlocks(blocks);
                if (n == 0)
                {
                    break;
                }
            }

            // Only the first numBlocks entries are live after merging; within a block, items get
            // top, top + labelSize and so on, in list order.
            for (int i = 0; i < numBlocks; i++)
            {
                Block block = blocks[i];
                if (block.Count > 0)
                {
                    int pos = block.Top;
                    for (int j = block.StartIndex; j <= block.EndIndex; j++)
                    {
                        T item = items[j];
                        item.LabelPosition = pos;
                        pos += labelSize;
                    }
                }
            }
        }

        private void SpreadBlocks(IList<Block> blocks)
        {
            if (blocks.Count < 1)
            {
                return;
            }
            for (int i = 0; i < numBlocks; i++)
            {
                Block block = blocks[i];
                if (block.Count > 1)
                {
                    // Recentres the block on its current span: a 10..24 span with DesiredHeight 20
                    // gets top (24 + 10 - 20) / 2 = 7, so it becomes 7..26.
                    block.Top = (block.Bottom + block.Top - block.DesiredHeight) / 2;
                    block.Bottom = block.Top + block.DesiredHeight - 1;
                }

                if (block.Top < Block.TOPOFFSET)
                {
                    block.Top = Block.TOPOFFSET;
                    block.Bottom = block.Top + block.DesiredHeight - 1;
                }
            }
        }

        private int MergeBlocks(IList<Block> blocks)
        {
            if (blocks.Count < 2)
            {
                return 0;
            }

            Block prev = blocks[0];
            // The first block's DesiredHeight is reset to its current span height before anything
            // is merged into it.
            prev.DesiredHeight = prev.Height;

            int numMerges = 0;

            for (int i = 1; i < numBlocks; i++)
            {
                Block curr = blocks[i];
                if (prev.Overlaps(curr))
                {
                    prev.MergeWith(curr);
                }
                else
                {
                    // Finished blocks are written back to the front of the list, so numMerges
                    // counts the blocks kept so far.
                    blocks[numMerges] = prev;
                    prev = curr;
                    numMerges++;
                }
            }

            blocks[numMerges] = prev;
            numMerges++;

            // Returns how many blocks vanished this pass; zero ends the loop in ArrangeItems.
            int reduction = numBlocks - numMerges;
            numBlocks = numMerges;
            return reduction;
        }
    }
}
