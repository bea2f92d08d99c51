/*
 * A WinForms stage that draws its child elements in the order held by a z-order list and zooms
 * horizontally with the mouse wheel. Each wheel event multiplies or divides Zoom by 1.1, moves
 * ScrollOffsetX so the point under the cursor keeps its screen position, and repaints. ScaleX is
 * LogicalScaleX times this zoom. A scroll message filter is registered with the application only
 * while the mouse is inside the control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;

namespace LandaNor.EngineLib.Hor {
	public class HorStageControl : UserControl {
		public double ScaleX {
			get {
				return LogicalScaleX * Zoom;
			}
		}
		public double LogicalScaleX = 1;
		public float LogicalOffset;
		public float Zoom = 1;
		public int ScrollOffsetX;
		protected readonly HorZOrderList zList = new HorZOrderList ();
		private ScrollMessageFilter filter;

		public HorStageControl () {
			InitializeComponent ();
			MouseWheel += HorStageControl_MouseWheel;
			filter = new ScrollMessageFilter (this);
		}
		void HorStageControl_MouseWheel (object sender, MouseEventArgs e) {
			float prevZoom = Zoom;
			// A Delta of zero falls to the zoom-out branch.
			if (e.Delta > 0) {
				Zoom *= 1.1f;
			} else {
				Zoom /= 1.1f;
			}
			// Example: prevZoom 1, Zoom 1.1, e.X 100, ScrollOffsetX 0 gives (100 × -0.1 + 0) / 1 =
			// -10; the int cast truncates toward zero.
			ScrollOffsetX = (int)((e.X * (prevZoom - Zoom) + Zoom * ScrollOffsetX) / prevZoom);
			Invalidate ();
		}
		public virtual void Render (PaintEventArgs args) {
			foreach (HorBaseElement ch in zList) {
				ch.Render (args);
			}
		}
		void HorStageControl_Paint (object sender, PaintEventArgs e) {
			Render (e);
		}
		public void AddChild (HorBaseElement child, int z) {
			zList.AddElement (child, z, this);
		}
		void HorStageControl_MouseEnter (object sender, EventArgs e) {
			// Added on enter and removed on leave, so the filter only sees messages while the
			// pointer is over the stage.
			Application.AddMessageFilter (filter);
		}
		void HorStageControl_MouseLeave (object sender, EventArgs e) {
			Application.RemoveMessageFilter (filter);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose ();
			}
			base.Dispose (disposing);
		}
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // HorStageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Name = "HorStageControl";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.HorStageControl_Paint);
            this.MouseEnter += new System.EventHandler(this.HorStageControl_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.HorStageControl_MouseLeave);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
