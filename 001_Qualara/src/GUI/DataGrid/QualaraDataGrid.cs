/*
 * Creates a header row tied to this control and, on every Paint event, draws an outline over the
 * full control size using Black and DimGray.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI.DataGrid
{
    public partial class QualaraDataGrid : UserControl
    {
        public List<DataGridRow> Rows;

        private DataGridRow headerRow;

        public QualaraDataGrid()
        {
            InitializeComponent();
            this.headerRow = new DataGridRow(isHeaderRow: true, parent: this);
        }

        #region Paint

        private void QualaraDataGrid_Paint(object sender, PaintEventArgs e)
        {
            // Subtracting one from Width and Height keeps the right and bottom edges inside the
            // control's bounds.
            e.Graphics.DrawGlassRectangle(0, 0, this.Width - 1, this.Height - 1, Color.Black, Brushes.DimGray);
        }

        #endregion
    }
}
