using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace EvtaTo.Filters
{
    /// <summary>
    /// The HTTP headers that carry the signature of a request to the API server.
    /// </summary>
    public static class ApiCustomHttpHeaders
    {
        public const string UserName = "X-Api-User";
        public const string Signature = "X-Api-Signature";
        public const string DateTime = "X-Api-Date";
    }

    /// <summary>
    /// Signs a request to the API server: the HMAC (Qualara's ApiSignature) of its method, its
    /// path and query and the time it was signed at, with the user's secret.
    /// </summary>
    public static class ApiSignature
    {
        public static void SetDateTime(HttpWebRequest request, DateTime timestamp)
        {
            request.Headers[ApiCustomHttpHeaders.DateTime] = timestamp.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }

        public static string CreateToken(HttpWebRequest request, string secret)
        {
            return Qualara.Session.ApiSignature.CreateToken(new[] {
                new KeyValuePair<string, string>(request.Method, request.RequestUri.PathAndQuery),
                new KeyValuePair<string, string>(ApiCustomHttpHeaders.DateTime, request.Headers[ApiCustomHttpHeaders.DateTime])
            }, secret);
        }
    }
}
