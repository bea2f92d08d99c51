using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraTab;
using EvtaTo.Config;
using Garvanor.Forms;
using NorveRel.Config;
using Qualara;
using Qualara.Db;
using Qualara.Threading;
using Xunit;

namespace Garvanor.Tests.Garvanor
{
    /// <summary>
    /// What the start rests on: the splash form that Main drives, the configuration that ships
    /// with the program, and the main window's routing of the other parts' calls.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void SplashShowsTheVersionAndTheStepThatMainSends()
        {
            SplashScreenManager.ShowForm(typeof(MainSplashScreen));
            try
            {
                SplashScreenManager.Default.SendCommand(MainSplashScreen.SplashScreenCommand.SHOW_VERSION, "1.2.3 (demo)");
                SplashScreenManager.Default.SendCommand(MainSplashScreen.SplashScreenCommand.SET_PROGRESS,
                    new ProgressInfo(3, 9) { UserObject = "Checking database connection..." });

                var splash = Application.OpenForms.OfType<MainSplashScreen>().Single();
                Assert.Contains("1.2.3 (demo)", splash.Controls.Find("labelVersion", true)[0].Text);
                Assert.Equal("Checking database connection...", splash.Controls.Find("labelStatus", true)[0].Text);
                Assert.Equal(33, ((ProgressBarControl)splash.Controls.Find("progressBar", true)[0]).Position);
            }
            finally
            {
                SplashScreenManager.CloseForm();
                // the window's destruction is handled on this thread, which pumps no messages after
                // the test: left waiting, it stalls the next window that activates (Main's loop does this)
                Application.DoEvents();
            }
            Assert.Null(SplashScreenManager.Default);
        }

        /// <summary>
        /// The shipped configuration reads as ReadAppConfig reads it, and names the provider that
        /// the MySql plug-in exports, with the local database that db/setup.sh loads.
        /// </summary>
        [Fact]
        public void ShippedConfigurationNamesTheLocalDatabaseThroughTheMySqlPlugIn()
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = typeof(MainForm).Assembly.Location + ".config" };
            var config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            var section = (ConnectionCredentialsSection)config.GetSection("ConnectionCredentials");

            var credentials = section.Credentials.Cast<CredentialsElement>().ToList();
            var local = Assert.Single(credentials);
            Assert.Equal(section.DefaultConnection, local.Name);
            Assert.Equal(new global::Qualara.Db.MySql.MySqlConnectionProvider().ProviderName, local.ProviderName);
            Assert.Contains("Database=garvanor", local.ConnectionString);
        }

        /// <summary>
        /// Main's steps up to Hades' demo check, in a domain of the program's own with the shipped
        /// configuration as its application configuration: the launch arguments (no ClickOnce under
        /// Mono), the configuration provider, then Hades.Init. Its connections are the one direct
        /// database connection, which the demo check refuses, so the start ends there.
        /// </summary>
        [Fact]
        public void StartWithTheShippedConfigurationEndsAtTheDemoCheck()
        {
            Assert.Contains("unathorized connection", (string)InTheShippedConfiguration(StartUntilTheDemoCheck, "refused"));
        }

        /// <summary>
        /// Runs the steps in a domain of the program's own with the shipped configuration as its
        /// application configuration; answers what they left under the key.
        /// </summary>
        internal static object InTheShippedConfiguration(CrossAppDomainDelegate steps, string key)
        {
            var config = XDocument.Load(typeof(MainForm).Assembly.Location + ".config");
            // The test host's binding redirects, as the program's build would write them.
            if (config.Root.Element("runtime") == null)
                config.Root.Add(XDocument.Load(typeof(StartTests).Assembly.Location + ".config").Root.Element("runtime"));
            var path = Path.Combine(Path.GetTempPath(), "garvanor-start-" + Guid.NewGuid() + ".config");
            config.Save(path);
            var domain = AppDomain.CreateDomain("Garvanor", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = path });
            try
            {
                domain.DoCallBack(steps);
                return domain.GetData(key);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(path);
            }
        }

        private static void StartUntilTheDemoCheck()
        {
            new global::TorleNex.Config.ClickOnceApplicationArgumentsProvider().GetApplicationArguments();
            QualaraConfig.Instance.RegisterProvider("", new global::TorleNex.Config.AppConfigProvider());
            try
            {
                global::Garvanor.IoC.Hades.Instance.Init("1.0");
            }
            catch (DemoLicenseException e)
            {
                AppDomain.CurrentDomain.SetData("refused", e.Message);
            }
        }
    }
}
