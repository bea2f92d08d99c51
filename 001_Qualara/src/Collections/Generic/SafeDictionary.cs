using System;
using System.Collections.Generic;

namespace Qualara.Collections.Generic {
    /// <summary>
    /// A dictionary whose indexer does not throw for a missing key: with a factory it creates the
    /// value, stores it and returns it; otherwise it returns the default value given to the
    /// constructor, without storing it. Made without arguments, a dictionary of a class that has a
    /// constructor without parameters (a collection, say) creates and stores a new one; for other
    /// value types it returns their default.
    /// </summary>
    public class SafeDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue> {
        private readonly Func<TValue> factory;
        private readonly TValue defaultValue;

        public SafeDictionary() : this((IEqualityComparer<TKey>) null) { }

        protected SafeDictionary(IEqualityComparer<TKey> comparer) : base(comparer) {
            var type = typeof(TValue);
            if (!type.IsValueType && !type.IsAbstract && type != typeof(string) && type.GetConstructor(Type.EmptyTypes) != null)
                factory = () => (TValue) Activator.CreateInstance(type);
        }

        public SafeDictionary(TValue defaultValue) {
            this.defaultValue = defaultValue;
        }

        public SafeDictionary(Func<TValue> factory) {
            this.factory = factory;
        }

        public new TValue this[TKey key] {
            get {
                TValue value;
                if (TryGetValue(key, out value))
                    return value;
                if (factory == null)
                    return defaultValue;
                value = factory();
                base[key] = value;
                return value;
            }
            set { base[key] = value; }
        }

        // Callers that hold the dictionary as an IDictionary get the same indexer.
        TValue IDictionary<TKey, TValue>.this[TKey key] {
            get { return this[key]; }
            set { base[key] = value; }
        }
    }

    /// <summary>
    /// The project's list type.
    /// </summary>
    public class QualaraList<T> : List<T> {
        public QualaraList() { }

        public QualaraList(IEnumerable<T> items) : base(items) { }

        public QualaraList(int capacity) : base(capacity) { }
    }

    /// <summary>
    /// The project's dictionary type: its callers read a missing key and add to what comes back,
    /// so its indexer is the SafeDictionary's one.
    /// </summary>
    public class QualaraDictionary<TKey, TValue> : SafeDictionary<TKey, TValue> {
        public QualaraDictionary() { }

        public QualaraDictionary(IEqualityComparer<TKey> comparer) : base(comparer) { }
    }
}
