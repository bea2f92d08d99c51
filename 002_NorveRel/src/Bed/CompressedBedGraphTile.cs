/*
 * Stores one bedgraph tile as a compressed byte buffer next to its span and min/max values, so
 * those can be read without decompressing.
 */
namespace NorveRel.Bed
{
    public class CompressedBedGraphTile : BedGraphTileBase
    {
        public byte[] Buffer { get; set; }

        public CompressedBedGraphTile() {}

        public CompressedBedGraphTile(int start, int end, double minValue, double maxValue, byte[] buffer)
        {
            Start = start;
            End = end;
            MinValue = minValue;
            MaxValue = maxValue;
            Buffer = buffer;
        }

        public CompressedBedGraphTile(BedGraphTile tile) : this(tile.Start, tile.End, tile.MinValue, tile.MaxValue,
            tile.Compress())
        {
        }

        public BedGraphTile.CompressionMethod GetCompressionMethod()
        {
            // The first buffer byte names the compression method, and a null or empty buffer
            // reports NONE.
            return (Buffer == null || Buffer.Length == 0)
                ? BedGraphTile.CompressionMethod.NONE
                : (BedGraphTile.CompressionMethod)Buffer[0];
        }
    }
}
