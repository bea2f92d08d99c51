/*
 * Groups elements by integer z-index in a sorted dictionary, with one list per level in insertion
 * order. Forward enumeration runs bottom to top and Backwards runs top to bottom, and there is no
 * locking. The list can be bound to a control through ISynchronizeInvoke, after which
 * EnsureUiThread throws when called off that control's thread, though none of the list's own
 * methods call it. AddElement also sets the element's ZIndex and Parent, and RemoveElement clears
 * Parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using System.ComponentModel;
using System.Linq;

namespace LandaNor.EngineLib
{
    /// <summary>
    /// Упорядоченный по zIndex список со свойством привязки к контролу.
    /// Метод EnsureUiThread выбрасывает ошибку, если вызван не из потока контрола, к которому привязан список.
    /// </summary>
    public class ZOrderList : IEnumerable<AbstractBaseElement>
    {
        #region privates
        private readonly SortedDictionary<int, List<AbstractBaseElement>> zDictionary;
        private int[] cacheZ;
        /// <summary>
        /// Running total kept by AddElement, RemoveElement and Clear, so Count needs no summing; an
        /// element added twice is counted twice.
        /// </summary>
        private int count;
        private readonly ISynchronizeInvoke parentControl;

        #endregion

        public ZOrderList(ISynchronizeInvoke parentControl = null)
        {
            count = 0;
            cacheZ = null;
            zDictionary = new SortedDictionary<int, List<AbstractBaseElement>>();
            this.parentControl = parentControl;
        }

        public void EnsureUiThread()
        {
            // An unbound list, with a null control, passes on any thread.
            if (parentControl != null && parentControl.InvokeRequired)
                throw new InvalidOperationException("Calls to zList methods can only be made on the UI thread, unless the zList does not yet belong to any control");
        }

        /// <summary>
        /// Flattens the levels lazily in ascending key order.
        /// </summary>
        public IEnumerator<AbstractBaseElement> GetEnumerator() { return zDictionary.SelectMany(zList => zList.Value).GetEnumerator(); }

        public IEnumerable<AbstractBaseElement> Backwards()
        {
            // The keys are cached until the next add, remove or clear.
            if (cacheZ == null)
                cacheZ = zDictionary.Keys.ToArray();
            for (var z = cacheZ.Length - 1; z >= 0; z--)
            {
                var list = zDictionary[cacheZ[z]];
                var total = list.Count;
                for (var i = total - 1; i >= 0; i--)
                    yield return list[i];
            }
        }

        /// <summary>
        /// Все элементы по уровню zlist Для UI-потока
        /// </summary>
        /// <param name="z"></param>
        public IEnumerable<AbstractBaseElement> GetZlist(int z)
        {
            // Returns null for a missing level, and otherwise a read-only view of the live list.
            if (zDictionary.TryGetValue(z, out var list))
                return list.AsReadOnly();
            return null;
        }

        /// <summary>
        /// Добавляет элемент в многоуровневый список, привязывая к родителю и индексу одновременно
        /// </summary>
        public void AddElement([NotNull] AbstractBaseElement element, int zIndex, BaseElement parent)
        {
            if (zDictionary.TryGetValue(zIndex, out var list)) list.Add(element);
            else
            {
                zDictionary[zIndex] = new List<AbstractBaseElement>();
                zDictionary[zIndex].Add(element);
            }
            // ZIndex is stored on the element so that RemoveElement can find its level without
            // searching.
            element.ZIndex = zIndex;
            element.Parent = parent;
            cacheZ = null;
            count++;
        }

        /// <summary>
        /// Удаляет элемент из всех уровней z-списка
        /// </summary>
        /// <param name="element"></param>
        public bool RemoveElement([NotNull] AbstractBaseElement element)
        {
            var removedOk = false;
            // Only the level named by the element's current ZIndex is searched.
            var zIndex = element.ZIndex;
            if (zDictionary.TryGetValue(zIndex, out var list))
            {
                cacheZ = null;
                element.Parent = null;
                removedOk = list.Remove(element);
            }

            // The counter drops only when the element was actually in that level.
            if (removedOk)
                count--;
            return removedOk;
        }

        public int Count => count;

        public void Clear()
        {
            zDictionary.Clear();
            cacheZ = null;
            count = 0;
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
