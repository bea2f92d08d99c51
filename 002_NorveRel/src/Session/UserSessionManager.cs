/*
 * Keeps one shared UserSession behind a lock and replaces it with a new object each time it
 * changes, so callers get a stable snapshot from GetUserSession. AcquireSession reads the current
 * license, then either creates a server session through SessionDao or refreshes the existing one
 * with a keep-alive that is spaced out by time. It runs under a timeout and turns a timeout or
 * failure into a session whose status is Timeout or Error. Each result is added to the front of
 * the status history. Logout releases the session, UpdateLicense chains logout, save and acquire,
 * the Async variants run the same work on SystemQueue, and CreateLicenseFormState turns the stored
 * status into the texts the license form shows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using JetBrains.Annotations;

namespace NorveRel.Session
{
  /// <summary>
  /// Class that manages and holds the user's session (including persisting the license state).
  /// 
  /// This will maintain the one and only session and does all the work related to it. Any class that needs session info will use a <see cref="IUserSessionFactory"/> that is shared by other classes within the app. This way
  /// the app only creates one session manager and persists it so that all parts of the app are using the same session. Any time a component needs a session or
  /// license status information it should check the same <see cref="IUserSessionFactory"/> that is shared.
  /// </summary>
  public class UserSessionManager : IUserSessionFactory, IDisposable
  {
    /// <summary>
    /// Upper limit in milliseconds for the ReleaseSession call made during Logout.
    /// </summary>
    public static readonly int LOGOUT_TIMEOUT_MILLIS = 10 * 1000;
    public const int ACQUIRE_SESSION_TIMEOUT_MILLIS = 30 * 1000;
    /// <summary>
    /// This token stays in the prompt strings as literal text; nothing in this class replaces it
    /// with the button caption.
    /// </summary>
    public static readonly string PROMPT_TEXT_ACTION_BUTTON_TEXT_PLACEHOLDER = "{ActionButtonText}";

    public static readonly string NO_VALID_LICENSE_TITLE = "No Valid License";
    public static readonly string NO_VALID_LICENSE_PROMPT = "No valid license found, please contact the Garvanor team.";

    public static readonly string LICENSE_EXPIRED_TITLE_TEXT = "License Expired";
    public static readonly string LICENSE_EXPIRED_PROMPT_TEXT = "Your license has expired. Please contact the Garvanor team.";

    public static readonly string LICENSE_DENIED_TITLE_TEXT = "Open Seats Exhausted";
    public static readonly string LICENSE_DENIED_PROMPT_TEXT = "All of the available license seats are in use. Please click the \"" + PROMPT_TEXT_ACTION_BUTTON_TEXT_PLACEHOLDER + "\" button to check if a seat has opened up.";

    public static readonly string TIMEOUT_ERROR_TITLE_TEXT = "Error Connecting to License Server";
    /// <summary>
    /// The interpolation inserts the placeholder constant itself, so the resulting prompt still
    /// contains the literal "{ActionButtonText}" token.
    /// </summary>
    public static readonly string TIMEOUT_PROMPT_TEXT = $"Unable to communicate with the license server. Please click the \"{PROMPT_TEXT_ACTION_BUTTON_TEXT_PLACEHOLDER}\" button to try again.";

    public static readonly string ERROR_TITLE_TEXT = "Error Validating User Session";
    public static readonly string ERROR_PROMPT_TEXT = $"An error occurred while acquiring a session. Click the red link below to see more details. Click the \"{PROMPT_TEXT_ACTION_BUTTON_TEXT_PLACEHOLDER}\" button to try to acquire a session again.";

    public static readonly string TRY_AGAIN_ACTION_BUTTON_TEXT = "Try Again";

    public static readonly string UNEXPECTED_LICENSE_ISSUE_TITLE = "Unexpected License Issue";
    public static readonly string UNEXPECTED_LICENSE_ISSUE_PROMPT = "Please contact the garvanor team to get this resolved.";

    public static readonly string UNSUPPORTED_LICENSE_TYPE_TITLE = "Unsupported License Type";
    public static readonly string UNSUPPORTED_LICENSE_TYPE_PROMPT = "The type of license you are using is no longer supported. Please contact the Garvanor team.";

    public static readonly string UNSUPPORTED_DB_SCHEMA_TITLE_TEXT = "License Type Not Support by Database";
    public static readonly string UNSUPPORTED_DB_SCHEMA_PROMPT_TEXT = "Your license type is not supported by the database in the back end. Please contact the Garvanor team.";

    /// <summary>
    /// Guards userSession and lastKeepAliveCheck. Methods copy them out under the lock and do slow
    /// server work outside it.
    /// </summary>
    private readonly object SyncRoot = new object();
    private volatile UserSession userSession;
    private readonly int AcquireSessionTimeoutMillis;
    protected DateTime lastKeepAliveCheck;
    private readonly TimeSpan minimumTimespanBetweenKeepAlives;

    public UserSessionManager(string executableVersion = null,
      int acquireSessionTimeoutMillis = ACQUIRE_SESSION_TIMEOUT_MILLIS)
    {
      ExecutableVersion = executableVersion ?? string.Empty;
      AcquireSessionTimeoutMillis = acquireSessionTimeoutMillis;
      // Keep-alives are spaced at one third of the acquire timeout. The default 30000 ms gives
      // 10000 ms; a zero or negative timeout gives a minimum gap of 0.
      int minMillisBetweenKeepAlives = AcquireSessionTimeoutMillis > 0 ? AcquireSessionTimeoutMillis / 3 : 0;
      minimumTimespanBetweenKeepAlives = new TimeSpan(0, 0, 0, 0, minMillisBetweenKeepAlives);
    }

    public ITaskQueue SystemQueue { get; set; }

    public ISessionDao SessionDao { get; set; }

    public CrsLicenseManager LicenseManager { get; set; }

    public IEnvironmentVariableRetriever EnvironmentVariableRetriever { get; set; }

    public IClock Clock { get; set; }

    /// <summary>
    /// The version of the Executable for the application that is accessing the session
    /// </summary>
    public string ExecutableVersion { get; private set; }

    protected void SetUserSession(UserSession us)
    {
      lock (SyncRoot)
      {
        userSession = us;
      }
    }

    protected void SetLastKeepAliveCheck(DateTime lastKeepAliveCheck)
    {
      lock (SyncRoot)
      {
        this.lastKeepAliveCheck = lastKeepAliveCheck;
      }
    }

    public DateTime LastKeepAliveCheck
    {
      get
      {
        lock (SyncRoot)
        {
          return lastKeepAliveCheck;
        }
      }
    }

    /// <summary>
    /// Performs a log out of the current session. This should only be called when the app is being closed.
    /// </summary>
    public void Logout()
    {
      // Takes a snapshot so that the server call below runs without holding the lock.
      UserSession us;
      lock (SyncRoot)
      {
        us = userSession;
      }

      // no session started in the first place
      if ((us == null) || !us.SessionId.IsValid)
        return;

      // Permanent licenses hold no server seat, so only other types, or a missing license, call
      // ReleaseSession.
      if ((us.LicenseInfo == null) || (us.LicenseInfo.LicenseType != LicenseInfo.EnumLicenseType.Permanent))
      {
        try
        {
          var task = new Func<bool>(() => SessionDao.ReleaseSession(us.SessionId));
          // Failures and timeouts are logged and stored on the session's Exception instead of
          // being rethrown, so the reset below still happens.
          task.ExecuteWithTimeout(LOGOUT_TIMEOUT_MILLIS);
        }
        catch (TimeoutException te)
        {
          SessionLogger.LogError($"Exception while logging out: {te.FullMessage()}", te);
          us.LicenseSession.Exception = te;
        }
        catch (Exception ex)
        {
          SessionLogger.LogError($"Exception while logging out: {ex.FullMessage()}", ex);
          us.LicenseSession.Exception = ex;
        }
      }

      // This changes the LicenseSession object in place, so anyone still holding the previous
      // UserSession sees the cleared id and status too.
      us.LicenseSession.LicenseStatus = LicenseStatus.Unknown;
      us.LicenseSession.SessionId = NumId.INVALID_ID;
      us.LicenseSession.StartTime = DateTime.MinValue;

      lock (SyncRoot)
      {
        // The id is now invalid, so the next AcquireSession creates a new server session.
        // StatusHistory returns a copy, so the history is carried over unchanged.
        userSession = new UserSession(us.LicenseInfo, us.LicenseSession, us.StatusHistory);
      }
    }

    public void UpdateLicense([CanBeNull] LicenseInfo license)
    {
      // Order matters: the old seat is released before the new license is saved, and a null
      // license saves an empty string. Because Logout invalidated the id, AcquireSession then goes
      // down the create-session path.
      Logout();
      LicenseManager.SaveLicense((license != null) ? license.ExportEncoded(true) : string.Empty);
      AcquireSession(true);
    }

    public void UpdateLicenseAsync([CanBeNull] LicenseInfo license,
      [CanBeNull] Action<LicenseInfo, ProgressInfo> progressHandler = null,
      [CanBeNull] Action<LicenseInfo, UserSession> completeHandler = null,
      [CanBeNull] Action<LicenseInfo, Exception> errorHandler = null,
      [CanBeNull] ISynchronizeInvoke syncContext = null)
    {
      // The queued work runs UpdateLicense and hands the session that results to completeHandler.
      // The lambda uses its first argument, so the license must be passed in as the task argument.
      var wti = new WorkTaskInfo<LicenseInfo, UserSession>(
        (licInfo, taskStatus) => {
          UpdateLicense(licInfo);
          return GetUserSession();
        },
        progressHandler, completeHandler, errorHandler, syncContext, true);
      SystemQueue.EnqueueTask(wti, license, true);
    }

    /// <summary>
    /// Get the current session
    /// </summary>
    public UserSession GetUserSession()
    {
      lock (SyncRoot)
      {
        return userSession;
      }
    }

    /// <summary>
    /// Cancels every queued task whose argument is a LicenseToken, because the predicate accepts
    /// all of them.
    /// </summary>
    public void Dispose() => SystemQueue.CancelByArgs<LicenseToken>(t => true);

    public LicenseToken CreateNewSessionToken([CanBeNull] LicenseInfo licenseInfo, string executableVersion)
    {
      string userName = string.Format(@"{0}\{1}", Environment.UserDomainName, Environment.UserName);

      if (licenseInfo?.LicenseType == LicenseInfo.EnumLicenseType.Demo)
      {
        userName = userName.GetMD5();
      }

      var environmentVariables = EnvironmentVariableRetriever.RetrieveEnvironmentVariables(executableVersion);
      string licenseSignature = null;
      string userLicense = null;

      // Without a license the token carries null for both the signature and the encoded license.
      if (licenseInfo != null)
      {
        licenseSignature = licenseInfo.Signature;
        userLicense = licenseInfo.ExportEncoded(true);
      }

      // The token starts with an empty LicenseSession, and CreateSession's result becomes the
      // session.
      return new LicenseToken
      {
        UserName = userName,
        EnvironmentVars = environmentVariables,
        LicenseSession = new LicenseSession(),
        LicenseSignature = licenseSignature,
        UserLicense = userLicense
      };
    }

    /// <summary>
    /// The base class always returns false; subclasses may override this.
    /// </summary>
    public virtual bool IsLicenseDataCompatibleWithConnection() => false;

    /// <summary>
    /// Needs session.LicenseInfo to be non-null. The token shares the session's LicenseSession
    /// object rather than copying it, and it carries no user name or environment variables.
    /// </summary>
    public LicenseToken ConvertToToken(UserSession session)
    {
      return new LicenseToken {
        LicenseSignature = session.LicenseInfo.Signature,
        UserLicense = session.LicenseInfo.ExportEncoded(true),
        LicenseSession = session.LicenseSession
      };
    }

    public void AcquireSession(bool force = false)
    {
      UserSession us; 
      DateTime lastKeepAlive;
      lock (SyncRoot)
      {
        us = userSession;
        lastKeepAlive = lastKeepAliveCheck;
      }

      // StatusHistory is a copy, so inserting into it below never changes the session that was
      // read here.
      var history = us?.StatusHistory ?? new List<LicenseStatusHistory>();

      // Read once and stored in the new session whatever the outcome, including failure.
      LicenseInfo licenseInfo = LicenseManager.CurrentLicense;

      LicenseSession ls;
      // Everything inside runs under AcquireSessionTimeoutMillis. A timeout or exception becomes a
      // replacement session that keeps the old id, so the next call does a keep-alive rather than
      // creating another session.
      try
      {
        ls = (new Func<LicenseSession>(() => {
          
          // With no session or an invalid id, a new session is created, and license expiry is not
          // checked on this path.
          if (us == null || !us.SessionId.IsValid)
          {
            var sessionToken = CreateNewSessionToken(licenseInfo, ExecutableVersion);
            return SessionDao.CreateSession(sessionToken);
          }

          LicenseStatus status;
          string errorMessage = null;
          string errorStackTrace = null;
          // An expired license never contacts the server; the status is set to LicenseExpired
          // locally.
          if (!LicenseInfo.IsLicenseExpired(licenseInfo, Clock)) 
          {
            // Only types other than Permanent and Demo send keep-alives, and only when forced or
            // when the minimum gap has passed. For example, with a 10 s gap and a call made 4 s
            // after the last check, the old status is reused.
            if (licenseInfo.LicenseType != LicenseInfo.EnumLicenseType.Permanent &&
                licenseInfo.LicenseType != LicenseInfo.EnumLicenseType.Demo &&
                (force || Clock.UtcNow.Subtract(lastKeepAlive) >= minimumTimespanBetweenKeepAlives))
            {
              KeepAliveResult result = SessionDao.KeepAlive(ConvertToToken(us));
              status = result.LicenseStatus;
              errorMessage = result.ErrorMessage;
              errorStackTrace = result.ErrorStackTrace;
              // This local value is written back to lastKeepAliveCheck together with the new
              // session at the end of the method.
              lastKeepAlive = Clock.UtcNow;
            }
            else
            {
              status = us.LicenseStatus;
            }
          }
          else
          {
            status = LicenseStatus.LicenseExpired;
          }

          // Cloning leaves the previous session untouched. When no keep-alive ran, the error
          // fields are cleared to null.
          var licSession = (LicenseSession)us.LicenseSession.Clone();
          licSession.LicenseStatus = status;
          licSession.ErrorMessage=errorMessage;
          licSession.ErrorStackTrace=errorStackTrace;

          return licSession;

        }))
          .ExecuteWithTimeout(AcquireSessionTimeoutMillis);
      }
      catch (TimeoutException te)
      {
        SessionLogger.LogError($"TimoutException while trying to acquire session: {te.FullMessage()}", te);

        // A timeout records the current time as StartTime and keeps the previous id, or INVALID_ID
        // when there was no session.
        ls = new LicenseSession
        {
          LicenseStatus = LicenseStatus.Timeout,
          SessionId = us?.SessionId ?? NumId.INVALID_ID,
          StartTime = Clock.UtcNow,
          Exception = te
        };
      }
      catch (System.Reflection.TargetInvocationException tex)
      {
        // The wrapper's inner exception is the one that is logged and stored, not the wrapper
        // itself.
        Exception ex = tex.InnerException;
        SessionLogger.LogError($"Exception while trying to acquire session: {ex.FullMessage()}", ex);
        ls = new LicenseSession
        {
          LicenseStatus = LicenseStatus.Error,
          SessionId = us?.SessionId ?? NumId.INVALID_ID,
          StartTime = Clock.UtcNow,
          Exception = ex
        };
      }
      catch (Exception ex)
      {
        SessionLogger.LogError($"Exception while trying to acquire session: {ex.FullMessage()}", ex);
        ls = new LicenseSession
        {
          LicenseStatus = LicenseStatus.Error,
          SessionId = us?.SessionId ?? NumId.INVALID_ID,
          StartTime = Clock.UtcNow,
          Exception = ex
        };
      }

      // If we have a valid license, save it so the user will not get prompted on the next run
      if (licenseInfo != null)
      {
        // A Permanent license is always remembered. Other types are remembered when the server
        // answered Valid or Denied, since a denial still means the server accepted the license.
        if (licenseInfo.LicenseType == LicenseInfo.EnumLicenseType.Permanent
            || ls.LicenseStatus == LicenseStatus.Valid
            || ls.LicenseStatus == LicenseStatus.Denied)
        {
          LicenseManager.SetLastWorkingLicense(licenseInfo);
        }
      }

      // Newest entry goes first. UserSession.IsValid scans from the front for the latest status
      // that is not Error or Timeout, so the order matters.
      history.Insert(0, new LicenseStatusHistory(ls.LicenseStatus, ls.StartTime));
      lock (SyncRoot)
      {
        // The session and the keep-alive time are replaced together under one lock, so readers
        // never see one updated without the other.
        userSession = new UserSession(licenseInfo, ls, history);
        lastKeepAliveCheck = lastKeepAlive;
      }
    }

    public void AcquireSessionAsync(
      bool force = false,
      LicenseInfo licenseInfo = null,
      Action<LicenseInfo, ProgressInfo> progressHandler = null,
      [CanBeNull] Action<LicenseInfo, UserSession> completeHandler = null,
      [CanBeNull] Action<LicenseInfo, Exception> errorHandler = null,
      [CanBeNull] ISynchronizeInvoke syncContext = null)
    {
      // The lambda ignores its parameters and calls AcquireSession with the force value captured
      // here, then returns the stored session.
      var wti = new WorkTaskInfo<
        LicenseInfo, UserSession>(
        (licInfo, uSession) => {
          AcquireSession(@force);
          return GetUserSession();
        },
        progressHandler,
        completeHandler,
        errorHandler,
        syncContext,
        true);

      // A null license falls back to the current one. It is only the task argument that the
      // handlers receive and does not affect which license is acquired.
      if (licenseInfo == null)
        licenseInfo = LicenseManager.CurrentLicense;

      SystemQueue.EnqueueTask(wti, licenseInfo, true);
    }

    public LicenseFormState CreateLicenseFormState()
    {
      string promptText;
      string title;
      bool isActionButtonVisible = false;
      string actionButtonText = string.Empty;
      UserSession us;

      // Get a reference to the current UserSession
      lock (SyncRoot)
      {
        // A session must already have been set before this is called, because us is dereferenced
        // without a null check.
        us = userSession;
      }

      IList<IErrorMessage> errorMessages = null;

      // A server error message becomes a single error entry for the form. The session's Exception
      // is cleared on the shared LicenseSession object.
      if (!string.IsNullOrEmpty(us.LicenseSession.ErrorMessage))
      {
        errorMessages = new List<IErrorMessage> {
          new SimpleErrorMessage(
            us.LicenseSession.ErrorMessage,
            us.LicenseSession.ErrorStackTrace,
            ErrorSeverity.Error)
        };

        us.LicenseSession.Exception = null;
      }

      // If there is no license, we cannot acquire a session.
      if (us.LicenseInfo == null)
      {
        // When the license file is absent, its path is added to the prompt so the user can check
        // the location and its permissions.
        string licFilePath = DeploymentUtil.GetDeploymentFilePath("garvanor.lic", false, true);
        string licensePrompt = NO_VALID_LICENSE_PROMPT;
        if (!File.Exists(licFilePath))
        {
          licensePrompt += $"{Environment.NewLine}{Environment.NewLine}Check the following file path and its permissions. {Environment.NewLine}'{licFilePath}'";
        }

        return new LicenseFormState(
          NO_VALID_LICENSE_TITLE,
          licensePrompt,
          false,
          string.Empty,
          errorMessages
        );
      }

      // Only Denied, Timeout and Error show the Try Again button. Every other status, Valid and
      // Unknown included, falls through to a form with no button.
      switch (us.LicenseStatus)
      {
        case LicenseStatus.Denied:
          {
            title = LICENSE_DENIED_TITLE_TEXT;
            promptText = LICENSE_DENIED_PROMPT_TEXT;
            isActionButtonVisible = true;
            actionButtonText = TRY_AGAIN_ACTION_BUTTON_TEXT;
            break;
          }
        case LicenseStatus.Timeout:
          {
            title = TIMEOUT_ERROR_TITLE_TEXT;
            promptText = TIMEOUT_PROMPT_TEXT;
            isActionButtonVisible = true;
            actionButtonText = TRY_AGAIN_ACTION_BUTTON_TEXT;
            break;
          }
        case LicenseStatus.Error:
          {
            title = ERROR_TITLE_TEXT;
            promptText = ERROR_PROMPT_TEXT;
            isActionButtonVisible = true;
            actionButtonText = TRY_AGAIN_ACTION_BUTTON_TEXT;
            break;
          }

        case LicenseStatus.UnsupportedDatabaseSchema:
          {
            title = UNSUPPORTED_DB_SCHEMA_TITLE_TEXT;
            promptText = UNSUPPORTED_DB_SCHEMA_PROMPT_TEXT;
            actionButtonText = string.Empty;
            break;
          }

        case LicenseStatus.SubscriptionLicenseExpired:
        case LicenseStatus.Unregistered:
        case LicenseStatus.UnauthorizedProduct:
        case LicenseStatus.NoLicenseExists:
        case LicenseStatus.LicenseInvalid:
          {
            title = NO_VALID_LICENSE_TITLE;
            promptText = NO_VALID_LICENSE_PROMPT;
            break;
          }

        case LicenseStatus.LicenseExpired:
          {
            title = LICENSE_EXPIRED_TITLE_TEXT;
            promptText = LICENSE_EXPIRED_PROMPT_TEXT;
            break;
          }

        default:
          {
            title = UNEXPECTED_LICENSE_ISSUE_TITLE;
            promptText = UNEXPECTED_LICENSE_ISSUE_PROMPT;
            break;
          }
      }

      return new LicenseFormState(title, promptText, isActionButtonVisible, actionButtonText, errorMessages);
    }

    public const int MAX_EVENT_TEXT = 100;
  }

  /// <summary>
  /// Immutable bundle of everything the license form displays: the title, the prompt, whether the
  /// action button shows, its caption, and any error entries.
  /// </summary>
  public struct LicenseFormState
  {
    public readonly string Title;
    public readonly string PromptText;
    public readonly bool IsActionButtonVisible;
    public readonly string ActionButtonText;
    public readonly IList<IErrorMessage> ErrorMessages;

    public LicenseFormState(string title, string promptText, bool isActionButtonVisible, string actionButtonText, IList<IErrorMessage> errorMessages)
    {
      Title = title;
      PromptText = promptText;
      IsActionButtonVisible = isActionButtonVisible;
      ActionButtonText = actionButtonText;
      ErrorMessages = errorMessages;
    }
  }
}
