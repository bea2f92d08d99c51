/*
 * Wraps one ADO.NET connection and an optional open transaction, translating Oracle-style SQL into
 * the dialect of the configured provider and expanding typed collection bind variables before
 * anything runs. Every query or DML call goes through PrepareCommand, which translates the text
 * once per provider into the shared SqlCommandCache, then builds or reuses a DbCommand and binds
 * the flat name/value parameter array. DoParseCollectionParameter rewrites collection values into
 * IN lists or BETWEEN ranges, and SplitUpQueryWithInClause with SplitToSubRanges cut large IN sets
 * into batches. Provider-specific behaviour comes from extension parts composed once in the static
 * constructor. Each public call is checked against the creating thread, and Dispose rolls back
 * uncommitted work before closing the connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Qualara.Cache;
using System.IO;
using Qualara.Common;
using Qualara.Db.Query;

namespace Qualara.Db
{
	public class QualaraDb : IDisposable
	{
        /// <summary>
        /// Upper bound for rowCount in PaginateCommand; 1000_000 is one million written with a
        /// digit separator.
        /// </summary>
        public static readonly int MAX_ROW_COUNT = 1000_000;

        /// <summary>
        /// Matches a clause such as RETURNING ID INTO :newId&lt;numid,out&gt;, capturing every
        /// column name and every returning parameter with its optional &lt;type,direction&gt;
        /// annotation; the : or @ prefix is consumed but not captured, and trailing semicolons
        /// belong to the match, so removing the match drops them too.
        /// </summary>
        private static readonly Regex RegexReturning = new Regex(@"RETURNING\s+(?<columnName>[\w]+)(,\s*(?<columnName>[\w]+))*\s+INTO\s+(:|@)(?<returningParameter>[\w]+(<([\w()]+)(,\s*([\w]+))*>)*)(,\s*(:|@)(?<returningParameter>[\w]+(<([\w()]+)(,\s*([\w]+))*>)*))*;*",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// Splits one returning-parameter capture into its parts: for newId&lt;numid,out&gt; it
        /// yields parameterName newId and parameterType numid.
        /// </summary>
        private static readonly Regex RegexParameter = new Regex(@"(?<parameterName>[\w]+)(<(?<parameterType>[\w()]+)(,\s*(?<parameterDirection>[\w]+))*>)*",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// Matches any &lt;...&gt; annotation, so ParseReturningClause can strip type and direction
        /// suffixes from the text once it has recorded them.
        /// </summary>
        private static readonly Regex RegexParameterType = new Regex(@"<[\w(),]+>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches a single-row INSERT with explicit column and VALUES lists; the column and value
        /// captures are later zipped by position, so INSERT INTO T (A, B) VALUES (:a, :b) pairs A
        /// with a and B with b, the bind prefix not being part of the value name.
        /// </summary>
        private static readonly Regex RegexInsertStatement = new Regex(@"INSERT\s+INTO\s+(?<tableName>\w+)\s*\(\s*(?<columnName>\w+)\s*(,\s*(?<columnName>\w+)\s*)*\)\s*VALUES\s*\(\s*(:|@)?(?<valueName>[._'\(\)\w]+)(\s*,\s*(:|@)?(?<valueName>[._'\(\)\w]+)\s*)*\)\s*",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// Matches only the INSERT INTO table( head, which lets ParseSequence put a column at the
        /// front of the list; IsInsertCommand uses it as its whole test.
        /// </summary>
        private static readonly Regex RegexInsertTable = new Regex(@"INSERT\s+INTO\s+(?<tableName>\w+)\s*\(",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// Matches the opening of the VALUES list, where ParseSequence puts the sequence expression
        /// as first value.
        /// </summary>
        private static readonly Regex RegexInsertValues = new Regex(@"VALUES\s*\(",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RegexLoginString = new Regex(@"^(?<username>[^/@;=\s]+)(/(?<password>[^@]+))?@(?<datasource>.+)$", RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        /// <summary>
        /// Splits a data source of the form server:port[/database]; dbhost:1521/svc gives server
        /// dbhost, port 1521 and database svc, while a data source with no port does not match and
        /// is kept whole.
        /// </summary>
        private static readonly Regex RegexDataSource = new Regex(@"^(?<server>[\.a-zA-Z0-9-]+):(?<port>\d+)(/(?<database>.+))?$", RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Pseudo type name for NumId values; parameters annotated with it are bound as Int64 and
        /// read back as NumId.
        /// </summary>
        private const string NUMID_TYPE_NAME = "numid";

        /// <summary>
        /// Maps type names written in SQL annotations, such as &lt;list(int)&gt; or
        /// &lt;numid,out&gt;, to DbType. Lookups use the default ordinal comparer, so a name must
        /// be spelled exactly as its key, DateTime and not datetime; an unknown name makes
        /// collection or out-parameter binding fail.
        /// </summary>
        private static readonly IDictionary<string, DbType> TypeStringMap = new Dictionary<string, DbType>
        {
            // c# primitive types will normally be mapped by the driver itself, but some providers will need these explicitly.
            { "byte", DbType.Byte },
            { "sbyte", DbType.SByte },
            { "short", DbType.Int16 },
            { "ushort", DbType.UInt16 },
            { "int", DbType.Int32 },
            { "uint", DbType.UInt32 },
            { "long", DbType.Int64 },
            { "ulong", DbType.UInt64 },
            { "float", DbType.Single },
            { "double", DbType.Double },
            { "decimal", DbType.Decimal },
            { "bool", DbType.Boolean },
            { "string", DbType.String },
            { "char", DbType.StringFixedLength },
            { "DateTime", DbType.DateTime },
            { NUMID_TYPE_NAME, DbType.Int64 },
            // db-provider specific types.
            { "varchar", DbType.String },
            { "byte[]", DbType.Binary },
            // nullable c# primitive types.
            { "byte?", DbType.Byte },
            { "sbyte?", DbType.SByte },
            { "short?", DbType.Int16 },
            { "ushort?", DbType.UInt16 },
            { "int?", DbType.Int32 },
            { "uint?", DbType.UInt32 },
            { "long?", DbType.Int64 },
            { "ulong?", DbType.UInt64 },
            { "float?", DbType.Single },
            { "double?", DbType.Double },
            { "decimal?", DbType.Decimal },
            { "bool?", DbType.Boolean },
            { "char?", DbType.StringFixedLength },
            { "DateTime?", DbType.DateTime },
            { "numid?", DbType.Int64 },
            // nullable db-provider specific types.
            { "varchar?", DbType.String }
        };

        /// <summary>
        /// DbTypes whose values can be turned into BETWEEN ranges; a list whose element type is
        /// neither numid nor one of these is always bound as a plain IN list.
        /// </summary>
        public static readonly DbType[] INTEGER_DB_TYPES = new []
        {
            DbType.Byte,
            DbType.SByte,
            DbType.UInt16,
            DbType.Int16,
            DbType.UInt32,
            DbType.Int32,
            DbType.UInt64,
            DbType.Int64,
        };

        /// <summary>
        /// Prefix written in front of the bind names that DoParseCollectionParameter generates;
        /// MySQL and SQL Server use @, the others keep the colon of the source text.
        /// </summary>
        private static readonly IDictionary<QualaraDbProvider, char> BindVariablePrefix = new Dictionary<QualaraDbProvider, char>
        {
            { QualaraDbProvider.Oracle, ':' },
            { QualaraDbProvider.MySQL, '@' },
            { QualaraDbProvider.PostgreSQL, ':' },
            { QualaraDbProvider.SQLite, ':' },
            { QualaraDbProvider.SQLServer, '@' },
            { QualaraDbProvider.Unknown, ':' }
        };

        /// <summary>
        /// Maps an invariant provider name to its dialect; any name not listed, PROV_NAME_ORACLE
        /// included, resolves to Unknown, for which TranslateCommand throws and
        /// CreateDbConnectionString rejects the name.
        /// </summary>
        private static readonly IDictionary<string, QualaraDbProvider> DbProviderMap = new Dictionary<string, QualaraDbProvider>
        {
            { PROV_NAME_SQLSERVER, QualaraDbProvider.SQLServer },
            { PROV_NAME_MANAGED_ORACLE, QualaraDbProvider.Oracle },
            { PROV_NAME_DEVART_ORACLE, QualaraDbProvider.Oracle },
            { PROV_NAME_MYSQL, QualaraDbProvider.MySQL },
            { PROV_NAME_DEVART_MYSQL, QualaraDbProvider.MySQL },
            { PROV_NAME_NPGSQL, QualaraDbProvider.PostgreSQL },
            { PROV_NAME_DEVART_POSTGRESQL, QualaraDbProvider.PostgreSQL },
            { PROV_NAME_SQLITE, QualaraDbProvider.SQLite },
            { PROV_NAME_DEVART_SQLITE, QualaraDbProvider.SQLite },
        };

        /// <summary>
        /// Invariant names accepted as providerName; every public constructor defaults to
        /// PROV_NAME_MANAGED_ORACLE.
        /// </summary>
        public const string PROV_NAME_SQLSERVER = "System.Data.SqlClient";
        public const string PROV_NAME_ORACLE = "System.Data.OracleClient"; // (from .net 4.x framework) Obsolete! Oracle specialized provider: targeted for removal in future versions. Use "Oracle.ManagedDataAccess.Client" instead.
        public const string PROV_NAME_MANAGED_ORACLE = "Oracle.ManagedDataAccess.Client";
        public const string PROV_NAME_DEVART_ORACLE = "Devart.Data.Oracle";
        public const string PROV_NAME_MYSQL = "MySql.Data.MySqlClient";
        public const string PROV_NAME_DEVART_MYSQL = "Devart.Data.MySql";
        public const string PROV_NAME_NPGSQL = "Npgsql";
        public const string PROV_NAME_DEVART_POSTGRESQL = "Devart.Data.PostgreSql";
        public const string PROV_NAME_SQLITE = "System.Data.SQLite";
        public const string PROV_NAME_DEVART_SQLITE = "Devart.Data.SQLite";

        /// <summary>
        /// Annotation keywords for collection parameters: with list, an integer or numid collection
        /// after column IN may become BETWEEN ranges, while bag always keeps a plain IN list with
        /// one bind variable per element.
        /// </summary>
        public const string RANGE_LIST_KEYWORD = "list";
        public const string PLAIN_LIST_KEYWORD = "bag";
        public const string LIST_KEYWORD_RX = "(list|bag)";

        private static readonly Regex RX_FORBIDDEN_SPLIT_CLAUSES = new Regex(@"group|order[\r\n\s]+by",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Shared empty argument array for commands run without bind values.
        /// </summary>
        private static readonly object[] NO_PARAMETERS = new object[0];

        // --------------
        // Private fields
        // --------------
        private readonly DbConnection connection;
		/// <summary>
		/// Open transaction of a writable instance; null after Commit or Rollback until
		/// BeginTransaction or CommitAndBegin opens another. A new command is enlisted in whatever
		/// it holds when the command is created.
		/// </summary>
		private DbTransaction transaction;
        /// <summary>
        /// Thread that ran the constructor; CheckOwningThread compares each public call against it.
        /// </summary>
        private readonly int owningThreadId;

        /// <summary>
        /// Prepared commands keyed by translated text, reused so only values need rebinding; filled
        /// only when a command helper exists, and set to null once its commands are disposed.
        /// </summary>
        private IDictionary<string, DbCommand> commandCache;
        /// <summary>
        /// Extension parts shared by all instances and composed by the static constructor; its
        /// helper lists stay null when no extension folder exists, which the ?. lookups below
        /// allow.
        /// </summary>
        private static readonly QualaraDbExtensions Extensions = new QualaraDbExtensions();
        /// <summary>
        /// Provider-specific helper matched by provider name, or null; many paths check it and fall
        /// back to built-in handling without it.
        /// </summary>
        public readonly IQualaraDbCommandHelper CommandHelper;
        private readonly IQualaraDbLobProvider lobProvider;
        private readonly IQualaraDbConnectionProvider connectionProvider;

        /// <summary>
        /// Extension parts are collected from assemblies matching "Qualara.Db.*.dll" in the
        /// private probing path, or in the base directory when that path is empty. If the folder
        /// does not exist, no extensions are loaded and every helper lookup yields null.
        /// </summary>
        static QualaraDb()
        {
            string dir;
            if (!string.IsNullOrEmpty(AppDomain.CurrentDomain.RelativeSearchPath))
            {
                dir = AppDomain.CurrentDomain.RelativeSearchPath;
            }
            else
            {
                dir = AppDomain.CurrentDomain.BaseDirectory;
            }
            if (Directory.Exists(dir))
            {
                var catalog = new DirectoryCatalog(dir, "Qualara.Db.*.dll");
                var container = new CompositionContainer(catalog);
                AttributedModelServices.ComposeParts(container, Extensions);
            }
        }

        /// <summary>
        /// Wraps an existing connection; the shared constructor opens it, and it is disposed
        /// together with this instance.
        /// </summary>
        public QualaraDb(DbConnection connection, bool readOnly = false, string providerName = PROV_NAME_MANAGED_ORACLE, SqlCommandCache commandTextCache = null, bool autoParallel = false)
            : this (connection, null, null, null, null, readOnly, providerName, commandTextCache, autoParallel)
		{
		}

        /// <summary>
        /// Takes either a full connection string or a login string user/password@datasource,
        /// possibly encoded; see CreateConnectionStringFromLoginString.
        /// </summary>
        public QualaraDb(string connectionString, bool readOnly = false, string providerName = PROV_NAME_MANAGED_ORACLE, SqlCommandCache commandTextCache = null, bool autoParallel = false)
            :this (null, connectionString, null, null, null, readOnly, providerName, commandTextCache, autoParallel)
        {
        }

        /// <summary>
        /// Builds the connection string from its parts through CreateDbConnectionString, with no
        /// server or port.
        /// </summary>
        public QualaraDb(string user, string password, string database, bool readOnly = false, string providerName = PROV_NAME_MANAGED_ORACLE, SqlCommandCache commandTextCache = null, bool autoParallel = false)
            : this (null, null, user, password, database, readOnly, providerName, commandTextCache, autoParallel)
		{
		}

        /// <summary>
        /// Shared constructor: resolves the connection, looks up the provider's extensions, opens
        /// the connection and, unless read only, begins a transaction. Any failure disposes what
        /// was set up so far and rethrows the original exception.
        /// </summary>
        private QualaraDb(DbConnection connection, string connectionString, string user, string password, string database, bool readOnly, string providerName, SqlCommandCache commandTextCache, bool autoParallel = false)
        {
            // Captured first so the Dispose call in the catch block passes its own thread check.
            owningThreadId = Thread.CurrentThread.ManagedThreadId;
            try
            {
                if (connection == null)
                {
                    if (connectionString == null)
                    {
                        // No connection string given: user, password and database are combined in
                        // the provider's own key names.
                        connectionString = CreateDbConnectionString(providerName, user, password, database);
                    }
                    else
                    {
                        connectionString = CreateConnectionStringFromLoginString(providerName, connectionString);
                    }
                    connection = CreateDbConnection(providerName, connectionString);
                }
                this.connection = connection;
                ReadOnly = readOnly;
                AutoParallel = autoParallel;
                ProviderName = providerName;
                DbProvider = GetDbProvider(providerName);
                // Provider names compare exactly, so an extension part is used only when its
                // ProviderName equals the given invariant name.
                CommandHelper = Extensions.CommandHelpers?.FirstOrDefault(x => x.ProviderName.Equals(providerName));
                lobProvider = Extensions.LobProviders?.FirstOrDefault(x => x.ProviderName.Equals(providerName));
                connectionProvider = Extensions.ConnectionProviders?.FirstOrDefault(x => x.ProviderName.Equals(providerName));
                commandCache = new Dictionary<string, DbCommand>();
                CommandTextCache = commandTextCache ?? new SqlCommandCache();
                connection.Open();

                // A read-only instance never opens a transaction here, and CheckReadOnly stops
                // every DML method that calls it.
                if (!readOnly)
                {
                    BeginTransaction();
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        // --------------
        // Public / internal properties and functions
        // --------------

        public string ConnectionString => connection?.ConnectionString;

        protected ISqlContainsFilter ResolveSqlContainsFilter()
        {
            return QueryUtils.ResolveSqlContainsFilter(ProviderName);
        }

        /// <summary>
        /// Feeds every keyword into the filter resolved for this provider and returns the list the
        /// filter holds afterwards.
        /// </summary>
        public IList<string> FilterContainsKeywords(IEnumerable<string> unfilteredKeywords)
        {
            var filter = ResolveSqlContainsFilter();
            foreach (var keyword in unfilteredKeywords)
            {
                filter.AddKeyword(keyword);
            }
            return filter.FilteredKeywords;
        }

        public ISqlContainsFilter GetContainsFilter()
        {
            return ResolveSqlContainsFilter();
        }

        public bool AutoParallel { get; }

        public bool ReadOnly { get; }

        public string ProviderName { get; }

        public QualaraDbProvider DbProvider { get; }

        /// <summary>
        /// Unknown stands for any invariant name missing from DbProviderMap.
        /// </summary>
        private static QualaraDbProvider GetDbProvider(string providerName)
        {
            return DbProviderMap.TryGetValue(providerName, out var ret) ? ret : QualaraDbProvider.Unknown;
        }

        /// <summary>
        /// A matching extension connection provider takes precedence over the built-in factory; a
        /// null connection from either becomes a CrsDbException.
        /// </summary>
        private static DbConnection CreateDbConnection(string providerName, string connectionString)
        {
            var connectionProvider = Extensions.ConnectionProviders?.FirstOrDefault(x => x.ProviderName.Equals(providerName));
            var ret = connectionProvider == null
                ? QualaraDbProviderFactory.CreateDbConnection(providerName, connectionString)
                : connectionProvider.CreateDbConnection(connectionString);
            if (ret == null)
            {
                throw new CrsDbException("Cannot create connection.");
            }
            return ret;
        }

        /// <summary>
        /// Builds a connection string from parts with the provider's connection string builder. Key
        /// names differ per dialect, for example Uid and Pwd for MySQL but User Id and Password for
        /// SQL Server and PostgreSQL. A name missing from DbProviderMap, or a builder that comes
        /// back null, raises ArgumentException.
        /// </summary>
        public static string CreateDbConnectionString(string providerName, string user, string password, string database, string server = null, int? port = null)
        {
            var connectionProvider = Extensions.ConnectionProviders?.FirstOrDefault(x => x.ProviderName.Equals(providerName));
            var csb = connectionProvider == null
                ? DbProviderFactories.GetFactory(providerName).CreateConnectionStringBuilder()
                : connectionProvider.CreateConnectionStringBuilder();

            if (DbProviderMap.TryGetValue(providerName, out var dbProvider) && csb != null)
            {
                switch (dbProvider)
                {
                    // Everything goes into Data Source here: server dbhost, port 1521 and database
                    // svc give dbhost:1521/svc, and with no server the database value stands
                    // alone.
                    case QualaraDbProvider.Oracle:
                        var datasource = database;
                        if (!string.IsNullOrEmpty(server))
                        {
                            datasource = server;
                            if (port != null)
                            {
                                datasource += ":" + port;
                            }
                            if (!string.IsNullOrEmpty(database))
                            {
                                datasource += "/" + database;
                            }
                        }

                        csb["Data Source"] = datasource;
                        csb["User Id"] = user;
                        csb["Password"] = password;
                        return csb.ConnectionString;
                    // The port is written only when one is given, leaving the builder default
                    // otherwise.
                    case QualaraDbProvider.MySQL:
                        csb["Uid"] = user;
                        csb["Pwd"] = password;
                        csb["Database"] = database;
                        csb["Server"] = server;
                        if (port != null)
                        {
                            csb["Port"] = port.Value;
                        }
                        return csb.ConnectionString;
                    // The database argument names the data file; server and port are ignored, and
                    // the Version and journal mode keys are always set.
                    case QualaraDbProvider.SQLite:
                        csb["Uid"] = user;
                        csb["Password"] = password;
                        csb["Data Source"] = database;
                        csb["Version"] = 3;
                        csb["PRAGMA journal_mode"] = "WAL";
                        return csb.ConnectionString;
                    case QualaraDbProvider.SQLServer:
                        csb["Server"] = server;
                        csb["Database"] = database;
                        csb["User Id"] = user;
                        csb["Password"] = password;
                        return csb.ConnectionString;
                    case QualaraDbProvider.PostgreSQL:
                        csb["Server"] = server;
                        csb["Database"] = database;
                        csb["User Id"] = user;
                        csb["Password"] = password;
                        // Port 5432 is used when none is given.
                        csb["Port"] = port ?? 5432;
                        return csb.ConnectionString;
                    default:
                        csb["Server"] = server;
                        csb["Database"] = database;
                        csb["User Id"] = user;
                        csb["Password"] = password;
                        return csb.ConnectionString;
                }
            }
            throw new ArgumentException("Unknown DB provider: " + providerName);
        }

        private static string CreateConnectionStringFromLoginString(string providerName, string loginString)
        {
            if (loginString == null)
            {
                throw new ArgumentNullException(nameof(loginString));
            }

            if (StringCipher.IsCodeValid(loginString))
            {
                loginString = StringCipher.Decode(loginString);
            }

            var match = RegexLoginString.Match(loginString);
            if (!match.Success)
            {
                // no regex matching; the string must be a valid connection string
                return loginString;
            }
            var username = match.Groups["username"].Value;
            // With no /password part this group did not take part in the match, so the password
            // becomes the empty string rather than null.
            var password = match.Groups["password"].Value;
            var datasource = match.Groups["datasource"].Value;
            string server = null;
            int? port = null;
            match = RegexDataSource.Match(datasource);
            if (match.Success)
            {
                datasource = match.Groups["database"].Value;
                server = match.Groups["server"].Value;
                var s = match.Groups["port"].Value;
                // The pattern allows digits only, so parsing fails only for a number too large for
                // int, in which case no port is set.
                if (int.TryParse(s, out var outPort))
                {
                    port = outPort;
                }
            }
            return CreateDbConnectionString(providerName, username, password, datasource, server, port);
        }

        /// <summary>
        /// Guard for every write path; the read-only flag is fixed at construction.
        /// </summary>
        private void CheckReadOnly()
		{
			if (ReadOnly)
			{
                throw new CrsDbException("Database connection is read only");
            }
		}

        /// <summary>
        /// Instances are tied to their creating thread; any other thread gets a
        /// QualaraDbThreadException naming both thread ids.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CheckOwningThread()
        {
            var curThreadId = Thread.CurrentThread.ManagedThreadId;
            if (owningThreadId != curThreadId)
            {
                throw new QualaraDbThreadException(owningThreadId, curThreadId);
            }
        }

        /// <summary>
        /// Does nothing while a transaction is open, so repeated calls keep just one. Cached
        /// commands keep the transaction they were made with until PrepareCommand assigns the
        /// current one on reuse.
        /// </summary>
        public void BeginTransaction()
        {
            if (transaction != null)
            {
                return;
            }

            transaction = connection.BeginTransaction();
        }

        /// <summary>
        /// Commits and releases the transaction, leaving the instance without one, so later
        /// commands run outside any transaction until BeginTransaction. With no open transaction
        /// only the collection below happens.
        /// </summary>
        public void Commit()
        {
            CheckOwningThread();
            if (transaction != null)
            {
                using (transaction)
                {
                    transaction.Commit();
                }
                transaction = null;
            }
            GC.Collect(); // Avoids "Cannot evaluate expression because the current thread is in a stack overflow state."
        }

        /// <summary>
        /// Commits and at once opens a new transaction so the instance stays transactional. The
        /// using statement captures the old transaction on entry, so it disposes the committed one
        /// and not the new one assigned inside; with no transaction the commit is skipped and one
        /// is still begun.
        /// </summary>
        public void CommitAndBegin()
        {
            CheckOwningThread();
            using (transaction)
            {
                transaction?.Commit();
                transaction = connection.BeginTransaction();
            }
        }

        /// <summary>
        /// Rolls back and drops the transaction; like Commit, it leaves the instance without one.
        /// </summary>
        public void Rollback()
        {
            CheckOwningThread();
            if (transaction != null)
            {
                using (transaction)
                {
                    transaction.Rollback();
                }
                transaction = null;
            }
        }

        public string Database => connection.Database;

        public ConnectionState State => connection.State;

        public bool IsDisposed { get; private set; }

        public SqlCommandCache CommandTextCache { get; set; }

        public QualaraDbSequenceMap SequenceMap { get; set; }

        public static Interval<int> Latency { get; set; } // ms

        public bool SupportsParallelCursors => CommandHelper?.SupportsParallelCursors ?? false;

        public bool SupportsFastNestedQuery => CommandHelper?.SupportsFastNestedQuery ?? false;

        public bool IsMySQL => DbProvider == QualaraDbProvider.MySQL;

        public bool IsOracle => DbProvider == QualaraDbProvider.Oracle;

        public bool SlowLobFix { get; set; }


        // --------------
        // Private functions
        // --------------

        private DbCommand CreateDbCommand(string commandText, IList<object> inParameters, IEnumerable<KeyValuePair<string, string>> outParameters = null)
        {
            // Builds a new command for translated text. inParameters is a flat array of
            // alternating names and values: {"id", 5, "name", "x"} gives parameters id and name,
            // and an odd length is rejected. Collections other than byte[] are skipped here
            // because PrepareCommand expands them afterwards through ParseCollectionParameter.
            // RETURNING targets are added as ReturnValue parameters at the end.
            if (commandText == null)
            {
                throw new ArgumentNullException(nameof(commandText), "Command text cannot be null.");
            }
            var dbCommand = connection.CreateCommand();
            // The helper can configure the command before its text and parameters are set.
            CommandHelper?.Setup(dbCommand);
            dbCommand.CommandText = commandText;
            // connection.CreateCommand() doesn't automatically attach an open transaction
            if (transaction != null)
            {
                dbCommand.Transaction = transaction;
            }
            if (inParameters != null)
            {
                int inCnt = inParameters.Count;
                if (inCnt % 2 != 0)
                {
                    throw new CrsDbException("Parameter dimension mismatches.", new ArgumentException(nameof(inParameters)));
                }
                List<DbParameter> parameters = new List<DbParameter>(inCnt / 2);
                for (int i = 0; i < inCnt; i += 2)
                {
                    var parameterName = (string)inParameters[i];
                    var parameterValue = inParameters[i + 1];
                    // byte[] is an ICollection but stands for one binary value, so it is bound
                    // here like a scalar.
                    if (parameterValue is ICollection && !(parameterValue is byte[]))
                    {
                        // skip collection
                        continue;
                    }
                    // A lazy IEnumerable<NumId> is no ICollection, so the skip above would miss it
                    // and it would be bound as one object; it is rejected with a hint to
                    // materialize it first.
                    if (parameterValue is IEnumerable<NumId> && !(parameterValue is ICollection<NumId>))
                    {
                        throw new ArgumentException("IEnumerable<NumId> is not supported for parameter named "
                                                    + parameterName +
                                                    "; convert IEnumerable to a collection (e.g. by calling ToList())"
                            , parameterName);
                    }

                    var parameter = dbCommand.CreateParameter();
                    parameter.ParameterName = parameterName;
                    // With a helper, type mapping is left to it entirely; the branches below are
                    // the built-in mapping used without one.
                    if (CommandHelper != null)
                    {
                        CommandHelper.SetupParameter(parameter, parameterValue);
                    }
                    else
                    {
                        // Built-in mapping, checked in order: NumId as its Int64 value, bool on
                        // Oracle as the character '1' or '0', an enum as its member name (a value
                        // Color.Red as "Red"), char as a fixed-length ANSI string, and null as
                        // DBNull.
                        if (parameterValue is NumId numId)
                        {
                            parameter.DbType = DbType.Int64;
                            parameter.Value = numId.Value;
                        }
                        else if (parameterValue is bool && IsOracle)
                        {
                            parameter.DbType = DbType.AnsiStringFixedLength;
                            parameter.Value = (bool)parameterValue ? '1' : '0';
                        }
                        else if (parameterValue != null && parameterValue.GetType().IsEnum)
                        {
                            parameter.DbType = DbType.AnsiString;
                            // An enum value with no named member, such as a combined flags value,
                            // gets a null name from Enum.GetName.
                            parameter.Value = Enum.GetName(parameterValue.GetType(), parameterValue);
                        }
                        else if (parameterValue is char)
                        {
                            parameter.DbType = DbType.AnsiStringFixedLength;
                            parameter.Value = parameterValue;
                        }
                        else if (parameterValue is byte[] && IsOracle)
                        {
                            CommandHelper?.SetParameterType(parameter, "blob");
                            parameter.Value = parameterValue;
                        }
                        else
                        {
                            parameter.Value = parameterValue ?? DBNull.Value;
                        }
                    }
                    // Every parameter built here is input only; returned values use the separate
                    // ReturnValue parameters added below.
                    parameter.Direction = ParameterDirection.Input;
                    parameters.Add(parameter);
                }
                dbCommand.Parameters.AddRange(parameters.ToArray());
            }
            // MySQL and SQLite get no out parameters, because ParseReturningClause turns their
            // RETURNING clause into an appended SELECT whose result DoInsertScalarB reads with
            // ExecuteScalar.
            if (outParameters != null && !IsMySQL && DbProvider != QualaraDbProvider.SQLite)
            {
                foreach(var outParameter in outParameters)
                {
                    var parameter = dbCommand.CreateParameter();
                    parameter.ParameterName = outParameter.Key;
                    DbType dbType;
                    // A name in TypeStringMap fixes the DbType; any other name goes to the helper,
                    // and a helper failure is reported as an unmappable type. Without a helper, an
                    // unknown name leaves the parameter type unset.
                    if (TypeStringMap.TryGetValue(outParameter.Value, out dbType))
                    {
                        parameter.DbType = dbType;
                    }
                    else
                    {
                        try
                        {
                            CommandHelper?.SetParameterType(parameter, outParameter.Value);
                        }
                        catch
                        {
                            throw new CrsDbException($"Cannot map a valid db type for {outParameter.Value}");
                        }
                    }
                    parameter.Direction = ParameterDirection.ReturnValue;
                    dbCommand.Parameters.Add(parameter);
                }
            }
            return dbCommand;
        }

        /// <summary>
        /// Rebinds a cached command with new values. Each scalar is set on the existing parameter
        /// of the same name through the helper, so the name must already exist on the cached
        /// command and a helper is needed, which PrepareCommand ensures. A collection yields a
        /// cloned command with its list expanded, and that clone replaces the one returned.
        /// </summary>
        private DbCommand BindDbCommand(DbCommand commandToBeBound, IList<object> inParameters)
        {
            int inCnt = inParameters.Count;
            if (inCnt % 2 != 0)
            {
                throw new CrsDbException("Parameter dimension mismatches.", new ArgumentOutOfRangeException(nameof(inParameters)));
            }
            for (int i = 0; i < inCnt; i += 2)
            {
                var parameterName = (string)inParameters[i];
                var parameterValue = inParameters[i + 1];
                if (parameterValue is ICollection collectionValue)
                {
                    commandToBeBound = (DbCommand)ParseCollectionParameter(DbProvider, CommandHelper, commandToBeBound, parameterName, collectionValue);
                }
                else
                {
                    var parameter = commandToBeBound.Parameters[parameterName];
                    CommandHelper.SetupParameter(parameter, parameterValue);
                }
            }
            return commandToBeBound;
        }

        /// <summary>
        /// Central path for every command: translation, command reuse and collection expansion, in
        /// that order. The text-cache key is prefixed with the provider, as in Oracle:SELECT ...,
        /// because the cache may be shared by instances of different providers and one source text
        /// translates differently per dialect.
        /// </summary>
        private DbCommand PrepareCommand(string commandText, IList<object> inParameters,
            out IEnumerable<KeyValuePair<string, string>> outParameters)
        {
            var cacheKey = $"{DbProvider}:{commandText}";
            var isInsertCommand = IsInsertCommand(commandText);
            if (!CommandTextCache.TryGet<TranslatedCommand>(cacheKey, out var translatedCommand))
            {
                translatedCommand = TranslateCommand(commandText);
                // INSERT translations are not stored, so ParseSequence runs again on each call and
                // reflects the SequenceMap of that moment.
                if (!isInsertCommand)
                {
                    CommandTextCache.Set<TranslatedCommand>(cacheKey, translatedCommand);
                }
            }

            outParameters = translatedCommand.OutParameters;

            // A cached command is reused with only its values rebound, in the current transaction
            // (a commit since it was made has ended the one it had). BindDbCommand assumes a
            // parameter of the same name already exists for every scalar value, and rebinds through
            // the command helper, so without a helper no command is cached, as for an INSERT.
            if (CommandHelper != null && commandCache.TryGetValue(translatedCommand.CommandText, out var rtn))
            {
                rtn.Transaction = transaction;
                return BindDbCommand(rtn, inParameters);
            }
            // A new command is cached before collection expansion; ParseCollectionParameter works
            // on a clone, so the cached command keeps the annotated text and each later call
            // expands its own lists.
            rtn = CreateDbCommand(translatedCommand.CommandText, inParameters, translatedCommand.OutParameters);
            if (!isInsertCommand && CommandHelper != null)
            {
                commandCache.Add(translatedCommand.CommandText, rtn);
            }
            // Each collection parameter named in the text is looked up among the names at even
            // positions of inParameters and expanded, each expansion cloning the command again.
            foreach (var collectionParameter in translatedCommand.CollectionParameters)
            {
                var collectionParameterName = collectionParameter.Key;
                ICollection collectionParameterValue = null;
                if (inParameters != null)
                {
                    for (int i = 0; i < inParameters.Count; i += 2)
                    {
                        if (inParameters[i].Equals(collectionParameterName))
                        {
                            collectionParameterValue = inParameters[i + 1] as ICollection;
                            break;
                        }
                    }
                }
                rtn = (DbCommand)ParseCollectionParameter(DbProvider, CommandHelper, rtn, collectionParameterName, collectionParameterValue);
            }
            return rtn;
        }

        /// <summary>
        /// A text counts as an INSERT when it contains INSERT INTO name( anywhere,
        /// case-insensitively.
        /// </summary>
        private static bool IsInsertCommand(string command)
        {
            return RegexInsertTable.IsMatch(command);
        }

        private DbCommand PrepareCommand(string commandText, IList<object> inParameters)
        {
            return PrepareCommand(commandText, inParameters, out var dummy);
        }

        /// <summary>
        /// Rewrites Oracle-style SQL into the current dialect. String literals are taken out first
        /// and restored near the end, so no rewrite can alter quoted text, and collection
        /// parameters are recorded before the text changes. Oracle text passes the switch untouched
        /// and only goes through the common steps after it.
        /// </summary>
        private TranslatedCommand TranslateCommand(string commandText)
        {
            commandText = SqlHelper.ReplaceVarcharLiterals(commandText, out var savedLiterals);

            var collectionParameters = SqlHelper.ParseCollectionParameters(commandText);
            IList<KeyValuePair<string, string>> outParameters;
            switch (DbProvider)
            {
                case QualaraDbProvider.MySQL:
                    commandText = SqlHelper.ReplaceColonWithAt(commandText);
                    commandText = SqlHelper.RenameFunction(commandText, "NVL", "IFNULL");
                    commandText = SqlHelper.ReplaceDecodeWithCase(commandText);
                    commandText = SqlHelper.InsertSubqueryAlias(commandText);
                    commandText = SqlHelper.TranslateFunction(commandText, "TO_CHAR", args => "CONVERT(" + args?.FirstOrDefault() + ",CHAR)");
                    commandText = SqlHelper.RenameFunction(commandText, "COUNT", "COUNT");

                    // dbms_lob.substr takes the amount before the offset while mid takes the
                    // offset first, so the last two arguments swap: dbms_lob.substr(TXT, 100, 1)
                    // becomes mid(TXT, 1, 100); any other argument count throws.
                    var mySqlSubstrTranslator = new SqlHelper.FunctionTranslator(args =>
                    {
                        if (args.Count != 3)
                        {
                            throw new InvalidOperationException("lob_substring function requires 3 arguments");
                        }

                        return "mid(" + args[0] + ", " + args[2] + ", " + args[1] + ")";
                    });
                    commandText = SqlHelper.TranslateFunction(commandText, "dbms_lob.substr", mySqlSubstrTranslator);
                    break;
                case QualaraDbProvider.SQLServer:
                    commandText = SqlHelper.ReplaceColonWithAt(commandText);
                    commandText = SqlHelper.RenameFunction(commandText, "NVL", "ISNULL");
                    commandText = SqlHelper.ReplaceDecodeWithCase(commandText);
                    commandText = SqlHelper.RemoveFromDual(commandText);
                    break;
                // SQLite keeps the colon binds of the source text, matching its ':' entry in
                // BindVariablePrefix; PostgreSQL does the same.
                case QualaraDbProvider.SQLite:
                    commandText = SqlHelper.RenameFunction(commandText, "NVL", "IFNULL");
                    commandText = SqlHelper.ReplaceDecodeWithCase(commandText);
                    commandText = SqlHelper.RemoveFromDual(commandText);
                    break;
                case QualaraDbProvider.PostgreSQL:
                    commandText = SqlHelper.RenameFunction(commandText, "NVL", "COALESCE");
                    commandText = SqlHelper.ReplaceDecodeWithCase(commandText);
                    commandText = SqlHelper.RemoveFromDual(commandText);
                    commandText = SqlHelper.InsertSubqueryAlias(commandText);
                    commandText = SqlHelper.TranslateFunction(commandText, "TO_CHAR", args => "CAST(" + args?.FirstOrDefault() + " AS TEXT)");
                    // Same argument swap as for MySQL in standard form: dbms_lob.substr(TXT, 100,
                    // 1) becomes substring(TXT from 1 for 100).
                    var postgresqlTranslateSubstr = new SqlHelper.FunctionTranslator(args =>
                    {
                        if (args.Count != 3)
                        {
                            throw new InvalidOperationException("lob.substr function requires 3 arguments");
                        }
                        return "substring(" + args[0] + " from " + args[2] + " for " + args[1] + ")";
                    });
                    commandText = SqlHelper.TranslateFunction(commandText, "dbms_lob.substr", postgresqlTranslateSubstr);
                    break;
                case QualaraDbProvider.Oracle:
                    break;
                // Unknown provider names end here, so such an instance may connect but fails on
                // its first command.
                default:
                    throw new CrsDbException("Cannot translate command text.",
                        new NotSupportedException("Selected provider is not supported or unknown."));
            }
            if (CommandHelper != null)
            {
                commandText = CommandHelper.ReplaceBitFunctions(commandText);
                commandText = CommandHelper.ReplaceGroupConcat(commandText);
            }
            outParameters = null;
            // The remaining steps apply to every dialect; outParameters stays null unless a
            // RETURNING clause is found.
            commandText = ParseReturningClause(commandText, ref outParameters);
            commandText = ParseSequence(commandText);
            // LIMIT clauses, such as those PaginateCommand appends, are rewritten here through
            // LimitClauseBuilder.
            commandText = SqlHelper.TranslateLimitClause(commandText, LimitClauseBuilder);
            commandText = SqlHelper.TranslateQuotedIdentifier(commandText, EscapedIdentifierTranslator);
            commandText = SqlHelper.RestoreVarcharLiterals(commandText, savedLiterals);
            // If adding the parallel hint throws, the assignment never happens and the error is
            // only traced, so the command runs without the hint.
            if (AutoParallel)
            {
                try
                {
                    commandText = CommandHelper?.ApplyParallelHint(commandText);
                }
                catch (Exception e)
                {
                    Trace.TraceError("Error applying the AutoParallel hint to SQL command:\n \"" + commandText + "\"\n "
                                     + e.GetType().Name + " " + e.FullMessage() + "\n" + e.FullStackTrace() + " ");
                }
            }
            return new TranslatedCommand {CommandText = commandText, OutParameters = outParameters, CollectionParameters = collectionParameters};
        }

        /// <summary>
        /// Expands one collection parameter on a clone, leaving the passed command, possibly a
        /// cached one, unchanged. The command must implement ICloneable or the cast throws, and a
        /// clone that is not an IDbCommand raises CrsDbException.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IDbCommand ParseCollectionParameter(QualaraDbProvider dbProvider, IQualaraDbCommandHelper commandHelper, IDbCommand command, string collectionName, ICollection collectionValue)
        {
            IDbCommand newCommand = ((ICloneable)command).Clone() as IDbCommand;
            if (newCommand == null)
            {
                throw new CrsDbException("Cannot clone command.");
            }
            return DoParseCollectionParameter(dbProvider, commandHelper, newCommand, collectionName, collectionValue);
        }

        /// <summary>
        /// Rewrites one annotated collection parameter in the command text and adds bind parameters
        /// for it. Three shapes are told apart: column IN (:x&lt;list(T)&gt;), which may become
        /// BETWEEN ranges; any other IN (:x&lt;...&gt;), kept as a plain IN list; and no IN at all,
        /// where the whole collection is bound as one array parameter. The patterns are built per
        /// call because the collection name is inserted into them unescaped, so it must be a plain
        /// identifier.
        /// </summary>
        public static IDbCommand DoParseCollectionParameter(QualaraDbProvider dbProvider, IQualaraDbCommandHelper commandHelper,
            IDbCommand commandToBeReparsed, string collectionName, ICollection collectionValue)
        {
            // Captures the token before IN as columnExpression; for A in (:IDS<list(numid)>) it is
            // A, later used as the ${columnExpression} substitution.
            var regexColumnInList = new Regex($@"(?<columnExpression>[^\r\n\s()]+)[\r\n\s]+IN"
                + $@"[\r\n\s]*\([\r\n\s]*(:|@){collectionName}"
                + $@"(<(?<listKeyword>(list|bag))\([\w\[\]]+\)>[\r\n\s]*)\)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            var regexInList = new Regex($@"IN[\r\n\s]*\([\r\n\s]*(:|@){collectionName}"
                + $@"(<(?<listKeyword>(list|bag))\([\w\[\]]+\)>[\r\n\s]*)\)",
                RegexOptions.IgnoreCase | RegexOptions.Multiline);
            var regexCollectionType = new Regex($@"(:|@){collectionName}<(?<listKeyword>(list|bag))\((?<listElementType>[\w\[\]]+)\)>",
                RegexOptions.IgnoreCase | RegexOptions.Multiline);

            var bindVariablePrefix = BindVariablePrefix[dbProvider];

            string listElementTypeName;
            bool isNumId;
            DbType listElementType;
            var tempCommandText = commandToBeReparsed.CommandText;
            bool isColumnInListExpression = true;
            bool isInListOperation = true;
            var matchC = regexColumnInList.Match(tempCommandText);
            string columnExpr = matchC.Groups["columnExpression"]?.ToString()?.TrimEnd() ?? string.Empty;
            // For A not in (...) the token before IN is the word not rather than a column, so the
            // general IN pattern is used instead and range rewriting is ruled out.
            if (!matchC.Success
                || columnExpr.EndsWith(" not", StringComparison.InvariantCultureIgnoreCase)
                || columnExpr.Equals("not", StringComparison.InvariantCultureIgnoreCase))
            {
                matchC = regexInList.Match(tempCommandText);
                isColumnInListExpression = false;
                if (!matchC.Success)
                {
                    // "in" operation is not found, e.g :someVar[<bag|list(..)>] = ANY(:someParameter<list(..)>)
                    isInListOperation = false;
                }
            }
            // No IN around the parameter, as in = ANY(:x<list(int)>): the whole collection becomes
            // one array-valued parameter and the annotation shrinks to the bare bind name, numid
            // elements turning into a long array. A byte[] here is the single binary value
            // CreateDbCommand already bound, so only its value is replaced.
            if (!isInListOperation)
            {
                // not an "in" operation
                if (!(collectionValue is byte[]))
                {
                    listElementTypeName = regexCollectionType.Match(tempCommandText).Groups["listElementType"].Value;
                    if (!TypeStringMap.TryGetValue(listElementTypeName, out listElementType))
                    {
                        throw new CrsDbException($"Cannot find a matching db type, var name '{collectionName}'.",
                            new KeyNotFoundException("The given list element type, "
                                                     + listElementTypeName
                                                     + ", was not present in the type mapping dictionary."));
                    }
                    isNumId = listElementTypeName.Equals(NUMID_TYPE_NAME);
                    var newParameter = commandToBeReparsed.CreateParameter();
                    newParameter.ParameterName = collectionName;
                    if (commandHelper != null && listElementTypeName.Equals("byte[]"))
                    {
                        commandHelper.SetParameterType((DbParameter)newParameter, "blob");
                    }
                    newParameter.DbType = listElementType;
                    newParameter.Value = isNumId ? collectionValue.Cast<NumId>().Select(x => x.Value).ToArray() : collectionValue;
                    commandToBeReparsed.Parameters.Add(newParameter);
                    // :SOMESTEXT<list(DbType)> (the only match in text)
                    commandToBeReparsed.CommandText = regexCollectionType.Replace(tempCommandText, $"{bindVariablePrefix}{collectionName}");
                }
                else
                {
                    ((DbParameter) commandToBeReparsed.Parameters[collectionName]).Value = collectionValue;
                }
                return commandToBeReparsed;
            }

            // A SplitRangeResultCollection comes already cut into batches by
            // SplitUpQueryWithInClause, so the size limit and the empty check apply only to flat
            // lists.
            var splitRanges = collectionValue is QueryUtils.SplitRangeResultCollection<long>;
            if (!splitRanges)
            {
                var collectionCount = collectionValue.Count;
                // Without a helper at most 500 elements are accepted; larger sets must go through
                // SelectWithInClauseB or DmlWithInClauseB, which split them.
                var maxInClauseCount = commandHelper?.MaxInClauseCount ?? 500;

                // If we pass a huge list, this exception is thrown even though normally we wouldn't want to split the list into smaller ranges.
                if (collectionCount > maxInClauseCount)
                {
                    throw new CrsDbException(
                        $"IN clause limit is exceeded({collectionCount} > {maxInClauseCount}).");
                }

                if (collectionCount == 0)
                {
                    throw new CrsDbException("List for the \"IN\" clause shouldn't be empty.");
                }
            }

            // listKeyword: list or bag
            // listElementType: NumId
            var matchTempCommandText = regexCollectionType.Match(tempCommandText);
            listElementTypeName = matchTempCommandText.Groups["listElementType"].Value;
            if (!TypeStringMap.TryGetValue(listElementTypeName, out listElementType))
            {
                throw new CrsDbException($"Cannot find a matching db type, var name '{collectionName}'.",
                    new KeyNotFoundException("The given list element type, " + listElementTypeName
                                            + ", was not present in the type mapping dictionary."));
            }

            // A column IN list becomes ranges only with the list keyword and a numid or integer
            // element type; A in (:IDS<bag(int)>) and A in (:N<list(varchar)>) both stay plain.
            isNumId = listElementTypeName.Equals(NUMID_TYPE_NAME);
            bool isPlainList;
            if (isColumnInListExpression)
            {
                isPlainList = string.Equals(matchTempCommandText.Groups["listKeyword"].Value?.Trim(), PLAIN_LIST_KEYWORD,
                                   StringComparison.InvariantCultureIgnoreCase) ||
                               !isNumId && !INTEGER_DB_TYPES.Contains(listElementType);
            }
            else
            {
                // avoid splitting tuple columns into ranges
                isPlainList = true;
            }

            var sb = new StringBuilder();
            var bindVarIndex = 0;
            // Example: NAME in (:NAMES<list(varchar)>) with a and b adds NAMES1 and NAMES2 and
            // gives NAME in (:NAMES1, :NAMES2), since only the annotated bind variable is replaced
            // and the parentheses stay.
            if (isPlainList)
            {
                // e.g. A in (:NAMES<list(varchar)>) / A not in (:NUMBERS<list(NumId)>)
                AppendInClause(sb, commandToBeReparsed, collectionName, listElementType, collectionValue, isNumId, bindVariablePrefix, ref bindVarIndex);
            }
            else
            {
                QueryUtils.SplitRangeResult<long> ranges;
                if (splitRanges)
                {
                    // collectionValue is already split
                    ranges = ((QueryUtils.SplitRangeResultCollection<long>)collectionValue).Result;
                }
                else
                {
                    // collectionValue is flat list
                    // NumId / int32 / int64 / something else
                    var numbers = (collectionValue as IEnumerable<int>)?.Select(i => (long)i) ??
                                  (collectionValue as IEnumerable<long>)?.Cast<long>() ??
                                  (collectionValue as IEnumerable<NumId>)?.Select(v => v.Value) ??
                                  collectionValue.Cast<object>().Select(v => v is NumId id ? id.Value : (long)Convert.ChangeType(v, typeof(long)));
                    // Flat integers of each supported kind are widened to long before splitting;
                    // NumId elements give their Value.
                    ranges = QueryUtils.SplitIntoRanges(numbers, 50, 3, 500);
                }

                // Each range gets two Int64 parameters named from the collection with S or E and a
                // running number, IDSS1 and IDSE1 for the first range of IDS; leftover singletons
                // follow as IN lists, all joined by OR inside one pair of parentheses.
                int valueNo = 0;

                bool firstToken = true;
                sb.Append("(");
                foreach (var range in ranges.Ranges)
                {
                    valueNo++;
                    var start = collectionName + "S" + valueNo;
                    var end = collectionName + "E" + valueNo;
                    if (!firstToken)
                    {
                        sb.Append(" OR ");
                    }
                    firstToken = false;
                    // ${columnExpression} is literal text here and a regex substitution token
                    // later: the Replace with regexColumnInList puts the captured column in,
                    // giving for example (A between :IDSS1 and :IDSE1 OR A IN (:IDS1, :IDS2)).
                    sb.Append("${columnExpression}");
                    sb.Append($" between {bindVariablePrefix}{start} and {bindVariablePrefix}{end}");

                    CreateParameter(commandToBeReparsed, start, DbType.Int64, range.From);
                    CreateParameter(commandToBeReparsed, end, DbType.Int64, range.To);
                }

                foreach (var singleton in ranges.@Singletons)
                {
                    // Skipped so that no empty IN () group is written.
                    if (singleton.Count == 0)
                    {
                        continue;
                    }

                    if (!firstToken)
                    {
                        sb.Append(" OR ");
                    }

                    firstToken = false;
                    sb.Append("${columnExpression}");
                    sb.Append(" IN (");
                    // bindVarIndex is shared by reference across groups, so singleton names stay
                    // unique: IDS1 and IDS2 in one group, IDS3 in the next.
                    AppendInClause(sb, commandToBeReparsed, collectionName, listElementType, singleton, false, bindVariablePrefix, ref bindVarIndex);
                    sb.Append(")");
                }

                sb.Append(")");
            }

            // A plain list replaces only the annotated bind variable inside the existing
            // parentheses, while the range form replaces the whole column IN (...) expression.
            commandToBeReparsed.CommandText = isPlainList
                // NAMES in/not in (:NAMES<list(varchar)>)
                ? regexCollectionType.Replace(tempCommandText, sb.ToString())
                // A in (:A<...>) -> (A between :AS1 and :AE1 OR ...)
                : regexColumnInList.Replace(tempCommandText, sb.ToString());

            return commandToBeReparsed;
        }

        /// <summary>
        /// Adds one typed parameter per element, named after the collection with an increasing
        /// number, and writes them comma-separated; the final ", " is trimmed, so the collection
        /// must not be empty.
        /// </summary>
        private static void AppendInClause(StringBuilder sb, IDbCommand cmd, string collectionName, DbType listElementType,
            IEnumerable collection, bool isNumId, char bindVarPrefix, ref int bindVarIndex)
        {
            foreach (var item in collection)
            {
                var newParameter = cmd.CreateParameter();
                var newParameterName = $"{collectionName}{++bindVarIndex}";
                newParameter.ParameterName = newParameterName;
                newParameter.DbType = listElementType;
                newParameter.Value = isNumId ? ((NumId)item).Value : item;
                cmd.Parameters.Add(newParameter);
                sb.AppendFormat($"{bindVarPrefix}{newParameterName}, ");
            }
            sb.Remove(sb.Length - 2, 2);
        }

        /// <summary>
        /// Adds a typed input parameter and returns it; used for range bounds.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static IDbDataParameter CreateParameter(IDbCommand cmd, string name, DbType type, object value)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Adds sequence-generated key columns to INSERTs. For each SequenceMap entry of the target
        /// table whose column is not yet listed, the column goes first in the column list and the
        /// sequence's next value first in VALUES. Example on Oracle with ORDERS.ID mapped to
        /// ORDERS_SEQ: INSERT INTO ORDERS (NAME) VALUES (:NAME) becomes INSERT INTO ORDERS(ID,
        /// NAME) VALUES (ORDERS_SEQ.NEXTVAL, :NAME). With no map, or text that is no full INSERT,
        /// nothing changes.
        /// </summary>
        private string ParseSequence(string commandText)
        {
            if (SequenceMap == null)
            {
                return commandText;
            }

            if (!RegexInsertStatement.IsMatch(commandText))
            {
                return commandText;
            }

            var matchInsert = RegexInsertStatement.Match(commandText);
            var tableName = matchInsert.Groups["tableName"].Value;
            var columnNames = matchInsert.Groups["columnName"].Captures.Cast<Capture>().Select(x => x.Value).ToArray();
            foreach (var item in SequenceMap)
            {
                var fullyQualifiedColumnName = item.Key;
                var tableNameKey = fullyQualifiedColumnName.TableName;
                var columnNameKey = fullyQualifiedColumnName.ColumnName;
                var sequenceName = item.Value;

                // Table names compare case-insensitively, so lower-case SQL still matches the map.
                if (!tableName.Equals(tableNameKey, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                // if the insert statement already contains the column, leave it
                if (columnNames.Contains(columnNameKey, StringComparer.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                commandText = RegexInsertTable.Replace(commandText, $"INSERT INTO {tableNameKey}({columnNameKey}, ");

                var valuesReplacement = string.Empty;
                switch (DbProvider)
                {
                    case QualaraDbProvider.Oracle:
                        valuesReplacement = $"VALUES ({sequenceName}.NEXTVAL, ";
                        break;
                    case QualaraDbProvider.PostgreSQL:
                        valuesReplacement = $"VALUES (NEXTVAL('{sequenceName}'), ";
                        break;
                    case QualaraDbProvider.SQLServer:
                        valuesReplacement = $"VALUES (NEXT VALUE FOR {sequenceName}, ";
                        break;
                    default:
                        valuesReplacement = "VALUES (";
                        break;
                }
                commandText = RegexInsertValues.Replace(commandText, valuesReplacement);
            }
            return commandText;
        }

        /// <summary>
        /// Records each RETURNING INTO target as a name/type pair and rewrites the clause per
        /// dialect. RETURNING ID INTO :newId&lt;numid,out&gt; gives the pair (newId, numid), and
        /// the text keeps RETURNING ID INTO :newId. MySQL instead drops the clause and appends
        /// SELECT LAST_INSERT_ID();, and SQLite appends a SELECT of the returned columns from the
        /// inserted table WHERE ROWID = LAST_INSERT_ROWID(). Without a RETURNING clause
        /// outParameters stays as passed.
        /// </summary>
        private string ParseReturningClause(string commandText,
            ref IList<KeyValuePair<string, string>> outParameters)
        {
            if (!RegexReturning.IsMatch(commandText))
            {
                return commandText;
            }
            outParameters = new List<KeyValuePair<string, string>>();
            var matchReturning = RegexReturning.Match(commandText);
            // The table name comes from the INSERT head and is only needed for the SQLite query.
            var tableName = RegexInsertTable.Match(commandText).Groups["tableName"].Value;
            var columnNames = matchReturning.Groups["columnName"].Captures.Cast<Capture>().Select(x => x.Value)
                .ToArray();
            var returningParameters = matchReturning.Groups["returningParameter"].Captures.Cast<Capture>()
                .Select(x => x.Value).ToArray();
            foreach (var returningParameter in returningParameters)
            {
                var matchParameter = RegexParameter.Match(returningParameter);
                var parameterName = matchParameter.Groups["parameterName"].Value;
                var parameterType = matchParameter.Groups["parameterType"].Value;
                outParameters.Add(new KeyValuePair<string, string>(parameterName, parameterType));
            }

            // Strips every <...> annotation from the text after the pairs are recorded.
            commandText = RegexParameterType.Replace(commandText, string.Empty);
            switch (DbProvider)
            {
                case QualaraDbProvider.MySQL:
                    commandText = RegexReturning.Replace(commandText, string.Empty).TrimEnd();
                    // The separator keeps the appended SELECT a statement of its own whether or
                    // not the text already ended with a semicolon.
                    commandText += (commandText.EndsWith(";") ? " " : "; ") + "SELECT LAST_INSERT_ID();";
                    break;
                case QualaraDbProvider.SQLServer:
                    commandText = RegexReturning.Replace(commandText, string.Empty);
                    // uses OUTPUT INTO clause
                    RegexInsertValues.Replace(commandText, ") OUTPUT " + string.Join(", ", columnNames) + " INTO " +
                                                           string.Join(", ",
                                                               returningParameters.Select(x =>
                                                                   RegexParameter.Match(x).Groups["parameterName"]
                                                                       .Captures.Cast<Capture>().Select(y => y.Value))) +
                                                           " (");
                    break;
                case QualaraDbProvider.SQLite:
                    if (RegexReturning.Match(commandText).Success)
                    {
                        commandText = RegexReturning.Replace(commandText, string.Empty).TrimEnd();
                        commandText += (commandText.EndsWith(";") ? " " : "; ") + "SELECT " +
                                       string.Join(", ", columnNames) + " FROM " + tableName +
                                       " WHERE ROWID = LAST_INSERT_ROWID();";
                    }
                    break;
            }
            return commandText;
        }

        private string ParseLimitClause(string commandText)
        {
            return SqlHelper.TranslateLimitClause(commandText, LimitClauseBuilder);
        }

        /// <summary>
        /// Callback for TranslateLimitClause: the helper's form if there is a helper, a MySQL-style
        /// translation for PostgreSQL without one, and an error for any other provider without one.
        /// </summary>
        private string LimitClauseBuilder(string baseQuery, string rowCount, string rowOffset)
        {
            if (CommandHelper != null)
            {
                return CommandHelper.TranslateLimitClause(baseQuery, rowCount, rowOffset);
            }

            if (DbProvider == QualaraDbProvider.PostgreSQL)
            {
                return SqlHelper.TranslateMySqlLimitClause(baseQuery, rowCount, rowOffset);
            }

            throw new CrsDbException("Provider does not support LIMIT clause: " + ProviderName);
        }

        /// <summary>
        /// Case-folds quoted identifiers per dialect: upper case in double quotes on Oracle, lower
        /// case in double quotes on PostgreSQL and in backticks on MySQL, so Order becomes "ORDER",
        /// "order" or `order`; any other dialect throws.
        /// </summary>
        private string EscapedIdentifierTranslator(string identifier)
        {
            switch (DbProvider)
            {
                case QualaraDbProvider.Oracle:
                    return '"' + identifier.ToUpperInvariant() + '"';
                case QualaraDbProvider.PostgreSQL:
                    return '"' + identifier.ToLowerInvariant() + '"';
                case QualaraDbProvider.MySQL:
                    return '`' + identifier.ToLowerInvariant() + '`';
                default:
                    throw new CrsDbException("Provider is not supported: " + ProviderName);
            }
        }

        // --------------
        // Public / internal functions
        // --------------

        #region Selects

        public QualaraResultSet SelectB(string commandText, params object[] inParameters)
        {
            // Runs the query and wraps its reader together with the LOB provider for this dialect,
            // which may be null.
            CheckOwningThread();
            return new QualaraResultSet(PrepareCommand(commandText, inParameters).ExecuteReader(), lobProvider);
        }

        /// <summary>
        /// The rows of the query, its values bound by name as in SelectB.
        /// </summary>
        public QualaraResultSet Select(string commandText, params object[] inParameters)
        {
            return SelectB(commandText, inParameters);
        }

        /// <summary>
        /// Options are applied only through the helper and are ignored without one.
        /// </summary>
        public QualaraResultSet SelectB(CommandOptions options, string commandText, params object[] inParameters)
        {
            CheckOwningThread();
            var command = PrepareCommand(commandText, inParameters);
            if (options != null)
            {
                CommandHelper?.SetOptions(command, options);
            }
            return new QualaraResultSet(command.ExecuteReader(), lobProvider);
        }

        public QualaraResultSet SelectWithFetchSizeB(string commandText, int fetchSize, params object[] inParameters)
        {
            // The fetch size takes effect only when the helper also implements
            // IQualaraDbFetchSizeCommandHelper.
            CheckOwningThread();
            var command = PrepareCommand(commandText, inParameters);
            (CommandHelper as IQualaraDbFetchSizeCommandHelper)?.SetFetchSize(command, fetchSize);
            return new QualaraResultSet(command.ExecuteReader(), lobProvider);
        }

        public QualaraResultSet SelectB(int rowCount, string commandText, params object[] inParameters)
        {
            return SelectB(rowCount, 0, commandText, inParameters);
        }

        public QualaraResultSet SelectWithFetchSizeB(int rowCount, string commandText, int fetchSize, params object[] inParameters)
        {
            return SelectWithFetchSizeB(rowCount, 0, commandText, fetchSize, inParameters);
        }

        public QualaraResultSet SelectB(int rowCount, int rowOffset, string commandText, params object[] inParameters)
        {
            CheckOwningThread();
            // Pagination appends LIMIT binds, then runs the plain SelectB, where TranslateCommand
            // rewrites LIMIT for the dialect.
            inParameters = PaginateCommand(rowCount, rowOffset, ref commandText, inParameters);
            return SelectB(commandText, inParameters);
        }

        public QualaraResultSet SelectWithFetchSizeB(int rowCount, int rowOffset, string commandText, int fetchSize, params object[] inParameters)
        {
            inParameters = PaginateCommand(rowCount, rowOffset, ref commandText, inParameters);
            return SelectWithFetchSizeB(commandText, fetchSize, inParameters);
        }

        /// <summary>
        /// Appends a LIMIT bound to qualaraRowCount, plus OFFSET qualaraRowOffset when the offset
        /// is not zero, and extends the flat parameter array to match. Example: rowCount 10 and
        /// rowOffset 20 add four entries and the text ... LIMIT :qualaraRowCount OFFSET
        /// :qualaraRowOffset. Both values must lie between 0 and one million, and the text must end
        /// where a LIMIT can follow. Array.Resize makes a new array, so the caller's params array
        /// is unchanged.
        /// </summary>
        private static object[] PaginateCommand(int rowCount, int rowOffset, ref string commandText, object[] inParameters)
        {
            if (rowCount < 0 || rowCount > MAX_ROW_COUNT)
            {
                throw new ArgumentOutOfRangeException(nameof(rowCount), rowCount, "rowCount is supposed to be a positive integer between 0 and million");
            }

            if (rowOffset < 0 || rowOffset > 1000000)
            {
                throw new ArgumentOutOfRangeException(nameof(rowOffset), rowOffset, "rowOffset is supposed to be an integer between 0 and million");
            }

            if (rowOffset == 0)
            {
                Array.Resize(ref inParameters, inParameters.Length + 2);
                inParameters[inParameters.Length - 2] = "qualaraRowCount";
                inParameters[inParameters.Length - 1] = rowCount;
                commandText += " LIMIT :qualaraRowCount";
            }
            else
            {
                Array.Resize(ref inParameters, inParameters.Length + 4);
                inParameters[inParameters.Length - 4] = "qualaraRowCount";
                inParameters[inParameters.Length - 3] = rowCount;
                inParameters[inParameters.Length - 2] = "qualaraRowOffset";
                inParameters[inParameters.Length - 1] = rowOffset;
                commandText += " LIMIT :qualaraRowCount OFFSET :qualaraRowOffset";
            }
            return inParameters;
        }

        /// <summary>
        /// DBNull and null give default(T), so no row and a NULL value both yield 0 for int or null
        /// for a reference type; other values go through ChangeType.
        /// </summary>
        public T SelectScalarB<T>(string commandText, params object[] inParameters)
        {
            CheckOwningThread();
            var ret = PrepareCommand(commandText, inParameters).ExecuteScalar();
            if (ret == DBNull.Value || ret == null)
            {
                return default(T);
            }
            return ChangeType<T>(ret, false);
        }

        /// <summary>
        /// The first column of the first row as T, as SelectScalarB gives it.
        /// </summary>
        public T SelectScalar<T>(string commandText, params object[] inParameters)
        {
            return SelectScalarB<T>(commandText, inParameters);
        }

        /// <summary>
        /// Like SelectScalarB&lt;T&gt;, but no row, NULL or a failed conversion gives false instead
        /// of a default or an exception.
        /// </summary>
        public bool TrySelectScalarB<T>(string commandText, out T value, params object[] inParameters)
        {
            CheckOwningThread();
            var ret = PrepareCommand(commandText, inParameters).ExecuteScalar();
            if (ret == DBNull.Value || ret == null)
            {
                value = default(T);
                return false;
            }

            try
            {
                value = ChangeType<T>(ret, false);
                return true;

            }
            catch (Exception)
            {
                value = default(T);
                return false;
            }
        }

        /// <summary>
        /// No row and NULL both give null; other values are returned unconverted.
        /// </summary>
        public object SelectScalarB(string commandText, params object[] inParameters)
        {
            CheckOwningThread();
            var ret = PrepareCommand(commandText, inParameters).ExecuteScalar();
            return ret == DBNull.Value ? null : ret;
        }

        public bool TrySelectScalarB(string commandText, out object value, params object[] inParameters)
        {
            CheckOwningThread();
            var ret = PrepareCommand(commandText, inParameters).ExecuteScalar();
            if (ret != null && ret != DBNull.Value)
            {
                value = ret;
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// True when the query yields at least one row; the reader is disposed before returning.
        /// </summary>
        public bool ExistsB(string commandText, params object[] inParameters)
        {
            CheckOwningThread();
            using (var reader = PrepareCommand(commandText, inParameters).ExecuteReader())
            {
                return reader.HasRows;
            }
        }

        #endregion Selects

        #region DML

        /// <summary>
        /// Runs a statement after the thread and read-only checks and returns the affected row
        /// count the provider reports.
        /// </summary>
        public int DmlB(string commandText, params object[] inParameters)
        {
            CheckOwningThread();
            CheckReadOnly();
            return PrepareCommand(commandText, inParameters).ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the statement, its values bound by name as in DmlB, and gives the count of rows it changed.
        /// </summary>
        public int Dml(string commandText, params object[] inParameters)
        {
            return DmlB(commandText, inParameters);
        }

        #endregion DML

        #region MultiQuery

        /// <summary>
        /// Runs a query whose IN parameter may hold more values than one statement allows, by
        /// splitting them into batches. A string passed as inClauseValues would be split into
        /// chars, so it is rejected as a sign of swapped arguments.
        /// </summary>
        public IQualaraResultSet SelectWithInClauseB<T>(CommandOptions options, string commandText, string inClauseParamName, IEnumerable<T> inClauseValues, params object[] otherInParameters)
        {
            if (inClauseValues is IEnumerable<char>)
            {
                throw new ArgumentException("inClauseValues is IEnumerable<char> -- most likely the order of parameters is incorrect ! Check the function definition for more info.", nameof(inClauseValues));
            }

            SplitUpQueryWithInClause(commandText, inClauseParamName, inClauseValues, otherInParameters, out var paramsTemplate
                , out var batches, out var plugInBatch);

            return new MultiQueryResultSet<object>(this, options, commandText, paramsTemplate, batches, plugInBatch);
        }

        /// <summary>
        /// Runs the statement once per batch, reusing one parameter array whose IN value is
        /// replaced before each run, and returns the summed row counts; with no batches it returns
        /// 0.
        /// </summary>
        public int DmlWithInClauseB<T>(string commandText, string inClauseParamName, IEnumerable<T> inClauseValues, params object[] otherInParameters)
        {
            var result = 0;
            SplitUpQueryWithInClause(commandText, inClauseParamName, inClauseValues, otherInParameters, out var paramsTemplate, out var paramBatches, out var plugInBatch);
            foreach (var batch in paramBatches)
            {
                plugInBatch(paramsTemplate, batch);
                result += DmlB(commandText, paramsTemplate);
            }

            return result;
        }

        public IQualaraResultSet SelectWithInClauseB<T>(string commandText, string inClauseParamName, IEnumerable<T> inClauseValues, params object[] otherInParameters)
        {
            return SelectWithInClauseB(null, commandText, inClauseParamName, inClauseValues, otherInParameters);
        }

        /// <summary>
        /// Prepares batching for SelectWithInClauseB and DmlWithInClauseB. The template holds the
        /// IN name and a placeholder at index 1, then the other parameters, and plugInBatch writes
        /// each batch into that slot. int, long and NumId values become ranges that
        /// SplitToSubRanges cuts against half the helper limits; any other type is cut by
        /// QueryUtils.SplitInClause into plain lists.
        /// </summary>
        private void SplitUpQueryWithInClause<T>(string commandText, string inClauseParamName
            , IEnumerable<T> inClauseValues, object[] otherInParameters, out object[] paramsTemplate
            , out IEnumerable<object> paramBatches, out Action<IList<object>, object> plugInBatch)
        {
            var parameters = new List<object>(
                                 otherInParameters != null
                                     ? otherInParameters.Length
                                     : 2);
            parameters.Add(inClauseParamName);
            parameters.Add(null); // insert a placeholder for the IN clause param value...
            if (otherInParameters != null)
            {
                parameters.AddRange(otherInParameters);
            }

            var type = typeof(T);
            if (type == typeof(int) || type == typeof(long) || type == typeof(NumId))
            {
                // Half of each helper limit is used, defaulting to 500 terms, 500 IN elements and
                // 4096 characters, which gives 250, 250 and 2048, never less than 1.
                var termsMaxCount = Math.Max(1, (CommandHelper?.MaxTermsCount ?? 500) / 2);
                var maxInClauseCount = Math.Max(1, (CommandHelper?.MaxInClauseCount ?? 500) / 2);
                var maxSqlQueryLength = Math.Max(1, (CommandHelper?.MaxSqlQueryLength ?? 4096) / 2);

                var ranges = QueryUtils.SplitIntoRanges(type == typeof(NumId) ?
                    inClauseValues.OfType<NumId>().Select(v => v.Value) :
                    type == typeof(int) ? inClauseValues.Cast<int>().Select(i => (long)i) :
                    inClauseValues.Cast<long>(), int.MaxValue, 3, int.MaxValue);


                // otherInParameters.Length counts names and values together, so the fixed bind
                // count passed on is twice the number of other parameters.
                var subRanges = SplitToSubRanges(
                    ranges,
                    commandText.Length,
                    inClauseParamName.Length,
                    termsMaxCount,
                    maxSqlQueryLength,
                    maxInClauseCount,
                    otherInParameters.Length);

                paramBatches = subRanges.Select(r => (object)r);
                // Wrapping the batch in SplitRangeResultCollection lets DoParseCollectionParameter
                // treat it as already split and skip the IN size limit.
                plugInBatch = (IList<object> prms, object batch) =>
                {
                    prms[1] = new QueryUtils.SplitRangeResultCollection<long>((QueryUtils.SplitRangeResult<long>)batch);
                };
            }
            else
            {
                paramBatches = QueryUtils.SplitInClause(inClauseValues);
                plugInBatch = (IList<object> prms, object batch) =>
                {
                    prms[1] = ((IEnumerable<T>)batch).ToList();
                };
            }

            paramsTemplate = parameters.ToArray();
        }

        /// <summary>
        /// Cuts a range split into batches whose estimated statement length and bind count stay
        /// below the limits. Each range costs two bind variables and (bindVarNameLength + 2) * 2 +
        /// 19 characters, 19 being the length of " OR ( BETWEEN AND )"; each singleton costs one
        /// bind variable and bindVarNameLength + 5 characters. A name of length 3 thus gives 29
        /// characters per range and 8 per singleton. Ranges are taken first, singletons after.
        /// </summary>
        public static IEnumerable<QueryUtils.SplitRangeResult<long>> SplitToSubRanges(QueryUtils.SplitRangeResult<long> ranges, int commandTextLength
            , int bindVarNameLength, int maxBindVarCount
            , int maxSqlStatementSize, int maxInClauseCount, int fixedInParamteterCount)
        {
            const string BetweenAndText = " OR ( BETWEEN AND )";
            const string CommaColonText = ", :";

            var textLength = commandTextLength;
            var bindVariableCount = fixedInParamteterCount;

            var rangesToEmit = new List<QueryUtils.NumericRange<long>>();
            var singletonsToEmit = new List<long>();

            Func<long, long> getNext = l => l + 1;

            var emptySingleton = new ICollection<long>[0];

            int rangesProcessed = 0;
            int paramLength = (bindVarNameLength + 2) * 2 + BetweenAndText.Length;
            foreach (var range in ranges.Ranges)
            {
                rangesToEmit.Add(range);
                textLength += paramLength;
                bindVariableCount += 2;
                // The last range is never flushed inside the loop, so the leftover ranges always
                // reach the check below and may share a batch with singletons.
                if ((rangesProcessed < ranges.Ranges.Count - 1) &&
                    (textLength + paramLength > maxSqlStatementSize ||
                     bindVariableCount + 2 >= maxBindVarCount))
                {
                    yield return new QueryUtils.SplitRangeResult<long>(rangesToEmit.ToArray(), emptySingleton, getNext);
                    textLength = commandTextLength;
                    bindVariableCount = fixedInParamteterCount;
                    rangesToEmit.Clear();
                }

                rangesProcessed++;
            }

            paramLength = CommaColonText.Length + 2 + bindVarNameLength;

            if (rangesToEmit.Count > 0)
            {
                if (textLength + paramLength > maxSqlStatementSize ||
                    bindVariableCount + 1 >= maxBindVarCount)
                {
                    // yield those ranges we already have, so singletons won't get there
                    yield return new QueryUtils.SplitRangeResult<long>(rangesToEmit.ToArray(), emptySingleton, getNext);
                    textLength = commandTextLength;
                    bindVariableCount = fixedInParamteterCount;
                    rangesToEmit.Clear();
                }
            }

            foreach (var collection in ranges.Singletons)
            {
                foreach (var value in collection)
                {
                    singletonsToEmit.Add(value);
                    textLength += paramLength;
                    bindVariableCount += 1;
                    // A batch closes as soon as one more singleton would overflow the length, the
                    // bind count or the IN element limit; the counters then restart from the
                    // command length and the fixed parameters.
                    if (textLength + paramLength > maxSqlStatementSize ||
                        bindVariableCount + 1 >= maxBindVarCount ||
                        singletonsToEmit.Count + 1 >= maxInClauseCount)
                    {
                        var singlesParameter = singletonsToEmit.Count == 0
                            ? emptySingleton
                            : new[] { singletonsToEmit.ToArray() };
                        yield return new QueryUtils.SplitRangeResult<long>(rangesToEmit.ToArray(), singlesParameter, getNext);
                        textLength = commandTextLength;
                        bindVariableCount = fixedInParamteterCount;
                        rangesToEmit.Clear();
                        singletonsToEmit.Clear();
                    }
                }
            }

            // Whatever remains forms the last batch; an input with no ranges and no singletons
            // yields no batch at all.
            if (rangesToEmit.Count > 0 || singletonsToEmit.Count > 0)
            {
                var singlesParameter = singletonsToEmit.Count == 0
                    ? emptySingleton
                    : new[] { singletonsToEmit.ToArray() };
                yield return new QueryUtils.SplitRangeResult<long>(rangesToEmit.ToArray(), singlesParameter, getNext);
            }
        }

        #endregion MultiQuery

        /// <summary>
        /// Runs the text as one parameterless command after the same translation as any other
        /// command and returns the reported affected row count.
        /// </summary>
        public int ExecuteScript(string commandText)
        {
            CheckOwningThread();
            return PrepareCommand(commandText, NO_PARAMETERS).ExecuteNonQuery();
        }

        /// <summary>
        /// Runs several statements, each with its own flat parameter array. With a helper they
        /// become one combined command whose parameters are concatenated, so bind names must differ
        /// across all statements; without one each runs separately and the counts are summed. An
        /// empty list returns 0 without touching the database.
        /// </summary>
        public int DmlBatchB(IList<KeyValuePair<string, object[]>> commands)
        {
            CheckOwningThread();
            CheckReadOnly();
            if (commands.Count == 0)
            {
                return 0;
            }

            // Batching should be performed by IQualaraDbCommandHelper, if possible
            if (CommandHelper != null)
            {
                var combinedCommandText = CommandHelper.BuildSqlMultiCommand(commands.Select(c => c.Key).ToList());
                var combinedInParameters = commands.SelectMany(kvp => kvp.Value).ToArray();

                return DmlB(combinedCommandText, combinedInParameters);
            }

            // Slow fallback version when there's no suitable IQualaraDbCommandHelper
            var result = 0;
            foreach (var cmd in commands)
            {
                result += PrepareCommand(cmd.Key, cmd.Value).ExecuteNonQuery();
            }
            return result;
        }
        #region Update or insert

        /// <summary>
        /// Returns the RETURNING column of an existing row matched on checkColumnName, or inserts
        /// and returns the new value. For INSERT INTO T (CODE, NAME) VALUES (:code, :name)
        /// RETURNING ID INTO :id&lt;numid,out&gt; with CODE checked, it first runs SELECT ID FROM T
        /// WHERE CODE=:code bound to the entry after "code" in inParameters. Here the column lookup
        /// is case-sensitive, unlike in InsertOrUpdateB, and the statement must return exactly one
        /// column.
        /// </summary>
        public T InsertOrSelectScalarB<T>(string commandText, string checkColumnName, params object[] inParameters)
        {
            CheckOwningThread();
            CheckReadOnly();
            if (!RegexInsertStatement.IsMatch(commandText))
            {
                throw new CrsDbException("Not a valid INSERT statement.");
            }

            var insertMatch = RegexInsertStatement.Match(commandText);
            var tableName = insertMatch.Groups["tableName"].Value;
            var columnNameValuePair =
                insertMatch.Groups["columnName"].Captures.Cast<Capture>()
                    .Zip(insertMatch.Groups["valueName"].Captures.Cast<Capture>(),
                        (c, v) => new KeyValuePair<string, string>(c.Value, v.Value))
                    .ToDictionary(x => x.Key, x => x.Value);
            var checkColumnValueName = columnNameValuePair[checkColumnName];

            IList<KeyValuePair<string, string>> outParameters = null;
            ParseReturningClause(commandText, ref outParameters);

            var returningColumnNames = RegexReturning.Match(commandText).Groups["columnName"].Captures
                .Cast<Capture>()
                .Select(x => x.Value)
                .ToArray();
            if (returningColumnNames.Length == 0)
            {
                throw new CrsDbException("Not a valid INSERT RETURNING statement.");
            }
            if (returningColumnNames.Length > 1)
            {
                throw new NotSupportedException("RETURNING statement must return exactly one column.");
            }

            var returningColumnName = returningColumnNames[0];
            var selectCommand = $"SELECT {returningColumnName} FROM {tableName} WHERE {checkColumnName}=:{checkColumnValueName}";

            // The value is found by locating the bind name among the parameters and taking the
            // entry after it, so names are passed without their colon or at prefix.
            var inParamaterIndex =
                Array.IndexOf(inParameters, checkColumnValueName) + 1;
            if (TrySelectScalarB<T>(selectCommand, out var existing, checkColumnValueName,
                inParameters[inParamaterIndex]))
            {
                return existing;
            }

            return InsertScalarB<T>(commandText, inParameters);
        }

        /// <summary>
        /// Updates the row matched on checkColumnName with every column of the INSERT, or runs the
        /// INSERT when none matches. For INSERT INTO T (CODE, NAME) VALUES (:code, :name) with CODE
        /// checked, an existing row gets UPDATE T SET CODE=:code,NAME=:name WHERE CODE=:code with
        /// the same parameters.
        /// </summary>
        public void InsertOrUpdateB(string commandText, string checkColumnName, params object[] inParameters)
        {
            CheckOwningThread();
            CheckReadOnly();
            if (!RegexInsertStatement.IsMatch(commandText))
            {
                throw new CrsDbException("Not a valid INSERT statement.");
            }

            var insertMatch = RegexInsertStatement.Match(commandText);
            var tableName = insertMatch.Groups["tableName"].Value;
            var columnNameValuePair =
                insertMatch.Groups["columnName"].Captures.Cast<Capture>()
                    .Zip(insertMatch.Groups["valueName"].Captures.Cast<Capture>(),
                        (c, v) => new KeyValuePair<string, string>(c.Value, v.Value))
                    .ToDictionary(x => x.Key, x => x.Value, StringComparer.InvariantCultureIgnoreCase);
            var checkColumnValueName = columnNameValuePair[checkColumnName];

            var selectCommand =
                $"SELECT {checkColumnName} FROM {tableName} WHERE {checkColumnName}=:{checkColumnValueName}";

            var inParamaterIndex =
                Array.IndexOf(inParameters, checkColumnValueName) + 1;
            if (ExistsB(selectCommand, checkColumnValueName, inParameters[inParamaterIndex]))
            {
                var updateCommand = $"UPDATE {tableName} SET " +
                                    string.Join(",", columnNameValuePair.Select(cv => $"{cv.Key}=:{cv.Value}")) +
                                    $" WHERE {checkColumnName}=:{checkColumnValueName}";
                DmlB(updateCommand, inParameters);
            }
            else
            {
                DmlB(commandText, inParameters);
            }
        }

        /// <summary>
        /// Inserts only when no row matches all check columns, joined with AND; returns true when a
        /// row already existed and nothing was inserted, false after inserting.
        /// </summary>
        public bool InsertIfNotExistB(string commandText, string[] checkColumnNames, params object[] inParameters)
        {
            CheckOwningThread();
            CheckReadOnly();
            if (!RegexInsertStatement.IsMatch(commandText))
            {
                throw new CrsDbException("Not a valid INSERT statement.");
            }

            var insertMatch = RegexInsertStatement.Match(commandText);
            var tableName = insertMatch.Groups["tableName"].Value;
            var columnNameValuePair =
                insertMatch.Groups["columnName"].Captures.Cast<Capture>()
                    .Zip(insertMatch.Groups["valueName"].Captures.Cast<Capture>(),
                        (c, v) => new KeyValuePair<string, string>(c.Value, v.Value))
                    .ToDictionary(x => x.Key, x => x.Value, StringComparer.InvariantCultureIgnoreCase);
            var checkColumnValueNames = checkColumnNames.ToDictionary(x => x, x => columnNameValuePair[x]);

            var selectCommand =
                $"SELECT {string.Join(", ", checkColumnNames)} FROM {tableName} WHERE {string.Join(" AND ", checkColumnValueNames.Select(x => $"{x.Key}=:{x.Value}"))}";
            // The existence query gets only the check column bindings, each found by name in
            // inParameters as in InsertOrSelectScalarB.
            var selectInParameters = new object[2 * checkColumnNames.Length];         
            for (int i = 0; i < checkColumnNames.Length; i++) 
            {
                var checkColumnValueName = checkColumnValueNames[checkColumnNames[i]];
                var inParameterIndex =
                Array.IndexOf(inParameters, checkColumnValueName) + 1;
                selectInParameters[2 * i] = checkColumnValueName;
                selectInParameters[2 * i + 1] = inParameters[inParameterIndex];
            }


            if (ExistsB(selectCommand, selectInParameters))
            {
                return true;
            }
            else
            {
                DmlB(commandText, inParameters);
                return false;
            }
        }

        /// <summary>
        /// Single-column form of the overload above.
        /// </summary>
        public bool InsertIfNotExistB(string commandText, string checkColumnName, params object[] inParameters)
        {
            return InsertIfNotExistB(commandText, new string[1] { checkColumnName }, inParameters);
        }

        #endregion Update or insert

        #region Bulk insert

        /// <summary>
        /// Makes bulk inserts, similar to SqlBulkCopy. Supported only with ODP.NET. Make sure that every item in nameSelectorPairs and collection are matching.
        /// </summary>
        /// <typeparam name="T">Type of the collection items.</typeparam>
        /// <param name="commandText">Insert statement of the bulk operation. Example; "INSERT INTO TMP_TABLE (A_COLUMN, B_COLUMN) VALUES (:A_COLUMN, :B_COLUMN)</param>
        /// <param name="collection">Collection that will be bulk inserted.</param>
        /// <param name="nameSelectorPairs">List of Key/Value pairs. Key is the name of the bind variable in insertCommandText. Value is the getter to get the values from the T.</param>
        /// <example>
        /// db.BulkInsertB("INSERT INTO TMP_TABLE (ID, DESCRIPTION) VALUES (:ID, :DESCRIPTION)", statuses
        ///     , new KeyValuePair&lt;string, Func&lt;Status, object&gt;&gt;("ID", x =&gt; x.ID)
        ///     , new KeyValuePair&lt;string, Func&lt;Status, object&gt;&gt;("Description", x =&gt; x.Description));
        /// </example>
        public int BulkInsertB<T>(string commandText, ICollection<T> collection
            , params KeyValuePair<string, Func<T, object>>[] nameSelectorPairs)
        {
            if (ProviderName != PROV_NAME_MANAGED_ORACLE)
            {
                throw new CrsDbException("This function is supported only by ODP.NET");
            }
            if (CommandHelper == null)
            {
                throw new CrsDbException("To use this feature, add the ManagedOracle extension to solution.");
            }

            CheckOwningThread();
            CheckReadOnly();

            // Each bind name is paired with an array holding one value per item, null turning into
            // DBNull, and the helper is given the item count, so the command runs once for the
            // whole collection.
            int count = collection.Count;

            List<object> prms = new List<object>();
            foreach (KeyValuePair<string, Func<T, object>> nameSelectorPair in nameSelectorPairs)
            {
                prms.Add(nameSelectorPair.Key);
                prms.Add(collection.Select(x => nameSelectorPair.Value(x) ?? DBNull.Value).ToArray());
            }

            DbCommand command = PrepareCommand(commandText, prms);
            ((IQualaraDbArrayBindCommandHelper)CommandHelper).SetArrayBindCount(command, count);
            return command.ExecuteNonQuery();
        }

        #endregion Bulk insert

        /// <summary>
        /// Runs an INSERT ... RETURNING and converts the returned value to T; no row or NULL gives
        /// default(T), and a value declared numid is built as a NumId.
        /// </summary>
        public T InsertScalarB<T>(string commandText, params object[] inParameters)
        {
            var retObject = DoInsertScalarB(commandText, inParameters, out var outParameterType);
            if (retObject == null || retObject == DBNull.Value)
            {
                return default(T);
            }

            return ChangeType<T>(retObject, IsNumIdTypeName(outParameterType));
        }

        /// <summary>
        /// Converts with Convert.ChangeType and falls back to the type's TypeConverter. NumId
        /// targets, or values declared numid, are converted to long first and then wrapped, so a
        /// decimal 42 becomes new NumId(42). A null result from the converter raises CrsDbException
        /// carrying the first error.
        /// </summary>
        private static T ChangeType<T>(object value, bool isNumIdOverride)
        {
            isNumIdOverride = isNumIdOverride || typeof(T) == typeof(NumId);
            var type = isNumIdOverride ? typeof(long) : typeof(T);
            try
            {
                value = Convert.ChangeType(value, type);
            }
            catch (Exception ex)
            {
                var convert = TypeDescriptor.GetConverter(type);
                var convertedValue = convert.ConvertFrom(value);
                if (convertedValue != null)
                {
                    value = convertedValue;
                }
                else
                {
                    throw new CrsDbException($"Cannot automatically convert the value \"{value}\" to type {typeof(T)}: {ex.Message}.", ex);
                }
            }
            if (isNumIdOverride)
            {
                return (T)(object)new NumId((long)value);
            }
            return (T)value;
        }

        /// <summary>
        /// Untyped variant: a value declared numid is wrapped in NumId, anything else is returned
        /// as the provider gave it.
        /// </summary>
        public object InsertScalarB(string commandText, params object[] inParameters)
        {
            var retObject = DoInsertScalarB(commandText, inParameters, out var outParameterType);
            if (retObject != null)
            {
                if (IsNumIdTypeName(outParameterType))
                {
                    return new NumId(retObject);
                }
            }
            return retObject;
        }

        /// <summary>
        /// Matches any type name starting with numid, case-insensitively, so numid? counts too;
        /// null gives false.
        /// </summary>
        private static bool IsNumIdTypeName(string typeName)
        {
            return typeName?.StartsWith(NUMID_TYPE_NAME, StringComparison.InvariantCultureIgnoreCase) == true;
        }

        /// <summary>
        /// Shared core of the InsertScalarB overloads; a missing RETURNING clause is an error.
        /// MySQL and SQLite read the result of the appended SELECT; other dialects execute the
        /// statement and, only if a row was affected, take the first non-input parameter that is
        /// not DBNull. The reported type is that of the first declared out parameter, or null when
        /// nothing came back.
        /// </summary>
        private object DoInsertScalarB(string commandText, object[] inParameters, out string outParameterType)
        {
            CheckOwningThread();
            CheckReadOnly();

            var command = PrepareCommand(commandText, inParameters, out var outParameters);
            if (outParameters == null)
            {
                throw new CrsDbException("Invalid RETURNING INTO expression. Use RETURNING column INTO :bindVariableName<dbType,out>.");
            }

            var outParametersList = outParameters.ToList();
            if (outParametersList.Count == 0)
            {
                throw new CrsDbException("Invalid out variable format. Use :bindVariableName<dbType,out>.");
            }

            object retObject = null;
            if (IsMySQL || DbProvider == QualaraDbProvider.SQLite)
            {
                retObject = command.ExecuteScalar();
            }
            else if (command.ExecuteNonQuery() > 0)
            {
                retObject = command.Parameters
                    .Cast<DbParameter>()
                    .Where(x => x.Direction != ParameterDirection.Input && x.Value != DBNull.Value)
                    .Select(x => x.Value)
                    .FirstOrDefault();
            }

            outParameterType = retObject != null ? outParametersList.FirstOrDefault().Value : null;
            return retObject;
        }

        /// <summary>
        /// Returns every non-input parameter by name after an INSERT that affected rows, DBNull
        /// values included; with no affected rows the dictionary is empty. MySQL and SQLite create
        /// no out parameters, so the dictionary is empty there.
        /// </summary>
        public IDictionary<string, object> InsertReaderB(string commandText, params object[] inParameters)
        {
            CheckOwningThread();
            CheckReadOnly();
            var command = PrepareCommand(commandText, inParameters);

            if (command.ExecuteNonQuery() > 0)
            {
                return command.Parameters
                    .Cast<DbParameter>()
                    .Where(x => x.Direction != ParameterDirection.Input)
                    .ToDictionary(x => x.ParameterName, x => x.Value);
            }

            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Delegates to the extension connection provider and does nothing without one.
        /// </summary>
        public void ClearPool()
        {
            connectionProvider?.ClearPool(connection);
        }

        #region Dispose

        /// <summary>
        /// Disposes each cached command and then drops the cache even if a disposal throws, so a
        /// second call returns at once.
        /// </summary>
        private void DisposeCommandCache()
        {
            if (commandCache == null)
            {
                return;
            }
            try
            {
                foreach (var dbCommand in commandCache.Values)
                {
                    DisposeCommand(dbCommand);
                }
            }
            finally
            {
                commandCache = null;
            }
        }

        private void DisposeCommand(DbCommand command)
        {
            DisposeCommandParameters(command);
            try
            {
                command.Dispose();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Parameters are detached before disposal so the command no longer refers to them; a
        /// failure on one parameter is ignored so the rest are still disposed.
        /// </summary>
        private void DisposeCommandParameters(DbCommand command)
        {
            var disposables = command.Parameters.OfType<IDisposable>().ToList();
            command.Parameters.Clear();
            
            foreach (var disposable in disposables)
            {
                try
                {
                    disposable.Dispose();
                }
                catch
                {
                }
            }
        }

        private void DiposeCommandTextCache()
        {
            CommandTextCache = null; // Might be cache shared between databases.
        }

        /// <summary>
        /// Rolls back a transaction still attached to a connection, that is work never committed,
        /// then disposes the transaction and the connection in that order.
        /// </summary>
        private void DisposeConnectionAndTransaction()
        {
            using (connection)
                using (transaction)
                {
                    if (transaction?.Connection != null)
                    {
                        transaction.Rollback();
                    }
                }
        }

        /// <summary>
        /// Runs every cleanup step even when earlier ones fail, collecting the errors and tracing
        /// them instead of throwing. A thread mismatch is only recorded, and cleanup goes on. The
        /// disposing flag is not consulted, so the finalizer runs the same steps.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            var exceptions = new List<Exception>();
            try
            {
                CheckOwningThread();
            }
            catch (Exception e)
            {
                exceptions.Add(e);
            }
            try
            {
                DisposeCommandCache();
            }
            catch (Exception e)
            {
                exceptions.Add(e);
            }
            try
            {
                DiposeCommandTextCache();
            }
            catch (Exception e)
            {
                exceptions.Add(e);
            }
            try
            {
                DisposeConnectionAndTransaction();
            }
            catch (Exception e)
            {
                exceptions.Add(e);
            }
            // Marked disposed even after failures, so a repeated call or the finalizer does not
            // try again.
            IsDisposed = true;
            if (exceptions.Count > 0)
            {
                var agg = new AggregateException(exceptions);
                Trace.TraceError($"ERROR: Failed to dispose QualaraDb: {agg}");
            }
        }

        /// <summary>
        /// Finalization is suppressed even if the cleanup throws.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            try
            {
                Dispose(true);
            }
            finally
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Cleans up an instance that was never disposed; on the finalizer thread the owning-thread
        /// check records a mismatch, which is only traced.
        /// </summary>
        ~QualaraDb()
        {
            if (IsDisposed)
            {
                return;
            }
            try
            {
                Dispose(false);
            }
            catch
            {
                // likely no mean to report it:
                // 1) something wrong was happening on the client side (e.g. transaction was not committed)
                // 2) it's finalizer which is not good to use for such purpose
            }
        }

        #endregion Dispose

        /// <summary>
        /// Per-provider translation result kept in the text cache: the final text, the RETURNING
        /// targets as name/type pairs or null, and the collection parameters found before
        /// translation.
        /// </summary>
        public class TranslatedCommand
        {
            public string CommandText { get; set; }

            public IEnumerable<KeyValuePair<string, string>> OutParameters { get; set; }

            public IEnumerable<KeyValuePair<string, string>> CollectionParameters { get; set; }
        }

        /// <summary>
        /// Raised when an instance is used from a thread other than the one that created it.
        /// </summary>
        public class QualaraDbThreadException : CrsDbException
        {
            public QualaraDbThreadException(int owningThreadId, int currentThreadId)
                : base($"Cross-thread operation detected in QualaraDb: created on thread {owningThreadId}, invoked on thread {currentThreadId}.")
            {
            }
        }
    }
}
