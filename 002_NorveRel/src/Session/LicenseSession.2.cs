/*
 * Holds the state of one license check: a session id, a start time, a status that begins as
 * Unknown, and error text. The error setters ignore null or empty input, so error details, once
 * recorded, are never cleared. Assigning the write-only Exception property fills both error fields
 * through SetErrorDetails. Equality and hashing use the same five values, so equal sessions hash
 * alike. The file also declares a license exception type.
 */
using System;
using Qualara;
using Qualara.Common;
using Qualara.Db;
namespace NorveRel.Session
{
    public class LicenseSession : ICloneable
    {
        public const int EXPIRATION_TIME_MINUTES = 15;

        private string errorMessage;
        private string errorStackTrace;

        public LicenseSession()
        {
            this.LicenseStatus = LicenseStatus.Unknown;
        }

        public NumId SessionId { get; set; }

        public DateTime StartTime { get; set; }

        public LicenseStatus LicenseStatus { get; set; }

        /// <summary>
        /// Write-only; a null exception is ignored, so earlier error text stays in place.
        /// </summary>
        public Exception Exception { set { SetErrorDetails(value); } }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                // An empty value is dropped, e.g. setting "" after "timeout" leaves "timeout".
                if (string.IsNullOrEmpty(value))
                    return;

                errorMessage = value;
            }
        }

        public string ErrorStackTrace
        {
            get { return errorStackTrace; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;

                errorStackTrace = value;
            }
        }

        public void SetErrorDetails(Exception ex)
        {
            if (ex == null)
                return;

            this.ErrorMessage = ex.FullMessage();
            this.ErrorStackTrace = ex.FullStackTrace();
        }

        protected bool Equals(LicenseSession other)
        {
            // Expects a non-null other; the public Equals checks for null and type before calling
            // this.
            return SessionId.Equals(other.SessionId) && StartTime.Equals(other.StartTime) && LicenseStatus == other.LicenseStatus && string.Equals(ErrorMessage, other.ErrorMessage) && string.Equals(ErrorStackTrace, other.ErrorStackTrace);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact runtime type match, so a subclass instance never equals a base instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((LicenseSession)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = SessionId.GetHashCode();
                // The unchecked block lets the multiply-and-xor chain wrap on overflow instead of
                // throwing.
                hashCode = (hashCode * 397) ^ StartTime.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)LicenseStatus;
                hashCode = (hashCode * 397) ^ (ErrorMessage != null ? ErrorMessage.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ErrorStackTrace != null ? ErrorStackTrace.GetHashCode() : 0);
                return hashCode;
            }
        }

        public object Clone()
        {
            // Fields are copied as they are, so any reference-typed values are shared with the
            // copy.
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Carries a message and, optionally, the exception that caused it.
    /// </summary>
    public class QualaraLicenseException : Exception
    {
        public QualaraLicenseException(string msg) : base(msg)
        {

        }

        public QualaraLicenseException(string msg, Exception ex) : base(msg, ex)
        {

        }

    }
}
