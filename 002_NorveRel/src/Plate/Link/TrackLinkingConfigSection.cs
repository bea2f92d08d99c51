using System.Configuration;
using System.Linq;
using Qualara.Config;
using NorveRel.Config;
using JetBrains.Annotations;
// ReSharper disable StringLiteralTypo

namespace NorveRel.Plate.Link
{
    public class TrackLinkingConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("AutoLinkedTrackNames", IsDefaultCollection = true)]
        public StringListElementCollection AutoLinkedTrackNames
        {
            get { return (StringListElementCollection)base["AutoLinkedTrackNames"]; }
            set { base["AutoLinkedTrackNames"] = value; }
        }   
    }

    // Expect the .config file to have configuration.configSections section with this class configured like: 
    // 
    //<section name="TrackLinkingOptions" type="NorveRel.Plate.Link.TrackLinkingConfigSection, NorveRel" allowDefinition="Everywhere" allowExeDefinition="MachineToApplication" restartOnExternalChanges="true" requirePermission="true" />
    //
    // then a config section like this:
    //
    //<TrackLinkingOptions>
    //    <AutoLinkedTrackNames>
    //      <add name="Consensus" />
    //      <add name="AGIS" />
    //    </AutoLinkedTrackNames>
    //  </TrackLinkingOptions>
    [AppConfig]
    public class TrackLinkingConfigLoader
    {
        public const string CONFIG_SECTION_PATH = "TrackLinkingOptions";

        [AppConfig, UsedImplicitly]
        public static bool ReadAppConfig(ResourceConfigFile file, ResourceConfigGroup group)
        {
            var section = ConfigurationManager.GetSection(CONFIG_SECTION_PATH) as TrackLinkingConfigSection;

            var list = section?.AutoLinkedTrackNames;

            // Returns false and leaves file unchanged when the section is absent, is another type,
            // or lists no names.
            if (list == null || list.Count == 0) return false;

            file.TrackLinkingOptions = new TrackLinkingOptionsConfig
            {
                AutoLinkedTrackNames = section.AutoLinkedTrackNames.GetKeys().ToList()
            };

            return true;

        }
    }
}
