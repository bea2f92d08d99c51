/*
 * Extends the credentials manager so it can create both database and API connection credentials,
 * chosen by a kind string. Web lookups, best-pick selection and the online check all work on
 * credentials of kind "API". Database credentials keep a reference to this manager and poll
 * through its polling factory once SetPollingFactory has been called, otherwise through the base
 * polling. Taking credentials offline is expressed as a latency report of long.MaxValue instead of
 * a separate state change.
 */
using System.Linq;
using NorveRel.Blast;
using NorveRel.Session;
using Qualara.Config;
using Qualara.Db.Factory;
using Qualara.Exceptions;
using Qualara.Threading;
using ServiceStack;

namespace EvtaTo.Config
{
    public class WebEnabledCredentialsManager: CredentialsManager
    {        
        public ISessionLogger Logger { get; set; }

        public BlastConfigLoader BlastConfigLoader { get; set; }

        private CrsDbFactoryBase pollingFactory;

        public WebEnabledCredentialsManager() {}

        public void SetPollingFactory(CrsDbFactoryBase factory)
        {
            // The factory is read on every poll, so setting it after credentials exist still
            // changes how they are polled.
            pollingFactory = factory;
        }

        protected override ConnectionCredentials CreateConnectionCredentials(string name, string label, string connectionString, string providerName, string username, string password, string kind, bool windowsAuthentication = false)
        {
            switch (kind)
            {
                case "DB":
                    return new WebEnabledConnectionCredentials(this, name, label, connectionString, providerName) { Kind = kind };

                case "API":
                    return new ApiConnectionCredentials(name, label, username, password, connectionString, windowsAuthentication) { Kind = kind };

                default:
                    // Kind matching is exact and case-sensitive, so "api" or "db" throws.
                    throw new QualaraException("Unknown connection kind: \"" + kind + "\"");
            }
        }

        public ConnectionCredentials GetWebConnectionCredentials(string key)
        {
            return GetCredentials(key, "API");
        }

        public ConnectionCredentials PickBestWebCredentials(params string[] exculdedKeys)
        {
            return PickBestCredentials("API", null, exculdedKeys);
        }

        public void RaiseLatencyChanged(ConnectionCredentials creds, long latencyMillis)
        {
            // The cast throws InvalidCastException if the credentials passed in do not implement
            // IPollable.
            RaiseLatencyChanged((IPollable) creds, latencyMillis);
        }

        public bool AnyWebConnections()
        {
            // Entries with a null value are skipped; true only if at least one API credential
            // reports itself online.
            return GetAllCredentials("API").Any(c => c.Value != null && c.Value.IsOnline);
        }

        public void TakeOffline(ConnectionCredentials creds)
        {
            // Reporting the largest possible latency is what marks the credentials as offline
            // here.
            RaiseLatencyChanged(creds, long.MaxValue);
        }

        public class WebEnabledConnectionCredentials : DbConnectionCredentials
        {
            private readonly WebEnabledCredentialsManager parent;

            public WebEnabledConnectionCredentials(WebEnabledCredentialsManager parent, string name, string label, string connectionString, string providerName) : base(name, label, connectionString, providerName) {
                this.parent = parent;
            }

            /// <summary>
            /// Polling goes through the parent manager's factory when both are present, passing
            /// this credential's connection string, provider and name.
            /// </summary>
            public override long Poll()
            {
                if (parent != null && parent.pollingFactory != null)
                {
                    return parent.pollingFactory.Poll(ConnectionString, ProviderName, Name);
                }
                return base.Poll();
            }
        }
    }
}
