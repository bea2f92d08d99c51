/*
 * Holds database login details, given either as user name, password and schema or as a connection
 * string with a provider, and checks them by timing a test query. The instance Poll opens a
 * connection from whichever form was given and passes it to the static Poll. The static Poll
 * returns the elapsed milliseconds or CONNECTION_FAILED.
 */
using System;
using System.Diagnostics;

using Qualara.Cache;
using Qualara.Db;

namespace Qualara.Config
{
	public class DbConnectionCredentials : ConnectionCredentials, IDbConnectionCredentials
	{
		public string ProviderName { get; private set; }

		public bool AutoParallel { get; set; }

		public bool SlowLobFix { get; set; }

		public DbConnectionCredentials(string name, string label, string userName, string password, string schema)
			: base(name, label, userName, password, schema)
		{
		}

		public DbConnectionCredentials(string name, string label, string connectionString, string providerName)
			: base(name, label, connectionString)
		{
			// A null or empty provider name becomes the Oracle managed client.
			this.ProviderName = string.IsNullOrEmpty(providerName) ? "Oracle.ManagedDataAccess.Client" : providerName;
		}

		public static long Poll(QualaraDb db, string name = null)
		{
			try
			{
				Stopwatch stopwatch = Stopwatch.StartNew();
				// Only a result of 1 counts as success; any other value falls through to
				// CONNECTION_FAILED without a trace message.
				if (db.SelectScalarB<int>("select 1 from dual") == 1)
				{
					stopwatch.Stop();
					return stopwatch.ElapsedMilliseconds;
				}
			}
			catch
			{
				Trace.TraceError("Test query for DB connection {0} returned no rows", name ?? "");
			}

			return ConnectionCredentials.CONNECTION_FAILED;
		}

		public override long Poll()
		{
			try
			{
				// Only the user name and password constructor leaves ProviderName unset; it gives no
				// connection string, so the connection is made from the user name, password and schema.
				using (QualaraDb db = string.IsNullOrEmpty(this.ProviderName)
					? new QualaraDb(this.UserName, this.Password, this.Schema, false, "Oracle.ManagedDataAccess.Client", null, false)
					: new QualaraDb(this.ConnectionString, false, this.ProviderName, null, false))
				{
					// The using block disposes the connection after the timed query, whether it
					// returns or throws.
					return Poll(db, this.Name);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("Error polling DB connection {0}: {1}", Name, ex.Message);
			}
			return ConnectionCredentials.CONNECTION_FAILED;
		}
	}
}
