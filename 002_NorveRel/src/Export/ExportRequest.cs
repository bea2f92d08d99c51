/*
 * Describes one export: the selected columns, optional start and end row keys with inclusivity
 * flags, the source and a string length limit. Columns are cloned on every read and every write,
 * so callers never share column objects with a request. Clone also clones the source, while the
 * instance ReplaceColumns keeps the same source object. The static ReplaceColumns reorders a new
 * column list to follow an existing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Db;

namespace NorveRel.Export
{
    public class ExportRequest : IExportRequest, ICloneable, IEquatable<ExportRequest>
    {
        public const int ALL_ROWS = -1;

        private readonly IList<IExportDataColumn> columns;
        public CompositeExportRowKey StartId { get; set; }
        public bool IsStartIdInclusive { get; set; }
        public CompositeExportRowKey EndId { get; set; }
        public bool IsEndIdInclusive { get; set; }
        public IExportSourceInfo ExportSourceInfo { get; set; }

        /// <summary>
        /// Each get builds a new list of clones, so editing the returned list or its columns leaves
        /// the request unchanged; every read pays for a full copy.
        /// </summary>
        public IList<IExportDataColumn> Columns {
            get {
                List<IExportDataColumn> clone = new List<IExportDataColumn>();
                foreach (IExportDataColumn column in columns) {
                    clone.Add((IExportDataColumn)column.Clone());
                }
                return clone;
            }
            set {
                // Clearing first means assigning the request's own Columns result replaces rather
                // than appends; a null value throws after the old columns are already cleared.
                columns.Clear();
                foreach (var column in value) {
                    columns.Add((IExportDataColumn)column.Clone());
                }
            }
        }

        public int MaxStringColumnValueLength { get; set; }

        

        public ExportRequest() {
            columns = new List<IExportDataColumn>();
            MaxStringColumnValueLength = ALL_ROWS;
        }

        /// <summary>
        /// Columns are cloned twice here, once by the getter and again by the setter; the row keys
        /// are assigned as they are.
        /// </summary>
        public object Clone() {
            return new ExportRequest {
                Columns = Columns.ToList(),
                ExportSourceInfo = (IExportSourceInfo) ExportSourceInfo.Clone(),
                StartId = StartId,
                IsStartIdInclusive = IsStartIdInclusive,
                EndId = EndId,
                IsEndIdInclusive = IsEndIdInclusive,
                MaxStringColumnValueLength = MaxStringColumnValueLength
            };
        }

        /// <summary>
        /// Unlike Clone, the new request points at the same ExportSourceInfo object, so changes to
        /// that source show in both requests.
        /// </summary>
        public IExportRequest ReplaceColumns(IList<IExportDataColumn> newColumns) {
            return new ExportRequest {
                Columns = newColumns.ToList(),
                ExportSourceInfo = ExportSourceInfo,
                StartId = StartId,
                IsStartIdInclusive = IsStartIdInclusive,
                EndId = EndId,
                IsEndIdInclusive = IsEndIdInclusive,
                MaxStringColumnValueLength = MaxStringColumnValueLength
            };
        }

        /// <summary>
        /// MaxStringColumnValueLength takes no part, so requests differing only in it are equal;
        /// columns are compared in order through each column's Equals.
        /// </summary>
        public bool Equals(ExportRequest other) {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            return Equals(StartId, other.StartId) &&
                   IsStartIdInclusive == other.IsStartIdInclusive &&
                   Equals(EndId, other.EndId) &&
                   IsEndIdInclusive == other.IsEndIdInclusive && 
                   Columns.SequenceEqual(other.Columns) &&
                   Equals(ExportSourceInfo, other.ExportSourceInfo);
        }

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            return obj.GetType() == GetType() && Equals((ExportRequest) obj);
        }

        public override int GetHashCode() {
            unchecked {
                // A null key hashes as 1; each step multiplies by 397 and XORs the next field, and
                // unchecked lets the product wrap on overflow.
                int hashCode = (StartId != null ? StartId.GetHashCode() : 1);
                hashCode = (hashCode*397) ^ (IsStartIdInclusive.GetHashCode());
                hashCode = (hashCode*397) ^ (EndId != null ? EndId.GetHashCode() : 1);
                hashCode = (hashCode*397) ^ (IsEndIdInclusive.GetHashCode());
                hashCode = (hashCode * 397 ^ (Columns?.GetOrderedHashCode() ?? 0));
                hashCode = (hashCode*397) ^ (ExportSourceInfo?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Returns clones of newColumns: those found in existingColumns are ordered by the position
        /// the context reports, the rest appended in input order. Example: C at position 2, X not
        /// found, A at position 0 turns [C, X, A] into [A, C, X].
        /// </summary>
        public static IList<IExportDataColumn> ReplaceColumns(IList<IExportDataColumn> existingColumns, IList<IExportDataColumn> newColumns) {
            ExportContext existingContext = new ExportContext(existingColumns);

            List<IExportDataColumn> extraColumns = new List<IExportDataColumn>();

            // The set orders by position alone, so a later new column reporting the same position
            // as an earlier one is dropped.
            SortedSet<ColumnPositioner> sortedExistingColumns = new SortedSet<ColumnPositioner>(new ColumnPositionerComparer());

            foreach (IExportDataColumn dataColumn in newColumns) {
                int pos = existingContext.IndexOf(dataColumn);
                if (pos < 0) {
                    extraColumns.Add(dataColumn);
                } else {
                    sortedExistingColumns.Add(new ColumnPositioner(pos, dataColumn));
                }
            }

            List<IExportDataColumn> replacementColumns = new List<IExportDataColumn>();
            foreach (ColumnPositioner positionedColumn in sortedExistingColumns) {
                replacementColumns.Add((IExportDataColumn)positionedColumn.Column.Clone());
            }

            // Append extra columns.
            replacementColumns.AddRange(extraColumns.Select(c => (IExportDataColumn)c.Clone()));

            return replacementColumns;
        }

        private class ColumnPositioner
        {
            public int Position { get; }
            public IExportDataColumn Column { get; }

            public ColumnPositioner(int position, IExportDataColumn column) {
                Position = position;
                Column = column;
            }

        }

        private class ColumnPositionerComparer : IComparer<ColumnPositioner>
        {
            /// <summary>
            /// Nulls sort before any positioner; otherwise positions sort ascending.
            /// </summary>
            public int Compare(ColumnPositioner x, ColumnPositioner y) {
                if (ReferenceEquals(x, null)) {
                    if (ReferenceEquals(y, null)) return 0;
                    return -1;
                }
                if (ReferenceEquals(y, null)) return 1;
                return x.Position.CompareTo(y.Position);
            }
        }

    }
}
