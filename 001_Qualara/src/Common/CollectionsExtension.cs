using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Qualara.Collections.Generic;

namespace Qualara.Common
{
	/// <summary>
	/// Helpers for formatting, ordering, searching and reshaping lists and dictionaries.
	/// </summary>
	public static class CollectionsExtension
	{
		/// <summary>
		/// Returns string representation of a given <paramref name="d">dictionary</paramref> using <paramref name="separator"/>
		/// for separating items.
		/// </summary>
		/// <param name="d">The dictionary to convert to string</param>
		/// <param name="separator">The string to be used to separate dictionary items in resulting string representation.</param>
		/// <returns><see cref="string"/> value representing the content of the dictionary.</returns>
		public static string ToPrettyString(this IDictionary d, string separator)
		{
			if (d == null) return "null";
			var sb = new StringBuilder();
			// The separator is empty before the first item, so it only goes between items: with ",
			// " the result is "{a: 1, b: 2}".
			string s = "";
			sb.Append("{");
			
			foreach (DictionaryEntry k in d)
			{
				sb.Append(s);
				sb.Append(k.Key).Append(": ").Append(k.Value);
				s = separator;
			}
			sb.Append("}");

			return sb.ToString();
		}

		/// <summary>
		/// Returns the values of the <paramref name="dictionary"/> in the order of <paramref name="orderedKeys"/>,
		/// skipping keys that are not present.
		/// </summary>
		public static IEnumerable<TValue> GetOrderedValues<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<TKey> orderedKeys)
		{
			// Keys missing from the dictionary are skipped, so the result can be shorter than
			// orderedKeys; a repeated key yields its value again.
			foreach (TKey key in orderedKeys)
			{
				TValue value;
				if (dictionary.TryGetValue(key, out value))
				{
					yield return value;
				}
			}
		}

		public static string ToPrettyString(this IDictionary d)
		{
			return ToPrettyString(d, "\n");
		}

		public static bool DisctionaryEquals<TKey, TValue>(this IDictionary<TKey, TValue> dic, IDictionary<TKey, TValue> dicOther)
		{
			if (dicOther == null)
			{
				return false;
			}
			// Except works on key-value pairs with their default equality, so equal counts and no
			// pair missing from dicOther means the contents are the same.
			return dic.Count == dicOther.Count && !dic.Except(dicOther).Any();
		}

		/// <summary>
		/// Sorts a collection passed as a parameter, using the passed in <see cref="IComparer{T}"/> components.
		/// </summary>
		public static void Sort<T>(this IList<T> list, IComparer<T> comparer)
		{
			// A List<T> is sorted in place. Other IList types, such as arrays, are sorted through
			// an ArrayList adapter that writes back into them. Anything else is rebuilt.
			if (list is List<T> listT)
			{
				listT.Sort(comparer);
			}
			else if (list is IList listObj)
			{
				ArrayList.Adapter(listObj).Sort(new NonGenericComparer<T>(comparer));
			}
			else
			{
				// ToList forces the lazy OrderBy to run before Clear empties the source it reads.
				// OrderBy is stable, unlike List.Sort, so equal items keep their order only on
				// this path.
				List<T> newList = list.OrderBy(i => i, comparer).ToList();
				list.Clear();
				foreach (var item in newList)
				{
					list.Add(item);
				}
			}
		}

		public static void Sort<T>(this IList<T> list, Comparison<T> comparison)
		{
			if (list is List<T> listT)
			{
				listT.Sort(comparison);
			}
			else if (list is IList listObj)
			{
				ArrayList.Adapter(listObj).Sort(new ComparisonComparer<T>(comparison));
			}
			else
			{
				List<T> newList = list.OrderBy(i => i, new ComparisonComparer<T>(comparison)).ToList();
				list.Clear();
				foreach (T item in newList)
				{
					list.Add(item);
				}
			}
		}

		/// <summary>
		/// Increases the capacity of a passed <see cref="IList{T}"/>, if needed,
		/// using <c>default(T)</c> as the value of the new position.
		/// </summary>
		public static void GrowToIndex<T>(this IList<T> list, int index)
		{
			// An index below Count does nothing; Count 2 and index 4 adds three default values.
			while (list.Count <= index)
			{
				list.Add(default(T));
			}
		}

		/// <summary>
		/// Returns the index of a match (any one of them if there are duplicates), or otherwise the
		/// insertion point. For keys 10, 20, 30 and point 25 it returns 2; an empty list gives 0.
		/// Set reverse when the items are in descending order.
		/// </summary>
		public static int BinarySearch<TI, TP>(this IList<TI> sortedItems, TP point, Func<TI, TP> extractor, bool reverse = false) where TP : IComparable<TP>
		{
			return BinarySearch(sortedItems, point, extractor, 0, sortedItems.Count-1, reverse);
		}

		private static int BinarySearch<TI, TP>(IList<TI> sortedItems, TP point, Func<TI, TP> extractor, int left, int right, bool reverse) where TP : IComparable<TP>
		{
			if (!reverse)
			{
				while (right >= left)
				{
					int mid = (right + left) / 2;
					TP sample = extractor(sortedItems[mid]);
					int c = sample.CompareTo(point);
					if (c < 0)
					{
						left = mid + 1;
					}
					else if (c > 0)
					{
						right = mid - 1;
					}
					else
					{
						return mid;
					}
				}
			}
			else
			{
				while (right >= left)
				{
					int mid = (right + left) / 2;
					TP sample = extractor(sortedItems[mid]);
					int c = sample.CompareTo(point);
					// In descending order a smaller sample means the point lies further left.
					if (c < 0)
					{
						right = mid - 1;
					}
					else if (c > 0)
					{
						left = mid + 1;
					}
					else
					{
						return mid;
					}
				}
			}
			
			return left;
		}

		public static IEnumerable<T> AsEnumerable<T>(this T value)
		{
			yield return value;
		}


		/// <summary>
		/// Converts a sequence of key-value pairs to a <see cref="IDictionary{TKey,TValue}"/>.
		/// </summary>
		/// <typeparam name="TKey">Type of keys in the dictionary.</typeparam>
		/// <typeparam name="TValue">Type of values in the dictionary.</typeparam>
		/// <param name="pairs">The sequence to convert to a dictionary.</param>
		/// <returns>Created dictionary containing all items from the <paramref name="pairs">sequence</paramref>.</returns>
		/// <remarks>In case of duplicate keys in the <paramref name="pairs">sequence</paramref>,
		/// only the last value is preserved.</remarks>
		public static IDictionary<TKey, TValue> CreateDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
		{
			var result = new Dictionary<TKey, TValue>();

			foreach (var pair in pairs)
			{
				result[pair.Key] = pair.Value;
			}

			return result;
		}

		/// <summary>
		/// Returns a slicing <see cref="IList{T}">list view</see> of the specified <paramref name="list"/>
		/// between <paramref name="startIndex"/> and <paramref name="endIndex"/>.
		/// </summary>
		public static ListSlice<T> Slice<T>(this IList<T> list, int startIndex, int endIndex)
		{
			return new ListSlice<T>(list, startIndex, endIndex);
		}

		public static T ArgMin<T, TResult>(this IEnumerable<T> items, Func<T, TResult> extractor)
			where TResult : IComparable<TResult>
		{
			using (IEnumerator<T> e = items.GetEnumerator())
			{
				// An empty sequence gives default(T); on ties the first item is kept.
				if (!e.MoveNext()) return default(T);
				T best = e.Current;
				TResult min = extractor(best);
				while (e.MoveNext())
				{
					TResult candidate = extractor(e.Current);
					if (candidate.CompareTo(min) < 0)
					{
						best = e.Current;
						min = candidate;
					}
				}
				return best;
			}
		}

		public static T ArgMax<T, TResult>(this IEnumerable<T> items, Func<T, TResult> extractor)
			where TResult : IComparable<TResult>
		{
			using (IEnumerator<T> e = items.GetEnumerator())
			{
				if (!e.MoveNext()) return default(T);
				T best = e.Current;
				TResult max = extractor(best);
				while (e.MoveNext())
				{
					TResult candidate = extractor(e.Current);
					if (candidate.CompareTo(max) > 0)
					{
						best = e.Current;
						max = candidate;
					}
				}
				return best;
			}
		}

		public static SelectingCollection<TR, TI> Select<TR, TI>(ICollection<TI> items, [JetBrains.Annotations.NotNull] Func<TI, TR> selector)
		{
			// A null collection gives null rather than throwing.
			if (items != null)
			{
				return new SelectingCollection<TR, TI>(items, selector);
			}
			return null;
		}

		/// <summary>
		/// Returns a copy of <paramref name="list"/> with the item at <paramref name="oldIndex"/> moved to <paramref name="newIndex"/>.
		/// </summary>
		public static IList<T> CopyMove<T>(IList<T> list, int oldIndex, int newIndex, bool returnNullOnFailure = false)
		{
			// A null list always gives null. Bad indices or oldIndex == newIndex give a plain
			// copy, or null if returnNullOnFailure is set.
			if (list == null || oldIndex < 0 || oldIndex >= list.Count || newIndex < 0 || newIndex >= list.Count || oldIndex == newIndex)
			{
				if (!returnNullOnFailure)
				{
					if (list == null)
					{
						return null;
					}
					return list.ToList();
				}
				return null;
			}

			var result = new List<T>(list.Count);
			// [a,b,c,d] moving 0 to 2 gives [b,c,a,d]; moving 3 to 1 gives [a,d,b,c].
			if (oldIndex < newIndex)
			{
				for (int i = 0; i < oldIndex; i++)
				{
					result.Add(list[i]);
				}
				for (int i = oldIndex + 1; i <= newIndex; i++)
				{
					result.Add(list[i]);
				}
				result.Add(list[oldIndex]);
				for (int i = newIndex + 1; i < list.Count; i++)
				{
					result.Add(list[i]);
				}
			}
			else
			{
				for (int i = 0; i < newIndex; i++)
				{
					result.Add(list[i]);
				}
				result.Add(list[oldIndex]);
				// i - 1 shifts each item between the two positions one place later.
				for (int i = newIndex + 1; i <= oldIndex; i++)
				{
					result.Add(list[i - 1]);
				}
				for (int i = oldIndex + 1; i < list.Count; i++)
				{
					result.Add(list[i]);
				}
			}
			return result;
		}

		/// <summary>
		/// Adapts a generic comparer for ArrayList.Sort, which takes only the non-generic
		/// IComparer.
		/// </summary>
		private class NonGenericComparer<T> : IComparer
		{
			private readonly IComparer<T> comparer;

			public NonGenericComparer(IComparer<T> comparer)
			{
				this.comparer = comparer;
			}

			public int Compare(object x, object y)
			{
				return comparer.Compare((T) x, (T) y);
			}
		}

		/// <summary>
		/// Implements both interfaces so the same wrapper serves OrderBy and ArrayList.Sort.
		/// </summary>
		private class ComparisonComparer<T> : IComparer<T>, IComparer
		{
			private readonly Comparison<T> comparison;

			public ComparisonComparer(Comparison<T> comparison)
			{
				this.comparison = comparison;
			}

			public int Compare(T x, T y)
			{
				return comparison(x, y);
			}

			public int Compare(object x, object y)
			{
				return comparison((T) x, (T) y);
			}
		}
	}
}
