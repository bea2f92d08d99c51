using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml;
using NorveRel.Config;

namespace NorveRel.Auth
{
    /// <summary>
    /// part of .config file that holds authorization configuration
    /// </summary>
    [ConfigurationCollection(typeof(OAuthProviderConfigSection), AddItemName = ELEMENT_NAME, CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class OAuthConfigSection : ConfigurationElementCollection, IConfigurationSectionHandler
    {
        private const string ELEMENT_NAME = "Provider";
        /// <summary>
        /// Translate the ConfigurationSection information to a qualara configuration collection
        /// </summary>
        /// <returns></returns>
        public OAuthConfig GetConfig()
        {
            var providers = new List<OAuth2Provider>();
            foreach (var configElement in this.Cast<OAuthProviderConfigSection>())
            {
                providers.Add(configElement.CreateProvider());
            }
            return new OAuthConfig
            {
                Providers = providers
            };
        }

        /// <summary>
        /// Qualara.Framework.Config Main entry
        /// Will be called to read Configuration file section
        /// </summary>
        public object Create(object parent, object configContext, XmlNode section)
        {
            OAuthConfigSection oactsi = new OAuthConfigSection();
            foreach (XmlNode xn in section.ChildNodes)
            {
                // Child elements with any other name are ignored.
                if (xn.Name == ELEMENT_NAME) // store
                {
                    var fei = new OAuthProviderConfigSection(xn);
                    oactsi.BaseAdd(fei);
                }
            }
            return oactsi;
        }

        /// <summary>
        /// ConfigurationSection
        /// </summary>
        /// <returns></returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new OAuthProviderConfigSection();
        }

        /// <summary>
        /// ConfigurationSection
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Elements are keyed by Name, so providers in the section need distinct names.
            return ((OAuthProviderConfigSection)element).Name;
        }

    }
}
