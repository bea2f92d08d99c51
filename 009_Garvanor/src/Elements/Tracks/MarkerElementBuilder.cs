/*
 * An abstract builder that turns marker intervals loaded from tiles into screen elements for a
 * track. It decides when labels appear and spreads them apart, follows a sticky highlight raised
 * by a highlight manager, builds balloons and zoom hints, and turns highlighted MarkerInfo items
 * into a selection. Subclasses supply the geometry and the rule for showing labels. Callers use
 * the three-argument Rebuild, which records the screen size and resets ZoomedOut before the base
 * rebuild. Labels show only when that size is positive and CanShowLabels accepts it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.CommonModels;
using NorveRel.Highlight;
using LandaNor.Balloon;
using Garvanor.Tiles;
using Garvanor.Tiles.Marker;
using Garvanor.Tracks;

namespace Garvanor.Elements.Tracks
{
	using Balloon = LandaNor.Balloon.Balloon;
	/// <summary>
	/// This class manages the track elements.
	/// It is used by it's subclasses.
	/// </summary>
	public abstract class MarkerElementBuilder
		: TileElementBuilder<MarkerScreenElement, LightMarkerIntervalModel, int, MarkerTrackTile>
	{
		/// <summary>
		/// lastScreenSize stays 0 until the three-argument Rebuild runs, and while it is 0 labels
		/// stay hidden.
		/// </summary>
		private int lastScreenSize;
		public int ScreenSize => lastScreenSize;

		protected readonly DenseBpMarkerTrackModel TrackModel;

		private IItemHighlightManager itemHighlightManager;

		protected abstract Rectangle ComputeScreenRect(LightMarkerIntervalModel model, bool inverted);

		protected abstract Rectangle ComputeLabelScreenRect(Graphics g, Rectangle elementScreenRect, LightMarkerIntervalModel model);

		protected abstract bool CanShowLabels(int screenSize);

		public IItemHighlightManager ItemHighlightManager
		{
			get => itemHighlightManager;
			// The event subscription moves from the old manager to the new one, so only the
			// current manager's events reach this builder. Assigning the same instance again does
			// nothing and avoids a double subscription.
			set
			{
				if (itemHighlightManager != value)
				{
					if (itemHighlightManager != null)
					{
						itemHighlightManager.ItemHighlightChanged -= this.manager_highlightChanged;
					}

					itemHighlightManager = value;

					if (itemHighlightManager != null)
					{
						itemHighlightManager.ItemHighlightChanged += this.manager_highlightChanged;
					}
				}
			}
		}

		/// <summary>
		/// Only MappingInfo items are considered. The parent is repainted only when the sticky item
		/// changes, either to a new MappingId or to nothing.
		/// </summary>
		private void manager_highlightChanged(object sender, HighlightEventArgs e)
		{
			if (e.IsHighlighted)
			{
				if (!(e.Item is MappingInfo mappingInfo))
				{
					return;
				}

				// new item
				if (StickyHighlightedItem == null
				    || mappingInfo.MappingId != StickyHighlightedItem.MappingId)
				{
					StickyHighlightedItem = new ShortBpMarker() { MappingId = mappingInfo.MappingId };
					InvalidateParent(null);
				}
			}
			else if (StickyHighlightedItem != null)
			{
				StickyHighlightedItem = null;
				InvalidateParent(null);
			}
		}


		protected MarkerElementBuilder(DenseBpMarkerTrackModel trackModel)
		{
			TrackModel = trackModel;
		}

		protected MarkerElementBuilder()
		{
			lastScreenSize = 0;
		}


		/// <summary>
		/// The tile returns its markers inside the nucleotide range, taking inversion into account.
		/// </summary>
		protected override IEnumerable<LightMarkerIntervalModel> GetIntervals(MarkerTrackTile tile, Interval nucRange)
			=> tile.GetMarkersInRange(nucRange, IsInverted);


		public override bool Rebuild(PaintEventArgs e, Rectangle parentScreenRect)
		{
			// take the screen rectangle, because x-axis maybe inverted after the scale and not according to the
			// rect of the element track
			bool changed = base.Rebuild(e, parentScreenRect);

			// Label visibility is decided after the base rebuild has produced Elements, because
			// the spreader works on those elements.
			LabelsVisible = lastScreenSize > 0 && CanShowLabels(lastScreenSize);

			if (LabelsVisible)
			{
				// Labels are spread apart using the label font height as spacing.
				Spreader<MarkerScreenElement> spreader =
					new Spreader<MarkerScreenElement>(Elements, (int)LabelElement.FontHeight);
				spreader.ArrangeItems();
			}

			return changed;
		}

		public virtual bool Rebuild(PaintEventArgs e, Rectangle parentScreenRect, int screenSize)
		{
			lastScreenSize = screenSize;
			// ZoomedOut is cleared before rebuilding, so it reflects only what this rebuild sets.
			ZoomedOut = false;
			return Rebuild(e, parentScreenRect);
		}

		/// <summary>
		/// Elements are matched by MappingId. Two nulls count as a match, and one null does not.
		/// </summary>
		protected override bool ModelMatches(LightMarkerIntervalModel a, LightMarkerIntervalModel b)
		{
			if (a == null)
			{
				return b == null;
			}

			if (b == null)
			{
				return false;
			}

			return Equals(a.MappingId, b.MappingId);
		}

		#region Balloon

		/// <summary>
		/// If elements are zoomed out, the hint asks to zoom in to see elements. If only labels are
		/// hidden, it asks to zoom in to see labels. With labels visible it returns null.
		/// </summary>
		public string GetZoomMessage()
		{
			if (!ZoomedOut)
			{
				if (LabelsVisible)
				{
					return null;
				}

				return "Zoom in to see labels";
			}

			return "Zoom in to see elements";
		}

		/// <summary>
		/// With no element under the mouse, the balloon shows the track name, plus the zoom hint
		/// when there is one.
		/// </summary>
		public Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
		{
			string zoomMsg = GetZoomMessage();
			if (ElementUnderMouse == null)
			{
				if (zoomMsg == null)
				{
					return mouseLocation.CreateTitleBalloon(TrackModel.Name, balloon);
				}

				return mouseLocation.CreateMessageBalloon(TrackModel.Name, zoomMsg, balloon);
			}

			LightMarkerIntervalModel mod = ElementUnderMouse.Model;

			return TrackModel.CreateBalloon(
				mouseLocation,
				new GenericBpBalloonDto()
				{
					Title = TrackModel.Name,
					Label = mod.Name,
					Interval = new IntervalD(mod.Left, mod.Right)
				},
				balloon
			);
		}

		#endregion

		#region Mouse over marker

		public bool LabelsVisible { get; protected set; }

		/// <summary>
		/// Visible labels are hit-tested first. After that, each marker rectangle is widened
		/// slightly by PixelWiderRectangle so thin markers can be picked.
		/// </summary>
		public override MarkerScreenElement GetElementUnderMouse(Point location)
		{
			if (LabelsVisible)
			{
				MarkerScreenElement elUnderMouse = Elements.FirstOrDefault(el => el.LabelScreenRect.Contains(location));

				if (elUnderMouse != null)
				{
					return elUnderMouse;
				}
			}

			return Elements.FirstOrDefault(el => el.ScreenRect.PixelWiderRectangle().Contains(location));
		}

		#endregion

		#region Select items

		/// <summary>
		/// Selects the given collection of items and returns the list of items that could be selected.
		/// </summary>
		/// <param name="itemsToHighlight"></param>
		/// <returns></returns>
		public virtual IList SelectItems(IEnumerable<IItemHighlight> itemsToHighlight)
		{
			NumId? id = TrackModel.TrackId;

			List<MarkerInfo> retList = new List<MarkerInfo>();
			HashSet<LightMarkerIntervalModel> newlySelectedItems = new HashSet<LightMarkerIntervalModel>();

			// Only MarkerInfo items that have a Location and a MappingId and whose TrackId equals
			// this track's are kept. Each kept item becomes a LongBpMarker with its bounds
			// truncated to int. SelectedItems is replaced as a whole, so input with no matches
			// clears the selection.
			foreach (var miRaw in itemsToHighlight
				.Select(item => new {item, mi = item as MarkerInfo})
				.Where(a => a.mi != null && a.mi.Location != null && a.mi.MappingId != null && a.mi.TrackId == id)
				.Select(a => a.mi)
				)
			{
				retList.Add(miRaw);
				newlySelectedItems.Add(new LongBpMarker(
					miRaw.MappingId.Value,
					(int)miRaw.Location.Left,
					(int)miRaw.Location.Right));
			}

			SelectedItems = newlySelectedItems;
			return retList;
		}


		/// <summary>
		/// Returns the m'l zoom region by building a union of the selected items' marker regions.
		/// </summary>
		public IntervalD BuildSelectedZoomRegion(IEnumerable newlySelectedItems)
		{
			IntervalD zoomRegion = new IntervalD();

			// The foreach casts every item to MarkerInfo, so any other item type throws
			// InvalidCastException. Items without a Location are skipped, and the union is then
			// padded by TrackLoadUtils.
			foreach (MarkerInfo minew in newlySelectedItems)
			{
				if (minew.Location != null)
				{
					zoomRegion.GrowOri(minew.Location);
				}
			}

			return TrackLoadUtils.AddMarkerSpanPadding(zoomRegion, TrackModel);
		}

		#endregion
	}
}
