/*
 * Extends the generic interval with a settable orientation and settable Left and Right ends. It
 * redeclares containment, overlap, intersection and union for directional intervals, and T must be
 * comparable and equatable.
 */
using System;

namespace Qualara.Common
{
    public interface IDirectionalInterval<T> : IInterval<T>, IComparable<IDirectionalInterval<T>>, IEquatable<IDirectionalInterval<T>>
        where T : IComparable, IComparable<T>, IEquatable<T>
    {
        ORI Ori { get; set; }
        T Left { get; set; }
        T Right { get; set; }

        bool Contains(IDirectionalInterval<T> other);
        bool Overlaps(IDirectionalInterval<T> other);
        IDirectionalInterval<T> Intersect(IDirectionalInterval<T> other);
        IDirectionalInterval<T> Union(IDirectionalInterval<T> other);
    }
}
