/*
 * Tracks which items are highlighted, in lists keyed by type, and raises an event after changes.
 * Writers serialize on WriteLock, copy every list into a new map, edit the copy and then swap the
 * reference. Readers therefore use whichever map is current without locking, and no published map
 * is edited afterwards. Each setter call raises at most one event, after the lock is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using NorveRel.Highlight;
using Qualara.Collections.Generic;
using Qualara.GUI;

namespace Garvanor.Tracks {
    public class ItemHighlightManager : IItemHighlightManager {
        private readonly Object WriteLock = new Object();
        /// <summary>
        /// Replaced as a whole on each change. Every value is a LinkedList&lt;IItemHighlight&gt;,
        /// which the copy code relies on when casting.
        /// </summary>
        private ListDictionary itemsByType;

        private event EventHandler<HighlightEventArgs> itemHighlightChanged;
        public event EventHandler<HighlightEventArgs> ItemHighlightChanged {
            // Handlers are wrapped by MakeWeak, which is given a callback that unsubscribes the
            // wrapper; the remove accessor does nothing, so explicit unsubscription has no effect.
            add { itemHighlightChanged += value.MakeWeak(eh => itemHighlightChanged -= eh); }
            remove { }
        }

        public ItemHighlightManager() {
            itemsByType = new ListDictionary();
        }

        public IEnumerable<T> GetHighlightedItems<T>() where T : IItemHighlight, IEquatable<T> {
            // Reads the current map once; a type with no list gives an empty array.
            var list = (ICollection<IItemHighlight>) itemsByType[typeof(T)];
            return list == null ? new T[0] : list.Cast<T>();
        }

        public IEnumerable<IItemHighlight> GetHighlightedItems(Type itemType) {
            var list = (ICollection<IItemHighlight>) itemsByType[itemType];
            return list ?? new IItemHighlight[0];
        }

        public bool IsHighlighted<T>(T item) where T : IItemHighlight, IEquatable<T> {
            var list = (ICollection<IItemHighlight>) itemsByType[typeof(T)];
            return list != null && list.Contains(item);
        }

        public void SetHighlighted<T>(T item, bool newHighlighted) where T : IItemHighlight, IEquatable<T> {
            lock (WriteLock) {
                // Every list is copied, not just the one for T, so readers still holding the old
                // map never see it change.
                var newMap = new ListDictionary();
                //Make a copy
                foreach (DictionaryEntry kvp in itemsByType) {
                    newMap[kvp.Key] = new LinkedList<IItemHighlight>((LinkedList<IItemHighlight>)kvp.Value);
                }

                var list = (LinkedList<IItemHighlight>)newMap[typeof(T)];
                if (list == null) {
                    // Unhighlighting an item whose type has no list changes nothing and raises no
                    // event.
                    if (!newHighlighted) return; //Don't add
                    //Create list
                    list = new LinkedList<IItemHighlight>();
                    newMap[typeof(T)] = list;
                    list.AddLast(item);
                } else if (!newHighlighted) {
                    // Removal publishes the copy and raises the event even when the item was not
                    // in the list.
                    list.Remove(item);
                } else if (!list.Contains(item)) {
                    list.AddLast(item);
                } else {
                    // An item already highlighted leaves the map untouched and raises no event.
                    return;
                }

                itemsByType = newMap;
            }
            // Raised outside the lock, so handlers may call back into this manager without
            // blocking writers.
            OnItemHighlightChanged(new HighlightEventArgs(item, newHighlighted));
        }

        public void SetHighlighted(params KeyValuePair<IItemHighlight, bool>[] newHighlights) {
            // Pairs are grouped by the item's runtime type, whereas the generic setter uses
            // typeof(T). Items added here are therefore found only when queried by their exact
            // type. Null items are skipped.
            var itemHighlightsByType = new MultiDictionary<Type, KeyValuePair<IItemHighlight, bool>>();
            bool foundNonNull = false;
            KeyValuePair<IItemHighlight, bool> firstHighlightPair = new KeyValuePair<IItemHighlight, bool>();
            foreach (var kvp in newHighlights) {
                if (kvp.Key != null) {
                    itemHighlightsByType.Add(kvp.Key.GetType(), kvp);
                    if (!foundNonNull) {
                        foundNonNull = true;
                        firstHighlightPair = kvp;
                    }
                }
            }
            // A batch with no non-null items changes nothing and raises no event.
            if (!foundNonNull) return;
            lock (WriteLock) {
                var newMap = new ListDictionary();
                //Make a copy
                foreach (DictionaryEntry kvp in itemsByType) {
                    newMap[kvp.Key] = new LinkedList<IItemHighlight>((LinkedList<IItemHighlight>)kvp.Value);
                }

                foreach (var kv in itemHighlightsByType) {
                    var type = kv.Key;
                    var list = (LinkedList<IItemHighlight>)newMap[type];
                    // Pairs are applied in order, so the last pair for an item wins; e.g. (x,
                    // true) then (x, false) leaves x unhighlighted.
                    foreach (var pair in kv.Value) {
                        var item = pair.Key;
                        var newHighlight = pair.Value;
                        if (newHighlight) {
                            if (list == null) {
                                list = new LinkedList<IItemHighlight>();
                                list.AddLast(item);
                                newMap[type] = list;
                            } else if (!list.Contains(item)) {
                                list.AddLast(item);
                            }
                        } else {
                            // Unhighlighting a type with no list is ignored; a list emptied by
                            // removals stays in the map.
                            if (list != null) {
                                list.Remove(item);
                            }
                        }
                    }
                }
                // The copy is published even if no pair changed anything.
                itemsByType = newMap;
            }
            if (firstHighlightPair.Key != null) {
                // Only one event is raised, for the first non-null pair, however many items the
                // batch touched.
                OnItemHighlightChanged(new HighlightEventArgs(firstHighlightPair.Key, firstHighlightPair.Value));
            }
        }

        protected virtual void OnItemHighlightChanged(HighlightEventArgs e) {
            // Copied to a local first, so a concurrent unsubscribe between the null test and the
            // call can't leave a null delegate.
            var eh = itemHighlightChanged;
            if (eh != null) eh(this, e);
        }
    }
}
