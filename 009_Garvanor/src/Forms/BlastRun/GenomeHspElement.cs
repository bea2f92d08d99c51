using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using NorveRel.Blast;
using LandaNor.EngineLib;

namespace Garvanor.Forms.BlastRun
{
	/// <summary>
	/// One HSP as drawn on the blast hit panel: its box on the genome axis (ScreenRect, with
	/// GenomePath pointing the way the genome span runs), its box on the aligned-sequence axis, and
	/// the ribbon that joins the two, start to start and end to end.
	/// </summary>
	public class GenomeHspElement : ScreenElement<BlastHspResult>
	{
		public GenomeHspElement(BlastHspResult model, int colorIndex) : base(model)
		{
			ColorIndex = colorIndex;
		}

		/// <summary>
		/// The index of the HSP's hit among the hits on the map, which picks its colour.
		/// </summary>
		public int ColorIndex { get; }
		public GraphicsPath GenomePath { get; set; }
		public Rectangle AlSeqScreenRect { get; set; }
		public GraphicsPath RibbonPath { get; set; }
		/// <summary>
		/// The ribbon cut at the alignment's gaps, made on first request.
		/// </summary>
		internal IList<GraphicsPath> RibbonPieces { get; set; }

		public override bool ContainsPoint(Point p)
		{
			return ScreenRect.Contains(p) || AlSeqScreenRect.Contains(p) || (RibbonPath != null && RibbonPath.IsVisible(p));
		}

		/// <summary>
		/// Drops the paths, for instance before they are laid out again.
		/// </summary>
		internal void DisposePaths()
		{
			GenomePath?.Dispose();
			GenomePath = null;
			RibbonPath?.Dispose();
			RibbonPath = null;
			if (RibbonPieces != null)
			{
				foreach (var piece in RibbonPieces) piece.Dispose();
				RibbonPieces = null;
			}
		}
	}
}
