namespace NorveRel.Tiles
{
    /// <summary>
    /// An item that sits at one nucleotide position of a map, so that it can be put into a tile.
    /// </summary>
    public interface INucData
    {
        int Pos { get; }
    }
}
