/*
 * Orders strings by length; null sorts before any non-null string and equals another null.
 */
using System.Collections.Generic;

namespace Qualara.Common
{
	class StringLengthComparer : IComparer<string>
	{
		public int Compare(string x, string y)
		{
			if (x == null)
			{
				if (y != null) return -1;
				return 0;
			}
			else
			{
				if (y != null) return x.Length.CompareTo(y.Length);
				return 1;
			}
		}

	}
}
