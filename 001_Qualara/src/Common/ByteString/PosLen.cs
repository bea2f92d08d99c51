/*
 * Value type that marks a slice of a larger array by its start position and length, with value
 * equality and hashing so it can serve as a dictionary or set key.
 */
using System;

namespace Qualara.Common.ByteString {
    /// <summary>
    /// Represents a combined Position + Length of a subset of a larger array.
    /// </summary>
    public struct PosLen : IEquatable<PosLen> {
        public int Pos;
        public int Length;

        public PosLen(int pos, int len) {
            Pos = pos;
            Length = len;
        }

        public override string ToString() {
            // Formats as, for example, 5(3) for Pos 5 and Length 3.
            return $"{Pos}({Length})";
        }

        public bool Equals(PosLen other) {
            return Pos == other.Pos && Length == other.Length;
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            return obj is PosLen && Equals((PosLen)obj);
        }

        public override int GetHashCode() {
            unchecked {
                // Multiplying Pos by 397 before the XOR keeps swapped pairs apart: (1,2) gives
                // 397^2=399, while (2,1) gives 794^1=795.
                return (Pos * 397) ^ Length;
            }
        }
    }
}
