/*
 * Identifies one stored block by contig name, lane index and block index, and reads and writes
 * that key in a fixed binary order for the block store index.
 */
using System;
using System.IO;
using Qualara.Common.ByteString;
using JetBrains.Annotations;
using Qualara.IO;

namespace NorveRel.Common
{
    public struct IndexedBlockKey : IEquatable<IndexedBlockKey>
    {
        [NotNull]
        public readonly ByteString ContigName;
        public readonly ushort LaneIndex;
        public readonly int BlockIndex;

        public IndexedBlockKey(ByteString contigName, ushort laneIndex, int blockIndex)
        {
            ContigName = contigName;
            LaneIndex = laneIndex;
            BlockIndex = blockIndex;
        }

        public IndexedBlockKey(string contigName, ushort laneIndex, int blockIndex) :
            this(new ByteString(contigName), laneIndex, blockIndex)
        {
        }

        /// <summary>
        /// Contig names are compared as strings, so two ByteString instances with the same text
        /// give equal keys.
        /// </summary>
        public bool Equals(IndexedBlockKey other)
        {
            return string.Equals((string)ContigName, (string)other.ContigName) && 
                   LaneIndex == other.LaneIndex && BlockIndex == other.BlockIndex;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is IndexedBlockKey && Equals((IndexedBlockKey)obj);
        }

        /// <summary>
        /// The three fields are combined by multiplying by 397 and XORing in the next one, and
        /// unchecked lets the products wrap on overflow. For example, a name hashing to 1 with lane
        /// 2 and block 3 gives (1*397)^2 = 399, then (399*397)^3 = 158403^3 = 158400.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // ReSharper disable NonReadonlyMemberInGetHashCode
                int hashCode = ContigName.GetHashCode();
                hashCode = (hashCode*397) ^ LaneIndex;
                hashCode = (hashCode*397) ^ BlockIndex;
                // ReSharper restore NonReadonlyMemberInGetHashCode
                return hashCode;
            }
        }

        /// <summary>
        /// Writes the name, then the lane, then the block index; ReadKey must read in this same
        /// order.
        /// </summary>
        public static void WriteKey(Stream stream, IndexedBlockKey key)
        {
            stream.WriteByteString(key.ContigName);
            // The lane is written as two bytes, as ReadKey reads it.
            stream.WriteUInt16(key.LaneIndex);
            stream.WriteInt32(key.BlockIndex);
        }

        /// <summary>
        /// C# evaluates arguments left to right, so the three reads run in the order WriteKey wrote
        /// them.
        /// </summary>
        public static IndexedBlockKey ReadKey(Stream stream)
        {
            return new IndexedBlockKey(
                stream.ReadByteString(), 
                stream.ReadUInt16(), 
                stream.ReadInt32());
        }

        public override string ToString()
        {
            return $"[{ContigName}: Lane {LaneIndex} Block {BlockIndex}]";
        }
    }
}
