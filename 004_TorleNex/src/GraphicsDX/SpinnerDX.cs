/*
 * A spinner overlay for a GraphicsDXControl. Instead of painting on the parent directly, it asks
 * the parent to refresh when needed, including on each visibility change through the UI thread. It
 * draws its painted buffer whenever Render is called with a GraphicsDX.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Qualara;
using Qualara.GUI;
using Qualara.Threading;

namespace TorleNex.GraphicsDX
{
	public class SpinnerDX : AbstractTransparentSpinnerOverlay
	{
		#region Constructors

		public SpinnerDX(GraphicsDXControl parentControl)
			: base(parentControl)
		{

		}

		public SpinnerDX()
		{
		}

		public override bool DoubleBuffered => true;

		protected override void RefreshParentControl(Rectangle rect, bool refresh)
		{
			if (refresh) (this.ParentControl as GraphicsDXControl)?.RefreshIfNeeded();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			GraphicsDXControl ctl = this.ParentControl as GraphicsDXControl;

			ctl?.UIThread(() => ctl.RefreshIfNeeded());
		}
		#endregion

		#region Public Methods

		public virtual void Render(GraphicsDX g)
		{
			PaintBufferIfNeeded();

			// The buffer's top-left corner is placed OuterRadius to the left of and above
			// CenterPoint.
			g.DrawImage(this.Buffer, this.CenterPoint.X - OuterRadius, this.CenterPoint.Y - OuterRadius);
		}
		#endregion
	}
}
