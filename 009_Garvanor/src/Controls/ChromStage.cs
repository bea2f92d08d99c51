/*
 * Draws one chromosome map as a vertical axis with a bar for each QTL mapping from the selected
 * studies, and lets the user inspect, highlight and hide those bars. Loading builds the axis and
 * the bars, and SpreadQtlElements then assigns each visible bar a horizontal level. A resize
 * rescales every bar's vertical geometry but not its level. Every Y position is the map offset
 * times logicalScale plus PADDING_Y. Two visibility flags are kept: one on each element and one on
 * the shared QTL model, and most show/hide paths set both.
 */
namespace Garvanor.Controls
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using Qualara.Collections.Generic;
	using Qualara.Common;
	using Qualara.Db;
	using NorveRel.CommonModels;
	using NorveRel.Highlight;
	using NorveRel.QtlModels;
	using Elements;
	using Elements.Tracks;
	using LandaNor;
	using LandaNor.EngineLib;
	using Forms;
	using IoC;
	using JetBrains.Annotations;
	using Properties;
	using Tracks;
	using static Qualara.Collections.Generic.QualaraLinqExtensions;

	public partial class ChromStage : StageControl, IShowHideQtl
	{
		public delegate void MouseClickedHandler(ChromStage cs, MouseEventArgs e);
		public event MouseClickedHandler MouseClicked;

		private const int QTL_OFFSET_X = 20;
		private const int CHROM_ELEMENT_X = 10;
		private const int PADDING_Y = 20;
		public const int MIN_WIDTH = 23;
		/// <summary>
		/// The study ids whose QTLs are drawn; AddQtlElements skips any mapping whose study is not
		/// in this collection.
		/// </summary>
		private ICollection<NumId> selectedStudyIdIds;

		private ChromElement axis;
		/// <summary>
		/// Pixels per map unit. For a Height of 512 and a Map.Length of 100 it is (512 - 40) / 100
		/// = 4.72.
		/// </summary>
		private float logicalScale;
		/// <summary>
		/// Set by DefineSelectedQtl on a right click and read by the "Hide this QTL" handler.
		/// </summary>
		private QtlElement selectedQtlElement;
		private int localLevelPitch;
		private int levelPitch = 10;
		private readonly QtlGraphControl parent;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public QtlMapModel Map { get; private set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public IItemHighlightManager ItemHighlightManager { get; set; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool IsSelected { get; set; }

		public ChromStage()
		{
			this.InitializeComponent();

			// The lookup may return null, so the subscription is guarded, and it is removed on
			// Dispose so the manager's event no longer calls into a disposed control.
			this.ItemHighlightManager = Hades.Get<IItemHighlightManager>(this);
			if (this.ItemHighlightManager != null)
			{
				this.ItemHighlightManager.ItemHighlightChanged += this.highlight_Changed;
				this.Disposed += (s, e) => this.ItemHighlightManager.ItemHighlightChanged -= this.highlight_Changed;
			}
		}

		/// <summary>
		/// Map and selectedStudyIds must be set before the Load event, because both ChromStage_Load
		/// and AddQtlElements read them.
		/// </summary>
		public ChromStage([NotNull] QtlMapModel map, ICollection<NumId> selectedStudyIds, [NotNull] QtlGraphControl parent) : this()
		{
			this.Map = map;
			this.selectedStudyIdIds = selectedStudyIds;
			this.parent = parent;
			this.DoesReactToMouseWheel = false;
		}

		private void ChromStage_Load(object sender, EventArgs e)
		{
			this.rootElement.IsDragAllowed = false;
			this.axis = new ChromElement(this.Map)
				{
					RectInParent = new RectangleF(CHROM_ELEMENT_X, PADDING_Y, 5, this.Height - PADDING_Y - PADDING_Y)
				};

			// Uses the same usable height as the axis, so a map position lands at the matching
			// point on the axis.
			this.logicalScale = (float) ((this.Height - PADDING_Y - PADDING_Y) / this.Map.Length);
			this.AddQtlElements();

			// The axis is inserted at position 0 of the child list after the QTL elements, and
			// ChangeStudyIds keeps the same position.
			this.rootElement.AddChild(this.axis, 0);
		}

		private void AddQtlElements()
		{
			IEnumerable<QtlInfo> highlightedQtlList = null;
			if (this.ItemHighlightManager != null)
			{
				highlightedQtlList = this.ItemHighlightManager.GetHighlightedItems<QtlInfo>();
			}

			// Built once and shared by every bar's click handler, so details forms open with this
			// map's identity.
			var mapItem = new MapItem
				{
					MapId = this.Map.MapId,
					MapSet = new MapSetItem
						{
							MapSetId = this.Map.MapSetId,
							DistanceUnit = this.Map.DistanceUnit
						},
					MapName = this.Map.MapName,
					Start = this.Map.Start,
					End = this.Map.End
				};

			foreach (QtlMappingModel qtl in this.Map.Qtls)
			{
				if (!this.selectedStudyIdIds.Contains(qtl.Qtl.StudyId))
				{
					continue;
				}
				IntervalD maxSpan = qtl.MaxSpan;
				// X starts at 0 and is set later by SpreadQtlElements. Y and height come from the
				// max span. With Start 0, scale 4.72 and MaxSpan.Left 10, Y is 10 * 4.72 + 20 =
				// 67.2. Width follows the average LOD.
				var qtlElem = new QtlElement
					{
						BackBrush = new SolidBrush(QtlTrackModel.GetTraitColor(qtl)),
						RectInParent = new RectangleF(0, 
							(float) (maxSpan.Left - this.Map.Start) * this.logicalScale + PADDING_Y,
							QtlElement.CalculateElementThicknessFromLod(qtl.Qtl.AvgLod),
							(float) (maxSpan.Length * this.logicalScale)),
						QtlMapping = qtl,
						LocalStartPipY = (float) (qtl.Span.Start - this.Map.Start) * this.logicalScale + PADDING_Y,
						LocalEndPipY = (float) (qtl.Span.End - this.Map.Start) * this.logicalScale + PADDING_Y,
						LocalPeakPosY = qtl.PrecisePeakPos.HasValue ? (qtl.PrecisePeakPos.Value - this.Map.Start) * this.logicalScale + PADDING_Y : null
					};
				qtlElem.HitType |= AbstractBaseElement.HitTypes.MouseOver | AbstractBaseElement.HitTypes.LeftClick;
				// A per-iteration local captured by the handlers below, so each handler refers to
				// its own element.
				QtlElement qtlElement = qtlElem;
				qtlElem.MouseEnters += (s, e) => this.parent.SetStatusText(qtlElement.FormatQtlLabel());
				qtlElem.MouseLeaves += (s, e) => this.parent.SetStatusText("");
				qtlElem.LeftClick += (s, e) =>
					{
						QtlDetailsForm.ShowForm(new QtlMoreDetails(qtlElement.QtlMapping), MainForm.MapStage, mapItem, null, null, null, null);
					};

				if (highlightedQtlList != null)
				{
					// Matches on both QtlId and MappingId, as highlight_Changed does, so only this
					// mapping of the QTL starts highlighted.
					if (highlightedQtlList.Any(item => item.QtlId == qtl.Qtl.QtlId && item.MappingId == qtl.MappingId))
					{
						qtlElem.IsStickyHighlighted = true;
					}
				}
				this.rootElement.AddChild(qtlElem);
			}
			this.SpreadQtlElements();
		}

		/// <summary>
		/// Reacts to highlight changes made anywhere through the manager. Items that are not
		/// QtlInfo, or that have no element on this map, are ignored.
		/// </summary>
		private void highlight_Changed(object sender, HighlightEventArgs e)
		{
			if (e.Item is QtlInfo info)
			{
				var element = this.rootElement.zList.OfType<QtlElement>()
					.FirstOrDefault(q => q.QtlMapping.Qtl.QtlId == info.QtlId && q.QtlMapping.MappingId == info.MappingId);
				if (element != null)
				{
					element.IsStickyHighlighted = e.IsHighlighted;
					element.Invalidate();
				}
			}
		}

		public int GetOptimumWidth()
		{
			// Widest right edge plus a margin and the offset. An empty list falls back to
			// MaxOrDefault's default of 0.
			return (int) (this.rootElement.zList
				.Select(child => child.RectInParent.Right)
				.MaxOrDefault(0f) + 3 + QTL_OFFSET_X);
		}

		public void SpreadQtlElements()
		{
			this.Relevel();
		}

		/// <summary>
		/// Bars are placed in order of decreasing span length, and each one's level becomes its X
		/// offset. Hidden bars are skipped, so they take up no level.
		/// </summary>
		public void Relevel()
		{
			var ld = new LevelDistributor();
			foreach (var qtl in this.rootElement.zList.OfType<QtlElement>().Where(q => q.IsVisible)
				.OrderByDescending(q => q.QtlMapping.MaxSpan.Length))
			{
				int level = ld.PlaceInterval(qtl.QtlMapping.MaxSpan);
				qtl.X = QTL_OFFSET_X + QtlTrack.CalculateXforLevel(level);
			}
		}
		/// <summary>
		/// Rebuilds all bars for the new study set but reuses the existing axis and logicalScale.
		/// </summary>
		public void ChangeStudyIds(ICollection<NumId> newStudyIds)
		{
			this.selectedStudyIdIds = newStudyIds;
			this.rootElement.ClearAllElements();
			this.rootElement.AddChild(this.axis, 0);
			this.AddQtlElements();
			this.Invalidate();
		}

		private void ChromStage_SizeChanged(object sender, EventArgs e)
		{
			// Skips a zero-length map, which would make the scale infinite, and any resize that
			// comes before the map is set.
			if (this.Map != null && Math.Abs(this.Map.Length - 0) > Qualara.GUI.GraphUtil.EPSILON)
			{
				// 40 is PADDING_Y above plus PADDING_Y below, which matches the Load calculation.
				this.logicalScale = (float) ((this.Height - 40)/ this.Map.Length);
				if (this.rootElement != null)
				{
					// Iterates a copy of the child list.
					var children = this.rootElement.GetElementListCopy();
					foreach (AbstractBaseElement child in children)
					{
						if (child is ChromElement)
						{
							child.Height = this.Height - 40;
						}
						else if (child is QtlElement)
						{
							var qtl = child as QtlElement;
							// Only the height and Y are rescaled. X keeps its level from Relevel,
							// and the peak position is rescaled with them.
							child.Height = (float) (qtl.QtlMapping.MaxSpan.Length*this.logicalScale);
							child.Y = (float) (qtl.QtlMapping.MaxSpan.Left - this.Map.Start)*this.logicalScale + PADDING_Y;
							qtl.LocalStartPipY = (float) (qtl.Span.Start - this.Map.Start)*this.logicalScale + PADDING_Y;
							qtl.LocalEndPipY = (float) (qtl.Span.End - this.Map.Start)*this.logicalScale + PADDING_Y;
							qtl.LocalPeakPosY = qtl.QtlMapping.PrecisePeakPos.HasValue ? (qtl.QtlMapping.PrecisePeakPos.Value - this.Map.Start) * this.logicalScale + PADDING_Y : null;
						}
					}
				}
			}
		}

		private void ChromStage_MouseEnter(object sender, EventArgs e)
		{
			this.Focus();
		}

		private void ChromStage_Paint(object sender, PaintEventArgs e)
		{
			if (this.IsSelected)
			{
				var rect = this.ClientRectangle;
				// Shrinking by one pixel keeps the outline's right and bottom edges inside the
				// client area.
				rect.Width -= 1;
				rect.Height -= 1;
				using (var pen = new Pen(Color.Yellow, 5))
				{
					e.Graphics.DrawRectangle(pen, rect);
				}
			}

			// Gives 20 when QTL names are shown and 10 otherwise. Relevel runs only when this
			// value differs from the one last seen, so toggling names re-spreads once.
			this.levelPitch = QtlElement.ShowName ? 20 : CHROM_ELEMENT_X;
			if (this.levelPitch != this.localLevelPitch)
			{
				this.localLevelPitch = this.levelPitch;
				this.SpreadQtlElements();
			}

			e.Graphics.DrawString(this.Map.MapName, Globals.FontMsft, Brushes.Black, 3, 3);
		}

		private void DefineSelectedQtl()
		{
			this.selectedQtlElement = null;
			foreach (QtlElement qtl in this.rootElement.zList.OfType<QtlElement>().ToArray())
			{
				if (qtl.IsHighlighted)
				{
					this.hideThisQTLToolStripMenuItem.Enabled = true;
					this.selectedQtlElement = qtl;
					return;
				}
			}
		}

		private void ChromStage_MouseDown(object sender, MouseEventArgs e)
		{
			if ((e.Button & MouseButtons.Right) > 0)
			{
				// Disabled first, so the item stays disabled unless DefineSelectedQtl finds a
				// highlighted bar under the pointer.
				this.hideThisQTLToolStripMenuItem.Enabled = false;
				this.DefineSelectedQtl();
				this.showQTLNamesToolStripMenuItem.Checked = QtlElement.ShowName;
				this.contextMenuStrip1.Show(this.PointToScreen(e.Location));
			}

			// Raised for every button, after any context menu is shown.
			if (this.MouseClicked != null)
			{
				this.MouseClicked(this, e);
			}
		}

		/// <summary>
		/// Matches by QtlId only, so every mapping of that QTL on this map is shown or hidden
		/// together.
		/// </summary>
		public void ShowHideQtl(QtlModel qtl, bool toShow)
		{
			if (qtl != null)
			{
				lock (this.rootElement.zList)
				{
					// ReSharper disable once AccessToForEachVariableInClosure
					foreach (var e in this.rootElement.zList.OfType<QtlElement>().Where(q => q.QtlMapping.Qtl.QtlId == qtl.QtlId))
					{
						e.IsVisible = toShow;
						e.QtlMapping.Qtl.IsVisible = toShow;
					}
				}
				this.Invalidate();
			}
		}

		public void ShowOnlyTheseQtls(IEnumerable<NumId> qtlIds)
		{
			// A QTL whose id is not in the set is hidden, so an empty sequence hides them all.
			var set = new HashSet<NumId>(qtlIds);
			lock (this.rootElement.zList)
			{
				foreach (var el in this.rootElement.zList.OfType<QtlElement>())
				{
					el.IsVisible = set.Contains(el.QtlMapping.Qtl.QtlId);
					el.QtlMapping.Qtl.IsVisible = el.IsVisible;
				}
			}
			this.Invalidate();
		}

		public void ShowAllQtls()
		{
			lock (this.rootElement.zList)
			{
				this.rootElement.zList.OfType<QtlElement>().ForEach(qtl => qtl.IsVisible = qtl.QtlMapping.Qtl.IsVisible = true);
			}
		}

		public bool IsQtlVisible(QtlModel qtl)
		{
			// Reads the model flag, not the element flag.
			return qtl.IsVisible;
		}

		public bool IsFiltered { get; set; }

		/// <summary>
		/// Reads the element flag, which "Hide this QTL" sets without the model flag.
		/// </summary>
		public List<NumId> GetShownQtlIds()
		{
			return this.rootElement.zList.OfType<QtlElement>().Where(e => e.IsVisible).Select(e => e.QtlMapping.Qtl.QtlId).ToList();
		}

		public List<NumId> GetHiddenQtlMappingIds()
		{
			return this.rootElement.GetElementListCopy().OfType<QtlElement>()
				.Where(qtlElement => !qtlElement.IsVisible)
				.Select(qtlElement => qtlElement.QtlMapping.MappingId).ToList();
		}

		/// <summary>
		/// Matches by MappingId and returns how many elements were hidden. An empty collection
		/// returns 0 without scanning.
		/// </summary>
		public int HideQtls(ICollection<NumId> qtlMappingIds)
		{
			if (qtlMappingIds == null)
			{
				throw new ArgumentNullException(nameof(qtlMappingIds));
			}

			if (qtlMappingIds.Count == 0)
			{
				return 0;
			}

			var qtlElements = this.rootElement.GetElementListCopy().OfType<QtlElement>()
				.Where(qtlElement => qtlMappingIds.Contains(qtlElement.QtlMapping.MappingId))
				.ToArray();

			foreach (var qtlElement in qtlElements)
			{
				qtlElement.IsVisible = false;
				qtlElement.QtlMapping.Qtl.IsVisible = false;
			}

			return qtlElements.Count();
		}

		private void hideThisQTLToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.selectedQtlElement != null)
			{
				// Sets only the element flag, so the model flag of this QTL is left unchanged.
				this.selectedQtlElement.IsVisible = false;
				this.Invalidate();
			}
		}

		private void hideQTLsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var arr = new SortableBindingList<QtlMappingModel>();
			foreach (QtlElement qElement in this.rootElement.GetElementListCopy().OfType<QtlElement>())
			{
				var qtl = qElement.QtlMapping;
				// Copies each element's flag into the model first, so the filter form also
				// reflects bars hidden with "Hide this QTL".
				qtl.Qtl.IsVisible = qElement.IsVisible;
				arr.Add(qtl);
			}

			var mapSet = this.parent.TreeStore.LoadMapSet(this.Map.MapSetId);
			// Passes this control, which implements IShowHideQtl, so the form can call back into
			// it.
			var f = new QtlFilterForm(arr, this, this.Map.MapName, mapSet);
			f.ShowDialog();
		}

		private void showQTLNamesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.parent.SpreadQtlElements();
		}

		public void ResetPositions()
		{
			this.rootElement.ScaleY = 1;
			this.rootElement.Location = new PointF(0, 0);
			this.Invalidate();
		}

		public IEnumerable<QtlMappingModel> GetQtls()
		{
			return this.rootElement.GetElementListCopy().OfType<QtlElement>().Select(e => e.QtlMapping);
		}
	}
}
