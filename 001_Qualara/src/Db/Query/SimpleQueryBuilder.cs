/*
 * Assembles a SQL statement from a fixed base query, WHERE clauses joined with and, an optional
 * order by and an optional LIMIT/OFFSET, while gathering named bind variables in a dictionary.
 * Keyword helpers turn user terms into lowercased equality, like, IN-list or Oracle Text contains
 * conditions. The instance versions record their bind values on the builder, while the static
 * versions hand them back through out parameters for the caller to place. Add all clauses and
 * bindings first, then call BuildSql and BuildBindVars, whose array alternates name and value.
 * UnionQueries combines several builders into one statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.Common;

namespace Qualara.Db.Query {

	public class SimpleQueryBuilder {
		public const char WILDCARD = '*';
		/// <summary>
		/// Cap on a joined keyword string in CreateContainList, checked against string length.
		/// </summary>
		private const int MAX_VARCHAR2_LENGTH = 3999;
		private const string KEYWORD_SEPARATOR = ",";
		private readonly string baseQuery;
		public readonly LinkedSet<string> WhereClauses;
		public readonly IDictionary<string, object> BindVars;

		public string OrderBy { get; set; }
		public string LimitClause { get; private set; }

		public SimpleQueryBuilder(string baseQuery) {
			this.baseQuery = baseQuery;
			WhereClauses = new LinkedSet<string>();
			BindVars = new Dictionary<string, object>();
		}

		/// <summary>
		/// Expects alternating name and value arguments, for example ("id", 5, "name", "x");
		/// Dictionary.Add throws if a name repeats.
		/// </summary>
		public SimpleQueryBuilder(string baseQuery, params object[] inParameters) : this(baseQuery) {
			for (var i = 0; i < inParameters.Length; i += 2) {
				BindVars.Add((string)inParameters[i], inParameters[i + 1]);
			}
		}

		public void AddWhere(string where) {
			WhereClauses.Add(@where);
		}

		public void AddWhere(string where, string bindVar, object bindValue) {
			AddWhere(@where);
			SetBindVar(bindVar, bindValue);
		}

		public void SetLimit(int rowCount, int rowOffset = 0) {
			// Both values must lie between 0 and 1,000,000 inclusive.
			if (rowCount < 0 || rowCount > 1000000) {
				throw new ArgumentOutOfRangeException("rowCount", rowCount, "should be between 0 and million");
			}
			if (rowOffset < 0 || rowOffset > 1000000) {
				throw new ArgumentOutOfRangeException("rowOffset", rowOffset, "should be between 0 and million");
			}
			LimitClause = "LIMIT :qbuilderRowCount";
			// Add is used rather than the indexer, so a second SetLimit call throws because
			// qbuilderRowCount already exists.
			BindVars.Add("qbuilderRowCount", rowCount);
			// An offset of 0 leaves OFFSET out of the clause.
			if (rowOffset > 0) {
				LimitClause += " OFFSET :qbuilderRowOffset";
				BindVars.Add("qbuilderRowOffset", rowOffset);
			}
		}

		public void SetBindVar(string name, object value) {
			// The indexer overwrites any earlier value for the same name.
			BindVars[name] = value;
		}

		/// <summary>
		/// Example: base "select * from t", clauses "a = :a" and "b = :b", OrderBy "a" and
		/// SetLimit(10) give "select * from t where a = :a and b = :b order by a LIMIT
		/// :qbuilderRowCount".
		/// </summary>
		public string BuildSql() {
			var query = new StringBuilder(baseQuery);

			if (WhereClauses.Count > 0) {
				// No space is added when the base is empty or already ends in whitespace.
				if (query.Length > 0 && !Char.IsWhiteSpace(query[query.Length - 1])) {
					// add a space only if it's not already there
					query.Append(" ");
				}
				query.Append("where ");
				query.Append(WhereClauses.JoinString(" and "));
			}

			if (!String.IsNullOrEmpty(OrderBy)) {
				query.Append(" order by ").Append(OrderBy);
			}

			if (!String.IsNullOrEmpty(LimitClause)) {
				query.Append(" ").Append(LimitClause);
			}

			return query.ToString();
		}

		private List<object> BuildBindVarsList() {
			var list = new List<object>();
			// Pairs follow the dictionary's enumeration order, flattened as name, value, name,
			// value.
			foreach (var x in BindVars) {
				list.Add(x.Key);
				list.Add(x.Value);
			}
			return list;
		}

		public object[] BuildBindVars() {
			return BuildBindVarsList().ToArray();
		}

		/// <summary>
		/// Only keywords that yield a comparison advance the index, so bind names stay consecutive:
		/// ["a*", " ", "B"] with column c gives "lower(c) like :kw0 or lower(c) = :kw1", binding
		/// kw0 to a% and kw1 to b.
		/// </summary>
		public string CreateLikeStatement(string columnName, IEnumerable<string> keywords, bool parens = false, string bindVarPrefix = null) {
			string joiner = "";
			var sb = new StringBuilder();
			var index = 0;
			bindVarPrefix = (bindVarPrefix ?? "kw");
			foreach (var keyword in keywords) {
				var bindVarName = bindVarPrefix + index;
				if (AppendKeywordComparison(sb, joiner, columnName, bindVarName, keyword)) {
					joiner = " or ";
					index++;
				}
			}
			var result = sb.ToString();
			// Parentheses are added only around two or more comparisons, which keeps the or-group
			// intact when it is placed in an and-ed WHERE list.
			if (parens && index > 1) {
				return "(" + result + ")";
			}
			return result;
		}

		/// <summary>
		/// Produces the same text as the instance method, but the bindings are returned in order
		/// instead of being stored on a builder.
		/// </summary>
		public static string CreateLikeStatement(string columnName, IEnumerable<string> keywords, out IList<KeyValuePair<string, object>> bindVariables, bool parens = false, string bindVarPrefix = null) {
			bindVariables = new List<KeyValuePair<string, object>>();
			string joiner = "";
			var sb = new StringBuilder();
			var index = 0;
			bindVarPrefix = (bindVarPrefix ?? "kw");
			foreach (var keyword in keywords) {
				var bindVarName = bindVarPrefix + index;
				KeyValuePair<string, object> bindVariable;
				if (AppendKeywordComparison(sb, joiner, columnName, bindVarName, keyword, out bindVariable)) {
					bindVariables.Add(bindVariable);
					joiner = " or ";
					index++;
				}
			}
			var result = sb.ToString();
			if (parens && index > 1) {
				return "(" + result + ")";
			}
			return result;
		}

		private bool AppendKeywordComparison(StringBuilder sb, string joiner, string columnName, string bindVarName, string keyword) {
			KeyValuePair<string, object> bindVariable;
			var result = AppendKeywordComparison(sb, joiner, columnName, bindVarName, keyword, out bindVariable);
			// The bind value is stored only when the keyword produced a comparison.
			if (result) {
				SetBindVar(bindVariable.Key, bindVariable.Value);
			}
			return result;
		}

		/// <summary>
		/// Null, empty or whitespace-only keywords append nothing and return false with a default
		/// binding.
		/// </summary>
		private static bool AppendKeywordComparison(StringBuilder sb, string joiner, string columnName, string bindVarName, string keyword, out KeyValuePair<string, object> bindVariable) {
			bindVariable = new KeyValuePair<string, object>();
			if (keyword == null) {
				return false;
			}
			// Lowercasing the value matches the lower() applied to the column.
			string str = keyword.Trim().ToLowerInvariant();
			if (string.IsNullOrEmpty(str)) {
				return false;
			}
			sb.Append(joiner);
			sb.Append("lower(").Append(columnName).Append(")");

			// Any * switches the operator to like; ToLikeFormat then turns each * into %.
			if (str.Any(c => c == WILDCARD)) {
				sb.Append(" like ");
			} else {
				sb.Append(" = ");
			}
			sb.Append(":").Append(bindVarName);

			bindVariable = new KeyValuePair<string, object>(bindVarName, ToLikeFormat(str));
			return true;
		}

		public string CreateKeywordComparisonClause(string columnName, string bindVarName, string keyword) {
			var sb = new StringBuilder();
			var joiner = "";
			// Returns an empty string when the keyword is blank; otherwise it returns one
			// comparison with no joiner, with its value stored under bindVarName.
			if (AppendKeywordComparison(sb, joiner, columnName, bindVarName, keyword)) {
				return sb.ToString();
			}
			return String.Empty;
		}

		public string CreateKeywordClause(IEnumerable<string> wildCardKeywords, IEnumerable<string> noWildCardKeywords, string columnName) {
			var likeStatement = "";
			// Wildcard terms are bound as kw0, kw1 and so on, and are grouped in parentheses when
			// there are several.
			if (wildCardKeywords != null && wildCardKeywords.Any()) {
				likeStatement = CreateLikeStatement(columnName, wildCardKeywords, true, "kw");
			}

			var noWildCardClause = "";
			if (noWildCardKeywords != null && noWildCardKeywords.Any()) {
				// Terms are bound as given under nw_kws, so callers pass them already lowercased
				// to match lower(column).
				noWildCardClause = Qualara.Db.Query.SimpleQueryBuilder.BuildNoWildCardWhereClause(this, noWildCardKeywords.ToList(), columnName, addWhere: false, bindName: "nw_kws");
			}

			// When only one part is non-empty the concatenation is that part; with both they are
			// joined by or, and with neither the result is empty.
			var clause = likeStatement + noWildCardClause;
			if (!String.IsNullOrEmpty(likeStatement) && !String.IsNullOrEmpty(noWildCardClause)) {
				clause = likeStatement + " or " + noWildCardClause;
			}

			return clause;
		}

		public static string CreateKeywordClause(IEnumerable<string> wildCardKeywords, IEnumerable<string> noWildCardKeywords, string columnName, out IList<KeyValuePair<string, object>> bindVariables) {
			// bindVariables stays null when neither list has entries.
			bindVariables = null;
			var likeStatement = "";
			if (wildCardKeywords != null && wildCardKeywords.Any()) {
				likeStatement = CreateLikeStatement(columnName, wildCardKeywords, out bindVariables, true, "kw");
			}

			var noWildCardClause = "";
			if (noWildCardKeywords != null && noWildCardKeywords.Any()) {
				KeyValuePair<string, object> bindVariable;
				noWildCardClause = Qualara.Db.Query.SimpleQueryBuilder.BuildNoWildCardWhereClause(noWildCardKeywords.ToList(), out bindVariable, columnName, addWhere: false, bindName: "nw_kws");
				// A list is created here when there were no wildcard terms, since none was created
				// above.
				if (bindVariables == null) {
					bindVariables = new List<KeyValuePair<string, object>>();
				}
				bindVariables.Add(bindVariable);
			}

			var clause = likeStatement + noWildCardClause;
			if (!String.IsNullOrEmpty(likeStatement) && !String.IsNullOrEmpty(noWildCardClause)) {
				clause = likeStatement + " or " + noWildCardClause;
			}

			return clause;
		}

		// Converts user input into % for wildcard characters.
		public static string ToLikeFormat(string keyword) {
			// The value is used as a bind variable, so quotes are left as they are.
			return keyword.Replace('*', '%');
		}

		/* Takes a list of keywords, and for each keyword (stripped from whitespaces) 
		 * creates a comma separated list of keywords without exceeding Oracle's VARCHAR2
		 * maximum length of 3999 bytes.
		 * Returns a list of comma separated strings.
		 */
		public static IList<string> CreateContainList(IEnumerable<string> keywordArray, ISqlContainsFilter containsFilter) {
			var containList = new List<string>();
			var containPart = string.Empty;
			int listBytesCount = 0;

			// The filter receives every keyword, and only its FilteredKeywords are packed.
			containsFilter.AddKeywords(keywordArray);
			foreach (var curWord in containsFilter.FilteredKeywords) {
				var curWordTrimmed = curWord.Trim();
				// A bare wildcard is skipped.
				if (curWordTrimmed == "*") {
					continue;
				}
				if (curWordTrimmed.Length > MAX_VARCHAR2_LENGTH) {
					throw new ArgumentException("Single keyword is too long.");
				}

				// A count of zero means no chunk is open, so the word starts one without a comma.
				if (listBytesCount <= 0) {
					containPart = curWordTrimmed;
					listBytesCount = curWordTrimmed.Length;
				} else if (listBytesCount + curWordTrimmed.Length + KEYWORD_SEPARATOR.Length < MAX_VARCHAR2_LENGTH) {
					containPart += ',' + curWordTrimmed;
					listBytesCount += KEYWORD_SEPARATOR.Length + curWordTrimmed.Length;
				} else {
					containList.Add(containPart);
					containPart = string.Empty;
					containPart += curWordTrimmed;
					listBytesCount = curWordTrimmed.Length;
				}
			}
			// Flushes the last chunk; input with no usable words returns an empty list.
			if (listBytesCount > 0) {
				containList.Add(containPart);
			}
			return containList;
		}

		public static string BuildNoWildCardWhereClause(SimpleQueryBuilder query, IList<string> noWildCardKeywords, string key = "value", bool addWhere = true, string bindName = null) {
			string whereClause = "";
			if (noWildCardKeywords != null && noWildCardKeywords.Count > 0) {
				var var_name = bindName ?? "nw_kws";
				// One keyword becomes an equality test; several become an IN list, bound with a
				// <list(varchar)> marker to the whole list.
				if (noWildCardKeywords.Count == 1) {
					whereClause = "lower(" + key + ") = :" + var_name; 
					if (addWhere) {
						query.AddWhere(whereClause);
					}
					// The binding is set on query even when addWhere is false, so the caller must
					// place the returned clause itself.
					query.SetBindVar(var_name, noWildCardKeywords[0]);

				} else {
					whereClause = "lower(" + key + ") in (:" + var_name + "<list(varchar)>)";
					if (addWhere) {
						query.AddWhere(whereClause);
					}
					query.SetBindVar(var_name, noWildCardKeywords);
				}
			}
			return whereClause;
		}

		public static string BuildNoWildCardWhereClause(IList<string> noWildCardKeywords, out KeyValuePair<string, object> bindVariable, string key = "value", bool addWhere = true, string bindName = null) {
			// With a null or empty list the clause is empty and bindVariable keeps a null key.
			bindVariable = new KeyValuePair<string, object>();
			string whereClause = string.Empty;
			if (noWildCardKeywords != null && noWildCardKeywords.Count > 0) {
				var var_name = bindName ?? "nw_kws";
				if (noWildCardKeywords.Count == 1) {
					whereClause = "lower(" + key + ") = :" + var_name;
					bindVariable = new KeyValuePair<string, object>(var_name, noWildCardKeywords[0]);
				} else {
					whereClause = "lower(" + key + ") in (:" + var_name + "<list(varchar)>)";
					bindVariable = new KeyValuePair<string, object>(var_name, noWildCardKeywords);
				}
			}
			return whereClause;
		}

		public string BuildWhereContainClause(IList<string> keywords, string columnName, bool addWhere) {
			if (keywords == null || keywords.Count <= 0) {
				return string.Empty;
			}

			// For keywords ["x", "y"] on column c this builds "(contains(c, :contains_kw0, 0) > 0
			// or contains(c, :contains_kw1, 1) > 0) ", with the index also serving as the Oracle
			// Text label.
			string whereClause = "(";
			for (int index = 0; index < keywords.Count; index++) {
				if (index != 0) {
					whereClause += " or ";
				}
				whereClause += String.Format("contains({1}, :{2}{0}, {0}) > 0", index, columnName, "contains_kw");
			}
			whereClause += ") ";
			if (addWhere) {
				this.AddWhere(whereClause);
			}

			for (int index = 0; index < keywords.Count; index++) {
				var bindingName = "contains_kw" + index;
				// Each value is trimmed, lowercased and has each * replaced by %.
				var modifiedKeyword = SimpleQueryBuilder.ToLikeFormat(keywords[index].Trim().ToLowerInvariant());
				SetBindVar(bindingName, modifiedKeyword);
			}
			return whereClause;
		}

		public string BuildSingleWhereContainClause(string keywords, string columnName, bool addWhere, int index) {
			if (string.IsNullOrEmpty(keywords)) {
				return string.Empty;
			}

			// The caller's index picks the bind name and label, so distinct indexes avoid clashes;
			// reusing an index overwrites the earlier value.
			var bindingName = "contains_kw" + index;
			string whereClause = string.Format("(contains({1}, :{2}, {0}) > 0)", index, columnName, bindingName);
			if (addWhere) {
				this.AddWhere(whereClause);
			}

			var modifiedKeyword = SimpleQueryBuilder.ToLikeFormat(keywords.Trim().ToLowerInvariant());
			SetBindVar(bindingName, modifiedKeyword);

			return whereClause;
		}

		/// <summary>
		/// Takes a set of queries and unions (UNION) them together.
		/// The order of the bind variables is well defined and follows the queries in the order
		/// in which they are specified.
		/// </summary>
		/// <param name="queries">The set of queries to union</param>
		/// <param name="queryString">The query string that should be executed</param>
		/// <param name="p">The bind variables in the correct order</param>
		public static void UnionQueries(IEnumerable<SimpleQueryBuilder> queries, out string queryString, out object[] p) {
			// A single non-null builder is used as it is, without any wrapping.
			if (queries.Count(q => q != null) == 1) {
				var query = queries.First(q => q != null);
				queryString = query.BuildSql();
				p = query.BuildBindVars();
			} else {
				var query = new StringBuilder();
				var parameters = new List<object>();

				// Counts only non-null builders, so aliases run Alias0, Alias1 and so on with no
				// gaps.
				int queryNumber = 0;
				// Each builder becomes "SELECT * FROM (...) AliasN ", joined by UNION, and its
				// bind pairs are appended in the same order; with no non-null builders both
				// outputs are empty.
				foreach (var q in queries) {
					if (q != null) {
						if (query.Length > 0) {
							query.Append("UNION ");
						}
						query.Append("SELECT * FROM (");
						query.Append(q.BuildSql());
						query.Append(") ");
						query.Append("Alias" + queryNumber + " ");
						queryNumber++;
						parameters.AddRange(q.BuildBindVarsList());
					}
				}

				queryString = query.ToString();
				p = parameters.ToArray();
			}
		}
	}
}
