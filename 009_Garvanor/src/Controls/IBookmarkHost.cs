/*
 * Contract for a control that saves and restores its state as bookmarks. It reports a category, a
 * title and whether a bookmark can be created now. Its ISynchronizeInvoke parent may be null.
 */
using System.ComponentModel;
using NorveRel.Bookmarks;
using JetBrains.Annotations;

namespace Garvanor.Controls
{
    public interface IBookmarkHost
    {
        string BookmarkCategory { get; }

        string BookmarkTitle { get; }

        bool CanCreateBookmark { get; }

        CreateBookmarkResult CreateBookmark();

        bool RestoreBookmark(IBookmark bookmark);

        [CanBeNull]
        ISynchronizeInvoke ParentHostControl { get; }
    }
}
