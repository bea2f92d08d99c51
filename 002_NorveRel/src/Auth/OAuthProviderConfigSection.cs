using System;
using System.Configuration;
using System.Xml;

namespace NorveRel.Auth
{
    /// <summary>
    /// One Provider element of the authorization section of the .config file. Its attributes
    /// (name, type, configUrl, tenant, clientId, clientSecret, scopes) give the provider's
    /// settings; an unknown or missing type gives OAuthProviderType.Unknown.
    /// </summary>
    public class OAuthProviderConfigSection : ConfigurationElement
    {
        public string Name { get; private set; }
        public OAuthProviderType Type { get; private set; } = OAuthProviderType.Unknown;
        public string ConfigUrl { get; private set; }
        public string Tenant { get; private set; }
        public string ClientId { get; private set; }
        public string ClientSecret { get; private set; }
        public string Scopes { get; private set; }

        public OAuthProviderConfigSection()
        {
        }

        public OAuthProviderConfigSection(XmlNode node)
        {
            Name = Attribute(node, "name");
            if (Enum.TryParse(Attribute(node, "type"), true, out OAuthProviderType type))
                Type = type;
            ConfigUrl = Attribute(node, "configUrl");
            Tenant = Attribute(node, "tenant");
            ClientId = Attribute(node, "clientId");
            ClientSecret = Attribute(node, "clientSecret");
            Scopes = Attribute(node, "scopes");
        }

        private static string Attribute(XmlNode node, string name)
        {
            return node.Attributes?[name]?.Value;
        }

        public OAuth2Provider CreateProvider()
        {
            return new OAuth2Provider
            {
                Name = Name,
                Type = Type,
                ConfigUrl = ConfigUrl,
                Tenant = Tenant,
                ClientId = ClientId,
                ClientSecret = ClientSecret,
                Scopes = Scopes
            };
        }
    }
}
