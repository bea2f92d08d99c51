/*
 * Shows a modal settings dialog that copies saved preferences and some live static state into its
 * controls, then writes the controls back when OK is pressed. The constructor looks up optional
 * services, fills most controls from the settings object and hides the tabs and buttons whose
 * services are missing. The Load handler fills the dropdowns, and btnOK_Click stores every value,
 * pushes the changes into the running map and element classes, and ends with a single Save.
 * Several handlers (transparency, skin, spinner style, neighbor connectors) apply their change at
 * once, before OK. A background task fills a static list of settings-storage types that every
 * instance shares, and the delete-all-settings action waits for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Qualara;
using Qualara.Threading;

namespace Garvanor.Forms {
	using Qualara.Common;
	using Qualara.Exceptions;
	using Qualara.GUI;
	using Qualara.IO;
	using Qualara.Cache.Object;
	using Qualara.Config;

	using NorveRel.Sequence;
	using NorveRel;

	using NorveRel.UserSettings;
	using NorveRel.Session;
	using NorveRel.Config;
	using NorveRel.CommonModels;

	using TorleNex.Common;

	using TorleNex.DevEx;
	using EvtaTo.Auth;
	using EvtaTo.Admin;

	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Controls;
	using DevExpress.LookAndFeel;
	using DevExpress.Skins;
	using DevExpress.XtraTab;

	using LandaNor.EngineLib;

	using Garvanor.Controls.Db;
	using Garvanor.Elements;
	using Garvanor.Elements.Connector;
	using Garvanor.Elements.Tracks;
	using Garvanor.Elements.TrackPanels;
	using Garvanor.IoC;
	using Garvanor.Tracks.Bed;

	public class SettingsForm : XtraForm {
		/// <summary>
		/// Guards the start of the type search and the later wait on it, so the delete action
		/// cannot read the list while this form's search is still filling it.
		/// </summary>
		private static readonly object typesWithUserSettingsLock = new object();
		/// <summary>
		/// Stays null until a background search finishes, and is shared by every instance of the
		/// form.
		/// </summary>
		private static IList<Type> typesWithUserSettings = null;
		private readonly TransparentSpinnerOverlay spinner;
		/// <summary>
		/// Stays null when the list was already filled at construction, and then the delete action
		/// does not wait.
		/// </summary>
		private System.Threading.Tasks.Task typesWithUserSettingsTask;

		/// <summary>
		/// The service properties are hidden from designer serialization so InitializeComponent
		/// never sets them; the constructor fills them.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CredentialsManager CredentialsManager { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ConnectionGroupManager ConnectionGroupManager { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ICachingSequenceDao CachingSequenceDao { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public LineBuffer LineBuffer { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DiskBackedCache DiskBackedCache { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IAuthClient AuthClient { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ISessionLogger Logger { get; set; }

		/// <summary>
		/// Feature name checked with a default of false; only when it is on are the server cache
		/// button and the latency subscription set up.
		/// </summary>
		public const string SERVER_ADMIN_FEATURE = "AllowServerAdmin";

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		private WebManageCacheDao ManageCacheDao { get; set; }

		public SettingsForm() {
			this.InitializeComponent();
			// InitializeComponent adds the debug tab, and removing it here keeps the latency
			// sliders and the stored-control-settings button out of the dialog.
			this.tabControlMain.TabPages.Remove(this.tabPageDebug);
			typesWithUserSettingsTask = null;
			// Started this early so the search has likely finished by the time the
			// delete-all-settings button can be clicked.
			FindTypesWithUserSettings();
			spinner = panelSpinnerPreview.CreateSpinnerOverlay(this);
			GuiUtils.ConfigureLargeSpinner(spinner);
			spinner.DoubleBuffered = true;
			spinner.Visible = true;

			// Any of these lookups may give null, and each later use of these services checks for
			// that first.
			CredentialsManager = Hades.TryGet<CredentialsManager>(this);
			ConnectionGroupManager = Hades.TryGet<ConnectionGroupManager>(this);
			CachingSequenceDao = Hades.TryGet<ICachingSequenceDao>(this);
			LineBuffer = Hades.TryGet<LineBuffer>(this);
			DiskBackedCache = Hades.TryGet<DiskBackedCache>(this);
			AuthClient = Hades.TryGet<IAuthClient>(this);
			ManageCacheDao = Hades.TryGet<WebManageCacheDao>(this);

			// The bindings keep the number labels in step with the two trackbars, so the saved
			// values set below show up in the labels as well.
			labelWheelZoom.DataBindings.Add("Text", trackBarWheelIncrement, "Value");
			labelDClickZoom.DataBindings.Add("Text", trackBarDClick, "Value");

			Properties.Settings settings = Properties.Settings.Default;
			spinner.Style = settings.SpinnerStyle;
			checkAAAdding.Checked = settings.AutoArrangeAddingPlate;
			checkAAClosing.Checked = settings.AutoArrangeClosingPlate;
			checkConnectNeighbors.Checked = settings.ConnectNeighbors;
			checkPrefetchLinks.Checked = settings.PrefetchAvailableLinks;

			trackBarWheelIncrement.Value = settings.WheelZoomIncrement;
			trackBarDClick.Value = settings.DClickZoomIncrement;
			checkClearType.Checked = settings.UseClearType;
			trackBarTransparency.Value = settings.ConnectorTransparency;
			chkUseWheel.Checked = AbstractBaseElement.IsMouseWheelSpeedSensitive;
			// The box shows as checked if either the saved setting or the running program's flag
			// is on.
			checkMultipleInstances.Checked = settings.AllowMultipleInstances || Program.AllowMultipleInstances;
			checkSplash.Checked = settings.ShowSplashScreen;
			checkConfirmExit.Checked = settings.ConfirmExit;

			this.checkAutoPin.Checked = settings.AutoPinPlates;
			this.checkAnnotTrackQualityMarks.Checked = settings.ShowAnnotationTrackQualityMarks_fast;
			checkQtlNames.Checked = QtlElement.ShowName;
			this.checkAnnotPreview.Checked = settings.ShowAnnotationPreview;
			this.checkQuanitativePreview.Checked = settings.ShowQuantitativePreview;
			// Formats without group separators; setting the text runs
			// textBoxMaxAnnots_TextChanged, which records it as the last accepted value.
			this.textBoxMaxAnnots.Text = settings.MaxAnnotationsInPreview.ToString(CultureInfo.InvariantCulture);
			this.checkBoxSyntenyAutoColor.Checked = settings.AutoColorSyntenyTrackElements;
			this.checkEditShowInternalIds.Checked = settings.ShowInternalIds;
			checkDynamicallyScaleBedGraphValues.Checked = settings.DynamicallyScaleBedGraphValues;

			// Index 0 is the "Always" item and 1 is "Mouseover", by their order in
			// InitializeComponent; btnOK_Click reads the EditValue string instead.
			this.radioGroupOrf.SelectedIndex = settings.AlwaysShowOrf ? 0 : 1;

			// The same test as the early return in btnClearDiskCache_Click: either cache is enough
			// to enable the button.
			btnClearDiskCache.Enabled = (CachingSequenceDao != null && CachingSequenceDao.Cache != null) || (DiskBackedCache != null);

			// With no client, or a disabled one, the auth tab is removed and no token handler is
			// attached.
			if(AuthClient == null || !AuthClient.Enabled) {
				tabControlMain.TabPages.Remove(tabPageAuth);
			} else {
				AuthClient.AccessTokenUpdated += AuthClient_AccessTokenUpdated;
				UpdateAuthInfo();
			}

			if(Hades.IsFeatureEnabled(SERVER_ADMIN_FEATURE, false)) {
				if(ConnectionGroupManager != null) {
					ConnectionGroupManager.ActiveLatencyChanged += ConnectionGroupManager_ActiveLatencyChanged;
				}
				buttonServerCache.Visible = true;
				// Sets the initial enabled state; each ActiveLatencyChanged event reads
				// availability again.
				ToggleCacheButton();
			} else {
				buttonServerCache.Visible = false;
			}

			this.FormClosed += this_FormClosed;
		}

		/// <summary>
		/// The handler detaches itself and the latency and token subscriptions so the closed form is
		/// not kept alive or called again.
		/// </summary>
		private void this_FormClosed(object sender, FormClosedEventArgs e) {
			this.FormClosed -= this_FormClosed;
			if(AuthClient != null) {
				AuthClient.AccessTokenUpdated -= AuthClient_AccessTokenUpdated;
			}
			if(ConnectionGroupManager != null) {
				ConnectionGroupManager.ActiveLatencyChanged -= ConnectionGroupManager_ActiveLatencyChanged;
			}
		}

		private void AuthClient_AccessTokenUpdated() {
			// Marshalled with UIThreadInvoke in case the token event is raised off the UI thread,
			// since UpdateAuthInfo writes to controls.
			this.UIThreadInvoke(UpdateAuthInfo);
		}

		private void ConnectionGroupManager_ActiveLatencyChanged(object sender, EventArgs e) {
			ToggleCacheButton();
		}

		/// <summary>
		/// Availability is read from the service each time rather than remembered.
		/// </summary>
		private void ToggleCacheButton() {
			buttonServerCache.Enabled = ManageCacheDao != null && ManageCacheDao.IsAvailable;
		}

		/// <summary>
		/// The outer null check skips the lock once the list exists; the list itself is only
		/// assigned when the task ends.
		/// </summary>
		private void FindTypesWithUserSettings() {
			if(typesWithUserSettings == null) {
				lock(typesWithUserSettingsLock) {
					if(typesWithUserSettings == null)
						typesWithUserSettingsTask = System.Threading.Tasks.Task.Factory.StartNew(() => {
							// Searches three assemblies: this form's, the one that holds
							// JsvIsolatedStorageUserSettingsDao, and the one that declares
							// IUserSettingsStorage.
							typesWithUserSettings = typeof(IUserSettingsStorage).GetAllSubclasses(false, null, typeof(SettingsForm).Assembly, typeof(EvtaTo.UserSettings.JsvIsolatedStorageUserSettingsDao).Assembly, typeof(IUserSettingsStorage).Assembly)
									.ToList();
						});
				}
			}
		}

		private void SettingsForm_Load(object sender, EventArgs e) {
			foreach(SkinContainer skin in SkinManager.Default.Skins) {
				comboBoxSkins.Properties.Items.Add(skin.SkinName);
			}
			// Selecting the current skin also runs comboBoxSkins_SelectedIndexChanged if the index
			// changes, which applies the same skin again.
			if(comboBoxSkins.Items.Count > 0) {
				comboBoxSkins.SelectedItem = UserLookAndFeel.Default.SkinName;
			}

			var quantComboItems = this.comboBoxQuantDisplayMode.Properties.Items;
			// BeginUpdate and EndUpdate batch the item additions into one refresh.
			quantComboItems.BeginUpdate();
			foreach(var eachMode in DisplayModeUtils.BEDGRAPH_DISPLAY_MODES) {
				quantComboItems.Add(new DropdownItem(DisplayModeUtils.GetLabel(eachMode), eachMode));
			}
			quantComboItems.EndUpdate();

			// FirstOrDefault gives null when the saved style matches no listed mode; the combo
			// then has no selection and btnOK_Click leaves QuantTrackStyle unchanged.
			this.comboBoxQuantDisplayMode.SelectedItem = quantComboItems.OfType<DropdownItem>().FirstOrDefault(di => Equals(Properties.Settings.Default.QuantTrackStyle, di.Value));

			UpdateMemoryLabel();

			this.labelConnectionRestartWarning.Visible = false;
			if(CredentialsManager != null) {
				// With a credentials manager, the database picker is shown, and the API picker
				// only when at least one "API" credential exists; otherwise only the
				// connection-group controls are shown.
				ShowConnectionControls(true, CredentialsManager.GetUserCredentials("API").Count > 0, false);
			} else {
				ShowConnectionControls(false, false, true);
			}

			// Track panel options
			foreach(var value in Enum.GetValues(typeof(TrackPanelStyle))) {
				this.comboBoxTrackPanel.Properties.Items.Add(value);
			}
			// If a default lookup throws, the combo keeps no selection, and btnOK_Click skips null
			// selections, so the stored style stays as it was.
			try {
				comboBoxTrackPanel.SelectedItem = TrackPanelUtils.GetDefaultStyle();
			} catch {
			}
			foreach(var value in Enum.GetValues(typeof(TrackLabelPlacementStyle))) {
				this.comboBoxTrackLabelPlacement.Properties.Items.Add(value);
			}
			try {
				comboBoxTrackLabelPlacement.SelectedItem = TrackPanelUtils.GetDefaultLabelPlacementStyle();
			} catch {
			}
			foreach(var value in Enum.GetValues(typeof(TrackLabelInfoStyle))) {
				this.comboBoxTrackLabelInfo.Properties.Items.Add(value);
			}
			try {
				comboBoxTrackLabelInfo.SelectedItem = TrackPanelUtils.GetDefaultLabelInfoStyle();
			} catch {
			}

			// Spinner styles dropdown
			foreach(var value in Enum.GetValues(typeof(TransparentSpinnerStyle))) {
				// Custom is left out of the list, so the user can only pick one of the built-in
				// styles.
				if((TransparentSpinnerStyle)value != TransparentSpinnerStyle.Custom)
					this.dropdownSpinnerStyle.Properties.Items.Add(value);
			}
			// Setting the selection runs dropdownSpinnerStyle_SelectedIndexChanged, which applies
			// the style to the preview spinner.
			try {
				this.dropdownSpinnerStyle.SelectedItem = Properties.Settings.Default.SpinnerStyle;
			} catch {

			}
		}

		/// <summary>
		/// The API picker needs both flags, so hiding the database picker hides it too. The details
		/// panel also needs Advanced to be checked, and the apply button is always hidden here.
		/// </summary>
		private void ShowConnectionControls(bool dbVisible, bool apiVisible, bool groupVisible) {
			this.labelDbConnection.Visible = dbVisible;
			this.dbSelectionControl.Visible = dbVisible;

			this.apiSelectionControl.Visible = this.labelApiConnection.Visible = dbVisible & apiVisible;

			labelConnection.Visible = groupVisible;
			connectionControl.Visible = groupVisible;
			checkBoxConnAdvanced.Visible = groupVisible;
			connectionGroupDetailsControl.Visible = groupVisible && checkBoxConnAdvanced.Checked;
			buttonApplyConnChanges.Visible = false;
			ShowHideConnectionWarningLabel();
		}

		/// <summary>
		/// btnOK has DialogResult OK, so the form closes after this runs. Cancel runs none of it,
		/// and settings already changed live by the immediate handlers are not reverted.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e) {
			Properties.Settings settings = Properties.Settings.Default;

			// The two branches match the control sets chosen in the Load handler: credential
			// pickers or connection groups.
			if(CredentialsManager != null) {
				ConnectionCredentials connCreds = SetDefaultConnection(this.dbSelectionControl);
				ConnectionCredentials apiCreds = SetDefaultConnection(this.apiSelectionControl);

				// An empty database selection keeps the old DbConnectionKey, but an empty API
				// selection clears ApiConnectionKey to an empty string.
				if(connCreds != null) {
					settings.DbConnectionKey = connCreds.Name;
				}

				settings.ApiConnectionKey = (apiCreds == null ? string.Empty : apiCreds.Name);
			} else if(ConnectionGroupManager != null) {
				// Pending edits in the details panel are applied before the chosen group is read.
				connectionGroupDetailsControl.ApplyChanges();
				string selectedGroupName = connectionControl.SelectedGroupName;
				if(selectedGroupName != null) {
					// The ?. makes a missing current group compare as null, so a selected name
					// always triggers SelectGroup in that case.
					if(!Equals(ConnectionGroupManager.SelectedGroup?.GroupName, selectedGroupName)) {
						ConnectionGroupManager.SelectGroup(selectedGroupName);
					}
				}
				var prefsDao = Hades.TryGet<IResourceConfigPrefsDao>(this);
				if(prefsDao != null) {
					// The stream is flushed before ToString so all of the written preferences are
					// in the stored string.
					using(var stream = new StringStream()) {
						prefsDao.SavePrefs(stream, ConnectionGroupManager.Preferences);
						stream.Flush();
						settings.ConnectionGroupPreferences = stream.ToString();
					}
				}
			}

			settings.AutoArrangeAddingPlate = checkAAAdding.Checked;
			settings.AutoArrangeClosingPlate = checkAAClosing.Checked;
			settings.WheelZoomIncrement = trackBarWheelIncrement.Value;
			settings.DClickZoomIncrement = trackBarDClick.Value;
			var connectNeighbors = checkConnectNeighbors.Checked;
			settings.ConnectNeighbors = connectNeighbors;
			if(MainForm.MapStage.ConnectNeighborsOnly != connectNeighbors) {
				MainForm.MapStage.ConnectNeighborsOnly = connectNeighbors;
			}
			settings.PrefetchAvailableLinks = checkPrefetchLinks.Checked;
			// The checkbox value is written to the setting and the static flag, and that flag then
			// feeds SetWheelZoomIncrement.
			AbstractBaseElement.IsMouseWheelSpeedSensitive = settings.UseWheelSpeed = this.chkUseWheel.Checked;
			AbstractBaseElement.SetWheelZoomIncrement(trackBarWheelIncrement.Value, AbstractBaseElement.IsMouseWheelSpeedSensitive);
			AbstractBaseElement.SetDClickZoomIncrement(trackBarDClick.Value);
			settings.UseClearType = checkClearType.Checked;
			settings.ConnectorTransparency = trackBarTransparency.Value;
			ConnectorElement.SetPenTransparency(trackBarTransparency.Value);
			TrackConnectorRibbonElement.Alpha = trackBarTransparency.Value;
			// The program flag is updated only when the box differs from the stored value.
			if(settings.AllowMultipleInstances != checkMultipleInstances.Checked) {
				settings.AllowMultipleInstances = checkMultipleInstances.Checked;
				Program.AllowMultipleInstances = settings.AllowMultipleInstances;
			}
			settings.ShowSplashScreen = checkSplash.Checked;
			settings.ConfirmExit = checkConfirmExit.Checked;

			settings.ShowAnnotationPreview = this.checkAnnotPreview.Checked;
			settings.ShowQuantitativePreview = this.checkQuanitativePreview.Checked;
			// Empty text leaves the stored maximum as it is. The TextChanged check keeps the text
			// either empty or a positive integer, so for example "25" stores 25.
			if(!string.IsNullOrEmpty(this.textBoxMaxAnnots.Text)) {
				int maxAnnots = int.Parse(this.textBoxMaxAnnots.Text);
				if(maxAnnots > 0) {
					settings.MaxAnnotationsInPreview = maxAnnots;
				}
			}

			// EditValue is "Always" or "Mouseover". The main form is refreshed only when the
			// choice changed.
			var orfSetting = (string)this.radioGroupOrf.EditValue == "Always";
			if(settings.AlwaysShowOrf != orfSetting) {
				settings.AlwaysShowOrf = orfSetting;
				AnnotElement.AlwaysShowOrf = orfSetting;
				MainForm.MainFormInstance.Refresh();
			}

			settings.AutoPinPlates = checkAutoPin.Checked;
			// The tri-state setting is written only when the box differs from its current bool
			// reading, so an unchanged box leaves the stored TriState as it was.
			if(checkAnnotTrackQualityMarks.Checked != settings.ShowAnnotationTrackQualityMarks_fast) {
				settings.ShowAnnotationTrackQualityMarks = checkAnnotTrackQualityMarks.Checked ? TriState.True : TriState.False;
			}

			QtlElement.ShowName = checkQtlNames.Checked;
			// the shown maps are drawn again with the names as they are now
			MainForm.MapStage.Invalidate();

			// Each combo holds enum values, so ToString gives the enum name. The map stage is
			// updated only when that name differs from the stored one.
			object trackPanelStyle = comboBoxTrackPanel.SelectedItem;
			if(trackPanelStyle != null) {
				string trackPanelStyleName = trackPanelStyle.ToString();
				if(!Equals(settings.TrackPanelStyle, trackPanelStyleName)) {
					settings.TrackPanelStyle = trackPanelStyleName;
					MainForm.MapStage.SetTrackPanelOrientation(TrackPanelUtils.ParseStyle(trackPanelStyleName));
				}
			}
			object trackLabelPlacement = comboBoxTrackLabelPlacement.SelectedItem;
			if(trackLabelPlacement != null) {
				string trackLabelPlacementStyle = trackLabelPlacement.ToString();
				if(!Equals(settings.TrackLabelPlacementStyle, trackLabelPlacementStyle)) {
					settings.TrackLabelPlacementStyle = trackLabelPlacementStyle;
					TrackLabelPlacementStyle lblPStyle;
					// Items came from Enum.GetValues, so the name parses back. On failure the out
					// value would be the enum's default.
					Enum.TryParse<TrackLabelPlacementStyle>(trackLabelPlacementStyle, out lblPStyle);
					MainForm.MapStage.SetTrackPlacementLabel(lblPStyle);
				}
			}
			object trackLabelInfo = comboBoxTrackLabelInfo.SelectedItem;
			if(trackLabelInfo != null) {
				string trackLabelInfoStyle = trackLabelInfo.ToString();
				if(!Equals(settings.TrackLabelInfoStyle, trackLabelInfoStyle)) {
					settings.TrackLabelInfoStyle = trackLabelInfoStyle;
					TrackLabelInfoStyle lblIStyle;
					Enum.TryParse<TrackLabelInfoStyle>(trackLabelInfoStyle, out lblIStyle);
					MainForm.MapStage.SetTrackInfoLabel(lblIStyle);
				}
			}

			var bedGraphSetting = this.comboBoxQuantDisplayMode.SelectedItem as DropdownItem;
			if(bedGraphSetting != null) {
				// The chained assignment sets both the stored style and the default used by
				// BedGraphTrackHelper.
				Properties.Settings.Default.QuantTrackStyle = BedGraphTrackHelper.DefaultDisplayMode = (DisplayMode)bedGraphSetting.Value;
			}

			settings.AutoColorSyntenyTrackElements = SyntenyTrack.AutoColor = this.checkBoxSyntenyAutoColor.Checked;
			settings.ShowInternalIds = this.checkEditShowInternalIds.Checked;
			settings.DynamicallyScaleBedGraphValues = this.checkDynamicallyScaleBedGraphValues.Checked;
			BedGraphTrack.DynamicallyScaleBedGraphValues = this.checkDynamicallyScaleBedGraphValues.Checked;
			// This one Save also persists SkinName and SpinnerStyle, which the immediate handlers
			// put on the same settings object.
			settings.Save();
		}

		/// <summary>
		/// Returns the picker's connection, or null when nothing is chosen. The credentials under
		/// the empty key are replaced only when none exist for this kind or their connection string
		/// differs, so an unchanged choice writes nothing.
		/// </summary>
		private ConnectionCredentials SetDefaultConnection(DbSelectionControl control) {
			var conn = control.SelectedConnection;
			if(conn != null) {
				var existingConn = this.CredentialsManager?.GetCredentials("", control.ConnectionKind);
				if(existingConn == null || !Equals(existingConn.ConnectionString, conn.ConnectionString)) {
					this.CredentialsManager?.ChangeCredentials("", conn);
				}
				return conn;
			}
			return null;
		}

		/// <summary>
		/// Applied live while the dialog is open; btnOK_Click stores the same value in the
		/// settings.
		/// </summary>
		private void checkConnectNeighbors_CheckedChanged(object sender, EventArgs e) {
			MainForm.MapStage.ConnectNeighborsOnly = checkConnectNeighbors.Checked;
		}

		/// <summary>
		/// Previews the alpha (0 to 255) live on connectors and ribbons; btnOK_Click stores and
		/// applies the same value again.
		/// </summary>
		private void trackBarTransparency_Scroll(object sender, EventArgs e) {
			if(MainForm.MapStage != null) {
				ConnectorElement.SetPenTransparency(trackBarTransparency.Value);
				TrackConnectorRibbonElement.Alpha = trackBarTransparency.Value;
				MainForm.MapStage.Invalidate();
			}
		}

		private void checkAAClosing_CheckedChanged(object sender, EventArgs e) {
		}

		/// <summary>
		/// Each preset sets the DB range; sliderDbLatency_EditValueChanged then updates the caption
		/// and copies the range to the API slider when "Same as Database" is checked.
		/// </summary>
		private void buttonLatencyZero_Click(object sender, EventArgs e) {
			sliderDbLatency.Value = new DevExpress.XtraEditors.Repository.TrackBarRange(0, 0);
		}

		private void buttonLatencyTypical_Click(object sender, EventArgs e) {
			sliderDbLatency.Value = new DevExpress.XtraEditors.Repository.TrackBarRange(50, 150);
		}

		private void buttonLatencySlow_Click(object sender, EventArgs e) {
			sliderDbLatency.Value = new DevExpress.XtraEditors.Repository.TrackBarRange(500, 2000);
		}

		/// <summary>
		/// The memory label is refreshed after the collection, so the user can see how much was
		/// freed.
		/// </summary>
		private void buttonGc_Click(object sender, EventArgs e) {
			GC.Collect();
			UpdateMemoryLabel();
		}


		/// <summary>
		/// Same test as the enable rule in the constructor. The work callback receives
		/// CachingSequenceDao as dao, deletes its cache data if it has a cache, and flushes
		/// DiskBackedCache; the third callback sets the button's enabled state from the busy flag
		/// it gets.
		/// </summary>
		private void btnClearDiskCache_Click(object sender, EventArgs e) {
			if(this.CachingSequenceDao?.Cache == null && this.DiskBackedCache == null) {
				return;
			}
			this.SingleTaskAsync(dao => {
				if(dao != null) dao.Cache?.DeleteAllData();
				DiskBackedCache?.FlushAll();
				return true;
			}, (dao, result) => {
			}, (busy) => {
				btnClearDiskCache.Enabled = !busy;
			},
			this.CachingSequenceDao);
		}

		private void UpdateMemoryLabel() {
			// Private bytes are shown in KB with group separators; for example 1,048,576 bytes
			// gives "1,024 KB".
			labelMemory.Text = string.Format("{0:#,#} KB", System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64 / 1024);
		}

		private void labelMemory_Click(object sender, EventArgs e) {
			UpdateMemoryLabel();
		}

		/// <summary>
		/// The API picker follows the database choice, using the preferred API credentials for that
		/// database's name; clearing the database choice clears the API picker too.
		/// </summary>
		private void dbSelectionControl_SelectedConnectionChanged(object sender, SelectedConnectionChangedEventArgs e) {
			ConnectionCredentials credentialsToUse = null;
			if(e.SelectedConnection != null) {
				credentialsToUse = this.CredentialsManager?.GetPreferredApiCredentials(e.SelectedConnection.Name);
			}
			this.apiSelectionControl.SelectedConnection = credentialsToUse;
		}

		/// <summary>
		/// The caption shows only the range's upper end; for example the Typical preset (50, 150)
		/// reads "DB Latency: up to 150".
		/// </summary>
		private void sliderDbLatency_EditValueChanged(object sender, EventArgs e) {
			groupBoxDbLatency.Text = string.Format("DB Latency: up to {0:N0}", sliderDbLatency.Value.Maximum);
			AdjustLatencies();
		}

		private void sliderApiLatency_EditValueChanged(object sender, EventArgs e) {
			groupBoxApiLatency.Text = string.Format("API Latency: up to {0:N0}", sliderApiLatency.Value.Maximum);
		}

		private void checkBoxSameAsDb_CheckedChanged(object sender, EventArgs e) {
			AdjustLatencies();
		}

		/// <summary>
		/// Copies the whole range, both its lower and upper ends.
		/// </summary>
		private void AdjustLatencies() {
			if(this.checkBoxSameAsDb.Checked) {
				sliderApiLatency.Value = sliderDbLatency.Value;
			}
		}

		/// <summary>
		/// The skin applies at once and goes into the in-memory settings; it is only written to
		/// disk by the Save in btnOK_Click. The form is then brought to the front and focused
		/// again.
		/// </summary>
		private void comboBoxSkins_SelectedIndexChanged(object sender, EventArgs e) {
			UserLookAndFeel.Default.SkinName = this.comboBoxSkins.Text;
			Properties.Settings.Default.SkinName = this.comboBoxSkins.Text;
			this.BringToFront();
			this.Focus();
		}

		/// <summary>
		/// The combo text is the enum name, so TryParse recovers the style. The style is set in
		/// three places: the stored setting, the default for new overlays and this form's preview
		/// spinner.
		/// </summary>
		private void dropdownSpinnerStyle_SelectedIndexChanged(object sender, EventArgs e) {
			TransparentSpinnerStyle selectedStyle;
			if(Enum.TryParse<TransparentSpinnerStyle>(this.dropdownSpinnerStyle.Text, out selectedStyle)) {
				Properties.Settings.Default.SpinnerStyle = selectedStyle;
				AbstractTransparentSpinnerOverlay.DefaultStyle = selectedStyle;
				spinner.Style = selectedStyle;
			}
		}

		/// <summary>
		/// Accepts empty text or a positive integer and remembers it; anything else restores the
		/// last accepted text. For example, typing "12a" after "12" puts back "12", and "0" is
		/// rejected. The restore fires this handler again with a valid value.
		/// </summary>
		private void textBoxMaxAnnots_TextChanged(object sender, EventArgs e) {
			string maxAnnots = this.textBoxMaxAnnots.Text;
			if(string.IsNullOrEmpty(maxAnnots)) {
				this.oldValue = maxAnnots;
				return;
			}

			int readAnnots;
			if(int.TryParse(maxAnnots, out readAnnots) && readAnnots > 0) {
				this.oldValue = maxAnnots;
				return;
			}
			this.textBoxMaxAnnots.Text = this.oldValue;
		}

		/// <summary>
		/// The maximum-annotations label and box are usable only while the preview is enabled.
		/// </summary>
		private void checkAnnotPreview_CheckedChanged(object sender, EventArgs e) {
			this.labelMaxAnnots.Enabled =
				this.textBoxMaxAnnots.Enabled =
				this.checkAnnotPreview.Checked;
		}

		/// <summary>
		/// The last text accepted by textBoxMaxAnnots_TextChanged.
		/// </summary>
		private string oldValue;
		/// <summary>
		/// Only reachable from the debug tab, which the constructor removes.
		/// </summary>
		private void buttonWipeSettings_Click(object sender, EventArgs e) {
			if(MessageBox.Show("Are you sure you wish to permanently delete all stored control settings ?", "Confirm Deletion", MessageBoxButtons.YesNo) == DialogResult.Yes) {
				GuiState.DeleteAllControlStates();
			}
		}

		/// <summary>
		/// Shows the line buffer's text in a modal log window, which the using block disposes after
		/// it closes.
		/// </summary>
		private void buttonLineBuffer_Click(object sender, EventArgs e) {
			using(var logForm = new ScrollingLogForm()) {
				logForm.LogText = this.LineBuffer == null ? "No debug info" : this.LineBuffer.Text;
				logForm.Text = "High-frequency debug log";
				logForm.PromptText = string.Empty;
				logForm.ShowDialog(this);
			}
		}

		/// <summary>
		/// Keeps the details panel on the chosen group; the name is only set when it differs, to
		/// avoid reloading the same group.
		/// </summary>
		private void connectionControl_SelectedGroupChanged(object sender, EventArgs e) {
			if(connectionGroupDetailsControl.ConnectionGroupName != connectionControl.SelectedGroupName) {
				connectionGroupDetailsControl.ConnectionGroupName = connectionControl.SelectedGroupName;
			}
			ShowHideConnectionWarningLabel();
		}

		/// <summary>
		/// Only shown in connection-group mode, when either control reports unapplied changes.
		/// </summary>
		private void ShowHideConnectionWarningLabel() {
			this.labelConnectionRestartWarning.Visible = (this.connectionControl.AnyChanges || this.connectionGroupDetailsControl.AnyChanges) && this.connectionControl.Visible;
		}

		private void buttonApplyConnChanges_Click(object sender, EventArgs e) {
			this.connectionGroupDetailsControl.ApplyChanges();
		}

		/// <summary>
		/// Repeats the current visibilities so that only the details panel reacts to the Advanced
		/// box. The API flag passed in already includes the database flag.
		/// </summary>
		private void checkBoxConnAdvanced_CheckedChanged(object sender, EventArgs e) {
			ShowConnectionControls(dbSelectionControl.Visible, apiSelectionControl.Visible, connectionControl.Visible);
		}

		private void connectionGroupDetailsControl_ResourceEnabledChanged(object sender, EventArgs e) {
			ShowHideConnectionWarningLabel();
		}

		/// <summary>
		/// After confirmation, waits for this form's type search under the lock and then asks each
		/// storage type to delete its settings. A failure for one type is logged and the loop goes
		/// on, and the application settings are reset at the end.
		/// </summary>
		private void buttonDeleteSettings_Click(object sender, EventArgs e) {
			if(XtraMessageBox.Show("Do you want to permanently delete all Garvanor user settings on this computer ?", "Confirm Deletion", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes) {
				return;
			}
			if(typesWithUserSettingsTask != null) {
				lock(typesWithUserSettingsLock) {
					typesWithUserSettingsTask?.Wait();
				}
			}
			foreach(var eachType in typesWithUserSettings) {
				try {
					var storing = (IUserSettingsStorage)Hades.TryGet(this, eachType);
					storing?.DeleteUserSettings();
				} catch(Exception ex) {
					SessionLogger.LogExceptionAsync(this.Logger, ex, "Error deleting user settings for " + eachType);
				}
			}
			Garvanor.Properties.Settings.Default.Reset();
		}

		private void buttonLogout_Click(object sender, EventArgs e) {
			if(AuthClient == null) {
				return;
			}
			AuthClient.SignOut();
		}

		/// <summary>
		/// A null user name means nobody is signed in, so Logout is disabled.
		/// </summary>
		private void UpdateAuthInfo() {
			string name = AuthClient.GetCurrentUser();
			this.textBoxLogin.Text = name;
			this.buttonLogout.Enabled = name != null;
		}

		/// <summary>
		/// Opens the server cache manager as a modal child using this form's cache service.
		/// </summary>
		private void buttonServerCache_Click(object sender, EventArgs e) {
			using(var form = new ManageCacheForm()) {
				form.ManageCacheDao = ManageCacheDao;
				form.ShowDialog(this);
			}
		}

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Disposes the designer container, which owns the tooltip component.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and lays out every control and wires the event handlers. The default values set
		/// here, such as 5 for both zoom trackbars and 1 for transparency, are replaced from the
		/// settings by the constructor. The auth and debug tabs are always added here, and the
		/// constructor removes them as needed.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel1 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
			DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel2 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
			DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel3 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
			DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel4 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
			DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel5 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
			DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel6 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
			DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel7 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
			DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel8 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
			DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel9 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
			DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel10 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
			DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel11 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
			DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel12 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
			this.checkAAAdding = new DevExpress.XtraEditors.CheckEdit();
			this.checkAAClosing = new DevExpress.XtraEditors.CheckEdit();
			this.btnOK = new DevExpress.XtraEditors.SimpleButton();
			this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
			this.labelMouseWheelValue = new System.Windows.Forms.Label();
			this.trackBarWheelIncrement = new TorleNex.DevEx.TrackBarControlEx();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.labelWheelZoom = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.chkUseWheel = new DevExpress.XtraEditors.CheckEdit();
			this.comboBoxTrackPanel = new TorleNex.DevEx.ComboBoxEditEx();
			this.groupBoxZoom = new System.Windows.Forms.GroupBox();
			this.layoutZoom = new System.Windows.Forms.TableLayoutPanel();
			this.labelDoubleClickValue = new System.Windows.Forms.Label();
			this.trackBarDClick = new TorleNex.DevEx.TrackBarControlEx();
			this.labelDClickZoom = new System.Windows.Forms.Label();
			this.checkConnectNeighbors = new DevExpress.XtraEditors.CheckEdit();
			this.trackBarTransparency = new TorleNex.DevEx.TrackBarControlEx();
			this.labelDbConnection = new System.Windows.Forms.Label();
			this.checkMultipleInstances = new DevExpress.XtraEditors.CheckEdit();
			this.tabControlMain = new DevExpress.XtraTab.XtraTabControl();
			this.tabPagePlate = new DevExpress.XtraTab.XtraTabPage();
			this.layoutPlateDisplay = new System.Windows.Forms.TableLayoutPanel();
			this.groupBoxConnectors = new System.Windows.Forms.GroupBox();
			this.layoutConnectors = new System.Windows.Forms.TableLayoutPanel();
			this.checkPrefetchLinks = new DevExpress.XtraEditors.CheckEdit();
			this.labelOpaque = new System.Windows.Forms.Label();
			this.labelTransparent = new System.Windows.Forms.Label();
			this.checkAutoPin = new DevExpress.XtraEditors.CheckEdit();
			this.checkAnnotTrackQualityMarks = new DevExpress.XtraEditors.CheckEdit();
			this.labelTrackPanel = new System.Windows.Forms.Label();
			this.labelTrackLabel = new System.Windows.Forms.Label();
			this.comboBoxTrackLabelPlacement = new TorleNex.DevEx.ComboBoxEditEx();
			this.comboBoxTrackLabelInfo = new TorleNex.DevEx.ComboBoxEditEx();
			this.labelTrackLabelPlacement = new System.Windows.Forms.Label();
			this.labelTrackLabelInfo = new System.Windows.Forms.Label();
			this.tabPageDisplay = new DevExpress.XtraTab.XtraTabPage();
			this.tableLayoutPanelGeneralDisplay = new System.Windows.Forms.TableLayoutPanel();
			this.labelSkin = new DevExpress.XtraEditors.LabelControl();
			this.comboBoxSkins = new TorleNex.DevEx.ComboBoxEditEx();
			this.checkQtlNames = new DevExpress.XtraEditors.CheckEdit();
			this.checkSplash = new DevExpress.XtraEditors.CheckEdit();
			this.groupBoxOrf = new System.Windows.Forms.GroupBox();
			this.radioGroupOrf = new DevExpress.XtraEditors.RadioGroup();
			this.checkClearType = new DevExpress.XtraEditors.CheckEdit();
			this.checkEditShowInternalIds = new DevExpress.XtraEditors.CheckEdit();
			this.labelSpinnerStyle = new DevExpress.XtraEditors.LabelControl();
			this.dropdownSpinnerStyle = new DevExpress.XtraEditors.ComboBoxEdit();
			this.panelSpinnerPreview = new DevExpress.XtraEditors.PanelControl();
			this.groupBoxBedGraphTrack = new System.Windows.Forms.GroupBox();
			this.layoutQuant = new System.Windows.Forms.TableLayoutPanel();
			this.checkDynamicallyScaleBedGraphValues = new DevExpress.XtraEditors.CheckEdit();
			this.labelQuantTrackDisplayMode = new System.Windows.Forms.Label();
			this.comboBoxQuantDisplayMode = new DevExpress.XtraEditors.ComboBoxEdit();
			this.checkBoxSyntenyAutoColor = new DevExpress.XtraEditors.CheckEdit();
			this.tabPageBalloon = new DevExpress.XtraTab.XtraTabPage();
			this.groupBoxAnnots = new System.Windows.Forms.GroupBox();
			this.textBoxMaxAnnots = new System.Windows.Forms.TextBox();
			this.labelMaxAnnots = new System.Windows.Forms.Label();
			this.checkAnnotPreview = new DevExpress.XtraEditors.CheckEdit();
			this.groupBoxBedGraph = new System.Windows.Forms.GroupBox();
			this.checkQuanitativePreview = new DevExpress.XtraEditors.CheckEdit();
			this.tabPageSystem = new DevExpress.XtraTab.XtraTabPage();
			this.layoutSystem = new System.Windows.Forms.TableLayoutPanel();
			this.btnGc = new DevExpress.XtraEditors.SimpleButton();
			this.labelMemory = new System.Windows.Forms.Label();
			this.apiSelectionControl = new Garvanor.Controls.Db.DbSelectionControl();
			this.dbSelectionControl = new Garvanor.Controls.Db.DbSelectionControl();
			this.labelApiConnection = new System.Windows.Forms.Label();
			this.btnClearDiskCache = new DevExpress.XtraEditors.SimpleButton();
			this.connectionControl = new Garvanor.Controls.Db.ConnectionGroupSelectionControl();
			this.labelConnection = new DevExpress.XtraEditors.LabelControl();
			this.labelConnectionRestartWarning = new DevExpress.XtraEditors.LabelControl();
			this.checkBoxConnAdvanced = new DevExpress.XtraEditors.CheckEdit();
			this.buttonLineBuffer = new DevExpress.XtraEditors.SimpleButton();
			this.connectionGroupDetailsControl = new Garvanor.Controls.Db.ConnectionGroupDetailsControl();
			this.checkConfirmExit = new DevExpress.XtraEditors.CheckEdit();
			this.buttonApplyConnChanges = new DevExpress.XtraEditors.SimpleButton();
			this.buttonDeleteSettings = new DevExpress.XtraEditors.SimpleButton();
			this.buttonServerCache = new DevExpress.XtraEditors.SimpleButton();
			this.tabPageAuth = new DevExpress.XtraTab.XtraTabPage();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.labelLogin = new DevExpress.XtraEditors.LabelControl();
			this.textBoxLogin = new DevExpress.XtraEditors.TextEdit();
			this.buttonLogout = new DevExpress.XtraEditors.SimpleButton();
			this.tabPageDebug = new DevExpress.XtraTab.XtraTabPage();
			this.layoutDebug = new System.Windows.Forms.TableLayoutPanel();
			this.groupBoxApiLatency = new System.Windows.Forms.GroupBox();
			this.checkBoxSameAsDb = new DevExpress.XtraEditors.CheckEdit();
			this.sliderApiLatency = new DevExpress.XtraEditors.RangeTrackBarControl();
			this.groupBoxDbLatency = new System.Windows.Forms.GroupBox();
			this.sliderDbLatency = new DevExpress.XtraEditors.RangeTrackBarControl();
			this.layoutLatencyButtons = new System.Windows.Forms.TableLayoutPanel();
			this.buttonLatencyZero = new DevExpress.XtraEditors.SimpleButton();
			this.buttonLatencySlow = new DevExpress.XtraEditors.SimpleButton();
			this.buttonLatencyTypical = new DevExpress.XtraEditors.SimpleButton();
			this.buttonWipeSettings = new DevExpress.XtraEditors.SimpleButton();
			this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
			((System.ComponentModel.ISupportInitialize)(this.checkAAAdding.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkAAClosing.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarWheelIncrement)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarWheelIncrement.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.chkUseWheel.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxTrackPanel.Properties)).BeginInit();
			this.groupBoxZoom.SuspendLayout();
			this.layoutZoom.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBarDClick)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarDClick.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkConnectNeighbors.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarTransparency)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarTransparency.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkMultipleInstances.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tabControlMain)).BeginInit();
			this.tabControlMain.SuspendLayout();
			this.tabPagePlate.SuspendLayout();
			this.layoutPlateDisplay.SuspendLayout();
			this.groupBoxConnectors.SuspendLayout();
			this.layoutConnectors.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkPrefetchLinks.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkAutoPin.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkAnnotTrackQualityMarks.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxTrackLabelPlacement.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxTrackLabelInfo.Properties)).BeginInit();
			this.tabPageDisplay.SuspendLayout();
			this.tableLayoutPanelGeneralDisplay.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxSkins.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkQtlNames.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkSplash.Properties)).BeginInit();
			this.groupBoxOrf.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radioGroupOrf.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkClearType.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditShowInternalIds.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dropdownSpinnerStyle.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.panelSpinnerPreview)).BeginInit();
			this.groupBoxBedGraphTrack.SuspendLayout();
			this.layoutQuant.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkDynamicallyScaleBedGraphValues.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxQuantDisplayMode.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxSyntenyAutoColor.Properties)).BeginInit();
			this.tabPageBalloon.SuspendLayout();
			this.groupBoxAnnots.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkAnnotPreview.Properties)).BeginInit();
			this.groupBoxBedGraph.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkQuanitativePreview.Properties)).BeginInit();
			this.tabPageSystem.SuspendLayout();
			this.layoutSystem.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxConnAdvanced.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.checkConfirmExit.Properties)).BeginInit();
			this.tabPageAuth.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxLogin.Properties)).BeginInit();
			this.tabPageDebug.SuspendLayout();
			this.layoutDebug.SuspendLayout();
			this.groupBoxApiLatency.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxSameAsDb.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sliderApiLatency)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sliderApiLatency.Properties)).BeginInit();
			this.groupBoxDbLatency.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.sliderDbLatency)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sliderDbLatency.Properties)).BeginInit();
			this.layoutLatencyButtons.SuspendLayout();
			this.layoutMain.SuspendLayout();
			this.SuspendLayout();

			this.layoutPlateDisplay.SetColumnSpan(this.checkAAAdding, 5);
			this.checkAAAdding.EditValue = true;
			this.checkAAAdding.Location = new System.Drawing.Point(3, 3);
			this.checkAAAdding.Name = "checkAAAdding";
			this.checkAAAdding.Properties.Caption = "AutoArrange on adding a plate";
			this.checkAAAdding.Size = new System.Drawing.Size(170, 20);
			this.checkAAAdding.TabIndex = 0;
			this.toolTip1.SetToolTip(this.checkAAAdding, "When a plate is added to the desktop, it can trigger auto arrangement of all plates");

			this.layoutPlateDisplay.SetColumnSpan(this.checkAAClosing, 5);
			this.checkAAClosing.EditValue = true;
			this.checkAAClosing.Location = new System.Drawing.Point(3, 29);
			this.checkAAClosing.Name = "checkAAClosing";
			this.checkAAClosing.Properties.Caption = "AutoArrange on plate closing";
			this.checkAAClosing.Size = new System.Drawing.Size(162, 20);
			this.checkAAClosing.TabIndex = 1;
			this.toolTip1.SetToolTip(this.checkAAClosing, "Closing a plate can trigger auto arrangement of all plates");
			this.checkAAClosing.CheckedChanged += new System.EventHandler(this.checkAAClosing_CheckedChanged);

			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(337, 447);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 20;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);

			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(418, 447);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 21;
			this.btnCancel.Text = "Cancel";

			this.labelMouseWheelValue.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.labelMouseWheelValue.AutoSize = true;
			this.labelMouseWheelValue.Location = new System.Drawing.Point(64, 0);
			this.labelMouseWheelValue.Name = "labelMouseWheelValue";
			this.labelMouseWheelValue.Size = new System.Drawing.Size(98, 13);
			this.labelMouseWheelValue.TabIndex = 5;
			this.labelMouseWheelValue.Text = "Mouse wheel value";
			this.toolTip1.SetToolTip(this.labelMouseWheelValue, "Defines zoom increment of mouse wheel or double-click");

			this.trackBarWheelIncrement.Dock = System.Windows.Forms.DockStyle.Fill;
			this.trackBarWheelIncrement.EditValue = 5;
			this.trackBarWheelIncrement.LargeChange = 5;
			this.trackBarWheelIncrement.Location = new System.Drawing.Point(3, 16);
			this.trackBarWheelIncrement.Maximum = 10;
			this.trackBarWheelIncrement.Minimum = 1;
			this.trackBarWheelIncrement.Name = "trackBarWheelIncrement";
			this.trackBarWheelIncrement.Properties.Minimum = 1;
			this.helpProvider1.SetShowHelp(this.trackBarWheelIncrement, true);
			this.trackBarWheelIncrement.Size = new System.Drawing.Size(221, 45);
			this.trackBarWheelIncrement.SmallChange = 1;
			this.trackBarWheelIncrement.TabIndex = 6;
			this.trackBarWheelIncrement.TickFrequency = 1;
			this.trackBarWheelIncrement.TickStyle = System.Windows.Forms.TickStyle.BottomRight;
			this.toolTip1.SetToolTip(this.trackBarWheelIncrement, "Defines zoom increment of mouse wheel or double-click");
			this.trackBarWheelIncrement.Value = 5;

			this.helpProvider1.HelpNamespace = "http://help.garvavia.example/Settings.html";

			this.labelWheelZoom.AutoSize = true;
			this.labelWheelZoom.Location = new System.Drawing.Point(56, 76);
			this.labelWheelZoom.Name = "labelWheelZoom";
			this.helpProvider1.SetShowHelp(this.labelWheelZoom, true);
			this.labelWheelZoom.Size = new System.Drawing.Size(13, 13);
			this.labelWheelZoom.TabIndex = 7;
			this.labelWheelZoom.Text = "5";

			this.layoutZoom.SetColumnSpan(this.chkUseWheel, 3);
			this.chkUseWheel.Location = new System.Drawing.Point(3, 67);
			this.chkUseWheel.Name = "chkUseWheel";
			this.chkUseWheel.Properties.Caption = "Consider the mouse wheel speed";
			this.chkUseWheel.Size = new System.Drawing.Size(182, 20);
			this.chkUseWheel.TabIndex = 7;
			this.toolTip1.SetToolTip(this.chkUseWheel, "If checked, the zoom factor will depend on the speed of mouse wheel rotation");

			this.comboBoxTrackPanel.Location = new System.Drawing.Point(101, 107);
			this.comboBoxTrackPanel.Name = "comboBoxTrackPanel";
			this.comboBoxTrackPanel.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
			this.comboBoxTrackPanel.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.comboBoxTrackPanel.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.comboBoxTrackPanel.Size = new System.Drawing.Size(75, 20);
			this.comboBoxTrackPanel.TabIndex = 4;
			this.toolTip1.SetToolTip(this.comboBoxTrackPanel, "Sets the orientation of the track panel and its track labels");

			this.layoutPlateDisplay.SetColumnSpan(this.groupBoxZoom, 5);
			this.groupBoxZoom.Controls.Add(this.layoutZoom);
			this.groupBoxZoom.Controls.Add(this.labelDClickZoom);
			this.groupBoxZoom.Controls.Add(this.labelWheelZoom);
			this.groupBoxZoom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxZoom.Location = new System.Drawing.Point(3, 133);
			this.groupBoxZoom.MinimumSize = new System.Drawing.Size(229, 113);
			this.groupBoxZoom.Name = "groupBoxZoom";
			this.groupBoxZoom.Size = new System.Drawing.Size(476, 132);
			this.groupBoxZoom.TabIndex = 5;
			this.groupBoxZoom.TabStop = false;
			this.groupBoxZoom.Text = "Zoom";

			this.layoutZoom.ColumnCount = 3;
			this.layoutZoom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.layoutZoom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 15F));
			this.layoutZoom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.layoutZoom.Controls.Add(this.labelMouseWheelValue, 0, 0);
			this.layoutZoom.Controls.Add(this.chkUseWheel, 0, 2);
			this.layoutZoom.Controls.Add(this.labelDoubleClickValue, 2, 0);
			this.layoutZoom.Controls.Add(this.trackBarWheelIncrement, 0, 1);
			this.layoutZoom.Controls.Add(this.trackBarDClick, 2, 1);
			this.layoutZoom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutZoom.Location = new System.Drawing.Point(3, 17);
			this.layoutZoom.Margin = new System.Windows.Forms.Padding(0);
			this.layoutZoom.Name = "layoutZoom";
			this.layoutZoom.RowCount = 4;
			this.layoutZoom.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutZoom.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutZoom.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutZoom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutZoom.Size = new System.Drawing.Size(470, 112);
			this.layoutZoom.TabIndex = 11;

			this.labelDoubleClickValue.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.labelDoubleClickValue.AutoSize = true;
			this.labelDoubleClickValue.Location = new System.Drawing.Point(310, 0);
			this.labelDoubleClickValue.Name = "labelDoubleClickValue";
			this.labelDoubleClickValue.Size = new System.Drawing.Size(91, 13);
			this.labelDoubleClickValue.TabIndex = 8;
			this.labelDoubleClickValue.Text = "Double click value";

			this.trackBarDClick.Dock = System.Windows.Forms.DockStyle.Fill;
			this.trackBarDClick.EditValue = 5;
			this.trackBarDClick.LargeChange = 5;
			this.trackBarDClick.Location = new System.Drawing.Point(245, 16);
			this.trackBarDClick.Maximum = 10;
			this.trackBarDClick.Minimum = 1;
			this.trackBarDClick.Name = "trackBarDClick";
			this.trackBarDClick.Properties.Minimum = 1;
			this.trackBarDClick.Size = new System.Drawing.Size(222, 45);
			this.trackBarDClick.SmallChange = 1;
			this.trackBarDClick.TabIndex = 6;
			this.trackBarDClick.TickFrequency = 1;
			this.trackBarDClick.TickStyle = System.Windows.Forms.TickStyle.BottomRight;
			this.trackBarDClick.Value = 5;

			this.labelDClickZoom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelDClickZoom.AutoSize = true;
			this.labelDClickZoom.Location = new System.Drawing.Point(403, 76);
			this.labelDClickZoom.Name = "labelDClickZoom";
			this.labelDClickZoom.Size = new System.Drawing.Size(13, 13);
			this.labelDClickZoom.TabIndex = 10;
			this.labelDClickZoom.Text = "5";

			this.layoutConnectors.SetColumnSpan(this.checkConnectNeighbors, 2);
			this.checkConnectNeighbors.EditValue = true;
			this.checkConnectNeighbors.Location = new System.Drawing.Point(3, 3);
			this.checkConnectNeighbors.Name = "checkConnectNeighbors";
			this.checkConnectNeighbors.Properties.Caption = "Display connectors for neighboring plates only";
			this.checkConnectNeighbors.Size = new System.Drawing.Size(298, 20);
			this.checkConnectNeighbors.TabIndex = 11;
			this.checkConnectNeighbors.CheckedChanged += new System.EventHandler(this.checkConnectNeighbors_CheckedChanged);

			this.trackBarTransparency.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.layoutConnectors.SetColumnSpan(this.trackBarTransparency, 2);
			this.trackBarTransparency.EditValue = 1;
			this.trackBarTransparency.LargeChange = 16;
			this.trackBarTransparency.Location = new System.Drawing.Point(3, 55);
			this.trackBarTransparency.Maximum = 255;
			this.trackBarTransparency.Minimum = 0;
			this.trackBarTransparency.Name = "trackBarTransparency";
			this.trackBarTransparency.Properties.LargeChange = 16;
			this.trackBarTransparency.Properties.Maximum = 255;
			this.trackBarTransparency.Properties.TickFrequency = 10;
			this.trackBarTransparency.Size = new System.Drawing.Size(464, 42);
			this.trackBarTransparency.SmallChange = 1;
			this.trackBarTransparency.TabIndex = 16;
			this.trackBarTransparency.TickFrequency = 10;
			this.trackBarTransparency.TickStyle = System.Windows.Forms.TickStyle.BottomRight;
			this.trackBarTransparency.Value = 1;
			this.trackBarTransparency.Scroll += new System.EventHandler(this.trackBarTransparency_Scroll);

			this.labelDbConnection.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelDbConnection.AutoSize = true;
			this.labelDbConnection.Location = new System.Drawing.Point(27, 35);
			this.labelDbConnection.Name = "labelDbConnection";
			this.labelDbConnection.Size = new System.Drawing.Size(57, 13);
			this.labelDbConnection.TabIndex = 19;
			this.labelDbConnection.Text = "Database:";
			this.labelDbConnection.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

			this.layoutSystem.SetColumnSpan(this.checkMultipleInstances, 2);
			this.checkMultipleInstances.Dock = System.Windows.Forms.DockStyle.Fill;
			this.checkMultipleInstances.Location = new System.Drawing.Point(3, 3);
			this.checkMultipleInstances.Name = "checkMultipleInstances";
			this.checkMultipleInstances.Properties.Caption = "Allow multiple instances (requires restart)";
			this.checkMultipleInstances.Size = new System.Drawing.Size(284, 20);
			this.checkMultipleInstances.TabIndex = 19;

			this.layoutMain.SetColumnSpan(this.tabControlMain, 3);
			this.tabControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControlMain.Location = new System.Drawing.Point(3, 3);
			this.tabControlMain.Name = "tabControlMain";
			this.tabControlMain.SelectedTabPage = this.tabPagePlate;
			this.tabControlMain.Size = new System.Drawing.Size(490, 438);
			this.tabControlMain.TabIndex = 19;
			this.tabControlMain.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
				this.tabPagePlate,
				this.tabPageDisplay,
				this.tabPageBalloon,
				this.tabPageSystem,
				this.tabPageAuth,
				this.tabPageDebug});

			this.tabPagePlate.Appearance.PageClient.BackColor = System.Drawing.Color.White;
			this.tabPagePlate.Appearance.PageClient.Options.UseBackColor = true;
			this.tabPagePlate.Controls.Add(this.layoutPlateDisplay);
			this.tabPagePlate.Name = "tabPagePlate";
			this.tabPagePlate.Padding = new System.Windows.Forms.Padding(3);
			this.tabPagePlate.Size = new System.Drawing.Size(488, 413);
			this.tabPagePlate.Text = "Plate display";

			this.layoutPlateDisplay.ColumnCount = 5;
			this.layoutPlateDisplay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutPlateDisplay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutPlateDisplay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutPlateDisplay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutPlateDisplay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutPlateDisplay.Controls.Add(this.checkAAAdding, 0, 0);
			this.layoutPlateDisplay.Controls.Add(this.groupBoxConnectors, 0, 6);
			this.layoutPlateDisplay.Controls.Add(this.checkAAClosing, 0, 1);
			this.layoutPlateDisplay.Controls.Add(this.groupBoxZoom, 0, 5);
			this.layoutPlateDisplay.Controls.Add(this.checkAutoPin, 0, 2);
			this.layoutPlateDisplay.Controls.Add(this.checkAnnotTrackQualityMarks, 0, 3);
			this.layoutPlateDisplay.Controls.Add(this.comboBoxTrackPanel, 1, 4);
			this.layoutPlateDisplay.Controls.Add(this.labelTrackPanel, 0, 4);
			this.layoutPlateDisplay.Controls.Add(this.labelTrackLabel, 4, 2);
			this.layoutPlateDisplay.Controls.Add(this.comboBoxTrackLabelPlacement, 4, 3);
			this.layoutPlateDisplay.Controls.Add(this.comboBoxTrackLabelInfo, 4, 4);
			this.layoutPlateDisplay.Controls.Add(this.labelTrackLabelPlacement, 3, 3);
			this.layoutPlateDisplay.Controls.Add(this.labelTrackLabelInfo, 3, 4);
			this.layoutPlateDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutPlateDisplay.Location = new System.Drawing.Point(3, 3);
			this.layoutPlateDisplay.Name = "layoutPlateDisplay";
			this.layoutPlateDisplay.RowCount = 7;
			this.layoutPlateDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutPlateDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutPlateDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutPlateDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutPlateDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutPlateDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.layoutPlateDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.layoutPlateDisplay.Size = new System.Drawing.Size(482, 407);
			this.layoutPlateDisplay.TabIndex = 17;

			this.layoutPlateDisplay.SetColumnSpan(this.groupBoxConnectors, 5);
			this.groupBoxConnectors.Controls.Add(this.layoutConnectors);
			this.groupBoxConnectors.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxConnectors.Location = new System.Drawing.Point(3, 271);
			this.groupBoxConnectors.Name = "groupBoxConnectors";
			this.groupBoxConnectors.Size = new System.Drawing.Size(476, 133);
			this.groupBoxConnectors.TabIndex = 10;
			this.groupBoxConnectors.TabStop = false;
			this.groupBoxConnectors.Text = "Connectors";

			this.layoutConnectors.ColumnCount = 2;
			this.layoutConnectors.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.layoutConnectors.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.layoutConnectors.Controls.Add(this.checkPrefetchLinks, 0, 1);
			this.layoutConnectors.Controls.Add(this.trackBarTransparency, 0, 2);
			this.layoutConnectors.Controls.Add(this.labelOpaque, 1, 3);
			this.layoutConnectors.Controls.Add(this.checkConnectNeighbors, 0, 0);
			this.layoutConnectors.Controls.Add(this.labelTransparent, 0, 3);
			this.layoutConnectors.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutConnectors.Location = new System.Drawing.Point(3, 17);
			this.layoutConnectors.Margin = new System.Windows.Forms.Padding(0);
			this.layoutConnectors.Name = "layoutConnectors";
			this.layoutConnectors.RowCount = 4;
			this.layoutConnectors.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutConnectors.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutConnectors.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutConnectors.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutConnectors.Size = new System.Drawing.Size(470, 113);
			this.layoutConnectors.TabIndex = 17;

			this.layoutConnectors.SetColumnSpan(this.checkPrefetchLinks, 2);
			this.checkPrefetchLinks.EditValue = true;
			this.checkPrefetchLinks.Location = new System.Drawing.Point(3, 29);
			this.checkPrefetchLinks.Name = "checkPrefetchLinks";
			this.checkPrefetchLinks.Properties.Caption = "Pre-load available links";
			this.checkPrefetchLinks.Size = new System.Drawing.Size(298, 20);
			this.checkPrefetchLinks.TabIndex = 17;

			this.labelOpaque.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelOpaque.AutoSize = true;
			this.labelOpaque.Location = new System.Drawing.Point(424, 100);
			this.labelOpaque.Name = "labelOpaque";
			this.labelOpaque.Size = new System.Drawing.Size(43, 13);
			this.labelOpaque.TabIndex = 14;
			this.labelOpaque.Text = "opaque";

			this.labelTransparent.AutoSize = true;
			this.labelTransparent.Location = new System.Drawing.Point(3, 100);
			this.labelTransparent.Name = "labelTransparent";
			this.labelTransparent.Size = new System.Drawing.Size(64, 13);
			this.labelTransparent.TabIndex = 13;
			this.labelTransparent.Text = "transparent";

			this.layoutPlateDisplay.SetColumnSpan(this.checkAutoPin, 3);
			this.checkAutoPin.EditValue = true;
			this.checkAutoPin.Location = new System.Drawing.Point(3, 55);
			this.checkAutoPin.Name = "checkAutoPin";
			this.checkAutoPin.Properties.Caption = "Auto pin-down newly added plates";
			this.checkAutoPin.Size = new System.Drawing.Size(188, 20);
			this.checkAutoPin.TabIndex = 2;

			this.layoutPlateDisplay.SetColumnSpan(this.checkAnnotTrackQualityMarks, 3);
			this.checkAnnotTrackQualityMarks.EditValue = true;
			this.checkAnnotTrackQualityMarks.Location = new System.Drawing.Point(3, 81);
			this.checkAnnotTrackQualityMarks.Name = "checkAnnotTrackQualityMarks";
			this.checkAnnotTrackQualityMarks.Properties.Caption = "Show quality marks on annotation track";
			this.checkAnnotTrackQualityMarks.Size = new System.Drawing.Size(216, 20);
			this.checkAnnotTrackQualityMarks.TabIndex = 2;

			this.labelTrackPanel.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelTrackPanel.AutoSize = true;
			this.labelTrackPanel.Location = new System.Drawing.Point(3, 110);
			this.labelTrackPanel.Name = "labelTrackPanel";
			this.labelTrackPanel.Size = new System.Drawing.Size(92, 13);
			this.labelTrackPanel.TabIndex = 16;
			this.labelTrackPanel.Text = "Track panel style:";

			this.labelTrackLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelTrackLabel.AutoSize = true;
			this.labelTrackLabel.Location = new System.Drawing.Point(391, 58);
			this.labelTrackLabel.Name = "labelTrackLabel";
			this.labelTrackLabel.Size = new System.Drawing.Size(88, 13);
			this.labelTrackLabel.TabIndex = 17;
			this.labelTrackLabel.Text = "Track label style:";

			this.comboBoxTrackLabelPlacement.Location = new System.Drawing.Point(391, 81);
			this.comboBoxTrackLabelPlacement.Name = "comboBoxTrackLabelPlacement";
			this.comboBoxTrackLabelPlacement.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
			this.comboBoxTrackLabelPlacement.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.comboBoxTrackLabelPlacement.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.comboBoxTrackLabelPlacement.Size = new System.Drawing.Size(85, 20);
			this.comboBoxTrackLabelPlacement.TabIndex = 4;

			this.comboBoxTrackLabelInfo.Location = new System.Drawing.Point(391, 107);
			this.comboBoxTrackLabelInfo.Name = "comboBoxTrackLabelInfo";
			this.comboBoxTrackLabelInfo.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
			this.comboBoxTrackLabelInfo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.comboBoxTrackLabelInfo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.comboBoxTrackLabelInfo.Size = new System.Drawing.Size(85, 20);
			this.comboBoxTrackLabelInfo.TabIndex = 4;

			this.labelTrackLabelPlacement.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelTrackLabelPlacement.AutoSize = true;
			this.labelTrackLabelPlacement.Location = new System.Drawing.Point(325, 84);
			this.labelTrackLabelPlacement.Name = "labelTrackLabelPlacement";
			this.labelTrackLabelPlacement.Size = new System.Drawing.Size(60, 13);
			this.labelTrackLabelPlacement.TabIndex = 17;
			this.labelTrackLabelPlacement.Text = "Placement:";

			this.labelTrackLabelInfo.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelTrackLabelInfo.AutoSize = true;
			this.labelTrackLabelInfo.Location = new System.Drawing.Point(327, 110);
			this.labelTrackLabelInfo.Name = "labelTrackLabelInfo";
			this.labelTrackLabelInfo.Size = new System.Drawing.Size(58, 13);
			this.labelTrackLabelInfo.TabIndex = 17;
			this.labelTrackLabelInfo.Text = "Extra info:";

			this.tabPageDisplay.Controls.Add(this.tableLayoutPanelGeneralDisplay);
			this.tabPageDisplay.Name = "tabPageDisplay";
			this.tabPageDisplay.Size = new System.Drawing.Size(488, 413);
			this.tabPageDisplay.Text = "General display";

			this.tableLayoutPanelGeneralDisplay.ColumnCount = 3;
			this.tableLayoutPanelGeneralDisplay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanelGeneralDisplay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanelGeneralDisplay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelGeneralDisplay.Controls.Add(this.labelSkin, 0, 11);
			this.tableLayoutPanelGeneralDisplay.Controls.Add(this.comboBoxSkins, 1, 11);
			this.tableLayoutPanelGeneralDisplay.Controls.Add(this.checkQtlNames, 0, 9);
			this.tableLayoutPanelGeneralDisplay.Controls.Add(this.checkSplash, 0, 10);
			this.tableLayoutPanelGeneralDisplay.Controls.Add(this.groupBoxOrf, 0, 0);
			this.tableLayoutPanelGeneralDisplay.Controls.Add(this.checkClearType, 0, 8);
			this.tableLayoutPanelGeneralDisplay.Controls.Add(this.checkEditShowInternalIds, 0, 7);
			this.tableLayoutPanelGeneralDisplay.Controls.Add(this.labelSpinnerStyle, 0, 3);
			this.tableLayoutPanelGeneralDisplay.Controls.Add(this.dropdownSpinnerStyle, 2, 3);
			this.tableLayoutPanelGeneralDisplay.Controls.Add(this.panelSpinnerPreview, 2, 4);
			this.tableLayoutPanelGeneralDisplay.Controls.Add(this.groupBoxBedGraphTrack, 0, 1);
			this.tableLayoutPanelGeneralDisplay.Controls.Add(this.checkBoxSyntenyAutoColor, 0, 6);
			this.tableLayoutPanelGeneralDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelGeneralDisplay.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanelGeneralDisplay.Name = "tableLayoutPanelGeneralDisplay";
			this.tableLayoutPanelGeneralDisplay.RowCount = 12;
			this.tableLayoutPanelGeneralDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelGeneralDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelGeneralDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
			this.tableLayoutPanelGeneralDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelGeneralDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 65F));
			this.tableLayoutPanelGeneralDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelGeneralDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelGeneralDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelGeneralDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelGeneralDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelGeneralDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelGeneralDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelGeneralDisplay.Size = new System.Drawing.Size(488, 413);
			this.tableLayoutPanelGeneralDisplay.TabIndex = 24;

			this.labelSkin.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelSkin.Location = new System.Drawing.Point(4, 393);
			this.labelSkin.Name = "labelSkin";
			this.labelSkin.Size = new System.Drawing.Size(23, 13);
			this.labelSkin.TabIndex = 22;
			this.labelSkin.Text = "Skin:";

			this.tableLayoutPanelGeneralDisplay.SetColumnSpan(this.comboBoxSkins, 2);
			this.comboBoxSkins.Dock = System.Windows.Forms.DockStyle.Fill;
			this.comboBoxSkins.Location = new System.Drawing.Point(33, 390);
			this.comboBoxSkins.Name = "comboBoxSkins";
			this.comboBoxSkins.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.comboBoxSkins.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.comboBoxSkins.Size = new System.Drawing.Size(452, 20);
			this.comboBoxSkins.TabIndex = 23;
			this.comboBoxSkins.SelectedIndexChanged += new System.EventHandler(this.comboBoxSkins_SelectedIndexChanged);

			this.tableLayoutPanelGeneralDisplay.SetColumnSpan(this.checkQtlNames, 3);
			this.checkQtlNames.EditValue = true;
			this.checkQtlNames.Location = new System.Drawing.Point(3, 338);
			this.checkQtlNames.Name = "checkQtlNames";
			this.checkQtlNames.Properties.Caption = "Show QTL Names";
			this.checkQtlNames.Size = new System.Drawing.Size(116, 20);
			this.checkQtlNames.TabIndex = 20;

			this.tableLayoutPanelGeneralDisplay.SetColumnSpan(this.checkSplash, 3);
			this.checkSplash.Location = new System.Drawing.Point(3, 364);
			this.checkSplash.Name = "checkSplash";
			this.checkSplash.Properties.Caption = "Show splash screen";
			this.checkSplash.Size = new System.Drawing.Size(121, 20);
			this.checkSplash.TabIndex = 19;

			this.tableLayoutPanelGeneralDisplay.SetColumnSpan(this.groupBoxOrf, 3);
			this.groupBoxOrf.Controls.Add(this.radioGroupOrf);
			this.groupBoxOrf.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxOrf.Location = new System.Drawing.Point(3, 3);
			this.groupBoxOrf.Name = "groupBoxOrf";
			this.groupBoxOrf.Size = new System.Drawing.Size(482, 48);
			this.groupBoxOrf.TabIndex = 17;
			this.groupBoxOrf.TabStop = false;
			this.groupBoxOrf.Text = "Display annotation ORFs";

			this.radioGroupOrf.EditValue = "Always";
			this.radioGroupOrf.Location = new System.Drawing.Point(4, 13);
			this.radioGroupOrf.Name = "radioGroupOrf";
			this.radioGroupOrf.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.radioGroupOrf.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
				new DevExpress.XtraEditors.Controls.RadioGroupItem("Always", "Always"),
				new DevExpress.XtraEditors.Controls.RadioGroupItem("Mouseover", "Only on Mouseover")});
			this.radioGroupOrf.Size = new System.Drawing.Size(251, 29);
			this.radioGroupOrf.TabIndex = 24;

			this.tableLayoutPanelGeneralDisplay.SetColumnSpan(this.checkClearType, 3);
			this.checkClearType.Location = new System.Drawing.Point(3, 312);
			this.checkClearType.Name = "checkClearType";
			this.checkClearType.Properties.Caption = "Use ClearType fonts (slower)";
			this.checkClearType.Size = new System.Drawing.Size(161, 20);
			this.checkClearType.TabIndex = 18;

			this.tableLayoutPanelGeneralDisplay.SetColumnSpan(this.checkEditShowInternalIds, 3);
			this.checkEditShowInternalIds.Location = new System.Drawing.Point(3, 286);
			this.checkEditShowInternalIds.Name = "checkEditShowInternalIds";
			this.checkEditShowInternalIds.Properties.Caption = "Show Internal IDs";
			this.checkEditShowInternalIds.Size = new System.Drawing.Size(150, 20);
			this.checkEditShowInternalIds.TabIndex = 25;

			this.labelSpinnerStyle.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.tableLayoutPanelGeneralDisplay.SetColumnSpan(this.labelSpinnerStyle, 2);
			this.labelSpinnerStyle.Location = new System.Drawing.Point(3, 146);
			this.labelSpinnerStyle.Name = "labelSpinnerStyle";
			this.labelSpinnerStyle.Size = new System.Drawing.Size(66, 13);
			this.labelSpinnerStyle.TabIndex = 26;
			this.labelSpinnerStyle.Text = "Spinner style:";

			this.dropdownSpinnerStyle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.dropdownSpinnerStyle.Location = new System.Drawing.Point(75, 143);
			this.dropdownSpinnerStyle.Name = "dropdownSpinnerStyle";
			this.dropdownSpinnerStyle.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.dropdownSpinnerStyle.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.dropdownSpinnerStyle.Size = new System.Drawing.Size(410, 20);
			this.dropdownSpinnerStyle.TabIndex = 27;
			this.dropdownSpinnerStyle.SelectedIndexChanged += new System.EventHandler(this.dropdownSpinnerStyle_SelectedIndexChanged);

			this.panelSpinnerPreview.Appearance.BackColor = System.Drawing.Color.White;
			this.panelSpinnerPreview.Appearance.Options.UseBackColor = true;
			this.panelSpinnerPreview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelSpinnerPreview.Location = new System.Drawing.Point(75, 169);
			this.panelSpinnerPreview.Name = "panelSpinnerPreview";
			this.panelSpinnerPreview.Size = new System.Drawing.Size(410, 59);
			this.panelSpinnerPreview.TabIndex = 28;

			this.tableLayoutPanelGeneralDisplay.SetColumnSpan(this.groupBoxBedGraphTrack, 3);
			this.groupBoxBedGraphTrack.Controls.Add(this.layoutQuant);
			this.groupBoxBedGraphTrack.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxBedGraphTrack.Location = new System.Drawing.Point(3, 57);
			this.groupBoxBedGraphTrack.Name = "groupBoxBedGraphTrack";
			this.groupBoxBedGraphTrack.Size = new System.Drawing.Size(482, 70);
			this.groupBoxBedGraphTrack.TabIndex = 29;
			this.groupBoxBedGraphTrack.TabStop = false;
			this.groupBoxBedGraphTrack.Text = "Quantitative Tracks";

			this.layoutQuant.ColumnCount = 2;
			this.layoutQuant.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutQuant.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutQuant.Controls.Add(this.checkDynamicallyScaleBedGraphValues, 0, 1);
			this.layoutQuant.Controls.Add(this.labelQuantTrackDisplayMode, 0, 0);
			this.layoutQuant.Controls.Add(this.comboBoxQuantDisplayMode, 1, 0);
			this.layoutQuant.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutQuant.Location = new System.Drawing.Point(3, 17);
			this.layoutQuant.Margin = new System.Windows.Forms.Padding(0);
			this.layoutQuant.Name = "layoutQuant";
			this.layoutQuant.RowCount = 2;
			this.layoutQuant.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutQuant.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutQuant.Size = new System.Drawing.Size(476, 50);
			this.layoutQuant.TabIndex = 27;

			this.layoutQuant.SetColumnSpan(this.checkDynamicallyScaleBedGraphValues, 2);
			this.checkDynamicallyScaleBedGraphValues.Location = new System.Drawing.Point(3, 29);
			this.checkDynamicallyScaleBedGraphValues.Name = "checkDynamicallyScaleBedGraphValues";
			this.checkDynamicallyScaleBedGraphValues.Properties.Caption = "Dynamically scale BedGraph values to viewport";
			this.checkDynamicallyScaleBedGraphValues.Size = new System.Drawing.Size(254, 20);
			this.checkDynamicallyScaleBedGraphValues.TabIndex = 26;

			this.labelQuantTrackDisplayMode.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelQuantTrackDisplayMode.AutoSize = true;
			this.labelQuantTrackDisplayMode.Location = new System.Drawing.Point(3, 6);
			this.labelQuantTrackDisplayMode.Name = "labelQuantTrackDisplayMode";
			this.labelQuantTrackDisplayMode.Size = new System.Drawing.Size(99, 13);
			this.labelQuantTrackDisplayMode.TabIndex = 1;
			this.labelQuantTrackDisplayMode.Text = "Default track style:";
			this.labelQuantTrackDisplayMode.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

			this.comboBoxQuantDisplayMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxQuantDisplayMode.Location = new System.Drawing.Point(108, 3);
			this.comboBoxQuantDisplayMode.Name = "comboBoxQuantDisplayMode";
			this.comboBoxQuantDisplayMode.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.comboBoxQuantDisplayMode.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.comboBoxQuantDisplayMode.Size = new System.Drawing.Size(365, 20);
			this.comboBoxQuantDisplayMode.TabIndex = 25;

			this.checkBoxSyntenyAutoColor.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.tableLayoutPanelGeneralDisplay.SetColumnSpan(this.checkBoxSyntenyAutoColor, 3);
			this.checkBoxSyntenyAutoColor.Location = new System.Drawing.Point(3, 260);
			this.checkBoxSyntenyAutoColor.Name = "checkBoxSyntenyAutoColor";
			this.checkBoxSyntenyAutoColor.Properties.Caption = "Auto-color synteny track elements";
			this.checkBoxSyntenyAutoColor.Size = new System.Drawing.Size(193, 20);
			this.checkBoxSyntenyAutoColor.TabIndex = 30;

			this.tabPageBalloon.Controls.Add(this.groupBoxAnnots);
			this.tabPageBalloon.Controls.Add(this.groupBoxBedGraph);
			this.tabPageBalloon.Name = "tabPageBalloon";
			this.tabPageBalloon.Size = new System.Drawing.Size(488, 413);
			this.tabPageBalloon.Text = "Balloon";

			this.groupBoxAnnots.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxAnnots.Controls.Add(this.textBoxMaxAnnots);
			this.groupBoxAnnots.Controls.Add(this.labelMaxAnnots);
			this.groupBoxAnnots.Controls.Add(this.checkAnnotPreview);
			this.groupBoxAnnots.Location = new System.Drawing.Point(3, 59);
			this.groupBoxAnnots.Name = "groupBoxAnnots";
			this.groupBoxAnnots.Size = new System.Drawing.Size(478, 73);
			this.groupBoxAnnots.TabIndex = 1;
			this.groupBoxAnnots.TabStop = false;
			this.groupBoxAnnots.Text = "Gene Annotations";

			this.textBoxMaxAnnots.Location = new System.Drawing.Point(11, 42);
			this.textBoxMaxAnnots.Name = "textBoxMaxAnnots";
			this.textBoxMaxAnnots.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.textBoxMaxAnnots.Size = new System.Drawing.Size(28, 21);
			this.textBoxMaxAnnots.TabIndex = 7;
			this.textBoxMaxAnnots.TextChanged += new System.EventHandler(this.textBoxMaxAnnots_TextChanged);

			this.labelMaxAnnots.AutoSize = true;
			this.labelMaxAnnots.Location = new System.Drawing.Point(45, 45);
			this.labelMaxAnnots.Name = "labelMaxAnnots";
			this.labelMaxAnnots.Size = new System.Drawing.Size(112, 13);
			this.labelMaxAnnots.TabIndex = 6;
			this.labelMaxAnnots.Text = "Maximum Annotations";

			this.checkAnnotPreview.EditValue = true;
			this.checkAnnotPreview.Location = new System.Drawing.Point(9, 20);
			this.checkAnnotPreview.Name = "checkAnnotPreview";
			this.checkAnnotPreview.Properties.Caption = "Show Annotation Preview";
			this.checkAnnotPreview.Size = new System.Drawing.Size(146, 20);
			this.checkAnnotPreview.TabIndex = 5;
			this.checkAnnotPreview.CheckedChanged += new System.EventHandler(this.checkAnnotPreview_CheckedChanged);

			this.groupBoxBedGraph.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxBedGraph.Controls.Add(this.checkQuanitativePreview);
			this.groupBoxBedGraph.Location = new System.Drawing.Point(3, 3);
			this.groupBoxBedGraph.Name = "groupBoxBedGraph";
			this.groupBoxBedGraph.Size = new System.Drawing.Size(478, 50);
			this.groupBoxBedGraph.TabIndex = 0;
			this.groupBoxBedGraph.TabStop = false;
			this.groupBoxBedGraph.Text = "Quantitative";

			this.checkQuanitativePreview.EditValue = true;
			this.checkQuanitativePreview.Location = new System.Drawing.Point(9, 22);
			this.checkQuanitativePreview.Name = "checkQuanitativePreview";
			this.checkQuanitativePreview.Properties.Caption = "Show Bed Graph/Wiggle Preview";
			this.checkQuanitativePreview.Size = new System.Drawing.Size(180, 20);
			this.checkQuanitativePreview.TabIndex = 0;

			this.tabPageSystem.Controls.Add(this.layoutSystem);
			this.tabPageSystem.Name = "tabPageSystem";
			this.tabPageSystem.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageSystem.Size = new System.Drawing.Size(488, 413);
			this.tabPageSystem.Text = "System";

			this.layoutSystem.ColumnCount = 4;
			this.layoutSystem.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutSystem.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutSystem.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutSystem.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutSystem.Controls.Add(this.btnGc, 3, 10);
			this.layoutSystem.Controls.Add(this.checkMultipleInstances, 0, 0);
			this.layoutSystem.Controls.Add(this.labelDbConnection, 0, 1);
			this.layoutSystem.Controls.Add(this.labelMemory, 1, 10);
			this.layoutSystem.Controls.Add(this.apiSelectionControl, 1, 2);
			this.layoutSystem.Controls.Add(this.dbSelectionControl, 1, 1);
			this.layoutSystem.Controls.Add(this.labelApiConnection, 0, 2);
			this.layoutSystem.Controls.Add(this.btnClearDiskCache, 3, 9);
			this.layoutSystem.Controls.Add(this.connectionControl, 1, 3);
			this.layoutSystem.Controls.Add(this.labelConnection, 0, 3);
			this.layoutSystem.Controls.Add(this.labelConnectionRestartWarning, 1, 5);
			this.layoutSystem.Controls.Add(this.checkBoxConnAdvanced, 0, 5);
			this.layoutSystem.Controls.Add(this.buttonLineBuffer, 0, 9);
			this.layoutSystem.Controls.Add(this.connectionGroupDetailsControl, 0, 6);
			this.layoutSystem.Controls.Add(this.checkConfirmExit, 3, 0);
			this.layoutSystem.Controls.Add(this.buttonApplyConnChanges, 1, 7);
			this.layoutSystem.Controls.Add(this.buttonDeleteSettings, 1, 9);
			this.layoutSystem.Controls.Add(this.buttonServerCache, 2, 9);
			this.layoutSystem.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutSystem.Location = new System.Drawing.Point(3, 3);
			this.layoutSystem.Name = "layoutSystem";
			this.layoutSystem.RowCount = 11;
			this.layoutSystem.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutSystem.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutSystem.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutSystem.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutSystem.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutSystem.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutSystem.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutSystem.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.layoutSystem.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutSystem.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutSystem.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutSystem.Size = new System.Drawing.Size(482, 407);
			this.layoutSystem.TabIndex = 5;

			this.btnGc.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.btnGc.Location = new System.Drawing.Point(386, 381);
			this.btnGc.Name = "btnGc";
			this.btnGc.Size = new System.Drawing.Size(93, 23);
			this.btnGc.TabIndex = 22;
			this.btnGc.Text = "Collect grabage";
			this.btnGc.Click += new System.EventHandler(this.buttonGc_Click);

			this.labelMemory.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelMemory.AutoSize = true;
			this.layoutSystem.SetColumnSpan(this.labelMemory, 2);
			this.labelMemory.Location = new System.Drawing.Point(350, 386);
			this.labelMemory.Name = "labelMemory";
			this.labelMemory.Size = new System.Drawing.Size(30, 13);
			this.labelMemory.TabIndex = 20;
			this.labelMemory.Text = "0 MB";
			this.labelMemory.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.labelMemory.Click += new System.EventHandler(this.labelMemory_Click);

			this.apiSelectionControl.AllowDisabledItem = true;
			this.apiSelectionControl.AutoHideDropdown = false;
			this.apiSelectionControl.BackColor = System.Drawing.Color.Transparent;
			this.layoutSystem.SetColumnSpan(this.apiSelectionControl, 3);
			this.apiSelectionControl.ConnectionKind = "API";
			this.apiSelectionControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.apiSelectionControl.Location = new System.Drawing.Point(90, 61);
			this.apiSelectionControl.Name = "apiSelectionControl";
			this.apiSelectionControl.Size = new System.Drawing.Size(389, 26);
			this.apiSelectionControl.TabIndex = 22;

			this.dbSelectionControl.AutoHideDropdown = false;
			this.dbSelectionControl.BackColor = System.Drawing.Color.Transparent;
			this.layoutSystem.SetColumnSpan(this.dbSelectionControl, 3);
			this.dbSelectionControl.ConnectionKind = "DB";
			this.dbSelectionControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dbSelectionControl.Location = new System.Drawing.Point(90, 29);
			this.dbSelectionControl.Name = "dbSelectionControl";
			this.dbSelectionControl.Size = new System.Drawing.Size(389, 26);
			this.dbSelectionControl.TabIndex = 18;
			this.dbSelectionControl.SelectedConnectionChanged += new System.EventHandler<Garvanor.Controls.Db.SelectedConnectionChangedEventArgs>(this.dbSelectionControl_SelectedConnectionChanged);

			this.labelApiConnection.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelApiConnection.AutoSize = true;
			this.labelApiConnection.Location = new System.Drawing.Point(21, 67);
			this.labelApiConnection.Name = "labelApiConnection";
			this.labelApiConnection.Size = new System.Drawing.Size(63, 13);
			this.labelApiConnection.TabIndex = 23;
			this.labelApiConnection.Text = "API Server:";
			this.labelApiConnection.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

			this.btnClearDiskCache.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.btnClearDiskCache.Location = new System.Drawing.Point(386, 352);
			this.btnClearDiskCache.Name = "btnClearDiskCache";
			this.btnClearDiskCache.Size = new System.Drawing.Size(93, 23);
			this.btnClearDiskCache.TabIndex = 25;
			this.btnClearDiskCache.Text = "Clear disk cache";
			this.btnClearDiskCache.Click += new System.EventHandler(this.btnClearDiskCache_Click);

			this.layoutSystem.SetColumnSpan(this.connectionControl, 3);
			this.connectionControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.connectionControl.Location = new System.Drawing.Point(90, 93);
			this.connectionControl.Name = "connectionControl";
			this.connectionControl.Size = new System.Drawing.Size(389, 27);
			this.connectionControl.TabIndex = 27;
			this.connectionControl.Visible = false;
			this.connectionControl.SelectedGroupChanged += new System.EventHandler(this.connectionControl_SelectedGroupChanged);

			this.labelConnection.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelConnection.Location = new System.Drawing.Point(26, 100);
			this.labelConnection.Name = "labelConnection";
			this.labelConnection.Size = new System.Drawing.Size(58, 13);
			this.labelConnection.TabIndex = 28;
			this.labelConnection.Text = "Connection:";
			this.labelConnection.Visible = false;

			this.labelConnectionRestartWarning.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.labelConnectionRestartWarning.Appearance.ForeColor = System.Drawing.Color.Red;
			this.labelConnectionRestartWarning.Appearance.Options.UseForeColor = true;
			this.layoutSystem.SetColumnSpan(this.labelConnectionRestartWarning, 3);
			this.labelConnectionRestartWarning.Location = new System.Drawing.Point(177, 129);
			this.labelConnectionRestartWarning.Name = "labelConnectionRestartWarning";
			this.labelConnectionRestartWarning.Size = new System.Drawing.Size(215, 13);
			this.labelConnectionRestartWarning.TabIndex = 29;
			this.labelConnectionRestartWarning.Text = "Warning: Garvanor restart will be required";
			this.labelConnectionRestartWarning.Visible = false;

			this.checkBoxConnAdvanced.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.checkBoxConnAdvanced.Location = new System.Drawing.Point(9, 126);
			this.checkBoxConnAdvanced.Name = "checkBoxConnAdvanced";
			this.checkBoxConnAdvanced.Properties.Caption = "Advanced";
			this.checkBoxConnAdvanced.Size = new System.Drawing.Size(75, 20);
			this.checkBoxConnAdvanced.TabIndex = 30;
			this.checkBoxConnAdvanced.CheckedChanged += new System.EventHandler(this.checkBoxConnAdvanced_CheckedChanged);

			this.buttonLineBuffer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonLineBuffer.Location = new System.Drawing.Point(3, 352);
			this.buttonLineBuffer.Name = "buttonLineBuffer";
			this.buttonLineBuffer.Size = new System.Drawing.Size(81, 23);
			this.buttonLineBuffer.TabIndex = 26;
			this.buttonLineBuffer.Text = "&Debug log...";
			this.buttonLineBuffer.Click += new System.EventHandler(this.buttonLineBuffer_Click);

			this.layoutSystem.SetColumnSpan(this.connectionGroupDetailsControl, 4);
			this.connectionGroupDetailsControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.connectionGroupDetailsControl.Location = new System.Drawing.Point(3, 152);
			this.connectionGroupDetailsControl.Name = "connectionGroupDetailsControl";
			this.layoutSystem.SetRowSpan(this.connectionGroupDetailsControl, 2);
			this.connectionGroupDetailsControl.Size = new System.Drawing.Size(476, 165);
			this.connectionGroupDetailsControl.TabIndex = 31;
			this.connectionGroupDetailsControl.Visible = false;
			this.connectionGroupDetailsControl.ResourceEnabledChanged += new System.EventHandler(this.connectionGroupDetailsControl_ResourceEnabledChanged);

			this.checkConfirmExit.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.checkConfirmExit.EditValue = true;
			this.checkConfirmExit.Location = new System.Drawing.Point(398, 3);
			this.checkConfirmExit.Name = "checkConfirmExit";
			this.checkConfirmExit.Properties.Caption = "Confirm Exit";
			this.checkConfirmExit.Size = new System.Drawing.Size(81, 20);
			this.checkConfirmExit.TabIndex = 24;

			this.buttonApplyConnChanges.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.layoutSystem.SetColumnSpan(this.buttonApplyConnChanges, 4);
			this.buttonApplyConnChanges.Location = new System.Drawing.Point(167, 323);
			this.buttonApplyConnChanges.Name = "buttonApplyConnChanges";
			this.buttonApplyConnChanges.Size = new System.Drawing.Size(148, 23);
			this.buttonApplyConnChanges.TabIndex = 32;
			this.buttonApplyConnChanges.Text = "&Apply connection changes";
			this.buttonApplyConnChanges.Visible = false;
			this.buttonApplyConnChanges.Click += new System.EventHandler(this.buttonApplyConnChanges_Click);

			this.buttonDeleteSettings.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonDeleteSettings.Location = new System.Drawing.Point(153, 352);
			this.buttonDeleteSettings.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
			this.buttonDeleteSettings.Name = "buttonDeleteSettings";
			this.buttonDeleteSettings.Size = new System.Drawing.Size(129, 23);
			this.buttonDeleteSettings.TabIndex = 33;
			this.buttonDeleteSettings.Text = "Delete all user settings";
			this.buttonDeleteSettings.Click += new System.EventHandler(this.buttonDeleteSettings_Click);

			this.buttonServerCache.Location = new System.Drawing.Point(293, 352);
			this.buttonServerCache.Name = "buttonServerCache";
			this.buttonServerCache.Size = new System.Drawing.Size(87, 23);
			this.buttonServerCache.TabIndex = 34;
			this.buttonServerCache.Text = "Server cache...";
			this.buttonServerCache.Click += new System.EventHandler(this.buttonServerCache_Click);

			this.tabPageAuth.Controls.Add(this.tableLayoutPanel1);
			this.tabPageAuth.Name = "tabPageAuth";
			this.tabPageAuth.Size = new System.Drawing.Size(488, 413);
			this.tabPageAuth.Text = "Authentication";

			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.labelLogin, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.textBoxLogin, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.buttonLogout, 1, 1);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(488, 413);
			this.tableLayoutPanel1.TabIndex = 0;

			this.labelLogin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Right)));
			this.labelLogin.Location = new System.Drawing.Point(3, 3);
			this.labelLogin.Name = "labelLogin";
			this.labelLogin.Size = new System.Drawing.Size(64, 13);
			this.labelLogin.TabIndex = 3;
			this.labelLogin.Text = "Logged in as:";

			this.textBoxLogin.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxLogin.Location = new System.Drawing.Point(73, 3);
			this.textBoxLogin.Name = "textBoxLogin";
			this.textBoxLogin.Size = new System.Drawing.Size(412, 20);
			this.textBoxLogin.TabIndex = 4;

			this.buttonLogout.Location = new System.Drawing.Point(73, 29);
			this.buttonLogout.Name = "buttonLogout";
			this.buttonLogout.Size = new System.Drawing.Size(75, 23);
			this.buttonLogout.TabIndex = 5;
			this.buttonLogout.Text = "Logout";
			this.buttonLogout.Click += new System.EventHandler(this.buttonLogout_Click);

			this.tabPageDebug.Controls.Add(this.layoutDebug);
			this.tabPageDebug.Name = "tabPageDebug";
			this.tabPageDebug.Size = new System.Drawing.Size(488, 413);
			this.tabPageDebug.Text = "Debug";

			this.layoutDebug.ColumnCount = 1;
			this.layoutDebug.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutDebug.Controls.Add(this.groupBoxApiLatency, 0, 2);
			this.layoutDebug.Controls.Add(this.groupBoxDbLatency, 0, 0);
			this.layoutDebug.Controls.Add(this.layoutLatencyButtons, 0, 1);
			this.layoutDebug.Controls.Add(this.buttonWipeSettings, 0, 3);
			this.layoutDebug.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutDebug.Location = new System.Drawing.Point(0, 0);
			this.layoutDebug.Name = "layoutDebug";
			this.layoutDebug.RowCount = 5;
			this.layoutDebug.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutDebug.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutDebug.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutDebug.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutDebug.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutDebug.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.layoutDebug.Size = new System.Drawing.Size(488, 413);
			this.layoutDebug.TabIndex = 24;

			this.groupBoxApiLatency.Controls.Add(this.checkBoxSameAsDb);
			this.groupBoxApiLatency.Controls.Add(this.sliderApiLatency);
			this.groupBoxApiLatency.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxApiLatency.Location = new System.Drawing.Point(3, 117);
			this.groupBoxApiLatency.Name = "groupBoxApiLatency";
			this.groupBoxApiLatency.Size = new System.Drawing.Size(482, 77);
			this.groupBoxApiLatency.TabIndex = 23;
			this.groupBoxApiLatency.TabStop = false;
			this.groupBoxApiLatency.Text = "API Latency: 0 ms";

			this.checkBoxSameAsDb.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBoxSameAsDb.EditValue = true;
			this.checkBoxSameAsDb.Location = new System.Drawing.Point(370, -2);
			this.checkBoxSameAsDb.Name = "checkBoxSameAsDb";
			this.checkBoxSameAsDb.Properties.AutoWidth = true;
			this.checkBoxSameAsDb.Properties.Caption = "Same as Database";
			this.checkBoxSameAsDb.Size = new System.Drawing.Size(112, 20);
			this.checkBoxSameAsDb.TabIndex = 24;
			this.checkBoxSameAsDb.CheckedChanged += new System.EventHandler(this.checkBoxSameAsDb_CheckedChanged);

			this.sliderApiLatency.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sliderApiLatency.EditValue = new DevExpress.XtraEditors.Repository.TrackBarRange(0, 0);
			this.sliderApiLatency.Location = new System.Drawing.Point(3, 17);
			this.sliderApiLatency.Name = "sliderApiLatency";
			this.sliderApiLatency.Properties.LabelAppearance.Options.UseTextOptions = true;
			this.sliderApiLatency.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			trackBarLabel1.Label = "0";
			trackBarLabel2.Label = "2000";
			trackBarLabel2.Value = 2000;
			trackBarLabel3.Label = "4000";
			trackBarLabel3.Value = 4000;
			trackBarLabel4.Label = "6000";
			trackBarLabel4.Value = 6000;
			trackBarLabel5.Label = "8000";
			trackBarLabel5.Value = 8000;
			trackBarLabel6.Label = "10000";
			trackBarLabel6.Value = 10000;
			this.sliderApiLatency.Properties.Labels.AddRange(new DevExpress.XtraEditors.Repository.TrackBarLabel[] {
				trackBarLabel1,
				trackBarLabel2,
				trackBarLabel3,
				trackBarLabel4,
				trackBarLabel5,
				trackBarLabel6});
			this.sliderApiLatency.Properties.Maximum = 10000;
			this.sliderApiLatency.Properties.ShowLabels = true;
			this.sliderApiLatency.Properties.TickFrequency = 1000;
			this.sliderApiLatency.Size = new System.Drawing.Size(476, 57);
			this.sliderApiLatency.TabIndex = 23;
			this.sliderApiLatency.EditValueChanged += new System.EventHandler(this.sliderApiLatency_EditValueChanged);

			this.groupBoxDbLatency.Controls.Add(this.sliderDbLatency);
			this.groupBoxDbLatency.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxDbLatency.Location = new System.Drawing.Point(3, 3);
			this.groupBoxDbLatency.Name = "groupBoxDbLatency";
			this.groupBoxDbLatency.Size = new System.Drawing.Size(482, 77);
			this.groupBoxDbLatency.TabIndex = 19;
			this.groupBoxDbLatency.TabStop = false;
			this.groupBoxDbLatency.Text = "DB Latency: 0 ms";

			this.sliderDbLatency.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sliderDbLatency.EditValue = new DevExpress.XtraEditors.Repository.TrackBarRange(0, 0);
			this.sliderDbLatency.Location = new System.Drawing.Point(3, 17);
			this.sliderDbLatency.Name = "sliderDbLatency";
			this.sliderDbLatency.Properties.LabelAppearance.Options.UseTextOptions = true;
			this.sliderDbLatency.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			trackBarLabel7.Label = "0";
			trackBarLabel8.Label = "2000";
			trackBarLabel8.Value = 2000;
			trackBarLabel9.Label = "4000";
			trackBarLabel9.Value = 4000;
			trackBarLabel10.Label = "6000";
			trackBarLabel10.Value = 6000;
			trackBarLabel11.Label = "8000";
			trackBarLabel11.Value = 8000;
			trackBarLabel12.Label = "10000";
			trackBarLabel12.Value = 10000;
			this.sliderDbLatency.Properties.Labels.AddRange(new DevExpress.XtraEditors.Repository.TrackBarLabel[] {
				trackBarLabel7,
				trackBarLabel8,
				trackBarLabel9,
				trackBarLabel10,
				trackBarLabel11,
				trackBarLabel12});
			this.sliderDbLatency.Properties.Maximum = 10000;
			this.sliderDbLatency.Properties.ShowLabels = true;
			this.sliderDbLatency.Properties.TickFrequency = 1000;
			this.sliderDbLatency.Size = new System.Drawing.Size(476, 57);
			this.sliderDbLatency.TabIndex = 23;
			this.sliderDbLatency.EditValueChanged += new System.EventHandler(this.sliderDbLatency_EditValueChanged);

			this.layoutLatencyButtons.ColumnCount = 4;
			this.layoutLatencyButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutLatencyButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutLatencyButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutLatencyButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutLatencyButtons.Controls.Add(this.buttonLatencyZero, 0, 0);
			this.layoutLatencyButtons.Controls.Add(this.buttonLatencySlow, 2, 0);
			this.layoutLatencyButtons.Controls.Add(this.buttonLatencyTypical, 1, 0);
			this.layoutLatencyButtons.Dock = System.Windows.Forms.DockStyle.Top;
			this.layoutLatencyButtons.Location = new System.Drawing.Point(0, 83);
			this.layoutLatencyButtons.Margin = new System.Windows.Forms.Padding(0);
			this.layoutLatencyButtons.Name = "layoutLatencyButtons";
			this.layoutLatencyButtons.RowCount = 2;
			this.layoutLatencyButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutLatencyButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutLatencyButtons.Size = new System.Drawing.Size(488, 31);
			this.layoutLatencyButtons.TabIndex = 24;

			this.buttonLatencyZero.Location = new System.Drawing.Point(3, 3);
			this.buttonLatencyZero.Name = "buttonLatencyZero";
			this.buttonLatencyZero.Size = new System.Drawing.Size(56, 23);
			this.buttonLatencyZero.TabIndex = 20;
			this.buttonLatencyZero.Text = "Zero";
			this.buttonLatencyZero.Click += new System.EventHandler(this.buttonLatencyZero_Click);

			this.buttonLatencySlow.Location = new System.Drawing.Point(127, 3);
			this.buttonLatencySlow.Name = "buttonLatencySlow";
			this.buttonLatencySlow.Size = new System.Drawing.Size(56, 23);
			this.buttonLatencySlow.TabIndex = 22;
			this.buttonLatencySlow.Text = "Slow";
			this.buttonLatencySlow.Click += new System.EventHandler(this.buttonLatencySlow_Click);

			this.buttonLatencyTypical.Location = new System.Drawing.Point(65, 3);
			this.buttonLatencyTypical.Name = "buttonLatencyTypical";
			this.buttonLatencyTypical.Size = new System.Drawing.Size(56, 23);
			this.buttonLatencyTypical.TabIndex = 21;
			this.buttonLatencyTypical.Text = "Typical";
			this.buttonLatencyTypical.Click += new System.EventHandler(this.buttonLatencyTypical_Click);

			this.buttonWipeSettings.Location = new System.Drawing.Point(3, 200);
			this.buttonWipeSettings.Name = "buttonWipeSettings";
			this.buttonWipeSettings.Size = new System.Drawing.Size(265, 23);
			this.buttonWipeSettings.TabIndex = 25;
			this.buttonWipeSettings.Text = "Delete stored control settings (requires restart)";
			this.buttonWipeSettings.Click += new System.EventHandler(this.buttonWipeSettings_Click);

			this.layoutMain.ColumnCount = 3;
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutMain.Controls.Add(this.btnCancel, 2, 1);
			this.layoutMain.Controls.Add(this.tabControlMain, 0, 0);
			this.layoutMain.Controls.Add(this.btnOK, 1, 1);
			this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutMain.Location = new System.Drawing.Point(0, 0);
			this.layoutMain.Name = "layoutMain";
			this.layoutMain.RowCount = 2;
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.Size = new System.Drawing.Size(496, 473);
			this.layoutMain.TabIndex = 22;

			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(496, 473);
			this.Controls.Add(this.layoutMain);
			this.IconOptions.Icon = ((System.Drawing.Icon)(resources.GetObject("SettingsForm.IconOptions.Icon")));
			this.IconOptions.ShowIcon = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsForm";
			this.helpProvider1.SetShowHelp(this, true);
			this.ShowInTaskbar = false;
			this.Text = "Settings";
			this.Load += new System.EventHandler(this.SettingsForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.checkAAAdding.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkAAClosing.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarWheelIncrement.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarWheelIncrement)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.chkUseWheel.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxTrackPanel.Properties)).EndInit();
			this.groupBoxZoom.ResumeLayout(false);
			this.groupBoxZoom.PerformLayout();
			this.layoutZoom.ResumeLayout(false);
			this.layoutZoom.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBarDClick.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarDClick)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkConnectNeighbors.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarTransparency.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarTransparency)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkMultipleInstances.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tabControlMain)).EndInit();
			this.tabControlMain.ResumeLayout(false);
			this.tabPagePlate.ResumeLayout(false);
			this.layoutPlateDisplay.ResumeLayout(false);
			this.layoutPlateDisplay.PerformLayout();
			this.groupBoxConnectors.ResumeLayout(false);
			this.layoutConnectors.ResumeLayout(false);
			this.layoutConnectors.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkPrefetchLinks.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkAutoPin.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkAnnotTrackQualityMarks.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxTrackLabelPlacement.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxTrackLabelInfo.Properties)).EndInit();
			this.tabPageDisplay.ResumeLayout(false);
			this.tableLayoutPanelGeneralDisplay.ResumeLayout(false);
			this.tableLayoutPanelGeneralDisplay.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxSkins.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkQtlNames.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkSplash.Properties)).EndInit();
			this.groupBoxOrf.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radioGroupOrf.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkClearType.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkEditShowInternalIds.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dropdownSpinnerStyle.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.panelSpinnerPreview)).EndInit();
			this.groupBoxBedGraphTrack.ResumeLayout(false);
			this.layoutQuant.ResumeLayout(false);
			this.layoutQuant.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkDynamicallyScaleBedGraphValues.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxQuantDisplayMode.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxSyntenyAutoColor.Properties)).EndInit();
			this.tabPageBalloon.ResumeLayout(false);
			this.groupBoxAnnots.ResumeLayout(false);
			this.groupBoxAnnots.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkAnnotPreview.Properties)).EndInit();
			this.groupBoxBedGraph.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.checkQuanitativePreview.Properties)).EndInit();
			this.tabPageSystem.ResumeLayout(false);
			this.layoutSystem.ResumeLayout(false);
			this.layoutSystem.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxConnAdvanced.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.checkConfirmExit.Properties)).EndInit();
			this.tabPageAuth.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxLogin.Properties)).EndInit();
			this.tabPageDebug.ResumeLayout(false);
			this.layoutDebug.ResumeLayout(false);
			this.groupBoxApiLatency.ResumeLayout(false);
			this.groupBoxApiLatency.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxSameAsDb.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sliderApiLatency.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sliderApiLatency)).EndInit();
			this.groupBoxDbLatency.ResumeLayout(false);
			this.groupBoxDbLatency.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.sliderDbLatency.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sliderDbLatency)).EndInit();
			this.layoutLatencyButtons.ResumeLayout(false);
			this.layoutMain.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private DevExpress.XtraEditors.SimpleButton btnOK;
		private DevExpress.XtraEditors.SimpleButton btnCancel;
		public DevExpress.XtraEditors.CheckEdit checkAAAdding;
		public DevExpress.XtraEditors.CheckEdit checkAAClosing;
		private System.Windows.Forms.Label labelMouseWheelValue;
		/// <summary>
		/// Ranges from 1 to 10 and is bound to labelWheelZoom.
		/// </summary>
		private TorleNex.DevEx.TrackBarControlEx trackBarWheelIncrement;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label labelWheelZoom;
		private System.Windows.Forms.GroupBox groupBoxZoom;
		private System.Windows.Forms.Label labelDClickZoom;
		/// <summary>
		/// Ranges from 1 to 10 and is bound to labelDClickZoom.
		/// </summary>
		private TorleNex.DevEx.TrackBarControlEx trackBarDClick;
		private System.Windows.Forms.Label labelDoubleClickValue;
		private DevExpress.XtraEditors.CheckEdit checkConnectNeighbors;
		/// <summary>
		/// Ranges from 0 to 255 and is used directly as the connector pen transparency and the
		/// ribbon alpha.
		/// </summary>
		private TorleNex.DevEx.TrackBarControlEx trackBarTransparency;
		private DevExpress.XtraEditors.CheckEdit chkUseWheel;
		private Garvanor.Controls.Db.DbSelectionControl dbSelectionControl;
		private System.Windows.Forms.Label labelDbConnection;
		private DevExpress.XtraEditors.CheckEdit checkMultipleInstances;
		private DevExpress.XtraTab.XtraTabControl tabControlMain;
		private DevExpress.XtraTab.XtraTabPage tabPagePlate;
		private DevExpress.XtraTab.XtraTabPage tabPageSystem;
		private DevExpress.XtraTab.XtraTabPage tabPageDebug;
		private System.Windows.Forms.GroupBox groupBoxDbLatency;
		private DevExpress.XtraEditors.CheckEdit checkAutoPin;
		private DevExpress.XtraEditors.SimpleButton buttonLatencySlow;
		private DevExpress.XtraEditors.SimpleButton buttonLatencyTypical;
		private DevExpress.XtraEditors.SimpleButton buttonLatencyZero;
		private Garvanor.Controls.Db.DbSelectionControl apiSelectionControl;
		private System.Windows.Forms.Label labelApiConnection;
		private DevExpress.XtraTab.XtraTabPage tabPageDisplay;
		private TorleNex.DevEx.ComboBoxEditEx comboBoxTrackPanel;
		private System.Windows.Forms.Label labelTrackPanel;
		private DevExpress.XtraEditors.CheckEdit checkQtlNames;
		private DevExpress.XtraEditors.CheckEdit checkSplash;
		private DevExpress.XtraEditors.CheckEdit checkClearType;
		private System.Windows.Forms.GroupBox groupBoxOrf;
		private System.Windows.Forms.GroupBox groupBoxApiLatency;
		/// <summary>
		/// Ranges from 0 to 10000. While "Same as Database" is checked, AdjustLatencies overwrites
		/// it with the DB range.
		/// </summary>
		private DevExpress.XtraEditors.RangeTrackBarControl sliderApiLatency;
		private DevExpress.XtraEditors.RangeTrackBarControl sliderDbLatency;
		private DevExpress.XtraEditors.CheckEdit checkBoxSameAsDb;
		private DevExpress.XtraEditors.LabelControl labelSkin;
		private TorleNex.DevEx.ComboBoxEditEx comboBoxSkins;
		private DevExpress.XtraEditors.RadioGroup radioGroupOrf;
		private System.Windows.Forms.GroupBox groupBoxConnectors;
		private DevExpress.XtraTab.XtraTabPage tabPageBalloon;
		private System.Windows.Forms.GroupBox groupBoxBedGraph;
		private DevExpress.XtraEditors.CheckEdit checkQuanitativePreview;
		private System.Windows.Forms.GroupBox groupBoxAnnots;
		/// <summary>
		/// A plain text box whose content is limited to empty text or a positive integer by
		/// textBoxMaxAnnots_TextChanged.
		/// </summary>
		private System.Windows.Forms.TextBox textBoxMaxAnnots;
		private System.Windows.Forms.Label labelMaxAnnots;
		private DevExpress.XtraEditors.CheckEdit checkAnnotPreview;
		private System.Windows.Forms.TableLayoutPanel layoutSystem;
		private DevExpress.XtraEditors.SimpleButton btnClearDiskCache;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanelGeneralDisplay;
		private System.Windows.Forms.Label labelQuantTrackDisplayMode;
		private DevExpress.XtraEditors.ComboBoxEdit comboBoxQuantDisplayMode;
		private System.Windows.Forms.TableLayoutPanel layoutDebug;
		private System.Windows.Forms.TableLayoutPanel layoutLatencyButtons;
		private DevExpress.XtraEditors.SimpleButton buttonWipeSettings;
		private System.Windows.Forms.TableLayoutPanel layoutConnectors;
		private DevExpress.XtraEditors.CheckEdit checkPrefetchLinks;
		private System.Windows.Forms.Label labelOpaque;
		private System.Windows.Forms.Label labelTransparent;
		private System.Windows.Forms.TableLayoutPanel layoutPlateDisplay;
		private System.Windows.Forms.TableLayoutPanel layoutZoom;
		private DevExpress.XtraEditors.SimpleButton buttonLineBuffer;
		private DevExpress.XtraEditors.CheckEdit checkEditShowInternalIds;
		private DevExpress.XtraEditors.LabelControl labelSpinnerStyle;
		private DevExpress.XtraEditors.ComboBoxEdit dropdownSpinnerStyle;
		private DevExpress.XtraEditors.PanelControl panelSpinnerPreview;
		private System.Windows.Forms.GroupBox groupBoxBedGraphTrack;
		private DevExpress.XtraEditors.CheckEdit checkDynamicallyScaleBedGraphValues;
		/// <summary>
		/// Starts hidden; its visibility also decides whether the restart warning can appear.
		/// </summary>
		private Garvanor.Controls.Db.ConnectionGroupSelectionControl connectionControl;
		private DevExpress.XtraEditors.LabelControl labelConnection;
		private DevExpress.XtraEditors.LabelControl labelConnectionRestartWarning;
		private DevExpress.XtraEditors.CheckEdit checkBoxConnAdvanced;
		/// <summary>
		/// Starts hidden and is shown only in connection-group mode with Advanced checked.
		/// </summary>
		private Garvanor.Controls.Db.ConnectionGroupDetailsControl connectionGroupDetailsControl;
		private DevExpress.XtraEditors.SimpleButton btnGc;
		private System.Windows.Forms.Label labelMemory;
		private DevExpress.XtraEditors.CheckEdit checkConfirmExit;
		private DevExpress.XtraEditors.SimpleButton buttonApplyConnChanges;
		private DevExpress.XtraEditors.CheckEdit checkAnnotTrackQualityMarks;
		private DevExpress.XtraEditors.SimpleButton buttonDeleteSettings;
		private System.Windows.Forms.Label labelTrackLabel;
		private TorleNex.DevEx.ComboBoxEditEx comboBoxTrackLabelPlacement;
		private TorleNex.DevEx.ComboBoxEditEx comboBoxTrackLabelInfo;
		private System.Windows.Forms.Label labelTrackLabelPlacement;
		private System.Windows.Forms.Label labelTrackLabelInfo;
		private DevExpress.XtraTab.XtraTabPage tabPageAuth;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private DevExpress.XtraEditors.LabelControl labelLogin;
		private DevExpress.XtraEditors.TextEdit textBoxLogin;
		private DevExpress.XtraEditors.SimpleButton buttonLogout;
		private System.Windows.Forms.TableLayoutPanel layoutMain;
		private System.Windows.Forms.TableLayoutPanel layoutQuant;
		private DevExpress.XtraEditors.CheckEdit checkBoxSyntenyAutoColor;
		/// <summary>
		/// Hidden unless the server-admin feature is on, and enabled only while the cache service
		/// reports itself available.
		/// </summary>
		private DevExpress.XtraEditors.SimpleButton buttonServerCache;
	}
}
