using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using NorveRel.Export;
using Qualara;
using Qualara.Common;
using TorleNex.Grid;

namespace LandaNor.ExportEngine.UI.Controls
{
    /// <summary>
    /// One export tab: the column chooser, the map interval (when the export has map bounds), the
    /// grid of preview rows and the file options, all kept in step with an
    /// <see cref="ExportController"/> over the tab's row exporter. A tab for names that matched
    /// nothing only lists those names.
    /// </summary>
    public class ExportTabControl : XtraUserControl
    {
        private readonly ExportController controller;
        private readonly ExportUiColumnManager columnManager;
        private readonly ExportColumnChooserControl columnChooser;
        private readonly ExportIntervalControl intervalControl;
        private readonly QuickSearchGridEx gridRows;
        private readonly ExportGridManager gridManager;
        private readonly ExportOptionsControl optionsControl;
        private bool exportStarted;

        /// <summary>
        /// Raised when a file export of this tab starts.
        /// </summary>
        public event EventHandler ExportToFileStarted;

        /// <summary>
        /// Raised when a started file export of this tab ends by itself.
        /// </summary>
        public event EventHandler ExportToFileFinished;

        /// <summary>
        /// Raised when the user cancels a started file export of this tab.
        /// </summary>
        public event EventHandler ExportToFileCancelled;

        public ExportTabControl()
        {
            controller = new ExportController();
            columnManager = new ExportUiColumnManager();

            gridRows = new QuickSearchGridEx { Dock = DockStyle.Fill };
            gridManager = new ExportGridManager(gridRows);
            intervalControl = new ExportIntervalControl { Dock = DockStyle.Top, Visible = false };
            columnChooser = new ExportColumnChooserControl { Dock = DockStyle.Left, Width = 260 };
            optionsControl = new ExportOptionsControl { Dock = DockStyle.Bottom };

            // Added fill first, so the docked controls take their edges before the grid fills the rest.
            Controls.Add(gridRows);
            Controls.Add(intervalControl);
            Controls.Add(columnChooser);
            Controls.Add(optionsControl);
        }

        /// <summary>
        /// True when the tab lists names that matched nothing instead of exporting rows.
        /// </summary>
        public bool IsMissingNamesMode { get; private set; }

        /// <summary>
        /// Sets the tab up for its export: the controller is registered with the export manager and
        /// the child controls are filled from the tab's model; nothing is retrieved until
        /// <see cref="LoadInitialPreview"/>.
        /// </summary>
        public void Init(ExportPreviewTab exportTab, bool showInternalIds, IntervalD exportIntervalBounds,
                         IExportUiFactory exportUiFactory, ExportManager exportManager)
        {
            controller.Init(exportManager, exportTab, true);
            if (exportTab.MissingNames != null && exportTab.MissingNames.Count > 0)
            {
                IsMissingNamesMode = true;
                controller.SetMissingNamesMode();
                columnChooser.Visible = optionsControl.Visible = intervalControl.Visible = false;
                gridManager.SetMissingNamesMode(exportTab.MissingNames);
                return;
            }

            var model = controller.Model;
            var preferences = model.Preferences;
            var sourceInfo = preferences.ExportRequest.ExportSourceInfo;

            columnManager.ExportColumnFieldsChanged += ColumnManager_ExportColumnFieldsChanged;
            columnManager.ExportColumnFieldChanged += ColumnManager_ExportColumnFieldChanged;
            columnChooser.ExportUiFactory = exportUiFactory;
            columnChooser.PrimaryKeyColumn = model.PrimaryKeyColumn;
            columnManager.Init(model.AllColumns.ToList(), preferences.ExportRequest.Columns, model.PrimaryKeyColumn,
                               model.AllInternalColumns ?? new List<IExportDataColumn>(), exportUiFactory, showInternalIds);

            if (exportIntervalBounds != null)
            {
                intervalControl.IntervalBounds = exportIntervalBounds;
                if (sourceInfo.MapRegion != null) intervalControl.MapRegion = sourceInfo.MapRegion;
                intervalControl.Visible = true;
            }

            optionsControl.Init(controller.NumberOfPreviewRows, sourceInfo, model.AllColumns, columnManager.SelectedColumns,
                                exportTab.TrackType, exportUiFactory, exportManager.ExportWriterFactory,
                                preferences.ExportFormatOptions ?? new List<ExportFileOptions>());

            controller.ExportContextChanged += (s, e) => this.UIThread(UpdateRows);
            controller.RequestedPreviewAlreadyAvailable += (s, e) => this.UIThread(UpdateRows);
            controller.ExportViewModelChanged += (s, e) => this.UIThread(UpdateFromModel);
            controller.BusyColumnsChanged += (s, e) => this.UIThread(() => columnManager.BusyColumns = controller.BusyColumns);
            controller.IsRetrievingColumnsChanged += (s, e) => this.UIThread(() => columnChooser.IsBusy = controller.IsRetrievingColumns);
            controller.IsPreviewLoadedChanged += (s, e) => this.UIThread(() => optionsControl.IsPreviewLoaded = controller.IsPreviewLoaded);
            controller.NumberOfPreviewRowsChanged += (s, e) => this.UIThread(() => optionsControl.NumberOfPreviewRows = controller.NumberOfPreviewRows);
            controller.IsExportingToFileChanged += (s, e) => this.UIThread(IsExportingToFileChanged);

            columnChooser.SelectedColumnsChanged += ColumnChooser_SelectedColumnsChanged;
            columnChooser.ColumnParametersChanged += ColumnChooser_ColumnParametersChanged;
            intervalControl.MapRegionChanged += IntervalControl_MapRegionChanged;
            gridManager.SelectedRowsChanged += GridManager_SelectedRowsChanged;
            optionsControl.NumberOfPreviewRowsChanged += (s, e) => controller.UserSelectedNumberOfPreviewRows = optionsControl.NumberOfPreviewRows;
            optionsControl.SelectedExportFileOptionsChanged += (s, e) => PushFileOptions();
            optionsControl.SelectedExportRowsOptionChanged += (s, e) => PushFileOptions();
            optionsControl.ExportToFileRequested += OptionsControl_ExportToFileRequested;
            optionsControl.ExportToFileCancelled += OptionsControl_ExportToFileCancelled;

            PushFileOptions();
        }

        /// <summary>
        /// Starts the first retrieval of the tab: its dynamic columns and its preview rows.
        /// </summary>
        public void LoadInitialPreview()
        {
            if (IsMissingNamesMode) return;
            controller.LoadDynamicColumns();
            controller.UserSelectedNumberOfPreviewRows = optionsControl.NumberOfPreviewRows;
            controller.LoadPreviewRowsAsync();
        }

        public void EnableDisableControls(bool enabled)
        {
            columnChooser.EnableDisableControls(enabled);
            intervalControl.EnableDisableControls(enabled);
            optionsControl.EnableDisableControls(enabled);
        }

        private void UpdateRows()
        {
            columnManager.UpdateExportContext(controller.ExportContext);
            gridManager.UpdateRowData(controller.GetPreviewRows(), columnManager.ColumnFields.Where(f => f.Selected).ToList());
            // the replaced rows hold the new columns; the grid's selected row numbers stay the same, so it reports no change
            GridManager_SelectedRowsChanged(this, EventArgs.Empty);
            optionsControl.UpdateSampleData(controller.ExportContext.Select(c => c.Key).ToList(), controller.GetPreviewRows(false));
        }

        private void UpdateFromModel()
        {
            var model = controller.Model;
            if (model.TotalRowCount >= 0) optionsControl.TotalRows = model.TotalRowCount;
            if (model.IsExportingToFile && model.Progress != null) optionsControl.Progress = model.Progress;
            columnManager.AllColumns = model.AllColumns;
            UpdateRows();
        }

        private void IsExportingToFileChanged()
        {
            var isExporting = controller.IsExportingToFile;
            optionsControl.IsExportingToFile = columnChooser.IsExportingToFile = intervalControl.IsExportingToFile = isExporting;
            if (isExporting || !exportStarted) return;
            exportStarted = false;
            ExportToFileFinished?.Invoke(this, EventArgs.Empty);
        }

        private void ColumnManager_ExportColumnFieldsChanged(object sender, ExportColumnFieldsChangedEventArgs e)
        {
            columnChooser.UpdateColumnFields(e.Fields);
            // the formats offered follow the columns (FASTA once a sequence column comes)
            optionsControl.AvailableColumns = controller.Model.AllColumns;
        }

        private void ColumnManager_ExportColumnFieldChanged(object sender, ExportColumnFieldChangedEventArgs e)
        {
            columnChooser.UpdateColumnField(e.Field);
        }

        private void ColumnChooser_SelectedColumnsChanged(object sender, EventArgs e)
        {
            columnManager.SelectedColumns = columnChooser.SelectedColumns;
            optionsControl.SelectedColumns = columnManager.SelectedColumns;
            controller.SelectedColumns = columnManager.SelectedColumns;
        }

        private void ColumnChooser_ColumnParametersChanged(object sender, ExportDataColumnEventArgs e)
        {
            columnManager.UpdateColumnParameter(e.Column);
            optionsControl.UpdateColumnParameter(e.Column);
            controller.SelectedColumns = columnManager.SelectedColumns;
        }

        private void IntervalControl_MapRegionChanged(object sender, EventArgs e)
        {
            optionsControl.MapRegion = intervalControl.MapRegion;
            controller.MapRegion = intervalControl.MapRegion;
        }

        private void GridManager_SelectedRowsChanged(object sender, EventArgs e)
        {
            controller.SelectedExportRows = gridManager.SelectedExportRows;
            controller.SelectedExportRowIndexes = gridManager.SelectedExportRowIndexes;
        }

        private void OptionsControl_ExportToFileRequested(object sender, EventArgs e)
        {
            PushFileOptions();
            exportStarted = true;
            ExportToFileStarted?.Invoke(this, EventArgs.Empty);
            controller.ExportToFileAsync(optionsControl.ExportFilePath);
        }

        /// <summary>
        /// Hands the options control's format and rows choice to the controller; with no format
        /// offered the tab's own preference stays.
        /// </summary>
        private void PushFileOptions()
        {
            if (optionsControl.SelectedExportFileOptions != null)
                controller.SelectedExportFormatOptions = optionsControl.SelectedExportFileOptions;
            controller.FileExportRows = optionsControl.RowsToExport;
        }

        private void OptionsControl_ExportToFileCancelled(object sender, EventArgs e)
        {
            exportStarted = false;
            controller.CancelExportToFile();
            ExportToFileCancelled?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) controller.Dispose();
            base.Dispose(disposing);
        }
    }
}
