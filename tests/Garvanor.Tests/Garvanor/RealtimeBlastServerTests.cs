using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorveRel.Blast;
using Qualara.Db;
using TorleNex.Grid;
using Xunit;
using global::Garvanor.Forms;
using global::Garvanor.Forms.BlastRun;
using global::Garvanor.IoC;
using global::Garvanor.Tests.Garvanor.Forms;

namespace Garvanor.Tests.Garvanor
{
    /// <summary>
    /// Realtime BLAST against the BLAST server stand-in (stubs/BlastServer) over the seeded database,
    /// as the annotation details' "Run BLAST..." runs it behind its licence-session check (which stays
    /// in force): BlastFormLauncher, RealtimeBlast, the BlastForm a user fills and presses, and the
    /// results form.
    /// </summary>
    [Collection(global::Garvanor.Tests.Garvanor.Controls.BehindTheChecksLast.Name)]
    public class RealtimeBlastServerTests : IClassFixture<SearchWindowFixture>, IDisposable
    {
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                                  ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";

        readonly string dbFolder = Path.Combine(Path.GetTempPath(), "garvanor-blast-tests-" + Guid.NewGuid()) + "/";
        readonly Process server;
        readonly MainForm window;

        public RealtimeBlastServerTests(SearchWindowFixture fixture)
        {
            window = fixture.Form;
            int port = new Random().Next(20000, 30000);
            // run from its own build folder, where its database plug-in is found
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../stubs/BlastServer/bin/Debug/BlastServer.exe");
            server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} {dbFolder} \"{ConnectionString}\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            // The server answers once its start has built the databases.
            while (!(server.StandardOutput.ReadLine() ?? "BLAST server").StartsWith("BLAST server")) { }
            // the config's BLAST server and database folder, pointed at this run's
            var config = Hades.Get<BlastConfigLoader>().Config;
            config.BlastUrl = "http://localhost:" + port + "/";
            config.BlastDbFolder = dbFolder;
        }

        public void Dispose()
        {
            foreach (Form f in Application.OpenForms.OfType<BlastResultsFormEx>().ToList())
                f.Close();
            server.Kill();
            Directory.Delete(dbFolder, true);
        }

        [Fact]
        public void AQueryCutFromChr2IsBlastedOntoChr2()
        {
            string chr2;
            using (var db = new QualaraDb(ConnectionString, true, QualaraDb.PROV_NAME_MYSQL))
                chr2 = db.SelectScalarB<string>("select seq from genome_dna where genome_dna_id = 2");

            // The BLAST form comes up with the query and the first genome (db/seed.sql: AT-SEED-1); the user presses BLAST.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<BlastForm>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Stop();
                form.AcceptButton.PerformClick();
            };
            timer.Start();
            Hades.Get<BlastFormLauncher>().RunBlast(">cut\n" + chr2.Substring(1000, 300), BlastProgram.BlastN, window);

            var grids = Application.OpenForms.OfType<BlastResultsFormEx>().Single().Controls.Find("grid", true).OfType<QuickSearchGridEx>();
            Func<BlastHspResult> hit = () => grids.SelectMany(g => (g.Items as IEnumerable)?.OfType<BlastHspResult>() ?? new BlastHspResult[0]).FirstOrDefault();
            for (var until = DateTime.Now.AddSeconds(30); hit() == null && DateTime.Now < until;)
                Application.DoEvents();
            var hsp = hit();
            Assert.Equal("chr2", hsp.MapName);
            Assert.Equal(1001, hsp.SubjectStart1);
            Assert.Equal(100, hsp.PercentIdentity, 1);
        }
    }
}
