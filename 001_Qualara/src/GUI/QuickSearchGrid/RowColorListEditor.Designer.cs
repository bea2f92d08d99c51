namespace Qualara.GUI.QuickSearchGrid
{
    partial class RowColorListEditor
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStripColors = new System.Windows.Forms.ToolStrip();
            this.colorDialog = new System.Windows.Forms.ColorDialog();
            this.SuspendLayout();
            // 
            // toolStripColors
            // 
            this.toolStripColors.AllowItemReorder = true;
            this.toolStripColors.Location = new System.Drawing.Point(0, 0);
            this.toolStripColors.Name = "toolStripColors";
            this.toolStripColors.Size = new System.Drawing.Size(242, 25);
            this.toolStripColors.TabIndex = 1;
            this.toolStripColors.Text = "toolStrip1";
            // 
            // RowColorListEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.toolStripColors);
            this.DoubleBuffered = true;
            this.Name = "RowColorListEditor";
            this.Size = new System.Drawing.Size(242, 28);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStripColors;
        private System.Windows.Forms.ColorDialog colorDialog;
    }
}
