using System;
using System.Collections.Generic;

namespace Qualara.Common.ByteString {
    /// <summary>
    /// A part of a ByteString, kept as the string and the position and length of the part, so
    /// that the fields of a line can be handled without copying them. Equality and hashing go by
    /// the bytes of the part; the default value has no data and reads as null.
    /// </summary>
    public struct PosLenLink : IEquatable<PosLenLink>, IComparable<PosLenLink> {
        public ByteString Data;
        public PosLen PosLen;

        public PosLenLink(ByteString data, PosLen posLen) {
            Data = data;
            PosLen = posLen;
        }

        /// <summary>
        /// The whole of data, copied, so that a builder may be reused afterwards.
        /// </summary>
        public PosLenLink(ByteString data) : this(new ByteString(data, new PosLen(0, data.Length)), new PosLen(0, data.Length)) { }

        public PosLenLink(string s) : this(new ByteString(s)) { }

        public int Length => PosLen.Length;

        /// <summary>
        /// True for the default value and for a part of no bytes.
        /// </summary>
        public bool IsEmpty => Data == null || PosLen.Length == 0;

        public byte this[int index] {
            get {
                if ((uint) index >= (uint) PosLen.Length)
                    throw new IndexOutOfRangeException();
                return Data.GetBuffer()[PosLen.Pos + index];
            }
        }

        /// <summary>
        /// The index within this part of the first c from start to end, both inclusive; an end of
        /// -1 stands for the last byte. -1 when not found.
        /// </summary>
        public int IndexOf(char c, int start = 0, int end = -1) {
            if (Data == null)
                return -1;
            if (end == -1 || end >= PosLen.Length)
                end = PosLen.Length - 1;
            var found = Data.IndexOf((byte) c, PosLen.Pos + start, PosLen.Pos + end);
            return found == -1 ? -1 : found - PosLen.Pos;
        }

        /// <summary>
        /// This part without the bytes marked true in trim at either end.
        /// </summary>
        public PosLenLink Trim(bool[] trim) {
            var buffer = Data.GetBuffer();
            int start = PosLen.Pos, end = PosLen.Pos + PosLen.Length;
            while (start < end && trim[buffer[start]])
                start++;
            while (end > start && trim[buffer[end - 1]])
                end--;
            return new PosLenLink(Data, new PosLen(start, end - start));
        }

        /// <summary>
        /// The parts between separators, pointing into the same data.
        /// </summary>
        public PosLenLink[] Split(char separator) {
            var result = new List<PosLenLink>();
            var start = 0;
            int found;
            while ((found = IndexOf(separator, start)) != -1) {
                result.Add(new PosLenLink(Data, new PosLen(PosLen.Pos + start, found - start)));
                start = found + 1;
            }
            result.Add(new PosLenLink(Data, new PosLen(PosLen.Pos + start, PosLen.Length - start)));
            return result.ToArray();
        }

        /// <summary>
        /// Parses the part as a decimal integer; with trim, white space around it is skipped.
        /// </summary>
        public int ToInt32(bool trim = false) {
            return ByteString.ParseInt32(Data.GetBuffer(), PosLen.Pos, PosLen.Length, trim);
        }

        public override string ToString() {
            return Data == null ? null : ByteString.ENCODING.GetString(Data.GetBuffer(), PosLen.Pos, PosLen.Length);
        }

        public bool Equals(PosLenLink other) {
            if (Data == null || other.Data == null)
                return Data == null && other.Data == null;
            return ByteString.BytesEqual(Data.GetBuffer(), PosLen.Pos, PosLen.Length, other.Data.GetBuffer(), other.PosLen.Pos, other.PosLen.Length);
        }

        public override bool Equals(object obj) {
            return obj is PosLenLink && Equals((PosLenLink) obj);
        }

        public override int GetHashCode() {
            return Data == null ? 0 : ByteString.BytesHash(Data.GetBuffer(), PosLen.Pos, PosLen.Length);
        }

        public int CompareTo(PosLenLink other) {
            return string.CompareOrdinal(ToString(), other.ToString());
        }

        public static bool operator ==(PosLenLink a, PosLenLink b) {
            return a.Equals(b);
        }

        public static bool operator !=(PosLenLink a, PosLenLink b) {
            return !a.Equals(b);
        }

        public static explicit operator PosLenLink(string s) {
            return s == null ? default(PosLenLink) : new PosLenLink(s);
        }

        public static implicit operator string(PosLenLink link) {
            return link.ToString();
        }

        /// <summary>
        /// A copy of the part as a ByteString of its own.
        /// </summary>
        public static explicit operator ByteString(PosLenLink link) {
            return link.Data == null ? null : new ByteString(link.Data, link.PosLen);
        }
    }
}
