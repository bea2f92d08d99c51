/*
 * Keeps collapse elements grouped by z index in a sorted dictionary of lists. Forward enumeration
 * yields lower z first, in insertion order within each z, and Backwards yields the exact reverse.
 * AddElement stamps the element's ZIndex, which RemoveElement later uses to find its list. Every
 * change clears the cached key array that Backwards rebuilds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Garvanor.Elements.Collapse;

namespace Garvanor.Controls.Collapse
{
    public class ColZOrderList : IEnumerable<ColBaseElement>
    {
        public IEnumerator<ColBaseElement> GetEnumerator()
        {
            return zDictionary.SelectMany(zList => zList.Value).GetEnumerator();
        }

        public IEnumerable<ColBaseElement> Backwards()
        {
            // The key snapshot is reused between calls until an add, remove or clear sets it back
            // to null.
            if (cacheZ == null) cacheZ = zDictionary.Keys.ToArray();
            for (int j = cacheZ.Length - 1; j >= 0; j--)
            {
                var list = zDictionary[cacheZ[j]];
                for (int i = list.Count - 1; i >= 0; i--)
                    yield return list[i];
            }
        }

        public void AddElement([NotNull] ColBaseElement element, int zIndex, [NotNull] CollapsePanel parent)
        {
            List<ColBaseElement> temp;
            if (zDictionary.TryGetValue(zIndex, out temp)) temp.Add(element);
            else zDictionary[zIndex] = new List<ColBaseElement> { element };

            element.ZIndex = zIndex;
            cacheZ = null;
        }

        public bool RemoveElement(ColBaseElement element)
        {
            // The list is looked up under element.ZIndex, so the element is found only if that
            // property still matches the z it was added with.
            int zIndex = element.ZIndex;
            List<ColBaseElement> zList;
            if (zDictionary.TryGetValue(zIndex, out zList))
            {
                cacheZ = null;
                // A list emptied here stays in the dictionary under its z key, and Backwards
                // simply yields nothing for it.
                return zList.Remove(element);
            }
            return false;
        }

        public int Count
        {
            get
            {
                return zDictionary.Values.Sum(level => level.Count);
            }
        }

        public void Clear()
        {
            zDictionary.Clear();
            cacheZ = null;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private readonly SortedDictionary<int, List<ColBaseElement>> zDictionary =
            new SortedDictionary<int, List<ColBaseElement>>();

        private int[] cacheZ = null;
    }
}
