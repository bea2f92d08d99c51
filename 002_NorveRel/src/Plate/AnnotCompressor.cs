using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvvoLia.Annotation;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.Excel;
using Qualara.Db;
using Qualara.Statistics;
using Qualara.Compression;

namespace NorveRel.Plate
{
    /// <summary>
    /// This class compresses and decompress annotations; functionality is either through Encode/Decode or
    /// CompressBitStream/DecompressBitStream.
    ///
    /// The Encode/Decode methods are straight implementation and basically just turns a series of gene intervals and exons into bytes.
    /// There is only one configuration for Encode; there is no options for Encode - it is run only one way.
    ///
    /// The CompressBitStream/DecompressBitStream functions use statistical analysis to compress results further.
    /// CompressBitStream writes a header entry for each class of item in the output stream (e.g. geneNo max bits, exon count max bits, etc)
    /// and then an entry for each gene record.
    /// </summary>
    public class AnnotCompressor
    {
        /// <summary>
        /// Percentile of each distribution used to size the small-record fields; a value beyond the
        /// width picked here sends that gene to a large record instead.
        /// </summary>
        public const double RATIO = .90; // Percentile

        private readonly DeltaBitDistribution idDist;
        private readonly DeltaBitDistribution geneDist;
        private readonly FlatBitDistribution exonDist;
        private readonly FlatBitDistribution exonCountDist;
        private readonly FlatBitDistribution idMaxDist;
        private readonly FlatBitDistribution geneMaxDist;
        private readonly FlatBitDistribution exonMaxDist;

        // Analysis.
        public const byte SMALL_RECORD = 1;
        /// <summary>
        /// Flag bit values written at the start of every bit-stream record; DecompressBitStream
        /// compares against the same constants.
        /// </summary>
        public const byte LARGE_RECORD = 0;
        public const byte INCLUDE_COORD = 1;
        public const byte OMIT_COORD = 0;
        public const byte DIR_STRAND = 1;
        public const byte OPP_STRAND = 0;
        public const int BYTE_BITS = 8;
        public const int INT_BITS = 32;

        /// <summary>
        /// The byte value of each member is written as the first byte of Compress output and read
        /// back by Decompress, so existing members must keep their values.
        /// </summary>
        public enum CompressionMethod : byte
        {
            NONE,
            BIT_STREAM,
            ENCODE,
            BYTE_STREAM,
            AUTO = 255
        }

        public AnnotCompressor()
        {
            idDist = new DeltaBitDistribution(isLong: true);
            geneDist = new DeltaBitDistribution(isZeroUsed: false);
            exonDist = new FlatBitDistribution();
            exonCountDist = new FlatBitDistribution();
            idMaxDist = new FlatBitDistribution();
            geneMaxDist = new FlatBitDistribution();
            exonMaxDist = new FlatBitDistribution();
        }

        /// <summary>
        /// This will build statistical analysis about the genes ids, gene intervals and exons to be used in helping with compression.
        /// </summary>
        public void Analyze(IEnumerable<GeneCoords> genes)
        {
            // Each distribution only gathers points here; CompressBitStream reads widths from
            // them, so Analyze has to run over the same genes first.
            foreach (var gene in genes)
            {
                idDist.AddPoint(gene.GeneNo.Value);
                geneDist.AddPoint(gene.Span.Left);
                exonCountDist.AddPoint(gene.Exons.Count);
                // The appended 0 gives a gene with no exons a maximum of 0 rather than an empty
                // sequence.
                var maxDelta = GetExonDeltas(gene.Span.Left, gene.Exons).Concat(new[] { 0 }).MaxOrDefault(0);
                exonDist.AddPoint(maxDelta);
                idMaxDist.AddPoint(gene.GeneNo.Value);
                geneMaxDist.AddPoint(gene.Span.Left);
                exonMaxDist.AddPoint(gene.Span.Left);
                exonMaxDist.AddPoint(gene.Span.Right);
            }
        }

        /// <summary>
        /// This method returns an enumerable of distances between consecutive exon points, starting from annotLeft.
        /// For the first exon only its end is emitted; for each further exon its start and then its end are emitted,
        /// each relative to the point before it.
        /// </summary>
        private IEnumerable<int> GetExonDeltas(int annotLeft, IEnumerable<Exon> exons)
        {
            // Example: left 100 with exons [100,150] and [200,260] yields 50, 50, 60. The first
            // exon's start is never emitted because it is taken to equal annotLeft.
            var rebase = annotLeft;
            var first = true;
            foreach (var exon in exons)
            {
                if (first)
                    first = false;
                else
                {
                    var b = exon.Left;
                    yield return b - rebase;
                    rebase = b;
                }
                var a = exon.Right;
                yield return a - rebase;
                rebase = a;
            }
        }

        /// <summary>
        /// This method writes out the bit stream based on the distributions gathered by Analyze.
        /// </summary>
        public CompressionStats CompressBitStream(Stream outputStream, ICollection<GeneCoords> genes)
        {
            // The +1 on the id width makes room for a sign bit, since id deltas can be negative.
            // GetBitCount then caps widths at 64 bits for ids and 32 bits otherwise.
            byte _idBits = GetBitCount(idDist.GetOptimumBits(RATIO) + 1, isLong: true),
                _geneBits = GetBitCount(geneDist.GetOptimumBits(RATIO) + 1),
                _exonBits = GetBitCount(exonDist.GetOptimumBits(RATIO)),
                _exonCountBits = GetBitCount(exonCountDist.GetOptimumBits(RATIO) + 1),
                _idMaxBits = GetBitCount(idMaxDist.GetMaximumBits(), isLong: true),
                _geneMaxBits = GetBitCount(geneMaxDist.GetMaximumBits()),
                _exonMaxBits = GetBitCount(exonMaxDist.GetMaximumBits()),
                _exonCountMaxBits = GetBitCount(exonCountDist.GetMaximumBits());

            // We are using delta coordinate system; so it is totally legitimate to have negative signed deltas; so we need to account for this bit as a sign.
            var _idMax = Math.Min(Int32.MaxValue, BitDistributionUtils.GetMaxValue(_idBits, isSigned: true));
            // The width can reach 32 bits, so each limit is clamped to Int32.MaxValue before being
            // compared with int deltas.
            var _geneMax = Math.Min(Int32.MaxValue, BitDistributionUtils.GetMaxValue(_geneBits));
            var _exonMax = Math.Min(Int32.MaxValue, BitDistributionUtils.GetMaxValue(_exonBits));
            var _exonCountMax = Math.Min(Int32.MaxValue, BitDistributionUtils.GetMaxValue(_exonCountBits));

            // Stats
            int bits32Count = 0, bitsNormalCount = 0, idCoordFaults = 0, coordCoordFaults = 0, exonCountFaults = 0, exonFaults = 0, locusCount = 0;
            using (var bits = new QualaraOutBitStream(outputStream))
            {
                // Header: 
                bits.WriteBits(_idBits, BYTE_BITS); // 8
                // The header is eight one-byte widths followed by a 32-bit gene count.
                // DecompressBitStream reads them back in exactly this order.
                bits.WriteBits(_geneBits, BYTE_BITS); // 8
                bits.WriteBits(_exonBits, BYTE_BITS); // 8
                bits.WriteBits(_exonCountBits, BYTE_BITS); // 8
                bits.WriteBits(_idMaxBits, BYTE_BITS); // 8
                bits.WriteBits(_geneMaxBits, BYTE_BITS); // 8
                bits.WriteBits(_exonMaxBits, BYTE_BITS); // 8
                bits.WriteBits(_exonCountMaxBits, BYTE_BITS); // 8
                bits.WriteBits(genes.Count, INT_BITS); // 32
                Int64 priorGeneNo = -1;
                Int32 priorCoord = -1;
                var currentDeltas = new List<int>();
                foreach (var gene in genes)
                {
                    var geneNo = gene.GeneNo.Value;
                    var coord = gene.Span.Left;
                    currentDeltas.Clear();
                    long geneNoDelta = -1;
                    int coordDelta = -1, exonCount = gene.Exons.Count;
                    IList<Exon> exons = gene.Exons;
                    // Reverse-strand exons are reversed before the deltas are taken; the decoder
                    // reverses them back after reading.
                    if (!gene.Span.IsDir)
                        exons = ReverseExons(exons);
                    bool isSmall;
                    // The first gene has no predecessor, so it is always written as a large record
                    // with absolute values.
                    if (priorGeneNo == -1)
                    {
                        isSmall = false;
                        coordDelta = coord;
                    }
                    else
                    {
                        isSmall = true;
                        geneNoDelta = geneNo - priorGeneNo;
                        coordDelta = coord - priorCoord;
                        // Genes must come sorted by ascending left coordinate; a negative
                        // coordinate delta aborts the whole write.
                        if (coordDelta < 0)
                            throw new ArgumentException("Genes out of order: " + gene);
                        // Each check that fails demotes the gene to a large record and counts one
                        // fault. Later checks are skipped once a gene is demoted, so each large
                        // record counts at most one fault.
                        if (Math.Abs(geneNoDelta) > _idMax)
                        {
                            idCoordFaults++;
                            isSmall = false;
                        }
                        if (isSmall && coordDelta > _geneMax)
                        {
                            coordCoordFaults++;
                            isSmall = false;
                        }
                        if (isSmall && exonCount > _exonCountMax)
                        {
                            exonCountFaults++;
                            isSmall = false;
                        }
                        // FillExonPoints fills currentDeltas as a side effect, and the small
                        // branch writes those values. That is why it runs last, only while the
                        // record is still small.
                        if (isSmall && !FillExonPoints(currentDeltas, _exonMax, coord, exons))
                        {
                            exonFaults++;
                            isSmall = false;
                        }
                    }
                    var dir = gene.Span.IsDir ? DIR_STRAND : OPP_STRAND;
                    // A gene that starts where the previous one did omits its coordinate; the
                    // decoder then reuses the previous coordinate.
                    var locus = coordDelta == 0 ? OMIT_COORD : INCLUDE_COORD;
                    // Every record starts with three flag bits in this order: size, strand, locus.
                    bits.WriteBit(isSmall ? SMALL_RECORD : LARGE_RECORD);
                    bits.WriteBit(dir);
                    bits.WriteBit(locus);
                    if (isSmall)
                    {
                        bitsNormalCount++;
                        // Written in _idBits with the sign bit reserved above; the decoder reads
                        // it with ReadBitsSignedLong.
                        bits.WriteBits((int)geneNoDelta, _idBits);
                        if (locus == INCLUDE_COORD)
                        {
                            locusCount++;
                            bits.WriteBits(coordDelta, _geneBits);
                        }
                        bits.WriteBits(exonCount, _exonCountBits);
                        foreach (var d in currentDeltas)
                        {
                            bits.WriteBits(d, _exonBits);
                        }
                    }
                    else
                    {
                        bits32Count++;
                        // Large records store the absolute id, coordinate and exon points, each at
                        // its maximum width. As in the small form, the first exon's left is
                        // implied by the gene coordinate.
                        bits.WriteBits(geneNo, _idMaxBits);
                        if (locus == INCLUDE_COORD)
                        {
                            locusCount++;
                            bits.WriteBits(coord, _geneMaxBits);
                        }
                        bits.WriteBits(exonCount, _exonCountMaxBits);
                        var isFirst = true;
                        foreach (var exon in exons)
                        {
                            if (isFirst)
                                isFirst = false;
                            else
                                bits.WriteBits(exon.Left, _exonMaxBits);
                            bits.WriteBits(exon.Right, _exonMaxBits);
                        }
                    }
                    // The previous id and coordinate advance after both kinds of record. The
                    // decoder does the same, so small records stay relative to whatever record
                    // came just before.
                    priorCoord = coord;
                    priorGeneNo = geneNo;
                }
            }
            return new CompressionStats()
            {
                FullRecordCount = bits32Count,
                ShortRecordCount = bitsNormalCount,
                CoordFaults = coordCoordFaults,
                ExonCountFaults = exonCountFaults,
                ExonFaults = exonFaults,
                IdFaults = idCoordFaults,
                LocusFaults = locusCount
            };
        }

        /// <summary>
        /// Example: 40 bits requested gives 40 when isLong is set and 32 otherwise.
        /// </summary>
        private static byte GetBitCount(int bits, bool isLong = false)
        {
            var _bytes = isLong ? 8 : 4;
            return (byte)Math.Min(_bytes * BYTE_BITS, bits);
        }

        /// <summary>
        /// This method decodes the bit stream and returns an enumerable stream of geneinformation.
        /// </summary>
        public IEnumerable<GeneCoords> DecompressBitStream(Stream inputStream)
        {
            // Header stuff
            int idBits, geneBits, exonBits, exonCountBits, idMaxBits, geneMaxBits, exonMaxBits, exonCountMaxBits, geneCount;
            // Both start at 0. They are only used by small records, and the first record is always
            // large, so these starting values are never added to.
            int prevCoord = 0;
            long prevId = 0;
            // Header: 
            using (var bits = new QualaraInBitStream(inputStream))
            {
                idBits = (int)bits.ReadBits(8);
                geneBits = (int)bits.ReadBits(8);
                exonBits = (int)bits.ReadBits(8);
                exonCountBits = (int)bits.ReadBits(8);
                idMaxBits = (int)bits.ReadBits(8);
                geneMaxBits = (int)bits.ReadBits(8);
                exonMaxBits = (int)bits.ReadBits(8);
                exonCountMaxBits = (int)bits.ReadBits(8);
                geneCount = (int)bits.ReadBits(INT_BITS);
                int count = 0;
                while (count < geneCount)
                {
                    long geneNo;
                    int coord;
                    IList<Exon> interval = new List<Exon>();
                    bool isDir;
                    GeneCoords g;
                    // ReadBit returns -1 at end of stream. Running out of data during the flag
                    // bits ends the enumeration quietly, even if fewer than geneCount genes were
                    // read.
                    try
                    {
                        var geneNoType = bits.ReadBit();
                        if (geneNoType == -1)
                            throw new EndOfStreamException();
                        var orientationType = bits.ReadBit();
                        if (orientationType == -1)
                            throw new EndOfStreamException();
                        isDir = (byte)orientationType == DIR_STRAND;
                        var locusType = bits.ReadBit();
                        if (locusType == -1)
                            throw new EndOfStreamException();
                        // True when the coordinate was omitted, meaning the gene starts at the
                        // previous coordinate.
                        var isIncludeLocus = (byte)locusType == OMIT_COORD;
                        if (geneNoType == SMALL_RECORD)
                        {
                            geneNo = prevId + bits.ReadBitsSignedLong(idBits);
                            coord = isIncludeLocus ? prevCoord : prevCoord + (int)bits.ReadBits(geneBits);
                            var qExons = (int)bits.ReadBits(exonCountBits);
                            var loc = coord;
                            int left = loc;
                            for (int i = 0; i < qExons; i++)
                            {
                                // This mirrors GetExonDeltas: the first exon starts at the gene
                                // coordinate, and every later point is a delta from the point read
                                // before it.
                                if (i > 0)
                                    left = loc + (int)bits.ReadBits(exonBits);
                                loc = left + (int)bits.ReadBits(exonBits);
                                interval.Add(new Exon(left, loc));
                            }
                        }
                        else
                        {
                            geneNo = (long)bits.ReadBitsLong(idMaxBits);
                            coord = (int)(isIncludeLocus ? (uint)prevCoord : bits.ReadBits(geneMaxBits));
                            var qExons = (int)bits.ReadBits(exonCountMaxBits);
                            var left = coord;
                            var dir = isDir ? ORI.DIR : ORI.OPP;
                            for (int i = 0; i < qExons; i++)
                            {
                                if (i > 0)
                                    left = (int)bits.ReadBits(exonMaxBits);
                                var right = (int)bits.ReadBits(exonMaxBits);
                                // A zero-length exon is built with an explicit strand, because its
                                // two ends alone cannot show the strand.
                                interval.Add(left == right ? new Exon(left, right, dir) : new Exon(left, right));
                            }
                        }
                    }
                    catch (EndOfStreamException)
                    {
                        break;
                    }
                    // This undoes the reversal CompressBitStream applied to reverse-strand genes
                    // before the deltas were taken.
                    if (!isDir)
                        interval = ReverseExons(interval);
                    g = new GeneCoords { GeneNo = new NumId(geneNo) };
                    foreach (var ex in interval)
                        g.AddExonOnly(ex);
                    g.ReorderExons();
                    prevId = geneNo;
                    prevCoord = coord;
                    // This is an iterator, so nothing is read until enumeration starts. The stream
                    // has to stay open until then.
                    yield return (g);
                    count++;
                }
            }
        }

        /// <summary>
        /// This method creates a new Exon list which is the same as the input list except it is stored in reverse order and reverse direction.
        /// </summary>
        private IList<Exon> ReverseExons(IEnumerable<Exon> exons)
        {
            // Reverses both the order of the list and the ends of each exon.
            return exons.FastReverse().Select(ex => new Exon(ex.End, ex.Start)).ToList();
        }

        /// <summary>
        /// Fill in the exon points with delta values.
        /// </summary>
        private bool FillExonPoints(IList<int> exonPoints, long exonMax, int annotCoord, IList<Exon> exons)
        {
            var retval = true;
            var deltas = GetExonDeltas(annotCoord, exons);
            foreach (var delta in deltas)
            {
                exonPoints.Add(delta);
                if (delta < 0 || delta > exonMax)
                    retval = false;
            }
            return retval;
        }

        /// <summary>
        /// This encoder creates a simple bit stream of integers to the output stream. It is not a very efficient so it is likely more useful as a method
        /// to use some other byte compressor like Deflate on top of it, see Compress, which selects between this and CompressBitStream.
        /// </summary>
        public void Encode(Stream outputStream, ICollection<GeneCoords> genes)
        {
            var bw = new BinaryWriter(outputStream);
            bw.Write((uint)genes.Count);
            foreach (var gene in genes)
            {
                bw.Write(gene.GeneNo.Value);
                bw.Write((uint)gene.Exons.Count);
                foreach (var exon in gene.Exons)
                {
                    bw.Write(exon.Start);
                    bw.Write(exon.End);
                }
            }
            bw.Flush();
        }

        /// <summary>
        /// This decoder reads a stream described in the Encode method above.
        /// </summary>
        public IEnumerable<GeneCoords> Decode(Stream inputStream)
        {
            var reader = new BinaryReader(inputStream);
            var count = reader.ReadUInt32();
            for (long i = 0; i < count; i++)
            {
                var geneNo = new NumId(reader.ReadInt64());
                var exonCount = reader.ReadUInt32();
                var geneCoord = new GeneCoords { GeneNo = geneNo };
                for (long j = 0; j < exonCount; j++)
                {
                    geneCoord.AddExonOnly(new Exon(reader.ReadInt32(), reader.ReadInt32()));
                }
                geneCoord.ReorderExons();
                yield return geneCoord;
            }
        }

        /// <summary>
        /// This is the general compression method; it writes a one byte prefix naming the method used, followed by the payload.
        /// AUTO picks the smaller of the compressed bit stream and the compressed Encode output.
        /// </summary>
        public void Compress(Stream outputStream, ICollection<GeneCoords> genes, CompressionMethod method = CompressionMethod.AUTO)
        {
            byte[] bytes1compressed = null, bytes2compressed = null, bytes2 = null;
            if (method == CompressionMethod.AUTO || method == CompressionMethod.BIT_STREAM)
                using (var mem = new MemoryStream())
                {
                    using (var compress = QualaraUtil.CompressBinaryStream(mem))
                    {
                        // Analyze runs inside the bit-stream branch because CompressBitStream
                        // takes its field widths from the gathered distributions.
                        Analyze(genes);
                        CompressBitStream(compress, genes);
                    }
                    bytes1compressed = mem.ToArray();
                }
            if (method == CompressionMethod.AUTO || method == CompressionMethod.ENCODE)
                using (var mem = new MemoryStream())
                {
                    using (var compress = QualaraUtil.CompressBinaryStream(mem))
                    {
                        Encode(compress, genes);
                    }
                    bytes2compressed = mem.ToArray();
                }
            if (method == CompressionMethod.BYTE_STREAM)
            {
                using (var mem = new MemoryStream())
                {
                    Encode(mem, genes);
                    bytes2 = mem.ToArray();
                }
            }
            CompressionMethod chosen;
            byte[] serialized;
            if (method == CompressionMethod.AUTO)
            {
                // On a tie the Encode output is chosen.
                if (bytes2compressed.Length <= bytes1compressed.Length)
                {
                    chosen = CompressionMethod.ENCODE;
                    serialized = bytes2compressed;
                }
                else
                {
                    chosen = CompressionMethod.BIT_STREAM;
                    serialized = bytes1compressed;
                }
            }
            else if (method == CompressionMethod.BIT_STREAM)
            {
                chosen = CompressionMethod.BIT_STREAM;
                serialized = bytes1compressed;
            }
            else if (method == CompressionMethod.ENCODE)
            {
                chosen = CompressionMethod.ENCODE;
                serialized = bytes2compressed;
            }
            else
            {
                chosen = CompressionMethod.BYTE_STREAM;
                serialized = bytes2;
            }
            // The one-byte method prefix is what Decompress switches on to choose the decoder.
            outputStream.WriteByte((byte)chosen);
            outputStream.Write(serialized, 0, serialized.Length);
        }

        /// <summary>
        /// This decompress method simply returns an enumerable of GeneCoords from the compressed bit stream supplied as input.
        /// </summary>
        public IEnumerable<GeneCoords> Decompress(Stream inputStream)
        {
            // Only the prefix byte is read here; the payload is read later, as the returned
            // sequence is enumerated.
            int mode = inputStream.ReadByte();
            if (mode == -1)
                throw new EndOfStreamException();
            switch ((CompressionMethod)mode)
            {
                case CompressionMethod.ENCODE:
                    return Decode(QualaraUtil.DecompressBinaryStream(inputStream));
                case CompressionMethod.BIT_STREAM:
                    return DecompressBitStream(QualaraUtil.DecompressBinaryStream(inputStream));
                case CompressionMethod.BYTE_STREAM:
                    return Decode(inputStream);
                default:
                    throw new UnsupportedFormatException($"Unknown compression method: {mode}");
            }
        }
    }

    /// <summary>
    /// This class is a wrapper that helps in the conversion of Stream and byte array data structures. Example: AnalyzeAndCompress(genes) to get compressed bytes, and
    /// using compressor.Decompress(bytes) to get the genes back from the compressed bytes.
    /// </summary>
    public static class AnnotCompressorExtensions
    {
        public static byte[] AnalyzeAndCompress(ICollection<GeneCoords> genes)
        {
            var compressor = new AnnotCompressor();
            compressor.Analyze(genes);
            using (var output = new MemoryStream())
            {
                compressor.Compress(output, genes);
                // MemoryStream.ToArray still returns the contents after Close.
                output.Close();
                return output.ToArray();
            }
        }

        public static IList<GeneCoords> Decompress(this AnnotCompressor c, byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                // ToList forces the lazy decoders to run before the using block disposes the
                // stream.
                return c.Decompress(stream).ToList();
            }
        }
    }
}
