/*
 * Data holders for license sessions, plus exception types for license failures. LicenseToken
 * compares tokens by session, user name, user license and environment variables, but not by
 * LicenseSignature. Its hash uses only the user name. Each exception supplies a fixed message to
 * the base class.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.Session;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Session
{
    public class LicenseToken
    {
        public string LicenseSignature { get; set; }
        public LicenseSession LicenseSession { get; set; }
        public string UserName { get; set; }
        public string UserLicense { get; set; }
        public IDictionary<string,string> EnvironmentVars { get; set; }

        public override bool Equals(object obj)
        {
            LicenseToken other = obj as LicenseToken;
            if(other == null) return false;

            // The non-short-circuit & evaluates all four clauses. Each clause holds when both
            // sides are null, or when both are non-null and equal. The environment variables are
            // compared with SequenceEqual, so the result depends on both dictionaries enumerating
            // in the same order, not only on their contents.
            return (other.LicenseSession == null && this.LicenseSession == null || other.LicenseSession != null && this.LicenseSession != null && this.LicenseSession.Equals(other.LicenseSession))
                & (other.UserName == null && this.UserName == null || other.UserName != null && this.UserName != null && this.UserName.Equals(other.UserName))
                & (other.UserLicense == null && this.UserLicense == null || other.UserLicense != null && this.UserLicense != null && this.UserLicense.SequenceEqual(other.UserLicense))
                & (other.EnvironmentVars == null && this.EnvironmentVars == null || other.EnvironmentVars != null && this.EnvironmentVars != null && this.EnvironmentVars.SequenceEqual(other.EnvironmentVars));
        }

        public override int GetHashCode()
        {
            // Hashing only the user name stays consistent with Equals, because tokens that are
            // equal always have equal user names.
            if(this.UserName != null)
            {
                return this.UserName.GetHashCode();
            }
            return 0;
        }
    }

    public class LicenseSessionInfo
    {
        public NumId SessionId 
        { 
            get;
            set;
        }

        public DateTime StartTime
        {
            get;
            set;
        }

        public DateTime? ExpirationTime
        {
            get;
            set;
        }

        public string LicenseSignature
        {
            get;
            set;
        }
    }

    public class QualaraLicenseNotFoundException : QualaraLicenseException
    {
        public QualaraLicenseNotFoundException()
            : base("No license found")
        { }
    }

    public class QualaraCorruptLicenseException : QualaraLicenseException
    {
        public QualaraCorruptLicenseException()
            : base("License is corrupt")
        { }
    }

    public class QualaraExpiredLicenseException : QualaraLicenseException
    {
        /// <summary>
        /// The "/" in this custom format is the current culture's date separator.
        /// </summary>
        public QualaraExpiredLicenseException(DateTime expirationDate)
            : base("License expired on " + expirationDate.ToString("MM/dd/yyyy"))
        { }
    }
}
