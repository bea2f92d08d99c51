/*
 * Reads the optional SizeLimitedCacheOptions section from the application config. When the section
 * exists, its two limits are stored on the resource config file as a
 * SizeLimitedCacheOptionsConfig.
 */
using System.Configuration;
using NorveRel.Config;
using JetBrains.Annotations;
namespace NorveRel.Cache
{
    /// <summary>
    /// Maps the SizeLimit and ItemsLimitPerDictionary attributes of the section; neither attribute
    /// is required.
    /// </summary>
    class SizeLimitedCacheOptionsConfigSection : ConfigurationSection
    {
        [ConfigurationProperty(nameof(SizeLimit), IsRequired = false)]
        public long SizeLimit
        {
            get { return (long)this["SizeLimit"]; }
            set { this["SizeLimit"] = value; }
        }

        [ConfigurationProperty(nameof(ItemsLimitPerDictionary), IsRequired = false)]
        public int ItemsLimitPerDictionary
        {
            get { return (int) this["ItemsLimitPerDictionary"]; }
            set { this["ItemsLimitPerDictionary"] = value; }
        }
    }


    [AppConfig]
    public class SizeLimitedCacheOptionsConfigLoader
    {
        private const string CONFIG_SECTION_PATH = "SizeLimitedCacheOptions";

        [AppConfig]
        [UsedImplicitly]
        public static bool ReadAppConfig(ResourceConfigFile file, ResourceConfigGroup group)
        {
            // An absent section, or one of another type, returns false and leaves file unchanged.
            // Otherwise any options already on file are replaced.
            var section = ConfigurationManager.GetSection(CONFIG_SECTION_PATH) as SizeLimitedCacheOptionsConfigSection;
            if (section == null) return false;
            file.SizeLimitedCacheOptions =
                new SizeLimitedCacheOptionsConfig
                {
                    SizeLimit = section.SizeLimit,
                    ItemsLimitPerDictionary = section.ItemsLimitPerDictionary
                };
            return true;
        }
    }
}
