/*
 * Holds connection settings for a database resource with the type code "Db".
 */
using Qualara.Config;
using Qualara.IO;

namespace NorveRel.Config {

    [TypeCode("Db")]
    public class DbResourceConfig : ResourceConfigImpl, IDbConnectionCredentials {
        public string ConnectionString { get; set; }

        public string ProviderName { get; set; }

        public bool AutoParallel { get; set; }
        public bool SlowLobFix { get; set; }

        public string Provider
        {
            get { return ProviderName; }
            // Stores the full provider name resolved from the given value, so reading Provider can
            // return a different string from the one that was set.
            set { ProviderName = CommandLineParserDb.GetFullProviderName(value); }
        }
    }
}
