/*
 * Shows a FileSourceControl in a dialog and can copy the chosen remote file to a local path before
 * the dialog closes. When the download box is checked and a target is set, OK builds a
 * DownloadArgs and hands it to a single-task executor. The executor was given download_Work,
 * download_Complete, download_Error and download_Busy as callbacks, and progress arrives through
 * download_Progress. The completion callback closes the dialog with OK, after which Path reports
 * the local file. Cancel and FormClosing both cancel the executor.
 */
using Qualara.Common;
using Qualara.IO;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Qualara.GUI.FileSource
{
    [Description("Hosts the FileSourceControl in a dialog")]
    public class FileSourceForm : Form
    {
        /// <summary>
        /// Built in the constructor with the form's callbacks; download_Work writes its Progress
        /// during the copy.
        /// </summary>
        private readonly Qualara.Threading.SingleTaskExecutor<DownloadArgs, string> downloadExecutor;
        /// <summary>
        /// Used as the total length when the source gives no file size; download_Progress shows a
        /// marquee for it.
        /// </summary>
        private const long UNKNOWN = -1;

        #region Designer Controls
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel layoutMain;
        private FileSourceControl fileSourceControl;
        private Button buttonOk;
        private Button buttonCancel;
        private CheckBox checkBoxDownload;
        private TextBox textBoxDownload;
        private Button buttonBrowse;
        private ProgressBar progressDownload;
        private SaveFileDialog saveFileDialog;
        #endregion

        #region Public Properties
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Path
        {
            get
            {
                // A chosen download makes the local copy the result instead of the remote path.
                if (LocalDownloadSelected) return textBoxDownload.Text;
                return fileSourceControl.Path;
            }
        }

        [Description("Gets or sets the currently selected tab.")]
        [DefaultValue(FileSourceControl.FileSourceType.File)]
        public FileSourceControl.FileSourceType SelectedFileSourceType
        {
            get { return fileSourceControl.SelectedFileSourceType; }
            set { fileSourceControl.SelectedFileSourceType = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Action<OpenFileDialog, FileSourceControl> ConfigureFileDialogHandler { get { return fileSourceControl.ConfigureFileDialogHandler; } set { fileSourceControl.ConfigureFileDialogHandler = value; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<IRemoteFileBrowser> CreateBrowser { get { return fileSourceControl.CreateBrowser; } set { fileSourceControl.CreateBrowser = value; } }
        #endregion

        #region Constructor
        public FileSourceForm()
        {
            InitializeComponent();
            // The executor is created after InitializeComponent because its callbacks touch
            // controls created there.
            this.downloadExecutor = new Qualara.Threading.SingleTaskExecutor<DownloadArgs, string>(download_Work, download_Complete, download_Error, download_Busy, this, null)
            {
                 AlwaysExecute = true
            };
            this.downloadExecutor.ProgressReported += download_Progress;
        }

        /// <summary>
        /// Copies only the first file the source yields to a.LocalFile and returns that path,
        /// throwing IOException when the source has no files.
        /// </summary>
        private string download_Work(DownloadArgs a)
        {
            using (var source = FileSourceFactory.GetFileSource(a.RemoteUrl, null))
            {
                if (!source.NextFile())
                    throw new IOException("No files found at the download location.");

                long length = source.CurrentRawFileInfo?.FileLength ?? UNKNOWN;

                // File.OpenWrite does not truncate, so without this delete a shorter download
                // would leave stale bytes from an older, longer file.
                if (File.Exists(a.LocalFile))
                    File.Delete(a.LocalFile);

                byte[] buffer = new byte[10 * 1024];
                var sw = Stopwatch.StartNew();
                using (var input = source.CurrentFileStream)
                using (var output = File.OpenWrite(a.LocalFile))
                {
                    Int64 copied = 0;
                    int read;
                    int readLength = buffer.Length;

                    while (0 < (read = input.Read(buffer, 0, readLength)))
                    {
                        output.Write(buffer, 0, read);
                        copied += read;
                        // Progress is reported only once a second has passed since the copy began;
                        // the stopwatch is never restarted, so from then on every chunk reports.
                        if (sw.ElapsedMilliseconds >= 1000)
                        {
                            // Values are clamped into int range: a 3 GB copy reports int.MaxValue,
                            // and an unknown length stays -1.
                            this.downloadExecutor.Progress = new Threading.ProgressInfo((int)Math.Min(copied, int.MaxValue), (int)Math.Min(length, int.MaxValue));
                        }
                    }
                    output.Flush();
                }
                return a.LocalFile;
            }
        }

        private void download_Progress(object sender, Threading.ProgressInfoEventArgs e)
        {
            var p = e.Progress;
            // A maximum of zero or less means the length is unknown, so an indeterminate bar is
            // shown.
            if (p.Maximum <= 0)
            {
                this.progressDownload.Style = ProgressBarStyle.Marquee;
            }
            else
            {
                this.progressDownload.Style = ProgressBarStyle.Continuous;
                // Maximum is set before Value so the new value falls inside the range; each is
                // assigned only when it changed.
                if (this.progressDownload.Maximum != p.Maximum)
                    this.progressDownload.Maximum = p.Maximum;
                if (this.progressDownload.Value != p.Progress)
                    this.progressDownload.Value = p.Progress;
            }
        }

        /// <summary>
        /// Reports the failure; download_Busy then re-enables the controls so the user can retry.
        /// </summary>
        private void download_Error(DownloadArgs a, Exception ex)
        {
            MessageBox.Show("Error downloading file:\n" + ex.FullMessage(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows the bar while the download runs; when it stops, the checkbox and browse button
        /// become usable again.
        /// </summary>
        private void download_Busy(bool b)
        {
            this.progressDownload.Visible = b;
            if (!b) EnableDownload(true);
        }

        /// <summary>
        /// DialogResult is set before Close so the caller sees OK.
        /// </summary>
        private void download_Complete(DownloadArgs arg1, string arg2)
        {
            this.DialogResult = DialogResult.OK;
            Close();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// With a download selected, the dialog stays open until the executor completes; otherwise
        /// it closes at once.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (LocalDownloadSelected)
            {
                EnableDownload(false);
                this.downloadExecutor.Execute(new DownloadArgs(fileSourceControl.Path, textBoxDownload.Text), false, null);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void EnableDownload(bool enabled)
        {
            checkBoxDownload.Enabled = enabled;
            buttonBrowse.Enabled = enabled;
        }

        /// <summary>
        /// Stops any running download before the dialog closes as cancelled.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.downloadExecutor.Cancel();
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            ShowSaveFileDialog();
        }

        /// <summary>
        /// Suggests the remote file's name as the save name. GetFileName can throw on characters
        /// that are invalid in a path, so an empty name is used then. Declining the dialog unchecks
        /// the box.
        /// </summary>
        private void ShowSaveFileDialog()
        {
            string filename;
            try { filename = System.IO.Path.GetFileName(fileSourceControl.Path); }
            catch { filename = string.Empty; }
            saveFileDialog.FileName = filename;
            if (saveFileDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                textBoxDownload.Text = saveFileDialog.FileName;
            }
            else
                checkBoxDownload.Checked = false;
        }

        private void checkBoxDownload_CheckedChanged(object sender, EventArgs e)
        {
            // Only checking opens the dialog. When the dialog unchecks the box, this handler runs
            // again with Checked false and does nothing.
            if (checkBoxDownload.Checked)
                ShowSaveFileDialog();
        }

        /// <summary>
        /// Both conditions are needed: a checked box with an empty target falls back to the
        /// control's path.
        /// </summary>
        private bool LocalDownloadSelected { get { return checkBoxDownload.Checked && !string.IsNullOrEmpty(textBoxDownload.Text); } }

        /// <summary>
        /// Also covers closing by the title bar, so no download keeps writing after the form is
        /// gone.
        /// </summary>
        private void FileSourceForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.downloadExecutor.Cancel();
        }
        #endregion

        #region .NET Code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            layoutMain = new TableLayoutPanel();
            fileSourceControl = new FileSourceControl();
            buttonOk = new Button();
            buttonCancel = new Button();
            checkBoxDownload = new CheckBox();
            textBoxDownload = new TextBox();
            buttonBrowse = new Button();
            saveFileDialog = new SaveFileDialog();
            progressDownload = new ProgressBar();
            layoutMain.SuspendLayout();
            SuspendLayout();
            // 
            // layoutMain
            // 
            layoutMain.ColumnCount = 4;
            layoutMain.ColumnStyles.Add(new ColumnStyle());
            layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layoutMain.ColumnStyles.Add(new ColumnStyle());
            layoutMain.ColumnStyles.Add(new ColumnStyle());
            layoutMain.Controls.Add(fileSourceControl, 0, 0);
            layoutMain.Controls.Add(buttonOk, 2, 3);
            layoutMain.Controls.Add(buttonCancel, 3, 3);
            layoutMain.Controls.Add(checkBoxDownload, 0, 1);
            layoutMain.Controls.Add(textBoxDownload, 1, 1);
            layoutMain.Controls.Add(buttonBrowse, 3, 1);
            layoutMain.Controls.Add(progressDownload, 0, 2);
            layoutMain.Dock = DockStyle.Fill;
            layoutMain.Location = new System.Drawing.Point(0, 0);
            layoutMain.Name = "layoutMain";
            layoutMain.RowCount = 4;
            layoutMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layoutMain.RowStyles.Add(new RowStyle());
            layoutMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 8F));
            layoutMain.RowStyles.Add(new RowStyle());
            layoutMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            layoutMain.Size = new System.Drawing.Size(523, 244);
            layoutMain.TabIndex = 0;
            // 
            // fileSourceControl
            // 
            layoutMain.SetColumnSpan(fileSourceControl, 4);
            fileSourceControl.Dock = DockStyle.Fill;
            fileSourceControl.Location = new System.Drawing.Point(3, 3);
            fileSourceControl.Name = "fileSourceControl";
            fileSourceControl.Size = new System.Drawing.Size(517, 172);
            fileSourceControl.TabIndex = 0;
            // 
            // buttonOk
            // 
            buttonOk.Location = new System.Drawing.Point(357, 218);
            buttonOk.Margin = new Padding(3, 3, 10, 3);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new System.Drawing.Size(75, 23);
            buttonOk.TabIndex = 1;
            buttonOk.Text = "&Ok";
            buttonOk.UseVisualStyleBackColor = true;
            buttonOk.Click += buttonOk_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(445, 218);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 2;
            buttonCancel.Text = "&Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += buttonCancel_Click;
            // 
            // checkBoxDownload
            // 
            checkBoxDownload.Anchor = AnchorStyles.Right;
            checkBoxDownload.AutoSize = true;
            checkBoxDownload.Location = new System.Drawing.Point(3, 184);
            checkBoxDownload.Name = "checkBoxDownload";
            checkBoxDownload.Size = new System.Drawing.Size(151, 17);
            checkBoxDownload.TabIndex = 3;
            checkBoxDownload.Text = "Download before opening:";
            checkBoxDownload.UseVisualStyleBackColor = true;
            checkBoxDownload.CheckedChanged += checkBoxDownload_CheckedChanged;
            // 
            // textBoxDownload
            // 
            textBoxDownload.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            layoutMain.SetColumnSpan(textBoxDownload, 2);
            textBoxDownload.Location = new System.Drawing.Point(160, 182);
            textBoxDownload.Name = "textBoxDownload";
            textBoxDownload.ReadOnly = true;
            textBoxDownload.Size = new System.Drawing.Size(279, 20);
            textBoxDownload.TabIndex = 4;
            // 
            // buttonBrowse
            // 
            buttonBrowse.Anchor = AnchorStyles.Left;
            buttonBrowse.Location = new System.Drawing.Point(445, 181);
            buttonBrowse.Name = "buttonBrowse";
            buttonBrowse.Size = new System.Drawing.Size(75, 23);
            buttonBrowse.TabIndex = 5;
            buttonBrowse.Text = "&Browse...";
            buttonBrowse.UseVisualStyleBackColor = true;
            buttonBrowse.Click += buttonBrowse_Click;
            // 
            // saveFileDialog
            // 
            saveFileDialog.RestoreDirectory = true;
            // 
            // progressDownload
            // 
            layoutMain.SetColumnSpan(progressDownload, 4);
            progressDownload.Dock = DockStyle.Fill;
            progressDownload.ForeColor = System.Drawing.Color.DarkGreen;
            progressDownload.Location = new System.Drawing.Point(5, 208);
            progressDownload.Margin = new Padding(5, 1, 5, 1);
            progressDownload.Name = "progressDownload";
            progressDownload.Size = new System.Drawing.Size(513, 6);
            progressDownload.TabIndex = 6;
            progressDownload.Visible = false;
            // 
            // FileSourceForm
            // 
            AcceptButton = buttonOk;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(523, 244);
            Controls.Add(layoutMain);
            MinimizeBox = false;
            Name = "FileSourceForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Open File";
            FormClosing += FileSourceForm_FormClosing;
            layoutMain.ResumeLayout(false);
            layoutMain.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Holds the remote source and local target for one download, with value equality over both
        /// strings.
        /// </summary>
        private struct DownloadArgs : IEquatable<DownloadArgs>
        {
            public readonly string RemoteUrl, LocalFile;

            public DownloadArgs(string remoteUrl, string localFile)
            {
                RemoteUrl = remoteUrl;
                LocalFile = localFile;
            }

            public bool Equals(DownloadArgs other)
            {
                return this.RemoteUrl == other.RemoteUrl && this.LocalFile == other.LocalFile;
            }

            public override bool Equals(object obj)
            {
                if (obj is DownloadArgs)
                {
                    var a = (DownloadArgs)obj;
                    return Equals(a);
                }
                else
                    return false;
            }
            public override int GetHashCode()
            {
                // Combines the two hashes with a multiply and XOR, treating a null string as 0.
                return (this.RemoteUrl != null ? this.RemoteUrl.GetHashCode() : 0)*397 ^ (this.LocalFile != null ? this.LocalFile.GetHashCode() : 0);
            }
        }
        #endregion

    }
}
