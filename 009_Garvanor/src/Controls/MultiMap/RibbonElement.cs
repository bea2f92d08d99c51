/*
 * Pairs a clustered ribbon with its connector-set key and three drawable paths: a body and two
 * side pieces.
 */
using System.Drawing;
using Qualara.GUI;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
	internal class RibbonElement
	{
		public readonly ClusteredRibbon Ribbon;
		public RibbonPath Body;
		public RibbonPath LeftPiece;
		public RibbonPath RightPiece;
		public ConnectorSetKey Key;

		public RibbonElement(ClusteredRibbon ribbon, ConnectorSetKey key)
		{
			Ribbon = ribbon;
			// Each path starts as a default struct with no points and no polygon until one is
			// assigned.
			Body = new RibbonPath();
			LeftPiece = new RibbonPath();
			RightPiece = new RibbonPath();
			Key = key;
		}

		public Rectangle PathBounds
		{
			get
			{
				// Unions only the pieces whose polygon exists and rounds the float result to
				// integer pixels. With no polygons, the result is Rectangle.Empty.
				var bounds = RectangleF.Empty;
				if (Body.Path != null)
				{
					bounds = bounds.SafeUnion(Body.Path.Bounds);
				}
				if (LeftPiece.Path != null)
				{
					bounds = bounds.SafeUnion(LeftPiece.Path.Bounds);
				}
				if (RightPiece.Path != null)
				{
					bounds = bounds.SafeUnion(RightPiece.Path.Bounds);
				}
				if (!bounds.IsEmpty) return Rectangle.Round(bounds);
				return Rectangle.Empty;
			}
		}
	}
}
