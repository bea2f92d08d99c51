/*
 * Presents the lanes of an SnpChromModel as a heat-map coverage track. Each DNA library lane there
 * gets a CoverageLaneModel. RebuildLanes keeps these in sync at construction, on the chrom model's
 * LanesChanged event, and when a lane lookup misses, raising LanesRebuilt each time.
 * Chromosome-wide scales come from the chrom model's MaxCoverage, which LoadChromosomeScale builds
 * from each lane's low-res coverage plus a global maximum loaded through NgsDao for lanes lacking
 * it. Range loading only ensures the scale exists, and tiles come from a lazily created
 * CoverageTileProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoLia;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Ngs;
using NorveRel.QuantModels;
using NorveRel.SnpModels;
using NorveRel.Snp;
using Garvanor.Elements.Tracks;
using Garvanor.Files;
using Garvanor.Tiles;
using Garvanor.Tiles.Quant;
using Garvanor.Tiles.Snp;
using Qualara.Statistics;

namespace Garvanor.Tracks.Quant {
    public class CoverageTrackModel : QuantTrackModel {
        public readonly Snp.SnpChromModel SnpChromModel;
        public readonly object Key;

        private CoverageTileProvider tileProvider;
        /// <summary>
        /// A shared sentinel that LoadNucRange returns in place of per-range data; MergeNucRange
        /// and DiscardNucRange ignore it.
        /// </summary>
        private static readonly object TOKEN = new object();
        /// <summary>
        /// Makes the next LoadChromosomeScale recompute even when MaxCoverage is already filled; it
        /// is set on LanesChanged and cleared once recomputation starts.
        /// </summary>
        private bool reloadChromosomeScale;

        public SnpController Controller { get; set; }

        public event EventHandler LanesRebuilt;

        /// <summary>
        /// Spans 0 to the largest coverage and stays null until MaxCoverage holds a non-empty bin;
        /// the setter discards writes, including the base constructor's null.
        /// </summary>
        public override NorveRel.QuantModels.NormScale ChromosomePeakScale {
            get {
                if (SnpChromModel.MaxCoverage != null && !SnpChromModel.MaxCoverage.IsEmpty) {
                    return new NorveRel.QuantModels.NormScale(0f, SnpChromModel.MaxCoverage.Max);
                }
                return null;
            }
            protected internal set {}
        }

        /// <summary>
        /// Same rule as the peak scale, but the upper bound is the summed coverage.
        /// </summary>
        public override NorveRel.QuantModels.NormScale ChromosomeSumScale {
            get {
                if (SnpChromModel.MaxCoverage != null && !SnpChromModel.MaxCoverage.IsEmpty) {
                    return new NorveRel.QuantModels.NormScale(0f, SnpChromModel.MaxCoverage.Sum);
                }
                return null;
            }
            protected internal set { }
        }

        public INgsDao NgsDao { get; set; }

        public override IQuantTileProvider TileProvider {
            get {
                // Double-checked creation: the unlocked test serves the common case, and the
                // re-test under SyncRoot lets concurrent first callers share one provider.
                if (tileProvider != null) return tileProvider;
                lock (SyncRoot) {
                    if (tileProvider == null) tileProvider = new CoverageTileProvider(this, NgsDao);
                }

                return tileProvider;
            }
            protected internal set {
                lock (SyncRoot) {
                    // A provider that is not a CoverageTileProvider throws InvalidCastException
                    // here.
                    tileProvider = (CoverageTileProvider) value;
                }
            }
        }

        /// <summary>
        /// SnpChromModel must be assigned before RebuildLanes, which reads its Lanes; the handler
        /// is attached first so lane changes after this point are seen.
        /// </summary>
        public CoverageTrackModel(MapModel mapModel, Snp.SnpChromModel snpChromModel, string name, object key) : base(mapModel, name) {
            displayMode = DisplayMode.HEAT_MAP;
            Key = key;
            // The combined lane is a synthetic "Max" lane with an unknown genome DNA id.
            ComboModel = new SynthCoverageLaneModel(BioConstants.UNKNOWN_ID, "Max");
            SnpChromModel = snpChromModel;
            snpChromModel.LanesChanged += snpChromModel_LanesChanged;
            RebuildLanes();
            IsLoaded = true;
        }

        public CoverageTrackModel(Snp.SnpChromModel snpChromModel, object key) : this(null, snpChromModel, "Coverage track", key) {}

        public override void Dispose()
        {
            // Detaching the handler stops the chrom model from calling back into a disposed track.
            SnpChromModel.LanesChanged -= snpChromModel_LanesChanged;
            base.Dispose();
        }

        /// <summary>
        /// Sets the reload flag first so LoadChromosomeScale does not return early on the old
        /// MaxCoverage, then brings the lane list in line.
        /// </summary>
        private void snpChromModel_LanesChanged(object sender, EventArgs e) {
            reloadChromosomeScale = true;
            LoadChromosomeScale();
            RebuildLanes();
        }

        public override IQuantLaneModel GetLaneOrNull(NumId laneId) {
            var lane = base.GetLaneOrNull(laneId);
            // A miss triggers one rebuild and one retry; the result stays null if the chrom model
            // has no lane with that DNA library id.
            if (lane == null) {
                RebuildLanes();
                lane = base.GetLaneOrNull(laneId);
            }
            return lane;
        }

        /// <summary>
        /// Worked case: with current lanes {A, B} and chrom lanes {B, C}, A is removed, B is kept
        /// as is, and C is added. LanesRebuilt is raised even when nothing changed.
        /// </summary>
        public void RebuildLanes() {
            var dnaLibLaneMap = BuildLanesMap();
            var dnaLibs = new HashSet<NumId>(SnpChromModel.Lanes.Values.Select(l => l.DnaLibId));
            // Walks backwards so RemoveAt does not shift entries not yet checked.
            for (var i = LaneModels.Count - 1; i >= 0; i--) {
                if (!dnaLibs.Contains(LaneModels[i].LaneId)) LaneModels.RemoveAt(i);
            }

            foreach (var dnaLibLane in SnpChromModel.Lanes.Values) {
                if (dnaLibLaneMap.ContainsKey(dnaLibLane.DnaLibId)) continue;
                var laneModel = new CoverageLaneModel(SnpChromModel.GenomeDnaId, dnaLibLane.DnaLibId, dnaLibLane.Name, dnaLibLane.LowResCoverage, dnaLibLane.FullName);
                // When the chrom lane's low-res coverage arrives later, the callback copies it
                // into this lane's heat map.
                dnaLibLane.WhenLowResCoverageLoaded((s, e) => laneModel.LowResHeatMap = ((Snp.SnpChromLaneModel) s).LowResCoverage);
                LaneModels.Add(laneModel);
            }
            OnLanesRebuilt();
        }

        private IDictionary<NumId, IQuantLaneModel> BuildLanesMap() {
            var map = new Dictionary<NumId, IQuantLaneModel>();
            foreach (var lane in LaneModels) {
                // Indexer assignment lets a later lane with the same id replace an earlier one
                // instead of throwing.
                map[lane.LaneId] = lane;
            }
            return map;
        }

        protected override void UpdateComboModel(Interval nucRange, QuantNucRangeResult result) {
        }

        public override void LoadChromosomeScale() {
            // Holds the chrom model's write lock for the whole computation, then each lane's own
            // write lock while reading its coverage.
            using (SnpChromModel.rwLock.AcquireWrite("CoverageTrackModel.LoadChromosomeScale")) {
                if (LaneModels == null) return;
                // Skips the work when a non-empty MaxCoverage exists and no reload was requested.
                if (!reloadChromosomeScale && SnpChromModel.MaxCoverage != null && !SnpChromModel.MaxCoverage.IsEmpty) return;
                reloadChromosomeScale = false;
                var nonCachedDnaLibIds = new LinkedList<NumId>();
                var maxBin = new SumMaxBin();
                foreach (var lane in SnpChromModel.Lanes.Values) {
                    using (lane.rwLock.AcquireWrite("CoverageTrackModel.LoadChromosomeScale")) {
                        if (lane.HaveLowResCoverage) {
                            // Computes the lane's maximum bin on demand when it is missing or
                            // empty, before merging it into the running maximum.
                            if (lane.LowResCoverage.MaxBin == null || lane.LowResCoverage.MaxBin.IsEmpty)
                                lane.LowResCoverage.CalculateMaxBin();
                            maxBin.Update(lane.LowResCoverage.MaxBin);
                        }
                        else {
                            nonCachedDnaLibIds.AddLast(lane.DnaLibId);
                        }
                    }
                }
                // Lanes without cached coverage are fetched in one NgsDao call, so NgsDao must be
                // set whenever any such lane exists.
                if (nonCachedDnaLibIds.Count > 0) {
                    var globalMaxBin = NgsDao.LoadGlobalMaxCoverage(SnpChromModel.GenomeDnaId, nonCachedDnaLibIds);
                    if (globalMaxBin != null) {
                        maxBin.Update(globalMaxBin);
                    }
                }
                SnpChromModel.MaxCoverage = maxBin;
            }
        }

        /// <summary>
        /// Takes the write lock and computes the scale only while the peak scale is still null; no
        /// per-lane range data is loaded.
        /// </summary>
        public override object LoadNucRange(Interval nucRange) {
            using (SnpChromModel.rwLock.AcquireWrite("CoverageTrackModel.LoadNucRange")) {
                if (ChromosomePeakScale == null) LoadChromosomeScale();
            }
            return TOKEN;
        }

        /// <summary>
        /// The token carries no data, so there is nothing to merge.
        /// </summary>
        public override void MergeNucRange(Interval nucRange, object loadedData) {
        }

        public override void DiscardNucRange(Interval nucRange) {
        }

        /// <summary>
        /// Copying the delegate to a local keeps a concurrent unsubscribe from nulling it between
        /// the check and the call.
        /// </summary>
        protected virtual void OnLanesRebuilt() {
            var handler = LanesRebuilt;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public override void HandleExternalFileChanged(object sender, FileRecordEventArgs e)
        {
        }
    }
}
