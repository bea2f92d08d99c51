/*
 * Marker-density track holding a coarse histogram with 100000-wide bins, a finer one with
 * 10000-wide bins, a marker list, and their compressed byte forms. Compress encodes each histogram
 * not yet encoded. When a compressed mappings block is present, Compress drops the fine histogram
 * and markers instead, and Decompress rebuilds both from that block; otherwise Decompress decodes
 * the stored fine histogram. Decompress only fills data that is still missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.CompressedDataBlock;
using NorveRel.CompressedDataBlock.Marker;
using NorveRel.Marker;

namespace NorveRel.Plate
{
    public class DenseBpMarkerTrackData : HistogramTrackData
    {
        //Bin size of Histogram
        public const int HISTOGRAM_BIN_SIZE = 100000;
        public override bool HasHighRes {
            get {
                return HighResHistogram != null || HighResLoaded;
            }
        }

        /// <summary>
        /// Evaluates to 10000. It is both the bin width and a divisor in binning, so it must stay
        /// positive.
        /// </summary>
        public static readonly int HISTOGRAM_BIN_SIZE_HIGH = Math.Max(1, 10000);

        IDictionary<int, int> _histogram;
        public IDictionary<int, int> Histogram {
            get{
                return _histogram;
            }
            set{
                // A null assignment stores an empty dictionary, so the property is non-null after
                // any assignment; before the first one it is still null.
                _histogram = value ?? new Dictionary<int, int>();
            }
        }
        public IDictionary<int, int> HighResHistogram { get; set; }
        public IList<LightMarkerIntervalModel> Markers { get; private set; }
        //all markers should normally be "clickable" and when clicked a tooltip should display all the markers ids that could have been drawn
        public ICollection<NumId> DuplicateMarkerIds { get; private set; }

        public override int? ElementCount {
            get { return Markers?.Count; }
        }
        public byte[] CompressedHistogram { get; set; }
        public byte[] CompressedHighResHistogram { get; set; }
        public CompressedDataBlockType? CompressedMappingsBlockType { get; set; }
        public byte[] CompressedMappingsBlockBytes { get; set; }

        public override void Compress() {
            if (Histogram != null && CompressedHistogram == null)
                CompressedHistogram = NucHistogramUtils.Compress(HISTOGRAM_BIN_SIZE, Histogram);

            //no need to keep HighRes data when the mappings block type exists since we can always recover it from the
            //compressed mappings block
            if (CompressedMappingsBlockType != null) {
                HighResHistogram = null;
                Markers = null;
            } else {
                if (HighResHistogram != null && CompressedHighResHistogram == null)
                    CompressedHighResHistogram = NucHistogramUtils.Compress(HISTOGRAM_BIN_SIZE_HIGH, HighResHistogram);
            }
        }

        public override void Decompress() {
            if (CompressedHistogram != null && Histogram == null)
                Histogram = NucHistogramUtils.Decompress(CompressedHistogram, out _);

            // Rebuilt only when missing, so existing high-res data is never overwritten.
            if (HighResHistogram == null) {
                if (CompressedMappingsBlockType != null) {
                    BuildHistogramAndMarkersFromCompressedMappingsBlock();
                } else if (CompressedHighResHistogram != null)
                    HighResHistogram = NucHistogramUtils.Decompress(CompressedHighResHistogram, out _);
            }
        }

        private void BuildHistogramAndMarkersFromCompressedMappingsBlock() {
            var dataBlock = CompressedDataBlockFactory.CreateDataBlock(CompressedMappingsBlockType.Value) as IMarkerMappingCompressedDataBlock;

            // If the block type does not yield a marker-mapping block, nothing is rebuilt and the
            // high-res data stays null.
            if (dataBlock == null)
                return;

            dataBlock.CompressedData = CompressedMappingsBlockBytes;
            dataBlock.Decompress();
            var markerIntervalModels = new List<LightMarkerIntervalModel>();
            var hiResHistogram = new SafeDictionary<int, int>();
            foreach (var markerMappingSimple in dataBlock) {
                // Equal start and end (within Double.Epsilon) mark a single-point marker;
                // positions are shifted down by one when converted to int.
                var isShortMarker = !(Math.Abs(markerMappingSimple.StartPos - markerMappingSimple.EndPos) > Double.Epsilon);
                LightMarkerIntervalModel interval = !isShortMarker
                    ? new LongBpMarker((int)markerMappingSimple.StartPos - 1, (int)markerMappingSimple.EndPos - 1)
                    : new ShortBpMarker((int)markerMappingSimple.StartPos - 1);
                interval.MarkerId = markerMappingSimple.MarkerId;
                interval.MappingId = markerMappingSimple.MappingId;
                interval.Name = markerMappingSimple.Name;
                markerIntervalModels.Add(interval);

                // Integer division rounds the left edge down to its bin, e.g. Left 23456 gives key
                // 20000.
                int binKey = interval.Left / HISTOGRAM_BIN_SIZE_HIGH * HISTOGRAM_BIN_SIZE_HIGH;
                hiResHistogram[binKey]++;
            }

            // Markers are ordered by left position, ascending.
            markerIntervalModels.Sort((x, y) => x.Left < y.Left ? -1 : x.Left == y.Left ? 0 : 1);
            Markers = markerIntervalModels;
            HighResHistogram = hiResHistogram;

            var dupMarkersInTrack = dataBlock.MarkersDuplicatedWithinTrack;
            // DuplicateMarkerIds is only set when duplicates exist; otherwise it keeps its
            // previous value.
            if (dupMarkersInTrack != null && dupMarkersInTrack.Any()) {
                DuplicateMarkerIds = new HashSet<NumId>(dupMarkersInTrack.Keys);
            }
        }
    }
}
