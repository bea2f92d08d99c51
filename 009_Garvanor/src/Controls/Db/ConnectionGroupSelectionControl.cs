/*
 * A DevExpress user control that lists the groups of a ConnectionGroupManager in a grid drop-down,
 * drawing latency signal bars per row and, in a side panel, for the selected group. The manager's
 * latency and selection events lead to a rebuild that swaps the data source, sorts it by name and
 * restores the prior selection. The busy flag stays set from construction until Load ends, and
 * during each rebuild, so value changes made by code neither poll nor apply a group. After Load, a
 * user choice polls that group and, when AutoApply is set, selects it in the manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.Config;

namespace Garvanor.Controls.Db
{
	[Description("Attaches to the ConnectionGroupManager to display the currently available connections")]
	public class ConnectionGroupSelectionControl : DevExpress.XtraEditors.XtraUserControl
	{
		/// <summary>
		/// Returned by Items when the data source is not a status list, so callers never get null.
		/// </summary>
		private static readonly IList<ConnectionGroupStatus> EMPTY_ITEMS = new ConnectionGroupStatus[0];

		private ConnectionGroupManager connectionGroupManager;
		private int[] latencyThresholds;
		private bool busy;
		/// <summary>
		/// Last tooltip text given to the signal panel, kept so painting only resets the tooltip
		/// when the text differs.
		/// </summary>
		private string toolTip;

		/// <summary>
		/// Matches the layout's fixed 26-pixel second column.
		/// </summary>
		private const int SIGNAL_WIDTH = 26;

		private IContainer components;
		private TableLayoutPanel layoutMain;
		private DoubleBufferedPanel panelSignal;
		private DevExpress.XtraEditors.GridLookUpEdit comboBox;
		private DevExpress.XtraGrid.Views.Grid.GridView comboBoxView;
		private DevExpress.XtraGrid.Columns.GridColumn colConnectionName;
		private DevExpress.XtraGrid.Columns.GridColumn colConnectionStatus;
		private DevExpress.XtraGrid.Columns.GridColumn colConnectionStatusText;
		private DevExpress.Utils.ToolTipController toolTipController;

		[Browsable( false ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public ConnectionGroupManager ConnectionGroupManager
		{
			get { return connectionGroupManager; }
			set
			{
				// Skipping the same manager avoids subscribing twice; the old manager is detached
				// before the swap so it stops driving this control.
				if ( ReferenceEquals( connectionGroupManager, value ) )
					return;

				if ( connectionGroupManager != null )
				{
					connectionGroupManager.ActiveLatencyChanged -= connectionGroupManager_ActiveLatencyChanged;
					connectionGroupManager.SelectedGroupChanged -= connectionGroupManager_SelectedGroupChanged;
				}

				connectionGroupManager = value;

				if ( connectionGroupManager != null )
				{
					connectionGroupManager.ActiveLatencyChanged += connectionGroupManager_ActiveLatencyChanged;
					connectionGroupManager.SelectedGroupChanged += connectionGroupManager_SelectedGroupChanged;
					// Setting null leaves the current items in place.
					RebuildItems();
				}
			}
		}

		[Browsable( false ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public IList<int> LatencyThresholds
		{
			// Returns a copy so callers cannot reorder the array the bar count relies on.
			get { return this.latencyThresholds.ToList(); }
			set
			{
				// Null restores the defaults; otherwise values are stored highest first, e.g.
				// {100, 500, 50} becomes {500, 100, 50}.
				if ( value == null )
					latencyThresholds = ActiveSignalBarsController.DEFAULT_LATENCY_THRESHOLDS;
				else
					this.latencyThresholds = value.OrderByDescending( i => i ).ToArray();
			}
		}

		[Browsable( false ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		private ConnectionGroupStatus? SelectedConnectionGroup
		{
			get
			{
				object value = comboBox.EditValue;
				if ( value == null )
					return null;

				// The designer sets EditValue to " ", so a string is resolved by name; any other
				// non-status value gives null.
				if ( value is string )
					return GroupNamed( value );

				return value as ConnectionGroupStatus?;
			}
		}

		public event EventHandler SelectedGroupChanged;

		[Browsable( false ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public string SelectedGroupName
		{
			get { return SelectedConnectionGroup?.GroupName; }
			set
			{
				// A name not in the current items gives null. The event is raised even when
				// nothing changed.
				comboBox.EditValue = !String.IsNullOrEmpty( value )
					? GroupNamed( value )
					: null;

				OnSelectedGroupChanged();
			}
		}

		[Description( "If true, will apply the new selection immediately. If false, will remember the selection, but not apply it yet." ),
		DefaultValue( false )]
		public bool AutoApply
		{
			get;
			set;
		}

		[Browsable( false ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public bool AnyChanges
		{
			get
			{
				string effectiveSelectedGroupName = SelectedGroupName;
				string actualSelectedGroupName = ConnectionGroupManager?.SelectedGroup?.GroupName;

				// Null on both sides counts as no change.
				return !string.Equals( effectiveSelectedGroupName, actualSelectedGroupName );
			}
		}


		public ConnectionGroupSelectionControl()
		{
			InitializeComponent();
			toolTip = null;
			AutoApply = false;

			// Stays true until Load, so the constructor's manager lookup and rebuild cannot poll
			// or apply a group.
			busy = true;
			Disposed += this_Disposed;
			this.latencyThresholds = ActiveSignalBarsController.DEFAULT_LATENCY_THRESHOLDS;

			// TryGet may yield null, leaving the control unbound until a manager is assigned.
			ConnectionGroupManager = IoC.Hades.TryGet<ConnectionGroupManager>( this );
		}

		private void this_Disposed( object sender, EventArgs e )
		{
			// Set before detaching so edits during teardown are ignored.
			busy = true;
			ConnectionGroupManager = null;

			Disposed -= this_Disposed;
		}

		private IList<ConnectionGroupStatus> Items
		{
			get
			{
				IList<ConnectionGroupStatus> items = this.comboBox.Properties.DataSource as IList<ConnectionGroupStatus>;
				return items ?? EMPTY_ITEMS;
			}
		}

		/// <summary>The listed group of the given name, or null when none has it.</summary>
		private ConnectionGroupStatus? GroupNamed( object name )
		{
			// Equals(object, object) lets a string key match GroupName; the first match wins.
			return Items.Where( it => Equals( it.GroupName, name ) ).Select( it => ( ConnectionGroupStatus? ) it ).FirstOrDefault();
		}

		private void connectionGroupManager_SelectedGroupChanged( object sender, EventArgs e )
		{
			// Shows the manager's choice; EditValueChanged still fires, but does nothing while
			// busy.
			if ( connectionGroupManager != null )
				comboBox.EditValue = connectionGroupManager.SelectedGroup;
		}

		private void connectionGroupManager_ActiveLatencyChanged( object sender, EventArgs e )
		{
			RebuildItems();
		}

		private void RebuildItems()
		{
			this.UIThread( DoRebuildItems );
		}

		private void DoRebuildItems()
		{
			if ( GuiUtils.IsDesignMode( this ) || connectionGroupManager == null )
				return;

			// A hidden hosting form skips the rebuild; Load rebuilds once the form shows. A
			// control with no form still rebuilds.
			Form form = FindForm();
			if ( form != null && !form.Visible )
				return;

			// Captured before the data source is replaced, while the old items can still resolve
			// it.
			String oldName = SelectedGroupName;

			bool oldBusy = busy;
			busy = true;

			IList<ConnectionGroupStatus> items = connectionGroupManager.AllGroups;
			// Sorts the manager's list ordinally by name before it becomes the data source.
			items.Sort( ( x, y ) => String.CompareOrdinal( x.GroupName, y.GroupName ) );

			// Swapping the data source may close an open popup, so it is reopened afterwards.
			bool aPopupIsOpen = comboBox.IsPopupOpen;
			comboBoxView.BeginUpdate();

			comboBox.Properties.DataSource = items;

			// Keeps a pending, unapplied choice; falls back to the manager's group only when none
			// is shown.
			SelectedGroupName = oldName ?? connectionGroupManager.SelectedGroup?.GroupName;

			if ( aPopupIsOpen )
				comboBox.ShowPopup();

			comboBoxView.EndUpdate();
			AdjustDropdownSize();
			panelSignal.Refresh();

			// Restores the previous flag rather than clearing it, so a rebuild inside Load stays
			// busy.
			busy = oldBusy;
		}

		private void AdjustDropdownSize()
		{
			if ( Items == null )
				return;

			// HACK: hide 'ms' label to avoid wrapping to two lines
			this.colConnectionStatusText.Visible = false;
			this.colConnectionName.Width = Math.Max( 10, comboBox.Width - 2 );

			// HACK: set popup size manually
			int rowHeight = this.comboBox.Height;
			// Up to 10 rows, each as tall as the editor: 4 groups at 20 px give 82 px; 15 groups
			// are capped at 202 px.
			int visibleRowsCount = Math.Min( 10, this.Items.Count );
			int height = visibleRowsCount * rowHeight;
			Size popupsSize = new Size( this.layoutMain.Width - 7, height + 2 );

			comboBox.Properties.PopupFormSize = popupsSize;
			// Raising the minimum height keeps the popup from shrinking below the computed size;
			// the minimum width is kept.
			comboBox.Properties.PopupFormMinSize = new Size( comboBox.Properties.PopupFormMinSize.Width, popupsSize.Height );
		}

		private void panelSignal_Paint( object sender, PaintEventArgs e )
		{
			ConnectionGroupStatus? selectedGroup = this.SelectedConnectionGroup;
			Graphics g = e.Graphics;

			int lightCount;
			bool anyWarnings;
			// With no selection, or in design mode, zero bars are lit and no warning shows.
			if ( selectedGroup == null || DesignMode )
			{
				lightCount = 0;
				anyWarnings = false;
			}
			else
			{
				long? ping = selectedGroup.Value.ActiveLatencyMillis;
				lightCount = ActiveSignalBarsController.GetBars( ping, latencyThresholds );

				// N0 adds culture group separators, e.g. 1234 gives "1,234 ms" under en-US; no
				// latency clears the tip.
				String newTip = !ping.HasValue
					? String.Empty
					: String.Format( "{0:N0} ms", ping );
				if ( !Equals( newTip, toolTip ) )
				{
					toolTip = newTip;
					toolTipController.SetToolTip( panelSignal, toolTip );
				}

				// The warning flag is set when any active connection reports a warning.
				anyWarnings = selectedGroup.Value.ActiveConnections.Any( c => c.Value.Warning != null );
			}

			// Bars span the panel width and the editor's height less 2 px at top and bottom; there
			// is one bar per threshold.
			g.RenderSignalBars( new Rectangle( 0, comboBox.Top + 2, panelSignal.Width, comboBox.Height - 4 ), latencyThresholds.Length, lightCount, 2, anyWarnings );
		}

		private void comboBoxView_CustomDrawCell( object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e )
		{
			// Only the Ping column is custom drawn; the others keep default rendering.
			if ( e.Column != colConnectionStatus )
				return;

			int grade = ActiveSignalBarsController.GetBars( e.CellValue as long?, this.latencyThresholds );

			bool anyWarnings = false;
			object val = comboBoxView.GetRow( e.RowHandle );
			if ( ( val != null ) && ( val is ConnectionGroupStatus ) )
				anyWarnings = ( ( ConnectionGroupStatus ) val ).ActiveConnections.Any( c => c.Value.Warning != null );

			e.Graphics.RenderSignalBars(
				new Rectangle( e.Bounds.Left + 1, e.Bounds.Top + 1, SIGNAL_WIDTH, e.Bounds.Height - 1 ),
				latencyThresholds.Length, grade, 2, anyWarnings
				);

			// Marking the cell handled stops the grid drawing the raw latency number over the
			// bars.
			e.Handled = true;
		}

		private void comboBox_EditValueChanged( object sender, EventArgs e )
		{
			if ( busy )
				return;

			ConnectionGroupStatus? groupStatus = comboBox.EditValue as ConnectionGroupStatus?;
			// Polling needs a resolved group; with AutoApply a cleared choice passes a null name
			// to SelectGroup.
			if ( groupStatus != null )
				connectionGroupManager?.PollGroupAsync( groupStatus.Value.GroupName );
			if ( AutoApply )
				connectionGroupManager?.SelectGroup( groupStatus?.GroupName );

			OnSelectedGroupChanged();
		}

		private void ConnectionGroupSelectionControl_Load( object sender, EventArgs e )
		{
			// The rebuild keeps any shown name, but the next line overrides it with the manager's
			// group; only then is busy cleared for user edits.
			busy = true;
			DoRebuildItems();
			SelectedGroupName = this.connectionGroupManager?.SelectedGroup?.GroupName;
			busy = false;
		}

		private void comboBox_SizeChanged( object sender, EventArgs e )
		{
			AdjustDropdownSize();
		}

		protected virtual void OnSelectedGroupChanged()
		{
			SelectedGroupChanged?.Invoke( this, EventArgs.Empty );
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
				components.Dispose();

			base.Dispose( disposing );
		}

		/// <summary>
		/// Two-cell layout: the drop-down fills the left cell, the signal panel the fixed right
		/// one. The "ms" column is hidden later by AdjustDropdownSize.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.layoutMain = new TableLayoutPanel();
			this.panelSignal = new DoubleBufferedPanel();
			this.comboBox = new DevExpress.XtraEditors.GridLookUpEdit();
			this.comboBoxView = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.colConnectionName = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colConnectionStatus = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colConnectionStatusText = new DevExpress.XtraGrid.Columns.GridColumn();
			this.toolTipController = new DevExpress.Utils.ToolTipController( this.components );
			this.layoutMain.SuspendLayout();
			( ( ISupportInitialize ) this.comboBox.Properties ).BeginInit();
			( ( ISupportInitialize ) this.comboBoxView ).BeginInit();
			this.SuspendLayout();

			// layoutMain
			this.layoutMain.ColumnCount = 2;
			this.layoutMain.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100F ) );
			this.layoutMain.ColumnStyles.Add( new ColumnStyle( SizeType.Absolute, 26F ) );
			this.layoutMain.Controls.Add( this.panelSignal, 1, 0 );
			this.layoutMain.Controls.Add( this.comboBox, 0, 0 );
			this.layoutMain.Dock = DockStyle.Fill;
			this.layoutMain.Location = new Point( 0, 0 );
			this.layoutMain.Margin = new Padding( 0 );
			this.layoutMain.Name = "layoutMain";
			this.layoutMain.RowCount = 1;
			this.layoutMain.RowStyles.Add( new RowStyle( SizeType.Percent, 100F ) );
			this.layoutMain.Size = new Size( 249, 27 );
			this.layoutMain.TabIndex = 1;

			// panelSignal
			this.panelSignal.Dock = DockStyle.Fill;
			this.panelSignal.Location = new Point( 223, 0 );
			this.panelSignal.Margin = new Padding( 0 );
			this.panelSignal.Name = "panelSignal";
			this.panelSignal.Size = new Size( SIGNAL_WIDTH, 27 );
			this.panelSignal.TabIndex = 1;
			this.panelSignal.Paint += new PaintEventHandler( this.panelSignal_Paint );

			// comboBox
			this.comboBox.Dock = DockStyle.Fill;
			this.comboBox.EditValue = " ";
			this.comboBox.Location = new Point( 3, 3 );
			this.comboBox.Name = "comboBox";
			this.comboBox.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton( DevExpress.XtraEditors.Controls.ButtonPredefines.Combo ) } );
			this.comboBox.Properties.DisplayMember = "GroupName";
			this.comboBox.Properties.KeyMember = "GroupName";
			this.comboBox.Properties.NullText = "";
			this.comboBox.Properties.PopupSizeable = false;
			this.comboBox.Properties.ShowFooter = false;
			this.comboBox.Properties.View = this.comboBoxView;
			this.comboBox.Size = new Size( 217, 20 );
			this.comboBox.TabIndex = 2;
			this.comboBox.EditValueChanged += new EventHandler( this.comboBox_EditValueChanged );
			this.comboBox.SizeChanged += new EventHandler( this.comboBox_SizeChanged );

			// comboBoxView
			this.comboBoxView.Columns.AddRange( new DevExpress.XtraGrid.Columns.GridColumn[] {
				this.colConnectionName,
				this.colConnectionStatus,
				this.colConnectionStatusText } );
			this.comboBoxView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
			this.comboBoxView.HorzScrollVisibility = DevExpress.XtraGrid.Views.Base.ScrollVisibility.Never;
			this.comboBoxView.Name = "comboBoxView";
			this.comboBoxView.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.False;
			this.comboBoxView.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.False;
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
			this.comboBoxView.OptionsView.ShowHorizontalLines = DevExpress.Utils.DefaultBoolean.False;
			this.comboBoxView.OptionsView.ShowIndicator = false;
			this.comboBoxView.OptionsView.ShowVerticalLines = DevExpress.Utils.DefaultBoolean.False;
			this.comboBoxView.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler( this.comboBoxView_CustomDrawCell );

			// colConnectionName
			this.colConnectionName.Caption = "Connection";
			this.colConnectionName.FieldName = "GroupName";
			this.colConnectionName.Name = "colConnectionName";
			this.colConnectionName.Visible = true;
			this.colConnectionName.VisibleIndex = 0;

			// colConnectionStatus
			this.colConnectionStatus.Caption = "Ping";
			this.colConnectionStatus.FieldName = "ActiveLatencyMillis";
			this.colConnectionStatus.MaxWidth = 28;
			this.colConnectionStatus.MinWidth = 28;
			this.colConnectionStatus.Name = "colConnectionStatus";
			this.colConnectionStatus.Visible = true;
			this.colConnectionStatus.VisibleIndex = 1;
			this.colConnectionStatus.Width = 28;

			// colConnectionStatusText
			this.colConnectionStatusText.Caption = "ms";
			this.colConnectionStatusText.FieldName = "ActiveLatencyMillis";
			this.colConnectionStatusText.Name = "colConnectionStatusText";
			this.colConnectionStatusText.Visible = true;
			this.colConnectionStatusText.VisibleIndex = 2;

			// ConnectionGroupSelectionControl
			this.AutoScaleDimensions = new SizeF( 6F, 13F );
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add( this.layoutMain );
			this.Name = "ConnectionGroupSelectionControl";
			this.Size = new Size( 249, 27 );
			this.Load += new EventHandler( this.ConnectionGroupSelectionControl_Load );
			this.layoutMain.ResumeLayout( false );
			( ( ISupportInitialize ) this.comboBox.Properties ).EndInit();
			( ( ISupportInitialize ) this.comboBoxView ).EndInit();
			this.ResumeLayout( false );
		}
	}
}
