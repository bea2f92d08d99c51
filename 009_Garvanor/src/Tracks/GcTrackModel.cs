/*
 * Describes the GC-content track. The constructor fixes its name, type, order number and heat-map
 * display mode and marks it loaded. GetTrackInfo builds a matching TrackInfo flagged IsShownFirst
 * without needing an instance.
 */
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate;
using NorveRel.Tracks;
using LandaNor.Balloon;
using Garvanor.Elements;

namespace Garvanor.Tracks
{
    [TrackType(TrackType.GC_TRACK)]
    public class GcTrackModel : TrackModel
    {
        public const TrackType TRACK_TYPE = TrackType.GC_TRACK;
        public const int TRACK_ORDER_NO = -999;
        public const string TRACK_NAME = @"GC-content";

        public GcTrackModel(TrackInfo info, MapModel mapModel)
            : base(info, mapModel)
        {
            Name = TRACK_NAME;
            TrackType = TRACK_TYPE;
            OrderNo = TRACK_ORDER_NO;
            DisplayMode = DisplayMode.HEAT_MAP;
            IsLoaded = true;
        }

        /// <summary>
        /// TrackType is stored as the enum's ToString text, so the returned info carries the string
        /// form of GC_TRACK rather than the enum value.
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
