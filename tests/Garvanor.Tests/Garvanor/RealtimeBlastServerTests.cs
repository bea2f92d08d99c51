using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorveRel.Blast;
using Qualara.Common;
using Qualara.Db;
using TorleNex.Grid;
using Xunit;
using global::Garvanor.Forms;
using global::Garvanor.Controls;
using global::Garvanor.Controls.Blast;
using global::Garvanor.Elements;
using global::Garvanor.Elements.Tracks;
using global::Garvanor.Forms.BlastRun;
using global::Garvanor.IoC;
using global::Garvanor.Tracks;
using global::Garvanor.Tests.Garvanor.Forms;
using static global::Garvanor.Tests.Garvanor.WindowSteps;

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
            foreach (var plate in MainForm.MapStage.GetDisplayedPlates().ToList())
                MainForm.MapStage.SetMapPinned(plate.MapId, false);
            Call(MainForm.MapStage, "RemoveUnpinnedMaps", true, true);
            server.Kill();
            Directory.Delete(dbFolder, true);
        }

        /// <summary>Presses on the (modal) form of the type once it shows and the press is taken.</summary>
        static void WhenShown<T>(Func<T, bool> press) where T : Form
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null && press(form)) timer.Stop();
            };
            timer.Start();
        }

        static BlastResultsFormEx Results => Application.OpenForms.OfType<BlastResultsFormEx>().Single();

        static Button Find(Form form, string name) => (Button)form.Controls.Find(name, true).Single();

        /// <summary>The results form's first hit, once it is one the check takes.</summary>
        static BlastHspResult FirstHit(Func<BlastHspResult, bool> check)
        {
            Func<BlastHspResult> hit = () => Results.Controls.Find("grid", true).OfType<QuickSearchGridEx>()
                .SelectMany(g => (g.Items as IEnumerable)?.OfType<BlastHspResult>() ?? new BlastHspResult[0]).FirstOrDefault();
            WaitFor(() => hit() != null && check(hit()));
            return hit();
        }

        /// <summary>The results form's BLAST File tab, selected, once it holds a report.</summary>
        static string BlastFileText()
        {
            Field<DevExpress.XtraTab.XtraTabControl>(Results, "tabControlAlignment").SelectedTabPage = Field<DevExpress.XtraTab.XtraTabPage>(Results, "tabPageBlastText");
            var text = Field<Control>(Field<BlastFileTextControl>(Results, "blastFileTextControl"), "textBox");
            WaitFor(() => text.Text.Contains("Query="));
            return text.Text;
        }

        static string Cut(long genomeDnaId, int start, int length)
        {
            using (var db = new QualaraDb(ConnectionString, true, QualaraDb.PROV_NAME_MYSQL))
                return db.SelectScalarB<string>("select seq from genome_dna where genome_dna_id = :id", "id", genomeDnaId).Substring(start, length);
        }

        /// <summary>
        /// The BLAST form comes up with the query and the first genome of the program's sequence type (db/seed.sql:
        /// AT-SEED-1); the user presses BLAST, or Cancel where it lists none (BLAST would stop on its message box).
        /// </summary>
        void Blast(string query, BlastProgram program = BlastProgram.BlastN)
        {
            WhenShown<BlastForm>(f => { (Field<ComboBox>(f, "comboGenome").Items.Count > 0 ? f.AcceptButton : f.CancelButton).PerformClick(); return true; });
            Hades.Get<BlastFormLauncher>().RunBlast(query, program, window);
        }

        [Fact]
        public void AQueryCutFromChr2IsBlastedOntoChr2()
        {
            Blast(">cut\n" + Cut(2, 1000, 300));

            var hsp = FirstHit(h => true);
            Assert.Equal("chr2", hsp.MapName);
            Assert.Equal(1001, hsp.SubjectStart1);
            Assert.Equal(100, hsp.PercentIdentity, 1);
        }

        /// <summary>The BLAST form shows its Arguments... button inside it, beside the genome.</summary>
        [Fact]
        public void TheBlastFormShowsItsArgumentsButton()
        {
            bool inside = false;
            WhenShown<BlastForm>(f =>
            {
                var button = f.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).Single(c => c.Text == "Arguments...");
                inside = f.ClientRectangle.Contains(f.RectangleToClient(button.RectangleToScreen(button.ClientRectangle)));
                f.CancelButton.PerformClick();
                return true;
            });
            Hades.Get<BlastFormLauncher>().RunBlast(">cut\n" + Cut(2, 1000, 300), BlastProgram.BlastN, window);
            Assert.True(inside);
        }

        /// <summary>AtGH1's exons blasted (its Spliced tab's text): the list opens on the report's best hit, not a weak one on another map.</summary>
        [Fact]
        public void TheResultsListOpensOnTheBestHit()
        {
            Blast(">AtGH1\n" + Cut(1, 499, 391) + Cut(1, 1009, 391));
            FirstHit(h => true);
            var shown = Field<QuickSearchGridEx>(Field<BlastHspListControl>(Results, "hitListControl"), "grid").GetDisplayedItems<BlastHspResult>();
            Assert.Equal(shown.Max(h => h.Score), shown[0].Score);
        }

        /// <summary>Two queries on a fresh results form: its Aligned Sequences list shows both (the panel opens once there are two).</summary>
        [Fact]
        public void TwoQueriesBothShowInTheAlignedSequencesList()
        {
            Blast(">one\n" + Cut(2, 1000, 300) + "\n>two\n" + Cut(1, 3000, 200));
            FirstHit(h => true);
            var grid = Field<QuickSearchGridEx>(Field<BlastSeqListControl>(Results, "seqListControl"), "grid");
            WaitFor(() => grid.GetDisplayedItems<global::NorveRel.Plate.BlastAlignedSequence>().Count == 2);
        }

        /// <summary>The hit's alignment under the results is drawn in its fixed-pitch font, so the match bars stand under their bases.</summary>
        [Fact]
        public void TheHitsAlignmentIsDrawnInAFixedPitchFont()
        {
            Blast(">cut\n" + Cut(2, 1000, 300));
            FirstHit(h => true);
            var text = Field<global::TorleNex.Common.GraphicsTextControl>(Field<HspAlignmentControl>(Results, "hspAlignmentControl"), "textControlAlignment");
            using (var g = text.CreateGraphics())
                Assert.True(global::Qualara.GUI.FontExtensions.IsMonoSpace(text.Font, g));
        }

        /// <summary>
        /// Another hit picked in the list: its alignment, sized to its own text as it is drawn, is drawn again at that
        /// size (Mono drops what a control draws while its size changes, which left the first hit's rows on screen).
        /// </summary>
        [Fact]
        public void AnotherHitsAlignmentIsDrawnAgainAtItsSize()
        {
            Blast(">AtGH1\n" + Cut(1, 499, 391) + Cut(1, 1009, 391));
            FirstHit(h => true);
            var text = Field<global::TorleNex.Common.GraphicsTextControl>(Field<HspAlignmentControl>(Results, "hspAlignmentControl"), "textControlAlignment");
            int paints = 0;
            text.Paint += (s, e) => paints++;
            var grid = Field<QuickSearchGridEx>(Field<BlastHspListControl>(Results, "hitListControl"), "grid");
            grid.SelectedItems = ((IEnumerable)grid.Items).Cast<BlastHspResult>().Where(h => h.Length < 100).Take(1).ToList();
            WaitFor(() => paints >= 2);
        }

        /// <summary>A protein query searched with TBlastN (db/seed.sql: AtGH1's first 60 residues, read in chr1's frame +2): its hit shows its frame.</summary>
        [Fact]
        public void AProteinQuerysHitShowsItsFrame()
        {
            Blast(">AtGH1\nIRPTALHKSNLLPSSVIPIDCYDSKRLIGLRTCVS*SLICRVRVSSRRQAPVNDHLGCYQ", BlastProgram.TBlastN);
            FirstHit(h => true);
            var hsp = Field<BlastHspListControl>(Results, "hitListControl").Items.Single(h => h.MapName == "chr1" && h.SubjectStart1 == 500);
            Assert.Equal("+2", hsp.Frame);
        }

        /// <summary>TBlastN searches chromosomes: its BLAST File tab names each subject as a map (chr1), not as an annotation.</summary>
        [Fact]
        public void ATBlastNsBlastFileNamesItsSubjectsAsMaps()
        {
            Blast(">AtGH1\nIRPTALHKSNLLPSSVIPIDCYDSKRLIGLRTCVS*SLICRVRVSSRRQAPVNDHLGCYQ", BlastProgram.TBlastN);
            FirstHit(h => true);
            Assert.Contains(">chr1 (GENOME_DNA_ID:1)", BlastFileText());
        }

        /// <summary>The Brassica genome (its database headed by map name; db/seed.sql: A01 is genome DNA 3): its BLAST File tab names the hit A01.</summary>
        [Fact]
        public void TheBlastFileNamesAHitOnTheBrassicaGenomeByItsMap()
        {
            WhenShown<BlastForm>(f => { Field<ComboBox>(f, "comboGenome").SelectedIndex = 1; f.AcceptButton.PerformClick(); return true; });
            Hades.Get<BlastFormLauncher>().RunBlast(">cut\n" + Cut(3, 1000, 300), BlastProgram.BlastN, window);
            FirstHit(h => true);
            Assert.Contains(">A01 (GENOME_DNA_ID:3)", BlastFileText());
        }

        /// <summary>AtGH1's Spliced tab with its translation line on and nothing selected: Run BLAST takes its exons' bases, not the residue lines.</summary>
        [Fact]
        public void RunBlastOnTheSplicedTabWithItsTranslationLineTakesTheBasesOnly()
        {
            Hades.Get<global::Garvanor.Forms.Annot.AnnotDetailsFormLauncher>().Show(new NumId(1L), new NumId(1L), new NumId(1L), "AT_GENES", MainForm.MapStage, window);
            using (var details = Application.OpenForms.OfType<global::Garvanor.Forms.Annot.AnnotDetailsForm>().Single())
            {
                Field<DevExpress.XtraTab.XtraTabControl>(details, "tabControlTop").SelectedTabPage = Field<DevExpress.XtraTab.XtraTabPage>(details, "xtraTabPageSpliced");
                var button = Field<RunBlastButton>(details, "runBlastButton");
                WaitFor(() => button.AnyTextBox.Text.StartsWith(">AtGH1"));
                Field<DevExpress.XtraEditors.CheckEdit>(details, "checkBoxExTranslationLine").Checked = true;
                WaitFor(() => button.AnyTextBox.Text.Contains("I  R  P"));
                Assert.Equal(">AtGH1\n" + Cut(1, 499, 391) + Cut(1, 1009, 391), button.TextOverrideHandler(), true);
            }
        }

        /// <summary>A second run shown in the results form while its BLAST File tab is up: the tab shows the second run's report.</summary>
        [Fact]
        public void ANewRunShownOnTheBlastFileTabShowsItsReport()
        {
            Blast(">first\n" + Cut(2, 1000, 300));
            FirstHit(h => true);
            Field<DevExpress.XtraTab.XtraTabControl>(Results, "tabControlAlignment").SelectedTabPage = Field<DevExpress.XtraTab.XtraTabPage>(Results, "tabPageBlastText");
            Blast(">second\n" + Cut(1, 3000, 200));
            var text = Field<Control>(Field<BlastFileTextControl>(Results, "blastFileTextControl"), "textBox");
            WaitFor(() => text.Text.Contains("Query= second"));
        }

        /// <summary>
        /// AtCO2's protein (its Protein tab: the residues before its first stop) with BlastP, and its exons' DNA with
        /// BlastX, search AT_GENES' protein database: each finds AtCO2, whose HSP properties show its Annot ID
        /// (db/seed.sql: 4), and not the annotation whose id is the first digit of an unmatched map's "-1".
        /// </summary>
        [Fact]
        public void BlastPAndBlastXFindAtCO2WithItsAnnotId()
        {
            foreach (var run in new[] { (">AtCO2\nDLCTRGGEDLEKVYFLSGLHYRHYSMLTGATAGDDGMGVRPRYPVVP", BlastProgram.BlastP),
                                        (">AtCO2\n" + Cut(2, 999, 541) + Cut(2, 1659, 541), BlastProgram.BlastX) })
            {
                Blast(run.Item1, run.Item2);
                Assert.Equal("AtCO2", ((RealTimeBlastHitResult)FirstHit(h => h.Parent is RealTimeBlastHitResult).Parent).GeneName);
                Assert.Equal("4", Field<Control>(Field<HspPropertyGridControl>(Results, "hspPropertyGrid"), "textBoxAnnotId").Text);
                Results.Close();
            }
        }

        /// <summary>Export Results: the export form's Real-time BLAST tab writes the run's hits to a file.</summary>
        [Fact]
        public void ExportResultsWritesTheHitsToAFile()
        {
            Blast(">cut\n" + Cut(2, 1000, 300));
            FirstHit(h => true);
            Find(Results, "buttonExportResults").PerformClick();
            global::Garvanor.Forms.Export.ExportForm export = null;
            WaitFor(() => (export = Application.OpenForms.OfType<global::Garvanor.Forms.Export.ExportForm>().FirstOrDefault()) != null && !Field<Control>(export, "spinner").Visible);
            var tab = Field<DevExpress.XtraTab.XtraTabControl>(export, "tabControlTrackModels").TabPages[0];
            var options = Field<global::LandaNor.ExportEngine.UI.Controls.ExportOptionsControl>(tab.Controls.OfType<global::LandaNor.ExportEngine.UI.Controls.ExportTabControl>().Single(), "optionsControl");
            WaitFor(() => options.TotalRows > 0);
            string file = options.ExportFilePath = Path.Combine(dbFolder, "hits.csv");
            Field<DevExpress.XtraEditors.SimpleButton>(options, "buttonStartOrCancelExport").PerformClick();
            WaitFor(() => File.Exists(file) && !options.IsExportingToFile);
            export.Close();
            Assert.Contains("chr2", File.ReadAllText(file));
        }

        /// <summary>A run saved from its results, then another run: Show Saved BLAST Results opens the first again.</summary>
        [Fact]
        public void ASavedRunReopensWithItsHits()
        {
            var saved = Hades.Get<BlastResultsController>();
            Blast(">first\n" + Cut(2, 1000, 300));
            FirstHit(h => h.MapName == "chr2");
            WaitFor(() => Find(Results, "buttonSave").Enabled);
            Find(Results, "buttonSave").PerformClick();
            WaitFor(() => !saved.Busy && saved.GetBlastResultsList().Any(m => m.Queries.ContainsKey("first") && !m.Temporary));
            Blast(">second\n" + Cut(1, 3000, 200));
            FirstHit(h => h.MapName == "chr1");

            WhenShown<BlastManagerResultsForm>(f =>
            {
                var grid = f.Controls.Find("grid", true).OfType<QuickSearchGridEx>().First();
                grid.SelectedItems = ((IEnumerable)grid.Items).Cast<object>()
                    .Where(i => ((string)i.GetType().GetProperty("QuerySingleLine").GetValue(i)).StartsWith(">first")).Take(1).ToList();
                if (!Find(f, "buttonOpen").Enabled) return false;
                Find(f, "buttonOpen").PerformClick();
                return true;
            });
            Find(Results, "buttonSavedResults").PerformClick();
            Assert.Equal(1001, FirstHit(h => h.MapName == "chr2").SubjectStart1);
            foreach (var meta in saved.GetBlastResultsList().Where(m => m.Queries.ContainsKey("first")).ToList())
                saved.DeleteBlastResultAsync(meta);
        }

        /// <summary>
        /// Display Map: the results' map with its BLAST run track, asked of the stage as the form asks it (ShowExternalMap),
        /// shown by ShowMap's steps after its licence-session check; the whole chromosome, opened on the hit, its
        /// bar over all the hit's bases.
        /// </summary>
        [Fact]
        public void DisplayMapShowsTheRunsHitsOnTheirMap()
        {
            Blast(">cut\n" + Cut(2, 1000, 300));
            FirstHit(h => true);
            var map = Field<BlastMapSetControl>(Results, "blastMapSetControl").SelectedMaps.Single(m => m.Map != null);
            var info = new ShowMapInfo(map.Map) { HighlightMapNode = false, MapExtents = new IntervalD(1000, 1300) };
            foreach (TrackModel track in map.CreateTrackModels())
            {
                ((BlastRunTrackModel)track).BlastDetailsModel = Field<BlastHitDetailsController>(Results, "controller").Model;
                info.ExtraTracks.Add(track);
            }
            new StageBehindTheCheck().ShowMap(info);

            Plate plate = null;
            WaitFor(() => (plate = MainForm.MapStage.GetDisplayedPlates().FirstOrDefault())?.IsLoaded == true);
            var hits = plate.GetTracks().OfType<BlastRunTrack>().Single();
            Assert.Equal(4999, plate.Model.MaxCoord); // db/seed.sql: chr2 ends at 4999
            Assert.InRange(plate.GetCurrentZoomInterval().Length, 300, 400);
            Assert.False(Field<object>(hits, "helper").GetType().GetProperty("IsEmpty").GetValue(Field<object>(hits, "helper")) is true);

            // zoomed in to the hit's last base, 1,300: its bar covers it, down to where 1,301 begins
            plate.ZoomTo(new IntervalD(1295, 1305));
            using (var bitmap = new System.Drawing.Bitmap(MainForm.MapStage.Width, MainForm.MapStage.Height))
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
                MainForm.MapStage.StageControl_Paint(MainForm.MapStage, new PaintEventArgs(g, MainForm.MapStage.ClientRectangle));
            var bar = ((IEnumerable)Call(Field<object>(hits, "helper"), "GetElementsOnScreen")).Cast<VerticalBlastHspElement>().Single();
            Assert.Equal((int)hits.FromModelToScreenY(1300), bar.ScreenRect.Bottom - 1);
        }
    }

    /// <summary>
    /// The results form's HSP properties of a hit on an annotation (a protein subject, whose
    /// name gives the annotation id, as BlastUtils reads a protein report) show its Annot ID.
    /// </summary>
    public class BlastHspPropertiesTests
    {
        [Fact]
        public void AnAnnotationHitsHspShowsItsAnnotId()
        {
            var hit = new RealTimeBlastHitResult { Hit = new global::NorveRel.Plate.BlastHit { Id = new NumId(-4) }, AnnotId = new NumId(5), GeneName = "AtGH1" };
            var hsp = new BlastHspResult { Parent = hit, HspBase = new global::NorveRel.Plate.BlastHsp { Id = new NumId(-5), GenomeSpan = new Interval(0, 59), EValue = 1e-30 } };
            using (var grid = new HspPropertyGridControl { DataSource = hsp })
                Assert.Equal("5", Field<Control>(grid, "textBoxAnnotId").Text);
        }

        /// <summary>A span of bases given to a box that showed centimorgans is shown in bases, one-based.</summary>
        [Fact]
        public void AnIntervalBoxShowsASpanInBasesAfterCentimorgans()
        {
            using (var box = new IntervalBoxControl { DistanceUnit = global::NorveRel.CommonModels.Maps.DistanceUnitTypes.CM_DU })
            {
                box.Interval = new Interval(0, 9);
                Assert.Equal("1 bp", Field<Control>(box, "textBoxStart").Text);
            }
        }

        /// <summary>A run's track, packed as the stage keeps it, comes back with its hits' and run's ids.</summary>
        [Fact]
        public void ARunsTrackKeepsItsHitAndRunIdsThroughItsCompression()
        {
            var seq = new global::NorveRel.Plate.BlastAlignedSequence { Id = new NumId(3), Name = "q", Length = 300 };
            var track = new global::NorveRel.Plate.BlastRunTrackData
            {
                AlignedSequencesMap = new System.Collections.Generic.Dictionary<NumId, global::NorveRel.Plate.BlastAlignedSequence> { { seq.Id, seq } },
                Hits = new[] { 1200L, 1201L }.Select(id => new global::NorveRel.Plate.BlastHit
                {
                    Id = new NumId(id), Name = "hit", AlignedSequenceId = seq.Id, RunId = new NumId(900),
                    Hsps = new System.Collections.Generic.List<global::NorveRel.Plate.BlastHspBase> { new global::NorveRel.Plate.BlastHspBase { Id = new NumId(4), GenomeSpan = new Interval(1000, 1299), AlignedSequenceSpan = new Interval(10, 299) } }
                }).ToList()
            };

            track.Compress();
            track.Decompress();

            Assert.Equal(new[] { "1200/900", "1201/900" }, track.Hits.Select(h => h.Id + "/" + h.RunId));
        }
    }
}
