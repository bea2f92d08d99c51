using System.Configuration;

namespace Garvanor.Config
{
    /// <summary>
    /// Represents the configuration info loaded from app.config or garvanor.cfg that specifies
    /// which QTLs need their map set quality indicated
    /// </summary>
    internal class MapSetQualitySection : ConfigurationSection
    {
        /// <summary>
        /// Names the qualifier used to choose which QTLs show map set quality.
        /// </summary>
        [ConfigurationProperty("QualifierName")]
        public string QualifierName
        {
            get => (string)this["QualifierName"];
            set => this["QualifierName"] = value;
        }
    }
}
