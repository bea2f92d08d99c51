/*
 * Extends the database command-line parser with options that filter annotations by organism,
 * chromosome version, method, run, identity and flag states, and opens a QualaraDb from the parsed
 * connection settings using the Oracle managed provider.
 */
using System;
using Qualara.IO;

namespace Qualara.Db.Query
{
	public class CommandLineParserAnnot : CommandLineParserDb
	{
		/// <summary>
		/// Sentinel default for integer options, meaning no value was supplied.
		/// </summary>
		public const int UNKNOWN = -1;
		private AnnotQuery query;

		public CommandLineParserAnnot(string description, string user, String pass, string database, string server = null, int? port = null)
			: base(description, user, pass, database, server, port)
		{
			query = new AnnotQuery();
			AddOption("organismId", typeof(int), "The organism for which intergenic distance should be calculated", UNKNOWN);
			AddOption("version", typeof(string), "Look at this chromosome version. Specify -version=none to ignore versions. The latest version is used by default.", "latest");
			AddOption("method", typeof(string), "Look at this annotation method; OCDNA is used by default", "OCDNA");
			AddOption("runId", typeof(int), "Look at annots with this run id. Look at all run ids by default", UNKNOWN);
			// A default of -1 means no identity threshold was requested.
			AddOption("minIdentity", typeof(double), "Only use annots with at least this percent identity; default is to use all annots", -1d);
			// A nullable bool lets null stand for any flag state.
			AddOption("active", typeof(bool?), "State of the IS_ACTIVE flag: {true, false, any}, default any", null);
			AddOption("best", typeof(bool?), "State of the IS_BEST flag: {true, false, any}, default any", null);
			AddOption("wrong", typeof(bool?), "State of the IS_BEST flag: {true, false, any}, default false", false);
		}
		/// <summary>
		/// Replaces the default of an option already registered under that name, such as one added
		/// in the constructor.
		/// </summary>
		public void SetDefaultValue(string name, object defValue) {
			options[name].DefaultValue = defValue;
		}

		public QualaraDb CreateDb() {
			return new QualaraDb(GetConnectionString(), false, "Oracle.ManagedDataAccess.Client", null, false);
		}
	}
}
