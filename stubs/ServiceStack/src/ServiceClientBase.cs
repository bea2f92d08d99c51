// Stand-in for ServiceStack's service clients (ServiceStack.Client): a client sends a request
// object over HTTP to BaseUri plus the request's URL (its Route attribute's path with the
// request's properties filled in) and reads the typed answer in the client's format. An HTTP
// error answer is thrown as a WebServiceException, a timeout as a TimeoutException.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ServiceStack
{
    public abstract class ServiceClientBase : IDisposable
    {
        private string baseUri;
        private bool useDefaultCredentials;

        protected ServiceClientBase() { }

        protected ServiceClientBase(string baseUri)
        {
            SetBaseUri(baseUri);
        }

        /// <summary>The server's address, without a trailing slash.</summary>
        public string BaseUri
        {
            get => baseUri;
            set => baseUri = value?.TrimEnd('/');
        }

        /// <summary>The name of the wire format, such as "json".</summary>
        public abstract string Format { get; }

        /// <summary>The media type of the wire format, sent as Content-Type and Accept.</summary>
        public abstract string ContentType { get; }

        public TimeSpan? Timeout { get; set; }

        public TimeSpan? ReadWriteTimeout { get; set; }

        public IWebProxy Proxy { get; set; }

        public ICredentials Credentials { get; set; }

        /// <summary>When false, the client asks for gzip or deflate answers and unpacks them.</summary>
        public bool DisableAutoCompression { get; set; }

        /// <summary>Called on each request before it is sent, e.g. to sign it.</summary>
        public Action<HttpWebRequest> RequestFilter { get; set; }

        public void SetBaseUri(string value) => BaseUri = value;

        public void SetWindowsAuthentication(bool useWindowsAuthentication) => useDefaultCredentials = useWindowsAuthentication;

        public void SetCredentials(string userName, string password) => Credentials = new NetworkCredential(userName, password);

        /// <summary>An absolute URL as it is; a relative one is put after BaseUri.</summary>
        public string GetUrl(string relativeOrAbsoluteUrl)
        {
            if (relativeOrAbsoluteUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || relativeOrAbsoluteUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return relativeOrAbsoluteUrl;
            return BaseUri + "/" + relativeOrAbsoluteUrl.TrimStart('/');
        }

        /// <summary>GET with every property in the URL.</summary>
        public TResponse Get<TResponse>(object requestDto) =>
            SendRequest<TResponse>("GET", requestDto.ToUrl("GET", Format), null);

        /// <summary>POST with the route's properties in the URL and the request in the body.</summary>
        public TResponse Post<TResponse>(object requestDto) =>
            SendRequest<TResponse>("POST", requestDto.ToUrl("POST", Format), requestDto);

        public TResponse Send<TResponse>(object requestDto) => Post<TResponse>(requestDto);

        protected abstract void SerializeToStream(object requestDto, Stream stream);

        protected abstract T DeserializeFromStream<T>(Stream stream);

        protected virtual TResponse SendRequest<TResponse>(string httpMethod, string relativeUrl, object body)
        {
            var request = (HttpWebRequest) WebRequest.Create(GetUrl(relativeUrl));
            request.Method = httpMethod;
            request.Accept = ContentType;
            if (Timeout.HasValue)
                request.Timeout = (int) Timeout.Value.TotalMilliseconds;
            if (ReadWriteTimeout.HasValue)
                request.ReadWriteTimeout = (int) ReadWriteTimeout.Value.TotalMilliseconds;
            if (Proxy != null)
                request.Proxy = Proxy;
            if (Credentials != null)
                request.Credentials = Credentials;
            else if (useDefaultCredentials)
                request.UseDefaultCredentials = true;
            if (!DisableAutoCompression)
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (body != null)
                request.ContentType = ContentType;
            RequestFilter?.Invoke(request);

            try
            {
                if (body != null)
                {
                    using (var requestStream = request.GetRequestStream())
                        SerializeToStream(body, requestStream);
                }
                var response = (HttpWebResponse) request.GetResponse();
                return ReadResponse<TResponse>(response);
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
            {
                throw new TimeoutException("The request to " + request.RequestUri + " timed out.", ex);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse errorResponse)
            {
                throw WebServiceException.FromResponse(errorResponse, ex);
            }
        }

        private TResponse ReadResponse<TResponse>(HttpWebResponse response)
        {
            if (typeof(TResponse) == typeof(HttpWebResponse) || typeof(TResponse) == typeof(WebResponse))
                return (TResponse) (object) response;
            using (response)
            using (var stream = response.GetResponseStream())
            {
                if (typeof(TResponse) == typeof(Stream))
                {
                    var copy = new MemoryStream();
                    stream.CopyTo(copy);
                    copy.Position = 0;
                    return (TResponse) (object) copy;
                }
                if (typeof(TResponse) == typeof(byte[]))
                {
                    var bytes = new MemoryStream();
                    stream.CopyTo(bytes);
                    return (TResponse) (object) bytes.ToArray();
                }
                if (typeof(TResponse) == typeof(string))
                {
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                        return (TResponse) (object) reader.ReadToEnd();
                }
                return DeserializeFromStream<TResponse>(stream);
            }
        }

        public void Dispose() { }
    }

    /// <summary>An HTTP error answer from the server, with the ResponseStatus it carried, if any.</summary>
    public class WebServiceException : Exception
    {
        public WebServiceException(string message, Exception innerException) : base(message, innerException) { }

        public int StatusCode { get; set; }

        public string StatusDescription { get; set; }

        public string ResponseBody { get; set; }

        public ResponseStatus ResponseStatus { get; set; }

        public string ErrorCode => ResponseStatus?.ErrorCode ?? StatusDescription;

        public string ErrorMessage => ResponseStatus?.Message ?? StatusDescription;

        public string ServerStackTrace => ResponseStatus?.StackTrace;

        private class ErrorBody
        {
            public ResponseStatus ResponseStatus { get; set; }
        }

        internal static WebServiceException FromResponse(HttpWebResponse response, Exception innerException)
        {
            string body, contentType = response.ContentType ?? "", description = response.StatusDescription;
            int statusCode = (int) response.StatusCode;
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                body = reader.ReadToEnd();
            ResponseStatus status = null;
            if (contentType.Contains("json"))
            {
                try
                {
                    status = ServiceStack.Text.JsonSerializer.DeserializeFromString<ErrorBody>(body)?.ResponseStatus;
                }
                catch (Exception)
                {
                    // An answer that is not the server's error object keeps only its body.
                }
            }
            return new WebServiceException(status?.Message ?? description, innerException)
            {
                StatusCode = statusCode,
                StatusDescription = description,
                ResponseBody = body,
                ResponseStatus = status
            };
        }
    }

    public static class WebResponseExtensions
    {
        /// <summary>True for an HTTP answer of status 400 or above.</summary>
        public static bool IsErrorResponse(this WebResponse response) =>
            response is HttpWebResponse http && (int) http.StatusCode >= 400;
    }
}
