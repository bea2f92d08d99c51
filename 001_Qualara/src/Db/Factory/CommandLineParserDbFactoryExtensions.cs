/*
 * Builds a database factory from parsed command-line options: a thread-local reusing factory by
 * default, or a plain pooled factory with 10 leases when legacyDb is set.
 */
using Qualara.IO;

namespace Qualara.Db.Factory
{
    public static class CommandLineParserDbFactoryExtensions
    {
        public static IQualaraDbFactory CreateCrsDbFactory(this CommandLineParserDb p)
        {
            var provider = p.GetProvider();

            if (!(bool) p["legacyDb"])
                return new ThreadLocalDbFactory(p.GetConnectionString(), provider:provider);
            return new ConcurrentDbFactory(p.GetConnectionString(), 10, provider);
        }

    }
}
