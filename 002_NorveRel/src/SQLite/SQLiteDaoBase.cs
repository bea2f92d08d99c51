/*
 * Base data access over one SQLite file that keeps a FILE_RECORD table, with a unique index on
 * path, and a FILE_PARSE_MESSAGE table keyed by file name; subclasses add their own tables through
 * the abstract CreateTables(session). The database object is created lazily by
 * CheckDatabasePresent through DatabaseFactory, which can also create the data file and every
 * table, so DatabaseFactory must be set before the first call. Reads use read-only sessions.
 * Writes use writable sessions that commit before disposal. The overloads that take a session
 * leave the commit to the caller, so several writes can share one transaction.
 * GetFileParseMessages and SaveFileParseMessages use LocalDb directly, so an earlier call must
 * already have created it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Exceptions;
using Qualara.IO;

using NorveRel.Files;

namespace NorveRel.SQLite
{
    /// <summary>
    /// Properties:
    ///    IsAvailable (SS), ForceRecreate (SR/SW), DatabaseFactory (SR/SW)
    /// Protected fields:
    ///    LocalDb
    /// Methods:
    ///    Reconnect
    /// Protected Methods:
    ///    CreateTables, CheckDatabasePresent, UpdateSchema, CreateTables,
    ///    PopulateExternalFileRecord
    /// Categories:
    ///    1. Property: IsAvailable
    ///    2. External file records methods
    ///    3. Parsable file Message methods
    /// </summary>
    public abstract class SQLiteDaoBase
    {
        #region Public properties and methods
        /// <summary>
        /// Gets or sets a value indicating whether [force recreate].
        /// </summary>
        /// <value><c>true</c> if [force recreate]; otherwise, <c>false</c>.</value>
        public bool ForceRecreate { get; set; }

        /// <summary>
        /// Used only once, by CheckDatabasePresent, to build LocalDb from localDbPath; a null
        /// factory at that point throws.
        /// </summary>
        public SQLiteDatabaseFactory DatabaseFactory { get; set; }

        /// <summary>
        /// Stays false until some call has created LocalDb; after that it follows whether the data
        /// file exists.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return LocalDb != null && LocalDb.IsDatabasePresent();
            }
        }

        /// <summary>
        /// Returns true without opening, closing or checking any connection.
        /// </summary>
        public bool Reconnect()
        {
            return true;
        }
        #endregion

        #region Private properties
        /// <summary>
        /// Name handed to DatabaseFactory.CreateDatabase on first use, never read after that.
        /// </summary>
        private readonly string localDbPath;

        /// <summary>
        /// Null from construction until the first CheckDatabasePresent call.
        /// </summary>
        protected SQLiteDatabase LocalDb;

        /// <summary>
        /// While false, every CheckDatabasePresent call on an existing file runs UpdateSchema
        /// again; this class only reads it.
        /// </summary>
        protected bool isSchemaVersionChecked;
        #endregion

        #region Constructor
        /// <summary>
        /// Touches no database, so a DAO can be built before the factory or the file exist.
        /// </summary>
        protected SQLiteDaoBase(string localDbPath, bool forceRecreate = false)
        {
            this.localDbPath = localDbPath;
            ForceRecreate = forceRecreate;

            LocalDb = null;
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Hook that runs only when the file already existed; a freshly created database goes
        /// through CreateTables and skips it.
        /// </summary>
        protected virtual void UpdateSchema()
        {
        }

        /// <summary>
        /// Checks whether the CRS data file is present. The directory containing the CRS data file is created is it is not present previously.
        /// </summary>
        /// <param name="createTables"><c>true</c> to create the various tables</param>
        /// <returns><c>true</c> if CRS data file is present; otherwise <c>false</c>.</returns>
        protected bool CheckDatabasePresent(bool createTables)
        {
            // Lazy creation, which is why every entry point has to pass through here before using
            // LocalDb.
            if (LocalDb == null)
            {
                LocalDb = DatabaseFactory.CreateDatabase(localDbPath);
            }

            // Three outcomes. An existing file gets the schema hook and returns true. A missing
            // file with createTables builds everything and returns true. A missing file without it
            // returns false and creates nothing.
            if (!LocalDb.IsDatabasePresent())
            {
                if (createTables)
                {
                    // ForceRecreate is passed on to CreateDataFile, which recreates the file even
                    // when it exists.
                    CreateTables(ForceRecreate);
                    return true;
                }

                return false; // Skip updating schema for non-existent database
            }

            if (!isSchemaVersionChecked)
            {
                UpdateSchema();
            }

            return true;
        }
        /// <summary>
        /// Creates the file, then runs every DDL statement in one writable transaction. If any
        /// statement throws, Commit is not reached. IF NOT EXISTS makes a second run on an existing
        /// file harmless.
        /// </summary>
        protected void CreateTables(bool forceRecreate = false)
        {
            LocalDb.CreateDataFile(forceRecreate);

            // A writable session takes the database write lock, so this must not be called while
            // the same thread holds another writable session.
            using (var session = LocalDb.OpenSession(false))
            {
                CreateFileRecordTable(session);
                CreateFilePathIndex(session);
                CreateFileParseMessageTable(session);
                CreateFileNameIndex(session);
                // Subclass tables are created after the base tables and commit together with them.
                CreateTables(session);
                session.Commit();
            }
        }

        protected abstract void CreateTables(SQLiteSession session);
        #endregion

        #region Create tables methods
        /// <summary>
        /// MAP_SET_ID and MAP_SET_NAME are nullable and are not filled by InsertExternalFileRecord.
        /// </summary>
        private void CreateFileRecordTable(SQLiteSession session)
        {
            SQLiteHelper.ExecuteDdl(session, @"CREATE TABLE IF NOT EXISTS [FILE_RECORD] ([RECORD_ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, [FILE_PATH] VARCHAR2(512) NOT NULL, [FILE_NAME] VARCHAR2(64) NOT NULL, [FILE_LENGTH] INTEGER NOT NULL, [LAST_MODIFIED] DATETIME NOT NULL, [MAP_SET_ID] INTEGER, [MAP_SET_NAME] VARCHAR2(512));");
        }

        private void CreateFilePathIndex(SQLiteSession session)
        {
            // A second insert with the same FILE_PATH fails here. SQLite's default BINARY
            // collation makes "A.txt" and "a.txt" distinct.
            SQLiteHelper.ExecuteDdl(session, "CREATE UNIQUE INDEX IF NOT EXISTS [FILE_PATH_IDX] ON [FILE_RECORD] ([FILE_PATH])");
        }

        #region 3. External file records methods
        /// <summary>
        /// Gets all the CRS file records.
        /// </summary>
        /// <returns>
        /// List of ExternalFileRecord objects; will return empty list if no record is present.
        /// </returns>
        public virtual IList<IExternalFileRecord> GetExternalFileRecords()
        {
            // FILE_RECORD table might not be exist; this will happen if the first call from read file is to check the status
            var result = new List<IExternalFileRecord>();
            // Returns an empty list, not null, when no file exists, and never creates one on this
            // read path.
            if (!CheckDatabasePresent(false)) return result;

            using (var session = LocalDb.OpenSession(true))
            {
                using (var cmd = session.CreateCommand(
                    "SELECT [RECORD_ID], [FILE_PATH], [FILE_LENGTH], [LAST_MODIFIED] FROM [FILE_RECORD]"))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            result.Add(PopulateExternalFileRecord(reader));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads by ordinal, so a query that feeds it must select RECORD_ID, FILE_PATH, FILE_LENGTH
        /// and LAST_MODIFIED in that order; overrides must keep that contract.
        /// </summary>
        protected virtual ExternalFileRecord PopulateExternalFileRecord(SQLiteDataReader reader)
        {
            return new ExternalFileRecord(new NumId(reader.GetInt32(0)), reader.GetString(1))
            {
                FileLength = reader.GetInt32(2), TimeStamp = reader.GetDateTime(3)
            };
        }

        /// <summary>
        /// Null when no file exists or no row matches. The match is exact, unlike the delete, which
        /// lowercases both sides: a stored "C:\X.csv" is not found by "c:\x.csv".
        /// </summary>
        public virtual IExternalFileRecord GetExternalFileRecord(string filePath)
        {
            if (!CheckDatabasePresent(false)) return null;

            using (var session = LocalDb.OpenSession(true))
            {
                using (var cmd = session.CreateCommand("SELECT [RECORD_ID], [FILE_PATH], [FILE_LENGTH], [LAST_MODIFIED] FROM [FILE_RECORD] WHERE [FILE_PATH] = :filePath"))
                {
                    cmd.Parameters.AddWithValue("filePath", filePath);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                            return PopulateExternalFileRecord(reader);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs inside the caller's session and does not commit. The unique path index makes a
        /// duplicate path throw.
        /// </summary>
        public virtual IExternalFileRecord InsertExternalFileRecord(SQLiteSession session, IExternalFileRecord fileRecord)
        {
            using (var cmd = session.CreateCommand("INSERT INTO [FILE_RECORD] " +
                  "  ([FILE_PATH], [FILE_NAME], [FILE_LENGTH], [LAST_MODIFIED]) VALUES " +
                  "  (:filePath, :fileName, :fileLength, :lastModified)"))
            {
                cmd.Parameters.AddWithValue("filePath", fileRecord.FilePath);
                cmd.Parameters.AddWithValue("fileName", fileRecord.FileName);
                cmd.Parameters.AddWithValue("fileLength", fileRecord.FileLength);
                cmd.Parameters.AddWithValue("lastModified", fileRecord.TimeStamp);
                cmd.ExecuteNonQuery();
            }

            // AUTOINCREMENT ids only grow, so the largest id right after the insert is the new
            // row's id when no other insert comes in between.
            using (var cmd = session.CreateCommand("SELECT MAX([RECORD_ID]) FROM [FILE_RECORD]"))
            {
                return new ExternalFileRecord(new NumId(cmd.ExecuteScalar()), fileRecord.FilePath)
                {
                    FileLength = fileRecord.FileLength,
                    TimeStamp = fileRecord.TimeStamp
                };
            }
        }

        /// <summary>
        /// Passing true creates the file and tables if needed, and with true CheckDatabasePresent
        /// always returns true, so its result is ignored.
        /// </summary>
        public virtual IExternalFileRecord InsertExternalFileRecord(IExternalFileRecord fileRecord)
        {
            CheckDatabasePresent(true);
            using (var session = LocalDb.OpenSession(false))
            {
                var record = InsertExternalFileRecord(session, fileRecord);
                session.Commit();
                return record;
            }
        }

        /// <summary>
        /// False when no file exists; otherwise true only when at least one record row was removed.
        /// </summary>
        public bool DeleteExternalFileRecord(string filePath)
        {
            if (!CheckDatabasePresent(false)) return false;

            using (var session = LocalDb.OpenSession(false))
            {
                var result = DeleteExternalFileRecord(session, filePath);
                session.Commit();
                return result;
            }
        }

        /// <summary>
        /// Removes the parse messages whose FILE_NAME equals filePath before removing the record.
        /// The caller commits. The path match ignores case, but SQLite's lower() folds only ASCII
        /// letters.
        /// </summary>
        public static bool DeleteExternalFileRecord(SQLiteSession session, string filePath)
        {
            DeleteFileParseMessages(session, filePath);
            
            using (var cmd = session.CreateCommand("DELETE FROM [FILE_RECORD] WHERE lower([FILE_PATH]) = lower(:filePath)"))
            {
                cmd.Parameters.AddWithValue("filePath", filePath);
                return cmd.ExecuteNonQuery() > 0;
            }
        }
        #endregion

        #region 5. Parsable file Message methods
        /// <summary>
        /// The CHECK limits SEVERITY_LEVEL to 0, 1 or 2, so saving a message whose severity casts
        /// to another byte fails. No key means duplicate rows are allowed.
        /// </summary>
        private void CreateFileParseMessageTable(SQLiteSession session)
        {
            SQLiteHelper.ExecuteDdl(session, @"CREATE TABLE IF NOT EXISTS [FILE_PARSE_MESSAGE] ([FILE_NAME] VARCHAR2(64) NOT NULL, [SEVERITY_LEVEL] TINYINT NOT NULL, [LINE_NO] INTEGER NOT NULL, [MESSAGE] VARCHAR2(1024) NOT NULL, CHECK(SEVERITY_LEVEL IN (0, 1, 2)));");
        }

        /// <summary>
        /// Non-unique, so many messages can share one file name.
        /// </summary>
        private void CreateFileNameIndex(SQLiteSession session)
        {
            SQLiteHelper.ExecuteDdl(session, "CREATE INDEX IF NOT EXISTS [FILE_NAME_IDX] ON [FILE_PARSE_MESSAGE] ([FILE_NAME])");
        }

        /// <summary>
        /// With no severity it returns every message for the file; with one, only that level. The
        /// rows are mapped as line number, severity, text.
        /// </summary>
        public IList<FileParseMessage> GetFileParseMessages(string fileName, ErrorSeverity? severityLevel = null)
        {
            var sqlCmd = new StringBuilder();
            sqlCmd.Append("SELECT [SEVERITY_LEVEL], [LINE_NO], [MESSAGE] ");
            sqlCmd.Append("FROM FILE_PARSE_MESSAGE WHERE FILE_NAME = :fileName");
            sqlCmd.Append(severityLevel == null ? ";" : " AND SEVERITY_LEVEL = :severityLevel");

            var result = new List<FileParseMessage>();
            using (var session = LocalDb.OpenSession(true))
            {
                using (var cmd = session.CreateCommand(sqlCmd.ToString()))
                {
                    cmd.Parameters.AddWithValue("fileName", fileName);
                    if (severityLevel != null)
                        cmd.Parameters.AddWithValue("severityLevel", (Byte) severityLevel);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(new FileParseMessage(reader.GetInt32(1), (ErrorSeverity)reader.GetByte(0), reader.GetString(2)));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Null or empty input returns before any session opens. Otherwise one prepared insert is
        /// rebound per message and committed once, so three messages give three executions and one
        /// commit, all or none.
        /// </summary>
        public void SaveFileParseMessages(string fileName, ICollection<FileParseMessage> messages)
        {
            if (null == messages || messages.Count == 0) return;
            
            using (var session = LocalDb.OpenSession(false))
            {
                using (var cmd = session.CreateCommand("INSERT INTO [FILE_PARSE_MESSAGE] " +
                      "([FILE_NAME], [SEVERITY_LEVEL], [LINE_NO], [MESSAGE]) VALUES " +
                      "(:fileName, :severityLevel, :lineNo, :message)"))
                {
                    cmd.Parameters.AddWithValue("fileName", fileName);
                    // The typed placeholders must exist before Prepare; the loop only changes
                    // their values.
                    cmd.Parameters.Add("severityLevel", DbType.Byte);
                    cmd.Parameters.Add("lineNo", DbType.Int32);
                    cmd.Parameters.Add("message", DbType.String);
                    cmd.Prepare();

                    foreach (var message in messages)
                    {
                        cmd.Parameters["severityLevel"].Value = (Byte) message.Severity;
                        cmd.Parameters["lineNo"].Value = message.LineNo;
                        cmd.Parameters["message"].Value = message.Message;
                        cmd.ExecuteNonQuery();
                    }
                }

                session.Commit();
            }
        }

        /// <summary>
        /// Exact match on FILE_NAME. Returns the number of rows removed, which can be zero. The
        /// caller commits.
        /// </summary>
        public static int DeleteFileParseMessages(SQLiteSession session, string fileName)
        {
            using (var cmd = session.CreateCommand("DELETE FROM [FILE_PARSE_MESSAGE] WHERE [FILE_NAME] = :fileName;"))
            {
                cmd.Parameters.AddWithValue("fileName", fileName);
                return cmd.ExecuteNonQuery();
            }
        }
        #endregion
        #endregion
    }
}
