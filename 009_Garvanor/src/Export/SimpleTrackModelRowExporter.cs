/*
 * Serves export rows for one track from an in-memory list of its elements, which subclasses supply
 * along with each element's interval, key, id, name and column extractors. Setting TrackModel
 * registers a load callback that swaps in the element list and sorts it by the primary key
 * column's extracted value. GetModelsWithinRange walks that list under syncRoot, keeping elements
 * that touch the search interval and fall within the requested key range. Row export, row counting
 * and name resolution all read elements through that walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Threading;
using NorveRel.Export;
using JetBrains.Annotations;
using Qualara.Db;
using NorveRel.CommonModels;
using Garvanor.Tracks;


namespace Garvanor.Export
{
    public class SimpleTrackModelRowExporter<T, TModel> : TrackModelRowExporter<T> where T : TrackModel
    {
        /// <summary>
        /// Cancellation is polled once per this many elements or names, not on every step.
        /// </summary>
        private const int CHECK_STATUS_RECORDS = 50;

        #region variables

        // guards lists of elements in the track model (road intersections, postmiles, etc.)
        private readonly object syncRoot = new object();
        // list of track elements (e.g., road intersections)
        private IList<TModel> trackModelElements;
        // lists the available columns on which to export and how to calculate from a TModel a cell value for them
        private readonly IDictionary<IExportDataColumn, Func<TrackModel, TModel, object>> columnValueExtractors;
        // lists the dependency columns for extraction of dependent values for the columns above
        private readonly IDictionary<IExportDataColumn, string> dependentColumnValueExtractors;

        private readonly IComparer<TModel> modelComparer;
        #endregion

        #region ctor

        /// <summary>
        /// Defaults go in before subclass extractors. GetColumnValueExtractors is a virtual call
        /// made from this constructor, so it runs before any subclass constructor body and must not
        /// rely on state that body sets.
        /// </summary>
        public SimpleTrackModelRowExporter()
        {
            // The factory passed to the dictionary builds an extractor that returns null for any
            // track and element.
            columnValueExtractors = new SafeDictionary<IExportDataColumn, Func<TrackModel, TModel, object>>(() => (t, e) => null);
            columnValueExtractors.AddRange(GetDefaultColumnValueExtractors());
            columnValueExtractors.AddRange(GetColumnValueExtractors());
        }
        #endregion

        #region public

        /// <summary>
        /// Only the setter is overridden; once the base stores the model, the element list is
        /// rebuilt when that model finishes loading.
        /// </summary>
        public override TrackModel TrackModel
        {
            set
            {
                base.TrackModel = value;
                OnTrackModelSet();
            }
        }

        #endregion

        protected override int CountRows([NotNull] IExportRequest request, [CanBeNull] IntervalD mapRegion, ICancellableTask status = null)
        {
            // Counts every element touching the region with no key bounds; the status is not
            // passed on, so counting cannot be cancelled.
            return GetModelsWithinRange(GetSearchInterval(mapRegion), null, true, null, true, int.MaxValue).ToList().Count;
        }

        /// <summary>
        /// Bounds are optional: a null region means the whole map, and a null start or end id
        /// leaves that side open. The lock is held for the whole enumeration, until it ends or the
        /// enumerator is disposed.
        /// </summary>
        protected IEnumerable<TModel> GetModelsWithinRange(IntervalD mapRegion = null, CompositeExportRowKey startId = null, bool startIdInclusive = true, CompositeExportRowKey endId = null, bool isEndIdInclusive = true, int numberOfElemsToTake = int.MaxValue, ICancellableTask status = null)
        {
            var searchInterval = GetSearchInterval(mapRegion);
            var count = 0;
            lock (syncRoot)
            {
                for (var idx = 0; idx < trackModelElements.Count; ++idx)
                {
                    // Polls at idx 0, 50, 100 and so on; a cancelled walk just ends early and
                    // returns no error.
                    if (status != null && idx % CHECK_STATUS_RECORDS == 0 && status.IsCancelled())
                        yield break;

                    if (!GetInterval(trackModelElements[idx]).Touches(searchInterval)) continue;

                    var key = GetElementKey(trackModelElements[idx], trackModel);
                    if (startId != null)
                    {
                        var cmp = key.CompareTo(startId);
                        // With start key 10 exclusive, keys 9 and 10 are skipped and 11 is kept;
                        // with it inclusive, 10 is kept too.
                        if (cmp < 0 || (cmp == 0 && !startIdInclusive)) continue;
                    }
                    if (endId != null)
                    {
                        var cmp = key.CompareTo(endId);
                        // The walk stops at the first key past the end, not just skipping it, so
                        // elements after that point in list order are never reached.
                        if (cmp > 0 || (cmp == 0 && !isEndIdInclusive))
                            yield break;
                    }
                    yield return trackModelElements[idx];
                    // The counter only counts yielded elements, so with numberOfElemsToTake of 3
                    // the walk ends right after the third match.
                    if (++count >= numberOfElemsToTake)
                        yield break;
                }
            }
        }

        protected IDictionary<IExportDataColumn, Func<TrackModel, TModel, object>> GetDefaultColumnValueExtractors()
        {
            return new Dictionary<IExportDataColumn, Func<TrackModel, TModel, object>>
            {
                {RowExporter.MAP_NAME_FIELD, (tm, e) => tm.MapModel.MapItem.MapName},
                {RowExporter.MAPSET_NAME_FIELD, (tm, e) => tm.MapModel.MapItem.MapName},
                {RowExporter.TRACK_NAME_FIELD, (tm, e) => tm.Name},
            };
        }

        /// <summary>
        /// Builds id and lowercased-name lookups from all elements in the full map range, then
        /// matches each requested name against both.
        /// </summary>
        protected override ICollection<RowExporter.ResolvedNameData> ResolveIds(ICollection<string> names, ICancellableTask status, out ICollection<string> missingNames)
        {
            missingNames = new List<string>();

            // If two elements share an id, the later one in list order wins.
            var ids = new Dictionary<NumId, CompositeExportRowKey>();
            var mapNameToData = new Dictionary<string, RowExporter.ResolvedNameData>();
            var searchInterval = GetSearchInterval(null);
            foreach (var elem in GetModelsWithinRange(searchInterval, null, true, null, true, int.MaxValue, status))
            {
                var elemId = GetElementId(elem);
                var elemKey = GetElementKey(elem, trackModel);
                ids[elemId] = elemKey;
                var lower = GetName(elem)?.ToLower();
                // An element without a name (genes carry none on their track) resolves by its id
                // alone. A later element of the same name in any case, such as a marker mapped
                // twice, takes the place of the earlier one.
                if (lower != null)
                    mapNameToData[lower] = new RowExporter.ResolvedNameData(lower, elemKey, elemId);
            }
            // A walk cut short by cancellation yields a null result, not a partial one.
            if (status != null && status.IsCancelled())
                return null;

            var resolved = new List<RowExporter.ResolvedNameData>();
            int checkStatusCount = 0;
            NumId numId = default;
            foreach (var name in names)
            {
                var found = false;
                // A numeric id counts only if some element has that id; it resolves under the
                // name as given, with that element's key.
                if (NumId.TryParse(name, out numId))
                    if (ids.ContainsKey(numId))
                    {
                        // The same name can also match an element name below, and then it is
                        // resolved twice.
                        resolved.Add(new RowExporter.ResolvedNameData(name, ids[numId], numId));
                        found = true;
                    }
                var nameLower = name.ToLower();
                if (mapNameToData.TryGetValue(nameLower, out var nameData))
                {
                    resolved.Add(nameData);
                    found = true;
                }

                if (!found)
                    missingNames.Add(name);

                // The counter is post-incremented, so names 1, 51, 101 and so on trigger the poll.
                if (status != null)
                    if (checkStatusCount++ % CHECK_STATUS_RECORDS == 0 && status.IsCancelled())
                        return null;
            }
            return resolved;
        }

        protected override bool CanExportRows()
        {
            return DoCanExportRows();
        }

        /// <summary>
        /// Subclasses override this to turn off local export, which makes the base class send
        /// requests to its database exporter.
        /// </summary>
        protected virtual bool DoCanExportRows()
        {
            return true;
        }

        protected override ICollection<IExportDataColumn> GetLocalColumns()
        {
            // A fresh list, so callers cannot change the extractor table through it.
            return new List<IExportDataColumn>(columnValueExtractors.Keys);
        }

        protected override IComparable GetRowId(IIndexedRow row)
        {
            // A primary key value that is not IComparable yields null.
            return row[GetPrimaryKeyColumn()] as IComparable;
        }

        /// <summary>
        /// Values are filled in the request's column order, one extractor call per column per
        /// element.
        /// </summary>
        protected override IEnumerable<ExportRow> GetLocalRows(IExportRequest request, ICancellableTask status = null)
        {
            var interval = GetSearchInterval(request.ExportSourceInfo.MapRegion);

            var trackElements = GetModelsWithinRange(interval, request.StartId, request.IsStartIdInclusive, request.EndId, request.IsEndIdInclusive);

            foreach (var e in trackElements)
            {
                var values = new List<object>();
                foreach (var column in request.Columns)
                    values.Add(columnValueExtractors[column](trackModel, e));

                yield return new ExportRow {ColumnValues = values};
            }
        }

        #region overriding REST methods

        /// <summary>
        /// Subclasses supply the elements; the list is sorted in place after loading.
        /// </summary>
        protected virtual IList<TModel> GetTrackElements()
        {
            return null;
        }

        /// <summary>
        /// Interval used to test an element against the search region.
        /// </summary>
        protected virtual IntervalD GetInterval(TModel model)
        {
            return null;
        }

        protected virtual IDictionary<IExportDataColumn, Func<TrackModel, TModel, object>> GetColumnValueExtractors()
        {
            return null;
        }

        protected virtual NumId GetElementId(TModel model)
        {
            return NumId.INVALID_ID;
        }

        /// <summary>
        /// Key compared with the request's start and end ids.
        /// </summary>
        protected virtual CompositeExportRowKey GetElementKey(TModel element, TrackModel model)
        {
            return null;
        }

        /// <summary>
        /// A null name keeps the element out of name lookup, leaving it resolvable by id only.
        /// </summary>
        protected virtual string GetName(TModel model)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// A null interval becomes the map's full span from MinCoord to MaxCoord.
        /// </summary>
        private IntervalD GetSearchInterval(IntervalD searchInterval = null)
        {
            lock (syncRoot)
            {
                return searchInterval ?? new IntervalD(trackModel.MapModel.MinCoord, trackModel.MapModel.MaxCoord);
            }
        }
        /// <summary>
        /// The swap and sort run under syncRoot, so a walk in progress finishes over the old list
        /// before the new one replaces it.
        /// </summary>
        protected void OnTrackModelSet()
        {
            trackModel.WhenLoaded((sender, args) =>
            {
                lock (syncRoot)
                {
                    trackModelElements = GetTrackElements();
                    SortElements(trackModelElements);
                }
            });
        }

        /// <summary>
        /// Sorts by the primary key column's value as produced by the extractor table, not by
        /// GetElementKey.
        /// </summary>
        protected void SortElements(IList<TModel> elems)
        {
            Func<TrackModel, TModel, IComparable> primaryKeyColExtractor = (tModel, model) => columnValueExtractors[GetPrimaryKeyColumn()](tModel, model) as IComparable;
            elems.Sort(new ModelComparer(trackModel, primaryKeyColExtractor));
        }

        /// <summary>
        /// Null elements sort before all others, and two nulls compare equal.
        /// </summary>
        private class ModelComparer : IComparer<TModel>
        {
            public readonly TrackModel TrackModel;
            public readonly Func<TrackModel, TModel, IComparable> PrimaryKeyColumnExtractor;

            public ModelComparer(TrackModel trackModel, Func<TrackModel, TModel, IComparable> primaryKeyColumnExtractor)
            {
                TrackModel = trackModel;
                PrimaryKeyColumnExtractor = primaryKeyColumnExtractor;
            }

            public int Compare(TModel x, TModel y)
            {
                if (ReferenceEquals(x, null)) return ReferenceEquals(y, null) ? 0 : -1;
                if (ReferenceEquals(y, null)) return 1;
                var thisId = PrimaryKeyColumnExtractor(TrackModel, x);
                var otherId = PrimaryKeyColumnExtractor(TrackModel, y);
                return thisId.CompareTo(otherId);
            }
        }

        #region dependent column extraction

        /// <summary>
        /// Describes a column whose value is computed from an element together with the values of
        /// other columns, passed to ColumnValueExtractor as a list.
        /// </summary>
        protected class DependentExportDataColumnExtractor
        {
            private readonly IList<IExportDataColumn> dependentColumns;

            public IExportDataColumn Column { get; }
            /// <summary>
            /// Each read returns a new copy, so the stored list cannot be changed from outside.
            /// </summary>
            public IList<IExportDataColumn> DependentColumns => dependentColumns.ToList();

            public Func<TrackModel, TModel, IList<object>, object> ColumnValueExtractor { get; }

            public DependentExportDataColumnExtractor(IExportDataColumn column, IList<IExportDataColumn> dependentColumns,
                Func<TrackModel, TModel, IList<object>, object> columnValueExtractor)
            {
                // The column is cloned and the dependent list copied, so later changes by the
                // caller do not reach this instance.
                Column = column.Clone() as IExportDataColumn;
                this.dependentColumns = dependentColumns.ToList();
                ColumnValueExtractor = columnValueExtractor;
            }
        }
        #endregion
    }
}
