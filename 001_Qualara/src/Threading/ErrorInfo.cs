/*
 * Records one failure as an order number, argument type and text, message and exception, and
 * reports it through IErrorMessage. Instances compare and hash by value over those five stored
 * fields.
 */
using System;
using Qualara.Common;
using JetBrains.Annotations;

namespace Qualara.Threading
{
    public class ErrorInfo : IErrorMessage, IEquatable<ErrorInfo>
    {
        public long     OrderNo      { get; set; }
        public Type     ArgsType     { get; set; }
        public string   ArgsString   { get; set; }
        public string   ErrorMessage { get; set; }
        public Exception Exception    { get; set; }

        /// <summary>
        /// Exception must be set before reading this, because it is dereferenced without a null
        /// check.
        /// </summary>
        [UsedImplicitly]
        public Type  ExceptionType => Exception.GetType();

        /// <summary>
        /// The severity is fixed and does not depend on the stored fields.
        /// </summary>
        public ErrorSeverity Severity { get { return ErrorSeverity.Error;  } }

        public string Message { get { return ErrorMessage; }}

        public string Description { get { return Exception.FullStackTrace();} }

        #region Equals

        public bool Equals(ErrorInfo other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The static Equals treats two null exceptions as equal, and otherwise uses the
            // exception's own equality.
            return OrderNo == other.OrderNo && ArgsType == other.ArgsType && string.Equals(ArgsString, other.ArgsString) && string.Equals(ErrorMessage, other.ErrorMessage) && Equals(Exception, other.Exception);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this,obj))
                return true;

            // An exact type match is required, so a derived instance never equals a base instance.
            if (obj.GetType() != GetType())
                return false;

            return Equals((ErrorInfo)obj);
        }

        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing.
            unchecked
            {
                int hashCode = OrderNo.GetHashCode();
                // Null fields add 0. For example, OrderNo 1 with a null ArgsType gives 1*397 ^ 0 =
                // 397.
                hashCode = (hashCode * 397) ^ (ArgsType != null ? ArgsType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ArgsString != null ? ArgsString.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ErrorMessage != null ? ErrorMessage.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Exception != null ? Exception.GetHashCode() : 0);
                return hashCode;
            }
        }

        #endregion
    }
}
