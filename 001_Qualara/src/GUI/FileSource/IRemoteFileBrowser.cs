using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Qualara.GUI.FileSource
{
    /// <summary>
    /// A window listing the files of a remote directory, shown without blocking; the choice
    /// comes back through <see cref="BrowserClosed"/>.
    /// </summary>
    public interface IRemoteFileBrowser
    {
        bool MultiSelect { get; set; }

        /// <summary>The remote directory being browsed.</summary>
        string RemotePath { get; set; }

        /// <summary>True while the listing is still being fetched.</summary>
        bool Loading { get; set; }

        IList<string> SelectedFileNames { get; }

        string SelectedFileName { get; }

        event EventHandler<BrowserClosedEventArgs> BrowserClosed;

        void Show(IWin32Window owner = null);
    }

    /// <summary>
    /// How a remote file browser was closed: cancelled, or with the chosen file's name.
    /// </summary>
    public class BrowserClosedEventArgs : EventArgs
    {
        public BrowserClosedEventArgs(bool cancelled, string selectedFileName)
        {
            Cancelled = cancelled;
            SelectedFileName = selectedFileName;
        }

        public bool Cancelled { get; }

        /// <summary>Null when cancelled.</summary>
        public string SelectedFileName { get; }
    }
}
