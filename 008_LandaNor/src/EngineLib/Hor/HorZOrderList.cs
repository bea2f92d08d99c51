/*
 * Keeps HorBaseElement items grouped by integer z-index in a sorted dictionary, with one list per
 * level in insertion order. Enumerating forward runs bottom to top, and Backwards runs top to
 * bottom over a key array that is cached until the next change. AddElement records the level on
 * the element so that RemoveElement can find it again. A single static lock, shared by all
 * instances, guards adding, removing and enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

namespace LandaNor.EngineLib.Hor
{
    public class HorZOrderList : IEnumerable<HorBaseElement>
    {
        /// <summary>
        /// Static, so every HorZOrderList instance contends for this same lock.
        /// </summary>
        private static readonly object locker = new object();
        private readonly SortedDictionary<int, List<HorBaseElement>> zDictionary = new SortedDictionary<int, List<HorBaseElement>>();
        private int[] cacheZ = null;
        private HorStageControl parent;

        public IEnumerator<HorBaseElement> GetEnumerator()
        {
            // The lock is taken on the first MoveNext and released when the iteration ends or the
            // enumerator is disposed, so a foreach blocks other threads from changing the list for
            // its whole duration.
            lock (locker)
            {
                foreach (var zlist in zDictionary)
                {
                    var list = zlist.Value;
                    foreach (var j in list)
                        yield return j;
                }
            }
        }

        public IEnumerable<HorBaseElement> Backwards()
        {
            lock (locker)
            {
                // Rebuilt only after AddElement, RemoveElement or Clear has reset it to null;
                // levels emptied by removals keep their key and simply yield nothing.
                if (cacheZ == null)
                    cacheZ = zDictionary.Keys.ToArray();
                var total = cacheZ.Length;
                for (var z = total - 1; z >= 0; z--)
                {
                    var list = zDictionary[cacheZ[z]];
                    var count = list.Count;
                    for (var i = count - 1; i >= 0; i--)
                        yield return list[i];
                }
            }
        }

        /// <summary>
        /// Добавляет элемент в многоуровневый список
        /// </summary>
        /// <param name="element"></param>
        /// <param name="zIndex"></param>
        /// <param name="parent"> </param>
        public void AddElement([NotNull] HorBaseElement element, int zIndex,[NotNull] HorStageControl parent)
        {
            lock (locker)
            {
                // A new level gets its own list; within a level, elements keep the order in which
                // they were added.
                if (zDictionary.TryGetValue(zIndex, out var list))
                    list.Add(element);
                else
                    zDictionary[zIndex] = new List<HorBaseElement> { element };
                element.ZIndex = zIndex;
                cacheZ = null;
                this.parent = parent;
            }
        }

        public bool RemoveElement(HorBaseElement element)
        {
            lock (locker)
            {
                // Looks the element up by its stored ZIndex, so that value must still match the
                // level it was added under.
                var zIndex = element.ZIndex;
                if (zDictionary.TryGetValue(zIndex, out var list))
                {
                    cacheZ = null;
                    return list.Remove(element);
                }
                return false;
            }
        }

        public int Count
        {
            get
            {
                    // Recounted on every read by summing the sizes of all levels.
                    return zDictionary.Values.Sum(level => level.Count);
            }
        }

        public void Clear()
        {
            zDictionary.Clear();
            cacheZ = null;
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
