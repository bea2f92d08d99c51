/*
 * Builds and caches one handler per StorageInfo, using a generator registered for each StorageType
 * and, when set, a StorageMapping that rewrites the info before generation. Lookups first read the
 * cache without locking. The cache dictionary is never changed in place, only replaced by a copy
 * under writeLock, so an unlocked reader always sees a complete dictionary. The mapping can be set
 * only while the cache is still empty.
 */
using System;
using System.Collections.Generic;

using JetBrains.Annotations;

namespace NorveRel.Storage
{
    public class StorageHandlerFactory<TStorageHandler>
    {
        public delegate TStorageHandler StorageHandlerGenerator(StorageInfo storage);

        private readonly object writeLock = new object();
        private StorageMapping mapping;
        private IDictionary<StorageInfo, TStorageHandler> handlers = new Dictionary<StorageInfo, TStorageHandler>();
        /// <summary>
        /// At most one generator per type; a second registration for the same type throws.
        /// </summary>
        private readonly IDictionary<StorageType, StorageHandlerGenerator> generators = new Dictionary<StorageType, StorageHandlerGenerator>();
        public StorageMapping StorageMapping
        {
            get
            {
                return mapping;
            }
            set
            {
                lock (writeLock)
                {
                    // After any handler exists, a new mapping would conflict with handlers cached
                    // under the old one.
                    if (handlers.Count > 0)
                        throw new InvalidOperationException("Cannot change StorageMapping property after first call to GetStorageHandler method");
                }
                mapping = value;
            }
        }

        public void RegisterStorage(StorageType storageType, [NotNull] StorageHandlerGenerator generator)
        {
            lock (writeLock)
            {
                if (generators.ContainsKey(storageType))
                    throw new ArgumentException("A storage generator has already been registered for storage type " + storageType, "storageType");

                generators[storageType] = generator;
            }
        }

        public TStorageHandler GetStorageHandler([NotNull] StorageInfo storageInfo)
        {
            TStorageHandler storageHandler;
            // The cache is keyed by the storage info as passed in, and a new handler is stored
            // under that same info, so a remapped key hits this check after the first call.
            if (!handlers.TryGetValue(storageInfo, out storageHandler))
            {
                lock (writeLock)
                {
                    // Checked again under the lock, because another thread may have added this key
                    // since the unlocked read.
                    if (!handlers.TryGetValue(storageInfo, out storageHandler))
                    {
                        StorageHandlerGenerator generator;
                        if (!generators.TryGetValue(storageInfo.StorageType, out generator))
                            throw new ArgumentException("No generator was registered for storage type " + storageInfo.StorageType, "storageInfo");

                        // The cache key stays the requested info. With a rule mapping config "a"
                        // to "b", the generator receives "b" but the handler is cached under "a".
                        // Equality is case-sensitive while mapping ignores case, so "a" and "A"
                        // get separate handlers.
                        StorageInfo requestedInfo = storageInfo;
                        if (mapping != null)
                            storageInfo = mapping.Map(storageInfo);

                        storageHandler = generator(storageInfo);
                        if (storageHandler == null)
                            throw new ArgumentException("The generator for storage type " + storageInfo.StorageType + " cannot handle the specific storage info " + storageInfo, "storageInfo");

                        // Copy-on-write: the new dictionary is filled before it is published, so
                        // no reader sees a half-updated cache.
                        var newHandlers = new Dictionary<StorageInfo, TStorageHandler>(handlers);
                        newHandlers[requestedInfo] = storageHandler;
                        handlers = newHandlers;
                    }
                }
            }
            return storageHandler;
        }
    }
}
