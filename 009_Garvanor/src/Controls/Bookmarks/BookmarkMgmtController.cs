using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using Qualara;
using Qualara.Authorization;
using Qualara.Cache.Object;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.IO;
using Qualara.Threading;
using NorveRel;
using NorveRel.Bookmarks;
using NorveRel.Session;
using JetBrains.Annotations;

using Trace = System.Diagnostics.Trace;

namespace Garvanor.Controls.Bookmarks
{
	/// <summary>
	/// controller class for an object that manages the storage of <see cref="IBookmark"/> objects
	/// </summary>
	public class BookmarkMgmtController : IDisposable
	{
		/// <summary>
		/// Thumbnail maximum width (bookmark images will be shrunk to fit the thumbnail)
		/// </summary>
		public const int IMAGE_MAX_WIDTH = 256;

		/// <summary>
		/// Thumbnail maximum height (bookmark images will be shrunk to fit the thumbnail)
		/// </summary>
		public const int IMAGE_MAX_HEIGHT = 256;

		private readonly IList<IBookmarkHost> hosts;

		private readonly IList<IBookmarkView> views;

		/// <summary>
		/// is the cached list of all bookmarks as it is known in the storage.
		/// </summary>
		private readonly IList<IBookmark> bookmarks;

		private readonly object lockerHV = new object();

		private readonly object lockerBookmarks = new object();

		private IBucket bookmarksBucket;

		private readonly StateSerializer serializer;

		private ITaskQueue _queue;

		private ISessionLogger _logger;

		private int busyCount;

		public BookmarkMgmtController()
		{
			hosts = new List<IBookmarkHost>();
			views = new List<IBookmarkView>();
			serializer = new StateSerializer();
			bookmarks = new List<IBookmark>();
			BookmarksAvailable = null;
			busyCount = 0;
		}

		/// <summary>
		/// shut the entire operation down and cancel any outstanding work items in the queue
		/// </summary>
		public void Dispose()
		{
			// Every queued task of this controller carries args implementing IBookmarkArgs, so
			// this predicate cancels all of them.
			Queue.CancelByArgs<IBookmarkArgs>(a => true);
		}

		/// <summary>
		/// if true, the current bookmarks have been loaded
		/// </summary>
		public bool BookmarksLoaded { get; private set; }

		/// <summary>
		/// if not null, the error that was thrown while loading the bookmarks
		/// </summary>
		public Exception BookmarksLoadingError { get; private set; }

		/// <summary>
		/// if true, at least one bookmark operation is still pending
		/// </summary>
		public bool Busy
		{
			get
			{
				lock (lockerBookmarks)
				{
					return busyCount > 0;
				}
			}
		}

		/// <summary>
		/// registers a host that can restore bookmarks of its category
		/// </summary>
		/// <param name="host">cannot be null</param>
		/// <exception cref="ArgumentException"><paramref name="host"/> is already registered</exception>
		public void RegisterHost([NotNull] IBookmarkHost host)
		{
			if (host == null)
				throw new ArgumentNullException("host");

			lock (lockerHV)
			{
				if (hosts.Contains(host))
					throw new ArgumentException(string.Format("Host {0} ({1} has already been registered.", host,
						host.GetType()), "host");
				hosts.Add(host);
			}
		}

		/// <summary>
		/// removes a previously registered host
		/// </summary>
		/// <param name="host">cannot be null</param>
		public void UnregisterHost([NotNull] IBookmarkHost host)
		{
			if (host == null)
				throw new ArgumentNullException("host");

			lock (lockerHV)
			{
				hosts.RemoveWhere(h => Equals(h, host));
			}
		}

		public void AttachView(IBookmarkView view)
		{
			if (view == null)
				throw new ArgumentNullException("view");
			if (view.ParentController != null)
				throw new ArgumentException("The view " + view.Name + " has already been attached to a controller",
					"view");
			lock (lockerHV)
			{
				view.ParentController = this;
				views.Add(view);
			}

			// A newly attached view gets list, availability and busy flags at once, so it can sync
			// with the current state without waiting for the next task.
			view.Update(new BookmarkUpdateArgs(BookmarkUpdate.LIST_CHANGED | BookmarkUpdate.STATUS_CHANGED | BookmarkUpdate.BUSY, null, null));
		}

		public void DetachView(IBookmarkView view)
		{
			if (view == null)
				throw new ArgumentNullException("view");
			if (!ReferenceEquals(view.ParentController, this))
				throw new ArgumentException("The view " + view.Name + " is not attached to this controller", "view");
			lock (lockerHV)
			{
				views.Remove(view);
				view.ParentController = null;
			}
		}

		private void UpdateViews(BookmarkUpdateArgs args)
		{
			if (args.UpdateType == BookmarkUpdate.NONE)
				return;
			IList<IBookmarkView> viewList = null;
			lock (lockerHV)
			{
				// The views are copied under the lock and updated outside it. A view can then
				// attach or detach views from inside Update without changing the list being
				// iterated.
				viewList = views.ToList();
			}
			foreach (var view in viewList)
			{
				view.Update(args);
			}
		}

		private BookmarkUpdate CheckBookmarkAvailability()
		{
			// Availability is queried from storage only once. Later calls return NONE, so the
			// availability flag reaches the views only on the first task that checks it.
			if (BookmarksAvailable != null)
				return BookmarkUpdate.NONE;
			BookmarksAvailable = BookmarksDao.GetStatus().Available;
			return BookmarkUpdate.STATUS_CHANGED;
		}

		/// <summary>
		/// returns cloned copies of the cached bookmarks, optionally restricted to the given categories
		/// </summary>
		/// <param name="bookmarkCategories">if null or empty, all bookmarks are returned</param>
		/// <returns>a list of bookmarks; unlike other operations, this one is executed synchronously</returns>
		public IList<IBookmark> GetBookmarks(ICollection<string> bookmarkCategories = null)
		{
			lock (lockerBookmarks)
			{
				IEnumerable<IBookmark> list;
				if (bookmarkCategories == null || !bookmarkCategories.Any())
					list = bookmarks;
				else
					list = bookmarks.Where(b => bookmarkCategories.Contains(b.Category));
				// Clones are returned so callers cannot change the cached objects. Null entries
				// stay null.
				return list.Select(b => (IBookmark)b?.Clone()).ToList();
			}
		}

		#region PUBLIC API

		/// <summary>
		/// Starts an asynchronous (OnWorkerThread) attempt to load all bookmarks for the current user;
		/// the controller is notified of state changes because of loading progress/completion, which causes the update
		/// of all views
		/// </summary>
		public void LoadBookmarks()
		{
			lock (lockerBookmarks)
			{
				// if loading already completed, exit quickly
				if (BookmarksLoaded)
					return;
			}
			EnqueueTask(
				(args, status) =>
				{
					var updateFlags = CheckBookmarkAvailability();
					// When storage is unavailable, the only flags returned are the availability
					// flags. BookmarksLoaded then stays false, and a later call enqueues loading
					// again.
					if (BookmarksAvailable == false || status.IsCancelled())
						return updateFlags;
					updateFlags |= DoLoadBookmarks();
					return updateFlags;
				},
				null,
				(a, ex) =>
				{
					lock (lockerBookmarks)
					{
						BookmarksLoadingError = ex;
					}
				},
				new LoadBookmarksArgs(),
				"Load the current user's bookmarks");
		}

		private BookmarkUpdate DoLoadBookmarks()
		{
			var bookmarkDataList = BookmarksDao
				.LoadBookmarksWithoutData(GetCurrentUserId());
			IList<IBookmark> bookmarks = null;
			if (bookmarkDataList != null)
			{
				bookmarks = new List<IBookmark>(bookmarkDataList.Count);
				foreach (var bd in bookmarkDataList)
				{
					// Bookmarks whose state version the serializer cannot read are left out of the
					// cache entirely.
					if (!serializer.IsVersionSupported(bd.Bookmark.StateVersion))
						continue;

					var b = (IBookmark)bd.Bookmark.Clone();
					if (bd.StateData != null)
					{
						b.BookmarkState = serializer.DeserializeState(b.StateVersion, bd.StateData);
					}
					b.Image = LoadThumbnail(bd.ImageData);

					bookmarks.Add(b);
				}
			}

			// The list is built outside the lock and merged in one step. Readers therefore see
			// either none or all of the loaded bookmarks. BookmarksLoaded becomes true even when
			// storage returned no list.
			lock (lockerBookmarks)
			{
				if (bookmarks != null)
					this.bookmarks.AddRange(bookmarks);
				BookmarksLoaded = true;
			}
			return BookmarkUpdate.LIST_CHANGED;
		}

		/// <summary>
		/// stores a new bookmark asynchronously; a unique hash id is generated if the bookmark has none
		/// </summary>
		/// <param name="bookmark"></param>
		public void AddBookmark([NotNull] IBookmark bookmark)
		{
			if (bookmark == null)
				throw new ArgumentNullException("bookmark");
			// A hash is given to the caller's object before it is cloned for the queue. The caller
			// and the stored copy then share the same identity for later remove or update calls.
			if (String.IsNullOrEmpty(bookmark.BookmarkFullHashId))
				bookmark.BookmarkFullHashId = BookmarkExtensions.GenerateUniqueBookmarkId(bookmark);

			EnqueueTask((args, status) =>
			{
				var updateFlags = BookmarkUpdate.NONE;
				updateFlags |= CheckBookmarkAvailability();
				if (BookmarksAvailable == false || status.IsCancelled())
					return updateFlags;
				if (DoAddBookmark(args.Bookmark, status))
					updateFlags |= BookmarkUpdate.LIST_CHANGED | BookmarkUpdate.BOOKMARK_UPDATED;
				return updateFlags;
			},
				null,
				null,
				new BookmarkArgs((IBookmark)bookmark.Clone()),
				"Adding new bookmark");
		}

		private bool DoAddBookmark(IBookmark bookmark, ICancellableTask status = null)
		{
			// CreationTime, StateVersion and Image are set on the instance that is later added to
			// the cache. Callers pass a clone, so the caller's own object is left untouched.
			bookmark.CreationTime = DateTime.UtcNow;
			byte[] stateData = serializer.SerializeState(bookmark.BookmarkState);
			bookmark.StateVersion = serializer.CURRENT_VERSION;
			byte[] imageData = CreateThumbnail(bookmark.Image, out Image thumbnail);
			// If CreateThumbnail failed, thumbnail is null here. The original image is then still
			// disposed, and the bookmark is stored without an image.
			if (!ReferenceEquals(thumbnail, bookmark.Image))
			{
				// dispose the original image - there are no more references to it after this point
				if (bookmark.Image != null)
				{
					try
					{
						bookmark.Image.Dispose();
					}
					catch { }
				}

				bookmark.Image = thumbnail;
			}

			// Cancellation is checked only after the costly serialization and resizing, right
			// before the storage write. A cancelled add therefore never reaches storage or the
			// cache.
			if (status != null && status.IsCancelled())
				return false;
			var bResult = BookmarksDao.AddBookmark(new BookmarkData()
			{
				Bookmark = bookmark,
				StateData = stateData, 
				ImageData = imageData
			}, GetCurrentUserId());
			// The cache is changed only after storage reports success, so the cache never holds a
			// bookmark that storage rejected.
			if (bResult)
			{
				lock (lockerBookmarks)
				{
					bookmarks.Add(bookmark);
				}
			}

			return bResult;
		}

		/// <summary>
		/// restores the bookmark's state asynchronously through all registered hosts of the bookmark's category;
		/// the state is loaded from storage first if the bookmark does not carry it
		/// </summary>
		/// <param name="bookmark"></param>
		/// <exception cref="ArgumentNullException"><paramref name="bookmark"/> is null</exception>
		public void RestoreBookmark([NotNull] IBookmark bookmark, Action<IBookmark> customSuccessHandler = null,
			Action<IBookmark, Exception> customErrorHandler = null)
		{
			if (bookmark == null)
				throw new ArgumentNullException("bookmark");
			// A bookmark without state must carry a hash, because its state is fetched from
			// storage by that hash.
			if (bookmark.BookmarkState == null)
			{
				CheckBookmarkHash(bookmark);
			}

			EnqueueTask((args, status) =>
			{
				var updateFlags = BookmarkUpdate.NONE;
				updateFlags |= CheckBookmarkAvailability();
				if (BookmarksAvailable == false || status.IsCancelled())
					return updateFlags;

				IList<IBookmarkHost> matchingHosts = null;
				if (args.Bookmark.BookmarkState == null)
				{
					var stateData = BookmarksDao
						.LoadBookmarkData(args.Bookmark.BookmarkFullHashId);
					if (status.IsCancelled())
						return updateFlags;
					var state = serializer.DeserializeState(args.Bookmark.StateVersion, stateData);
					if (state == null)
						return updateFlags;

					args.Bookmark.BookmarkState = state;
					lock (lockerBookmarks)
					{
						matchingHosts = hosts.Where(h => h.BookmarkCategory.Equals(args.Bookmark.Category)).ToList();
						// The state that was loaded is also stored on the cached bookmark as a
						// clone. A later restore then skips storage, and the host and the cache
						// never share one state instance.
						var origB = bookmarks.FirstOrDefault(b => EqualByHash(b, args.Bookmark));
						if (origB != null)
							origB.BookmarkState = (IBookmarkState)state.Clone();
					}
				}
				else
				{
					lock (lockerBookmarks)
					{
						matchingHosts = hosts.Where(h => h.BookmarkCategory.Equals(args.Bookmark.Category)).ToList();
					}
				}

				// Throwing here sends the task into the error path. The custom error handler runs
				// and views receive ERROR; the success handler does not run.
				if (matchingHosts.Count <= 0)
					throw new QualaraException("Unknown bookmark category \"" + args.Bookmark.Category + "\" (bookmark was \"" + args.Bookmark.Label + "\", state was \"" +
					                       args.Bookmark.BookmarkState?.GetType().FullName + "\")");

				foreach (var host in matchingHosts)
				{
					// Hosts restore on their own UI thread, because this work runs on the queue's
					// worker thread.
					host.ParentHostControl.OnUiThread(() => host.RestoreBookmark(args.Bookmark));
				}

				return updateFlags;
			},
				(args, updateFlags) =>
				{
					// successful completion: invoke user-defined handler
					args.CustomSuccessHandler?.Invoke(args.Bookmark);
					return BookmarkUpdate.NONE;
				},
				(args, ex) =>
				{
					// error: invoke user-defined handler
					args.CustomErrorHandler?.Invoke(args.Bookmark, ex);
				},
				new BookmarkArgs((IBookmark)bookmark.Clone(), customSuccessHandler, customErrorHandler),
				"Restore bookmark state");
		}

		/// <summary>
		/// removes the bookmark asynchronously from storage and from the cache;
		/// does nothing if the cache does not know the bookmark
		/// </summary>
		/// <param name="bookmark"></param>
		public void RemoveBookmark([NotNull] IBookmark bookmark)
		{
			if (bookmark == null)
				throw new ArgumentNullException("bookmark");

			CheckBookmarkHash(bookmark);
			IBookmark origBM;
			lock (lockerBookmarks)
			{
				origBM = bookmarks.FirstOrDefault(b => EqualByHash(b, bookmark));
			}

			// Whether the bookmark is known is decided when this method is called. The cache entry
			// itself is removed only after storage reports that the removal succeeded.
			if (origBM == null)
				return;    // the cache does not know about it

			EnqueueTask((args, status) =>
			{
				var updateFlags = BookmarkUpdate.NONE;
				updateFlags |= CheckBookmarkAvailability();
				if (BookmarksAvailable == false || status.IsCancelled())
					return updateFlags;

				if (BookmarksDao.RemoveBookmark(args.Bookmark.BookmarkFullHashId, GetCurrentUserId()))
				{
					int removed = 0;
					lock (lockerBookmarks)
					{
						removed = bookmarks.RemoveWhere(b => EqualByHash(b, args.Bookmark));
					}
					if (removed > 0)
						updateFlags |= BookmarkUpdate.LIST_CHANGED;
				}

				return updateFlags;
			},
				null,
				null,
				new BookmarkArgs((IBookmark)bookmark.Clone()),
				"Removing bookmark");
		}

		private static void CheckBookmarkHash(IBookmark bookmark)
		{
			if (bookmark.BookmarkFullHashId == null)
				throw new ArgumentException(
					"Bookmark hash was null; most likely, an attempt was made to remove a bookmark before it was added",
					"bookmark");
		}

		public void UpdateBookmarkMetadata([NotNull] IBookmark bookmark)
		{
			if (bookmark == null)
				throw new ArgumentNullException("bookmark");

			bool isKnown = false;
			// A bookmark without a hash cannot be in the cache. It gets a new hash and is stored
			// as a new bookmark.
			if (string.IsNullOrEmpty(bookmark.BookmarkFullHashId))
			{
				bookmark.BookmarkFullHashId = BookmarkExtensions.GenerateUniqueBookmarkId(bookmark);
			}
			else
			{
				lock (lockerBookmarks)
				{
					isKnown = bookmarks.Any(b => EqualByHash(bookmark, b));
				}
			}

			if (!isKnown)
			{
				AddBookmark(bookmark);
				return;
			}

			EnqueueTask((args, status) =>
			{
				var updateFlags = BookmarkUpdate.NONE;
				updateFlags |= CheckBookmarkAvailability();
				if (BookmarksAvailable == false || status.IsCancelled())
					return updateFlags;

				// Only description, label and modified time are copied into the cached bookmark.
				// Other changed fields reach the cache only through the add fallback.
				args.Bookmark.ModifiedTime = DateTime.UtcNow;
				bool success = BookmarksDao.UpdateBookmarkMetadata(args.Bookmark, GetCurrentUserId());
				if (success)
				{
					lock (lockerBookmarks)
					{
						var origB = bookmarks.FirstOrDefault(b => EqualByHash(args.Bookmark, b));
						if (origB != null)
						{
							origB.Description = args.Bookmark.Description;
							origB.Label = args.Bookmark.Label;
							origB.ModifiedTime = args.Bookmark.ModifiedTime;
						}
					}
				}
				else
				{
					// emulates upsert
					success = DoAddBookmark(args.Bookmark, status);
					if (success)
						updateFlags |= BookmarkUpdate.LIST_CHANGED;
				}

				if (success)
					updateFlags |= BookmarkUpdate.BOOKMARK_UPDATED;
				return updateFlags;
			},
				null,
				null,
				new BookmarkArgs((IBookmark)bookmark.Clone()),
				"Updating bookmark");
		}

		#endregion PUBLIC API

		public void LoadBookmarkByHash([NotNull] string bookmarkHash)
		{
			if (bookmarkHash == null)
				throw new ArgumentNullException("bookmarkHash");
			EnqueueTask(
				(args, status) =>
				{
					var updateFlags = BookmarkUpdate.NONE;
					updateFlags |= CheckBookmarkAvailability();
					if (BookmarksAvailable == false || status.IsCancelled())
						return updateFlags;
					var bookmarkData = BookmarksDao.LoadBookmark(args.BookmarkHash);
					// BOOKMARK_LOADED_BY_HASH is set even when nothing was found. Views must check the
					// bookmark in the update args, which stays null in that case.
					updateFlags |= BookmarkUpdate.BOOKMARK_LOADED_BY_HASH;
					var b = bookmarkData?.Bookmark;
					if (b != null)
					{
						if (serializer.IsVersionSupported(bookmarkData.Bookmark.StateVersion))
						{
							bookmarkData.Bookmark.BookmarkState =
								serializer.DeserializeState(bookmarkData.Bookmark.StateVersion, bookmarkData.StateData);
							// The loaded bookmark is passed to the views through the args, and the
							// cache is not changed. When the task is cancelled, the image is
							// skipped, but the state is still delivered.
							args.Bookmark = bookmarkData.Bookmark;
							if (!status.IsCancelled())
							{
								bookmarkData.Bookmark.Image = LoadThumbnail(bookmarkData.ImageData);
							}
						}
						else
						{
							// An unreadable state version is reported with UNSUPPORTED_VERSION, and no
							// bookmark is set on the args.
							updateFlags |= BookmarkUpdate.UNSUPPORTED_VERSION;
						}
					}

					return updateFlags;
				},
				null,
				null,
				new LoadByHashArgs(bookmarkHash),
				"Loading imported bookmark"
			);
		}

		/// <summary>
		/// creates a PNG-compressed thumbnail of at most <see cref="IMAGE_MAX_WIDTH"/> x <see cref="IMAGE_MAX_HEIGHT"/>
		/// pixels whose data is shorter than 16,777,215 bytes; the dimensions are reduced to two thirds
		/// repeatedly until the data fits.
		/// </summary>
		/// <param name="image"></param>
		/// <param name="thumbnail">the resized image, the original image if no resizing was needed, or null on failure</param>
		/// <returns>the PNG data of the thumbnail, or null if <paramref name="image"/> is null or the image could not be compressed
		/// into a thumbnail</returns>
		private static byte[] CreateThumbnail(Image image, out Image thumbnail)
		{
			if (image == null)
			{
				thumbnail = null;
				return null;
			}

			try
			{
				thumbnail = image;
				Image temp = null;
				int w = Math.Min(image.Width, IMAGE_MAX_WIDTH),
					h = Math.Min(image.Height, IMAGE_MAX_HEIGHT);
				while (w > 0 && h > 0)
				{
					// An image that already fits the bound is saved as is, so the thumbnail can be
					// the caller's own image. Callers compare references to detect this.
					if (thumbnail.Width > w || thumbnail.Height > h)
					{
						temp?.Dispose();
						// Each resize starts from the original image rather than the previous
						// thumbnail, and the previous intermediate image is disposed first. Only
						// the returned thumbnail, or nothing, survives the call.
						temp = BookmarkUtilities.ResizeImage(image, w, h, true);
						thumbnail = temp;
					}

					using (var thumbnailData = new MemoryStream())
					{
						thumbnail.Save(thumbnailData, ImageFormat.Png);
						thumbnailData.Flush();
						// The limit is 0x00FFFFFF, so data of 16,777,215 bytes or more is
						// rejected. Each pass shrinks both sides to two thirds, truncated: a 256 x
						// 256 bound becomes 170 x 170, then 113 x 113, then 75 x 75. Once either
						// side reaches 0 the loop ends and the method returns null.
						if (thumbnailData.Length < 0x00FFFFFF) // just under 16,777,216 bytes
							return thumbnailData.ToArray();
						w = (int)(w * 2.0 / 3);
						h = (int)(h * 2.0 / 3);
					}
				}

				temp?.Dispose();
				thumbnail = null;
				return null;
			}
			catch
			{
				thumbnail = null;
				return null;
			}
		}

		private Image LoadThumbnail(byte[] imageData)
		{
			// Missing or undecodable image data yields a bookmark without an image instead of an
			// error.
			if (imageData == null)
				return null;
			try
			{
				using (var stream = new MemoryStream(imageData))
				{
					return Image.FromStream(stream);
				}
			}
			catch
			{
				return null;
			}
		}

		private void HandleError(IBookmarkArgs args, Exception error)
		{
			SessionLogger.LogExceptionAsync(Logger, error, null);
			var updateFlags = BookmarkUpdate.ERROR;
			updateFlags |= UpdateBusyCount(-1);
			UpdateViews(new BookmarkUpdateArgs(updateFlags, args.Bookmark, error));
		}

		private string GetCurrentUserId()
		{
			string userId = UserRepository.GetCurrentUserId();
			if (userId == null)
				throw new QualaraException("Could not obtain a valid user ID");
			// Storage is keyed by the MD5 of the user ID, never by the raw ID. A null ID stops the
			// task through the error path.
			return StringExtension.GetMD5(userId);
		}

		public NorveRel.Bookmarks.IBookmarksDao BookmarksDao { get; set; }

		public IUserRepository UserRepository { get; set; }

		public ITaskQueue Queue {
			set
			{
				// A new bucket is created only when a different queue is assigned. Setting the
				// same queue again keeps the existing bucket.
				if (_queue != value)
				{
					_queue = value;
					bookmarksBucket = _queue.CreateBucket(1, "Bookmarks");
				}
			}
			get { return _queue; }
		}

		public ISessionLogger Logger {
			set
			{
				_logger = value;
				serializer.Logger = value;
			}
			get { return _logger; }
		}

		/// <summary>
		/// null unless <see cref="CheckBookmarkAvailability"/> has been called at least once.
		/// Reset only upon instance construction, i.e. availability is constant for the lifetime of application
		/// </summary>
		public bool? BookmarksAvailable { get; private set; }

		#region Cache

		private static bool EqualByHash(IBookmark b, IBookmark other)
		{
			// Bookmarks are identified only by their hash. Two bookmarks that both have a null
			// hash count as equal.
			return Equals(other.BookmarkFullHashId, b.BookmarkFullHashId);
		}

		#endregion

		#region queue

		/// <summary>
		/// Enqueue an asynchronous task that reads or modifies the bookmarks; views are updated with the
		/// resulting flags when the task completes or fails
		/// </summary>
		private IWorkTaskInfo EnqueueTask<TArg>(Func<TArg, ICancellableTask, BookmarkUpdate> workHandler,
			Func<TArg, BookmarkUpdate, BookmarkUpdate> completionHandler,
			Action<TArg, Exception> errorHandler,
			TArg arg,
			string taskDisplayName = null) where TArg : IBookmarkArgs
		{
			// Every task that was enqueued lowers the busy count exactly once: on completion, on
			// error (through HandleError), or through the last handler when it is cancelled. The
			// count is raised only below, when the queue accepts the task, so the two stay
			// balanced.
			var taskInfo = new WorkTaskInfo<TArg, BookmarkUpdate>(workHandler,
				null,
				(a, updateFlags) =>
				{
					if (completionHandler != null)
						updateFlags |= completionHandler(a, updateFlags);
					updateFlags |= UpdateBusyCount(-1);
					UpdateViews(new BookmarkUpdateArgs(updateFlags, a.Bookmark, null));
				},
				(a, ex) =>
				{
					errorHandler?.Invoke(a, ex);
					HandleError(a, ex);
				},
				null,
				false,
				(args) => UpdateBusyCount(-1)
				);
			if (taskDisplayName != null)
				taskInfo.DisplayName = taskDisplayName;
			// A task the queue refuses changes neither the busy count nor the views.
			if (Queue.EnqueueTask(taskInfo, arg, true, bookmarksBucket))
			{
				var updateFlags = UpdateBusyCount(1);
				if ((updateFlags & BookmarkUpdate.BUSY) != 0)
					UpdateViews(new BookmarkUpdateArgs(updateFlags, null, null));
			}

			return taskInfo;
		}

		private BookmarkUpdate UpdateBusyCount(int delta)
		{
			lock (lockerBookmarks)
			{
				bool wasBusy = busyCount > 0;
				busyCount += delta;
				// The flag is returned only when the count crosses zero in either direction, for
				// example 0 -> 1 or 1 -> 0. Views are therefore told only when the busy state
				// actually changes, not on every task.
				return (busyCount > 0) != wasBusy ? BookmarkUpdate.BUSY : BookmarkUpdate.NONE;
			}
		}

		#endregion

		internal interface IBookmarkArgs
		{
			[CanBeNull]
			IBookmark Bookmark { get; }
		}

		internal class BookmarkArgs : IEquatable<BookmarkArgs>, IBookmarkArgs
		{
			[NotNull]
			public IBookmark Bookmark { get; private set; }

			[CanBeNull]
			public readonly Action<IBookmark> CustomSuccessHandler;

			[CanBeNull]
			public readonly Action<IBookmark, Exception> CustomErrorHandler;

			public BookmarkArgs([NotNull] IBookmark bookmark, [CanBeNull] Action<IBookmark> customSuccessHandler = null,
				[CanBeNull] Action<IBookmark, Exception> customErrorHandler = null)
			{
				if (bookmark == null)
					throw new ArgumentNullException("bookmark");
				Bookmark = bookmark;
				CustomSuccessHandler = customSuccessHandler;
				CustomErrorHandler = customErrorHandler;
			}

			public bool Equals(BookmarkArgs other)
			{
				if (ReferenceEquals(null, other))
					return false;
				if (ReferenceEquals(this, other))
					return true;
				// Equality of these args follows the bookmark's own Equals. The handlers are not
				// compared.
				return Equals(Bookmark, other.Bookmark);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj))
					return false;
				if (ReferenceEquals(this, obj))
					return true;
				if (obj.GetType() != this.GetType())
					return false;
				return Equals((BookmarkArgs) obj);
			}

			public override int GetHashCode()
			{
				return Bookmark.GetHashCode();
			}
		}

		internal class LoadBookmarksArgs : IEquatable<LoadBookmarksArgs>, IBookmarkArgs
		{
			[CanBeNull]
			public IBookmark Bookmark {
				get { return null; }
			}

			/// <summary>
			/// All LoadBookmarksArgs instances count as equal and share hash code 0, so the queue
			/// sees any two load requests as the same argument.
			/// </summary>
			public bool Equals(LoadBookmarksArgs other)
			{
				if (ReferenceEquals(null, other))
					return false;
				return true;
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj))
					return false;
				if (ReferenceEquals(this, obj))
					return true;
				if (obj.GetType() != this.GetType())
					return false;
				return Equals((LoadBookmarksArgs) obj);
			}

			public override int GetHashCode()
			{
				return 0;
			}
		}

		internal class LoadByHashArgs : IEquatable<LoadByHashArgs>, IBookmarkArgs
		{
			public IBookmark Bookmark { get; set; }

			[NotNull]
			public readonly string BookmarkHash;

			public LoadByHashArgs([NotNull] string bookmarkHash)
			{
				if (bookmarkHash == null)
					throw new ArgumentNullException("bookmarkHash");
				Bookmark = null;
				BookmarkHash = bookmarkHash;
			}

			public bool Equals(LoadByHashArgs other)
			{
				if (ReferenceEquals(null, other))
					return false;
				if (ReferenceEquals(this, other))
					return true;
				// Two requests are equal when they name the same hash, whatever bookmark they have
				// loaded.
				return Equals(BookmarkHash, other.BookmarkHash);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj))
					return false;
				if (ReferenceEquals(this, obj))
					return true;
				if (obj.GetType() != this.GetType())
					return false;
				return Equals((LoadByHashArgs) obj);
			}

			public override int GetHashCode()
			{
				return BookmarkHash.GetHashCode();
			}
		}

		/// <summary>
		/// serialize the entire bookmark state, which can be of any user-defined type.
		/// </summary>
		internal class StateSerializer
		{
			private const int VERSION_001 = 1;

			private readonly IDictionary<Type, ConstructorInfo> knownBookmarkStates;

			public NorveRel.Session.ISessionLogger Logger { get; set; }
			public int CURRENT_VERSION {
				get { return VERSION_001; }
			}

			public StateSerializer()
			{
				knownBookmarkStates = new LinkedDictionary<Type, ConstructorInfo>();
				CollectBookmarkStates();
			}

			/// <summary>
			/// discover all classes implementing <see cref="IBookmarkState"/> in this assembly, in <see cref="NorveRel"/> and in
			/// the assembly of the tree browser, and remember their parameterless constructors
			/// </summary>
			private void CollectBookmarkStates()
			{
				var sig = typeof(IBookmarkState);
				foreach (var bookmarkStateType in
				ReflectionUtils.GetAllSubclasses(sig, false, null, typeof(BookmarkMgmtController).Assembly, // the assembly in this package
						typeof(IDao).Assembly, // the assembly in the NorveRel package
						typeof(NorveRel.Tree.MapGridViewItem).Assembly // the assembly in the package in which the tree browser is defined
					)
				)
				{
					// Types without a parameterless constructor are left out, because
					// deserialization creates states through that constructor alone.
					var c = bookmarkStateType.GetConstructor(Type.EmptyTypes);
					if (c == null)
					{
						Trace.TraceWarning("Bookmark state " + bookmarkStateType.Name +
										   " does not have a parameterless constructor; skipping it");
						continue;
					}

					// Assigning by index means a type found in more than one assembly scan
					// overwrites its entry instead of throwing.
					knownBookmarkStates[bookmarkStateType] = c;
				}
			}

			/// <summary>
			/// writes the type of the state followed by the state's own serialized bytes
			/// </summary>
			/// <param name="state"></param>
			/// <returns></returns>
			public byte[] SerializeState(IBookmarkState state)
			{
				// Layout: the state's type first, then the bytes the state writes itself.
				// DeserializeState reads the two in the same order.
				using (var stream = new MemoryStream())
				{
					SerializationUtils.WriteType(stream, state.GetType());
					((IStreamSerializable)state).WriteBytes(stream);
					stream.Flush();
					return stream.ToArray();
				}
			}

			public IBookmarkState
				DeserializeState(int version, byte[] bytes, bool lenient = true)
			{
				// Any version other than 1 yields null before the bytes are touched.
				if (!IsVersionSupported(version))
					return null;
				
				using (var stream = new MemoryStream(bytes))
				{
					var clazz = SerializationUtils.ReadType(stream);
					// A type that is unknown or was skipped for lacking a parameterless
					// constructor is logged. In lenient mode the result is null; otherwise a
					// FormatException is thrown.
					if (!knownBookmarkStates.TryGetValue(clazz, out var c) || c == null)
					{
						var msg = "Unknown bookmark state: " + clazz.FullName;
						var state = new FormatException(msg);
						if (Logger != null)
							SessionLogger.LogExceptionAsync(Logger, state, msg);
						if (!lenient)
							throw state;
						return null;
					}

					var res = (IBookmarkState) c.Invoke(ReflectionUtils.EMPTY_ARGS);
					// The state reads a stream of its own bytes alone: ServiceStack.Text reads a
					// MemoryStream from its start, whatever its position, i.e. from the type name.
					using (var stateStream = new MemoryStream(bytes, (int) stream.Position, bytes.Length - (int) stream.Position))
						((IStreamSerializable) res).ReadBytes(stateStream);
					return res;
				}
			}

			/// <summary>
			/// whether state data of the given version can be read, i.e. the version equals <see cref="CURRENT_VERSION"/>
			/// </summary>
			/// <param name="version"></param>
			/// <returns></returns>
			public bool IsVersionSupported(int version)
			{
				return version == VERSION_001;
			}
		}
	}
}
