/*
 * Holds an immutable poll outcome: status, latency, and an optional exception and warning. Value
 * equality is used to detect changed results.
 */
using System;
using System.Text;

namespace NorveRel.Config {
    public struct ResourcePollResult : IEquatable<ResourcePollResult>
    {
        public enum Status : byte
        {
            /// <summary>
            /// Unknown is 0xff rather than 0, so a default-initialised struct has status Offline,
            /// not Unknown; UNKNOWN has to be used explicitly.
            /// </summary>
            Unknown = 0xff,
            Offline = 0,
            Online = 1,
            Timeout = 2,
            InvalidLogin = 3,
            Error = 4
        }

        public static readonly ResourcePollResult UNKNOWN = new ResourcePollResult(Status.Unknown);

        public readonly Status PollStatus;
        public readonly long LatencyMillis;
        public readonly Exception Exception;
        public readonly string   Warning;

        public ResourcePollResult(Status pollStatus, Exception exception = null, long latencyMillis = long.MaxValue, string warning=null) {
            PollStatus = pollStatus;
            LatencyMillis = latencyMillis;
            Exception = exception;
            Warning = warning;
        }

        public bool IsOnline
        {
            get { return PollStatus == Status.Online; }
        }

        /// <summary>
        /// Unknown counts as neither online nor offline.
        /// </summary>
        public bool IsOffline
        {
            get { return PollStatus != Status.Online && PollStatus != Status.Unknown; }
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(PollStatus);

            // long.MaxValue means no latency was measured, so it is omitted, giving "Online:25"
            // but just "Error".
            if (LatencyMillis != long.MaxValue)
            {
                builder.Append(":").Append(LatencyMillis);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Warning is not compared, so two results that differ only in their warning are equal.
        /// Exceptions are compared with their own Equals.
        /// </summary>
        public bool Equals(ResourcePollResult other)
        {
            return PollStatus == other.PollStatus && LatencyMillis == other.LatencyMillis && Equals(Exception, other.Exception);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is ResourcePollResult && Equals((ResourcePollResult)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same three fields that Equals compares.
                int hashCode = (byte)PollStatus;
                hashCode = (hashCode * 397) ^ LatencyMillis.GetHashCode();
                hashCode = (hashCode * 397) ^ (Exception != null ? Exception.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
