/*
 * A double-buffered WinForms control that pans one root element by dragging. Mouse down stores the
 * press point minus the root's current offset. Mouse move, while a press is stored and root
 * dragging is allowed, turns the distance from that point into the new offset and repaints. Mouse
 * up clears the stored point. Painting clears to BackColor before the root renders.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LandaNor.EngineLib.PanZoom
{
	public class PanZoomControl : UserControl
    {
        protected PanZoomRootElement rootElement;
        protected Point mouseDown;
        /// <summary>
        /// Subclasses can set this false to stop mouse drags from moving the root.
        /// </summary>
        protected bool isRootDragAllowed = true;

        public PanZoomControl()
        {
            InitializeComponent();
            rootElement = new PanZoomRootElement
            {
                DrawingControl = this,
            };
        }

		private void PanZoomControl_Paint(object sender, PaintEventArgs e)
		{
            e.Graphics.Clear(BackColor);
            Render(e);
        }

        protected virtual void Render(PaintEventArgs e)
		{
            rootElement.Render(e);
        }

        private void PanZoomControl_MouseDown(object sender, MouseEventArgs e)
		{
            var coords = e.Location;
            // Subtracting the offset lets a drag continue from where the root sits: offset
            // (-30,-10) and a press at (50,40) store (80,50), so moving to (60,40) gives
            // (-20,-10).
            coords.Offset(-(int)rootElement.ParentOffset.X, -(int)rootElement.ParentOffset.Y);
            mouseDown = coords;
		}

        private void PanZoomControl_MouseUp(object sender, MouseEventArgs e)
		{
            mouseDown = Point.Empty;
		}

        private void PanZoomControl_MouseMove(object sender, MouseEventArgs e)
		{
            // Point.Empty also marks "no press", so a stored point of exactly (0,0) starts no
            // drag.
            if (isRootDragAllowed && !mouseDown.IsEmpty)
			{
                // Math.Min keeps each axis at zero or below, so the root cannot be dragged right
                // of or below its origin.
                rootElement.ParentOffset = new PointF(Math.Min(0, e.X - mouseDown.X), Math.Min(0, e.Y - mouseDown.Y));
                Invalidate();
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PanZoomControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.DoubleBuffered = true;
            this.Name = "PanZoomControl";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.PanZoomControl_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PanZoomControl_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PanZoomControl_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PanZoomControl_MouseUp);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
