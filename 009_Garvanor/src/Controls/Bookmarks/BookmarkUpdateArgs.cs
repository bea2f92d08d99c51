using System;
using NorveRel.Bookmarks;
using JetBrains.Annotations;

namespace Garvanor.Controls.Bookmarks
{
    /// <summary>
    /// Use this structure to notify the client about the updated bookmark.
    /// </summary>
    public struct BookmarkUpdateArgs
    {
        /// <summary>
        /// Kind of change being reported; decides whether UpdatedBookmark or Error carries the
        /// payload.
        /// </summary>
        public readonly BookmarkUpdate UpdateType;

        /// <summary>
        /// Updated bookmark. Can be <see langword="null"/> if <see cref="UpdateType"/> equals to <see cref="BookmarkUpdate.Error"/>.
        /// </summary>
        [CanBeNull]
        public readonly IBookmark UpdatedBookmark;

        /// <summary>
        /// Exception value. Only applies if <see cref="UpdateType"/> equals to <see cref="BookmarkUpdate.Error"/>.
        /// </summary>
        [CanBeNull]
        public readonly Exception Error;


        /// <summary>
        /// Error defaults to null so non-error updates can omit it; callers reporting an error may
        /// still pass a null bookmark.
        /// </summary>
        public BookmarkUpdateArgs(BookmarkUpdate updateType, [CanBeNull] IBookmark updatedBookmark, [CanBeNull] Exception error = null)
        {
            UpdateType = updateType;
            UpdatedBookmark = updatedBookmark;
            Error = error;
        }
    }
}
