using System.Collections.Generic;

namespace Qualara.Common
{
    /// <summary>
    /// Reading a list by an index that may lie past its ends.
    /// </summary>
    public static class ListIndexExtensions
    {
        /// <summary>
        /// The item at the index when the index is within the list, else false and the default.
        /// </summary>
        public static bool TryGetValue<T>(this IList<T> list, int index, out T value)
        {
            if (list != null && index >= 0 && index < list.Count)
            {
                value = list[index];
                return true;
            }

            value = default(T);
            return false;
        }
    }
}
