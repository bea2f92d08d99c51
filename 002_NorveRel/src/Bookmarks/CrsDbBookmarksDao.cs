/*
 * Stores and reads bookmarks in the BOOKMARK table, keyed by BOOKMARK_ID_HASH and scoped to a user
 * by USER_HASH. Every public operation first calls BookmarkTablesExist, which checks for the table
 * and its DATA_VERSION column and caches the answer for the instance. When the check fails, the
 * operation returns null or false. Reads open connections with OpenConnection(true) and writes
 * with OpenConnection(false), each in its own using block. AddBookmark works as an upsert: it runs
 * DoUpdateBookmark, the same metadata update that UpdateBookmarkMetadata uses, and inserts a full
 * row only when that update matches nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
namespace NorveRel.Bookmarks
{
    public class CrsDbBookmarksDao : CrsDbDao, IBookmarksDao
    {
        /// <summary>
        /// Upper limits checked before writing. Label and description are measured in characters
        /// and image data in bytes; state data has no limit here.
        /// </summary>
        public const int LABEL_MAX_LEN       = 255;
        public const int DESCRIPTION_MAX_LEN = 4000;
        public const int IMAGEDATA_MAX_LEN   = 16777215;

        private readonly object lockerTableExist = new object();
        /// <summary>
        /// Null until the first check. Afterwards it holds the cached result for the life of the
        /// instance, so this instance does not notice tables added later.
        /// </summary>
        private bool? _tableExist;

        /// <summary>
        /// Returns true if we can communicate with database and all DB tables are available
        /// </summary>
        public override bool IsAvailable => base.IsAvailable && BookmarkTablesExist();

        /// <summary>
        /// Uses the caller's open connection when one is given, so methods already holding a
        /// connection do not open a second. Otherwise it opens and disposes its own. Only the first
        /// caller past the lock runs the queries.
        /// </summary>
        private bool BookmarkTablesExist(IQualaraDbConnection connection = null)
        {
            if (!_tableExist.HasValue)
                lock (lockerTableExist)
                    if (!_tableExist.HasValue)
                    {
                        if (connection == null)
                            using (var c = OpenConnection(true))
                                _tableExist = c.Db.TablesExist("BOOKMARK")
                                              && c.Db.ColumnsExist("BOOKMARK", "DATA_VERSION");
                        else
                            _tableExist = connection.Db.TablesExist("BOOKMARK")
                                          && connection.Db.ColumnsExist("BOOKMARK", "DATA_VERSION");

                    }
            return _tableExist.Value;
        }

        public bool BookmarksEnabled => BookmarkTablesExist();

        public BookmarkDaoStatus GetStatus()
        {
            var status = new BookmarkDaoStatus();
            status.Available = BookmarkTablesExist();
            return status;
        }

        public BookmarkData LoadBookmark(string bookmarkFullHashId)
        {
            using (var connection = OpenConnection(true))
            {
                if (!BookmarkTablesExist(connection))
                    return null;

                // Only the first matching row is used, because the loop returns on its first pass.
                // The bookmark's id is taken from the argument, not from the column.
                using (var rs = connection.Db.SelectB(@"
select 
   BOOKMARK_ID_HASH, CATEGORY, CREATE_TIME, MODIFY_TIME, LABEL, DESCRIPTION, IMAGE_DATA, DATA, DATA_VERSION
from 
   BOOKMARK
where
   BOOKMARK_ID_HASH = :bookmarkIdHash ", "bookmarkIdHash", bookmarkFullHashId)) {
                    while (rs.MoveNext()) {
                        // A null DATA_VERSION becomes state version 0.
                        var bookmark = new Bookmark {
                            BookmarkFullHashId = bookmarkFullHashId,
                            Category           = rs.GetString("CATEGORY"),
                            CreationTime       = rs.GetDateTime("CREATE_TIME"),
                            ModifiedTime       = rs.GetDateTimeNullable("MODIFY_TIME"),
                            Label              = rs.GetString("LABEL"),
                            Description        = rs.GetString("DESCRIPTION"),
                            StateVersion       = rs.GetInt16Nullable("DATA_VERSION") ?? 0
                        };
                        return new BookmarkData {
                            Bookmark   = bookmark,
                            StateData  = rs.GetBytes("DATA"),
                            ImageData  = rs.GetBytes("IMAGE_DATA")
                        };
                    }
                }
            }
            return null;
        }

        public IList<BookmarkData> LoadBookmarksWithoutData(string userHash)
        {
            // A null or empty user hash returns null before any database access, just as missing
            // tables do. A user with no bookmarks gets an empty list instead.
            if (string.IsNullOrEmpty(userHash))
                return null;
            var result = new List<BookmarkData>();
            using (var connection = OpenConnection(true))
            {
                if (!BookmarkTablesExist(connection))
                    return null;

                // DATA is not selected, so StateData stays null while IMAGE_DATA is still read.
                // Rows come newest first by CREATE_TIME.
                using (var rs = connection.Db.SelectB(@"
select 
   BOOKMARK_ID_HASH, CATEGORY, CREATE_TIME, MODIFY_TIME, LABEL, DESCRIPTION, IMAGE_DATA, DATA_VERSION
from 
   BOOKMARK
where
   USER_HASH = :userHash
order by 
   CREATE_TIME DESC", "userHash", userHash)) {
                    while (rs.MoveNext()) {
                        var bookmark = new Bookmark {
                            BookmarkFullHashId = rs.GetString("BOOKMARK_ID_HASH"),
                            Category           = rs.GetString("CATEGORY"),
                            CreationTime       = rs.GetDateTime("CREATE_TIME"),
                            ModifiedTime       = rs.GetDateTimeNullable("MODIFY_TIME"),
                            Label              = rs.GetString("LABEL"),
                            Description        = rs.GetString("DESCRIPTION"),
                            StateVersion       = rs.GetInt16Nullable("DATA_VERSION") ?? 0
                        };
                        result.Add(new BookmarkData {
                            Bookmark   = bookmark,
                            StateData  = null,
                            ImageData  = rs.GetBytes("IMAGE_DATA")
                        });
                    }
                }
            }
            return result;
        }

        public bool AddBookmark(BookmarkData bookmarkData, string userHash)
        {
            var bookmark = bookmarkData.Bookmark;
            // Label must not be null, because its Length is read directly; Description and
            // ImageData may be null. The size checks run before the id checks, so an oversized
            // label is reported even when the ids are also invalid.
            if (bookmark.Label.Length > LABEL_MAX_LEN)
                throw new CrsDbException($"Label length should not exceed {LABEL_MAX_LEN}");
            if (bookmark.Description != null && bookmark.Description.Length > DESCRIPTION_MAX_LEN)
                throw new CrsDbException($"Description length should not exceed {DESCRIPTION_MAX_LEN}");
            if (bookmarkData.ImageData != null && bookmarkData.ImageData.Length > IMAGEDATA_MAX_LEN)
                throw new CrsDbException($"Image data length should not exceed {IMAGEDATA_MAX_LEN}");
            if (string.IsNullOrEmpty(userHash))
                throw new CrsDbException("User id is not valid");
            if (string.IsNullOrEmpty(bookmarkData.Bookmark.BookmarkFullHashId))
                throw new CrsDbException("Bookmark id is not valid");
            using (var connection = OpenConnection(false))
            {
                if (!BookmarkTablesExist(connection))
                    return false;
                connection.Db.BeginTransaction();
                // An existing row with the same hash and user only gets its label, description and
                // modify time updated, keeping its image and state data. A new row is inserted
                // only when no row matches.
                var success = DoUpdateBookmark(connection.Db, bookmark, userHash);
                if (!success)
                {
                    success = connection.Db.DmlB(@"INSERT 
                    INTO BOOKMARK (BOOKMARK_ID_HASH, USER_HASH, CATEGORY, CREATE_TIME, LABEL, DESCRIPTION, IMAGE_DATA, DATA, DATA_VERSION)
                    VALUES (:bookmarkIdHash, :userHash, :category, :createTime, :label, :description, :imageData, :data, :dataVersion)
                     RETURNING BOOKMARK_ID INTO :bookmarkId<long,out>",
                        "bookmarkIdHash", bookmarkData.Bookmark.BookmarkFullHashId,
                        "userHash", userHash,
                        "category", bookmark.Category,
                        "createTime", bookmark.CreationTime,
                        "label", bookmark.Label,
                        "description", bookmark.Description,
                        "imageData", bookmarkData.ImageData,
                        "data", bookmarkData.StateData,
                        "dataVersion", bookmark.StateVersion
                    ) > 0;
                }
                // Commits whatever the outcome, whereas UpdateBookmarkMetadata rolls back when
                // nothing changed.
                connection.Db.Commit();
                return success;
            }
        }

        public bool RemoveBookmark(string bookmarkHash, string userHash)
        {
            // A null or empty user hash returns false without opening a connection.
            if (string.IsNullOrEmpty(userHash))
                return false;
            using (var connection = OpenConnection(false))
            {
                if (!BookmarkTablesExist(connection))
                    return false;
                connection.Db.BeginTransaction();
                // Deletes only when both the hash and the user match. Another user's bookmark with
                // this hash is left alone, and false is returned.
                var success = connection.Db.DmlB(@"
delete from BOOKMARK 
where BOOKMARK_ID_HASH=:bookmarkIdHash and USER_HASH = :userHash", "userHash", userHash, "bookmarkIdHash", bookmarkHash) > 0;
                connection.Db.Commit();
                return success;
            }
        }

        public bool UpdateBookmarkMetadata(IBookmark bookmark, string userHash)
        {
            // Unlike AddBookmark, the id is checked before the sizes. ModifiedTime is written
            // exactly as the caller supplies it; nothing here sets it.
            if (string.IsNullOrEmpty(bookmark.BookmarkFullHashId))
                throw new CrsDbException("Bookmark id is not valid");
            if (bookmark.Label.Length > LABEL_MAX_LEN)
                throw new CrsDbException($"Label length should not exceed {LABEL_MAX_LEN}");
            if (bookmark.Description != null && bookmark.Description.Length > DESCRIPTION_MAX_LEN)
                throw new CrsDbException($"Description length should not exceed {DESCRIPTION_MAX_LEN}");
            if (string.IsNullOrEmpty(userHash))
                throw new CrsDbException("User id is not valid");
            using (var connection = OpenConnection(false))
            {
                if (!BookmarkTablesExist(connection))
                    return false;
                connection.Db.BeginTransaction();
                var res = DoUpdateBookmark(connection.Db, bookmark, userHash);
                // Commits only when a row changed; otherwise rolls back and returns false.
                if (res)
                    connection.Db.Commit();
                else
                    connection.Db.Rollback();
                return res;
            }
        }

        /// <summary>
        /// Returns true when at least one row matched both hash and user. Only LABEL, DESCRIPTION
        /// and MODIFY_TIME are changed.
        /// </summary>
        private static bool DoUpdateBookmark(QualaraDb db, IBookmark bookmark, string userHash)
        {
            return db.DmlB(@"
update BOOKMARK bk  
set bk.LABEL=:label, bk.DESCRIPTION=:description, bk.MODIFY_TIME=:modifyTime
where bk.BOOKMARK_ID_HASH=:bookmarkIdHash
    and bk.USER_HASH = :userHash",
                "label", bookmark.Label,
                "description", bookmark.Description,
                "modifyTime", bookmark.ModifiedTime,
                "userHash", userHash,
                "bookmarkIdHash", bookmark.BookmarkFullHashId) > 0;
        }

        public byte[] LoadBookmarkData(string bookmarkHash)
        {
            using (var connection = OpenConnection(true))
            {
                if (!BookmarkTablesExist(connection))
                    return null;

                // Reads just the DATA column and returns the first row's value, or null when no
                // row matches.
                using (var rs = connection.Db.SelectB(@"
select DATA
from BOOKMARK
where BOOKMARK_ID_HASH = :bookmarkIdHash ", "bookmarkIdHash", bookmarkHash))
                    if (rs.MoveNext())
                        return rs.GetBytes(0);
            }
            return null;
        }
    }
}
