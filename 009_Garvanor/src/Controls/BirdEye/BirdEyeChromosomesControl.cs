/*
 * Lays out chromosome maps as equal-width columns and draws them, with their names and a ruler, on
 * one shared vertical scale. Everything that changes the maps, the size or the paddings goes
 * through ResizeMaps, which sets rulerStart and scaleY; ModelToScreenY, ScreenToModelY, the ruler
 * and hit testing all use those two values. Mouse clicks either go to a feature inside a column or
 * change the selection. As an IExternalMapView, the control takes updates from an
 * ExternalMapMatchController on the UI thread and sends selection changes back to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using DevExpress.XtraEditors;

namespace Garvanor.Controls.BirdEye
{
	/// <summary>
	/// Shows chromosomes side by side as columns on one vertical scale, with a ruler on the left
	/// and each map's name above its column. The columns share the width between MIN_CHROM_W and
	/// MAX_CHROM_W; when they don't fit, the control scrolls sideways. Clicking a column selects
	/// it (Ctrl adds to the selection when MultiSelect is on); clicking a feature inside a column
	/// hands the click to the chromosome.
	/// </summary>
	[Description("Displays a list of chromosomes")]
	public class BirdEyeChromosomesControl : XtraScrollableControl, IExternalMapView
	{
		/// <summary>
		/// LEFT_PADDING reserves the strip for the ruler, which DrawRuler paints white before
		/// drawing so that columns scrolled under it are hidden.
		/// </summary>
		private const int LEFT_PADDING = 40;
		private const int RULER_X = 10;
		private const int RIGHT_PADDING = 20;
		private const int TOP_PADDING = 25;
		private const int BOTTOM_PADDING = 15;
		private const int MIN_CHROM_W = 30;
		private const int MAX_CHROM_W = 85;
		private const int PITCH_Y = 20;
		/// <summary>
		/// A click counts as hitting a feature within this many pixels above or below it;
		/// MapRangeAt converts that band to model units.
		/// </summary>
		private const int HIT_TOLERANCE_Y = 2;

		private readonly List<BirdEyeChromosome> chromosomes = new List<BirdEyeChromosome>();
		private readonly TransparentSpinnerOverlay spinner;
		private ExternalMapMatchController controller;
		private BirdEyeChromosome chromosomeUnderMouse;
		private int topPadding = TOP_PADDING;
		private int bottomPadding = BOTTOM_PADDING;
		/// <summary>
		/// rulerStart and rulerEnd span all maps, and scaleY is pixels per model unit; scaleY is
		/// never left at zero, so ScreenToModelY can always divide by it.
		/// </summary>
		private double rulerStart;
		private double rulerEnd;
		private double scaleY = 1;

		[Description("Fires when maps are selected or de-selected by the user.")]
		public event EventHandler SelectionChanged;

		public BirdEyeChromosomesControl()
		{
			// Double buffering avoids flicker when the whole surface is repainted, and
			// ResizeRedraw repaints on every resize.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			BackColor = Color.White;
			AutoScroll = true;
			MultiSelect = true;
			DisplayChromosomeHighlight = true;
			spinner = new TransparentSpinnerOverlay(this) { AutoCenter = true, Visible = false };
		}

		[Description("If false, allows only a single map to be selected.")]
		[DefaultValue(true)]
		public bool MultiSelect { get; set; }

		[Description("If true, highlights the map under the mouse.")]
		[DefaultValue(false)]
		public bool TrackMouseHighlight { get; set; }

		[Description("If false, selected maps are not drawn highlighted.")]
		[DefaultValue(true)]
		public bool DisplayChromosomeHighlight { get; set; }

		[DefaultValue(false)]
		public bool SpinnerVisible
		{
			get => spinner.Visible;
			set => spinner.Visible = value;
		}

		[DefaultValue(TOP_PADDING)]
		public int TopPadding
		{
			get => topPadding;
			set { topPadding = value; ResizeMaps(); }
		}

		[DefaultValue(BOTTOM_PADDING)]
		public int BottomPadding
		{
			get => bottomPadding;
			set { bottomPadding = value; ResizeMaps(); }
		}

		/// <summary>All the maps, in display order; a new list on each call.</summary>
		[Browsable(false)]
		public IList<BirdEyeChromosome> AllMaps => chromosomes.ToList();

		[Browsable(false)]
		public IList<BirdEyeChromosome> SelectedMaps => chromosomes.Where(c => c.IsSelected).ToList();

		/// <summary>The part of the content that is on screen, in content coordinates.</summary>
		[Browsable(false)]
		public Rectangle VisibleScreenRect => new Rectangle(-AutoScrollPosition.X, -AutoScrollPosition.Y, ClientSize.Width, ClientSize.Height);

		/// <summary>Replaces the maps shown; the old ones are disposed.</summary>
		public void DisplayChromosomes(IEnumerable<BirdEyeChromosome> newChromosomes)
		{
			// A null sequence or null entries are dropped. Maps that are passed in again are kept
			// rather than disposed, and only maps that are no longer shown are disposed.
			var incoming = newChromosomes?.Where(c => c != null).ToList() ?? new List<BirdEyeChromosome>();
			foreach (var old in chromosomes.Where(c => !incoming.Contains(c)))
			{
				old.Dispose();
			}
			chromosomes.Clear();
			chromosomes.AddRange(incoming);
			foreach (var chromosome in chromosomes)
			{
				// Every map, whether kept or new, is given this control as its ParentControl.
				chromosome.ParentControl = this;
			}
			// The hovered map may just have been disposed, so the reference is dropped.
			chromosomeUnderMouse = null;
			ResizeMaps();
		}

		/// <summary>Selects exactly the maps with these ids; null clears the selection. Raises no event.</summary>
		public void SelectMaps(IEnumerable<NumId> mapIds)
		{
			var ids = mapIds != null ? new HashSet<NumId>(mapIds) : new HashSet<NumId>();
			foreach (var chromosome in chromosomes)
			{
				// A map without a Map object can never be selected.
				chromosome.IsSelected = chromosome.Map != null && ids.Contains(chromosome.Map.MapId);
			}
			Invalidate();
		}

		#region coordinate transformations

		/// <summary>A model coordinate to a client pixel row: rulerStart is at the top padding.</summary>
		internal int ModelToScreenY(double modelCoord)
		{
			// Example: with rulerStart 0, scaleY 0.0002 and topPadding 25, the model coordinate
			// 500,000 maps to 100 + 25 = 125.
			return (int)((modelCoord - rulerStart) * scaleY) + topPadding;
		}

		/// <summary>Inverse of ModelToScreenY, apart from its truncation.</summary>
		internal double ScreenToModelY(int screenCoord)
		{
			return (screenCoord - topPadding) / scaleY + rulerStart;
		}

		#endregion

		#region layout

		/// <summary>
		/// Lays the columns out and fits the longest map to the height between the paddings.
		/// </summary>
		private void ResizeMaps()
		{
			int count = chromosomes.Count;
			// The height is kept at least 1, so a collapsed control still gives a positive scale.
			int height = Math.Max(1, ClientSize.Height - topPadding - bottomPadding);
			if (count > 0)
			{
				rulerStart = chromosomes.Min(c => c.MapSpan.Start);
				rulerEnd = chromosomes.Max(c => c.MapSpan.End);
				// Example: maps spanning 0 to 2,000,000 in a 400-pixel height give a scaleY of
				// 0.0002; if all maps have the same start and end, the scale falls back to 1.
				scaleY = rulerEnd > rulerStart ? height / (rulerEnd - rulerStart) : 1;

				int available = ClientSize.Width - LEFT_PADDING - RIGHT_PADDING;
				// Example: a 500-pixel client leaves 440; 3 maps would get 146 and are capped at
				// 85, while 20 maps would get 22 and are raised to 30, giving 40 + 600 + 20 = 660
				// pixels of content and a horizontal scroll bar.
				int width = Math.Max(MIN_CHROM_W, Math.Min(MAX_CHROM_W, available / count));
				for (int i = 0; i < count; i++)
				{
					var chromosome = chromosomes[i];
					chromosome.X = LEFT_PADDING + i * width;
					chromosome.Y = 0;
					chromosome.Width = width;
					// Columns always fill the full client height, and vertical placement inside
					// them comes from ModelToScreenY.
					chromosome.Height = ClientSize.Height;
				}
				// A minimum height of zero means the control only ever scrolls sideways, which is
				// why ChromosomeAt shifts only X.
				AutoScrollMinSize = new Size(LEFT_PADDING + count * width + RIGHT_PADDING, 0);
			}
			else
			{
				rulerStart = rulerEnd = 0;
				scaleY = 1;
				AutoScrollMinSize = Size.Empty;
			}
			Invalidate();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			ResizeMaps();
		}

		protected override void OnScroll(ScrollEventArgs se)
		{
			base.OnScroll(se);
			// Column and name positions depend on the scroll offset, so the whole surface is
			// redrawn.
			Invalidate();
		}

		#endregion

		#region drawing

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (chromosomes.Count == 0) return;

			var g = e.Graphics;
			// VisibleScreenRect.X is how far the content is scrolled, so each name is drawn at its
			// column's X minus that amount.
			int offsetX = VisibleScreenRect.X;
			foreach (var chromosome in chromosomes)
			{
				chromosome.Render(e);
				var rect = chromosome.ScreenRect;
				var nameRect = new RectangleF(rect.X - offsetX, 2, rect.Width, topPadding - 4);
				g.DrawString(chromosome.Name, Globals.FontRuler, Brushes.Black, nameRect, Globals.CenterAlignment);
			}
			// The ruler is drawn last so that its white strip covers any column scrolled under the
			// left padding.
			DrawRuler(g);
		}

		/// <summary>The axis on the left, with a labelled tick every PITCH_Y pixels.</summary>
		private void DrawRuler(Graphics g)
		{
			int bottom = ClientSize.Height - bottomPadding;
			// Drawing is skipped when the paddings leave no room or the maps cover an empty span.
			if (bottom <= topPadding || rulerEnd <= rulerStart) return;

			g.FillRectangle(Brushes.White, 0, 0, LEFT_PADDING, ClientSize.Height);
			g.DrawLine(Pens.Black, RULER_X, topPadding, RULER_X, bottom);

			// step is the model distance covered by 20 pixels; with scaleY 0.0002 it is 100,000.
			double step = PITCH_Y / scaleY;
			int divisor = 1000000;
			string format = "N0";
			string unit = "M";
			// Labels are plain with two decimals when rulerEnd is under 1,000, in K with two
			// decimals when it is under a million, and otherwise in whole M; for example, 500,000
			// reads "500.00K" and 2,000,000 reads "2M".
			if (rulerEnd < 1000.0)
			{
				divisor = 1;
				unit = "";
				format = "N2";
			}
			else if (rulerEnd < 1000000.0)
			{
				divisor = 1000;
				unit = "K";
				format = "N2";
			}

			// Ticks start at rulerStart and stop before rulerEnd, so the end itself gets no label.
			for (double v = rulerStart; v < rulerEnd; v += step)
			{
				int y = ModelToScreenY(v);
				g.DrawLine(Pens.Black, RULER_X, y, RULER_X + 5, y);
				g.DrawString((v / divisor).ToString(format) + unit, Globals.FontRuler, Brushes.Black, RULER_X + 6, y - 4);
			}
		}

		#endregion

		#region mouse

		private BirdEyeChromosome ChromosomeAt(Point clientPoint)
		{
			var contentPoint = new Point(clientPoint.X + VisibleScreenRect.X, clientPoint.Y);
			return chromosomes.FirstOrDefault(c => c.ContainsPoint(contentPoint));
		}

		private IntervalD MapRangeAt(int y)
		{
			// Example: with rulerStart 0, topPadding 25 and scaleY 0.0002, a click at y 125 tests
			// the range 490,000 to 510,000.
			return new IntervalD(ScreenToModelY(y - HIT_TOLERANCE_Y), ScreenToModelY(y + HIT_TOLERANCE_Y));
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!TrackMouseHighlight) return;
			var under = ChromosomeAt(e.Location);
			// The control repaints only when the hovered map actually changes.
			if (ReferenceEquals(under, chromosomeUnderMouse)) return;
			if (chromosomeUnderMouse != null) chromosomeUnderMouse.IsHighlighted = false;
			chromosomeUnderMouse = under;
			if (under != null) under.IsHighlighted = true;
			Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			if (chromosomeUnderMouse != null)
			{
				chromosomeUnderMouse.IsHighlighted = false;
				chromosomeUnderMouse = null;
				Invalidate();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Left) return;
			var chromosome = ChromosomeAt(e.Location);
			// A click outside every column leaves the selection untouched.
			if (chromosome == null) return;

			// A click on a feature goes to the chromosome and returns early, so it neither changes
			// the selection nor raises SelectionChanged.
			var element = chromosome.HitTest(MapRangeAt(e.Y), e.Location);
			if (element != null)
			{
				chromosome.OnElementMouseDown(element, e.Location);
				Invalidate();
				return;
			}

			// Ctrl with MultiSelect on toggles only the clicked map; otherwise the clicked map
			// becomes the only selected one.
			if (MultiSelect && (ModifierKeys & Keys.Control) != 0)
			{
				chromosome.IsSelected = !chromosome.IsSelected;
			}
			else
			{
				foreach (var other in chromosomes)
				{
					other.IsSelected = ReferenceEquals(other, chromosome);
				}
			}
			Invalidate();
			OnSelectionChanged();
		}

		protected virtual void OnSelectionChanged()
		{
			// The controller receives the new selection before SelectionChanged listeners run.
			if (controller != null)
			{
				controller.SelectedMaps = SelectedMaps;
			}
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region IExternalMapView

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ExternalMapMatchController Controller
		{
			get => controller;
			set => controller = value;
		}

		public ExternalFileItems SupportedItems => ExternalFileItems.Chromosomes | ExternalFileItems.SelectedMaps | ExternalFileItems.Busy;

		public void Update(ExternalFileItems updatedItems)
		{
			if (InvokeRequired)
			{
				// Calls from other threads are posted back to the UI thread, and the method runs
				// again there.
				BeginInvoke(() => Update(updatedItems));
				return;
			}
			if (controller == null) return;

			if ((updatedItems & ExternalFileItems.Chromosomes) != 0)
			{
				// A null result leaves the current maps on screen.
				var built = controller.BuildChromosomes(this);
				if (built != null)
				{
					DisplayChromosomes(built);
					// The rebuilt maps keep the selection, and the controller (Show Maps) then holds them.
					SelectMaps(controller.SelectedMaps?.Where(c => c?.Map != null).Select(c => c.Map.MapId));
					controller.SelectedMaps = SelectedMaps;
				}
			}
			if ((updatedItems & ExternalFileItems.SelectedMaps) != 0)
			{
				SelectMaps(controller.SelectedMaps?.Where(c => c?.Map != null).Select(c => c.Map.MapId));
			}
			if ((updatedItems & ExternalFileItems.Busy) != 0)
			{
				// The spinner simply mirrors the controller's Busy flag.
				SpinnerVisible = controller.Busy;
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The control owns the maps it shows and disposes them together with the spinner.
				spinner.Dispose();
				foreach (var chromosome in chromosomes)
				{
					chromosome.Dispose();
				}
				chromosomes.Clear();
			}
			base.Dispose(disposing);
		}
	}
}
