/*
 * Declares the authentication contracts: a user record and a resolver that finds users by name, by
 * name and secret, or creates them. It also declares a disposable client that exposes an access
 * token, a change event, a timed wait for authentication and sign-out. The same file defines
 * several internal enums whose numeric values are given explicitly.
 */
using System;

namespace EvtaTo.Auth
{
    /// <summary>
    /// Raised through IAuthClient.AccessTokenUpdated; it carries no arguments, so handlers read the
    /// new token from AccessToken.
    /// </summary>
    public delegate void AuthAccessTokenUpdated();

    internal enum UiChoice
    {
        All = 1,
        NoUI = 2,
        NoBad = 3,
        NoGood = 4
    }

    internal enum UnionChoice
    {
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Cert = 5
    }

    /// <summary>
    /// Values are written out, so each member keeps its exact number even if members are reordered.
    /// </summary>
    internal enum RevocationCheckFlags
    {
        None = 0x00000000,
        WholeChain = 0x00000001,
    }

    internal enum StateAction
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004,
    }

    /// <summary>
    /// Each member is a distinct single bit, so members can be combined with bitwise OR.
    /// </summary>
    internal enum TrustProviderFlags
    {
        UseIE4Trust = 0x00000001,
        NoIE4Chain = 0x00000002,
        NoPolicyUsage = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RecovationCheckChainExcludeRoot = 0x00000080,
        Safer = 0x00000100,
        HashOnly = 0x00000200,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800
    }

    internal enum UIContext
    {
        Execute = 0,
        Install = 1
    }

    /// <summary>
    /// No explicit values are given, so HGlobal is 0 and CoTaskMem is 1.
    /// </summary>
    enum AllocMethod { HGlobal, CoTaskMem };

    public interface IApiUser
    {
        string Name { get; set; }
        string Secret { get; set; }
        bool IsEnabled { get; set; }
    }

    public interface IUserResolver
    {
        bool HaveAnyUsers();
        IApiUser GetApiUser(string username);
        IApiUser GetApiUser(string username, string secret);
        IApiUser GetOrCreateApiUser(string username, string secret);
    }

    public interface IAuthClient : IDisposable
    {
        bool Enabled { get; }
        string AccessToken { get; }

        event AuthAccessTokenUpdated AccessTokenUpdated;

        /// <summary>
        /// The wait is bounded by a timeout in milliseconds, and the result is reported as a bool.
        /// </summary>
        bool WaitForAuth(int millisecondsTimeout);

        bool ExitFlag { get; }

        void Init();

        void OnAuthFailed(string errorMessage);

        string GetCurrentUser();

        void SignOut();
    }
}
