/*
 * Maps string keys to integer cache IDs, where an ID is the key's position in an in-memory list
 * that is mirrored to a binary file. The constructor loads the file as an Int32 count followed by
 * that many length-prefixed strings. GetCacheIDByKey rewrites the whole file in the same layout
 * whenever it appends a key. Entries are only appended, so an ID stays tied to its key while the
 * file keeps its order.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

using Qualara.IO;

namespace EvtaTo.DnaSequenceCache
{
    // Thread safe Manager to store and regenerate int CacheIDs with string key.
    public sealed class CacheKeysManager
    {
        private readonly object         lockObject = new object();
        private readonly Collection<string> _cacheIdCollection;

        private string _cacheKeyCollectionFullFileName;

        private readonly IErrorLogger _logger;

        public CacheKeysManager(string fullFileName, IErrorLogger logger)
        {
            _cacheIdCollection = new Collection<string>();
            _cacheKeyCollectionFullFileName = fullFileName;
            _logger = logger;

            if (File.Exists(_cacheKeyCollectionFullFileName))
            {
                try
                {
                    using (var fs = File.OpenRead(_cacheKeyCollectionFullFileName))
                    using (var br = new BinaryReader(fs))
                    {
                        // If the file is truncated or malformed, the exception is logged and the
                        // keys read before it stay loaded.
                        var count = br.ReadInt32();
                        for (var i = 0; i < count; i++)
                        {
                            _cacheIdCollection.Add(br.ReadString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error read chache IDs collection from file " + _cacheKeyCollectionFullFileName, ex);
                }
            }
        }

        /// <summary>
        /// Gets int ID from key string value.
        /// If key does not exist store new.
        /// Thread safe.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public long GetCacheIDByKey(string key)
        {
            if (key == null)
            {
                // Null and the empty string share one ID.
                key = "";
            }
            var cacheId = 0;

            lock (lockObject)
            {
                // This is a linear search, so lookup cost grows with the number of keys.
                cacheId = _cacheIdCollection.IndexOf(key);
                if (cacheId == -1)
                {
                    _cacheIdCollection.Add(key);
                    // The new key takes the next index, so with two keys already stored it gets ID
                    // 2.
                    cacheId = _cacheIdCollection.Count - 1;
                    try
                    {
                        // File.Create truncates the file, so the full list is rewritten for each
                        // new key. A write failure is only logged, and the new ID stays in memory.
                        using (var fs = File.Create(_cacheKeyCollectionFullFileName))
                        using (var bw = new BinaryWriter(fs))
                        {
                            bw.Write(_cacheIdCollection.Count);
                            for (var i = 0; i < _cacheIdCollection.Count; i++)
                            {
                                bw.Write(_cacheIdCollection[i]);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("Error write chache IDs collection to file " + _cacheKeyCollectionFullFileName,ex);
                    }
                }
            }
            return cacheId;
        }
    }
}
