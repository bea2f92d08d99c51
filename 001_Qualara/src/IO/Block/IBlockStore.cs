using System;
using System.Collections.Generic;
using System.IO;
using Qualara.Db;

namespace Qualara.IO.Block
{
    /// <summary>
    /// Byte blocks stored under keys.
    /// </summary>
    public interface IBlockStore<TKey> : IDisposable
    {
        void SaveBlock(TKey key, byte[] block);
        bool DeleteBlock(TKey key);

        /// <summary>
        /// The block, or null when there is none under the key.
        /// </summary>
        byte[] LoadBlock(TKey key);
        byte[] LoadBlock(TKey key, int offset, int count);
        void Flush();
        IEnumerable<TKey> GetAllKeys();
        bool ContainsKey(TKey key);
    }

    /// <summary>
    /// Where the blocks of a stream-backed block store lie in the stream, and which parts of it
    /// are free for reuse.
    /// </summary>
    public interface IBlockStoreIndex<TKey> : IDisposable
    {
        StoredBlock FindStoredBlock(TKey key);
        bool MarkAsFree(TKey key, StoredBlock block);

        /// <summary>
        /// Finds room for a block of the desired length: a free block when one fits, else the end
        /// of the stream. False when the block had to go at the end.
        /// </summary>
        bool AllocateFreeBlock(TKey blockKey, int desiredLength, long currentFileLength, out StoredBlock block);
        IEnumerable<TKey> GetAllKeys();
        bool ContainsKey(TKey key);
        bool Save(Stream stream);
        void Load(Stream stream);
        StoreSizeInfo GetSize();

        /// <summary>
        /// True when the index has changes that are not saved.
        /// </summary>
        bool IsDirty { get; }
        void MarkDirty();
    }

    /// <summary>
    /// Blocks of a contig's data, by map, lane and block index.
    /// </summary>
    public interface IContigBlockStore : IDisposable
    {
        int BlockSizeNucs { get; }
        int GetBlockIndex(int nucPosition);
        void SaveBlock(string mapName, NumId laneId, int blockIndex, byte[] compressedBlock);
        byte[] LoadBlock(string mapName, NumId laneId, int blockIndex);
        IEnumerable<KeyValuePair<BlockId, byte[]>> LoadOrderedBlocks(string mapName, NumId laneId);
        IEnumerable<KeyValuePair<BlockId, byte[]>> LoadAllBlocks();
        bool DeleteBlock(string mapName, NumId laneId, int blockIndex);
        int DeleteBlocks(string mapName);
        void Flush();
    }
}
