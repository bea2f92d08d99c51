/*
 * Holds named caches process-wide, creating each on first request and flushing them all on demand
 * under one static lock.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Qualara.Exceptions;

namespace Qualara.Common
{
	public class ObjectCacheManager
	{
		[PublicAPI]
		public ObjectCacheManager ()
		{
			caches = new Dictionary<string, IFlushable> ();
		}

		[PublicAPI]
		public static readonly object SyncRoot = new object ();

		[PublicAPI]
		public static readonly ObjectCacheManager Instance = new ObjectCacheManager ();

		[PublicAPI]
		public ObjectCache<TKey, TValue> GetCache<TKey, TValue>
		(string name, int maxItems = 4)
		{
			IFlushable cache;
			// The lock is static, so it is shared by every instance, not only Instance.
			lock (SyncRoot)
			{
				if (!caches.TryGetValue (name, out cache))
				{
					cache = new ObjectCache<TKey, TValue> (name, maxItems);
					caches[name] = cache;
				}
			}
			// A name reused with other type arguments fails this cast with InvalidCastException,
			// and maxItems only applies when the cache is first created.
			return (ObjectCache<TKey, TValue>) cache;
		}

		[PublicAPI]
		public void FlushAll ()
		{
			lock (SyncRoot)
			{
				foreach (IFlushable cache in caches.Values)
				{
					cache.Flush ();
				}
			}
		}

		readonly IDictionary<string, IFlushable> caches;
	}

}
