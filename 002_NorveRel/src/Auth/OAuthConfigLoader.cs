using System;
using System.Configuration;
using System.Linq;
using NorveRel.Config;
using Qualara.Exceptions;
using Qualara.IO;
using JetBrains.Annotations;

namespace NorveRel.Auth
{
    /// <summary>
    /// enables loading of the Open Authorization configuration section
    /// Loads 'OAuthConfig' section from the configuration file
    /// </summary>
    [AppConfig]
    public class OAuthConfigLoader
    {
        private const string CONFIG_SECTION_PATH = "OAuthConfig";

        /// <summary>
        /// Get Loaded OAuthConfig
        /// An instance of AuthConfig
        /// May be null
        /// </summary>
        public OAuthConfig Config { get; private set; }

        /// <summary>
        /// Creates an instance of a loader
        /// </summary>
        /// <param name="cgm"></param>
        public OAuthConfigLoader([CanBeNull] ConnectionGroupManager cgm = null)
        {
            LoadConfig(cgm);
        }

        /// <summary>
        /// Loads confif from Qualara.FrameWork.Config
        /// </summary>
        /// <param name="cgm">An innitiated cofiguration</param>
        private void LoadConfig([CanBeNull] ConnectionGroupManager cgm)
        {
            // If any link in the chain is null, Config stays null.
            var configManagerConfig = cgm?.ConfigFile?.OAuth;
            if (configManagerConfig == null)
            {
                return;
            }
            Config = configManagerConfig;
        }

        /// <summary>
        /// Loads configuration file and reads the left over parts
        /// these section could only be read my the application.
        /// </summary>
        /// <returns></returns>
        private static OAuthConfig ReadConfigFile()
        {
            OAuthConfigSection configSection;
            try
            {
                configSection = ConfigurationManager.GetSection(CONFIG_SECTION_PATH) as OAuthConfigSection;
            }
            catch (Exception e)
            {
                // Any parse error is wrapped so that the failure names the section.
                throw new QualaraException("Failed to parse Open Auth section '" + CONFIG_SECTION_PATH + "'", e);
            }
            return configSection?.GetConfig();
        }

        /// <summary>
        /// Reads the configuration file on the local system
        /// and load the configuration to the new Qualara.Framework.Config 
        /// </summary>
        /// <returns>true if there was a configuration to be loaded</returns>
        [UsedImplicitly, AppConfig]
        static public bool ReadAppConfig(ResourceConfigFile file, 
            ResourceConfigGroup group)
        {
            // Returns false and leaves the file unchanged when the section is missing.
            var oAuthConfig = ReadConfigFile();
            if (oAuthConfig != null)
            {
                file.OAuth = oAuthConfig;
                return true;
            }
            return false;
        }
    }
}
