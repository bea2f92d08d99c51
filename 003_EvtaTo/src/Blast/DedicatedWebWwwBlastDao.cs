/*
 * Reports itself available only when the loaded BLAST config enables the dedicated web API, and
 * uses no failure allowance.
 */
using NorveRel.Config;
using JetBrains.Annotations;

namespace EvtaTo.Blast
{
    public class DedicatedWebWwwBlastDao : WebWwwBlastDao
    {
        public override bool IsAvailable => this.BlastConfigLoader.Config?.UseDedicatedWebApi ?? false;

        protected override IResourceConfig FindOnlineCredentials([CanBeNull] ConnectionGroupManager manager)
        {
            var cfg = manager?.Get<BlastResourceConfig>(true);
            // If the connection group gives no WebApiUrl, the loader's config is tried next. If
            // that has none either, null is returned.
            if (string.IsNullOrEmpty(cfg?.WebApiUrl))
            {
                cfg = BlastConfigLoader?.Config;
            }

            return string.IsNullOrEmpty(cfg?.WebApiUrl) ? null : cfg;
        }

        public DedicatedWebWwwBlastDao()
        {
            this.MaxFailureCount = 0;
        }
    }
}
