using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace NorveRel.Tiles {

    /// <summary> Class that allows near real-time construction of blocks. </summary>
    public abstract class ProgressiveBlockBuilder<TDataItem, TRawBlock, TCompressedBlock> {

        /// <summary> Compressed blocks, keyed by map. </summary>
        private readonly IDictionary<string, IList<TCompressedBlock>> tilesByMap;

        /// <summary> Keeps track of which blocks have been updated since the last cal to <see cref="GetUpdatedBlocks"/>. </summary>
        private readonly IDictionary<UpdatedBlockInfo, bool> updatedBlocks;

        /// <summary> Current data block. </summary>
        private TRawBlock currentBlock;

        /// <summary> Index of the current block into the map's list. </summary>
        private int currentBlockIndex;

        /// <summary> Name of the map the current block belongs to. </summary>
        private string currentMapName;

        /// <summary> Reference to list of blocks for the current map. </summary>
        private IList<TCompressedBlock> currentMap;

        /// <summary>
        /// Last inserted position, used to report out-of-order adds within the same tile. It is -1
        /// at first, so the first add can never be out of order on this check.
        /// </summary>
        private int prevNucPos;

        /// <summary> Gets the size of each block given in number of nucleotides. </summary>
        public int TileSizeNucs { get; private set; }

        #region Constructors

        /// <summary> Creates a new instance of <see cref="ProgressiveBlockBuilder{T1,T2,T3}"/>. </summary>
        /// <param name="tileSizeNucs"> Size of each tile given in number of nucleotides. </param>
        protected ProgressiveBlockBuilder(int tileSizeNucs) {
            TileSizeNucs = tileSizeNucs;
            tilesByMap = new Dictionary<string, IList<TCompressedBlock>>();
            updatedBlocks = new Dictionary<UpdatedBlockInfo, bool>();
            currentBlock = default(TRawBlock);
            currentMapName = null;
            prevNucPos = -1;
            currentMap = null;
        }

        #endregion

        /// <summary>
        /// Adds a new data item to a cell block at the specified position.
        /// </summary>
        /// <param name="mapName"> map name. </param>
        /// <param name="nucPos"> Position to insert the item at. </param>
        /// <param name="item"> Data item to insert. </param>
        /// <param name="outOfOrder"> Whether the item was inserted out of order. </param>
        /// <param name="duplicate"> Whether the inserted item was a duplicate. </param>
        public void Add(string mapName, int nucPos, TDataItem item, out bool outOfOrder, out bool duplicate) {
            // Switching tiles or maps compresses the current block and loads the target block
            // first, so an item always goes into the raw block for its own tile.
            int index = GetBlockIndex(nucPos);
            if (!Equals(currentMapName, mapName) || index != currentBlockIndex) {
                SwapOut(!Equals(currentMapName, mapName));
                // Across a tile change, "out of order" means the target tile or map already
                // existed. Going back to earlier data costs a decompress.
                outOfOrder = SwapIn(mapName, index);
            }
            else {
                outOfOrder = nucPos < prevNucPos;
            }
            prevNucPos = nucPos;
            // InsertItem returns false when the item was not stored, and this is reported as a
            // duplicate.
            duplicate = !InsertItem(currentBlock, nucPos, item);
        }

        /// <summary> Gets all blocks in memory. </summary>
        /// <param name="asCopy"> Whether to return the underlying map or a copy of them. </param>
        /// <param name="includeCurrentBlock">
        /// Because the last block is still being modified, it will not be in memory. Pass true to have the current
        /// block swapped out of memory and included in the returned value.
        /// </param>
        /// <returns> All blocks. </returns>
        public IEnumerable<KeyValuePair<string, IList<TCompressedBlock>>> GetAllBlocks(
            bool asCopy = false, bool includeCurrentBlock = false
        ) {
            if (includeCurrentBlock)
                SwapOut(false);
            // When asCopy is false, the live dictionary is returned. Callers must not change it
            // while iterating, and a SwapOut can add entries.
            return !asCopy ? tilesByMap : tilesByMap.ToList();
        }

        /// <summary> Gets all blocks in memory for the specified map. </summary>
        /// <param name="mapName"> Name of the map to get the blocks for. </param>
        /// <param name="asCopy"> Whether to return the underlying map or a copy of them. </param>
        /// <param name="includeCurrentBlock">
        /// Because the last block is still being modified, it will not be in memory. Pass true to have the current
        /// block swapped out of memory and included in the returned value.
        /// </param>
        /// <returns> Blocks for the given map, if any. </returns>
        [CanBeNull]
        public IList<TCompressedBlock> GetBlocks(string mapName, bool asCopy = false, bool includeCurrentBlock = false) {
            if (includeCurrentBlock)
                SwapOut(false);
            if (tilesByMap.TryGetValue(mapName, out IList<TCompressedBlock> result)) {
                return !asCopy ? result : result.ToList();
            }
            return null;
        }

        /// <summary> Gets metadata for the blocks has been updated since the last call to this method. </summary>
        /// <param name="includeCurrentBlock">
        /// Because the last block is still being modified, it will not be in memory. Pass true to have the current
        /// block swapped out of memory and included in the returned value.
        /// </param>
        /// <returns> The updated blocks. </returns>
        public IList<UpdatedBlockInfo> GetUpdatedBlocks(bool includeCurrentBlock = false) {
            if (includeCurrentBlock)
                SwapOut(false);
            // Keys are copied before clearing, so each update is reported once, to the first
            // caller after it happened.
            var result = updatedBlocks.Keys.ToList();
            updatedBlocks.Clear();
            return result;
        }

        /// <summary> Clears out the <see cref="tilesByMap"/> dictionary. </summary>
        protected void ClearCachedBlocks() {
            foreach (var kvp in tilesByMap)
                kvp.Value.Clear();
            tilesByMap.Clear();
        }

        /// <summary> Flushes the cache of all blocks for the given map. </summary>
        /// <param name="mapName"> Name of the map to be 'removed'. </param>
        public void Flush(string mapName) {
            // Only the in-memory tiles are dropped. If the flushed map is current, the current
            // block is also thrown away without being compressed, so its pending items are lost.
            tilesByMap.Remove(mapName);
            if (Equals(currentMapName, mapName)) {
                ResetCurrentBlock();
                currentMapName = null;
            }
        }

        /// <summary> Gets a cell block tile by index. </summary>
        protected virtual int GetBlockIndex(int pos) {
            // Integer division maps a position to its tile. For example, with a tile size of 1000,
            // position 2500 is in tile 2, which starts at 2000. Negative positions round toward
            // zero.
            return pos / TileSizeNucs;
        }

        #region Housekeeping

        /// <summary> Gets the starting nuc position of the current block. </summary>
        protected int CurrentBlockStartNucs => currentBlockIndex != -1 ? GetTileStart(currentBlockIndex) : -1;

        /// <summary> Called after the last insert into this builder has been run. </summary>
        public virtual void Complete() { }

        /// <summary> Clears out all blocks built so far. </summary>
        public virtual void Clear() {
            ClearCachedBlocks();
            ResetCurrentBlock();
            this.currentMapName = null;
        }

        private int GetTileStart(int blockIndex) {
            return blockIndex * TileSizeNucs;
        }

        private void ResetCurrentBlock() {
            currentBlockIndex = -1;
            currentMap = null;
            currentBlock = default(TRawBlock);
        }

        /// <summary> Swaps the current block out of memory. </summary>
        /// <param name="newMap"> Whether the current block is about to be swapped with a new map. </param>
        protected virtual void SwapOut(bool newMap) {
            // There is nothing to store until SwapIn has set an index. A default raw block is also
            // skipped.
            if (currentBlockIndex >= 0) {
                if (!Equals(currentBlock, default(TRawBlock))) {
                    // Block index is -1 until it is overwritten via SwapIn(); if it's not the default value, then there are
                    // data items in the block and it is worthwhile to process it
                    int startPos = GetTileStart(currentBlockIndex);
                    var compressed = Compress(currentMapName, startPos, currentBlock);
                    if (currentMap == null) {
                        currentMap = new List<TCompressedBlock>();
                        tilesByMap[currentMapName] = currentMap;
                    }
                    // The list is indexed by tile number and may have gaps. Unused slots keep the
                    // default value, which readers treat as "no block".
                    PadMap(currentMap, currentBlockIndex);
                    currentMap[currentBlockIndex] = compressed;
                    int blockStart = currentBlockIndex * TileSizeNucs;
                    // The dictionary works as a set. Swapping the same tile out twice records it
                    // only once.
                    updatedBlocks[new UpdatedBlockInfo(blockStart, currentMapName)] = true; // boolean value is meaningless
                    OnBlockSwappedOut(currentMapName, blockStart, newMap, compressed);
                }
            }
            ResetCurrentBlock();
        }

        private static void PadMap(IList<TCompressedBlock> blocks, int index) {
            while (blocks.Count <= index)
                blocks.Add(default(TCompressedBlock));
        }

        #endregion

        #region Protected methods, event handler

        protected virtual void OnBlockSwappedOut(string mapName, int tileStartNucs, bool newMap, TCompressedBlock block) {}

        /// <summary> Swaps the specified block and map into memory. This will lazily decompress the requested block. </summary>
        /// <param name="mapName"> Name of the map to swap in cells for. </param>
        /// <param name="index"> Index of the block to swap in. </param>
        /// <returns> Whether the map has already been loaded into memory. </returns>
        protected virtual bool SwapIn(string mapName, int index) {
            // Ensure construction of block for the specified map name
            bool mapAlreadyRequested = false;
            // Changing maps reuses any cached list. Otherwise an empty list is registered right
            // away, so the map is in tilesByMap even before any block is stored.
            if (!Equals(mapName, currentMapName)) {
                if (tilesByMap.TryGetValue(mapName, out currentMap)) {
                    mapAlreadyRequested = true;
                }
                else {
                    currentMap = new List<TCompressedBlock>();
                    tilesByMap[mapName] = currentMap;
                }
                currentMapName = mapName;
            }
            else if (currentMap == null) {
                // After a SwapOut on the same map, currentMap is null, so it is fetched or created
                // again here.
                currentMap = GetCachedMap(mapName);
            }

            // Ensure construction of raw block from the specified index
            int tileStart = GetTileStart(index);
            bool createNewBlock = true;
            // A cached compressed block wins over DoCreateRawBlock, so a persistent builder only
            // reaches the database for tiles that are not in memory.
            if (index >= 0 && index < currentMap.Count) {
                mapAlreadyRequested = true;
                var block = currentMap[index];
                if (!Equals(block, default(TCompressedBlock))) {
                    currentBlock = Decompress(currentMapName, tileStart, block);
                    createNewBlock = false;
                }
            }
            if (createNewBlock)
                currentBlock = DoCreateRawBlock(mapName, tileStart);
            currentBlockIndex = index;
            return mapAlreadyRequested;
        }

        private IList<TCompressedBlock> GetCachedMap(string mapName) {
            if (!tilesByMap.TryGetValue(mapName, out IList<TCompressedBlock> result)) {
                result = new List<TCompressedBlock>();
                tilesByMap[mapName] = result;
            }
            return result;
        }

        /// <summary> Updates a <typeparamref name="TCompressedBlock"/> that is already cached in  <see cref="GetCachedMap"/>. </summary>
        /// <param name="mapName"> Name of the map that the block belongs to. </param>
        /// <param name="tileStart"> Start position of the block to update. </param>
        /// <param name="block"> New block data. </param>
        protected virtual void UpdateCompressedBlock(string mapName, int tileStart, TCompressedBlock block) {
            // The current map list is used directly when it matches, so a reloaded block is stored
            // where SwapOut will later write over it.
            var map = Equals(currentMapName, mapName) && currentMap != null ? currentMap : GetCachedMap(mapName);
            int index = GetBlockIndex(tileStart);
            PadMap(map, index);
            map[index] = block;
        }

        #region Subclass construction methods

        /// <summary>
        /// Creates a new raw data block for a map not yet seen.
        /// Can be overridden to initialize specific types of raw blocks when new blocks and/or maps are encountered.
        /// </summary>
        protected virtual TRawBlock DoCreateRawBlock(string mapName, int tileStart) {
            return CreateRawBlock(mapName, tileStart);
        }

        #endregion

        #endregion

        #region Abstract methods

        /// <summary> Inserts an item into a data tile at the specified position. </summary>
        /// <param name="tile"> Tile to insert the item into. </param>
        /// <param name="nucPos"> Position to insert the item at. </param>
        /// <param name="item"> Item to insert. </param>
        /// <returns> Whether the item was successfully inserted. </returns>
        protected abstract bool InsertItem(TRawBlock tile, int nucPos, TDataItem item);

        /// <summary> Compress the specified block. </summary>
        /// <param name="mapName"> Name of the map whose block is to be compressed. </param>
        /// <param name="tileStartNucs"> Starting nuc pos of the block to compress. </param>
        /// <param name="rawBlock"> Raw block to be compressed. </param>
        /// <returns> Compressed block. </returns>
        protected abstract TCompressedBlock Compress(string mapName, int tileStartNucs, TRawBlock rawBlock);

        /// <summary> Decompresses the specified block into a raw block object. </summary>
        protected abstract TRawBlock Decompress(string mapName, int tileStartNucs, TCompressedBlock compressedBlock);

        /// <summary> Creates a new raw data block for a map not yet seen. </summary>
        protected abstract TRawBlock CreateRawBlock(string mapName, int tileStartNucs);

        #endregion

    }
}
