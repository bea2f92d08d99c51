namespace TorleNex.Common
{
    partial class FindPanelEx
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
			this.components = new System.ComponentModel.Container();
			DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject1 = new DevExpress.Utils.SerializableAppearanceObject();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindPanelEx));
			DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject2 = new DevExpress.Utils.SerializableAppearanceObject();
			this.textBoxSearch = new DevExpress.XtraEditors.MRUEdit();
			this.timerKeyPress = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.textBoxSearch.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// textBoxSearch
			// 
			this.textBoxSearch.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxSearch.Location = new System.Drawing.Point(0, 0);
			this.textBoxSearch.Margin = new System.Windows.Forms.Padding(0);
			this.textBoxSearch.Name = "textBoxSearch";
			this.textBoxSearch.Properties.AllowRemoveMRUItems = false;
			this.textBoxSearch.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo),
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete, "Clear", -1, true, true, false, DevExpress.XtraEditors.ImageLocation.MiddleCenter, null, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject1, "", null, null, true),
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Ellipsis, "", -1, true, true, false, DevExpress.XtraEditors.ImageLocation.MiddleCenter, ((System.Drawing.Image)(resources.GetObject("textBoxSearch.Properties.Buttons"))), new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject2, "Choose columns", null, null, true)});
			this.textBoxSearch.Properties.NullValuePrompt = "Search...";
			this.textBoxSearch.Properties.NullValuePromptShowForEmptyValue = true;
			this.textBoxSearch.Properties.Closed += new DevExpress.XtraEditors.Controls.ClosedEventHandler(this.textBoxSearch_Properties_Closed);
			this.textBoxSearch.Size = new System.Drawing.Size(315, 20);
			this.textBoxSearch.TabIndex = 9;
			this.textBoxSearch.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.textBoxSearch_ButtonClick);
			this.textBoxSearch.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxSearch_KeyUp);
			// 
			// timerKeyPress
			// 
			this.timerKeyPress.Interval = 500;
			this.timerKeyPress.Tick += new System.EventHandler(this.timerKeyPress_Tick);
			// 
			// FindPanelEx
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.textBoxSearch);
			this.LookAndFeel.UseDefaultLookAndFeel = false;
			this.Name = "FindPanelEx";
			this.Size = new System.Drawing.Size(315, 20);
			((System.ComponentModel.ISupportInitialize)(this.textBoxSearch.Properties)).EndInit();
			this.ResumeLayout(false);

        }

        #endregion

		private DevExpress.XtraEditors.MRUEdit textBoxSearch;
		private System.Windows.Forms.Timer timerKeyPress;
	}
}
