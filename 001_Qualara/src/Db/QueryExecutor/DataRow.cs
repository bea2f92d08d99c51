/*
 * Holds one numbered row of string values, indexed both by column name and by ordinal, built from
 * column and value pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Qualara.Exceptions;

namespace Qualara.Db.QueryExecutor {
    public class DataRow: IDataRow {
        private readonly int rowNumber;
        private readonly IDictionary<string, string> valuesByName;
        private readonly IDictionary<int, string> valuesByOrdinal;
        public int RowNumber => rowNumber;
        /// <summary>
        /// An unknown name or ordinal gives null, as does a stored null value, so the two cannot be
        /// told apart.
        /// </summary>
        public string this[string columnName] =>
            valuesByName.TryGetValue(columnName, out var value) ? value : null;
        public string this[int ordinal] =>
            valuesByOrdinal.TryGetValue(ordinal, out var value) ? value : null;
        /// <summary>
        /// The order comes from the SortedDictionary: pairs given for ordinals 2 then 0 come out in
        /// the order 0, 2.
        /// </summary>
        public IList<string> ColumnValues => valuesByOrdinal.Select(kvp => kvp.Value).ToList();
        /// <summary>
        /// Returns the dictionary the name indexer reads from, so changes made through it show up
        /// there.
        /// </summary>
        public IDictionary<string, string> ColumnValueDictionary => valuesByName;

        public DataRow(int rowNumber, IList<KeyValuePair<DataColumn, string>> columnDataPairs) {
            if (rowNumber < 0)
                throw new ArgumentException("Must be greater than or equal to zero.", "rowNumber");
            if (columnDataPairs == null)
                throw new ArgumentNullException("columnDataPairs");

            this.rowNumber = rowNumber;
            valuesByName = new Dictionary<string, string>(columnDataPairs.Count);
            valuesByOrdinal = new SortedDictionary<int, string>();
            foreach (var columnValuePair in columnDataPairs) {
                if (string.IsNullOrEmpty(columnValuePair.Key.Name))
                    throw new QualaraException($"columnDataPair.Key.Name can be niether null nor empty.");
                // A repeated name or ordinal makes Add throw ArgumentException, so each row needs
                // unique names and ordinals.
                valuesByName.Add(columnValuePair.Key.Name, columnValuePair.Value);
                valuesByOrdinal.Add(columnValuePair.Key.Ordinal, columnValuePair.Value);
            }


        }

    }
}
