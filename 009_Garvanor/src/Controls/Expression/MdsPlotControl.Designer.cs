using System;
using Qualara.GUI;
using System.Windows.Forms;

namespace Garvanor.Controls.Expression
{
    partial class MdsPlotControl
    {
        private System.ComponentModel.IContainer components;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.toolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.Points3DControl = new Qualara.GUI.Points3DControl();
            this.toolStripMds = new System.Windows.Forms.ToolStrip();
            this.toolStripButton3d = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonLabels = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonResetView = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabelLasso = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabelCtrl = new System.Windows.Forms.ToolStripLabel();
            this.bar2 = new DevExpress.XtraBars.Bar();
            this.bar5 = new DevExpress.XtraBars.Bar();
            this.toolStripContainer.ContentPanel.SuspendLayout();
            this.toolStripContainer.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer.SuspendLayout();
            this.toolStripMds.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer
            // 
            this.toolStripContainer.BottomToolStripPanelVisible = false;
            // 
            // toolStripContainer.ContentPanel
            // 
            this.toolStripContainer.ContentPanel.Controls.Add(this.Points3DControl);
            this.toolStripContainer.ContentPanel.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripContainer.ContentPanel.Size = new System.Drawing.Size(771, 427);
            this.toolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripContainer.Name = "toolStripContainer";
            this.toolStripContainer.Size = new System.Drawing.Size(771, 450);
            this.toolStripContainer.TabIndex = 0;
            this.toolStripContainer.Text = "toolStripContainer";
            // 
            // toolStripContainer.TopToolStripPanel
            // 
            this.toolStripContainer.TopToolStripPanel.Controls.Add(this.toolStripMds);
            // 
            // Points3DControl
            // 
            this.Points3DControl.AngleX = 0D;
            this.Points3DControl.AngleY = 0D;
            this.Points3DControl.AngleZ = 0D;
            this.Points3DControl.ClusterFont = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold);
            this.Points3DControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Points3DControl.Is3D = false;
            this.Points3DControl.LabelFont = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Points3DControl.LassoCluster = -1;
            this.Points3DControl.LassoEnabled = false;
            this.Points3DControl.Location = new System.Drawing.Point(0, 0);
            this.Points3DControl.Name = "Points3DControl";
            this.Points3DControl.PersistentLasso = true;
            this.Points3DControl.PointSize = 8D;
            this.Points3DControl.Scaling = double.PositiveInfinity;
            this.Points3DControl.Size = new System.Drawing.Size(771, 427);
            this.Points3DControl.TabIndex = 0;
            this.Points3DControl.PointsSelected += new Qualara.GUI.PointsSelectedHandler(this.points3DControl_PointsSelected);
            this.Points3DControl.Paint += new System.Windows.Forms.PaintEventHandler(this.points3DControl_Paint);
            this.Points3DControl.MousePoint3DEnter += new Qualara.GUI.Point3DHandler(this.points3DControl_MousePoint3DEnter);
            this.Points3DControl.MousePoint3DLeave += new Qualara.GUI.Point3DHandler(this.points3DControl_MousePoint3DLeave);
            this.Points3DControl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MdsPlotControl_KeyToggle);
            this.Points3DControl.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MdsPlotControl_KeyToggle);
            // 
            // toolStripMds
            // 
            this.toolStripMds.CanOverflow = false;
            this.toolStripMds.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripMds.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripMds.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton3d,
            this.toolStripButtonLabels,
            this.toolStripSeparator1,
            this.toolStripButtonResetView,
            this.toolStripSeparator2,
            this.toolStripLabelLasso,
            this.toolStripLabelCtrl});
            this.toolStripMds.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStripMds.Location = new System.Drawing.Point(3, 0);
            this.toolStripMds.Name = "toolStripMds";
            this.toolStripMds.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripMds.Size = new System.Drawing.Size(466, 23);
            this.toolStripMds.TabIndex = 0;
            // 
            // toolStripButton3d
            // 
            this.toolStripButton3d.CheckOnClick = true;
            this.toolStripButton3d.Image = global::Garvanor.Properties.Resources.off3d;
            this.toolStripButton3d.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton3d.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton3d.Name = "toolStripButton3d";
            this.toolStripButton3d.Size = new System.Drawing.Size(79, 20);
            this.toolStripButton3d.Text = "Enable 3D";
            this.toolStripButton3d.ToolTipText = "Toggle 2D/3D view";
            this.toolStripButton3d.CheckedChanged += new System.EventHandler(this.toolStripButton3d_CheckedChanged);
            // 
            // toolStripButtonLabels
            // 
            this.toolStripButtonLabels.CheckOnClick = true;
            this.toolStripButtonLabels.Image = global::Garvanor.Properties.Resources.labelsOff;
            this.toolStripButtonLabels.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButtonLabels.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonLabels.Name = "toolStripButtonLabels";
            this.toolStripButtonLabels.Size = new System.Drawing.Size(60, 20);
            this.toolStripButtonLabels.Text = "Labels";
            this.toolStripButtonLabels.ToolTipText = "Toggle Labels";
            this.toolStripButtonLabels.CheckedChanged += new System.EventHandler(this.toolStripButtonLabels_CheckedChanged);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 23);
            // 
            // toolStripButtonResetView
            // 
            this.toolStripButtonResetView.Image = global::Garvanor.Properties.Resources.reset;
            this.toolStripButtonResetView.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButtonResetView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonResetView.Name = "toolStripButtonResetView";
            this.toolStripButtonResetView.Size = new System.Drawing.Size(83, 20);
            this.toolStripButtonResetView.Text = "Reset View";
            this.toolStripButtonResetView.Click += new System.EventHandler(this.toolStripButtonResetView_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 23);
            // 
            // toolStripLabelLasso
            // 
            this.toolStripLabelLasso.ForeColor = System.Drawing.Color.DimGray;
            this.toolStripLabelLasso.Margin = new System.Windows.Forms.Padding(0, 3, 0, 2);
            this.toolStripLabelLasso.Name = "toolStripLabelLasso";
            this.toolStripLabelLasso.Size = new System.Drawing.Size(90, 15);
            this.toolStripLabelLasso.Text = "Lasso Selection:";
            // 
            // toolStripLabelCtrl
            // 
            this.toolStripLabelCtrl.ForeColor = System.Drawing.Color.DimGray;
            this.toolStripLabelCtrl.Margin = new System.Windows.Forms.Padding(0, 3, 0, 2);
            this.toolStripLabelCtrl.Name = "toolStripLabelCtrl";
            this.toolStripLabelCtrl.Size = new System.Drawing.Size(141, 15);
            this.toolStripLabelCtrl.Text = "(hold Ctrl to mark points)";
            // 
            // bar2
            // 
            this.bar2.BarName = "Main menu";
            this.bar2.DockCol = 0;
            this.bar2.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar2.OptionsBar.MultiLine = true;
            this.bar2.OptionsBar.UseWholeRow = true;
            this.bar2.Text = "Main menu";
            // 
            // bar5
            // 
            this.bar5.BarName = "Main menu";
            this.bar5.DockCol = 0;
            this.bar5.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar5.OptionsBar.MultiLine = true;
            this.bar5.OptionsBar.UseWholeRow = true;
            this.bar5.Text = "Main menu";
            // 
            // MdsPlotControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStripContainer);
            this.Name = "MdsPlotControl";
            this.Size = new System.Drawing.Size(771, 450);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MdsPlotControl_KeyToggle);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MdsPlotControl_KeyToggle);
            this.toolStripContainer.ContentPanel.ResumeLayout(false);
            this.toolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer.TopToolStripPanel.PerformLayout();
            this.toolStripContainer.ResumeLayout(false);
            this.toolStripContainer.PerformLayout();
            this.toolStripMds.ResumeLayout(false);
            this.toolStripMds.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private ToolStripContainer toolStripContainer;
        private ToolStrip toolStripMds;
        private ToolStripButton toolStripButton3d;
        private ToolStripButton toolStripButtonLabels;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButtonResetView;
        public Points3DControl Points3DControl;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripLabel toolStripLabelLasso;
        private ToolStripLabel toolStripLabelCtrl;
        private DevExpress.XtraBars.Bar bar2;
        private DevExpress.XtraBars.Bar bar5;
    }
}
