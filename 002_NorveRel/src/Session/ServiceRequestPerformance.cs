using Qualara.Common;
using Qualara.Db;
using System;

namespace NorveRel.Session
{
    /// <summary>
    /// Represents the performance of a web-service request
    /// </summary>
    public class ServiceRequestPerformance
    {
        /// <summary>
        /// Request header key used to pass the session Id
        /// </summary>
        public const string CLIENT_SESSION_ID_HEADER_NAME = "garvanor-session-id";


        public string ServiceName { get; set; }

        public string ReferrerUrl { get; set; }

        public long ElapsedMillis { get; set; }

        public string QueryString { get; set; }

        public DateTime RequestDate { get; set; }

        public NumId ClientSessionId { get; set; }
    }
}
