/*
 * Supplies SNP track tiles for one chromosome model and one render-options key, building each tile
 * from the current lane list and render options. High-res compressed chunks are cached per DNA
 * library and chunk start. Lanes whose low-res data loaded, or that newly appeared, are queued in
 * lanesToCache. PrepareAsync drains that queue into a fresh cache map, and UpdatePreparedData
 * swaps the map in. IsPrepared is true only while the queue is empty. Lane changes and
 * color-option changes rebuild the existing tiles under SyncRoot, and Dispose detaches the model
 * and controller handlers.
 */
using System;
using System.Collections.Generic;
using ServiceStack;
using Qualara.Db;
using Garvanor.Elements.Bitmaps;
using Garvanor.Tracks;
using Garvanor.Tracks.Snp;
using Qualara.Common;
using Qualara.Common.ByteString;
using NorveRel;
using NorveRel.Ngs;
using NorveRel.SnpModels;
using Qualara.Threading;
using System.Linq;

namespace Garvanor.Tiles.Snp
{
    public class SnpTileProvider : GarvanorTileProvider<SnpTrackTile>
    {
        private readonly object key;  // The UniqueLaneKey associated with this provider (From the rendering strip)
        public SnpChromModel SnpChromModel { get; private set; }
        protected IList<SnpChromLaneModel> Lanes;
        /// <summary>
        /// Read from the controller on each access, so tiles built later pick up the current
        /// options for this key.
        /// </summary>
        public SnpRenderOptions SnpRenderOptions { get { return Controller.GetSnpRenderOptions(key); } }

        public NumId GenomeDnaId { get { return SnpChromModel.GenomeDnaId;} }

        public SnpController Controller { get; set; }
        public INgsDao NgsDao { get; set; }

        private readonly HashSet<NumId> lanesToCache;  // Note: Use lanesToCache to store all updated DnaLibraryIds that are candidates for updating the chunk cache (note that models must be previously updated...)
        private IDictionary<NumId, IDictionary<int, SnpTile>> cachedChunks;  // Holds a static copy of all high-res chunks at a certain zoom level/position

        public SnpTileProvider(SnpChromModel snpChromModel, SnpController controller, INgsDao ngsDao, object key)
            : base(6400000, null)
        {
            SnpChromModel = snpChromModel;
            Controller = controller;
            NgsDao = ngsDao;
            this.key = key;

            cachedChunks = new Dictionary<NumId, IDictionary<int, SnpTile>>();
            // The lane list and the initial queue are taken under the model's read lock, and every
            // lane starts queued, so nothing counts as prepared before the first PrepareAsync.
            using (SnpChromModel.rwLock.AcquireRead("SnpTileProvider.ctor"))
            {
                Lanes = snpChromModel.Lanes.Values.ToList();
                lanesToCache = new HashSet<NumId>(Lanes.Select(l => l.DnaLibId));
            }
            SnpChromModel.LanesChanged += snpChromModel_LanesChanged;
            foreach (var l in Lanes)
                l.WhenLowResChunksLoaded(lane_LowResChunksLoaded);

            controller.SnpRenderOptionsChanged += controller_SnpRenderOptionsChanged;
        }

        private void lane_LowResChunksLoaded(object sender, EventArgs e)
        {
            // Queuing the lane again makes IsPrepared false until the next PrepareAsync drains it.
            lock (SyncRoot) lanesToCache.Add(((SnpChromLaneModel)sender).DnaLibId);
        }

        private void snpChromModel_LanesChanged(object sender, EventArgs e)
        {
            // Drops cached chunks for lanes that no longer exist, swaps in the new lane list and
            // queues only the lanes that were not in the old list.
            lock (SyncRoot)
            {
                using (SnpChromModel.rwLock.AcquireRead("SnpTileProvider.LanesChanged"))
                {
                    foreach (var id in cachedChunks.Keys.ToList())
                    {
                        if (!SnpChromModel.Lanes.ContainsKey(id))
                            cachedChunks.Remove(id);
                    }
                    var oldLanes = Lanes;
                    Lanes = SnpChromModel.Lanes.Values.ToList();
                    foreach (var l in Lanes.Except(oldLanes).ToList())
                    {
                        // Only new lanes get a load callback, and clearing PreparedNucRange forces
                        // the next request to prepare again.
                        lanesToCache.Add(l.DnaLibId);
                        l.WhenLowResChunksLoaded(lane_LowResChunksLoaded);
                        // The next request for the same range prepares it again and queues its tiles.
                        PreparedNucRange = null;
                    }
                }

                // Every existing tile is replaced by one built from it as prototype with the Copy
                // flag and the new lane list.
                ReplaceTiles(SnpTrackTile.CreationFlags.Copy);
            }
        }

        private void controller_SnpRenderOptionsChanged(object sender, SnpRenderOptionsChangedEventArgs e)
        {
            // Events for other keys are ignored, and option changes that leave the colors equal
            // rebuild nothing.
            if (!Equals(e.Key, key))
                return;

            if (!e.OldOptions.SnpColorOptionsEqual(e.NewOptions))
            {
                lock (SyncRoot)
                {
                    ReplaceTiles(SnpTrackTile.CreationFlags.Recolor);
                }
            }
        }

        private void ReplaceTiles(SnpTrackTile.CreationFlags flag)
        {
            // Iterates a snapshot of the current tiles, and callers hold SyncRoot while it runs.
            foreach (var tile in Tiles.Values.ToList())
            {
                ReplaceTile(tile, new SnpTrackTile(tile.NucRange, Lanes, SnpRenderOptions, tile, flag));
            }
        }

        protected internal override SnpTrackTile CreateTile(Interval nucRange, SnpTrackTile prototype)
        {
            return new SnpTrackTile(nucRange, Lanes, SnpRenderOptions, prototype, SnpTrackTile.CreationFlags.New);
        }

        protected override void DiscardTile(SnpTrackTile tile)
        {
            SnpTrackTile res;
            // The replacement is built under the tile's own lock and swapped in under the provider
            // lock, and the two locks are not held together here.
            lock (tile.SyncRoot)
            {
                res = new SnpTrackTile(tile.NucRange, Lanes, SnpRenderOptions, tile, SnpTrackTile.CreationFlags.Discard);
            }
            lock (SyncRoot)
            {
                ReplaceTile(tile, res);
            }
        }

        public override bool IsPrepared(Interval nucRange)
        {
            lock (SyncRoot)
            {
                // The range is ignored, and readiness depends only on whether any lane still
                // awaits caching.
                return lanesToCache.Count == 0;
            }
        }

        public override object PrepareAsync(Interval nucRange)
        {
            // Update the cached chunk map
            IDictionary<NumId, IDictionary<int, SnpTile>> result;
            var lanes = new List<SnpChromLaneModel>();
            // The model's read lock is taken before SyncRoot, in the order of LanesChanged, which
            // is raised under the model's write lock.
            using (SnpChromModel.rwLock.AcquireRead("SnpTileProvider.PrepareAsync"))
            lock (SyncRoot)
            {
                // The map is copied so that the live cachedChunks stays untouched until
                // UpdatePreparedData swaps in the result.
                result = new Dictionary<NumId, IDictionary<int, SnpTile>>(cachedChunks);
                foreach (var id in lanesToCache)
                {
                    SnpChromLaneModel lane;
                    // Queued ids whose lane has since been removed are dropped.
                    if (SnpChromModel.Lanes.TryGetValue(id, out lane))
                        lanes.Add(lane);
                }
                lanesToCache.Clear();
            }
            foreach (var lane in lanes)
            {
                LowResSnpModel model;
                // Only the LowResChunks reference is read under the lane's write lock, and the
                // chunks are copied afterwards without any lock.
                using (lane.rwLock.AcquireWrite("SnpTileProvider_PrepareAsync_lane"))
                {
                    model = lane.LowResChunks;
                }
                // Lanes with no model or only low-res data add nothing and keep whatever entries
                // were cached for them before.
                if (model != null && model.IsHighRes)
                {
                    IDictionary<int, SnpTile> chunks;
                    if (!result.TryGetValue(lane.DnaLibId, out chunks))
                    {
                        chunks = new Dictionary<int, SnpTile>();
                        result[lane.DnaLibId] = chunks;
                    }
                    else
                    {
                        // The inner map is copied too, so the dictionary still referenced by
                        // cachedChunks is never modified.
                        chunks = new Dictionary<int, SnpTile>(chunks);
                        result[lane.DnaLibId] = chunks;
                    }
                    foreach (var chunk in model.Tiles)
                    {
                        // Chunks are keyed by their start position, and a later chunk with the
                        // same Pos overwrites the earlier one. For example, a chunk at Pos 1000 is
                        // found later by a tile whose range starts at 1000.
                        chunks[chunk.Pos] = chunk;
                    }
                }
            }
            return result;
        }

        public List<SnpPloidFormat> GetPloidFormats(IList<NumId> laneIds)
        {
            var ret = new List<SnpPloidFormat>();
            if (Lanes != null && Lanes.Count > 0)
            {
                foreach (var id in laneIds)
                {
                    foreach (var l in Lanes.Where(l => l.LaneId == id))
                        ret.Add(l.LowResChunks?.Tiles?.Count > 0 ? l.LowResChunks.Tiles.First().PloidFormat : 0);
                }
            }
            return ret;
        }

        internal SnpTile GetCachedCompressedChunk(NumId laneId, Interval nucRange)
        {
            IDictionary<int, SnpTile> chunks;
            // An unknown lane gives null, while a known lane with no chunk at the range's left
            // edge gives EMPTY_CHUNK.
            if (!cachedChunks.TryGetValue(laneId, out chunks))
                return null;
            SnpTile res;
            if (!chunks.TryGetValue(nucRange.Left, out res))
                return SnpTrackTile.EMPTY_CHUNK;
            return res;
        }

        public IEnumerable<SnpTrackTile> GetLoadedTiles(Interval nucRange)
        {
            var ret = new List<SnpTrackTile>();
            lock (SyncRoot)
            {
                // Steps in TileSize increments from the first to the last tile start covering the
                // range, keeping only tiles in which at least one lane holds a compressed chunk.
                for (int i = GetTileStart(nucRange); i <= GetTileEnd(nucRange); i += TileSize)
                {
                    var tile = Tiles[i];
                    if (tile != null && (tile.Lanes != null) && tile.Lanes.Any(l => l.Value.CompressedChunk != null))
                        ret.Add(tile);
                }
            }
            return ret;
        }

        public override void UpdatePreparedData(Interval nucRange, object result)
        {
            lock (SyncRoot)
            {
                // Replaces the whole cache map with the PrepareAsync result, and nucRange is not
                // used.
                cachedChunks = (IDictionary<NumId, IDictionary<int, SnpTile>>)result;
            }
        }

        public override void Dispose()
        {
            // Handlers are detached before the collections are cleared, so later events do not
            // queue lanes again.
            SnpChromModel.LanesChanged -= snpChromModel_LanesChanged;
            Controller.SnpRenderOptionsChanged -= controller_SnpRenderOptionsChanged;
            cachedChunks.Clear();
            lanesToCache.Clear();
            base.Dispose();
        }
    }
}
