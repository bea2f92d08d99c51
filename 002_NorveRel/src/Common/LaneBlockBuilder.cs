/*
 * Collects per-lane genomic data items into fixed-width position tiles and writes each tile,
 * compressed, to a block store keyed by trimmed contig name, lane and block index. Add takes the
 * items for one position in lane order and keeps only the current block of one contig in memory.
 * Moving to another block or contig first swaps the current block out to the store, then either
 * swaps a stored block back in or starts empty lists. Items are held either as plain lists or in
 * per-lane compressing appenders after EnableMemoryCompression; an optional second store receives
 * a sampled copy of each tile. Flush writes the block still in memory, and LoadAllCompressedBlocks
 * and Dispose both call it first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.IO;
using Qualara.IO.Block;
using NorveRel.Tiles;
using NorveRel.VCF;
using JetBrains.Annotations;
using log4net;

namespace NorveRel.Common
{
  public class LaneBlockBuilder<TDataTile, TDataItem> : IDisposable where TDataTile : INucDataTile<TDataItem> where TDataItem : INucData
  {
    /// <summary>
    /// Serializes one lane's tile; tileStart is the first position the tile covers, i.e. block
    /// index times TileSizeNucs.
    /// </summary>
    public delegate byte[] CompressHandler(int tileStart, TDataTile tile);

    public delegate TDataTile DecompressHandler(int tileStart, byte[] bytes);

    public delegate TDataTile CreateTileHandler(int tileStart, IList<TDataItem> items);

    /// <summary>
    /// Picks the items kept in the sampled store; callers pass the lane's item count as
    /// exactSnpCount, and a null or empty result means nothing is saved for that lane.
    /// </summary>
    public delegate IList<TDataItem> SampleTileHandler(int tileStart, int exactSnpCount, IEnumerable<TDataItem> items);

    public const int DEFAULT_MEMORY_CACHE_SIZE_BYTES = 256 * 1024 * 1024;

    /// <summary>
    /// One list per lane for the current block. Entries stay null until CreateBlocks or a swap-in
    /// fills them, and each list is kept sorted by Pos.
    /// </summary>
    private readonly IList<TDataItem>[] rawBlocks;
    private IList<CompressedTileAppender<TDataItem>> appenders;

    private ByteString currentContigName;
    private ByteString currentContigNameTrimmed;
    private int currentBlockIndex;
    private int maxBlockIndex;
    /// <summary>
    /// Highest position appended in order to the current block, or -1 for a fresh block; Add
    /// compares against it to choose between appending and sorted insertion.
    /// </summary>
    private int lastNucPos;

    private long itemCount;
    private long outOfOrderCount;
    private long duplicateCount;
    private long blockCount;

    /// <summary>
    /// Highest block index seen per trimmed contig name, recorded when leaving a contig, so that
    /// returning to the contig can tell known blocks from new ones.
    /// </summary>
    private readonly IDictionary<ByteString, int> maxBlockIndexByContig;

    private readonly ContigBlockIndex contigBlockIndex;
    private readonly StreamBlockStore<IndexedBlockKey> store;
    private readonly Stream stream;

    private StreamBlockStore<IndexedBlockKey> sampledStore;
    private Stream sampledStream;

    private bool useMemoryCompression;
    private Func<byte[], byte[]> compressEncodedBytes;

    public readonly int LaneCount;
    public readonly int TileSizeNucs;
    [NotNull]
    public readonly CompressHandler Compress;
    [NotNull]
    public readonly DecompressHandler Decompress;
    [NotNull]
    public readonly CreateTileHandler CreateTile;
    [CanBeNull]
    public SampleTileHandler SampleTileItems;

    private readonly int maxThreadCount;

    public LaneBlockBuilder(int laneCount, Stream storeStream, int tileSizeNucs,
      CompressHandler compress,
      DecompressHandler decompress, CreateTileHandler createTile, bool append = false,
      long memoryCacheSizeBytes = DEFAULT_MEMORY_CACHE_SIZE_BYTES, bool streamOwner = true)
    {
      LaneCount = laneCount;
      Compress = compress;
      Decompress = decompress;
      CreateTile = createTile;
      stream = storeStream;
      contigBlockIndex = new ContigBlockIndex();
      maxBlockIndexByContig = new Dictionary<ByteString, int>();
      store = new StreamBlockStore<IndexedBlockKey>(storeStream, contigBlockIndex, memoryCacheSizeBytes, streamOwner,
        append);
      TileSizeNucs = tileSizeNucs;
      // Only the lane array is created here; the lists themselves come from CreateBlocks or
      // SwapIn.
      rawBlocks = new List<TDataItem>[laneCount];

      currentContigName = null;
      currentContigNameTrimmed = null;
      currentBlockIndex = -1;
      maxBlockIndex = -1;
      lastNucPos = -1;

      itemCount = 0;
      outOfOrderCount = 0;
      duplicateCount = 0;
      blockCount = 0;

      maxThreadCount = Math.Max(1, Environment.ProcessorCount);
    }

    public void CreateSampledFile([NotNull] Stream storeStream, [NotNull] SampleTileHandler sampleTileHandler,
      bool append = false,
      long memoryCacheSizeBytes = 32 * 1024 * 1024, bool streamOwner = true)
    {
      // Sampling can be configured once per builder, and it should be set before blocks are saved,
      // because SwapOut only writes sampled copies while sampledStore is set.
      if (SampleTileItems != null) throw new ArgumentException("Sampling is already configured");
      SampleTileItems = sampleTileHandler;
      sampledStream = storeStream;
      // The sampled store gets its own contig index; LoadAllCompressedBlocks looks up sampled
      // blocks with keys taken from the main index.
      sampledStore = new StreamBlockStore<IndexedBlockKey>(storeStream, new ContigBlockIndex(), memoryCacheSizeBytes,
        streamOwner, append);
    }

    public void EnableMemoryCompression(Func<CompressedTileAppender<TDataItem>> appenderConstructor,
      bool canUseAppenderBytes,
      Func<byte[], byte[]> compressEncodedBytes)
    {
      useMemoryCompression = true;
      // Creates one appender per lane. When canUseAppenderBytes is false, SwapOut rebuilds a tile
      // from the appender items and uses Compress instead of compressEncodedBytes.
      appenders = new CompressedTileAppender<TDataItem>[LaneCount];
      for (var i = 0; i < LaneCount; i++) appenders[i] = appenderConstructor();
      this.compressEncodedBytes = canUseAppenderBytes ? compressEncodedBytes : null;
    }

    public bool Add([NotNull] ByteString contigName, int nucPos, IEnumerable<TDataItem> rawItems)
    {
      // Integer division maps a position to its block; with TileSizeNucs 1000, position 2500 falls
      // in block 2, whose tileStart is 2000.
      int blockIndex = nucPos / TileSizeNucs;
      if (!Equals(currentContigName, contigName))
      {
        var contigNameTrimmed = TrimContigName(contigName);
        // The outgoing block must be saved under the old contig name before the current name
        // changes, since the save keys read currentContigNameTrimmed.
        SwapOut();
        // Records the old contig's max block, keeping the larger of the stored and current values.
        UpdateMaxContigBlocks();
        currentContigName = contigName;
        currentContigNameTrimmed = contigNameTrimmed;
        // The dictionary is keyed by trimmed names, so the lookup uses the trimmed name too.
        if (maxBlockIndexByContig.TryGetValue(contigNameTrimmed, out var contigBlockIndex))
        {
          maxBlockIndex = Math.Max(contigBlockIndex, blockIndex);
          SwapIn(contigNameTrimmed, blockIndex);
        }
        else
        {
          maxBlockIndex = blockIndex;
          lastNucPos = -1;
          // A contig not seen before starts with empty lanes, so nothing is loaded from the store.
          CreateBlocks(blockIndex);
        }

        currentBlockIndex = blockIndex;
      }
      else if (blockIndex != currentBlockIndex)
      {
        var contigNameTrimmed = TrimContigName(contigName);
        SwapOut();
        // A block above the contig's max cannot be in the store yet, so empty lanes are created
        // instead of loading.
        if (blockIndex > maxBlockIndex)
        {
          // this is a new, higher block (similar to above if)
          maxBlockIndex = blockIndex;
          CreateBlocks(blockIndex);
          lastNucPos = -1;
        }
        else SwapIn(contigNameTrimmed, blockIndex);

        currentBlockIndex = blockIndex;
      }

      // Becomes false if any lane reports a duplicate, even when other lanes were added.
      var somethingAdded = true;
      var laneIndex = 0;
      if (useMemoryCompression)
      {
        // Items are matched to lanes by their order in rawItems; a default item leaves its lane
        // untouched but still advances the lane index.
        foreach (var item in rawItems)
        {
          if (!Equals(item, default(TDataItem)))
          {
            var result = appenders[laneIndex].Add(item);
            switch (result)
            {
              case AddItemResult.OUT_OF_ORDER:
                outOfOrderCount++;
                break;
              case AddItemResult.DUPLICATE:
                duplicateCount++;
                somethingAdded = false;
                break;
            }
          }

          laneIndex++;
        }
      }
      else if (nucPos > lastNucPos)
      {
        foreach (var item in rawItems)
        {
          if (!Equals(item, default(TDataItem))) rawBlocks[laneIndex].Add(item);

          laneIndex++;
        }

        lastNucPos = nucPos;
      }
      else
      {
        // For a position at or below lastNucPos, each lane is scanned from its end for the last
        // item whose Pos is not above nucPos.
        foreach (var item in rawItems)
        {
          if (!Equals(item, default(TDataItem)))
          {
            var block = rawBlocks[laneIndex];
            var rightIndex = block.Count - 1;
            while (rightIndex >= 0)
            {
              var pos = nucPos;
              if (pos >= block[rightIndex].Pos) break;

              rightIndex--;
            }

            // Example with lane positions [10, 20, 30]: nucPos 5 inserts at the front, nucPos 25
            // stops at 20 and inserts before 30, and nucPos 20 matches and counts as a duplicate
            // without inserting.
            if (rightIndex < 0)
            {
              block.Insert(0, item);
              outOfOrderCount++;
            }
            else
            {
              if (block[rightIndex].Pos == nucPos)
              {
                somethingAdded = false;
                duplicateCount++;
              }
              else
              {
                block.Insert(rightIndex + 1, item);
                outOfOrderCount++;
              }
            }
          }

          laneIndex++;
        }
      }

      return somethingAdded;
    }

    private ByteString TrimContigName(ByteString contigName)
    {
      // Names are compared untrimmed to detect a contig change but stored trimmed; a name that
      // trims to nothing is rejected.
      var contigNameTrimmed = contigName.Trim();
      if (contigNameTrimmed.Length == 0) throw new VcfParseException("Contig name may not be empty");
      return contigNameTrimmed;
    }

    public bool Add([NotNull] string contigName, int nucPos, IEnumerable<TDataItem> rawItems)
    {
      return Add(new ByteString(contigName), nucPos, rawItems);
    }

    private void UpdateMaxContigBlocks()
    {
      if (currentContigNameTrimmed != null)
      {
        if (!maxBlockIndexByContig.TryGetValue(currentContigNameTrimmed, out var contigMaxBlockIndex) ||
            maxBlockIndex > contigMaxBlockIndex)
          maxBlockIndexByContig[currentContigNameTrimmed] = maxBlockIndex;
      }
    }

    private void SwapOut()
    {
      // A negative block index means no block has been loaded yet, so there is nothing to save.
      if (currentBlockIndex < 0) return;

      var somethingSaved = false;
      var tileStart = currentBlockIndex * TileSizeNucs;
      if (useMemoryCompression)
      {
        // Pairs each appender with its lane number as a ushort key and skips empty appenders, so
        // empty lanes write no block.
        var nonEmptyAppenders = from tuple in appenders.Select((app, index) => new KeyValuePair<ushort, CompressedTileAppender<TDataItem>>((ushort)index, app))
          where tuple.Value.Count > 0
          select tuple;
        // Both lambdas ignore their ts argument and use the captured tileStart, which holds the
        // same value here.
        Func<int, CompressedTileAppender<TDataItem>, byte[]> compressAppender =
          compressEncodedBytes != null
            ? (ts, app) => compressEncodedBytes(app.GetBytes())
            : (ts, app) => Compress(tileStart, CreateTile(tileStart, QualaraUtil.CastList<TDataItem>(app.GetItems())));
        if (sampledStore == null)
          somethingSaved = CompressThenSave(nonEmptyAppenders, tileStart, compressAppender,
            app => app.Count);
        else
          somethingSaved = CompressThenSampleThenSave(nonEmptyAppenders, tileStart, compressAppender);
      }
      else
      {
        var nonEmptyBlocks = from tuple in rawBlocks.Select((block, index) => new KeyValuePair<ushort, IList<TDataItem>>((ushort)index, block))
          where tuple.Value != null && tuple.Value.Count > 0
          select tuple;
        if (sampledStore == null)
          somethingSaved = CompressThenSave(nonEmptyBlocks, tileStart, (ts, items) => Compress(ts, CreateTile(ts, items)),
            list => list.Count);
        else
        {
          // The query is materialized once, because the two tasks below both enumerate it at the
          // same time.
          var blocksCopy = nonEmptyBlocks.ToList();
          // Full and sampled writes run as concurrent tasks; each locks only its own store, so
          // they do not block each other.
          var t1 = new Task<bool>(() => CompressThenSave(blocksCopy, tileStart, (ts, items) => Compress(ts, CreateTile(ts, items)),
            list => list.Count));
          t1.Start();
          var t2 = new Task<bool>(() => SampleThenSave(blocksCopy, tileStart));
          t2.Start();
          Task.WaitAll(t1, t2);
          // The result is true if either store received a block.
          somethingSaved = t1.Result || t2.Result;
        }
      }

      // A full garbage collection is forced only after at least one block was written.
      if (somethingSaved)
      {
        GC.Collect();
      }
    }

    private bool CompressThenSave<T>(IEnumerable<KeyValuePair<ushort, T>> blocks, int tileStart,
      Func<int, T, byte[]> compressBlock, Func<T, int> getCount)
    {
      var any = false;
      // Lanes are compressed in parallel outside the lock. The shared counters and store writes
      // happen under a lock on store, because the counters are plain fields and the store is
      // shared by every lane.
      Parallel.ForEach(blocks, tuple =>
      {
        var bytesOut = compressBlock(tileStart, tuple.Value);
        var count = getCount(tuple.Value);
        lock (store)
        {
          itemCount += count;
          blockCount++;
          store.SaveBlock(new IndexedBlockKey(currentContigNameTrimmed, tuple.Key, currentBlockIndex), bytesOut);
          any = true;
        }
      });
      return any;
    }

    private bool SampleThenSave(IEnumerable<KeyValuePair<ushort, IList<TDataItem>>> blocks, int tileStart)
    {
      var any = false;
      Parallel.ForEach(blocks, tuple =>
      {
        // Sampled tiles do not change itemCount or blockCount; only full blocks are counted.
        var res = SampleTileItems(tileStart, tuple.Value.Count, tuple.Value);
        if (res == null || res.Count == 0) return;
        var bytes = Compress(tileStart, CreateTile(tileStart, res));
        lock (sampledStore)
        {
          sampledStore.SaveBlock(new IndexedBlockKey(currentContigNameTrimmed, tuple.Key, currentBlockIndex), bytes);
          any = true;
        }
      });
      return any;
    }

    private bool CompressThenSampleThenSave(
      IEnumerable<KeyValuePair<ushort, CompressedTileAppender<TDataItem>>> nonEmptyAppenders, int tileStart,
      Func<int, CompressedTileAppender<TDataItem>, byte[]> compressAppender)
    {
      var any = false;
      Parallel.ForEach(nonEmptyAppenders, tuple =>
      {
        var bytesOut = compressAppender(tileStart, tuple.Value);
        var count = tuple.Value.Count;
        lock (store)
        {
          itemCount += count;
          blockCount++;
          store.SaveBlock(new IndexedBlockKey(currentContigNameTrimmed, tuple.Key, currentBlockIndex), bytesOut);
          any = true;
        }

        // The reference to the saved full buffer is dropped before the sampled tile is built for
        // the same lane.
        bytesOut = null;
        var res = SampleTileItems(tileStart, tuple.Value.Count, tuple.Value.GetItems());
        if (res == null || res.Count == 0) return;
        bytesOut = Compress(tileStart, CreateTile(tileStart, res));
        lock (sampledStore)
          sampledStore.SaveBlock(new IndexedBlockKey(currentContigNameTrimmed, tuple.Key, currentBlockIndex), bytesOut);
      });
      return any;
    }

    private void SwapIn(ByteString contigName, int blockIndex)
    {
      // Every lane is requested, including lanes that never had a block; a null result means the
      // lane has no stored block for this key.
      var compressedBlocks = new byte[LaneCount][];
      for (ushort i = 0; i < LaneCount; i++)
        compressedBlocks[i] = store.LoadBlock(new IndexedBlockKey(contigName, i, blockIndex));

      var tileStart = blockIndex * TileSizeNucs;
      var enumerable = compressedBlocks.Select((block, index) => new KeyValuePair<int, byte[]>(index, block));
      if (useMemoryCompression)
      {
        Parallel.ForEach(enumerable, kvp =>
        {
          var app = appenders[kvp.Key];
          // Resetting the appender at the tile start is needed even when nothing is stored, so
          // that items from the previous block are not carried over.
          app.Clear(tileStart);
          if (kvp.Value != null)
          {
            var data = Decompress(tileStart, kvp.Value);
            foreach (var datum in data.DataList) app.Add(datum);
          }
        });
      }
      else
      {
        Parallel.ForEach(enumerable, kvp =>
        {
          // Each task writes only its own lane slot, so the lanes can be filled in parallel
          // without a lock.
          rawBlocks[kvp.Key] = kvp.Value != null ? Decompress(tileStart, kvp.Value).DataList : new List<TDataItem>();
        });
      }

      // lastNucPos becomes the largest final Pos over all lanes. The lists are sorted, so each
      // last item holds the lane's maximum. Null lanes, which occur in memory-compression mode,
      // are skipped.
      lastNucPos = 0;
      for (var laneIndex = 0; laneIndex < rawBlocks.Length; laneIndex++)
      {
        var items = rawBlocks[laneIndex];
        if (items == null) continue;
        if (items.Count > 0)
        {
          var pos = items[items.Count - 1].Pos;
          if (pos > lastNucPos) lastNucPos = pos;
        }
      }
    }

    private void CreateBlocks(int newTileIndex)
    {
      // Starting a block clears all lanes, either by resetting the appenders to the new tile start
      // or by replacing the lists.
      if (useMemoryCompression)
      {
        var tileStart = newTileIndex * TileSizeNucs;
        for (ushort i = 0; i < LaneCount; i++)
          appenders[i].Clear(tileStart);
      }
      else
        for (ushort i = 0; i < LaneCount; i++)
          rawBlocks[i] = new List<TDataItem>();
    }

    public void Flush()
    {
      // The current block is written but stays loaded, so later Adds to the same block keep
      // working from memory and the next swap-out saves it again under the same key.
      SwapOut();
      UpdateMaxContigBlocks();
      store.Flush();
      stream.Flush();
      if (sampledStore != null)
      {
        sampledStore.Flush();
        sampledStream.Flush();
      }
    }

    public IEnumerable<IndexedBlockInfo> LoadAllCompressedBlocks(ByteString contigName = null)
    {
      if (store == null) return null;
      Flush();
      // A null contigName returns keys for all contigs; otherwise only that contig's keys are
      // used.
      var keys = contigName == null ? contigBlockIndex.GetAllKeys() : contigBlockIndex.GetKeysForContig(contigName);

      // The result is lazy: each block is read from the stores while it is enumerated, after the
      // Flush above has already run.
      return keys.Select(key =>
      {
        var compressedBlock = store.LoadBlock(key);
        // A key without stored bytes yields a default IndexedBlockInfo, whose arrays and name are
        // null.
        if (compressedBlock == null) return default(IndexedBlockInfo);
        byte[] sampledBlock = null;
        if (sampledStore != null) sampledBlock = sampledStore.LoadBlock(key);
        return new IndexedBlockInfo(key.ContigName, key.LaneIndex, key.BlockIndex, compressedBlock, sampledBlock);
      });
    }

    public IEnumerable<ByteString> GetAllContigNames()
    {
      return contigBlockIndex.GetAllContigNames();
    }

    public IEnumerable<KeyValuePair<int, ByteString>> GetContigsForSamples(int expectedSampleCount = -1)
    {
      return contigBlockIndex.GetContigsForSamples(expectedSampleCount);
    }

    public IEnumerable<int> GetSamplesForContig(ByteString contigName, int expectedSampleCount = -1)
    {
      return contigBlockIndex.GetSamplesForContig(contigName, expectedSampleCount);
    }

    public ParsingStatistics GetParsingStatistics()
    {
      return new ParsingStatistics(itemCount, outOfOrderCount, duplicateCount, blockCount);
    }

    public void Dispose()
    {
      // Flushing first ensures the block still in memory reaches the store before it is disposed.
      Flush();
      store.Dispose();
      if (sampledStore != null) sampledStore.Dispose();

      itemCount = 0;
      outOfOrderCount = 0;
      duplicateCount = 0;
      blockCount = 0;
    }
  }

  /// <summary>
  /// One stored block returned by LoadAllCompressedBlocks: its key parts, the full compressed
  /// bytes, and the sampled bytes when a sampled store holds that key.
  /// </summary>
  public struct IndexedBlockInfo
  {
    [NotNull]
    public readonly ByteString ContigName;
    public readonly ushort LaneIndex;
    public readonly int BlockIndex;
    [NotNull]
    public readonly byte[] CompressedBlock;
    [CanBeNull]
    public readonly byte[] SampledBlock;

    public IndexedBlockInfo(ByteString contigName, ushort laneIndex, int blockIndex, byte[] compressedBlock,
      byte[] sampledBlock)
    {
      ContigName = contigName;
      LaneIndex = laneIndex;
      BlockIndex = blockIndex;
      CompressedBlock = compressedBlock;
      SampledBlock = sampledBlock;
    }
  }
}
