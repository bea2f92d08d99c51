using System.ComponentModel;
using System.Windows.Forms;
using Garvanor.Controls.SyntenyMatrix;
namespace Garvanor.Forms
{
    public partial class SyntenyMatrixForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(SyntenyMatrixForm));
            this.syntenyMatrixControl = new Garvanor.Controls.SyntenyMatrix.SyntenyMatrixControlEx();
            this.SuspendLayout();
            //
            // syntenyMatrixControl
            //
            this.syntenyMatrixControl.Dock = DockStyle.Fill;
            this.syntenyMatrixControl.Location = new System.Drawing.Point(0, 0);
            this.syntenyMatrixControl.Name = "syntenyMatrixControl";
            this.syntenyMatrixControl.Size = new System.Drawing.Size(1167, 654);
            this.syntenyMatrixControl.TabIndex = 0;
            //
            // SyntenyMatrixForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1167, 654);
            this.Controls.Add(this.syntenyMatrixControl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SyntenyMatrixForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Synteny Matrix";
            this.WindowState = FormWindowState.Maximized;
            this.ResumeLayout(false);
        }

        #endregion

        private Controls.SyntenyMatrix.SyntenyMatrixControlEx syntenyMatrixControl;
    }
}
