/*
 * Starts the desktop application. Main enforces a single-instance rule and shows a splash screen
 * whose progress bar moves through nine startup steps. It then installs exception and certificate
 * handlers, settles on an API or database connection, checks the license and user session,
 * prefetches data and runs the main form. Services are looked up through Hades, whose Init runs
 * before the connection, license and session lookups. SetConnectionString reports a changed
 * connection name back to Main, and the main form shows it once loaded. Main's finally block
 * disposes the single-instance controller, shuts Hades down and closes the splash.
 */
namespace Garvanor
{
    using Qualara;
    using Qualara.Common;
    using Qualara.Config;
    using Qualara.Db;
    using Qualara.Db.Factory;
    using Qualara.GUI;
    using Qualara.Threading;
    using NorveRel;
    using NorveRel.Blast;
    using NorveRel.Config;
    using NorveRel.QtlModels;
    using NorveRel.Search;
    using NorveRel.Session;
    using EvtaTo.Auth;
    using EvtaTo.Blast;
    using EvtaTo.Config;
    using TorleNex.Common;
    using TorleNex.Config;
    using TorleNex.ErrorMessageController;
    using DevExpress.LookAndFeel;
    using DevExpress.Skins;
    using DevExpress.UserSkins;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraSplashScreen;
    using Garvanor.Common;
    using Garvanor.Forms;
    using Garvanor.IoC;
    using Garvanor.Launch;
    using Garvanor.Properties;
    using Garvanor.UserSettings;
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Security;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Windows.Forms;
    using System.Collections.Generic;

    public static class Program
    {
        /// <summary>
        /// Identifies the application to SingleInstanceController, so every running copy must pass
        /// the same value for instances to find one another.
        /// </summary>
        public const string GUID = "{8F78F28D-34E2-4EA7-B5B2-1EC7EB75812F}";
        /// <summary>
        /// Passed to AttachConsole so the process attaches to the console of the process that
        /// launched it.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;

        /// <summary>
        /// Holds the synchronization context captured by InitializeSynchronizationContext; stays
        /// null until that runs on a thread that has one.
        /// </summary>
        public static SynchronizationContext UiSynchronizationContext { get; private set; }

        /// <summary>
        /// Returns false after showing an error box when no connection can be made, and Main then
        /// exits. On success, newConnectionName is non-null only when the API connection picked
        /// differs from the saved ApiConnectionKey. Example: the saved key names a server that is
        /// unavailable, another API entry is picked, and its name comes back for the main-form
        /// tooltip.
        /// </summary>
        public static bool SetConnectionString(bool hideSensitiveData, out string newConnectionName)
        {
            newConnectionName = null;

            // Set before any connection is made so database and trait code read the hide flag from
            // the start.
            MapDb.HideSensitiveData = hideSensitiveData;
            GeneralTraitModel.HideSensitiveData = hideSensitiveData;
            WebConnectionGroupManager groupManager = Hades.TryGet<WebConnectionGroupManager>();
            CredentialsManager credentialsManager = Hades.TryGet<CredentialsManager>();
            bool credentialsEmpty = false;
            if (groupManager != null)
            {
                // A missing selected group or connection list counts as zero connections, the same
                // as an empty list.
                if ((groupManager.SelectedGroup?.Connections?.Count ?? 0) == 0)
                {
                    credentialsEmpty = true;
                }
            }
            else
            {

                (credentialsManager as WebEnabledCredentialsManager)?.SetPollingFactory(Hades.Get<IQualaraDbFactory>() as CrsDbFactoryBase);
                // Keeps MapDb.ConnectionString in step with later credential changes. Only DB-kind
                // credentials under the key tested here update it; other keys and kinds are
                // ignored.
                credentialsManager.CredentialsChanged += (s, e) =>
                {
                    if ("".Equals(e.Key) && e.Credentials != null && "DB".Equals(e.Credentials.Kind))
                    {
                        MapDb.ConnectionString = e.Credentials.ConnectionString;
                    }
                };
                credentialsEmpty = credentialsManager.IsEmpty;
            }

            if (credentialsEmpty)
            {
                MessageBox.Show("The config file contains no API servers or DB connections; the application cannot start.", GARVANOR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (credentialsManager != null)
            {
                //connect to API
                string connectionName = Settings.Default.ApiConnectionKey;
                // The API is tried first, using the saved connection key as a preference.
                ConnectionCredentials credentials = credentialsManager.PickBestCredentials("API", connectionName, null);
                // Polling starts whether or not an API credential was found.
                credentialsManager.StartPolling();
                if (credentials == null)
                {
                    //no API servers are available or selected => try connecting to DB directly
                    string dbConnectionName = Settings.Default.DbConnectionKey;
                    // With no saved DB key, the name of the currently selected DB credential is
                    // used instead, if there is one.
                    if (string.IsNullOrEmpty(dbConnectionName))
                    {
                        ConnectionCredentials dataServer = credentialsManager.GetSelectedCredentials("DB");
                        if (dataServer != null)
                            dbConnectionName = dataServer.Name;
                    }

                    credentials = credentialsManager.PickDefaultCredentials("DB", dbConnectionName, true);
                    if (credentials == null)
                    {
                        ShowNoConnectionErrorBox();
                        return false;
                    }
                    else
                    {
                        // Failing to set the system credentials is logged but does not stop
                        // startup.
                        if (!credentialsManager.SetCredentials("System", null, null, "DB"))
                        {
                            Trace.TraceError("No system connection credentials found in the application configuration file; analytics and logging will be disabled.");
                        }
                    }
                }
                else
                {
                    // With an API connection chosen, DB defaults and system credentials are still
                    // set; their results are not checked here.
                    credentialsManager.PickDefaultCredentials("DB", Settings.Default.DbConnectionKey);
                    credentialsManager.SetCredentials("System", null, null, "DB");
                    // object.Equals also handles a null saved key: any picked name then counts as
                    // a change.
                    if (!object.Equals(connectionName, credentials.Name))
                        newConnectionName = credentials.Name;
                }
            }


            return true;
        }

        /// <summary>
        /// Shared by the DB-fallback failure in SetConnectionString and by ShowExceptionDialog for
        /// connection-related exceptions.
        /// </summary>
        private static void ShowNoConnectionErrorBox()
        {
            MessageBox.Show("Could not connect to the API server;\nbackup connection directly to the database failed as well.", GARVANOR, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// The same provider supplies arguments for startup and for the single-instance controller.
        /// </summary>
        private static readonly IApplicationArgumentsProvider ARGS_PROVIDER = new ClickOnceApplicationArgumentsProvider();
        /// <summary>
        /// A non-null value means this process enforces the single-instance rule; null means
        /// multiple instances are allowed.
        /// </summary>
        private static SingleInstanceController _singleInstanceController = null;

        /// <summary>
        /// Reading true means no controller exists. Setting true disposes the controller; setting
        /// false creates one if none exists. Exceptions from either path are logged rather than
        /// thrown.
        /// </summary>
        public static bool AllowMultipleInstances
        {
            get
            {
                return _singleInstanceController == null;
            }
            set
            {
                if (value)
                {
                    if (_singleInstanceController != null)
                    {
                        try
                        {
                            _singleInstanceController.Dispose();
                            _singleInstanceController = null;
                        }
                        catch (Exception e)
                        {
                            SessionLogger.LogExceptionAsync(Hades.Get<ISessionLogger>(), e);
                        }
                    }
                }
                else
                {
                    try
                    {
                        if (_singleInstanceController == null)
                        {
                            _singleInstanceController = new SingleInstanceController(GUID, ARGS_PROVIDER)
                            {
                                Lenient = true
                            };
                        }
                    }
                    catch (Exception e)
                    {
                        SessionLogger.LogExceptionAsync(Hades.Get<ISessionLogger>(), e);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when another instance already owns the single-instance controller. In that
        /// case this process's arguments have been sent to that instance and Main exits. If
        /// creating the controller throws, it is dropped and this process runs as if multiple
        /// instances were allowed.
        /// </summary>
        public static bool InitializeSingleInstance()
        {
            if (!Settings.Default.AllowMultipleInstances)
            {
                try
                {
                    _singleInstanceController = new SingleInstanceController(GUID, ARGS_PROVIDER)
                    {
                        Lenient = true
                    };
                    if (!_singleInstanceController.AllowNewInstance)
                    {
                        _singleInstanceController.SendArguments();
                        return false;
                    }
                }
                catch
                {
                    _singleInstanceController = null;
                }
            }
            return true;
        }

        public static void InitializeSynchronizationContext(Form mainForm)
        {
            // If no context is current, the previously stored UiSynchronizationContext is left
            // unchanged.
            SynchronizationContext sc = SynchronizationContext.Current;
            if (sc != null)
                UiSynchronizationContext = sc;

            QualaraTaskQueue.Initialize(mainForm);
        }

        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int dwProcessId);

        /// <summary>
        /// Equals the number of ShowProgress calls in Main, so the final "Ready." step fills the
        /// bar (9 of 9).
        /// </summary>
        private const int MAX_PROGRESS = 9;
        /// <summary>
        /// Incremented by each ShowProgress call whether or not the splash screen is shown.
        /// </summary>
        private static int progress = 0;
        /// <summary>
        /// Read in the finally block of Main, so the splash is closed only if it was opened.
        /// </summary>
        private static bool showSplashScreen;
        public const string GARVANOR = "Garvanor";

        [STAThread]
        static void Main()
        {
            try
            {
                // JIT profiling is optional; any failure to set it up is ignored and startup
                // continues.
                ProfileOptimization.SetProfileRoot(QualaraUtil.GetExeDirectory());
                ProfileOptimization.StartProfile("garvanor.jit.profile");
            }
            catch
            {

            }

            // A second instance hands off its arguments and exits here, before settings, splash or
            // services are touched.
            if (!InitializeSingleInstance())
            {
                return;
            }

            // Settings.Upgrade copies user settings from the previously installed version. The
            // flag is then cleared and saved so this happens once per new version.
            if (Settings.Default.UpgradeRequired)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }

            string versionStr = GetExeVersion();

            // The assignment also stores the setting in showSplashScreen for ShowProgress and the
            // finally block.
            if (showSplashScreen = Settings.Default.ShowSplashScreen)
            {
                try
                {
                    SplashScreenManager.ActivateParentOnSplashFormClosing = true;
                    string versionWithDemo = versionStr;
                    SplashScreenManager.ShowForm(typeof(MainSplashScreen));
                    if (versionWithDemo != null)
                    {
                        // The splash shows the version string with " (demo)" appended. If the
                        // version could not be read, no version is shown.
                        versionWithDemo += " (demo)";
                        SplashScreenManager.Default.SendCommand(MainSplashScreen.SplashScreenCommand.SHOW_VERSION, versionWithDemo);
                    }
                }
                catch
                {

                }
            }

            ShowProgress("Starting...");
            SessionLogger.LogStartup();

            // Applies process-wide to ServicePointManager-based connections; each server
            // certificate is judged by ValidateServerCertificate.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

            SkinManager.EnableFormSkins();
            BonusSkins.Register();
            UserLookAndFeel.Default.UseWindowsXPTheme = false;
            UserLookAndFeel.Default.UseDefaultLookAndFeel = true;
            UserLookAndFeel.Default.SkinName = Settings.Default.SkinName;

            // Tooltips stay visible for 10000 ms, that is 10 seconds.
            ToolTipController.DefaultController.AutoPopDelay = 10000;
            try
            {
                string newConnectionName;

                QualaraConfig.Instance.RegisterProvider("", new AppConfigProvider());

                try
                {
                    AttachConsole(ATTACH_PARENT_PROCESS);//attach uses current process handles, called non-async, should have standard input/output/error handles
                }
                catch (Exception e) when (e is EntryPointNotFoundException || e is DllNotFoundException)
                {
                    // No Windows console API (Mono): the output already reaches the terminal.
                }
                // EnableVisualStyles and SetCompatibleTextRenderingDefault must run before any
                // window is created on this thread; SetCompatibleTextRenderingDefault throws
                // otherwise.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Application.ThreadException += Application_ThreadException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                // UI-thread exceptions go to Application_ThreadException instead of ending the
                // process; other threads still reach CurrentDomain_UnhandledException.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

                ShowProgress("Initializing environment...");
                // Must run before the Hades lookups in SetConnectionString and the license,
                // session and prefetch steps below.
                Hades.Instance.Init(versionStr);

                ShowProgress("Preparing database client");
                if (Settings.Default.MixedClient)
                {
                    OracleDllLoader loader = new OracleDllLoader();
                    // Separate library folders are given for 32-bit and 64-bit processes.
                    loader.RelativePath32 = @"Lib\x86";
                    loader.RelativePath64 = @"Lib\x64";

                    loader.Load(true);
                }                

                NameValueCollection arguments = ARGS_PROVIDER.GetApplicationArguments();
                string clearlicense = arguments[ArgumentsHandler.CLEAR_LICENSE_ARGUMENT_KEY];
                // Only a value bool.TryParse reads as true clears the license: "true" or "True"
                // clears it, while "1" or "yes" do nothing. The clear runs before the license
                // argument is read, so passing both leaves the new license file set.
                if (!string.IsNullOrEmpty(clearlicense)
                    && bool.TryParse(clearlicense, out bool clearLicenseFlag)
                    && clearLicenseFlag)
                {
                    Settings.Default.LicenseFile = string.Empty;
                    Settings.Default.Save();
                }

                string license = arguments[ArgumentsHandler.LICENSE_ARGUMENT_KEY]; 
                if (!string.IsNullOrEmpty(license))
                {
                    Settings.Default.LicenseFile = license;
                    Settings.Default.Save();
                }

                ShowProgress("Checking database connection...");
                if (!SetConnectionString(Settings.Default.HideSensitiveData, out newConnectionName))
                {
                    return;
                }

                ShowProgress("Checking license and creating user session...");

                IAuthClient authClient = Hades.TryGet<IAuthClient>();
                // The auth client is optional. If its Init sets ExitFlag, the session is shut down
                // and Main returns; the finally block still runs.
                if (authClient != null)
                {
                    authClient.Init();
                    if (authClient.ExitFlag)
                    {
                        Shutdown();
                        return;
                    }
                }

                CrsLicenseManager licenseManager = Hades.Get<CrsLicenseManager>();
                UserSessionManager userSessionManager;
                try
                {
                    userSessionManager = Hades.Get<UserSessionManager>();
                    licenseManager.Initialize();
                    LicenseInfo info = licenseManager.CurrentLicense;

                    //validate for demo version
                    if (info != null && info.LicenseType != LicenseInfo.EnumLicenseType.Demo)
                    {
                        throw new DemoLicenseException(string.Format("Your {0} license is not valid for the demo version of {1}. Please contact the {1} team to resolve this issue.", info.LicenseType, GARVANOR));
                    }

                    // The returned task is not awaited, so startup continues while the session is
                    // acquired.
                    userSessionManager.AcquireSessionAsync(false);
                }
                catch (DemoLicenseException e)
                {
                    MessageBox.Show(e.Message, "Invalid License Detected");
                    return;
                }
                catch (Exception e)
                {
                    // Any other failure while creating the license or session is logged, shown in
                    // the error dialog, and ends startup.
                    SessionLogger.LogError("Error while acquiring session: " + e.FullMessage(), e);

                    string z = ("\r\nError occured while trying to create session, the system will now shut down. Please try again later.\r\n" + e.GetType().Name + ", " + e.FullMessage()).Trim();
                    using (ErrorMessageForm errorForm = new ErrorMessageForm()
                    {
                        FormTitle = "Error Creating Session",
                        ShowAdvancedCheckbox = true,
                        DisplaySingleErrorInGrid = false,
                        ErrorMessages = new List<IErrorMessage>() { new ExceptionErrorMessage(e, z) },
                        ShowHideAndCloseButton = false
                    }
                    )
                        errorForm.ShowDialog();
                    return;
                }

                ShowProgress("Checking user agreement...");
                // The agreement is asked for only under a demo license and only until it has been
                // accepted once. Cancelling ends startup; accepting is saved so later starts skip
                // the dialog.
                if (licenseManager.CurrentLicense?.LicenseType == LicenseInfo.EnumLicenseType.Demo && !Settings.Default.AgreementApproved)
                {
                    using (AgreementForm form = new AgreementForm())
                    {
                        form.ShowDialog();
                        if (form.DialogResult != DialogResult.OK)
                        {
                            return;
                        }
                        Settings.Default.AgreementApproved = true;
                        Settings.Default.Save();
                    }
                }

                ShowProgress("Loading user interface...");

                // Tasks are only registered here; nothing runs until Prefetch is called after the
                // last one is added.
                GarvanorPrefetcher prefetcher = Hades.Get<GarvanorPrefetcher>();
                prefetcher.AddPrefetchTask(pp => pp.PropertyStore.LoadAllOrganismConfigRow());
                prefetcher.AddPrefetchTask(pp => pp.PropertyStore.LoadQualifierTabsInfo());

                // Skip BLAST genome fetching if in multi-configuration mode
                prefetcher.AddPrefetchTask(pp =>
                {
                    BlastResourceConfig currentConfig = Hades.Get<BlastConfigLoader>()?.Config;
                    if (currentConfig?.MultipleSubjects == true)
                        return;

                    pp.BlastStore.GetBlastGenome();
                });

                prefetcher.AddPrefetchTask(pp => pp.LocalizationResourceManager.LoadResourcesAsync());

                if (Hades.IsBookmarksEnabled())
                {
                    prefetcher.AddPrefetchTask(pp => pp.BookmarkManagementController.LoadBookmarks());
                }

                prefetcher.AddPrefetchTask(pp => pp.TrackStore.LoadTrackOptions());

                prefetcher.AddPrefetchTask(pp => pp.SequenceStore.CheckIsGcAvailable());
                // Falls back to 100 maps when the BLAST config loader or its config is null.
                prefetcher.AddPrefetchTask(pp => pp.BlastStore.GetBlastDbList(pp.BlastConfigLoader?.Config?.MaxMapsInTree ?? 100));
                prefetcher.Prefetch();

                MainForm mainForm = new MainForm();
                // Subscribed before Application.Run, so the tooltip appears once the form has
                // loaded and can show it.
                if (newConnectionName != null)
                    mainForm.Load += (s, e) =>
                    {
                        mainForm.ShowSignalToolTip("Server connection set to \"" + newConnectionName + "\"");
                    };


                Qualara.GUI.AbstractTransparentSpinnerOverlay.DefaultStyle = Settings.Default.SpinnerStyle;

                ShowProgress("Checking startup arguments...");

                ArgumentsHandler handler = new ArgumentsHandler(mainForm.mapStage, mainForm.mapBrowserControl);
                // With a controller, arguments from later launches arrive through
                // ArgumentsReceived after the controller is bound to the main form. Without one,
                // this process's own launch arguments are handled once, when the form loads.
                if (_singleInstanceController != null)
                {
                    _singleInstanceController.Initialize(mainForm);
                    _singleInstanceController.ArgumentsReceived += handler.OnArgumentsReceived;
                }
                else
                {
                    mainForm.Load += (s, e) =>
                    {
                        try
                        {
                            NameValueCollection args = ARGS_PROVIDER.GetApplicationArguments();
                            // A failed license session check closes the main form, which ends
                            // Application.Run and leads to Shutdown.
                            if (!LicenseUtils.CheckLicenseSession(null, false))
                            {
                                mainForm.Close();
                                return;
                            }
                            // Arguments are handed to the handler as a query string, the same form
                            // it receives through ArgumentsReceived.
                            if (args.Count > 0)
                            {
                                handler.OnArgumentsReceived(mainForm, new ArgumentsReceivedEventArgs(ArgumentUtils.ToQueryString(args)));
                            }
                        }
                        catch (Exception ex)
                        {
                            SessionLogger.LogError("Error receiving command-line arguments", ex);
                        }
                    };
                }

                // A static limit, set before the form runs, so every marker search uses it.
                MarkerSearchDb.MAX_ROWS = Settings.Default.MaxRowsInSearch;
                // Must run on the UI thread before Application.Run so the current context is the
                // WinForms one and QualaraTaskQueue is bound to mainForm.
                InitializeSynchronizationContext(mainForm);
                ShowProgress("Ready.");

                // Blocks until the main form closes.
                Application.Run(mainForm);

                // Runs only on normal exit from Application.Run, not on the early returns above.
                Shutdown();
            }
            catch (DemoLicenseException e)
            {
                Console.WriteLine(e);
                MessageBox.Show(e.Message, "Invalid Connection(s) Found");
                return;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                using (ErrorMessageForm errorForm = new ErrorMessageForm()
                {
                    ShowAdvancedCheckbox = true,
                    FormTitle = "Error Occurred",
                    DisplaySingleErrorInGrid = false,
                    ErrorMessages = new List<IErrorMessage>() { new ExceptionErrorMessage(e) },
                    ShowHideAndCloseButton = false
                })
                    errorForm.ShowDialog();

                return;
            }
            finally
            {
                // Each cleanup step has its own try block, so one failure does not skip the rest.
                // They run on every exit path, including the early returns.
                try
                {
                    if (_singleInstanceController != null)
                    {
                        _singleInstanceController.Dispose();
                    }
                }
                catch
                {
                    //eat all errors on exit
                }
                try
                {
                    Hades.Shutdown();
                }
                catch
                {
                    //eat all errors on exit
                }

                // The splash is closed only if it is still visible, for example when startup
                // stopped before the main form activated.
                if (showSplashScreen)
                {
                    try
                    {
                        if (SplashScreenManager.Default != null && SplashScreenManager.Default.IsSplashFormVisible)
                        {
                            SplashScreenManager.CloseForm();
                        }
                    }
                    catch
                    {
                        //eat all errors on exit
                    }
                }
            }
        }

        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accept or reject is decided entirely by AuthUtils.ValidateSelfSignedCertificate,
            // using the certificate, its chain and the policy errors .NET reported.
            return AuthUtils.ValidateSelfSignedCertificate(certificate, chain, sslPolicyErrors);
        }

        private static void Shutdown()
        {            
            // User settings are saved before logout starts.
            Hades.Get<UserSettingsManager>().SaveSettings();

            Thread webserverShutdownThread = null;
            UserSessionManager userSessionManager = Hades.Get<UserSessionManager>();
            if (userSessionManager != null)
            {
                // Logout runs on its own thread so Shutdown can limit how long it waits.
                webserverShutdownThread = new Thread(userSessionManager.Logout);
                webserverShutdownThread.Start();
            }

            if (webserverShutdownThread != null)
            {
                //wait only for a reasonable amount of time
                webserverShutdownThread.Join(10000);
            }
        }

        private static string GetExeVersion()
        {
            // Returns null when no version can be read; Main then shows no version on the splash.
            Version v = CrsVersionUtil.GetExeVersion(typeof(Program));
            if (v != null)
            {
                return v.ToString();
            }
            return null;
        }

        private static void ShowProgress(string message)
        {
            progress++;

            if (showSplashScreen)
            {
                try
                {
                    // Example: the third call sends ProgressInfo(3, 9) with its message. Splash
                    // errors are ignored so progress reporting never stops startup.
                    SplashScreenManager.Default.SendCommand(MainSplashScreen.SplashScreenCommand.SET_PROGRESS, new ProgressInfo(progress, MAX_PROGRESS) { UserObject = message });
                }
                catch
                {

                }
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed object and need not be an Exception; anything else is
            // ignored.
            if (!(e.ExceptionObject is Exception exception)) return;

            ShowExceptionDialog(exception);
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ShowExceptionDialog(e.Exception);
        }

        /// <summary>
        /// The exception is logged first. If a connection or DAO-unavailable exception appears
        /// anywhere in its inner chain, only the short no-connection box is shown instead of the
        /// full error form.
        /// </summary>
        private static void ShowExceptionDialog(Exception exception)
        {
            SessionLogger.LogExceptionAsync(Hades.TryGet<ISessionLogger>(), exception);

            if (exception.AnyInnerException<CrsDbNoConnectionException>() || exception.AnyInnerException<DaoNotAvailableException>())
            {
                ShowNoConnectionErrorBox();
                return;
            }
            else
            {
                using (ErrorMessageForm errorForm = new ErrorMessageForm()
                {
                    ShowAdvancedCheckbox = true,
                    DisplaySingleErrorInGrid = false,
                    ErrorMessages = new List<IErrorMessage>() { new ExceptionErrorMessage(exception) },
                    ShowHideAndCloseButton = false
                }
                    )
                    errorForm.ShowDialog();
            }
        }
    }
}
