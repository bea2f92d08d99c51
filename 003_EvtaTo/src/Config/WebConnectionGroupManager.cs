/*
 * Builds web connection credentials from the API resource configuration registered in the
 * connection groups, decoding its stored username and password with StringCipher.SafeDecode.
 * Lookups ignore their key and exclusion arguments, so every web lookup yields credentials built
 * from the same configuration, or null when none is returned. Taking credentials offline is
 * delegated to the base manager, matching API resources by URL, and further checks report whether
 * API, Blast or Solr resources are registered.
 */
using Qualara.Common;
using Qualara.Config;
using NorveRel.Config;
using NorveRel.Search.SolrSearch;
using JetBrains.Annotations;

namespace EvtaTo.Config
{
    public class WebConnectionGroupManager: ConnectionGroupManager
    {
        public WebConnectionGroupManager()
        {}

        protected override string ResolveTypeCode([CanBeNull] IResourceConfig resource)
        {
            // The type code comes from the runtime type of the resource, not from a declared type.
            return resource == null ? null : ConfigUtils.TypeToTypeCode(resource.GetType());
        }

        
        public ConnectionCredentials GetWebConnectionCredentials(string key)
        {
            var cfg = Get<ApiResourceConfig>(true);
            // Each call builds a new credentials object, so two calls never return the same
            // instance.
            return cfg == null
                ? null
                : new ApiConnectionCredentials(cfg.Name, cfg.Name, StringCipher.SafeDecode(cfg.Username), StringCipher.SafeDecode(cfg.Password), cfg.Url, cfg.UseWindowsAuthentication);
        }

        public void RaiseLatencyChanged(ConnectionCredentials creds, long latencyMillis)
        {
        }

        public ConnectionCredentials PickBestWebCredentials(params string[] excludedKeys)
        {
            return GetWebConnectionCredentials(null);
        }

        public bool AnyWebConnections()
        {
            // True only when an API configuration is returned, which does not depend on any
            // excluded keys.
            var cfg = GetWebConnectionCredentials(null);
            return cfg != null;

        }

        public bool AnyConfiguredWebConnections()
        {
            return AnyRegisteredConnections<ApiResourceConfig>();
        }

        public bool AnyConfiguredBlastConnections()
        {
            return AnyRegisteredConnections<BlastResourceConfig>();
        }

        public bool AnyConfiguredSolrConnections()
        {
            return AnyRegisteredConnections<SolrSearchResourceConfig>();
        }

        public void TakeOffline(ConnectionCredentials creds)
        {
            // Any API resource in any group whose Url equals the credentials' connection string is
            // taken offline; static Equals also treats two nulls as a match.
            TakeOffline((groupName, resource) =>
            {
                var api = resource as ApiResourceConfig;
                return api != null && Equals(api.Url, creds.ConnectionString);
            });
        }        
    }
}
