/*
 * A WinForms user control that pairs a DevExpress grid-lookup dropdown of connection credentials
 * with a small panel that draws signal bars for connection latency. The CredentialsManager comes
 * from Hades.TryGet on load or from direct assignment. It supplies the items: credentials filtered
 * by ConnectionKind, sorted by label, and optionally led by a dummy Disabled entry. Its
 * LatencyChanged event, and CredentialsChanged when ToggleEvents sees the dropdown turned off,
 * trigger repaints and rebuilds through UIThread. A _busy flag keeps EditValueChanged quiet while
 * the control sets the selection itself, so only user picks raise SelectedConnectionChanged and,
 * with AutoSetSelectedConnection, update the manager.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Qualara;
using Qualara.Config;
using Qualara.GUI;
using Qualara.Threading;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace Garvanor.Controls.Db
{
	public class DbSelectionControl : UserControl
	{

		#region Constants

		/// <summary>
		/// Ordered from slowest to fastest; GetBars scans from the end, so 80 ms passes 100 at
		/// index 3 and gives 4 bars, 300 ms first passes 500 at index 1 and gives 2 bars, and 1500
		/// ms passes none and gives 1 bar. The length also sets the maximum bar count drawn.
		/// </summary>
		private static readonly long[] LATENCY_THRESHOLDS = new[] { 1000L, 500L, 250L, 100L };

		/// <summary>
		/// Width of the bar area drawn in each grid status cell, and the designer height of the
		/// control and of the signal panel.
		/// </summary>
		private const int SIGNAL_WIDTH = 26;

		#endregion

		#region Fields

		private CredentialsManager _credentialsManager;
		private bool _autoHideDropdown;
		private bool _dropdownVisible;
		private string _connectionKind;
		private bool _allowDisabledItem;
		/// <summary>
		/// True while the control changes the data source or selection itself, so
		/// comboBox_EditValueChanged ignores those edits.
		/// </summary>
		private bool _busy;
		/// <summary>
		/// Recognised by reference rather than by value; it is replaced with one carrying the new
		/// Kind whenever ConnectionKind changes.
		/// </summary>
		private DummyConnectionCredentials _disabledItem;

		private IContainer components;
		private TableLayoutPanel layoutMain;
		private ToolTip toolTipSignal;
		private DoubleBufferedPanel panelSignal;
		private GridLookUpEdit comboBox;
		private GridView comboBoxView;
		private GridColumn colConnectionName;
		private GridColumn colConnectionStatus;

		#endregion

		#region Properties

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CredentialsManager CredentialsManager
		{
			get { return _credentialsManager; }
			// Handlers are detached from the old manager before the swap; assigning null leaves
			// the current items in place.
			set
			{
				if (_credentialsManager == value) return;

				if (_credentialsManager != null)
				{
					_credentialsManager.CredentialsChanged -= credentialsManager_CredentialsChanged;
					_credentialsManager.LatencyChanged -= credentialsManager_LatencyChanged;
				}
				_credentialsManager = value;

				if (value != null)
				{
					ToggleEvents();
					RebuildItems();
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ConnectionCredentials SelectedConnection
		{
			get
			{
				// Yields null while EditValue is not a credentials object, as with the empty
				// string set in InitializeComponent.
				return comboBox.EditValue as ConnectionCredentials;
			}
			set
			{
				SetSelectedConnection(value);
			}
		}

		[Description("Fires when the currently selected connection is changed in the dropdown.")]
		public event EventHandler<SelectedConnectionChangedEventArgs> SelectedConnectionChanged;

		public override Font Font
		{
			get { return base.Font; }
			set
			{
				base.Font = value;
				comboBox.Font = value;
			}
		}

		[Description("If true, the dropdown box will be hidden if it contains less than two items. Default is true.")]
		[DefaultValue(true)]
		public bool AutoHideDropdown
		{
			get
			{
				return _autoHideDropdown;
			}

			set
			{
				if (_autoHideDropdown != value)
				{
					_autoHideDropdown = value;
					ShowHideComboBox();
				}
			}
		}

		[Description("If false, the connection dropdown will be hidden, and only the signal bars will be visible. Default is true.")]
		[DefaultValue(true)]
		public bool DropdownVisible
		{
			get
			{
				return _dropdownVisible;
			}

			set
			{
				if (_dropdownVisible != value)
				{
					ToggleEvents();
					_dropdownVisible = value;
					ShowHideComboBox();
				}
			}
		}

		[Description("If true, the default connection in the underlying CredentialsManager will automatically be changed when a dropdown selection is made. Default is false.")]
		[DefaultValue(false)]
		public bool AutoSetSelectedConnection
		{
			get;
			set;
		}

		[Description("If not null, restricts the connections managed by this control to the given kind")]
		public string ConnectionKind
		{
			get
			{
				return _connectionKind;
			}

			set
			{
				// The static Equals handles null on either side, so switching between null and a
				// kind still rebuilds.
				if (Equals(_connectionKind, value)) return;

				_connectionKind = value;
				_disabledItem = new DummyConnectionCredentials {Kind = value};
				RebuildItems();
			}
		}

		[Description("If true, allows the user to turn the connection of.")]
		[DefaultValue(false)]
		public bool AllowDisabledItem
		{
			get
			{
				return _allowDisabledItem;
			}

			set
			{
				if (_allowDisabledItem == value) return;

				_allowDisabledItem = value;
				RebuildItems();
			}
		}

		#endregion

		#region Constructors

		public DbSelectionControl()
		{
			_connectionKind = null;
            _autoHideDropdown = true;
            _dropdownVisible = true;
			AutoSetSelectedConnection = false;

			_busy = false;

			_disabledItem = new DummyConnectionCredentials();
            _allowDisabledItem = false;

            InitializeComponent();
		}

		#endregion

		#region Public methods

		private void DbSelectionControl_Load(object sender, EventArgs e)
		{
			if (GuiUtils.IsDesignMode(this)) return;

            // Polling right after assignment fills in latencies, so the bars and tooltips show
            // real values soon after the control loads.
            CredentialsManager = Garvanor.IoC.Hades.TryGet<CredentialsManager>(this);
            CredentialsManager?.PollAllItemsAsync();
        }

        #endregion

		#region Private methods

		private void ToggleEvents()
		{
			if (_credentialsManager == null) return;

			// Removing before adding keeps repeated calls from subscribing a handler twice.
			_credentialsManager.CredentialsChanged -= credentialsManager_CredentialsChanged;
			_credentialsManager.LatencyChanged -= credentialsManager_LatencyChanged;
			_credentialsManager.LatencyChanged += credentialsManager_LatencyChanged;

			if (!_dropdownVisible)
			{
				_credentialsManager.CredentialsChanged += credentialsManager_CredentialsChanged;
			}
		}

		private void RebuildItems()
		{
			if (GuiUtils.IsDesignMode(this) || CredentialsManager == null) return;

			// Swapping the DataSource can change EditValue, so the flag stops that from looking
			// like a user pick.
			_busy = true;

			// Sort the status list by name
			var credsList = CredentialsManager.GetUserCredentials(ConnectionKind).Select(kvp => kvp.Value).ToList();
			credsList.Sort((x, y) => string.CompareOrdinal(x.Label, y.Label));

			// Add the disabled item, if needed
			if (_allowDisabledItem)
			{
				// Either branch leaves the disabled item at index 0, which SetSelectedConnection
				// falls back to when nothing matches.
				if (credsList.Count > 0)
				{
					credsList.Insert(0, _disabledItem);
				}
				else
				{
					credsList.Add(_disabledItem);
				}
			}

			// Add to the list view and trigger a update
			comboBoxView.BeginUpdate();
			comboBox.Properties.DataSource = credsList;
			ShowHideComboBox();
			comboBoxView.EndUpdate();

			_busy = false;

			// Runs after _busy is cleared because SetSelectedConnection manages the flag itself;
			// it re-applies the manager's current selection to the new list.
			SetSelectedConnection();
			AdjustDropdownSize();
		}

        private void AdjustDropdownSize()
        {
            if (Items == null) return;

            var itemHeight = comboBox.Height;
            // Shows at most ten rows without scrolling; for example, 14 items at a row height of
            // 20 give 200, plus 2 for the border, so 202.
            var popupHeight = Math.Min(10, Items.Count) * itemHeight;

            var popupSize = new Size(layoutMain.Width - 8, popupHeight + 2);

            comboBox.Properties.PopupFormSize = popupSize;
            comboBox.Properties.PopupFormMinSize = new Size(comboBox.Properties.PopupFormMinSize.Width, popupSize.Height);
        }

        private System.Collections.Generic.IList<ConnectionCredentials> Items
        {
            get
            {
                // Returns a fresh empty list when no suitable source is set, so callers can read
                // Count directly.
                var source = comboBox.Properties.DataSource as System.Collections.Generic.IList<ConnectionCredentials>;
                return source ?? new System.Collections.Generic.List<ConnectionCredentials>();
            }
        }

        // This method shows/hides the combo box itself.
        private void ShowHideComboBox()
        {
            var newVisible = _dropdownVisible;
            // With one real connection and no disabled item, the dropdown hides even when
            // DropdownVisible is true; the disabled item counts toward the two.
            if (_autoHideDropdown && Items.Count < 2)
            {
                newVisible = false;
            }

            comboBox.Visible = newVisible;
        }

		private void SetSelectedConnection()
		{
			if (CredentialsManager == null) return;
            // Without a kind there is no per-kind selection to query, so the dropdown keeps its
            // current value.
            if (ConnectionKind == null) return;

			var selectedItem = CredentialsManager.GetSelectedCredentials(ConnectionKind);
			SetSelectedConnection(selectedItem);
		}
		
		/// <summary>
		/// Matches by reference only. A null creds selects the disabled item when allowed, and an
		/// unmatched value falls back to row 0.
		/// </summary>
		private void SetSelectedConnection(ConnectionCredentials creds)
		{
			var items = Items;

			// Cannot do this unless there are items. 
			if (items.Count < 1) return;

			_busy = true;

			int index=0;

			for (int i = 0; i < items.Count; ++i)
			{
                var item = items[i];
                if ((_allowDisabledItem && creds == null && ReferenceEquals(_disabledItem, item)) ||
                    ReferenceEquals(creds, item))
                {
                    index = i;
                    break;
                }
			}

			var newItem = items[index];

			// Assigning only on change avoids needless edit events and redraws.
			if (!Equals(comboBox.EditValue, newItem))
			{
				comboBox.EditValue = newItem;
			}

			comboBoxView.SelectRow(comboBoxView.GetRowHandle(index));

            _busy = false;
		}
		
		private int GetBars(long latencyMillis)
		{
			if (_credentialsManager == null)
				return 0;
			
			// Timeout.Infinite (-1) marks unknown latency and long.MaxValue marks offline; both
			// draw no bars, as does a missing manager.
			if (latencyMillis == System.Threading.Timeout.Infinite)
				return 0;

            if (latencyMillis == long.MaxValue)
				return 0;

			for (int i=LATENCY_THRESHOLDS.Length-1;i>=0;--i)
			{
				if (latencyMillis < LATENCY_THRESHOLDS[i])
					return i + 1;
			}

			// Reached when latency is at or above the first threshold, so any measured connection
			// shows at least one bar.
			return 1;
		}
		
		private void SetToolTip()
		{
            string toolTipString;
            if (ConnectionKind == null)
            {
                // With no kind set, the tooltip lists the selected API and DB connections on
                // separate lines; the newline is skipped when the API part is empty.
                if (_credentialsManager != null)
                {
                    var sb = new StringBuilder();

                    var apiCreds = _credentialsManager.GetSelectedCredentials("API");
                    sb.Append(FormatLatencyTooltip("API", apiCreds));

                    if (sb.Length > 0)
                        sb.Append('\n');

                    var dbCreds = _credentialsManager.GetSelectedCredentials("DB");
                    sb.Append(FormatLatencyTooltip("DB", dbCreds));

                    toolTipString = sb.ToString();
                }
                else
                {
                    toolTipString = "";
                }
            }
            else
            {
                toolTipString = FormatLatencyTooltip(ConnectionKind, SelectedConnection);
            }

            // Only update the tooltip if needed, for performance reasons
            if (!Equals(toolTipString, toolTipSignal.GetToolTip(panelSignal)))
            {
                toolTipSignal.SetToolTip(panelSignal, toolTipString);
            }
		}

        /// <summary>
        /// Produces text such as "DB: Main 42 ms", leaving out the label when it is empty and
        /// returning an empty string for a null connection.
        /// </summary>
        private static string FormatLatencyTooltip(string what, ConnectionCredentials conn)
        {
            if (conn == null) return String.Empty;

            var sb = new StringBuilder();
            sb.Append(what).Append(": ");
            if (!String.IsNullOrEmpty(conn.Label))
            {
                sb.Append(conn.Label).Append(" ");
            }
            sb.Append(FormatLatency(conn));
            return sb.ToString();
        }

        private static string FormatLatency(IPollable pollable)
        {
            var retval = "";

            var latencyMillis = pollable.LatencyMillis;
            if (latencyMillis == System.Threading.Timeout.Infinite)
                retval += " unknown";
            else if (latencyMillis == long.MaxValue)
                retval += " offline";
            else
                retval += $"{latencyMillis} ms";

            return retval;
        }

        /// <summary>
        /// Raised only from comboBox_EditValueChanged, after any AutoSetSelectedConnection update
        /// to the manager.
        /// </summary>
        protected internal void OnSelectedConnectionChanged(SelectedConnectionChangedEventArgs e)
        {
            SelectedConnectionChanged?.Invoke(this, e);
        }

        #endregion

        #region Event handlers

        private void comboBox_EditValueChanged(object sender, EventArgs e)
		{
			// Skips programmatic changes and works only with a manager and a kind. A pick of an
			// offline real connection raises no event.
			if (_busy) return;
		    if (CredentialsManager == null) return;
            if (ConnectionKind == null) return;

			var creds = SelectedConnection;
			if (creds != null)
			{
				//The disabled item has been chosen, clear credentials. 
				if (_allowDisabledItem &&
					ReferenceEquals(_disabledItem, creds))
                {
                    if (AutoSetSelectedConnection)
                        CredentialsManager.ClearCredentials("", ConnectionKind);
                    OnSelectedConnectionChanged(new SelectedConnectionChangedEventArgs(null));
				}
				else if (creds.IsOnline)
				{
					if (AutoSetSelectedConnection)
					    CredentialsManager.ChangeCredentials("", creds);
					OnSelectedConnectionChanged(new SelectedConnectionChangedEventArgs(creds));
				}
			}
		}

		private void comboBoxView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
		{
			// Only the status column is custom drawn; its value is the row's LatencyMillis.
			if (!ReferenceEquals(e.Column, colConnectionStatus))
				return;

			if (e.CellValue == null || !(e.CellValue is long))
				return;

			var latencyMillis = (long) e.CellValue;
			var bars = GetBars(latencyMillis);

			e.Graphics.RenderSignalBars(new Rectangle(e.Bounds.Left + 1, e.Bounds.Top+1, SIGNAL_WIDTH, e.Bounds.Height - 1), LATENCY_THRESHOLDS.Length, bars, 2, false);

			// Marking the event handled stops the grid from also drawing the raw millisecond
			// number.
			e.Handled = true;
		}

		private void panelSignal_Paint(object sender, PaintEventArgs e)
		{
			var g = e.Graphics;

			ConnectionCredentials bestCreds = null;

			int bars;
			// In design mode this draws empty bars; at run time it returns without drawing when no
			// credentials are found.
			if (this.DesignMode)
			{
				bars = 0;
			}
            else
			{
                if (ConnectionKind == null)
                {
                    if (_credentialsManager != null)
                    {
                        // With no kind set, the API connection is shown, falling back to DB when
                        // API is missing or offline.
                        bestCreds = _credentialsManager.GetSelectedCredentials("API");
                        if (bestCreds == null || !bestCreds.IsOnline)
                        {
                            bestCreds = _credentialsManager.GetSelectedCredentials("DB");
                        }
                    }
                }
                else
                {
                    bestCreds = SelectedConnection;
                }

                if (bestCreds == null)
                    return;

				bars = GetBars(bestCreds.LatencyMillis);
			}

			g.RenderSignalBars(
				new Rectangle(
						0,
						comboBox.Top + 2, 
						panelSignal.Width, 
						comboBox.Height - 4), 
				LATENCY_THRESHOLDS.Length, 
				bars, 
				2,
				false);
		}

		private void panelSignal_MouseMove(object sender, MouseEventArgs e)
		{
			SetToolTip();

			// MouseLeave deactivates the tooltip, so it is turned back on once the pointer
			// returns.
			if (!toolTipSignal.Active)
				toolTipSignal.Active = true;
		}

		private void credentialsManager_CredentialsChanged(object sender, CredentialsChangedEventArgs e)
		{
            // Changes for another kind are ignored; a null Credentials or a null ConnectionKind
            // always passes through.
            if (e.Credentials != null &&
                ConnectionKind != null && 
                !Equals(ConnectionKind, e.Credentials.Kind))
            {
                return;
            }

            // Control updates are queued through UIThread so they run on the control's thread.
            this.UIThread(() =>
			{
				RebuildItems();
				SetToolTip();
				comboBox.Refresh();
				panelSignal.Refresh();
			});
		}

		private void credentialsManager_LatencyChanged(object sender, LatencyChangedEventArgs e)
		{          
            this.UIThread(() =>
			{
				SetToolTip();
                panelSignal.Refresh();
				// Re-reads row values so the status cells redraw with the new latencies.
				comboBoxView.RefreshData();
			});
		}

		private void panelSignal_MouseLeave(object sender, EventArgs e)
		{
			toolTipSignal.Active = false;
		}

		private void comboBox_SizeChanged(object sender, EventArgs e)
		{
            // The name column spans the editor width, while the status column stays a fixed 28 and
            // horizontal scrolling is off.
            colConnectionName.Width = colConnectionName.MaxWidth = comboBox.Width;
		}

		private void comboBox_Popup(object sender, EventArgs e)
		{
		    if (CredentialsManager == null) return;
		    // Opening the dropdown starts a fresh poll so the status bars in the list reflect
		    // current latency.
		    CredentialsManager.PollAllItemsAsync();
		}

		private void panelSignal_Click(object sender, EventArgs e)
		{
			if (_credentialsManager == null) return;

			// Only Shift alone starts a poll, because ModifierKeys must equal Shift exactly;
			// Ctrl+Shift does not.
			if (ModifierKeys == Keys.Shift)
			{
				_credentialsManager.PollAllItemsAsync();
			}
		}

        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            // Detaching from the manager stops it from holding references to this disposed control
            // through its events.
            if (disposing && _credentialsManager != null)
            {
                _credentialsManager.CredentialsChanged -= credentialsManager_CredentialsChanged;
                _credentialsManager.LatencyChanged -= credentialsManager_LatencyChanged;
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Two columns place the stretching dropdown at left and the 26-pixel signal panel at
        /// right. With an empty ValueMember the edit value is the row object itself, which
        /// SelectedConnection casts.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.layoutMain = new TableLayoutPanel();
            this.panelSignal = new DoubleBufferedPanel();
            this.comboBox = new GridLookUpEdit();
            this.comboBoxView = new GridView();
            this.colConnectionName = new GridColumn();
            this.colConnectionStatus = new GridColumn();
            this.toolTipSignal = new ToolTip(this.components);
            this.layoutMain.SuspendLayout();
            ((ISupportInitialize)(this.comboBox.Properties)).BeginInit();
            ((ISupportInitialize)(this.comboBoxView)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 2;
            this.layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 26F));
            this.layoutMain.Controls.Add(this.panelSignal, 1, 0);
            this.layoutMain.Controls.Add(this.comboBox, 0, 0);
            this.layoutMain.Dock = DockStyle.Fill;
            this.layoutMain.Location = new Point(0, 0);
            this.layoutMain.Margin = new Padding(0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 1;
            this.layoutMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.layoutMain.Size = new Size(192, SIGNAL_WIDTH);
            this.layoutMain.TabIndex = 0;
            // 
            // panelSignal
            // 
            this.panelSignal.Dock = DockStyle.Fill;
            this.panelSignal.Location = new Point(166, 0);
            this.panelSignal.Margin = new Padding(0);
            this.panelSignal.Name = "panelSignal";
            this.panelSignal.Size = new Size(SIGNAL_WIDTH, SIGNAL_WIDTH);
            this.panelSignal.TabIndex = 1;
            this.panelSignal.Click += new EventHandler(this.panelSignal_Click);
            this.panelSignal.Paint += new PaintEventHandler(this.panelSignal_Paint);
            this.panelSignal.MouseLeave += new EventHandler(this.panelSignal_MouseLeave);
            this.panelSignal.MouseMove += new MouseEventHandler(this.panelSignal_MouseMove);
            // 
            // comboBox
            // 
            this.comboBox.Dock = DockStyle.Fill;
            this.comboBox.EditValue = "";
            this.comboBox.Location = new Point(3, 3);
            this.comboBox.Name = "comboBox";
            this.comboBox.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.comboBox.Properties.DisplayMember = "Label";
            this.comboBox.Properties.PopupSizeable = false;
            this.comboBox.Properties.ShowFooter = false;
            this.comboBox.Properties.ValueMember = "";
            this.comboBox.Properties.View = this.comboBoxView;
            this.comboBox.Size = new Size(160, 20);
            this.comboBox.TabIndex = 2;
            this.comboBox.Popup += new EventHandler(this.comboBox_Popup);
            this.comboBox.EditValueChanged += new EventHandler(this.comboBox_EditValueChanged);
            this.comboBox.SizeChanged += new EventHandler(this.comboBox_SizeChanged);
            // 
            // comboBoxView
            // 
            this.comboBoxView.Columns.AddRange(new GridColumn[] {
                this.colConnectionName,
                this.colConnectionStatus});
            this.comboBoxView.FocusRectStyle = DrawFocusRectStyle.RowFocus;
            this.comboBoxView.HorzScrollVisibility = ScrollVisibility.Never;
            this.comboBoxView.Name = "comboBoxView";
            this.comboBoxView.OptionsBehavior.AllowAddRows = DefaultBoolean.False;
            this.comboBoxView.OptionsBehavior.AllowDeleteRows = DefaultBoolean.False;
            this.comboBoxView.OptionsBehavior.AutoPopulateColumns = false;
            this.comboBoxView.OptionsBehavior.Editable = false;
            this.comboBoxView.OptionsBehavior.ReadOnly = true;
            this.comboBoxView.OptionsCustomization.AllowColumnMoving = false;
            this.comboBoxView.OptionsCustomization.AllowColumnResizing = false;
            this.comboBoxView.OptionsCustomization.AllowFilter = false;
            this.comboBoxView.OptionsCustomization.AllowGroup = false;
            this.comboBoxView.OptionsCustomization.AllowQuickHideColumns = false;
            this.comboBoxView.OptionsCustomization.AllowSort = false;
            this.comboBoxView.OptionsFilter.AllowColumnMRUFilterList = false;
            this.comboBoxView.OptionsFilter.AllowFilterEditor = false;
            this.comboBoxView.OptionsFind.AllowFindPanel = false;
            this.comboBoxView.OptionsMenu.EnableColumnMenu = false;
            this.comboBoxView.OptionsMenu.EnableFooterMenu = false;
            this.comboBoxView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.comboBoxView.OptionsView.ColumnAutoWidth = false;
            this.comboBoxView.OptionsView.ShowColumnHeaders = false;
            this.comboBoxView.OptionsView.ShowGroupPanel = false;
            this.comboBoxView.OptionsView.ShowHorizontalLines = DefaultBoolean.False;
            this.comboBoxView.OptionsView.ShowIndicator = false;
            this.comboBoxView.OptionsView.ShowVerticalLines = DefaultBoolean.False;
            this.comboBoxView.CustomDrawCell += new RowCellCustomDrawEventHandler(this.comboBoxView_CustomDrawCell);
            // 
            // colConnectionName
            // 
            this.colConnectionName.Caption = "Connection";
            this.colConnectionName.FieldName = "Label";
            this.colConnectionName.Name = "colConnectionName";
            this.colConnectionName.Visible = true;
            this.colConnectionName.VisibleIndex = 0;
            // 
            // colConnectionStatus
            // 
            this.colConnectionStatus.Caption = " ";
            this.colConnectionStatus.FieldName = "LatencyMillis";
            this.colConnectionStatus.MaxWidth = 28;
            this.colConnectionStatus.MinWidth = 28;
            this.colConnectionStatus.Name = "colConnectionStatus";
            this.colConnectionStatus.Visible = true;
            this.colConnectionStatus.VisibleIndex = 1;
            this.colConnectionStatus.Width = 28;
            // 
            // toolTipSignal
            // 
            this.toolTipSignal.AutoPopDelay = 5000;
            this.toolTipSignal.InitialDelay = 15;
            this.toolTipSignal.ReshowDelay = 100;
            // 
            // DbSelectionControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.layoutMain);
            this.Name = "DbSelectionControl";
            this.Size = new Size(192, SIGNAL_WIDTH);
            this.Load += new EventHandler(this.DbSelectionControl_Load);
            this.layoutMain.ResumeLayout(false);
            ((ISupportInitialize)(this.comboBox.Properties)).EndInit();
            ((ISupportInitialize)(this.comboBoxView)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #region Class DummyConnectionCredentials

		/// <summary>
		/// Stands for "no connection": it is built with the text "Disabled", and both Poll and
		/// LatencyMillis report long.MaxValue, so it reads as offline and draws zero bars.
		/// </summary>
		private class DummyConnectionCredentials : ConnectionCredentials
		{
			public DummyConnectionCredentials()
				:base("", "Disabled", "")
			{
			}

            public override long Poll()
            {
                return long.MaxValue;
            }

            public override long LatencyMillis => long.MaxValue;
        }

        #endregion
    }

    /// <summary>
    /// SelectedConnection is null when the user chose the disabled item.
    /// </summary>
    public class SelectedConnectionChangedEventArgs : EventArgs
    {
        public readonly ConnectionCredentials SelectedConnection;

        internal SelectedConnectionChangedEventArgs(ConnectionCredentials selectedConnection)
        {
            SelectedConnection = selectedConnection;
        }
    }
}
