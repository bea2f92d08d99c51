/*
 * Base for named connection settings that can be polled for latency. A setting is built either
 * from user name, password and schema or from a ready connection string, never both. Online status
 * is taken from the inherited latency value.
 */
using Qualara.Db;
using Qualara.Threading;

namespace Qualara.Config
{
	public abstract class ConnectionCredentials : PollableImpl
	{
		public const string DB_KIND = "DB";
		public const string API_KIND = "API";

		/// <summary>
		/// These hide the inherited constants of the same names; IsOnline relies on their literal
		/// values.
		/// </summary>
		public new const long CONNECTION_FAILED = long.MaxValue;
		public new const long UNKNOWN = -1;

		public readonly string Name;
		public readonly string Schema;
		public string Kind;

		public string Label { get; set; }
		public string UserName { get; protected set; }
		public string Password { get; protected set; }
		public string ConnectionString { get; private set; }

		protected ConnectionCredentials(string name, string label, string userName, string password, string schema)
		{
			Label = label;
			Name = name;
			UserName = userName;
			Password = password;
			Schema = schema;
			Kind = DB_KIND;
		}

		protected ConnectionCredentials(string name, string label, string connectionString)
		{
			Name = name;
			Label = label;
			ConnectionString = connectionString;
			Kind = DB_KIND;
		}

		public override string ToString()
		{
			return $"[{Label}]";
		}

		/// <summary>
		/// A latency counts as online unless it still equals UNKNOWN (-1) or signals a failed
		/// connection (long.MaxValue), so a poll of 0 ms counts as online.
		/// </summary>
		public override bool IsOnline => LatencyMillis != -1 && LatencyMillis != long.MaxValue;
	}
}
