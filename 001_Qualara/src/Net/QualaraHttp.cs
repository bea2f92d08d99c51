using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Qualara.Net
{
    /// <summary>
    /// A form POST to one URL whose response is read whole or a character at a time, and the
    /// shared client and plain GET for other web calls.
    /// </summary>
    public class QualaraHttp
    {
        public static HttpClient HttpClient { get; } = new HttpClient();

        private readonly string url;
        private HttpWebRequest request;
        private WebResponse response;
        private StreamReader reader;

        public QualaraHttp(string url)
        {
            this.url = url;
        }

        /// <summary>The body of a GET of the URL.</summary>
        public static string ReadURL(string url)
        {
            using (var client = new WebClient())
                return client.DownloadString(url);
        }

        /// <summary>Sends the form-encoded data; the response is read afterwards.</summary>
        public void Post(string data)
        {
            var bytes = Encoding.UTF8.GetBytes(data);
            request = (HttpWebRequest) WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = bytes.Length;
            using (var stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
        }

        public void OpenResponseStream()
        {
            if (reader != null)
                return;
            response = request.GetResponse();
            reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
        }

        /// <summary>The next character of the response, or -1 at its end.</summary>
        public int ReadResponseChar()
        {
            return reader.Read();
        }

        /// <summary>The next line of the response, without its line end, or null at its end.</summary>
        public string ReadResponseLine()
        {
            return reader.ReadLine();
        }

        /// <summary>The rest of the response; the response is closed afterwards.</summary>
        public string ReadWholeResponse()
        {
            OpenResponseStream();
            var text = reader.ReadToEnd();
            CloseResponseStream();
            return text;
        }

        public void CloseResponseStream()
        {
            reader?.Dispose();
            response?.Dispose();
            reader = null;
            response = null;
        }
    }
}
