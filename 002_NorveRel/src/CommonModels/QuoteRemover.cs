/*
 * Splits one delimited line into trimmed fields, honouring double quotes. A separator inside
 * quotes is kept, the quote characters themselves are dropped, and backslash-escaped quotes
 * survive unchanged. Example with ',': a,"b,c",d gives a, b,c and d.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;

namespace NorveRel.CommonModels
{
    public static class QuoteRemover
    {
        public static List<string> Parse([NotNull] string line, char sep = ',')
        {
            var parts = new List<string>();
            bool inQuote = false;
            StringBuilder partBuilder = new StringBuilder();
            // Placeholder character that stands in for each \" pair. This keeps escaped quotes
            // from toggling inQuote, and they are restored when a field is stored.
            var quotePlaceholder = "\xff";
            var str = line.Replace("\\\"", quotePlaceholder);
            if (sep == '"') // не очень правильная проверка, но как-то иначе различить "value1","value2" и "valu""e1"  - не очень
                sep = ',';
            foreach (var c in str)
            { //@"First Line,Inner ""regular quotes"" here"
                if (c == sep)
                {
                    if (inQuote) // не убирать, сохранит тот же пример корректным
                    {
                        partBuilder.Append(c);
                        continue;
                    }
                    // Empty fields are skipped, so a,,b yields two parts, not three. A field of
                    // only spaces passes this check and is stored as an empty string after Trim.
                    if (partBuilder.Length > 0)
                        parts.Add(partBuilder.ToString().Trim().Replace(quotePlaceholder, "\\\""));
                    partBuilder = new StringBuilder();
                    continue;
                }
                // A doubled quote toggles twice and adds no character. So "" inside a quoted field
                // disappears rather than becoming one quote.
                if (c == '"')
                {
                    inQuote = !inQuote;
                    continue;
                }
                partBuilder.Append(c);
            }
            if (partBuilder.Length > 0)
                parts.Add(partBuilder.ToString().Trim().Replace(quotePlaceholder, "\\\""));
            return parts;
        }
    }
}
