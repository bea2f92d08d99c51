using System;
using System.Collections.Generic;
using System.Linq;


namespace Qualara.Db.Query
{
    /// <summary>
    /// <para>This utility class provides functions which assist in the development of an Oracle Text CONTAINS query predicate.</para>
    /// http://docs.oracle.com/cd/B28359_01/text.111/b28303/query.htm#autoId25
    /// </summary>
    public class OracleSqlContainsBuilder : ISqlContainsFilter
    {
        /// <summary>
        /// List of special characters in Oracle Text CONTAINS queries.
        /// </summary>
        private static readonly IList<char> SPECIAL_CHARS = CreateSpecialCharsList();

        /// <summary>
        /// List of specialized key words commonly used in Oracle Text CONTAINS queries.
        /// </summary>
        private static readonly IList<string> SPECIAL_KEYWORDS = CreateSpecialKeywordsList();

        private readonly IList<string> filteredKeywords;
        public IList<string> FilteredKeywords
        {
            // Returns the live list, so callers can change the stored keywords.
            get { return filteredKeywords; }
        }

        /// <summary>
        /// Create a Sql filter that creates a text-filter for use with a contains clause.
        /// </summary>
        public OracleSqlContainsBuilder()
        {
            filteredKeywords = new List<string>();
        }

        #region Operators

        /// <summary>
        /// Add the keyword given to the list keywords used to filter text. Special characters in the keyword are 
        /// escaped and special query keywords are wrapped in curly brackets '{}'.
        /// </summary>
        /// <param name="keyword">The keyword to use when filtering text.</param>
        public void AddKeyword(string keyword)
        {
            filteredKeywords.Add(FilterKeyword(keyword));
        }

        /// <summary>
        /// Filters the given keyword for Oracle Text format.  This will escape special characters and 
        /// put curly braces around special keywords that need to be taken literally.
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        protected string FilterKeyword(string keyword)
        {
            // Special 'INPATH' queries are not handled by this code.

            // Escape all special characters first, so the backslash added for '%' below is not
            // escaped again.
            foreach (char specialChar in SPECIAL_CHARS)
                keyword = keyword.Replace(string.Format("{0}", specialChar), string.Format(@"\{0}", specialChar));

            // Escape any instances of '%' and replace any instances of '*' with '%' to make the query do a partial
            // search. Need to do '%' first, otherwise all '*' characters will be escaped.
            keyword = keyword.Replace("%", "\\%");
            // '*' becomes an unescaped '%' wildcard; because '%' was escaped first, user '%' stays
            // literal, so "a%b*" gives "a\%b%".
            keyword = keyword.Replace("*", "%");

            // Words are braced only when bounded by start, end, whitespace or a special char, so
            // "and" gives "{and}" while "candy" is left as is.
            foreach (string keywordChar in SPECIAL_KEYWORDS)
            {
                // Case-insensitive match, so "Or" and "or" are escaped like "OR".
                int keywordIndex = keyword.IndexOf(keywordChar, StringComparison.InvariantCultureIgnoreCase);
                while (keywordIndex >= 0)
                {
                    // Check that it actually IS a keyword.
                    bool isKeyword = true;
                    if (keywordIndex != 0)
                    {
                        // Check the character before the keyword.
                        if (!char.IsWhiteSpace(keyword[keywordIndex - 1]) &&
                            !SPECIAL_CHARS.Contains(keyword[keywordIndex - 1]))
                        {
                            isKeyword = false;
                        }
                    }
                    // Skips the after-check when the word ends the string.
                    if (keyword.Length > keywordChar.Length && keyword.Length - 1 >= keywordIndex + keywordChar.Length)
                    {
                        // Check the character after the keyword.
                        if (!char.IsWhiteSpace(keyword[keywordIndex + keywordChar.Length]) &&
                            !SPECIAL_CHARS.Contains(keyword[keywordIndex + keywordChar.Length]))
                        {
                            isKeyword = false;
                        }
                    }

                    // If it is a keyword, escape it.
                    if (isKeyword)
                    {
                        // Inserting "{" shifts the word one position to the right, so the closing
                        // brace goes at index + 1 + length.
                        keyword = keyword.Insert(keywordIndex, @"{");

                        // If the keyword is at the end of the string, add the closing curly brace to the end.
                        if (keyword.Length == (keywordChar.Length + 1))
                            keyword += '}';
                        // Otherwise, insert it before the whitespace after the word.
                        else
                        {
                            keyword = keyword.Insert(keywordIndex + 1 + keywordChar.Length, @"}");
                        }

                        // Jump ahead to the next place we need to check.
                        keywordIndex += (keywordChar.Length + 2);
                    }
                    else
                    {
                        keywordIndex += keywordChar.Length;
                    }

                    // Find the next instance of the keyword in the string.
                    if (keywordIndex < keyword.Length)
                        keywordIndex = keyword.IndexOf(keywordChar, keywordIndex, StringComparison.InvariantCultureIgnoreCase);
                    else
                        keywordIndex = -1;
                }
            }

            return keyword;
        }

        #endregion

        #region Statics

        /// <summary>
        /// Creates the special key-words list, containing the key-words used in Oracle Text CONTAINS queries.
        /// </summary>
        /// <returns></returns>
        private static IList<string> CreateSpecialKeywordsList()
        {
            return new List<string>
                   {
                       "ABOUT",
                       "ACCUM",
                       "AND",
                       "BT",
                       "BTG",
                       "BTI",
                       "BTP",
                       "EQUIV",
                       "FUZZY",
                       "HASPATH",
                       "INPATH",
                       "MDATA",
                       "MINUS",
                       "NEAR",
                       "NOT",
                       "NT",
                       "NTG",
                       "NTI",
                       "NTP",
                       "OR",
                       "PT",
                       "RT",
                       "SQE",
                       "SYN",
                       "TR",
                       "TRSYN",
                       "TT",
                       "WITHIN"
                   };
        }

        /// <summary>
        /// Creates the special chars list, containing special characters used in Oracle Text CONTAINS queries.
        /// </summary>
        /// <returns></returns>
        private static IList<char> CreateSpecialCharsList()
        {
            // The backslash comes first so the backslashes added for later characters are not
            // escaped again.
            return new List<char>
                   {
                       '\\',
                       ',',
                       '&',
                       '=',
                       '?',
                       '{',
                       '}',
                       '(',
                       ')',
                       '[',
                       ']',
                       '-',
                       ';',
                       '~',
                       '|',
                       '$',
                       '!',
                       '>',
                       '_'
                   };
        }

        #endregion
    }
}
