/*
 * Shows a button with a 4-pixel progress strip across its bottom edge, and the strip stays hidden
 * while no progress is set. Progress is stored directly in the bar's EditValue and Maximum. The
 * getter rebuilds a ProgressInfo from them and returns null when EditValue is not an int. Click
 * subscriptions are forwarded straight to the inner button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Threading;

namespace TorleNex.Common
{
    [Description("Displays a button with a progress bar underneath it")]
    public class ProgressButton
        : DevExpress.XtraEditors.XtraUserControl
    {
        private IContainer components;
        private DevExpress.XtraEditors.SimpleButton button;
        private DevExpress.XtraEditors.ProgressBarControl progressBar;

        /// <summary>
        /// Text to show on the button.
        /// </summary>
        [Description("Text to show on the button.")]
        [DefaultValue("Button")]
        public string ButtonText
        {
            get { return this.button.Text; }
            set { this.button.Text = value; }
        }

        /// <summary>
        /// The progress to display, or null if there's no progress to show
        /// </summary>
        [Description("The progress to display, or null if there's no progress to show")]
        [Browsable(false)]
        public ProgressInfo Progress
        {
            get
            {
                object o = progressBar.EditValue;
                // A cleared bar holds null, which is reported as no progress.
                if (o == null || !(o is int))
                    return null;

                return new ProgressInfo((int)o, progressBar.Properties.Maximum);
            }

            set
            {
                // Null both clears the bar and hides it, so the button shows alone.
                if (value == null)
                {
                    progressBar.EditValue = null;
                    progressBar.Visible = false;
                }
                else
                {
                    progressBar.EditValue = value.Progress;
                    progressBar.Properties.Maximum = value.Maximum;
                    progressBar.Visible = true;
                }
            }
        }

        /// <summary>
        /// Fires when the button is clicked.
        /// </summary>
        [Description("Fires when the button is clicked.")]
        public event EventHandler ButtonClick
        {
            // Handlers attach to the inner button's Click, so their sender is that SimpleButton,
            // not this control.
            add { this.button.Click += value; }
            remove { this.button.Click -= value; }
        }

        public ProgressButton()
        {
            this.InitializeComponent();

            // Discards the designer's sample EditValue of 30 and hides the bar until real progress
            // arrives.
            this.Progress = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The bar is added before the button, so it is at the front of the z-order and draws over
        /// the button's bottom 4 pixels.
        /// </summary>
        private void InitializeComponent()
        {
            this.button = new DevExpress.XtraEditors.SimpleButton();
            this.progressBar = new DevExpress.XtraEditors.ProgressBarControl();
            ((ISupportInitialize)(this.progressBar.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // button
            // 
            this.button.Dock = DockStyle.Fill;
            this.button.Location = new Point(0, 0);
            this.button.LookAndFeel.UseDefaultLookAndFeel = false;
            this.button.Margin = new Padding(0);
            this.button.Name = "button";
            this.button.Size = new Size(150, 26);
            this.button.TabIndex = 0;
            this.button.Text = "Button";
            // 
            // progressBar
            // 
            this.progressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar.EditValue = 30;
            this.progressBar.Location = new Point(0, 21);
            this.progressBar.Margin = new Padding(0);
            this.progressBar.Name = "progressBar";
            this.progressBar.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.progressBar.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
            this.progressBar.Properties.LookAndFeel.UseWindowsXPTheme = true;
            this.progressBar.Properties.PercentView = false;
            this.progressBar.Properties.ProgressViewStyle = DevExpress.XtraEditors.Controls.ProgressViewStyle.Broken;
            this.progressBar.Size = new Size(150, 4);
            this.progressBar.TabIndex = 2;
            this.progressBar.Visible = false;
            // 
            // ProgressButton
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.button);
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "ProgressButton";
            this.Size = new Size(150, 26);
            ((ISupportInitialize)(this.progressBar.Properties)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
