/*
 * Describes the ruler track in the same way as the GC-content track: a fixed name, type, order
 * number and heat-map display, and it is already loaded. A static GetTrackInfo returns a matching
 * TrackInfo flagged IsShownFirst.
 */
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;

namespace Garvanor.Tracks
{
    [TrackType(TrackType.RULER_TRACK)]
    public class RulerTrackModel : TrackModel
    {
        public const TrackType TRACK_TYPE = TrackType.RULER_TRACK;
        public const int TRACK_ORDER_NO = -100;
        public const string TRACK_NAME = @"Ruler";

        public RulerTrackModel(TrackInfo info, MapModel mapModel)
            : base(info, mapModel)
        {
            Name = TRACK_NAME;
            TrackType = TRACK_TYPE;
            OrderNo = TRACK_ORDER_NO;
            DisplayMode = DisplayMode.HEAT_MAP;
            IsLoaded = true;
        }

        /// <summary>
        /// Built from the same constants the constructor assigns, so the info and a model created
        /// from it agree on name, type and order number.
        /// </summary>
        public static TrackInfo GetTrackInfo()
        {
            return new TrackInfo
            {
                TrackType = TRACK_TYPE.ToString(),
                Name = TRACK_NAME,
                OrderNo = TRACK_ORDER_NO,
                IsShownFirst = true
            };
        }
    }
}
