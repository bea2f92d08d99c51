/*
 * Registers TrackMapInfo and TrackOptions with a protobuf-net runtime model and maps each
 * serialized member to a fixed field number. Changing a number or a member name breaks data
 * exchanged with code that uses the current mapping.
 */
using NorveRel.CommonModels;
using NorveRel.Tracks;
using EvtaTo.Util;
using JetBrains.Annotations;
using ProtoBuf.Meta;

namespace EvtaTo.Tracks
{
    // ReSharper disable once HollowTypeName
    [UsedImplicitly]
    class TrackProto : ProtoConfigurator
    {
        public override void Configure(RuntimeTypeModel model)
        {
            MetaType metaTrackMapInfo = model.Add(typeof(TrackMapInfo), true);
            // Both members are optional, so a TrackMapInfo may travel with either one left out.
            metaTrackMapInfo.AddField(1, "TrackInfo").IsRequired = false;
            metaTrackMapInfo.AddField(2, "MapItem").IsRequired = false;

            MetaType metaTrackOptions = model.Add(typeof(TrackOptions), true);
            // TrackName is the only TrackOptions member marked required; the other five are
            // optional.
            metaTrackOptions.AddField(1, "TrackName").IsRequired = true;
            metaTrackOptions.AddField(2, "MapSetId").IsRequired = false;
            metaTrackOptions.AddField(3, "HasQuality").IsRequired = false;
            metaTrackOptions.AddField(4, "IsMultiMap").IsRequired = false;
            metaTrackOptions.AddField(5, "ReferenceTrackId").IsRequired = false;
            metaTrackOptions.AddField(6, "SkipIndexing").IsRequired = false;
        }
    }
}
