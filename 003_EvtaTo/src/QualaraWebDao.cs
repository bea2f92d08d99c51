using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using EvtaTo.Auth;
using EvtaTo.Diagnostics;
using EvtaTo.Filters;
using EvtaTo.Rest;
using NorveRel;
using NorveRel.Config;
using Qualara.Exceptions;
using ServiceStack;
using ServiceStack.ProtoBuf;

namespace EvtaTo
{
    /// <summary>
    /// Base of the DAOs that get their data from the API server: each call sends the DAO's request
    /// to the server that the connection manager has online, and hands back the typed response.
    /// The requests travel as protocol buffers unless a DAO makes another client.
    /// </summary>
    public abstract class QualaraWebDao : IDao, IQualaraWebClient
    {
        /// <summary>
        /// How many times a call is tried when the server can't be reached or times out.
        /// </summary>
        public const int DEFAULT_RETRY_COUNT = 3;

        /// <summary>
        /// Holds the API server's configuration, and takes a server that failed offline.
        /// </summary>
        public ConnectionGroupManager ConnectionGroupManager { get; set; }

        /// <summary>
        /// When set, requests to a server configured with a user name are signed with that user's
        /// secret.
        /// </summary>
        public IUserResolver UserResolver { get; set; }

        public virtual bool IsAvailable => FindOnlineCredentials(ConnectionGroupManager) != null;

        public virtual bool Reconnect() => IsAvailable;

        /// <summary>
        /// The configuration of the server to call, or null when none is online.
        /// </summary>
        protected virtual IResourceConfig FindOnlineCredentials(ConnectionGroupManager manager)
        {
            return manager?.Get<ApiResourceConfig>(true);
        }

        protected virtual ServiceClientBase CreateClient()
        {
            return new ProtoBufServiceClient();
        }

        /// <summary>
        /// Points the client at the configured server; false when the configuration names no URL.
        /// </summary>
        protected virtual bool ConfigureClient(ServiceClientBase client, IResourceConfig creds)
        {
            var web = creds as IWebResourceConfig;
            if (string.IsNullOrEmpty(web?.Url))
                return false;
            client.SetBaseUri(web.Url);
            client.SetWindowsAuthentication(web.UseWindowsAuthentication);
            if (creds.TimeoutMillis > 0)
                client.Timeout = TimeSpan.FromMilliseconds(creds.TimeoutMillis);
            if (UserResolver != null && !string.IsNullOrEmpty(web.Username))
                SignRequestsWith(client, UserResolver, web);
            return true;
        }

        /// <summary>
        /// A client set up for the online server.
        /// </summary>
        protected ServiceClientBase GetClient()
        {
            return GetClient(FindOnlineCredentials(ConnectionGroupManager));
        }

        private ServiceClientBase GetClient(IResourceConfig creds)
        {
            var client = CreateClient();
            if (creds == null || !ConfigureClient(client, creds))
                throw new QualaraException("No API server is configured for " + GetType().Name);
            return client;
        }

        protected IQualaraWebClient GetCrsClient()
        {
            return this;
        }

        public TResponse Send<TResponse, TArg>(TArg request)
        {
            return Send<TResponse, TArg>(request, DEFAULT_RETRY_COUNT);
        }

        /// <summary>
        /// Sends the request, up to retryCount times while the server can't be reached or times
        /// out (see <see cref="MaxFailureCount"/>). A response whose ResponseStatus carries an
        /// ErrorCode is thrown as a QualaraApiException.
        /// </summary>
        public TResponse Send<TResponse, TArg>(TArg request, int retryCount)
        {
            return Call(client =>
            {
                var response = client.Send<TResponse>(request);
                var status = (response as IApiResponse)?.ResponseStatus;
                if (!string.IsNullOrEmpty(status?.ErrorCode))
                    throw new QualaraApiException(status);
                return response;
            }, retryCount);
        }

        /// <summary>
        /// Runs a call that talks to the server through the client itself, with a client set up
        /// for the online server, retried as <see cref="Send{TResponse,TArg}(TArg)"/> is.
        /// </summary>
        protected TResult Execute<TArg, TResult>(Func<ServiceClientBase, TArg, TResult> call, TArg request)
        {
            return Call(client => call(client, request), DEFAULT_RETRY_COUNT);
        }

        /// <summary>
        /// How many tries in a row may fail because the server can't be reached or times out
        /// before that server is taken offline, so that the next try goes to another one; 0 keeps
        /// servers online whatever fails.
        /// </summary>
        public int MaxFailureCount { get; set; } = 1;

        private int failureCount;

        private TResult Call<TResult>(Func<ServiceClientBase, TResult> call, int retryCount)
        {
            for (int attempt = 1;; attempt++)
            {
                var creds = FindOnlineCredentials(ConnectionGroupManager);
                try
                {
                    var result = call(GetClient(creds));
                    failureCount = 0;
                    return result;
                }
                catch (Exception ex) when (attempt < retryCount && (ex is TimeoutException || ex is WebException))
                {
                    if (MaxFailureCount > 0 && Interlocked.Increment(ref failureCount) >= MaxFailureCount)
                    {
                        failureCount = 0;
                        ConnectionGroupManager?.TakeOffline(creds);
                    }
                }
            }
        }

        /// <summary>
        /// Signs each request of the client with the secret of the configured user.
        /// </summary>
        protected static void SignRequestsWith(ServiceClientBase client, IUserResolver resolver, IWebResourceConfig cfg)
        {
            var filter = new AuthSignatureClientFilter { UserResolver = resolver };
            client.RequestFilter = request => filter.SignRequest(request, cfg.Username);
        }

        /// <summary>
        /// Has the API server at the URL echo one line, and returns how many milliseconds that took.
        /// </summary>
        public static long GetEchoResponseFromApiServer(string url, bool useWindowsAuthentication)
        {
            var client = new ProtoBufServiceClient(url);
            client.SetWindowsAuthentication(useWindowsAuthentication);
            var stopwatch = Stopwatch.StartNew();
            using (var stream = client.Send<Stream>(new EchoLines { Lines = new[] { "echo" } }))
            using (var reader = new StreamReader(stream))
                reader.ReadToEnd();
            return stopwatch.ElapsedMilliseconds;
        }
    }
}
