/*
 * Holds a table as a list of column types plus a list of rows of objects. Its constructors either
 * take both lists, infer the column types from the first non-null row, or leave both lists null.
 * FromItems builds a block from objects by reading the named properties through one PropertyBag
 * that is pointed at each item in turn.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using System.Linq;
using Qualara.Common;

namespace NorveRel.Common
{
    public class RowColumnBlock
    {
        public IList<ColumnSpec> Columns;
        public IList<IList<object>> Rows;

        public RowColumnBlock(IList<ColumnSpec> columns, IList<IList<object>> rows)
        {
            Columns = columns;
            Rows = rows;
        } 

        public RowColumnBlock(IList<IList<object>> rows)
        {
            // Column types come from the first non-null row. With no such row, the block is left
            // empty.
            var first_row = rows?.FirstOrDefault(r => r != null);
            if (first_row == null)
            {
                Columns = null;
                Rows = null;
                return;
            }
            
            // A null cell in the first row gives that column the int type.
            Columns = first_row.Select(v => new ColumnSpec(v?.GetType() ?? typeof (int))).ToList();
            Rows = rows;
        }

        [UsedImplicitly]
        public RowColumnBlock()
        {
            Columns = null;
            Rows = null;
        }
        
        /// <summary>
        /// Both counts report 0 when their list is null.
        /// </summary>
        public int RowCount => Rows?.Count ?? 0;
        public int ColumnCount => Columns?.Count ?? 0;
        
        /// <summary>
        /// Builds one column per name, with types taken from the first non-null item, and one row
        /// per item in the collection's order.
        /// </summary>
        public static RowColumnBlock FromItems<T>(ICollection<T> items, params string[] columnNames)
        {
            // Null input gives an empty block. A collection whose items are all null throws
            // instead.
            if (items == null || columnNames == null)
                return new RowColumnBlock();
            var first_item = items.FirstOrDefault(it => it != null);
            if (first_item == null)
                throw new ArgumentException("At least one item in the collection must be not null");
            var property_bag = new PropertyBag(first_item, true);
            var column_specs = new List<ColumnSpec>(columnNames.Length);
            foreach (var column_name in columnNames)
                column_specs.Add(new ColumnSpec(property_bag.GetPropertyType(column_name)));
            var rows = new List<IList<object>>(items.Count);
            foreach (var item in items)
            {
                // Reuses the same bag for every item by retargeting it, which keeps the property
                // types found on first_item.
                property_bag.Object = item;
                var row = new List<object>();
                foreach (var column_name in columnNames)
                    row.Add(property_bag[column_name]);
                rows.Add(row);
            }
            return new RowColumnBlock(column_specs, rows);
        }
    }
}
