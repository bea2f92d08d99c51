/*
 * Holds one OAuth2 provider's settings. OAuth2 reads ConfigUrl for discovery, ClientId,
 * ClientSecret and Scopes for its requests, and Type to add provider-specific parameters.
 */
using System.Web;
using System.Xml.Serialization;
using JetBrains.Annotations;

namespace NorveRel.Auth
{
    /// <summary>
    /// https://developers.google.com/identity/protocols/OAuth2WebServer
    /// https://accounts.google.com/.well-known/openid-configuration
    /// </summary>
    public class OAuth2Provider
    {
        public string Name { get; set; }
        public OAuthProviderType Type { get; set; }
        public string ConfigUrl { get; set; }
        public string Tenant { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Scopes { get; set; }
    }
}
