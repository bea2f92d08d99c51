/*
 * Builds the application's single Funq dependency container and offers static lookups over it to
 * the rest of the program. Init must run before any lookup that needs its registrations: it sets
 * up logging and protobuf serialization, lets a GarvanorEnvironment register the shared base
 * services from config files, and stops on any connection other than the one allowed demo API
 * host. It then registers the app's own DAOs, controllers, task buckets, exporters and form
 * launchers. The static Get, TryGet, bucket and feature helpers all go through Instance.Container
 * and give default or null values when running in the designer, where no container is built.
 * GarvanorUserSessionFactory reads the current session back through Hades.Get.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using Qualara;
using Qualara.Authorization;
using Qualara.Cache.Object;
using Qualara.Config;
using Qualara.Db.Factory;
using Qualara.Exceptions;
using Qualara.GUI;
using Qualara.IO;
using Qualara.Threading;
using NorveRel;
using NorveRel.Annot;
using NorveRel.Bed;
using NorveRel.Blast;
using NorveRel.Cache;
using NorveRel.Config;
using NorveRel.DataStore;
using NorveRel.Export;
using NorveRel.ExportEngine.IO;
using NorveRel.Marker;
using NorveRel.Match;
using NorveRel.MultiMap;
using NorveRel.Ngs;
using NorveRel.Plate;
using NorveRel.Plate.Link;
using NorveRel.Search;
using NorveRel.Sequence;
using NorveRel.Session;
using NorveRel.SQLite;
using NorveRel.Tree;
using NorveRel.UserSettings;
using EvtaTo.Auth;
using EvtaTo.Db;
using EvtaTo.Debug;
using EvtaTo.IoC;
using EvtaTo.Search.SolrSearch;
using EvtaTo.UserSettings;
using EvtaTo.Util;
using TorleNex.Grid;
using DevExpress.XtraBars;
using DevExpress.XtraTab;
using Funq;
using LandaNor.ExportEngine.UI;
using ProtoBuf.Meta;
using Garvanor.Annot;
using Garvanor.AutoUpdate;
using Garvanor.Auth;
using Garvanor.Blast;
using Garvanor.Common;
using Garvanor.Config;
using Garvanor.Controls.Blast;
using Garvanor.Controls.Bookmarks;
using Garvanor.Controls.MultiMap;
using Garvanor.Controls.Stage;
using Garvanor.Dao;
using Garvanor.Files;
using Garvanor.Forms;
using Garvanor.Forms.Annot;
using Garvanor.Forms.BlastRun;
using Garvanor.Forms.Export;
using Garvanor.Forms.ExternalFile;
using Garvanor.Forms.Synteny;
using Garvanor.Launch;
using Garvanor.Map;
using Garvanor.Properties;
using Garvanor.Qtl;
using Garvanor.Session;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks;
using Garvanor.Tracks.Colors;
using Garvanor.UserSettings;

namespace Garvanor.IoC
{
    /// <summary>
    /// The complete IoC container for use in Garvanor
    /// </summary>
    public class Hades : IDisposable {
        /// <summary>
        /// The only host an API resource config may name; Init lowercases both sides, so a URL
        /// whose host differs only in letter case still passes.
        /// </summary>
        private const string DEMO_CERBERUS_HOST = "p4.demo-server.example";
        /// <summary>
        /// Registration names for the three shared IBucket workers; Init registers under them and
        /// the DAOs, controllers and GetDbBucket/GetFileBucket resolve by the same names, so both
        /// sides must match.
        /// </summary>
        private const string DB_BUCKET = "DbBucket";
        private const string FILE_BUCKET = "FileBucket";
        private const string PLATE_BUCKET = "PlateBucket";
        private const string SYSTEM_DB_FACTORY = "SystemDbFactory";
        private const string DEMO_LICENSE_EXCEPTION_MESSAGE = "An unathorized connection to an outside database/web server was found. Please remove all connections other than the provided demo connection to use Garvanor. For more information please contact the Garvanor team.";
        /// <summary>
        /// Created when the type is first used; its constructor runs the designer check, so in the
        /// designer this instance exists but has a null Container.
        /// </summary>
        public static readonly Hades Instance = new Hades();
        /// <summary>
        /// Passed to the environment as the external config files it reads besides app.config.
        /// </summary>
        private static readonly string[] CONFIG_FILE_NAMES = new[] { "config.jsv", "config.json" };

        /// <summary>
        /// Null only when the constructor ran in design mode; every static helper resolves through
        /// this property.
        /// </summary>
        public Container Container { get; set; }
        /// <summary>
        /// Set by Init from its argument, which may be null here even though the environment
        /// receives an empty string instead.
        /// </summary>
        public static string ApplicationVersion { get; private set; }

        /// <summary>
        /// Skipping the container in the designer lets controls that call the static helpers load
        /// in the Visual Studio form designer, where those helpers then return defaults.
        /// </summary>
        public Hades() {
            if (!GuiUtils.IsDesignMode()) {
                Container = new Container();
            }
        }

        /// <summary>
        /// Shuts down in a fixed order: the task queue is cancelled and disposed first, then the
        /// disk-backed cache, then the container. TryResolve is used so an unregistered type is
        /// skipped rather than throwing.
        /// </summary>
        public void Dispose() {
            if (Container != null) {
                var queue = Container.TryResolve<QualaraTaskQueue>();
                if (queue != null) {
                    queue.Cancel();
                    queue.Dispose();
                }

                var objCache = Container.TryResolve<DiskBackedCache>();
                if (objCache != null) {
                    objCache.Dispose();
                    objCache = null;
                }

                Container.Dispose();
            }
        }

        /// <summary>
        /// Runs the whole registration sequence against the container built by the constructor; the
        /// base environment must be configured before the demo check and the Garvanor
        /// registrations, since both use the ConnectionGroupManager it provides.
        /// </summary>
        public void Init(string applicationVersion) {
            ApplicationVersion = applicationVersion;

            // The true argument asks ServiceStack's log4net adapter to configure log4net itself
            // before the first logger is taken.
            ServiceStack.Logging.LogManager.LogFactory = new ServiceStack.Logging.Log4Net.Log4NetFactory(true);
            var log = ServiceStack.Logging.LogManager.GetLogger(typeof(Hades));

            log.Info("Initializing Garvanor IoC container");

            log.Info("Configuring protocol buffers");
            RuntimeTypeModel model = RuntimeTypeModel.Default;
            // Scans the assembly holding DbProto and this assembly and registers their types with
            // the default protobuf-net model, which later serialization calls use.
            new AutoProtoConfigurator(new[] { typeof(DbProto).Assembly, GetType().Assembly }).Configure(model);
            log.Info("Done configuring protocol buffers");

            /* Configure the basic stuff provided in EvtaTo/NorveRel */
            GarvanorEnvironment env = new GarvanorEnvironment(Container) {
                ApplicationVersion = applicationVersion ?? string.Empty,
                ClientSidePlateStore = true,
                EnablePerformanceLogging = true,
                LOG = log,
                MaintainUserSession = true,
                TrackQueueProgress = true,
                UseWebCache = false,
                CanUpdateDataVersion = false,
                CanUploadSequence = false,
                AdditionalAssemblies = new[] { GetType().Assembly },
                AdditionalResourceConfigTypes = new[] {
                    GetType(),
                    typeof(SolrSearchDao),
                    typeof(TrackLinkingConfigLoader),
                    typeof(SizeLimitedCacheOptionsConfigLoader),
                },
                ExternalConfigFileNames = CONFIG_FILE_NAMES,
                SavedConnectionPreferences = Settings.Default.ConnectionGroupPreferences
            };
            // Configure fills the same Container with the base services; a missing
            // ConnectionGroupManager afterwards means no connection config could be read, and the
            // first recorded environment error is attached as the inner exception.
            env.Configure();
            var cgm = env.TryGet<ConnectionGroupManager>();
            if (cgm == null) {
                throw new ConfigurationErrorsException("Could not read any DB/Cerberus connections from either the internal app.config, nor the external config.json; check config files for syntax errors.", env.GetFirstError());
            }

            /*
             * ------------------------------
             * Check for a direct db or unknown Cerberus server.
             * ------------------------------
             */
            foreach (IResourceConfig rc in cgm.GetAllResourceConfigs()) {
                // Any direct database connection config ends startup; only API connections are
                // accepted.
                var dbRc = rc as DbResourceConfig;
                if (dbRc != null) {
                    throw new DemoLicenseException(DEMO_LICENSE_EXCEPTION_MESSAGE);
                }

                var cerbRc = rc as ApiResourceConfig;
                // An API config passes only when its URL host equals the demo host; new Uri throws
                // UriFormatException for a malformed Url. Configs of any other type are not
                // checked.
                if (cerbRc != null && !string.Equals(new Uri(cerbRc.Url).Host.ToLower(), DEMO_CERBERUS_HOST.ToLower())) {
                    throw new DemoLicenseException(DEMO_LICENSE_EXCEPTION_MESSAGE);
                }
            }

            log.Info("Configuring additional Garvanor-specific objects");
            Container.RegisterAutoWired<LowLevelLog>();
            // ReuseScope.None makes the factory run on each resolve, so every lookup asks the
            // session factory for the current session; it yields null when no IUserSessionFactory
            // is registered.
            Container.Register<UserSession>(c => c.TryResolve<IUserSessionFactory>()?.GetUserSession()).ReusedWithin(ReuseScope.None);
            // The connection group manager comes from TryResolve, so it may be null, which selects
            // the local-config branch below.
            Container.Register<FeatureManager>(c => {
                var fm = new FeatureManager {
                    ConnectionGroupManager = c.TryResolve<ConnectionGroupManager>()
                };
                // Without a connection group manager, the feature switches are read from the local
                // QualaraConfig instead.
                if (fm.ConnectionGroupManager == null) {
                    fm.ReadConfigFile(c.Resolve<QualaraConfig>());
                }
                return fm;
            });
            // The file manager gets the task queue, logger, tree store and the queue's static
            // synchronization context, is configured with a connection group manager that may be
            // null, and then gets the BLAST file importer, which keeps a reference back to it.
            Container.Register<ExternalFileManager>(c => {
                var result = new ExternalFileManager {
                    Queue = c.Resolve<ITaskQueue>(),
                    Logger = c.Resolve<ISessionLogger>(),
                    TreeStore = c.Resolve<TreeStore>(),
                    SyncContext = QualaraTaskQueue.SyncContext
                };
                result.Configure(c.TryResolve<ConnectionGroupManager>());
                result.RegisterImporter(new ExternalBlastFileImporter(result));
                return result;
            });
            Container.RegisterAutoWired<ExternalFileLauncher>();
            Container.RegisterAutoWired<AnnotationValidator>();
            Container.RegisterAutoWiredAs<MapMatcher, IMapMatcher>();

            /* Buckets use the QualaraTaskQueue which has a thread pool that uses thread local DB factories when running the thrads */
            Container.Register<IBucket>(DB_BUCKET, c => {
                // A single worker means tasks in the DB bucket run one at a time; BeginThread is
                // the hook each worker thread calls when it starts.
                var queue = c.Resolve<QualaraTaskQueue>();
                var fac = c.Resolve<ThreadLocalDbFactory>();
                return queue.CreateBucket(1, "DB", fac.BeginThread);
            }).ReusedWithin(ReuseScope.Container);
            Container.Register<IBucket>(PLATE_BUCKET, c => {
                var queue = c.Resolve<QualaraTaskQueue>();
                var fac = c.Resolve<ThreadLocalDbFactory>();
                // Worker count is twice the processor count, e.g. 8 logical processors give 16
                // plate-loading workers, each started through the same DB-factory hook.
                return queue.CreateBucket(Environment.ProcessorCount * 2, "Plate", fac.BeginThread);
            }).ReusedWithin(ReuseScope.Container);
            // One worker and no thread-start hook, so file tasks run one at a time without the
            // per-thread DB factory setup.
            Container.Register<IBucket>(FILE_BUCKET, c => c.Resolve<QualaraTaskQueue>().CreateBucket(1, "File")).ReusedWithin(ReuseScope.Container);
            Container.Register<LineBuffer>(c => new LineBuffer(10000));
            // A new match model is built on every resolve because of ReuseScope.None.
            Container.RegisterAutoWiredAs<MapSetMatchModel, IMapSetMatchModel>().ReusedWithin(ReuseScope.None);
            Container.RegisterAutoWired<ExternalMapMatchStrategy>();

            /* Configure the export engine */
            Container.Register<IRowExporterFactory>(c => {
                // The factory searches only the assembly that defines RowExporter and hands each
                // exporter the DB factory, stores, logger and search manager set here.
                var fac = new ReflectionRowExporterFactory<RowExporter> {
                    AssembliesToLookIn = new[] { typeof(RowExporter).Assembly },
                    QualaraDbFactory = c.Resolve<IQualaraDbFactory>(),
                    SequenceStore = c.Resolve<SequenceStore>(),
                    PropertyStore = c.Resolve<PropertyStore>(),
                    SessionLogger = c.Resolve<ISessionLogger>(),
                    SearchManager = c.Resolve<SearchManager>()
                };
                return fac;
            });
            Container.RegisterAutoWiredAs<ExportSerializer, IExportSerializer>();
            Container.RegisterAutoWiredAs<NameValueSerializerFactory, INameValueSerializerFactory>();
            Container.RegisterAutoWiredAs<SimpleExportWriterFactory, IExportWriterFactory>();
            Container.RegisterAutoWired<ExportManager>();
            Container.Register<IExportUiFactory>(c => {
                // The UI factory comes from ExportUtils and is then auto-wired; Container here is
                // the same object as c.
                var exportUiFactory = Garvanor.Export.ExportUtils.ConfigureExportUiFactory();
                Container.AutoWire(exportUiFactory);
                return exportUiFactory;
            });

            Container.RegisterAutoWired<ToolsDb>();
            Container.RegisterAutoWired<JsvIsolatedStorageUserSettingsDao>();
            Container.RegisterAutoWiredAs<FileLicenseSettingDao, ILicenseSettingsDao>();
            Container.RegisterAutoWired<GarvanorPrefetcher>();
            Container.RegisterAutoWired<SQLiteBedGraphDao>();
            Container.RegisterAutoWired<SQLiteExcelDao>();
            Container.Register<VcfNgsDao>(c => new VcfNgsDao {
                Queue = c.Resolve<QualaraTaskQueue>(),
                FileBucket = c.ResolveNamed<IBucket>(FILE_BUCKET),
                QualaraDbFactory = c.Resolve<IQualaraDbFactory>(),
                MapDao = c.Resolve<IMapDao>(),
                SQLiteDatabaseFactory = c.Resolve<SQLiteDatabaseFactory>()
            }).ReusedWithin(ReuseScope.Container);
            Container.RegisterAutoWired<WebDebugDao>();
            Container.RegisterAutoWired<RealtimeBlastFactory>();
            Container.Register<RealtimeBlast>(c => c.Resolve<RealtimeBlastFactory>().ConfigureRealtimeBlast()).ReusedWithin(ReuseScope.None);
            Container.RegisterAutoWiredAs<IsolatedStorageBlastResultsDao, IBlastResultsDao>();
            Container.RegisterAutoWired<UserSettingsManager>();
            Container.RegisterAutoWiredAs<JsvIsolatedStorageUserSettingsDao, IUserSettingsDao>();
            Container.RegisterAutoWiredAs<IsolatedStorageLinkSettingsDao, ILinkSettingsDao>();
            Container.RegisterAutoWired<BatchedMapLoader>();
            // A single repository object is created now and the same instance is returned to every
            // caller.
            Container.Register<IUserRepository>(new WindowsDomainUserRepository());
            // The contigs store gets no bucket of its own; it shares the task queue and the
            // container-scoped GenotypeSnpStore.
            Container.Register<SnpContigsStore>(c => new SnpContigsStore {
                Queue = c.Resolve<QualaraTaskQueue>(),
                Bucket = null,
                NgsDaoInternal = c.Resolve<INgsDaoInternal>(),
                GenotypeSnpStore = c.Resolve<GenotypeSnpStore>()
            }).ReusedWithin(ReuseScope.Container);
            Container.RegisterAutoWired<PlateLinkManager>();
            Container.Register<PlateController>(c => new PlateController {
                Queue = c.Resolve<ITaskQueue>(),
                PlateStore = c.Resolve<PlateStore>(),
                TrackLinkStore = c.Resolve<TrackLinkStore>(),
                Logger = c.Resolve<ISessionLogger>(),
                PlateLoadingBucket = c.ResolveNamed<IBucket>(PLATE_BUCKET),
                PlateLinkManager = c.Resolve<PlateLinkManager>(),
                ConfigFileLoader = c.Resolve<IConfigFileLoader>(),
                SequenceStore = c.Resolve<SequenceStore>(),
                UserSettingsManager = c.Resolve<UserSettingsManager>()
            });
            Container.RegisterAutoWired<SnpContigsStore>().ReusedWithin(ReuseScope.Container);
            // The genotype store pairs each data source with a worker: the DB-backed NGS DAO runs
            // on the DB bucket and the VCF file DAO on the file bucket, while FastBucket uses the
            // queue's default bucket.
            Container.Register<GenotypeSnpStore>(c => {
                var queue = c.Resolve<QualaraTaskQueue>();
                var result = new GenotypeSnpStore {
                    Queue = queue,
                    NgsDaoInternal = c.Resolve<INgsDaoInternal>(),
                    FastBucket = queue.DefaultBucket
                };
                result.RegisterDao(c.Resolve<INgsDaoInternal>(), c.ResolveNamed<IBucket>(DB_BUCKET));
                result.RegisterDao(c.Resolve<VcfNgsDao>(), c.ResolveNamed<IBucket>(FILE_BUCKET));
                return result;
            }).ReusedWithin(ReuseScope.Container);
            // Shares the container-scoped DB bucket and GenotypeSnpStore with the other SNP
            // components, so its work queues behind theirs on the one DB worker.
            Container.Register<SnpController>(c => new SnpController {
                Queue = c.Resolve<QualaraTaskQueue>(),
                Logger = c.Resolve<ISessionLogger>(),
                DbBucket = c.ResolveNamed<IBucket>(DB_BUCKET),
                SnpStore = c.Resolve<GenotypeSnpStore>()
            }).ReusedWithin(ReuseScope.Container);
            // These controllers and the color manager are container-scoped, so every form that
            // resolves one gets the same shared instance.
            Container.RegisterAutoWiredAs<MultiMapController, IMultiMapController>().ReusedWithin(ReuseScope.Container);
            Container.RegisterAutoWired<SQLiteDatabaseFactory>();
            Container.RegisterAutoWired<BookmarkMgmtController>().ReusedWithin(ReuseScope.Container);
            Container.RegisterAutoWired<BlastResultsController>().ReusedWithin(ReuseScope.Container);
            Container.RegisterAutoWired<ElementColorManager>().ReusedWithin(ReuseScope.Container);

            /* Additional winform stuff */
            Container.RegisterAutoWired<AnnotDetailsFormLauncher>();
            Container.RegisterAutoWired<MarkerDetailsFormLauncher>();
            Container.RegisterAutoWired<QtlDetailsFormLauncher>();
            Container.RegisterAutoWired<MapQualifierFormLauncher>();
            Container.RegisterAutoWired<CytobandDetailsFormLauncher>();
            Container.RegisterAutoWired<TrackLinkFormLauncherEx>();
            Container.RegisterAutoWired<TraitOntologyBrowserFormLauncher>();
            Container.RegisterAutoWired<ExportFormLauncher>();
            Container.RegisterAutoWired<SelectLinesFormLauncher>();
            Container.RegisterAutoWired<MultiMapExportFormLauncher>();
            Container.RegisterAutoWired<BlastFormLauncher>();
            Container.RegisterAutoWired<BlastResultsFormExLauncher>();
            Container.RegisterAutoWired<MultiMapMatrixFormLauncher>();
            Container.RegisterAutoWired<SyntenyFormExLauncher>();
            Container.RegisterAutoWired<TrackConnectorDetailsFormLauncher>();
            Container.RegisterAutoWiredAs<ItemHighlightManager, IItemHighlightManager>();
            Container.RegisterAutoWired<CriteriaMapMatcher>();
            // Lookups of IMapMatcherBase are forwarded to the CriteriaMapMatcher registration, so
            // both names follow that registration's reuse.
            Container.Register<IMapMatcherBase>(c => c.Resolve<CriteriaMapMatcher>());
            // One Pulsar instance is created here and returned to every caller.
            Container.Register<Pulsar>(new Pulsar());
            Container.RegisterAutoWired<LocalizationResourceManager>();
            Container.RegisterAutoWired<GarvanorAutoUpdater>();
            // The config loaders get a connection group manager that may be null from TryResolve
            // and are container-scoped, so each loads once per container.
            Container.Register<MapSetQualityConfigLoader>(c => new MapSetQualityConfigLoader(c.TryResolve<ConnectionGroupManager>())).ReusedWithin(ReuseScope.Container);
            Container.Register<AnnotQualityConfigLoader>(c => new AnnotQualityConfigLoader(c.TryResolve<ConnectionGroupManager>())).ReusedWithin(ReuseScope.Container);
            Container.Register<QtlConfigLoader>(c => new QtlConfigLoader(c.TryResolve<ConnectionGroupManager>())).ReusedWithin(ReuseScope.Container);
            Container.Register<DuplicateMarkerConfigLoader>(c => new DuplicateMarkerConfigLoader(c.TryResolve<ConnectionGroupManager>())).ReusedWithin(ReuseScope.Container);

            // IAuthClient exists only when the environment reports web use; otherwise
            // TryGet<IAuthClient> returns null and Get<IAuthClient> throws a Funq resolution
            // error.
            if (env.UseWeb) {
                Container.Register<IAuthClient>(c => new FormAuthClient(c.Resolve<ConnectionGroupManager>())).ReusedWithin(ReuseScope.Container);
            }

            log.Info("Additional Garvanor IoC configuration complete.");
        }

        /// <summary>
        /// Throws from Funq when T isn't registered; the default value is returned only when there
        /// is no container.
        /// </summary>
        public static T Get<T>() {
            if (Instance.Container != null) {
                return Instance.Container.Resolve<T>();
            }
            return default(T);
        }

        /// <summary>
        /// Uses the control for the designer check instead of testing the container, and resolves
        /// with Resolve, so a missing registration throws.
        /// </summary>
        public static T Get<T>(Control control) {
            if (!GuiUtils.IsDesignMode(control)) {
                return Instance.Container.Resolve<T>();
            }
            return default(T);
        }

        /// <summary>
        /// Returns default both for an unregistered T and when there is no container.
        /// </summary>
        public static T TryGet<T>() {
            if (Instance.Container != null) {
                return Instance.Container.TryResolve<T>();
            }
            return default(T);
        }

        /// <summary>
        /// Like TryGet&lt;T&gt;(), but the designer check uses the given control.
        /// </summary>
        public static T TryGet<T>(Control control) {
            if (!GuiUtils.IsDesignMode(control)) {
                return Instance.Container.TryResolve<T>();
            }
            return default(T);
        }

        /// <summary>
        /// Untyped variant for callers that know the service type only at run time; returns null in
        /// the designer or when nothing is registered for targetType.
        /// </summary>
        public static object TryGet(Control control, Type targetType) {
            if (!GuiUtils.IsDesignMode(control)) {
                return Instance.Container.TryResolve(targetType);
            }
            return null;
        }
        
        /// <summary>
        /// Each ConfigureFeatures overload resolves the FeatureManager and hands it the control,
        /// which it adjusts according to its feature switches.
        /// </summary>
        public static void ConfigureFeatures(TabControl control) {
            var fm = Instance.Container.Resolve<FeatureManager>();
            if (fm != null) {
                fm.ConfigureTabs(control);
            }
        }

        public static void ConfigureFeatures(XtraTabControl control) {
            var fm = Instance.Container.Resolve<FeatureManager>();
            if (fm != null) {
                fm.ConfigureTabs(control);
            }
        }

        /// <summary>
        /// Null is passed for the argument after parentControl and true for the last one, the same
        /// pair the tool strip overload passes.
        /// </summary>
        public static void ConfigureFeatures(ContextMenu menu, Control parentControl = null) {
            var fm = Instance.Container.Resolve<FeatureManager>();
            if (fm != null) {
                fm.ConfigureMenu(menu, parentControl, null, true);
            }
        }
        
        public static void ConfigureFeatures(ToolStrip strip, Control parentControl = null) {
            var fm = Instance.Container.Resolve<FeatureManager>();
            if (fm != null) {
                fm.ConfigureToolStrip(strip, parentControl, null, true);
            }
        }

        /// <summary>
        /// For search grids the feature manager configures masked fields instead of tabs or menus.
        /// </summary>
        public static void ConfigureFeatures(IQuickSearchControl grid) {
            var fm = Instance.Container.Resolve<FeatureManager>();
            if (fm != null) {
                fm.ConfigureMaskedFields(grid);
            }
        }

        public static void ConfigureMenuBar(Bar menuBar) {
            var fm = Instance.Container.Resolve<FeatureManager>();
            if (fm != null) {
                fm.ConfigureMenuBar(menuBar);
            }
        }

        /// <summary>
        /// IsEnabled returns a nullable bool; null means no switch covers the name, so the default
        /// decides, e.g. IsFeatureEnabled("Bookmarks", false) with no entry yields false.
        /// </summary>
        public static bool IsFeatureEnabled(string featureName, bool defaultEnabled = true) {
            var fm = Instance.Container.Resolve<FeatureManager>();
            if (fm == null) {
                return defaultEnabled;
            }
            var result = fm.IsEnabled(featureName, defaultEnabled);
            return !result.HasValue ? defaultEnabled : result.Value;
        }

        /// <summary>
        /// True when there is no feature manager; otherwise the manager decides for the control
        /// with true as its default.
        /// </summary>
        public static bool IsFeatureEnabled(Control control) {
            var fm = Instance.Container.Resolve<FeatureManager>();
            return fm == null || fm.IsEnabled(control, true);
        }

        public static bool IsFeatureEnabled(Form parentForm, Control control) {
            var fm = Instance.Container.Resolve<FeatureManager>();
            return fm == null || fm.IsEnabled(parentForm, control, true);
        }

        /// <summary>
        /// The feature key names the multi-map tab page on the main form, so that tab's switch also
        /// governs this check.
        /// </summary>
        public static bool IsMultiMapEnabled() {
            return IsFeatureEnabled("MainForm.tabPageMultiMap");
        }

        /// <summary>
        /// Bookmarks stay off unless a feature switch turns them on.
        /// </summary>
        public static bool IsBookmarksEnabled() {
            return IsFeatureEnabled("Bookmarks", false);
        }

        /// <summary>
        /// Returns null with no container or when the control is in design mode; with no control
        /// given the designer check is skipped and the shared DB bucket is resolved.
        /// </summary>
        public static IBucket GetDbBucket(Control control = null) {
            if (Instance.Container == null) {
                return null;
            }

            if (control == null || !GuiUtils.IsDesignMode(control)) {
                return Instance.Container.ResolveNamed<IBucket>(DB_BUCKET);
            }

            return null;
        }

        /// <summary>
        /// Same rules as GetDbBucket, but returns the single-worker file bucket.
        /// </summary>
        public static IBucket GetFileBucket(Control control = null) {
            if (Instance.Container == null) {
                return null;
            }

            if (control == null || !GuiUtils.IsDesignMode(control)) {
                return Instance.Container.ResolveNamed<IBucket>(FILE_BUCKET);
            }

            return null;
        }

        /// <summary>
        /// Injects registered dependencies into an object's properties; the object is cast to
        /// Control for the designer check, so an object that is a control in design mode is left
        /// untouched.
        /// </summary>
        public static void AutoWire<T>(T obj) {
            if (GuiUtils.IsDesignMode(obj as Control)) {
                return;
            }
            Instance.Container.AutoWire(obj);
        }

        /// <summary>
        /// Disposes the singleton, which cancels queued work and releases the cache and container
        /// as described in Dispose.
        /// </summary>
        public static void Shutdown() {
            Instance.Dispose();
        }
    }

    /// <summary>
    /// A Garvanor-specif IUserSessionFactory that pulls the user session from a UserSessionManager
    /// </summary>
    public class GarvanorUserSessionFactory : IUserSessionFactory {
        /// <summary>
        /// Looks up the session manager through the static container and returns null when that
        /// manager resolves to null.
        /// </summary>
        public UserSession GetUserSession() {
            var usm = Hades.Get<UserSessionManager>();
            return usm?.GetUserSession();
        }
    }
}
