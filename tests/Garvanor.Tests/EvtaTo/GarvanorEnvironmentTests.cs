/*
 * Checks that a GarvanorEnvironment aimed at a local HTTP server through CerberusBaseUrl, with
 * connection preferences left unloaded, resolves an ISequenceDao whose length call goes to that
 * server. The server answers every request with a JSON Length of 5000, and the test checks both
 * the value and the path requested for id 12.
 */
using System;
using EvtaTo.IoC;
using NorveRel.Sequence;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.EvtaTo
{
    public class GarvanorEnvironmentTests
    {
        [Fact]
        public void AnEnvironmentPointedAtAnApiServerAnswersSequenceCallsFromThatServer()
        {
            using (var server = new LocalHttpServer(r => Tuple.Create(200, "application/json", "{\"Length\":5000}")))
            using (var env = new GarvanorEnvironment { CerberusBaseUrl = server.BaseUrl, LoadConnectionPreferences = false })
            {
                env.Configure();

                Assert.Equal(5000, env.Get<ISequenceDao>().GetSequenceLength(new NumId(12)));
                // Requests[0] has to be the length call, so Configure must send nothing to the
                // server before it.
                Assert.Equal("/genome-dna/length/12", server.Requests[0].PathAndQuery);
            }
        }
    }
}
