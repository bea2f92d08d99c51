/*
 * Keeps elements grouped by integer z-index in a sorted dictionary, with one list per level in
 * insertion order. Forward enumeration runs bottom to top, and Backwards runs top to bottom from a
 * key array cached until the next add, remove or clear. A single static lock, shared by every
 * instance, guards changes and is held for as long as an enumeration is in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LandaNor.EngineLib.PanZoom
{
    /// <summary>
    /// Упорядоченный по zIndex список
    /// </summary>
    public class PanZoomZList:IEnumerable<PanZoomElement>
    {
        /// <summary>
        /// Static, so one lock serializes all lists; PanZoomElement.Render holds it around a whole
        /// subtree.
        /// </summary>
        public static readonly object Locker = new object();

        readonly SortedDictionary<int, List<PanZoomElement>> zDictionary = new SortedDictionary<int, List<PanZoomElement>>();

        private int[] cacheZ = null;

        public IEnumerator<PanZoomElement> GetEnumerator()
        {
            // The lock is taken on the first MoveNext and released when the iteration ends or the
            // enumerator is disposed.
            lock (Locker)
            {
                foreach (var zList in zDictionary)
                {
                    var panZoomElements = zList.Value;
                    foreach (var j in panZoomElements)
                        yield return j;
                }
            }
        }

        public IEnumerable Backwards()
        {
            lock (Locker)
            {
                // The key array is rebuilt only after a change has reset it; levels emptied by
                // removals keep their keys and simply yield nothing.
                if (cacheZ == null)
                    cacheZ = zDictionary.Keys.ToArray();
                var keys = cacheZ;
                var total = keys.Length;
                for (var z = total - 1; z >= 0; z--)
                {
                    var list = zDictionary[keys[z]];
                    var count = list.Count;
                    for (var i = count - 1; i >= 0; i--)
                        yield return list[i];
                }
            }
        }

        /// <summary>
        /// Все элементы по уровню zlist Для UI-потока
        /// </summary>
        /// <param name="z"></param>
        public IEnumerable<PanZoomElement> GetZlist(int z)
        {
            // Takes no lock; returns null for a level that does not exist, and otherwise a
            // read-only view that follows later changes to that level.
            if (zDictionary.TryGetValue(z, out var list))
                return list.AsReadOnly();
            return null;
        }

        public IEnumerable<TType> GetZlist<TType>()
        {
            lock (Locker)
            {
                // ToList runs inside the lock and gives the caller a snapshot in bottom-to-top
                // order.
                return zDictionary.SelectMany(pair => pair.Value.OfType<TType>()).ToList();
            }
        }

        /// <summary>
        /// Добавляет элемент в многоуровневый список
        /// </summary>
        /// <param name="element"></param>
        /// <param name="zIndex"></param>
        /// <param name="parent"> </param>
        public void AddElement(PanZoomElement element, int zIndex,PanZoomElement parent)
        {
            lock (Locker)
            {
                if (zDictionary.TryGetValue(zIndex, out var list)) list.Add(element);
                else
                {
                    zDictionary[zIndex] = new List<PanZoomElement>();
                    zDictionary[zIndex].Add(element);
                }
                // Parent and the raw ZIndex are set together, so RemoveElement later finds the
                // element under the same level.
                element.Parent = parent;
                element._SetZIndexWithoutReordering(zIndex);
                cacheZ = null;
            }
        }

        public bool RemoveElement(PanZoomElement element)
        {
            lock (Locker)
            {
                // Looks the element up by its current ZIndex, so that value must still equal the
                // level it was added under; Parent is cleared as soon as that level exists.
                var zIndex = element.ZIndex;
                if (zDictionary.TryGetValue(zIndex, out var list))
                {
                    cacheZ = null;
                    element.Parent = null;
                    return list.Remove(element);
                }
                return false;
            }
        }

        public int Count {get
        {
                lock (Locker) {
                    // Recounted on every read by summing the sizes of all levels.
                    return zDictionary.Values.Sum(level => level.Count);
        }
            }
        }

        public void Clear() {
            lock (Locker) {
                zDictionary.Clear();
                cacheZ = null;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
