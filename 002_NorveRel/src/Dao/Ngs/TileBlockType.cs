namespace Dao.Ngs
{
    /// <summary>
    /// The kinds of tile block that the VCF tiler writes; each kind has its own folder.
    /// </summary>
    public enum TileBlockType
    {
        Snp,
        Sampled,
        Coverage
    }
}
