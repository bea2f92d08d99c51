/*
 * Extension methods that change a WinForms DataGridView's columns by name. They can align a
 * column, hide or show it, freeze it, set its fill weight or minimum width, swap it for a link
 * column, or set header sort glyphs. Every name-based method looks the column up through
 * GetColumn, which returns null for a null grid, a null or empty name, or a name the grid lacks.
 * When that happens the method returns without doing anything and does not throw. SetSortGlyph
 * takes a column object instead and loops over the grid directly.
 */
using System.Windows.Forms;

namespace Qualara.GUI
{
    public static class DataGridViewExtension
    {
        public static void RightAlignColumn(this DataGridView dgv, string column)
        {
            // Both the cell style and the header style are set, so the header text lines up with
            // the values beneath it.
            var c = GetColumn(dgv, column);
            if (c == null) return;
            c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            c.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
        }

        /// <summary>
        /// Same as the other overload, but also sets FillWeight, which only sizes the column when
        /// its auto-size mode is Fill.
        /// </summary>
        public static void RightAlignColumn(this DataGridView dgv, string column, int fillWeight)
        {
            var c = GetColumn(dgv, column);
            if (c == null) return;
            c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            c.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
            c.FillWeight = fillWeight;
        }

        public static void HideColumn(this DataGridView dgv, string column)
        {
            var c = GetColumn(dgv, column);
            if (c == null) return;
            c.Visible = false;
        }

        public static void UnhideColumn(this DataGridView dgv, string column)
        {
            var c = GetColumn(dgv, column);
            if (c == null) return;
            c.Visible = true;
        }

        public static bool HasColumn(this DataGridView dgv, string column)
        {
            return GetColumn(dgv, column) != null;
        }

        public static void LinkColumn(this DataGridView dgv, string column)
        {
            // The old column object is kept so its settings can be copied to the new column after
            // it is removed.
            var c = GetColumn(dgv, column);
            if (c == null) return;
            dgv.Columns.Remove(column);
            // Only the binding name, display position, header text, sort mode and name are carried
            // over; width, visibility, alignment and fill weight are not, so apply those after
            // this call.
            var l = new DataGridViewLinkColumn
            {
                DataPropertyName = c.DataPropertyName,
                DisplayIndex = c.DisplayIndex,
                HeaderText = c.HeaderText,
                SortMode = c.SortMode,
                Name = c.Name
            };
            // The column is appended to the collection, but the copied DisplayIndex puts it back
            // where it was shown.
            dgv.Columns.Add(l);
        }

        public static void SetColumnFillWeight(this DataGridView dgv, string column, int fillWeight)
        {
            var c = GetColumn(dgv, column);
            if (c == null) return;
            c.FillWeight = fillWeight;
        }

        public static void SetColumnMinimumWidth(this DataGridView dgv, string column, int minWidth)
        {
            var c = GetColumn(dgv, column);
            if (c == null) return;
            c.MinimumWidth = minWidth;
        }

        private static DataGridViewColumn GetColumn(DataGridView dgv, string column)
        {
            // A null grid or an empty name is treated the same as a missing column.
            if (dgv == null || string.IsNullOrEmpty(column)) return null;
            // The Contains check decides absence, so the indexer below is only reached for a name
            // the grid holds.
            if (!dgv.Columns.Contains(column)) return null;
            return dgv.Columns[column];
        }

        public static void CentertAlignColumn(this DataGridView dgv, string column)
        {
            var c = GetColumn(dgv, column);
            if (c == null) return;
            c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            c.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
        }

        public static void FreezeColumn(this DataGridView dgv, string column)
        {
            var c = GetColumn(dgv, column);
            if (c == null) return;
            // In a DataGridView, freezing a column also keeps the columns displayed before it in
            // place during horizontal scrolling.
            c.Frozen = true;
        }

        public static void UnFreezeColumn(this DataGridView dgv, string column)
        {
            var c = GetColumn(dgv, column);
            if (c == null) return;
            c.Frozen = false;
        }

        public static void SetSortGlyph(this DataGridView dataGridView, DataGridViewColumn targetColumn, SortOrder glyph)
        {
            // The target gets the glyph and every other header is cleared, so at most one arrow
            // shows; a null or foreign targetColumn clears them all.
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                bool isTarget = column == targetColumn;
                column.HeaderCell.SortGlyphDirection = isTarget ? glyph : SortOrder.None;
            }
        }
    }
}
