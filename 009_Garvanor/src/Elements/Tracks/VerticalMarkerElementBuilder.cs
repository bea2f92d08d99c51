using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;
using Qualara.Common;
using NorveRel.CommonModels;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles;
using Garvanor.Tiles.Marker;
using Garvanor.Tracks;

namespace Garvanor.Elements.Tracks
{
	/// <summary>
	/// The marker elements of a dense marker track on the map stage: markers are bars down the
	/// track at their map positions, labels stand to their right.
	/// </summary>
	public class VerticalMarkerElementBuilder : MarkerElementBuilder
	{
		/// <summary>
		/// The gap between a marker and its label, which the track bridges with a line.
		/// </summary>
		private const int LABEL_GAP = 12;

		private readonly DenseBpMarkerTrack track;

		public VerticalMarkerElementBuilder(DenseBpMarkerTrack track)
			: base((DenseBpMarkerTrackModel)track.Model)
		{
			this.track = track;
			TrackModel.TileProvider.AnyTileReady += (s, e) =>
			{
				Clear();
				track.Invalidate();
			};
		}

		private static int LabelHeight => (int)Math.Max(1, LabelElement.FontHeight > 0 ? LabelElement.FontHeight : Globals.FontLabel.Height);

		protected override MarkerScreenElement CreateElement(Graphics g, LightMarkerIntervalModel model)
		{
			Rectangle elementScreenRect = ComputeScreenRect(model, IsInverted);
			LabelsVisible = ScreenSize > 0 && CanShowLabels(ScreenSize);
			return new MarkerScreenElement(model)
			{
				ScreenRect = elementScreenRect,
				LabelScreenRect = LabelsVisible ? ComputeLabelScreenRect(g, elementScreenRect, model) : Rectangle.Empty
			};
		}

		protected override TileRenderArgs GetTiles(PaintEventArgs e)
		{
			if (track.DrawingControl == null || track.Model?.MapModel == null)
			{
				return null;
			}
			var args = new TileRenderArgs
			{
				NucRange = TrackLoadUtils.GetVisibleNucRange(track, 0),
				AllTilesReady = true
			};
			var tiles = new List<TileInfo>();
			foreach (MarkerTrackTile tile in TrackModel.TileProvider.GetTiles(args.NucRange))
			{
				lock (tile.SyncRoot)
				{
					if (!tile.IsReady)
					{
						args.AllTilesReady = false;
						continue;
					}
					int top = (int)track.FromModelToScreenY(tile.NucRange.Left);
					int bottom = (int)track.FromModelToScreenY(tile.NucRange.Right);
					tiles.Add(new TileInfo(tile, new Interval(Math.Min(top, bottom), Math.Max(top, bottom)), 0));
				}
			}
			args.TilesInRange = tiles;
			return args;
		}

		/// <summary>
		/// A bar across the marker column from the marker's start to its end, at least two pixels
		/// tall so that a one-base marker can be seen and hit.
		/// </summary>
		protected override Rectangle ComputeScreenRect(LightMarkerIntervalModel model, bool inverted)
		{
			float y1 = track.FromModelToScreenY(model.Left);
			float y2 = track.FromModelToScreenY(model.Left + Math.Max(1, model.Length));
			int top = (int)Math.Min(y1, y2);
			int height = Math.Max(2, (int)Math.Abs(y2 - y1));
			return new Rectangle(track.ElementOffsetX + DenseBpMarkerTrack.AXIS_SHIFT + 1, top, MarkerElement.MARKER_WIDTH, height);
		}

		protected override Rectangle ComputeLabelScreenRect(Graphics g, Rectangle elementScreenRect, LightMarkerIntervalModel model)
		{
			int width = TextRenderer.MeasureText(model.Name ?? "", Globals.FontLabel).Width;
			int height = LabelHeight;
			return new Rectangle(elementScreenRect.Right + LABEL_GAP, elementScreenRect.Top + elementScreenRect.Height / 2 - height / 2, width, height);
		}

		/// <summary>
		/// Labels are shown while they fit, one above the other, in three screen heights.
		/// </summary>
		protected override bool CanShowLabels(int screenSize)
		{
			return CountElements() * LabelHeight < screenSize * 3;
		}

		protected override void InvalidateParent(MarkerScreenElement element)
		{
			if (element == null)
			{
				track.Invalidate();
				return;
			}
			track.DrawingControl?.Invalidate(Rectangle.Union(element.ScreenRect, element.LabelScreenRect).SafeRectV());
		}
	}
}
