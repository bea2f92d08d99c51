/*
 * Implements IBookmarksDao over a web service by sending request DTOs through the inherited Send
 * and returning each response's Result. LoadBookmarks serves two uses. It looks up one bookmark
 * when UserHash is null and BookmarkHash is set, and lists a user's bookmarks when BookmarkHash is
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel.Bookmarks;

namespace EvtaTo.Bookmarks {
	public class WebBookmarksDao : QualaraWebDao, IBookmarksDao {
		public BookmarkDaoStatus GetStatus() {
			return Send<GetBookmarksStatusResponse, GetBookmarksStatus>(new GetBookmarksStatus()).Result;
		}

		public BookmarkData LoadBookmark(string bookmarkHash) {
			var results = Send<LoadBookmarksResponse, LoadBookmarks>(new LoadBookmarks() {
				UserHash = null,
				BookmarkHash = bookmarkHash
			}).Result;

			// Only the first match is returned, and a null or empty result gives null.
			if (results != null && results.Count > 0)
				return results[0];
			else
				return null;
		}

		public IList<BookmarkData> LoadBookmarksWithoutData(string userHash) {
			var result = Send<LoadBookmarksResponse, LoadBookmarks>(new LoadBookmarks() {
				UserHash = userHash,
				BookmarkHash = ""
			}).Result;

			// A null result becomes an empty list, and ToList returns a new list rather than the
			// response's own collection.
			return result?.ToList() ?? new List<BookmarkData>();
		}

		public byte[] LoadBookmarkData(string bookmarkHash) {
			return Send<LoadBookmarkDataResponse, LoadBookmarkData>(new LoadBookmarkData() {
				BookmarkHash = bookmarkHash
			}).Result;
		}

		public bool AddBookmark(BookmarkData bookmarkData, string userHash) {
			return Send<AddBookmarkResponse, AddBookmark>(new AddBookmark() {
				UserHash = userHash,
				BookmarkData = bookmarkData,
			}).Result;
		}

		public bool RemoveBookmark(string bookmarkHash, string userHash) {
			return Send<RemoveBookmarkResponse, RemoveBookmark>(new RemoveBookmark() {
				BookmarkHash = bookmarkHash,
				UserHash = userHash
			}).Result;
		}

		public bool UpdateBookmarkMetadata(IBookmark bookmark, string userHash) {
			return Send<UpdateBookmarkResponse, UpdateBookmark>(new UpdateBookmark() {
				UserHash = userHash,
				Bookmark = bookmark
			}).Result;
		}
	}
}
