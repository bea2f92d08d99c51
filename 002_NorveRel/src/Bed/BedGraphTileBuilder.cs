/*
 * Fits the bedgraph tile types into a generic progressive block builder that works in bins of
 * BED_GRAPH_BIN_SIZE nucleotides. New bins start as empty tiles, items go in through
 * BedGraphTile.Insert, and tiles are turned into and back from CompressedBedGraphTile byte
 * buffers.
 */
using NorveRel.Tiles;

namespace NorveRel.Bed
{
    /// <summary>
    /// builder for <see cref="CompressedBedGraphTile"/>
    /// </summary>
    public class BedGraphTileBuilder : ProgressiveBlockBuilder<BedRectangle, BedGraphTile, CompressedBedGraphTile>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BedGraphTileBuilder"/> class.
        /// </summary>
        public BedGraphTileBuilder() : base(BedGraphMap.BED_GRAPH_BIN_SIZE) { }

        /// <summary>
        /// nucPos is not used, because Insert places the item by its own StartNuc within the tile.
        /// </summary>
        protected override bool InsertItem(BedGraphTile tile, int nucPos, BedRectangle item)
        {
            return tile.Insert(item);
        }

        protected override CompressedBedGraphTile Compress(string mapName, int tileStartNucs, BedGraphTile tile)
        {
            return new CompressedBedGraphTile(tile);
        }

        protected override BedGraphTile Decompress(string mapName, int tileStartNucs, CompressedBedGraphTile compressedBlock)
        {
            // The tile start must be passed in, since decoding turns stored positions into offsets
            // from it.
            return BedGraphTile.Decompress(tileStartNucs, compressedBlock.Buffer);
        }

        protected override BedGraphTile CreateRawBlock(string mapName, int tileStartNucs)
        {
            return BedGraphTile.PrepareEmptyTile(tileStartNucs);
        }
    }
}
