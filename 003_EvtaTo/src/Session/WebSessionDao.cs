/*
 * Client-side license session handling: login, keep-alive and logout all go through one
 * ManageLicenseSession request with different commands, and log batches are saved separately.
 * CreateRequest copies the license data and the current session state out of a LicenseToken.
 */
using NorveRel.Session;
using Qualara.Db;

namespace EvtaTo.Session
{
    public class WebSessionDao : QualaraWebDao, ISessionDao
    {
        public bool LogBatch(NumId sessionId, System.Collections.Generic.IList<ILogItem> batch)
        {
            var request = new SaveLogBatch
            {
                SessionId = sessionId,
                Batch = batch
            };
            var response = Send<SaveLogBatchResponse, SaveLogBatch>(request);
            // The server's Success flag is returned as is.
            return response.Success;
        }

        public LicenseSession CreateSession(LicenseToken token)
        {
            // Returns whatever session the server sends back, which may be null.
            return Send<ManageLicenseSessionResponse, ManageLicenseSession>(CreateRequest(CrsSessionCommand.Login, token)).Session;
        }

        public KeepAliveResult KeepAlive(LicenseToken token)
        {
            var response = Send<ManageLicenseSessionResponse, ManageLicenseSession>(CreateRequest(CrsSessionCommand.KeepAlive, token));
            var session = response.Session;
            // A reply without a session is reported as LicenseStatus.Error with no message or
            // stack trace.
            return session != null
                ? new KeepAliveResult(session.LicenseStatus, session.ErrorMessage, session.ErrorStackTrace)
                : new KeepAliveResult(LicenseStatus.Error, null, null);
        }

        public bool ReleaseSession(NumId sessionId)
        {
            var request = new ManageLicenseSession
            {
                Command = CrsSessionCommand.Logout,
                SessionId = sessionId
            };
            var responce = Send<ManageLicenseSessionResponse, ManageLicenseSession>(request);
            // Logout counts as successful when the server returns no session.
            return responce.Session == null;
        }

        /// <summary>
        /// token.LicenseSession must not be null, or reading SessionId throws. An empty or null
        /// UserLicense is sent as null, and otherwise it is sent as a char array.
        /// </summary>
        private static ManageLicenseSession CreateRequest(CrsSessionCommand command, LicenseToken token)
        {
            return new ManageLicenseSession
            {
                LicenseSignature = token.LicenseSignature,
                Command = command,
                EnvironmentVars = token.EnvironmentVars,
                UserLicense = !string.IsNullOrEmpty(token.UserLicense) ? token.UserLicense.ToCharArray() : null,
                UserName = token.UserName,
                SessionId = token.LicenseSession.SessionId,
                WorkingStatus = token.LicenseSession.LicenseStatus
            };
        }
    }
}
