using System.Collections.Generic;

namespace Qualara.Collections.Generic
{
    /// <summary>
    /// A dictionary that keeps, under each key, the list of the values added for it, in the order
    /// they were added.
    /// </summary>
    public class MultiDictionary<TKey, TValue> : Dictionary<TKey, IList<TValue>>
    {
        public void Add(TKey key, TValue value)
        {
            if (!TryGetValue(key, out var values))
            {
                values = new List<TValue>();
                this[key] = values;
            }
            values.Add(value);
        }

        /// <summary>
        /// Takes the value from the key's list; the key goes once its list is empty.
        /// </summary>
        public bool Remove(TKey key, TValue value)
        {
            if (!TryGetValue(key, out var values) || !values.Remove(value))
                return false;
            if (values.Count == 0)
                Remove(key);
            return true;
        }
    }
}
