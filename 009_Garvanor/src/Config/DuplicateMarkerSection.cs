using System.Configuration;

namespace Garvanor.Config
{
    /// <summary>
    /// Represents the configuration info loaded from app.config or garvanor.cfg 
    /// regarding the displaying of duplicate bands/genes/markers.
    /// </summary>
    
    internal class DuplicateMarkerSection : ConfigurationSection
    {
        /// <summary>
        /// The colour is kept as a string here; DuplicateMarkerConfigLoader parses it as RGB.
        /// </summary>
        [ConfigurationProperty("Color")]
        public string Color
        {
            get => (string) this["Color"];
            set => this["Color"] = value;
        }
    }
}
