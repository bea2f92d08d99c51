namespace Qualara.GUI
{
    partial class QualaraRichTextBox
    {
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.ContextMenuStrip contextMenuStrip1;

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
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            // 
            // QualaraRichTextBox
            // 
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.ResumeLayout(false);
        }
    }
}
