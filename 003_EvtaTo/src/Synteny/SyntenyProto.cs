/*
 * Registers SyntenyMapItem with the protobuf runtime model, binding MapItem to field 1 and
 * MatchCount to field 2, both optional.
 */
using NorveRel.Synteny;
using EvtaTo.Util;
using ProtoBuf.Meta;

namespace EvtaTo.Synteny
{
  public class SyntenyProto : ProtoConfigurator
  {
    public override void Configure( RuntimeTypeModel model )
    {
      var smiMeta = model.Add( typeof( SyntenyMapItem ), true );
      smiMeta.AddField( 1, "MapItem" ).IsRequired = false;
      smiMeta.AddField( 2, "MatchCount" ).IsRequired = false;
    }
  }
}
