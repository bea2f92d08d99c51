/*
 * Gives every export column a fixed position so rows can be read and written by column instead of
 * by number. The context is built once from an ordered column list and rejects every change
 * through its dictionary interface. The nested IndexedRow pairs an ExportRow's value list with a
 * context and turns each column into an index through IndexOf. Rows shorter than the context are
 * tolerated: reads past the end yield null and writes pad the list.
 */
using Qualara.Collections.Generic;
using Qualara.Db;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Export
{
    /// <summary>
    /// A read-only mapping of export columns to their positions within an <see cref="ExportRow"/>.
    /// </summary>
    public class ExportContext : IDictionary<IExportDataColumn, int>, ICloneable, IEquatable<ExportContext>
    {
        /// <summary>
        /// Maps each column to its position, while fields keeps the same columns in constructor
        /// order and backs enumeration and lookup by position.
        /// </summary>
        private readonly IDictionary<IExportDataColumn, int> fieldIndexes;
        private readonly IList<IExportDataColumn> fields;

        public ICollection<IExportDataColumn> Keys
        {
            get { return fieldIndexes.Keys; }
        }

        public ICollection<int> Values
        {
            get { return fieldIndexes.Values; }
        }

        public int Count
        {
            get { return fieldIndexes.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public int this[IExportDataColumn key]
        {
            get { return fieldIndexes[key]; }
            set { throw new NotSupportedException(); }
        }

        public IExportDataColumn this[int key]
        {
            get { return fields[key]; }
        }

        public ExportContext([JetBrains.Annotations.NotNull] IList<IExportDataColumn> fields)
        {
            fieldIndexes = new Dictionary<IExportDataColumn, int>();
            this.fields = new List<IExportDataColumn>(fields.Count);
            // If a column appears twice, the dictionary keeps its later index while fields keeps
            // both entries.
            for (var i = 0; i < fields.Count; i++)
            {
                var field = fields[i];
                fieldIndexes[field] = i;
                this.fields.Add(field);
            }
        }

        /// <summary>
        /// Returns -1 rather than throwing for an unknown column, and the row accessors treat that
        /// as missing data.
        /// </summary>
        public int IndexOf(IExportDataColumn column)
        {
            int index;
            if (!fieldIndexes.TryGetValue(column, out index))
            {
                return -1;
            }
            return index;
        }

        public IndexedRow CreateRow()
        {
            return new IndexedRow(new ExportRow(), this);
        }

        public IndexedRow WrapRow(ExportRow row)
        {
            return new IndexedRow(row, this);
        }

        public bool ContainsKey(IExportDataColumn key)
        {
            return fieldIndexes.ContainsKey(key);
        }

        public void Add(IExportDataColumn key, int value)
        {
            throw new NotSupportedException();
        }

        public bool Remove(IExportDataColumn key)
        {
            throw new NotSupportedException();
        }

        public bool TryGetValue(IExportDataColumn key, out int value)
        {
            return fieldIndexes.TryGetValue(key, out value);
        }

        public void Add(KeyValuePair<IExportDataColumn, int> item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(KeyValuePair<IExportDataColumn, int> item)
        {
            return fieldIndexes.Contains(item);
        }

        public void CopyTo(KeyValuePair<IExportDataColumn, int>[] array, int arrayIndex)
        {
            fieldIndexes.CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<IExportDataColumn, int> item)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<KeyValuePair<IExportDataColumn, int>> GetEnumerator()
        {
            // Enumerates in column order rather than in dictionary order.
            return fields.Select(field => new KeyValuePair<IExportDataColumn, int>(field, fieldIndexes[field])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public object Clone()
        {
            // Each column is cloned and the copies go into a new context in the same order.
            return new ExportContext(fields.Select(f => f.Clone() as IExportDataColumn).ToList());
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is ExportContext && Equals((ExportContext)obj);
        }

        public override int GetHashCode()
        {
            if (fieldIndexes == null) return 0;
            return QualaraLinqExtensions.GetOrderedHashCode(fieldIndexes);
        }

        public bool Equals(ExportContext other)
        {
            return other != null && fieldIndexes.SequenceEqual(other.fieldIndexes);
        }

        /// <summary>
        /// An <see cref="ExportRow"/> whose values are accessed through the columns of its context.
        /// </summary>
        public class IndexedRow : IIndexedRow, ICloneable, IEquatable<IndexedRow>
        {
            public readonly ExportContext Context;

            public ExportRow RowData { get; private set; }

            internal IndexedRow(ExportRow rowData, ExportContext context)
            {
                RowData = rowData;
                Context = context;
            }

            /// <summary>
            /// True only when the column belongs to the context and the row's list is long enough
            /// to hold its slot; a stored null still counts as data.
            /// </summary>
            public bool HasData(IExportDataColumn column)
            {
                var index = Context.IndexOf(column);
                return index >= 0 && index < RowData.ColumnValues.Count;
            }

            public object this[IExportDataColumn column]
            {
                get
                {
                    // An unknown column gives index -1, which Get turns into null.
                    return Get(Context.IndexOf(column));
                }
                set
                {
                    // Unlike the getter, writing to a column outside the context throws
                    // KeyNotFoundException.
                    var index = Context.IndexOf(column);
                    if (index >= 0)
                    {
                        Set(index, value);
                        return;
                    }
                    throw new KeyNotFoundException("Column " + column?.ToString() + " not found");
                }
            }

            object IIndexedRow.this[int index]
            {
                get { return Get(index); }
                set { Set(index, value); }
            }

            private object Get(int index)
            {
                if (index < 0 || index >= RowData.ColumnValues.Count)
                {
                    return null;
                }
                return RowData.ColumnValues[index];
            }

            /// <summary>
            /// Pads with nulls until the slot exists: with 2 values and index 4, three nulls are
            /// added and then slot 4 is written.
            /// </summary>
            private void Set(int index, object value)
            {
                while (RowData.ColumnValues.Count <= index)
                {
                    RowData.ColumnValues.Add(null);
                }
                RowData.ColumnValues[index] = value;
            }

            /// <summary>
            /// Copies into this row the value of every column whose category is listed. Each index
            /// comes from this row's context and is read at the same position in other's values,
            /// and slots past the end of other are left as they are. other must be an IndexedRow or
            /// the cast throws.
            /// </summary>
            public void MergeFieldsByCategory(IIndexedRow other, params ExportDataColumnCategory[] categories)
            {
                foreach (var fieldIndex in Context.fieldIndexes)
                {
                    if (!categories.Contains(fieldIndex.Key.Category)) continue;

                    var index = fieldIndex.Value;
                    var otherValues = ((IndexedRow)other).RowData.ColumnValues;
                    if (index >= otherValues.Count) continue;

                    Set(index, otherValues[index]);
                }
            }

            public object Clone()
            {
                // The value list is copied, so edits to the clone leave this row alone, while the
                // context is shared.
                var values = RowData.ColumnValues.ToList();
                return new IndexedRow(new ExportRow { ColumnValues = values }, Context);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                return obj is IndexedRow && Equals((IndexedRow)obj);
            }

            public override int GetHashCode()
            {
                return Context.GetHashCode() * (4691 ^ QualaraLinqExtensions.GetOrderedHashCode(RowData.ColumnValues));
            }

            public bool Equals(IndexedRow other)
            {
                if (other == null) return false;
                // Rows are equal only with equal contexts and the same values in order, so
                // trailing nulls from padding make otherwise matching rows differ.
                return Context.Equals(other.Context) && RowData.ColumnValues.SequenceEqual(other.RowData.ColumnValues);
            }
        }
    }
}
