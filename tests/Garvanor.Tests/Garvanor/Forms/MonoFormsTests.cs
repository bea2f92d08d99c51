using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraTab;
using EvtaTo.IoC;
using Funq;
using global::Garvanor.Common;
using global::Garvanor.Forms.Export;
using global::Garvanor.Forms;
using global::Garvanor.IoC;
using global::Garvanor.Session;
using LandaNor.ExportEngine.UI.Controls;
using NorveRel.Export;
using NorveRel.Session;
using NorveRel.Search;
using NorveRel.Sequence;
using NorveRel.DataStore;
using NorveRel.ExportEngine.IO;
using LandaNor.ExportEngine.UI;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Common;
using Qualara.Threading;
using TorleNex.Common;
using Xunit;

namespace Garvanor.Tests.Garvanor.Forms
{
    /// <summary>
    /// Forms that Mono refused to open or to save with: the licence form that the licence-session
    /// check opens, the screenshot form's save, and the export form of the map-set tree's Export.
    /// </summary>
    public class MonoFormsTests
    {
        static object Field(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        static void Until(Func<bool> done)
        {
            for (var until = DateTime.Now.AddSeconds(30); !done() && DateTime.Now < until;)
                Application.DoEvents();
        }

        static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>Runs the action on the window thread once a form of type T is open.</summary>
        static void WhenOpen<T>(Action<T> action) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (form == null || !form.Visible) return;
                timer.Stop();
                action(form);
            };
            timer.Start();
        }

        /// <summary>
        /// A forged demo licence (its signature does not verify) passes Main's demo-type check, but
        /// the session refuses it, so the licence-session check opens the licence form, which asks
        /// with no way on but Exit, and the check answers false.
        /// </summary>
        [Fact]
        public void WrongLicenceTextIsRefusedThroughTheLicenceForm()
        {
            string file = DeploymentUtil.GetDeploymentFilePath(LicenseInfo.DEFAULT_LICENSE_FILE_NAME, false, true);
            File.WriteAllText(file, "[License]\nType=Demo\n[Key]\nSignature=forged\n");
            try
            {
                var licences = new CrsLicenseManager { LicenseSettingDao = new FileLicenseSettingDao(), Clock = new SystemClock() };
                licences.Initialize();
                Assert.Equal(LicenseInfo.EnumLicenseType.Demo, licences.CurrentLicense.LicenseType);
                var sessions = new UserSessionManager
                {
                    LicenseManager = licences, SessionDao = new CrsDbSessionDao(), Clock = new SystemClock(),
                    EnvironmentVariableRetriever = new EnvironmentVariableRetriever()
                };
                sessions.AcquireSession();
                Hades.Instance.Container.Register(licences);
                Hades.Instance.Container.Register(sessions);

                string title = null, prompt = null;
                bool? canAct = null;
                WhenOpen<LicenseForm>(form =>
                {
                    title = form.Text;
                    prompt = ((Control)Field(form, "textPrompt")).Text;
                    canAct = ((Control)Field(form, "buttonAction")).Visible;
                    ((Button)Field(form, "buttonExit")).PerformClick();
                });
                Assert.False(LicenseUtils.CheckLicenseSession(sessions));
                Assert.Equal(UserSessionManager.NO_VALID_LICENSE_TITLE, title);
                Assert.StartsWith(UserSessionManager.NO_VALID_LICENSE_PROMPT, prompt);
                Assert.False(canAct);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The screenshot form as the plot control opens it: a path set in the options' box, as
        /// Browse sets it, reaches the plot's save handler, which draws with GDI+ off Windows and
        /// writes the image to that file.
        /// </summary>
        [Fact]
        public void ScreenshotIsWrittenToTheFileChosenInTheForm()
        {
            string file = Path.Combine(Path.GetTempPath(), "shot-" + Guid.NewGuid() + ".png");
            using (var plot = new global::TorleNex.MatrixChart.MultiPlotControl())
            {
                WhenOpen<SaveScreenshotForm>(f =>
                {
                    var options = (Control)Field(f, "optionsControl");
                    ((Control)Field(options, "textBoxOutput")).Text = file;
                    ((DevExpress.XtraEditors.SimpleButton)Field(f, "buttonSave")).PerformClick();
                    for (var until = DateTime.Now.AddSeconds(10); DateTime.Now < until && !options.Enabled;)
                        Application.DoEvents();
                    f.Close();
                });
                plot.ShowScreenshotForm();
            }
            using (var image = System.Drawing.Image.FromFile(file))
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, image.RawFormat);
            File.Delete(file);
        }

        /// <summary>
        /// The map-set tree's Export, behind its licence-session check: the export form that the
        /// launcher opens for the seeded Arabidopsis map set, its container services registered
        /// as Hades.Init has them (the environment on the seeded database, then Init's export
        /// engine after its demo check), writes each tab's seeded rows to the chosen CSV file.
        /// </summary>
        [Fact]
        public void TreeExportWritesEachTabsSeededRowsToTheChosenFile()
        {
            var program = Hades.Instance.Container;
            var Container = Hades.Instance.Container = new Container();
            var files = new List<string>();
            try
            {
                new GarvanorEnvironment(Container)
                {
                    DbConnectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION") ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor",
                    DbProviderName = QualaraDb.PROV_NAME_MYSQL, LoadConnectionPreferences = false, ApplicationVersion = "1.0",
                    ClientSidePlateStore = true, MaintainUserSession = true, TrackQueueProgress = true, UseWebCache = false,
                    AdditionalAssemblies = new[] { typeof(Hades).Assembly }
                }.Configure();
                Container.Register<IRowExporterFactory>(c => new ReflectionRowExporterFactory<RowExporter> {
                    AssembliesToLookIn = new[] { typeof(RowExporter).Assembly }, QualaraDbFactory = c.Resolve<IQualaraDbFactory>(),
                    SequenceStore = c.Resolve<SequenceStore>(), PropertyStore = c.Resolve<PropertyStore>(),
                    SessionLogger = c.Resolve<ISessionLogger>(), SearchManager = c.Resolve<SearchManager>()
                });
                Container.RegisterAutoWiredAs<ExportSerializer, IExportSerializer>();
                Container.RegisterAutoWiredAs<NameValueSerializerFactory, INameValueSerializerFactory>();
                Container.RegisterAutoWiredAs<SimpleExportWriterFactory, IExportWriterFactory>();
                Container.RegisterAutoWired<ExportManager>();
                Container.Register<IExportUiFactory>(c => {
                    var exportUiFactory = global::Garvanor.Export.ExportUtils.ConfigureExportUiFactory();
                    Container.AutoWire(exportUiFactory);
                    return exportUiFactory;
                });
                Container.RegisterAutoWired<ExportFormLauncher>();

                Hades.Get<ExportFormLauncher>().Show(new NumId(1L), "Arabidopsis genome");
                using (var form = Application.OpenForms.OfType<ExportForm>().Single())
                {
                    // the window thread that Main's InitializeSynchronizationContext hands the queues
                    QualaraTaskQueue.SyncContext = form;
                    var tabs = (XtraTabControl)Field(form, "tabControlTrackModels");
                    Until(() => tabs.TabPages.Count == 3 && !((Control)Field(form, "spinner")).Visible);
                    Assert.Equal(new[] { "Markers", "Genes", "QTLs" }, tabs.TabPages.Select(p => p.Text));
                    foreach (var page in tabs.TabPages.ToList())
                    {
                        tabs.SelectedTabPage = page;
                        var options = All(page).OfType<ExportOptionsControl>().Single();
                        Until(() => options.TotalRows > 0);
                        files.Add(options.ExportFilePath = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid() + ".csv"));
                        ((DevExpress.XtraEditors.SimpleButton)Field(options, "buttonStartOrCancelExport")).PerformClick();
                        Until(() => File.Exists(files.Last()) && !options.IsExportingToFile);
                    }
                }
                Assert.Equal(new[] { 5, 5, 3 }, files.Select(f => File.ReadAllLines(f).Length));
                Assert.Contains("\"At_snp_101\"", File.ReadAllText(files[0]));
                Assert.Contains("\"qFT2.1\"", File.ReadAllText(files[2]));
            }
            finally
            {
                Hades.Instance.Dispose();
                QualaraTaskQueue.SyncContext = null;
                Hades.Instance.Container = program;
                files.ForEach(File.Delete);
            }
        }
    }
}
