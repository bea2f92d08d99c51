using System;
using System.Collections;
using System.Collections.Generic;

namespace Qualara.Collections.Generic
{
	/// <summary>
	/// A hash set that is also a non-generic ICollection, for callers that take selections as
	/// ICollection.
	/// </summary>
	public class HashSetCollection<T> : HashSet<T>, ICollection
	{
		public HashSetCollection()
		{
		}

		public HashSetCollection(IEnumerable<T> items) : base(items)
		{
		}

		void ICollection.CopyTo(Array array, int index)
		{
			foreach (var item in this)
			{
				array.SetValue(item, index++);
			}
		}

		bool ICollection.IsSynchronized => false;

		object ICollection.SyncRoot => this;
	}
}
