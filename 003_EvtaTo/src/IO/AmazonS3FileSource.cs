/*
 * Opens one S3 object as a single-stream file source. The constructor splits the URL into bucket
 * and key, builds an AmazonS3Dao from the given credentials or its default constructor, reads the
 * object length into FileInfo, and sets the object's read stream as the backing stream. SDK errors
 * are rethrown as file source exceptions.
 */
using System;
using System.Net;
using EvtaTo.Dao.S3;
using Qualara.Common;
using Qualara.IO;

namespace EvtaTo.IO {
	public class AmazonS3FileSource: SingleStreamFileSource {
		private readonly AmazonS3Dao s3Dao;
		private readonly string      objectKey;

		public AmazonS3FileSource(string url, AmazonS3Credentials s3Credentials = null, 
		                          int cachePageSize = 4194304) {
			var trimmedUrl = url;
			if (trimmedUrl.StartsWith("s3://", 
							StringComparison.InvariantCultureIgnoreCase)) {
				trimmedUrl = trimmedUrl.Substring(5);
			}
			// The first slash separates bucket from key. "data/genomes/a.fa" gives bucket "data"
			// and key "genomes/a.fa". "data/" fails below because its key is empty.
			var firstSlashPos = trimmedUrl.IndexOf('/');
			if (firstSlashPos == -1) {
				throw new FileSourceException("S3 file source: Cannot extract bucket and object key from url");
			}

			var bucketName = trimmedUrl.Substring(0, firstSlashPos);
			objectKey = trimmedUrl.Substring(firstSlashPos + 1);

			if (bucketName.Length == 0) {
				throw new FileSourceException("S3 file source: bucket name is empty");
			}
			if (objectKey.Length == 0) {
				throw new FileSourceException("S3 file source: object key is empty");
			}

			try {
				s3Dao = s3Credentials == null
							? new AmazonS3Dao()
							: new AmazonS3Dao(s3Credentials.GetAwsCredentials(), s3Credentials.DefaultRegion);
				s3Dao.CachePageSize = cachePageSize;
				s3Dao.BucketName = bucketName;
				SourceUri = url;
				var objectLength = s3Dao.GetObjectLength(objectKey);
				FileInfo = new StreamFileInfo {
					FileName = objectKey,
					FileLength = objectLength
				};
				SetBackStream(s3Dao.ReadObject(objectKey));
			} catch (Amazon.S3.AmazonS3Exception ex) {
				// A 403 response becomes an authentication failure. Other S3 service errors are
				// rethrown unchanged.
				if (ex.StatusCode == HttpStatusCode.Forbidden) {
					throw new FileSourceAuthenticationFailedException("Access forbidden to s3 resource", ex);
				}
				throw;
			} catch (Amazon.Runtime.AmazonClientException ex) {
				throw new FileSourceException("Failed to access s3 resource", ex);
			}
		}
	}
}
