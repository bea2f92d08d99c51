/*
 * Holds a base-pair marker track in up to three interchangeable forms: a live interval list,
 * compressed interval bytes, or a typed compressed mappings block. It also keeps a bin-count
 * histogram that may likewise be live or compressed. Compress and Decompress move data between
 * these forms, and the mappings block, when its type is set, takes precedence over the interval
 * forms in both. Serialization writes a flags byte, then either the block or the compressed
 * intervals, then an optional histogram; ReadBytes falls back to DecodeFromStream_Original when
 * that decode throws. The static helpers are also used by MarkerTrackData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Qualara.Cache.Object;
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel;
using Qualara.IO;
using Qualara.Common;
using NorveRel.CommonModels;
using NorveRel.CompressedDataBlock;
using NorveRel.CompressedDataBlock.Marker;
using NorveRel.Marker;

namespace NorveRel.Plate
{
    public class GenericBpTrackData : HistogramTrackData, IMarkerTrackData, IHasCacheCategory, IStreamSerializable
    {
        /// <summary>
        /// Null whenever the intervals are held only in compressed form, since Markers is the live
        /// list.
        /// </summary>
        public override int? ElementCount => Markers?.Count;

        /// <summary>
        /// True when high-resolution data exists in any form (live, compressed or as a mappings
        /// block) or when HighResLoaded was set.
        /// </summary>
        public override bool HasHighRes => _intervals != null || CompressedIntervals != null || HighResLoaded || CompressedMappingsBlockType != null;

        public const int DEFAULT_HISTOGRAM_BIN_SIZE = 100000;


        private IDictionary<int, int> _histogram;
        /// <summary>
        /// The setter swaps null for an empty dictionary, but Compress clears the backing field
        /// directly, so the getter can still return null.
        /// </summary>
        public IDictionary<int, int> Histogram
        {
            get => _histogram;
            set => _histogram = value ?? new Dictionary<int, int>();
        }

        public byte[] CompressedHistogram { get; set; }

        private IList<MarkerIntervalModel> _intervals;
        public IList<MarkerIntervalModel> Intervals
        {
            get => _intervals;
            set => _intervals = value;
        }

        public byte[] CompressedIntervals { get; set; }

        /// <summary>
        /// Same list as Intervals; null until Decompress, decoding or a loader fills it.
        /// </summary>
        public IList<MarkerIntervalModel> Markers => Intervals;

        /// <summary>
        /// Filled by decompression; stays unchanged when a mappings block reports no duplicates.
        /// </summary>
        public ICollection<NumId> DuplicateMarkerIds { get; set; }


        /// <summary>
        /// When set, the block bytes are the source of the markers, and Compress discards both
        /// interval fields.
        /// </summary>
        public CompressedDataBlockType? CompressedMappingsBlockType { get; set; }

        public byte[] CompressedMappingsBlockBytes { get; set; }


        private const int CURRENT_VERSION = 1;
        private static readonly EncoderDecoderLight<GenericBpTrackData> EncoderDecoder;

        public override bool HighResLoaded {
            get { return base.HighResLoaded; }
            // Setting true also creates an empty interval list if none exists, so Markers is
            // non-null afterwards.
            set {
                base.HighResLoaded = value;   
                if (value && Intervals == null) 
                    Intervals = new List<MarkerIntervalModel>();
            }
        }

        /// <summary>
        /// Registers EncodeToStreamV1 and DecodeFromStreamV1 as version 1 of the codec used by
        /// WriteBytes and ReadBytes.
        /// </summary>
        static GenericBpTrackData()
        {
            EncoderDecoder = new EncoderDecoderLight<GenericBpTrackData>(CURRENT_VERSION, "GEBP");
            EncoderDecoder.Register(CURRENT_VERSION, EncodeToStreamV1, DecodeFromStreamV1);
        }


        public override void Compress()
        {
            // A mappings block already carries the markers, so both interval forms are dropped.
            if (CompressedMappingsBlockType != null)
            {
                _intervals = null;
                CompressedIntervals = null;
            }
            else if (CompressedIntervals == null)
            {
                // Runs only when nothing is compressed yet; CompressMarkers returns null for a
                // null list, which leaves both fields as they were.
                CompressedIntervals = CompressMarkers(_intervals);
                //Only set to null if compression was successful
                if (CompressedIntervals != null)
                    _intervals = null;
            }
            // The histogram follows the same rule: the live dictionary is kept unless compression
            // produced bytes.
            if (CompressedHistogram == null)
            {
                CompressedHistogram = CompressHistogram(_histogram);
                if (CompressedHistogram != null)
                    _histogram = null;
            }
        }

        /// <summary>
        /// Returns null for a null list; otherwise returns the bytes of SECTIONED compression of
        /// the mappings, which DecompressMarkers reads back.
        /// </summary>
        internal static byte[] CompressMarkers(IList<MarkerIntervalModel> markers)
        {
            byte[] data;
            if (markers != null)
            {
                using (MemoryStream outputStream = new MemoryStream())
                {
                    MarkerCompressor.CompressBpMappings(outputStream, markers, MarkerCompressor.CompressionMethod.SECTIONED, true);
                    outputStream.Flush();
                    data = outputStream.ToArray();
                }
            }
            else
                data = null;
            return data;
        }

        internal static byte[] CompressHistogram(IDictionary<int, int> histogram)
        {
            byte[] data;
            if (histogram != null)
            {
                NucHistogramCompressor compressor = new NucHistogramCompressor();
                using (MemoryStream outputStream = new MemoryStream())
                {
                    // Bins are fixed at DEFAULT_HISTOGRAM_BIN_SIZE here, whatever bin size built
                    // the dictionary.
                    compressor.Compress(outputStream, DEFAULT_HISTOGRAM_BIN_SIZE, histogram);
                    outputStream.Flush();
                    // ToArray still returns the contents after a MemoryStream is closed.
                    outputStream.Close();
                    data = outputStream.ToArray();
                }
            }
            else
                data = null;
            return data;
        }


        /// <summary>
        /// Rebuilds the live interval list from the typed mappings block and records within-track
        /// duplicates.
        /// </summary>
        private void DecompressIntervalsAndDuplicatesFromCompressedMappingsBlock()
        {
            IMarkerMappingCompressedDataBlock block = CompressedDataBlockFactory.CreateDataBlock(CompressedMappingsBlockType.Value) as IMarkerMappingCompressedDataBlock;
            block.CompressedData = CompressedMappingsBlockBytes;
            block.Decompress();
            List<MarkerIntervalModel> intervals = new List<MarkerIntervalModel>();
            foreach (MarkerMappingSimple info in block)
            {
                // Block positions are shifted down by one, so StartPos 1 and EndPos 10 become
                // Start 0 and End 9.
                intervals.Add(new MarkerIntervalModel
                {
                    MarkerId = info.MarkerId,
                    MappingId = info.MappingId,
                    Start = info.StartPos - 1,
                    End = info.EndPos - 1,
                    Name = info.Name,
                    Score = info.Score
                });
            }
            // Orders by Start ascending; List.Sort is not stable, so intervals with equal Start
            // may come out in any order.
            intervals.Sort((x, y) => x.Start < y.Start ? -1 : x.Start > y.Start ? 1 : 0);
            _intervals = intervals;
            IDictionary<NumId, int> markersDuplicatedWithinTrack = block.MarkersDuplicatedWithinTrack;
            // An empty or absent duplicate map leaves DuplicateMarkerIds as it was.
            if (markersDuplicatedWithinTrack != null && markersDuplicatedWithinTrack.Any())
                DuplicateMarkerIds = new HashSet<NumId>(markersDuplicatedWithinTrack.Keys);
        }

        /// <summary>
        /// Null bytes give null markers and null duplicates, which callers treat as nothing to
        /// decompress.
        /// </summary>
        internal static void DecompressMarkers(byte[] bytes, out IList<MarkerIntervalModel> markers, out ICollection<NumId> duplicateMarkerIds)
        {
            if (bytes != null)
            {
                using (MemoryStream inputStream = new MemoryStream(bytes))
                    DecompressMarkers(inputStream, out markers, out duplicateMarkerIds);
            }
            else
            {
                markers = null;
                duplicateMarkerIds = null;
            }
        }

        internal static void DecompressMarkers(Stream inputStream, out IList<MarkerIntervalModel> markers, out ICollection<NumId> duplicateMarkerIds)
        {
            // Reads the compressed mappings from the stream's current position.
            IList<IBpMarkerIntervalModel> baseMappings = MarkerCompressor.DecompressBpMappings(inputStream, out duplicateMarkerIds);
            markers = new List<MarkerIntervalModel>();
            foreach (IBpMarkerIntervalModel baseMapping in baseMappings)
            {
                MarkerIntervalModel mappingModel = baseMapping as MarkerIntervalModel;
                // Entries that are already MarkerIntervalModel are reused; others are copied into
                // a new one, keeping the id, left and right positions, mapping id and name.
                if (!(baseMapping is MarkerIntervalModel))
                {
                    mappingModel = new MarkerIntervalModel(baseMapping.MarkerId, baseMapping.BpLeft, baseMapping.BpRight, null);
                    mappingModel.MappingId = baseMapping.MappingId;
                    mappingModel.Name = baseMapping.Name;
                }
                markers.Add(mappingModel);
            }
            // When the stream carried no duplicate set, duplicates are computed from the decoded
            // list.
            if (duplicateMarkerIds == null)
                duplicateMarkerIds = MarkerCompressor.FindDuplicateMarkers(markers);
        }

        public override void Decompress()
        {
            // Existing live intervals are kept; decompression only fills a null list.
            if (_intervals == null)
            {
                // The mappings block wins over CompressedIntervals, which is left untouched on
                // this path.
                if (CompressedMappingsBlockType != null)
                {
                    DecompressIntervalsAndDuplicatesFromCompressedMappingsBlock();
                }
                else
                {
                    IList<MarkerIntervalModel> markers;
                    ICollection<NumId> duplicateMarkerIds;
                    DecompressMarkers(CompressedIntervals, out markers, out duplicateMarkerIds);
                    // Compressed bytes are cleared only after markers were produced, so null input
                    // changes nothing.
                    if (markers != null)
                    {
                        CompressedIntervals = null;
                        DuplicateMarkerIds = duplicateMarkerIds;
                        _intervals = markers;
                    }
                }
            }
            if (CompressedHistogram != null)
            {
                using (MemoryStream inputStream = new MemoryStream(CompressedHistogram))
                {
                    NucHistogramCompressor compressor = new NucHistogramCompressor();
                    int binSize;
                    // The bin size read back is discarded; the Histogram setter turns a null
                    // result into an empty dictionary.
                    Histogram = compressor.Decompress(inputStream, out binSize);
                }
                CompressedHistogram = null;
            }
        }

        public string CacheCategory { get; set; }


        public void WriteBytes(Stream outputStream)
        {
            EncoderDecoder.Encode(outputStream, this);
        }

        /// <summary>
        /// Tries the versioned format first; any exception from it switches to
        /// DecodeFromStream_Original on the same stream.
        /// </summary>
        public void ReadBytes(Stream inputStream)
        {
            try
            {
                EncoderDecoder.Decode(inputStream, this, false);
            }catch(Exception){
                DecodeFromStream_Original(inputStream);
        }
        }

        /// <summary>
        /// Reads marker bytes with no flags byte, then a compressed histogram; if reading the
        /// histogram throws, the histogram is rebuilt from the markers.
        /// </summary>
        private void DecodeFromStream_Original(Stream inputStream)
        {
            ICollection<NumId> duplicateMarkerIds;
            DecompressMarkers(inputStream, out _intervals, out duplicateMarkerIds);
            DuplicateMarkerIds = duplicateMarkerIds;
            try
            {
                NucHistogramCompressor histCompressor = new NucHistogramCompressor();
                int binSize;
                Histogram = histCompressor.Decompress(inputStream, out binSize);
            }
            catch
            {
                Histogram = BuildHistogram(Markers);
            }
        }


        /// <summary>
        /// Counts markers per bin, keyed by the bin's start: with binSize 100000, BpLeft 250000
        /// falls in bin 200000. A null list yields an empty dictionary.
        /// </summary>
        private  static IDictionary<int, int> BuildHistogram(IList<MarkerIntervalModel> markers, int binSize = DEFAULT_HISTOGRAM_BIN_SIZE)
        {
            Dictionary<int, int> histogram = new Dictionary<int, int>();
            if (markers != null)
            {
                foreach (MarkerIntervalModel bpMarkerIntervalModel in markers)
                {
                    int binBegin = bpMarkerIntervalModel.BpLeft/binSize*binSize;
                    int count;
                    histogram.TryGetValue(binBegin, out count);
                    ++count;
                    histogram[binBegin] = count;
                }
            }
            return histogram;
        }
        
        
        /// <summary>
        /// This classes encoding/decoding need to be overrideable,
        /// For that reason they have been taken out of the class and put in static functions with target args
        /// </summary>
        /// <param name="outputStream"></param>
        /// <param name="source"></param>
        private static void EncodeToStreamV1(Stream outputStream, GenericBpTrackData source, int version)
        {
            // COMPRESSED_MAPPINGS_FLAG marks a block payload and HISTOGRAM_FLAG a trailing
            // histogram, so a block with a histogram gives flags 3.
            byte flags = 0;
            if (source.CompressedMappingsBlockType != null) 
                flags |= COMPRESSED_MAPPINGS_FLAG;
            byte[] compressedHistogram = source.CompressedHistogram;
            // With no compressed histogram and some interval data, the histogram is rebuilt from
            // the intervals and stored back on source, replacing any live histogram;
            // CompressedIntervals is decompressed into a temporary list when needed.
            if (compressedHistogram == null)
            {
                IList<MarkerIntervalModel> intervals = source.Markers;
                if (intervals == null && source.CompressedIntervals != null)
                {
                    using (MemoryStream stream = new MemoryStream(source.CompressedIntervals))
                    {
                        ICollection<NumId> duplicateMarkerIds;
                        DecompressMarkers(stream, out intervals, out duplicateMarkerIds);
                    }
                }
                if(intervals != null)
                    source._histogram = BuildHistogram(intervals);
            }
            // If no interval form exists and _histogram is null, no histogram is written.
            if (compressedHistogram == null && source._histogram != null)
                compressedHistogram = CompressHistogram(source._histogram);
            if(compressedHistogram != null)
                flags |= HISTOGRAM_FLAG;
            // Layout: the flags byte, then either a block type byte and length-prefixed block
            // bytes or the compressed interval buffer, then the histogram buffer when flagged.
            outputStream.WriteByte(flags);
            if ((flags & COMPRESSED_MAPPINGS_FLAG) > 0)
            {
                outputStream.WriteByte((byte)(source.CompressedMappingsBlockType.Value));
                SerializationUtils.WriteBytesWithLengthPrefix(outputStream, source.CompressedMappingsBlockBytes);
            }
            else
            {
                byte[] compressedIntervals = source.CompressedIntervals;
                // Compresses live intervals for this write only, without storing the result on
                // source.
                if (compressedIntervals == null && source._intervals != null)
                {
                    compressedIntervals = CompressMarkers(source._intervals);
                }
                // Encoding fails when there is neither a block nor any interval data.
                if (compressedIntervals == null)
                    throw new ArgumentException("Tried to save a GenericBpTrackData to disk, but it was empty");
                outputStream.WriteBuffer(compressedIntervals);
            }
            if((flags & HISTOGRAM_FLAG) > 0)
                outputStream.WriteBuffer(compressedHistogram);
        }

       
        /// <summary>
        /// Reads the layout written by EncodeToStreamV1 in the same order.
        /// </summary>
        private static void DecodeFromStreamV1(Stream inputStream, GenericBpTrackData result, int version)
        {
            byte flags = SerializationUtils.ReadByte(inputStream);
            if ((flags & COMPRESSED_MAPPINGS_FLAG) > 0)
            {
                byte internalBlockType = SerializationUtils.ReadByte(inputStream);
                // The type byte is mapped back to CompressedDataBlockType; the block bytes stay
                // compressed until Decompress.
                result.CompressedMappingsBlockType = (CompressedDataBlockType) Enum.ToObject(typeof (CompressedDataBlockType), internalBlockType);
                result.CompressedMappingsBlockBytes = SerializationUtils.ReadBytesWithLengthPrefix(inputStream);
            }
            else
            {
                ICollection<NumId> duplicateMarkerIds;
                // Intervals are decoded at once, so the object leaves here with a live list rather
                // than CompressedIntervals.
                DecompressMarkers(inputStream, out result._intervals, out duplicateMarkerIds);
                result.DuplicateMarkerIds = duplicateMarkerIds;
            }
            // Without a stored histogram, one is built from Markers; if Markers is null, the built
            // histogram is empty.
            if ((flags & HISTOGRAM_FLAG) > 0)
            {
                NucHistogramCompressor histCompressor = new NucHistogramCompressor();
                int binSize;
                result.Histogram = histCompressor.Decompress(inputStream, out binSize);
            }
            else
                result.Histogram = BuildHistogram(result.Markers);
        }

        /// <summary>
        /// Bit values combined in the flags byte that starts each V1 record.
        /// </summary>
        private const byte COMPRESSED_MAPPINGS_FLAG = 1;
        private const byte HISTOGRAM_FLAG = 2;        
    }
}
