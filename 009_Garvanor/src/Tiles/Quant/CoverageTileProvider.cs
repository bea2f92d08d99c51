/*
 * Serves CoverageTile instances from a coverage track model, fetching compressed coverage through
 * NgsDao and caching a peak scale for the visible range. Ready tiles are recreated from themselves
 * as prototypes when the model's lanes are rebuilt. Discarded tiles are swapped for copies that
 * keep only compressed bytes. The cached local scale is dropped whenever any tile turns ready, and
 * PrepareAsync loads the chromosome-wide scale.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.Threading;
using NorveRel.Ngs;
using NorveRel.QuantModels;
using NorveRel.SnpModels;
using NorveRel.Snp;
using Garvanor.Tracks.Quant;

namespace Garvanor.Tiles.Quant
{
    public class CoverageTileProvider : QuantTileProvider<CoverageTile>
    {
        private CoverageTrackModel model;
        private Interval localScaleRange;
        private NormScale localScale;

        /// <summary>
        /// Takes the genome id from the first lane model, or INVALID_ID when there is none.
        /// </summary>
        public NumId GenomeDnaId
        {
            get
            {
                if (model != null && model.LaneModels.Count >= 1)
                    return model.LaneModels[0].GenomeDnaId;
                else
                    return NumId.INVALID_ID;
            }
        }

        public IEnumerable<CoverageLaneModel> Lanes
        {
            get
            {
                lock (SyncRoot)
                    return model.LaneModels.OfType<CoverageLaneModel>();
            }
        }

        public INgsDao NgsDao { get; set; }

        public CoverageTileProvider(CoverageTrackModel model, INgsDao ngsDao)
            : base(64000)
        {
            this.model = model;
            localScaleRange = null;
            localScale = null;
            NgsDao = ngsDao;
            // A tile becoming ready can raise the maximum, so the cached local scale is cleared.
            AnyTileReady += (s, e) => { localScale = null; };

            model.LanesRebuilt += (s, e) => { ReplaceTiles(); };
        }

        private void ReplaceTiles()
        {
            // Only ready tiles are replaced; ToList takes a snapshot of the values before any tile
            // is swapped.
            lock (SyncRoot)
                foreach (CoverageTile tile in Tiles.Values.Where(t => t.IsReady).ToList())
                    ReplaceTile(tile, CreateTile(tile.NucRange, tile));
        }

        protected internal override CoverageTile CreateTile(Interval nucRange, CoverageTile prototype)
        {
            return new CoverageTile(nucRange, Lanes, prototype, false);
        }

        protected override void DiscardTile(CoverageTile tile)
        {
            CoverageTile discarded;
            // The replacement is built under the old tile's lock, so its lanes cannot change while
            // they are copied, and is then swapped in under the provider lock.
            lock (tile.SyncRoot)
                discarded = new CoverageTile(tile.NucRange, Lanes, tile, true);
            lock (SyncRoot)
                ReplaceTile(tile, discarded);
        }

        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        public NormScale GetLocalPeakScale(Interval nucRange)
        {
            lock (SyncRoot)
            {
                if (nucRange == null || !nucRange.IsValid)
                    return null;

                Interval clipRange = ClipRange(nucRange);
                // Repeated requests for the same clipped range return the cached scale until
                // AnyTileReady clears it.
                if (localScaleRange != null && localScale != null && localScaleRange.Equals(clipRange))
                    return localScale;

                localScaleRange = clipRange;
                localScale = new NormScale(0, 0);
                // Steps by TileSize through the tile starts in the clipped range, skipping missing
                // tiles; only each tile's peak maximum feeds the scale.
                for (int i = localScaleRange.Left; i < localScaleRange.Right; i += TileSize)
                {
                    CoverageTile tile;
                    if (!Tiles.TryGetValue(i, out tile))
                        continue;
                    if (tile.PeakScale != null && !tile.PeakScale.IsEmpty)
                        localScale.Update(tile.PeakScale.Max);
                }
                return localScale;
            }
        }

        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        public NormScale GetGlobalPeakScale()
        {
            lock (SyncRoot)
                return model == null ? null : model.ChromosomePeakScale;
        }

        public override object PrepareAsync(Interval nucRange)
        {
            model.LoadChromosomeScale();
            return null;
        }

        public override void UpdatePreparedData(Interval nucRange, object result)
        {
        }

        /// <summary>
        /// With no model there is nothing to prepare; otherwise the range counts as prepared once
        /// LoadChromosomeScale has produced a non-empty scale.
        /// </summary>
        public override bool IsPrepared(Interval nucRange)
        {
            if (model == null)
                return true;
            return model.ChromosomePeakScale != null && !model.ChromosomePeakScale.IsEmpty;
        }
    }
}
