/*
 * Builds the export of ortholog pairs between two synteny tracks, the X and Y axes, as a preview
 * table and as a full tab-separated file. Setting Selection resets state and queues a task that
 * builds each axis's available columns and loads the preview rows, and on completion it queues one
 * task per selected column to fill values into the rows. Every task carries the controller as
 * Parent, so this controller's tasks can be cancelled by predicate. Task callbacks change shared
 * fields under SyncRoot and then notify the registered views with ExportOrthologsUpdate flags.
 * Sequence columns come from genomic DNA fetched in contigs and cached per annotation in a
 * temp-file block store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using EvvoLia.Annotation;
using EvvoLia.Sequence;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.Excel;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO.Block;
using Qualara.OGNL;
using Qualara.Threading;
using NorveRel.Sequence;
using NorveRel.Synteny;
using JetBrains.Annotations;
using ServiceStack;
using WwwShared.Blast;
using static Qualara.IO.SerializationUtils;
using Exon = EvvoLia.Annotation.Exon;

namespace Garvanor.Controls.SyntenyMatrix
{
    public class ExportOrthologsController : IDisposable
    {

        /// <summary>
        /// Row limit passed to LoadPreviewRows when filling the preview. The full export passes -1
        /// in this position instead.
        /// </summary>
        public const int PREVIEW_ROW_COUNT = 100;

        /// <summary>
        /// The qualifier name to use for ID of the annotation used to generate a resulting CDS region.
        /// The corresponding column label is "Annot ID".
        /// </summary>
        public const string ANNOT_ID_COLUMN = "AnnotId";


        /// <summary>
        /// The qualifier name to use for the name of the MapSet hosting the annotation used to generate a resulting CDS region.
        /// A Map Set corresponds to a Genome Assembly, i.e., a specific version of a genome.
        /// The corresponding column label is "Map Set".
        /// </summary>
        public const string MAP_SET_NAME_COLUMN = "MapSetName";


        /// <summary>
        /// The qualifier name to use for the name of the map hosting the annotation used to generate a resulting CDS region.
        /// A map corresponds to a chromosome or scaffold.
        /// The corresponding column label is "Map".
        /// </summary>
        public const string MAP_NAME_COLUMN = "MapName";


        /// <summary>
        /// The qualifier name for the start genomic coordinates of the bounding box of the annotation used to generate the resulting
        /// CDS region, in 1-based fully-closed format. 
        /// The corresponding column label is "Start".
        /// </summary>
        public const string START_COLUMN = "Start";



        /// <summary>
        /// The qualifier name for the end genomic coordinates of the bounding box of the annotation used to generate the resulting
        /// CDS region, in 1-based fully-closed format. 
        /// The corresponding column label is "End".
        /// </summary>
        public const string END_COLUMN = "End";



        /// <summary>
        /// The qualifier name of the column containing the translated amino-acid protein sequence of the annotation.
        /// The corresponding default column label is "Protein".
        /// </summary>
        public const string PROTEIN_COLUMN = "Protein";


        /// <summary>
        /// The qualifier name of the column containing the spliced transcript sequence of the annotation.
        /// The corresponding default column label is "Transcript".
        /// </summary>
        public const string TRANSCRIPT_COLUMN = "Transcript";


        /// <summary>
        /// The qualifier name of the column containing the coding sequence (CDS) transcript of the annotation.
        /// The corresponding default column label is "CDS".
        /// </summary>
        public const string CDS_COLUMN = "Cds";






        /// <summary>
        /// Prepended to every axis by BuildColumns, ahead of that axis's qualifier columns.
        /// ConvertPreviewRows reads the Basic columns straight from sub-row fields. The Protein and
        /// Dna columns are filled by LoadSequences, which evaluates each column Name as an OGNL
        /// expression on AnnotSeq. Their names must therefore match the AnnotSeq properties
        /// Protein, Transcript and Cds.
        /// </summary>
        private static readonly ExportOrthologsColumn[] DEFAULT_COLUMNS =
        {
            new ExportOrthologsColumn(ANNOT_ID_COLUMN, "Annot ID", ExportOrthologsColumn.ColumnKind.Basic),
            new ExportOrthologsColumn(MAP_SET_NAME_COLUMN, "Map Set", ExportOrthologsColumn.ColumnKind.Basic),
            new ExportOrthologsColumn(MAP_NAME_COLUMN, "Map", ExportOrthologsColumn.ColumnKind.Basic),
            new ExportOrthologsColumn(START_COLUMN, "Start", ExportOrthologsColumn.ColumnKind.Basic),
            new ExportOrthologsColumn(END_COLUMN, "End", ExportOrthologsColumn.ColumnKind.Basic),
            new ExportOrthologsColumn(PROTEIN_COLUMN, "Protein", ExportOrthologsColumn.ColumnKind.Protein),
            new ExportOrthologsColumn(TRANSCRIPT_COLUMN, "Transcript", ExportOrthologsColumn.ColumnKind.Dna),
            new ExportOrthologsColumn(CDS_COLUMN, "CDS", ExportOrthologsColumn.ColumnKind.Dna)
        };



        #region Constructors


        /// <summary>
        /// Starts with the empty selection, so nothing loads until Selection is given a non-empty
        /// value. Queue and the stores are assigned afterwards through their properties.
        /// </summary>
        public ExportOrthologsController()
        {
            views = new List<IExportOrthologsView>();
            _selection = SyntenyMatrixTrackSelection.EMPTY;
            _busyCount = 0;
            tempFileName = null;
        }

        #endregion Constructors




        #region IDisposable

        public void Dispose()
        {
            // Pending tasks of this controller are cancelled before the lock is taken, because the
            // cancellation callbacks built in EnqueueTask take SyncRoot themselves.
            Queue.CancelByArgs<ExportOrthologsTask>(t => ReferenceEquals(this, t.Parent));
            lock (SyncRoot)
            {
                views.Clear();
                // The cache and its temp file are released under SyncRoot because LoadSequences
                // and CreateDnaCache use them under the same lock. Nulling the field makes any
                // later CreateDnaCache call create a fresh cache.
                annotDnaCache?.Dispose();
                annotDnaCache = null;
                // The temp file exists only after CreateDnaCache has run at least once.
                if (!tempFileName.IsNullOrEmpty() && File.Exists(tempFileName))
                    File.Delete(tempFileName);
            }
        }
        #endregion IDisposable



        #region Public Properties

        /// <summary>
        /// Runs every task the controller starts. It is used without a null check in Dispose, in
        /// the Selection setter and in the export methods, so it must be assigned first.
        /// </summary>
        public Qualara.Threading.ITaskQueue Queue { get; set; }


        /// <summary>
        /// Supplies the genomic DNA fragments that LoadSequences cuts annotation sequences from.
        /// </summary>
        public SequenceStore SequenceStore { get; set; }


        /// <summary>
        /// Supplies qualifier names, preview and full rows, annotation coordinates and qualifier
        /// values.
        /// </summary>
        public ExportOrthologsStore ExportOrthologsStore { get; set; }

        #endregion Public Properties



        #region Public Methods


        /// <summary>
        /// Throws if the view is already registered here or already belongs to another controller.
        /// The list is copied, extended and then swapped in, so a caller enumerating the old list
        /// in UpdateViews does not see it change underneath.
        /// </summary>
        public void AddView([NotNull] IExportOrthologsView view)
        {
            lock (SyncRoot)
            {
                if (views.Contains(view))
                    throw new ArgumentException("View " + view + " has already been added", nameof(view));
                if (view.ParentController != null)
                    throw new ArgumentException("View " + view + " already belongs to the controller " + view.ParentController, nameof(view));
                List<IExportOrthologsView> newViews = views.ToList();
                newViews.Add(view);
                view.ParentController = this;
                views = newViews;
            }
        }



        /// <summary>
        /// Returns false and leaves the view's ParentController untouched when the view was not
        /// registered.
        /// </summary>
        public bool RemoveView([NotNull] IExportOrthologsView view)
        {
            lock (SyncRoot)
            {
                if (views.Remove(view))
                {
                    view.ParentController = null;
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// Queues a background task that writes every ortholog row, with the currently selected
        /// columns, to outputFilePath as tab-separated text. Any earlier full export of this
        /// controller is cancelled first. The task argument captures the current Selection, the
        /// _selectedColumns object and the path. The work handler then fills extra columns for all
        /// rows axis by axis before writing.
        /// </summary>
        public void ExportAllRowsAsync(string outputFilePath)
        {
            lock (SyncRoot)
            {
                Queue.CancelByArgs<ExportOrthologsFullTask>(t => ReferenceEquals(this, t.Parent));
                // Reset before queuing so views can show step 0 of NUM_EXPORT_STEPS as soon as
                // they are notified below.
                _fullExportProgress = new ProgressInfo(0, NUM_EXPORT_STEPS, 0);
                _fullExportRowCount = 0;
                EnqueueTask<ExportOrthologsFullTask, ProgressInfo>(
                    // Work.
                    (a, status) =>
                    {
                        int progress = 0;
                        // Same query as the preview, but with -1 as the row limit instead of
                        // PREVIEW_ROW_COUNT. The export uses it to fetch the rows beyond the
                        // preview head.
                        IList<OrthologPreviewRow> allRows = ExportOrthologsStore.LoadPreviewRows(
                            a.Selection.X.MapSetId, a.Selection.X.TrackName,
                            a.Selection.Y.MapSetId, a.Selection.Y.TrackName,
                            -1);
                        // Reports step 1 together with the row count. A false result ends the work
                        // and returns null.
                        if (!ProgressInfo.CanContinue(status, ++progress, NUM_EXPORT_STEPS, allRows.Count))
                            return null;

                        // Collect annot IDs by the axis.
                        List<HashSet<NumId>> annotIdsList = new List<HashSet<NumId>>();
                        // Sub-row i of a row belongs to axis i, so the IDs are grouped by
                        // position, and the list grows to the widest row. Example: rows (a,b),
                        // (c,d), (a,e) give set 0 = {a,c} and set 1 = {b,d,e}. The HashSet drops
                        // the duplicate a, so each annotation is loaded once per axis.
                        foreach (OrthologPreviewRow row in allRows)
                        {
                            int axisIndex = 0;
                            foreach (OrthologPreviewSubRow subRow in row.SubRows)
                            {
                                while (annotIdsList.Count <= axisIndex)
                                    annotIdsList.Add(new HashSet<NumId>());
                                annotIdsList[axisIndex].Add(subRow.AnnotId);
                                axisIndex++;
                            }
                        }

                        // Load extra columns for each list of annot IDs, axis by axis, skipping axes whose columns are not selected.
                        annotIdsList
                            .Select((set, i) =>
                            {
                                // Axes with no IDs, with no entry in the selected-column list, or
                                // with no selected columns become null and are filtered out. The
                                // surviving items keep their original axis index in AxisIndex.
                                if (set.Count == 0 || i >= a.SelectedColumns.Axes.Count)
                                    return null;
                                IList<ExportOrthologsColumn> axisColumns = a.SelectedColumns.Axes[i];
                                return axisColumns == null || axisColumns.Count == 0
                                    ? null
                                    : new { Set = set, Columns = axisColumns, AxisIndex = i };
                            })
                            .Where(t => t != null)
                            .AsParallel()
                            .ForEach(tuple =>
                            {
                                HashSet<NumId> annotIds = tuple.Set;
                                IList<ExportOrthologsColumn> columns = tuple.Columns;
                                int axisIndex = tuple.AxisIndex;

                                // Axes are processed in parallel. Each item writes only to
                                // sub-rows at its own axisIndex, so two items never write the same
                                // sub-row's ColumnValues.
                                var colForAnnot = LoadExtraColumnsForAnnots(annotIds, columns);

                                Interlocked.Increment(ref progress);
                                if (!ProgressInfo.CanContinue(status, ++progress, NUM_EXPORT_STEPS, allRows.Count))
                                    return;

                                // Assimilate the columns for each row.
                                if (colForAnnot != null)
                                    foreach (OrthologPreviewRow row in allRows)
                                    {
                                        // Rows with fewer sub-rows than this axis index are
                                        // skipped.
                                        if (row.SubRows == null || axisIndex >= row.SubRows.Count)
                                            continue;
                                        OrthologPreviewSubRow subRow = row.SubRows[axisIndex];

                                        // Values are stored under the column Name, which is the
                                        // key the default branch of ConvertPreviewRows looks up.
                                        if (colForAnnot.TryGetValue(subRow.AnnotId, out IDictionary<ExportOrthologsColumn, string> colValues))
                                            foreach (var kvp in colValues)
                                                subRow.ColumnValues[kvp.Key.Name] = kvp.Value;
                                    }

                                Interlocked.Increment(ref progress);
                                ProgressInfo.CanContinue(status, progress, NUM_EXPORT_STEPS, allRows.Count);
                            });


                        // Checked once all axes are done, before the file is created.
                        if (!ProgressInfo.CanContinue(status, ++progress, NUM_EXPORT_STEPS, allRows.Count))
                            return null;


                        // Write results to a TSV file.
                        using (FileStream fileStream = File.Create(outputFilePath))
                        using (Qualara.IO.QualaraCsvWriter writer = new Qualara.IO.QualaraCsvWriter(fileStream, true, new CsvFormatDescriptor('\t', '"', '\\', '#', true, false)))
                        {
                            // Headers come from GetPreviewHeaders, so the file uses the same
                            // captions as the preview, such as "X Annot ID" or "Y Protein".
                            writer.WriteHeader(GetPreviewHeaders(a.SelectedColumns));


                            // ConvertPreviewRows is lazy, so rows are converted one at a time
                            // while they are written. A null cell is written as a null string.
                            var rowsToExport = ConvertPreviewRows(allRows, a.SelectedColumns);
                            try
                            {
                                foreach (IList<object> rowToExport in rowsToExport)
                                    writer.WriteLine(rowToExport.Select(c => c?.ToString()));
                            }
                            catch (IOException)    // Happens if the user cancels the export via FileStatusForm.
                            {
                                // The IOException is treated as a cancellation only when the task
                                // status says so. Any other IOException is rethrown.
                                if (status != null && status.IsCancelled())
                                    return null;

                                throw;
                            }
                        }

                        // The row count is carried as the third constructor argument, the same
                        // slot that LoadPreviewInitAsync uses for its UserObject.
                        return new ProgressInfo(PREVIEW_ROW_COUNT, PREVIEW_ROW_COUNT, allRows.Count);
                    },

                    //progressHandler
                    (a, p) =>
                    {
                        // A null progress report produces no view update.
                        if (p == null)
                            return ExportOrthologsUpdate.None;

                        // UserObject here is the row count that the work handler passed to
                        // CanContinue.
                        _fullExportRowCount = (int)p.UserObject;
                        _fullExportProgress = p;
                        return ExportOrthologsUpdate.FullExport;
                    },

                    //cancelHandler
                    (a) =>
                    {
                        // Clearing both fields makes FullExportStatus report that no export is
                        // under way.
                        _fullExportProgress = null;
                        _fullExportRowCount = 0;
                        return ExportOrthologsUpdate.FullExport;
                    },

                    //completionHandler
                    (a, r) =>
                    {
                        // The progress is cleared but the row count is kept, so views can still
                        // show how many rows were exported.
                        _fullExportProgress = null;
                        return ExportOrthologsUpdate.FullExport;
                    },

                    new ExportOrthologsFullTask(this, Selection, _selectedColumns, outputFilePath));
            }
            // Sent after the lock is released, so views see the reset progress of the new export.
            UpdateViews(ExportOrthologsUpdate.FullExport);
        }



        /// <summary>
        /// Views are notified only when at least one full-export task was actually cancelled.
        /// Otherwise the flags stay None and UpdateViews returns at once.
        /// </summary>
        public void CancelExportAllRowsAsync()
        {
            ExportOrthologsUpdate flags = ExportOrthologsUpdate.None;
            lock (SyncRoot)
                if (Queue.CancelByArgs<ExportOrthologsFullTask>(t => ReferenceEquals(this, t.Parent)) > 0)
                    flags |= ExportOrthologsUpdate.FullExport;
            UpdateViews(flags);
        }

        #endregion Public Methods




        #region Public Fields

        /// <summary>
        /// See <see cref="SelectColumns"/>.
        /// </summary>
        public const int ALL_AXES = -1;

        #endregion Public Fields



        #region Public Accessors


        /// <summary>
        /// Assigning a value equal to the current one does nothing. Any other value restarts the
        /// whole load chain through LoadPreviewInitAsync.
        /// </summary>
        public SyntenyMatrixTrackSelection Selection
        {
            get
            {
                lock (SyncRoot)
                    return _selection;
            }
            set
            {
                lock (SyncRoot)
                {
                    if (Equals(_selection, value))
                        return;
                    _selection = value;
                    // Called while SyncRoot is held. LoadPreviewInitAsync takes the same lock
                    // again, which Monitor allows for the owning thread, and calls Queue and the
                    // views while this lock is still held.
                    LoadPreviewInitAsync();
                }
            }
        }


        /// <summary>
        /// True while any task started through EnqueueTask has not yet completed, been cancelled or
        /// failed.
        /// </summary>
        public bool Busy
        {
            get
            {
                lock (SyncRoot)
                    return _busyCount > 0;
            }
        }



        /// <summary>
        /// Returns, for each requested axis, every available column paired with whether it is
        /// currently selected. ALL_AXES gives every axis, and any other index gives a one-element
        /// list. Example: if axis 0 offers the eight default columns plus "note" and only Protein
        /// is selected, Protein is the only pair marked true. Returns an empty list before the
        /// first column load has finished.
        /// </summary>
        public IList<ExportOrthologsAxisColumns> GetAxisColumns(int axisIndex = ALL_AXES)
        {
            lock (SyncRoot)
            {
                if (_availableColumns.Axes == null)
                    return new List<ExportOrthologsAxisColumns>();
                List<ExportOrthologsAxisColumns> resultList = new List<ExportOrthologsAxisColumns>();
                IList<IList<ExportOrthologsColumn>> selectedColumns = _selectedColumns.Axes;

                int from, to;
                if (axisIndex == ALL_AXES)
                {
                    from = 0;
                    to = _availableColumns.Axes.Count;
                }
                else
                {
                    from = axisIndex;
                    to = axisIndex + 1;
                }

                for (int i = from; i < to; i++)
                {
                    IList<ExportOrthologsColumn> list = _availableColumns.Axes[i];
                    List<KeyValuePair<ExportOrthologsColumn, bool>> columns = new List<KeyValuePair<ExportOrthologsColumn, bool>>();
                    // An axis with no slot in the selection, or with a null slot, counts as having
                    // nothing selected.
                    IList<ExportOrthologsColumn> selCols = selectedColumns == null || i >= selectedColumns.Count ? null : selectedColumns[i];
                    foreach (ExportOrthologsColumn col in list)
                    {
                        bool selected = selCols != null && selCols.Contains(col);
                        columns.Add(new KeyValuePair<ExportOrthologsColumn, bool>(col, selected));
                    }
                    resultList.Add(new ExportOrthologsAxisColumns(columns));
                }

                return resultList;
            }
        }



        /// <summary>
        /// Makes one axis's selection match the given names exactly. An available column whose Name
        /// is in the set is added, and any other available column is removed. Names that match no
        /// available column are ignored. An added column starts loading its preview values, and a
        /// removed column's pending load task is cancelled. Views are told only when something
        /// changed, after the lock is released.
        /// </summary>
        public void SelectColumns(int axisIndex, IEnumerable<string> selectedColumnNames)
        {
            var set = new HashSet<string>(selectedColumnNames);
            bool changed = false;
            lock (SyncRoot)
            {
                var axisGuide = _availableColumns.Axes;
                // Does nothing before the columns have loaded or when the axis index is beyond the
                // available axes.
                if (axisGuide == null || axisIndex >= axisGuide.Count)
                    return;

                // Extend with empties.
                while (_selectedColumns.Axes.Count < axisIndex)
                    _selectedColumns.Axes.Add(null);

                // Ensure we have lists to choose columns into.
                IList<ExportOrthologsColumn> selectedCols = _selectedColumns.Axes[axisIndex];
                // A null slot gets a new LinkedSet so there is a list to add chosen columns to.
                if (selectedCols == null)
                    _selectedColumns.Axes[axisIndex] = selectedCols = new LinkedSet<ExportOrthologsColumn>();

                // Choose columns.
                foreach (ExportOrthologsColumn col in axisGuide[axisIndex])
                {
                    bool selected = set.Contains(col.Name);
                    bool currentlySelected = selectedCols.Any(c => Equals(c, col));
                    if (selected != currentlySelected)
                    {
                        changed = true;
                        if (selected)
                        {
                            selectedCols.Add(col);
                            // Loaded at once only when preview rows already exist. Otherwise the
                            // completion handler of LoadPreviewInitAsync starts a load for every
                            // selected column.
                            if (_previewRows != null)
                                LoadSingleColumnAsync(axisIndex, col);
                        }
                        else
                        {
                            selectedCols.Remove(col);
                            // Matches the task by parent, axis and column, so loads of other
                            // columns keep running.
                            Queue.CancelByArgs<ExportOrthologsLoadColumnTask>(
                                t => ReferenceEquals(this, t.Parent) && Equals(axisIndex, t.AxisIndex) && Equals(col, t.Column));
                        }
                    }
                }
            }   // lock SyncRoot

            if (changed)
                UpdateViews(ExportOrthologsUpdate.SelectedColumns);
        }


        /// <summary>
        /// Holds the exception from the latest failed task. LoadPreviewInitAsync clears it when the
        /// selection changes.
        /// </summary>
        public Exception Error
        {
            get
            {
                lock (SyncRoot)
                    return _error;
            }
        }


        /// <summary>
        /// A snapshot taken under the lock. Its progress is null when no full export is running.
        /// </summary>
        public FullExportStatus FullExportStatus
        {
            get
            {
                lock (SyncRoot)
                    return new FullExportStatus(_fullExportProgress, _fullExportRowCount);
            }
        }


        /// <summary>
        /// Headers and rows are built under the lock, and ToList forces the lazy ConvertPreviewRows
        /// before the lock is released. Headers are null while Axes is null, and rows are an empty
        /// list while no preview rows are loaded.
        /// </summary>
        public OrthologPreviewData GetPreviewData()
        {
            lock (SyncRoot)
            {
                IList<string> headers = GetPreviewHeaders(_selectedColumns);
                IEnumerable<IList<object>> rows = ConvertPreviewRows(_previewRows, _selectedColumns);
                return new OrthologPreviewData(headers, rows?.ToList());
            }
        }

        #endregion Public Accessors




        #region Private/Internal methods


        /// <summary>
        /// Guards every mutable field below and the Queue calls that go with them.
        /// </summary>
        private readonly object SyncRoot = new object();
        private IList<IExportOrthologsView> views;
        private SyntenyMatrixTrackSelection _selection;
        /// <summary>
        /// Number of queued tasks that have not yet finished, failed or been cancelled.
        /// DecrementBusyCount clamps it at zero.
        /// </summary>
        private int _busyCount;
        /// <summary>
        /// Its Axes stay null until the first load of available columns has reported progress.
        /// </summary>
        private ExportOrthologsColumns _availableColumns;
        /// <summary>
        /// One column collection per axis, in the same axis order as _availableColumns.
        /// </summary>
        private ExportOrthologsColumns _selectedColumns;
        private Exception _error;


        /// <summary>
        /// The total step count reported in full-export progress.
        /// </summary>
        private const int NUM_EXPORT_STEPS = 6;
        /// <summary>
        /// Passed to CalculateDnaContigs when nearby annotation spans are grouped into DNA windows
        /// to fetch.
        /// </summary>
        private const int DNA_CONTIG_LENGTH = 10000;
        private ProgressInfo _fullExportProgress;
        private int _fullExportRowCount;

        // Rows currently displayed in the head of the preview table.
        private IList<OrthologPreviewRow> _previewRows;

        // Caching ------------------

        // A temp file ot be shared by annotDnaCache.
        // File is deleted on Dispose.
        private string tempFileName;

        // Pre-spliced DNA sequence and annot, saved by unspliced DNA index into a temporary file.
        private AnnotDnaCache annotDnaCache;



        /// <summary>
        /// The task argument type for every task the controller queues. The cancellation predicates
        /// in this class compare its Parent by reference to reach only this controller's tasks.
        /// Equality and hash use Parent and Selection.
        /// </summary>
        internal class ExportOrthologsTask : IEquatable<ExportOrthologsTask>
        {
            [NotNull]
            public readonly ExportOrthologsController Parent;
            public readonly SyntenyMatrixTrackSelection Selection;

            public ExportOrthologsTask([NotNull] ExportOrthologsController parent, SyntenyMatrixTrackSelection selection)
            {
                Parent = parent;
                Selection = selection;
            }

            public bool Equals(ExportOrthologsTask other)
            {
                if (other == null) return false;
                if (ReferenceEquals(this, other)) return true;
                return Parent.Equals(other.Parent) && Selection.Equals(other.Selection);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((ExportOrthologsTask)obj);
            }

            /// <summary>
            /// Combines the two hashes with the 397 multiply-and-xor pattern, consistent with
            /// Equals.
            /// </summary>
            public override int GetHashCode() => Parent.GetHashCode() * 397 ^ Selection.GetHashCode();
        }



        /// <summary>
        /// Adds the axis index and the column to base equality. AnnotIds takes no part in Equals or
        /// GetHashCode.
        /// </summary>
        internal class ExportOrthologsLoadColumnTask : ExportOrthologsTask, IEquatable<ExportOrthologsLoadColumnTask>
        {
            public readonly int AxisIndex;
            public readonly ExportOrthologsColumn Column;
            [NotNull] public readonly ICollection<NumId> AnnotIds;

            public ExportOrthologsLoadColumnTask([NotNull] ExportOrthologsController parent, SyntenyMatrixTrackSelection selection,
                int index, ExportOrthologsColumn column, [NotNull] ICollection<NumId> annotIds) : base(parent, selection)
            {
                AxisIndex = index;
                Column = column;
                AnnotIds = annotIds;
            }

            public bool Equals(ExportOrthologsLoadColumnTask other)
            {
                if (other == null) return false;
                if (ReferenceEquals(this, other)) return true;
                return base.Equals(other) && AxisIndex == other.AxisIndex && Column.Equals(other.Column);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((ExportOrthologsLoadColumnTask)obj);
            }

            public override int GetHashCode() => (base.GetHashCode() * 397 ^ AxisIndex) * 397 ^ Column.GetHashCode();
        }



        /// <summary>
        /// Equality is the base equality only, so two full exports of the same selection compare
        /// equal whatever their columns or output path.
        /// </summary>
        internal class ExportOrthologsFullTask : ExportOrthologsTask, IEquatable<ExportOrthologsFullTask>
        {
            public readonly ExportOrthologsColumns SelectedColumns;
            public readonly string OutputFilePath;

            public ExportOrthologsFullTask([NotNull] ExportOrthologsController parent, SyntenyMatrixTrackSelection selection,
                ExportOrthologsColumns selectedColumns, string outputFilePath) : base(parent, selection)
            {
                SelectedColumns = selectedColumns;
                OutputFilePath = outputFilePath;
            }

            public bool Equals(ExportOrthologsFullTask other) => base.Equals(other);

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((ExportOrthologsFullTask)obj);
            }

            public override int GetHashCode() => base.GetHashCode() * 397;
        }




        /// <summary>
        /// Returns the distinct annotation qualifiers of the given track, in natural sort order.
        /// </summary>
        private List<string> LoadSortedQualifiers(SyntenyTrackSelection s)
        {
            // A null result from the store stays null, and BuildColumns then gives that axis only
            // the default columns.
            var qualifiers = ExportOrthologsStore.GetDistinctAnnotQualifiers(s.MapSetId, s.TrackName)
                ?.ToList();
            qualifiers?.Sort(QualaraUtil.NATURAL_STRING_COMPARER);
            return qualifiers;
        }



        /// <summary>
        /// Carries both stages of the initial load. It is first sent as the progress UserObject
        /// with PreviewRows null, then returned complete as the task result.
        /// </summary>
        private struct LoadColumnsResult
        {
            public ExportOrthologsColumns AvailableColumns;
            public IList<OrthologPreviewRow> PreviewRows;

            public LoadColumnsResult(ExportOrthologsColumns availableColumns, IList<OrthologPreviewRow> previewRows)
            {
                AvailableColumns = availableColumns;
                PreviewRows = previewRows;
            }
        }



        /// <summary>
        /// A block store keyed by the annotation's NumId, holding one serialized AnnotSeq per
        /// annotation. CreateDnaCache backs it with the temp file.
        /// </summary>
        internal class AnnotDnaCache : StreamBlockStore<NumId>
        {
            public AnnotDnaCache(Stream outputStream) : base(outputStream, 128L * 1024 * 1024, true, false, null, null, 1024L)
            {
            }


            /// <summary>
            /// The key is Annot.GeneNo. LoadSequences looks entries up by annotation ID, so a cache
            /// hit depends on GeneNo equalling that ID.
            /// </summary>
            public void SaveAnnotSeq(AnnotSeq annot)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    annot.WriteBytes(ms);
                    ms.Flush();
                    SaveBlock(annot.Annot.GeneNo, ms.ToArray());
                }
            }


            [CanBeNull]
            public AnnotSeq LoadAnnotSeq(NumId annotId)
            {
                // A null buffer means nothing is stored under this ID, which LoadSequences treats
                // as a cache miss.
                var buffer = LoadBlock(annotId);
                if (buffer == null)
                    return null;
                using (MemoryStream ms = new MemoryStream(buffer))
                {
                    AnnotSeq annot = new AnnotSeq();
                    annot.ReadBytes(ms);
                    return annot;
                }
            }
        }



        /// <summary>
        /// Holds an annotation's unspliced genomic sequence, complemented for minus-strand
        /// annotations in LoadSequences, together with its coordinates. Protein, Transcript and Cds
        /// are computed on demand from these two values, and their names match the column names
        /// that the OGNL getters evaluate.
        /// </summary>
        internal class AnnotSeq : Qualara.Cache.Object.IStreamSerializable
        {
            public string UnsplicedSeq;
            public GeneCoords Annot;


            public AnnotSeq() : this(null, null)
            {
            }


            public AnnotSeq(string unsplicedSeq, GeneCoords annot)
            {
                UnsplicedSeq = unsplicedSeq;
                Annot = annot;
            }



            /// <summary>
            /// Layout: compressed DNA, GeneNo, then the CDS start or -1, then the CDS end only when
            /// the start is not -1, then the exon count followed by start/end pairs. ReadBytes must
            /// read the fields in exactly this order.
            /// </summary>
            public void WriteBytes(Stream outputStream)
            {
                Qualara.IO.SerializationUtils.WriteCompressedDna(outputStream, UnsplicedSeq);
                Qualara.IO.SerializationUtils.WriteNumId(outputStream, Annot.GeneNo);
                // -1 marks a CDS span that is absent or not valid, so no end value is written
                // after it.
                Int32 cdsSpanCode = (Annot.CdsSpan != null && Annot.CdsSpan.IsValid) ? Annot.CdsSpan.Start : -1;
                Qualara.IO.SerializationUtils.WriteInt32(outputStream, cdsSpanCode);
                if (cdsSpanCode != -1)
                    Qualara.IO.SerializationUtils.WriteInt32(outputStream, Annot.CdsSpan?.End ?? -1);
                Qualara.IO.SerializationUtils.WriteInt32(outputStream, Annot.Exons.Count);
                foreach (Exon exon in Annot.Exons)
                {
                    Qualara.IO.SerializationUtils.WriteInt32(outputStream, exon.Start);
                    Qualara.IO.SerializationUtils.WriteInt32(outputStream, exon.End);
                }
            }




            /// <summary>
            /// Only GeneNo, the CDS span and the exons are restored. Every other GeneCoords field
            /// keeps the value a new instance starts with.
            /// </summary>
            public void ReadBytes(Stream inputStream)
            {
                UnsplicedSeq = Qualara.IO.SerializationUtils.ReadCompressedDna(inputStream);

                Annot = new GeneCoords();
                Annot.GeneNo = Qualara.IO.SerializationUtils.ReadNumId(inputStream);
                Int32 cdsSpanCode = Qualara.IO.SerializationUtils.ReadInt32(inputStream);
                if (cdsSpanCode != -1)
                    Annot.CdsSpan = new Interval(cdsSpanCode, Qualara.IO.SerializationUtils.ReadInt32(inputStream));
                Int32 exonListLength = Qualara.IO.SerializationUtils.ReadInt32(inputStream);
                Interval[] exons = new Interval[exonListLength];
                for (int i = 0; i < exonListLength; i++)
                    exons[i] = new Interval(Qualara.IO.SerializationUtils.ReadInt32(inputStream), Qualara.IO.SerializationUtils.ReadInt32(inputStream));
                Annot.AssignExons(exons);
            }


            /// <summary>
            /// Null when there is no valid CDS span. Otherwise the annotation translates the
            /// unspliced sequence.
            /// </summary>
            public string Protein =>
                (Annot?.CdsSpan == null || !Annot.CdsSpan.IsValid)
                    ? null : Annot.ToProtein(UnsplicedSeq, false);


            /// <summary>
            /// The exons spliced out of the unspliced sequence.
            /// </summary>
            public string Transcript => Annot?.SpliceSequence(UnsplicedSeq);


            /// <summary>
            /// Null without a valid CDS span. Otherwise the CDS is cut from the spliced transcript.
            /// </summary>
            public string Cds =>
                (Annot?.CdsSpan == null || !Annot.CdsSpan.IsValid)
                    ? null
                    : Annot.GetSplicedCds(Annot.SpliceSequence(UnsplicedSeq));
        }




        #region Internal stuff


        /// <summary>
        /// The work handler runs with no lock held. The progress, completion and cancel wrappers
        /// call the supplied handler under SyncRoot, combine its flags, and notify views after
        /// releasing the lock. Completion and cancellation also decrement the busy count, and
        /// errors go to HandleTaskError. The count rises only if the queue accepted the task, and
        /// Busy is signalled when it rises from zero.
        /// </summary>
        private WorkTaskInfo<TArg, TResult> EnqueueTask<TArg, TResult>(
            [NotNull] Func<TArg, ITaskStatus, TResult> workHandler,
            Func<TArg, ProgressInfo, ExportOrthologsUpdate> progressHandler,
            Func<TArg, ExportOrthologsUpdate> cancelHandler,
            [NotNull] Func<TArg, TResult, ExportOrthologsUpdate> completionHandler,
            TArg arg) where TArg : ExportOrthologsTask
        {
            WorkTaskInfo<TArg, TResult> taskInfo;
            bool becameBusy = false;
            lock (SyncRoot)
            {
                bool wasBusy = _busyCount > 0;
                taskInfo = new WorkTaskInfo<TArg, TResult>(
                    workHandler,

                    // Progress.
                    (a, p) =>
                    {
                        ExportOrthologsUpdate flags = ExportOrthologsUpdate.None;
                        // Called without a null check, unlike cancelHandler below.
                        lock (SyncRoot)
                            flags |= progressHandler(a, p);
                        UpdateViews(flags);
                    },

                    // Completion.
                    (a, r) =>
                    {
                        ExportOrthologsUpdate flags = ExportOrthologsUpdate.None;
                        lock (SyncRoot)
                        {
                            flags |= completionHandler(a, r);
                            flags |= DecrementBusyCount();
                        }
                        UpdateViews(flags);
                    },

                    HandleTaskError<TArg>,
                    null,
                    true,

                    // Cancellation.
                    a =>
                    {
                        ExportOrthologsUpdate flags = ExportOrthologsUpdate.None;
                        lock (SyncRoot)
                        {
                            if (cancelHandler != null)
                                flags |= cancelHandler(a);
                            flags |= DecrementBusyCount();
                        }
                        UpdateViews(flags);
                    });

                if (Queue.EnqueueTask(taskInfo, arg, true, null))
                {
                    _busyCount++;
                    if (_busyCount > 0 && !wasBusy)
                        becameBusy = true;
                }
            }

            // The notification is sent after the lock is released.
            if (becameBusy)
                UpdateViews(ExportOrthologsUpdate.Busy);
            return taskInfo;
        }



        /// <summary>
        /// Stores the exception for the Error property, decrements the busy count as completion
        /// would, and always signals Error.
        /// </summary>
        private void HandleTaskError<TArg>(TArg arg, Exception ex) where TArg : ExportOrthologsTask
        {
            ExportOrthologsUpdate flags = ExportOrthologsUpdate.Error;
            lock (SyncRoot)
            {
                _error = ex;
                flags |= DecrementBusyCount();
            }
            UpdateViews(flags);
        }



        /// <summary>
        /// Decrements the busy count under the lock and notifies views with the given flags plus
        /// Busy when the count reaches zero.
        /// </summary>
        private void SignalTaskDone(ExportOrthologsUpdate flags)
        {
            lock (SyncRoot)
                flags |= DecrementBusyCount();
            UpdateViews(flags);
        }



        /// <summary>
        /// The caller must hold SyncRoot. The Busy flag is returned only when the count reaches
        /// zero, and the count is clamped so extra decrements never leave it negative. Example: 2
        /// gives 1 and None. 1 gives 0 and Busy. 0 drops to -1, is reset to 0 and returns Busy,
        /// which covers tasks that finish after LoadPreviewInitAsync has reset the count.
        /// </summary>
        private ExportOrthologsUpdate DecrementBusyCount()
        {
            if (--_busyCount < 1)
            {
                _busyCount = 0;
                return ExportOrthologsUpdate.Busy;
            }
            return ExportOrthologsUpdate.None;
        }




        /// <summary>
        /// Returns at once for None. Otherwise it calls Update on each view in the current list.
        /// </summary>
        private void UpdateViews(ExportOrthologsUpdate flags)
        {
            if (flags == ExportOrthologsUpdate.None)
                return;
            foreach (IExportOrthologsView view in views)
                view.Update(flags);
        }





        /// <summary>
        /// Loads the list of available columns from the distinct annotation qualifiers of both tracks,
        /// then the preview rows.
        /// Then, starts a task for each selected column, to load its values for the preview rows.
        /// </summary>
        private void LoadPreviewInitAsync()
        {
            // The selection is copied under the lock, so the task uses the value current at reset
            // time.
            SyntenyMatrixTrackSelection selection;
            lock (SyncRoot)
            {
                // Reset the available and selected columns.
                _availableColumns = new ExportOrthologsColumns(null);
                // Two empty slots, one for X and one for Y. The progress handler later narrows
                // them to the columns that are actually available.
                _selectedColumns = new ExportOrthologsColumns(new[] {new LinkedSet<ExportOrthologsColumn>(), new LinkedSet<ExportOrthologsColumn>()});

                _error = null;
                // The count is reset because every pending task is about to be cancelled.
                // DecrementBusyCount clamps any late decrements at zero.
                _busyCount = 0;

                selection = _selection;
                _previewRows = null;
            }

            // Cancel all pending tasks.
            Queue.CancelByArgs<ExportOrthologsTask>(t => ReferenceEquals(this, t.Parent));
            // The All flag lets views clear every part of their display.
            UpdateViews(ExportOrthologsUpdate.All);

            // An empty selection stops here, after the reset.
            if (selection.IsEmpty)
                return;

            // Loads the qualifiers of X and Y in parallel. AsOrdered keeps index 0 for X and index
            // 1 for Y. The columns are published as progress, and then PREVIEW_ROW_COUNT preview
            // rows are loaded.
            EnqueueTask<ExportOrthologsTask, LoadColumnsResult>(
                (a, status) =>
                {
                    // Load the qualifiers of both tracks.
                    var qualifiers = new[] { a.Selection.X, a.Selection.Y }
                        .AsParallel().AsOrdered()
                        .Select(LoadSortedQualifiers)
                        .Cast<IList<string>>()
                        .ToList();
                    ExportOrthologsColumns availableColumns = BuildColumns(qualifiers);
                    LoadColumnsResult result = new LoadColumnsResult(availableColumns, null);

                    // Publishing the columns before the preview query lets views list them early.
                    // On cancellation the partial result without rows is returned.
                    status.Progress = new ProgressInfo(1, 2, result);
                    if (status.IsCancelled())
                        return result;

                    IList<OrthologPreviewRow> previewRows = ExportOrthologsStore.LoadPreviewRows(
                        a.Selection.X.MapSetId, a.Selection.X.TrackName,
                        a.Selection.Y.MapSetId, a.Selection.Y.TrackName,
                        PREVIEW_ROW_COUNT);
                    result.PreviewRows = previewRows;
                    return result;
                },

                (a, p) =>
                {
                    // Runs under SyncRoot. It installs the new columns and drops any selected
                    // column that is no longer available.
                    _availableColumns = ((LoadColumnsResult)p.UserObject).AvailableColumns;
                    _selectedColumns = _selectedColumns.Filter(_availableColumns);
                    return ExportOrthologsUpdate.AvailableColumns | ExportOrthologsUpdate.SelectedColumns;
                },

                null,

                (a, r) =>
                {
                    // Runs under SyncRoot. After storing the rows it queues one load per selected
                    // column per axis. LoadSingleColumnAsync re-enters the same lock.
                    _previewRows = r.PreviewRows;
                    if (_selectedColumns.Axes != null)
                    {
                        int index = 0;
                        foreach (IList<ExportOrthologsColumn> list in _selectedColumns.Axes)
                        {
                            foreach (ExportOrthologsColumn column in list)
                                LoadSingleColumnAsync(index, column);
                            index++;
                        }
                    }
                    return ExportOrthologsUpdate.PreviewRows;
                },

                new ExportOrthologsTask(this, selection));
        }



        /// <summary>
        /// Collects the distinct annotation IDs at sub-row position index across the preview rows,
        /// and queues a task that loads only this column for them. On completion the task copies
        /// the values into the matching sub-rows. Rows without that sub-row are skipped.
        /// </summary>
        private void LoadSingleColumnAsync(int index, ExportOrthologsColumn column)
        {
            lock (SyncRoot)
            {
                // Gather annot IDs for all rows of the preview.
                HashSet<NumId> annotIds = new HashSet<NumId>();
                if (_previewRows != null)
                    annotIds.AddRange(
                        _previewRows
                            .Where(r => r.SubRows != null && index < r.SubRows.Count)
                            .Select(r => r.SubRows[index].AnnotId));

                EnqueueTask<ExportOrthologsLoadColumnTask, IDictionary<NumId, IDictionary<ExportOrthologsColumn, string>>>(

                    (a, status) => LoadExtraColumnsForAnnots(a.AnnotIds, new[] { a.Column }),

                    null,

                    null,

                    (a, r) =>
                    {
                        // An empty or null result causes no view update.
                        if (r == null || r.Count == 0)
                            return ExportOrthologsUpdate.None;

                        // Walks _previewRows as it stands when the task completes, under SyncRoot.
                        foreach (OrthologPreviewRow row in _previewRows)
                        {
                            if (row.SubRows == null || a.AxisIndex >= row.SubRows.Count)
                                continue;
                            OrthologPreviewSubRow subRow = row.SubRows[a.AxisIndex];

                            if (r.TryGetValue(subRow.AnnotId, out IDictionary<ExportOrthologsColumn, string> colValues))
                                foreach (var kvp in colValues)
                                    subRow.ColumnValues[kvp.Key.Name] = kvp.Value;
                        }

                        return ExportOrthologsUpdate.PreviewRows;
                    },

                    new ExportOrthologsLoadColumnTask(this, _selection, index, column, annotIds));
            }
        }


        /// <summary>
        /// Returns annotation ID mapped to column mapped to value string. Sequence columns and
        /// qualifier columns are loaded separately, in parallel when both kinds are present. Basic
        /// columns are skipped, since ConvertPreviewRows reads them from the sub-rows. The factory
        /// supplies an empty inner dictionary for an annotation seen for the first time.
        /// </summary>
        private IDictionary<NumId, IDictionary<ExportOrthologsColumn, string>> LoadExtraColumnsForAnnots(ICollection<NumId> annotIds,
            IList<ExportOrthologsColumn> columns)
        {
            var resultsByAnnot = new SafeDictionary<NumId, IDictionary<ExportOrthologsColumn, string>>(() => new Dictionary<ExportOrthologsColumn, string>());

            // We divide the columns into two categories: quliafiers and sequence columns (CDS, protein and transcript columns).
            List<ExportOrthologsColumn> seqColumns = new List<ExportOrthologsColumn>();
            List<ExportOrthologsColumn> qualColumns = new List<ExportOrthologsColumn>();
            foreach (ExportOrthologsColumn column in columns)
            {
                ExportOrthologsColumn.ColumnKind columnKind = column.Kind;
                // ColumnKind is tested as flags. Sequence kinds take priority, and basic
                // qualifiers match neither group, so they are not loaded here.
                if ((columnKind & (ExportOrthologsColumn.ColumnKind.Dna | ExportOrthologsColumn.ColumnKind.Protein)) != 0)
                    seqColumns.Add(column);
                else if ((columnKind & ExportOrthologsColumn.ColumnKind.Qualifier) != 0)
                    qualColumns.Add(column);
            }

            // If we have at least one of each, load the two categories in parallel.
            if (seqColumns.Count > 0 && qualColumns.Count > 0)
            {
                // Qualifiers are loaded on another task into their own dictionary, so the two
                // loaders never write the same dictionary at once. Result then waits for the task
                // and surfaces its failure as an AggregateException.
                var qualTask = Task.Factory.StartNew(() =>
                {
                    SafeDictionary<NumId, IDictionary<ExportOrthologsColumn, string>> qualResultsByAnnot =
                        new SafeDictionary<NumId, IDictionary<ExportOrthologsColumn, string>>(() =>
                            new Dictionary<ExportOrthologsColumn, string>());
                    LoadQualifiers(qualResultsByAnnot, annotIds, qualColumns);
                    return qualResultsByAnnot;
                });

                LoadSequences(resultsByAnnot, annotIds, seqColumns);

                // Merges per annotation. The two groups hold different columns, so their inner
                // keys do not clash.
                foreach (var kvp in qualTask.Result)
                    resultsByAnnot[kvp.Key].AddRange(kvp.Value);
            }

            // No column of one type; just load the other.
            else if (seqColumns.Count > 0)
                LoadSequences(resultsByAnnot, annotIds, seqColumns);
            else if (qualColumns.Count > 0)
                LoadQualifiers(resultsByAnnot, annotIds, qualColumns);

            return resultsByAnnot;
        }



        /// <summary>
        /// Runs one store query per qualifier column, in parallel when there is more than one. An
        /// empty or null answer becomes a default pair whose Value is null and is skipped. The
        /// foreach consumes the query on the calling thread, so all writes into resultsByAnnot
        /// happen there.
        /// </summary>
        private void LoadQualifiers(SafeDictionary<NumId, IDictionary<ExportOrthologsColumn, string>> resultsByAnnot,
            ICollection<NumId> annotIds, IList<ExportOrthologsColumn> qualColumns)
        {
            IEnumerable<KeyValuePair<ExportOrthologsColumn, IDictionary<NumId, string>>> subResults =
                (qualColumns.Count <= 1 ? (IEnumerable<ExportOrthologsColumn>)qualColumns : qualColumns.AsParallel())
                .Select(q =>
                {
                    var values = ExportOrthologsStore.GetQualifierSampleValuesForList(annotIds, q.Name);
                    return values == null || values.Count == 0
                        ? default(KeyValuePair<ExportOrthologsColumn, IDictionary<NumId, string>>)
                        : new KeyValuePair<ExportOrthologsColumn, IDictionary<NumId, string>>(q, values);
                });
            foreach (var result in subResults)
            {
                if (result.Value != null)
                    foreach (var kvp in result.Value)
                        resultsByAnnot[kvp.Key][result.Key] = kvp.Value;
            }
        }





        /// <summary>
        /// Cached AnnotSeqs are read first. For cache misses, coordinates come from the store, the
        /// DNA is fetched contig by contig for each genome DNA ID, and each annotation lying wholly
        /// inside a contig gets its unspliced sequence. Newly built entries are cached, and then
        /// each sequence column is evaluated for every requested annotation.
        /// </summary>
        private void LoadSequences(
            SafeDictionary<NumId, IDictionary<ExportOrthologsColumn, string>> resultsByAnnot,
            ICollection<NumId> annotIds, IList<ExportOrthologsColumn> seqColumns)
        {
            // We distinguish between cached and new AnnotSeqs so that only the new ones are saved to the cache.
            var annotSeqs = new Dictionary<NumId, AnnotSeq>();
            // The cache is created on first use and then shared by every task.
            AnnotDnaCache dnaCache = CreateDnaCache();

            MultiDictionary<NumId, GeneCoords> annotsByAnnotDnaId = new MultiDictionary<NumId, GeneCoords>();
            HashSet<NumId> missingAnnotIds = new HashSet<NumId>();
            // The cache is read under SyncRoot because other tasks and Dispose use it too.
            lock (SyncRoot)
            {
                foreach (NumId annotId in annotIds)
                {
                    AnnotSeq annot = dnaCache.LoadAnnotSeq(annotId);
                    if (annot == null)
                        missingAnnotIds.Add(annotId);
                    else
                        annotSeqs[annotId] = annot;
                }
            }

            if (missingAnnotIds.Count > 0)
            {
                // An annotation the store does not return gets no sequence values.
                var missingAnnots = ExportOrthologsStore.LoadAnnots(missingAnnotIds);
                if (missingAnnots != null)
                    foreach (GeneCoords annot in missingAnnots)
                        annotsByAnnotDnaId.Add(annot.GenomeDnaId, annot);
            }

            var newAnnotseqs = new List<AnnotSeq>();
            foreach (var kvp in annotsByAnnotDnaId)
            {
                NumId annotDnaId = kvp.Key;
                var annots = kvp.Value.ToList();
                // Sorting by left edge lets the loop below stop at the first annotation that
                // starts past the contig.
                annots.Sort((x, y) => x.Span.Left.CompareTo(y.Span.Left));
                // The spans and DNA_CONTIG_LENGTH are passed on, and the returned intervals are
                // then ordered by left edge.
                var contigs = WwwBlastDbExporter.CalculateDnaContigs(annots.Select(a => a.Span), DNA_CONTIG_LENGTH);
                contigs.Sort((x, y) => x.Left - y.Left);

                foreach (Interval contig in contigs)
                {
                    // A negative contig start is clamped to 0 before fetching.
                    if (contig.Start < 0)
                        contig.Start = 0;
                    SequenceFragment dnaContig = SequenceStore.GetSequenceFragment(annotDnaId, contig);
                    // A fetch error is rethrown with the innermost exception's message, so the
                    // task fails.
                    if (dnaContig.Exception != null)
                    {
                        Exception inner = dnaContig.Exception.GetInnerMostException();
                        throw new QualaraException(inner.FullMessage(), inner);
                    }
                    var dna = dnaContig.Sequence;
                    if (dna == null)
                        throw new QualaraException($"Cannot read sequence at genome_dna_id {annotDnaId}, span {contig}");

                    // Extract annot sequences.
                    foreach (GeneCoords annot in annots)
                    {
                        // The forward-oriented span is used for the containment test and the
                        // substring offset.
                        Interval span = annot.Span.ToOri(ORI.DIR);

                        // This and following annots are outside this contig. Maybe they are covered by the following contig.
                        if (annot.Span.Left > contig.Right)
                            break;

                        // An annotation that only partly overlaps this contig is skipped here.
                        if (contig.Contains(span))
                        {
                            // The offset is taken relative to the contig start. Example: contig
                            // Start 1000 and span Start 1250 with Length 300 give Substring(250,
                            // 300).
                            var unsplicedSeq = dna.Substring(span.Start - contig.Start, span.Length);
                            // Minus-strand annotations are passed through Dna.Complement before
                            // being cached.
                            if (!annot.Span.IsDir)
                                unsplicedSeq = Dna.Complement(unsplicedSeq);

                            // Cache the sequence.
                            AnnotSeq annotSeq;
                            // Keyed by GeneNo, which the later lookup by annotId must match.
                            annotSeqs[annot.GeneNo] = annotSeq = new AnnotSeq(unsplicedSeq, annot);
                            newAnnotseqs.Add(annotSeq);
                        }
                    }
                }
            }


            if (annotSeqs.Count > 0)
                lock (SyncRoot)
                {
                    // Only sequences built in this call are written. Entries read from the cache
                    // are not saved again.
                    foreach (AnnotSeq annotSeq in newAnnotseqs)
                        dnaCache.SaveAnnotSeq(annotSeq);
                }


            // Calculate the required sequence columns, translating the column names into OGNL getters for AnnotSeq properties.
            var getters = seqColumns.Select(c => new OgnlExpression(typeof(AnnotSeq), c.Name)).ToList();
            // Each column Name is evaluated as an OGNL expression on the AnnotSeq. Example: "Cds"
            // reads its Cds property.
            foreach (var annotId in annotIds)
            {
                var colValues = resultsByAnnot[annotId];
                // Indexing creates the entry for every annotation. An annotation without a
                // sequence gets no values for the sequence columns.
                if (annotSeqs.TryGetValue(annotId, out AnnotSeq annot))
                    for (int i = 0; i < seqColumns.Count; i++)
                        colValues[seqColumns[i]] = getters[i].Get(annot)?.ToString();
            }
        }



        /// <summary>
        /// Creates one cache per controller, backed by a new temp file opened read-write with no
        /// sharing. The lock ensures that concurrent tasks get the same instance.
        /// </summary>
        private AnnotDnaCache CreateDnaCache()
        {
            lock (SyncRoot)
            {
                if (annotDnaCache == null)
                {
                    tempFileName = Path.GetTempFileName();    // Scratch, deleted on Dispose.
                    annotDnaCache = new AnnotDnaCache(File.Open(tempFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));
                }

                return annotDnaCache;
            }
        }


        /// <summary>
        /// Each axis gets DEFAULT_COLUMNS followed by one Qualifier column per name, in the order
        /// given. A null list gives the defaults only. Example: X qualifiers ["name", "note"] give
        /// 8 default columns plus 2, so 10 columns. The default column objects are shared by all
        /// axes.
        /// </summary>
        private ExportOrthologsColumns BuildColumns(IList<IList<string>> qualifiers)
        {
            var axes = new IList<ExportOrthologsColumn>[qualifiers.Count];
            for (int i = 0; i < qualifiers.Count; i++)
            {
                List<ExportOrthologsColumn> axisColumns = new List<ExportOrthologsColumn>();
                axes[i] = axisColumns;

                axisColumns.AddRange(DEFAULT_COLUMNS);

                IList<string> q = qualifiers[i];
                if (q != null)
                    foreach (string qual in q)
                        axisColumns.Add(new ExportOrthologsColumn(qual, ExportOrthologsColumn.ColumnKind.Qualifier));
            }

            return new ExportOrthologsColumns(axes);
        }




        /// <summary>
        /// Returns the preview column headers for the given collection of selected columns.
        /// </summary>
        private static IList<string> GetPreviewHeaders(ExportOrthologsColumns selectedColumns)
        {
            // Returns null headers when no axes exist.
            if (selectedColumns.Axes == null)
                return null;

            List<string> headers = new List<string>();
            int axisIndex = 0;
            // Each selected column is captioned with its axis prefix, so the headers line up with
            // the cells that ConvertPreviewRows emits per row.
            foreach (IList<ExportOrthologsColumn> axisColList in selectedColumns.Axes)
            {
                if (axisColList != null)
                    headers.AddRange(axisColList.Select(c => GetColumnCaption(axisIndex, c)));
                axisIndex++;
            }

            return headers;
        }



        /// <summary>
        /// Converts the collection of preview rows into a collection of IList&lt;object&gt; that
        /// carry details "per column".
        /// </summary>
        private static IEnumerable<IList<object>> ConvertPreviewRows(IEnumerable<OrthologPreviewRow> rows, ExportOrthologsColumns selectedColumns)
        {
            // A lazy iterator that yields nothing for null rows or null Axes. Each row gets one
            // cell per selected column, axis by axis. Basic columns read sub-row fields directly,
            // and every other column is looked up in ColumnValues by Name. A value not loaded yet
            // gives a null cell.
            if (rows != null)
            {
                if (selectedColumns.Axes == null)
                    yield break;
                foreach (OrthologPreviewRow row in rows)
                {
                    List<object> newRow = new List<object>();
                    int axisIndex = 0;
                    foreach (IList<ExportOrthologsColumn> axisColList in selectedColumns.Axes)
                    {
                        if (axisColList != null)
                        {
                            foreach (ExportOrthologsColumn column in axisColList)
                            {
                                Func<OrthologPreviewSubRow, object> valueSupplier;
                                switch (column.Name)
                                {
                                    case ANNOT_ID_COLUMN:
                                        valueSupplier = r => r.AnnotId;
                                        break;
                                    case MAP_SET_NAME_COLUMN:
                                        valueSupplier = r => r.MapSetName;
                                        break;
                                    case MAP_NAME_COLUMN:
                                        valueSupplier = r => r.MapName;
                                        break;
                                    case START_COLUMN:
                                        // The stored coordinates are shifted by one to give the
                                        // 1-based form described on START_COLUMN. Example: a
                                        // stored Start of 0 is shown as "1".
                                        valueSupplier = r => (r.Start + 1).ToString();
                                        break;
                                    case END_COLUMN:
                                        valueSupplier = r => (r.End + 1).ToString();
                                        break;
                                    default:
                                        valueSupplier = r =>
                                        {
                                            object value = null;
                                            // A missing ColumnValues dictionary or a missing key
                                            // gives null.
                                            return r.ColumnValues?.TryGetValue(column.Name, out value) == true ? value : null;
                                        };
                                        break;
                                }

                                // A row lacking this axis's sub-row still gets a null cell, which
                                // keeps the row as wide as the headers.
                                if (row.SubRows != null && axisIndex < row.SubRows.Count)
                                {
                                    OrthologPreviewSubRow subRow = row.SubRows[axisIndex];
                                    newRow.Add(valueSupplier(subRow));
                                }
                                else
                                    newRow.Add(null);
                            }
                            axisIndex++;
                        }

                    }

                    yield return newRow;
                }
            }
        }




        /// <summary>
        /// Axis 0 is prefixed "X", axis 1 "Y", and any other axis its number. Example: axis 1 with
        /// label "Map" gives "Y Map", and axis 2 gives "2 Map".
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string GetColumnCaption(int axisIndex, ExportOrthologsColumn column)
        {
            string prefix;
            switch (axisIndex)
            {
                case 0:
                    prefix = "X";
                    break;
                case 1:
                    prefix = "Y";
                    break;
                default:
                    prefix = axisIndex.ToString();
                    break;
            }
            return prefix + " " + column.Label;
        }
        #endregion Internal stuff

        #endregion Private/Internal methods
    }
}
