/*
 * Builds one composite cache key from several parts, each stored with a type that picks how it
 * becomes text. ToKeyString converts every part, sorts the texts and joins them with colons;
 * passed to CacheDataStore.KeyToString, the result then gets a type-name prefix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Qualara.Db;

namespace Qualara.DataStore
{
    public class KeyList : IItemKey
    {
        private readonly IList<KeyValuePair<object, Type>> _keys;

        public KeyList() { _keys = new List<KeyValuePair<object, Type>>(); }

        public KeyList(IEnumerable<object> keyList)
        {
            _keys = new List<KeyValuePair<object, Type>>();
            foreach (var key in keyList)
            {
                _keys.Add(new KeyValuePair<object, Type>(key, key.GetType()));
            }
        }

        /// <summary>
        /// Records the static type TObject, not the runtime type, so Add&lt;object&gt;(5) stores
        /// typeof(object) and ToKeyString later throws ArgumentException for it, while the
        /// enumerable constructor would have stored Int32 and produced "5".
        /// </summary>
        public void Add<TObject>(TObject o)
        {
            _keys.Add(new KeyValuePair<object, Type>(o, typeof(TObject)));
        }

        public void Clear() { _keys.Clear(); }

        /// <summary>
        /// Sorting makes the key independent of insertion order: parts 7 and "b" give "7:b"
        /// whichever was added first. At least one part is required, since l[0] on an empty list
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public string ToKeyString()
        {
            var l = new List<string>();
            foreach (var key in _keys) { l.Add(KeyToString(key)); }
            l.Sort();
            var s = l[0];
            for (var i=1; i<l.Count; i++) s+=":"+l[i];
            return s;
        }

        private static string KeyToString(KeyValuePair<object, Type> key)
        {
            if (key.Value.IsPrimitive)
            {
                return Convert.ToString(key.Key, CultureInfo.InvariantCulture);
            }
            var itemKey = key.Key as IItemKey;
            if (itemKey != null)
            {
                return itemKey.ToKeyString();
            }

            if (key.Value == typeof(NumId) ||
                key.Value == typeof(NumId?))
            {
                var id = (NumId)key.Key;
                return id.ToString();
            }

            if (key.Value == typeof(string))
            {
                return (string) key.Key;
            }

            throw new ArgumentException("Key is not a NumId, string, "
                + "or primitive and no method of ToKeyString has been "
                + "implemented.");
        }
    }
}
