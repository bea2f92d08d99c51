/*
 * Serves a caller-supplied list as an ISnpProvider; each GetSnps call returns that same list, with
 * no copy and no filter.
 */
using System.Collections.Generic;
using NorveRel.SnpModels;

namespace NorveRel.Snp
{
    class SnpListProvider : ISnpProvider
    {
        private readonly IList<SnpModel> snps;

        public SnpListProvider(IList<SnpModel> snps)
        {
            this.snps = snps;
        }

        public InDelSnps GetSnps()
        {
            return new InDelSnps { Snps = snps };
        }
    }
}
