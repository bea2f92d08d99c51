/*
 * Contract for a searchable grid bound to a QuickSearchDataSourceEx. Callers set masked fields and
 * the cell style and widget callbacks, then sort, search, refresh and read the selection.
 */
using System.Collections.Generic;

using Qualara.GUI.QuickSearchGrid;
using TorleNex.DevEx;
using JetBrains.Annotations;

namespace TorleNex.Grid
{
    public interface IQuickSearchControl
    {
        QuickSearchDataSourceEx DataSource { get; set; }

        IList<string> MaskedFieldNames { get; set; }

        bool SpinnerVisible { get; set; }

        CellStyleHandler CellStyleHandler { get; set; }

        CellWidgetHandler CellWidgetHandler { get; set; }

        void SortBy(string columnName, System.ComponentModel.ListSortDirection direction);

        bool MultiSelect { get; set; }

        bool SearchEnabled { get; set; }

        string SearchText { get; set; }

        /// <summary>
        /// The selection getters are annotated CanBeNull, so callers must check for null.
        /// </summary>
        [CanBeNull] IList<T> GetSelectedItems<T>();

        [CanBeNull] T GetFirstSelectedItem<T>();

        void RefreshDataSource();
    }
}
