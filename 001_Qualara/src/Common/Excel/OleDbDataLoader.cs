/*
 * Reads an Excel worksheet through OLE DB, either filling a whole DataTable or returning an open
 * connection that the caller reads row by row. Every path goes through OpenConnection, which opens
 * a connection from the subclass's connection string, picks the first worksheet when no sheet name
 * is given, and builds a SELECT over that sheet. Stream inputs are first copied to a temporary
 * file because the connection string names a file path. LoadData deletes that file right after
 * loading, while StreamData hands it to the returned ConnectionInfo, which deletes it on Dispose.
 * The nested Xlsx and Xls loaders differ only in the provider and Excel version they put in the
 * connection string.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using JetBrains.Annotations;

namespace Qualara.Common.Excel {
    /// <summary>
    /// Loads Excel data from a file into an in-memory .Net <see cref="DataTable"/>
    /// </summary>
    public abstract class OleDbDataLoader : DataLoaderImpl {
        /// <summary>
        /// The ConnectionString for accessing the Excel data source via OLE
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        protected abstract string GetConnectionString(string fileName, bool firstRowHeaders);

        public override DataTable LoadData(string fileName, string sheetName, bool firstRowHeaders) {
            using (var conn = OpenConnection(fileName, sheetName, firstRowHeaders)) {
                var adapter = new OleDbDataAdapter(conn.Command);
                var dataSet = new DataSet();
                adapter.Fill(dataSet);
                // The single SELECT fills exactly one table, so the first table is the whole
                // sheet; disposing the connection afterwards leaves the DataTable usable in
                // memory.
                return dataSet.Tables[0];
            }
        }

        public override IQualaraExcelConnection StreamData(string fileName, [CanBeNull] string sheetName, bool firstRowHeaders) {
            // The caller owns the returned connection and must dispose it to close the OLE DB
            // connection.
            return OpenConnection(fileName, sheetName, firstRowHeaders);
        }

        public override IQualaraExcelConnection StreamData(Stream file, string sheetName, bool firstRowHeaders) {
            string tempPath = Path.GetTempFileName();
            using (var fs = File.Create(tempPath)) {
                QualaraUtil.CopyStream(fs, file);
            }

            var connectionInfo = OpenConnection(tempPath, sheetName, firstRowHeaders);
            // Recording the path makes ConnectionInfo.Dispose delete the temporary file once the
            // caller is done streaming.
            connectionInfo.TempFileName = tempPath;
            return connectionInfo;
        }

        public override DataTable LoadData(Stream file, string sheetName, bool firstRowHeaders) {
            string tempPath = Path.GetTempFileName();
            using (var fs = File.Create(tempPath)) {
                QualaraUtil.CopyStream(fs, file);
            }

            try {
                return LoadData(tempPath, sheetName, firstRowHeaders);
            } finally {
                // This runs even when loading throws, and the path overload's using block has
                // already closed the connection, so the file is no longer held open.
                File.Delete(tempPath);
            }
        }

        protected ConnectionInfo OpenConnection(string fileName, [CanBeNull] string sheetName, bool firstRowHeaders) {
            var conn = new OleDbConnection(GetConnectionString(fileName, firstRowHeaders));
            conn.Open();

            // With no sheet name, the first row of the provider's table schema is taken as the
            // sheet to read.
            if (sheetName == null) {
                // get the table name of the first worksheet
                var dt = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                if (dt == null || dt.Rows.Count < 1) {
                    throw new Exception("Error: Could not determine the name of the first worksheet.");
                }

                sheetName = dt.Rows[0]["TABLE_NAME"].ToString();
            }

            //NOTE: $ at end of sheetName is required for it to be treated as a table name
            var command = new OleDbCommand("SELECT * FROM [" + sheetName.Replace("]", "]]") + "]", conn);
            // The command doubles any ] in the sheet name so that it stays inside the bracketed
            // identifier, and the still-open connection passes to the returned ConnectionInfo.
            return new ConnectionInfo(conn, sheetName, command);
        }

        protected class ConnectionInfo : IQualaraExcelConnection, IDisposable {
            public OleDbConnection Conn;
            public readonly string SheetName;
            public readonly OleDbCommand Command;
            public string TempFileName { get; set; }

            public ConnectionInfo(OleDbConnection conn, string sheetName, OleDbCommand command) {
                Conn = conn;
                SheetName = sheetName;
                Command = command;
            }

            public IDataReader Reader {
                // Each read of this property runs the query again and returns a new reader, which
                // the caller must dispose.
                get { return Command.ExecuteReader(); }
            }

            public void Dispose() {
                // Setting each field to null after releasing it makes a second Dispose call do
                // nothing.
                if (Conn != null) {
                    Conn.Dispose();
                    Conn = null;
                }

                if (TempFileName != null) {
                    File.Delete(TempFileName);
                    TempFileName = null;
                }
            }
        }

        /// <summary>
        /// Data Loader for *.xslx files
        /// </summary>
        public class XlsxDataLoader : OleDbDataLoader {
            protected override string GetConnectionString(string fileName, bool firstRowHeaders) {
                // HDR decides whether the first row supplies column names, and IMEX=1 has the ACE
                // provider read mixed-type columns as text.
                return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName + ";Extended Properties=\"Excel 12.0;HDR=" + (firstRowHeaders ? "Yes" : "No") + ";IMEX=1\";";
            }
        }

        /// <summary>
        /// Data Loader for *.xls files
        /// </summary>
        public class XlsDataLoader : OleDbDataLoader {
            protected override string GetConnectionString(string fileName, bool firstRowHeaders) {
                // Uses the Jet 4.0 provider with the Excel 8.0 format, and the same HDR switch
                // without IMEX.
                return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileName + ";Extended Properties=\"Excel 8.0;HDR=" + (firstRowHeaders ? "Yes" : "No") + "\";";
            }
        }
    }
}
