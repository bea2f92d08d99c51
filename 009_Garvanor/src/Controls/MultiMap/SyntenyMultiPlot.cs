/*
 * Maintains a grid of synteny plots in which each cell compares one x-axis line map with one
 * y-axis line map. Update applies a change at once if at least 125 ms have passed since the last
 * applied update; otherwise it OR-s the flags into a pending set and restarts a timer that replays
 * them later. DoUpdate runs on the UI thread and reads the flag bits to decide what to do: rebuild
 * the axis maps, recolor clusters, repopulate cells from connector sets, refresh neighbor and
 * enabled-connector state, update shadows or update the busy overlay, with at most one repaint at
 * the end. Cells are cached by ordered line pair across rebuilds and reused while their maps are
 * unchanged. Header drag and inversion events go to the controller.
 */
#region Using Directives

using System;
using Qualara;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Statistics.Clustering;
using Qualara.Threading;

using NorveRel.MultiMap;

using TorleNex.GraphicsDX;
using TorleNex.MatrixChart;

using JetBrains.Annotations;

#endregion

namespace Garvanor.Controls.MultiMap {
	/// <summary>
	/// Cached cells and the connector sets fetched from the controller are the shared state that
	/// RebuildMaps, RebuildPlots and PopulateCell read and replace.
	/// </summary>
	public class SyntenyMultiPlot : MultiMapPlotBase<ISyntenyController>, IMultiMapView, IRelatedLineCellHost {
		#region Constants and Directives

		/// <summary>
		/// Serves as both the minimum gap between applied updates and the period of the deferral
		/// timer.
		/// </summary>
		private const int UPDATE_INTERVAL_MILLIS = 125;
		#endregion

		#region Fields

		private readonly QualaraTimer updateTimer;
		private readonly System.Diagnostics.Stopwatch updateWatch;
		/// <summary>
		/// Holds the flags that arrive inside the throttle window, OR-ed together until the timer
		/// replays them.
		/// </summary>
		private MultiMapUpdate pendingUpdates;

		/// <summary>
		/// Holds the line pairs whose connectors are enabled. It is replaced only when the host's
		/// set differs by content, so an unchanged set causes no repaint.
		/// </summary>
		private HashSet<ConnectorSetKey> connectedLines;
		/// <summary>
		/// Maps a line pair to its oriented form. CanRenderChekbox checks whether the stored
		/// FromLine is the plot's reference line.
		/// </summary>
		private IDictionary<ConnectorSetKey, ConnectorSetKey> neighborLines;
		private IVarietyLine referenceLine;

		/// <summary>
		/// Persists across RebuildMaps calls. The per-call IPlotCell array is rebuilt from it each
		/// time, and entries for pairs no longer displayed are removed.
		/// </summary>
		private readonly IDictionary<LinePairKey, EmbeddedCell> cells;
		/// <summary>
		/// Holds the last result of GetAllConnectors, which PopulateCell and ToggleConnectors reuse
		/// without asking the controller again.
		/// </summary>
		private IDictionary<ConnectorSetKey, ConnectorSet> connectors;

		private bool enableRibbons;
		private ConnectorClusteringOptions clusteringOptions;

		#region Title fonts

		[NotNull]
		private IBrushDX titleFontBrush;

		private Color _titleFontColor;

		[NotNull]
		private IBrushDX titleFontBackBrush;

		private Color _titleFontBackColor;

		/// <summary>
		/// Assigning a different color disposes the cached brush and nulls it so the old color is
		/// not kept. Assigning the same color keeps the brush.
		/// </summary>
		public Color TitleFontColor {
			get => _titleFontColor;
			set {
				if (!Equals(_titleFontColor, value)) {
					_titleFontColor = value;
					titleFontBrush?.Dispose();
					titleFontBrush = null;
				}
			}
		}

		public Color TitleFontBackColor {
			get => _titleFontBackColor;
			set {
				if (!Equals(_titleFontBackColor, value)) {
					_titleFontBackColor = value;
					titleFontBackBrush?.Dispose();
					titleFontBackBrush = null;
				}
			}
		}

		#endregion

		#region Prefixes

		private string xPrefix;
		private string yPrefix;

		#endregion

		/// <summary>
		/// FindCell sets this to the cell for the reversed line pair whenever it finds a
		/// RelatedLineCell.
		/// </summary>
		private IRelatedLineCell mirroredCell;

		#endregion

		#region MultiMap properties

		/// <summary>
		/// The getter returns null when the parent controller is not a synteny controller, and most
		/// methods below then do nothing.
		/// </summary>
		private ISyntenyController SyntenyController {
			get => ParentController as ISyntenyController;
			set => ParentController = value;
		}

		public MultiMapUpdate SupportedUpdates => unchecked((MultiMapUpdate)(-3169));
		#endregion

		/// <summary>
		/// Returns true before any clustering options have been received.
		/// </summary>
		public bool DrawClusterBounds => clusteringOptions == null || clusteringOptions.MultiColor;

		/// <summary>
		/// Pinned-ribbon changes skip the throttle and are removed from the flags. For example, if
		/// only PinnedRibbons is set, nothing else is queued. For other flags arriving 40 ms after
		/// the last applied update, the flags are queued and the timer restarts, so a burst of
		/// calls collapses into one later update.
		/// </summary>
		public void Update(MultiMapUpdate updates) {
			if (ParentController == null) return;
			if ((updates & MultiMapUpdate.PinnedRibbons) > 0) {
				if (UpdatePinnedRibbon()) MultiPlot.Refresh();
				updates &= ~MultiMapUpdate.PinnedRibbons;
			}
			if (updates == MultiMapUpdate.None) return;
			if (updateWatch.ElapsedMilliseconds >= UPDATE_INTERVAL_MILLIS) DoUpdate(updates);
			else {
				pendingUpdates |= updates;
				updateTimer.Reset();
			}
		}

		/// <summary>
		/// The order matters: prefixes are read before RebuildMaps uses them for labels, maps are
		/// rebuilt before RebuildPlots fills them, and the stopwatch restarts last to open the next
		/// throttle window.
		/// </summary>
		private void DoUpdate(MultiMapUpdate updates) {
			ParentControl.OnUiThread(() => {
				var repaint = false;
				var controller = SyntenyController;
				if (controller == null) return;
				var parentController = controller.GetHostController();
				var displayMode = controller.DisplayMode;

				var axesChanged = (updates & MultiMapUpdate.AxisPrefixes) != 0;
				if (axesChanged) controller.GetAxisPrefixes(out xPrefix, out yPrefix);

				var refChanged = (updates & MultiMapUpdate.Reference) != 0;
				var modeChanged = (updates & MultiMapUpdate.Config) != 0;
				var mapsChanged = (updates & (MultiMapUpdate.DisplayedLines | MultiMapUpdate.LineProperties)) != 0;

				var newCells = false;

				if (refChanged) {
					var titles = controller.GetAxisTitles();
					MultiPlot.SetAxisTitles(titles.XAxisTitle, titles.YAxisTitle);
				}

				if (refChanged || modeChanged || axesChanged || mapsChanged) {
					referenceLine = parentController?.ReferenceLine;
					// The && binds first, so a reference change, or a mode change while in Full
					// mode, forces SetCells even when every cell was reused.
					newCells = refChanged || modeChanged && displayMode == MatrixDisplayMode.Full;
					RebuildMaps(newCells);
				}

				var repopulateCells = false;
				var needNewRibbons = (updates & (MultiMapUpdate.Ribbons | MultiMapUpdate.Connectors)) != 0;

				if (needNewRibbons || ((updates & MultiMapUpdate.RibbonOptions) != 0)) {
					var oldRibbons = enableRibbons;
					enableRibbons = ParentController.EnableRibbons;
					// When no options exist yet this defaults to true, so the first options with
					// MultiColor off trigger a recolor.
					bool previousMultiColor = clusteringOptions?.MultiColor ?? true;
					clusteringOptions = ParentController.ClusteringOptions;
					bool needNewColors = previousMultiColor != clusteringOptions.MultiColor;

					// Cells are repopulated when ribbons or connectors changed, when ribbons were
					// just switched off, or when the color scheme flipped.
					if (needNewRibbons || oldRibbons && !enableRibbons || needNewColors) {
						if (needNewColors) SetPointColors();
						repopulateCells = true;
						repaint = true;
					}
				}

				if ((updates & MultiMapUpdate.PinnedRibbons) != 0 && UpdatePinnedRibbon()) repaint = true;

				if ((updates & (MultiMapUpdate.Connectors | MultiMapUpdate.Config)) != 0 && parentController != null) {
					neighborLines = parentController.GetOrientedNeighbors();
					repaint = true;
				}
				// Setting this after RebuildMaps means a Features change refreshes only the axis
				// shadows and repaints; it does not force SetCells.
				if ((updates & MultiMapUpdate.Features) != 0) newCells = true;
				if (mapsChanged && parentController != null) {
					var enabledConnectors = parentController.EnabledConnectors;
					if (!connectedLines.ContainsSameElements(enabledConnectors)) {
						connectedLines = enabledConnectors;
						repaint = true;
					}
				}

				if (repopulateCells) RebuildPlots();

				if (newCells) {
					SyntenyController.GetMissingFeatureShadows(out var shadows, out var partials);
					MultiPlot.SetAxisShadows(shadows, partials);
					repaint = true;
				}

				if ((updates & MultiMapUpdate.Busy) != 0) {
					var busy = ParentController.Busy;
					MultiPlot.SpinnerVisible = busy;
					// The "No data" label appears only when the controller is idle and empty;
					// otherwise the label is cleared.
					MultiPlot.OverlayLabelText = busy || !controller.IsEmpty ? null : "No data";
					repaint = true;
				}

				if (repaint) MultiPlot.Refresh();
				updateWatch.Restart();
			});
		}

		private void SetPointColors() {
			var clusterColors = MultiMapUtils.CreateClusterColors(clusteringOptions?.MultiColor);
			SetPointColors(clusterColors);
		}

		/// <summary>
		/// The lambda reads the field rather than the local copy, so bits OR-ed in after the timer
		/// fired are included in the replay.
		/// </summary>
		private void updateTimer_Elapsed(object sender, ElapsedEventArgs e) {
			var updates = pendingUpdates;
			updateTimer.Stop();
			if (updates != 0) {
				ParentControl.OnUiThread(() => {
					DoUpdate(pendingUpdates);
					pendingUpdates = 0;
				});
			}
		}

		/// <summary>
		/// Clears the pinned ribbon, then builds row and column layout options. Missing cells are
		/// created and cells whose maps or plot kind no longer fit are replaced, after which either
		/// the whole grid is set or only the options are updated.
		/// </summary>
		private void RebuildMaps(bool forceRebuild = false) {
			var controller = SyntenyController;
			if (controller == null) return;
			PinnedRibbon = null;

			controller.GetAxisMaps(out var xMaps, out var yMaps);
			var displayMode = controller.DisplayMode;

			// If either axis has no maps, the grid is cleared and the cell cache is left as it is.
			if (xMaps == null || yMaps == null || xMaps.Count == 0 || yMaps.Count == 0) {
				MultiPlot.Clear();
				return;
			}

			// When both axes hold the same maps, they share one list and one set of options.
			bool diagonal = ReferenceEquals(xMaps, yMaps) || xMaps.SafeSequenceEqual(yMaps);
			if (diagonal) yMaps = xMaps;

			var columnCount = xMaps.Count;

			IList<LayoutOptions> xOptions;
			// Diagonal mode drops the last column. For example, with 4 maps the grid has 4 rows
			// and 3 columns.
			if (displayMode == MatrixDisplayMode.Diagonal) {
				columnCount -= 1;
				xOptions = BuildOptions(xMaps.Take(columnCount), xPrefix);
			}
			else xOptions = BuildOptions(xMaps, xPrefix);

			var yOptions = diagonal ? xOptions : BuildOptions(yMaps, yPrefix);

			// Contains every x/y pair, including pairs in a dropped column, so cached cells for
			// those pairs are kept.
			var lines = new HashSet<LinePairKey>();
			foreach (var xMap in xMaps) foreach (var yMap in yMaps) lines.Add(new LinePairKey(xMap, yMap));
			bool madeNewCells = false;

			var cells = new IPlotCell[yOptions.Count, columnCount];

			foreach (var key in this.cells.Keys.ToList()) {
				if (!lines.Contains(key)) {
					this.cells.Remove(key);
					madeNewCells = true;
				}
			}

			for (var xIndex = 0; xIndex < columnCount; xIndex++) {
				var xMap = xMaps[xIndex];
				for (var yIndex = 0; yIndex < yMaps.Count; yIndex++) {
					var yMap = yMaps[yIndex];
					var key = new LinePairKey(xMap, yMap);
					// An existing cell is reused unless its maps differ in id, name, length, start
					// or unit, or its plot kind no longer fits the display mode and position.
					if (!this.cells.TryGetValue(key, out var cell) || RelevantMapPropertiesChanged(cell, xMap, yMap) ||
					    (cell.Cell is ConnectorCountPlot) != (displayMode != MatrixDisplayMode.Full && xIndex > yIndex)) {
						IRelatedLineCell plot;
						if (displayMode != MatrixDisplayMode.Full && xIndex > yIndex) {
							plot = new ConnectorCountPlot(xMap, yMap) {
								MultiMapColors = MultiMapColors
							};
						}
						else {
							plot = new RelatedLineCell(xMap, yMap, this) {
								HighlightPointUnderMouse = false,
								HostControl = ParentControl,
								DotPlotCellColors = MultiMapColors
							};
						}

						cell = new EmbeddedCell(xIndex, yIndex, plot);
						PopulateCell(key, cell);
						this.cells[key] = cell;
						madeNewCells = true;
					}

					// The array is indexed as [row, column], so the y index comes first.
					cells[yIndex, xIndex] = cell.Cell;
				}
			}

			// Replacing the whole grid happens only when a cell was added, removed or replaced, or
			// when forced; otherwise only the labels and lengths change.
			if (madeNewCells || forceRebuild) MultiPlot.SetCells(cells, yOptions, xOptions);
			else MultiPlot.SetOptions(yOptions, xOptions);
			MultiPlot?.RepaintCells();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool RelevantMapPropertiesChanged(EmbeddedCell cell, IVarietyLine xMap, IVarietyLine yMap) {
			if (!(cell.Cell is IRelatedLineCell plot)) return true;
			return RelevantMapPropertiesChanged(plot.ReferenceLine, xMap) || RelevantMapPropertiesChanged(plot.ConnectedLine, yMap);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool RelevantMapPropertiesChanged(IVarietyLine oldMap, IVarietyLine newMap) {
			// Two null maps count as unchanged; a null map paired with a non-null one counts as
			// changed.
			if (oldMap == null) return newMap != null;
			if (newMap == null) return true;
			return oldMap.LineId != newMap.LineId || oldMap.DisplayName != newMap.DisplayName || Math.Abs(oldMap.Length - newMap.Length) > double.Epsilon ||
			       Math.Abs(oldMap.MinCoord - newMap.MinCoord) > double.Epsilon || oldMap.DistanceUnit != newMap.DistanceUnit;
		}

		/// <summary>
		/// Refetches all connector sets and repopulates only the cells whose content no longer
		/// matches. It returns without changing any cell when the controller yields no sets.
		/// </summary>
		private void RebuildPlots() {
			var controller = SyntenyController;
			if (controller == null) return;
			connectors = controller.GetAllConnectors();
			if (connectors == null || connectors.Count == 0) return;
			bool newCells = false;
			foreach (var kvp in cells) {
				var xy = kvp.Key;
				if (xy.XLine == null || xy.YLine == null) continue;

				var cell = kvp.Value;
				if (!connectors.TryGetValue(new ConnectorSetKey(xy.XLine, xy.YLine), out var set)) continue;

				// We check if they are different enough to warrant a new bitmap, either due to the type of cell
				// that's currently there (existing object can be reused), the number of ribbons or the actual coordinates
				if (!(cell.Cell is IRelatedLineCell plot)) continue;

				if (set.Ribbons == null) {
					// Without ribbons, a cell is current when it has no clusters and its point
					// count equals the set's connector count.
					if ((plot.Clusters?.Count ?? 0) == 0 && plot.TotalPointCount == (set.Connectors?.Count ?? 0)) continue;
				}
				else {
					// With ribbons, a cell is current when it has one more cluster than the set
					// has ribbons, and when its colored clusters' bounds match the set's ribbon
					// bounds in order, compared symmetrically.
					if ((plot.Clusters?.Count ?? 0) == set.Ribbons.Count + 1 && (plot.Clusters?.OfType<RibbonPointCluster<ILineConnector>>()
					                                                                .Where(c => c.ColorIndex != -1).Select(c => c.RibbonBounds) ?? new RibbonCoords[0])
							                                                                .SafeSequenceEqual(set.Ribbons.Select(c => c.Bounds),
								                                                                RibbonCoords.EqualsSymmetrical)) continue;
				}

				newCells |= PopulateCell(xy, cell, set);
			}

			if (newCells) MultiPlot?.RepaintCells();
		}

		/// <summary>
		/// Returns true when the cell's content changed. If no set is passed, it looks one up in
		/// the cached connectors; if none is found there, it clears the cell's points and clusters.
		/// </summary>
		private bool PopulateCell(LinePairKey key, EmbeddedCell cell, ConnectorSet set = null) {
			if (set == null) connectors?.TryGetValue(new ConnectorSetKey(key.XLine, key.YLine), out set);
			var plot = (IRelatedLineCell)cell.Cell;
			if (set == null) {
				if (plot.Clusters != null || plot.Points != null) {
					plot.Clusters = null;
					plot.Points = null;
					return true;
				}
			}
			else if (MultiMapUtils.PopulateMatrixCell(plot, set, key.XLine, key.YLine, enableRibbons, ClusterColors)) {
				// The bitmap is dropped only after a successful population, so an unchanged cell
				// keeps its rendered image.
				plot.ClearBitmap();
				return true;
			}

			return false;
		}

		/// <summary>
		/// A null map yields a NaN-length, unlabeled entry. The prefix is removed by length alone:
		/// with prefix "Chr", "Chr1A" becomes "1A" and "X" becomes "".
		/// </summary>
		private IList<LayoutOptions> BuildOptions(IEnumerable<IVarietyLine> maps, string prefix) {
			var options = new List<LayoutOptions>();
			var prefixLength = string.IsNullOrEmpty(prefix) ? 0 : prefix.Length;
			foreach (var map in maps) {
				if (map == null) options.Add(new LayoutOptions(double.NaN, string.Empty));
				else {
					var label = map.DisplayName ?? string.Empty;
					if (prefixLength > 0) label = label.Substring(Math.Min(prefixLength, label.Length));
					var length = map.Length;
					// A zero length becomes NaN, so the layout receives no usable length for that
					// map.
					if (Math.Abs(length) < double.Epsilon) length = double.NaN;
					options.Add(new LayoutOptions(length, label, map.Inverted));
				}
			}

			return options;
		}

		#region IMultiMapView Members

		/// <summary>
		/// Tries the pair in the given order first, then reversed. If a pair is found but holds a
		/// count plot, the method returns null without trying the other order.
		/// </summary>
		protected override IRelatedLineCell FindCell(ConnectorSetKey? lines) {
			if (lines == null || cells == null) return null;

			// Find top-right triangle plot first
			var from = lines.Value.FromLine;
			var to = lines.Value.ToLine;
			if (cells.TryGetValue(new LinePairKey(from, to), out var cell)) {
				var plot = cell.Cell as RelatedLineCell;
				if (plot != null) {
					// If there is a plot in the top-right triangle, check if there is another one in the bottom-left triangle
					cells.TryGetValue(new LinePairKey(to, from), out cell);
					mirroredCell = cell.Cell as IRelatedLineCell;
				}

				return plot;
			}

			// Otherwise just find the bottom-left triangle plot
			if (cells.TryGetValue(new LinePairKey(to, from), out cell)) {
				var plot = cell.Cell as RelatedLineCell;
				if (plot != null) {
					// If there is a plot in the bottom-left triangle, check if there is another one in the top-right triangle
					cells.TryGetValue(new LinePairKey(from, to), out cell);
					mirroredCell = cell.Cell as IRelatedLineCell;
				}

				return plot;
			}

			return null;
		}

		/// <summary>
		/// Returns false in Full mode. Otherwise it allows a checkbox on plots anchored at the
		/// reference line, or on plots whose neighbor orientation starts from their own reference
		/// line.
		/// </summary>
		protected override bool CanRenderChekbox(IRelatedLineCell plot) {
			var controller = SyntenyController;
			if (controller == null || controller.DisplayMode == MatrixDisplayMode.Full) return false;
			if (Equals(plot.ReferenceLine, referenceLine)) return true;
			var set = new ConnectorSetKey(plot.ReferenceLine, plot.ConnectedLine);
			return neighborLines != null && neighborLines.TryGetValue(set, out set) &&
			       Equals(set.FromLine, plot.ReferenceLine);
		}

		protected override bool ConnectorsEnabled(IVarietyLine line1, IVarietyLine line2) {
			var controller = SyntenyController;
			if (controller == null || controller.DisplayMode == MatrixDisplayMode.Full || controller.GetHostController() == null) return false;
			return connectedLines != null && connectedLines.Contains(new ConnectorSetKey(line1, line2));
		}

		/// <summary>
		/// Enabling first passes any cached set to the host. The call then depends on whether
		/// either line is the reference line; if neither is, the pair is handled as neighbors.
		/// </summary>
		protected override void ToggleConnectors(IVarietyLine line1, IVarietyLine line2, bool connectorsCurrentlyEnabled) {
			var controller = SyntenyController;
			if (controller == null || controller.DisplayMode == MatrixDisplayMode.Full) return;
			var hostController = controller.GetHostController();
			if (hostController == null) return;
			var refLine = hostController.ReferenceLine;
			var makeMissing = !connectorsCurrentlyEnabled;
			var key = new ConnectorSetKey(line1, line2);

			ConnectorSet set = null;
			if (makeMissing) {
				connectors.TryGetValue(key, out set);
				if (set != null) hostController.InjectConnectors(new[] { set });
			}

			if (Equals(line1, refLine))
				hostController.EnableConnectors(line2, makeMissing);
			else if (Equals(line2, refLine))
				hostController.EnableConnectors(line1, makeMissing);
			else
				hostController.EnableNeighborConnectors(key, makeMissing);
		}

		protected override void SignalPinnedRibbon(RibbonHighlight newPinnedRibbon) {
			if (SyntenyController?.GetHostController() != null) SyntenyController.PinnedRibbon = newPinnedRibbon;
		}
		#endregion

		/// <summary>
		/// The stopwatch starts at construction, so Update calls in the first 125 ms are deferred
		/// to the timer.
		/// </summary>
		public SyntenyMultiPlot(IMultiPlot multiPlot, [NotNull]Control parentControl, string name = nameof(MultiPlot)) : base(multiPlot, parentControl, name) {
			connectedLines = new HashSet<ConnectorSetKey>();
			updateTimer = new QualaraTimer(UPDATE_INTERVAL_MILLIS);
			updateTimer.Elapsed += updateTimer_Elapsed;
			updateWatch = new System.Diagnostics.Stopwatch();
			updateWatch.Start();
			pendingUpdates = 0;

			// The brushes start null; the setters' null-conditional Dispose handles that case.
			TitleFontBackColor = Color.Gray;
			TitleFontColor = Color.White;

			cells = new Dictionary<LinePairKey, EmbeddedCell>();
			MultiPlot.HeaderDragDrop += MultiPlot_HeaderDragDrop;
			MultiPlot.HeaderInversionClick += MultiPlot_HeaderInversionClick;
		}

		public override void Dispose() {
			updateTimer.Dispose();
			base.Dispose();

			if (titleFontBrush != null) {
				titleFontBrush.Dispose();
				titleFontBrush = null;
			}

			if (titleFontBackBrush != null) {
				titleFontBackBrush.Dispose();
				titleFontBackBrush = null;
			}
		}

		/// <summary>
		/// An index of -1 means that axis was not moved.
		/// </summary>
		private void MultiPlot_HeaderDragDrop(object sender, HeaderDragDropEventArgs e) {
			var controller = SyntenyController;
			if (controller == null) return;
			if (e.OldRowIndex != -1) {
				controller.MoveRow(e.OldRowIndex, e.NewRowIndex);
			}

			if (e.OldColumnIndex != -1) {
				controller.MoveColumn(e.OldColumnIndex, e.NewColumnIndex);
			}

		}

		private void MultiPlot_HeaderInversionClick(object sender, HeaderInversionEventArgs e) {
			var controller = SyntenyController;
			if (controller == null || e.InvertedHeaderIndex < 0) return;
			switch (e.Inversion) {
				case HeaderInversionEventArgs.InversionType.Row:
					controller.SetRowInverted(e.InvertedHeaderIndex, e.NewInvertedValue);
					break;
				case HeaderInversionEventArgs.InversionType.Column:
					controller.SetColumnInverted(e.InvertedHeaderIndex, e.NewInvertedValue);
					break;
			}

		}
	}

	/// <summary>
	/// Ordered pair of lines; (a, b) and (b, a) are different keys because both Equals and the
	/// 397-multiplied hash depend on order, which is why FindCell looks up both orders.
	/// </summary>
	internal struct LinePairKey : IEquatable<LinePairKey> {
		[NotNull]
		public readonly IVarietyLine XLine;

		[NotNull]
		public readonly IVarietyLine YLine;

		public LinePairKey([NotNull]IVarietyLine xLine, [NotNull]IVarietyLine yLine) {
			XLine = xLine;
			YLine = yLine;
		}

		/// <summary>
		/// Calls Equals on XLine and YLine directly, so neither may be null.
		/// </summary>
		public bool Equals(LinePairKey other) {
			return XLine.Equals(other.XLine) && YLine.Equals(other.YLine);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			return obj is LinePairKey && Equals((LinePairKey)obj);
		}

		public override int GetHashCode() {
			unchecked { return (XLine.GetHashCode() * 397) ^ YLine.GetHashCode(); }
		}
	}
}
