/*
 * Input for the balloon factories: a title, an optional item, whether shifting is off, and an
 * optional message font.
 */
using System.Drawing;
using LandaNor.Balloon.RenderableItem;

namespace LandaNor.Balloon
{
	public class BalloonDto
	{
		public string Title { get; set; }

		public IRenderable Item { get; set; }
		public bool NoShift { get; set; }
		public Font Font { get; set; }
	}
}
