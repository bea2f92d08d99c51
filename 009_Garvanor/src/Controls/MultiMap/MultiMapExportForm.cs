/*
 * Shows a grid with one column per linked line and writes the same data to a delimited text file
 * in the background. A MultiMapExportController builds the columns and rows and runs the export.
 * It reports model changes and export progress through events, which this form moves onto the UI
 * thread before touching controls. One flag, exportRunning, decides whether the Save button starts
 * an export or cancels it, and whether the file picker and options are enabled. Errors appear in a
 * hyperlink label, which the form moves in and out of the progress bar's row.
 */
using System;
using Qualara;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Collections.Generic;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Export;
using NorveRel.MultiMap;
using TorleNex.Common;
using TorleNex.ErrorMessageController;
using TorleNex.Grid;
using Garvanor.IoC;

namespace Garvanor.Controls.MultiMap
{
    /// <summary>
    /// Form that acts as a multi-map view. It forwards reference and span updates to its export
    /// controller and keeps the CSV options in saved GUI state.
    /// </summary>
    [Description("Displays a matrix of markers/genes for each selected Line, with an option to save the results to file")]
    public class MultiMapExportForm : DevExpress.XtraEditors.XtraForm, IMultiMapView, ISavedStateProvider
    {
        #region Fields

        /// <summary>
        /// Number of rows passed to the options preview dialog, so the preview shows a sample and
        /// not the whole matrix.
        /// </summary>
        private const int PREVIEW_ROW_COUNT = 3;

        /// <summary>
        /// Builds the grid fields and rows and runs the file export. It is created in the
        /// constructor and disposed when the form is disposed.
        /// </summary>
        private readonly MultiMapExportController exportController;
        private CsvExportFileOptions exportFileOptions;
        /// <summary>
        /// True between a successful BeginExport and a completed, failed or cancelled export. While
        /// it is set, the Save button reads Cancel and the file box and options are disabled.
        /// </summary>
        private bool exportRunning;
        /// <summary>
        /// Designer column of the error label, captured before any error moves it, so HideError can
        /// put it back.
        /// </summary>
        private readonly int errorMessageColumn;
        /// <summary>
        /// Designer column span of the progress bar (4 columns). ShowError shrinks it to 1, and
        /// HideError restores it from this value.
        /// </summary>
        private readonly int progressBarColumnSpan;
        private readonly ErrorMessageController errorMessageController;

        private IContainer components;
        private TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.LabelControl labelReference;
        private DevExpress.XtraEditors.LabelControl labelRegion;
        private DevExpress.XtraEditors.TextEdit textBoxRegion;
        private DevExpress.XtraEditors.TextEdit textBoxReference;
        private QuickSearchGridEx grid;
        private DevExpress.XtraEditors.LabelControl labelFile;
        private DevExpress.XtraEditors.ButtonEdit textBoxFile;
        private DevExpress.XtraEditors.ProgressBarControl progressBar;
        private DevExpress.XtraEditors.SimpleButton buttonOptions;
        private DevExpress.XtraEditors.SimpleButton buttonClose;
        private DevExpress.XtraEditors.SimpleButton buttonSave;
        private SaveFileDialog saveFileDialog;
        private DevExpress.XtraEditors.LabelControl labelComplete;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlErrors;

        #endregion

        #region Constructor

        public MultiMapExportForm()
        {
            // InitializeComponent must run first, because every line below reads controls or
            // layout values that it creates.
            InitializeComponent();
            errorMessageController = new ErrorMessageController(new DevExpressHyperLinkLabel(hyperlinkLabelControlErrors), this, true);
            errorMessageController.ErrorsCleared += delegate { HideError(); };
            // Read here, before any ShowError call, so these are the designer values and not the
            // narrowed ones.
            progressBarColumnSpan = layoutMain.GetColumnSpan(progressBar);
            errorMessageColumn = layoutMain.GetColumn(hyperlinkLabelControlErrors);
            exportController = new MultiMapExportController { Queue = Hades.Get<ITaskQueue>() };
            exportController.ModelChanged += Model_Changed;
            exportController.ExportProgress += Export_Progress;
            // Sets the initial grid columns from whatever the controller can build before any
            // model change arrives.
            RebuildFields();

            exportRunning = false;
            // Default options use a tab separator. Saved state can replace them later through
            // RestoreControlState.
            exportFileOptions = new CsvExportFileOptions { Separator = '\t' };
            // With no progress and enabled set, this hides the progress bar and leaves Save
            // disabled until a file path is typed.
            EnableControls(null, true);

            Disposed += Form_Disposed;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the line-to-field pairs only when the field set differs from the grid's current
        /// one, and null otherwise. Model_Changed uses this to mark busy columns only when columns
        /// were rebuilt. If the controller returns null, the grid gets an empty list. The return
        /// value is then null even on a change.
        /// </summary>
        private IList<KeyValuePair<IVarietyLine, FieldInfo>> RebuildFields()
        {
            var fieldsWithLines = exportController.BuildGridFields();

            var fields = new FieldList();
            if (fieldsWithLines != null)
            {
                fields.AddRange(fieldsWithLines.Select(kvp => kvp.Value));
            }
            // Field sets are compared element by element. When they are equal, the grid keeps its
            // columns, along with any column state the user has set.
            var gridFieldsChanged = grid.Fields == null || !fields.SequenceEqual(grid.Fields);
            if (gridFieldsChanged)
            {
                grid.Fields = fields;
                if (fields.Count > 0)
                {
                    // Docks the first two columns on the left so they stay visible while the line
                    // columns scroll horizontally.
                    grid.DockColumn(fields[0].PropertyName, DockStyle.Left);
                }
                if (fields.Count > 1)
                {
                    grid.DockColumn(fields[1].PropertyName, DockStyle.Left);
                }

                return fieldsWithLines;
            }

            return null;
        }

        void Form_Disposed(object sender, EventArgs e)
        {
            // Removes every handler this form attached, so the controller holds no reference back
            // to the disposed form.
            Disposed -= Form_Disposed;
            ParentController?.RemoveView(this); //ok if not registered
            exportController.ModelChanged -= Model_Changed;
            exportController.ExportProgress -= Export_Progress;
            exportController.Dispose();
        }

        /// <summary>
        /// Runs on the UI thread because the controller may raise the event from a task queue
        /// thread. An error is shown, but the reference text and grid are still refreshed from the
        /// current model.
        /// </summary>
        void Model_Changed(object sender, ModelChangedEventArgs e)
        {
            this.UIThread(() =>
            {
                if (e.Error != null)
                {
                    ShowError("Error", e.Error);
                }

                textBoxReference.Text = exportController.Model.ReferenceLine?.DisplayName ?? string.Empty;

                using (grid.PerformUpdate())
                {
                    var missingLines = RebuildFields();
                    //keep existing data source, prevents sorting on multiple properties
                    //from being cleared in grid
                    var currentRows = grid.Items as IList<MultiMapExportRow>;
                    var newRows = exportController.Model.Rows;
                    if (ReferenceEquals(currentRows, newRows))
                    {
                        grid.RefreshDataSource();
                    }
                    else
                    {
                        grid.Items = newRows;
                    }

                    // Busy flags are set only for columns that were just rebuilt. A column is busy
                    // when its line is in the model's MissingLines. In every other case, all busy
                    // flags are cleared.
                    if (e.Busy && (missingLines != null))
                    {
                        var busyLines = exportController.Model.MissingLines;
                        foreach (var kvp in missingLines)
                        {
                            kvp.Value.Busy = busyLines.Contains(kvp.Key);
                        }
                    }
                    else if (grid.Fields != null)
                    {
                        //make sure no field is busy
                        foreach (var field in grid.Fields)
                        {
                            field.Busy = false;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// On failure, resets to the idle state and stops. Otherwise the form stays running until
        /// Complete is set. Example: Progress 40 of Maximum 100, not complete, shows the bar at
        /// 40/100 with controls locked. Complete hides the bar, re-enables controls and shows Done.
        /// </summary>
        void Export_Progress(object sender, ExportProgressEventArgs e)
        {
            this.UIThread(() =>
            {
                if (e.Error != null)
                {
                    ShowError("Error writing file", e.Error);
                    exportRunning = false;
                    EnableControls(null, true);
                    return;
                }

                exportRunning = !e.Complete;
                EnableControls(e.Complete ? null : e.Progress, e.Complete);
                if (e.Complete)
                {
                    labelComplete.Visible = true;
                    labelComplete.Text = "Done";
                }
            });
        }

        private void textBoxFile_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            // The picker does nothing during an export, because the path must not change
            // underneath the running write.
            if (!exportRunning)
            {
                var result = saveFileDialog.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    textBoxFile.Text = saveFileDialog.FileName;
                }

                // Re-evaluates whether Save can be enabled, since the path may have changed.
                EnableControls(null, true);
            }
        }

        private void buttonOptions_Click(object sender, EventArgs e)
        {
            using (var previewForm = new CsvOptionsPreviewForm(exportFileOptions, exportController.BuildPreviewRows(PREVIEW_ROW_COUNT)))
            {
                previewForm.StartPosition = FormStartPosition.CenterParent;
                if (previewForm.ShowDialog(this) == DialogResult.OK)
                {
                    // The options are replaced only on OK. Cancelling the preview keeps the
                    // previous options.
                    exportFileOptions = previewForm.Options;
                }
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // The same button cancels a running export, because EnableControls relabels it Cancel
            // while one runs.
            if (exportRunning)
            {
                exportController.CancelFileExport();

                exportRunning = false;
                EnableControls(null, true);
            }
            else
            {
                exportRunning = true;

                // When BeginExport returns false, no export started. The flag is cleared and the
                // controls stay in the idle state.
                if (!exportController.BeginExport(textBoxFile.Text, exportFileOptions.ToCsvFormatDescriptor()))
                {
                    exportRunning = false;
                }

                if (exportRunning)
                {
                    EnableControls(null, false);
                }
            }
        }

        private void textBoxFile_EditValueChanged(object sender, EventArgs e)
        {
            // Mirrors the idle rule in EnableControls. Clearing the completion label stops a Done
            // message from an earlier file showing against a new path.
            buttonSave.Enabled = !exportRunning && !String.IsNullOrEmpty(textBoxFile.Text);
            labelComplete.Visible = false;
        }

        /// <summary>
        /// A null progress hides the bar. Passing false locks the file box and options but keeps
        /// Save enabled, so it can act as Cancel. Every call ends by refreshing the region display.
        /// </summary>
        private void EnableControls(ProgressInfo progress, bool enabled)
        {
            if (progress != null)
            {
                progressBar.Position = progress.Progress;
                progressBar.Properties.Maximum = progress.Maximum;
                progressBar.Visible = true;
            }
            else
            {
                progressBar.Visible = false;
            }

            if (enabled)
            {
                buttonSave.Enabled = !String.IsNullOrEmpty(textBoxFile.Text);
                buttonSave.Text = "&Save";
                textBoxFile.Enabled = true;

                buttonOptions.Enabled = true;
            }
            else
            {
                buttonSave.Enabled = true;
                buttonSave.Text = "&Cancel";
                textBoxFile.Enabled = false;

                buttonOptions.Enabled = false;
            }

            UpdateReferenceSpan();
        }

        private void UpdateReferenceSpan()
        {
            // The region box is shown only when reference-span mode is on and the parent
            // controller has a valid selected span. The text is empty if there is no reference
            // line to take a distance unit from.
            if (UseReferenceSpan)
            {
                var referenceLine = exportController.MultiMapController.ReferenceLine;
                var span = exportController.MultiMapController.SelectedSpan;
                if (span?.IsValid == true)
                {
                    labelRegion.Visible = true;
                    textBoxRegion.Text = referenceLine != null
                        ? ModelUtils.GetLocationText(span.Start, span.End, Maps.ToString(referenceLine.DistanceUnit))
                        : String.Empty;
                    textBoxRegion.Visible = true;
                    return;
                }
            }

            labelRegion.Visible = false;
            textBoxRegion.Visible = false;
        }

        private void ShowError(string text, Exception ex)
        {
            //TableLayoutPanel shows first control with 100% width before others, so need to disable this
            layoutMain.SetColumnSpan(progressBar, 1);

            // The progress bar sits in column 0, so the error label moves to column 1, right
            // beside the now one-column bar.
            layoutMain.SetColumn(hyperlinkLabelControlErrors, layoutMain.GetColumn(progressBar) + 1);
            errorMessageController.FormTitle = text;
            errorMessageController.AddError(ex);
            labelComplete.Visible = false;
        }

        private void HideError()
        {
            // Restores the layout only if ShowError moved the label. Otherwise the designer layout
            // is already in place.
            if (layoutMain.GetColumn(hyperlinkLabelControlErrors) != errorMessageColumn)
            {
                layoutMain.SetColumnSpan(progressBar, progressBarColumnSpan);
                layoutMain.SetColumnSpan(hyperlinkLabelControlErrors, 1);
                layoutMain.SetColumn(hyperlinkLabelControlErrors, errorMessageColumn);
            }
        }

        #endregion

        #region Implementation of IMultiMapView

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMultiMapControllerBase ParentController
        {
            get { return exportController.MultiMapController; }
            // An explicit cast, so a parent that is not an IMultiMapController throws
            // InvalidCastException here.
            set { exportController.MultiMapController = (IMultiMapController)value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool UseReferenceSpan
        {
            // Reads false when there is no controller.
            get { return exportController?.UseReferenceSpan == true; }
            set
            {
                if (exportController != null)
                {
                    exportController.UseReferenceSpan = value;
                    UpdateReferenceSpan();
                }
            }
        }

        public MultiMapUpdate SupportedUpdates
        {
            get
            {
                // Adds reference and span updates to what the controller needs, so the form
                // receives them for the region display.
                return MultiMapUpdate.Reference | MultiMapUpdate.SelectedSpan | exportController.SupportedUpdates;
            }
        }

        public void Update(MultiMapUpdate updates)
        {
            // The controller receives the updates before the region display is read back from it.
            exportController.Update(updates);

            if ((updates & MultiMapUpdate.Reference | MultiMapUpdate.SelectedSpan) > 0)
            {
                UpdateReferenceSpan();
            }
        }

        string IMultiMapView.Name
        {
            // Gives the view the form's control Name, not its window caption.
            get { return base.Name; }
        }

        #endregion

        #region Private Methods

        void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region Window State

        private void MultiMapExportForm_Shown(object sender, EventArgs e)
        {
            // Window layout is restored on Shown and saved on FormClosing, both through GuiState.
            GuiState.RestoreState(this);
        }

        private void MultiMapExportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            GuiState.SaveState(this);    
        }

        #endregion

        #region Implementation of ISavedStateProvider

        /// <summary>
        /// Called when another form wants this to form to update it's state values
        /// </summary>
        /// <param name="state">Output param where the form's current state date is written</param>
        /// <returns>return true if the form requires its state to be managed and saved, false if this Control is handling it.</returns>
        public bool CollectControlState(out object state)
        {
            // Stores only the CSV options, as their string form. Returning false leaves the form
            // to manage its own saving.
            state = exportFileOptions.ToString();
            return false;
        }

        /// <summary>
        /// Called when another form has been closed and is updating this form's 
        /// state to give it the opportunity to update itself, called after the Form load event
        /// </summary>
        /// <param name="state">Data, that was provided during a CollectControlState call</param>
        public void RestoreControlState(object state)
        {
            CsvExportFileOptions options;
            // A null state is parsed as an empty string. If parsing fails, the current options are
            // kept.
            if (CsvExportFileOptions.TryParse(state?.ToString() ?? String.Empty, out options))
            {
                exportFileOptions = options;
            }
        }

        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            // Disposes designer components. Controller cleanup happens in Form_Disposed.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a 6-column table. Row 0 holds the reference and region fields. Row 1 holds the
        /// grid across all columns, taking the remaining height. Row 2 holds the progress bar
        /// (columns 0-3), the error link (4) and the completion label (5). Row 3 holds the file
        /// path, Options, Save and Close. The Close button is the form's CancelButton, so Escape
        /// closes the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.layoutMain = new TableLayoutPanel();
            this.labelComplete = new DevExpress.XtraEditors.LabelControl();
            this.labelRegion = new DevExpress.XtraEditors.LabelControl();
            this.textBoxRegion = new DevExpress.XtraEditors.TextEdit();
            this.labelReference = new DevExpress.XtraEditors.LabelControl();
            this.textBoxReference = new DevExpress.XtraEditors.TextEdit();
            this.grid = new QuickSearchGridEx();
            this.labelFile = new DevExpress.XtraEditors.LabelControl();
            this.textBoxFile = new DevExpress.XtraEditors.ButtonEdit();
            this.progressBar = new DevExpress.XtraEditors.ProgressBarControl();
            this.buttonOptions = new DevExpress.XtraEditors.SimpleButton();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.buttonSave = new DevExpress.XtraEditors.SimpleButton();
            this.hyperlinkLabelControlErrors = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.saveFileDialog = new SaveFileDialog();
            this.layoutMain.SuspendLayout();
            ((ISupportInitialize)(this.textBoxRegion.Properties)).BeginInit();
            ((ISupportInitialize)(this.textBoxReference.Properties)).BeginInit();
            ((ISupportInitialize)(this.textBoxFile.Properties)).BeginInit();
            ((ISupportInitialize)(this.progressBar.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 6;
            this.layoutMain.ColumnStyles.Add(new ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70F));
            this.layoutMain.ColumnStyles.Add(new ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));
            this.layoutMain.ColumnStyles.Add(new ColumnStyle());
            this.layoutMain.Controls.Add(this.labelComplete, 5, 2);
            this.layoutMain.Controls.Add(this.labelRegion, 2, 0);
            this.layoutMain.Controls.Add(this.textBoxRegion, 3, 0);
            this.layoutMain.Controls.Add(this.labelReference, 0, 0);
            this.layoutMain.Controls.Add(this.textBoxReference, 1, 0);
            this.layoutMain.Controls.Add(this.grid, 0, 1);
            this.layoutMain.Controls.Add(this.labelFile, 0, 3);
            this.layoutMain.Controls.Add(this.textBoxFile, 1, 3);
            this.layoutMain.Controls.Add(this.progressBar, 0, 2);
            this.layoutMain.Controls.Add(this.buttonOptions, 2, 3);
            this.layoutMain.Controls.Add(this.buttonClose, 5, 3);
            this.layoutMain.Controls.Add(this.buttonSave, 3, 3);
            this.layoutMain.Controls.Add(this.hyperlinkLabelControlErrors, 4, 2);
            this.layoutMain.Dock = DockStyle.Fill;
            this.layoutMain.Location = new Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 4;
            this.layoutMain.RowStyles.Add(new RowStyle());
            this.layoutMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 18F));
            this.layoutMain.RowStyles.Add(new RowStyle());
            this.layoutMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.layoutMain.Size = new Size(784, 502);
            this.layoutMain.TabIndex = 0;
            // 
            // labelComplete
            // 
            this.labelComplete.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.labelComplete.Location = new Point(705, 460);
            this.labelComplete.Name = "labelComplete";
            this.labelComplete.Size = new Size(52, 13);
            this.labelComplete.TabIndex = 13;
            this.labelComplete.Text = "File saved.";
            this.labelComplete.Visible = false;
            // 
            // labelRegion
            // 
            this.labelRegion.Anchor = AnchorStyles.Right;
            this.labelRegion.Location = new Point(403, 6);
            this.labelRegion.Name = "labelRegion";
            this.labelRegion.Size = new Size(78, 13);
            this.labelRegion.TabIndex = 2;
            this.labelRegion.Text = "Selected region:";
            this.labelRegion.Visible = false;
            // 
            // textBoxRegion
            // 
            this.layoutMain.SetColumnSpan(this.textBoxRegion, 3);
            this.textBoxRegion.Dock = DockStyle.Top;
            this.textBoxRegion.Location = new Point(487, 3);
            this.textBoxRegion.Name = "textBoxRegion";
            this.textBoxRegion.Properties.ReadOnly = true;
            this.textBoxRegion.Size = new Size(294, 20);
            this.textBoxRegion.TabIndex = 3;
            this.textBoxRegion.Visible = false;
            // 
            // labelReference
            // 
            this.labelReference.Anchor = AnchorStyles.Right;
            this.labelReference.Location = new Point(3, 6);
            this.labelReference.Name = "labelReference";
            this.labelReference.Size = new Size(73, 13);
            this.labelReference.TabIndex = 0;
            this.labelReference.Text = "Reference line:";
            // 
            // textBoxReference
            // 
            this.textBoxReference.Dock = DockStyle.Top;
            this.textBoxReference.Location = new Point(82, 3);
            this.textBoxReference.Name = "textBoxReference";
            this.textBoxReference.Properties.ReadOnly = true;
            this.textBoxReference.Size = new Size(315, 20);
            this.textBoxReference.TabIndex = 1;
            // 
            // grid
            // 
            this.grid.CellCustomPaintHandler = null;
            this.grid.CellStyleHandler = null;
            this.grid.CellWidgetHandler = null;
            this.layoutMain.SetColumnSpan(this.grid, 6);
            this.grid.Dock = DockStyle.Fill;
            this.grid.EvenRowColor = Color.Empty;
            this.grid.GridBackColor = Color.FromArgb(255, 255, 255);
            this.grid.GridSortHandler = null;
            this.grid.Location = new Point(3, 29);
            this.grid.MaskedFieldNames = null;
            this.grid.Name = "grid";
            this.grid.OddRowColor = Color.Empty;
            this.grid.RowPinHandler = null;
            this.grid.SearchText = "";
            this.grid.Size = new Size(778, 425);
            this.grid.TabIndex = 4;
            this.grid.UseAdvancedColumnAutoFit = true;
            // 
            // labelFile
            // 
            this.labelFile.Anchor = AnchorStyles.Right;
            this.labelFile.Location = new Point(34, 482);
            this.labelFile.Name = "labelFile";
            this.labelFile.Size = new Size(42, 13);
            this.labelFile.TabIndex = 5;
            this.labelFile.Text = "Save as:";
            // 
            // textBoxFile
            // 
            this.textBoxFile.Dock = DockStyle.Fill;
            this.textBoxFile.Location = new Point(82, 478);
            this.textBoxFile.Name = "textBoxFile";
            this.textBoxFile.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.textBoxFile.Size = new Size(315, 20);
            this.textBoxFile.TabIndex = 6;
            this.textBoxFile.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.textBoxFile_ButtonClick);
            this.textBoxFile.EditValueChanged += new EventHandler(this.textBoxFile_EditValueChanged);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.layoutMain.SetColumnSpan(this.progressBar, 4);
            this.progressBar.Location = new Point(3, 460);
            this.progressBar.Name = "progressBar";
            this.progressBar.Properties.LookAndFeel.UseWindowsXPTheme = true;
            this.progressBar.Size = new Size(559, 12);
            this.progressBar.TabIndex = 8;
            this.progressBar.Visible = false;
            // 
            // buttonOptions
            // 
            this.buttonOptions.Anchor = AnchorStyles.None;
            this.buttonOptions.DialogResult = DialogResult.Cancel;
            this.buttonOptions.Location = new Point(409, 478);
            this.buttonOptions.Name = "buttonOptions";
            this.buttonOptions.Size = new Size(66, 21);
            this.buttonOptions.TabIndex = 7;
            this.buttonOptions.Text = "&Options...";
            this.buttonOptions.Click += new EventHandler(this.buttonOptions_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(705, 478);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(75, 21);
            this.buttonClose.TabIndex = 10;
            this.buttonClose.Text = "&Close";
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Enabled = false;
            this.buttonSave.Location = new Point(487, 478);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(75, 21);
            this.buttonSave.TabIndex = 9;
            this.buttonSave.Text = "&Save";
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            // 
            // hyperlinkLabelControlErrors
            // 
            this.hyperlinkLabelControlErrors.Anchor = AnchorStyles.None;
            this.hyperlinkLabelControlErrors.Cursor = Cursors.Hand;
            this.hyperlinkLabelControlErrors.Location = new Point(602, 460);
            this.hyperlinkLabelControlErrors.Name = "hyperlinkLabelControlErrors";
            this.hyperlinkLabelControlErrors.Size = new Size(62, 13);
            this.hyperlinkLabelControlErrors.TabIndex = 14;
            this.hyperlinkLabelControlErrors.Text = "Error Control";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "csv";
            this.saveFileDialog.Filter = "CSV files|*.csv|TSV files|*.tsv|All files|*.*";
            // 
            // MultiMapExportForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(784, 502);
            this.Controls.Add(this.layoutMain);
            this.Name = "MultiMapExportForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Export linked Variety Lines";
            this.FormClosing += new FormClosingEventHandler(this.MultiMapExportForm_FormClosing);
            this.Shown += new EventHandler(this.MultiMapExportForm_Shown);
            this.layoutMain.ResumeLayout(false);
            this.layoutMain.PerformLayout();
            ((ISupportInitialize)(this.textBoxRegion.Properties)).EndInit();
            ((ISupportInitialize)(this.textBoxReference.Properties)).EndInit();
            ((ISupportInitialize)(this.textBoxFile.Properties)).EndInit();
            ((ISupportInitialize)(this.progressBar.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
