/*
 * Base for batching many SQL lines into one command within limits taken from the command helper.
 * ConvertToSqlSyntax turns each value into an embedded literal when allowed and simple, or else a
 * bind variable, and subclasses arrange those terms into lines and join the lines into a
 * statement. Running totals of terms, lines and length let callers ask CanAdd before adding.
 * Execute sends the statement and its parameters through DmlB and clears the batch by default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Qualara.Common;

namespace Qualara.Db {
	public abstract class BulkSqlOperation {
		/// <summary>
		/// Only text of letters, digits, underscore, colon, comma, dot, minus or plus is embedded
		/// in quotes, so abc-1 becomes 'abc-1', while text with a space or quote is bound.
		/// </summary>
		protected static readonly Regex RX_VALID_VALUE =
			new Regex(@"^[a-zA-Z0-9_:,\.\-\+]+$", RegexOptions.Compiled);

		public int MaxTermsCount;
		public int MaxSqlByteSize;
		public int MaxCommandsCount;
		public int MaxSqlQueryLength;

		public string BindVarName;
		public string BindVarPrefix;

		public bool EmbedSqlLiterals;

		protected readonly IQualaraDbCommandHelper commandHelper;

		protected readonly string TableName;
		protected readonly IList<string> Lines; //analogous to "Commands" property for CommandBatch
		/// <summary>
		/// Flat list of alternating name and value, so its count is twice the number of bound
		/// values.
		/// </summary>
		protected readonly IList<object> BindParameters;

		protected int TermsCount;
		protected int SqlQueryLength;
		protected int MaxLineLength;
		protected int SqlByteSize;

		protected abstract string FormatSqlClause(IList<string> terms);
		protected abstract string BuildSql(IList<string> lineValues);

		protected BulkSqlOperation(QualaraDb db, string tableName, string bindVarName = "b", string bindVarPrefix = ":") {
			this.EmbedSqlLiterals = db.CommandHelper.EmbedSqlLiteralsInBulkOps;
			this.commandHelper = db.CommandHelper;
			this.MaxTermsCount = commandHelper.MaxTermsCount;
			this.MaxCommandsCount = commandHelper.MaxSqlCommandsCount;
			this.MaxSqlQueryLength = commandHelper.MaxSqlQueryLength;
			this.MaxSqlByteSize = commandHelper.MaxSqlQueryByteSize;

			this.TableName = tableName;
			this.BindVarName = bindVarName;
			this.BindVarPrefix = bindVarPrefix;

			this.Lines = new List<string>();
			this.BindParameters = new List<object>();

			this.TermsCount = 0;
			this.SqlQueryLength = 0;
			this.MaxLineLength = 0;
			this.SqlByteSize = 0;
		}

		public virtual bool IsEmpty { get { return Lines.Count == 0; } }

		public virtual void Clear() {
			Lines.Clear();
			BindParameters.Clear();
			TermsCount = 0;
			SqlQueryLength = 0;
			MaxLineLength = 0;
			SqlByteSize = 0;
		}

		/// <summary>
		/// Assumes the next line is no longer than the longest so far. Example: lines of 40 and 55
		/// characters under a limit of 200 give 95 + 55 = 150, so another line fits.
		/// </summary>
		protected virtual bool CanAdd(int varCount) {
			return TermsCount + varCount <= MaxTermsCount &&
				Lines.Count < MaxCommandsCount &&
				SqlQueryLength + MaxLineLength <= MaxSqlQueryLength;
		}

		public virtual void Add(ICollection<object> values) {
			List<string> sqlValues = new List<string>();
			foreach (object value in values)
				sqlValues.Add(ConvertToSqlSyntax(value));

			AddLine(FormatSqlClause(sqlValues));
		}

		protected virtual void AddLine(string sqlLine) {
			Lines.Add(sqlLine);
			SqlQueryLength += sqlLine.Length;
			MaxLineLength = Math.Max(MaxLineLength, sqlLine.Length);
		}

		protected string ConvertToSqlSyntax(object value) {
			bool embed = EmbedSqlLiterals;
			string result = "";

			// Integers and NumId print as text and zero floating values as 0; nonzero floating
			// values and other types fall through to binding.
			if (embed) {
				if (value == null)
					result = "null";
				else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint ||
					value is long || value is ulong || value is NumId)
					result = value.ToString();
				else if ((value is double && (double)value == 0d) || (value is float && (float)value == 0f))
					return "0";
				else if (value is char && RX_VALID_VALUE.IsMatch(value.ToString()))
					result = "'" + value + "'";
				else if (value is string && RX_VALID_VALUE.IsMatch((string)value))
					result = "'" + value + "'";
				else
					embed = false;
			}

			if (!embed) {
				// Names follow the count of bound values: with two already bound, the next is b2
				// and the term reads :b2.
				string pname = BindVarName + (BindParameters.Count / 2);
				BindParameters.Add(pname);
				BindParameters.Add(value);
				result = BindVarPrefix + pname;
			}
			TermsCount++;
			return result;
		}

		public string BuildSql() {
			return BuildSql(Lines);
		}

		public object[] BuildParams() {
			return BindParameters.ToArray();
		}

		public virtual int Execute(QualaraDb db, bool clear = true) {
			if (IsEmpty)
				return 0;

			int result =  db.DmlB(BuildSql(), BuildParams());
			if (clear)
				Clear();

			return result;
		}
	}
}
