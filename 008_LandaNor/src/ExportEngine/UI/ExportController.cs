using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export;
using JetBrains.Annotations;

namespace LandaNor.ExportEngine.UI
{
    /// <summary>
    /// Controls exporting data via the <see cref="ExportManager"/>, updating the associated <see cref="ExportViewModel"/>
    /// and determining the preview rows to retrieve and show.
    /// </summary>
    public class ExportController : IExportView, IDisposable
    {
        /// <summary>
        /// Fired when the user's current preferences do not require another data retrieval because all columns are loaded and none of the other preferences have changed.
        /// </summary>
        public event EventHandler RequestedPreviewAlreadyAvailable;

        /// <summary>
        /// Fired when the preview loaded state of this controller, <see cref="IsPreviewLoaded"/>, has changed.
        /// </summary>
        public event EventHandler IsPreviewLoadedChanged;

        /// <summary>
        /// Fired when the export preferences, <see cref="ExportContext"/>, change.
        /// </summary>
        public event EventHandler ExportContextChanged;

        /// <summary>
        /// Fired when the number of preview rows, <see cref="NumberOfPreviewRows"/>, changes.
        /// </summary>
        public event EventHandler NumberOfPreviewRowsChanged;

        /// <summary>
        /// Fired when busy columns (<see cref="BusyColumns"/>) change.
        /// </summary>
        public event EventHandler BusyColumnsChanged;

        /// <summary>
        /// Fired when the column retrieval state (<see cref="IsRetrievingColumns"/>) changes.
        /// </summary>
        public event EventHandler IsRetrievingColumnsChanged;
        
        /// <summary>
        /// Fired when the <see cref="ExportViewModel"/> has been updated or a streaming retrieval task has completed.
        /// </summary>
        public event EventHandler<ExportViewModelChangedEventArgs> ExportViewModelChanged;

        /// <summary>
        /// Fired when exporting to file has started or completed.
        /// </summary>
        public event EventHandler IsExportingToFileChanged;

        // this lock syncs all updates on related data (the steps to retrieve data) and
        // a sync root for exportManager, Model and loadedPreferences.
        private readonly object syncRoot = new object();
        private readonly ICollection<IExportDataColumn> busyColumns;
        private bool isRetrievingColumns;
        private int userSelectedNumberOfPreviewRows = 0;
        private int expectedRowCount = -1;
        private bool expectedRowCountKnown;
        private ExportContext exportContext;
        private ExportManager exportManager;
        private IRowExporter rowExporter;
        private IRowExporterFactory rowExporterFactory;
        private TrackType trackType;
        private ExportViewModel model;
        private IRowBuffer rowBuffer;
        private ExportPreferences loadedPreferences;
        private readonly IList<ExportTask> previewTasks;
        private readonly ExportDataManager exportDataManager;
        private bool startIdEndIdKnown;
        private bool handlePreviewLoadedChanged = true;
        private LoadPreviewRowsAwaiter loadPreviewRowsAwaiter;

        /// <summary>
        /// Instantiate a new instance of the <see cref="ExportController"/> class setting up event listeners.
        /// </summary>
        public ExportController()
        {
            busyColumns = new HashSet<IExportDataColumn>();
            previewTasks = new List<ExportTask>();
            exportContext = new ExportContext(new List<IExportDataColumn>());
            exportDataManager = new ExportDataManager();
            exportDataManager.ColumnLoadedChanged += ExportDataManager_ColumnLoadedChanged;
            exportDataManager.IsPreviewLoadedChanged += ExportDataManager_IsPreviewLoadedChanged;
        }

        /// <summary>
        /// Gets a copy of the model from which this <see cref="ExportController"/> is generating preview results and statistics.
        /// </summary>
        public ExportViewModel Model
        {
            get 
            {
                lock (syncRoot)
                {
                    return (ExportViewModel) model.Clone();
                }
            }
        }
        
        /// <summary>
        /// Gets the context information for the results retrieved by the <see cref="ExportController"/>.
        /// </summary>
        public ExportContext ExportContext
        {
            get { lock (syncRoot) { return (ExportContext)exportContext.Clone(); }}
            private set
            {
                var exportContextSource = value == null ? new ExportContext( new List<IExportDataColumn>()) : (ExportContext)value.Clone();
                
                lock (syncRoot)
                {
                    if (exportContext.ContainsSameElementsFast(exportContextSource)) return;

                    exportContext = exportContextSource;
                }

                OnExportContextChanged();
            }
        }

        /// <summary>
        /// Gets a copy of all columns in <see cref="ExportViewModel.AllColumns"/>.
        /// </summary>
        public IList<IExportDataColumn> AllColumns 
        {
            get { lock (syncRoot) { return model.AllColumns; } }
        }

        /// <summary>
        /// Gets the columns that are loaded in <see cref="exportDataManager"/>.
        /// </summary>
        public IList<IExportDataColumn> LoadedColumns 
        {
            get { lock (syncRoot) { return exportDataManager.LoadedColumns; }}
        }

        /// <summary>
        /// Gets whether the preview has been loaded.
        /// </summary>
        public bool IsPreviewLoaded
        {
            get { lock (syncRoot) { return exportDataManager.IsPreviewLoaded; } }
        }
        
        /// <summary>
        /// Gets a copy of the <see cref="busyColumns"/>.
        /// </summary>
        public IList<IExportDataColumn> BusyColumns
        {
            get
            {
                List<IExportDataColumn> result = new List<IExportDataColumn>();

                lock (syncRoot)
                {
                    result.AddRange(busyColumns.Select(bc => (IExportDataColumn) bc.Clone()));
                }

                return result;
            }
        }
        
        /// <summary>
        /// Gets an indicator that columns are being retrieved from the database, intended for showing visual feedback to the user.
        /// </summary>
        public bool IsRetrievingColumns
        {
            get { return isRetrievingColumns; }
            protected set
            {
                lock (syncRoot)
                {
                    if (isRetrievingColumns == value) return;

                    isRetrievingColumns = value;
                }

                IsRetrievingColumnsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the current export tasks.
        /// </summary>
        public IList<ExportTask> Tasks
        {
            get
            {
                if (exportManager == null) throw new InvalidOperationException("ExportManager has not been initialized.");

                return exportManager.Tasks; 
            }
        }

        /// <summary>
        /// File export rows option.
        /// </summary>
        public ExportPreferences.ExportRowsOption FileExportRows
        {
            get
            {
                lock (syncRoot)
                {
                    if (model != null)
                    {
                        return model.Preferences.FileExportRows;
                    }
                    
                }

                throw new InvalidOperationException("Model has not been initialized.");
            }
            set
            {
                lock (syncRoot)
                {
                    if (model == null)
                    {
                        throw new InvalidOperationException("Model has not been initialized.");
                    }

                    if (model.Preferences.FileExportRows == value) return;

                    model.Preferences.FileExportRows = value;
                }
            }
        }
        
        /// <summary>
        /// The columns that have been selected for retrieval.
        /// </summary>
        public IList<IExportDataColumn> SelectedColumns
        {
            get { lock (syncRoot) { return model.Preferences.ExportRequest.Columns; } }
            set
            {
                var valueCopy = value ?? new List<IExportDataColumn>();

                ExportContext context;

                lock (syncRoot)
                {
                    // Returns early when the columns and their parameters match the current
                    // request, so reassigning the same list never triggers another preview load.
                    if (ExportUtils.ColumnListsWithParametersEqual(model.Preferences.ExportRequest.Columns, valueCopy)) return;

                    var primaryKeyColumnIndex = valueCopy.IndexOf(PrimaryKeyColumn);

                    if (primaryKeyColumnIndex != 0)
                    {
                        if (primaryKeyColumnIndex > 0) valueCopy.RemoveAt(primaryKeyColumnIndex);
                        
                        valueCopy.Insert(0, PrimaryKeyColumn);
                    }

                    model.Preferences.ExportRequest = model.Preferences.ExportRequest.ReplaceColumns(valueCopy);
                    
                    //This also calls ExportDataColumnsDataLoaded for loaded columns
                    exportDataManager.SelectedColumns = valueCopy;
                    exportDataManager.ColumnsRequested(valueCopy);

                    rowBuffer.VisibleColumns = valueCopy;
                    context = rowBuffer.ExportContext;
                }
                
                ExportContext = context;

                LoadPreviewRowsAsync();
            }
        }

        /// <summary>
        /// The <see cref="IntervalD"/> to use when retrieving and counting rows for preview.
        /// </summary>
        public IntervalD MapRegion
        {
            get
            {
                lock (syncRoot)
                {
                    if (model != null)
                    {
                        return model.Preferences.ExportRequest.ExportSourceInfo.MapRegion;
                    }
                    
                }

                throw new InvalidOperationException("Model has not been initialized.");
            }
            set
            {
                lock (syncRoot)
                {
                    if (model == null)
                    {
                        throw new InvalidOperationException("Model has not been initialized.");
                    }

                    if (Equals(model.Preferences.ExportRequest.ExportSourceInfo.MapRegion, value)) return;

                    //Update request
                    //This also executes column data changed on rows loaded in the exportDataManager after the rowBuffer has been cleared
                    var request = model.Preferences.ExportRequest;
                    request.ExportSourceInfo.MapRegion = value;
                    model.Preferences.ExportRequest = request;

                    //Clear columns with new info
                    CancelAllPreviewTasks();
                    rowBuffer.ClearAll();
                    exportDataManager.Clear();
                    AddBusyColumns(model.Preferences.ExportRequest.Columns);

                    expectedRowCountKnown = startIdEndIdKnown = false;
                    StartId = EndId = null;

                    // The old awaiter is unhooked first so a late result for the previous region
                    // cannot start a preview load.
                    if (loadPreviewRowsAwaiter != null) loadPreviewRowsAwaiter.ReadyChanged -= LoadPreviewRowsAwaiter_ReadyChanged;
                    
                    // A new region invalidates the row count and the start and end ids, so both
                    // are requested again and the preview reloads only after the awaiter reports
                    // both have arrived.
                    loadPreviewRowsAwaiter = new LoadPreviewRowsAwaiter(CountRowsAsync(), RetrieveStartAndEndIdAsync());
                    loadPreviewRowsAwaiter.ReadyChanged += LoadPreviewRowsAwaiter_ReadyChanged;
                    
                }
            }
        }

        private void LoadPreviewRowsAwaiter_ReadyChanged(object sender, EventArgs e)
        {
            LoadPreviewRowsAsync();
        }

        /// <summary>
        /// Gets or sets selected export file options.
        /// </summary>
        public ExportFileOptions SelectedExportFormatOptions
        {
            get
            {
                lock (syncRoot)
                {
                    if (model != null)
                    {
                        return model.Preferences.SelectedExportFormatOptions;
                    }
                    
                }

                throw new InvalidOperationException("Model has not been initialized.");
            }
            set
            {
                lock (syncRoot)
                {
                    if (model == null)
                    {
                        throw new InvalidOperationException("Model has not been initialized.");
                    }

                    if (Equals(model.Preferences.SelectedExportFormatOptions, value)) return;

                    model.Preferences.SelectedExportFormatOptions = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of preview rows as selected by the user.
        /// </summary>
        public int UserSelectedNumberOfPreviewRows
        {
            get
            {
                lock (syncRoot)
                {
                    return userSelectedNumberOfPreviewRows;
                }
            }
            set
            {
                lock (syncRoot)
                {
                    if (userSelectedNumberOfPreviewRows == value) return;

                    userSelectedNumberOfPreviewRows = value;
                }

                CheckNumberOfPreviewRows();
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates the known number of rows in the results.
        /// </summary>
        protected int ExpectedRowCount
        {
            get { lock (syncRoot) { return expectedRowCount; } }
            set
            {
                lock (syncRoot)
                {
                    if (expectedRowCount == value) return;

                    expectedRowCount = value;
                }

                CheckNumberOfPreviewRows();
            }
        }

        /// <summary>
        /// Gets the number of preview rows that are desired to be retrieved.
        /// </summary>
        public int NumberOfPreviewRows
        {
            get 
            {
                lock (syncRoot)
                {
                    if (model != null)
                    {
                        return model.Preferences.ExportRowCount;
                    }
                    
                }

                throw new InvalidOperationException("Model has not been initialized.");
            }

            protected set
            {
                lock (syncRoot)
                {
                    if (model == null)
                    {
                        throw new InvalidOperationException("Model has not been initialized.");
                    }

                    if (model.Preferences.ExportRowCount == value) return;

                    var oldValue = model.Preferences.ExportRowCount;
                    model.Preferences.ExportRowCount = value;
                    rowBuffer.MaxUniqueRowCount = value;

                    startIdEndIdKnown = false;

                    // -1 means no limit, so the ids are cleared and must be fetched again; 0 means
                    // an empty preview, so the ids are null and already known.
                    if (value == -1)
                    {
                        StartId = EndId = null;
                    }
                    else if (value == 0)
                    {
                        StartId = EndId = null;
                        startIdEndIdKnown = true;
                    }
                    else if (oldValue < value)
                    {
                        EndId = null;
                    }
                    else
                    {
                        // When the count shrinks, the new end id is taken from the buffered rows;
                        // for example, with 50 rows buffered and a new value of 20, the end id is
                        // the key of row 20 (index 19). If fewer rows are buffered than the new
                        // value, it is fetched.
                        var rows = rowBuffer.GetFilteredUniqueRows(null).ToList();

                        if (rows.Count >= value)
                        {
                            var row = rowBuffer.ExportContext.WrapRow(rows[value - 1]);
                            EndId = (CompositeExportRowKey)row[RowExporter.ID_FIELD];
                            startIdEndIdKnown = true;
                        }
                        else
                        {
                            EndId = null;
                        }
                    }

                    // With the ids already known, rows load at once and the changed event is
                    // raised straight away on this path.
                    if (startIdEndIdKnown)
                    {
                        LoadPreviewRowsAsync();
                        NumberOfPreviewRowsChanged?.Invoke(this, EventArgs.Empty);
                        return;
                    }

                    //Stop listening to previous instance
                    if (loadPreviewRowsAwaiter != null) loadPreviewRowsAwaiter.ReadyChanged -= LoadPreviewRowsAwaiter_ReadyChanged;

                    // Only the start and end ids are awaited here; the row count is marked as
                    // retrieved because a count change does not alter the total.
                    loadPreviewRowsAwaiter = new LoadPreviewRowsAwaiter(NumId.INVALID_ID, RetrieveStartAndEndIdAsync())
                    {
                        RowCountRetrieved = true
                    };

                    //Start listening to new instance
                    loadPreviewRowsAwaiter.ReadyChanged += LoadPreviewRowsAwaiter_ReadyChanged;
                }
                
                NumberOfPreviewRowsChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        
        internal void SetMissingNamesMode()
        {
            exportManager?.RemoveView(this);
        }

        private void CheckNumberOfPreviewRows()
        {
            var numberOfPreviewRows = 0;

            lock (syncRoot)
            {
                // An expected count of -1 means the total is not known yet, so only the user
                // choice applies; otherwise the preview never asks for more rows than exist.
                numberOfPreviewRows = expectedRowCount == -1 ? userSelectedNumberOfPreviewRows : Math.Min(userSelectedNumberOfPreviewRows, expectedRowCount);
            }

            NumberOfPreviewRows = numberOfPreviewRows;
        }

        /// <summary>
        /// Gets whether this <see cref="ExportController"/> is in the middle of exporting to file.
        /// </summary>
        public bool IsExportingToFile
        {
            get { lock (syncRoot) { return model.IsExportingToFile; } }
            private set
            {
                lock (syncRoot)
                {
                    if (model.IsExportingToFile == value) return;

                    model.IsExportingToFile = value;
                }

                IsExportingToFileChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #region IExportView implementation
        
        /// <summary>
        /// A list of ordered indexes of rows that the user has selected for export.
        /// This can contain duplicate indexes when selecting the same row multiple times and indexes are based on the <see cref="ExportContext"/>.
        /// </summary>
        public IList<int> SelectedExportRowIndexes {
            get { lock (syncRoot) { return model.Preferences.SelectedExportRowIndexes; } }
            set { lock (syncRoot) { if (model != null) model.Preferences.SelectedExportRowIndexes = value; }} }
        
        /// <summary>
        /// A list of rows that the user has selected for export.
        /// </summary>
        public IList<ExportRow> SelectedExportRows
        {
            get { lock (syncRoot) { return model.Preferences.SelectedExportRows; } }
            set { lock (syncRoot) { if (model != null) model.Preferences.SelectedExportRows = value; }}
        }

        /// <summary>
        /// A list of rowids that belong to the selected rows.
        /// </summary>
        public IList<CompositeExportRowKey> SelectExportRowIds
        {
            get
            {
                var result = new List<CompositeExportRowKey>();

                lock (syncRoot)
                {
                    //The Id is always the first column
                    foreach (var row in model.Preferences.SelectedExportRows)
                    {
                        result.Add((CompositeExportRowKey)row.ColumnValues[0]);
                    }
                }
                

                return result;
            }
        }

        /// <summary>
        /// Gets the start identifier of the results to retrieve.
        /// </summary>
        public CompositeExportRowKey StartId
        {
            get { lock (syncRoot) { return model.Preferences.ExportRequest.StartId; } }

            protected set
            {
                lock (syncRoot)
                {
                    var request = model.Preferences.ExportRequest;

                    if (Equals(request.StartId, value)) return;

                    request.StartId = value;

                    
                    model.Preferences.ExportRequest = request;

                    exportDataManager.ExportStartId = value;
                }
                
            }
        }

        /// <summary>
        /// Gets the last id of the results to retrieve.
        /// </summary>
        public CompositeExportRowKey EndId
        {
            get { lock (syncRoot) { return model.Preferences.ExportRequest.EndId; } }

            protected set
            {
                lock (syncRoot)
                {
                    var request = model.Preferences.ExportRequest;

                    if (Equals(request.EndId, value)) return;

                    request.EndId = value;

                    
                    model.Preferences.ExportRequest = request;

                    exportDataManager.ExportEndId = value;
                }
               
            }
        }
        #endregion

        /// <summary>
        /// Gets a copy the <see cref="rowBuffer"/>.
        /// </summary>
        public IRowBuffer RowBuffer
        {
            get { lock (syncRoot) { return (IRowBuffer) rowBuffer.Clone(); }}
        }

        /// <summary>
        /// Gets the primary key column used to identify specific result rows.
        /// </summary>
        public IExportDataColumn PrimaryKeyColumn
        {
            get { return model.PrimaryKeyColumn; }
        }

        /// <summary>
        /// Gets or sets whether to request row previews when a model property changes.
        /// </summary>
        public bool PreviewRowsOnPropertyChanged { get; set; }

        #region API
        /// <summary>
        /// Initializes this controller with the export manager and new settings.
        /// </summary>
        /// <param name="newExportManager">The new export manager.</param>
        /// <param name="exportTab">The export tab that contains relevant information.</param>
        /// <param name="previewRowsOnPropertyChanged">Whether to request row previews when a model property changes.</param>
        public void Init([NotNull] ExportManager newExportManager, [NotNull] ExportPreviewTab exportTab, bool previewRowsOnPropertyChanged)
        {
            var newModel = exportTab.ExportViewModel;

            lock (syncRoot)
            {
                exportManager?.RemoveView(this);

                exportManager = newExportManager;
                exportManager.AddView(this);

                // With missing names the controller stays registered with the manager but keeps no
                // model or row buffer, so most members throw or fail until Init is called again.
                if (exportTab.MissingNames != null && exportTab.MissingNames.Count > 0)
                {
                    //controller requires missing names info
                    return;
                }

                rowExporter = exportTab.RowExporter;
                rowExporterFactory = exportTab.RowExporterFactory;
                trackType = exportTab.TrackType;

                model = newModel;
                rowBuffer = new CompositeRowBuffer(newModel.PrimaryKeyColumn);
                // This runs under the lock and goes through the setter, so the row count clamp and
                // the id logic apply to the new model.
                UserSelectedNumberOfPreviewRows = newModel.Preferences.ExportRowCount;

                // Preview loaded notifications are suppressed while the data manager is reset, so
                // listeners do not see the short-lived cleared state.
                handlePreviewLoadedChanged = false;
                exportDataManager.Clear();
                exportDataManager.SelectedColumns = newModel.Preferences.ExportRequest.Columns;
                //This also calls ExportDataColumnsDataLoaded for loaded columns
                exportDataManager.ColumnsRequested(newModel.Preferences.ExportRequest.Columns);
                handlePreviewLoadedChanged = true;
            }
        }

        private void CancelAllPreviewTasks()
        {
            lock (syncRoot)
            {
                //Cancel incomplete tasks
                for (var i = previewTasks.Count - 1; i >= 0; i--)
                {
                    var oldTask = previewTasks[i];
                    previewTasks.RemoveAt(i);

                    if (oldTask.IsCancelled() || oldTask.IsComplete()) continue;

                    oldTask.Cancel();
                }
            }
        }
        private void ExportDataManager_IsPreviewLoadedChanged(object sender, EventArgs e)
        {
            if (!handlePreviewLoadedChanged) return;

            IsPreviewLoadedChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ExportDataManager_ColumnLoadedChanged(object sender, ExportDataColumnsLoadedChangedEventArgs e)
        {
            if (e.IsLoaded)
            {
                RemoveBusyColumns(e.Columns);

                lock (syncRoot)
                {
                    for (var i = previewTasks.Count - 1; i >= 0; i--)
                    {
                        var oldTask = previewTasks[i];

                        //Tasks are done if either complete or cancelled
                        if (oldTask.IsCancelled() || oldTask.IsComplete())
                        {
                            previewTasks.RemoveAt(i);
                        }
                        else
                        {
                            // A running task is cancelled only when every one of its columns is
                            // already loaded by other tasks, so it would add nothing new.
                            var allColumnsCovered = true;

                            foreach (var taskColumn in oldTask.Preferences.ExportRequest.Columns)
                            {
                                if (!exportDataManager.IsColumnLoaded(taskColumn))
                                {
                                    allColumnsCovered = false;
                                }
                            }

                            //Covered by other loaded pieces, so cancel and remove old task
                            if (allColumnsCovered)
                            {
                                previewTasks.RemoveAt(i);
                                oldTask.Cancel();
                            }
                        }
                    }
                }
            }
            else
            {
                AddBusyColumns(e.Columns);
            }
        }

        private void AddBusyColumns(ICollection<IExportDataColumn> newBusyColumns)
        {
            if (newBusyColumns == null || newBusyColumns.Count == 0) return;

            lock (syncRoot)
            {
                busyColumns.AddRange(newBusyColumns);
            }

            BusyColumnsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RemoveBusyColumns(ICollection<IExportDataColumn> columns)
        {
            if (columns == null || columns.Count == 0) return;

            lock (syncRoot)
            {
                foreach (var column in columns)
                {
                    busyColumns.Remove(column);
                }
            }

            BusyColumnsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the current preview rows that have been retrieved.
        /// </summary>
        public IList<ExportRow> GetPreviewRows(bool trimLongStringValues = true)
        {
            List<ExportRow> previewExportRows = new List<ExportRow>();
            int maxStringColumnValueLength;
            ExportContext context;
            ICollection<IExportDataColumn> stringColumns;
            IList<ExportRow> previewRows;
            IList<IExportDataColumn> visibleColumns;
            
            lock (syncRoot)
            {
                if (model == null) throw new InvalidOperationException("Model has not been initialized.");

                if (rowBuffer == null)
                {
                    return new List<ExportRow>();
                }

                stringColumns = new HashSet<IExportDataColumn>(rowBuffer.VisibleColumns.Where(c => c.ValueType == typeof(string)));
                previewRows = rowBuffer.GetFilteredUniqueRows(null).ToList();
                maxStringColumnValueLength = model.Preferences.ExportRequest.MaxStringColumnValueLength;

                context = (ExportContext) exportContext.Clone();

                visibleColumns = new List<IExportDataColumn>(model.Preferences.ExportRequest.Columns);
            }

            // Columns that the current context cannot map yet are dropped, so wrapping a row never
            // asks for a column that has no slot.
            for (var i = visibleColumns.Count - 1; i >= 0; i--)
            {
                if (!context.ContainsKey(visibleColumns[i])) visibleColumns.RemoveAt(i);
            }

            foreach (var row in previewRows)
            {
                var wrappedRow = context.WrapRow(row);

                foreach (var column in visibleColumns)
                {
                    // A limit of -1 turns trimming off; non-string columns are written back
                    // unchanged.
                    if (trimLongStringValues && maxStringColumnValueLength != -1 &&
                        stringColumns.Contains(column))
                    {
                        var value = wrappedRow[column]?.ToString();

                        if (!string.IsNullOrEmpty(value))
                        {
                            // Strings shorter than the limit are kept, longer ones are cut with an
                            // ellipsis, and ones exactly at the limit get "..." added, because
                            // such a value may already have been cut to that length by the
                            // request.
                            if (value.Length < maxStringColumnValueLength)
                            {
                                wrappedRow[column] = value;
                            }
                            else if (value.Length > maxStringColumnValueLength)
                            {
                                wrappedRow[column] = value.TrimWithEllipsis(maxStringColumnValueLength);
                            }
                            else if (value.Length == maxStringColumnValueLength)
                            {
                                wrappedRow[column] = value + "...";
                            }
                        }
                        else
                        {
                            wrappedRow[column] = value;
                        }
                    }
                    else
                    {
                        wrappedRow[column] = wrappedRow[column];
                    }
                }

                previewExportRows.Add(wrappedRow.RowData);
            }

            return previewExportRows;
        }

        /// <summary>
        /// Counts rows of the current export preview preferences.
        /// </summary>
        public NumId CountRowsAsync()
        {
            if (exportManager == null) throw new InvalidOperationException("ExportManager has not been initialized.");
            if (model == null) throw new InvalidOperationException("Model has not been initialized.");

            ExportPreferences preferences;

            lock (syncRoot)
            {
                preferences = (ExportPreferences)model.Preferences.Clone();
            }

            // The count ignores the preview row limit, so -1 asks for the full total.
            preferences.ExportRowCount = -1;

            return exportManager.CountRows(model.Description, rowExporter, trackType,
                preferences, rowExporterFactory).TaskId;
        }

        /// <summary>
        /// Retrieves the start and end id (RowQueryInfo) of the current export preview preferences.
        /// </summary>
        private NumId RetrieveStartAndEndIdAsync()
        {
            if (exportManager == null) throw new InvalidOperationException("ExportManager has not been initialized.");
            if (model == null) throw new InvalidOperationException("Model has not been initialized.");

            ExportPreferences preferences;

            lock (syncRoot)
            {
                preferences = (ExportPreferences)model.Preferences.Clone();
            }

            return exportManager.RetrieveStartAndEnd(trackType, rowExporter, preferences,
                rowExporterFactory).TaskId;
        }

        /// <summary>
        /// Loads the known columns, but this does not include long columns.
        /// </summary>
        public void LoadDynamicColumns()
        {
            if (exportManager == null) throw new InvalidOperationException("Exportmanager has not been initialized.");
            if (model == null) throw new InvalidOperationException("Model has not been initialized.");

            lock (syncRoot)
            {
                var preferences = (ExportPreferences)model.Preferences.Clone();

                exportManager.LoadDynamicColumns(model.Description, rowExporter, trackType, preferences, rowExporterFactory);
            }

            IsRetrievingColumns = true;
        }

        internal void CancelExportToFile()
        {
            if (exportManager == null)
            {
                throw new InvalidOperationException("ExportManager has not been initialized.");
            }

            ExportPreferences preferences;

            lock (syncRoot)
            {
                preferences = (ExportPreferences)model.Preferences.Clone();
            }
            
            exportManager.CancelTask(preferences, false);
        }

        private bool CheckLoadPreviewRows()
        {
            bool startIdEndIdKnown;
            bool expectedRowCountKnown;

            lock (syncRoot)
            {
                startIdEndIdKnown = this.startIdEndIdKnown;
                expectedRowCountKnown = this.expectedRowCountKnown;
            }


            // Returns true when loading can go ahead now; otherwise it starts the missing lookups,
            // subscribes to an awaiter, and returns false so the caller stops and runs again when
            // the awaiter is ready.
            if (startIdEndIdKnown && expectedRowCountKnown)
            {
                //If both are known, no awaiter needed
                return true;
            }

            //If start id is not known, get it
            var startEndIdRetrieveTaskId = NumId.INVALID_ID;
            if (!startIdEndIdKnown)
            {
                startEndIdRetrieveTaskId = RetrieveStartAndEndIdAsync();
            }

            //If row count is not known, get it
            var countRowsTaskId = NumId.INVALID_ID;
            if (!expectedRowCountKnown)
            {
                countRowsTaskId = CountRowsAsync();
            }

            //If neither is needed, no awaiter needed
            if (startEndIdRetrieveTaskId == NumId.INVALID_ID && countRowsTaskId == NumId.INVALID_ID)
            {
                return true;
            }

            //Stop listening to previous instance
            if (loadPreviewRowsAwaiter != null) loadPreviewRowsAwaiter.ReadyChanged -= LoadPreviewRowsAwaiter_ReadyChanged;

            // Parts already known are flagged as retrieved, so the awaiter fires once only the
            // outstanding results arrive.
            loadPreviewRowsAwaiter = new LoadPreviewRowsAwaiter(countRowsTaskId, startEndIdRetrieveTaskId)
            {
                RowCountRetrieved = expectedRowCountKnown,
                StartEndIdRetrieved = startIdEndIdKnown,
            };

            //Start listening to new instance
            loadPreviewRowsAwaiter.ReadyChanged += LoadPreviewRowsAwaiter_ReadyChanged;

            return false;
        }


        /// <summary>
        /// Load preview rows.
        /// </summary>
        public void LoadPreviewRowsAsync()
        {
            if (exportManager == null)
            {
                throw new InvalidOperationException("Exportmanager has not been initialized.");
            }
            if (model == null)
            {
                throw new InvalidOperationException("Model has not been initialized.");
            }

            //This request cannot be send when start of end ids are not known, because they are needed for the request.
            //An event handler is hooked to retry when the needed data arrives.
            //NumberOfPreviewRows, StartId and EndId must always be known before retrieving.
            if (!CheckLoadPreviewRows()) return;

            ExportPreferences preferences;
            ExportPreferences localLoadedPreferences;

            lock (syncRoot)
            {
                preferences = (ExportPreferences)model.Preferences.Clone();
                localLoadedPreferences = (ExportPreferences)loadedPreferences?.Clone();
            }

            var newExportRequestPreferences = new List<ExportPreferences>();

            if (localLoadedPreferences != null)
            {
                
                //Check perferences that account for retrieval
                var changesResult = DetermineChanges(localLoadedPreferences, preferences);
                
                // No retrieval-relevant change, or a preview of zero rows, means the buffer
                // already holds what is wanted; the loaded preferences are still updated so later
                // comparisons start from the current state.
                if (changesResult.IsEmpty || preferences.ExportRowCount == 0)
                {
                    lock (syncRoot)
                    {
                        loadedPreferences = (ExportPreferences) this.model.Preferences.Clone();
                    }
                    OnRequestedPreviewAlreadyAvailable();
                    return;
                }

                //If parameters changed we need to clear loaded columns
                if (changesResult.ColumnsWithParameterChanges != null && changesResult.ColumnsWithParameterChanges.Count > 0)
                {
                    // Columns whose parameters changed have their buffered data cleared before the
                    // reload, so old values are not mixed with new ones.
                    lock (syncRoot)
                    {
                        rowBuffer.ClearRowData(changesResult.ColumnsWithParameterChanges);
                    }
                }

                var requestPrefs = DeterminePreferencesToRun(preferences, changesResult);

                foreach (var pref in requestPrefs)
                {
                    newExportRequestPreferences.Add(pref);
                }
            }
            else
            {
                // When nothing has loaded yet and no row range is known, there is nothing to
                // request.
                if (preferences.ExportRequest.StartId == null && preferences.ExportRequest.EndId == null)
                {
                    OnRequestedPreviewAlreadyAvailable();
                    return;
                }

                newExportRequestPreferences = new List<ExportPreferences> {preferences};
            }

            var tasks = new List<ExportTask>();

            var columnsProcessed = new List<IExportDataColumn>();
            foreach (var p in newExportRequestPreferences)
            {
                var columns = p.ExportRequest.Columns;
                // Each request must carry the primary key so the returned rows can be merged into
                // the buffer by id.
                if (!columns.Contains(PrimaryKeyColumn))
                {
                    columns.Insert(0, PrimaryKeyColumn);

                    p.ExportRequest = p.ExportRequest.ReplaceColumns(columns);
                }

                columnsProcessed.AddRange(p.ExportRequest.Columns);

                //Request the results
                IRowBuffer rowBufferCopy;

                lock (syncRoot)
                {
                    // Each task gets its own copy of the buffer, so background work never touches
                    // the live buffer.
                    rowBufferCopy = (IRowBuffer) rowBuffer.Clone();
                }

                var task = exportManager.PreviewRows(model.Description, rowExporter, trackType, p, rowExporterFactory, rowBufferCopy);

                tasks.Add(task);
            }

            lock (syncRoot)
            {
                // Loaded preferences are recorded before the results arrive, so a later call
                // compares against what was requested, not against what has completed.
                loadedPreferences = (ExportPreferences)model.Preferences.Clone();
                previewTasks.AddRange(tasks);
            }

            exportDataManager.ColumnsRequested(columnsProcessed);
        }

        private void OnRequestedPreviewAlreadyAvailable()
        {
            RequestedPreviewAlreadyAvailable?.Invoke(this, EventArgs.Empty);
        }

        private IList<ExportPreferences> DeterminePreferencesToRun(ExportPreferences newPreferences, PreferenceChanges preferenceChanges)
        {
            var localRequestCollection = new List<ExportPreferences>();

            // A region change replaces all other requests with one full request for the new
            // region.
            if (preferenceChanges.ModifiedInterval != null)
            {
                var clone = (ExportPreferences)newPreferences.Clone();
                clone.ExportRequest.ExportSourceInfo.MapRegion = preferenceChanges.ModifiedInterval;

                return new List<ExportPreferences>() { clone };
            }
            

            //This is the case when multiple new columns are added in addition to any previous loaded ones
            if (preferenceChanges.ColumnsAdded != null && preferenceChanges.ColumnsAdded.Count > 0)
            {
                var reqeestedColumns = new Dictionary<IExportDataColumn, ExportRowKeyIntervalInfo>();
                
                foreach (var col in preferenceChanges.ColumnsAdded)
                {
                    // Each added column is requested only for the part of the current id range not
                    // already loaded for it; columns with nothing missing are skipped.
                    var result = DetermineNonLoadedInterval(col, StartId, EndId);
                    if (result != null)
                    {
                        reqeestedColumns.Add(col, result);
                    }
                }

                //ExportRowKeyIntervalInfo : list of columns that need to be loaded for the given interval
                var mergedRequests =
                    new SafeDictionary<ExportRowKeyIntervalInfo, IList<IExportDataColumn>>(() => new List<IExportDataColumn>());

                foreach (var kvp in reqeestedColumns)
                {
                    // Columns missing the same interval are grouped, so one request per distinct
                    // interval is sent.
                    mergedRequests[kvp.Value].Add(kvp.Key);
                }

                foreach (var kvp in mergedRequests)
                {
                    var nonLoadedColsPrefs = (ExportPreferences)newPreferences.Clone();
                    var nonLoadedColsReq = nonLoadedColsPrefs.ExportRequest;

                    nonLoadedColsReq.StartId = kvp.Key.StartId;
                    nonLoadedColsReq.EndId = kvp.Key.EndId;
                    nonLoadedColsReq.IsStartIdInclusive = kvp.Key.IsStartInclusive;
                    nonLoadedColsReq.IsEndIdInclusive = kvp.Key.IsEndInclusive;
                    nonLoadedColsReq = nonLoadedColsReq.ReplaceColumns(kvp.Value);
                    nonLoadedColsPrefs.ExportRequest = nonLoadedColsReq;

                    localRequestCollection.Add(nonLoadedColsPrefs);
                }
            }

            //If parameters changed we need to clear our associated column first so it can be reloaded
            if (preferenceChanges.ColumnsWithParameterChanges != null && preferenceChanges.ColumnsWithParameterChanges.Count > 0)
            {
                var newRequest = (ExportPreferences)newPreferences.Clone();
                newRequest.ExportRequest = newRequest.ExportRequest.ReplaceColumns(preferenceChanges.ColumnsWithParameterChanges);


                localRequestCollection.Add(newRequest);
             }



            //If only a row range increase occurs, only retrieve the extra rows
            if (preferenceChanges.RowIntervalInfoToRetrieve != null)
            {
                // The extra rows are requested with the full column list for the range between the
                // old and new end ids.
                var updatedRowRequestPreferences = (ExportPreferences)newPreferences.Clone();
                //Column collection will be the same merge started and ended with 
                var request = (IExportRequest)newPreferences.ExportRequest.Clone();

                request.StartId = preferenceChanges.RowIntervalInfoToRetrieve.StartId;
                request.EndId = preferenceChanges.RowIntervalInfoToRetrieve.EndId;
                request.IsStartIdInclusive = preferenceChanges.RowIntervalInfoToRetrieve.IsStartInclusive;
                request.IsEndIdInclusive = preferenceChanges.RowIntervalInfoToRetrieve.IsEndInclusive;

                updatedRowRequestPreferences.ExportRequest = request;

                localRequestCollection.Add(updatedRowRequestPreferences);
            }

            return localRequestCollection;
        }   

        private class PreferenceChanges
        {

            public bool IsEmpty
            {
                get
                {
                    //Also empty if ModifedInterval is modified and invalid
                    return (ModifiedInterval == null || !ModifiedInterval.IsValid) &&
                           (ColumnsWithParameterChanges == null || ColumnsWithParameterChanges.Count == 0) &&
                           (ColumnsAdded == null || ColumnsAdded.Count == 0) && RowIntervalInfoToRetrieve == null;
                }
            }
            public IList<IExportDataColumn> ColumnsAdded { get; }
            public IList<IExportDataColumn> ColumnsRemoved { get; }
            public ExportRowKeyIntervalInfo RowIntervalInfoToRetrieve { get; }
            public IntervalD ModifiedInterval { get; }
            public IList<IExportDataColumn> ColumnsWithParameterChanges { get; }
            public PreferenceChanges(IList<IExportDataColumn> columnsAdded, IList<IExportDataColumn> columnsRemoved,
                ExportRowKeyIntervalInfo rowIntervalInfoToRetrieve,
                IList<IExportDataColumn> columnsWithParameterChanges = null,
                IntervalD modifiedInterval = null)
            {
                ColumnsAdded = columnsAdded;
                ColumnsRemoved = columnsRemoved;
                RowIntervalInfoToRetrieve = rowIntervalInfoToRetrieve;
                ModifiedInterval = modifiedInterval;
                ColumnsWithParameterChanges = columnsWithParameterChanges;
            }
        }

        /// <summary>
        /// Waits for both the row count and the start and end ids, and raises ReadyChanged only
        /// when both flags are set.
        /// </summary>
        private class LoadPreviewRowsAwaiter
        {
            private bool rowCountRetrieved;
            private bool startEndIdRetrieved;

            public event EventHandler ReadyChanged;

            public NumId CountRowsTaskId { get; }
            public bool RowCountRetrieved
            {
                get { return rowCountRetrieved; }
                set
                {
                    if (rowCountRetrieved == value) return;

                    rowCountRetrieved = value;

                    CheckReady();
                }
            }

            public NumId RetrieveStartEndTaskId { get; }

            public bool StartEndIdRetrieved
            {
                get { return startEndIdRetrieved; }
                set
                {
                    if (startEndIdRetrieved == value) return;

                    startEndIdRetrieved = value;

                    CheckReady();
                }
            }
            public LoadPreviewRowsAwaiter(NumId countRowsTaskId, NumId retrieveStartEndTaskId)
            {
                CountRowsTaskId = countRowsTaskId;
                RetrieveStartEndTaskId = retrieveStartEndTaskId;
            }

            private void CheckReady()
            {
                if (!startEndIdRetrieved) return;
                if (!rowCountRetrieved) return;

                ReadyChanged?.Invoke(this, EventArgs.Empty);
            }

            
        }

        //Determines the minimal retrieval set given the loaded row intervals and the include end points indicated by startRowId, endRowId
        private ExportRowKeyIntervalInfo DetermineNonLoadedInterval(IExportDataColumn column, CompositeExportRowKey startRowId, CompositeExportRowKey endRowId)
        {
            return ExportRowKeyIntervalUtils.DetermineNonLoadedInterval(startRowId, endRowId,
                exportDataManager.GetLoadedRowIntervals(column));
        }
       
        /// <summary>
        /// Export to file using the current export preferences
        /// </summary>
        public void ExportToFileAsync(string filepath)
        {
            if (exportManager == null) throw new InvalidOperationException("ExportManager has not been initialized.");
            if (model == null) throw new InvalidOperationException("Model has not been initialized.");

            ExportPreferences preferences;

            lock (syncRoot)
            {
                preferences = (ExportPreferences)model.Preferences.Clone();
            }

            var request = preferences.ExportRequest;
            // Files receive full text, so string length limits are removed.
            request.MaxStringColumnValueLength = -1;

            // All rows clears the id bounds and the row limit so the whole result is exported.
            if (preferences.FileExportRows == ExportPreferences.ExportRowsOption.ALL_ROWS)
            {
                request.StartId = request.EndId = null;
                
                request.IsEndIdInclusive = request.IsStartIdInclusive = true;
                preferences.ExportRowCount = -1;
            }
            //Selected preview, we only need rows remaining that are checked
            else if (preferences.FileExportRows == ExportPreferences.ExportRowsOption.PREVIEW_ROWS)
            {
                // Selected preview rows need the preview fully loaded; without it the call returns
                // without exporting.
                if (!exportDataManager.IsPreviewLoaded)
                {
                    //Cant run
                    return;
                }

                var selectedPreviewRows = GetPreviewRows(false);
                // Rows are converted from the preview context into the layout of the selected
                // columns and sorted before being handed to the export.
                var rows = ExportUtils.TranslateRows(selectedPreviewRows, ExportContext, new ExportContext(SelectedColumns)).ToList();
                rows.Sort(new ExportRowComparer());

                preferences.SelectedExportRows = rows;
            }
            else
            {
                // Selected rows export only when all of their ids are loaded; otherwise the call
                // returns without exporting.
                if (!exportDataManager.AreRowsLoaded(SelectExportRowIds))
                {
                    //Cant run
                    return;
                }

                var rows = ExportUtils.TranslateRows(SelectedExportRows, ExportContext, new ExportContext(SelectedColumns)).ToList();
                rows.Sort(new ExportRowComparer());

                preferences.SelectedExportRows = rows;
            }


            preferences.ExportRequest = request;
            preferences.ExportFileName = filepath;

            exportManager.ExportToFile(model.Description, rowExporter, trackType,
                preferences, rowExporterFactory, model.TotalRowCount, false, null);

            IsExportingToFile = true;
        }
        /// <summary>
        /// Updates this controller.
        /// </summary>
        /// <param name="changes">The changes that are the result of a notification from the export manager.</param>
        public void Update(ExportData changes)
        {
            ExportTask oldTask;

            lock (syncRoot)
            {
                if (model == null) throw new InvalidOperationException("Model has not yet been initialized.");

                model.Update(changes);

                oldTask = previewTasks.FirstOrDefault(pt => pt.TaskId == changes.TaskId);
            }

            if (changes.StartEndId != null)
            {
                lock (syncRoot)
                {
                    // The ids are set under the lock together with the known flag, so a reader
                    // never sees new ids marked as unknown.
                    StartId = changes.StartEndId.Item1;
                    EndId = changes.StartEndId.Item2;
                    startIdEndIdKnown = true;
                }
                
                if (loadPreviewRowsAwaiter != null && loadPreviewRowsAwaiter.RetrieveStartEndTaskId == changes.TaskId)
                {
                    loadPreviewRowsAwaiter.StartEndIdRetrieved = true;
                }
            }

            if (changes.RetrievedColumns != null)
            {
                var longColumns = changes.RetrievedColumns.Where(c => c.Category == ExportDataColumnCategory.VALUE_LIST).ToList();

                //if retrieving long columns
                if (longColumns.Count > 0)
                {
                    //update selected columns to remove the retrieve option for long columns
                    var newSelectedColumns = new List<IExportDataColumn>(SelectedColumns);
                    newSelectedColumns.AddRange(longColumns);

                    SelectedColumns = newSelectedColumns;
                }

                IsRetrievingColumns = false;
            }

            if (changes.LoadedColumns != null &&
                changes.LoadedColumns.Count > 0)
            {
                ExportContext context;

                //Sync row buffer with changes in this update
                lock (syncRoot)
                {
                    // Rows are merged only from partial updates; a completion update just marks
                    // the task's columns as loaded for its id range.
                    if (changes.Complete == null || !changes.Complete.Value)
                    {
                        rowBuffer.Merge(changes.LoadedColumns, changes.LoadedRows);
                        rowBuffer.VisibleColumns = SelectedColumns;
                        
                    }

                    context = rowBuffer.ExportContext;
                }
                
                //Update complete event
                ExportContext = context;

                if (changes.Complete != null && changes.Complete.Value)
                {
                    lock (syncRoot)
                    {
                        if (oldTask != null)
                        {
                            var preferences = oldTask.Preferences;
                            exportDataManager.ColumnsLoaded(changes.LoadedColumns,
                                preferences.ExportRequest.StartId, preferences.ExportRequest.EndId);
                        }
                    }
                }
            }

            if (changes.IsPreview)
            {
                if (changes.ExpectedRowCount != null)
                {
                    ExpectedRowCount = changes.ExpectedRowCount.Value;
                    // This flag is set outside the lock and after the setter has already
                    // re-clamped the preview row count.
                    expectedRowCountKnown = true;

                    if (loadPreviewRowsAwaiter != null && loadPreviewRowsAwaiter.CountRowsTaskId == changes.TaskId)
                    {
                        loadPreviewRowsAwaiter.RowCountRetrieved = true;
                    }

                    // With no rows, no column load will finish, so every busy column is released
                    // here.
                    if (changes.ExpectedRowCount.Value == 0)
                    {
                        // e.g. SelectedColumns weren't set and therefore there was no load performed however upon 
                        // query start this was calculated
                        RemoveBusyColumns(busyColumns.ToList());
                    }
                }
            }

            // A finished or cancelled file export clears the exporting flag; any other file export
            // update sets it.
            if ((changes.Cancelled != null && changes.Cancelled.Value) || (changes.Complete != null && changes.Complete.Value))
            {
                if (!changes.IsPreview)
                {
                    IsExportingToFile = false;
                }
                else
                {
                    lock (syncRoot)
                    {
                        //This is not done in OnExportDataColumnsDataLoaded to prevent removing tasks that do not have any
                        //relevant loaded data. Specifically the case where the task just returned a cancel result.
                        previewTasks.RemoveWhere(t => t.TaskId.Equals(changes.TaskId));
                    }
                }
            }
            else if (!changes.IsPreview)
            {
                IsExportingToFile = true;
            }

            OnExportViewModelChanged(changes);
        }

        private void OnExportViewModelChanged(ExportData changes)
        {
            ExportViewModelChanged?.Invoke(this, new ExportViewModelChangedEventArgs(changes));
        }

        // Determine changes between models to determine what to retrieve
        private PreferenceChanges DetermineChanges(ExportPreferences oldPreferences, ExportPreferences newPreferences)
        {
            // With no earlier state, every selected column and the full id range count as new.
            if (oldPreferences == null)
            {
                //Nothing was loaded
                return new PreferenceChanges(newPreferences.ExportRequest.Columns, null, new ExportRowKeyIntervalInfo(newPreferences.ExportRequest.StartId, newPreferences.ExportRequest.EndId, newPreferences.ExportRequest.IsStartIdInclusive, newPreferences.ExportRequest.IsEndIdInclusive), null,
                    null);
            }

            //This scenario requires a full reload as all data will be different 
            if (!Equals(oldPreferences.ExportRequest.ExportSourceInfo.MapRegion,
                newPreferences.ExportRequest.ExportSourceInfo.MapRegion))
            {
                return new PreferenceChanges(null, null, null, null, newPreferences.ExportRequest.ExportSourceInfo.MapRegion);
            }


            var newColumns = new List<IExportDataColumn>();
            var updatedColumns = new List<IExportDataColumn>();

            lock (syncRoot)
            {
                foreach (var newColumn in newPreferences.ExportRequest.Columns)
                {
                    var oldColumn = oldPreferences.ExportRequest.Columns.FirstOrDefault(c => Equals(c, newColumn));

                    //Column was not requested before
                    if (oldColumn == null)
                    {

                       
                        //Determine if this is already loaded - note both LoadedColumns and BusyColumns need to be tracked to retrieve all possible relevant data to avoid re-querying data that is queued / considered loaded or update of state can be interrupted only to check for completed tasks and reissue new requests
                        if (!exportDataManager.IsColumnLoaded(newColumn))
                        {
                            //Not previously loaded (either subcomponent was not loaded or column altogether partial or full collection )
                            newColumns.Add(newColumn);
                        }

                        continue;
                    }

                    //Determine if the only change is the parameters
                    if (!Equals(oldColumn.Parameters, newColumn.Parameters))
                    {
                        updatedColumns.Add(newColumn);
                    }
                }
            }

            var removedColumns = new List<IExportDataColumn>();
            var newColumnsSet = new HashSet<IExportDataColumn>(newPreferences.ExportRequest.Columns);

            foreach (var oldSelectedColumn in oldPreferences.ExportRequest.Columns)
            {
                if (!newColumnsSet.Contains(oldSelectedColumn))
                {
                    removedColumns.Add(oldSelectedColumn);
                }
            }

            //Update ranges of preferences - not done with columns as then the preferences cannot be left in base state

            ExportRowKeyIntervalInfo missedIntervals = null;

            // When the row count grows, only rows after the old end id (exclusive) up to the new
            // end id (inclusive) are missing.
            if (newPreferences.ExportRowCount > oldPreferences.ExportRowCount)
            {
                missedIntervals = new ExportRowKeyIntervalInfo(oldPreferences.ExportRequest.EndId,
                    newPreferences.ExportRequest.EndId, false, true);
            }

            //Note if the states have a different interval there is no change since it requires full reload
            return new PreferenceChanges(newColumns, removedColumns, missedIntervals, updatedColumns);
        }
        private void OnExportContextChanged()
        {
            ExportContextChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Disposes all resources of this <see cref="ExportController"/> after removing it as a view from the <see cref="ExportManager"/>.
        /// </summary>
        public void Dispose()
        {
            // The buffer is cleared and tasks cancelled before leaving the manager, so no late
            // result is merged.
            rowBuffer?.ClearAll();

            CancelAllPreviewTasks();

            exportManager?.RemoveView(this);
        }
    }
}
