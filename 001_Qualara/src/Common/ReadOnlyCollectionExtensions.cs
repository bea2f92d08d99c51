using System.Collections.Generic;
using System.Linq;

namespace Qualara.Common
{
    /// <summary>
    /// Hands a read-only dictionary or list to code that takes the writable interface: the same
    /// object where it already is one, else a copy. Null stays null.
    /// </summary>
    public static class ReadOnlyCollectionExtensions
    {
        public static IDictionary<TKey, TValue> AsDictionary<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null) return null;
            return dictionary as IDictionary<TKey, TValue> ?? dictionary.ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        public static ICollection<T> AsCollection<T>(this IReadOnlyCollection<T> collection)
        {
            if (collection == null) return null;
            return collection as ICollection<T> ?? collection.ToList();
        }
    }
}
