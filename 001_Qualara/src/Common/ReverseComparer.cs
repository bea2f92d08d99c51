/*
 * Inverts another comparer's ordering by swapping the arguments, so sorting with it gives
 * descending order.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Qualara.Common
{
	[PublicAPI]
	public class ReverseComparer<T> : IComparer<T>
	{
		public ReverseComparer (IComparer<T> comparer)
		{
			this.comparer = comparer;
		}

		public int Compare (T x, T y)
		{
			return comparer.Compare (y, x);
		}

		readonly IComparer<T> comparer;
	}
}
