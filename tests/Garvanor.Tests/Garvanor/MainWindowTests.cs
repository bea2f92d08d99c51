using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraTab;
using NorveRel.CommonModels;
using NorveRel.MultiMap;
using Qualara;
using Qualara.Config;
using Qualara.Db;
using Xunit;
using global::Garvanor.Controls;
using global::Garvanor.Controls.Expression;
using global::Garvanor.Controls.MultiMap;
using global::Garvanor.Controls.NGS;
using global::Garvanor.Elements.Connector;
using global::Garvanor.Elements.Tracks;
using global::Garvanor.Files;
using global::Garvanor.Forms.Search;
using global::Garvanor.IoC;
using global::Garvanor.Launch;

namespace Garvanor.Tests.Garvanor
{
    /// <summary>
    /// The window tests' steps: the window's thread, wait while the window's messages run, and reach
    /// a part's members.
    /// </summary>
    public static class WindowSteps
    {
        /// <summary>
        /// One thread runs the windows' messages and the tests for the whole run, as Main's thread
        /// does in the program. It starts as xunit's run starts (OnTheWindowThread), so it makes the
        /// run's first control: Mono's Windows Forms context posts to the thread that made the first
        /// control, so the windows' background loads come back on it.
        /// </summary>
        private static readonly Control windowThread = StartTheWindowThread();

        private static Control StartTheWindowThread()
        {
            Control made = null;
            Exception failed = null;
            var ready = new System.Threading.ManualResetEventSlim();
            var ui = new System.Threading.Thread(() =>
            {
                try
                {
                    made = new Control();
                    made.CreateControl();
                }
                catch (Exception e)
                {
                    // (Mono's "Could not open display", seen when a run followed another on the same
                    // display): the run ends with it, where the test host, which swallows an exception
                    // on a thread, would wait for ever
                    failed = e;
                    ready.Set();
                    return;
                }
                // as Main has it, an exception that leaves a message's handler is reported (here on
                // the console) and the messages go on: without a handler Mono shows a dialog that
                // waits for a user, and ends the process on a second exception
                Application.ThreadException += (s, e) => Console.Error.WriteLine("The window's thread: " + e.Exception);
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            ui.SetApartmentState(System.Threading.ApartmentState.STA);
            ui.Start();
            ready.Wait();
            if (failed != null)
                throw new InvalidOperationException("The window's thread did not start", failed);
            return made;
        }

        /// <summary>Hands the steps to the window's thread, to run after the messages before them.</summary>
        public static void Post(Action steps) => windowThread.BeginInvoke(steps);

        public static void WaitFor(Func<bool> done, Func<string> state = null)
        {
            for (var until = DateTime.Now.AddSeconds(30); !done() && DateTime.Now < until;)
                Application.DoEvents();
            Assert.True(done(), state?.Invoke());
        }

        public static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        public static object Call(object o, string name, params object[] args) =>
            o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o, args);
    }

    /// <summary>
    /// The main window as Program.Main makes it, behind Hades.Init's demo check (which refuses the
    /// shipped direct connection and stays in force): what Init registers after the check is
    /// registered as Init has it (RestOfInit, written from Hades.cs at build), then Main's steps.
    /// </summary>
    public class MainWindowFixture : IDisposable
    {
        public MainForm Form { get; private set; }
        public static readonly string Refused;

        static MainWindowFixture()
        {
            QualaraConfig.Instance.RegisterProvider("", new global::TorleNex.Config.AppConfigProvider());
            try
            {
                Hades.Instance.Init("1.0");
            }
            catch (DemoLicenseException e)
            {
                Refused = e.Message;
            }
            global::Garvanor.IoC.Behind.RestOfInit.Register(Hades.Instance.Container, ServiceStack.Logging.LogManager.GetLogger(typeof(Hades)));
            global::Garvanor.Program.SetConnectionString(false, out _);
            // Main's licence manager and user session: with no licence the session is not valid, so
            // each licence-session check of the program refuses (with its licence form)
            Hades.Get<global::NorveRel.Session.CrsLicenseManager>().Initialize();
            Hades.Get<global::NorveRel.Session.UserSessionManager>().AcquireSession();
            // Main's prefetch: until it has run, each localized text waits for it (250 ms a control)
            Hades.Get<global::Garvanor.Common.LocalizationResourceManager>().LoadResourcesAsync();
        }

        /// <summary>Begins behind the demo check and the licence-session check; a window may then be made.</summary>
        public static void BehindTheChecks()
        {
            Assert.NotNull(Refused);
            Assert.False(global::Garvanor.Common.LicenseUtils.CheckLicenseSession(null, true));
        }

        /// <summary>The window runs on the window's thread, as Main runs it; the tests drive it there.</summary>
        public MainWindowFixture()
        {
            BehindTheChecks();
            var shown = false;
            Form = new MainForm();
            Form.Shown += (s, e) => shown = true;
            Form.Show();
            WindowSteps.WaitFor(() => shown);
        }

        /// <summary>Runs the test's steps; the tests already run on the window's thread (OnTheWindowThread).</summary>
        public void On(Action test) => test();

        public void Dispose() => On(() => { Form.ForceExit = true; Form.Close(); });
    }

    [Collection(global::Garvanor.Tests.Garvanor.Controls.BehindTheChecksLast.Name)]
    public class MainWindowTests : IClassFixture<MainWindowFixture>
    {
        private readonly MainForm form;
        private readonly MainWindowFixture window;

        public MainWindowTests(MainWindowFixture fixture)
        {
            window = fixture;
            form = fixture.Form;
        }

        private T Find<T>(string name) where T : class => (T)(object)form.Controls.Find(name, true).Single();

        private T Field<T>(string name) => (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        /// <summary>Runs the action, closing the dialog it opens (after look, if given); returns the dialog's type.</summary>
        private static Type ClosingDialog(Action action, Action<Form> look = null)
        {
            Type shown = null;
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                shown = dialog?.GetType() ?? shown;
                if (dialog != null) look?.Invoke(dialog);
                dialog?.Close();
            };
            timer.Start();
            action();
            timer.Stop();
            return shown;
        }

        [Fact]
        public void MainWindowRoutesTabsAndStatusText()
        {
            window.On(() =>
            {
                Assert.Same(form, MainForm.WaitForInstance());
                var tabs = Find<XtraTabControl>("tabControlMain");
                MainForm.ActivateMultiMapTab();
                Assert.Same(form.tabPageMultiMap, tabs.SelectedTabPage);
                MainForm.ActivateQtlTab(false);
                Assert.True(MainForm.IsQtlTabActive());
                MainForm.ActivateSnpTab();
                Assert.Equal("tabPageSnp", tabs.SelectedTabPage.Name);
                Assert.False(MainForm.IsQtlTabActive());

                // Elements set the status text from worker threads; it reaches the status bar on the
                // window's thread (once the parts' own start-up texts are through).
                for (var end = DateTime.Now.AddSeconds(1); DateTime.Now < end; System.Threading.Thread.Sleep(10))
                    Application.DoEvents();
                var worker = new System.Threading.Thread(() => MainForm.SetStatusText("Marker M1: 10-20 cM"));
                worker.Start();
                worker.Join();
                Application.DoEvents();
                Assert.Equal("Marker M1: 10-20 cM", ((StatusStrip)form.Controls["statusStrip"]).Items["statusLabel"].Text);
            });
        }

        /// <summary>
        /// The status bar keeps its height when an element's text is cleared (the mouse leaves it),
        /// so the stage above it does not change its size at each text.
        /// </summary>
        [Fact]
        public void TheStatusBarKeepsItsHeightWhenItsTextIsCleared()
        {
            window.On(() =>
            {
                MainForm.SetStatusText("Marker At_snp_101: 420 bp");
                Application.DoEvents();
                var stage = MainForm.MapStage.Height;
                MainForm.SetStatusText(null);
                Application.DoEvents();
                Assert.Equal(stage, MainForm.MapStage.Height);
            });
        }

        [Fact]
        public void StartUpArgumentsGetTheWindowsStageAndBrowser()
        {
            window.On(() =>
            {
                var handler = new ArgumentsHandler(MainForm.MapStage, Find<GarvanorMapBrowserControl>("mapBrowserControl"));
                Assert.NotNull(handler.MapStage);
                Assert.Same(form.MapListModel, ((GarvanorMapBrowserControl)handler.MapBrowserControl).MapListModel);

                // a launch whose search fails says so (the database refuses a gene function search)
                handler.OnArgumentsReceived(form, new global::Qualara.Threading.ArgumentsReceivedEventArgs("annot_function=auxin"));
                LaunchProgressForm failed = null;
                WindowSteps.WaitFor(() => (failed = Application.OpenForms.OfType<LaunchProgressForm>().FirstOrDefault(f => f.Text == "Search failed !")) != null);
                failed.Close();

                // a map search with several hits opens the search form, whose Map tab lists them;
                // its progress form tells of that search, not of the failed one
                string[] maps = null;
                string progress = null;
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    var search = Application.OpenForms.OfType<SearchForm>().FirstOrDefault(f => f.Visible);
                    if (search == null) return;
                    timer.Stop();
                    progress = Application.OpenForms.OfType<LaunchProgressForm>().Single().Text;
                    var grid = WindowSteps.Field<global::TorleNex.Grid.QuickSearchGridEx>(WindowSteps.Field<object>(search, "mapSearchControl1"), "grid");
                    maps = grid.GetDisplayedItems<global::NorveRel.Tree.MapGridViewItem>().Select(m => m.MapName).ToArray();
                    search.Close();
                };
                timer.Start();
                handler.OnArgumentsReceived(form, new global::Qualara.Threading.ArgumentsReceivedEventArgs("map_keyword=chr*&mapset_accession=AT-SEED-1"));
                WindowSteps.WaitFor(() => maps != null);
                Assert.Equal(new[] { "chr1", "chr2", "scf_1" }, maps.OrderBy(m => m));
                Assert.Equal("Garvanor launch", progress);
                // the launch's progress form closes itself once the search form (modal) is closed
                WindowSteps.WaitFor(() => !Application.OpenForms.OfType<LaunchProgressForm>().Any());

                // a map set launch with one hit selects that map set in the browser's tree
                handler.OnArgumentsReceived(form, new global::Qualara.Threading.ArgumentsReceivedEventArgs("mapset_accession=BR-SEED-1"));
                var tree = Find<global::LandaNor.MapSetTreeControl>("mapSetTreeControl");
                WindowSteps.WaitFor(() => tree.SelectedNode?.MapSetId == new NumId(2L));
            });
        }

        /// <summary>A start with file= lists the file for the map-set tree, whose reload of that list leaves it shown.</summary>
        [Fact]
        public void AFileStartUpArgumentListsTheFileAndTheMapSetTreeStaysShown()
        {
            window.On(() =>
            {
                string path = Path.Combine(Path.GetTempPath(), "main-window-" + Guid.NewGuid() + ".bed");
                File.WriteAllText(path, "chr1\t100\t900\tfeatA\n");
                var tree = Find<global::LandaNor.MapSetTreeControl>("mapSetTreeControl");
                object reload = typeof(global::LandaNor.MapSetTreeControl).GetField("loadExternalData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tree);
                new ArgumentsHandler(MainForm.MapStage, Find<GarvanorMapBrowserControl>("mapBrowserControl"))
                    .OnArgumentsReceived(form, new global::Qualara.Threading.ArgumentsReceivedEventArgs("file=" + Uri.EscapeDataString(path)));
                WindowSteps.WaitFor(() => !(bool)WindowSteps.Call(reload, "get_IsBusy") && Hades.Get<ExternalFileManager>().GetFileRecord(path)?.Status == global::NorveRel.Files.FileStatus.COMPLETE);
                for (var until = DateTime.Now.AddSeconds(1); DateTime.Now < until;)
                    Application.DoEvents();
                Assert.Contains(path, form.MapSetTreeModel.GetExternalDataItems());
                Assert.True(tree.Visible);
                form.MapSetTreeModel.RemoveExternalDataItem(path);
            });
        }

        /// <summary>
        /// An s3 URL in the External Data list is one the program's file sources handle (EvtaTo's s3
        /// loader, which the start registers), so the list keeps it. No S3 server is asked.
        /// </summary>
        [Fact]
        public void AnS3UrlInTheExternalDataListStaysListed()
        {
            window.On(() =>
            {
                const string url = "s3://seed-bucket/calls.vcf";
                form.MapSetTreeModel.AddExternalDataItem(url);
                try
                {
                    Assert.Contains(url, form.MapSetTreeModel.GetExternalDataItems());
                }
                finally
                {
                    form.MapSetTreeModel.RemoveExternalDataItem(url);
                }
            });
        }

        /// <summary>A BLAST report dropped on the stage opens in the external BLAST form, which takes its hits.</summary>
        [Fact]
        public void ABlastFileDroppedOnTheStageOpensInTheExternalBlastForm()
        {
            window.On(() =>
            {
                string path = Path.Combine(Path.GetTempPath(), "main-window-" + Guid.NewGuid() + ".blast");
                File.Copy("Data/Qualara/blastn_small.txt", path);
                var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
                WindowSteps.Call(MainForm.MapStage, "MapStage_DragDrop", MainForm.MapStage, drop);
                global::Garvanor.Forms.BlastRun.ExternalBlastProcessingForm blast = null;
                WindowSteps.WaitFor(() => (blast = Application.OpenForms.OfType<global::Garvanor.Forms.BlastRun.ExternalBlastProcessingForm>().FirstOrDefault()) != null && !blast.SpinnerVisible);
                Assert.True(blast.IsBlastFormatFriendly);
                blast.Close();
            });
        }

        /// <summary>A BLAST report with a hit named by a number opens its results at once, and its file stays listed.</summary>
        [Fact]
        public void ABlastFileWithANumberedHitKeepsItsFileWhenItsResultsOpen()
        {
            window.On(() =>
            {
                string path = Path.Combine(Path.GetTempPath(), "main-window-" + Guid.NewGuid() + ".blast");
                File.WriteAllText(path, File.ReadAllText("Data/Qualara/blastn_small.txt").Replace("chr2", "42 chr2"));
                var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
                WindowSteps.Call(MainForm.MapStage, "MapStage_DragDrop", MainForm.MapStage, drop);
                WindowSteps.WaitFor(() => Application.OpenForms.OfType<global::Garvanor.Forms.BlastRun.BlastResultsFormEx>().Any());
                try
                {
                    Assert.NotNull(Hades.Get<ExternalFileManager>().GetFileRecord(path));
                }
                finally
                {
                    Application.OpenForms.OfType<global::Garvanor.Forms.BlastRun.BlastResultsFormEx>().ToList().ForEach(f => f.Close());
                    Hades.Get<ExternalFileManager>().RemoveFile(path);
                }
            });
        }

        /// <summary>
        /// A BED file dropped on the stage opens in the external file form; the map set picked in its
        /// tree matches the file's chromosomes and names the file's map set in its list.
        /// </summary>
        [Fact]
        public void ABedFileDroppedOnTheStageIsMatchedToTheMapSetPickedInItsForm()
        {
            OnDroppedBed("chr1\t100\t900\tfeatA\t0\t+\nchr2\t300\t1200\tfeatC\t0\t+\n", (open, path) =>
            {
                WindowSteps.Field<global::Garvanor.Controls.MapSetMatchControl>(open, "mapSetMatchControl").TreeModel.SelectedMapSetId = new NumId(1L);
                var record = Hades.Get<ExternalFileManager>().GetFileRecord(path).Record;
                WindowSteps.WaitFor(() => record.MapSetName != null, () => record.MapSetId + " " + record.MapSetName);
                Assert.Equal(new[] { "chr1", "chr2" }, open.Controller.BestMatches.Select(m => m.MapItem.Map.MapName));
                Assert.Equal("Arabidopsis genome", record.MapSetName);
            });
        }

        /// <summary>
        /// A BED file (or one of the extension given) of the text dropped on the stage: its external file form, once the file is
        /// parsed, handed to the action with the file's path; then closed and the file removed.
        /// </summary>
        private void OnDroppedBed(string text, Action<global::Garvanor.Forms.ExternalFile.ExternalFileForm, string> act, string extension = ".bed")
        {
            window.On(() =>
            {
                string path = Path.Combine(Path.GetTempPath(), "main-window-" + Guid.NewGuid() + extension);
                File.WriteAllText(path, text);
                var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
                WindowSteps.Call(MainForm.MapStage, "MapStage_DragDrop", MainForm.MapStage, drop);
                var open = Application.OpenForms.OfType<global::Garvanor.Forms.ExternalFile.ExternalFileForm>().Single();
                try
                {
                    WindowSteps.WaitFor(() => open.Controller?.ParseResult?.IsComplete == true);
                    act(open, path);
                }
                finally
                {
                    open.Close();
                    Hades.Get<ExternalFileManager>().RemoveFile(path);
                }
            });
        }

        /// <summary>
        /// A CSV file's marker over the last half of chr1 (3001..6000 of its 6,000 bp, red) is drawn
        /// in the file form's preview of chr1, whose span the map gives 0-based.
        /// </summary>
        [Fact]
        public void AFilesMarkerAtTheMapsLastBaseIsDrawnInThePreview()
        {
            OnDroppedBed("Map,Marker,Start,End,Track,Color\nchr1,mkEnd,3001,6000,T,Red\n", (open, path) =>
            {
                WindowSteps.Field<global::Garvanor.Controls.MapSetMatchControl>(open, "mapSetMatchControl").TreeModel.SelectedMapSetId = new NumId(1L);
                var preview = WindowSteps.Field<global::Garvanor.Controls.BirdEye.BirdEyeChromosomesControl>(open, "birdEyeChromControl");
                WindowSteps.WaitFor(() => preview.AllMaps.SingleOrDefault()?.Map.MapId == new NumId(1L));
                using (var bitmap = new System.Drawing.Bitmap(preview.Width, preview.Height))
                {
                    preview.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height));
                    Assert.Contains(Enumerable.Range(0, bitmap.Width * bitmap.Height), i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).ToArgb() == System.Drawing.Color.Red.ToArgb());
                }
            }, ".csv");
        }

        /// <summary>
        /// The preview rebuilt keeps to the maps Show Maps takes: chr2 clicked, then "Display all
        /// maps" ticked, stays picked beside scf_1; the file's own chr2 clicked before a map set is
        /// picked is no map of the set, so none is picked once the set's maps are shown.
        /// </summary>
        [Fact]
        public void ThePreviewRebuiltShowsTheMapsShowMapsTakes()
        {
            OnDroppedBed("Map,Marker,Start,End,Track\nchr1,mk1,1001,2000,T\nchr2,mk2,501,900,T\n", (open, path) =>
            {
                var match = WindowSteps.Field<global::Garvanor.Controls.MapSetMatchControl>(open, "mapSetMatchControl");
                var preview = WindowSteps.Field<global::Garvanor.Controls.BirdEye.BirdEyeChromosomesControl>(open, "birdEyeChromControl");
                Func<string> picked = () => string.Join(",", open.Controller.SelectedMaps.Select(c => c.Name)) + "|" + string.Join(",", preview.SelectedMaps.Select(c => c.Name));
                Action clickChr2 = () => WindowSteps.Call(preview, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, preview.AllMaps.Single(c => c.Name == "chr2").ScreenRect.X + 2, 40, 0));
                WindowSteps.WaitFor(() => preview.AllMaps.Count == 2);
                clickChr2();
                match.TreeModel.SelectedMapSetId = new NumId(1L);
                WindowSteps.WaitFor(() => preview.AllMaps.Any(c => c.Map.MapId == new NumId(2L)) && picked() == "|", picked);

                clickChr2();
                WindowSteps.Field<CheckBox>(match, "AllMapsCheckBox").Checked = true;
                WindowSteps.WaitFor(() => preview.AllMaps.Count == 3 && picked() == "chr2|chr2", picked);
            }, ".csv");
        }

        /// <summary>
        /// A BED file whose chromosomes the picked map set doesn't hold says "No Matches Found.
        /// Click "Advanced Matching" to find the reasons." with Advanced Matching there to click.
        /// </summary>
        [Fact]
        public void ABedFileMatchingNoMapOffersAdvancedMatching()
        {
            OnDroppedBed("chrX\t100\t900\tfeatA\t0\t+\n", (open, path) =>
            {
                var match = WindowSteps.Field<global::Garvanor.Controls.MapSetMatchControl>(open, "mapSetMatchControl");
                match.TreeModel.SelectedMapSetId = new NumId(1L);
                WindowSteps.WaitFor(() => WindowSteps.Field<Label>(open, "labelNoMatches").Visible && WindowSteps.Field<CheckBox>(match, "AdvancedCheckBox").Enabled);
            });
        }

        /// <summary>A BED file's URL typed on the URL tab of Open File... is read from its server and opened.</summary>
        [Fact]
        public void ABedFileOpenedByItsUrlIsReadFromItsServer()
        {
            window.On(() =>
            {
                using (var server = new global::Garvanor.Tests.EvtaTo.LocalHttpServer(r => Tuple.Create(200, "text/plain", "chr1\t100\t900\tfeatA\t0\t+\nchr2\t300\t1200\tfeatC\t0\t+\n")))
                {
                    string url = server.BaseUrl + "/files/genes.bed";
                    ClosingDialog(() => WindowSteps.Call(form, "barButtonOpenFile_ItemClick", null, null), dialog =>
                    {
                        var source = (global::Qualara.GUI.FileSource.FileSourceForm)dialog;
                        source.SelectedFileSourceType = global::Qualara.GUI.FileSource.FileSourceControl.FileSourceType.Url;
                        var control = typeof(global::Qualara.GUI.FileSource.FileSourceForm).GetField("fileSourceControl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(source);
                        WindowSteps.Field<TextBox>(control, "textBoxUrl").Text = url;
                        source.AcceptButton.PerformClick();
                    });
                    var open = Application.OpenForms.OfType<global::Garvanor.Forms.ExternalFile.ExternalFileForm>().Single();
                    try
                    {
                        var info = Hades.Get<ExternalFileManager>().GetFileRecord(url);
                        WindowSteps.WaitFor(() => info.Status == global::NorveRel.Files.FileStatus.COMPLETE || info.Status == global::NorveRel.Files.FileStatus.ERROR, () => info.Status.ToString());
                        Assert.Null(info.Exception);
                        Assert.Equal(new[] { "chr1", "chr2" }, info.ParseResult.ExternalMaps.Select(m => m.MapName));
                        Assert.Equal("GET /files/genes.bed", server.Requests.Select(r => r.Method + " " + r.PathAndQuery).First());
                    }
                    finally
                    {
                        open.Close();
                        Hades.Get<ExternalFileManager>().RemoveFile(url);
                    }
                }
            });
        }

        /// <summary>Browse... on Open File...'s URL tab lists an ftp directory; the file picked there opens from its server.</summary>
        [Fact]
        public void AFilePickedInAnFtpDirectoryOpensFromItsServer()
        {
            window.On(() =>
            {
                var files = new System.Collections.Generic.Dictionary<string, string> { { "genes.bed", "chr1\t100\t900\tfeatA\t0\t+\n" }, { "notes.txt", "-" } };
                using (var server = new global::Garvanor.Tests.EvtaTo.LocalFtpServer(files))
                {
                    string url = null, listed = null;
                    var timer = new Timer { Interval = 200 };
                    timer.Tick += (s, e) =>
                    {
                        var source = Application.OpenForms.OfType<global::Qualara.GUI.FileSource.FileSourceForm>().FirstOrDefault(f => f.Modal);
                        if (source == null) return;
                        timer.Stop();
                        try
                        {
                            source.SelectedFileSourceType = global::Qualara.GUI.FileSource.FileSourceControl.FileSourceType.Url;
                            var control = typeof(global::Qualara.GUI.FileSource.FileSourceForm).GetField("fileSourceControl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(source);
                            WindowSteps.Field<TextBox>(control, "textBoxUrl").Text = server.BaseUrl + "/data/";
                            WindowSteps.Field<Button>(control, "buttonBrowseUrl").PerformClick();
                            var browser = Application.OpenForms.OfType<global::TorleNex.FileSource.FtpBrowseRemoteFileForm>().Single();
                            WindowSteps.WaitFor(() => !browser.Loading && browser.SelectedFileName != null);
                            listed = string.Join(" ", browser.Files.Select(f => f.Name)) + ": " + browser.SelectedFileName;
                            WindowSteps.Call(browser, "buttonOk_Click", null, null);
                            url = source.Path;
                            source.AcceptButton.PerformClick();
                        }
                        finally
                        {
                            source.Close();
                        }
                    };
                    timer.Start();
                    WindowSteps.Call(form, "barButtonOpenFile_ItemClick", null, null);
                    Assert.Equal("genes.bed notes.txt: genes.bed", listed);
                    Assert.Equal(server.BaseUrl + "/data/genes.bed", url);
                    var open = Application.OpenForms.OfType<global::Garvanor.Forms.ExternalFile.ExternalFileForm>().Single();
                    try
                    {
                        var info = Hades.Get<ExternalFileManager>().GetFileRecord(url);
                        WindowSteps.WaitFor(() => info.Status == global::NorveRel.Files.FileStatus.COMPLETE || info.Status == global::NorveRel.Files.FileStatus.ERROR, () => info.Status.ToString());
                        Assert.Equal(new[] { "chr1" }, info.ParseResult.ExternalMaps.Select(m => m.MapName));
                    }
                    finally
                    {
                        open.Close();
                        Hades.Get<ExternalFileManager>().RemoveFile(url);
                    }
                }
            });
        }

        [Fact]
        public void TheStagePinsAndSelectsThroughTheMapList()
        {
            window.On(() =>
            {
                var map = new MapItem(new NumId(1L), "chr1");
                MainForm.MapStage.SetMapPinned(map.MapId, true);
                Assert.True(form.MapListModel.IsMapPinned(map.MapId));
                MainForm.MapStage.SelectMap(map);
                Assert.Same(map, form.MapListModel.SelectedMap);
                MainForm.MapStage.SetMapPinned(map.MapId, false);
            });
        }

        /// <summary>
        /// A map set picked in the browser's tree lists its maps with their lengths, right-aligned in
        /// the Length column (the lists' map cache is static, so an earlier test's list may have left
        /// its own maps of set 1 there).
        /// </summary>
        [Fact]
        public void AMapSetPickedInTheTreeListsItsMapsWithTheirLengthsRightAligned()
        {
            window.On(() =>
            {
                var tree = Find<global::LandaNor.MapSetTreeControl>("mapSetTreeControl").Controls.OfType<global::TorleNex.Tree.QuickSearchTreeEx>().Single();
                WindowSteps.WaitFor(() => (tree.Items as System.Collections.IList)?.Count > 2);
                tree.SelectKeys(((System.Collections.IEnumerable)tree.Items).Cast<MapSetTreeNode>().First(n => n.DisplayName == "Arabidopsis genome").NodeId);
                var list = WindowSteps.Field<DataGridView>(Find<global::LandaNor.MapGridViewControl>("mapGridViewControl"), "dataGridView");
                WindowSteps.WaitFor(() => list.Rows.Cast<DataGridViewRow>().Any(r => "chr1".Equals(r.Cells[1].FormattedValue) && ((string)r.Cells[2].FormattedValue).EndsWith(" bp")),
                    () => string.Join(", ", list.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].FormattedValue + " " + r.Cells[2].FormattedValue)));
                Assert.Equal(DataGridViewContentAlignment.MiddleRight, list.Columns[2].DefaultCellStyle.Alignment);
            });
        }

        /// <summary>
        /// A right-click on a map set in the browser's tree opens its menu (Define default tracks…,
        /// Export, Properties...) where the mouse is, not a search box's height above it.
        /// </summary>
        [Fact]
        public void ARightClickOnAMapSetInTheTreeOpensItsMenuAtTheMouse()
        {
            window.On(() =>
            {
                var list = (TreeView)Find<global::LandaNor.MapSetTreeControl>("mapSetTreeControl").Controls.Find("treeList", true).Single();
                Func<TreeNodeCollection, System.Collections.Generic.IEnumerable<TreeNode>> all = null;
                all = nodes => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(all(n.Nodes)));
                WindowSteps.WaitFor(() => all(list.Nodes).Any(n => n.Text == "Brassica genome"));
                list.ExpandAll();
                var node = all(list.Nodes).First(n => n.Text == "Brassica genome").Bounds;
                var click = new MouseEventArgs(MouseButtons.Right, 1, node.X + 5, node.Y + node.Height / 2, 0);
                typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { click });
                var strips = (System.Collections.IEnumerable)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                var menu = strips.Cast<WeakReference>().Select(w => w.Target).OfType<ContextMenuStrip>().Single(m => m.Visible);
                menu.Close();
                Assert.Equal("Properties...", menu.Items[menu.Items.Count - 1].Text);
                Assert.Equal(list.PointToScreen(click.Location).Y, menu.Top);
            });
        }

        [Fact]
        public void TheMultiMapStageIsTheControllersViewAndExports()
        {
            window.On(() =>
            {
                Assert.Same(Hades.Get<IMultiMapController>(), form.MultiMapStage.ParentController);
                using (var export = Hades.Get<MultiMapExportFormLauncher>().Show(form.MultiMapStage.ParentController, form, false))
                    Assert.NotNull(export);
            });
        }

        [Fact]
        public void TheSnpTabHoldsTheVcfImporter()
        {
            window.On(() =>
            {
                var snp = Find<VariantCompareControl>("variantCompareControl");
                Assert.Equal("tabPageSnp", snp.Parent.Name);
                Assert.IsType<VcfFileImporter>(Hades.Get<ExternalFileManager>().GetImporterForFile("a.vcf"));
            });
        }

        [Fact]
        public void TheExpressionViewIsTheMainInstanceOnTheStage()
        {
            window.On(() =>
            {
                Assert.Same(form, ExpressionControl.MainInstance.FindForm());
                Assert.Same(MainForm.MapStage, ExpressionControl.MainInstance.MapStage);
            });
        }

        [Fact]
        public void AnExternalDataItemOpensItsFile()
        {
            window.On(() =>
            {
                string path = Path.Combine(Path.GetTempPath(), "main-window-" + Guid.NewGuid() + ".vcf");
                File.WriteAllText(path, "##fileformat=VCFv4.2\n#CHROM\tPOS\tID\tREF\tALT\tQUAL\tFILTER\tINFO\n");
                // the VCF importers of the windows that earlier tests made and closed go, as in a new process
                var importers = (System.Collections.IList)typeof(ExternalFileManager).GetField("importers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Hades.Get<ExternalFileManager>());
                foreach (var stale in importers.Cast<object>().Where(w => w.GetType().GetField("Importer").GetValue(w) is VcfFileImporter v && v.VariantCompareControl.IsDisposed).ToList())
                    importers.Remove(stale);
                form.MapSetTreeModel.SelectedExternalItem = path;
                Assert.NotNull(Hades.Get<ExternalFileManager>().GetFileRecord(path));
                Assert.Equal("tabPageSnp", Find<XtraTabControl>("tabControlMain").SelectedTabPage.Name);
                Application.OpenForms.OfType<global::Garvanor.Forms.NGS.VcfManagerForm>().ToList().ForEach(f => f.Close());
            });
        }

        [Fact]
        public void TheToolbarButtonsSwitchTheStagesModes()
        {
            window.On(() =>
            {
                var buttons = Find<ToolStrip>("toolStripMain").Items.Cast<ToolStripButton>().ToList();
                buttons.ForEach(b => b.PerformClick());
                Assert.True(MainForm.MapStage.HorizontalViewSelectionMode);
                Assert.False(ConnectorElement.RenderOrNot);
                Assert.True(SyntenyTrack.RIBBONS_ARE_VISIBLE);
                buttons.ForEach(b => b.PerformClick());
                Assert.False(MainForm.MapStage.HorizontalViewSelectionMode);
                Assert.True(ConnectorElement.RenderOrNot);
                Assert.False(SyntenyTrack.RIBBONS_ARE_VISIBLE);
            });
        }

        /// <summary>The Multi Map tab's Collinearity slider sets the multi-map stage's slope sensitivity (-50..50 as -1..1).</summary>
        [Fact]
        public void TheMultiMapCollinearitySliderSetsTheStagesSlopeSensitivity()
        {
            window.On(() =>
            {
                var slope = WindowSteps.Field<DevExpress.XtraEditors.TrackBarControl>(Find<HeaderControl>("multiMapHeader"), "trackBarSlope");
                slope.Value = 25;
                try { Assert.Equal(0.5, form.MultiMapStage.ConnectorSlopeSensitivity, 3); }
                finally { slope.Value = 0; }
            });
        }

        /// <summary>
        /// The Multi Map tab's ribbon density set after an Exit answered No is kept at the window's
        /// next close, and a new start's tab comes back with it.
        /// </summary>
        [Fact]
        public void TheMultiMapsRibbonDensitySetAfterAnExitAnsweredNoComesBackAtTheNextStart()
        {
            window.On(() =>
            {
                var header = Find<HeaderControl>("multiMapHeader");
                Action<double> density = d => header.SetManualClusteringOptions(new MultiMapClusteringOptions { Version = 1, RibbonDensity = new System.Collections.Generic.Dictionary<Maps.TrackType, double> { { Maps.TrackType.ANNOT_TRACK, d } } });
                MainForm.ActivateMultiMapTab();
                WindowSteps.WaitFor(() => form.MultiMapStage.IsHandleCreated);
                Application.DoEvents();
                density(0.2);
                ClosingDialog(Field<BarButtonItem>("barButtonExit").PerformClick);
                density(0.456);
                ClosingDialog(Field<BarButtonItem>("barButtonExit").PerformClick);
                density(0.3);
                global::Qualara.GUI.GuiState.RestoreState(form.MultiMapStage);
                MainForm.ActivateMapAlignTab();
                Assert.False(form.IsDisposed);
                Assert.Equal(0.456, header.ManualClusteringOptions[Maps.TrackType.ANNOT_TRACK].SearchRadius);
            });
        }

        /// <summary>
        /// The Multi Map tab's connector alpha, red/blue ratio and collinearity sliders, kept at the
        /// window's close, come back at the next start (collinearity 29 as 29, kept as 0.58).
        /// </summary>
        [Fact]
        public void TheMultiMapsSlidersComeBackAtTheNextStart()
        {
            window.On(() =>
            {
                var header = Find<HeaderControl>("multiMapHeader");
                var bars = new[] { "trackBarConnectorAlpha", "trackBarMarkerAlpha", "trackBarSlope" }.Select(n => WindowSteps.Field<DevExpress.XtraEditors.TrackBarControl>(header, n)).ToArray();
                Action<int[]> set = v => { for (int i = 0; i < 3; i++) bars[i].Value = v[i]; };
                MainForm.ActivateMultiMapTab();
                WindowSteps.WaitFor(() => form.MultiMapStage.IsHandleCreated);
                try
                {
                    set(new[] { 8, 3, 29 });
                    ClosingDialog(Field<BarButtonItem>("barButtonExit").PerformClick);
                    set(new[] { 5, 5, 0 });
                    global::Qualara.GUI.GuiState.RestoreState(form.MultiMapStage);
                    Assert.Equal(new[] { 8, 3, 29 }, bars.Select(b => b.Value));
                    Assert.Equal(0.58, form.MultiMapStage.ConnectorSlopeSensitivity, 3);
                }
                finally
                {
                    set(new[] { 5, 5, 0 });
                    ClosingDialog(Field<BarButtonItem>("barButtonExit").PerformClick);
                    MainForm.ActivateMapAlignTab();
                }
            });
        }

        [Fact]
        public void TheMainMenuOpensTheSearchExportMarkerDetailsAndAboutAndListsTheBookmarks()
        {
            window.On(() =>
            {
                var menu = Field<Bar>("barMainMenu");
                var search = menu.ItemLinks.Select(l => l.Item).Single(i => i.Caption == "&Search");
                Assert.Equal(typeof(SearchForm), ClosingDialog(search.PerformClick));
                Assert.Equal(typeof(global::Garvanor.Forms.Tools.ExportMarkerDetailsToolForm), ClosingDialog(Field<BarButtonItem>("barButtonExportMarkerDetails").PerformClick));
                string notice = null;
                Assert.Equal(typeof(global::Garvanor.Forms.AboutForm), ClosingDialog(Field<BarButtonItem>("barButtonAbout").PerformClick, about => notice = WindowSteps.Field<RichTextBox>(about, "richBoxLicense").Text));
                Assert.Contains("log4net 2.0.12", notice);
                var bookmarks = (BarSubItem)menu.ItemLinks.Select(l => l.Item).Single(i => i.Name == "Bookmarks");
                Assert.Contains(bookmarks.ItemLinks, l => l.Caption == "Manage bookmarks...");
            });
        }

        /// <summary>
        /// The About form's Update License... opens the licence form (left here with no licence).
        /// </summary>
        [Fact]
        public void TheAboutFormsUpdateLicenseOpensTheLicenseForm()
        {
            window.On(() =>
            {
                using (var about = new global::Garvanor.Forms.AboutForm())
                {
                    about.Show(form);
                    var update = about.Controls.Find("buttonUpdateLicense", true).Single();
                    Assert.Equal(typeof(global::Garvanor.Forms.LicenseForm), ClosingDialog(((DevExpress.XtraEditors.SimpleButton)update).PerformClick));
                }
            });
        }

        /// <summary>
        /// The main menu's Trait Ontology Browser, beside Search, opens the trait browser (through its
        /// launcher, not as a dialog) with the seeded traits in its tree; its OK closes it.
        /// </summary>
        [Fact]
        public void TheMainMenusTraitOntologyBrowserListsTheSeededTraitsAndOkClosesIt()
        {
            window.On(() =>
            {
                Field<Bar>("barMainMenu").ItemLinks.Select(l => l.Item).Single(i => i.Caption == "Trait Ontology Browser...").PerformClick();
                var browser = Application.OpenForms.OfType<global::Garvanor.Forms.TraitOntologyBrowserForm>().Single();
                var tree = WindowSteps.Field<global::TorleNex.Tree.QuickSearchTreeEx>(browser.Controls.Find("traitBrowser", true).Single(), "tree");
                WindowSteps.WaitFor(() => (tree.Items as System.Collections.IList)?.Count == 3);
                Assert.Equal(new[] { "plant trait", "plant height", "flowering time" }, ((System.Collections.IList)tree.Items).Cast<global::NorveRel.TO.TraitNode>().Select(n => n.Name));
                browser.AcceptButton.PerformClick();
                Assert.True(browser.IsDisposed);
            });
        }

        /// <summary>
        /// On the Multi Map tab the Bookmarks menu is the multi-map stage's, and a multi-map bookmark
        /// (chr1's and A01's marker lines) opens its lines again.
        /// </summary>
        [Fact]
        public void TheBookmarksMenuOnTheMultiMapTabIsTheMultiMapsAndItsBookmarksOpenTheirLines()
        {
            window.On(() =>
            {
                var menu = Field<BarSubItem>("barSubItemBookmarks");
                var controller = Hades.Get<IMultiMapController>();
                MainForm.ActivateMultiMapTab();
                // the multi-map stage draws its lines behind its licence-session check: its form is left
                var leave = new Timer { Interval = 200 };
                leave.Tick += (s, e) => Application.OpenForms.OfType<global::Garvanor.Forms.LicenseForm>().ToList().ForEach(f => f.Close());
                leave.Start();
                try
                {
                    WindowSteps.WaitFor(() => menu.ItemLinks.Any(l => l.Caption == "MultiMap Bookmarks") && form.MultiMapStage.IsHandleCreated);
                    var state = new MultiMapBookmarkState { VarietyLines = new[] { 1L, 7L }.Select(id => new VarietyLineState { LineId = new NumId(id) }).ToList() };
                    Exception failed = null;
                    Hades.Get<global::Garvanor.Controls.Bookmarks.BookmarkMgmtController>().RestoreBookmark(
                        new global::NorveRel.Bookmarks.Bookmark { Category = form.MultiMapStage.BookmarkCategory, Label = "chr1 vs. 1 map(s)", BookmarkState = state }, null, (b, e) => failed = e);
                    WindowSteps.WaitFor(() => failed != null || controller.DisplayedLines?.Count == 2);
                    Assert.Null(failed);
                    Assert.Equal(new[] { "chr1", "A01" }, controller.DisplayedLines.Select(l => l.MapName));
                }
                finally
                {
                    controller.ReplaceLines(null, new System.Collections.Generic.List<IVarietyLine>());
                    WindowSteps.WaitFor(() => controller.DisplayedLines.Count == 0 && !controller.Busy);
                    leave.Stop();
                    MainForm.ActivateMapAlignTab();
                }
            });
        }

        /// <summary>
        /// Export Marker Details: pasted names get their details, the names not found are listed (with
        /// the list's Close button in view), and the positions tab's tree offers the map sets that hold them.
        /// </summary>
        [Fact]
        public void ExportMarkerDetailsFindsTheMarkersAndTheMapSetsThatHoldThem()
        {
            window.On(() =>
            {
                using (var tool = new global::Garvanor.Forms.Tools.ExportMarkerDetailsToolForm())
                {
                    tool.Show(form);
                    var names = WindowSteps.Field<Control>(tool, "keywordListNames");
                    WindowSteps.Field<Control>(WindowSteps.Field<Control>(names, "textBox"), "memoEdit").Text = "At_snp_101\r\nBr_snp_501\r\nNoSuch_1";
                    WindowSteps.Field<Button>(tool, "buttonGetDetails").PerformClick();
                    Assert.Equal(2, WindowSteps.Field<global::TorleNex.Grid.QuickSearchGridEx>(tool, "gridMarkerResults").GetDisplayedItems<global::NorveRel.Marker.MarkerDetailsRow>().Count);
                    string listed = null; bool closeInView = false;
                    ClosingDialog(WindowSteps.Field<Button>(tool, "buttonMissing").PerformClick, list =>
                    {
                        listed = list.Controls.OfType<TextBox>().Single().Text;
                        var close = list.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single();
                        closeInView = close.Parent.ClientRectangle.Contains(close.Bounds);
                    });
                    Assert.Equal("NoSuch_1", listed);
                    Assert.True(closeInView);
                    var tree = WindowSteps.Field<global::LandaNor.MapSetTreeControl>(tool, "mapSetTreeControl");
                    Func<string[]> mapSets = () => ((System.Collections.IEnumerable)WindowSteps.Field<object>(tree, "treeView").GetType().GetProperty("Items").GetValue(WindowSteps.Field<object>(tree, "treeView")))
                        .Cast<global::NorveRel.CommonModels.MapSetTreeNode>().Where(n => n.MapSet != null).Select(n => n.DisplayName).ToArray();
                    WindowSteps.WaitFor(() => mapSets().Length == 2);
                    Assert.Equal(new[] { "Arabidopsis genome", "Brassica genome" }, mapSets().OrderBy(n => n));

                    // a marker's name link opens its details, loaded with no map given
                    var results = WindowSteps.Field<global::TorleNex.Grid.QuickSearchGridEx>(tool, "gridMarkerResults");
                    var row = results.GetDisplayedItems<global::NorveRel.Marker.MarkerDetailsRow>().Single(r => r.Name == "At_snp_101");
                    WindowSteps.Call(tool, "gridMarkers_CellLinkClicked", results, new global::TorleNex.Common.CellLinkClickedEventArgs(results.Fields["Name"], row, 0));
                    using (var details = Application.OpenForms.OfType<global::Garvanor.Forms.MarkerDetailsForm>().Single())
                    {
                        var description = WindowSteps.Field<Control>(WindowSteps.Field<object>(details, "propertyControl"), "textBoxDescription");
                        WindowSteps.WaitFor(() => description.Text == "SNP near AtGH1");
                    }
                }
            });
        }

        /// <summary>
        /// Export Marker Details' FASTA header preview follows the header option picked: from All
        /// Marker Names to Marker Name it shows the marker's name alone.
        /// </summary>
        [Fact]
        public void ExportMarkerDetailsFastaHeaderPreviewFollowsTheNameOptionPicked()
        {
            window.On(() =>
            {
                using (var tool = new global::Garvanor.Forms.Tools.ExportMarkerDetailsToolForm())
                {
                    tool.Show(form);
                    WindowSteps.Field<Control>(WindowSteps.Field<Control>(WindowSteps.Field<Control>(tool, "keywordListNames"), "textBox"), "memoEdit").Text = "At_snp_101";
                    WindowSteps.Field<Button>(tool, "buttonGetDetails").PerformClick();
                    WindowSteps.Field<global::TorleNex.Grid.QuickSearchGridEx>(tool, "gridMarkerResults").SelectAll();
                    WindowSteps.Field<RadioButton>(tool, "radioAllNames").Checked = true;
                    WindowSteps.Field<RadioButton>(tool, "radioMarkerName").Checked = true;
                    Assert.Equal(">At_snp_101", WindowSteps.Field<Control>(tool, "textBoxHeaderPreview").Text);
                }
            });
        }

        /// <summary>
        /// Export Marker Details keeps its FASTA header suffix (its options lie in split containers'
        /// unnamed panels) for the next time it opens.
        /// </summary>
        [Fact]
        public void ExportMarkerDetailsKeepsItsFastaSuffixForTheNextOpen()
        {
            window.On(() =>
            {
                using (var tool = new global::Garvanor.Forms.Tools.ExportMarkerDetailsToolForm())
                {
                    tool.Show(form);
                    WindowSteps.Field<TextBox>(tool, "textBoxSuffix").Text = "_kept";
                    tool.Close();
                }
                using (var tool = new global::Garvanor.Forms.Tools.ExportMarkerDetailsToolForm())
                {
                    tool.Show(form);
                    try
                    {
                        Assert.Equal("_kept", WindowSteps.Field<TextBox>(tool, "textBoxSuffix").Text);
                    }
                    finally
                    {
                        WindowSteps.Field<TextBox>(tool, "textBoxSuffix").Text = "";
                        tool.Close();
                    }
                }
            });
        }

        [Fact]
        public void ARightClickOnAPlateOpensItsMenu()
        {
            window.On(() =>
            {
                var stage = MainForm.MapStage;
                var external = new MapItem(NumId.INVALID_ID, "external") { Start = 0, End = 1000, MapSet = new MapSetItem { MapType = Maps.MapType.Physical } };
                // ShowMap's own steps after its licence-session check (which stays in force).
                typeof(MapStage).GetMethod("AddPlateThreaded", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(stage, new object[] { new ShowMapInfo(external) });
                var plate = stage.GetDisplayedPlates().Single(p => p.MapItem == external);
                var r = plate.RulerTrack.ScreenRect;
                typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(stage, new object[] { new MouseEventArgs(MouseButtons.Right, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0) });
                var menu = (ContextMenuStrip)typeof(global::TorleNex.Menu.QualaraContextMenuController)
                    .GetField("lastMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(plate.CrsContextMenu);
                var showHide = menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Show/Hide Tracks...");
                Assert.Equal(typeof(global::Garvanor.Forms.ShowHideTracks.ShowHideTracksForm), ClosingDialog(showHide.PerformClick));
            });
        }
    }

    [Collection(global::Garvanor.Tests.Garvanor.Controls.BehindTheChecksLast.Name)]
    public class MainWindowStartTests
    {
        /// <summary>
        /// A new start's window zooms and connects the stage as the Settings form saved it (its OK
        /// stores the values in the user settings).
        /// </summary>
        [Fact]
        public void ANewWindowTakesTheSavedZoomAndConnectorSettings()
        {
            MainWindowFixture.BehindTheChecks();
            var settings = (System.Configuration.SettingsBase)typeof(MainForm).Assembly.GetType("Garvanor.Properties.Settings").GetProperty("Default").GetValue(null);
            var saved = new[] { "WheelZoomIncrement", "UseWheelSpeed", "DClickZoomIncrement", "ConnectNeighbors" }.ToDictionary(n => n, n => settings[n]);
            bool neighbors = !(MainForm.MapStage?.ConnectNeighborsOnly ?? false);
            settings["WheelZoomIncrement"] = 7;
            settings["UseWheelSpeed"] = false;
            settings["DClickZoomIncrement"] = 5;
            settings["ConnectNeighbors"] = neighbors;
            var form = new MainForm();
            try
            {
                Assert.Equal(1.09f, global::LandaNor.EngineLib.AbstractBaseElement.WheelZoomIncrement, 3);
                Assert.False(global::LandaNor.EngineLib.AbstractBaseElement.IsMouseWheelSpeedSensitive);
                Assert.Equal(1.27f, global::LandaNor.EngineLib.AbstractBaseElement.DClickZoomIncrement, 3);
                Assert.Equal(neighbors, MainForm.MapStage.ConnectNeighborsOnly);
            }
            finally
            {
                foreach (var s in saved)
                    settings[s.Key] = s.Value;
                form.ForceExit = true;
                form.Close();
                form.Dispose();
            }
        }

        /// <summary>
        /// A setting left at its default comes back at its default after the settings are saved (as
        /// Main's first start and the Settings form's OK save them) and read again at a new start:
        /// the BLAST hits' identity colour stays white.
        /// </summary>
        [Fact]
        public void ASettingLeftAtItsDefaultKeepsItAfterASaveAndANewStart()
        {
            var settings = (System.Configuration.ApplicationSettingsBase)typeof(MainForm).Assembly.GetType("Garvanor.Properties.Settings").GetProperty("Default").GetValue(null);
            Assert.Equal(System.Drawing.Color.White, settings["BlastIdentityColorMin"]);
            settings.Save();
            settings.Reload();
            Assert.Equal(System.Drawing.Color.White, settings["BlastIdentityColorMin"]);
        }
    }
}
