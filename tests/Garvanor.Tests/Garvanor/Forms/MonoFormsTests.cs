using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using global::Garvanor.Common;
using global::Garvanor.Forms;
using global::Garvanor.IoC;
using global::Garvanor.Session;
using NorveRel.Session;
using Qualara.Common;
using TorleNex.Common;
using Xunit;

namespace Garvanor.Tests.Garvanor.Forms
{
    /// <summary>
    /// Forms that Mono refused to open or to save with: the licence form that the licence-session
    /// check opens, and the screenshot form's save.
    /// </summary>
    public class MonoFormsTests
    {
        static object Field(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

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

        /// <summary>A portrait plot's screenshot keeps its aspect when a width or a height is typed: the other follows it.</summary>
        [Fact]
        public void APortraitScreenshotsSizeFollowsTheTypedWidthOrHeight()
        {
            using (var form = new SaveScreenshotForm(ScreenshotOptions.FitToScreen(900, 1600)))
            {
                form.Show();
                Application.DoEvents();
                ((Control)Field(Field(form, "optionsControl"), "textBoxWidth")).Text = "450";
                Assert.Equal(new[] { 450, 800 }, new[] { form.Options.WidthPix, form.Options.HeightPix });
                // a typed height stays as typed, the width follows it
                ((Control)Field(Field(form, "optionsControl"), "textBoxHeight")).Text = "900";
                Assert.Equal(new[] { 506, 900 }, new[] { form.Options.WidthPix, form.Options.HeightPix });
            }
        }

        /// <summary>Screenshot options kept as text read their aspect ratio back where the decimal mark is a comma.</summary>
        [Fact]
        public void ScreenshotOptionsReadBackTheirAspectRatioUnderACommaCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var options = ScreenshotOptions.FitToScreen(900, 1600);
                Assert.True(ScreenshotOptions.TryParse(options.ToString(), out var read));
                Assert.Equal(options.AspectRatio, read.AspectRatio, 6);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>The screenshot form shows its "Saving..." spinner while a save runs, and hides it once the save is done.</summary>
        [Fact]
        public void TheScreenshotFormShowsItsSpinnerWhileItSaves()
        {
            using (var release = new ManualResetEventSlim())
            using (var form = new SaveScreenshotForm(ScreenshotOptions.FitToScreen(900, 1600)) { SaveHandler = (o, s) => release.Wait(10000) })
            {
                form.Show();
                Application.DoEvents();
                var options = (Control)Field(form, "optionsControl");
                ((Control)Field(options, "textBoxOutput")).Text = Path.Combine(Path.GetTempPath(), "shot-" + Guid.NewGuid() + ".png");
                ((DevExpress.XtraEditors.SimpleButton)Field(form, "buttonSave")).PerformClick();
                Application.DoEvents();
                bool shownWhileSaving = ((Control)Field(form, "spinner")).Visible;
                release.Set();
                for (var until = DateTime.Now.AddSeconds(10); DateTime.Now < until && !options.Enabled;)
                    Application.DoEvents();
                Assert.True(shownWhileSaving);
                Assert.False(((Control)Field(form, "spinner")).Visible);
            }
        }

        /// <summary>The About box's version link opens the latest version's form with its Close button in view.</summary>
        [Fact]
        public void TheLatestVersionFormShowsItsCloseButton()
        {
            var version = new global::NorveRel.Version.VersionInfo { Version = "2.0" };
            using (var form = new VersionInfoForm(version))
            {
                form.Show();
                Application.DoEvents();
                var close = form.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single();
                Assert.True(close.Right <= close.Parent.ClientSize.Width, close.Bounds + " in " + close.Parent.ClientSize);
            }
        }

    }
}
