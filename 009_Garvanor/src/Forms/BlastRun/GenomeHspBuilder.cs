using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Qualara.Common;
using Qualara.Common.Axis;
using Qualara.Db;
using NorveRel.Blast;
using LandaNor.EngineLib;

namespace Garvanor.Forms.BlastRun
{
	/// <summary>
	/// Makes one GenomeHspElement per HSP of a map that lies in the visible genome range, and lays
	/// them out from the panel's two axes: the genome box stands on the genome axis, on the side of
	/// the aligned sequence for forward HSPs and on the far side for reverse ones, as thick as the
	/// HSP's percent identity; the aligned-sequence box sits on the aligned-sequence bar; the
	/// ribbon joins the box edges that face each other.
	/// </summary>
	public class GenomeHspBuilder : IndexedElementBuilder<GenomeHspElement, BlastHspResult, int>, IDisposable
	{
		private readonly BlastHitPanel panel;
		private readonly Dictionary<NumId, int> hitColorIndexes = new Dictionary<NumId, int>();

		public readonly NumId MapId;

		public GenomeHspBuilder(NumId mapId, ILightInterval<int> mapSpan, BlastHitPanel panel) : base(mapSpan)
		{
			MapId = mapId;
			this.panel = panel;
			DrawingControl = panel;
		}

		/// <summary>
		/// Takes the map's HSPs, sorted by genome start, and numbers their hits in that order, so
		/// neighbouring hits get neighbouring colours.
		/// </summary>
		public new void Rebuild(IList<BlastHspResult> hsps)
		{
			hitColorIndexes.Clear();
			foreach (var hsp in hsps)
			{
				var hitId = hsp.Parent.Hit.Id;
				if (!hitColorIndexes.ContainsKey(hitId)) hitColorIndexes[hitId] = hitColorIndexes.Count;
			}
			base.Rebuild(hsps);
		}

		protected override GenomeHspElement CreateElement(BlastHspResult model)
		{
			int colorIndex;
			hitColorIndexes.TryGetValue(model.Parent.Hit.Id, out colorIndex);
			var el = new GenomeHspElement(model, colorIndex);
			LayOut(el);
			return el;
		}

		protected override void ClearElements()
		{
			foreach (var el in Elements) el.DisposePaths();
			base.ClearElements();
		}

		protected override void InvalidateParent(GenomeHspElement element)
		{
			// The ribbon crosses the panel between the two axes, so the whole panel is repainted.
			DrawingControl?.Invalidate();
		}

		/// <summary>
		/// Lays the elements out again after either axis or the panel's layout has changed.
		/// </summary>
		public void RefreshHspElements()
		{
			foreach (var el in Elements) LayOut(el);
		}

		/// <summary>
		/// Sets the genome axis to the given view and lays the elements out for it.
		/// </summary>
		public void JumpTo(ModelAxis.ViewState state)
		{
			panel.GenomeCoords.SetState(state);
			RefreshHspElements();
		}

		/// <summary>
		/// Drags the genome by a number of pixels (positive moves it right or down), keeping the
		/// map filling the pixel extents.
		/// </summary>
		public void ScrollBy(int deltaPix, Interval extents)
		{
			panel.GenomeCoords.ScrollBy(-deltaPix);
			panel.GenomeCoords.ClipScrollAndZoom(extents);
			RefreshHspElements();
		}

		/// <summary>
		/// The ribbon cut where the alignment has a gap, one piece per gapless block; the whole
		/// ribbon when the alignment lines are unknown. Kept until the element is laid out again.
		/// </summary>
		public IList<GraphicsPath> GetRibbonPieces(GenomeHspElement el, bool isSelected, bool isMouseOver)
		{
			if (el.RibbonPieces == null && el.RibbonPath != null)
				el.RibbonPieces = CreateRibbonPieces(el);
			return el.RibbonPieces ?? new GraphicsPath[0];
		}

		private void LayOut(GenomeHspElement el)
		{
			el.DisposePaths();
			el.ScreenRect = Rectangle.Empty;
			el.AlSeqScreenRect = Rectangle.Empty;
			var hsp = el.Model;
			var genome = panel.GenomeCoords;
			if (genome == null || hsp.GenomeSpan == null) return;
			var horizontal = panel.IsHorizontal;
			var genomeBand = panel.GenomeLayout.Bounds;
			var alSeqBand = panel.AlSeqLayout.Bounds;
			var axisCenter = horizontal ? (genomeBand.Top + genomeBand.Bottom) / 2 : (genomeBand.Left + genomeBand.Right) / 2;
			var alSeqCenter = horizontal ? (alSeqBand.Top + alSeqBand.Bottom) / 2 : (alSeqBand.Left + alSeqBand.Right) / 2;
			// +1 when the aligned sequence lies below (right of) the genome axis.
			var toAlSeq = alSeqCenter >= axisCenter ? 1 : -1;
			var axisHalf = BlastHitPanel.GENOME_AXIS_THICKNESS / 2;
			var thickness = (int)Math.Max(BlastHitPanel.MIN_HSP_THICKNESS, genome.MagToPix(hsp.HspBase.PercentIdentity));
			var side = hsp.GenomeSpan.IsDir ? toAlSeq : -toAlSeq;
			var near = axisCenter + side * (axisHalf + 1);
			var far = near + side * thickness;
			var genomeStart = ToScreen(genome, hsp.GenomeSpan.Start, hsp.GenomeSpan.IsDir, false);
			var genomeEnd = ToScreen(genome, hsp.GenomeSpan.End, hsp.GenomeSpan.IsDir, true);
			el.ScreenRect = MakeRect(horizontal, genomeStart, genomeEnd, near, far);
			el.GenomePath = CreateOriPath(el.ScreenRect, horizontal, genomeStart <= genomeEnd);
			// The ribbon leaves the genome box from its edge that faces the aligned sequence.
			var genomeEdge = side == toAlSeq ? far : near;

			var alSeq = panel.AlSeqCoords;
			var alSpan = hsp.HspBase.AlignedSequenceSpan;
			if (alSeq == null || alSpan == null) return;
			var alThickness = (int)Math.Max(BlastHitPanel.MIN_HSP_THICKNESS, alSeq.MagToPix(hsp.HspBase.PercentIdentity));
			var alStart = ToScreen(alSeq, alSpan.Start, alSpan.IsDir, false);
			var alEnd = ToScreen(alSeq, alSpan.End, alSpan.IsDir, true);
			var alNear = alSeqCenter - toAlSeq * alThickness / 2;
			el.AlSeqScreenRect = MakeRect(horizontal, alStart, alEnd, alNear, alNear + toAlSeq * alThickness);
			el.RibbonPath = CreateRibbon(horizontal, genomeStart, genomeEnd, genomeEdge, alStart, alEnd, alNear);
		}

		/// <summary>
		/// The pixel of one end of a span: its end position counts as a whole unit, so a span covers
		/// the pixels from its first unit's start to its last unit's end.
		/// </summary>
		private static float ToScreen(ModelAxis axis, int pos, bool isDir, bool isEnd)
		{
			var edge = isDir == isEnd ? pos + 1 : pos;
			return axis.ModelToScreen(edge);
		}

		private static Rectangle MakeRect(bool horizontal, float along1, float along2, int across1, int across2)
		{
			var a = (int)Math.Min(along1, along2);
			var length = Math.Max(1, (int)Math.Abs(along2 - along1));
			var c = Math.Min(across1, across2);
			var width = Math.Max(1, Math.Abs(across2 - across1));
			return horizontal ? new Rectangle(a, c, length, width) : new Rectangle(c, a, width, length);
		}

		private static PointF P(bool horizontal, float along, float across)
		{
			return horizontal ? new PointF(along, across) : new PointF(across, along);
		}

		/// <summary>
		/// The box with its leading end drawn as a point, in the direction the genome span runs.
		/// </summary>
		private static GraphicsPath CreateOriPath(Rectangle r, bool horizontal, bool towardHigh)
		{
			float a1 = horizontal ? r.Left : r.Top, a2 = horizontal ? r.Right : r.Bottom;
			float c1 = horizontal ? r.Top : r.Left, c2 = horizontal ? r.Bottom : r.Right;
			var tip = Math.Min((c2 - c1) / 2, (a2 - a1) / 2);
			var path = new GraphicsPath();
			if (towardHigh)
			{
				path.AddPolygon(new[] { P(horizontal, a1, c1), P(horizontal, a2 - tip, c1), P(horizontal, a2, (c1 + c2) / 2),
					P(horizontal, a2 - tip, c2), P(horizontal, a1, c2) });
			}
			else
			{
				path.AddPolygon(new[] { P(horizontal, a2, c1), P(horizontal, a1 + tip, c1), P(horizontal, a1, (c1 + c2) / 2),
					P(horizontal, a1 + tip, c2), P(horizontal, a2, c2) });
			}
			return path;
		}

		private static GraphicsPath CreateRibbon(bool horizontal, float genomeStart, float genomeEnd, int genomeEdge,
			float alStart, float alEnd, int alEdge)
		{
			var path = new GraphicsPath();
			path.AddPolygon(new[] { P(horizontal, genomeStart, genomeEdge), P(horizontal, alStart, alEdge),
				P(horizontal, alEnd, alEdge), P(horizontal, genomeEnd, genomeEdge) });
			return path;
		}

		/// <summary>
		/// Walks the alignment columns: the top line is the aligned sequence, the bottom the genome,
		/// '-' a gap. A genome column is GenomeStep bases long.
		/// </summary>
		private IList<GraphicsPath> CreateRibbonPieces(GenomeHspElement el)
		{
			var hsp = el.Model;
			var top = hsp.TopAlignmentLine;
			var bottom = hsp.BottomAlignmentLine;
			var pieces = new List<GraphicsPath>();
			var alSeq = panel.AlSeqCoords;
			if (string.IsNullOrEmpty(top) || string.IsNullOrEmpty(bottom) || alSeq == null)
			{
				pieces.Add((GraphicsPath)el.RibbonPath.Clone());
				return pieces;
			}
			var horizontal = panel.IsHorizontal;
			var genomeSpan = hsp.GenomeSpan;
			var alSpan = hsp.HspBase.AlignedSequenceSpan;
			var genomeEdge = RibbonEdge(el.ScreenRect, el.RibbonPath, horizontal);
			var alEdge = RibbonEdge(el.AlSeqScreenRect, el.RibbonPath, horizontal);
			var step = panel.GenomeStep;
			int alOffset = 0, genomeOffset = 0, blockAl = -1, blockGenome = -1;
			var columns = Math.Min(top.Length, bottom.Length);
			for (var i = 0; i <= columns; i++)
			{
				var gapless = i < columns && top[i] != '-' && bottom[i] != '-';
				if (gapless && blockAl < 0)
				{
					blockAl = alOffset;
					blockGenome = genomeOffset;
				}
				else if (!gapless && blockAl >= 0)
				{
					var gs = genomeSpan.IsDir ? genomeSpan.Start + blockGenome : genomeSpan.Start - blockGenome;
					var ge = genomeSpan.IsDir ? genomeSpan.Start + genomeOffset - 1 : genomeSpan.Start - genomeOffset + 1;
					var qs = alSpan.IsDir ? alSpan.Start + blockAl : alSpan.Start - blockAl;
					var qe = alSpan.IsDir ? alSpan.Start + alOffset - 1 : alSpan.Start - alOffset + 1;
					pieces.Add(CreateRibbon(horizontal,
						ToScreen(panel.GenomeCoords, gs, genomeSpan.IsDir, false), ToScreen(panel.GenomeCoords, ge, genomeSpan.IsDir, true), genomeEdge,
						ToScreen(alSeq, qs, alSpan.IsDir, false), ToScreen(alSeq, qe, alSpan.IsDir, true), alEdge));
					blockAl = -1;
				}
				if (i == columns) break;
				if (top[i] != '-') alOffset++;
				if (bottom[i] != '-') genomeOffset += step;
			}
			return pieces;
		}

		/// <summary>
		/// The across-axis coordinate where the ribbon meets a box: the box edge nearest the
		/// ribbon's middle.
		/// </summary>
		private static int RibbonEdge(Rectangle box, GraphicsPath ribbon, bool horizontal)
		{
			var middle = ribbon.GetBounds();
			var mid = horizontal ? (middle.Top + middle.Bottom) / 2 : (middle.Left + middle.Right) / 2;
			var e1 = horizontal ? box.Top : box.Left;
			var e2 = horizontal ? box.Bottom : box.Right;
			return Math.Abs(e1 - mid) <= Math.Abs(e2 - mid) ? e1 : e2;
		}

		public void Dispose()
		{
			Clear();
		}
	}
}
