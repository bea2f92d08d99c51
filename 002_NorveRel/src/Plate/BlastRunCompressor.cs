/*
 * Converts a BlastRunTrackData in place between its live form (histogram, hits with their HSPs,
 * and the aligned-sequence map) and compact byte arrays. Compress deflates the histogram. It then
 * builds one buffer: a deflated text block of hit names and aligned-sequence text fields, followed
 * by a bit-packed block of ids, spans, lengths and identities. For the bit block, AnalyzeHits
 * first measures how many bits each kind of field needs, CompressHits writes those widths into a
 * header and then the values, and DecompressHsps reads the header back to decode with the same
 * widths. Live fields are nulled once encoded, and compressed fields are nulled once decoded.
 */
using Qualara.Compression;
using Qualara.Common;
using Qualara.Statistics;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorveRel.CommonModels;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.IO;
using System.Text;

namespace NorveRel.Plate
{
    public class BlastRunCompressor {
        private const int INT_BITS_COUNT = 32;

        /// <summary>
        /// Track data that both directions read and rewrite in place; the parameterless constructor
        /// leaves it null.
        /// </summary>
        private readonly BlastRunTrackData _trackData;

        /// <summary>
        /// Bit widths for each packed field. AnalyzeHits sizes them from the data, CompressHits
        /// writes them into the header, and DecompressHsps reads them back, so both sides decode
        /// with identical widths.
        /// </summary>
        private int bitsPerNumId;
        private int bitsPerStartSeq;
        private int bitsPerDeltaSeq;
        private int bitsPerStartGenom;
        private int bitsPerDeltaGenom;
        private int bitsPerSeqLength;
        private const int INT_BITS = sizeof(int) * BYTE_BITS;
        private const int BYTE_BITS = 8;
        /// <summary>
        /// Base id that every stored id is an offset from: the first hit's aligned-sequence id, or
        /// -1 when there are no hits.
        /// </summary>
        private long iidstart = -1;

        public BlastRunCompressor() { }

        public BlastRunCompressor(BlastRunTrackData trackData) {
            _trackData = trackData;
        }

        /// <summary>
        /// Splits an interval into its start (out) and its length End minus Start, e.g. 100..250
        /// gives start 100 and length 150. A null interval gives start -1 and length 0, which
        /// UnpackInterval reads back as null.
        /// </summary>
        private int IntervalDiff(Interval inter, out int start) {
            if (inter == null) {
                start = -1;
                return 0;
            }
            start = inter.Start;
            return inter.End - inter.Start;
        }

        private void PackInterval(Interval inter, QualaraOutBitStream ocdata, int bitstart, int bitdiff) {
            int start, diff = IntervalDiff(inter, out start);
            ocdata.WriteBits(start, bitstart);
            ocdata.WriteBits(diff, bitdiff);
        }

        /// <summary>
        /// Reverses PackInterval by reading a signed start and length in the same widths. A start
        /// of -1 means the interval was null; otherwise End is start plus length, so 100 and 150
        /// rebuild 100..250.
        /// </summary>
        private Interval UnpackInterval(QualaraInBitStream icdata, int bitstart, int bitdiff) {
            Interval res = null;
            int start = (int)icdata.ReadBitsSignedLong(bitstart), diff = (int)icdata.ReadBitsSignedLong(bitdiff);
            if (start != -1) {
                res = new Interval();
                res.Set(start, start + diff);
            }
            return res;
        }

        /// <summary>
        /// Must run before CompressHits, because it computes the widths that CompressHits writes;
        /// it requires Hits to be non-null.
        /// </summary>
        private void AnalyzeHits() {

            IDictionary<long, long> grpcs = new Dictionary<long, long>();
            FlatBitDistribution map5Distrib = new FlatBitDistribution(true)
                , contigDistrib = new FlatBitDistribution(true)
                , lenDistrib = new FlatBitDistribution(true)
                , startPosDistrib = new FlatBitDistribution(true)
                , deltaPosDistrib = new FlatBitDistribution(true)
                , seqLenDistrib = new FlatBitDistribution(false);
            // Reset so the base becomes this run's first hit's aligned-sequence id rather than a
            // value left from an earlier call.
            iidstart = -1;
            foreach (var hit in _trackData.Hits) {
                long idGrp = hit.AlignedSequenceId.Value;
                long cnt = 0;
                if (iidstart == -1)
                    iidstart = idGrp;
                if (grpcs.ContainsKey(idGrp))
                    cnt = grpcs[idGrp];
                grpcs[idGrp] = ++cnt;
                // All ids feed one distribution, and so share one width, because each is stored as
                // an offset from the same base. Offsets can be negative, since the base is the
                // first id seen, not the smallest.
                map5Distrib.AddPoint(idGrp - iidstart);
                map5Distrib.AddPoint(hit.Id.Value - iidstart);
                map5Distrib.AddPoint(hit.RunId.Value - iidstart);
                if (hit.Hsps != null) {
                    foreach (var snp in hit.Hsps) {
                        map5Distrib.AddPoint(snp.Id.Value - iidstart);
                        int start;
                        int diff = IntervalDiff(snp.AlignedSequenceSpan, out start);
                        // Null spans add a start of -1 here, so the chosen widths can also hold
                        // the null marker.
                        startPosDistrib.AddPoint(start);
                        deltaPosDistrib.AddPoint(diff);
                        diff = IntervalDiff(snp.GenomeSpan, out start);
                        contigDistrib.AddPoint(start);
                        lenDistrib.AddPoint(diff);
                    }
                }
            }

            // Aligned-sequence ids and lengths are measured too, because CompressHits writes them
            // before the hits.
            if (_trackData.AlignedSequencesMap != null) {
                foreach (BlastAlignedSequence siStat in _trackData.AlignedSequencesMap.Values) {
                    map5Distrib.AddPoint(siStat.Id.Value - iidstart);
                    if (siStat.Length != null)
                        seqLenDistrib.AddPoint(siStat.Length.Value);
                }
            }

            bitsPerStartGenom = contigDistrib.GetMaximumBits();
            bitsPerDeltaGenom = lenDistrib.GetMaximumBits();
            bitsPerStartSeq = startPosDistrib.GetMaximumBits();
            bitsPerDeltaSeq = deltaPosDistrib.GetMaximumBits();
            bitsPerNumId = map5Distrib.GetMaximumBits();
            bitsPerSeqLength = seqLenDistrib.GetMaximumBits();
        }

        /// <summary>
        /// Offset of an id from the base, e.g. id 1005 with base 1000 is stored as 5.
        /// </summary>
        private long ImplodeNumId(NumId nId, long baseId) {
            return nId.Value - baseId;
        }

        /// <summary>
        /// Header: the base id in 32 bits, then six 16-bit widths in the order DecompressHsps reads
        /// them. A 32-bit count of -1 marks a null collection, so null and empty lists stay
        /// distinct after the round trip.
        /// </summary>
        private void CompressHits(QualaraOutBitStream ocdata) {
            ocdata.WriteBits(iidstart, 32);
            ocdata.WriteBits(bitsPerNumId, 16);
            ocdata.WriteBits(bitsPerDeltaGenom, 16);
            ocdata.WriteBits(bitsPerDeltaSeq, 16);
            ocdata.WriteBits(bitsPerStartGenom, 16);
            ocdata.WriteBits(bitsPerStartSeq, 16);
            ocdata.WriteBits(bitsPerSeqLength, 16);
            if (_trackData.AlignedSequencesMap != null) {
                ocdata.WriteBits(_trackData.AlignedSequencesMap.Count, 32);
                foreach (var siStat in _trackData.AlignedSequencesMap.Values) {
                    ocdata.WriteBits(ImplodeNumId(siStat.Id, iidstart), bitsPerNumId);
                    // A missing length is written as 0 and comes back as 0, not null.
                    ocdata.WriteBits(siStat.Length.GetValueOrDefault(), bitsPerSeqLength);
                }
            }
            else
                ocdata.WriteBits(-1, 32);

            if (_trackData.Hits != null) {
                ocdata.WriteBits(_trackData.Hits.Count, 32);
                foreach (var hit in _trackData.Hits) {
                    ocdata.WriteBits(ImplodeNumId(hit.Id, iidstart), bitsPerNumId);
                    ocdata.WriteBits(ImplodeNumId(hit.AlignedSequenceId, iidstart), bitsPerNumId);
                    ocdata.WriteBits(ImplodeNumId(hit.RunId, iidstart), bitsPerNumId);
                    if (hit.Hsps != null) {
                        ocdata.WriteBits(hit.Hsps.Count, 32);
                        foreach (var snp in hit.Hsps) {
                            ocdata.WriteBits(ImplodeNumId(snp.Id, iidstart), bitsPerNumId);
                            PackInterval(snp.AlignedSequenceSpan, ocdata, bitsPerStartSeq, bitsPerDeltaSeq);
                            PackInterval(snp.GenomeSpan, ocdata, bitsPerStartGenom, bitsPerDeltaGenom);
                            // Percent identity is written as a full double rather than bit-packed.
                            ocdata.WriteDouble(snp.PercentIdentity);
                        }
                    } else
                        ocdata.WriteBits(-1, 32);
                }
            } else
                ocdata.WriteBits(-1, 32);
            // The live lists are dropped once encoded; Decompress rebuilds them from
            // CompressedBlastRunData.
            _trackData.Hits = null;
            _trackData.AlignedSequencesMap = null;
        }

        /// <summary>
        /// Mirror of CompressHits: field order and widths must match it exactly, or every later
        /// read is shifted.
        /// </summary>
        private void DecompressHsps(QualaraInBitStream icdata) {
            iidstart = icdata.ReadBitsSigned(32);
            bitsPerNumId = icdata.ReadBitsSigned(16);
            bitsPerDeltaGenom = icdata.ReadBitsSigned(16);
            bitsPerDeltaSeq = icdata.ReadBitsSigned(16);
            bitsPerStartGenom = icdata.ReadBitsSigned(16);
            bitsPerStartSeq = icdata.ReadBitsSigned(16);
            bitsPerSeqLength = icdata.ReadBitsSigned(16);
            IList<BlastHit> hits = null;
            IDictionary<NumId, BlastAlignedSequence> seqs = null;
            int siCount = (int)icdata.ReadBitsSignedLong(32);
            if (siCount != -1) {
                seqs = new Dictionary<NumId, BlastAlignedSequence>();
                for (int i = 0; i < siCount; i++) {
                    long gid = this.iidstart + icdata.ReadBitsSignedLong(this.bitsPerNumId);
                    var nId = new NumId(gid);
                    // Sequence length is read unsigned, unlike the ids and spans.
                    var seqLen = (int)icdata.ReadBits(this.bitsPerSeqLength);
                    seqs[nId] = new BlastAlignedSequence {
                        Id = nId,
                        Length = seqLen,
                    };
                }
            }
            int hitCount = (int)icdata.ReadBitsSignedLong(32);
            if (hitCount != -1) {
                hits = new List<BlastHit>();
                for (int i = 0; i < hitCount; i++) {
                    long id = iidstart + icdata.ReadBitsSignedLong(bitsPerNumId);
                    long iateId = iidstart + icdata.ReadBitsSignedLong(bitsPerNumId);
                    long sampleId = iidstart + icdata.ReadBitsSignedLong(bitsPerNumId);

                    IList<BlastHspBase> hsps = null;
                    int snpvalCount = (int)icdata.ReadBitsSignedLong(32);
                    if (snpvalCount != -1) {
                        hsps = new List<BlastHspBase>();
                        for (int j = 0; j < snpvalCount; j++) {
                            Interval seqCoord = null, contigCoord = null;
                            long snpId = iidstart + icdata.ReadBitsSignedLong(bitsPerNumId);
                            seqCoord = UnpackInterval(icdata, bitsPerStartSeq, bitsPerDeltaSeq);
                            contigCoord = UnpackInterval(icdata, bitsPerStartGenom, bitsPerDeltaGenom);
                            double percentIdentity = icdata.ReadDouble();
                            var snpVal = new BlastHspBase {
                                Id = new NumId(snpId),
                                GenomeSpan = contigCoord,
                                AlignedSequenceSpan = seqCoord,
                                PercentIdentity = percentIdentity,
                            };
                            hsps.Add(snpVal);
                        }
                    }
                    hits.Add(new BlastHit {
                        Id = new NumId(id),
                        AlignedSequenceId = new NumId(iateId),
                        RunId = new NumId(sampleId),
                        Hsps = hsps
                    });
                }
            }
            // Assigning null here too restores the null-versus-empty state that was encoded.
            _trackData.Hits = hits;
            _trackData.AlignedSequencesMap = seqs;
        }


        /// <summary>
        /// Writes one value per line by escaping newline as %0A and carriage return as %0D, e.g.
        /// "a\nb" becomes "a%0Ab". A null value is written as an empty line and so comes back as
        /// "".
        /// </summary>
        private void WriteCrLfLine(StreamWriter sw, string s) {
            if (s == null)
                s = "";
            s = s.Replace("\n", "%0A");
            s = s.Replace("\r", "%0D");
            sw.WriteLine(s);
        }

        /// <summary>
        /// Reads one line and undoes the escaping done by WriteCrLfLine.
        /// </summary>
        private string ReadCrLfLine([NotNull] StreamReader sr) {
            return sr.ReadLine().Replace("%0A", "\n").Replace("%0D", "\r");
        }

        /// <summary>
        /// Output layout is the hit count, then a length-prefixed deflated text block (hit names,
        /// then three lines per aligned sequence), then a length-prefixed bit block from
        /// CompressHits. Nothing is re-encoded if compressed data already exists.
        /// </summary>
        public void Compress() {
            if(_trackData.Histogram != null) {
                _trackData.CompressedHistogram = NucHistogramUtils.CompressBins(_trackData.Histogram.BinSize, _trackData.Histogram.Bins);
                // The histogram is dropped once compressed; Decompress rebuilds it.
                _trackData.Histogram = null;
            }

            if (_trackData.CompressedBlastRunData == null && _trackData.Hits != null) {
                using (MemoryStream ms = new MemoryStream()) {
                    BinaryWriter bw = new BinaryWriter(ms);
                    // Decompress skips this count, because the bit block carries its own.
                    bw.Write(_trackData.Hits.Count());
                    byte[] bufh = null;
                    using (MemoryStream msh = new MemoryStream()) {
                        var ds = new System.IO.Compression.DeflateStream(msh, System.IO.Compression.CompressionMode.Compress);
                        StreamWriter s = new StreamWriter(ds, Encoding.UTF8);
                        if (_trackData.Hits != null)
                            StringListCompressor.CompressToStream(ds, _trackData.Hits.Select(s0 => s0.Name));
                        if (_trackData.AlignedSequencesMap != null) {
                            foreach (var nid in _trackData.AlignedSequencesMap.Keys) {
                                var aln = _trackData.AlignedSequencesMap[nid];
                                // Text fields move into this block and are nulled on the object.
                                // Decompress reassigns them in the rebuilt map's enumeration
                                // order, so that order must match the order used here.
                                WriteCrLfLine(s, aln.Accession);
                                aln.Accession = null;
                                WriteCrLfLine(s, aln.Description);
                                aln.Description = null;
                                WriteCrLfLine(s, aln.Name);
                                aln.Name = null;
                            }
                        }
                        // Closing the writer also closes the deflate stream, which completes the
                        // compressed output before msh is copied.
                        s.Close();
                        bufh = msh.ToArray();
                    }
                    bw.Write(bufh.Length);
                    bw.Write(bufh, 0, bufh.Length);

                    // Widths must be computed before CompressHits writes them into the header.
                    AnalyzeHits();
                    using (MemoryStream msh = new MemoryStream()) {
                        byte[] buf;
                        // The bit writer is disposed before the bytes are taken from msh.
                        using (QualaraOutBitStream os = new QualaraOutBitStream(msh, false)) {
                            CompressHits(os);
                        }
                        msh.Close();
                        buf = msh.ToArray();
                        bw.Write(buf.Length);
                        bw.Write(buf, 0, buf.Length);
                    }
                    bw.Close();
                    _trackData.CompressedBlastRunData = ms.ToArray();
                }
            }
        }
        
        /// <summary>
        /// Reads the layout that Compress writes. The bit block is decoded first, so Hits and
        /// AlignedSequencesMap exist before names and text lines are assigned to them.
        /// </summary>
        public void Decompress() {
            if (_trackData.CompressedHistogram != null) {
                int binSize;
                var points = NucHistogramUtils.Decompress(_trackData.CompressedHistogram, out binSize);
                // A stored bin size of 0 falls back to BIN_SIZE (30000).
                if (binSize == 0)
                    binSize = BlastRunTrackData.BIN_SIZE;
                _trackData.Histogram = new NucHistogram(binSize, points);
                _trackData.CompressedHistogram = null;
            }
            if (_trackData.CompressedBlastRunData != null) {
                using (MemoryStream ms = new MemoryStream(_trackData.CompressedBlastRunData)) {
                    BinaryReader br = new BinaryReader(ms);
                    // The hit count is skipped; DecompressHsps reads the count from the bit block.
                    br.ReadInt32();
                    int size = br.ReadInt32();
                    byte[] bufh = new byte[size];
                    br.Read(bufh, 0, size);
                    var ds = new System.IO.Compression.DeflateStream(new MemoryStream(bufh), System.IO.Compression.CompressionMode.Decompress);
                    StreamReader s = new StreamReader(ds, Encoding.UTF8);
                    int blen = br.ReadInt32();
                    byte[] buf = new byte[blen];
                    br.Read(buf, 0, blen);
                    using (MemoryStream ms2 = new MemoryStream(buf)) {
                        var b = new QualaraInBitStream(ms2, true);
                        DecompressHsps(b);
                    }
                    if (_trackData.Hits != null) {
                        // Names are assigned by position, in the order the hits were written.
                        var names = StringListCompressor.DecompressFromStream(ds, _trackData.Hits.Count);
                        int i = 0;
                        foreach (var str in names) {
                            _trackData.Hits[i++].Name = str;
                        }
                    }
                    if (_trackData.AlignedSequencesMap != null) {
                        // Three lines per sequence, in the order Compress wrote them: accession,
                        // description, name.
                        foreach (var key in _trackData.AlignedSequencesMap.Keys) {
                            var aln = _trackData.AlignedSequencesMap[key];
                            aln.Accession = ReadCrLfLine(s);
                            aln.Description = ReadCrLfLine(s);
                            aln.Name = ReadCrLfLine(s);
                        }
                    }
                }
                // Clearing this makes a second call skip the hit data.
                _trackData.CompressedBlastRunData = null;
            }
        }
    }
}
