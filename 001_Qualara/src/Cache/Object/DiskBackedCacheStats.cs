/*
 * Reports cache figures. Each nullable count stays null until set, and category versions pair
 * category names with numbers.
 */
using System;
using System.Collections.Generic;

namespace Qualara.Cache.Object
{
    public class DiskBackedCacheStats
    {
        public long? DiskUsageBytes { get; set; }

        public long? WastedSpaceBytes { get; set; }

        public int? EntryCount { get; set; }

        public ICollection<KeyValuePair<string, long>> CategoryVersions { get; set; }
    }
}
