/*
 * Hosts a tabbed search dialog in which each tab page carries a control implementing
 * ISearchResultView. The form implements that interface itself by passing each call on to those
 * controls. Callers route a search subject or a saved result through ActivateTab or
 * DisplaySearchResult, which select the first matching tab and remember the tab, the view and the
 * result. Because this can happen before the form is visible, the Shown handler reapplies the
 * remembered tab and ends the load timing. The restore-session control's StateRestored event turns
 * automatic searching back on and replays the remembered result on the remembered view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using System.Windows.Forms;
using NorveRel.Search;
using NorveRel.Session;
using Qualara.Common;
using Garvanor.Controls;
using Qualara.GUI;

namespace Garvanor.Forms.Search
{
    using MapStage = Garvanor.Controls.MapStage;
    /// <summary>
    /// Form for Searching for markers and annotations
    /// To use, create an instance or register one in Hades and assign props from
    /// InitialSearch or RestoreSearch.
    /// </summary>
    public class SearchForm : DevExpress.XtraEditors.XtraForm, ISearchResultView
    {
        /// <summary>
        /// Page index to select once the form is shown; -1 means none was requested. It is set by
        /// ActivateTabWhere and bounds-checked in SearchForm_Shown.
        /// </summary>
        private int tabToSelect;
        /// <summary>
        /// View matched by the last successful ActivateTabWhere, kept so StateRestored can hand it
        /// the saved result.
        /// </summary>
        private ISearchResultView viewToActivate;
        /// <summary>
        /// Result saved by DisplaySearchResult; it is replayed only once the session state has been
        /// restored.
        /// </summary>
        private ISearchResult resultToDisplay;

        /// <summary>
        /// Logger object for this class
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        /// <summary>
        /// Timing started in the constructor outside design mode, then ended and cleared in
        /// SearchForm_Shown.
        /// </summary>
        private PerformanceTracker loadTracker;

        /// <summary>
        /// Don't use. Required for designer 
        /// </summary>
        public SearchForm()
        {
            // Runs only the designer setup, so no logger, map stage or auto-search changes are
            // applied.
            InitializeComponent();
        }

        /// <summary>
        /// The preferred ctor
        /// </summary>
        /// <param name="mbc"></param>
        public SearchForm(LandaNor.MapBrowserControl mbc, MapStage ms)
        {
            // Pending-selection state is reset first, so a fresh form has no tab, view or result
            // queued.
            tabToSelect = -1;
            viewToActivate = null;
            resultToDisplay = null;
            if (mbc == null)
            {
                throw new ArgumentNullException("mbc");
            }
            if (ms == null)
            {
                throw new ArgumentNullException("ms");
            }
            InitializeComponent();
            if (!GuiUtils.IsDesignMode(this))
            {
                Logger = IoC.Hades.Get<ISessionLogger>(this);
                loadTracker = SessionLogger.TrackPerformance(Logger, GetType().Name, "Load");
                IoC.Hades.ConfigureFeatures(tabControl);
            }
            // Only these three controls receive the map stage here.
            markerQtlSearchControl.Initialize(ms);
            annotationSearchControl.Initialize(ms);
            qtlSearchTabControl.Initialize(ms);
            // The loop covers every view on every tab page, including the Map Set page that starts
            // hidden. It overrides the AutoSearch = true values set in InitializeComponent, which
            // has already run.
            foreach(ISearchResultView view in GetSearchResultViews())
            {
                view.AutoSearch = false; // will delay until form is shown
                Control c = view as Control;
                if (c != null)
                {
                    c.HelpRequested += control_HelpRequested;
                }
            }
        }

        #region Form Event Handlers

        /// <summary>
        /// Form event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Form event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabPageMarker_Enter(object sender, EventArgs e)
        {
            tabPageMarker.Select();
        }

        /// <summary>
        /// Form event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabPageAnnot_Enter(object sender, EventArgs e)
        {
            tabPageAnnot.Select();
        }

        /// <summary>
        /// Form event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonHelp_Click(object sender, EventArgs e)
        {
            ShowHelp();
        }

        /// <summary>
        /// Form event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="hlpevent"></param>
        private void control_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            ShowHelp();
            // The tab control, the form and each view all subscribe to this handler, so marking
            // the event handled stops a parent from opening the help a second time.
            hlpevent.Handled = true;
        }

        /// <summary>
        /// Display the contextual help
        /// </summary>
        private void ShowHelp()
        {
            // Falls back to the form's own page unless the selected tab's view supplies a
            // non-empty anchor.
            string helpPage = HelpAnchor;
            if (tabControl.SelectedTabPageIndex >= 0)
            {
                // Only the first ISearchResultView on the selected page is consulted.
                ISearchResultView view = tabControl.TabPages[tabControl.SelectedTabPageIndex].Controls.OfType<ISearchResultView>().FirstOrDefault();
                if (view != null)
                {
                    string subPage = view.HelpAnchor;
                    if (!string.IsNullOrEmpty(subPage))
                    {
                        helpPage = subPage;
                    }
                }
            }
            // Example: with no view anchor, this opens HelpNamespace + "/Search.html".
            Help.ShowHelp(this, helpProvider.HelpNamespace + "/" + helpPage);
        }

        #endregion

        #region Implement ISearchResultView

        /// <summary>
        /// Check if one of our views can handle the search result
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool CanDisplaySearchResult(ISearchResult result)
        {
            // Any stops at the first view that accepts the result, and it returns false if there
            // are no views.
            return GetSearchResultViews().Any(view => view.CanDisplaySearchResult(result));
        }

        /// <summary>
        /// Check if one of our views can handle the search request
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        public bool CanSearchSubject(SearchSubject subject)
        {
            return GetSearchResultViews().Any(view => view.CanSearchSubject(subject));
        }

        /// <summary>
        /// Will be called when a restored session needs to re-execute the search.
        /// We should pass this call on to the view that needs it. Then, after the
        /// user takes appropriate action on the result we display.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool DisplaySearchResult(ISearchResult result)
        {
            // The tab is selected now, but the result is only stored here. It is displayed later
            // by restoreSessionControl_StateRestored through the view saved in viewToActivate.
            if (ActivateTabWhere(v => v.CanDisplaySearchResult(result)))
            {
                resultToDisplay = result;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Will be called when an action needs to spawn a search.
        /// We should pass this call on to the view that needs it.
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        public bool ActivateTab(SearchSubject subject)
        {
            // Only selects the tab and records it; no search is started here.
            return ActivateTabWhere(v => v.CanSearchSubject(subject));
        }

        /// <summary>
        /// Apply a predicate to all the available views to select a tab page
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        private bool ActivateTabWhere(Func<ISearchResultView, bool> predicate)
        {
            // Tabs are scanned in collection order and controls in page order, so the first match
            // wins and later matches are ignored.
            foreach (XtraTabPage tab in tabControl.TabPages)
            {
                foreach (ISearchResultView view in tab.Controls.OfType<ISearchResultView>())
                {
                    if (predicate(view))
                    {
                        // The selection is applied at once and also stored, because a selection
                        // made before the form is shown is reapplied by SearchForm_Shown.
                        tabControl.SelectedTabPageIndex = tab.TabIndex;
                        // we might be called before the view shows, so save this to be selected on form shown
                        tabToSelect = tab.TabIndex;
                        // also save this view for when state is restored
                        viewToActivate = view;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Simple utility routine
        /// </summary>
        /// <returns></returns>
        private IEnumerable<ISearchResultView> GetSearchResultViews()
        {
            // Lazily flattens all pages' views, so each enumeration reads the tab pages as they
            // are at that moment.
            return tabControl.TabPages.SelectMany(tab => tab.Controls.OfType<ISearchResultView>());
        }

        /// <summary>
        /// Interesting, ISearchResultBaseView doesn't define this, we do.
        /// </summary>
        /// <param name="result"></param>
        public void UpdateResults(ISearchResult result)
        {
           // no-op
        }

        /// <summary>
        /// Interesting, ISearchResultBaseView doesn't define this, we do.
        /// </summary>
        public void DisplaySearchCancelled()
        {
            // no-op
        }

        public bool AutoSearch { get; set; }

        /// <summary>
        /// Re-enables auto search on every view that the constructor turned off, then replays any
        /// result queued by DisplaySearchResult.
        /// </summary>
        private void restoreSessionControl_StateRestored(object sender, EventArgs e)
        {
            foreach (ISearchResultView view in GetSearchResultViews())
            {
                view.AutoSearch = true;
            }
            // Both fields are set together only by a successful DisplaySearchResult, so a bare
            // ActivateTab call replays nothing.
            if (viewToActivate != null && resultToDisplay != null)
                // because the data is loaded in the background for MapBrowserControl
                viewToActivate.DisplaySearchResult(resultToDisplay);
        }

        /// <summary>
        /// HTML page to link to help on this screen
        /// </summary>
        public string HelpAnchor
        {
            // Default help page used by ShowHelp when the active view gives no anchor of its own.
            get { return "Search.html"; }
        }

        public bool Busy { get; set; }

        #endregion

        #region Private methods

        private void SearchForm_Shown(object sender, EventArgs e)
        {
            // Skips the step when nothing was queued (-1) or the stored index is out of range.
            if (tabToSelect >= 0 && tabToSelect < tabControl.TabPages.Count)
            {
                // Needed because the Map Set page starts with PageVisible false, and selecting a
                // hidden page would leave it unseen.
                tabControl.TabPages[tabToSelect].PageVisible = true;
                tabControl.SelectedTabPageIndex = tabToSelect;
            }
            SessionLogger.EndTrackPerformance(Logger, loadTracker);
            // Clearing the field means the tracker passed to EndTrackPerformance is not ended a
            // second time through this field.
            loadTracker = null;
            // Runs after the form is shown so the button uses the tab control's final width.
            // SizeChanged repeats it on later resizes.
            PlaceHelpButton();
        }

        private void SearchForm_SizeChanged(object sender, EventArgs e)
        {
            PlaceHelpButton();
        }

        private void PlaceHelpButton()
        {
            // buttonHelp sits directly on the form, outside layoutForm, so it is pinned by hand at
            // the right of the tab header. Example: with tabControl.Right 1000 and width 24, Left
            // = 974.
            buttonHelp.Left = tabControl.Right - buttonHelp.Width - 2;
        }

        #endregion

        #region Designer

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Holds the five search pages; their order decides which view wins in ActivateTabWhere.
        /// </summary>
        private DevExpress.XtraTab.XtraTabControl tabControl;
        private DevExpress.XtraTab.XtraTabPage tabPageMarker;
        private DevExpress.XtraTab.XtraTabPage tabPageAnnot;
        private DevExpress.XtraEditors.SimpleButton buttonOK;
        private Garvanor.Controls.Search.MarkerSearchControl markerQtlSearchControl;
        private Garvanor.Controls.Search.AnnotationSearchControl annotationSearchControl;
        /// <summary>
        /// Hidden control whose StateRestored event drives restoreSessionControl_StateRestored.
        /// </summary>
        private Qualara.GUI.RestoreSessionControl restoreSessionControl;
        private DevExpress.XtraEditors.SimpleButton buttonHelp;
        private System.Windows.Forms.HelpProvider helpProvider;
        private DevExpress.XtraTab.XtraTabPage tabPageMap;
        private Garvanor.Controls.Search.MapSearchControl mapSearchControl1;
        private DevExpress.XtraTab.XtraTabPage tabPageQtl;
        private Garvanor.Controls.Search.QtlSearchTabControl qtlSearchTabControl;
        private System.Windows.Forms.TableLayoutPanel layoutForm;
        /// <summary>
        /// Starts hidden and becomes visible only when SearchForm_Shown selects it.
        /// </summary>
        private DevExpress.XtraTab.XtraTabPage tabPageMapSet;
        private Garvanor.Controls.Search.MapSetSearchControl mapSetSearchControl;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes only the components container here; base.Dispose is called in every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Garvanor.Forms.Search.SearchForm));
            this.tabControl = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageMarker = new DevExpress.XtraTab.XtraTabPage();
            this.markerQtlSearchControl = new Garvanor.Controls.Search.MarkerSearchControl();
            this.tabPageAnnot = new DevExpress.XtraTab.XtraTabPage();
            this.annotationSearchControl = new Garvanor.Controls.Search.AnnotationSearchControl();
            this.tabPageQtl = new DevExpress.XtraTab.XtraTabPage();
            this.qtlSearchTabControl = new Garvanor.Controls.Search.QtlSearchTabControl();
            this.tabPageMap = new DevExpress.XtraTab.XtraTabPage();
            this.mapSearchControl1 = new Garvanor.Controls.Search.MapSearchControl();
            this.tabPageMapSet = new DevExpress.XtraTab.XtraTabPage();
            this.mapSetSearchControl = new Garvanor.Controls.Search.MapSetSearchControl();
            this.buttonOK = new DevExpress.XtraEditors.SimpleButton();
            this.restoreSessionControl = new Qualara.GUI.RestoreSessionControl();
            this.buttonHelp = new DevExpress.XtraEditors.SimpleButton();
            this.helpProvider = new System.Windows.Forms.HelpProvider();
            this.layoutForm = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabPageMarker.SuspendLayout();
            this.tabPageAnnot.SuspendLayout();
            this.tabPageQtl.SuspendLayout();
            this.tabPageMap.SuspendLayout();
            this.tabPageMapSet.SuspendLayout();
            this.layoutForm.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(8, 8);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = this.tabPageMarker;
            this.helpProvider.SetShowHelp(this.tabControl, true);
            this.tabControl.Size = new System.Drawing.Size(992, 684);
            this.tabControl.TabIndex = 0;
            this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageMarker,
            this.tabPageAnnot,
            this.tabPageQtl,
            this.tabPageMap,
            this.tabPageMapSet});
            this.tabControl.HelpRequested += new HelpEventHandler(control_HelpRequested);
            // 
            // tabPageMarker
            // 
            this.tabPageMarker.Controls.Add(this.markerQtlSearchControl);
            this.tabPageMarker.Name = "tabPageMarker";
            this.tabPageMarker.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMarker.Size = new System.Drawing.Size(986, 656);
            this.tabPageMarker.Text = "Marker";
            this.tabPageMarker.Enter += new System.EventHandler(this.tabPageMarker_Enter);
            // 
            // markerQtlSearchControl
            // 
            this.markerQtlSearchControl.Appearance.ForeColor = System.Drawing.Color.Black;
            this.markerQtlSearchControl.Appearance.Options.UseForeColor = true;
            this.markerQtlSearchControl.AutoSearch = true;
            this.markerQtlSearchControl.AutoSize = true;
            this.markerQtlSearchControl.Busy = false;
            this.markerQtlSearchControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.markerQtlSearchControl.Location = new System.Drawing.Point(3, 3);
            this.markerQtlSearchControl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.markerQtlSearchControl.Name = "markerQtlSearchControl";
            this.markerQtlSearchControl.Size = new System.Drawing.Size(980, 650);
            this.markerQtlSearchControl.TabIndex = 0;
            // 
            // tabPageAnnot
            // 
            this.tabPageAnnot.Controls.Add(this.annotationSearchControl);
            this.helpProvider.SetHelpKeyword(this.tabPageAnnot, "AnnotationSearch.html");
            this.helpProvider.SetHelpNavigator(this.tabPageAnnot, System.Windows.Forms.HelpNavigator.Topic);
            this.tabPageAnnot.Name = "tabPageAnnot";
            this.tabPageAnnot.Padding = new System.Windows.Forms.Padding(3);
            this.helpProvider.SetShowHelp(this.tabPageAnnot, true);
            this.tabPageAnnot.Size = new System.Drawing.Size(986, 656);
            this.tabPageAnnot.Text = "Annotation";
            this.tabPageAnnot.Enter += new System.EventHandler(this.tabPageAnnot_Enter);
            // 
            // annotationSearchControl
            // 
            this.annotationSearchControl.Appearance.ForeColor = System.Drawing.Color.Black;
            this.annotationSearchControl.Appearance.Options.UseForeColor = true;
            this.annotationSearchControl.AutoSearch = true;
            this.annotationSearchControl.Busy = false;
            this.annotationSearchControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.annotationSearchControl.Location = new System.Drawing.Point(3, 3);
            this.annotationSearchControl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.annotationSearchControl.Name = "annotationSearchControl";
            this.annotationSearchControl.Size = new System.Drawing.Size(980, 650);
            this.annotationSearchControl.TabIndex = 0;
            // 
            // tabPageQtl
            // 
            this.tabPageQtl.Controls.Add(this.qtlSearchTabControl);
            this.tabPageQtl.Name = "tabPageQtl";
            this.tabPageQtl.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageQtl.Size = new System.Drawing.Size(986, 656);
            this.tabPageQtl.Text = "QTL";
            // 
            // qtlSearchTabControl
            // 
            this.qtlSearchTabControl.Appearance.ForeColor = System.Drawing.Color.Black;
            this.qtlSearchTabControl.Appearance.Options.UseForeColor = true;
            this.qtlSearchTabControl.AutoSearch = true;
            this.qtlSearchTabControl.AutoSize = true;
            this.qtlSearchTabControl.Busy = false;
            this.qtlSearchTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.qtlSearchTabControl.Location = new System.Drawing.Point(3, 3);
            this.qtlSearchTabControl.Margin = new System.Windows.Forms.Padding(4);
            this.qtlSearchTabControl.Name = "qtlSearchTabControl";
            this.qtlSearchTabControl.Size = new System.Drawing.Size(980, 650);
            this.qtlSearchTabControl.TabIndex = 0;
            // 
            // tabPageMap
            // 
            this.tabPageMap.Controls.Add(this.mapSearchControl1);
            this.tabPageMap.Name = "tabPageMap";
            this.tabPageMap.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMap.Size = new System.Drawing.Size(986, 656);
            this.tabPageMap.Text = "Map";
            // 
            // mapSearchControl1
            // 
            this.mapSearchControl1.AutoSearch = false;
            this.mapSearchControl1.BackColor = System.Drawing.Color.Transparent;
            this.mapSearchControl1.Busy = false;
            this.mapSearchControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mapSearchControl1.ForeColor = System.Drawing.Color.Black;
            this.mapSearchControl1.Location = new System.Drawing.Point(3, 3);
            this.mapSearchControl1.Margin = new System.Windows.Forms.Padding(4);
            this.mapSearchControl1.Name = "mapSearchControl1";
            this.mapSearchControl1.Size = new System.Drawing.Size(980, 650);
            this.mapSearchControl1.TabIndex = 0;
            // 
            // tabPageMapSet
            // 
            this.tabPageMapSet.Controls.Add(this.mapSetSearchControl);
            this.tabPageMapSet.Name = "tabPageMapSet";
            this.tabPageMapSet.PageVisible = false;
            this.tabPageMapSet.Size = new System.Drawing.Size(986, 656);
            this.tabPageMapSet.Text = "Map Set";
            // 
            // mapSetSearchControl
            // 
            this.mapSetSearchControl.AutoSearch = true;
            this.mapSetSearchControl.Busy = false;
            this.mapSetSearchControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mapSetSearchControl.Location = new System.Drawing.Point(0, 0);
            this.mapSetSearchControl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.mapSetSearchControl.Name = "mapSetSearchControl";
            this.mapSetSearchControl.Size = new System.Drawing.Size(986, 656);
            this.mapSetSearchControl.TabIndex = 0;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(466, 698);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "Close";
            // 
            // restoreSessionControl
            // 
            this.restoreSessionControl.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.restoreSessionControl.IsHidden = true;
            this.restoreSessionControl.Location = new System.Drawing.Point(19, 695);
            this.restoreSessionControl.Margin = new System.Windows.Forms.Padding(8, 4, 8, 4);
            this.restoreSessionControl.Name = "restoreSessionControl";
            this.restoreSessionControl.SaveFromRoot = true;
            this.restoreSessionControl.Size = new System.Drawing.Size(277, 23);
            this.restoreSessionControl.TabIndex = 2;
            this.restoreSessionControl.StateRestored += new System.EventHandler(this.restoreSessionControl_StateRestored);
            // 
            // buttonHelp
            // 
            this.buttonHelp.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonHelp.ImageOptions.Image = global::Garvanor.Properties.Resources.Help;
            this.buttonHelp.Location = new System.Drawing.Point(970, 7);
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Size = new System.Drawing.Size(24, 24);
            this.buttonHelp.TabIndex = 3;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // helpProvider
            // 
            this.helpProvider.HelpNamespace = global::Garvanor.Properties.Settings.Default.HelpUrl;
            // 
            // layoutForm
            // 
            this.layoutForm.ColumnCount = 1;
            this.layoutForm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutForm.Controls.Add(this.buttonOK, 0, 1);
            this.layoutForm.Controls.Add(this.tabControl, 0, 0);
            this.layoutForm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutForm.Location = new System.Drawing.Point(0, 0);
            this.layoutForm.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.layoutForm.Name = "layoutForm";
            this.layoutForm.Padding = new System.Windows.Forms.Padding(5);
            this.layoutForm.RowCount = 2;
            this.layoutForm.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutForm.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutForm.Size = new System.Drawing.Size(1008, 729);
            this.layoutForm.TabIndex = 4;
            // 
            // SearchForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(1008, 729);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.layoutForm);
            this.Controls.Add(this.restoreSessionControl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(600, 600);
            this.Name = "SearchForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Search";
            this.Load += new System.EventHandler(this.SearchForm_Load);
            this.Shown += new System.EventHandler(this.SearchForm_Shown);
            this.SizeChanged += new System.EventHandler(this.SearchForm_SizeChanged);
            this.HelpRequested += new HelpEventHandler(control_HelpRequested);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabPageMarker.ResumeLayout(false);
            this.tabPageMarker.PerformLayout();
            this.tabPageAnnot.ResumeLayout(false);
            this.tabPageQtl.ResumeLayout(false);
            this.tabPageQtl.PerformLayout();
            this.tabPageMap.ResumeLayout(false);
            this.tabPageMapSet.ResumeLayout(false);
            this.layoutForm.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion
    }
}
