/*
 * Shows a preview grid of ortholog rows for a synteny matrix track selection, lets the user choose
 * columns for each axis, and writes all rows to a file. ExportOrthologsController drives it: the
 * form and both column selectors register as its views, and it calls Update with flags that
 * rebuild the grid, toggle the spinner, show errors or report export progress.
 * ExportProgressBarController raises start and cancel events, which the form forwards to the
 * controller's async export. Closing the form unregisters it and disposes the controller. Launcher
 * keeps one form open and pushes each new selection into it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.Synteny;
using TorleNex;
using TorleNex.ErrorMessageController;
using TorleNex.Grid;
using Garvanor.IoC;
using Garvanor.Properties;
using TorleNex.Common;
using TorleNex.DevEx;
using DevExpress.XtraEditors;

namespace Garvanor.Controls.SyntenyMatrix
{
	public struct ExportOrthologsColumns
	{
		#region Fields

		/// <summary>
		/// The outer list is indexed by axis, with X at 0 and Y at 1. It may be null, and Filter
		/// passes a null through.
		/// </summary>
		public readonly IList<IList<ExportOrthologsColumn>> Axes;

		#endregion

		#region Constructors

		public ExportOrthologsColumns(IList<IList<ExportOrthologsColumn>> columns)
		{
			Axes = columns;
		}

		#endregion

		#region Properties

		/// <summary>
		/// These two properties require Axes to be non-null and to hold at least two entries.
		/// </summary>
		public IList<ExportOrthologsColumn> X => Axes[0];
		public IList<ExportOrthologsColumn> Y => Axes[1];

		#endregion

		#region Methods

		/// <summary>
		/// Keeps, for each axis, only the columns also listed for that axis in availableColumns, in
		/// this value's order. For example, X=[A,B,C] filtered by X=[C,A] gives [A,C]. Axes beyond
		/// availableColumns' count become empty lists.
		/// </summary>
		public ExportOrthologsColumns Filter(ExportOrthologsColumns availableColumns)
		{
			if (Axes == null)
			{
				return this;
			}
			if (availableColumns.Axes == null)
			{
				return new ExportOrthologsColumns(null);
			}

			var axes = new List<IList<ExportOrthologsColumn>>();
			for (var i = 0; i < Axes.Count; i++)
			{
				var columns = new List<ExportOrthologsColumn>();
				if (i < availableColumns.Axes.Count)
				{
					columns.AddRange(Axes[i].Where(c => availableColumns.Axes[i].Contains(c)));
				}
				axes.Add(columns);
			}
			return new ExportOrthologsColumns(axes);
		}

		#endregion
	}

	public struct ExportOrthologsAxisColumns
	{
		#region Fields

		public readonly IList<KeyValuePair<ExportOrthologsColumn, bool>> Columns;

		#endregion

		#region Constructors

		public ExportOrthologsAxisColumns(IList<KeyValuePair<ExportOrthologsColumn, bool>> columns)
		{
			Columns = columns;
		}

		#endregion
	}

	public struct OrthologPreviewData
	{
		#region Fields

		public readonly IList<string> ColumnCaptions;
		public readonly IList<IList<object>> Rows;

		#endregion

		#region Constructors

		public OrthologPreviewData(IList<string> columnCaptions, IList<IList<object>> rows)
		{
			ColumnCaptions = columnCaptions;
			Rows = rows;
		}

		#endregion
	}

	public struct FullExportStatus
	{
		#region Fields

		public readonly ProgressInfo Progress;
		public readonly int FullExportRowCount;

		#endregion

		#region Properties

		/// <summary>
		/// A null Progress counts as finished, which makes Update re-enable the controls and show
		/// completion.
		/// </summary>
		public bool FullExportRunning => Progress != null;

		#endregion

		#region Constructors

		public FullExportStatus(ProgressInfo progress, int fullExportRowCount)
		{
			Progress = progress;
			FullExportRowCount = fullExportRowCount;
		}

		#endregion
	}

	public class ExportOrthologsForm : XtraForm, IExportOrthologsView
	{
		#region Fields

		#region Controllers

		private readonly ExportOrthologsController controller;
		private readonly ErrorMessageController errorController;
		private readonly ExportProgressBarController progressController;

		#endregion

		private const string EXPORT_TEXT = "&Export";

		#endregion

		#region Properties

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SyntenyMatrixTrackSelection Selection
		{
			get => controller.Selection;
			// The selection goes to the controller first, and the map set names are then read back
			// through the getter. A null name becomes an empty string for the column selectors.
			set
			{
				if (controller != null)
				{
					controller.Selection = value;
				}

				columnsX.MapSetName = Selection.X.MapSetName ?? string.Empty;
				columnsY.MapSetName = Selection.Y.MapSetName ?? string.Empty;
			}
		}

		#endregion

		#region Constructors

		public ExportOrthologsForm()
		{
			InitializeComponent();

			buttonStartExport.Text = EXPORT_TEXT;

			// Errors from both the form and the progress controller are shown in labelError.
			errorController = new ErrorMessageController(new DevExpressHyperLinkLabel(labelError), this, true);
			// Create the progress controller
			progressController = new ExportProgressBarController(
				progressBar,
				buttonStartExport,
				fileControl,
				new DevExpressLabel(labelExport),
				errorController);
			// The progress controller owns the export button, file picker and export label. It
			// raises these events when the user starts or cancels an export.
			progressController.ExportStarted += export_Started;
			progressController.ExportCancelled += export_Cancelled;

			controller = new ExportOrthologsController();
			Hades.AutoWire(controller);
			// All three views are registered so that controller notifications reach the form and
			// both axis column selectors.
			controller.AddView(this);
			controller.AddView(columnsX);
			controller.AddView(columnsY);

			// Adjust the map set splitter to the middle
			splitterMapSet.SplitterPositionRatio = 0.49;

			// Be tidy
			FormClosing += this_FormClosing;
		}

		private void export_Started(object sender, ExportStartedEventArgs e)
		{
			if (controller == null)
			{
				return;
			}

			try
			{
				// An existing file at the chosen path is deleted before the export begins. If the
				// delete throws, the error is shown and the controls stay enabled, because
				// EnableControls has not run yet.
				var fileName = progressController.FilePath;
				if (System.IO.File.Exists(fileName))
				{
					System.IO.File.Delete(fileName);
				}
				// The controls stay disabled until a FullExport update reports that the export is
				// no longer running.
				EnableControls(false);
				controller.ExportAllRowsAsync(fileName);
			}
			catch (Exception ex)
			{
				errorController.AddError(ex);
			}
		}

		private void export_Cancelled(object sender, EventArgs e)
		{
			// Cancel it
			controller.CancelExportAllRowsAsync();
		}

		private void this_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The handler unsubscribes first so that it runs once. Only the form itself is removed
			// as a view before the controller is disposed.
			FormClosing -= this_FormClosing;
			controller.RemoveView(this);
			controller.Dispose();
		}

		#endregion

		#region Methods

		#region IController

		public ExportOrthologsController ParentController { get; set; }

		#endregion

		#region IExportView

		public void Update(ExportOrthologsUpdate flags)
		{
			if (controller == null)
			{
				return;
			}

			// Update can be called off the UI thread, so every control change is marshalled
			// through UIThread.
			this.UIThread(() =>
			{
				// A change to either the selected columns or the preview rows leads to a full grid
				// rebuild.
				if ((flags & (ExportOrthologsUpdate.SelectedColumns | ExportOrthologsUpdate.PreviewRows)) != 0)
				{
					// Rebuild the preview grid
					RebuildGrid();
				}

				if ((flags & ExportOrthologsUpdate.Busy) != 0)
				{
					// Show the spinner while busy
					grid.SpinnerVisible = controller?.Busy ?? false;
				}

				if ((flags & ExportOrthologsUpdate.Error) != 0)
				{
					// Show exceptions
					var lastError = controller.Error;
					// A null Error means the last problem is gone, so any shown errors are
					// cleared.
					if (lastError == null)
					{
						errorController.ClearErrors();
					}
					else
					{
						errorController.AddError(lastError);
					}
				}

				if ((flags & ExportOrthologsUpdate.FullExport) != 0)
				{
					var status = controller.FullExportStatus;
					// The grid and column selectors are enabled exactly when no full export is
					// running.
					EnableControls(!status.FullExportRunning);
					if (!status.FullExportRunning)
					{
						progressController.ShowComplete();
					}
					else
					{
						if (status.Progress != null)
						{
							// The progress value and maximum come from the controller's
							// ProgressInfo, and the row count from the status itself.
							progressController.ShowProgress(status.Progress.Progress, status.Progress.Maximum, status.FullExportRowCount);
						}
						else
						{
							progressController.HideProgress();
						}
					}
				}
			});
		}

		#endregion

		private void RebuildGrid()
		{
			if (controller == null)
			{
				return;
			}

			// Preview data is fetched once and bound inside PerformUpdate, so the grid refreshes a
			// single time.
			var previewData = controller.GetPreviewData();
			using (grid.PerformUpdate())
			{
				var fields = new FieldList();
				var columnIndex = 0;
				foreach (var columnCaption in previewData.ColumnCaptions)
				{
					// Column name needs to be invalid, so that it won't collide with anything else
					fields.Add(new FieldInfo(@"[" + columnIndex + "]", columnCaption, typeof(object), true, null));
					columnIndex++;
				}

				// Each preview row is an IList<object> whose values line up with the field indices
				// above.
				grid.DataSource = new QuickSearchDataSourceEx
				{
					Fields = fields,
					Items = previewData.Rows,
					ItemType = typeof(IList<object>)
				};
			}
		}

		private void EnableControls(bool enabled)
		{
			// The chained assignment gives all three controls the same enabled state.
			grid.Enabled =
			columnsX.Enabled =
			columnsY.Enabled =	enabled;
		}

		#endregion

		#region Events

		private void buttonClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		#endregion

		/// <summary>
		/// Keeps a single ExportOrthologsForm owned by the main form and reuses it on each call.
		/// </summary>
		public class Launcher : SingletonFormController<ExportOrthologsForm>
		{
			#region Constructors

			public Launcher()
				: base(CreateForm, MainForm.MainFormInstance)
			{
			}

			#endregion

			#region Methods

			private static ExportOrthologsForm CreateForm()
			{
				return new ExportOrthologsForm();
			}

			public void ShowSelection(SyntenyMatrixTrackSelection selection, Control customParent = null)
			{
				Show(
					SINGLETON_KEY,
					null,
					(form, isNew) =>
					{
						// The selection is assigned whether the form is new or reused, so showing
						// again replaces the previous selection.
						form.Selection = selection;
					},
					customParent);
			}

			#endregion
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private TableLayoutPanel layoutMain;
		private SimpleButton buttonStartExport;
		private SplitContainerControl splitterGrid;
		private SimpleButton buttonClose;
		private FileBrowserControlEx fileControl;
		private SplitContainerEx splitterMapSet;
		private QualifierSelectionControl columnsX;
		private QuickSearchGridEx grid;
		private QualifierSelectionControl columnsY;
		private HyperlinkLabelControl labelError;
		private LabelControl labelExport;
		private ProgressBarEx progressBar;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Only the components container is disposed here. The controller is disposed in the
			// FormClosing handler.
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
			this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
			this.buttonStartExport = new DevExpress.XtraEditors.SimpleButton();
			this.splitterGrid = new DevExpress.XtraEditors.SplitContainerControl();
			this.grid = new TorleNex.Grid.QuickSearchGridEx();
			this.splitterMapSet = new TorleNex.DevEx.SplitContainerEx();
			this.columnsX = new Garvanor.Controls.SyntenyMatrix.QualifierSelectionControl();
			this.columnsY = new Garvanor.Controls.SyntenyMatrix.QualifierSelectionControl();
			this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
			this.fileControl = new TorleNex.DevEx.FileBrowserControlEx();
			this.labelError = new DevExpress.XtraEditors.HyperlinkLabelControl();
			this.labelExport = new DevExpress.XtraEditors.LabelControl();
			this.progressBar = new TorleNex.DevEx.ProgressBarEx();
			this.layoutMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitterGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.splitterGrid.Panel1)).BeginInit();
			this.splitterGrid.Panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitterGrid.Panel2)).BeginInit();
			this.splitterGrid.Panel2.SuspendLayout();
			this.splitterGrid.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitterMapSet)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.splitterMapSet.Panel1)).BeginInit();
			this.splitterMapSet.Panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitterMapSet.Panel2)).BeginInit();
			this.splitterMapSet.Panel2.SuspendLayout();
			this.splitterMapSet.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// layoutMain
			// 
			this.layoutMain.ColumnCount = 5;
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutMain.Controls.Add(this.buttonStartExport, 1, 2);
			this.layoutMain.Controls.Add(this.splitterGrid, 0, 0);
			this.layoutMain.Controls.Add(this.buttonClose, 4, 2);
			this.layoutMain.Controls.Add(this.fileControl, 0, 2);
			this.layoutMain.Controls.Add(this.labelError, 3, 2);
			this.layoutMain.Controls.Add(this.labelExport, 2, 2);
			this.layoutMain.Controls.Add(this.progressBar, 0, 1);
			this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutMain.Location = new System.Drawing.Point(0, 0);
			this.layoutMain.Name = "layoutMain";
			this.layoutMain.RowCount = 3;
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.Size = new System.Drawing.Size(1008, 661);
			this.layoutMain.TabIndex = 1;
			// 
			// buttonStartExport
			// 
			this.buttonStartExport.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonStartExport.Enabled = false;
			this.buttonStartExport.Location = new System.Drawing.Point(358, 631);
			this.buttonStartExport.Name = "buttonStartExport";
			this.buttonStartExport.Size = new System.Drawing.Size(53, 23);
			this.buttonStartExport.TabIndex = 5;
			this.buttonStartExport.Text = "&Export";
			// 
			// splitterGrid
			// 
			this.layoutMain.SetColumnSpan(this.splitterGrid, 5);
			this.splitterGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitterGrid.Location = new System.Drawing.Point(3, 3);
			this.splitterGrid.Name = "splitterGrid";
			// 
			// splitterGrid.Panel1
			// 
			this.splitterGrid.Panel1.Controls.Add(this.grid);
			this.splitterGrid.Panel1.Text = "Panel1";
			// 
			// splitterGrid.Panel2
			// 
			this.splitterGrid.Panel2.Controls.Add(this.splitterMapSet);
			this.splitterGrid.Panel2.Text = "Panel2";
			this.splitterGrid.Size = new System.Drawing.Size(1002, 614);
			this.splitterGrid.SplitterPosition = 718;
			this.splitterGrid.TabIndex = 6;
			this.splitterGrid.Text = "splitContainerControl1";
			// 
			// grid
			// 
			this.grid.CellCustomPaintHandler = null;
			this.grid.CellStyleHandler = null;
			this.grid.CellWidgetHandler = null;
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.EvenRowColor = System.Drawing.Color.Empty;
			this.grid.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
			this.grid.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.grid.GridSortHandler = null;
			this.grid.Location = new System.Drawing.Point(0, 0);
			this.grid.MaskedFieldNames = null;
			this.grid.Name = "grid";
			this.grid.OddRowColor = System.Drawing.Color.Empty;
			this.grid.RowPinHandler = null;
			this.grid.SearchText = "";
			this.grid.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
			this.grid.Size = new System.Drawing.Size(718, 614);
			this.grid.TabIndex = 0;
			// 
			// splitterMapSet
			// 
			this.splitterMapSet.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitterMapSet.Horizontal = false;
			this.splitterMapSet.Location = new System.Drawing.Point(0, 0);
			this.splitterMapSet.Name = "splitterMapSet";
			// 
			// splitterMapSet.Panel1
			// 
			this.splitterMapSet.Panel1.Controls.Add(this.columnsX);
			this.splitterMapSet.Panel1.Text = "Panel1";
			// 
			// splitterMapSet.Panel2
			// 
			this.splitterMapSet.Panel2.Controls.Add(this.columnsY);
			this.splitterMapSet.Panel2.Text = "Panel2";
			this.splitterMapSet.Size = new System.Drawing.Size(274, 614);
			this.splitterMapSet.SplitterPosition = 294;
			this.splitterMapSet.TabIndex = 0;
			this.splitterMapSet.Text = "Map Set";
			// 
			// columnsX
			// 
			this.columnsX.AutoScroll = true;
			this.columnsX.AutoSize = true;
			this.columnsX.Dock = System.Windows.Forms.DockStyle.Fill;
			this.columnsX.Location = new System.Drawing.Point(0, 0);
			this.columnsX.Name = "columnsX";
			this.columnsX.Size = new System.Drawing.Size(274, 294);
			this.columnsX.TabIndex = 0;
			// 
			// columnsY
			// 
			this.columnsY.AutoScroll = true;
			this.columnsY.AutoSize = true;
			this.columnsY.AxisIndex = 1;
			this.columnsY.Dock = System.Windows.Forms.DockStyle.Fill;
			this.columnsY.Location = new System.Drawing.Point(0, 0);
			this.columnsY.Name = "columnsY";
			this.columnsY.Size = new System.Drawing.Size(274, 310);
			this.columnsY.TabIndex = 0;
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(950, 631);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(55, 23);
			this.buttonClose.TabIndex = 7;
			this.buttonClose.Text = "&Close";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// fileControl
			// 
			this.fileControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fileControl.Location = new System.Drawing.Point(3, 628);
			this.fileControl.MaximumSize = new System.Drawing.Size(2000, 30);
			this.fileControl.MinimumSize = new System.Drawing.Size(100, 30);
			this.fileControl.Name = "fileControl";
			this.fileControl.PromptText = "File:";
			this.fileControl.Size = new System.Drawing.Size(349, 30);
			this.fileControl.TabIndex = 8;
			// 
			// labelError
			// 
			this.labelError.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelError.Appearance.ForeColor = System.Drawing.Color.Red;
			this.labelError.Appearance.LinkColor = System.Drawing.Color.Red;
			this.labelError.Appearance.Options.UseForeColor = true;
			this.labelError.Appearance.Options.UseLinkColor = true;
			this.labelError.Appearance.Options.UsePressedColor = true;
			this.labelError.Appearance.Options.UseVisitedColor = true;
			this.labelError.Appearance.PressedColor = System.Drawing.Color.Red;
			this.labelError.Appearance.VisitedColor = System.Drawing.Color.Red;
			this.labelError.Cursor = System.Windows.Forms.Cursors.Hand;
			this.labelError.Location = new System.Drawing.Point(594, 636);
			this.labelError.Name = "labelError";
			this.labelError.Size = new System.Drawing.Size(24, 13);
			this.labelError.TabIndex = 9;
			this.labelError.Text = "Error";
			this.labelError.Visible = false;
			// 
			// labelExport
			// 
			this.labelExport.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelExport.Location = new System.Drawing.Point(417, 636);
			this.labelExport.Name = "labelExport";
			this.labelExport.Size = new System.Drawing.Size(79, 13);
			this.labelExport.TabIndex = 10;
			this.labelExport.Text = "Exported 0 rows";
			this.labelExport.Visible = false;
			// 
			// progressBar
			// 
			this.layoutMain.SetColumnSpan(this.progressBar, 5);
			this.progressBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressBar.EditValue = 33;
			this.progressBar.Location = new System.Drawing.Point(0, 620);
			this.progressBar.Margin = new System.Windows.Forms.Padding(0);
			this.progressBar.Maximum = 100;
			this.progressBar.Minimum = 0;
			this.progressBar.Name = "progressBar";
			this.progressBar.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
			this.progressBar.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
			this.progressBar.Size = new System.Drawing.Size(1008, 5);
			this.progressBar.Step = 10;
			this.progressBar.TabIndex = 11;
			this.progressBar.Visible = false;
			// 
			// ExportOrthologsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(1008, 661);
			this.Controls.Add(this.layoutMain);
			this.IconOptions.ShowIcon = false;
			this.Name = "ExportOrthologsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Export Orthologs";
			this.layoutMain.ResumeLayout(false);
			this.layoutMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitterGrid.Panel1)).EndInit();
			this.splitterGrid.Panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitterGrid.Panel2)).EndInit();
			this.splitterGrid.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitterGrid)).EndInit();
			this.splitterGrid.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitterMapSet.Panel1)).EndInit();
			this.splitterMapSet.Panel1.ResumeLayout(false);
			this.splitterMapSet.Panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitterMapSet.Panel2)).EndInit();
			this.splitterMapSet.Panel2.ResumeLayout(false);
			this.splitterMapSet.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitterMapSet)).EndInit();
			this.splitterMapSet.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
