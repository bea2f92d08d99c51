/*
 * Polls local endpoints with WebMapDao.PollCerberus and checks that its status tells three cases
 * apart: an answering server is Online, a 401 is InvalidLogin, and a port with no listener is
 * Error. Only a failed poll reports long.MaxValue as its latency.
 */
using System;
using System.Net;
using System.Net.Sockets;
using EvtaTo.Db;
using EvtaTo.Tree;
using EvtaTo.Util;
using NorveRel.Config;
using ProtoBuf.Meta;
using Xunit;

namespace Garvanor.Tests.EvtaTo
{
    public class WebMapDaoPollTests
    {
        /// <summary>
        /// Runs once before any test in the class, so the polls decode answers with the layouts
        /// already registered.
        /// </summary>
        static WebMapDaoPollTests()
        {
            // As at the start: the web layer's protobuf layouts on the default model.
            new AutoProtoConfigurator(new[] { typeof(DbProto).Assembly }).Configure(RuntimeTypeModel.Default);
        }

        /// <summary>
        /// The second argument is passed as null in every poll.
        /// </summary>
        private static ResourcePollResult Poll(string url) =>
            WebMapDao.PollCerberus(new ApiResourceConfig { Name = "API.local", Url = url }, null);

        [Fact]
        public void APollTellsAnAnsweringServerFromARefusedLoginAndFromNoServer()
        {
            using (var server = new LocalHttpServer(r => Tuple.Create(200, "application/x-protobuf", "")))
            {
                var online = Poll(server.BaseUrl);
                Assert.Equal(ResourcePollResult.Status.Online, online.PollStatus);
                Assert.NotEqual(long.MaxValue, online.LatencyMillis);
                // The server answered the tree request but gave no version to compare.
                Assert.Equal("Missing server version", online.Warning);
            }
            using (var server = new LocalHttpServer(r => Tuple.Create(401, "text/plain", "Unauthorized")))
                Assert.Equal(ResourcePollResult.Status.InvalidLogin, Poll(server.BaseUrl).PollStatus);

            // Binding to port 0 lets the system choose a free port; stopping the listener leaves
            // that port with nothing listening, so the poll is refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            var none = Poll("http://127.0.0.1:" + port);
            Assert.Equal(ResourcePollResult.Status.Error, none.PollStatus);
            // long.MaxValue stands for the latency when nothing was measured.
            Assert.Equal(long.MaxValue, none.LatencyMillis);
        }
    }
}
