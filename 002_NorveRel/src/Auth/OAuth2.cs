/*
 * Runs an OAuth2 authorization-code sign-in and token refresh against a provider found through its
 * public configuration document. RequestAccessToken fetches that document and stores the
 * authorization and token endpoints. RequestAuthCode then builds the authorization URL with a
 * fresh state value and hands it to the subclass through SendAuthRequest. The subclass later
 * passes the redirect's query string to ProcessAuthReply, which checks the state, exchanges the
 * code through GetAccessData and FetchAccessToken, and reports the outcome through
 * OnAccessDataReceived or OnError. RefreshAccessData posts to the same stored token endpoint, so
 * it depends on a discovery call made earlier on the same instance.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Web;
using Qualara.Exceptions;
using Qualara.Net;
using Qualara.IO.TinyJson;
using JetBrains.Annotations;

namespace NorveRel.Auth
{
    /// <summary>
    /// Subclasses supply the transport for the authorization URL and the two callbacks, while the
    /// base class keeps the endpoints and the state between request and reply. Starting a new
    /// request replaces the stored state, so any reply to the earlier request is then ignored.
    /// </summary>
    public abstract class OAuth2
    {
        protected const string CODE_PARAM = "code";
        protected const string STATE_PARAM = "state";

        private readonly string redirectUrl;

        protected string AuthEndpoint { get; private set; }
        protected string TokenEndpoint { get; private set; }
        /// <summary>
        /// Random value sent as the state parameter and compared with the reply; it is null until
        /// RequestAuthCode runs.
        /// </summary>
        protected string AuthRequestState { get; private set; }
        /// <summary>
        /// Result of a token exchange. ExpiresIn is int.MaxValue when the reply's expires_in is
        /// missing or not an integer, and RefreshToken is null if the reply had none.
        /// </summary>
        public class AccessData
        {
            public string AccessToken { get; }
            public int ExpiresIn { get; }
            public string RefreshToken { get; }
            public AccessData(string accessToken, int expiresIn, string refreshToken)
            {
                AccessToken = accessToken;
                ExpiresIn = expiresIn;
                RefreshToken = refreshToken;
            }
        }
        /// <summary>
        /// The property names are spelled exactly as the JSON keys they receive.
        /// </summary>
        private class ProviderMetaReply
        {
            public string authorization_endpoint { get; set; }
            public string token_endpoint { get; set; }
        }
        private class AccessTokenReply
        {
            public string id_token { get; set; }
            public string expires_in { get; set; }
            public string refresh_token { get; set; }
            public string error { get; set; }
            public string error_description { get; set; }
        }

        /// <summary>
        /// Initiate an object to do OAuth2 call
        /// </summary>
        /// <param name="redirectUrl">the url that can be used to get a reply from the OAuth2 provider</param>
        protected OAuth2([NotNull] string redirectUrl)
        {
            this.redirectUrl = redirectUrl;
        }
        /// <summary>
        /// Starts the authorization procedure
        /// </summary>
        /// <param name="provider"></param>
        protected void RequestAccessToken([NotNull] OAuth2Provider provider)
        {
            // Blocks on .Result. The body is read before the status check so that a failure
            // message can include the server's reply.
            var request = QualaraHttp.HttpClient.GetAsync(provider.ConfigUrl);
            var result = request.Result;
            var configRaw = result.Content.ReadAsStringAsync().Result;
            if (!result.IsSuccessStatusCode)
            {
                throw new OAuthException("Failed to get public configuration data from " + provider.ConfigUrl +
                                        "\r\nReply was:\r\n" + configRaw);
            }

            // A null parse or a missing endpoint throws OAuthException, so the endpoint properties
            // are replaced only when both values are present.
            var providerMeta = JSONParser.FromJson<ProviderMetaReply>(configRaw);
            if (providerMeta == null)
            {
                throw new OAuthException("Failed to parse json from Provider public config");
            }
            if (string.IsNullOrEmpty(providerMeta.authorization_endpoint) || string.IsNullOrEmpty(providerMeta.token_endpoint))
            {
                throw new OAuthException("Failed to get 'authorization_endpoint' or 'token_endpoint' from public configuration");
            }
            AuthEndpoint = providerMeta.authorization_endpoint;
            TokenEndpoint = providerMeta.token_endpoint;
            
            RequestAuthCode(provider);
        }
        protected void RequestAuthCode(OAuth2Provider provider)
        {
            // The "N" format gives 32 hex digits with no hyphens, so the value needs no URL
            // encoding.
            AuthRequestState = Guid.NewGuid().ToString("N");
            var requestString = AuthEndpoint + 
                                "?" +
                                "client_id=" + provider.ClientId +
                                "&state=" + AuthRequestState +
                                "&redirect_uri=" + HttpUtility.UrlEncode(redirectUrl) + 
                                "&response_type=code&response_mode=query";
            // Scopes always begin with openid. For example, Scopes "email profile" becomes "openid
            // email profile", which UrlEncode sends as openid+email+profile.
            var scopesStr = "openid";
            if (!string.IsNullOrEmpty(provider.Scopes))
            {
                scopesStr += " " + provider.Scopes;
            }
            requestString += "&scope=" + HttpUtility.UrlEncode(scopesStr);
            // Google gets access_type=offline and prompt=consent; with these parameters Google
            // returns a refresh token.
            if (provider.Type == OAuthProviderType.Google)
            {
                requestString += "&access_type=offline&prompt=consent";
            }

            SendAuthRequest(requestString);
        }

        protected abstract void SendAuthRequest(string requestString);

        /// <summary>
        /// Must follow RequestAuthCode on the same instance, because AuthRequestState is null
        /// before that and the Equals call would throw. A reply with a different state returns
        /// without calling either callback.
        /// </summary>
        protected void ProcessAuthReply(string replyQuery, OAuth2Provider provider)
        {
            var queryDict = HttpUtility.ParseQueryString(replyQuery);
            if (!AuthRequestState.Equals(queryDict[STATE_PARAM]))
            {
                // reply belongs to another request
                return;
            }
            // A provider error is passed on unchanged. A reply with neither an error nor a code is
            // reported with a fixed message.
            if (queryDict["error"] != null)
            {
                OnError(queryDict["error"], queryDict["error_description"]);
                return;
            }
            if (queryDict[CODE_PARAM] == null)
            {
                OnError("Did not receive auth code in the reply", null);
                return;
            }
            var token = GetAccessData(queryDict[CODE_PARAM], provider);
            if (token != null)
            {
                OnAccessDataReceived(token);
            }
        }
        /// <summary>
        /// Public entry for renewing tokens. It posts to TokenEndpoint, so discovery must already
        /// have run on this instance. The outcome arrives through OnAccessDataReceived or OnError,
        /// not as a return value.
        /// </summary>
        public void RefreshAccessData(AccessData accessData, OAuth2Provider provider)
        {
            var postData = "client_id=" + provider.ClientId +
                            "&redirect_uri=" + HttpUtility.UrlEncode(redirectUrl) + 
                            "&client_secret=" + HttpUtility.UrlEncode(provider.ClientSecret) +
                            "&refresh_token=" + accessData.RefreshToken +
                            "&grant_type=refresh_token";
            var scopesStr = "openid";
            if (!string.IsNullOrEmpty(provider.Scopes))
            {
                scopesStr += " " + provider.Scopes;
            }
            postData += "&scope=" + HttpUtility.UrlEncode(scopesStr);
            if (provider.Type == OAuthProviderType.Google)
            {
                postData += "&access_type=offline&prompt=consent";
            }
            var token = FetchAccessToken(postData);
            if (token != null)
            {
                OnAccessDataReceived(token);
            }
        }
        /// <summary>
        /// Exchanges an authorization code for tokens. Unlike the auth request, only Microsoft and
        /// Google providers get a scope parameter here, and the provider's own Scopes are not
        /// added.
        /// </summary>
        protected AccessData GetAccessData(string authCode, OAuth2Provider provider)
        {
            var postData = "client_id=" + provider.ClientId +
                            "&redirect_uri=" + HttpUtility.UrlEncode(redirectUrl) + 
                            "&client_secret=" + HttpUtility.UrlEncode(provider.ClientSecret) +
                            "&code=" + authCode +
                            "&grant_type=authorization_code";
            if (provider.Type == OAuthProviderType.Microsoft)
            {
                postData += "&scope=openid%20offline_access";
            }
            else if (provider.Type == OAuthProviderType.Google)
            {
                postData += "&scope=openid&access_type=offline&prompt=consent";
            }
            var token = FetchAccessToken(postData);
            return token;
        }
        /// <summary>
        /// Posts the form body to TokenEndpoint. An HTTP failure, unparsable JSON, an error field
        /// or a missing id_token each calls OnError and returns null instead of throwing.
        /// </summary>
        private AccessData FetchAccessToken(string requestString)
        {
            string resultString;
            using (var data = new StringContent(requestString, Encoding.UTF8, "application/x-www-form-urlencoded"))
            {
                var request = QualaraHttp.HttpClient.PostAsync(TokenEndpoint, data);
                var result = request.Result;
                resultString = result.Content.ReadAsStringAsync().Result;
                if (!result.IsSuccessStatusCode)
                {
                    OnError("Failed to get receive access token", "Reply was:" + Environment.NewLine + resultString);
                    return null;
                }
            }

            var reply = JSONParser.FromJson<AccessTokenReply>(resultString);
            if (reply == null)
            {
                OnError("Failed to get token", "Failed to parse json on Token reply");
                return null;
            }
            if (!string.IsNullOrEmpty(reply.error))
            {
                OnError(reply.error, reply.error_description);
                return null;
            } 
            // The id_token field of the reply becomes AccessData.AccessToken.
            var accessToken = reply.id_token;
            if (string.IsNullOrEmpty(accessToken))
            {
                OnError("No access token", "Received valid reply but there was no access token");
                return null;
            }
            // A missing or non-numeric expires_in leaves int.MaxValue, while "3600" gives 3600.
            var expiresIn = int.MaxValue;
            if (int.TryParse(reply.expires_in, out var expiresInInt))
            {
                expiresIn = expiresInInt;
            }
            return new AccessData(accessToken, expiresIn, reply.refresh_token);
        }

        protected abstract void OnAccessDataReceived(AccessData accessData);
        protected abstract void OnError(string error, string errorDescription);

    }
}
