/*
 * Column whose new cells are plain DataGridViewRadioButtonCell instances, marked read-only.
 */
using System.Windows.Forms;

namespace Qualara.GUI.QuickSearchGrid {
    public class RadioButtonDataGridViewColumn : DataGridViewColumn {
        public RadioButtonDataGridViewColumn() {
            this.CellTemplate = new DataGridViewRadioButtonCell();
            this.ReadOnly = true;
        }
    }
}
