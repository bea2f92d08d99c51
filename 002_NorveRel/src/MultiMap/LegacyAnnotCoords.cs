/*
 * Stores the coordinates for one pair of tracks as tagged, versioned binary blocks and reads them
 * back. A block is two track ids followed by a list of integer points. The one registered format,
 * version 1, writes both ids, then all X values and all Y values as two separate GZip-compressed,
 * length-prefixed integer lists. The static constructor builds one codec and exposes three
 * delegates. Compress encodes a block. ReadHeader decodes only the ids and returns an empty point
 * list. Decompress also fills in the points.
 */
using NorveRel.Common;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace NorveRel.MultiMap
{
    public class LegacyAnnotCoordsBlock
    {
        public Qualara.Db.NumId FromTrackId;
        public Qualara.Db.NumId ToTrackId;
        public IList<Point> Points;


        public LegacyAnnotCoordsBlock(Qualara.Db.NumId fromTrackId, Qualara.Db.NumId toTrackId, IList<Point> points)
        {
            FromTrackId = fromTrackId;
            ToTrackId = toTrackId;
            Points = points;
        }

        public LegacyAnnotCoordsBlock()
        {
        }

        /// <summary>
        /// Returns a new list with X and Y swapped in each point, e.g. (3, 7) becomes (7, 3), and
        /// leaves the input list unchanged.
        /// </summary>
        public static IList<Point> FlipPoints(IList<Point> points)
        {
            return points.Select(pt => new Point(pt.Y, pt.X)).ToList();
        }
    }

    public class LegacyAnnotCoordsCodec : Qualara.IO.Block.CodecSelector<LegacyAnnotCoordsBlock>
    {
        public const string TAG = "LAC!";
        public const Int32 VERSION_SIMPLE = 1;
        /// <summary>
        /// The header decoder reads both track ids from a stream limited to this many bytes from
        /// the offset, so the two serialized ids must fit within it.
        /// </summary>
        public const int HEADER_LENGTH_BYTES = 16;

        public static readonly Func<LegacyAnnotCoordsBlock, byte[]> Compress;
        public static readonly Func<byte[], LegacyAnnotCoordsBlock> Decompress;
        public static readonly Func<byte[], LegacyAnnotCoordsBlock> ReadHeader;

        public LegacyAnnotCoordsCodec()
            : base(TAG)
        {
            RegisterCodec(
                VERSION_SIMPLE,
                block =>
                {
                    using (var ms = new MemoryStream())
                    {
                        Qualara.IO.SerializationUtils.WriteNumId(ms, block.FromTrackId);
                        Qualara.IO.SerializationUtils.WriteNumId(ms, block.ToTrackId);
                        // A null point list is written as two empty compressed lists. The layout
                        // stays the same, and decoding gives a block with zero points.
                        if (block.Points == null)
                        {
                            var emptyList = ListCompressor.Compress(new List<int>(), Qualara.IO.Block.CompressionFormat.GZip);
                            Qualara.IO.SerializationUtils.WriteBytesWithLengthPrefix(ms, emptyList);
                            Qualara.IO.SerializationUtils.WriteBytesWithLengthPrefix(ms, emptyList);
                        }
                        else
                        {
                            // X and Y values go into separate lists in the same point order, and
                            // decoding pairs them again by position.
                            Qualara.IO.SerializationUtils.WriteBytesWithLengthPrefix(ms, ListCompressor.Compress(block.Points.Select(p => p.X), Qualara.IO.Block.CompressionFormat.GZip));
                            Qualara.IO.SerializationUtils.WriteBytesWithLengthPrefix(ms, ListCompressor.Compress(block.Points.Select(p => p.Y), Qualara.IO.Block.CompressionFormat.GZip));
                        }
                        ms.Flush();
                        return ms.ToArray();
                    }
                },
                (nucs, bytes, offset) =>
                {
                    // The header decoder gives the block a new empty list, which the payload
                    // decoder then appends to.
                    using (var ms = new MemoryStream(bytes, offset, HEADER_LENGTH_BYTES))
                    {
                        return new LegacyAnnotCoordsBlock(Qualara.IO.SerializationUtils.ReadNumId(ms), Qualara.IO.SerializationUtils.ReadNumId(ms), new List<Point>());
                    }

                },
                (nucs, block, bytes, offset) =>
                {
                    // The payload is read in the order it was written: the X list first, then the
                    // Y list.
                    using (var ms = new MemoryStream(bytes))
                    {
                        ms.Seek(offset, SeekOrigin.Begin);
                        // reads all
                        using (var xsIter = ListCompressor.Decompress<Int32>(Qualara.IO.SerializationUtils.ReadBytesWithLengthPrefix(ms)).GetEnumerator())
                        using (var ysIter = ListCompressor.Decompress<Int32>(Qualara.IO.SerializationUtils.ReadBytesWithLengthPrefix(ms)).GetEnumerator())
                        {
                            // The X list drives the loop, so the number of points decoded is the
                            // number of X values.
                            while (xsIter.MoveNext())
                            {
                                ysIter.MoveNext();
                                // Points are appended to the list the block already holds, so the
                                // block passed in must have a non-null list, as the header decoder
                                // provides.
                                block.Points.Add(new Point(xsIter.Current, ysIter.Current));
                            }
                        }
                        return block;
                    }
                },
                headerLengthBytes: HEADER_LENGTH_BYTES);

            // Version 1 with GZip compression is set as the codec's default.
            SetDefaults(
                VERSION_SIMPLE,
                Qualara.IO.Block.CompressionFormat.GZip);
        }

        static LegacyAnnotCoordsCodec()
        {
            var codec = new LegacyAnnotCoordsCodec();
            Compress = codec.BuildPreferredCompressor();
            // The payload decompressor reads the whole block, points included.
            var tileDecompressor = codec.BuildDecompressor(decodePayload: true);
            Decompress = bytes => tileDecompressor(0, bytes);
            // The header decompressor skips the payload, for header-only reads.
            var headerDecompressor = codec.BuildDecompressor(decodePayload: false);
            ReadHeader = bytes => headerDecompressor(0, bytes);
        }
    }

}
