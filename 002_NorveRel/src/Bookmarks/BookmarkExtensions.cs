using System;
using JetBrains.Annotations;
namespace NorveRel.Bookmarks
{
    /// <summary>
    /// Extension methods for bookmark system
    /// </summary>
    public static class BookmarkExtensions
    {
        /// <summary>
        /// Generates random non-existing bookmark id.
        /// There is very low chance (less than 1E-18) that the id will exist.
        /// </summary>
        /// <param name="bookmark">Bookmark instance</param>
        /// <returns>unique hash identifier</returns>
        public static string GenerateUniqueBookmarkId([NotNull] this IBookmark bookmark)
        {
            // A new GUID in "N" format gives 32 hex digits without dashes. The bookmark argument
            // is never read; it only anchors the extension.
            return Guid.NewGuid().ToString("N");
        }
    }
}
