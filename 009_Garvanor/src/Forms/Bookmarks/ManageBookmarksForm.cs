/*
 * Shows bookmarks from a BookmarkMgmtController in a grid, with a thumbnail preview and editable
 * title and description for the selected row, or edits or previews one bookmark when built by
 * CreateInEditMode or CreateInPreviewMode. The factories set the mode fields, and the first Shown
 * event runs Init, which sets up the grid columns, attaches the form as a view and, in single
 * mode, either validates the bookmark or asks the controller to load it by hash. The controller
 * then calls Update with flag bits, and Update refreshes the grid, spinner, errors and button
 * states on the UI thread. Text edits revalidate and enable Save, which writes the title and
 * description back and asks the controller to update the metadata; in preview mode Save restores
 * the bookmark instead. singleBookmarkMode, previewMode, controlsEnabled and
 * supressPropertiesChanges are shared by most methods and decide what each one does.
 */
using DevExpress.XtraEditors;
using JetBrains.Annotations;
using Garvanor.Controls.Bookmarks;
using Garvanor.IoC;
using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using NorveRel.Bookmarks;
using TorleNex.Common;
using Qualara;
using Qualara.Common;
using System.Collections.Generic;
using Garvanor.Properties;
using TorleNex.Config;
using TorleNex.DevEx;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using DevExpress.Utils;
using System.Web;
using TorleNex.ErrorMessageController;
using DevExpress.XtraBars;

namespace Garvanor.Forms.Bookmarks
{
    [Description("Displays a grid of bookmarks, allowing the user to edit them")]
    public partial class ManageBookmarksForm : XtraForm, IBookmarkView
    {
        /// <summary>
        /// Wraps an IBookmark so the grid can bind to flat string properties; Init names these
        /// properties with nameof, so renaming one changes which column or tooltip it feeds.
        /// </summary>
        private class BookmarkGridWrapper
        {
            [NotNull]
            public IBookmark Bookmark { get; }

            #region Grid friendly properties

            public string Label => Bookmark.Label;

            public string Description => Bookmark.Description;

            /// <summary>
            /// Converts to local time and formats with "d", the current culture's short date; the
            /// "G" variant below is used as the column's tooltip.
            /// </summary>
            public string CreationTimeLabel => Bookmark.CreationTime.ToLocalTime().ToString("d");

            public string CreationTimeLabelDetailed => Bookmark.CreationTime.ToLocalTime().ToString("G");                       

            /// <summary>
            /// [Grid Friendly Property] This methods provides a formatted version of the modification time
            /// </summary>
            public string ModifiedTimeLabel => Bookmark.ModifiedTime?.ToLocalTime().ToString("d");

            /// <summary>
            /// ModifiedTime is nullable, so both modified labels are null for a bookmark that has
            /// never been modified and the cell and tooltip stay empty.
            /// </summary>
            public string ModifiedTimeLabelDetailed => Bookmark.ModifiedTime?.ToLocalTime().ToString("G");

            #endregion

            public BookmarkGridWrapper([NotNull] IBookmark bookmark)
            {
                Bookmark = bookmark;
            }
        }

        /// <summary>
        /// Longest label shown in the delete confirmation; TrimWithEllipsis shortens anything
        /// longer.
        /// </summary>
        private const int BOOKMARK_LABEL_MAX_LEN_IN_CONFIRMATION = 40;
        /// <summary>
        /// Milliseconds the "Copied to clipboard" label stays visible after the share button is
        /// clicked.
        /// </summary>
        private const int SHARE_INFO_TIMEOUT = 2000;

        /// <summary>
        /// Set while UpdateBookmarkProperties writes into the text boxes, so the EditValueChanged
        /// handlers skip revalidating on each programmatic assignment.
        /// </summary>
        private bool supressPropertiesChanges;
        /// <summary>
        /// Set only by CreateInPreviewMode; disables editing and makes Save restore the bookmark
        /// instead of saving its properties.
        /// </summary>
        private bool previewMode;
        /// <summary>
        /// When set, grid selection is ignored and SelectedBookmark returns singleBookmark.
        /// </summary>
        private bool singleBookmarkMode;
        private IBookmark singleBookmark;
        /// <summary>
        /// Hash that Init asks the controller to load when no bookmark object was given.
        /// </summary>
        private string singleBookmarkHash;
        /// <summary>
        /// Set only by AddSingleBookmarkRelatedErrors; while true in single mode, Save stays
        /// disabled.
        /// </summary>
        private bool singleBookmarkHasErrors;
        /// <summary>
        /// Messages shown in a Yes/No prompt before Save goes ahead.
        /// </summary>
        private IList<IErrorMessage> singleBookmarkMessages;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so its handler has to
        /// marshal to the UI thread.
        /// </summary>
        private System.Timers.Timer shareInfoTimer;
        /// <summary>
        /// Computed once in the constructor from whether an app URL is configured.
        /// </summary>
        private bool enableShareFeature;

        /// <summary>
        /// Ensures Init runs on the first Shown event only.
        /// </summary>
        private bool isInitialized = false;

        #region Initialized in constructor

        /// <summary>
        /// Held only until Init consumes it, then cleared.
        /// </summary>
        private BookmarkMgmtController initialController;

        [NotNull]
        private readonly ErrorMessageController errorMessageController;
        #endregion

        /// <summary>
        /// Controller that Update, the button handlers and FormClosed talk to; while it is null
        /// they return without doing anything.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BookmarkMgmtController ParentController { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ICollection<string> BookmarkCategories { get; set; }

        /// <summary>
        /// Single-category view over BookmarkCategories: reading gives the first entry or null, and
        /// writing null or empty clears the filter while any other value becomes a one-element
        /// array.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string BookmarkCategory
        {
            get => BookmarkCategories?.FirstOrDefault();
            set => BookmarkCategories = string.IsNullOrEmpty(value) ? null : new[] { value };
        }

        [Description("Text on Confirmation button"), DefaultValue("&Save Properties")]
        public string ConfirmButtonText
        {
            get => buttonConfirm.Text;
            set => buttonConfirm.Text = value;
        }

        [Description("Text on Close button"), DefaultValue("&Close")]
        public string CloseButtonText
        {
            get => buttonClose.Text;
            set => buttonClose.Text = value;
        }

        [Description("Title text of proeprties group"), DefaultValue("Bookmark Properties")]
        public string PropertiesTitle
        {
            get => groupBoxProperties.Text;
            set => groupBoxProperties.Text = value;
        }

        /// <summary>
        /// In single mode returns the fixed bookmark, which is null in preview mode until the load
        /// by hash completes. Otherwise returns the first BookmarkGridWrapper among the grid's
        /// selected items, or null when nothing is selected.
        /// </summary>
        private IBookmark SelectedBookmark
        {
            get
            {
                if (singleBookmarkMode)
                {
                    return singleBookmark;
                }
                var items = grid.SelectedItems;
                if (items == null)
                {
                    return null;
                }
                return items.OfType<BookmarkGridWrapper>().FirstOrDefault()?.Bookmark;
            }
        }

        /// <summary>
        /// A null controller is allowed; Init then resolves one with Hades.Get.
        /// </summary>
        public static ManageBookmarksForm Create(BookmarkMgmtController controller = null)
        {
            return new ManageBookmarksForm(controller);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManageBookmarksForm"/> class
        /// in single bookmark edit mode.
        /// </summary>
        /// <param name="controller">Controller to be associated with this form instance</param>
        /// <param name="bookmark">Bookmark to be edited</param>
        public static ManageBookmarksForm CreateInEditMode(
            BookmarkMgmtController controller, IBookmark bookmark)
        {
            // The object initializer sets the mode fields after the constructor but before Shown,
            // so Init already sees them.
            return new ManageBookmarksForm(controller)
            {
                singleBookmarkMode = true,
                singleBookmark = bookmark,
            };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManageBookmarksForm"/> class
        /// in single bookmark edit mode for specified bookmarkk hash.
        /// </summary>
        /// <param name="controller">Controller to be associated with this form instance</param>
        /// <param name="bookmarkHash">Loads a bookmark to be previewed.</param>
        public static ManageBookmarksForm CreateInPreviewMode(
            BookmarkMgmtController controller, [NotNull] string bookmarkHash)
        {
            // The NotNull attribute is only an annotation, so null is rejected here at run time.
            if (bookmarkHash == null)
            {
                throw new ArgumentNullException(nameof(bookmarkHash));
            }
            // singleBookmark starts null; Init requests the bookmark by hash and Update fills it
            // in when BOOKMARK_LOADED_BY_HASH arrives for the same hash.
            return new ManageBookmarksForm(controller)
            {
                singleBookmarkMode = true,
                singleBookmark = null,
                singleBookmarkHash = bookmarkHash,
                previewMode = true
            };
        }

        /// <summary>
        /// Builds the controls and helpers only; grid setup and controller attachment are deferred
        /// to the first Shown event, which runs Init.
        /// </summary>
        public ManageBookmarksForm(BookmarkMgmtController initController)
        {
            InitializeComponent();

            // Reports errors through the "Errors" hyperlink label in the properties layout.
            this.errorMessageController = new ErrorMessageController(
                new DevExpressHyperLinkLabel(this.hyperlinkLabelControlErrors),
                this,
                true);

            this.initialController = initController;
            this.isInitialized = false;
            // The share button is shown only when GetAppURL returns a non-empty value.
            this.enableShareFeature = !string.IsNullOrEmpty(GetAppURL());

            this.labelWarning.Visible = false;

            // The timer has to exist before HideShareInfo runs, because HideShareInfo stops it.
            this.shareInfoTimer = new System.Timers.Timer(SHARE_INFO_TIMEOUT);
            this.shareInfoTimer.Elapsed += (s, e) => this.UIThread(this.HideShareInfo);

            HideShareInfo();
        }

        /// <summary>
        /// Counts messages whose severity is at least Error. For example, one error gives "An error
        /// occurred while managing bookmarks"; no errors and three warnings give "Warnings occurred
        /// while managing bookmarks".
        /// </summary>
        private void UpdateErrorFormTitle()
        {
            int numberOfErrors = errorMessageController.ErrorMessages.Count(e => e.Severity >= ErrorSeverity.Error);
            
            string title;
            if (numberOfErrors > 0)
            {
                title = numberOfErrors == 1 ? "An error" : "Errors";
            }
            else
            {
                title = errorMessageController.ErrorMessages.Count == 1 ? "A warning" : "Warnings";
            }

            errorMessageController.FormTitle = title + " occurred while managing bookmarks";
        }

        /// <summary>
        /// Configures the grid columns and sort order, attaches this form to the controller (or one
        /// resolved from the container), and in single mode shows the given bookmark and then
        /// either loads it by hash or validates it.
        /// </summary>
        private void Init(BookmarkMgmtController controller)
        {
            // Configure the grid columns
            var fieldList = new FieldList
            {
                new FieldInfo(nameof(BookmarkGridWrapper.Label), "Title", true, new FieldWeight(20)),
                new FieldInfo(nameof(BookmarkGridWrapper.Description), "Description", true, new FieldWeight(60)),
                new FieldInfo(nameof(BookmarkGridWrapper.CreationTimeLabel), "Date Added", true, new FieldWeight(10))
                {
                    ToolTipPropertyName = nameof(BookmarkGridWrapper.CreationTimeLabelDetailed)
                },
                new FieldInfo(nameof(BookmarkGridWrapper.ModifiedTimeLabel), "Date Modified", true, new FieldWeight(10))
                {
                    ToolTipPropertyName = nameof(BookmarkGridWrapper.ModifiedTimeLabelDetailed)
                }
            };
            // A custom sort handler is needed because the date columns hold formatted strings,
            // which would otherwise sort by their text rather than by time.
            grid.GridSortHandler = grid_Sort;
            grid.Fields = fieldList;

            // Sort the grid by Creation time
            grid.SortBy(nameof(BookmarkGridWrapper.CreationTimeLabel), ListSortDirection.Descending);

            // Skipped in the designer so that no controller is resolved or attached there.
            if (!Qualara.GUI.GuiUtils.IsDesignMode(this))
            {
                if (controller == null)
                {
                    controller = Hades.Get<BookmarkMgmtController>();
                }

                controller?.AttachView(this);

                if (this.singleBookmarkMode)
                {
                    // Fills the text boxes first, with empty text when the bookmark is not loaded
                    // yet, so the form never shows stale values while waiting.
                    this.UpdateBookmarkProperties(this.singleBookmark);
                    if (this.singleBookmark == null && this.singleBookmarkHash != null)
                    {
                        // The loaded bookmark comes back through Update with the
                        // BOOKMARK_LOADED_BY_HASH flag.
                        controller?.LoadBookmarkByHash(this.singleBookmarkHash);
                    }
                    else
                    {
                        this.ValidateBookmarkPropertiesAndEnableSave();
                    }
                }                
            }            
        }

        // Was in 'shown' because it fired a click that potentially required UI (e.g. the restore bookmark form)
        // that requires that this form has already been shown and yet, did not steal focus from that form
        private void ManageBookmarksForm_Shown(object sender, EventArgs e)
        {
            if (!isInitialized)
            {
                isInitialized = true;
                Init(initialController);

                initialController = null;
            }

            // Hides the grid selection highlight in single mode, where grid selection is ignored.
            grid.ShowSelection = !singleBookmarkMode;

            // Hide loading spinner in single bookmark mode except the preview mode, which shows loading the specific bookmark.
            if (!singleBookmarkMode || !previewMode)
            {
                spinnerLoading.Visible = false;
            }

            // The preview pane takes 30% of the lower area and the properties pane the rest.
            this.splitterThumbnail.SplitterPositionRatio = 0.30;

            if (singleBookmarkMode)
            {
                if (previewMode)
                {
                    // Hide the grid if only need to preview a bookmark.
                    this.splitterGrid.SplitterPositionRatio = 0;
                    // A ratio of 0 collapses the grid panel, and fixing the splitter stops the
                    // user from dragging it back open.
                    this.splitterGrid.IsSplitterFixed = true;
                }
                else
                {
                    this.splitterGrid.SplitterPositionRatio = 0.3;
                }
                this.textBoxTitle.Focus();
            }
            else
            {
                this.splitterGrid.SplitterPositionRatio = 0.5;
            }
        }

        /// <summary>
        /// Null is ignored. The full list is kept for the Save prompt, but only messages whose
        /// severity equals Error set singleBookmarkHasErrors and so block saving.
        /// </summary>
        public void AddSingleBookmarkRelatedErrors(IList<IErrorMessage> errors)
        {
            if (errors == null)
            {
                return;
            }
            this.singleBookmarkMessages = errors.ToList();
            singleBookmarkHasErrors = errors.Any(e => e.Severity == ErrorSeverity.Error);
            this.errorMessageController.AddErrors(errors);
            this.UpdateErrorFormTitle();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Sets Cancel explicitly before Close, so the result is Cancel whether or not the
            // button's own DialogResult took effect.
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        private void ManageBookmarksForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Detaches this view so the controller stops sending Update calls to a closed form.
            ParentController?.DetachView(this);
        }

        /// <summary>
        /// UpdateType is a bit mask, so one call can carry several flags, and each block below
        /// tests its own bit. Nothing happens until ParentController is set, and the body runs on
        /// the UI thread.
        /// </summary>
        public void Update(BookmarkUpdateArgs args)
        {
            if (ParentController == null)
            {
                return;
            }
            this.UIThread(() =>
            {
                bool updateControls = false;
                BookmarkUpdate updateType = args.UpdateType;
                
                if ((updateType & BookmarkUpdate.BUSY) != 0)
                {
                    // BUSY drives the spinner from the controller's Busy flag and schedules a
                    // recompute of controlsEnabled at the end.
                    ShowSpinner(ParentController.Busy);
                    updateControls = true;
                }

                if ((updateType & BookmarkUpdate.STATUS_CHANGED) != 0)
                {
                    updateControls = true;
                }

                // Also runs whenever the controller holds a loading error, regardless of the
                // flags; an error passed in args takes precedence over the loading error.
                if ((updateType & BookmarkUpdate.ERROR) != 0 || ParentController.BookmarksLoadingError != null)
                {
                    errorMessageController.AddError(args.Error ?? ParentController.BookmarksLoadingError);
                    UpdateErrorFormTitle();
                }

                // LIST_CHANGED asks for a grid reload. In list mode, BOOKMARK_UPDATED reloads
                // through UpdateItemsAndPreserveEditedProperties and clears this flag so the grid
                // is not reloaded twice.
                bool secondaryUpdateNeeded = (updateType & BookmarkUpdate.LIST_CHANGED) != 0;
                if ((updateType & BookmarkUpdate.BOOKMARK_UPDATED) != 0)
                {
                    if (singleBookmarkMode)
                    {
                        if (args.UpdatedBookmark != null)
                        {
                            // In single mode, an update to the bookmark being edited sets
                            // DialogResult to OK, which closes a form shown as a modal dialog.
                            if (Equals(args.UpdatedBookmark.BookmarkFullHashId, this.SelectedBookmark?.BookmarkFullHashId))
                            {
                                this.DialogResult = DialogResult.OK;
                            }                            
                        }

                    }
                    else
                    {
                        this.UpdateItemsAndPreserveEditedProperties(args.UpdatedBookmark);
                        secondaryUpdateNeeded = false;
                    }                   
                }

                if ((updateType & BookmarkUpdate.BOOKMARK_LOADED_BY_HASH) != 0 && singleBookmarkMode)
                {
                    if (args.UpdatedBookmark != null)
                    {
                        // Results for any other hash are ignored.
                        if (Equals(singleBookmarkHash, args.UpdatedBookmark.BookmarkFullHashId))
                        {
                            this.singleBookmark = args.UpdatedBookmark;
                            this.UpdateBookmarkProperties(singleBookmark);
                        }
                    }
                    else
                    {
                        XtraMessageBox.Show(this, "Bookmark with id '" + singleBookmarkHash + "' was not found.", "Failed to load bookmark", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }

                if (secondaryUpdateNeeded)
                {
                    // Items are replaced inside grid.PreserveSelection(), and the properties are
                    // then refreshed from whatever SelectedBookmark is afterwards.
                    using (grid.PreserveSelection())
                    {
                        grid.Items = GetItemsListForGrid();
                    }

                    if (!singleBookmarkMode)
                    {
                        this.UpdateBookmarkProperties(this.SelectedBookmark);
                    }
                }

                if (updateControls)
                {
                    // BookmarksAvailable is compared with true, so a null value counts as
                    // unavailable.
                    this.controlsEnabled = ParentController.BookmarksAvailable == true && !ParentController.Busy;
                    EnableControls();
                }
            });
        }

        /// <summary>
        /// Preview mode has no visible grid, so the spinner over the properties pane is used there;
        /// other modes use the grid's own spinner.
        /// </summary>
        private void ShowSpinner(bool visible)
        {
            if (singleBookmarkMode && previewMode)
            {
                spinnerLoading.Visible = visible;
            } 
            else
            {
                grid.SpinnerVisible = visible;
            }
        }

        /// <summary>
        /// Keeps unsaved edits when the selected bookmark itself was updated. For example, if the
        /// stored label is "Report" and the box holds "Report 2", keepTitle is "Report 2" and
        /// survives the reload. If the box holds "Report ", it trims to the stored label, so
        /// keepTitle is null and the reloaded label is shown. The description is compared without
        /// trimming.
        /// </summary>
        private void UpdateItemsAndPreserveEditedProperties(IBookmark updatedBookmark)
        {
            string keepTitle = null;
            string keepDescription = null;
            IBookmark bookmark = SelectedBookmark;
            if (bookmark != null && updatedBookmark != null &&
                Equals(updatedBookmark.BookmarkFullHashId, bookmark.BookmarkFullHashId))
            {
                keepTitle = textBoxTitle.Text.Trim().Equals(bookmark.Label) ?
                    null : textBoxTitle.Text;
                keepDescription = textBoxDescription.Text.Equals(bookmark.Description) ?
                    null : textBoxDescription.Text;
            }
            using (grid.PreserveSelection())
            {
                grid.Items = GetItemsListForGrid();
            }
            this.UpdateBookmarkProperties(this.SelectedBookmark, keepTitle, keepDescription);
        }

        /// <summary>
        /// Recomputed by Update from the controller's BookmarksAvailable and Busy state, and read
        /// by every enable and validation method.
        /// </summary>
        private bool controlsEnabled = true;

        private void EnableControls()
        {
            groupBoxProperties.Enabled = controlsEnabled;
            EnableBookmarkProperties();
        }

        /// <summary>
        /// Open, Delete and Share are only visible in list mode, and editing is allowed only
        /// outside preview mode with controls enabled and a bookmark selected.
        /// </summary>
        private void EnableBookmarkProperties()
        {
            IBookmark bkmrk = this.SelectedBookmark;
            bool enable = !previewMode && controlsEnabled && bkmrk != null;
            buttonOpen.Visible = !singleBookmarkMode;
            buttonDelete.Visible = !singleBookmarkMode;
            bool enableShare = enableShareFeature && !singleBookmarkMode;
            buttonShare.Visible = enableShare;
            if (!enableShare)
            {
                HideShareInfo();
            }
            buttonOpen.Enabled = enable;
            buttonDelete.Enabled = enable;
            // The && stops before reading BookmarkFullHashId when enable is false, and enable is
            // false whenever bkmrk is null.
            buttonShare.Enabled = enable && !string.IsNullOrEmpty(bkmrk.BookmarkFullHashId);
            textBoxTitle.Enabled = enable;
            textBoxDescription.Enabled = enable;
            ValidateBookmarkPropertiesAndEnableSave();
        }

        private void grid_SelectionChanged(object sender, EventArgs e)
        {
            if (singleBookmarkMode)
            {
                // Selection change not allowed in single bookmark mode.
                return;
            }
            this.UpdateBookmarkProperties(this.SelectedBookmark);
            this.EnableBookmarkProperties();
        }

        /// <summary>
        /// The order matters: suppress the change handlers, write both boxes, validate once, then
        /// lift the suppression. A non-null title or description overrides the bookmark's own
        /// value.
        /// </summary>
        private void UpdateBookmarkProperties(IBookmark bookmark,
            string title = null, string description = null)
        {
            this.supressPropertiesChanges = true;
            textBoxTitle.Text = title ?? (bookmark?.Label ?? string.Empty);
            textBoxDescription.Text = description ?? (bookmark?.Description ?? string.Empty);
            this.ValidateBookmarkPropertiesAndEnableSave();
            this.supressPropertiesChanges = false;
            ShowThumbnail(bookmark);
        }

        private void ShowThumbnail(IBookmark bookmark)
        {
            // Does nothing when there is no bookmark or it has no image, so the image box is left
            // as it was.
            if (bookmark?.Image != null)
            {
                BookmarkUtilities.ShowThumbnail(imageBox, bookmark.Image);
            }
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            IBookmark bkmrk = this.SelectedBookmark;
            BookmarkMgmtController controller = this.ParentController;
            if (bkmrk == null || controller == null)
            {
                return;
            }
            // Restoring is delegated entirely to the controller; this form is not closed here.
            controller.RestoreBookmark(bkmrk);
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            IBookmark bkmrk = this.SelectedBookmark;
            BookmarkMgmtController controller = this.ParentController;
            if (bkmrk == null || controller == null)
            {
                return;
            }

            // Long labels are shortened to 40 characters plus an ellipsis so the confirmation text
            // stays readable.
            var label = bkmrk.Label.TrimWithEllipsis(BOOKMARK_LABEL_MAX_LEN_IN_CONFIRMATION);
            var confirmationResult = XtraMessageBox.Show(
                this,
                "Are you sure you want to delete the bookmark \"" + label + "\" ?",
                "Confirm deletion",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);

           
            if (confirmationResult == DialogResult.Yes)
            {
                controller.RemoveBookmark(bkmrk);
            }
        }

        /// <summary>
        /// If there are stored single-bookmark warnings, the user must answer Yes to continue. In
        /// preview mode the bookmark is restored with callbacks; otherwise the edited title and
        /// description are written into the bookmark and sent to the controller.
        /// </summary>
        private void buttonConfirm_Click(object sender, EventArgs e)
        {
            IBookmark bkmrk = this.SelectedBookmark;
            BookmarkMgmtController controller = this.ParentController;
            IList<IErrorMessage> warnings = singleBookmarkMessages;
            if (bkmrk == null || controller == null)
            {
                return;
            }

            if (warnings != null && warnings.Count > 0)
            {
                if (XtraMessageBox.Show(
                    string.Join(Environment.NewLine, warnings.Select(m => m.Message)) +
                    Environment.NewLine +
                    "Continue?",
                    "You've got warnings",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    return;
                }
            }

            if (previewMode)
            {
                // The success callback closes the form with OK through UIThreadInvoke, and the
                // failure callback adds the exception to the error label on the UI thread.
                controller.RestoreBookmark(bkmrk, (bm) =>
                {
                    this.UIThreadInvoke(() =>
                    {
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                    });
                },
                (bm, ex) =>
                {
                    this.UIThread(() =>
                    {
                        var ecnt = this.errorMessageController;
                        if (ecnt == null)
                        {
                            return;
                        }
                        ecnt.AddError(ex);
                    });
                });
                return;
            }

            // The bookmark object is changed in place before the controller is called. The title
            // is trimmed and the description is not, which matches how ValidateBookmarkProperties
            // compares them.
            bkmrk.Label = textBoxTitle.Text.Trim();
            bkmrk.Description = textBoxDescription.Text;
            controller.UpdateBookmarkMetadata(bkmrk);
        }

        /// <summary>
        /// In preview mode Save needs only a loaded bookmark; otherwise the edits must be valid and
        /// changed. Single-bookmark errors and disabled controls override both cases.
        /// </summary>
        private void ValidateBookmarkPropertiesAndEnableSave()
        {
            bool allValid = false;

            if (previewMode)
            {
                allValid = this.SelectedBookmark != null;
            } 
            else
            {
                allValid = this.ValidateBookmarkProperties();
            }

            if (singleBookmarkMode && singleBookmarkHasErrors)
            {
                allValid = false;
            }

            buttonConfirm.Enabled = this.controlsEnabled && allValid;
        }

        /// <summary>
        /// Returns true only when the title is non-empty after trimming, does not duplicate another
        /// grid item's label, and something counts as changed. For example, with grid labels "A"
        /// and "B" and "A" selected, typing "B " trims to "B" and shows the warning; typing "A"
        /// with an unchanged description is not a change, so it returns false.
        /// </summary>
        private bool ValidateBookmarkProperties()
        {
            bool valid = true, changed = false, duplicateLabel = false;            
            IBookmark bookmark = this.SelectedBookmark;
            if (bookmark != null)
            {
                string newLabel = textBoxTitle.Text.Trim();
                if (string.IsNullOrEmpty(newLabel))
                {
                    valid = false;
                }
                // A null result from this cast skips the duplicate check; the list built by
                // GetItemsListForGrid passes the cast.
                var items = grid.Items as IEnumerable<BookmarkGridWrapper>;
                changed = !Equals(newLabel, bookmark.Label) ||
                    !Equals(textBoxDescription.Text, bookmark.Description);

                if (singleBookmarkMode)
                {
                    if (singleBookmark != null)
                    {
                        // In single mode a change is always assumed, so Save can be enabled
                        // without edits, and the edited bookmark is excluded from the duplicate
                        // check.
                        items = items?.Where(b => b?.Bookmark != singleBookmark);
                        if (bookmark == singleBookmark)
                        {
                            // Editing existing bookmarks
                            changed = true;
                        }
                    } 
                    else
                    {
                        // Adding new bookmark
                        changed = true;
                    }
                }
                else
                {
                    items = items?.Where(b => b?.Bookmark != bookmark);
                }

                // Labels are compared exactly, with case counting, against the trimmed new title.
                duplicateLabel = items != null &&
                    items.Any(b => Equals(b.Bookmark?.Label , newLabel));

                if (duplicateLabel)
                {
                    valid = false;
                }
            }
            // The red warning is tied only to duplicates; an empty title disables Save without
            // showing any message.
            labelWarning.Visible = duplicateLabel;

            return valid && changed;
        }

        private void textBoxTitle_TextChanged(object sender, EventArgs e)
        {
            // Returns early while UpdateBookmarkProperties is writing the text, which validates
            // once itself.
            if (this.supressPropertiesChanges)
            {
                return;
            }
            this.ValidateBookmarkPropertiesAndEnableSave();
        }

        private void textBoxDescription_TextChanged(object sender, EventArgs e)
        {
            if (this.supressPropertiesChanges)
            {
                return;
            }
            this.ValidateBookmarkPropertiesAndEnableSave();

        }

        private void buttonShare_Click(object sender, EventArgs e)
        {
            IBookmark bkmrk = this.SelectedBookmark;
            if (bkmrk == null)
            {
                return;
            }

            // Starts from the configured app URL, keeps its existing query parameters, adds or
            // replaces a bookmark parameter with the hash, and re-encodes the query.
            UriBuilder uriBuilder = new UriBuilder(GetAppURL());

            var queryString = HttpUtility.ParseQueryString(uriBuilder.Query);
            queryString["bookmark"] = bkmrk.BookmarkFullHashId;
            uriBuilder.Query = queryString.ToString();

            GuiUtils.CopyTextToClipboard(uriBuilder.ToString());

            ShowShareInfo();
        }

        private string GetAppURL()
        {
            return AppConfigProvider.AppURL;
        }

        private void ShowShareInfo()
        {
            // Stop then Start restarts the countdown, so a second click keeps the label up for
            // another full 2000 ms.
            shareInfoTimer.Stop();
            shareInfoTimer.Start();
            labelShareInfo.Visible = true;
        }

        private void HideShareInfo()
        {
            shareInfoTimer.Stop();
            labelShareInfo.Visible = false;
        }

        /// <summary>
        /// Converts the collection of <see cref="IBookmark"/> instances
        /// to a list of <see cref="BookmarkGridWrapper"/> objects that can
        /// be used for display.
        /// </summary>
        private IList<BookmarkGridWrapper> GetItemsListForGrid()
        {
            // Builds fresh wrappers on each call from the controller's bookmarks, filtered by
            // BookmarkCategories.
            return ParentController
                .GetBookmarks(this.BookmarkCategories)
                .Select(x => new BookmarkGridWrapper(x))
                .ToList();
        }

        /// <summary>
        /// Custom sorter (because we're sorting by Date Added and Date Modified, but strings
        /// </summary>        
        private int? grid_Sort(object gridItem1, object gridItem2, string fieldName)
        {
            // Compares the underlying DateTime values instead of the formatted "d" strings shown
            // in the column.
            if (String.Equals(fieldName, nameof(BookmarkGridWrapper.CreationTimeLabel)) &&
                gridItem1 is BookmarkGridWrapper && gridItem2 is BookmarkGridWrapper)
            {
                return DateTime.Compare(
                    (gridItem1 as BookmarkGridWrapper).Bookmark.CreationTime,
                    (gridItem2 as BookmarkGridWrapper).Bookmark.CreationTime);
            }
            if (String.Equals(fieldName, nameof(BookmarkGridWrapper.ModifiedTimeLabel)) &&
                gridItem1 is BookmarkGridWrapper modified1 && gridItem2 is BookmarkGridWrapper modified2)
            {
                // Nullable.Compare ranks a missing modification time before any actual time.
                return Nullable.Compare(modified1.Bookmark.ModifiedTime, modified2.Bookmark.ModifiedTime);
            }

            //If we return null, means no custom sorter is required
            return null;
        }
    }
}
