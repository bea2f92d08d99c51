using System;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using static System.Math;
namespace Qualara.GUI
{
    partial class Points3DControl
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
            this.toolTipPoint = new System.Windows.Forms.ToolTip(this.components);
            this.lasso = new Qualara.GUI.Lasso();
            this.SuspendLayout();
            // 
            // lasso
            // 
            this.lasso.ClickRadius = 3;
            this.lasso.Color = System.Drawing.Color.Red;
            this.lasso.DistanceThreshold = 4;
            this.lasso.LassoClosed += new System.EventHandler(this.lasso_LassoClosed);
            // 
            // Points3DControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.DoubleBuffered = true;
            this.Name = "Points3DControl";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Points3DControl_Paint);
            this.KeyDown += Points3DKeyDown;
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Points3DControl_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Points3DControl_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Points3DControl_MouseUp);
            this.Resize += new System.EventHandler(this.Points3DControl_Resize);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolTip toolTipPoint;
        private Lasso lasso;

    }
}
