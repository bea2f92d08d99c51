/*
 * Draws one BLAST HSP on a vertical track. The parent track maps its genome span to screen Y, with
 * inverted views taken into account, and stacking moves it along X. Mouse enter, leave and click
 * are forwarded to the parent track for hover status, the hover cursor and hit details. ScreenRect
 * is only valid after UpdateScale has supplied the parent's scale and offset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NorveRel.Plate;
using LandaNor.EngineLib;
using Garvanor.Elements.Collapse;

namespace Garvanor.Elements.Tracks
{
	public class VerticalBlastHspElement : BaseElement, IBlastHspElement, IStackableElement
	{
		public readonly BlastHspBase Hsp;

		public readonly BlastRunTrack ParentTrack;
		public BlastHit Hit { get; private set; }

		#region           **** 1[MAP COORDS] ****

		private readonly Qualara.Common.IntervalD _span;

		public Rectangle CachedScreenRect { get; set; }

		#endregion

		public double PercentIdentity {
			get { return Hsp.PercentIdentity; }
		}

		/// <summary>
		/// Both spans copy the HSP's genome start and end. NucSpan drives screen placement, and
		/// Span is what gets stacked.
		/// </summary>
		public VerticalBlastHspElement(RectangleF rectInParent, BlastHspBase hsp, BlastHit hit, BlastRunTrack parentTrack) :
				base(rectInParent)
		{
			Hsp = hsp;
			Hit = hit;
			ParentTrack = parentTrack;

			_span = new Qualara.Common.IntervalD(hsp.GenomeSpan.Start, hsp.GenomeSpan.End);
			NucSpan = new Qualara.Common.Interval(hsp.GenomeSpan.Start, hsp.GenomeSpan.End);
			IsHighlightAllowed = true;

			MouseEnters += HandleMouseEnter;
			MouseLeaves += HandleMouseLeave;
			LeftClick += HandleClick;
		}

		/// <summary>
		/// Must run before ScreenRect is read, because the Y mapping and the X offset depend on it.
		/// </summary>
		public void UpdateScale(float scale, Rectangle parentScreenRect)
		{
			SetParentScaleY(scale);
			SetParentOffset(parentScreenRect.Location);
		}

		public override Rectangle ScreenRect
		{
			get
			{
				int top, bottom;
				// the span's last base is drawn whole: its bar reaches where the next base begins
				if (!ParentTrack.IsInverted) {
					top = (int)ParentTrack.FromModelToScreenY(NucSpan.Left);
					bottom = (int)ParentTrack.FromModelToScreenY(NucSpan.Right + 1);
				}
				else {
					top = (int)ParentTrack.FromModelToScreenY(NucSpan.Right + 1);
					bottom = (int)ParentTrack.FromModelToScreenY(NucSpan.Left);
				}
				// When the view is inverted, the ends are swapped so top stays above bottom. For
				// example, Left 100 and Right 109 span from the Y of 100 to the Y of 110. The +1
				// counts both edge pixels.
				return new Rectangle((int)(parentOffset.X+RectInParent.Left), top,
						(int)RectInParent.Width, bottom - top + 1);
			}
		}

		public override bool ContainsPoint(Point p)
		{
			// Prefers the rectangle cached by the last render pass and falls back to computing it
			// live. All edges count as inside.
			var r = CachedScreenRect.IsEmpty ? ScreenRect : CachedScreenRect;
			return p.X >= r.X && p.Y >= r.Y && p.X <= r.Right && p.Y <= r.Bottom;
		}

		public Qualara.Common.IntervalD Span
		{
			get { return _span; }
		}

		public Qualara.Common.Interval NucSpan { get; private set; }

		/// <summary>
		/// On a vertical track, the stacking axis is horizontal, so the stack position is stored in
		/// X.
		/// </summary>
		public int StackedCoordinate
		{
			get { return (int)X; }
			set { X = value; }
		}

		public short Level2 { get; set; }

		public bool IsDir
		{
			get { return _span.IsDir; }
		}

		/// <summary>
		/// Updates the parent's hover state and shows a hand cursor while the mouse is over the
		/// element.
		/// </summary>
		private void HandleMouseEnter(object sender, MouseEventArgs e)
		{
			IsHighlighted = true;
			ParentTrack.UpdateCurrentHit(Hit, Hsp);
			if (DrawingControl != null) {
				DrawingControl.Cursor = Cursors.Hand;
			}
		}

		private void HandleMouseLeave(object sender, EventArgs e)
		{
			IsHighlighted = false;
			ParentTrack.ClearCurrentHit(Hit);
			if (DrawingControl != null) {
				DrawingControl.Cursor = Cursors.Default;
			}
		}

		private void HandleClick(object sender, MouseEventArgs e)
		{
			ParentTrack.ShowHitDetails(Hit, Hsp);
		}

		#region	**** IBlastHspElement ****

		bool IBlastHspElement.IsHighlighted
		{
			get { return IsHighlighted; }
			set { IsHighlighted = value; }
		}

		#endregion
	}


}
