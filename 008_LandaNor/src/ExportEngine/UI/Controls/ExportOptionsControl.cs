/*
 * Gathers the export choices (how many preview rows, which rows, which file format, which target
 * path) and checks them before an export can start. Each setter, and each handler for a drop-down
 * change, updates its field or editor, re-runs the filtering that depends on it, and then calls
 * CheckEnableExportButton. That method lists every failing rule in the error label and enables or
 * disables the start button. The file-format drop-down is filtered by the selected rows option,
 * source type, track type and columns. The rows drop-down is filtered by the selected format's
 * extensions. Init must run first, because it supplies the rules, the factories and the source
 * info that the filters read. The control only raises events for export, cancel and preview
 * requests, and the host does the work.
 */
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Qualara.Threading;

using static NorveRel.CommonModels.Maps;
using NorveRel.Export;
using static NorveRel.Export.ExportPreferences;
using NorveRel.ExportEngine.IO;

using TorleNex.Common;
using TorleNex.ErrorMessageController;

using LandaNor.ExportEngine.UI.Forms;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace LandaNor.ExportEngine.UI.Controls
{
    /// <summary>
    /// A control that aggregates all of the options needed for exporting rows from map tracks to files.
    /// </summary>
    [Description("Presents export options for the user such as file name, file format, and which rows to export.")]
    public partial class ExportOptionsControl : DevExpress.XtraEditors.XtraUserControl, ISavedStateProvider
    {
        #region Fields
        /// <summary>
        /// Must be true before any rows option other than ALL_ROWS passes validation.
        /// </summary>
        private bool isPreviewLoaded;
        private bool handleSelectedExportFileOptionsChanged = true;
        /// <summary>
        /// Rules from the UI factory in Init; each pairs a rows option with the file options it may
        /// be used with.
        /// </summary>
        private IList<ExportRowsOptionRules> exportRowsOptionRules;
        private readonly IList<ExportRowsOption> availableExportRowsOptions;
        private IList<ExportFileOptionRules> exportFileOptionRules;
        /// <summary>
        /// Formats that passed the current filter; the file-format drop-down is rebuilt from this
        /// list, and the options form can replace entries in it.
        /// </summary>
        private readonly IList<ExportFileOptions> availablExportFileOptions;
        private bool isExportingToFile;
        /// <summary>
        /// Kept as the same list instance for the control's lifetime; its contents are replaced in
        /// place by Init and the SelectedColumns setter.
        /// </summary>
        private readonly IList<IExportDataColumn> selectedColumns;
        private readonly IList<IExportDataColumn> availableColumns;
        /// <summary>
        /// Model shared with ExportFileOptionsForm; it holds the chosen format, source info, demo
        /// rows and the columns offered in that form.
        /// </summary>
        private readonly ExportFileOptionsModel exportFileOptionsModel;
        private bool isLoaded;
        /// <summary>
        /// Describes the columns the sample rows were produced with, so UpdateDemoRows can
        /// translate them to the current column selection.
        /// </summary>
        private ExportContext sampleRowsContext;
        private readonly IList<ExportRow> sampleRows;
        /// <summary>
        /// Compared with each file rule's AllowedTrackTypes when formats are filtered.
        /// </summary>
        private TrackType trackType;
        /// <summary>
        /// Shows validation errors through the hyperlink label; each run of CheckEnableExportButton
        /// clears and refills it.
        /// </summary>
        private readonly ErrorMessageController errorMessageController;
        private IExportWriterFactory exportWriterFactory;
        #endregion

        #region Properties
        /// <summary>
        /// Whether or no the preview rows have been loaded.
        /// </summary>
        [Description("Whether or no the preview rows have been loaded.")]
        public bool IsPreviewLoaded
        {
            get { return isPreviewLoaded; }
            // Only a real change re-runs validation, since the preview state gates non-ALL_ROWS
            // exports.
            set
            {
                if (isPreviewLoaded == value)
                    return;
                isPreviewLoaded = value;

                CheckEnableExportButton();
            }
        }

        /// <summary>
        /// The total number of rows for export.
        /// </summary>
        [Description("The total number of rows for export.")]
        public int TotalRows
        {
            // A null EditValue, which the editor shows as its "Loading..." text, is reported as 0,
            // so validation reports no rows until a total arrives.
            get
            {
                if (textTotalRows.EditValue == null)
                    return 0;
                return (int)textTotalRows.EditValue;
            }
            set
            {
                // A null value means no total has arrived yet, and the read-only editor shows
                // "Loading...". The first total sets the preview cap and runs validation.
                if (textTotalRows.EditValue == null)
                {
                    textTotalRows.EditValue = value;
                    spinEditNumRowsToShow.Properties.MaxValue = Math.Min(value, 100000);
                    CheckEnableExportButton();
                    return;
                }

                // The same total repeated is a no-op, so validation is not re-run needlessly.
                if ((int)textTotalRows.EditValue == value)
                    return;

                textTotalRows.EditValue = value;
                // The preview spinner cannot exceed the total or 100000; a total of 250 caps it at
                // 250, and a total of 2,000,000 caps it at 100000.
                spinEditNumRowsToShow.Properties.MaxValue = Math.Min(value, 100000);
                CheckEnableExportButton();
            }
        }

        /// <summary>
        /// The number of rows to preview.
        /// </summary>
        [Description("The number of rows to preview.")]
        public int NumberOfPreviewRows
        {
            get { return (int)spinEditNumRowsToShow.Value; }
            // The event fires only when the truncated integer value actually changes.
            set
            {
                if ((int)spinEditNumRowsToShow.Value == value)
                    return;

                spinEditNumRowsToShow.Value = value;
                OnNumberOfPreviewRowsChanged();
            }
        }

        /// <summary>
        /// The region of the map that is being exported.
        /// </summary>
        [Description("The region of the map that is being exported.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Qualara.Common.IntervalD MapRegion
        {
            get { return exportFileOptionsModel?.ExportSourceInfo.MapRegion; }
            // The source info is cloned, edited and assigned back as a whole rather than edited in
            // place, so the model receives a new ExportSourceInfo.
            set
            {
                if (exportFileOptionsModel == null)
                    return;
                
                var sourceInfo = (IExportSourceInfo)exportFileOptionsModel.ExportSourceInfo.Clone();
                sourceInfo.MapRegion = value;
                exportFileOptionsModel.ExportSourceInfo = sourceInfo;
            }
        }

        /// <summary>
        /// The rows to export.
        /// </summary>
        [Description("The rows to export.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ExportRowsOption RowsToExport
        {
            get
            {
                var exportRowsOptions = mruEditRowsToExport.SelectedItem as ExportRowsWrapper;
                // When no rows option is selected, this reports ALL_ROWS.
                return exportRowsOptions == null ? ExportRowsOption.ALL_ROWS : exportRowsOptions.ExportRowsOptions;
            }
        }

        /// <summary>
        /// The selected file options.
        /// </summary>
        [Description("The selected file options.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ExportFileOptions SelectedExportFileOptions
        {
            get
            {
                // Null when nothing is selected or the selected item is not an
                // ExportFileOptionsWrapper.
                var exportFileWrapper = mruEditFileFormat.SelectedItem as ExportFileOptionsWrapper;
                return exportFileWrapper == null ? null : exportFileWrapper.Options;
            }
        }

        /// <summary>
        /// The selected filepath to export to.
        /// </summary>
        [Description("The selected filepath to export to.")]
        public string ExportFilePath
        {
            get { return textEditFilePath.Text; }
            // Re-validates, because an empty path blocks export; CheckSelectedFilePath also uses
            // this setter to clear a path whose extension doesn't fit.
            set
            {
                if (textEditFilePath.Text.Equals(value))
                    return;
                textEditFilePath.Text = value;
                CheckEnableExportButton();
            }
        }

        /// <summary>
        /// The current export progress.
        /// </summary>
        [Description("The current export progress.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ProgressInfo Progress
        {
            get { return progressControl.Progress; }
            set { progressControl.Progress = value; }
        }

        /// <summary>
        /// Whether or not an export to file task is executing.
        /// </summary>
        [Description("Whether or not an export to file task is executing.")]
        public bool IsExportingToFile
        {
            get { return isExportingToFile; }
            // The enabled state of the controls, the button caption and the progress display are
            // switched only on a real change.
            set
            {
                if (isExportingToFile == value)
                    return;

                isExportingToFile = value;
                IsExportingToFileChanged();
            }
        }

        /// <summary>
        /// The columns selected for export.
        /// </summary>
        [Description("The columns selected for export.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IList<IExportDataColumn> SelectedColumns
        {
            // Callers get a new list built from each column's Clone(), not the internal list.
            get { return selectedColumns.Select(column => column.Clone() as IExportDataColumn).ToList(); }
            set
            {
                // A null assignment is treated as an empty selection. If the new list matches the
                // current one, columns and parameters included, nothing is refreshed.
                IList<IExportDataColumn> calculatedColumns = value ?? new List<IExportDataColumn>();
                if (ExportUtils.ColumnListsWithParametersEqual(selectedColumns, calculatedColumns))
                    return;

                selectedColumns.Clear();
                selectedColumns.AddRange(calculatedColumns);

                // Demo rows, the formats a column selection permits, and the column-count check
                // all depend on the selection, so each is refreshed here.
                UpdateDemoRows();
                FilterAvailableExportFileOptions();
                CheckEnableExportButton();
            }
        }

        /// <summary>
        /// The columns that are available for the user to select.
        /// </summary>
        [Description("The columns that are available for the user to select.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IList<IExportDataColumn> AvailableColumns
        {
            get { return availableColumns; }
            // Unlike SelectedColumns, this setter has no equality check, so every assignment
            // refilters the formats; the getter returns the live list.
            set
            {
                availableColumns.Clear();
                if (value != null)
                    availableColumns.AddRange(value);
                FilterAvailableExportFileOptions();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// handles the number of preview rows changed event.
        /// </summary>
        [Description("handles the number of preview rows changed event.")]
        public event EventHandler<EventArgs> NumberOfPreviewRowsChanged;
        /// <summary>
        /// Handles the export file options changed event.
        /// </summary>
        [Description("Handles the export file options changed event.")]
        public event EventHandler<EventArgs> SelectedExportFileOptionsChanged;
        /// <summary>
        /// Handles the export rows options changed event.
        /// </summary>
        [Description("Handles the export rows options changed event.")]
        public event EventHandler<EventArgs> SelectedExportRowsOptionChanged;
        /// <summary>
        /// Handles the export to file requested event
        /// </summary>
        [Description("Handles the export to file requested event")]
        public event EventHandler<EventArgs> ExportToFileRequested;
        /// <summary>
        /// Handles the cancel export to file event.
        /// </summary>
        [Description("Handles the cancel export to file event.")]
        public event EventHandler<EventArgs> ExportToFileCancelled;
        #endregion

        #region Contructors
        /// <summary>
        /// Sets up some default state for the control.
        /// </summary>
        public ExportOptionsControl()
        {
            // The designer controls must exist before the error controller can wrap the hyperlink
            // label.
            InitializeComponent();

            // Errors are shown through the hyperlink label inside this control instead of in a
            // separate window.
            errorMessageController = new ErrorMessageController(new DevExpressHyperLinkLabel(hyperlinkLabelControl), this, true)
                {
                    ShowHideAndCloseButton = false,
                    FormTitle = "Export Option Errors",
					ShowAdvancedCheckbox = false,
					AdvancedMode = true
                };
            availablExportFileOptions = new List<ExportFileOptions>();
            availableExportRowsOptions = new List<ExportRowsOption>();
            selectedColumns = new List<IExportDataColumn>();
            availableColumns = new List<IExportDataColumn>();
            exportFileOptionsModel = new ExportFileOptionsModel();
            // Matches the designer's cap; the TotalRows setter lowers it once a total is known.
            spinEditNumRowsToShow.Properties.MaxValue = 100000;
            sampleRows = new List<ExportRow>();
            // Before any sample data arrives, the sample context is built over the (empty)
            // selected-column list.
            sampleRowsContext = new ExportContext(selectedColumns);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Initialize the control with the preview rows, all available columns, the selected columns, and the export source info.
        /// </summary>
        /// <param name="numberOfPreviewRows"></param>
        /// <param name="exportSourceInfo"></param>
        /// <param name="availableColumns"></param>
        /// <param name="selectedColumns"></param>
        /// <param name="trackType"></param>
        /// <param name="exportUiFactory"></param>
        /// <param name="exportWriterFactory"></param>
        /// <param name="allExportFileOptions"></param>
        public void Init(int numberOfPreviewRows,
                         IExportSourceInfo exportSourceInfo,
                         IList<IExportDataColumn> availableColumns,
                         IList<IExportDataColumn> selectedColumns,
                         TrackType trackType,
                         IExportUiFactory exportUiFactory,
                         IExportWriterFactory exportWriterFactory,
                         IList<ExportFileOptions> allExportFileOptions)
        {
            //initialize  once per showing of the form.
            this.selectedColumns.Clear();
            // AddRange here is an extension from the imported collections namespace, since the
            // field is typed as IList.
            this.selectedColumns.AddRange(selectedColumns);

            this.availableColumns.Clear();
            this.availableColumns.AddRange(availableColumns);
            this.trackType = trackType;
            this.exportWriterFactory = exportWriterFactory;

            // The source info must be set before FilterAvailableExportFileOptions, which does
            // nothing without it.
            exportFileOptionsModel.ExportSourceInfo = exportSourceInfo;

            // The spinner is set directly rather than through NumberOfPreviewRows, so Init raises
            // no NumberOfPreviewRowsChanged.
            spinEditNumRowsToShow.Value = numberOfPreviewRows;
            exportRowsOptionRules = exportUiFactory.CreateExportRowsOptionsRules();
            exportFileOptionRules = exportUiFactory.CreateExportFileOptionRules(allExportFileOptions);
            exportFileOptionsModel.ExportUiFactory = exportUiFactory;

            // The rules are built first because both filters below read them; formats are filtered
            // before rows options, since the rows filter uses the selected format.
            UpdateDemoRows();
            FilterAvailableExportFileOptions();
            // With no permitted format, nothing is selected, and validation reports "File format
            // not selected".
            if (availablExportFileOptions.Count > 0)
                SetSelectedExportFileOptions(availablExportFileOptions[0]);
            // Runs after a format is chosen, so the rows options are limited by that format's
            // extensions.
            FilterAvailableExportRowsOptions();

            CheckEnableExportButton();
        }

        /// <summary>
        /// Updates the columns and preview rows.
        /// </summary>
        /// <param name="columns"></param>
        /// <param name="rows"></param>
        public void UpdateSampleData(IList<IExportDataColumn> columns, IEnumerable<ExportRow> rows)
        {
            // The context records the columns these rows carry, which may differ from the current
            // selection.
            sampleRowsContext = new ExportContext(columns);
            sampleRows.Clear();
            sampleRows.AddRange(rows);
            UpdateDemoRows();
        }

        /// <summary>
        /// Converts the sample rows from the columns they were loaded with to the currently
        /// selected columns, and hands both to the shared model for the options form's preview.
        /// </summary>
        private void UpdateDemoRows()
        {
            IList<IExportDataColumn> selectedCols = SelectedColumns;

            // Both contexts are passed so that TranslateRows can map each sample row onto the
            // selected columns.
            exportFileOptionsModel.DemoRows = ExportUtils.TranslateRows(sampleRows, sampleRowsContext,
                                                                        new ExportContext(selectedCols)).ToList();
            exportFileOptionsModel.AvailableColumns = selectedCols;
        }

        /// <summary>
        /// Updates the output parameters for the column instance based on key paramter.
        /// </summary>
        /// <param name="column"></param>
        public void UpdateColumnParameter(IExportDataColumn column)
        {
            // Every selected column that Equals the argument takes its Parameters, so the key
            // comparison decides which entries change.
            foreach (var col in selectedColumns)
            {
                if (Equals(col, column))
                    col.Parameters = column.Parameters;
            }
        }

        /// <summary>
        /// Allows the client to enable/disable the entire control.
        /// </summary>
        /// <param name="enabled"></param>
        public void EnableDisableControls(bool enabled)
        {
            // While an export runs, a caller cannot turn the controls back on; they stay disabled
            // until IsExportingToFile becomes false.
            enabled &= !isExportingToFile;

            spinEditNumRowsToShow.Enabled = enabled;
            buttonUpdateRowsToDisplay.Enabled = enabled;

            mruEditFileFormat.Enabled = enabled;
            mruEditRowsToExport.Enabled = enabled;
            buttonChooseFile.Enabled = enabled;
            buttonOptions.Enabled = enabled;

            // The start/cancel button is set without validation here; callers that need validation
            // run CheckEnableExportButton afterwards.
            buttonStartOrCancelExport.Enabled = enabled;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Swaps the control between its editing state and its exporting state.
        /// </summary>
        private void IsExportingToFileChanged()
        {
            //toggle the normal operational buttons to be the negative of isExportingToFile.
            EnableDisableControls(!isExportingToFile);

            // The same button triggers either start or cancel; buttonStartOrCancelExport_Click
            // reads isExportingToFile to choose the event.
            buttonStartOrCancelExport.Text = !isExportingToFile ? "Start Export" : "Cancel";
            if (isExportingToFile)
            {
                progressControl.Visible = true;
                progressControl.Progress = new ProgressInfo(0, 100);
                // This must follow EnableDisableControls, which has just disabled the button, so
                // that Cancel stays clickable during export.
                buttonStartOrCancelExport.Enabled = true;
            }
            else
            {
                progressControl.Visible = false;
                // After an export, validation decides whether Start is enabled again, instead of
                // leaving it enabled unconditionally.
                CheckEnableExportButton();
            }
        }

        private void buttonUpdateRowsToDisplay_Click(object sender, EventArgs e)
        {
            OnNumberOfPreviewRowsChanged();
        }

        /// <summary>
        /// Only the path is picked here; overwrite and existence checks are turned off in the
        /// dialog, and nothing is written.
        /// </summary>
        private void buttonChooseFile_Click(object sender, EventArgs e)
        {
            using (var openFileDialog = new SaveFileDialog {CheckFileExists = false, CheckPathExists = false, OverwritePrompt = false})
            {
                if (SelectedExportFileOptions != null)
                    openFileDialog.Filter = CreateFileFilter(SelectedExportFileOptions);


                // A cancelled dialog leaves the current path unchanged.
                if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                    ExportFilePath = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Builds a SaveFileDialog filter of the form label|patterns.
        /// </summary>
        private static string CreateFileFilter(ExportFileOptions selectedExportFormatOptions)
        {
            string displayLabel = CreateDisplayLabel(selectedExportFormatOptions);
            // Each extension becomes "*.ext", joined by ";". CSV options with csv and tsv give
            // "CSV/TAB file|*.csv;*.tsv".
            string extensionsString =
                selectedExportFormatOptions.FileExtensions.Select(fe => "*." + fe).JoinString(";");
            return displayLabel + "|" + extensionsString;
        }

        private void buttonOptions_Click(object sender, EventArgs e)
        {
            // With no format selected, there are no options to edit, and the click is ignored.
            if (exportFileOptionsModel.ExportFileOptions == null)
                return;
            // Options whose UserCanEdit is false open with the selection panel hidden.
            using (var form = new ExportFileOptionsForm(exportFileOptionsModel)
            {
                ExportWriterFactory = exportWriterFactory,
                HideOptionsSelectionPanel = !exportFileOptionsModel.ExportFileOptions.UserCanEdit
            })
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // The available list is updated before the selection is set, so the drop-down
                    // already contains the edited options when they are selected.
                    UpdateExportFileOptions(form.Model.ExportFileOptions);
                    SetSelectedExportFileOptions(form.Model.ExportFileOptions);
                }
            }
        }

        /// <summary>
        /// A new wrapper is created on each call, so matching it with the drop-down's entries
        /// depends on the wrapper's Equals and not on reference identity.
        /// </summary>
        private void SetSelectedExportFileOptions(ExportFileOptions options)
        {
            mruEditFileFormat.EditValue = new ExportFileOptionsWrapper(options);
        }

        /// <summary>
        /// Replaces the first available format whose extensions equal the edited options'
        /// extensions in the same order; if none matches, nothing is changed or rebuilt.
        /// </summary>
        private void UpdateExportFileOptions(ExportFileOptions options)
        {
            if (options == null)
                return;
            bool updatedAvailableExports = false;
            for (int i = 0; i < availablExportFileOptions.Count; i++)
            {
                if (availablExportFileOptions[i].FileExtensions.SequenceEqual(options.FileExtensions))
                {
                    availablExportFileOptions[i] = options;
                    updatedAvailableExports = true;
                    break;
                }
            }

            if (updatedAvailableExports)
                RefreshAvailableFileOptionsDropDown();
        }

        /// <summary>
        /// Rebuilds the rows drop-down from availableExportRowsOptions and keeps the previous
        /// choice.
        /// </summary>
        private void RefreshAvailableExportRowsOptions()
        {
            // Captured before the items are cleared. If nothing was selected, RowsToExport gives
            // ALL_ROWS, so ALL_ROWS becomes the selection.
            ExportRowsOption selected = RowsToExport;

            mruEditRowsToExport.Properties.Items.Clear();
            int numVisible = 0;
            foreach (ExportRowsOption option in availableExportRowsOptions)
            {
                mruEditRowsToExport.Properties.Items.Add(new ExportRowsWrapper(option));
                numVisible++;
            }

            // The drop-down height equals the item count; three options show three rows.
            mruEditRowsToExport.Properties.DropDownRows = numVisible;
            mruEditRowsToExport.EditValue = new ExportRowsWrapper(selected);
        }

        /// <summary>
        /// Only the item list and its height are rebuilt here; the current EditValue is not
        /// changed.
        /// </summary>
        private void RefreshAvailableFileOptionsDropDown()
        {
            mruEditFileFormat.Properties.Items.Clear();
            int numVisible = 0;
            foreach (ExportFileOptions options in availablExportFileOptions)
            {
                numVisible++;
                mruEditFileFormat.Properties.Items.Add(new ExportFileOptionsWrapper(options));
            }
            mruEditFileFormat.Properties.DropDownRows = numVisible;
        }

        private void buttonStartOrCancelExport_Click(object sender, EventArgs e)
        {
            // The event depends on isExportingToFile; this handler does not change it, so the host
            // must set IsExportingToFile.
            EventHandler<EventArgs> handler = isExportingToFile ? ExportToFileCancelled : ExportToFileRequested;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Unrecognised option types get an empty label, so their display name reads only " (ext)".
        /// </summary>
        private static string CreateDisplayLabel(ExportFileOptions options)
        {
            if (options is CsvExportFileOptions)
                return "CSV/TAB file";
            if (options is FastaExportFileOptions)
                return "FASTA";
            if (options is GenbankExportFileOptions)
                return "GENBANK";
            return string.Empty;
        }

        /// <summary>
        /// The selected rows option is one of the criteria for which formats are allowed, so the
        /// formats are refiltered before validation runs and the event is raised.
        /// </summary>
        private void mruEditRowsToExport_SelectedValueChanged(object sender, EventArgs e)
        {
            FilterAvailableExportFileOptions();
            CheckEnableExportButton();
            if (SelectedExportRowsOptionChanged != null)
                SelectedExportRowsOptionChanged(this, EventArgs.Empty);
        }

        private void mruEditFileFormat_SelectedValueChanged(object sender, EventArgs e)
        {
            OnSelectedExportFileOptionsChanged();
        }

        /// <summary>
        /// The model is updated first so that the options form sees the new format. The path check
        /// then runs, the rows options are refiltered for the new extensions, and validation
        /// follows.
        /// </summary>
        private void OnSelectedExportFileOptionsChanged()
        {
            exportFileOptionsModel.ExportFileOptions = SelectedExportFileOptions;

            CheckSelectedFilePath();

            // FilterAvailableExportRowsOptions already refreshes the drop-down; the call that
            // follows rebuilds it from the same list once more.
            FilterAvailableExportRowsOptions();
            RefreshAvailableExportRowsOptions();

            CheckEnableExportButton();
            if (SelectedExportFileOptionsChanged != null)
                SelectedExportFileOptionsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Compares the path's extension with the selected format's extensions, ignoring dots and
        /// case.
        /// </summary>
        private void CheckSelectedFilePath()
        {
            //need to clear filepath if different ouput format.
            if (!string.IsNullOrEmpty(ExportFilePath))
            {
                // Only the file name is parsed; the file does not need to exist.
                var fileInfo = new FileInfo(ExportFilePath);

                // "out.CSV" yields "csv"; with csv/tsv options it matches and is kept, but with
                // fasta options it is cleared.
                string pathExtension = fileInfo.Extension.Replace(".", string.Empty).ToLower();
                bool sameExtension = false;

                foreach (string s in SelectedExportFileOptions.FileExtensions)
                {
                    string extension = s.Replace(".", string.Empty).ToLower();
                    if (extension.Equals(pathExtension))
                    {
                        sameExtension = true;
                        break;
                    }
                }

                if (!sameExtension)
                    ExportFilePath = string.Empty;
            }
        }

        /// <summary>
        /// Puts each validation message on its own line after a "- " prefix; ["a","b"] becomes "-
        /// a", a newline, "- b", a newline.
        /// </summary>
        private static string CreateErrorMessageList(IList<string> errorMessages)
        {
            var csSeperatedList = new StringBuilder();
            foreach (var errorMessage in errorMessages)
            {
                csSeperatedList.AppendFormat("- {0}{1}", errorMessage, Environment.NewLine);
            }
            return csSeperatedList.ToString();
        }

        /// <summary>
        /// Raised both by the Update button and by a real change to NumberOfPreviewRows; the host
        /// reloads the preview.
        /// </summary>
        private void OnNumberOfPreviewRowsChanged()
        {
            if (NumberOfPreviewRowsChanged != null)
                NumberOfPreviewRowsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps a rows option only if its rule's allowed file options cover every extension of the
        /// selected format.
        /// </summary>
        private void FilterAvailableExportRowsOptions()
        {
            availableExportRowsOptions.Clear();
            ExportFileOptions selectedOptions = SelectedExportFileOptions;
            // With no format selected, the extension list is empty, so every rule passes and all
            // rows options are offered.
            var fileExtensions = selectedOptions == null ? new List<string>() : selectedOptions.FileExtensions.ToList();

            foreach (var ruleModel in exportRowsOptionRules)
            {
                // Extensions from all of the rule's allowed formats are pooled; the selected
                // format's extensions may be spread across several of them.
                var allowedFileExtensions = ruleModel.AllowedExportFileOptions.SelectMany(eo => eo.FileExtensions).ToList();

                bool allExtsIncluded = true;
                foreach (var f in fileExtensions)
                {
                    if (!allowedFileExtensions.Contains(f))
                    {
                        allExtsIncluded = false;
                        break;
                    }
                }

                if (allExtsIncluded)
                    availableExportRowsOptions.Add(ruleModel.ExportRowsOption);
            }

            // The rows drop-down is rebuilt at once, so the visible list always matches the
            // filtered list.
            RefreshAvailableExportRowsOptions();
        }

        /// <summary>
        /// Rebuilds the list of formats allowed by the rows option, source type, track type and
        /// columns.
        /// </summary>
        private void FilterAvailableExportFileOptions()
        {
            availablExportFileOptions.Clear();

            // Before Init, the rules or source info are missing, so the list stays empty and the
            // drop-down is emptied.
            if (exportFileOptionRules != null && exportFileOptionsModel?.ExportSourceInfo != null)
            {
                ExportRowsOption selectedRows = RowsToExport;
                ExportSourceType sourceType = exportFileOptionsModel.ExportSourceInfo.SourceType;

                // True when at least one available column is in the SEQUENCE category. A rule not
                // marked IsAllowedWithNoSequenceColumns needs this to be true.
                bool anyNonSeqColumns = availableColumns.Any(c => c.Category == ExportDataColumnCategory.SEQUENCE);

                foreach (var ruleModel in exportFileOptionRules)
                {
                    // All four conditions must hold for a format to be offered.
                    if (ruleModel.AllowedExportRowsOptions.Contains(selectedRows) && ruleModel.AllowedExportSourceTypes.Contains(sourceType) &&
                        ruleModel.AllowedTrackTypes.Contains(trackType) && (ruleModel.IsAllowedWithNoSequenceColumns || anyNonSeqColumns))
                        availablExportFileOptions.Add(ruleModel.ExportFileOptions);
                }
            }

            RefreshAvailableFileOptionsDropDown();
        }

        /// <summary>
        /// Always reports success and returns an empty string as the saved state.
        /// </summary>
        public bool CollectControlState(out object state)
        {
            state = string.Empty;
            return true;
        }

        public void RestoreControlState(object state)
        {
        }

        /// <summary>
        /// Runs every check, not just the first that fails, so all problems appear together. A
        /// missing format together with an empty path yields two errors and a disabled button.
        /// </summary>
        private void CheckEnableExportButton()
        {
            // Cleared first, so that only errors from this run are shown.
            errorMessageController.ClearErrors();

            var errorMessages = new List<IErrorMessage>();

            ExportFileOptions exportFileOptions = SelectedExportFileOptions;
            bool enabled = true;
            // With no format selected, the format's own Validate cannot run, so a fixed message is
            // used instead.
            if (exportFileOptions == null)
            {
                errorMessages.Add(new SimpleErrorMessage("File format not selected.",
                                                            "You must select one of the file formats for export. If no file formats are available in the drop down please contact the Garvanor team.",
                                                            ErrorSeverity.Error));
                enabled = false;
            }
            else
            {
                // Either a null list or an empty list from Validate counts as valid.
                IList<string> exportOptionsErrorMessages = exportFileOptions.Validate();
                if (exportOptionsErrorMessages != null && exportOptionsErrorMessages.Count > 0)
                {
                    errorMessages.Add(new SimpleErrorMessage("Invalid Export Options, click the Select Options button",
                                                             CreateErrorMessageList(exportOptionsErrorMessages),
                                                             ErrorSeverity.Error));
                    enabled = false;
                }
            }

            // Also true while the total is still loading, since TotalRows reports 0 for a null
            // value.
            if (TotalRows == 0)
            {
                errorMessages.Add(new SimpleErrorMessage("There are no rows to export", "There are no rows to export.",
                                                            ErrorSeverity.Error));
                enabled = false;
            }

            // The editor text is read directly; this is the same value ExportFilePath returns.
            if (string.IsNullOrEmpty(textEditFilePath.Text))
            {
                errorMessages.Add(new SimpleErrorMessage("Filepath not selected",
                                                            "You must select a file to write the export data into.",
                                                            ErrorSeverity.Error));
                enabled = false;
            }

            // The hidden primary key column is always among the selected columns, so one column
            // means none is ticked.
            if (selectedColumns.Count <= 1)
            {
                errorMessages.Add(new SimpleErrorMessage("No columns selected",
                                                            "You must select at least one column to export.",
                                                            ErrorSeverity.Error));
                enabled = false;
            }

            // ALL_ROWS can be exported without the preview; PREVIEW_ROWS and SELECTED_ROWS cannot.
            if (RowsToExport != ExportRowsOption.ALL_ROWS && !isPreviewLoaded)
            {
                errorMessages.Add(new SimpleErrorMessage("Preview not yet loaded",
                                                            "You must wait for the preview to load before exporting selected rows or preview rows.",
                                                            ErrorSeverity.Error));
                enabled = false;
            }

            // The button state is set last, from the combined result of all checks.
            errorMessageController.AddErrors(errorMessages);
            buttonStartOrCancelExport.Enabled = enabled;
        }
        #endregion

        #region Classes
        #region Inner Class
        /// <summary>
        /// Drop-down item for a file format; its ToString text is what the editor displays.
        /// </summary>
        private class ExportFileOptionsWrapper : IEquatable<ExportFileOptionsWrapper>
        {
            public string DisplayName { get; }
            public ExportFileOptions Options { get; }
            public bool IsVisible { get; set; }

            public ExportFileOptionsWrapper(ExportFileOptions options)
            {
                Options = options;
                DisplayName = CreateDisplayName(options);
                IsVisible = true;
            }

            /// <summary>
            /// Label plus extensions in parentheses; CSV with csv and tsv gives "CSV/TAB file
            /// (csv|tsv)".
            /// </summary>
            private static string CreateDisplayName(ExportFileOptions options)
            {
                string displayLabel = CreateDisplayLabel(options);
                string extensionsString = options.FileExtensions.JoinString("|");
                return displayLabel + " (" + extensionsString + ")";
            }

            public override string ToString()
            {
                return DisplayName;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                return Equals(obj as ExportFileOptionsWrapper);
            }

            /// <summary>
            /// Both conditions must hold: ContainsSameElements on the two extension lists, and
            /// Equals on the two Options objects.
            /// </summary>
            public bool Equals(ExportFileOptionsWrapper other)
            {
                if (other == null)
                    return false;

                var first = new List<string>(Options.FileExtensions);
                var second = new List<string>(other.Options.FileExtensions);

                return first.ContainsSameElements(second) && Equals(Options, other.Options);
            }

            /// <summary>
            /// The hash comes only from the extensions, through GetOrderedHashCode.
            /// </summary>
            public override int GetHashCode()
            {
                return Options.FileExtensions.GetOrderedHashCode();
            }
        }

        /// <summary>
        /// Drop-down item for a rows option; equality and hashing use only the enum value.
        /// </summary>
        private class ExportRowsWrapper : IEquatable<ExportRowsWrapper>
        {
            public string DisplayName { get; }
            public ExportRowsOption ExportRowsOptions { get; }

            public ExportRowsWrapper(ExportRowsOption exportRowsOptions)
            {
                ExportRowsOptions = exportRowsOptions;
                DisplayName = CreateDisplayName(exportRowsOptions);
            }

            public override string ToString()
            {
                return DisplayName;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                return Equals(obj as ExportRowsWrapper);
            }

            public override int GetHashCode()
            {
                return ExportRowsOptions.GetHashCode();
            }

            /// <summary>
            /// Values with no case here get an empty display name.
            /// </summary>
            private static string CreateDisplayName(ExportRowsOption exportRowsOptions)
            {
                switch (exportRowsOptions)
                {
                    case ExportRowsOption.ALL_ROWS:
                        return "All Rows";
                    case ExportRowsOption.PREVIEW_ROWS:
                        return "Preview Rows";
                    case ExportRowsOption.SELECTED_ROWS:
                        return "Selected Rows";
                    default:
                        return string.Empty;
                }
            }

            public bool Equals(ExportRowsWrapper other)
            {
                return other != null && ExportRowsOptions == other.ExportRowsOptions;
            }
        }
        #endregion
        #endregion

    }
}
