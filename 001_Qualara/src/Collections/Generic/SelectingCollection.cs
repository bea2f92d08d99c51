/*
 * Presents a collection as a read-only collection of projected values, calling the selector again
 * each time the values are enumerated, searched or copied. Nothing is cached, so results follow
 * later changes to the source, and Add, Clear and Remove throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Qualara.Collections.Generic
{
	public class SelectingCollection<TResult, TItem> : ICollection<TResult>, IReadOnlyCollection<TResult>
	{
		private readonly ICollection<TItem> items;
		private readonly Func<TItem, TResult> selector;

		public SelectingCollection([NotNull] ICollection<TItem> items, [NotNull] Func<TItem, TResult> selector)
		{
			this.items = items;
			this.selector = selector;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<TResult> GetEnumerator()
		{
			return items.Select(selector).GetEnumerator();
		}

		public void Add(TResult item)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(TResult item)
		{
			// Projects and compares every element with object.Equals until a match is found, so
			// the cost grows with the size of the source collection.
			return items.Select(selector).Any(v => Equals(v, item));
		}

		public void CopyTo(TResult[] array, int arrayIndex)
		{
			foreach (var item in items)
				array[arrayIndex++] = selector(item);
		}

		public bool Remove(TResult item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Equals the source count, since each source element projects to exactly one result.
		/// </summary>
		public int Count => items.Count;
		public bool IsReadOnly => true;
	}
}
