/*
 * A configuration section holding a single optional string attribute named value.
 */
using System.Configuration;

namespace Qualara.Config
{
	public class SingleValueSection : ConfigurationSection
	{
		[ConfigurationProperty("value")]
		public string Value
		{
			get
			{
				return (string)this["value"];
			}
			set
			{
				this["value"] = value;
			}
		}
	}
}
