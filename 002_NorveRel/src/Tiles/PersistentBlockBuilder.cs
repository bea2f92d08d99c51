using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Tiles {

    /// <summary> Builder that persists the inserted blocks into a database. </summary>
    public abstract class PersistentBlockBuilder<TDataItem, TRawBlock, TCompressedBlock>
            : ProgressiveBlockBuilder<TDataItem, TRawBlock, TCompressedBlock> {

        /// <summary> Blocks saved so far, keyed by the map they belong to. </summary>
        private readonly IDictionary<string, HashSet<int>> savedBlocks;

        /// <summary> Maximum number of blocks to have in memory before saving them to the database. </summary>
        private readonly int maxBlocksInMemory;

        /// <summary> Number of blocks currently loaded into memory (uncompressed). </summary>
        private int currentBlocksInMemory;

        #region Protected methods

        /// <summary> Persists the blocks into the database. </summary>
        /// <param name="mapName"> Name of the map the blocks pertain to. </param>
        /// <param name="blocks"> Blocks to save. </param>
        protected abstract void InsertBlocks(string mapName, IEnumerable<TCompressedBlock> blocks);

        /// <summary> Persists the blocks into the database. </summary>
        /// <param name="mapName"> Name of the map the blocks pertain to. </param>
        /// <param name="blocks"> Blocks to save. </param>
        protected abstract void UpdateBlocks(string mapName, IEnumerable<TCompressedBlock> blocks);

        /// <summary> Loads a RAW block from the database. </summary>
        /// <param name="mapName"> Name of the map. </param>
        /// <param name="startPos"> Start of the requested tile. </param>
        /// <param name="result"> If the method returns true, the block that was read, otherwise the default. </param>
        /// <returns> Whether the block was successfully loaded. </returns>
        protected abstract bool LoadBlock(string mapName, int startPos, out TCompressedBlock result);

        /// <summary> Returns the start position of the given block. </summary>
        /// <param name="block"> Block whose start position is requested. </param>
        /// <returns> Start position of the given block. </returns>
        protected abstract int GetBlockStart(TCompressedBlock block);

        #endregion

        #region () -> () events

        /// <summary> Event that is fired when blocks are saved to the database. </summary>
        public event EventHandler BlocksSaved;

        #endregion

        #region Constructors

        /// <summary> Creates a new instance of <see cref="PersistentBlockBuilder{T1,T2,T3}"/>. </summary>
        /// <param name="tileSizeNucs"> Size of each tile given in number of nucleotides. </param>
        /// <param name="maxBlocksInMemory"> Maximum number of blocks to have loaded into memory. </param>
        protected PersistentBlockBuilder(int tileSizeNucs, int maxBlocksInMemory) : base(tileSizeNucs) {
            // Map name to the set of tile start positions already written, so later saves of the
            // same tile go through UpdateBlocks instead of InsertBlocks.
            this.savedBlocks = new Dictionary<string, HashSet<int>>();
            this.maxBlocksInMemory = maxBlocksInMemory;
            this.currentBlocksInMemory = 0;
        }

        #endregion

        #region Protected overrides

        /// <summary>
        /// A tile that was flushed to the database is reloaded instead of being started empty, so
        /// items added to it later are merged with what was saved and not lost by the next update.
        /// </summary>
        protected override TRawBlock DoCreateRawBlock(string mapName, int tileStartNucs) {
            // If the block has already been saved and we still have it, let's try to load it from the DB
            if (savedBlocks.TryGetValue(mapName, out var blockStarts)
                && blockStarts.Contains(tileStartNucs)
                && LoadBlock(mapName, tileStartNucs, out var compressed)) {
                // Successfully loaded the block, so we need to update the map in memory so that the block is cached where it was supposed to be
                UpdateCompressedBlock(mapName, tileStartNucs, compressed);

                // Return the decompressed version of the block
                return Decompress(mapName, tileStartNucs, compressed);
            }
            // No block has been saved yet, so return a new one
            return CreateRawBlock(mapName, tileStartNucs);
        }

        /// <summary>
        /// Counts every swapped-out block, even if the same tile was counted before. The newMap
        /// flag only triggers a save when the map has never been saved, so going back to a map
        /// already saved does not flush memory.
        /// </summary>
        protected override void OnBlockSwappedOut(string mapName, int tileStartNucs, bool newMap, TCompressedBlock block) {
            this.currentBlocksInMemory++;
            if (newMap)
                newMap = !savedBlocks.ContainsKey(mapName);

            // Next block is on a new map or we have enough blocks in memory, save tiles and start again
            if (newMap || currentBlocksInMemory > maxBlocksInMemory)
                SaveTilesInMemory();
        }

        #endregion

        #region Public interface

        /// <summary> Saves any blocks in memory that have not yet been saved to the database. </summary>
        public virtual void SaveAllBlocks() {
            // The current block is swapped out first so that it is in the cached maps when
            // SaveTilesInMemory runs; otherwise its latest items would not be written.
            SwapOut(false);
            SaveTilesInMemory();
        }

        public override void Complete() {
            SaveAllBlocks();
        }

        #endregion

        #region Private methods

        /// <summary> Persists all blocks in memory to the database. </summary>
        private void SaveTilesInMemory() {
            // Every cached map is written, not just the current one. After this the cache is
            // cleared, so the next SwapIn for these tiles reloads them through DoCreateRawBlock.
            foreach (var kvp in GetAllBlocks()) {
                string mapName = kvp.Key;
                var tilesForMap = kvp.Value;

                // Organize insert vs update
                var tilesForDbInsert = new List<TCompressedBlock>(kvp.Value.Count);
                var tilesForDbUpdate = new List<TCompressedBlock>(kvp.Value.Count);
                // The set is created before the loop so that tiles inserted in this pass count as
                // saved. A later save of the same tile then becomes an update.
                if (!savedBlocks.TryGetValue(mapName, out var savedBlockStarts))
                    savedBlocks[mapName] = savedBlockStarts = new HashSet<int>();

                // Iterate through all tiles for this map
                var validTiles = tilesForMap.Where(b => !Equals(b, default(TCompressedBlock)));
                // Padding slots hold default values and are skipped, so only real blocks are
                // written and subtracted from the in-memory count.
                foreach (var block in validTiles) {
                    currentBlocksInMemory--;
                    int blockStart = GetBlockStart(block);
                    if (savedBlockStarts.Contains(blockStart)) {
                        // Tile has already been saved, so set it as an update
                        tilesForDbUpdate.Add(block);
                    }
                    else {
                        // Tile has not been saved yet, so set it as an insert
                        tilesForDbInsert.Add(block);
                        savedBlockStarts.Add(blockStart);
                    }
                }

                // Save the DB calls!
                if (tilesForDbInsert.Count > 0)
                    InsertBlocks(mapName, tilesForDbInsert);
                if (tilesForDbUpdate.Count > 0)
                    UpdateBlocks(mapName, tilesForDbUpdate);
            }

            // Raise the event!
            OnBlocksSaved();

            // Clear all blocks from that are in progressive built (we're done building them, so don't need them anymore)
            ClearCachedBlocks();
        }

        #endregion

        /// <summary>
        /// The saved set is dropped along with the cache, so after Clear, tiles that are already in
        /// the database are treated as new and go through InsertBlocks again.
        /// </summary>
        public override void Clear() {
            base.Clear();
            this.currentBlocksInMemory = 0;
            this.savedBlocks.Clear();
        }

        #region () -> () event dispatchers

        protected virtual void OnBlocksSaved() {
            BlocksSaved?.Invoke(this, EventArgs.Empty);
        }

        #endregion

    }
}
