/*
 * Hosts a memo editor whose lines can be typed or loaded from a file through loadFileExecutor,
 * which hands LoadFileArgs to loadFile_execute for reading and the LoadFileResult to
 * loadFile_complete for display. When TruncateLargeTextFiles is on and a file exceeds
 * MaxFileLinesDisplay lines, only the first lines are shown, the memo is disabled and Entries
 * rereads the whole file from disk on each enumeration. Saved state is either the memo text or,
 * for a truncated file, FILE_TOKEN plus its path, which restoring reloads. A Clear link discards a
 * truncated file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using Qualara.Threading;
using DevExpress.XtraEditors;

namespace TorleNex.Common
{
    [Description("Displays a large text field, and provides methods to load its contents from a file.")]
    public class MultiLineTextBox : XtraUserControl, ISavedStateProvider
    {
        private const int CLEAR_BUTTON_PADDING = 5;
        /// <summary>
        /// Path of the last successfully loaded file; null after typed or assigned text, a failed
        /// load, a cancel or Clear.
        /// </summary>
        private string filePath;
        public const int DEFAULT_MAX_LINES = 5000;
        private readonly SingleTaskExecutor<LoadFileArgs, LoadFileResult> loadFileExecutor;
        /// <summary>
        /// True only while a truncated file is shown; it switches Entries from the memo's lines to
        /// the file on disk.
        /// </summary>
        private bool fileTooLarge;
        /// <summary>
        /// Prefix that marks saved state as a file path rather than typed text.
        /// </summary>
        private const string FILE_TOKEN = "__::FILE::__";

        private IContainer components;
        private MemoEdit memoEdit;
        private TransparentSpinnerControl spinner;
        private OpenFileDialog openFileDialog;
        private HyperlinkLabelControl linkLabelClear;
        private LabelControl labelFileNote;

        [Description("The text entered by the user (or loaded from file)")]
        public IList<string> EntryLines
        {
            // Materializes Entries, so for a truncated file this reads the whole file on every
            // get.
            get { return Entries.ToList(); }
            set { Entries = value; }
        }

        [Description("The entries entered into the text box if the contents were not selected from a file, otherwise the entries in the file.")]
        public IEnumerable<string> Entries
        {
            get
            {
                // A lazy iterator: the file is opened only when enumeration starts, so a file
                // moved or deleted since loading raises its IO error at that point, not here.
                if (fileTooLarge)
                {
                    foreach (string line in ReadLinesFromFile(filePath))
                    {
                        yield return line;
                    }
                }
                else
                {
                    foreach (string line in memoEdit.Lines)
                    {
                        yield return line;
                    }
                }
            }
            set
            {
                // Assigning lines replaces any loaded file, resetting the file state and
                // re-enabling the memo.
                filePath = null;
                fileTooLarge = false;
                memoEdit.Enabled = true;
                linkLabelClear.Visible = false;
                // Null is stored as no lines.
                memoEdit.Lines = value != null ? value.ToArray() : new string[0];
                memoEdit.DeselectAll();
            }
        }

        [Description("The maximum number of lines the control will read from file and place in the text box. If null will read all lines.")]
        [DefaultValue(DEFAULT_MAX_LINES)]
        public int? MaxFileLinesDisplay { get; set; }

        [Description("If true we will truncate the text from large text files.")]
        [DefaultValue(false)]
        public bool TruncateLargeTextFiles { get; set; }

        [Description("File name filter, in OpenFileDialog format.")]
        [DefaultValue("Text Files|*.txt|All Files|*.*")]
        public string FileNameFilter
        {
            get { return openFileDialog.Filter; }
            set { openFileDialog.Filter = value; }
        }

        [Description("If true, makes the textbox read-only")]
        [DefaultValue(false)]
        public bool ReadOnly
        {
            get { return memoEdit.Properties.ReadOnly; }
            set { memoEdit.Properties.ReadOnly = value; }
        }

        [Description("Fires when the text in the box is modified by the user or loaded from file.")]
        public event EventHandler LinesChanged;

        public MultiLineTextBox()
        {
            // Set before InitializeComponent so the designer default of DEFAULT_MAX_LINES holds
            // even when the designer writes nothing.
            MaxFileLinesDisplay = DEFAULT_MAX_LINES;
            InitializeComponent();
            spinner.BackgroundControl = memoEdit;
            spinner.AutoCenter = true;
            loadFileExecutor = new SingleTaskExecutor<LoadFileArgs, LoadFileResult>(loadFile_execute, loadFile_complete, loadFile_SetBusy, this)
            {
                AlwaysExecute = true
            };
            // Cancels any load still pending when the control is disposed.
            Disposed += (s, e) => loadFileExecutor.Cancel();
            Load += this_Load;
        }

        public bool ShowOpenFileDialog()
        {
            // Returns true when the user confirmed; the load itself starts from
            // openFileDialog_FileOk, before this returns.
            return (openFileDialog.ShowDialog(this) == DialogResult.OK);
        }

        public void BeginOpenFile(string path)
        {
            DoBeginOpenFile(path, false);
        }

        private void DoBeginOpenFile(string path, bool restorePreviousFile)
        {
            // Resets the note and the truncation flag so Entries reads the memo while the load
            // runs; filePath keeps its old value until loadFile_complete succeeds.
            labelFileNote.Visible = false;
            fileTooLarge = false;
            loadFileExecutor.Execute(new LoadFileArgs(path, restorePreviousFile));
        }

        public void CancelOpenFile()
        {
            // Clearing filePath stops a later CollectControlState from saving the abandoned file.
            filePath = null;
            loadFileExecutor.Cancel();
        }

        private void loadFile_SetBusy(bool busy)
        {
            spinner.Visible = busy;
            if (busy)
            {
                // Only disables here; re-enabling is left to loadFile_complete, which alone knows
                // whether the result was truncated.
                memoEdit.Enabled = false;
            }
        }

        private LoadFileResult loadFile_execute(LoadFileArgs args)
        {
            try
            {
                // Local flag, separate from the field; the field is set only in loadFile_complete.
                bool fileTooLarge = false;
                StringBuilder buf = new StringBuilder();
                using (IEnumerator<string> enumerator = ReadLinesFromFile(args.FilePath).GetEnumerator())
                {
                    if (TruncateLargeTextFiles && MaxFileLinesDisplay != null)
                    {
                        int count = 0;
                        while (count < MaxFileLinesDisplay && enumerator.MoveNext())
                        {
                            buf.AppendLine(enumerator.Current);
                            count++;
                        }
                        // Probes one line past the limit: with a limit of 5000, a 5001-line file
                        // keeps 5000 lines and is marked too large, while a file of exactly 5000
                        // lines is not.
                        if (enumerator.MoveNext())
                        {
                            fileTooLarge = true;
                        }
                    }
                    else
                    {
                        while (enumerator.MoveNext())
                        {
                            buf.AppendLine(enumerator.Current);
                        }
                    }
                }
                // AppendLine ends every line, including the last, with a line break.
                return new LoadFileResult(buf.ToString(), fileTooLarge);
            }
            catch (Exception e)
            {
                // Read errors are returned rather than thrown so loadFile_complete can report
                // them.
                return new LoadFileResult(e);
            }
        }

        private void loadFile_complete(LoadFileArgs args, LoadFileResult result)
        {
            if (result.Error != null)
            {
                filePath = null;
                // Cleared before the note is shown, since the resulting TextChanged hides
                // labelFileNote.
                memoEdit.Text = string.Empty;
                if (args.RestoringPreviousFile)
                {
                    // While restoring saved state the error is shown inline instead of in a
                    // message box.
                    labelFileNote.Visible = true;
                    labelFileNote.Text = "(error loading previous file)";
                    PositionLabels();
                }
                else
                {
                    MessageBox.Show("Error loading file \"" + args.FilePath + "\": " + result.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                memoEdit.Enabled = true;
            }
            else
            {
                filePath = args.FilePath;
                memoEdit.Text = result.Text;
                
                // Three cases follow: truncation off, a file over the limit, or a file that fit
                // within it.
                if (!TruncateLargeTextFiles || MaxFileLinesDisplay == null)
                {
                    // don't truncate
                    memoEdit.Enabled = true;
                }
                else if (result.FileTooLarge)
                {
                    // truncate
                    fileTooLarge = true;
                    // Disabled because the memo holds only part of the file; edits there would not
                    // reach Entries, which reads the file.
                    memoEdit.Enabled = false;
                    linkLabelClear.Visible = true;
                    linkLabelClear.BringToFront();
                    PositionLabels();
                }
                else
                {
                    // don't truncate
                    fileTooLarge = false;
                    memoEdit.Enabled = true;
                    linkLabelClear.Visible = false;
                    linkLabelClear.SendToBack();
                }
            }
        }

        private void memoEdit_TextChanged(object sender, EventArgs e)
        {
            OnLinesChanged();
            // Any edit or load hides the "loaded from file" note.
            labelFileNote.Visible = false;
        }

        private void openFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            BeginOpenFile(openFileDialog.FileName);
        }

        protected virtual void OnLinesChanged()
        {
            LinesChanged?.Invoke(this, EventArgs.Empty);
        }

        private static IEnumerable<string> ReadLinesFromFile(string filePath)
        {
            // Opens the file read-only; the reader and stream are disposed when enumeration ends
            // or is abandoned.
            using (StreamReader reader = new StreamReader(new BufferedStream(new FileStream(filePath, FileMode.Open, FileAccess.Read))))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    yield return line;
                }
            }
        }

        /// <summary>
        /// Input to loadFile_execute; RestoringPreviousFile selects the inline error note over a
        /// message box.
        /// </summary>
        struct LoadFileArgs
        {
            public readonly string FilePath;
            public readonly bool RestoringPreviousFile;
            public LoadFileArgs(string filePath, bool restoringPreviousFile)
            {
                this.FilePath = filePath;
                this.RestoringPreviousFile = restoringPreviousFile;
            }
        }

        /// <summary>
        /// Either text and a truncation flag, or an Error with empty text; loadFile_complete checks
        /// Error first.
        /// </summary>
        private struct LoadFileResult
        {
            public readonly string Text;
            public readonly bool FileTooLarge;
            public readonly Exception Error;
            public LoadFileResult(string text, bool fileTooLarge)
            {
                this.Text = text;
                this.FileTooLarge = fileTooLarge;
                this.Error = null;
            }
            public LoadFileResult(Exception error)
            {
                this.Error = error;
                this.Text = string.Empty;
                this.FileTooLarge = false;
            }
        }

        private void linkLabelClear_Click(object sender, EventArgs e)
        {
            // Drops the truncated file entirely; assigning the empty text raises LinesChanged.
            filePath = null;
            fileTooLarge = false;
            memoEdit.Enabled = true;
            linkLabelClear.Visible = false;
            memoEdit.Text = string.Empty;
        }

        private void PositionLabels()
        {
            // Centers the note in the control and pins the Clear link to the memo's top-right
            // corner, inset by CLEAR_BUTTON_PADDING and left of the vertical scroll bar.
            labelFileNote.Location = new System.Drawing.Point((Width - labelFileNote.Width) / 2, (Height - labelFileNote.Height) / 2);
            linkLabelClear.Location = new System.Drawing.Point(memoEdit.Right - linkLabelClear.Width - CLEAR_BUTTON_PADDING - SystemInformation.VerticalScrollBarWidth, memoEdit.Top + CLEAR_BUTTON_PADDING);
        }

        private void MultiLineTextBox_SizeChanged(object sender, EventArgs e)
        {
            // Both labels float over the memo, so their positions are recomputed on every resize.
            PositionLabels();
        }
        
        private void this_Load(object sender, EventArgs e)
        {
            PositionLabels();
        }

        private void labelFileNote_SizeChanged(object sender, EventArgs e)
        {
            PositionLabels();
        }

        public bool CollectControlState(out object state)
        {
            // Only a truncated file is saved as a path. Typed text and fully loaded files are
            // saved as the memo's text.
            if (filePath == null || !fileTooLarge)
            {
                state = memoEdit.Text;
            }
            else
            {
                // A path p is saved as FILE_TOKEN followed by p.
                state = FILE_TOKEN + filePath;
            }
            return false;
        }

        public void RestoreControlState(object state)
        {
            string fileName = state as string;
            // Null, non-string or empty state clears the memo.
            if (string.IsNullOrEmpty(fileName))
            {
                memoEdit.Text = string.Empty;
            }
            else if (fileName.StartsWith(FILE_TOKEN))
            {
                // Reloads with the restore flag so a missing file shows an inline note instead of
                // a dialog.
                DoBeginOpenFile(fileName.Substring(FILE_TOKEN.Length), true);
            }
            else
            {
                // Any other string is typed text saved from the memo.
                memoEdit.Text = fileName;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.memoEdit = new MemoEdit();
            this.spinner = new TransparentSpinnerControl();
            this.openFileDialog = new OpenFileDialog();
            this.linkLabelClear = new HyperlinkLabelControl();
            this.labelFileNote = new LabelControl();
            ((ISupportInitialize)(this.memoEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // memoEdit
            // 
            this.memoEdit.Dock = DockStyle.Fill;
            this.memoEdit.Location = new System.Drawing.Point(0, 0);
            this.memoEdit.Margin = new Padding(0);
            this.memoEdit.Name = "memoEdit";
            this.memoEdit.Properties.HideSelection = false;
            this.memoEdit.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
            this.memoEdit.Size = new System.Drawing.Size(261, 376);
            this.memoEdit.TabIndex = 4;
            this.memoEdit.TextChanged += new EventHandler(this.memoEdit_TextChanged);
            // 
            // spinner
            // 
            this.spinner.AutoCenter = true;
            this.spinner.BackColor = System.Drawing.Color.Transparent;
            this.spinner.FirstBladeColor = System.Drawing.Color.Black;
            this.spinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
            this.spinner.Location = new System.Drawing.Point(106, 164);
            this.spinner.Name = "spinner";
            this.spinner.Size = new System.Drawing.Size(48, 48);
            this.spinner.TabIndex = 3;
            this.spinner.Text = "Loading...";
            this.spinner.Visible = false;
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Text Files|*.txt|All Files|*.*";
            this.openFileDialog.FileOk += new CancelEventHandler(this.openFileDialog_FileOk);
            // 
            // linkLabelClear
            // 
            this.linkLabelClear.Appearance.ForeColor = System.Drawing.SystemColors.Highlight;
            this.linkLabelClear.Appearance.LinkColor = System.Drawing.SystemColors.Highlight;
            this.linkLabelClear.Appearance.Options.UseForeColor = true;
            this.linkLabelClear.Appearance.Options.UseLinkColor = true;
            this.linkLabelClear.Appearance.Options.UsePressedColor = true;
            this.linkLabelClear.Appearance.Options.UseVisitedColor = true;
            this.linkLabelClear.Appearance.PressedColor = System.Drawing.SystemColors.Highlight;
            this.linkLabelClear.Appearance.VisitedColor = System.Drawing.SystemColors.Highlight;
            this.linkLabelClear.AppearancePressed.ForeColor = System.Drawing.Color.Red;
            this.linkLabelClear.AppearancePressed.Options.UseForeColor = true;
            this.linkLabelClear.Cursor = Cursors.Hand;
            this.linkLabelClear.Location = new System.Drawing.Point(214, 3);
            this.linkLabelClear.Name = "linkLabelClear";
            this.linkLabelClear.Size = new System.Drawing.Size(25, 13);
            this.linkLabelClear.TabIndex = 5;
            this.linkLabelClear.Text = "Clear";
            this.linkLabelClear.Visible = false;
            this.linkLabelClear.Click += new EventHandler(this.linkLabelClear_Click);
            // 
            // labelFileNote
            // 
            this.labelFileNote.Anchor = AnchorStyles.None;
            this.labelFileNote.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.labelFileNote.Appearance.BackColor2 = System.Drawing.Color.Transparent;
            this.labelFileNote.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
            this.labelFileNote.Appearance.Options.UseBackColor = true;
            this.labelFileNote.Appearance.Options.UseForeColor = true;
            this.labelFileNote.Appearance.Options.UseTextOptions = true;
            this.labelFileNote.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.labelFileNote.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.labelFileNote.Location = new System.Drawing.Point(122, 329);
            this.labelFileNote.Name = "labelFileNote";
            this.labelFileNote.Size = new System.Drawing.Size(82, 13);
            this.labelFileNote.TabIndex = 6;
            this.labelFileNote.Text = "(loaded from file)";
            this.labelFileNote.Visible = false;
            this.labelFileNote.SizeChanged += new EventHandler(this.labelFileNote_SizeChanged);
            // 
            // MultiLineTextBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.labelFileNote);
            this.Controls.Add(this.linkLabelClear);
            this.Controls.Add(this.spinner);
            this.Controls.Add(this.memoEdit);
            this.Name = "MultiLineTextBox";
            this.Size = new System.Drawing.Size(261, 376);
            this.SizeChanged += new EventHandler(this.MultiLineTextBox_SizeChanged);
            ((ISupportInitialize)(this.memoEdit.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
