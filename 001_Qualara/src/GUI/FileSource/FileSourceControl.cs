using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Qualara.GUI.FileSource
{
    /// <summary>
    /// Lets the user name a file to read: a local file picked with a file dialog, or a URL,
    /// optionally picked from a remote directory listing.
    /// </summary>
    [Description("Chooses a local file or a URL")]
    public class FileSourceControl : UserControl
    {
        public enum FileSourceType
        {
            File,
            Url,
        }

        private readonly TabControl tabs = new TabControl();
        private readonly TabPage tabFile = new TabPage("File");
        private readonly TabPage tabUrl = new TabPage("URL");
        private readonly TextBox textBoxFile = new TextBox();
        private readonly TextBox textBoxUrl = new TextBox();
        private readonly Button buttonBrowseFile = new Button();
        private readonly Button buttonBrowseUrl = new Button();

        public FileSourceControl()
        {
            SetUpPage(tabFile, textBoxFile, buttonBrowseFile, buttonBrowseFile_Click);
            SetUpPage(tabUrl, textBoxUrl, buttonBrowseUrl, buttonBrowseUrl_Click);
            tabs.Dock = DockStyle.Fill;
            tabs.TabPages.Add(tabFile);
            tabs.TabPages.Add(tabUrl);
            Controls.Add(tabs);
        }

        private static void SetUpPage(TabPage page, TextBox textBox, Button button, EventHandler browse)
        {
            var layout = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, RowCount = 1, AutoSize = true };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            textBox.Dock = DockStyle.Fill;
            button.Text = "Browse...";
            button.AutoSize = true;
            button.Click += browse;
            layout.Controls.Add(textBox, 0, 0);
            layout.Controls.Add(button, 1, 0);
            page.Controls.Add(layout);
        }

        /// <summary>
        /// The chosen file path or URL, from the selected tab.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Path
        {
            get { return (SelectedFileSourceType == FileSourceType.File ? textBoxFile.Text : textBoxUrl.Text).Trim(); }
        }

        [Description("Gets or sets the currently selected tab.")]
        [DefaultValue(FileSourceType.File)]
        public FileSourceType SelectedFileSourceType
        {
            get { return tabs.SelectedTab == tabUrl ? FileSourceType.Url : FileSourceType.File; }
            set { tabs.SelectedTab = value == FileSourceType.Url ? tabUrl : tabFile; }
        }

        /// <summary>
        /// Called on the file dialog before it is shown, e.g. to set its filter.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Action<OpenFileDialog, FileSourceControl> ConfigureFileDialogHandler { get; set; }

        /// <summary>
        /// Makes the window listing a remote directory; when null, URLs can only be typed.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<IRemoteFileBrowser> CreateBrowser { get; set; }

        private void buttonBrowseFile_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog()) {
                if (textBoxFile.Text.Length > 0)
                    dialog.FileName = textBoxFile.Text;
                ConfigureFileDialogHandler?.Invoke(dialog, this);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    textBoxFile.Text = dialog.FileName;
            }
        }

        private void buttonBrowseUrl_Click(object sender, EventArgs e)
        {
            var browser = CreateBrowser?.Invoke();
            if (browser == null) return;
            // The browser lists the directory part of the typed URL; the chosen name replaces the
            // last part.
            string url = textBoxUrl.Text.Trim();
            int slash = url.LastIndexOf('/');
            string directory = slash >= 0 ? url.Substring(0, slash + 1) : url;
            browser.RemotePath = directory;
            browser.BrowserClosed += (s, args) => {
                if (!args.Cancelled && args.SelectedFileName != null)
                    textBoxUrl.Text = directory + args.SelectedFileName;
            };
            browser.Show(FindForm());
        }
    }
}
