using System.Configuration;

namespace Qualara.Config
{
    /// <summary>
    /// A configuration element of one string, its "name" attribute.
    /// </summary>
    public class StringElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get => (string) this["name"];
            set => this["name"] = value;
        }
    }
}
