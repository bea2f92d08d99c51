/*
 * Holds a single set of API connection credentials and answers every web credential request with
 * it, whatever key or exclusions are passed. Latency reports and taking credentials offline have
 * no effect.
 */
using Qualara.Config;

namespace EvtaTo.Config
{
    public class StandaloneWebCredentialsManager
    {
        public ApiConnectionCredentials ApiConnectionCredentials { get; set; }

        public string BaseUri
        {
            get { return ApiConnectionCredentials?.BaseUrl; }
            // Setting the URI replaces the whole credentials object with one under a fixed name
            // and label; even a null value creates an object, so AnyWebConnections then returns
            // true.
            set { ApiConnectionCredentials = new ApiConnectionCredentials("baseUriOverride", "baseUriOverride", value, false); }
        }

        public StandaloneWebCredentialsManager(ApiConnectionCredentials apiConnectionCredentials = null)
        {
            ApiConnectionCredentials = apiConnectionCredentials;
        }

        public StandaloneWebCredentialsManager(string baseUri) : this(apiConnectionCredentials: null)
        {
            BaseUri = baseUri;
        }

        public ConnectionCredentials GetWebConnectionCredentials(string key)
        {
            return ApiConnectionCredentials;
        }

        public void RaiseLatencyChanged(ConnectionCredentials creds, long latencyMillis)
        {
        }

        public ConnectionCredentials PickBestWebCredentials(params string[] exculdedKeys)
        {
            return ApiConnectionCredentials;
        }

        public bool AnyWebConnections()
        {
            return ApiConnectionCredentials != null;
        }

        public void TakeOffline(ConnectionCredentials creds)
        {
        }
    }
}
