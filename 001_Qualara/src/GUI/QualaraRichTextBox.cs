/*
 * Rich text box whose context menu items are matched by their text to clipboard and selection
 * actions; a CopyPasteHandler is built over the same menu and box.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Qualara.GUI
{
    public partial class QualaraRichTextBox : RichTextBox
    {
        public const string CopyString = "Copy";
        public const string CutString = "Cut";
        public const string PasteString = "Paste";
        public const string SelectAllString = "Select All";
        private CopyPasteHandler copyPasteHandler;
        public QualaraRichTextBox()
        {
            InitializeComponent();
            // Created after InitializeComponent, since contextMenuStrip1 exists only once that has
            // run.
            copyPasteHandler = new CopyPasteHandler(contextMenuStrip1, this);
        }

        private void contextMenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            string clickedItem = e.ClickedItem.Text;
            // Items are matched by their display text, so menu items must carry exactly these
            // strings.
            if(clickedItem == CopyString) 
            {

                this.Copy();
            }
            else if (clickedItem == CutString)
            {
                // Cut and Paste change the text, so they are skipped on a read-only box, while
                // Copy and Select All still work.
                if (this.ReadOnly != true)
                    this.Cut();
            }
            else if(clickedItem == PasteString)
            {
                if (this.ReadOnly != true)
                    this.Paste();
            }
            else if(clickedItem == SelectAllString)
            {
                this.SelectAll();
            }
        }
    }
}
