using System;
using NorveRel.Config;
using Xunit;
using global::Garvanor.Blast;
using global::Garvanor.Tests.EvtaTo;

namespace Garvanor.Tests.Garvanor
{
    /// <summary>
    /// The poll of the BLAST server that the connection manager runs: a small test search on "test.db"
    /// posted to the configured BLAST URL.
    /// </summary>
    public class RealtimeBlastFactoryTests
    {
        static ResourcePollResult PollAnswering(int status, string page)
        {
            using (var server = new LocalHttpServer(r => Tuple.Create(status, "text/html", page)))
                return RealtimeBlastFactory.Poll(new BlastResourceConfig { BlastUrl = server.BaseUrl + "/" });
        }

        [Fact]
        public void TheBlastServerIsOnlineWhenItsAnswerNamesTheTestDatabaseAndOfflineOtherwise()
        {
            Assert.True(PollAnswering(200, "Database: test.db\n0 sequences").IsOnline);
            Assert.True(PollAnswering(500, "<html><body>Internal Server Error</body></html>").IsOffline);
        }
    }
}
