/*
 * Serializes synteny track data into a tagged, versioned byte format with a single registered
 * version, VERSION_RIBBON. The data is written column by column: first a track count, then five
 * integer columns holding each track's ids and ribbon count. After that, each track's ribbons
 * follow as four float columns, two integer columns and one string per ribbon. ReadRibbons must
 * read fields in exactly the order WriteRibbons writes them. It first builds lists of empty slots
 * sized from the counts, then fills them. The static constructor builds one instance and exposes
 * its LZ4 compressor and its decompressor as the static Compress and Decompress.
 */
using Qualara.IO;
using Qualara.IO.Block;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Common;
using NorveRel.Plate;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NorveRel.Synteny
{
    public class SyntenyCodec : CodecSelector<SyntenyTrackData>
    {
        public const string TAG = "SYNS!";
        public const CompressionFormat PREFERRED_COMPRESSION_FORMAT = CompressionFormat.LZ4;
        public const int VERSION_LEGACY = 1;
        public const int VERSION_NO_ID = 2;
        public const int VERSION_OLD = 4;
        public const int VERSION_RIBBON = 5;
        public static readonly Func<SyntenyTrackData, byte[]> Compress;
        public static readonly Func<byte[], SyntenyTrackData> Decompress;
        private static readonly SyntenyCodec instance;

        public SyntenyCodec()
            : base(TAG)
        {
            // The encoder writes to a fresh MemoryStream. The decoder wraps the bytes from offset
            // to the end of the array and reads ribbons from that position.
            RegisterCodec(VERSION_RIBBON, 
                data => {
                    using (var stream = new MemoryStream()) {
                        WriteRibbons(stream, data.Syntenys);
                        stream.Flush();
                        return stream.ToArray();
                    }
                },
                (data, bytes, offset) => {
                    using (var inputStream = new MemoryStream(bytes, offset, bytes.Length - offset)) {
                        return new SyntenyTrackData
                        {
                            Syntenys = ReadRibbons(inputStream)
                        };
                    }
                },
                0, true);
        }

        public static void WriteRibbons(Stream outputStream, IList<TrackRibbonList> ribbonsByTrack)
        {
            // A null list is written as a lone zero count, with no columns after it.
            if (ribbonsByTrack == null) {
                SerializationUtils.WriteInt32(outputStream, 0);
                return;
            }
            SerializationUtils.WriteInt32(outputStream, ribbonsByTrack.Count);
            ListInt64Compressor.Compress(outputStream, ribbonsByTrack
                .Select(t => t.FromTrackId));
            ListInt64Compressor.Compress(outputStream, ribbonsByTrack
                .Select(t => t.ToTrackId));
            ListInt64Compressor.Compress(outputStream, ribbonsByTrack
                .Select(t => t.FromMapId));
            ListInt64Compressor.Compress(outputStream, ribbonsByTrack
                .Select(t => t.ToMapId));
            // A track with null Ribbons is recorded with count 0, and the loop below writes no
            // ribbon block for it.
            ListInt64Compressor.Compress(outputStream, ribbonsByTrack
                .Select(t => t.Ribbons?.Count ?? 0));
            // For two tracks with 3 and 0 ribbons (the second a non-null empty list), each gets a
            // block: six columns of 3 values plus 3 strings, then six empty columns and no
            // strings.
            foreach (var ribbons in ribbonsByTrack
                .Select(t => t.Ribbons)) {
                if (ribbons == null) {
                    continue;
                }
                ListFloatCompressor.Compress(outputStream, ribbons.Select(r => r.FromSpan.Start), 
                    4, true);
                ListFloatCompressor.Compress(outputStream, ribbons.Select(r => r.FromSpan.End), 
                    4, true);
                ListFloatCompressor.Compress(outputStream, ribbons.Select(r => r.ToSpan.Start), 
                    4, true);
                ListFloatCompressor.Compress(outputStream, ribbons.Select(r => r.ToSpan.End), 
                    4, true);
                ListInt64Compressor.Compress(outputStream, ribbons.Select(r => r.TrackConnectorId));
                ListInt64Compressor.Compress(outputStream, ribbons.Select(r => r.ColorArgb));
                foreach (var r in ribbons) {
                    // A null display name is written as an empty string, so it reads back as empty
                    // rather than null.
                    SerializationUtils.WriteString(outputStream, r.DisplayName ?? string.Empty);
                }
            }
        }

        private static IList<TrackRibbonList> ReadEmptyLists(Stream inputStream)
        {
            var count = SerializationUtils.ReadInt32(inputStream);
            var fromTrackIds = ListInt64Compressor.Decompress<NumId>(inputStream, count);
            var toTrackIds = ListInt64Compressor.Decompress<NumId>(inputStream, count);
            var fromMapIds = ListInt64Compressor.Decompress<NumId>(inputStream, count);
            var toMapIds = ListInt64Compressor.Decompress<NumId>(inputStream, count);
            var ribbonCounts = ListInt64Compressor.Decompress<int>(inputStream, count);
            // Each track gets an array of ribbonCounts[i] null slots, which ReadRibbons fills
            // later.
            var lists = new TrackRibbonList[count];
            for (var i = 0; i < lists.Length; i++) {
                lists[i] = new TrackRibbonList(fromTrackIds[i], toTrackIds[i], fromMapIds[i], toMapIds[i],
                    new TrackConnectorRibbon[ribbonCounts[i]]);
            }
            return lists;
        }

        public static IList<TrackRibbonList> ReadRibbons(Stream inputStream)
        {
            var ribbonsByTrack = ReadEmptyLists(inputStream);
            foreach (var trackList in ribbonsByTrack) {
                // The slot count from ReadEmptyLists sets how many values each column below reads.
                var ribCount = trackList.Ribbons.Count;
                var fromStarts = ListFloatCompressor.Decompress<double>(inputStream, ribCount);
                var fromEnds = ListFloatCompressor.Decompress<double>(inputStream, ribCount);
                var toStarts = ListFloatCompressor.Decompress<double>(inputStream, ribCount);
                var toEnds = ListFloatCompressor.Decompress<double>(inputStream, ribCount);
                var connIds = ListInt64Compressor.Decompress<NumId>(inputStream, ribCount);
                var argbs = ListInt64Compressor.Decompress<int>(inputStream, ribCount);
                // The cast and the writes by index need Ribbons to be a writable list of slots,
                // like the arrays made in ReadEmptyLists.
                var ribbons = (IList<TrackConnectorRibbon>) trackList.Ribbons;
                for (var i = 0; i < ribCount; i++) {
                    // Arguments are evaluated left to right, so one string is read per ribbon, in
                    // order, after all six columns. This matches the writer, which puts the
                    // strings after the columns.
                    ribbons[i] = new TrackConnectorRibbon(connIds[i],
                        SerializationUtils.ReadString(inputStream),
                        new DoubleLightInterval(fromStarts[i], fromEnds[i]),
                        new DoubleLightInterval(toStarts[i], toEnds[i]),
                        argbs[i]);
                }
            }
            return ribbonsByTrack;
        }

        static SyntenyCodec()
        {
            // The instance must exist before Compress and Decompress are built from it.
            instance = new SyntenyCodec();
            Compress = instance.BuildCompressor(VERSION_RIBBON, CompressionFormat.LZ4);
            var baseDecompress = instance.BuildDecompressor(true);
            // Decompress always begins decoding at offset 0 of the given array.
            Decompress = bytes => baseDecompress(0, bytes);
        }
    }
}
