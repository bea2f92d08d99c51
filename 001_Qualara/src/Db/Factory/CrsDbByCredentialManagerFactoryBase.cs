using Qualara.Config;

namespace Qualara.Db.Factory
{
    /// <summary>
    /// A class for ICrsDbFactories that generate QualaraDb's from the connection information provided by an
    /// IDbCredentialsManager.  Used when QualaraDb's can be generated on the fly, given a credential key.
    /// </summary>
    public abstract class CrsDbByCredentialManagerFactoryBase : CrsDbFactoryBase
    {
        public IDbCredentialsManager CredentialsManager { get; set; }

        public string CredentialKey { get; set; }

        protected CrsDbByCredentialManagerFactoryBase(string credentialKey, string providerName)
            : base (providerName)
        {
            // Null becomes empty so credential lookups always receive a non-null key.
            CredentialKey = credentialKey ?? "";
        }
    }
}
