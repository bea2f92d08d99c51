
namespace Qualara.GUI.QuickSearchGrid
{
    partial class RowColorListEditorForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOk = new System.Windows.Forms.Button();
            this.dataSourceSessionSaver = new DataSourceSessionSaver();
            this.editor = new Qualara.GUI.QuickSearchGrid.RowColorListEditor();
            this.SuspendLayout();
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point(78, 34);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(61, 23);
            this.buttonOk.TabIndex = 1;
            this.buttonOk.Text = "Close";
            this.buttonOk.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // dataSourceSessionSaver
            // 
            this.dataSourceSessionSaver.BackColor = System.Drawing.Color.DarkRed;
            this.dataSourceSessionSaver.Item = null;
            this.dataSourceSessionSaver.Location = new System.Drawing.Point(155, 35);
            this.dataSourceSessionSaver.Name = "dataSourceSessionSaver";
            this.dataSourceSessionSaver.Size = new System.Drawing.Size(26, 22);
            this.dataSourceSessionSaver.TabIndex = 2;
            this.dataSourceSessionSaver.Visible = false;
            // 
            // editor
            // 
            this.editor.AutoScroll = true;
            this.editor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.editor.DataSource = null;
            this.editor.Dock = System.Windows.Forms.DockStyle.Top;
            this.editor.Location = new System.Drawing.Point(0, 0);
            this.editor.Name = "editor";
            this.editor.Size = new System.Drawing.Size(209, 28);
            this.editor.TabIndex = 0;
            // 
            // RowColorListEditorForm
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(209, 61);
            this.Controls.Add(this.dataSourceSessionSaver);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.editor);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RowColorListEditorForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Row Colors";
            this.ResumeLayout(false);

        }

        #endregion

        private RowColorListEditor editor;
        private System.Windows.Forms.Button buttonOk;
        private DataSourceSessionSaver dataSourceSessionSaver;
    }
}
