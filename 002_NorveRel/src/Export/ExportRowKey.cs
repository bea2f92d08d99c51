using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Export
{
    /// <summary>
    /// An immutable value-type that helps determine whether an ExportRow can be merged with another
    /// in situation when two tables have already been merged via left-join.
    /// This class compares the 'key' columns of two export rows.  They are trimmin on
    /// right to eliminate dependency on whether left-join actually caused second table to be
    /// present.
    /// </summary>
    public struct ExportRowKey : IEquatable<ExportRowKey>
    {

        public static readonly ExportRowKey EMPTY = new ExportRowKey(new List<object>());

        public readonly IList<object> ColumnValues;

        private readonly int hash;

        public ExportRowKey([JetBrains.Annotations.NotNull] IList<object> values)
        {
            // Trailing nulls are dropped, so [a, b, null] and [a, b] give equal keys with equal
            // hashes. This keeps a row where the left join found no match equal to a row without
            // the joined columns.
            var trimmedIndex = values.Count - 1;
            for(;  trimmedIndex >= 0; trimmedIndex--)
            {
                if (values[trimmedIndex] != null)
                {
                    break;
                }
            }

            hash = 0;

            ColumnValues = new List<object>(trimmedIndex + 1);
            for (var i = 0; i <= trimmedIndex; i++)
            {
                var columnValue = values[i];
                ColumnValues.Add(columnValue);
                if (columnValue != null)
                {
                    // Nulls in the middle add nothing to the hash but still take part in Equals,
                    // so [a, null, b] and [a, b] share a hash without being equal.
                    hash = hash * 31 + columnValue.GetHashCode();
                }
            }
        }

        public bool Equals(ExportRowKey other)
        {
            // Only default(ExportRowKey) has null ColumnValues; any key built by the constructor
            // does not.
            if (ColumnValues == null)
            {
                return other.ColumnValues == null;
            }
            return ColumnValues.SequenceEqual(other.ColumnValues);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return obj is ExportRowKey && Equals((ExportRowKey)obj);
        }

        public override int GetHashCode()
        {
            return hash;
        }
    }
}
