using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Qualara.Db
{
    /// <summary>
    /// Rewrites the SQL that the program writes (Oracle style: ":name" binds, NVL, DECODE, FROM
    /// DUAL, a trailing "LIMIT n [OFFSET m]", double-quoted identifiers) for other databases.
    /// String literals are masked first, so that no rewrite touches their text.
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// Gives the SQL that replaces a call, from the call's arguments.
        /// </summary>
        public delegate string FunctionTranslator(IList<string> args);

        private const char MASK = '\u0001';
        private static readonly Regex RX_LITERAL = new Regex("'(?:[^']|'')*'", RegexOptions.Compiled);
        private static readonly Regex RX_MASKED = new Regex(MASK + "(\\d+)" + MASK, RegexOptions.Compiled);
        private static readonly Regex RX_COLLECTION = new Regex(@"(?::|@)(?<name>\w+)<(?:list|bag)\((?<type>[\w\[\]]+)\)>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RX_COLON_BIND = new Regex(@"(?<![:\w]):(?=[A-Za-z_])", RegexOptions.Compiled);
        private static readonly Regex RX_FROM_DUAL = new Regex(@"\s+FROM\s+DUAL\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RX_LIMIT = new Regex(@"\s+LIMIT\s+(?<count>[:@]?\w+)(?:\s+OFFSET\s+(?<offset>[:@]?\w+))?\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RX_QUOTED_IDENTIFIER = new Regex("\"(?<id>[^\"]+)\"", RegexOptions.Compiled);
        private static readonly Regex RX_FROM_SUBQUERY = new Regex(@"\b(FROM|JOIN)\s*\(\s*SELECT\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex RX_ALIAS = new Regex(@"^\s*(AS\s+)?(?!(WHERE|GROUP|ORDER|HAVING|UNION|LIMIT|JOIN|INNER|LEFT|RIGHT|FULL|CROSS|ON|MINUS|INTERSECT|EXCEPT|FETCH|OFFSET)\b)[A-Za-z_]\w*", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Replaces each quoted string literal by a numbered mark, keeping the literals in saved.
        /// </summary>
        public static string ReplaceVarcharLiterals(string sql, out IList<string> saved)
        {
            var literals = new List<string>();
            var result = RX_LITERAL.Replace(sql, m =>
            {
                literals.Add(m.Value);
                return MASK + (literals.Count - 1).ToString() + MASK;
            });
            saved = literals;
            return result;
        }

        public static string RestoreVarcharLiterals(string sql, IList<string> saved)
        {
            return RX_MASKED.Replace(sql, m => saved[int.Parse(m.Groups[1].Value)]);
        }

        /// <summary>
        /// The collection binds, such as ":ids&lt;list(long)&gt;", by name, with their element type.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> ParseCollectionParameters(string sql)
        {
            var result = new List<KeyValuePair<string, string>>();
            foreach (Match m in RX_COLLECTION.Matches(sql))
            {
                var name = m.Groups["name"].Value;
                if (result.All(kv => kv.Key != name))
                {
                    result.Add(new KeyValuePair<string, string>(name, m.Groups["type"].Value));
                }
            }

            return result;
        }

        public static string ReplaceColonWithAt(string sql)
        {
            return RX_COLON_BIND.Replace(sql, "@");
        }

        public static string RenameFunction(string sql, string from, string to)
        {
            return new Regex(@"(?<![\w.])" + Regex.Escape(from) + @"\s*\(", RegexOptions.IgnoreCase).Replace(sql, to + "(");
        }

        public static string RemoveFromDual(string sql)
        {
            return RX_FROM_DUAL.Replace(sql, "");
        }

        /// <summary>
        /// Replaces every call of the function by what the translator makes of its arguments;
        /// calls inside the arguments are translated first.
        /// </summary>
        public static string TranslateFunction(string sql, string functionName, FunctionTranslator translator)
        {
            var rx = new Regex(@"(?<![\w.])" + Regex.Escape(functionName) + @"\s*\(", RegexOptions.IgnoreCase);
            var matches = rx.Matches(sql).Cast<Match>().ToList();
            for (var i = matches.Count - 1; i >= 0; i--)
            {
                var m = matches[i];
                var open = m.Index + m.Length - 1;
                var args = SplitArguments(sql, open, out var close);
                if (close < 0)
                {
                    throw new FormatException($"Unbalanced parentheses in call of {functionName}: {sql}");
                }

                sql = sql.Substring(0, m.Index) + translator(args) + sql.Substring(close + 1);
            }

            return sql;
        }

        /// <summary>
        /// The top-level arguments between the parenthesis at open and its match, whose index
        /// is given in close (-1 if there is none).
        /// </summary>
        private static IList<string> SplitArguments(string sql, int open, out int close)
        {
            var args = new List<string>();
            var depth = 0;
            var start = open + 1;
            for (var i = open + 1; i < sql.Length; i++)
            {
                var c = sql[i];
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')' && depth > 0)
                {
                    depth--;
                }
                else if (c == ')' || (c == ',' && depth == 0))
                {
                    var arg = sql.Substring(start, i - start).Trim();
                    if (arg.Length > 0 || args.Count > 0 || c == ',')
                    {
                        args.Add(arg);
                    }

                    if (c == ')')
                    {
                        close = i;
                        return args;
                    }

                    start = i + 1;
                }
            }

            close = -1;
            return args;
        }

        /// <summary>
        /// DECODE(x, a, r1, b, r2, d) becomes CASE x WHEN a THEN r1 WHEN b THEN r2 ELSE d END.
        /// </summary>
        public static string ReplaceDecodeWithCase(string sql)
        {
            return TranslateFunction(sql, "DECODE", args =>
            {
                var sb = new StringBuilder("CASE ").Append(args[0]);
                var i = 1;
                for (; i + 1 < args.Count; i += 2)
                {
                    sb.Append(" WHEN ").Append(args[i]).Append(" THEN ").Append(args[i + 1]);
                }

                if (i < args.Count)
                {
                    sb.Append(" ELSE ").Append(args[i]);
                }

                return sb.Append(" END").ToString();
            });
        }

        /// <summary>
        /// Gives a subquery in FROM or JOIN an alias when it has none, as MySQL and PostgreSQL
        /// require.
        /// </summary>
        public static string InsertSubqueryAlias(string sql)
        {
            var n = 0;
            var searchFrom = 0;
            Match m;
            while ((m = RX_FROM_SUBQUERY.Match(sql, searchFrom)).Success)
            {
                var open = sql.IndexOf('(', m.Index);
                SplitArguments(sql, open, out var close);
                if (close < 0)
                {
                    break;
                }

                if (!RX_ALIAS.IsMatch(sql.Substring(close + 1)))
                {
                    sql = sql.Insert(close + 1, " subquery_" + (++n));
                }

                searchFrom = open + 1;
            }

            return sql;
        }

        /// <summary>
        /// Hands a query that ends in "LIMIT count [OFFSET offset]" to the builder, as the query
        /// without the clause, the count and the offset (null without one); other queries stay.
        /// </summary>
        public static string TranslateLimitClause(string sql, Func<string, string, string, string> limitClauseBuilder)
        {
            var m = RX_LIMIT.Match(sql);
            if (!m.Success)
            {
                return sql;
            }

            var offset = m.Groups["offset"].Success ? m.Groups["offset"].Value : null;
            return limitClauseBuilder(sql.Substring(0, m.Index), m.Groups["count"].Value, offset);
        }

        public static string TranslateMySqlLimitClause(string baseQuery, string rowCount, string rowOffset)
        {
            return baseQuery + " LIMIT " + rowCount + (rowOffset == null ? "" : " OFFSET " + rowOffset);
        }

        /// <summary>
        /// Replaces each double-quoted identifier by the translator's form of it.
        /// </summary>
        public static string TranslateQuotedIdentifier(string sql, Func<string, string> translator)
        {
            return RX_QUOTED_IDENTIFIER.Replace(sql, m => translator(m.Groups["id"].Value));
        }
    }

    /// <summary>
    /// Opens connections through the ADO.NET provider registered under a provider name, for
    /// providers that no plug-in serves.
    /// </summary>
    public static class QualaraDbProviderFactory
    {
        public static DbConnection CreateDbConnection(string providerName, string connectionString)
        {
            var connection = DbProviderFactories.GetFactory(providerName).CreateConnection();
            if (connection != null)
            {
                connection.ConnectionString = connectionString;
            }

            return connection;
        }
    }
}
