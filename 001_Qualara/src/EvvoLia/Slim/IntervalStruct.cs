/*
 * Represents a closed range of non-negative integer points that has a direction, packed into two
 * ints so that the default value is an invalid interval. A direct interval stores start+1 and
 * end+1, with startPlusOne <= tail. An opposite interval stores right+1 and left-1, so
 * startPlusOne exceeds tail and the order of the two fields alone encodes orientation. Every
 * property decodes these fields, and the set operations work on the decoded Left and Right bounds.
 * ToString and Parse round-trip the text form.
 */
using System;
using Qualara.Common;

namespace EvvoLia.Slim
{
    public struct IntervalStruct : IEquatable<IntervalStruct>, IInterval
    {
        /// <summary>
        /// Zero in both fields marks an invalid interval; a valid one always has startPlusOne of at
        /// least 1.
        /// </summary>
        private readonly int startPlusOne;
        /// <summary>
        /// Holds right+1 for a direct interval and left-1 for an opposite one, e.g. 3-&gt;7 stores
        /// (4, 8) while 3&lt;-7 stores (8, 2).
        /// </summary>
        private readonly int tail;

        public int Start { get { return startPlusOne - 1; } }

        public int End
        {
            get
            {
                // For the opposite encoding (8, 2) this yields 3, the left bound; for the direct
                // (4, 8) it yields 7.
                if (startPlusOne > tail)
                    return tail + 1;
                return tail - 1;
            }
        }

        public bool IsDirect { get { return startPlusOne <= tail; } }

        public int Length
        {
            get
            {
                // Both branches count endpoints inclusively: (8, 2) gives 8-2-1 = 5, the same as
                // (4, 8) gives 8-4+1.
                if (startPlusOne > tail)
                    return startPlusOne - tail - 1;
                return tail - startPlusOne + 1;
            }
        }

        public bool IsValid { get { return startPlusOne > 0; } }

        /// <summary>
        /// An invalid interval decodes to Left = Right = -1, which keeps Contains and Overlaps
        /// false against any valid interval.
        /// </summary>
        public int Left
        {
            get
            {
                if (startPlusOne > tail)
                    return tail + 1;
                return startPlusOne - 1;
            }
        }

        public int Right
        {
            get
            {
                if (startPlusOne > tail)
                    return startPlusOne - 1;
                return tail - 1;
            }
        }

        public ORI Ori
        {
            get
            {
                if (startPlusOne > tail) return ORI.OPP;
                return ORI.DIR;
            }
        }


        public IntervalStruct(int point1, int point2)
        {
            if (point1 > point2)
            {
                var temp = point1;
                point1 = point2;
                point2 = temp;
            }

            // A negative lower endpoint produces the invalid state instead of throwing, matching
            // default(IntervalStruct).
            if (point1 < 0)
                startPlusOne = tail = 0;
            else
            {
                // After the swap only point2 can hold the larger value, and adding one to
                // int.MaxValue would overflow.
                if (point2 == int.MaxValue) throw new ArgumentException("Unable to create interval: endpoints should be less than int.MaxValue");

                startPlusOne = point1 + 1;
                tail = point2 + 1;
            }
        }



        public IntervalStruct(int point1, int point2, bool isDirect)
        {
            if (point1 > point2)
            {
                var temp = point1;
                point1 = point2;
                point2 = temp;
            }

            if (point1 < 0)
                startPlusOne = tail = 0;
            else
            {
                if (point2 == int.MaxValue) throw new ArgumentException("Unable to create interval: endpoints should be less than int.MaxValue");

                if (isDirect)
                {
                    startPlusOne = point1 + 1;
                    tail = point2 + 1;
                }
                else
                {
                    // The gap of two between the fields keeps startPlusOne > tail even for a
                    // single point, e.g. (5, 5, false) stores (6, 4).
                    startPlusOne = point2 + 1;
                    tail = point1 - 1;
                }
            }
        }



        public IntervalStruct(IntervalStruct other)
        {
            startPlusOne = other.startPlusOne;
            tail = other.tail;
        }      
        


        /// <summary>
        /// The chained constructor re-sorts Start and End, so only the orientation changes; an
        /// invalid source stays invalid because its Start is -1.
        /// </summary>
        public IntervalStruct(IntervalStruct other, bool isDirect) : this(other.Start, other.End, isDirect)
        {
        }


        #region Contains & overlaps & union & intersect & complement

        public bool Contains(int point)
        {
            return point >= 0 && Left <= point && point <= Right;
        }

        public bool Contains(IntervalStruct other)
        {
            return other.IsValid && Left <= other.Left && other.Right <= Right;
        }

        public bool Overlaps(IntervalStruct other)
        {
            return other.IsValid && Right >= other.Left && other.Right >= Left;
        }

        /// <summary>
        /// The result spans from the smaller Left to the larger Right and keeps this orientation,
        /// so disjoint 2-&gt;4 and 8-&gt;9 give 2-&gt;9, covering the gap.
        /// </summary>
        public IntervalStruct Union(IntervalStruct other)
        {
            if (!IsValid)
                return other;

            if (!other.IsValid)
                return this;

            return new IntervalStruct(Math.Min(Left, other.Left), Math.Max(Right, other.Right), IsDirect);
        }

        /// <summary>
        /// An invalid side has bounds -1, so the range comes out empty or negative and ends as the
        /// invalid value; touching ranges 2-&gt;5 and 5-&gt;8 yield 5-&gt;5.
        /// </summary>
        public IntervalStruct Intersect(IntervalStruct other)
        {
            var newLeft = Math.Max(Left, other.Left);
            var newRight = Math.Min(Right, other.Right);

            if (newLeft <= newRight)
                return new IntervalStruct(newLeft, newRight, IsDirect);

            return new IntervalStruct();
        }

        /// <summary>
        /// Reverses orientation over the same points rather than computing a set complement.
        /// </summary>
        public IntervalStruct Complement()
        {
            return new IntervalStruct(Start, End, !IsDirect);
        }
        #endregion

        public Interval ToInterval()
        {
            return new Interval(Start, End, IsDirect ? ORI.DIR : ORI.OPP);
        }


        #region Equals & compare & hash

        /// <summary>
        /// Orientation is part of equality, so 3-&gt;7 and 3&lt;-7 are not equal.
        /// </summary>
        public bool Equals(IntervalStruct other)
        {
            return startPlusOne == other.startPlusOne && tail == other.tail;
        }

        public override bool Equals(object other)
        {
            return (other is IntervalStruct) && Equals((IntervalStruct)other);
        }

        public override int GetHashCode()
        {
            return startPlusOne * 100003 + tail;
        }

        #endregion

        public override string ToString()
        {
            // Both forms print the left bound first, so 3<-7 means Start 7, End 3.
            return IsDirect ? string.Format("{0}->{1}", Start, End) : string.Format("{0}<-{1}", End, Start);
        }

        public static IntervalStruct Parse(String s)
        {
            try
            {
                bool isDirect = true;
                var pos = s.IndexOf("->", StringComparison.Ordinal);
                if (pos < 0)
                {
                    isDirect = false;
                    pos = s.IndexOf("<-", StringComparison.Ordinal);
                }
                if (pos < 0) throw new FormatException("Direction mark not found.");
                var p1 = int.Parse(s.Substring(0, pos));
                var p2 = int.Parse(s.Substring(pos + 2));
                // For "3<-7" p1 is 3 and p2 is 7, and the opposite constructor restores Start 7;
                // out-of-range values give the invalid interval instead of an exception.
                return (p1 < 0 || (p2 == int.MaxValue)) ? new IntervalStruct() : new IntervalStruct(p1, p2, isDirect);
            }
            catch (Exception ex)
            {
                // Any failure, including a null string or non-numeric text, is rethrown as
                // FormatException with the cause as inner exception.
                throw new FormatException("Unable to parse string. Expected format: Start->End or End<-Start.", ex);
            }
        }
    }
}
