namespace Garvanor.Tiles
{
    /// <summary>
    /// EMPTY is value zero, the state of a default-initialised field.
    /// </summary>
    public enum TileStatus
    {
        EMPTY,      // Haven't started loading them data.
        LOADING,    // In the process of getting data.
        READY,      // Showing data that has not been compressed.
        COMPRESSED, // showing differentially compressed data
        DISCARDED,  // The data has been discarded to free up memory. Will necesitate recomputing.
        ERROR       // Could not get the data.
    }
}
