/*
 * Shows a keyword list as comma-separated text in an embedded MultiLineTextBox and turns edits
 * back into a keyword list on demand. Assigning Keywords writes the joined text with change
 * tracking switched off. User edits raise LinesChanged, which marks the list dirty and re-raises
 * as SearchTextChanged. Reading Keywords reparses the box's EntryLines through KeywordUtils only
 * when dirty, so repeated reads between edits reuse the cached list. The open-file button and
 * saved state go straight to the inner box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;

namespace TorleNex.Common
{
    [Description("Similar to KeywordEntryBox, but displays the entire box inline.")]
    public class KeywordEntryList : XtraUserControl, ISavedStateProvider
    {
        /// <summary>
        /// Cached parse result, always a List created by this control and refilled in place by
        /// ParseKeywords; callers only ever get copies of it.
        /// </summary>
        private IList<string> keywords;
        /// <summary>
        /// False only while DisplayKeywords writes the text, so that write is not taken for a user
        /// edit.
        /// </summary>
        private bool eventsEnabled;
        /// <summary>
        /// Set when the box changed after the last parse; the cached list is stale until
        /// ParseKeywords clears this flag.
        /// </summary>
        private bool dirty;

        private IContainer components;
        private TableLayoutPanel layoutMain;
        private MultiLineTextBox textBox;
        private SimpleButton openFileButton;

        [Description("The list of keywords displayed in this control.")]
        public IList<string> Keywords
        {
            get
            {
                if (dirty)
                {
                    ParseKeywords();
                }
                // Returns a copy, so callers cannot change the cache.
                return keywords.ToList();
            }
            set
            {
                // Copies the caller's list; a null value makes ToList throw before anything is
                // displayed.
                keywords = value.ToList();
                DisplayKeywords();
                // Raised here directly because change events are switched off while
                // DisplayKeywords writes the text.
                OnSearchTextChanged();
            }
        }

        [Description("The literal search text typed by the user.")]
        public string SearchText
        {
            get
            {
                return textBox.Text;
            }
        }

        [Description("Fires when the search text is changed, either by direct user input or by pasting values into the popup form")]
        public event EventHandler SearchTextChanged;

        public KeywordEntryList()
        {
            InitializeComponent();
            eventsEnabled = true;
            dirty = false;
            this.keywords = new List<string>();
        }

        private void DisplayKeywords()
        {
            eventsEnabled = false;
            try
            {
                if (keywords == null || keywords.Count < 1)
                {
                    textBox.Text = "";
                    return;
                }

                textBox.Text = QualaraUtil.JoinString(keywords, ", ");
            }
            finally
            {
                // Restored in finally so an exception while writing the text cannot leave later
                // user edits ignored.
                eventsEnabled = true;
            }
        }

        private void textBox_LinesChanged(object sender, EventArgs e)
        {
            if (eventsEnabled)
            {
                dirty = true;
                OnSearchTextChanged();
            }
        }

        private void openFileButton_Click(object sender, EventArgs e)
        {
            // The result is not needed here: the chosen file is loaded from the dialog's FileOk
            // handler inside MultiLineTextBox.
            textBox.ShowOpenFileDialog();
        }

        private void ParseKeywords()
        {
            // Cleared and refilled rather than replaced so the field stays the same List instance;
            // for example, box lines "a, b" and "c" give a, b, c.
            keywords.Clear();
            QualaraUtil.AddRange(keywords, KeywordUtils.ParseKeywords(textBox.EntryLines));
            dirty = false;
        }

        protected virtual void OnSearchTextChanged()
        {
            SearchTextChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CollectControlState(out object state)
        {
            textBox.CollectControlState(out state);
            return false;
        }

        public void RestoreControlState(object state)
        {
            textBox.RestoreControlState(state);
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
            this.layoutMain = new TableLayoutPanel();
            this.openFileButton = new SimpleButton();
            this.textBox = new MultiLineTextBox();
            this.layoutMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 1;
            this.layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.layoutMain.Controls.Add(this.openFileButton, 0, 1);
            this.layoutMain.Controls.Add(this.textBox, 0, 0);
            this.layoutMain.Dock = DockStyle.Fill;
            this.layoutMain.Location = new Point(0, 0);
            this.layoutMain.Margin = new Padding(0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 2;
            this.layoutMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new RowStyle());
            this.layoutMain.Size = new Size(285, 406);
            this.layoutMain.TabIndex = 0;
            // 
            // openFileButton
            // 
            this.openFileButton.Location = new Point(3, 380);
            this.openFileButton.LookAndFeel.UseDefaultLookAndFeel = false;
            this.openFileButton.Name = "openFileButton";
            this.openFileButton.Size = new Size(75, 23);
            this.openFileButton.TabIndex = 4;
            this.openFileButton.Text = "Open File...";
            this.openFileButton.Click += new EventHandler(this.openFileButton_Click);
            // 
            // textBox
            // 
            this.textBox.Dock = DockStyle.Fill;
            this.textBox.EntryLines = new string[0];
            this.textBox.Location = new Point(3, 3);
            this.textBox.LookAndFeel.UseDefaultLookAndFeel = false;
            this.textBox.Name = "textBox";
            this.textBox.Size = new Size(279, 371);
            this.textBox.TabIndex = 0;
            this.textBox.LinesChanged += new EventHandler(this.textBox_LinesChanged);
            // 
            // KeywordEntryList
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.layoutMain);
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "KeywordEntryList";
            this.Size = new Size(285, 406);
            this.layoutMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
