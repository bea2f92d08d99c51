using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Qualara.GUI.QuickSearchGrid
{
    /// <summary>
    /// A wrapper for the QuickSearchGridView control that includes,
    /// in a SplitContainer, a FieldChooser control that gives access
    /// to other available fields.
    /// </summary>
    public partial class QuickSearchPanel : UserControl
    {
        /// <summary>
        /// The data source to be displayed in the grid, including the
        /// fields and the items.
        /// </summary>
        [Description("The data source to be displayed in the grid, including the fields and the items")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public QuickSearchDataSource DataSource
        {
            get
            {
                return QuickSearchGrid.DataSource;
            }
            set
            {
                QuickSearchGrid.DataSource = value;
                // A null data source clears the chooser's field list instead of reading Fields
                // from null.
                ColumnChooser.Fields = (value == null) ? null : value.Fields;
                // Must run after the chooser has its fields, because its optimal width is measured
                // from the items already loaded.
                SplitterAutoWidth();
            }
        }

        /// <summary>
        /// The data items to be displayed in the grid; syntactic sugar for DataSource.DataSource.
        /// </summary>
        [Description("The data items to be displayed in the grid; syntactic sugar for DataSource.DataSource")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable Items
        {
            get
            {
                return QuickSearchGrid.Items;
            }
            set
            {
                QuickSearchGrid.Items = value;
            }
        }

        /// <summary>
        /// The fields that the user may check to display in the grid; syntactic sugar for DataSource.Fields.
        /// </summary>
        [Description("The fields to be displayed in the grid and the field chooser; syntactic sugar for DataSource.Fields")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FieldList Fields
        {
            get
            {
                return QuickSearchGrid.Fields;
            }
            set
            {
                QuickSearchGrid.Fields = value;
                // Grid and chooser share one FieldList instance, so ticking a field in the chooser
                // and showing it in the grid refer to the same list.
                ColumnChooser.Fields = value;
                SplitterAutoWidth();
            }
        }

        /// <summary>
        /// List of fields which are invisible and cannot be chosen.
        /// </summary>
        [Description("Fields on this list will be invisible, and absent from the field chooser.")]
        public IList<string> MaskedFields
        {
            get
            {
                return QuickSearchGrid.MaskedFields;
            }
            set
            {
                QuickSearchGrid.MaskedFields = value;
                ColumnChooser.MaskedFields = value;
                // Setting the masks to null leaves the current splitter position as it is.
                if (value != null)
                {
                    SplitterAutoWidth();
                }
            }
        }

        public QuickSearchPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// For the purpose of the initial view, allocate for the checked list control
        /// all the space it needs to show its already-loaded items, and allow what's
        /// left for the grid control. The user can later adjust the splitter.
        /// </summary>
        private void SplitterAutoWidth()
        {
            // Example: panel width 725, chooser needs 150, so the split is 575. That is more than
            // 362 (725 / 2), so the splitter moves.
            int optw = ColumnChooser.GetOptimalWidth();
            int splitPos = layoutSplit.Width - optw;
            // If the chooser needs 400, the split would be 325, which is not more than 362, so the
            // splitter stays put. The chooser never claims more than half the width this way.
            if (splitPos > layoutSplit.Width / 2)
            {
                layoutSplit.SplitterDistance = splitPos;
            }
        }
    }
}
