/*
 * Wraps an existing collection and exposes it as a collection of another element type without
 * copying. Each element is cast through object on the way in and on the way out, so incompatible
 * types fail with InvalidCastException only when an element is actually touched. The read-only
 * variant accepts an IReadOnlyCollection and throws NotSupportedException from every mutator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Qualara.Collections.Generic
{
	public class CastingCollection<TOld, TNew> : ICollection<TNew>
	{
		private readonly ICollection<TOld> items;

		public CastingCollection([NotNull] ICollection<TOld> items)
		{
			this.items = items;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<TNew> GetEnumerator()
		{
			return items.Cast<TNew>().GetEnumerator();
		}

		public void Add(TNew item)
		{
			// Casts through object because C# allows no direct cast between two unrelated generic
			// type parameters; the item is stored in the wrapped collection itself.
			items.Add((TOld)(object)item);
		}

		public void Clear()
		{
			items.Clear();
		}

		public bool Contains(TNew item)
		{
			TOld o = (TOld) (object) item;
			return items.Contains(o);
		}

		public void CopyTo(TNew[] array, int arrayIndex)
		{
			foreach(var item in items)
				array[arrayIndex++] = (TNew) (object) item;
		}

		public bool Remove(TNew item)
		{
			return items.Remove((TOld)(object)item);
		}

		public int Count => items.Count;
		public bool IsReadOnly => items.IsReadOnly;
	}

	/// <summary>
	/// Also implements ICollection so it can be passed where a mutable collection interface is
	/// expected; Add, Clear and Remove throw.
	/// </summary>
	public class ReadOnlyCastingCollection<TOld, TNew> : IReadOnlyCollection<TNew>, ICollection<TNew>
	{
		private readonly IReadOnlyCollection<TOld> items;

		public ReadOnlyCastingCollection([NotNull] IReadOnlyCollection<TOld> items)
		{
			this.items = items;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<TNew> GetEnumerator()
		{
			return items.Cast<TNew>().GetEnumerator();
		}

		public void Add(TNew item)
		{
			throw new System.NotSupportedException();
		}

		public void Clear()
		{
			throw new System.NotSupportedException();
		}

		public bool Contains(TNew item)
		{
			TOld o = (TOld)(object)item;
			// IReadOnlyCollection has no Contains, so this resolves to the LINQ extension, which
			// for a plain read-only collection scans the elements.
			return items.Contains(o);
		}

		public void CopyTo(TNew[] array, int arrayIndex)
		{
			foreach (var item in items)
				array[arrayIndex++] = (TNew)(object)item;
		}

		public bool Remove(TNew item)
		{
			throw new System.NotSupportedException();
		}

		public int Count => items.Count;
		public bool IsReadOnly => true;
	}
}
