/*
 * Holds two text positions that may be in either order, with order-free Length, Left and Right,
 * plus overlap helpers that assume Start is not after End.
 */
using System;

namespace Qualara.GUI.HugeTextBox
{
    public class TextRange : ICloneable, IEquatable<TextRange>
    {
        public int Start { get; set; }
        public int End { get; set; }

        public void Reverse()
        {
            int temp = Start;
            Start = End;
            End = temp;
        }

        /// <summary>
        /// Setting Length moves End from Start, so a positive length leaves the range in order.
        /// </summary>
        public int Length
        {
            get
            {
                return Math.Abs(End - Start);
            }
            set
            {
                End = Start + value;
            }
        }

        public int Right
        {
            get
            {
                return Math.Max(Start, End);
            }
        }

        public int Left
        {
            get
            {
                return Math.Min(Start, End);
            }
        }

        public TextRange()
        {

        }

        public TextRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public void Clear()
        {
            Start = End = 0;
        }

        /// <summary>
        /// Ranges that only touch do not cross: 0..10 and 10..20 give 10 &lt; 10, which is false.
        /// </summary>
        public bool IsCrossing(TextRange other)
        {
            int maxStart = Math.Max(Start, other.Start);
            int minEnd = Math.Min(End, other.End);

            return maxStart < minEnd;
        }

        /// <summary>
        /// Shrinks this range to its overlap with other; disjoint ranges collapse to an empty range
        /// at End.
        /// </summary>
        public void LeaveCrossing(TextRange other)
        {
            Start = Math.Max(Start, other.Start);
            End = Math.Min(End, other.End);

            if (Start > End)
            {
                Start = End;
            }
        }

        public bool Equals(TextRange other)
        {
            return other != null && other.Start == Start && other.End == End;
        }

        public object Clone()
        {
            return (TextRange)this.MemberwiseClone();
        }
    }
}
