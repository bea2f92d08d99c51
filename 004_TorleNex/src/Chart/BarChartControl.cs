/*
 * DevExpress user control that fills itself with a GraphicsDXControl, attaches a BarChart to it
 * and shows a tooltip for the bar under the mouse. When the chart reports a new highlighted bar,
 * ToolTipHandler supplies the text, and later mouse moves on the graphics control keep that text
 * following the cursor.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Db;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using JetBrains.Annotations;

namespace TorleNex.Chart
{
	public class BarChartControl : XtraUserControl
	{
		public delegate string ChartToolTipHandler([NotNull] BarChart barChart, [NotNull] NumId itemId);

		public ChartToolTipHandler ToolTipHandler;

		public ChartModelNormalized Model
		{
			get { return barChart.Model; }
			set { barChart.Model = value; }
		}
		public BarChart.ChartStyle ChartStyle
		{
			get { return barChart.Style; }
		}

		public BarChartControl()
		{
			InitializeComponent();

			// The nested initializer sets a field on the chart's default style instead of
			// replacing it, so the Style setter never runs.
			barChart = new BarChart
			{
				Style =
				{
					VerticalAxisValueShowAsInt = true,
				}
			};
			barChart.BarUnderMouseChanged += BarUnderMouseChanged;

			barChart.Attach(graphicsControl);
		}

		#region private

		private BarChart barChart;
		private string lastToolTipText;

		private void BarUnderMouseChanged(object sender, BarChart.BarHighlightEventArgs e)
		{
			if (ToolTipHandler == null)
				return;
			// Leaving every bar, or a null result from the handler, hides the hint; otherwise it
			// shows one cursor width right of the pointer.
			lastToolTipText = e.ItemId == NumId.INVALID_ID ? null : ToolTipHandler(barChart, e.ItemId);
			if (lastToolTipText != null)
			{
				toolTipController.ShowHint(lastToolTipText,
					Point.Add(PointToScreen(e.MouseLocation), new Size(Cursor.Size.Width, 0)));
			}
			else
			{
				toolTipController.HideHint();
			}
		}

		private void graphicsControl_MouseMove(object sender, MouseEventArgs e)
		{
			if (lastToolTipText != null)
			{
				toolTipController.ShowHint(lastToolTipText,
					Point.Add(PointToScreen(e.Location), new Size(Cursor.Size.Width, 0)));
			}
		}

		#endregion


		#region designer stuff

		private IContainer components;
		private TorleNex.GraphicsDX.GraphicsDXControl graphicsControl;
		private ToolTipController toolTipController;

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
			this.toolTipController = new DevExpress.Utils.ToolTipController(this.components);
			this.graphicsControl = new TorleNex.GraphicsDX.GraphicsDXControl();
			this.SuspendLayout();
			// 
			// graphicsControl
			// 
			this.graphicsControl.Appearance.BackColor = System.Drawing.Color.White;
			this.graphicsControl.Appearance.Options.UseBackColor = true;
			this.graphicsControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.graphicsControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.graphicsControl.Location = new System.Drawing.Point(0, 0);
			this.graphicsControl.Margin = new System.Windows.Forms.Padding(0);
			this.graphicsControl.MessageLogger = null;
			this.graphicsControl.Name = "graphicsControl";
			this.graphicsControl.RefreshCooldownMillis = 0L;
			this.graphicsControl.Size = new System.Drawing.Size(150, 150);
			this.graphicsControl.TabIndex = 0;
			this.graphicsControl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.graphicsControl_MouseMove);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.graphicsControl);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "BarChartControl";
			this.ResumeLayout(false);

		}

		#endregion
		#endregion
	}
}
