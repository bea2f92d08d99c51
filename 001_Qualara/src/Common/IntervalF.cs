using System;
using System.Collections.Generic;
using System.Diagnostics;
using Qualara.Exceptions;

namespace Qualara.Common
{
    /// <summary>
    /// A float counterpart of IntervalD with the same rules. Here ORI.NO is decided with the
    /// EPSILON tolerance, not exact equality.
    /// </summary>
    public class IntervalF : ICloneable, IEquatable<IntervalF>
    {
        private const double EPSILON = 0.0001;
        public const int INVALID = 0x0;
        public const int VALID_START = 0x1;
        public const int VALID_END = 0x2;
        public const int VALID = 0x3;

        private float start;
        private float end;
        private int valid = 0x0;
        private ORI ori;

        public virtual string Name { get; set; }

        /// <summary>
        /// Returns true if Start is valid
        /// </summary>
        public bool IsStartValid => (valid & VALID_START) == VALID_START;

        /// <summary>
        /// Returns true if End is valid
        /// </summary>
        public bool IsEndValid => (valid & VALID_END) == VALID_END;

        /// <summary>
        /// Starting float. First points to the start of the first pixel and the second point
        /// to the start of 2nd pixel. *END* points to the start of the last pixel.
        /// </summary>
        public float Start
        {
            get
            {
                if (IsStartValid)
                    return start;
                else
                    throw new QualaraException("Start is invalid");
            }
            set
            {
                start = value;

                valid |= VALID_START;
                if (IsValid)
                    CalculateOri();
            }
        }

        /// <summary>
        /// FloatStart forwards to Start, so it has the same validity checks and the same
        /// recomputation of Ori.
        /// </summary>
        public float FloatStart
        {
            get => Start;
            set => Start = value;
        }

        /// <summary>
        /// Ending float. Points to the start of the last pixel.
        /// </summary>
        public float End
        {
            get
            {
                if (IsEndValid)
                    return end;
                else
                    throw new QualaraException("End is invalid");
            }
            set
            {
                end = value;

                valid |= VALID_END;
                if (IsValid)
                    CalculateOri();
            }
        }

        public float FloatEnd
        {
            get => End;
            set => End = value;
        }

        /// <summary>
        /// Left-most point of the interval. Ori can be ORI.DIR or 
        /// ORI.OPP.
        /// Left = ori == ORI.DIR ? Start : End;
        /// </summary>
        public float Left
        {
            // Left is the smaller end regardless of orientation and throws unless both ends are
            // set.
            get => valid == VALID ? Math.Min(start, end) : throw new QualaraException("Interval is invalid");
        }

        public float FloatLeft
        {
            get => Left;
        }

        /// <summary>
        /// Right-most point of the interval. Ori can be ORI.DIR or 
        /// ORI.OPP.
        /// Right = ori == ORI.DIR ? End : Start;
        /// </summary>
        public float Right
        {
            get => valid == VALID ? Math.Max(start, end) : throw new QualaraException("Interval is invalid");
        }

        public float FloatRight
        {
            get => Right;
        }

        /// <summary>
        /// Center point of the interval.
        /// </summary>
        public float Center
        {
            get => IsValid ? Left + Length / 2 : throw new QualaraException("Interval is invalid");

            set
            {
                if (!IsValid)
                    throw new QualaraException("Interval is invalid");

                // Length is captured first because setting Start recomputes Ori. End is placed len
                // from Start, so Length is kept.
                var len = Length;
                if (Ori == ORI.DIR)
                {
                    Start = value - len / 2;
                    End   = Start + len;
                }
                else if (Ori == ORI.OPP)
                {
                    Start = value + len / 2;
                    End   = Start - len;
                }
                else
                {
                    Start = value;
                    End   = value;
                }
            }
        }

        /// <summary>
        /// Whether Start and End are both set.
        /// </summary>
        public bool IsValid => valid == VALID;

        /// <summary>
        /// This returns ORI (ORI.DIR, ORI.OPP, or ORI.NO).
        /// This can be manually set, but will only change if both Start and End are valid
        /// and equal. Otherwise it will be ignored.
        /// </summary>
        public ORI Ori
        {
            get => ori;
            set
            {
                // Only a point interval, one whose ends are within EPSILON, accepts a manual
                // direction. Setting either end later recomputes it.
                if (IsStartValid && IsEndValid && Math.Abs(Start - End) < EPSILON)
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
                        throw new QualaraException($"No delta for ORI {Ori}");
                }
            }
        }

        /// <summary>
        /// Length is End - Start for ORI.DIR, otherwise Start - End.
        /// </summary>
        public float Length
        {
            // Length is positive for both DIR and OPP. For ORI.NO it is Start - End, which here
            // can be a small nonzero value below EPSILON.
            get => valid == VALID ? (ori == ORI.DIR ? End - Start : Start - End) : throw new QualaraException("Interval is invalid");
        }

        public float FloatLength => Length;

        private static readonly IComparer<float> DIR_ORI_COMPARER = new DirOriComparer();
        private static readonly IComparer<float> OPP_ORI_COMPARER = new OppOriComparer();

        public IComparer<float> CoordComparer => ORI.OPP == Ori ? OPP_ORI_COMPARER : DIR_ORI_COMPARER;

        internal class DirOriComparer : IComparer<float>
        {
            public int Compare(float x, float y)
            {
                // Coordinates are compared by their exact float order.
                return x.CompareTo(y);
            }
        }

        internal class OppOriComparer : IComparer<float>
        {
            public int Compare(float x, float y)
            {
                return y.CompareTo(x);
            }
        }

        public void MoveTo(float newStart)
        {
            float oldLength = this.Length;
            var oldOri = Ori;
            // Length and Ori are read before Start changes because the setter recomputes Ori. For
            // example, a DIR interval of length 10 moved to 0 ends at 10.
            Start = newStart;
            if (oldOri == ORI.DIR) {
                End = Start + oldLength;
            } else {
                End = Start - oldLength;
            }
        }

        public IntervalF(float start, float end)
        {
            Set(start, end);
        }

        public IntervalF()
        {
            // this is the same as INVALID, defined as 0x0, but we set 
            // it manually to make sure all is kept in check.
            valid = 0x0;
        }

        public IntervalF(float start, float end, ORI ori)
        {
            Set(start, end);

            // A direction given for a point interval is kept. A direction contradicting the ends
            // throws, and ORI.NO always overrides the inferred one.
            if (this.ori != ORI.NO && ori != ORI.NO && this.ori != ori)
                throw new QualaraException(string.Format("Invalid ORI: inferred {0} but {1} was passed",
                    this.ori, ori));
            this.ori = ori;
        }

        public void Set(float istart, float iend)
        {
            start = istart;
            end = iend;
            valid = VALID;
            CalculateOri();
        }

        private void CalculateOri()
        {
            if (Start > End)
                ori = ORI.OPP;
            else
                ori = ORI.DIR;

            // A tolerance is used so that float rounding still gives ORI.NO for ends that are
            // practically equal. For example, 1.00005 and 1.0 count as a point.
            if (Math.Abs(Start - End) < EPSILON)
                ori = ORI.NO;
        }

        /// <summary>
        /// Makes this Interval equal to the other, not check.
        /// </summary>
        public void Assign(IntervalF other)
        {
            start = other.Start;
            end = other.End;
            ori = other.Ori;
            Name = other.Name;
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
        public bool GrowOri(IntervalF other)
        {
            // Trace.Assert only reports failure. An invalid other then makes Assign throw when it
            // reads other.Start.
            Trace.Assert(other.IsValid);
            if (!IsValid)
            {
                Assign(other);
                return true;
            }

            // DIR against OPP cannot be merged and returns false. A point interval adopts the
            // other side's direction.
            if (ori == other.Ori ||
                ((ori == ORI.NO && other.ori != ORI.NO) ||
                 (ori != ORI.NO && other.ori == ORI.NO)))
            {
                if (ori == ORI.DIR)
                {
                    Set(Math.Min(start, other.start), Math.Max(end, other.end));
                }
                else if (ori == ORI.OPP)
                {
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

        public IntervalF Intersection(IntervalF other)
        {
            // The result's orientation follows this interval, or other's DIR when this is a point.
            // other's Start and End are compared as they stand.
            if (Touches(other))
            {
                if (Ori == ORI.DIR || (Ori == ORI.NO && other.Ori == ORI.DIR))
                {
                    return new IntervalF(Math.Max(Start, other.Start),
                        Math.Min(End, other.End));
                }
                else
                {
                    return new IntervalF(Math.Min(Start, other.Start),
                        Math.Max(End, other.End));
                }
            }
            else
            {
                return new IntervalF();
            }
        }

        public IntervalF Union(IntervalF other)
        {
            if (Touches(other))
            {
                if (Ori == ORI.DIR || (Ori == ORI.NO && other.Ori == ORI.DIR))
                {
                    return new IntervalF(Math.Min(Start, other.Start),
                        Math.Max(End, other.End));
                }
                else
                {
                    return new IntervalF(Math.Max(Start, other.Start),
                        Math.Min(End, other.End));
                }
            }
            else
            {
                return new IntervalF();
            }
        }

        public virtual bool Touches(IntervalF i)
        {
            if (!i.IsValid)
                throw new QualaraException("The passed interval is not valid");
            return Touches(i.Left, i.Right);
        }

        public virtual bool Touches(Interval i)
        {
            if (!i.IsValid)
                throw new QualaraException("The passed interval is not valid");
            // The bounds are narrowed to float, which can round large or fine-grained coordinates.
            return Touches(i.Left, i.Right);
        }

        public virtual bool Touches(float left, float right)
        {
            if (!IsValid)
                throw new QualaraException("The interval is not valid");
            if (right < left)
                throw new QualaraException("Touches: incoming right<left");

            // Endpoints are inclusive, so intervals that only share a boundary touch.
            if (left < Left)
                return (Left >= left && Left <= right);
            return left <= Right;
        }

        public float GetOverlap(IntervalF other)
        {
            Trace.Assert(IsValid);
            Trace.Assert(other.IsValid);

            if (!Touches(other))
                return 0;
            // The overlap is measured on the axis from Left to Right, so intervals sharing only an
            // endpoint give 0.
            if (Contains(other.Left))
                return Math.Min(Right, other.Right) - other.Left;
            if (Contains(other.Right))
                return other.Right - Math.Max(Left, other.Left);
            return Right - Left;
        }

        public bool Contains(float point)
        {
            Trace.Assert(IsValid);
            return (Left <= point && point <= Right);
        }

        /// <summary>
        /// Returns whether this interval contains parameter i.
        /// </summary>
        public virtual bool Contains(IntervalF i)
        {
            return (i.Left >= Left && i.Right <= Right);
        }

        public virtual bool Equals(IntervalF i)
        {
            if (i == null)
                return false;
            // Ends are compared exactly while CalculateOri uses EPSILON, so two intervals with the
            // same Ori can still be unequal by tiny amounts.
            return (Ori == i.Ori && Start == i.Start && End == i.End);
        }

        public override bool Equals(object o)
        {
            if (o == null)
                return false;

            IntervalF other = o as IntervalF;
            if (other == null)
                return false;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            // Truncated ends keep the hash consistent with Equals: equal intervals always have
            // equal ends.
            return ((int) Start << 16) ^ ((int) End);
        }

        public override string ToString()
        {
            // The text is shown one-based.
            if (Ori == ORI.DIR)
                return $"{Left + 1} --> {Right + 1}";
            if (Ori == ORI.OPP)
                return $"{Left + 1} <-- {Right + 1}";
            return $"{Left + 1} ??? {Right + 1}";
        }

        public IntervalF ShiftedBy(float offset)
        {
            return new IntervalF(start + offset, end + offset);
        }

        /// <summary>
        /// Returns an interval that is equal to this interval
        /// but with Start and End inverted.
        /// </summary>
        public IntervalF Inverted()
        {
            return new IntervalF(end, start);
        }

        /// <summary>
        /// Returns an interval that is this interval with
        /// the ORI changed to the one in the parameter.
        /// </summary>
        public IntervalF ToOri(ORI ori)
        {
            if (this.ori == ORI.NO || ori == ORI.NO)
                throw new QualaraException("Both ORIs must be known (DIR or OPP)");

            if (this.ori == ori) return (IntervalF) Clone();
            return Inverted();
        }

        public virtual object Clone()
        {
            return new IntervalF(Start, End, Ori);
        }

        public static ORI ParseOri(string str)
        {
            // An empty string throws because only the first character is read.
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
        public bool TrimLeft(float minValue)
        {
            bool trimmed = false;

            // A trimmed end can flip or collapse the direction, because each assignment recomputes
            // Ori.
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
        public bool TrimRight(float maxValue)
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
        public bool TrimLength(float maxLength)
        {
            if (Length > maxLength) {
                if (ori == ORI.DIR) {
                    // The result spans exactly maxLength, with Start kept fixed.
                    End = Start + maxLength;
                } else {
                    End = Start - maxLength;
                }
                return true;
            }
            return false;
        }
    }
}
