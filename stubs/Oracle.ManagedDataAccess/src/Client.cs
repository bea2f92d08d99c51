// Stand-in for Oracle's managed ADO.NET client (Oracle.ManagedDataAccess.Client), which no registry
// here serves: only the members that the Qualara.Db.ManagedOracle plug-in calls. No Oracle server
// runs here, so a connection keeps its settings but cannot be opened, and commands cannot run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Types;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Only six members here, numbered from zero. Oracle's OracleDbType has many more members with
    /// other numeric values, so code that stores or compares the numbers behaves differently
    /// against the real driver.
    /// </summary>
    public enum OracleDbType
    {
        BFile,
        Blob,
        Clob,
        Date,
        NVarchar2,
        XmlType
    }

    /// <summary>Driver-wide settings, applied to every connection opened afterwards.</summary>
    public static class OracleConfiguration
    {
        /// <summary>
        /// In this stub, LoadBalancing and HAEvents are only stored and nothing reads them.
        /// CommandTimeout is read just once, as the starting timeout of each new OracleCommand.
        /// </summary>
        public static bool LoadBalancing { get; set; }
        public static bool HAEvents { get; set; }
        public static int CommandTimeout { get; set; }
    }

    public sealed class OracleClientFactory : DbProviderFactory
    {
        public static readonly OracleClientFactory Instance = new OracleClientFactory();

        public override DbConnection CreateConnection() => new OracleConnection();
        public override DbCommand CreateCommand() => new OracleCommand();
        public override DbParameter CreateParameter() => new OracleParameter();
        /// <summary>
        /// This gives a plain DbConnectionStringBuilder, where Oracle's factory gives an
        /// OracleConnectionStringBuilder. Keys are therefore neither checked nor mapped to Oracle's
        /// typed properties.
        /// </summary>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new DbConnectionStringBuilder();
    }

    public sealed class OracleConnection : DbConnection
    {
        public override string ConnectionString { get; set; }
        public override string Database => string.Empty;
        public override string DataSource => new DbConnectionStringBuilder { ConnectionString = ConnectionString ?? "" }
            .TryGetValue("Data Source", out var ds) ? ds.ToString() : string.Empty;
        public override string ServerVersion => throw new InvalidOperationException("The connection is closed.");
        public override ConnectionState State => ConnectionState.Closed;

        /// <summary>No Oracle server can be reached from here.</summary>
        public override void Open()
        {
            throw new InvalidOperationException("No Oracle server is available: Oracle.ManagedDataAccess is a stand-in here (data source \"" + DataSource + "\").");
        }

        public override void Close()
        {
        }

        public override void ChangeDatabase(string databaseName) => throw new InvalidOperationException("The connection is closed.");
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new InvalidOperationException("The connection is closed.");
        protected override DbCommand CreateDbCommand() => new OracleCommand { Connection = this };

        /// <summary>A stand-in connection never opens, so its pool holds nothing to clear.</summary>
        public static void ClearPool(OracleConnection connection)
        {
        }
    }

    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection parameters = new OracleParameterCollection();

        public bool BindByName { get; set; }
        public int ArrayBindCount { get; set; }
        public long FetchSize { get; set; }
        public int InitialLOBFetchSize { get; set; }
        public int InitialLONGFetchSize { get; set; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = OracleConfiguration.CommandTimeout;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel()
        {
        }

        public override void Prepare() => throw Closed();
        public override int ExecuteNonQuery() => throw Closed();
        public override object ExecuteScalar() => throw Closed();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => throw Closed();
        protected override DbParameter CreateDbParameter() => new OracleParameter();

        // A stand-in connection is never open, so no command can run on it.
        private static Exception Closed() => new InvalidOperationException("The connection is not open.");
    }

    public sealed class OracleParameter : DbParameter
    {
        public OracleDbType OracleDbType { get; set; }

        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();

        public override int Count => items.Count;
        public override object SyncRoot => ((ICollection)items).SyncRoot;

        public override int Add(object value)
        {
            items.Add((DbParameter)value);
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var value in values)
            {
                Add(value);
            }
        }

        public override void Clear() => items.Clear();
        public override bool Contains(object value) => items.Contains((DbParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => items.GetEnumerator();
        public override int IndexOf(object value) => items.IndexOf((DbParameter)value);
        public override int IndexOf(string parameterName) => items.FindIndex(p => p.ParameterName == parameterName);
        public override void Insert(int index, object value) => items.Insert(index, (DbParameter)value);
        public override void Remove(object value) => items.Remove((DbParameter)value);
        public override void RemoveAt(int index) => items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => items[index];
        protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => items[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = value;
    }

    /// <summary>
    /// Rows of an executed command. No command runs without a server, so nothing creates one here:
    /// only the members that the plug-in calls are named.
    /// </summary>
    public abstract class OracleDataReader : DbDataReader
    {
        public abstract int InitialLOBFetchSize { get; }
        public abstract OracleBlob GetOracleBlob(int i);
        public abstract OracleClob GetOracleClob(int i);
    }
}
