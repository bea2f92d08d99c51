using System;
using System.IO;
using System.Linq;
using EvtaTo.Db;
using EvtaTo.Plate;
using EvtaTo.Rest;
using EvtaTo.Util;
using ProtoBuf.Meta;
using Qualara.Common;
using ServiceStack;
using Xunit;

namespace Garvanor.Tests.EvtaTo
{
    public class ProtoModelTests
    {
        /// <summary>
        /// The start applies every configurator of the web layer to the model; the web DAOs then
        /// send their requests and read the answers as protocol buffers (the Solr requests go as
        /// JSON to Solr).
        /// </summary>
        [Fact]
        public void EveryApiRequestAndAnswerOfTheWebLayerTravelsAsAProtocolBufferOfTheConfiguredModel()
        {
            var model = RuntimeTypeModel.Create();
            new AutoProtoConfigurator(new[] { typeof(DbProto).Assembly }).Configure(model);

            var messages = typeof(DbProto).Assembly.GetTypes().Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null
                && (t.GetCustomAttributes(typeof(RouteAttribute), true).Any() || typeof(IApiResponse).IsAssignableFrom(t))
                && !t.Namespace.EndsWith(".SolrServices"));
            var failing = messages.Where(t =>
            {
                try
                {
                    using (var stream = new MemoryStream())
                    {
                        model.Serialize(stream, Activator.CreateInstance(t));
                        stream.Position = 0;
                        return model.Deserialize(stream, null, t) == null;
                    }
                }
                catch (InvalidOperationException)
                {
                    return true;
                }
            }).Select(t => t.FullName).ToList();

            Assert.Empty(failing);
        }

        /// <summary>
        /// A plate request for one position travels with that position as its range, so the server
        /// loads that position and not the whole plate.
        /// </summary>
        [Fact]
        public void APlateRequestForOnePositionKeepsItsRangeOnTheWire()
        {
            var model = RuntimeTypeModel.Create();
            new AutoProtoConfigurator(new[] { typeof(DbProto).Assembly }).Configure(model);
            using (var stream = new MemoryStream())
            {
                model.Serialize(stream, new LoadPlate { NucRange = new Interval(100, 100) });
                stream.Position = 0;
                Assert.Equal(new Interval(100, 100), ((LoadPlate) model.Deserialize(stream, null, typeof(LoadPlate))).NucRange);
            }
        }
    }
}
