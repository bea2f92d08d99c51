/*
 * Holds coverage for one nucleotide range across a set of DNA-library lanes, plus a derived peak
 * lane that combines every lane with coverage. The constructor builds fresh lanes and copies state
 * from a prototype tile. A discarding copy keeps only the compressed bytes, so the tile can be
 * decoded again without refetching them. Load fetches blocks for lanes that have none, decodes
 * each into raw coverage and builds its quant maps, then rebuilds the peak lane and PeakScale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.Threading;
using NorveRel.QuantModels;
using NorveRel.SnpModels;
using NorveRel.Snp;
using Garvanor.Tracks.Quant;
using static NorveRel.QuantModels.QuantUtils;

namespace Garvanor.Tiles.Quant
{
    public class CoverageTile : QuantTrackTile
    {
        /// <summary>
        /// Keyed by DNA library id and filled once, in the constructor.
        /// </summary>
        public readonly IDictionary<NumId, CoverageSubLane> GenotypeLanes;
        public CoverageSubLane PeakLane { get; private set; }
        public NormScale PeakScale { get; private set; }

        public CoverageTile(Interval nucRange, IEnumerable<CoverageLaneModel> lanes, CoverageTile prototype,
            bool discard)
            : base(nucRange, prototype, discard ? TileStatus.DISCARDED : TileStatus.EMPTY)
        {
            GenotypeLanes = new Dictionary<NumId, CoverageSubLane>();
            CreateLanes(lanes, prototype, discard);
        }

        public override TileSubLane GetLane(NumId dnaLibraryId)
        {
            CoverageSubLane lane;
            return GenotypeLanes.TryGetValue(dnaLibraryId, out lane) ? lane : null;
        }

        public override NormScale GetPeakScale(NumId laneId)
        {
            return PeakScale;
        }

        /// <summary>
        /// The prototype's peak lane is reused only when every lane came over loaded and the lane
        /// count equals the prototype's; e.g. prototype with 3 loaded lanes, model now with 4,
        /// gives 4 ≠ 3, so PeakLane stays null, the status stays EMPTY and Load builds the peaks
        /// again.
        /// </summary>
        private void CreateLanes(IEnumerable<CoverageLaneModel> lanes, CoverageTile prototype, bool discard)
        {
            int loadCount = 0;
            int count = 0;
            foreach (CoverageLaneModel model in lanes)
            {
                ++count;
                CoverageSubLane oldLane = null;
                if (prototype != null)
                    oldLane = (CoverageSubLane)prototype.GetLane(model.LaneId);
                CoverageSubLane lane = new CoverageSubLane(model.LaneId, model.Name);
                if (CopyLane(lane, oldLane, discard))
                    ++loadCount;
                GenotypeLanes[lane.DnaLibraryId] = lane;
            }

            if (loadCount == count && prototype != null && count == prototype.GenotypeLanes.Count)
            {
                PeakLane = new CoverageSubLane(NumId.INVALID_ID, "Peaks");
                PeakScale = prototype.PeakScale;
                if (CopyLane(PeakLane, prototype.PeakLane, discard))
                    Status = TileStatus.READY;
            }
        }

        /// <summary>
        /// Returns true only when a non-discarding copy brought over a loaded lane; a discarding
        /// copy shares just CompressedBlock and leaves Coverage and the quant maps unset.
        /// </summary>
        private bool CopyLane(CoverageSubLane lane, CoverageSubLane oldLane, bool discard)
        {
            if (oldLane != null)
            {
                lane.CompressedBlock = oldLane.CompressedBlock;
                if (!discard)
                {
                    lane.Coverage = oldLane.Coverage;
                    lane.QuantMaps = oldLane.QuantMaps;
                    lane.IsLoaded = oldLane.IsLoaded;
                    return lane.IsLoaded;
                }
            }
            return false;
        }

        public override void Load<T>(ITileProvider<T> provider, object userData, ICancellableTask token)
        {
            CoverageTileProvider coverageProvider = (CoverageTileProvider)(object)provider;
            // Lanes that already hold a block, even an undecoded one, are left out of the request;
            // the LINQ sequence is lazy and is evaluated only when enumerated.
            IEnumerable<NumId> loadDnaIds = GenotypeLanes.Values
                .Where(l => !l.IsLoaded && l.CompressedBlock == null)
                .Select(l => l.DnaLibraryId);
            IDictionary<NumId, Tuple<byte[], bool>> dnaBlocks = null;
            if (coverageProvider.NgsDao != null)
                dnaBlocks = coverageProvider.NgsDao.LoadCompressedCoverage(coverageProvider.GenomeDnaId, loadDnaIds,
                    NucRange.Left, NucRange.Right);
            // A missing DAO or a null result gives an empty map, so lanes without a block get
            // empty coverage and stay unloaded.
            if (dnaBlocks == null)
                dnaBlocks = new Dictionary<NumId, Tuple<byte[], bool>>();

            foreach (CoverageSubLane lane in GenotypeLanes.Values.Where(l => !l.IsLoaded))
            {
                if (lane.CompressedBlock == null && !dnaBlocks.TryGetValue(lane.DnaLibraryId, out lane.CompressedBlock))
                    lane.CompressedBlock = null;
                if (lane.Coverage == null)
                    lane.Coverage = new NucCoverage();
                if (lane.CompressedBlock != null)
                {
                    bool compressed = lane.CompressedBlock.Item2;
                    byte[] block = lane.CompressedBlock.Item1;
                    // Item2 says whether the bytes must be decompressed before they are decoded
                    // into RawCoverage over this tile's range.
                    SnpDao.DecodeCoverageBin(compressed ? Qualara.Common.QualaraUtil.Decompress(block) : block,
                        (IDictionary<int, byte>)lane.Coverage.RawCoverage, NucRange.Left, NucRange, compressed);
                    BuildQuantMaps(lane);
                    lane.IsLoaded = true;
                }
            }

            // The peak lane is rebuilt after every load unless one is already loaded, e.g. one
            // copied from a prototype.
            if (PeakLane != null && PeakLane.IsLoaded)
                return;
            PeakLane = new CoverageSubLane(NumId.INVALID_ID, "Peaks");
            PeakScale = new NormScale(0, 0);
            IEnumerable<KeyValuePair<int, byte>> peakCov = CombineQuantNucs(
                GenotypeLanes.Values.Where(lane => lane.Coverage != null)
                    .Select(lane => (IEnumerable<KeyValuePair<int, byte>>)lane.Coverage.RawCoverage),
                PeakScale, true);

            // The combined result is used directly when it is already a sparse sorted list;
            // otherwise it is merged into new coverage over NucRange.
            SparseSortedList<byte> peakList = peakCov as SparseSortedList<byte>;
            if (peakList != null)
                PeakLane.Coverage = new NucCoverage(peakList);
            else
            {
                PeakLane.Coverage = new NucCoverage();
                PeakLane.Coverage.Merge(NucRange, peakCov);
            }
            BuildQuantMaps(PeakLane);
            PeakLane.IsLoaded = true;
        }

        private void BuildQuantMaps(CoverageSubLane lane)
        {
            // Uses three layers; for a 64000-nucleotide tile the second argument is 16000.
            lane.BuildQuantMaps<byte>(3, NucRange.Length / 4, NucRange, lane.Coverage);
        }
    }
}
