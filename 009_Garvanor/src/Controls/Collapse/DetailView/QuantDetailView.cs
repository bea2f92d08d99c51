/*
 * A WinForms user control that draws one fixed-height row per lane of a quant track model inside a
 * scrolling panel, with a strip of sequence letters above it. SetModel, CreateRows, AddRow,
 * RemoveRow and ArrangeRows build and order the rows. They defer measuring by setting resized or
 * zeroing labelMargin, and the next paint of panelContents then calls CreateMetrics and
 * UpdateWindow before rendering the rows near the scroll position from QuantDataProvider tiles.
 * The hairline nucleotide sets a visible interval centred on it, and that interval drives the
 * sequence strip, the rendering and the mouse hit tests, which show balloons for indels and row
 * labels and record the hovered phased SNP. A scroll message filter is installed while the pointer
 * is over the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using NorveRel.SnpModels;
using Garvanor.Elements.Balloon.BalloonContainer;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Quant;
using Garvanor.Tracks.Snp;
using LandaNor.Balloon;
using JetBrains.Annotations;
using EvvoLia;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Common.ByteString;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse.DetailView
{
	public class QuantDetailView : UserControl
	{
		public const int LABEL_PADDING = 3;
		public const int ROW_PADDING_V = 3;
		public const int ROW_HEIGHT = 64;
		/// <summary>
		/// Vertical pitch of a row; the row at list position i has its top at i * 67 px, which
		/// ArrangeRows, the paint row range and the mouse hit tests all rely on.
		/// </summary>
		public const int PADDED_ROW_HEIGHT = ROW_HEIGHT + ROW_PADDING_V;

		private QuantTrackModel model;
		private IList<QuantDetailRow> rows;
		/// <summary>
		/// Width of the widest row label or value text plus LABEL_PADDING; zero means it must be
		/// measured again, which CreateMetrics does only when it is given a Graphics.
		/// </summary>
		private int labelMargin;
		/// <summary>
		/// Set by every layout change; panelContents_Paint clears it and then rebuilds metrics and
		/// the visible window once.
		/// </summary>
		private bool resized;
		private readonly ScrollMessageFilter scrollMessageFilter;
		private CollapseContainerControl parentContainer;
		private SnpTileProvider snpTileProvider;
		private int barWidth;
		/// <summary>
		/// Null when the graph is too narrow to hold any nucleotide, which stops painting and hit
		/// testing.
		/// </summary>
		private Interval visibleRangeNucs;
		/// <summary>
		/// Starts at -1, and panelContents_Paint draws nothing while it is negative.
		/// </summary>
		private int hairLineNucs;
		private QuantDetailRow highlightedRow;
		/// <summary>
		/// Lane id and position of the phased SNP under the pointer; (INVALID_ID, -1) means none.
		/// </summary>
		public Tuple<NumId, int> HighlightedPhasedSnpPosAtLane;
		/// <summary>
		/// One character per visible nucleotide taken from the parent's direct sequence, with
		/// spaces for positions outside it; null when there is no sequence or range.
		/// </summary>
		private string seqFragmentInRange;
		/// <summary>
		/// Lets MouseMove ignore events with no change in position, and serves as the default
		/// balloon location.
		/// </summary>
		private Point previousMousePos;
		private readonly CollapseBalloonContainer CollapseBalloonContainer;

		private IContainer components;
		private DoubleBufferedPanel panelSeq;
		private Panel panelScroll;
		private DoubleBufferedPanel panelContents;

		public SnpChromModel ChromModel { get; private set; }

		public CollapseContainerControl ParentContainer
		{
			get { return parentContainer; }
			set
			{
				// The sequence and NucOffset come from the parent container, so the visible
				// fragment must be rebuilt when the parent changes.
				parentContainer = value;
				CalcSeqFragmentInRange();
			}
		}

		[Description("The model containing all the genotype tracks we want to show")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public QuantTrackModel Model
		{
			get { return model; }
		}

		[Description("If not null, supplies SNP letters to render on top of coverage/expression bars")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SnpTileProvider SnpTileProvider
		{
			get { return snpTileProvider; }
			set
			{
				if (snpTileProvider == value) return;
				snpTileProvider = value;
				Invalidate();
			}
		}
		/// <summary>Gets/sets the width of a single nucleotide bar.</summary>
		[Description("The width of a single nucleotide bar")]
		public int BarWidth
		{
			get { return barWidth; }
			set
			{
				// Marking resized makes the next paint recompute GraphRect, which is a whole
				// number of bars wide, and the visible window.
				if (barWidth == value) return;
				barWidth = value;
				resized = true;
				Invalidate();
			}
		}

		internal Rectangle GraphRect { get; private set; }

		internal Font LabelFont { get; set; }

		internal Font ValueFont { get; set; }

		internal Font CurrentNucFont { get; set; }

		internal SizeF NucLetterSize { get; private set; }

		/// <summary>Pixel offset to apply to nucleotide letter, to center it in BarWidth.</summary>
		internal int NucGlyphOffset { get; private set; }

		/// <summary>Returns the set of nucleotides that are currently visible.</summary>
		internal Interval VisibleRangeNucs { get { return visibleRangeNucs; } }

		/// <summary>Gets/sets the index of the nucleotide under the hairline cursor.</summary>
		[Description("The index of the nucleotide under the hairline cursor")]
		public int HairLineNucs
		{
			get { return hairLineNucs; }
			set { UpdateWindow(value); }
		}

		/// <summary>Gets/sets the currently highlighted row, or null if no rows are highlighted.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The currently highlighted row, or null if no rows are highlighted")]
		public QuantDetailRow HighlightedRow
		{
			get
			{
				lock (SyncRoot)
					return highlightedRow;
			}
			set
			{
				lock (SyncRoot)
				{
					if (highlightedRow == value)
						return;
					// Only a row already in the list can be highlighted; any other value, null
					// included, clears the highlight. Refresh repaints synchronously while the
					// lock is still held.
					if (rows.Any(row => row == value))
					{
						highlightedRow = value;
						ScrollRowIntoView(value);
						Refresh();
					}
					else
					{
						highlightedRow = null;
						Refresh();
					}
				}
			}
		}

		/// <summary>Gets/sets the DNA-LIBRARY-ID of the currently highlighted row, or BioConstants.UNKNOWN if no rows are highlighted.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The DNA_LIBRARY_ID of the currently highlighted row, or BioConstants.UNKNOWN if no rows are highlighted")]
		public NumId HighlightedDnaLibId
		{
			get
			{
				lock (SyncRoot)
				{
					return highlightedRow == null ? BioConstants.UNKNOWN_ID : highlightedRow.Model.LaneId;
				}
			}
			set
			{
				lock (SyncRoot)
				{
					// The first row with a matching lane id wins and the method returns from
					// inside the lock; with no match the highlight is cleared after the lock is
					// released.
					foreach (QuantDetailRow row in rows.Where(row => row.Model.LaneId == value))
					{
						highlightedRow = row;
						ScrollRowIntoView(row);
						Refresh();
						return;
					}
				}
				highlightedRow = null;
				Refresh();
			}
		}

		/// <summary>Extracts high-resolution data from the model.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Extracts high-resolution data from the model.")]
		public IQuantDataProvider QuantDataProvider { get; set; }

		/// <summary>
		/// Taken by the highlight properties, SetModel, CreateRows and the metrics step of
		/// painting; the other row methods do not lock it.
		/// </summary>
		public readonly object SyncRoot = new object();

		private static readonly Brush HAIRLINE_BRUSH = new SolidBrush(CollapseContainerControl.HAIRLINE_COLOR);

		/// <summary>Brush used for the highlighted ribbon in the current row label.</summary>
		internal static readonly Brush HIGHLIGHTED_LANE_BRUSH = CollapseQuantLane.LABEL_HIGHLIGHT_BRUSH;

		/// <summary>
		/// hairLineNucs of -1 keeps the view blank until a position is set. InitializeComponent
		/// must run before the filter and balloon container are built, because it creates
		/// panelScroll and panelContents.
		/// </summary>
		public QuantDetailView()
		{
			hairLineNucs = -1;
			barWidth = 10;
			NucGlyphOffset = 0;
			resized = true;
			labelMargin = 0;
			LabelFont = new Font("Verdana", 8f);
			ValueFont = new Font("Courier New", 8f);
			CurrentNucFont = new Font(Globals.FontSeq, FontStyle.Bold);
			rows = new List<QuantDetailRow>();
			InitializeComponent();
			DoubleBuffered = true;
			seqFragmentInRange = null;
			scrollMessageFilter = new ScrollMessageFilter(panelScroll);
			CollapseBalloonContainer = new CollapseBalloonContainer { Parent = panelContents };
			HighlightedPhasedSnpPosAtLane = Tuple.Create(NumId.INVALID_ID, -1);
			QuantDataProvider = null;
		}

		public void SetModel([NotNull] QuantTrackModel newModel, [CanBeNull] SnpChromModel newSnpModel,
			[NotNull] IQuantDataProvider dataProvider, bool createRows = false)
		{
			lock (SyncRoot)
			{
				// Passing the same model instance returns early, so the SNP model and data
				// provider are not replaced in that case. With createRows false, the existing rows
				// stay until CreateRows or AddRow is called.
				if (model == newModel)
					return;
				model = newModel;
				ChromModel = newSnpModel;
				QuantDataProvider = dataProvider;
				// invalidate caches so it gets repainted
				resized = true;
				if (createRows)
					CreateRows();
			}
		}

		/// <summary>Creates metrics (string sizes) for labels and rows.</summary>
		/// <param name="g">The Graphics object used to measure strings; passing null defers label creation</param>
		internal void CreateMetrics(Graphics g)
		{
			Trace.TraceInformation("Creating metrics for QuantDetailView...");
			if (Model == null || rows == null)
				return;
			// Text is measured only after labelMargin has been reset and when a Graphics is
			// available; otherwise the previous margin is kept and only the widths below are
			// recomputed.
			if (labelMargin == 0 && g != null)
			{
				int valueMargin = 0;
				if (NucLetterSize.IsEmpty)
				{
					// Average glyph width is the measured width of the ten-character sample
					// divided by 10; for example, 70 px gives 7, and with BarWidth 10 the offset
					// is (int)1.5 = 1.
					NucLetterSize = g.MeasureString("a g t c n ", Globals.FontSeq);
					NucLetterSize = new SizeF(NucLetterSize.Width / "a g t c n ".Length, NucLetterSize.Height);
					if (NucLetterSize.Width < BarWidth)
						NucGlyphOffset = (int)((BarWidth - NucLetterSize.Width) / 2.0f);
					else
						NucGlyphOffset = 0;
				}
				foreach (QuantDetailRow row in rows)
				{
					if (row.LabelSize.IsEmpty || row.ValueSize.IsEmpty)
						row.MeasureStrings(g);
					labelMargin = (int)Math.Max(labelMargin, row.LabelSize.Width);
					valueMargin = (int)Math.Max(valueMargin, row.ValueSize.Width);
				}
				// For example, a widest label of 80 and a widest value of 50 give a margin of 83.
				labelMargin = Math.Max(labelMargin, valueMargin) + LABEL_PADDING;
			}
			// Integer division rounds the graph down to whole bars, with a minimum of 1; a panel
			// 345 wide with margin 83 and BarWidth 10 gives 262 / 10 * 10 = 260.
			int fullWidth = Math.Max(1, (panelContents.Width - labelMargin) / BarWidth * BarWidth);
			GraphRect = new Rectangle(0, 0, fullWidth, panelContents.Height);
			// create new graph metrics
			foreach (QuantDetailRow row in rows)
				row.Size = new Size(panelContents.Width, ROW_HEIGHT);
			Trace.TraceInformation("...done");
		}

		/// <summary>Creates rows for all the Model's tracklines.</summary>
		internal void CreateRows()
		{
			lock (SyncRoot)
			{
				if (Model == null)
					return;
				rows.Clear();
				// ArrangeRows runs after each AddRow with the full lane list, so after every pass
				// the rows added so far follow the model's lane order and the panel height matches
				// them.
				foreach (var tracklineModel in Model.LaneModels)
				{
					AddRow(tracklineModel.LaneId);
					ArrangeRows(Model.LaneModels.Select(l => l.LaneId));
				}
			}
		}

		/// <summary>Creates (and adds to rows) a new detail view row for a lane.</summary>
		public void AddRow(NumId laneId)
		{
			if (Model == null)
				return;
			// A lane id unknown to the model adds nothing; AddRow does not check whether a row for
			// that lane already exists.
			var lane = Model.GetLaneOrNull(laneId);
			if (lane == null)
				return;
			var row = new QuantDetailRow(Model, lane)
			{
				ScreenOffset = new Point(0, 0),
				Size = new Size(panelContents.Width, ROW_HEIGHT),
				Parent = this
			};
			rows.Add(row);
			resized = true;
			labelMargin = 0;  // force recalc because label has changed
		}

		/// <summary>Removes the row having the given laneId from the rows.</summary>
		public void RemoveRow(NumId laneId)
		{
			if (Model == null)
				return;
			// Only the first row with the lane id is removed, and the margin is reset even when no
			// row matched.
			for (var i = 0; i < rows.Count; i++)
			{
				if (rows[i].Model.LaneId == laneId)
				{
					rows.RemoveAt(i); break;
				}
			}
			resized = true;
			labelMargin = 0;  // force recalc because label has changed
		}

		/// <summary>
		/// Rows whose lane id is missing from laneIds are dropped, and ids without a row are
		/// skipped. Kept rows get tops of 0, 67, 134 and so on; three rows give a panel height of
		/// 201 + 67 = 268.
		/// </summary>
		public void ArrangeRows(IEnumerable<NumId> laneIds)
		{   // redraw based on laneIds ordering
			var newRows = new List<QuantDetailRow>();
			var rowByLaneId = new Dictionary<NumId, QuantDetailRow>();
			foreach (QuantDetailRow row in rows)
				rowByLaneId[row.Model.LaneId] = row;
			int offset = 0;
			foreach (var laneId in laneIds)
			{
				QuantDetailRow row;
				if (rowByLaneId.TryGetValue(laneId, out row))
				{
					row.ScreenOffset = new Point(row.ScreenOffset.X, offset);
					row.ClearMetrics();
					newRows.Add(row);
					offset += PADDED_ROW_HEIGHT;
				}
			}
			rows.Clear();
			rows.AddRange(newRows);
			panelContents.Height = offset + PADDED_ROW_HEIGHT;
			resized = true;
			labelMargin = 0;  // force recalc because label has changed
			Invalidate();
		}

		public void RefreshView()
		{
			panelContents.Refresh();
			panelSeq.Refresh();
		}

		/// <summary>Returns an ordered list of DNA-libraryIds displayed in the rows.</summary>
		public IEnumerable<NumId> OrderedRowIds()
		{
			// Select is deferred, so enumerating later reflects the list as it is at that time.
			return rows.Select(r => r.Model.LaneId);
		}

		public void ScrollRowIntoView(QuantDetailRow row)
		{
			// Scrolls when the row's top lies above the current scroll value or its bottom lies
			// beyond panelScroll's height, putting the row's top at the scroll value, capped at
			// Maximum.
			if (row.ScreenOffset.Y < panelScroll.VerticalScroll.Value || row.ScreenOffset.Y + row.Size.Height > panelScroll.Height)
			{   // make top of row equal to top of client area
				int y1 = Math.Min(panelScroll.VerticalScroll.Maximum, row.ScreenOffset.Y);
				panelScroll.VerticalScroll.Value = y1;
			}
		}

		/// <summary>Updates the visible window, ensuring that newHairLineNucs is visible.</summary>
		public void UpdateWindow(int newHairLineNucs, bool force = false)
		{
			// An unchanged position returns early unless force is set, as paint sets it after
			// metrics change.
			if (hairLineNucs == newHairLineNucs && !force) return;
			// For example, GraphRect width 260 with BarWidth 10 gives 25; nucsToLeft is 12, so
			// hairline 100 yields Left 88 and Right 112.
			int nucsInWindow = GraphRect.Width / BarWidth - 1;
			if (nucsInWindow <= 0)
				visibleRangeNucs = null;
			else
			{
				int nucsToLeft = nucsInWindow / 2;
				visibleRangeNucs = new Interval(
				    newHairLineNucs - nucsToLeft,
				    newHairLineNucs + nucsToLeft
				    );
			}
			hairLineNucs = newHairLineNucs;
			CalcSeqFragmentInRange();
			Refresh();
		}

		private void QuantDetailView_SizeChanged(object sender, EventArgs e)
		{
			resized = true;
			panelContents.Refresh();
		}

		private void CalcSeqFragmentInRange()
		{
			seqFragmentInRange = null;
			if (ParentContainer == null || ParentContainer.DirectSequence == null || VisibleRangeNucs == null) return;
			var data = ParentContainer.DirectSequence;
			// Visible positions become indexes into DirectSequence by subtracting NucOffset; with
			// NucOffset 90 and range 88..112, the indexes run from -2 to 22 and the first two
			// characters are spaces.
			int start = VisibleRangeNucs.Left - ParentContainer.NucOffset;
			int end = VisibleRangeNucs.Right - ParentContainer.NucOffset;
			var chars = new char[VisibleRangeNucs.Length];
			for (int i = start, j = 0; i <= end; i++, j++)

				if (i >= 0 && i < data.Length)
					chars[j] = data[i];
				else
					chars[j] = ' ';
			seqFragmentInRange = new string(chars);
		}

		/// <summary>Implements the process of painting the detail view.</summary>
		private void panelContents_Paint(object sender, PaintEventArgs e)
		{
			if (Model == null || hairLineNucs < 0)
				return;
			Graphics g = e.Graphics;
			lock (SyncRoot)
			{
				// Metrics and window are rebuilt at most once per layout change, and under the
				// lock, because the Graphics of this paint is needed for measuring.
				if (resized)
				{
					resized = false;
					CreateMetrics(g);
					UpdateWindow(HairLineNucs, true);
				}
			}
			if (VisibleRangeNucs == null)
				return;
			// Only rows near the scroll position are rendered, then a 1 px hairline is drawn at
			// the centre of the hairline's bar: (100 - 88) * 10 + 5 = 125 for the example window.
			if (rows.Count > 0)
			{
				int minY = panelContents.VerticalScroll.Value;
				// Starts one row above the first row at the scroll value and ends at the row
				// covering the panel bottom, both clamped to the list; with scroll 0 and height
				// 268, this is index 0 through 4 at most.
				int minIdx = Math.Min(rows.Count - 1, Math.Max(0, minY / PADDED_ROW_HEIGHT - 1));
				int maxIdx = Math.Min(rows.Count - 1, (minY + panelContents.Height) / PADDED_ROW_HEIGHT);
				// Tiles are fetched once per paint and shared by the render arguments of every
				// visible row.
				var tiles = QuantDataProvider.GetTiles(Model, VisibleRangeNucs);
				for (int idx = minIdx; idx <= maxIdx; idx++)
				{
					var row = rows[idx];
					row.RenderContents(e, QuantDataProvider.CreateRenderArgs(Model, row.Model, tiles,
						VisibleRangeNucs, ParentContainer.SeqRange));
				}
				// hairline animation marker
				g.FillRectangle(HAIRLINE_BRUSH,
				    (HairLineNucs - VisibleRangeNucs.Left) * BarWidth + BarWidth / 2, 0,
				    1, panelContents.Height);
			}
			if (CollapseBalloonContainer.IsVisible)
			{
				// The visible bottom of the scroll area and the contents width are passed as the
				// balloon's extents before it renders.
				CollapseBalloonContainer.Balloon.BottomExtent = panelScroll.VerticalScroll.Value + panelScroll.Height;
				CollapseBalloonContainer.Balloon.RightExtent = panelContents.Width;
				CollapseBalloonContainer.Render(e);
			}
		}

		private void panelSeq_Paint(object sender, PaintEventArgs e)
		{
			if (seqFragmentInRange == null || VisibleRangeNucs == null)
				return;
			var g = e.Graphics;
			// One letter per bar, starting at GraphRect.Left; the hairline's letter is bold black
			// and the rest dim gray. NucGlyphOffset is not applied here.
			int x = GraphRect.Left;
			int pos = VisibleRangeNucs.Left;
			for (int i = 0; i < seqFragmentInRange.Length; i++)
			{
				Font chosenFont;
				Brush chosenBrush;
				if (pos == hairLineNucs)
				{
					chosenFont = CurrentNucFont;
					chosenBrush = Brushes.Black;
				}
				else
				{
					chosenFont = Globals.FontSeq;
					chosenBrush = Brushes.DimGray;
				}
				g.DrawString(seqFragmentInRange[i].ToString(CultureInfo.InvariantCulture), chosenFont, chosenBrush, x, 0);
				x += BarWidth;
				pos++;
			}
		}

		private void QuantDetailView_MouseEnter(object sender, EventArgs e)
		{
			// Every panel and the control itself route enter and leave here, so the filter is
			// added on entering and removed on leaving any of them.
			Application.AddMessageFilter(scrollMessageFilter);
		}

		private void QuantDetailView_MouseLeave(object sender, EventArgs e)
		{
			Application.RemoveMessageFilter(scrollMessageFilter);
			// Leaving also drops the balloon and the phased-SNP highlight.
			CollapseBalloonContainer.Balloon = null;
			HighlightedPhasedSnpPosAtLane = Tuple.Create(NumId.INVALID_ID, -1);
		}

		public void QuantDetailView_MouseMove(object sender, MouseEventArgs e)
		{
			//hide balloon even on small mouse move
			if (previousMousePos.Equals(e.Location))
				return;
			CollapseBalloonContainer.Balloon = null;
			previousMousePos = e.Location;

			// Hit testing needs a visible range and an SNP tile provider, and uses only tiles that
			// are ready.
			if (VisibleRangeNucs == null || SnpTileProvider == null) return;
			foreach (SnpTrackTile tile in SnpTileProvider.GetTiles(VisibleRangeNucs).Where(t => t.IsReady))
			{
				for (var idx = 0; idx < Model.LaneModels.Count; idx++)
				{
					var lane = (SnpTileLane)tile.GetLane(Model.LaneModels[idx].LaneId);
					if (lane == null) continue;
					// Right of the graph plus padding is the label area; there, a row's bottom
					// band one letter high (for row 1, y from 134 - h to 134) shows its full name.
					// The cast assumes the row model is a CoverageLaneModel.
					if (GraphRect.Right + LABEL_PADDING < e.X)
					{
						for (int idx2 = 0; idx2 < rows.Count; idx2++)
						{
							if (rows[idx2].Model.LaneId != lane.LaneId)
								continue;
							var y1 = (idx2 + 1) * PADDED_ROW_HEIGHT - NucLetterSize.Height;
							var y2 = (idx2 + 1) * PADDED_ROW_HEIGHT;
							if (e.Y >= y1 && e.Y <= y2)
							{
								UpdateLabelBalloon(((CoverageLaneModel)rows[idx2].Model).FullName, e.Location);
								return;
							}
						}
						continue;
					}

					foreach (SnpModel snp in lane.GetSnps(VisibleRangeNucs))
					{
						for (int idx2 = 0; idx2 < rows.Count; idx2++)
						{
							if (rows[idx2].Model.LaneId != lane.LaneId)
								continue;
							// The SNP hit box is that SNP's bar, four letter heights tall at the
							// row bottom; with Pos 95, Left 88 and BarWidth 10, x runs from 70 to
							// 80.
							var x1 = (snp.Pos - VisibleRangeNucs.Left) * BarWidth;
							var x2 = x1 + BarWidth;
							var y1 = (idx2 + 1) * PADDED_ROW_HEIGHT - 4 * NucLetterSize.Height;
							var y2 = (idx2 + 1) * PADDED_ROW_HEIGHT;
							// A hit always ends the handler. A phased SNP is recorded and
							// repainted, and a balloon appears only for a non-reference indel that
							// is phased or sits under the pointer in the bottom letter-high band.
							if (e.X >= x1 && e.X <= x2 && e.Y >= y1 && e.Y <= y2)
							{
								// hover over snp letter with phased/indel
								if (snp.IsPhased)
								{
									HighlightedPhasedSnpPosAtLane = Tuple.Create(rows[idx2].Model.LaneId, snp.Pos);
									RefreshView();
								}
								//recognize indels only (they're not phased)
								if (!snp.IsIndel || snp.IsReference || !snp.IsPhased && e.Y < (idx2 + 1) * PADDED_ROW_HEIGHT - NucLetterSize.Height)
									return;
								//update balloon
								UpdateBalloon(snp, lane.Indels[snp.Pos], e.Location);
								return;
							}
						}
					}
				}
			}
			// Reached when nothing was hit, which clears the phased highlight and repaints both
			// panels.
			HighlightedPhasedSnpPosAtLane = Tuple.Create(NumId.INVALID_ID, -1);
			RefreshView();
		}

		private void UpdateBalloon([NotNull] SnpModel snp, ByteString[] indels, Point? mouseLocation = null)
		{
			// The current balloon is passed to the factory, and the location defaults to
			// previousMousePos; the messages list the indel alleles stored at the SNP's position.
			var balloon = BalloonExtensions.CreateMultiLineMessageBalloon(
				mouseLocation.HasValue ? mouseLocation.Value : previousMousePos,
				new MultiLineMessageBalloonDto
				{
					Title = "Indel",
					Messages = CollapseSnpLane.ListHighlightedAlleles(snp, indels, false, false, null),
					Font = BalloonExtensions.FontMonospace
				},
				CollapseBalloonContainer.Balloon);
			CollapseBalloonContainer.Balloon = balloon;
		}

		private void UpdateLabelBalloon(string labelFullName, Point? mouseLocation = null)
		{
			// Same pattern as UpdateBalloon, with a single-message balloon titled for coverage
			// tracks.
			var balloon = BalloonExtensions.CreateMessageBalloon(
				mouseLocation.HasValue ? mouseLocation.Value : previousMousePos
				, "Coverage track", labelFullName,
				CollapseBalloonContainer.Balloon);
			CollapseBalloonContainer.Balloon = balloon;
		}

		private void panelScroll_SizeChanged(object sender, EventArgs e)
		{	// necessary for dynamically altering number of tracks
			// Height is rows × 67, but no less than the viewport, so the contents always fill the
			// scroll area; unlike ArrangeRows, no spare row is added.
			panelContents.Height = rows.Count * PADDED_ROW_HEIGHT;
			if (panelContents.Height < panelScroll.ClientSize.Height)
				panelContents.Height = panelScroll.ClientSize.Height;
		}

		protected override void Dispose(bool disposing)
		{
			// Disposes the designer component container when disposing explicitly.
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// An 18 px sequence strip sits on top, and the scroll panel below it, anchored on all
		/// sides, hosts panelContents with AutoScroll. MouseMove is wired only on panelContents,
		/// and the size-change handlers mark layout for rebuilding.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelSeq = new DoubleBufferedPanel();
			this.panelScroll = new Panel();
			this.panelContents = new DoubleBufferedPanel();
			this.panelScroll.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelSeq
			// 
			this.panelSeq.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.panelSeq.BackColor = Color.White;
			this.panelSeq.Location = new Point(0, 0);
			this.panelSeq.Margin = new Padding(0);
			this.panelSeq.Name = "panelSeq";
			this.panelSeq.Size = new Size(379, 18);
			this.panelSeq.TabIndex = 0;
			this.panelSeq.Paint += new PaintEventHandler(this.panelSeq_Paint);
			this.panelSeq.MouseEnter += new EventHandler(this.QuantDetailView_MouseEnter);
			this.panelSeq.MouseLeave += new EventHandler(this.QuantDetailView_MouseLeave);
			// 
			// panelScroll
			// 
			this.panelScroll.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.panelScroll.AutoScroll = true;
			this.panelScroll.BackColor = Color.White;
			this.panelScroll.Controls.Add(this.panelContents);
			this.panelScroll.Location = new Point(0, 18);
			this.panelScroll.Margin = new Padding(0);
			this.panelScroll.Name = "panelScroll";
			this.panelScroll.Size = new Size(379, 212);
			this.panelScroll.TabIndex = 1;
			this.panelScroll.SizeChanged += new EventHandler(this.panelScroll_SizeChanged);
			this.panelScroll.MouseEnter += new EventHandler(this.QuantDetailView_MouseEnter);
			this.panelScroll.MouseLeave += new EventHandler(this.QuantDetailView_MouseLeave);
			// 
			// panelContents
			// 
			this.panelContents.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.panelContents.Location = new Point(0, 0);
			this.panelContents.Margin = new Padding(0);
			this.panelContents.Name = "panelContents";
			this.panelContents.Size = new Size(345, 257);
			this.panelContents.TabIndex = 0;
			this.panelContents.SizeChanged += new EventHandler(this.QuantDetailView_SizeChanged);
			this.panelContents.Paint += new PaintEventHandler(this.panelContents_Paint);
			this.panelContents.MouseEnter += new EventHandler(this.QuantDetailView_MouseEnter);
			this.panelContents.MouseLeave += new EventHandler(this.QuantDetailView_MouseLeave);
			this.panelContents.MouseMove += new MouseEventHandler(this.QuantDetailView_MouseMove);
			// 
			// QuantDetailView
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.panelScroll);
			this.Controls.Add(this.panelSeq);
			this.Name = "QuantDetailView";
			this.Size = new Size(379, 230);
			this.SizeChanged += new EventHandler(this.QuantDetailView_SizeChanged);
			this.MouseEnter += new EventHandler(this.QuantDetailView_MouseEnter);
			this.MouseLeave += new EventHandler(this.QuantDetailView_MouseLeave);
			this.panelScroll.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
