/*
 * Builds file-system paths for cached chunk files under the configured root. A path has a folder
 * per cache ID, zero to two levels of subfolders picked from the chunk ID, and a file name taken
 * from the chunk's first element or its ID. Every public method calls init first, directly or
 * through the others, and init creates the root directory once per instance. TreeFilesCacheConfig
 * creates this manager and passes itself, so both share one set of settings.
 */
using System;
using System.IO;

using Qualara.Common;

namespace EvtaTo.DnaSequenceCache
{
    public class CacheDirectoryManager
    {
        private readonly object lockObject = new object();
       
        private TreeFilesCacheConfig _config;

        /// <summary>
        /// The flag is set before the directory is created, so a failed creation is logged once and
        /// never retried by this instance.
        /// </summary>
        private bool _inited;

        public CacheDirectoryManager(TreeFilesCacheConfig config)
        {
            _config = config;
        }

        private void init()
        {
            // This is an unlocked fast path. The check is repeated under the lock so that only one
            // thread attempts the creation.
            if (_inited) return;
            lock (lockObject)
            {
                if (!_inited)
                {
                    _inited = true;
                    try
                    {
                        if (!Directory.Exists(_config.CacheRootDirectory))
                        {
                            Directory.CreateDirectory(_config.CacheRootDirectory);
                        }
                    }
                    catch (Exception ex)
                    {
                        _config.Logger.LogError("Error: Unable to create cache root directory " + _config.CacheRootDirectory, ex);
                    }
                }
            }
        }

        public string GetPathForCacheByCacheID(int cacheID)
        {
            init();
            // Cache ID 42 gives "cache_000000042/" under the root.
            return Path.Combine(_config.CacheRootDirectory,string.Format("cache_{0:D9}/", cacheID));
        }

        public string GetFileNameForChunkID(uint chunkID, bool fileNameFromChunkID = false)
        {
            init();
            Interval chunkInterval = _config.GetIntervalForChunkID(chunkID);
            // With 1,000,000 elements per chunk, chunk 3 starts at element 3,000,000 and is named
            // "0003000000.chunk". When the flag is set it is named "id_0000000003.chunk".
            var fileName = fileNameFromChunkID? string.Format("id_{0:D10}.chunk", chunkID) : string.Format("{0:D10}.chunk", chunkInterval.Start);
            return fileName;
        }

        /// <summary>
        /// Returns path for chunkID inside cache root direcotory.
        /// Ex: chunkID = 1235, MaxFilesInFolder = 10
        ///  - TreeFoldersDepth = 0 => ""
        ///  - TreeFoldersDepth = 1 => "003/"
        ///  - TreeFoldersDepth >= 2 => "002/003/"
        /// </summary>
        /// <param name="chunkID"></param>
        /// <returns></returns>
        public string GetPathForChunkIDInCache(uint chunkID)
        {
            init();
            var subPath = "";
            // With 100 files per folder, chunk 12345 gives dirNum 123 % 100 = 23. At depth 2 the
            // top folder is 1 % 100 = 1, so the path is "001/023/". Runs of MaxFilesInFolder
            // consecutive chunk IDs share one folder.
            var dirNum = chunkID / _config.MaxFilesInFolder % _config.MaxFilesInFolder;
            if (_config.TreeFoldersDepth >= 2)//adding |xy
            {
                var x = chunkID / _config.MaxFilesInFolder / _config.MaxFilesInFolder % _config.MaxFilesInFolder;
                subPath = string.Format("{0:D3}/{1:D3}/", x, dirNum);
            }
            else if (_config.TreeFoldersDepth == 1)
            {
                subPath = string.Format("{0:D3}/", dirNum);
            }
            return subPath;
        }

        public string GetFullFileNameForChunkID(int cacheID, uint chunkID, bool fileNameFromChunkID = false)
        {
            // Path.Combine skips the empty subfolder part produced at depth 0.
            return Path.Combine(GetPathForCacheByCacheID(cacheID),
                                GetPathForChunkIDInCache(chunkID),
                                GetFileNameForChunkID(chunkID, fileNameFromChunkID));
        }


        public string GetFileNameForChunksData()
        {
            init();
            return Path.Combine(_config.CacheRootDirectory, _config.ChunksDataFileName);
        }
    }
}
