namespace Qualara.GUI.DataGrid
{
    /// <summary>
    /// One row of a <see cref="QualaraDataGrid"/>; the header row is the one that names the columns.
    /// </summary>
    public class DataGridRow
    {
        public DataGridRow(bool isHeaderRow, QualaraDataGrid parent)
        {
            IsHeaderRow = isHeaderRow;
            Parent = parent;
        }

        public bool IsHeaderRow { get; }

        public QualaraDataGrid Parent { get; }
    }
}
