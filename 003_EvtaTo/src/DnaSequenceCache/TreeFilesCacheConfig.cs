/*
 * Holds the settings of the chunked disk cache and builds them from the application configuration.
 * The constructor keeps the field defaults when the folder size or chunk size is not positive or
 * the depth is negative, then creates a CacheDirectoryManager bound to this instance.
 * CacheConfigUtils reads the DiskCacheSettings section and returns null when it is missing,
 * disabled or unreadable, so callers must handle a null configuration.
 */
using System;

using Qualara.Common;
using Qualara.IO;
using Qualara.IO.Compression;

namespace EvtaTo.DnaSequenceCache
{
    public class TreeFilesCacheConfig
    {
        public readonly string CacheKeysCollectionFileName = "cacheKeyCollection.bin";
        public readonly string ChunksDataFileName          = "sequences_data.dat";

        /// <summary>
        /// CacheDirectoryManager also uses this value as the modulus for subfolder numbers.
        /// </summary>
        public readonly int  MaxFilesInFolder     = 100; // default value
        public readonly int  TreeFoldersDepth     = 1;   // every subdir contains 100 files and up to 100 subdirs
        /// <summary>
        /// Readonly field initializers run before the constructor body, which may replace these
        /// defaults.
        /// </summary>
        public readonly int  ElementsInChunk      = 1000000; // chunk file size is compressed version does not exceed 300Kb (for non random DNA sequences). Usually close to 100Kb

        public readonly string CacheRootDirectory = "cache/"; // cache/cache_XXXXXXXXX/100/|/cache_XXXXXXXXX.chunk
                                                              // cache/cache_XXXXXXXXX/100/034/cache_XXXXXXXXX.chunk

        public CacheDirectoryManager DirectoryManager;

        public DnaCompressionType SaveDataCompressionType;

        public long MaxCacheSizeOnDisk;
        public int  MaxMemoryObjectSizeMb = 1;

        public IErrorLogger Logger;
        public bool         EnableObjectCache;

        public TreeFilesCacheConfig(long maxCacheSizeOnDisk, string cacheRootDirectory = "cache/", int elementsInChunk = 1000000, int maxFilesInFolder = 100, int treeFoldersDepth = 1, DnaCompressionType compressionType = DnaCompressionType.SingleByte, int maxMemoryObjectSizeMb = 1, IErrorLogger errorLogger = null)
        {
            CacheRootDirectory = cacheRootDirectory;
            MaxCacheSizeOnDisk = maxCacheSizeOnDisk;
            if (maxFilesInFolder > 0)
            {
                MaxFilesInFolder = maxFilesInFolder;
            }
            if (treeFoldersDepth >= 0)
            {
                TreeFoldersDepth = treeFoldersDepth;
            }
            if (elementsInChunk > 0)
            {
                ElementsInChunk = elementsInChunk;
            }

            // The manager reads Logger only when it first builds a path, so assigning Logger after
            // this line is still seen by it.
            DirectoryManager = new CacheDirectoryManager(this);
            Logger = errorLogger ?? new ConsoleErrorLogger();
            SaveDataCompressionType = compressionType;
            MaxMemoryObjectSizeMb = maxMemoryObjectSizeMb;
        }

        /// <summary>
        /// Gets the interval filled by chunk with specified ID
        /// </summary>
        /// <param name="chunkID"></param>
        /// <returns></returns>
        public Interval GetIntervalForChunkID(uint chunkID)
        {
            var interval = new Interval();
            interval.Set(0, 0);
            // Chunk 2 with 1,000,000 elements spans elements 2,000,000 to 2,999,999, and End is
            // inclusive.
            interval.Start = (int) chunkID * ElementsInChunk;
            interval.End = interval.Start + ElementsInChunk - 1;
            return interval;
        }
    }

    public static class CacheConfigUtils
    {
        public const string DEFAULT_SECTION_NAME = "DiskCacheSettings";

        public static TreeFilesCacheConfig ReadConfigSection(CacheConfSection section, IErrorLogger logger, bool enableObjectCache = true)
        {
            if (section == null || !section.Enabled)
            {
                return null;
            }

            // A missing directory falls back to a dna_cache folder under the {TEMP} token, which
            // the next line expands.
            var cacheDirectory = section.CacheDirectory ?? "{TEMP}\\dna_cache";
            cacheDirectory = QualaraUtil.ExpandTempFileName(cacheDirectory, "{TEMP}");

            // The default 1024 MB becomes 1,073,741,824 bytes. ChunkFileSizeKb times 1024 becomes
            // the element count per chunk.
            return new TreeFilesCacheConfig(
            section.MaxSizeOnDiskMb * 1024L * 1024L,
            cacheDirectory,
            section.ChunkFileSizeKb * 1024,
            section.MaxFilesInDir,
            section.TreeFoldersDepth,
            section.CompressionMode,
            section.MaxMemoryObjectSizeMb,
            logger
            ) {
                EnableObjectCache = false // force it disabled for now
            };
        }

        public static TreeFilesCacheConfig ReadConfigSection(IErrorLogger logger=null, bool enableObjectCache=true)
        {
            try
            {
                // The as cast yields null when the section is absent or of another type, and the
                // overload above then returns null.
                var section = System.Configuration.ConfigurationManager.GetSection(DEFAULT_SECTION_NAME) as CacheConfSection;
                return ReadConfigSection(section,logger,enableObjectCache);
            }
            catch (Exception ex)
            {
                string err = "Error reading config section \"DiskCacheSettings\"";
                if (logger != null)
                {
                    logger.LogError(err, ex);
                }
                // The error is traced whether or not a logger was supplied.
                System.Diagnostics.Trace.TraceError(err + " " + ex.Message + "\n" + ex.StackTrace);

            }
            return null;
        }
    }
}
