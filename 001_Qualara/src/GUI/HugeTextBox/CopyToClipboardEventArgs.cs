using System;

namespace Qualara.GUI.HugeTextBox
{
    /// <summary>
    /// Provide data for CopyToClipboard event.
    /// </summary>
    public class CopyToClipboardEventArgs : EventArgs
    {
        /// <summary>
        /// Set or get is Rich Text Format support enabled.
        /// </summary>
        public bool CopyRichTextFormat { get; set; }

        /// <summary>
        /// Set or get Wordwrap property for copied text
        /// </summary>
        public bool WrapCopiedLines { get; set; }

        /// <summary>
        /// Cancel copy to clipboard operation.
        /// </summary>
        public bool StopCopy { get; set; }

        /// <summary>
        /// Defaults copy as RTF with wrapped lines; a handler clears these or sets StopCopy to
        /// change the copy.
        /// </summary>
        public CopyToClipboardEventArgs()
        {
            CopyRichTextFormat = true;

            WrapCopiedLines = true;

            StopCopy = false;
        }
    }
}
