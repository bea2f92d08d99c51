/*
 * Exposes a single string setting, the type qualifier name, read from a configuration section.
 */
using System.Configuration;

namespace Garvanor.Config
{
    public class QtlConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("TypeQualifierName")]
        public string TypeQualifierName
        {
            get => (string)this["TypeQualifierName"];
            set => this["TypeQualifierName"] = value;
        }
    }
}
