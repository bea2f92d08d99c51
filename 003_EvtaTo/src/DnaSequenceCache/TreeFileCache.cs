using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.Cache;
using Qualara.Cache.Object;
using Qualara.Common;

namespace EvtaTo.DnaSequenceCache
{
    /// <summary>
    /// An interval cache on disk, laid out as <see cref="TreeFilesCacheConfig"/> says: each cache
    /// key (with its data version) gets a folder, and the positions are kept in chunk files of
    /// ElementsInChunk positions each, which fill up as intervals are saved.
    /// </summary>
    public class TreeFileCache : IIntervalCache
    {
        private readonly object syncRoot = new object();
        private readonly CacheKeysManager keysManager;

        public TreeFilesCacheConfig Config { get; }

        /// <summary>
        /// When the config enables the object cache, intervals up to MaxMemoryObjectSizeMb are
        /// also kept here and looked up here first.
        /// </summary>
        public IObjectCache HighPriorityObjectCache { get; set; }

        public TreeFileCache(TreeFilesCacheConfig config)
        {
            Config = config ?? throw new ArgumentNullException(nameof(config));
            Directory.CreateDirectory(config.CacheRootDirectory);
            keysManager = new CacheKeysManager(Path.Combine(config.CacheRootDirectory, config.CacheKeysCollectionFileName), config.Logger);
        }

        public void LoadIntervals(string cacheKey, ICollection<Interval> intervals, Action<ICollection<Interval>> fMissingIntervals,
            Action<Interval, byte[]> fUpdateResult, Action<ICollection<Interval>> fCorruptedIntervals, ulong dataVersion = 0)
        {
            var missing = new List<Interval>();
            var corrupted = new List<Interval>();
            var objectCache = Config.EnableObjectCache ? HighPriorityObjectCache : null;
            lock (syncRoot)
            {
                var cacheId = GetCacheId(cacheKey, dataVersion);
                foreach (var interval in intervals)
                {
                    if (objectCache != null && objectCache.TryGet(ObjectKey(cacheId, interval), out byte[] cached) && cached != null)
                    {
                        fUpdateResult(interval, cached);
                        continue;
                    }
                    foreach (var piece in SplitByChunks(interval))
                    {
                        var chunk = new CacheChunkFile(Config, cacheId, ChunkId(piece.Start));
                        var gaps = IntervalsListTools.IntervalMinusIntervalsLists(piece, new List<Interval>(chunk.GetChunkIntervals()));
                        missing.AddRange(gaps);
                        foreach (var stored in IntervalsListTools.IntervalMinusIntervalsLists(piece, new List<Interval>(gaps)))
                        {
                            var data = chunk.ReadData(stored);
                            if (data.Length == stored.Length)
                                fUpdateResult(stored, data);
                            else
                                corrupted.Add(stored);
                        }
                    }
                }
            }
            // Gaps that touch across chunk files are asked for as one interval.
            IntervalsListTools.JoinJointIntervals(missing);
            if (missing.Count > 0)
                fMissingIntervals(missing);
            if (corrupted.Count > 0)
                fCorruptedIntervals(corrupted);
        }

        /// <summary>
        /// Data shorter than the interval (the end of a sequence) is saved for the positions it
        /// covers.
        /// </summary>
        public void SaveInterval(string cacheKey, Interval interval, byte[] data, ulong dataVersion = 0)
        {
            if (data == null || data.Length == 0)
                return;
            var start = interval.Left;
            var saved = new Interval(start, Math.Min(interval.Right, start + data.Length - 1));
            lock (syncRoot)
            {
                var cacheId = GetCacheId(cacheKey, dataVersion);
                var objectCache = Config.EnableObjectCache ? HighPriorityObjectCache : null;
                if (objectCache != null && data.Length <= Config.MaxMemoryObjectSizeMb * 1024L * 1024L)
                    objectCache.Set(ObjectKey(cacheId, interval), data);
                foreach (var piece in SplitByChunks(saved))
                {
                    var chunk = new CacheChunkFile(Config, cacheId, ChunkId(piece.Start));
                    chunk.WriteData(piece, data, piece.Start - start);
                }
            }
        }

        /// <summary>
        /// Deletes the folders of every cache key; the keys keep their ids.
        /// </summary>
        public void DeleteAllData()
        {
            lock (syncRoot)
            {
                if (!Directory.Exists(Config.CacheRootDirectory))
                    return;
                foreach (var dir in Directory.GetDirectories(Config.CacheRootDirectory, "cache_*"))
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch (Exception ex)
                    {
                        Config.Logger.LogError("Error deleting cache directory " + dir, ex);
                    }
                }
            }
        }

        private int GetCacheId(string cacheKey, ulong dataVersion)
        {
            return (int) keysManager.GetCacheIDByKey(dataVersion == 0 ? cacheKey : cacheKey + "#" + dataVersion);
        }

        private static string ObjectKey(int cacheId, Interval interval)
        {
            return "TreeFileCache/" + cacheId + "/" + interval.Left + "-" + interval.Right;
        }

        private uint ChunkId(int position)
        {
            return (uint) (position / Config.ElementsInChunk);
        }

        /// <summary>
        /// The parts of the interval that fall in each chunk, in order.
        /// </summary>
        private IEnumerable<Interval> SplitByChunks(Interval interval)
        {
            for (var start = interval.Left; start <= interval.Right;)
            {
                var chunkEnd = Config.GetIntervalForChunkID(ChunkId(start)).End;
                var end = Math.Min(chunkEnd, interval.Right);
                yield return new Interval(start, end);
                start = end + 1;
            }
        }
    }
}
