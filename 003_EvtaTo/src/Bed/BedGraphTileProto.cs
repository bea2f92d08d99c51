/*
 * Registers protobuf-net runtime mappings for the compressed bed graph tile and both bed rectangle
 * types. Configure adds each type to the supplied model and binds field numbers to member names,
 * so it has to run before any of these types is serialized with that model.
 */
using NorveRel.Bed;
using ProtoBuf;
using ProtoBuf.Meta;

namespace EvtaTo.Bed
{
    /// <summary>
    /// Configures bed graph tile types for serialization
    /// </summary>
    public class BedGraphTileProto : Util.ProtoConfigurator
    {
        public override void Configure(RuntimeTypeModel model)
        {
            MetaType bedGraphTileMapping = model.Add(typeof(CompressedBedGraphTile), true);
            // Only Start is required, so a tile with End, the min and max values or Buffer unset
            // still serializes. Field numbers define the wire layout and must stay unchanged.
            bedGraphTileMapping.AddField(1, "Start").IsRequired = true;
            bedGraphTileMapping.AddField(2, "End").IsRequired = false;
            bedGraphTileMapping.AddField(3, "MinValue").IsRequired = false;
            bedGraphTileMapping.AddField(4, "MaxValue").IsRequired = false;
            bedGraphTileMapping.AddField(5, "Buffer").IsRequired = false;

            MetaType bedRectangle = model.Add(typeof(BedRectangle), true);
            // All three members are required in both rectangle types, and both types use the same
            // field numbers.
            bedRectangle.AddField(1, "StartNuc").IsRequired = true;
            bedRectangle.AddField(2, "EndNuc").IsRequired = true;
            bedRectangle.AddField(3, "Value").IsRequired = true;

            MetaType bedRectangleInt = model.Add(typeof(BedRectangleInt), true);
            bedRectangleInt.AddField(1, "StartNuc").IsRequired = true;
            bedRectangleInt.AddField(2, "EndNuc").IsRequired = true;
            bedRectangleInt.AddField(3, "Value").IsRequired = true;
        }
    }
}
