/*
 * Rebuilds a bar menu from the bookmark controller's state each time an update is requested.
 * Update runs the rebuild on parentControl's UI thread, and UpdateBookmarksMenu clears the menu
 * and refills it in a fixed order. If bookmarks are disabled or failed to load, it adds only a
 * single message item. Otherwise it adds an optional title header, a loading or working indicator,
 * the Create and Manage entries, and one button per bookmark in the host's category.
 * ParentController must be set before anything appears, and ChangeActiveHost swaps the host whose
 * title, category and create permission shape the menu.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Qualara;
using Qualara.Common;
using Qualara.Threading;

using NorveRel.Bookmarks;
using TorleNex.ErrorMessageController;

using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

using Garvanor.Forms.Bookmarks;
using Garvanor.IoC;
using Garvanor.Properties;

namespace Garvanor.Controls.Bookmarks {
	/// <summary>
	/// This is an implementation of IBookmarkView that saturates a menu and its sub items with bookmarks Text/Description.
	/// </summary>
	public class BookmarkMenuBuilder : IBookmarkView {
	    /// <summary>
	    /// Public caption that fills the whole menu when the controller reports bookmarks as
	    /// unavailable.
	    /// </summary>
	    public const string BOOKMARKS_DISABLED_ERROR = "Bookmarks are not enabled in the database, please consult the administrator";

	    /// <summary>
	    /// Bookmark labels longer than this are cut by TrimWithEllipsis before they become menu
	    /// captions.
	    /// </summary>
	    private const int BOOKMARK_LABEL_MAX_LEN_IN_MENU = 40;

	    private const int BOOKMARK_LABEL_MAX_LEN_IN_CONFIRMATION = 40;

	    /// <summary>
	    /// Bookmark descriptions are cut to this length before they go into an item's tooltip.
	    /// </summary>
	    private const int BOOKMARK_DESCRIPTION_MAX_LEN_IN_TIP = 100;

	    /// <summary>
	    /// Optional owner for the error and manage dialogs, and the control whose UI thread Update
	    /// uses to run the rebuild.
	    /// </summary>
	    private readonly Control parentControl;

	    /// <summary>
	    /// Link collection that is cleared and refilled from scratch on every rebuild.
	    /// </summary>
	    private readonly BarItemLinkCollection menu;

	    /// <summary>
	    /// Active host. When it is null, the menu shows no title and no Create item, and the
	    /// bookmark list is not narrowed by a category.
	    /// </summary>
	    public IBookmarkHost Host {
	        get;
	        private set;
	    }

	    //===================================================================================================================
	    //===================================================================================================================
	    //===================================================================================================================
	    //= Constructor
	    public BookmarkMenuBuilder(BarItemLinkCollection menu, Control parentControl = null) {
	        this.menu = menu;
	        Name = "BookmarkMenuBuilder";
	        this.parentControl = parentControl;
	    }

	    //===================================================================================================================
	    //===================================================================================================================
	    //===================================================================================================================
	    //= Properties

	    public void ChangeActiveHost(IBookmarkHost newHost) {
	        Host = newHost;
	    }

	    public string Name { get; }

	    public BookmarkMgmtController ParentController { get; set; }

	    //===================================================================================================================
	    //===================================================================================================================
	    //===================================================================================================================
	    //= Methods

	    public void UpdateBookmarksMenu() {
	        UpdateBookmarksMenu(new BookmarkUpdateArgs(BookmarkUpdate.ALL, null));
	    }

	    public void UpdateBookmarksMenu(BookmarkUpdateArgs args) {
	        // Without a controller there is no state to show, so the menu is left exactly as it
	        // was, not even cleared.
	        if (ParentController is null) {
	            return;
	        }

	        // Every update kind rebuilds the menu; only NONE is ignored.
	        if ((args.UpdateType & BookmarkUpdate.ALL) == 0) {
	            return;
	        }

	        // Clearing first makes each call a full rebuild, so items from earlier calls never
	        // pile up.
	        menu.Clear();
	        // When bookmarks are disabled, the menu shows only the disabled message and nothing
	        // else.
	        if (ParentController.BookmarksAvailable == false) {
	            AddStaticItem(BOOKMARKS_DISABLED_ERROR);
	            return;
	        }

	        // A loading error replaces the whole menu with one clickable item; clicking it opens
	        // the stored exception in a modal error form owned by parentControl.
	        if (ParentController.BookmarksLoadingError != null) {
	            var item = new BarButtonItem {Caption = "An error had occurred while loading bookmarks: " + (ParentController.BookmarksLoadingError.Message ?? "Unknown error")};
	            menu.Add(item, false);
	            // The exception is kept in Tag, and the click handler reads it back from there.
	            item.Tag = ParentController.BookmarksLoadingError;
	            item.ItemClick += (itemSender, clickArgs) => {
	                var ex = (Exception) item.Tag;
	                using (var errorForm = new ErrorMessageForm {FormTitle = ex.Message, ErrorMessages = new List<IErrorMessage> {new ExceptionErrorMessage(ex)}, ShowHideAndCloseButton = false}) {
	                    errorForm.ShowDialog(parentControl);
	                }
	            };

	            return;
	        }

	        // The header appears only for a non-empty host title; its tooltip tells the user that
	        // bookmarks follow the active tab.
	        var title = Host?.BookmarkTitle;
	        if (!string.IsNullOrEmpty(title)) {
	            menu.Add(
	                new BarHeaderItem {
	                    Caption = title,
	                    SuperTip = new SuperToolTip {Items = {new ToolTipItem {Text = "Switch to another tab to view its bookmarks"}}}
	                }
	            );
	        }

	        // Read once, because it also decides later whether an empty list shows "(Empty)" or is
	        // still waiting on the loading indicator.
	        var bookmarksLoaded = ParentController.BookmarksLoaded;
	        if (!bookmarksLoaded) {
	            // "Loading..." takes priority; "Working..." is shown only when loading has
	            // finished and the controller is busy.
	            AddStaticItem("Loading...", true, Resources.spinner_small);
	        } else if (ParentController.Busy) {
	            AddStaticItem("Working...", true, Resources.spinner_small);
	        }

	        BarButtonItem gotoItem;
	        // Create exists only with a host, and it is disabled rather than hidden when the host
	        // cannot create a bookmark.
	        if (Host != null) {
	            var createItem = new BarButtonItem {
	                Caption = "Create...",
	                Glyph = Resources.bookmark_add,
	                Enabled = Host.CanCreateBookmark
	            };

	            createItem.ItemClick += (s, clickArgs) => {
	                BookmarkUtilities.ShowCreateBookmarkForm(Host, ParentController);
	            };

	            menu.Add(createItem, true);
	        }

	        // Manage is always offered; the host's category, if any, is passed to the form.
	        gotoItem = new BarButtonItem {Caption = "Manage bookmarks..."};
	        gotoItem.ItemClick += (s, clickArgs) => {
	            using (var mainForm = ManageBookmarksForm.Create(ParentController)) {
	                mainForm.BookmarkCategory = Host?.BookmarkCategory;
	                mainForm.ShowDialog(parentControl);
	            }
	        };

	        menu.Add(gotoItem, true);

	        // Only the first bookmark begins a new group, so a single separator divides the
	        // bookmark list from the command items.
	        var first = true;

	        var bookmarkCategory = Host?.BookmarkCategory;
	        // A null or empty category is passed as null rather than as a one-element array.
	        var filteredBookmarks = ParentController.GetBookmarks(string.IsNullOrEmpty(bookmarkCategory) ? null : new[] {bookmarkCategory});
	        // "(Empty)" appears only after loading. While loading, an empty list adds no items and
	        // the "Loading..." indicator stands alone.
	        if (filteredBookmarks.Count == 0 & bookmarksLoaded) {
	            AddStaticItem("(Empty)", true);
	            return;
	        }

	        foreach (var bookmark in filteredBookmarks) {
	            var item = new BarButtonItem {
	                Caption = bookmark.Label?.TrimWithEllipsis(BOOKMARK_LABEL_MAX_LEN_IN_MENU),
	                Tag = bookmark,
	                SuperTip = CreateBookmarkSuperTip(bookmark)
	            };

	            // The handler takes the bookmark from the clicked item's Tag rather than from the
	            // loop variable.
	            item.ItemClick += (itemSender, clickArgs) => {
	                ParentController.RestoreBookmark((IBookmark) clickArgs.Item.Tag);
	            };

	            menu.Add(item, first);
	            first = false;
	        }
	    }

	    /// <summary>
	    /// The thumbnail is scaled to fit a 32-pixel box while keeping its aspect ratio. For a
	    /// 200x100 image the ratio is 2, giving 32x16; for a 50x100 image the ratio is 0.5, giving
	    /// 16x32.
	    /// </summary>
	    private SuperToolTip CreateBookmarkSuperTip(IBookmark bookmark) {
	        var description = bookmark.Description?.TrimWithEllipsis(BOOKMARK_DESCRIPTION_MAX_LEN_IN_TIP);
	        Image image = null;
	        if (bookmark.Image != null) {
	            var ratio = (float) bookmark.Image.Width / bookmark.Image.Height;
	            var x = (int) (ratio > 1 ? 32 : 32 * ratio);
	            var y = (int) (ratio > 1 ? 32f / ratio : 32);
	            image = bookmark.Image.GetThumbnailImage(x, y, null, IntPtr.Zero);
	        }

	        // HTML is turned off so that the description is shown as literal text.
	        var tip = new SuperToolTip {AllowHtmlText = DefaultBoolean.False};
	        var item = new ToolTipItem();

	        if (image != null) {
	            item.Image = image;
	        }

	        item.Text = description;
	        tip.Items.Add(item);

	        return tip;
	    }

	    /// <summary>
	    /// Update does the rebuild through parentControl.OnUiThread, so the menu changes on that
	    /// control's thread.
	    /// </summary>
	    public void Update(BookmarkUpdateArgs args) {
	        parentControl.OnUiThread(() => UpdateBookmarksMenu(args));
	    }

	    /// <summary>
	    /// Adds a non-clickable item. When an image is given, it is used as the glyph and the text
	    /// is aligned to the far side.
	    /// </summary>
	    private void AddStaticItem(string caption, bool beginGroup = false, Image image = null) {
	        var item = new BarStaticItem {Caption = caption};

	        if (image != null) {
	            item.Glyph = image;
	            item.TextAlignment = StringAlignment.Far;
	        }

	        menu.Add(item, beginGroup);
	    }
	}
}
