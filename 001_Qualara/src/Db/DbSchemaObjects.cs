/*
 * Holds plain descriptions of database schema objects: tables with their columns, columns, indexes
 * and sequences. Each is set once in its constructor and shown through ToString.
 * QualaraDbSequenceMap maps a table and column pair to a sequence name, matching names regardless
 * of case.
 */
using System;
using System.Collections.Generic;

namespace Qualara.Db
{
    /// <summary>
    /// A table of the database, with its columns and the row count the database reports.
    /// </summary>
    public class DbTable
    {
        public DbTable(string name, int? rowCount)
        {
            Name = name;
            RowCount = rowCount;
            // Starts empty; columns are added by whoever reads the schema.
            Columns = new List<DbColumn>();
        }

        public string Name { get; }
        public int? RowCount { get; }
        public IList<DbColumn> Columns { get; }

        /// <summary>
        /// A null RowCount prints as nothing, as in "GENE ( rows)".
        /// </summary>
        public override string ToString() => $"{Name} ({RowCount} rows)";
    }

    public class DbColumn
    {
        public DbColumn(string name, string tableName, string dbType)
        {
            Name = name;
            TableName = tableName;
            DbType = dbType;
        }

        public string Name { get; }
        public string TableName { get; }
        public string DbType { get; }

        public override string ToString() => $"{TableName}.{Name} {DbType}";
    }

    public class DbIndex
    {
        public DbIndex(string name, string tableName, bool isUnique)
        {
            Name = name;
            TableName = tableName;
            IsUnique = isUnique;
        }

        public string Name { get; }
        public string TableName { get; }
        public bool IsUnique { get; }

        public override string ToString() => $"{Name} on {TableName}";
    }

    public class DbSequence
    {
        public DbSequence(string name, decimal minValue, decimal maxValue, int incrementBy, decimal lastNumber)
        {
            Name = name;
            MinValue = minValue;
            MaxValue = maxValue;
            IncrementBy = incrementBy;
            LastNumber = lastNumber;
        }

        public string Name { get; }
        public decimal MinValue { get; }
        public decimal MaxValue { get; }
        public int IncrementBy { get; }
        public decimal LastNumber { get; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// Which database sequence fills which column on insert: an INSERT that leaves out a mapped
    /// column gets it from its sequence.
    /// </summary>
    public class QualaraDbSequenceMap : Dictionary<QualaraDbSequenceMap.Column, string>
    {
        /// <summary>
        /// Serves as the map's key. Equals and GetHashCode both ignore case, so ("Gene", "ID") and
        /// ("GENE", "id") find the same entry.
        /// </summary>
        public struct Column : IEquatable<Column>
        {
            public Column(string tableName, string columnName)
            {
                TableName = tableName;
                ColumnName = columnName;
            }

            public string TableName { get; }
            public string ColumnName { get; }

            /// <summary>
            /// string.Equals treats two nulls as equal, so Columns with null names match each
            /// other.
            /// </summary>
            public bool Equals(Column other) =>
                string.Equals(TableName, other.TableName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(ColumnName, other.ColumnName, StringComparison.OrdinalIgnoreCase);

            public override bool Equals(object obj) => obj is Column && Equals((Column) obj);

            /// <summary>
            /// Nulls hash as empty strings. Because * binds before ^, this is (table hash × 397)
            /// XOR column hash, and the multiply wraps silently since arithmetic is unchecked by
            /// default.
            /// </summary>
            public override int GetHashCode() =>
                StringComparer.OrdinalIgnoreCase.GetHashCode(TableName ?? "") * 397 ^ StringComparer.OrdinalIgnoreCase.GetHashCode(ColumnName ?? "");

            public override string ToString() => $"{TableName}.{ColumnName}";
        }

        public void Add(string tableName, string columnName, string sequenceName)
        {
            // Uses the indexer, so mapping a column a second time replaces its sequence instead of
            // throwing as the two-argument Add would.
            this[new Column(tableName, columnName)] = sequenceName;
        }
    }
}
