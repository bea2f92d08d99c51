using Qualara.Common;
using Qualara.Db;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;

namespace Qualara.IO
{
	/// <summary>
	/// Command line parser with a database connection string option (-s=),
	/// a database provider option (-provider=) and a legacy database switch (-legacyDb).
	/// </summary>
	public class CommandLineParserDb : CommandLineParser
	{
		#region Properties

		private const string DEFAULT_PROVIDER_ALIAS = "oracle";

		public static readonly IDictionary<string, string> PROVIDER_ALIASES = new ReadOnlyDictionary<string, string>( new Dictionary<string, string>()
		{
			{ "oracle", "Oracle.ManagedDataAccess.Client" },
			{ "mysql", "MySql.Data.MySqlClient" },
			{ "postgres", "Devart.Data.PostgreSql" }
		} );

		public const string CONN_NAME = "s";
		public const string PROVIDER = "provider";
		public const string LEGACY_DB = "legacyDb";
		public const string SQLTRACE = "sqltrace";
		private const string CONN_HELP = "the database connection string, which may be encrypted or plaintext.";

		#endregion

		/// <summary>
		/// Constructor that builds the default Oracle connection string from the given connection details.
		/// </summary>
		/// <param name="description">string:  description of the application</param>
		/// <param name="user">string: user name</param>
		/// <param name="pass">string:  password for user <paramref name="user" /></param>
		/// <param name="database">string:  database to connect</param>
		/// <param name="server">string optional:  server name</param>
		/// <param name="port">int? optional:  service port</param>
		public CommandLineParserDb( string description, string user, string pass, string database,
			string server = null, int? port = null
			) : base( description )
		{
			// The default string is always built for the Oracle managed client, whatever provider
			// is chosen later.
			AddOption( "s", typeof( System.String ), CONN_HELP, QualaraDb.CreateDbConnectionString( "Oracle.ManagedDataAccess.Client", user, pass, database, server, port ) );
			AddProviderOptions();
		}

		public CommandLineParserDb( string description, string connectionString )
				: base( description )
		{
			AddOption( "s", typeof( System.String ), CONN_HELP, connectionString );
			AddProviderOptions();
		}


		private void AddProviderOptions()
		{
			// The default is the alias "oracle"; GetProvider expands it to the full provider name.
			AddOption( PROVIDER, typeof( System.String ), "the database provider (" + String.Join( ",", PROVIDER_ALIASES.Keys ) + "); default is oracle", DEFAULT_PROVIDER_ALIAS );
			AddSwitch( LEGACY_DB, "Use an older, less-reliable DB factory for older versions of Mono" );

		}

		public override bool Parse( string[] args )
		{
			if ( base.Parse( args ) ) {
				return true;
			}
			return false;
		}

		public string GetConnectionString()
		{
			return (string) GetOptionValue( CONN_NAME );
		}

		private static ConnectionStringSettings GetConnectionSettings( string connectionString )
		{
			// Reads the connection string named by the argument from the exe's own config file. It
			// throws when none has that name.
			var connectionSettings = System.Configuration.ConfigurationManager.OpenExeConfiguration( ConfigurationUserLevel.None )
				.ConnectionStrings?.ConnectionStrings[ connectionString ];
			if ( connectionSettings == null ) {
				throw new Exception( "Config file does not have connection string named '" + connectionString + "'" );
			}
			return connectionSettings;
		}

		/// <summary>
		/// Get the database provider option, translated from an alias, if possible.
		/// </summary>
		/// <returns>Provider option</returns>
		public string GetProvider()
		{
			return GetFullProviderName((string)GetOptionValue(PROVIDER));
		}

		public static string GetFullProviderName( string shortProviderName )
		{
			// Aliases are matched after trimming and lowercasing. An unknown or empty name comes
			// back unchanged, so a full provider name can also be given directly.
			if ( !string.IsNullOrEmpty( shortProviderName ) && PROVIDER_ALIASES.TryGetValue( shortProviderName.Trim().ToLower(), out var longProviderName ) ) {
				shortProviderName = longProviderName;
			}
			return shortProviderName;
		}

		/// <summary>
		/// Gets the database connection string, decoding it if it encoded.
		/// </summary>
		/// <returns>The decoded or original connection string</returns>
		[Obsolete( "QualaraDb takes care of decryption." )]
		public string DecodeConnectionString()
		{
			string s = GetConnectionString();

			// Decode the connection string if encoded
			return !StringCipher.IsCodeValid( s ) ? s : StringCipher.Decode( s );
		}
	}
}	// namespace Qualara.IO
