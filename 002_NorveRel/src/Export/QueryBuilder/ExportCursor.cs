using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;

#pragma warning disable CA2213 // Mark rows with ResultSet = null for Dispose

namespace NorveRel.Export.QueryBuilder
{
    /// <summary>
    /// Cursor for reading query results that are read row-wise. Note that while the query is row-wise and several rows will 
    /// be delivered for a single item SqlFieldName, the composition of an item is not row-wise but rather set-based. This
    /// class provides a general abstraction for any such base cursor.
    /// </summary>
    public abstract class ExportCursor : IDisposable
    {
        public abstract void BuildSqlQuery(IExportRequest request, out string sql, out object[] parameters);

        public CompositeExportRowKey CurrentItemId { get; set; }

        public CompositeExportRowKey PreviousItemId { get; private set; }

        private bool? hasMoreRows;

        /// <summary>
        /// Before the first MoveNext the answer comes from the result set row number; after it,
        /// from the last MoveNext result. With no result set and no MoveNext yet it is false.
        /// </summary>
        public bool HasMoreRows => hasMoreRows ?? (ResultSet?.RowNum >= 0);

        /// <summary>
        /// Comprehensive list of all qualifiers required for all items
        /// </summary>
        [NotNull]
        public IList<IExportDataColumn> Fields { get; set; }

        [NotNull]
        public IDictionary<IExportDataColumn, string> SimpleSqlColumns { get; set; }

        public virtual void PrepareNewRow(IIndexedRow row)
        {
            // This method intentionally left blank
        }

        public void PopulateExportRow(IIndexedRow row)
        {
            PopulateSimpleColumns(row);
            PopulateAdvancedColumns(row);
        }

        protected void PopulateSimpleColumns(IIndexedRow row)
        {
            foreach (var field in Fields)
            {
                if (SimpleSqlColumns.TryGetValue(field, out var columnName) && ResultSet.HasColumn(columnName))
                {
                    row[field] = ExportCursorUtils.ReadExportDataColumn(columnName, field.ValueType, ResultSet);
                }
            }
        }

        /// <summary>
        /// Essentially performs the implicit group-by operation of collecting a single item SqlFieldName into a collection
        /// </summary>
        /// <param name="row"></param>
        protected virtual void PopulateAdvancedColumns(IIndexedRow row)
        {
        }

        public virtual void FinishRow(IIndexedRow row)
        {
            // This method intentionally left blank
        }

        public virtual QualaraResultSet ResultSet { get; set; }

        /// <summary>
        /// Uses the first field, so Fields must not be empty when this is read.
        /// </summary>
        public ExportDataColumnCategory Category => Fields.First().Category;

        public ExportCursor(IList<IExportDataColumn> fields)
        {
            Fields = fields;
        }

        public bool MoveNext()
        {
            // PreviousItemId is saved before the move, so callers can compare it with the new
            // CurrentItemId to see where one item's rows end.
            PreviousItemId = CurrentItemId;
            if (ResultSet.MoveNext())
            {
                hasMoreRows = true;
                return true;
            }
            else
            {
                hasMoreRows = false;
                return false;
            }

        }

        public void Dispose()
        {
            // Sets the result set to null after disposing, so a second Dispose does nothing.
            if (ResultSet != null)
            {
                ResultSet.Dispose();
                ResultSet = null;
            }
        }
    }

    #region Helper functions

    /// <summary>
    /// Base class for an ExportCursor that multiple export data columns.
    /// </summary>
    /// <typeparam name="T">the type of the export data column</typeparam>
    public abstract class ObjectListExportCursor<T> : ExportCursor
    {
        protected readonly IList<IList<T>> FieldValues;

        public ObjectListExportCursor(IList<IExportDataColumn> fields) : base(fields)
        {
            // One value list per field, at the same index as in Fields; the two must stay aligned.
            FieldValues = new IList<T>[fields.Count];
            for (var i = 0; i < fields.Count; i++)
                FieldValues[i] = new List<T>();
        }

        protected abstract T GetSqlRowValue(IExportDataColumn field);

        public override void PrepareNewRow(IIndexedRow row)
        {
            // The lists are reused across items and must be emptied before each item's rows are
            // collected.
            foreach (var valueList in FieldValues)
                valueList.Clear();
        }

        protected override void PopulateAdvancedColumns(IIndexedRow row)
        {
            for (var i = 0; i < Fields.Count; ++i)
                FieldValues[i].Add(GetSqlRowValue(Fields[i]));
        }

        public override void FinishRow(IIndexedRow row)
        {
            for (var i = 0; i < Fields.Count; ++i)
            {
                var valueList = FieldValues[i];
                var valueCount = valueList.Count;
                // Sorting is skipped for a single value, and a field with no values leaves the row
                // cell untouched rather than setting it empty.
                if (valueCount > 1)
                    SortValueList(valueList);
                if (valueCount > 0)
                    SetExportValue(row, Fields[i], valueList);
            }
        }

        protected abstract void SetExportValue(IIndexedRow row, IExportDataColumn field, IList<T> valueList);

        protected virtual void SortValueList(IList<T> valueList)
        {
            // by default don't sort
        }
    }

    /// <summary>
    /// Base class for an ExportCursor that multiple export string columns.
    /// </summary>
    public abstract class StringListExportCursor : ObjectListExportCursor<string>
    {
        public StringListExportCursor([NotNull] IList<IExportDataColumn> fields) : base(fields)
        {
        }

        protected override void SetExportValue(IIndexedRow row, IExportDataColumn field, IList<string> valueList)
        {
            SetExportStringValue(row, field, valueList.JoinString(", "));
        }

        protected override void PopulateAdvancedColumns(IIndexedRow row)
        {
            for (var i = 0; i < Fields.Count; ++i)
            {
                var sqlRowValue = GetSqlRowValue(Fields[i]);
                // Null and empty strings are skipped, so they never add empty entries to the
                // comma-joined result.
                if (!string.IsNullOrEmpty(sqlRowValue))
                    FieldValues[i].Add(sqlRowValue);
            }
        }

        protected override void SortValueList(IList<string> valueList)
        {
            // Natural order puts "a2" before "a10".
            valueList.Sort(QualaraUtil.NATURAL_STRING_COMPARER);
        }

        protected abstract void SetExportStringValue(IIndexedRow row, IExportDataColumn field, string value);
    }

    /// <summary>
    /// Base class for an ExportCursor that multiple key-value pair qualifier columns.  This is an abstract class designed to keep generic code
    /// that knows if/how to convert and column data types out of the specific implementations.
    /// </summary>
    public abstract class QualifierExportCursor : ExportCursor
    {
        // An Export Data column can repeat multiple times, for example, @Qualifier.refId could have multiple qual_name values
        private struct QualifierValueList
        {
            public readonly Type QualifierType;
            public readonly IList<object> Values;

            public QualifierValueList(Type qualifierType, IList<object> values)
            {
                // Try to get the underlying type from Nullable types
                if (qualifierType != typeof(string) && ReflectionUtils.IsNullableType(qualifierType))
                {
                    var underlyingTypes = qualifierType.GetGenericArguments();
                    if (underlyingTypes.Length == 1)
                        qualifierType = underlyingTypes[0];
                }
                QualifierType = qualifierType;
                Values = values;
            }

            public QualifierValueList(Type qualifierType) : this(qualifierType, new List<object>())
            {
            }
        }

        private readonly string qualNameSqlColumnName;

        private readonly string qualValueSqlColumnName;
        private readonly IDictionary<string, QualifierValueList> qualifierValues;

        public QualifierExportCursor([NotNull] IList<IExportDataColumn> fields, string qualNameSqlColumnName,
                                     string qualValueSqlColumnName) : base(fields)
        {
            this.qualNameSqlColumnName = qualNameSqlColumnName;
            this.qualValueSqlColumnName = qualValueSqlColumnName;

            // Keyed by field name, so two fields with the same name share one list.
            qualifierValues = new LinkedDictionary<string, QualifierValueList>();
            foreach (var field in fields)
                qualifierValues[field.Name] = new QualifierValueList(field.ValueType);
        }

        public override void PrepareNewRow(IIndexedRow row)
        {
            foreach (var value in qualifierValues.Values)
                value.Values.Clear();
        }

        /// <summary>
        /// Reads the qualifier name and value of the current row and, if the qualifier is one of the requested fields,
        /// converts the value to the field's type and collects it.
        /// </summary>
        /// <param name="row"></param>
        protected override void PopulateAdvancedColumns(IIndexedRow row)
        {
            var qualifierName = ResultSet.GetString(qualNameSqlColumnName);
            // Rows whose qualifier name is not a requested field are ignored.
            if (qualifierValues.TryGetValue(qualifierName, out var qualifierValueList))
            {
                object v;
                var valueString = ResultSet.GetString(qualValueSqlColumnName);
                if (qualifierValueList.QualifierType != typeof(string))
                {
                    try
                    {
                        // A value that cannot be converted is logged and kept as the raw string,
                        // so one bad value does not stop the export and the list may mix types.
                        v = Convert.ChangeType(valueString, qualifierValueList.QualifierType);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError($"Cannot convert string \"{valueString}\" to {qualifierValueList.QualifierType.ToReadableTypeName()}: {ex.FullMessage()}\n{ex.FullStackTrace()}");
                        v = valueString;
                    }
                }
                else
                    v = valueString;

                qualifierValueList.Values.Add(v);
            }
        }

        /// <summary>
        /// Package up all qualifier values into a single, comma separated string, so Export Datasource has something to work with. This
        /// bit of code also performs any needed sorting for the data type.
        /// </summary>
        /// <param name="row"></param>
        public override void FinishRow(IIndexedRow row)
        {
            foreach (var field in Fields)
            {
                var valueList = qualifierValues[field.Name];
                object v;
                var count = valueList.Values.Count;
                switch (count)
                {
                    // With no values the row cell is left unset.
                    case 0:
                        // no values for this item
                        break;
                    case 1:
                        v = valueList.Values[0];
                        // A single value keeps its converted type; only several values are turned
                        // into a string.
                        row[field] = v;
                        break;
                    default:
                        // multiple values. sort them
                        valueList.Values.Sort(
                            (a, b) => QualaraUtil.NaturalCompare((a?.ToString() ?? string.Empty), (b?.ToString() ?? string.Empty), true));
                        v = valueList.Values.JoinString(", ");
                        row[field] = v;
                        break;
                }
            }
        }
    }

    public static class ExportCursorUtils
    {
        /// <summary>
        /// Other helper functions
        /// </summary>
        public static object ReadExportDataColumn(string columnSqlName, Type type, QualaraResultSet rs)
        {
            // Checked first so a non-nullable type uses the plain getter and a nullable one uses
            // the nullable getter.
            var isNullable = type.IsNullableType();
            if (type == typeof(NumId))
            {
                return isNullable ? rs.GetNumIdNullable(columnSqlName) : rs.GetNumId(columnSqlName);
            }

            if (type == typeof(int))
            {
                return isNullable ? rs.GetInt32Nullable(columnSqlName) : rs.GetInt32(columnSqlName);
            }

            if (type == typeof(string))
            {
                return rs.GetString(columnSqlName);
            }

            if (type == typeof(bool))
            {
                return isNullable ? rs.GetBooleanNullable(columnSqlName) : rs.GetBoolean(columnSqlName);
            }

            if (type == typeof(float))
            {
                return isNullable ? rs.GetFloatNullable(columnSqlName) : rs.GetFloat(columnSqlName);
            }

            if (type == typeof(double))
            {
                return isNullable ? rs.GetDoubleNullable(columnSqlName) : rs.GetDouble(columnSqlName);
            }

            // Catch any nullables that didn't get a case above
            if (type == typeof(NumId?))
            {
                return rs.GetNumIdNullable(columnSqlName);
            }

            if (type == typeof(int?))
            {
                return rs.GetInt32Nullable(columnSqlName);
            }

            if (type == typeof(bool?))
            {
                return rs.GetBooleanNullable(columnSqlName);
            }

            if (type == typeof(float?))
            {
                return rs.GetFloatNullable(columnSqlName);
            }

            if (type == typeof(double?))
            {
                return rs.GetDoubleNullable(columnSqlName);
            }

            // Types not listed here give null, so such columns stay empty.
            return null;
        }
    }
    #endregion
}
