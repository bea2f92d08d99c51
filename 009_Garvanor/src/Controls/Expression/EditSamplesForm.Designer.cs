
namespace Garvanor.Controls.Expression {
   partial class EditSamplesForm {
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing) {
         if (disposing && (components != null)) {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent() {
         this.experimentsControl = new ExperimentsPickerControl();
         this.buttonClose = new System.Windows.Forms.Button();
         this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
         this.layoutToolStrip = new System.Windows.Forms.FlowLayoutPanel();
         this.toolStripMark = new System.Windows.Forms.ToolStrip();
         this.toolStripLabelMark = new System.Windows.Forms.ToolStripLabel();
         this.clusterSelectionControl = new ClusterSelectionControl();
         this.addRemoveItemsControl = new AddRemoveItemsControl();
         this.layoutMain.SuspendLayout();
         this.layoutToolStrip.SuspendLayout();
         this.toolStripMark.SuspendLayout();
         this.SuspendLayout();
         // 
         // experimentsControl
         // 
         this.layoutMain.SetColumnSpan(this.experimentsControl, 3);
         this.experimentsControl.Dock = System.Windows.Forms.DockStyle.Fill;
         this.experimentsControl.Location = new System.Drawing.Point(3, 3);
         this.experimentsControl.Model = null;
         this.experimentsControl.Name = "experimentsControl";
         this.experimentsControl.ShowMarkButton = false;
         this.experimentsControl.Size = new System.Drawing.Size(778, 403);
         this.experimentsControl.TabIndex = 0;
         // 
         // buttonClose
         // 
         this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.buttonClose.Location = new System.Drawing.Point(715, 412);
         this.buttonClose.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
         this.buttonClose.Name = "buttonClose";
         this.buttonClose.Size = new System.Drawing.Size(59, 25);
         this.buttonClose.TabIndex = 2;
         this.buttonClose.Text = "Close";
         this.buttonClose.UseVisualStyleBackColor = true;
         this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
         // 
         // layoutMain
         // 
         this.layoutMain.ColumnCount = 3;
         this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
         this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
         this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
         this.layoutMain.Controls.Add(this.buttonClose, 2, 1);
         this.layoutMain.Controls.Add(this.experimentsControl, 0, 0);
         this.layoutMain.Controls.Add(this.layoutToolStrip, 0, 1);
         this.layoutMain.Controls.Add(this.addRemoveItemsControl, 1, 1);
         this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
         this.layoutMain.Location = new System.Drawing.Point(0, 0);
         this.layoutMain.Name = "layoutMain";
         this.layoutMain.RowCount = 2;
         this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
         this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
         this.layoutMain.Size = new System.Drawing.Size(784, 442);
         this.layoutMain.TabIndex = 3;
         // 
         // layoutToolStrip
         // 
         this.layoutToolStrip.Controls.Add(this.toolStripMark);
         this.layoutToolStrip.Controls.Add(this.clusterSelectionControl);
         this.layoutToolStrip.Dock = System.Windows.Forms.DockStyle.Fill;
         this.layoutToolStrip.Location = new System.Drawing.Point(0, 409);
         this.layoutToolStrip.Margin = new System.Windows.Forms.Padding(0);
         this.layoutToolStrip.Name = "layoutToolStrip";
         this.layoutToolStrip.Size = new System.Drawing.Size(512, 33);
         this.layoutToolStrip.TabIndex = 3;
         // 
         // toolStripMark
         // 
         this.toolStripMark.Anchor = System.Windows.Forms.AnchorStyles.Left;
         this.toolStripMark.Dock = System.Windows.Forms.DockStyle.None;
         this.toolStripMark.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
         this.toolStripMark.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelMark});
         this.toolStripMark.Location = new System.Drawing.Point(0, 4);
         this.toolStripMark.Name = "toolStripMark";
         this.toolStripMark.Size = new System.Drawing.Size(132, 25);
         this.toolStripMark.TabIndex = 2;
         this.toolStripMark.Text = "toolStrip1";
         // 
         // toolStripLabelMark
         // 
         this.toolStripLabelMark.Name = "toolStripLabelMark";
         this.toolStripLabelMark.Size = new System.Drawing.Size(129, 22);
         this.toolStripLabelMark.Text = "Mark selected samples:";
         // 
         // clusterSelectionControl
         // 
         this.clusterSelectionControl.AutoSize = true;
         this.clusterSelectionControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.clusterSelectionControl.Location = new System.Drawing.Point(135, 3);
         this.clusterSelectionControl.Name = "clusterSelectionControl";
         this.clusterSelectionControl.Size = new System.Drawing.Size(205, 27);
         this.clusterSelectionControl.TabIndex = 3;
         // 
         // addRemoveItemsControl
         // 
         this.addRemoveItemsControl.AvailableItems = null;
         this.addRemoveItemsControl.ButtonHeight = 25;
         this.addRemoveItemsControl.ButtonWidth = 95;
         this.addRemoveItemsControl.Dock = System.Windows.Forms.DockStyle.Fill;
         this.addRemoveItemsControl.Grid = null;
         this.addRemoveItemsControl.Location = new System.Drawing.Point(512, 409);
         this.addRemoveItemsControl.Margin = new System.Windows.Forms.Padding(0);
         this.addRemoveItemsControl.Name = "addRemoveItemsControl";
         this.addRemoveItemsControl.PickedItems = null;
         this.addRemoveItemsControl.Size = new System.Drawing.Size(200, 33);
         this.addRemoveItemsControl.TabIndex = 4;
         this.addRemoveItemsControl.AddButtonClicked += new System.EventHandler(this.addRemoveItemsControl_AddButtonClicked);
         this.addRemoveItemsControl.RemoveButtonClicked += new System.EventHandler(this.addRemoveItemsControl_RemoveButtonClicked);
         // 
         // EditSamplesForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.buttonClose;
         this.ClientSize = new System.Drawing.Size(784, 442);
         this.Controls.Add(this.layoutMain);
         this.Name = "EditSamplesForm";
         this.ShowIcon = false;
         this.Text = "Edit Expression Samples";
         this.layoutMain.ResumeLayout(false);
         this.layoutToolStrip.ResumeLayout(false);
         this.layoutToolStrip.PerformLayout();
         this.toolStripMark.ResumeLayout(false);
         this.toolStripMark.PerformLayout();
         this.ResumeLayout(false);
      }

      #endregion

      private ExperimentsPickerControl experimentsControl;
      private System.Windows.Forms.TableLayoutPanel layoutMain;
      private System.Windows.Forms.FlowLayoutPanel layoutToolStrip;
      private System.Windows.Forms.ToolStrip toolStripMark;
      private System.Windows.Forms.ToolStripLabel toolStripLabelMark;
      private ClusterSelectionControl clusterSelectionControl;
      private System.Windows.Forms.Button buttonClose;
      private AddRemoveItemsControl addRemoveItemsControl;
   }
}
