using System;
using System.Linq;
using System.Net;

namespace Qualara.IO
{
	/// <summary>
	/// Creates file sources for http, https and ftp urls: the file is what the server sends for a
	/// GET (RETR on ftp).
	/// </summary>
	[UrlProtocol("http")]
	[UrlProtocol("https")]
	[UrlProtocol("ftp")]
	public class WebFileSourceLoader : IFileSourceLoader
	{
		public IFileSource CreateFileSource(string url)
		{
			return new WebFileSource(url, null);
		}

		public IFileSource CreateFileSource(string url, ICredentials credentials)
		{
			return new WebFileSource(url, credentials);
		}
	}

	/// <summary>
	/// One file read from a web or ftp server; its name is the last part of the url, its length the
	/// server's Content-Length when it sends one.
	/// </summary>
	public class WebFileSource : SingleStreamFileSource
	{
		private readonly WebResponse response;

		public WebFileSource(string url, ICredentials credentials)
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
				FileLength = response.ContentLength >= 0 ? response.ContentLength : null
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
