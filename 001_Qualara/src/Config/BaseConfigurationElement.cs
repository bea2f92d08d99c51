/*
 * Reads declared configuration properties by name: an undeclared name yields null instead of an
 * indexer lookup, and the string form is the value's ToString.
 */
using System.Configuration;

namespace Qualara.Config
{
	public class BaseConfigurationElement : ConfigurationElement
	{
		protected object GetObjectProperty(string propertyName)
		{
			if (Properties.Contains(propertyName))
			{
				return this[propertyName];
			}
			return null;
		}

		protected string GetStringProperty(string propertyName)
		{
			return GetObjectProperty(propertyName)?.ToString();
		}
	}
}
