/*
 * Maps index keys to groups of items that it holds only through weak references, while the items
 * themselves are written into a parent data store. Add writes the item to the parent and, when an
 * index key is given, records a reference to it under that key. Flush drops a key's group and
 * removes its still-live items from the parent by calling a generic Remove found through
 * reflection. Clean prunes references whose values have been collected, and Reset forgets
 * everything without touching the parent. All access to the key map is serialized on one lock.
 */
using Qualara.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Qualara.DataStore
{
    public class WeakReferenceIndex : IDataStoreIndex
    {

        public String Name { get; private set; }
        private IDataStore parent;
        /// <summary>
        /// The inner dictionaries act as sets: only their ItemReference keys matter, and the
        /// Boolean stored is always true.
        /// </summary>
        private IDictionary<Object, IDictionary<ItemReference, Boolean>> items;
        private readonly object SyncRoot = new object();

        public WeakReferenceIndex(string name, IDataStore parent) {
            this.Name = name;
            this.parent = parent;
            this.items = new Dictionary<Object, IDictionary<ItemReference, Boolean>>();
        }

        /// <summary>
        /// Sums references across all index keys, counting dead ones that Clean has not yet
        /// removed.
        /// </summary>
        public int Count
        {
            get {
                lock (SyncRoot) {
                    if (this.items.Count == 0) { return 0; }
                    return this.items.Values.Sum(v => v.Count);
                }
            }
        }

        public void Add<TIndexKey, TItemKey, TItemValue>(TIndexKey indexKey, TItemKey itemKey, TItemValue item) {
            // Null items are neither stored nor indexed.
            if (object.ReferenceEquals(item, null)) {
                return;
            }

            // The item is written to the parent even when the default index key check below leaves
            // it unindexed.
            this.parent.Set(itemKey, item);
            // BUT it doesn't add the item to the index without an index key...
            if (object.Equals(indexKey, default(TIndexKey)))
                return;

            lock (SyncRoot) {
                if (!this.items.TryGetValue(indexKey, out IDictionary<ItemReference,Boolean> potentialItems)) {
                    potentialItems = new Dictionary<ItemReference, Boolean>();
                    this.items[indexKey] = potentialItems;
                }
                // ItemReference equality uses only the item key and the value type, so adding the
                // same key and type twice under one index key leaves a single entry.
                potentialItems[ItemReference.Create(itemKey, item)] = true;
            }
        }

        public void Flush<TIndexKey>(TIndexKey indexKey)
        {
            // The Remove calls are collected here and invoked after the lock is released, so the
            // parent store runs without the index lock held.
            var removePairs = new List<KeyValuePair<Object, MethodInfo>>();
            lock (SyncRoot) {
                if (this.items.TryGetValue(indexKey, out IDictionary<ItemReference,Boolean> potentialKeys)) {
                    // Remove all the children from this index, they're about to be lost... but we don't remove the parent
                    //  that might be used in other indexes.
                    List<MethodInfo> removes = parent.GetType().GetMethods().Where(m => m.Name.Equals("Remove") && m.GetParameters().Length == 1 && m.IsGenericMethod).ToList();

                    // Figure out the generic method to call to stop the other indexes dead
                    MethodInfo removeTwoArgs = removes.FirstOrDefault(m => m.GetGenericArguments().Length == 2);
                    // Only references whose value is still alive lead to a parent removal;
                    // collected ones are dropped along with the group.
                    foreach (ItemReference wr in potentialKeys.Keys.ToList())
                    {
                        if (wr.ValueRef.Target != null) {
                            // The candidates are the parent's public generic Remove methods that
                            // take one parameter. The one whose parameter type equals the key's
                            // runtime type is closed over the recorded value type, so a String key
                            // uses Remove<TValue>(String). Otherwise the two-type-argument
                            // overload is closed over the key type and the value type.
                            MethodInfo removeGeneric = removes.FirstOrDefault(m => m.GetParameters()[0].ParameterType.Equals(wr.Key.GetType()));
                            if (removeGeneric != null) {
                                removeGeneric = removeGeneric.MakeGenericMethod(wr.ValueType);
                            } else if (removeTwoArgs != null) {
                                removeGeneric = removeTwoArgs.MakeGenericMethod(wr.Key.GetType(), wr.ValueType);
                            }
                            if (removeGeneric != null) {
                                removePairs.Add(new KeyValuePair<Object, MethodInfo>(wr.Key, removeGeneric));
                            }
                        }
                    }
                    // The whole group leaves the index, with live and dead references alike.
                    this.items.Remove(indexKey);
                }
            }

            // Outside the lock, remove the items from the parent store
            foreach (var removePair in removePairs) {
                // Each call passes the stored item key as the only argument to the chosen Remove.
                removePair.Value.Invoke(this.parent, new Object[] {removePair.Key});
            }
            // Poke the GC with a stick
            GC.Collect();
        }

        public void Clean()
        {
            // Groups left empty after pruning are removed too, so a key whose items have all been
            // collected disappears from the index.
            lock (SyncRoot) {
                // Iterate over copies so the dictionaries can be modified.
                foreach (var pair in this.items.ToList()) {
                    foreach (ItemReference itemReference in pair.Value.Keys.ToList()) {
                        if (!itemReference.IsAlive) {
                            pair.Value.Remove(itemReference);
                        }
                    }
                    if (pair.Value.Count == 0) {
                        this.items.Remove(pair.Key);
                    }
                }
            }
        }

        public void Reset()
        {
            lock (SyncRoot) {
                // Only the index map is cleared; items already written to the parent stay there.
                this.items.Clear();
            }
        }

        /// <summary>
        /// Identifies an indexed item by its key and by the value type it was added with, holding
        /// the value only weakly so the index alone does not keep it alive.
        /// </summary>
        internal struct ItemReference : IEquatable<ItemReference>
        {
            public readonly object Key;
            public readonly Type ValueType;
            public readonly WeakReference ValueRef;

            public ItemReference(object key, object value, Type type)
            {
                this.Key = key;
                this.ValueType = type;
                this.ValueRef = new WeakReference(value);
            }
            public bool IsAlive => this.ValueRef.IsAlive;

            /// <summary>
            /// The weak reference is ignored, so two references with the same key and type compare
            /// equal even when they point at different value objects.
            /// </summary>
            public bool Equals(ItemReference other) => Equals(Key, other.Key) && ValueType == other.ValueType;

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(obj, null)) return false;
                return obj is ItemReference && Equals((ItemReference) obj);
            }

            /// <summary>
            /// Combines the key and type hashes with the multiplier 397, and a null key or type
            /// contributes 0.
            /// </summary>
            public override int GetHashCode() => ((Key != null ? Key.GetHashCode() : 0)*397) ^ (ValueType != null ? ValueType.GetHashCode() : 0);
            /// <summary>
            /// Records the static type T rather than the runtime type, so Flush closes Remove over
            /// the same value type argument that Add received.
            /// </summary>
            public static ItemReference Create<T>(object key, T value) => new ItemReference(key, value, typeof(T));
        }
    }
}
