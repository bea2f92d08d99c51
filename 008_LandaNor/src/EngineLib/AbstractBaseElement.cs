using System;
using System.Drawing;
using System.Windows.Forms;

using Qualara.Common;
using Qualara.GUI;

namespace LandaNor.EngineLib
{
	/// <summary>
	/// Abstract class to serve as ancestor for all elements/Renderers created for the Dynamic Map
	/// </summary>
	public abstract class AbstractBaseElement : IHasScreenRect, System.ComponentModel.ISynchronizeInvoke
	{
		/// <summary>
		/// All boolean state is kept in one byte; each property below sets or clears its own bit.
		/// </summary>
		protected ElementFlags Flags;
		/// <summary>
		/// Reacts to every hit type by default. ReactsTo is true when any requested bit is also set
		/// here.
		/// </summary>
		public HitTypes HitType = HitTypes.AllHits;

		/// <summary>
		/// Static, so one value is shared by every element; SetWheelZoomIncrement replaces it.
		/// </summary>
		public static float WheelZoomIncrement = 1.05f;
		public static float DClickZoomIncrement = 1.10f;

		public const float SHIFT_ZOOM_INCREMENT = 1.005f;
		public const float SHIFT_ZOOM_MULTISTEP_INCREMENT = 1.02f;
		public static bool IsMouseWheelSpeedSensitive = true;
		public const int N_SMOOTHING_ITERATIONS = 5;

		public const int N_CLICKS_FOR_DCLICK = 1000; // msec; the time elapsed between the two clicks to be considered a double click;
		public const int DELTA_UNIT = 30; // unit delta of the mouse on click

		protected PointF parentOffset;
		protected RectangleF _rectInParent;
		/// <summary>
		/// Width and Height ignore changes no larger than this, so float noise raises no
		/// SizeChanged. Setting RectInParent or Location never raises it.
		/// </summary>
		protected const float EPSILON = 1e-06f;
		/// <summary>
		/// Vertical scale of the parent. ScreenRect multiplies Y and height by it, but not X or
		/// width.
		/// </summary>
		public float ParentScaleY;

		/// <summary>
		/// HitType is the input. The element that accepts the hit stores itself in HitChild.
		/// </summary>
		public class ChildHitArgs
		{
			public AbstractBaseElement HitChild { get; set; }
			public bool HandleEvent { get; set; }
			public bool AllChildrenInside { get; set; }
			public HitTypes HitType { get; set; }
			public bool IsNested { get; set; }

			public ChildHitArgs(HitTypes hitType, bool isNested = false, bool allChildrenInside = true)
			{
				AllChildrenInside = allChildrenInside;
				HitType = hitType;
				IsNested = isNested;
				HitChild = null;
				HandleEvent = false;
			}
		}

		[Flags]
		public enum HitTypes : byte
		{
			None = 0,
			LeftClick = 1,
			RightClick = 2,
			MouseOver = 4,
			MouseWheel = 8,
			DoubleClick = 16,
			MouseDown = 32,
			AllHits = 255
		}

		[Flags]
		protected enum ElementFlags : byte
		{
			None = 0,
			IsVisible = 0x01,
			IsInverted = 0x02,
			IsHighlightAllowed = 0x04,
			IsHighlighted = 0x08,
			IsStickyHighlighted = 0x10,
			IsSelected = 0x20,
			CanLimitZoom = 0x40,

			/// <summary>
			/// Mask of both highlight bits. IsAnyHighlighted and CurrentBrush treat a sticky
			/// highlight like a plain one.
			/// </summary>
			IsAnyHighlighted = IsHighlighted | IsStickyHighlighted
		}

		public bool IsHighlightAllowed
		{
			get => (Flags & ElementFlags.IsHighlightAllowed) > 0;
			set
			{
				if (value)
					Flags |= ElementFlags.IsHighlightAllowed;
				else Flags &= ~ElementFlags.IsHighlightAllowed;
			}
		}
		public bool IsHighlighted
		{
			get => (Flags & ElementFlags.IsHighlighted) > 0;
			set
			{
				if (value)
					Flags |= ElementFlags.IsHighlighted;
				else Flags &= ~ElementFlags.IsHighlighted;
			}
		}

		public virtual bool IsStickyHighlighted
		{
			get => (Flags & ElementFlags.IsStickyHighlighted) > 0;
			set
			{
				if (value)
					Flags |= ElementFlags.IsStickyHighlighted;
				else Flags &= ~ElementFlags.IsStickyHighlighted;
			}
		}

		public bool IsAnyHighlighted
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			get => (Flags & ElementFlags.IsAnyHighlighted) > 0;
		}

		public virtual bool IsSelected
		{
			get => (Flags & ElementFlags.IsSelected) > 0;
			set
			{
				if (value)
					Flags |= ElementFlags.IsSelected;
				else Flags &= ~ElementFlags.IsSelected;
			}
		}

		public bool CanLimitZoom
		{
			get => (Flags & ElementFlags.CanLimitZoom) > 0;
			set
			{
				if (value)
					Flags |= ElementFlags.CanLimitZoom;
				else Flags &= ~ElementFlags.CanLimitZoom;
			}
		}

		public abstract string Name { get; set; }

		public abstract Brush BackBrush { get; set; }

		public abstract Brush HighlightBrush { get; set; }

		public abstract Control DrawingControl { get; set; }

		public abstract void Render(PaintEventArgs args);

		public abstract int ZIndex { get; set; }

		public virtual bool IsInverted
		{
			get => (Flags & ElementFlags.IsInverted) > 0;
			set
			{
				if (value)
					Flags |= ElementFlags.IsInverted;
				else Flags &= ~ElementFlags.IsInverted;
			}
		}

		public virtual bool IsVisible
		{
			get => (Flags & ElementFlags.IsVisible) > 0;
			set
			{
				if (value)
					Flags |= ElementFlags.IsVisible;
				else Flags &= ~ElementFlags.IsVisible;
			}
		}

		public virtual bool AlwaysOnTop => false;

		/// <summary>
		/// Element's parent, if any
		/// </summary>
		public virtual AbstractBaseElement Parent { get; set; }

		public virtual Brush CurrentBrush => !IsAnyHighlighted
		? BackBrush
		: HighlightBrush;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public virtual void SetParentOffset(PointF offset)
		{
			parentOffset = offset;
		}

		/// <summary>
		/// Coordinates of the element's rectangle expressed in the parent's space
		/// (the grid's element space for a Row, the Row's space for a DataCell,
		/// the DataCell's space of the CellRenderer for a CellRenderer, etc.)
		/// </summary>
		public virtual RectangleF RectInParent
		{
			get => _rectInParent;
			set => _rectInParent = value;
		}

		/// <summary>
		/// Horizontal location in the parent's space (as RectInParent.X)
		/// </summary>
		public virtual float X
		{
			get => _rectInParent.X;
			set => _rectInParent.X = value;
		}
		/// <summary>
		/// Vertical location in the parent's space (as RectInParent.Y)
		/// </summary>
		public virtual float Y
		{
			get => _rectInParent.Y;
			set => _rectInParent.Y = value;
		}
		/// <summary>
		/// Width in the parent's space (as RectInParent.Width)
		/// </summary>
		public float Width
		{
			get => _rectInParent.Width;
			set
			{
				if (Math.Abs(_rectInParent.Width - value) > EPSILON)
				{
					_rectInParent.Width = value;
					RaiseSizeChanged(this, new EventArgs());
				}
			}
		}
		/// <summary>
		/// Height in the parent's space (as RectInParent.Height)
		/// </summary>
		public float Height
		{
			get => _rectInParent.Height;
			set
			{
				if (Math.Abs(_rectInParent.Height - value) > EPSILON)
				{
					_rectInParent.Height = value;
					RaiseSizeChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Element's origin in the space of its parent (as RectInParent.Location)
		/// </summary>
		public virtual PointF Location
		{
			get => _rectInParent.Location;
			set => _rectInParent.Location = value;
		}

		public event EventHandler SizeChanged;

		/// <summary>
		/// Scale on y axis, applied from this Renderer to its children
		/// </summary>
		public virtual float ScaleY
		{
			// The base element has no scale of its own: it always reads 1 and ignores writes.
			get => 1;
			set { }
		}

		protected virtual void Init()
		{
			Parent = null;
			IsVisible = true;
			ScaleY = 1;
			ParentScaleY = 1;
			IsHighlightAllowed = false;
		}

		protected AbstractBaseElement()
		{
			// Init is virtual and runs from the base constructor, so an override runs before the
			// derived constructor body has run.
			Init();
		}

		protected AbstractBaseElement(RectangleF rectInParent)
		{
			_rectInParent = rectInParent;
			Init();
		}

		/// <summary>
		/// Get the rectangle of the element in this element's parent's parent space
		/// (parent space is RectInParent space)
		/// e.g. a Row has a ScreenRect expressed in its Grid's Space
		///		a DataCell has a ScreenRect expressed in its row's container space
		///		a CellRenderer has a ScreenRect expressed in its datacell's parent space (the row)
		/// </summary>
		public virtual Rectangle ScreenRect
		{
			get
			{
				// Example with no parent: Y 10, height 20, ScaleY 1 and ParentScaleY 2 give Y 20
				// and height 40. Casting to int truncates toward zero. With a parent, parentOffset
				// is added unscaled.
				int height = (int)(RectInParent.Height * ScaleY * ParentScaleY);
				if (Parent == null)
					return new Rectangle((int)RectInParent.X, (int)(RectInParent.Y * ParentScaleY), (int)RectInParent.Width, height);
				else  // we add parent offset to get the screen value
					return new Rectangle((int)(parentOffset.X + RectInParent.Left), (int)(parentOffset.Y + RectInParent.Top * ParentScaleY),
						(int)RectInParent.Width, height);
			}
		}

		/// <summary>
		/// Get the rectangle of the element in this element's parent's parent space
		/// (parent space is RectInParent space), with float precision (i.e. to be used when not rounded to int. pixel values)
		/// </summary>
		public virtual RectangleF PrecisionScreenRect
		{
			get
			{
				if (Parent == null)
				{
					// Same mapping as ScreenRect, without truncation to whole pixels.
					float height = (float)(RectInParent.Height * ScaleY * ParentScaleY);
					return new RectangleF(RectInParent.X, (float)(RectInParent.Y * ParentScaleY), RectInParent.Width, height);
				}
				else  // we add parent offset to get the screen value
				{
					float height = (float)(RectInParent.Height * ScaleY * ParentScaleY);
					return new RectangleF(parentOffset.X + RectInParent.Left, (float)(parentOffset.Y + RectInParent.Top * ParentScaleY),
						(float)RectInParent.Width, height);
				}
			}
		}

		/// <summary>
		/// Get the rectangle on screen where this element is actually visible :
		/// For example a row which is one one side outside a grid is actually visible
		/// in the grid parts viewing it only
		/// </summary>
		public virtual Rectangle VisibleScreenRect => ScreenRect;

		/// <summary>
		/// Performs a hittest on this object and determines whether a child has
		/// been hit
		/// </summary>
		/// <param name="p">The point to test for child hit</param>
		/// <param name="args">A ChildHitArgs structure containing all relevant data</param>
		/// <returns>True if a suitable child was hit, false otherwise</returns>
		public virtual bool IsChildHit(Point p, ChildHitArgs args)
		{
			// The base element has no children, so it reports itself when it is visible, under the
			// point and reacting to the requested hit type.
			if (!IsVisible || !ContainsPoint(p))
				return false;
			else
			{
				if (ReactsTo(args.HitType))
				{
					args.HitChild = this;
					return true;
				}
				else // No child in this element was found
					return false;
			}
		}

		/// <summary>
		/// The search starts at the parent, not the element itself. It returns null when no
		/// ancestor has a control.
		/// </summary>
		public static Control FindDrawingControl(AbstractBaseElement element)
		{
			if (element == null)
				return null;
			var parentElem = element.Parent;
			while (parentElem != null && parentElem.DrawingControl == null)
				parentElem = parentElem.Parent;

			if (parentElem != null)
				return parentElem.DrawingControl;
			else return null;
		}

		public AbstractBaseElement FindParentOfType(Type type)
		{
			var element = Parent;
			while (element != null)
			{
				// Exact type match: an instance of a subclass of type is not returned.
				if (element.GetType() == type)
					return element;

				element = element.Parent;
			}
			return null;
		}

		public virtual bool ContainsPoint(Point p)
		{
			return VisibleScreenRect.Contains(p);
		}
		public virtual bool IsHit(Point p)
		{
			return IsVisible && ContainsPoint(p);
		}

		public bool ReactsTo(HitTypes hitType)
		{
			return ((HitType & hitType) > 0);
		}

		public void RaiseSizeChanged(object sender, EventArgs e)
		{
			// not completely sure about this one but otherwise it will be impossible to resize from inner elements' content
			if (SizeChanged != null)
				SizeChanged(sender, e);
		}

		/// <summary>
		/// Invalidates the old area before moving and the new one after, so both get repainted.
		/// With a parent, the screen point is turned into parent space. The parent's ScreenRect
		/// origin is subtracted, then Y is divided by ParentScaleY, undoing the scaling ScreenRect
		/// applies.
		/// </summary>
		public void MoveTo(PointF screenPoint)
		{
			if (DrawingControl == null)
				DrawingControl = FindDrawingControl(this);

			if (DrawingControl != null)
				Invalidate();
			if (Parent != null)
			{
				Rectangle pr = Parent.ScreenRect;
				Location = new PointF((screenPoint.X - pr.X), (screenPoint.Y - pr.Y) / ParentScaleY);
			}
			else Location = screenPoint;
			if (DrawingControl != null)
				Invalidate();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public virtual void SetParentScaleY(float newValue)
		{
			ParentScaleY = newValue;
		}

		public virtual Rectangle DirtyRectangle
		{
			get
			{
				var rect = ScreenRect;
				// Two pixels of margin on each side: a 100 x 50 rectangle becomes 104 x 54.
				rect.Inflate(2, 2);
				return rect;
			}
		}

		public virtual void CollectAlwaysOnTop(System.Collections.Generic.ICollection<AbstractBaseElement> elements)
		{
		}

		public virtual void Invalidate()
		{
			if (DrawingControl != null)
				DrawingControl.Invalidate(DirtyRectangle);
		}

		public virtual void BringToTop(object sender, MouseEventArgs args)
		{
			// The value does not change; any effect comes from the overriding ZIndex setter.
			ZIndex = ZIndex;
			Invalidate();
		}

		/// <summary>
		/// Triggered when the element has just been highlighted
		/// </summary>
		public virtual void Highlight()
		{
			IsHighlighted = true;
			Invalidate();
		}
		/// <summary>
		/// Triggered when the row has just been unhighlighted
		/// </summary>
		public virtual void UnHighlight()
		{
			IsHighlighted = false;
			Invalidate();
		}

		/// <summary>
		/// Returns the step raised to the fifth power: the initial value followed by four
		/// multiplications. Example: a step of 1.05 gives about 1.276.
		/// </summary>
		protected static float PredictScaleFactor(int delta, float zoomFactor)
		{
			float incr = GetZoomIncrementForDelta(delta, zoomFactor);
			float rect = incr;
			const int iterations = 4;

			for (int i = 0; i < iterations; i++)
				rect *= incr;

			return rect;
		}

		protected static float GetZoomIncrementForDelta(int delta, float zoom)
		{
			float factor;
			// ModifierKeys must match exactly, so Ctrl+Shift gets the plain step. Ctrl adds 0.2 to
			// the given step, and Shift uses the fixed 1.02.
			if (Control.ModifierKeys == Keys.Control)
				factor = zoom + 0.2f;
			else if (Control.ModifierKeys == Keys.Shift)
				factor = SHIFT_ZOOM_MULTISTEP_INCREMENT;
			else
				factor = zoom;

			// A negative delta gives the reciprocal, so one step in and one step out cancel. A
			// delta of zero counts as zooming in.
			return (delta >= 0) ? factor : (1 / factor);
		}

		public static void SetWheelZoomIncrement(int zoomLevel, bool isWheelSpeedSensitive)
		{
			// Example: zoomLevel 3 gives 1.04 when wheel-speed sensitive and 1.05 otherwise.
			WheelZoomIncrement = (isWheelSpeedSensitive ? 1.01f : SHIFT_ZOOM_MULTISTEP_INCREMENT) + 0.01f * zoomLevel;
		}

		public static void SetDClickZoomIncrement(int zoomLevel)
		{
			// Example: zoomLevel 2 gives 1.02 + 0.10 = 1.12.
			DClickZoomIncrement = SHIFT_ZOOM_MULTISTEP_INCREMENT + 0.05f * zoomLevel;
		}


		virtual public void RaiseMouseDown(object sender, MouseEventArgs args) { }
		public virtual void RaiseMouseUp(object sender, MouseEventArgs args) { }
		public virtual void RaiseMouseMoved(object sender, MouseEventArgs args) { }
		public virtual void RaiseMouseWheels(object sender, MouseEventArgs args) { }
		public virtual void RaiseMouseLeaves(object sender, EventArgs args) { }
		public virtual void RaiseMouseEnters(object sender, MouseEventArgs args) { }
		public virtual void RaiseMouseOvers(object sender, MouseEventArgs args) { }
		public virtual void RaiseRightClicks(object sender, MouseEventArgs args) { }
		public virtual void RaiseLeftClicks(object sender, MouseEventArgs args) { }
		public virtual void RaiseElementMoved(object sender, EventArgs args) { }
		public virtual void RaiseDoubleClick(object sender, MouseEventArgs args) { }

		#region ISynchronizedInvoke Members

		/// <summary>
		/// These calls go through DrawingControl. Without one they return null and the delegate
		/// never runs, and InvokeRequired is false.
		/// </summary>
		public object EndInvoke(IAsyncResult result)
		{
			if (DrawingControl != null)
				return DrawingControl.EndInvoke(result);
			else return null;
		}

		public IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			if (DrawingControl != null)
				return DrawingControl.BeginInvoke(method, args);
			else return null;
		}

		public object Invoke(Delegate method, object[] args)
		{
			if (DrawingControl != null)
				return DrawingControl.Invoke(method, args);
			else return null;
		}
		public void Invoke(Action action)
		{
			Invoke(action, ReflectionUtils.EMPTY_ARGS);
		}

		public bool InvokeRequired
		{
			get => DrawingControl != null && DrawingControl.InvokeRequired;
		}

		#endregion
	}
}
