using System;
using Qualara.Common;

namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
    /// <summary>
    /// A position on one of the maps (chromosomes) of a BBI file: the map's index and a position
    /// on it. Positions order by map index, then by position.
    /// </summary>
    public struct IndexedMapPosition : IComparable, IComparable<IndexedMapPosition>, IEquatable<IndexedMapPosition>
    {
        public int Index { get; }
        public int Position { get; }

        public IndexedMapPosition(int index, int position)
        {
            Index = index;
            Position = position;
        }

        public int CompareTo(IndexedMapPosition other)
        {
            var c = Index.CompareTo(other.Index);
            return c != 0 ? c : Position.CompareTo(other.Position);
        }

        public int CompareTo(object obj)
        {
            return CompareTo((IndexedMapPosition) obj);
        }

        public bool Equals(IndexedMapPosition other)
        {
            return Index == other.Index && Position == other.Position;
        }

        public override bool Equals(object obj)
        {
            return obj is IndexedMapPosition && Equals((IndexedMapPosition) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Index * 397) ^ Position;
            }
        }

        public override string ToString()
        {
            return $"{Index}:{Position}";
        }
    }

    /// <summary>
    /// A region on the map with the given index, both ends inclusive.
    /// </summary>
    public class IndexedMapRegion : Interval<int>, IIndexedMapRegion
    {
        public IndexedMapRegion(int index, int start, int end) : base(start, end)
        {
            Index = index;
        }

        public int Index { get; }

        public int Length => End - Start + 1;

        public override string ToString()
        {
            return $"{Index}:{Start}-{End}";
        }
    }

    /// <summary>
    /// The header of the chromosome B+ tree of a BBI file.
    /// </summary>
    public sealed class BPlusTreeHeader
    {
        public uint Magic { get; set; }
        public int BlockSize { get; set; }
        public int KeySize { get; set; }
        public int ValueSize { get; set; }
        public long ItemCount { get; set; }
        public long Reserved { get; set; }
    }

    /// <summary>
    /// A leaf entry of the chromosome B+ tree: the chromosome's name (Key), its index in the file
    /// (MapIndex), its size (InnerKey) and its order of reading (OffsetIndex).
    /// </summary>
    public class BTreeNodeValue
    {
        public int OffsetIndex { get; }
        public int MapIndex { get; }
        public string Key { get; }
        public int InnerKey { get; }

        public BTreeNodeValue(int offsetIndex, int mapIndex, string key, int innerKey)
        {
            OffsetIndex = offsetIndex;
            MapIndex = mapIndex;
            Key = key;
            InnerKey = innerKey;
        }

        public override string ToString()
        {
            return $"{Key} ({MapIndex}, {InnerKey})";
        }
    }

    /// <summary>
    /// The header of a BigWig data section.
    /// </summary>
    public sealed class BigWigItemSectionHeader
    {
        public int MapIndex { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public int Step { get; set; }
        public int Span { get; set; }
        public WigFormat Format { get; set; }
        public byte Reserved { get; set; }
        public short Count { get; set; }
    }

    public sealed partial class BbiStreamReader
    {
        /// <summary>
        /// Stands for an R+ tree node that is read from the stream only when it is expanded.
        /// </summary>
        private sealed class RTreeInternalNodeProxy : Qualara.Common.SearchTree.IRTreeInternalNodeProxy<IndexedMapPosition>
        {
            private readonly System.IO.Stream input;
            private readonly long offset;

            public RTreeInternalNodeProxy(System.IO.Stream input, long offset)
            {
                this.input = input;
                this.offset = offset;
            }

            public System.Collections.Generic.IList<Qualara.Common.SearchTree.RTreeNodeBase<IndexedMapPosition>> Expand()
            {
                var node = new BbiStreamReader(input).ReadRPlusTreeNode(offset, false);
                if (node is Qualara.Common.SearchTree.RTreeInternalNode<IndexedMapPosition> internalNode)
                {
                    return internalNode.Children;
                }

                return new System.Collections.Generic.List<Qualara.Common.SearchTree.RTreeNodeBase<IndexedMapPosition>> { node };
            }
        }
    }
}
