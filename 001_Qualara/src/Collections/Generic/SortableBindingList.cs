/*
 * Adds sorting by property to BindingList<T>. ApplySortCore sorts the backing list in place with a
 * comparer from CreatePropertyComparer. It records the sort state that IsSortedCore,
 * SortDirectionCore and SortPropertyCore report, and raises a Reset so that bound views reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Qualara.Common;
using JetBrains.Annotations;

namespace Qualara.Collections.Generic
{
    public class SortableBindingList<T> : BindingList<T>
    {
        /// <summary>
        /// BindingList wraps the given list and does not copy it, so sorting reorders the caller's
        /// list.
        /// </summary>
        public SortableBindingList([NotNull] IList<T> list) : base(list)
        {
        }

        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        public SortableBindingList()
        {
        }

        public IList<T> ListItems
        {
            // Null when the backing list is not a List<T>, which can happen with the list
            // constructor.
            get { return Items as List<T>; }
        }

        bool isSorted;
        ListSortDirection sortDirection = ListSortDirection.Ascending;
        PropertyDescriptor sortProperty;

        protected override void ApplySortCore(PropertyDescriptor property,
                                 ListSortDirection direction)
        {
            var items = Items as List<T>;

            // Only a List<T> backing can be sorted here; otherwise the sort is recorded as not
            // applied.
            if (items != null)
            {
                var pc = CreatePropertyComparer(property, direction);

                items.Sort(pc);

                isSorted = true;
                this.sortDirection = direction;
                sortProperty = property;
            }
            else
            {
                isSorted = false;
            }

            // Reset is raised whether or not the sort was applied.
            var ea = new ListChangedEventArgs(ListChangedType.Reset, -1);
            OnListChanged(ea);
        }

        /// <summary>
        /// Overridable hook that supplies the comparer used for sorting.
        /// </summary>
        public virtual PropertyComparer<T> CreatePropertyComparer(PropertyDescriptor property, ListSortDirection direction)
        {
            return new PropertyComparer<T>(property, direction);
        }

        protected override bool IsSortedCore
        {
            get { return isSorted; }
        }

        protected override void RemoveSortCore()
        {
            // Only clears the flag, so the items keep their sorted order.
            isSorted = false;
        }

        protected override ListSortDirection SortDirectionCore
        {
            get { return sortDirection; }
        }

        protected override PropertyDescriptor SortPropertyCore
        {
            get { return sortProperty; }
        }

        public static SortableBindingList<T> ToSortableBindingList(IEnumerable<T> items)
        {
            // An existing SortableBindingList is returned as is, not copied.
            var sortable = items as SortableBindingList<T>;
            if (sortable != null)
                return sortable;
                
            sortable = new SortableBindingList<T>();
            QualaraUtil.AddRange<T>(sortable, items);
            return sortable;
        }
    }
}
