/*
 * Keeps a CSV export model in step with a multi-map controller and writes that model to a file or
 * writer on a background task queue. Update filters incoming change flags and rebuilds the model
 * when the reference track type changes. It then queues line and connector refreshes on a bucket
 * of width one, and each finish or failure raises ModelChanged. BeginExport queues DoExport, which
 * waits on fileExportLock until the model has no missing lines, then snapshots headers and rows
 * and streams them with throttled progress through ExportProgress. Update tasks pulse that lock
 * when lines are complete, and a Queue must be set before any update is queued or any export
 * begins.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Qualara.Common.Excel;
using Qualara.GUI.QuickSearchGrid;
using Qualara.IO;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;
using NorveRel.MultiMap;
using JetBrains.Annotations;

namespace Garvanor.Controls.MultiMap
{
    public class MultiMapExportController : IDisposable
    {
        #region __IMMEC_ADS ..............................................................................................

        #region ~~ Task Queue ~~
        /// <summary>
        /// Setting a different non-null queue creates a new bucket of width one on it, so model
        /// update tasks run one at a time. With a null queue, EnqueueTask queues nothing.
        /// </summary>
        public ITaskQueue Queue
        {
            get { return _queue; }
            set
            {
                    if (_queue != value)
                    {
                        _queue = value;
                        if (value != null)
                            singleThreadBucket = value.CreateBucket(1, nameof(MultiMapExportController));
                    }
            }
        }
        private IBucket singleThreadBucket;
        private ITaskQueue _queue;
        #endregion
        #region ~~ Map Model ~~
        /// <summary>
        /// Assigning a different controller rebuilds Model at once. Until an Update carrying
        /// Reference has set a track type, the rebuild sets Model to null.
        /// </summary>
        public IMultiMapController MultiMapController
        {
            get => _multiMapController;
            set
            {
                    if (_multiMapController != value)
                    {
                        _multiMapController = value;
                        ReCreateModel();
                    }
            }
        }
        private IMultiMapController _multiMapController;
        #endregion
        #region ~~ Events ~~
        public event EventHandler<ModelChangedEventArgs> ModelChanged;
        public event EventHandler<ExportProgressEventArgs> ExportProgress;
        #endregion

        /// <summary>
        /// Starts as an empty model from the constructor, but ReCreateModel replaces it or sets it
        /// to null, so every reader checks for null.
        /// </summary>
        public MultiMapExportModel Model { get; private set; }

        #region ~~ Fields ~~
        /// <summary>
        /// Track type of the reference line the current Model was prepared for; Update compares
        /// against it to decide when to rebuild.
        /// </summary>
        private TrackType? trackType;

        /// <summary>
        /// Guards _useReferenceSpan and the preview and export snapshots. It is also the monitor
        /// that DoExport waits on and that update tasks pulse.
        /// </summary>
        private readonly object fileExportLock;
        #endregion

        // Applications may decide not to show grid columns of this feature name, eg. reference span. 
        public const string FEATURE_NAME_COLUMN = "ReferenceFeature.DisplayName";
        /// <summary>
        /// Formats a grid field name from a column index, e.g. index 2 gives "CellValues[2]".
        /// </summary>
        private const string COLUMN_TEMPLATE = "CellValues[{0}]";
        #region EXPORT DEF MODEL

        private bool _useReferenceSpan;
        #endregion
        #endregion
        #region Controller ................................................................................................

        public MultiMapExportController()
        {
            Model = new MultiMapExportModel();
            fileExportLock = new object();
            trackType = null;
        }

        /// <summary>
        /// Returns true only when the controller produced a non-null model for the current track
        /// type. Both a missing controller and an unknown track type clear Model.
        /// </summary>
        private bool ReCreateModel()
        {
                IMultiMapController mmc = MultiMapController;
                if (mmc == null || !trackType.HasValue)
                {
                    Model = null;
                    return false;
                }
                Model = mmc.PrepareForExport(trackType.Value);

                return Model != null;
        }

        #region Grid Mapping

        /// <summary>
        /// Builds the ordered field list for map grid.
        /// </summary>
        /// <returns> 
        /// The 0-position list item is the row feature. The rest of the column mapping is defined by
        /// positions of: <see cref="MultiMapExportModel.ReferenceLine"/> , the the rest of 
        /// <see cref="MultiMapExportModel.ConnectedLines"/>.
        /// </returns>
        public IList<KeyValuePair<IVarietyLine, FieldInfo>> BuildGridFields()
            => BuildGridFields(Model);

        /// <summary>
        /// Entry 0 is the feature-name column with no line. The reference line comes next as
        /// "&lt;name&gt; (ref.)" with field CellValues[0], then each connected line in list order
        /// with CellValues[1], CellValues[2] and so on. For example, a reference plus two connected
        /// lines give four entries. Without a reference line only the feature column is returned,
        /// even if connected lines exist.
        /// </summary>
        private static IList<KeyValuePair<IVarietyLine, FieldInfo>> BuildGridFields(MultiMapExportModel model)
        {
                List<KeyValuePair<IVarietyLine, FieldInfo>> list = new List<KeyValuePair<IVarietyLine, FieldInfo>>
                {
                    new KeyValuePair<IVarietyLine, FieldInfo>(null, new FieldInfo(FEATURE_NAME_COLUMN, "Feature", typeof(string), true)
                    {AutoFitColumnWidth = false, RepresentativeSample = model.SampleFeatureNames})
                };

                IVarietyLine reference = model.ReferenceLine;
                if (reference != null)
                {
                    FieldInfo field = new FieldInfo(GetFieldName(0), model.ReferenceLine.DisplayName + " (ref.)", typeof(object), true)
                    {AutoFitColumnWidth = false, RepresentativeSample = model.SampleCellValues};
                    list.Add(new KeyValuePair<IVarietyLine, FieldInfo>(reference, field));

                    IList<IVarietyLine> connected = model.ConnectedLines;
                    if (connected != null)
                    {
                        // Starts at 1 because CellValues[0] belongs to the reference line.
                        int index = 1;
                        foreach (IVarietyLine varietyLine in connected)
                        {
                            field = new FieldInfo(GetFieldName(index), varietyLine.DisplayName, typeof(object), true)
                            {AutoFitColumnWidth = false, RepresentativeSample = model.SampleCellValues};
                            list.Add(new KeyValuePair<IVarietyLine, FieldInfo>(varietyLine, field));
                            index++;
                        }
                    }
                }

                return list;
        }

        private static string GetFieldName(int index)
            => string.Format(COLUMN_TEMPLATE, index);

        #endregion

        #region Export Definition

        /// <summary>
        /// Setting the same value returns early. A real change calls Update with SelectedSpan after
        /// the lock is released. Switching on makes the queued task refresh both lines and
        /// connectors with the span; switching off queues a task that does neither and only
        /// rechecks for completion.
        /// </summary>
        public bool UseReferenceSpan
        {
            get
            {
                lock (fileExportLock)
                    return _useReferenceSpan;
            }
            set
            {
                    lock (fileExportLock)
                    {
                        if (_useReferenceSpan == value)
                            return;
                        _useReferenceSpan = value;
                    }
                    Update(MultiMapUpdate.SelectedSpan);
            }
        }
        #endregion
        #endregion

        #region Model Events ...............................................................................................
        /// <summary>
        /// Tells callers which update kinds Update reacts to; any other kinds return early.
        /// </summary>
        public MultiMapUpdate SupportedUpdates => RELEVANT_UPDATES;

        private const MultiMapUpdate RELEVANT_UPDATES =
                MultiMapUpdate.Reference
                | MultiMapUpdate.DisplayedLines
                | MultiMapUpdate.SortOrder
                | MultiMapUpdate.LineProperties
                | MultiMapUpdate.Connectors
                | MultiMapUpdate.SelectedSpan;

        /// <summary>
        /// The reference track type is rechecked only when Reference is among the updates. Any
        /// change rebuilds the model, including to or from null when the reference goes away.
        /// Reference, displayed-line, sort or property changes refresh lines, and connector changes
        /// refresh connectors. A selected-span change does both only while UseReferenceSpan is on.
        /// Example: SortOrder alone refreshes lines only.
        /// </summary>
        public void Update(MultiMapUpdate updates)
        {
            if (MultiMapController == null)
                return;
            // Any combination without a relevant bit is dropped here, before a model rebuild or
            // task is considered.
            if ((updates & RELEVANT_UPDATES) == MultiMapUpdate.None)
                return;

            // Evaluate creation of substitute model object 
                if ((updates & MultiMapUpdate.Reference) != MultiMapUpdate.None)
                {
                    // A missing reference line gives a null track type, which clears Model through
                    // ReCreateModel.
                    TrackType? tt = MultiMapController.ReferenceLine?.TrackType;
                    if (tt != trackType)
                    {
                        trackType = tt;

                        ReCreateModel();
                    }
                }

                // If a null model was returned, it won't have being instantiated
                if (Model == null)
                    return;

                // Mark model objects & fields that should be updated - to satisfy "automatic" calculations
                bool reactToRSpan = _useReferenceSpan && (updates & MultiMapUpdate.SelectedSpan) != MultiMapUpdate.None;
                bool updateLines = (updates & (MultiMapUpdate.Reference | MultiMapUpdate.DisplayedLines | MultiMapUpdate.SortOrder | MultiMapUpdate.LineProperties)) != MultiMapUpdate.None || reactToRSpan;
                bool updateConnectors = (updates & MultiMapUpdate.Connectors) != MultiMapUpdate.None || reactToRSpan;
            
            // Spawn Tasks related to model update
            EnqueueTask(a =>
            {
                if (a.UpdateLines)
                {
                    // Only displayed lines with connectors enabled become export lines. The span
                    // is passed only when the args captured UseReferenceSpan as true.
                    a.Model.UpdateLines(MultiMapController.ReferenceLine, 
                                        MultiMapController.DisplayedLines
                                                 .Where(line => line.EnableConnectors)
                                                 .ToList(), 
                                         a.UseReferenceSpan ?  MultiMapController.SelectedSpan : null);
                }

                if (a.UpdateConnectors)
                {
                    // Connectors are fetched only for the line pairs the model reports as missing.
                    // Pairs for which the controller returns null are dropped before
                    // UpdateConnectors.
                    ICollection<KeyValuePair<IVarietyLine, IVarietyLine>> missingConSets = a.Model.GetMissingConnectorSets();
                    if(missingConSets != null)
                    {
                        List<ConnectorSet> cSets = missingConSets
                                                       .Select(kvp => new { kvp, set = MultiMapController.GetConnectorsBetween(kvp.Key, kvp.Value) })
                                                       .Where(h => h.set != null).Select(i => i.set).ToList();

                        a.Model.UpdateConnectors(cSets);
                    }
                }
                
                // Detects async update completion, and awakens any thread waiting for it.
                lock (fileExportLock)
                {
                    // Pulsing once no lines are missing lets a DoExport blocked in Monitor.Wait
                    // continue at once instead of waiting out its 500 ms timeout.
                    if (a.Model.MissingLines == null || a.Model.MissingLines.Count == 0)
                        Monitor.PulseAll(fileExportLock);
                }
            }, updateLines, updateConnectors);
        }

        /// <summary>
        /// Arguments of a queued model update. Equality and hash use the model alone, so two update
        /// args for one model compare equal whatever their flags.
        /// </summary>
        internal struct MultiMapExportArgs : IMultiMapExportArgs, IEquatable<MultiMapExportArgs>
        {
            private readonly MultiMapExportModel model;

            public readonly bool UpdateLines;
            public readonly bool UpdateConnectors;
            public readonly bool UseReferenceSpan;

            [NotNull]
            public MultiMapExportModel Model => model;

            public MultiMapExportArgs(MultiMapExportModel model, bool updateLines, bool updateConnectors, bool useReferenceSpan)
            {
                this.model = model;
                UpdateLines = updateLines;
                UpdateConnectors = updateConnectors;
                UseReferenceSpan = useReferenceSpan;
            }

            public bool Equals(MultiMapExportArgs other)
                => model.Equals(other.model);

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is MultiMapExportArgs && Equals((MultiMapExportArgs) obj);
            }

            public override int GetHashCode()
                => model.GetHashCode();
        }

        /// <summary>
        /// The task's result is the model's IsBusy after the action runs, and both completion and
        /// failure raise ModelChanged. The args capture the current Model and UseReferenceSpan when
        /// the task is queued, not when it runs. Returns false when no queue is set.
        /// </summary>
        private bool EnqueueTask(Action<MultiMapExportArgs> action, bool updateLines, bool updateConnectors)
        {
            return Queue?.EnqueueTask(
                       new WorkTaskInfo<MultiMapExportArgs, bool>( 
                                       (a, s) =>
                                           {
                                               action(a);
                                               return a.Model.IsBusy;
                                           },
                                       null,
                                       (a, r) => OnModelChanged(null),
                                       (a, ex) => OnModelChanged(ex),
                                       null,
                                       true,
                                       null),
                       new MultiMapExportArgs(Model, updateLines, updateConnectors, UseReferenceSpan),
                       true,
                       singleThreadBucket) 
                   ?? false;
        }
        #endregion
        #region Export ....................................................................................................
        /// <summary>
        /// Returns the header row followed by at most previewRowCount data rows, each as CSV field
        /// strings, or null when there is no model. A count of zero or less gives the header alone.
        /// Both fileExportLock and the model's SyncRoot are held while rows are read.
        /// </summary>
        public IList<IList<string>> BuildPreviewRows(int previewRowCount)
        {
            if (Model == null)
                return null;
            lock (fileExportLock)
            lock (Model.SyncRoot)
            {
                List<IList<string>> list = new List<IList<string>>();

                IList<string> columnNames = BuildExportColumnNames(Model);
                if (columnNames != null)
                    list.Add(columnNames);

                IList<MultiMapExportRow> rows = Model.Rows;
                if (rows != null)
                    list.AddRange(rows.Take(previewRowCount).Select(r => r.ToCsvLine().ToArray()));

                return list;
            }
        }

        /// <summary>
        /// Reports progress 0 of 1 before the file is opened, and creates or truncates the file. If
        /// opening fails, the error goes out through ExportProgress and the method returns false.
        /// </summary>
        public bool BeginExport(string filePath, CsvFormatDescriptor format)
        {
            if (Model == null)
                return false;
            OnExportProgress(new ProgressInfo(0, 1), false, null);
            try
            {
                // Overwrites any existing file. The writer is disposed by DoExport, even when it
                // is cancelled, or by a cancel that comes before DoExport starts; here when no
                // export was queued.
                StreamWriter writer = new StreamWriter(filePath, false);
                if (BeginExport(writer, format))
                    return true;
                writer.Dispose();
                return false;
            }
            catch(Exception e)
            {
                OnExportProgress(null, false, e);
                return false;
            }
        }

        /// <summary>
        /// Any export already queued for the current model is cancelled first, and each call queues
        /// on a newly created bucket of width one. writerTaken changes from 0 to 1 only once.
        /// Example: if a cancel runs first, it takes the 0, sets 1 and disposes the writer; the
        /// work lambda then sees 1 and returns false without using the writer.
        /// </summary>
        public bool BeginExport(TextWriter writer, CsvFormatDescriptor format)
        {
            if (Queue == null || Model == null)
                    return false;
            CancelFileExport();
            // The writer goes to whichever comes first: DoExport, or a cancel before it starts.
            int writerTaken = 0;
            return Queue.EnqueueTask(
                       new WorkTaskInfo<MultiMapFileExportArgs, bool>((a, s) => Interlocked.Exchange(ref writerTaken, 1) == 0 && DoExport(a.Model, a.Writer, a.Format, s),
                       (a,p) => OnExportProgress(p, false, null),
                       (a, r) => OnExportProgress(null, true, null), 
                       (a, ex) => OnExportProgress(null, false, ex),
                       null,
                       true,
                       a => { if (Interlocked.Exchange(ref writerTaken, 1) == 0) a.Writer.Dispose(); }), 
                       new MultiMapFileExportArgs(Model, writer, format),
                       true,
                       Queue?.CreateBucket(1, "MultiMap.Export"));
        }

        /// <summary>
        /// Returns true when at least one queued file export for the current Model was cancelled.
        /// Update tasks use a different args type and are not matched.
        /// </summary>
        public bool CancelFileExport()
            => (Queue?.CancelByArgs<MultiMapFileExportArgs>(a => a.Model == Model) ?? 0) > 0;

        /// <summary>
        /// Serves both as the wait timeout while lines are missing and as the minimum gap between
        /// progress reports while writing.
        /// </summary>
        const int PROGRESS_INTERVAL_MILLIS = 500;

        /// <summary>
        /// Progress counts one unit per export line, the reference plus each connected line, ahead
        /// of the rows. With 3 connected lines and 1000 rows the total is 1004, and a report after
        /// 250 rows reads 254 of 1004.
        /// </summary>
        private bool DoExport(MultiMapExportModel model, TextWriter writer, CsvFormatDescriptor format, ICancellableTask status)
        {
            try
            {
                int completed = (model.ConnectedLines?.Count ?? 0) + 1;
                IList<string> columnNames = null;
                int rowsCount = 0;

                IList<MultiMapExportRow> rows;
                lock (fileExportLock)
                {
                    while (true)
                    {
                        // While lines are missing, progress shows the missing count against
                        // completed + 100. The thread then waits up to 500 ms or until an update
                        // pulses, and checks for cancellation after each wait. Without a status
                        // object it keeps waiting until no lines are missing.
                        int missingCount = model.MissingLines?.Count ?? 0;
                        if (missingCount > 0)
                        {
                            if (status != null)
                                status.Progress = new ProgressInfo(missingCount, completed + 100);
                            Monitor.Wait(fileExportLock, PROGRESS_INTERVAL_MILLIS);
                            if (status == null || !status.IsCancelled())
                                continue;
                            return false;
                        }
                        break;
                    }

                    if (format.FirstRowHeaders)
                        columnNames = BuildExportColumnNames(model);
                    // The row list is copied under the lock, so later changes to Model.Rows do not
                    // change which rows are written after the lock is released.
                    rows = model.Rows?.ToList() ?? new List<MultiMapExportRow>();
                    rowsCount = rows.Count;
                }

                Stopwatch timer = new Stopwatch();
                timer.Start();
                // The TextWriter passed in is disposed by the finally block however the method
                // leaves, including the early returns on cancel and any exception.
                using (QualaraCsvWriter wr = new QualaraCsvWriter(writer, false, format))
                {
                    if (status != null && status.IsCancelled())
                        return false;
                    if (format.FirstRowHeaders)
                        wr.WriteHeader(columnNames);
                    int i = 0;
                    foreach (MultiMapExportRow row in rows)
                    {
                        wr.WriteLine(row.ToCsvLine());
                        i++;

                        // Emit progress
                        if (status != null && timer.ElapsedMilliseconds >= PROGRESS_INTERVAL_MILLIS)
                        {
                            if (status.IsCancelled())
                                return false;

                            status.Progress = new ProgressInfo(i + completed, rowsCount + completed);
                            timer.Restart();
                        }
                    }
                }

                // The final report sets done equal to total, e.g. 1004 of 1004 in the example
                // above.
                if (status != null)
                    status.Progress = new ProgressInfo(rowsCount + completed, rowsCount + completed);
                return true;
            }
            finally
            {
                // Dispose Stream
                writer?.Dispose();
            }
        }

        /// <summary>
        /// Captions come from the same grid field list, so the export header reads "Feature", then
        /// "&lt;reference&gt; (ref.)", then the connected line names.
        /// </summary>
        private IList<string> BuildExportColumnNames(MultiMapExportModel model)
            => BuildGridFields(model).Select(kvp => kvp.Value.Caption).ToArray();

        #endregion

        #region IDisposable

        /// <summary>
        /// Cancels every queued update and file export whose args hold the current model, matched
        /// through the shared IMultiMapExportArgs interface. Queue and event handlers are left in
        /// place.
        /// </summary>
        public void Dispose()
        {
            Queue?.CancelByArgs<IMultiMapExportArgs>(a => Equals(a.Model, Model));
        }
        #endregion
        #region Events ....................................................................................................

        /// <summary>
        /// Uses a pattern match so the busy flag is read from the same model object that was
        /// checked for null.
        /// </summary>
        protected virtual void OnModelChanged([CanBeNull] Exception ex)
        {
            // Model is read when the event fires. An update that ends after the model was let go
            // (no controller or no reference any more) raises nothing.
            if (Model is { } model)
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(model.IsBusy, ex));
        }

        /// <summary>
        /// Complete is true only from the export's completion callback. Failures arrive with null
        /// progress and the exception.
        /// </summary>
        protected virtual void OnExportProgress(ProgressInfo progress, bool complete, Exception error)
        {
            ExportProgress?.Invoke(this, new ExportProgressEventArgs(progress, complete, error));
        }
        private interface IMultiMapExportArgs
        {
            MultiMapExportModel Model { get; }
        }

        /// <summary>
        /// Arguments of a queued file export. Equality and hash use the model alone, so two exports
        /// of one model compare equal regardless of writer or format.
        /// </summary>
        internal struct MultiMapFileExportArgs : IMultiMapExportArgs, IEquatable<MultiMapFileExportArgs>
        {
            private readonly MultiMapExportModel model;

            [NotNull]
            public readonly TextWriter Writer;
            public readonly CsvFormatDescriptor Format;

            [NotNull]
            public MultiMapExportModel Model => model;

            public MultiMapFileExportArgs(MultiMapExportModel model, TextWriter writer, CsvFormatDescriptor format)
            {
                Writer = writer;
                Format = format;
                this.model = model;
            }

            public bool Equals(MultiMapFileExportArgs other)
                => model.Equals(other.model);

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is MultiMapFileExportArgs && Equals((MultiMapFileExportArgs) obj);
            }

            public override int GetHashCode()
                => model.GetHashCode();
        }

        #endregion
    }
}
