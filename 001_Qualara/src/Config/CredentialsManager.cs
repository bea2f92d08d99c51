using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Qualara.Common;
using Qualara.Threading;

namespace Qualara.Config
{
    /// <summary>
    /// Holds the connection credentials of each kind ("DB", "API") by their name, and which of
    /// them is set under a key: "" is the connection in use, "System" the one for analytics and
    /// logging. The credentials come from the ConnectionCredentials section of the application's
    /// configuration file (Credentials, ApiServers, DefaultConnection, SystemConnection,
    /// PollIntervalMinutes, PoolSize), or from a single connection string.
    /// </summary>
    public class CredentialsManager : IDbCredentialsManager
    {
        public const string SECTION_NAME = "ConnectionCredentials";
        public const string SYSTEM_KEY = "System";

        private readonly object syncRoot = new object();
        private readonly List<ConnectionCredentials> allCredentials = new List<ConnectionCredentials>();
        private readonly Dictionary<string, ConnectionCredentials> selected = new Dictionary<string, ConnectionCredentials>();
        /// <summary>The API server named by each DB connection (its ApiServerName).</summary>
        private readonly Dictionary<string, string> apiServerNames = new Dictionary<string, string>();
        private string defaultConnection;
        private string systemConnection;
        private QualaraTimer pollTimer;

        public event EventHandler<CredentialsChangedEventArgs> CredentialsChanged;
        public event EventHandler<LatencyChangedEventArgs> LatencyChanged;

        public int PoolSize { get; set; }
        public int PollIntervalMinutes { get; set; }

        /// <summary>
        /// Reads the credentials from the application's configuration file.
        /// </summary>
        public CredentialsManager() : this(ConfigurationManager.GetSection(SECTION_NAME) as ConfigurationSection)
        {
        }

        protected CredentialsManager(ConfigurationSection section)
        {
            PoolSize = Db.Factory.ConcurrentDbFactory.DEFAULT_POOL_SIZE;
            if (section != null)
                Load(section);
        }

        /// <summary>
        /// A manager holding one DB connection, set under the key "".
        /// </summary>
        public static CredentialsManager FromConnectionString(string connectionString, string providerName)
        {
            var manager = new CredentialsManager(null);
            var creds = manager.CreateConnectionCredentials("", "", connectionString, providerName, null, null, ConnectionCredentials.DB_KIND);
            manager.allCredentials.Add(creds);
            manager.selected[SelectionKey("", creds.Kind)] = creds;
            return manager;
        }

        /// <summary>
        /// Makes the credentials of one configured connection; null for a kind this manager does
        /// not make (this class makes "DB" credentials only).
        /// </summary>
        protected virtual ConnectionCredentials CreateConnectionCredentials(string name, string label, string connectionString, string providerName, string username, string password, string kind, bool windowsAuthentication = false)
        {
            if (kind != ConnectionCredentials.DB_KIND)
                return null;
            return new DbConnectionCredentials(name, label, connectionString, providerName) { Kind = kind };
        }

        private void Load(ConfigurationSection section)
        {
            defaultConnection = Value(section, "DefaultConnection") as string;
            systemConnection = Value(section, "SystemConnection") as string;
            if (Value(section, "PollIntervalMinutes") is int minutes && minutes > 0)
                PollIntervalMinutes = minutes;
            if (Value(section, "PoolSize") is int poolSize && poolSize > 0)
                PoolSize = poolSize;

            foreach (var element in Elements(section, "Credentials"))
            {
                var name = (string) Value(element, "Name");
                var creds = CreateConnectionCredentials(name, Label(element, name),
                    StringCipher.SafeDecode((string) Value(element, "ConnectionString")),
                    (string) Value(element, "ProviderName"), null, null, ConnectionCredentials.DB_KIND);
                if (creds is DbConnectionCredentials db)
                {
                    db.AutoParallel = Value(element, "AutoParallel") as bool? ?? false;
                    db.SlowLobFix = Value(element, "SlowLobFix") as bool? ?? false;
                }
                if (Value(element, "ApiServerName") is string apiName && apiName.Length > 0)
                    apiServerNames[name] = apiName;
                if (creds != null)
                    allCredentials.Add(creds);
            }

            foreach (var element in Elements(section, "ApiServers"))
            {
                var name = (string) Value(element, "Name");
                var creds = CreateConnectionCredentials(name, Label(element, name),
                    StringCipher.SafeDecode((string) Value(element, "Url")), null,
                    (string) Value(element, "UserName"), (string) Value(element, "Secret"),
                    ConnectionCredentials.API_KIND, Value(element, "UseWindowsAuthentication") as bool? ?? false);
                if (creds != null)
                    allCredentials.Add(creds);
            }
        }

        private static object Value(ConfigurationElement element, string property)
        {
            return element.ElementInformation.Properties[property]?.Value;
        }

        private static IEnumerable<ConfigurationElement> Elements(ConfigurationElement element, string property)
        {
            return (Value(element, property) as IEnumerable)?.OfType<ConfigurationElement>() ?? Enumerable.Empty<ConfigurationElement>();
        }

        private static string Label(ConfigurationElement element, string name)
        {
            var label = Value(element, "Label") as string;
            return string.IsNullOrEmpty(label) ? name : label;
        }

        private static string SelectionKey(string key, string kind)
        {
            return (key ?? "") + "\n" + kind;
        }

        /// <summary>True when no credentials of any kind are held.</summary>
        public bool IsEmpty
        {
            get
            {
                lock (syncRoot)
                    return allCredentials.Count == 0;
            }
        }

        /// <summary>Every credentials of the kind, by name.</summary>
        public IList<KeyValuePair<string, ConnectionCredentials>> GetAllCredentials(string kind)
        {
            lock (syncRoot)
                return allCredentials.Where(c => c.Kind == kind)
                    .Select(c => new KeyValuePair<string, ConnectionCredentials>(c.Name, c)).ToList();
        }

        /// <summary>
        /// The credentials of the kind that the user may choose: all but the system connection,
        /// unless it is the default one too.
        /// </summary>
        public IList<KeyValuePair<string, ConnectionCredentials>> GetUserCredentials(string kind)
        {
            return GetAllCredentials(kind)
                .Where(kvp => kvp.Key != systemConnection || kvp.Key == defaultConnection).ToList();
        }

        /// <summary>The name under which the credentials are held; null for credentials not held here.</summary>
        public string KeyOf(ConnectionCredentials credentials)
        {
            lock (syncRoot)
                return allCredentials.Contains(credentials) ? credentials.Name : null;
        }

        /// <summary>The credentials of the kind set under the key, or null.</summary>
        public ConnectionCredentials GetCredentials(string key, string kind)
        {
            lock (syncRoot)
                return selected.TryGetValue(SelectionKey(key, kind), out var creds) ? creds : null;
        }

        /// <summary>The credentials of the kind in use (set under the key "").</summary>
        public ConnectionCredentials GetSelectedCredentials(string kind)
        {
            return GetCredentials("", kind);
        }

        /// <summary>
        /// The DB credentials set under the key. One set serves both read-only and writable
        /// connections; the factory opens them read-only or not.
        /// </summary>
        public ConnectionCredentials GetDbConnectionCredentials(string key, bool readOnly)
        {
            return GetCredentials(key, ConnectionCredentials.DB_KIND);
        }

        /// <summary>The API server that goes with the named DB connection, or null.</summary>
        public ConnectionCredentials GetPreferredApiCredentials(string dbConnectionName)
        {
            string apiName;
            lock (syncRoot)
                if (dbConnectionName == null || !apiServerNames.TryGetValue(dbConnectionName, out apiName))
                    return null;
            return Find(ConnectionCredentials.API_KIND, apiName)
                   ?? (apiName.StartsWith("API.") ? Find(ConnectionCredentials.API_KIND, apiName.Substring(4)) : null);
        }

        private ConnectionCredentials Find(string kind, string name)
        {
            if (name == null)
                return null;
            lock (syncRoot)
                return allCredentials.FirstOrDefault(c => c.Kind == kind && c.Name == name);
        }

        /// <summary>The name the configuration file gives the connection of the kind under the key.</summary>
        private string ConfiguredName(string key, string kind)
        {
            var dbName = key == SYSTEM_KEY ? systemConnection : string.IsNullOrEmpty(key) ? defaultConnection : null;
            if (kind == ConnectionCredentials.DB_KIND || dbName == null)
                return dbName;
            return GetPreferredApiCredentials(dbName)?.Name;
        }

        /// <summary>
        /// Sets the credentials of the kind named <paramref name="name"/>, else
        /// <paramref name="defaultName"/>, else the one the configuration file names for the key,
        /// under the key. Returns false when none of them is held.
        /// </summary>
        public bool SetCredentials(string key, string name, string defaultName, string kind)
        {
            var creds = Find(kind, name) ?? Find(kind, defaultName) ?? Find(kind, ConfiguredName(key, kind));
            if (creds == null)
                return false;
            ChangeCredentials(key, creds);
            return true;
        }

        /// <summary>Sets the credentials under the key, for their kind.</summary>
        public void ChangeCredentials(string key, ConnectionCredentials credentials)
        {
            lock (syncRoot)
                selected[SelectionKey(key, credentials.Kind)] = credentials;
            OnCredentialsChanged(new CredentialsChangedEventArgs(key, credentials));
        }

        /// <summary>Removes the credentials of the kind set under the key.</summary>
        public void ClearCredentials(string key, string kind)
        {
            lock (syncRoot)
                selected.Remove(SelectionKey(key, kind));
            OnCredentialsChanged(new CredentialsChangedEventArgs(key, null));
        }

        protected virtual void OnCredentialsChanged(CredentialsChangedEventArgs e)
        {
            CredentialsChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Polls the credentials of the kind, but the excluded ones, and sets the one that answers
        /// under the key "": the preferred one when it is online, else the fastest. Returns null
        /// when none is online.
        /// </summary>
        public ConnectionCredentials PickBestCredentials(string kind, string preferredName, params string[] excludedKeys)
        {
            var candidates = GetAllCredentials(kind)
                .Where(kvp => excludedKeys == null || !excludedKeys.Contains(kvp.Key))
                .Select(kvp => kvp.Value).ToList();
            Task.WaitAll(candidates.Select(c => Task.Run(() => PollItem(c))).ToArray());

            var online = candidates.Where(c => c.IsOnline).ToList();
            var best = online.FirstOrDefault(c => c.Name == preferredName)
                       ?? online.OrderBy(c => c.LatencyMillis).FirstOrDefault();
            if (best != null)
                ChangeCredentials("", best);
            return best;
        }

        /// <summary>
        /// Sets the credentials of the kind named <paramref name="name"/>, else the configured
        /// default, else the first, under the key "". With <paramref name="mustBeOnline"/>, they
        /// are polled first and null is returned when they do not answer.
        /// </summary>
        public ConnectionCredentials PickDefaultCredentials(string kind, string name, bool mustBeOnline = false)
        {
            var creds = Find(kind, name) ?? Find(kind, ConfiguredName("", kind))
                        ?? GetUserCredentials(kind).Select(kvp => kvp.Value).FirstOrDefault();
            if (creds == null)
                return null;
            if (mustBeOnline)
            {
                PollItem(creds);
                if (!creds.IsOnline)
                    return null;
            }
            ChangeCredentials("", creds);
            return creds;
        }

        /// <summary>
        /// Polls all credentials every PollIntervalMinutes (when it is set).
        /// </summary>
        public void StartPolling()
        {
            if (PollIntervalMinutes <= 0)
                return;
            lock (syncRoot)
            {
                if (pollTimer == null)
                {
                    pollTimer = new QualaraTimer((long) TimeSpan.FromMinutes(PollIntervalMinutes).TotalMilliseconds, "CredentialsManager.Poll");
                    pollTimer.Elapsed += (s, e) => PollAllItemsAsync();
                }
            }
            pollTimer.Start();
        }

        /// <summary>
        /// Polls all credentials in the background; each poll raises LatencyChanged.
        /// </summary>
        public Task PollAllItemsAsync()
        {
            List<ConnectionCredentials> items;
            lock (syncRoot)
                items = allCredentials.ToList();
            return Task.WhenAll(items.Select(c => Task.Run(() => PollItem(c))));
        }

        private void PollItem(IPollable item)
        {
            long latency;
            try
            {
                latency = item.Poll();
            }
            catch (Exception)
            {
                latency = ConnectionCredentials.CONNECTION_FAILED;
            }
            RaiseLatencyChanged(item, latency);
        }

        /// <summary>
        /// Records the item's latency (long.MaxValue: offline) and raises LatencyChanged.
        /// </summary>
        protected void RaiseLatencyChanged(IPollable item, long latencyMillis)
        {
            item.RecordLatency(latencyMillis);
            LatencyChanged?.Invoke(this, new LatencyChangedEventArgs(item, latencyMillis));
        }
    }

    /// <summary>
    /// The credentials set under a key of a <see cref="CredentialsManager"/>; null when cleared.
    /// </summary>
    public class CredentialsChangedEventArgs : EventArgs
    {
        public readonly string Key;
        public readonly ConnectionCredentials Credentials;

        public CredentialsChangedEventArgs(string key, ConnectionCredentials credentials)
        {
            Key = key;
            Credentials = credentials;
        }
    }
}
