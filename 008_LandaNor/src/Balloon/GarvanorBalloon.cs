using System.Drawing;
using LandaNor.Balloon.RenderableItem;
using Qualara.GUI;

namespace LandaNor.Balloon
{
	/// <summary>
	/// Class to handle Garvanor-specific balloons
	/// Adds the ability to "shift" balloon off the visible screen to be visible
	/// whilst keeping the mouse outside the balloon, to be able to zoom in the
	/// map whilst the balloon is visible
	/// </summary>
	public abstract class GarvanorBalloon : Balloon
	{
		protected GarvanorBalloon(int x, int y, string title, IRenderable renderableItem = null) : base(x, y, title, renderableItem)
		{

		}

		/// <summary>
		/// Moves the balloon up or left when it runs past BottomExtent or RightExtent, leaving 20
		/// pixels to the edge. Example: BottomExtent 600, height 100 and Y 550 give Y 480. NoShift
		/// leaves the balloon where it is.
		/// </summary>
		public override void ShiftIfNeeded()
		{
			if (NoShift)
				return;

			// keep balloon visible
			// shift balloon
			Rectangle scrR = ScreenRect;
			int newY = scrR.Y;
			int newX = scrR.X;
			if (scrR.Y + scrR.Height > BottomExtent)
			{
				newY = BottomExtent - (scrR.Height + 20);
			}
			if (scrR.X + scrR.Width > RightExtent)
			{
				newX = RightExtent - (scrR.Width + 20);
			}
			if (newY != scrR.Y || newX != scrR.X)
			{
				SrRect.X = newX;
				SrRect.Y = newY;
			}
		}
	}
}
