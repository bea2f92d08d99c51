/*
 * Registers the highlight types with a protobuf-net model so that an IItemHighlight can be
 * serialized and read back as its concrete type. Each of six concrete types is listed as a subtype
 * of the interface under a fixed tag, and the types' id fields are pinned to field numbers;
 * MarkerInfo in turn carries CytobandInfo as its own subtype. These tags are the wire contract, so
 * renumbering one stops data written earlier from being read as before.
 */
using NorveRel.Highlight;
using EvtaTo.Rest;
using EvtaTo.Util;
using JetBrains.Annotations;
using ProtoBuf.Meta;

namespace EvtaTo.Highlight {
    [UsedImplicitly]
    public class HighlightProto : ProtoConfigurator {
        public override void Configure(RuntimeTypeModel model) {
            // The subtype tags 1 to 6 are what the serialized stream records to say which concrete
            // type follows.
            var itemInfo = model.Add(typeof(IItemHighlight), true);
            itemInfo.AddSubType(1, typeof(MarkerInfo));
            itemInfo.AddSubType(2, typeof(MappingInfo));
            itemInfo.AddSubType(3, typeof(AnnotInfo));
            itemInfo.AddSubType(4, typeof(HitInfo));
            itemInfo.AddSubType(5, typeof(HspInfo));
            itemInfo.AddSubType(6, typeof(QtlInfo));
#pragma warning disable disposable
            var markerInfo = model.Add(typeof(MarkerInfo), true);
#pragma warning restore disposable
            markerInfo.AddField(1, "MarkerId").IsRequired = true;
            markerInfo.AddField(2, "MappingId").IsRequired = false;
            markerInfo.AddField(3, "Location").IsRequired = false;
            markerInfo.AddField(4, "TrackId").IsRequired = false;
            // CytobandInfo is added to the model before being attached, and takes tag 5 because
            // tags 1 to 4 on MarkerInfo already belong to its fields, which share the same number
            // space.
            model.Add(typeof(CytobandInfo), true);
            markerInfo.AddSubType(5, typeof(CytobandInfo));
#pragma warning disable disposable
            var mapInfo = model.Add(typeof(MappingInfo), true);
#pragma warning restore disposable
            mapInfo.AddField(1, "MappingId").IsRequired = true;
#pragma warning disable disposable
            var annotInfo = model.Add(typeof(AnnotInfo), true);
#pragma warning restore disposable
            annotInfo.AddField(1, "AnnotId").IsRequired = true;
            annotInfo.AddField(2, "MapId").IsRequired = false;
#pragma warning disable disposable
            // AnnotGroupInfo is registered on its own and not as an IItemHighlight subtype.
            var annotGroupInfo = model.Add(typeof(AnnotGroupInfo), true);
#pragma warning restore disposable
            annotGroupInfo.AddField(1, "GroupId").IsRequired = true;
            annotGroupInfo.AddField(2, "PrimaryAnnotId").IsRequired = false;
#pragma warning disable disposable
            var hitInfo = model.Add(typeof(HitInfo), true);
#pragma warning restore disposable
            hitInfo.AddField(1, "HitId").IsRequired = true;
#pragma warning disable disposable
            var qtlInfo = model.Add(typeof(QtlInfo), true);
#pragma warning restore disposable
            qtlInfo.AddField(1, "QtlId").IsRequired = true;
            qtlInfo.AddField(2, "MappingId").IsRequired = false;
#pragma warning disable disposable
            var hspInfo = model.Add(typeof(HspInfo), true);
#pragma warning restore disposable
            hspInfo.AddField(1, "HspId").IsRequired = true;
        }
    }
}
