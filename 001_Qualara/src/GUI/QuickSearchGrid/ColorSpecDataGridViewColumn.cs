/*
 * Column whose new cells are ColorSpecCell radio buttons, marked read-only.
 */
using System.Windows.Forms;

namespace Qualara.GUI.QuickSearchGrid {
    public class ColorSpecDataGridViewColumn : DataGridViewColumn {
        public ColorSpecDataGridViewColumn() {
            this.CellTemplate = new ColorSpecCell();
            this.ReadOnly = true;
        }
    }
}
