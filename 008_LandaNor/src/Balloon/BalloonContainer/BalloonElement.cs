/*
 * Map element that shows one balloon, handing storage, repaint and painting to a BalloonHostHelper
 * that shares its drawing control.
 */
using System.Windows.Forms;

namespace LandaNor.Balloon.BalloonContainer
{
	public class BalloonElement : EngineLib.BaseElement
	{
		readonly BalloonHostHelper helper;

		public Balloon Balloon
		{
			get => helper.Balloon;
			set
			{
				// The control is found once through the parent chain and then reused; its size
				// becomes the balloon's extents.
				if (DrawingControl == null)
					DrawingControl = FindDrawingControl(this);

				helper.DrawingControl = DrawingControl;
				if (value != null)
				{
					value.RightExtent = DrawingControl.Width;
					value.BottomExtent = DrawingControl.Height;
				}

				helper.Balloon = value;
			}
		}

		public BalloonElement()
		{
			helper = new BalloonHostHelper();
		}

		public override void Render(PaintEventArgs args)
		{
			helper.RenderBalloon(args);
		}
	}
}
