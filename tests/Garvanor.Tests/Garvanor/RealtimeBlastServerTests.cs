using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Garvanor.Blast;
using NorveRel.Blast;
using Qualara.Db;
using Qualara.Net;
using Xunit;

namespace Garvanor.Tests.Garvanor
{
    /// <summary>
    /// Realtime BLAST against the BLAST server stand-in (stubs/BlastServer) over the seeded database:
    /// a query cut from a seeded chromosome, posted as NcbiBlastHelper's worker posts it and read as
    /// RealtimeBlast reads the answer, is placed on that chromosome's genome DNA.
    /// </summary>
    public class RealtimeBlastServerTests : IDisposable
    {
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                                  ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";

        readonly string dbFolder = Path.Combine(Path.GetTempPath(), "garvanor-blast-tests-" + Guid.NewGuid()) + "/";
        readonly Process server;
        readonly string url;

        public RealtimeBlastServerTests()
        {
            int port = new Random().Next(20000, 30000);
            url = "http://localhost:" + port + "/";
            // run from its own build folder, where its database plug-in is found
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../stubs/BlastServer/bin/Debug/BlastServer.exe");
            server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} {dbFolder} \"{ConnectionString}\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            // The server answers once its start has built the databases.
            while (!(server.StandardOutput.ReadLine() ?? "BLAST server").StartsWith("BLAST server")) { }
        }

        public void Dispose()
        {
            server.Kill();
            Directory.Delete(dbFolder, true);
        }

        string Post(string query, string database)
        {
            var http = new QualaraHttp(url);
            http.Post(new NcbiBlastHelper().FormatPostData("/usr/bin/", RealtimeBlast.BLASTN, query, dbFolder + database, "-task blastn -evalue 10", true));
            return http.ReadWholeResponse();
        }

        [Fact]
        public void AQueryCutFromChr2IsPlacedOnChr2()
        {
            string chr2;
            using (var db = new QualaraDb(ConnectionString, true, QualaraDb.PROV_NAME_MYSQL))
                chr2 = db.SelectScalarB<string>("select seq from genome_dna where genome_dna_id = 2");

            // the accession-named database, its sequences headed by map name (db/seed.sql: chr2 of AT-SEED-1)
            var blasts = BlastUtils.ParseBlastResponseString(Post(chr2.Substring(1000, 300), "AT-SEED-1_N"));

            var hsp = Assert.Single(blasts).HspSetList.First();
            Assert.Equal("chr2", hsp.Name);
            Assert.Equal(1000, hsp.HspList[0].Subj.Start);
            Assert.Equal(100, hsp.HspList[0].IdentityPct, 1);
        }

        [Fact]
        public void AnUnknownDatabaseIsAnErrorLine()
        {
            Assert.StartsWith("Error: BLAST Database error", Post("ACGT", "NO-SUCH_N"));
        }
    }
}
