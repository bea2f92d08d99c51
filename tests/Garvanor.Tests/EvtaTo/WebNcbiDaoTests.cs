/*
 * Points WebNcbiDao at a local server and checks ReadFasta. It builds an efetch GET from the
 * database and the comma-joined ids, then streams the FASTA answer line by line. An eFetchResult
 * carrying an ERROR element becomes an NcbiWebException instead.
 */
using System;
using System.Collections.Generic;
using EvtaTo.NCBI;
using Xunit;

namespace Garvanor.Tests.EvtaTo
{
    public class WebNcbiDaoTests
    {
        [Fact]
        public void ReadFastaGetsTheEFetchUrlAndReadsTheAnswer()
        {
            // The answer opens with an empty line, which the expected lines leave out.
            using (var server = new LocalHttpServer(r => Tuple.Create(200, "text/plain", "\n>seq1\nACGT\n>seq2\nTTGA\n")))
            {
                var dao = new WebNcbiDao { BaseUrl = server.BaseUrl };
                var lines = new List<string>();
                using (var reader = dao.ReadFasta(NcbiDb.nuccore, new[] { "AB1", "CD2" }))
                {
                    for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                        lines.Add(line);
                }

                Assert.Equal("GET", server.Requests[0].Method);
                // The ids are joined with a comma, which shows up escaped as %2C.
                Assert.Equal("/efetch.fcgi?db=nuccore&id=AB1%2CCD2&rettype=fasta", server.Requests[0].PathAndQuery);
                Assert.Equal(new[] { ">seq1", "ACGT", ">seq2", "TTGA" }, lines);
            }
        }

        [Fact]
        public void ReadFastaThrowsTheErrorOfAnEFetchResult()
        {
            using (var server = new LocalHttpServer(r => Tuple.Create(200, "text/xml",
                "<eFetchResult>\n\t<ERROR>Empty id list - nothing todo</ERROR>\n</eFetchResult>")))
            {
                var dao = new WebNcbiDao { BaseUrl = server.BaseUrl };

                // The exception comes from the ReadFasta call itself, before any line is read,
                // with the ERROR element's text as its message.
                var ex = Assert.Throws<NcbiWebException>(() => dao.ReadFasta(NcbiDb.protein, new[] { "X" }));
                Assert.Equal("Empty id list - nothing todo", ex.Message);
            }
        }
    }
}
