/*
 * Presents a sequence of bookmark DAOs as one IBookmarksDao. Every interface method wraps the same
 * call on a single DAO in a lambda and hands it, with the value 5, to the inherited Execute, which
 * decides which of the constructor's DAOs run it and whose result is returned.
 */
using System.Collections.Generic;
namespace NorveRel.Bookmarks
{
    public class ChainedBookmarksDao : ChainedDao<IBookmarksDao>, IBookmarksDao
    {
        /// <summary>
        /// The DAOs go to the base constructor in the order given.
        /// </summary>
        public ChainedBookmarksDao(params IBookmarksDao[] daos)
            : base(daos)
        {
        }

        public BookmarkDaoStatus GetStatus()
        {
            return Execute(d => d.GetStatus(), 5);
        }

        public bool AddBookmark(BookmarkData bookmarkData, string userHash)
        {
            return Execute(d => d.AddBookmark(bookmarkData, userHash), 5);
        }

        public BookmarkData LoadBookmark(string bookmarkHash)
        {
            return Execute(d => d.LoadBookmark(bookmarkHash), 5);
        }

        public byte[] LoadBookmarkData(string bookmarkHash)
        {
            return Execute(d => d.LoadBookmarkData(bookmarkHash), 5);
        }

        public IList<BookmarkData> LoadBookmarksWithoutData(string userHash)
        {
            return Execute(d => d.LoadBookmarksWithoutData(userHash), 5);
        }

        public bool RemoveBookmark(string bookmarkHash, string userHash)
        {
            return Execute(d => d.RemoveBookmark(bookmarkHash, userHash), 5);
        }

        public bool UpdateBookmarkMetadata(IBookmark bookmark, string userHash)
        {
            return Execute(d => d.UpdateBookmarkMetadata(bookmark, userHash), 5);
        }
    }
}
