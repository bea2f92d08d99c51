using ProtoBuf.Meta;

namespace EvtaTo.Db
{
    /// <summary>
    /// Lets the database value types, such as NumId, travel as the text of their ToString and
    /// Parse.
    /// </summary>
    public class DbProto : Util.ProtoConfigurator
    {
        public override void Configure(RuntimeTypeModel model)
        {
            model.AllowParseableTypes = true;
        }
    }
}
