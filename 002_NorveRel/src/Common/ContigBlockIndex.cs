/*
 * Keeps an in-memory index that maps a contig name, a block index and a ushort sample (lane) index
 * to a StoredBlock offset and length, plus a list of freed blocks that can be reused.
 * AllocateFreeBlock registers a key, either reusing the best-fitting free block or placing the
 * block at the current file end. MarkAsFree moves a block from the index to the free list. Used
 * and free byte totals and a dirty flag are updated alongside these changes. Save and Load write
 * and read the index as a header followed by a body, and CalculateBodySizeBytes measures that same
 * body layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Qualara.Common.ByteString;
using Qualara.IO;
using Qualara.IO.Block;
using System.Linq;
using Qualara.Common;

namespace NorveRel.Common
{
  /// <summary>
  /// Wraps the block-index level of the tree. As a struct holding a dictionary reference, any copy
  /// returned by TryGetValue shares the same dictionary, so changes made through a copy's Blocks
  /// are visible in the index.
  /// </summary>
  internal struct BlocksByIndex
  {
    public readonly IDictionary<int, /*Sample => Block*/IDictionary<ushort, StoredBlock>> Blocks;

    public BlocksByIndex(/*Block Index => Sample => Block*/IDictionary<int, IDictionary<ushort, StoredBlock>> blocks = null)
    {
      // A null argument gets a fresh empty dictionary, so Blocks is never null for instances built
      // through this constructor.
      this.Blocks = blocks ?? new Dictionary<int, IDictionary<ushort, StoredBlock>>();
    }
  }

  public class ContigBlockIndex : IBlockStoreIndex<IndexedBlockKey>, IDisposable
  {
    /// <summary>
    /// Three-level tree: contig name, then block index, then sample index, then block. Branches
    /// that become empty are pruned by MarkAsFree, so a contig key that is present has at least one
    /// block entry unless LoadBody or AllocateFreeBlock just created it.
    /// </summary>
    internal readonly IDictionary<ByteString, BlocksByIndex> StoredBlocks; //Key = Contig Name
    /// <summary>
    /// Freed blocks in the order they were freed or loaded; AllocateFreeBlock scans it in this
    /// order.
    /// </summary>
    internal readonly LinkedList<StoredBlock> FreeBlocks;

    private bool isDirty;
    private long storedBlockCount;
    private long usedSizeBytes;
    private long freeSizeBytes;

    public ContigBlockIndex()
    {
      this.StoredBlocks = new Dictionary<ByteString, BlocksByIndex>();
      this.FreeBlocks = new LinkedList<StoredBlock>();
      // A new index starts dirty, so the first Save writes it even when it is empty.
      this.isDirty = true;
      this.storedBlockCount = 0;
      this.usedSizeBytes = 0;
      this.freeSizeBytes = 0;
    }

    internal long StoredBlockCount => this.storedBlockCount;

    internal int FreeBlockCount => this.FreeBlocks.Count;

    /// <summary>
    /// Total of live and free blocks, for example 10 stored plus 3 free gives 13.
    /// </summary>
    internal long Count => this.storedBlockCount + this.FreeBlocks.Count;

    /// <summary>
    /// Walks the three levels and returns StoredBlock.EMPTY as soon as any level is missing, so
    /// callers must compare against EMPTY rather than expect an exception.
    /// </summary>
    public StoredBlock FindStoredBlock(IndexedBlockKey key)
    {
      if (!this.StoredBlocks.TryGetValue(key.ContigName, out BlocksByIndex idx1))
      {
        return StoredBlock.EMPTY;
      }
      if (!idx1.Blocks.TryGetValue(key.BlockIndex, out IDictionary<ushort, StoredBlock> idx2))
      {
        return StoredBlock.EMPTY;
      }
      if (!idx2.TryGetValue(key.LaneIndex, out StoredBlock storedBlock))
      {
        return StoredBlock.EMPTY;
      }

      return storedBlock;
    }

    /// <summary>
    /// Removes the key and adds the caller-supplied block, not the stored entry, to the free list;
    /// the byte totals are adjusted by that block's Length. Returns false and changes nothing if
    /// the key is absent.
    /// </summary>
    public bool MarkAsFree(IndexedBlockKey key, StoredBlock block)
    {
      if (!this.StoredBlocks.TryGetValue(key.ContigName, out BlocksByIndex idx1))
      {
        return false;
      }
      if (!idx1.Blocks.TryGetValue(key.BlockIndex, out IDictionary<ushort, StoredBlock> blocksByIndex))
      {
        return false;
      }

      if (blocksByIndex.Remove(key.LaneIndex))
      {
        this.storedBlockCount--;
        this.usedSizeBytes -= block.Length;

        this.FreeBlocks.AddLast(block);
        this.freeSizeBytes += block.Length;

        this.isDirty = true;

        //If the dictionaries are empty, those Indexes are no longer used
        if (blocksByIndex.Count == 0)
        {
          idx1.Blocks.Remove(key.BlockIndex);

          if (idx1.Blocks.Count == 0)
          {
            this.StoredBlocks.Remove(key.ContigName);
          }
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Always registers the key, appending at currentFileLength when no free block fits.
    /// </summary>
    public bool AllocateFreeBlock(IndexedBlockKey blockKey, int desiredLength, long currentFileLength, out StoredBlock block)
    {
      return this.AllocateFreeBlock(blockKey, desiredLength, currentFileLength, out block, false);
    }

    /// <param name="searchOnly">Will only search the existing indexes (also the free block list) and return if a match is found, but does not save it to the index!</param>
    public bool AllocateFreeBlock(IndexedBlockKey blockKey, int desiredLength, long currentFileLength, out StoredBlock block, bool searchOnly)
    {
      // Set before the search, so the index is marked dirty even on the searchOnly path that
      // returns false without changing anything.
      this.isDirty = true;

      LinkedListNode<StoredBlock> freeBlockNode = null;
      if (this.FreeBlocks.Count > 0)
      {
        // Best-fit search: an exact length match ends the scan, otherwise the smallest positive
        // surplus wins. For free lengths 100, 60 and 80 with desiredLength 50, the surpluses are
        // 50, 10 and 30, so the 60 block is chosen; with desiredLength 80 the scan stops at the 80
        // block.
        long closestFitness = long.MaxValue; //0 would be the perfect fit.

        //Try to find matching free block to re-use
        LinkedListNode<StoredBlock> blockNode = this.FreeBlocks.First;
        while (blockNode != null)
        {
          int diff = blockNode.Value.Length - desiredLength;
          if (diff == 0) // if there is a block that exactly fits, we take it.
          {
            freeBlockNode = blockNode;
            break;
          }
          else if (diff > 0) // if diff < 0, the block is too small for us.
          {
            // Memorize the free block that is the closest to the desired size
            if (diff < closestFitness)
            {
              freeBlockNode = blockNode;
              closestFitness = diff;
            }
          }

          blockNode = blockNode.Next;
        }
      }

      bool isFree;

      if (freeBlockNode != null)
      {
        //We found a free block that will fit the desired length!
        this.FreeBlocks.Remove(freeBlockNode);
        // The free total drops by the whole free block's length, while the new block keeps only
        // the desired length at the same offset. Any surplus bytes are not put back on the free
        // list.
        this.freeSizeBytes -= freeBlockNode.Value.Length;
        block = new StoredBlock(freeBlockNode.Value.Offset, desiredLength);
        isFree = true;
      }
      else
      {
        // searchOnly only changes the outcome here, when no free block fits: nothing is registered
        // and EMPTY is returned.
        if (searchOnly)
        {
          block = StoredBlock.EMPTY;
          return false;
        }

        // append at the end of the file
        block = new StoredBlock(currentFileLength, desiredLength);
        isFree = false;
      }

      //Register the new block to the index
      if (!this.StoredBlocks.TryGetValue(blockKey.ContigName, out BlocksByIndex blocks))
      {
        blocks = new BlocksByIndex(null);
        this.StoredBlocks[blockKey.ContigName] = blocks;
      }
      if (!blocks.Blocks.TryGetValue(blockKey.BlockIndex, out IDictionary<ushort, StoredBlock> idx))
      {
        idx = new Dictionary<ushort, StoredBlock>();
        blocks.Blocks[blockKey.BlockIndex] = idx;
      }

      // An existing entry for the same key is overwritten without freeing its old block, and
      // storedBlockCount grows only when the key is new.
      if (!idx.ContainsKey(blockKey.LaneIndex))
      {
        this.storedBlockCount++;
      }
      idx[blockKey.LaneIndex] = block;
      this.usedSizeBytes += desiredLength;

      // True means the block reuses freed space, and false means it was placed at the given file
      // end.
      return isFree; //Returns true if it was a free block!
    }


    /// <summary>
    /// Flattens the tree into keys, passing the contig name, the sample key and then the block
    /// index to the IndexedBlockKey constructor in that argument order.
    /// </summary>
    public IEnumerable<IndexedBlockKey> GetAllKeys()
    {
      return this.StoredBlocks
                 .SelectMany(kvp => kvp.Value.Blocks, (kvp, kvp2) => new { kvp, kvp2 })
                 .SelectMany(a => a.kvp2.Value, (a, kvp3) => new IndexedBlockKey(a.kvp.Key, kvp3.Key, a.kvp2.Key));
    }

    public bool ContainsKey(IndexedBlockKey key)
    {
      if (!this.StoredBlocks.TryGetValue(key.ContigName, out BlocksByIndex idx1))
      {
        return false;
      }
      if (!idx1.Blocks.TryGetValue(key.BlockIndex, out IDictionary<ushort, StoredBlock> idx2))
      {
        return false;
      }
      return idx2.ContainsKey(key.LaneIndex);
    }

    public IEnumerable<IndexedBlockKey> GetKeysForContig(ByteString contigName)
    {
      if (!this.StoredBlocks.TryGetValue(contigName, out BlocksByIndex idx1))
      {
        return Enumerable.Empty<IndexedBlockKey>();
      }

      return idx1.Blocks.SelectMany(kvp2 => kvp2.Value, (kvp2, kvp3) => new IndexedBlockKey(contigName, kvp3.Key, kvp2.Key));
    }

    /// <returns>key = Block Index, value = dictionary[SampleIndex, Block]; empty if contigName isn't found</returns>
    internal IEnumerable<KeyValuePair<int, IDictionary<ushort, StoredBlock>>> GetBlocksForContig(ByteString contigName)
    {
      if (!this.StoredBlocks.TryGetValue(contigName, out BlocksByIndex idx1))
      {
        return Enumerable.Empty<KeyValuePair<int, IDictionary<ushort, StoredBlock>>>();
      }

      return idx1.Blocks;
    }

    public bool IsDirty => this.isDirty;

    public void MarkDirty()
    {
      this.isDirty = true;
    }

    /// <summary>
    /// Header is the stored block count as Int64 and the free block count as Int32, followed by the
    /// body. Nothing is written and false is returned when the index is not dirty.
    /// </summary>
    public bool Save(Stream stream)
    {
      if (!this.isDirty)
      {
        return false;
      }

      // version 1 header structure:
      SerializationUtils.WriteInt64(stream, this.storedBlockCount);
      SerializationUtils.WriteInt32(stream, this.FreeBlocks.Count);
      this.SaveBody(stream);
      return true;
    }

    /// <summary>Saves without validity info and header (for InnerBlockStore)</summary>
    internal bool SaveBody(Stream stream)
    {
      if (!this.isDirty)
      {
        return false;
      }

      // update: sorting has no effect on how blocks are loaded and/or accessed, but it does make the file structure deterministic and the same content generates the same file.
      var storedBlocks = this.StoredBlocks.ToList();
      // Sorting at each of the three levels makes identical content produce identical bytes.
      storedBlocks.Sort((kvp1, kvp2) => ByteString.NATURAL_COMPARER.Compare(kvp1.Key, kvp2.Key));

      SerializationUtils.WriteInt32(stream, storedBlocks.Count);
      foreach (var nameToBlocksByIndex in storedBlocks)
      {
        SerializationUtils.WriteByteString(stream, nameToBlocksByIndex.Key);

        var blocks = nameToBlocksByIndex.Value.Blocks.ToList();
        blocks.Sort((kvp1, kvp2) => kvp1.Key.CompareTo(kvp2.Key));

        SerializationUtils.WriteInt32(stream, blocks.Count);
        foreach (KeyValuePair<int, IDictionary<ushort, StoredBlock>> indexes in blocks)
        {
          SerializationUtils.WriteInt32(stream, indexes.Key);

          var idx = indexes.Value.ToList();
          idx.Sort((kvp1, kvp2) => kvp1.Key.CompareTo(kvp2.Key));

          SerializationUtils.WriteInt32(stream, idx.Count);
          foreach (KeyValuePair<ushort, StoredBlock> sampleToBlock in idx)
          {
            SerializationUtils.WriteUInt16(stream, sampleToBlock.Key);

            StoredBlock block = sampleToBlock.Value;
            block.Write(stream);
          }
        }
      }

      foreach (var freeBlock in this.FreeBlocks)
      {
        freeBlock.Write(stream);
      }

      // Clearing the flag makes a second Save or SaveBody a no-op until something changes.
      this.isDirty = false;
      return true;
    }

    public void Load(Stream stream)
    {
      // Clears the tree before loading because LoadBody only adds entries and does not clear
      // StoredBlocks itself.
      this.StoredBlocks.Clear();
      this.storedBlockCount = SerializationUtils.ReadInt64(stream);
      int loadedFreeBlockCount = SerializationUtils.ReadInt32(stream);
      this.LoadBody(stream, this.storedBlockCount, loadedFreeBlockCount);
    }

    /// <summary>Loads without validity info and header (for InnerBlockStore)</summary>
    internal void LoadBody(Stream stream, long loadedStoredBlockCount, int loadedFreeBlockCount)
    {
      this.usedSizeBytes = 0;
      this.freeSizeBytes = 0;
      // One record buffer of 14 bytes: the sample index at byte 0, the Int64 offset at byte 2 and
      // the Int32 length at byte 10, read with BitConverter's platform byte order.
      var readBuff = new byte[sizeof(ushort) + sizeof(long) + sizeof(int)];

      this.storedBlockCount = loadedStoredBlockCount;
      int numContigs = SerializationUtils.ReadInt32(stream);
      for (int i = 0; i < numContigs; i++)
      {
        var contigName = SerializationUtils.ReadByteString(stream);
        int numBlocks = SerializationUtils.ReadInt32(stream);
        // Contigs and block indexes with a zero count are skipped, so they never appear as empty
        // branches after loading.
        if (numBlocks > 0)
        {
          var contigBlocks = new BlocksByIndex(null);
          this.StoredBlocks[contigName] = contigBlocks;

          for (int j = 0; j < numBlocks; j++)
          {
            int blockIndex = SerializationUtils.ReadInt32(stream);
            int sampleCount = SerializationUtils.ReadInt32(stream);
            if (sampleCount > 0)
            {
              var sampleBlocks = new Dictionary<ushort, StoredBlock>();
              contigBlocks.Blocks[blockIndex] = sampleBlocks;

              for (int k = 0; k < sampleCount; k++)
              {
                // A short read throws instead of building a block from partial bytes.
                if (stream.Read(readBuff, 0, readBuff.Length) < readBuff.Length)
                {
                  throw new EndOfStreamException("End of stream while reading index block");
                }

                ushort sampleIndex = BitConverter.ToUInt16(readBuff, 0);
                var block = new StoredBlock(BitConverter.ToInt64(readBuff, 2), BitConverter.ToInt32(readBuff, 10));
                sampleBlocks[sampleIndex] = block;
                this.usedSizeBytes += block.Length;
              }
            }
          }
        }
      }

      this.FreeBlocks.Clear();
      for (int i = 0; i < loadedFreeBlockCount; i++)
      {
        // Free blocks are read by StoredBlock.Read, which reuses the same buffer.
        var block = StoredBlock.Read(stream, readBuff);
        this.freeSizeBytes += block.Length;
        this.FreeBlocks.AddLast(block);
      }

      this.isDirty = false;
    }

    public IEnumerable<ByteString> GetAllContigNames()
    {
      return this.StoredBlocks.Keys;
    }

    /// <summary>
    /// Yields (sample, contig) pairs. Without a positive expectedSampleCount, samples are collected
    /// in a HashSet per contig, so the order of pairs is not defined.
    /// </summary>
    public IEnumerable<KeyValuePair<int, ByteString>> GetContigsForSamples(int expectedSampleCount = -1)
    {
      if (expectedSampleCount <= 0)
      {
        foreach (var kvp in this.StoredBlocks)
        {
          var samplesFound = new HashSet<int>(); //just to remove duplicates
          foreach (KeyValuePair<int, IDictionary<ushort, StoredBlock>> indexEntry in kvp.Value.Blocks)
          {
            foreach (KeyValuePair<ushort, StoredBlock> sampleEntry in indexEntry.Value)
            {
              samplesFound.Add(sampleEntry.Key);
            }
          }

          foreach (int sample in samplesFound)
          {
            yield return new KeyValuePair<int, ByteString>(sample, kvp.Key);
          }
        }
      }
      else
      {
        // With a positive expectedSampleCount, every sample index must be below it, or indexing
        // the bool array throws. Scanning a contig stops once all expected samples are seen, and
        // results come out in ascending sample order.
        foreach (var kvp in this.StoredBlocks)
        {
          var samples = new bool[expectedSampleCount];
          int missing = expectedSampleCount;
          foreach (KeyValuePair<int, IDictionary<ushort, StoredBlock>> indexEntry in kvp.Value.Blocks)
          {
            if (missing <= 0)
              break;

            foreach (KeyValuePair<ushort, StoredBlock> sampleEntry in indexEntry.Value)
            {
              if (!samples[sampleEntry.Key])
              {
                samples[sampleEntry.Key] = true;
                --missing;
                if (missing <= 0)
                  break;
              }
            }
          }

          for (int i = 0; i < samples.Length; i++)
          {
            if (samples[i])
            {
              yield return new KeyValuePair<int, ByteString>(i, kvp.Key);
            }
          }
        }
      }
    }

    /// <summary>
    /// Same two strategies as GetContigsForSamples, limited to one contig. An unknown contig yields
    /// nothing.
    /// </summary>
    public IEnumerable<int> GetSamplesForContig(ByteString contigName, int expectedSampleCount = -1)
    {
      if (this.StoredBlocks.TryGetValue(contigName, out var blocksByIndex))
      {
        if (blocksByIndex.Blocks.Count == 0)
        {
          yield break;
        }

        if (expectedSampleCount <= 0)
        {
          var samplesFound = new HashSet<int>(); //just to remove duplicates
          foreach (KeyValuePair<int, IDictionary<ushort, StoredBlock>> indexEntry in blocksByIndex.Blocks)
          {
            foreach (KeyValuePair<ushort, StoredBlock> sampleEntry in indexEntry.Value)
            {
              samplesFound.Add(sampleEntry.Key);
            }
          }

          foreach (int sample in samplesFound)
          {
            yield return sample;
          }
        }
        else
        {
          var samples = new bool[expectedSampleCount];
          int missing = expectedSampleCount;
          foreach (KeyValuePair<int, IDictionary<ushort, StoredBlock>> indexEntry in blocksByIndex.Blocks)
          {
            if (missing <= 0)
              break;

            foreach (KeyValuePair<ushort, StoredBlock> sampleEntry in indexEntry.Value)
            {
              if (!samples[sampleEntry.Key])
              {
                samples[sampleEntry.Key] = true;
                --missing;
                if (missing <= 0)
                  break;
              }
            }
          }

          for (int i = 0; i < samples.Length; i++)
          {
            if (samples[i])
            {
              yield return i;
            }
          }
        }
      }
    }

    public StoreSizeInfo GetSize()
    {
      // The count is cast to int here, so values above int.MaxValue do not survive the conversion.
      return new StoreSizeInfo((int)this.storedBlockCount, this.usedSizeBytes, this.freeSizeBytes);
    }

    public void Dispose()
    {
      // Empties both collections and the stored count; the byte totals and dirty flag are left as
      // they were.
      this.StoredBlocks.Clear();
      this.FreeBlocks.Clear();
      this.storedBlockCount = 0;
    }

    /// <summary>
    /// Mirrors SaveBody's layout, counting each contig name as an int plus its Length bytes. For
    /// one 5-byte name with one block index holding 2 samples, the result is 4 + (4 + 5) + 4 + 4 +
    /// 4 + 2 × (2 + StoredBlock.LENGTH_BYTES), plus LENGTH_BYTES for each free block.
    /// </summary>
    internal long CalculateBodySizeBytes()
    {
      long size = sizeof(int); //iNumContigNames

      foreach (var nameToBlocksByIndex in this.StoredBlocks)
      {
        size += sizeof(int) + nameToBlocksByIndex.Key.Length;

        size += sizeof(int); //iNumBlocksPerSample

        foreach (KeyValuePair<int, IDictionary<ushort, StoredBlock>> blocks in nameToBlocksByIndex.Value.Blocks)
        {
          size += sizeof(int); //iBlockIndex
          size += sizeof(int); //iSampleCount

          // Write sampleIndex list
          size += blocks.Value.Count * (sizeof(ushort) + StoredBlock.LENGTH_BYTES);
        }
      }

      size += this.FreeBlocks.Count * StoredBlock.LENGTH_BYTES; //List of free blocks

      return size;
    }
  }
}
