namespace Garvanor.Controls.BirdEye
{
    partial class PrefixControl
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
            this.tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.labelName = new DevExpress.XtraEditors.LabelControl();
            this.labelPrefix = new DevExpress.XtraEditors.LabelControl();
            this.textEditPrefix = new DevExpress.XtraEditors.TextEdit();
            this.listBoxName = new DevExpress.XtraEditors.ListBoxControl();
            this.tableLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textEditPrefix.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listBoxName)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayout
            // 
            this.tableLayout.ColumnCount = 2;
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayout.Controls.Add(this.labelName, 0, 0);
            this.tableLayout.Controls.Add(this.labelPrefix, 0, 2);
            this.tableLayout.Controls.Add(this.textEditPrefix, 1, 2);
            this.tableLayout.Controls.Add(this.listBoxName, 0, 1);
            this.tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayout.Location = new System.Drawing.Point(0, 0);
            this.tableLayout.Name = "tableLayout";
            this.tableLayout.RowCount = 3;
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayout.Size = new System.Drawing.Size(122, 248);
            this.tableLayout.TabIndex = 0;
            // 
            // labelName
            // 
            this.labelName.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
            this.labelName.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.tableLayout.SetColumnSpan(this.labelName, 2);
            this.labelName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelName.Location = new System.Drawing.Point(3, 3);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(116, 13);
            this.labelName.TabIndex = 2;
            this.labelName.Text = "Very long label name goes here blah blah";
            // 
            // labelPrefix
            // 
            this.labelPrefix.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelPrefix.Location = new System.Drawing.Point(3, 228);
            this.labelPrefix.Name = "labelPrefix";
            this.labelPrefix.Size = new System.Drawing.Size(32, 13);
            this.labelPrefix.TabIndex = 3;
            this.labelPrefix.Text = "Prefix:";
            // 
            // textEditPrefix
            // 
            this.textEditPrefix.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textEditPrefix.Location = new System.Drawing.Point(41, 225);
            this.textEditPrefix.Name = "textEditPrefix";
            this.textEditPrefix.Size = new System.Drawing.Size(78, 20);
            this.textEditPrefix.TabIndex = 0;
            this.textEditPrefix.TextChanged += new System.EventHandler(this.textEditPrefix_TextChanged);
            // 
            // listBoxName
            // 
            this.tableLayout.SetColumnSpan(this.listBoxName, 2);
            this.listBoxName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxName.Location = new System.Drawing.Point(3, 22);
            this.listBoxName.Name = "listBoxName";
            this.listBoxName.Size = new System.Drawing.Size(116, 197);
            this.listBoxName.TabIndex = 1;
            // 
            // PrefixControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayout);
            this.Name = "PrefixControl";
            this.Size = new System.Drawing.Size(122, 248);
            this.tableLayout.ResumeLayout(false);
            this.tableLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textEditPrefix.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listBoxName)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayout;
        private DevExpress.XtraEditors.LabelControl labelName;
        private DevExpress.XtraEditors.LabelControl labelPrefix;
        private DevExpress.XtraEditors.TextEdit textEditPrefix;
        private DevExpress.XtraEditors.ListBoxControl listBoxName;
    }
}
