/*
 * Draws BLAST hits as vertical strand-coloured bars along a map axis, choosing among three levels
 * of detail. Per-HSP elements held by the helper come first; if they are unavailable, the
 * high-resolution stacked-box bitmap is drawn, then the low-resolution histogram bitmap, and
 * finally a construction placeholder. Each level is produced on a background SingleTaskExecutor.
 * Its completion callback stores the result, flips a bitmap when the track is inverted,
 * invalidates, and clears the executor field so the next request builds a new executor.
 * RefineHighRes starts both element creation and the high-res bitmap, CreateLowResElements starts
 * the histogram bitmap, and AfterPlateClosed cancels whatever is still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Plate;
using NorveRel.Tracks;
using LandaNor.Balloon;
using JetBrains.Annotations;
using Garvanor.Controls;
using Garvanor.Controls.Collapse;
using Garvanor.Elements.Collapse;
using Garvanor.Tracks;

namespace Garvanor.Elements.Tracks
{
	using Balloon = LandaNor.Balloon.Balloon;
	[DefaultWidth(DEFAULT_TRACK_WIDTH)]
	[MapType(MapType.Unknown)]
	[TrackType(TrackType.BLAST_RUN_TRACK)]
	[UsedImplicitly]
	[SupportedDisplayModes(DisplayMode.FLAT)]
	public class BlastRunTrack : ScrollableTrack, INucCoordTransformer
	{
		public const int DEFAULT_TRACK_WIDTH = 50;

		/// <summary>
		/// HSP_WIDTH is the width of each element rectangle built in CreateHsps. Margin and pitch
		/// go to the helper and to the stacked distributor, and the pitch is also the width of each
		/// box in the high-res bitmap.
		/// </summary>
		public const int HSP_WIDTH = 5;
		public const int HSP_MARGIN = 3;
		public const int HSP_PITCH = 8;

		/// <summary>
		/// Element-count bounds handed to the helper.
		/// </summary>
		public const int MIN_VISIBLE_ELEMENTS = 1;
		public const int MAX_VISIBLE_ELEMENTS = 10000;

		public static readonly Color HIGHLIGHT_COLOR = Color.Gold;

		/// <summary>
		/// The same object as Model, kept with its concrete type for hits, colours and histogram
		/// access.
		/// </summary>
		private readonly BlastRunTrackModel blastModel;
		
		private readonly BlastRunTrackHelper<VerticalBlastHspElement> helper;

		/// <summary>
		/// Histogram preview, 20 pixels wide, one row per histogram bin.
		/// </summary>
		private Bitmap lowResBitmap;

		/// <summary>
		/// Stacked-box preview rendered at the primary screen's height; it takes priority over the
		/// low-res bitmap when painting.
		/// </summary>
		private Bitmap highResBitmap;

		/// <summary>
		/// Each executor field is nulled by its own completion callback, so a later request creates
		/// a fresh executor.
		/// </summary>
		private SingleTaskExecutor<NucHistogram, Bitmap> renderBitmapExecutor;

		private SingleTaskExecutor<CreateBitmapArgs, Bitmap> renderHighBitmapExecutor;

		private SingleTaskExecutor<CreateHspArgs, IList<VerticalBlastHspElement>> createHspsExecutor;

		private Brush hspHighlightBrush;

		private Pen dirHighlightPen;

		private Pen oppHighlightPen;

		/// <summary>
		/// Reset on every paint and set only when RenderHsps actually drew elements; it gates child
		/// hit testing and selection redrawing.
		/// </summary>
		private bool renderedAnyElements;

		public BlastRunTrack(RectangleF rect, BlastRunTrackModel blastModel) : base(rect)
		{
			Model = blastModel;
			Name = blastModel.Name;
			this.blastModel = blastModel;

			lowResBitmap = null;
			highResBitmap = null;

			helper = new BlastRunTrackHelper<VerticalBlastHspElement>(this, blastModel, MIN_VISIBLE_ELEMENTS,
				MAX_VISIBLE_ELEMENTS, HSP_MARGIN, HSP_PITCH);

			SetLabelWidth();
		}

		#region INucCoordTransformer members

		public int FromScreenToNuc(int screenCoord)
		{
			// The model coordinate is truncated toward zero by the int cast.
			return (int) FromScreenToModelY(screenCoord);
		}

		public float GetScale()
		{
			// Combined parent and own vertical scale.
			return ParentScaleY * ScaleY;
		}

		#endregion

		public void UpdateContentSize(int newSize)
		{
			// Content width only grows; for example, a current width of 120 with newSize 80 stays
			// 120.
			ContentWidth = Math.Max(ContentWidth, newSize);
			AdjustThumbPosition();
		}

		#region Overriden base class methods

		protected override void RenderContents(PaintEventArgs args)
		{
			if (Model == null)
			{
				return;
			}

			// Cleared first so a paint that falls back to bitmaps leaves it false.
			renderedAnyElements = false;

			var g = args.Graphics;
			var sr = ScreenRect;

			// Short-circuit order matters: RenderHsps runs only when elements exist and detail is
			// allowed, and a false result from it also drops to the bitmap fallback.
			if (helper.IsEmpty || !CanRenderDetails() || !RenderHsps(g, sr))
			{
				if (highResBitmap != null)
				{
					// The bitmap is drawn at its own width but stretched to the track height, and
					// widening the content lets scrolling reach all of its columns.
					ContentWidth = Math.Max(ContentWidth, highResBitmap.Width);
					var bitmapSr = new Rectangle(sr.X, sr.Y, highResBitmap.Width, sr.Height);
					g.DrawImage(highResBitmap, bitmapSr, 0, 0, highResBitmap.Width, highResBitmap.Height,
						GraphicsUnit.Pixel);
				}
				else if (lowResBitmap != null)
				{
					var bitmapSr = new Rectangle(sr.X, sr.Y, lowResBitmap.Width, sr.Height);
					g.DrawImage(lowResBitmap, bitmapSr, 0, 0, lowResBitmap.Width, lowResBitmap.Height,
						GraphicsUnit.Pixel);
				}
				else
				{
					g.FillConstructionRectangle(sr.SafeRectV());
				}
			}

			if (Model.IsHighlighted)
			{
				g.FillRectangle(Globals.BrushTrackHighlight, sr);
			}

			// The no-data label appears only once loading finished with zero hits, not while data
			// is still pending.
			if (Model.IsLoaded && blastModel.Hits.Count == 0)
			{
				RenderNoDataLabel(g);
			}

			RenderLabel(g, BackgroundColor);
		}

		private bool CanRenderDetails()
		{
			// Detail is allowed by the base track check, by a short map, or by an annotation track
			// showing exons.
			if (Track.CanRenderDetails(this))
			{
				return true;
			}

			// If any link in the chain is null the lifted comparison is false and the check falls
			// through; maps shorter than 20000 always get detail.
			if (Model?.MapModel?.MapItem?.GetLength() < SMALL_MAP_LENGTH)
			{
				return true;
			}

			// Without a parent plate there is no annotation track to consult, so detail is
			// refused.
			var parentPlate = (Plate)FindParentOfType(typeof(Plate));
			if (parentPlate == null)
			{
				return false;
			}

			return parentPlate
				.GetTracks()
				.OfType<AnnotMapTrack>()
				.Any(t => t.ExonsRendered);
		}

		private bool RenderHsps(Graphics g, Rectangle sr, ICollection<NumId> selectedIds = null)
		{
			CheckCreateBrushes();

			// The visible model range is clamped to 0..map length; for example, a screen top that
			// maps to -50 yields modelStart 0.
			int modelStart = Math.Max(0, (int)FromScreenToModelY(0));
			int modelEnd = (int)Math.Max(0, Math.Min((int)Model.MapModel.Length, FromScreenToModelY(DrawingControl.Height)));

			// A null result tells the caller to fall back to the bitmaps.
			IEnumerable<VerticalBlastHspElement> elementsToRender = helper.GetElementsToRender(sr, modelStart, modelEnd);
			if (elementsToRender == null)
			{
				return false;
			}

			using (g.TemporarilySwitchTo(SmoothingMode.None))
			{
				var visibleElements = elementsToRender;
				// Only RenderSelectedRegions passes ids, to redraw just the selected HSPs on top
				// of the selection fill.
				if (selectedIds != null && selectedIds.Count > 0)
				{
					visibleElements = visibleElements.Where(hsp => selectedIds.Contains(hsp.Hsp.Id));
				}

				foreach (var hsp in visibleElements)
				{
					RenderHspElement(g, hsp, hsp.CachedScreenRect);
				}
			}

			renderedAnyElements = true;
			return true;
		}

		private void RenderHspElement(Graphics g, VerticalBlastHspElement element, Rectangle elementSr)
		{
			// The brush is created once per element and cached on it; its alpha comes from percent
			// identity and its colour from the strand.
			if (element.BackBrush == null)
			{
				Color color = element.IsDir ? blastModel.DirColor : blastModel.OppColor;
				element.BackBrush = new SolidBrush(Color.FromArgb(helper.GetAlpha(element.Hsp.PercentIdentity), color));
			}

			// Zero-height elements would vanish, so they are widened to one pixel.
			if (elementSr.Height == 0)
			{
				// Make it a minimal line
				elementSr.Height = 1;
			}

			// Arrow direction is the strand flipped by inversion: a direct-strand element on an
			// inverted track points the opposite way.
			var isDir = element.IsDir == !IsInverted;
			// Comparing against the hit under the mouse highlights every HSP of that hit, not just
			// the one hovered.
			if (element.IsHighlighted || Equals(helper.HitUnderMouse, element.Hit))
			{
				g.RenderVerticalArrowBar(hspHighlightBrush, element.IsDir ? dirHighlightPen : oppHighlightPen, elementSr, isDir);
			}
			else
			{
				g.RenderVerticalArrowBar(element.BackBrush, null, elementSr, isDir);
			}
		}

		public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
		{
			if (blastModel != null)
			{
				BlastAlignedSequence alignedSequence = null;
				// The aligned sequence is looked up only when a hit is under the mouse; otherwise
				// the balloon gets nulls.
				BlastHit hit = helper.HitUnderMouse;
				if (hit != null)
				{
					alignedSequence = helper.GetAlignedSequence(hit);
				}

				return blastModel.CreateBalloon(mouseLocation, new BlastBalloonDto
				{
					Title = Name,
					BlastHit = hit,
					BlastHspBase = helper.HspUnderMouse,
					BlastAlignedSequence = alignedSequence
				}, balloon);
			}

			return base.CreateBalloon(mouseLocation, balloon);
		}

		private void CheckCreateBrushes()
		{
			// dirHighlightPen serves as the marker that every brush has been created.
			if (dirHighlightPen == null)
			{
				CreateBrushes();
			}
		}

		private void CreateBrushes()
		{
			// Colours are computed first because the pens read DirColor and OppColor.
			blastModel.CalculateColors();

			hspHighlightBrush = new SolidBrush(HIGHLIGHT_COLOR);
			dirHighlightPen = new Pen(blastModel.DirColor);
			oppHighlightPen = new Pen(blastModel.OppColor);
			// The track background brush is set only if none exists and the style colour is
			// non-empty.
			if (BackBrush == null)
			{
				if (!Model.Style.BackColor.IsEmpty)
				{
					BackBrush = new SolidBrush(Model.Style.BackColor);
				}
			}
		}

		/// <summary>
		/// Input for CreateHsps. Equality treats Hits as a set, so the same hits in another order
		/// compare equal, and the hash uses an unordered hash to stay consistent with that.
		/// </summary>
		private struct CreateHspArgs : IEquatable<CreateHspArgs>
		{
			public readonly IList<BlastHit> Hits;
			public readonly double MinCoord;
			public readonly double LogicalScaleY;

			public CreateHspArgs(IList<BlastHit> hits, double minCoord, double logicalScaleY)
			{
				Hits = hits;
				MinCoord = minCoord;
				LogicalScaleY = logicalScaleY;
			}

			public float FromModelToLocalY(float modelY)
			{
				// Example: MinCoord 1000, scale 0.5 and modelY 1200 give 100.
				return (float) ((modelY - MinCoord) * LogicalScaleY);
			}

			#region IEquatable and overrides

			public bool Equals(CreateHspArgs other)
			{
				return QualaraUtil.DoublesEqual(MinCoord, other.MinCoord) &&
					   QualaraUtil.DoublesEqual(LogicalScaleY, other.LogicalScaleY) &&
					   QualaraUtil.SetsEqual<BlastHit>(Hits, other.Hits);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj)) return false;
				if (obj.GetType() != GetType()) return false;
				return Equals((CreateHspArgs) obj);
			}

			public override int GetHashCode()
			{
				return (((MinCoord.GetHashCode()*397) ^ LogicalScaleY.GetHashCode())*397) ^
					   Hits.GetUnorderedHashCode();
			}

			#endregion
		}

		public override void CreateLowResElements()
		{
			// Without a histogram nothing can be drawn and the track keeps its current fallback.
			if (blastModel.Histogram == null)
			{
				return;
			}

			// No need to render low-res bitmap if we already have one.
			if (lowResBitmap != null)
			{
				Invalidate();
				return;
			}

			if (renderBitmapExecutor == null)
			{
				// The histogram is rendered unflipped, so the callback flips it when the track is
				// currently inverted.
				renderBitmapExecutor = new SingleTaskExecutor<NucHistogram, Bitmap>(RenderBitmap, (h, b) =>
				{
					lowResBitmap = b;
					if (IsInverted)
					{
						lowResBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
					}
					Invalidate();
					renderBitmapExecutor = null;
				});
			}

			renderBitmapExecutor.Execute(blastModel.Histogram, false, MainForm.MapStage);
		}

		/// <summary>
		/// SMALL_MAP_LENGTH feeds CanRenderDetails. NORM_MAX is the minimum histogram normaliser
		/// and the divisor for the longest stackable box. MAX_BMP_WIDTH caps the high-res bitmap
		/// width.
		/// </summary>
		private const int SMALL_MAP_LENGTH = 20000;
		private const int NORM_MAX = 100;
		private const int MAX_BMP_ALPHA = 255;
		private const int MAX_BMP_WIDTH = 320;

		private Bitmap RenderBitmap(NucHistogram h)
		{
			if (h == null || blastModel?.Style == null)
			{
				return null;
			}

			int plateLength = (int)blastModel.MapModel.Length;
			if (plateLength < 1)
			{
				return null;
			}

			blastModel.CalculateColors();

			// One row per bin, at least one: length 100000 with BinSize 500 gives 200 rows, and
			// BinSize 0 gives a single row.
			Bitmap result = new Bitmap(20, h.BinSize == 0 ? 1 : Math.Max(1, plateLength/h.BinSize));

			var elementColor = Model.Style.ElementColor;
			// An empty or fully transparent style colour falls back to the default direct colour,
			// which is then darkened either way.
			if (elementColor.IsEmpty || elementColor.A == 0)
			{
				elementColor = BlastRunTrackModel.DEFAULT_DIR_COLOR;
			}
			elementColor = elementColor.DarkerColor();

			using (var g = Graphics.FromImage(result))
			{
				g.Clear(Model.Style.BackColor);
				if (null != h.Bins && h.Bins.Count > 0)
				{
					// The normaliser is at least 100, so sparse data stays faint. A bin of 50 with
					// a largest bin of 40 uses 100 and gets alpha 50*255/100 = 127.
					int maxSum = Math.Max(NORM_MAX, h.Bins.Max(b => b.Value));

					foreach (var bin in h.Bins)
					{
						int alpha = Math.Min(MAX_BMP_ALPHA, bin.Value*MAX_BMP_ALPHA/maxSum);
						if (alpha > 0)
						{
							// The bin key is used directly as the pixel row.
							int y = bin.Key;
							using (var pen = new Pen(Color.FromArgb(alpha, elementColor)))
							{
								g.DrawLine(pen, 0, y, result.Width, y);
							}
						}
					}
				}
			}
			return result;
		}

		private Bitmap RenderHighResBitmap(CreateBitmapArgs args)
		{
			// Per hit, all HSPs of one strand merge into a single spanning box whose opacity comes
			// from their mean percent identity, giving at most two boxes per hit.
			var boxes = new List<HspBox>(args.Hits.Count);
			int maxWidth = 0;
			foreach (var hit in args.Hits)
			{
				Interval dirSpan = new Interval();
				Interval oppSpan = new Interval();
				int dirCount = 0;
				int oppCount = 0;
				double dirSum = 0;
				double oppSum = 0;
				foreach (var hsp in hit.Hsps)
				{
					if (hsp.GenomeSpan.IsDir)
					{
						dirSpan.GrowOri(hsp.GenomeSpan);
						dirSum += hsp.PercentIdentity;
						dirCount++;
					}
					else
					{
						oppSpan.GrowOri(hsp.GenomeSpan);
						oppSum += hsp.PercentIdentity;
						oppCount++;
					}
				}

				if (dirSpan.IsValid)
				{
					AddBox(boxes, args, dirSpan, true, dirSum, dirCount);
				}

				if (oppSpan.IsValid)
				{
					AddBox(boxes, args, oppSpan, false, oppSum, oppCount);
				}

				maxWidth = Math.Max(maxWidth, dirCount);
				maxWidth = Math.Max(maxWidth, oppCount);
			}

			// Checked after the scan so a cancelled request stops before stacking and drawing.
			if (renderHighBitmapExecutor.IsCancelled())
			{
				return null;
			}

			// Boxes are ordered by their top pixel before being handed to the stacker.
			boxes.Sort((box1, box2) => box1.Span.Left.CompareTo(box2.Span.Left));

			int levelCount;
			// The comparer ranks boxes by descending alpha. levelCount gives the stacked width,
			// and the bitmap adds 8 pixels to it.
			new StackedLocusDistributor((b1, b2) => ((HspBox)b2).Alpha.CompareTo(((HspBox)b1).Alpha))
			{
				// StackBoxes drops boxes taller than ScreenHeight/100 pixels; a 1080-pixel screen
				// keeps boxes up to 10 pixels.
				IgnorePointElements = false
			}.ArrangeElements(StackBoxes(boxes, args.ScreenHeight/NORM_MAX), HSP_MARGIN, HSP_PITCH, out levelCount);

			var result = new Bitmap(levelCount + 8, args.ScreenHeight);

			// Index i holds opacity i+1, so 255 brushes cover 1..255. AddBox caps alpha at 254,
			// which keeps every index in range.
			var dirAlphaBrushes = new SolidBrush[MAX_BMP_ALPHA];
			var oppAlphaBrushes = new SolidBrush[MAX_BMP_ALPHA];
			for (int alpha = 0; alpha < MAX_BMP_ALPHA; alpha++)
			{
				dirAlphaBrushes[alpha] = new SolidBrush(Color.FromArgb(alpha+1, blastModel.DirColor));
				oppAlphaBrushes[alpha] = new SolidBrush(Color.FromArgb(alpha+1, blastModel.OppColor));
			}
			var bmpGraphics = Graphics.FromImage(result);
			try
			{
				int scaleCount = 0;
				bmpGraphics.Clear(Model.Style.BackColor);
				bmpGraphics.SmoothingMode = SmoothingMode.HighQuality;
				foreach (var box in boxes)
				{
					int alpha = box.Alpha;
					var brush = box.IsDir ? dirAlphaBrushes[alpha] : oppAlphaBrushes[alpha];
					// Each box sits at its stacked column, spans its pixel rows, is HSP_PITCH wide
					// and is at least one pixel tall.
					bmpGraphics.FillRectangle(brush, box.StackedCoordinate, (float) box.Span.Left,
						HSP_PITCH, Math.Max(1, (float) box.Span.Length));
					// After the first ten boxes cancellation is polled on every box; an early
					// return still runs the finally block.
					if (++scaleCount > 10 && renderHighBitmapExecutor.IsCancelled())
					{
						return null;
					}
				}
			}
			finally
			{
				// Brushes and graphics are released on normal completion and on cancellation
				// alike.
				for (int alpha = 0; alpha < MAX_BMP_ALPHA; alpha++)
				{
					dirAlphaBrushes[alpha].Dispose();
					oppAlphaBrushes[alpha].Dispose();
				}
				bmpGraphics.Dispose();
			}

			// If result is so wide, shrink it down
			if (result.Width > MAX_BMP_WIDTH)
			{
				// The oversized bitmap is scaled horizontally to 320 pixels at full height, and
				// the original is disposed.
				var shrunk = new Bitmap(MAX_BMP_WIDTH, result.Height);
				using (var gr = Graphics.FromImage(shrunk))
				{
					gr.SmoothingMode = SmoothingMode.HighQuality;
					gr.DrawImage(result, 0, 0, shrunk.Width, shrunk.Height);
				}
				result.Dispose();
				return shrunk;
			}

			return result;
		}

		private IEnumerable<IStackableElement> StackBoxes(IEnumerable<HspBox> boxes, int maxBoxLength)
		{
			int count = 0;
			foreach (var box in boxes)
			{
				// Cancellation is polled on every sixth box; breaking ends the sequence early, so
				// fewer boxes get stacked.
				if (++count > 5)
				{
					count = 0;
					if (renderHighBitmapExecutor.IsCancelled())
					{
						break;
					}
				}
				// Long merged spans are left out of the stack and are therefore never drawn.
				if (box.Span.Length <= maxBoxLength)
				{
					yield return box;
				}
			}
		}

		private static void AddBox(IList<HspBox> boxes, CreateBitmapArgs args, Interval span,
			bool isDir, double sum, int count)
		{
			// Model coordinates are scaled to screen rows. A map of 1000000 on a 1000-pixel screen
			// puts 200000..201000 at 200..201, and 90% identity gives alpha 90*255/100 = 229,
			// clamped to 0..254.
			var pct = sum/count;
			boxes.Add(new HspBox(span.Left*(double)args.ScreenHeight/args.MapLength, span.Right*(double)args.ScreenHeight/args.MapLength,
				isDir, span.Length * pct, Math.Max(0, Math.Min(0xFE, (int)(pct*0xff/100)))));
		}

		private class HspBox : IStackableElement
		{
			public readonly bool IsDir;
			public readonly int Alpha;
			public readonly int Score;

			public HspBox(double y1, double y2, bool isDir, double score, int alpha)
			{
				StackedCoordinate = 0;
				Span = new IntervalD(y1, y2);
				IsDir = isDir;
				Alpha = alpha;
				// The score, span length times mean identity, is scaled by 1000 before truncation
				// to int.
				Score = (int)(score*1000);
			}

			public IntervalD Span { get; private set; }
			public int StackedCoordinate { get; set; }
			public short Level2 { get; set; }
		}

		/// <summary>
		/// Unlike CreateHspArgs, equality requires the very same hits list instance.
		/// </summary>
		private struct CreateBitmapArgs : IEquatable<CreateBitmapArgs>
		{
			public readonly IList<BlastHit> Hits;
			public readonly int MapLength;
			public readonly int ScreenHeight;

			public CreateBitmapArgs(IList<BlastHit> hits, int mapLength, int screenHeight)
			{
				Hits = hits;
				MapLength = mapLength;
				ScreenHeight = screenHeight;
			}

			#region IEquatable and overrides

			public bool Equals(CreateBitmapArgs other)
			{
				return ReferenceEquals(Hits, other.Hits) && MapLength == other.MapLength && ScreenHeight == other.ScreenHeight;
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj)) return false;
				if (obj.GetType() != GetType()) return false;
				return Equals((CreateBitmapArgs) obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					var hashCode = Hits != null ? Hits.GetHashCode() : 0;
					hashCode = (hashCode*397) ^ MapLength;
					hashCode = (hashCode*397) ^ ScreenHeight;
					return hashCode;
				}
			}

			#endregion
		}

		/// <summary>
		/// Rotate180FlipX amounts to a vertical flip, so a second call restores the original
		/// orientation.
		/// </summary>
		private void InvertBitmap()
		{
			if (lowResBitmap != null)
			{
				lowResBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			}
			if (highResBitmap != null)
			{
				highResBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			}
		}

		/// <summary>
		/// Bitmaps and helper elements are flipped together so every rendering level matches the
		/// new orientation.
		/// </summary>
		protected override void InvertElements()
		{
			InvertBitmap();
			helper.Invert();
		}

		public override bool RefineHighRes(Plate parentPlate)
		{
			// Once elements exist only a repaint is needed, and true reports the refinement as
			// done.
			if (!helper.IsEmpty)
			{
				Invalidate();
				return true;
			}

			helper.UpdateStatusHost(DrawingControl.FindForm() as IHasStatusText);
			helper.UpdateModel();

			if (createHspsExecutor == null)
			{
				createHspsExecutor = new SingleTaskExecutor<CreateHspArgs, IList<VerticalBlastHspElement>>(
					CreateHsps,
					(a, r) =>
					{
						// Elements become available to paint, hit testing and balloons only at
						// this point.
						helper.SetElements(r, false);

						IsReady = true;
						Invalidate();
						createHspsExecutor = null;
					}, BusyStateHandler);
			}

			// VerticalBlastHspElements are needed for better rendering and balloons
			createHspsExecutor.Execute(
				new CreateHspArgs(blastModel.Hits, blastModel.MapModel.MinCoord, logicalScaleY),
				false, MainForm.MapStage);

			// Brushes are ensured here as well, ahead of the first detailed paint.
			CheckCreateBrushes();

			// High-res bitmap is only visual
			RenderHighResBitmapAsync();

			// False means the work is still in progress; the callback sets IsReady and repaints
			// when the elements arrive.
			return false;
		}

		private void RenderHighResBitmapAsync()
		{
			if (renderHighBitmapExecutor == null)
			{
				renderHighBitmapExecutor =
					new SingleTaskExecutor<CreateBitmapArgs, Bitmap>(RenderHighResBitmap,
						(a, r) =>
						{
							// The bitmap is rendered unflipped, so it is flipped here when the
							// track is currently inverted.
							highResBitmap = r;
							if (IsInverted)
							{
								highResBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
							}
							Invalidate();
							renderHighBitmapExecutor = null;
						});

			}
			var parentPlate = Parent as Plate;
			if (parentPlate != null)
			{
				renderHighBitmapExecutor.DisplayName =
					$"Rendering preview for {parentPlate}, {Name}";
			}
			// The primary screen's height is used as bitmap height, independent of the track's own
			// size; painting stretches it to fit.
			renderHighBitmapExecutor.Execute(new CreateBitmapArgs(blastModel.Hits, (int) Model.MapModel.Length, Screen.PrimaryScreen.Bounds.Height),
				false, MainForm.MapStage);
		}

		private IList<VerticalBlastHspElement> CreateHsps(CreateHspArgs args)
		{
			// Each HSP is paired with its hit and placed at x 0 with width HSP_WIDTH; its top and
			// height come from the args' offset and scale.
			var hsps = args.Hits
				.SelectMany(hit => hit.Hsps, (hit, hsp) => new { hit, hsp })
				.Select(a => new { a, hspRect = new RectangleF(0, args.FromModelToLocalY(a.hsp.GenomeSpan.Left), HSP_WIDTH, (float)(a.hsp.GenomeSpan.Length * args.LogicalScaleY)) })
				.Select(a => new VerticalBlastHspElement(a.hspRect, a.a.hsp, a.a.hit, this)
				{
					Parent = this
				})
				.ToList();

			// Ascending by nucleotide start, using a subtraction comparer.
			hsps.Sort((h1, h2) => h1.NucSpan.Left - h2.NucSpan.Left);

			return hsps;
		}

		public override bool IsChildHit(Point p, ChildHitArgs args)
		{
			if (ReactsTo(args.HitType) && IsHit(p))
			{
				VerticalBlastHspElement child = null;
				// We must have something rendered in order to return child hit (even if 
				// this parent track is hit). Otherwise, balloon won't be searched for and 
				// created.
				if (renderedAnyElements)
				{
					// Element lookup happens only for clicks and mouse-over, and only after
					// elements were actually drawn.
					if ((args.HitType & (HitTypes.LeftClick | HitTypes.RightClick | HitTypes.DoubleClick)) > 0 || (args.HitType & HitTypes.MouseOver) > 0)
					{
						child = helper.GetElementsOnScreen().FirstOrDefault(el => el.IsHit(p));
					}
				}

				if (child != null)
				{
					args.HitChild = child;
					return true;
				}

				// With no element under the point, the track itself is reported, so a hit inside
				// the track still returns true.
				args.HitChild = this;
				return true;
			}
			return false;
		}

		public override void AfterAddedToPlate(Plate parent)
		{
			if (Model.IsLoaded)
			{
				// A loaded model that was added without a preview gets its high-res bitmap started
				// here.
				if (highResBitmap == null)
				{
					RenderHighResBitmapAsync();
				}
			}
		}

		protected internal override void AfterPlateClosed(Plate parentPlate)
		{
			// Cancelling all three executors stops background work for a plate that is gone.
			createHspsExecutor?.Cancel();
			renderBitmapExecutor?.Cancel();
			renderHighBitmapExecutor?.Cancel();
		}
		
		public void UpdateCurrentHit(BlastHit hit, BlastHspBase hsp)
		{
			helper.UpdateCurrentHit(hit, hsp);
		}

		public void ClearCurrentHit(BlastHit hit)
		{
			helper.ClearCurrentHit(hit);
		}

		public void ShowHitDetails(BlastHit hit, BlastHspBase hsp)
		{
			helper.ShowHitDetails(hit, hsp, Model.MapModel.MapItem, DrawingControl, false);
		}

        #endregion

        protected override IList GetSelectableItems(IEnumerable<IItemHighlight> itemsToHighlight)
        {
            if (blastModel?.Hits == null)
            {
                return null;
            }
            // No HSP ids gives an empty list, while missing hits gives null.
            var ids = itemsToHighlight.OfType<HspInfo>().Select(hi => hi.HspId).ToList();
            if (ids.Count <= 0)
            {
                return new List<BlastHspBase>();
            }

            // Every HSP across all hits is checked against the id list.
            return blastModel.Hits
                .SelectMany(hit => hit.Hsps, (hit, hsp) => new {hit, hsp})
                .Where(a => ids.Contains(a.hsp.Id))
                .Select(a => a.hsp)
                .ToList();
        }

        protected override IntervalD BuildSelectedZoomRegion(IEnumerable newlySelectedItems)
        {
            // The result is an empty interval when there are no hits or no selected items;
            // otherwise it covers all selected HSP spans.
            var regionToShow = new IntervalD();

            if (blastModel?.Hits == null)
            {
                return regionToShow;
            }

            foreach (BlastHspBase hsp in newlySelectedItems)
            {
                regionToShow.GrowOri(new IntervalD(hsp.GenomeSpan.Left, hsp.GenomeSpan.Right));
            }

            return regionToShow;
        }

        public override void RenderSelectedRegions(PlatePaintRequest e)
        {
            if (SelectedItems == null || SelectedItems.Count <= 0)
            {
                return;
            }

            // The selection fill is drawn at every detail level, while the element overlay below
            // needs drawn elements.
            GuiUtils.RenderPlateSelectionIntervals(e, Globals.HSP_SELECTION_BRUSH, this,
                SelectedItems.OfType<BlastHspBase>().Select(hsp => new GuiUtils.IntervalInfo(hsp.GenomeSpan)));

            // Selected items can (and must) only be rendered when actual elements are rendered
            if (renderedAnyElements)
            {
                // The scrolled graphics state is scoped so the overlay lines up with the scrolled
                // content.
                using (ScrollGraphics(e))
                {
                    RenderHsps(e.Graphics, ScreenRect,
                        SelectedItems.OfType<BlastHspBase>().Select(hsp => hsp.Id).ToList());
                }
            }
        }
    }
}
