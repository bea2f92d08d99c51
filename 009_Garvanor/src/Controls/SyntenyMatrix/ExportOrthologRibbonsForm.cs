/*
 * Previews and exports clustered synteny ribbons as a flat table. The parent
 * MultiMapSyntenyController supplies connector sets. EnumerateRibbons turns their clustered
 * ribbons into RibbonRow items, coloured through ClusterColorSpec. The preview task shows at most
 * PREVIEW_ROW_COUNT of them in the grid, and the export task writes every row to the chosen file
 * through SyntenyRibbonFileWriter. Setting ParentController and the controller's Update calls
 * decide when the preview reruns. Launcher keeps a single instance and assigns Selection and
 * ClusterColorSpec before registering the form with the plot's controller.
 */
using Qualara;
using Qualara.Collections;
using Qualara.Common;
using Qualara.Db;
using TorleNex.DevEx;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.MultiMap;
using NorveRel.Synteny;
using EvtaTo.Common;
using TorleNex;
using TorleNex.Common;
using TorleNex.ErrorMessageController;
using TorleNex.Grid;
using DevExpress.Data;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using LandaNor;
using Garvanor.Controls.MultiMap;
using Garvanor.Forms;
using ServiceStack;
using ServiceStack.DataAnnotations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Garvanor.Controls.SyntenyMatrix
{
	[ServiceStack.DataAnnotations.Description("Exports clustered ribbons from the synteny matrix plot")]
	public class ExportOrthologRibbonsForm : XtraForm, IMultiMapView
	{
		/// <summary>Default number of rows to display in the preview grid</summary>
		public const int PREVIEW_ROW_COUNT = 1000;

		private readonly ExportProgressBarController progressController;
		private readonly ErrorMessageController errorController;
		private readonly SingleTaskExecutor<PreviewRibbonsArgs, PreviewRibbonsResult> previewExecutor;
		private readonly SingleTaskExecutor<ExportRibbonsArgs, bool> exportExecutor;
		private bool showColors;
		/// <summary>
		/// Backing field for ParentController, whose setter starts or cancels the preview whenever
		/// the value changes.
		/// </summary>
		private IMultiMapControllerBase _parentController;
		private const string EXPORT_TEXT = "&Export";

		/// <summary>Track parameters to export</summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SyntenyMatrixTrackSelection Selection { get; set; }

		/// <summary>Provides color maps to assign colors to clusters when exporting ribbons</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ClusterColorSpec ClusterColorSpec { get; set; }

		public ExportOrthologRibbonsForm()
		{
			// Must run first, because every following line uses designer-created controls.
			InitializeComponent();

			buttonStartExport.Text = EXPORT_TEXT;

			// The error controller is built before the progress controller because the progress
			// controller reports its errors through it.
			errorController = new ErrorMessageController(new DevExpressHyperLinkLabel(labelError), this);
			progressController = new ExportProgressBarController(progressBar, buttonStartExport, fileControl, new DevExpressLabel(labelExport), errorController);
			progressController.ExportStarted += export_Started;
			progressController.ExportCancelled += export_Cancelled;
			// Field names are property paths into RibbonRow, such as "X.MapName" for the X
			// interval's map; "N0" shows Count with group separators, so 12345 appears as 12,345
			// in an invariant-style culture.
			grid.DataSource = new QuickSearchDataSourceEx
			{
				ItemType = typeof(RibbonRow),
				Fields = new FieldList
				{
					new FieldInfo("X.MapName", "X Map", typeof(string), true),
					new FieldInfo("X.StartPos", "X Start", typeof(int), true),
					new FieldInfo("X.EndPos", "X End", typeof(int), true),
					new FieldInfo("Y.MapName", "Y Map", typeof(string), true),
					new FieldInfo("Y.StartPos", "Y Start", typeof(int), true),
					new FieldInfo("Y.EndPos", "Y End", typeof(int), true),
					new FieldInfo("OriText", "Inv", typeof(string), true),
					new FieldInfo("ColorName", "Color", typeof(string), true),
					new FieldInfo("Count", "Count", typeof(int), true) {ValueFormat = "N0"}
				}
			};
			// Applies the checkbox's initial state; it needs the data source above to already be
			// set, since it refreshes it.
			UpdateRowColors();
			// The work runs EnumerateRibbons capped at 1000 rows and materialises it with ToList.
			// The result replaces the grid items, failures go to the error label, and the busy
			// flag drives the grid spinner.
			previewExecutor = new SingleTaskExecutor<PreviewRibbonsArgs, PreviewRibbonsResult>(a =>
				new PreviewRibbonsResult(EnumerateRibbons(a.Connectors, PREVIEW_ROW_COUNT).ToList()), (a, r) =>
				{
					grid.Items = r.Rows;
				}, (a, ex) =>
				{
					errorController.AddError(ex);
				}, b =>
				{
					grid.SpinnerVisible = b;
				}, this)
			{AlwaysExecute = true};

			// Unlike the preview, the export enumerates every clustered ribbon with no row limit.
			exportExecutor = new SingleTaskExecutor<ExportRibbonsArgs, bool>(a =>
			{
				var ribbons = EnumerateRibbons(a.Connectors);
				// File.OpenWrite does not truncate an existing file, which is why export_Started
				// deletes the target first; otherwise a shorter export would leave old bytes at
				// the end.
				using (var stream = new StreamWriter(File.OpenWrite(a.FilePath)))
				{
					// The header names the X and Y map sets and declares one metadata column,
					// "Count".
					SyntenyRibbonFileWriter.WriteHeader(stream, a.Selection.X.MapSetName, a.Selection.Y.MapSetName, new[] { "Count" });
					var meta = new string[1];
					var progressTimer = Stopwatch.StartNew();
					// Each ribbon gets its own descending negative id: -2, -3, -4 and so on.
					long id = -2;
					foreach (var item in ribbons)
					{
						meta[0] = $"{item.Count}";
						SyntenyRibbonFileWriter.WriteRibbon(stream, new SyntenyRibbonFileItem(item.X, item.Y, null, item.ColorArgb, meta, new NumId(id--)), meta);

						// Cancellation is polled only after more than 500 ms have passed since the
						// last check. Returning false stops the loop and leaves a partially
						// written file.
						if (progressTimer.ElapsedMilliseconds > 500)
						{
							if (exportExecutor.IsCancelled())
								return false;
							progressTimer.Restart();
						}
					}
				}
				return true;
			}, (a, r) =>
			{
				// The completion callback clears old errors, shows the finished state and
				// re-enables the grid that export_Started disabled.
				errorController.ClearErrors();
				progressController.ShowComplete();
				grid.Enabled = true;
			}, (a, ex) =>
			{
				errorController.AddError(ex);
			}, b =>
			{
				grid.SpinnerVisible = b;
			}, this)
			{ AlwaysExecute = true };
			FormClosed += form_Closed;
		}

		private void form_Closed(object sender, FormClosedEventArgs e)
		{
			FormClosed -= form_Closed;
			// Unregisters the closed form from its controller so it receives no further updates.
			ParentController?.RemoveView(this);
		}

		/// <summary>
		/// Lazy query, evaluated only when enumerated, which happens on the executor's task. It
		/// skips connector sets with null or empty Ribbons and ribbons whose ClusterNo is -1. The X
		/// interval uses FromLine's map with the XStart..XEnd bounds and the Y interval uses
		/// ToLine's map with YStart..YEnd. Colour comes from the cluster number and direction, and
		/// Count is the ribbon's connector count.
		/// </summary>
		private IEnumerable<RibbonRow> EnumerateRibbons(IDictionary<ConnectorSetKey, ConnectorSet> connectors, int maxCount = -1)
		{
			var ribbons = connectors.Values.Where(c => c.Ribbons != null && c.Ribbons.Count > 0)
				.SelectMany(c => c.Ribbons, (c, r) => new
				{
					c,
					r
				}).Where(a => a.r.ClusterNo != -1).Select(a => new RibbonRow(
					new SyntenyMapInterval(a.c.FromLine.MapName, a.r.Bounds.XStart, a.r.Bounds.XEnd), new SyntenyMapInterval(a.c.ToLine.MapName, a.r.Bounds.YStart, a.r.Bounds.YEnd), ColorRGB.FromARGB(ClusterColorSpec.GetColor(a.r.ClusterNo, a.r.IsDir).ToArgb()), a.r.Connectors.Count));

			// A maxCount of zero or less means no limit, so the default of -1 returns everything;
			// the preview passes 1000 and gets at most 1000 rows.
			if (maxCount > 0)
				ribbons = ribbons.Take(maxCount);

			return ribbons;
		}

		private void UpdateRowColors()
		{
			showColors = checkBoxColors.Checked;
			// Clearing the handler restores the grid's default cell styling.
			if (!showColors)
				grid.CellStyleHandler = null;
			else
				grid.CellStyleHandler = grid_CellStyle;
			grid.RefreshDataSource();
		}

		private void grid_CellStyle(ICellStyleEventArgs e)
		{
			// Items that are not RibbonRow keep the default style.
			if (!(e.Item is RibbonRow r))
				return;
			var c = r.ColorArgb;
			// An ARGB of 0 is fully transparent black, so such rows keep the default text colour
			// instead.
			if (c != 0)
				e.ForeColor = Color.FromArgb(c);
		}

		private void export_Started(object sender, ExportStartedEventArgs e)
		{
			try
			{
				// Export only works with a synteny controller; with any other parent the event is
				// ignored.
				var controller = ParentController as MultiMapSyntenyController;
				if (controller == null)
					return;
				var filePath = progressController.FilePath;
				if (File.Exists(filePath))
					File.Delete(filePath);
				EnableControls(false);
				// Stops a running preview so it cannot replace grid items or toggle the spinner
				// while the export runs.
				previewExecutor.Cancel();
				// The connector snapshot is taken here on the UI thread and handed to the
				// background task through its arguments.
				var connectors = controller.GetAllConnectors();
				exportExecutor.Execute(new ExportRibbonsArgs(Selection, filePath, connectors));
			}
			catch (Exception ex)
			{
				errorController.AddError(ex);
			}
		}

		private void EnableControls(bool enabled)
		{
			grid.Enabled = enabled;
		}

		private void export_Cancelled(object sender, EventArgs e)
		{
			exportExecutor.Cancel();
		}

		private void checkBoxColors_CheckedChanged(object sender, EventArgs e)
		{
			UpdateRowColors();
		}

		/// <summary>
		/// Immutable inputs and results passed between the UI thread and the executors.
		/// </summary>
		private struct PreviewRibbonsArgs
		{
			/// <summary>Currently selected connector sets</summary>
			public readonly IDictionary<ConnectorSetKey, ConnectorSet> Connectors;

			/// <summary>
			/// Constructs a PreviewRibbonsArgs instance
			/// </summary>
			public PreviewRibbonsArgs(IDictionary<ConnectorSetKey, ConnectorSet> connectors)
			{
				Connectors = connectors;
			}
		}

		private struct ExportRibbonsArgs
		{
			/// <summary>Track parameters to export</summary>
			public readonly SyntenyMatrixTrackSelection Selection;

			/// <summary>Path to file</summary>
			public readonly string FilePath;

			/// <summary>Currently selected connector sets</summary>
			public readonly IDictionary<ConnectorSetKey, ConnectorSet> Connectors;

			public ExportRibbonsArgs(SyntenyMatrixTrackSelection selection, string filePath, IDictionary<ConnectorSetKey, ConnectorSet> connectors)
			{
				Selection = selection;
				FilePath = filePath;
				Connectors = connectors;
			}
		}

		private struct PreviewRibbonsResult
		{
			/// <summary>Rows to display in the preview grid</summary>
			public readonly IList<RibbonRow> Rows;

			public PreviewRibbonsResult(IList<RibbonRow> rows)
			{
				Rows = rows;
			}
		}

		/// <summary>
		/// The callback ignores isNew, so every ShowForm call, including one that reuses an
		/// existing form, refreshes the selection and colour spec and re-registers the form.
		/// </summary>
		public class Launcher : SingletonFormController<ExportOrthologRibbonsForm>
		{
			public Launcher()
				: base(CreateForm, MainForm.MainFormInstance)
			{
			}

			private static ExportOrthologRibbonsForm CreateForm()
			{
				return new ExportOrthologRibbonsForm();
			}

			public void ShowForm(SyntenyMatrixTrackSelection selection, SyntenyMultiPlot multiPlot, Control customParent = null)
			{
				Show(SINGLETON_KEY, null, (form, isNew) =>
				{
					form.Selection = selection;
					form.ClusterColorSpec = multiPlot.ClusterColorSpec;
					multiPlot.ParentController.AddView(form);
				}, customParent);
			}
		}

		public IMultiMapControllerBase ParentController
		{
			get { return _parentController; }
			set
			{
				// Reassigning the same controller does nothing, which avoids a redundant preview.
				if (_parentController != value)
				{
					_parentController = value;
					if (value != null)
						DoPreview();
					else
						previewExecutor.Cancel();
				}
			}
		}

		/// <summary>Schedules the preview ribbon task using the selected connector sets</summary>
		private void DoPreview()
		{
			var controller = ParentController as MultiMapSyntenyController;
			// Without a synteny controller there is nothing to preview, and the grid keeps its
			// current rows.
			if (controller == null)
				return;
			var connectors = controller.GetAllConnectors();
			previewExecutor.Execute(new PreviewRibbonsArgs(connectors));
		}

		public MultiMapUpdate SupportedUpdates
		{
			get
			{
				// Only these update kinds are relevant to this view.
				return MultiMapUpdate.Ribbons | MultiMapUpdate.Progress | MultiMapUpdate.RibbonOptions;
			}
		}

		public void Update(MultiMapUpdate updates)
		{
			// All grid and progress changes below are run through UIThread.
			this.UIThread(() =>
			{
				var controller = ParentController as MultiMapSyntenyController;
				if (controller == null) return;
				if (controller.EnableRibbons)
				{
					// A disabled progress controller marks that ribbons were switched off earlier;
					// when they come back, the controls are re-enabled and a preview is started
					// once.
					if (!progressController.Enabled)
					{
						grid.Enabled = true;
						progressController.Enabled = true;
						DoPreview();
					}
					if ((updates & MultiMapUpdate.Progress) != MultiMapUpdate.None)
					{
						var prog = controller.Progress;
						// The Count column is shown as busy while progress is below its maximum,
						// for example 40 of 100; it is not busy when there is no progress object.
						grid.Fields["Count"].Busy = prog != null && prog.Progress < prog.Maximum;
					}
					// New ribbons need a fresh preview, which may follow the one started just
					// above.
					if ((updates & MultiMapUpdate.Ribbons) != MultiMapUpdate.None)
					{
						DoPreview();
					}
				}
				else
				{
					// With ribbons turned off the form disables export, stops any preview and
					// empties the grid.
					grid.Enabled = false;
					progressController.Enabled = false;
					previewExecutor.Cancel();
					grid.Items = new List<RibbonRow>();
				}
			});
		}

		/// <summary>
		/// Explicit interface member that returns the control's own Name.
		/// </summary>
		string IMultiMapView.Name
		{
			get { return base.Name; }
		}

		private void buttonStartExport_Click(object sender, EventArgs e)
		{
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			// Disposes the designer-created components before the base form cleans up.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TableLayoutPanel layoutMain;
		private QuickSearchGridEx grid;
		private SimpleButton buttonStartExport;
		private SimpleButton buttonClose;
		private FileBrowserControlEx fileControl;
		private HyperlinkLabelControl labelError;
		private LabelControl labelExport;
		private ProgressBarEx progressBar;
		private CheckEdit checkBoxColors;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
			this.buttonStartExport = new DevExpress.XtraEditors.SimpleButton();
			this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
			this.labelError = new DevExpress.XtraEditors.HyperlinkLabelControl();
			this.labelExport = new DevExpress.XtraEditors.LabelControl();
			this.checkBoxColors = new DevExpress.XtraEditors.CheckEdit();
			this.grid = new TorleNex.Grid.QuickSearchGridEx();
			this.fileControl = new TorleNex.DevEx.FileBrowserControlEx();
			this.progressBar = new TorleNex.DevEx.ProgressBarEx();
			this.layoutMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxColors.Properties)).BeginInit();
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
			this.layoutMain.Controls.Add(this.grid, 0, 0);
			this.layoutMain.Controls.Add(this.buttonStartExport, 1, 3);
			this.layoutMain.Controls.Add(this.buttonClose, 4, 3);
			this.layoutMain.Controls.Add(this.fileControl, 0, 3);
			this.layoutMain.Controls.Add(this.labelError, 3, 3);
			this.layoutMain.Controls.Add(this.labelExport, 2, 3);
			this.layoutMain.Controls.Add(this.progressBar, 0, 1);
			this.layoutMain.Controls.Add(this.checkBoxColors, 0, 2);
			this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutMain.Location = new System.Drawing.Point(0, 0);
			this.layoutMain.Name = "layoutMain";
			this.layoutMain.RowCount = 4;
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.Size = new System.Drawing.Size(798, 568);
			this.layoutMain.TabIndex = 2;
			// 
			// buttonStartExport
			// 
			this.buttonStartExport.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonStartExport.Enabled = false;
			this.buttonStartExport.Location = new System.Drawing.Point(274, 538);
			this.buttonStartExport.Name = "buttonStartExport";
			this.buttonStartExport.Size = new System.Drawing.Size(53, 23);
			this.buttonStartExport.TabIndex = 5;
			this.buttonStartExport.Text = EXPORT_TEXT;
			this.buttonStartExport.Click += new System.EventHandler(this.buttonStartExport_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(740, 538);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(55, 23);
			this.buttonClose.TabIndex = 7;
			this.buttonClose.Text = "&Close";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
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
			this.labelError.Location = new System.Drawing.Point(468, 543);
			this.labelError.Name = "labelError";
			this.labelError.Size = new System.Drawing.Size(24, 13);
			this.labelError.TabIndex = 9;
			this.labelError.Text = "Error";
			this.labelError.Visible = false;
			// 
			// labelExport
			// 
			this.labelExport.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelExport.Location = new System.Drawing.Point(333, 543);
			this.labelExport.Name = "labelExport";
			this.labelExport.Size = new System.Drawing.Size(79, 13);
			this.labelExport.TabIndex = 10;
			this.labelExport.Text = "Exported 0 rows";
			this.labelExport.Visible = false;
			// 
			// checkBoxColors
			// 
			this.checkBoxColors.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.layoutMain.SetColumnSpan(this.checkBoxColors, 5);
			this.checkBoxColors.Location = new System.Drawing.Point(3, 509);
			this.checkBoxColors.Name = "checkBoxColors";
			this.checkBoxColors.Properties.AutoWidth = true;
			this.checkBoxColors.Properties.Caption = "Show cluster colors";
			this.checkBoxColors.Size = new System.Drawing.Size(115, 20);
			this.checkBoxColors.TabIndex = 12;
			this.checkBoxColors.CheckedChanged += new System.EventHandler(this.checkBoxColors_CheckedChanged);
			// 
			// grid
			// 
			this.grid.CellCustomPaintHandler = null;
			this.grid.CellStyleHandler = null;
			this.grid.CellWidgetHandler = null;
			this.layoutMain.SetColumnSpan(this.grid, 5);
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.EvenRowColor = System.Drawing.Color.Empty;
			this.grid.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
			this.grid.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.grid.GridSortHandler = null;
			this.grid.Location = new System.Drawing.Point(3, 3);
			this.grid.MaskedFieldNames = null;
			this.grid.Name = "grid";
			this.grid.OddRowColor = System.Drawing.Color.Empty;
			this.grid.RowPinHandler = null;
			this.grid.SearchText = "";
			this.grid.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
			this.grid.Size = new System.Drawing.Size(792, 495);
			this.grid.TabIndex = 0;
			// 
			// fileControl
			// 
			this.fileControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fileControl.Location = new System.Drawing.Point(3, 535);
			this.fileControl.MaximumSize = new System.Drawing.Size(2000, 30);
			this.fileControl.MinimumSize = new System.Drawing.Size(100, 30);
			this.fileControl.Name = "fileControl";
			this.fileControl.PromptText = "File:";
			this.fileControl.Size = new System.Drawing.Size(265, 30);
			this.fileControl.TabIndex = 8;
			// 
			// progressBar
			// 
			this.layoutMain.SetColumnSpan(this.progressBar, 5);
			this.progressBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressBar.EditValue = 33;
			this.progressBar.Location = new System.Drawing.Point(0, 501);
			this.progressBar.Margin = new System.Windows.Forms.Padding(0);
			this.progressBar.Maximum = 100;
			this.progressBar.Minimum = 0;
			this.progressBar.Name = "progressBar";
			this.progressBar.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Office2003;
			this.progressBar.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
			this.progressBar.Size = new System.Drawing.Size(798, 5);
			this.progressBar.Step = 10;
			this.progressBar.TabIndex = 11;
			this.progressBar.Visible = false;
			// 
			// ExportOrthologRibbonsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(798, 568);
			this.Controls.Add(this.layoutMain);
			this.IconOptions.ShowIcon = false;
			this.Name = "ExportOrthologRibbonsForm";
			this.Text = "Export Cluster Ribbons";
			this.layoutMain.ResumeLayout(false);
			this.layoutMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.checkBoxColors.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
