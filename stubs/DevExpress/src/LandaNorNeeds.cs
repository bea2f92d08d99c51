// Stand-in for the DevExpress WinForms suite: the members that LandaNor's files call beyond the
// rest of this stand-in.
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public static class LandaNorNeeds
    {
        extension(CheckedListBoxControl list)
        {
            /// <summary>The number of items that are checked.</summary>
            public int CheckedItemsCount => list.Items.Count(i => i.CheckState == CheckState.Checked);
        }
    }
}
