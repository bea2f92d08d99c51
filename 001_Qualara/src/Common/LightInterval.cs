/*
 * Value-type intervals. The generic LightInterval<T> stores left, right and length exactly as
 * given. The int, long and double variants store a start and an end whose order marks direction.
 * The int and long variants derive Left, Right and an inclusive Length from the ends, treat
 * (-1,-1) as EMPTY and parse "start:end" text. The double variant uses NaN ends for empty and a
 * plain difference for its length.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Qualara.Common {
    /// <summary>
    /// Left, Right and Length are stored as given, and nothing checks that Length agrees with the
    /// ends.
    /// </summary>
    public struct LightInterval<T> : ILightInterval<T>, IEquatable<LightInterval<T>> {
        private readonly T left;
        private readonly T right;
        private readonly T length;

        public LightInterval(T left, T right, T length) {
            this.left = left;
            this.right = right;
            this.length = length;
        }

        public T Left {
            get { return left; }
        }

        public T Right {
            get { return right; }
        }

        public T Length {
            get { return length; }
        }

        public override string ToString() {
            // Produces the "left>right|length" text that Parse reads back.
            return $"{Left}>{Right}|{Length}";
        }

        [UsedImplicitly]
        public static LightInterval<T> Parse(string s) {
            // Splits at the first '>' and the first '|' after it, then converts each piece with
            // Convert.ChangeType. So "4>9|6" gives left 4, right 9 and length 6, and a piece that
            // cannot convert to T throws.
            int idx1 = s.IndexOf('>');
            if(idx1 == -1) {
                throw new FormatException("Expected a string of the form \"1>2|3\", but got \"" + s + "\"");
            }
            int idx2 = s.IndexOf('|', idx1 + 1);
            if(idx2 == -1) {
                throw new FormatException("Expected a string of the form \"1>2|3\", but got \"" + s + "\"");
            }
            return new LightInterval<T>((T)Convert.ChangeType(s.Substring(0, idx1), typeof(T)),
                (T)Convert.ChangeType(s.Substring(idx1 + 1, idx2 - idx1 - 1), typeof(T)),
                (T)Convert.ChangeType(s.Substring(idx2 + 1), typeof(T)));
        }

        public bool Equals(LightInterval<T> other) {
            return EqualityComparer<T>.Default.Equals(left, other.left) 
                && EqualityComparer<T>.Default.Equals(right, other.right) 
                && EqualityComparer<T>.Default.Equals(length, other.length);
        }

        public override bool Equals(object obj) {
            if(obj == null) {
                return false;
            }
            return obj is LightInterval<T> && Equals((LightInterval<T>)obj);
        }

        public override int GetHashCode() {
            unchecked {
                // Combines all three fields by multiplying by 397 and XOR-ing, the same fields
                // that Equals compares.
                int hashCode = EqualityComparer<T>.Default.GetHashCode(left);
                hashCode = (hashCode * 397) ^ EqualityComparer<T>.Default.GetHashCode(right);
                hashCode = (hashCode * 397) ^ EqualityComparer<T>.Default.GetHashCode(length);
                return hashCode;
            }
        }
    }

#pragma warning disable RedundantExtendsListEntry
    /// <summary>
    /// Start may exceed End, and that order marks a reversed interval; Left, Right and Length read
    /// the same for both orders.
    /// </summary>
    public struct IntLightInterval : ILightInterval<int>, IEquatable<IntLightInterval>, IEquatable<ILightInterval<int>> {
#pragma warning restore RedundantExtendsListEntry
        /// <summary>
        /// (-1,-1) is the empty marker; default(IntLightInterval) is (0,0) and is not empty.
        /// </summary>
        public static readonly IntLightInterval EMPTY = new IntLightInterval(-1, -1);
        public readonly int Start;
        public readonly int End;
            
        /// <summary>
        /// For (7,3), Left is 3, Right is 7, Length is 5 with both ends inclusive, and IsDir is
        /// false.
        /// </summary>
        public int Left {
            get { return Start > End ? End : Start; }
        }

        public int Right {
            get { return Start > End ? Start : End; }
        }

        public int Length {
            get { return Start > End ? Start - End + 1 : End - Start + 1; }
        }

        public int Center {
            // Integer division truncates toward zero, so (2,5) has Center 3 and (-5,-2) has Center
            // -3.
            get { return (Start + End) / 2; }
        }

        public bool IsDir {
            get { return Start <= End; }
        }

        public IntLightInterval(int start, int end) {
            Start = start;
            End = end;
        }

        public bool Equals(IntLightInterval other) {
            return Start == other.Start && End == other.End;
        }

        public override bool Equals(object obj) {
            if(obj == null) {
                return false;
            }
            return obj is IntLightInterval && Equals((IntLightInterval)obj);
        }

        public override int GetHashCode() {
            unchecked {
                return (Start * 397) ^ End;
            }
        }

        public bool Equals(ILightInterval<int> other) {
            // Compares Start with other.Left and End with other.Right, so only a forward interval
            // can match. (3,7) equals an interval with left 3 and right 7, but (7,3) does not.
            return Start == other.Left && End == other.Right;
        }

        public bool Contains(int point) {
            return Left <= point && point <= Right;
        }

        public bool Contains(ILightInterval<int> i) {
            return i.Left >= Left && i.Right <= Right;
        }

        public bool IsEmpty {
            // object.Equals reaches the override above, so only exactly (-1,-1) reports empty.
            get { return Equals(this, EMPTY); }
        }

        public bool Touches(ILightInterval<int> other) {
            // Inclusive overlap test in either order: [3,7] touches [7,9] but not [8,9].
            return other.Left >= Left ? other.Left <= Right : (Left >= other.Left && Left <= other.Right);
        }
        
        public IntLightInterval IntersectionOri(ILightInterval<int> other) {
            if(!Touches(other)) {
                return EMPTY;
            }
            // The result keeps this interval's direction: (7,3) with [5,10] gives (7,5), while
            // (3,7) with [5,10] gives (5,7).
            return IsDir
                    ? new IntLightInterval(Math.Max(Left, other.Left), Math.Min(Right, other.Right))
                    : new IntLightInterval(Math.Min(Right, other.Right), Math.Max(Left, other.Left));
        }

        public override string ToString() {
            return $"{Start}:{End}";
        }

        [UsedImplicitly]
        public static IntLightInterval Parse(string s) {
            if(string.IsNullOrEmpty(s)) {
                // A null or empty string gives (0,0), a one-point interval at zero rather than
                // EMPTY.
                return new IntLightInterval();
            }
            int idx = s.IndexOf(':');
            if(idx == -1) {
                throw new FormatException("Expected a string of the form \"1:2\", but got \"" + s + "\"");
            }
            // Splits at the first ':', so "-5:-2" parses to (-5,-2); int.Parse throws on a
            // non-numeric side.
            return new IntLightInterval(int.Parse(s.Substring(0, idx)), int.Parse(s.Substring(idx + 1)));
        }
    }

#pragma warning disable RedundantExtendsListEntry
    /// <summary>
    /// Same semantics as IntLightInterval over long, without Touches or IntersectionOri.
    /// </summary>
    public struct LongLightInterval : ILightInterval<long>, IEquatable<LongLightInterval>, IEquatable<ILightInterval<long>> {
#pragma warning restore RedundantExtendsListEntry
        public static readonly LongLightInterval EMPTY = new LongLightInterval(-1, -1);
        public readonly long Start;
        public readonly long End;

        public long Left {
            get { return Start > End ? End : Start; }
        }

        public long Right {
            get { return Start > End ? Start : End; }
        }

        public long Length {
            get { return Start > End ? Start - End + 1 : End - Start + 1; }
        }

        public long Center {
            get { return (Start + End) / 2; }
        }

        public bool IsDir {
            get { return Start <= End; }
        }

        public LongLightInterval(long start, long end) {
            Start = start;
            End = end;
        }

        public bool Equals(LongLightInterval other) {
            return Start == other.Start && End == other.End;
        }

        public override bool Equals(object obj) {
            if(obj == null) {
                return false;
            }
            return obj is LongLightInterval && Equals((LongLightInterval)obj);
        }

        public override int GetHashCode() {
            unchecked {
                // * binds tighter than ^, so this is (Start*397) ^ End, truncated to int.
                return (int)(Start * 397 ^ End);
            }
        }

        public bool Equals(ILightInterval<long> other) {
            return Start == other.Left && End == other.Right;
        }

        public bool Contains(long point) {
            return Left <= point && point <= Right;
        }

        public bool Contains(ILightInterval<long> i) {
            return i.Left >= Left && i.Right <= Right;
        }

        public bool IsEmpty {
            get { return Equals(this, EMPTY); }
        }

        public override string ToString() {
            return $"{Start}:{End}";
        }

        [UsedImplicitly]
        public static LongLightInterval Parse(string s) {
            if(string.IsNullOrEmpty(s)) {
                return new LongLightInterval();
            }
            int idx = s.IndexOf(':');
            if(idx == -1) {
                throw new FormatException("Expected a string of the form \"1:2\", but got \"" + s + "\"");
            }
            return new LongLightInterval(long.Parse(s.Substring(0, idx)), long.Parse(s.Substring(idx + 1)));
        }
    }

#pragma warning disable RedundantExtendsListEntry
    public struct DoubleLightInterval : ILightInterval<double>, IEquatable<DoubleLightInterval> {
#pragma warning restore RedundantExtendsListEntry
        public static readonly DoubleLightInterval EMPTY = new DoubleLightInterval(double.NaN, double.NaN);
        public readonly double Start;
        public readonly double End;

        public DoubleLightInterval(double start, double end) {
            Start = start;
            End = end;
        }

        public double Left {
            get { return Math.Min(Start, End); }
        }

        public double Right {
            get { return Math.Max(Start, End); }
        }

        public double Length {
            // A plain difference with no +1: (2.5, 1.0) has Length 1.5, Center 1.75 and Left 1.0.
            get { return Math.Abs(End - Start); }
        }

        public double Center {
            get { return (End + Start) / 2d; }
        }
        
        public bool Equals(DoubleLightInterval other) {
            // double.Equals treats NaN as equal to NaN, so EMPTY equals itself here even though ==
            // on its ends would be false.
            return Start.Equals(other.Start) && End.Equals(other.End);
        }

        public override bool Equals(object obj) {
            if(obj == null) {
                return false;
            }
            return obj is DoubleLightInterval && Equals((DoubleLightInterval)obj);
        }

        public override int GetHashCode() {
            unchecked {
                return (Start.GetHashCode() * 397) ^ End.GetHashCode();
            }
        }

        public bool IsEmpty {
            // Both ends must be NaN. A single NaN end makes the interval neither empty nor
            // directed, since every comparison with NaN is false.
            get { return double.IsNaN(Start) && double.IsNaN(End); }
        }

        public bool IsDir {
            get { return !IsEmpty && Start <= End; }
        }
    }
}
