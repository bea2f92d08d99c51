/*
 * Extension methods that register data-access objects and caches in a Funq container. Sequence
 * DAOs get a CachingSequenceDao with a TreeFileCache only when the disk cache section is
 * configured. RegisterCachingDnaSequenceDao relies on RegisterDiskDnaCache succeeding, and
 * RegisterDnaSequenceDao relies on both. RegisterSequenceStorage builds a SequenceDaoFactory whose
 * database, filesystem and S3 handlers each place generic DAOs ahead of the storage DAO and wrap
 * the result in the cache. RegisterObjectCache layers a DiskBackedCache over an in-memory object
 * cache when its section enables one.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Qualara.Cache;
using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.IO;
using NorveRel;
using NorveRel.Config;
using NorveRel.Sequence;
using NorveRel.Storage;
using EvtaTo.DnaSequenceCache;
using EvtaTo.Dao.S3;
using Funq;

namespace EvtaTo.IoC {
	public static class DaoUtils {

		/// <summary>
		/// File name joined to the configured cache directory to give the disk-backed object cache
		/// its path.
		/// </summary>
		private const string OBJECT_CACHE_FILE_NAME = "garvanor.object.cache";
		

		/// <summary>
		/// Registers all of the non-abstract NorveRel subclasses
		/// </summary>
		/// <param name="container"></param>
		/// <param name="logger"></param>
		/// <param name="assemblies">additional assemblies to search. The assembly containing NorveRel is always included</param>
		public static void RegisterDbDaos(this Container container, IErrorLogger logger = null,
										 params Assembly[] assemblies) {
			// The search includes abstract types and filters them out below, so only concrete
			// subclasses are auto-wired.
			var daoTypes = ReflectionUtils.GetAllSubclasses(typeof(CrsDbDao),
					/*incAbstract*/ true, logger, assemblies);
			container.RegisterAutoWiredTypes(daoTypes.Where(t => !t.IsAbstract));
		}

		internal static bool RegisterDiskDnaCache(this Container container,
		                                          IErrorLogger logger = null, bool enableObjectCache = true) {
			TreeFilesCacheConfig dnaCacheConfig = CacheConfigUtils.ReadConfigSection(logger, enableObjectCache);
			// A null config means no disk cache is configured. Nothing is registered, and false
			// tells callers to skip the caching layer.
			if (dnaCacheConfig != null) {
				// One TreeFileCache per container, built on first resolve.
				container.Register<TreeFileCache>(c => new TreeFileCache(dnaCacheConfig)).ReusedWithin(ReuseScope.Container);
				return true;
			}
			return false;
		}

		internal static bool RegisterCachingDnaSequenceDao<TDao>(this Container container, IErrorLogger logger=null, 
		                                                         bool enableObjectCache = true) where TDao: class, ISequenceDao {
			if (!RegisterDiskDnaCache(container, logger, enableObjectCache)) {
				return false;
			}
			// Wraps the container's TDao around the shared TreeFileCache.
			container.Register<ICachingSequenceDao>(c => new CachingSequenceDao {
				SequenceDao = c.Resolve<TDao>(),
				Cache = c.Resolve<TreeFileCache>()
			}).ReusedWithin(ReuseScope.Container);
			return true;
		}

		public static bool RegisterDnaSequenceDao<TDao>(this Container container, 
		                                        Func<Container, ICachingSequenceDao, ISequenceDao, ISequenceDao> wrapChain = null,
		                                        IErrorLogger logger=null, bool enableObjectCache = true) where TDao: class, ISequenceDao {
			if (!RegisterCachingDnaSequenceDao<TDao>(container, logger, enableObjectCache)) {
				// With no disk cache, ISequenceDao resolves straight to TDao and the method
				// returns false.
				container.Register<ISequenceDao>(c => c.Resolve<TDao>());
				return false;
			}
			container.Register<ISequenceDao>(
				c => {
					var innerDao = c.Resolve<TDao>();
					ICachingSequenceDao cachingDao = null;
					// Resolving the caching DAO can throw at resolve time. The error is logged and
					// the uncached innerDao is returned instead.
					try {
						cachingDao = c.Resolve<ICachingSequenceDao>();	
					}
					catch(Exception ex) {
						logger?.LogError("Error creating local DNA cache: " + ex.FullMessage(), ex);
					}
					// With a wrapChain, its result becomes the registered DAO. It receives both
					// the caching DAO and the inner DAO.
					return cachingDao != null
						? (wrapChain != null ? wrapChain(container, cachingDao, innerDao) : cachingDao)
						: innerDao;
				}).ReusedWithin(ReuseScope.Container);
			return true;
		}

		public static bool RegisterSequenceStorage(this Container container, 
		                                            params Func<Container, ISequenceDao>[] genericDaos) {
			container.Register<SequenceDaoFactory>(c => {
				// TryResolve gives null when no TreeFileCache was registered, and ChainAndWrapDaos
				// then skips the caching layer.
				var sequenceCache = c.TryResolve<TreeFileCache>();
				var factory = new SequenceDaoFactory();
				// Each generic factory runs once each time the SequenceDaoFactory is built. Null
				// factories and null results are dropped, and daos is null when genericDaos is
				// null.
				var daos = genericDaos?.Where(g => g != null).Select(g => g(c)).Where(d => d != null).ToList();

				// Database storage falls back to whatever ISequenceDao is registered, which can be
				// the caching DAO from RegisterDnaSequenceDao.
				factory.RegisterStorage(StorageType.Database, ChainAndWrapDaos(daos, sequenceCache, (si) => {
					var crsDbSeqDao = c.TryResolve<CrsDbSequenceDao>();
					// CrsDbSequenceDao could be null if genomedb or any particular genome db is not configured.
					return crsDbSeqDao != null ? crsDbSeqDao : c.TryResolve<ISequenceDao>();
				}));
				
				factory.RegisterStorage(StorageType.Filesystem, ChainAndWrapDaos(daos, sequenceCache, (si) => {
					// resourceDetails is null when either the connection group manager or the file
					// storage config is absent.
					var resourceDetails = container.TryResolve<ConnectionGroupManager>()?.Get<SequenceFileStorageResourceConfig>(true)
					                               ?.GetRootPathsDict();
					var fileDao = new FileSequenceDao(si.StorageConfig, resourceDetails);
					// The DAO is built outside the container, so AutoWire fills its dependencies
					// afterwards.
					container.AutoWire(fileDao);
					return fileDao;
				}));

				factory.RegisterStorage(StorageType.AmazonS3, ChainAndWrapDaos(daos, sequenceCache, (si) => {
					var s3SeqDao = new AmazonS3SequenceDao(si.StorageConfig);
					container.AutoWire(s3SeqDao);
					return s3SeqDao;
				}));

				return factory;
			});
			return true;
		}

		private static StorageHandlerFactory<ISequenceDao>.StorageHandlerGenerator ChainAndWrapDaos(
			ICollection<ISequenceDao> genericDaos, 
			IIntervalCache cache,
			StorageHandlerFactory<ISequenceDao>.StorageHandlerGenerator generator
			) 
		{
			// With nothing to chain and no cache, the generator is returned unwrapped.
			if ((genericDaos == null || genericDaos.Count == 0) && cache == null) {
				return generator;
			}
			return (si) => {
				var innerDao = generator(si); 
				ISequenceDao dao;
				// Trace: generic DAOs [g1, g2] and storage DAO f give ChainedSequenceDao[g1, g2,
				// f]. If f is null the chain is [g1, g2]. An empty but non-null list still builds
				// a chain, of f alone.
				if (genericDaos != null) {
					var chain = new System.Collections.Generic.List<ISequenceDao>(genericDaos.Count + 1);
					chain.AddRange(genericDaos);
					if (innerDao != null) {
						chain.Add(innerDao);
					}
					dao = new ChainedSequenceDao(chain.ToArray());
				}
				else {
					dao = innerDao;
				}
				// Null only when genericDaos is null and the generator returned null, so no cache
				// ever wraps a null DAO.
				if (dao == null) {
					return null;
				}
				// The cache wraps the whole chain as the outermost layer.
				if (cache != null) {
					dao = new CachingSequenceDao {
						SequenceDao = dao,
						Cache = cache
					};
				}
				return dao;
			};
		}

		/// <summary>
		/// Registers the given type, supposed to derive from DiskBackedCache, into the container.
		/// It also registers an instance of the type into the container as a IObjectCache
		/// </summary>
		/// <param name="container"></param>
		/// <param name="exeVersion"></param>
		/// <param name="logger"></param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public static bool RegisterObjectCache<T>(this Container container, string exeVersion, 
		                                          IErrorLogger logger=null) where T: class, IObjectCache, new() {
			DiskBackedCacheConfig cacheConfig = null;
			try {
				// Any failure reading the section is logged and leaves cacheConfig null, which
				// leads to the memory-only path below.
				var cacheConfigSection = ConfigurationManager.GetSection("TrackCacheSettings") 
				                         as DiskBackedCacheConfigSection;
				if (cacheConfigSection != null && cacheConfigSection.Enabled &&
					!string.IsNullOrEmpty(cacheConfigSection.CacheDirectory)) {
					// The long cast comes before the multiplications, so 4096 MB gives 4294967296
					// bytes without int overflow.
					cacheConfig = new DiskBackedCacheConfig {
						CacheFileName = Path.Combine(
							QualaraUtil.ExpandTempFileName(cacheConfigSection.CacheDirectory, "{TEMP}"), OBJECT_CACHE_FILE_NAME),
						MaxDiskSizeBytes = (long) cacheConfigSection.MaxSizeOnDiskMb*1024*1024
					};
				}
			}
			catch (Exception ex) {
				logger?.LogError("Error reading cache config", ex);
			}

			// An already registered T is reused. Otherwise a new one is created and auto-wired.
			var memoryCache = container.TryResolve<T>();
			if (memoryCache == null) {
				memoryCache = new T();
				container.AutoWire(memoryCache);
			}

			// With no usable disk config, only the memory cache is registered as IObjectCache and
			// false is returned.
			if (string.IsNullOrEmpty(cacheConfig?.CacheFileName)) {
				container.Register<IObjectCache>(memoryCache);
				return false;
			}
			var dir = Path.GetDirectoryName(cacheConfig.CacheFileName);
			// GetDirectoryName returns empty for a bare file name, so the directory is created
			// only when one is present.
			if (!string.IsNullOrEmpty(dir)) {
				Directory.CreateDirectory(dir);
			}

			container.AutoWire(memoryCache);
			container.Register(memoryCache);
			// ExeVersion is static, so this sets it for every DiskBackedCache in the process.
			DiskBackedCache.ExeVersion = new ByteString(exeVersion);

			var diskCache = new DiskBackedCache {
				ErrorLogger = logger, 
				MemoryCache = memoryCache,
				Config = cacheConfig
			};
			// IObjectCache now resolves to the disk cache layered over the memory cache, which
			// stays registered under T.
			container.Register(diskCache);
			container.Register<IObjectCache>(diskCache);
			container.Register<DiskBackedCache>(diskCache);

			return true;
		}
	}
}
