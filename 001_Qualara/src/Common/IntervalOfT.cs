using System;

namespace Qualara.Common
{
    /// <summary>
    /// An interval of comparable values, both ends inclusive. The ends may be given in either
    /// order; containment, overlap, intersection and union work on the lower and upper end.
    /// </summary>
    public class Interval<T> : IInterval<T> where T : IComparable, IComparable<T>, IEquatable<T>
    {
        public T Start { get; set; }
        public T End { get; set; }

        public Interval(T start, T end)
        {
            Start = start;
            End = end;
        }

        private T Lower => Start.CompareTo(End) <= 0 ? Start : End;
        private T Upper => Start.CompareTo(End) <= 0 ? End : Start;

        private static T Min(T a, T b) => a.CompareTo(b) <= 0 ? a : b;
        private static T Max(T a, T b) => a.CompareTo(b) >= 0 ? a : b;
        private static T LowerOf(IInterval<T> i) => Min(i.Start, i.End);
        private static T UpperOf(IInterval<T> i) => Max(i.Start, i.End);

        public bool Contains(T value)
        {
            return Lower.CompareTo(value) <= 0 && value.CompareTo(Upper) <= 0;
        }

        public bool Contains(IInterval<T> other)
        {
            return Lower.CompareTo(LowerOf(other)) <= 0 && UpperOf(other).CompareTo(Upper) <= 0;
        }

        /// <summary>
        /// Shared ends count: 1-3 and 3-5 overlap.
        /// </summary>
        public bool Overlaps(IInterval<T> other)
        {
            return Lower.CompareTo(UpperOf(other)) <= 0 && LowerOf(other).CompareTo(Upper) <= 0;
        }

        /// <summary>
        /// The common part, or null when the intervals do not overlap.
        /// </summary>
        public IInterval<T> Intersect(IInterval<T> other)
        {
            if (!Overlaps(other))
                return null;
            return new Interval<T>(Max(Lower, LowerOf(other)), Min(Upper, UpperOf(other)));
        }

        /// <summary>
        /// The smallest interval that covers both.
        /// </summary>
        public IInterval<T> Union(IInterval<T> other)
        {
            return new Interval<T>(Min(Lower, LowerOf(other)), Max(Upper, UpperOf(other)));
        }

        public int CompareTo(IInterval<T> other)
        {
            if (ReferenceEquals(other, null))
                return 1;
            var c = Start.CompareTo(other.Start);
            return c != 0 ? c : End.CompareTo(other.End);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as IInterval<T>);
        }

        public bool Equals(IInterval<T> other)
        {
            if (ReferenceEquals(other, null))
                return false;
            return Start.Equals(other.Start) && End.Equals(other.End);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IInterval<T>);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Start == null ? 0 : Start.GetHashCode()) * 397) ^ (End == null ? 0 : End.GetHashCode());
            }
        }

        public override string ToString()
        {
            return $"{Start}-{End}";
        }
    }
}
