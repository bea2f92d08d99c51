/*
 * Splits one logical dictionary across several inner Dictionary buckets so that no single bucket
 * grows past BucketLength entries. Every keyed operation picks a bucket by reducing the key's hash
 * code modulo the current number of buckets. After each Add or indexer write, ReHashIfNeeded
 * checks the bucket that changed and, if that bucket is over the limit, rebuilds the bucket array
 * with one more bucket. Keys and Values are live views that read the parent's current bucket array
 * each time they are used, so they stay valid across a rehash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using System.Runtime.CompilerServices;

namespace Qualara.Collections.Generic
{
	public class BucketDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		/// <summary>
		/// Replaced as a whole by ReHashIfNeeded, so code must not hold a reference to an old array
		/// across an Add or an indexer write.
		/// </summary>
		private IDictionary<TKey, TValue>[] buckets;
		private readonly ICollection<TKey> keyCollection;
		private readonly ICollection<TValue> valueCollection;
		/// <summary>
		/// Maximum entries a single bucket may hold before a rehash; the constructor rejects values
		/// below 1.
		/// </summary>
		public readonly int BucketLength;

		public BucketDictionary(int bucketLength = 1_000_000)
		{
			if (bucketLength < 1)
				throw new ArgumentException("bucketLength must be positive", nameof(bucketLength));
			BucketLength = bucketLength;
			// Starts with a single bucket, so until the first rehash this behaves like one plain
			// Dictionary.
			buckets = new IDictionary<TKey, TValue>[] { new Dictionary<TKey, TValue>() };
			keyCollection = new KeyCollection(this);
			valueCollection = new ValueCollection(this);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			// Yields the entries of bucket 0 first, then bucket 1 and so on, so the order changes
			// whenever a rehash redistributes keys.
			return buckets.SelectMany(b => b).GetEnumerator();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Add(KeyValuePair<TKey, TValue> item)
		{
			var bucket = GetBucket(item.Key);
			bucket.Add(item);
			// Only the bucket that received the key can have crossed the limit, so only that one
			// is checked.
			ReHashIfNeeded(bucket);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Clear()
		{
			foreach (var bucket in buckets)
				bucket.Clear();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			return buckets.Any(b => b.Contains(item));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			foreach(var bucket in buckets)
			{
				bucket.CopyTo(array, arrayIndex);
				// Each bucket's entries are placed directly after the previous bucket's, so the
				// array must have room for Count entries from arrayIndex.
				arrayIndex += bucket.Count;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			return GetBucket(item.Key).Remove(item);
		}

		/// <summary>
		/// Recomputed on every call by summing all buckets rather than kept in a counter.
		/// </summary>
		public int Count => buckets.Sum(b => b.Count);
		public bool IsReadOnly => false;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool ContainsKey(TKey key)
		{
			// Asks every bucket instead of only the one GetBucket would pick.
			return buckets.Any(b => b.ContainsKey(key));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Add(TKey key, TValue value)
		{
			Add(new KeyValuePair<TKey, TValue>(key, value));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Remove(TKey key)
		{
			return GetBucket(key).Remove(key);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool TryGetValue(TKey key, out TValue value)
		{
			return GetBucket(key).TryGetValue(key, out value);
		}
		
		public TValue this[TKey key]
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				var bucket = GetBucket(key);
				return bucket[key];
			}
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set
			{
				var bucket = GetBucket(key);
				bucket[key] = value;
				// Overwriting an existing key does not change the bucket's count, so only a newly
				// inserted key can trigger a rehash here.
				ReHashIfNeeded(bucket);
			}
		}

		/// <summary>
		/// Triggers only when the changed bucket holds more than BucketLength entries. For example,
		/// with BucketLength 2 the third key added to the single starting bucket gives a count of
		/// 3, so all entries are redistributed over 2 new buckets.
		/// </summary>
		private void ReHashIfNeeded(IDictionary<TKey, TValue> changedBucket)
		{
			if (changedBucket.Count <= BucketLength)
				return;
			var oldBuckets = this.buckets;
			// Grows by exactly one bucket per rehash, whatever the number of entries.
			buckets = new IDictionary<TKey, TValue>[oldBuckets.Length + 1];
			for (int i = 0; i < buckets.Length; i++)
				buckets[i] = new Dictionary<TKey, TValue>();

			int bucketLength = buckets.Length;
			foreach (var kvp in oldBuckets.SelectMany(b => b))
			{
				var hash = kvp.Key.GetHashCode();
				// Uses the new bucket count, so every key moves to the bucket that GetBucket will
				// pick for it afterwards.
				buckets[GetBucketIndex(hash, bucketLength)].Add(kvp);
			}
		}

		/// <summary>
		/// Maps a hash to a bucket index in the range 0 to length-1. A non-negative hash is reduced
		/// directly, for example hash 7 with 3 buckets gives index 1. A negative hash is first
		/// shifted by Int64.MaxValue in 64-bit arithmetic, which makes it positive before the
		/// modulo.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private int GetBucketIndex(int hash, int length)
		{
			if (hash < 0)
				return (int)((Int64.MaxValue + hash) % length);
			return hash % length;
		}

		/// <summary>
		/// Must map keys exactly as GetBucketIndex does; if the two disagreed, keys placed during a
		/// rehash could not be found by lookups or removals.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private IDictionary<TKey, TValue> GetBucket(TKey key)
		{
			var hash = key.GetHashCode();
			return buckets[hash >= 0
				? hash % buckets.Length
				: (int)((Int64.MaxValue + hash) % buckets.Length)];
		}

		public ICollection<TKey> Keys => keyCollection;
		public ICollection<TValue> Values => valueCollection;


		/// <summary>
		/// Read-only view over the parent's keys or values: it reads parent.buckets at each use and
		/// has no storage of its own. Add, Clear, Contains and Remove throw NotSupportedException.
		/// </summary>
		internal abstract class BucketedCollection<T> : ICollection<T>
		{
			public readonly BucketDictionary<TKey, TValue> parent;

			protected BucketedCollection(BucketDictionary<TKey, TValue> parent)
			{
				this.parent = parent;
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public IEnumerator<T> GetEnumerator()
			{
				// Reads the parent's bucket array each time enumeration starts, so a view obtained
				// before a rehash still reflects the new array.
				return parent.buckets.SelectMany(GetItemsFromBucket).GetEnumerator();
			}

			public abstract ICollection<T> GetItemsFromBucket(IDictionary<TKey, TValue> bucket);

			#region ICollection part

			public void Add(T item)
			{
				throw new NotSupportedException();
			}

			public void Clear()
			{
				throw new NotSupportedException();
			}

			public bool Contains(T item)
			{
				throw new NotSupportedException();
			}

			public void CopyTo(T[] array, int arrayIndex)
			{
				foreach (var bucket in parent.buckets.Select(GetItemsFromBucket))
				{
					bucket.CopyTo(array, arrayIndex);
					arrayIndex += bucket.Count;
				}
			}

			public bool Remove(T item)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Delegates to the parent, matching one key or value per entry.
			/// </summary>
			public int Count => parent.Count;
			public bool IsReadOnly => true;

			#endregion
		}

		internal class KeyCollection : BucketedCollection<TKey>
		{
			public KeyCollection(BucketDictionary<TKey, TValue> parent) : base(parent) { }

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public override ICollection<TKey> GetItemsFromBucket(IDictionary<TKey, TValue> bucket)
			{
				return bucket.Keys;
			}
		}

		internal class ValueCollection : BucketedCollection<TValue>
		{
			public ValueCollection(BucketDictionary<TKey, TValue> parent) : base(parent) { }

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public override ICollection<TValue> GetItemsFromBucket(IDictionary<TKey, TValue> bucket)
			{
				return bucket.Values;
			}
		}
	}
}
