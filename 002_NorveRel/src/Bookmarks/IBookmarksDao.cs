/*
 * Declares bookmark storage and flags that report what an update changed. Bookmarks are listed per
 * user hash without their data. A single bookmark, or its raw bytes, loads by bookmark hash.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;

namespace NorveRel.Bookmarks {
    /// <summary>
    /// Each member is a distinct bit, so several outcomes combine in one value, and ALL sets all
    /// sixteen bits.
    /// </summary>
    [Flags]
    public enum BookmarkUpdate : ushort {
        NONE = 0,
        ERROR = 1,
        LIST_CHANGED = 1 << 1,
        BOOKMARK_UPDATED = 1 << 2,
        STATUS_CHANGED = 1 << 3,
        UNSUPPORTED_VERSION = 1 << 4,
        BUSY = 1 << 5,
        BOOKMARK_LOADED_BY_HASH = 1 << 6,
        ALL = ushort.MaxValue
    }

    public interface IBookmarksDao : IDao {
        BookmarkDaoStatus GetStatus();

        BookmarkData LoadBookmark(String bookmarkHash);

        IList<BookmarkData> LoadBookmarksWithoutData(string userHash);

        bool AddBookmark(BookmarkData bookmarkData, string userHash);

        bool RemoveBookmark(string bookmarkHash, string userHash);

        bool UpdateBookmarkMetadata(IBookmark bookmark, string userHash);

        byte[] LoadBookmarkData(String bookmarkHash);
    }
}
