/*
 * Draws a scrollable track of ribbon connectors ("syntenies") next to a map. The connectors are
 * built on a background executor and packed into non-overlapping vertical lanes. Each ribbon list
 * in the model becomes one element per ribbon, placed by its FromSpan. Each element is indexed in
 * a range tree keyed on model coordinates, so rendering and hit testing only look at elements near
 * the visible or pointed-at Y range. Element screen positions are pushed down whenever the track
 * moves or rescales, and that work is deferred while the track is hidden. Clicking an element
 * opens the connected map zoomed around its ToSpan.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using NorveRel.CommonModels;
using NorveRel.Plate;
using TorleNex.GraphicsDX;
using TorleNex.Menu;
using Qualara.Collections;
using Qualara.Collections.Generic;
using Qualara.Collections.RangeTree;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.GUI;
using Qualara.Threading;
using LandaNor;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using Garvanor.Controls;
using Garvanor.Controls.MultiMap;
using Garvanor.Forms;
using Garvanor.IoC;
using Garvanor.Properties;
using Garvanor.Tracks;

namespace Garvanor.Elements.Tracks
{
	using Balloon = LandaNor.Balloon.Balloon;
	public class SyntenyTrack : ScrollableTrack
	{
		#region Constants and fields

		/// <summary>
		/// Alpha of the white background, so the track is partly see-through.
		/// </summary>
		private const int ALPHA = 150;

		public const int DEFAULT_WIDTH = 100;
		public const int LEFT_OFFSET = 2;
		public const int SYNTENY_WIDTH = 10;
		public const int DEFAULT_TRACK_WIDTH = 10;
		public static bool RIBBONS_ARE_VISIBLE;

		private readonly Color backgroundColor;
		/// <summary>
		/// Range tree over the elements' FromSpan in model units; it is replaced whole when element
		/// creation completes.
		/// </summary>
		private IRangeTree<double, SyntenyElement> elementsTree;
		/// <summary>
		/// Elements that intersect the visible model range, recomputed only when ScreenRect
		/// changes.
		/// </summary>
		private IList<SyntenyElement> elementsOnScreen;
		private IList<SyntenyElement> syntenyElements;
		private int layerCount;
		private Rectangle lastScreenRect;
		/// <summary>
		/// When this differs from IsInverted, the next render flips every element with
		/// InvertSyntenyElements.
		/// </summary>
		private bool syntenysInverted;
		/// <summary>
		/// Set only after a render has actually drawn elements; IsSyntenyHit refuses hits until
		/// then.
		/// </summary>
		private bool isRenderingSyntenys;
		/// <summary>
		/// Becomes true only in createElements_complete; readjusting, on-screen queries and the
		/// no-data label all wait for it.
		/// </summary>
		private bool elementsCreated;
		private SingleTaskExecutor<CreateElementsArgs, CreateElementsResult> createElementsExecutor;
		public static bool AutoColor;
		public SyntenyElement ElementUnderMouse { get; set; }

		#endregion

		#region Properties

		public SyntenyTrackModel SyntenyModel { get; }
		public Rectangle ExpandedScreenRect => ScreenRect;

		public IItemHighlightManager ItemHighlightManager { get; set; }
		#endregion

		#region Constructor

		public SyntenyTrack(RectangleF rect, SyntenyTrackModel trackModel)
			: base(rect)
		{
			pointBuffer = new Point[6];
			syntenyElements = new List<SyntenyElement>();
			elementsOnScreen = new List<SyntenyElement>();
			elementsTree = new RangeTree<double, SyntenyElement>();
			lastScreenRect = Rectangle.Empty;
			elementsCreated = false;
			ItemHighlightManager = Hades.Get<IItemHighlightManager>();

			trackModel.WhenExternalFileChanged((s, e) => {
				(Parent as Plate)?.RemoveTrackAndModel(this);
			});

			createElementsExecutor = new SingleTaskExecutor<CreateElementsArgs, CreateElementsResult>(
				createElements_execute,
				createElements_complete,
				BusyStateHandler) {
				ProgressTracker = Hades.Get<ProgressTracker>()
			};
			Model = trackModel;
			SyntenyModel = trackModel;
			// Pixels per model unit. For example, a height of 500 over a map length of 1000 gives
			// 0.5. The map model must already be attached here, which is why the other constructor
			// attaches it in its chained call.
			logicalScaleY = (float)(rect.Height / Model.MapModel.Length);
			backgroundColor = Color.FromArgb(ALPHA, Color.White);
			SyntenyModel.SyntenyMapDataProvider.MapDataReady += MapDataProviderMapDataReady;
			TrackLoadUtils.ApplyTrackStyle(this);
			BackBrush = new SolidBrush(backgroundColor);
			Name = trackModel.Name;
			Width = DEFAULT_WIDTH;
			ElementUnderMouse = null;
			// With a null list, ArrangeLanes returns at once, so this call leaves the widths
			// untouched.
			ArrangeLanes(null, 0);
			SetLabelWidth();
			AutoColor = Settings.Default.AutoColorSyntenyTrackElements;
		}

		/// <summary>
		/// Scratch buffer that every element render shares, so each element does not need its own
		/// array.
		/// </summary>
		private readonly Point[] pointBuffer;

		/// <summary>
		/// Attaches mapModel only when the track model has none, so an existing map model is never
		/// replaced.
		/// </summary>
		private static SyntenyTrackModel WithMapModel(SyntenyTrackModel model, MapModel mapModel)
		{
			if (model.MapModel == null && mapModel != null)
			{
				model.MapModel = mapModel;
			}
			return model;
		}

		public SyntenyTrack(RectangleF rect, SyntenyTrackModel model, MapModel mapModel)
			: this(rect, WithMapModel(model, mapModel))
		{
			if (mapModel == null || mapModel.Length <= 0)
			{
				throw new QualaraProgrammerException("SyntenyTrack: Load main map model first, do not know its length");
			}
			if (model.MapModel == null)
			{
				model.MapModel = mapModel;
			}
		}
		#endregion

		#region Methods

		protected override void SetLabelWidth()
		{
			// Each call adds another handler; OnLabelChanged then recomputes lanes with the new
			// label width.
			Model.LabelChanged += OnLabelChanged;
			base.SetLabelWidth();
		}

		void OnLabelChanged(object sender, EventArgs e)
		{
			UpdateLabelTrackWidth();
			ArrangeLanes(syntenyElements, layerCount);
			InvalidateAll();
		}

		private void ArrangeLanes(IList<SyntenyElement> orderedSyntenys, int newLayerCount)
		{
			if (orderedSyntenys == null || orderedSyntenys.Count == 0)
			{
				return;
			}
			// This first width depends only on the number of ribbon lists and is overwritten below
			// once the thumb has been adjusted.
			ContentWidth = GetContentWidth(SyntenyModel);
			if (ScrollBar.DrawingControl != null)
			{
				AdjustThumbPosition();
			}

			// Lane layout width. For example, 3 lanes with a label width of 20 give 3*10+2+20 =
			// 52. Width is capped at 100, so 12 lanes (142) leave the rest to the scroll bar.
			ContentWidth = newLayerCount * SYNTENY_WIDTH + LEFT_OFFSET + LabelWidth;
			Width = Math.Min(ContentWidth, DEFAULT_WIDTH);

			if (ScrollBar.DrawingControl != null)
			{
				AdjustThumbPosition();
			}
		}

		private static int GetContentWidth(SyntenyTrackModel model)
		{
			// A null model or a null list gives 10+2+4 = 16. Otherwise each list takes 15 pixels
			// plus one, so 4 lists give 61.
			return model == null || model.Syntenys == null
				? SYNTENY_WIDTH + LEFT_OFFSET + 4
				: model.Syntenys.Count * (SYNTENY_WIDTH + 5) + 1;
		}

		public static int GetDefaultWidth(TrackModel trackModel, Plate plate)
		{
			// Synteny tracks start at min(100, 16) = 16 pixels wide; other track types use the
			// full default.
			return trackModel is SyntenyTrackModel
				? Math.Min(DEFAULT_WIDTH, GetContentWidth(null))
				: DEFAULT_WIDTH;
		}

		public override void CreateLowResElements()
		{
		}

		public override void InvalidateAll()
		{
			DrawingControl?.Invalidate(ExpandedScreenRect.SafeRectV());
		}

		public override bool IsInverted
		{
			get { return base.IsInverted; }
			set
			{
				// Setting a new value makes syntenysInverted disagree with IsInverted, so the next
				// render flips the elements once. Setting the same value again leaves the flag
				// alone.
				if (base.IsInverted != value)
				{
					syntenysInverted = !value;
				}
				base.IsInverted = value;
			}
		}

		#region create syntenys

		private CreateElementsResult createElements_execute(CreateElementsArgs args)
		{
			// Runs on the executor's worker. Cancellation is checked before and after building,
			// and a cancelled run returns an empty result.
			if (createElementsExecutor.IsCancelled())
			{
				return new CreateElementsResult(null, 0, null);
			}
			var syntenys = new List<SyntenyElement>();
			int x = 0;
			int dirColorIndex = 0;
			int oppColorIndex = 0;

			var tree = new RangeTree<double, SyntenyElement>();
			foreach (TrackRibbonList item in args.Syntenys)
			{
				if (item.Ribbons == null)
				{
					continue;
				}
				foreach (var ribbon in item.Ribbons)
				{
					// Rectangles are in track-local pixels: the top comes from FromSpan.Left and
					// the height is the span length times the scale.
					var r = new RectangleF(x, args.FromModelToLocalY(ribbon.FromSpan.Left), SYNTENY_WIDTH, (float)(ribbon.FromSpan.Length * args.LogicalScaleY));
					var syn = new SyntenyElement(r, ribbon, item.ToTrackId, item.ToMapId) { Parent = this };
					if (ribbon.HasColor)
					{
						syn.Color = Color.FromArgb(ribbon.ColorArgb);
					}
					else if (AutoColor)
					{
						// An explicit ribbon color wins. Otherwise, with AutoColor on,
						// same-direction and opposite-direction ribbons each cycle through their
						// own palette with separate indexes.
						syn.Color = ribbon.FromSpan.IsDir ? GetAutoColor(MultiMapUtils.DIR_COLORS, ref dirColorIndex) : GetAutoColor(MultiMapUtils.OPP_COLORS, ref oppColorIndex);
					}
					syn.LeftClick += (s, e) => {
						ShowSynteny(syn);
					};
					syntenys.Add(syn);
					// The tree keys on FromSpan Left/Right, which lets later queries in model
					// units find this element.
					tree.Add(ribbon.FromSpan.Left, ribbon.FromSpan.Right, syn);
				}
			}
			if (createElementsExecutor.IsCancelled())
			{
				return new CreateElementsResult(null, 0, null);
			}
			// Sorting by start lets the greedy lane packing below reuse a lane as soon as its last
			// element has ended.
			syntenys.Sort((e1, e2) => {
				return e1.FromSpan.Start.CompareTo(e2.FromSpan.Start);
			});

			// Walks the sorted list forward, or backward when inverted. The value is the index
			// into syntenys, and the loop ends when it leaves the list's bounds.
			var realLayerCount = IsInverted ? syntenys.Count - 1 : 0;
			var layersEnds = new List<SyntenyElement>();
			for (; realLayerCount >= 0 && realLayerCount < syntenys.Count; realLayerCount += (IsInverted ? -1 : 1))
			{
				SyntenyElement s = syntenys[realLayerCount];
				s.X = 0;
				bool found = false;
				var sStart = Math.Min(s.FromSpan.Start, s.FromSpan.End);
				// First-fit search: an element goes into the first lane whose last element ends
				// before it starts. Take [0,10], [5,15], [12,20]: they land in lane 0 (X=2), lane
				// 1 (X=12) and lane 0 again.
				for (int j = 0; j < layersEnds.Count; j++)
				{
					double last = Math.Max(layersEnds[j].FromSpan.Start, layersEnds[j].FromSpan.End);
					// Bumping an equal end by one stops spans that only touch from sharing a lane.
					if (last == sStart)
					{
						last += 1;
					}
					if (sStart >= last)
					{
						s.X += j * SYNTENY_WIDTH + 2;
						layersEnds[j] = s;
						found = true;
						break;
					}
				}
				if (!found)
				{
					s.X += layersEnds.Count * SYNTENY_WIDTH + 2;
					layersEnds.Add(s);
				}
				// Lanes start to the right of the label area.
				s.X += LabelWidth;
			}
			// The tree is rebuilt once after all adds, so queries on the UI thread find a built
			// index.
			tree.RebuildIfNeeded();
			return new CreateElementsResult(syntenys, layersEnds.Count, tree);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Color GetAutoColor(Color[] colors, ref int colorIndex)
		{
			// Fixed alpha of 200. The index wraps, so a 3-color palette gives 0,1,2,0,1,...
			var c = Color.FromArgb(200, colors[colorIndex]);
			colorIndex = ((colorIndex + 1) % colors.Length);
			return c;
		}

		private void createElements_complete(CreateElementsArgs args, CreateElementsResult result)
		{
			// Runs after execute has finished and publishes its results into the track's state.
			syntenyElements = result.Elements;
			elementsTree = result.Tree;
			layerCount = result.LayerCount;
			ArrangeLanes(result.Elements, result.LayerCount);
			(Parent as Plate)?.Invalidate();
			(Parent as Plate)?.DistributeTracks(true);
			DrawingControl?.Update();
			// The executor is dropped after its first completion, and Dispose and AfterPlateClosed
			// check it for null.
			createElementsExecutor = null;
			// This must be set before ReadjustSyntenyElements, because that method skips work
			// until elements exist.
			elementsCreated = true;
			ReadjustSyntenyElements();
			Invalidate();
			IsReady = true;
		}

		#endregion

		public override IEnumerable<ICrsMenuItem> GetMenuItems(Point mouseScreenPoint)
		{
			var itemsBuf = new List<ICrsMenuItem>();
			IList<ICrsMenuItem> baseItems = (base.GetMenuItems(mouseScreenPoint).CastList<ICrsMenuItem>()) ?? new List<ICrsMenuItem>();
			itemsBuf.AddRange(baseItems);

			var elementUnder = ElementUnderMouse;
			if (elementUnder != null)
			{
				// Offered only while an element is under the mouse. The element is captured now,
				// so the action uses the ribbon that was hovered when the menu opened.
				itemsBuf.Add(new QualaraMenuItem("Connector properties...", "Ribbon Connectors", (s, e) => {
					IMapItem fromMap = Model?.MapModel?.MapItem;
					TrackConnectorDetailsForm.ShowForm(DrawingControl as MapStage, elementUnder.Model, fromMap, null);
				}, 0));
			}
			if (!string.IsNullOrEmpty(Model.TrackInfo.Label))
			{
				if (Model.TrackInfo.TrackId.HasValue)
				{
					// The delete item appears only for labelled tracks whose TrackId is present
					// but not valid.
					if (!Model.TrackInfo.TrackId.Value.IsValid)
					{
						itemsBuf.Add(new QualaraMenuItem("Delete all external file connectors...", "Ribbon Connectors", (s, e) => {
							ShowDeleteForm();
						}, 0));
					}
				}
			}

			return itemsBuf;
		}

		private void ShowDeleteForm()
		{

		}

		private void ShowSynteny(SyntenyElement syntenyElement)
		{
			if (syntenyElement == null || syntenyElement.FromSpan.IsEmpty)
			{
				return;
			}

			MapStage mapStage = DrawingControl as MapStage;
			if (mapStage == null)
			{
				return;
			}
			Cursor.Current = Cursors.WaitCursor;

			// Opens the target map with the ToSpan selected and a zoom around it. LandingPix keeps
			// the element's current screen Y, and its X is left as NaN.
			mapStage.ShowMap(
				new ShowMapInfo(new MapItem() { MapId = syntenyElement.ToMapId }) {
					SuppressAutoArrange = true,
					ZoomRegion = GetZoomRegion(syntenyElement),
					SelectRegion = new IntervalD(syntenyElement.ToSpan.Start, syntenyElement.ToSpan.End),
					ForceShowSynteny = true,
					LandingPix = new PointF(float.NaN, syntenyElement.ScreenRect.Y),
				});
			MainForm.MainFormInstance.EnableRibbonsVisibility();
			Cursor.Current = Cursors.Arrow;
		}

		private IntervalD GetZoomRegion(SyntenyElement syntenyElement)
		{
			var start = syntenyElement.FromSpan.Start;
			var end = syntenyElement.FromSpan.End;
			if (Math.Abs(end - start) < double.Epsilon)
			{
				end += 1; // is needed to avoid NaN value in later calculations
			}
			var y1 = FromModelToScreenY((float)start);
			// Screen pixels per model unit along this track. The absolute value keeps it positive
			// when the track is inverted.
			var scale = Math.Abs((FromModelToScreenY((float)end) - y1) / (end - start));
			// Height/scale is the model length this track shows. The part not taken by ToSpan is
			// split into thirds, and one third pads each side. For example, height 600 at scale 2
			// shows 300 units; with ToSpan length 60 the pad is (300-60)/3 = 80.
			var newRange = (Height / scale - syntenyElement.ToSpan.Length) / 3;
			return new IntervalD(syntenyElement.ToSpan.Start - newRange, syntenyElement.ToSpan.End + newRange);
		}

		public override bool RefineHighRes(Plate parentPlate)
		{
			if (parentPlate != null)
			{
				createElementsExecutor.DisplayName = "Creating elements for " + parentPlate + ", " + Name;
			}
			// Starts background creation from the current scale, the map's minimum coordinate and
			// the ribbon lists. The results arrive later through createElements_complete, so this
			// method always returns false.
			createElementsExecutor.Execute(new CreateElementsArgs() {
				LogicalScaleY = logicalScaleY,
				MinCoord = Model.MapModel.MinCoord,
				Syntenys = SyntenyModel.Syntenys
			}, false, MainForm.MapStage);
			return false;
		}

		#region rendering

		protected override void RenderContents(PaintEventArgs args)
		{
			if (ScrollBar.DrawingControl != null)
			{
				AdjustThumbPosition();
			}
			Rectangle bounds = ScreenRect;
			if (!args.ClipRectangle.IntersectsWith(bounds))
			{
				return;
			}
			isRenderingSyntenys = false;
			var g = args.Graphics;
			using (g.TemporarilySwitchTo(SmoothingMode.None))
			{
				if (SyntenyModel.IsLoaded)
				{
					if (elementsCreated && syntenyElements.Count == 0)
					{
						RenderNoDataLabel(g, backgroundColor);
					}
					else
					{
						// The tree is queried again only when the track rectangle has changed
						// since the last render.
						if (elementsCreated && !Equals(lastScreenRect, bounds))
						{
							lastScreenRect = bounds;
							elementsOnScreen.Clear();

							// The visible part is clamped to the drawing control, from 0 to
							// Bounds.Bottom. Min and Max handle inverted tracks, where yt can
							// exceed yb.
							var yt = FromScreenToModelY(Math.Max(0, ScreenRect.Top));
							var yb = FromScreenToModelY(Math.Min(DrawingControl.Bounds.Bottom, ScreenRect.Bottom));
							if (elementsTree != null)
							{
								elementsOnScreen = elementsTree.Query(Math.Min(yt, yb), Math.Max(yt, yb)).CastList<SyntenyElement>();
							}
						}
						// This is where an IsInverted change is applied to the elements.
						if (syntenysInverted != IsInverted)
						{
							InvertSyntenyElements();
						}


						var colorSet = (DrawingControl as MapStage)?.MarkerColorSet;
						using (var assets = colorSet?.BorrowAssets())
						{
							RenderSyntenys(args, colorSet, assets);
						}
						// Hit testing is enabled only after elements have been drawn. The no-data
						// path and the not-loaded path leave it false.
						isRenderingSyntenys = true;
					}
				}
				else
				{
					g.FillConstructionRectangle(ScreenRect);
				}
				if (Model.IsHighlighted)
				{
					g.FillRectangle(Globals.BrushTrackHighlight, ExpandedScreenRect);
				}
			}
			RenderLabel(g, backgroundColor);
		}

		public override void RenderSelectedRegions(PlatePaintRequest e)
		{
			Point parentPoint = ScreenRect.Location;
			ColorSetGdi colorSet = (DrawingControl as MapStage)?.MarkerColorSet;
			using (IDisposable assets = colorSet?.BorrowAssets())
			{
				foreach (SyntenyElement element in SelectedItems)
				{
					// Scale and offset are pushed here as well, so selected elements draw at the
					// current position even if they were not readjusted.
					element.SetParentScaleY(ParentScaleY * ScaleY);
					element.SetParentOffset(parentPoint);
					RenderElement(e, element, colorSet, assets);
				}
			}
		}

		private void RenderElement(PaintEventArgs e, SyntenyElement element, ColorSetGdi colorSet, IDisposable assets)
		{
			// FromSpan ends are truncated to whole model units before the screen conversion.
			int top = (int)FromModelToScreenY((int)element.FromSpan.Start);
			int bot = (int)FromModelToScreenY((int)element.FromSpan.End);
			// A span that maps to zero pixels is stretched by one pixel away from the top, in the
			// direction the inversion sets, so it stays visible.
			if (top == bot)
			{
				if (IsInverted)
				{
					bot--;
				}
				else
				{
					bot++;
				}
			}
			element.TopY = Math.Min(top, bot);
			element.BotY = Math.Max(top, bot);
			// An element with no color set uses the shared default brush. Other colors come from
			// the borrowed color-set assets.
			var brush = element.Color.IsEmpty ? SyntenyElement.DEFAULT_BRUSH :
				colorSet.GetSolidBrush(assets, element.Color);
			element.Render(e, brush, pointBuffer);
		}

		private void InvertSyntenyElements()
		{
			foreach (SyntenyElement element in syntenyElements)
			{
				// Each element is flipped within the track height, and then the flag records the
				// new state.
				element.Invert(Height);
			}
			syntenysInverted = IsInverted;
		}

		protected override void InvertElements()
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void RenderSyntenyElements(PaintEventArgs args, ColorSetGdi colorSet, IDisposable assets)
		{
			if (elementsOnScreen == null)
			{
				return;
			}
			foreach (SyntenyElement element in elementsOnScreen)
			{
				RenderElement(args, element, colorSet, assets);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void RenderSyntenys(PaintEventArgs args, ColorSetGdi colorSet, IDisposable assets)
		{
			// The whole track area is painted with the background first, so elements draw over the
			// translucent white.
			args.Graphics.FillRectangle(BackBrush ?? Brushes.White, ExpandedScreenRect.SafeRectV());
			RenderSyntenyElements(args, colorSet, assets);
		}

		#endregion

		public override void Dispose()
		{
			// The executor may already be null after completion.
			new IDisposable[] { createElementsExecutor }
				.Where(d => d != null)
				.ForEach(it => it.Dispose());
			base.Dispose();
		}

		private void MapDataProviderMapDataReady(object sender, EventArgs e)
		{
			// The balloon is redrawn only while an element is hovered, because only then can new
			// map data change what it shows.
			if (ElementUnderMouse == null)
			{
				return;
			}
			(DrawingControl as StageControl)?.RedrawBalloon();
		}

		public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
		{
			return CreateBalloon(null, mouseLocation, balloon);
		}

		public Balloon CreateBalloon(SyntenyElement element, Point mouseLocation, Balloon balloon = null) => base.CreateBalloon(mouseLocation, balloon);

		public bool IsSyntenyHit(Point p, out SyntenyElement syntenyHit, HitTypes hitType)
		{
			syntenyHit = null;
			if (!isRenderingSyntenys)
			{
				return false;
			}
			// Only clicks and mouse-overs can pick a ribbon. Other hit types skip ribbon lookup.
			if (((HitTypes.LeftClick | HitTypes.RightClick | HitTypes.DoubleClick | HitTypes.MouseOver) & hitType) <= 0)
			{
				return false;
			}
			if (syntenyElements.Count <= 0)
			{
				return false;
			}
			// The tree narrows the candidates to elements whose model span covers the pointer's Y.
			// The first one that passes an exact IsHit is returned.
			var hits = elementsTree.Query(FromScreenToModelY(p.Y));
			foreach (SyntenyElement item in hits)
			{
				if (item.IsHit(p))
				{
					syntenyHit = item;
					return true;
				}
			}
			return false;
		}

		public override bool IsChildHit(Point p, ChildHitArgs args)
		{
			if (ReactsTo(args.HitType))
			{
				if (IsHit(p))
				{
					// A hit on an element reports that element as the child. Any other hit inside
					// the track reports the track itself.
					if (IsSyntenyHit(p, out var s, args.HitType))
					{
						args.HitChild = s;
						return true;
					}
					args.HitChild = this;
					return true;
				}
			}
			return false;
		}

		public override void BeforeAddedToPlate(Plate parent)
		{
			Name = Model.Name;
		}

		protected internal override void AfterPlateClosed(Plate parentPlate)
		{
			// Cancelling lets a running build return early with an empty result. Unsubscribing
			// stops map-data events from reaching a closed track.
			createElementsExecutor?.Cancel();
			SyntenyModel.SyntenyMapDataProvider.MapDataReady -= MapDataProviderMapDataReady;
		}

		public override bool ContainsPoint(Point p) => base.ContainsPoint(p);

		public override void SetParentOffset(PointF offset)
		{
			// Elements are readjusted only when the offset actually changes.
			if (!Equals(parentOffset, offset))
			{
				base.SetParentOffset(offset);
				ReadjustSyntenyElements();
			}
		}

		public override RectangleF RectInParent
		{
			get { return base.RectInParent; }
			set
			{
				base.RectInParent = value;
				ReadjustSyntenyElements();
			}
		}

		public override PointF Location
		{
			get { return base.Location; }
			set
			{
				base.Location = value;
				ReadjustSyntenyElements();
			}
		}

		public override float X
		{
			get { return base.X; }
			set
			{
				base.X = value;
				ReadjustSyntenyElements();
			}
		}

		public override float Y
		{
			get { return base.Y; }
			set
			{
				base.Y = value;
				ReadjustSyntenyElements();
			}
		}

		private bool elementPositionsDirty;
		public override bool IsVisible
		{
			get { return base.IsVisible; }
			set
			{
				if (base.IsVisible == value)
				{
					return;
				}
				base.IsVisible = value;
				// Positions that were skipped while the track was hidden are applied once, when it
				// becomes visible again.
				if (value && elementPositionsDirty)
				{
					ReadjustSyntenyElements();
					elementPositionsDirty = false;
				}
			}
		}

		private void ReadjustSyntenyElements()
		{
			// While hidden, the work is only marked as pending; the IsVisible setter catches up
			// later.
			if (!IsVisible)
			{
				elementPositionsDirty = true;
				return;
			}
			if (elementsCreated && syntenyElements.Count > 0)
			{
				Point parentPoint = ScreenRect.Location;
				// Elements get the combined parent and own Y scale and the track's screen origin,
				// so their ScreenRect follows the track.
				var scaleY = ParentScaleY * ScaleY;
				foreach (SyntenyElement element in syntenyElements)
				{
					element.SetParentScaleY(scaleY);
					element.SetParentOffset(parentPoint);
				}
			}
		}

		/// <summary>
		/// Snapshot of the values the worker needs, so the background build does not read track
		/// fields.
		/// </summary>
		private struct CreateElementsArgs
		{
			public IEnumerable<TrackRibbonList> Syntenys;
			public double LogicalScaleY;
			public double MinCoord;

			public float FromModelToLocalY(double modelY)
			{
				// For example, MinCoord 100, scale 0.5 and modelY 300 give (300-100)*0.5 = 100
				// pixels.
				return (float)((modelY - MinCoord) * LogicalScaleY);
			}
		}

		/// <summary>
		/// LayerCount is the number of lanes the packing used. A cancelled run carries null
		/// elements and a null tree.
		/// </summary>
		private struct CreateElementsResult
		{
			public readonly IList<SyntenyElement> Elements;
			public readonly int LayerCount;
			public readonly IRangeTree<double, SyntenyElement> Tree;

			public CreateElementsResult(IList<SyntenyElement> elements, int layerCount, IRangeTree<double, SyntenyElement> tree)
			{
				Elements = elements;
				this.LayerCount = layerCount;
				this.Tree = tree;
			}
		}
		#endregion
	}
}
