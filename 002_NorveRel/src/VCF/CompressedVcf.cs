/*
 * Converts one VCF input into compressed block files for SNPs, an optional sampled SNP file and
 * coverage, and later reads those files back as per-contig tiles and sample/contig listings.
 * Callers open output files first and may set codec, memory and sample-filter options before
 * calling Parse. Parse runs an IVcfHandler chosen from the open files: its header callback fixes
 * the sample list and creates the lane block builders, and its line callback feeds extracted SNPs
 * or coverage rows into them. Every output file starts with a header holding a tag, codec version,
 * compression format and sample names; the header is written for a new file and read back when
 * appending. Builders are created lazily and cached, so query methods reuse what parsing built or
 * build readers over existing files. When both SNP and coverage files are open, lines reach the
 * two builders through two worker threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Exceptions;
using Qualara.IO;
using Qualara.IO.Block;
using Qualara.Threading;
using NorveRel.Common;
using NorveRel.CommonModels;
using NorveRel.Tiles;

namespace NorveRel.VCF
{
    public class CompressedVcf : IDisposable
    {
        /// <summary>
        /// Tag bytes written at the start of SNP and sampled SNP files and checked by ReadHeader; a
        /// file whose first bytes differ is rejected with a FormatException.
        /// </summary>
        public static readonly ByteString SNP_FILE_TAG = new ByteString("SnpBlockFile");
        /// <summary>
        /// Tag for coverage block files, checked the same way by ReadHeader when a coverage file is
        /// appended to.
        /// </summary>
        public static readonly ByteString COVERAGE_FILE_TAG = new ByteString("CovBlockFile");
        /// <summary>
        /// SNP target. Together with _coverageStream, whether it is set decides which handler Parse
        /// picks and whether Parse runs at all.
        /// </summary>
        private OutputStreamInfo _snpStream;
        /// <summary>
        /// Sampled SNP target. It is read only while the SNP builder is being created, which then
        /// also writes sampled tiles to it.
        /// </summary>
        private OutputStreamInfo _sampledSnpStream;
        private OutputStreamInfo _coverageStream;
        /// <summary>
        /// When null, new files use the codec's latest version and preferred format. For appended
        /// files, the version and format stored in the file header win over these properties.
        /// </summary>
        public short? SnpCodecVersion { get; set; }
        public CompressionFormat? SnpCompressionFormat { get; set; }

        public short? CoverageCodecVersion { get; set; }
        public CompressionFormat? CoverageCompressionFormat { get; set; }
        /// <summary>
        /// Total cache budget, split evenly among the open output files by GetAdjustedCacheSize.
        /// </summary>
        public long MemoryCacheSizeBytes { get; set; }
        public bool Lenient { get; set; }
        public int ProgressIntervalMillis { get; set; }
        /// <summary>
        /// Zero disables the forced garbage collection in ReportProgressIfNeeded.
        /// </summary>
        public long MemoryUsageGcThresholdBytes { get; set; }
        /// <summary>
        /// Optional. When it is null, the line handlers skip progress reporting and cancellation
        /// checks entirely.
        /// </summary>
        public ICancellableTask Status { get; set; }
        public IErrorLogger ErrorLogger { get; set; }
        /// <summary>
        /// Given to the parser as its sample list before parsing starts. ExcludedSampleNames is
        /// applied later, in HandleHeader, after trimming and lower-casing.
        /// </summary>
        public IList<string> IncludedSampleNames { get; set; }
        public IList<string> ExcludedSampleNames { get; set; }

        private readonly SnpCodec _snpCodec;
        private readonly CoverageCodec _coverageCodec;
        private LaneBlockBuilder<SnpTileSlim, SnpModelSlim> _snpBuilder;
        private LaneBlockBuilder<CoverageTileSlim, CoverageRow> _coverageBuilder;
        /// <summary>
        /// These decompressors are built with the flag set to false and are used only to read a
        /// tile's summary (SNP count, or coverage count, sum and max) when listing tiles. Each is
        /// set as a side effect of creating the matching builder.
        /// </summary>
        private Func<int, byte[], SnpTileSlim> _snpHeaderDecompressor;
        private Func<int, byte[], CoverageTileSlim> _coverageHeaderDecompressor;
        private const long DEFAULT_MEMORY_SIZE_BYTES = 128L * 1024 * 1024; // 128MB by default

        /// <summary>
        /// Created on the first Parse and restarted by ReportProgressIfNeeded after each report, so
        /// it measures time since the last report.
        /// </summary>
        private Stopwatch _watch;
        private IFileSource _vcfFileSource;
        /// <summary>
        /// The parser currently running, kept so HandleHeader can narrow its sample list after
        /// exclusions.
        /// </summary>
        private IVcfParser _currentParser;
        /// <summary>
        /// Set by ConserveMemory and read only when a builder is created, so it must be set before
        /// parsing or querying.
        /// </summary>
        private bool _conserveMemory;

        public CompressedVcf()
        {
            ProgressIntervalMillis = 1000;
            Lenient = true;
            _snpCodec = new SnpCodec();
            _coverageCodec = new CoverageCodec();
            MemoryCacheSizeBytes = DEFAULT_MEMORY_SIZE_BYTES;
            MemoryUsageGcThresholdBytes = 0;
            _currentParser = null;
            _conserveMemory = false;
        }

        /// <summary>
        /// Replacing an open SNP target also disposes both cached builders, so the next query or
        /// Parse rebuilds them against the current files. The file is not touched until a builder
        /// opens it, and append only takes effect if the file already exists.
        /// </summary>
        public void OpenSnpFile(string path, bool append)
        {
            if (_snpStream != null)
            {
                _snpStream.Dispose();
                if (_snpBuilder != null)
                {
                    _snpBuilder.Dispose();
                    _snpBuilder = null;
                }
                if (_coverageBuilder != null)
                {
                    _coverageBuilder.Dispose();
                    _coverageBuilder = null;
                }

            }
            _snpStream = new OutputStreamInfo(path, append);
        }

        /// <summary>
        /// Dropping the SNP builder makes the next builder creation attach the new sampled file,
        /// because CreateSampledFile is called only while a SNP builder is being built.
        /// </summary>
        public void OpenSampledSnpFile(string path, bool append)
        {
            if (_snpBuilder != null)
            {
                _snpBuilder.Dispose();
                _snpBuilder = null;
                // The builder closed the SNP file it owned, so that file is reopened to append.
                _snpStream = new OutputStreamInfo(_snpStream.Path, true);
            }
            if (_sampledSnpStream != null)
            {
                _sampledSnpStream.Dispose();
            }
            _sampledSnpStream = new OutputStreamInfo(path, append);
        }

        /// <summary>
        /// Only the coverage builder is discarded; the SNP builder is left in place.
        /// </summary>
        public void OpenCoverageFile(string path, bool append)
        {
            if (_coverageBuilder != null)
            {
                _coverageBuilder.Dispose();
                _coverageBuilder = null;
            }
            if (_coverageStream != null)
            {
                _coverageStream.Dispose();
            }
            _coverageStream = new OutputStreamInfo(path, append);
        }

        /// <summary>
        /// Pins both codecs to GZip with version 1 or 0. Version 1 equals the legacyVersion passed
        /// to CreateHeader, so tiles from such files come back with their per-tile header cropped
        /// whenever the codec reports a positive header length. Tiles from version 0 files are
        /// never cropped.
        /// </summary>
        public void SetLegacyMode(bool encodeHeader = true)
        {
            if (encodeHeader)
            {
                SnpCodecVersion = 1;
                CoverageCodecVersion = 1;
            }
            else
            {
                SnpCodecVersion = 0;
                CoverageCodecVersion = 0;
            }
            SnpCompressionFormat = CompressionFormat.GZip;
            CoverageCompressionFormat = CompressionFormat.GZip;
        }

        /// <summary>
        /// Only affects builders created after this call.
        /// </summary>
        public void ConserveMemory()
        {
            _conserveMemory = true;
        }

        /// <summary>
        /// Returns without doing anything when neither a SNP nor a coverage file is open; an open
        /// sampled file alone is not enough. Only the first file the source yields is parsed. The
        /// handler is disposed before the builders are flushed, so with the threaded handler the
        /// last partial batch has been consumed and the workers have stopped before Flush runs.
        /// </summary>
        public void Parse(string vcfFilePath, bool leaveOpen = false, IVcfParser parser = null)
        {
            if (_snpStream == null && _coverageStream == null)
            {
                return;
            }

            // Kept in a field so that ReportProgressIfNeeded can read the current file's progress.
            _vcfFileSource = FileSourceFactory.GetFileSource(vcfFilePath);

            using (_vcfFileSource)
            {
                if (!_vcfFileSource.NextFile())
                {
                    throw new QualaraException("No input files found in \"" + vcfFilePath + "\"");
                }
                if (_watch == null)
                {
                    _watch = new Stopwatch();
                }
                using (IVcfHandler parseHandler = this.CreateParseHandler())
                {
                    using (_currentParser = parser ?? new VcfFormatParser())
                    {
                        // IncludedSampleNames may be null. HandleHeader may later replace this
                        // list when exclusions apply.
                        _currentParser.SampleNames = IncludedSampleNames;
                        _currentParser.Lenient = Lenient;
                        _currentParser.ParseSnpId = false;
                        // Coverage columns are parsed only when a coverage file will receive them.
                        // SNP IDs and indels are never parsed.
                        _currentParser.ParseCoverage = _coverageStream != null;
                        _currentParser.ParseIndels = false;

                        // Start resumes a stopwatch left over from an earlier Parse rather than
                        // resetting it.
                        _watch.Start();
                        _currentParser.Parse(_vcfFileSource.CurrentFileStream, parseHandler, leaveOpen);
                    }
                }

                // Flush pushes buffered tiles to the streams. A builder may still be null here,
                // for example when the VCF header listed no samples, because during parsing only
                // HandleHeader creates builders.
                if (_snpBuilder != null)
                {
                    _snpBuilder.Flush();
                }
                if (_coverageBuilder != null)
                {
                    _coverageBuilder.Flush();
                }
            }
        }

        /// <summary>
        /// Returns null until a builder exists, that is, before Parse or a query has created one.
        /// </summary>
        public ParsingStatistics GetSnpParsingStatistics()
        {
            return _snpBuilder == null ? null : _snpBuilder.GetParsingStatistics();
        }

        public ParsingStatistics GetCoverageParsingStatistics()
        {
            return _coverageBuilder == null ? null : _coverageBuilder.GetParsingStatistics();
        }

        /// <summary>
        /// When both files are open, the threaded handler is chosen so that SNP and coverage
        /// extraction run in parallel. The null return is never reached from Parse, which exits
        /// early when neither file is open.
        /// </summary>
        private IVcfHandler CreateParseHandler()
        {
            if (_snpStream != null)
            {
                if (_coverageStream == null)
                {
                    return new SnpParseHandler(this);
                }

                return new HeavyParallelParseHandler(this);
            }
            if (_coverageStream != null)
            {
                return new CoverageParseHandler(this);
            }
            return null;
        }

        /// <summary>
        /// For appended files whose sample names are not yet known, creating the builder reads the
        /// file header and fills the names in. Names from the SNP, sampled SNP and coverage headers
        /// are merged in that order into one set, so a name found in several files appears once.
        /// Each name's position in that set is used as its sample index elsewhere in this class.
        /// Returns null, not an empty list, when no file has names.
        /// </summary>
        public IList<string> GetSampleNames()
        {
            LinkedSet<string> sampleNames = new LinkedSet<string>();
            var sampleNamesFound = false;
            if (_snpStream != null && _snpStream.OpenExisting && _snpStream.SampleNames == null)
            {
                CreateSnpBuilder();
            }
            if (_coverageStream != null && _coverageStream.OpenExisting && _coverageStream.SampleNames == null)
            {
                CreateCoverageBuilder();
            }
            foreach (OutputStreamInfo s in new[] {_snpStream, _sampledSnpStream, _coverageStream})
            {
                if (s != null && s.SampleNames != null)
                {
                    sampleNames.AddRange(s.SampleNames);
                    sampleNamesFound = true;
                }
            }
            if (!sampleNamesFound)
            {
                return null;
            }

            return sampleNames;
        }

        /// <summary>
        /// Maps each sample to the contigs it has data in, ordered by sample name in natural order;
        /// samples with no data are left out. Unlike GetSamplesForContigs, this flushes the
        /// builders first. If a name occurs twice, the later index wins in indexBySample.
        /// </summary>
        [Obsolete("Use GetSamplesForContigs instead")]
        public IEnumerable<SampleContigInfo> GetContigsForSamples()
        {
            IList<string> sampleNames = this.GetSampleNames();
            if (sampleNames == null)
            {
                return null;
            }

            var indexBySample = new Dictionary<string, int>();
            for (var i = 0; i < sampleNames.Count; i++)
            {
                indexBySample[sampleNames[i]] = i;
            }

            var contigsBySample = new MultiDictionary<string, string>();
            this.AppendKeys(contigsBySample, sampleNames, this.CreateSnpBuilder());
            this.AppendKeys(contigsBySample, sampleNames, this.CreateCoverageBuilder());

            var sampleList = contigsBySample.Keys.ToList();
            sampleList.Sort(QualaraUtil.NATURAL_STRING_COMPARER);

            return sampleList.Select(key => new SampleContigInfo(key, indexBySample[key], contigsBySample[key]));
        }

        /// <summary>
        /// Builder keys are sample indices. Indices outside the name list are dropped silently
        /// here, whereas GetSamplesForContig throws for them.
        /// </summary>
        private void AppendKeys<TDataTile, TDataItem>(MultiDictionary<string, string> contigsBySample, IList<string> sampleNames, LaneBlockBuilder<TDataTile, TDataItem> builder)
            where TDataTile : INucDataTile<TDataItem>
            where TDataItem : INucData
        {
            if (builder == null)
            {
                return;
            }
            builder.Flush();
            foreach (var kv in builder.GetContigsForSamples())
            {
                if (kv.Key >= 0 && kv.Key < sampleNames.Count)
                {
                    contigsBySample.Add(sampleNames[kv.Key], kv.Value.ToString());
                }
            }
        }

        /// <summary>
        /// This is an iterator, so nothing runs, including builder creation, until enumeration
        /// starts. Contigs come out in natural order (for example chr2 before chr10), and each
        /// lists the union of samples seen by either builder on that contig.
        /// </summary>
        public IEnumerable<ContigSampleInfo> GetSamplesForContigs()
        {
            var sampleNames = this.GetSampleNames();
            if (sampleNames == null)
            {
                yield break;
            }

            var contigNames = new SortedSet<ByteString>(ByteString.NATURAL_COMPARER);
            var currentSnpBuilder = this.CreateSnpBuilder();
            this.AppendContigs(contigNames, currentSnpBuilder);
            var currentCoverageBuilder = this.CreateCoverageBuilder();
            this.AppendContigs(contigNames, currentCoverageBuilder);
            foreach (var contigName in contigNames)
            {
                var samples = this.GetSamplesForContig(contigName, sampleNames, currentSnpBuilder, currentCoverageBuilder).ToList();
                yield return new ContigSampleInfo(contigName.ToString(), samples);
            }
        }

        /// <summary>
        /// Reads the builder fields after GetSampleNames has run, which may just have created
        /// builders for appended files. Otherwise it sees only builders made by Parse, and it
        /// yields nothing when none exist.
        /// </summary>
        public IEnumerable<SampleInfo> GetSamplesForContig(ByteString contigName)
        {
            var sampleNames = this.GetSampleNames();
            if (sampleNames == null)
            {
                return Enumerable.Empty<SampleInfo>();
            }
            return this.GetSamplesForContig(contigName, sampleNames, this._snpBuilder, this._coverageBuilder);
        }

        /// <summary>
        /// Sample indices go into a sorted set, so the output is ordered by index and an index seen
        /// by both builders appears once. Because this is an iterator, an out-of-range index throws
        /// only when enumeration reaches it, after earlier samples have already been yielded. Null
        /// names are skipped.
        /// </summary>
        private IEnumerable<SampleInfo> GetSamplesForContig(ByteString contigName, IList<string> sampleNames, LaneBlockBuilder<SnpTileSlim, SnpModelSlim> currentSnpBuilder, LaneBlockBuilder<CoverageTileSlim, CoverageRow> currentCoverageBuilder)
        {
            var samples = new SortedSet<int>();
            this.AppendSamples(samples, contigName, currentSnpBuilder);
            this.AppendSamples(samples, contigName, currentCoverageBuilder);

            foreach (var sampleIdx in samples)
            {
                if (sampleIdx < 0 || sampleIdx >= sampleNames.Count)
                {
                    throw new QualaraException($"Unexpected sample index {sampleIdx}; expected a value between 0 and {sampleNames.Count}");
                }
                var sampleName = sampleNames[sampleIdx];
                if (sampleName != null)
                {
                    yield return new SampleInfo(sampleIdx, sampleName);
                }
            }
        }

        private void AppendContigs<TDataTile, TDataItem>(ICollection<ByteString> contigNames, LaneBlockBuilder<TDataTile, TDataItem> builder)
            where TDataTile : INucDataTile<TDataItem>
            where TDataItem : INucData
        {
            if (builder == null)
            {
                return;
            }
            foreach (var contigName in builder.GetAllContigNames())
            {
                contigNames.Add(contigName);
            }
        }

        private void AppendSamples<TDataTile, TDataItem>(SortedSet<int> samples, ByteString contigName, LaneBlockBuilder<TDataTile, TDataItem> builder)
            where TDataTile : INucDataTile<TDataItem>
            where TDataItem : INucData
        {
            if (builder != null)
            {
                samples.AddRange(builder.GetSamplesForContig(contigName));
            }
        }

        /// <summary>
        /// Unlike the other queries, this never creates builders, so it returns an empty list until
        /// Parse or another query has made one.
        /// </summary>
        public IList<string> GetContigNames()
        {
            LinkedSet<string> contigNames = new LinkedSet<string>();
            if (_snpBuilder != null)
            {
                contigNames.AddRange(_snpBuilder.GetAllContigNames().Select(c => c.ToString()));
            }
            if (_coverageBuilder != null)
            {
                contigNames.AddRange(_coverageBuilder.GetAllContigNames().Select(c => c.ToString()));
            }
            return contigNames;
        }

        /// <summary>
        /// Returns null when no SNP file is open. Tiles are produced lazily: each enumerated block
        /// is decompressed with the summary decompressor only to read its SNP count. The position
        /// is derived from the block index; for example, block 3 with a tile size of 1000 gives
        /// position 3000.
        /// </summary>
        public IEnumerable<SnpTileInfo> LoadSnpTiles(ByteString contigName = null)
        {
            var builder = this.CreateSnpBuilder();
            if (builder == null)
            {
                return null;
            }

            var headerLength = this._snpStream.HeaderLength;
            // Cropping applies only to version-1 files with a positive per-tile header length. The
            // summary decompressor still receives the full, uncropped block.
            if (headerLength > 0 && this._snpStream.CropHeader)
            {
                return builder.LoadAllCompressedBlocks(contigName)
                    .Select(info =>
                    {
                        var compressedBytes = info.CompressedBlock;
                        var rawPosition = info.BlockIndex * builder.TileSizeNucs; // BlockIndex = tile start divided by tile size, start = tileIndex * tileSize
                        var tile = this._snpHeaderDecompressor(rawPosition, compressedBytes);
                        // The sampled block, when present, is cropped by the same header length.
                        return new SnpTileInfo(info.ContigName, rawPosition, info.LaneIndex, CropHeader(compressedBytes, headerLength), info.SampledBlock == null ? null : CropHeader(info.SampledBlock, headerLength), tile.SnpCount);
                    });
            }
            return builder.LoadAllCompressedBlocks(contigName)
                .Select(info =>
                {
                    var compressedBytes = info.CompressedBlock;
                    var rawPosition = info.BlockIndex * builder.TileSizeNucs; // BlockIndex = tile start divided by tile size, start = tileIndex * tileSize
                    var tile = this._snpHeaderDecompressor(rawPosition, compressedBytes);
                    return new SnpTileInfo(info.ContigName, rawPosition, info.LaneIndex, compressedBytes, info.SampledBlock, tile.SnpCount);
                });
        }

        /// <summary>
        /// Same scheme as LoadSnpTiles, except that each tile's count, sum and max are read from
        /// its summary instead of a SNP count, and there is no sampled block.
        /// </summary>
        public IEnumerable<CoverageTileInfo> LoadCoverageTiles(ByteString contigName = null)
        {
            if (_coverageStream == null)
            {
                return null;
            }

            var builder = this.CreateCoverageBuilder();
            if (builder == null)
            {
                return null;
            }

            var headerLength = this._coverageStream.HeaderLength;
            if (headerLength > 0 && this._coverageStream.CropHeader)
            {
                return builder.LoadAllCompressedBlocks(contigName)
                    .Select(info =>
                    {
                        var compressedBytes = info.CompressedBlock;
                        var rawPosition = info.BlockIndex * builder.TileSizeNucs; // BlockIndex = tile start divided by tile size, start = tileIndex * tileSize
                        var tile = this._coverageHeaderDecompressor(rawPosition, compressedBytes);
                        return new CoverageTileInfo(info.ContigName, rawPosition, info.LaneIndex, CropHeader(compressedBytes, headerLength), tile.Count, tile.Sum, tile.Max);
                    });
            }
            return builder.LoadAllCompressedBlocks(contigName)
                .Select(info =>
                {
                    var compressedBytes = info.CompressedBlock;
                    var rawPosition = info.BlockIndex * builder.TileSizeNucs; // BlockIndex = tile start divided by tile size, start = tileIndex * tileSize
                    var tile = this._coverageHeaderDecompressor(rawPosition, compressedBytes);
                    return new CoverageTileInfo(info.ContigName, rawPosition, info.LaneIndex, compressedBytes, tile.Count, tile.Sum, tile.Max);
                });
        }

        /// <summary>
        /// Returns a copy without the first headerLength bytes. For example, 100 bytes with a
        /// 12-byte header yield an 88-byte array holding bytes 12 to 99. Equal lengths give an
        /// empty array, and a header longer than the block throws.
        /// </summary>
        private byte[] CropHeader(byte[] compressedBytes, int headerLength)
        {
            var croppedLength = compressedBytes.Length - headerLength;
            if (croppedLength < 0)
            {
                throw new ArgumentException("Header length (" + headerLength + ") is longer than total bytes (" + compressedBytes.Length + ")");
            }
            var crop = new byte[croppedLength];
            Buffer.BlockCopy(compressedBytes, headerLength, crop, 0, croppedLength);
            return crop;
        }

        /// <summary>
        /// Returns the cached builder, or builds one over the SNP file, or returns null when no SNP
        /// file is open. A new file gets a header written from SnpCodecVersion and
        /// SnpCompressionFormat or the codec defaults. For an appended file the stored header
        /// decides version and format, and everything below uses snpHeader rather than the
        /// properties.
        /// </summary>
        private LaneBlockBuilder<SnpTileSlim, SnpModelSlim> CreateSnpBuilder()
        {
            if (this._snpBuilder != null)
            {
                return this._snpBuilder;
            }
            FileHeader snpHeader;
            var snpStream = this.CreateHeader(_snpStream, SNP_FILE_TAG, this.SnpCodecVersion ?? _snpCodec.LatestVersion, this.SnpCompressionFormat ?? _snpCodec.PreferredCompressionFormat, 1, out snpHeader);
            if (snpStream == null)
            {
                return null;
            }
            // Computed once here and also used for the sampled file below.
            var adjustedCacheSize = GetAdjustedCacheSize(); 
            var snpCompressor = _snpCodec.BuildCompressor(snpHeader.Version, snpHeader.Format);
            // Stored in a field for LoadSnpTiles. The other decompressor, built with the flag set
            // to true, goes to the builder.
            this._snpHeaderDecompressor = this._snpCodec.BuildDecompressor(snpHeader.Version, snpHeader.Format, false);
            var snpDecompressor = this._snpCodec.BuildDecompressor(snpHeader.Version, snpHeader.Format, true);
            // This is the length LoadSnpTiles crops from each tile. It depends only on the
            // version, with the flag set to true.
            this._snpStream.HeaderLength = this._snpCodec.GetHeaderLength(snpHeader.Version, true);
            // The stream info's SampleNames must be non-null here. It is either read from the file
            // header when appending, or set by SetSampleNames from the VCF header before
            // HandleHeader creates the builder. The tile factory records in each tile how many
            // SNPs went into it.
            var newBuilder = new LaneBlockBuilder<SnpTileSlim, SnpModelSlim>(this._snpStream.SampleNames.Count, snpStream, Snps.SNP_TILE_SIZE,
                (int tileStart, SnpTileSlim tile) => snpCompressor(tile),
                snpDecompressor.Invoke,
                (int tileStart, IList<SnpModelSlim> items) => new SnpTileSlim(items) {SnpCount = items.Count},
                 this._snpStream.OpenExisting, adjustedCacheSize);

            // Memory compression is given an appender factory, a flag saying whether the appender
            // supports this file version, and a partial compressor using the same version and
            // format.
            if (this._conserveMemory)
            {
                newBuilder.EnableMemoryCompression(
                    () => new SnpTileAppender(),
                    new SnpTileAppender().IsCompatibleWith(snpHeader.Version),
                    this._snpCodec.BuildPartialCompressor(snpHeader.Version, snpHeader.Format, true));
            }

            // The sampled file is forced to the main file's version and format. This overwrites
            // snpHeader, which is not read again after this point.
            var sampledSnpStream = this.CreateHeader(this._sampledSnpStream, SNP_FILE_TAG, snpHeader.Version, snpHeader.Format, 1, out snpHeader);
            if (sampledSnpStream != null)
            {
                // Sampled tiles are derived from each tile's SNPs through
                // VcfCompression.SampleSnpsEnumerable, which also receives the count the builder
                // supplies.
                newBuilder.CreateSampledFile(sampledSnpStream,
                    (int tileStart, int count, IEnumerable<SnpModelSlim> snps) => VcfCompression.SampleSnpsEnumerable(snps, count), this._sampledSnpStream.OpenExisting, adjustedCacheSize, true);
            }

            // The builder is cached only after setup completes, so a throw above leaves no
            // half-built builder in the field.
            this._snpBuilder = newBuilder;
            return this._snpBuilder;
        }

        /// <summary>
        /// Counterpart of CreateSnpBuilder for coverage, with coverage bins as tiles and no sampled
        /// file. Each tile is built by computing statistics over its rows, and LoadCoverageTiles
        /// later reads these back as count, sum and max.
        /// </summary>
        private LaneBlockBuilder<CoverageTileSlim, CoverageRow> CreateCoverageBuilder()
        {
            if (this._coverageBuilder != null)
            {
                return this._coverageBuilder;
            }
            FileHeader coverageHeader;
            var coverageStream = this.CreateHeader(_coverageStream, COVERAGE_FILE_TAG, this.CoverageCodecVersion ?? _coverageCodec.LatestVersion, this.CoverageCompressionFormat ?? _coverageCodec.PreferredCompressionFormat, 1, out coverageHeader);
            if (coverageStream == null)
            {
                return null;
            }
            var coverageCompressor = this._coverageCodec.BuildCompressor(coverageHeader.Version, coverageHeader.Format);
            var coverageDecompressor = this._coverageCodec.BuildDecompressor(coverageHeader.Version, coverageHeader.Format, true);
            this._coverageHeaderDecompressor = this._coverageCodec.BuildDecompressor(coverageHeader.Version, coverageHeader.Format, false);
            this._coverageStream.HeaderLength = this._coverageCodec.GetHeaderLength(coverageHeader.Version, true);
            // Unlike the SNP path, the field is assigned before memory compression is enabled.
            this._coverageBuilder = new LaneBlockBuilder<CoverageTileSlim, CoverageRow>(this._coverageStream.SampleNames.Count, coverageStream, Snps.COVERAGE_BIN_SIZE,
                (int tileStart, CoverageTileSlim tile) => coverageCompressor(tile),
                coverageDecompressor.Invoke,
                (int tileStart, IList<CoverageRow> items) => VcfCompression.ComputeStatistics(new CoverageTileSlim() {Coverage = items}),
                this._coverageStream.OpenExisting, 
                GetAdjustedCacheSize()
                );

            if (this._conserveMemory)
            {
                this._coverageBuilder.EnableMemoryCompression(
                    () => new CoverageTileAppender(),
                    new CoverageTileAppender().IsCompatibleWith(coverageHeader.Version),
                    this._coverageCodec.BuildPartialCompressor(coverageHeader.Version, coverageHeader.Format, true));
            }
            return this._coverageBuilder;
        }

        /// <summary>
        /// Opens the stream and leaves it positioned after the header, either by reading the header
        /// of an existing file or by writing one for a new file, so the builder's first access
        /// starts at block data. Returns null, with header set to null, when the target is not
        /// open.
        /// </summary>
        private Stream CreateHeader(OutputStreamInfo outputStreamInfo, ByteString tag, short version, CompressionFormat format, short legacyVersion, out FileHeader header)
        {
            header = null;
            if (outputStreamInfo == null)
            {
                return null;
            }
            var stream = outputStreamInfo.OpenStream();
            if (stream == null)
            {
                return null;
            }

            if (outputStreamInfo.OpenExisting)
            {
                // A wrong tag throws here. The file's stored names replace any names set earlier,
                // so an appended file keeps its original sample list.
                header = this.ReadHeader(stream, tag);
                if (header.SampleNames != null)
                {
                    outputStreamInfo.SampleNames = header.SampleNames.Select(s => s.ToString()).ToList();
                }
            }
            else
            {
                // create header
                header = new FileHeader
                         {
                             Version = version,
                             Format = format,
                             SampleNames = outputStreamInfo.SampleNames == null ? new List<ByteString>() : outputStreamInfo.SampleNames.Select(n => new ByteString(n)).ToList()
                         };
                // Flushed right away so the header reaches the file even if no block is ever
                // written.
                this.WriteHeader(stream, tag, header);
                stream.Flush();
            }

            // Cropping follows the header's actual version, which for an appended file is the
            // stored version rather than the requested one.
            outputStreamInfo.CropHeader = header.Version == legacyVersion;
            
            return stream;
        }

        /// <summary>
        /// Reads the layout written by WriteHeader: tag bytes of the expected tag's length, an
        /// Int16 version, an Int16 compression format, an Int32 sample count, then that many byte
        /// strings. A count of 0 gives an empty array, never null.
        /// </summary>
        internal FileHeader ReadHeader(Stream stream, ByteString byteTag)
        {
            var header = new FileHeader();
            var buffer = new byte[byteTag.Length];
            stream.ReadBuffer(buffer);
            var tag = new ByteString(buffer);
            if (!Equals(tag, byteTag))
            {
                throw new FormatException($"Unknown tag \"{tag}\", expected \"{byteTag}\"");
            }
            header.Version = SerializationUtils.ReadInt16(stream);
            header.Format = (CompressionFormat) SerializationUtils.ReadInt16(stream);
            var sampleCount = SerializationUtils.ReadInt32(stream);
            header.SampleNames = new ByteString[sampleCount];
            for (var i = 0; i < sampleCount; i++)
            {
                header.SampleNames[i] = SerializationUtils.ReadByteString(stream);
            }
            return header;
        }

        /// <summary>
        /// Null names are written as a count of zero, which ReadHeader reads back as an empty list.
        /// </summary>
        internal void WriteHeader(Stream stream, ByteString tag, FileHeader header)
        {
            stream.WriteBuffer(tag.GetBuffer());
            SerializationUtils.WriteInt16(stream, header.Version);
            SerializationUtils.WriteInt16(stream, header.Format);
            if (header.SampleNames == null)
            {
                SerializationUtils.WriteInt32(stream, 0);
                return;
            }
            SerializationUtils.WriteInt32(stream, header.SampleNames.Count);
            foreach (var s in header.SampleNames)
            {
                SerializationUtils.WriteByteString(stream, s);
            }
        }

        /// <summary>
        /// Counts the open targets that have a path and divides the budget evenly among them. For
        /// example, with the default 128 MB and all three files open, each gets 134217728 / 3 =
        /// 44739242 bytes. With no file open, the divisor stays 1.
        /// </summary>
        private long GetAdjustedCacheSize()
        {
            var fileCount = new[] {this._snpStream, this._sampledSnpStream, this._coverageStream}.Sum(s => s==null || !s.CanOpenStream()? 0: 1);
            return MemoryCacheSizeBytes / Math.Max(1, fileCount);
        }

        /// <summary>
        /// All open targets share one list instance holding the VCF sample IDs, in header order
        /// after exclusion.
        /// </summary>
        private void SetSampleNames(IList<SampleInfo> samples)
        {
            if (samples == null)
            {
                throw new ArgumentNullException(nameof(samples));
            }
            var sampleNames = samples.Select(s => s.Id).ToList();
            if (this._snpStream != null)
            {
                this._snpStream.SampleNames = sampleNames;
            }
            if (this._sampledSnpStream != null)
            {
                this._sampledSnpStream.SampleNames = sampleNames;
            }
            if (this._coverageStream != null)
            {
                this._coverageStream.SampleNames = sampleNames;
            }
        }

        /// <summary>
        /// Builders are released before the stream infos. Every field is nulled, so a second call
        /// does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_snpBuilder != null)
            {
                this._snpBuilder.Dispose();
                this._snpBuilder = null;
            }
            if (_coverageBuilder != null)
            {
                this._coverageBuilder.Dispose();
                this._coverageBuilder = null;
            }
            if (this._snpStream != null)
            {
                this._snpStream.Dispose();
                this._snpStream = null;
            }
            if (this._sampledSnpStream != null)
            {
                this._sampledSnpStream.Dispose();
                this._sampledSnpStream = null;
            }
            if (this._coverageStream != null)
            {
                this._coverageStream.Dispose();
                this._coverageStream = null;
            }
        }

        /// <summary>
        /// Rate-limited: below ProgressIntervalMillis it returns true at once. Otherwise it reports
        /// progress as a whole percentage (a progress of 0.375 becomes 37), restarts the timer, and
        /// forces a full collection when the optional threshold is exceeded. It returns false once
        /// Status is cancelled, and handlers pass that value back to the parser as their result.
        /// Callers check Status for null first, because this method dereferences it.
        /// </summary>
        private bool ReportProgressIfNeeded()
        {
            if (_watch.ElapsedMilliseconds > ProgressIntervalMillis)
            {
                if (_vcfFileSource != null)
                {
                    Status.Progress = new ProgressInfo((int)(100f * _vcfFileSource.GetCurrentFileProgress()), 100);
                }
                _watch.Restart();
                if (MemoryUsageGcThresholdBytes > 0 && GC.GetTotalMemory(false) > MemoryUsageGcThresholdBytes)
                {
                    GC.Collect();
                }

                return !Status.IsCancelled();
            }
            return true;
        }

        /// <summary>
        /// Applies ExcludedSampleNames by comparing trimmed, lower-cased IDs; for example, the
        /// entry " Sample1 " removes a sample with ID "sample1". Blank entries are ignored, and
        /// when exclusions apply, samples with empty IDs are dropped as well. The parser's sample
        /// list is then replaced with the remaining IDs. Sample names are set before the builders
        /// are created, because creating a builder reads how many there are.
        /// </summary>
        private void HandleHeader(VcfHeader header, bool loadSnps, bool loadCoverage)
        {
            var samples = header.Samples;
            if (this.ExcludedSampleNames != null && this.ExcludedSampleNames.Count > 0)
            {
                var excludedSet = new HashSet<string>(this.ExcludedSampleNames.Where(s=>!string.IsNullOrEmpty(s)).Select(s=>s.Trim().ToLowerInvariant()));
                samples = samples.Where(sample => !string.IsNullOrEmpty(sample.Id) && !excludedSet.Contains(sample.Id.Trim().ToLowerInvariant())).ToList();
                if (this._currentParser != null)
                {
                    this._currentParser.SampleNames = samples.Select(s => s.Id).ToList();
                }
            }
            this.SetSampleNames(samples);
            if (loadSnps)
            {
                this._snpBuilder = this.CreateSnpBuilder();
            }
            if (loadCoverage)
            {
                this._coverageBuilder = this.CreateCoverageBuilder();
            }
        }

        /// <summary>
        /// Always returns true, so parse errors are logged when a logger is set but never stop
        /// parsing.
        /// </summary>
        private bool ReportErrorIfNeeded(VcfParsingErrorInfo error)
        {
            if (this.ErrorLogger != null)
            {
                this.ErrorLogger.LogError($"Line {error.LineNo}: Error {error.WarningCode}, {error.Message}", error.VcfParseException);
            }
            return true;
        }

        /// <summary>
        /// Describes one output file: its path and lazily opened stream, plus the header facts the
        /// loaders need, namely its sample names, the per-tile header length and whether tiles are
        /// cropped.
        /// </summary>
        private class OutputStreamInfo: IDisposable
        {
            public readonly string Path;
            public readonly bool OpenExisting;
            public bool CropHeader;
            public Stream Stream;
            public int HeaderLength;
            public IList<string> SampleNames;

            public OutputStreamInfo(string path, bool openExisting)
            {
                Path = path;
                // Append is honoured only when the file already exists; otherwise the file is
                // created fresh.
                OpenExisting = openExisting && System.IO.File.Exists(path);
                Stream = null;
                SampleNames = null;
            }

            /// <summary>
            /// Checks only that a path exists, not that the file does. It is used for splitting the
            /// cache.
            /// </summary>
            public bool CanOpenStream()
            {
                return Path!=null;
            }

            /// <summary>
            /// Opens the file once and returns the same stream on later calls. An existing file is
            /// opened at position 0 so its header can be read. For a new target, any existing file
            /// is deleted with failures ignored, and File.Create truncates it in any case.
            /// </summary>
            public Stream OpenStream()
            {
                if (Stream != null)
                {
                    return Stream;
                }
                if (string.IsNullOrEmpty(Path))
                {
                    throw new ArgumentException("No path was specified");
                }
                if (OpenExisting)
                {
                    Stream = System.IO.File.Open(Path, FileMode.OpenOrCreate);
                }
                else
                {
                    try
                    {
                        if (System.IO.File.Exists(Path))
                        {
                            System.IO.File.Delete(Path);
                        }
                    }
                    catch
                    {
                    }
                    Stream = System.IO.File.Create(Path);
                }
                return Stream;
            }

            public void Dispose()
            {
                if (Stream != null)
                {
                    Stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Single-threaded handler for SNP-only output: every line goes straight into the SNP
        /// builder on the parser's thread.
        /// </summary>
        internal class SnpParseHandler : IVcfHandler
        {
            private readonly CompressedVcf parent;

            public SnpParseHandler(CompressedVcf parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// Headers without a samples list are accepted and otherwise ignored.
            /// </summary>
            public bool HandleHeader(VcfHeader header)
            {
                if (header.Samples != null)
                {
                    this.parent.HandleHeader(header, loadSnps: true, loadCoverage: false);
                }
                return true;
            }

            public bool HandleLine(VcfLine vcfLine, long lineNo)
            {
                // Add returns false for a duplicate position. That case is reported as an Overlap
                // warning, and because ReportErrorIfNeeded returns true, parsing continues.
                if (!this.parent._snpBuilder.Add(vcfLine.ContigName, vcfLine.Pos, VcfCompression.ExtractSnps(vcfLine)))
                {
                    return HandleError(new VcfParsingErrorInfo(VcfWarningCode.Overlap, $"Duplicate SNP for contig {vcfLine.ContigName}, position{vcfLine.Pos}", lineNo));
                }
                return this.parent.Status == null || this.parent.ReportProgressIfNeeded();
            }

            public bool HandleError(VcfParsingErrorInfo error)
            {
                return this.parent.ReportErrorIfNeeded(error);
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Coverage-only counterpart of SnpParseHandler; the result of Add is not checked here.
        /// </summary>
        internal class CoverageParseHandler : IVcfHandler
        {
            private readonly CompressedVcf parent;

            public CoverageParseHandler(CompressedVcf parent)
            {
                this.parent = parent;
            }

            public bool HandleHeader(VcfHeader header)
            {
                if (header.Samples != null)
                {
                    this.parent.HandleHeader(header, loadSnps: false, loadCoverage: true);
                }
                return true;
            }

            public bool HandleLine(VcfLine vcfLine, long lineNo)
            {
                this.parent._coverageBuilder.Add(vcfLine.ContigName, vcfLine.Pos, VcfCompression.ExtractCoverage(vcfLine));
                return this.parent.Status == null || this.parent.ReportProgressIfNeeded();
            }

            public bool HandleError(VcfParsingErrorInfo error)
            {
                return this.parent.ReportErrorIfNeeded(error);
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Producer/consumer handler with two spinning consumer threads, one per builder, sharing
        /// one spin lock with the producer. Each line is queued on both queues. The producer
        /// enqueues only while both queues hold fewer than QUEUE_SIZE / 2 = 250 lines, so a queue
        /// never exceeds 250 entries and always fits the consumers' 500-slot copy buffer.
        /// </summary>
        internal class ParallelParseHandler : IVcfHandler
        {
            private const int QUEUE_SIZE = 500;

            private readonly CompressedVcf parent;
            private readonly Thread[] workerThreads;
            private readonly CircularBuffer<VcfLine> snpQueue;
            private readonly CircularBuffer<VcfLine> coverageQueue;
            private bool done;
            private SpinLock queueLock;
            private SpinWait producerWait;

            public ParallelParseHandler(CompressedVcf parent)
            {
                this.parent = parent;
                this.done = false;
                this.workerThreads = new Thread[2];
                this.queueLock = new SpinLock(false);
                this.producerWait = new SpinWait();
                this.snpQueue = new CircularBuffer<VcfLine>(QUEUE_SIZE);
                this.coverageQueue = new CircularBuffer<VcfLine>(QUEUE_SIZE);
            }

            public bool HandleHeader(VcfHeader header)
            {
                if (header.Samples != null)
                {
                    this.parent.HandleHeader(header, loadSnps: true, loadCoverage: true);
                    // Threads are created only once the builders exist, and each consumer captures
                    // its builder at this point.
                    this.workerThreads[0] = new Thread(this.BuildConsumer(this.snpQueue, this.parent._snpBuilder, VcfCompression.ExtractSnps));
                    this.workerThreads[1] = new Thread(this.BuildConsumer(this.coverageQueue, this.parent._coverageBuilder, VcfCompression.ExtractCoverage));
                    foreach (Thread t in this.workerThreads)
                    {
                        t.Start();
                    }
                }
                return true;
            }

            public bool HandleLine(VcfLine vcfLine, long lineNo)
            {
                // Adding to both queues under one lock keeps them in step: a line is either in
                // both or in neither. If either queue holds 250 or more lines, the lock is
                // released and the producer spins before retrying.
                this.producerWait.Reset();
                while (true)
                {
                    var lockTaken = false;
                    try
                    {
                        this.queueLock.Enter(ref lockTaken);
                        if (this.snpQueue.Count < QUEUE_SIZE / 2 && this.coverageQueue.Count < QUEUE_SIZE / 2)
                        {
                            this.snpQueue.Add(vcfLine);
                            this.coverageQueue.Add(vcfLine);
                            break;
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            this.queueLock.Exit();
                        }
                    }
                    this.producerWait.SpinOnce();
                }
                return this.parent.Status == null || this.parent.ReportProgressIfNeeded();
            }

            /// <summary>
            /// Each consumer drains its whole queue under the lock into a private array, then calls
            /// the builder outside the lock, so the producer is not held up while a builder works.
            /// It exits only when it finds the queue empty after done has been set, so lines queued
            /// before Dispose are still processed.
            /// </summary>
            private ThreadStart BuildConsumer<TTile, TItem>(CircularBuffer<VcfLine> queue, LaneBlockBuilder<TTile, TItem> builder, Func<VcfLine, IEnumerable<TItem>> extract)
                where TTile : INucDataTile<TItem>
                where TItem : INucData
            {
                return () =>
                {
                    var parserQueue = new VcfLine[QUEUE_SIZE];
                    var consumerWait = new SpinWait();
                    while (true)
                    {
                        var lockTaken = false;
                        var count = 0;
                        try
                        {
                            this.queueLock.Enter(ref lockTaken);
                            count = queue.Count;
                            for (var i = 0; i < count; i++)
                            {
                                parserQueue[i] = queue[i];
                            }
                            queue.Clear();
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                this.queueLock.Exit();
                            }
                        }
                        if (count == 0)
                        {
                            if (this.done)
                            {
                                break;
                            }
                            consumerWait.SpinOnce();
                            continue;
                        }
                        for (var i = 0; i < count; i++)
                        {
                            var vcfLine = parserQueue[i];
                            builder.Add(vcfLine.ContigName, vcfLine.Pos, extract(vcfLine));
                        }
                        consumerWait.Reset();
                    }
                };
            }

            public bool HandleError(VcfParsingErrorInfo error)
            {
                return this.parent.ReportErrorIfNeeded(error);
            }

            /// <summary>
            /// Setting done and joining waits until both consumers have drained their queues, so
            /// the builders hold every line before the caller flushes them.
            /// </summary>
            public void Dispose()
            {
                this.done = true;
                foreach (Thread t in this.workerThreads.Where(t => t != null))
                {
                    t.Join();
                }
            }
        }

        /// <summary>
        /// Double-buffered handler used when both SNP and coverage files are open. The parser
        /// thread fills a list of up to 500 lines; when it is full, both workers receive that same
        /// list, and the producer waits until both have picked it up. The producer then swaps lists
        /// and fills the other one while the workers process the batch. producerGateCount counts
        /// the workers that have not yet taken the current batch.
        /// </summary>
        internal class HeavyParallelParseHandler : IVcfHandler
        {
            private const int QUEUE_SIZE = 500;
            
            private readonly CompressedVcf parent;
            private Worker<SnpTileSlim, SnpModelSlim> snpWorker;
            private Worker<CoverageTileSlim, CoverageRow> coverageWorker;
            private volatile bool done;
            /// <summary>
            /// queue is the list the producer is filling; nextQueue is the batch the workers are
            /// processing or last processed. Both lists are reused rather than reallocated.
            /// </summary>
            private IList<VcfLine> queue;
            private IList<VcfLine> nextQueue;
            /// <summary>
            /// Starts at 0, so Dispose does not wait when no header with samples arrived. It is set
            /// to 2 for every batch handed out.
            /// </summary>
            private int producerGateCount;
            private readonly object producerGate;

            public HeavyParallelParseHandler(CompressedVcf parent)
            {
                this.parent = parent;
                this.done = false;
                this.queue = new List<VcfLine>(QUEUE_SIZE);
                this.nextQueue = new List<VcfLine>(QUEUE_SIZE);
                this.producerGate = new object();
            }

            public bool HandleHeader(VcfHeader header)
            {
                if (header.Samples != null)
                {
                    // Workers are created once per handler; a second header with samples throws
                    // instead of starting more threads.
                    if (snpWorker != null || coverageWorker != null)
                    {
                        throw new QualaraException("You are trying to handle another header, without finishing with previous one");
                    }
                    this.parent.HandleHeader(header, loadSnps: true, loadCoverage: true);
                    // Set to 2 before the workers start; each worker decrements it once per batch
                    // it takes.
                    this.producerGateCount = 2;
                    this.snpWorker = new Worker<SnpTileSlim, SnpModelSlim>(this, this.parent._snpBuilder, VcfCompression.ExtractSnps);
                    this.coverageWorker = new Worker<CoverageTileSlim, CoverageRow>(this, this.parent._coverageBuilder, VcfCompression.ExtractCoverage);
                }
                return true;
            }
            
            public bool HandleLine(VcfLine vcfLine, long lineNo)
            {
                this.queue.Add(vcfLine);
                // Trace: the 500th line triggers a handoff. Both workers are signalled, each
                // decrements the count on waking, and the one that brings it to 0 pulses the
                // producer. The producer resets the count to 2 and swaps lists, clearing the list
                // from two batches back. Both workers have finished that list, because a worker
                // takes a new batch only after finishing the previous one.
                if (this.queue.Count >= QUEUE_SIZE)
                {
                    this.snpWorker.WorkingQueue = this.queue;
                    this.snpWorker.ConsumerGate.Set();
                    this.coverageWorker.WorkingQueue = this.queue;
                    this.coverageWorker.ConsumerGate.Set();
                    lock (this.producerGate)
                    {
                        // If both workers took the batch before the producer got the lock, the
                        // count is already 0 and no wait is needed.
                        if (this.producerGateCount > 0)
                        {
                            Monitor.Wait(this.producerGate);
                        }
                        this.producerGateCount = 2;
                        var aux = this.queue;
                        this.queue = this.nextQueue;
                        this.queue.Clear();
                        this.nextQueue = aux;
                    }
                }
                return this.parent.Status == null || this.parent.ReportProgressIfNeeded();
            }

            public bool HandleError(VcfParsingErrorInfo error)
            {
                return this.parent.ReportErrorIfNeeded(error);
            }

            /// <summary>
            /// Hands the final batch, which may be partial or empty, to the workers and waits until
            /// both have taken it. Only then is done set and the gates signalled again, so each
            /// worker sees done on its next wake and exits. Worker.Dispose joins the threads, so
            /// every line is in the builders before Parse flushes them. When no header arrived, the
            /// workers are null and a gate count of 0 skips the wait.
            /// </summary>
            public void Dispose()
            {
                if (this.snpWorker != null)
                {
                    this.snpWorker.WorkingQueue = this.queue;
                    this.snpWorker.ConsumerGate.Set();
                }
                if (this.coverageWorker != null)
                {
                    this.coverageWorker.WorkingQueue = this.queue;
                    this.coverageWorker.ConsumerGate.Set();
                }
                lock (this.producerGate)
                {
                    if (this.producerGateCount > 0)
                    {
                        Monitor.Wait(this.producerGate);
                    }
                    this.producerGateCount = 2;
                }
                this.done = true;
                if (this.snpWorker != null)
                {
                    this.snpWorker.ConsumerGate.Set();
                }
                if (this.coverageWorker != null)
                {
                    this.coverageWorker.ConsumerGate.Set();
                }
                this.snpWorker?.Dispose();
                this.coverageWorker?.Dispose();
                this.queue.Clear();
            }

            /// <summary>
            /// One consumer thread bound to a builder and an extractor. It owns an AutoResetEvent
            /// that the producer sets once per batch.
            /// </summary>
            private class Worker<TTile, TItem>
                : IDisposable
                where TTile : INucDataTile<TItem>
                where TItem : INucData
            {
                private readonly HeavyParallelParseHandler parent;
                private readonly Thread thread;
                public IList<VcfLine> WorkingQueue;
                public readonly AutoResetEvent ConsumerGate;
                private readonly LaneBlockBuilder<TTile, TItem> builder;
                private readonly Func<VcfLine, IEnumerable<TItem>> extract;

                public Worker(HeavyParallelParseHandler parent, LaneBlockBuilder<TTile, TItem> builder, Func<VcfLine, IEnumerable<TItem>> extract)
                {
                    this.parent = parent;
                    this.builder = builder;
                    this.extract = extract;
                    this.WorkingQueue = null;
                    this.ConsumerGate = new AutoResetEvent(false);
                    // The thread starts immediately and blocks on ConsumerGate until the first
                    // batch arrives or shutdown is signalled.
                    this.thread = new Thread(DoWork);
                    this.thread.Start();
                }

                /// <summary>
                /// done is checked right after each wake, before any batch is taken, so the
                /// shutdown wake exits without reading WorkingQueue. The gate count is decremented
                /// before processing, which lets the producer start filling the other list while
                /// this worker goes through WorkingQueue.
                /// </summary>
                private void DoWork()
                {
                    while (true)
                    {
                        this.ConsumerGate.WaitOne();
                        if (this.parent.done)
                        {
                            break;
                        }
                        lock (this.parent.producerGate)
                        {
                            var count = --this.parent.producerGateCount;
                            if (count == 0)
                            {
                                Monitor.PulseAll(this.parent.producerGate);
                            }
                        }
                        foreach (var vcfLine in this.WorkingQueue)
                        {
                            this.builder.Add(vcfLine.ContigName, vcfLine.Pos, this.extract(vcfLine));
                        }
                    }
                }

                /// <summary>
                /// Signals once more in case the worker is still waiting, waits for the thread to
                /// finish its current batch and exit, then releases the event.
                /// </summary>
                public void Dispose()
                {
                    this.ConsumerGate.Set();
                    this.thread.Join();
                    this.ConsumerGate.Dispose();
                }
            }
        }
    }
}
