/*
 * Generic interval with settable Start and End over a comparable, equatable type. It offers point
 * and interval containment, overlap, intersection and union, plus ordering and equality against
 * other intervals.
 */
using System;

namespace Qualara.Common
{
    public interface IInterval<T> : IComparable, IComparable<IInterval<T>>, IEquatable<IInterval<T>>
        where T : IComparable, IComparable<T>, IEquatable<T>
    {
        T Start { get; set; }
        T End { get; set; }

        bool Contains(T value);
        bool Contains(IInterval<T> other);
        bool Overlaps(IInterval<T> other);
        IInterval<T> Intersect(IInterval<T> other);
        IInterval<T> Union(IInterval<T> other);
    }
}
