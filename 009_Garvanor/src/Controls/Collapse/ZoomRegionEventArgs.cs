using System;
using Qualara.Common;

namespace Garvanor.Controls.Collapse
{
	/// <summary>
	/// A zoom asked for in the collapse view: into the nucleotides of ZoomRegionNucs, or, when that
	/// region has no direction (a single position), out of the current zoom.
	/// </summary>
	public class ZoomRegionEventArgs : EventArgs
	{
		public Interval ZoomRegionNucs { get; }

		public ZoomRegionEventArgs(Interval zoomRegionNucs)
		{
			ZoomRegionNucs = zoomRegionNucs;
		}
	}
}
