/*
 * A marker track for genetic maps that takes its width from its labels and shows a marker balloon
 * when the mouse is over a marker. BeforeAddedToPlate must run before the track is used, because
 * it fixes Width and then copies it into ContentWidth. When labels are hidden, the Width given to
 * the constructor is kept.
 */
using System.Drawing;
using NorveRel.CommonModels;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using Garvanor.Tiles;
using Garvanor.Tracks;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;
using Garvanor.Controls.Collapse;

namespace Garvanor.Elements.Tracks
{
	using Balloon = LandaNor.Balloon.Balloon;
	[DefaultWidth(nameof(GetDefaultWidth))]
	[SupportedDisplayModes(DisplayMode.FLAT)]
	[MapType(MapType.Genetic)]
	public class GeneticMapTrack : MarkerTrack
	{
		public const int EMPTY_TRACK_WIDTH = 10;

		public GeneticMapTrack(RectangleF rect, TrackModel trackModel, MapModel mapModel) : base(rect, mapModel, trackModel)
		{
			// The spreading minimum is set to EMPTY_TRACK_WIDTH, which is 10.
			this.minWidthForSpreading = EMPTY_TRACK_WIDTH;
		}

		public override void BeforeAddedToPlate(Plate parent)
		{
			if (Model.Style?.ShowLabels == true)
			{
				Width = LabelElement.MaxTrackWidth(Model, parent.DrawingControl);
			}

			ContentWidth = (int)Width;
		}

		[UsedImplicitly]
		public static int GetDefaultWidth(TrackModel trackModel, Plate plate)
		{
			return MarkerTrack.GetDefaultWidth(trackModel, plate);
		}

		public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
		{
			// This needs a marker under the mouse and a map model. Otherwise the fallback below
			// shows a balloon with only the track name.
			if (ElementOver is MarkerElement markerElement && Model != null && Model.MapModel != null)
			{
				return GenericBpTrackModel.CreateMarkerBalloon(
					Model.MapModel,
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
	}
}
