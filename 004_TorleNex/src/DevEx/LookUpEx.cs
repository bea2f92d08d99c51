using System.ComponentModel;
using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
    /// <summary>
    /// A lookup editor bound like a list box: DataSource, DisplayMember and ValueMember stand for
    /// those of its Properties, and the selection is read as a row, its value or its index.
    /// </summary>
    [ToolboxItem(true)]
    public class LookUpEx : LookUpEdit
    {
        [DefaultValue(null)]
        public object DataSource
        {
            get { return Properties.DataSource; }
            set { Properties.DataSource = value; }
        }

        [DefaultValue("")]
        public string DisplayMember
        {
            get { return Properties.DisplayMember; }
            set { Properties.DisplayMember = value; }
        }

        [DefaultValue("")]
        public string ValueMember
        {
            get { return Properties.ValueMember; }
            set { Properties.ValueMember = value; }
        }

        /// <summary>
        /// The index of the selected row in DataSource, -1 when none; -1 clears the selection.
        /// </summary>
        [DefaultValue(-1)]
        public int SelectedIndex
        {
            get { return ItemIndex; }
            set { ItemIndex = value; }
        }

        /// <summary>
        /// The selected row of DataSource, null when none.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object SelectedItem => GetSelectedDataRow();

        /// <summary>
        /// The ValueMember of the selected row, null when none is selected.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object SelectedValue
        {
            get
            {
                var row = SelectedItem;
                return row == null ? null : Properties.GetKeyValue(row);
            }
        }
    }
}
