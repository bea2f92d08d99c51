using Qualara.Common;
using Qualara.IO;
using Qualara.IO.Block;
using NorveRel.Common;
using NorveRel.Tiles;
using System;
using System.Collections.Generic;
using System.IO;
using Qualara.Common.ByteString;
using Qualara.Statistics;
using JetBrains.Annotations;
using System.Linq;
using Qualara.Compression;

namespace NorveRel.Bed
{
    /// <summary>
    /// One bin of BED_GRAPH_BIN_SIZE (65536) positions; negative values go to MinLines as
    /// magnitudes and others to MaxLines, each list ordered by start.
    /// </summary>
    public class BedGraphTile : BedGraphTileBase
    {
        public IList<BedRectangle> MinLines;
        public IList<BedRectangle> MaxLines;
        /// <summary>
        /// LastPos is the largest start appended so far; the fast append path depends on it.
        /// </summary>
        public int LastPos;

        /// <summary>
        /// Number of bits in the short value
        /// </summary>
        private const int SHORT_BITS = 16;

        /// <summary>
        /// Number of bits in the int value
        /// </summary>
        private const int INT_BITS = 32;

        /// <summary>
        /// Number of bits in a byte
        /// </summary>
        private const int BYTE_BITS = 8;

        public BedGraphTile()
        {
        }

        public bool Insert(BedRectangle item)
        {
            IList<BedRectangle> lines;
            var v = item.Value;
            if (v < 0)
            {
                // The stored value becomes positive; MinValue therefore holds the largest
                // magnitude among negatives, not a signed minimum.
                item.Value = v = -v;
                lines = MinLines;
                if (double.IsNaN(MinValue) || v > MinValue)
                {
                    MinValue = v;
                }
            }
            else
            {
                lines = MaxLines;
                if (double.IsNaN(MaxValue) || v > MaxValue)
                {
                    MaxValue = v;
                }
            }

            var p = item.StartNuc;

            // Insert the new read into the appropriate spot in the list
            if (lines.Count == 0 || p >= LastPos)
            {
                // Optimization: handling this case here mostly duplicates the logic
                // present in the in-list search below. The only reason to have it
                // here is that it's a very common scenario and this code is faster
                // than the full code below.
                lines.Add(item);
                // LastPos is shared by both lists and only grows, so a start at or past it is
                // at or past every start in either list.
                LastPos = Math.Max(LastPos, p);
            }
            else
            {
                // Search backwards from the end of the list to find the spot for the insert
                int i = lines.Count - 1;
                for (; i >= 0; i--)
                {
                    // Starting from the end, the loop stops at the first line that does not begin
                    // after p, so equal starts go after existing ones and stable order is kept.
                    if (p >= lines[i].StartNuc)
                    {
                        break;
                    }
                }
                // the range didn't start after lines[i] and didn't start before
                // any of lines[<i], so it must start after lines[i].
                lines.Insert(i + 1, item);
            }
            return true;
        }

        /// <summary>
        /// prepare empty tile
        /// </summary>
        public static BedGraphTile PrepareEmptyTile(int tileStartNucs)
        {
            // NaN limits mean no value yet; Insert treats NaN as replaceable by the first value.
            return new BedGraphTile
            {
                MinLines = new List<BedRectangle>(),
                MaxLines = new List<BedRectangle>(),
                LastPos = 0,
                Start = tileStartNucs,
                End = tileStartNucs + BedGraphMap.BED_GRAPH_BIN_SIZE - 1,
                MinValue = double.NaN,
                MaxValue = double.NaN
            };
        }

        /// <summary>
        /// Compress the block for memory reduction.
        /// </summary>
        /// <returns>Compressed block in byte array.</returns>
        public byte[] Compress()
        {
            using (var memStream = new MemoryStream())
            {
                // Compression method: compressed (version 3)
                memStream.WriteByte((byte)CompressionMethod.COMPRESSED_LISTS);
                memStream.Flush();
                //Combine MaxLines and negated MinLines and sort the list by start position
                var allLines = MaxLines == null ? new List<BedRectangle>() : new List<BedRectangle>(MaxLines);

                if (MinLines != null)
                {
                    // Min lines are negated back so one signed list can be split again by sign in
                    // Decompress.
                    allLines.AddRange(MinLines.Select(r => new BedRectangle(r.NucMin, r.NucMax, -r.Value)));
                }

                // The subtraction is safe from overflow because NucMin is a ushort.
                allLines.Sort((a, b) => a.NucMin - b.NucMin);

                var startList =
                    new ListCompressorWriter<int>
                    {
                        UniqueFormatData = false,
                        AdditionCompressionFormat = CompressionFormat.GZip
                    };
                var lenList =
                    new ListCompressorWriter<int>
                    {
                        AdditionCompressionFormat = CompressionFormat.GZip
                    };
                var valueList =
                    new ListCompressorWriter<double>
                    {
                        UniqueFormatData = false,
                        AdditionCompressionFormat = CompressionFormat.GZip
                    };
                foreach (var item in allLines)
                {
                    // Absolute positions are written, and Decompress subtracts tileStart to
                    // recover offsets.
                    var start = Start + item.StartNuc;
                    var end = Start + item.EndNuc;
                    startList.Add(start);
                    lenList.Add(end - start);
                    valueList.Add(item.Value);
                }
                // Decompress reads the three lists in this same order from the same stream.
                startList.SaveBinaryData(memStream);
                lenList.SaveBinaryData(memStream);
                valueList.SaveBinaryData(memStream);

                return memStream.ToArray();
            }
        }

        /// <summary>
        /// Decompress the block.
        /// </summary>
        /// <param name="tileStart">Tile start position of the block.</param>
        /// <param name="bytes">Compressed bytes of the block.</param>
        /// <returns>Decompressed block.</returns>
        public static BedGraphTile Decompress(int tileStart, byte[] bytes)
        {
            using (var compressedStream = new MemoryStream(bytes))
            {
                var compressionMethod = (CompressionMethod)compressedStream.ReadByte();
                // This is an older bit-packed layout, read but never written here.
                if (compressionMethod == CompressionMethod.DELTA_GZIP)
                {
                    using (var decompressedStream = QualaraUtil.DecompressBinaryStream(compressedStream))
                    using (var bis = new QualaraInBitStream(decompressedStream, false))
                    {
                        var last = bis.ReadBitsSigned(INT_BITS);
                        var minValue = bis.ReadDouble();
                        var maxValue = bis.ReadDouble();
                        // Read the mins
                        var minLines = ReadRectList(bis);
                        // Read the maxs
                        var maxLines = ReadRectList(bis);

                        return new BedGraphTile
                        {
                            Start = tileStart,
                            End = tileStart + BedGraphMap.BED_GRAPH_BIN_SIZE - 1,
                            LastPos = last,
                            MinLines = minLines,
                            MaxLines = maxLines,
                            MinValue = minValue,
                            MaxValue = maxValue
                        };
                    }
                }

                if (compressionMethod == CompressionMethod.COMPRESSED_LISTS)
                {
                    var pos = 0;
                    // Limits start at 0, not NaN as in a fresh tile, so an empty tile decodes with
                    // 0/0.
                    var minValue = 0.0;
                    var maxValue = 0.0;
                    var minLines = new List<BedRectangle>();
                    var maxLines = new List<BedRectangle>();

                    var startList =
                        new ListCompressorReader<int>(compressedStream);
                    var lenList =
                        new ListCompressorReader<int>(compressedStream);
                    var valueList =
                        new ListCompressorReader<double>(compressedStream);

                    // This relies on all three lists having the same count, which holds because
                    // Compress adds to them together.
                    for (int i = 0; i < startList.Count; i++)
                    {
                        pos = startList.GetValue(i);
                        var end = pos + lenList.GetValue(i);
                        var value = valueList.GetValue(i);
                        // A value of exactly 0 goes to minLines (as -0), although Insert puts zero
                        // into MaxLines.
                        if (value > 0)
                        {
                            // The ushort casts assume positions lie within the tile, below 65536
                            // offset.
                            maxLines.Add(new BedRectangle { NucMin = (ushort)(pos - tileStart), NucMax = (ushort)(end - tileStart), Value = value });
                            if (maxValue < value)
                            {
                                maxValue = value;
                            }
                        }
                        else
                        {
                            minLines.Add(new BedRectangle { NucMin = (ushort)(pos - tileStart), NucMax = (ushort)(end - tileStart), Value = -value });
                            if (minValue < -value)
                            {
                                minValue = -value;
                            }
                        }
                    }
                   
                    return new BedGraphTile
                    {
                        Start = tileStart,
                        End = tileStart + BedGraphMap.BED_GRAPH_BIN_SIZE - 1,
                        LastPos = pos,
                        MinLines = minLines,
                        MaxLines = maxLines,
                        MinValue = minValue,
                        MaxValue = maxValue
                    };
                }
                throw new ArgumentException("Unsupported compression method " +
                    compressionMethod, "bytes");
            }
        }

        /// <summary>
        /// Writes the list of rectangles to the output stream.
        /// </summary>
        /// <param name="items">items.</param>
        /// <param name="outStream">bit output stream.</param>
        private static void WriteRectList(IList<BedRectangle> items, QualaraOutBitStream outStream)
        {
            var startBitCounter = new DeltaBitDistribution(true, false);
            var lengthBitCounter = new FlatBitDistribution(false);
            if (items == null)
            {
                // A null list is written as a count of 0, so it reads back as an empty list.
                outStream.WriteBits(0, SHORT_BITS);
                return;
            }

            // The count uses 16 bits, so it must stay below 65536.
            outStream.WriteBits(items.Count, SHORT_BITS);
            if (items.Count == 0)
                return;

            foreach (var item in items)
            {
                startBitCounter.AddPoint(item.StartNuc);
                lengthBitCounter.AddPoint(item.EndNuc - item.StartNuc);
            }
            var startBits = startBitCounter.GetMaximumBits();
            var lenBits = lengthBitCounter.GetMaximumBits();
            outStream.WriteBits(startBits, BYTE_BITS);
            outStream.WriteBits(lenBits, BYTE_BITS);
            var last = -1;
            foreach (var item in items)
            {
                if (last == -1)
                {
                    outStream.WriteBits(item.StartNuc, SHORT_BITS);
                }
                else
                {
                    // The delta is taken from the previous end, not the previous start, and
                    // ReadRectList undoes it in the same way.
                    outStream.WriteBits(item.StartNuc - last, startBits);
                }
                last = item.EndNuc;
                outStream.WriteBits(item.EndNuc - item.StartNuc, lenBits);
                outStream.WriteDouble(item.Value);
            }
        }

        /// <summary>
        /// Reads the list of rectangles from the input stream.
        /// </summary>
        /// <param name="inStream">in stream.</param>
        [NotNull]
        private static IList<BedRectangle> ReadRectList(QualaraInBitStream inStream)
        {
            // ReadRectList mirrors WriteRectList field for field; the first start is absolute in
            // 16 bits and later ones are deltas from the previous end.
            var numItems = inStream.ReadBits(SHORT_BITS);
            var result = new List<BedRectangle>((int)numItems);
            if (numItems == 0)
            {
                return result;
            }

            var startBits = (int)inStream.ReadBits(BYTE_BITS);
            var lenBits = (int)inStream.ReadBits(BYTE_BITS);
            uint start = 0;
            for (int i = 0; i < numItems; i++)
            {
                uint s;
                if (i == 0)
                {
                    s = inStream.ReadBits(SHORT_BITS);
                }
                else
                {
                    var d = inStream.ReadBits(startBits);
                    s = start + d;
                }

                var l = inStream.ReadBits(lenBits);
                var value = inStream.ReadDouble();
                start = s + l;
                // Casting through ushort wraps values of 65536 and above back into the tile's
                // offset range.
                result.Add(new BedRectangle((ushort)s, (ushort)start, value));
            }
            return result;
        }

        public enum CompressionMethod : byte
        {
            NONE = 0, DELTA = 1, DELTA_GZIP = 2, COMPRESSED_LISTS = 3
        }
    }
}
