/*
 * Keeps a block index on a stream as a doubly linked chain of chunks, each a 36-byte header
 * followed by a ContigBlockIndex body, with only one chunk body held in memory at a time. New
 * entries go into the tail chunk; once its entry count passes maxMemoryIndexCount,
 * SaveCurrentIndexChunkIfNeeded writes it back and starts an empty chunk right after it. Lookups,
 * frees and allocations try the in-memory chunk first. When more than one chunk exists, they write
 * that chunk back and walk the others through ScanIndexChunks, which loads each body into the
 * shared in-memory chunk. Save copies the chain to another stream, regrouping stored blocks by
 * contig, and Load reads such a copy back into the index stream.
 */
using System;
using System.IO;
using Qualara.IO;
using Qualara.IO.Block;
using Qualara.Common.ByteString;
using Qualara.Collections.Generic;

namespace NorveRel.Common
{
    public class FileTileBlockStoreIndex : BlockStoreIndexImpl<IndexedBlockKey>
    {
        /// <summary>
        /// Default limit on entries in one chunk: 1 &lt;&lt; 27 is 134,217,728.
        /// </summary>
        public const int DEFAULT_MAX_ENTRY_COUNT = 1 << 27;   // 128 M

        /// <summary>
        /// Position and links of one chunk in the chain, plus how many stored and free block
        /// entries its body holds; equality and hashing look only at CurrentChunkOffset, so two
        /// headers for the same chunk with different counts or links are equal.
        /// </summary>
        private struct ChunkHeader : IEquatable<ChunkHeader>
        {
            /// <summary>
            /// Bytes written by SaveIndexChunkHeader: four longs (8 bytes each) plus one int (4
            /// bytes), so 4*8 + 4 = 36.
            /// </summary>
            public const long SIZE_BYTES = 36;

            public readonly long CurrentChunkOffset;
            public readonly long PrevChunkOffset;
            public readonly long NextChunkOffset;
            public readonly long StoredBlockCount;
            public readonly int FreeBlockCount;

            public ChunkHeader(long currentChunkOffset, long prevChunkOffset, 
                long nextChunkOffset, long storedBlockCount, int freeBlockCount)
            {
                CurrentChunkOffset = currentChunkOffset;
                PrevChunkOffset = prevChunkOffset;
                NextChunkOffset = nextChunkOffset;
                StoredBlockCount = storedBlockCount;
                FreeBlockCount = freeBlockCount;
            }

            /// <summary>
            /// Copy with only the forward link replaced, used when a new tail chunk is appended
            /// after this one.
            /// </summary>
            public ChunkHeader PointToNext(long nextChunkOffset)
            {
                return new ChunkHeader(CurrentChunkOffset, PrevChunkOffset,
                    nextChunkOffset, StoredBlockCount, FreeBlockCount);
            }

            /// <summary>
            /// LoadIndexChunk relies on this offset-only comparison to skip reloading the chunk
            /// already in memory.
            /// </summary>
            public bool Equals(ChunkHeader other)
            {
                return CurrentChunkOffset == other.CurrentChunkOffset;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is ChunkHeader && Equals((ChunkHeader)obj);
            }

            public override int GetHashCode() => CurrentChunkOffset.GetHashCode();
        }

        /// <summary>
        /// Offset value for a missing previous or next chunk; a chain ends where NextChunkOffset
        /// holds it.
        /// </summary>
        private const long NO_CHUNK = -1;

        /// <summary>
        /// Scratch buffer reused by every LoadIndexChunkHeader call.
        /// </summary>
        private readonly byte[] headerBuf = new byte[ChunkHeader.SIZE_BYTES];
        private readonly Stream indexStream;
        private readonly bool streamOwner;
        private readonly bool deleteFile;
        private readonly string indexFileName;
        /// <summary>
        /// Entry count a chunk may exceed before a new tail is started; Save also writes chunks of
        /// exactly this many entries.
        /// </summary>
        private readonly long maxMemoryIndexCount;
        /// <summary>
        /// Stream position at construction; Load rewrites the chain starting here.
        /// </summary>
        private readonly long indexFileOrigin;

        /// <summary>
        /// The only chunk body in memory; chunk walks load each other chunk's body into this same
        /// object in turn, so after a walk it holds whichever chunk was reached last.
        /// </summary>
        private ContigBlockIndex currentIndexChunk;
        /// <summary>
        /// Header of the tail chunk, where new entries are added.
        /// </summary>
        private ChunkHeader latestChunkHeader;
        /// <summary>
        /// Header describing the chunk now held in currentIndexChunk.
        /// </summary>
        private ChunkHeader currentChunkHeader;
        /// <summary>
        /// Head of the chain, from which Save walks every chunk.
        /// </summary>
        private ChunkHeader firstChunkHeader;
        /// <summary>
        /// True while the chain has a single chunk, so the in-memory chunk is the whole index and
        /// no walk is needed.
        /// </summary>
        private bool entireIndexLoaded;

        public FileTileBlockStoreIndex(Stream indexStream, bool streamOwner = true,
            int maxMemoryIndexCount = DEFAULT_MAX_ENTRY_COUNT)
            : base(IndexedBlockKey.WriteKey, IndexedBlockKey.ReadKey)
        {
            this.indexStream = indexStream;
            this.maxMemoryIndexCount = maxMemoryIndexCount;
            this.streamOwner = streamOwner;
            this.indexFileOrigin = indexStream.Position;
            indexStream.WriteInt32(0);  // reserved 4 bytes
            // The first chunk starts after the four reserved bytes and is at once head, tail and
            // current, with no links.
            firstChunkHeader = latestChunkHeader = currentChunkHeader =
                new ChunkHeader(indexStream.Position, NO_CHUNK, NO_CHUNK, 0, 0);
            currentIndexChunk = new ContigBlockIndex();
            entireIndexLoaded = true;
            // Writes the empty chunk at once, so the stream holds a header with zero counts for
            // the head chunk from the start.
            SaveCurrentIndexChunk();
        }

        public FileTileBlockStoreIndex(string indexFileName, bool deleteFile = true,
            int maxMemoryIndexCount = DEFAULT_MAX_ENTRY_COUNT)
            : this(File.Open(indexFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None), true, maxMemoryIndexCount)
        {
            this.indexFileName = indexFileName;
            this.deleteFile = deleteFile;
        }

        /// <summary>
        /// Looks in the in-memory chunk, then in the others; on a hit in another chunk, that chunk
        /// stays loaded as current.
        /// </summary>
        public override StoredBlock FindStoredBlock(IndexedBlockKey key)
        {
            StoredBlock blockInfo = currentIndexChunk.FindStoredBlock(key);
            if (!blockInfo.IsEmpty)
            {
                return blockInfo;
            }

            if (!entireIndexLoaded)
            {
                // Writes back the in-memory chunk before the walk overwrites its body with other
                // chunks.
                SaveCurrentIndexChunk();
                // With findFreeBlocks false, the filter in EnumerateChunks never skips a chunk, so
                // every other chunk is loaded.
                foreach (var indexChunk in ScanIndexChunks(true, false))
                {
                    blockInfo = indexChunk.FindStoredBlock(key);
                    if (!blockInfo.IsEmpty)
                    {
                        return blockInfo;
                    }
                }
            }

            return StoredBlock.EMPTY;
        }

        /// <summary>
        /// Frees the entry in whichever chunk holds it, returning false when none does.
        /// </summary>
        public override bool MarkAsFree(IndexedBlockKey key, StoredBlock block)
        {
            if (currentIndexChunk.MarkAsFree(key, block))
            {
                IsDirty = true;
                return true;
            }

            if (!entireIndexLoaded)
            {
                SaveCurrentIndexChunk();
                foreach (var indexChunk in ScanIndexChunks(true, true))
                {
                    // A hit here changes the loaded chunk in memory only; it reaches the stream at
                    // the next SaveCurrentIndexChunk, such as before another walk, in Save or in
                    // Dispose.
                    if (indexChunk.MarkAsFree(key, block))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Tries existing free space in the current chunk, then in the others, and writes back the
        /// first chunk that can serve the request. If none can, the tail chunk is loaded and asked
        /// again with the last argument false, and a failure there may roll the tail over to a new
        /// chunk.
        /// </summary>
        public override bool AllocateFreeBlock(IndexedBlockKey blockKey, int desiredLength,
            long currentFileLength, out StoredBlock block)
        {
            if (!entireIndexLoaded)
            {
                if (currentIndexChunk.AllocateFreeBlock(blockKey, desiredLength, currentFileLength, out block, true))
                {
                    IsDirty = true;
                    return true;
                }
                SaveCurrentIndexChunk();
                foreach (var indexChunk in ScanIndexChunks(false, true))
                {
                    if (indexChunk.AllocateFreeBlock(blockKey, desiredLength, currentFileLength, out block, true))
                    {
                        SaveCurrentIndexChunk();
                        return true;
                    }
                }

                // Returns to the tail chunk, since the walk left some other chunk loaded.
                LoadIndexChunk(latestChunkHeader);
            }

            // With a single chunk the in-memory chunk is the tail, so this call goes straight to
            // it.
            if (!currentIndexChunk.AllocateFreeBlock(blockKey, desiredLength,
                currentFileLength, out block, false))
            {
                SaveCurrentIndexChunkIfNeeded();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts a new tail chunk once the in-memory chunk holds more than maxMemoryIndexCount
        /// entries; at or below the limit nothing is written.
        /// </summary>
        private void SaveCurrentIndexChunkIfNeeded()
        {
            if (currentIndexChunk.Count <= maxMemoryIndexCount)
            {
                return;
            }

            // Only the tail is split: its header gets a forward link to the new chunk and is
            // written back, then an empty chunk linked back to it becomes tail and current. Any
            // other chunk over the limit is just written back at its own offset.
            if (currentChunkHeader.Equals(latestChunkHeader))
            {
                // The next chunk starts right after this one. For example, a chunk at offset 4
                // with a 1000-byte body puts the next chunk at 4 + 36 + 1000 = 1040.
                long nextChunkOffset = currentChunkHeader.CurrentChunkOffset + ChunkHeader.SIZE_BYTES +
                                       currentIndexChunk.CalculateBodySizeBytes();
                currentChunkHeader = currentChunkHeader.PointToNext(nextChunkOffset);
                SaveCurrentIndexChunk();
                currentChunkHeader = latestChunkHeader =
                    new ChunkHeader(nextChunkOffset, 
                        currentChunkHeader.CurrentChunkOffset, NO_CHUNK, 0, 0);
                currentIndexChunk = new ContigBlockIndex();
                // From here on the index spans several chunks, so lookups must walk the chain.
                entireIndexLoaded = false;
            }
            else
            {
                SaveCurrentIndexChunk();
            }
        }

        /// <summary>
        /// Yields the in-memory chunk's keys, then every other chunk's, and then reloads the chunk
        /// that was current when enumeration began. Because this is an iterator, that chunk is
        /// captured at the first MoveNext, not at the call.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<IndexedBlockKey> GetAllKeys()
        {
            var oldChunkHeader = currentChunkHeader;
            foreach (IndexedBlockKey blockKey in currentIndexChunk.GetAllKeys())
            {
                yield return blockKey;
            }

            if (!entireIndexLoaded)
            {
                SaveCurrentIndexChunk();
                foreach (var indexChunk in ScanIndexChunks(true, false))
                {
                    foreach (IndexedBlockKey blockKey in indexChunk.GetAllKeys())
                    {
                        yield return blockKey;
                    }
                }

                LoadIndexChunk(oldChunkHeader);
            }
        }

        /// <summary>
        /// Unlike FindStoredBlock, the walk goes on over every chunk even after a match, and the
        /// chunk that was current on entry is then reloaded, so the in-memory chunk is the same
        /// after the call as before.
        /// </summary>
        public override bool ContainsKey(IndexedBlockKey key)
        {
            var oldChunkHeader = currentChunkHeader;
            if (currentIndexChunk.ContainsKey(key))
            {
                return true;
            }

            bool result = false;
            if (!entireIndexLoaded)
            {
                SaveCurrentIndexChunk();
                foreach (var indexChunk in ScanIndexChunks(true, false))
                {
                    if (indexChunk.ContainsKey(key))
                    {
                        result = true;
                    }
                }
                LoadIndexChunk(oldChunkHeader);
            }

            return result;
        }

        /// <summary>
        /// Writes the whole index to stream in the chain layout Load reads; returns false and
        /// writes nothing when IsDirty is false.
        /// </summary>
        public override bool Save(Stream stream)
        {
            if (!IsDirty)
            {
                return false;
            }

            // A single chunk is copied as it stands: its header, whose forward link is NO_CHUNK,
            // and then its body.
            if (entireIndexLoaded)
            {
                SaveCurrentIndexChunk();
                SaveIndexChunkHeader(stream, currentChunkHeader);
                currentIndexChunk.MarkDirty();
                currentIndexChunk.SaveBody(stream);
                return true;
            }

            SaveCurrentIndexChunk();
            // First pass gathers every contig name in the chain; the set keeps one copy of a name
            // seen in several chunks.
            var allContigNames = new System.Collections.Generic.HashSet<ByteString>();
            // A placeholder header with no previous chunk and the head as next makes
            // ScanIndexChunks walk forward over every chunk from the head. It is reset before each
            // walk because each walk moves currentChunkHeader to the last chunk it reached.
            currentChunkHeader = new ChunkHeader(NO_CHUNK, NO_CHUNK, firstChunkHeader.CurrentChunkOffset, 0, 0);
            foreach (var indexChunk in ScanIndexChunks(true, false))
            {
                allContigNames.AddRange(indexChunk.GetAllContigNames());
            }

            int numCopied = 0;
            var chunkInProgress = new ContigBlockIndex();
            // Output chunks are laid out back to back from the output's current length, so each
            // chunk's offset follows from the previous chunk's body size.
            var headerInProgress = new ChunkHeader(stream.Length, NO_CHUNK, NO_CHUNK, 0, 0);

            // Each contig gets its own full walk of the chain, so its blocks from all chunks are
            // merged by block index and lane before the next contig starts.
            foreach (var contigName in allContigNames)
            {
                currentChunkHeader = new ChunkHeader(NO_CHUNK, NO_CHUNK, firstChunkHeader.CurrentChunkOffset, 0, 0);
                System.Collections.Generic.IDictionary<int, System.Collections.Generic.IDictionary<ushort, StoredBlock>> blocksByLane;
                if (!chunkInProgress.StoredBlocks.TryGetValue(contigName, out BlocksByIndex blocksByIndex))
                {
                    blocksByLane = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.IDictionary<ushort, StoredBlock>>();
                    blocksByIndex = new BlocksByIndex(blocksByLane);
                    chunkInProgress.StoredBlocks[contigName] = blocksByIndex;
                }
                else
                {
                    blocksByLane = blocksByIndex.Blocks;
                }


                foreach (var indexChunk in ScanIndexChunks(true, false))
                {
                    foreach (var blocksByLaneAndIndex in indexChunk.GetBlocksForContig(contigName))
                    {
                        int blockIndex = blocksByLaneAndIndex.Key;
                        System.Collections.Generic.IDictionary<ushort, StoredBlock> blocksByLaneIndex;
                        var storedBlocksByLaneIndex = blocksByLaneAndIndex.Value;
                        if (!blocksByLane.TryGetValue(blockIndex, out blocksByLaneIndex))
                        {
                            blocksByLaneIndex = new System.Collections.Generic.Dictionary<ushort, StoredBlock>();
                            blocksByLane[blockIndex] = blocksByLaneIndex;
                        }

                        foreach (var blockByLane in storedBlocksByLaneIndex)
                        {
                            // A later entry for the same block index and lane replaces an earlier
                            // one, and it still counts towards numCopied.
                            blocksByLaneIndex[blockByLane.Key] = blockByLane.Value;
                            // When the chunk in progress reaches exactly maxMemoryIndexCount
                            // entries, it is written out with a forward link, and a fresh chunk
                            // carries on with the same contig and block index. For example, with a
                            // limit of 3 and one contig holding 5 entries, the first chunk gets 3
                            // and the next starts with the other 2.
                            if (++numCopied >= maxMemoryIndexCount)
                            {
                                headerInProgress = CopyChunkInProgress(stream, headerInProgress,
                                    chunkInProgress, numCopied, 0);
                                blocksByLane =
                                    new System.Collections.Generic.Dictionary<int, System.Collections.Generic.IDictionary<ushort, StoredBlock>>();
                                chunkInProgress = new ContigBlockIndex();
                                chunkInProgress.StoredBlocks[contigName] = new BlocksByIndex(blocksByLane);
                                numCopied = 0;
                                blocksByLaneIndex = new System.Collections.Generic.Dictionary<ushort, StoredBlock>();
                                blocksByLane[blockIndex] = blocksByLaneIndex;
                            }
                        }
                    }
                }
            }

            // Free blocks are appended after all stored blocks, into the same chunk in progress,
            // in a last walk from the head.
            currentChunkHeader = new ChunkHeader(NO_CHUNK, NO_CHUNK, firstChunkHeader.CurrentChunkOffset, 0, 0);
            // Number of stored-block entries in the chunk in progress; numCopied minus this is its
            // free-block count. It drops to zero after a flush, since later chunks hold free
            // blocks only.
            int numCopiedInBlocks = numCopied;
            foreach (var indexChunk in ScanIndexChunks(false, true))
            {
                foreach (StoredBlock storedBlock in indexChunk.FreeBlocks)
                {
                    chunkInProgress.FreeBlocks.AddLast(storedBlock);
                    if (++numCopied >= maxMemoryIndexCount)
                    {
                        headerInProgress = CopyChunkInProgress(stream, headerInProgress, 
                            chunkInProgress, numCopiedInBlocks, numCopied - numCopiedInBlocks);
                        chunkInProgress = new ContigBlockIndex();
                        numCopied = 0;
                        numCopiedInBlocks = 0;
                    }
                }
            }

            // The last chunk is written if it holds entries, or if an earlier full chunk was
            // written, since that chunk's forward link points here and the chain needs this ending
            // chunk even when it is empty.
            if (numCopied > 0 || headerInProgress.PrevChunkOffset != NO_CHUNK)
            {
                CopyChunkInProgress(stream, headerInProgress, chunkInProgress, 
                    numCopiedInBlocks, numCopied - numCopiedInBlocks);
            }

            // Puts the tail chunk back in memory after the walks left another chunk loaded.
            LoadIndexChunk(latestChunkHeader);
            IsDirty = false;
            return true;
        }

        /// <summary>
        /// Writes one chunk to the output and returns the header for the chunk that follows it,
        /// placed at the computed next offset and linked back to this one. For example, a full
        /// chunk at output offset 100 with a 500-byte body links to 100 + 36 + 500 = 636.
        /// </summary>
        private ChunkHeader CopyChunkInProgress(Stream stream, ChunkHeader headerInProgress,
            ContigBlockIndex chunkInProgress, int storedBlockCount, int freeBlockCount)
        {
            // The next offset follows this chunk in the output stream. A chunk holding fewer
            // than maxMemoryIndexCount entries is the last one and ends the chain.
            long nextChunkOffset = storedBlockCount + freeBlockCount < maxMemoryIndexCount
                ? NO_CHUNK
                : headerInProgress.CurrentChunkOffset +
                  ChunkHeader.SIZE_BYTES + chunkInProgress.CalculateBodySizeBytes();
            SaveIndexChunkHeader(stream, new ChunkHeader(headerInProgress.CurrentChunkOffset,
                headerInProgress.PrevChunkOffset, nextChunkOffset,
                storedBlockCount, freeBlockCount));
            chunkInProgress.SaveBody(stream);

            return new ChunkHeader(nextChunkOffset, headerInProgress.CurrentChunkOffset,
                NO_CHUNK, 0, 0);
        }

        /// <summary>
        /// Reads a chain written by Save, chunk by chunk from the input's current position, and
        /// rewrites it into the index stream from indexFileOrigin. The input's offsets are not
        /// reused: each chunk's offset comes from where it is written, its back link from the
        /// previous chunk and its forward link from its body size, with NO_CHUNK kept where the
        /// input had it.
        /// </summary>
        public override void Load(Stream stream)
        {
            indexStream.Seek(indexFileOrigin, SeekOrigin.Begin);
            firstChunkHeader = default(ChunkHeader);

            bool first = true;
            ChunkHeader chunkHeader;
            ContigBlockIndex lastChunk = null;
            int chunkCount = 0;
            long prevIndexChunkOffset = NO_CHUNK;
            do
            {
                // Reading fewer than 36 bytes here throws EndOfStreamException.
                chunkHeader = LoadIndexChunkHeader(stream, stream.Position);

                lastChunk = new ContigBlockIndex();
                lastChunk.LoadBody(stream, chunkHeader.StoredBlockCount, 
                    chunkHeader.FreeBlockCount);
                long indexChunkOffset = indexStream.Position;
                chunkHeader = new ChunkHeader(indexChunkOffset, prevIndexChunkOffset,
                    chunkHeader.NextChunkOffset == NO_CHUNK ? NO_CHUNK
                        : indexChunkOffset + ChunkHeader.SIZE_BYTES + lastChunk.CalculateBodySizeBytes(),
                    chunkHeader.StoredBlockCount, chunkHeader.FreeBlockCount);
                prevIndexChunkOffset = indexChunkOffset;
                if (first)
                {
                    first = false;
                    firstChunkHeader = chunkHeader;
                }

                SaveIndexChunkHeader(indexStream, chunkHeader);
                lastChunk.MarkDirty();
                lastChunk.SaveBody(indexStream);
                chunkCount++;
            } while (chunkHeader.NextChunkOffset != NO_CHUNK);

            // The last chunk read becomes both the tail and the in-memory chunk; with more than
            // one chunk, later lookups walk the rest.
            currentChunkHeader = latestChunkHeader = chunkHeader;
            currentIndexChunk = lastChunk;
            entireIndexLoaded = chunkCount <= 1;
            IsDirty = false;
        }

        /// <summary>
        /// Writes the in-memory chunk back before the stream may be closed; the file is deleted
        /// only when this instance opened it by name and deleteFile was set.
        /// </summary>
        public override void Dispose()
        {
            SaveCurrentIndexChunk();
            if (streamOwner)
            {
                indexStream.Dispose();
            }

            if (deleteFile && !string.IsNullOrEmpty(indexFileName))
            {
                File.Delete(indexFileName);
            }
        }

        /// <summary>
        /// Reports default values for the size.
        /// </summary>
        public override StoreSizeInfo GetSize() => default(StoreSizeInfo);

        /// <summary>
        /// Walks from the current chunk back to the head, then from the chunk after it on to the
        /// tail, passing over the current chunk itself. Both starting offsets are read before the
        /// walk, because EnumerateChunks overwrites currentChunkHeader as it goes.
        /// </summary>
        private System.Collections.Generic.IEnumerable<ContigBlockIndex> ScanIndexChunks(
            bool findStoredBlocks, bool findFreeBlocks)
        {
            var chunkOffset = currentChunkHeader.PrevChunkOffset;
            var nextOffset = currentChunkHeader.NextChunkOffset;
            foreach (var lastIndexChunk in EnumerateChunks(findStoredBlocks, findFreeBlocks,
                chunkOffset, false))
            {
                yield return lastIndexChunk;
            }

            foreach (var firstIndexChunk in EnumerateChunks(findStoredBlocks, findFreeBlocks,
                nextOffset, true))
            {
                yield return firstIndexChunk;
            }
        }

        /// <summary>
        /// Follows links from chunkOffset, making each visited chunk current and loading its body
        /// into the shared in-memory chunk before yielding it.
        /// </summary>
        private System.Collections.Generic.IEnumerable<ContigBlockIndex> 
            EnumerateChunks(bool findStoredBlocks, bool findFreeBlocks,
            long chunkOffset, bool forward)
        {
            while (chunkOffset != NO_CHUNK)
            {
                currentChunkHeader = LoadIndexChunkHeader(indexStream, chunkOffset);
                // The link is taken before yielding, so changes the caller makes to the loaded
                // chunk do not alter the walk.
                chunkOffset = forward ? currentChunkHeader.NextChunkOffset : currentChunkHeader.PrevChunkOffset;
                // A chunk is skipped only when both flags are set and both its counts are zero;
                // with either flag false, every chunk is loaded.
                if (!findStoredBlocks || currentChunkHeader.StoredBlockCount != 0 || 
                    !findFreeBlocks || currentChunkHeader.FreeBlockCount != 0)
                {
                    currentIndexChunk.LoadBody(indexStream, currentChunkHeader.StoredBlockCount,
                        currentChunkHeader.FreeBlockCount);
                    yield return currentIndexChunk;
                }
            }
        }

        /// <summary>
        /// Reads the 36-byte header at chunkOffset into headerBuf; the offset stored in bytes 0 to
        /// 7 is ignored and chunkOffset is used instead. Values are decoded with BitConverter in
        /// the machine's byte order, as SaveIndexChunkHeader encoded them.
        /// </summary>
        private ChunkHeader LoadIndexChunkHeader(Stream stream, long chunkOffset)
        {
            stream.Seek(chunkOffset, SeekOrigin.Begin);
            if (stream.Read(headerBuf, 0, headerBuf.Length) < headerBuf.Length)
            {
                throw new EndOfStreamException("End of stream when trying to load index header");
            }

            return new ChunkHeader(chunkOffset, BitConverter.ToInt64(headerBuf, 8),
                BitConverter.ToInt64(headerBuf, 16), BitConverter.ToInt64(headerBuf, 24),
                BitConverter.ToInt32(headerBuf, 32));
        }

        /// <summary>
        /// Makes the chunk described by header current, reading its header and body afresh into a
        /// new ContigBlockIndex; does nothing if that chunk, compared by offset, is already
        /// current.
        /// </summary>
        private void LoadIndexChunk(ChunkHeader header)
        {
            if (currentChunkHeader.Equals(header))
            {
                return;
            }

            currentChunkHeader = LoadIndexChunkHeader(indexStream, header.CurrentChunkOffset);
            currentIndexChunk = new ContigBlockIndex();
            currentIndexChunk.LoadBody(indexStream, currentChunkHeader.StoredBlockCount,
                currentChunkHeader.FreeBlockCount);
        }

        /// <summary>
        /// Counts stored-block entries by summing the lane dictionaries under every contig and
        /// block index; this becomes the StoredBlockCount written to a chunk header.
        /// </summary>
        private static long CountStoredBlocks(ContigBlockIndex chunk)
        {
            long count = 0;
            foreach (var blocksByIndex in chunk.StoredBlocks.Values)
            {
                foreach (var blocksByLane in blocksByIndex.Blocks.Values)
                {
                    count += blocksByLane.Count;
                }
            }
            return count;
        }

        /// <summary>
        /// Writes the in-memory chunk back at its own offset with freshly counted stored and free
        /// entries, and marks the index dirty. Every walk calls this first, so even lookups that
        /// reach other chunks leave IsDirty set.
        /// </summary>
        private void SaveCurrentIndexChunk()
        {
            currentChunkHeader = new ChunkHeader(currentChunkHeader.CurrentChunkOffset,
                currentChunkHeader.PrevChunkOffset, currentChunkHeader.NextChunkOffset,
                CountStoredBlocks(currentIndexChunk), currentIndexChunk.FreeBlocks.Count);
            indexStream.Seek(currentChunkHeader.CurrentChunkOffset, SeekOrigin.Begin);
            SaveIndexChunkHeader(indexStream, currentChunkHeader);
            currentIndexChunk.SaveBody(indexStream);
            IsDirty = true;
        }

        /// <summary>
        /// Writes the five header values in field order, 36 bytes, at the stream's current
        /// position, so callers seek first.
        /// </summary>
        private void SaveIndexChunkHeader(Stream stream, ChunkHeader chunkHeader)
        {
            stream.WriteBuffer(BitConverter.GetBytes(chunkHeader.CurrentChunkOffset));
            stream.WriteBuffer(BitConverter.GetBytes(chunkHeader.PrevChunkOffset));
            stream.WriteBuffer(BitConverter.GetBytes(chunkHeader.NextChunkOffset));
            stream.WriteBuffer(BitConverter.GetBytes(chunkHeader.StoredBlockCount));
            stream.WriteBuffer(BitConverter.GetBytes(chunkHeader.FreeBlockCount));

            // Keeps firstChunkHeader in step when the head chunk is rewritten in the index stream,
            // so Save starts its walks from current links.
            if (stream == indexStream)
            {
                if (firstChunkHeader.CurrentChunkOffset == chunkHeader.CurrentChunkOffset)
                {
                    firstChunkHeader = chunkHeader;
                }
            }
        }
    }
}
