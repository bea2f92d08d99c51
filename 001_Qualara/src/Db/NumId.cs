/*
 * Wraps a 64-bit database id in a value type that compares, hashes and orders exactly as its
 * underlying long. Every constructor funnels into the single Value property, and binary
 * serialization writes and reads that property under the key "Value". XML reading and TryParse
 * turn unparsable text into INVALID_ID (-1) or null, while the string constructor and Parse throw.
 * An id counts as valid only when Value is above zero, so default(NumId), whose Value is 0, is
 * invalid.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Qualara.Db
{
    /**
     * Use this instead of #long# to represent database ID's in the application code.
     */
    [Serializable]
    public struct NumId : IComparable<NumId>, IComparable, ISerializable, IEquatable<NumId>, IXmlSerializable, IFormattable {
        public long Value { get; private set; }

        /// <summary>
        /// A boxed NumId is unwrapped directly because Convert.ToInt64 needs IConvertible, which
        /// NumId lacks. Other values are converted, so "42" or 42.0 both give 42.
        /// </summary>
        public NumId(object value) : this() {
            if(value == null) throw new ArgumentNullException("value");

            Value = value is NumId ? ((NumId)value).Value : Convert.ToInt64(value);
        }

        public NumId(string value) : this() {
            this.Value = long.Parse(value);
        }

        public NumId(long value) : this() {
            this.Value = value;
        }

        /// <summary>
        /// The cast truncates toward zero, so 3.9m becomes 3, and values outside the long range
        /// throw OverflowException.
        /// </summary>
        public NumId(decimal value) : this() {
            this.Value = (long) value;
        }

        public NumId(NumId value) : this() {
            this.Value = value.Value;
        }

        public NumId(SerializationInfo info, StreamingContext ctxt) : this() {
            this.Value = info.GetInt64("Value");
        }

        /// <summary>
        /// Zero and every negative value, INVALID_ID included, are invalid.
        /// </summary>
        public bool IsValid { get { return Value > 0; } }

        public static readonly NumId INVALID_ID = new NumId(-1L);
        
        public bool Equals(NumId other) {
            return other.Value == this.Value;
        }

        public override bool Equals(object obj) {
            if(obj == null) return false;

            // The exact type check means a boxed long 5 never equals a NumId whose Value is 5.
            if (obj.GetType() != typeof (NumId)) return false;
            return Equals((NumId) obj);
        }

        public override int GetHashCode() {
            return Value.GetHashCode();
        }

        public static bool operator ==(NumId a, NumId b) {
            return a.Equals(b);
        }

        public static bool operator !=(NumId a, NumId b) {
            return !a.Equals(b);
        }

        public static bool operator <(NumId n1, NumId n2) {
            return n1.CompareTo(n2) < 0;
        }

        public static bool operator >(NumId n1, NumId n2) {
            // Swapping the operands reuses operator <, so ordering stays consistent with
            // CompareTo.
            return n2 < n1;
        }

        public static bool operator <=(NumId n1, NumId n2) {
            return n1.CompareTo(n2) <= 0;
        }

        public static bool operator >=(NumId n1, NumId n2) {
            return n2 <= n1;
        }

        public int CompareTo(NumId other) {
            return this.Value.CompareTo(other.Value);
        }

        /// <summary>
        /// The argument must be a boxed NumId, and anything else fails at the cast.
        /// </summary>
        int IComparable.CompareTo(object obj) {
            return CompareTo((NumId)obj);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Value", Value);
        }

        public XmlSchema GetSchema() {
            return null;
        }

        public void ReadXml(XmlReader reader) {
            string value = reader.ReadElementContentAsString();
            // Empty or non-numeric element content reads as INVALID_ID instead of throwing, so
            // "abc" becomes -1.
            Value = long.TryParse(value, out long l)? l : INVALID_ID.Value;
        }
 
        public void WriteXml(XmlWriter writer) {
            // Only the invariant-culture digits are written as element text, which is exactly what
            // ReadXml consumes.
            writer.WriteString(Value.ToString(CultureInfo.InvariantCulture));
        }

        public static bool TryParse(string  str, out NumId result) {
            if(!long.TryParse(str, out long value)) {
                result = NumId.INVALID_ID;
                return false;
            }

            result = new NumId(value);
            return true;
        }

        /// <summary>
        /// On failure this overload yields null rather than INVALID_ID, so a caller can tell bad
        /// input apart from a stored -1.
        /// </summary>
        public static bool TryParse(string str, out NumId? result) {
            if(!long.TryParse(str, out long value)) {
                result = null;
                return false;
            }

            result = new NumId(value);
            return true;
        }

        public static NumId Parse(string str) {
            return new NumId(long.Parse(str));
        }

        public override string ToString() {
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        public string ToString(string format, IFormatProvider formatProvider) {
            return Value.ToString(format, formatProvider);
        }

        /**
         * Checks if a given nullable id is null or invalid. 
         *
         * Valid ids are assumed to be positive numbers. Invalid ids may either be
         * #null# or contain some reserved values. Negative ids are also treated as
         * invalid, for they already have interpretation what they mean.
         * 
         * @returns false if and only if #trackId# has some value and this value is
         *  positive.
         */
        public static bool IsNullOrInvalid(NumId? trackId) {
            // Both null and a non-positive Value return true; for example, an id of 7 returns
            // false.
            return !(trackId.HasValue && trackId.Value.IsValid);
        }
        
    }
}
