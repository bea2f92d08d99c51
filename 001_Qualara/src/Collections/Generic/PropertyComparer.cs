/*
 * Compares two items by the value a PropertyDescriptor reads from each, so bound lists can be
 * sorted by any property.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Qualara.Collections.Generic
{
    /// <summary>
    /// Orders items by the value of one property, ascending or descending; a missing value comes
    /// first when ascending.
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

        public virtual int Compare(T x, T y)
        {
            return CompareByDirection(Property.GetValue(x), Property.GetValue(y));
        }

        protected int CompareByDirection(object x, object y)
        {
            int result;
            // Null sorts below every value before the direction is applied, so nulls come last
            // when descending. Non-null values go through Comparer.Default, which throws
            // ArgumentException unless one of them implements IComparable.
            if (x == null)
                result = y == null ? 0 : -1;
            else if (y == null)
                result = 1;
            else
                result = Comparer.Default.Compare(x, y);
            // Descending order simply negates the ascending result.
            return Direction == ListSortDirection.Ascending ? result : -result;
        }
    }
}
