namespace NorveRel.Bookmarks
{
    /// <summary>
    /// The saved state of a view that a bookmark brings back (a multi-map, a synteny matrix ...).
    /// The bookmark manager finds the classes that implement it and writes and reads each state
    /// through the class's own serialization.
    /// </summary>
    public interface IBookmarkState
    {
    }
}
