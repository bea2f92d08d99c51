/*
 * Shows every connection in one connection group as a grid row with an enable checkbox, signal-bar
 * and millisecond latency, and an error link. It also collects the user's enable toggles into a
 * ResourceConfigPrefs that ApplyChanges merges back into the manager. On load the manager comes
 * from IoC.Hades and its selected group becomes the shown group. The manager's
 * ActiveLatencyChanged event re-reads that group by name, and BuildItems reconciles the rows in
 * place. A timer asks the manager to poll the group, and it runs only while the control is
 * visible, has a manager and has a non-empty group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.Config;
using TorleNex.Common;
using TorleNex.DevEx;
using TorleNex.ErrorMessageController;
using TorleNex.Grid;
using DevExpress.XtraEditors;

namespace Garvanor.Controls.Db
{
    [Description("Displays all the individual resources within a connection group")]
    public class ConnectionGroupDetailsControl : XtraUserControl
    {
        private ConnectionGroupManager _connectionGroupManager;
        private ConnectionGroupStatus _group;
        /// <summary>
        /// Stays null until the first enable toggle; it then holds per-group, per-resource
        /// overrides that BuildItems prefers over each connection's own Enabled flag.
        /// </summary>
        private ResourceConfigPrefs prefs;
        /// <summary>
        /// Becomes true on the first enable toggle; nothing in this control resets it.
        /// </summary>
        private bool _anyChanges;
        private readonly ObservableList<ConnectionStatusRow> items;
        private Brush signalBackBrush;
        /// <summary>
        /// The length sets how many bars are drawn; the LatencyThresholds setter stores it in
        /// descending order.
        /// </summary>
        private int[] latencyThresholds;
        private IContainer components;
        private QuickSearchGridEx grid;
        private System.Windows.Forms.Timer timerAutoRefresh;

        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public ConnectionGroupManager ConnectionGroupManager
        {
            get => _connectionGroupManager;
            set
            {
                // The equality check stops the same manager being subscribed twice; the old
                // manager is unsubscribed before the new one is stored, so a replaced manager no
                // longer calls back into this control.
                if ( _connectionGroupManager == value )
                    return;
                if ( _connectionGroupManager != null )
                    _connectionGroupManager.ActiveLatencyChanged -= connectionGroupManager_ActiveLatencyChanged;
                _connectionGroupManager = value;
                if ( _connectionGroupManager != null )
                    _connectionGroupManager.ActiveLatencyChanged += connectionGroupManager_ActiveLatencyChanged;
                // Whether the timer may run depends on a manager being present, so it is
                // re-evaluated on every change.
                this.UIThread( CheckTimer );
            }
        }

        [Description( "Refreshes resource latencies every this many milliseconds" )]
        [DefaultValue( 5000 )]
        public int AutoRefreshIntervalMillis
        {
            // Passes straight to the Windows Forms timer, which rejects values below 1 with
            // ArgumentOutOfRangeException.
            get => timerAutoRefresh.Interval;
            set => timerAutoRefresh.Interval = value;
        }

        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public ConnectionGroupStatus ConnectionGroup
        {
            get => _group;
            set
            {
                _group = value;
                // While hidden the rows are not rebuilt; grid_VisibleChanged rebuilds them once
                // the grid is shown.
                if ( Visible )
                    BuildItems();
                this.UIThread( CheckTimer );
            }
        }

        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public string ConnectionGroupName
        {
            // ConnectionGroupStatus is a value type, so _group is never null, but a default group
            // has a null GroupName.
            get => _group.GroupName;
            set
            {
                // Without a manager the name cannot be resolved, and the shown group is left
                // unchanged.
                if ( _connectionGroupManager == null )
                    return;
                ConnectionGroupStatus? n;
                // An empty or unknown name falls back to the default group, whose null Connections
                // empties the grid in BuildItems.
                if ( !string.IsNullOrEmpty( value ) && (n = _connectionGroupManager.GetGroup( value )).HasValue )
                    ConnectionGroup = n.Value;
                else
                    ConnectionGroup = default( ConnectionGroupStatus );
            }
        }

        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public ResourceConfigPrefs Prefs => prefs;

        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public bool AnyChanges => _anyChanges;

        public event EventHandler ResourceEnabledChanged;

        public ConnectionGroupDetailsControl()
        {
            InitializeComponent();
            items = new ObservableList<ConnectionStatusRow>();
            latencyThresholds = ActiveSignalBarsController.DEFAULT_LATENCY_THRESHOLDS;
            // Half-transparent white (alpha 128) painted behind the signal bars; it is disposed in
            // this_Disposed.
            signalBackBrush = new SolidBrush( Color.FromArgb( 128, Color.White ) );
            Disposed += this_Disposed;
        }

        private void ConnectionGroupDetailsControl_Load( object sender, EventArgs e )
        {
            // Each first argument names the row property that the handlers below match on:
            // "LatencyBars" for custom painting, and "Enabled" and "Message" for link clicks and
            // red text.
            grid.Fields = new FieldList
            {
                new FieldInfo( "Enabled", "Enable", typeof( bool ), true ) { Widget = FieldInfo.WidgetType.Checkbox },
                new FieldInfo( "Name", "Name", typeof( string ), true ),
                new FieldInfo( "TypeCode", "Type", typeof( string ), true ),
                new FieldInfo( "LatencyBars", "Ping", typeof( string ), true ),
                new FieldInfo( "Latency", "ms", typeof( long? ), true ) { ValueFormat = "N0" },
                new FieldInfo( "Message", "Error", typeof( string ), false ) { Widget = FieldInfo.WidgetType.Link },
            };
            grid.CellCustomPaintHandler = grid_CustomCellPaint;
            grid.CellLinkClicked += grid_CellLinkClicked;
            grid.CellStyleHandler += grid_CellStyleHandler;
            grid.DataSource.ItemType = typeof( ConnectionStatusRow );
            grid.Items = items;
            grid.SortBy( "Name", ListSortDirection.Ascending );
            // The property setter subscribes to ActiveLatencyChanged; the manager's SelectedGroup
            // then seeds the shown group, or the empty default when none is selected.
            ConnectionGroupManager = IoC.Hades.TryGet<ConnectionGroupManager>( this );
            var connectionGroupManager = _connectionGroupManager;
            if ( connectionGroupManager == null )
                return;
            ConnectionGroup = connectionGroupManager.SelectedGroup.GetValueOrDefault();
        }

        public bool ApplyChanges()
        {
            // Returns false when nothing was toggled or there is no manager; prefs is not cleared
            // afterwards, so a later call merges the same overrides again.
            if ( prefs == null || _connectionGroupManager == null )
                return false;
            _connectionGroupManager.MergePrefs( prefs );
            return true;
        }

        private void this_Disposed( object sender, EventArgs e )
        {
            // Assigning null through the property unsubscribes from the manager's event.
            ConnectionGroupManager = null;
            signalBackBrush?.Dispose();
            signalBackBrush = null;
            Disposed -= this_Disposed;
        }

        private void grid_CustomCellPaint( ICellPaintEventArgs e )
        {
            if ( e.FieldName != "LatencyBars" )
                return;
            var g = e.Graphics;
            var r = e.Bounds;
            if ( !( e.Item is ConnectionStatusRow item ) )
                return;
            var backBrush = signalBackBrush;
            if ( backBrush != null )
                g.FillRectangle( backBrush, r );
            // Disabled rows get only the background, with no bars.
            if ( !item.Enabled )
                return;
            // Offline rows draw zero bars whatever their latency.
            var bars = item.IsOnline ? ActiveSignalBarsController.GetBars( item.Latency, latencyThresholds ) : 0;
            // A 100x20 cell gives a 98x18 rectangle at (Left+1, Top+1); with a height of 2 or less
            // only the horizontal inset applies, and with a width of 2 or less the cell bounds are
            // used unchanged.
            int tmpX = r.Left + 1,
                tmpW = r.Width - 2;
            if ( tmpW > 0 )
            {
                int tmpY = r.Top + 1,
                    tmpH = r.Height - 2;
                if ( tmpH > 0 )
                    r = new Rectangle( tmpX, tmpY, tmpW, tmpH );
                else
                    r = new Rectangle( tmpX, r.Top, tmpW, r.Height );
            }
            g.RenderSignalBars( r, latencyThresholds.Length, bars, 2, item.Warning != null );
        }

        private void grid_CellLinkClicked( object sender, CellLinkClickedEventArgs e )
        {
            if ( !( e.RowItem is ConnectionStatusRow row ) )
                return;
            // The override is written to prefs before the row flips, so later rebuilds in
            // BuildItems keep the toggled value instead of the connection's own flag.
            if ( Equals( e.Field.PropertyName, "Enabled" ) )
            {
                if ( prefs == null )
                    prefs = new ResourceConfigPrefs();
                prefs.SetEnabled( _group.GroupName, row.Name, !row.Enabled );
                row.Enabled = !row.Enabled;
                _anyChanges = true;
                OnResourceEnabledChanged();
            }
            else if ( Equals( e.Field.PropertyName, "Message" ) )
            {
                IErrorMessage em = null;
                // An Error takes precedence over a Warning; with neither, no dialog opens.
                if ( row.Error != null )
                    em = new ExceptionErrorMessage( row.Error );
                else if ( row.Warning != null )
                    em = new SimpleErrorMessage( row.Warning );
                if ( em != null )
                    using ( var con = new ErrorMessageForm() )
                    {
                        con.FormTitle = row.Name + " connection error";
                        con.ErrorMessages = new List<IErrorMessage> { em };
                        con.ShowHideAndCloseButton = false;
                        con.ShowDialog( this );
                    }
            }
        }

        private void grid_CellStyleHandler( ICellStyleEventArgs e )
        {
            if ( !Equals( e.FieldName, "Message" ) )
                return;
            // Only rows with an Error turn red; rows that have only a Warning keep the default
            // colour.
            if ( ( e.Item as ConnectionStatusRow )?.Error != null )
                e.ForeColor = Color.Red;
        }

        /// <summary>
        /// Rows are matched to connections by Name. Given rows {A,B} and connections {B,C}, A is
        /// removed, B is updated in place, C is added, and because rows were added or removed the
        /// columns are refitted.
        /// </summary>
        private void BuildItems()
        {
            this.UIThread( () =>
            {
                // Hidden controls skip the work; grid_VisibleChanged rebuilds on show.
                if ( !Visible )
                    return;
                if ( _group.Connections == null )
                {
                    if ( items.Count > 0 )
                        items.Clear();
                }
                else
                {
                    bool newItem = false,
                        anyErrOrWarn = false;
                    using ( grid.PerformUpdate() )
                    {
                        items.BeginUpdate();
                        // Walking backwards keeps RemoveAt from shifting rows that are not yet
                        // visited.
                        for ( int i = items.Count - 1; i >= 0; i-- )
                            if ( !_group.Connections.ContainsKey( items[ i ].Name ) )
                            {
                                newItem = true;
                                items.RemoveAt( i );
                            }
                        foreach ( var conn in _group.Connections.Values )
                        {
                            if ( conn.Error != null || conn.Warning != null )
                                anyErrOrWarn = true;
                            var row = items.FirstOrDefault( c => Equals( c.Name, conn.Name ) );
                            if ( row != null )
                            {
                                row.IsOnline = conn.IsOnline;
                                // A stored toggle wins; when prefs is null or yields null, the
                                // connection's own Enabled is used.
                                row.Enabled = prefs?.GetEnabled( _group.GroupName, conn.Name ) ?? conn.Enabled;
                                row.Latency = conn.LatencyMillis;
                                row.Error = conn.Error;
                                row.Warning = conn.Warning;
                            }
                            else
                            {
                                newItem = true;
                                items.Add( new ConnectionStatusRow( conn ) );
                            }
                        }
                        items.EndUpdate();
                        // The Error column appears only while at least one connection has an error
                        // or a warning.
                        grid.Fields[ "Message" ].Visible = anyErrOrWarn;
                        // Only row additions or removals refit the columns, so polling updates to
                        // existing rows leave the widths alone.
                        if ( newItem )
                            grid.AutoFitColumns();
                    }
                }
            } );
        }

        private void connectionGroupManager_ActiveLatencyChanged( object sender, EventArgs e )
        {
            // A default group has a null GroupName, so events that arrive before any group is
            // chosen are ignored.
            if ( _connectionGroupManager == null || _group.GroupName == null )
                return;
            // If the manager no longer knows the name, the group becomes default and the grid
            // empties.
            _group = _connectionGroupManager.GetGroup( _group.GroupName ).GetValueOrDefault();
            BuildItems();
        }

        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public IList<int> LatencyThresholds
        {
            // Returns a copy, so editing the list does not change the thresholds in use.
            get => latencyThresholds.ToList();
            // {50,200,100} is stored as {200,100,50}; null restores the defaults.
            set => latencyThresholds = value?.OrderByDescending( i => i ).ToArray() ?? ActiveSignalBarsController.DEFAULT_LATENCY_THRESHOLDS;
        }

        private void grid_VisibleChanged( object sender, EventArgs e )
        {
            BuildItems();
            CheckTimer();
        }

        private void CheckTimer()
        {
            // A group with zero connections, no manager or a hidden control stops the timer.
            timerAutoRefresh.Enabled = Visible && _connectionGroupManager != null && _group.Connections != null && _group.Connections.Count > 0;
        }

        private void timerAutoRefresh_Tick( object sender, EventArgs e )
        {
            if ( _connectionGroupManager != null && _group.GroupName != null )
                _ = _connectionGroupManager.PollGroupAsync( _group.GroupName );
        }

        protected virtual void OnResourceEnabledChanged()
        {
            ResourceEnabledChanged?.Invoke( this, EventArgs.Empty );
        }

        protected override void Dispose( bool disposing )
        {
            // The timer was created with components as its container, so disposing components also
            // disposes the timer.
            if ( disposing && components != null )
                components.Dispose();
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            components = new Container();
            grid = new QuickSearchGridEx();
            timerAutoRefresh = new System.Windows.Forms.Timer( components );
            SuspendLayout();
            // 
            // grid
            // 
            grid.AutoFitColumnsOnFieldChange = false;
            grid.CellCustomPaintHandler = null;
            grid.CellStyleHandler = null;
            grid.CellWidgetHandler = null;
            grid.Dock = DockStyle.Fill;
            grid.EvenRowColor = Color.Empty;
            grid.GridBackColor = Color.FromArgb( 255, 255, 255 );
            grid.GridSortHandler = null;
            grid.Location = new Point( 0, 0 );
            grid.MaskedFieldNames = null;
            grid.MultiSelect = false;
            grid.Name = "grid";
            grid.OddRowColor = Color.Empty;
            grid.RowPinHandler = null;
            grid.SearchEnabled = false;
            grid.SearchText = "";
            grid.ShowAdvancedGroupPanel = false;
            grid.ShowModeSwitch = false;
            grid.Size = new Size( 605, 458 );
            grid.TabIndex = 0;
            grid.VisibleChanged += grid_VisibleChanged;
            // 
            // timerAutoRefresh
            // 
            timerAutoRefresh.Interval = 5000;
            timerAutoRefresh.Tick += timerAutoRefresh_Tick;
            // 
            // ConnectionGroupDetailsControl
            // 
            AutoScaleDimensions = new SizeF( 6F, 13F );
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add( grid );
            Name = "ConnectionGroupDetailsControl";
            Size = new Size( 605, 458 );
            Load += ConnectionGroupDetailsControl_Load;
            ResumeLayout( false );
        }
    }
}
