using System;
using System.Data.SQLite;

namespace NorveRel.SQLite
{
    /// <summary>
    /// Small helpers for the program's SQLite files: the connection string of a file, running a
    /// schema statement, and the file's format version (kept in SQLite's user_version).
    /// </summary>
    public static class SQLiteHelper
    {
        public static string MakeConnectionString(string filePath)
        {
            return new SQLiteConnectionStringBuilder { DataSource = filePath, Version = 3 }.ConnectionString;
        }

        public static void ExecuteDdl(SQLiteSession session, string sql)
        {
            using (var command = session.CreateCommand(sql))
                command.ExecuteNonQuery();
        }

        public static int GetFileVersion(SQLiteSession session)
        {
            using (var command = session.CreateCommand("PRAGMA user_version"))
                return Convert.ToInt32(command.ExecuteScalar());
        }

        public static void SetFileVersion(SQLiteSession session, int version)
        {
            SetFileVersion(session.Db, session.Txn, version);
        }

        public static void SetFileVersion(SQLiteConnection db, SQLiteTransaction txn, int version)
        {
            using (var command = new SQLiteCommand("PRAGMA user_version = " + version, db, txn))
                command.ExecuteNonQuery();
        }
    }
}
