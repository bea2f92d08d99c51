/*
 * Splits free-form keyword text into trimmed keywords, treating commas and line breaks alike as
 * separators; the line overload flattens each line's keywords in order, lazily.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorleNex.Common
{
    public static class KeywordUtils
    {
        private static readonly char[] SEPARATORS = new[] {'\n', '\r', ','};

        public static IEnumerable<string> ParseKeywords(IEnumerable<string> lines)
        {
            return lines.SelectMany(ParseKeywords);
        }

        public static IEnumerable<string> ParseKeywords(string text)
        {
            // Whitespace-only pieces survive the split and are dropped after Trim, so " a, ,b"
            // gives "a" and "b".
            return
                text.Split(SEPARATORS, System.StringSplitOptions.RemoveEmptyEntries)
                    .Select(k => k.Trim()).Where(k => !string.IsNullOrEmpty(k));
        }
    }
}
