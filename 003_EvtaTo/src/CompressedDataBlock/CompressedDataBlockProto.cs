/*
 * Registers protobuf-net serialization metadata for the compressed data block types on a runtime
 * type model. ICompressedDataBlock is set up as the polymorphic root with four subtypes under tags
 * 1 to 4, so a serialized block records which concrete type to rebuild. Each concrete block type,
 * and the pack that groups blocks, then gets its fields mapped to fixed protobuf field numbers.
 * Subtype tags and field numbers form the wire format, so changing or reusing one stops previously
 * written data from reading back correctly.
 */
using NorveRel.CompressedDataBlock;
using NorveRel.CompressedDataBlock.Marker;
using JetBrains.Annotations;
using ServiceStack;

namespace EvtaTo.CompressedDataBlock
{
    [UsedImplicitly]
    public class CompressedDataBlockProto: Util.ProtoConfigurator
    {
        public override void Configure(ProtoBuf.Meta.RuntimeTypeModel model)
        {
            // Passing true applies protobuf-net's default behaviour to the type before the
            // explicit subtype registrations below.
            var mtCompressedDataBlock = model.Add(typeof(ICompressedDataBlock), true);
            // Tag 1 points at another interface rather than a concrete class, so blocks of that
            // interface's own subtypes are nested one level deeper on the wire.
            mtCompressedDataBlock.AddSubType(1, typeof(IMarkerMappingCompressedDataBlock));
            mtCompressedDataBlock.AddSubType(2, typeof(EmptyDataBlock));
            mtCompressedDataBlock.AddSubType(3, typeof(SingleMarkerMappingDataBlock));
            mtCompressedDataBlock.AddSubType(4, typeof(MultiMarkerMappingDataBlock));

            var mtEmptyDataBlock = model.Add(typeof(EmptyDataBlock), true);
            // In protobuf-net, IsRequired makes the track id get written even when it holds its
            // default value.
            mtEmptyDataBlock.AddField(1, nameof(EmptyDataBlock.TrackId)).IsRequired = true;

            var mtSingleMarkerMappingDataBlock = model.Add(typeof(SingleMarkerMappingDataBlock), true);
            mtSingleMarkerMappingDataBlock.AddField(1, nameof(SingleMarkerMappingDataBlock.TrackId)).IsRequired = true;
            // Data, mapping and duplicate-marker fields are optional, so a block may omit them
            // when they hold default values.
            mtSingleMarkerMappingDataBlock.AddField(2, nameof(SingleMarkerMappingDataBlock.CompressedData)).IsRequired = false;
            mtSingleMarkerMappingDataBlock.AddField(3, nameof(SingleMarkerMappingDataBlock.MarkerMapping)).IsRequired = false;
            mtSingleMarkerMappingDataBlock.AddField(4, nameof(SingleMarkerMappingDataBlock.MarkersDuplicatedWithinTrack)).IsRequired = false;

            var mtMultiMarkerMappingDataBlock = model.Add(typeof(MultiMarkerMappingDataBlock), true);
            mtMultiMarkerMappingDataBlock.AddField(1, nameof(MultiMarkerMappingDataBlock.TrackId)).IsRequired = true;
            mtMultiMarkerMappingDataBlock.AddField(2, nameof(MultiMarkerMappingDataBlock.CompressedData)).IsRequired = false;
            mtMultiMarkerMappingDataBlock.AddField(3, nameof(MultiMarkerMappingDataBlock.MarkerMappings)).IsRequired = false;
            mtMultiMarkerMappingDataBlock.AddField(4, nameof(MultiMarkerMappingDataBlock.MarkersDuplicatedWithinTrack)).IsRequired = false; 

            // The pack's six fields are all required, so each is written even when it holds its
            // default value.
            var mtCompressedDataBlocksPack = model.Add(typeof(CompressedDataBlocksPack), true);
            mtCompressedDataBlocksPack.AddField(1, nameof(CompressedDataBlocksPack.Id)).IsRequired = true;
            mtCompressedDataBlocksPack.AddField(2, nameof(CompressedDataBlocksPack.MapSetId)).IsRequired = true;
            mtCompressedDataBlocksPack.AddField(3, nameof(CompressedDataBlocksPack.TrackName)).IsRequired = true;
            mtCompressedDataBlocksPack.AddField(4, nameof(CompressedDataBlocksPack.TrackMinId)).IsRequired = true;
            mtCompressedDataBlocksPack.AddField(5, nameof(CompressedDataBlocksPack.TrackMaxId)).IsRequired = true;
            mtCompressedDataBlocksPack.AddField(6, nameof(CompressedDataBlocksPack.CompressedBytes)).IsRequired = true;
        }

    }
}
