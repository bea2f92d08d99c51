/*
 * Reads a key/value list from the section's Items element, where each entry is an add element with
 * key and value attributes.
 */
using System.Configuration;
using JetBrains.Annotations;

namespace Garvanor.Config
{
    [UsedImplicitly]
    public class ToolsSection : ConfigurationSection
    {
        [ConfigurationProperty("Items")]
        [UsedImplicitly]
        public KeyValueConfigurationCollection Items
        {
            get => (KeyValueConfigurationCollection) this["Items"];
            set => this["Items"] = value;
        }
    }
}
