/*
 * Converts SNP data between lists of SnpModel and encoded SnpTile objects for the shared
 * block-list tiling, with tiles of SnpDao.SNP_TILE_SIZE nucleotides. Compress encodes a raw block
 * through an SnpListProvider and records where the tile starts and how many SNPs it holds.
 * Decompress streams the decoded SNPs back into a list block.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel.SnpModels;
using NorveRel.Tiles;

namespace NorveRel.Snp
{
    public class SnpTileBuilder : BlockListBuilder<SnpModel, SnpListBlock, SnpTile>
    {

        public SnpTileBuilder() : base(SnpDao.SNP_TILE_SIZE)
        {
        }
        
        protected override SnpTile Compress(string mapName, int tileStartNucs, SnpListBlock rawBlock)
        {
            int snpCount;
            var b = SnpDao.EncodeSnpTile(new SnpListProvider(rawBlock.Items), out snpCount);
            // Pos is the tile's start in nucleotides, not the first SNP's position. SnpCount is
            // the count reported by the encoder.
            var snpTile = new SnpTile(b) { Pos = tileStartNucs, SnpCount = snpCount };
            return snpTile;
        }

        protected override SnpListBlock Decompress(string mapName, int tileStartNucs, SnpTile snpTile)
        {
            // The decoded stream is fully materialised with ToList before it is wrapped in a
            // block.
            return new SnpListBlock(SnpDao.DecodeSnpTileAsStream(snpTile).ToList());
        }

        /// <summary>
        /// Returns true when the variants match; position is not compared.
        /// </summary>
        protected override bool DataEquals(SnpModel a, SnpModel b)
        {
            // pos should always be the same
            return a.Var1 == b.Var1 && a.Var2 == b.Var2;
        }
    }

    public class SnpListBlock : ListBlock<SnpModel> {
        
        /// <summary>
        /// Both constructors start it as an empty map keyed by int.
        /// </summary>
        private readonly IDictionary<int, Qualara.Common.ByteString.ByteString> insertions;

        public SnpListBlock() {
            this.insertions = new Dictionary<int, Qualara.Common.ByteString.ByteString>();
        }

        public SnpListBlock(IList<SnpModel> items) : base(items) {
            this.insertions = new Dictionary<int, Qualara.Common.ByteString.ByteString>();

        }
    }
}
