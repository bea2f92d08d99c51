#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Caching;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Qualara.Cache;
using Qualara.Cache.Object;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Config;
using Qualara.Db.Factory;
using Qualara.DataStore;
using Qualara.Exceptions;
using Qualara.IO;
using Qualara.Threading;
using NorveRel;
using NorveRel.Annot;
using NorveRel.Auth;
using NorveRel.Bed;
using NorveRel.Blast;
using NorveRel.Bookmarks;
using NorveRel.Config;
using NorveRel.Config.ConfigParser;
using NorveRel.DataStore;
using NorveRel.Export;
using NorveRel.Marker;
using NorveRel.MultiMap;
using NorveRel.Ngs;
using NorveRel.Plate;
using NorveRel.Search;
using NorveRel.Search.SearchIndex;
using NorveRel.Search.SolrSearch;
using NorveRel.Sequence;
using NorveRel.Session;
using NorveRel.Synteny;
using NorveRel.Tree;
using NorveRel.Version;
using EvtaTo.Annot;
using EvtaTo.Bed;
using EvtaTo.Bookmarks;
using EvtaTo.Config;
using EvtaTo.MultiMap;
using EvtaTo.Ngs;
using EvtaTo.SearchEngine;
using EvtaTo.Search;
using EvtaTo.Search.SolrSearch;
using EvtaTo.DnaSequenceCache;
using EvtaTo.Session;
using EvtaTo.Sequence;
using EvtaTo.Version;
using Qualara;
using Funq;
using Container = Funq.Container;
using ServiceStack.Caching;
using ServiceStack.Logging;
using WwwShared.Dao;
using WwwShared.Map;
using EvtaTo.Admin;
using EvtaTo.Auth;
using EvtaTo.Blast;
using EvtaTo.Cache;
using EvtaTo.Export;

#endregion

namespace EvtaTo.IoC {
    using Expression = System.Linq.Expressions.Expression;

    /// <summary>
    /// Helps configure the presentation layer to insert and use Garvanor-specific functionality.
    /// </summary>
    public class GarvanorEnvironment : IDisposable {
        #region Constants

        /// <summary>
        /// The registration name used to fetch the system DB connection.
        /// </summary>
        internal const string SYSTEM_DB_FACTORY = "SystemDbFactory";

        /// <summary>
        /// For matching whitespace.
        /// </summary>
        private static readonly Regex RX_WHITESPACE = new Regex(@"\s", RegexOptions.Compiled | RegexOptions.Multiline);

        /// <summary>
        /// Custom DAO types that wouldn't get registered in generic ways.
        /// </summary>
        private static readonly Type[] CUSTOM_DAO_TYPES = new Type[] {
            typeof(CrsDbSessionDao),
            typeof(VcfNgsDao),
            typeof(ISearchDao),
            typeof(ChainedSearchDao),
            typeof(CrsDbSearchDao),
            typeof(CrsDbSearchIndexDao),
            typeof(ISearchMetadataDao),
            typeof(IBlastRunTrackDao),
            typeof(QualaraDbBlastRunTrackDao),
            typeof(IBlastRunTrackDaoInternal),
            typeof(INgsDaoInternal),
            typeof(CrsDbNgsDao),
            typeof(INgsDao),
            typeof(QualaraDbMultiMapDao),
            typeof(IMultiMapConnectorDao),
            typeof(QualaraDbVersionDao),
            typeof(IVersionDao),
            typeof(IVersionDaoInternal),
            typeof(CrsDbSequenceDao),
            typeof(CrsDbBookmarksDao),
            typeof(IBedGraphDao),
            typeof(IBedGraphDaoInternal),
            typeof(CrsDbBedGraphDao),
            typeof(IWwwBlastDao),
            typeof(WebManageCacheDao)
        };

        /// <summary>
        /// Shared empty argument array for reflective Invoke calls on parameterless generic
        /// registration methods; it is never written to, so one instance serves every call.
        /// </summary>
        private static readonly object[] EMPTY_ARGS = new object[0];

        /// <summary>
        /// Custom stores that need special handling.
        /// </summary>
        private static readonly Type[] CUSTOM_STORE_TYPES = new Type[] {
            typeof(PlateStore),
            typeof(MarkerMappingsStore),
            typeof(GenotypeSnpStore)
        };

        #endregion

        #region Variables

        // DI container
        public readonly Container Container;

        // whether the DI container should be disposed with the parent environment
        private bool disposeContainer;

        // Name of the in-memory cache
        public const string MEMORY_CACHE_NAME = "memoryCache";

        // Error logger
        private IErrorLogger setupErrorLogger;

        // Whether this environment has been configured
        private bool isConfigured;

        // Whether web connections are configured
        private bool useWeb;

        // List of configuration errors
        private IList<Exception> errors;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets an optional list of names of file paths in which to look for configuration files.
        /// If not set, the app's <c>app.config</c>/<c>web.config</c> file 
        /// is used to set up DB/Web connections.
        /// </summary>
        public IList<string> ExternalConfigFileNames { get; set; }

        /// <summary>
        /// Gets or sets whether to read the JSON blob passed to <see cref="SavedConnectionPreferences"/>
        /// for any saved user connection preferences.
        /// </summary>
        public bool LoadConnectionPreferences { get; set; }

        /// <summary>
        /// Gets or sets additional custom connection types that implement
        /// <see cref="IResourceConfig"/> to use for parsing configuration files.
        /// </summary>
        public IList<Type> AdditionalResourceConfigTypes { get; set; }

        /// <summary>
        /// The DB connection string that should be used, overriding the presence of a saved
        /// file, and it's enabled configurations.
        /// </summary>
        public string DbConnectionString { get; set; }

        /// <summary>
        /// The Oracle provider name which should be used if a custom DB connection string
        /// is set.
        /// </summary>
        public string DbProviderName { get; set; }

        /// <summary>
        /// The DB connection pool size used with a custom DB connection string.
        /// </summary>
        public int DbPoolSize { get; set; }

        /// <summary>
        /// The base URL of the Cerberus webservice.
        /// </summary>
        public string CerberusBaseUrl { get; set; }

        /// <summary>
        /// Additional assemblies from which <see cref="NorveRel"/> instances can be instantiated.
        /// </summary>
        public ICollection<Assembly> AdditionalAssemblies { get; set; }

        /// <summary>
        /// Gets or sets whether the registered implementation of <see cref="ITaskQueue"/> should track
        /// completion progress. If set, <see cref="ITaskQueue"/> resolves to a <see cref="QualaraTaskQueue"/>
        /// reporting to a <see cref="ProgressTracker"/>. This setting is useful for background-task applications.
        /// </summary>
        public bool TrackQueueProgress { get; set; }

        /// <summary>
        /// A logger implementation which, if set, will receive a stack trace of any setup errors.
        /// </summary>
        public ILog LOG { get; set; }

        /// <summary>
        /// The application version.
        /// </summary>
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Gets or sets whether to use ASP.NET Web cache for caching (as opposed
        /// to the default memory cache).
        /// </summary>
        public bool UseWebCache { get; set; }

        /// <summary>
        /// Gets or sets whether the DI container should register a
        /// user session manager and logger.
        /// </summary>
        public bool MaintainUserSession { get; set; }

        /// <summary>
        /// Gets or sets whether the application should perform detailed
        /// performance logging, e.g., whether every request should be
        /// logged to the DB. 
        /// </summary>
        public bool EnablePerformanceLogging { get; set; }

        /// <summary>
        /// Gets or sets whether the <see cref="GarvanorEnvironment"/> should set up the app
        /// to assume execution on the client, e.g. a desktop app. In client-side mode, we register
        /// an instance of <see cref="PlateStore"/> that is not intended to be run on the server.
        /// </summary>
        public bool ClientSidePlateStore { get; set; }

        /// <summary>
        /// Gets or sets whether the DI container should provide DAOs for updating the
        /// DATA_VERSION table:
        /// <ul>
        /// <li><see cref="IVersionDaoInternal"/></li>
        /// </ul>
        /// </summary>
        public bool CanUpdateDataVersion { get; set; }

        /// <summary>
        /// Gets or sets whether the DI container should provide DAOs for uploading new
        /// sequences:
        /// <ul>
        /// <li><see cref="ISequenceMetadataDao"/></li>
        /// </ul>
        /// </summary>
        public bool CanUploadSequence { get; set; }

        /// <summary>
        /// The main form that will appear in the app's UI. If provided, it is used as
        /// the synchronization context for background completion events initiated in <see cref="QualaraTaskQueue"/>.
        /// </summary>
        public Control MainForm { get; set; }

        /// <summary>
        /// A JSON serialized string of any user connection preferences.
        /// </summary>
        public string SavedConnectionPreferences { get; set; }

        /// <summary>
        /// Any error emitted by any of the implementors configuring this <see cref="GarvanorEnvironment"/>,
        /// or <c>null</c> if no errors occurred.
        /// </summary>
        public IEnumerable<Exception> Errors {
            // Copies the field to a local, then returns a snapshot list, so callers cannot add to
            // or clear the internal error list. Returns null, not an empty sequence, when no error
            // was ever recorded.
            get {
                var errors = this.errors;
                return errors != null ? errors.ToList() : null;
            }
        }

        /// <summary>
        /// Whether this environment was configured to use <see cref="QualaraWebDao"/>-based data access
        /// for the application.
        /// </summary>
        public bool UseWeb {
            get { return useWeb; }
        }

        /// <summary>
        /// If <see cref="Errors"/> is not <c>null</c>, the mssages and stack traces for all the
        /// errors that were encountered while configuring this <see cref="GarvanorEnvironment"/>;
        /// <c>null</c> otherwise.
        /// </summary>
        public string ErrorsText {
            get {
                // Null means no error was ever added; AddError creates the list lazily, so a
                // non-null list always holds at least one entry.
                if (errors == null) {
                    return null;
                }
                StringBuilder stringBuilder = new StringBuilder();
                foreach (var err in errors) {
                    stringBuilder.AppendLine("ERROR:" + err.FullMessage());
                    stringBuilder.AppendLine(err.FullStackTrace().FilterStackTrace());
                    stringBuilder.AppendLine();
                }
                return stringBuilder.ToString();
            }
        }

        #endregion

        #region Structs

        /// <summary>
        /// Contains data returned by <see cref="ReadExternalConfigFile"/> and <see cref="ReadAppConfigFile"/>.
        /// </summary>
        private struct ParseConfigFileResult {
            public readonly ResourceConfigFile ResourceConfigFile;
            public readonly Exception Error;

            public ParseConfigFileResult(ResourceConfigFile resourceConfigFile, Exception error = null) {
                ResourceConfigFile = resourceConfigFile;
                Error = error;
            }

            public bool IsValid {
                // A parsed file with no groups counts as invalid, so an empty external file falls
                // through to the app.config path just like a missing one.
                get { return ResourceConfigFile?.Groups != null && ResourceConfigFile.Groups.Count > 0; }
            }
        }

        #endregion

        #region Structs

        /// <summary>
        /// Contains data returned by <see cref="ConfigureCredentials"/>.
        /// </summary>
        private struct ConfigureCredentialsResult {
            public readonly IDbCredentialsManager CredentialsManager;
            public readonly bool UseWeb;
            public readonly bool UseWebBlast;
            public readonly Exception Error;

            public ConfigureCredentialsResult(IDbCredentialsManager credentialsManager, bool useWeb,
                                              bool useWebBlast, Exception error = null) {
                CredentialsManager = credentialsManager;
                UseWeb = useWeb;
                UseWebBlast = useWebBlast;
                Error = error;
            }

            /// <summary>
            /// Chains to this() so every field of the struct is assigned before the body runs.
            /// IsConfigured is false for this shape, because CredentialsManager stays null.
            /// </summary>
            public ConfigureCredentialsResult(Exception error) : this() {
                CredentialsManager = null;
                UseWeb = false;
                UseWebBlast = false;
                Error = error;
            }

            public bool IsConfigured {
                get { return CredentialsManager != null; }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new <see cref="GarvanorEnvironment"/> instance.
        /// </summary>
        /// <param name="container">
        /// The <see cref="Container"/> which this <see cref="GarvanorEnvironment"/> should configure.
        /// If <c>null</c>, creates the an instance of <see cref="Funq.Container"/> to manage services.
        /// </param>
        public GarvanorEnvironment(Container container = null) {
            isConfigured = false;
            errors = null;
            // Only a container created here is owned and later disposed; a caller-supplied
            // container is left for the caller to dispose.
            if (container == null) {
                disposeContainer = true;
                Container = new Container();
            } else {
                disposeContainer = false;
                Container = container;
            }
            // Defaults to a pool of 5 connections; this value only applies when DbConnectionString
            // is set, as ConfigureDb shows.
            DbPoolSize = 5;
            LoadConnectionPreferences = true;
        }

        /// <summary>
        /// Creates a new <see cref="GarvanorEnvironment"/> instance suited for a background-
        /// task application that needs to connect directly to the DB without
        /// reading an adminstrator-defined configuration file, or using cached data.
        /// </summary>
        /// <param name="dbConnectionString">The connection string</param>
        /// <param name="dbProviderName">
        /// The (optional) name of the Oracle driver that should be used for connections. If <c>null</c>,
        /// the default driver "Oracle.ManagedDataAccess.Client" is used.
        /// </param>
        public GarvanorEnvironment(string dbConnectionString, string dbProviderName = null)
                : this((Container) null) {
            DbConnectionString = dbConnectionString;
            DbProviderName = dbProviderName;
            // Saved user preferences are skipped, because a direct connection string replaces the
            // configured connections. The client-side PlateStore avoids server-side auto-caching
            // of annotations and compression.
            LoadConnectionPreferences = false;
            ClientSidePlateStore = true;
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Sets up the <see cref="Container"/>, based on hints that have been set.
        /// </summary>
        public void Configure() {
            // Registrations are not idempotent, so a second pass would duplicate or replace
            // services; the guard enforces a single run. Get, TryGet and AutoWire call this
            // lazily.
            if (isConfigured) {
                throw new NotSupportedException("Configure() may only be called once.");
            }
            if (string.IsNullOrEmpty(ApplicationVersion)) {
                ApplicationVersion = QualaraUtil.GetAppVersion()?.ToString() ?? string.Empty;
            }
            // Created before any Configure step, because ConfigureCache, ConfigureDao and
            // ConfigureStores pass it on to report reflection and registration errors.
            setupErrorLogger = LOG != null ? new WebErrorLogger(LOG) : new ConsoleErrorLogger();
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            LOG?.Info("Configuring IoC container, version \"" + ApplicationVersion + "\"");
            // Order matters. Credentials register IDbCredentialsManager and set useWeb before
            // ConfigureDb and ConfigureDao read them. The session logger must exist before
            // ConfigureCache builds the logging data store. Caches must precede the DAOs that
            // register DNA caches over IObjectCache.
            ConfigureUtilities();
            ConfigureCredentials();
            ConfigureUserSession();
            ConfigureDb();
            ConfigureCache();
            ConfigureDao();
            ConfigureStores();
            isConfigured = true;
            stopwatch.Stop();
            LOG?.Info("IoC configuration complete: " + stopwatch.ElapsedMilliseconds + " millis");
        }

        /// <summary>
        /// Throws an exception if the class type has not been registered in <see cref="Container"/>.
        /// </summary>
        /// <typeparam name="T">The type to look for</typeparam>
        public void ThrowIfMissing<T>() {
            // This calls TryGet, so it triggers Configure when that has not run yet. When errors
            // were recorded, the first one is attached as the inner exception, because it is the
            // likeliest cause of the missing registration.
            if (TryGet<T>() == null) {
                var msg = new StringBuilder("Could not resolve an instance of class " + typeof(T).Name + ". ");
                if (errors != null && errors.Count > 0) {
                    msg.Append("This was most likely caused by a configuration error");
                    if (errors.Count > 1) {
                        msg.Append(". There are a total of ").Append(errors.Count)
                           .Append(
                               " errors; check the log file, or inspect the ErrorsText property to see all of them.");
                        msg.AppendLine();
                    } else {
                        msg.AppendLine(": ");
                    }
                    msg.Append(errors[0].FullMessage());
                    throw new QualaraException(msg.ToString(), errors[0]);
                }
                throw new QualaraException(msg.ToString());
            }
        }

        /// <summary>
        /// Fetches the first error encountered while configuring this <see cref="GarvanorEnvironment"/>.
        /// </summary>
        /// <returns>The first error, or <c>null</c> if none occurred</returns>
        public Exception GetFirstError() {
            return errors?.FirstOrDefault();
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Adds a configuration error.
        /// </summary>
        private void AddError(Exception ex) {
            if (errors == null) {
                errors = new List<Exception>();
            }
            errors.Add(ex);
        }

        /// <summary>
        /// Sets up low-level utilities, e.g. factories, loaders and other utility classes. 
        /// </summary>
        private void ConfigureUtilities() {
            LOG?.Debug("Configuring utilities");
            Container.Register(QualaraConfig.Instance);
            Container.RegisterAutoWiredAs<SystemClock, IClock>().ReusedWithin(ReuseScope.Container);
            FileSourceFactory.AddAssemblyToSearchForLoaders(GetType().Assembly);
            // The static sync context is only set when nothing has set it yet, so an earlier
            // environment or caller keeps its form.
            if (MainForm != null && QualaraTaskQueue.SyncContext == null) {
                QualaraTaskQueue.SyncContext = MainForm;
            }
            if (TrackQueueProgress) {
                Container.Register(new ProgressTracker());
                // Tracked queues are registered both concretely and as ITaskQueue. Both resolve to
                // the same container-scoped instance, so progress reported through either is seen
                // by the one ProgressTracker.
                Container.Register(c => new QualaraTaskQueue {ProgressTracker = c.Resolve<ProgressTracker>()})
                         .ReusedWithin(ReuseScope.Container);
                Container.Register<ITaskQueue>(c => c.Resolve<QualaraTaskQueue>()).ReusedWithin(ReuseScope.Container);
            } else {
                Container.Register<ITaskQueue>(c => new TaskQueue()).ReusedWithin(ReuseScope.Container);
            }
            // TryResolve lets these loaders build with a null manager when no valid config file
            // was loaded. ConnectionGroupManager is registered later, but resolution is deferred
            // until first use.
            Container.Register(c => new BlastConfigLoader(c.TryResolve<ConnectionGroupManager>())).ReusedWithin(ReuseScope.Container);
            Container.Register(c => new SolrSearchConfigLoader(c.TryResolve<ConnectionGroupManager>())).ReusedWithin(ReuseScope.Container);
            Container.Register(c => new OAuthConfigLoader(c.TryResolve<ConnectionGroupManager>())).ReusedWithin(ReuseScope.Container);
            LOG?.Debug("Done configuring utilities");
        }

        /// <summary>
        /// Reads the app configuration and sets up DB connection credentials and webservice
        /// credentials.
        /// </summary>
        private void ConfigureCredentials() {
            LOG?.Debug("Configuring DB and Cerberus access");

            bool customDb = !string.IsNullOrEmpty(DbConnectionString);
            bool customWeb = !string.IsNullOrEmpty(CerberusBaseUrl);

            var assemblyTypes = new HashSet<Type>() {
                typeof(DbResourceConfig),
                typeof(GarvanorEnvironment),
                typeof(JsonResourceConfigDao)
            };
            if (AdditionalResourceConfigTypes != null) {
                assemblyTypes.AddRange(AdditionalResourceConfigTypes);
            }
            var configPrefsDao = new SettingsResourceConfigPrefsDao();
            Container.Register<IResourceConfigPrefsDao>(configPrefsDao);
            var result = new ConfigureCredentialsResult();
            var parseConfigFileResult = new ParseConfigFileResult();
            // The external files take precedence. If they were all absent or held no groups, and
            // no read error occurred, the app.config/web.config settings are used instead. A read
            // error suppresses that fallback, and the error is carried forward.
            if (HasExternalFiles()) {
                parseConfigFileResult = ReadExternalConfigFile(assemblyTypes);
            }
            if (parseConfigFileResult.IsValid) {
                LOG?.Debug("Using external JSON config file");
            } else if (parseConfigFileResult.Error == null) {
                LOG?.Debug("Using internal app.config/web.config config file");
                parseConfigFileResult = ReadAppConfigFile(assemblyTypes);
            }
            // The custom overrides are applied even after a failed or empty parse.
            // ReplaceWithCustomCredentials builds a group when needed, so a connection string
            // alone yields a valid configuration.
            if (customDb || customWeb) {
                LOG?.Debug("Substituting custom DB/web conections");
                parseConfigFileResult = ReplaceWithCustomCredentials(parseConfigFileResult, customDb, customWeb);
            }

            IUserResolver resolver = null;
            resolver = new DummyUserResolver();
            Container.Register(resolver);

            if (parseConfigFileResult.IsValid) {
                ResourceConfigPrefs configPrefs = null;
                if (LoadConnectionPreferences) {
                    try {
                        // StringStream is assumed to tolerate a null or empty preferences string.
                        // Any failure is logged and configPrefs stays null, so defaults are used
                        // rather than aborting setup.
                        using (var jsonStream = new StringStream(SavedConnectionPreferences)) {
                            configPrefs = configPrefsDao.LoadPrefs(jsonStream);
                        }
                    } catch (Exception ex) {
                        LOG?.Error("Error reading the user's connection preferences -- reverting to defaults", ex);
                    }
                }
                var webConnectionManager = new WebConnectionGroupManager();
                var initWebAssemblyTypes = new HashSet<Type>() {
                    typeof(DbResourceConfig),
                    typeof(QualaraWebDao),
                    GetType()
                };
                if (AdditionalResourceConfigTypes != null) {
                    initWebAssemblyTypes.AddRange(AdditionalResourceConfigTypes);
                }
                // Poll handlers are discovered in the assemblies of these marker types, plus any
                // added resource config types. This mirrors the assembly set used to parse
                // connection types.
                webConnectionManager.AutoRegisterPollHandlers(typeof(IDao), initWebAssemblyTypes.ToArray());
                webConnectionManager.LoadConfig(parseConfigFileResult.ResourceConfigFile, configPrefs, false);
                // One manager is registered under four service types, so every consumer shares the
                // same loaded connection state.
                Container.Register<ConnectionGroupManager>(webConnectionManager);
                Container.Register<IConfigFileLoader>(webConnectionManager);
                Container.Register(webConnectionManager);
                Container.Register<IDbCredentialsManager>(webConnectionManager);
                result = new ConfigureCredentialsResult(
                    result.CredentialsManager ?? webConnectionManager,
                    result.UseWeb || webConnectionManager.AnyConfiguredWebConnections(),
                    result.UseWebBlast || webConnectionManager.AnyConfiguredBlastConnections()
                );
            } else {
                // Nothing implementing IDbCredentialsManager is registered on this path. The DB
                // factory registrations that resolve it will then fail at first use rather than
                // during Configure.
                result = new ConfigureCredentialsResult(parseConfigFileResult.Error);
            }
            // useWeb is true only when a valid config contains at least one configured web
            // connection. ConfigureDao and ConfigureStores branch on it.
            useWeb = result.UseWeb;
            LOG?.Debug("Done configuring DB and Cerberus access");
        }

        /// <summary>
        /// If the <see cref="ResourceConfigFile"/> contains any configurable entry, and we've
        /// been given an <c>LSID</c> that identifies a user with a valid license, injects
        /// their username and password into those entries.
        /// </summary>
        /// <param name="file">The config JSON file</param>
        /// <param name="resolver">Resolves iser credentials</param>
        private void InjectLicenseCredentials(ResourceConfigFile file, IUserResolver resolver) {
            if (file?.Groups == null || resolver == null) {
                return;
            }
            IApiUser user = resolver.GetApiUser("LICENSE-ID-PLACEHOLDER");
            if (user == null) {
                return;
            }
            LOG?.Debug("Injecting authorization credentials from license file");
            InjectUserIntoWebConnections(file, user);
        }

        /// <summary>
        /// Sets the specified credentials in any <see cref="IWebResourceConfig"/> retrieved
        /// from the <paramref name="file"/>.
        /// </summary>
        /// <param name="file">The config file whose web connections get the credentials</param>
        /// <param name="user">The user whose credentials are set</param>
        private void InjectUserIntoWebConnections(ResourceConfigFile file, IApiUser user) {
            foreach (var group in file.Groups) {
                if (group.Connections != null) {
                    foreach (var webConn in group.Connections.OfType<IWebResourceConfig>()) {
                        // Only web connections without a username are filled, so explicitly
                        // configured credentials are never overwritten.
                        if (string.IsNullOrEmpty(webConn.Username)) {
                            webConn.Username = user.Name;
                            webConn.Password = user.Secret;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determine whether <see cref="ExternalConfigFileNames"/> is set/nonempty.
        /// </summary>
        /// <returns><c>true</c> if there are external files to read, <c>false</c> otherwise.</returns>
        private bool HasExternalFiles() {
            return ExternalConfigFileNames != null && ExternalConfigFileNames.Count > 0;
        }

        /// <summary>
        /// Checks each file in <see cref="ExternalConfigFileNames"/>, and attempts to read it if it exists, until
        /// one is found and read.
        /// </summary>
        /// <param name="assemblyTypes">
        /// Specifies the assemblies to scan for custom connection types that should be supported when setting
        /// up connections.
        /// </param>
        /// <returns>An instance of <see cref="ParseConfigFileResult"/>.</returns>
        private ParseConfigFileResult ReadExternalConfigFile(ICollection<Type> assemblyTypes) {
            ResourceConfigFile file = null;
            // A lenient parse with type codes from the given assemblies allows custom
            // IResourceConfig types in the JSON.
            var parser = new ConfigParser<ResourceConfigFile> { Lenient = true };
            ConfigParserUtils.RegisterTypeCodeInfos(parser, ConfigUtils.InitTypeCodes(assemblyTypes.ToArray()));
            var jsonDao = new JsonResourceConfigDao {JsonParser = parser};
            Container.Register(jsonDao);
            Container.Register<IResourceConfigDao>(jsonDao);
            Exception error = null;
            // Files are tried in list order, and the first one that yields at least one group
            // wins. Missing files and HTML pages are skipped silently; other failures are recorded
            // as errors and the loop continues.
            foreach (var fileName in ExternalConfigFileNames) {
                string path = string.Empty;
                LOG?.Debug("Trying external config file name \"" + fileName + "\"");
                try {
                    path = DeploymentUtil.GetDeploymentFilePath(fileName);
                    if (!string.IsNullOrEmpty(path)) {
                        LOG?.Debug("Loading external config file \"" + path + "\"");
                        using (var fileSource = FileSourceFactory.GetFileSource(path)) {
                            fileSource.NextFile();
                            using (var fileStream = new MemoryStream()) {
                                try {
                                    QualaraUtil.CopyStream(fileStream, fileSource.CurrentFileStream);
                                    fileStream.Flush();
                                    fileStream.Position = 0;

                                    // Only the first non-blank line is inspected. A page starting
                                    // with a DOCTYPE or HTML tag, such as a proxy error page
                                    // returned in place of the file, is skipped instead of being
                                    // parsed as JSON.
                                    bool isHtml = false;
                                    byte[] buffer = fileStream.ToArray();
                                    fileStream.Position = 0;
                                    using (var reader = new StreamReader(new MemoryStream(buffer))) {
                                        string line;
                                        do {
                                            line = reader.ReadLine();
                                            if (line == null) {
                                                break;
                                            }
                                            string tmp = RX_WHITESPACE.Replace(line.Trim(), "");
                                            if (!string.IsNullOrEmpty(tmp)) {
                                                // The DOCTYPE check uses the whitespace-stripped
                                                // text, so leading spaces do not hide it.
                                                if (tmp.StartsWith("<!DOCTYPE") || line.StartsWith("<HTML")) {
                                                    isHtml = true;
                                                    LOG?.Warn("External config file at " + path +
                                                              " looks like an HTML error page: \"" + line +
                                                              "\"; ignoring it");
                                                    file = null;
                                                }
                                                break;
                                            }
                                        } while (true);
                                    }
                                    if (isHtml) {
                                        continue;
                                    }
                                } catch (Exception ex) {
                                    LOG?.Debug("Could not load external config file \"" + path + "\" (" +
                                               ex.FullMessage() + "); proceeding to the next config file");
                                    file = null;
                                    continue;
                                }
                                // The stream position was reset to 0 above, after ToArray, so the
                                // JSON loader reads from the start.
                                file = jsonDao.LoadConfigFile(fileStream);
                            }
                        }
                        // If we've successfully read the file, no need to go on to the next one.
                        if (file?.Groups != null && file.Groups.Count > 0) {
                            LOG?.Info("Successfully loaded external config file \"" + path + "\"");
                            break;
                        }
                    }
                } catch (FileNotFoundException ex) {
                    var tryPath = !string.IsNullOrEmpty(path) ? path : fileName;
                    var msg = "External config file at " + tryPath + " does not exist; trying next file";
                    LOG?.Info(msg, ex);
                    // We'll proceed to the next file, if any; clear file if we got it from somewhere else
                    file = null;
                } catch (Exception ex) {
                    var tryPath = !string.IsNullOrEmpty(path) ? path : fileName;
                    var msg = "Error reading external config file at " + tryPath;
                    LOG?.Error(msg, ex);
                    error = new QualaraException(msg, ex);
                    AddError(error);
                    // if no more files to check, we'll exit the loop
                }
            }
            // When every file was skipped, the result carries the last recorded read error, if
            // any. A non-null error stops ConfigureCredentials from falling back to app.config.
            if (file == null) {
                // we didn't find any valid config files
                return new ParseConfigFileResult(null, error);
            }
            return new ParseConfigFileResult(file);
        }

        /// <summary>
        /// Reads connection settings from the user <c>app.config</c> file.
        /// </summary>
        /// <param name="assemblyTypes">
        /// Types in many assemblies which may have <see cref="IResourceConfig"/> definitions.
        /// </param>
        /// <returns>An instance of <see cref="ParseConfigFileResult"/>.</returns>
        private ParseConfigFileResult ReadAppConfigFile(ICollection<Type> assemblyTypes) {
            var configDao = new XmlResourceConfigDao() {
                Lenient = true,
                AssemblyTypes = assemblyTypes,
                Log = LOG
            };
            Container.Register(configDao);
            Container.Register<IResourceConfigDao>(configDao);
            return new ParseConfigFileResult(configDao.LoadConfigFile(QualaraConfig.Instance));
        }

        /// <summary>
        /// Replaces the DB or Cerberus config with a custom URL/connection settings.
        /// </summary>
        /// <param name="result">The parsed config file to modify</param>
        /// <param name="customDb">Whether to use the custom DB connection</param>
        /// <param name="customWeb">Whether to use the custom Cerberus URL</param>
        /// <returns>
        /// An instance of <see cref="ParseConfigFileResult"/> that contains a modified
        /// <see cref="ResourceConfigFile"/>, with the specified customizations.
        /// </returns>
        private ParseConfigFileResult ReplaceWithCustomCredentials(ParseConfigFileResult result, bool customDb,
                                                                   bool customWeb) {
            // Any existing connection of the overridden kind is removed from the first group
            // before the custom one is added. For example, a group with two DB connections and one
            // API connection ends up with one generated DB connection when only customDb is set.
            var file = result.ResourceConfigFile ?? new ResourceConfigFile();
            if (file.Groups == null) {
                file.Groups = new List<ResourceConfigGroup>();
            }
            var group = file.Groups.FirstOrDefault();
            if (group == null) {
                // no configs at all; make up a group to hold configs
                group = new ResourceConfigGroup {Name = "Custom", Description = "Auto-generated"};
                file.Groups.Add(group);
            }
            if (group.Connections == null) {
                group.Connections = new List<IResourceConfig>();
            }
            if (customWeb) {
                LOG?.Debug("Setting up Cerberus access using a custom URL");
                group.Connections.RemoveWhere(res => res is ApiResourceConfig);
                group.Connections.Add(new ApiResourceConfig {
                    Name = "Cerberus",
                    Description = "Auto-generated",
                    ReadOnly = false,
                    Url = CerberusBaseUrl
                });
            }
            if (customDb) {
                LOG?.Debug("Setting up DB access using a custom connection string");
                group.Connections.RemoveWhere(res => res is DbResourceConfig);
                group.Connections.Add(new DbResourceConfig {
                    Name = "DB",
                    Description = "Auto-generated",
                    ReadOnly = false,
                    ConnectionString = DbConnectionString,
                    Provider = DbProviderName
                });
            }
            return new ParseConfigFileResult(file, result.Error);
        }

        /// <summary>
        /// Sets up the user session manager and session logger, if <see cref="MaintainUserSession"/>
        /// is set.
        /// </summary>
        private void ConfigureUserSession() {
            if (!MaintainUserSession) {
                return;
            }
            LOG?.Debug("Configuring user session");
            // A single-worker queue, so session log writes are processed one at a time in
            // submission order.
            var systemQueue = new QualaraTaskQueue(1);
            Container.Register(c => {
                // kludge to break initialization loop: UserSessionManager is a singleton,
                // and injecting it in contructor forces a loop.
                var man = new UserSessionManager(ApplicationVersion ?? string.Empty);
                c.AutoWire(man);
                return man;
            }).ReusedWithin(ReuseScope.Container);
            Container.RegisterAutoWiredAs<EnvironmentVariableRetriever, IEnvironmentVariableRetriever>();
            Container.Register<IUserSessionFactory>(c => new IoCUserSessionFactory(Container));
            Container.Register<ISessionLogger>(c => {
                var logger = new SessionLogger();
                c.AutoWire(logger);
                // override any other setting
                logger.SystemQueue = systemQueue;
                logger.PerformanceLoggingEnabled = EnablePerformanceLogging;
                return logger;
            });
            // Error logging and performance tracking resolve through ISessionLogger. Since
            // ISessionLogger has no reuse scope here, each resolve may yield a new logger.
            Container.Register<IErrorLogger>(c => c.Resolve<ISessionLogger>());
            Container.Register<IPerformanceTrackerFactory>(c => c.Resolve<ISessionLogger>());
            LOG?.Debug("Done configuring user session");
        }

        /// <summary>
        /// Sets up a <see cref="IQualaraDbFactory"/> service. If <see cref="DbConnectionString"/>
        /// is set, uses it for all connections; otherwise uses the configured credentials.
        /// </summary>
        private void ConfigureDb() {
            LOG?.Debug("Configuring DB connection factory");
            // With a custom connection string, the system factory is the same instance as the
            // default one, so writes go through the single custom connection.
            if (!string.IsNullOrEmpty(DbConnectionString)) {
                // use custom connection
                Container.Register(c => new ThreadLocalDbFactory(DbConnectionString, DbPoolSize,
                                                                 DbProviderName ?? "Oracle.ManagedDataAccess.Client"))
                     .ReusedWithin(ReuseScope.Container);
                Container.Register(SYSTEM_DB_FACTORY, c => c.Resolve<IQualaraDbFactory>()).ReusedWithin(ReuseScope.Container);
            } else {
                Container.Register(c => {
                    var factory = new ThreadLocalDbFactory(
                            c.Resolve<IDbCredentialsManager>().PoolSize, "Oracle.ManagedDataAccess.Client");
                    c.AutoWire(factory);
                    return factory;
                }).ReusedWithin(ReuseScope.Container);
                Container.Register<IQualaraDbFactory>(SYSTEM_DB_FACTORY, c => {
                    var factory = new ThreadLocalDbFactory(
                            c.Resolve<IDbCredentialsManager>().PoolSize, "Oracle.ManagedDataAccess.Client");
                    c.AutoWire(factory);
                    // Same as the default factory, but bound to the "System" credential key for
                    // writable operations; callers retrieve it by SYSTEM_DB_FACTORY.
                    factory.CredentialKey = "System";
                    return factory;
                }).ReusedWithin(ReuseScope.Container);
            }
            // Both the IQualaraDbFactory and IRequestManager interfaces resolve to the one
            // container-scoped ThreadLocalDbFactory.
            Container.Register<IQualaraDbFactory>(c => c.Resolve<ThreadLocalDbFactory>()).ReusedWithin(ReuseScope.Container);
            Container.Register<IRequestManager>(c => c.Resolve<ThreadLocalDbFactory>()).ReusedWithin(ReuseScope.Container);
            LOG?.Debug("Done configuring DB connection factory");
        }

        /// <summary>
        /// Sets up a <see cref="ICacheClient"/> service. If <see cref="UseWebCache"/>
        /// is set, uses <see cref="CacheClientWrapper"/> as the backing implementation.
        /// </summary>
        private void ConfigureCache() {
            LOG?.Debug("Configuring memory cache");
            if (UseWebCache) {
                LOG?.Debug("Using ASP.NET Web cache");
                var webCache = new WebCacheClient();
                Container.Register<ICacheClient>(webCache);
                Container.Register<ICacheStatsClient>(webCache);
                DaoUtils.RegisterObjectCache<CacheClientWrapper>(Container, ApplicationVersion, setupErrorLogger);
            } else {
                LOG?.Debug("Using custom in-memory cache");
                // One named MemoryCache backs both ICacheClient and ICacheStatsClient, so the
                // statistics reflect the cache in use.
                var memCache = new MemoryObjectCache(new MemoryCache(MEMORY_CACHE_NAME));
                Container.Register<ICacheClient>(memCache);
                Container.Register<ICacheStatsClient>(memCache);
                Container.Register(memCache);
                DaoUtils.RegisterObjectCache<MemoryObjectCache>(Container, ApplicationVersion, setupErrorLogger);
            }
            if (MaintainUserSession) {
                // With sessions enabled, store failures are logged through the session logger
                // instead of thrown (Lenient). This requires ConfigureUserSession to have
                // registered ISessionLogger.
                Container.Register<CacheDataStore>(c => {
                    var store = new ExceptionLoggingDataStore {
                        Cache = c.Resolve<IObjectCache>(),
                        Lenient = true, Logger = c.Resolve<ISessionLogger>(),
                    };
                    return store;
                }).ReusedWithin(ReuseScope.Container);
            } else {
                Container.Register(c => {
                    var store = new CacheDataStore();
                    c.AutoWire(store);
                    return store;
                }).ReusedWithin(ReuseScope.Container);
            }
            // The indexed store wraps the cache store with a fixed argument of 1000. IDataStore
            // resolves to this wrapper rather than to the raw cache store.
            Container.Register<IIndexedDataStore>(c => new DelegatingIndexedDataStore(c.Resolve<CacheDataStore>(), 1000)).ReusedWithin(ReuseScope.Container);
            Container.Register<IDataStore>(c => c.Resolve<IIndexedDataStore>()).ReusedWithin(ReuseScope.Container);
            LOG?.Debug("Done configuring memory cache");
        }

        /// <summary>
        /// Sets up the Garvanor DAOs for use by an application. If <see cref="useWeb"/> is set,
        /// acts as though WCF web services will execute the server code, depending on <see cref="QualaraWebDao"/>
        /// instances; otherwise, treats <see cref="CrsDbDao"/> instances as the default way to access the data.
        /// </summary>
        private void ConfigureDao() {
            LOG?.Debug("Configuring DAOs");
            var assemblies = ReflectionUtils.CollectAssemblies(GetType(), typeof(CrsDbDao), typeof(QualaraWebDao));
            Type containerType = Container.GetType();
            // Funq registration methods are generic, so they are looked up by reflection to be
            // closed over types discovered at runtime. The Register overload picked is the one
            // taking a single Func<Container, T>.
            MethodInfo containerRegisterAutoWired = containerType.GetMethod("RegisterAutoWired");
            MethodInfo containerRegisterAutoWiredAs = containerType.GetMethod("RegisterAutoWiredAs");
            MethodInfo[] methods = containerType.GetMethods();
            MethodInfo containerRegister = methods.FirstOrDefault(m => {
                if (m.Name != "Register") return false;
                ParameterInfo[] pars = m.GetParameters();
                if (pars.Length != 1 || !pars[0].ParameterType.Name.StartsWith("Func")) return false;
                Type[] genArgs = pars[0].ParameterType.GetGenericArguments();
                return genArgs.Length == 2 && genArgs[0] == typeof(Container);
            });
            MethodInfo containerResolve = methods.FirstOrDefault(m => {
                return m.Name == "Resolve" && m.GetGenericArguments().Length == 1;
            });
            var webDaoTypes = ReflectionUtils.GetAllSubclasses(typeof(CrsDbDao), false, setupErrorLogger, assemblies).Where(t => !t.IsAbstract);
            // Each concrete DB DAO is registered under its closest IDao-derived interface, except
            // those in CUSTOM_DAO_TYPES, which are wired explicitly below. In web mode, an
            // interface that has both a web implementation and a ChainedDao subclass is instead
            // bound to a lambda compiled to new Chained(new[] { web, db }). The web DAO comes
            // first in that array.
            foreach (var dbDaoClass in webDaoTypes) {
                string typeName = dbDaoClass.Name;

                if (!CUSTOM_DAO_TYPES.Contains(dbDaoClass)) {
                    var ifc = GetClosestInterface<IDao>(dbDaoClass);
                    if (ifc != null && !CUSTOM_DAO_TYPES.Contains(ifc)) {
                        if (useWeb) {
                            containerRegisterAutoWired.MakeGenericMethod(dbDaoClass).Invoke(Container, EMPTY_ARGS);
                            var allDerivedTypes = ReflectionUtils.GetAllSubclasses(
                                    ifc, false, setupErrorLogger, assemblies).Where(t => !t.IsAbstract)
                                                                 .ToList();
                            var webDaoSubclass = allDerivedTypes.FirstOrDefault(t => typeof(QualaraWebDao).IsAssignableFrom(t));
                            if (webDaoSubclass != null) {
                                containerRegisterAutoWired.MakeGenericMethod(webDaoSubclass)
                                                          .Invoke(Container, EMPTY_ARGS);
                                var chainedGenClass = typeof(ChainedDao<>).MakeGenericType(ifc);
                                var chainedDaoSubclass = allDerivedTypes
                                        .FirstOrDefault(t => chainedGenClass.IsAssignableFrom(t));
                                if (chainedDaoSubclass != null) {
                                    var ctor = chainedDaoSubclass.GetConstructor(new Type[] {ifc.MakeArrayType()});
                                    if (ctor != null) {
                                        var parExpr = Expression.Parameter(typeof(Container), "c");
                                        var resolveWebExpr = containerResolve.MakeGenericMethod(webDaoSubclass);
                                        var resolveDbExpr = containerResolve.MakeGenericMethod(dbDaoClass);
                                        var callWebExpr = Expression.Call(parExpr, resolveWebExpr);
                                        var callDbExpr = Expression.Call(parExpr, resolveDbExpr);
                                        var iDaoArrayExpr = Expression.NewArrayInit(ifc, callWebExpr, callDbExpr);
                                        var lambda = Expression.Lambda(Expression.New(ctor, iDaoArrayExpr), parExpr)
                                                               .Compile();
                                        containerRegister.MakeGenericMethod(ifc)
                                                         .Invoke(Container, new object[] {lambda});
                                        LOG?.Debug("Auto-configured chained DAO " + typeName);
                                        // Skips the direct registration below, which would
                                        // otherwise rebind the interface to the DB DAO alone.
                                        continue;
                                    } else {
                                        setupErrorLogger.LogError("No appropriate constructor found for "+chainedDaoSubclass);
                                    }
                                } else {
                                    setupErrorLogger.LogError("No chained DAO class found for "+ifc);
                                }
                            }
                        }
                        // This is reached both in DB mode and when the web chain could not be
                        // built, so the interface then falls back to the DB implementation.
                        containerRegisterAutoWiredAs.MakeGenericMethod(dbDaoClass, ifc).Invoke(Container, EMPTY_ARGS);
                        LOG?.Debug("Auto-configured DB dao " + typeName);
                    }
                }
            }
            LOG?.Debug("Configuring custom DAOs");
            Container.Register<IAnnotDaoInternal>(c => c.Resolve<QualaraDbAnnotDao>());
            Container.RegisterAutoWired<QualaraDbAnnotDao>();
            Container.RegisterAutoWired<CrsDbSearchIndexDao>();
            if (useWeb) {
                LOG?.Debug("Using chained configuration for custom DAOs");
                Container.RegisterAutoWired<CrsDbSearchDao>();
                Container.RegisterAutoWired<WebSearchDao>();
                Container.Register<ISearchMetadataDao>(c => new ChainedSearchMetadataDao(
                                                               c.Resolve<WebSearchDao>(), c.Resolve<CrsDbSearchDao>()));
                Container.Register<ISearchDao>(c => {
                    // TryResolve makes the offline index optional. When it is present it is placed
                    // first in the chain, ahead of the web and DB searches.
                    var indexDao = c.TryResolve<CrsDbSearchIndexDao>();
                    if (indexDao == null) {
                        return new ChainedSearchDao(c.Resolve<WebSearchDao>(), c.Resolve<CrsDbSearchDao>());
                    }
                    // index search can be done entirely offline, so it must be available
                    // even when using the web
                    return new ChainedSearchDao(indexDao, c.Resolve<WebSearchDao>(), c.Resolve<CrsDbSearchDao>());
                });
                Container.RegisterAutoWired<WebAnnotDao>();
                Container.Register<IAnnotDao>(c => new ChainedAnnotDao(c.Resolve<WebAnnotDao>(),
                                                                       c.Resolve<QualaraDbAnnotDao>()));
                Container.RegisterAutoWired<CrsDbNgsDao>();
                Container.RegisterAutoWired<WebNgsDao>();
                Container.Register<INgsDaoInternal>(c => new ChainedNgsDao(
                                                            c.Resolve<WebNgsDao>(), c.Resolve<CrsDbNgsDao>()));
                Container.RegisterAutoWired<QualaraDbMultiMapDao>();
                Container.RegisterAutoWired<WebMultiMapDao>();
                Container.Register<IMultiMapDao>(c => new ChainedMultiMapDao(c.Resolve<WebMultiMapDao>(),
                                                                             c.Resolve<QualaraDbMultiMapDao>()));
                Container.Register<IMultiMapConnectorDao>(c => new ChainedMultiMapConnectorDao(
                                                              c.Resolve<WebMultiMapDao>(), c.Resolve<QualaraDbMultiMapDao>()));
                Container.Register(c => {
                    var dao = new CrsDbSessionDao {QualaraDbFactory = c.ResolveNamed<IQualaraDbFactory>(SYSTEM_DB_FACTORY)};
                    return dao;
                }).ReusedWithin(ReuseScope.Container);
                Container.RegisterAutoWired<WebSessionDao>();
                Container.Register<ISessionDao>(c => new ChainedSessionDao(
                                                        c.Resolve<WebSessionDao>(), c.Resolve<CrsDbSessionDao>()));
                Container.Register(c => {
                    var dao = new CrsDbBookmarksDao {QualaraDbFactory = c.ResolveNamed<IQualaraDbFactory>(SYSTEM_DB_FACTORY)};
                    return dao;
                });
                Container.RegisterAutoWired<WebBookmarksDao>();
                Container.Register<IBookmarksDao>(c => new ChainedBookmarksDao(
                                                      c.Resolve<WebBookmarksDao>(), c.Resolve<CrsDbBookmarksDao>()));
                Container.RegisterAutoWired<QualaraDbBlastRunTrackDao>();
                Container.RegisterAutoWired<WebBlastRunTrackDao>();
                Container.Register<IBlastRunTrackDaoInternal>(c => new ChainedBlastRunTrackDao(
                                                                  c.Resolve<WebBlastRunTrackDao>(), c.Resolve<QualaraDbBlastRunTrackDao>()));
                Container.RegisterAutoWired<WebBedGraphDao>();
                Container.RegisterAutoWired<CrsDbBedGraphDao>();
                
                Container.Register<IBedGraphDao>(c => new ChainedBedGraphDao(
                                                         c.Resolve<WebBedGraphDao>(), c.Resolve<CrsDbBedGraphDao>()));
                Container.Register<IBedGraphDaoInternal>(c => c.Resolve<CrsDbBedGraphDao>());
                Container.RegisterAutoWired<WebSequenceGcDao>();
                Container.Register<ISequenceGcDao>(c => new ChainedSequenceGcDao(
                                                       c.Resolve<WebSequenceGcDao>(), c.Resolve<CrsDbSequenceGcDao>()));
                Container.RegisterAutoWired<DedicatedWebWwwBlastDao>();
                Container.RegisterAutoWired<WebWwwBlastDao>();
                Container.RegisterAutoWired<WwwBlastDao>();
                Container.Register<IWwwBlastDao>(c => new ChainedWwwBlastDao(c.Resolve<DedicatedWebWwwBlastDao>(),
                                                                             c.Resolve<WebWwwBlastDao>(),
                                                                             c.Resolve<WwwBlastDao>()));
                Container.RegisterAutoWired<WebManageCacheDao>();
            } else {
                LOG?.Debug("Using direct DB configuration for custom DAOs");
                Container.RegisterAutoWired<SolrSearchDao>();
                Container.RegisterAutoWiredAs<CrsDbSearchDao, ISearchMetadataDao>();
                Container.Register<ISearchDao>(c => {
                    var searchIndexDao = c.TryResolve<CrsDbSearchIndexDao>();
                    var metaDao = c.Resolve<ISearchMetadataDao>();
                    var solrSearchDao = c.Resolve<SolrSearchDao>();
                    return searchIndexDao != null
                        ? new ChainedSearchDao(solrSearchDao, searchIndexDao, metaDao)
                        : new ChainedSearchDao(solrSearchDao, metaDao);

                });
                Container.Register<IAnnotDao>(c => c.Resolve<QualaraDbAnnotDao>());
                Container.RegisterAutoWiredAs<CrsDbNgsDao, INgsDaoInternal>();
                Container.RegisterAutoWired<QualaraDbMultiMapDao>();
                Container.Register<IMultiMapDao>(c => c.Resolve<QualaraDbMultiMapDao>());
                Container.Register<IMultiMapConnectorDao>(c => c.Resolve<QualaraDbMultiMapDao>());
                Container.Register<ISessionDao>(c => {
                    var dao = new CrsDbSessionDao {QualaraDbFactory = c.ResolveNamed<IQualaraDbFactory>(SYSTEM_DB_FACTORY)};
                    return dao;
                }).ReusedWithin(ReuseScope.Container);
                Container.Register<IBookmarksDao>(c => {
                    var dao = new CrsDbBookmarksDao {
                        QualaraDbFactory = c.ResolveNamed<IQualaraDbFactory>(SYSTEM_DB_FACTORY)
                    };
                    return dao;
                });
                Container.RegisterAutoWiredAs<QualaraDbBlastRunTrackDao, IBlastRunTrackDaoInternal>();
                Container.RegisterAutoWiredAs<CrsDbBedGraphDao, IBedGraphDaoInternal>();
                Container.Register<IBedGraphDao>(c => c.Resolve<IBedGraphDaoInternal>());

                Container.RegisterAutoWired<DedicatedWebWwwBlastDao>();
                Container.RegisterAutoWired<WwwBlastDao>();
                Container.Register<IWwwBlastDao>(c => new ChainedWwwBlastDao(c.Resolve<DedicatedWebWwwBlastDao>(),
                                                                             c.Resolve<WwwBlastDao>()));
            }
            Container.RegisterAutoWiredAs<WwwCrsDbMapDao, IWwwQualaraDbMapDao>();
            if (CanUpdateDataVersion) {
                LOG?.Debug("Enabling DAOs for DATA_VERSION updates");
                Container.Register(c => {
                    var dao = new QualaraDbVersionDao {QualaraDbFactory = c.ResolveNamed<IQualaraDbFactory>(SYSTEM_DB_FACTORY)};
                    return dao;
                }).ReusedWithin(ReuseScope.Container);
                Container.Register<IVersionDaoInternal>(c => c.Resolve<QualaraDbVersionDao>());
            } else {
                Container.RegisterAutoWired<QualaraDbVersionDao>();
            }
            if (useWeb) {
                // WebVersionDao is registered after this line, but the lambda only resolves it at
                // first use, so the order is valid.
                Container.Register<IVersionDao>(c => new ChainedVersionDao(c.Resolve<WebVersionDao>(),
                                                                           c.Resolve<QualaraDbVersionDao>()));
            } else {
                Container.Register<IVersionDao>(c => c.Resolve<QualaraDbVersionDao>());
            }
            Container.RegisterAutoWired<WebVersionDao>();
            Container.Register<IBlastRunTrackDao>(c => c.Resolve<IBlastRunTrackDaoInternal>());
            Container.Register<INgsDao>(c => c.Resolve<INgsDaoInternal>());
            Container.RegisterAutoWired<CrsDbSequenceDao>();
            if (useWeb) {
                LOG?.Debug("Configuring DNA disk cache for Cerberus access");
                Container.RegisterAutoWired<WebSequenceDao>();
                Container.Register<ChainedSequenceDao>(c => new ChainedSequenceDao(
                                                               c.Resolve<WebSequenceDao>(), c.Resolve<CrsDbSequenceDao>()));
                // The chained sequence DAO is rebuilt by the factory with its caching layer in
                // front. The tree file cache is wired only when that registration succeeds.
                if (DaoUtils.RegisterDnaSequenceDao<ChainedSequenceDao>(Container, (c, cachingDao, backingDao) => {
                    return new ChainedSequenceDao(cachingDao, backingDao);
                }, setupErrorLogger)) {
                    // if there's a tree file cache, it should be the final recourse for
                    // caching and fetching unknown ranges
                    var treeFileCache = Container.TryResolve<TreeFileCache>();
                    if (treeFileCache != null) {
                        // The cache wrapper is preferred when the web cache was registered;
                        // otherwise the registered object cache is used.
                        treeFileCache.HighPriorityObjectCache = Container.TryResolve<CacheClientWrapper>()
                                                                ?? Container.Resolve<IObjectCache>();
                        Container.Register<IIntervalCache>(treeFileCache);
                    }
                }
            } else {
                LOG?.Debug("Configuring DNA disk cache for direct DB access");
                DaoUtils.RegisterDnaSequenceDao<CrsDbSequenceDao>(Container, logger: setupErrorLogger);
            }
            if (CanUploadSequence) {
                LOG?.Debug("Enabling sequence upload");
                Container.RegisterAutoWiredAs<QualaraDbSequenceMetadataDao, ISequenceMetadataDao>();
                Container.RegisterAutoWired<CrsDbUpdateSearchIndexDao>();
            }
            LOG?.Debug("Done configuring memory cache");
        }

        /// <summary>
        /// Gets the interface a given type is most derived from that does not equal
        /// or is not a subinterface of <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The base interface, which must be implemented by <paramref name="dbDaoClass"/></typeparam>
        /// <param name="dbDaoClass">A custom implementor of <typeparamref name="T"/></param>
        /// <returns>The interface found, or <c>null</c> if there is none</returns>
        private Type GetClosestInterface<T>(Type dbDaoClass) {
            // The IDbFactoryAware interface is excluded so that it is never chosen as the
            // registration key. When no interface derives directly from T, the last candidate
            // enumerated is returned, and interface enumeration order is not defined.
            var ifcs = dbDaoClass.GetInterfaces().Where(
                    ifc => ifc != typeof(T) && ifc != typeof(IDbFactoryAware) && typeof(T).IsAssignableFrom(ifc));
            Type maybe = null;
            foreach (var ifc in ifcs) {
                maybe = ifc;
                if (typeof(T) == maybe?.BaseType) {
                    break;
                } 
            }
            return maybe;
        }

        /// <summary>
        /// Sets up the Garvanor <see cref="IDao"/>s, <see cref="Store"/>s and stateful persistence
        /// interfaces for use by an application.
        /// </summary>
        private void ConfigureStores() {
            LOG?.Debug("Configuring Stores");

            // configure 'generic' stores.
            MethodInfo containerRegisterAutoWired = Container.GetType().GetMethod("RegisterAutoWired");
            var assemblies = ReflectionUtils.CollectAssemblies(GetType(), typeof(CrsDbDao));
            var storeTypes = ReflectionUtils.GetAllSubclasses(typeof(CacheBackedStore), false, setupErrorLogger, assemblies).Where(t => !t.IsAbstract);
            foreach (var storeClass in storeTypes) {
                string typeName = storeClass.Name;
                // Stores listed in CUSTOM_STORE_TYPES are registered explicitly below with their
                // specific dependencies.
                if (!CUSTOM_STORE_TYPES.Contains(storeClass)) {
                    LOG?.Debug("Auto-configuring store " + typeName);
                    containerRegisterAutoWired.MakeGenericMethod(storeClass).Invoke(Container, EMPTY_ARGS);
                }
            }

            // configure stores whose configurations differ based on client vs server access.
            Container.Register(c => new MarkerMappingsStore(c.Resolve<IDataStore>(),
                                                            c.LazyResolve<PlateStore>(),
                                                            c.LazyResolve<IMarkerCompressedTrackDao>()))
                     .ReusedWithin(ReuseScope.Container);

            if (ClientSidePlateStore) {
                LOG?.Debug("Configuring client-side PlateStore");
                Container.Register(c => {
                    var store = new PlateStore {
                        PlateDao = c.Resolve<IPlateDao>(),
                        DataStore = c.Resolve<IDataStore>(),
                        IndexedDataStore = c.Resolve<IIndexedDataStore>(),
                        MapDao = c.Resolve<IMapDao>(),
                        SyntenyDao = c.Resolve<ISyntenyDao>(),
                        AnnotDao = c.Resolve<IAnnotDao>(),
                        MultiMapConnectorDao = c.Resolve<IMultiMapConnectorDao>(),
                        BedGraphDao = c.Resolve<IBedGraphDao>(),
                        AutoCompress = false
                    };
                    // Uses the captured Container rather than c. The HighResTracksOnDisk option is
                    // added only when a disk-backed cache exists to hold the fetched plates.
                    var diskBackedCache = Container.TryResolve<DiskBackedCache>();
                    var opts = LoadPlateOptions.MapMetadata | LoadPlateOptions.TrackMetadata |
                               LoadPlateOptions.GroupMetaData;
                    if (diskBackedCache != null) {
                        opts |= LoadPlateOptions.HighResTracksOnDisk;
                        store.DiskBackedCache = diskBackedCache;
                    }
                    store.AutoCacheItems = opts;
                    return store;
                }).ReusedWithin(ReuseScope.Container);
            } else {
                // In the case of WebSEA, we're running this Container in the same IIS process as our website,
                // which looks up different bits of data (i.e. the actual DNA plate hit maps that are big)
                // and caches them in the server-side memory.  In the case of client-side PlateStore,
                // the plate stuff is NEVER APTLY CACHED, and we're getting away with not caching them
                // because the map requests are single-map requests, and since we don't have scale-over
                // requirements (think zoom slider bar on Google maps), we don't need them... but if in the future
                // we want to watch for changes to persisted data (like the DB) and have the client fetch it,
                // we'll need to incorporate some client-side plate caching.
                // (Also, when this is remoted out to B2V or CloudSEA, we'll be making WCF calls to the remote servers,
                // for whom the Container caching will be valid...but we won't have
                // a way to validate the data unless we build a "last modified" into the web service interface.)
                LOG?.Debug("Configuring server-side PlateStore");
                Container.Register(c => new PlateStore {
                    PlateDao = c.Resolve<IPlateDao>(),
                    MapDao = c.Resolve<IMapDao>(),
                    SyntenyDao = c.Resolve<ISyntenyDao>(),
                    MultiMapConnectorDao = c.Resolve<IMultiMapConnectorDao>(),
                    AnnotDao = c.Resolve<IAnnotDao>(),
                    DataStore = c.Resolve<IDataStore>(),
                    IndexedDataStore = c.Resolve<IIndexedDataStore>(),
                    AutoCacheItems =
                            LoadPlateOptions.HighResTracksOnDisk | LoadPlateOptions.MapMetadata |
                            LoadPlateOptions.TrackMetadata | LoadPlateOptions.GroupMetaData |
                            LoadPlateOptions.HighResTracks,
                    AutoCompress = true,
                    BedGraphDao = c.Resolve<IBedGraphDao>(),
                    DiskBackedCache = c.TryResolve<DiskBackedCache>(),
                }).ReusedWithin(ReuseScope.Container);
            }
            // create the sequence backing store
            if (useWeb) {
                LOG?.Debug("Configuring sequence store for Cerberus access");
                // In web mode, sequence storage is backed by WebSequenceDao, which ConfigureDao
                // registers only when useWeb is true.
                DaoUtils.RegisterSequenceStorage(Container, c => c.Resolve<WebSequenceDao>());
            } else {
                LOG?.Debug("Configuring sequence store for direct DB access");
                DaoUtils.RegisterSequenceStorage(Container);
            }
            LOG?.Debug("Configuring search management");
            Container.RegisterAutoWired<SearchManager>().ReusedWithin(ReuseScope.Container);
            Container.Register<ISearchIndexManager>(c => {
                var man = new SearchIndexManager()
                          {
                              ConnectionGroupManager = c.TryResolve<ConnectionGroupManager>(),
                              Logger = c.TryResolve<ISessionLogger>() ?? c.TryResolve<IErrorLogger>()
                          };
                return man;
            }).ReusedWithin(ReuseScope.Container);
            Container.RegisterAutoWired<CrsLicenseManager>();
            LOG?.Debug("Done configuring Stores");
        }

        #endregion

        #region GarvanorContainer implementation

        /// <summary>
        /// Gets a "service" from the <see cref="Container"/>, configuring the <see cref="Container"/>
        /// if it has not yet been configured.
        /// </summary>
        /// <typeparam name="T">The type of service to retrieve</typeparam>
        /// <returns>The service instance</returns>
        /// <exception cref="QualaraException">If the service may not be retrieved because of a configuration error</exception>
        public T Get<T>() {
            if (!isConfigured) {
                Configure();
            }
            return Container.Resolve<T>();
        }

        /// <summary>
        /// Like <see cref="Get{T}"/>, but returns <c>null</c> if there the service has not been registered.
        /// </summary>
        /// <typeparam name="T">The type to retrieve</typeparam>
        /// <returns>An instance, or <c>null</c> if no instance is available</returns>
        public T TryGet<T>() {
            if (!isConfigured) {
                Configure();
            }
            return Container.TryResolve<T>();
        }

        /// <summary>
        /// Sets up an instance for dependency injection.
        /// </summary>
        /// <param name="service">The instance</param>
        /// <exception cref="QualaraException">If the instance may not be wired because of a configuration error</exception>
        public void AutoWire(object service) {
            if (!isConfigured) {
                Configure();
            }
            Container.AutoWire(service);
        }

        /// <summary>
        /// Gets the default DB connection for this <see cref="GarvanorEnvironment"/>.
        /// </summary>
        public IQualaraDbFactory GetReadOnlyDbFactory() {
            return TryGet<IQualaraDbFactory>();
        }

        /// <summary>
        /// Gets the writable DB connection for this <see cref="GarvanorEnvironment"/>.
        /// </summary>
        /// <returns>
        /// The writable DB connection, or <c>null</c> if the connection has not been
        /// configured/set up.
        /// </returns>
        public IQualaraDbFactory GetWritableDbFactory() {
            // Unlike the other accessors, this does not trigger Configure. It returns null until
            // Configure has run.
            return Container.TryResolveNamed<IQualaraDbFactory>(SYSTEM_DB_FACTORY);
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Disposes the underlying <see cref="Container"/>, if this <see cref="GarvanorEnvironment"/>
        /// owns the container.
        /// </summary>
        public void Dispose() {
            if (disposeContainer) {
                // The flag is cleared first so that repeated Dispose calls dispose the owned
                // container only once.
                disposeContainer = false;
                Container.Dispose();
            }
        }

        #endregion
    }

}
