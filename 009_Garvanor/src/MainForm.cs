using System;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using Qualara;
using LandaNor.EngineLib;
using NorveRel.Session;
using Garvanor.Controls;
using Garvanor.Controls.Bookmarks;
using Garvanor.Elements.Connector;
using Garvanor.Elements.Tracks;
using Garvanor.Files;
using Garvanor.Forms;
using Garvanor.Forms.Export;
using Garvanor.Forms.ExternalFile;
using Garvanor.Forms.Search;
using Garvanor.Forms.Tools;
using Garvanor.IoC;

namespace Garvanor
{
	/// <summary>
	/// The main window: the map browser on the left, and the map-align, multi-map, SNP and QTL
	/// tabs on the right. The open window is reachable through the static members, which the
	/// program's controls, elements and forms call from any thread.
	/// </summary>
	public partial class MainForm : XtraForm
	{
		private static readonly ManualResetEvent instanceReady = new ManualResetEvent(false);

		/// <summary>The open main window, or null before it is created.</summary>
		public static MainForm MainFormInstance { get; private set; }

		/// <summary>
		/// Set by a caller that ends the program (sign-out, update) so that closing skips the
		/// exit confirmation.
		/// </summary>
		public bool ForceExit { get; set; }

		public MainForm()
		{
			MainFormInstance = this;
			InitializeComponent();
			CreateParts();
			// the stage zooms and connects as the Settings form saved it
			Properties.Settings settings = Properties.Settings.Default;
			AbstractBaseElement.IsMouseWheelSpeedSensitive = settings.UseWheelSpeed;
			AbstractBaseElement.SetWheelZoomIncrement(settings.WheelZoomIncrement, settings.UseWheelSpeed);
			AbstractBaseElement.SetDClickZoomIncrement(settings.DClickZoomIncrement);
			mapStage.ConnectNeighborsOnly = settings.ConnectNeighbors;
			Hades.ConfigureMenuBar(barMainMenu);
			var bookmarks = Hades.Get<BookmarkMgmtController>();
			bookmarks.RegisterHost(mapStage);
			bookmarks.RegisterHost(MultiMapStage);
			var bookmarkMenu = new BookmarkMenuBuilder(barSubItemBookmarks.ItemLinks, this);
			bookmarkMenu.ChangeActiveHost(mapStage);
			// the menu makes and lists the bookmarks of the stage on the tab shown
			tabControlMain.SelectedPageChanged += (s, e) =>
			{
				bookmarkMenu.ChangeActiveHost(e.Page == tabPageMultiMap ? MultiMapStage : mapStage);
				bookmarkMenu.UpdateBookmarksMenu();
			};
			bookmarks.AttachView(bookmarkMenu);
			// a closed window's stages restore no bookmarks, and its menu lists none
			Disposed += (s, e) => { bookmarks.UnregisterHost(mapStage); bookmarks.UnregisterHost(MultiMapStage); if (bookmarkMenu.ParentController == bookmarks) bookmarks.DetachView(bookmarkMenu); };
		}

		/// <summary>
		/// Blocks until the main window exists and has its handle, so that the caller can invoke
		/// on its thread.
		/// </summary>
		public static MainForm WaitForInstance()
		{
			instanceReady.WaitOne();
			return MainFormInstance;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			instanceReady.Set();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!ForceExit && e.CloseReason == CloseReason.UserClosing && Properties.Settings.Default.ConfirmExit
				&& MessageBox.Show(this, "Do you want to exit Garvanor?", "Garvanor", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				e.Cancel = true;
			}
			base.OnFormClosing(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			if (MainFormInstance == this)
			{
				instanceReady.Reset();
				MainFormInstance = null;
			}
		}

		/// <summary>Shows the text in the status bar; does nothing while no main window is open.</summary>
		public static void SetStatusText(string text)
		{
			MainForm form = MainFormInstance;
			if (form == null || form.IsDisposed)
				return;
			form.UIThread(() => form.statusLabel.Text = text ?? string.Empty);
		}

		/// <summary>A message box over the main window.</summary>
		public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(MainFormInstance, text, caption, buttons, icon);
		}

		/// <summary>A short notice beside the status bar, such as a change of the server connection.</summary>
		public void ShowSignalToolTip(string text)
		{
			this.UIThread(() => toolTip.Show(text, statusStrip, 0, -statusStrip.Height * 2, 5000));
		}

		/// <summary>Checks the line-connectors button and shows the connectors between the maps.</summary>
		public void ShowLineConnectors(bool show)
		{
			this.UIThread(() => buttonLineConnectors.Checked = show);
		}

		/// <summary>Checks the ribbons button once a synteny ribbon is shown on the stage.</summary>
		public void EnableRibbonsVisibility()
		{
			this.UIThread(() => buttonRibbons.Checked = true);
		}

		/// <summary>Keeps the horizontal-view button in step with the stage's selection mode.</summary>
		public void SetHorizontalViewButtonCheckedState(bool isChecked)
		{
			this.UIThread(() => buttonHorizontalView.Checked = isChecked);
		}

		/// <summary>
		/// Names the licensee in the window's title, and the license type unless it is permanent.
		/// </summary>
		public void SetWindowTitle(LicenseInfo license)
		{
			string title = "Garvanor";
			if (license != null)
			{
				string company = license[LicenseInfo.EnumLicenseInfo.General_CompanyName];
				if (!string.IsNullOrEmpty(company))
					title += " - " + company;
				if (license.LicenseType != LicenseInfo.EnumLicenseType.Permanent)
					title += " (" + license.LicenseType + ")";
			}
			this.UIThread(() => Text = title);
		}

		#region Tabs

		private static void SelectTab(Func<MainForm, DevExpress.XtraTab.XtraTabPage> page)
		{
			MainForm form = MainFormInstance;
			if (form == null)
				return;
			form.UIThread(() => form.tabControlMain.SelectedTabPage = page(form));
		}

		public static void ActivateMapAlignTab() => SelectTab(f => f.tabPageMapAlign);

		public static void ActivateMultiMapTab() => SelectTab(f => f.tabPageMultiMap);

		public static void ActivateSnpTab() => SelectTab(f => f.tabPageSnp);

		/// <summary>Selects the QTL tab; showSearch also shows its QTL search form, synced with the tab's studies.</summary>
		public static void ActivateQtlTab(bool showSearch)
		{
			SelectTab(f => f.tabPageQtl);
			MainForm form = MainFormInstance;
			if (showSearch && form != null)
				form.UIThread(() => form.qtlGraphControl?.ActivateSearch(new Garvanor.Controls.SearchArgs(Garvanor.Controls.SearchArgs.SearchMode.SyncWithExistingSearch)));
		}

		public static bool IsQtlTabActive()
		{
			MainForm form = MainFormInstance;
			return form != null && form.tabControlMain.SelectedTabPage == form.tabPageQtl;
		}

		#endregion

		#region Menu

		private void barButtonSearch_ItemClick(object sender, ItemClickEventArgs e)
		{
			using (var form = new SearchForm(mapBrowserControl, mapStage))
				form.ShowDialog(this);
		}

		private void barButtonTraitOntologyBrowser_ItemClick(object sender, ItemClickEventArgs e)
		{
			Hades.Get<TraitOntologyBrowserFormLauncher>().Show(null, this);
		}

		private void barButtonOpenFile_ItemClick(object sender, ItemClickEventArgs e)
		{
			GarvanorFileSourceForm.ShowOpenFileDialog(parent: this);
		}

		private void barButtonFileManager_ItemClick(object sender, ItemClickEventArgs e)
		{
			using (var form = new ExternalFileManagerForm(Hades.Get<ExternalFileManager>()))
				form.ShowDialog(this);
		}

		private void barButtonExportTasks_ItemClick(object sender, ItemClickEventArgs e)
		{
			using (var form = new ExportToFileTasksForm())
				form.ShowDialog(this);
		}

		private void barButtonExportMarkerDetails_ItemClick(object sender, ItemClickEventArgs e)
		{
			using (var form = new ExportMarkerDetailsToolForm())
				form.ShowDialog(this);
		}

		private void barButtonSettings_ItemClick(object sender, ItemClickEventArgs e)
		{
			using (var form = new SettingsForm())
				form.ShowDialog(this);
		}

		private void barButtonAbout_ItemClick(object sender, ItemClickEventArgs e)
		{
			using (var form = new AboutForm())
				form.ShowDialog(this);
		}

		private void barButtonExit_ItemClick(object sender, ItemClickEventArgs e)
		{
			Close();
		}

		#endregion

		#region Toolbar

		private void buttonHorizontalView_CheckedChanged(object sender, EventArgs e)
		{
			mapStage.SetHorizontalViewSelectionMode(buttonHorizontalView.Checked);
		}

		private void buttonLineConnectors_CheckedChanged(object sender, EventArgs e)
		{
			ConnectorElement.RenderOrNot = buttonLineConnectors.Checked;
			mapStage.Invalidate();
		}

		private void buttonRibbons_CheckedChanged(object sender, EventArgs e)
		{
			SyntenyTrack.RIBBONS_ARE_VISIBLE = buttonRibbons.Checked;
			mapStage.RefreshShownConnectors(true);
		}

		#endregion
	}
}
