/*
 * Stores byte blocks by key inside one seekable stream, using an in-memory cache and an index that
 * maps each key to an offset and length and keeps freed regions for reuse. At its starting
 * position, StreamBlockStore writes a header of four marker bytes plus a long that holds where the
 * index begins. SaveBlock only caches data. Dirty blocks reach the stream on eviction or flush
 * through SaveToDisk, which asks the index for a best-fit free region or else appends at
 * fileLength. Flushing writes the index after the last data byte and rewrites the header to point
 * at it; loading follows the header back to the index. MemoryBlockStore is a plain dictionary
 * alternative.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Qualara.IO.Block
{
    /// <summary>
    /// A snapshot of an index's item count and its used and free byte totals, as returned by
    /// GetSize.
    /// </summary>
    public struct StoreSizeInfo : IEquatable<StoreSizeInfo>
    {
        public readonly int ItemCount;
        public readonly long UsedBytes;
        public readonly long FreeBytes;

        public StoreSizeInfo(int itemCount, long usedBytes, long freeBytes)
        {
            this.ItemCount = itemCount;
            this.UsedBytes = usedBytes;
            this.FreeBytes = freeBytes;
        }

        public bool Equals(StoreSizeInfo other)
        {
            return ItemCount == other.ItemCount &&
                   UsedBytes == other.UsedBytes && FreeBytes == other.FreeBytes;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is StoreSizeInfo && Equals((StoreSizeInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = ItemCount;
                hashCode = (hashCode * 397) ^ UsedBytes.GetHashCode();
                hashCode = (hashCode * 397) ^ FreeBytes.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// ItemCount is left out of the text form.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "Used {0}, Free {1}", UsedBytes, FreeBytes);
        }
    }

    /// <summary>
    /// Supplies key serializers for index implementations. When no writer or reader is passed, it
    /// falls back to the SerializationUtils ones for TKey.
    /// </summary>
    public abstract class BlockStoreIndexImpl<TKey> : IBlockStoreIndex<TKey>
    {
        protected readonly Action<Stream, TKey> WriteKeyBytes;
        protected readonly Func<Stream, TKey> ReadKeyBytes;

        protected BlockStoreIndexImpl(Action<Stream, TKey> writeKeyBytes = null, Func<Stream, TKey> readKeyBytes = null)
        {
            this.WriteKeyBytes = writeKeyBytes ?? SerializationUtils.GetByteWriter<TKey>();
            this.ReadKeyBytes = readKeyBytes ?? GetKeyReader();
        }

        private static Func<Stream, TKey> GetKeyReader()
        {
            var r = SerializationUtils.GetByteReader<TKey>();
            // The shared reader returns an object, so each result is cast to TKey.
            return s => (TKey)r(s);
        }

        public abstract StoredBlock FindStoredBlock(TKey key);
        public abstract bool MarkAsFree(TKey key, StoredBlock block);

        public abstract bool AllocateFreeBlock(TKey blockKey, int desiredLength, long currentFileLength,
            out StoredBlock block);

        public abstract IEnumerable<TKey> GetAllKeys();
        public abstract bool ContainsKey(TKey key);
        public abstract bool Save(Stream stream);
        public abstract void Load(Stream stream);
        public abstract void Dispose();
        public abstract StoreSizeInfo GetSize();

        /// <summary>
        /// Set this to true when changes to the index have been made which needs saving.
        /// </summary>
        public virtual bool IsDirty { get; protected set; }

        public virtual void MarkDirty()
        {
            IsDirty = true;
        }
    }

    /// <summary>
    /// Keeps live blocks in a dictionary and freed regions in an unmerged linked list, with running
    /// byte totals. Saved format: an Int32 count, then each key followed by its 12-byte
    /// StoredBlock, then an Int32 free count and the free StoredBlocks, all using BitConverter's
    /// machine byte order.
    /// </summary>
    public class DictionaryBlockStoreIndex<TKey> : BlockStoreIndexImpl<TKey>
    {
        private readonly IDictionary<TKey, StoredBlock> storedBlocks;
        private readonly LinkedList<StoredBlock> freeBlocks;
        /// <summary>
        /// A remainder of at least this many bytes stays in the free list after a partial
        /// allocation. Anything smaller is dropped along with the free block it came from.
        /// </summary>
        private readonly long smallestUsefulBlockSize;
        private bool isDirty;
        private long usedSizeBytes;
        private long freeSizeBytes;

        private const int INT_BYTES = 4;
        private const int LONG_BYTES = 8;

        public DictionaryBlockStoreIndex(
            Action<Stream, TKey> writeKeyBytes = null, Func<Stream, TKey> readKeyBytes = null,
            long smallestUsefulBlockSize = 256
        )
            : base(writeKeyBytes, readKeyBytes)
        {
            this.storedBlocks = new Dictionary<TKey, StoredBlock>();
            this.freeBlocks = new LinkedList<StoredBlock>();
            this.smallestUsefulBlockSize = smallestUsefulBlockSize;
            // Starts dirty, so a newly created index is written on the first save even when it has
            // no entries.
            this.isDirty = true;
            usedSizeBytes = 0;
            freeSizeBytes = 0;
        }

        public override StoredBlock FindStoredBlock(TKey key)
        {
            return storedBlocks.TryGetValue(key, out var block) ? block : StoredBlock.EMPTY;
        }

        /// <summary>
        /// Succeeds only if the key is present. The caller supplies the region to free, and its
        /// length moves from the used total to the free total.
        /// </summary>
        public override bool MarkAsFree(TKey key, StoredBlock block)
        {
            if (!storedBlocks.Remove(key)) return false;
            freeBlocks.AddLast(block);
            isDirty = true;
            usedSizeBytes -= block.Length;
            freeSizeBytes += block.Length;
            return true;
        }

        /// <summary>
        /// Best-fit search: the first exact match wins outright, and otherwise the free block with
        /// the smallest non-negative surplus is chosen. For example, with free lengths 300, 1000
        /// and 500 and a request for 400, 300 is too small, 1000 leaves 600 and 500 leaves 100, so
        /// the 500 block is used. Returns false when no block fits, after placing the new block at
        /// currentFileLength; the caller must then grow the file.
        /// </summary>
        public override bool AllocateFreeBlock(TKey blockKey, int desiredLength, long currentFileLength,
            out StoredBlock block)
        {
            isDirty = true;
            
            LinkedListNode<StoredBlock> freeBlock = null;
            if (freeBlocks.Count > 0)
            {
                long smallestDiff = long.MaxValue;
                for (var cursor = freeBlocks.First; cursor != null; cursor = cursor.Next)
                {
                    var diff = cursor.Value.Length - desiredLength;
                    if (diff == 0) //Found exact match
                    {
                        freeBlock = cursor;
                        break;
                    }

                    if (diff < 0) continue; //Block is too small

                    if (diff >= smallestDiff) continue; //Block is not an improvement on the currently known best match

                    freeBlock = cursor;
                    smallestDiff = diff;
                }
            }

            if (freeBlock != null)
            {
                block = new StoredBlock(freeBlock.Value.Offset, desiredLength);
                storedBlocks[blockKey] = block;
                var diff = freeBlock.Value.Length - desiredLength;
                // A surplus large enough to be useful is kept as a shrunken free block that starts
                // right after the allocated bytes. For example, a 2000-byte free block at offset
                // 100 serving 500 bytes leaves a free block of 1500 bytes at offset 600.
                if (diff >= smallestUsefulBlockSize)
                {
                    freeSizeBytes += diff - freeBlock.Value.Length;
                    freeBlock.Value = new StoredBlock(freeBlock.Value.Offset + desiredLength, diff);
                }
                else
                {
                    freeBlocks.Remove(freeBlock);
                    freeSizeBytes -= desiredLength;
                }

                usedSizeBytes += desiredLength;
                return true;
            }

            block = new StoredBlock(currentFileLength, desiredLength);
            storedBlocks[blockKey] = block;
            usedSizeBytes += desiredLength;
            return false;
        }

        public override IEnumerable<TKey> GetAllKeys()
        {
            return storedBlocks.Keys;
        }

        public override bool ContainsKey(TKey key)
        {
            return storedBlocks.ContainsKey(key);
        }

        /// <summary>
        /// Writes nothing and returns false when the index is clean or has no key writer. A true
        /// result clears the dirty flag.
        /// </summary>
        public override bool Save(Stream stream)
        {
            if (!isDirty) return false;
            if (this.WriteKeyBytes == null) return false;

            var buf = BitConverter.GetBytes(storedBlocks.Count);
            stream.WriteBuffer(buf);

            foreach (var kvp in storedBlocks)
            {
                this.WriteKeyBytes(stream, kvp.Key);
                kvp.Value.Write(stream);
            }

            buf = BitConverter.GetBytes(freeBlocks.Count);
            stream.WriteBuffer(buf);

            foreach (var sb in freeBlocks)
            {
                sb.Write(stream);
            }

            isDirty = false;
            return true;
        }

        /// <summary>
        /// Entries are added to any already held, not swapped in, while both byte totals are
        /// recomputed from what is read. The 12-byte buffer is sized for StoredBlock.Read and
        /// reused for the count fields.
        /// </summary>
        public override void Load(Stream stream)
        {
            usedSizeBytes = 0;
            freeSizeBytes = 0;
            var buf = new byte[12];
            if (stream.Read(buf, 0, INT_BYTES) < INT_BYTES)
                throw new EndOfStreamException("Could not read index block count");

            var count = BitConverter.ToInt32(buf, 0);

            for (var i = 0; i < count; i++)
            {
                var key = this.ReadKeyBytes(stream);
                var sb = StoredBlock.Read(stream, buf);
                storedBlocks[key] = sb;
                usedSizeBytes += sb.Length;
            }

            if (stream.Read(buf, 0, INT_BYTES) < INT_BYTES)
                throw new EndOfStreamException("Could not read index free block count");
            count = BitConverter.ToInt32(buf, 0);

            for (var i = 0; i < count; i++)
            {
                var sb = StoredBlock.Read(stream, buf);
                freeBlocks.AddLast(sb);
                freeSizeBytes += sb.Length;
            }

            isDirty = false;
        }

        public override bool IsDirty { get { return isDirty; } protected set { isDirty = value; } }

        public override StoreSizeInfo GetSize()
        {
            return new StoreSizeInfo(storedBlocks.Count, usedSizeBytes, freeSizeBytes);
        }

        public override void Dispose()
        {
            storedBlocks.Clear();
            freeBlocks.Clear();
            usedSizeBytes = 0;
            freeSizeBytes = 0;
        }
    }

    /// <summary>
    /// A composite key of map name, lane id and block index, with value equality over all three
    /// fields.
    /// </summary>
    public struct BlockId : IEquatable<BlockId>
    {
        public readonly string MapName;
        public readonly Db.NumId LaneId;
        public readonly int BlockIndex;

        public BlockId(string mapName, Db.NumId laneId, int blockIndex)
        {
            this.MapName = mapName;
            this.LaneId = laneId;
            this.BlockIndex = blockIndex;
        }

        public bool Equals(BlockId other)
        {
            return string.Equals(MapName, other.MapName) && LaneId.Equals(other.LaneId) &&
                   BlockIndex == other.BlockIndex;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is BlockId && Equals((BlockId)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (MapName != null ? MapName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ LaneId.GetHashCode();
                hashCode = (hashCode * 397) ^ BlockIndex;
                return hashCode;
            }
        }

        /// <summary>
        /// Field order here must match ReadBlockId.
        /// </summary>
        public static void WriteBlockId(Stream stream, BlockId blockId)
        {
            SerializationUtils.WriteString(stream, blockId.MapName);
            SerializationUtils.WriteNumId(stream, blockId.LaneId);
            SerializationUtils.WriteInt32(stream, blockId.BlockIndex);
        }

        public static BlockId ReadBlockId(Stream stream)
        {
            // C# evaluates arguments left to right, so the fields are read back in the order
            // WriteBlockId wrote them.
            return new BlockId(SerializationUtils.ReadString(stream), SerializationUtils.ReadNumId(stream),
                SerializationUtils.ReadInt32(stream));
        }

        public override string ToString()
        {
            return $"[{LaneId}: {MapName}.{BlockIndex}]";
        }
    }

    /// <summary>
    /// Keeps the caller's arrays by reference in a dictionary. Flush has nothing to do and Dispose
    /// only empties the dictionary.
    /// </summary>
    public class MemoryBlockStore<TKey> : IBlockStore<TKey>
    {
        private readonly IDictionary<TKey, byte[]> blocks;

        public MemoryBlockStore()
        {
            this.blocks = new Dictionary<TKey, byte[]>();
        }

        public void SaveBlock(TKey key, byte[] block)
        {
            blocks[key] = block;
        }

        public bool DeleteBlock(TKey key)
        {
            return blocks.Remove(key);
        }

        public byte[] LoadBlock(TKey key)
        {
            // The whole-block read uses offset 0 and count -1. The slicing itself is done by
            // BlockStoreUtil.ReadFromBuffer.
            return LoadBlock(key, 0, -1);
        }

        public byte[] LoadBlock(TKey key, int offset, int count)
        {
            if (offset < 0) throw new ArgumentException("Offset may not be negative", nameof(offset));
            if (blocks.TryGetValue(key, out var bytes))
                return BlockStoreUtil.ReadFromBuffer(bytes, offset, count);
            return null;
        }

        public void Flush()
        {
        }

        public IEnumerable<TKey> GetAllKeys()
        {
            return blocks.Keys;
        }

        public bool ContainsKey(TKey key)
        {
            return blocks.ContainsKey(key);
        }

        public void Dispose()
        {
            blocks.Clear();
        }
    }

    /// <summary>
    /// An offset and length pair describing a region of the stream, serialized as an 8-byte offset
    /// followed by a 4-byte length, which is what LENGTH_BYTES adds up to.
    /// </summary>
    public struct StoredBlock : IEquatable<StoredBlock>
    {
        // ReSharper disable once InconsistentNaming
        public static readonly int LENGTH_BYTES = sizeof(long) + sizeof(int);
        // ReSharper disable once InconsistentNaming
        public static readonly StoredBlock EMPTY = default(StoredBlock);
        
        public readonly long Offset;
        public readonly int Length;

        public StoredBlock(long offset, int length)
        {
            this.Offset = offset;
            this.Length = length;
        }

        /// <summary>
        /// The default value marks a key the index does not hold, as FindStoredBlock returns EMPTY
        /// for missing keys.
        /// </summary>
        public bool IsEmpty => this.Offset == 0 && this.Length == 0;

        public bool Equals(StoredBlock other)
        {
            return Offset == other.Offset && Length == other.Length;
        }

        public void Write(Stream stream)
        {
            stream.WriteBuffer(BitConverter.GetBytes(Offset));
            stream.WriteBuffer(BitConverter.GetBytes(Length));
        }

        /// <summary>
        /// The buffer must hold at least 12 bytes. A read that returns fewer throws
        /// EndOfStreamException, and a negative offset or length is reported as an IOException.
        /// </summary>
        public static StoredBlock Read(Stream stream, byte[] buf)
        {
            if (stream.Read(buf, 0, 12) < 12)
                throw new EndOfStreamException();

            var offset = BitConverter.ToInt64(buf, 0);
            if (offset < 0) throw new IOException("Expected a positive offset but got " + offset);

            var length = BitConverter.ToInt32(buf, 8);
            if (length < 0) throw new IOException("Expected a positive length but got " + length);

            return new StoredBlock(offset, length);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is StoredBlock && Equals((StoredBlock)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Length ^ (int)Offset ^ (int)Offset);
            }
        }

        public override string ToString()
        {
            return $"[{Offset}+{Length}]";
        }
    }

    /// <summary>
    /// An in-memory cache sits in front of the stream. recentlyUsedKeys records keys in the order
    /// they were added, and a cache hit does not move a key. When the summed cached bytes exceed
    /// maxCacheSizeBytes, the oldest entries are evicted, and dirty ones are written first.
    /// </summary>
    public class StreamBlockStore<TKey> : IBlockStore<TKey>
    {
        public const long DEFAULT_CACHE_SIZE_BYTES = 128 * 1024 * 1024;
        public const long DEFAULT_SMALLEST_USEFUL_BLOCK_SIZE_BYTES = 1024;

        // ReSharper disable once InconsistentNaming
        public static readonly byte[] HEADER = { 0xbe, 0xef, 0xca, 0xfe };

        // ReSharper disable once InconsistentNaming
        public static readonly int HEADER_LENGTH = HEADER.Length + sizeof(long);

        protected internal struct CachedBlock
        {
            public readonly byte[] Data;
            public readonly bool IsDirty;

            public CachedBlock(byte[] data, bool isDirty)
            {
                this.Data = data;
                this.IsDirty = isDirty;
            }
        }

        private readonly Stream stream;
        private readonly IDictionary<TKey, CachedBlock> cache;
        private readonly LinkedList<TKey> recentlyUsedKeys;
        private readonly long maxCacheSizeBytes;
        private long cacheSize;
        private long fileLength;
        private readonly long originalStreamPosition;
        private readonly bool disposeStream;
        private readonly IBlockStoreIndex<TKey> index;

        public long FileLength => fileLength;

        /// <summary>
        /// The stream must be seekable. Its current position becomes both the header location and
        /// the initial file length. With loadExisting, the header and index are read from there.
        /// Otherwise a fresh header is written and the index is marked dirty, so the first flush
        /// writes an index even if no block was ever saved.
        /// </summary>
        public StreamBlockStore(
            Stream outputStream, IBlockStoreIndex<TKey> index, long maxCacheSizeBytes = DEFAULT_CACHE_SIZE_BYTES,
            bool disposeStream = true, bool loadExisting = false)
        {
            if (outputStream == null) throw new ArgumentNullException(nameof(outputStream));
            if (!outputStream.CanSeek)
                throw new ArgumentException("The stream must support seeking.", nameof(outputStream));

            this.index = index;
            this.stream = outputStream;
            this.maxCacheSizeBytes = maxCacheSizeBytes;
            this.disposeStream = disposeStream;
            this.cache = new Dictionary<TKey, CachedBlock>();
            this.recentlyUsedKeys = new LinkedList<TKey>();
            originalStreamPosition = this.fileLength = outputStream.Position;
            cacheSize = 0;

            if (loadExisting)
            {
                this.LoadIndex();
            }
            else
            {
                this.WriteHeader();
                this.index.MarkDirty();
                this.stream.Flush();
            }
        }

        /// <summary>
        /// Builds a DictionaryBlockStoreIndex whose smallest useful free remainder defaults to 1024
        /// bytes, not the index's own default of 256.
        /// </summary>
        public StreamBlockStore(
            Stream outputStream, long maxCacheSizeBytes = DEFAULT_CACHE_SIZE_BYTES, bool disposeStream = true,
            bool loadExisting = false, Action<Stream, TKey> writeKeyBytes = null, Func<Stream, TKey> readKeyBytes = null,
            long smallestUsefulBlockSize = DEFAULT_SMALLEST_USEFUL_BLOCK_SIZE_BYTES)
            : this(outputStream, new DictionaryBlockStoreIndex<TKey>(writeKeyBytes, readKeyBytes,
                smallestUsefulBlockSize), maxCacheSizeBytes, disposeStream, loadExisting)
        {
        }

        /// <summary>
        /// On a miss, the whole block is read from the stream and cached as clean, so evicting it
        /// later does not write it back.
        /// </summary>
        public byte[] LoadBlock(TKey key)
        {
            if (cache.ContainsKey(key)) return LoadBlock(key, 0, -1);
            var b = LoadBlock(key, 0, -1);
            if (b != null)
                AddToCache(key, new CachedBlock(b, false));
            return b;
        }

        /// <summary>
        /// Partial reads come from the cache when the block is there. Otherwise the whole block is
        /// read from the stream and sliced, but the result is not cached.
        /// </summary>
        public byte[] LoadBlock(TKey key, int offset, int count)
        {
            if (offset < 0) throw new ArgumentException("Offset may not be negative", nameof(offset));

            if (cache.TryGetValue(key, out var block))
                return BlockStoreUtil.ReadFromBuffer(block.Data, offset, count);


            var sb = index.FindStoredBlock(key);
            if (sb.IsEmpty) return null;

            stream.Seek(sb.Offset, SeekOrigin.Begin);
            block = new CachedBlock(new byte[sb.Length], false);
            stream.ReadBuffer(block.Data);

            return BlockStoreUtil.ReadFromBuffer(block.Data, offset, count);
        }

        /// <summary>
        /// Removes any cached copy, then frees the on-disk region. Returns true only if the index
        /// held a region for the key, so a block that was saved but never flushed yields false even
        /// though its cached data is dropped.
        /// </summary>
        public bool DeleteBlock(TKey key)
        {
            if (cache.TryGetValue(key, out var bytes))
            {
                cache.Remove(key);
                recentlyUsedKeys.Remove(key);
                cacheSize -= bytes.Data.Length;
            }

            var block = index.FindStoredBlock(key);

            return !block.IsEmpty && index.MarkAsFree(key, block);
        }

        /// <summary>
        /// The caller's array is cached by reference and marked dirty. It reaches the stream only
        /// on eviction, Flush or Dispose.
        /// </summary>
        public void SaveBlock(TKey key, byte[] block)
        {
            if (cache.TryGetValue(key, out var oldBytes))
            {
                recentlyUsedKeys.Remove(key);
                cacheSize -= oldBytes.Data.Length;
                this.cache.Remove(key);
            }

            AddToCache(key, new CachedBlock(block, true));
        }

        /// <summary>
        /// Update a part of a block. If the block is in the cache the cached data is changed,
        /// otherwise the bytes are written directly to the stream.
        /// </summary>
        /// <param name="key">the key to the block to update</param>
        /// <param name="bytes">buffer from where to read data</param>
        /// <param name="sourceOffset">offset in buffer where to start reading data</param>
        /// <param name="destinationOffset">offset in block where to start writing data</param>
        /// <param name="length">number of bytes to copy</param>
        public bool UpdateBlock(TKey key, byte[] bytes, int sourceOffset, int destinationOffset, int length)
        {
            // For example, destinationOffset 10 with length 20 needs a block of at least 30 bytes.
            // A cached block is patched in memory and becomes dirty. An uncached one is patched in
            // place on the stream. An unknown key returns false.
            if (destinationOffset < 0)
                throw new ArgumentException("Offset may not be negative", nameof(destinationOffset));

            byte[] data = null;
            if (cache.TryGetValue(key, out var cb))
            {
                data = cb.Data;
                if (destinationOffset + length > data.Length)
                    throw new ArgumentException("Not enough room in the block", nameof(destinationOffset));

                Array.Copy(bytes, sourceOffset, data, destinationOffset, length);
                if (!cb.IsDirty)
                {
                    this.cache[key] = new CachedBlock(data, true);
                    this.index.MarkDirty();
                }
            }
            else
            {
                var sb = index.FindStoredBlock(key);
                if (sb.IsEmpty) return false;
                if (destinationOffset + length > sb.Length)
                    throw new ArgumentException("Not enough room in the block", nameof(destinationOffset));

                this.stream.Seek(sb.Offset + destinationOffset, SeekOrigin.Begin);
                this.stream.Write(bytes, sourceOffset, length);
            }

            return true;
        }

        /// <summary>
        /// The size is counted before eviction, but the new key is added to the list only
        /// afterwards, so it is never evicted by its own insertion. A block larger than the whole
        /// limit pushes out every other entry and then stays cached.
        /// </summary>
        private void AddToCache(TKey key, CachedBlock block)
        {
            this.cacheSize += block.Data.Length;
            if (this.cacheSize > maxCacheSizeBytes)
            {
                this.EvictOldBlocks();
            }

            this.cache[key] = block;
            this.recentlyUsedKeys.AddLast(key);
            if (block.IsDirty)
                this.index.MarkDirty();
        }

        private void EvictOldBlocks()
        {
            while (this.recentlyUsedKeys.Count > 0 && this.cacheSize > this.maxCacheSizeBytes)
            {
                var node = this.recentlyUsedKeys.First;
                this.recentlyUsedKeys.RemoveFirst();
                var key = node.Value;
                // Keys with no cache entry are dropped from the list without touching the size.
                if (!this.cache.TryGetValue(key, out var block)) continue;

                if (block.IsDirty)
                    this.SaveToDisk(key, block.Data);

                this.cache.Remove(key);
                this.cacheSize -= block.Data.Length;
            }
        }

        /// <summary>
        /// A block whose new length matches its stored length is overwritten in place. Otherwise
        /// the old region is freed and a new one allocated. For example, a block at [100+50]
        /// rewritten with 80 bytes frees those 50 bytes. If no free region fits, the 80 bytes are
        /// appended at fileLength, which then grows by 80.
        /// </summary>
        private void SaveToDisk(TKey blockKey, byte[] data)
        {
            var block = index.FindStoredBlock(blockKey);

            var freePrevious = true;
            if (!block.IsEmpty)
            {
                if (data.Length == block.Length) freePrevious = false;
                else index.MarkAsFree(blockKey, block);
            }

            // After a load, fileLength is the saved index offset, so appended blocks go over the
            // old index region. The index is written again after the data on the next save.
            if (freePrevious && !index.AllocateFreeBlock(blockKey, data.Length, fileLength, out block))
                fileLength += data.Length;

            WriteBytesAt(block.Offset, data);
        }

        private void WriteBytesAt(long offset, byte[] data)
        {
            if (this.stream.Position != offset)
            {
                this.stream.Seek(offset, SeekOrigin.Begin);
            }

            this.stream.Write(data, 0, data.Length);
        }

        public void Flush()
        {
            if (DoFlush()) this.stream.Flush();
        }

        public long EndOfStreamOffset { get; private set; }

        public Stream Stream => stream;

        /// <summary>
        /// Writes every dirty cached block, then empties the whole cache, clean entries included.
        /// The index is saved only if it is dirty. The result tells Flush and Dispose whether to
        /// flush the stream.
        /// </summary>
        protected virtual bool DoFlush()
        {
            foreach (var kvp in cache)
            {
                if (kvp.Value.IsDirty)
                    this.SaveToDisk(kvp.Key, kvp.Value.Data);
            }

            this.cache.Clear();
            this.recentlyUsedKeys.Clear();
            cacheSize = 0;

            return this.index.IsDirty && SaveIndex();
        }

        public IEnumerable<TKey> GetAllKeys()
        {
            // Union removes duplicates, so a key that is both cached and stored is listed once.
            return this.cache.Keys.Union(this.index.GetAllKeys());
        }

        public bool ContainsKey(TKey key)
        {
            if (this.cache.ContainsKey(key)) return true;
            return this.index.ContainsKey(key);
        }

        public StoreSizeInfo GetSize()
        {
            return this.index.GetSize();
        }

        public void Dispose()
        {
            // Pending blocks and the index are written before the index is disposed. The stream is
            // closed only when this store owns it.
            if (DoFlush()) stream.Flush();

            this.index.Dispose();
            if (this.disposeStream)
            {
                this.stream.Close();
                this.stream.Dispose();
            }
        }

        /// <summary>
        /// Writes the marker bytes and the current fileLength. At construction this moves
        /// fileLength past the header, which is where data begins.
        /// </summary>
        private void WriteHeader()
        {
            this.stream.WriteBuffer(HEADER);
            var fileLenBuf = BitConverter.GetBytes(fileLength);
            this.stream.Write(fileLenBuf, 0, fileLenBuf.Length);
            fileLength = Math.Max(fileLength, this.stream.Position);
        }

        /// <summary>
        /// The header is rewritten first so its long records fileLength, the offset where the index
        /// is written just after. EndOfStreamOffset is updated only when the index was actually
        /// written.
        /// </summary>
        private bool SaveIndex()
        {
            this.stream.Seek(originalStreamPosition, SeekOrigin.Begin);
            this.WriteHeader();

            this.stream.Seek(fileLength, SeekOrigin.Begin);
            var result = this.index.Save(stream);
            if (result) this.EndOfStreamOffset = this.stream.Position;
            return result;
        }

        private void ReadHeader()
        {
            var hdr = new byte[HEADER.Length];
            stream.ReadBuffer(hdr);
            if (!HEADER.SequenceEqual(hdr))
                throw new IOException("Stream header mismatch");

            hdr = new byte[sizeof(long)];
            stream.ReadBuffer(hdr);
            this.fileLength = BitConverter.ToInt64(hdr, 0);
            if (this.fileLength < 0)
                throw new IOException("Unexpected header length value: " + fileLength);
        }

        /// <summary>
        /// Follows the header's stored length to the index. That length also becomes fileLength,
        /// the point where new blocks are appended.
        /// </summary>
        private void LoadIndex()
        {
            this.stream.Seek(originalStreamPosition, SeekOrigin.Begin);
            this.ReadHeader();
            this.stream.Seek(fileLength, SeekOrigin.Begin);
            this.index.Load(this.stream);
            this.EndOfStreamOffset = this.stream.Position;
        }
    }
}
