/*
 * Creates S3 file sources for URLs registered under the "s3" protocol. It uses static,
 * process-wide defaults for credentials and cache page size unless explicit credentials are
 * passed.
 */
using System.Net;
using Qualara.IO;

namespace EvtaTo.IO {
	[UrlProtocol("s3")]
	public class AmazonS3FileSourceLoader: IFileSourceLoader {
		public static int CachePageSize { get; set; } = 4194304;

		public static AmazonS3Credentials DefaultCredentials { get; set; }


		public IFileSource CreateFileSource(string url) {
			return new AmazonS3FileSource(url, DefaultCredentials, CachePageSize);
		}

		/// <summary>
		/// Null or any non-S3 ICredentials is rejected and does not fall back to
		/// DefaultCredentials.
		/// </summary>
		public IFileSource CreateFileSource(string url, ICredentials credentials) {
			var s3Credentials = credentials as AmazonS3Credentials;
			if (s3Credentials == null) {
				throw new FileSourceException("AmazonS3FileSourceLoader: credentials must be instance of AmazonS3Credentials");
			}
			return new AmazonS3FileSource(url, s3Credentials, CachePageSize);
		}
	}
}
