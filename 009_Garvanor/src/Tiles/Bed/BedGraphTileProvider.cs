/*
 * Serves bed-graph tiles 64000 nucleotides wide for one track model and reads every id, name, DAO
 * and scale from that shared model. LoadBatch indexes a batch of tiles by start position and calls
 * the DAO only when some tile holds neither block. It then decompresses the matching compressed
 * blocks into the tiles and marks every tile in the batch READY. Discarding a tile swaps it for a
 * COMPRESSED copy that keeps only its compressed block. CanBatch keeps such tiles out of batches,
 * so they reload one at a time through the tile's own Load.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.Bed;
using Garvanor.Tracks.Bed;

#endregion

namespace Garvanor.Tiles.Bed
{
    public class BedGraphTileProvider : GarvanorBatchedTileProvider<BedGraphTrackTile>
    {
        public const int TILE_SIZE = 64000;
        private readonly BedGraphTrackModel bedGraphTrackModel;

        public BedGraphTileProvider(BedGraphTrackModel trackModel) : base(TILE_SIZE, trackModel.PreferredQueueBucket)
        {
            bedGraphTrackModel = trackModel;
        }

        public IBedGraphDao BedGraphDao
        {
            get { return bedGraphTrackModel.BedGraphDao; }
        }


        public NumId QuantRunId
        {
            get { return bedGraphTrackModel.QuantRunId; }
        }


        public string OriginalFileName
        {
            get { return bedGraphTrackModel.OriginalFileName; }
        }


        public string OriginalMapName
        {
            get { return bedGraphTrackModel.OriginalMapName; }
        }


        public NumId TrackId
        {
            // A model without a track id yields NumId.INVALID_ID instead of null, so tiles can
            // test IsValid and fall back to the quant run and map name.
            get { return bedGraphTrackModel.TrackId ?? NumId.INVALID_ID; }
        }


        public double ChromosomeScale
        {
            get { return bedGraphTrackModel.ChromosomeScale; }
            set { bedGraphTrackModel.ChromosomeScale = value; }
        }

        protected override IList<BedGraphTrackTile> LoadBatch(ITileProvider<BedGraphTrackTile> provider,
                                                              IEnumerable<BedGraphTrackTile> tileBatch, object userData,
                                                              ICancellableTask status)
        {
            // Assemble all raw and compressed results and copy over to output.
            var rawResults = new Dictionary<int, BedGraphTrackTile>();
            var compressedResults = new List<CompressedBedGraphTile>();
            var remainingStarts = new HashSet<int>();
            // Tiles that already hold a compressed or raw block go straight to the merge list, and
            // the rest are marked for a fetch. Every tile is indexed by its start, so a later tile
            // with the same start replaces an earlier one.
            foreach (BedGraphTrackTile tile in tileBatch)
            {
                int start = GetTileStart(tile.NucRange);
                if (tile.CompressedBlock == null && tile.RawBlock == null)
                    remainingStarts.Add(start);
                else
                    compressedResults.Add(tile.CompressedBlock);

                rawResults[start] = tile;
            }

            if (remainingStarts.Count > 0)
            {
                // The DAO is called at most once per batch, with the start of every tile in the
                // batch; a null result counts as no blocks.
                ICollection<CompressedBedGraphTile> blocks =
                    BedGraphDao.LoadBlocks(TrackId, QuantRunId, OriginalFileName, OriginalMapName,
                                           (rawResults.Keys.ToList()));
                if (blocks != null)
                    compressedResults.AddRange(blocks);
            }

            // Null entries come from tiles that hold only a raw block. A block whose Start matches
            // no tile in the batch is ignored.
            foreach (CompressedBedGraphTile block in compressedResults.Where(b => b != null))
            {
                BedGraphTrackTile tile;
                if (rawResults.TryGetValue(block.Start, out tile))
                {
                    // MergeBlock decompresses only when the tile has no raw block yet, so a tile
                    // that already held raw data keeps it.
                    tile.MergeBlock(this, block);
                    tile.Status = TileStatus.READY;
                }
            }

            // If any tiles in our range were not filled, fill them as blank from prototype
            var remaining = rawResults.Values.Where(v => v.Status == TileStatus.LOADING || v.Status == TileStatus.EMPTY);
            foreach (BedGraphTrackTile trackTile in remaining)
            {
                // MergeBlock with null changes nothing, so these tiles become READY with whatever
                // blocks they had, possibly none.
                trackTile.MergeBlock(this, null);
                trackTile.Status = TileStatus.READY;
            }

            return rawResults.Values.ToList();
        }

        /// <summary>
        /// Compressed tiles stay out of batches and load individually, reusing their stored
        /// compressed block.
        /// </summary>
        protected override bool CanBatch(BedGraphTrackTile tile)
        {
            return tile.Status != TileStatus.COMPRESSED;
        }

        /// <summary>
        /// The replacement is built under the old tile's lock so its blocks are read together, then
        /// swapped in under the provider's lock.
        /// </summary>
        protected override void DiscardTile(BedGraphTrackTile tile)
        {
            BedGraphTrackTile newTile;
            lock (tile.SyncRoot)
                newTile = PrepareNewTrackTile(tile.NucRange, tile, TileStatus.COMPRESSED, ChromosomeScale);

            lock (SyncRoot)
                ReplaceTile(tile, newTile);
        }

        public override bool IsPrepared(Qualara.Common.Interval nucRange)
        {
            return true;
        }

        protected internal override BedGraphTrackTile CreateTile(Qualara.Common.Interval nucRange, BedGraphTrackTile prototype)
        {
            // New tiles start EMPTY; a bed-graph prototype lends them its blocks and can lift them
            // to READY.
            return PrepareNewTrackTile(nucRange, prototype, TileStatus.EMPTY);
        }

        private BedGraphTrackTile PrepareNewTrackTile(Qualara.Common.Interval nucRange, BedGraphTrackTile prototype, TileStatus status, double chromeScale = 0)
        {
            return new BedGraphTrackTile(TrackId, QuantRunId, OriginalMapName, nucRange, prototype, status);
        }
    }
}
