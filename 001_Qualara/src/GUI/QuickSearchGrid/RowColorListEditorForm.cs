/*
 * Dialog that hosts a RowColorListEditor for one RowColorList; setting DataSource hands that same
 * list to the editor and to a DataSourceSessionSaver.
 */
using System;
using System.Windows.Forms;
using Qualara.GUI;

namespace Qualara.GUI.QuickSearchGrid
{
    public partial class RowColorListEditorForm : Form
    {
        public RowColorList DataSource
        {
            get
            {
                return editor.DataSource;
            }
            set
            {
                editor.DataSource = value;
                dataSourceSessionSaver.Item = value;
            }
        }

        public RowColorListEditorForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, because the DataSource setter needs
        /// the designer-created controls.
        /// </summary>
        public RowColorListEditorForm(RowColorList dataSource) : this()
        {
            DataSource = dataSource;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
