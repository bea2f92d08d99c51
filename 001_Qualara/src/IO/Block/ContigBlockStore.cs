using System.Collections.Generic;
using System.IO;
using System.Linq;

using Qualara.Common;
using Qualara.Db;

namespace Qualara.IO.Block {
    /// <summary>
    /// Class for storing blocks of compressed contiguous data,
    /// e.g. <see cref="TileLane"/> contents.
    /// </summary>
    public class ContigBlockStore : IContigBlockStore {

        /// <summary>
        /// An index of all blocks, ordered first by map name then by block index.
        /// This is intended to optimize <see cref="LoadOrderedBlocks(string, NumId)"/>, giving us the 
        /// block indexes to load (in key order) without having to load the keys from disk
        /// (which would take just as long as loading the blocks anyway).
        /// </summary>
        private readonly SortedDictionary<string, SortedDictionary<NumId, SortedSet<int>>> allBlocks;

        /// <summary>
        /// Underlying block store (which is expected to be capable of creating file streams
        /// backed by its own disk-space management).
        /// </summary>
        private readonly IBlockStore<BlockId> store;

        /// <summary> The number of nucleotides per block per data lane in this store. </summary>
        public int BlockSizeNucs { get; private set; }

        /// <summary>
        /// Construct a ContigBlockStore using the specified block store as its
        /// underlying storage mechanism.
        /// </summary>
        public ContigBlockStore(IBlockStore<BlockId> store, int blockSizeNucs) {
            this.store = store;
            this.BlockSizeNucs = blockSizeNucs;
            // The natural string comparer orders map names as people would read them, so
            // LoadAllBlocks visits them in that order rather than by ordinal character codes.
            allBlocks = new SortedDictionary<string, SortedDictionary<NumId, SortedSet<int>>>(QualaraUtil.NATURAL_STRING_COMPARER);
            // Blocks the underlying store already holds (an existing store that was loaded) are
            // indexed too.
            foreach (BlockId key in store.GetAllKeys()) {
                AddToIndex(key);
            }
        }


        /// <summary>
        /// Create a contig block store backed by a file stream, in which the contigs associated with
        /// any key are sequentally written.
        /// </summary>
        /// <param name="outputStream">A stream for writing data to.</param>
        /// <param name="blockSizeNucs">See <see cref="BlockSizeNucs"/></param>
        /// <param name="maxCacheSizeBytes">The maximum size of the cache that will be used to store the position index, or 0 for no cache</param>
        public ContigBlockStore(Stream outputStream, int blockSizeNucs, long maxCacheSizeBytes = (1 << 27),
                                bool disposeStream = true, bool loadExisting = false)
            : this(
                new StreamBlockStore<BlockId>(outputStream, maxCacheSizeBytes, disposeStream, loadExisting,
                                              BlockId.WriteBlockId, BlockId.ReadBlockId, 1024),
                blockSizeNucs) {
        }


        /// <summary>
        /// Integer division rounds toward zero, so with BlockSizeNucs 1000 positions 0 to 999 map
        /// to block 0 and 1000 maps to block 1; a negative position from -999 to -1 also maps to
        /// block 0.
        /// </summary>
        public int GetBlockIndex(int nucPosition) {
            return nucPosition / BlockSizeNucs;
        }


        public void SaveBlock(string mapName, NumId laneId, int blockIndex, byte[] compressedBlock) {
            // The block is written to the store before it is indexed, so if the save throws the
            // index never names a block that is not stored.
            BlockId key = new BlockId(mapName, laneId, blockIndex);
            store.SaveBlock(key, compressedBlock);
            AddToIndex(key);
        }

        /// <summary>
        /// Reads go straight to the store by key, so this works for blocks that are not in the
        /// in-memory index.
        /// </summary>
        public byte[] LoadBlock(string mapName, NumId laneId, int blockIndex) {
            return store.LoadBlock(new BlockId(mapName, laneId, blockIndex));
        }

        protected void AddToIndex(BlockId key) {
            // Map and lane entries are created on first use; saving the same key twice leaves a
            // single entry because SortedSet ignores duplicates.
            if (!allBlocks.TryGetValue(key.MapName, out SortedDictionary<NumId, SortedSet<int>> laneBlocks)) {
                laneBlocks = new SortedDictionary<NumId, SortedSet<int>>();
                allBlocks.Add(key.MapName, laneBlocks);
            }
            if (!laneBlocks.TryGetValue(key.LaneId, out SortedSet<int> blockIndexes)) {
                blockIndexes = new SortedSet<int>();
                laneBlocks[key.LaneId] = blockIndexes;
            }
            blockIndexes.Add(key.BlockIndex);

        }
        /// <summary>
        /// Emptied lane and map entries are left in place, so later loads of them yield no blocks
        /// rather than failing the lookup.
        /// </summary>
        protected void RemoveFromIndex(BlockId key) {
            if (allBlocks.TryGetValue(key.MapName, out SortedDictionary<NumId, SortedSet<int>> laneBlocks)) {
                if (laneBlocks.TryGetValue(key.LaneId, out SortedSet<int> blockIndexes)) {
                    blockIndexes.Remove(key.BlockIndex);
                }
            }
        }

        /// <summary>
        /// Return an enumerator over a subset of all blocks: the blocks that belong to the specified <paramref name="laneId"/>,
        /// ordered first by block key, in ascending (or descending) order, and then, when only a partial
        /// list of blocks is requested, by starting block index.
        /// </summary>
        /// <param name="mapName">The nominal contig or subsequence in which <paramref name="laneId"/> is contained</param>
        /// <param name="laneId">The data lane to which all returned blocks belong</param>
        /// <returns>
        /// A enumerator of key-value pairs where the key is the block's identifier and the value is a byte array
        /// containing the corresponding block's data as it was saved.
        /// </returns>
        public IEnumerable<KeyValuePair<BlockId, byte[]>> LoadOrderedBlocks(string mapName, NumId laneId) {
            // An unknown map name or lane yields an empty sequence rather than throwing.
            if (allBlocks.TryGetValue(mapName, out SortedDictionary<NumId, SortedSet<int>> laneBlocks) && laneBlocks.TryGetValue(laneId, out SortedSet<int> blockIndexes)) {
                // The iterator is lazy: each block is loaded only when it is reached, and saving
                // or deleting blocks in this same lane while enumerating changes the SortedSet and
                // makes the enumeration throw.
                foreach (int blockIndex in blockIndexes) {
                    BlockId blockId = new BlockId(mapName, laneId, blockIndex);
                    yield return new KeyValuePair<BlockId, byte[]>(blockId, store.LoadBlock(blockId));
                }
            }
        }


        /// <summary>
        /// Return an enumerator over every single block in this store.
        /// </summary>
        public IEnumerable<KeyValuePair<BlockId, byte[]>> LoadAllBlocks() {
            // The order is map name (natural order), then lane id, then ascending block index;
            // changing the index while enumerating throws for the same reason as in
            // LoadOrderedBlocks.
            foreach (var mapKvp in allBlocks) {
                string mapName = mapKvp.Key;
                foreach (var laneKvp in mapKvp.Value) {
                    NumId laneId = laneKvp.Key;
                    foreach (int blockIndex in laneKvp.Value) {
                        BlockId blockId = new BlockId(mapName, laneId, blockIndex);
                        yield return new KeyValuePair<BlockId, byte[]>(blockId, store.LoadBlock(blockId));
                    }
                }
            }
        }


        public bool DeleteBlock(string mapName, NumId laneId, int blockIndex) {
            BlockId blockId = new BlockId(mapName, laneId, blockIndex);
            // The index is updated only when the store reports a deletion, so a missing key leaves
            // the index as it was and returns false.
            bool deleted = store.DeleteBlock(blockId);
            if (deleted) {
                RemoveFromIndex(blockId);
            }
            return deleted;
        }


        public int DeleteBlocks(string mapName) {
            int n = 0;
            if (allBlocks.TryGetValue(mapName, out SortedDictionary<NumId, SortedSet<int>> laneBlocks)) {
                foreach (var laneKvp in laneBlocks) {
                    NumId laneId = laneKvp.Key;
                    // ToList copies the block indexes because RemoveFromIndex removes from this
                    // same set, and changing a SortedSet while it is being enumerated throws.
                    foreach (int blockIndex in laneKvp.Value.ToList()) {
                        BlockId blockId = new BlockId(mapName, laneId, blockIndex);
                        if (store.DeleteBlock(blockId)) {
                            RemoveFromIndex(blockId);
                            ++n;
                        }
                    }
                }
            }
            // Counts only blocks the store actually deleted; blocks that were indexed but missing
            // from the store stay in the index.
            return n;
        }


        public void Flush() {
            store.Flush();
        }


        /// <summary>
        /// Dispose this block store and its underlying store.
        /// </summary>
        public void Dispose() {
            // The store is disposed before the index is cleared, so if store disposal throws, the
            // index is left as it was.
            store.Dispose();
            allBlocks.Clear();
        }
    }
}
