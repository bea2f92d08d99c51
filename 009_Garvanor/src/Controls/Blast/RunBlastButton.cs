/*
 * A toolbar button that starts a BLAST run. On click it checks the license session, then picks the
 * query text from a fallback chain: the override handler, then the fixed override, then the text
 * box selection, then the whole text box. It then gets a BlastFormLauncher from the container and
 * passes it the text, the configured program and this button.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using NorveRel.Blast;
using TorleNex.Common;
using DevExpress.XtraEditors;
using Qualara.GUI;
using Garvanor.Common;
using Garvanor.Forms;
using Garvanor.IoC;
using Garvanor.Properties;

namespace Garvanor.Controls.Blast
{
    [Description("Opens the BLAST form to run BLAST against the currently selected sequence. Requires the TextBox and BlastProgram properties to be set.")]
    [ToolboxItem(true)]
    public class RunBlastButton : SimpleButton
    {
        [Description("Defines the BLAST type to run: BLASTP, BLASTN, etc.")]
        [DefaultValue(BlastProgram.BlastP)]
        public BlastProgram BlastProgram { get; set; }

        private IAnyTextBox textBox;

        private IContainer components;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Control TextBox
        {
            get => textBox?.ParentControl;
            // The setter wraps any control through the AnyTextBox extension, and null clears it.
            // The getter returns the wrapper's ParentControl, not necessarily the same object that
            // was assigned.
            set => textBox = (value != null ? TorleNex.Common.AnyTextBoxExtensions.AnyTextBox(value) : null);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IAnyTextBox AnyTextBox
        {
            get => textBox;
            set => textBox = value;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string TextOverride { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Func<string> TextOverrideHandler { get; set; }

        public RunBlastButton()
        {
            InitializeComponent();
            // This matches the DefaultValue attribute, so the designer does not serialize an
            // unchanged BlastP.
            BlastProgram = BlastProgram.BlastP;
        }

        private void RunBlastButton_Click(object sender, EventArgs e)
        {
            // If the license check fails, the click does nothing.
            if (!LicenseUtils.CheckLicenseSession(null, false))
            {
                return;
            }

            var text = TextOverrideHandler?.Invoke();
            // Null or empty falls through each source in turn. For example, if the handler returns
            // "" and TextOverride is null, the selection is used.
            if (string.IsNullOrEmpty(text))
            {
                text = TextOverride;
            }

            if (string.IsNullOrEmpty(text))
            {
                // With no override text and no text box there is nothing to send, so nothing
                // happens.
                if (textBox == null)
                {
                    return;
                }
                text = textBox.SelectedText;

                // no selection, get whole sequence
                if (string.IsNullOrEmpty(text))
                {
                    text = textBox.Text;
                }
            }

            // The launcher is resolved again on each click.
            var blastCommand = Hades.Get<BlastFormLauncher>();
            blastCommand.RunBlast(text, BlastProgram, this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method hooks up the Click handler; without it the button would never launch BLAST.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.ImageOptions.Image = Resources.blast;
            this.ImageOptions.ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.LeftCenter;
            this.Text = @"Run BLAST...";
            this.Click += new EventHandler(this.RunBlastButton_Click);

            this.ResumeLayout(false);
        }
    }
}
