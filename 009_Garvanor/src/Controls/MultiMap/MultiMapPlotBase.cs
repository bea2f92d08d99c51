/*
 * Base for wrappers around an IMultiPlot. The constructor subscribes to the plot's mouse and
 * update events and installs this class's highlight and cell-overlay render callbacks. Mouse moves
 * record which checkbox rectangle is under the pointer. That rectangle then decides both the
 * highlighted overlay icon and whether a left click toggles connectors. After each plot update,
 * the cluster under the mouse becomes the pinned ribbon, which is drawn as a highlight. Subclasses
 * supply cell lookup, pin notification and the toggle action, and may override ConnectorsEnabled
 * and CanRenderChekbox.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using Qualara.GUI;
using Qualara.Common;
using Qualara.Statistics.Clustering;
using TorleNex.GraphicsDX;
using static NorveRel.CommonModels.Maps;
using NorveRel.MultiMap;
using TorleNex.MatrixChart;

namespace Garvanor.Controls.MultiMap
{
	public abstract class MultiMapPlotBase<TController>
	{
		public readonly IMultiPlot MultiPlot;
		protected readonly System.Windows.Forms.Control ParentControl;

		protected RibbonHighlight PinnedRibbon;
		protected IRelatedLineCell PinnedCell;
		/// <summary>
		/// Holds Rectangle.Empty when no checkbox is under the mouse. It is compared by value
		/// against recomputed icon rectangles.
		/// </summary>
		private Rectangle checkIconUnderMouse;

		private RelatedLineCell cellUnderMouse;
		private RibbonPointCluster<ILineConnector> clusterUnderMouse;
		protected ClusterColors ClusterColors;
		protected MultiMapColors MultiMapColors;

		protected TController _parentController;

		protected abstract void SignalPinnedRibbon(RibbonHighlight newPinnedRibbon);
		protected abstract IRelatedLineCell FindCell(ConnectorSetKey? lines);
		protected abstract void ToggleConnectors(IVarietyLine referenceLine, IVarietyLine connectedLine, bool connectorsCurrentlyEnabled);

		public MultiMapPlotBase(IMultiPlot multiPlot, System.Windows.Forms.Control parentControl, string name = "MultiPlot")
		{
			MultiPlot = multiPlot;

			MultiPlot.Updated += multiPlot_Updated;

			multiPlot.RenderHighlightHandler = RenderHighlight;
			multiPlot.RenderCellOverlayHandler = RenderCellOverlay;

			multiPlot.CellMouseMove += CellMouseMove;
			multiPlot.CellMouseClick += CellMouseClick;
			multiPlot.CellUnderMouseChanged += CellUnderMouseChanged;

			MultiMapColors = new MultiMapColors();

			Name = name;
			ParentControl = parentControl;

			// The previous ClusterColors is still null at this point, so nothing gets disposed.
			SetPointColors(MultiMapUtils.CreateClusterColors(true));

			PinnedRibbon = null;
			PinnedCell = null;
			cellUnderMouse = null;
			clusterUnderMouse = null;

			RenderOverlayIcons = true;
		}

		public void SetPointColors(IList<Color> dirColors, IList<Color> oppColors, Color noiseColor)
		{
			SetPointColors(new ClusterColors(new ClusterColorSpec { DirColors = dirColors,
				OppColors = oppColors, DefaultColor = Color.Teal, NoiseColor = noiseColor }));
		}

		public void SetPointColors(ClusterColors newClusterColors)
		{
			// The old color set is disposed before it is replaced, so callers must not keep using
			// an instance they swapped out.
			ClusterColors?.Dispose();
			ClusterColors = newClusterColors;
		}

		public ClusterColorSpec ClusterColorSpec => ClusterColors?.Spec ?? default;

		public virtual void Dispose()
		{
			MultiPlot.Clear();
		}

		public IMultiMapControllerBase ParentController
		{
			get
			{
				return _parentController as IMultiMapControllerBase;
			}
			set
			{
				// The comparison is by reference, so the same instance returns early. Null is
				// accepted and clears the controller, and a controller that is not a TController
				// throws ArgumentException.
				if ((object)_parentController == value)
					return;

				if (value != null && !(value is TController))
					throw new ArgumentException("Expected " + typeof(TController).Name + " but got " + value.GetType().Name, nameof(value));

				_parentController = (TController)value;
			}
		}

		public string Name { get; private set; }

		protected virtual LayoutOptions CreateLineOptions(IVarietyLine line)
		{
			// The weight is the line length only for centimetre lines with a non-zero length. Null
			// lines and other units get NaN.
			return new LayoutOptions(
				weight:				line != null && line.DistanceUnit == DistanceUnitTypes.CM_DU && Math.Abs(line.Length) > double.Epsilon ? line.Length : double.NaN,
				name:				line != null ? line.DisplayName : null,
				inverted:			false
				);
		}

		protected virtual bool UpdatePinnedRibbon()
		{
			var controller = ParentController;
			if (controller != null)
			{
				var ribbon = controller.PinnedRibbon;

				// The static object.Equals tolerates nulls. A true return tells the caller that
				// the pin changed and a repaint is needed.
				if (!Equals(ribbon, PinnedRibbon))
				{
					PinnedRibbon = ribbon;
					PinnedCell = FindCell(ribbon?.Lines);
					return true;
				}
			}

			return false;
		}

		protected virtual void RenderHighlight(TorleNex.GraphicsDX.GraphicsDX g, Rectangle screenRect, bool forceOffScreen)
		{
			if (forceOffScreen)
				return;

			IPointCluster<ILineConnector> mouseCluster = null;

			RelatedLineCell cell = MultiPlot.CellUnderMouse.Cell as RelatedLineCell;
			if (cell != null)
			{
				mouseCluster = cell.ClusterUnderMouse;
				if (mouseCluster != null)
					g.FillRectangle(MultiMapColors.PinnedClusterColor, cell.GetClusterBounds(mouseCluster));
			}

			var pinnedCell = PinnedCell as RelatedLineCell;
			var pinnedRibbon = PinnedRibbon;

			if (pinnedRibbon != null && pinnedCell != null)
			{
				// This skips repainting the pinned cluster when the mouse cluster has the same
				// cluster number. Only the number is compared, not the cell.
				if (mouseCluster == null || pinnedRibbon.ClusterNo != mouseCluster.ClusterNo)
				{
					var pinnedClusterBounds = pinnedCell.GetClusterBounds(pinnedRibbon.ClusterNo);
					if (!pinnedClusterBounds.IsEmpty)
						g.FillRectangle(MultiMapColors.PinnedClusterColor, pinnedClusterBounds);
				}
			}
		}

		public bool RenderOverlayIcons { get; set; }

		public bool AllowHeaderDrag
		{
			get
			{
				return MultiPlot.AllowHeaderDrag;
			}
			set
			{
				MultiPlot.AllowHeaderDrag = value;
			}
		}

		protected virtual void CellMouseMove(object sender, CellMouseMoveEventArgs e)
		{
			// The rectangle is recomputed on every move, but the plot repaints only when it
			// differs from the stored one, which avoids a redraw per mouse event.
			var checkIconUnderMouse = Rectangle.Empty;
			if (RenderOverlayIcons)
			{
				var lineCell = e.Cell.Cell as RelatedLineCell;
				if (lineCell != null && CanRenderChekbox(lineCell))
				{
					var iconRect = GetCheckIconRectangle(lineCell);
					if (!iconRect.IsEmpty)
					{
						var p = e.MouseLocation;
						if (!p.IsEmpty && iconRect.Contains(p))
							checkIconUnderMouse = iconRect;
					}
				}
			}

			if (!Equals(checkIconUnderMouse, this.checkIconUnderMouse))
			{
				this.checkIconUnderMouse = checkIconUnderMouse;
				MultiPlot.Refresh();
			}
		}

		protected virtual void CellMouseClick(object sender, CellMouseClickEventArgs e)
		{
			// A click toggles only with the left button, inside the rectangle recorded by the last
			// mouse move. The current enabled state is passed along so the subclass can flip it.
			if (e.MouseEventArgs.Button == System.Windows.Forms.MouseButtons.Left && checkIconUnderMouse.Contains(e.MouseEventArgs.Location))
			{
				var lineCell = e.Cell.Cell as IRelatedLineCell;
				if (lineCell?.ReferenceLine != null && lineCell.ConnectedLine != null && CanRenderChekbox(lineCell))
					ToggleConnectors(lineCell.ReferenceLine, lineCell.ConnectedLine, ConnectorsEnabled(lineCell.ReferenceLine, lineCell.ConnectedLine));
			}
		}

		protected virtual bool CanRenderChekbox(IRelatedLineCell plot)
		{
			return true;
		}

		protected virtual void CellUnderMouseChanged(object sender, PlotCellEventArgs e)
		{
			// Leaving every cell clears the stored icon, which prevents a stale highlight and a
			// stale click target.
			if (e.NewCell.Cell == null && !checkIconUnderMouse.IsEmpty)
			{
				checkIconUnderMouse = Rectangle.Empty;
				MultiPlot.Refresh();
			}
		}

		protected virtual void RenderCellOverlay(GraphicsDX g, EmbeddedCell cell, bool forceOffScreen)
		{
			if (forceOffScreen || !RenderOverlayIcons)
				return;

			var lineCell = cell.Cell as RelatedLineCell;
			if (lineCell == null)
				return;

			if (!CanRenderChekbox(lineCell))
				return;

			var iconRect = GetCheckIconRectangle(lineCell);
			if (iconRect.IsEmpty)
				return;

			// The icon is highlighted only when its rectangle equals the one recorded under the
			// mouse.
			var highlighted = Equals(iconRect, checkIconUnderMouse);
			MultiMapUtils.RenderCheckbox(g, iconRect.X, iconRect.Y, ConnectorsEnabled(lineCell.ReferenceLine, lineCell.ConnectedLine), highlighted, !highlighted);
		}

		private Rectangle GetCheckIconRectangle(RelatedLineCell plot)
		{
			var screenRect = plot.ScreenRect;
			// Cells smaller than the checkbox get no icon, and an empty result also blocks
			// rendering and clicks.
			if (screenRect.Width < CheckBoxElement.WIDTH || screenRect.Height < CheckBoxElement.HEIGHT)
				return Rectangle.Empty;

			var parentRect = MultiPlot.ScreenRect;

			const int margin = 0;

			// The icon is anchored to the top-right of the cell's visible part. For example, a
			// cell at (100,50) sized 200x80 inside a plot with Right 250 and Top 60 gives x = 250
			// - 12 = 238 and y = 60. Because 72 does not exceed the cell's bottom of 130, y stays
			// at 60.
			var x = Math.Min(parentRect.Right, screenRect.Right) - CheckBoxElement.WIDTH - margin;
			var y = Math.Max(parentRect.Top, screenRect.Top);

			//Make sure the top doesn't go below the bottom.
			if (y + CheckBoxElement.HEIGHT > screenRect.Bottom)
				y = screenRect.Bottom - CheckBoxElement.HEIGHT;

			return new Rectangle(x, y, CheckBoxElement.WIDTH, CheckBoxElement.HEIGHT);
		}

		protected virtual bool ConnectorsEnabled(IVarietyLine line1, IVarietyLine line2)
		{
			// The default reports disabled, so checkboxes render unchecked unless a subclass
			// overrides this.
			return false;
		}

		private void multiPlot_Updated(object sender, EventArgs e)
		{
			var cell = MultiPlot.CellUnderMouse.Cell as RelatedLineCell;
			var cluster = cell?.ClusterUnderMouse;

			// The pin follows the cluster under the mouse after each update, and having no cluster
			// clears it. The subclass is signalled only when the pin actually changes.
			RibbonHighlight ribbon = cluster == null ? null : new RibbonHighlight(new ConnectorSetKey(cell.ReferenceLine, cell.ConnectedLine), cluster.ClusterNo);
			if (!Equals(ribbon, PinnedRibbon))
			{
				PinnedRibbon = ribbon;
				PinnedCell = FindCell(ribbon?.Lines);

				SignalPinnedRibbon(ribbon);
			}
		}
	}

	public struct ClusterColorSpec
	{
		public IList<Color> DirColors { get; set; }
		public IList<Color> OppColors { get; set; }
		public Color DefaultColor { get; set; }
		public Color NoiseColor { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Color GetColor(int clusterIndex, bool isDir)
		{
			// Cluster -1 maps to the noise color, and any other negative index maps to the default
			// color. Non-negative indices wrap around the list, so index 7 with 5 colors picks
			// entry 2.
			if (clusterIndex == -1)
				return NoiseColor;

			var colors = isDir ? DirColors : OppColors;
			if (colors == null || clusterIndex < 0)
				return DefaultColor;

			return colors[clusterIndex % colors.Count];
		}
	}

	public class ClusterColors : IDisposable
	{
		public readonly ClusterColorSpec Spec;
		public readonly IColorListDX PackedColorList;

		public ClusterColors(ClusterColorSpec spec)
		{
			Spec = spec;

			var colors = new List<Color>();
			// The palette is packed as direction colors, then opposite colors, then the default
			// color last. Both lists must be non-null here, even though GetColor tolerates null.
			colors.AddRange(spec.DirColors);
			colors.AddRange(spec.OppColors);
			colors.Add(spec.DefaultColor);

			PackedColorList = new ColorListDX(colors.ToArray(), spec.NoiseColor, null, 32, 5);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int TranslateRibbonColor(int index, ORI ori)
		{
			switch (ori)
			{
				case ORI.DIR:
					return index % Spec.DirColors.Count;
				case ORI.OPP:
					// Opposite-orientation indices are offset past the direction block. With 4
					// direction and 3 opposite colors, index 5 maps to 5 % 3 + 4 = 6.
					return index % Spec.OppColors.Count + Spec.DirColors.Count;
				case ORI.NO:
					return -1;
				default:
					throw new ArgumentException(nameof(ori));
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int TranslateNonRibbonColor(int index, bool isNoise)
		{
			// This returns -1 for noise and otherwise the packed list's last index.
			return isNoise ? -1 : PackedColorList.Count - 1;
		}

		public void Dispose()
		{
			(PackedColorList as IDisposable)?.Dispose();
		}
	}
}
