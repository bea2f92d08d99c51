/*
 * Tile that can create its TileKey.
 */
namespace NorveRel.SnpModels
{
    public interface ITile
    {
        TileKey CreateTileKey();
    }
}
