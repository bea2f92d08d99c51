/*
 * Records license-checked user sessions in the user_session table and writes per-session
 * environment variables, events, exceptions and performance items. CreateSession parses the
 * token's license and, for a valid license, inserts a session row in one transaction. For
 * concurrent licenses, it first nulls stale expiration times and counts the remaining active rows
 * against the license count. KeepAlive refreshes a concurrent session's expiration_time, and
 * ReleaseSession nulls it; a non-null expiration_time is what marks a session as active. Whether
 * the expiration_time column exists is probed once, lazily, and an old schema makes keep-alive and
 * release succeed without touching the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using Qualara;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using JetBrains.Annotations;

namespace NorveRel.Session
{
	public class CrsDbSessionDao : CrsDbDao, ISessionDao
	{
		/// <summary>
		/// Supplies session start times, keep-alive timestamps and the license expiry check; the
		/// constructor fixes it to the system clock.
		/// </summary>
		private readonly IClock clock;
		/// <summary>
		/// Cached result of the schema probe in _Init; it is only meaningful once isInit is true.
		/// </summary>
		private bool isOld;
		private bool isInit;

		/// <summary>
		/// True when the probe query on user_session.expiration_time failed; reading it triggers
		/// the probe on first use.
		/// </summary>
		private bool IsOldDatabaseSchema
		{
			get { return _Init(); }
		}

		/// <summary>
		/// Per-instance lock that only guards the one-time schema probe.
		/// </summary>
		private readonly object SyncRoot = new object();

		public CrsDbSessionDao()
		{
			clock = new SystemClock();
		}

		/// <summary>
		/// Double-checked initialisation: the fast path returns the cached flag, and the locked
		/// path runs the probe at most once. Any exception from opening the connection or running
		/// the query marks the schema as old, so a connection failure at that moment is treated the
		/// same as a missing column.
		/// </summary>
		private bool _Init()
		{
			if (isInit)
			{
				return isOld;
			}
			lock (SyncRoot)
			{
				if (isInit)
				{
					return isOld;
				}

				try
				{
					using (IQualaraDbConnection conn = OpenConnection(false))
					using (QualaraResultSet rs = QualaraDbHelper.SelectB(conn.Db, "select count(expiration_time) from user_session where expiration_time is not null"))
					{
						// The count value is never read; only whether the query and its first row
						// succeed matters.
						rs.NextRow();
					}
				}
				catch (Exception)
				{
					isOld = true;
				}
				// Set after the try/catch, so a failed probe is cached as well and never retried
				// for this instance.
				isInit = true;
			}
			return isOld;
		}

		/// <summary>
		/// Works in two phases: license evaluation plus the session insert in one transaction, then
		/// a separate best-effort insert of environment variables. Callers must check LicenseStatus
		/// and not only SessionId, because a denied concurrent request still gets a valid id.
		/// </summary>
		public LicenseSession CreateSession(LicenseToken token)
		{
			// Cutoff fifteen minutes before now; concurrent sessions not refreshed since then are
			// treated as stale and freed.
			var activeExpiration = GetExpiredTime();
			// Stays DateTime.MinValue when the license is not valid or the connection fails before
			// the clock is read.
			var currentTime = DateTime.MinValue;
			NumId sessionId = NumId.INVALID_ID;
			var licenseStatus = LicenseStatus.Valid;
			Exception exception = null;
			LicenseInfo license;

			// Decides the status before any database work: an empty license gives NoLicenseExists,
			// an invalid one gives LicenseInvalid with a blank LicenseInfo, and an expired one
			// gives LicenseExpired. Only Valid reaches the database; every other status returns
			// INVALID_ID with no row written.
			if (!String.IsNullOrEmpty(token.UserLicense))
			{
				license = LicenseInfo.ParseLicense(token.UserLicense);
				if (!license.IsValid())
				{
					licenseStatus = LicenseStatus.LicenseInvalid;
					license = new LicenseInfo();
				}
				else if (LicenseInfo.IsLicenseExpired(license, clock))
				{
					licenseStatus = LicenseStatus.LicenseExpired;
				}
			}
			else
			{
				licenseStatus = LicenseStatus.NoLicenseExists;
				license = new LicenseInfo();
			}

			if (licenseStatus == LicenseStatus.Valid)
			{
				try
				{
					using (IQualaraDbConnection conn = OpenConnection(false))
					{
						conn.Db.BeginTransaction();
						currentTime = clock.UtcNow;
						try
						{
							switch (license.LicenseType)
							{
								case LicenseInfo.EnumLicenseType.Concurrent:
									// Nulls stale expiration times, then requires the active count
									// to be below the license count. For example, with a count of
									// 5 and 5 active rows, 5 < 5 is false, so the request is
									// denied.
									if (licenseStatus == LicenseStatus.Valid && !InvalidateExpiredSessions(conn.Db, license.GetLicenseCount(), activeExpiration, license))
									{
										licenseStatus = LicenseStatus.Denied;
									}

									if (licenseStatus == LicenseStatus.Valid)
									{
										// The expiration time starts equal to the start time, so
										// the row counts as active until KeepAlive refreshes it or
										// it passes the fifteen-minute cutoff.
										sessionId = new NumId(QualaraDbHelper.InsertReturningB(conn.Db, INSERT_SESSION_CONCURRENT_LICENSE, "sessionId", "username", token.UserName, "currentTime", currentTime, "expirationTime", currentTime));
									}
									else
									{
										// The denied row gets a null expiration so it does not
										// take a slot, yet its id is valid. The method therefore
										// continues to the environment variables and returns
										// Denied with that id.
										licenseStatus = LicenseStatus.Denied;
										//still need to insert a record for logging purposes
										sessionId = new NumId(QualaraDbHelper.InsertReturningB(conn.Db, INSERT_SESSION_CONCURRENT_LICENSE, "sessionId", "username", token.UserName, "currentTime", currentTime, "expirationTime", null));
									}
									break;
								// Permanent and Demo sessions are inserted without an expiration
								// time and are never counted against a limit; KeepAlive also
								// returns Valid for them without a database call.
								case LicenseInfo.EnumLicenseType.Permanent:
								case LicenseInfo.EnumLicenseType.Demo:
									sessionId = new NumId(QualaraDbHelper.InsertReturningB(conn.Db, INSERT_SESSION_PERMANENT_LICENSE, "sessionId", "username", token.UserName, "currentTime", currentTime));
									break;
								default:
									// Other license types are stored with the status appended to
									// the username. The status here is always Valid, because this
									// code runs only in the Valid branch, so the name becomes e.g.
									// "user1 (Valid)".
									sessionId = new NumId(QualaraDbHelper.InsertReturningB(conn.Db, INSERT_SESSION_PERMANENT_LICENSE, "sessionId", "username", token.UserName + " (" + licenseStatus + ")", "currentTime", currentTime));
									break;
							}
							// One commit covers the stale-session update, the count and the insert
							// together.
							conn.Db.Commit();
						}
						catch (DbException ex)
						{
							SessionLogger.LogError("Database Exception while trying to create session: " + ex.FullMessage(), ex);
							// A missing table or view maps to UnsupportedDatabaseSchema and is not
							// returned as an exception; every other database error gives Error.
							if (IsUnsupportedDataPlatform(ex))
								licenseStatus = LicenseStatus.UnsupportedDatabaseSchema;
							else
							{
								licenseStatus = LicenseStatus.Error;
								exception = ex;
							}
							// Resetting the id sends the method down the early-return path below,
							// skipping the environment variables.
							sessionId = new NumId(NumId.INVALID_ID);
							conn.Db.Rollback();
						}
						catch (Exception ex)
						{
							SessionLogger.LogError("Unable to create session: " + ex.FullMessage(), ex);
							licenseStatus = LicenseStatus.Error;
							sessionId = new NumId(NumId.INVALID_ID);
							exception = ex;
							conn.Db.Rollback();
						}
					}
				}
				catch (Exception ex)
				{
					SessionLogger.LogError("Unable to create session: " + ex.FullMessage(), ex);
					licenseStatus = LicenseStatus.Error;
					exception = ex;
					sessionId = new NumId(NumId.INVALID_ID);
				}
			}
			// Exception is filled only on this early-return path; the success path never reports
			// one.
			if (!sessionId.IsValid)
			{
				return new LicenseSession
				{
					LicenseStatus = licenseStatus,
					SessionId = sessionId,
					StartTime = currentTime,
					Exception = exception
				};
			}

			// Failures while inserting environment variables are only logged and do not change the
			// returned status or id.
			try
			{
				using (IQualaraDbConnection conn = OpenConnection(false))
				{
					conn.Db.BeginTransaction();
					try
					{
						// A null EnvironmentVars makes the foreach in InsertEnvironmentVars throw,
						// which is caught and logged here.
						InsertEnvironmentVars(sessionId, token.EnvironmentVars);
						conn.Db.Commit();
					}
					catch (Exception ex)
					{
						SessionLogger.LogError("Unable to insert environment variables: " + ex.FullMessage(), ex);
						conn.Db.Rollback();
					}
				}
			}
			catch (Exception ex)
			{
				SessionLogger.LogError("Unable to insert environment variables: " + ex.FullMessage(), ex);
			}

			return new LicenseSession
			{
				LicenseStatus = licenseStatus,
				SessionId = sessionId,
				StartTime = currentTime
			};
		}

		/// <summary>
		/// Compared with DbException.ErrorCode in IsUnsupportedDataPlatform.
		/// </summary>
		private static readonly int ORACLE_ERROR_CODE_MISSING_TABLE_VIEW = 942;

		/// <summary>
		/// The inserted SESSION_ID comes back through the "sessionId" parameter named in each
		/// InsertReturningB call; the other values are bound by their :name placeholders.
		/// </summary>
		private static readonly String INSERT_SESSION_PERMANENT_LICENSE = @"
INSERT INTO USER_SESSION (USERNAME, DATETIME_START)
VALUES (:username,:currentTime) RETURNING SESSION_ID INTO :sessionId<numid,out>".Trim();

		/// <summary>
		/// Concurrent variant: EXPIRATION_TIME carries the active flag, and null means the session
		/// holds no slot.
		/// </summary>
		private static readonly String INSERT_SESSION_CONCURRENT_LICENSE = @"
INSERT INTO USER_SESSION (USERNAME, DATETIME_START, EXPIRATION_TIME)
VALUES (:username,:currentTime,:expirationTime) RETURNING SESSION_ID INTO :sessionId<numid,out>".Trim();

		private static readonly String INSERT_SESSION_TRIAL_OR_SUBSCRIPTION_LICENSE = @"
INSERT INTO USER_SESSION(USERNAME,DATETIME_START,EXPIRATION_TIME,LICENSE_SIGNATURE) 
VALUES (:username,:currentTime,:currentTime,:license_signature) returning session_id into :sessionId<numid,out>".Trim();

		private static readonly String INSERT_SESSION_TRIAL_OR_SUBSCRIPTION_LICENSE_INACTIVE = @"
INSERT INTO USER_SESSION (USERNAME,DATETIME_START,EXPIRATION_TIME,LICENSE_SIGNATURE) 
VALUES (:username,:currentTime,NULL,:license_signature) returning session_id into :sessionId<numid,out>".Trim();

		private static readonly String CHECK_LICENSE_REGISTERED_SCRIPT = @"
SELECT   COUNT(*)
FROM     LICENSE LIC
WHERE    LIC.LICENSE_SIGNATURE = :LicenseSignature".Trim();

		private static readonly String CHECK_LICENSE_EXPIRED_SCRIPT = @"
SELECT   COUNT(*)
FROM     LICENSE LIC
INNER    JOIN LICENSE_SUBSCRIPTION_PERIOD LSP ON LSP.LICENSE_ID = LIC.LICENSE_ID
WHERE    LIC.LICENSE_SIGNATURE = :LicenseSignature
AND      :currentTime BETWEEN LSP.PERIOD_START_DATE AND LSP.PERIOD_END_DATE".Trim();

		/// <summary>
		/// Refreshes only a session that is still active and not stale. Zero rows means it was
		/// released, denied, expired by another caller, or not refreshed since the cutoff.
		/// </summary>
		private static readonly String UPDATE_SESSION_COMMAND_TEXT_CONCURRENT = "update user_session set expiration_time = :expirationTime where session_id = :sessionId and expiration_time is not null and (expiration_time > :expired_time)";

		private static readonly String UPDATE_SESSION_COMMAND_TEXT_TRIAL_SUBSCRIPTION =
			"update user_session set expiration_time = :expirationTime where session_id = :sessionId and license_signature = :license_signature and expiration_time is not null and (expiration_time > :expired_time)";

		/// <summary>
		/// Unconditional refresh that reactivates a row even if its expiration_time was nulled;
		/// used only after a free slot has been confirmed.
		/// </summary>
		private static readonly String UPDATE_SESSION_COMMAND_TEXT_AFTER_INVALIDATE_SESSION = "update user_session set expiration_time = :expirationTime where session_id = :sessionId";

		/// <summary>
		/// Nulling expiration_time frees the concurrent slot this session held.
		/// </summary>
		private static readonly String RELEASE_SESSION_SCRIPT = "update user_session set expiration_time = null where session_id = :sessionId";

		/// <summary>
		/// Affects every user's rows older than the cutoff, not only the caller's.
		/// </summary>
		private static readonly String EXPIRE_OLD_SESSIONS_SCRIPT_CONCURRENT = @"
UPDATE   USER_SESSION
SET      EXPIRATION_TIME = NULL
WHERE    EXPIRATION_TIME < :ExpirationTime

".Trim();

		private static readonly String EXPIRE_OLD_SESSIONS_SCRIPT_TRIAL_OR_SUBSCRIPTION = @"
UPDATE   USER_SESSION
SET      EXPIRATION_TIME = NULL
WHERE    LICENSE_SIGNATURE = :LicenseSignature
AND      EXPIRATION_TIME < :ExpirationTime
".Trim();

		/// <summary>
		/// Counts active rows across the whole table, for all users.
		/// </summary>
		private static readonly String GET_ACTIVE_SESSION_COUNT_SCRIPT_CONCURRENT = @"
SELECT   COUNT(*)
FROM     USER_SESSION
WHERE    EXPIRATION_TIME IS NOT NULL
".Trim();

		private static readonly String GET_ACTIVE_SESSION_COUNT_SCRIPT_TRIAL_OR_SUBSCRIPTION = @"
SELECT   COUNT(*)
FROM     USER_SESSION
WHERE    LICENSE_SIGNATURE = :LicenseSignature
AND      EXPIRATION_TIME IS NOT NULL
".Trim();

		/// <summary>
		/// For example, at 10:00 UTC this returns 09:45, and a session last refreshed at 09:40 is
		/// stale.
		/// </summary>
		private DateTime GetExpiredTime()
		{
			return clock.UtcNow.AddMinutes(-15);
		}

		/// <summary>
		/// Permanent, Demo or an old schema give Valid immediately. Otherwise the concurrent
		/// refresh runs; if it touches no row, stale sessions are expired, and the session may
		/// reclaim a slot when the active count is below the license count.
		/// </summary>
		public KeepAliveResult KeepAlive(LicenseToken token)
		{
			LicenseInfo licenseToken = LicenseInfo.ParseLicense(token.UserLicense);
			if (licenseToken.LicenseType == LicenseInfo.EnumLicenseType.Permanent || licenseToken.LicenseType == LicenseInfo.EnumLicenseType.Demo || IsOldDatabaseSchema)
			{
				return new KeepAliveResult(LicenseStatus.Valid);
			}

			// The id comes from the session returned by CreateSession and stored on the token.
			NumId sessionId = token.LicenseSession.SessionId;
			DateTime expirationTime = GetExpiredTime();
			String scrpt = String.Empty;
			object[] parameters = new object[] {};
			if (licenseToken.LicenseType == LicenseInfo.EnumLicenseType.Concurrent)
			{
				scrpt = UPDATE_SESSION_COMMAND_TEXT_CONCURRENT;
				parameters = new object[] { "expirationTime", clock.UtcNow, "sessionId", sessionId, "expired_time", expirationTime };
			}

			Exception exception = null;
			LicenseStatus licenseStatus = LicenseStatus.Unknown;
			try
			{
				using (IQualaraDbConnection conn = OpenConnection(false))
				{
					try
					{
						conn.Db.BeginTransaction();
						// More than zero rows means the session was active and fresh; its
						// expiration_time now equals the current time.
						if (QualaraDbHelper.DmlB(conn.Db, scrpt, parameters) > 0)
						{
							conn.Db.Commit();
							licenseStatus = LicenseStatus.Valid;
						}
						else if (InvalidateExpiredSessions(conn.Db, licenseToken.GetLicenseCount(), expirationTime, licenseToken))
						{
							// Exactly one row must change; zero means no session with this id
							// exists, so the request is denied.
							if (QualaraDbHelper.DmlB(conn.Db, UPDATE_SESSION_COMMAND_TEXT_AFTER_INVALIDATE_SESSION, "expirationTime", clock.UtcNow, "sessionId", sessionId) == 1)
							{
								licenseStatus = LicenseStatus.Valid;
								conn.Db.Commit();
							}
							else
							{
								licenseStatus = LicenseStatus.Denied;
							}
						}
						else
						{
							licenseStatus = LicenseStatus.Denied;
						}
					}
					catch (DbException ex)
					{
						SessionLogger.LogError("Database Exception while trying to create session: " + ex.FullMessage(), ex);
						if (IsUnsupportedDataPlatform(ex))
							licenseStatus = LicenseStatus.UnsupportedDatabaseSchema;
						else
						{
							licenseStatus = LicenseStatus.Error;
							exception = ex;
						}
						conn.Db.Rollback();
					}
					catch (Exception ex)
					{
						SessionLogger.LogError("Unable to execute KeepAlive: " + ex.FullMessage(), ex);
						licenseStatus = LicenseStatus.Error;
						exception = ex;
						conn.Db.Rollback();
					}
				}
			}
			catch (Exception ex)
			{
				SessionLogger.LogError("Unable to execute KeepAlive: " + ex.FullMessage(), ex);
				licenseStatus = LicenseStatus.Error;
				exception = ex;
			}
			return new KeepAliveResult(licenseStatus, exception);
		}

		/// <summary>
		/// Returns true without a database call under the old schema; otherwise it returns true
		/// only when a row matched and the update was committed. Exceptions from the connection or
		/// update are not caught and reach the caller.
		/// </summary>
		public bool ReleaseSession(NumId sessionId)
		{
			if (IsOldDatabaseSchema)
			{
				return true;
			}
			bool ret = false;
			using (IQualaraDbConnection conn = OpenConnection(false))
			{
				conn.Db.BeginTransaction();
				if (QualaraDbHelper.DmlB(conn.Db, RELEASE_SESSION_SCRIPT, "sessionId", sessionId) > 0)
				{
					conn.Db.Commit();
					ret = true;
				}
			}
			return ret;
		}

		/// <summary>
		/// Runs on the caller's connection, so its expiry update is committed or rolled back with
		/// the caller's transaction. Returns true when at least one slot is free.
		/// </summary>
		private bool InvalidateExpiredSessions(QualaraDb db, int maxActiveSessions, DateTime expiredTime, LicenseInfo license)
		{
			//Removes any expired user sessions.
			ExpireOldSessionsForLicense(db, license, expiredTime);

			// Strict less-than: an active count equal to the limit means no free slot.
			return GetActiveSessionCountForLicense(db, license) < maxActiveSessions;
		}

		private void ExpireOldSessionsForLicense(QualaraDb db, LicenseInfo license, DateTime expirationTime)
		{
			object[] parameters = new object[] {};
			String cmdText = string.Empty;
			if (license.LicenseType == LicenseInfo.EnumLicenseType.Concurrent)
			{
				cmdText = EXPIRE_OLD_SESSIONS_SCRIPT_CONCURRENT;
				parameters = new object[] { "ExpirationTime", expirationTime };
			}
			db.DmlB(cmdText, parameters);
		}

		/// <summary>
		/// Throws QualaraException when the scalar cannot be read. CreateSession and KeepAlive
		/// catch it as a general exception and report Error.
		/// </summary>
		private int GetActiveSessionCountForLicense(QualaraDb db, LicenseInfo license)
		{
			int activeSessionCount = 0;
			object[] parameters = new object[] {};
			string cmdText = String.Empty;
			if (license.LicenseType == LicenseInfo.EnumLicenseType.Concurrent)
			{
				cmdText = GET_ACTIVE_SESSION_COUNT_SCRIPT_CONCURRENT;
			}

			if (!QualaraDbHelper.SelectScalarIntB(db, cmdText, out activeSessionCount, parameters))
			{
				throw new QualaraException("Unable to get the number of active sessions for license signature " + license.Signature + " (Type: " + license.LicenseType + ')');
			}
			return activeSessionCount;
		}

		/// <summary>
		/// Throws on the old schema, where expiration_time may not exist, and returns null when no
		/// row has this id.
		/// </summary>
		private LicenseSessionInfo LoadSession(QualaraDb db, NumId sessionId)
		{
			if (IsOldDatabaseSchema)
			{
				throw new QualaraLicenseException("Not supported");
			}
			using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, "select session_id, datetime_start,expiration_time,license_signature from user_session where session_id = :sessionId", "sessionId", sessionId))
			{
				if (rs.NextRow())
				{
					return PopulateLicenseSession(rs);
				}
			}
			return null;
		}

		/// <summary>
		/// expiration_time is read as nullable because null marks an inactive session.
		/// </summary>
		private static LicenseSessionInfo PopulateLicenseSession(QualaraResultSet rs)
		{
			return new LicenseSessionInfo
			{
				SessionId = rs.GetNumId("session_id"),
				StartTime = rs.GetDateTime("datetime_start"),
				ExpirationTime = rs.GetDateTimeNullable("expiration_time"),
				LicenseSignature = rs.GetString("license_signature")
			};
		}

		/// <summary>
		/// Returns false without writing when the session id is invalid, otherwise true if a row
		/// was inserted.
		/// </summary>
		private static bool LogException(QualaraDb db, NumId sessionId, ExceptionLogItem item)
		{
			if (!sessionId.IsValid)
				return false;
			int count = QualaraDbHelper.DmlB(db, "insert into app_exception(session_id, message, stack_trace_top, stack_trace_full) values(:sessionId, :message, :stackTop, :stackFull)", "sessionId", sessionId, "message", item.ErrorMessage, "stackTop", item.StackTop, "stackFull", item.StackTrace);
			return count > 0;
		}

		/// <summary>
		/// Character cap for event object text and environment variable values before they are
		/// stored.
		/// </summary>
		private const int MAX_EVENT_TEXT = 100;

		/// <summary>
		/// The session check comes first, so a null event with an invalid session returns false
		/// instead of throwing. Object text longer than 100 characters keeps only its first 100;
		/// for example, 150 characters are stored as 100.
		/// </summary>
		private static bool LogUserEvent(QualaraDb db, NumId sessionId, [NotNull] UserEvent eEvent)
		{
			if (!sessionId.IsValid)
				return false;

			if (eEvent == null)
				throw new ArgumentNullException("eEvent");

			// A null Object throws here; LogBatch catches that per item and continues with the
			// rest.
			String obj = eEvent.Object.ToString();
			if (obj.Length > MAX_EVENT_TEXT)
				obj = obj.Substring(0, MAX_EVENT_TEXT);

			int count = QualaraDbHelper.DmlB(db, "insert into event(event_type_code, session_id, object) values (:type, :sessionId, :object)", "type", eEvent.Type.ToString(), "sessionId", sessionId, "object", obj);
			return count > 0;
		}

		/// <summary>
		/// The id column gets a literal null on MySQL and the next value of
		/// performance_event_id_seq elsewhere. Only that fragment is interpolated into the SQL; all
		/// item values are bound parameters.
		/// </summary>
		private static bool LogOperationPeformance(QualaraDb db, NumId sessionId, PerformanceItem item)
		{
			if (!sessionId.IsValid)
				return false;

			var seqNextVal = "performance_event_id_seq.nextval";
			if (db.IsMySQL) {
				seqNextVal = "null";
			}
			int count = db.DmlB($"insert into performance_event   (performance_event_id, session_id, operation, db_connection_key,    api_server_url, elapsed_millis, start_time, user_text) values   ({seqNextVal}, :sessionId, :operation, :dbKey,    :serverUrl, :elapsed, :startTime, :userText)",
				"sessionId", sessionId,
				"operation", item.Operation,
				"dbKey", item.ConnectionKey,
				"serverUrl", item.ApiServerUrl,
				"elapsed", item.ElapsedMillis,
				"startTime", item.StartTime,
				"userText", item.UserText);
			return count > 0;
		}

		/// <summary>
		/// Uses its own connection and transaction and returns the total rows inserted, or 0 for an
		/// invalid id. Values over 100 characters are truncated, while null or empty values are
		/// stored as given. An exception mid-loop skips the commit and propagates to the caller.
		/// </summary>
		public int InsertEnvironmentVars(NumId sessionId, IDictionary<string, string> vars)
		{
			if (!sessionId.IsValid)
				return 0;

			int count = 0;
			using (IQualaraDbConnection conn = OpenConnection(false))
			{
				conn.Db.BeginTransaction();
				foreach (KeyValuePair<string, string> var in vars)
				{
					count += QualaraDbHelper.DmlB(conn.Db, "insert into environment_variable(session_id, variable_name, value) values(:sessionId, :variable, :value)", "sessionId", sessionId, "variable", var.Key, "value", (!String.IsNullOrEmpty(var.Value) && var.Value.Length > MAX_EVENT_TEXT) ? var.Value.Substring(0, MAX_EVENT_TEXT) : var.Value);
				}
				conn.Db.Commit();
			}
			return count;
		}

		/// <summary>
		/// Writes the whole batch in one transaction and skips null items. Dispatch is by exact
		/// runtime type, so a subclass of a known item is traced as unknown. Each item's exception
		/// is traced and the loop continues. The result is false only for a null or empty batch and
		/// true otherwise, even when no item was written, for example with an invalid session id.
		/// </summary>
		public bool LogBatch(NumId sessionId, IList<ILogItem> batch)
		{
			if (batch == null || batch.Count == 0)
				return false;

			using (IQualaraDbConnection conn = OpenConnection(false))
			{
				conn.Db.BeginTransaction();
				foreach (ILogItem item in batch.Where(it => it != null))
				{
					Type itemType = item.GetType();
					try
					{
						if (itemType == typeof(UserEvent))
						{
							LogUserEvent(conn.Db, sessionId, (UserEvent)item);
						}
						else if (itemType == typeof(PerformanceItem))
						{
							LogOperationPeformance(conn.Db, sessionId, (PerformanceItem)item);
						}
						else if (itemType == typeof(ExceptionLogItem))
						{
							LogException(conn.Db, sessionId, (ExceptionLogItem)item);
						}
						else
						{
							Trace.TraceError("Error logging item: unknown item type " + itemType.FullName);
						}
					}
					catch (Exception ex)
					{
						Trace.TraceError("Error logging item of type {0}: {1}\n{2}", itemType.FullName, ex.FullMessage(), ex.FullStackTrace());
					}
				}
				conn.Db.Commit();
			}

			return true;
		}

		/// <summary>
		/// Only the missing table or view code counts as unsupported; every other database error is
		/// reported as a general error by the callers.
		/// </summary>
		private static bool IsUnsupportedDataPlatform(DbException dbException)
		{
			if (dbException.ErrorCode == ORACLE_ERROR_CODE_MISSING_TABLE_VIEW)
			{
				return true;
			}
			return false;
		}
	}
}
