/*
 * Adds Copy, Cut, Paste and Select All items to a context menu strip and routes each item's click
 * to the matching clipboard or selection call on one text box.
 */
using System;
using System.Windows.Forms;


namespace Qualara.GUI
{
    public class CopyPasteHandler
    {
        readonly TextBoxBase richTextBox;

        public CopyPasteHandler(ContextMenuStrip strip, TextBoxBase box)
        {
            richTextBox = box;
            // Each item's Name matches its text, so the item can be looked up by key in
            // strip.Items.
            strip.Items.Add("Copy", null, CopyFunc).Name = "Copy";
            strip.Items.Add("Cut", null, CutFunc).Name = "Cut";
            strip.Items.Add("Paste", null, PasteFunc).Name = "Paste";
            strip.Items.Add("Select All", null, SelectFunc).Name = "Select All";
        }

        void SelectFunc(object sender, EventArgs e)
        {
            // A null box passed to the constructor turns every handler into a no-op.
            richTextBox?.SelectAll();
        }

        private void PasteFunc(object sender, EventArgs e)
        {
            richTextBox?.Paste();
        }

        private void CutFunc(object sender, EventArgs e)
        {
            richTextBox?.Cut();
        }

        private void CopyFunc(object sender, EventArgs e)
        {
            richTextBox?.Copy();
        }
    }
}
