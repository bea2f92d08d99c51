/*
 * Gathers tuning settings for a disk-backed object cache, with defaults set in the constructor.
 * These are 1 GiB on disk (1024^3 bytes), 100000 entries, a seven-day expiration and 2 MiB of
 * memory overhead. Aggressive flush is on, primitives are not cached, the error limit is 10 and
 * wildcard category lookup is on. CacheFileName has no default and stays null.
 */
using System;

namespace Qualara.Cache.Object
{
    public class DiskBackedCacheConfig
    {
        public DiskBackedCacheConfig()
        {
            MaxDiskSizeBytes = 1073741824L;
            MaxEntryCount = 100000L;
            DefaultExpiration = TimeSpan.FromDays(7.0);
            MemoryOverheadBytes = 2097152L;
            AggressiveFlush = true;
            CachePrimitives = false;
            MaxErrorCount = 10;
            WildcardCategoryLookup = true;
        }

        public long MaxDiskSizeBytes { get; set; }

        public long MaxEntryCount { get; set; }

        public TimeSpan DefaultExpiration { get; set; }

        public long MemoryOverheadBytes { get; set; }

        public string CacheFileName { get; set; }

        public bool AggressiveFlush { get; set; }

        public bool CachePrimitives { get; set; }

        public int MaxErrorCount { get; set; }

        public bool WildcardCategoryLookup { get; set; }
    }
}
