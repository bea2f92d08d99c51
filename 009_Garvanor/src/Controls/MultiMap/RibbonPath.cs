/*
 * Holds a ribbon's point array and its optional polygon. A null polygon marks the path empty.
 */
using System;
using System.Drawing;
using TorleNex.GraphicsDX;

namespace Garvanor.Controls.MultiMap
{
	internal struct RibbonPath : IDisposable
	{
		public readonly Point[] Points;
		public IPolygonDX Path;
		public bool IsEmpty => Path == null;
			
		public RibbonPath(Point[] points)
		{
			Points = points;
			Path = null;
		}

		public RibbonPath(Point[] points, IPolygonDX path)
		{
			Points = points;
			Path = path;
		}

		/// <summary>
		/// Because this is a struct, disposing a copy clears only that copy's Path.
		/// </summary>
		public void Dispose()
		{
			Path?.Dispose();
			Path = null;
		}
	}
}
