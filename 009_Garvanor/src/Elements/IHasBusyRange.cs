/*
 * Element that can paint a busy nucleotide range and reports its screen rectangle.
 */
using System.Drawing;
using Qualara.Common;

namespace Garvanor.Elements
{
	public interface IHasBusyRange
	{
		void RenderBusyRange(Graphics g, Interval busyRange);
		Rectangle ScreenRect { get; }
	}
}
