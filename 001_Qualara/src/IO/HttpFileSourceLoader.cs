using System;
using System.Linq;
using System.Net;

namespace Qualara.IO
{
	/// <summary>
	/// Creates file sources for http and https urls: the file is the body the server sends for a
	/// GET.
	/// </summary>
	[UrlProtocol("http")]
	[UrlProtocol("https")]
	public class HttpFileSourceLoader : IFileSourceLoader
	{
		public IFileSource CreateFileSource(string url)
		{
			return new HttpFileSource(url, null);
		}

		public IFileSource CreateFileSource(string url, ICredentials credentials)
		{
			return new HttpFileSource(url, credentials);
		}
	}

	/// <summary>
	/// One file read from a web server; its name is the last part of the url, its length the
	/// server's Content-Length when it sends one.
	/// </summary>
	public class HttpFileSource : SingleStreamFileSource
	{
		private readonly WebResponse response;

		public HttpFileSource(string url, ICredentials credentials)
		{
			var request = WebRequest.Create(url);
			if (credentials != null)
				request.Credentials = credentials;
			try
			{
				response = request.GetResponse();
			}
			catch (WebException ex)
			{
				throw new FileSourceException($"Cannot read '{url}': {ex.Message}", ex);
			}
			SourceUri = url;
			FileInfo = new StreamFileInfo
			{
				FileName = Uri.UnescapeDataString(response.ResponseUri.Segments.Last()),
				FileLength = response.ContentLength >= 0 ? response.ContentLength : (long?) null
			};
			SetBackStream(response.GetResponseStream());
		}

		public override void Dispose()
		{
			base.Dispose();
			response.Close();
		}
	}
}
