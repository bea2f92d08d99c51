/*
 * Describes a cloneable bookmark. It holds a hash id, category, label, description and image, a
 * creation time and an optional modification time, and a saved state tagged with a state version.
 */
using System;
using System.Drawing;

namespace NorveRel.Bookmarks {
    public interface IBookmark : ICloneable {
        string BookmarkFullHashId { get; set; }
        string Category { get; }
        DateTime CreationTime { get; set; }
        DateTime? ModifiedTime { get; set; }
        string Label { get; set; }
        string Description { get; set; }
        Image Image { get; set; }
        IBookmarkState BookmarkState { get; set; }
        int StateVersion { get; set; }
    }
}
