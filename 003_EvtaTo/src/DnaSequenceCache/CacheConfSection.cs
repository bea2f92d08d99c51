/*
 * Declares the configuration section that describes a disk cache for DNA sequence data. Each
 * property reads and writes the base class's keyed attribute store under its attribute name, and
 * an absent attribute yields the declared default. CacheConfigUtils.ReadConfigSection turns the
 * section into a TreeFilesCacheConfig, scaling megabytes and kilobytes to bytes.
 */
using System.Configuration;

using Qualara.IO.Compression;
using JetBrains.Annotations;

namespace EvtaTo.DnaSequenceCache
{
    [UsedImplicitly]public class CacheConfSection : ConfigurationSection
    {

        /// <summary>
        /// When false, ReadConfigSection returns null and no cache configuration is built.
        /// </summary>
        [ConfigurationProperty("Enabled", DefaultValue = true, IsRequired = false)]
        public bool Enabled
        {
            get { return (bool)this["Enabled"]; }
            set { this["Enabled"] = value; }
        }

        /// <summary>
        /// ReadConfigSection expands a "{TEMP}" token in this value. A relative value resolves
        /// against the process's current directory.
        /// </summary>
        [ConfigurationProperty("CacheDirectory", DefaultValue = "dna_cache/", IsRequired = false)]
        public string CacheDirectory
        {
            get { return (string)this["CacheDirectory"]; }
            set { this["CacheDirectory"] = value; }
        }

        /// <summary>
        /// The default is boxed as long because the getter unboxes with (long). A boxed int default
        /// would throw InvalidCastException on read.
        /// </summary>
        [ConfigurationProperty("MaxSizeOnDiskMb", DefaultValue = (long)1024, IsRequired = false)]
        public long MaxSizeOnDiskMb
        {
            get { return (long)this["MaxSizeOnDiskMb"]; }
            set { this["MaxSizeOnDiskMb"] = value; }
        }

        /// <summary>
        /// ReadConfigSection multiplies this by 1024 and passes it on as the element count per
        /// chunk, so the default 2048 gives 2,097,152 elements.
        /// </summary>
        [ConfigurationProperty("ChunkFileSizeKb", DefaultValue = 2048, IsRequired = false)]
        public int ChunkFileSizeKb
        {
            get { return (int)this["ChunkFileSizeKb"]; }
            set { this["ChunkFileSizeKb"] = value; }
        }

        [ConfigurationProperty("MaxFilesInDir", DefaultValue = 100, IsRequired = false)]
        public int MaxFilesInDir
        {
            get { return (int)this["MaxFilesInDir"]; }
            set { this["MaxFilesInDir"] = value; }
        }

        /// <summary>
        /// A value of 0 puts chunk files directly in the cache folder, 1 adds one subfolder level,
        /// and 2 or more add two.
        /// </summary>
        [ConfigurationProperty("TreeFoldersDepth", DefaultValue = 1, IsRequired = false)]
        public int TreeFoldersDepth
        {
            get { return (int)this["TreeFoldersDepth"]; }
            set { this["TreeFoldersDepth"] = value; }
        }

        [ConfigurationProperty("CompressionMode", DefaultValue = DnaCompressionType.Default, IsRequired = false)]
        public DnaCompressionType CompressionMode
        {
            get { return (DnaCompressionType)this["CompressionMode"]; }
            set { this["CompressionMode"] = value; }
        }

        [ConfigurationProperty("MaxMemoryObjectSizeMb", DefaultValue = 2, IsRequired = false)]
        public int MaxMemoryObjectSizeMb
        {
            get { return (int)this["MaxMemoryObjectSizeMb"]; }
            set { this["MaxMemoryObjectSizeMb"] = value; }
        }

        [ConfigurationProperty("EnableObjectCache", DefaultValue = false, IsRequired = false)]
        public bool EnableObjectCache
        {
            get { return (bool)this["EnableObjectCache"]; }
            set { this["EnableObjectCache"] = value; }
        }


        [ConfigurationProperty("AggressiveFlush", DefaultValue = true, IsRequired = false)]
        public bool AggressiveFlush
        {
            get { return (bool)this["AggressiveFlush"]; }
            set { this["AggressiveFlush"] = value; }
        }
    }
}
