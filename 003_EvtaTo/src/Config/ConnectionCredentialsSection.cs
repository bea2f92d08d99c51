using System.Configuration;

namespace EvtaTo.Config
{
    /// <summary>
    /// The "ConnectionCredentials" section of the application's configuration file: the database
    /// connections (Credentials) and the API servers (ApiServers), each an &lt;add&gt; element
    /// keyed by Name, with the system and default connection names and the poll interval and
    /// pool size.
    /// </summary>
    public class ConnectionCredentialsSection : ConfigurationSection
    {
        [ConfigurationProperty("PollIntervalMinutes", DefaultValue = 0)]
        private int PollIntervalMinutesValue => (int) this["PollIntervalMinutes"];

        /// <summary>Null when the section does not set it.</summary>
        public int? PollIntervalMinutes => PollIntervalMinutesValue > 0 ? PollIntervalMinutesValue : null;

        [ConfigurationProperty("PoolSize", DefaultValue = 0)]
        private int PoolSizeValue => (int) this["PoolSize"];

        /// <summary>Null when the section does not set it.</summary>
        public int? PoolSize => PoolSizeValue > 0 ? PoolSizeValue : null;

        [ConfigurationProperty("SystemConnection")]
        public string SystemConnection => (string) this["SystemConnection"];

        [ConfigurationProperty("DefaultConnection")]
        public string DefaultConnection => (string) this["DefaultConnection"];

        [ConfigurationProperty("Credentials")]
        public ElementCollection<CredentialsElement> Credentials => (ElementCollection<CredentialsElement>) this["Credentials"];

        [ConfigurationProperty("ApiServers")]
        public ElementCollection<ServerElement> ApiServers => (ElementCollection<ServerElement>) this["ApiServers"];
    }

    /// <summary>A list of &lt;add&gt; elements keyed by their Name.</summary>
    public class ElementCollection<T> : ConfigurationElementCollection where T : BaseCredentialsElement, new()
    {
        protected override ConfigurationElement CreateNewElement() => new T();

        protected override object GetElementKey(ConfigurationElement element) => ((T) element).Name;
    }

    /// <summary>What the database connections and the API servers share: a name and a label.</summary>
    public class BaseCredentialsElement : ConfigurationElement
    {
        [ConfigurationProperty("Name", IsRequired = true, IsKey = true)]
        public string Name => (string) this["Name"];

        [ConfigurationProperty("Label")]
        public string Label => (string) this["Label"];
    }

    /// <summary>A database connection; its connection string may be encoded with StringCipher.</summary>
    public class CredentialsElement : BaseCredentialsElement
    {
        [ConfigurationProperty("ConnectionString", IsRequired = true)]
        public string ConnectionString => (string) this["ConnectionString"];

        [ConfigurationProperty("ProviderName")]
        public string ProviderName => (string) this["ProviderName"];

        /// <summary>The name ("API." and the server's Name) of the API server that goes with this connection.</summary>
        [ConfigurationProperty("ApiServerName")]
        public string ApiServerName => (string) this["ApiServerName"];

        [ConfigurationProperty("AutoParallel", DefaultValue = false)]
        public bool AutoParallel => (bool) this["AutoParallel"];

        [ConfigurationProperty("SlowLobFix", DefaultValue = false)]
        public bool SlowLobFix => (bool) this["SlowLobFix"];
    }

    /// <summary>An API server; its URL may be encoded with StringCipher.</summary>
    public class ServerElement : BaseCredentialsElement
    {
        [ConfigurationProperty("Url", IsRequired = true)]
        public string Url => (string) this["Url"];

        [ConfigurationProperty("UserName")]
        public string UserName => (string) this["UserName"];

        [ConfigurationProperty("Secret")]
        public string Secret => (string) this["Secret"];

        [ConfigurationProperty("UseWindowsAuthentication", DefaultValue = false)]
        public bool UseWindowsAuthentication => (bool) this["UseWindowsAuthentication"];
    }

    /// <summary>
    /// Settings that go with the connection strings of the standard connectionStrings section.
    /// </summary>
    public class ExtraConnectionSettingsConfigSection : ConfigurationSection
    {
        public const string Name = "ExtraConnectionSettings";

        [ConfigurationProperty("AutoParallel", DefaultValue = false)]
        public bool AutoParallel => (bool) this["AutoParallel"];
    }
}
