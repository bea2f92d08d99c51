/*
 * Binds the cache's settings from an application configuration section through the base indexer,
 * one attribute per property. Enabled defaults to false, MaxSizeOnDiskMb to 1024 (equal to the 1
 * GiB byte default elsewhere) and MaxEntryCount to 100000. CacheDirectory has no default value.
 */
using System.Configuration;

namespace Qualara.Cache.Object
{
    public class DiskBackedCacheConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("Enabled", DefaultValue = false)]
        public bool Enabled
        {
            get { return (bool) base["Enabled"]; }
            set { base["Enabled"] = value; }
        }

        [ConfigurationProperty("CacheDirectory")]
        public string CacheDirectory
        {
            get { return (string) base["CacheDirectory"]; }
            set { base["CacheDirectory"] = value; }
        }

        /// <summary>
        /// This value is in megabytes, whereas DiskBackedCacheConfig counts bytes, so callers
        /// converting between them multiply by 1048576.
        /// </summary>
        [ConfigurationProperty("MaxSizeOnDiskMb", DefaultValue = 1024)]
        public int MaxSizeOnDiskMb
        {
            get { return (int) base["MaxSizeOnDiskMb"]; }
            set { base["MaxSizeOnDiskMb"] = value; }
        }

        [ConfigurationProperty("MaxEntryCount", DefaultValue = 100000)]
        public int MaxEntryCount
        {
            get { return (int) base["MaxEntryCount"]; }
            set { base["MaxEntryCount"] = value; }
        }
    }
}
