using System;
using System.Collections.Generic;
using Qualara.Exceptions;

namespace Qualara.Common
{
    /// <summary>
    /// A stretch of sequence positions, both ends inclusive, whose order gives its direction:
    /// Start &lt; End is ORI.DIR, Start &gt; End is ORI.OPP and Start == End is ORI.NO. Left and
    /// Right are the ends in coordinate order. Each end is set separately, so an instance can have
    /// neither, one or both ends valid; an interval made with no ends is invalid, and empty.
    /// </summary>
    public class Interval : IInterval, ILightInterval<int>, ICloneable, IEquatable<Interval>, IComparable<Interval>
    {
        public const int INVALID = 0x0;
        public const int VALID_START = 0x1;
        public const int VALID_END = 0x2;
        public const int VALID = 0x3;

        private int start;
        private int end;
        private int valid;
        private ORI ori;

        public virtual string Name { get; set; }

        public Interval()
        {
            valid = INVALID;
        }

        public Interval(int start, int end)
        {
            Set(start, end);
        }

        /// <summary>
        /// A direction given with a point interval is kept; one that contradicts Start and End
        /// throws.
        /// </summary>
        public Interval(int start, int end, ORI ori)
        {
            Set(start, end);
            if (this.ori != ORI.NO && ori != ORI.NO && this.ori != ori)
                throw new QualaraException($"Invalid ORI: inferred {this.ori} but {ori} was passed");
            this.ori = ori;
        }

        public Interval(string name, int start, int end, ORI ori) : this(start, end, ori)
        {
            Name = name;
        }

        /// <summary>
        /// An invalid interval, for callers that need an empty one.
        /// </summary>
        public static Interval EmptyInterval => new Interval();

        public bool IsStartValid => (valid & VALID_START) == VALID_START;
        public bool IsEndValid => (valid & VALID_END) == VALID_END;
        public bool IsValid => valid == VALID;
        public bool IsEmpty => !IsValid;

        public static bool IsNullOrEmpty(Interval interval)
        {
            return interval == null || interval.IsEmpty;
        }

        public int Start
        {
            get => IsStartValid ? start : throw new QualaraException("Start is invalid");
            set
            {
                start = value;
                valid |= VALID_START;
                if (IsValid)
                    CalculateOri();
            }
        }

        public int End
        {
            get => IsEndValid ? end : throw new QualaraException("End is invalid");
            set
            {
                end = value;
                valid |= VALID_END;
                if (IsValid)
                    CalculateOri();
            }
        }

        public int Left => IsValid ? Math.Min(start, end) : throw new QualaraException("Interval is invalid");
        public int Right => IsValid ? Math.Max(start, end) : throw new QualaraException("Interval is invalid");

        /// <summary>
        /// Both ends count, so 3..5 and 5..3 each have length 3.
        /// </summary>
        public int Length => Right - Left + 1;

        /// <summary>
        /// Consecutive pieces from Left to Right, each maxLength long but the last: 0..9999 chopped by
        /// 4000 gives 0..3999, 4000..7999 and 8000..9999.
        /// </summary>
        public IEnumerable<Interval> Chop(int maxLength)
        {
            if (maxLength <= 0)
                throw new ArgumentOutOfRangeException(nameof(maxLength));
            for (int left = Left, right = Right; left <= right; left += maxLength)
                yield return new Interval(left, Math.Min(right, left + maxLength - 1));
        }

        public int Center => (Left + Right) / 2;

        /// <summary>
        /// Can be set only on a valid point interval, to give it a direction; otherwise ignored.
        /// </summary>
        public ORI Ori
        {
            get => ori;
            set
            {
                if (IsValid && start == end)
                    ori = value;
            }
        }

        public bool IsDir => Ori == ORI.DIR;

        /// <summary>
        /// The step from Start toward End: 1 for ORI.DIR, -1 for ORI.OPP.
        /// </summary>
        public int Delta
        {
            get
            {
                switch (Ori)
                {
                    case ORI.DIR:
                        return 1;
                    case ORI.OPP:
                        return -1;
                    default:
                        throw new QualaraException($"No delta for ORI {Ori}");
                }
            }
        }

        private static readonly IComparer<int> DIR_ORI_COMPARER = Comparer<int>.Default;
        private static readonly IComparer<int> OPP_ORI_COMPARER = Comparer<int>.Create((x, y) => y.CompareTo(x));

        /// <summary>
        /// Orders coordinates in the direction of the interval.
        /// </summary>
        public IComparer<int> CoordComparer => ORI.OPP == Ori ? OPP_ORI_COMPARER : DIR_ORI_COMPARER;

        /// <summary>
        /// Unlike the Ori setter, this assigns unconditionally.
        /// </summary>
        public void SetOri(ORI ori1)
        {
            ori = ori1;
        }

        public void Set(int istart, int iend)
        {
            start = istart;
            end = iend;
            valid = VALID;
            CalculateOri();
        }

        private void CalculateOri()
        {
            ori = start == end ? ORI.NO : start > end ? ORI.OPP : ORI.DIR;
        }

        /// <summary>
        /// Makes this interval equal to the other, name and validity included.
        /// </summary>
        public void Assign(Interval other)
        {
            start = other.start;
            end = other.end;
            ori = other.ori;
            Name = other.Name;
            valid = other.valid;
        }

        /// <summary>
        /// Moves the interval so that it starts at newStart, keeping its length and direction.
        /// </summary>
        public void MoveTo(int newStart)
        {
            var oldLength = Length;
            var dir = Ori != ORI.OPP;
            Start = newStart;
            End = dir ? newStart + oldLength - 1 : newStart - oldLength + 1;
        }

        /// <summary>
        /// Grows this interval to cover other, when their directions agree (a point agrees with
        /// either); returns false, unchanged, for DIR against OPP. An invalid interval becomes a
        /// copy of other.
        /// </summary>
        public bool GrowOri(Interval other)
        {
            if (!IsValid)
            {
                Assign(other);
                return true;
            }
            if (ori != other.ori && ori != ORI.NO && other.ori != ORI.NO)
                return false;

            var opp = ori == ORI.OPP || (ori == ORI.NO && other.ori == ORI.OPP);
            var left = Math.Min(Left, other.Left);
            var right = Math.Max(Right, other.Right);
            if (opp)
                Set(right, left);
            else
                Set(left, right);
            return true;
        }

        /// <summary>
        /// The common part, in this interval's direction; an invalid interval when they do not
        /// touch.
        /// </summary>
        public Interval Intersection(Interval other)
        {
            if (!Touches(other))
                return new Interval();
            var left = Math.Max(Left, other.Left);
            var right = Math.Min(Right, other.Right);
            return Ori == ORI.OPP ? new Interval(right, left) : new Interval(left, right);
        }

        /// <summary>
        /// The interval covering both, in this interval's direction; an invalid interval when they
        /// do not touch.
        /// </summary>
        public Interval Union(Interval other)
        {
            if (!Touches(other))
                return new Interval();
            var left = Math.Min(Left, other.Left);
            var right = Math.Max(Right, other.Right);
            return Ori == ORI.OPP ? new Interval(right, left) : new Interval(left, right);
        }

        public virtual bool Touches(Interval i)
        {
            if (!i.IsValid)
                throw new QualaraException("The passed interval is not valid");
            return Touches(i.Left, i.Right);
        }

        /// <summary>
        /// True when the two share at least one position; shared ends count.
        /// </summary>
        public virtual bool Touches(int left, int right)
        {
            if (!IsValid)
                throw new QualaraException("The interval is not valid");
            if (right < left)
                throw new QualaraException("Touches: incoming right<left");
            return left <= Right && Left <= right;
        }

        public bool Overlaps(Interval other)
        {
            return other != null && other.IsValid && IsValid && Touches(other);
        }

        /// <summary>
        /// The number of positions the two share.
        /// </summary>
        public int GetOverlap(Interval other)
        {
            if (!Touches(other))
                return 0;
            return Math.Min(Right, other.Right) - Math.Max(Left, other.Left) + 1;
        }

        public bool Contains(int point)
        {
            return Left <= point && point <= Right;
        }

        public virtual bool Contains(Interval i)
        {
            return i.Left >= Left && i.Right <= Right;
        }

        public virtual bool Equals(Interval i)
        {
            if (ReferenceEquals(i, null))
                return false;
            if (!IsValid || !i.IsValid)
                return valid == i.valid && (!IsStartValid || start == i.start) && (!IsEndValid || end == i.end);
            return Ori == i.Ori && start == i.start && end == i.end;
        }

        public override bool Equals(object o)
        {
            return Equals(o as Interval);
        }

        public static bool SafeEquals(Interval i1, Interval i2)
        {
            if (i1 == null) return i2 == null;
            if (i2 == null) return false;
            if (!i1.IsValid)
                return !i2.IsValid;
            return i2.IsValid && i1.Equals(i2);
        }

        public override int GetHashCode()
        {
            return (start << 16) ^ end;
        }

        /// <summary>
        /// Orders by Left, then by Right.
        /// </summary>
        public int CompareTo(Interval other)
        {
            if (ReferenceEquals(other, null))
                return 1;
            var c = Left.CompareTo(other.Left);
            return c != 0 ? c : Right.CompareTo(other.Right);
        }

        /// <summary>
        /// Shown one-based: stored 0..9 prints "1 --> 10".
        /// </summary>
        public override string ToString()
        {
            if (!IsValid)
                return "(invalid)";
            if (Ori == ORI.DIR)
                return $"{Left + 1} --> {Right + 1}";
            if (Ori == ORI.OPP)
                return $"{Left + 1} <-- {Right + 1}";
            return $"{Left + 1} ??? {Right + 1}";
        }

        public Interval ShiftedBy(int offset)
        {
            return new Interval(start + offset, end + offset);
        }

        /// <summary>
        /// The same positions with Start and End swapped.
        /// </summary>
        public Interval Inverted()
        {
            return new Interval(end, start);
        }

        /// <summary>
        /// This interval in the given direction; both directions must be known.
        /// </summary>
        public Interval ToOri(ORI ori)
        {
            if (this.ori == ORI.NO || ori == ORI.NO)
                throw new QualaraException("Both ORIs must be known (DIR or OPP)");
            return this.ori == ori ? (Interval) Clone() : Inverted();
        }

        public virtual object Clone()
        {
            return new Interval(Start, End, Ori) { Name = Name };
        }

        /// <summary>
        /// Reads the first character: '+', '-' or '0'.
        /// </summary>
        public static ORI ParseOri(string str)
        {
            return (ORI) str[0];
        }

        public void Invalidate()
        {
            valid = INVALID;
        }

        /// <summary>
        /// Moves any end below minValue up to it; true if an end moved.
        /// </summary>
        public bool TrimLeft(int minValue)
        {
            var trimmed = false;
            if (Start < minValue)
            {
                Start = minValue;
                trimmed = true;
            }
            if (End < minValue)
            {
                End = minValue;
                trimmed = true;
            }
            return trimmed;
        }

        /// <summary>
        /// Moves any end above maxValue down to it; true if an end moved.
        /// </summary>
        public bool TrimRight(int maxValue)
        {
            var trimmed = false;
            if (Start > maxValue)
            {
                Start = maxValue;
                trimmed = true;
            }
            if (End > maxValue)
            {
                End = maxValue;
                trimmed = true;
            }
            return trimmed;
        }

        /// <summary>
        /// Shortens the interval to maxLength positions, keeping Start.
        /// </summary>
        public bool TrimLength(int maxLength)
        {
            if (Length <= maxLength)
                return false;
            End = Ori == ORI.OPP ? Start - maxLength + 1 : Start + maxLength - 1;
            return true;
        }

        public void TrimWithin(int bottom, int top)
        {
            TrimLeft(bottom);
            TrimRight(top);
        }
    }
}
