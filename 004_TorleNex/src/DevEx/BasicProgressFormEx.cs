/*
 * A fixed-size progress dialog with a Cancel button and two progress bars, a stepped bar and a
 * marquee bar, both hidden at start so the caller picks which one to show. The title given to the
 * constructor replaces the designer caption once the form loads. CloseForm and PerformStep may be
 * called from any thread: they re-run themselves on the UI thread through Invoke and return at
 * once if the form is already disposed. CloseForm ends the dialog by setting DialogResult to OK;
 * the Cancel button ends it with Cancel.
 */
using System;
using DevExpress.XtraEditors;
using Qualara.GUI;

namespace TorleNex.DevEx
{
    public class BasicProgressFormEx : XtraForm
    {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.SimpleButton buttonCancel;
        public ProgressBarEx ProgressBarExWu;
        public DevExpress.XtraEditors.MarqueeProgressBarControl MarqueeProgressBarControlNcbi;

        #region Private Properties
        private string Title { get; set; }
        #endregion

        #region Constructor
        public BasicProgressFormEx(string title)
        {
            // A null title is rejected before any controls are built.
            if (title == null) { throw new ArgumentNullException("title"); }

            InitializeComponent();
            // Stored rather than put into Text here; the Load handler copies it into Text.
            Title = title;
        }
        #endregion

        #region Public Methods
        public void CloseForm()
        {
            if (IsDisposed) return;

            if (InvokeRequired)
            {
                try
                {
                    // Invoke re-enters CloseForm on the UI thread. ObjectDisposedException is
                    // swallowed because the form can be disposed between the IsDisposed check and
                    // the Invoke call.
                    Invoke((System.Windows.Forms.MethodInvoker)CloseForm); return;
                }
                catch (ObjectDisposedException) { }
            }
            else
                DialogResult = System.Windows.Forms.DialogResult.OK;
        }
        #endregion

        #region Event Handlers
        private void BasicProgressForm_Load(object sender, EventArgs e)
        {
            Text = Title;
        }
        #endregion

        /// <summary>
        /// Has no thread check, so it must run on the UI thread, and it does not make the bar
        /// visible. For example, (0, 50, 5) fills the bar after ten PerformStep calls.
        /// </summary>
        public void SetContinuousStyle(int min, int max, int step)
        {
            ProgressBarExWu.Minimum = min;
            ProgressBarExWu.Maximum = max;
            ProgressBarExWu.Step = step;
        }

        public void PerformStep()
        {
            if (IsDisposed) return;

            if (InvokeRequired)
            {
                // Unlike CloseForm, an ObjectDisposedException from this Invoke is not caught.
                Invoke((System.Windows.Forms.MethodInvoker)PerformStep);
                return;
            }

            ProgressBarExWu.PerformStep();
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BasicProgressFormEx));
            this.buttonCancel = new DevExpress.XtraEditors.SimpleButton();
            this.MarqueeProgressBarControlNcbi = new DevExpress.XtraEditors.MarqueeProgressBarControl();
            this.ProgressBarExWu = new ProgressBarEx();
            ((System.ComponentModel.ISupportInitialize)(this.MarqueeProgressBarControlNcbi.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ProgressBarExWu.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(184, 44);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(87, 28);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            // 
            // MarqueeProgressBarControlNcbi
            // 
            this.MarqueeProgressBarControlNcbi.EditValue = 0;
            this.MarqueeProgressBarControlNcbi.Location = new System.Drawing.Point(14, 15);
            this.MarqueeProgressBarControlNcbi.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MarqueeProgressBarControlNcbi.Name = "MarqueeProgressBarControlNcbi";
            this.MarqueeProgressBarControlNcbi.Size = new System.Drawing.Size(426, 22);
            this.MarqueeProgressBarControlNcbi.TabIndex = 3;
            this.MarqueeProgressBarControlNcbi.Visible = false;
            // 
            // ProgressBarExWu
            // 
            this.ProgressBarExWu.Location = new System.Drawing.Point(14, 9);
            this.ProgressBarExWu.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.ProgressBarExWu.Maximum = 100;
            this.ProgressBarExWu.Minimum = 0;
            this.ProgressBarExWu.Name = "ProgressBarExWu";
            this.ProgressBarExWu.Properties.EndColor = System.Drawing.Color.Red;
            this.ProgressBarExWu.Properties.ProgressViewStyle = DevExpress.XtraEditors.Controls.ProgressViewStyle.Solid;
            this.ProgressBarExWu.Properties.StartColor = System.Drawing.Color.Aqua;
            this.ProgressBarExWu.Size = new System.Drawing.Size(426, 22);
            this.ProgressBarExWu.Step = 10;
            this.ProgressBarExWu.TabIndex = 2;
            this.ProgressBarExWu.Visible = false;
            // 
            // BasicProgressFormEx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(454, 81);
            this.Controls.Add(this.MarqueeProgressBarControlNcbi);
            this.Controls.Add(this.ProgressBarExWu);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BasicProgressFormEx";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "BLAST in Progress...";
            this.Load += new System.EventHandler(this.BasicProgressForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.MarqueeProgressBarControlNcbi.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ProgressBarExWu.Properties)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
