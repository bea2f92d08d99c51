/*
 * Presents one SNP tile as an ISnpProvider; each GetSnps call decodes the whole tile, passing no
 * region.
 */
using NorveRel.SnpModels;

// ReSharper disable NonReadonlyMemberInGetHashCode

namespace NorveRel.Snp
{
    internal class StreamSnpProvider : ISnpProvider
    {
        private readonly SnpTile tile;

        public StreamSnpProvider(SnpTile tile)
        {
            this.tile = tile;
        }

        public InDelSnps GetSnps()
        {
            return new InDelSnps { Snps = SnpDao.DecodeSnpTileAsStream(tile, null) };
        }
    }
}
