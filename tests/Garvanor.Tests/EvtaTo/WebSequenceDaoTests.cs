/*
 * Builds a ConnectionGroupManager whose only connection points at a local server, then checks
 * WebSequenceDao against it. GetSequenceLength POSTs the id to a REST path and reads Length from
 * the JSON answer. An answer carrying a ResponseStatus error becomes a QualaraApiException.
 * ManagerFor is shared with other test classes.
 */
using System;
using System.Collections.Generic;
using EvtaTo.Rest;
using EvtaTo.Sequence;
using NorveRel.Config;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.EvtaTo
{
    public class WebSequenceDaoTests
    {
        /// <summary>
        /// One group named Default holding a single API connection at the given URL.
        /// </summary>
        internal static ConnectionGroupManager ManagerFor(string apiUrl)
        {
            var manager = new ConnectionGroupManager();
            manager.LoadConfig(new ResourceConfigFile {
                Groups = new List<ResourceConfigGroup> {
                    new ResourceConfigGroup {
                        Name = "Default",
                        Connections = new List<IResourceConfig> { new ApiResourceConfig { Name = "API.local", Url = apiUrl } }
                    }
                }
            });
            return manager;
        }

        [Fact]
        public void GetSequenceLengthSendsTheRequestToTheApiServerAndReadsItsJsonAnswer()
        {
            using (var server = new LocalHttpServer(r => Tuple.Create(200, "application/json", "{\"Length\":123456}")))
            {
                var dao = new WebSequenceDao { ConnectionGroupManager = ManagerFor(server.BaseUrl) };

                // The length is read from the JSON field Length.
                Assert.Equal(123456, dao.GetSequenceLength(new NumId(77)));
                Assert.Equal("POST", server.Requests[0].Method);
                Assert.Equal("/genome-dna/length/77", server.Requests[0].PathAndQuery);
                // The id appears both in the path and in the posted body.
                Assert.Contains("77", server.Requests[0].Body);
            }
        }

        [Fact]
        public void AnAnswerWithAnErrorCodeIsThrownAsAnApiException()
        {
            // The HTTP status is 200, so the failure is detected from ResponseStatus.ErrorCode in
            // the body, not from the status code.
            using (var server = new LocalHttpServer(r => Tuple.Create(200, "application/json",
                "{\"ResponseStatus\":{\"ErrorCode\":\"NotFound\",\"Message\":\"No genome DNA 5\"}}")))
            {
                var dao = new WebSequenceDao { ConnectionGroupManager = ManagerFor(server.BaseUrl) };

                var ex = Assert.Throws<QualaraApiException>(() => dao.GetSequenceLength(new NumId(5)));
                Assert.Equal("No genome DNA 5", ex.Message);
                // The parsed ResponseStatus stays on the exception alongside its message.
                Assert.Equal("NotFound", ex.ResponseStatus.ErrorCode);
            }
        }
    }
}
