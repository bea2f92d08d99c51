/*
 * Holds one exported row as an ordered list of column values, with value equality over that
 * sequence and a copying Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;

namespace NorveRel.Export
{
    public class ExportRow : IEquatable<ExportRow>, ICloneable
    {
        public IList<object> ColumnValues { get; set; }

        public ExportRow() {
            ColumnValues = new List<object>();
        }

        public ExportRow(params object[] values) {
            ColumnValues = values.ToList();
        }

        #region HashCode & Equals

        public bool Equals(ExportRow other) {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Rows are equal only with the same values in the same order, each compared through
            // its own Equals.
            return ColumnValues.SequenceEqual(other.ColumnValues);
        }

        public override bool Equals(object obj) {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((ExportRow)obj);
        }

        public override int GetHashCode() {
            // The hash follows the current list contents, so changing ColumnValues while the row
            // sits in a set or dictionary breaks lookups.
            return ColumnValues.GetOrderedHashCode();
        }

        #endregion

        public override string ToString() {
            return "[" + ColumnValues.JoinString(", ") + "]";
        }

        public object Clone() {
            // Copies the list but not the value objects, so the clone can add or remove columns
            // independently while sharing any mutable values.
            return new ExportRow{ColumnValues = ColumnValues.ToList()};
        }
    }
}
