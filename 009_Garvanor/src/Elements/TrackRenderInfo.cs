using System.Drawing;

namespace Garvanor.Elements
{
	/// <summary>
	/// Track's rendering customizations.
	/// </summary>
	/// <remarks>
	/// Introducing <see cref="BackColor"/> and others allows for custom color schemes, e.g. for use by users that prefer dark schemes.
	/// </remarks>
	public class TrackRenderInfo
	{
		/// <summary>
		/// Track's background color.
		/// </summary>
		public Color BackColor { get; internal set; }

		/// <summary>
		/// Item color.
		/// </summary>
		public Color FillColor { get; internal set; }

		/// <summary>
		/// Item outline color.
		/// </summary>
		public Color OutlineColor { get; internal set; }

		/// <summary>
		/// Color of highlighted elements.
		/// </summary>
		public Color HighlightColor { get; internal set; }

		/// <summary>
		/// Track background brush.
		/// </summary>
		public Brush BackgroundBrush { get; internal set; }

		/// <summary>
		/// Track item brush.
		/// </summary>
		public Brush FillBrush { get; internal set; }

		/// <summary>
		/// Track item outline pen.
		/// </summary>
		/// <remarks>
		/// Introducing <see cref="OutlinePen"/> and others allows for custom color schemes, e.g. for use by users that prefer dark schemes.
		/// </remarks>
		public Pen OutlinePen { get; internal set; }

		/// <summary>
		/// Track item "highlighted" brush.
		/// </summary>
		public Brush HighlightBrush { get; internal set; }

		/// <summary>
		/// Track width in pixels.
		/// </summary>
		public int TrackWidth { get; internal set; }
	}
}
