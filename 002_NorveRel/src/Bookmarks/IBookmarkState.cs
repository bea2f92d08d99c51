using System;

namespace NorveRel.Bookmarks
{
    /// <summary>
    /// The saved state of a view that a bookmark brings back (a multi-map, a synteny matrix ...).
    /// The bookmark manager finds the classes that implement it and writes and reads each state
    /// through the class's own serialization; it keeps a clone of a loaded state beside the one
    /// it hands to the view.
    /// </summary>
    public interface IBookmarkState : ICloneable
    {
    }
}
