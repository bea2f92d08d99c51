/*
 * Hosts the export preview. The constructor picks a request, and when the form is first shown that
 * request goes to an ExportInitController. The controller's completion result is marshalled back
 * to the UI thread, where it is used to build, reuse or remove one tab per export track. Each tab
 * holds an ExportTabControl whose preview loads lazily the first time the tab is selected, and the
 * handleSelectedTabChanged flag suppresses selection events while tabs are rebuilt or removed in
 * code. For identifier-list exports, the side list control starts new requests and is disabled
 * while any tab is writing a file. Closing the form disposes the controller and every tab control.
 */
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.Common;
using NorveRel.Export;
using TorleNex.Common;
using TorleNex.ErrorMessageController;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using LandaNor.ExportEngine.UI;
using LandaNor.ExportEngine.UI.Controls;
using Garvanor.Export;
using Garvanor.IoC;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Garvanor.Forms.Export
{
    [Description("Displays a preview of the data to be exported and allows user to change export options.")]
    public partial class ExportForm : XtraForm
    {
        /// <summary>
        /// Runs the asynchronous initialisation. Its CompletionHandler is hooked in
        /// ExportForm_Shown, and it is disposed when the form closes.
        /// </summary>
        private readonly ExportInitController initController;
        /// <summary>
        /// This button is never added to the form's controls. It is assigned as CancelButton, and
        /// its Click closes the form.
        /// </summary>
        private readonly System.Windows.Forms.Button closeButton = new Button();
        /// <summary>
        /// Name of the tab to reselect after the tabs are rebuilt. It may contain spaces, which
        /// SetSelectedTab strips before matching, and it is null when no tab exists.
        /// </summary>
        private string selectedTabName;
        private readonly IntervalD exportIntervalBounds;
        private readonly bool showInternalIds;
        /// <summary>
        /// Pages whose initial preview has already been requested, so LoadTab calls
        /// LoadInitialPreview at most once per page.
        /// </summary>
        private readonly HashSet<XtraTabPage> loadedTabs;
        public bool isIdListSearch = false;
        /// <summary>
        /// Tabs with a file export in progress during an identifier-list search. While this set is
        /// non-empty, the identifier list controls stay disabled.
        /// </summary>
        private readonly ICollection<ExportTabControl> exportToFileTabs;
        private readonly IErrorMessageController errorMessageController;
        /// <summary>
        /// False while tab pages are added, removed or selected in code, so that
        /// SelectedPageChanged does not load tabs in the middle of those changes.
        /// </summary>
        private bool handleSelectedTabChanged = true;
        private readonly IExportUiFactory exportUiFactory;

        public ExportForm()
        {
            InitializeComponent();

            // Errors are shown through the hyperlink label that spans the bottom row of the
            // layout.
            errorMessageController = new ErrorMessageController(new DevExpressHyperLinkLabel(hyperlinkLabelControlErrors), this, true)
            {
                DisplaySingleErrorInGrid = false,
                ShowAdvancedCheckbox = true,
                ShowHideAndCloseButton = true
            };

            initController = new ExportInitController();
            // The IoC container is skipped in the designer, so there initController stays unwired
            // and exportUiFactory stays null.
            if (!GuiUtils.IsDesignMode(this))
            {
                Hades.AutoWire(initController);
                exportUiFactory = Hades.Get<IExportUiFactory>();
                
            }
            showInternalIds = Properties.Settings.Default.ShowInternalIds;
            loadedTabs = new HashSet<XtraTabPage>();
            exportToFileTabs = new HashSet<ExportTabControl>();
            closeButton.Click += (sender, e) => Close();
            CancelButton = closeButton;
        }

        /// <summary>
        /// Picks the first matching source in this order: map, map set, identifier list,
        /// pre-resolved elements, BLAST HSPs; anything else throws. InitializeComponent subscribed
        /// ExportForm_Shown first, so the Shown handlers added here run after it, and the
        /// completion handler is in place before the request starts.
        /// </summary>
        public ExportForm(ExportInitRequest request) : this()
        {
            if (request.MapId.IsValid)
            {
                labelExportSubject.Text = request.MapSetName + " - " + request.MapName;
                // Only map requests set the bounds. For every other source exportIntervalBounds
                // stays null when it is passed to each tab.
                exportIntervalBounds = request.MapBounds;
                HideIdListControl();
                ShowHideMapSetNameLabel(true);
                selectedTabName = request.SelectedTrackName;
                Shown += (s, e) => InitRequest(request);
            }
            else if (request.MapSetId != NumId.INVALID_ID && !string.IsNullOrEmpty(request.MapSetName))
            {
                labelExportSubject.Text = request.MapSetName;
                HideIdListControl();
                ShowHideMapSetNameLabel(true);
                selectedTabName = request.SelectedTrackName;
                Shown += (s, e) => InitRequest(request);
            }
            else if (request.Identifiers != null)
            {
                exportIdListControl.IdentifierList = request.Identifiers;
                exportIdListControl.SelectedSubjectTypes = request.SubjectTypes;
                isIdListSearch = true;
                ShowHideMapSetNameLabel(false);
                // With an empty list nothing runs on show. The user fills the list and starts
                // resolution through ResolveIdsRequested.
                if (request.Identifiers.Count > 0)
                    Shown += (s, e) => ExecuteIdListExport(request.Identifiers);
            }
            else if (request.ResolvedElementsBySubjectType != null)
            {
                HideIdListControl();
                ShowHideMapSetNameLabel(false);
                Shown += (s, e) => InitRequest(request);
            }
            else if(request.UserData != null && request.SourceType == ExportSourceType.BLAST_HSPS)
            {
                HideIdListControl();
                ShowHideMapSetNameLabel(false);
                labelExportSubject.Text = "Real-time BLAST";
                selectedTabName = "Real-time BLAST";
                Shown += (s, e) => InitRequest(request);
            }
            else
            {
                throw new InvalidOperationException("Invalid export init request.");
            }
        }

        private void InitRequest(ExportInitRequest request)
        {
            // The spinner stays visible until InitControllerOriginExportRequestTabsChanged hides
            // it or resolution is cancelled.
            ShowHideSpinner(true);
            initController.BeginInitRequest(request, this);
        }

        private void ShowHideSpinner(bool visible)
        {
            if (visible)
            {
                // Centres the spinner over the tab control using integer division. For example, a
                // tab width of 1061 and a spinner width of 156 give 530 - 78 = 452, so X = 212 +
                // 452 = 664.
                var left = tabControlTrackModels.Width / 2 - spinner.Width / 2;
                var top = tabControlTrackModels.Height / 2 - spinner.Height / 2;
                spinner.Location = new System.Drawing.Point(tabControlTrackModels.Location.X + left, tabControlTrackModels.Location.Y + top);
                spinner.Visible = true;
                spinner.BringToFront();
            }
            else
            {
                spinner.Visible = false;
                spinner.SendToBack();
            }
        }

        private void InitControllerExportRequestTabsChanged(ExportInitRequest req, ExportInitResults results)
        {
            // The completion event may be raised off the UI thread, so the tab updates are
            // marshalled onto it.
            this.UIThread(() => InitControllerOriginExportRequestTabsChanged(results));
        }

        private void InitControllerOriginExportRequestTabsChanged(ExportInitResults results)
        {
            handleSelectedTabChanged = false;
            if (results.Exceptions != null)
                errorMessageController.AddErrors(results.Exceptions.Select(ex => (IErrorMessage)new SimpleErrorMessage(ex.Message, ex.ToString(), ErrorSeverity.Error)));
            // When the result has no tabs, the existing pages are left untouched and only the
            // errors and the spinner are updated.
            if (results.Tabs != null && results.Tabs.Count > 0)
            {
                // Iterate through tabs in session and remove any that don't currently exist 
                // including those that exist by default (e.g. Maps, Genes)
                var uniqueTabs = new LinkedSet<ExportPreviewTab>(results.Tabs);
                if (tabControlTrackModels.TabPages.Count > 0)
                {
                    var tabsToRemove = new List<XtraTabPage>();
                    foreach (XtraTabPage tabPage in tabControlTrackModels.TabPages)
                    {
                        // Page names are the tab names with spaces removed, so "Real-time BLAST"
                        // is stored as "Real-timeBLAST"; the comparison strips spaces from the tab
                        // name first.
                        var exportTab = uniqueTabs.FirstOrDefault(t => t.Name.Replace(" ", string.Empty).Equals(tabPage.Name));
                        if (exportTab == null)
                        {
                            tabsToRemove.Add(tabPage);
                        }
                    }

                    // Removal happens after the loop because removing pages while enumerating
                    // TabPages would change the collection under the enumerator.
                    foreach (var tabPage in tabsToRemove)
                    {
                        DisposeTab(tabPage);
                    }
                }

                //Handle the rest of the tabs from the service
                foreach (var exportTab in uniqueTabs)
                {
                    // Existing pages are matched by Text, which keeps the original name with its
                    // spaces.
                    var tabPage = tabControlTrackModels.TabPages.FirstOrDefault(tp => tp.Text.Equals(exportTab.Name));
                    ExportTabControl tabControl;
                    if (tabPage == null)
                    {
                        var tabName = exportTab.Name.Replace(" ", string.Empty);
                        tabPage = tabControlTrackModels.TabPages.Add(exportTab.Name);
                        tabControl = new ExportTabControl();
                        tabControl.Dock = DockStyle.Fill;
                        
                        tabPage.Name = tabName;
                        tabPage.Controls.Add(tabControl);
                    }
                    else
                    {
                        // A reused page that has no ExportTabControl is skipped rather than
                        // rebuilt.
                        tabControl = tabPage.Controls.OfType<ExportTabControl>().FirstOrDefault();
                        if (tabControl == null) continue;
                    }

                    // New tabs and reused tabs are both re-initialised with the latest result.
                    tabControl.Init(exportTab, showInternalIds, exportIntervalBounds, 
                                    Hades.Get<IExportUiFactory>(), Hades.Get<ExportManager>());

                    if(isIdListSearch)
                    {
                        tabControl.ExportToFileCancelled += ExportTabControl_ExportToFileCancelled;
                        tabControl.ExportToFileStarted += ExportTabControl_ExportToFileStarted;
                        tabControl.ExportToFileFinished += ExportTabControl_ExportToFileFinished;
                    }    
                }

                // Tells the identifier list that resolution has ended. The list is hidden for
                // every source except identifier lists.
                if (exportIdListControl.Visible)
                    exportIdListControl.IdsResolved();

                // This runs while selection events are suppressed, so SetSelectedTab loads the
                // chosen tab itself.
                SetSelectedTab(selectedTabName);
            }

            handleSelectedTabChanged = true;
            ShowHideSpinner(false);
        }

        /// <summary>
        /// Example: when two tabs start exports, the set holds two entries and the list stays
        /// disabled. It is re-enabled only once the second one finishes or is cancelled.
        /// </summary>
        private void ExportTabControl_ExportToFileFinished(object sender, EventArgs e)
        {
            if (!isIdListSearch) return;
            exportToFileTabs.Remove(sender as ExportTabControl);
            if (exportToFileTabs.Count == 0)
                exportIdListControl.EnableDisbaleControls(true);
        }

        private void ExportTabControl_ExportToFileStarted(object sender, EventArgs e)
        {
            if (!isIdListSearch) return;
            // The set is a HashSet, so repeated starts from the same tab count only once.
            exportToFileTabs.Add(sender as ExportTabControl);
            exportIdListControl.EnableDisbaleControls(false);
        }

        private void ExportTabControl_ExportToFileCancelled(object sender, EventArgs e)
        {
            if (!isIdListSearch) return;
            exportToFileTabs.Remove(sender as ExportTabControl);
            if (exportToFileTabs.Count == 0)
                exportIdListControl.EnableDisbaleControls(true);
        }

        /// <summary>
        /// Performs resource clean-up upon form close.
        /// </summary>
        private void DisposeResources()
        {
            // Pages are disposed without being removed, because removing them inside this foreach
            // would modify TabPages while it is being enumerated.
            initController?.Dispose();
            foreach (XtraTabPage tabPage in tabControlTrackModels.TabPages)
                DisposeTab(tabPage, false);
        }

        private void DisposeTab(XtraTabPage tabPage, bool removeTab = true)
        {
            // Removing the selected page changes the selection, and this flag stops that change
            // from loading the next page.
            handleSelectedTabChanged = false;
            var control = tabPage.Controls.OfType<ExportTabControl>().FirstOrDefault();
            // A page without an ExportTabControl is neither disposed nor removed.
            if (control == null)
            {
                handleSelectedTabChanged = true;
                return;
            }

            control.Dispose();
            if (removeTab)
                tabControlTrackModels.TabPages.Remove(tabPage);
            handleSelectedTabChanged = true;
        }

        private void ShowHideMapSetNameLabel(bool show)
        {
            if (show)
            {
                tableLayoutMain.RowStyles[0].SizeType = System.Windows.Forms.SizeType.AutoSize;
                labelExportSubject.Visible = true;
            }
            else
            {
                // Hiding the subject label collapses the first row to a fixed height of one pixel
                // instead of auto-sizing it.
                tableLayoutMain.RowStyles[0].SizeType = System.Windows.Forms.SizeType.Absolute;
                tableLayoutMain.RowStyles[0].Height = 1;
                labelExportSubject.Visible = false;
                labelExportSubject.Text = string.Empty;
                labelExportSubject.Hide();
            }
        }

        private void HideIdListControl()
        {
            exportIdListControl.Visible = false;
        }

        private void exportIdListControl_ResolveIdsRequested(object sender, EventArgs e)
        {
            ExecuteIdListExport(exportIdListControl.IdentifierList);
        }

        private void ExecuteIdListExport(ICollection<string> identifiers)
        {
            // Tab controls stay disabled while the identifiers resolve; cancelling re-enables
            // them.
            InitRequest(new ExportInitRequest(identifiers, exportIdListControl.SelectedSubjectTypes));
            EnableDisableTabControls(false);
        }

        private void exportIdListControl_ResolveIdsCancelled(object sender, EventArgs e)
        {
            initController.CancelTask();
            ShowHideSpinner(false);
            EnableDisableTabControls(true);
        }

        /// <summary>
        /// Enables or disables all export tab controls.
        /// </summary>
        /// <param name="enabled"></param>
        private void EnableDisableTabControls(bool enabled)
        {
            foreach (XtraTabPage tabControl in tabControlTrackModels.TabPages)
            {
                // Only the first control of each page is checked, and pages where that control is
                // not an ExportTabControl are skipped.
                var control = tabControl.Controls[0] as ExportTabControl;
                control?.EnableDisableControls(enabled);
            }
        }

        #region Tab handling
        private void tabControlTrackModels_SelectedPageChanged(object sender, TabPageChangedEventArgs e)
        {
            if (!handleSelectedTabChanged) return;
            // Records the page name without spaces, so a later rebuild reselects this tab.
            selectedTabName = e.Page.Name;
            LoadTab(e.Page);
        }

        private void SetSelectedTab(string tabName)
        {
            // Handle selection of MAP track or set last selected track
            if (!string.IsNullOrEmpty(tabName))
            {
                // tabName can contain spaces, as a track name from a request does, so the spaces
                // are stripped to match the page names.
                var tabPage = tabControlTrackModels.TabPages.FirstOrDefault(t => t.Name.Equals(tabName.Replace(" ", string.Empty)));
                if (tabPage != null)
                {
                    tabControlTrackModels.SelectedTabPage = tabPage;
                    selectedTabName = tabName;
                    LoadTab(tabPage);
                    return;
                }
            }

            // Default to first tab (i.e. MAPS tab)
            var defaultTabPage = tabControlTrackModels.TabPages.FirstOrDefault();
            if (defaultTabPage != null)
            {
                tabControlTrackModels.SelectedTabPage = defaultTabPage;
                selectedTabName = defaultTabPage.Name;
                LoadTab(defaultTabPage);
            }
            else selectedTabName = null;
        }

        /// <summary>
        /// Loads a tab's preview the first time it is shown. The early returns leave pages without
        /// an ExportTabControl, and missing-names tabs, unloaded.
        /// </summary>
        private void LoadTab(XtraTabPage tabPage)
        {
            if (tabPage.Controls.Count == 0) return;

            var exportTabControl = tabPage.Controls[0] as ExportTabControl;
            if (exportTabControl == null) return;

            // The missing names tab is initialized by user on demand, don't load it here
            if (exportTabControl.IsMissingNamesMode) return;

            // Ensure tab is only loaded once
            if (loadedTabs.Contains(tabPage)) return;

            loadedTabs.Add(tabPage);
            exportTabControl.LoadInitialPreview();
        }
        #endregion

        private void ExportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            DisposeResources();
        }

        private void ExportForm_Shown(object sender, EventArgs e)
        {
            // Because this is the first Shown handler, it runs before any request-starting handler
            // that the request constructor added.
            initController.CompletionHandler += InitControllerExportRequestTabsChanged;            
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
