using System.Configuration;

namespace EvtaTo.Config
{
    /// <summary>
    /// The "FeaturesSection" section of the application's configuration file: one &lt;add&gt;
    /// element per feature, keyed by Name, with its label and whether it is enabled ("true" or
    /// "false").
    /// </summary>
    public class FeaturesSection : ConfigurationSection
    {
        [ConfigurationProperty("Features")]
        public FeatureElementCollection Features => (FeatureElementCollection) this["Features"];
    }

    public class FeatureElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() => new FeatureElement();

        protected override object GetElementKey(ConfigurationElement element) => ((FeatureElement) element).Name;
    }

    public class FeatureElement : ConfigurationElement
    {
        [ConfigurationProperty("Name", IsRequired = true, IsKey = true)]
        public string Name => (string) this["Name"];

        [ConfigurationProperty("Label")]
        public string Label => (string) this["Label"];

        [ConfigurationProperty("Enabled", DefaultValue = "true")]
        public string Enabled => (string) this["Enabled"];
    }
}
