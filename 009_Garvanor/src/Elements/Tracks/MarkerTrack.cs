/*
 * The base for tracks whose elements are markers. It finds markers by name or by id, builds hover
 * balloons through the track model when that model is a GenericBpTrackModel, measures a default
 * width from labels, and adds a "Create new track..." menu entry for tracks that have a TrackId.
 */
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using NorveRel.CommonModels;
using NorveRel.Tracks;
using TorleNex.Menu;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using Garvanor.Tracks;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LandaNor;


namespace Garvanor.Elements.Tracks
{
	using Balloon = LandaNor.Balloon.Balloon;
	/// <summary>
	/// A track for a sequence (accumulative length) plate that contains individual markers.
	/// </summary>
	public abstract class MarkerTrack : GenericBpTrack
	{
		protected int minWidthForSpreading;

		private readonly GenericBpTrackModel genericBpTrackModel;

		protected MarkerTrack(RectangleF rect, MapModel mapModel, TrackModel trackModel)
			: base(rect, trackModel, mapModel)
		{
			// This is null when the model is not a GenericBpTrackModel, and CreateBalloon then
			// falls back to a balloon with only the track name.
			this.genericBpTrackModel = trackModel as GenericBpTrackModel;
		}


		public List<MarkerElement> GetMarkersByName(List<string> names)
		{
			return Elements.Where(m => names.Contains(m.Name)).ToList();
		}

		public IEnumerable<MarkerElement> GetMarkersById(ICollection<NumId> ids)
		{
			// The ids are turned into a set for lookup, and the matches are returned sorted by
			// Start.
			ids = ids.CastSet<NumId>();
			return Elements
				.Where(m => ids.Contains(m.Model.MarkerId))
				.OrderBy(m => m.Model.Start);
		}

		public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
		{
			if (ElementOver is MarkerElement markerElement && genericBpTrackModel != null)
			{
				return genericBpTrackModel.CreateBalloon(
					mouseLocation,
					new GenericBpBalloonDto()
					{
						Title = Name,
						Label = markerElement.Label?.Name,
						Interval = markerElement.Model,
					},
					balloon
				);
			}

			return mouseLocation.CreateTitleBalloon(new BalloonDto() { Title = Name }, balloon);
		}

		/// <summary>
		/// A model with intervals needs the plate's DrawingControl to measure labels and throws
		/// without it. A model with no intervals gets a fixed width of 108.
		/// </summary>
		public static int GetDefaultWidth(TrackModel trackModel, Plate plate)
		{
			if (trackModel.Intervals.Count > 0)
			{
				Control drawingControl = plate.DrawingControl;
				if (drawingControl == null)
				{
					throw new QualaraProgrammerException("Plate has no DrawingControl");
				}

				return LabelElement.MaxTrackWidth(trackModel, drawingControl);
			}

			return 108;
		}

		private void CreateNewTrack_Click(object sender, EventArgs e)
		{
			// TrackId is checked again when the click happens, not only when the menu is built.
			if (Parent is Plate plate && Model is TrackModel trackModel && trackModel.TrackId != null)
			{
				plate.CreateNewMarkerTrack(this);
			}
		}

		public override IEnumerable<ICrsMenuItem> GetMenuItems(Point mouseScreenPoint)
		{
			if (Model != null && Model.TrackId != null)
			{
				List<ICrsMenuItem> items = new List<ICrsMenuItem>();
				// The base items come first and the new entry is appended. A null base result is
				// treated as an empty list.
				IList<ICrsMenuItem> baseMenus = base.GetMenuItems(mouseScreenPoint)?.CastList<ICrsMenuItem>() ??
				                                new List<ICrsMenuItem>();
				items.AddRange(baseMenus);
				items.Add(new QualaraMenuItem("Create new track...", "Tracks", CreateNewTrack_Click, 0));

				return items;
			}

			// Without a model or TrackId, only the base items are offered.
			return base.GetMenuItems(mouseScreenPoint);
		}
	}
}
