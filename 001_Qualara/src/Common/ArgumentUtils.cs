using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace Qualara.Common
{
    /// <summary>
    /// Program arguments as name-value pairs: read from a command line or a URL query, and written
    /// as a query for another instance of the program.
    /// </summary>
    public static class ArgumentUtils
    {
        /// <summary>
        /// Reads "name=value", "-name=value" or "/name=value" arguments; an argument that is a
        /// query ("?a=1&amp;b=2", or one holding '&amp;') gives all of its pairs, and one without '='
        /// gives a name with a null value. With skipFirst the first argument (the program) is left
        /// out.
        /// </summary>
        public static NameValueCollection ParseCommandLine(bool skipFirst, string[] args)
        {
            var result = new NameValueCollection();
            foreach (var raw in (args ?? new string[0]).Skip(skipFirst ? 1 : 0))
            {
                var arg = raw?.Trim();
                if (string.IsNullOrEmpty(arg))
                    continue;
                if (arg.StartsWith("?") || arg.Contains("&") || arg.Contains("://"))
                {
                    var query = arg.Contains("?") ? arg.Substring(arg.IndexOf('?')) : arg;
                    result.Add(ParseQueryString(query));
                    continue;
                }
                arg = arg.TrimStart('-', '/');
                var eq = arg.IndexOf('=');
                if (eq < 0)
                    result.Add(arg, null);
                else
                    result.Add(arg.Substring(0, eq), arg.Substring(eq + 1));
            }
            return result;
        }

        /// <summary>
        /// The pairs of a URL query, with or without its leading '?', decoded.
        /// </summary>
        public static NameValueCollection ParseQueryString(string query)
        {
            return HttpUtility.ParseQueryString(query ?? "");
        }

        /// <summary>
        /// The pairs as a URL query without '?', encoded.
        /// </summary>
        public static string ToQueryString(NameValueCollection args)
        {
            return string.Join("&", args.AllKeys.SelectMany(key => (args.GetValues(key) ?? new string[] { null })
                .Select(value => HttpUtility.UrlEncode(key) + (value == null ? "" : "=" + HttpUtility.UrlEncode(value)))));
        }
    }
}
