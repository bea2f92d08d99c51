/*
 * Sends four lines through WebDebugDao.EchoLines to a local server that answers NUL-separated
 * text, and checks the lines come back split apart, with the empty one kept from the two adjacent
 * NULs.
 */
using System;
using EvtaTo.Debug;
using Xunit;

namespace Garvanor.Tests.EvtaTo
{
    public class WebDebugDaoTests
    {
        [Fact]
        public void EchoedLinesAreReadBackFromTheServersStreamOneByOne()
        {
            using (var server = new LocalHttpServer(r => Tuple.Create(200, "application/octet-stream", "first line\0second\0\0last")))
            {
                var dao = new WebDebugDao { ConnectionGroupManager = WebSequenceDaoTests.ManagerFor(server.BaseUrl) };

                var lines = dao.EchoLines(new[] { "first line", "second", "", "last" }, 0);

                Assert.Equal(new[] { "first line", "second", "", "last" }, lines);
                Assert.Equal("POST", server.Requests[0].Method);
            }
        }
    }
}
