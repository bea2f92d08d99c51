/*
 * Serializes lists of marker intervals (mapping ID, marker ID, name, left and right coordinates)
 * into compact binary streams and reads them back. Every writer puts a method byte and a marker
 * count first, and DecompressBpMappings reads that header and dispatches to the matching reader,
 * including older layouts that carry no marker IDs. The SECTIONED/FLAT path adds a flags byte for
 * floating coordinates, lengths and duplicates. It writes small lists record by record and larger
 * ones as compressed blocks of names, bit-packed contents and duplicate IDs. The delta encoders
 * store the first marker in full and each later marker as differences from the one before it, with
 * a per-row bit that picks narrow or full widths, so readers must use the same field order and
 * widths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;
using Qualara.IO.Block;
using Qualara.IO.Compression;
using Qualara.Statistics;
using NorveRel.CommonModels;
using JetBrains.Annotations;
using Qualara.Compression;

namespace NorveRel.Marker
{
    /// <summary>
    /// Holds no instance state: every member is static or constant, and each writer's byte layout
    /// must match its reader below exactly.
    /// </summary>
    public class MarkerCompressor
    {

        /// <summary>
        /// Used three ways: lists of at most this many markers are written FLAT, AUTO picks plain
        /// GZIP up to this count, and duplicate-ID lists shorter than this are stored uncompressed.
        /// </summary>
        public const int SMALL_MARKER_COUNT = 100;

        private const int SHORT_RECORD_FLAG = 1;
        private const int LONG_RECORD_FLAG = 0;

        /// <summary>
        /// Stored as one byte after the count in the SECTIONED/FLAT header; readers test each bit
        /// on its own.
        /// </summary>
        [Flags]
        private enum CompressionFlags : byte
        {
            NONE            = 0,
            FLOATING_COORDS = 1,
            HAS_LENGTH      = 2,
            HAS_DUPLICATES  = 4,
        }

        /// <summary>
        /// Values are written to the stream as one byte and cast back when read, so the numeric
        /// order (AUTO = 0 through FLAT = 6) is part of the stored format.
        /// </summary>
        public enum CompressionMethod : byte
        {

            /// <summary>
            /// Determine the method automatically. Can only be used
            /// when compressing, not decompressing.
            /// </summary>
            AUTO = 0,

            /// <summary>
            /// Highly compacted BP marker format, only in version 0.8.0. Use BP_DELTA_BLOCK_WITH_MARKER_ID
            /// for v0.8.2+.
            /// </summary>
            BP_DELTA_BLOCK,

            /// <summary>
            /// GZIPed BP marker format, only in version 0.8.0. Use PLAIN_GZ_WITH_MARKER_ID
            /// for v0.8.2+.
            /// </summary>
            PLAIN_GZ,

            /// <summary>
            /// Highly compacted BP marker format
            /// </summary>
            BP_DELTA_BLOCK_WITH_MARKER_ID,

            /// <summary>
            /// GZIPed BP marker format
            /// </summary>
            PLAIN_GZ_WITH_MARKER_ID,

            /// <summary>
            /// Markers are sectioned into several categories
            /// </summary>
            SECTIONED,
            /// <summary>
            /// Records are written one after another straight to the stream, with no bit packing or
            /// compression block.
            /// </summary>
            FLAT

        }

        public static void CompresssMappingsSectioned<T>([NotNull] Stream outStream, 
            [NotNull] IEnumerable<T> markers,
            CompressionFormat binaryCompressionFormat, bool findDuplicates
            )
            where T : IBpMarkerIntervalModel
        {
            // The list is enumerated several times below: for the flag scan, the names block, the
            // content block and the duplicate search.
            var markersList = markers.CastList<IBpMarkerIntervalModel>();

            // Both flags start at their most compact setting and the scan widens them: one
            // non-integral coordinate switches the whole list to doubles, and one non-point marker
            // makes every record carry a right coordinate.
            bool hasLength = false;
            bool isIntegerCoords = true;

            foreach (var mk in markersList)
            {
                // While coordinates still look integral, the integer BpLeft/BpRight are compared
                // with the double Start/End of a MarkerIntervalModel; for example, Start 10.5
                // against BpLeft 10 differs by 0.5, which exceeds 1e-10 and switches to floating
                // mode.
                if (isIntegerCoords)
                {
                    int left = mk.BpLeft, right = mk.BpRight;
                    if (mk is MarkerIntervalModel mi2)
                    {
                        if (Math.Abs(left - mi2.Start) > 1e-10 || Math.Abs(right - mi2.End) > 1e-10)
                        {
                            isIntegerCoords = false;
                            // Right after switching, a marker whose Left equals Right adds no
                            // length, so the integer left/right test below is skipped for it.
                            if (hasLength || mi2.Left == mi2.Right)
                            {
                                continue;
                            }
                            hasLength = true;
                        }
                    }
                    // For integral markers, and for types other than MarkerIntervalModel, a BpLeft
                    // different from BpRight means a length must be stored.
                    if (left != right)
                    {
                        hasLength = true;
                    }
                    continue;
                }

                // Once the list is floating, only MarkerIntervalModel instances can still set
                // hasLength; other types are no longer inspected.
                if (mk is MarkerIntervalModel mi && !hasLength && mi.Left != mi.Right)
                {
                    hasLength = true;
                }
            }

            // Example: 100 markers are written FLAT, 101 are written SECTIONED.
            var method = markersList.Count <= SMALL_MARKER_COUNT ? CompressionMethod.FLAT : CompressionMethod.SECTIONED;

            // For an empty list the output ends right after the count, and the reader stops at the
            // same point without expecting a flags byte.
            outStream.WriteByte((byte)method);
            SerializationUtils.WriteInt32(outStream, markersList.Count);
            if (markersList.Count == 0)
            {
                return;
            }

            CompressionFlags flags = CompressionFlags.NONE;
            if (!isIntegerCoords)
            {
                flags |= CompressionFlags.FLOATING_COORDS;
            }
            if (hasLength)
            {
                flags |= CompressionFlags.HAS_LENGTH;
            }
            // The flag records the request, not whether duplicates exist; in SECTIONED mode the
            // reader then expects a duplicate count, which may be zero.
            if (findDuplicates)
            {
                flags |= CompressionFlags.HAS_DUPLICATES;
            }
            outStream.WriteByte((byte)flags);

            // On this path binaryCompressionFormat and findDuplicates' ID list are not used; only
            // the flags byte records the request.
            if (method == CompressionMethod.FLAT)
            {
                WriteMarkersFlat(outStream, markersList, isIntegerCoords, hasLength);
                return;
            }

            // block of short names
            CompressionUtils.WriteCompressedBlock(outStream, binaryCompressionFormat, s =>
            {
                // leaveOpen true means disposing the writer does not close s. Null names are
                // stored as empty strings, which MergeNames turns back into null.
                using (var wr = new BinaryWriter(s, Encoding.UTF8, true))
                {
                    foreach (var mk in markersList)
                    {
                        wr.Write(mk.Name ?? string.Empty);
                    }
                    wr.Flush();
                }
            });

            // block of core marker info
            if (isIntegerCoords)
            {
                // The names block comes first and the contents second; the reader follows this
                // order and attaches the names by index after decoding.
                CompressionUtils.WriteCompressedBlock(outStream, binaryCompressionFormat,
                    s => EncodeMarkerContents(s, markersList, markersList.Count));
            }
            else
            {
                CompressionUtils.WriteCompressedBlock(outStream, binaryCompressionFormat,
                    s => EncodeMarkerContentsDouble(s, markersList));
            }

            if (findDuplicates)
            {
                var duplicateMarkerIds = FindDuplicateMarkers(markersList);
                // For example, 40 duplicate IDs are written with CompressionFormat.None, while 150
                // use the caller's format.
                var duplicatesCompressionFormat = duplicateMarkerIds.Count < SMALL_MARKER_COUNT ? CompressionFormat.None : binaryCompressionFormat;
                // The count sits outside the block, so the reader can size its list and skip
                // reading a block when the count is zero.
                SerializationUtils.WriteInt32(outStream, duplicateMarkerIds.Count);
                if (duplicateMarkerIds.Count > 0)
                {
                    CompressionUtils.WriteCompressedBlock(outStream, duplicatesCompressionFormat, s =>
                    {
                        using (var wr = new BinaryWriter(s, Encoding.UTF8, true))
                        {
                            foreach (var markerId in duplicateMarkerIds)
                            {
                                // Each ID is written as its raw Value and read back with
                                // ReadInt64.
                                wr.Write(markerId.Value);
                            }
                            wr.Flush();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Reads a list of maps (with chopped off reserved features) from a compressed byte array.
        /// </summary>
        /// <param name="inStream">The stream object holding compressed data</param>
        /// <param name="duplicateMarkerIds">Output marker IDs of all duplicated markers</param>
        /// <param name="methodOverride">The compression method, if it has already been read from the stream</param>
        /// <param name="countOverride">The number of markers, if it has already been read from the stream</param>
        /// <returns></returns>
        [NotNull]
        public static IList<IBpMarkerIntervalModel> DecompresssMappingsSectioned(
            [NotNull] Stream inStream,
            out ICollection<NumId> duplicateMarkerIds,
            CompressionMethod? methodOverride = null, int? countOverride = null
        )
        {
            // Stays null unless a SECTIONED stream carries the HAS_DUPLICATES flag, so callers
            // must handle null.
            duplicateMarkerIds = null;

            int count;
            CompressionMethod method;
            // The header is skipped only when both overrides are given; with just one of them, the
            // method byte and count are still read from the stream.
            if (methodOverride.HasValue && countOverride.HasValue)
            {
                method = methodOverride.Value;
                count = countOverride.Value;
            }
            else
            {
                // ReadByte returns -1 at end of stream, which is checked before the cast so it
                // cannot pass as a method value.
                int m = inStream.ReadByte();
                if (m < 0)
                {
                    throw new EndOfStreamException();
                }
                method = (CompressionMethod)(byte)m;
                count = SerializationUtils.ReadInt32(inStream);
            }

            IList<IBpMarkerIntervalModel> markers = new List<IBpMarkerIntervalModel>();

            // This matches the writer, which stops after the count for an empty list, so no flags
            // byte is read.
            if (count == 0)
            {
                return markers;
            }

            int b = inStream.ReadByte();
            if (b < 0)
            {
                throw new EndOfStreamException();
            }
            var flags = (CompressionFlags)(byte)b;
            // FLOATING_COORDS clear means the contents block holds integer coordinates.
            bool isIntegerCoords = (flags & CompressionFlags.FLOATING_COORDS) == 0;
            bool hasLength = (flags & CompressionFlags.HAS_LENGTH) != 0;

            if (method == CompressionMethod.SECTIONED)
            {
                var names = new List<string>();
                // The names are collected first because both content decoders attach them by
                // position through MergeNames.
                CompressionUtils.ReadCompressedBlock(inStream, s =>
                {
                    using (var br = new BinaryReader(s, Encoding.UTF8, true))
                    {
                        for (int i = 0; i < count; i++)
                        {
                            names.Add(br.ReadString());
                        }
                    }
                });

                if (isIntegerCoords)
                {
                    // The lambda replaces markers, so the empty list created above is discarded
                    // once the block is read.
                    CompressionUtils.ReadCompressedBlock(inStream, s =>
                    {
                        markers = DecodeMarkerContents(s, names, count);
                    });
                }
                else
                {
                    CompressionUtils.ReadCompressedBlock(inStream, s =>
                    {
                        markers = DecodeMarkerContentsDouble(s, names, count);
                    });
                }

                if ((flags & CompressionFlags.HAS_DUPLICATES) != 0)
                {
                    int dupCount = SerializationUtils.ReadInt32(inStream);
                    // dupIds aliases the out parameter because a C# lambda cannot capture an out
                    // parameter directly.
                    var dupIds = duplicateMarkerIds = new List<NumId>(dupCount);
                    if (dupCount > 0)
                    {
                        CompressionUtils.ReadCompressedBlock(inStream, s =>
                        {
                            using (var br = new BinaryReader(s, Encoding.UTF8, true))
                            {
                                for (int i = 0; i < dupCount; i++)
                                {
                                    dupIds.Add(new NumId(br.ReadInt64()));
                                }
                            }
                        });
                    }
                }
                return markers;
            }
            else if (method == CompressionMethod.FLAT)
            {
                // ReadMarkersFlat is lazy; AddRange enumerates it fully here, so every flat record
                // is consumed from the stream before this method returns.
                markers.AddRange(ReadMarkersFlat(inStream, count, isIntegerCoords, hasLength));
                return markers;
            }
            else
            {
                // Legacy methods are handled in DecompressBpMappings, not here; AUTO or any other
                // byte ends in FormatException.
                throw new FormatException($"Unexpected compression method {method} ({(byte)method})");
            }
        }

        /// <summary>
        /// Per-marker layout: an optional Int64 marker ID, the mapping ID, a length-prefixed UTF-8
        /// name, left, and an optional right; coordinates are Int32 in integer mode and Double
        /// otherwise.
        /// </summary>
        private static void WriteMarkersFlat(Stream outStream, IList<IBpMarkerIntervalModel> markersList,
            bool integerCoords, bool anyLength)
        {
            // One byte tells the reader whether marker IDs are present; when every marker has
            // INVALID_ID, the field is left out of all records.
            bool anyMarkerId = markersList.Any(mk => mk.MarkerId != NumId.INVALID_ID);
            outStream.WriteByte((byte)(anyMarkerId ? 1 : 0));

            using (var wr = new BinaryWriter(outStream, Encoding.UTF8, true))
            {
                foreach (var mk in markersList)
                {
                    // mi is set only in floating mode, where it is reused for the right coordinate
                    // below.
                    MarkerIntervalModel mi = null;
                    if (anyMarkerId)
                    {
                        wr.Write(mk.MarkerId.Value);
                    }
                    wr.Write(mk.MappingId.Value);
                    wr.Write(mk.Name ?? string.Empty);
                    if (integerCoords)
                    {
                        wr.Write(mk.BpLeft);
                    }
                    else
                    {
                        mi = mk as MarkerIntervalModel;
                        // The conditional's type is double, so a non-MarkerIntervalModel's integer
                        // BpLeft is widened and every floating record stays eight bytes wide,
                        // matching ReadDouble.
                        wr.Write(mi == null ? mk.BpLeft : mi.Start);
                    }
                    if (anyLength)
                    {
                        if (integerCoords)
                        {
                            wr.Write(mk.BpRight);
                        }
                        else
                        {
                            wr.Write(mi == null ? mk.BpRight : mi.End);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is an iterator method: nothing, not even the marker-ID flag byte, is read from the
        /// stream until the result is enumerated.
        /// </summary>
        private static IEnumerable<IBpMarkerIntervalModel> ReadMarkersFlat(Stream inStream, int count,
            bool integerCoords, bool anyLength)
        {
            int b = inStream.ReadByte();
            if (b == -1)
            {
                throw new EndOfStreamException();
            }
            // Any non-zero byte counts as true; the writer uses 1.
            bool anyMarkerId = b > 0;

            using (var reader = new BinaryReader(inStream, Encoding.UTF8, true))
            {
                for (int i = 0; i < count; i++)
                {
                    // Without stored IDs every marker gets INVALID_ID, the same value that caused
                    // the writer to leave the field out.
                    var markerId = anyMarkerId ? new NumId(reader.ReadInt64()) : NumId.INVALID_ID;
                    var mappingId = new NumId(reader.ReadInt64());
                    string name = reader.ReadString();
                    double left, right;
                    if (integerCoords)
                    {
                        left = reader.ReadInt32();
                        // When no lengths were stored, right equals left and each marker is a
                        // point.
                        right = anyLength ? reader.ReadInt32() : left;
                    }
                    else
                    {
                        left = reader.ReadDouble();
                        right = anyLength ? reader.ReadDouble() : left;
                    }
                    // Every flat record becomes a MarkerIntervalModel, whatever type was written.
                    yield return new MarkerIntervalModel(markerId, left, right)
                    {
                        Name = name,
                        MappingId = mappingId
                    };
                }
            }
        }

        /// <summary>
        /// If there are any duplicate markers, those with same ID but different info, they
        /// will be put into separate list.
        /// </summary>
        /// <param name="markersList">The primary list of markers</param>
        /// <returns>A subset of markersList, containing only duplicates (by marker ID)</returns>
        public static ICollection<NumId> FindDuplicateMarkers<T>(IList<T> markersList)
            where T : IBpMarkerIntervalModel
        {
            // namesTaken records each valid ID the first time it is seen, and a failed Add marks a
            // repeat; only IDs are compared. For example, IDs 5, 7, 5, 5, INVALID_ID give {5}:
            // each repeated ID appears once and INVALID_ID is never reported.
            var namesTaken = new HashSet<NumId>();
            var duplicateMarkerIds = new HashSet<NumId>();
            foreach (var mk in markersList)
            {
                if (mk.MarkerId != NumId.INVALID_ID)
                {
                    if (!namesTaken.Add(mk.MarkerId))
                    {
                        duplicateMarkerIds.Add(mk.MarkerId);
                    }
                }
            }
            return duplicateMarkerIds;
        }

        #region Old shit

        /// <summary>
        /// Per-record layout inside one decompressed stream: mapping ID (Int64), start and end
        /// (Int32), then the name; there is no marker ID field.
        /// </summary>
        [NotNull]
        private static List<LightMarkerIntervalModel> DecompressBpMappingsPlainGz_Old([NotNull] Stream inStream, int markerCount)
        {
            var listToReturn = new List<LightMarkerIntervalModel>();
            using (var outStream = inStream.DecompressBinaryStream())
            {
                using (var br = new BinaryReader(outStream))
                {
                    for (int i = 0; i < markerCount; ++i)
                    {
                        var mappingId = new NumId(br.ReadInt64());
                        int bpStart = br.ReadInt32();
                        int bpEnd = br.ReadInt32();
                        string name = br.ReadString();
                        LightMarkerIntervalModel item;
                        // Equal start and end give a ShortBpMarker point, otherwise a
                        // LongBpMarker.
                        if (bpEnd == bpStart)
                        {
                            item = new ShortBpMarker(mappingId, bpStart);
                        }
                        else
                        {
                            item = new LongBpMarker(mappingId, bpStart, bpEnd);
                        }

                        // Empty names become null, the same rule MergeNames applies.
                        if (string.IsNullOrEmpty(name))
                        {
                            item.Name = null;
                        }
                        else
                        {
                            item.Name = name;
                        }
                        listToReturn.Add(item);
                    }
                }
            }
            return listToReturn;
        }

        /// <summary>
        /// Reads the names, then six width bytes (three fields for rows whose flag bit is 0, then
        /// three for rows whose flag bit is 1), then a compressed bit stream of marker rows.
        /// </summary>
        [NotNull]
        private static IList<LightMarkerIntervalModel> DecompressBpMappingsDeltaBlock_Old([NotNull] Stream inStream, int count)
        {
            var listToReturn = new List<LightMarkerIntervalModel>();

            var names = StringListCompressor.DecompressFromStream(inStream, count, Encoding.UTF8, true).ToList();
            var mappingIdSignedBits = inStream.ReadByte();
            var leftSignedBits = inStream.ReadByte();
            var lengthSignedBits = inStream.ReadByte();
            var mappingIdSignedBitsFullCodingStep = inStream.ReadByte();
            var leftSignedBitsFullCodingStep = inStream.ReadByte();
            var lengthSignedBitsFullCodingStep = inStream.ReadByte();

            long prevMappingId = 0;
            int prevLeft = 0;

            Stream decompressedStream = inStream.DecompressBinaryStream();
            using (decompressedStream)
            {
                var br = new QualaraInBitStream(decompressedStream, false);
                using (br)
                {
                    // The first marker uses fixed widths: 64 bits for the mapping ID, 32 for left,
                    // and 32 for length only when the first length width byte is non-zero.
                    var mk = ReadMarker(br, ref prevMappingId, ref prevLeft, 64, 32,
                        lengthSignedBits == 0 ? 0 : 32);
                    listToReturn.Add(mk);
                    prevMappingId = mk.MappingId.Value;
                    prevLeft = mk.Left;

#pragma warning disable 162
                    for (int i = 1; i < count; ++i)
                    {
                        // A set bit selects the second group of three widths read above.
                        if (br.ReadBit() == 1)
                        {
                            mk = ReadMarker(br, ref prevMappingId, ref prevLeft,
                                mappingIdSignedBitsFullCodingStep, leftSignedBitsFullCodingStep,
                                lengthSignedBitsFullCodingStep);
                        }
                        else
                        {
                            mk = ReadMarker(br, ref prevMappingId, ref prevLeft,
                                mappingIdSignedBits, leftSignedBits, lengthSignedBits);
                        }
                        listToReturn.Add(mk);
                    }
#pragma warning restore 162
                }
            }

            // Names are attached by index after all rows are decoded, and empty names become null.
            for (int i = 0; i < count; ++i)
            {
                string name = names[i];

                if (string.IsNullOrEmpty(name))
                {
                    listToReturn[i].Name = null;
                }
                else
                {
                    listToReturn[i].Name = name;
                }
            }
            return listToReturn;
        }

        /// <summary>
        /// The mapping ID is a signed delta and left is added to the previous left, both carried
        /// through the ref parameters. Length is read as a plain value, not a delta, and zero or an
        /// absent length gives a ShortBpMarker. For example, previous left 1000 and read value 25
        /// with length 0 give a point at 1025.
        /// </summary>
        private static LightMarkerIntervalModel ReadMarker(QualaraInBitStream inBitStream,
            ref long prevMappingId, ref int prevLeft, 
            int mappingIdBits, int leftCoordBits, int lengthBits)
        {
            var mappingId = new NumId(prevMappingId + inBitStream.ReadBitsSignedLong(mappingIdBits));
            prevMappingId = mappingId.Value;
            int left = prevLeft + (int) inBitStream.ReadBits(leftCoordBits);
            prevLeft = left;
            if (lengthBits > 0)
            {
                int length = (int) inBitStream.ReadBits(lengthBits);
                if (length != 0)
                {
                    return new LongBpMarker(mappingId, left, left + length);
                }
            }
            return new ShortBpMarker(mappingId, left);
        }


        #endregion

        /// <summary>
        /// This method compresses BP mappings. If there are only a few markers (at most
        /// SMALL_MARKER_COUNT) and no method is given, it will use the plain GZIP format
        /// instead of the delta block format.
        /// </summary>
        /// <param name="outStream"></param>
        /// <param name="markers"></param>
        /// <param name="method"></param>
        /// <param name="writeEvenIfEmpty">Should any header data be written even if there is no
        /// data. This is required when different compression method, or different arguments are desired
        /// for secondary and primary markers.</param>
        /// <returns>Number of markers written</returns>
        public static int CompressBpMappings<T>
            ([NotNull] Stream outStream, [NotNull] IList<T> markers, 
            CompressionMethod method = CompressionMethod.AUTO, bool writeEvenIfEmpty = false)
            where T : IBpMarkerIntervalModel
        {
            // Legacy methods are never written; requests for them are upgraded to their marker-ID
            // counterparts.
            if (method == CompressionMethod.BP_DELTA_BLOCK)
                method = CompressionMethod.BP_DELTA_BLOCK_WITH_MARKER_ID;
            if (method == CompressionMethod.PLAIN_GZ)
                method = CompressionMethod.PLAIN_GZ_WITH_MARKER_ID;

            int markerCount = markers.Count;
            // With no markers and writeEvenIfEmpty false, nothing at all is written to the stream,
            // not even the header.
            if (markerCount == 0 && !writeEvenIfEmpty)
            {
                return 0;
            }
            
            // 0 is AUTO. For example, 100 markers give PLAIN_GZ_WITH_MARKER_ID and 101 give
            // BP_DELTA_BLOCK_WITH_MARKER_ID.
            if (method == 0)
            {
                method = markerCount > SMALL_MARKER_COUNT
                    ? CompressionMethod.BP_DELTA_BLOCK_WITH_MARKER_ID
                    : CompressionMethod.PLAIN_GZ_WITH_MARKER_ID;
            }

            // SECTIONED writes its own header, whose method byte is FLAT or SECTIONED depending on
            // the count, so the header is not written here.
            if (method != CompressionMethod.SECTIONED)
            {
                outStream.WriteByte((byte) method);
                // The count is written as four raw bytes in BitConverter's machine byte order,
                // which DecompressBpMappings reads back with BitConverter.ToInt32.
                var markerCountBytes = BitConverter.GetBytes(markerCount);
                if (markerCountBytes.Length != sizeof (Int32))
                {
                    throw new QualaraException("Expected " + sizeof (Int32) + " bytes but got " + markerCountBytes.Length);
                }
                outStream.Write(markerCountBytes, 0, markerCountBytes.Length);
            }

            switch (method)
            {
                case CompressionMethod.BP_DELTA_BLOCK_WITH_MARKER_ID:
                    CompressBpMappingsDeltaBlock(outStream, markers);
                    break;
                case CompressionMethod.PLAIN_GZ_WITH_MARKER_ID:
                    CompressBpMappingsPlainGz(outStream, markers);
                    break;
                case CompressionMethod.SECTIONED:
                    // From this entry point SECTIONED always uses LZ4 blocks and always records
                    // duplicate IDs.
                    CompresssMappingsSectioned(outStream, markers, CompressionFormat.LZ4, true);
                    break;
                default:
                    throw new ArgumentException("Unknown compression method \"" + method + "\"", nameof(method));
            }

            // Returns the input count, not a count reported by the method that did the writing.
            return markerCount;
        }


        /// <summary>
        /// Decompresses a list of maps (with chopped off reserved features) from a compressed
        /// byte array. This method acts as a factory method, inspecting the first byte of the stream
        /// to determine what compression method to use.
        /// </summary>
        /// <param name="inStream">The stream object holding compressed data</param>
        /// <param name="duplicateMarkerIds">Output marker IDs of all duplicated markers</param>
        /// <returns>A decompressed list of BP markers</returns>
        public static IList<IBpMarkerIntervalModel> DecompressBpMappings([NotNull] Stream inStream,
            out ICollection<NumId> duplicateMarkerIds)
        {
            duplicateMarkerIds = null;

            // The cast does not check the value, so a byte outside the enum, including -1 at end
            // of stream, which becomes 255, falls to the default case.
            var method = (CompressionMethod)(byte)inStream.ReadByte();

            var markerCountBytes = new byte[sizeof(Int32)];
            inStream.Read(markerCountBytes, 0, markerCountBytes.Length);
            int markerCount = BitConverter.ToInt32(markerCountBytes, 0);

            // Any bytes after a zero count are left unread.
            if (markerCount == 0)
            {
                return new List<IBpMarkerIntervalModel>();
            }

            switch (method)
            {
                case CompressionMethod.AUTO:
                    throw new QualaraException("The compressed block says its compression method is " + CompressionMethod.AUTO + ", but we need to know what the real method is !");
                case CompressionMethod.BP_DELTA_BLOCK:
                    return new List<IBpMarkerIntervalModel>(DecompressBpMappingsDeltaBlock_Old(inStream, markerCount));
                case CompressionMethod.PLAIN_GZ:
                    return new List<IBpMarkerIntervalModel>(DecompressBpMappingsPlainGz_Old(inStream, markerCount));

                case CompressionMethod.BP_DELTA_BLOCK_WITH_MARKER_ID:
                    return DecompressBpMappingsDeltaBlock(inStream, markerCount);

                case CompressionMethod.PLAIN_GZ_WITH_MARKER_ID:
                    return DecompressBpMappingsPlainGz(inStream, markerCount);

                case CompressionMethod.SECTIONED:
                case CompressionMethod.FLAT:
                    // The method byte and count have already been consumed, so they are passed on
                    // as overrides.
                    return DecompresssMappingsSectioned(inStream, out duplicateMarkerIds, method, markerCount);

                default:
                    throw new QualaraException("Unknown compression method " + method);
            }
        }

        /// <summary>
        /// Overload for callers that do not need the duplicate marker IDs.
        /// </summary>
        public static IList<IBpMarkerIntervalModel> DecompressBpMappings([NotNull] Stream inStream)
        {
            return DecompressBpMappings(inStream, out _);
        }

        /// <summary>
        /// Compresses an array of BP mappings and writes it to a supplied stream.
        /// 
        /// This method has been seen to work with from 32 KB to 384 MB of compressed mappings.
        /// To compress larger mappings, you may have to supply managed byte[] implementing IList<byte>,
        /// currently only buildt-in array has been tested.
        /// </summary>
        /// <param name="outStream">A stream to write compressed mappings to</param>
        /// <param name="markers">A collection of BP mappings.</param>
        /// <returns>Number of markers written</returns>
        private static int CompressBpMappingsPlainGz<T>([NotNull] Stream outStream, IList<T> markers)
            where T : IBpMarkerIntervalModel
        {
            // Per-record layout inside the compressed stream: mapping ID, marker ID, BpLeft,
            // BpRight, name; DecompressBpMappingsPlainGz reads them in the same order.
            int counter = 0;
            using (var outputStream = outStream.CompressBinaryStream())
            {
                // leaveOpen true keeps outputStream usable for the explicit Flush after the writer
                // is disposed.
                using (var bw = new BinaryWriter(outputStream, Encoding.UTF8, true))
                {
                    foreach (var mapping in markers)
                    {
                        bw.Write(mapping.MappingId.Value);
                        bw.Write(mapping.MarkerId.Value);
                        bw.Write(mapping.BpLeft);
                        bw.Write(mapping.BpRight);
                        bw.Write(mapping.Name ?? string.Empty);
                        ++counter;
                    }
                }
                outputStream.Flush();
            }
            return counter;
        }


        /// <summary>
        /// Names go first as an LZ4 string list, and the bit-packed contents follow directly after
        /// them with no further compression wrapper; DecompressBpMappingsDeltaBlock reads them in
        /// this order.
        /// </summary>
        public static void CompressBpMappingsDeltaBlock<T>(Stream outStream, IList<T> markers)
            where T: IBpMarkerIntervalModel
        {

            StringListCompressor.CompressLZ4ToStream(outStream, markers.Select(mk => mk.Name), Encoding.UTF8);
            EncodeMarkerContents(outStream, markers, markers.Count);

        }

        /// <summary>
        /// Makes two passes over the markers: the first gathers each field's distribution and picks
        /// bit widths, the second writes the bit stream. The header is eight bytes, four full
        /// widths then four delta widths, each group in the order mapping, marker ID, left, length.
        /// </summary>
        private static void EncodeMarkerContents<T>(Stream outStream, IList<T> markers, int count)
            where T : IBpMarkerIntervalModel
        {
            var mim = new DeltaBitDistribution(true, true);
            var mkim = new DeltaBitDistribution(true, true);
            var leftim = new DeltaBitDistribution(true, true);
            var lengthim = new DeltaBitDistribution(true, true);

            // zeroLengthCounter decides whether delta rows carry a length at all.
            int zeroLengthCounter = 0;
            bool anyMarkerId = false;
            bool anyLengthPositive = false;

            foreach (var mk in markers)
            {
                int length = mk.BpRight - mk.BpLeft;
                mim.AddPoint(mk.MappingId.Value);
                mkim.AddPoint(mk.MarkerId.Value);
                leftim.AddPoint(mk.BpLeft);
                lengthim.AddPoint(length);

                if (length != 0)
                {
                    anyLengthPositive = true;
                }
                else
                {
                    ++zeroLengthCounter;
                }
                if (mk.MarkerId != NumId.INVALID_ID)
                {
                    anyMarkerId = true;
                }
            }

            byte mappingF = (byte)mim.GetMaximumBits();
            // A zero full width marks that no marker IDs are stored; DecodeMarkerContents tests
            // this same byte.
            byte markerIdF = anyMarkerId ? (byte)mkim.GetMaximumBits() : (byte)0;
            byte leftF = (byte)leftim.GetMaximumBits();
            byte lengthF = anyLengthPositive ? (byte)lengthim.GetMaximumBits() : (byte)0;

            outStream.WriteByte(mappingF);
            outStream.WriteByte(markerIdF); // zero value notify that there are only invalid IDs
            outStream.WriteByte(leftF);
            outStream.WriteByte(lengthF);

            byte mappingD = (byte)mim.GetOptimumBits(0.7);
            byte markerIdD = (byte)mkim.GetOptimumBits(0.7);
            byte leftD = (byte)leftim.GetOptimumBits(0.7);
            // When at least half the markers are points, the delta length width is 0; for example,
            // count 10 with 5 zero lengths gives 5 >= 10 / 2 = 5.
            byte lengthD = (byte)(zeroLengthCounter >= (count / 2) ? 0 : lengthim.GetOptimumBits(0.7));

            outStream.WriteByte(mappingD);
            outStream.WriteByte(markerIdD);
            outStream.WriteByte(leftD);
            outStream.WriteByte(lengthD);

            // A delta must fit within these bounds for the row to use narrow widths; when marker
            // IDs or lengths are absent, their bounds are 0 and the matching checks below are
            // skipped.
            long mappingDeltaD = BitDistributionUtils.GetMaxValue(mappingD, true);
            long markerDeltaD = anyMarkerId ? BitDistributionUtils.GetMaxValue(markerIdD, true) : 0;
            long leftDeltaD = BitDistributionUtils.GetMaxValue(leftD, true);
            long lengthDeltaD = anyLengthPositive ? BitDistributionUtils.GetMaxValue(lengthD, true) : 0;

            // The previous-row values start at 0, matching the reader's initial running values.
            long mappingActual = 0;
            long markerActual = 0;
            int leftActual = 0;
            int lengthActual = 0;

            using (var bws = new QualaraOutBitStream(outStream, false))
            {
                bool first = true;
                foreach (var mk in markers)
                {
                    int length = mk.BpRight - mk.BpLeft;
                    if (first) // transmit 1st map alone
                    {
                        first = false;
                        // Absolute values use fixed widths: 64 bits for IDs and 32 for left and
                        // length, matching the reader's first-row widths.
                        bws.WriteBits(mk.MappingId.Value, 64);
                        if (anyMarkerId)
                        {
                            bws.WriteBits(mk.MarkerId.Value, 64);
                        }
                        bws.WriteBits(mk.BpLeft, 32);
                        if (anyLengthPositive)
                        {
                            bws.WriteBits(length, 32);
                        }
                    }
                    else
                    {
                        // Each field is a delta against the previous row; for example, previous
                        // left 1000 and current left 1040 give d3 = 40, which must not exceed
                        // leftDeltaD for the narrow encoding.
                        long d1 = (mk.MappingId.Value - mappingActual);
                        long d2 = (mk.MarkerId.Value - markerActual);
                        int d3 = mk.BpLeft - leftActual;
                        int d4 = length - lengthActual;
                        bool useDelta;
                        // Every present field has to fit; one oversized delta forces full widths
                        // for the whole row.
                        if (Math.Abs(d1) <= mappingDeltaD &&
                            (!anyMarkerId || Math.Abs(d2) <= markerDeltaD) &&
                            Math.Abs(d3) <= leftDeltaD &&
                            (!anyLengthPositive || Math.Abs(d4) <= lengthDeltaD))
                        {
                            useDelta = true;
                        }
                        else
                        {
                            useDelta = false;
                        }

                        int mappingBits, markerIdBits, leftBits, lengthBits;
                        if (useDelta)
                        {
                            mappingBits = mappingD;
                            markerIdBits = markerIdD;
                            leftBits = leftD;
                            lengthBits = lengthD;
                            // Flag bit 1 selects the delta widths, which the reader takes from the
                            // second group of four header bytes.
                            bws.WriteBits(1, 1);
                        }
                        else
                        {
                            mappingBits = mappingF;
                            markerIdBits = markerIdF;
                            leftBits = leftF;
                            lengthBits = lengthF;
                            bws.WriteBits(0, 1);
                        }

                        bws.WriteBits(d1, mappingBits);
                        // When a width is 0 the field is skipped, and the reader repeats the
                        // previous length for a missing one.
                        if (anyMarkerId && markerIdBits > 0)
                        {
                            bws.WriteBits(d2, markerIdBits);
                        }
                        bws.WriteBits(d3, leftBits);
                        if (anyLengthPositive && lengthBits > 0)
                        {
                            bws.WriteBits(d4, lengthBits);
                        }
                    }

                    // Previous values are updated from the absolute fields, so the reader's
                    // running sums stay equal to the writer's.
                    mappingActual = mk.MappingId.Value;
                    markerActual = mk.MarkerId.Value;
                    leftActual = mk.BpLeft;
                    lengthActual = length;
                }
                outStream.Flush();
            }
        }

        /// <summary>
        /// Uses the same delta scheme as EncodeMarkerContents for the two IDs, but writes
        /// coordinates as whole doubles after each row's IDs, with no delta. Only
        /// MarkerIntervalModel entries, selected with OfType, are inspected and written.
        /// </summary>
        private static void EncodeMarkerContentsDouble(Stream outStream, IList<IBpMarkerIntervalModel> markers)
        {
            var mim = new DeltaBitDistribution(true, true);
            var mkim = new DeltaBitDistribution(true, true);

            bool anyMarkerId = false;
            // anyFloating is set by any marker whose Left differs from Right; when it is clear,
            // only Start is written and the reader uses it for End as well.
            bool anyFloating = false;

            foreach (var mk in markers.OfType<MarkerIntervalModel>())
            {
                mim.AddPoint(mk.MappingId.Value);
                mkim.AddPoint(mk.MarkerId.Value);

                if (mk.MarkerId != NumId.INVALID_ID)
                {
                    anyMarkerId = true;
                }
                if (mk.Left != mk.Right)
                {
                    anyFloating = true;
                }
            }

            byte mappingF = (byte)mim.GetMaximumBits();
            byte markerIdF = (byte)mkim.GetMaximumBits();

            outStream.WriteByte(mappingF);
            // A zero marker-ID width tells DecodeMarkerContentsDouble that no marker IDs follow.
            outStream.WriteByte(anyMarkerId ? markerIdF : (byte)0);

            byte mappingD = (byte)mim.GetOptimumBits(0.7);
            byte markerIdD = (byte)mkim.GetOptimumBits(0.7);

            outStream.WriteByte(mappingD);
            outStream.WriteByte(anyMarkerId ? markerIdD : (byte)0);
            // Header order: mapping full width, marker full width, mapping delta width, marker
            // delta width, then this bool.
            SerializationUtils.WriteBool(outStream, anyFloating);

            long mappingDeltaD = BitDistributionUtils.GetMaxValue(mappingD, true);
            long markerDeltaD = BitDistributionUtils.GetMaxValue(markerIdD, true);

            long mappingActual = 0;
            long markerActual = 0;

            using (var bws = new QualaraOutBitStream(outStream, false))
            {
                bool first = true;
                foreach (var mk in markers.OfType<MarkerIntervalModel>())
                {
                    if (first) // transmit 1st map alone
                    {
                        first = false;
                        bws.WriteBits(mk.MappingId.Value, 64);
                        if (anyMarkerId)
                        {
                            bws.WriteBits(mk.MarkerId.Value, 64);
                        }
                    }
                    else
                    {
                        long d1 = (mk.MappingId.Value - mappingActual);
                        long d2 = (mk.MarkerId.Value - markerActual);
                        // Both ID deltas must fit their bounds for the row to use the narrow
                        // widths.
                        bool useDelta = Math.Abs(d1) <= mappingDeltaD && Math.Abs(d2) <= markerDeltaD;
                        int b1, b2;
                        if (useDelta)
                        {
                            b1 = mappingD;
                            b2 = markerIdD;
                            bws.WriteBits(1, 1);
                        }
                        else
                        {
                            b1 = mappingF;
                            b2 = markerIdF;
                            bws.WriteBits(0, 1);
                        }

                        bws.WriteBits(d1, b1);
                        if (anyMarkerId)
                        {
                            bws.WriteBits(d2, b2);
                        }
                    }
                    // Coordinates are written whole for every row, including the first.
                    bws.WriteDouble(mk.Start);
                    if (anyFloating)
                    {
                        bws.WriteDouble(mk.End);
                    }

                    mappingActual = mk.MappingId.Value;
                    markerActual = mk.MarkerId.Value;
                }
                outStream.Flush();
            }
        }


        /// <summary>
        /// Decompresses BP mappings written by CompressBpMappingsPlainGz() from a supplied stream.
        /// </summary>
        /// <param name="inStream">A stream to read compressed mappings from</param>
        /// <param name="markerCount">Number of markers to decompress and output</param>
        /// <returns>A list of Bp markers</returns>
        [NotNull]
        private static IList<IBpMarkerIntervalModel> DecompressBpMappingsPlainGz([NotNull] Stream inStream, int markerCount)
        {
            // listToReturn collects light markers only while every marker ID seen so far is
            // INVALID_ID; once a valid ID appears, the full-model list is returned. For example,
            // IDs INVALID, INVALID give two light markers, while INVALID, 12 give two
            // MarkerIntervalModel.
            var listToReturn = new List<IBpMarkerIntervalModel>();
            var listToLookAt = new List<IBpMarkerIntervalModel>();
            bool allMarkerIdsInvalid = true;

            using (var outputStream = inStream.DecompressBinaryStream())
            {
                using (var br = new BinaryReader(outputStream))
                {
                    for (int i = 0; i < markerCount; ++i)
                    {
                        var item = new MarkerIntervalModel();
                        item.MappingId = new NumId(br.ReadInt64());
                        item.MarkerId = new NumId(br.ReadInt64());
                        if (item.MarkerId != NumId.INVALID_ID)
                        {
                            allMarkerIdsInvalid = false;
                        }
                        item.BpLeft = br.ReadInt32();
                        item.BpRight = br.ReadInt32();
                        // Names are kept exactly as read, so an empty stored name stays empty here
                        // rather than becoming null.
                        item.Name = br.ReadString();
                        
                        listToLookAt.Add(item);
                        if (allMarkerIdsInvalid)
                        {
                            LightMarkerIntervalModel lightMarker;
                            // A zero BpLength gives a ShortBpMarker point, otherwise a
                            // LongBpMarker.
                            if (item.BpLength == 0)
                                lightMarker = new ShortBpMarker(item.MappingId, item.BpLeft);
                            else
                                lightMarker = new LongBpMarker(item.MappingId, item.BpLeft, item.BpRight);
                            lightMarker.Name = item.Name;
                            listToReturn.Add(lightMarker);
                        }
                    }
                }
            }
            return allMarkerIdsInvalid ? listToReturn : listToLookAt;
        }

        /// <summary>
        /// Decompresses a list of BP markers from a compressed byte array. Works in
        /// conjuction with CompressBpMappingsDeltaBlock() <see cref="CompressBpMappingsDeltaBlock{T}"/>.
        /// </summary>
        /// <param name="inStream">A stream to read decompressed mappings from</param>
        /// <param name="count">Number of markers to read from the stream</param>
        /// <returns>A decompressed list of BP markers</returns>
        public static IList<IBpMarkerIntervalModel> DecompressBpMappingsDeltaBlock([NotNull] Stream inStream, int count)
        {
            // The name list carries its own length; count drives only the content decoder and
            // MergeNames.
            var names = StringListCompressor.DecompressLZ4FromStream(inStream, Encoding.UTF8).ToList();

            return DecodeMarkerContents(inStream, names, count);
        }

        private static IList<IBpMarkerIntervalModel> DecodeMarkerContents(Stream inStream, IList<string> names, int count)
        {
            var linkedMarkers = new List<IBpMarkerIntervalModel>();
            // The bytes are read by position: the first four are the writer's full widths and the
            // next four its delta widths, each group in the order mapping, marker ID, left,
            // length.
            var mappingIdSignedBits = inStream.ReadByte();
            var markerIdSignedBits = inStream.ReadByte();
            var leftSignedBits = inStream.ReadByte();
            var lengthSignedBits = inStream.ReadByte();
            var mappingIdSignedBitsFullCodingStep = inStream.ReadByte();
            var markerIdSignedBitsFullCodingStep = inStream.ReadByte();
            var leftSignedBitsFullCodingStep = inStream.ReadByte();
            var lengthSignedBitsFullCodingStep = inStream.ReadByte();

            long mappingActual = 0;
            long markerActual = 0;
            int leftActual = 0;
            int lengthActual = 0;

            using (var br = new QualaraInBitStream(inStream, false))
            {
                for (int i = 0; i < count; ++i)
                {
                    int mappingBits, markerBits, leftBits, lengthBits;
                    // The first row uses the writer's fixed absolute widths; a zero full-width
                    // byte for marker ID or length means that field was never written.
                    if (i == 0)
                    {
                        mappingBits = 64;
                        markerBits = markerIdSignedBits > 0 ? 64 : 0;
                        leftBits = 32;
                        lengthBits = lengthSignedBits > 0 ? 32 : 0;
                    }
                    else
                    {
                        // A set bit means the writer used delta widths, which come from the second
                        // group of header bytes.
                        if (br.ReadBit() == 1)
                        {
                            mappingBits = mappingIdSignedBitsFullCodingStep;
                            markerBits = markerIdSignedBitsFullCodingStep;
                            leftBits = leftSignedBitsFullCodingStep;
                            lengthBits = lengthSignedBitsFullCodingStep;
                        }
                        else
                        {
                            mappingBits = mappingIdSignedBits;
                            markerBits = markerIdSignedBits;
                            leftBits = leftSignedBits;
                            lengthBits = lengthSignedBits;
                        }
                    }
                    var dmapping = br.ReadBitsSignedLong(mappingBits);
                    long mapping = mappingActual + dmapping;
                    mappingActual = mapping;

                    long marker = 0;
                    // Marker IDs are present only when the full-width byte is non-zero; otherwise
                    // marker stays 0.
                    if (markerIdSignedBits != 0)
                    {
                        var dmarker = br.ReadBitsSignedLong(markerBits);
                        marker = markerActual + dmarker;
                        markerActual = marker;
                    }

                    var dleft = br.ReadBitsSigned(leftBits);
                    int left = leftActual + dleft;
                    leftActual = left;

                    int length = lengthActual;
                    // A zero width means no length was stored: a delta row then repeats the
                    // previous length, as the writer picks it only then, and with no length in
                    // the stream at all every marker stays a point.
                    if (lengthBits > 0)
                    {
                        var dlength = br.ReadBitsSigned(lengthBits);
                        length = lengthActual + dlength;
                    }
                    lengthActual = length;

                    // With marker IDs the result is a MarkerIntervalModel; without them it is a
                    // light marker chosen by length. For example, left 500 and length 20 give a
                    // LongBpMarker from 500 to 520.
                    if (markerIdSignedBits > 0)
                    {
                        var item = new MarkerIntervalModel();
                        item.MappingId = new NumId(mapping);
                        item.MarkerId = new NumId(marker);
                        item.BpLeft = left;
                        item.BpRight = left + length;
                        linkedMarkers.Add(item);
                    }
                    else
                    {
                        LightMarkerIntervalModel item;
                        if (length == 0)
                            item = new ShortBpMarker(new NumId(mapping), left);
                        else
                            item = new LongBpMarker(new NumId(mapping), left, left + length);
                        linkedMarkers.Add(item);
                    }
                }
            }
            // Names are merged only after every row is decoded, by index into the same order the
            // writer used.
            MergeNames(linkedMarkers, names, count);
            return linkedMarkers;
        }

        /// <summary>
        /// Attaches names by position, so names must hold at least count entries. Null or empty
        /// names become null, undoing the writers' null-to-empty substitution.
        /// </summary>
        private static void MergeNames(IList<IBpMarkerIntervalModel> markers, 
            IList<string> names, int count)
        {
            for (int i = 0; i < count; ++i)
            {
                string name = names[i];

                if (string.IsNullOrEmpty(name))
                {
                    markers[i].Name = null;
                }
                else
                {
                    markers[i].Name = name;
                }
            }
        }

        private static IList<IBpMarkerIntervalModel> DecodeMarkerContentsDouble(Stream inStream, IList<string> names, int count)
        {
            var linkedMarkers = new List<IBpMarkerIntervalModel>();

            // The header order mirrors EncodeMarkerContentsDouble: mapping and marker full widths,
            // then their delta widths, then the bool telling whether End is stored.
            var mappingIdSignedBits = inStream.ReadByte();
            var markerIdSignedBits = inStream.ReadByte();
            var mappingIdSignedBitsFullCodingStep = inStream.ReadByte();
            var markerIdSignedBitsFullCodingStep = inStream.ReadByte();
            bool anyFloating = SerializationUtils.ReadBool(inStream);

            long mappingActual = 0;
            long markerActual = 0;

            using (var br = new QualaraInBitStream(inStream, false))
            {
                for (int i = 0; i < count; ++i)
                {
                    int mappingBits, markerBits;
                    if (i == 0)
                    {
                        mappingBits = 64;
                        markerBits = markerIdSignedBits > 0 ? 64 : 0;
                    }
                    else
                    {
                        if (br.ReadBit() == 1)
                        {
                            mappingBits = mappingIdSignedBitsFullCodingStep;
                            markerBits = markerIdSignedBitsFullCodingStep;
                        }
                        else
                        {
                            mappingBits = mappingIdSignedBits;
                            markerBits = markerIdSignedBits;
                        }
                    }
                    var dmapping = br.ReadBitsSignedLong(mappingBits);
                    long mapping = mappingActual + dmapping;
                    mappingActual = mapping;

                    long marker = 0;
                    // The marker full-width byte is 0 when no marker IDs were written, and
                    // MarkerId is then built from 0.
                    if (markerIdSignedBits > 0)
                    {
                        var dmarker = br.ReadBitsSignedLong(markerBits);
                        marker = markerActual + dmarker;
                        markerActual = marker;
                    }

                    double left = br.ReadDouble();
                    // Without stored ends, each marker is a point at Start.
                    double right = anyFloating ? br.ReadDouble() : left;

                    // This decoder always builds a MarkerIntervalModel, unlike the integer
                    // decoder, which may produce light markers.
                    var item = new MarkerIntervalModel
                    {
                        MappingId = new NumId(mapping),
                        MarkerId = new NumId(marker),
                        Start = left,
                        End = right
                    };
                    linkedMarkers.Add(item);
                }
            }
            MergeNames(linkedMarkers, names, count);
            return linkedMarkers;
        }
    }
}
