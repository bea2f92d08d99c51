/*
 * A user control that pairs a scatter chart with a grid listing the points lassoed on it. The
 * lasso is hooked to the chart's mouse events in the constructor and raises LassoClosed. The
 * handler gathers the model ids of the screen points inside the lasso. It then either covers the
 * grid with the "too many" label or starts a background worker, which loads rows through
 * LoadSelectedPointData and puts them in the grid. Selecting grid rows feeds their ids back to the
 * chart. The display-mode radio sets ChartMode, which re-reads coordinates for rows already
 * loaded, and thresholdRatio is mirrored into the text box and track bar by DisplayThreshold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using NorveRel.Search;
using NorveRel.Session;
using LandaNor;
using Garvanor.IoC;

namespace Garvanor.Controls.Expression {

	[Description( "Displays a scatter plot with an associated data grid which lists the points selected in the plot" )]
	public partial class ScatterPlotControl : DevExpress.XtraEditors.XtraUserControl {
	
		/// <summary>
		/// Read once, when the class is initialised, from the current culture; the threshold box
		/// lets this separator character through as typed.
		/// </summary>
		private static readonly NumberFormatInfo
			NUMBER_FORMAT = CultureInfo.CurrentCulture.NumberFormat;

		/// <summary>
		/// When set, LoadSelectedPointData returns this handler's result instead of building its
		/// own rows; it runs on the worker thread.
		/// </summary>
		public LoadPointDataHandler LoadPointDataHandler;

		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public ISessionLogger Logger { get; set; }

		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public PropertyStore PropertyStore { get; set; }

		[Description( "The columns to display in the grid" )]
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public FieldList Fields {
			get { return gridAnnots.Fields; }
			set {
				if ( gridAnnots.Fields == value ) return;
				gridAnnots.Fields = value;
			}
		}

		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public XYChartModel Model {
			get { return xyChart.Model; }
			set {
				// Assigning the same model again returns early, so the lasso is not reset.
				if ( xyChart.Model == value ) return;
				xyChart.Model = value;
				// The new model takes the control's current mode and log-scale setting, and
				// ResetChart then reopens the lasso and repaints.
				xyChart.Model.Mode = ChartMode;
				xyChart.IsLog = checkLog.Checked;
				ResetChart();
			}
		}

		[Description( "The threshold for displaying points in the grid, as a value between 0 and 1" )]
		public float ThresholdRatio {
			get { return thresholdRatio; }
			set {
				thresholdRatio = value;
				DisplayThreshold();
			}
		}
		private float thresholdRatio;

		[Description( "The maximum number of points the user can select which will still show in the grid" )]
		[System.ComponentModel.DefaultValue( 950 )]
		public int MaxSelectedPoints { get; set; }

		[DefaultValue( true )]
		public bool DisplayMapButtonVisible {
			get { return buttonDisplayMap.Visible; }
			set { buttonDisplayMap.Visible = value; }
		}

		public string DisplayMapButtonText {
			get { return buttonDisplayMap.Text; }
			set { buttonDisplayMap.Text = value; }
		}

		[DefaultValue( XYChartModel.Modes.Diagonal )]
		public XYChartModel.Modes ChartMode {
			get { return chartMode; }
			set {
				// An unchanged mode returns here, so coordinates are merged again only on a real
				// change.
				if ( chartMode == value ) return;

				chartMode = value;

				// With no model yet only the field is stored; the Model setter copies it on
				// assignment.
				if ( xyChart.Model != null ) xyChart.Model.Mode = value;

				// Rows already in the grid hold coordinates taken under the old mode, so they are
				// read again from the chart.
				MergePointCoordinates();
			}
		}
		private XYChartModel.Modes chartMode = XYChartModel.Modes.Diagonal;

		public Color XAxisColor {
			get { return xyChart.XAxisColor; }
			set { xyChart.XAxisColor = value; }
		}

		public Color YAxisColor {
			get { return xyChart.YAxisColor; }
			set { xyChart.YAxisColor = value; }
		}

		/// <summary>
		/// The worker for the latest lasso. Completion handlers compare against it to drop results
		/// from superseded workers, and it is nulled when a selection is too large.
		/// </summary>
		private BackgroundWorker loadItemsWorker;

		[Description( "Occurs when a list item is clicked in the grid." )]
		public event ListItemClickedHandler ListItemClicked;

		[Description( "Occurs when the \"Display Map\" button is clicked while an item is selected" )]
		public event ListItemClickedHandler DisplayMapButtonClicked;

		public ScatterPlotControl() {
			InitializeComponent();

			// The DefaultValue attribute does not set the property; this assignment gives it the
			// 950 the attribute advertises.
			MaxSelectedPoints = 950;

			xyChart.Title = "Scatter plot";

			lasso.HookMouseEvents( xyChart );

			Fields = new FieldList {
				new FieldInfo( "AnnotId", "ID", typeof( NumId ), true ) { IsLink = true },
				new FieldInfo( "ChromName", "Chrom", typeof( string ), true ),
				new FieldInfo( "Name", "Name", typeof( string ), true ),
				new FieldInfo( "Function", "Function", typeof( string ), true ),
				new FieldInfo("Coords.X", "X", typeof( float ), true),
				new FieldInfo("Coords.Y", "Y", typeof( float ), true ),
			};

			Logger = IoC.Hades.Get<ISessionLogger>( this );
			PropertyStore = IoC.Hades.Get<PropertyStore>( this );
            radioGroupDisplayMode.Text = "Display mode";
        }

		private void ResetChart() {
			lasso.Open( null );

			xyChart.Refresh();

			DisplayThreshold();
		}

		private void DisplayThreshold() {
			// Shown as a three-digit percentage: a ratio of 0.35 gives "035".
			textBoxThreshold.Text = string.Format( "{0:000}", thresholdRatio * 100 );

			// The handler is detached so that the truncating cast cannot feed back into
			// ThresholdRatio. For example, 0.357 sets the track bar to 35, which would otherwise
			// reset the ratio to 0.35.
			trackBarThreshold.ValueChanged -= trackBarThreshold_ValueChanged;
			trackBarThreshold.Value = ( int )( thresholdRatio * trackBarThreshold.Maximum );
			trackBarThreshold.ValueChanged += trackBarThreshold_ValueChanged;
		}

		private void lasso_LassoClosed( object sender, EventArgs e ) {
			// The tracker is ended on every exit: the too-many branch and both paths of the
			// completion handler.
			var tracker = SessionLogger.TrackPerformance( Logger, "ScatterPlotControl.LassoClosed" );

			SetBusyField( true );

			// Get the IDs of the selected points in the lasso
			var ids = lasso.Filter( xyChart.ScreenPoints(), 
				delegate( XYChart.PointPair p ) { return p.ScreenPoint; } ).
				Select( delegate( XYChart.PointPair p ) { return p.ModelPoint.Id; } ).ToList();

			// Check that the number of points selected does not exceed the threshold for showing the grid
			if ( ids.Count > MaxSelectedPoints ) {
				// Above the limit (950 unless changed) the grid is disabled and covered by the
				// label. Nulling the worker makes any worker still running find itself superseded
				// when it completes.
				gridAnnots.Enabled = false;
				labelTooMany.Visible = true;
				labelTooMany.BringToFront();
				loadItemsWorker = null;

				SetBusyField( false );

				SessionLogger.EndTrackPerformance( Logger, tracker );
				return;
			}
			// A running worker is only asked to cancel, and its completion handler stays attached.
			// Its result is ignored once a new worker has been started.
			if ( loadItemsWorker != null && loadItemsWorker.IsBusy ) {
				loadItemsWorker.CancelAsync();
			}

			// The grid stays disabled until the current worker's completion handler enables it
			// again.
			gridAnnots.Enabled = false;
			labelTooMany.Visible = false;
			labelTooMany.SendToBack();

			// Create a background worker thread to get the data for the grid

			loadItemsWorker = new BackgroundWorker { WorkerReportsProgress = false, WorkerSupportsCancellation = true };
			loadItemsWorker.DoWork += delegate( object s, DoWorkEventArgs we ) {
				we.Result = LoadSelectedPointData( ( IList<NumId> )we.Argument );
			};

			loadItemsWorker.RunWorkerCompleted += delegate( object s, RunWorkerCompletedEventArgs we ) {
				// A superseded worker only ends its own tracker; the grid and busy flag are left
				// to the newer worker.
				if ( s != loadItemsWorker ) {
					SessionLogger.EndTrackPerformance( Logger, tracker );
					return;
				}
				// On error the grid keeps its previous items but is still enabled again.
				if ( we.Error == null ) gridAnnots.Items = ( IEnumerable )we.Result;
				gridAnnots.Enabled = true;
				SetBusyField( false );
				SessionLogger.EndTrackPerformance( Logger, tracker );
			};

			loadItemsWorker.RunWorkerAsync( ids );
		}

		/// <summary>
		/// Setting busy marks only the first visible field, while clearing walks every visible
		/// field.
		/// </summary>
		private void SetBusyField( bool isBusy ) {

			if ( isBusy ) {
				foreach ( var f in gridAnnots.Fields ) {
					if ( !f.Visible ) continue;
					f.Busy = true;
					return;
				}
			} else {
				foreach ( var f in gridAnnots.Fields ) {
					if ( !f.Visible ) continue;
					f.Busy = false;
				}
			}
		}

		protected virtual IEnumerable LoadSelectedPointData( IList<NumId> selectedIds ) {
			if ( LoadPointDataHandler != null ) {
				return LoadPointDataHandler.Invoke( selectedIds );
			}
			// Missing coordinates become PointF.Empty, i.e. (0, 0). With no ids, neither the chart
			// nor PropertyStore is queried and an empty list is returned.
			var results = new List<SelectedAnnotPointInfo>();

			// Add associated point data for the name items in the grid
			if ( selectedIds.Count > 0 ) {

				var pointValues = xyChart.GetPointValues( selectedIds );

				var selected = PropertyStore.GetSelectedAnnots( selectedIds );
				foreach ( var info in selected ) {

					PointF coords;
					if ( !pointValues.TryGetValue( info.AnnotId, out coords ) ) coords = PointF.Empty;

					results.Add( new SelectedAnnotPointInfo( info, coords ) );
				}
			}

			return results;
		}

		private void MergePointCoordinates() {
			var results = gridAnnots.Items;
			if ( results == null ) return;

			// Only SelectedAnnotPointInfo rows are updated; items of other types, such as rows
			// from LoadPointDataHandler, are skipped.
			var data = results.OfType<SelectedAnnotPointInfo>().ToList();
			var ids = data.Select( x => x.AnnotId );

			var pointValues = xyChart.GetPointValues( ids );
			foreach ( var info in data ) {

				PointF coords;
				if ( !pointValues.TryGetValue( info.AnnotId, out coords ) ) coords = PointF.Empty;

				info.Coords = coords;
			}
		}

		private void textBoxThreshold_KeyPress( object sender, KeyPressEventArgs e ) {
			// Digits and the decimal separator pass through, and Enter applies the value; every
			// other character is suppressed.
			if ( Char.IsDigit( e.KeyChar ) ) return;

			if ( e.KeyChar.ToString( CultureInfo.CurrentCulture ) == NUMBER_FORMAT.NumberDecimalSeparator ) return;

			if ( e.KeyChar == '\r' || e.KeyChar == '\n' ) {
				float ratio;
				// The text is a percentage parsed with the current culture, so "35" gives 0.35. If
				// the text fails to parse, the ratio is left unchanged.
				if ( Single.TryParse( textBoxThreshold.Text, out ratio ) ) {
					ThresholdRatio = ratio / 100f;
				}
				return;
			}
			e.Handled = true;
		}

		private void trackBarThreshold_ValueChanged( object sender, EventArgs e ) {
			// The float cast avoids integer division: 35 of 100 gives 0.35 rather than 0.
			ThresholdRatio = ( float )trackBarThreshold.Value / trackBarThreshold.Maximum;
		}

		private void splitContainer_Panel1_SizeChanged( object sender, EventArgs e ) {
			xyChart.Refresh();
		}

		protected virtual void OnAnnotClicked( ListItemClickedEventArgs e ) {
			if ( ListItemClicked != null ) ListItemClicked( this, e );
		}

		private void gridAnnots_CellLinkClicked( object sender, CellLinkClickedEvent e ) {

			// Clicks that carry no item are ignored.
			if ( e.Item == null ) return;

			OnAnnotClicked( new ListItemClickedEventArgs( e.Item ) );
		}

		protected virtual void OnDisplayMapButtonClicked( ListItemClickedEventArgs e ) {
			if ( DisplayMapButtonClicked != null ) DisplayMapButtonClicked( this, e );
		}

		private void buttonDisplayMap_Click( object sender, EventArgs e ) {
			var items = gridAnnots.SelectedItems;
			// Only the first selected row is passed on.
			if ( items == null || items.Count < 1 ) return;
			OnDisplayMapButtonClicked( new ListItemClickedEventArgs( items[ 0 ] ) );
		}

		private void radioRaw_CheckedChanged( object sender, EventArgs e ) {
		}

		private void radioMA_CheckedChanged( object sender, EventArgs e ) {
		}

		private void radioMAZ_CheckedChanged( object sender, EventArgs e ) {
		}

		private void gridAnnots_SelectionChanged( object sender, EventArgs e ) {
			// The chart highlights the ids of the selected rows, each cast to SelectedAnnotInfo,
			// and is redrawn.
			xyChart.SelectedIds = gridAnnots.SelectedItems.Cast<SelectedAnnotInfo>().Select( i => i.AnnotId ).ToList();
			xyChart.Refresh();
		}

		private void ScatterPlotControl_Load( object sender, EventArgs e ) {
			// A control with no parent form at load never saves its state.
			if ( ParentForm == null ) return;
			ParentForm.FormClosing += delegate {
				GuiState.SaveState( this, true );
			};
		}

		private void checkLog_CheckedChanged( object sender, EventArgs e ) {
			xyChart.IsLog = checkLog.Checked;
			// Invalidate only schedules a repaint with the new scale.
			xyChart.Invalidate();
		}

		/// <summary>
		/// Clears and locks the log-scale box, with a tooltip giving the reason.
		/// </summary>
		public void DisableCheckLog() {
			checkLog.Checked = false;
			checkLog.Enabled = false;
			checkLog.ToolTip = "Cannot switch to log scale as the expression data contain negative values";
		}

        private void radioGroupDisplayMode_SelectedIndexChanged(object sender, EventArgs e) {
            // Indices follow the designer's item order Raw, MA, MA/Z; any other index leaves the
            // mode unchanged.
            switch ( radioGroupDisplayMode.SelectedIndex ) {
                
                case 0:
                    ChartMode = XYChartModel.Modes.Diagonal;
                    return;
                case 1:
                    ChartMode = XYChartModel.Modes.MA;
                    return;
                case 2:
                    ChartMode = XYChartModel.Modes.MAZ;
                    return;
            }
        }
    }
}
