/*
 * Shows a progress bar, a status label and a scrolling log while a caller reports work through the
 * SetProgress overloads. The caller sets the bar's maximum first. It then either lets the form
 * count items itself or passes explicit counts and messages. Whenever the form closes, for any
 * reason, the callback given to the constructor runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI
{
    public class ProgressForm : Form
    {
        public delegate void CallbackDelegate();
        private readonly CallbackDelegate callback;
        /// <summary>
        /// Counter used by the parameterless SetProgress; only ResetProgress clears it.
        /// </summary>
        private int processedItems;

        public ProgressForm(CallbackDelegate delegat)
        {
            InitializeComponent();
            callback = delegat;
        }

        public void SetMaximum(int nMax)
        {
            progressBar1.Maximum = nMax;
            // Also darkens the background to half of each ActiveCaption color channel, keeping its
            // alpha.
            BackColor = Color.FromArgb(SystemColors.ActiveCaption.A, SystemColors.ActiveCaption.R / 2,
                SystemColors.ActiveCaption.G / 2, SystemColors.ActiveCaption.B / 2);
        }

        public void SetProgress()
        {
            // Pre-increment, so the first call after a reset reports 1 of Maximum.
            SetProgress(++processedItems);
        }

        public void ResetProgress()
        {
            processedItems = 0;
        }

        public void SetProgress(int nProcessed)
        {
            labelText.Message = string.Format("processed {0} of {1}", nProcessed, progressBar1.Maximum);
            // The guard keeps the temporary value within Maximum, because ProgressBar.Value
            // rejects values above it.
            if (nProcessed < progressBar1.Maximum)
                progressBar1.Value = nProcessed + 1; // to make the animation smooth
            progressBar1.Value = nProcessed;
            labelText.Refresh();
        }

        public void SetProgress(int nProcessed, string message)
        {
            labelText.Message = message;
            progressBar1.Value = nProcessed;
            labelText.Refresh();
        }

        public void SetProgress(int nProcessed, string message, string appendToLog)
        {
            // A null message falls back to the same "processed n of max" text as SetProgress(int).
            labelText.Message = message ?? string.Format("processed {0} of {1}", nProcessed, progressBar1.Maximum);
            boxLogMessage.Text += appendToLog + "\r\n";
            // Moving the caret to the end and scrolling keeps the newest log line in view.
            boxLogMessage.SelectionStart = boxLogMessage.Text.Length;
            boxLogMessage.ScrollToCaret();
            labelText.Refresh();
            progressBar1.Value = nProcessed;
        }

        private void ProgressForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (callback != null)
                callback.Invoke();
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // The designer labels the button "Stop"; a click closes the form only after the caller
            // has changed its text to "Close".
            if (ButtonCancel.Text == "Close")
            {
                Close();
            }
        }

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            progressBar1 = new ProgressBar();
            ButtonCancel = new Button();
            boxLogMessage = new TextBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            panel1 = new Panel();
            labelText = new ShadowLabel();
            tableLayoutPanel1.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // progressBar1
            // 
            progressBar1.Location = new System.Drawing.Point(10, 15);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new System.Drawing.Size(274, 16);
            progressBar1.TabIndex = 0;
            //
            // ButtonCancel
            //
            ButtonCancel.DialogResult = DialogResult.Cancel;
            ButtonCancel.ForeColor = SystemColors.ControlText;
            ButtonCancel.Location = new System.Drawing.Point(290, 9);
            ButtonCancel.Name = "ButtonCancel";
            ButtonCancel.Size = new System.Drawing.Size(87, 23);
            ButtonCancel.TabIndex = 2;
            ButtonCancel.Text = "Stop";
            ButtonCancel.UseVisualStyleBackColor = true;
            ButtonCancel.Click += ButtonCancel_Click;
            // 
            // boxLogMessage
            // 
            boxLogMessage.BackColor = SystemColors.InactiveBorder;
            boxLogMessage.Dock = DockStyle.Fill;
            boxLogMessage.Font = new Font("Courier New", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            boxLogMessage.Location = new System.Drawing.Point(3, 63);
            boxLogMessage.Multiline = true;
            boxLogMessage.Name = "boxLogMessage";
            boxLogMessage.ScrollBars = ScrollBars.Vertical;
            boxLogMessage.Size = new System.Drawing.Size(415, 253);
            boxLogMessage.TabIndex = 4;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(boxLogMessage, 0, 1);
            tableLayoutPanel1.Controls.Add(panel1, 0, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new System.Drawing.Size(421, 319);
            tableLayoutPanel1.TabIndex = 5;
            // 
            // panel1
            // 
            panel1.Controls.Add(progressBar1);
            panel1.Controls.Add(labelText);
            panel1.Controls.Add(ButtonCancel);
            panel1.Dock = DockStyle.Fill;
            panel1.Location = new System.Drawing.Point(3, 3);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(415, 54);
            panel1.TabIndex = 5;
            // 
            // labelText
            //
            labelText.ForeColor = SystemColors.ButtonFace;
            labelText.Location = new System.Drawing.Point(9, 37);
            labelText.Message = "processing...";
            labelText.Name = "labelText";
            labelText.ShadowColor = Color.Black;
            labelText.Size = new System.Drawing.Size(166, 20);
            labelText.TabIndex = 3;
            // 
            // ProgressForm
            //
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(64, 64, 64);
            ClientSize = new System.Drawing.Size(421, 319);
            Controls.Add(tableLayoutPanel1);
            DoubleBuffered = true;
            Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            ForeColor = SystemColors.ActiveCaptionText;
            Name = "ProgressForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Progress...";
            FormClosed += ProgressForm_FormClosed;
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Public, like boxLogMessage, so code outside the form can relabel it.
        /// </summary>
        public Button ButtonCancel;
        private IContainer components;
        private ProgressBar progressBar1;
        private ShadowLabel labelText;
        public TextBox boxLogMessage;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
    }
}
