/*
 * Holds an editable list of colors and turns it into per-column color specs for a data view. It
 * caches one spec per column name until the list changes. It also saves itself to a string and
 * restores itself from one through ValueColorProvider.
 */
using Qualara.Collections.Generic;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

namespace Qualara.GUI.QuickSearchGrid {
    public class RowColorList : ObservableList<Color>, IRowColorSource, ISavedStateProvider {
        /// <summary>
        /// Keyed by column name alone, so a cached spec is returned whatever data view is passed
        /// later.
        /// </summary>
        private readonly IDictionary<string, IRowColorSpec> cache;

        public RowColorList() {
            this.cache = new Dictionary<string, IRowColorSpec>();
            this.ListChanged += (s, e) => ClearCache();
        }

        public RowColorList(IEnumerable<Color> initialColors)
            : this() {
            this.AddRange(initialColors);
        }

        public IRowColorSpec GetColorSpec(DataView dataView, string columnName) {
            IRowColorSpec spec;
            if(this.cache.TryGetValue(columnName, out spec)) {
                return spec;
            }
            // Fewer than two colors yields null. Null results are never cached, so the lookup is
            // retried on each call.
            if(Count < 2) {
                return null;
            }
            DataTable table = dataView.Table;
            if(table == null) {
                return null;
            }
            DataColumn column = table.Columns[columnName];
            if(column == null) {
                return null;
            }
            // A null column type falls back to string for the provider.
            Type columnType = column.DataType ?? typeof(string);
            IValueColorProvider colorProvider = ValueColorProvider.GetProvider(dataView, 
                r => ((DataRowView)r)[columnName], columnType,
                this);
            if(colorProvider == null) {
                return null;
            }

            spec = new MixInColorSpec(columnName, colorProvider);
            this.cache[columnName] = spec;
            return spec;
        }

        public void ClearCache() {
            this.cache.Clear();
        }

        public bool CollectControlState(out object state) {
            state = ValueColorProvider.ToStateString(this);
            return true;
        }

        public void RestoreControlState(object state) {
            string s = state as string;
            if(String.IsNullOrEmpty(s)) {
                return;
            }
            // The clear and refill run between BeginUpdate and EndUpdate. The ListChanged handler
            // from the constructor empties the cache.
            BeginUpdate();
            Clear();
            AddRange(ValueColorProvider.FromStateString(s));
            EndUpdate();
        }
    }
}
