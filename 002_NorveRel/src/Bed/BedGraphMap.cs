/*
 * Holds the bedgraph tiles of one map, keyed by each tile's Start, behind a reader-writer lock.
 * Tiles hands out a copy taken under the read lock, and UpdateTiles writes a batch under the write
 * lock, so a read through Tiles cannot overlap a batch update.
 */
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.CommonModels;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Bed
{
    public class BedGraphMap : ExternalMapInfo
    {
        /// <summary>
        /// the bed graph bin size
        /// </summary>
        public const int BED_GRAPH_BIN_SIZE = 1000 * 64;

        private readonly SparseSortedList<BedGraphTileBase> tiles;

        /// <summary>
        /// the raw bedgraph file name
        /// </summary>
        public string OriginalFileName { get; set; }

        public BedGraphMap()
        {
            tiles = new SparseSortedList<BedGraphTileBase>();
        }

        public BedGraphMap(SparseSortedList<BedGraphTileBase> tiles) : this()
        {
            this.tiles = tiles;
        }

        public IEnumerable<BedGraphTileBase> Tiles
        {
            get
            {
                using (RwLock.AcquireRead("get_Tiles"))
                {
                    // ToList copies inside the lock, so the returned list stays usable after
                    // release and later updates do not change it.
                    return tiles.Values.ToList();
                }
            }
        }
        public void UpdateTiles(IEnumerable<BedGraphTileBase> modifiedTiles)
        {
            using (RwLock.AcquireWrite("UpdateTiles"))
            {
                foreach (var tile in modifiedTiles)
                {
                    tiles[tile.Start] = tile;
                }
            }
        }

        /// <summary>
        /// With NoRecursion, a thread already holding this lock throws if it tries to take it
        /// again.
        /// </summary>
        public readonly System.Threading.ReaderWriterLockSlim RwLock =
            new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.NoRecursion);
    }

}
