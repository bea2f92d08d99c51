/*
 * Signs the user in with a Microsoft identity provider through MSAL, using provider settings
 * fetched from the API resource connections. Init loads the providers and drops any non-Microsoft
 * ones after a warning dialog. It then starts authentication directly for a single provider, or
 * shows a selection form whose choice calls OnProviderSelected. RequestAuthentication runs off the
 * UI thread: it resets authWaitEvent, gets a token silently or interactively, stores the result
 * under sync, then sets the event so WaitForAuth callers continue, and raises AccessTokenUpdated.
 * After a success, a one-shot timer repeats the request shortly before the token expires; errors,
 * server-side failures and sign-out reopen an OAuthForm on the main UI thread.
 */
using Qualara;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using JetBrains.Annotations;
using Qualara;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.Threading;
using NorveRel.Auth;
using NorveRel.Config;
using EvtaTo.Auth;
using EvtaTo.Util;
using TorleNex.ErrorMessageController;
using Garvanor.Forms;
using Microsoft.Identity.Client;
using ServiceStack;

namespace Garvanor.Auth
{
    public class FormAuthClient : IAuthClient
    {
        private readonly ConnectionGroupManager connectionGroupManager;

        private IList<OAuth2Provider> providers;
        /// <summary>
        /// The form most recently made by CreateAuthForm, cleared by AuthFormClosed; success and
        /// error messages go to it when it is set, instead of opening a new form.
        /// </summary>
        private OAuthForm visibleAuthForm;
        /// <summary>
        /// Written after every attempt (null on failure) and cleared by SignOut; AccessToken reads
        /// from it.
        /// </summary>
        private MsAccessData latestAccessData;
        private MicrosoftOAuth latestOAuthClient;
        /// <summary>
        /// Set by SignOut and passed as forceSelectAccount to the next AuthenticateAsync so the
        /// account picker is shown; cleared only after a token is obtained.
        /// </summary>
        private bool userSignedOutForced;
        private QualaraTimer refreshTokenTimer;
        /// <summary>
        /// True from the start of an authentication until RequestAuthentication stores its result;
        /// while it is set, OnAuthFailed returns early, so several failure reports open only one
        /// form.
        /// </summary>
        private bool waitingForAccessData;
        private bool _exitFlag;
        /// <summary>
        /// Starts unsignaled, is reset when an attempt begins, and is set when it ends or on
        /// Dispose; WaitForAuth and SignOut block on it.
        /// </summary>
        private readonly System.Threading.ManualResetEvent authWaitEvent;
        private bool disposed;

        /// <summary>
        /// False before Init, when the server returned no providers (null or empty), and when
        /// filtering left none.
        /// </summary>
        public bool Enabled => providers?.Count > 0;

        private readonly object sync = new object();

        public string AccessToken => latestAccessData?.AuthenticationResult.AccessToken;

        public event AuthAccessTokenUpdated AccessTokenUpdated;

        /// <summary>
        /// Read under sync because AuthFormClosed writes it on the UI thread while other threads
        /// poll it.
        /// </summary>
        public bool ExitFlag
        {
            get
            {
                lock (sync)
                {
                    return _exitFlag;
                }
            }
        }

        public FormAuthClient(ConnectionGroupManager cgm)
        {
            connectionGroupManager = cgm;
            authWaitEvent = new System.Threading.ManualResetEvent(false);
        }

        /// <summary>
        /// The disposed flag makes repeat calls no-ops. The event is set before it is disposed so
        /// threads blocked in WaitForAuth or SignOut are released; a later WaitForAuth gets
        /// ObjectDisposedException and returns false.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            refreshTokenTimer?.Dispose();
            visibleAuthForm?.Close();

            authWaitEvent.Set();
            authWaitEvent.Dispose();
            _exitFlag = true;
        }
        
        /// <summary>
        /// A second call throws once providers is non-null; if the first call found no providers,
        /// the list stays null and auth stays disabled.
        /// </summary>
        public void Init()
        {
            if (providers != null)
            {
                // check whether it was merged already
                throw new QualaraException("Auth client is already initialized");
            }

            providers = LoadAuthConfig();

            // The pattern matches both a null list and an empty one.
            if (providers is not { Count: > 0 })
            {
                // disable auth
                return;
            }

            // After the warning, only Microsoft providers are kept; if none remain, the exit flag
            // is set and Enabled becomes false because the list is empty.
            if (providers.Any(p => p.Type != OAuthProviderType.Microsoft))
            {
                // disable auth for non-azure ad providers for now
                var errDlg = new ErrorMessageForm
                {
                    FormTitle = "Open auth config failure",
                    ShowAdvancedCheckbox = false, 
                    DisplaySingleErrorInGrid = false,
                    ErrorMessages = new List<IErrorMessage>
                    {
                        new SimpleErrorMessage("Only Microsoft Azure is supported as open auth provider", 
                            "(Some of) open auth providers received from Cerberus are not supported", ErrorSeverity.Warning)
                    },
                    ShowHideAndCloseButton = false
                };
                using (errDlg)
                {
                    errDlg.ShowDialog();
                }
                
                providers = providers.Where(p => p.Type == OAuthProviderType.Microsoft).ToList();
                if(providers.Count == 0)
                {
                    _exitFlag = true;
                    return;
                }
            }

            // Set before any attempt starts so an OnAuthFailed during the first sign-in does not
            // open a second form.
            waitingForAccessData = true;

            // With one provider, Init returns at once while authentication runs on a worker
            // thread; with several, the modal form's provider buttons call OnProviderSelected.
            if (providers.Count == 1)
            {
                OnProviderSelected(providers[0]);
            }
            else
            {
                // let the user select the one
                using var form = CreateAuthForm();
                form.ShowProviderButtons();
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Returns true at once when auth is disabled; otherwise true only if the current attempt
        /// finishes within the timeout, so WaitForAuth(5000) returns false if no attempt has
        /// completed after 5 seconds.
        /// </summary>
        public bool WaitForAuth(int millisecondsTimeout)
        {
            if (!Enabled)
            {
                return true;
            }

            try
            {
                return authWaitEvent.WaitOne(millisecondsTimeout);
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing once shutdown has been requested, and throws when auth is disabled.
        /// </summary>
        public void OnAuthFailed(string errorMessage)
        {
            if (ExitFlag)
                return;

            if (!Enabled)
            {
                throw new QualaraException("this method should not be called when Auth Client is not active");
            }

            // prevent multiple calls 
            lock (sync)
            {
                // The check and the set happen under one lock, so of two concurrent failures only
                // the first opens a form; the flag stays set until the next RequestAuthentication
                // completes.
                if (waitingForAccessData)
                {
                    return;
                }
                waitingForAccessData = true;
            }

            // main ui might not be ready yet
            MainForm.WaitForInstance().UIThreadInvoke(() =>
            {
                // The error form is modal over the main form and can start a new provider
                // selection through OnProviderSelected.
                using var form = CreateAuthForm();
                form.ShowError("Failed to authenticate on server", errorMessage);
                form.ShowDialog(MainForm.MainFormInstance);
            });
        }

        public string GetCurrentUser()
        {
            // Blocks on the async account lookup; returns null before any provider was chosen or
            // when no account is cached.
            var user = latestOAuthClient?.GetCurrentUserAsync().Result;
            return user?.Username;
        }

        /// <summary>
        /// Does nothing before a provider has been selected. Otherwise it waits without a timeout
        /// for any running attempt, removes the cached account, and clears the token; the flags
        /// make the next attempt force account selection and hold back OnAuthFailed forms until
        /// then.
        /// </summary>
        public void SignOut()
        {
            if (latestOAuthClient == null)
            {
                return;
            }

            // wait for auth to finish
            authWaitEvent.WaitOne();

            lock (sync)
            {
                latestOAuthClient.SignOutCurrentUserAsync().Wait();
                userSignedOutForced = true;
                latestAccessData = null;
                waitingForAccessData = true;
            }

            MainForm.WaitForInstance().UIThreadInvoke(() =>
            {
                using var form = CreateAuthForm();
                form.ShowProviderButtons();
                form.ShowDialog(MainForm.MainFormInstance);
            });
        }

        /// <summary>
        /// Each selection replaces latestOAuthClient, so the refresh timer and SignOut always act
        /// on the most recently chosen provider; the first request forces a token refresh.
        /// </summary>
        private void OnProviderSelected(OAuth2Provider provider)
        {
            latestOAuthClient = new MicrosoftOAuth(provider.ClientId, provider.Tenant, provider.Scopes);
            latestOAuthClient.OnError += OnErrorReceived;
            Task.Run(() => RequestAuthentication(latestOAuthClient, true));
        }

        private OAuthForm CreateAuthForm(bool waitForMainForm = true)
        {
            // getting reference to MainForm in not obvious context switches could block ui
            OAuthForm form = new OAuthForm(providers, OnProviderSelected);
            // AuthFormClosed clears visibleAuthForm again and handles a shutdown request from the
            // form.
            form.FormClosed += AuthFormClosed;
            visibleAuthForm = form;
            return form;
        }

        /// <summary>
        /// Tries each API resource connection in turn, with up to three attempts each:
        /// WebServiceException and TimeoutException retry the same connection, and any other
        /// exception moves on to the next one. The first response ends the search even if its
        /// provider list is null. For example, a connection that times out three times is skipped
        /// and the next one's list is returned; with no API connections or all failing, null is
        /// returned.
        /// </summary>
        private IList<OAuth2Provider> LoadAuthConfig()
        {
            foreach (var connCfg in connectionGroupManager.GetAllResourceConfigs().Where(cfg => cfg is ApiResourceConfig).Cast<ApiResourceConfig>())
            {
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        var httpClient = new JsonServiceClient("dummy")
                        {
                            DisableAutoCompression = false,
                        };
                        // The placeholder base URL given to the constructor is replaced here by
                        // the connection's URL.
                        httpClient.SetBaseUri(connCfg.Url);
                        httpClient.SetWindowsAuthentication(connCfg.UseWindowsAuthentication);

                        // send CERBERUS request
                        FetchOAuth2ConfigResponse response = httpClient.Send<FetchOAuth2ConfigResponse>(new FetchOAuth2Config());

                        return response?.Providers;
                    }
                    catch (Exception ex)
                    {
                        if (ex is WebServiceException || ex is TimeoutException) // retry only web service exceptions and timeouts
                            continue;
                        else
                            break; // if exception is thrown, check next connection
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs on a worker or timer thread and blocks on AuthenticateAsync. The success or error
        /// UI is handled before the result is stored. AccessTokenUpdated is raised after failures
        /// too, when AccessToken is then null.
        /// </summary>
        private void RequestAuthentication(MicrosoftOAuth msAuth, bool forceTokenRefresh)
        {
            // Reset first so WaitForAuth callers block until this attempt's result is stored.
            authWaitEvent.Reset();
            
            var authResult = msAuth.AuthenticateAsync(userSignedOutForced, forceTokenRefresh).Result;
            MsAccessData accessData = authResult.AuthenticationResult != null ? new MsAccessData(authResult.AuthenticationResult) : null;
            if (accessData != null)
            {
                OnAccessDataReceived(accessData.AuthenticationResult);
            }
            else
            {
                OnErrorReceived("Authentication Failed", authResult.Error, authResult.Exception);
            }

            lock (sync)
            {
                latestAccessData = accessData;
                waitingForAccessData = false;
                if (accessData != null)
                {
                    userSignedOutForced = false;
                }
            }

            // Set only after the state update so released waiters see the new latestAccessData.
            authWaitEvent.Set();
            AccessTokenUpdated?.Invoke();
        }


        private void AuthFormClosed(object sender, FormClosedEventArgs e)
        {
            // form has been closed
            visibleAuthForm = null;

            // Shutdown happens only when the closed form reports ShutDownApp; a missing main form
            // is skipped and the application still exits.
            if ((sender as OAuthForm)?.ShutDownApp ?? false)
            {
                lock (sync)
                {
                    _exitFlag = true;
                }

                if (MainForm.MainFormInstance != null)
                {
                    MainForm.MainFormInstance.ForceExit = true;
                }

                Application.Exit();
            }
        }

        private void OnAccessDataReceived(AuthenticationResult authResult)
        {
            // update ui
            if (visibleAuthForm != null)
            {
                var form = visibleAuthForm;
                // This runs on a worker thread, so hiding the form is marshalled to the form's own
                // thread.
                form.UIThreadInvoke(() => form.HideFormOnAuthSuccess());
            }
            

            // schedule refresh timer
            refreshTokenTimer?.Dispose();

            // The previous timer is disposed first so only one refresh is pending. Timing example:
            // 3600 seconds left gives a refresh after 3540 seconds, and 100 seconds left gives one
            // after 90; zero or negative values and int.MaxValue schedule nothing.
            int secondsBeforeExpiration = (int)(authResult.ExpiresOn - DateTimeOffset.UtcNow).TotalSeconds;
            if (secondsBeforeExpiration > 0 && secondsBeforeExpiration != int.MaxValue)
            {
                // shorter time to refresh so should be ok
                if (secondsBeforeExpiration > 120)
                {
                    secondsBeforeExpiration -= 60;
                }
                else
                {
                    secondsBeforeExpiration -= 10;
                }
                // With AutoReset off the timer fires once; the next successful authentication
                // schedules the following refresh.
                refreshTokenTimer = new QualaraTimer(secondsBeforeExpiration * 1000, "Refresh access token") {AutoReset = false};
                refreshTokenTimer.Elapsed += RefreshTokenTimerElapsed;
                refreshTokenTimer.Start();
            }
        }

        /// <summary>
        /// Also subscribed to MicrosoftOAuth.OnError, so sign-out failures arrive here. An MSAL
        /// error code containing authentication_canceled is shown with a fixed title and no detail.
        /// </summary>
        private void OnErrorReceived(string error, string errorText, [CanBeNull] Exception ex)
        {
            if (ex is MsalException msalEx && msalEx.ErrorCode.Contains("authentication_canceled"))
            {
                error = "Authentication is cancelled";
                errorText = "";
            }

            if (visibleAuthForm != null)
            {
                visibleAuthForm.UIThreadInvoke(() => { visibleAuthForm.ShowError(error, errorText); });
            }
            else
            {
                MainForm.WaitForInstance().UIThreadInvoke(() =>
                {
                    using var form = CreateAuthForm();
                    form.ShowError(error, errorText);
                    form.ShowDialog(MainForm.MainFormInstance);
                });
            }
        }

        /// <summary>
        /// Re-authenticates on the timer's thread with a forced refresh, using the client of the
        /// last selected provider.
        /// </summary>
        private void RefreshTokenTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (latestOAuthClient != null)
            {
                RequestAuthentication(latestOAuthClient, true);
            }
        }

        protected delegate void OnErrorDelegate(string error, string errorDescription, [CanBeNull] Exception exception);

        public delegate void RequestAccessTokenDelegate(OAuth2Provider provider);

        private class MsAccessData
        {
            public AuthenticationResult AuthenticationResult { get; }
            
            public MsAccessData(AuthenticationResult authResult)
            {
                AuthenticationResult = authResult;
            }
        }

        /// <summary>
        /// Wraps the MSAL public client application built from one provider's client id, tenant and
        /// scopes.
        /// </summary>
        protected class MicrosoftOAuth
        {
            private readonly string[] scopes;
            private readonly IPublicClientApplication clientApp;

            public event OnErrorDelegate OnError;
        
            public MicrosoftOAuth(string clientId, string aTenant = null, string scopesSpaceSeparated = null)
            {
                // Scopes are split on spaces, so "a b" gives two scopes and a null string gives
                // none. An empty or null tenant uses the "common" authority in the Azure public
                // cloud, with authority validation on.
                string[] scopesArray = scopesSpaceSeparated?.Split(new[] {' '});
                scopes = scopesArray ?? new string[0];
                string tenant = string.IsNullOrEmpty(aTenant) ? "common" : aTenant;

                clientApp = PublicClientApplicationBuilder
                    .Create(clientId)
                    .WithAuthority(AzureCloudInstance.AzurePublic,
                        tenant,
                        true)
                    .WithDefaultRedirectUri()
                    .Build();
            }
            
            /// <summary>
            /// Tries the silent request first, forcing a refresh when either flag is set. On
            /// MsalUiRequiredException it falls back to an interactive request for the same
            /// account, with an account-selection prompt only when forceSelectAccount is set. Any
            /// other failure, including one from the interactive call, is returned in Error and
            /// Exception. The account lookup runs outside the try, so its exceptions reach the
            /// caller.
            /// </summary>
            public async Task<AuthResult> AuthenticateAsync(bool forceSelectAccount, bool forceTokenRefresh)
            {
                AuthResult result = new AuthResult();
                var user = await GetCurrentUserAsync();

                try
                {
                    try
                    {
                        // It automatically checks the token cache to see if there is a token available for the set of scopes specified in the request. 
                        //    This token call can fail if:
                        //    - There are no tokens available that satisfy the requested credential requirements.
                        //    - A silent token acquisition is attempted and an interaction is required. In this case, an MsalUiRequiredException is thrown.
                        // https://docs.microsoft.com/en-us/azure/active-directory/develop/scenario-desktop-acquire-token
                        var silentAuth = clientApp.AcquireTokenSilent(scopes, user)
                            .WithForceRefresh(forceSelectAccount || forceTokenRefresh);
                        
                        result.AuthenticationResult = await silentAuth.ExecuteAsync();

                    }
                    catch (MsalUiRequiredException ex)
                    {
                        // Alternatively, the request can be made explicitly interactive, in which case will always show a prompt. 
                        // ...However, the user may still not have to enter credentials! 
                        // This other method may be preferable as the bulk of your requests can be non-interactive and only those that truly require it 
                        // (eg. a refresh token expires, you have received a call informing you of a Conditional Access claim) can be made interactive.
                        var interactiveAuth = clientApp.AcquireTokenInteractive(scopes)
                            .WithAccount(user)
                            .WithPrompt(forceSelectAccount ? Prompt.SelectAccount : Prompt.NoPrompt);

                        result.AuthenticationResult = await interactiveAuth.ExecuteAsync();
                    }
                }
                catch (Exception ex)
                {
                    result.Error = "Failure reason:" + Environment.NewLine + ex.Message;
                    result.Exception = ex;
                }

                return result;
            }

            public async Task<IAccount> GetCurrentUserAsync()
            {
                // We only support a single concurrent account
                var accounts = await clientApp.GetAccountsAsync();
                // Returns the first cached account, or null when none is cached.
                return accounts.FirstOrDefault();
            }

            /// <summary>
            /// Returns true when no account is cached or removal succeeds; an MsalException is
            /// raised through OnError and gives false.
            /// </summary>
            public async Task<bool> SignOutCurrentUserAsync()
            {
                var carrentUser = await GetCurrentUserAsync();
                if (carrentUser != null)
                {
                    try
                    {
                        await clientApp.RemoveAsync(carrentUser);
                    }
                    catch (MsalException ex)
                    {
                        OnError?.Invoke(error: "Error signing-out user", errorDescription: ex.Message, exception: ex);
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// After a success AuthenticationResult is set; after a caught failure Error and
            /// Exception are set instead.
            /// </summary>
            public class AuthResult
            {
                public AuthenticationResult AuthenticationResult { get; set; }
                public string Error { get; set; }
                public Exception Exception { get; set; }
            }
        }
    }

}
