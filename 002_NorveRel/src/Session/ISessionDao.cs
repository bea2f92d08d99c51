/*
 * Session data access: creates a session from a license token, keeps it alive, releases it by id,
 * and logs batches of items against a session id. LicenseStatus lists the license states.
 */
using Qualara.Db;
using System;
using System.Collections.Generic;
using NorveRel.Common;

namespace NorveRel.Session
{
    public interface ISessionDao: IDao
    {
        bool LogBatch(NumId sessionId, IList<ILogItem> batch);

        LicenseSession CreateSession(LicenseToken token);
        KeepAliveResult KeepAlive(LicenseToken token);
        bool ReleaseSession(NumId sessionId);
    }
    public enum LicenseStatus
    {
        Unknown,
        Valid,
        Timeout,
        Denied,
        Error,
        /// <summary>
        /// SessionExpired is still present but marked Obsolete. The members take implicit values
        /// from 0, so SessionExpired is 5, and removing it would shift every later value by one.
        /// </summary>
        [Obsolete] SessionExpired,
        SubscriptionLicenseExpired,
        Unregistered,
        UnauthorizedProduct,
        UnsupportedDatabaseSchema,
        NoLicenseExists,
        LicenseInvalid,
        LicenseExpired
    }
}
