/*
 * Draws a bedgraph quantitative track through a QuantRenderer and records which bars were drawn
 * near the mouse, so a selection box and status values can be shown. RenderMap chooses, per
 * region, between whole-chromosome low-resolution rectangles, scaled middle-resolution data and
 * high-resolution tiles, then calls Render. During each render the renderer raises QuantRendering
 * for each bar, which feeds UpdateSelectionRectangle. That method grows shared state (a nucleotide
 * span, a pixel span, and the largest positive and negative magnitudes with their bar-end pixels)
 * until ResetSelectionRectangle clears it. CreateBrushes must run before
 * SteadyConstructionBrushes, which uses the construction brushes it creates.
 */
using System;
using System.Drawing;
using Qualara.Common;
using NorveRel.Bed;
using NorveRel.CommonModels;
using NorveRel.QuantModels;
using LandaNor;
using Garvanor.Properties;

namespace Garvanor.Tracks.Bed
{
	internal class BedGraphTrackHelper : IDisposable
	{
		private const int SELECTION_BORDER_WIDTH = 2;
		private const int CONSTRUCTION_BRUSH_WIDTH = 4; // diagonal lines overlay
		/// <summary>
		/// Magnitudes below this count as no value. The same number is passed as the threshold for
		/// the middle-resolution maximum lookup.
		/// </summary>
		private const double EPSILON = .0001;

		// Fields -------------------------------------------------------------------------- Fields //
		#region

		private readonly BedGraphTrackModel bedGraphTrackModel;
		private readonly Garvanor.Tiles.Bed.BedGraphTileProvider tileProvider;
		/// <summary>
		/// Nucleotide span, in absolute coordinates, covered by the bars gathered since the last
		/// reset.
		/// </summary>
		private Interval nucSpanUnderMouse;
		/// <summary>
		/// Largest magnitude seen on the positive side, or NaN when there is none;
		/// minValueUnderMouse holds the same for the negative side as an absolute value.
		/// </summary>
		private double maxValueUnderMouse;
		private double minValueUnderMouse;
		/// <summary>
		/// Pixel positions of the farthest bar ends on each side; a reset puts them back on the
		/// zero line.
		/// </summary>
		private int maxPixUnderMouse;
		private int minPixUnderMouse;
		/// <summary>
		/// Pixel span of the gathered bars; while it is not valid, nothing has been gathered yet.
		/// </summary>
		private Interval dirtyRangePix;

		public Brush PositiveBrush;
		public Brush NegativeBrush;
		private TextureBrush positiveConstructionBrush;
		private TextureBrush negativeConstructionBrush;
		private Pen selectionPen;
		private Pen defaultPen;
		private Pen fadedPen;
		public Brush SelectionBrush;
		/// <summary>
		/// Lets SteadyConstructionBrushes apply its offset only once per helper.
		/// </summary>
		private bool first;
		private readonly QuantRenderer quantRenderer;

		#endregion

		// Properties -------------------------------------------------------------------- Properties //
		#region
		public static readonly Color DEFAULT_ELEMENT_BRUSH = Color.Red;
		public static readonly Color DEFAULT_ALTELEMENT_BRUSH = Color.Blue;

		public static DisplayMode DefaultDisplayMode
		{
			// Static on QuantRenderer, so reading or setting it affects every renderer, and each
			// new helper overwrites it from the saved QuantTrackStyle setting.
			get => QuantRenderer.DefaultDisplayMode;
			set => QuantRenderer.DefaultDisplayMode = value;
		}
		#endregion

		// Classes -------------------------------------------------------------------------- Classes //
		#region
		internal struct SelectionRectangle
		{
			/// <summary>
			/// Pixel box of the gathered bars: start and end along the track, plus the smaller and
			/// larger bar-end pixel across it. IsEmpty checks only start and end, which are -1 in
			/// EMPTY.
			/// </summary>
			public static readonly SelectionRectangle EMPTY = new SelectionRectangle(-1, -1, -1, -1);

			public readonly int PixStart;
			public readonly int PixEnd;

			public readonly int MinPixValue;
			public readonly int MaxPixValue;

			public SelectionRectangle(int pixStart, int pixEnd, int minPixValue, int maxPixValue)
			{
				PixStart = pixStart;
				PixEnd = pixEnd;
				MinPixValue = minPixValue;
				MaxPixValue = maxPixValue;
			}
			public bool IsEmpty => PixStart == -1 && PixEnd == -1;
		}
		#endregion

		// Methods ---------------------------------------------------------------------------------------------------------- Methods // 
		#region

		// Constructors -------------------------------------------------------------------- Constructors //
		#region
		public BedGraphTrackHelper(BedGraphTrackModel model)
		{
			dirtyRangePix = new Interval();
			nucSpanUnderMouse = new Interval();
			maxValueUnderMouse = minValueUnderMouse = double.NaN;
			maxPixUnderMouse = minPixUnderMouse = 0;
			bedGraphTrackModel = model;
			tileProvider = bedGraphTrackModel.TileProvider;
			first = true;

			quantRenderer = new QuantRenderer(bedGraphTrackModel);
			quantRenderer.QuantRendering += BedGraphTrackHelper_BedRendering;

            QuantRenderer.DefaultDisplayMode = Settings.Default.QuantTrackStyle;
		}
		#endregion

		public void CreateBrushes(TrackStyle style)
		{
			// A null style or an empty color falls back to red for the positive side and blue for
			// the negative side.
			var posColor = style?.ElementColor is { IsEmpty: false }
				? style.ElementColor
				: DEFAULT_ELEMENT_BRUSH;
			var negColor = style?.AltElementColor is { IsEmpty: false }
				? style.AltElementColor
				: DEFAULT_ALTELEMENT_BRUSH;

			CreateBrushes(posColor, negColor);
		}
		private void CreateBrushes(Color positiveColor, Color negativeColor)
		{
			// Create brushes.
			selectionPen = new Pen(Color.Gold, SELECTION_BORDER_WIDTH);
			// Each construction brush pairs its color with a copy at alpha 100 of 255 to make the
			// diagonal-line overlay.
			negativeConstructionBrush = GuiUtils.CreateConstructionBrush(CONSTRUCTION_BRUSH_WIDTH, negativeColor, Color.FromArgb(100, negativeColor));
			positiveConstructionBrush = GuiUtils.CreateConstructionBrush(CONSTRUCTION_BRUSH_WIDTH, positiveColor, Color.FromArgb(100, positiveColor));
			PositiveBrush = new SolidBrush(positiveColor);
			NegativeBrush = new SolidBrush(negativeColor);
			// Half-transparent white (alpha 128) laid over the selection.
			SelectionBrush = new SolidBrush(Color.FromArgb(128, 255, 255, 255));
			// Both pens use the default red whatever the style colors are; the faded pen has alpha
			// 64.
			fadedPen = new Pen(Color.FromArgb(64, DEFAULT_ELEMENT_BRUSH));
			defaultPen = new Pen(DEFAULT_ELEMENT_BRUSH);

			// Pass things to quant renderer.
			quantRenderer.PenDefault = defaultPen;
			quantRenderer.PenFaded = fadedPen;
			quantRenderer.BrushPositive = PositiveBrush;
			quantRenderer.BrushNegative = NegativeBrush;
			quantRenderer.BrushPositiveConstruction = positiveConstructionBrush;
			quantRenderer.BrushNegativeConstruction = negativeConstructionBrush;
		}

		public void SteadyConstructionBrushes(int offset)
		{
			// Only the first call moves the textures, shifting them vertically by offset; later
			// calls with other offsets are ignored, because the flag is set back only in the
			// constructor.
			if (first)
			{
				positiveConstructionBrush.ResetTransform();
				negativeConstructionBrush.ResetTransform();
				positiveConstructionBrush.TranslateTransform(0, offset);
				negativeConstructionBrush.TranslateTransform(0, offset);
				first = false;
			}
		}

		// Interactions ------------------------------------------------------------ Query Selection //
		#region

		public QuantRectangle GetValuesUnderMouse()
		{
			// A rectangle is returned when at least one side has a value; the missing side stays
			// NaN.
			if (!double.IsNaN(minValueUnderMouse) || !double.IsNaN(maxValueUnderMouse))
			{
				return new QuantRectangle(nucSpanUnderMouse.Left, nucSpanUnderMouse.Right, minValueUnderMouse, maxValueUnderMouse);
			}

			return QuantRectangle.EMPTY;
		}

		public void ResetSelectionRectangle(int zeroLine)
		{
			minValueUnderMouse = maxValueUnderMouse = double.NaN;
			// Both bar-end pixels restart at the zero line, so the first bar on either side widens
			// the box from there.
			minPixUnderMouse = maxPixUnderMouse = zeroLine;
			// UpdateSelectionRectangle checks this interval with IsValid to decide whether to
			// start a new range.
			dirtyRangePix = new Interval();
		}
		#endregion

		private void BedGraphTrackHelper_BedRendering(object sender)
		{
			var bar = quantRenderer.GetCurrentBar();

			// Positive magnitudes feed the max side. barGrowsRight is true when the bar's sign
			// matches the orientation: 3 in vertical mode or -2 in horizontal mode gives true,
			// while 3 in horizontal mode gives false.
			UpdateSelectionRectangle(bar, quantRenderer.NucStart, bar.Magnitude > 0, quantRenderer.CurPixHeight, bar.Magnitude > 0 == quantRenderer.IsVertical);
		}

		/// <summary>
		/// Widens the gathered state by one bar and is called for each drawn bar through the render
		/// event. GetSelectionRectangle and GetValuesUnderMouse read the result.
		/// </summary>
		public void UpdateSelectionRectangle(FatBar bar, int nucOffset, bool isMax, int barEndPix, bool barGrowsRight)
		{
			// A bar without a value leaves the state unchanged.
			if (double.IsNaN(bar.Magnitude))
			{
				return;
			}

			// Use the absolute value of the fat bar.
			var magnitude = Math.Abs(bar.Magnitude);

			// Determine the nucleotide range for this bar.
			var nucRangeUnderMouse = new Interval(bar.StartNuc, bar.EndNuc);
			// Bar nucleotides are relative to the render start, so nucOffset moves them into
			// absolute coordinates; a bar at 10–20 drawn with NucStart 5000 becomes 5010–5020.
			nucRangeUnderMouse = new Interval(nucRangeUnderMouse.Left + nucOffset,
				nucRangeUnderMouse.Right + nucOffset);

			// First time we've grown this range?  Set the dirty range to one exactly equal to the current range.
			if (!dirtyRangePix.IsValid)
			{
				// The first bar sets both spans and one side's value outright.
				dirtyRangePix.Set(bar.Start, bar.Start + bar.Span);
				nucSpanUnderMouse = nucRangeUnderMouse;
				if (isMax)
				{
					maxValueUnderMouse = magnitude;
					maxPixUnderMouse = barEndPix;
				}
				else
				{
					minValueUnderMouse = magnitude;
					minPixUnderMouse = barEndPix;
				}
			}

			// Otherwise grow the current nucleotide range.
			else
			{
				// Later bars only extend the spans and keep the larger magnitude on their own
				// side, so bars of -2 and -5 leave minValueUnderMouse at 5, which is shown as -5
				// in the status text.
				dirtyRangePix.GrowOri(new Interval(bar.Start, bar.Start + bar.Span));
				nucSpanUnderMouse.GrowOri(nucRangeUnderMouse);
				if (isMax)
				{
					maxValueUnderMouse = double.IsNaN(maxValueUnderMouse)
						? magnitude
						: Math.Max(maxValueUnderMouse, magnitude);
					// Keeps the farthest bar end in the direction bars grow: the larger pixel when
					// growing right, the smaller one otherwise.
					maxPixUnderMouse = barGrowsRight
						? Math.Max(maxPixUnderMouse, barEndPix)
						: Math.Min(maxPixUnderMouse, barEndPix); // has to be less
				}
				else
				{
					minValueUnderMouse = double.IsNaN(minValueUnderMouse)
						? magnitude
						: Math.Max(minValueUnderMouse, magnitude);
					minPixUnderMouse = barGrowsRight
						? Math.Max(minPixUnderMouse, barEndPix)
						: Math.Min(minPixUnderMouse, barEndPix); // has to be less
				}
			}

			// DIRTY: Quick fix to solve values defaulting to 0.
			if (minValueUnderMouse < EPSILON)
			{
				// Values under EPSILON become NaN so that zero-height bars report no value; a NaN
				// value stays NaN because the comparison is false.
				minValueUnderMouse = double.NaN;
			}

			if (maxValueUnderMouse < EPSILON)
			{
				maxValueUnderMouse = double.NaN;
			}
		}

		public SelectionRectangle GetSelectionRectangle()
		{
			// Empty until at least one bar has been gathered since construction or the last reset.
			if (nucSpanUnderMouse == null || !nucSpanUnderMouse.IsValid || !dirtyRangePix.IsValid)
			{
				return SelectionRectangle.EMPTY;
			}

			// The two bar-end pixels are put in order because which side lies lower depends on
			// orientation.
			return new SelectionRectangle(dirtyRangePix.Left, dirtyRangePix.Right, Math.Min(minPixUnderMouse, maxPixUnderMouse), Math.Max(minPixUnderMouse, maxPixUnderMouse));
		}

		/// <summary>
		/// Renders the range in info with the best data available for each part. During tiled
		/// rendering info.NucRange is reassigned, and it is left at the last range drawn.
		/// </summary>
		public void RenderMap(Graphics graphics, MapRenderInfo info)
		{
			var resolution = QuantRenderResolutionOptions.LowResolution;
			var middleResProvider = bedGraphTrackModel.MiddleResProvider;
			var tileScaler = middleResProvider.TileScaler;
			var nucStart = 0;
			// The bar scale defaults to the largest magnitude on the whole chromosome. With
			// dynamic scaling it becomes the largest value in the visible range, and it falls back
			// to the chromosome value when that is 0.
			var localMax = bedGraphTrackModel.ChromosomeScale;
			if (info.DynamicallyScale && tileScaler != null)
			{
				var bounds = info.VisibleNucRange ?? info.NucRange;
				var boundMax = middleResProvider.GetMaxValue(bounds, EPSILON);

				localMax = boundMax;
			}
			if (localMax == 0)
			{
				localMax = bedGraphTrackModel.ChromosomeScale;
			}

			// 1 / PixPerNuc gives nucleotides per pixel. At 0.001 pixels per nucleotide that is
			// 1000, below SWAP_SIZE of 8000, so tiles are used; at 0.0001 it is 10000, so the
			// whole-chromosome low-resolution data is drawn instead.
			if (1 / info.PixPerNuc < BedGraphTrackModel.SWAP_SIZE)
			{
				if (tileScaler == null)
				{
					// Without a tile scaler nothing is drawn at this zoom.
					return;
				}

				// Expand the read window in the middle resolution, since the high resolution
				// data reflects the full view area.  Otherwise we'll see a white-out on the
				// edges of the regions.
				var nucRangeCopy = (Interval)info.NucRange.Clone();

				// Fill the nuc range all the way in both directions, so that the entire region
				// is ready to go for rendering.
				var curPixPerNuc = 1 / info.PixPerNuc;
				// Each tile range is drawn separately, with its start clamped to the requested
				// start; the copy keeps the requested range after info.NucRange is overwritten.
				var tileInterval = tileScaler.GetTilesRanges(nucRangeCopy);
				foreach (var tileRange in tileInterval)
				{
					info.NucRange = (Interval)tileRange.Clone();

					if (info.NucRange.Start < nucRangeCopy.Start)
					{
						info.NucRange.Start = nucRangeCopy.Start;
					}

					var middleResIsReady = tileScaler.IsTileMiddleDataLoaded(tileRange.Start);
					// Middle-resolution data is used for the whole range when it is loaded and
					// fine enough; with a DataScaleFactor of 100 and 60 nucleotides per pixel, 100
					// ≤ 120 passes.
					if (tileScaler.DataScaleFactor <= curPixPerNuc * 2 &&
						middleResIsReady
					)
					{
						resolution = QuantRenderResolutionOptions.MiddleResTilePresent;
						// At least one pixel is requested, so very short ranges still get data.
						var pixLength = Math.Max(1, (int)(info.NucRange.Length * info.PixPerNuc));
						quantRenderer.ResPositive = tileScaler.GetScaledQuants(info.NucRange, pixLength, true);
						quantRenderer.ResNegative = tileScaler.GetScaledQuants(info.NucRange, pixLength, false);

						var finalInfo = new BarRenderInfo(info, info.NucRange.Start, localMax);
						quantRenderer.Render(graphics, finalInfo, resolution);
						continue;
					}

					// Otherwise each high-resolution tile is drawn from its own data if ready,
					// else from middle-resolution data if loaded, else from the low-resolution
					// whole-chromosome rectangles, which start at nucleotide 0.
					foreach (var tile in tileProvider.GetTiles(tileRange))
					{
						info.NucRange = tile.NucRange;

						if (tile.IsReady)
						{
							nucStart = tile.NucRange.Start;
							quantRenderer.ResPositive = tile.GetPosQuantRectanles();
							quantRenderer.ResNegative = tile.GetNegQuantRectanles();
							resolution = QuantRenderResolutionOptions.HighResTileReady;
						}
						else
						{
							resolution = QuantRenderResolutionOptions.HighResTileNotReady;
							if (middleResIsReady)
							{
								var pixLength = Math.Max(1, (int)(tile.NucRange.Length * info.PixPerNuc));
								quantRenderer.ResPositive = tileScaler.GetScaledQuants(tile.NucRange, pixLength, true);
								quantRenderer.ResNegative = tileScaler.GetScaledQuants(tile.NucRange, pixLength, false);

								resolution = QuantRenderResolutionOptions.MiddleResTilePresentNeedHighRes;
								nucStart = tile.NucRange.Start;
							}
							else
							{
								nucStart = 0;
								quantRenderer.ResPositive = bedGraphTrackModel.LowResMaxRanged;
								quantRenderer.ResNegative = bedGraphTrackModel.LowResMinRanged;
							}
						}

						var finalInfo = new BarRenderInfo(info, nucStart, localMax);
						quantRenderer.Render(graphics, finalInfo, resolution);
					}
				}
				return;
			}

			// When zoomed out to SWAP_SIZE or beyond, the low-resolution rectangles are drawn in
			// one pass from nucleotide 0.
			quantRenderer.ResPositive = bedGraphTrackModel.LowResMaxRanged;
			quantRenderer.ResNegative = bedGraphTrackModel.LowResMinRanged;
			resolution = QuantRenderResolutionOptions.LowResolution;

			quantRenderer.Render(graphics,
				new BarRenderInfo(info, nucStart, localMax), resolution);
		}


		#endregion

		#region IDisposable
		public void Dispose()
		{
			quantRenderer.Dispose();

			// Null entries are skipped, so Dispose also works when CreateBrushes never ran.
			foreach (var item in new IDisposable[] { PositiveBrush, NegativeBrush, positiveConstructionBrush, negativeConstructionBrush, selectionPen, SelectionBrush, defaultPen, fadedPen })
			{
				item?.Dispose();
			}
		}
		#endregion
	}
}
