using System.Configuration;

namespace Garvanor.Config
{
    /// <summary>
    /// One Value entry of the annotation quality section: a quality value of the qualifier and the
    /// colour its marks are drawn in.
    /// </summary>
    public class AnnotationQualityValueElement : ConfigurationElement
    {
        [ConfigurationProperty("Value", IsRequired = true, IsKey = true)]
        public string Value
        {
            get => (string)this["Value"];
            set => this["Value"] = value;
        }

        [ConfigurationProperty("Color", IsRequired = true)]
        public string Color
        {
            get => (string)this["Color"];
            set => this["Color"] = value;
        }
    }
}
