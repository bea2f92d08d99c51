/*
 * Draws a map track of marker intervals along a vertical axis, either as individual marker
 * elements or, when zoomed out, as a gray density strip. Loading starts CreateElements, which
 * builds one MarkerElement per interval on a single-task executor in the static
 * CreateElements_work. CreateElements_complete then installs the elements on the track: intervals
 * with nonzero extent go into a range tree and zero-length ones into a list searched by position.
 * Each paint, RenderContents compares the combined vertical scale with zoomThreshold and takes one
 * of two paths. In the density path it fills a bitmap stack through RenderHiResBitmap; in the
 * element path FindElementsOnScreen picks the visible elements, whose labels are spread and drawn.
 * Mouse handling, selection drawing and highlight toggling all work on the elementsOnScreen list
 * that the element path leaves behind.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Collections.RangeTree;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.GUI;
using Qualara.Statistics;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Tracks;
using TorleNex.GraphicsDX;
using LandaNor;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using static Qualara.GUI.GraphicsExtension;
using Garvanor.Annotations;
using Garvanor.Controls;
using Garvanor.Controls.Collapse;
using Garvanor.Elements.Bitmaps;
using Garvanor.Forms;
using Garvanor.IoC;
using Garvanor.Tracks;
using Garvanor.Tracks.Colors;
using Garvanor.Tracks.Marker;

namespace Garvanor.Elements.Tracks {
	/// <summary>
	/// A Body Position track for the linear map.
	/// </summary>
	[DefaultWidth(DEFAULT_TRACK_WIDTH)]
	[NorveRel.Tracks.TrackType(TrackType.GENERIC_BP_TRACK, TrackType.MARKER_TRACK)]
	[Garvanor.Controls.Collapse.SupportedDisplayModes(DisplayMode.FLAT)]
	public class GenericBpTrack : ScrollableTrack {
		public const int DEFAULT_TRACK_WIDTH = 100;
		public  const int REASONABLE_MAX_TRACK_WIDTH = 150;
		/// <summary>
		/// Starting content width, kept until UpdateTrackWidth replaces it with the measured label
		/// width.
		/// </summary>
		private const int CONTENT_WIDTH = 150;

		/// <summary>
		/// Horizontal pixel offset of the axis line inside the content area; marker rectangles
		/// start two pixels to its right.
		/// </summary>
		protected int AxisShift = 2;
		/// <summary>
		/// Width in pixels of each density row painted by RenderHiResBitmap; also offsets the
		/// "filtered" hint text.
		/// </summary>
		private readonly int BITMAP_WIDTH = 10;
		private const int LABEL_PADDING = 3;
		/// <summary>
		/// Layer count passed to the density bitmap stack.
		/// </summary>
		private const int NLAYERS = 5;

		/// <summary>
		/// Minimum ParentScaleY*ScaleY at which markers are drawn one by one; set from the interval
		/// count, for example 600 intervals give 2.0.
		/// </summary>
		private float zoomThreshold;
		/// <summary>
		/// Pixel bounds from the last FindElementsOnScreen pass, used as its cache key;
		/// int.MinValue at construction so the first pass always computes.
		/// </summary>
		private int prevTopPix;
		private int prevBottomPix;

		/// <summary>
		/// Model coordinates of the visible top and bottom edges, written by FindElementsOnScreen
		/// (swapped when inverted) and read by RenderContents to re-centre labels of elements
		/// spanning the screen.
		/// </summary>
		private double screenTopUnit;
		private double screenBottomUnit;
		/// <summary>
		/// True after a paint took the density path; hit-testing returns nothing while it is set.
		/// </summary>
		private bool bitmapDisplayed;

		private Garvanor.Elements.Bitmaps.BitmapStack bitmapStack;
		/// <summary>
		/// Either the reusable elementsSubRange view or a freshly sorted list; null in density mode
		/// or before elements exist.
		/// </summary>
		private IList<MarkerElement> elementsOnScreen;
		/// <summary>
		/// When non-null, drawn as a placeholder strip while the model is unloaded or a density
		/// bitmap is still pending.
		/// </summary>
		private Bitmap loBmp;

		private const int BITMAP_HEIGHT = 1000;

		/// <summary>Loaded with a plate whose show-map request asked for no arranging (a restored bookmark's).</summary>
		internal bool SuppressAutoArrange { get; set; }

		/// <summary>
		/// Values taken from the track when CreateElements starts, handed to the worker so it reads
		/// nothing else from the track but Parent.
		/// </summary>
		private struct CreateElementsArgs {
			public IList<MarkerIntervalModel> Intervals { get; set; }
			public double LogicalScaleY { get; set; }
			public float AxisShift { get; set; }
			public bool ShowLabels { get; set; }
			public GenericBpTrack Parent { get; set; }
			public double MinCoord { get; set; }

			/// <summary>
			/// Maps a model coordinate to a local y offset: with MinCoord 100 and LogicalScaleY
			/// 0.5, model 300 gives 100.
			/// </summary>
			public float FromModelToLocalY(float modelY) {
				return (float) ((modelY - MinCoord)*LogicalScaleY);
			}
		}

		/// <summary>
		/// List holds every element in input order, Tree the ones with nonzero extent and ShortList
		/// the zero-length ones; Tree and ShortList are null when empty.
		/// </summary>
		private struct CreateElementsResult {
			public readonly IList<MarkerElement> List;
			public readonly IRangeTree<double, MarkerElement> Tree;
			public readonly IList<MarkerElement> ShortList;

			public CreateElementsResult(IList<MarkerElement> list, IRangeTree<double, MarkerElement> tree, IList<MarkerElement> shortList) {
				List = list;
				Tree = tree;
				ShortList = shortList;
			}
		}

		/// <summary>
		/// Null until CreateElements_complete runs; several methods treat null as "not built yet".
		/// </summary>
		protected IList<MarkerElement> Elements { get; private set; }
		private IRangeTree<double, MarkerElement> elementsTree;
		private IList<MarkerElement> shortElements;

		private readonly IItemHighlightManager itemHighlightManager;
		/// <summary>
		/// Element found by the last mouse-over pass; ShowElementDetails uses it before doing its
		/// own hit test.
		/// </summary>
		protected AbstractBaseElement ElementOver;

		private readonly object colorAssetsLock = new object();
		/// <summary>
		/// Non-null from the first CreateElements call on, which makes later calls return at once,
		/// so elements are built once per track unless Dispose clears it.
		/// </summary>
		private SingleTaskExecutor<CreateElementsArgs, CreateElementsResult> createElementsExecutor;
		private ElementColorClientForTrack colorClient;
		private MarkerColorAssets colorAssets;
		private DuplicateMarkerColorAssets duplicateColorAssets;
		/// <summary>
		/// Reusable view over shortElements, or over Elements when there is no tree, so the common
		/// case allocates nothing per paint.
		/// </summary>
		private ElementsSubRange elementsSubRange;
		/// <summary>
		/// Last bitmap rectangle invalidated as a whole, so a partial repaint does not keep
		/// re-invalidating the same strip.
		/// </summary>
		private Rectangle lastDirtyOverrideRect = Rectangle.Empty;
		private IList<NumId> selectedMarkerIds = new List<NumId>();
		/// <summary>
		/// Number of gray steps minus one: step 0 is gray 220 and step 220 is black.
		/// </summary>
		private const int INV_HIST_COLOR = 220;

		/// <summary>
		/// Requires a map model with positive length, since element positions and the density rows'
		/// scale are derived from it; an existing model.MapModel is kept.
		/// </summary>
		public GenericBpTrack(RectangleF rect, [NotNull] TrackModel model, [NotNull] MapModel mapModel)
				: base(rect) {

			if (mapModel == null || mapModel.Length <= 0d) {
				throw new QualaraProgrammerException("GenericBpTrack: Load main map model first, do not know its length");
			}
			if (model.MapModel == null) {
				model.MapModel = mapModel;
			}

			Model = model;

			ContentWidth = CONTENT_WIDTH;

			// Mouse movement updates the hovered element; both mouse-down and left-click route to
			// ShowElementDetails.
			MouseOvers += FindElementUnderMouse;
			MouseDown += ShowElementDetails;
			LeftClick += ShowElementDetails;

			TrackLoadUtils.ApplyTrackStyle(this);

			Name = model.Name;

			elementsTree = null;
			elementsOnScreen = null;
			shortElements = null;
			prevTopPix = prevBottomPix = int.MinValue;
			
			elementsSubRange = null;

			itemHighlightManager = Hades.Get<IItemHighlightManager>();
			// On a color change, dropping bitmapStack makes the next density paint rebuild its
			// bitmaps with the new colors.
			colorClient = new ElementColorClientForTrack(Model, () => {
				bitmapStack = null;
				Invalidate();
			});

			duplicateColorAssets = new DuplicateMarkerColorAssets();

			SetLabelWidth();
		}

		#region --- ScrollableTrack overrides/implementations ---
		/// <summary>
		/// There is no separate low-resolution representation; this starts the same asynchronous
		/// build.
		/// </summary>
		public override void CreateLowResElements() {
			CreateElements();
		}

		/// <summary>
		/// Returns true once elements exist; otherwise starts the build and returns false, the
		/// result arriving later through CreateElements_complete.
		/// </summary>
		public override bool RefineHighRes(Plate parentPlate) {
			if (Elements != null) {
				// elements already exist
				return true;
			}
			CreateElements();
			return false;
		}

		#endregion

		#region --- Mouse and Other Interactions ---
		/// <summary>
		/// The brightness becomes the larger of half its value and its value minus 0.3: 0.8 becomes
		/// 0.5, 0.4 becomes 0.2, so dark colors are halved and light ones lose 0.3.
		/// </summary>
		public static Color GetDarkerColorForElement(Color color) {
			float currentBrightness = color.GetBrightness();
			return color.SetBrightness(Math.Max(currentBrightness/2.0f, currentBrightness - 0.3f));
		}

		/// <summary>
		/// Opens the details form only when the parent is a Plate with a map item; the color is
		/// editable when the color client provides colors or the marker already has one.
		/// </summary>
		private void ShowElementDetails(object sender, MouseEventArgs args) {
			if (Elements == null) {
				return;
			}
			var element =
					(ElementOver ?? GetElementUnderMouse(args.Location, HitTypes.MouseOver)) as MarkerElement;
			if (element == null) {
				return;
			}
			var tp = Parent as Plate;
			if (tp != null) {
				var tm = tp.MapItem;
				if (tm != null) {
					var markerDetails = new MarkerDetails(element.Model){
						MapId = tm.MapId
					};
					var clr = colorClient.IsColorProvider || !element.Model.Color.IsEmpty;
					markerDetails.ColorIsEditable = clr;
					markerDetails.Color = element.Model.Color;
					var window = DrawingControl as Garvanor.Controls.MapStage;
					MarkerDetailsForm.ShowForm(markerDetails, tm, window, window, null, null);
				}
			}
		}
		#endregion


		#region --- To be moved to helper classes in the future ---

		/// <summary>
		/// In density mode hover is cleared. Otherwise the new element is highlighted and the
		/// previous one unhighlighted when they differ. With no elementsOnScreen the previous
		/// ElementOver stays and is still published to the stage control.
		/// </summary>
		private void FindElementUnderMouse(object sender, MouseEventArgs args) {
			if (bitmapDisplayed) {
				ElementOver = null;
				return;
			}

			if (elementsOnScreen != null) {
				AbstractBaseElement element = GetElementUnderMouse(args.Location, HitTypes.MouseOver);
				if (element != null) {
					Cursor.Current = Cursors.Hand;
					// mark as current element over, but only if it is over element area
					element.Highlight();
					(element as MarkerElement)?.SetStatusText();
				} else {
					MainForm.SetStatusText("");
				}
				if (ElementOver != null && element != ElementOver) {
					ElementOver.UnHighlight();
				}

				ElementOver = element;
			}

			if (DrawingControl is StageControl sc) {
				sc.ElementUnderMouse = ElementOver;
			}
		}

		/// <summary>
		/// Linear scan in elementsOnScreen order; the first element hit wins, so with overlaps the
		/// one earlier in the sort order is returned.
		/// </summary>
		protected AbstractBaseElement GetElementUnderMouse(Point location, HitTypes hitType) {
			if (bitmapDisplayed) {
				return null;
			}
			if (elementsOnScreen != null) {
				var args = new AbstractBaseElement.ChildHitArgs(hitType, false, false);
				foreach (MarkerElement element in elementsOnScreen) {
					if (element.IsChildHit(location, args)) {
						return element;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Read-only list view of the contiguous index range topIndex..bottomIndex of a sorted
		/// element list, optionally walked backwards. GetEnumerator resets and returns this same
		/// object, so only one enumeration can be in progress at a time. Mutating members throw
		/// NotSupportedException.
		/// </summary>
		private class ElementsSubRange : IList<MarkerElement>, IEnumerator<MarkerElement> {
			private readonly IList<MarkerElement> elements;
			private int topIndex, bottomIndex;
			private bool reverse;
			private int iterStart, iterEnd, iterIndex, iterDelta;

			public ElementsSubRange(IList<MarkerElement> elements) {
				this.elements = elements;
				topIndex = bottomIndex = -1;
				reverse = false;
				iterIndex = -1;
			}

			/// <summary>
			/// Setting a new range also discards any enumeration position.
			/// </summary>
			public void Set(int newTopIndex, int newBottomIndex, bool newReverse) {
				topIndex = newTopIndex;
				bottomIndex = newBottomIndex;
				reverse = newReverse;
				iterStart = iterIndex = -1;
			}

			#region --- ICollection/IEnumerable/IEnumerator implementation ---
			IEnumerator IEnumerable.GetEnumerator() {
				return GetEnumerator();
			}

			/// <summary>
			/// Forward starts one before topIndex so the first MoveNext lands on it; with top 3 and
			/// bottom 5 it yields 3, 4, 5, and reversed yields 5, 4, 3.
			/// </summary>
			public IEnumerator<MarkerElement> GetEnumerator() {
				if (!reverse) {
					iterStart = topIndex - 1;
					iterEnd = bottomIndex;
					iterDelta = 1;
				} else {
					iterStart = bottomIndex + 1;
					iterEnd = topIndex;
					iterDelta = -1;
				}
				iterIndex = iterStart;
				return this;
			}

			public void Add(MarkerElement item) {
				throw new NotSupportedException();
			}

			public void Clear() {
				throw new NotSupportedException();
			}

			/// <summary>
			/// Scans the range in forward index order; a negative topIndex means no range has been
			/// set.
			/// </summary>
			public bool Contains(MarkerElement item) {
				if (topIndex < 0) {
					return false;
				}
				for (int i = topIndex; i <= bottomIndex; i++) {
					if (Equals(elements[i], item)) {
						return true;
					}
				}
				return false;
			}

			public void CopyTo(MarkerElement[] array, int arrayIndex) {
				if (topIndex < 0) {
					return;
				}
				for (int i = topIndex; i <= bottomIndex; i++) {
					array[arrayIndex++] = elements[i];
				}
			}

			public bool Remove(MarkerElement item) {
				throw new NotSupportedException();
			}

			public int Count => bottomIndex - topIndex + 1;

			public bool IsReadOnly => true;

			public int IndexOf(MarkerElement item) {
				if (topIndex < 0) {
					return -1;
				}
				for (var i = topIndex; i <= bottomIndex; i++) {
					if (Equals(elements[i], item)) {
						return i - topIndex;
					}
				}
				return -1;
			}

			public void Insert(int index, MarkerElement item) {
				throw new NotSupportedException();
			}

			public void RemoveAt(int index) {
				throw new NotSupportedException();
			}

			/// <summary>
			/// Maps a view index to the backing list, null when no range is set; with top 3 and
			/// bottom 5 reversed, index 0 reads element 5.
			/// </summary>
			public MarkerElement this[int index] {
				get => topIndex >= 0 ? reverse ? elements[bottomIndex - index] : elements[index + topIndex] : null;
				set => throw new NotSupportedException();
			}

			public void Dispose() {}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool MoveNext() {
				if (iterIndex == iterEnd) {
					return false;
				}
				iterIndex += iterDelta;
				return true;
			}

			public void Reset() {
				iterIndex = iterStart;
			}

			object IEnumerator.Current => Current;

			public MarkerElement Current => elements[iterIndex];
			#endregion
		}

		/// <summary>
		/// One interval per 300 at unit scale: 300 intervals give a threshold of 1.0, and no
		/// intervals give 0 so elements are always drawn.
		/// </summary>
		private void DefineZoomThreshold() {
			if (Model.Intervals.Count > 0) {
				zoomThreshold = Model.Intervals.Count/300f;
			} else {
				zoomThreshold = 0;
			}
		}

		/// <summary>
		/// Builds a per-row coverage histogram over the whole map and paints each row in a gray
		/// tone proportional to its density. Rows of duplicate markers get a separate color when
		/// duplicate highlighting is on. Always returns true.
		/// </summary>
		private bool RenderHiResBitmap(BitmapInfo bitmap) { // Render bitmap for hi resolutions
			bool duplHiliteEnabled = duplicateColorAssets.Enabled;

			Bitmap bmp = bitmap.Bitmap;
			using (Graphics g = Graphics.FromImage(bmp)) {
				g.Clear(BackgroundColor);
			
				// Model units per bitmap row; a map of length 1,000,000 on a 1000-pixel bitmap
				// gives 1000 units per row.
				double scale = Model.MapModel.Length/bmp.Height;

				// Rows are read before they are first written, so an absent row must read as zero.
				var histo = new SafeDictionary<int, double>();
				var duplLines = new HashSet<int>();

				double minx = Model.MapModel.MinCoord;
				foreach (MarkerIntervalModel itvl in Model.Intervals) {
					// With scale 1000, an interval 2500..4200 covers rows 2 to 4: row 2 gets
					// (3000-2500)/1000 = 0.5, row 3 gets 1 and row 4 gets (4200-4000)/1000 = 0.2.
					double istart = itvl.Left - minx;
					double iend = itvl.Right - minx;
					int y1 = (int) (istart/scale);
					int y2 = (int) (iend/scale);

					// Duplicate markers add nothing to the density; their rows are later set to
					// -1, overriding any density from other intervals.
					if (duplHiliteEnabled && Model.DuplicateMarkerIds != null && Model.DuplicateMarkerIds.Contains(itvl.MarkerId)) {
						for (int y = y1; y <= y2; y++) {
							duplLines.Add(y);
						}
						continue;
					}
					// An interval inside a single row counts as a full 1, however short.
					if (y1 == y2) {
						histo[y1] = histo[y1] + 1;
						continue;
					}
					histo[y1] = histo[y1] + (((y1*scale)+scale) - istart)/scale;
					for (int y = y1 + 1; y < y2; y++) {
						histo[y] = histo[y] + 1;
					}
					histo[y2] = histo[y2] + (iend - (y2*scale))/scale;
				}

				foreach (var line in duplLines) {
					histo[line] = -1; // mark this line as duplicate
				}

				if (histo.Count > 0) {
					// Create sorted density line list
					var vals = new List<double>(histo.Count - duplLines.Count);
					foreach (double val in histo.Values) {
						if (val > 0) {
							vals.Add(val);
						}
					}
					vals.Sort();

					// The returned threshold is the density mapped to the darkest tone; at or
					// below 1 every non-duplicate row is painted black.
					double clippingThreshold = Qualara.Statistics.HistogramUtils.ClipBinPeaks(vals, 0.9, 0.6);

					// Now we have a sorted density list vals, we are going to use its ranges
					// to decide how many gray tones we'll have

					Brush b0 = Brushes.Black;
					// Duplicate rows fall back to the lightest gray step when no duplicate brush
					// is available.
					Brush backLinesFillBrush = duplHiliteEnabled ? duplicateColorAssets?.DarkBrush : null;

					var histColor = new Brush[INV_HIST_COLOR + 1]; // build fill color steps
					for (int i = 0; i < histColor.Length; ++i) {
						int col = INV_HIST_COLOR - i; // INV_HIST_COLOR = BLACK, 0 = WHITE
						histColor[i] = new SolidBrush(Color.FromArgb(col, col, col));
					}

					try {
						foreach (KeyValuePair<int, double> key in histo) {
							int y = key.Key;
							// Rows outside the bitmap are skipped, such as an interval ending
							// exactly at the map length.
							if (y >= bmp.Height || y < 0) {
								continue;
							}
							Brush brush;

							if (key.Value < 0) {
								brush = backLinesFillBrush ?? histColor[0];
							} else if (clippingThreshold <= 1) {
								brush = b0;
							} else {
								// Scaled into 221 steps: with threshold 10, density 5 gives step
								// 110 (gray 110) and density 12 gives 265, clamped to 220 (black).
								var k = (int) (key.Value*histColor.Length/clippingThreshold);
								if (k < 0) {
									k = 0;
								} else if (k >= histColor.Length) {
									k = histColor.Length - 1;
								}
								brush = histColor[k];
							}
							g.FillRectangle(brush, 0, y, BITMAP_WIDTH, 1);
						}
					} finally {
						// Only the gray-step brushes are created here, so only they are disposed;
						// the black and duplicate brushes are shared.
						foreach (Brush  brush in histColor) {
							brush?.Dispose();
						}
					}
				}
			} // using(g)
			return true;
		}

		/// <summary>
		/// Runs on the executor and touches only args. Elements are placed at AxisShift+2 with
		/// width 10 and a height of the interval length times the scale, plus one base on bp maps.
		/// FindElementsOnScreen binary-searches the resulting lists by Left, which relies on the
		/// intervals being ordered by Left.
		/// </summary>
		private static CreateElementsResult CreateElements_work(CreateElementsArgs args) {
			var list = new List<MarkerElement>();
			var tree = new RangeTree<double, MarkerElement>();
			var shortList = new List<MarkerElement>();
			// a bp marker spans its last base too, as genes do
			int lastBase = args.Parent.Model.MapModel.DistanceUnitType == DistanceUnitTypes.BP_DU ? 1 : 0;

			foreach (MarkerIntervalModel interval in args.Intervals) {
				var element = new MarkerElement(
						new RectangleF(args.AxisShift + 2f, args.FromModelToLocalY((float) interval.Left), 10f,
								(float) ((interval.Length + lastBase)*args.LogicalScaleY)),
						interval, args.ShowLabels, args.Parent);
				element.LeftClick += (s, e) => ((MarkerElement) s).ShowMarkerDetails();
				list.Add(element);

				// Zero-length intervals cannot go into the range tree, so they go into the short
				// list instead.
				if (Math.Abs(element.Model.Right - element.Model.Left) > double.Epsilon) {
					tree.Add(element.Model.Left, element.Model.Right, element);
				} else {
					shortList.Add(element);
				}
			}

			if (tree.Count > 0) {
				tree.Query(0d);
				// An empty short list becomes null; with no tree at all both are null, so
				// FindElementsOnScreen searches the full element list.
				if (shortList.Count == 0) {
					shortList = null;
				}
			} else {
				tree = null;
				shortList = null;
			}
			return new CreateElementsResult(list, tree, shortList);
		}
		#endregion

		/// <summary>
		/// Content is drawn right of the label column. The steps are background, filtered hint and
		/// axis, then exactly one of four states: unloaded placeholder, construction box while
		/// elements build, density bitmap or individual markers; the label is drawn last.
		/// </summary>
		protected override void RenderContents(PaintEventArgs args) {
			var eRect = new Rectangle(ScreenRect.X + LabelWidth, ScreenRect.Y, ScreenRect.Width, ScreenRect.Height);
			Rectangle r2 = eRect.SafeRectV();

			Graphics g = args.Graphics;
			g.Clear(BackgroundColor);

			if (Model.IsFiltered) {
				g.DrawString(STR_FILTERED, Globals.FontTrack, Globals.HINT_BRUSH,
						Math.Max(0, VisibleScreenRect.X + BITMAP_WIDTH*2 + AxisShift + 1), Math.Max(14, VisibleScreenRect.Y));
			}

			// Cleared before choosing a path so that element mode re-enables hit testing.
			bitmapDisplayed = false;

			g.DrawLine(Globals.AXIS_PEN, r2.X + AxisShift, r2.Y, r2.X + AxisShift, r2.Bottom);

			if (!Model.IsLoaded) {
				if (loBmp != null) {
					g.DrawImage(loBmp, eRect.X + AxisShift + 1, eRect.Y, 20, eRect.Height);
				}
				return;
			}

			if (Elements == null) {
				// While elements are being built, the width is already taken from the measured
				// label width.
				ContentWidth = LabelElement.MaxTrackWidth(Model, DrawingControl);
				g.FillConstructionRectangle(r2);
				RenderLabel(g, BackgroundColor);
				return;
			}
			if (!CanRenderMarkerElements()) {
				// Clearing the visible list also disables hit testing and selected-marker drawing
				// in density mode.
				elementsOnScreen = null;
				if (bitmapStack == null && Model.Intervals?.Count > 0) {
					// Created lazily at the track height and flipped to match an inverted track;
					// the color-change callback sets it back to null.
					bitmapStack = new DelegateBitmapStack(NLAYERS, BITMAP_WIDTH, (int)Height, 2,  RenderHiResBitmap);
					if (IsInverted) {
						bitmapStack.FlipVertical();
					}
				}

				if (bitmapStack != null) {
					// Picks the stack level for the current pixel height; -1 means no level
					// applies and nothing is drawn.
					int bitmapIdx = bitmapStack.GetLevelForBitmap(eRect.Height);

					if (bitmapIdx != -1) {
						BitmapInfo bitmap = bitmapStack.GetReadyBitmapAt(bitmapIdx);
						var eRectBmp = new Rectangle(eRect.X + AxisShift + 1, eRect.Y, 20, eRect.Height);
						if (bitmap != null) {
							bool performDrawing = true;
							// The bitmap is stretched over the whole strip, so when the clip
							// covers only part of it the full strip is invalidated once and
							// drawing is skipped if the clip misses it entirely.
							if (!args.ClipRectangle.IsEmpty) {
								if (!args.ClipRectangle.Contains(eRectBmp)) {
									Rectangle intRect = Rectangle.Intersect(eRectBmp, args.ClipRectangle);
									if (intRect.Width == 0 || intRect.Height == 0) {
										performDrawing = false;
									} else if (!lastDirtyOverrideRect.Equals(eRectBmp)) {
										DrawingControl?.Invalidate(eRectBmp);
										lastDirtyOverrideRect = eRectBmp;
									}
								}
							}
							if (performDrawing) {
								g.DrawImage(bitmap.Bitmap, eRectBmp);
							}

						} else {
							// The missing level is queued for rendering and the track repaints
							// when it is done; meanwhile a placeholder is shown.
							TrackLoadUtils.QueueRenderBitmap(this, bitmapStack, bitmapIdx, true,
									(_, __) => Invalidate());

							if (loBmp != null) {
								g.DrawImage(loBmp, eRect.X + AxisShift + 1, eRect.Y, 20, eRect.Height);
							} else {
								g.FillConstructionRectangle(eRectBmp);
							}
						}
					}
				}
				bitmapDisplayed = true;

				ReadjustConnectedElements(eRect);
			} else {
				// Returns true when the visible set was recomputed, which requires the labels to
				// be re-spread.
				bool spread = FindElementsOnScreen(eRect.Top, eRect.Bottom);

				if (elementsOnScreen != null && elementsOnScreen.Count > 0) {
					ReadjustConnectedElements(eRect);
					// Midpoint of the first and last label positions: 100 and 301 give 200.
					int yCenter = (int)(elementsOnScreen[0].LabelPosition + elementsOnScreen[elementsOnScreen.Count - 1].LabelPosition)/2;
					foreach (MarkerElement el in elementsOnScreen) {
						el.SetParentScaleY(ParentScaleY*ScaleY);
						el.SetParentOffset(eRect.Location);
						// have every element above screen that bottom can be seen 
						// and every element below screen whose top can be seen
						// moved in range to be visible from the beginning
						if ((el.Model.Start < screenTopUnit && el.Model.End > screenBottomUnit) ||
								el.Model.End < screenTopUnit && el.Model.Start > screenBottomUnit) {
							el.LabelPosition = yCenter;
							spread = true;
						}
					}

					// Spreads labels apart by the font height so they do not overlap; skipped when
					// nothing changed.
					if (spread) {
						var spreader = new Spreader<MarkerElement>(elementsOnScreen, (int) LabelElement.FontHeight);
						spreader.ArrangeItems();
					}
					var markerColorSetLocal = (DrawingControl as Garvanor.Controls.MapStage)?.MarkerColorSet;
					// Assets are borrowed once for all markers and returned when the block ends;
					// without a MapStage both are null and RenderMarker skips explicit colors.
					using (var borrowedAssets = markerColorSetLocal?.BorrowAssets()) {
						foreach (MarkerElement el in elementsOnScreen) {
							RenderMarker(markerColorSetLocal, borrowedAssets, args, el);
						}
					}
				}
			}

			RenderLabel(g, BackgroundColor);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool FindElementsOnScreen(int topPix, int bottomPix) { // Get which markers are visible now
			if (elementsOnScreen != null && prevTopPix == topPix && prevBottomPix == bottomPix) {
				return false; // we already have it
			}
			screenTopUnit = FromScreenToModelYd(Math.Max(0, topPix));
			screenBottomUnit = FromScreenToModelYd(Math.Min(DrawingControl.Bottom, bottomPix));
			prevTopPix = topPix;
			prevBottomPix = bottomPix;

			bool allInlineElementsInRange = false, someOverlappingElementsInRange = false;
			IList<MarkerElement> overlappingElements = null, inlineElements = null;
			if (elementsTree != null) {
				overlappingElements =
					QualaraUtil.CastList<MarkerElement>(elementsTree.Query(Math.Min(screenTopUnit, screenBottomUnit),
							Math.Max(screenTopUnit, screenBottomUnit))) ?? new List<MarkerElement>();
				if (overlappingElements.Count > 0) {
					someOverlappingElementsInRange = true;
				}
				inlineElements = shortElements;
			} else {
				inlineElements = Elements;
			}

			if (inlineElements != null) {
				int nAll = inlineElements.Count;
				double mid = (screenTopUnit + screenBottomUnit)/2;
				int screenMidIdx = inlineElements.BinarySearch(mid, el => el.Model.Left);
				if (screenMidIdx >= nAll) {
					screenMidIdx = nAll - 1;
				}

				if (screenMidIdx >= 0) {
					int endIdx = nAll - 1;
					// The swap persists, so RenderContents also sees the swapped bounds.
					if (IsInverted) {
						var t = screenTopUnit;
						screenTopUnit = screenBottomUnit;
						screenBottomUnit = t;
					}

					int topIdx = screenMidIdx, bottomIdx;
					// Each walk stops on the first element that fails its test, and that element
					// stays in the range, so the range keeps one neighbour past each screen edge.
					while (inlineElements[topIdx].Model.Right >= screenTopUnit) {
						if (--topIdx <= 0) {
							break;
						}
					}
					bottomIdx = screenMidIdx;
					while (inlineElements[bottomIdx].Model.Left <= screenBottomUnit) {
						if (++bottomIdx >= endIdx) {
							bottomIdx = endIdx;
							break;
						}
					}
					topIdx = Math.Max(0, topIdx);
					bottomIdx = Math.Min(endIdx, bottomIdx);

					elementsSubRange?.Set(topIdx, bottomIdx, IsInverted);

					allInlineElementsInRange = topIdx <= bottomIdx;
				}
			}

			// If only inline elements are visible the view is used directly; otherwise the tree
			// hits and the inline run are merged and sorted, ascending or, when inverted,
			// descending. With neither, the result is null.
			if (allInlineElementsInRange && !someOverlappingElementsInRange) {
				elementsOnScreen = elementsSubRange;
			} else {
				if (allInlineElementsInRange && elementsSubRange != null && overlappingElements != null) {
					overlappingElements.AddRange(elementsSubRange);
				}
				if (!IsInverted) {
					overlappingElements?.Sort((a, b) => a.Model.Left.CompareTo(b.Model.Left));
				} else {
					overlappingElements?.Sort((a, b) => b.Model.Left.CompareTo(a.Model.Left));
				}

				elementsOnScreen = overlappingElements;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void RenderMarker(ColorSetGdi colorSet, IDisposable borrowedAssets, PaintEventArgs args, MarkerElement marker) {
			Brush backBrush = null, foreBrush = null;
			Pen clrPen = null;
			if (colorSet != null && borrowedAssets != null && marker.Model.Color != Color.Empty) {
				backBrush = colorSet.GetSolidBrush(borrowedAssets, Color.FromArgb(128, marker.Model.Color));
				foreBrush = colorSet.GetSolidBrush(borrowedAssets, marker.Model.Color);
				clrPen = colorSet.GetThinPen(borrowedAssets, GetDarkerColorForElement(marker.Model.Color));
			} else if (duplicateColorAssets.Enabled) {
				if (Model.DuplicateMarkerIds?.Contains(marker.Model.MarkerId) ?? false) {
					backBrush = duplicateColorAssets.FillerBrush;
					foreBrush = duplicateColorAssets.Brush;
					clrPen = duplicateColorAssets.DarkPen;
				}
			}

			marker.RenderMarker(args, clrPen, backBrush, foreBrush);
		}

		/// <summary>
		/// Returns quietly when the model is not ready yet, so a later call from RefineHighRes
		/// retries. The lock covers only the readiness check.
		/// </summary>
		private void CreateElements() { // Generate elements to be used on renderings
			if (createElementsExecutor != null || Model == null) {
				return;
			}
			lock (Model.SyncRoot) {
				if (Model.MapModel == null || !Model.IsLoaded || Model.Intervals == null) {
					return;
				}
			}

			createElementsExecutor =
				new SingleTaskExecutor<CreateElementsArgs, CreateElementsResult>(CreateElements_work, CreateElements_complete, BusyStateHandler);
			createElementsExecutor.Execute(new CreateElementsArgs {
				AxisShift = AxisShift, Intervals = Model.Intervals, LogicalScaleY = logicalScaleY, MinCoord = Model.MapModel.MinCoord,
				Parent = this,
				ShowLabels = Model.Style == null || Model.Style.ShowLabels
			}, false, MainForm.MapStage);
		}

		// ReSharper disable once UnusedParameter.Local
		private void CreateElements_complete(CreateElementsArgs args, CreateElementsResult newElements) {
			// Runs once the worker finishes. Layout is updated first: width from the labels, then
			// plate redistribution and optional arranging.
			UpdateTrackWidth();
			if (Parent is Plate plate) {
				plate.Invalidate();
				plate.DistributeTracks(true);
				// its labels widen it: the plates right of it move out of its way, unless its landing asked for no arranging (its first build only)
				if (!SuppressAutoArrange)
					(plate.DrawingControl as MapStage)?.MovePlatesOutOfTheWay(plate);
				SuppressAutoArrange = false;
			}
			DefineZoomThreshold();
			Elements = newElements.List;
			elementsTree = newElements.Tree;
			shortElements = newElements.ShortList;
			// The view covers the same list FindElementsOnScreen searches: the short list when a
			// tree exists, all elements otherwise.
			elementsSubRange = new ElementsSubRange(shortElements ?? Elements);
			// Elements are built in upright coordinates, so an already inverted track mirrors them
			// here.
			if (IsInverted) {
				InvertElementsOnly();
			}
			// apply highlights, if any
			if (itemHighlightManager != null) {
				// Subscribes to later highlight changes and marks elements whose marker is already
				// highlighted.
				var items = itemHighlightManager.GetHighlightedItems<MarkerInfo>();
				itemHighlightManager.ItemHighlightChanged +=
					(s, e) => ToggleMarkerHighlight(e.Item as MarkerInfo, e.IsHighlighted);
				if (items != null && items.Any()) {
					foreach (MarkerElement element in Elements) {
						if (items.Any(it => it.MarkerId == element.Model.MarkerId)) {
							element.IsStickyHighlighted = true;
						}
					}
				}
			}
			IsReady = true;
			Invalidate();
		}

		/// <summary>
		/// Measured label width plus padding.
		/// </summary>
		protected virtual void UpdateTrackWidth() {
			ContentWidth = LabelElement.MaxTrackWidth(Model, DrawingControl);
			Width = ContentWidth + LABEL_PADDING;
		}

		protected override void InvertElements() {
			InvertElementsOnly();
			bitmapStack?.FlipVertical();
		}

		/// <summary>
		/// Mirrors each element vertically: with Height 1000, y 100 and height 50 the new y is 850;
		/// applying it twice restores the layout.
		/// </summary>
		private void InvertElementsOnly() {
			Elements?.ForEach(me => me.Y = Height - me.Y - me.Height);
		}

		/// <summary>
		/// Every element sharing the marker id is updated; a repaint happens only if one matched.
		/// </summary>
		private void ToggleMarkerHighlight(MarkerInfo item, bool isHighlighted) {
			if (item == null || Elements == null) {
				return;
			}
			bool changed = false;
			foreach (MarkerElement e in Elements) {
				if (e.Model.MarkerId == item.MarkerId) {
					e.IsStickyHighlighted = isHighlighted;
					changed = true;
				}
			}
			if (changed) {
				Invalidate();
			}
		}

		#region --- Selection ---
		public override IList<MarkerElement> GetMarkerElements() => Elements;

		/// <summary>
		/// Selectable items are the intervals whose marker id or mapping id appears among the
		/// highlights.
		/// </summary>
		protected override IList GetSelectableItems(IEnumerable<IItemHighlight> itemsToHighlight) {
			var markerIds = new HashSet<NumId>();
			var mappingIds = new HashSet<NumId>();
			foreach (IItemHighlight h in itemsToHighlight) {
				if (h is MarkerInfo mi) {
					markerIds.Add(mi.MarkerId);
				}
				if (h is MappingInfo mp) {
					mappingIds.Add(mp.MappingId);
				}
			}

			return Model.Intervals.Where(m => markerIds.Contains(m.MarkerId) || mappingIds.Contains(m.MappingId))
					.ToList();
		}

		/// <summary>
		/// Marks each interval selected and grows the zoom region to cover all of them; before the
		/// model loads it returns an empty region.
		/// </summary>
		protected override IntervalD BuildSelectedZoomRegion(IEnumerable newlySelectedItems) {
			var region = new IntervalD();
			if (Model == null || !Model.IsLoaded) {
				Trace.TraceError("SelectMarkers was caled on track {0} ({1}) before its Model was loaded; ignoring the call", Name, GetType());
				return region;
			}
			foreach (MarkerIntervalModel marker in newlySelectedItems) {
				marker.Selected = true;
				region.GrowOri(new IntervalD(marker.Left, marker.Right));
			}
			return TrackLoadUtils.AddMarkerSpanPadding(region, Model);
		}

		/// <summary>
		/// Interval flags are cleared before the base class empties the selection.
		/// </summary>
		public override void ClearSelectedItems() {
			foreach (MarkerIntervalModel marker in SelectedItems) {
				marker.Selected = false;
			}
			base.ClearSelectedItems();
		}

		/// <summary>
		/// Selection bands are drawn in every mode; selected markers are redrawn on top only in
		/// element mode with a visible list.
		/// </summary>
		public override void RenderSelectedRegions(PlatePaintRequest e) {
			GuiUtils.RenderPlateSelectionIntervals(e, Globals.MARKER_SELECTION_BRUSH, this,
					SelectedItems.Select(m => new GuiUtils.IntervalInfo((MarkerIntervalModel) m)));

			if (Elements == null || !CanRenderMarkerElements() || elementsOnScreen == null) {
				return;
			}

			Point loc = ScreenRect.Location;

			selectedMarkerIds.Clear();
			selectedMarkerIds.AddRange(SelectedItems.Cast<MarkerIntervalModel>().Select(m => m.MarkerId));

			ColorSetGdi  markerColorSetLocal = (DrawingControl as Garvanor.Controls.MapStage)?.MarkerColorSet;
			using (var borrowedAssets = markerColorSetLocal?.BorrowAssets()) {
				foreach (MarkerElement el in elementsOnScreen) {
					if (!selectedMarkerIds.Contains(el.Model.MarkerId)) {
						continue;
					}
					el.SetParentScaleY(ParentScaleY*ScaleY);
					el.SetParentOffset(loc);
					RenderMarker(markerColorSetLocal, borrowedAssets, e, el);
				}
			}
		}

		/// <summary>
		/// Element mode when the combined scale reaches zoomThreshold, density mode below it.
		/// </summary>
		private bool CanRenderMarkerElements() {
			return ParentScaleY*ScaleY >= zoomThreshold;
		}
		#endregion

		/// <summary>
		/// Pending density bitmap renders for this track are cancelled when its plate closes.
		/// </summary>
		protected override internal void AfterPlateClosed(Plate parentPlate) {
			TrackLoadUtils.CancelBitmapRendering(this);
		}

		/// <summary>
		/// Stops the executor first, then releases color assets under their lock; the base class is
		/// disposed last.
		/// </summary>
		public override void Dispose() {
			if (createElementsExecutor != null) {
				createElementsExecutor.Dispose();
				createElementsExecutor = null;
			}

			lock (colorAssetsLock) {
				colorAssets?.Dispose();
				colorAssets = null;

				duplicateColorAssets?.Dispose();
				duplicateColorAssets = null;
			}
			colorClient?.Dispose();
			colorClient = null;
			base.Dispose();
		}
	}
}
