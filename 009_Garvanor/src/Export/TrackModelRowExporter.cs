using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Threading;
using NorveRel.Export;
using JetBrains.Annotations;
using Garvanor.Tracks;


namespace Garvanor.Export
{
    /// <summary>
    /// Base exporter that serves columns from the loaded track where it can and sends the remaining
    /// columns to the database exporter, joining the two on the primary key.
    /// </summary>
    public abstract class TrackModelRowExporter<T> : ITrackModelRowExporter where T : TrackModel
    {

        #region exporting rows
        public IEnumerable<ExportRow> GetRows(IExportRequest request, ICancellableTask status = null)
        {
            // try to use the local row exporter.  Otherwise use the model exporter
            if (request.ExportSourceInfo.SourceType != ExportSourceType.SINGLE_TRACK || !trackModel.IsLoaded || !CanExportRows())
                return TrackIdValid ? exporter.GetRows(request, status) : null;

            var primaryKeyColumn = GetPrimaryKeyColumn();

            // all the columns that I have locally
            var localModelColumns = GetLocalColumns();
            // only primary key, no local model columns available - use export's exporter
            if (localModelColumns == null || localModelColumns.Count == 0)
                return TrackIdValid ? exporter.GetRows(request, status) : null;

            // compile the list of required columns - anything other than the primary key is required
            var regularRequestedColumns = new List<IExportDataColumn>();
            var modelRequestedColumns = new List<IExportDataColumn>();
            // if request is limited to just the primary key
            if (request.Columns.Count == 1 && request.Columns[0].Equals(primaryKeyColumn))
                return GetLocalRows(request, status);

            // The primary key is left out of both lists and is prepended to each request below, so
            // both row sets carry the key used for merging.
            foreach (var c in request.Columns)
                if (!c.Equals(primaryKeyColumn))
                    if (localModelColumns.Contains(c))
                        modelRequestedColumns.Add(c);
                    else 
                        regularRequestedColumns.Add(c);

            // A request served by one side alone is passed on whole, so its columns keep the requested order.
            if (modelRequestedColumns.Count == 0 || !TrackIdValid && regularRequestedColumns.Count > 0)
                return TrackIdValid ? exporter.GetRows(request, status) : null;
            if (regularRequestedColumns.Count == 0)
                return GetLocalRows(request, status);

            var modelCancellableTask = new SimpleCancellableTask();
            var regularCancellableTask = new SimpleCancellableTask();
            SimpleCancellableTaskAggregator allCancellableTasks = null;
            if (status != null)
            {
                if (status.IsCancelled())
                    return null;
                // The caller's status is combined with the two child tasks through the aggregator.
                allCancellableTasks = new SimpleCancellableTaskAggregator(status, new[] {modelCancellableTask, regularCancellableTask});
            }

            IEnumerable<ExportRow> modelExportedRows = null;
            IEnumerable<ExportRow> regularExportedRows = null;
            if (modelRequestedColumns.Count > 0)
            {
                modelRequestedColumns.Insert(0, primaryKeyColumn);
                var modelRequest = request.ReplaceColumns(modelRequestedColumns);
                modelExportedRows = GetLocalRows(modelRequest, modelCancellableTask);
            }

            // Non-local columns are only requested when the track has a valid id; otherwise the
            // request has already been answered above.
            if (regularRequestedColumns.Count > 0 && TrackIdValid)
            {
                regularRequestedColumns.Insert(0, primaryKeyColumn);
                var regularRequest = request.ReplaceColumns(regularRequestedColumns);
                regularExportedRows = exporter.GetRows(regularRequest, regularCancellableTask);
            }

            if (allCancellableTasks != null && allCancellableTasks.IsCancelled())
                return null;

            // if one of export requests isn't successful, return the other
            if (regularExportedRows == null)
                return modelExportedRows;
            if (modelExportedRows == null)
                return regularExportedRows;

            // The merge relies on both row sets being ordered by primary key.
            var mergedRows = RowBuffer.MergeOrderedRows(modelRequestedColumns, modelExportedRows, regularRequestedColumns,
                regularExportedRows, out var mergedColumns, primaryKeyColumn);

            var mergedContext = new ExportContext(mergedColumns);
            // Merged columns are read back by column identity in the order of the original
            // request.
            return ReorderMergedRowColumns(mergedRows.Select(mr => mergedContext.WrapRow(mr)), request.Columns);

        }

        private static IEnumerable<ExportRow> ReorderMergedRowColumns(IEnumerable<IIndexedRow> mergedRows, IList<IExportDataColumn> originalRequestColumns)
        {
            return mergedRows.Select(row =>
            {
                return new ExportRow
                {
                    ColumnValues = originalRequestColumns.Select(column => row[column]).ToList()
                };
            });
        }
        #endregion

        #region identifier resolution
        // resolves a set of names into ids, and returns a dictionary of names to ids
        // if the ticker is cancelled during this process, this method returns null
        public virtual ICollection<KeyValuePair<string, object>> ResolveIds(ICollection<string> names, ICancellableTask status = null)
        {
            if (trackModel == null)
                throw new InvalidOperationException("TrackModel has not yet been assigned.");
            if (trackModel.IsLoaded)
            {
                // try to resolve on our own first - if someone provided a map name, we can't do that without looking it up ourselves
                var resolved = ResolveIds(names, status, out var missingNames);
                // Names the local model cannot resolve are looked up in the database.
                var dbResolved = missingNames != null && missingNames.Count > 0 && (status == null || !status.IsCancelled())
                    ? exporter.ResolveIds(missingNames) : null;
                // If nothing resolves, the result is an empty list, not null.
                if ((resolved == null || resolved.Count == 0) && dbResolved == null)
                    return new List<KeyValuePair<string, object>>();
                var newNames = new List<RowExporter.ResolvedNameData>(resolved ?? new List<RowExporter.ResolvedNameData>());
                // Local results are ordered by their sort key and not by the input order of the names;
                // names resolved from the database follow them.
                newNames.Sort((obj1, obj2) => obj1.SortKey.CompareTo(obj2.SortKey));
                return newNames.Select(obj => new KeyValuePair<string, object>(obj.Name, obj.ResolvedId))
                    .Concat(dbResolved ?? Enumerable.Empty<KeyValuePair<string, object>>()).ToList();
            }
            if (status != null && status.IsCancelled())
                return null;
            // When the track is not yet loaded, all names are looked up in the database.
            return exporter.ResolveIds(names);
        }
        protected abstract int CountRows([NotNull] IExportRequest exportRequest, [CanBeNull] IntervalD mapRegion, ICancellableTask status = null);
        protected abstract ICollection<RowExporter.ResolvedNameData> ResolveIds(ICollection<string> names, ICancellableTask status, out ICollection<string> missingNames);
        #endregion

        #region columns
        public ICollection<IExportDataColumn> GetFixedColumns(IExportSourceInfo sourceInfo)
        {
            if (trackModel == null)
                throw new InvalidOperationException("TrackModel has not yet been assigned.");
            return exporter.GetFixedColumns(sourceInfo);
        }
        public IExportDataColumn GetMappingColumn()
        {
            return exporter.GetMappingColumn();
        }
        public virtual ICollection<IExportDataColumn> GetDynamicColumns(IExportRequest request, ICancellableTask status = null)
        {
            if (trackModel == null)
                throw new InvalidOperationException("TrackModel has not yet been assigned.");
            return exporter.GetDynamicColumns(request, status);
        }
        #endregion
        public int CountRows(IExportRequest request, ICancellableTask status = null)
        {
            if (trackModel == null)
                throw new InvalidOperationException("TrackModel has not yet been assigned.");
            if (request.ExportSourceInfo.SourceType == ExportSourceType.SINGLE_TRACK && trackModel.IsLoaded)
            {
                return CountRows(request, request.ExportSourceInfo.MapRegion, status);
            }
            return TrackIdValid ? exporter.CountRows(request, status) : 0;
        }

        /// <summary>
        /// A missing track id counts as invalid.
        /// </summary>
        protected bool TrackIdValid => (trackModel.TrackId ?? NumId.INVALID_ID).IsValid;

        public IExportDataColumn GetPrimaryKeyColumn()
        {
            return exporter.GetPrimaryKeyColumn();
        }

        #region implementation

        public virtual TrackModel TrackModel
        {
            // A model that is not a T is stored as null, and the later assignment checks then
            // throw.
            set => trackModel = value as T;
        }

        protected abstract bool CanExportRows();

        public IList<IExportDataColumn> GetAllInternalColumns()
        {
            return exporter.GetAllInternalColumns();
        }

        protected abstract ICollection<IExportDataColumn> GetLocalColumns();

        protected abstract IComparable GetRowId(IIndexedRow row);

        protected abstract IEnumerable<ExportRow> GetLocalRows(IExportRequest request, ICancellableTask status = null);

        protected T trackModel;
        protected IRowExporter exporter;

        public virtual IRowExporter Exporter
        {
            set => exporter = value;
        }

        public IQualaraDbFactory QualaraDbFactory { get; set; }

        #endregion
        public virtual void Dispose()
        { }
    }
}
