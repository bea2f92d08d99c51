/*
 * Serializes annotation track data to bytes and back. AnnotCodec registers one codec version whose
 * writer wraps the data in an AnnotTrackDataLite and passes it to SectionedAnnotFormat, and whose
 * reader rebuilds AnnotTrackData from that format. Its static Compress and Decompress delegates
 * are built once from a single shared instance. SectionedAnnotFormat writes a header holding the
 * annotation count and a flag byte, then a chosen set of sections: gene numbers, spans and exons,
 * an optional histogram, and CDS spans in a dense or a sparse layout. Reading starts from the
 * header, which pre-sizes the annotation list so each section reader can fill annotations by
 * position.
 */
using Qualara;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using Qualara.IO.Block;
using NorveRel.CommonModels;
using NorveRel.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoLia.Annotation;
using System.IO;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace NorveRel.Plate {

    #region Structs
    /// <summary>
    /// Pairs two annotation ids with a rank; equality, hashing and ordering all look only at Rank,
    /// so two links with different ids but the same Rank count as equal.
    /// </summary>
    public struct AnnotAnnotLink : IComparable<AnnotAnnotLink>, IEquatable<AnnotAnnotLink> {
        public NumId AnnotId1;
        public NumId AnnotId2;
        public int Rank;

        public bool Equals(AnnotAnnotLink other) {
            return Rank == other.Rank;
        }

        public override bool Equals(object obj) {
            if(ReferenceEquals(null, obj)) return false;
            return obj is AnnotAnnotLink && Equals((AnnotAnnotLink) obj);
        }

        public override int GetHashCode() {
            return Rank;
        }

        /// <summary>
        /// Compares other against this, which sorts links by descending Rank: ranks 3, 9, 5 sort as
        /// 9, 5, 3.
        /// </summary>
        public int CompareTo(AnnotAnnotLink other) {
            return other.Rank.CompareTo(Rank);
        }
    }

    #endregion //structs

    #region Class AnnotAnnotLinkResult

    /// <summary>
    /// Result holder that pairs a source and a target track id with the links found between their
    /// annotations.
    /// </summary>
    public class AnnotAnnotLinkResult {
        public NumId FromTrackId { get; set; }
        public NumId ToTrackId { get; set; }
        public ICollection<AnnotAnnotLink> LinkedAnnots { get; set; }
    }

    #endregion Class AnnotAnnotLinkResult

    /// <summary>
    /// Tag-checked codec for AnnotTrackData in which only the sectioned version is registered.
    /// </summary>
    public class AnnotCodec : CodecSelector<AnnotTrackData> {
        public const string TAG = "ANNOT!";
        public const CompressionFormat PREFERRED_COMPRESSION_FORMAT = CompressionFormat.GZip;
        public const int VERSION_LEGACY = 0;
        public const int VERSION_SECTIONED = 1;

        /// <summary>
        /// Filled in by the static constructor, after instance exists, so they are usable from
        /// first access of the type.
        /// </summary>
        public static readonly Func<AnnotTrackData, byte[]> Compress;
        public static readonly Func<byte[], AnnotTrackData> Decompress;
        private static readonly AnnotCodec instance;

        public AnnotCodec()
            : base(TAG) {
            // The writer flushes and copies the whole memory stream; the reader wraps the input
            // from offset to the end of the array without copying it.
            RegisterCodec(
                VERSION_SECTIONED,
                data => {
                    using(var ms = new MemoryStream()) {
                        SectionedAnnotFormat.WriteData(ms, new AnnotTrackDataLite(data));
                        ms.Flush();
                        return ms.ToArray();
                    }
                },
                (data, bytes, offset) => {
                    using(var ms = new MemoryStream(bytes, offset, bytes.Length - offset)) {
                        return SectionedAnnotFormat.ReadData(ms).BuildTrackData();
                    }
                });
        }

        /// <summary>
        /// Uses the shared instance to test whether the bytes at offset carry this codec's tag.
        /// </summary>
        public static bool CanDecompressTag(byte[] bytes, int offset = 0) {
            return instance.CheckTag(bytes, offset);
        }

        static AnnotCodec() {
            instance = new AnnotCodec();
            // New data is always written with the sectioned version and GZip.
            Compress = instance.BuildCompressor(VERSION_SECTIONED, PREFERRED_COMPRESSION_FORMAT);
            var temp = instance.BuildDecompressor();
            // Adapts the built decompressor to a single-argument delegate by passing 0 as its
            // leading argument.
            Decompress = bytes => temp(0, bytes);
        }
    }

    // Optimized sectioned format for AnnotTrackData
    public class SectionedAnnotFormat : SectionedCodec<AnnotTrackDataLite, AnnotTrackDataHeader> {
        public const string TAG = "AnSec";
        public const short VERSION = 1;
        /// <summary>
        /// Shared by the static WriteData, ReadData and ReaDataHeader helpers.
        /// </summary>
        private static readonly SectionedAnnotFormat INSTANCE = new SectionedAnnotFormat();
        /// <summary>
        /// Fraction of annotations with a valid CDS at or above which the dense CDS layout is
        /// chosen.
        /// </summary>
        private const double CDS_FILL_FACTOR = 0.75;
        /// <summary>
        /// Written for both start and length of an annotation without a valid CDS in the dense
        /// layout.
        /// </summary>
        private const int NULL_MARKER = -1;

        public enum Section : byte {
            AnnotId = 1,
            Exons = 2,
            Histogram = 3,
            CdsFull = 4,
            CdsPartial = 5,
            Names = 6,
            Functions = 7
        }

        public static void WriteData(Stream outputStream, AnnotTrackDataLite data) {
            // Passes an empty byte array as the third argument to the base Write.
            INSTANCE.Write(outputStream, data, Array.Empty<byte>());
        }

        public static AnnotTrackDataLite ReadData(Stream inputStream, bool lenient = true) {
            return INSTANCE.Read(inputStream, lenient);
        }

        public static AnnotTrackDataHeader ReaDataHeader(Stream inputStream) {
            return INSTANCE.ReadHeader(inputStream);
        }

        public SectionedAnnotFormat() : base(TAG, VERSION) {}

        /// <summary>
        /// Writes a four-byte count and one flag byte, five bytes in all, matching SIZE_BYTES.
        /// </summary>
        protected override void WriteHeader(Stream stream, AnnotTrackDataLite item) {
            AnnotTrackDataHeader header = item.Header;
            stream.WriteInt32(header.Count);
            SerializationUtils.WriteByte(stream, (byte) header.Flags);
        }

        /// <summary>
        /// Must read fields in the same order and widths WriteHeader writes them.
        /// </summary>
        protected override AnnotTrackDataHeader ReadHeader(Stream stream) {
            int count = stream.ReadInt32();
            var flags = (AnnotTrackDataHeader.HeaderFlags) SerializationUtils.ReadByte(stream);
            return new AnnotTrackDataHeader(count, flags);
        }

        //we need lists already initialized to match the count when reading sections.
        protected override AnnotTrackDataLite CreateEmptyItem(AnnotTrackDataHeader header) {
            // Placeholders are filled later by the section readers, which index Annots by position
            // and would fail on a shorter list.
            var annots = new List<GeneCoords>(header.Count);
            for(int i = 0; i < header.Count; i++) {
                annots.Add(new GeneCoords());
            }
            return new AnnotTrackDataLite() {
                Annots = annots,
                Header = header
            };
        }

        protected override void BuildSections() {

            // Section 1: WRITE: Compress AnnotIds directly into the stream. The codec manages its own count and sizing.
            RegisterSection(
                (byte)Section.AnnotId,
                (stream, data) => {
                    // Gene numbers are written in annotation order; the sparse CDS reader depends
                    // on that same order.
                    ListInt64Compressor.Compress(stream, data.Annots.Select(a => a.GeneNo));
                },
                // Section 1: READ: Decompress directly from the stream, using the pre-allocated size, and rebuild the annotations.
                (stream, data) => {
                    // Count comes from the header, so the number of stored ids must equal the
                    // header count.
                    var geneNos = ListInt64Compressor.Decompress<NumId>(stream, data.Header.Count);
                    for(int i = 0; i < geneNos.Count; i++) {
                        data.Annots[i].GeneNo = geneNos[i];
                    }
                }
            );

            // Section 3: WRITE: Compress Histogram as bytes with a length prefix since it contains nested formats
            // and getting nested SectionedWriter calls to work nested was confusing and weird stuff broke.
            RegisterSection((byte)Section.Histogram,
                (stream, data) => {
                    // The histogram is stored as one length-prefixed blob so the reader can take
                    // exactly those bytes before decompressing.
                    byte[] histBytes = NucHistogramUtilsAnnot.Compress(data.Histogram);
                    stream.WriteBytesWithLengthPrefix(histBytes);
                },
                // Section 3: READ: Read bytes and decompress
                (stream, data) => {
                    byte[] histBytes = stream.ReadBytesWithLengthPrefix();
                    data.Histogram = NucHistogramUtilsAnnot.DecompressAnnotHistogram(histBytes);
                }
            );

            // Section 2: WRITE: Compress directly into the stream. No intermediate IEnumerables saved to variables needed.
            RegisterSection(
                (byte)Section.Exons,
                (stream, data) => {
                    // Writes four lists in order: span starts, signed span lengths, exon counts
                    // per annotation, then all exon offsets and signed lengths concatenated.
                    CompressIntervals(stream, data.Annots.Select(a => a.Span));
                    ListInt64Compressor.Compress(stream, data.Annots.Select(a => a.Exons.Count));
                    var starts = new List<int>();
                    var lengths = new List<int>();
                    foreach(GeneCoords annot in data.Annots) {
                        // For a forward gene, an exon's offset is its distance past the span
                        // start; a forward exon keeps a positive length and a reverse exon a
                        // negative one. Example: span starting at 1000, forward exon starting at
                        // 1010 with Length 50 stores offset 10 and length 50.
                        if(annot.Span.IsDir) {
                            foreach(Exon e in annot.Exons) {
                                starts.Add(e.Start - annot.Span.Start);
                                lengths.Add(e.IsDir ? e.Length : -e.Length);
                            }
                        } else {
                            foreach(Exon e in annot.Exons) {
                                // For a reverse gene, offsets are measured backwards from the span
                                // start, and the length is positive when the exon also runs in
                                // reverse.
                                starts.Add(annot.Span.Start - e.Start);
                                lengths.Add(e.IsDir ? -e.Length : e.Length);
                            }
                        }
                    }
                    ListInt64Compressor.Compress(stream, starts);
                    ListInt64Compressor.Compress(stream, lengths);
                },
                 // Section 2: READ: Decompress directly from the stream, using counts known from the header.
                (stream, data) => {
                    // Span start and end are rebuilt from the start and signed length lists
                    // written by CompressIntervals.
                    DecompressIntervals(stream, data.Annots, data.Header.Count, (annot, start, end) => annot.Span.Set(start, end));
                    IList<int> exonCounts = ListInt64Compressor.Decompress<int>(stream, data.Header.Count);
                    // Sum of per-annotation exon counts gives the size of both concatenated exon
                    // lists.
                    int totalExons = exonCounts.Sum();
                    IList<int> exonStarts = ListInt64Compressor.Decompress<int>(stream, totalExons);
                    IList<int> exonLengths = ListInt64Compressor.Decompress<int>(stream, totalExons);
                    //reconstruct the exon intervals internally by reusing a single list allocation to avoid allocate thrashing
                    var exons = new List<Interval>();
                    // Index into the concatenated exon lists; it advances across annotations so
                    // each one takes the next exonCount entries.
                    int next = 0;
                    for(int i = 0; i < data.Header.Count; i++) {
                        int exonCount = exonCounts[i];
                        GeneCoords annot = data.Annots[i];
                        exons.Clear();
                        int end = next + exonCount;
                        if(annot.Span.IsDir) {
                            for(; next < end; next++) {
                                // Inverts the forward encoding: offset 10, length 50 on a span
                                // starting at 1000 gives 1010 to 1059.
                                var exonStart = annot.Span.Start + exonStarts[next];
                                exons.Add(new Interval(exonStart, exonStart + exonLengths[next] - 1));
                            }
                        } else {
                            for(; next < end; next++) {
                                // Inverts the reverse encoding: offset 10, length 30 on a span
                                // starting at 2000 gives 1990 down to 1961.
                                var exonStart = annot.Span.Start - exonStarts[next];
                                exons.Add(new Interval(exonStart, exonStart - exonLengths[next] + 1));
                            }
                        }
                        // exons is cleared and reused for every annotation.
                        annot.AssignExons(exons);
                    }
                }
            );

            // Section 4: WRITE: Compress interleaved CDS pairs (Start, Length) - the most space efficient way but requires
            //the CDS to have been calculated for all or a vast majority of the annotations.
            RegisterSection(
                (byte) Section.CdsFull,
                (stream, data) => {
                    var starts = new List<int>(data.Annots.Count);
                    var lengths = new List<int>(data.Annots.Count);
                    foreach(GeneCoords annot in data.Annots) {
                        Interval cds = annot.CdsSpan;
                        // Annotations without a valid CDS still take a slot, so both lists keep
                        // one entry per annotation and stay aligned by index.
                        if(cds == null || !cds.IsValid) {
                            starts.Add(NULL_MARKER);
                            lengths.Add(NULL_MARKER);
                            continue;
                        }
                        var encoded = EncodeRelativeSpan(annot, cds);
                        starts.Add(encoded.Start);
                        lengths.Add(encoded.Length);
                    }
                    ListInt64Compressor.Compress(stream, starts);
                    ListInt64Compressor.Compress(stream, lengths);
                },
                (stream, data) => {
                    IList<int> starts = ListInt64Compressor.Decompress<int>(stream, data.Annots.Count);
                    IList<int> lengths = ListInt64Compressor.Decompress<int>(stream, data.Annots.Count);
                    for(int i = 0; i < data.Annots.Count; i++) {
                        int start = starts[i];
                        int length = lengths[i];
                        // An entry is skipped only when both values equal the marker; that
                        // annotation's CdsSpan is left as created.
                        if(start != NULL_MARKER || length != NULL_MARKER) {
                            GeneCoords annot = data.Annots[i];
                            annot.CdsSpan = DecodeRelativeSpan(annot, start, length);
                        }
                    }
                }
            );

            // Section 5: WRITE: Compress sparse CDS pairs (Id, Start, Length). Only needed if less than 75% of the
            //annotations have a CDS span - which rarely happens.
            //NorveRel write code makes sure that if 75% or more of the annotations have a CDS span the full CDS pairs
            //section is always used; otherwise the sparse CDS section is used.
            RegisterSection((byte)Section.CdsPartial,
                (stream, data) => {
                    var geneNos = new List<NumId>(data.Annots.Count);
                    var starts = new List<int>(data.Annots.Count);
                    var lengths = new List<int>(data.Annots.Count);
                    foreach(GeneCoords annot in data.Annots) {
                        Interval cds = annot.CdsSpan;
                        // Only annotations with a valid CDS are written, so the lists are shorter
                        // than Annots.
                        if(cds == null || !cds.IsValid) { continue; }
                        geneNos.Add(annot.GeneNo);
                        var encoded = EncodeRelativeSpan(annot, cds);
                        starts.Add(encoded.Start);
                        lengths.Add(encoded.Length);
                    }
                    // A plain count prefix lets the reader size the three lists and skip them
                    // entirely when it is zero.
                    stream.WriteInt32(geneNos.Count);
                    if(geneNos.Count > 0) {
                        ListInt64Compressor.Compress(stream, geneNos);
                        ListInt64Compressor.Compress(stream, starts);
                        ListInt64Compressor.Compress(stream, lengths);
                    }
                },
                (stream, data) => {
                    //reading here requires reading in all annots with CDS's - so we're back to O(n) for the read
                    int count = stream.ReadInt32();
                    if(count == 0) return;
                    IList<NumId> geneNos = ListInt64Compressor.Decompress<NumId>(stream, count);
                    IList<int> starts = ListInt64Compressor.Decompress<int>(stream, count);
                    IList<int> lengths = ListInt64Compressor.Decompress<int>(stream, count);
                    // Walks annotations and stored entries together, moving to the next stored
                    // entry only on a GeneNo match; this relies on the entries being in the same
                    // order as Annots.
                    for(int j = 0, i = 0; j < data.Annots.Count && i < count; j++) {
                        GeneCoords annot = data.Annots[j];
                        if(annot.GeneNo == geneNos[i]) {
                            annot.CdsSpan = DecodeRelativeSpan(annot, starts[i], lengths[i]);
                            i++;
                        }
                    }
                }
            );
        }

        /// <summary>
        /// AnnotId and Exons are always chosen; Histogram only when it has entries; a CDS section
        /// only when the IncludesOrfs flag is set and at least one annotation has a valid CDS.
        /// </summary>
        protected override IEnumerable<byte> GetSectionIdsToWrite(AnnotTrackDataLite item) {
            // we always write these sections
            var result = new List<byte> {
                (byte)Section.AnnotId,
                (byte)Section.Exons
            };

            // we may write these sections
            if(item.Histogram != null && item.Histogram.Count > 0) {
                result.Add((byte)Section.Histogram);
            }
            if(item.Annots != null && (item.Header.Flags & AnnotTrackDataHeader.HeaderFlags.IncludesOrfs) > 0) {
                int cdsCount = 0;
                foreach(GeneCoords annot in item.Annots) {
                    if(annot.CdsSpan != null && annot.CdsSpan.IsValid) {
                        cdsCount++;
                    }
                }
                if(cdsCount > 0) {
                    // Example: 80 valid out of 100 gives 0.8, so the dense layout; 50 out of 100
                    // gives the sparse one.
                    result.Add(((double)cdsCount / item.Annots.Count) >= CDS_FILL_FACTOR
                        ? (byte)Section.CdsFull
                        : (byte)Section.CdsPartial);
                }
            }
            return result;
        }

        //relative encoding of CDS spans saves about 2-3 bits per value when compressed.
        private struct EncodedInterval {
            /// <summary>
            /// Offset from the gene span start, measured against the gene's direction.
            /// </summary>
            public readonly int Start;
            /// <summary>
            /// Signed length: positive when the CDS runs the same way as the gene span, negative
            /// otherwise.
            /// </summary>
            public readonly int Length;

            public EncodedInterval(int start, int length) {
                Start = start;
                Length = length;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static EncodedInterval EncodeRelativeSpan(GeneCoords annot, Interval span) {
            // Uses the same relative scheme as the exon lists in the Exons section.
            if(annot.Span.IsDir) {
                return new EncodedInterval(
                    span.Start - annot.Span.Start,
                    span.IsDir ? span.Length : -span.Length);
            } else {
                return new EncodedInterval(
                    annot.Span.Start - span.Start,
                    span.IsDir ? -span.Length : span.Length);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Interval DecodeRelativeSpan(GeneCoords annot, int start, int length) {
            Interval parentSpan = annot.Span;
            if(parentSpan.IsDir) {
                int actualStart = parentSpan.Start + start;
                return new Interval(actualStart, actualStart + length - 1);
            } else {
                int actualStart = parentSpan.Start - start;
                return new Interval(actualStart, actualStart - length + 1);
            }
        }

        private static void CompressIntervals(Stream outputStream, IEnumerable<Interval> intervals) {
            // The intervals sequence is enumerated twice, once per list, so it must yield the same
            // items in the same order each time; a null interval writes -1 for both values.
            ListInt64Compressor.Compress(outputStream, intervals.Select(iv => iv == null ? -1 : iv.Start));
            ListInt64Compressor.Compress(outputStream, intervals.Select(iv => iv == null ? -1 : (iv.IsDir ? iv.Length : -iv.Length)));
        }

        /// <summary>
        /// Reads count starts and count signed lengths and gives each item its start and computed
        /// end.
        /// </summary>
        private static void DecompressIntervals<T>(Stream inputStream, IList<T> items, int count, Action<T, int, int> setFunction) {
            IList<int> starts = ListInt64Compressor.Decompress<int>(inputStream, count);
            IList<int> lengths = ListInt64Compressor.Decompress<int>(inputStream, count);
            for(int i = 0; i < count; i++) {
                int start = starts[i];
                // A positive length runs upward and a negative one downward: start 100 with length
                // 5 ends at 104, with length -5 ends at 96.
                setFunction(items[i], start, lengths[i] >= 0 ? start + lengths[i] - 1 : start + lengths[i] + 1);
            }
        }
    }

    //lite annot model class used to simplify serialization/deserialization
    public class AnnotTrackDataLite {
        /// <summary>
        /// Count must equal Annots.Count for section reading to line up.
        /// </summary>
        public AnnotTrackDataHeader Header { get; set; }
        public IList<GeneCoords> Annots { get; set; }
        public AnnotHistogram Histogram { get; set; }

        public AnnotTrackDataLite() {}

        /// <summary>
        /// Turns the track's boolean and nullable properties into header flag bits, using the
        /// annotation count as the header count.
        /// </summary>
        public AnnotTrackDataLite(AnnotTrackData data) {
            // A null annotation list becomes an empty one, so the header count is 0.
            Annots = data.Annots ?? new List<GeneCoords>();
            var flags = AnnotTrackDataHeader.HeaderFlags.None;
            if(data.IsWrong) {
                flags |= AnnotTrackDataHeader.HeaderFlags.IsWrong;
            }
            if(data.IncludesOrfs) {
                flags |= AnnotTrackDataHeader.HeaderFlags.IncludesOrfs;
            }
            // A null IsCdsMethod sets UnknownCdsMethod; false sets neither CDS-method bit.
            if(!data.IsCdsMethod.HasValue) {
                flags |= AnnotTrackDataHeader.HeaderFlags.UnknownCdsMethod;
            } else if(data.IsCdsMethod.Value) {
                flags |= AnnotTrackDataHeader.HeaderFlags.IsCdsMethod;
            }
            Header = new AnnotTrackDataHeader(Annots.Count, flags);
            Histogram = data.Histogram;
        }

        /// <summary>
        /// Reverses the flag mapping from the converting constructor, sharing the same Annots list
        /// and Histogram rather than copying them.
        /// </summary>
        public AnnotTrackData BuildTrackData() {
            var result = new AnnotTrackData {
                Annots = Annots,
                Histogram = Histogram,
                IsWrong = (Header.Flags & AnnotTrackDataHeader.HeaderFlags.IsWrong) != 0,
                IncludesOrfs = (Header.Flags & AnnotTrackDataHeader.HeaderFlags.IncludesOrfs) != 0
            };

            // UnknownCdsMethod takes precedence, giving null whatever the IsCdsMethod bit says.
            if((Header.Flags & AnnotTrackDataHeader.HeaderFlags.UnknownCdsMethod) != 0) {
                result.IsCdsMethod = null;
            } else {
                result.IsCdsMethod = (Header.Flags & AnnotTrackDataHeader.HeaderFlags.IsCdsMethod) != 0;
            }

            return result;
        }
    }

    // Simple header struct for the serialized container, where we need a count
    // for the number of annotations and some flag bits
    //currently allocated flag bits are:
    //0x01 - the IsWrong bit
    //0x02 - the IsCdsMethod bit
    //0x04 - the IsCdsMethod bit unknown flag; when set it means that IsCdsMethod should be null
    //0x08 - the IncludesOrfs (on the fly ORF method)
    public struct AnnotTrackDataHeader {
        public readonly int Count;
        public readonly HeaderFlags Flags;

        public AnnotTrackDataHeader(int count, HeaderFlags flags) {
            Count = count;
            Flags = flags;
        }

        [Flags]
        public enum HeaderFlags : byte {
            None = 0,
            IsWrong = 0x01,
            IsCdsMethod = 0x02,
            UnknownCdsMethod = 0x04,
            IncludesOrfs = 0x08,
        }

        /// <summary>
        /// Four bytes of Count plus one byte of Flags, as written by WriteHeader.
        /// </summary>
        public const int SIZE_BYTES = 5;
    }
}
