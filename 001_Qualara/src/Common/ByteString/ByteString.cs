using System;
using System.Collections.Generic;
using System.Text;

namespace Qualara.Common.ByteString {
    /// <summary>
    /// Text held as bytes, for parsers that slice large files without making strings. Conversion
    /// to and from string uses UTF-8. Equality, hashing and ordering go by the bytes.
    /// </summary>
    public class ByteString : IEquatable<ByteString>, IComparable<ByteString>, IComparable {
        internal static readonly Encoding ENCODING = new UTF8Encoding(false);

        protected byte[] data;
        protected int length;

        public ByteString() : this(new byte[0]) { }

        public ByteString(byte[] bytes) : this(bytes, bytes.Length) { }

        /// <summary>
        /// Takes the first length bytes of the array, without copying them.
        /// </summary>
        public ByteString(byte[] bytes, int length) {
            data = bytes;
            this.length = length;
        }

        public ByteString(string s) : this(ENCODING.GetBytes(s ?? "")) { }

        /// <summary>
        /// A copy of the part of source at part.
        /// </summary>
        public ByteString(ByteString source, PosLen part) {
            data = new byte[part.Length];
            Buffer.BlockCopy(source.data, part.Pos, data, 0, part.Length);
            length = part.Length;
        }

        /// <summary>
        /// A copy of the part of bytes at part.
        /// </summary>
        public ByteString(byte[] bytes, PosLen part) {
            data = new byte[part.Length];
            Buffer.BlockCopy(bytes, part.Pos, data, 0, part.Length);
            length = part.Length;
        }

        public int Length => length;

        public byte this[int index] {
            get {
                if ((uint) index >= (uint) length)
                    throw new IndexOutOfRangeException();
                return data[index];
            }
        }

        /// <summary>
        /// The array that holds the bytes; it may be longer than Length.
        /// </summary>
        public byte[] GetBuffer() {
            return data;
        }

        public static bool IsNullOrEmpty(ByteString s) {
            return ReferenceEquals(s, null) || s.length == 0;
        }

        /// <summary>
        /// The first index of b from start to end, both inclusive; an end of -1 stands for the last
        /// byte. -1 when not found.
        /// </summary>
        public int IndexOf(byte b, int start = 0, int end = -1) {
            if (end == -1 || end >= length)
                end = length - 1;
            if (start < 0)
                start = 0;
            if (start > end)
                return -1;
            return Array.IndexOf(data, b, start, end - start + 1);
        }

        public int IndexOf(char c, int start = 0, int end = -1) {
            return IndexOf((byte) c, start, end);
        }

        /// <summary>
        /// The first index at or after start where sub begins; -1 when not found.
        /// </summary>
        public int IndexOf(ByteString sub, int start = 0) {
            if (start < 0)
                start = 0;
            for (var i = start; i + sub.length <= length; i++) {
                var j = 0;
                while (j < sub.length && data[i + j] == sub.data[j])
                    j++;
                if (j == sub.length)
                    return i;
            }
            return -1;
        }

        public ByteString Substring(int start) {
            return Substring(start, length - start);
        }

        public ByteString Substring(int start, int len) {
            if (start < 0 || len < 0 || start + len > length)
                throw new ArgumentOutOfRangeException(nameof(start));
            return new ByteString(this, new PosLen(start, len));
        }

        public bool StartsWith(ByteString prefix) {
            if (prefix.length > length)
                return false;
            for (var i = 0; i < prefix.length; i++)
                if (data[i] != prefix.data[i])
                    return false;
            return true;
        }

        public bool StartsWith(char c) {
            return length > 0 && data[0] == (byte) c;
        }

        public bool StartsWith(string prefix) {
            return StartsWith(new ByteString(prefix));
        }

        public bool EndsWith(ByteString suffix) {
            if (suffix.length > length)
                return false;
            var offset = length - suffix.length;
            for (var i = 0; i < suffix.length; i++)
                if (data[offset + i] != suffix.data[i])
                    return false;
            return true;
        }

        public bool EndsWith(string suffix) {
            return EndsWith(new ByteString(suffix));
        }

        /// <summary>
        /// Without white space at either end.
        /// </summary>
        public ByteString Trim() {
            int start = 0, end = length;
            while (start < end && IsWhiteSpace(data[start]))
                start++;
            while (end > start && IsWhiteSpace(data[end - 1]))
                end--;
            return start == 0 && end == length ? this : Substring(start, end - start);
        }

        internal static bool IsWhiteSpace(byte b) {
            return b == ' ' || b == '\t' || b == '\r' || b == '\n';
        }

        public ByteString[] Split(byte separator) {
            var parts = SplitToIndices(separator);
            var result = new ByteString[parts.Length];
            for (var i = 0; i < parts.Length; i++)
                result[i] = new ByteString(this, parts[i]);
            return result;
        }

        public ByteString[] Split(char separator) {
            return Split((byte) separator);
        }

        public ByteString[] Split(bool[] separators) {
            var parts = SplitToIndices(separators);
            var result = new ByteString[parts.Length];
            for (var i = 0; i < parts.Length; i++)
                result[i] = new ByteString(this, parts[i]);
            return result;
        }

        /// <summary>
        /// The positions of the fields between separators, tab by default.
        /// </summary>
        public PosLen[] SplitToIndices(byte separator = (byte) '\t') {
            var flags = new bool[256];
            flags[separator] = true;
            return SplitToIndices(flags);
        }

        /// <summary>
        /// The positions of the fields between the bytes marked true in separators.
        /// </summary>
        public PosLen[] SplitToIndices(bool[] separators) {
            var parts = new List<PosLen>();
            var start = 0;
            for (var i = 0; i < length; i++) {
                if (separators[data[i]]) {
                    parts.Add(new PosLen(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(new PosLen(start, length - start));
            return parts.ToArray();
        }

        /// <summary>
        /// Splits lineLen bytes from fromPos (-1: to the end) at the bytes marked in separators
        /// into parts, at most firstNFields of them (-1: as many as parts holds), and returns how
        /// many fields were found.
        /// </summary>
        public int SplitToIndices(bool[] separators, PosLen[] parts, int firstNFields = -1, int fromPos = 0, int lineLen = -1) {
            var end = lineLen == -1 ? length : fromPos + lineLen;
            var max = firstNFields == -1 || firstNFields > parts.Length ? parts.Length : firstNFields;
            var count = 0;
            var start = fromPos;
            for (var i = fromPos; i < end && count < max; i++) {
                if (separators[data[i]]) {
                    parts[count++] = new PosLen(start, i - start);
                    start = i + 1;
                }
            }
            if (count < max)
                parts[count++] = new PosLen(start, end - start);
            return count;
        }

        /// <summary>
        /// Parses the bytes as a decimal integer with an optional sign; with trim, white space
        /// around it is skipped.
        /// </summary>
        public int ToInt32(bool trim = false) {
            return ParseInt32(data, 0, length, trim);
        }

        /// <summary>
        /// Parses the len bytes from pos as <see cref="ToInt32(bool)"/> does.
        /// </summary>
        public int ToInt32(int pos, int len, bool trim = false) {
            return ParseInt32(data, pos, len, trim);
        }

        internal static int ParseInt32(byte[] bytes, int pos, int len, bool trim) {
            var end = pos + len;
            if (trim) {
                while (pos < end && IsWhiteSpace(bytes[pos]))
                    pos++;
                while (end > pos && IsWhiteSpace(bytes[end - 1]))
                    end--;
            }
            var negative = pos < end && bytes[pos] == '-';
            if (pos < end && (bytes[pos] == '-' || bytes[pos] == '+'))
                pos++;
            if (pos >= end)
                throw new FormatException("Not a number");
            long value = 0;
            for (; pos < end; pos++) {
                var digit = bytes[pos] - '0';
                if (digit < 0 || digit > 9)
                    throw new FormatException("Not a number: " + ENCODING.GetString(bytes, 0, end));
                value = checked(value * 10 + digit);
            }
            return checked((int) (negative ? -value : value));
        }

        public override string ToString() {
            return ENCODING.GetString(data, 0, length);
        }

        /// <summary>
        /// The text of count bytes from start; a count of -1 runs to the end.
        /// </summary>
        public string ToString(int start, int count) {
            if (count == -1)
                count = length - start;
            if (start < 0 || count < 0 || start + count > length)
                throw new ArgumentOutOfRangeException(nameof(count));
            return ENCODING.GetString(data, start, count);
        }

        /// <summary>
        /// A copy of the bytes, Length long.
        /// </summary>
        public byte[] ToByteArray() {
            var result = new byte[length];
            Buffer.BlockCopy(data, 0, result, 0, length);
            return result;
        }

        public bool Equals(ByteString other) {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return BytesEqual(data, 0, length, other.data, 0, other.length);
        }

        internal static bool BytesEqual(byte[] a, int aPos, int aLen, byte[] b, int bPos, int bLen) {
            if (aLen != bLen)
                return false;
            for (var i = 0; i < aLen; i++)
                if (a[aPos + i] != b[bPos + i])
                    return false;
            return true;
        }

        internal static int BytesHash(byte[] a, int pos, int len) {
            unchecked {
                var hash = (int) 2166136261;
                for (var i = 0; i < len; i++)
                    hash = (hash ^ a[pos + i]) * 16777619;
                return hash;
            }
        }

        public override bool Equals(object obj) {
            return Equals(obj as ByteString);
        }

        public override int GetHashCode() {
            return BytesHash(data, 0, length);
        }

        /// <summary>
        /// Byte by byte; a prefix comes first.
        /// </summary>
        public int CompareTo(ByteString other) {
            if (ReferenceEquals(other, null))
                return 1;
            var n = Math.Min(length, other.length);
            for (var i = 0; i < n; i++) {
                var c = data[i].CompareTo(other.data[i]);
                if (c != 0)
                    return c;
            }
            return length.CompareTo(other.length);
        }

        public int CompareTo(object obj) {
            return CompareTo(obj as ByteString);
        }

        /// <summary>
        /// Orders as QualaraUtil.NaturalCompare orders the text, ignoring case.
        /// </summary>
        public static readonly IComparer<ByteString> NATURAL_COMPARER =
            Comparer<ByteString>.Create((a, b) => QualaraUtil.NaturalCompare(a?.ToString(), b?.ToString(), true));

        public static bool operator ==(ByteString a, ByteString b) {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(ByteString a, ByteString b) {
            return !(a == b);
        }

        public static ByteString operator +(ByteString a, ByteString b) {
            var result = new byte[a.length + b.length];
            Buffer.BlockCopy(a.data, 0, result, 0, a.length);
            Buffer.BlockCopy(b.data, 0, result, a.length, b.length);
            return new ByteString(result);
        }

        /// <summary>
        /// A string joined with a ByteString gives a string, as string concatenation does.
        /// </summary>
        public static string operator +(string a, ByteString b) {
            return a + b?.ToString();
        }

        public static string operator +(ByteString a, string b) {
            return a?.ToString() + b;
        }

        public static implicit operator ByteString(string s) {
            return s == null ? null : new ByteString(s);
        }

        public static explicit operator string(ByteString s) {
            return s?.ToString();
        }
    }

    /// <summary>
    /// A ByteString that grows as bytes are appended.
    /// </summary>
    public class ByteStringBuilder : ByteString {
        public ByteStringBuilder(int capacity) : base(new byte[Math.Max(1, capacity)], 0) { }

        private void Ensure(int extra) {
            if (length + extra <= data.Length)
                return;
            var grown = new byte[Math.Max(data.Length * 2, length + extra)];
            Buffer.BlockCopy(data, 0, grown, 0, length);
            data = grown;
        }

        public ByteStringBuilder Append(byte[] bytes, int pos, int len) {
            Ensure(len);
            Buffer.BlockCopy(bytes, pos, data, length, len);
            length += len;
            return this;
        }

        public ByteStringBuilder Append(ByteString s) {
            return Append(s.GetBuffer(), 0, s.Length);
        }

        public ByteStringBuilder Append(ByteString s, PosLen part) {
            return Append(s.GetBuffer(), part.Pos, part.Length);
        }

        public ByteStringBuilder Append(string s) {
            return Append(new ByteString(s));
        }

        public ByteStringBuilder Append(byte b) {
            Ensure(1);
            data[length++] = b;
            return this;
        }

        public ByteStringBuilder Append(char c) {
            return c < 128 ? Append((byte) c) : Append(c.ToString());
        }

        /// <summary>
        /// Empties the builder, keeping its array.
        /// </summary>
        public void Reset() {
            length = 0;
        }
    }
}
