/*
 * Abstract base for one collapsible track panel drawn inside a CollapseContainerControl. The
 * constructor reads the saved collapsed state and the supported display modes, builds the optional
 * icon overlay, the scaling overlay and a CollapsePanelHeightController, then hooks the panel's
 * own mouse events and the model's load events. Height and scale properties forward to the height
 * controller, whose PropertiesChanged event repaints the panel unless a local flag suppresses it.
 * The container calls Render, MouseIsOver, MouseClicked and friends with container coordinates;
 * the panel shifts these by GetMargin into panel-local coordinates before raising its own events,
 * which the hooked handlers turn into element highlighting and clicks. The Busy flag follows the
 * model's load events, and WhenElementsCreated queues callbacks until Busy becomes false.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.CommonModels;
using TorleNex.Menu;
using LandaNor.Balloon;
using JetBrains.Annotations;
using Garvanor.Controls.Collapse.Overlay;
using Garvanor.Elements;
using Garvanor.Elements.Collapse;
using Garvanor.IoC;
using Garvanor.Tracks;
using Garvanor.UserSettings;
using EventArgs = System.EventArgs;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using PaintEventArgs = System.Windows.Forms.PaintEventArgs;


namespace Garvanor.Controls.Collapse
{
	/// <summary>
	/// Subclasses supply RenderContents and the sequence handlers, and may carry
	/// SupportedDisplayModesAttribute and HasOverlayAttribute, which are read by reflection on the
	/// runtime type.
	/// </summary>
	public abstract class CollapsePanel : IHasBusyRange, IBalloonEnabled, ICrsContextMenuProvider, IDisposable
	{
		/// <summary>
		/// Passed as both ShelfTopOffset and MinShelfTopOffset in the constructor's first
		/// height-controller update.
		/// </summary>
		protected const int DEFAULT_SHELF_TOP_OFFSET = 5;

		/// <summary>
		/// Height returned by CurrentHeight while the panel is collapsed.
		/// </summary>
		protected const int COLLAPSED_H = 25;
		/// <summary>
		/// Initial expanded PanelHeight given to the height controller.
		/// </summary>
		private const int DEFAULT_H = 50;
		protected const int BACKGROUND_ALPHA = 180;
		public const int LEFT_PADDING = 14;
		/// <summary>
		/// Static, so every panel shares this pen for the outline of the left grip polygon.
		/// </summary>
		public static Pen GripOutPen = new Pen(Color.FromArgb(60, 60, 60));

		/// <summary>
		/// Stays null unless the type carries a HasOverlay attribute set to true; every use checks
		/// for null.
		/// </summary>
		private readonly IconOverlay iconOverlay;
		private readonly PanelScalingOverlay panelScalingOverlay;

		private bool initialized;
		public string Name;
		public int Width;
		/// <summary>
		/// Combined with panelScalingEnabled in CheckDoScale; the controller only sees scaling as
		/// on when both are true.
		/// </summary>
		private bool doScale;
		/// <summary>
		/// The X and Y setters copy these into collapseButton.ParentOffset so the button moves with
		/// the panel.
		/// </summary>
		private int _x;
		private int _y;
		public CollapseContainerControl ParentContainer;
		private readonly CollapseButton collapseButton;
		private bool _isCollapsed;

		/// <summary>
		/// List of supported display modes. Note that this only reflects the display mode
		/// list on the collapse panel. If that panel is a model-holding panel, the model
		/// owns the display mode, and can change independently of this list.
		/// </summary>
		private IEnumerable<DisplayMode> displayModes;
		protected DisplayMode _displayMode;
		/// <summary>
		/// Vertical span for which gradientBrush was last built; Render rebuilds the brush only
		/// when this changes.
		/// </summary>
		private Interval gradientInterval;
		private Brush gradientBrush;
		private string _labelText;
		public ColBaseElement ElementUnderMouse;
		public TrackModel Model;
		/// <summary>
		/// A read-only list with one entry, default(DisplayMode), used when the type has no
		/// SupportedDisplayModes attribute.
		/// </summary>
		protected static readonly IEnumerable<DisplayMode> DEFAULT_DISPLAY_MODES = new List<DisplayMode> { default(DisplayMode) }.AsReadOnly();
		private bool busy;
		/// <summary>
		/// Elements of this panel; hit tests take the first match in this list's enumeration order.
		/// </summary>
		protected readonly ColZOrderList zList = new ColZOrderList();
		public const string STR_FILTERED = "Filtered";

		/// <summary>
		/// Serializes the Busy setter so the state change and BusyStateHandler run as one step.
		/// </summary>
		private readonly object busyLock = new object();
		private readonly CollapsePanelHeightController heightController;
		/// <summary>
		/// While false, HeightController_PropertiesChanged skips Invalidate; UpdateHeight and
		/// AdjustSize clear it around their own controller updates.
		/// </summary>
		private bool handleHeightControllerChanges = true;
		private bool panelScalingOverlayVisible;
		private bool panelScalingEnabled;
		/// <summary>
		/// Multicast delegate of callbacks queued by WhenElementsCreated while the panel is busy.
		/// </summary>
		private Action elementsCreated;

		public abstract void RenderContents(ColPanelPaintRequest e);

		public abstract void SequenceChangedHandler(object sender, EventArgs e);

		public abstract void SeqRangeChangedHandler(object sender, EventArgs e);

		protected CollapsePanel(TrackModel model, CollapseContainerControl parentContainer)
		{
			// Resolved first because the IsCollapsed assignment below reads and writes user
			// settings.
			UserSettingsManager = Hades.Get<UserSettingsManager>();
			this.busy = false;
			this.Model = model;
			ElementUnderMouse = null;
			this.CollapsedHeight = COLLAPSED_H;
			// _isCollapsed starts false, so a false result changes nothing; a true result saves
			// the state and calls CollapseChanged, which skips Rearrange here because
			// ParentContainer is assigned only on the next line.
			IsCollapsed = Model?.MapModel?.MapItem != null && UserSettingsManager.IsPanelCollapsed(Model.MapModel.MapItem, Model.Name);
			ParentContainer = parentContainer;

			// The first read caches the modes; the panel starts in the first listed mode, or the
			// default value if the list is empty.
			var modes = SupportedDisplayModes;
			if (modes != null)
			{
				this._displayMode = modes.FirstOrDefault();
			}

			if (Model != null)
			{
				model.DisplayModeChanged += model_DisplayModeChanged;
			}

			// If a track panel has an overlay, prepare it.
			int height = 0;  

			if (hasOverlay)
			{
				iconOverlay = new IconOverlay(this, modes);
				height = iconOverlay.MinDisplayRect.Height;
			}
			heightController = new CollapsePanelHeightController(this);
			panelScalingEnabled = true;
			panelScalingOverlay = new PanelScalingOverlay(this);
			height += panelScalingOverlay.DirtyRectangle.Height;
			// This first update runs before PropertiesChanged is subscribed on the next line, so
			// it does not call Invalidate.
			heightController.Update(new CollapsePanelHeightController.HeightControllerProperties { ShelfTopOffset = DEFAULT_SHELF_TOP_OFFSET,  MinShelfTopOffset = DEFAULT_SHELF_TOP_OFFSET, MinPanelHeight = height, PanelHeight = DEFAULT_H });
			heightController.PropertiesChanged += HeightController_PropertiesChanged;
			IsVisible = true;
			collapseButton = new CollapseButton();
			collapseButton.X = 1;
			collapseButton.Y = 1;
			collapseButton.Parent = this;
			// Both hook methods are virtual and are called from this constructor, so subclass
			// overrides run before the subclass constructor body.
			HookMouseEvents();
			HookLoadedNucRangeChangeEvents();
		}

		/// <summary>
		/// Lets subclasses change height-controller settings; the resulting PropertiesChanged
		/// repaints the panel unless suppression is on.
		/// </summary>
		protected void UpdatePanelHeights(CollapsePanelHeightController.HeightControllerProperties properties)
		{
			heightController.Update(properties);
		}

		private void HeightController_PropertiesChanged(object sender, System.EventArgs e)
		{
			// Skipped while UpdateHeight or AdjustSize are changing the controller themselves.
			if (!handleHeightControllerChanges) return;
			Invalidate();
		}

		#region Properties and Fields

		#region Object Position, Size, and Tracking

		#region Vertical Positioning, Heights, and Scaling Related

		/// <summary>
		/// Shelf, padding and scale properties below keep no local state; each reads and writes the
		/// height controller.
		/// </summary>
		public int ShelfPitch
		{
			get { return heightController.ShelfPitch; }
			set { heightController.ShelfPitch = value; }
		}

		public int ShelfTopOffset
		{
			get => heightController.ShelfTopPadding;
			set => heightController.ShelfTopPadding = value;
		}


		public int BottomPadding
		{
			get => heightController.BottomPadding;
			set => heightController.BottomPadding = value;
		}

		public int ElementHeight => heightController.ElementHeight;

		public int LeftPadding => LEFT_PADDING;

		public bool Initialized
		{
			get { return initialized; }
		}

		/// <summary>
		/// Base version only marks the panel initialized and reports false.
		/// </summary>
		public virtual bool Init([CanBeNull] TrackModel tModel)
		{
			initialized = true;
			return false;
		}

		public float ScaleY
		{
			get { return heightController.Scale; }
			set { heightController.Scale = value; }
		}

		public float MinScaleY
		{
			get { return heightController.MinScale; }
			set { heightController.MinScale = value; }
		}

		public float MaxScaleY
		{
			get { return heightController.MaxScale; }
			set { heightController.MaxScale = value; }
		}

		public int CollapsedHeight { get; protected internal set; }
		public virtual bool CanExpand { get { return true; } }

		public int ExpandedHeight
		{
			get { return heightController.PanelHeight; }
			// Ignored when CanExpand is false; otherwise the controller's UpdateHeight decides the
			// stored height.
			protected internal set { if (CanExpand) heightController.UpdateHeight(value); }
		}

		public virtual int MinHeight
		{
			get => heightController.MinPanelHeight;
			set => heightController.MinPanelHeight = value;
		}

		public int? MaxHeight => heightController.MaxPanelHeight;

		public bool DoScale
		{
			get { return doScale; }
			set
			{
				doScale = value;
				// Pushes the combined DoScale and panelScalingEnabled value to the controller.
				this.CheckDoScale();
			}
		}

		public int CurrentHeight
		{
			get
			{
				// For example a collapsed panel reports 25 whatever its expanded height is.
				return IsCollapsed ? CollapsedHeight : ExpandedHeight;
			}
		}

		public int X
		{
			get { return this._x; }
			set
			{
				this._x = value;
				collapseButton.ParentOffset.X = value;
			}
		}

		public int Y
		{
			get { return this._y; }
			set
			{
				_y = value;
				collapseButton.ParentOffset.Y = value;
			}
		}

		public int Bottom { get { return Y + CurrentHeight; } }

		/// <summary>
		/// Width to the right of the 14-pixel grip strip.
		/// </summary>
		public int InnerWidth { get { return Width - LeftPadding; } }

		#endregion

		protected Interval SeqRange { get { return ParentContainer.SeqRange; } }
		protected Interval SelectedRegion { get { return ParentContainer.SelectedSpan; } }

		#endregion

		public bool IsCollapsed 
		{ 
			get { return this._isCollapsed; } 
			set
			{
				// Runs this only when the state has changed.
				if (value != this._isCollapsed)
				{
					this._isCollapsed = value;
					if (Model?.MapModel?.MapItem != null)
					{
						UserSettingsManager.SetPanelCollapsedState(Model.MapModel.MapItem, Model.Name, value);
					}
					this.CollapseChanged();
				}
			}

		}

		public virtual bool IsStrandAgnostic
		{
			get
			{
				return false;
			}
		}

		public Rectangle ScreenRect
		{
			// Two pixels taller than CurrentHeight; IsHit, IsBottomHit, Render and GetMargin all
			// build on this rectangle.
			get { return new Rectangle(X, Y, Width, CurrentHeight + 2); }
		}

		#region Display Mode and Model Information

		/// <summary>
		/// Queries for the supported display modes of this panel
		/// </summary>
		/// <returns> List of supported display modes.</returns>
		public IEnumerable<DisplayMode> SupportedDisplayModes
		{
			get
			{
				// Computed once per instance and cached; an attribute on the runtime type
				// overrides the one-entry default list.
				if (displayModes == null)
				{
					var attr = ReflectionUtils.GetFirstAttribute<SupportedDisplayModesAttribute>(GetType());
					if (attr != null)
					{
						displayModes = attr.Modes;
					}
					else displayModes = DEFAULT_DISPLAY_MODES;
				}
				return displayModes;
			}
		}

		/// <summary>
		/// Display mode for this panel.
		/// </summary>
		public virtual DisplayMode DisplayMode
		{
			// A model, when present, owns the mode; the setter then writes to the model and relies
			// on its DisplayModeChanged event to reach OnDisplayModeChanged.
			get { return Model?.DisplayMode ?? _displayMode; }

			set
			{
				if (Model != null)
				{
					Model.DisplayMode = value;
				}
				else if (_displayMode != value)
				{
					_displayMode = value;
					OnDisplayModeChanged();
				}
			}
		}
		#endregion

		#region Selection and Highlighting

		/// <summary>
		/// Whether the panel is visible (enabled)
		/// </summary>
		public bool IsVisible { get; set; }

		public bool IsHighlighted
		{
			get { return collapseButton.IsHighlighted; }
			set { collapseButton.IsHighlighted = value; }
		}

		public Brush BackgroundBrush { get; set; }
		#endregion

		#region Text and Name Plate

		public string LabelText
		{
			get
			{
				// An empty label falls back to Name and stores it, so later reads return that
				// stored value.
				if (string.IsNullOrEmpty(_labelText))
				{
					LabelText = this.Name;
				}
				return _labelText;
			}
			set { _labelText = value; }
		}
		#endregion

		#endregion

		#region Events

		public event MouseEventHandler MouseOver;

		public event MouseEventHandler MouseOut;

		public event CollapseMouseEventHandler MouseClick;

		public event KeyEventHandler KeyUp;
		public UserSettingsManager UserSettingsManager { get; set; }

		#endregion

		#region Attributes

		/// <summary>
		/// Looks up the attribute on every read; the constructor uses it once to decide whether to
		/// build the icon overlay.
		/// </summary>
		private bool hasOverlay
		{
			get
			{

				var attr = ReflectionUtils.GetFirstAttribute<HasOverlayAttribute>(GetType());
				return attr != null && attr.HasOverlay;
			}
		}
		#endregion

		/// <summary>
		/// Enables or disables user interaction with this track.
		/// </summary>
		public bool Busy
		{
			get { return busy; }
			// BusyStateHandler, and with it the elementsCreated callbacks, runs while busyLock is
			// held. Callbacks are removed before running, so each one fires only once.
			set
			{
				// Returning early on an unchanged value means BusyStateHandler runs only on
				// true-to-false or false-to-true transitions.
				lock (busyLock)
				{
					if (busy == value) return; // no change
					busy = value;
					BusyStateHandler(value);
				}
			}
		}

		protected Color BackgroundColor
		{
			get
			{
				// Filtered models get the filtered color, all others white.
				return Model is {IsFiltered: true}
					? Globals.FILTERED_COLOR
					: Color.White;
			}
		}

		public bool IsPanelScalingOverlayHighlighted => panelScalingOverlay.IsHighlighted;
		public bool PanelScalingOverlayVisible
		{
			get => panelScalingOverlayVisible;
			set
			{
				// The overlay is shown only when both this flag and PanelScalingEnabled are true.
				panelScalingOverlayVisible = value; 
				CheckShowPanelScalingOverlay();
			}
				 
		}

		public bool PanelScalingEnabled
		{
			get => panelScalingEnabled;
			set
			{
				// Both the overlay visibility and the controller's scaling flag depend on this
				// value, so both are rechecked.
				panelScalingEnabled = value;
				CheckShowPanelScalingOverlay();
				CheckDoScale();
			}
		}

		private void CheckDoScale()
		{
			heightController.DoScale = DoScale && panelScalingEnabled;
		}

		private void CheckShowPanelScalingOverlay()
		{
			panelScalingOverlay.Visible = panelScalingOverlayVisible && panelScalingEnabled;
		}

		private void model_DisplayModeChanged(object sender, EventArgs eventArgs)
		{
			OnDisplayModeChanged();
		}

		/// <summary>
		/// These four methods forward to the height controller; any property change repaints
		/// through PropertiesChanged.
		/// </summary>
		public void ResizeToBestFit()
		{
			heightController.ResizeToBestFit();
		}

		public void IncrementScaleAndSize(float increment)
		{
			heightController.IncrementScaleAndSize(increment);
		}

		public void MaximizePanelScaleAndHeight()
		{
			heightController.MaximizePanelScaleAndHeight();
		}

		public void MinimizePanelScaleAndHeight()
		{
			heightController.MinimizePanelScaleAndHeight();
		}
		
		public bool IsHit(Point p)
		{
			return ScreenRect.Contains(p);
		}

		/// <summary>
		/// Returns true if the given point is over the overlay.
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		public bool IsOverlayHit(Point p)
		{
			// Hits count only while the overlay exists and is on.
			if (iconOverlay == null) return false;
			if (iconOverlay.IsOn == false) return false;
			// Convert the point to a coordinate relative to the Panel
			var margin = GetMargin();
			// Container to panel-local: with the panel at X=0, Y=100 the margin is (15,100), so
			// container point (40,130) becomes (25,30).
			p.Offset(-margin.X, -margin.Y);
			return iconOverlay.IsHit(p);
		}
		/// <summary>
		/// Returns true if the given point is over the overlay.
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		public bool IsPanelScalingOverlayHit(Point p)
		{
			// A hidden scaling overlay never reports a hit.
			if (!panelScalingOverlay.Visible) return false;
			// Convert the point to a coordinate relative to the Panel
			var margin = GetMargin();
			p.Offset(-margin.X, -margin.Y);
			return panelScalingOverlay.IsHit(p);
		}


		public bool IsNamePlateHit(Point p)
		{
			if (iconOverlay == null) return false;
			if (iconOverlay.IsOn == false) return false;
			var margin = GetMargin();
			p.Offset(-margin.X, -margin.Y);
			return iconOverlay.IsNamePlateHit(p);
		}

		public bool IsBottomHit(Point p, int bottomH = 5)
		{
			// A strip bottomH high centred on ScreenRect.Bottom: with the default 5 it starts 2
			// pixels above the bottom edge and reaches 3 below.
			return new Rectangle(ScreenRect.X, ScreenRect.Bottom - (bottomH / 2), ScreenRect.Width, bottomH).Contains(p);
		}

		public virtual void UnhighlightElements()
		{
			collapseButton.IsHighlighted = false;
			Invalidate();
		}

		public void Invalidate()
		{
			// Rectangle in panel-local coordinates; the overload below moves it into container
			// coordinates.
			Invalidate(new Rectangle(0, 0, Width, this.CurrentHeight));
		}

		/// <summary>
		/// Invalidates the specified screen area
		/// </summary>
		/// <param name="r"></param>
		protected internal void Invalidate(Rectangle r)
		{
			// Callers pass panel-local rectangles; adding the margin places them in the container,
			// and nothing happens without a container.
			r.Offset(GetMargin());
			ParentContainer?.Invalidate(r);
		}

		/// <summary>
		/// Renders this panel to the specified canvas
		/// </summary>
		/// <param name="e"></param>
		public virtual void Render(ColPanelPaintRequest e)
		{
			// Nothing is drawn for a zero-height panel or one outside the clip area.
			if (CurrentHeight < 1 || !e.ClipRectangle.IntersectsWith(ScreenRect))
				return;

			var gr = e.Graphics;
			var sr = ScreenRect;

			// Render background
			if (BackgroundBrush != null) 
				gr.FillRectangle(BackgroundBrush, sr);   // Fill in the background

			// fill grip fill
			// if the gradient brush hasn't been created yet or has needs remaking for the current height, remake it
			var gradientRange = new Interval(Y, Y + CurrentHeight);
			// Rebuilding only when Y or height changes keeps the gradient aligned with the panel's
			// current top and bottom.
			if (gradientInterval != gradientRange)
			{
				gradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new Point(0, this.Y), new Point(0, this.Y + CurrentHeight), Color.Gray, Color.LightGray);
				gradientInterval = gradientRange;
			}
			// Five points outline the left grip strip, LeftPadding wide, with its bottom-left
			// corner cut by 5 pixels.
			Point[] topLeftGrip = new Point[]
			{
				new Point(sr.X, sr.Y),
				new Point(sr.X + LeftPadding, sr.Y),
				new Point(sr.X + LeftPadding, sr.Y + CurrentHeight),
				new Point(sr.X + 5, sr.Y + CurrentHeight),
				new Point(sr.X, sr.Y + CurrentHeight - 5)
			};
			gr.FillPolygon(gradientBrush, topLeftGrip);
			gr.DrawPolygon(GripOutPen, topLeftGrip);

			// paint the collapse button
			collapseButton.Render(e);

			// paint bumpy parts of grip
			for (int i = sr.Y + 9 + 1; i < sr.Bottom - 3; i += 5)
			{
				int left = sr.X + 3;
				gr.DrawLine(Pens.DimGray, left, i + 1, left + 5, i + 1);
				gr.DrawLine(Pens.LightGray, left - 1, i, left + 5 - 1, i);
			}

			// fill in the track level element fill (on the right)
			if (IsHighlighted)
			{
				using (var trackHighlightFill = new SolidBrush(Color.FromArgb(100, 255, 255, 100)))
				{
					gr.FillRectangle(trackHighlightFill, new Rectangle(sr.X + LEFT_PADDING, sr.Y, this.InnerWidth, CurrentHeight));
				}
			}

			// paint outline of track
			gr.DrawRectangle(Pens.LightGray, sr.X + LeftPadding + 1, sr.Y, InnerWidth - 1, CurrentHeight - 1);


			// The following sets a clipping region on the display area inside
			// of the panel, so that elements do not get drawn over the panel's
			// border or elements' names from other tracks.
			var margin = GetMargin(sr);
			// Clip height is CurrentHeight - 1 so contents stay above the outline's bottom edge.
			gr.SetClip(new Rectangle(margin.X, sr.Y, InnerWidth, CurrentHeight - 1));
			// Move the origin to the outer top left corner of the panel within its container control.
			using (gr.TemporarirlyTranslateTo(margin.X, sr.Y))
			{
				// The hairline X is moved into panel-local coordinates before any contents draw
				// with it.
				e.HairLinePoint = new Point(e.HairLinePoint.X - margin.X, 0);

				// Order decides stacking: contents, busy range, hairline, scaling overlay, then
				// the icon overlay on top.
				RenderContents(e);
				RenderBusyRange(e);
				RenderHairLine(e);
				panelScalingOverlay.Render(e);
				// Render our overlay
				RenderIconOverlay(e);
			}
			gr.ResetClip();

		}

		public virtual bool UpdateHeight(int newH)
		{
			// Returns false when collapsed, not expandable, or already at the clamped height; with
			// MinHeight 30 and MaxHeight 200, a request of 10 becomes 30 and one of 250 becomes
			// 200.
			if (IsCollapsed || !CanExpand) return false;
			if (newH < MinHeight) newH = MinHeight;
			if (MaxHeight != null && newH > MaxHeight.Value) newH = MaxHeight.Value;

			if (ExpandedHeight == newH) return false;
			// Suppression keeps this change from invalidating the panel through
			// HeightController_PropertiesChanged.
			handleHeightControllerChanges = false;
			ExpandedHeight = newH;
			handleHeightControllerChanges = true;
			return true;
		}

		protected virtual void RenderHairLine(ColPanelPaintRequest e)
		{
			// Drawn in panel-local coordinates, spanning the full current height.
			e.Graphics.DrawLine(e.HairPen, e.HairLinePoint.X, 0, e.HairLinePoint.X, CurrentHeight);
		}

		public void RenderIconOverlay(ColPanelPaintRequest e)
		{
			if (iconOverlay != null && iconOverlay.IsOn)
			{
				iconOverlay.Render(e);
			}
		}

		public virtual Point GetMargin(Rectangle? sr = null)
		{
			if (sr == null) sr = this.ScreenRect;
			// Top-left of the inner display area in container coordinates: a panel at X=0, Y=100
			// gives (15,100).
			return new Point(sr.Value.X + LeftPadding + 1, sr.Value.Y);
		}

		protected virtual void BusyStateHandler(bool busy)
		{
			// Tells the container which model's panel changed busy state.
			if (ParentContainer != null)
				ParentContainer.SetTrackPanelBusy(Model, busy);

			// Only the transition to not busy runs the queued callbacks, and it runs them while
			// busyLock is still held by the Busy setter.
			if (!busy && elementsCreated != null)
			{
				var callbacks = this.elementsCreated;
				this.elementsCreated = null;
				callbacks();
			}
		}

		/// <summary>
		/// Action toDo is performed when the flag changes
		/// </summary>
		/// <param name="toDo"></param>
		public virtual void WhenElementsCreated(Action toDo)
		{
			// When not busy the action runs at once on the calling thread; otherwise it waits for
			// Busy to become false.
			if (!this.Busy)
			{
				toDo();
				return;
			}
			this.elementsCreated += toDo;
		}

		/// <summary>
		/// This overload draws through the container; the request overload below, called from
		/// Render, draws nothing in the base class.
		/// </summary>
		public virtual void RenderBusyRange(Graphics g, Interval busyRange)
		{
			if (ParentContainer != null) ParentContainer.RenderBusyRange(g, this, busyRange);
		}

		public virtual void RenderBusyRange(ColPanelPaintRequest e)
		{
		}

		/// <summary>
		/// Returning false means this panel draws no custom selection or zoom region.
		/// </summary>
		public virtual bool RenderCustomSelection(PaintEventArgs e)
		{
			return false;
		}

		public virtual bool RenderCustomZoomRegion(PaintEventArgs e)
		{
			return false;
		}

		#region Non-Rendering Methods

		// transform GLOBAL screen coordinate point (relative to window) to panel-specific screen coordinates - only valid inside track panel Render methods
		protected internal int UnTranslateScreenPoint(int coordPix)
		{
			// Subtracts the same X offset as GetMargin, X + LeftPadding + 1.
			return coordPix - (X + LeftPadding + 1);
		}

		protected virtual void CollapseChanged()
		{
			// Rearranging lets the container reposition panels for the new height.
			if (ParentContainer != null)
				ParentContainer.Rearrange();
		}

		public bool IsCollapseButtonHit(Point p)
		{
			return collapseButton.IsHit(p);
		}

		public virtual void MouseDown(MouseEventArgs e)
		{
			// Records whether the press started on the scaling overlay.
			panelScalingOverlay.MouseDown = IsPanelScalingOverlayHit(e.Location);
			// While the scaling overlay is highlighted any element highlight is dropped and the
			// panel repainted.
			if (panelScalingOverlay.IsHighlighted && RemoveElementHighlight())
			{
				Invalidate();
			}
		}

		public virtual void MouseUp(MouseEventArgs e)
		{
			panelScalingOverlay.MouseDown = false;
		}

		public virtual void MouseIsOver(MouseEventArgs e)
		{
			var location = e.Location;

			// The collapse button's highlight is updated first and repaints only on a change.
			if (collapseButton.IsHit(location))
			{
				collapseButton.IsHighlighted = true;
				Invalidate();
			}
			else if (collapseButton.IsHighlighted == true)
			{
				collapseButton.IsHighlighted = false;
				Invalidate();
			}
			// Check overlay.
			var margin = GetMargin();
			// Over the icon overlay the container tracks the highlighted icon; elsewhere the
			// highlight is cleared and element hover may run.
			if (iconOverlay != null && iconOverlay.IsOn && IsOverlayHit(location))
			{
				ParentContainer.HighlightedIcon = iconOverlay.HighlightIcon(new Point(e.X - margin.X, e.Y - margin.Y));
				Invalidate(iconOverlay.DirtyRect);
			}
			else
			{
				ParentContainer.HighlightedIcon = null;
				// Element hover is suppressed while scaling is on or the scaling overlay is
				// highlighted; that highlight still reflects the previous move, since the hover
				// flag is updated only at the end.
				if (MouseOver != null && !DoScale && !panelScalingOverlay.IsHighlighted)
				{
					// Handlers receive panel-local coordinates.
					var newE = new MouseEventArgs(e.Button, e.Clicks, e.X - margin.X, e.Y - margin.Y, e.Delta);
					MouseOver(this, newE);
				}
			}
			panelScalingOverlay.MouseOver = IsPanelScalingOverlayHit(location);
		}

		public void OnMouseOut(MouseEventArgs e)
		{
			panelScalingOverlay.MouseOver = false;
			// The arguments pass through unchanged, in container coordinates.
			var handler = MouseOut;
			if (handler != null) handler(this, e);

			if (iconOverlay != null)
				Invalidate(iconOverlay.DirtyRect);
		}

		internal void MouseClicked(MouseEventArgs e)
		{
			var location = e.Location;

			// check collapse button first
			if (collapseButton.IsHit(location))
			{
				IsCollapsed = !IsCollapsed;
				// Only the button area is repainted here; the IsCollapsed setter already triggers
				// Rearrange.
				ParentContainer.Invalidate(this.collapseButton.ScreenRect);
			}
			else if (iconOverlay != null && IsOverlayHit(location))
			{
				if (ParentContainer.HighlightedIcon != null)
					ParentContainer.HighlightedIcon.MouseClicked();
			}
			// Do not process element click if the scaling overlay is highlighted
			else if (panelScalingOverlay.IsHighlighted || DoScale)
			{
				return;
			}
			else
			{
				var margin = GetMargin();
				var handler = MouseClick;
				if (handler != null)
				{
					// Carries panel-local coordinates plus the original location; clicks and delta
					// are passed as 0.
					handler(this, new CollapseMouseEventArgs(
						e.Button,
						0,
						location.X - margin.X,
						location.Y - margin.Y,
						0,
						e.Location));
				}
			}
		}

		internal void OnKeyUp(KeyEventArgs e)
		{
			var handler = KeyUp;
			if (handler != null) handler(this, e);
		}

		#endregion

		public virtual void SizeChanged()
		{
			// Each element recomputes its position from its model after a size change.
			foreach (var info in zList.Cast<ColBaseElement>())
			{
				info.AdjustPositionsFromModel();
			}
		}

		public int FromModelToScreen(int nucPos)
		{
			// Example: NucOffset 100, PixPerNucUnzoomed 2, Zoom 1.5, ScrollOffsetX 10 and nucPos
			// 120 give (20*2*1.5)+10 = 70, truncated to int.
			return (int)((nucPos - ParentContainer.NucOffset) *
				ParentContainer.PixPerNucUnzoomed * ParentContainer.Zoom + ParentContainer.ScrollOffsetX);
		}

		public int FromScreenToModel(int x)
		{
			// Subtracts ScreenRect.X + 14, which equals LEFT_PADDING and is one pixel less than
			// the margin used by GetMargin.
			int localX = this.ScreenRect.X + 14;
			return ParentContainer.FromLocalXtoModel(x - localX);
		}

		protected internal virtual Rectangle? GetDirtyRectangle(int leftHairLineX, int rightHairLineX, Interval verticalScreenBounds)
		{
			// Null means the base panel reports no partial dirty area for hairline moves.
			return null;
		}

		protected virtual void RenderName(Graphics g)
		{
			if (!string.IsNullOrEmpty(Name))
			{
				g.DrawString(Name, Globals.FontRuler, Globals.GRAY_BRUSH, 0, 0);
			}
		}

		protected virtual void OnDisplayModeChanged()
		{
			// The base ArrangeElements reports one level, so the default result sizes the panel
			// for a single level.
			var arrangeResult = ArrangeElements();
			AdjustSize(arrangeResult);
		}

		protected virtual ArrangeElementsResult ArrangeElements(IEnumerable<IStackableElement> elements, DisplayMode mode, int start, int pitch)
		{
			var result = false;
			// A fresh distributor is chosen from the current DisplayMode.
			var distributor = this.GetElementDistributor();
			// An unsupported mode arranges nothing and reports one level with height start +
			// pitch.
			if (distributor == null) return new ArrangeElementsResult(false, start, start + pitch, 1);

			result = distributor.ArrangeElements(elements, start, pitch, out var displayHeight);
			// One pitch is added to the distributor's height: start 5, pitch 12 and a reported 36
			// give DisplayHeight 48.
			displayHeight += pitch;
			return new ArrangeElementsResult(result, start, displayHeight, distributor.NLevels);
		}

		protected virtual ArrangeElementsResult ArrangeElements()
		{
			// Base result: nothing arranged, padding and height 1, one level.
			return new ArrangeElementsResult(false, 1, 1, 1);
		}

		protected virtual void AdjustSize(ArrangeElementsResult result)
		{
			// Suppression stops the level update and resize from repainting through
			// PropertiesChanged; the container's Rearrange follows instead.
			handleHeightControllerChanges = false;
			heightController.Update(new CollapsePanelHeightController.HeightControllerProperties { MaxNumberOfLevels = result.NumberOfLevels});
			heightController.ResizeToBestFit(); 
			ParentContainer?.Rearrange();
			handleHeightControllerChanges = true;
		}

		protected IElementDistributor GetElementDistributor()
		{
			// Each call returns a new distributor; modes without a case return null.
			switch (DisplayMode)
			{
				case DisplayMode.STACKED:
					return new StackedElementDistributor();
				case DisplayMode.STACKED_STAGGERED:
					return new StaggeredElementDistributor();
				case DisplayMode.FLAT:
					return new FlatElementDistributor();
				default:
					return null;
			}
		}

		#region Mouse hover and click handling

		/// <summary>
		///  Hit tests element under precise mouse location.
		/// </summary>
		/// <returns>the element under the mouse, if any</returns>
		protected virtual T FindElementUnderMouse<T>(Point mouseLocation) where T : ColBaseElement
		{
			// Returns the first element of type T in zList order whose hit test passes, or null.
			return zList.OfType<T>().FirstOrDefault(e => e.IsHit(mouseLocation));
		}

		protected virtual bool HighlightElementUnderMouse<T>(Point mouseLocation, out T foundElement) where T : ColBaseElement
		{
			foundElement = FindElementUnderMouse<T>(mouseLocation);
			// No change, including both null, returns false and leaves highlight, cursor and
			// status text untouched.
			if (ElementUnderMouse == foundElement)
			{
				return false;
			}

			// update(clear) flyweight and background(?) state
			if (ElementUnderMouse != null)
			{
				ElementUnderMouse.IsHighlighted = false;
				ElementUnderMouse.Invalidate();
			}

			ElementUnderMouse = foundElement;

			if (foundElement == null)
			{
				// Leaving all elements restores the default cursor and clears the status text.
				ParentContainer.Cursor = ParentContainer.ContainerDefaultCursor;
				ParentContainer.SetStatusText(null);
			}
			else
			{
				ParentContainer.Cursor = ParentContainer.ClickCursor;
				foundElement.IsHighlighted = true;
				foundElement.Invalidate();
			}
			// True means the element under the mouse changed.
			return true;
		}

		protected virtual bool RemoveElementHighlight()
		{
			// Returns true only when an element was highlighted and has now been cleared.
			if (ElementUnderMouse != null)
			{
				// update(clear) flyweight and background(?) state
				ElementUnderMouse.Invalidate();
				ElementUnderMouse.IsHighlighted = false;
				ElementUnderMouse = null;
				ParentContainer.Cursor = ParentContainer.ContainerDefaultCursor;
				return true;
			}
			return false;
		}
		#endregion

		#region Busy Range Handling


		protected virtual void HookLoadedNucRangeChangeEvents()
		{
			// Panels without a model get no busy tracking from load events.
			if (Model == null) return;
			Model.LoadedNucRangeChanged += LoadedNucRangeChanged;
			Model.LoadNucRangeCancelled += LoadNucRangeCancelled;
			Model.LoadedNucRangeChanging += LoadedNucRangeChanging;

		}

		protected virtual void UnHookLoadedNucRangeChangeEvents()
		{
			if (Model == null) return;
			Model.LoadedNucRangeChanged -= LoadedNucRangeChanged;
			Model.LoadNucRangeCancelled -= LoadNucRangeCancelled;
			Model.LoadedNucRangeChanging -= LoadedNucRangeChanging;
		}

		protected virtual void LoadNucRangeCancelled(object sender, LoadedNucRangeArgs loadedNucRangeArgs)
		{
			// Busy follows model loads only when the fragments contain this panel's SeqRange:
			// Changing sets it, Changed or Cancelled clears it.
			if (loadedNucRangeArgs.Fragments.Contains(SeqRange)) Busy = false;
		}

		protected virtual void LoadedNucRangeChanged(object sender, LoadedNucRangeArgs loadedNucRangeArgs)
		{
			if (loadedNucRangeArgs.Fragments.Contains(SeqRange)) Busy = false;
		}

		protected virtual void LoadedNucRangeChanging(object sender, LoadedNucRangeArgs loadedNucRangeArgs)
		{
			if (loadedNucRangeArgs.Fragments.Contains(SeqRange)) Busy = true;
		}


		#endregion


		protected virtual void HookMouseEvents()
		{

			// Raised by MouseIsOver with panel-local coordinates.
			MouseOver += (s, e) =>
			{
				ColBaseElement elementUnderMouse;
				// The container and OnElementMouseOver are told only when the element under the
				// mouse changes.
				if (this.HighlightElementUnderMouse<ColBaseElement>(e.Location, out elementUnderMouse))
				{
					ParentContainer.ElementUndermouse = elementUnderMouse;

					this.OnElementMouseOver(e, elementUnderMouse);
				}
			};


			MouseOut += (s, e) =>
			{
				this.RemoveElementHighlight();
				this.OnElementMouseOut(e);
			};

			MouseClick += (s, e) =>
			{
				var element = ElementUnderMouse;
				// With an element, measure mode adds a guide instead of the element click; without
				// one, only measure mode acts.
				if (element != null)
				{
					ParentContainer.DisableClickToHighlight = true;
					// Handling of measurement mode comes before the OnElementClick handler since 
					// we don't want other select behaviors to interfere.
					if (ParentContainer.MeasureFeaturesMode == false)
					{
						OnElementClick(e, element);
					}
					else
					{
						ParentContainer.AddGuide();
					}
				}
				else if (ParentContainer.MeasureFeaturesMode)
				{
					ParentContainer.DisableClickToHighlight = true;
					ParentContainer.AddGuide();
				}
			};
		}

		/// <summary>
		/// Hooks for subclasses; the element passed on hover may be null when the mouse leaves all
		/// elements.
		/// </summary>
		protected virtual void OnElementMouseOver(MouseEventArgs e, [CanBeNull]ColBaseElement element) { }

		protected virtual void OnElementMouseOut(MouseEventArgs e) { }

		protected virtual void OnElementClick(CollapseMouseEventArgs e, [NotNull]ColBaseElement clickedElement) { }

		public void UpdateOverlay(bool toShow)
		{
			if (iconOverlay != null)
			{
				// Repaints only the overlay's dirty area.
				iconOverlay.IsOn = toShow;
				Invalidate(iconOverlay.DirtyRect);
			}
		}

		public void Hide()
		{
			// The container decides how hiding affects layout.
			ParentContainer.ShowHidePanel(this, false);
		}

		public virtual Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
		{
			// Without a model no balloon is made; otherwise the model builds it with the panel
			// name as title.
			return Model == null ? null :
				Model.CreateBalloon(mouseLocation, new BalloonDto { Title = Name }, balloon);
		}

		/// <summary>
		/// Outcome of ArrangeElements; AdjustSize uses only NumberOfLevels.
		/// </summary>
		protected struct ArrangeElementsResult
		{
			public readonly bool Result;
			public readonly int TopPadding;
			public readonly int DisplayHeight;
			public readonly int NumberOfLevels;

			public ArrangeElementsResult(bool result, int topPadding, int displayHeight, int numberOfLevels)
			{
				Result = result;
				TopPadding = topPadding;
				DisplayHeight = displayHeight;
				NumberOfLevels = numberOfLevels;
			}
		}

		public void EnsureUiThread()
		{
			var cont = ParentContainer;
			// A panel not yet in a container passes; otherwise calls from a thread that needs
			// Invoke throw.
			if (cont != null && cont.InvokeRequired)
			{
				throw new InvalidOperationException("Calls to CollapsePanel methods can only be made on the UI thread, unless the panel does not yet belong to any control");
			}
		}

		public virtual void Dispose()
		{
			// Detaches from the model's load and display-mode events and drops any queued
			// callbacks.
			this.UnHookLoadedNucRangeChangeEvents();
			elementsCreated = null;
			if (Model != null)
				Model.DisplayModeChanged -= model_DisplayModeChanged;
		}

		public virtual IEnumerable<ICrsMenuItem> GetMenuItems(System.Drawing.Point mouseScreenPoint)
		{
			if(ParentContainer == null)
				return null;

			// Converts the screen point to container client coordinates and then to a model
			// position.
			var pt = ParentContainer.PointToClient(mouseScreenPoint);
			var intMouseLocus = ParentContainer.FromGlobalXtoModel(pt.X);
			// The selection is passed only when valid, otherwise null.
			return ParentContainer.CrsContextMenu.GetTrackMenuItems(Model, Name, SeqRange.ToIntervalD(), 
				SelectedRegion.IsValid ? SelectedRegion.ToIntervalD() : null, GetElementUnderMouse(), intMouseLocus);
		}

		protected virtual object GetElementUnderMouse()
		{
			// Overridable so subclasses can supply a different object for the menu.
			return ElementUnderMouse;
		}
	}
}
