using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Qualara.Exceptions;

namespace Qualara.Common
{
    /// <summary>
    /// An interval is a Start and an End whose order gives its direction: Start &lt; End is
    /// ORI.DIR, Start &gt; End is ORI.OPP and Start == End is ORI.NO. Each end is set separately,
    /// so an instance can have neither, one or both ends valid.
    /// </summary>
    public class IntervalD : ICloneable, IEquatable<IntervalD>
    {
        private const double EPSILON = 0.0001;
        public const int INVALID = 0x0;
        public const int VALID_START = 0x1;
        public const int VALID_END = 0x2;
        public const int VALID = 0x3;

        private double start;
        private double end;
        /// <summary>
        /// Bit mask of VALID_START and VALID_END. Only when both bits are set (VALID) can Left,
        /// Right, Length and Center be read.
        /// </summary>
        private int valid = 0x0;
        private ORI ori;

        public virtual string Name { get; set; }

        /// <summary>
        /// Returns true if Start is valid
        /// </summary>
        public bool IsStartValid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => (valid & VALID_START) == VALID_START;
        }
        /// <summary>
        /// Returns true if End is valid
        /// </summary>
        public bool IsEndValid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)] get => (valid & VALID_END) == VALID_END;
        }

        /// <summary>
        /// Starting double. First points to the start of the first pixel and the second point
        /// to the start of 2nd pixel. *END* points to the start of the last pixel.
        /// </summary>
        public double Start
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                if (IsStartValid)
                    return start;
                else
                    throw new QualaraException("Start is invalid");
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                start = value;

                // Ori is recomputed only once both ends are set, so setting the first end never
                // reads the other, unset one.
                valid |= VALID_START;
                if (IsValid)
                    CalculateOri();
            }
        }

        /// <summary>
        /// Ending double. Points to the start of the last pixel.
        /// </summary>
        public double End
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                if (IsEndValid)
                    return end;
                else
                    throw new QualaraException("End is invalid");
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                end = value;

                valid |= VALID_END;
                if (IsValid)
                    CalculateOri();
            }
        }

        /// <summary>
        /// Left-most point of the interval. Ori can be ORI.DIR or 
        /// ORI.OPP.
        /// Left = ori == ORI.DIR ? Start : End;
        /// </summary>
        public double Left
        {
            // This is Math.Min, so Left is the smaller end whatever the orientation. With ORI.NO
            // it equals both ends.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => valid == VALID ? Math.Min(start, end) : throw new QualaraException("Interval is invalid");
        }

        /// <summary>
        /// Right-most point of the interval. Ori can be ORI.DIR or 
        /// ORI.OPP.
        /// Right = ori == ORI.DIR ? End : Start;
        /// </summary>
        public double Right
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => valid == VALID ? Math.Max(start, end) : throw new QualaraException("Interval is invalid");
        }

        /// <summary>
        /// Center point of the interval.
        /// </summary>
        public double Center
        {
            get
            {
                return IsValid ? Left + Length / 2 : throw new QualaraException("Interval is invalid");
            }
            set
            {
                if (!IsValid)
                    throw new QualaraException("Interval is invalid");

                // Length is captured before Start changes, because writing Start recomputes Ori
                // and the new Start and old End would give a different length.
                double len = this.Length;
                if (Ori == ORI.DIR)
                {
                    Start = value - len / 2;
                    // End is placed len after Start, so Length is kept. For example, a DIR
                    // interval 10..20 (Length 10) centred on 50 becomes 45..55.
                    End = Start + len;
                }
                else if (Ori == ORI.OPP)
                {
                    Start = value + len / 2;
                    End = Start - len;
                }
                else
                {
                    Start = value;
                    End = value;
                }
            }
        }

        /// <summary>
        /// Whether Start and End are both set.
        /// </summary>
        public bool IsValid
        {
            get => valid == VALID;
        }

        /// <summary>
        /// This returns ORI (ORI.DIR, ORI.OPP, or ORI.NO).
        /// This can be manually set, but will only change if the interval is valid
        /// and Start and End are equal. Otherwise it will be ignored.
        /// </summary>
        public ORI Ori
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ori;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // The setter ignores the value unless the interval is valid and its ends lie
                // within EPSILON. A direction can therefore only be forced on a point interval,
                // and CalculateOri later overwrites it whenever either end is set again.
                if (IsValid && Math.Abs(Start - End) < EPSILON)
                    ori = value;
            }
        }

        public bool IsDir => Ori == ORI.DIR;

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
                        // ORI.NO has no step direction, so callers must handle point intervals
                        // before asking for Delta.
                        throw new QualaraException($"No delta for ORI {Ori}");
                }
            }
        }

        /// <summary>
        /// Length is End - Start for ORI.DIR, otherwise Start - End.
        /// </summary>
        public double Length
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => valid == VALID ? (ori == ORI.DIR ? End - Start : Start - End) : throw new QualaraException("Interval is invalid");
        }

        private static readonly IComparer<double> DIR_ORI_COMPARER = new DirOriComparer();
        private static readonly IComparer<double> OPP_ORI_COMPARER = new OppOriComparer();

        public IComparer<double> CoordComparer
        {
            get => ORI.OPP == Ori ? OPP_ORI_COMPARER : DIR_ORI_COMPARER;
        }

        internal class DirOriComparer : IComparer<double>
        {
            public int Compare(double x, double y)
            {
                // The coordinates are compared exactly. For example, Compare(2.7, 2.1) returns a
                // positive value.
                return x.CompareTo(y);
            }
        }

        internal class OppOriComparer : IComparer<double>
        {
            public int Compare(double x, double y)
            {
                return y.CompareTo(x);
            }
        }

        /// <summary>
        /// Unlike the Ori setter, this assigns unconditionally, even when it contradicts the order
        /// of Start and End.
        /// </summary>
        public void SetOri(ORI ori1)
        {
            ori = ori1;
        }

        public void MoveTo(double newStart)
        {
            // Length and Ori are taken before Start moves because setting Start recomputes Ori.
            // For example, a DIR interval of length 10 moved to 0 ends at 10.
            double oldLength = this.Length;
            ORI oldOri = this.Ori;
            Start = newStart;
            if (oldOri == ORI.DIR)
                End = Start + oldLength;
            else
                End = Start - oldLength;
        }

        public IntervalD(double start, double end)
        {
            Set(start, end);
        }

        public IntervalD()
        {
            // this is the same as INVALID, defined as 0x0, but we set 
            // it manually to make sure all is kept in check.
            valid = 0x0;
        }

        public IntervalD(double start, double end, ORI ori)
        {
            Set(start, end);

            // A direction passed with a point interval (inferred ORI.NO) is accepted, which is how
            // a point gets a DIR or OPP direction. A direction that contradicts Start and End
            // throws. When ORI.NO is passed, the inferred direction is replaced by ORI.NO.
            if ((this.ori != ORI.NO && ori != ORI.NO) && (this.ori != ori))
                throw new QualaraException(string.Format("Invalid ORI: inferred {0} but {1} was passed",
                    this.ori, ori));
            this.ori = ori;
        }

        public IntervalD(Interval other)
        {
            Set(other.Start, other.End);
        }

        public void Set(double istart, double iend)
        {
            start = istart;
            end = iend;
            valid = VALID;
            CalculateOri();
        }

        private void CalculateOri()
        {
            // Exact equality decides ORI.NO here, unlike the EPSILON tolerance in the Ori setter.
            if (Start > End)
                ori = ORI.OPP;
            else
                ori = ORI.DIR;

            if (Start == End)
                ori = ORI.NO;
        }

        /// <summary>
        /// Makes this Interval equal to the other, not check.
        /// </summary>
        public void Assign(IntervalD other)
        {
            start = other.Start;
            end = other.End;
            ori = other.Ori;
            Name = other.Name;
            // The validity mask is copied last. Reading other.Start and other.End above throws if
            // either end of other is unset.
            valid = other.valid;
        }

        /// <summary>
        /// Grows this interval with other,
        /// only if orientations are compatible.
        /// In this case Start and End are compared.
        /// Start is grown by the minimum value, and end by the maximum.
        ///
        /// ORI can be incompatible if both ORI are set as DIR or OPP,
        /// but are opposite eachother.
        /// </summary>
        public bool GrowOri(IntervalD other)
        {
            if (!IsValid)
            {
                // An invalid interval simply becomes a copy of other, including its Name.
                Assign(other);
                return true;
            }

            // Growing is allowed when both directions match or when at least one side is a point.
            // DIR against OPP returns false and leaves this interval unchanged.
            if ((ori == other.Ori) ||
                ((ori == ORI.NO && other.ori != ORI.NO) ||
                 (ori != ORI.NO && other.ori == ORI.NO)))
            {
                if (ori == ORI.DIR)
                {
                    Set(Math.Min(start, other.start), Math.Max(end, other.end));
                }
                else if (ori == ORI.OPP)
                {
                    // For OPP, Start is the larger end, so growing takes the max of the starts and
                    // the min of the ends.
                    Set(Math.Max(start, other.start), Math.Min(end, other.end));
                }
                else if (other.ori == ORI.DIR)
                {
                    Set(Math.Min(start, other.start), Math.Max(end, other.end));
                }
                else
                {
                    Set(Math.Max(start, other.start), Math.Min(end, other.end));
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        public IntervalD Intersection(IntervalD other)
        {
            // The combined interval keeps this interval's orientation, or other's DIR when this is
            // a point. For a DIR interval, other is still read through its own Start and End, so
            // other should share the orientation.
            if (Touches(other))
            {
                if (Ori == ORI.DIR || (Ori == ORI.NO && other.Ori == ORI.DIR))
                {
                    return new IntervalD(Math.Max(Start, other.Start),
                        Math.Min(End, other.End));
                }
                else
                {
                    return new IntervalD(Math.Min(Start, other.Start),
                        Math.Max(End, other.End));
                }
            }
            else
            {
                // A disjoint input yields an invalid interval rather than null.
                return new IntervalD();
            }
        }

        public IntervalD Union(IntervalD other)
        {
            if (Touches(other))
            {
                if (Ori == ORI.DIR || (Ori == ORI.NO && other.Ori == ORI.DIR))
                {
                    return new IntervalD(Math.Min(Start, other.Start),
                        Math.Max(End, other.End));
                }
                else
                {
                    return new IntervalD(Math.Max(Start, other.Start),
                        Math.Min(End, other.End));
                }
            }
            else
            {
                return new IntervalD();
            }
        }

        public virtual bool Touches(IntervalD i)
        {
            if (!i.IsValid)
                throw new QualaraException("The passed interval is not valid");
            return Touches(i.Left, i.Right);
        }

        public virtual bool Touches(Interval i)
        {
            if (!i.IsValid)
                throw new QualaraException("The passed interval is not valid");
            return Touches(i.Left, i.Right);
        }

        public virtual bool Touches(double left, double right)
        {
            if (!IsValid)
                throw new QualaraException("The interval is not valid");
            if (right < left)
                throw new QualaraException("Touches: incoming right<left");

            // When the query begins left of this interval, it overlaps only if it reaches Left.
            // Otherwise it overlaps if it begins at or before Right. Shared endpoints count as
            // touching.
            if (left < Left)
                return (Left >= left && Left <= right);
            return left <= Right;
        }

        public double GetOverlap(IntervalD other)
        {
            System.Diagnostics.Trace.Assert(IsValid);
            System.Diagnostics.Trace.Assert(other.IsValid);

            if (!Touches(other))
                return 0;
            // Overlap is measured between Left and Right, so it is 0 when the intervals only share
            // an endpoint. For example, 0..10 and 5..20 give 5.
            if (Contains(other.Left))
                return Math.Min(Right, other.Right) - other.Left;
            if (Contains(other.Right))
                return other.Right - Math.Max(Left, other.Left);
            return Right - Left;
        }

        public bool Contains(double point)
        {
            System.Diagnostics.Trace.Assert(IsValid);
            return (Left <= point && point <= Right);
        }

        /// <summary>
        /// Returns whether this interval contains parameter i.
        /// </summary>
        public virtual bool Contains(IntervalD i)
        {
            return (i.Left >= Left && i.Right <= Right);
        }

        public virtual bool Equals(IntervalD i)
        {
            if (i == null)
                return false;
            // Ori is compared as well as the ends, so two point intervals at the same place are
            // unequal if one has been forced to DIR.
            return (Ori == i.Ori && Start == i.Start && End == i.End);
        }

        public override bool Equals(object o)
        {
            if (o == null)
                return false;

            IntervalD other = o as IntervalD;
            if (other == null)
                return false;
            return Equals(other);
        }

        public static bool SafeEquals(IntervalD i1, IntervalD i2)
        {
            if (i1 == null) return i2 == null;
            if (i2 == null) return false;

            if (!i1.IsValid)
                return !i2.IsValid;

            return i2.IsValid && i1.Equals(i2);
        }

        public override int GetHashCode()
        {
            // Both ends are truncated to int, so intervals that differ only in fractions share a
            // hash, which stays consistent with Equals.
            return ((int) Start << 16) ^ ((int) End);
        }

        public override string ToString()
        {
            // The text is shown one-based: stored 0..9 prints "1 --> 10".
            if (Ori == ORI.DIR)
                return $"{Left + 1} --> {Right + 1}";
            else if (Ori == ORI.OPP)
                return $"{Left + 1} <-- {Right + 1}";
            else
                return $"{Left + 1} ??? {Right + 1}";
        }

        public IntervalD ShiftedBy(double offset)
        {
            return new IntervalD(start + offset, end + offset);
        }

        /// <summary>
        /// Returns an interval that is equal to this interval
        /// but with Start and End inverted.
        /// </summary>
        public IntervalD Inverted()
        {
            return new IntervalD(end, start);
        }

        /// <summary>
        /// Returns an interval that is this interval with
        /// the ORI changed to the one in the parameter.
        /// </summary>
        public IntervalD ToOri(ORI ori)
        {
            if (this.ori == ORI.NO || ori == ORI.NO)
                throw new QualaraException("Both ORIs must be known (DIR or OPP)");

            if (this.ori == ori) return (IntervalD)Clone();
            return Inverted();
        }

        public virtual object Clone()
        {
            return new IntervalD(Start, End, Ori);
        }

        public static ORI ParseOri(string str)
        {
            // Only the first character is cast to the enum value, so an empty string throws.
            return (ORI) str[0];
        }

        /// <summary>
        /// Marks this interval as invalid.
        /// </summary>
        public void Invalidate()
        {
            valid = INVALID;
        }

        /// <summary>
        /// Adjusts this interval so that it is not below the specified minimum.
        /// </summary>
        /// <returns>true of this interval was changed due to bound restrictions.</returns>
        public bool TrimLeft(double minValue)
        {
            bool trimmed = false;

            // Each end is trimmed independently. An interval lying wholly below minValue collapses
            // to the point minValue, with ORI.NO.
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
        /// Adjusts this interval so that it is not above the specified maximum.
        /// </summary>
        /// <returns>true of this interval was changed due to bound restrictions.</returns>
        public bool TrimRight(double maxValue)
        {
            bool trimmed = false;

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
        /// Trims the length of this interval to a maximum value.
        /// The start value is left untouched.
        /// </summary>
        public bool TrimLength(double maxLength)
        {
            // The End written here is Start ± maxLength, the same placement used by MoveTo and
            // Center.
            if (Length > maxLength)
            {
                if (ori == ORI.DIR)
                    End = Start + maxLength;
                else
                    End = Start - maxLength;
                return true;
            }
            return false;
        }

        /// <summary>
        /// It states that the interval is empty if it is not valid
        /// </summary>
        public bool IsEmpty => !IsValid;

        /// <summary>
        /// Adjusts this interval so that it lies between bottom and top.
        /// <param name="bottom">Most-left value, typically 0</param>
        /// <param name="top">Most-right value, typically size of the sub-window that is being examined</param>
        /// </summary>
        public void TrimWithin(double bottom, double top)
        {
            // When bottom is greater than top the later right trim wins, and both ends end up
            // equal to top.
            TrimLeft(bottom);
            TrimRight(top);
        }
    }
}
