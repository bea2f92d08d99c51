/*
 * Keeps a size-bounded cache as a list of generation dictionaries. The dictionary at index 0 takes
 * every write, and older ones sit behind it. When the front dictionary is full, AddNewEntry puts a
 * new empty one at the front and drops dictionaries from the end until the active size fits
 * SizeLimit. A read searches newest to oldest, and a hit in an older dictionary is copied to the
 * front, so recently read entries outlive the tail being dropped. Writes and list swaps run under
 * addLocker, while reads walk the current list reference without a lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Qualara.Cache
{
    public class SizeLimitedCache
    {
        /// <summary>
        /// Bound on the summed active size of all dictionaries, checked in AddNewEntry before each
        /// add.
        /// </summary>
        public readonly long SizeLimit;

        /// <summary>
        /// Each dictionary may hold 30% of SizeLimit; for example, SizeLimit 1000 gives 300, and an
        /// entry of size 301 makes AddNewEntry throw.
        /// </summary>
        private const float SINGLE_DICTIONARY_LIMIT_PART = 0.3f;
        /// <summary>
        /// Once this many dictionaries exist, the oldest (last) one is dropped before a new front
        /// is inserted.
        /// </summary>
        private const int DICTIONARIES_MAX_NUM = 100;

        private readonly long sizeLimitPerDictionary;
        private readonly int itemLimitPerDictionary;
        /// <summary>
        /// Index 0 is the newest dictionary and receives all adds. The list is never changed in
        /// place: FlushAll and AddNewEntry assign a new list, so a reader's foreach over the old
        /// reference is not disturbed.
        /// </summary>
        private IList<CacheDictionary> dictionariesList;

        /// <summary>
        /// Public counters updated with Interlocked on successful gets and sets; FlushAll resets
        /// them with plain writes outside the lock.
        /// </summary>
        public int TotalSuccessfulGetNumber;
        public long TotalSuccessfulGetSize;
        public int TotalSetNumber;
        public long TotalSetSize;

        /// <summary>
        /// Sums ActiveCount, which excludes entries marked removed after being copied to the front,
        /// even though they are still stored.
        /// </summary>
        public long ActiveItemsCount {
            get { return dictionariesList.Sum(d => d.ActiveCount); }
        }

        public long ActiveSize {
            get { return dictionariesList.Sum(d => d.ActiveSize); }
        }

        private readonly object addLocker = new object();
        private readonly object statLocker = new object();

        /// <summary>
        /// The item limit applies to each dictionary, not to the whole cache.
        /// </summary>
        public SizeLimitedCache(long sizeLimit, int itemLimitPerDictionary = 10000000)
        {
            SizeLimit = sizeLimit;
            sizeLimitPerDictionary = (long)(SizeLimit * SINGLE_DICTIONARY_LIMIT_PART);
            this.itemLimitPerDictionary = itemLimitPerDictionary;

            // Creates the first dictionary, so dictionariesList[0] exists before any Set or
            // TryGet.
            FlushAll();
        }

        public void FlushAll()
        {
            lock (addLocker)
            {
                dictionariesList = new List<CacheDictionary>(DICTIONARIES_MAX_NUM) {
                    new CacheDictionary(sizeLimitPerDictionary, itemLimitPerDictionary) };
            }

            TotalSuccessfulGetSize = 0;
            TotalSuccessfulGetNumber = 0;
            TotalSetSize = 0;
            TotalSetNumber = 0;
        }

        /// <summary>
        /// Size is taken as given and not measured; without creationDate, the entry is stamped with
        /// the current UTC time.
        /// </summary>
        public void Set(string key, object value, long size, DateTime? creationDate = null)
        {
            Set(key, creationDate.HasValue ?
                new CacheEntryWithSize(value, size, creationDate.Value) :
                new CacheEntryWithSize(value, size));
        }

        /// <summary>
        /// The entry size is the array length.
        /// </summary>
        public void Set(string key, byte[] bytes, DateTime? creationDate = null)
        {
            Set(key, creationDate.HasValue ?
                new CacheEntryWithSize(bytes, creationDate.Value) :
                new CacheEntryWithSize(bytes));
        }

        /// <summary>
        /// Entries created before minCreationDate count as misses; the statistics grow only on
        /// hits.
        /// </summary>
        public bool TryGet(string key, out object value, DateTime? minCreationDate = null)
        {
            bool successfullyGotten = TryGet(key, out CacheEntryWithSize entry, minCreationDate);
            value = successfullyGotten ? entry.Data : null;

            if (successfullyGotten)
            {
                Interlocked.Increment(ref TotalSuccessfulGetNumber);
                Interlocked.Add(ref TotalSuccessfulGetSize, entry.Size);
            }

            return successfullyGotten;
        }

        public override string ToString()
        {
            return string.Format("Total 'active' items:{0}, Total 'active' size:{1}; "
                + "Stats: TotalSuccessfulGetNumber {2}, TotalSuccessfulGetSize {3}, TotalSetNumber {4}, TotalSetSize {5}",
                ActiveItemsCount, ActiveSize,
                TotalSuccessfulGetNumber, TotalSuccessfulGetSize, TotalSetNumber, TotalSetSize);
        }

        /// <summary>
        /// Passes overwrite=true, so a key already in the front dictionary is replaced. A copy in
        /// an older dictionary stays, but lookups reach the front first. The counters grow whenever
        /// AddNewEntry returns, which with overwrite is whenever it does not throw.
        /// </summary>
        private void Set(string key, CacheEntryWithSize entry)
        {
            lock (addLocker)
            {
                if (AddNewEntry(key, entry, true))
                {
                    Interlocked.Increment(ref TotalSetNumber);
                    Interlocked.Add(ref TotalSetSize, entry.Size);
                }
            }
        }

        private bool TryGet(string key, out CacheEntryWithSize value, DateTime? minCreationDate = null)
        {
            // Returns the first match from newest to oldest, along with the dictionary that holds
            // it.
            CacheEntryWithSize entry = GetFromDictionaries(key, out CacheDictionary dictionary);

            // A stale entry is treated as absent and left where it is.
            if (entry == null || minCreationDate.HasValue && entry.CreationDate < minCreationDate.Value)
            {
                value = null;
                return false;
            }

            value = entry;

            // Trying to add entry to main dictionary to move LRU entries to the list end

            if (dictionariesList[0] != dictionary)
            {
                // Promotion goes through AddNewEntry, so a read can itself start a new dictionary
                // and drop old ones.
                lock (addLocker)
                {
                    // The front is re-checked under the lock, so a value put there meanwhile is
                    // kept. Only when the copy is added does the old dictionary's active count and
                    // size shrink; its data stays stored there.
                    if (!dictionariesList[0].Contains(key) && AddNewEntry(key, value))
                        dictionary?.MarkAsRemoved(key, value);
                }
            }

            return true;
        }

        /// <summary>
        /// On a miss, both the result and dictionary are null.
        /// </summary>
        private CacheEntryWithSize GetFromDictionaries(string key, out CacheDictionary dictionary)
        {
            foreach (CacheDictionary d in dictionariesList)
            {
                if (d.TryGet(key, out CacheEntryWithSize value))
                {
                    dictionary = d;
                    return value;
                }
            }

            dictionary = null;
            return null;
        }

        //Not thread-safe, synchronization should be on the outer level!!!!
        private bool AddNewEntry(string key, CacheEntryWithSize newEntry, bool overwrite = false)
        {
            // Checked before anything changes, so an oversized entry leaves the cache untouched.
            if (newEntry.Size > sizeLimitPerDictionary)
            {
                throw new Exception(string.Format(
                    "Failed to add entry, because its size is more than limit for one cache " +
                    "dictionary ({0} vs limit {1})", newEntry.Size, sizeLimitPerDictionary));
            }

            // Changes go to a copy, which replaces dictionariesList only at the end.
            List<CacheDictionary> newDictionariesList = dictionariesList.ToList();

            // Adding new dictionary to the list if current dictionary is overfilled and resplace dictionary list
            bool dictionariesChanged = false;
            if (!dictionariesList[0].CanAdd(newEntry))
            {
                int count = newDictionariesList.Count;
                // At the cap, the oldest dictionary is dropped so the count stays at most
                // DICTIONARIES_MAX_NUM.
                if (count == DICTIONARIES_MAX_NUM)
                {
                    newDictionariesList.RemoveAt(count - 1);
                }

                newDictionariesList.Insert(0, new CacheDictionary(sizeLimitPerDictionary, itemLimitPerDictionary));
                // The size was already checked, so this fails only when itemLimitPerDictionary is
                // zero or less.
                if (!newDictionariesList[0].CanAdd(newEntry))
                    throw new Exception("Can't add item to newly created dictionary");

                dictionariesChanged = true;
            }

            // Remove dictionaries in case of current cache is overfilled (removing LRU)
            long activeSize = newDictionariesList.Sum(d => d.ActiveSize);
            // Drops the oldest dictionaries but never the front one. Example: SizeLimit 1000 with
            // active sizes [250,300,300,150] and an entry of 80. The front cannot take 80, so an
            // empty front is inserted. The sum is 1000, and 1000+80 exceeds the limit, so 150 is
            // dropped, giving 850+80=930, which fits.
            while (activeSize + newEntry.Size > SizeLimit && newDictionariesList.Count > 1)
            {
                long removedDictionarySize = newDictionariesList[newDictionariesList.Count - 1].ActiveSize;
                activeSize -= removedDictionarySize;
                newDictionariesList.RemoveAt(newDictionariesList.Count - 1);
                dictionariesChanged = true;
            }

            if (dictionariesChanged)
                dictionariesList = newDictionariesList;

            // Try to remove old item and add new
            if (overwrite)
            {
                // Set counts a key new to this dictionary and, for a replaced key, adjusts
                // ActiveSize by the difference in size.
                dictionariesList[0].Set(key, newEntry);
                return true;
            }

            // Returns false and keeps the stored value when the key is already in the front
            // dictionary.
            return dictionariesList[0].TryAdd(key, newEntry);
        }

        /// <summary>
        /// Wraps a ConcurrentDictionary with counters. ActiveCount and ActiveSize change with plain
        /// arithmetic, and every change shown happens under the outer addLocker.
        /// </summary>
        private class CacheDictionary
        {
            public int ActiveCount { get; private set; }
            public long ActiveSize { get; private set; }

            private readonly long entriesSizeLimit;
            private readonly int maxItemsNum;
            private readonly ConcurrentDictionary<string, CacheEntryWithSize> dictionary;

            public CacheDictionary(long entriesSizeLimit, int maxItemsNum)
            {
                this.entriesSizeLimit = entriesSizeLimit;
                this.maxItemsNum = maxItemsNum;

                dictionary = new ConcurrentDictionary<string, CacheEntryWithSize>();
            }

            public bool TryGet(string key, out CacheEntryWithSize value)
            {
                return dictionary.TryGetValue(key, out value);
            }

            public bool Contains(string key)
            {
                return dictionary.ContainsKey(key);
            }

            public bool TryAdd(string key, CacheEntryWithSize value)
            {
                bool addSuccessful = dictionary.TryAdd(key, value);
                if (addSuccessful)
                {
                    ++ActiveCount;
                    ActiveSize += value.Size;
                }

                return addSuccessful;
            }

            public void Set(string key, CacheEntryWithSize value)
            {
                if (dictionary.TryGetValue(key, out CacheEntryWithSize oldValue))
                {
                    ActiveSize += value.Size - oldValue.Size;
                }
                else
                {
                    ++ActiveCount;
                    ActiveSize += value.Size;
                }

                dictionary[key] = value;
            }

            public bool CanAdd(CacheEntryWithSize value)
            {
                // The item limit counts all stored keys, including ones marked removed, while the
                // size limit uses only ActiveSize.
                if (dictionary.Count >= maxItemsNum) return false;
                if (ActiveSize + value.Size > entriesSizeLimit) return false;

                return true;
            }

            public void MarkAsRemoved(string key, CacheEntryWithSize value)
            {
                // Only the counters change; the entry stays in the dictionary and can still be
                // found there.
                ActiveSize -= value.Size;
                --ActiveCount;
            }

            public override string ToString()
            {
                return string.Format(
                    "Active items num:{0}, Active size:{1} ('brutto' items num: {2}, size:{3})",
                    ActiveCount, ActiveSize, dictionary.Count, dictionary.Sum(x => x.Value.Size));
            }
        }

        /// <summary>
        /// Immutable entry. Size drives every limit and counter, and CreationDate is compared with
        /// minCreationDate in TryGet.
        /// </summary>
        private class CacheEntryWithSize
        {
            public readonly long Size;
            public readonly object Data;
            public readonly DateTime CreationDate;

            public CacheEntryWithSize(object data, long size)
                : this(data, size, DateTime.UtcNow)
            {
            }

            public CacheEntryWithSize(byte[] bytes)
                : this(bytes, bytes.Length)
            {
            }

            public CacheEntryWithSize(byte[] bytes, DateTime creationDate)
                : this(bytes, bytes.Length, creationDate)
            {
            }

            public CacheEntryWithSize(object data, long size, DateTime creationDate)
            {
                Size = size;
                Data = data;
                CreationDate = creationDate;
            }
        }
    }
}
