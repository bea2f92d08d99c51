/*
 * Draws one interval marker on a track as a bar, with an optional name label joined to it by a
 * connector line. It also handles hit tests, highlighting, selection, status text, balloons and a
 * details form for that marker. Selection is kept on the model, while the label is a child
 * element. Whenever this element's position or vertical scale changes, it pushes its screen
 * location and combined scale to the label, so the label stays aligned. Render is empty, so all
 * drawing goes through RenderMarker.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using NorveRel.CommonModels;
using Qualara.Common;
using Qualara.GUI;
using LandaNor.EngineLib;
using LandaNor.Balloon;
using JetBrains.Annotations;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks;
using Garvanor.Forms;

namespace Garvanor.Elements
{
	/// <summary>
	/// Genetic map marker model (sub)class.
	/// </summary>
	public class MarkerElement : SimpleChildElement<GenericBpTrack>, IHighlightable, IComparable<MarkerElement>, ILabelElement, IBalloonEnabled, ITrackFeature
	{
		public const int MARKER_WIDTH = 10;

		/// <summary>
		/// Marker model.
		/// </summary>
		[NotNull]
		public MarkerIntervalModel Model { get; private set; }

		/// <summary>
		/// Marker's name.
		/// </summary>
		public readonly LabelElement Label;

		/// <summary>
		/// Label display flag.
		/// </summary>
		/// <remarks>
		/// Track may contain much more markers than it can fit labels on the screen. Therefore, many of them 
		/// might be displayed without labels. ShowLabel has no effect if there is no Label in the marker instance.
		/// </remarks>
		public bool ShowLabel = true;

		public override bool IsSelected
		{
			// Selection is stored on the model, so any other holder of the same model object sees
			// the same state.
			get { return Model.Selected; }
			set { Model.Selected = value; }
		}

		/// <summary>
		/// Optimized: Screen Y of label's center.
		/// </summary>
		public float LabelLocalScreenTop
		{
			// Label centre in screen units: (marker Y + label Y) scaled by ParentScaleY, plus half
			// the unscaled label height. For example, Y=10, Label.Y=5, scale 2 and height 12 give
			// 30+6=36. Without a label it returns 0.
			get { return Label != null ? (Y + Label.Y) * ParentScaleY + Label.Height / 2f : 0; }
			set
			{
				if (Label != null)
				{
					// Inverse of the getter: a value of 36 with scale 2, Y=10 and height 12 gives
					// 18-10-3=5 for Label.Y.
					Label.Y = value / ParentScaleY - Y - Label.Height / 2f / ParentScaleY;
				}
			}
		}

		public override bool IsStickyHighlighted
		{
			get { return base.IsStickyHighlighted; }
			set
			{
				base.IsStickyHighlighted = value;
				if (Label != null)
				{
					// Sticky highlight is mirrored to the label so both stay in the same highlight
					// state.
					Label.IsStickyHighlighted = value;
				}
			}
		}

		public MarkerElement(RectangleF rect, MarkerIntervalModel model, bool showLabel, BaseElement parent)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			Model = model;
			ShowLabel = showLabel;
			RectInParent = rect;
			IsHighlightAllowed = true;
			
			// add label (first, so DrawingControl is properly set).
			if (!string.IsNullOrEmpty(model.Name))
			{
				// A label exists only when the model has a non-empty name; otherwise Label stays
				// null and ShowLabel has no effect.
				Label = new LabelElement(model.Name, rect.Height / 2f) { Parent = this };
				Label.LeftClick += (s, e) => ShowMarkerDetails();
				// The drawing control is looked up from the constructor argument because Parent is
				// assigned only on the next line.
				Label.DrawingControl = FindDrawingControl(parent);
			}
			Parent = parent;
		}

		public override String Name
		{
			get { return Model.Name; }
			// Writes are ignored; the name always comes from the model.
			set { }
		}

		public override Brush HighlightBrush
		{
			get { return parentHost.HighlightBrush; }
			// Writes are ignored; the brush always comes from the parent host.
			set { }
		}

		/// <summary>
		/// Optimized: Set offset to this and the child elements, if any.
		/// </summary>
		public override void SetParentOffset(PointF offset)
		{
			// The label offset is recomputed only on a real change, using this marker's precise
			// screen location as the label's offset.
			if (parentOffset != offset)
			{
				parentOffset = offset;
				if (Label != null)
				{
					var r = PrecisionScreenRect;
					Label.SetParentOffset(r.Location);
				}
			}
		}

		public override void SetParentScaleY(float newValue)
		{
			// A small tolerance avoids repropagating on float noise; the label gets this element's
			// ScaleY multiplied by the parent's scale.
			if (Math.Abs(ParentScaleY - newValue) > 0.000001f)
			{
				ParentScaleY = newValue;
				if (Label != null)
				{
					Label.SetParentScaleY(ScaleY * ParentScaleY);
				}
			}
		}

		public override RectangleF RectInParent
		{
			get { return _rectInParent; }
			set
			{
				// Unlike the X, Y and Location setters, this one repositions the label even when
				// the rectangle is unchanged.
				base.RectInParent = value;
				var r = PrecisionScreenRect;
				if (Label != null)
				{
					Label.SetParentOffset(r.Location);
				}
			}
		}

		/// <summary>
		/// Optimized: Set offset to this and the child elements, if any.
		/// </summary>
		public override float X
		{
			get { return _rectInParent.X; }
			set
			{
				// Only a change larger than the tolerance moves the label.
				if (Math.Abs(_rectInParent.X - value) > 0.000001f)
				{
					_rectInParent.X = value;
					if (Label != null)
					{
						var r = ScreenRect;
						Label.SetParentOffset(r.Location);
					}
				}
			}
		}
		/// <summary>
		/// Optimized: Set offset to this and the child elements, if any.
		/// </summary>
		public override float Y
		{
			get { return _rectInParent.Y; }
			set
			{
				if (Math.Abs(_rectInParent.Y - value) > 0.000001f)
				{
					_rectInParent.Y = value;
					if (Label != null)
					{
						var r = PrecisionScreenRect;
						Label.SetParentOffset(r.Location);
					}
				}
			}
		}

		/// <summary>
		/// Optimized: Set offset to this and the child elements, if any.
		/// </summary>
		public override PointF Location
		{
			get { return _rectInParent.Location; }
			set
			{
				if (_rectInParent.Location != value)
				{
					_rectInParent.Location = value;
					if (Label != null)
					{
						var r = PrecisionScreenRect;
						Label.SetParentOffset(r.Location);
					}
				}
			}
		}

		public void SetStatusText()
		{
			// Status text is shown only when the parent is a Track, whose map supplies the
			// distance unit. With no label, the name part is empty.
			if (Parent is Track track)
				MainForm.SetStatusText(GetStatusText(Label?.Name, Model.Start, Model.End, track.Model.MapModel.MapItem.DistanceUnit));
		}

		public static string GetStatusText(string name, double startPos, double endPos, string distanceUnit)
		{
			return $"{name} location: {ModelUtils.GetLocationText(startPos, endPos, distanceUnit)}";
		}

		public override bool ContainsPoint(Point p)
		{
			return GraphicsExtension.PixelWiderRectangle(ScreenRect).Contains(p);
		}

		public override bool IsChildHit(Point p, ChildHitArgs args)
		{
			// The label is tested before the bar, so where they overlap a hit goes to the label.
			if (!IsVisible) { return false; }

			if (Label != null && Label.ReactsTo(args.HitType) && Label.IsHit(p))
			{
				args.HitChild = Label;
				return true;
			}

			if (ReactsTo(args.HitType) && ContainsPoint(p))
			{
				args.HitChild = this;
				return true;
			}
            return false;
		}

		/// <summary>
		/// Optimized: renders the marker bar, pixel-aligned, and the connector to its label.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int RenderMarker(PaintEventArgs args, Pen customPen, Brush customBrush, Brush labelBrush)
		{
			var g = args.Graphics;
			var sr = this.ScreenRect.SafeRectV();
			var pen = customPen ?? parentHost.PenElementEdge;
			// +light highlight.
			GuiGraphicsExtensions.RenderMarkerBar(g, sr, customBrush ?? CurrentBrush, pen, customBrush ?? HighlightBrush, base.IsHighlighted || IsStickyHighlighted, IsSelected);
			// close up 1px items
			if (sr.Height <= 1)
			{
				// A bar at most one pixel tall gets an extra horizontal line along its top edge.
				g.DrawLine(pen, sr.X, sr.Y, sr.Right, sr.Y);
			}
			// label connector
			if (Label != null && ShowLabel)
			{
				var lsr = Label.ScreenRect;
				var psr = Parent.ScreenRect;
				// The connector and label are drawn only when the label's top lies between 7 px
				// above the parent's top and the parent's bottom; otherwise neither appears.
				if (lsr.Y >= psr.Top - 7 && lsr.Y < psr.Bottom)
				{
					// The line runs from the bar's right edge at mid-height to the label's left
					// edge, one pixel below half the font height.
					g.DrawLine(customPen ?? GetLinePen(), sr.Right, (sr.Top + sr.Bottom) / 2, lsr.X, (int)(lsr.Y + LabelElement.FontHeight / 2f + 1));
					// Label selection is synced from the model on every render before the label
					// draws itself.
					Label.IsSelected = IsSelected;
					Label.Render(args, labelBrush);
				}
			}
			// Returns the bar's integer screen Y.
			return sr.Y;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Pen GetLinePen()
		{
			// Highlight takes precedence over selection when choosing the connector pen.
			if (base.IsHighlighted || IsStickyHighlighted)
			{
				return Globals.MARKER_LINE_PEN_HIGHLIGHTED;
			}
			if (IsSelected)
			{
				return Globals.MARKER_LINE_PEN_SELECTED;
			}
			return Globals.MARKER_LINE_PEN;
		}

		public override void Render(PaintEventArgs args)
		{
		}

		public override void Highlight()
		{
			if (Label != null)
			{
				Label.Highlight();
			}
			base.Highlight();
		}

		public override void UnHighlight()
		{
			if (Label != null)
			{
				Label.UnHighlight();
			}
			base.UnHighlight();
		}

		public int CompareTo(MarkerElement other)
		{
			// Markers order by model start position only; equal starts compare as equal.
			return Model.Start.CompareTo(other.Model.Start);
		}

		public float LabelPosition
		{
			get { return LabelLocalScreenTop; }
			set { LabelLocalScreenTop = value; }
		}

		public void ResetLabel()
		{
			Label.Y = 0;
		}

		public bool HasLabel =>Label != null;

		/// <summary>
		/// Opens marker details form.
		/// </summary>
		public void ShowMarkerDetails()
		{
			// Details open only on a MapStage. The parent chain is walked up to the nearest Plate
			// for the map id, and the method returns silently if there is none.
			if (!(DrawingControl is Controls.MapStage stage)) { return; }

			AbstractBaseElement p = Parent;
			Plate mapPlate = null;
			while (p != null)
			{
				if (p is Plate) { mapPlate = p as Plate; break; }
				p = p.Parent;
			}
			if (mapPlate == null) { return; }

			// set cursor
			var tmp = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			// Only the map id and distance unit are filled in the MapItem passed to the form.
			MarkerDetailsForm.ShowForm(new MarkerDetails(Model) { MapId = mapPlate.Model.MapId }, new MapItem
			{
				MapId = mapPlate.Model.MapId,
				MapSet = new MapSetItem()
				{
					DistanceUnit = Maps.ToString(mapPlate.Model.DistanceUnitType)
				}
			}, stage, stage, null, null);
			Cursor.Current = tmp;
		}

		public LandaNor.Balloon.Balloon CreateBalloon(Point mouseLocation, LandaNor.Balloon.Balloon balloon = null)
		{
			// A balloon is made only when the parent is a Track with a model; creation is
			// delegated to that model.
			var track = Parent as Track;
			if (track == null || track.Model == null)
			{
				return null;
			}
			var info = new GenericBpBalloonDto
			{
				Title = track.Name,
				Label = Label?.Name,
				Interval = Model,
			};
			return track.Model.CreateBalloon(mouseLocation, info, balloon);
		}

		public override void RaiseLeftClicks(object sender, MouseEventArgs args)
		{
			LeftClick?.Invoke(sender, args);
		}
		public event MouseEventHandler LeftClick;

		/// <summary>
		/// Interval of this marker.
		/// </summary>
		public IntervalD Span => new IntervalD(Model.Start, Model.End);

		/// <summary>
		/// This uses the model name directly, so it is set even when no label element was created.
		/// </summary>
		string ITrackFeature.Label => Model.Name;
	}
}
