/*
 * Reads two string lists from a configuration section, organism names and track names, each stored
 * as a StringListElementCollection in the section's property bag.
 */
using System.Configuration;
using Qualara.Config;

namespace Garvanor.Config
{
    public class MultiMapConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("OrganismNames")]
        public StringListElementCollection OrganismNames {
            get => (StringListElementCollection) this["OrganismNames"];
            set => this["OrganismNames"] = value;
        }

        [ConfigurationProperty("TrackNames")]
        public StringListElementCollection TrackNames {
            get => (StringListElementCollection) this["TrackNames"];
            set => this["TrackNames"] = value;
        }
    }
}
