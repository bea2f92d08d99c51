/*
 * Lets the user pick a source from a combo box that is filled from the source table on a
 * background thread, and add new sources to that table. PopulateAsync stores the connection string
 * that both the loader and the add button later use, so it must run before a source is added.
 * Loaded ids are appended to the combo box only in the completion handler, which runs on the UI
 * thread, so a failed load leaves the list unchanged. Selection changes raise Ready so a host can
 * react.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Qualara.Db;
using Qualara.GUI;
using Qualara.Cache;

namespace LandaNor
{
	public class SourceExControl : DevExpress.XtraEditors.XtraUserControl
	{
        private string connectionString;
        #region 'worker'
        /// <summary>
        /// There is one worker per control, so calling PopulateAsync again while a load is still
        /// running makes RunWorkerAsync throw.
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();
        public SourceExControl()
        {
            InitializeComponent();

            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }

        private void worker_DoWork(object s, DoWorkEventArgs ee)
        {
            // This runs off the UI thread, so it only reads the stored connection string and hands
            // the list back through Result.
            ee.Result = LoadSources(connectionString);
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reading Result when Error is set would throw, so an error becomes null and nothing
            // is added.
            IList<string> sources = e.Error == null ? e.Result as IList<string> : null;
            if (sources != null)
                foreach (string s in sources)
                    comboBoxEditEx1.Items.Add(s);
        }
        #endregion
        public void PopulateAsync(string connectionStr)
        {
            this.connectionString=connectionStr;
            worker.RunWorkerAsync();
        }

        private IList<string> LoadSources(string connectionStr)
        {
            List<string> sources = new List<string>();

            using (QualaraDb db = new QualaraDb(connectionStr, false))
            {
                // Ids are ordered by source_id, which the add button sets to the current maximum
                // plus one, so newly added sources sort last.
                using (QualaraResultSet rs = db.SelectB("select id from source order by source_id"))
                {
                    while (rs.NextRow())
                        sources.Add(rs.GetString(0));
                }
            }
            return sources;
        }
        public string GetSource()
        {
            return comboBoxEditEx1.Text;
        }
        public event EventHandler<BoolEventArgs> Ready; //true if ready for query

        private void comboBoxEditEx1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This fires on every selection change, with true when the combo shows any text.
            Ready?.Invoke(this, new BoolEventArgs(comboBoxEditEx1.Text.Length>0));
        }

        private void buttonAddSource_Click(object sender, EventArgs e)
        {
            AddSourceForm frm = new AddSourceForm();
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                using (QualaraDb db = new QualaraDb(connectionString, false))
                {
                    string sourceStr = frm.Source;
                    // The id must match exactly, and an existing id shows a message and returns
                    // before any insert.
                    using (QualaraResultSet rs = db.SelectB("select 1 from source where id=:source", "source", sourceStr))
                    {
                        if (rs.NextRow())
                        {
                            MessageBox.Show("This source already exists");
                            return;
                        }

                    }
                    // The new source_id is computed inside the insert as the current maximum plus
                    // one; with ids up to 7, the new row gets 8.
                    db.DmlB("insert into source(id,source_id) values(:newSource,(select max(source_id) from source)+1)", "newSource", sourceStr);
                    db.Commit();

                    // The id is appended without reloading, which matches its position as the
                    // highest source_id.
                    comboBoxEditEx1.Items.Add(sourceStr);
                }
            }
        }
        public bool IsReady()
        {
            // This is true only when an item is selected, because SelectedIndex is -1 when there
            // is no selection.
            return comboBoxEditEx1.SelectedIndex>= 0;
        }
        #region 'dispose'
        private System.ComponentModel.IContainer components;
        private TorleNex.DevEx.ComboBoxEditEx comboBoxEditEx1;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.SimpleButton buttonAddSource;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.buttonAddSource = new DevExpress.XtraEditors.SimpleButton();
            this.comboBoxEditEx1 = new TorleNex.DevEx.ComboBoxEditEx();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditEx1.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(14, 17);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(37, 13);
            this.labelControl1.TabIndex = 1;
            this.labelControl1.Text = "Source:";
            // 
            // buttonAddSource
            // 
            this.buttonAddSource.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddSource.Location = new System.Drawing.Point(266, 12);
            this.buttonAddSource.Name = "buttonAddSource";
            this.buttonAddSource.Size = new System.Drawing.Size(111, 23);
            this.buttonAddSource.TabIndex = 2;
            this.buttonAddSource.Text = "Add New Source...";
            this.buttonAddSource.Click += new System.EventHandler(this.buttonAddSource_Click);
            // 
            // comboBoxEditEx1
            // 
            this.comboBoxEditEx1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxEditEx1.Location = new System.Drawing.Point(57, 14);
            this.comboBoxEditEx1.Name = "comboBoxEditEx1";
            this.comboBoxEditEx1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboBoxEditEx1.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboBoxEditEx1.Size = new System.Drawing.Size(203, 20);
            this.comboBoxEditEx1.TabIndex = 0;
            this.comboBoxEditEx1.SelectedIndexChanged += new System.EventHandler(this.comboBoxEditEx1_SelectedIndexChanged);
            // 
            // SourceExControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonAddSource);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.comboBoxEditEx1);
            this.Name = "SourceExControl";
            this.Size = new System.Drawing.Size(394, 49);
            this.Load += new System.EventHandler(this.SourceExControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditEx1.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void SourceExControl_Load(object sender, EventArgs e)
        {

        }
    }
}
