/*
 * Draws a vertical track of genes on a physical map and switches between two modes: zoomed out, it
 * paints a precomputed histogram bitmap with one column per strand; zoomed in far enough, it draws
 * individual gene and exon elements with overlap shadows, quality marks and ortholog bars.
 * RefineHighRes starts a background executor that builds the elements, an id index and a full
 * histogram bitmap, and createElements_complete installs them and marks the track ready. Tile and
 * data providers raise events that patch rows of the histogram through a task queue, update CDS
 * spans, or rebuild a separate ortholog shadow bitmap. Inversion is applied lazily: flags record
 * the orientation of each cached bitmap and of the element set, and rendering flips whichever one
 * disagrees with IsInverted. Position, scale and visibility setters keep element screen positions
 * in step, and put that work off while the track is hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using EvvoLia.Annotation;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.GUI;
using Qualara.Statistics;
using Qualara.Threading;
using LandaNor;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using Garvanor.IoC;
using Garvanor.Properties;
using Garvanor.Tiles;
using Garvanor.Tracks;
using Garvanor.Tracks.Annot;
using Garvanor.Tracks.Annot.Label;
using Garvanor.Tracks.Annot.Orf;
using Garvanor.Tracks.Colors;
using Qualara.DataStore;
using NorveRel.Annot;
using Garvanor.Controls;
using Garvanor.Controls.Collapse;
using NorveRel.Common;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Plate;
using TorleNex.GraphicsDX;
using TorleNex.Menu;
using Rectangle = System.Drawing.Rectangle;

namespace Garvanor.Elements.Tracks
{
	using Balloon = LandaNor.Balloon.Balloon;
	[DefaultWidth(AnnotMapTrack.DEFAULT_TRACK_WIDTH)]
	[MapType(MapType.Physical)]
	[SupportedDisplayModes(DisplayMode.STACKED)]
	public partial class AnnotMapTrack : Track
	{
		/// <summary>
		/// Number of histogram bins per strand, and the full pixel height of the histogram and
		/// ortholog bitmaps; model coordinates are scaled by IMH / map length to reach a bin.
		/// </summary>
		private const int IMH = 800;
		private const int ALPHA = 150;
		private const int AXIS_WIDTH = 3;
		/// <summary>
		/// Sets where the black axis is drawn (x = STRAND_WIDTH - 1 = 19) and, divided by five, the
		/// 4-pixel margin that ExpandedScreenRect adds on each side.
		/// </summary>
		public const int STRAND_WIDTH = 20;
		public const int ANNOT_GENE_WIDTH = 11;
		/// <summary>
		/// Pixel width of the histogram bitmap and of the gene area to the right of the label;
		/// UpdateTrackWidth adds the label and, when shown, the ortholog panel.
		/// </summary>
		public const int DEFAULT_TRACK_WIDTH = 41;
		private const int HISTOGRAM_SHIFT_X = 0;
		private const int HISTOGRAM_GAP = 4;
		private const double HISTOGRAM_POWER_FACTOR = 0.5;
		public const int QUALITY_WIDTH = 6;
		public const int ORTH_SHADOWS_PANEL_OFFSET = 3;
		public const int ORTH_SHADOW_MAX_WIDTH = 5;
		public const int ORTH_SHADOWS_PANEL_MARGIN = 1;
		/// <summary>
		/// 5 + 1 * 2 = 7 pixels: the widest ortholog bar plus a one-pixel margin on each side.
		/// </summary>
		public const int ORTH_SHADOWS_PANEL_WIDTH = ORTH_SHADOW_MAX_WIDTH + ORTH_SHADOWS_PANEL_MARGIN * 2;
		
		/// <summary>
		/// Default fill and pen for overlap shadows, used by RenderShadows when the gene has no
		/// colour of its own or no colour set is available.
		/// </summary>
		public static readonly Brush BRSH_SHADOW_EXPANDED = new SolidBrush(Color.FromArgb(60, 255, 48, 48));
		public static readonly Brush BRSH_SHADOW = new SolidBrush(Color.FromArgb(112, 48, 48, 48));
		public static readonly Pen PEN_SHADOW_EXPANDED = new Pen(System.Drawing.Color.FromArgb(112, 255, 48, 48));
		public static readonly Pen PEN_SHADOW = new Pen(System.Drawing.Color.FromArgb(112, 48, 48, 48));
		
		/// <summary>
		/// The ortholog panel background is also bin 0 of the brightness ramp in
		/// CreateOrthShadowsBitmap, so empty bins blend into the panel.
		/// </summary>
		public static readonly Color ORTH_BG_COLOR = Color.FromArgb(255, 218, 218, 218);
		public static readonly Color ORTH_SHADOW_COLOR = Color.FromArgb(188, 108, 108, 108);
		public static readonly Brush ORTH_SHADOW_BG_BRSH = new SolidBrush(ORTH_BG_COLOR);
		public static readonly Brush ORTH_SHADOW_BRSH = new SolidBrush(ORTH_SHADOW_COLOR);
		public static readonly Pen ORTH_SHADOW_PEN = new Pen(ORTH_SHADOW_COLOR);

		/// <summary>
		/// Striped textures for genes and exons on the direct (D) and reverse (R) strand;
		/// CreateLowResElements rebuilds them and Dispose releases them.
		/// </summary>
		private TextureBrush brshGeneAnnotD;
		private TextureBrush brshExonAnnotD;
		private TextureBrush brshGeneAnnotR;
		private TextureBrush brshExonAnnotR;

		/// <summary>
		/// Set on each RenderGenes pass; while true the track claims a wider hit and invalidation
		/// area, so anything drawn in the side margins is still redrawn and hit.
		/// </summary>
		public bool IsRenderingDirections { get; private set; }

		public System.Drawing.Rectangle ExpandedScreenRect
		{
			get
			{
				var scrRect = this.ScreenRect;
				// With STRAND_WIDTH 20 the margin is 4, so a track at X = 100 with width 41 grows
				// to X = 96 and width 49.
				return IsRenderingDirections ? new System.Drawing.Rectangle(scrRect.X - STRAND_WIDTH / 5, scrRect.Y, scrRect.Width + 2 * (STRAND_WIDTH / 5), scrRect.Height) : scrRect;
			}
		}

		public bool IsBiDirectionalMarker => annotModel.IsExternallyLoaded;

		/// <summary>
		/// Must run after the constructor has assigned annotModel. Once the completion callback
		/// stores a bitmap, orthShadowsBitmapInverted says whether that bitmap is flipped, so a
		/// freshly built upright bitmap is flipped to match the flag before the repaint.
		/// </summary>
		private void InitOrthRelated()
		{
			createOrthHistogramExecutor = new SingleTaskExecutor<AnnotTrackOrthologCount, Bitmap>(
				CreateOrthShadowsBitmap,
				(orthData, bitmap) =>
				{
					orthShadowsBitmap?.Dispose();
					orthShadowsBitmap = bitmap;
					if (orthShadowsBitmapInverted)
					{
						orthShadowsBitmap?.RotateFlip(RotateFlipType.Rotate180FlipX);
					}
					this.Invalidate();
				},
				BusyStateHandler,
				null,
				null)
			{
				ProgressTracker = Hades.Get<ProgressTracker>()
			};
			// Starts the ortholog data load; when it finishes, orthologDataProvider_dataReady
			// resizes the track and builds the shadow bitmap.
			annotModel.OrthologDataProvider.LoadData();
			// Applies the stored visibility without invalidating, because the track is still being
			// constructed; this also calls UpdateTrackWidth and may schedule the first shadow
			// bitmap.
			SetOrthSubtrackVisibility(IsOrthSubtrackVisible, false);
		}

		/// <summary>
		/// Wires the track to its model: the ORF, label and quality tile providers, the colour
		/// client, the settings, and the executors that build the gene elements and the ortholog
		/// shadows in the background.
		/// </summary>
		private AnnotMapTrack(RectangleF rect, AnnotTrackModel model)
			: base(rect)
		{
			annotModel = model;
			Model = model;
			Name = model.Name;
			taskQueue = Hades.Get<ITaskQueue>();
			// Both the bitmap and the track background fall back to white when the style has no
			// usable BackColor.
			backgroundColor = model.Style?.BackColor.IsEmpty == false ? model.Style.BackColor : Color.White;
			bitmapBackgroundColor = backgroundColor;

			tileViewPort = model.OrfTileProvider.CreateViewPort();
			qualityTileViewPort = model.QualityProvider.CreateViewPort();
			Color[] qualityColors = model.QualityProvider.QualityColors;
			// When the provider supplies no quality colours, both colour lists stay null and
			// RenderElementAndShadows skips the per-gene quality marks.
			if (qualityColors != null && qualityColors.Length > 0)
			{
				_qualityColorAssets = new ColorList(qualityColors);
				_qualityColorDarkerAssets = new ColorList(qualityColors.Select(c => c.DarkerColor()).ToList());
			}
			// Colour changes from the client invalidate the cached histogram, because bin colours
			// come from gene colours, so the bitmap is rebuilt before the repaint.
			colorClient = new Garvanor.Tracks.Colors.ElementColorClientForTrack(model, () =>
			{
				ForceBitmapRefresh();
				Invalidate();
			});

			createElementsExecutor = new SingleTaskExecutor<CreateElementsArgs, CreateElementsResult>(
				createElements_execute, createElements_complete, BusyStateHandler);

			// These subscriptions, along with the settings one below, are removed in
			// AfterPlateClosed.
			model.OrfTileProvider.AnyTileReady += orfProvider_anyTileReady;
			model.LabelTileProvider.AnyTileReady += labelProvider_anyTileReady;
			model.QualityProvider.AnyTileReady += qualityProvider_anyTileReady;
			model.OrthologDataProvider.DataReady += orthologDataProvider_dataReady;
			Settings.Default.PropertyChanged += SettingsPropertyChanged;

			TrackLoadUtils.ApplyTrackStyle(this);
			SetLabelWidth();
			InitOrthRelated();
			UpdateTrackWidth();
		}

		public AnnotMapTrack(RectangleF rect, AnnotTrackModel model, MapModel mapModel)
			: this(rect, model)
		{
			// The histogram and ortholog code divide by the map length, so a missing or
			// non-positive length is rejected here before any rendering can happen.
			if (mapModel == null || mapModel.Length <= 0)
			{
				throw new QualaraProgrammerException("AnnotMapTrack: Load main map model first, do not know its length");
			}
			// A map model already set on the track model is kept; the one passed in only fills the
			// gap.
			if (model.MapModel == null)
			{
				model.MapModel = mapModel;
			}

			// Only this constructor resolves the highlight manager, which createElements_complete
			// and Dispose use.
			itemHighlightManager = Hades.Get<IItemHighlightManager>();
		}
		public override void CreateLowResElements()
		{
			InvalidateAll();

			// The edge pen is created once, one shade darker than the element colour, and reused
			// for every texture below.
			if(PenElementEdge==null)
				PenElementEdge= new Pen(GraphicsExtension.DarkerColor(annotModel.Style.ElementColor));

			// Textures 11 pixels wide for genes and 15 for exons, built as direct/reverse pairs;
			// they differ only in the fifth argument.
			brshGeneAnnotD = GuiUtils.CreateTexture(ANNOT_GENE_WIDTH, annotModel.Style.ElementColor, PenElementEdge, true , true, false);
			brshExonAnnotD = GuiUtils.CreateTexture(15, annotModel.Style.ElementColor, PenElementEdge, true , true, false);
			brshGeneAnnotR = GuiUtils.CreateTexture(ANNOT_GENE_WIDTH, annotModel.Style.ElementColor, PenElementEdge, true , false, false);
			brshExonAnnotR = GuiUtils.CreateTexture(15, annotModel.Style.ElementColor, PenElementEdge, true , false, false);
		}

		public override void InvalidateAll()
		{
			if (DrawingControl != null)
				DrawingControl.Invalidate(ExpandedScreenRect.SafeRectV());
		}

		private void orfProvider_anyTileReady(object sender, TileReadyEventArgs e)
		{
			CreateOrfElements((OrfTile) e.Tile);
		}
		
		/// <summary>
		/// Label tiles only matter when a gene is under the mouse: its label, if now loaded, goes
		/// to the status bar and the open balloon is redrawn.
		/// </summary>
		private void labelProvider_anyTileReady(object sender, TileReadyEventArgs e)
		{
			if (GeneUnderMouse == null)
			{
				return;
			}

			var tile=e.Tile as AnnotLabelTile;
			if (tile != null && tile.IsReady )
			{
				AnnotLabelDetails label = tile.GetLabel(GeneUnderMouse);
				if (label != null)
					MainForm.SetStatusText(label.ToString());
			}

			(DrawingControl as StageControl)?.RedrawBalloon();
		}
		
		/// <summary>
		/// Every quality tile that arrives queues a repaint of just that tile's rows of the
		/// histogram, and only once the track is ready.
		/// </summary>
		private void qualityProvider_anyTileReady(object sender, TileReadyEventArgs e)
		{
			if (!Settings.Default.ShowAnnotationTrackQualityMarks_fast) 
			{ 
				return; 
			}

			var nucRange = (Interval)e.Tile.NucRange.Clone();
			WhenReady((t, re) => EnqueueBitmapTileDrawTask(nucRange));
			this.Invalidate();

			if (GeneUnderMouse == null)
			{
				return;
			}

			(DrawingControl as StageControl)?.RedrawBalloon();
		}		
		
		/// <summary>
		/// Ortholog data can make the track wider (see UpdateTrackWidth), and the shadow bitmap is
		/// built only after the track is ready, because it depends on the gene list and the map
		/// length.
		/// </summary>
		private void orthologDataProvider_dataReady(object sender, AnnotOrthologDataReadyEventArgs e)
		{
			UpdateTrackWidth();
			WhenReady((t, re) => UpdateOrthShadowsBitmap());
			this.Invalidate();
		}

		/// <summary>
		/// Example: with label width 60, the width is 60 + 41 = 101 without the ortholog panel and
		/// 101 + 3 + 7 = 111 with it.
		/// </summary>
		private void UpdateTrackWidth()
		{
			int newWidth = HaveOrthData && IsOrthSubtrackVisible ? 
				LabelWidth + DEFAULT_TRACK_WIDTH + ORTH_SHADOWS_PANEL_OFFSET + ORTH_SHADOWS_PANEL_WIDTH : 
				LabelWidth + DEFAULT_TRACK_WIDTH;
			// The plate is asked to lay out its tracks again only when the width really changes,
			// because other tracks move when this one does.
			if (Math.Abs(Width - newWidth) > float.Epsilon)
			{
				Width = newWidth;
				// need to forse distribution
				if (Parent is Plate parentPlate)
				{
					parentPlate.Invalidate();
					parentPlate.DistributeTracks(true);
				}
			}
		}
		
		private void SettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (Equals(e.PropertyName, nameof(Settings.ShowAnnotationTrackQualityMarks)))
			{
				ForceBitmapRefresh();
				this.Invalidate();
			}
		}

		private void SetHiResBitmap(Bitmap newBitmap)
		{
			hiResBitmap?.Dispose();
			hiResBitmap = newBitmap;
		}

		private void ClearRenderingQueue()
		{
			taskQueue.CancelByArgs<RenderBitmapArg>(t => ReferenceEquals(t.ParentTrack, this));
		}

		/// <summary>
		/// Rebuilds the whole histogram bitmap on the task queue. Queued tile patches for this
		/// track are cancelled first, so that they cannot paint over the new bitmap when they
		/// finish.
		/// </summary>
		private void ForceBitmapRefresh()
		{
			ClearRenderingQueue();

			// A null result means no bin held a gene, and the old bitmap is left in place.
			IWorkTaskInfo task = new WorkTaskInfo<object, Bitmap>(
				(arg, status) => CreateHistogramBitmap(),
				null,
				(arg, result) =>
				{
					if (result != null)
					{
						SetHiResBitmap(result);
						Invalidate();
					}
				},
				null,
				DrawingControl,
				false);
			taskQueue.EnqueueTask(task, null, false);
		}

		//render histo bitmap, which was not ready (maybe callback + invalidate)
		private void EnqueueBitmapTileDrawTask(Interval nucRange)
		{
			// The quality indices are read when the task runs, not when it is queued, so the patch
			// uses whatever quality data has loaded by then.
			IWorkTaskInfo task = new WorkTaskInfo<RenderBitmapArg, Bitmap>(
				(arg, status) =>
				{
					var qIndices = (annotModel.QualityProvider.IsReady && Settings.Default.ShowAnnotationTrackQualityMarks_fast)  
						? annotModel.QualityProvider.GetLoadedQualityIndices(arg.TileSpan)
						: null;
					return CreatePartOfHistogramBitmap(arg.TileSpan, qIndices);
				},
				null,
				(arg, result) =>
				{
					if (result != null)
					{
						// The patch is copied into hiResBitmap and then disposed here; if the full
						// bitmap does not exist yet, UpdateHistogramBitmap ignores the patch.
						UpdateHistogramBitmap(result, arg.TileSpan);
						result.Dispose();
						Invalidate();
					}
				},
				null,
				DrawingControl,
				false);
			// The RenderBitmapArg carries this track, so ClearRenderingQueue can cancel these
			// tasks by reference.
			taskQueue.EnqueueTask(task, new RenderBitmapArg(this, nucRange), true);
		}

		/// <summary>
		/// Bins each gene touching span into one of IMH rows per strand (index 1 = direct, drawn on
		/// the right; 0 = reverse, on the left). Each row then takes a colour and is painted one
		/// pixel line per bin. Only the rows spanned by span are returned, so the same routine
		/// serves both the full bitmap and tile patches. Returns null when no gene falls in any
		/// bin.
		/// </summary>
		private Bitmap CreatePartOfHistogramBitmap(Interval span, IDictionary<NumId, byte> qualIndices)
		{
			bool useQuality = qualIndices != null;

			int qualityValuesNum = annotModel.QualityProvider.QualityColors.Length;
			// Example: a map of length 8,000,000 with MinCoord 0 gives factor 0.0001, so a gene
			// from 1,000,000 to 1,050,000 fills bins 100 to 105.
			double factor = IMH / Model.MapModel.Length;
			int modelMin = (int)Model.MapModel.MinCoord;
			int modelMax = (int)Model.MapModel.MaxCoord;
			var bins = new List<Color>[2, IMH];
			var qualityBins = new int[2, IMH, qualityValuesNum];
			foreach (GeneCoords gene in annotModel.Genes)
			{
				if (!span.Touches(gene.Span))
				{
					continue;
				}
				// Clamped to 0..IMH-1 so that genes reaching past the map ends still land in the
				// edge bins.
				int startBin = Math.Max(0, (int)((gene.Span.Left - modelMin) * factor));
				int endBin = Math.Min(IMH - 1, (int)((gene.Span.Right - modelMin) * factor));
				for (int i = startBin; i <= endBin; i++)
				{
					int dirIndex = gene.Span.IsDir ? 1 : 0;
					if (bins[dirIndex, i] == null)
					{
						bins[dirIndex, i] = new List<Color>();
					}
					bins[dirIndex, i].Add(gene.Color);
					// Quality counts are kept per strand, bin and quality index;
					// GetQualityBrushForBin later picks the quality with the most genes.
					if (useQuality && qualIndices.TryGetValue(gene.GeneNo, out byte qualIndex))
					{
						qualityBins[dirIndex, i, qualIndex]++;
					}
				}
			}
			// Only non-empty bins count toward the sorted list, so long empty stretches do not
			// weaken the cap that ClipBinPeaks returns; that cap then scales the style-colour
			// intensity below.
			int maxNumElementsInBin = 0;
			var counts = new List<int>(IMH * 2);
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < IMH; j++)
				{
					int count = bins[i, j]?.Count ?? 0;
					if (count > 0)
					{
						counts.Add(count);
					}
				}
			}

			if (counts.Count == 0)
			{
				return null;
			}

			counts.Sort();
			maxNumElementsInBin = HistogramUtils.ClipBinPeaks(counts, 0.9, 0.6);

			var adjustedBinsColor = new Color[2, IMH];
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < IMH; j++)
				{
					int count = bins[i, j]?.Count ?? 0;
					// The most frequent non-empty gene colour in a bin wins. Bins whose genes have
					// no colour use the style colour, adjusted by count / cap (limited to 1), and
					// empty bins use the background.
					var colors = new SafeDictionary<Color, int>();
					if (bins[i, j] != null) 
					{ 
						foreach (Color color in bins[i, j]) 
						{ 
							if (color.IsEmpty) { continue; } 
							colors[color] = ++colors[color]; 
						} 
					}
					if (colors.Count > 0)
					{
						Color bestColor = colors.OrderByDescending(kv => kv.Value).First().Key;
						adjustedBinsColor[i, j] = bestColor;
					}
					else adjustedBinsColor[i, j] = count > 0 
						? GraphicsExtension.AdjustColorCurve(annotModel.Style.ElementColor, (float)Math.Min(count, maxNumElementsInBin) / maxNumElementsInBin, AXIS_WIDTH, 30)
						: bitmapBackgroundColor;
				}
			}

			Brush GetQualityBrushForBin(BinQualityColorList.QualityColorAssets assets, int dirIndex, int binIndex)
			{
				var qualStats = new int[qualityValuesNum];
				for (int i = 0; i < qualityValuesNum; i++)
				{
					qualStats[i] = qualityBins[dirIndex, binIndex, i];
				}
				return assets.GetBrush(bins[dirIndex, binIndex]?.Count ?? 0, qualStats);
			}

			// Example: for the whole map with factor 0.0001 over length 8,000,000, y = 0 and
			// height = min(800 + 1, 800 - 0) = 800.
			int from = Math.Max(span.Left, modelMin);
			int to = Math.Min(span.Right, modelMax);
			int y = (int) ((from - modelMin) * factor);
			int height = Math.Min((int) ((to - from) * factor) + 1, IMH - y);
			var hiResBmp = new Bitmap(DEFAULT_TRACK_WIDTH, height);
			using (Graphics g = Graphics.FromImage(hiResBmp))
			{
				g.Clear(backgroundColor);
				// Black axis three pixels wide at x = 19..21, between the two strand columns.
				g.FillRectangle(Brushes.Black, STRAND_WIDTH - 1, 0, AXIS_WIDTH, height);

				// Without quality marks each strand line is 16 pixels wide (x 0..15 and 25..40);
				// with them it narrows to 10 and moves to x 6..15 and 25..34, which leaves 6-pixel
				// quality columns at x 0..5 and 35..40.
				int penWidth = STRAND_WIDTH - 4 - (useQuality ? QUALITY_WIDTH : 0);
				int shift1 = useQuality ? QUALITY_WIDTH : 0;
				int shift2 = STRAND_WIDTH + 5;
				for (int i = 0; i < height; i++)
				{
					using (var pen1 = new Pen(adjustedBinsColor[0, y + i]))
					using (var pen2 = new Pen(adjustedBinsColor[1, y + i]))
					{
						g.DrawLine(pen1, shift1, i, shift1 + penWidth - 1, i);
						g.DrawLine(pen2, shift2, i, shift2 + penWidth - 1, i);
					}
				}

				if (useQuality)
				{
					int qShiftDir = shift1 - QUALITY_WIDTH;
					int qShiftRevDir = shift2 + penWidth;
					using(var binQualColorLists = BinQualityColorList.Create(annotModel.QualityProvider.QualityColors, bitmapBackgroundColor, maxNumElementsInBin))
					using (var assets = binQualColorLists.GetColorAssets()) {
						for (int i = 0; i < height; i++)
						{
							g.FillRectangle(GetQualityBrushForBin(assets, 0, y + i), qShiftDir, i, 6, 1);
							g.FillRectangle(GetQualityBrushForBin(assets, 1, y + i), qShiftRevDir, i, 6, 1);
						}
					}
				}
			}

			return hiResBmp;
		}

		/// <summary>
		/// Full-map histogram; used after element creation and when ForceBitmapRefresh rebuilds the
		/// bitmap.
		/// </summary>
		private Bitmap CreateHistogramBitmap()
		{
			IDictionary<NumId, byte> qIndices = annotModel.QualityProvider.IsReady && Settings.Default.ShowAnnotationTrackQualityMarks_fast
				? annotModel.QualityProvider.GetLoadedQualityIndices(null) 
				: null;
			return CreatePartOfHistogramBitmap(new Interval((int)Model.MapModel.MinCoord, (int)Model.MapModel.MaxCoord), qIndices);
		}

		/// <summary>
		/// SourceCopy makes the patch replace the pixels under it instead of blending with them.
		/// Example: range.Left 2,000,000 on a map of length 8,000,000 places the patch at row 200,
		/// and its height is cut so it ends at row 800.
		/// </summary>
		private void UpdateHistogramBitmap(Bitmap rangeBitmap, Interval range)
		{
			if (hiResBitmap == null)
			{
				return;
			}

			int topOffset = (int)(range.Left / Model.MapModel.Length * IMH);
			using (Graphics g = Graphics.FromImage(hiResBitmap))
			{
				g.CompositingMode = CompositingMode.SourceCopy;
				g.DrawImage(rangeBitmap, 0, topOffset, DEFAULT_TRACK_WIDTH, Math.Min(IMH - topOffset, rangeBitmap.Height));
			}
		}

		public override bool IsInverted
		{
			get { return base.IsInverted; }
			set
			{
				// On a real change, each cached item is marked as being in the opposite
				// orientation, so the next render sees a mismatch and flips it. Elements that do
				// not exist yet are marked upright, and createElements_complete inverts them once
				// they are built.
				if (base.IsInverted != value)
				{
					hiResInverted = !value;
					if (elementsCreated)
					{
						annotsInverted = !value;
					}
					else
					{
						annotsInverted = false;
					}
					orthShadowsBitmapInverted = !value;
				}
				base.IsInverted = value;
			}
		}

		public GeneCoords GeneUnderMouse { get; set; }

		/// <summary>
		/// X offset of a gene element inside the gene area: the direct strand goes right of the
		/// axis, the reverse strand at AXIS_WIDTH - 1 = 2.
		/// </summary>
		public static int GetXforStrand(bool isDirect)
		{
			return isDirect ? 29 : AXIS_WIDTH - 1;
		}

		/// <summary>
		/// Runs in the background through createElementsExecutor and checks for cancellation
		/// between its three phases. Example: MinCoord 0, LogicalScaleY 0.001 and a gene at 50,000
		/// with length 2,000 give an element at y 50 with height 2. The index is keyed by GeneNo,
		/// so a repeated GeneNo keeps the last element.
		/// </summary>
		private CreateElementsResult createElements_execute(CreateElementsArgs args)
		{
			if (createElementsExecutor.IsCancelled()) { return null; }

			var result = new List<AnnotElement>();
			var index = new Dictionary<NumId, AnnotElement>();
			foreach (GeneCoords geneCoords in args.Genes)
			{
				var rect = new RectangleF(
					GetXforStrand(geneCoords.Span.IsDir),
					args.FromModelToLocalY(geneCoords.Span.Left),
					ANNOT_GENE_WIDTH,
					(float) (geneCoords.Span.Length * args.LogicalScaleY));
				AnnotElement annot = new AnnotElement(rect, geneCoords) {Parent = this};
				// A click on a gene opens its detail form through ShowAnnotDetails.
				annot.LeftClick += (s, e) => { ShowAnnotDetails(annot); };
				result.Add(annot);
				index[annot.Gene.GeneNo] = annot;
			}

			if (createElementsExecutor.IsCancelled()) return null;

			foreach (AnnotElement elem in result)
			{
				foreach (Exon exon in elem.Gene.Exons)
				{
					// Exons get their own strand x and a width of 15, matching the exon textures
					// from CreateLowResElements.
					int x = ExonElement.GetXforStrand(exon.IsDir);
					var rect = new RectangleF(
						x,
						args.FromModelToLocalY(exon.Left), 
						15, 
						(float) (exon.Length * args.LogicalScaleY));
					elem.AddExonElement(new ExonElement(rect, exon.IsDir) {Parent = this});
				}
			}

			if (createElementsExecutor.IsCancelled()) return null;

			return new CreateElementsResult
			{
				Elements = result,
				Index = index,
				HighResBitmap = CreateHistogramBitmap(),
				StackedIndex = annotModel != null && !annotModel.HasFullAnnotIndex ? AnnotDictionary.BuildIndex(args.Genes, true) : null
			};
		}

		/// <summary>
		/// Runs on completion and installs the results in this order: stacked index, elements, id
		/// index and bitmap. It then replays existing highlights, computes the display density,
		/// inverts the elements if the track is inverted, and readjusts their positions. IsReady is
		/// set last, so code waiting on WhenReady sees a complete track.
		/// </summary>
		private void createElements_complete(CreateElementsArgs args, CreateElementsResult result)
		{
			annotModel.UpdateAnnotIndex(result.StackedIndex);

			annotElements = result.Elements.ToArray();
			annotIndex = result.Index;

			SetHiResBitmap(result.HighResBitmap);

			if (itemHighlightManager != null)
			{
				// subscribe for highlight changes
				itemHighlightManager.ItemHighlightChanged += highlight_Changed;
				// talk to highlight mgr
				var cachedHighLights = itemHighlightManager.GetHighlightedItems<AnnotInfo>();
				foreach (AnnotInfo annot in cachedHighLights)
				{
					ToggleAnnotHighlight(annot, true);
				}
			}

			// The executor reference is dropped here, so Dispose and AfterPlateClosed find null
			// for it after a completed run.
			createElementsExecutor = null;
			if (annotElements != null && DrawingControl != null &&
			    DrawingControl.Height > 0)
			{
				dataDensityForDisplay = CalculateDensityForDisplay(annotElements.Length, DrawingControl.Height);
			}
			elementsCreated = true;
			if (IsInverted)
			{
				InvertAnnotElements();
			}

			ReadjustAnnotElements();
			(Parent as Plate)?.Invalidate();
			DrawingControl?.Update();
			Invalidate();
			IsReady = true;
		}

		/// <summary>
		/// Example: 5,000 elements on a 1,000-pixel control give 5000 / 5 / 1000 = 1.0, so
		/// CanRenderAnnotExons needs a zoomed height of at least 10,000.
		/// </summary>
		public static double CalculateDensityForDisplay(int elementCount, int windowLength)
		{
			return (double) elementCount / DENSITY_DISPLAY_FACTOR / windowLength;
		}
		
		private void highlight_Changed(object sender, HighlightEventArgs e)
		{
			ToggleAnnotHighlight(e.Item as AnnotInfo, e.IsHighlighted);
		}
		
		/// <summary>
		/// Highlights for ids with no element in this track are ignored; for a found element only
		/// its dirty rectangle, widened by 2, is repainted.
		/// </summary>
		private void ToggleAnnotHighlight(AnnotInfo item, bool isHighlighted)
		{
			if (item == null) { return; }
			if (annotIndex.TryGetValue(item.AnnotId, out AnnotElement annot))
			{
				annot.IsStickyHighlighted = isHighlighted;
				if (DrawingControl != null)
				{
					var rect = annot.DirtyRectangle.WiderRectangle(2);
					DrawingControl.Invalidate(rect);
				}
			}
		}

		/// <summary>
		/// ORF tiles do not create elements. They set the CDS span on each existing gene whose id
		/// matches, and the track repaints once only if at least one gene changed.
		/// </summary>
		private void CreateOrfElements(OrfTile tile)
		{
			if (tile.Orfs.Count < 1) { return; }
			bool elementCdsChanged = false;
			// find elements of passed tile and recalculate cds
			foreach (var orf in tile.Orfs.Values)
			{
				AnnotElement gene = GetAnnotElementByAnnotId(orf.AnnotId);
				if (gene != null)
				{
					var cds = new Interval(orf.Start, orf.End);
					gene.Gene.CdsSpan = cds;
					elementCdsChanged = true;
				}
			}
			
			if (elementCdsChanged)
			{
				this.Invalidate();
				DrawingControl.Update();				
			}
		}

		private void ShowAnnotDetails(AnnotElement annotElement)
		{
			if (annotElement == null || annotElement.Gene == null) { return; }
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			Utils.LaunchDetailForm(annotModel, annotElement.Gene, DrawingControl, null, colorClient.IsColorProvider);
			System.Windows.Forms.Cursor.Current = Cursors.Arrow;
		}

		/// <summary>
		/// Starts element creation with the current logical scale and requests quality tiles for
		/// the whole map (MaxCoord + 1 to include the last coordinate). It returns false while that
		/// work goes on in the background.
		/// </summary>
		public override bool RefineHighRes(Plate parentPlate)
		{
			if (OrfBrush == null)
			{
				OrfBrush = new SolidBrush(GraphicsExtension.DarkerColor(annotModel.Style.ElementColor));
			}
			if (MethodBrush == null)
			{
				MethodBrush = new SolidBrush(annotModel.Style.ElementColor);
			}

			if (parentPlate != null)
			{
				createElementsExecutor.DisplayName = "Creating elements for " + parentPlate + ", " + Name;
			}
			createElementsExecutor.Execute(
				new CreateElementsArgs
				{
					LogicalScaleY = logicalScaleY,
					MinCoord = Model.MapModel.MinCoord,
					Genes = annotModel.Genes
				},
				false, MainForm.MapStage
			);

			// total range
			var range = new Interval((int)Model.MapModel.MinCoord, (int)Model.MapModel.MaxCoord + 1);
			annotModel.QualityProvider.GetTiles(range);

			return false;
		}
		
		/// <summary>
		/// Chooses between drawing individual genes and drawing the histogram bitmap: genes are
		/// drawn only when the zoomed height reaches 10,000 times the density set in
		/// createElements_complete.
		/// </summary>
		private bool CanRenderAnnotExons()
		{
			return GetZoomedHeight(this) >= 10000d * dataDensityForDisplay;
		}

		private bool isRenderingGenes;

		public bool ExonsRendered => isRenderingGenes;

		/// <summary>
		/// Decision order: empty data shows the no-data label; otherwise the orientation of the
		/// elements is fixed first, then either the bitmap (plus ortholog bitmap) or the genes are
		/// drawn. A construction pattern stands in while nothing could be drawn, and the highlight
		/// fill and label always go on top.
		/// </summary>
		public override void Render(PaintEventArgs args)
		{
			var scrRect = ScreenRect;
			if (!args.ClipRectangle.IntersectsWith(scrRect)) { return; }
			
			// Reset each pass; IsAnnotHit uses it to test individual genes only when they were
			// actually drawn.
			isRenderingGenes = false;

			Graphics g = args.Graphics;
			using (g.TemporarilySwitchTo(SmoothingMode.None))
			{
				bool finished = false;
				if (annotElements != null && annotModel.IsLoaded)
				{
					if (elementsCreated && annotElements.Length == 0)
					{
						RenderNoDataLabel(g, backgroundColor);
						finished = true;
					}
					else
					{
						if (elementsCreated && annotsInverted != IsInverted)
						{
							InvertAnnotElements();
						}
						if (!CanRenderAnnotExons())
						{
							finished = RenderHiResBitmap(args);
							if (finished && IsOrthSubtrackVisible)
							{
								RenderOrthShadowsBitmap(args);
							}
						}
						else
						{
							RenderGenes(args);
							isRenderingGenes = true;
							finished = true;
						}
					}
				}

				if (!finished)
				{
					g.FillConstructionRectangle(ScreenRect);
				}

				if (Model.IsHighlighted)
				{
					g.FillRectangle(Globals.BrushTrackHighlight, ExpandedScreenRect);
				}

				RenderLabel(g, backgroundColor);
			}
		}

		/// <summary>
		/// Selected genes are drawn again over the selection band with the same path as normal
		/// rendering, but only when genes, not the bitmap, are being shown; their scale and offset
		/// are refreshed first because they may be out of date.
		/// </summary>
		public override void RenderSelectedRegions(PlatePaintRequest e)
		{
			GuiUtils.RenderPlateSelectionIntervals(e, Globals.ANNOT_SELECTION_BRUSH, this,
				SelectedItems.Select(a => new GuiUtils.IntervalInfo(((AnnotElement) a).Gene.Span)));

			if (CanRenderAnnotExons())
			{
				System.Drawing.Point loc = ScreenRect.Location;
				var offset = new PointF(loc.X + LabelWidth, loc.Y);
				
				IDictionary<NumId, byte> qIndices = Settings.Default.ShowAnnotationTrackQualityMarks_fast 
					? GetQualityIndicesForScreenRange(e.ClipRectangle.Y, e.ClipRectangle.Bottom) 
					: null;
				var orthData = IsOrthSubtrackVisible ? annotModel.OrthologDataProvider.Data : null;
				var colorSet = (DrawingControl as MapStage)?.AnnotColorSet;
				var borrowedAssets = (colorSet as ColorSet)?.BorrowAssets();
				foreach (AnnotElement elem in SelectedItems)
				{
					elem.SetParentScaleY(ParentScaleY * ScaleY);
					elem.SetParentOffset(offset);
					RenderElementAndShadows(colorSet, borrowedAssets, e, elem, qIndices, orthData);
				}
				borrowedAssets?.Dispose();
			}
		}
		
		/// <summary>
		/// Per-gene brushes and pens come from the borrowed colour set only for genes with their
		/// own colour; otherwise they stay null and the element and RenderShadows use their
		/// defaults. Quality marks need both colour lists and an index entry for the gene.
		/// </summary>
		private void RenderElementAndShadows(AnnotColorSetGdi colorSet, IDisposable borrowedAssets, PaintEventArgs e, AnnotElement element, IDictionary<NumId, byte> annotQualityIndices, AnnotTrackOrthologCount orthData)
		{
			Brush brush = null;
			TextureBrush exonBrush = null;
			Pen exonPen = null;
			Pen shadowPen = null;
			if (colorSet != null && borrowedAssets != null)
			{
				if (element.Gene.Color != Color.Empty)
				{
					brush = colorSet.GetSolidBrush(borrowedAssets, Color.FromArgb(128, element.Gene.Color));
					exonBrush = colorSet.GetExonBrush(borrowedAssets, element.Gene.Color, true, element.Gene.Span.IsDir);
					exonPen = colorSet.GetThinPen(borrowedAssets, AnnotColorSetGdi.GetContrastColor(element.Gene.Color));
					shadowPen = colorSet.GetThinPen(borrowedAssets, Color.FromArgb(128, element.Gene.Color));
				}
			}

			AnnotElement.QualityColorAssets qualityColorAssets = null;
			if (annotQualityIndices != null && _qualityColorAssets != null && _qualityColorDarkerAssets != null && annotQualityIndices.TryGetValue(element.Gene.GeneNo, out byte qualIndex))
			{
				qualityColorAssets = new AnnotElement.QualityColorAssets
				{
					Brush = _qualityColorAssets.GetAssets().GetBrush(qualIndex),
					Pen = _qualityColorAssets.GetAssets().GetPen(qualIndex),
					DarkPen = _qualityColorDarkerAssets.GetAssets().GetPen(qualIndex),
				};
			}

			element.Render(e, exonPen, exonBrush, qualityColorAssets);
			RenderShadows(e, element, shadowPen, brush);
			if (orthData != null)
			{
				RenderOrthShadow(e, element, orthData);
			}
		}

		/// <summary>
		/// Screen-to-model mapping can reverse the order when the track is inverted, so the
		/// interval is built from min and max.
		/// </summary>
		private IDictionary<NumId, byte> GetQualityIndicesForScreenRange(int y1, int y2)
		{
			int from = (int)FromScreenToModelY(y1);
			int to = (int)FromScreenToModelY(y2);

			return annotModel.QualityProvider.GetLoadedQualityIndices(new Interval(Math.Min(from, to), Math.Max(from, to)));
		}

		/// <summary>
		/// Moves topIndex to the first element whose right end is past topCoord. The search starts
		/// from the previous topIndex and walks forward, then back, so small scrolls cost few
		/// steps. If no element lies before topCoord it resets to 0, and if none lies past it, it
		/// stays on the last element.
		/// </summary>
		private void DefineTopNode(int topCoord)
		{
			AnnotElement[] elems = annotElements;
			if (topCoord <= 0)
			{
				topIndex = 0;
			}
			if (elems.Length == 0)
			{
				return;
			}

			// check that current top node is still valid
			int i;
			for (i = topIndex; i < elems.Length; i++)
			{
				if (elems[i].Gene.Span.Right > topCoord)
				{
					topIndex = i;
					break;
				}
			}

			if (i >= elems.Length)
			{
				topIndex = elems.Length - 1;
			}

			for (i = topIndex; i >= 0; i--)
			{
				if (elems[i].Gene.Span.Right < topCoord)
				{
					if (i < topIndex)
					{
						topIndex = i + 1;
					}
					return;
				}
			}
			topIndex = 0;
		}

		/// <summary>
		/// Returns false while no bitmap exists, which makes Render show the construction pattern.
		/// The bitmap keeps its own width (41) and is stretched only vertically to the track
		/// height.
		/// </summary>
		private bool RenderHiResBitmap(PaintEventArgs args)
		{
			if (hiResBitmap == null)
			{
				return false;
			}

			if (IsInverted != hiResInverted)
			{
				hiResBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
				hiResInverted = IsInverted;
			}

			System.Drawing.Rectangle scrRect = ScreenRect;
			args.Graphics.DrawImage(hiResBitmap,
				new System.Drawing.Rectangle(scrRect.X + LabelWidth, scrRect.Y, hiResBitmap.Width, scrRect.Height));
			ReadjustConnectedElements(new System.Drawing.Rectangle(scrRect.X + LabelWidth, scrRect.Y, scrRect.Width, scrRect.Height));

			return true;
		}
		
		/// <summary>
		/// The panel starts 3 pixels right of the gene area; until the shadow bitmap is built it
		/// shows a construction pattern of the panel width.
		/// </summary>
		private void RenderOrthShadowsBitmap(PaintEventArgs args)
		{
			if (annotModel.OrthologDataProvider.IsEmpty)
			{
				return;
			}
			Graphics g = args.Graphics;
			var loc = ScreenRect;
			int x = loc.X + LabelWidth + DEFAULT_TRACK_WIDTH + ORTH_SHADOWS_PANEL_OFFSET;
			if (orthShadowsBitmap != null)
			{
				if (IsInverted != orthShadowsBitmapInverted)
				{
					orthShadowsBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
					orthShadowsBitmapInverted = IsInverted;
				}
				g.DrawImage(orthShadowsBitmap,
					new Rectangle(x, loc.Y, orthShadowsBitmap.Width, loc.Height));
			}
			else
			{
				g.FillConstructionRectangle(new Rectangle(x, loc.Y, ORTH_SHADOWS_PANEL_WIDTH, loc.Height));
			}
		}
		
		/// <summary>
		/// Bar width is the ortholog count capped at 5 pixels (count 3 gives 3 pixels, 9 gives 5),
		/// placed one margin pixel into the panel and at least one pixel tall.
		/// </summary>
		private void RenderOrthShadow(PaintEventArgs args, AnnotElement element, AnnotTrackOrthologCount orthData)
		{
			orthData.AnnotOrthologCount.TryGetValue(element.Gene.GeneNo, out var count);
			if (count > 0)
			{
				var rect = element.ScreenRect;
				args.Graphics.FillRectangle(ORTH_SHADOW_BRSH,
					new Rectangle(ScreenRect.X + LabelWidth + DEFAULT_TRACK_WIDTH + ORTH_SHADOWS_PANEL_OFFSET + ORTH_SHADOWS_PANEL_MARGIN, rect.Top,
						Math.Min((int)count, ORTH_SHADOW_MAX_WIDTH),
						Math.Max(rect.Height, 1)));
			}
		}

		/// <summary>
		/// Each element is flipped within the track height; annotsInverted then matches IsInverted,
		/// so Render does not flip again.
		/// </summary>
		private void InvertAnnotElements()
		{
			foreach (AnnotElement element in annotElements)
			{
				element.Invert(Height);
			}
			annotsInverted = IsInverted;
		}

		/// <summary>
		/// Left empty because this track flips its elements itself through InvertAnnotElements,
		/// using the annotsInverted flag.
		/// </summary>
		protected override void InvertElements()
		{
		}

		/// <summary>
		/// Draws from topIndex forward, or backward when inverted, and stops after the first
		/// element whose top is below the control, so only roughly the visible part is walked. The
		/// ortholog panel background is filled before the bars go on it.
		/// </summary>
		private void RenderAnnotElements(PaintEventArgs args)
		{
			if (annotElements.Length == 0)
			{
				return;
			}

			IDictionary<NumId, byte> qIndices = Settings.Default.ShowAnnotationTrackQualityMarks_fast
				? GetQualityIndicesForScreenRange(args.ClipRectangle.Y, args.ClipRectangle.Bottom)
				: null;
			
			
			var orthData = IsOrthSubtrackVisible ? annotModel.OrthologDataProvider.Data : null;
			
			// OrthShadow background
			if (orthData != null)
			{
				var scrRect = ScreenRect;
				args.Graphics.FillRectangle(ORTH_SHADOW_BG_BRSH, scrRect.X + DEFAULT_TRACK_WIDTH + ORTH_SHADOWS_PANEL_OFFSET + LabelWidth, scrRect.Y, ORTH_SHADOWS_PANEL_WIDTH, scrRect.Height);
			}
			
			var colorSet = (DrawingControl as MapStage)?.AnnotColorSet;
			var borrowedAssets = (colorSet as ColorSet)?.BorrowAssets();
			
			int mapHeight = DrawingControl.Height;
			for (int i = topIndex; i >= 0 && i < annotElements.Length; i = IsInverted ? i - 1 : i + 1)
			{
				AnnotElement element = annotElements[i];
				RenderElementAndShadows(colorSet, borrowedAssets, args, element, qIndices, orthData);
				if (element.ScreenRect.Top > mapHeight)
				{
					break;
				}
			}
			borrowedAssets?.Dispose();
		}

		/// <summary>
		/// Shows a 3-pixel bar beside the axis only for genes that overlap others (stacked index
		/// entry with more than one gene): x 22..24 for the direct strand and 16..18 for the
		/// reverse. Elements under one pixel tall get a line instead.
		/// </summary>
		private void RenderShadows(PaintEventArgs args, AnnotElement element, Pen customPen, Brush customBrush)
		{
			var stackedAnnotIndex = annotModel.StackedAnnotIndex;
			var overlappingGenes = stackedAnnotIndex?[element.Gene.GeneNo];
			if (overlappingGenes != null && overlappingGenes.Count > 1)
			{
				var track = ScreenRect;
				int sx = track.X + LabelWidth + STRAND_WIDTH - 1 + (element.Gene.Span.IsDir ? 3 : -3);
				var shape = element.ScreenRect;
				if (shape.Height < 1)
				{
					args.Graphics.DrawLine(customPen ?? PEN_SHADOW, sx, shape.Top, sx + 3 - 1, shape.Top);
				}
				else
				{
					args.Graphics.FillRectangle(customBrush ?? BRSH_SHADOW, new Rectangle(sx, shape.Top, 3, shape.Height));
				}
			}
		}

		/// <summary>
		/// DefineTopNode must run before RenderAnnotElements, which starts from topIndex.
		/// </summary>
		private void RenderGenes(PaintEventArgs args)
		{
			var track = ScreenRect;
			Graphics g = args.Graphics;
			var viewport = ExpandedScreenRect.SafeRectV();
			g.FillRectangle(BackBrush ?? System.Drawing.Brushes.White, viewport);
			var zoneOne = new Rectangle(track.X + STRAND_WIDTH - 1 + LabelWidth, track.Y, AXIS_WIDTH, track.Height);
			zoneOne = Rectangle.Intersect(zoneOne, Rectangle.Round(g.VisibleClipBounds));
			g.FillRectangle(System.Drawing.Brushes.Black, zoneOne);

			Interval visibleNucRange = TrackLoadUtils.GetVisibleNucRange(this, 0);
			int topCoord = (int) FromScreenToModelY(0);
			// find node to start drawing
			DefineTopNode(topCoord);

			// Externally loaded models always show directions; otherwise directions show when the
			// combined scale exceeds 100 / 50,000 = 0.002.
			IsRenderingDirections = annotModel.IsExternallyLoaded || ScaleY * ParentScaleY *
			                        logicalScaleY * 50000d > 100;

			qualityTileViewPort.NucRange = visibleNucRange;
			RenderAnnotElements(args);
			
			ReadjustConnectedElements(
				new Rectangle(track.X + LabelWidth, track.Y, track.Width, track.Height)
			);

			// ORF tiles are requested for the visible range only when the model does not already
			// carry ORFs; their arrival updates CDS spans through CreateOrfElements.
			if (!annotModel.IncludesOrfs)
			{
				annotModel.OrfTileProvider.GetTiles(visibleNucRange);
				tileViewPort.NucRange = visibleNucRange;
			}
		}

		/// <summary>
		/// Cancels queued tile patches before anything else, then disposes whatever resources exist
		/// (null ones are skipped), unsubscribes from highlights and releases the histogram bitmap.
		/// </summary>
		public override void Dispose()
		{
			ClearRenderingQueue();

			new IDisposable[]
			{ 
				brshGeneAnnotR,	brshGeneAnnotD,	brshExonAnnotR,	brshExonAnnotD,
				tileViewPort, qualityTileViewPort,
				createElementsExecutor,	createOrthHistogramExecutor, colorClient, _qualityColorAssets, _qualityColorDarkerAssets, orthShadowsBitmap
			}.Where(d => d != null).ForEach(it => it.Dispose());
			itemHighlightManager.ItemHighlightChanged -= highlight_Changed;

			SetHiResBitmap(null);

			base.Dispose();
		}
		
		/// <summary>
		/// Without ortholog data the base menu is returned unchanged. Otherwise a toggle is
		/// appended; it captures the visibility at the time the menu is built and stays disabled
		/// while the provider is busy.
		/// </summary>
		public override IEnumerable<ICrsMenuItem> GetMenuItems(System.Drawing.Point mouseScreenPoint)
		{
			if (!HaveOrthData)
			{
				return base.GetMenuItems(mouseScreenPoint);
			}

			var result = new List<ICrsMenuItem>();
			var trackMenu = QualaraUtil.CastList<ICrsMenuItem>(base.GetMenuItems(mouseScreenPoint)) ?? new List<ICrsMenuItem>();
			result.AddRange(trackMenu);

			bool isOrthVisible = IsOrthSubtrackVisible;
			bool isBusy = annotModel.OrthologDataProvider.IsBusy;
			string menuName = isOrthVisible ? "Hide ortholog shadows" : "Show ortholog shadows";
			if (isBusy)
				menuName += " (loading...)";
			result.Add(new QualaraMenuItem(menuName, "Tracks", (s, e) => { SetOrthSubtrackVisibility(!isOrthVisible); }, 1000) { Enabled = !isBusy });
			
			return result;
		}

		/// <summary>
		/// When the ortholog panel is shown, a point right of the gene area and offset gets a plain
		/// "Orthologs" balloon; anything else describes the gene under the mouse.
		/// </summary>
		public override Balloon CreateBalloon(System.Drawing.Point mouseLocation, Balloon balloon = null)
		{
			if (IsOrthSubtrackVisible)
			{
				// Points to the right of the label and gene columns fall in the ortholog panel.
				if (mouseLocation.X > ScreenRect.X + LabelWidth + DEFAULT_TRACK_WIDTH + ORTH_SHADOWS_PANEL_OFFSET)
				{
					return mouseLocation.CreateMessageBalloon(new MessageBalloonDto { Title = Name, Message = "Orthologs" }, balloon);
				}
			}

			return CreateBalloon(GeneUnderMouse, mouseLocation, balloon);
		}

		/// <summary>
		/// Brushes and pens are built in step with overlappingGenes, with null entries for genes
		/// without a colour, so each index still matches its gene. Without a gene or a stacked
		/// index the base balloon is used.
		/// </summary>
		public Balloon CreateBalloon(GeneCoords gene, System.Drawing.Point mouseLocation, Balloon balloon = null)
		{
			var model = Model as AnnotTrackModel;
			if (model != null && gene != null && model.StackedAnnotIndex != null)
			{
				var overlappingGenes = model.StackedAnnotIndex[gene.GeneNo];
				var brushes = new List<Brush>();
				var pens = new List<Pen>();
				foreach (GeneCoords overlApp in overlappingGenes)
				{
					if (overlApp.Color != Color.Empty)
					{
						brushes.Add(AnnotColorSetGdi.CreateExonTexture(overlApp.Color, 9, true, overlApp.Span.IsDir));
						pens.Add(new Pen(AnnotColorSetGdi.GetContrastColor(overlApp.Color)));
					}
					else
					{
						brushes.Add(null);
						pens.Add(null);
					}
				}
				return model.CreateBalloon(mouseLocation,
					new AnnotBalloonDto { Title = Name, Gene = gene, IsVertical = true, Unit = Model.MapModel.MapItem.DistanceUnit },
					balloon, overlappingGenes, brushes, pens);
			}

			return base.CreateBalloon(mouseLocation, balloon);
		}
		
		/// <summary>
		/// Genes are tested only when they were drawn and only for click or mouse-over hit types.
		/// The scan follows the render direction from topIndex and gives up after an element below
		/// the control.
		/// </summary>
		public bool IsAnnotHit(System.Drawing.Point p, out AnnotElement annotHit, AbstractBaseElement.HitTypes hitType)
		{
			annotHit = null;
			if (!isRenderingGenes)
			{
				return false;
			}
			
			// Only clicks and mouse-overs test individual genes; other hit types fall through to the
			// track itself.
			bool isStrict = (hitType & (HitTypes.LeftClick | HitTypes.RightClick | HitTypes.DoubleClick | HitTypes.MouseOver)) > 0;
			if (!isStrict)
			{
				return false;
			}

			if (annotElements.Length == 0)
			{
				return false;
			}

			if (!IsInverted)
			{
				for (int i = topIndex; i < annotElements.Length; i++)
				{
					AnnotElement element = annotElements[i];
					if (element.IsHit(p))
					{
						annotHit = element;
						return true;
					}
					if (element.ScreenRect.Top > DrawingControl.Height)
					{
						return false;
					}
				}
			}
			else
			{
				for (int i = topIndex; i >= 0; i--)
				{
					AnnotElement element = annotElements[i];
					if (element.IsHit(p))
					{
						annotHit = element;
						return true;
					}
					if (element.ScreenRect.Top > DrawingControl.Height)
					{
						return false;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Any point inside the track counts as a hit; the child is the gene found by IsAnnotHit,
		/// or else the track itself.
		/// </summary>
		public override bool IsChildHit(System.Drawing.Point p, ChildHitArgs args)
		{
			if (ReactsTo(args.HitType) && IsHit(p))
			{
				if (IsAnnotHit(p, out AnnotElement childHit, args.HitType))
				{
					args.HitChild = childHit;
					return true;
				}
				else
				{
					args.HitChild = this;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A missing id is logged as an error and yields null; callers such as CreateOrfElements
		/// skip it.
		/// </summary>
		public AnnotElement GetAnnotElementByAnnotId(NumId annotId)
		{
			if (annotIndex != null && annotIndex.TryGetValue(annotId, out AnnotElement elem))
			{
				return elem;
			}
			System.Diagnostics.Trace.TraceError("AnnotIndex does not have annotId: " + annotId);
			return null;
		}

		public override void ClearSelectedItems()
		{
			if (annotElements != null)
			{
				foreach (var element in SelectedItems)
				{
					((AnnotElement)element).IsSelected = false;
				}
			}

			base.ClearSelectedItems();
		}

		/// <summary>
		/// Selection ids are matched against each element's GeneNo.
		/// </summary>
		protected override IList GetSelectableItems(IEnumerable<IItemHighlight> itemsToHighlight)
		{
			var selAnnotIds = new HashSet<NumId>(itemsToHighlight.OfType<AnnotInfo>().Select(a => a.AnnotId));
			return annotElements.Where(m => selAnnotIds.Contains(m.Gene.GeneNo)).ToList();
		}
		
		/// <summary>
		/// Marks each element as selected and pads their combined span by 10,000 on each side:
		/// genes at 100,000–120,000 and 150,000–160,000 give 90,000–170,000. Padding is added only
		/// when the interval reports itself valid.
		/// </summary>
		protected override IntervalD BuildSelectedZoomRegion(IEnumerable newlySelectedItems)
		{
			var allSelectedIntervalsInModelCoords = new IntervalD();
			foreach (AnnotElement element in newlySelectedItems)
			{
				allSelectedIntervalsInModelCoords.GrowOri(new IntervalD(element.Gene.Span.Left, element.Gene.Span.Right));
				element.IsSelected = true;
			}

			if (allSelectedIntervalsInModelCoords.IsValid)
			{
				allSelectedIntervalsInModelCoords = new IntervalD(allSelectedIntervalsInModelCoords.Left - 10000d, allSelectedIntervalsInModelCoords.Right + 10000d);
			}
			return allSelectedIntervalsInModelCoords;
		}
		
		public TextureBrush DirAnnotBrush => brshGeneAnnotD;
		public TextureBrush OppAnnotBrush => brshGeneAnnotR;
		public TextureBrush DirExonBrush => brshExonAnnotD;
		public TextureBrush OppExonBrush => brshExonAnnotR;

		public override void BeforeAddedToPlate(Plate parent)
		{
			Name = Model.Name;
		}

		/// <summary>
		/// Undoes the constructor's subscriptions and stops background work, so that no callback
		/// reaches the track after its plate closes.
		/// </summary>
		protected internal override void AfterPlateClosed(Plate parentPlate)
		{
			if (annotModel != null)
			{
				annotModel.OrfTileProvider.AnyTileReady -= orfProvider_anyTileReady;
				annotModel.LabelTileProvider.AnyTileReady -= labelProvider_anyTileReady;					
				annotModel.QualityProvider.AnyTileReady -= qualityProvider_anyTileReady;
				annotModel.OrthologDataProvider.DataReady -= orthologDataProvider_dataReady;		
			}
			Settings.Default.PropertyChanged -= SettingsPropertyChanged;
			createElementsExecutor?.Cancel();
			createOrthHistogramExecutor?.Cancel();
			ClearRenderingQueue();
		}
		
		public override bool ContainsPoint(System.Drawing.Point p)
		{
			if (IsRenderingDirections)
			{
				return ExpandedScreenRect.Contains(p.X, p.Y);
			}
			return base.ContainsPoint(p);
		}
		
		/// <summary>
		/// The position and scale overrides below push the new offset and scale into every element,
		/// because elements keep their own screen coordinates; SetParentOffset and SetParentScaleY
		/// skip the work when the value has not changed.
		/// </summary>
		public override void SetParentOffset(PointF offset)
		{
			if (!Equals(parentOffset, offset))
			{
				base.SetParentOffset(offset);
				ReadjustAnnotElements();
			}
		}

		public override RectangleF RectInParent
		{
			get => base.RectInParent;
			set
			{
				base.RectInParent = value;
				ReadjustAnnotElements();
			}
		}

		public override PointF Location
		{
			get => base.Location;
			set
			{
				base.Location = value;
				ReadjustAnnotElements();
			}
		}
		
		public override float X
		{
			get => base.X;
			set
			{
				base.X = value;
				ReadjustAnnotElements();
			}
		}
		
		public override float Y
		{
			get => base.Y;
			set
			{
				base.Y = value;
				ReadjustAnnotElements();
			}
		}

		/// <summary>
		/// Element positions that were put off while hidden are applied when the track becomes
		/// visible again.
		/// </summary>
		public override bool IsVisible
		{
			get => base.IsVisible;
			set
			{
				if (base.IsVisible == value)
				{
					return;
				}
				base.IsVisible = value;
				if (value && elementPositionsDirty)
				{
					ReadjustAnnotElements();
					elementPositionsDirty = false;
				}
			}
		}
		
		private bool elementPositionsDirty;

		/// <summary>
		/// Hidden tracks only set elementPositionsDirty, and the IsVisible setter applies the
		/// change later. Elements are offset by the label width, so they line up with the gene
		/// area.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		private void ReadjustAnnotElements()
		{
			if (!IsVisible)
			{
				elementPositionsDirty = true;
				return;
			}
			if (elementsCreated && annotElements.Length != 0)
			{
				var offset = new PointF(ScreenRect.X + LabelWidth, ScreenRect.Y);
				var parentScaleY = ParentScaleY * ScaleY;
				foreach (AnnotElement elem in annotElements)
				{
					elem.SetParentScaleYAndOffset(parentScaleY, offset);
				}
			}
		}

		private bool HaveOrthData => annotModel.OrthologDataProvider.Data != null;

		private bool? _isOrthSubTrackVisible;
		
		/// <summary>
		/// Read from the provider on first use and cached; SetOrthSubtrackVisibility updates the
		/// cache and the provider together.
		/// </summary>
		private bool IsOrthSubtrackVisible
		{
			get
			{
				if (!_isOrthSubTrackVisible.HasValue)
				{
					_isOrthSubTrackVisible = annotModel.OrthologDataProvider.IsSubtrackVisible(true);
				}
				return _isOrthSubTrackVisible.Value;
			}
		}
		
		/// <summary>
		/// Also recomputes the track width, and schedules the shadow bitmap when the panel is shown
		/// before any bitmap exists.
		/// </summary>
		private void SetOrthSubtrackVisibility(bool visible, bool invalidate = true)
		{
			_isOrthSubTrackVisible = visible;
			annotModel.OrthologDataProvider.SetSubtrackVisibility(visible, true);
			UpdateTrackWidth();
			if (visible && orthShadowsBitmap == null && HaveOrthData)
			{
				WhenReady((t, re) => UpdateOrthShadowsBitmap());
			}

			if (invalidate)
			{
				Invalidate();
			}
		}
		
		/// <summary>
		/// Without data the bitmap is dropped, so RenderOrthShadowsBitmap shows nothing or a
		/// placeholder.
		/// </summary>
		private void UpdateOrthShadowsBitmap()
		{
			AnnotTrackOrthologCount orthData = annotModel.OrthologDataProvider.Data;
			if (orthData != null)
			{
				createOrthHistogramExecutor.Execute(orthData, false);
			}
			else
			{
				orthShadowsBitmap?.Dispose();
				orthShadowsBitmap = null;
				this.Invalidate();
			}
		}
		
		/// <summary>
		/// Adds each gene's ortholog count to every bin the gene covers, using the same scaling as
		/// the histogram, then shades each of the IMH rows by its share of the largest bin. When
		/// every bin is 0 the bitmap stays plain background.
		/// </summary>
		private Bitmap CreateOrthShadowsBitmap(AnnotTrackOrthologCount orthData)
		{
			double factor = IMH / Model.MapModel.Length;
			int modelMin = (int)Model.MapModel.MinCoord;
			var bins = new int[IMH];
			foreach (GeneCoords gene in annotModel.Genes)
			{
				if (!orthData.AnnotOrthologCount.TryGetValue(gene.GeneNo, out byte orthCount) || orthCount <= 0)
				{
					continue;
				}

				int startBin = Math.Max(0, (int)((gene.Span.Left - modelMin) * factor));
				int endBin = Math.Min(IMH - 1, (int)((gene.Span.Right - modelMin) * factor));
				for (int i = startBin; i <= endBin; i++)
				{
					bins[i] += orthCount;
				}
			}

			int height = IMH;
			var result = new Bitmap(ORTH_SHADOWS_PANEL_WIDTH, height);
			using (Graphics g = Graphics.FromImage(result))
			{
				g.Clear(ORTH_BG_COLOR);

				int maxNumElementsInBin = bins.Max();
				if(maxNumElementsInBin > 0)
				{
					int shadowShift = ORTH_SHADOWS_PANEL_MARGIN;
					int width = ORTH_SHADOW_MAX_WIDTH;
					using (var binColorList = BinColorList.CreateAdjustingBrightness(ORTH_SHADOW_COLOR, ORTH_BG_COLOR, maxNumElementsInBin))
					using (var colorAssets = binColorList.GetColorAssets())
					{
						for (int i = 0; i < height; i++)
						{
							g.FillRectangle(colorAssets.GetBrush(binColorList.GetPenBrushIndex(bins[i])), shadowShift, i, width, 1);						
						}
					}
				}
			}

			return result;
		}

		#region BinColorList

		/// <summary>
		/// Maps a bin's element count to one of 33 colours: index 0 is the background, and index k
		/// comes from k / 32 of the way along the chosen ramp.
		/// </summary>
		private class BinColorList : IDisposable
		{
			private const int HISTOGRAM_COLOR_STEPS_COUNT = 32;
			
			/// <summary>
			/// Index k gets AdjustColorCurve at k / 32, so k = 32 is the full curve colour.
			/// </summary>
			public static BinColorList CreateAdjustingColorCurve(Color baseColor, Color bgColor, int maxNumElementsInBin)
			{
				var colors = new List<Color>(33) {bgColor};
				for (int i = 1; i < HISTOGRAM_COLOR_STEPS_COUNT + 1; i++)
				{
					colors.Add(GraphicsExtension.AdjustColorCurve(baseColor, i / (float)HISTOGRAM_COLOR_STEPS_COUNT, AXIS_WIDTH, 30));
				}
				return new BinColorList
				{
					colorList = new ColorList(colors, GraphicsExtension.AdjustColorCurve(baseColor, 1, AXIS_WIDTH, 30)), maxNumElementsInBin = maxNumElementsInBin
				};
			}			
			
			/// <summary>
			/// Indices 1..31 scale the base brightness by (1 - i / 32), and index 32 is the base
			/// colour itself.
			/// </summary>
			public static BinColorList CreateAdjustingBrightness(Color baseColor, Color bgColor, int maxNumElementsInBin)
			{
				var hsb = baseColor.GetBrightness();
				var colors = new List<Color>(33) {bgColor};
				for (int i = 1; i < HISTOGRAM_COLOR_STEPS_COUNT; i++)
				{
					var b = (1f - i / (float)HISTOGRAM_COLOR_STEPS_COUNT) * hsb;
					colors.Add(baseColor.SetBrightness(b));
				}
				colors.Add(baseColor);
				return new BinColorList
				{
					colorList = new ColorList(colors, GraphicsExtension.AdjustColorCurve(baseColor, 1, AXIS_WIDTH, 30)), maxNumElementsInBin = maxNumElementsInBin
				};
			}

			private ColorList colorList;
			private int maxNumElementsInBin;

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public int GetPenBrushIndex(int numElementsInBin)
			{
				// Example: with a largest bin of 8, a bin of 4 gives 4 * 32 / 8 = 16, and a bin of
				// 8 gives 32. The result is capped at the last colour.
				return Math.Min(colorList.Count - 1, numElementsInBin * HISTOGRAM_COLOR_STEPS_COUNT / maxNumElementsInBin);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			public IColorAssets GetColorAssets()
			{
				return colorList.GetAssets();
			}

			public void Dispose()
			{
				colorList?.Dispose();
				colorList = null;
			}
		}

		#endregion
		
		#region BinQualityColorList

		/// <summary>
		/// Holds one colour-curve list per quality colour, all sharing the same background and bin
		/// cap.
		/// </summary>
		private class BinQualityColorList : IDisposable
		{
			private BinColorList[] colorLists;
			private int qualitiesCount;

			public static BinQualityColorList Create(
				Color[] qualityColors, 
				Color bgColor,
				int maxNumElementsInBin)
			{
				var qualityColorLists = new BinColorList[qualityColors.Length];
				for (int i = 0; i < qualityColors.Length; i++)
				{
					qualityColorLists[i] = BinColorList.CreateAdjustingColorCurve(qualityColors[i], bgColor, maxNumElementsInBin);
				}

				return new BinQualityColorList
				{
					colorLists = qualityColorLists,
					qualitiesCount = qualityColors.Length
				};
			}

			public QualityColorAssets GetColorAssets()
			{
				return new QualityColorAssets(colorLists.Select(c => c.GetColorAssets()).ToList(), qualitiesCount);
			}

			public void Dispose()
			{
				if(colorLists != null)
				{
					colorLists.ForEach(x => x.Dispose());
					colorLists = null;
				}
			}

			public class QualityColorAssets : IDisposable
			{
				private IList<IColorAssets> allAssets;
				private readonly int qualitiesCount;

				internal QualityColorAssets(IList<IColorAssets> allAssets, int qualitiesCount)
				{
					this.allAssets = allAssets;
					this.qualitiesCount = qualitiesCount;
				}

				/// <summary>
				/// Picks the quality with the most genes in the bin (the lowest index wins ties).
				/// With no quality counts it returns index 0 of the first list, which is the
				/// background colour.
				/// </summary>
				public Pen GetPen(int numElementsInBin, int[] numPerQuality)
				{
					int maxIndex = -1;
					int maxValue = 0;
					for (int i = 0; i < qualitiesCount; i++)
					{
						if (maxValue < numPerQuality[i])
						{
							maxValue = numPerQuality[i];
							maxIndex = i;
						}
					}

					if (maxIndex == -1)  
					{ 
						return allAssets[0].GetPen(0);
					}
					
					return allAssets[maxIndex].GetPen(numElementsInBin);
				}

				public Brush GetBrush(int numElementsInBin, int[] numPerQuality)
				{
					int maxIndex = -1;
					int maxValue = 0;
					for (int i = 0; i < qualitiesCount; i++)
					{
						if (maxValue < numPerQuality[i])
						{
							maxValue = numPerQuality[i];
							maxIndex = i;
						}
					}

					if (maxIndex == -1)  
					{ 
						return allAssets[0].GetBrush(0);
					}
					
					return allAssets[maxIndex].GetBrush(numElementsInBin);
				}

				public void Dispose()
				{
					if (allAssets != null)
					{
						allAssets.ForEach(a => a.Dispose());
						allAssets = null;
					}
				}
			}
		}

		#endregion

		public override void SetParentScaleY(float factor)
		{
			if (ParentScaleY != factor)
			{
				base.SetParentScaleY(factor);
				ReadjustAnnotElements();
			}
		}
		/// <summary>
		/// Takes the plate's logical scale, which the next RefineHighRes passes to element
		/// creation, and readjusts the current elements.
		/// </summary>
		protected internal override void AfterPlateResized(Plate parentPlate)
		{
			logicalScaleY = parentPlate.LogicalScaleY;
			ReadjustAnnotElements();
		}

		/// <summary>
		/// True when the stored histogram bitmap is flipped; RenderHiResBitmap flips it whenever
		/// this differs from IsInverted.
		/// </summary>
		private bool hiResInverted;
		private bool annotsInverted = false;
		private readonly ITileViewPort tileViewPort;						// controls what tiles currently visible
		private readonly ITileViewPort qualityTileViewPort;
		/// <summary>
		/// Index into annotElements set by DefineTopNode; used as the starting point by rendering
		/// and hit testing.
		/// </summary>
		private int topIndex;								// to limit rendering to visible elements only
		private readonly Color backgroundColor;
		private readonly Color bitmapBackgroundColor;
		private AnnotElement[] annotElements;
		private IDictionary<NumId, AnnotElement> annotIndex;		// use this index to produce shadows of annot elements
		private readonly AnnotTrackModel annotModel;
		
		private Bitmap hiResBitmap;

		public Brush OrfBrush { get; private set; }
		public Brush MethodBrush { get; private set; }

		private double dataDensityForDisplay;               // used to control rendering mode

		private const double DENSITY_DISPLAY_FACTOR = 5.0;
		private const int SHADOW_HEIGHT = 3;

		// start orthologs bitmap part
		public const int FOG_H = 20;
		private Bitmap orthShadowsBitmap;
		private bool orthShadowsBitmapInverted;
		private SingleTaskExecutor<AnnotTrackOrthologCount, Bitmap> createOrthHistogramExecutor;
		private bool elementsCreated;
		private SingleTaskExecutor<CreateElementsArgs, CreateElementsResult> createElementsExecutor;
		
		/// <summary>
		/// Snapshot of the scale and gene list taken on the UI thread, so the background task does
		/// not read the track's changing fields.
		/// </summary>
		private class CreateElementsArgs
		{
			public double LogicalScaleY;
			public IEnumerable<GeneCoords> Genes;
			public double MinCoord;

			/// <summary>
			/// Example: MinCoord 1,000 and LogicalScaleY 0.01 map model y 6,000 to (6000 - 1000) *
			/// 0.01 = 50.
			/// </summary>
			public float FromModelToLocalY(double modelY)
			{
				return (float)((modelY - MinCoord) * LogicalScaleY);
			}
		}

		private class CreateElementsResult
		{
			public IList<AnnotElement> Elements;
			public IDictionary<NumId, AnnotElement> Index;
			public Bitmap HighResBitmap;
			public AnnotDictionary StackedIndex;
		}

		/// <summary>
		/// Equality uses the track and the tile span, so the task queue can compare queued tile
		/// patches by their arguments.
		/// </summary>
		private struct RenderBitmapArg: IEquatable<RenderBitmapArg>
		{
			public readonly AnnotMapTrack ParentTrack;
			public readonly Interval TileSpan;

			public RenderBitmapArg(AnnotMapTrack parentTrack, Interval tileSpan)
			{
				ParentTrack = parentTrack;
				TileSpan = tileSpan;
			}

			public bool Equals(RenderBitmapArg other)
			{
				return Equals(ParentTrack, other.ParentTrack) && Equals(TileSpan, other.TileSpan);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj))
				{
					return false;
				}

				return obj is RenderBitmapArg && Equals((RenderBitmapArg) obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					return ((ParentTrack != null ? ParentTrack.GetHashCode() : 0) * 397) ^
						   (TileSpan != null ? TileSpan.GetHashCode() : 0);
				}
			}
		}

		private readonly ColorList _qualityColorAssets;
		private readonly ColorList _qualityColorDarkerAssets;
		private Garvanor.Tracks.Colors.ElementColorClientForTrack colorClient;
		private readonly IItemHighlightManager itemHighlightManager;
		private readonly ITaskQueue taskQueue;
	}
}
