// Stand-in for ServiceStack's enumerable extension (ServiceStack.Common, not served): the member
// that the program calls, written from its callers.
using System.Collections.Generic;

namespace ServiceStack
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The first item that is not the type's default value (null, zero or an empty pair), or
        /// the default when there is none.
        /// </summary>
        public static T FirstNonDefault<T>(this IEnumerable<T> values)
        {
            var comparer = EqualityComparer<T>.Default;
            foreach (var value in values)
            {
                if (!comparer.Equals(value, default(T)))
                    return value;
            }
            return default(T);
        }
    }
}
