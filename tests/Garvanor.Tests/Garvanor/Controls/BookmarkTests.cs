/*
 * Controllers run their work on a shared one-worker task queue, and tests wait on that work by
 * polling Busy. Save and load go through separate controllers, so a bookmark must round-trip
 * through the database and not just memory. Further tests open the Manage bookmarks form and read
 * its grid through reflection to check the listed order. Dispose stops the queue, then deletes
 * every row keyed by the test user's hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Garvanor.Controls.Bookmarks;
using Garvanor.Controls.MultiMap;
using Garvanor.Forms.Bookmarks;
using NorveRel.Bookmarks;
using NorveRel.MultiMap;
using Qualara.Authorization;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// The bookmark manager wired as the program wires it without a web server (a CrsDbBookmarksDao on
    /// the DB factory, the user repository, a task queue), over the seeded MariaDB (db/schema.sql's
    /// bookmark table): a multi-map view's state saved as a bookmark comes back by its hash and in the
    /// user's list, and is gone from both once removed.
    /// </summary>
    public class BookmarkTests : IDisposable
    {
        /// <summary>
        /// The environment variable wins; otherwise a local database with fixed credentials is
        /// used.
        /// </summary>
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                                  ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";

        /// <summary>
        /// Shared by every controller the tests create, and disposed last.
        /// </summary>
        readonly ThreadLocalDbFactory factory = new ThreadLocalDbFactory(ConnectionString, provider: QualaraDb.PROV_NAME_MYSQL);
        /// <summary>
        /// A single worker, so the queued saves, loads and removals run one at a time in the order
        /// given.
        /// </summary>
        readonly QualaraTaskQueue queue = new QualaraTaskQueue(1);

        public void Dispose()
        {
            // The queue is stopped before the delete.
            queue.Cancel();
            queue.Dispose();
            // the test user's bookmarks go, so runs don't pile them up
            using (var conn = factory.OpenConnection(false))
            {
                conn.Db.BeginTransaction();
                // Rows are keyed by the MD5 of the user id, so the same hash is computed from
                // TestUser's id.
                conn.Db.DmlB("delete from bookmark where user_hash = :userHash", "userHash", StringExtension.GetMD5(new TestUser().GetCurrentUserId()));
                conn.Db.Commit();
            }
            factory.Dispose();
        }

        /// <summary>A view of the manager, as the bookmarks form is one: it keeps the updates it is sent.</summary>
        class RecordingView : IBookmarkView
        {
            /// <summary>
            /// Appended under a lock, because Update may be called from the queue's worker.
            /// </summary>
            public readonly List<BookmarkUpdateArgs> Updates = new List<BookmarkUpdateArgs>();
            /// <summary>
            /// Set on either a load-by-hash or an error update, so a failed load ends the wait
            /// instead of running to the timeout.
            /// </summary>
            public readonly ManualResetEventSlim LoadedOrFailed = new ManualResetEventSlim();
            public string Name => "recording";
            public BookmarkMgmtController ParentController { get; set; }

            public void Update(BookmarkUpdateArgs args)
            {
                lock (Updates)
                    Updates.Add(args);
                // UpdateType is a set of flags, so a single update may carry both bits.
                if ((args.UpdateType & (BookmarkUpdate.BOOKMARK_LOADED_BY_HASH | BookmarkUpdate.ERROR)) != 0)
                    LoadedOrFailed.Set();
            }
        }

        /// <summary>
        /// The signed-in user. The program's WindowsDomainUserRepository reads the Windows account's
        /// SID, which Mono does not implement, so the test names its user itself.
        /// </summary>
        class TestUser : IUserRepository
        {
            /// <summary>
            /// A fixed id, so all runs share one user_hash that Dispose can clear.
            /// </summary>
            public string GetCurrentUserId() => "S-1-5-21-bookmark-tests";
        }

        /// <summary>
        /// Each call builds a new controller on the same factory, user and queue, with no bookmarks
        /// yet in memory.
        /// </summary>
        BookmarkMgmtController NewController() => new BookmarkMgmtController
        {
            BookmarksDao = new CrsDbBookmarksDao { QualaraDbFactory = factory },
            UserRepository = new TestUser(),
            Queue = queue,
        };

        static void WaitIdle(BookmarkMgmtController controller)
        {
            // Polls every 20 ms for up to 60 seconds; the assert fails if the controller is still
            // busy then.
            var until = DateTime.UtcNow.AddSeconds(60);
            while (controller.Busy && DateTime.UtcNow < until)
                Thread.Sleep(20);
            Assert.False(controller.Busy);
        }

        /// <summary>
        /// The Guid in the label keeps bookmarks from different tests and runs apart when matched
        /// by label.
        /// </summary>
        static Bookmark MultiMapBookmark() => new Bookmark
        {
            Category = "MultiMap",
            Label = "two lines " + Guid.NewGuid().ToString("N"),
            Description = "chr1 against chr2",
            BookmarkState = new MultiMapBookmarkState
            {
                SelectedTrackType = TrackType.ANNOT_TRACK,
                StageOffsetX = 120.5,
                StageOffsetY = -3,
                SelectedSpanLeft = 1000,
                SelectedSpanRight = 2500,
                VarietyLines = new List<VarietyLineState>
                {
                    new VarietyLineState { LineId = new NumId(1L), X = 10, Y = 20, Zoom = 2, IsInverted = true, ConnectToReference = true },
                    new VarietyLineState { LineId = new NumId(2L), X = 10, Y = 80, Zoom = 1 },
                },
            },
        };

        [Fact]
        public void SavedStateComesBackByItsHash()
        {
            var bookmark = MultiMapBookmark();
            using (var saver = NewController())
            {
                saver.AddBookmark(bookmark);
                WaitIdle(saver);
                Assert.True(saver.BookmarksAvailable);
            }

            // AddBookmark fills BookmarkFullHashId on the instance passed in, which the loader
            // then uses.
            Assert.False(string.IsNullOrEmpty(bookmark.BookmarkFullHashId));
            using (var loader = NewController())
            {
                var view = new RecordingView();
                loader.AttachView(view);
                loader.LoadBookmarkByHash(bookmark.BookmarkFullHashId);
                Assert.True(view.LoadedOrFailed.Wait(TimeSpan.FromSeconds(60)));
                Assert.Null(view.Updates.FirstOrDefault(u => u.Error != null).Error);

                // Single requires exactly one load-by-hash update.
                var loaded = view.Updates.Single(u => (u.UpdateType & BookmarkUpdate.BOOKMARK_LOADED_BY_HASH) != 0).UpdatedBookmark;
                Assert.Equal(bookmark.Label, loaded.Label);
                Assert.Equal("MultiMap", loaded.Category);
                Assert.Equal("chr1 against chr2", loaded.Description);
                var state = Assert.IsType<MultiMapBookmarkState>(loaded.BookmarkState);
                Assert.Equal(TrackType.ANNOT_TRACK, state.SelectedTrackType);
                Assert.Equal(120.5, state.StageOffsetX);
                Assert.Equal(-3, state.StageOffsetY);
                Assert.True(state.ContainsSelectedSpan);
                Assert.Equal(1000, state.SelectedSpanLeft);
                Assert.Equal(2500, state.SelectedSpanRight);
                // Both variety lines come back in their saved order, each with its own id and
                // vertical position.
                Assert.Equal(new[] { 1L, 2L }, state.VarietyLines.Select(l => l.LineId.Value));
                Assert.Equal(new[] { 20d, 80d }, state.VarietyLines.Select(l => l.Y));
                Assert.True(state.VarietyLines[0].IsInverted && state.VarietyLines[0].ConnectToReference);
                Assert.Equal(2d, state.VarietyLines[0].Zoom);
            }
        }

        [Fact]
        public void UsersListHoldsAnAddedBookmarkUntilItIsRemoved()
        {
            var bookmark = MultiMapBookmark();
            using (var controller = NewController())
            {
                controller.AddBookmark(bookmark);
                WaitIdle(controller);
            }

            using (var controller = NewController())
            {
                // The list is filled asynchronously, hence the wait before BookmarksLoaded is
                // checked.
                controller.LoadBookmarks();
                WaitIdle(controller);
                Assert.True(controller.BookmarksLoaded);
                // Filtering by category, then picking the one entry with this bookmark's hash.
                var listed = controller.GetBookmarks(new[] { "MultiMap" }).Single(b => b.BookmarkFullHashId == bookmark.BookmarkFullHashId);
                Assert.Equal(bookmark.Label, listed.Label);

                controller.RemoveBookmark(listed);
                WaitIdle(controller);
                // The controller's own list drops the bookmark once the removal has run.
                Assert.DoesNotContain(controller.GetBookmarks(), b => b.BookmarkFullHashId == bookmark.BookmarkFullHashId);
            }

            using (var controller = NewController())
            {
                // A fresh controller reloads from the database, so this shows the removal
                // persisted.
                controller.LoadBookmarks();
                WaitIdle(controller);
                Assert.DoesNotContain(controller.GetBookmarks(), b => b.BookmarkFullHashId == bookmark.BookmarkFullHashId);
            }
        }

        /// <summary>The multi-map bookmarks' labels as Manage bookmarks lists them (sorted ascending by the field, if one is given).</summary>
        static string[] ManagedLabels(BookmarkMgmtController controller, string sortBy = null)
        {
            // The form is disposed on leaving, once the labels have been read.
            using (var form = ManageBookmarksForm.Create(controller))
            {
                form.BookmarkCategory = "MultiMap";
                form.Show();
                // Lets the shown form process its pending messages and fill the grid before it is
                // read.
                Application.DoEvents();
                // The grid is a private field, reached by reflection by its name.
                var grid = (global::TorleNex.Grid.QuickSearchGridEx)typeof(ManageBookmarksForm).GetField("grid", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form);
                if (sortBy != null)
                    grid.SortBy(new[] { new KeyValuePair<string, System.ComponentModel.ListSortDirection>(sortBy, System.ComponentModel.ListSortDirection.Ascending) });
                // Rows are read as objects, and each row's Label property is read by reflection.
                return grid.GetDisplayedItems<object>().Select(row => (string)row.GetType().GetProperty("Label").GetValue(row)).ToArray();
            }
        }

        /// <summary>Manage bookmarks lists the newest first, by Date Added, whatever order the list holds them in.</summary>
        [Fact]
        public void ManageBookmarksListsTheNewestFirst()
        {
            Bookmark older = MultiMapBookmark(), newer = MultiMapBookmark();
            using (var controller = NewController())
            {
                controller.AddBookmark(older);
                WaitIdle(controller);
                // The pause gives the two bookmarks distinct added times.
                Thread.Sleep(20);
                controller.AddBookmark(newer);
                WaitIdle(controller);
                // newer was added last yet comes first.
                Assert.Equal(new[] { newer.Label, older.Label }, ManagedLabels(controller));
            }
        }

        /// <summary>Manage bookmarks sorted by Date Modified lists December 2026's before January 2027's.</summary>
        [Fact]
        public void ManageBookmarksSortsDateModifiedByDate()
        {
            Bookmark january = MultiMapBookmark(), december = MultiMapBookmark();
            // The two dates lie on either side of a year boundary.
            january.ModifiedTime = new DateTime(2027, 1, 5, 12, 0, 0, DateTimeKind.Utc);
            december.ModifiedTime = new DateTime(2026, 12, 14, 12, 0, 0, DateTimeKind.Utc);
            using (var controller = NewController())
            {
                controller.AddBookmark(december);
                WaitIdle(controller);
                Thread.Sleep(20);
                controller.AddBookmark(january);
                WaitIdle(controller);
                // Listed newest first by default, January would lead; December comes first here
                // only through the sort on ModifiedTimeLabel.
                Assert.Equal(new[] { december.Label, january.Label }, ManagedLabels(controller, "ModifiedTimeLabel"));
            }
        }
    }
}
