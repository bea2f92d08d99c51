/*
 * Gathers values for a set of requested keys and raises AllValuesCollected once the supplied keys
 * match the requested ones. Request, Remove and Supply each recheck completion. A completed check
 * hands handlers a new dictionary of the requested pairs and then empties the requested set, while
 * supplied pairs stay until Reset.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;

#endregion

namespace Garvanor.Tiles.Snp
{
    public class KeyValueCollector<TKey, TValue> where TKey : IEquatable<TKey>
    {
        private readonly IDictionary<TKey, TValue> pairs;
        private readonly HashSet<TKey> requestedKeys;

        public KeyValueCollector()
        {
            pairs = new Dictionary<TKey, TValue>();
            requestedKeys = new HashSet<TKey>();
        }

        public event EventHandler<KeyValueEventArgs<TKey, TValue>> AllValuesCollected;

        public void Request(params TKey[] keys)
        {
            requestedKeys.AddRange(keys);
            CheckForCompletion(true);
        }

        public void Remove(params TKey[] keys)
        {
            requestedKeys.RemoveRange(keys);
            CheckForCompletion(true);
        }

        public void Reset()
        {
            requestedKeys.Clear();
            pairs.Clear();
        }

        /// <summary>
        /// The first value for a key wins, and later supplies return false and are ignored until
        /// Reset. Passing fireEvents false stores the value without checking completion.
        /// </summary>
        public bool Supply(TKey key, TValue value, bool fireEvents = true)
        {
            if (!pairs.ContainsKey(key))
            {
                pairs[key] = value;
                if (fireEvents)
                    CheckForCompletion(true);
                return true;
            }

            return false;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return pairs.TryGetValue(key, out value);
        }

        public bool CheckForCompletion(bool fireEvent = true)
        {
            // requestedKeys is cleared only after the handlers return, so keys a handler requests
            // are cleared as well. With fireEvent false the check only reports the match and
            // clears nothing.
            if (requestedKeys.ContainsSameElements(pairs.Keys))
            {
                var done = new Dictionary<TKey, TValue>(pairs.Count);
                done.AddRange(pairs.Where(kvp => requestedKeys.Contains(kvp.Key)));
                if (fireEvent)
                {
                    OnAllValuesCollected(new KeyValueEventArgs<TKey, TValue>(done));
                    requestedKeys.Clear();
                }

                return true;
            }

            return false;
        }

        protected virtual void OnAllValuesCollected(KeyValueEventArgs<TKey, TValue> e)
        {
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            EventHandler<KeyValueEventArgs<TKey, TValue>> handler = AllValuesCollected;
            if (handler != null) handler(this, e);
        }
    }

    public class KeyValueEventArgs<TKey, TValue> : EventArgs
    {
        public readonly IDictionary<TKey, TValue> CollectedValues;

        public KeyValueEventArgs(IDictionary<TKey, TValue> collectedValues)
        {
            CollectedValues = collectedValues;
        }
    }
}
