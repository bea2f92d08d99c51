using System.Collections.Generic;
using System.ComponentModel;

namespace Qualara.Collections.Generic
{
    /// <summary>
    /// Orders items by one of their properties in the given direction, as a sortable binding list
    /// sorts a grid column. Subclasses compare particular properties their own way, through
    /// CompareByDirection.
    /// </summary>
    public class PropertyComparer<T> : IComparer<T>
    {
        public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
        {
            Property = property;
            Direction = direction;
        }

        public PropertyDescriptor Property { get; }

        public ListSortDirection Direction { get; }

        /// <summary>
        /// Compares the two items' values of Property; nulls come first when ascending, and values
        /// that have no order of their own compare by their text.
        /// </summary>
        public virtual int Compare(T firstItem, T secondItem)
        {
            var first = firstItem == null ? null : Property.GetValue(firstItem);
            var second = secondItem == null ? null : Property.GetValue(secondItem);
            if (first != null && second != null && !(first is System.IComparable))
            {
                return CompareByDirection(first.ToString(), second.ToString());
            }
            return CompareByDirection(first, second);
        }

        /// <summary>Compares two values by their default order, reversed when descending.</summary>
        protected int CompareByDirection<TValue>(TValue first, TValue second)
        {
            int result = Comparer<TValue>.Default.Compare(first, second);
            return Direction == ListSortDirection.Ascending ? result : -result;
        }
    }
}
