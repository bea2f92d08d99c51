using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Xml.Linq;
using NorveRel.Config;
using NorveRel.Search;
using NorveRel.Session;
using Qualara;
using Qualara.Authorization;
using Qualara.Db;
using Qualara.Db.Factory;
using global::Garvanor.Config;
using global::Garvanor.Files;
using global::Garvanor.IoC;
using global::Garvanor.Launch;
using Xunit;

namespace Garvanor.Tests.Garvanor.Launch
{
    /// <summary>
    /// What the start gives the window: the shipped configuration's features and the user that the
    /// bookmarks are kept for, the start-up arguments' searches on the seeded database, and one
    /// running Garvanor that later launches hand their arguments to.
    /// </summary>
    [Collection(global::Garvanor.Tests.Garvanor.Controls.BehindTheChecksLast.Name)]
    public class LaunchTests : IDisposable
    {
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                                  ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";

        readonly ThreadLocalDbFactory factory = new ThreadLocalDbFactory(ConnectionString, provider: QualaraDb.PROV_NAME_MYSQL);

        public void Dispose() => factory.Dispose();

        /// <summary>
        /// Main's steps to Hades' demo check in a domain whose configuration is the shipped one (as
        /// StartTests runs them); the connection group manager that Init has set up by then answers
        /// for the features, as the FeatureManager that Init registers after its check asks it.
        /// </summary>
        [Fact]
        public void BookmarksAreOnInTheShippedConfigurationForTheSignedInUser()
        {
            Assert.Equal(true, global::Garvanor.Tests.Garvanor.StartTests.InTheShippedConfiguration(AskForBookmarksBehindTheDemoCheck, "bookmarks"));

            Assert.Equal(WindowsIdentity.GetCurrent().Name, new WindowsDomainUserRepository().GetCurrentUserId());
        }

        private static void AskForBookmarksBehindTheDemoCheck()
        {
            QualaraConfig.Instance.RegisterProvider("", new global::TorleNex.Config.AppConfigProvider());
            try
            {
                Hades.Instance.Init("1.0");
            }
            catch (DemoLicenseException)
            {
            }
            var features = new FeatureManager { ConnectionGroupManager = Hades.Instance.Container.TryResolve<ConnectionGroupManager>() };
            AppDomain.CurrentDomain.SetData("bookmarks", features.IsEnabled(FeatureManager.BOOKMARKS, false));
        }

        /// <summary>ArgumentsHandler's own parse of the launch arguments.</summary>
        class Handler : ArgumentsHandler
        {
            public Handler() : base(null, null) { }

            public SearchQuery Parse(string args, out string bookmarkId) => ParseArguments(args, out _, out _, out bookmarkId, out _);
        }

        [Fact]
        public void EachStartUpSearchKeyFindsItsHitsOnTheSeed()
        {
            MainWindowFixture.BehindTheChecks();
            var handler = new Handler();
            CrsDbSearchDao.SearchHandlers = null;   // its handlers are made with the first DAO's factory
            var dao = new CrsDbSearchDao { QualaraDbFactory = factory };
            SearchResult Run(string args)
            {
                var query = handler.Parse(args, out _);
                Assert.True(SearchUtils.Validate(query), args);
                var result = dao.ExecuteSearch(query);
                Assert.True(result.Success, args + ": " + result.ErrorDetails?.FullMessage);
                return result;
            }

            var map = (MapSearchHit)Assert.Single(Run("map_name=chr1").Hits);
            Assert.Equal(new NumId(1L), map.MapId);
            var mapSet = (MapSearchHit)Assert.Single(Run("mapset_keyword=Brassica*").Hits);
            Assert.Equal(new NumId(2L), mapSet.MapSetId);
            Assert.Equal(new[] { 1L, 2L, 10900L }, Run("map_keyword=chr2&mapset_name=Arabidopsis genome").Hits
                .Cast<MapSearchHit>().Select(h => h.MapId.Value.Value).OrderBy(id => id));
            // the map a mapping's plate is named by (db/seed.sql: mapping 1 is At_snp_101's on chr1)
            Assert.Equal("chr1", ((MappingSearchHit)Assert.Single(Run("mapping_id=1").Hits)).MapName);
            Assert.Null(handler.Parse("bookmark=0123abcd", out string bookmarkId));
            Assert.Equal("0123abcd", bookmarkId);
        }

        /// <summary>
        /// A start-up from/to is read as the ruler reads (1-based), as the search's other hits are,
        /// whether the map is given by name or by id.
        /// </summary>
        [Theory]
        [InlineData("map_name=chr1&from=420&to=2000")]
        [InlineData("map_id=1&from=420&to=2000")]
        public void AStartUpFromAndToZoomToTheRulersPositions(string args)
        {
            MainWindowFixture.BehindTheChecks();
            CrsDbSearchDao.SearchHandlers = null;
            var dao = new CrsDbSearchDao { QualaraDbFactory = factory };
            var query = new Handler().Parse(args, out _);
            Assert.True(SearchUtils.Validate(query));
            var hit = (MapSearchHit)Assert.Single(dao.ExecuteSearch(query).Hits);
            // the marker At_snp_101, at 420 bp on the ruler, is held at 419
            Assert.Equal(419d, hit.Start);
            Assert.Equal(1999d, hit.End);
        }

        /// <summary>A start-up from/to written with a decimal point keeps its range where the locale's decimal mark is a comma.</summary>
        [Fact]
        public void AStartUpFromAndToWithADecimalPointKeepTheirRangeInACommaLocale()
        {
            MainWindowFixture.BehindTheChecks();
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var query = new Handler().Parse("map_name=chr1&from=420.5&to=2000.5", out _);
                Assert.Equal(new global::Qualara.Common.IntervalD(420.5, 2000.5), query.ZoomRange);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>A controller that has received no arguments yet gives none.</summary>
        [Fact]
        public void NoArgumentsAreReadBeforeAnyAreReceived()
        {
            var controller = new global::Qualara.Threading.SingleInstanceController(Guid.NewGuid(), null);
            Assert.Empty(controller.Arguments);
        }

        /// <summary>
        /// Two launches of Garvanor itself under Mono, beside the test host (another Mono program
        /// with Garvanor loaded): the first goes on with its start (to the demo check, which holds
        /// it), the second hands its arguments through the control file and ends.
        /// </summary>
        [Fact]
        public void ASecondGarvanorHandsItsArgumentsToTheFirstAndEnds()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Garvanor.exe");
            string control = Path.Combine(Path.GetTempPath(), new Guid(Program.GUID) + ".singleInstance");
            File.Delete(control);
            Process Launch(string args) => Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
                { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) });
            using (var first = Launch(""))
            {
                Thread.Sleep(3000);
                var second = Launch("map_name=chr1");
                try
                {
                    Assert.True(second.WaitForExit(30000));
                    Assert.Equal(0, second.ExitCode);
                    Assert.Equal("map_name=chr1", File.ReadLines(control).First());
                    Assert.False(first.HasExited);
                }
                finally
                {
                    foreach (var p in new[] { first, second }.Where(p => !p.HasExited))
                        p.Kill();
                    File.Delete(control);
                }
            }
        }
    }
}
