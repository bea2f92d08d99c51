/*
 * A configuration element pairing a required string key with an optional value of type T, read
 * through the null-tolerant base lookups.
 */
using System.Configuration;

namespace Qualara.Config
{
	public class NamedObject<T> : BaseConfigurationElement
	{
		[ConfigurationProperty("key", IsRequired = true)]
		public string Key
		{
			get
			{
				return GetStringProperty("key");
			}
			set
			{
				this["key"] = value;
			}
		}

		[ConfigurationProperty("value")]
		public T Value
		{
			get
			{
				return (T)GetObjectProperty("value");
			}
			set
			{
				this["value"] = value;
			}
		}
	}
}
