/*
 * Binds a configuration section that holds an S3 access key, secret key, required default region
 * and cache page size, and turns those values into AmazonS3Credentials. Callers look the section
 * up in a Configuration with GetFrom, check IsValid, then call CreateCredentials.
 */
using System.Configuration;

namespace EvtaTo.IO {
	public class AmazonS3ConfigSection: ConfigurationSection {

		public const string DefaultName = "AmazonS3Config";


		/// <summary>
		/// True only when both keys are non-empty. The region is not checked here, even though its
		/// attribute marks it as required.
		/// </summary>
		public bool IsValid {
			get {
				return !string.IsNullOrEmpty(AccessKey) && !string.IsNullOrEmpty(SecretKey);
			}
		}

		[ConfigurationProperty("AccessKey", DefaultValue = null)]
		public string AccessKey {
			get { return (string) this["AccessKey"]; }
			set { this["AccessKey"] = value; }
		}

		[ConfigurationProperty("SecretKey", DefaultValue = null)]
		public string SecretKey {
			get { return (string) this["SecretKey"]; }
			set { this["SecretKey"] = value; }
		}

		[ConfigurationProperty("DefaultRegion", IsRequired = true)]
		public string DefaultRegion {
			get { return (string) this["DefaultRegion"]; }
			set  { this["DefaultRegion"] = value; }
		}

		/// <summary>
		/// The default is 4194304 (4 * 1024 * 1024), the same default the S3 loader and file source
		/// use.
		/// </summary>
		[ConfigurationProperty("CachePageSize", DefaultValue = 4194304)]
		public int CachePageSize {
			get { return (int)this["CachePageSize"]; }
			set { this["CachePageSize"] = value; }
		}


		public static AmazonS3ConfigSection GetFrom(Configuration configuration, 
		                                            string sectionName = DefaultName) {
			// The as-cast yields null when the section is missing or is of another type, so
			// callers must check for null.
			return configuration.GetSection(sectionName) as AmazonS3ConfigSection;
		}

		public AmazonS3Credentials CreateCredentials() {
			// The region string resolves through RegionEndpoint.GetBySystemName in the credentials
			// constructor.
			return new AmazonS3Credentials(AccessKey, SecretKey, DefaultRegion);
		}
	}
}
