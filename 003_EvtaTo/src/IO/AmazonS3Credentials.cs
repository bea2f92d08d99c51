/*
 * Holds an S3 key pair and region, and hands them out either as AWS SDK credentials or as a
 * NetworkCredential, so they can travel through the ICredentials interface.
 */
using System.Net;
using Amazon;
using Amazon.Runtime;

namespace EvtaTo.IO {
	public class AmazonS3Credentials: ICredentials {
		public readonly string         AccessKey;
		public readonly string         SecretKey;
		public readonly RegionEndpoint DefaultRegion;

		public AmazonS3Credentials(string accessKey, string secretKey, RegionEndpoint defaultRegion) {
			AccessKey = accessKey;
			SecretKey = secretKey;
			DefaultRegion = defaultRegion;
		}

		public AmazonS3Credentials(string accessKey, string secretKey, string regionSystemName)
			: this(accessKey, secretKey, RegionEndpoint.GetBySystemName(regionSystemName))
		{}

		public Amazon.Runtime.BasicAWSCredentials GetAwsCredentials() {
			// Returns null when either key is null or empty. The file source then passes null
			// credentials, with the region, to AmazonS3Dao.
			if (string.IsNullOrEmpty(AccessKey) || string.IsNullOrEmpty(SecretKey)) {
				return null;
			}
			return new BasicAWSCredentials(AccessKey, SecretKey);
		}

		/// <summary>
		/// Ignores uri and authType, so every request gets the same key pair.
		/// </summary>
		public NetworkCredential GetCredential(System.Uri uri, string authType) {
			return new NetworkCredential(AccessKey, SecretKey);
		}
	}
}
