using EvtaTo.Db;
using EvtaTo.Util;
using ProtoBuf.Meta;
using Xunit;

namespace Garvanor.Tests.EvtaTo
{
    public class ProtoModelTests
    {
        /// <summary>The start applies every configurator of the web layer to the model before anything is sent.</summary>
        [Fact]
        public void AllConfiguratorsOfTheWebLayerApplyToOneModel()
        {
            var model = RuntimeTypeModel.Create();
            new AutoProtoConfigurator(new[] { typeof(DbProto).Assembly }).Configure(model);
        }
    }
}
