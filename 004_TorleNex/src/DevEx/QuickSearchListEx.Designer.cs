namespace TorleNex.DevEx {
    partial class QuickSearchListEx {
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
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            layoutMain = new System.Windows.Forms.TableLayoutPanel();
            checkedListBoxControl = new DevExpress.XtraEditors.CheckedListBoxControl();
            findPanelEx = new Common.FindPanelEx();
            buttonFind = new DevExpress.XtraEditors.SimpleButton();
            spinner = new global::Qualara.GUI.TransparentSpinnerControl();
            layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)checkedListBoxControl).BeginInit();
            SuspendLayout();
            // 
            // layoutMain
            // 
            layoutMain.ColumnCount = 2;
            layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 0F));
            layoutMain.Controls.Add(checkedListBoxControl, 0, 1);
            layoutMain.Controls.Add(findPanelEx, 0, 0);
            layoutMain.Controls.Add(buttonFind, 1, 0);
            layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            layoutMain.Location = new System.Drawing.Point(0, 0);
            layoutMain.Name = "layoutMain";
            layoutMain.RowCount = 2;
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            layoutMain.Size = new System.Drawing.Size(439, 288);
            layoutMain.TabIndex = 0;
            // 
            // checkedListBoxControl
            // 
            checkedListBoxControl.AllowHtmlDraw = DevExpress.Utils.DefaultBoolean.False;
            layoutMain.SetColumnSpan(checkedListBoxControl, 2);
            checkedListBoxControl.Dock = System.Windows.Forms.DockStyle.Fill;
            checkedListBoxControl.IncrementalSearch = true;
            checkedListBoxControl.Location = new System.Drawing.Point(3, 29);
            checkedListBoxControl.Name = "checkedListBoxControl";
            checkedListBoxControl.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            checkedListBoxControl.Size = new System.Drawing.Size(433, 256);
            checkedListBoxControl.TabIndex = 1;
            checkedListBoxControl.ItemCheck += checkedListBoxControl_ItemCheck;
            // 
            // findPanelEx
            // 
            findPanelEx.Dock = System.Windows.Forms.DockStyle.Fill;
            findPanelEx.Location = new System.Drawing.Point(3, 3);
            findPanelEx.LookAndFeel.UseDefaultLookAndFeel = false;
            findPanelEx.Name = "findPanelEx";
            findPanelEx.Size = new System.Drawing.Size(433, 20);
            findPanelEx.TabIndex = 2;
            findPanelEx.SearchTextChanged += Search;
            // 
            // buttonFind
            // 
            buttonFind.Anchor = System.Windows.Forms.AnchorStyles.Left;
            buttonFind.Location = new System.Drawing.Point(442, 3);
            buttonFind.Name = "buttonFind";
            buttonFind.Size = new System.Drawing.Size(1, 20);
            buttonFind.TabIndex = 14;
            buttonFind.Text = "&Find";
            buttonFind.Click += Search;
            // 
            // spinner
            // 
            spinner.BackColor = System.Drawing.Color.Transparent;
            spinner.FirstBladeColor = System.Drawing.Color.Black;
            spinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
            spinner.Location = new System.Drawing.Point(58, 58);
            spinner.Name = "spinner";
            spinner.Size = new System.Drawing.Size(34, 34);
            spinner.TabIndex = 1;
            spinner.Text = "Loading...";
            spinner.Visible = false;
            // 
            // QuickSearchListEx
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(spinner);
            Controls.Add(layoutMain);
            Name = "QuickSearchListEx";
            Size = new System.Drawing.Size(439, 288);
            layoutMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)checkedListBoxControl).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.CheckedListBoxControl checkedListBoxControl;
        private Common.FindPanelEx findPanelEx;
        private DevExpress.XtraEditors.SimpleButton buttonFind;
        private global::Qualara.GUI.TransparentSpinnerControl spinner;
    }
}
